// Stand-in for the host (Grasshopper): GH_Convert, preview and bake interfaces, the Value List and the proxy parameter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_Conversion { Primary, Both }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public class GH_PreviewWireArgs
    {
        public Rhino.Display.DisplayPipeline Pipeline { get; set; }
        public Color Color { get; set; }
    }

    public class GH_PreviewMeshArgs
    {
        public Rhino.Display.DisplayPipeline Pipeline { get; set; }
        public Rhino.Display.DisplayMaterial Material { get; set; }
    }

    public static class GH_Convert
    {
        /// <summary>The value inside goo, through goo that wraps goo.</summary>
        private static object Unwrap(object data)
        {
            while (data is IGH_Goo goo && goo.ScriptVariable() is object inner && !ReferenceEquals(inner, goo)) data = inner;
            return data;
        }

        public static bool ToString(object data, out string destination, GH_Conversion conversion_level)
        {
            destination = null;
            var v = data is GH_String s ? s.Value : Unwrap(data);
            if (v == null) return false;
            destination = v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
            return true;
        }

        public static bool ToGUID(object data, out Guid destination, GH_Conversion conversion_level)
        {
            var g = new GH_Guid();
            bool ok = g.CastFrom(data);
            destination = ok ? g.Value : Guid.Empty;
            return ok;
        }

        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case double d: return new GH_Number(d);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case Color c: return new GH_Colour(c);
                case Guid g: return new GH_Guid(g);
                case Grasshopper.Kernel.Data.GH_Path p: return new GH_StructurePath(p);
                default: return (IGH_Goo)ToGeometricGoo(data) ?? new GH_ObjectWrapper(data);
            }
        }

        /// <summary>Geometry or goo into geometric goo of the matching kind.</summary>
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            if (data is string s) data = ParsePoint(s);
            switch (data)
            {
                case IGH_GeometricGoo g: return g;
                case Point3d p: return new GH_Point(p);
                case Rhino.Geometry.Point pt: return new GH_Point(pt.Location);
                case Plane pl: return new GH_Plane(pl);
                case Line l: return new GH_Line(l);
                case Circle c: return new GH_Circle(c);
                case Arc a: return new GH_Arc(a);
                case Curve crv: return new GH_Curve(crv);
                case Brep b: return new GH_Brep(b);
                case Mesh m: return new GH_Mesh(m);
                case SubD sd: return new GH_SubD(sd);
                case GeometryBase geo: return new GeometryGoo(geo);
                case IGH_Goo goo: return goo.ScriptVariable() is object v && !(v is IGH_Goo) ? ToGeometricGoo(v) : null;
            }
            return null;
        }

        public static GeometryBase ToGeometryBase(object data)
        {
            var v = Unwrap(data);
            switch (v)
            {
                case GeometryBase g: return g;
                case Point3d p: return new Rhino.Geometry.Point(p);
                case Line l: return new LineCurve(l);
                case Circle c: return new ArcCurve(c);
                case Arc a: return new ArcCurve(a);
            }
            return null;
        }

        public static IGH_GeometricGoo ObjRefToGeometry(ObjRef objref)
        {
            var goo = ToGeometricGoo(objref?.Geometry());
            if (goo != null) goo.ReferenceID = objref.ObjectId;
            return goo;
        }

        /// <summary>
        /// The conversion argument is ignored in these stubs, and each method just tries CastFrom
        /// on a fresh goo, whereas Grasshopper uses the conversion level to allow or refuse
        /// secondary conversions.
        /// </summary>
        public static bool ToGHSurface(object data, GH_Conversion conversion, ref GH_Surface target) => Cast(data, ref target);
        public static bool ToGHBrep(object data, GH_Conversion conversion, ref GH_Brep target) => Cast(data, ref target);
        public static bool ToGHCircle(object data, GH_Conversion conversion, ref GH_Circle target) => Cast(data, ref target);
        public static bool ToGHArc(object data, GH_Conversion conversion, ref GH_Arc target) => Cast(data, ref target);
        public static bool ToGHBox(object data, GH_Conversion conversion, ref GH_Box target) => Cast(data, ref target);
        public static bool ToGHGuid(object data, GH_Conversion conversion, ref GH_Guid target) => Cast(data, ref target);
        public static bool ToGHLine(object data, GH_Conversion conversion, ref GH_Line target) => Cast(data, ref target);
        public static bool ToGHMesh(object data, GH_Conversion conversion, ref GH_Mesh target) => Cast(data, ref target);
        public static bool ToGHPoint(object data, GH_Conversion conversion, ref GH_Point target) => Cast(data, ref target);
        public static bool ToGHRectangle(object data, GH_Conversion conversion, ref GH_Rectangle target) => Cast(data, ref target);
        public static bool ToGHSubD(object data, GH_Conversion conversion, ref GH_SubD target) => Cast(data, ref target);

        private static bool Cast<T>(object data, ref T target) where T : class, IGH_Goo, new()
        {
            var t = new T();
            if (!t.CastFrom(data)) return false;
            target = t;
            return true;
        }

        /// <summary>Grasshopper's text form of a point: {x,y,z}; null when the text is not one.</summary>
        internal static Point3d? ParsePoint(string text)
        {
            var c = text.Trim().TrimStart('{').TrimEnd('}').Split(',');
            if (!text.Trim().StartsWith("{") || c.Length != 3) return null;
            var v = new double[3];
            for (int i = 0; i < 3; i++) if (!double.TryParse(c[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return null;
            return new Point3d(v[0], v[1], v[2]);
        }

        /// <summary>Stand-in helper: goo around geometry that has no goo type of its own here.</summary>
        private class GeometryGoo : GH_RhinoGeometryGoo<GeometryBase>
        {
            public GeometryGoo(GeometryBase geometry) : base(geometry) { }
            public override string TypeName => m_value?.GetType().Name ?? "Geometry";
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression) { Name = name; Expression = expression; }
        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }

        /// <summary>The expression's value: quoted text, a number, a boolean, else the text itself.</summary>
        public IGH_Goo Value
        {
            get
            {
                // Grasshopper evaluates the expression with its own expression parser; this stub
                // only recognises quoted text, invariant-culture numbers and true/false, and
                // returns any other expression as a plain string rather than failing.
                var e = Expression?.Trim() ?? string.Empty;
                if (e.Length >= 2 && e.StartsWith("\"") && e.EndsWith("\"")) return new GH_String(e.Substring(1, e.Length - 2));
                if (double.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return new GH_Number(d);
                if (bool.TryParse(e, out var b)) return new GH_Boolean(b);
                return new GH_String(e);
            }
        }
    }

    /// <summary>A list of named values; its data is the selected item (the first when none is selected).</summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList() : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input")) { }
        public override Guid ComponentGuid => new Guid("00027467-0d24-4fa7-b178-8dc0ac5f42ec");
        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();
        public IEnumerable<GH_ValueListItem> SelectedItems => ListItems.Where(i => i.Selected).DefaultIfEmpty(ListItems.FirstOrDefault()).Where(i => i != null);
        protected override void CollectVolatileData_Custom()
        {
            foreach (var item in SelectedItems) m_data.Append(item.Value, new Grasshopper.Kernel.Data.GH_Path(0));
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A placeholder parameter that stands for one whose type is not loaded.</summary>
    public class GH_ProxyParameter : Param_GenericObject { }
}
