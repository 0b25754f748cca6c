using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using System.Drawing;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// Attributes of the Data Description parameter: a label under the parameter shows the current shift.
    /// </summary>
    public class DescMessage : GH_FloatingParamAttributes
    {
        /// <summary>
        /// Copy of the shift taken at construction. It is used only when Owner is not a
        /// Param_DataDesc.
        /// </summary>
        internal int shift;

        public DescMessage(Param_DataDesc owner) : base(owner)
        {
            shift = owner.shift;
        }

        /// <summary>
        /// The owner's current shift.
        /// </summary>
        private int Current => (Owner as Param_DataDesc)?.shift ?? shift;

        /// <summary>
        /// Text of the label, empty while the data is not shifted.
        /// </summary>
        public string Label => Current == 0 ? string.Empty : $"Shift {(Current > 0 ? "+" : "")}{Current}";

        protected override void Layout()
        {
            base.Layout();
            // Adds a 12-unit strip for the label only while the data is shifted. Render draws into
            // this strip at Bounds.Bottom - 12. For example, a shift of 3 shows "Shift +3" and a
            // shift of -2 shows "Shift -2".
            if (Current != 0) Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + 12);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The label is drawn only on the Objects channel, so it appears once per redraw.
            if (channel != GH_CanvasChannel.Objects || Current == 0) return;
            using (var font = new Font(FontFamily.GenericSansSerif, 6))
                graphics.DrawString(Label, font, Brushes.Black, Bounds.X, Bounds.Bottom - 12);
        }
    }
}
