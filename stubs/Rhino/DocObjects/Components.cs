// Stand-in for the host (RhinoCommon): Rhino.DocObjects model components (layers, materials, linetypes, dim styles, hatch patterns, block definitions, groups)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.Runtime
{
  /// <summary>Base of the stand-in's document-side objects.</summary>
  [Serializable]
  public abstract class CommonObject : IDisposable
  {
    [NonSerialized] bool m_disposed;
    public bool Disposed => m_disposed;
    public virtual bool IsValid => !m_disposed;
    /// <summary>
    /// This only sets the disposed flag; RhinoCommon's Dispose also releases the native object
    /// behind the managed one.
    /// </summary>
    public void Dispose() { m_disposed = true; }
  }
}

namespace Rhino.DocObjects
{
  public enum ModelComponentType
  {
    Unset = 0, Image = 1, TextureMapping = 2, Material = 3, LinePattern = 4, Layer = 5, Group = 6, TextStyle = 7,
    DimStyle = 8, RenderLight = 9, HatchPattern = 10, InstanceDefinition = 11, ModelGeometry = 12, HistoryRecord = 13, Mixed = 254
  }

  /// <summary>A named, indexed, id'd element of a document table. Components handed out by a table are the table's own (live).</summary>
  [Serializable]
  public abstract class ModelComponent : Rhino.Runtime.CommonObject
  {
    [NonSerialized] internal RhinoDoc m_doc;
    internal bool m_deleted, m_reference;
    public Guid Id { get; set; }
    public int Index { get; internal set; } = -1;
    public virtual string Name { get; set; } = string.Empty;
    public abstract ModelComponentType ComponentType { get; }
    public bool IsDeleted => m_deleted;
    public bool IsReference => m_reference;
    public string DeletedName => m_deleted ? Name : null;
    public bool EnsurePrivateCopy() => true; // components in the stand-in are never shared
    public void ClearId() => Id = Guid.Empty;
    internal virtual ModelComponent Copy() => (ModelComponent)MemberwiseClone();
  }

  [Serializable]
  public class Layer : ModelComponent
  {
    internal const string PathSeparator = "::";
    public override ModelComponentType ComponentType => ModelComponentType.Layer;
    public Guid ParentLayerId { get; set; }
    public Color Color { get; set; } = Color.Black;
    public Color PlotColor { get; set; } = Color.Black;
    public double PlotWeight { get; set; }
    public int LinetypeIndex { get; set; } = -1;
    public int RenderMaterialIndex { get; set; } = -1;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    public override bool IsValid => base.IsValid && !string.IsNullOrEmpty(Name) && !Name.Contains(PathSeparator);

    /// <summary>"Parent::Child" from the document's parent chain; the name alone for a layer outside a document.</summary>
    public string FullPath
    {
      get
      {
        if (m_doc == null) return Name;
        var names = new List<string>();
        var l = this; int guard = 0;
        while (l != null && guard++ < 1000) { names.Insert(0, l.Name); l = l.ParentLayerId == Guid.Empty ? null : m_doc.Layers.FindId(l.ParentLayerId); }
        return string.Join(PathSeparator, names);
      }
    }

    /// <summary>The render material of the layer's material; setting it on a document layer finds or adds that material.</summary>
    public RenderMaterial RenderMaterial
    {
      get => m_doc == null || RenderMaterialIndex < 0 ? null : m_doc.Materials[RenderMaterialIndex]?.RenderMaterial;
      set
      {
        if (value == null) { RenderMaterialIndex = -1; return; }
        if (m_doc == null) return;
        RenderMaterialIndex = m_doc.Materials.IndexForRenderMaterial(value);
        m_doc.Layers.RaiseModified(this);
      }
    }

    /// <summary>Copies the name and the display/plot settings (not id, index or parent).</summary>
    public void CopyAttributesFrom(Layer otherLayer)
    {
      if (otherLayer == null) return;
      Name = otherLayer.Name; Color = otherLayer.Color; PlotColor = otherLayer.PlotColor; PlotWeight = otherLayer.PlotWeight;
      LinetypeIndex = otherLayer.LinetypeIndex; RenderMaterialIndex = otherLayer.RenderMaterialIndex;
      IsVisible = otherLayer.IsVisible; IsLocked = otherLayer.IsLocked;
    }

    public static string GetLeafName(string fullPath)
    {
      if (fullPath == null) return null;
      int i = fullPath.LastIndexOf(PathSeparator, StringComparison.Ordinal);
      return i < 0 ? fullPath : fullPath.Substring(i + PathSeparator.Length);
    }
    public static string GetParentName(string fullPath)
    {
      if (fullPath == null) return null;
      int i = fullPath.LastIndexOf(PathSeparator, StringComparison.Ordinal);
      return i < 0 ? string.Empty : fullPath.Substring(0, i);
    }
    public override string ToString() => FullPath;
  }

  [Serializable]
  public class Material : ModelComponent
  {
    public override ModelComponentType ComponentType => ModelComponentType.Material;
    /// <summary>
    /// This is internal in this stub, whereas RhinoCommon's Material exposes DiffuseColor as a
    /// public read/write property.
    /// </summary>
    internal Color DiffuseColor { get; set; } = Color.White;
    public Guid RenderMaterialInstanceId { get; set; }
    /// <summary>The document render material linked to this material (a new one derived from it outside a document).</summary>
    public RenderMaterial RenderMaterial
    {
      get
      {
        var rm = m_doc?.RenderMaterials.FindId(RenderMaterialInstanceId);
        return rm ?? RenderMaterial.FromMaterial(this);
      }
    }
    public override string ToString() => Name;
  }

  [Serializable]
  public class Linetype : ModelComponent
  {
    public override ModelComponentType ComponentType => ModelComponentType.LinePattern;
    public override string ToString() => Name;
  }


  public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2, Auto = 3 }
  public enum TextVerticalAlignment { Top = 0, MiddleOfTop = 1, BottomOfTop = 2, Middle = 3, MiddleOfBottom = 4, Bottom = 5, BottomOfBoundingBox = 6 }

  [Serializable]
  public class DimensionStyle : ModelComponent
  {
    public enum MaskType { BackgroundColor = 0, MaskColor = 1 }
    public override ModelComponentType ComponentType => ModelComponentType.DimStyle;
    /// <summary>As Rhino's: a style needs a name and a table index.</summary>
    public override bool IsValid => base.IsValid && !string.IsNullOrEmpty(Name) && Index >= 0;
    public Guid ParentId { get; set; }
    public double TextHeight { get; set; } = 1.0;
    public int LengthResolution { get; set; } = 2;
    public double LengthFactor { get; set; } = 1.0;
    public Font Font { get; set; } = new Font("Arial");
    /// <summary>Copies every setting except id, name, index and parent.</summary>
    public void CopyFrom(DimensionStyle source)
    {
      if (source == null) return;
      // Only these four settings exist in this stub, while RhinoCommon's dimension style carries
      // and copies many more, such as arrows, extension lines, tolerances and units.
      TextHeight = source.TextHeight; LengthResolution = source.LengthResolution; LengthFactor = source.LengthFactor; Font = source.Font;
    }
    public DimensionStyle Duplicate() { var d = (DimensionStyle)Copy(); d.m_doc = null; d.Index = -1; d.m_deleted = false; d.m_reference = false; return d; }
    public DimensionStyle Duplicate(string newName, Guid newId, Guid newParentId)
    {
      var d = Duplicate(); d.Name = newName; d.Id = newId; d.ParentId = newParentId; return d;
    }
    public override string ToString() => Name;
  }

  [Serializable]
  public class Font
  {
    readonly string m_family;
    public Font(string familyName) { m_family = familyName; }
    public override string ToString() => m_family;
  }

  public enum HatchPatternFillType { Solid = 0, Lines = 1, Gradient = 2 }

  [Serializable]
  public class HatchPattern : ModelComponent
  {
    public override ModelComponentType ComponentType => ModelComponentType.HatchPattern;
    public HatchPatternFillType FillType { get; internal set; } = HatchPatternFillType.Lines;
    public override string ToString() => Name;
    static HatchPattern Make(string name) => new HatchPattern { Name = name, FillType = name == "Solid" ? HatchPatternFillType.Solid : HatchPatternFillType.Lines };
    /// <summary>The system hatch patterns (new instances each time).</summary>
    public static class Defaults
    {
      public static HatchPattern Solid => Make("Solid");
      public static HatchPattern Hatch1 => Make("Hatch1");
      public static HatchPattern Hatch2 => Make("Hatch2");
      public static HatchPattern Hatch3 => Make("Hatch3");
      public static HatchPattern Dash => Make("Dash");
      public static HatchPattern Grid => Make("Grid");
      public static HatchPattern Grid60 => Make("Grid60");
      public static HatchPattern Plus => Make("Plus");
      public static HatchPattern Squares => Make("Squares");
    }
  }

  [Serializable]
  public class Group : ModelComponent
  {
    public override ModelComponentType ComponentType => ModelComponentType.Group;
  }

  public enum InstanceDefinitionUpdateType { Static = 0, Embedded = 1, LinkedAndEmbedded = 2, Linked = 3 }
  public enum InstanceDefinitionLayerStyle { None = 0, Active = 1, Reference = 2 }

  /// <summary>A block definition: its own objects (geometry relative to its base point), and an optional linked source file.</summary>
  [Serializable]
  public class InstanceDefinition : ModelComponent
  {
    internal List<RhinoObject> m_objects = new List<RhinoObject>();
    internal InstanceDefinitionLayerStyle m_layerStyle = InstanceDefinitionLayerStyle.None;
    public override ModelComponentType ComponentType => ModelComponentType.InstanceDefinition;
    public string Description { get; internal set; } = string.Empty;
    public string SourceArchive { get; internal set; } = string.Empty;
    public InstanceDefinitionUpdateType UpdateType { get; internal set; } = InstanceDefinitionUpdateType.Static;
    internal bool IsLinked => UpdateType == InstanceDefinitionUpdateType.Linked || UpdateType == InstanceDefinitionUpdateType.LinkedAndEmbedded;
    public InstanceDefinitionLayerStyle LayerStyle
    {
      get => m_layerStyle;
      set { m_layerStyle = value; if (IsLinked) m_doc?.InstanceDefinitions.ReadLinked(this); m_doc?.InstanceDefinitions.Raise(Tables.InstanceDefinitionTableEventType.Modified, this); }
    }
    public int ObjectCount => m_objects.Count;
    public RhinoObject Object(int index) => index >= 0 && index < m_objects.Count ? m_objects[index] : null;
    public RhinoObject[] GetObjects() => m_objects.ToArray();

    /// <summary>0: does not use the definition; 1: uses it directly; 2+: nesting depth at which it is used.</summary>
    public int UsesDefinition(int otherIdefIndex)
    {
      if (m_doc == null) return 0;
      return Depth(this, otherIdefIndex, 1, new HashSet<int>());
    }
    static int Depth(InstanceDefinition d, int other, int level, HashSet<int> seen)
    {
      if (!seen.Add(d.Index)) return 0;
      int best = 0;
      foreach (var o in d.m_objects.OfType<InstanceObject>())
      {
        var child = o.InstanceDefinition;
        if (child == null) continue;
        if (child.Index == other) return level;
        int r = Depth(child, other, level + 1, seen);
        if (r > 0 && (best == 0 || r < best)) best = r;
      }
      return best;
    }
    public override string ToString() => Name;
  }

  /// <summary>Physically based view of a render material (only the base colour is kept).</summary>
  public class PhysicallyBasedMaterial
  {
    public Rhino.Display.Color4f BaseColor { get; internal set; }
  }
}
