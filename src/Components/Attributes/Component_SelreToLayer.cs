/*
 * Builds, edits or splits apart a SelreToLayer. RegisterInputParams creates one input and one
 * output for each name in ParamNames. SolveInstance runs the base solve first, then takes the
 * current layer or a new one, applies only the values that were supplied, and writes every output
 * by matching its name. The selreToLayer field is read after the base solve and is cleared at the
 * end of each solve.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.DocObjects;
using SelreTo.Types;
using SelreTo.Types.Components;

namespace SelreTo.Components.Attributes
{
    public class Component_SelreToLayer : SelreToPassThroughComponent
    {
        public Component_SelreToLayer()
          : base("SelreTo Layer", "EF Layer",
              "Create, Modify or Deconstruct a Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"",
              "selreTo", "03 Attributes")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // These names double as the keys for the output switch in SolveInstance, so renaming
            // one here also requires the matching case label to change.
            ParamNames = new List<string>() { "Layer", "Full Path", "Hidden", "Locked", "Display Colour", "Material Name", "Linetype", "Print Colour", "Print Width" };
            CreateParams();

            // Each index registers an input and an output together, keeping both sides in the same
            // order as ParamNames.
            for (int i = 0; i < ParamNames.Count; i++)
            {
                Params.RegisterInputParam(InputParamDict[i]);
                Params.RegisterOutputParam(OutputParamDict[i]);
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            //Empty, overriden
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);

            //Handle Layer Params
            if (selreToLayer == null)
            {
                selreToLayer = new SelreToLayer();
            }
            else
            {
                // An incoming layer is wrapped in a new SelreToLayer before any assignment, so the
                // edits below apply to that new instance.
                selreToLayer = new SelreToLayer(selreToLayer);
            }

            //Begin assigment
            if (!string.IsNullOrEmpty(fullpath)) selreToLayer.FullPath = fullpath;
            // The input is Hidden while the layer stores visibility, so the value is inverted both
            // here and on output: Hidden true gives IsVisible false.
            if (hiddenIsSet) selreToLayer.Value.IsVisible = !isHidden;
            if (lockedIsSet) selreToLayer.Value.IsLocked = isLocked;
            if (colorIsSet) selreToLayer.Value.Color = displayColor;
            if (printColorIsSet) selreToLayer.Value.PlotColor = printColor;
            if (printWidthIsSet) selreToLayer.Value.PlotWeight = printWidth;
            if (renderMaterial != null)
            {
                selreToLayer.renderMaterial = renderMaterial;
            }
            if (linetypeName != null)
            {
                // A linetype name that the active document does not contain sets the index to -1.
                selreToLayer.Value.LinetypeIndex = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName)?.Index ?? -1;
            }


            //One last loop for outputs
            for (int i = 0; i < Params.Output.Count; i++)
            {
                // Outputs are matched by name rather than position, so each value lands on the
                // right output even if their order changes.
                string name = Params.Output[i].Name;
                switch (name)
                {
                    case "Layer":
                        DA.SetData(i, selreToLayer);
                        break;
                    case "Full Path":
                        DA.SetData(i, selreToLayer.FullPath);
                        break;
                    case "Hidden":
                        DA.SetData(i, !selreToLayer.Value.IsVisible);
                        break;
                    case "Locked":
                        DA.SetData(i, selreToLayer.Value.IsLocked);
                        break;
                    case "Display Colour":
                        DA.SetData(i, selreToLayer.Value.Color);
                        break;
                    case "Print Colour":
                        DA.SetData(i, selreToLayer.Value.PlotColor);
                        break;
                    case "Print Width":
                        DA.SetData(i, selreToLayer.Value.PlotWeight);
                        break;
                    case "Linetype":
                        DA.SetData(i, RhinoDoc.ActiveDoc.Linetypes.FindIndex(selreToLayer.Value.LinetypeIndex).Name);
                        break;
                    case "Material Name":
                        // The layer's own render material wins. Failing that, the document
                        // material at RenderMaterialIndex is used, and a negative index leaves the
                        // output null.
                        string materialName = null;
                        if (selreToLayer.renderMaterial != null) materialName = selreToLayer.renderMaterial.Name;
                        if (materialName == null && selreToLayer.Value.RenderMaterialIndex >= 0)
                        {
                            materialName = RhinoDoc.ActiveDoc.Materials[selreToLayer.Value.RenderMaterialIndex].Name;
                        }
                        DA.SetData(i, materialName);
                        break;
                    default:
                        break;
                }
            }

            // Clearing the field keeps this layer from carrying over into the next solve; that
            // solve starts again from whatever the base solve sets, or from a new layer.
            selreToLayer = null;

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_selreTo_Layer;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5D34755C-B027-4171-864C-7E244CE3EC28"); }
        }
    }
}
