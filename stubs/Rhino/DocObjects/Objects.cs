// Stand-in for the host (RhinoCommon): Rhino.DocObjects objects — attributes with user strings, document objects, block instances, object references, enumerator settings
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
  [Flags]
  public enum ObjectType : uint
  {
    None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, Light = 0x100, Annotation = 0x200,
    InstanceDefinition = 0x800, InstanceReference = 0x1000, TextDot = 0x2000, Grip = 0x4000, Detail = 0x8000, Hatch = 0x10000,
    MorphControl = 0x20000, SubD = 0x40000, BrepLoop = 0x80000, BrepVertex = 0x100000, PolysrfFilter = 0x200000, EdgeFilter = 0x400000,
    PolyedgeFilter = 0x800000, MeshVertex = 0x01000000, MeshEdge = 0x02000000, MeshFace = 0x04000000, Cage = 0x08000000,
    Phantom = 0x10000000, ClipPlane = 0x20000000, Extrusion = 0x40000000, AnyObject = 0xFFFFFFFF
  }

  public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1, MaterialFromParent = 3 }
  public enum ObjectLinetypeSource { LinetypeFromLayer = 0, LinetypeFromObject = 1, LinetypeFromParent = 3 }

  /// <summary>Object attributes: name, layer, colour/material/linetype/plot settings, hidden/locked state, groups and user strings.</summary>
  [Serializable]
  public class ObjectAttributes
  {
    List<KeyValuePair<string, string>> m_userStrings = new List<KeyValuePair<string, string>>();
    List<int> m_groups = new List<int>();
    internal RenderMaterial m_renderMaterial;
    internal bool m_hidden, m_locked;

    public Guid ObjectId { get; set; }
    public string Name { get; set; } = string.Empty;
    public int LayerIndex { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
    public Color PlotColor { get; set; } = Color.Black;
    public double PlotWeight { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
    public int LinetypeIndex { get; set; } = -1;
    public ObjectLinetypeSource LinetypeSource { get; set; } = ObjectLinetypeSource.LinetypeFromLayer;

    /// <summary>Setting a render material makes the object take its material from the object; the document resolves the material when the attributes are applied.</summary>
    public RenderMaterial RenderMaterial
    {
      get => m_renderMaterial;
      set { m_renderMaterial = value; if (value != null) MaterialSource = ObjectMaterialSource.MaterialFromObject; }
    }

    // user strings (keys compare case-insensitively, insertion order kept)
    int KeyIndex(string key) => m_userStrings.FindIndex(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase));
    /// <summary>Sets the value; a null or empty value removes the key (as openNURBS does).</summary>
    public bool SetUserString(string key, string value)
    {
      if (string.IsNullOrEmpty(key)) return false;
      int i = KeyIndex(key);
      if (string.IsNullOrEmpty(value)) { if (i >= 0) m_userStrings.RemoveAt(i); return true; }
      if (i >= 0) m_userStrings[i] = new KeyValuePair<string, string>(m_userStrings[i].Key, value);
      else m_userStrings.Add(new KeyValuePair<string, string>(key, value));
      return true;
    }
    public string GetUserString(string key) { int i = KeyIndex(key); return i < 0 ? null : m_userStrings[i].Value; }
    public NameValueCollection GetUserStrings()
    {
      var c = new NameValueCollection();
      foreach (var kv in m_userStrings) c.Add(kv.Key, kv.Value);
      return c;
    }
    public bool DeleteUserString(string key) { int i = KeyIndex(key); if (i < 0) return false; m_userStrings.RemoveAt(i); return true; }

    // groups (the group table puts objects into groups)
    internal void AddToGroup(int groupIndex) { if (groupIndex >= 0 && !m_groups.Contains(groupIndex)) m_groups.Add(groupIndex); }
    internal void RemoveFromAllGroups() => m_groups.Clear();
    internal IEnumerable<int> Groups => m_groups;
    public int[] GetGroupList() => m_groups.Count == 0 ? null : m_groups.ToArray();

    public ObjectAttributes Duplicate()
    {
      var d = (ObjectAttributes)MemberwiseClone();
      d.m_userStrings = new List<KeyValuePair<string, string>>(m_userStrings);
      d.m_groups = new List<int>(m_groups);
      return d;
    }

    /// <summary>The colour the object is drawn with in that document.</summary>
    public Color DrawColor(RhinoDoc document)
    {
      switch (ColorSource)
      {
        case ObjectColorSource.ColorFromObject: return ObjectColor;
        case ObjectColorSource.ColorFromMaterial:
          var m = document?.Materials.ResolveIndex(this);
          return m != null ? m.DiffuseColor : ObjectColor;
        default:
          var layer = document?.Layers.FindIndex(LayerIndex);
          return layer != null ? layer.Color : ObjectColor;
      }
    }
  }

  /// <summary>An object in a document's object table (or among a block definition's objects).</summary>
  [Serializable]
  public class RhinoObject
  {
    [NonSerialized] internal RhinoDoc m_doc;
    [NonSerialized] internal bool m_selected;
    internal GeometryBase m_geometry;
    internal ObjectAttributes m_attributes;
    internal bool m_deleted, m_idefObject;

    internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes) { m_geometry = geometry; m_attributes = attributes; }

    internal static RhinoObject Create(GeometryBase geometry, ObjectAttributes attributes)
    {
      switch (TypeOf(geometry))
      {
        case ObjectType.InstanceReference: return new InstanceObject(geometry, attributes);
        case ObjectType.Annotation: return new AnnotationObjectBase(geometry, attributes);
        default: return new RhinoObject(geometry, attributes);
      }
    }

    /// <summary>Object type of a geometry, from the nearest RhinoCommon geometry class it derives from.</summary>
    internal static ObjectType TypeOf(GeometryBase g)
    {
      for (var t = g?.GetType(); t != null; t = t.BaseType)
      {
        switch (t.Name)
        {
          case "InstanceReferenceGeometry": return ObjectType.InstanceReference;
          case "AnnotationBase": return ObjectType.Annotation;
          case "Hatch": return ObjectType.Hatch;
          case "TextDot": return ObjectType.TextDot;
          case "Point": return ObjectType.Point;
          case "PointCloud": return ObjectType.PointSet;
          case "Curve": return ObjectType.Curve;
          case "Extrusion": return ObjectType.Extrusion;
          case "Brep": return ObjectType.Brep;
          case "ClippingPlaneSurface": return ObjectType.ClipPlane;
          case "Surface": return ObjectType.Surface;
          case "Mesh": return ObjectType.Mesh;
          case "SubD": return ObjectType.SubD;
          case "Light": return ObjectType.Light;
        }
      }
      return ObjectType.None;
    }

    public Guid Id => m_attributes.ObjectId;
    public RhinoDoc Document => m_doc;
    public GeometryBase Geometry => m_geometry;
    /// <summary>The object's own attributes; change (or set) them and call CommitChanges. Setting keeps the object's id.</summary>
    public ObjectAttributes Attributes
    {
      get => m_attributes;
      set { if (value == null) return; var id = Id; m_attributes = value.Duplicate(); m_attributes.ObjectId = id; }
    }
    public string Name => m_attributes.Name;
    /// <summary>Objects of worksession reference models; the stand-in has none.</summary>
    public bool IsReference => false;
    public ObjectType ObjectType => TypeOf(m_geometry);
    public bool IsHidden => m_attributes.m_hidden;
    internal bool IsLocked => m_attributes.m_locked;
    internal bool Visible => !IsHidden && (m_doc?.Layers.FindIndex(m_attributes.LayerIndex)?.IsVisible ?? true);
    public RenderMaterial RenderMaterial => m_doc?.Materials.ResolveIndex(m_attributes)?.RenderMaterial;

    /// <summary>Keeps the changes made to the object's attributes, resolving their layer and render material in the document.</summary>
    public bool CommitChanges()
    {
      if (m_doc == null || m_deleted || !m_doc.Objects.Contains(this)) return false;
      m_doc.Objects.Resolve(m_attributes);
      return true;
    }
    internal bool IsSelectable => !m_deleted && !m_idefObject && !IsLocked && Visible && !(m_doc?.Layers.FindIndex(m_attributes.LayerIndex)?.IsLocked ?? false);
    /// <summary>Selects (2 when selected) or unselects (1) the object; hidden, locked and block definition objects cannot be selected (0).</summary>
    public int Select(bool on)
    {
      // Unselecting returns 1 in this stub, while RhinoCommon's Select reports 0 there, its code
      // for an object that is not selected.
      if (!on) { m_selected = false; return 1; }
      if (!IsSelectable) return 0;
      m_selected = true; return 2;
    }
    /// <summary>2 when selected, else 0.</summary>
    public int IsSelected(bool checkSubObjects) => m_selected ? 2 : 0;
    public override string ToString() => $"{ObjectType} {Id}";
  }

  [Serializable]
  public class InstanceObject : RhinoObject
  {
    internal InstanceObject(GeometryBase g, ObjectAttributes a) : base(g, a) { }
    InstanceReferenceGeometry Ref => (InstanceReferenceGeometry)m_geometry;
    public InstanceDefinition InstanceDefinition => m_doc?.InstanceDefinitions.FindId(Ref.ParentIdefId);
    public Transform InstanceXform => Ref.Xform;
  }

  [Serializable]
  public class AnnotationObjectBase : RhinoObject
  {
    internal AnnotationObjectBase(GeometryBase g, ObjectAttributes a) : base(g, a) { }
    public AnnotationBase AnnotationGeometry => (AnnotationBase)m_geometry;
  }

  /// <summary>A reference to an object in a document.</summary>
  public class ObjRef
  {
    readonly RhinoDoc m_doc; readonly Guid m_id;
    public ObjRef(RhinoDoc doc, Guid id) { m_doc = doc; m_id = id; }
    internal ObjRef(RhinoObject rhinoObject) : this(rhinoObject?.Document, rhinoObject?.Id ?? Guid.Empty) { }
    public Guid ObjectId => m_id;
    public RhinoObject Object() => m_doc?.Objects.FindId(m_id);
    public GeometryBase Geometry() => Object()?.Geometry;
  }

  /// <summary>Filters for ObjectTable.GetObjectList (defaults as in RhinoCommon).</summary>
  public class ObjectEnumeratorSettings
  {
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool ActiveObjects { get; set; } = true;
    public bool ReferenceObjects { get; set; } = true;
    public bool VisibleFilter { get; set; }

    /// <summary>Normal objects always; hidden and locked ones when asked for; all objects are active (model) objects.</summary>
    internal bool Accepts(RhinoObject o)
    {
      if (o.m_deleted || o.m_idefObject) return false;
      if (o.IsHidden && !HiddenObjects) return false;
      if (o.IsLocked && !LockedObjects) return false;
      if (!ActiveObjects) return false;
      if (VisibleFilter && !o.Visible) return false;
      if (o.ObjectType == ObjectType.Light) return false;
      return true;
    }
  }
}
