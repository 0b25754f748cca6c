// Stand-in for the host (RhinoCommon): Rhino.Geometry value types (points, vectors, planes, boxes, lines, arcs).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>
    /// The value types use plain double arithmetic with no native geometry, and some curved shapes
    /// behave differently from RhinoCommon.
    /// </summary>
    internal static class GeoMath
    {
        internal const double Unset = -1.23432101234321e+308;
        internal static bool Ok(double d) => d != Unset && !double.IsNaN(d) && !double.IsInfinity(d);
        internal static string F(double d) => d.ToString(CultureInfo.InvariantCulture);
        /// angle of v in the plane, 0..2pi
        internal static double Angle(Plane p, Point3d pt)
        {
            var v = pt - p.Origin;
            double a = Math.Atan2(v * p.YAxis, v * p.XAxis);
            return a < 0 ? a + 2 * Math.PI : a;
        }
        /// <summary>
        /// Unions 97 evenly spaced points on the circle from t0 to t1. The box can therefore fall
        /// slightly short of the true extent between samples, whereas RhinoCommon computes exact
        /// circle and arc boxes.
        /// </summary>
        internal static BoundingBox SampleBox(Plane p, double r, double t0, double t1)
        {
            var bb = BoundingBox.Empty;
            const int n = 96;
            for (int i = 0; i <= n; i++) { double t = t0 + (t1 - t0) * i / n; bb.Union(p.PointAt(Math.Cos(t) * r, Math.Sin(t) * r)); }
            return bb;
        }
        internal static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }
    }

    [Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        double m_x, m_y, m_z;
        public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public double X { get => m_x; set => m_x = value; }
        public double Y { get => m_y; set => m_y = value; }
        public double Z { get => m_z; set => m_z = value; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(GeoMath.Unset, GeoMath.Unset, GeoMath.Unset);
        public bool IsValid => GeoMath.Ok(m_x) && GeoMath.Ok(m_y) && GeoMath.Ok(m_z);
        internal double DistanceTo(Point3d other) => (this - other).Length;
        public void Transform(Transform xform) => this = xform * this;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.m_x + v.X, p.m_y + v.Y, p.m_z + v.Z);
        public static Point3d operator +(Point3d p, Point3d q) => new Point3d(p.m_x + q.m_x, p.m_y + q.m_y, p.m_z + q.m_z);
        public static Vector3d operator -(Point3d p, Point3d q) => new Vector3d(p.m_x - q.m_x, p.m_y - q.m_y, p.m_z - q.m_z);
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.m_x / t, p.m_y / t, p.m_z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        public override string ToString() => $"{GeoMath.F(m_x)},{GeoMath.F(m_y)},{GeoMath.F(m_z)}";
    }

    [Serializable]
    public struct Point2d : IEquatable<Point2d>
    {
        double m_x, m_y;
        public Point2d(double x, double y) { m_x = x; m_y = y; }
        public Point2d(Point3d point) : this(point.X, point.Y) { }
        public double X { get => m_x; set => m_x = value; }
        public double Y { get => m_y; set => m_y = value; }
        public static bool operator ==(Point2d a, Point2d b) => a.m_x == b.m_x && a.m_y == b.m_y;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public bool Equals(Point2d other) => this == other;
        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => m_x.GetHashCode() ^ (m_y.GetHashCode() * 397);
        public override string ToString() => $"{GeoMath.F(m_x)},{GeoMath.F(m_y)}";
    }

    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        double m_x, m_y, m_z;
        public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public Vector3d(Vector3d vector) : this(vector.m_x, vector.m_y, vector.m_z) { }
        public double X { get => m_x; set => m_x = value; }
        public double Y { get => m_y; set => m_y = value; }
        public double Z { get => m_z; set => m_z = value; }
        internal static Vector3d Zero => new Vector3d(0, 0, 0);
        internal static Vector3d XAxis => new Vector3d(1, 0, 0);
        internal static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(GeoMath.Unset, GeoMath.Unset, GeoMath.Unset);
        public bool IsValid => GeoMath.Ok(m_x) && GeoMath.Ok(m_y) && GeoMath.Ok(m_z);
        public double Length => IsValid ? Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z) : 0;
        public bool Unitize()
        {
            double l = Length;
            if (!(l > 0)) return false;
            m_x /= l; m_y /= l; m_z /= l;
            return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.m_x, -a.m_y, -a.m_z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.m_x * t, a.m_y * t, a.m_z * t);
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.m_x / t, a.m_y / t, a.m_z / t);
        /// dot product, as in RhinoCommon
        public static double operator *(Vector3d a, Vector3d b) => a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919);
        public override string ToString() => $"{GeoMath.F(m_x)},{GeoMath.F(m_y)},{GeoMath.F(m_z)}";

        /// openNURBS ON_3dVector::PerpendicularTo
        internal static Vector3d PerpendicularTo(Vector3d v)
        {
            double ax = Math.Abs(v.m_x), ay = Math.Abs(v.m_y), az = Math.Abs(v.m_z);
            int i, j, k; double a, b;
            if (ay > ax)
            {
                if (az > ay) { i = 2; j = 1; k = 0; a = v.m_z; b = -v.m_y; }
                else if (az >= ax) { i = 1; j = 2; k = 0; a = v.m_y; b = -v.m_z; }
                else { i = 1; j = 0; k = 2; a = v.m_y; b = -v.m_x; }
            }
            else if (az > ax) { i = 2; j = 0; k = 1; a = v.m_z; b = -v.m_x; }
            else if (az > ay) { i = 0; j = 2; k = 1; a = v.m_x; b = -v.m_z; }
            else { i = 0; j = 1; k = 2; a = v.m_x; b = -v.m_y; }
            var c = new double[3]; c[i] = b; c[j] = a; c[k] = 0;
            return new Vector3d(c[0], c[1], c[2]);
        }
    }

    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        Point3d m_origin; Vector3d m_x, m_y, m_z;
        public Plane(Point3d origin, Vector3d normal)
        {
            m_origin = origin;
            m_z = normal; m_z.Unitize();
            m_x = Vector3d.PerpendicularTo(m_z); m_x.Unitize();
            m_y = Vector3d.CrossProduct(m_z, m_x); m_y.Unitize();
        }
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            m_origin = origin;
            m_x = xDirection; m_x.Unitize();
            m_y = yDirection - m_x * (yDirection * m_x); m_y.Unitize();
            m_z = Vector3d.CrossProduct(m_x, m_y); m_z.Unitize();
        }
        public Point3d Origin { get => m_origin; set => m_origin = value; }
        public Vector3d XAxis { get => m_x; set => m_x = value; }
        public Vector3d YAxis { get => m_y; set => m_y = value; }
        public Vector3d ZAxis { get => m_z; set => m_z = value; }
        public static Plane WorldXY => new Plane { m_origin = Point3d.Origin, m_x = Vector3d.XAxis, m_y = Vector3d.YAxis, m_z = Vector3d.ZAxis };
        public static Plane Unset => new Plane { m_origin = Point3d.Unset, m_x = Vector3d.Unset, m_y = Vector3d.Unset, m_z = Vector3d.Unset };
        public bool IsValid
        {
            get
            {
                if (!m_origin.IsValid || !m_x.IsValid || !m_y.IsValid || !m_z.IsValid) return false;
                const double tol = 1e-6;
                if (Math.Abs(m_x.Length - 1) > tol || Math.Abs(m_y.Length - 1) > tol || Math.Abs(m_z.Length - 1) > tol) return false;
                if (Math.Abs(m_x * m_y) > tol || Math.Abs(m_y * m_z) > tol || Math.Abs(m_z * m_x) > tol) return false;
                return (Vector3d.CrossProduct(m_x, m_y) - m_z).Length < tol;
            }
        }
        public Point3d PointAt(double u, double v) => m_origin + m_x * u + m_y * v;
        public Point3d PointAt(double u, double v, double w) => m_origin + m_x * u + m_y * v + m_z * w;
        internal bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var d = testPoint - m_origin;
            s = d * m_x; t = d * m_y;
            return IsValid;
        }
        internal Point3d ClosestPoint(Point3d testPoint) { ClosestParameter(testPoint, out var s, out var t); return PointAt(s, t); }
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var d = ptSample - m_origin;
            ptPlane = new Point3d(d * m_x, d * m_y, d * m_z);
            return IsValid;
        }
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            var o = xform * m_origin;
            var p = FromFrame(o, (xform * (m_origin + m_x)) - o, (xform * (m_origin + m_y)) - o);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }
        /// origin + two axis directions, as openNURBS CreateFromFrame
        internal static Plane FromFrame(Point3d o, Vector3d x, Vector3d y) => new Plane(o, x, y);
        /// plane carried through a point map (used by morphs and transforms of geometry)
        internal Plane Map(Func<Point3d, Point3d> f)
        {
            var o = f(m_origin);
            return FromFrame(o, f(m_origin + m_x) - o, f(m_origin + m_y) - o);
        }
        public static bool operator ==(Plane a, Plane b) => a.m_origin == b.m_origin && a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => m_origin.GetHashCode() ^ (m_x.GetHashCode() * 397) ^ (m_y.GetHashCode() * 7919);
        public override string ToString() => $"Origin={m_origin} XAxis={m_x}, YAxis={m_y}, ZAxis={m_z}";
    }

    [Serializable]
    public struct BoundingBox
    {
        Point3d m_min, m_max;
        public BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }
        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
            : this(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ)) { }
        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (var p in points) Union(p);
        }
        public static BoundingBox Empty => new BoundingBox(1, 0, 0, -1, 0, 0);
        public Point3d Min { get => m_min; set => m_min = value; }
        public Point3d Max { get => m_max; set => m_max = value; }
        public bool IsValid => m_min.IsValid && m_max.IsValid && m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z;
        internal Point3d[] GetCorners()
        {
            if (!IsValid) return null;
            var c = new Point3d[8]; int n = 0;
            foreach (var z in new[] { m_min.Z, m_max.Z })
            {
                c[n++] = new Point3d(m_min.X, m_min.Y, z); c[n++] = new Point3d(m_max.X, m_min.Y, z);
                c[n++] = new Point3d(m_max.X, m_max.Y, z); c[n++] = new Point3d(m_min.X, m_max.Y, z);
            }
            return c;
        }
        public void Union(Point3d point)
        {
            if (!point.IsValid) return;
            if (!IsValid) { m_min = m_max = point; return; }
            m_min = new Point3d(Math.Min(m_min.X, point.X), Math.Min(m_min.Y, point.Y), Math.Min(m_min.Z, point.Z));
            m_max = new Point3d(Math.Max(m_max.X, point.X), Math.Max(m_max.Y, point.Y), Math.Max(m_max.Z, point.Z));
        }
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.m_min); Union(other.m_max);
        }
        public bool Transform(Transform xform)
        {
            if (!IsValid) return false;
            var corners = GetCorners();
            this = Empty;
            foreach (var c in corners) Union(xform * c);
            return IsValid;
        }
        public override string ToString() => $"{m_min} - {m_max}";
    }


    [Serializable]
    public struct Line
    {
        Point3d m_from, m_to;
        internal Point3d From => m_from;
        internal Point3d To => m_to;
        public BoundingBox BoundingBox => new BoundingBox(new[] { m_from, m_to });
        public bool Transform(Transform xform) { m_from = xform * m_from; m_to = xform * m_to; return true; }
    }

    [Serializable]
    public struct Circle
    {
        Plane m_plane; double m_radius;
        public Circle(Plane plane, double radius) { m_plane = plane; m_radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
        public Plane Plane { get => m_plane; set => m_plane = value; }
        public double Radius { get => m_radius; set => m_radius = value; }
        public BoundingBox BoundingBox => GeoMath.SampleBox(m_plane, m_radius, 0, 2 * Math.PI);
        public bool Transform(Transform xform)
        {
            var p = m_plane; var r = m_radius;
            var q = xform * p.PointAt(r, 0);
            if (!p.Transform(xform)) return false;
            m_plane = p; m_radius = q.DistanceTo(p.Origin);
            return true;
        }
    }

    [Serializable]
    public struct Arc
    {
        Plane m_plane; double m_radius, m_angle;
        public Arc(Plane plane, double radius, double angleRadians) { m_plane = plane; m_radius = radius; m_angle = angleRadians; }
        /// arc from start through interior to end point
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            Vector3d ab = pointOnInterior - startPoint, ac = endPoint - startPoint, n = Vector3d.CrossProduct(ab, ac);
            double n2 = n * n;
            if (!(n2 > 0)) { m_plane = Plane.Unset; m_radius = 0; m_angle = 0; return; }
            var center = startPoint + (Vector3d.CrossProduct(n, ab) * (ac * ac) + Vector3d.CrossProduct(ac, n) * (ab * ab)) / (2 * n2);
            var x = startPoint - center;
            m_radius = x.Length;
            m_plane = new Plane(center, x, Vector3d.CrossProduct(n, x));
            m_angle = GeoMath.Angle(m_plane, endPoint);
        }
        public Plane Plane { get => m_plane; set => m_plane = value; }
        internal double Angle => m_angle;
        internal Point3d Center => m_plane.Origin;
        internal Point3d StartPoint => PointAt(0);
        internal Point3d MidPoint => PointAt(m_angle / 2);
        internal Point3d EndPoint => PointAt(m_angle);
        internal Point3d PointAt(double t) => m_plane.PointAt(Math.Cos(t) * m_radius, Math.Sin(t) * m_radius);
        public BoundingBox BoundingBox() => GeoMath.SampleBox(m_plane, m_radius, 0, m_angle);
        public bool Transform(Transform xform)
        {
            var c = new Circle(m_plane, m_radius);
            if (!c.Transform(xform)) return false;
            m_plane = c.Plane; m_radius = c.Radius;
            return true;
        }
    }

    [Serializable]
    public struct Sphere
    {
        Plane m_plane; double m_radius;
        public Sphere(Plane equatorialPlane, double radius) { m_plane = equatorialPlane; m_radius = radius; }
        bool IsValid => m_plane.IsValid && m_radius > 0;
        /// <summary>
        /// Builds a Brep from a 13 by 24 grid of points running pole to pole, with each pole point
        /// repeated 24 times, not the spherical surface RhinoCommon creates.
        /// </summary>
        public Brep ToBrep()
        {
            if (!IsValid) return null;
            var pts = new List<Point3d>();
            for (int i = 0; i <= 12; i++)
            {
                double lat = -Math.PI / 2 + Math.PI * i / 12;
                for (int j = 0; j < 24; j++)
                {
                    double lon = 2 * Math.PI * j / 24;
                    pts.Add(m_plane.PointAt(m_radius * Math.Cos(lat) * Math.Cos(lon), m_radius * Math.Cos(lat) * Math.Sin(lon), m_radius * Math.Sin(lat)));
                }
            }
            return new Brep(new List<List<Point3d>> { pts });
        }
    }


    [Serializable]
    public struct Rectangle3d
    {
        Plane m_plane; double m_width, m_height;
        internal Point3d Corner(int index) => index switch
        {
            0 => m_plane.PointAt(0, 0), 1 => m_plane.PointAt(m_width, 0), 2 => m_plane.PointAt(m_width, m_height), 3 => m_plane.PointAt(0, m_height), _ => Point3d.Unset
        };
        public BoundingBox BoundingBox => new BoundingBox(new[] { Corner(0), Corner(1), Corner(2), Corner(3) });
        public bool Transform(Transform xform)
        {
            var p = m_plane; if (!p.Transform(xform)) return false;
            double sx = (xform * m_plane.PointAt(1, 0)).DistanceTo(p.Origin), sy = (xform * m_plane.PointAt(0, 1)).DistanceTo(p.Origin);
            m_plane = p; m_width *= sx; m_height *= sy;
            return true;
        }
    }
}
