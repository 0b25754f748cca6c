/*
 * Filters each branch of objects by user-attribute key/value pairs. Any extra secondary input
 * lists are carried along so their items stay aligned with the objects that are kept.
 * BeforeSolveInstance checks that every secondary input has the same tree structure as the
 * Attributes input, and it blocks solving if one does not. SolveInstance has two modes. If the key
 * and value lists are the same length, it filters once with Utilities.Filter.ByKeyValue. If there
 * is a single key and several values, it filters once per value into its own sub-branch. The
 * variable-parameter members keep one secondary output for each secondary input, offset by two, so
 * input 3 maps to output 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Filter
{
    public class Component_FilterUserAtt_Old : Types.Components.SelreToComponent, IGH_VariableParameterComponent
    {
        public override GH_Exposure Exposure =>
            GH_Exposure.hidden;
        /// <summary>
        /// BeforeSolveInstance sets this once per solution and every SolveInstance iteration reads
        /// it. While it is false, all iterations are skipped.
        /// </summary>
        private bool inputsAreValid = true;

        public Component_FilterUserAtt_Old() : base("Filter by User Attributes", "FilterAtt", "Filter objects by their user attributes. Optional Parallel filtering as well.", "selreTo", "02 Filter")
        {
            AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.", false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs 0 to 2 are fixed, and every input from index 3 on is treated as a secondary
            // stream.
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.list);
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.list);
            // Links the Key input to the Attributes input so the key value list can be auto-filled
            // from it.
            Interaction.AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[2], Interaction.AutoFillValueList.ValueListType.Keys);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Filtered Object(s)", GH_ParamAccess.tree);
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Ignore Case defaults to true. ByKeyValue receives the negated value of this setting.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Reset here so that a mismatch from an earlier solution does not keep blocking later
            // ones.
            inputsAreValid = true;

            for (int i = 3; i < Params.Input.Count; i++)
            {
                if (!Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[2]))
                {
                    // Stream numbers are the input index minus two, so input 3 is reported as
                    // stream 1, which matches the output naming.
                    AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the primary. Stream {i - 2} does not.");
                    inputsAreValid = false;
                }
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!inputsAreValid)
            {
                return;
            }

            var objs = new List<IGH_Goo>();
            DA.GetDataList(2, objs);
            var keys = new List<string>();
            DA.GetDataList(0, keys);
            var vals = new List<string>();
            DA.GetDataList(1, vals);

            GH_Structure<IGH_Goo> newTree = new GH_Structure<IGH_Goo>();

            // Get Current structure path
            int kCount = Params.Input[0].VolatileData.PathCount;
            int vCount = Params.Input[1].VolatileData.PathCount;
            int oCount = Params.Input[2].VolatileData.PathCount;

            GH_Path curPath;

            // The output path comes from whichever input has the most branches, with ties going to
            // Key and then Val. For example, with Key at 1 branch, Val at 1 and Attributes at 4,
            // iteration 2 uses the third Attributes path.
            if ((kCount >= vCount) && (kCount >= oCount))
            {
                curPath = Params.Input[0].VolatileData.Paths[DA.Iteration];
            }
            else if ((vCount >= kCount) && (vCount >= oCount))
            {
                curPath = Params.Input[1].VolatileData.Paths[DA.Iteration];
            }
            else
            {
                curPath = Params.Input[2].VolatileData.Paths[DA.Iteration];
            }

            // Actual Component
            if (keys.Count == vals.Count)
            {
                var filteredObjs = Utilities.Filter.ByKeyValue(objs, keys, vals, out List<IGH_Goo> rejected, !GetValue("ignoreCase", true), booleanToggles[0].State);

                newTree.AppendRange(filteredObjs, curPath);
                DA.SetDataList(0, newTree);

                for (int i = 3; i < Params.Input.Count; i++)
                {
                    var referenced = new List<IGH_Goo>();
                    DA.GetDataList(i, referenced);

                    var newRefObjList = new List<IGH_Goo>();
                    var newRefTree = new GH_Structure<IGH_Goo>();

                    // Secondary items are picked by index: referenced[j] is kept when objs[j] is
                    // in the filtered list. This means each secondary list must be at least as
                    // long as the Attributes list.
                    for (int j = 0; j < objs.Count; j++)
                    {
                        if (filteredObjs.Contains(objs[j]))
                        {
                            newRefObjList.Add(referenced[j]);
                        }
                    }

                    newRefTree.AppendRange(newRefObjList, curPath);
                    // Secondary input i is written to output i - 2.
                    DA.SetDataList(i - 2, newRefTree);
                }
            }
            else if (keys.Count == 1)
            {
                var filteredObjs = new List<IGH_Goo>();
                for (int i = 0; i < vals.Count; i++)
                {
                    var newPath = curPath.AppendElement(i);

                    List<string> newVals = new List<string>() { vals[i] };
                    // Each pass sends the single key with a one-element value list, so
                    // filteredObjs holds only the matches for vals[i].
                    filteredObjs = Utilities.Filter.ByKeyValue(objs, keys, newVals, out List<IGH_Goo> rejected, !GetValue("ignoreCase", true), booleanToggles[0].State);
                    newTree.AppendRange(filteredObjs, newPath);

                    // The secondary lists are read again and filtered against this value's
                    // matches, using the same sub-branch path.
                    for (int k = 3; k < Params.Input.Count; k++)
                    {
                        var referenced = new List<IGH_Goo>();
                        DA.GetDataList(k, referenced);

                        var newRefObjList = new List<IGH_Goo>();
                        var newRefTree = new GH_Structure<IGH_Goo>();

                        for (int j = 0; j < objs.Count; j++)
                        {
                            if (filteredObjs.Contains(objs[j]))
                            {
                                newRefObjList.Add(referenced[j]);
                            }
                        }

                        newRefTree.AppendRange(newRefObjList, newPath);
                        DA.SetDataTree(k - 2, newRefTree);
                    }
                }

                // The main tree is set once, after every value has added its sub-branch.
                DA.SetDataTree(0, newTree);
            }
            else
            {
                // More than one key with a value list of a different length sets no outputs.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"If there is more than one Key input, then the list of Values must be the same length.");
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Filter_by_User_Attributes; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("CFA44321-B911-4401-BFCC-6D8329ED2356"); }
        }

        /// <summary>
        /// Secondary inputs can only be inserted after index 2, and only while there are fewer than
        /// 10 inputs, which allows at most 7 secondary streams.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && index > 2 && Params.Input.Count < 10;

        public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && Params.Input.Count > 3 && index > 2;

        /// <summary>
        /// Registers a paired output at index - 2 before returning the new input, which keeps
        /// inputs and outputs in step.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject param = new Param_GenericObject();
            Params.RegisterOutputParam(param, index - 2);
            return new Param_GenericObject() { NickName = string.Empty };
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the output paired with the removed input, found by the same offset of two.
            Params.UnregisterOutputParameter(Params.Output[index - 2]);
            return true;
        }
        /// <summary>
        /// Renumbers all secondary inputs and outputs after an insert or remove. Inputs are set to
        /// list access and outputs to tree access.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            var lastIndex = Params.Input.Count - 1;
            for (int i = 3; i <= lastIndex; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Secondary Data {i - 2}";
                param.NickName = (i - 2).ToString();
                param.Description = $"Optional list of branches to filter synchronously";
                param.Access = GH_ParamAccess.list;
                param.Optional = true;
            }

            // Output 0 holds the main result, so secondary outputs run from 1 to the input count
            // minus 3.
            for (int i = 1; i <= Params.Input.Count - 3; i++)
            {
                var param = Params.Output[i];
                param.Name = $"Secondary Data {i}";
                param.NickName = i.ToString();
                param.Description = $"Synchronous data in {i}";
                param.Access = GH_ParamAccess.tree;
            }
        }
    }
}
