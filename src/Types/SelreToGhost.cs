/*
 * Represents a Rhino object lightly by its id, source file path, a readable type label, block
 * name, bounding box and SelreToData, without holding its geometry. The constructors read all of
 * this from the object once. Previews draw only the bounding box, geometric operations throw, and
 * DuplicateGeometry yields a box. Manifest turns a ghost back into real geometry: plain geometry
 * from the active document, or a SelreToAttributedGeometry for any other document. Casting to a
 * Guid type yields the referenced object id.
 */
using System;
using SelreTo.Utilities;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Convert = SelreTo.Utilities.Convert;

namespace SelreTo.Types
{
    // This class will be instantiated on demand by the Type registry. 
    // Type wrappers should always have a parameterless constructor.
    // https://developer.rhino3d.com/guides/grasshopper/espresso-custom-types/
    public class SelreToGhost : GH_Goo<Guid>, IGH_GeometricGoo, IGH_PreviewData, ISelreToAttObject
    {
        /// <summary>
        /// Path of the file the object came from, chosen by the constructors.
        /// </summary>
        private readonly string _sourceFilePath;
        public string SourceFilePath => _sourceFilePath;
        private readonly string _originalObjectType;
        private readonly string _originalBlockName;
        /// <summary>
        /// Whether the source document was the active one at construction time.
        /// </summary>
        private readonly bool _inActiveDocument;
        public SelreToData SelreToData;
        /// <summary>
        /// Bounding box taken at construction and used for every preview, clipping and bounding box
        /// query; it does not follow later changes to the Rhino object.
        /// </summary>
        private BoundingBox _boundingBox;
        /// <summary>
        /// Leaves every field at its default: null strings and SelreToData, a Guid.Empty id and a
        /// default bounding box, so the SelreToData getters throw on such a ghost.
        /// </summary>
        public SelreToGhost()
        {

        }


        public SelreToGhost(RhinoObject rhinoObject, RhinoDoc rhinoDoc)
        {
            ReferenceID = rhinoObject.Id;

            // Worksession reference objects take the parent model's path; other objects take the
            // document path, then its template path, then an empty string. Paths and labels are
            // interned so many ghosts share one string instance.
            if (rhinoObject.IsReference)
            {
                _sourceFilePath = string.Intern(Attributes.GetParentPathOfObjectFromWorksession(rhinoObject, rhinoDoc) ?? "");
            }
            else
            {
                _sourceFilePath = string.Intern(rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed ?? "");
            }

            _inActiveDocument = rhinoDoc.Equals(RhinoDoc.ActiveDoc);
            // This constructor starts the label from the geometry's ToString text and replaces it
            // below for Breps, polyline curves and extrusions.
            _originalObjectType = string.Intern(rhinoObject.Geometry.ToString() ?? "Unknown");
            _boundingBox = rhinoObject.Geometry.GetBoundingBox(false);
            if (rhinoObject is InstanceObject iO)
                _originalBlockName = iO.InstanceDefinition.Name;
            // do deep conversions to determine original object types
            if (rhinoObject.Geometry is Brep bGeo)
            {
                // Example: a single-face Brep is labelled "Surface", a six-face box "Polysurface".
                _originalObjectType = bGeo.Faces.Count == 1 ? "Surface" : "Polysurface";
            }
            else if (rhinoObject.Geometry is PolylineCurve plGeo)
            {
                _originalObjectType = "Polyline";
            }
            else if (rhinoObject.Geometry is Extrusion exGeo)
            {
                _originalObjectType = "Extrusion";
            }

            // Drops the 15 characters of "Rhino.Geometry.", so "Rhino.Geometry.Mesh" becomes
            // "Mesh".
            if (_originalObjectType.StartsWith("Rhino.Geometry"))
                _originalObjectType = string.Intern(_originalObjectType.Substring(15, _originalObjectType.Length - 15) ?? "Unknown");

            SelreToData = new SelreToData(rhinoObject, rhinoDoc);
        }

        public SelreToGhost(Guid referenceId, RhinoDoc rhinoDoc)
        {
            ReferenceID = referenceId;

            var rhObj = rhinoDoc.Objects.FindId(referenceId);
            // Unlike the RhinoObject constructor, a missing id throws here, with a separate
            // message for Guid.Empty.
            if(rhObj == null) throw SelreToException.RhinoObjectNotFound(referenceId);
            // store all member variables
            if (rhObj.IsReference)
            {
                _sourceFilePath = string.Intern(Attributes.GetParentPathOfObjectFromWorksession(rhObj, rhinoDoc) ?? "");
            }
            else
            {
                _sourceFilePath = string.Intern(rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed ?? "");
            }

            _inActiveDocument = rhinoDoc.Equals(RhinoDoc.ActiveDoc);
            // This constructor starts the label from the object type enum name rather than the
            // geometry text, so the two constructors can label the same object differently.
            _originalObjectType = string.Intern(rhObj.ObjectType.ToString());
            _boundingBox = rhObj.Geometry.GetBoundingBox(false);
            if (rhObj is InstanceObject iO)
                _originalBlockName = iO.InstanceDefinition.Name;
            // do deep conversions to determine original object types
            if (rhObj.Geometry is Brep bGeo)
            {
                _originalObjectType = bGeo.Faces.Count == 1 ? "Surface" : "Polysurface";
            }
            else if (rhObj.Geometry is PolylineCurve plGeo)
            {
                _originalObjectType = "Polyline";
            }
            else if (rhObj.Geometry is Extrusion exGeo)
            {
                // Extrusions are converted to a Brep only to count faces, giving "Extrusion
                // Surface" or "Extrusion Polysurface".
                _originalObjectType = exGeo.ToBrep().Faces.Count == 1 ? "Extrusion Surface" : "Extrusion Polysurface";
            }

            if (_originalObjectType.StartsWith("Rhino.Geometry"))
                _originalObjectType = string.Intern(_originalObjectType.Substring(15, _originalObjectType.Length - 15));

            SelreToData = new SelreToData(rhObj, rhinoDoc);
        }

        public SelreToGhost(SelreToGhost selreToGhost)
        {
            ReferenceID = selreToGhost.ReferenceID;
            _sourceFilePath = selreToGhost._sourceFilePath;
            _originalObjectType = selreToGhost._originalObjectType;
            _inActiveDocument = selreToGhost._inActiveDocument;
            _originalObjectType = selreToGhost._originalObjectType;
            _originalBlockName = selreToGhost._originalBlockName;
            _boundingBox = selreToGhost._boundingBox;
            // Strings and the box are copied from the source ghost, while SelreToData is replaced
            // by the result of its Duplicate.
            SelreToData = (SelreToData)selreToGhost.GetSelreToData().Duplicate();
        }

        public override IGH_Goo Duplicate() => new SelreToGhost(this);

        public override string ToString() => "SelreToGhost:" + _originalObjectType;

        /// <summary>
        /// Always true, also for a ghost built with the parameterless constructor.
        /// </summary>
        public override bool IsValid => true;

        public override string TypeName => "SelreToGhost:" + _originalObjectType;

        public override string TypeDescription => "SelreToGhost:" + _originalObjectType;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            // Both preview passes draw the stored box: the wire pass in the preview colour, the
            // mesh pass in the material's diffuse colour.
            args.Pipeline.DrawBox(_boundingBox, args.Color);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            args.Pipeline.DrawBox(_boundingBox, args.Material.Diffuse);
        }

        public BoundingBox ClippingBox => _boundingBox;

        public string[] GetUserStrings() => SelreToData.GetUserStrings();
        public string GetUserString(string key) => SelreToData.GetUserString(key);
        public ObjectAttributes GetObjectAttributes() => SelreToData.GetObjectAttributes();
        public string GetFullPath() => SelreToData.GetFullPath();
        public SelreToData GetSelreToData() => SelreToData;
        /// <summary>
        /// The source file comes from the ghost's own field, not from SelreToData as in the
        /// attributed geometry type.
        /// </summary>
        public string GetSourceFile() => SourceFilePath;

        /// <summary>
        /// Yields a box goo of the stored bounding box, not the object's geometry; GetBoundingBox
        /// likewise ignores the transform.
        /// </summary>
        public IGH_GeometricGoo DuplicateGeometry() => new GH_Box(_boundingBox);

        public BoundingBox GetBoundingBox(Transform xform) => _boundingBox;

        public IGH_GeometricGoo Transform(Transform xform)
        {
            // A ghost holds no geometry to move; use Manifest to get transformable geometry.
            throw new InvalidCastException("Geometric operations cannot be performed on Ghost Geometry.");
        }

        public IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            throw new InvalidCastException("Geometric operations cannot be performed on Ghost Geometry.");
        }

        /// <summary>
        /// There is nothing to load, so both overloads report success and ClearCaches does nothing.
        /// </summary>
        public bool LoadGeometry()
        {
            return true;
        }

        public bool LoadGeometry(RhinoDoc doc)
        {
            return true;
        }

        public void ClearCaches()
        {
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Any Q that a GH_Guid can be assigned to, such as GH_Guid itself, IGH_Goo or object,
            // receives a GH_Guid of ReferenceID.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Guid)))
            {
                target = (Q)(object)new GH_Guid(ReferenceID);
                return true;
            }
            return base.CastTo(ref target);
        }

        public IGH_GeometricGoo Manifest(RhinoDoc rhinoDoc)
        {
            // For the active document the id resolves through an ObjRef to plain Grasshopper
            // geometry. For any other document a SelreToAttributedGeometry is built, which keeps
            // the id in RememberedId and reads the object's attributes.
            if (rhinoDoc.Equals(RhinoDoc.ActiveDoc))
            {
                return GH_Convert.ObjRefToGeometry(new ObjRef(rhinoDoc, ReferenceID));
            } else
            {
                return new SelreToAttributedGeometry(ReferenceID, rhinoDoc);
            }
        }

        public BoundingBox Boundingbox => _boundingBox;
        public Guid ReferenceID { get; set; }
        /// <summary>
        /// No constructor assigns these two, so they stay false.
        /// </summary>
        public bool IsReferencedGeometry { get; }
        public bool IsGeometryLoaded { get; }
    }
}
