// Stand-in for the host (RhinoCommon): Hatch, a planar region (outer loop and holes) with a pattern index, rotation and scale.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    [Serializable]
    public class Hatch : GeometryBase
    {
        Plane m_plane;
        List<Point3d> m_outer = new List<Point3d>();
        List<List<Point3d>> m_inner = new List<List<Point3d>>();

        public int PatternIndex { get; set; }
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; } = 1.0;
        public override bool IsValid => m_plane.IsValid && m_outer.Count >= 4;

        /// closed planar curves become hatches: a curve inside an odd number of others is a hole of the
        /// smallest curve around it, the others are outer loops of a hatch each
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            if (tolerance <= 0) tolerance = 1e-6;
            var loops = new List<(List<Point3d> pts, Plane plane, double area)>();
            foreach (var c in curves ?? Enumerable.Empty<Curve>())
            {
                if (c == null || !c.IsClosed || !c.TryGetPlane(out var pl, tolerance)) continue;
                // Each curve enters here as the polygon of its stored points, so arcs and splines
                // are not followed as they are in RhinoCommon, which builds hatches from the true
                // curve shapes.
                var pts = new List<Point3d>(c.m_points);
                loops.Add((pts, pl, Math.Abs(Area(pl, pts))));
            }
            bool Inside(int a, int b) => a != b && loops[a].area < loops[b].area
                && loops[a].pts.All(p => { loops[b].plane.RemapToPlaneSpace(p, out var q); return Math.Abs(q.Z) <= tolerance && InPolygon(loops[b].plane, loops[b].pts, p); });
            int n = loops.Count;
            var depth = Enumerable.Range(0, n).Select(a => Enumerable.Range(0, n).Count(b => Inside(a, b))).ToArray();
            var hatches = new Dictionary<int, Hatch>();
            for (int i = 0; i < n; i++)
                if (depth[i] % 2 == 0)
                    hatches[i] = new Hatch { m_plane = loops[i].plane, m_outer = loops[i].pts, PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale };
            for (int i = 0; i < n; i++)
            {
                if (depth[i] % 2 == 0) continue;
                int owner = Enumerable.Range(0, n).Where(b => depth[b] == depth[i] - 1 && Inside(i, b)).OrderBy(b => loops[b].area).FirstOrDefault();
                if (hatches.TryGetValue(owner, out var h)) h.m_inner.Add(loops[i].pts);
            }
            return hatches.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();
        }

        public Curve[] Get3dCurves(bool outer) => outer
            ? new Curve[] { new PolylineCurve(m_outer) }
            : m_inner.Select(l => (Curve)new PolylineCurve(l)).ToArray();

        /// a solid (or gradient) fill gives one planar face; a line pattern gives its lines (spacing 1 x scale,
        /// along the pattern rotation) clipped to the region
        public GeometryBase[] Explode()
        {
            var doc = RhinoDoc.ActiveDoc;
            var pattern = doc != null && PatternIndex >= 0 && PatternIndex < doc.HatchPatterns.Count ? doc.HatchPatterns[PatternIndex] : null;
            if (pattern == null || pattern.FillType != HatchPatternFillType.Lines)
                return new GeometryBase[] { new Brep(new List<List<Point3d>> { m_outer.Concat(m_inner.SelectMany(l => l)).ToList() }) };
            // Every line-fill pattern gives one family of parallel lines here, along the hatch
            // rotation and spaced by the absolute scale (a zero scale gives spacing 1). The
            // pattern's own hatch line definitions are not read, whereas RhinoCommon draws each
            // line of the pattern with its own angle, offset and dashes.
            double spacing = Math.Abs(PatternScale) > 0 ? Math.Abs(PatternScale) : 1.0;
            double c = Math.Cos(PatternRotation), s = Math.Sin(PatternRotation);
            var uv = new[] { m_outer }.Concat(m_inner).Select(l => l.Select(p => { m_plane.ClosestParameter(p, out var u, out var v); return (d: u * c + v * s, n: -u * s + v * c); }).ToList()).ToList();
            double nMin = uv.SelectMany(l => l).Min(p => p.n), nMax = uv.SelectMany(l => l).Max(p => p.n);
            var result = new List<GeometryBase>();
            for (double k = Math.Ceiling(nMin / spacing) * spacing; k <= nMax && result.Count < 10000; k += spacing)
            {
                var hits = new List<double>();
                foreach (var l in uv)
                    for (int i = 0; i + 1 < l.Count; i++)
                    {
                        var (a, b) = (l[i], l[i + 1]);
                        if ((a.n <= k) == (b.n <= k)) continue;
                        hits.Add(a.d + (k - a.n) / (b.n - a.n) * (b.d - a.d));
                    }
                hits.Sort();
                for (int i = 0; i + 1 < hits.Count; i += 2)
                {
                    Point3d P(double d) => m_plane.PointAt(d * c - k * s, d * s + k * c);
                    if (hits[i + 1] - hits[i] > 1e-12) result.Add(new LineCurve(P(hits[i]), P(hits[i + 1])));
                }
            }
            return result.ToArray();
        }

        static double Area(Plane pl, List<Point3d> pts)
        {
            double a = 0;
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                pl.ClosestParameter(pts[i], out var x0, out var y0); pl.ClosestParameter(pts[i + 1], out var x1, out var y1);
                a += x0 * y1 - x1 * y0;
            }
            return a / 2;
        }
        static bool InPolygon(Plane pl, List<Point3d> poly, Point3d p)
        {
            pl.ClosestParameter(p, out var px, out var py);
            bool inside = false;
            for (int i = 0; i + 1 < poly.Count; i++)
            {
                pl.ClosestParameter(poly[i], out var x0, out var y0); pl.ClosestParameter(poly[i + 1], out var x1, out var y1);
                if ((y0 > py) != (y1 > py) && px < x0 + (py - y0) / (y1 - y0) * (x1 - x0)) inside = !inside;
            }
            return inside;
        }

        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            m_plane = m_plane.Map(map);
            for (int i = 0; i < m_outer.Count; i++) m_outer[i] = map(m_outer[i]);
            foreach (var l in m_inner) for (int i = 0; i < l.Count; i++) l[i] = map(l[i]);
        }
        internal override IEnumerable<Point3d> BoxPoints() => m_outer;
        internal override void CopyFields()
        {
            base.CopyFields();
            m_outer = new List<Point3d>(m_outer);
            m_inner = m_inner.Select(l => new List<Point3d>(l)).ToList();
        }
    }
}
