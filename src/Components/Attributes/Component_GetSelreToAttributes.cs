/*
 * Splits referenced geometry into a duplicate of its geometry and the SelreToData read from it.
 * The two outputs are filled from the same input item in each solve.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using SelreTo.Types.Components;

using SelreTo.Utilities;

namespace SelreTo.Components.Attributes
{
    public class Component_GetSelreToAttributes : SelreToComponent
    {
        public Component_GetSelreToAttributes()
          : base("Get selreTo Attributes", "GetAtt",
              "Split an object into its geometry and selreTo attributes",
              "selreTo Beta", "03 Attributes")
        { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access: each item is split on its own, and an empty input returns without
            // output.
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to ", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Geometry without attributes");
            pManager.Register_GenericParam("Attributes", "A", "selreTo object attributes");
        }

        protected override void BeforeSolveInstance()
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo referencedGeometry = null;
            if (!DA.GetData(0, ref referencedGeometry)) return;

            // Outputs a duplicate rather than the input goo, and the attributes go to the second
            // output.
            DA.SetData(0, referencedGeometry.DuplicateGeometry());
            DA.SetData(1, referencedGeometry.GetSelreToData());
        }

        protected override Bitmap Icon => Properties.Resources.Selreto_GetEfAtt;

        public override Guid ComponentGuid => new Guid("C94520AF-6B18-4FB5-933F-FF072F46DA2F");
    }
}
