/*
 * Clears every user text key/value pair from an object referenced from the active Rhino document.
 * It writes the change back to the document and outputs whether that commit succeeded. The work
 * runs only when the Activate input is true or the component's button is active; otherwise the
 * solution ends without output.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    public class Component_RemoveUserText : SelreToComponent
    {
        public Component_RemoveUserText()
          : base("Remove User Text", "RemUT", 
                "Remove User Keys and Values from Objects in the Rhino Document", 
                "selreTo", "03 Attributes")
        {
            // The button provides IsButtonActive, the second way to trigger the removal besides
            // the Activate input.
            this.m_attributes = new ComponentButton(this, buttonText: "Activate");
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Activate", "A", "Activate the components", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_BooleanParam("Success", "S", "Boolean value indicating the operation was successful");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo? rhinoGoo = null;
            if (!DA.GetData(0, ref rhinoGoo)) return;

            // Only referenced geometry carries the ReferenceID needed to find the document object,
            // so any other input warns and stops.
            if (!(rhinoGoo is IGH_GeometricGoo geo) || !geo.IsReferencedGeometry)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                    "This component can only operate on objects referenced from the active document");
                return;
            }

            // Button to run geometry transformation
            bool activate = false;
            DA.GetData(1, ref activate);
            // Without a true Activate input or an active button nothing changes, and Success is
            // left unset.
            if (!activate && !IsButtonActive) return;

            // A referenced object that cannot be found in the active document raises an exception
            // instead of returning false.
            var rhinoObj = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(geo.ReferenceID)
                ?? throw SelreToException.RhinoObjectNotFound(geo.ReferenceID);

            foreach (string key in rhinoObj.Attributes.GetUserStrings())
            {
                // In RhinoCommon, setting a user string to null removes that key.
                rhinoObj.Attributes.SetUserString(key, null);
            }
            // Attribute edits reach the document only when committed, and the commit's boolean
            // result becomes the Success output.
            DA.SetData(0, rhinoObj.CommitChanges());
        }
        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Remove_Rhino_Object_Attributes;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("FF26E04E-FEB1-4BE9-8366-F8081F6A786B");
    }
}
