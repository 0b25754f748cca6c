using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Hidden from the toolbar. It sits in the "selreTo" category, unlike Component_DefineObjAtt in
    /// "selreTo Beta", and builds the same attribute data.
    /// </summary>
    public class Component_DefineObjAtt_OBSOLETE : SelreTo.Types.Components.SelreToComponent
    {
        /// <summary>
        /// Initializes a new instance of the Component_DefineObjAtt_OBSOLETE class.
        /// </summary>
        [Obsolete]
        public Component_DefineObjAtt_OBSOLETE()
          : base("Define Object Attributes", "Attributes", 
                "Define a set of attributes to bake with objects",
                "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Layer(), "Layer", "[]L", "Object Layer. Connect ValueList for active layers.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Color", "C", "Color input", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            // The layer value list is attached to input index 3.
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.Layers);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            System.Collections.Generic.List<string> userkeys = new System.Collections.Generic.List<string>();
            // Inputs are read by parameter name, so renaming a parameter breaks its lookup.
            DA.GetDataList("User Keys", userkeys);
            System.Collections.Generic.List<string> uservalues = new System.Collections.Generic.List<string>();
            DA.GetDataList("User Values", uservalues);
            string? name = null;
            DA.GetData("Name", ref name);
            IGH_Goo? layer = null;
            DA.GetData("Layer", ref layer);
            // The layer arrives as generic goo and is converted by GetSelreToLayerFromGeneric.
            var selreToLayer = Utilities.Attributes.GetSelreToLayerFromGeneric(layer);
            GH_Colour? color = null;
            DA.GetData("Color", ref color);

            // Any exception while building the data is shown as an error and leaves the output
            // empty.
            try
            {
                var data = new Types.SelreToData(userkeys, uservalues, name, selreToLayer);
                // A SelreToColor carries its own color source. Any other color uses
                // ColorFromObject, so ObjectColor takes effect.
                if (color != null) { data.Attributes.ColorSource = (color as Types.SelreToColor)?.source ?? Rhino.DocObjects.ObjectColorSource.ColorFromObject; data.Attributes.ObjectColor = color.Value; }
                DA.SetData(0, data);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ObjAttr;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6");
    }
}
