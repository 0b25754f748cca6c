using Rhino.DocObjects;
using System;

namespace SelreTo.Components.Annotations
{
    public partial class Component_DefineText
    {
        /// <summary>
        /// Maps a justification of the value list (BottomLeft … TopRight) to Rhino's vertical and horizontal text alignments.
        /// </summary>
        private static void MapJustification(string justification, out TextVerticalAlignment vertical, out TextHorizontalAlignment horizontal)
        {
            (vertical, horizontal) = justification switch
            {
                "BottomLeft" => (TextVerticalAlignment.Bottom, TextHorizontalAlignment.Left),
                "BottomCenter" => (TextVerticalAlignment.Bottom, TextHorizontalAlignment.Center),
                "BottomRight" => (TextVerticalAlignment.Bottom, TextHorizontalAlignment.Right),
                "MiddleLeft" => (TextVerticalAlignment.Middle, TextHorizontalAlignment.Left),
                "MiddleCenter" => (TextVerticalAlignment.Middle, TextHorizontalAlignment.Center),
                "MiddleRight" => (TextVerticalAlignment.Middle, TextHorizontalAlignment.Right),
                "TopLeft" => (TextVerticalAlignment.Top, TextHorizontalAlignment.Left),
                "TopCenter" => (TextVerticalAlignment.Top, TextHorizontalAlignment.Center),
                "TopRight" => (TextVerticalAlignment.Top, TextHorizontalAlignment.Right),
                _ => throw new ArgumentException($"Unknown justification \"{justification}\". Use one of BottomLeft, BottomCenter, BottomRight, MiddleLeft, MiddleCenter, MiddleRight, TopLeft, TopCenter, TopRight.")
            };
        }
    }
}
