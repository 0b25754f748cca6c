/*
 * Creates and edits Rhino dimension annotations and dimension styles, mostly against the active
 * document. InternalizeValue and SetOverwriteText turn the live measurement into fixed text, and
 * both do nothing on a dimension that already has rich text. CreateLinearDimension builds a
 * dimension in a plane, applies any override text and can finish by calling InternalizeValue.
 * GetDimensionStyle and SyncDimensionStyle resolve a style by name; SyncDimensionStyle also copies
 * a style into another document under a chosen duplicate-name rule. GetArcFromCenterAnd2Pts builds
 * an arc around a center point.
 */
using System;
using System.Linq;
using SelreTo.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace SelreTo.Utilities
{
    static class Annotations
    {
        /// <summary>
        /// Replaces the measured value of a Dimension with its current display text
        /// </summary>
        /// <param name="dimension">Dimension to internalize the value of</param>
        public static void InternalizeValue(Dimension dimension)
        {
            // this should only be called on plain text annotations, as rich text will ignore this
            if (!string.IsNullOrEmpty(dimension.RichText))
                return;

            // Each supported subtype formats its own measured text. Linear and radial dimensions
            // use the active document's model unit system and the dimension's style, while angular
            // dimensions use only the style. The result is written back as literal rich text in
            // place of the live value.
            switch (dimension)
            {
                case LinearDimension linearDimension:
                    dimension.SetRichText(
                        linearDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem,
                            linearDimension.DimensionStyle), linearDimension.DimensionStyle);
                    break;
                case AngularDimension angularDimension:
                    dimension.SetRichText(angularDimension.GetAngleDisplayText(angularDimension.DimensionStyle),
                        angularDimension.DimensionStyle);
                    break;
                case RadialDimension radialDimension:
                    dimension.SetRichText(
                        radialDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem,
                            radialDimension.DimensionStyle), radialDimension.DimensionStyle);
                    break;
                // Other Dimension subtypes are left unchanged.
                default:
                    // internalize not supported
                    return;

            }
            
        }


        /// <summary>
        /// Sets the override text on a Dimension
        /// </summary>
        /// <param name="dimension">Dimension to set the override text on</param>
        /// <param name="overwriteText">Overwrite text to set. <> corresponds to the displayed value, e.g. "<>mm" is the same as no override</param>
        public static void SetOverwriteText(Dimension dimension, string overwriteText)
        {
            // this should only be called on plain text annotations, as rich text will ignore this
            if (!string.IsNullOrEmpty(dimension.RichText))
                return;

            // Without the "<>" token, the text replaces the plain text outright. With the token,
            // it is swapped for the current measured text: "<> mm" on a linear dimension that
            // shows "250" becomes "250 mm", written as rich text.
            if (!overwriteText.Contains("<>"))
            {
                dimension.PlainText = overwriteText;
            }
            else
            {
                // For subtypes not listed below, measurement stays empty, so the "<>" token is
                // removed and nothing takes its place.
                string measurement = "";
                switch (dimension)
                {
                    case LinearDimension linearDimension:
                        measurement = linearDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem, linearDimension.DimensionStyle);
                        break;
                    case AngularDimension angularDimension:
                        measurement = angularDimension.GetAngleDisplayText(angularDimension.DimensionStyle);
                        break;
                    case RadialDimension radialDimension:
                        measurement = radialDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem, radialDimension.DimensionStyle);
                        break;
                }

                measurement = overwriteText.Replace("<>", measurement);
                dimension.SetRichText(measurement, dimension.DimensionStyle);
            }
        }

        /// <summary>
        /// Builds a LinearDimension from P1 to P2, with the dimension line offset units away along
        /// the plane's Y axis. An invalid plane is replaced by one derived from the points, and an
        /// invalid style falls back to the document's current style.
        /// </summary>
        public static LinearDimension CreateLinearDimension(Plane plane, Point3d P1, Point3d P2, double offset, DimensionStyle dimStyle, string overrideText = "", bool internalize = false)
        {
            // if no plane, get plane offset 90 degrees from first to second
            if (!plane.IsValid)
            {
                // V1 runs from P1 to P2, and its cross product with -Z lies in the horizontal
                // plane. For example, V1 = (1,0,0) gives V2 = (0,1,0), so a positive offset places
                // the dimension line on the +Y side.
                Vector3d V1 = new Vector3d(P2.X - P1.X, P2.Y - P1.Y, P2.Z - P1.Z);
                Vector3d N1 = new Vector3d(0, 0, -1);
                Vector3d V2 = Vector3d.Unset;
                V2 = Vector3d.CrossProduct(V1, N1);
                plane = new Plane(P1, V1, V2);

            }

            // Moving the origin to P1 puts the first point at plane coordinates (0,0), so the line
            // point (0, offset) is measured from P1. Remapping turns both points into 2D
            // definition points.
            plane.Origin = P1;
            plane.RemapToPlaneSpace(P1, out Point3d defPt1);
            plane.RemapToPlaneSpace(P2, out Point3d defPt2);

            var linearDimension = new LinearDimension(plane, new Point2d(defPt1), new Point2d(defPt2), new Point2d(0, offset));

            // An invalid style passed in falls back to the active document's current style.
            linearDimension.ParentDimensionStyle = dimStyle.IsValid ? dimStyle : RhinoDoc.ActiveDoc.DimStyles.Current;

            // Handle overwrite
            if (!string.IsNullOrEmpty(overrideText))
            {
                // The "<>" token is replaced by the distance text formatted in the model units,
                // for example "L=<>" becomes "L=1200".
                if (overrideText.Contains("<>"))
                {
                    string content = linearDimension.GetDistanceDisplayText(RhinoDoc.ActiveDoc.ModelUnitSystem, linearDimension.DimensionStyle);
                    content = overrideText.Replace("<>", content);
                    linearDimension.SetRichText(content, linearDimension.DimensionStyle);
                }
                else
                {
                    linearDimension.SetRichText(overrideText, dimStyle);
                }
            }

            // Internalizing runs last, after the style and override have been set.
            if (internalize) Annotations.InternalizeValue(linearDimension);

            return linearDimension;
        }

        /// <summary>
        /// An empty name, an unknown name (null from FindName) or an invalid style all fall back to
        /// the active document's current style. The new DimensionStyle created first is used only
        /// when no name is given, and even then only until the validity check.
        /// </summary>
        public static DimensionStyle GetDimensionStyle(string dimStyleName)
        {
            DimensionStyle dimStyle = new DimensionStyle();
            // Get target dim style;
            if (!string.IsNullOrEmpty(dimStyleName))
            {
                dimStyle = RhinoDoc.ActiveDoc.DimStyles.FindName(dimStyleName);
            }

            if (dimStyle == null || !dimStyle.IsValid) dimStyle = RhinoDoc.ActiveDoc.DimStyles.Current;

            return dimStyle;
        }

        /// <summary>
        /// Both points are projected onto a circle of radius offset around OR, and the arc's middle
        /// point lies on the bisector of the two directions, flipped when large is set. With OR at
        /// the origin, P1 = (10,0,0), P2 = (0,5,0) and offset 2, the ends are (2,0,0) and (0,2,0)
        /// and the middle is about (1.41,1.41,0). Setting large moves the middle to
        /// (-1.41,-1.41,0), giving the 270° arc.
        /// </summary>
        internal static Arc GetArcFromCenterAnd2Pts(Point3d OR, Point3d P1, Point3d P2, double offset, bool large)
        {
            Point3d Pm = Point3d.Unset;
            Point3d AP1 = Point3d.Unset;

            Vector3d V1 = P1 - OR;
            Vector3d V2 = P2 - OR;
            V1.Unitize();
            V2.Unitize();
            V1 *= offset;
            V2 *= offset;
            P1 = OR + V1;
            P2 = OR + V2;
            AP1 = (P1 + P2) / 2;
            Vector3d V3 = AP1 - OR;
            V3.Unitize();
            V3 *= offset;
            if (large) V3 = -V3;

            Pm = OR + V3;

            return new Arc(P1, Pm, P2);
        }

        /// <summary>
        /// Makes a style with the incoming style's name available in destinationDoc and returns the
        /// document's own style to use. A name clash is resolved by duplicateNameHandling.
        /// </summary>
        internal static DimensionStyle SyncDimensionStyle(DimensionStyle incomingStyle, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
        {
            if (incomingStyle == null) throw new ArgumentException("Could not find DimStyle in the source file.");
            SelreToModel destinationModel = GlobalModelReference.GetOrLoadSelreToModel(destinationDoc, false);
            DimensionStyle existingStyle = destinationDoc.DimStyles.FindName(incomingStyle.Name);
            DimensionStyle styleToUse;
            int result;

            // If it doesn't exist, add it.
            if (existingStyle == null)
            {
                // A duplicate is added so the table holds its own copy. Add returns an index,
                // which FindIndex turns back into the table's style.
                result = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(), false);
                existingStyle = destinationDoc.DimStyles.FindIndex(result);
                styleToUse = existingStyle;
            }

            // if it does exist, use the specified duplicate name handling method
            else
                switch (duplicateNameHandling)
                {
                    case ResolveDuplicateNameMethod.ThrowError:
                        // With ThrowError, any existing style of the same name aborts the sync.
                        throw new AccessViolationException($"DimStyle '{incomingStyle.Name}' already exists.");

                    case ResolveDuplicateNameMethod.Overwrite:
                        // Overwrite changes the existing style in place by its Id, so objects that
                        // already use that style keep referring to it.
                        destinationDoc.DimStyles.Modify(incomingStyle, existingStyle.Id, false);
                        styleToUse = existingStyle;
                        break;

                    case ResolveDuplicateNameMethod.UseExisting:
                        styleToUse = existingStyle;
                        break;

                    case ResolveDuplicateNameMethod.AddSuffix:
                        // AddSuffix asks the table for an unused name based on the incoming one
                        // and adds a renamed copy. The existing style is left untouched.
                        var newName = destinationDoc.DimStyles.GetUnusedStyleName(incomingStyle.Name);
                        result = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(newName, Guid.Empty, Guid.Empty), false);
                        existingStyle = destinationDoc.DimStyles.FindIndex(result);
                        styleToUse = existingStyle;
                        break;

                    default:
                        // Any value outside the four handled cases is rejected.
                        throw new ArgumentOutOfRangeException(nameof(duplicateNameHandling), duplicateNameHandling, null);
                }

            return styleToUse;
        }
    }


}
