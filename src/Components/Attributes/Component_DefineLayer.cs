/*
 * Defines a Grasshopper component that turns a required layer name and an optional colour into a
 * SelreToLayer value on its single output. SolveInstance reads the name first and stops if none
 * arrives. The colour is applied only when one is supplied, so otherwise the layer keeps whatever
 * colour its constructor sets.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Types;
using System.Xml.Serialization;
using Rhino;
using SelreTo.Types;
using SelreTo.Components.Params;
using SelreTo.Types.Components;


namespace SelreTo.Components.Attributes
{
    public class Component_DefineLayer : SelreToComponent
    {
        public Component_DefineLayer() : base("Define Layer", "Layer", 
            "Define Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"",
            "selreTo Beta", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(Language.ParameterLabels.LayerName().Name.ToString(),
                                        Language.ParameterLabels.LayerName().NickName.ToString(),
                                        Language.ParameterLabels.LayerName().Description.ToString(),
                                        GH_ParamAccess.item);
            pManager.AddColourParameter(Language.ParameterLabels.LayerColor().Name.ToString(),
                                        Language.ParameterLabels.LayerColor().NickName.ToString(),
                                        Language.ParameterLabels.LayerColor().Description.ToString(),
                                        GH_ParamAccess.item);
            // Index 1 is the colour input registered just above. Marking it optional lets the
            // component run with only a name, which SolveInstance relies on.
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Layer(),
                                        "Layer",
                                        "L",
                                        "Layer",
                                        GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = null;
            // Without a name no layer is built and nothing is written to the output.
            if (!DA.GetData(0, ref name))
                return;
            SelreToLayer newLayer = new SelreToLayer(name);

            Color col = default(Color);
            // GetData returns false when the optional colour is not supplied, which leaves the
            // layer's colour untouched.
            if (DA.GetData(1, ref col))
                newLayer.Color = col;
            //Output data
            DA.SetData(0, newLayer);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_selreTo_Layer;

        /// <summary>
        /// Grasshopper identifies saved instances of this component by this GUID, so changing it
        /// breaks files that already contain the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B243E218-53D0-406B-A787-CBEB312C5ACA");
    }
}
