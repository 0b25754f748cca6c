/*
 * References objects in a Rhino document by object type. The type text is read from input 0 or
 * input 1, according to _hasFilePaths. It goes to Reference.WithFilter with the type filter and
 * the component's filter settings, case sensitivity and ghost choice. The type input is linked to
 * a value list of the available type filters.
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
    public class Component_RefType : SelreToReferenceComponent 
    {    
        public Component_RefType()
          : base("Reference by Type", "refType",
            "Reference Rhino Objects by type.",
            "selreTo", "01 Reference")
        {
            MaxNumberOfInputs = 2;
            BaseNumberOfInputs = 1;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to reference. Connect ValueList for available type filters.", GH_ParamAccess.item);
            // Called here, after the type input is added, because RegisterAutoFills reads
            // Params.Input[0].
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
        }

        internal override void RegisterAutoFills()
        {
            Interaction.AutoFillValueList.RegisterParam(Params.Input[0], Interaction.AutoFillValueList.ValueListType.Types);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_validInputs) { return; }
            AssignRhinoDoc(ref _rhinoDoc, DA);

            string type = "*";

            // If GetData fails, the solve ends with no output, so the "*" default never reaches
            // the filter.
            if ( !DA.GetData(_hasFilePaths ? 1 : 0, ref type) ) { return; }

            var retrieved = Utilities.Reference.WithFilter(
                _rhinoDoc, 
                FilterSettings, 
                Utilities.Filter.FilterType.Type, 
                type, 
                CaseSensitive, 
                UseGhostGeometry );

            DA.SetDataList(0, retrieved);
        }

        protected override Bitmap Icon {get => Properties.Resources.ef_Reference_by_Type;}
        public override Guid ComponentGuid {get => new Guid("40F44A9D-40AA-4196-96A7-C927D53A73B6"); }
    }
}
