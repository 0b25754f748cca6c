using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;
using SelreTo.Types;
using Rhino.Display;
using SelreTo.Types.Components;
using System.Drawing;
using System.Windows.Forms;
using SelreTo.Properties;
using SelreTo.Interaction;

namespace SelreTo.Components.Reference
{
    /// <summary>
    /// Reference component that outputs Rhino objects on the named layer.
    /// </summary>
    public class Component_RefLayer : SelreToReferenceComponent
    {
        public Component_RefLayer() : base("Reference by Layer", "RefLay", "Reference Rhino objects by Layer.", "selreTo", "01 Reference")
        {
            this.MaxNumberOfInputs = 2;
            this.BaseNumberOfInputs = 1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Layer name", "[]L", "Layer name to reference objects from. Connect ValueList for active layers.", GH_ParamAccess.item);
            // RegisterAutoFills reads Params.Input[0], so it must follow the AddTextParameter
            // call.
            RegisterAutoFills();
        }

        internal override void RegisterAutoFills()
        {
            // Links the first input to an autofilled value list of layer names.
            AutoFillValueList.RegisterParam(Params.Input[0], AutoFillValueList.ValueListType.Layers);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The check state comes from the stored "ignoreCase" value, which defaults to true.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this._validInputs)
                return;

            AssignRhinoDoc(ref this._rhinoDoc, DA);

            string layerName = "*";

            //grab the remaining inputs. Assigns an offset of 1 if a path input is present
            if (!DA.GetData(this._hasFilePaths ? 1 : 0, ref layerName))
                return;

            // Any exception from the lookup becomes an error message on the component. The output
            // is then left unset rather than the solve failing.
            try
            {
                var geo = SelreTo.Utilities.Reference.WithFilter(this._rhinoDoc, this.FilterSettings, SelreTo.Utilities.Filter.FilterType.Layer, layerName, this.CaseSensitive, this.UseGhostGeometry);
                DA.SetDataList(0, geo);
            }
            catch(Exception e)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"selreTo encountered an error: {e.Message}");
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Reference_by_Layer;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BA27BDB1-E99E-4D4D-9228-24AA0C27D613");
    }
}
