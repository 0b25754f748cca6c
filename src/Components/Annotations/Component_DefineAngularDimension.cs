/*
 * Builds a Rhino angular dimension from a center point and two points, and outputs it wrapped for
 * downstream selreTo components. A shared annotation helper makes the arc from the points, the
 * offset and the flip flag. The named style, or the active one, is then applied, optional
 * overwrite text is set, and when the Internalize toggle is checked the measured value becomes the
 * text. The origin and both points are required; offset, flip, style and overwrite text are
 * optional.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.NodeInCode;
using System;
using System.Linq;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineAngularDimension : SelreToComponent
    {
        public Component_DefineAngularDimension()
            : base("Define Angular Dimension", "AngularDim", "Define Angular Dimension Object", "selreTo", "04 Annotations")
        {
            // Registers the toggle that SolveInstance reads as booleanToggles[0].
            AddToggleState("internalize", "Internalize Values",
                "",
                "Internalize", "When checked, the measured value will be used as overwrite text.", false);
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            // The offset falls back to 100.0 when left unconnected.
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.item, 100.0);
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            // Attaches the dimension-style auto-fill value list to the style input at index 5.
            AutoFillValueList.RegisterParam(
                Params.Input[5],
                Params.Input[5],
                AutoFillValueList.ValueListType.DimStyles);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Angular Dimension", "AD", "Angular Dimension", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var origin = new Point3d();

            // Each of the three points is required; a missing one ends the solve with no output.
            if (!DA.GetData(0, ref origin)) return;

            var pt0 = new Point3d();

            if (!DA.GetData(1, ref pt0)) return;

            var pt1 = new Point3d();
            if (!DA.GetData(2, ref pt1)) return;

            var offset = 0.0;
            // Return values of the optional reads are ignored: offset takes the registered default
            // of 100, flip stays false, and style and text stay empty when nothing arrives.
            DA.GetData(3, ref offset);

            var flip = false;
            DA.GetData(4, ref flip);

            var dimstyle = string.Empty;
            DA.GetData(5, ref dimstyle);

            var text = string.Empty;
            DA.GetData(6, ref text);

            // The helper receives the offset and the flip flag; per the input description,
            // flipping selects the larger angle.
            var arc = SelreTo.Utilities.Annotations.GetArcFromCenterAnd2Pts(origin, pt0, pt1, offset, flip);


            // The same offset is passed again as the dimension's own offset.
            var angularDim = new AngularDimension(arc, offset);
            // An empty style name is passed through unchanged; per the input description, the
            // active style is used then.
            var style = SelreTo.Utilities.Annotations.GetDimensionStyle(dimstyle);

            angularDim.ParentDimensionStyle = style;

            // Overwrite text is applied only when some text was supplied.
            if (text != string.Empty) SelreTo.Utilities.Annotations.SetOverwriteText(angularDim, text);

            // Runs after any overwrite text has been set; per the toggle's description, the
            // measured value is then used as the overwrite text.
            if (booleanToggles[0].State) SelreTo.Utilities.Annotations.InternalizeValue(angularDim);

            DA.SetData(0, new SelreToGeometricGoo<AngularDimension>(angularDim));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Define_Angular_Dimension;

        public override Guid ComponentGuid => new Guid("59120A68-322D-4613-9C16-69A1609BC7CA");
    }
}
