/*
 * Builds a linear dimension between two required points, with an optional plane, offset, style
 * name and overwrite text. Style lookup and construction are both handed to the Annotations
 * utility helpers. The "internalize" toggle set up in the constructor is passed to the helper as
 * its final argument. Per its tooltip, the toggle makes the measured value the overwrite text.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineLinearDimension : SelreToComponent
    {
        #region constructor
        public Component_DefineLinearDimension()
          : base("Define Linear Dimension", "Linear Dim",
            "Define Linear Dimension",
            "selreTo", "04 Annotations")
        {
            // This is the toggle SolveInstance reads as booleanToggles[0], so its position in the
            // toggle list matters.
            AddToggleState("internalize", "Internalize Values", "",
                "Internalize", "When checked, the measured value will be used as overwrite text.", false);
        }

        #endregion

        #region standard properties
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.ef_Define_Linear_Dimension;

        public override Guid ComponentGuid => new Guid("DC43C1BF-36AC-431C-9C89-7D983723CB79");

        #endregion

        #region Inputs / Outputs

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);

            pManager.AddPlaneParameter("Plane", "Pl", "Plane for dimension. If omitted, dimension will be aligned.", GH_ParamAccess.item);

            // Defaults to 0, so an unwired offset still yields a value.
            pManager.AddNumberParameter("Offset", "O", "Dimension Offset from P1", GH_ParamAccess.item, 0);

            pManager.AddTextParameter("Dimension style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);


            // Only the two points are required; plane, offset, style and overwrite text may all be
            // left empty.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;


            // Hooks the dimension-style value list onto input 4.
            AutoFillValueList.RegisterParam(Params.Input[4], Params.Input[4], AutoFillValueList.ValueListType.DimStyles);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Linear Dimension", "LD", "Linear Dimension", GH_ParamAccess.item);
        }

        #endregion

        #region solve instance

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d point1 = new Point3d();
            if (!DA.GetData(0, ref point1)) return;

            Point3d point2 = new Point3d();
            if (!DA.GetData(1, ref point2)) return;

            // When no plane is wired, the default-constructed Plane value is passed to the helper
            // unchanged.
            Plane plane = new Plane();
            DA.GetData(2, ref plane);

            double offset = 0;
            DA.GetData(3, ref offset);

            // Left empty when no style is given; that empty name is what GetDimensionStyle
            // receives.
            var dimStyle = String.Empty;
            DA.GetData(4, ref dimStyle);

            // An empty string here is passed on as the overwrite text when none is wired.
            string overwriteText = string.Empty;
            DA.GetData(5, ref overwriteText);

            DimensionStyle ds = SelreTo.Utilities.Annotations.GetDimensionStyle(dimStyle);

            // The toggle state goes straight to the helper, so flipping it triggers a new
            // dimension on the next solve.
            LinearDimension ld = SelreTo.Utilities.Annotations.CreateLinearDimension(plane, point1, point2, offset, ds, overwriteText, booleanToggles[0].State);

            DA.SetData(0, new SelreToGeometricGoo<LinearDimension>(ld));
        }

        #endregion
    }
}
