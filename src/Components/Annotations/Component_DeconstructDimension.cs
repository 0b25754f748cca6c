/*
 * Grasshopper component that breaks one annotation into its measured value, plain text, plane,
 * control points and dimension style name. SolveInstance first unwraps a
 * SelreToAttributedGeometry, then branches on the wrapped RhinoCommon type (linear, angular or
 * radial dimension, or leader). Each branch collects its own control points, and the dimension
 * branches fill the remaining fields through AddInfo. Every field is written as a list to outputs
 * 0–4, and an unsupported type only raises a warning.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Annotations
{
    public class Component_DeconstructDimension : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public Component_DeconstructDimension() : base("Deconstruct Dimension", "DeDim", "Deconstruct dimension object", "selreTo", "04 Annotations") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Dimension", "D", "Dimension object", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs are lists, but each solve puts a single item in all of them except Points.
            pManager.Register_DoubleParam("Value", "V", "Measured value", GH_ParamAccess.list);
            pManager.Register_StringParam("Text", "T", "Text override", GH_ParamAccess.list);
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object", GH_ParamAccess.list);
            pManager.Register_PointParam("Points", "C", "Dimension control points", GH_ParamAccess.list);
            pManager.Register_StringParam("Style", "S", "Dimension style", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo gooAnnot = null;

            // With no input the method returns before any SetDataList, so every output stays
            // empty.
            if (!DA.GetData(0, ref gooAnnot)) return;

            var numsToOut = new List<double>();
            var textsToOut = new List<string>();
            var planesToOut = new List<Plane>();
            var pointsToOut = new List<Point3d>();
            var stylesToOut = new List<string>();

            // initialize variables
            var numVal = 0.0;
            // A branch that does not overwrite a field keeps these defaults: the leader branch
            // never sets numVal, so a leader reports Value 0.
            var plainText = "";
            var plane = Plane.WorldXY;
            var points3d = new List<Point3d>();
            var dimStyleName = "";

            // Unwraps attribute-carrying geometry so the switch below matches the inner typed goo.
            if (gooAnnot is SelreToAttributedGeometry egooAnnot) gooAnnot = egooAnnot.Value;

            switch (gooAnnot)
            {
                case SelreToGeometricGoo<LinearDimension> pLinear:
                    // The plane must be set before PtOnPln is called; AddInfo later overwrites it
                    // with the same dimension plane.
                    plane = pLinear.Value.Plane;

                    // Extension line ends are 2D coordinates in the dimension plane and are mapped
                    // to world points.
                    points3d.Add(PtOnPln(pLinear.Value.ExtensionLine1End, plane));
                    points3d.Add(PtOnPln(pLinear.Value.ExtensionLine2End, plane));

                    AddInfo(pLinear.Value, out numVal, out plainText, out plane, out dimStyleName);
                    break;

                case SelreToGeometricGoo<AngularDimension> pAngles:
                    plane = pAngles.Value.Plane;

                    // Seven points come out in this order: three defining points, center, two arc
                    // points and the text point.
                    pAngles.Value.Get3dPoints(out Point3d pAng3d1, out Point3d pAng3d2, out Point3d pAng3d3,
                        out Point3d pAng3dCenter,
                        out Point3d pAng3dArc1, out Point3d pAng3dArc2, out Point3d pAng3dTextPoint);
                    points3d.AddRange(new List<Point3d> { pAng3d1, pAng3d2, pAng3d3, pAng3dCenter, pAng3dArc1, pAng3dArc2, pAng3dTextPoint });

                    AddInfo(pAngles.Value, out numVal, out plainText, out plane, out dimStyleName);
                    break;

                case SelreToGeometricGoo<Leader> pLeaders:
                    // A leader is read directly here instead of through AddInfo, which accepts
                    // only a Dimension.
                    plainText = pLeaders.Value.PlainText;
                    plane = pLeaders.Value.Plane;
                    dimStyleName = pLeaders.Value.DimensionStyle.Name;

                    Point3d[] points = pLeaders.Value.Points3D;
                    foreach (Point3d pt in points) points3d.Add(pt);
                    break;

                case SelreToGeometricGoo<RadialDimension> pRadial:
                    plane = pRadial.Value.Plane;
                    // Four points: two defining points, center and knuckle.
                    pRadial.Value.Get3dPoints(out Point3d pRad3d1, out Point3d pRad3d2, out Point3d pRad3dCenter, out Point3d pRad3dKnuckle);
                    points3d.AddRange(new List<Point3d> { pRad3d1, pRad3d2, pRad3dCenter, pRad3dKnuckle });

                    AddInfo(pRadial.Value, out numVal, out plainText, out plane, out dimStyleName);
                    break;

                default:
                    // Returns before any output is set, so every output is empty for this input.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Annotation type not yet implemented");
                    return;
            }

            numsToOut.Add(numVal);
            textsToOut.Add(plainText);
            planesToOut.Add(plane);
            stylesToOut.Add(dimStyleName);

            DA.SetDataList(0, numsToOut);
            DA.SetDataList(1, textsToOut);
            DA.SetDataList(2, planesToOut);
            // points3d holds all control points of the branch, so Points can carry several items.
            DA.SetDataList(3, points3d);
            DA.SetDataList(4, stylesToOut);
        }

        /// <summary>
        /// Plane.PointAt(u, v) gives origin + u·XAxis + v·YAxis; for origin (10,0,0) with world
        /// axes, (2,3) becomes (12,3,0).
        /// </summary>
        public Point3d PtOnPln(Point2d pt2d, Plane pln)
        {
            return pln.PointAt(pt2d.X, pt2d.Y);
        }

        /// <summary>
        /// Assigns all four out values from the dimension, replacing whatever the caller set
        /// before, including the plane.
        /// </summary>
        public static void AddInfo(Dimension dimension, out double numVal, out string plainText, out Plane plane, out string dimStyleName)
        {
            numVal = dimension.NumericValue;
            plainText = dimension.PlainText;
            plane = dimension.Plane;
            dimStyleName = dimension.DimensionStyle.Name;
        }

        protected override Bitmap Icon => Properties.Resources.ef_Deconstruct_Dimension;
        public override Guid ComponentGuid => new Guid("DB18B89E-83E2-4935-BCB2-C8B12DA0F607");
    }
}
