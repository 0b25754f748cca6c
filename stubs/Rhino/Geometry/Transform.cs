// Stand-in for the host (RhinoCommon): Rhino.Geometry.Transform, a plain 4x4 matrix.
using System;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Transform : IEquatable<Transform>
    {
        /// <summary>
        /// Elements are read only through the internal indexer here; RhinoCommon's Transform
        /// exposes them as public M00 to M33 properties and a public settable indexer.
        /// </summary>
        double m_00, m_01, m_02, m_03, m_10, m_11, m_12, m_13, m_20, m_21, m_22, m_23, m_30, m_31, m_32, m_33;

        internal Transform(double[] v)
        {
            m_00 = v[0]; m_01 = v[1]; m_02 = v[2]; m_03 = v[3]; m_10 = v[4]; m_11 = v[5]; m_12 = v[6]; m_13 = v[7]; m_20 = v[8]; m_21 = v[9]; m_22 = v[10]; m_23 = v[11]; m_30 = v[12]; m_31 = v[13]; m_32 = v[14]; m_33 = v[15];
        }
        /// row-major element access
        internal double this[int row, int column]
        {
            get => (row * 4 + column) switch
            {
                0 => m_00, 1 => m_01, 2 => m_02, 3 => m_03, 4 => m_10, 5 => m_11, 6 => m_12, 7 => m_13,
                8 => m_20, 9 => m_21, 10 => m_22, 11 => m_23, 12 => m_30, 13 => m_31, 14 => m_32, 15 => m_33,
                _ => throw new IndexOutOfRangeException()
            };
        }

        public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
        /// <summary>
        /// Internal in this stub, while RhinoCommon offers Transform.Unset publicly.
        /// </summary>
        internal static Transform Unset { get { var a = new double[16]; for (int i = 0; i < 16; i++) a[i] = GeoMath.Unset; return new Transform(a); } }
        public bool IsValid { get { for (int i = 0; i < 16; i++) if (!GeoMath.Ok(this[i / 4, i % 4])) return false; return true; } }

        public static Transform Translation(Vector3d motion) { var t = Identity; t.m_03 = motion.X; t.m_13 = motion.Y; t.m_23 = motion.Z; return t; }

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = Identity; t.m_00 = t.m_11 = t.m_22 = scaleFactor;
            t.m_03 = anchor.X * (1 - scaleFactor); t.m_13 = anchor.Y * (1 - scaleFactor); t.m_23 = anchor.Z * (1 - scaleFactor);
            return t;
        }

        /// the matrix whose columns are the plane's axes and origin: plane coordinates -> world coordinates
        static Transform Frame(Plane p) => new Transform(new double[] {
            p.XAxis.X, p.YAxis.X, p.ZAxis.X, p.Origin.X,
            p.XAxis.Y, p.YAxis.Y, p.ZAxis.Y, p.Origin.Y,
            p.XAxis.Z, p.YAxis.Z, p.ZAxis.Z, p.Origin.Z,
            0, 0, 0, 1 });

        /// maps plane0's coordinates of a point to its plane1 coordinates
        public static Transform ChangeBasis(Plane plane0, Plane plane1)
        {
            if (!plane0.IsValid || !plane1.IsValid || !Frame(plane1).TryGetInverse(out var inv1)) return Unset;
            return inv1 * Frame(plane0);
        }
        /// orients geometry from plane0 to plane1
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            if (!plane0.IsValid || !plane1.IsValid || !Frame(plane0).TryGetInverse(out var inv0)) return Unset;
            return Frame(plane1) * inv0;
        }

        /// <summary>
        /// Internal in this stub; in RhinoCommon TryGetInverse is public.
        /// </summary>
        internal bool TryGetInverse(out Transform inverseTransform)
        {
            inverseTransform = default;
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, 4 + r] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c])) piv = r;
                if (Math.Abs(a[piv, c]) < 1e-300) return false;
                if (piv != c) for (int k = 0; k < 8; k++) (a[c, k], a[piv, k]) = (a[piv, k], a[c, k]);
                double d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || a[r, c] == 0) continue;
                    double f = a[r, c];
                    for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            var res = new double[16];
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) res[r * 4 + c] = a[r, 4 + c];
            inverseTransform = new Transform(res);
            return true;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var res = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[r, k] * b[k, c];
                    res[r * 4 + c] = s;
                }
            return new Transform(res);
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            double x = t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3];
            double y = t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3];
            double z = t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3];
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
            return new Point3d(x, y, z);
        }

        public static bool operator ==(Transform a, Transform b)
        {
            for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false;
            return true;
        }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public bool Equals(Transform other) => this == other;
        public override bool Equals(object obj) => obj is Transform t && this == t;
        public override int GetHashCode() { int h = 17; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode(); return h; }
        public override string ToString()
        {
            var rows = new string[4];
            for (int r = 0; r < 4; r++) rows[r] = $"R{r}=({GeoMath.F(this[r, 0])}, {GeoMath.F(this[r, 1])}, {GeoMath.F(this[r, 2])}, {GeoMath.F(this[r, 3])})";
            return string.Join(", ", rows);
        }
    }
}
