// Stand-in for the host (RhinoCommon): text alignment and mask members of annotations (the alignments are held as a TextJustification).
using System;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public abstract partial class AnnotationBase
    {
        /// <summary>
        /// Alignments live in the justification flags, so MiddleOfTop and BottomOfTop read back as
        /// Top and lower values as Bottom; RhinoCommon keeps each value.
        /// </summary>
        public DimensionStyle.MaskType MaskColorSource { get; set; }
    }

    public partial class TextEntity
    {
        public TextHorizontalAlignment TextHorizontalAlignment
        {
            get => Justification.HasFlag(TextJustification.Right) ? TextHorizontalAlignment.Right : Justification.HasFlag(TextJustification.Center) ? TextHorizontalAlignment.Center : TextHorizontalAlignment.Left;
            set => Justification = (Justification & ~(TextJustification.Left | TextJustification.Center | TextJustification.Right))
                | (value == TextHorizontalAlignment.Right ? TextJustification.Right : value == TextHorizontalAlignment.Center ? TextJustification.Center : TextJustification.Left);
        }
        public TextVerticalAlignment TextVerticalAlignment
        {
            get => Justification.HasFlag(TextJustification.Top) ? TextVerticalAlignment.Top : Justification.HasFlag(TextJustification.Middle) ? TextVerticalAlignment.Middle : TextVerticalAlignment.Bottom;
            set => Justification = (Justification & ~(TextJustification.Bottom | TextJustification.Middle | TextJustification.Top))
                | (value switch
                {
                    TextVerticalAlignment.Top or TextVerticalAlignment.MiddleOfTop or TextVerticalAlignment.BottomOfTop => TextJustification.Top,
                    TextVerticalAlignment.Middle => TextJustification.Middle,
                    _ => TextJustification.Bottom
                });
        }
    }
}
