/*
 * Shifts one data tree to the depth given by an integer input, using the depth overload of
 * Utilities.Trees.ShiftMatch and the "Shift From Start" toggle. The tree and the depth are both
 * required. Any exception from the shift becomes an error message, and the output is left unset.
 */
using System;
using System.Linq;


using Grasshopper.Kernel.Types;
using Grasshopper.Kernel;
using SelreTo.Utilities;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;




namespace SelreTo.Components.Trees
{
    public class Component_ShiftToDepth : Types.Components.SelreToComponent
    {
        public Component_ShiftToDepth() : base("Shift To Depth", "ShfDep", "Shift a data tree to a specified depth", "selreTo", "07 Trees")
        {
            AddToggleState("shiftFromStart", "Shift From Start", "", "Shift Start",
           "When checked, will shift from the top levels of the tree (the beginning of the paths)",
           false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tree", "T", "Tree to shift", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Depth", "D", "Depth of branch", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Shifted Tree", "S", "Shifted Tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out tree)) return;

            int depth = 0;
            // The depth isn't range-checked here. Negative or large values go straight to the
            // utility, which may throw; the catch below reports that as an error.
            if (!DA.GetData(1, ref depth)) return;

            try
            {
                // This is the depth overload of ShiftMatch, and booleanToggles[0] chooses whether
                // shifting starts at the beginning of the paths.
                var outputTree = SelreTo.Utilities.Trees.ShiftMatch(tree, depth, booleanToggles[0].State);
                DA.SetDataTree(0, outputTree);
            }
            catch (Exception e)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }


        }


        protected override System.Drawing.Bitmap Icon => SelreTo.Properties.Resources.ef_Shift_to_Depth;

        public override Guid ComponentGuid => new("4E394574-0FA4-48BB-B251-3EBD8A15C16F");
    }
}
