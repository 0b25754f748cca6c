// Stand-in for the host (RhinoCommon): Rhino.FileIO — write options, file references, and the stand-in's own model file format (a BinaryFormatter snapshot of a document)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Regex = System.Text.RegularExpressions.Regex;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.FileIO
{
  public class FileWriteOptions
  {
    /// <summary>0: the current version (7).</summary>
    public int FileVersion { get; set; }
    /// <summary>Applied to the geometry that is written.</summary>
    public Transform Xform { get; set; } = Transform.Identity;
    public bool IncludePreviewImage { get; set; }
  }

  public class FileReference
  {
    FileReference(string fullPath) { FullPath = fullPath; }
    public static FileReference CreateFromFullPath(string fullPath) => new FileReference(fullPath);
    public string FullPath { get; }
  }

  /// <summary>The stand-in's model file: a [Serializable] snapshot of a document's tables and objects (ids, indices, geometry and attributes kept), written with BinaryFormatter.</summary>
  internal static class ModelFile
  {
    const string Magic = "selreTo stand-in model";
    internal const int CurrentVersion = 7;

    [Serializable]
    sealed class Snapshot
    {
      public string Magic;
      public int Version;
      public UnitSystem ModelUnits, PageUnits;
      public double Tolerance;
      public int CurrentLayer, CurrentDimStyle;
      public List<Layer> Layers;
      public List<Material> Materials;
      public List<RenderMaterial> RenderMaterials;
      public List<Linetype> Linetypes;
      public List<DimensionStyle> DimStyles;
      public List<HatchPattern> HatchPatterns;
      public List<Group> Groups;
      public List<InstanceDefinition> InstanceDefinitions;
      public List<RhinoObject> Objects;
    }

    /// <summary>Writes the document (or only those objects of it) with the geometry transformed by xform; false on a bad version or an IO error.</summary>
    internal static bool Write(RhinoDoc doc, string path, int version, Transform? xform, IEnumerable<RhinoObject> objects)
    {
      if (doc == null || string.IsNullOrEmpty(path)) return false;
      if (version == 0) version = CurrentVersion;
      if (version < 2 || version > 8) return false;
      RhinoObject Prepare(RhinoObject o)
      {
        if (xform == null) return o;
        var g = o.Geometry.Duplicate();
        g.Transform(xform.Value);
        var r = RhinoObject.Create(g, o.Attributes);
        r.m_idefObject = o.m_idefObject;
        return r;
      }
      var snap = new Snapshot
      {
        Magic = Magic, Version = version,
        ModelUnits = doc.ModelUnitSystem, PageUnits = doc.PageUnitSystem, Tolerance = doc.ModelAbsoluteTolerance,
        CurrentLayer = doc.Layers.CurrentLayerIndex, CurrentDimStyle = doc.DimStyles.CurrentIndex,
        Layers = doc.Layers.m_items.ToList(), Materials = doc.Materials.m_items.ToList(), RenderMaterials = doc.RenderMaterials.ToList(),
        Linetypes = doc.Linetypes.m_items.ToList(), DimStyles = doc.DimStyles.m_items.ToList(), HatchPatterns = doc.HatchPatterns.m_items.ToList(),
        Groups = doc.Groups.m_items.ToList(), InstanceDefinitions = doc.InstanceDefinitions.m_items.ToList(),
        Objects = (objects ?? doc.Objects).Where(o => !o.m_deleted).Select(Prepare).ToList(),
      };
      try
      {
        var dir = Path.GetDirectoryName(Path.GetFullPath(path));
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        using (var fs = File.Create(path)) new BinaryFormatter().Serialize(fs, snap);
        return true;
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Runtime.Serialization.SerializationException)
      {
        return false;
      }
    }

    /// <summary>Binds the stand-in's types to this assembly whatever assembly wrote the file (stubs built under another name).</summary>
    sealed class StandInBinder : SerializationBinder
    {
      static bool IsFramework(string asm) => asm.StartsWith("mscorlib") || asm.StartsWith("System");
      public override Type BindToType(string assemblyName, string typeName)
      {
        var self = typeof(ModelFile).Assembly;
        typeName = Regex.Replace(typeName, @", ([^\],\[]+), Version=[^\]]*", m => IsFramework(m.Groups[1].Value) ? m.Value : ", " + self.FullName);
        return IsFramework(assemblyName) ? Type.GetType(typeName + ", " + assemblyName) : self.GetType(typeName);
      }
    }

    /// <summary>Reads a model file into a new document with that path; null when it is missing or not a stand-in model.</summary>
    internal static RhinoDoc TryRead(string path)
    {
      if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
      Snapshot s;
      try { using (var fs = File.OpenRead(path)) s = new BinaryFormatter { Binder = new StandInBinder() }.Deserialize(fs) as Snapshot; }
      catch (Exception) { return null; }
      if (s == null || s.Magic != Magic) return null;

      var doc = new RhinoDoc { IsOpening = true };
      foreach (var x in s.Layers) doc.Layers.Adopt(x);
      foreach (var x in s.Materials) doc.Materials.Adopt(x);
      foreach (var x in s.RenderMaterials) doc.RenderMaterials.Adopt(x);
      foreach (var x in s.Linetypes) doc.Linetypes.Adopt(x);
      foreach (var x in s.DimStyles) doc.DimStyles.Adopt(x);
      foreach (var x in s.HatchPatterns) doc.HatchPatterns.Adopt(x);
      foreach (var x in s.Groups) doc.Groups.Adopt(x);
      foreach (var x in s.InstanceDefinitions) { doc.InstanceDefinitions.Adopt(x); foreach (var o in x.m_objects) o.m_doc = doc; }
      foreach (var o in s.Objects) doc.Objects.Adopt(o);
      doc.Layers.m_current = Math.Max(0, s.CurrentLayer);
      doc.DimStyles.m_current = Math.Max(0, s.CurrentDimStyle);
      doc.ModelUnitSystem = s.ModelUnits; doc.PageUnitSystem = s.PageUnits; doc.ModelAbsoluteTolerance = s.Tolerance;
      doc.FileVersion = s.Version;
      doc.Path = Path.GetFullPath(path); doc.Name = Path.GetFileName(path);
      doc.DateLastEdited = File.GetLastWriteTime(path);
      doc.IsOpening = false;
      return doc;
    }
  }
}
