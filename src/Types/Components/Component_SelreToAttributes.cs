/*
 * Builds, edits or reads back Rhino object attributes in a Grasshopper component. Inputs and
 * outputs are registered as matched pairs from one list of names. SolveInstance starts from the
 * incoming attribute data or a new SelreToData and applies each setting that was supplied. It then
 * removes user strings whose keys start with "BakeName" and fills each output by matching its
 * parameter name. The working att field is set back to null after every solve, so the next solve
 * does not inherit its edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace SelreTo.Types.Components;

public class Component_SelreToAttributes : SelreToPassThroughComponent
{
	protected override Bitmap Icon => Properties.Resources.ef_selreTo_Attributes;

	public override Guid ComponentGuid => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");

	public Component_SelreToAttributes()
		: base("SelreTo Attributes", "EF Att", "Create, Modify, or Deconstruct Attributes.", "selreTo", "03 Attributes")
	{
	}

	protected override void RegisterInputParams(GH_InputParamManager pManager)
	{
		// The list order fixes the index of each input and its twin output, so inserting a name
		// shifts every later pair. CreateParams runs before the loop, which reads both
		// dictionaries by that index.
		ParamNames = new List<string> { "Attributes", "Keys", "Values", "Name", "Layer", "Colour Source", "Object Colour", "Material Source", "Material Name", "Linetype", "Print Colour", "Print Width" };
		CreateParams();
		for (int i = 0; i < ParamNames.Count; i++)
		{
			base.Params.RegisterInputParam(InputParamDict[i]);
			base.Params.RegisterOutputParam(OutputParamDict[i]);
		}
		RegisterAutoFills();
	}

	internal override void RegisterAutoFills()
	{
		base.RegisterAutoFills();
	}

	/// <summary>
	/// Left empty because outputs are registered together with inputs in RegisterInputParams.
	/// </summary>
	protected override void RegisterOutputParams(GH_OutputParamManager pManager)
	{
	}

	protected override void SolveInstance(IGH_DataAccess DA)
	{
		base.SolveInstance(DA);
		// With no incoming attributes, a fresh SelreToData is used, so the component can create
		// attributes as well as modify them.
		if (att == null)
		{
			att = new SelreToData();
		}
		// Keys and values pair by position, so a count mismatch stops the solve instead of pairing
		// only some. For example, three keys and two values throws.
		if (values.Count != keys.Count)
		{
			throw SelreToException.KeyValueCountMismatch();
		}
		for (int i = 0; i < keys.Count; i++)
		{
			// Keys beginning with BakeName are not written from input. The cleanup further down
			// also strips any that are already present.
			if (!keys[i].StartsWith("BakeName"))
			{
				att.Attributes.SetUserString(keys[i], values[i]);
			}
		}
		if (!string.IsNullOrEmpty(_name))
		{
			att.Attributes.Name = _name;
		}
		if (selreToLayer != null)
		{
			att.Layer = selreToLayer;
		}
		if (!string.IsNullOrEmpty(colourSource))
		{
			switch (colourSource)
			{
			case "Object":
				att.Attributes.ColorSource = ObjectColorSource.ColorFromObject;
				break;
			case "Layer":
				att.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
				break;
			case "Parent":
				att.Attributes.ColorSource = ObjectColorSource.ColorFromParent;
				break;
			case "Material":
				att.Attributes.ColorSource = ObjectColorSource.ColorFromMaterial;
				break;
			// Any unrecognised text falls back to taking the colour from the layer.
			default:
				att.Attributes.ColorSource = ObjectColorSource.ColorFromLayer;
				break;
			}
		}
		if (colorIsSet)
		{
			// Warns when a source other than Object was given, or when none was given and the
			// attributes still take colour from the layer. In both cases the colour is still
			// stored below.
			if (!(string.IsNullOrEmpty(colourSource) || colourSource.Equals("Object")) || colourSource == null && att.Attributes.ColorSource == ObjectColorSource.ColorFromLayer)
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "If the Colour Source is not set to 'Object', then the Display Colour will not be the specified Object Colour");
			}
			att.Attributes.ObjectColor = objectColor;
		}
		if (!string.IsNullOrEmpty(materialSource))
		{
			switch (materialSource)
			{
			case "Object":
				att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
				break;
			case "Layer":
				att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
				break;
			case "Parent":
				att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromParent;
				break;
			// Unrecognised text, including Material, which the colour source accepts, falls back
			// to the layer.
			default:
				att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
				break;
			}
		}
		if (!string.IsNullOrEmpty(linetypeName))
		{
			// The name is resolved through the model's linetype table. When no match is found,
			// att.Linetype keeps whatever it already held.
			Linetype linetype = GlobalModelReference.ActiveModel.LineTypeTable.FindByName(linetypeName);
			SelreToModelComponent<Linetype> selreToModelComponent = linetype != null ? GlobalModelReference.ActiveModel.LineTypeTable.GetMatch(linetype) : null;
			if (selreToModelComponent != null)
			{
				att.Linetype = selreToModelComponent;
			}
		}
		if (printColorIsSet)
		{
			att.Attributes.PlotColor = printColor;
		}
		if (printWidthIsSet)
		{
			att.Attributes.PlotWeight = printWidth;
		}
		if (renderMaterial != null)
		{
			att.renderMaterial = renderMaterial;
			if (!string.IsNullOrEmpty(materialSource) && !materialSource.Equals("Object"))
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "If the Material Source is not set to 'Object', then the returned Material will not match.");
			}
		}
		// Any non-null name, even one with no match, switches the linetype source to the object. A
		// name not found in the active document leaves the index at -1.
		if (linetypeName != null)
		{
			att.Attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
			att.Attributes.LinetypeIndex = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName)?.Index ?? -1;
		}
		// Clears each BakeName user string, including any carried in on the incoming attributes,
		// by setting its value to null before the outputs are read.
		System.Collections.Specialized.NameValueCollection userStrings = att.Attributes.GetUserStrings();
		foreach (string key in userStrings)
		{
			if (key.StartsWith("BakeName"))
			{
				att.Attributes.SetUserString(key, null);
			}
		}
		// Outputs are matched by name rather than position, so a name with no case here gets no
		// data.
		for (int i = 0; i < base.Params.Output.Count; i++)
		{
			string name = base.Params.Output[i].Name;
			switch (name)
			{
			case "Attributes":
				DA.SetData(i, att);
				break;
			case "Keys":
				DA.SetDataList(i, att.GetUserStrings());
				break;
			case "Values":
				// Values follow the order of AllKeys, one per key.
				DA.SetDataList(i, from k in att.Attributes.GetUserStrings().AllKeys
					select att.Attributes.GetUserString(k));
				break;
			case "Name":
				DA.SetData(i, att.Attributes.Name);
				break;
			case "Layer":
				DA.SetData(i, att.Layer);
				break;
			case "Colour Source":
				DA.SetData(i, att.Attributes.ColorSource);
				break;
			case "Display Colour":
				// No colour is output while the colour comes from the parent object.
				if (att.Attributes.ColorSource != ObjectColorSource.ColorFromParent)
				{
					DA.SetData(i, att.GetColor());
				}
				break;
			case "Linetype":
				if (att.Linetype != null && att.Linetype.Value != null)
				{
					DA.SetData(i, RhinoDoc.ActiveDoc.Linetypes.FindIndex(att.Attributes.LinetypeIndex).Name);
				}
				break;
			case "Print Colour":
				DA.SetData(i, att.Attributes.PlotColor);
				break;
			case "Print Width":
				DA.SetData(i, att.Attributes.PlotWeight);
				break;
			case "Material Name":
				if (att.renderMaterial != null)
				{
					DA.SetData(i, att.renderMaterial.Name);
				}
				break;
			case "Material Source":
				DA.SetData(i, att.Attributes.MaterialSource);
				break;
			}
		}
		att = null;
	}
}
