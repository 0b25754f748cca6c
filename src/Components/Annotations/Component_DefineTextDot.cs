/*
 * Makes a Rhino text dot from text and a location, sets its font face and height, and outputs it
 * wrapped for selreTo. Text is required. Location, font and size have registered defaults: the
 * world origin, Arial and 14.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.NodeInCode;
using System;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineTextDot : SelreToComponent
    {
        public Component_DefineTextDot()
            : base("Define Text Dot", "TextDot", "Define text dot object", "selreTo", "04 Annotations")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Location", "P", "TextDot Location", GH_ParamAccess.item, new Point3d(0, 0, 0));
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Size", "S", "Text size", GH_ParamAccess.item, 14);
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("TextDot", "T", "Text dot object", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            string text = null;
            // Missing text ends the solve with no output.
            if (!DA.GetData(0, ref text)) return;

            var location = new Point3d();
            if (!DA.GetData(1, ref location)) return;

            var font = string.Empty;
            // The result is not checked; when unconnected, the registered default Arial is read.
            DA.GetData(2, ref font);

            var textSize = 14;
            DA.GetData(3, ref textSize);


            var textDot = new TextDot(text, location);
            // If Rhino reports the dot as invalid, nothing is output.
            if (!textDot.IsValid) return;

            // The font is set after construction; the integer size becomes the dot's font height.
            textDot.FontHeight = textSize;
            textDot.FontFace = font;

            DA.SetData(0, new SelreToGeometricGoo<TextDot>(textDot));
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Define_Text_Dot;

        public override Guid ComponentGuid => new Guid("99100B33-7B13-4CF7-AED8-DFD794714443");
    }
}
