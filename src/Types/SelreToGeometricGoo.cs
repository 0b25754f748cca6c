/*
 * Wraps a Rhino geometry object of type T as Grasshopper geometric data that can also carry the id
 * of the Rhino object it came from. A non-empty id marks the value as referenced; transforms and
 * morphs return unreferenced copies, while DuplicateGeometry keeps the id. Annotations, dots,
 * hatches and extrusion wires are drawn directly, and other geometry through a PreviewData list
 * that subclasses fill by overriding SetPreviewData, which is called on draw while the list is
 * empty. Baking adds the geometry to a RhinoDoc, and the id is written and read alongside the base
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using Grasshopper.Kernel.Types;
using static Grasshopper.Kernel.GH_Convert;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using System.Drawing;

namespace SelreTo.Types
{
    public class SelreToGeometricGoo<T>:GH_GeometricGoo<T>, IGH_BakeAwareData, IGH_PreviewData, ISelreToGeometricGoo where T:GeometryBase
    {
        /// <summary>
        /// When this list is null or empty, the draw methods call SetPreviewData before drawing
        /// from it.
        /// </summary>
        public List<IGH_PreviewData> PreviewData { get; set; } = new List<IGH_PreviewData> { };

        /// <summary>
        /// Guid.Empty means the geometry is not tied to a Rhino object.
        /// </summary>
        internal Guid m_ref_guid;
        public override Guid ReferenceID { get { return m_ref_guid; } }

        #region Constructors
        public SelreToGeometricGoo():base()
        {
            PreviewData = new List<IGH_PreviewData> { };
        }

        /// <summary>
        /// Shares the other instance's geometry object instead of duplicating it, so a change to
        /// one shows in both.
        /// </summary>
        public SelreToGeometricGoo(SelreToGeometricGoo<T> other):this()
        {
            m_ref_guid = other.m_ref_guid;
            m_value = other.m_value;
        }

        public SelreToGeometricGoo(T geometryBase):base(geometryBase) { }

        public SelreToGeometricGoo(T geometryBase, Guid guid)
        {
            m_value = geometryBase;
            m_ref_guid = guid;
        }
        /// <summary>
        /// Duplicates the object's geometry, so later edits to the Rhino object do not reach this
        /// value; the cast throws InvalidCastException if the geometry is not a T.
        /// </summary>
        public SelreToGeometricGoo(RhinoObject rhinoObject)
        {
            m_value = (T)rhinoObject.Geometry.Duplicate();
            m_ref_guid = rhinoObject.Id;
        }
        #endregion

        #region Inherited methods from GH classes
        public virtual BoundingBox ClippingBox { get { return Boundingbox; } }

        public override BoundingBox Boundingbox { get { return m_value.GetBoundingBox(false); } }

        public virtual bool IsPreviewLoaded { get { return PreviewData != null && PreviewData.Count > 0; } }

        public override bool IsReferencedGeometry { get { return m_ref_guid != Guid.Empty; } }

        public override bool IsGeometryLoaded { get { return m_value != null; } }

        /// <summary>
        /// Works on a duplicate and wraps it with the constructor that sets no id, so the result is
        /// no longer referenced.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var geomDup = m_value.Duplicate();
            geomDup.Transform(xform);

            return new SelreToGeometricGoo<T>((T)geomDup);
        }

        public override string TypeDescription { get { return this.TypeName; } }

        public override string TypeName
        {
            get
            {
                string typeName = m_value.ToString();
                // Drops the first 15 characters, the "Rhino.Geometry." namespace with its dot; for
                // example "Rhino.Geometry.Curve" becomes "Curve".
                if (typeName.StartsWith("Rhino.Geometry")) typeName = typeName.Substring(15, typeName.Length - 15);
                return typeName;
            }
        }

        public override string ToString()
        {
            return (IsReferencedGeometry ? "Referenced " : "") + TypeName;
        }

        /// <summary>
        /// Both branches duplicate the geometry and copy the reference id onto the new instance.
        /// </summary>
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            switch (m_value)
            {
                case AnnotationBase aBase:

                    return new SelreToGeometricGoo<T>((T)aBase.Duplicate()) { m_ref_guid = m_ref_guid };

                default:

                    return new SelreToGeometricGoo<T>((T)m_value.Duplicate()) { m_ref_guid = m_ref_guid };
            }

        }

        internal GeometryBase getGeometryBase()
        {
            return Geometry;
        }

        /// <summary>
        /// Transforms the box of the untransformed geometry, so under rotation the result can be
        /// larger than the box of the rotated geometry itself.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox boundingBox = Boundingbox;
            boundingBox.Transform(xform);
            return boundingBox;
        }

        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var geomDup = m_value.Duplicate();
            xmorph.Morph(geomDup);

            return new SelreToGeometricGoo<T>((T)geomDup);
        }
        #endregion

        #region SelreTo methods
        public virtual GeometryBase Geometry { get { return this.m_value; } }

        public virtual void SetPreviewData() { }
        
        #endregion

        #region IGH_PreviewData interface and private helper methods
        /// <summary>
        /// Extrusions have a wire case here, but in DrawViewportMeshes they fall through to
        /// PreviewData.
        /// </summary>
        public virtual void DrawViewportWires(GH_PreviewWireArgs args)
        {
            //Draw preview wires for GooSubclass
            switch (m_value)
            {
                case AnnotationBase annotationBase:
                    args.Pipeline.DrawAnnotation(annotationBase, args.Color);
                    break;
                case TextDot textDot:
                    args.Pipeline.DrawDot(textDot, args.Color, GetDotTextColor(args.Color), Color.Black);
                    break;
                case Hatch hatch:
                    args.Pipeline.DrawHatch(hatch, args.Color, args.Color);
                    break;
                case Extrusion extrusion:
                    args.Pipeline.DrawExtrusionWires(extrusion, args.Color);
                    break;
                default:
                    // The base SetPreviewData does nothing, so without an override this case draws
                    // nothing.
                    if(!IsPreviewLoaded)SetPreviewData();
                    foreach(IGH_PreviewData data in PreviewData.Where(data => data != null))data.DrawViewportWires(args);
                    break;
            }
        }

        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // Draw preview meshes for GooSubclass
            switch (m_value)
            {
                case AnnotationBase annotationBase:
                    args.Pipeline.DrawAnnotation(annotationBase, args.Material.Diffuse);
                    break;
                case TextDot textDot:
                    args.Pipeline.DrawDot(textDot, args.Material.Diffuse, GetDotTextColor(args.Material.Diffuse), Color.Black);
                    break;
                case Hatch hatch:
                    args.Pipeline.DrawHatch(hatch, args.Material.Diffuse, args.Material.Diffuse);
                    break;
                default:
                    if (!IsPreviewLoaded) SetPreviewData();
                    foreach (IGH_PreviewData data in PreviewData.Where(data => data != null)) data.DrawViewportMeshes(args);
                    break;
            }
        }

        private static System.Drawing.Color GetDotTextColor(System.Drawing.Color color)
        {
            // GetBrightness gives HSL lightness from 0 to 1; navy (0,0,128) scores about 0.25 and
            // yellow (255,255,0) exactly 0.5, so both get white text, while white (255,255,255)
            // scores 1 and gets black.
            return color.GetBrightness() <= 0.5 ? Color.White : Color.Black;
        }
        #endregion

        #region IGH_BakeAwareData interface
        /// <summary>
        /// Text entities go through AddText and all other geometry through Objects.Add; success is
        /// reported as a non-empty returned id.
        /// </summary>
        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // Bake GooSubclass to this rhinoDocument

            obj_guid = Guid.Empty;

            switch (m_value)
            {
                case TextEntity textEntity:
                    obj_guid = doc.Objects.AddText(textEntity, att);
                    break;
                default:
                    obj_guid = doc.Objects.Add(m_value, att);
                    break;
            }

            return !(obj_guid.Equals(Guid.Empty));
        }
        #endregion

        #region I/O
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetGuid("RefID", ReferenceID);
            return true;
        }

        /// <summary>
        /// Restores the reference id stored under "RefID" by Write after the base data is read.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            m_ref_guid = Guid.Empty;
            m_ref_guid = reader.GetGuid("RefID");
            return true;
        }
        #endregion
    }
}
