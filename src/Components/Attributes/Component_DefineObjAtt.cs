/*
 * Builds a SelreToData attribute set from user text keys and values, a name, a layer and a color
 * for baking with objects. Every input is optional. The layer arrives as a generic object and is
 * converted by GetSelreToLayerFromGeneric. The color is applied only when one is supplied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Utilities;
using SelreTo.Types.Components;

namespace SelreTo.Components.Attributes
{
    public class Component_DefineObjAtt : SelreToComponent
    {
        public Component_DefineObjAtt()
          : base("Define Object Attributes", "Attributes",
              "Define a set of attributes to bake with objects",
              "selreTo Beta", "03 Attributes")
        { }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
            // The layer is read as a generic object in SolveInstance, so this input is passed to
            // GetSelreToLayerFromGeneric rather than used as a typed layer.
            pManager.AddParameter(new Param_Layer(), "Layer", "[]L", "Object Layer. Connect ValueList for active layers.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Color", "C", "Color input", GH_ParamAccess.item);
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            // Registers the layer input (index 3) with AutoFillValueList using the Layers list
            // type. The index must stay in step with the AddParameter order above.
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.Layers);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Unconnected optional inputs leave these at their defaults: empty lists, a null name
            // and a null layer input.
            List<string> keys = new List<string>();
            DA.GetDataList("User Keys", keys);

            List<string> values = new List<string>();
            DA.GetDataList("User Values", values);

            string name = null;
            DA.GetData("Name", ref name);

            object layerInput = null;
            DA.GetData("Layer", ref layerInput);
            SelreToLayer layer = Utilities.Attributes.GetSelreToLayerFromGeneric(layerInput);

            Grasshopper.Kernel.Types.GH_Colour color = null;
            DA.GetData("Color", ref color);

            try
            {
                // Any exception from building the data, such as one raised by the SelreToData
                // constructor, is caught below and shown as an error on the component instead of
                // producing output.
                var data = new SelreToData(keys, values, name, layer);
                // When the color goo is a SelreToColor its own source is kept. Otherwise the
                // source is set to ColorFromObject so the supplied ObjectColor is the one used.
                if (color != null) { data.Attributes.ColorSource = (color as SelreToColor)?.source ?? Rhino.DocObjects.ObjectColorSource.ColorFromObject; data.Attributes.ObjectColor = color.Value; }
                DA.SetData(0, data);
            }
            catch (Exception e)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }
        protected override Bitmap Icon => Properties.Resources.ObjAttr;

        public override Guid ComponentGuid => new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6");
    }
}
