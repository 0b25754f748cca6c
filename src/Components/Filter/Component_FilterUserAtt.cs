/*
 * Filters a list of attributes or referenced geometry by user-attribute key and value pairs, and
 * carries any number of aligned secondary lists along with it. BeforeSolveInstance checks the
 * inputs once per solution, counts the flattened keys and builds one DefaultFilter over all
 * attribute data. SolveInstance then reuses that filter on each iteration. When exactly one key is
 * given, each value gets its own output sub-branch; otherwise all values go to the filter
 * together. The variable-parameter methods pair secondary inputs from index 3 with outputs from
 * index 1, so input i feeds output i - 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Grasshopper.Kernel.Parameters;

namespace SelreTo.Components.Filter
{
    public class Component_FilterUserAtt : SelreToComponent, IGH_VariableParameterComponent
    {
        private DefaultFilter filter; //collection of keys to use for query
        private int keysCount = 0; //number of keys provided
        private bool inputsAreValid = true; //checker to ensure valid inputs detected

        public Component_FilterUserAtt() : base("Filter by User Attributes", "FilterAtt", "Filter objects by their user attributes. Optional Parallel filtering as well.", "selreTo", "02 Filter")
        {
            this.AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.");
        }

        //add inputs
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs 0 to 2 are fixed. Every index from 3 up is a secondary stream added at
            // runtime, and the loops below depend on that layout.
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.list);
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.list);

            // Must run after the three inputs are added, because it indexes Params.Input[0] to
            // Params.Input[2].
            this.RegisterAutoFills();
        }

        //add outputs
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Only the primary output is registered here. CreateParameter adds one secondary
            // output for each secondary input.
            pManager.Register_GenericParam("Geometry", "G", "Filtered Object(s)", GH_ParamAccess.tree);
        }

        //generate right click context menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // Ignore Case reads as true when it has never been set, and SolveInstance reads the
            // same key.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        internal override void RegisterAutoFills()
        {
            // Key choices are sourced from the Attributes input. The Val list is registered
            // against both the Attributes input and the Key input.
            Interaction.AutoFillValueList.RegisterParam(this.Params.Input[0], this.Params.Input[2], Interaction.AutoFillValueList.ValueListType.Keys);
            Interaction.AutoFillValueList.RegisterParam(this.Params.Input[1], this.Params.Input[2], Interaction.AutoFillValueList.ValueListType.Values, this.Params.Input[0]);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Reset at the start of each solution, so an earlier failure does not carry over. Once
            // false, every SolveInstance iteration returns without setting output.
            this.inputsAreValid = true;

            //verify the keys are a single list
            if (Params.Input[0].VolatileData.PathCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Filter Keys must be a single list - cannot accept trees.");
                this.inputsAreValid = false;
            }

            //verify the parallel streams are aligned with the primary
            for(int i = 3; i < Params.Input.Count; i++)
            {
                // Secondary items are later removed by the index of the attribute beside them, so
                // each secondary stream must line up with the primary branch for branch and item
                // for item.
                if (Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[2]))
                {
                    continue;
                }
                else
                {
                    // The stream number is the input index minus 2, which matches the nickname
                    // given in VariableParameterMaintenance: input 3 is Stream 1.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Parallel streams must have the same tree structure as the primary. Stream {i-2} does not.");
                    this.inputsAreValid = false;
                }
            }

            // Keys are taken from every branch, skipping nulls, and converted to text. For
            // example, a single key "Level" gives keysCount 1.
            var keys = Params.Input[0].VolatileData.AllData(true).Select(x => x.ToString()).ToList();

            this.keysCount = keys.Count;

            // Built once per solution over all attribute data, nulls included, and shared by every
            // SolveInstance iteration.
            this.filter = new DefaultFilter(Params.Input[2].VolatileData.AllData(false), keys);
        }

        //solver
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.inputsAreValid)
                return;

            var attributes = new List<IGH_Goo>();
            // Reads the attributes and values of this iteration's branch. The keys were already
            // handed to the filter in BeforeSolveInstance.
            DA.GetDataList(2, attributes);

            var refKeys = new List<string>();
            DA.GetDataList(0, refKeys);

            var refValues = new List<string>();
            DA.GetDataList(1, refValues);

            var returnedItems = new GH_Structure<IGH_Goo>();

            //compare GH_Path's of all lists for comparison
            int keysPathCount = Params.Input[0].VolatileData.PathCount;
            // The output path comes from the input with the most branches, with ties going to Key
            // and then Val. With Key at 1 branch, Val at 3 and Attributes at 2, iteration 2 takes
            // Val's third path.
            int valsPathCount = Params.Input[1].VolatileData.PathCount;
            int attPathCount = Params.Input[2].VolatileData.PathCount;

            GH_Path iterPath;

            //find the longest GH_Path so that we can iterate through Keys/Vals to create result for each key
            if(keysPathCount >= valsPathCount && keysPathCount >= attPathCount)
            {
                iterPath = Params.Input[0].VolatileData.Paths[DA.Iteration];
            }
            else if (valsPathCount >= keysPathCount && valsPathCount >= attPathCount)
            {
                iterPath = Params.Input[1].VolatileData.Paths[DA.Iteration];
            }
            else
            {
                iterPath = Params.Input[2].VolatileData.Paths[DA.Iteration];
            }

            //if we only have a single key, we want to create a new branch for each value
            if(keysCount == 1)
            {
                //iterate through the values
                for(int i = 0; i < refValues.Count; i++)
                {
                    returnedItems = new GH_Structure<IGH_Goo>();

                    // Filters on one value at a time. It passes the toggle state at index 0 and
                    // the negated Ignore Case setting, which is false unless the menu item is
                    // unchecked.
                    var returnedObjs = this.filter.FilterList(attributes, refValues[i], this.booleanToggles[0].State, !GetValue("ignoreCase", true));

                    // Each value is nested under its own index. With iterPath {0} and values "A"
                    // and "B", results land in {0;0} and {0;1}.
                    GH_Path attIterPath = iterPath.AppendElement(i);

                    returnedItems.AppendRange(returnedObjs, attIterPath);

                    DA.SetDataTree(0, returnedItems);

                    //now iterate through all parallel inputs and filter those that passed
                    for(int j = 3; j < Params.Input.Count; j++)
                    {
                        var parallelInput = new List<IGH_Goo>();
                        // The secondary list for the same iteration, expected to match attributes
                        // item for item.
                        DA.GetDataList(j, parallelInput);

                        var parallelOutput = new GH_Structure<IGH_Goo>();

                        // Walks backwards so RemoveAt does not shift indices still to be checked.
                        // An item stays only if the attribute at the same index is in the filter
                        // result. For example, attributes [a,b,c] with result [a,c] turn secondary
                        // [1,2,3] into [1,3].
                        for(int k = attributes.Count - 1; k >= 0; k--)
                        {
                            if (!returnedObjs.Contains(attributes[k]))
                            {
                                parallelInput.RemoveAt(k);
                            }
                        }

                        parallelOutput.AppendRange(parallelInput, attIterPath);

                        // Input j writes to output j - 2, so input 3 fills output 1.
                        DA.SetDataTree(j - 2, parallelOutput);
                    }
                }
            }
            else
            {
                // With zero keys or several keys, all values are filtered in one call, and the
                // result keeps this iteration's path with no extra nesting.
                var returnedObjs = this.filter.FilterList(attributes, refValues, this.booleanToggles[0].State, !GetValue("ignoreCase", true));

                GH_Path attIterPath = iterPath;

                returnedItems.AppendRange(returnedObjs, iterPath);

                DA.SetDataTree(0, returnedItems);

                //now iterate through all parallel inputs and filter those that passed
                for (int j = 3; j < Params.Input.Count; j++)
                {
                    var parallelInput = new List<IGH_Goo>();
                    DA.GetDataList(j, parallelInput);

                    var parallelOutput = new GH_Structure<IGH_Goo>();

                    // The same backward, index-paired removal as in the single-key branch.
                    for (int k = attributes.Count - 1; k >= 0; k--)
                    {
                        if (!returnedObjs.Contains(attributes[k]))
                        {
                            parallelInput.RemoveAt(k);
                        }
                    }

                    parallelOutput.AppendRange(parallelInput, attIterPath);

                    DA.SetDataTree(j - 2, parallelOutput);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Filter_by_User_Attributes;
        public override Guid ComponentGuid => new Guid("DD9CC658-951A-44FE-AD6A-E34135C6FC3D");
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only positions after the fixed three accept new inputs, and only while fewer than 10
            // inputs exist. That allows at most 7 secondary streams.
            return side != GH_ParameterSide.Output && index > 2 && Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only secondary inputs can be removed; the three fixed inputs always remain.
            return side != GH_ParameterSide.Output && Params.Input.Count > 3 && index > 2;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            //generate new outputs
            Param_GenericObject output = new Param_GenericObject();
            // Each new secondary input gets its paired output at index - 2, keeping input i
            // aligned with output i - 2.
            this.Params.RegisterOutputParam(output, index - 2);

            //generate a matching inputs
            Param_GenericObject input = new Param_GenericObject();
            // The empty nickname is filled in by VariableParameterMaintenance.
            input.NickName = string.Empty;


            return input;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the output paired with the secondary input at this index.
            this.Params.UnregisterOutputParameter(Params.Output[index - 2]);

            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Renumbers secondary inputs by position: input 3 becomes "Secondary Data 1" with
            // nickname "1", input 4 becomes "Secondary Data 2", and so on.
            for (int i = 3, loopTo = Params.Input.Count - 1; i <= loopTo; i++)
            {
                var param = Params.Input[i];
                param.Name = string.Format("Secondary Data {0}", i - 2);
                param.NickName = (i - 2).ToString();
                param.Description = "Optional list of branches to filter synchronously";
                param.Access = GH_ParamAccess.list;
                param.Optional = true;
            }

            // Outputs 1 to Count - 3 mirror the secondary inputs, so with 5 inputs that is outputs
            // 1 and 2. Output 0 is left unchanged.
            for (int i = 1, loopTo1 = Params.Input.Count - 3; i <= loopTo1; i++)
            {
                Params.Output[i].Name = string.Format("Secondary Data {0}", i);
                Params.Output[i].NickName = i.ToString();
                Params.Output[i].Description = string.Format("Synchronous data in {0}", i);
                Params.Output[i].Access = GH_ParamAccess.tree;
            }
        }
    }
}
