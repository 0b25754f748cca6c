using Grasshopper.Kernel;

namespace SelreTo.Types.Components;

/// <summary>
/// An object that is only a button: no inputs, no outputs. A press expires it, and its OnSolutionExpired
/// activates the components it is associated with.
/// </summary>
public abstract class ComponentWithButtonOnly : GH_Component
{
	/// <summary>
	/// True while the button is held down.
	/// </summary>
	public bool ButtonPressed { get; set; }

	/// <summary>
	/// Set when a press has been collected but not yet passed on to the associated components.
	/// </summary>
	public bool IsDataCollected { get; set; }

	protected ComponentWithButtonOnly(string name, string nickname, string the_description, string the_category, string the_subcategory)
		: base(name, nickname, the_description, the_category, the_subcategory)
	{
		SolutionExpired += OnSolutionExpired;
	}

	public override void CreateAttributes()
	{
		m_attributes = new ParamButton(this, NickName);
	}

	protected override void RegisterInputParams(GH_InputParamManager pManager)
	{
	}

	protected override void RegisterOutputParams(GH_OutputParamManager pManager)
	{
	}

	protected override void SolveInstance(IGH_DataAccess DA)
	{
	}

	/// <summary>
	/// Raised when this object expires (a press expires it): activates the associated components.
	/// </summary>
	public abstract void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);

	/// <summary>
	/// Collects the components this button activates.
	/// </summary>
	public abstract void FindAssociatedComponents();
}
