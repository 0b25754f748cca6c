/*
 * Creates a radius dimension from a center point and a tip point on the circle. A label point,
 * plane, style name and overwrite text are optional. The radius is the center-to-tip distance. An
 * unwired label point is placed at 90% of that radius along the center-to-tip direction. The plane
 * keeps its orientation but is always moved to the center. Overwrite text and the internalize
 * toggle are applied only when creation succeeds. A null or invalid result raises a warning but is
 * still output.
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
    public class Component_DefineRadialDimension : SelreToComponent
    {
        #region constructor
        public Component_DefineRadialDimension()
          : base("Define Radial Dimension", "RadialDim",
            "Define Radial Dimension Object",
            "selreTo", "04 Annotations")
        {
            // Read later as booleanToggles[0], which decides whether InternalizeValue is applied.
            AddToggleState("internalize", "Internalize Values", "",
                "Internalize", "When checked, the measured value will be used as overwrite text.", false);
        }

        #endregion

        #region standard properties
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.ef_Define_Radial_Dimension;

        public override Guid ComponentGuid => new Guid("E6A50221-A9CE-4EBE-ACFA-7771D1C2C358");

        #endregion

        #region Inputs / Outputs

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Center", "C", "Center", GH_ParamAccess.item);
            pManager.AddPointParameter("Tip", "T", "Point for the tip of dimension on circle", GH_ParamAccess.item);
            
            pManager.AddPointParameter("Dimension Point", "D", "Location of the dimension", GH_ParamAccess.item);
            // The plane has a World XY default, which is why input 3 is not in the optional list
            // below.
            pManager.AddPlaneParameter("Dimension Plane", "P", "Plane of the dimension. If omitted, XY will be used.", GH_ParamAccess.item, Plane.WorldXY);

            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);

            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);


            pManager[2].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;


            AutoFillValueList.RegisterParam(Params.Input[4], Params.Input[4], AutoFillValueList.ValueListType.DimStyles);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Radial Dimension", "RD", "Radial Dimension", GH_ParamAccess.item);
        }

        #endregion

        #region solve instance

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d center = new Point3d();
            if (!DA.GetData(0, ref center)) return;

            Point3d tip = new Point3d();
            if (!DA.GetData(1, ref tip)) return;

            // Example: center (0,0,0) and tip (10,0,0) give radius 10 and offset 9.
            double radius = (tip - center).Length;
            double offset = radius *0.9;

            // Point3d.Unset is the marker that shows the label-point input was left empty.
            Point3d point = Point3d.Unset;
            DA.GetData(2, ref point);

            Plane plane = new Plane();
            DA.GetData(3, ref plane);
            // Only the origin is replaced, so the dimension is centered on the given center while
            // keeping the wired plane's axes.
            plane.Origin = center;

            string dimStyle = "";
            DA.GetData(4, ref dimStyle);

            DimensionStyle ds = SelreTo.Utilities.Annotations.GetDimensionStyle(dimStyle);

            var overwriteText = "";
            DA.GetData(5, ref overwriteText);

            var radialInputDirection = tip- center;
            radialInputDirection.Unitize();

            // Continuing the example, the label point becomes (0,0,0) + (1,0,0)*9 = (9,0,0).
            // Coincident center and tip give a radius of 0, which the warning below covers.
            if (point == Point3d.Unset) point = center + radialInputDirection*offset;

            RadialDimension radialDim = RadialDimension.Create(ds, AnnotationType.Radius, plane, center, tip, point);
            // Overwrite text goes on before internalizing, and both are skipped when creation
            // returned null.
            if(radialDim != null && overwriteText != string.Empty) SelreTo.Utilities.Annotations.SetOverwriteText(radialDim, overwriteText);
            if (radialDim != null && booleanToggles[0].State) SelreTo.Utilities.Annotations.InternalizeValue(radialDim);

            // A warning rather than an error, so the output is still set below even when the
            // dimension is null or invalid.
            if (radialDim == null || !radialDim.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Radial Dimension is not valid. Might be zero length.");
            }

            DA.SetData(0, new SelreToGeometricGoo<RadialDimension>(radialDim));
        }

        #endregion  
    }

}
