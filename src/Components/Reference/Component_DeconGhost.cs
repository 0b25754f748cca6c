/*
 * Takes one geometry item and, when it is a SelreToGhost, splits it into its reference Guid, its
 * source file path and its attribute data on three outputs. Any other input, or a failed read,
 * sets all three outputs to null.
 */
using System;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using Rhino.Display;
using Rhino;

namespace SelreTo.Components.Reference
{
    public class Component_DeconGhost : SelreToComponent
    {        
        public Component_DeconGhost()
          : base("Deconstruct Ghost", "DeGho",
            "Split the Guid and Attributes from Ghost Geometry",
            "selreTo", "01 Reference")
        {}

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddGeometryParameter("Ghost Geometry", "G", "selreTo Ghost Geometry objects to reinstate as geometry.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Guids", "G", "The Guid of the original geometry.", GH_ParamAccess.item);
            pManager.Register_StringParam("Source File", "F", "File path to the file owning the original object.", GH_ParamAccess.item);
            pManager.Register_GenericParam("Attributes", "A", "Attributes of object.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo ghGeo = null;
            
            // GetData failing short-circuits before the type test, and the pattern match both
            // rejects ordinary geometry and binds the ghost used below.
            if ( !DA.GetData(0, ref ghGeo)
                || ghGeo is not SelreToGhost ghost ) 
            { 
                // Each output is set to null explicitly, so this iteration emits a null item on
                // all three outputs rather than skipping them.
                DA.SetData(0, null);
                DA.SetData(1, null);
                DA.SetData(2, null);
                return;
            }

            DA.SetData(0, ghost.ReferenceID);
            DA.SetData(1, ghost.SourceFilePath);
            // The attribute payload goes out on a generic parameter, so whatever type
            // GetSelreToData returns passes through unchanged.
            DA.SetData(2, ghost.GetSelreToData());
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Deconstruct_Ghost; }
        public override Guid ComponentGuid { get => new Guid("B70D2F17-C09F-498D-A1FD-1CB278125177"); }
    }
}
