using SelreTo.Components.Params;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino;
using System;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Hidden component. It builds a SelreToLayer from a name and an optional colour.
    /// </summary>
    public class Component_DefineLayer_OBSOLETE : SelreTo.Types.Components.SelreToComponent
    {
        /// <summary>
        /// Initializes a new instance of the Component_DefineLayer_OBSOLETE class.
        /// </summary>
        public Component_DefineLayer_OBSOLETE()
          : base("Define Layer", "Layer", 
                "Define Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"",
                "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Layer Name", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Layer(), "Layer", "L", "Layer", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string? layerName = null;
            // Without a name nothing is output, because the layer cannot be built.
            if (!DA.GetData(0, ref layerName)) return;

            var output = new Types.SelreToLayer(layerName);
            Color c = new Color();
            // The colour is assigned only when one is supplied. Otherwise the layer keeps whatever
            // colour its constructor gave it.
            if (DA.GetData(1, ref c)) output.Color = c;

            DA.SetData(0, output);
        }

        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_selreTo_Layer;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B243E218-53D0-406B-A787-CBEB312C5ACA");
    }
}
