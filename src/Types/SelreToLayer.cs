/*
 * Wraps a Rhino Layer as a Grasshopper goo that holds a detached layer together with an explicit
 * full path, a render material and a linetype field. The full path is stored apart from the
 * wrapped layer, and setting it also sets the layer name to the path's leaf. SyncToDocument maps
 * the wrapper into a target document through its SelreToModel layer table. A layer already
 * registered there is reused; otherwise a layer with the same full path is overwritten, or a new
 * layer is created, after first creating any missing parent layers recursively. Reference layers,
 * and paths that contain ".3dm", are synced through a cached substitute layer whose path comes
 * from Attributes.RemoveFileNameFromLayer.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Render;
using SelreTo.Utilities;

namespace SelreTo.Types
{

    public class SelreToLayer : SelreToModelComponent<Layer>
    {
        /// <summary>
        /// The copy constructor does not copy this field.
        /// </summary>
        public SelreToModelComponent<Linetype> Linetype;

        /// <summary>
        /// Full Path of parent layers separated by ::
        /// </summary>
        public string FullPath { 
            // Falls back to the wrapped layer's own FullPath only when no explicit path has been
            // stored.
            get => string.IsNullOrEmpty(fullPath) ? m_value.FullPath : fullPath;
            set
            {
                fullPath = value;
                // Keeps Name in step with the path, e.g. "Site::Walls::Outer" sets Name to
                // "Outer".
                Name = Layer.GetLeafName(value);
            }
        }

        public string Name { 
            get => m_value.Name;
            set
            {
                m_value.Name = value;
            }
        }
        
        public Color Color { 
            get => m_value.Color;
            set
            {
                m_value.Color = value;
            }
        }
        

        private string fullPath;


        /// <summary>
        /// Reference Layer needs to be converted
        /// </summary>
        private SelreToLayer referenceConversionLayer;

        /// <summary>
        /// Material taken from the source document; SyncToDocument syncs it into the target through
        /// the model.
        /// </summary>
        internal RenderMaterial renderMaterial;



        /// <summary>
        /// Constructor of a new SelreTo Layer
        /// </summary>
        public SelreToLayer()
        {
            m_value = new Layer();
        }

        /// <summary>
        /// Constructor from Layer and RhinoDoc
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="sourceRhinoDoc"></param>

        public SelreToLayer(Layer layer, RhinoDoc sourceRhinoDoc)
        {
            // Attributes are copied into a new Layer so that the wrapper is detached from the
            // source document's table entry.
            Layer duplicate = new Layer();
            duplicate.CopyAttributesFrom(layer);
            m_value = duplicate;
            // The path is read from the source document's entry with the same Id.
            FullPath = sourceRhinoDoc.Layers.FindId(layer.Id).FullPath;

            // An index of -1 means the layer has no render material.
            if(layer.RenderMaterialIndex > -1)
            {
                renderMaterial = sourceRhinoDoc.Materials[layer.RenderMaterialIndex].RenderMaterial;
            }
        }

        /// <summary>
        /// Copy Constructor for SelreToLayer
        /// </summary>
        /// <param name="selreToLayer"></param>
        public SelreToLayer(SelreToLayer selreToLayer)
        {
            m_value = new Layer();
            // A null source gives an empty layer with no stored path.
            if (selreToLayer != null && selreToLayer.m_value != null) m_value.CopyAttributesFrom(selreToLayer.m_value);

            if (selreToLayer == null) return;
            // Reading through the property means that a source with no stored path hands over its
            // layer's FullPath, which becomes an explicit path on the copy.
            FullPath = selreToLayer.FullPath;
            renderMaterial = selreToLayer.renderMaterial;
        }

        /// <summary>
        /// Constructs an SelreToLayer based of the Full Path to the Layer
        /// </summary>
        /// <param name="layerFullPath">Full Name of the Layer, separated by ::</param>
        public SelreToLayer(string layerFullPath)
        {
            m_value = new Layer();
            FullPath = layerFullPath;
        }
        /// <summary>
        /// Constructs an SelreToLayer based of the Full Path to the Layer
        /// </summary>
        /// <param name="layerFullPath">Full Name of the Layer, separated by ::</param>
        /// <param name="color">Color of the layer</param>
        public SelreToLayer(string layerFullPath, Color color)
        {
            m_value = new Layer();
            FullPath = layerFullPath;
            m_value.Color = color;
        }



        /// <summary>
        /// True only when an active document exists and its model's layer table contains this
        /// wrapper; ToString appends an asterisk when this is false.
        /// </summary>
        internal bool IsSynced
        {
            get
            {
                if (RhinoDoc.ActiveDoc is null) return false;
                return GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc).LayerTable.Contains(this);
            }
        }

        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "SelreTo Layer";

        public override string TypeDescription => "SelreTo Layer";
        public override bool CastFrom(object source)
        {
            if (source == null) return false;
            var layerPath = string.Empty;
            // Any value Grasshopper can convert to a string is taken as a full path; a failed
            // conversion rejects the cast.
            if (!GH_Convert.ToString(source, out layerPath, GH_Conversion.Primary)) return false;
            Name = Layer.GetLeafName(layerPath);
            FullPath = layerPath;
            return true;
        }
        public override IGH_Goo Duplicate() => new SelreToLayer(this);
        public override string ToString() => "Layer: " + FullPath + (IsSynced ? "" : "*");

        internal override int SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings)
        {
            SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
            var toSyncSelreToLayer = this;
            if (m_value.IsReference || (!string.IsNullOrEmpty(fullPath) && fullPath.Contains(".3dm")))
            {
                // create adapted reference layers if not existing and add it as Reference Layer
                if (referenceConversionLayer is null)
                {
                    // Built once and cached, so repeated syncs of the same reference layer reuse a
                    // single substitute and its Id.
                    referenceConversionLayer = new SelreToLayer(Attributes.RemoveFileNameFromLayer(FullPath));
                    referenceConversionLayer.Value.CopyAttributesFrom(Value);
                    // Replaces any Id carried over by CopyAttributesFrom so the substitute gets
                    // its own identity.
                    referenceConversionLayer.Value.Id = Guid.NewGuid(); // generate New Id for Reference Conversion Layer

                }

                toSyncSelreToLayer = referenceConversionLayer;
            }

            // search for existing selreTo Layer match in document table
            if (selreToModel.LayerTable.Contains(toSyncSelreToLayer))
                return selreToModel.LayerTable.GetIndex(toSyncSelreToLayer);

            // create new selreTo Layer
            ResolveDuplicateNameMethod resolveDuplicateNameMethod = ResolveDuplicateNameMethod.Overwrite;

            int currentLayerIndex = rhinoDoc.Layers.CurrentLayerIndex;
            
            // A document with no current layer gets a black "Default" layer, so a fallback index
            // exists to return.
            if (currentLayerIndex == -1)
            {
                currentLayerIndex = rhinoDoc.Layers.Add("Default", Color.Black);
            }

            // A nameless layer is not created; the current layer's index is returned instead.
            if (string.IsNullOrEmpty(toSyncSelreToLayer.Name))
                return currentLayerIndex;

            // Matched by full path rather than Id, so an existing layer with the same hierarchy in
            // the target document is reused.
            var rhinoLayerInCollectionIndex = rhinoDoc.Layers.FindByFullPath(toSyncSelreToLayer.FullPath, -1);

            if(rhinoLayerInCollectionIndex != -1) 
            {
                // entry of layer exists
                var rhinoLayerInCollection = rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex);
                // Because the method is set to Overwrite above, an existing layer at the same path
                // is overwritten.
                switch (resolveDuplicateNameMethod)
                {
                    case ResolveDuplicateNameMethod.ThrowError:
                        // layer of same name already exists in document, throw error
                        throw new System.AccessViolationException($"Layer name {toSyncSelreToLayer.FullPath} already exists");

                    case ResolveDuplicateNameMethod.UseExisting:
                        // nothing is changed
                        return rhinoLayerInCollectionIndex;

                    case ResolveDuplicateNameMethod.Overwrite:
                        // layer of same path exists in document, take over attributes 
                        toSyncSelreToLayer.Value.ParentLayerId = !rhinoLayerInCollection.ParentLayerId.Equals(Guid.Empty)
                            ? rhinoLayerInCollection.ParentLayerId
                            : Guid.Empty;
                        // The parent is set to the existing layer's parent so that overwriting
                        // does not move the layer in the tree; Modify then writes this wrapper's
                        // attributes over the entry.
                        rhinoDoc.Layers.Modify(toSyncSelreToLayer.Value, rhinoLayerInCollectionIndex, true);

                        var modifiedLayer = rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex);
                        // The material is assigned to the layer re-fetched after Modify.
                        modifiedLayer.RenderMaterial = selreToModel.SyncRenderMaterial(renderMaterial, bakeSettings);
                        
                        // Registers the pairing so that the Contains check above short-circuits
                        // the next sync.
                        selreToModel.LayerTable.AddOrUpdate(rhinoLayerInCollection, toSyncSelreToLayer, true);
                        return rhinoLayerInCollectionIndex;

                    case ResolveDuplicateNameMethod.AddSuffix:
                        throw new NotImplementedException("Adding suffixes to Layers is not implemented yet.");

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The parent of "Site::Walls::Outer" is "Site::Walls"; the result is empty for a
            // top-level layer.
            var parentLayerName = Layer.GetParentName(toSyncSelreToLayer.FullPath);
            if (string.IsNullOrEmpty(parentLayerName))
            {
                // no parent Layers in this instance, just add it
                toSyncSelreToLayer.Value.ParentLayerId = Guid.Empty;
                // A top-level layer is added by leaf name and color, and its remaining attributes
                // are then copied onto the new entry.
                rhinoLayerInCollectionIndex = rhinoDoc.Layers.Add(Layer.GetLeafName(toSyncSelreToLayer.FullPath),
                    toSyncSelreToLayer.Value.Color);
                if (rhinoLayerInCollectionIndex == -1)
                {
                    // Add returns -1 when it fails, which is reported as a SelreToException.
                    throw SelreToException.CouldNotCreateLayer(Value);
                }

                var newRhinoLayer = rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex);
                newRhinoLayer.CopyAttributesFrom(toSyncSelreToLayer.Value);
                
                if(renderMaterial is not null)
                {
                    var syncedRenderMaterial = selreToModel.SyncRenderMaterial(this.renderMaterial, bakeSettings);
                    newRhinoLayer = rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex);
                    newRhinoLayer.RenderMaterial = syncedRenderMaterial;
                }
            }
            else
            {
                // parent layer(s) exist(s) -> check for them
                var parentLayerfullPathInCollectionIndex = rhinoDoc.Layers.FindByFullPath(parentLayerName, -1);
                if (parentLayerfullPathInCollectionIndex == -1)
                {
                    // Missing parents are created by recursing with a path-only layer; syncing
                    // "A::B::C" into an empty document creates A, then A::B, and then C.
                    parentLayerfullPathInCollectionIndex = new SelreToLayer(parentLayerName).SyncToDocument(rhinoDoc, bakeSettings);
                }
                // The new layer is linked to its parent by Id and added with the name set from the
                // leaf of its path.
                toSyncSelreToLayer.Value.ParentLayerId = rhinoDoc.Layers.FindIndex(parentLayerfullPathInCollectionIndex).Id;
                rhinoLayerInCollectionIndex = rhinoDoc.Layers.Add(toSyncSelreToLayer.Value);
                rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex).RenderMaterial = selreToModel.SyncRenderMaterial(renderMaterial, bakeSettings);
            }
            
            // The new layer is registered against this wrapper, or against the substitute, so that
            // later syncs return its index directly.
            selreToModel.LayerTable.AddOrUpdate(rhinoDoc.Layers.FindIndex(rhinoLayerInCollectionIndex), 
                toSyncSelreToLayer, true);
            return rhinoLayerInCollectionIndex;
        }
    }
}
