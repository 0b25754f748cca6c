/*
 * Grasshopper component that reads a text entity or a text dot, unwrapping attributed geometry
 * first, and outputs its plain text, base plane, height and justification. A text dot has no plane
 * or justification of its own, so one is built at the dot's point and middle center is reported.
 * Any other input leaves the defaults in place: empty text, a default-constructed plane, zero
 * height and a default justification.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;

namespace SelreTo.Components.Annotations
{
    public class Component_DeconstructText : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public Component_DeconstructText()
            : base("Deconstruct Text", "DeText", "Deconstruct text object", "selreTo", "04 Annotations")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Text Object", "T", "Text object to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Text", "T", "Text");
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object");
            pManager.Register_DoubleParam("Height", "H", "Text Height");
            pManager.Register_GenericParam("Justification", "J", "Text justification");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo iGoo = null;
            // Returns without setting any output when nothing is connected.
            if (!DA.GetData(0, ref iGoo)) return;

            // These defaults are what gets output when the input is neither a text entity nor a
            // text dot.
            var text = string.Empty;
            var plane = new Plane();
            var height = 0.0;
            var just = new TextJustification();

            if (iGoo is SelreToAttributedGeometry wrapper)
            {
                iGoo = wrapper.Value;
            }

            if (iGoo is SelreToGeometricGoo<TextEntity> textEntity)
            {
                text = textEntity.Value.PlainText;
                plane = textEntity.Value.Plane;
                height = textEntity.Value.TextHeight;
                just = textEntity.Value.Justification;
            }
            else if (iGoo is SelreToGeometricGoo<TextDot> textDot)
            {
                text = textDot.Value.Text;
                // A dot is only a point, so it is given a horizontal plane through that point with
                // a world Z normal of (0,0,1).
                plane = new Plane(textDot.Value.Point, new Vector3d(0.0, 0.0, 1.0));
                // The dot's font height is reported as the text height.
                height = textDot.Value.FontHeight;
                just = TextJustification.MiddleCenter;
            }

            DA.SetData(0, text);
            DA.SetData(1, plane);
            DA.SetData(2, height);
            DA.SetData(3, just);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Deconstruct_Text;

        public override Guid ComponentGuid => new Guid("222DF4B5-8EAF-48EA-B2E6-A5605507F820");
    }

}
