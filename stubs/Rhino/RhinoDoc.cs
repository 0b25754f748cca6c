// Stand-in for the host (RhinoCommon): Rhino.RhinoDoc — active and headless documents with their tables, units, undo records and the static table events
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino
{
  public enum UnitSystem
  {
    None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Miles = 10,
    CustomUnits = 11, Angstroms = 12, Nanometers = 13, Decimeters = 14, Dekameters = 15, Hectometers = 16, Megameters = 17, Gigameters = 18, Yards = 19,
    PrinterPoints = 20, PrinterPicas = 21, NauticalMiles = 22, AstronomicalUnits = 23, LightYears = 24, Parsecs = 25, Unset = 255
  }

  public class DocumentEventArgs : EventArgs
  {
    internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
    public RhinoDoc Document { get; }
  }

  public sealed class RhinoDoc : IDisposable
  {
    static uint s_serial;
    static RhinoDoc s_active;

    // ---- static: the active document and the table events ----
    /// <summary>The active document; the example host sets it (raising ActiveDocumentChanged).</summary>
    public static RhinoDoc ActiveDoc
    {
      get => s_active;
      set { if (ReferenceEquals(s_active, value)) return; s_active = value; ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value)); }
    }
    public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
    public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
    public static event EventHandler<MaterialTableEventArgs> MaterialTableEvent;
    public static event EventHandler<DimStyleTableEventArgs> DimensionStyleTableEvent;
    public static event EventHandler<InstanceDefinitionTableEventArgs> InstanceDefinitionTableEvent;
    internal static void RaiseLayerTableEvent(LayerTableEventArgs e) => LayerTableEvent?.Invoke(e.Document, e);
    internal static void RaiseMaterialTableEvent(MaterialTableEventArgs e) => MaterialTableEvent?.Invoke(e.Document, e);
    internal static void RaiseDimStyleTableEvent(DimStyleTableEventArgs e) => DimensionStyleTableEvent?.Invoke(e.Document, e);
    internal static void RaiseInstanceDefinitionTableEvent(InstanceDefinitionTableEventArgs e) => InstanceDefinitionTableEvent?.Invoke(e.Document, e);

    // ---- creating and opening ----
    internal RhinoDoc()
    {
      RuntimeSerialNumber = ++s_serial;
      Objects = new ObjectTable(this); Layers = new LayerTable(this); Materials = new MaterialTable(this);
      Linetypes = new LinetypeTable(this); DimStyles = new DimStyleTable(this); HatchPatterns = new HatchPatternTable(this);
      Groups = new GroupTable(this); InstanceDefinitions = new InstanceDefinitionTable(this); RenderMaterials = new RenderMaterialTable(this);
      Worksession = new Worksession(this);
    }

    /// <summary>A new, empty document: layer "Default", linetype "Continuous", dim style "Default", the default hatch patterns.</summary>
    internal static RhinoDoc CreateEmpty()
    {
      var doc = new RhinoDoc();
      doc.Layers.Adopt(new Layer { Name = "Default", Id = Guid.NewGuid() });
      doc.Linetypes.Adopt(new Linetype { Name = "Continuous", Id = Guid.NewGuid() });
      doc.DimStyles.Adopt(new DimensionStyle { Name = "Default", Id = Guid.NewGuid() });
      foreach (var h in new[] { HatchPattern.Defaults.Solid, HatchPattern.Defaults.Hatch1, HatchPattern.Defaults.Hatch2, HatchPattern.Defaults.Hatch3,
                                 HatchPattern.Defaults.Dash, HatchPattern.Defaults.Grid, HatchPattern.Defaults.Grid60, HatchPattern.Defaults.Plus, HatchPattern.Defaults.Squares })
      { h.Id = Guid.NewGuid(); doc.HatchPatterns.Adopt(h); }
      doc.DateLastEdited = DateTime.Now;
      return doc;
    }

    /// <summary>A document without a view. With a template (a model file in the stand-in's format) it starts as a copy of it (ids kept) but has no path; a missing template gives an empty document.</summary>
    public static RhinoDoc CreateHeadless(string file3dmTemplatePath)
    {
      if (!string.IsNullOrEmpty(file3dmTemplatePath) && File.Exists(file3dmTemplatePath))
      {
        var doc = ModelFile.TryRead(file3dmTemplatePath);
        if (doc != null) { doc.TemplateFileUsed = file3dmTemplatePath; doc.Path = null; doc.Name = null; return doc; }
      }
      var d = CreateEmpty();
      d.TemplateFileUsed = string.IsNullOrEmpty(file3dmTemplatePath) ? null : file3dmTemplatePath;
      return d;
    }

    /// <summary>Opens a model file (the stand-in's format) as a document with that path; null when it cannot be read. The example host sets it as ActiveDoc.</summary>
    public static RhinoDoc OpenHeadless(string path) => ModelFile.TryRead(path);

    // ---- properties ----
    public uint RuntimeSerialNumber { get; }
    public string Path { get; internal set; }
    public string Name { get; internal set; }
    public string TemplateFileUsed { get; internal set; }
    public DateTime DateLastEdited { get; internal set; }
    public Worksession Worksession { get; }
    public bool IsOpening { get; internal set; }
    public bool IsCommandRunning => false;
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    internal int FileVersion { get; set; }

    public ObjectTable Objects { get; }
    public LayerTable Layers { get; }
    public MaterialTable Materials { get; }
    public LinetypeTable Linetypes { get; }
    public DimStyleTable DimStyles { get; }
    public HatchPatternTable HatchPatterns { get; }
    public GroupTable Groups { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public RenderMaterialTable RenderMaterials { get; }

    // ---- units ----
    /// <summary>Metres per unit.</summary>
    internal static double Metres(UnitSystem u) => u switch
    {
      UnitSystem.Angstroms => 1e-10, UnitSystem.Nanometers => 1e-9, UnitSystem.Microns => 1e-6, UnitSystem.Millimeters => 1e-3,
      UnitSystem.Centimeters => 1e-2, UnitSystem.Decimeters => 1e-1, UnitSystem.Meters => 1, UnitSystem.Dekameters => 10, UnitSystem.Hectometers => 100,
      UnitSystem.Kilometers => 1e3, UnitSystem.Megameters => 1e6, UnitSystem.Gigameters => 1e9, UnitSystem.Microinches => 2.54e-8, UnitSystem.Mils => 2.54e-5,
      UnitSystem.Inches => 0.0254, UnitSystem.Feet => 0.3048, UnitSystem.Yards => 0.9144, UnitSystem.Miles => 1609.344,
      UnitSystem.PrinterPoints => 0.0254 / 72, UnitSystem.PrinterPicas => 0.0254 / 6, UnitSystem.NauticalMiles => 1852,
      UnitSystem.AstronomicalUnits => 1.495978707e11, UnitSystem.LightYears => 9.4607304725808e15, UnitSystem.Parsecs => 3.08567758149137e16,
      _ => 1
    };

    /// <summary>Changes the model units; with scale the objects (and block definitions) are scaled about the origin to keep their real size.</summary>
    public void AdjustModelUnitSystem(UnitSystem newUnitSystem, bool scale)
    {
      var old = ModelUnitSystem;
      ModelUnitSystem = newUnitSystem;
      if (!scale || old == newUnitSystem || old == UnitSystem.None || newUnitSystem == UnitSystem.None) return;
      double f = Metres(old) / Metres(newUnitSystem);
      var xf = Transform.Scale(Point3d.Origin, f);
      foreach (var o in Objects) o.Geometry.Transform(xf);
      foreach (var d in InstanceDefinitions) foreach (var o in d.m_objects) o.Geometry.Transform(xf);
    }

    // ---- undo ----
    uint m_undoSerial;
    readonly HashSet<uint> m_openUndo = new HashSet<uint>();
    public bool UndoRecordingEnabled { get; set; } = true;
    public uint BeginUndoRecord(string description) { if (!UndoRecordingEnabled) return 0; var s = ++m_undoSerial; m_openUndo.Add(s); return s; }
    public bool EndUndoRecord(uint undoRecordSerialNumber) => m_openUndo.Remove(undoRecordSerialNumber);

    // ---- files ----
    /// <summary>Reads a model file (the stand-in's format) into this document: its layers (by full path), materials, linetypes, dim styles, hatch patterns, block definitions and objects (ids kept unless already used).</summary>
    public bool Import(string filePath)
    {
      var src = ModelFile.TryRead(filePath);
      if (src == null) return false;
      new Merger(src, this).Run();
      DateLastEdited = DateTime.Now;
      return true;
    }

    /// <summary>Saves the document to path in the stand-in's model format and makes that its path.</summary>
    public bool SaveAs(string file3dmPath) => SaveAs(file3dmPath, 0);
    public bool SaveAs(string file3dmPath, int version)
    {
      if (!ModelFile.Write(this, file3dmPath, version, null, null)) return false;
      Path = file3dmPath; Name = System.IO.Path.GetFileName(file3dmPath);
      return true;
    }
    /// <summary>Writes the document (geometry transformed by the options' Xform) without changing its path.</summary>
    public bool Write3dmFile(string path, FileWriteOptions options)
      => ModelFile.Write(this, path, options?.FileVersion ?? 0, options?.Xform, null);
    /// <summary>The version of the file the document was read from; 0 when it was not read from a file.</summary>
    public int ReadFileVersion() => FileVersion;

    public void Dispose() { if (ReferenceEquals(s_active, this)) ActiveDoc = null; }
    public override string ToString() => Name ?? "Untitled";

    /// <summary>Copies one document's content into another, mapping indices.</summary>
    sealed class Merger
    {
      readonly RhinoDoc m_src, m_dst;
      readonly Dictionary<int, int> layers = new(), materials = new(), linetypes = new(), idefs = new(), groups = new();
      public Merger(RhinoDoc src, RhinoDoc dst) { m_src = src; m_dst = dst; }
      public void Run()
      {
        foreach (var rm in m_src.RenderMaterials.ToList()) if (m_dst.RenderMaterials.FindId(rm.Id) == null) m_dst.RenderMaterials.Add(rm);
        foreach (var m in m_src.Materials)
        {
          var existing = m_dst.Materials.FirstOrDefault(x => !x.IsDeleted && x.RenderMaterialInstanceId == m.RenderMaterialInstanceId && m.RenderMaterialInstanceId != Guid.Empty);
          materials[m.Index] = existing?.Index ?? m_dst.Materials.Add(m);
        }
        foreach (var lt in m_src.Linetypes) linetypes[lt.Index] = m_dst.Linetypes.FindName(lt.Name)?.Index ?? m_dst.Linetypes.Add(lt);
        foreach (var l in m_src.Layers.Where(l => !l.IsDeleted))
        {
          int i = m_dst.Layers.FindByFullPath(l.FullPath, -1);
          if (i < 0)
          {
            i = m_dst.Layers.AddPath(l.FullPath, l.Color);
            var n = m_dst.Layers[i];
            n.CopyAttributesFrom(l);
            n.LinetypeIndex = l.LinetypeIndex < 0 ? -1 : linetypes.TryGetValue(l.LinetypeIndex, out var lt) ? lt : -1;
            n.RenderMaterialIndex = l.RenderMaterialIndex < 0 ? -1 : materials.TryGetValue(l.RenderMaterialIndex, out var mi) ? mi : -1;
          }
          layers[l.Index] = i;
        }
        foreach (var d in m_src.DimStyles.Where(d => !d.IsDeleted)) if (m_dst.DimStyles.FindName(d.Name) == null) m_dst.DimStyles.Add(d, false);
        foreach (var h in m_src.HatchPatterns.Where(h => !h.IsDeleted)) if (m_dst.HatchPatterns.FindName(h.Name) == null) m_dst.HatchPatterns.Add(h);
        foreach (var g in m_src.Groups) groups[g.Index] = m_dst.Groups.Add(null);
        // definitions (nested ones refer to definitions by id, which are kept when free)
        foreach (var d in m_src.InstanceDefinitions.Where(d => !d.IsDeleted))
        {
          var existing = m_dst.InstanceDefinitions.Find(d.Name);
          if (existing != null) { idefs[d.Index] = existing.Index; continue; }
          int i = m_dst.InstanceDefinitions.Add(d.Name, d.Description, Point3d.Origin, d.m_objects.Select(o => o.Geometry), d.m_objects.Select(o => Map(o.Attributes)));
          var n = m_dst.InstanceDefinitions[i];
          if (m_dst.InstanceDefinitions.FindId(d.Id) == null) n.Id = d.Id;
          n.SourceArchive = d.SourceArchive; n.UpdateType = d.UpdateType; n.m_layerStyle = d.m_layerStyle;
          idefs[d.Index] = i;
        }
        foreach (var o in m_src.Objects) m_dst.Objects.AddObject(o.Geometry, Map(o.Attributes));
      }
      ObjectAttributes Map(ObjectAttributes a)
      {
        var n = a.Duplicate();
        n.LayerIndex = layers.TryGetValue(a.LayerIndex, out var l) ? l : m_dst.Layers.CurrentLayerIndex;
        n.MaterialIndex = a.MaterialIndex < 0 ? -1 : materials.TryGetValue(a.MaterialIndex, out var m) ? m : -1;
        n.LinetypeIndex = a.LinetypeIndex < 0 ? -1 : linetypes.TryGetValue(a.LinetypeIndex, out var lt) ? lt : -1;
        n.RemoveFromAllGroups();
        foreach (var g in a.Groups) if (groups.TryGetValue(g, out var gi)) n.AddToGroup(gi);
        return n;
      }
    }
  }
}

namespace Rhino.DocObjects
{
  public sealed class Worksession
  {
    readonly RhinoDoc m_doc;
    internal Worksession(RhinoDoc doc) { m_doc = doc; }
    /// <summary>The worksession (.rws) file: there is none in the stand-in.</summary>
    public string FileName => null;
  }
}
