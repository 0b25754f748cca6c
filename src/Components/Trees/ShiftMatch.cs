/*
 * Shifts each secondary tree so that its structure matches a guide tree. The guide tree goes to
 * output 0 unchanged. Each secondary input i is passed with the guide to
 * Utilities.Trees.ShiftMatch, together with the "Shift From Start" toggle, and the result goes to
 * output i. An exception is reported as an error for that input only, and the loop moves on.
 * Secondary inputs can be added up to nine, with outputs kept at matching indices.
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
    public class Component_ShiftMatch : Types.Components.SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_ShiftMatch() : base("ShiftMatch", "ShiftM", "Shift a data tree to match the structure of a guide tree", "selreTo", "07 Trees")
        {
            // This toggle is booleanToggles[0]. The utility receives it to choose whether to shift
            // from the start of the paths.
            AddToggleState("shiftFromStart", "Shift From Start", "", "Shift Start",
           "When checked, will shift from the top levels of the tree (the beginning of the paths)",
           false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Guide Tree", "G", "Tree that will determine the depth of shifting", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to graft synchronously", GH_ParamAccess.tree);
            pManager[1].Optional = true;
        }



        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Guide Tree", "G", "Guide Tree", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);

        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out tree)) return;


            // The guide tree is passed through unchanged, so the guide sits alongside the shifted
            // trees in the output.
            DA.SetDataTree(0, tree);

            for (int i = 1; i < Params.Input.Count; i++)
            {

                GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
                // A secondary input whose GetDataTree call fails is skipped, and its output is not
                // set.
                if (!DA.GetDataTree(i, out inputTree)) { continue; }


                try
                {
                    // The guide supplies the target structure and inputTree is the data being
                    // shifted.
                    var outputTree = SelreTo.Utilities.Trees.ShiftMatch(tree, inputTree, booleanToggles[0].State);

                    DA.SetDataTree(i, outputTree);
                }
                catch (Exception e)
                {
                    // Only the exception text is shown, without the index of the failing input.
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);


                }



            }

        }


        protected override System.Drawing.Bitmap Icon => SelreTo.Properties.Resources.ef_ShiftMatch;

        public override Guid ComponentGuid => new("CF253C7B-4597-4EB1-B82D-35C77505929C");




        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // The guide input at index 0 stays first, and the count check before inserting caps
            // the inputs at 10.
            return side != GH_ParameterSide.Output && index != 0 && this.Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // At least the guide and one secondary input always remain.
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject output = new Param_GenericObject();
            // An output is inserted at the same index as the new input, so each secondary input
            // keeps its own output.
            Params.RegisterOutputParam(output, index);


            Param_GenericObject input = new Param_GenericObject();
            input.NickName = String.Empty;
            return input;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Only the paired output is removed here. Returning true allows the input to be
            // removed.
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        /// <summary>
        /// Renumbers the secondary inputs and outputs from 1 after each insert or removal. This
        /// relies on the two lists having equal length.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                IGH_Param parameter = Params.Input[i];
                parameter.Name = string.Format("Secondary Data {0}", i);
                parameter.NickName = i.ToString();
                parameter.Description = "Optional list of branches to shift.";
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
