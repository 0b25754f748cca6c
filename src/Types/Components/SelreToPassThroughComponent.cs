/*
 * Builds a Grasshopper component whose inputs and outputs mirror one list of names. CreateParams
 * makes an input and an output parameter for each name in ParamNames, so the list must be filled
 * before it runs; on the output side Object Colour becomes Display Colour. SolveInstance clears
 * the protected fields and then copies in whatever each present input delivers, with the IsSet
 * flags telling a false, black or zero value apart from one that never arrived. Any parameter but
 * the first can be removed and later reinserted through the variable-parameter interface.
 * HiddenParamAt works out which name belongs in a gap from the positions of its neighbours in
 * ParamNames, so the visible parameters must keep ParamNames order. RegisterAutoFills attaches
 * value-list helpers to whichever inputs are present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Render;
using SelreTo.Components.Params;
using SelreTo.Interaction;

namespace SelreTo.Types.Components;

/// <summary>
/// A component with one input and one output for each of its ParamNames: the first input takes the object to modify,
/// the others set its properties, the outputs give every property back. Unwired parameters can be hidden (zoomable UI).
/// </summary>
public abstract class SelreToPassThroughComponent : SelreToComponent, IGH_VariableParameterComponent
{
	/// <summary>
	/// Position in this list is the canonical order of the parameters: CreateParams keys its
	/// dictionaries by it, and HiddenParamAt compares neighbours' indices in it to find gaps.
	/// </summary>
	protected List<string> ParamNames = new List<string>();
	/// <summary>
	/// Filled by CreateParams and keyed by index in ParamNames, e.g. key 0 holds the input built
	/// for ParamNames[0].
	/// </summary>
	protected Dictionary<int, IGH_Param> InputParamDict = new Dictionary<int, IGH_Param>();
	protected Dictionary<int, IGH_Param> OutputParamDict = new Dictionary<int, IGH_Param>();

	#region values read from the inputs
	protected SelreToData att;
	protected List<string> keys = new List<string>();
	protected List<string> values = new List<string>();
	protected string _name;
	protected SelreToLayer selreToLayer;
	protected string fullpath;
	protected string colourSource;
	/// <summary>
	/// Set by either colour input, whichever is read last in the loop. objectColor and displayColor
	/// are not cleared between solutions, so read them only while this flag is true.
	/// </summary>
	protected bool colorIsSet;
	protected Color objectColor;
	protected Color displayColor;
	protected bool hiddenIsSet;
	protected bool isHidden;
	protected bool lockedIsSet;
	protected bool isLocked;
	protected string materialSource;
	protected RenderMaterial renderMaterial;
	protected string linetypeName;
	protected bool printColorIsSet;
	protected Color printColor;
	protected bool printWidthIsSet;
	protected double printWidth;
	#endregion

	/// <summary>
	/// Nickname and description per side name. A name missing here gets its own name as both
	/// nickname and description in CreateParam. Object Colour and Display Colour share the nickname
	/// C.
	/// </summary>
	private static readonly Dictionary<string, string[]> ParamInfo = new Dictionary<string, string[]>
	{
		{ "Attributes", new[] { "A", "selreTo Attributes or referenced geometry" } },
		{ "Keys", new[] { "K", "User text keys" } },
		{ "Values", new[] { "V", "User text values" } },
		{ "Name", new[] { "N", "Object name" } },
		{ "Layer", new[] { "L", "Layer. Connect ValueList for active layers." } },
		{ "Full Path", new[] { "P", "Full layer path, parent layers separated by ::" } },
		{ "Hidden", new[] { "H", "Whether the layer is hidden" } },
		{ "Locked", new[] { "Lk", "Whether the layer is locked" } },
		{ "Colour Source", new[] { "CS", "Colour source: Object, Layer, Parent or Material. Connect ValueList for options." } },
		{ "Object Colour", new[] { "C", "Object colour" } },
		{ "Display Colour", new[] { "C", "Display colour" } },
		{ "Material Source", new[] { "MS", "Material source: Object, Layer or Parent. Connect ValueList for options." } },
		{ "Material Name", new[] { "M", "Render material name. Connect ValueList for materials in the active document." } },
		{ "Linetype", new[] { "LT", "Linetype name. Connect ValueList for linetypes in the active document." } },
		{ "Print Colour", new[] { "PC", "Print colour" } },
		{ "Print Width", new[] { "PW", "Print width" } },
	};

	protected SelreToPassThroughComponent(string name, string nickname, string description, string category, string subCategory)
		: base(name, nickname, description, category, subCategory)
	{
	}

	#region parameters
	/// <summary>
	/// Creates an input and an output parameter for each of ParamNames.
	/// </summary>
	protected void CreateParams()
	{
		// Fresh dictionaries, so a second call keeps no entries for names since removed from
		// ParamNames.
		InputParamDict = new Dictionary<int, IGH_Param>();
		OutputParamDict = new Dictionary<int, IGH_Param>();
		for (int i = 0; i < ParamNames.Count; i++)
		{
			InputParamDict[i] = CreateParam(ParamNames[i], GH_ParameterSide.Input);
			// The same name is built twice, once per side, so SideName and the side-dependent
			// types in CreateParam apply to each copy.
			OutputParamDict[i] = CreateParam(ParamNames[i], GH_ParameterSide.Output);
		}
	}

	/// <summary>
	/// The name a parameter has on a side: the set Object Colour comes back as the Display Colour.
	/// </summary>
	private static string SideName(string name, GH_ParameterSide side)
	{
		// Example: ("Object Colour", Output) gives "Display Colour"; ("Object Colour", Input) and
		// every other name come back unchanged.
		return side == GH_ParameterSide.Output && name == "Object Colour" ? "Display Colour" : name;
	}

	private static IGH_Param CreateParam(string paramName, GH_ParameterSide side)
	{
		// The type switch, the ParamInfo lookup and param.Name all use the side name, so an output
		// made from Object Colour is a Param_Colour named Display Colour with that entry's
		// description.
		string name = SideName(paramName, side);
		IGH_Param param;
		switch (name)
		{
			case "Attributes":
				param = new Param_GenericObject();
				break;
			case "Layer":
				param = new Param_Layer();
				break;
			case "Object Colour":
			case "Display Colour":
			case "Print Colour":
				param = new Param_Colour();
				break;
			case "Hidden":
			case "Locked":
				param = new Param_Boolean();
				break;
			case "Print Width":
				param = new Param_Number();
				break;
			case "Colour Source":
			case "Material Source":
				// The source inputs take text, while their outputs are generic objects.
				param = side == GH_ParameterSide.Input ? new Param_String() : new Param_GenericObject();
				break;
			default:
				param = new Param_String();
				break;
		}
		param.Name = name;
		if (ParamInfo.TryGetValue(name, out string[] info))
		{
			param.NickName = info[0];
			param.Description = info[1];
		}
		else
		{
			param.NickName = name;
			param.Description = name;
		}
		// Only Keys and Values carry lists; every other parameter takes one item per solution. All
		// are optional, so an unwired input yields no data instead of blocking the solution.
		param.Access = name == "Keys" || name == "Values" ? GH_ParamAccess.list : GH_ParamAccess.item;
		param.Optional = true;
		return param;
	}

	internal override void RegisterAutoFills()
	{
		base.RegisterAutoFills();
		// Found by name among the inputs present now, so a removed Attributes input leaves Keys
		// and Values without value lists, and Values also needs Keys present.
		IGH_Param attributesParam = Params.Input.FirstOrDefault(p => p.Name == "Attributes");
		IGH_Param keysParam = Params.Input.FirstOrDefault(p => p.Name == "Keys");
		foreach (IGH_Param param in Params.Input)
		{
			switch (param.Name)
			{
				case "Keys":
					if (attributesParam != null) AutoFillValueList.RegisterParam(param, attributesParam, AutoFillValueList.ValueListType.Keys);
					break;
				case "Values":
					if (attributesParam != null && keysParam != null) AutoFillValueList.RegisterParam(param, attributesParam, AutoFillValueList.ValueListType.Values, keysParam);
					break;
				case "Layer":
				case "Full Path":
					AutoFillValueList.RegisterParam(param, AutoFillValueList.ValueListType.Layers);
					break;
				case "Colour Source":
					AutoFillValueList.RegisterParam(param, AutoFillValueList.ValueListType.ColorSources);
					break;
				case "Material Source":
					AutoFillValueList.RegisterParam(param, AutoFillValueList.ValueListType.MaterialSources);
					break;
				case "Material Name":
					AutoFillValueList.RegisterParam(param, AutoFillValueList.ValueListType.Materials);
					break;
				case "Linetype":
					AutoFillValueList.RegisterParam(param, AutoFillValueList.ValueListType.Linetypes);
					break;
			}
		}
	}

	/// <summary>
	/// Removes the parameters that have no wires (the first input and output stay), as the zoomable UI does.
	/// </summary>
	public void HideUnconnected(object sender, EventArgs e)
	{
		// Runs downward so that unregistering does not shift the indices still to visit, and stops
		// before index 0 so the first input and output always remain.
		for (int i = Params.Input.Count - 1; i > 0; i--)
		{
			if (Params.Input[i].Sources.Count == 0) Params.UnregisterInputParameter(Params.Input[i]);
		}
		for (int i = Params.Output.Count - 1; i > 0; i--)
		{
			if (Params.Output[i].Recipients.Count == 0) Params.UnregisterOutputParameter(Params.Output[i]);
		}
		// Announces the changed parameter set before ExpireSolution(true) recomputes with the
		// remaining inputs.
		Params.OnParametersChanged();
		ExpireSolution(true);
	}

	protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
	{
		base.AppendAdditionalComponentMenuItems(menu);
		Menu_AppendItem(menu, "Hide Unconnected", HideUnconnected, true, false).ToolTipText = "Hide the inputs and outputs that have no wires. Zoom in to show them again.";
	}

	/// <summary>
	/// The hidden parameter that belongs at index on that side, or null.
	/// </summary>
	private string HiddenParamAt(GH_ParameterSide side, int index)
	{
		// Example: ParamNames [Attributes, Name, Layer, Hidden] with inputs [Attributes, Hidden].
		// At index 1, previous is 0 (Attributes) and next is 3 (Hidden); 0 + 1 < 3, so the result
		// is Name. At index 2, the end, previous is 3 and next is 4; 4 < 4 fails, so the result is
		// null. Only the first missing name in a gap is offered, and repeated inserts fill the
		// rest.
		List<IGH_Param> list = side == GH_ParameterSide.Input ? Params.Input : Params.Output;
		int previous = index > 0 ? ParamNames.FindIndex(n => SideName(n, side) == list[index - 1].Name) : -1;
		int next = index < list.Count ? ParamNames.FindIndex(n => SideName(n, side) == list[index].Name) : ParamNames.Count;
		// A neighbour whose name is not in ParamNames gives -1, which makes the position unknown,
		// so nothing is offered. At index 0 a previous of -1 is normal.
		if (previous < 0 && index > 0 || next < 0) return null;
		return previous + 1 < next ? ParamNames[previous + 1] : null;
	}

	/// <summary>
	/// Nothing can go in front of the first parameter, and there must be a missing name that fits
	/// between the neighbours.
	/// </summary>
	public bool CanInsertParameter(GH_ParameterSide side, int index) => index > 0 && HiddenParamAt(side, index) != null;

	/// <summary>
	/// Any parameter but the first may go; DestroyParameter agrees to every removal.
	/// </summary>
	public bool CanRemoveParameter(GH_ParameterSide side, int index) => index > 0;

	/// <summary>
	/// Uses the same CreateParam as CreateParams with the name HiddenParamAt finds, so a reinserted
	/// parameter matches the one built originally.
	/// </summary>
	public IGH_Param CreateParameter(GH_ParameterSide side, int index) => CreateParam(HiddenParamAt(side, index), side);

	public bool DestroyParameter(GH_ParameterSide side, int index) => true;

	public void VariableParameterMaintenance()
	{
	}
	#endregion

	/// <summary>
	/// Reads every connected input into the fields; what has no data stays unset.
	/// </summary>
	protected override void SolveInstance(IGH_DataAccess DA)
	{
		// Clears every value left from the last solution so that an unwired or empty input reads
		// as unset. isHidden, isLocked, the colours, printColor and printWidth are not reset; the
		// flags cleared below mark them as stale instead.
		att = null;
		keys = new List<string>();
		values = new List<string>();
		_name = null;
		selreToLayer = null;
		fullpath = null;
		colourSource = null;
		materialSource = null;
		renderMaterial = null;
		linetypeName = null;
		colorIsSet = hiddenIsSet = lockedIsSet = printColorIsSet = printWidthIsSet = false;

		for (int i = 0; i < Params.Input.Count; i++)
		{
			// Dispatch goes by name rather than position, so inputs may be missing, and i is
			// always the data-access index of the parameter being read.
			switch (Params.Input[i].Name)
			{
				case "Attributes":
					IGH_Goo goo = null;
					// No data or a null item leaves att null without any message.
					if (!DA.GetData(i, ref goo) || goo == null) break;
					SelreToData data = SelreTo.Utilities.Attributes.GetSelreToData(goo);
					// A null result or one without Attributes raises a warning naming the goo's
					// type and leaves att null.
					if (data?.Attributes != null)
						att = new SelreToData(data);
					else
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No attributes could be read from {goo.TypeName}; new attributes are used.");
					break;
				case "Keys":
					// Appends to the lists created above, so an unwired input leaves them empty.
					DA.GetDataList(i, keys);
					break;
				case "Values":
					DA.GetDataList(i, values);
					break;
				case "Name":
					DA.GetData(i, ref _name);
					break;
				case "Layer":
					DA.GetData(i, ref selreToLayer);
					break;
				case "Full Path":
					DA.GetData(i, ref fullpath);
					break;
				case "Hidden":
					// GetData returns false when no value arrived, so the flag records whether
					// isHidden holds this solution's value.
					hiddenIsSet = DA.GetData(i, ref isHidden);
					break;
				case "Locked":
					lockedIsSet = DA.GetData(i, ref isLocked);
					break;
				case "Colour Source":
					DA.GetData(i, ref colourSource);
					break;
				case "Object Colour":
					colorIsSet = DA.GetData(i, ref objectColor);
					break;
				case "Display Colour":
					// If both colour inputs are present, the later one in input order decides
					// colorIsSet.
					colorIsSet = DA.GetData(i, ref displayColor);
					break;
				case "Material Source":
					DA.GetData(i, ref materialSource);
					break;
				case "Material Name":
					string materialName = null;
					// A missing or empty name skips the lookup, and renderMaterial stays null
					// without a warning.
					if (!DA.GetData(i, ref materialName) || string.IsNullOrEmpty(materialName)) break;
					// Takes the first material in the active document whose name matches exactly,
					// with the case compared. With no active document the result is null, so the
					// not-found warning appears as well.
					renderMaterial = RhinoDoc.ActiveDoc?.RenderMaterials.FirstOrDefault(m => m.Name == materialName);
					if (renderMaterial == null)
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Material '{materialName}' was not found in the active document.");
					break;
				case "Linetype":
					DA.GetData(i, ref linetypeName);
					break;
				case "Print Colour":
					printColorIsSet = DA.GetData(i, ref printColor);
					break;
				case "Print Width":
					printWidthIsSet = DA.GetData(i, ref printWidth);
					break;
			}
		}
	}
}
