/*
 * References objects in a Rhino document by object name. After resolving the document, it reads a
 * name pattern from input 0 or input 1, depending on _hasFilePaths. It passes the pattern to
 * Reference.WithFilter with the name filter type and the component's filter, case and ghost
 * settings, then outputs the list it gets back.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using SelreTo.Types.Components;
using SelreTo.Utilities;

namespace SelreTo.Components.Reference
{
    public class Component_RefName: SelreToReferenceComponent 
    {    
        public Component_RefName()
          : base("Reference by Name", "RefName",
            "Reference Rhino objects by name.",
            "selreTo", "01 Reference")
        {
            // Allowing a second input leaves room for one extra input ahead of the name, which
            // then moves to index 1.
            MaxNumberOfInputs = 2;
            BaseNumberOfInputs = 1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddTextParameter("Object Name", "N", "Object Names to reference.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_validInputs) { return; }
            AssignRhinoDoc(ref _rhinoDoc, DA);

            string objectName = "*";

            // If no name arrives, the solve ends with no output, so the "*" default is never used
            // as a pattern.
            if ( !DA.GetData(_hasFilePaths ? 1 : 0, ref objectName) ) { return; }

            var retrieved = Utilities.Reference.WithFilter(
                _rhinoDoc, 
                FilterSettings, 
                Utilities.Filter.FilterType.Names, 
                objectName, 
                CaseSensitive, 
                UseGhostGeometry);

            DA.SetDataList(0, retrieved);
        }

        protected override Bitmap Icon {get => Properties.Resources.ef_Reference_by_Name;}
        public override Guid ComponentGuid {get => new Guid("60A419BB-FB33-4795-B8C2-76725246FB8F"); }
    }
}
