/*
 * Keeps one SelreToModel per open RhinoDoc (live models) and one per external file path (reference
 * models), creating each on first request. Live models are kept current by a SelreToEventHandler
 * that subscribes to Rhino table and render-content events and forwards each event to the model of
 * the document it names. Events raised while a command runs, active-document switches and newly
 * attached worksession models are queued and replayed on the next Rhino idle call. Reference
 * models are read through a temporary headless document and reused until the file's last write
 * time passes the stored read time. Nothing is subscribed until Initialize runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Geometry.Collections;
using Rhino.Runtime;
using Rhino.Collections;
using Rhino.DocObjects.Tables;

using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Attributes;

namespace SelreTo.Types
{
    internal static class GlobalModelReference 
    {
        #region ReferenceManager
        /// <summary>
        /// The single handler instance, created by Initialize; its constructor performs the event
        /// subscriptions.
        /// </summary>
        private static SelreToEventHandler selreToEventHandler;

        /// <summary>
        /// Live models keyed by the document object; entries are added on first lookup or when a
        /// document becomes active, and removed only by RemoveLiveModel.
        /// </summary>
        private static Dictionary<RhinoDoc, SelreToModel> liveDictionary = new Dictionary<RhinoDoc, SelreToModel>();
        /// <summary>
        /// Reference models keyed by the file path string exactly as passed, so two spellings of
        /// one path get separate entries; only successful imports are stored here.
        /// </summary>
        private static Dictionary<string, SelreToModel> referenceDictionary = new Dictionary<string, SelreToModel>();

        public static void Initialize()
        {
            selreToEventHandler = new SelreToEventHandler();
        }

        /// <summary>
        /// Each read creates a model for RhinoDoc.ActiveDoc if it has none yet, so reading this
        /// property can add an entry to the live dictionary.
        /// </summary>
        public static SelreToModel ActiveModel { get { return GetOrLoadSelreToModel(RhinoDoc.ActiveDoc); } }

        /// <summary>
        /// The empty model is registered before CopyFromReference fills it, so any lookup of the
        /// same document made during the copy finds this instance. Dictionary.Add throws
        /// ArgumentException for a document that is already registered, which is why callers check
        /// first.
        /// </summary>
        internal static SelreToModel AddLiveModel(RhinoDoc rhinoDoc, bool cacheGeometry)
        {
            SelreToModel selreToModel = new SelreToModel();
            liveDictionary.Add(rhinoDoc, selreToModel);
            selreToModel.CopyFromReference(rhinoDoc, cacheGeometry);
            return selreToModel;
        }

        /// <summary>
        /// cacheGeometry only matters when a model is created here; an existing model is returned
        /// as it is, whatever the flag.
        /// </summary>
        internal static SelreToModel GetOrLoadSelreToModel(RhinoDoc rhinoDoc, bool cacheGeometry = false)
        {
            // if the RhinoDoc has no model yet, create one
            if (!liveDictionary.ContainsKey(rhinoDoc))
            {
                AddLiveModel(rhinoDoc, cacheGeometry);
            }
            
            return liveDictionary[rhinoDoc];
        }

        /// <summary>
        /// Removing a document that has no model does nothing.
        /// </summary>
        internal static void RemoveLiveModel(RhinoDoc rhinoDoc)
        {
            liveDictionary.Remove(rhinoDoc);
        }

        /// <summary>
        /// Throws FileNotFoundException when the path does not exist. A new or stale entry is
        /// rebuilt by importing the file into a headless document whose units are first set to the
        /// active document's, with scaling, so the import arrives at the active document's scale;
        /// the headless document is disposed once the model has been copied out.
        /// </summary>
        internal static SelreToModel GetReferenceModel(string filepath, bool cacheGeometry = false)
        {
            if (!File.Exists(filepath)) throw new FileNotFoundException();

            if (!referenceDictionary.ContainsKey(filepath))
            {
                RhinoDoc refDoc = RhinoDoc.CreateHeadless(null);

                if (RhinoDoc.ActiveDoc != null)
                {
                    refDoc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
                }

                bool imported = refDoc.Import(filepath);

                // add to dictionary
                SelreToModel selreToModel = new SelreToModel();
                selreToModel.CopyFromReference(refDoc, cacheGeometry);
                // A failed import still returns the possibly empty model but leaves no cache
                // entry, so the next call tries the file again.
                if (imported) referenceDictionary[filepath] = selreToModel;
                refDoc.Dispose();
                return selreToModel;
            }

            // if there is no change to the stored model, return the stored one
            DateTime storedModelTime = referenceDictionary[filepath].readTime;
            DateTime lastWriteTime = File.GetLastWriteTimeUtc(filepath);
            // Example: a model cached without geometry is reused for cacheGeometry false while the
            // file is unchanged, but a call with cacheGeometry true reloads it even if the file
            // has not been written since.
            if (lastWriteTime <= storedModelTime && (!cacheGeometry || referenceDictionary[filepath].isCached)) return referenceDictionary[filepath];

            RhinoDoc doc = RhinoDoc.CreateHeadless(null);

            if (RhinoDoc.ActiveDoc != null)
            {
                doc.AdjustModelUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem, true);
            }

            bool docImported = doc.Import(filepath);

            // Unlike the first-load branch, this one builds the model through the constructor that
            // takes the document.
            var referenceModel = new SelreToModel(doc, cacheGeometry);

            // If the reimport fails, the older cached entry is kept while the fresh, possibly
            // empty, model is returned.
            if (docImported) referenceDictionary[filepath] = referenceModel;
            doc.Dispose();

            return referenceModel;
        }

        internal static void DisposeAll()
        {
        }

        /// <summary>
        /// Only Material and InstanceDefinition are handled; the listed types throw
        /// NotImplementedException and any other value ArgumentOutOfRangeException. Reference
        /// models are never searched.
        /// </summary>
        internal static List<string> GetAllComponentNames(ModelComponentType componentType, bool ActiveOnly = false)
        {
            HashSet<string> names = new HashSet<string>();

            List<string> values = new List<string>();

            switch (componentType)
            {
                case ModelComponentType.Unset:
                case ModelComponentType.Image:
                case ModelComponentType.TextureMapping:
                case ModelComponentType.LinePattern:
                case ModelComponentType.Layer:
                case ModelComponentType.Group:
                case ModelComponentType.TextStyle:
                case ModelComponentType.DimStyle:
                case ModelComponentType.RenderLight:
                case ModelComponentType.HatchPattern:
                case ModelComponentType.ModelGeometry:
                case ModelComponentType.HistoryRecord:
                case ModelComponentType.Mixed:
                    throw new NotImplementedException(string.Format("Component type '{0}' has not been implemented.", componentType));

                case ModelComponentType.Material:

                    // Reading ActiveModel registers the active document, so the loop below visits
                    // it again; the set removes those repeats. Example: active names {A, B} plus
                    // another live document with {B, C} collect as A, B, A, B, B, C and come back
                    // as A, B, C.
                    values.AddRange(ActiveModel.MaterialTable.GetNames(ModelComponentType.Material));
                    if (ActiveOnly) break;
                    foreach (var m in liveDictionary.Values)
                    {
                        values.AddRange(m.MaterialTable.GetNames(ModelComponentType.Material));
                    }
                    break;

                case ModelComponentType.InstanceDefinition:
                    
                    values.AddRange(ActiveModel.InstanceDefinitionTable.GetNames(componentType));
                    if (ActiveOnly) break;
                    foreach (var m in liveDictionary.Values)
                    {
                        values.AddRange(m.InstanceDefinitionTable.GetNames(componentType));
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException("componentType", componentType, null);
            }

            foreach (string v in values)
            {
                names.Add(v);
            }

            return names.ToList();
        }
        #endregion

        /// <summary>
        /// Owns the Rhino event subscriptions for live models and a first-in, first-out queue of
        /// events deferred to idle time.
        /// </summary>
        internal class SelreToEventHandler
        {
            #region members
            private EventHandler<DimStyleTableEventArgs> m_dimStyleEvent;
            private EventHandler<MaterialTableEventArgs> m_materialEvent;
            private EventHandler<LayerTableEventArgs> m_layerTableEvent;
            private EventHandler<InstanceDefinitionTableEventArgs> m_instanceDefinitionTableEvent;

            private EventHandler<DocumentEventArgs> m_activeDocumentChanged;
            private EventHandler m_idle;

            private EventHandler<DocumentEventArgs> m_DocClosed;

            private EventHandler m_renderContent;

            /// <summary>
            /// The kind of the entry OnIdle is currently replaying; UnhookRhinoIdle resets it to
            /// None.
            /// </summary>
            private EventType m_EventType;
            private EventArgs m_EventArgs;
            /// <summary>
            /// Each entry pairs an event kind with its original arguments; OnIdle casts the
            /// arguments by the kind, so the two must match when enqueued.
            /// </summary>
            private readonly Queue<KeyValuePair<EventType, EventArgs>> m_pendingEvents = new Queue<KeyValuePair<EventType, EventArgs>>();
            #endregion

            internal SelreToEventHandler()
            {
                HookRhinoEvents();
            }

            /// <summary>
            /// Table and render-content events go straight to the model of the document they name,
            /// while active-document switches only go through the idle queue.
            /// </summary>
            private void HookRhinoEvents()
            {
                if (m_activeDocumentChanged == null)
                {
                    RhinoDoc.ActiveDocumentChanged += (m_activeDocumentChanged = OnDocumentChanged);
                }

                #region temporary model events
                if (m_dimStyleEvent == null)
                {
                    Rhino.RhinoDoc.DimensionStyleTableEvent += OnDimStyleEvent;
                }

                if (m_materialEvent == null)
                {
                    Rhino.RhinoDoc.MaterialTableEvent += OnMaterialEvent;
                }

                if (m_renderContent == null)
                {
                    RenderContent.ContentAdded += OnRenderMaterialEvent;
                    RenderContent.ContentDeleted += OnRenderMaterialEvent;
                    RenderContent.ContentChanged += OnRenderMaterialEvent;
                    RenderContent.ContentRenamed += OnRenderMaterialEvent;
                }

                if (m_layerTableEvent == null)
                {
                    RhinoDoc.LayerTableEvent += OnLayerEvent;
                }

                if (m_instanceDefinitionTableEvent == null)
                {
                    RhinoDoc.InstanceDefinitionTableEvent += OnInstanceDefinitionTableEvent;
                }

                if (m_DocClosed == null)
                {
                    // Runs DisposeAll when the application raises Closing.
                    RhinoApp.Closing += OnDocumentClosed;
                }
                #endregion
            }

            #region EventHandler delegate members

            /// <summary>
            /// Every handler here ignores events raised while a document is still opening. During a
            /// running command, instance definition changes are queued and applied at idle rather
            /// than mid-command.
            /// </summary>
            internal void OnInstanceDefinitionTableEvent(object sender, InstanceDefinitionTableEventArgs e)
            {
                if (e.Document.IsOpening) return;

                if (e.Document.IsCommandRunning)
                {
                    HookRhinoIdle(EventType.InstanceDefinition, e);
                }
                else
                    GlobalModelReference.GetOrLoadSelreToModel(e.Document).OnInstanceDefinitionEvent(sender, e);
            }

            internal void OnLayerEvent(object sender, LayerTableEventArgs e)
            {
                if (e.Document.IsOpening) return;

                // A newly added reference layer whose full path ends in ".3dm" marks an attached
                // worksession model; the worksession update is queued, but the layer event itself
                // is still forwarded at once below.
                if (e.NewState.FullPath != null 
                    && e.NewState.FullPath.EndsWith(".3dm") 
                    && e.NewState.IsReference 
                    && e.EventType.Equals(LayerTableEventType.Added)
                    )
                {
                    HookRhinoIdle(EventType.WorksessionModelAdded, e);
                }

                GlobalModelReference.GetOrLoadSelreToModel(e.Document).OnLayerEvent(sender, e);
            }

            internal void OnMaterialEvent(object sender, MaterialTableEventArgs e)
            {
                if (e.Document.IsOpening) return;

                GlobalModelReference.GetOrLoadSelreToModel(e.Document).OnMaterialEvent(sender, e);
            }

            internal void OnRenderMaterialEvent(object sender, RenderContentEventArgs e)
            {
                if (e.Document.IsOpening) return;

                GlobalModelReference.GetOrLoadSelreToModel(e.Document).OnRenderMaterialEvent(sender, e);
            }

            internal void OnDimStyleEvent(object sender, DimStyleTableEventArgs e)
            {
                if (e.Document.IsOpening) return;

                GlobalModelReference.GetOrLoadSelreToModel(e.Document).OnDimStyleTableEvent(sender, e);
            }

            /// <summary>
            /// The switch is only queued; the live model for the new document is created on the
            /// next idle call.
            /// </summary>
            private void OnDocumentChanged(object sender, DocumentEventArgs e)
            {
                HookRhinoIdle(EventType.DocumentChanged, e);
            }

            private void OnDocumentClosed(object sender, EventArgs eventArgs)
            {
                GlobalModelReference.DisposeAll();
            }

            #endregion
            private void UnHookRhinoEvents()
            {
                if (m_activeDocumentChanged != null)
                {
                    RhinoDoc.ActiveDocumentChanged -= m_activeDocumentChanged;
                    m_activeDocumentChanged = null;
                }
                if (m_dimStyleEvent != null)
                {
                    RhinoDoc.DimensionStyleTableEvent -= m_dimStyleEvent;
                    m_dimStyleEvent = null;
                }

                if (m_materialEvent != null)
                {
                    RhinoDoc.MaterialTableEvent -= m_materialEvent;
                    m_materialEvent = null;
                }

                if (m_layerTableEvent != null)
                {
                    RhinoDoc.LayerTableEvent -= m_layerTableEvent;
                    m_layerTableEvent = null;
                }
                if (m_instanceDefinitionTableEvent != null)
                {
                    RhinoDoc.InstanceDefinitionTableEvent -= m_instanceDefinitionTableEvent;
                    m_instanceDefinitionTableEvent = null;
                }
            }

            /// <summary>
            /// Enqueues every event but subscribes to Idle only once, so later events join the same
            /// queue until OnIdle drains it.
            /// </summary>
            private void HookRhinoIdle(EventType eventType, EventArgs e)
            {
                m_pendingEvents.Enqueue(new KeyValuePair<EventType, EventArgs>(eventType, e));
                if (m_idle == null)
                {
                    RhinoApp.Idle += (m_idle = OnIdle);
                }
            }
            
            private void UnhookRhinoIdle()
            {
                m_EventType = EventType.None;
                if (m_idle != null)
                {
                    RhinoApp.Idle -= m_idle;
                    m_idle = null;
                }
            }

            /// <summary>
            /// Drains the whole queue in arrival order within one idle call, then unsubscribes in
            /// finally even if a handler throws; entries left after a throw stay queued until the
            /// next HookRhinoIdle call subscribes again.
            /// </summary>
            private void OnIdle(object sender, EventArgs e)
            {
                //try-finally to always unhook event after a single call
                try
                {
                    while (m_pendingEvents.Count > 0)
                    {
                        // Peek and then Dequeue read the key and value of the same front entry.
                        m_EventType = m_pendingEvents.Peek().Key;
                        m_EventArgs = m_pendingEvents.Dequeue().Value;
                        switch (m_EventType)
                        {
                            case EventType.None:
                                //do nothing
                                break;
                            case EventType.DocumentChanged:
                                DocumentEventArgs docEventArgs = (DocumentEventArgs)m_EventArgs;

                                // A switch to no document is skipped, and an already registered
                                // document keeps its existing model.
                                if (docEventArgs.Document != null)
                                {
                                    if (!liveDictionary.ContainsKey(docEventArgs.Document))
                                    {
                                        GlobalModelReference.AddLiveModel(docEventArgs.Document, false);
                                    }
                                }
                                break;
                            case EventType.Material:
                                MaterialTableEventArgs materialEventArgs = (MaterialTableEventArgs)m_EventArgs;
                                GlobalModelReference.GetOrLoadSelreToModel(materialEventArgs.Document).OnMaterialEvent(sender, materialEventArgs);
                                break;
                            case EventType.Layer:
                                LayerTableEventArgs layerEventArgs = (LayerTableEventArgs)m_EventArgs;
                                GlobalModelReference.GetOrLoadSelreToModel(layerEventArgs.Document).OnLayerEvent(sender, layerEventArgs);
                                break;
                            case EventType.DimStyle:
                                DimStyleTableEventArgs dimStyleEventArgs = (DimStyleTableEventArgs)m_EventArgs;
                                GlobalModelReference.GetOrLoadSelreToModel(dimStyleEventArgs.Document).OnDimStyleTableEvent(sender, dimStyleEventArgs);
                                break;
                            case EventType.InstanceDefinition:
                                InstanceDefinitionTableEventArgs instanceDefinitionEventArgs = (InstanceDefinitionTableEventArgs)m_EventArgs;
                                GlobalModelReference.GetOrLoadSelreToModel(instanceDefinitionEventArgs.Document).OnInstanceDefinitionEvent(sender, instanceDefinitionEventArgs);
                                break;
                            case EventType.WorksessionModelAdded:
                                // Uses whichever document is active when idle fires, not the
                                // document from the queued layer event.
                                GlobalModelReference.ActiveModel.UpdateAfterAddingWorksession(RhinoDoc.ActiveDoc);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                finally
                {
                    UnhookRhinoIdle();
                }
                
            }
        }
    
    }
}
