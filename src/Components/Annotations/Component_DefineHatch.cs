/*
 * Creates Rhino hatches from a list of boundary curves, a named hatch pattern, a rotation in
 * degrees and a scale, and outputs each hatch wrapped for selreTo. The pattern name defaults to
 * Solid, is trimmed, and is looked up in the active Rhino document. A missing pattern or a failure
 * during creation becomes a component warning instead of an error. The pattern input receives an
 * auto-filled value list of patterns.
 */
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineHatch : SelreToComponent
    {
        public Component_DefineHatch()
            : base("Define Hatch", "Hatch", "Define hatch object to send to selreTo bake component", "selreTo", "04 Annotations")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Planar curve that represents hatch boundary", GH_ParamAccess.list);
            pManager.AddTextParameter("Pattern", "[]P", "Hatch pattern name. Connect ValueList for active patterns.", GH_ParamAccess.item, "Solid");
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation degrees", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.item, 1);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            // Must come after the inputs are added, because RegisterAutoFills reaches
            // Params.Input[1].
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Hatch", "H", "Hatch Object");
        }
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[1], AutoFillValueList.ValueListType.HatchPatterns);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) return;

            var patternName = string.Empty;
            DA.GetData(1, ref patternName);

            // A connected but empty string also falls back to Solid.
            if (string.IsNullOrEmpty(patternName))
            {
                patternName = "Solid";
            }

            var rotation = 0.0;
            DA.GetData(2, ref rotation);
            // Converts degrees to radians, as Hatch.Create expects: 90 becomes PI/2, about 1.571.
            rotation = Math.PI * (rotation / 180);

            var scale = 1.0;
            DA.GetData(3, ref scale);

            string trimmedName = string.Empty;

            // Trimming lets a name with stray spaces, such as " Solid ", still match.
            trimmedName = patternName.Trim();

            try
            {
                var hatchPattern = RhinoDoc.ActiveDoc.HatchPatterns.FindName(trimmedName);
                // Thrown only to reach the catch below, which turns the message into a warning.
                if (hatchPattern == null) throw new ArgumentException("No Hatch Pattern with that name could be found");

                // A single call can return several hatches when the curves bound more than one
                // region; the document's absolute tolerance is used.
                var hatches = Hatch.Create(curves, hatchPattern.Index, rotation, scale, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

                var output = hatches.Select(h => new SelreToGeometricGoo<Hatch>(h)).ToList();

                DA.SetDataList(0, output);
            }
            catch (Exception ex)
            {
                // When this runs, no output has been set, so the output stays empty.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.ef_Define_Hatch;

        public override Guid ComponentGuid => new Guid("1DC226DA-1214-40A9-9708-3E2AB8917594");
    }

}
