// Stand-in for the host (Grasshopper): goo, the wrappers of the values that flow through parameters, and their casts.
using System;
using System.Drawing;
using GH_IO.Serialization;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GooProxy { }

    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        string ToString();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
        void ClearCaches();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? string.Empty : $"This {TypeName} is not valid.";
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public override string ToString() => m_value?.ToString() ?? "<null>";
        public virtual IGH_GooProxy EmitProxy() => null;
        public virtual object ScriptVariable() => m_value;

        public virtual bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is T)) source = goo.ScriptVariable();
            if (source is T t) { m_value = t; return true; }
            return false;
        }

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default;
            if (this is Q self) { target = self; return true; }
            return CastTo(ref target);
        }

        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

        public override bool IsValid => m_value != null;
        public virtual Guid ReferenceID { get; set; }
        public virtual bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public virtual bool IsGeometryLoaded => m_value != null;
        public abstract BoundingBox Boundingbox { get; }
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);
        public override IGH_Goo Duplicate() => DuplicateGeometry();
        public virtual bool LoadGeometry() => LoadGeometry(RhinoDoc.ActiveDoc);
        public virtual bool LoadGeometry(RhinoDoc doc)
        {
            var obj = doc?.Objects.FindId(ReferenceID);
            if (obj == null) return false;
            return CastFrom(obj.Geometry);
        }
        public virtual void ClearCaches() { if (IsReferencedGeometry) m_value = default; }
    }

    /// <summary>Stand-in helper: goo around a piece of Rhino geometry (a class).</summary>
    public abstract class GH_RhinoGeometryGoo<T> : GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData where T : GeometryBase
    {
        public BoundingBox ClippingBox => Boundingbox;
        /// <summary>
        /// Preview drawing does nothing in this stub, whereas Grasshopper's geometry goo draws its
        /// curves, breps and meshes in Rhino viewports.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public bool BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid) { obj_guid = m_value == null ? Guid.Empty : doc.Objects.Add(m_value, att); return obj_guid != Guid.Empty; }
        protected GH_RhinoGeometryGoo() { }
        protected GH_RhinoGeometryGoo(T geometry) : base(geometry) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => typeof(T).Name;
        public override string TypeDescription => "Rhino " + typeof(T).Name;
        public override string ToString() => m_value == null ? "Null " + TypeName : (IsReferencedGeometry ? "Referenced " : "") + TypeName;
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override BoundingBox GetBoundingBox(Transform xform) => m_value?.GetBoundingBox(xform) ?? BoundingBox.Empty;
        public override IGH_GeometricGoo DuplicateGeometry() { var d = (GH_RhinoGeometryGoo<T>)MemberwiseClone(); d.m_value = (T)m_value?.Duplicate(); return d; }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var d = (GH_RhinoGeometryGoo<T>)DuplicateGeometry();
            d.m_value?.Transform(xform);
            d.ReferenceID = Guid.Empty;
            return d;
        }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var d = (GH_RhinoGeometryGoo<T>)DuplicateGeometry();
            if (d.m_value != null) xmorph.Morph(d.m_value);
            d.ReferenceID = Guid.Empty;
            return d;
        }
    }

    public class GH_Curve : GH_RhinoGeometryGoo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve curve) : base(curve) { }
        public override string TypeName => "Curve";
    }

    public class GH_Brep : GH_RhinoGeometryGoo<Brep>
    {
        public GH_Brep() { }
        public GH_Brep(Brep brep) : base(brep) { }
    }

    public class GH_Surface : GH_RhinoGeometryGoo<Brep>
    {
        /// <summary>
        /// This stub has only the empty constructor. Grasshopper's GH_Surface can also be built
        /// from a Brep.
        /// </summary>
        public GH_Surface() { }
        public override string TypeName => "Surface";
    }

    public class GH_Mesh : GH_RhinoGeometryGoo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh mesh) : base(mesh) { }
    }

    public class GH_SubD : GH_RhinoGeometryGoo<SubD>
    {
        public GH_SubD() { }
        public GH_SubD(SubD subd) : base(subd) { }
    }

    /// <summary>Stand-in helper: goo around a geometric value (a struct) with its own transform.</summary>
    public abstract class GH_ValueGeometryGoo<T> : GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData where T : struct
    {
        public BoundingBox ClippingBox => Boundingbox;
        /// <summary>
        /// These draw nothing in this stub, while Grasshopper's points, lines, circles and similar
        /// goo draw their previews.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public bool BakeGeometry(RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid) { var g = GH_Convert.ToGeometryBase(m_value); obj_guid = g == null ? Guid.Empty : doc.Objects.Add(g, att); return obj_guid != Guid.Empty; }
        protected GH_ValueGeometryGoo() { }
        protected GH_ValueGeometryGoo(T value) : base(value) { }
        protected abstract T Transformed(T value, Transform xform);
        protected abstract BoundingBox Box(T value);
        public override bool IsValid => true;
        public override string TypeName => typeof(T).Name;
        public override string TypeDescription => "Geometric " + typeof(T).Name;
        public override BoundingBox Boundingbox => Box(m_value);
        public override BoundingBox GetBoundingBox(Transform xform) => Box(Transformed(m_value, xform));
        public override IGH_GeometricGoo DuplicateGeometry() => (IGH_GeometricGoo)MemberwiseClone();
        public override IGH_GeometricGoo Transform(Transform xform) { var d = (GH_ValueGeometryGoo<T>)MemberwiseClone(); d.m_value = Transformed(m_value, xform); d.ReferenceID = Guid.Empty; return d; }
        /// <summary>
        /// Returns an unmorphed copy in this stub. Grasshopper's GH_Point, for one, moves its point
        /// through the morph, so morphed values here stay where they were.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph) => DuplicateGeometry();
    }

    public class GH_Point : GH_ValueGeometryGoo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d point) : base(point) { }
        public override string TypeName => "Point";
        protected override Point3d Transformed(Point3d p, Transform xform) { p.Transform(xform); return p; }
        protected override BoundingBox Box(Point3d p) => new BoundingBox(p, p);
        public override string ToString() => $"{{{GeoMath.F(m_value.X)}, {GeoMath.F(m_value.Y)}, {GeoMath.F(m_value.Z)}}}";
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_Point)) source = goo.ScriptVariable();
            if (source is string text && GH_Convert.ParsePoint(text) is Point3d parsed) source = parsed;
            if (source is Rhino.Geometry.Point pt) source = pt.Location;
            return base.CastFrom(source);
        }
    }

    public class GH_Plane : GH_ValueGeometryGoo<Plane>
    {
        public GH_Plane() : base(Plane.WorldXY) { }
        public GH_Plane(Plane plane) : base(plane) { }
        public override string TypeName => "Plane";
        protected override Plane Transformed(Plane p, Transform xform) { p.Transform(xform); return p; }
        protected override BoundingBox Box(Plane p) => new BoundingBox(p.Origin, p.Origin);
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_Plane)) source = goo.ScriptVariable();
            if (source is string text && GH_Convert.ParsePoint(text) is Point3d parsed) source = parsed;
            if (source is Point3d p) source = new Plane(p, Vector3d.ZAxis);
            return base.CastFrom(source);
        }
    }

    public class GH_Line : GH_ValueGeometryGoo<Line>
    {
        public GH_Line() { }
        public GH_Line(Line line) : base(line) { }
        protected override Line Transformed(Line l, Transform xform) { l.Transform(xform); return l; }
        protected override BoundingBox Box(Line l) => l.BoundingBox;
    }

    public class GH_Arc : GH_ValueGeometryGoo<Arc>
    {
        public GH_Arc() { }
        public GH_Arc(Arc arc) : base(arc) { }
        protected override Arc Transformed(Arc a, Transform xform) { a.Transform(xform); return a; }
        protected override BoundingBox Box(Arc a) => a.BoundingBox();
    }

    public class GH_Circle : GH_ValueGeometryGoo<Circle>
    {
        public GH_Circle() { }
        public GH_Circle(Circle circle) : base(circle) { }
        protected override Circle Transformed(Circle c, Transform xform) { c.Transform(xform); return c; }
        protected override BoundingBox Box(Circle c) => c.BoundingBox;
    }

    /// <summary>
    /// In this stub GH_Box wraps an axis-aligned BoundingBox. Grasshopper's GH_Box wraps a Rhino
    /// Box, which carries its own plane and can be oriented.
    /// </summary>
    public class GH_Box : GH_ValueGeometryGoo<BoundingBox>
    {
        public GH_Box() { }
        public GH_Box(BoundingBox box) : base(box) { }
        public override string TypeName => "Box";
        protected override BoundingBox Transformed(BoundingBox b, Transform xform) { b.Transform(xform); return b; }
        protected override BoundingBox Box(BoundingBox b) => b;
    }

    public class GH_Rectangle : GH_ValueGeometryGoo<Rectangle3d>
    {
        /// <summary>
        /// This stub has only the empty constructor. Grasshopper's GH_Rectangle can also be built
        /// from a Rectangle3d.
        /// </summary>
        public GH_Rectangle() { }
        public override string TypeName => "Rectangle";
        protected override Rectangle3d Transformed(Rectangle3d r, Transform xform) { r.Transform(xform); return r; }
        protected override BoundingBox Box(Rectangle3d r) => r.BoundingBox;
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = string.Empty; }
        public GH_String(string text) : base(text) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A text string";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value;
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo is GH_String s ? s.m_value : goo.ToString();
            if (source == null) return false;
            m_value = source.ToString();
            return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(GH_String))) { target = (Q)(object)Duplicate(); return true; }
            if (typeof(Q) == typeof(string)) { target = (Q)(object)m_value; return true; }
            return false;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double number) : base(number) { }
        public override bool IsValid => !double.IsNaN(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case double d: m_value = d; return true;
                case int i: m_value = i; return true;
                case bool b: m_value = b ? 1 : 0; return true;
                case string s when double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v): m_value = v; return true;
            }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(int)) { target = (Q)(object)(int)Math.Round(m_value); return true; }
            return base.CastTo(ref target);
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int number) : base(number) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case int i: m_value = i; return true;
                case double d: m_value = (int)Math.Round(d); return true;
                case bool b: m_value = b ? 1 : 0; return true;
                case string s when double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v): m_value = (int)Math.Round(v); return true;
            }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(double)) { target = (Q)(object)(double)m_value; return true; }
            return base.CastTo(ref target);
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean (True or False)";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case bool b: m_value = b; return true;
                case int i: m_value = i != 0; return true;
                case double d: m_value = d != 0; return true;
                case string s when bool.TryParse(s.Trim(), out var v): m_value = v; return true;
                case string s when s.Trim() == "1" || s.Trim() == "0": m_value = s.Trim() == "1"; return true;
            }
            return false;
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color colour) : base(colour) { }
        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B}";
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case Color c: m_value = c; return true;
                case int i: m_value = Color.FromArgb(i); return true;
                case string s:
                    var parts = s.Split(',');
                    if (parts.Length >= 3 && parts.Length <= 4 && Array.TrueForAll(parts, p => int.TryParse(p.Trim(), out _)))
                    {
                        var v = Array.ConvertAll(parts, p => Math.Max(0, Math.Min(255, int.Parse(p.Trim()))));
                        m_value = v.Length == 3 ? Color.FromArgb(v[0], v[1], v[2]) : Color.FromArgb(v[0], v[1], v[2], v[3]);
                        return true;
                    }
                    var named = Color.FromName(s.Trim());
                    if (named.IsKnownColor) { m_value = named; return true; }
                    return false;
            }
            return false;
        }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid id) : base(id) { }
        public override bool IsValid => true;
        public override string TypeName => "Guid";
        public override string TypeDescription => "A globally unique identifier";
        public override IGH_Goo Duplicate() => new GH_Guid(m_value);
        public override bool CastFrom(object source)
        {
            if (source is IGH_GeometricGoo geo) { if (!geo.IsReferencedGeometry) return false; m_value = geo.ReferenceID; return true; }
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case Guid g: m_value = g; return true;
                case string s when Guid.TryParse(s.Trim(), out var g2): m_value = g2; return true;
            }
            return false;
        }
    }

    public class GH_StructurePath : GH_Goo<GH_Path>
    {
        public GH_StructurePath() { m_value = new GH_Path(0); }
        public GH_StructurePath(GH_Path path) : base(path) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Path";
        public override string TypeDescription => "A data structure path";
        public override IGH_Goo Duplicate() => new GH_StructurePath(new GH_Path(m_value));
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            switch (source)
            {
                case GH_Path p: m_value = p; return true;
                case int i: m_value = new GH_Path(i); return true;
                case string s:
                    var parts = s.Trim().TrimStart('{').TrimEnd('}').Split(';', ',');
                    if (!Array.TrueForAll(parts, x => int.TryParse(x.Trim(), out _))) return false;
                    m_value = new GH_Path(Array.ConvertAll(parts, x => int.Parse(x.Trim())));
                    return true;
            }
            return false;
        }
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { m_value = Rhino.Geometry.Transform.Identity; }
        public GH_Transform(Transform xform) : base(xform) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Transform";
        public override string TypeDescription => "A 4x4 transformation matrix";
        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        /// <summary>
        /// This stub has only the constructor that takes a value. Grasshopper's GH_ObjectWrapper
        /// also has a parameterless one.
        /// </summary>
        public GH_ObjectWrapper(object value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => m_value?.GetType().Name ?? "Object";
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
    }
}
