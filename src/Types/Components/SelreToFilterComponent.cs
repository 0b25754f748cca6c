/*
 * Filters a geometry list by a pattern into excluded and included outputs, and carries any number
 * of extra input streams along with it, item by item. Two toggles are registered in order and read
 * by index: Invert at 0 and ReturnNulls at 1. Before each solve, every stream's tree is compared
 * with the geometry input's tree. FilterParallelStreams then keeps, in each stream, the items at
 * the positions whose geometry a subclass put in its included list. The zoomable interface adds
 * streams as an input and an output at the same index, from index 2 on.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace SelreTo.Types.Components;

/// <summary>
/// Base of the filter components: inputs 0 (pattern) and 1 (geometry), outputs 0 (excluded) and 1 (included),
/// then optional parallel streams (input i and output i, i >= 2) filtered like the geometry.
/// </summary>
public abstract class SelreToFilterComponent : SelreToComponent, IGH_VariableParameterComponent
{
	private const int FirstStream = 2;

	/// <summary>
	/// Reset to true before every solve, and set to false when any stream's tree differs from the
	/// geometry's tree.
	/// </summary>
	protected bool inputsAreValid = true;

	protected bool Invert => booleanToggles[0].State;

	protected bool ReturnNulls => booleanToggles[1].State;

	protected SelreToFilterComponent(string name, string nickname, string description, string category, string subCategory)
		: base(name, nickname, description, category, subCategory)
	{
		// When on, the first toggle adds 'Invert' to the Message and the second adds 'Nulls'. When
		// off, each adds nothing, because empty texts are left out of the Message.
		AddToggleState("invertFilter", "Invert filter", "", "Invert",
			"When checked, objects that satisfy the filter will be removed and all other objects will remain.", false);
		AddToggleState("returnNulls", "Return Nulls", "", "Nulls",
			"When checked, both outputs keep the length of the input: objects that went to the other output are nulls.", false);
	}

	protected override void BeforeSolveInstance()
	{
		base.BeforeSolveInstance();
		inputsAreValid = true;
		for (int i = FirstStream; i < Params.Input.Count; i++)
		{
			if (SelreTo.Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[1])) continue;
			// Streams are numbered from 1, so input 2 is reported as stream 1.
			AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the geometry. Stream {i - 1} does not.");
			inputsAreValid = false;
		}
	}

	/// <summary>
	/// Sets each parallel stream's output to the items whose geometry passed the filter (nulls in place of the others when ReturnNulls).
	/// </summary>
	protected void FilterParallelStreams(List<IGH_GeometricGoo> objects, List<IGH_GeometricGoo> included, IGH_DataAccess DA)
	{
		// Each item is looked up with the set's own equality against the objects list. For
		// example, objects [A,B,C] with included [A,C] and stream [x,y,z] give [x,z], or
		// [x,null,z] with ReturnNulls.
		HashSet<IGH_GeometricGoo> passed = new HashSet<IGH_GeometricGoo>(included.Where(goo => goo != null));
		for (int i = FirstStream; i < Params.Input.Count; i++)
		{
			List<IGH_Goo> stream = new List<IGH_Goo>();
			DA.GetDataList(i, stream);
			List<IGH_Goo> filtered = new List<IGH_Goo>();
			// Only as many items as the shorter of the geometry list and the stream are processed.
			// Any extra stream items are dropped.
			for (int k = 0; k < objects.Count && k < stream.Count; k++)
			{
				if (objects[k] != null && passed.Contains(objects[k])) filtered.Add(stream[k]);
				else if (ReturnNulls) filtered.Add(null);
			}
			DA.SetDataList(i, filtered);
		}
	}

	#region parallel streams (zoomable UI)
	public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && index >= FirstStream;

	public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && index >= FirstStream;

	public IGH_Param CreateParameter(GH_ParameterSide side, int index)
	{
		// Each new input gets a generic output at the same index, which keeps input i and output i
		// paired.
		Params.RegisterOutputParam(new Param_GenericObject(), index);
		return new Param_GenericObject();
	}

	public bool DestroyParameter(GH_ParameterSide side, int index)
	{
		// Removing an input also removes the output at the same index.
		Params.UnregisterOutputParameter(Params.Output[index]);
		return true;
	}

	public void VariableParameterMaintenance()
	{
		// Every stream is renamed on each call, so after one is removed the later streams are
		// renumbered.
		for (int i = FirstStream; i < Params.Input.Count; i++)
		{
			foreach (IGH_Param param in new[] { Params.Input[i], Params.Output[i] })
			{
				param.Name = $"Parallel Stream {i - 1}";
				param.NickName = (i - 1).ToString();
				param.Description = "Data filtered like the geometry, item by item";
				param.Access = GH_ParamAccess.list;
				param.Optional = true;
			}
		}
	}
	#endregion
}
