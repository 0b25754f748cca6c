using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using GH_IO.Serialization;
using System.IO;
using Grasshopper.Kernel.Parameters;
using Rhino.DocObjects;

namespace SelreTo.Types.Blocks
{
    /// <summary>
    /// SelreTo wrapper around <see cref="InstanceDefinition"/> geometry.
    /// </summary>
    public class SelreToInstanceDefinition : SelreToModelComponent<InstanceDefinition>, IGH_Goo, GH_ISerializable, IGH_PreviewData
    {

        #region Properties

        /// <summary>
        /// A dummy SelreToBlock based on an instance of this definition, for use in bounding box calculation and preview drawing.
        /// </summary>
        private SelreToBlock _identityBlock;
        /// <summary>
        /// This is an identity-transform instance created on first use and used for bounds and
        /// preview drawing.
        /// </summary>
        private SelreToBlock identityBlock
        {
            get => _identityBlock ?? (_identityBlock = new SelreToBlock(this, Transform.Identity));
            set => _identityBlock = value;
        }

        /// <summary>
        /// Newly assigned identifier. Not the same as an underlying <see cref="InstanceDefinition"/> <see cref="Rhino.Runtime.CommonObject.Id"/>.
        /// </summary>
        /// <remarks>Do not allow this property to be settable.</remarks>
        public Guid Id { get; }

        /// <summary>
        /// The location of the rhino file this definition was created from.
        /// </summary>
        public string SourceArchive { get; set; }

        /// <summary>
        /// The name of this definition
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The index of this definition in the Rhino document, -1 if it is not there.
        /// </summary>
        public int Index { get; set; } = -1;

        /// <summary>
        /// How to handle the geometry of this <see cref="InstanceDefinition"/> if its SourceArchive is set.
        /// </summary>
        public InstanceDefinitionUpdateType UpdateType { get; }

        /// <summary>
        /// How to handle the layer information of contained geometry in this <see cref="InstanceDefinition"/> if its SourceArchive is set.
        /// </summary>
        private InstanceDefinitionLayerStyle LayerStyle { get; }

        /// <summary>
        /// Whether this definition's <see cref="Id"/> matches anything in the current RhinoDoc.
        /// </summary>
        public bool IsInDocument
            => RhinoDoc.ActiveDoc != null && GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc).InstanceDefinitionTable.Contains(this);

        /// <summary>
        /// Whether this definition's <see cref="Id"/> matches anything in the specified RhinoDoc.
        /// </summary>
        /// <param name="rhinoDoc"></param>
        /// <returns></returns>
        public bool IsSynced(RhinoDoc rhinoDoc) => GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc).InstanceDefinitionTable.Contains(this);

        /// <summary>
        /// Whether this definition is valid.
        /// </summary>
        public override bool IsValid => true;


        /// <summary>
        /// The reason this definition is not valid, or if IsValid, then none
        /// </summary>
        string IGH_Goo.IsValidWhyNot => IsValid ? string.Empty : $"This {TypeName} is not valid, but I don't know why.";

        /// <summary>
        /// The name of this type of SelreTo object, for use in printing errors and user messages
        /// </summary>
        public override string TypeName => "SelreToInstanceDefinition";

        /// <summary>
        /// The common name of everything selreTo wraps
        /// </summary>
        public override string TypeDescription => "SelreTo Block Definition";

        /// <summary>
        /// The string representation of this object, for use in user messaging.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Block Definition: {Name}{(IsInDocument ? "" : "*")}";
        }

        #endregion

        internal List<SelreToAttributedGeometry> AttributedGeos = new List<SelreToAttributedGeometry>(); // required for refreshing the instanceDefinitions if the source file changes
        private DateTime _lastRefresh = DateTime.Now;

        #region Constructors

        internal SelreToInstanceDefinition()
        {
            Id = Guid.NewGuid();
            SourceArchive = string.Empty;
            Name = string.Empty;
        }

        /// <summary>
        /// Create an SelreToInstanceDefinition from aline RhinoInstanceDefinition
        /// </summary>
        /// <param name="instanceDefinition"></param>
        /// <param name="sourceRhinoDoc"></param>
        internal SelreToInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceRhinoDoc)
        {
            Id = Guid.NewGuid();
            // For example, "Parts.3dm : Bolt" yields "Bolt". A name without that separator is kept
            // whole.
            var s = instanceDefinition.Name.Split(new string[] { ".3dm : " }, StringSplitOptions.RemoveEmptyEntries); // handle the case of SourceArchive being not emnpty and ensure name is correct
            Name = s[s.Length - 1];

            // A null archive becomes an empty string. Interning makes equal paths share one string
            // instance.
            SourceArchive = string.Intern(instanceDefinition.SourceArchive ?? "");
            UpdateType = instanceDefinition.UpdateType;
            LayerStyle = instanceDefinition.LayerStyle;

            m_value = instanceDefinition;
            
            // Geometry is read immediately from the source document, and any invalid member
            // throws.
            LoadGeometry(sourceRhinoDoc);
        }

        /// <summary>
        /// Copy an existing SelreToInstanceDefinition
        /// </summary>
        /// <param name="efInstanceDefinition"></param>
        public SelreToInstanceDefinition(SelreToInstanceDefinition efInstanceDefinition)
        {
            Id = efInstanceDefinition.Id;
            Name = efInstanceDefinition.Name;
            SourceArchive = string.Intern(efInstanceDefinition.SourceArchive);
            UpdateType = efInstanceDefinition.UpdateType;
            // The member list is shared by reference with the source, and m_value and Index are
            // not copied (Index stays -1).
            AttributedGeos = efInstanceDefinition.AttributedGeos;
            LayerStyle = efInstanceDefinition.LayerStyle;
        }

        /// <summary>
        /// Create a SelreToInstanceDefinition from Geometry, Attribute(data), name and plane
        /// </summary>
        /// <param name="geometricGoos"></param>
        /// <param name="selreToDatas"></param>
        /// <param name="blockName"></param>
        /// <param name="basePlane"></param>
        public SelreToInstanceDefinition(List<IGH_GeometricGoo> geometricGoos, List<SelreToData> selreToDatas, string blockName, Plane basePlane)
        {
            // No data gives each item fresh data, and one item is applied to all geometry.
            // Otherwise the counts must match: 3 geometries with 2 data items throws.
            if (selreToDatas.Count > 1 && !(selreToDatas.Count == geometricGoos.Count))
            {
                throw new ArgumentException("If there is more than one Attribute input, " +
                                            "then it must be the same length as the Geometry input");
            }

            Id = Guid.NewGuid();
            Name = blockName;
            SourceArchive = string.Empty;
            UpdateType = InstanceDefinitionUpdateType.Static;
            for (var i = 0; i < geometricGoos.Count; i++)
            {
                var data = selreToDatas.Count > 0 ? new SelreToData(selreToDatas[selreToDatas.Count > 1 ? i : 0]): new SelreToData();
                if (!geometricGoos[i].IsValid) throw SelreToException.InvalidObjectException(geometricGoos[i].IsValidWhyNot);
                // Maps base-plane coordinates onto world XY, so the base plane's origin becomes
                // the block origin. With an unrotated plane at (10,0,0), a point at (12,0,0) ends
                // up at (2,0,0).
                AttributedGeos.Add(new SelreToAttributedGeometry(((IGH_GeometricGoo)geometricGoos[i].Duplicate()).Transform(Transform.ChangeBasis(Plane.WorldXY, basePlane)), data));
            }
        }

        /// <summary>
        /// Create an SelreToInstaneDefinition from a Filepath of a .3dm file
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="EmbeddedAlso"></param>
        /// <param name="layerTypeIsReference"></param>
        public SelreToInstanceDefinition(string filepath, bool EmbeddedAlso = false, bool layerTypeIsReference = false)
        {
            AttributedGeos = new List<SelreToAttributedGeometry>();
            _lastRefresh = DateTime.Now;
            // Geometry comes from the cached reference model rather than from opening the file
            // here.
            var cachedModel = GlobalModelReference.GetReferenceModel(filepath, true);
            AttributedGeos = cachedModel.cachedGeoDict.Values.ToList();
            Id = Guid.NewGuid();
            Name = Path.GetFileNameWithoutExtension(filepath);
            SourceArchive = string.Intern(filepath);
            UpdateType = EmbeddedAlso ? InstanceDefinitionUpdateType.LinkedAndEmbedded : InstanceDefinitionUpdateType.Linked;
            LayerStyle = layerTypeIsReference
                ? InstanceDefinitionLayerStyle.Reference
                : InstanceDefinitionLayerStyle.Active;
        }

        internal void Refresh()
        {
            // Reloads at most once every 30 seconds. For example, a refresh at 10:00:00 makes a
            // call at 10:00:20 return without reloading.
            var comp = DateTime.Compare(_lastRefresh.AddSeconds(30), DateTime.Now);

            if (comp >= 0) return;
            // Only definitions with a source archive can be reloaded.
            if (string.IsNullOrEmpty(SourceArchive)) return;
            var headlessDoc = RhinoDoc.CreateHeadless(SourceArchive);
            // A new list is assigned rather than the old one cleared, so copies sharing the old
            // list keep the old geometry.
            AttributedGeos = new List<SelreToAttributedGeometry>();
            foreach (var rhobj in headlessDoc.Objects)
            {
                var geo = Utilities.Convert.RhinoObjectToGeoGoo(rhobj, headlessDoc);
                var selreto_data = new SelreToData(rhobj, headlessDoc);
                AttributedGeos.Add(new SelreToAttributedGeometry(geo, selreto_data));
            }
            _lastRefresh = DateTime.Now;
            headlessDoc.Dispose();
        }

        internal void LoadGeometry(RhinoDoc sourceRhinoDoc)
        {
            if (m_value == null) return;           
            // The lookup uses the wrapped definition's Rhino Id, not this wrapper's Id.
            var selreto_instanceDefinition = sourceRhinoDoc.InstanceDefinitions.FindId(m_value.Id);
            AttributedGeos = new List<SelreToAttributedGeometry>();
            foreach (var rhobj in selreto_instanceDefinition.GetObjects())
            {
                var geo = Utilities.Convert.RhinoObjectToGeoGoo(rhobj, sourceRhinoDoc);
                var selreto_data = new SelreToData(rhobj, sourceRhinoDoc);
                if (!geo.IsValid)
                    throw SelreToException.InvalidObjectException(geo.IsValidWhyNot);
                AttributedGeos.Add(new SelreToAttributedGeometry(geo, selreto_data));
            }
        }

        #endregion

        #region Methods

        private int OverwriteDefinition(InstanceDefinition documentDefinition, RhinoDoc rhinoDoc)
        {
            var model = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            var documentDefinitionIndex = documentDefinition.Index;
            if (!string.IsNullOrEmpty(SourceArchive))
            {
                // A linked definition is reloaded from its file, then its archive settings and
                // layer style are reapplied.
                rhinoDoc.InstanceDefinitions.UpdateLinkedInstanceDefinition(documentDefinitionIndex, SourceArchive, true, true);
                rhinoDoc.InstanceDefinitions.ModifySourceArchive(documentDefinitionIndex, FileReference.CreateFromFullPath(SourceArchive), UpdateType, false);
                rhinoDoc.InstanceDefinitions.FindId(documentDefinition.Id).LayerStyle = LayerStyle;
                documentDefinitionIndex = model.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this, true);
                return documentDefinitionIndex;
            }

            // Unpacking happens before the archive is destroyed and the geometry replaced. Nested
            // definitions are synced with Overwrite whatever the caller asked for.
            var (geometryBases, objectAttributesList) = UnpackForEmbeddedBlock(rhinoDoc, ResolveDuplicateNameMethod.Overwrite);
            rhinoDoc.InstanceDefinitions.DestroySourceArchive(documentDefinition, true);
            rhinoDoc.InstanceDefinitions.ModifyGeometry(documentDefinition.Index, geometryBases, objectAttributesList);
            model.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this, true);
            return documentDefinitionIndex;
        }

        internal int SyncToDocument(RhinoDoc rhinoDoc, ResolveDuplicateNameMethod duplicateResolution)
        {

            var model = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            // A definition already tracked in this document returns its index without changing the
            // document.
            if (model.InstanceDefinitionTable.Contains(this)) return model.InstanceDefinitionTable.GetIndex(this);

            var documentDefinition = rhinoDoc.InstanceDefinitions.Find(Name);

            // Only a non-reference definition with the same name counts as a conflict; a reference
            // definition falls through and a new one is added.
            if (documentDefinition is { IsReference: false })
            {
                switch (duplicateResolution)
                {
                    case ResolveDuplicateNameMethod.ThrowError:
                        throw SelreToException.DuplicateComponentName(documentDefinition);
                    case ResolveDuplicateNameMethod.Overwrite:
                        return OverwriteDefinition(documentDefinition, rhinoDoc);
                    case ResolveDuplicateNameMethod.UseExisting:
                        // Binds this wrapper to the existing document definition and leaves that
                        // definition's geometry as it is.
                        model.InstanceDefinitionTable.AddOrUpdate(documentDefinition, this, false);
                        return documentDefinition.Index;
                    case ResolveDuplicateNameMethod.AddSuffix:
                        throw SelreToException.MissingFeatureException("Adding suffixes to Block Names");
                    default:
                        throw new ArgumentOutOfRangeException(nameof(duplicateResolution), duplicateResolution, null);
                }
            }

            var currentName = Name;
            // add info for EmbeddedBlock source archive.
            if (!string.IsNullOrEmpty(SourceArchive))
            {

                var index = rhinoDoc.InstanceDefinitions.Add(Path.GetFileName(Name), string.Empty, Point3d.Origin, new List<GeometryBase> { (new Sphere(Plane.WorldXY, 1)).ToBrep() }); // give the .3dm file a tiny sphere as a dummy geometry
                var linkedDefinition = rhinoDoc.InstanceDefinitions.Find(Name);
                var added = rhinoDoc.InstanceDefinitions.ModifySourceArchive(index, SourceArchive, UpdateType, false);
                linkedDefinition.LayerStyle = LayerStyle;
                model.InstanceDefinitionTable.AddOrUpdate(linkedDefinition, this, true);
                Name = currentName;
                return index;
            }

            // An empty definition is rejected only when there is no active document.
            if (AttributedGeos.Count == 0)
            {
                if (RhinoDoc.ActiveDoc == null)
                {
                    throw SelreToException.InstanceDefinitionNotFoundException(this);
                }
            }

            // Nested definitions are synced during unpacking, so they exist before the references
            // to them are built.
            var (geometry, objectAttributes) = UnpackForEmbeddedBlock(rhinoDoc, duplicateResolution);

            var embeddedIndex = rhinoDoc.InstanceDefinitions.Add(Name, string.Empty, Point3d.Origin, new List<GeometryBase> { (new Sphere(Plane.WorldXY, 1)).ToBrep() }); // give the block a tiny sphere as a dummy geometry
            var geometryModified = rhinoDoc.InstanceDefinitions.ModifyGeometry(embeddedIndex, geometry, objectAttributes);
            if (embeddedIndex == -1)
            {
                throw SelreToException.InstanceDefinitionNotCreated(Name);
            }

            var embeddedDefinition = rhinoDoc.InstanceDefinitions.Find(Name);
            model.InstanceDefinitionTable.AddOrUpdate(embeddedDefinition, this, true);

            // The preview instance is pointed back at this definition.
            identityBlock.SelreToInstanceDefinition = this;
            Name = currentName;
            return embeddedIndex;
        }

        private (List<GeometryBase> geometryBases, List<ObjectAttributes> objectAttributesList)
            UnpackForEmbeddedBlock(RhinoDoc rhinoDoc, ResolveDuplicateNameMethod duplicateResolution)
        {
            var embeddedBlockGeometryList = new List<GeometryBase>();
            var embeddedBlockAttributesList = new List<ObjectAttributes>();

            foreach (var geometry in AttributedGeos)
            {
                GeometryBase geo;
                // A nested block becomes an instance reference to its synced definition, keeping
                // its own transform.
                if (geometry.Value is SelreToBlock block)
                {
                    // index the <see cref="SelreToInstanceDefinition"/> into the Rhino document as an <see cref="InstanceDefinition"/>
                    var definitionIndex = block.SelreToInstanceDefinition.SyncToDocument(rhinoDoc,
                        duplicateResolution);
                    var definition = rhinoDoc.InstanceDefinitions[definitionIndex];
                    geo = new InstanceReferenceGeometry(definition.Id, block.xForm);
                }
                else
                {
                    geo = GH_Convert.ToGeometryBase(geometry.Value);
                    if (geo == null && geometry.Value is ISelreToGeometricGoo goo)
                        geo = goo.Geometry;
                    if (geo is AnnotationBase annotationBase)
                    {
                        // Dimension styles always reuse an existing style of the same name,
                        // whatever resolution the caller chose.
                        annotationBase.DimensionStyleId =
                            Utilities.Annotations.SyncDimensionStyle(annotationBase.DimensionStyle,
                            rhinoDoc, ResolveDuplicateNameMethod.UseExisting).Id;
                    }
                }
                try
                {
                    if (geo == null) throw new InvalidCastException($"selreTo could not get geometry from block '{Name}'");
                    embeddedBlockGeometryList.Add(geo);
                    // Attributes are synced into the document before they are collected.
                    geometry.SelreToData.SyncToDocument(rhinoDoc, null);
                    embeddedBlockAttributesList.Add(geometry.SelreToData.Attributes);
                }
                catch (Exception e)
                {
                    // Any failure is rethrown with the block name; only the original message is
                    // kept.
                    throw new ApplicationException("selreTo could not create Embedded Block: " + Name + ", with error: " + e.Message);
                }
            }
            return (embeddedBlockGeometryList, embeddedBlockAttributesList);
        }

        #endregion
        #region IGH_Goo interface implementation

        /// <summary>
        /// The copy keeps the same Id.
        /// </summary>
        IGH_Goo IGH_Goo.Duplicate() => new SelreToInstanceDefinition(this);

        IGH_GooProxy IGH_Goo.EmitProxy() => null;

        bool IGH_Goo.CastFrom(object source)
        {
            return false;
        }

        bool IGH_Goo.CastTo<T>(out T target)
        {
            // True for SelreToBlock and any type it is assignable to, such as object. Each cast
            // yields a new identity-transform instance.
            if (typeof(T).IsAssignableFrom(typeof(SelreToBlock)))
            {
                // this object can cast to SelreToBlock, so we need to cast it to that object
                var value = new SelreToBlock(this, Transform.Identity);
                target = (T)(object)(value);
                return true;
            }
            target = default;
            return false;
        }

        object IGH_Goo.ScriptVariable()
        {
            return this;
        }
        #endregion

        #region GH_ISerializable interface implementation

        bool GH_ISerializable.Write(GH_IWriter writer)
        {
            return true;
        }

        bool GH_ISerializable.Read(GH_IReader reader)
        {
            return true;
        }
        #endregion

        #region IGH_PreviewData interface implementation
        /// <summary>
        /// Bounds and drawing delegate to the identity-transform instance.
        /// </summary>
        public BoundingBox ClippingBox => identityBlock.ClippingBox;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            identityBlock.DrawViewportWires(args);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            identityBlock.DrawViewportMeshes(args);
        }

        #endregion
    }
}
