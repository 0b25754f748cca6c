using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using System;
using System.Drawing;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Splits attributed geometry into plain geometry and its selreTo attribute data.
    /// </summary>
    public class Component_DetachAttributes : SelreToComponent
    {
        public Component_DetachAttributes()
          : base("Detach Attributes", "DetAtt", "Split an object into its geometry and selreTo attributes", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to ", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Geometry without attributes");
            pManager.Register_GenericParam("Attributes", "A", "selreTo object attributes");
        }
        /// <summary>
        /// Left empty, so the base class's pre-solve step does not run.
        /// </summary>
        protected override void BeforeSolveInstance() { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.IGH_GeometricGoo? geo = null;
            if (!DA.GetData(0, ref geo)) return;

            // A duplicate is output, so downstream changes to the geometry do not touch the input
            // goo. Attributes are still read from the original geo.
            DA.SetData(0, geo.DuplicateGeometry());
            DA.SetData(1, Utilities.Attributes.GetSelreToData(geo));
        }
        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Selreto_GetEfAtt;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C94520AF-6B18-4FB5-933F-FF072F46DA2F");
    }
}
