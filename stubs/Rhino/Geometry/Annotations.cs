// Stand-in for the host (RhinoCommon): annotations (text, leader, linear/angular/radial dimensions) and text dots, measured with plain maths.
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    /// <summary>
    /// Text size here is a guess from character and line counts, not font metrics. So the text
    /// curves, text surfaces and the text part of each bounding box are rectangles from that guess,
    /// and dimension text is the measured number with fixed decimals. RhinoCommon lays text out
    /// from the real font glyphs and the full dimension style.
    /// </summary>
    public enum AnnotationType { Unset = 0, Aligned = 1, Angular = 2, Diameter = 3, Radius = 4, Rotated = 5, Ordinate = 6, ArcLen = 7, CenterMark = 8, Text = 9, Leader = 10, Angular3pt = 11 }

    [Flags]
    public enum TextJustification
    {
        None = 0, Left = 1, Center = 2, Right = 4, Bottom = 65536, Middle = 131072, Top = 262144,
        BottomLeft = Bottom | Left, BottomCenter = Bottom | Center, BottomRight = Bottom | Right,
        MiddleLeft = Middle | Left, MiddleCenter = Middle | Center, MiddleRight = Middle | Right,
        TopLeft = Top | Left, TopCenter = Top | Center, TopRight = Top | Right
    }

    /// text on a plane with a dimension style (parent from the document, optional override);
    /// the stand-in's rich text is the text as given (RTF control words are stripped for the plain text)
    [Serializable]
    public abstract partial class AnnotationBase : GeometryBase
    {
        internal Plane m_plane = Plane.WorldXY;
        string m_plain = string.Empty, m_rich = string.Empty;
        Guid m_styleId;
        DimensionStyle m_parent, m_override;
        double? m_textHeight;
        Font m_font;

        public Plane Plane { get => m_plane; set => m_plane = value; }
        public virtual string PlainText { get => m_plain; set { m_plain = value ?? string.Empty; m_rich = m_plain; } }
        internal string UserText => m_plain;
        public string RichText => m_rich;
        /// <summary>
        /// The style argument is ignored here, whereas RhinoCommon reads the RTF against the given
        /// dimension style.
        /// </summary>
        public void SetRichText(string rtfText, DimensionStyle dimstyle)
        {
            m_rich = rtfText ?? string.Empty;
            m_plain = StripRtf(m_rich);
        }

        public Guid DimensionStyleId { get => m_styleId; set => m_styleId = value; }
        public DimensionStyle ParentDimensionStyle
        {
            get
            {
                if (m_parent != null && m_parent.Id == m_styleId) return m_parent;
                return (m_styleId == Guid.Empty ? null : RhinoDoc.ActiveDoc?.DimStyles.FindId(m_styleId)) ?? m_parent;
            }
            set { m_parent = value; m_styleId = value?.Id ?? Guid.Empty; }
        }
        /// the style in effect: the override when one is set, else the parent
        public DimensionStyle DimensionStyle => m_override ?? ParentDimensionStyle;
        public DimensionStyle GetDimensionStyle(DimensionStyle parentDimStyle) => m_override ?? parentDimStyle;
        public bool SetOverrideDimStyle(DimensionStyle OverrideStyle)
        {
            m_override = OverrideStyle?.Duplicate();
            return true;
        }

        public double TextHeight { get => m_textHeight ?? DimensionStyle?.TextHeight ?? 1.0; set => m_textHeight = value; }
        public Font Font { get => m_font ?? DimensionStyle?.Font; set => m_font = value; }
        public bool MaskEnabled { get; set; }
        public Color MaskColor { get; set; }
        public double MaskOffset { get; set; }
        public bool TextIsWrapped { get; set; }
        public double FormatWidth { get; set; }
        public double TextRotationRadians { get; set; }

        public override bool IsValid => m_plane.IsValid;

        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            var o = map(m_plane.Origin);
            double scale = map(m_plane.Origin + m_plane.XAxis).DistanceTo(o);
            m_plane = m_plane.Map(map);
            if (m_textHeight.HasValue && scale > 0 && Math.Abs(scale - 1) > 1e-12) m_textHeight *= scale;
        }
        internal override void CopyFields() { base.CopyFields(); m_override = m_override?.Duplicate(); }

        /// corners (plane coordinates) of the text's extent: height per line x 0.6 height per character
        internal IEnumerable<Point3d> TextBox(string text, Point3d anchor, double dx, double dy)
        {
            var lines = (text ?? string.Empty).Replace("\r", "").Split('\n');
            double h = TextHeight, w = lines.Max(l => l.Length) * 0.6 * h, ht = h * lines.Length;
            double x0 = dx * w, y0 = dy * ht;
            double c = Math.Cos(TextRotationRadians), s = Math.Sin(TextRotationRadians);
            foreach (var (x, y) in new[] { (x0, y0), (x0 + w, y0), (x0 + w, y0 + ht), (x0, y0 + ht) })
                yield return m_plane.PointAt(anchor.X + x * c - y * s, anchor.Y + x * s + y * c);
        }

        internal static string StripRtf(string text)
        {
            if (text == null || !text.TrimStart().StartsWith("{\\rtf", StringComparison.Ordinal)) return text ?? string.Empty;
            var sb = new StringBuilder(); int depth = 0, skipDepth = -1;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '{') { depth++; continue; }
                if (ch == '}') { if (depth == skipDepth) skipDepth = -1; depth--; continue; }
                if (ch == '\\')
                {
                    int j = i + 1;
                    if (j < text.Length && !char.IsLetter(text[j])) { if (skipDepth < 0 && text[j] != '*') sb.Append(text[j]); else if (text[j] == '*') skipDepth = depth; i = j; continue; }
                    while (j < text.Length && char.IsLetter(text[j])) j++;
                    string word = text.Substring(i + 1, j - i - 1);
                    while (j < text.Length && (char.IsDigit(text[j]) || text[j] == '-')) j++;
                    if (j < text.Length && text[j] == ' ') j++;
                    if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info") skipDepth = depth;
                    if ((word == "par" || word == "line") && skipDepth < 0) sb.Append('\n');
                    i = j - 1;
                    continue;
                }
                if (skipDepth < 0 && ch != '\r' && ch != '\n') sb.Append(ch);
            }
            return sb.ToString().TrimEnd('\n');
        }
    }

    [Serializable]
    public partial class TextEntity : AnnotationBase
    {
        public TextEntity() { }
        public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians)
        {
            var t = new TextEntity { Plane = plane, ParentDimensionStyle = style, TextIsWrapped = wrapped, FormatWidth = rectWidth, TextRotationRadians = rotationRadians };
            t.PlainText = text;
            return t;
        }
        TextJustification m_justification = TextJustification.BottomLeft;
        public TextJustification Justification { get => m_justification; set => m_justification = value; }
        public override bool IsValid => base.IsValid && !string.IsNullOrEmpty(PlainText);

        /// the text's extent rectangle on its plane, placed by the justification
        List<Point3d> Outline()
        {
            var j = Justification;
            double dx = j.HasFlag(TextJustification.Right) ? -1 : j.HasFlag(TextJustification.Center) ? -0.5 : 0;
            double dy = j.HasFlag(TextJustification.Top) ? -1 : j.HasFlag(TextJustification.Middle) ? -0.5 : 0;
            return TextBox(PlainText, Point3d.Origin, dx, dy).ToList();
        }
        /// <summary>
        /// Returns one closed rectangle around the guessed text extent, and every argument is
        /// ignored. RhinoCommon returns the outline curves of the font glyphs.
        /// </summary>
        public Curve[] CreateCurves(DimensionStyle dimstyle, bool allowOpen, double smallCapsScale = 1.0, double spacing = 0.0)
        {
            var o = Outline(); o.Add(o[0]);
            return new Curve[] { new PolylineCurve(o) };
        }
        /// <summary>
        /// One Brep built from the four rectangle corners, with all arguments ignored, in place of
        /// the glyph face surfaces RhinoCommon produces.
        /// </summary>
        public Brep[] CreateSurfaces(DimensionStyle dimstyle, double smallCapsScale = 1.0, double spacing = 0.0)
            => new[] { new Brep(new List<List<Point3d>> { Outline() }) };
        internal override IEnumerable<Point3d> BoxPoints() => Outline();
    }

    [Serializable]
    public class Leader : AnnotationBase
    {
        List<Point2d> m_points = new List<Point2d>();
        public Leader() { }
        public static Leader Create(string text, Plane plane, DimensionStyle dimstyle, Point3d[] points)
        {
            if (dimstyle == null) throw new NullReferenceException("Object reference not set to an instance of an object"); // Rhino reads the style's native pointer
            var l = new Leader { Plane = plane, ParentDimensionStyle = dimstyle, PlainText = text };
            l.Points3D = points;
            return l;
        }
        /// the leader's points, kept on its plane
        public Point3d[] Points3D
        {
            get => m_points.Select(p => m_plane.PointAt(p.X, p.Y)).ToArray();
            set
            {
                m_points = (value ?? new Point3d[0]).Select(p => { m_plane.ClosestParameter(p, out var s, out var t); return new Point2d(s, t); }).ToList();
            }
        }
        public override bool IsValid => base.IsValid && m_points.Count >= 2;
        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            var pts = Points3D.Select(map).ToArray();
            base.MapPoints(map);
            Points3D = pts;
        }
        internal override void CopyFields() { base.CopyFields(); m_points = new List<Point2d>(m_points); }
        internal override IEnumerable<Point3d> BoxPoints()
        {
            var pts = Points3D;
            if (pts.Length == 0) return pts;
            var last = pts[pts.Length - 1];
            m_plane.ClosestParameter(last, out var s, out var t);
            return pts.Concat(string.IsNullOrEmpty(PlainText) ? Enumerable.Empty<Point3d>() : TextBox(PlainText, new Point3d(s, t, 0), 0, -0.5));
        }
    }

    [Serializable]
    public abstract class Dimension : AnnotationBase
    {
        /// LinearDimension: distance; RadialDimension: radius or diameter; AngularDimension: angle in radians
        public abstract double NumericValue { get; }
        internal virtual string MeasurementText(DimensionStyle style)
        {
            int res = Math.Max(0, Math.Min(15, style?.LengthResolution ?? 2));
            // Only the length factor and a fixed decimal count in invariant culture are applied.
            // The style's prefix, suffix, rounding and unit formatting, which RhinoCommon applies,
            // are not.
            return (NumericValue * (style?.LengthFactor ?? 1.0)).ToString("F" + res, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// The unit system argument is ignored here, whereas RhinoCommon formats the distance for
        /// the given unit system.
        /// </summary>
        public string GetDistanceDisplayText(UnitSystem unitsystem, DimensionStyle style) => MeasurementText(style ?? DimensionStyle);
        /// the displayed text: the user text with "<>" standing for the measurement ("<>" when none is set)
        public override string PlainText
        {
            get { var t = UserText; return (string.IsNullOrEmpty(t) ? "<>" : t).Replace("<>", MeasurementText(DimensionStyle)); }
            set => base.PlainText = value;
        }
        internal IEnumerable<Point3d> TextAt(Point3d p)
        {
            m_plane.ClosestParameter(p, out var s, out var t);
            return TextBox(PlainText, new Point3d(s, t, 0), -0.5, 0);
        }
    }

    /// extension points and dimension line point in plane coordinates; measures along the plane's x axis
    [Serializable]
    public class LinearDimension : Dimension
    {
        Point2d m_def1, m_def2, m_dimLine;
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            m_plane = dimensionPlane; m_def1 = extensionLine1End; m_def2 = extensionLine2End; m_dimLine = pointOnDimensionLine;
        }
        public Point2d ExtensionLine1End => new Point2d(m_def1.X, m_dimLine.Y);
        public Point2d ExtensionLine2End => new Point2d(m_def2.X, m_dimLine.Y);
        public override double NumericValue => Math.Abs(m_def2.X - m_def1.X);
        public override bool IsValid => base.IsValid && NumericValue > 0;
        Point3d P(Point2d p) => m_plane.PointAt(p.X, p.Y);
        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            Point3d a = map(P(m_def1)), b = map(P(m_def2)), c = map(P(m_dimLine));
            base.MapPoints(map);
            Point2d Back(Point3d p) { m_plane.ClosestParameter(p, out var s, out var t); return new Point2d(s, t); }
            m_def1 = Back(a); m_def2 = Back(b); m_dimLine = Back(c);
        }
        internal override IEnumerable<Point3d> BoxPoints()
        {
            var mid = new Point2d((m_def1.X + m_def2.X) / 2, m_dimLine.Y);
            return new[] { P(m_def1), P(m_def2), P(ExtensionLine1End), P(ExtensionLine2End) }.Concat(TextAt(P(mid)));
        }
    }

    /// center, two definition points and a point on the dimension arc; the arc side holding that point is measured
    [Serializable]
    public class AngularDimension : Dimension
    {
        Point3d m_center, m_def1, m_def2, m_dimLine;
        public AngularDimension() { }
        public AngularDimension(Arc arc, double offset)
        {
            m_plane = arc.Plane; m_center = arc.Center; m_def1 = arc.StartPoint; m_def2 = arc.EndPoint;
            var v = arc.MidPoint - arc.Center; v.Unitize();
            m_dimLine = arc.MidPoint + v * offset;
        }
        /// two lines (extpoint1-dirpoint1, extpoint2-dirpoint2) meeting at the center
        public static AngularDimension Create(Guid dimStyleId, Plane plane, Point3d extpoint1, Point3d extpoint2, Point3d dirpoint1, Point3d dirpoint2, Point3d dimlinepoint)
        {
            Point2d Uv(Point3d p) { plane.ClosestParameter(p, out var s, out var t); return new Point2d(s, t); }
            Point2d a = Uv(extpoint1), b = Uv(dirpoint1), c = Uv(extpoint2), d = Uv(dirpoint2);
            double rx = b.X - a.X, ry = b.Y - a.Y, sx = d.X - c.X, sy = d.Y - c.Y, den = rx * sy - ry * sx;
            if (Math.Abs(den) < 1e-12) return null;
            double u = ((c.X - a.X) * sy - (c.Y - a.Y) * sx) / den;
            var center = plane.PointAt(a.X + u * rx, a.Y + u * ry);
            var dim = new AngularDimension { DimensionStyleId = dimStyleId };
            dim.AdjustFromPoints(plane, center, plane.ClosestPoint(extpoint1), plane.ClosestPoint(extpoint2), plane.ClosestPoint(dimlinepoint));
            return dim;
        }
        public bool AdjustFromPoints(Plane plane, Point3d centerpoint, Point3d defpoint1, Point3d defpoint2, Point3d dimlinepoint)
        {
            if (!plane.IsValid) return false;
            plane.Origin = centerpoint;
            m_plane = plane; m_center = centerpoint; m_def1 = defpoint1; m_def2 = defpoint2; m_dimLine = dimlinepoint;
            return true;
        }
        double Radius => m_dimLine.DistanceTo(m_center);
        /// start angle and sweep of the measured arc
        (double start, double sweep) Sweep()
        {
            var pl = m_plane; pl.Origin = m_center;
            double a1 = GeoMath.Angle(pl, m_def1), a2 = GeoMath.Angle(pl, m_def2), ad = GeoMath.Angle(pl, m_dimLine);
            double s12 = GeoMath.Norm(a2 - a1);
            return GeoMath.Norm(ad - a1) <= s12 ? (a1, s12) : (a2, 2 * Math.PI - s12);
        }
        Point3d OnArc(double angle) { var pl = m_plane; pl.Origin = m_center; return pl.PointAt(Math.Cos(angle) * Radius, Math.Sin(angle) * Radius); }
        public override double NumericValue => Sweep().sweep;
        public override bool IsValid => base.IsValid && Radius > 0 && m_def1 != m_center && m_def2 != m_center && NumericValue > 0;
        public bool Get3dPoints(out Point3d centerpoint, out Point3d defpoint1, out Point3d defpoint2, out Point3d arrowpoint1, out Point3d arrowpoint2, out Point3d dimlinepoint, out Point3d textpoint)
        {
            var pl = m_plane; pl.Origin = m_center;
            centerpoint = m_center; defpoint1 = m_def1; defpoint2 = m_def2; dimlinepoint = m_dimLine;
            arrowpoint1 = OnArc(GeoMath.Angle(pl, m_def1)); arrowpoint2 = OnArc(GeoMath.Angle(pl, m_def2));
            var (s, w) = Sweep();
            textpoint = OnArc(s + w / 2);
            return IsValid;
        }
        /// the angle in degrees with the style's resolution
        public string GetAngleDisplayText(DimensionStyle style)
        {
            int res = Math.Max(0, Math.Min(15, style?.LengthResolution ?? 2));
            return (NumericValue * 180 / Math.PI).ToString("F" + res, CultureInfo.InvariantCulture) + "\u00B0";
        }
        internal override string MeasurementText(DimensionStyle style) => GetAngleDisplayText(style);
        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            m_center = map(m_center); m_def1 = map(m_def1); m_def2 = map(m_def2); m_dimLine = map(m_dimLine);
            base.MapPoints(map);
            m_plane.Origin = m_center;
        }
        internal override IEnumerable<Point3d> BoxPoints()
        {
            Get3dPoints(out var c, out var d1, out var d2, out var a1, out var a2, out var dl, out var tp);
            var (s, w) = Sweep();
            return new[] { c, d1, d2, a1, a2, dl }.Concat(Enumerable.Range(0, 25).Select(i => OnArc(s + w * i / 24))).Concat(TextAt(tp));
        }
    }

    /// center, a point on the circle and the dimension line point
    [Serializable]
    public class RadialDimension : Dimension
    {
        Point3d m_center, m_radiusPt, m_dimLine;
        bool m_diameter;
        public RadialDimension() { }
        public static RadialDimension Create(DimensionStyle dimStyle, AnnotationType style, Plane plane, Point3d centerPoint, Point3d radiusPoint, Point3d dimLinePoint)
        {
            if (style != AnnotationType.Radius && style != AnnotationType.Diameter) return null;
            plane.Origin = plane.ClosestPoint(centerPoint);
            return new RadialDimension
            {
                m_plane = plane, ParentDimensionStyle = dimStyle, m_diameter = style == AnnotationType.Diameter,
                m_center = plane.Origin, m_radiusPt = plane.ClosestPoint(radiusPoint), m_dimLine = plane.ClosestPoint(dimLinePoint)
            };
        }
        public override double NumericValue => m_center.DistanceTo(m_radiusPt) * (m_diameter ? 2 : 1);
        public override bool IsValid => base.IsValid && NumericValue > 0;
        /// the knee is where the leader from the circle meets the text: the dimension line point here
        public bool Get3dPoints(out Point3d centerPoint, out Point3d radiusPoint, out Point3d dimLinePoint, out Point3d kneePoint)
        {
            centerPoint = m_center; radiusPoint = m_radiusPt; dimLinePoint = m_dimLine; kneePoint = m_dimLine;
            return IsValid;
        }
        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            m_center = map(m_center); m_radiusPt = map(m_radiusPt); m_dimLine = map(m_dimLine);
            base.MapPoints(map);
            m_plane.Origin = m_center;
        }
        internal override IEnumerable<Point3d> BoxPoints() => new[] { m_center, m_radiusPt, m_dimLine }.Concat(TextAt(m_dimLine));
    }

    [Serializable]
    public class TextDot : GeometryBase
    {
        Point3d m_point; string m_text;
        public TextDot(string text, Point3d location) { m_text = text; m_point = location; }
        public string Text { get => m_text; set => m_text = value; }
        public Point3d Point { get => m_point; set => m_point = value; }
        public int FontHeight { get; set; } = 14;
        public string FontFace { get; set; } = "Arial";
        public override bool IsValid => m_point.IsValid && !string.IsNullOrEmpty(m_text);
        internal override void MapPoints(Func<Point3d, Point3d> map) => m_point = map(m_point);
        internal override IEnumerable<Point3d> BoxPoints() { yield return m_point; }
    }
}
