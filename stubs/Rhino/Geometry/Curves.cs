// Stand-in for the host (RhinoCommon): Curve, PolylineCurve, LineCurve, ArcCurve; a curve is the polyline of its points, with real closure and plane maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public class Curve : GeometryBase
    {
        internal List<Point3d> m_points = new List<Point3d>();
        internal Curve(IEnumerable<Point3d> points) { m_points = points.ToList(); }

        public override bool IsValid => m_points.Count >= 2 && m_points.All(p => p.IsValid) && Length > 0;
        internal bool IsClosed => m_points.Count > 3 && m_points[0].DistanceTo(m_points[m_points.Count - 1]) <= 1e-9 * Math.Max(1, Length);
        internal double Length { get { double l = 0; for (int i = 1; i < m_points.Count; i++) l += m_points[i - 1].DistanceTo(m_points[i]); return l; } }

        /// best-fit plane through the points (Newell normal), origin at the first point
        internal bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.Unset;
            if (m_points.Count < 3) return false;
            var n = Vector3d.Zero;
            for (int i = 0; i < m_points.Count; i++)
            {
                Point3d a = m_points[i], b = m_points[(i + 1) % m_points.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            if (!n.Unitize()) return false;
            var x = m_points.Select(p => p - m_points[0]).FirstOrDefault(v => Vector3d.CrossProduct(v, n).Length > 1e-12);
            var pl = new Plane(m_points[0], x, Vector3d.CrossProduct(n, x));
            if (!pl.IsValid) return false;
            foreach (var p in m_points) { pl.RemapToPlaneSpace(p, out var q); if (Math.Abs(q.Z) > tolerance) return false; }
            plane = pl;
            return true;
        }

        internal override void MapPoints(Func<Point3d, Point3d> map) { for (int i = 0; i < m_points.Count; i++) m_points[i] = map(m_points[i]); }
        internal override IEnumerable<Point3d> BoxPoints() => m_points;
        internal override void CopyFields() { base.CopyFields(); m_points = new List<Point3d>(m_points); }
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    [Serializable]
    public class LineCurve : Curve
    {
        public LineCurve(Line line) : this(line.From, line.To) { }
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }
    }

    /// an arc or circle, held as its points sampled every 3.75 degrees
    [Serializable]
    public class ArcCurve : Curve
    {
        public ArcCurve(Circle circle) : this(new Arc(circle.Plane, circle.Radius, 2 * Math.PI)) { }
        public ArcCurve(Arc arc) : base(Sample(arc)) { }
        /// <summary>
        /// RhinoCommon's ArcCurve holds the exact arc, but this stub keeps a polyline of n+1 points
        /// at steps of at most pi/48, so Length falls short of the true arc length: a full circle
        /// of radius 1 gives 96 chords, about 6.2821 rather than 2π.
        /// </summary>
        static IEnumerable<Point3d> Sample(Arc a)
        {
            int n = Math.Max(2, (int)Math.Ceiling(a.Angle / (Math.PI / 48)));
            for (int i = 0; i <= n; i++) yield return i == n && Math.Abs(a.Angle - 2 * Math.PI) < 1e-12 ? a.PointAt(0) : a.PointAt(a.Angle * i / n);
        }
    }
}
