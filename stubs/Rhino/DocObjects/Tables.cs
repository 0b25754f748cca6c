// Stand-in for the host (RhinoCommon): Rhino.DocObjects.Tables — a document's tables, raising RhinoDoc's table events when they change
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.Geometry;
using Rhino.Render;
using Color = System.Drawing.Color;

namespace Rhino.DocObjects.Tables
{
  public enum LayerTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
  public enum MaterialTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
  public enum DimStyleTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }
  public enum InstanceDefinitionTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4 }

  public class LayerTableEventArgs : EventArgs
  {
    readonly int m_index;
    internal LayerTableEventArgs(RhinoDoc doc, LayerTableEventType t, int index) { Document = doc; EventType = t; m_index = index; }
    public RhinoDoc Document { get; }
    public LayerTableEventType EventType { get; }
    public Layer NewState => Document.Layers.FindIndex(m_index);
  }
  public class MaterialTableEventArgs : EventArgs
  {
    internal MaterialTableEventArgs(RhinoDoc doc, MaterialTableEventType t, int index) { Document = doc; EventType = t; Index = index; }
    public RhinoDoc Document { get; }
    public MaterialTableEventType EventType { get; }
    public int Index { get; }
  }
  public class DimStyleTableEventArgs : EventArgs
  {
    readonly int m_index;
    internal DimStyleTableEventArgs(RhinoDoc doc, DimStyleTableEventType t, int index) { Document = doc; EventType = t; m_index = index; }
    public RhinoDoc Document { get; }
    public DimStyleTableEventType EventType { get; }
    public DimensionStyle NewState => Document.DimStyles.FindIndex(m_index);
  }
  public class InstanceDefinitionTableEventArgs : EventArgs
  {
    internal InstanceDefinitionTableEventArgs(RhinoDoc doc, InstanceDefinitionTableEventType t, int index) { Document = doc; EventType = t; InstanceDefinitionIndex = index; }
    public RhinoDoc Document { get; }
    public InstanceDefinitionTableEventType EventType { get; }
    public int InstanceDefinitionIndex { get; }
    public InstanceDefinition NewState => Document.InstanceDefinitions[InstanceDefinitionIndex];
  }

  /// <summary>Shared part of the component tables: the document's own components (live), by index.</summary>
  public abstract class RhinoDocCommonTable<T> : IEnumerable<T> where T : ModelComponent
  {
    internal readonly List<T> m_items = new List<T>();
    internal RhinoDocCommonTable(RhinoDoc doc) { Document = doc; }
    internal RhinoDoc Document { get; }
    public int Count => m_items.Count;
    public T this[int index] => index >= 0 && index < m_items.Count ? m_items[index] : null;
    public virtual T FindIndex(int index) => this[index];
    public T FindId(Guid id) => id == Guid.Empty ? null : m_items.FirstOrDefault(c => c.Id == id && !c.IsDeleted);
    /// <summary>Names compare case-insensitively, as Rhino's do.</summary>
    public T FindName(string name) => m_items.FirstOrDefault(c => !c.IsDeleted && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    public IEnumerator<T> GetEnumerator() => m_items.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>Puts a copy of the component into the table with the next index (and a new id when it has none or a used one).</summary>
    internal T Insert(T component)
    {
      var c = (T)component.Copy();
      c.m_doc = Document; c.m_deleted = false; c.Index = m_items.Count;
      if (c.Id == Guid.Empty || m_items.Any(x => x.Id == c.Id)) c.Id = Guid.NewGuid();
      m_items.Add(c);
      return c;
    }
    /// <summary>Adopts a component as it is (a new document's defaults, a model file's components).</summary>
    internal void Adopt(T c) { c.m_doc = Document; c.Index = m_items.Count; m_items.Add(c); }
    internal string UnusedName(string root)
    {
      root = string.IsNullOrEmpty(root) ? "Unnamed" : root;
      if (FindName(root) == null) return root;
      for (int i = 1; ; i++) { var n = $"{root} {i:D2}"; if (FindName(n) == null) return n; }
    }
  }

  public sealed class LayerTable : RhinoDocCommonTable<Layer>
  {
    internal int m_current;
    internal LayerTable(RhinoDoc doc) : base(doc) { }
    void Raise(LayerTableEventType t, int index) => RhinoDoc.RaiseLayerTableEvent(new LayerTableEventArgs(Document, t, index));
    internal void RaiseModified(Layer l) { if (l.m_doc == Document && l.Index >= 0) Raise(LayerTableEventType.Modified, l.Index); }

    /// <summary>New objects go to the current layer.</summary>
    public int CurrentLayerIndex => m_current < m_items.Count && !m_items[m_current].IsDeleted ? m_current : m_items.FindIndex(l => !l.IsDeleted);

    /// <summary>Adds a copy of the layer; -1 when the name holds "::", the parent is missing, or a sibling has that name.</summary>
    public int Add(Layer layer)
    {
      if (layer == null) return -1;
      var name = string.IsNullOrEmpty(layer.Name) ? UnusedName("Layer") : layer.Name;
      if (name.Contains(Layer.PathSeparator)) return -1;
      if (layer.ParentLayerId != Guid.Empty && FindId(layer.ParentLayerId) == null) return -1;
      if (m_items.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase))) return -1;
      var c = Insert(layer); c.Name = name;
      Raise(LayerTableEventType.Added, c.Index);
      return c.Index;
    }
    public int Add(string layerName, Color layerColor) => Add(new Layer { Name = layerName, Color = layerColor });

    /// <summary>The layer with that full path, added with its missing parents when there is none; -1 on a bad path.</summary>
    internal int AddPath(string layerPath, Color layerColor)
    {
      int i = FindByFullPath(layerPath, -1);
      if (i >= 0) return i;
      var parent = Layer.GetParentName(layerPath);
      var parentId = Guid.Empty;
      if (!string.IsNullOrEmpty(parent)) { int p = AddPath(parent, layerColor); if (p < 0) return -1; parentId = this[p].Id; }
      return Add(new Layer { Name = Layer.GetLeafName(layerPath), Color = layerColor, ParentLayerId = parentId });
    }

    /// <summary>Index of the layer with that full path ("Parent::Child", case-insensitive).</summary>
    public int FindByFullPath(string layerPath, int notFoundReturnValue)
    {
      if (string.IsNullOrEmpty(layerPath)) return notFoundReturnValue;
      var l = m_items.FirstOrDefault(x => !x.IsDeleted && string.Equals(x.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
      return l?.Index ?? notFoundReturnValue;
    }

    /// <summary>Copies the settings (name and parent included) onto the layer at that index; its id and index stay.</summary>
    public bool Modify(Layer newSettings, int layerIndex, bool quiet)
    {
      var l = this[layerIndex];
      if (l == null || l.IsDeleted || newSettings == null) return false;
      if (!string.IsNullOrEmpty(newSettings.Name) && !newSettings.Name.Contains(Layer.PathSeparator)) l.Name = newSettings.Name;
      if (newSettings.ParentLayerId != l.Id && (newSettings.ParentLayerId == Guid.Empty || FindId(newSettings.ParentLayerId) != null)) l.ParentLayerId = newSettings.ParentLayerId;
      l.CopyAttributesFrom(newSettings);
      Raise(LayerTableEventType.Modified, layerIndex);
      return true;
    }
  }

  public sealed class MaterialTable : RhinoDocCommonTable<Material>
  {
    internal MaterialTable(RhinoDoc doc) : base(doc) { }
    internal void Raise(MaterialTableEventType t, Material m) { if (m?.m_doc == Document) RhinoDoc.RaiseMaterialTableEvent(new MaterialTableEventArgs(Document, t, m.Index)); }

    /// <summary>Adds a copy of the material, linked to a document render material (one is added along when it has none).</summary>
    public int Add(Material material) => Add(material, true);
    internal int Add(Material material, bool withRenderMaterial)
    {
      if (material == null) return -1;
      var c = Insert(material);
      if (string.IsNullOrEmpty(c.Name)) c.Name = UnusedName("Material");
      if (withRenderMaterial && Document.RenderMaterials.FindId(c.RenderMaterialInstanceId) == null)
      {
        var rm = RenderMaterial.FromMaterial(c);
        c.RenderMaterialInstanceId = rm.Id;
        Document.RenderMaterials.Attach(rm, false);
      }
      Raise(MaterialTableEventType.Added, c);
      return c.Index;
    }

    /// <summary>Index of the material linked to that render material, attaching the render material to the document first when needed.</summary>
    internal int IndexForRenderMaterial(RenderMaterial rm)
    {
      if (Document.RenderMaterials.FindId(rm.Id) == null) Document.RenderMaterials.Add(rm);
      return m_items.FirstOrDefault(m => !m.IsDeleted && m.RenderMaterialInstanceId == rm.Id)?.Index ?? -1;
    }
    /// <summary>The material that applies to an object with those attributes.</summary>
    internal Material ResolveIndex(ObjectAttributes a)
    {
      int i = a.MaterialSource == ObjectMaterialSource.MaterialFromObject ? a.MaterialIndex : Document.Layers.FindIndex(a.LayerIndex)?.RenderMaterialIndex ?? -1;
      return this[i];
    }
  }

  public sealed class LinetypeTable : RhinoDocCommonTable<Linetype>
  {
    internal LinetypeTable(RhinoDoc doc) : base(doc) { }
    /// <summary>Index -1 (by layer / default) is "Continuous".</summary>
    public override Linetype FindIndex(int index) => index < 0 ? FindName("Continuous") ?? this[0] : this[index];
    internal int Add(Linetype linetype) => linetype == null || FindName(linetype.Name) != null ? -1 : Insert(linetype).Index;
  }

  public sealed class DimStyleTable : RhinoDocCommonTable<DimensionStyle>
  {
    internal int m_current;
    internal DimStyleTable(RhinoDoc doc) : base(doc) { }
    void Raise(DimStyleTableEventType t, int index) => RhinoDoc.RaiseDimStyleTableEvent(new DimStyleTableEventArgs(Document, t, index));

    internal int CurrentIndex => m_current < m_items.Count && !m_items[m_current].IsDeleted ? m_current : m_items.FindIndex(d => !d.IsDeleted);
    public DimensionStyle Current => this[CurrentIndex];

    /// <summary>Adds a copy of the style; -1 when the name is in use.</summary>
    public int Add(DimensionStyle dimstyle, bool reference)
    {
      if (dimstyle == null) return -1;
      var name = string.IsNullOrEmpty(dimstyle.Name) ? UnusedName("Dimension Style") : dimstyle.Name;
      if (FindName(name) != null) return -1;
      var c = Insert(dimstyle); c.Name = name; c.m_reference = reference;
      Raise(DimStyleTableEventType.Added, c.Index);
      return c.Index;
    }

    /// <summary>Copies the settings (name and parent included, not id or index) onto the style with that id.</summary>
    public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
    {
      var d = FindId(dimstyleId);
      if (d == null || newSettings == null) return false;
      if (!string.IsNullOrEmpty(newSettings.Name) && !string.Equals(d.Name, newSettings.Name, StringComparison.OrdinalIgnoreCase) && FindName(newSettings.Name) != null) return false;
      if (!string.IsNullOrEmpty(newSettings.Name)) d.Name = newSettings.Name;
      d.CopyFrom(newSettings); d.ParentId = newSettings.ParentId;
      Raise(DimStyleTableEventType.Modified, d.Index);
      return true;
    }
    public string GetUnusedStyleName(string rootName) => UnusedName(rootName);
  }

  public sealed class HatchPatternTable : RhinoDocCommonTable<HatchPattern>
  {
    internal HatchPatternTable(RhinoDoc doc) : base(doc) { }
    /// <summary>Adds a copy of the pattern; -1 when it has no name or the name is in use.</summary>
    public int Add(HatchPattern pattern) => pattern == null || string.IsNullOrEmpty(pattern.Name) || FindName(pattern.Name) != null ? -1 : Insert(pattern).Index;
  }

  public sealed class GroupTable : RhinoDocCommonTable<Group>
  {
    internal GroupTable(RhinoDoc doc) : base(doc) { }
    /// <summary>Adds a group and puts those objects into it.</summary>
    public int Add(IEnumerable<Guid> objectIds)
    {
      var g = Insert(new Group { Name = UnusedName("Group") });
      foreach (var id in objectIds ?? Enumerable.Empty<Guid>()) Document.Objects.FindId(id)?.Attributes.AddToGroup(g.Index);
      return g.Index;
    }
  }

  public sealed class InstanceDefinitionTable : RhinoDocCommonTable<InstanceDefinition>
  {
    internal InstanceDefinitionTable(RhinoDoc doc) : base(doc) { }
    internal void Raise(InstanceDefinitionTableEventType t, InstanceDefinition d)
    { if (d?.m_doc == Document && d.Index >= 0) RhinoDoc.RaiseInstanceDefinitionTableEvent(new InstanceDefinitionTableEventArgs(Document, t, d.Index)); }

    public InstanceDefinition Find(string instanceDefinitionName) => FindName(instanceDefinitionName);
    public string GetUnusedInstanceDefinitionName(string root) => UnusedName(root);

    /// <summary>Adds a definition holding copies of the geometry, moved so that basePoint is its origin; -1 when the name is in use.</summary>
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrEmpty(name) || FindName(name) != null || geometry == null) return -1;
      var d = Insert(new InstanceDefinition { Name = name, Description = description ?? string.Empty });
      d.m_objects = MakeObjects(basePoint, geometry, attributes);
      Raise(InstanceDefinitionTableEventType.Added, d);
      return d.Index;
    }
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry) => Add(name, description, basePoint, geometry, null);

    List<RhinoObject> MakeObjects(Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      var geos = geometry.ToList();
      var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
      var move = Transform.Translation(Point3d.Origin - basePoint);
      var list = new List<RhinoObject>();
      for (int i = 0; i < geos.Count; i++)
      {
        if (geos[i] == null) continue;
        var g = geos[i].Duplicate();
        g.Transform(move);
        var a = i < atts.Count && atts[i] != null ? atts[i].Duplicate() : new ObjectAttributes { LayerIndex = Document.Layers.CurrentLayerIndex };
        list.Add(Document.Objects.MakeObject(g, a, true));
      }
      return list;
    }

    /// <summary>Replaces the definition's objects with copies of that geometry.</summary>
    public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted || newGeometry == null) return false;
      d.m_objects = MakeObjects(Point3d.Origin, newGeometry, newAttributes);
      Raise(InstanceDefinitionTableEventType.Modified, d);
      return true;
    }

    /// <summary>Links the definition to a model file; a linked definition's objects are read from it.</summary>
    public bool ModifySourceArchive(int idefIndex, string sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
      => ModifySourceArchive(idefIndex, FileIO.FileReference.CreateFromFullPath(sourceArchive), updateType, quiet);
    public bool ModifySourceArchive(int idefIndex, FileIO.FileReference sourceArchive, InstanceDefinitionUpdateType updateType, bool quiet)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted || string.IsNullOrEmpty(sourceArchive?.FullPath)) return false;
      var (oldArchive, oldType) = (d.SourceArchive, d.UpdateType);
      d.SourceArchive = sourceArchive.FullPath;
      d.UpdateType = updateType;
      if (d.IsLinked && !ReadLinked(d)) { d.SourceArchive = oldArchive; d.UpdateType = oldType; return false; }
      Raise(InstanceDefinitionTableEventType.Modified, d);
      return true;
    }

    /// <summary>Re-reads a linked definition's objects from the file.</summary>
    public bool UpdateLinkedInstanceDefinition(int idefIndex, string filename, bool updateNestedLinks, bool quiet)
    {
      var d = this[idefIndex];
      if (d == null || d.IsDeleted || string.IsNullOrEmpty(filename)) return false;
      var (oldArchive, oldType) = (d.SourceArchive, d.UpdateType);
      d.SourceArchive = filename;
      if (!d.IsLinked) d.UpdateType = InstanceDefinitionUpdateType.Linked;
      if (!ReadLinked(d)) { d.SourceArchive = oldArchive; d.UpdateType = oldType; return false; }
      Raise(InstanceDefinitionTableEventType.Modified, d);
      return true;
    }

    /// <summary>Makes a linked definition a static one, keeping its objects.</summary>
    public bool DestroySourceArchive(InstanceDefinition definition, bool quiet)
    {
      var d = definition == null ? null : this[definition.Index];
      if (d == null || d.IsDeleted) return false;
      d.SourceArchive = string.Empty; d.UpdateType = InstanceDefinitionUpdateType.Static;
      Raise(InstanceDefinitionTableEventType.Modified, d);
      return true;
    }

    /// <summary>Reads the linked file's model objects into the definition; their layers come along by full path
    /// (under a reference layer named after the file when the layer style is Reference), the file's own block definitions
    /// as nested reference definitions named "file.3dm : name", which its instances then use.</summary>
    internal bool ReadLinked(InstanceDefinition d)
    {
      var src = FileIO.ModelFile.TryRead(d.SourceArchive);
      if (src == null) return false;
      string file = System.IO.Path.GetFileName(d.SourceArchive), prefix = null;
      if (d.LayerStyle == InstanceDefinitionLayerStyle.Reference)
      {
        var root = Document.Layers[Document.Layers.AddPath(file, Color.Black)];
        root.m_reference = true; prefix = root.FullPath + Layer.PathSeparator;
      }
      var known = new HashSet<InstanceDefinition>(m_items);
      var nested = src.InstanceDefinitions.Where(n => !n.IsDeleted)
        .Select(n => (n, FindName(file + " : " + n.Name) ?? Insert(new InstanceDefinition { Name = file + " : " + n.Name, Description = n.Description }))).ToList();
      var ids = nested.ToDictionary(x => x.n.Id, x => x.Item2.Id);
      RhinoObject Copy(RhinoObject o)
      {
        var a = o.Attributes.Duplicate();
        var srcLayer = src.Layers.FindIndex(a.LayerIndex);
        if (srcLayer != null)
        {
          a.LayerIndex = Document.Layers.AddPath(prefix + srcLayer.FullPath, srcLayer.Color);
          if (prefix != null && a.LayerIndex >= 0) Document.Layers[a.LayerIndex].m_reference = true;
        }
        var g = o.Geometry is InstanceReferenceGeometry r && ids.TryGetValue(r.ParentIdefId, out var id) ? new InstanceReferenceGeometry(id, r.Xform) : o.Geometry.Duplicate();
        return Document.Objects.MakeObject(g, a, true);
      }
      foreach (var (n, m) in nested) { m.m_reference = true; m.m_objects = n.m_objects.Select(Copy).ToList(); }
      foreach (var (n, m) in nested) Raise(known.Contains(m) ? InstanceDefinitionTableEventType.Modified : InstanceDefinitionTableEventType.Added, m);
      d.m_objects = src.Objects.Select(Copy).ToList();
      return true;
    }
  }

  /// <summary>A document's model objects.</summary>
  public sealed class ObjectTable : IEnumerable<RhinoObject>
  {
    readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    internal ObjectTable(RhinoDoc doc) { Document = doc; }
    internal RhinoDoc Document { get; }
    internal IEnumerable<RhinoObject> All() => m_objects.Where(o => !o.m_deleted);
    internal bool Contains(RhinoObject o) => m_objects.Contains(o);

    /// <summary>Every object, hidden and locked ones included (a snapshot, so the table may change while enumerating).</summary>
    public IEnumerator<RhinoObject> GetEnumerator() => All().ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>A document object of the geometry and attributes, its layer, dim style and render material resolved in this document.</summary>
    internal RhinoObject MakeObject(GeometryBase g, ObjectAttributes a, bool idefObject)
    {
      Resolve(a);
      if (idefObject) { a.ObjectId = Guid.NewGuid(); a.m_hidden = a.m_locked = false; }
      if (g is AnnotationBase ann) ann.ParentDimensionStyle = Document.DimStyles.FindId(ann.DimensionStyleId) ?? Document.DimStyles.Current;
      var o = RhinoObject.Create(g, a);
      o.m_doc = Document; o.m_idefObject = idefObject;
      return o;
    }
    /// <summary>Puts the attributes' layer (the current one when theirs is missing) and render material into effect in this document.</summary>
    internal void Resolve(ObjectAttributes a)
    {
      if (Document.Layers.FindIndex(a.LayerIndex) is not { IsDeleted: false }) a.LayerIndex = Math.Max(0, Document.Layers.CurrentLayerIndex);
      if (a.m_renderMaterial != null) { a.MaterialIndex = Document.Materials.IndexForRenderMaterial(a.m_renderMaterial); a.MaterialSource = ObjectMaterialSource.MaterialFromObject; }
    }
    /// <summary>Adds copies of the geometry and attributes; the attributes' ObjectId is kept when it is free.</summary>
    internal Guid AddObject(GeometryBase geometry, ObjectAttributes attributes, bool copy = true)
    {
      if (geometry == null) return Guid.Empty;
      var a = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = Document.Layers.CurrentLayerIndex };
      if (a.ObjectId == Guid.Empty || m_objects.Any(o => o.Id == a.ObjectId) || FindId(a.ObjectId) != null) a.ObjectId = Guid.NewGuid();
      var o = MakeObject(copy ? geometry.Duplicate() : geometry, a, false);
      m_objects.Add(o);
      return o.Id;
    }
    /// <summary>Adopts an object as read from a model file.</summary>
    internal void Adopt(RhinoObject o) { o.m_doc = Document; m_objects.Add(o); }

    public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => AddObject(geometry, attributes);
    public Guid AddText(TextEntity text, ObjectAttributes attributes) => AddObject(text, attributes);
    /// <summary>Adds a block instance of the definition at that index.</summary>
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      var d = Document.InstanceDefinitions[instanceDefinitionIndex];
      if (d == null || d.IsDeleted) return Guid.Empty;
      return AddObject(new InstanceReferenceGeometry(d.Id, instanceXform), attributes, false);
    }

    /// <summary>The model object, or block definition object, with that id.</summary>
    public RhinoObject FindId(Guid id) => id == Guid.Empty ? null
      : m_objects.FirstOrDefault(o => !o.m_deleted && o.Id == id)
        ?? Document.InstanceDefinitions.m_items.Where(d => !d.IsDeleted).SelectMany(d => d.m_objects).FirstOrDefault(o => o.Id == id);
    public RhinoObject Find(Guid id) => FindId(id);

    /// <summary>Objects with a user string whose key and value match the patterns (? and * wildcards).</summary>
    public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive, bool searchGeometry, bool searchAttributes, ObjectEnumeratorSettings filter)
    {
      bool Match(System.Collections.Specialized.NameValueCollection c) => c != null && c.AllKeys.Any(k => Like(k, key, caseSensitive) && Like(c[k] ?? "", value, caseSensitive));
      return GetObjectList(filter ?? new ObjectEnumeratorSettings())
        .Where(o => (searchAttributes && Match(o.Attributes.GetUserStrings())) || (searchGeometry && Match(o.Geometry?.GetUserStrings())))
        .ToArray();
    }
    static bool Like(string text, string pattern, bool caseSensitive)
    {
      if (pattern == null) return true;
      var rx = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
      return Regex.IsMatch(text ?? "", rx, caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
    }

    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) => m_objects.Where(settings.Accepts).ToList();
    public IEnumerable<T> GetObjectsByType<T>(ObjectEnumeratorSettings settings) where T : RhinoObject => GetObjectList(settings).OfType<T>();
    internal IEnumerable<RhinoObject> GetSelectedObjects() => All().Where(o => o.m_selected).ToList();

    // deleting
    /// <summary>Deletes the object (not when it is locked).</summary>
    public bool Delete(RhinoObject obj)
    {
      if (obj == null || obj.m_deleted || obj.m_idefObject || obj.m_doc != Document || obj.IsLocked) return false;
      obj.m_deleted = true; obj.m_selected = false;
      return true;
    }
    public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds?.Count(id => Delete(FindId(id))) ?? 0;
    /// <summary>Removes the object for good.</summary>
    public bool Purge(RhinoObject rhinoObject) => rhinoObject != null && m_objects.Remove(rhinoObject);

    // selection
    public int Select(IEnumerable<Guid> objectIds) => objectIds?.Count(id => FindId(id)?.Select(true) > 0) ?? 0;
    public int UnselectAll() { int n = 0; foreach (var o in All().Where(o => o.m_selected)) { o.m_selected = false; n++; } return n; }

    // hidden / locked
    internal bool Hide(RhinoObject o) { if (o == null || o.m_deleted || o.IsHidden) return false; o.Attributes.m_hidden = true; o.m_selected = false; return true; }
    public bool Hide(Guid objectId, bool ignoreLayerMode) => Hide(FindId(objectId));
    public bool Show(RhinoObject obj, bool ignoreLayerMode) { if (obj == null || obj.m_deleted || !obj.IsHidden) return false; obj.Attributes.m_hidden = false; return true; }
    public bool Show(Guid objectId, bool ignoreLayerMode) => Show(FindId(objectId), ignoreLayerMode);
    public bool Unlock(RhinoObject obj, bool ignoreLayerMode) { if (obj == null || obj.m_deleted || !obj.IsLocked) return false; obj.Attributes.m_locked = false; return true; }
    public bool Unlock(Guid objectId, bool ignoreLayerMode) => Unlock(FindId(objectId), ignoreLayerMode);

    /// <summary>Transforms the object: with deleteOriginal the transformed object replaces it (same id), otherwise a transformed copy is added.</summary>
    public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
    {
      var o = FindId(objectId);
      if (o == null) return Guid.Empty;
      var g = o.Geometry.Duplicate();
      if (!g.Transform(xform)) return Guid.Empty;
      var a = o.Attributes.Duplicate();
      if (!deleteOriginal) { a.ObjectId = Guid.Empty; return AddObject(g, a, false); }
      var n = MakeObject(g, a, false);
      n.m_selected = o.m_selected;
      m_objects[m_objects.IndexOf(o)] = n;
      return objectId;
    }
  }
}
