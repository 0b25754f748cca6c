// Stand-in for the host (RhinoCommon): GeometryBase (transform, bounding box, duplicate, user strings), Point, SpaceMorph, InstanceReferenceGeometry.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public abstract class GeometryBase
    {
        List<KeyValuePair<string, string>> m_userStrings = new List<KeyValuePair<string, string>>();

        public virtual bool IsValid => true;

        /// every point that defines the geometry; transforms and morphs carry these
        internal abstract void MapPoints(Func<Point3d, Point3d> map);
        /// points whose box is the geometry's box
        internal abstract IEnumerable<Point3d> BoxPoints();
        /// deep copy of reference-type fields after MemberwiseClone
        internal virtual void CopyFields() { m_userStrings = new List<KeyValuePair<string, string>>(m_userStrings); }

        public bool Transform(Transform xform)
        {
            if (!xform.IsValid) return false;
            MapPoints(p => xform * p);
            return true;
        }
        internal bool Morph(SpaceMorph morph) { MapPoints(morph.MorphPoint); return true; }

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(BoxPoints());
        public BoundingBox GetBoundingBox(Transform xform) => new BoundingBox(BoxPoints().Select(p => xform * p));

        public virtual GeometryBase Duplicate()
        {
            var g = (GeometryBase)MemberwiseClone();
            g.CopyFields();
            return g;
        }

        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            int i = m_userStrings.FindIndex(kv => kv.Key == key);
            if (value == null) { if (i >= 0) m_userStrings.RemoveAt(i); return true; }
            if (i >= 0) m_userStrings[i] = new KeyValuePair<string, string>(key, value);
            else m_userStrings.Add(new KeyValuePair<string, string>(key, value));
            return true;
        }
        public NameValueCollection GetUserStrings()
        {
            var c = new NameValueCollection();
            foreach (var kv in m_userStrings) c.Add(kv.Key, kv.Value);
            return c;
        }
    }

    [Serializable]
    public class Point : GeometryBase
    {
        Point3d m_location;
        public Point(Point3d location) { m_location = location; }
        public Point3d Location { get => m_location; set => m_location = value; }
        public override bool IsValid => m_location.IsValid;
        internal override void MapPoints(Func<Point3d, Point3d> map) => m_location = map(m_location);
        internal override IEnumerable<Point3d> BoxPoints() { yield return m_location; }
    }

    /// a smooth map of space; Morph carries every defining point of the geometry through MorphPoint
    [Serializable]
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);
        public bool Morph(GeometryBase geometry) => geometry != null && geometry.Morph(this);
    }

    /// a block instance: the definition's id and the instance transform
    [Serializable]
    public class InstanceReferenceGeometry : GeometryBase
    {
        Guid m_idefId; Transform m_xform;
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform) { m_idefId = instanceDefinitionId; m_xform = transform; }
        public Guid ParentIdefId => m_idefId;
        public Transform Xform => m_xform;
        public override bool IsValid => m_idefId != Guid.Empty && m_xform.IsValid;
        /// a transform composes with the instance transform (a general morph can only move the insertion point)
        internal override void MapPoints(Func<Point3d, Point3d> map)
        {
            var o = m_xform * Point3d.Origin;
            var x = m_xform * new Point3d(1, 0, 0); var y = m_xform * new Point3d(0, 1, 0); var z = m_xform * new Point3d(0, 0, 1);
            Point3d o2 = map(o), x2 = map(x), y2 = map(y), z2 = map(z);
            m_xform = new Transform(new[] {
                x2.X - o2.X, y2.X - o2.X, z2.X - o2.X, o2.X,
                x2.Y - o2.Y, y2.Y - o2.Y, z2.Y - o2.Y, o2.Y,
                x2.Z - o2.Z, y2.Z - o2.Z, z2.Z - o2.Z, o2.Z,
                0, 0, 0, 1 });
        }
        /// the definition's objects (looked up in the active document) carried by the instance transform
        internal override IEnumerable<Point3d> BoxPoints()
        {
            var def = RhinoDoc.ActiveDoc?.InstanceDefinitions.FindId(m_idefId);
            var objs = def?.GetObjects();
            if (objs == null || objs.Length == 0) { yield return m_xform * Point3d.Origin; yield break; }
            foreach (var o in objs)
            {
                if (o?.Geometry == null) continue;
                var bb = o.Geometry.GetBoundingBox(m_xform);
                if (!bb.IsValid) continue;
                foreach (var c in bb.GetCorners()) yield return c;
            }
        }
    }
}
