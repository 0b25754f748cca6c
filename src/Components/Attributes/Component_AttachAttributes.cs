/*
 * Pairs one geometry item with attribute data to form a single attributed object for later baking.
 * The attribute input accepts any goo, which a utility converts into selreTo data before both are
 * combined into SelreToAttributedGeometry.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

namespace SelreTo.Components.Attributes
{
    public class Component_AttachAttributes : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public Component_AttachAttributes()
            : base
            ("Attach Attributes",
            "AttAtt",
            "Attach attributes to geometry, creating a complete attributed object.",
            "selreTo", "03 Attributes")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributed Geometry", "AG", "Geometry with Attributes Attached");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo geo = null;
            // Both inputs are required; if either one is missing, nothing is output.
            if (!DA.GetData(0, ref geo)) return;

            IGH_Goo value = null;
            if (!DA.GetData(1, ref value)) return;

            // The generic input is converted here, so the wrapper receives selreTo data rather
            // than the raw goo.
            var eData = SelreTo.Utilities.Attributes.GetSelreToData(value);

            // Downstream components, such as the deconstruct components, reach the geometry again
            // through the wrapper's Value.
            var attGeo = new SelreToAttributedGeometry(geo, eData);

            DA.SetData(0, attGeo);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Attach_selreTo_Attributes;

        public override Guid ComponentGuid => new Guid("4E9E622A-71E9-4D94-A4A5-9BB242521DE8");
    }

}
