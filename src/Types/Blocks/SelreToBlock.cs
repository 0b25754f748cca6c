/*
 * Wraps a Rhino block instance as Grasshopper geometry. It holds a SelreToInstanceDefinition and
 * an accumulated placement transform, and keeps an InstanceReferenceGeometry as the underlying
 * value. A block is built from a definition and a transform, by copying another block, or from a
 * Rhino object id; in that last case a definition missing from the document's SelreToModel is
 * created and registered. Preview data is built on demand by transforming duplicates of the
 * definition's attributed geometry, and the bounding box is the union of those previews, so each
 * transform clears the previews to force a rebuild. Baking looks the definition up in the model
 * table and adds an instance object placed by xForm, and exploding returns transformed copies of
 * the definition's contents, optionally descending into nested blocks.
 */
using System;
using System.Collections.Generic;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace SelreTo.Types.Blocks
{
    public class SelreToBlock : SelreToGeometricGoo<InstanceReferenceGeometry>
    {
        /// <summary>
        /// The definition object is shared, not copied: the copy constructor and Explode reuse the
        /// same instance across blocks.
        /// </summary>
        public SelreToInstanceDefinition SelreToInstanceDefinition;
        /// <summary>
        /// Accumulated transform from definition space to the placed position; Transform
        /// premultiplies onto it, so the most recently applied transform acts last.
        /// </summary>
        public Transform xForm { get; private set; }
        
        public SelreToBlock(){
            // Identity places the definition contents unchanged; the definition and m_value stay
            // null until assigned.
            xForm = Rhino.Geometry.Transform.Identity;
        }
        
        public SelreToBlock(SelreToBlock sourceSelreToBlock)
        {
            // A null source leaves every field unset, including the preview list.
            if (sourceSelreToBlock == null) return;
            m_ref_guid = sourceSelreToBlock.m_ref_guid;
            SelreToInstanceDefinition = sourceSelreToBlock.SelreToInstanceDefinition;
            xForm = sourceSelreToBlock.xForm;

            // Previews are not copied; an empty list makes IsPreviewLoaded false, so the next
            // Boundingbox call rebuilds them for this copy.
            PreviewData = new List<IGH_PreviewData>();

            // The Rhino geometry is duplicated so that transforming this copy's value does not
            // move the source's value.
            if (sourceSelreToBlock.m_value != null) this.m_value = (sourceSelreToBlock.m_value).Duplicate() as InstanceReferenceGeometry;
        }

        public SelreToBlock(SelreToInstanceDefinition selreToInstanceDefinition, Transform xform)
        {
            SelreToInstanceDefinition = selreToInstanceDefinition;
            xForm = xform;
            // The value is built from the definition's Id and the same transform, so m_value and
            // xForm start out in agreement.
            m_value = new InstanceReferenceGeometry(selreToInstanceDefinition.Id, xform);
        }

        internal SelreToBlock(Guid guid, RhinoDoc rhinoDoc)
        {
            m_ref_guid = guid;

            InstanceObject instanceObject = rhinoDoc.Objects.FindId(m_ref_guid) as InstanceObject;

            if (instanceObject != null)
            {
                // Looks for an existing wrapper of the object's definition; if none exists, one is
                // built and registered in the model table so later lookups such as BakeGeometry's
                // Contains check can find it.
                SelreToInstanceDefinition = SelreTo.Utilities.Blocks.GetSelreToInstanceDefinition(instanceObject, rhinoDoc);
                if (SelreToInstanceDefinition == null)
                {
                    SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
                    SelreToInstanceDefinition = new SelreToInstanceDefinition(instanceObject.InstanceDefinition, rhinoDoc);
                    selreToModel.InstanceDefinitionTable.AddOrUpdate(instanceObject.InstanceDefinition, SelreToInstanceDefinition);
                }

                // The Rhino object's InstanceXform becomes the placement.
                this.xForm = instanceObject.InstanceXform;
                this.m_value = new InstanceReferenceGeometry(this.SelreToInstanceDefinition.Id, xForm);
            }

            // For a document other than the active one the rebuilt reference geometry is kept; for
            // the active document the object's own geometry replaces it.
            if (!rhinoDoc.Equals(RhinoDoc.ActiveDoc)) return;
            if (instanceObject != null) m_value = instanceObject.Geometry as InstanceReferenceGeometry;

        }

        #region Utility & String Methods

        /// <summary>
        /// Loaded only means a definition is known; previews can still be empty.
        /// </summary>
        public override bool IsGeometryLoaded => SelreToInstanceDefinition != null;
        public override bool IsPreviewLoaded => PreviewData != null && PreviewData.Count > 0;
        public string DefinitionName => SelreToInstanceDefinition.Name;

        public override BoundingBox ClippingBox => Boundingbox;

        /// <summary>
        /// Transforms the untransformed union box; under rotation the result bounds that box, not
        /// the tight box of the transformed geometry.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var tempBBox = Boundingbox;
            tempBBox.Transform(xform);
            return tempBBox;
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                // Previews are built on first use; an empty definition leaves the list empty, so
                // BoundingBox.Empty is returned and SetPreviewData runs again on every call.
                if (!IsPreviewLoaded) SetPreviewData();

                BoundingBox tempBBox = BoundingBox.Empty;
                foreach (var data in PreviewData)
                {
                    tempBBox.Union(data.ClippingBox);
                }

                return tempBBox;
            }
        }

        public override string TypeName => "Block";

        public override string TypeDescription => "Block";

        public override bool IsReferencedGeometry => m_ref_guid!=Guid.Empty;

        #endregion

        #region Standard Methods

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            // The copy keeps the definition and transform but drops the reference id, so it is no
            // longer reported as referenced geometry.
            return new SelreToBlock(this) {m_ref_guid = Guid.Empty};
        }

        public override void SetPreviewData()
        {
            PreviewData = new List<IGH_PreviewData>();
            
            // Each definition member is duplicated before it is transformed so the shared
            // definition geometry is left untouched; results that don't implement IGH_PreviewData
            // are skipped.
            foreach (var geo in SelreToInstanceDefinition.AttributedGeos)
            {
                if (geo.DuplicateGeometry().Transform(xForm) is IGH_PreviewData dup) PreviewData.Add(dup);
            }
        }

        public override string ToString()
        {
            // A trailing asterisk marks a definition that is not in the document, e.g. "Referenced
            // Block: Door*".
            return (IsReferencedGeometry ? "Referenced " : "")+
                $"Block: " + DefinitionName + (!SelreToInstanceDefinition.IsInDocument ? "*" : "");
        }
        #endregion 

        #region Static Methods
        #endregion



        #region Transformation methods

        
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Premultiplying applies xform after the existing placement: a block translated by
            // (5,0,0) and then moved by (0,3,0) ends with a translation of (5,3,0).
            xForm = xform * xForm;
            base.Transform(xform);

            // Cleared so that the next bounding-box or preview request rebuilds from the new
            // xForm.
            PreviewData = new List<IGH_PreviewData>();

            return this;
        }

        #endregion

        #region Bake Methods
        public override bool BakeGeometry(RhinoDoc rhinoDoc, ObjectAttributes att, out Guid obj_Guid)
        {
            SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);
            // The definition must already be registered in the model table; it is not added here,
            // and the exception propagates to the caller.
            if (!selreToModel.InstanceDefinitionTable.Contains(SelreToInstanceDefinition))
            {
                throw SelreToException.InstanceDefinitionNotFoundException(SelreToInstanceDefinition);
            }
            
            int index = selreToModel.InstanceDefinitionTable.GetIndex(SelreToInstanceDefinition);
            obj_Guid = rhinoDoc.Objects.AddInstanceObject(index, xForm, att);
            return true;
        }
        
        #endregion

        /// <summary>
        /// Returns copies of the definition's members placed by this block's xForm; with recursive
        /// set, nested blocks are replaced by their own exploded contents.
        /// </summary>
        public List<IGH_GeometricGoo> Explode(bool recursive = false)
        {
            List<IGH_GeometricGoo> returnList = new List<IGH_GeometricGoo>();
            foreach (SelreToAttributedGeometry selreToAttributedGeometry in SelreToInstanceDefinition.AttributedGeos)
            {
                var selreToAttributedGeometryDup = selreToAttributedGeometry.DuplicateGeometry();
                if (recursive)
                {
                    // Matches on a further duplicate so that changing the nested block's xForm
                    // does not alter the member stored in the definition.
                    switch (selreToAttributedGeometryDup.DuplicateGeometry())
                    {
                        case SelreToBlock selreToBlock:
                            // This block's placement is premultiplied onto the nested placement
                            // before recursing, so the nested contents land in this block's world
                            // position.
                            selreToBlock.xForm = xForm * selreToBlock.xForm; 
                            returnList.AddRange(selreToBlock.Explode(recursive));
                            break;
                        // A block wrapped in attributed geometry is unwrapped and handled the same
                        // way; the wrapper's own attributes are not carried to the exploded
                        // pieces.
                        case SelreToAttributedGeometry {Value: SelreToBlock selreToBlockWrapped}:
                            selreToBlockWrapped.xForm = xForm * selreToBlockWrapped.xForm; 
                            returnList.AddRange(selreToBlockWrapped.Explode(recursive));
                            break;
                        default:
                            // Leaf geometry is transformed into place and rewrapped with the
                            // original member's attributes.
                            returnList.Add(new SelreToAttributedGeometry(selreToAttributedGeometryDup.Transform(xForm), selreToAttributedGeometry.SelreToData));
                            break;
                    }
                }
                else
                {
                    // Without recursion, nested blocks come back as transformed blocks, one level
                    // deep.
                    returnList.Add(new SelreToAttributedGeometry(selreToAttributedGeometryDup.Transform(xForm), selreToAttributedGeometry.SelreToData));
                }
            }

            return returnList;
        }
    }
}
