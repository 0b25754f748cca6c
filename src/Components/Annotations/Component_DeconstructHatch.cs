/*
 * Grasshopper component that accepts one geometry item, unwraps it if it carries attached
 * attributes, and, when the result holds a Rhino hatch, outputs the hatch's exploded geometry, its
 * boundary curves, the pattern name, the pattern scale and the rotation in degrees. The pattern
 * name is looked up in the active Rhino document's pattern table. Input that is not a hatch yields
 * five empty lists rather than an error.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Annotations
{
    public class Component_DeconstructHatch : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public Component_DeconstructHatch()
            : base("Deconstruct Hatch", "DeHatch", "Deconstruct hatch", "selreTo", "04 Annotations")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Hatch", "H", "Hatch object", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Hatch Geometry", "C", "Exploded hatch geometry", GH_ParamAccess.list);
            pManager.Register_CurveParam("Boundary", "B", "Hatch boundary", GH_ParamAccess.list);
            pManager.Register_StringParam("Name", "N", "Hatch pattern name", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Scale", "S", "Hatch scale", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Rotation", "R", "Pattern rotation", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo iGoo = null;
            // The return value is ignored, so a missing input leaves iGoo null; the type test
            // below then fails and every output is set to an empty list.
            DA.GetData(0, ref iGoo);

            SelreToAttributedGeometry wrapper = iGoo as SelreToAttributedGeometry;
            // Attributed geometry is unwrapped here, so a hatch with attached attributes is
            // deconstructed the same way as a bare one.
            if (wrapper != null) iGoo = wrapper.Value;

            var geo = new List<GeometryBase>();
            var curves = new List<Curve>();
            var pattern = new List<string>();
            var scale = new List<double>();
            var rotation = new List<double>();

            if (iGoo is SelreToGeometricGoo<Hatch> iGH_Hatch)
            {
                geo.AddRange(iGH_Hatch.Value.Explode());
                // Passing true asks RhinoCommon for the outer boundary curves only; inner loops
                // such as holes are not returned.
                curves.AddRange(iGH_Hatch.Value.Get3dCurves(true));
                // The pattern index is resolved against whichever document is active, so the
                // reported name depends on the open document.
                string name = RhinoDoc.ActiveDoc.HatchPatterns[iGH_Hatch.Value.PatternIndex].Name;
                pattern.Add(name);
                double patternScale = iGH_Hatch.Value.PatternScale;
                scale.Add(patternScale);
                double patternradians = iGH_Hatch.Value.PatternRotation;
                // Rhino stores the rotation in radians; for example, PI/2 is reported as 90.
                double patternRotation = RadianToDegree(patternradians);
                rotation.Add(patternRotation);
            }

            DA.SetDataList(0, geo);
            DA.SetDataList(1, curves);
            DA.SetDataList(2, pattern);
            DA.SetDataList(3, scale);
            DA.SetDataList(4, rotation);
        }

        /// <summary>
        /// Multiplies by 180/PI: PI gives 180 and 0.5 gives about 28.65.
        /// </summary>
        private static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }
        protected override Bitmap Icon => Properties.Resources.ef_Deconstruct_Hatch;

        public override Guid ComponentGuid => new Guid("91DEB854-7F4F-4E1E-8667-B36ED37A735A");
    }

}
