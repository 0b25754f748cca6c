/*
 * Holds a snapshot of a Rhino document's tables (layers, materials, render materials, linetypes,
 * dimension styles, instance definitions and hatch patterns) as a Grasshopper goo value. Each
 * table is a ModelComponentMap that pairs a document component, keyed by its Id, with a wrapper
 * object and a stored index, where -1 marks components that are references. CopyFromReference
 * fills the tables from a document and can also cache every object's geometry.
 * UpdateAfterAddingWorksession then adds only components not yet mapped, and the On...Event
 * handlers keep the maps in step with table change events. Render materials are copied into the
 * stored document on demand and tracked in RenderMaterials and RenderMaterialMap, which
 * SyncRenderMaterial and GetRenderMaterial consult.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.DocObjects;
using Rhino;
using Rhino.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Types.Blocks;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;


namespace SelreTo.Types
{
   internal partial class SelreToModel : IGH_Goo
   {
      /// <summary>
      /// Document that components were read from; DeriveRenderMaterial and AddRenderMaterial add
      /// copies to it, and OnMaterialEvent and PurgeReferenceDoc act on it.
      /// </summary>
      internal RhinoDoc rhinoDocument;
      /// <summary>
      /// Set in UTC each time the document is read or a worksession is merged.
      /// </summary>
      internal DateTime readTime;
      internal DateTime sourceFileModifiedDate;
      internal ModelComponentMap<InstanceDefinition> InstanceDefinitionTable;
      internal ModelComponentMap<Layer> LayerTable;
      internal ModelComponentMap<ModelComponent> MaterialTable;
      internal ModelComponentMap<DimensionStyle> DimStyleTable;
      internal ModelComponentMap<Linetype> LineTypeTable;
      internal ModelComponentMap<ModelComponent> HatchPatternTable;
      /// <summary>
      /// Object Id to cached geometry with attributes, filled only when CopyFromReference runs with
      /// cacheGeometry set.
      /// </summary>
      internal Dictionary<Guid, SelreToAttributedGeometry> cachedGeoDict;
      /// <summary>
      /// Render materials by Id, holding the document's own render materials and the copies this
      /// class adds. SyncRenderMaterial may also key an existing material under an incoming Id.
      /// </summary>
      internal Dictionary<Guid, RenderMaterial> RenderMaterials;
      /// <summary>
      /// Maps a source render material Id, or a material's render material instance Id, to the Id
      /// of the copy added to rhinoDocument.
      /// </summary>
      internal Dictionary<Guid, Guid> RenderMaterialMap;


      /// <summary>
      /// True once at least one object's geometry has been cached.
      /// </summary>
      public bool isCached { get => cachedGeoDict.Keys.Count > 0; }
      /// <summary>
      /// The new instance shares the source's table and dictionary objects rather than copying
      /// them, so a later change through either instance is seen by both.
      /// </summary>
      public SelreToModel(SelreToModel selreToModel) // Duplicate
      {
         InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
         LayerTable = new ModelComponentMap<Layer>();
         MaterialTable = new ModelComponentMap<ModelComponent>();
         DimStyleTable = new ModelComponentMap<DimensionStyle>();
         LineTypeTable = new ModelComponentMap<Linetype>();
         HatchPatternTable = new ModelComponentMap<ModelComponent>();
         cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();
         rhinoDocument = selreToModel.rhinoDocument;
         LayerTable = selreToModel.LayerTable;
         MaterialTable = selreToModel.MaterialTable;
         InstanceDefinitionTable = selreToModel.InstanceDefinitionTable;
         DimStyleTable = selreToModel.DimStyleTable;
         LineTypeTable = selreToModel.LineTypeTable;
         HatchPatternTable = selreToModel.HatchPatternTable;
         cachedGeoDict = selreToModel.cachedGeoDict;
         RenderMaterials = selreToModel.RenderMaterials;
         RenderMaterialMap = selreToModel.RenderMaterialMap;
      }
      /// <summary>
      /// Leaves rhinoDocument, RenderMaterials and RenderMaterialMap null; CopyFromReference must
      /// run before the render material methods or UpdateAfterAddingWorksession can be used.
      /// </summary>
      public SelreToModel()
      {
         InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
         LayerTable = new ModelComponentMap<Layer>();
         MaterialTable = new ModelComponentMap<ModelComponent>();
         DimStyleTable = new ModelComponentMap<DimensionStyle>();
         LineTypeTable = new ModelComponentMap<Linetype>();
         HatchPatternTable = new ModelComponentMap<ModelComponent>();
         cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();
      }
      public SelreToModel(RhinoDoc rhinoDoc, bool cacheGeometry)
      {
         InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
         LayerTable = new ModelComponentMap<Layer>();
         MaterialTable = new ModelComponentMap<ModelComponent>();
         DimStyleTable = new ModelComponentMap<DimensionStyle>();
         LineTypeTable = new ModelComponentMap<Linetype>();
         HatchPatternTable = new ModelComponentMap<ModelComponent>();
         cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();
         rhinoDocument = rhinoDoc;
         readTime = System.DateTime.UtcNow;
         sourceFileModifiedDate = rhinoDoc.DateLastEdited;
         // CopyFromReference sets the document and the two timestamps again before filling the
         // tables.
         CopyFromReference(rhinoDoc, cacheGeometry);
      }
      public bool IsValid => this != null;
      public string IsValidWhyNot => IsValid ? string.Empty : $"This {TypeName} is not valid, but I don't know why.";
      public string TypeName => "SelreTo Model Reference";
      public string TypeDescription => "SelreTo Model Reference";
      public bool CastFrom(object source)
      {
         switch (source)
         {
            case SelreToModel model:
               return true;
            default:
               return false;
         }
      }
      public bool CastTo<T>(out T target)
      {
         // Succeeds when T is SelreToModel or one of its bases or interfaces, such as IGH_Goo or
         // object. The same instance is returned, not a copy.
         if (typeof(T).IsAssignableFrom(typeof(SelreToModel)))
         {
            target = (T)(object)this;
            return true;
         }
         target = default;
         return false;
      }
      public IGH_Goo Duplicate()
      {
         // Shares the underlying tables with this instance through the copy constructor.
         return new SelreToModel(this);
      }
      public IGH_GooProxy EmitProxy()
      {
         return null;
      }
      public bool Read(GH_IReader reader)
      {
         return true;
      }
      public object ScriptVariable()
      {
         return this;
      }
      public bool Write(GH_IWriter writer)
      {
         return true;
      }

      internal partial class ModelComponentMap<T> where T : ModelComponent
      {
         /// <summary>
         /// The four dictionaries must stay in step: component Id to wrapper, wrapper to component,
         /// wrapper to stored index, and component Id to component.
         /// </summary>
         Dictionary<Guid, SelreToModelComponent<T>> docToSelreTo;
         Dictionary<SelreToModelComponent<T>, T> selreToToDoc;
         Dictionary<SelreToModelComponent<T>, int> indexMap;
         Dictionary<Guid, T> guidMap;
         /// <summary>
         /// Looks up by the component's Id, not by reference, so any object with the same Id finds
         /// the same wrapper.
         /// </summary>
         internal SelreToModelComponent<T> this[T modelComponent] => GetMatch(modelComponent);
         public List<SelreToModelComponent<T>> SelreToModelComponents { get => selreToToDoc.Keys.ToList(); }

         /// <summary>
         /// Filters on ComponentType, so a map typed on ModelComponent can return the names of one
         /// kind only.
         /// </summary>
         public List<string> GetNames(Rhino.DocObjects.ModelComponentType componentType)
         {
            return guidMap.Values.Where(component => component.ComponentType == componentType).Select(component => component.Name).ToList();
         }

         internal T FindByName(string Name)
         {
            // Ordinal, case-sensitive comparison. Components with a null name are skipped, and the
            // first match wins when names repeat.
            return guidMap.Values.FirstOrDefault(component => component.Name != null && component.Name.Equals(Name));
         }
         /// <summary>
         /// -1 is also what GetIndex returns for an unknown wrapper, so it marks "no index" either
         /// way.
         /// </summary>
         internal void ResetIndex(SelreToModelComponent<T> selreToModelComponent)
         {
            indexMap[selreToModelComponent] = -1;
         }
         /// <summary>
         /// The component must already be registered: GetMatch returns null otherwise, and a null
         /// dictionary key is rejected.
         /// </summary>
         internal void ResetIndex(T modelComponent)
         {
            indexMap[GetMatch(modelComponent)] = -1;
         }
         /// <summary>
         /// For a new Id, registers the component in all four maps. For a known Id, the new wrapper
         /// replaces the old one, and the old wrapper leaves selreToToDoc only when
         /// removeExistingSelreTo is true. Both paths return the component's current table index.
         /// </summary>
         internal int AddOrUpdate(T modelComponent, SelreToModelComponent<T> selreToModelComponent, bool removeExistingSelreTo = true)
         {
            if (!docToSelreTo.ContainsKey(modelComponent.Id))
            {
               guidMap[modelComponent.Id] = modelComponent;
               docToSelreTo[modelComponent.Id] = selreToModelComponent;
               selreToToDoc[selreToModelComponent] = modelComponent;
               indexMap[selreToModelComponent] = modelComponent.Index;
               return modelComponent.Index;
            }
            SelreToModelComponent<T> selreTo_orig = docToSelreTo[modelComponent.Id];
            // Only selreToToDoc loses the old wrapper here; its indexMap entry is left in place.
            if (removeExistingSelreTo) selreToToDoc.Remove(selreTo_orig);
            guidMap[modelComponent.Id] = modelComponent;
            docToSelreTo[modelComponent.Id] = selreToModelComponent;
            selreToToDoc[selreToModelComponent] = modelComponent;
            indexMap[selreToModelComponent] = modelComponent.Index; // should be this since this will save the correct index
            return modelComponent.Index;
         }
         internal void Remove(T modelComponent)
         {
            // A null component does not remove one entry; it prunes every entry whose component is
            // null or disposed.
            if (modelComponent == null) { Purge(); return; }
            if (!docToSelreTo.ContainsKey(modelComponent.Id)) return;
            SelreToModelComponent<T> selreToModelComponent = docToSelreTo[modelComponent.Id];
            docToSelreTo.Remove(modelComponent.Id);
            guidMap.Remove(modelComponent.Id);
            selreToToDoc.Remove(selreToModelComponent);
            indexMap.Remove(selreToModelComponent);
         }
         internal void Purge()
         {
            // Keys are collected first because a dictionary cannot be changed while it is being
            // enumerated.
            var removalKeys = new List<Guid>();
            foreach (var kvp in guidMap)
            {
               if (kvp.Value == null || kvp.Value.Disposed)
               {
                  removalKeys.Add(kvp.Key);
               }
            }
            foreach (var key in removalKeys)
            {
               // docToSelreTo is read for the wrapper before its own entry is removed.
               indexMap.Remove(docToSelreTo[key]);
               selreToToDoc.Remove(docToSelreTo[key]);
               docToSelreTo.Remove(key);
               guidMap.Remove(key);
            }
         }
         internal bool Contains(SelreToModelComponent<T> selreToModelComponent)
         {
            return selreToToDoc.ContainsKey(selreToModelComponent);
         }
         internal SelreToModelComponent<T> GetMatch(T modelComponent)
         {
            // Checks guidMap but reads docToSelreTo, which relies on both being keyed by the same
            // Ids. A null component throws when its Id is read.
            return guidMap.ContainsKey(modelComponent.Id) ? docToSelreTo[modelComponent.Id] : null;
         }
         internal int GetIndex(SelreToModelComponent<T> selreToModelComponent)
         {
            // Returns -1 both for an unknown wrapper and for one whose index was reset.
            return indexMap.ContainsKey(selreToModelComponent) ? indexMap[selreToModelComponent] : -1;
         }
         internal void SetIndex(SelreToModelComponent<T> selreToModelComponent, int index)
         {
            indexMap[selreToModelComponent] = index;
         }


         public ModelComponentMap()
         {
            docToSelreTo = new Dictionary<Guid, SelreToModelComponent<T>>();
            selreToToDoc = new Dictionary<SelreToModelComponent<T>, T>();
            indexMap = new Dictionary<SelreToModelComponent<T>, int>();
            guidMap = new Dictionary<Guid, T>();
         }
      }

      /// <summary>
      /// Replaces the layer, material, instance definition and dimension style maps and both render
      /// material dictionaries, then fills them in order. Render materials come before materials so
      /// that DeriveRenderMaterial can tell which render materials already exist. Any failure is
      /// rethrown as a general Exception that carries the original as its inner exception.
      /// </summary>
      internal void CopyFromReference(RhinoDoc rhinoDoc, bool cacheGeometry = false)
      {
         try
         {
            rhinoDocument = rhinoDoc;
            readTime = System.DateTime.UtcNow;
            sourceFileModifiedDate = rhinoDoc.DateLastEdited;

            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            RenderMaterials = new Dictionary<Guid, RenderMaterial>();
            RenderMaterialMap = new Dictionary<Guid, Guid>();

            foreach (var renderMaterial in rhinoDoc.RenderMaterials)
            {
               // Add throws on a repeated Id, which the catch below wraps.
               RenderMaterials.Add(renderMaterial.Id, renderMaterial);
            }
            foreach (var material in rhinoDoc.Materials)
            {
               // A material with a DeletedName has been deleted and is not mapped.
               if (material.DeletedName != null) continue;
               // A material whose render material is neither known nor already copied gets a copy
               // derived into rhinoDocument.
               if (!RenderMaterialMap.ContainsKey(material.RenderMaterialInstanceId) && !RenderMaterials.ContainsKey(material.RenderMaterialInstanceId))
                  DeriveRenderMaterial(material);
               // The stored component is the private copy, so later document edits do not change
               // the mapped object behind its back.
               material.EnsurePrivateCopy();
               MaterialTable.AddOrUpdate(material, new SelreToModelComponent<ModelComponent>(material));
               // Reference materials keep their wrapper but their stored index is set to -1.
               if (material.IsReference) MaterialTable.ResetIndex(material);
            }

            foreach (var linetype in rhinoDoc.Linetypes)
            {
               if (linetype.IsDeleted) continue;
               linetype.EnsurePrivateCopy();
               LineTypeTable.AddOrUpdate(linetype, new SelreToModelComponent<Linetype>(linetype));
            }
            foreach (var dimStyle in rhinoDoc.DimStyles)
            {
               if (dimStyle.IsDeleted) continue;
               dimStyle.EnsurePrivateCopy();
               DimStyleTable.AddOrUpdate(dimStyle, new SelreToModelComponent<DimensionStyle>(dimStyle));
            }
            foreach (var layer in rhinoDoc.Layers)
            {
               if (layer.IsDeleted) continue;
               layer.EnsurePrivateCopy();
               LayerTable.AddOrUpdate(layer, new SelreToLayer(layer, rhinoDoc));
            }
            foreach (var instanceDefinition in rhinoDoc.InstanceDefinitions)
            {
               if (instanceDefinition.IsDeleted) continue;
               InstanceDefinitionTable.AddOrUpdate(instanceDefinition, new SelreToInstanceDefinition(instanceDefinition, rhinoDoc));
            }
            // Geometry is loaded only after every definition has been added to the table.
            foreach (SelreToInstanceDefinition idef in InstanceDefinitionTable.SelreToModelComponents)
            {
               idef.LoadGeometry(rhinoDoc);
            }
            foreach (var hatchPattern in rhinoDoc.HatchPatterns)
            {
               if (hatchPattern.IsDeleted) continue;
               HatchPatternTable.AddOrUpdate(hatchPattern, new SelreToModelComponent<ModelComponent>(hatchPattern));
               // Same rule as for materials: reference hatch patterns are stored with index -1.
               if (hatchPattern.IsReference) HatchPatternTable.ResetIndex(hatchPattern);
            }
            if (cacheGeometry)
            {
               foreach (var rhObj in rhinoDoc.Objects)
               {
                  SelreToAttributedGeometry selreToObjectAttributes = new SelreToAttributedGeometry(rhObj.Id, rhinoDoc);
                  // Add throws if an object Id is already cached; the catch below wraps the error.
                  cachedGeoDict.Add(rhObj.Id, selreToObjectAttributes);
               }
            }
         }
         catch (Exception ex)
         {
            throw new Exception($"selreTo Could not reference the file or objects. Error message: {ex.Message}", ex);
         }
      }

      /// <summary>
      /// Merges a document after a worksession has been added: each table gains only components
      /// whose Id is not yet mapped, and existing entries are left unchanged. RenderMaterials and
      /// RenderMaterialMap must already exist, so CopyFromReference or the RhinoDoc constructor has
      /// to run first. The geometry cache is not touched.
      /// </summary>
      internal void UpdateAfterAddingWorksession(RhinoDoc rhinoDoc)
      {
         try
         {
            rhinoDocument = rhinoDoc;
            readTime = System.DateTime.UtcNow;
            sourceFileModifiedDate = rhinoDoc.DateLastEdited;

            foreach (var renderMaterial in rhinoDoc.RenderMaterials)
            {
               // Known render materials are skipped, so Add cannot throw on an Id seen before.
               if (RenderMaterials.ContainsKey(renderMaterial.Id)) continue;
               RenderMaterials.Add(renderMaterial.Id, renderMaterial);
            }

            foreach (var material in rhinoDoc.Materials)
            {
               if (material.DeletedName != null) continue;
               if (MaterialTable.GetMatch(material) != null) continue;
               if (!RenderMaterialMap.ContainsKey(material.RenderMaterialInstanceId) && !RenderMaterials.ContainsKey(material.RenderMaterialInstanceId))
                  DeriveRenderMaterial(material);
               material.EnsurePrivateCopy();
               MaterialTable.AddOrUpdate(material, new SelreToModelComponent<ModelComponent>(material));
               if (material.IsReference) MaterialTable.ResetIndex(material);
            }

            foreach (var linetype in rhinoDoc.Linetypes)
            {
               if (linetype.IsDeleted) continue;
               if (LineTypeTable.GetMatch(linetype) != null) continue;
               linetype.EnsurePrivateCopy();
               LineTypeTable.AddOrUpdate(linetype, new SelreToModelComponent<Linetype>(linetype));
            }
            foreach (var dimStyle in rhinoDoc.DimStyles)
            {
               if (dimStyle.IsDeleted) continue;
               if (DimStyleTable.GetMatch(dimStyle) != null) continue;
               dimStyle.EnsurePrivateCopy();
               DimStyleTable.AddOrUpdate(dimStyle, new SelreToModelComponent<DimensionStyle>(dimStyle));
            }
            foreach (var layer in rhinoDoc.Layers)
            {
               if (layer.IsDeleted) continue;
               if (LayerTable.GetMatch(layer) != null) continue;
               layer.EnsurePrivateCopy();
               LayerTable.AddOrUpdate(layer, new SelreToLayer(layer, rhinoDoc));
            }

            foreach (var instanceDefinition in rhinoDoc.InstanceDefinitions)
            {
               if (instanceDefinition.IsDeleted) continue;
               if (InstanceDefinitionTable.GetMatch(instanceDefinition) != null) continue;
               InstanceDefinitionTable.AddOrUpdate(instanceDefinition, new SelreToInstanceDefinition(instanceDefinition, rhinoDoc));
            }
            // All definitions are reloaded here, including ones that were mapped before this call.
            foreach (SelreToInstanceDefinition idef in InstanceDefinitionTable.SelreToModelComponents) // annoying duplication, will reload things
            {
               idef.LoadGeometry(rhinoDoc);
            }
            foreach (var hatchPattern in rhinoDoc.HatchPatterns)
            {
               if (hatchPattern.IsDeleted) continue;
               if (HatchPatternTable.GetMatch(hatchPattern) != null) continue;
               HatchPatternTable.AddOrUpdate(hatchPattern, new SelreToModelComponent<ModelComponent>(hatchPattern));
               if (hatchPattern.IsReference) HatchPatternTable.ResetIndex(hatchPattern);
            }
         }
         catch (Exception ex)
         {
            throw new Exception($"selreTo Could not reference the file or objects. Error message: {ex.Message}", ex);
         }
      }

      internal void PurgeReferenceDoc()
      {
         // Purges every object in the stored document's object table.
         foreach (var rhObj in rhinoDocument.Objects)
         {
            rhinoDocument.Objects.Purge(rhObj);
         }
      }
      /// <summary>
      /// Added, undeleted and modified layers replace their mapping with a fresh wrapper, and
      /// reference layers get index -1. Sorted and Current events change nothing.
      /// </summary>
      internal void OnLayerEvent(object sender, LayerTableEventArgs e)
      {
         switch (e.EventType)
         {
            case LayerTableEventType.Added:
            case LayerTableEventType.Undeleted:
            case LayerTableEventType.Modified:
               LayerTable.AddOrUpdate(e.NewState, new SelreToLayer(e.NewState, e.Document));
               if (e.NewState.IsReference) LayerTable.ResetIndex(e.NewState);
               break;
            case LayerTableEventType.Deleted:
               // If NewState were null, Remove would purge disposed entries instead.
               LayerTable.Remove(e.NewState);
               break;
            case LayerTableEventType.Sorted: break;
            case LayerTableEventType.Current:
               break;
            default: break;
         }
      }
      internal void OnMaterialEvent(object sender, MaterialTableEventArgs e)
      {
         // The material is looked up in rhinoDocument by the event's index, not in the event's
         // document.
         var material = rhinoDocument.Materials.FindIndex(e.Index);

         switch (e.EventType)
         {
            case MaterialTableEventType.Added:
            case MaterialTableEventType.Undeleted:
            case MaterialTableEventType.Modified:
               // Added, undeleted and modified materials get a fresh wrapper; other event types
               // fall through the switch and change nothing.
               MaterialTable.AddOrUpdate(material, new SelreToModelComponent<ModelComponent>(material));

               if (material.IsReference) MaterialTable.ResetIndex(material);

               break;
            case MaterialTableEventType.Deleted:
               MaterialTable.Remove(material);

               break;
         }
      }
      /// <summary>
      /// Keeps RenderMaterials in step with render content events. A new render material is added
      /// first, so on a Delete event an unknown one is added and then removed, and the dictionary
      /// ends without it.
      /// </summary>
      internal void OnRenderMaterialEvent(object sender, RenderContentEventArgs e)
      {
         if (!(e.Content is RenderMaterial renderMaterial)) return;
         if (!RenderMaterials.ContainsKey(renderMaterial.Id))
         {
            RenderMaterials.Add(renderMaterial.Id, renderMaterial);
         }
         if (e.Reason.Equals(RenderContentChangeReason.Delete)) RenderMaterials.Remove(renderMaterial.Id);
      }
      /// <summary>
      /// Copies the given render material into rhinoDocument and records the source Id to copy Id
      /// mapping, so GetRenderMaterial later resolves the source Id to the copy.
      /// </summary>
      private RenderMaterial AddRenderMaterial(RenderMaterial renderMaterial)
      {
         RenderMaterial renderMaterialCopy = (RenderMaterial)renderMaterial.MakeCopy();

         rhinoDocument.RenderMaterials.Add(renderMaterialCopy);
         // Assumes the added copy is the last entry of the document's render material table.
         int newIndex = rhinoDocument.RenderMaterials.Count - 1;
         RenderMaterial newRenderMaterial = rhinoDocument.RenderMaterials[newIndex];
         // Add the material to the render material map (so that we can use it later, if reused by another material)
         RenderMaterialMap[renderMaterial.Id] = newRenderMaterial.Id;
         RenderMaterials[newRenderMaterial.Id] = newRenderMaterial; // needed to make sync
         return newRenderMaterial;
      }

      /// <summary>
      /// Copies the material's render material into rhinoDocument and maps the material's render
      /// material instance Id to the copy's Id. A later material that uses the same instance Id is
      /// skipped by the callers' check, so it does not get a second copy.
      /// </summary>
      private void DeriveRenderMaterial(Rhino.DocObjects.Material material)
      {
         if (RenderMaterials.ContainsKey(material.Id)) return;
         if (RenderMaterialMap.ContainsKey(material.Id)) return;

         var renderMaterial = material.RenderMaterial;
         RenderMaterial renderMaterialCopy = (RenderMaterial)renderMaterial.MakeCopy();
         rhinoDocument.RenderMaterials.Add(renderMaterialCopy);
         int newIndex = rhinoDocument.RenderMaterials.Count - 1;
         RenderMaterial newRenderMaterial = rhinoDocument.RenderMaterials[newIndex];
         // Add the material to the render material map (so that we can use it later, if reused by another material)
         RenderMaterialMap[material.RenderMaterialInstanceId] = newRenderMaterial.Id;
         RenderMaterials[newRenderMaterial.Id] = newRenderMaterial; // needed to make sync
      }

      /// <summary>
      /// Returns the render material to use in rhinoDocument for renderMaterial. A known Id, or a
      /// mapped one, returns the stored material. Otherwise a name match is resolved by
      /// bakeSettings.DuplicateMaterial, and no match adds a copy. A null bakeSettings falls back
      /// to the Safest preset, and a null renderMaterial returns null.
      /// </summary>
      internal RenderMaterial SyncRenderMaterial(RenderMaterial renderMaterial, BakeSettings bakeSettings = null)
      {
         if (bakeSettings == null) bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
         if (renderMaterial == null) return null;
         var matCopy = GetRenderMaterial(renderMaterial.Id);
         if (matCopy != null) return matCopy;

         // Name matching is exact and case-sensitive, and the first match wins.
         var updateMaterial = RenderMaterials.Values.FirstOrDefault(mat => mat.Name == renderMaterial.Name);
         if (updateMaterial == null) return AddRenderMaterial(renderMaterial);

         string newName;
         switch (bakeSettings.DuplicateMaterial)
         {
            case ResolveDuplicateNameMethod.ThrowError:
               throw new System.Data.DuplicateNameException($"Render Material \"{renderMaterial.Name}\" already exists in the document.");
            case ResolveDuplicateNameMethod.Overwrite:
               // Overwrites the existing material's content, then keys it under the incoming Id as
               // well, so the next call with that Id returns it directly.
               updateMaterial.Replace(renderMaterial);
               RenderMaterials[renderMaterial.Id] = updateMaterial;
               return updateMaterial;
            case ResolveDuplicateNameMethod.UseExisting:
               RenderMaterials[renderMaterial.Id] = updateMaterial;
               return updateMaterial;
            case ResolveDuplicateNameMethod.AddSuffix:
               // Counts up from 1 until the name is unused. With "Wood" and "Wood (1)" present,
               // "Wood (1)" is taken, so "Wood (2)" is chosen. The passed-in material itself is
               // renamed before it is copied.
               var i = 1;
               var success = false;
               newName = renderMaterial.Name;
               while (!success)
               {
                  newName = $"{renderMaterial.Name} ({i})";
                  success = true;
                  if (RenderMaterials.Values.Any(mat => mat.Name == newName)) success = false;
                  i++;
               }
               renderMaterial.Name = newName;
               return AddRenderMaterial(renderMaterial);
            default:
               // Any DuplicateMaterial value not handled above throws.
               throw new ArgumentOutOfRangeException();
         }
      }
      /// <summary>
      /// Looks up a direct Id first, then a source Id mapped to a copy's Id; returns null if
      /// neither is known.
      /// </summary>
      internal RenderMaterial GetRenderMaterial(Guid renderMaterialId)
      {
         if (RenderMaterials.ContainsKey(renderMaterialId)) return RenderMaterials[renderMaterialId];
         if (RenderMaterialMap.ContainsKey(renderMaterialId)) return RenderMaterials[RenderMaterialMap[renderMaterialId]];
         return null;
      }
      /// <summary>
      /// Added, undeleted and modified dimension styles replace their mapping with a fresh wrapper,
      /// without the reference index reset used for layers. Sorted and Current events are ignored.
      /// </summary>
      internal void OnDimStyleTableEvent(object sender, DimStyleTableEventArgs e)
      {
         switch (e.EventType)
         {
            case DimStyleTableEventType.Added:
            case DimStyleTableEventType.Undeleted:
            case DimStyleTableEventType.Modified:
               DimStyleTable.AddOrUpdate(e.NewState, new SelreToModelComponent<DimensionStyle>(e.NewState));
               break;
            case DimStyleTableEventType.Deleted:
               DimStyleTable.Remove(e.NewState);
               break;
            case DimStyleTableEventType.Sorted: break;
            case DimStyleTableEventType.Current:
               break;
            default: break;
         }
      }
      /// <summary>
      /// Added, undeleted and modified definitions get a new wrapper, and its geometry is loaded
      /// right away. Deleted ones are unmapped, Sorted is ignored, and any other event type throws.
      /// </summary>
      internal void OnInstanceDefinitionEvent(object sender, InstanceDefinitionTableEventArgs e)
      {
         switch (e.EventType)
         {
            case InstanceDefinitionTableEventType.Added:
            case InstanceDefinitionTableEventType.Undeleted:
            case InstanceDefinitionTableEventType.Modified:
               // The wrapper is built from the event's document, but its geometry is loaded from
               // rhinoDocument.
               SelreToInstanceDefinition selreToInstanceDef = new SelreToInstanceDefinition(e.NewState, e.Document);
               InstanceDefinitionTable.AddOrUpdate(e.NewState, selreToInstanceDef);
               selreToInstanceDef.LoadGeometry(rhinoDocument);
               break;
            case InstanceDefinitionTableEventType.Deleted:
               InstanceDefinitionTable.Remove(e.NewState);
               break;
            case InstanceDefinitionTableEventType.Sorted:
               break;
            default:
               throw new ArgumentOutOfRangeException();
         }
      }
   }



}
