// Stand-in for the host (RhinoCommon): Brep, Surface, Extrusion, ClippingPlaneSurface, Mesh, SubD held as their faces' points.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// faces as lists of points (boundary or samples); enough for boxes, transforms and face counts
    [Serializable]
    public class Brep : GeometryBase
    {
        internal List<List<Point3d>> m_faces = new List<List<Point3d>>();
        internal Brep(List<List<Point3d>> faces) { m_faces = faces; }
        public BrepFaceList Faces => new BrepFaceList(this);
        public override bool IsValid => m_faces.Count > 0 && m_faces.All(f => f.Count > 0);
        internal override void MapPoints(Func<Point3d, Point3d> map) { foreach (var f in m_faces) for (int i = 0; i < f.Count; i++) f[i] = map(f[i]); }
        internal override IEnumerable<Point3d> BoxPoints() => m_faces.SelectMany(f => f);
        internal override void CopyFields() { base.CopyFields(); m_faces = m_faces.Select(f => new List<Point3d>(f)).ToList(); }
    }

    [Serializable]
    public class Surface : GeometryBase
    {
        internal List<Point3d> m_points = new List<Point3d>();
        protected Surface() { }
        public override bool IsValid => m_points.Count > 0;
        public Brep ToBrep() => new Brep(new List<List<Point3d>> { new List<Point3d>(m_points) });
        internal override void MapPoints(Func<Point3d, Point3d> map) { for (int i = 0; i < m_points.Count; i++) m_points[i] = map(m_points[i]); }
        internal override IEnumerable<Point3d> BoxPoints() => m_points;
        internal override void CopyFields() { base.CopyFields(); m_points = new List<Point3d>(m_points); }
    }

    /// <summary>
    /// Unlike RhinoCommon's Extrusion, this stub adds nothing to Surface: it has no members of its
    /// own, and ToBrep gives a single face holding all its points, where a capped extrusion in
    /// RhinoCommon also gets cap faces.
    /// </summary>
    [Serializable]
    public class Extrusion : Surface
    {
    }

    [Serializable]
    public class ClippingPlaneSurface : Surface
    {
    }

    [Serializable]
    public class Mesh : GeometryBase
    {
        internal List<Point3d> m_vertices = new List<Point3d>();
        /// <summary>
        /// Validity here counts only vertices (three or more), whereas RhinoCommon's Mesh also
        /// needs faces.
        /// </summary>
        public override bool IsValid => m_vertices.Count >= 3;
        internal override void MapPoints(Func<Point3d, Point3d> map) { for (int i = 0; i < m_vertices.Count; i++) m_vertices[i] = map(m_vertices[i]); }
        internal override IEnumerable<Point3d> BoxPoints() => m_vertices;
        internal override void CopyFields() { base.CopyFields(); m_vertices = new List<Point3d>(m_vertices); }
    }

    [Serializable]
    public class SubD : GeometryBase
    {
        internal List<Point3d> m_vertices = new List<Point3d>();
        public override bool IsValid => m_vertices.Count >= 3;
        internal override void MapPoints(Func<Point3d, Point3d> map) { for (int i = 0; i < m_vertices.Count; i++) m_vertices[i] = map(m_vertices[i]); }
        internal override IEnumerable<Point3d> BoxPoints() => m_vertices;
        internal override void CopyFields() { base.CopyFields(); m_vertices = new List<Point3d>(m_vertices); }
    }
}

namespace Rhino.Geometry.Collections
{
    [Serializable]
    public class BrepFaceList
    {
        readonly Brep m_brep;
        internal BrepFaceList(Brep brep) { m_brep = brep; }
        public int Count => m_brep.m_faces.Count;
    }
}

// Namespaces that src/ imports without naming any of their types.
namespace Rhino.Geometry.Intersect { internal static class NamespaceMarker { } }
namespace Rhino.Geometry.Topology { internal static class NamespaceMarker { } }
namespace Rhino.Collections { internal static class NamespaceMarker { } }
