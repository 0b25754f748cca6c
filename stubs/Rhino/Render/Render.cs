// Stand-in for the host (RhinoCommon): Rhino.Render — render materials, the document's render material table and the render content events; Rhino.Display.Color4f
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Render
{
  public enum RenderContentChangeReason { None = 0, Attach = 1, Detach = 2, Change = 3, Delete = 4 }

  public class RenderContentEventArgs : EventArgs
  {
    internal RenderContentEventArgs(RhinoDoc doc, RenderContent content, RenderContentChangeReason reason) { Document = doc; Content = content; Reason = reason; }
    public RhinoDoc Document { get; }
    public RenderContent Content { get; }
    public RenderContentChangeReason Reason { get; }
  }

  /// <summary>A render content (material) with a name, an id and, in the stand-in, one colour.</summary>
  [Serializable]
  public abstract class RenderContent
  {
    [NonSerialized] internal RhinoDoc m_doc;
    string m_name = string.Empty;
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public string Name
    {
      get => m_name;
      set
      {
        if (m_name == value) return;
        m_name = value ?? string.Empty;
        if (m_doc == null) return;
        foreach (var m in m_doc.Materials.Where(m => m.RenderMaterialInstanceId == Id)) m.Name = m_name;
        Raise(ContentRenamed, RenderContentChangeReason.Change);
      }
    }
    public Color Color { get; set; } = Color.White;

    public static event EventHandler<RenderContentEventArgs> ContentAdded;
    public static event EventHandler<RenderContentEventArgs> ContentDeleted;
    public static event EventHandler<RenderContentEventArgs> ContentChanged;
    public static event EventHandler<RenderContentEventArgs> ContentRenamed;
    internal void Raise(EventHandler<RenderContentEventArgs> h, RenderContentChangeReason reason) => h?.Invoke(this, new RenderContentEventArgs(m_doc, this, reason));
    internal void RaiseAdded() => Raise(ContentAdded, RenderContentChangeReason.Attach);

    /// <summary>A copy outside any document, with a new id.</summary>
    public RenderContent MakeCopy() { var c = (RenderContent)MemberwiseClone(); c.m_doc = null; c.Id = Guid.NewGuid(); return c; }

    /// <summary>Takes over the other content's settings (name and colour).</summary>
    public bool Replace(RenderContent newContent)
    {
      if (newContent == null) return false;
      Color = newContent.Color;
      if (m_doc != null) foreach (var m in m_doc.Materials.Where(m => m.RenderMaterialInstanceId == Id)) m.DiffuseColor = Color;
      Name = newContent.Name;
      Raise(ContentChanged, RenderContentChangeReason.Change);
      return true;
    }
    public override string ToString() => Name;
  }

  [Serializable]
  public class RenderMaterial : RenderContent
  {
    /// <summary>A render material derived from a material (name and diffuse colour).</summary>
    internal static RenderMaterial FromMaterial(Material m) => new RenderMaterial { Name = m.Name, Color = m.DiffuseColor };

    public PhysicallyBasedMaterial ConvertToPhysicallyBased(RenderTexture.TextureGeneration tg) => new PhysicallyBasedMaterial { BaseColor = new Rhino.Display.Color4f(Color) };
  }

  public abstract class RenderTexture : RenderContent
  {
    public enum TextureGeneration { Allow = 0, Disallow = 1, Skip = 2 }
  }

  /// <summary>The document's render materials; each one is linked to a material of the material table.</summary>
  public sealed class RenderMaterialTable : IEnumerable<RenderMaterial>
  {
    readonly List<RenderMaterial> m_items = new List<RenderMaterial>();
    internal RenderMaterialTable(RhinoDoc doc) { Document = doc; }
    public RhinoDoc Document { get; }
    public int Count => m_items.Count;
    public RenderMaterial this[int index] => index >= 0 && index < m_items.Count ? m_items[index] : null;
    internal RenderMaterial FindId(Guid id) => id == Guid.Empty ? null : m_items.FirstOrDefault(r => r.Id == id);
    public IEnumerator<RenderMaterial> GetEnumerator() => m_items.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>Attaches the material itself to the document (a material of the material table is added for it).</summary>
    public bool Add(RenderMaterial c) => Attach(c, true);
    internal bool Attach(RenderMaterial c, bool withMaterial)
    {
      if (c == null || c.m_doc != null) return false;
      if (FindId(c.Id) != null) c.Id = Guid.NewGuid();
      c.m_doc = Document;
      m_items.Add(c);
      if (withMaterial) Document.Materials.Add(new Material { Name = c.Name, DiffuseColor = c.Color, RenderMaterialInstanceId = c.Id }, false);
      c.RaiseAdded();
      return true;
    }
    internal void Adopt(RenderMaterial c) { c.m_doc = Document; m_items.Add(c); }
  }
}

namespace Rhino.Render.Fields
{
  // src only names the namespace (using); the stand-in keeps no render content fields
  internal static class NamespaceMarker { }
}

namespace Rhino.Display
{
  [Serializable]
  public struct Color4f
  {
    internal Color4f(Color color) { R = color.R / 255f; G = color.G / 255f; B = color.B / 255f; A = color.A / 255f; }
    public float R { get; }
    public float G { get; }
    public float B { get; }
    public float A { get; }
    public Color AsSystemColor() => Color.FromArgb(To255(A), To255(R), To255(G), To255(B));
    static int To255(float f) => Math.Max(0, Math.Min(255, (int)Math.Round(f * 255)));
  }
}
