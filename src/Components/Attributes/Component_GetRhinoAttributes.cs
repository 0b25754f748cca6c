/*
 * Reads Rhino object attributes of a referenced geometry item from the active document: name,
 * layer, display color, render material name and source file. The layer is matched into the active
 * selreTo model's layer table, which is captured before solving. Items that already carry selreTo
 * attributes only raise a warning. Anything that is not referenced geometry leaves every output
 * null or default. The source file comes from a layer path containing .3dm, otherwise from the
 * active document's path.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SelreTo.Components.Attributes
{
    public class Component_GetRhinoAttributes : SelreToComponent
    {
        public Component_GetRhinoAttributes()
            : base("Get Rhino Attributes",
                "RhAtt",
                "Get the Rhino Attributes of an object.",
                "selreTo", "03 Attributes")
        {
            // Registers the toggle read as booleanToggles[0] in SolveInstance.
            AddToggleState("fullpath", "Return Full Layer Path",
                "",
                "Full Path", "When checked, the full layer path will be returned (i.e. including parent layers", false);
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name");
            // The layer output uses the plugin's own layer parameter, so the matched SelreToLayer
            // is passed on as a layer.
            Params.RegisterOutputParam(
                new SelreTo.Components.Params.Param_Layer()
                {
                    Name = "Layer",
                    NickName = "L",
                    Description = "Layer",
                    Access = GH_ParamAccess.item,
                    Optional = true
                });
            pManager.Register_GenericParam("Color", "C", "Color");
            pManager.Register_StringParam("Material Name", "Mn", "Name of the assigned material");
            pManager.Register_StringParam("Source File", "F", "If worksession geometry, outputs the file that the object came from.");
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // The active model is read once before the solve iterations, so every item is matched
            // against the same layer table.
            selreToModel = GlobalModelReference.ActiveModel;
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo iGoo = null;
            if (!DA.GetData(0, ref iGoo)) return;

            string name = null;
            string fullPath = null;
            Color color = new Color();
            string sourceFile = null;
            SelreToLayer layer = null;
            string materialName = null;
            // Attributed selreTo objects get only this warning; their outputs stay null.
            if (iGoo is ISelreToAttObject)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This component only retrieves information from objects in the Active document. In other cases, use the selreTo Attributes component.");
            }
            else if (iGoo is IGH_GeometricGoo geometricGoo && geometricGoo.IsReferencedGeometry)
            {
                // Only referenced geometry has an ID to look up; a lookup miss throws rather than
                // returning empty outputs.
                RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(geometricGoo.ReferenceID) ?? throw SelreToException.RhinoObjectNotFound(geometricGoo.ReferenceID);

                name = rhinoObject.Name;
                var layerPath = RhinoDoc.ActiveDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex).FullPath;

                // The raw layerPath is kept separately, because the source-file check below still
                // needs any file-name part.
                fullPath = SelreTo.Utilities.Attributes.RemoveFileNameFromLayer(layerPath);

                // The Rhino layer at the object's index is matched against the selreTo model's
                // layer table, and the match is cast to SelreToLayer.
                layer = (SelreToLayer)selreToModel.LayerTable.GetMatch(RhinoDoc.ActiveDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex));

                // DrawColor resolves the object's color source, such as by layer, into the color
                // actually displayed.
                color = rhinoObject.Attributes.DrawColor(RhinoDoc.ActiveDoc);

                // The result is null when the object has no render material.
                materialName = rhinoObject.RenderMaterial?.Name;

                if (layerPath.Contains(".3dm"))
                {
                    // Keeps the text before the first .3dm and appends the extension again; for
                    // example, Site.3dm::Walls gives Site.3dm.
                    sourceFile = layerPath.Split(new string[] { ".3dm" }, StringSplitOptions.RemoveEmptyEntries)[0] + ".3dm";
                }
                else
                {
                    // Layers without a .3dm in their path are attributed to the active document's
                    // own file.
                    sourceFile = RhinoDoc.ActiveDoc.Path;
                }
            }

            // With the toggle unchecked, the computed path is reduced to its leaf name.
            if (!booleanToggles[0].State)
            {
                fullPath = Layer.GetLeafName(fullPath);
            }

            // Outputs are set even when nothing was found, so other input yields nulls and an
            // empty color.
            DA.SetData(0, name);
            DA.SetData(1, layer);
            DA.SetData(2, color);
            DA.SetData(3, materialName);
            DA.SetData(4, sourceFile);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Get_Rhino_Attributes;

        public override Guid ComponentGuid => new Guid("CD005CA9-63D2-4C0E-A667-8AEA1AA85C52");
    }

}
