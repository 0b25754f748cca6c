/*
 * Serializes selreTo attributes to JSON text. The generic input may be geometry or attributes.
 * SolveInstance passes it to Utilities.Attributes.GetSelreToData to obtain a SelreToData container
 * and outputs that container's ToJSON string, the reverse of the AttributesFromJSON component.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json.Linq;
using SelreTo.Types;
using SelreTo.Utilities;
using System;
using System.Drawing;

namespace SelreTo.Components.Attributes
{
    public class Component_AttributesToJSON : GH_Component
    {
        public Component_AttributesToJSON() : base("AttributesToJSON", "AttToJSON",
            "Serialize SelreToAttributes into a JSON format", "selreTo", "03 Attributes")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("JSON", "J", "JSON format", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo input = null;
            // Returns without output when the input has no item.
            if (!DA.GetData(0, ref input)) return;

            // Geometry and attribute inputs both go through this one helper, so the JSON always
            // comes from the SelreToData it returns.
            SelreToData metadataContainer = Utilities.Attributes.GetSelreToData(input);
            DA.SetData(0, metadataContainer.ToJSON());
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Attributes_To_JSON;

        public override Guid ComponentGuid
        {
            get { return new Guid("28A42552-14C4-4A64-B56D-7156BBF26D7B"); }
        }
    }
}
