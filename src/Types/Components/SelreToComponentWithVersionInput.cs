using Grasshopper.Kernel;

namespace SelreTo.Types.Components;

/// <summary>
/// A component that writes Rhino files: after its own inputs comes the optional integer input "Version".
/// </summary>
public abstract class SelreToComponentWithVersionInput : SelreToComponent
{
	/// <summary>
	/// Index of the "Version" input.
	/// </summary>
	protected int InputLocation;

	protected SelreToComponentWithVersionInput(string name, string nickname, string description, string category, string subCategory)
		: base(name, nickname, description, category, subCategory)
	{
	}

	protected override void RegisterInputParams(GH_InputParamManager pManager)
	{
		InputLocation = Params.Input.Count;
		pManager.AddIntegerParameter("Version", "V", "Rhino file version to write (e.g. 7). When empty, the version of the running Rhino is written.", GH_ParamAccess.item);
		pManager[InputLocation].Optional = true;
	}
}
