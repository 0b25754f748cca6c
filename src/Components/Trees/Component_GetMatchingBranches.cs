/*
 * Filters secondary data trees down to the branches that match the paths of a primary tree. A
 * toggle can first drop empty branches from the primary. Input 0 is the primary, and its cleaned
 * copy goes to output 0. Each further input i feeds output i with its matching result. Inputs can
 * be added or removed after the primary. Each change creates or destroys the paired output, and
 * maintenance then renumbers every secondary pair.
 */
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using SelreTo.Properties;

namespace SelreTo.Components.Trees
{
    /// <summary>
    /// Grabs the branches of parallel trees that match the paths of the primary tree
    /// </summary>
    public class Component_GetMatchingBranches : SelreToComponent, IGH_VariableParameterComponent
    {
        #region constructors
        public Component_GetMatchingBranches()
            : base("Get Matching Branches",
                    "GetBrn",
                    "Grab the branches from parallel tree with the same paths. Can remove empties.",
                    "selreTo",
                    "07 Trees")
        { 
            // SolveInstance reads this toggle's state through booleanToggles[0].
            AddToggleState("removeEmpty", "Remove Empty Branches", "", "Remove Empty", "When checked, empty branches will be removed.", false);
        }
        #endregion

        #region overrides
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to graft", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to clean synchronously", GH_ParamAccess.tree);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Cleaned primary data stream", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> dataTree = new GH_Structure<IGH_Goo>();
            // Without a primary tree the solve stops, and no output is set, not even for the
            // secondaries.
            if (!DA.GetDataTree(0, out dataTree)) return;

            var cleanData = dataTree.ShallowDuplicate();
            // Only the primary is cleaned. The secondaries are matched against this cleaned tree
            // rather than the raw input.
            if (booleanToggles[0].State)
                cleanData = dataTree.RemoveEmptyBranches();

            DA.SetDataTree(0, cleanData);
            for (var i = 1; i < Params.Input.Count; i++)
            {
                GH_Structure<IGH_Goo> cleaningTree = new GH_Structure<IGH_Goo>();

                // A secondary with no data is skipped and its output left unset, while later
                // inputs still run.
                if (!DA.GetDataTree(i, out cleaningTree)) continue;
                try
                {
                    DA.SetDataTree(i, cleanData.GetMatchingBranches(cleaningTree));
                }
                catch (Exception e)
                {
                    // A failed match becomes a warning for that input only, and the loop moves on.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.ef_Get_Matching_Branches; }
        }

        /// <summary>
        /// Each implementation of GH_Component must provide a unique ID.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{689BEE23-2C4C-4C01-B94C-E06A2B1CC5EF}"); }
        }

        #region variability
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output) return false;
            if (index == 0) return false;
            // Nothing can be inserted at index 0, ahead of the primary. Inserting stops once ten
            // inputs exist.
            return Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output) return false;
            // With only two inputs nothing can be removed, so the primary and one secondary
            // remain.
            if (Params.Input.Count <= 2) return false;
            if (index == 0) return false;
            return true;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var output = new Param_GenericObject();
            // The output is registered at the same index as the new input, which keeps input i
            // paired with output i. The blank input is named later in maintenance.
            Params.RegisterOutputParam(output, index);
            return new Param_GenericObject {NickName = string.Empty};
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removing the output at the same index keeps the output count equal to the input
            // count. The second maintenance loop relies on this when it indexes outputs by the
            // input count.
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // With three inputs, for example, indices 1 and 2 become Secondary Data 1 and 2, with
            // nicknames 1 and 2, tree access and optional.
            for (var i = 1; i < Params.Input.Count; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Secondary Data {i}";
                param.NickName = i.ToString();
                param.Description = "Optional list of branches to filter synchronously";
                param.Access = GH_ParamAccess.tree;
                param.Optional = true;
            }

            for (var j = 1; j < Params.Input.Count; j++)
            {
                Params.Output[j].Name = $"Secondary Data {j}";
                Params.Output[j].NickName = j.ToString();
                Params.Output[j].Description = $"Synchronous data in {j}";
                Params.Output[j].Access = GH_ParamAccess.tree;
            }
        }
        #endregion
        #endregion
    }
}
