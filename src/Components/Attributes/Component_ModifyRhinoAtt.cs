/*
 * Overwrites the attributes of an object already in the active Rhino document with selreTo
 * attributes. Nothing happens until the Modify button is pressed or the Activate input is true.
 * The object input must be referenced geometry, and its ReferenceID locates the Rhino object. The
 * attributes input is converted to SelreToData and synced to the document, and its Attributes then
 * replace the object's before CommitChanges.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using SelreTo.Types;
using SelreTo.Types.Components;

namespace SelreTo.Components.Attributes
{
    public class Component_ModifyRhinoAtt : SelreToComponent
    {
        public Component_ModifyRhinoAtt()
          : base("Modify Rhino Object Attributes", "ModRAtt",
              "Modify attributes of Rhino Object",
              "selreTo", "03 Attributes")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Modify");
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Object", "O", "Rhino object to modify", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Activate", "A", "Activate the change in the active document", GH_ParamAccess.item, false);
            // Marking Attributes optional lets the component solve without it, but SolveInstance
            // still returns before changing anything when it is empty.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool activate = false;
            DA.GetData(2, ref activate);
            // Both the button and the toggle are checked, so either one is enough to apply the
            // change; with neither, the solve does nothing.
            if (!IsButtonActive && !activate) return;

            // Any warning already raised in this solve stops the modification.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count > 0) return;

            IGH_GeometricGoo obj = null;
            if (!DA.GetData(0, ref obj)) return;
            if (!obj.IsReferencedGeometry)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object must be referenced from active Rhino document.");
            }
            else
            {
                IGH_Goo inputGoo = null;
                if (!DA.GetData(1, ref inputGoo)) return;
                var data = Utilities.Attributes.GetSelreToData(inputGoo);
                // The attributes are synced to the active document before being assigned, and the
                // same document is searched for the object next.
                data.SyncToDocument(RhinoDoc.ActiveDoc, null);
                // A reference ID with no matching object throws
                // SelreToException.RhinoObjectNotFound instead of continuing with null.
                var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(obj.ReferenceID) ?? throw SelreToException.RhinoObjectNotFound(obj.ReferenceID);
                rhinoObject.Attributes = data.Attributes;
                var result = rhinoObject.CommitChanges();
                // The success message is written only when CommitChanges reports true; otherwise
                // the output stays empty.
                if (result)
                {
                    DA.SetData(0, "Object changed successfully");
                }
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Modify_Rhino_Object_Attributes;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("C75526B4-8580-45C3-8DEF-308AFD13C92F"); }
        }
    }
}
