/*
 * Defines a persistent parameter for any geometric goo, including geometry Grasshopper has no
 * native wrapper for. Data that is already geometric goo passes through untouched. A GUID is
 * resolved against the active Rhino document and then converted. When the user sets data from the
 * menu, Rhino selection prompts gather one or many objects and convert each one the same way. The
 * manage-collection and internalise menu entries are suppressed, so the parameter offers no
 * editing interface of its own.
 */
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// Extended Geometry Parameter
    /// </summary>
    public class Param_ExtendedGeometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        #region overrides
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.ef_Extended_Geometry; }
        }

        public override string TypeName
        {
            get { return "Extended Geometry"; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{C2227B9F-98A7-4964-AB73-3DFD4330CAC0}"); }
        }

        public Param_ExtendedGeometry() : 
            base(new GH_InstanceDescription(
                                "Extended Geometry", 
                                "ExtGeo", 
                                "Parameter for all Geometry Types, including those not native to Grasshopper", 
                                "selreTo", 
                                "08 Params"))
        { }

        protected override IGH_GeometricGoo InstantiateT()
        {
            // Empty instances are typed over GeometryBase, the common base of Rhino geometry, so
            // any geometry kind fits.
            return new SelreToGeometricGoo<GeometryBase>();
        }

        protected override IGH_GeometricGoo PreferredCast(object data)
        {
            if (data is IGH_GeometricGoo) return data as IGH_GeometricGoo;
            // The GUID is looked up in the active document's object table, and the object found
            // there is converted together with that document. The output holds the converted
            // geometry, not the GUID.
            if (data is GH_Guid) return Utilities.Convert.RhinoObjectToGeoGoo(RhinoDoc.ActiveDoc.Objects.FindId(((GH_Guid)data).Value), RhinoDoc.ActiveDoc);
            return null;
        }

        /// <summary>
        /// Fault-tolerant - everything passes to one get call.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref IGH_GeometricGoo value)
        {
            // GetObject gives null for a failed or cancelled pick, and that null is reported as
            // cancel.
            value = GetObject();
            if (value == null)
                return GH_GetterResult.cancel;
            else
                return GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<IGH_GeometricGoo> values)
        {
            values = GetObjects();
            // Cancel covers both a failed pick and a pick that ended with no objects.
            if (values == null || values.Count == 0)
            {
                return GH_GetterResult.cancel;
            }
            else
                return GH_GetterResult.success;
        }

        private static IGH_GeometricGoo GetObject()
        {
            Result rc = RhinoGet.GetOneObject("Select Any Object", true, ObjectType.AnyObject, out ObjRef obj_ref);

            // Any result other than Success, or a missing reference, ends the pick with null.
            if (rc != Result.Success || obj_ref == null)
                return null;

            return Utilities.Convert.RhinoObjectToGeoGoo(obj_ref.Object(), RhinoDoc.ActiveDoc);
        }

        private static List<IGH_GeometricGoo> GetObjects()
        {
            Result rc = RhinoGet.GetMultipleObjects("Select Any Objects", true, ObjectType.AnyObject, out ObjRef[] obj_ref);

            if (rc != Result.Success || obj_ref == null)
                return null;

            // References are converted in selection order, one list entry per selected object.
            return obj_ref.Select(t => Utilities.Convert.RhinoObjectToGeoGoo(t.Object(), RhinoDoc.ActiveDoc)).ToList();
        }

        /// <summary>
        /// The empty body keeps the manage-collection item out of the context menu.
        /// </summary>
        protected override void Menu_AppendManageCollection(ToolStripDropDown menu)
        {
            //do not prompt manage anything and do not setup any user interfaces.
        }

        protected override void Menu_AppendInternaliseData(ToolStripDropDown menu)
        {
            //Do not create any selection UIs.
        }
        #endregion
    }
}
