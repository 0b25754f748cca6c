using SelreTo.Types.Blocks;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Types
{
    internal partial class SelreToModel : IGH_Goo, GH_ISerializable
    {
        public bool isCached => cachedGeoDict.Keys.Count > 0;

        public SelreToModel(SelreToModel selreToModel)
        {
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            altComponentMap = new ModelComponentMap<ModelComponent>();
            cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();

            rhinoDocument = selreToModel.rhinoDocument;
            LayerTable = selreToModel.LayerTable;
            MaterialTable = selreToModel.MaterialTable;
        }

        public SelreToModel()
        {
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            altComponentMap = new ModelComponentMap<ModelComponent>();
            cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();
        }

        public SelreToModel(RhinoDoc rhinoDoc)
        {
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            altComponentMap = new ModelComponentMap<ModelComponent>();
            cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();

            rhinoDocument = rhinoDoc;

            readTime = DateTime.UtcNow;
            sourceFileModifiedDate = rhinoDoc.DateLastEdited;
            CopyFromReference(rhinoDoc);
        }

        public bool IsValid => this != null;

        public string IsValidWhyNot
        {
            get
            {
                if (!IsValid) return "This " + TypeName + " is not valid, but I don't know why.";
                return string.Empty;
            }
        }

        public string TypeName => "SelreTo Model Reference";

        public string TypeDescription => "SelreTo Model Reference";

        public bool CastFrom(object source)
        {
            if (source != null && source is SelreToModel)
            {
                return true;
            }

            return false;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(SelreToModel).IsAssignableFrom(typeof(T)))
            {
                target = (T)(object)rhinoDocument;
                return true;
            }

            target = default;
            return false;
        }

        public IGH_Goo Duplicate()
        {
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

        internal void CopyFromReference(RhinoDoc rhinoDoc, bool cacheGeometry = false)
        {
            try
            {
                rhinoDocument = rhinoDoc;
                readTime = DateTime.UtcNow;
                sourceFileModifiedDate = rhinoDoc.DateLastEdited;

                LayerTable = new ModelComponentMap<Layer>();
                MaterialTable = new ModelComponentMap<ModelComponent>();
                InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
                DimStyleTable = new ModelComponentMap<DimensionStyle>();

                foreach (var m in rhinoDoc.Materials)
                    if (m.DeletedName == null)
                    {
                        m.EnsurePrivateCopy();
                        MaterialTable.AddOrUpdate(m, new SelreToModelComponent<ModelComponent>(m));

                        if (m.IsReference) MaterialTable.ResetIndex(m);
                    }

                foreach (var lt in rhinoDoc.Linetypes)
                    if (!lt.IsDeleted)
                    {
                        lt.EnsurePrivateCopy();
                        altComponentMap.AddOrUpdate(lt, new SelreToModelComponent<ModelComponent>(lt));
                    }

                foreach (var dimStyle in rhinoDoc.DimStyles)
                    if (!dimStyle.IsDeleted)
                    {
                        dimStyle.EnsurePrivateCopy();
                        DimStyleTable.AddOrUpdate(dimStyle, new SelreToModelComponent<DimensionStyle>(dimStyle));
                    }

                foreach (var l in rhinoDoc.Layers)
                    if (!l.IsDeleted)
                    {
                        l.EnsurePrivateCopy();
                        LayerTable.AddOrUpdate(l, new SelreToLayer(l, rhinoDoc));
                    }

                foreach (var i in rhinoDoc.InstanceDefinitions)
                    if (!i.IsDeleted)
                        InstanceDefinitionTable.AddOrUpdate(i, new SelreToInstanceDefinition(i, rhinoDoc));

                foreach (SelreToInstanceDefinition i in InstanceDefinitionTable.SelreToModelComponents)
                    i.LoadGeometry(rhinoDoc);

                foreach (var h in rhinoDoc.HatchPatterns)
                    if (!h.IsDeleted)
                    {
                        altComponentMap.AddOrUpdate(h, new SelreToModelComponent<ModelComponent>(h));

                        if (h.IsReference) altComponentMap.ResetIndex(h);
                    }

                if (cacheGeometry)
                {
                    foreach (var obj in rhinoDoc.Objects)
                    {
                        var efAttributedGeo = new SelreToAttributedGeometry(obj.Id, rhinoDoc);
                        cachedGeoDict.Add(obj.Id, efAttributedGeo);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"selreTo Could not reference the file. Error message: {ex.Message}", ex);
            }
        }

        internal void PurgeReferenceDoc()
        {
            foreach (var obj in rhinoDocument.Objects)
            {
                rhinoDocument.Objects.Purge(obj);
            }
        }

        internal void OnLayerEvent(object sender, LayerTableEventArgs e)
        {
            switch (e.EventType)
            {
                case LayerTableEventType.Added:
                case LayerTableEventType.Undeleted:
                case LayerTableEventType.Modified:
                    LayerTable.AddOrUpdate(e.NewState, new SelreToLayer(e.NewState, e.Document));
                    if(e.NewState.IsReference) LayerTable.ResetIndex(e.NewState);
                    break;
                case LayerTableEventType.Deleted:
                    LayerTable.Remove(e.NewState);
                    break;
            }
        }

        internal void OnMaterialEvent(object sender, MaterialTableEventArgs e)
        {
            var material = rhinoDocument.Materials.FindIndex(e.Index);

            switch (e.EventType)
            {
                case MaterialTableEventType.Added:
                case MaterialTableEventType.Undeleted:
                case MaterialTableEventType.Modified:
                    MaterialTable.AddOrUpdate(material, new SelreToModelComponent<ModelComponent>(material));

                    if (material.IsReference) MaterialTable.ResetIndex(material);

                    break;
                case MaterialTableEventType.Deleted:
                    MaterialTable.Remove(material);

                    break;
            }
        }

        internal void OnDimStyleTableEvent(object sender, DimStyleTableEventArgs e)
        {
            switch (e.EventType)
            {
                case DimStyleTableEventType.Added:
                case DimStyleTableEventType.Undeleted:
                case DimStyleTableEventType.Modified:
                    altComponentMap.AddOrUpdate(e.NewState, new SelreToModelComponent<ModelComponent>(e.NewState));
                    break;
                case DimStyleTableEventType.Deleted:
                    altComponentMap.Remove(e.NewState);
                    break;
            }
        }

        internal void OnInstanceDefinitionEvent(object sender, InstanceDefinitionTableEventArgs e)
        {
            switch (e.EventType)
            {
                case (InstanceDefinitionTableEventType.Added):
                case (InstanceDefinitionTableEventType.Undeleted):
                case (InstanceDefinitionTableEventType.Modified):
                    var instanceDef = new SelreToInstanceDefinition(e.NewState, e.Document);
                    InstanceDefinitionTable.AddOrUpdate(e.NewState, instanceDef);
                    instanceDef.LoadGeometry(rhinoDocument);
                    break;
                case (InstanceDefinitionTableEventType.Deleted):
                    InstanceDefinitionTable.Remove(e.NewState);
                    break;
                case (InstanceDefinitionTableEventType.Sorted):
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal class ModelComponentMap<T> where T : ModelComponent
        {
            Dictionary<Guid, SelreToModelComponent<T>> ComponentMapDocToSelreTo;
            Dictionary<SelreToModelComponent<T>, T> ComponentMapSelreToToDoc;
            Dictionary<SelreToModelComponent<T>, int> ComponentMapIndex;
            Dictionary<Guid, T> guidMap;

            public List<SelreToModelComponent<T>> SelreToModelComponents => ComponentMapSelreToToDoc.Keys.ToList();

            public List<string> GetNames(ModelComponentType componentType)
            {
                return guidMap.Values.Where(component => component.ComponentType == componentType).Select(component => component.Name).ToList();
            }

            internal T FindByName(string Name)
            {
                return guidMap.Values.FirstOrDefault(component => component.Name.Equals(Name));
            }

            internal void ResetIndex(SelreToModelComponent<T> selreToModelComponent)
            {
                ComponentMapIndex[selreToModelComponent] = -1;
            }

            internal void ResetIndex(T modelComponent)
            {
                var efModelComponent = GetMatch(modelComponent);
                ComponentMapIndex[efModelComponent] = -1;
            }

            internal int AddOrUpdate(T modelComponent, SelreToModelComponent<T> selreToModelComponent)
            {
                if (!ComponentMapDocToSelreTo.ContainsKey(modelComponent.Id))
                {
                    guidMap[modelComponent.Id] = modelComponent;
                    ComponentMapDocToSelreTo[modelComponent.Id] = selreToModelComponent;
                    ComponentMapSelreToToDoc[selreToModelComponent] = modelComponent;
                    ComponentMapIndex[selreToModelComponent] = modelComponent.Index;

                    return modelComponent.Index;
                }

                var previousEFModelComponent = ComponentMapDocToSelreTo[modelComponent.Id];
                ComponentMapSelreToToDoc.Remove(previousEFModelComponent);

                ComponentMapDocToSelreTo[modelComponent.Id] = selreToModelComponent;
                ComponentMapSelreToToDoc[selreToModelComponent] = modelComponent;
                ComponentMapIndex[selreToModelComponent] = modelComponent.Index;

                return modelComponent.Index;
            }

            internal void Remove(T modelComponent)
            {
                if (modelComponent == null)
                {
                    //If a model component has been completely removed, check if it is present in lists anywhere.
                    Purge();
                    return;
                }

                if (!ComponentMapDocToSelreTo.ContainsKey(modelComponent.Id)) return;

                var selreToModelComponent = ComponentMapDocToSelreTo[modelComponent.Id];
                ComponentMapDocToSelreTo.Remove(modelComponent.Id);
                ComponentMapSelreToToDoc.Remove(selreToModelComponent);
                ComponentMapIndex.Remove(selreToModelComponent);
            }

            internal void Purge()
            {
                var itemsToRemove = new List<Guid>();

                foreach (var guidkvp in guidMap)
                {
                    if (guidkvp.Value == null || guidkvp.Value.Disposed) { itemsToRemove.Add(guidkvp.Key); }
                }

                foreach (var key in itemsToRemove)
                {
                    ComponentMapIndex.Remove(ComponentMapDocToSelreTo[key]);
                    ComponentMapSelreToToDoc.Remove(ComponentMapDocToSelreTo[key]);
                    ComponentMapDocToSelreTo.Remove(key);
                    guidMap.Remove(key);
                }
            }

            internal bool Contains(SelreToModelComponent<T> selreToModelComponent)
            {
                return ComponentMapSelreToToDoc.ContainsKey(selreToModelComponent);
            }

            internal T GetMatch(SelreToModelComponent<T> selreToModelComponent)
            {
                return ComponentMapSelreToToDoc.ContainsKey(selreToModelComponent) ? ComponentMapSelreToToDoc[selreToModelComponent] : null;
            }

            internal SelreToModelComponent<T> GetMatch(T modelComponent)
            {
                return guidMap.ContainsKey(modelComponent.Id) ? ComponentMapDocToSelreTo[modelComponent.Id] : null;
            }

            internal int GetIndex(SelreToModelComponent<T> selreToModelComponent)
            {
                return ComponentMapIndex.ContainsKey(selreToModelComponent) ? ComponentMapIndex[selreToModelComponent] : -1;
            }

            public ModelComponentMap()
            {
                ComponentMapDocToSelreTo = new Dictionary<Guid, SelreToModelComponent<T>>();
                ComponentMapSelreToToDoc = new Dictionary<SelreToModelComponent<T>, T>();
                ComponentMapIndex = new Dictionary<SelreToModelComponent<T>, int>();
                guidMap = new Dictionary<Guid, T>();
            }
        }
    }
}
