/*
 * Cleans a primary data tree and applies the same cleaning, guided by the primary tree, to up to
 * nine secondary trees. The primary tree is passed to Utilities.Trees.CleanParallel as both guide
 * and data, and each secondary input i is then cleaned against that guide into output i. Any
 * exception from a secondary input becomes an error message, and that output is left unset. The
 * variable-parameter methods keep the inputs and outputs paired by index: adding an input also
 * adds an output at the same position, removing one removes its output, and the maintenance pass
 * renumbers both sides.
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
    public class Component_CleanParallel : Types.Components.SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_CleanParallel() : base("Clean Parallel", "CleanP", "Clean the primary data tree and output all respective secondary objects per item", "selreTo", "07 Trees")
        {
            // booleanToggles[0] holds this flag, which SolveInstance passes to every CleanParallel
            // call.
            AddToggleState("removeEmpty", "Remove Empty Branches", "", "Remove Empty",
           "When checked, empty branches will be removed.",
           false);
        }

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
            GH_Structure<IGH_Goo> primaryTree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out primaryTree)) return;

            // Passing primaryTree twice makes the primary tree be cleaned by its own contents.
            var outputTreePrimary = SelreTo.Utilities.Trees.CleanParallel(primaryTree, primaryTree, booleanToggles[0].State);
            DA.SetDataTree(0, outputTreePrimary);


            // Index 0 is the primary input, so the loop covers only the secondary inputs. An input
            // whose GetDataTree call fails is skipped, and its output is not set.
            for (int i = 1; i < Params.Input.Count; i++)
            {

                GH_Structure<IGH_Goo> secondaryTree = new GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree(i, out secondaryTree)) { continue; }


                try
                {
                    // The original primaryTree is the guide here, not the cleaned output, so every
                    // secondary is matched against the same uncleaned structure.
                    var outputTreeSecondary = SelreTo.Utilities.Trees.CleanParallel(primaryTree, secondaryTree, booleanToggles[0].State);

                    DA.SetDataTree(i, outputTreeSecondary);
                }
                catch (Exception e)
                {
                    // The exception text is followed by the index of the input that raised it.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{e.Message} This is not the case for input {i}.");

                }



            }

        }


        protected override System.Drawing.Bitmap Icon => SelreTo.Properties.Resources.ef_Clean_Parallel;

        public override Guid ComponentGuid => new("B1C12861-E70A-4E40-B41B-5DBD89B39F13");




        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inserts are allowed only on the input side and never at index 0, so the primary
            // input stays first. The count check before inserting caps the inputs at 10, which is
            // one primary plus nine secondaries.
            return side != GH_ParameterSide.Output && index != 0 && this.Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Index 0 can't be removed and at least two inputs must remain, so one secondary input
            // always exists.
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0;
        }

        /// <summary>
        /// Registering an output at the same index keeps input i and output i paired. The new input
        /// starts with an empty nickname until VariableParameterMaintenance names it.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject output = new Param_GenericObject();
            Params.RegisterOutputParam(output, index);


            Param_GenericObject input = new Param_GenericObject();
            input.NickName = String.Empty;
            return input;
        }

        /// <summary>
        /// Only the output at the matching index is removed here. Returning true lets the input
        /// itself be removed.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        /// <summary>
        /// Renumbers every secondary input and output from 1. For example, removing input "2" from
        /// P,1,2,3 leaves P,1,2. The second loop indexes Params.Output by input positions, so it
        /// depends on both sides having the same count.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                IGH_Param parameter = Params.Input[i];
                parameter.Name = string.Format("Secondary Data {0}", i);
                parameter.NickName = i.ToString();
                parameter.Description = "Optional list of branches to filter synchronously";
                parameter.Access = GH_ParamAccess.tree;
                parameter.Optional = true;

            }

            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                Params.Output[i].Name = string.Format("Secondary Data {0}", i);
                Params.Output[i].NickName = i.ToString();
                Params.Output[i].Description = $"Synchronous data in {i}";
                Params.Output[i].Access = GH_ParamAccess.tree;


            }

        }


    }
}
