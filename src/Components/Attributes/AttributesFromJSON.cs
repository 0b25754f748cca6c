/*
 * Turns a JSON text input into a selreTo attributes value for the Grasshopper canvas.
 * SolveInstance reads the single text item, skips null or empty text, and hands it to
 * Utilities.Attributes.FromJSON, whose result goes straight to the only output.
 */
using Grasshopper.Kernel;
using Newtonsoft.Json;
using System;

namespace SelreTo.Components.Attributes
{
    public class Component_AttributesFromJSON : GH_Component
    {
        public Component_AttributesFromJSON()
          : base("AttributesFromJSON", "AttFromJSON",
              "Deserialize a JSON Object into selreTo Attributes.",
              "selreTo", "03 Attributes")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("JSON String", "J", "Text of JSON object", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("selreTo Attributes", "A", "If successful, selreTo Attribute", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var jsonText = "";
            // No data on the input, or a failed conversion to text, ends the solve with the output
            // left empty.
            if (!DA.GetData(0, ref jsonText)) return;
            // An empty string is not passed on, so FromJSON is called only with some text.
            if (string.IsNullOrEmpty(jsonText)) return;
            DA.SetData(0, Utilities.Attributes.FromJSON(jsonText));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Attributes_From_JSON;

        public override Guid ComponentGuid
        {
            get { return new Guid("768F7CF3-6306-4794-A440-0ED692A38897"); }
        }
    }
}
