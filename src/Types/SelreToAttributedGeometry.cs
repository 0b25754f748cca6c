/*
 * Wraps a Grasshopper geometric goo together with a SelreToData record of Rhino object attributes,
 * so geometry can travel through Grasshopper with its attributes and its source object id. The
 * inner geometry lives in m_value, and its own ReferenceID is cleared whenever it is duplicated.
 * The source id is kept separately in RememberedId, which ReferenceID and IsReferencedGeometry
 * read. Preview, bounding box, loading and geometric operations forward to the inner goo. Baking
 * uses the stored attributes instead of the ones passed in, and the user-string and path getters
 * forward to SelreToData.
 */
using GH_IO.Serialization;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using Convert = SelreTo.Utilities.Convert;

namespace SelreTo.Types
{
    // https://developer.rhino3d.com/guides/grasshopper/espresso-custom-types/
    public class SelreToAttributedGeometry : GH_Goo<IGH_GeometricGoo>, IGH_BakeAwareData, IGH_PreviewData, IGH_GeometricGoo, ISelreToAttObject
    {
        // ISelreToAttObject members
        public SelreToData SelreToData { get; set; }

        /// <summary>
        /// Source object id, kept apart from the inner geometry's own ReferenceID; Guid.Empty means
        /// the geometry counts as attributed rather than referenced.
        /// </summary>
        internal Guid RememberedId { get; set; }

        internal SelreToAttributedGeometry(IGH_GeometricGoo ighGeometricGoo, SelreToData selreToData)
        {
            RememberedId = ighGeometricGoo.ReferenceID;
            // An already attributed input is unwrapped so wrappers do not nest; its inner goo is
            // reused as is, not duplicated.
            SelreToAttributedGeometry attributedGeometry = ighGeometricGoo as SelreToAttributedGeometry;
            if (attributedGeometry != null)
            {
                m_value = attributedGeometry.m_value;
            }
            else
            {
                // Other input is duplicated and the copy's ReferenceID cleared, so the inner goo
                // carries no document link and only RememberedId records the source.
                m_value = ighGeometricGoo.DuplicateGeometry();
                m_value.ReferenceID = Guid.Empty;
            }
            
            // A new SelreToData is built from the given one instead of storing the caller's
            // instance.
            SelreToData = new SelreToData(selreToData);
        }

        public SelreToAttributedGeometry(Guid referenceGuid, RhinoDoc rhinoDoc)
        {
            var rhinoObject = rhinoDoc.Objects.FindId(referenceGuid);
            RememberedId = referenceGuid;
            // The object is looked up by id and converted; if the conversion yields an attributed
            // geometry, only its inner goo is kept.
            m_value = Convert.RhinoObjectToGeoGoo(rhinoObject, rhinoDoc);
            SelreToAttributedGeometry attributedGeometry = m_value as SelreToAttributedGeometry;
            if(attributedGeometry != null) m_value = attributedGeometry.m_value;
            // When a different document is active, the inner ReferenceID is cleared so the inner
            // goo holds no id into the wrong document, while RememberedId still holds it; with no
            // active document the id is left as converted.
            if(RhinoDoc.ActiveDoc != null && !RhinoDoc.ActiveDoc.Equals(rhinoDoc))
            {
                m_value.ReferenceID = Guid.Empty;
            }
            SelreToData = new SelreToData(rhinoObject, rhinoDoc);
        }

        public override IGH_Goo Duplicate()
        {
            // The constructor sets RememberedId from the inner goo's ReferenceID, which is usually
            // Guid.Empty here, so the initializer restores it afterwards; without it every
            // duplicate would lose its referenced status. A null value yields null rather than an
            // empty wrapper.
            return m_value == null ? null : new SelreToAttributedGeometry(m_value, SelreToData) { RememberedId = RememberedId };
        }

        public override bool IsValid
        {
            get
            {
                return m_value != null && m_value.IsValid;
            }
        }

        public override string ToString()
        {
            // Example: a referenced point reads "SelreTo Referenced Point"; other types append the
            // inner goo's own text, and a null value gives an empty string.
            if (m_value is GH_Point) return "SelreTo " + (IsReferencedGeometry ? "Referenced" : "Attributed") + " Point";
            return m_value != null ? "SelreTo " + (IsReferencedGeometry ? "Referenced " : "Attributed ") + m_value.ToString() : "";
        }

        public override string TypeDescription
        {
            // Type description of the underlying type.
            get
            {
                return m_value != null ? m_value.TypeDescription : "";
            }
        }

        public override string TypeName
        {
            // The type name of the underlying type.
            get
            {
                return m_value != null ? m_value.TypeName : "";
            }
        }

        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // Called when an object needs to be baked to the document
            var bakeAwareGeometry = m_value as IGH_BakeAwareData;
            obj_guid = Guid.Empty;
            if (bakeAwareGeometry == null) return false;
            // Attributes are synced to the target document before baking, and the att argument is
            // ignored in favour of SelreToData.Attributes; non bake-aware inner geometry returns
            // false with obj_guid left empty.
            SelreToData.SyncToDocument(doc);
            return bakeAwareGeometry.BakeGeometry(doc, SelreToData.Attributes, out obj_guid);
        }

        public BoundingBox ClippingBox
        {
            get
            {
                if (m_value is IGH_PreviewData previewData) return previewData.ClippingBox;
                return BoundingBox.Empty;
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if(m_value is IGH_PreviewData previewData) previewData.DrawViewportMeshes(args);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (m_value is IGH_PreviewData previewData) previewData.DrawViewportWires(args);
        }

        // IGH_GeometricGoo members
        public BoundingBox Boundingbox => m_value.Boundingbox;


        public void ClearCaches()
        {
            // Called when all geometry needs to be released.
            m_value.ClearCaches();
        }

        public IGH_GeometricGoo DuplicateGeometry()
        {
            return m_value.DuplicateGeometry();
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            return m_value.GetBoundingBox(xform);
        }

        public bool IsGeometryLoaded => m_value.IsGeometryLoaded;

        public bool IsReferencedGeometry => !RememberedId.Equals(Guid.Empty);

        public bool LoadGeometry(RhinoDoc doc)
        {
            return m_value.LoadGeometry(doc);
        }

        public bool LoadGeometry()
        {
            return m_value.LoadGeometry();
        }

        // Transform and Morph are not recommended to overload
        public IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            // Replaces the inner goo and returns this same wrapper, so every holder of this
            // instance sees the change and the attributes stay attached.
            m_value = m_value.Morph(xmorph);
            return this;
        }

        public Guid ReferenceID
        {
            // Access the Guid of the original object if existing.
            // Return Guid.Empty to indicate we don't have one.
            get
            {
                return RememberedId;
            }
            set
            {
                // Writes RememberedId, not the inner goo's ReferenceID; setting Guid.Empty makes
                // IsReferencedGeometry false, which also changes ToString.
                RememberedId = value;
            }

        }

        public IGH_GeometricGoo Transform(Transform xform)
        {
            // Same in-place pattern as Morph.
            m_value = m_value.Transform(xform);
            return this;
        }
        // Primary conversion methods - Grasshopper instances will call these two routines in 
        // order to retrieve geometry.
        public override bool CastTo<T>(ref T target)
        {
            // Any target assignable to IGH_GeometricGoo is handled by AttGeoCast, which receives
            // only the inner goo and not SelreToData; other targets fall back to the base cast.
            if (typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)))
            {
                return Utilities.Convert.AttGeoCast(m_value, ref target);
            };
            return base.CastTo(ref target);
        }

        /// <summary>
        /// These getters forward to SelreToData and throw a NullReferenceException if it is null.
        /// </summary>
        public string[] GetUserStrings() => SelreToData.GetUserStrings();
        public string GetUserString(string key) => SelreToData.GetUserString(key);
        public ObjectAttributes GetObjectAttributes() => SelreToData.GetObjectAttributes();
        public string GetFullPath() => SelreToData.GetFullPath();
        public SelreToData GetSelreToData() => SelreToData;
        public string GetSourceFile() => SelreToData.GetSourceFile();
    }
}
