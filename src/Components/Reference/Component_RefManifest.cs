/*
 * Turns a SelreToGhost back into real geometry. It first looks up the ghost's reference Guid in
 * the active Rhino document and returns that object if found. Otherwise it obtains a document for
 * the ghost's source file through GetRhinoDoc with modelDictionary and lets the ghost manifest
 * from it. modelDictionary is replaced before each solution, so its entries last only for one run
 * over all items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SelreTo.Interaction;
using SelreTo.Utilities;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Rhino.Display;
using Rhino;

namespace SelreTo.Components.Reference
{
    public class Component_RefManifest : SelreToReferenceComponent
    {
        public Component_RefManifest()
          : base("Manifest Ghost Geometry", "Man",
            "Import the real geometry for a ghost object.",
            "selreTo", "01 Reference")
        {}

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddGeometryParameter("Ghost Geometry", "G", "selreTo Ghost Geometry objects to reinstate as geometry.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.item);
        }

        //Override solution methods to reset model dictionary.
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Replacing the dictionary here, rather than in SolveInstance, keeps one dictionary
            // for every item of the same solution.
            modelDictionary = new Dictionary<string, RhinoDoc>();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_validInputs) { return; }

            IGH_GeometricGoo ghGeo = null;
            if ( !DA.GetData(0, ref ghGeo)
                || ghGeo is not SelreToGhost ghost ) 
            { 
                // A missing input or a non-ghost input yields a null item.
                DA.SetData(0, null);
                return;
            }

            //First check if active file has Reference ID matching the ghost this rhino session is active
            //If this is the case, search active file for original object and return that instead.
            if (RhinoDoc.ActiveDoc is not null)
            {
                Guid refGuid = ghost.ReferenceID;
                // A match in the active document takes priority over the source file, and the live
                // object is converted to geometry.
                var searchActive = RhinoDoc.ActiveDoc.Objects.FindId(refGuid);
                if (searchActive is not null)
                {
                    DA.SetData(0, Utilities.Convert.RhinoObjectToGeoGoo(searchActive, RhinoDoc.ActiveDoc));
                    return;
                }
            }

            // Passes the per-solution dictionary by ref together with the ghost's source path;
            // Manifest builds the geometry from the document that comes back.
            DA.SetData(0, ghost.Manifest(SelreToReferenceComponent.GetRhinoDoc(ref modelDictionary, ghost.SourceFilePath, true)));
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Maifest_Ghost_Geometry; }
        public override Guid ComponentGuid { get => new Guid("DA0244F3-3CE9-450A-BDC2-9E992817A3D1"); }
    }
}
