/*
 * Regroups a tree of objects by the values of one or more user-text keys. SolveInstance sorts the
 * Attributes tree by the first key with Utilities.Filter.Sort, then sorts that result again by
 * each further key in input order. The values found for each key go to the output with the same
 * index as that key's input. Every added key input gets a paired values output at the same index,
 * and the variable-parameter members keep these pairs in step.
 */
using System;

using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;

using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Filter
{
    public class Component_SortByKey : Types.Components.SelreToComponent, IGH_VariableParameterComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public Component_SortByKey() : base("Sort By Key", "SortKey", "Graft a tree by its User Text keys. Will create a new branch for each unique key.", "selreTo", "02 Filter")
        {
            
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.tree);
            pManager.AddTextParameter("Key 1", "[]K1", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.item);
            Interaction.AutoFillValueList.RegisterParam(Params.Input[1], Params.Input[0], Interaction.AutoFillValueList.ValueListType.Keys);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Sorted Objects", "O", "Sorted Objects", GH_ParamAccess.tree);
            pManager.Register_StringParam("Values", "V1", "Found Values", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> objs = new GH_Structure<IGH_Goo>();
            // Attributes are read as a whole tree, so sorting works across all of its branches at
            // once.
            DA.GetDataTree(0, out objs);
            string key = "";
            // If the first key is missing, the method returns before any output is set.
            if (!DA.GetData(1, ref key)) return;
            GH_Structure<GH_String> Vals = new GH_Structure<GH_String>();
            GH_Structure<IGH_Goo> tree = Utilities.Filter.Sort(objs, Utilities.Filter.FilterType.Key, out Vals, key);
            DA.SetDataTree(1, Vals);
            // Each extra key sorts the previous result rather than the original tree, so the keys
            // apply in input order.
            for (int i=2; i<Params.Input.Count; i++)
            {
                // A missing extra key returns before output 0 is set, although the values outputs
                // for earlier keys are already set.
                if (!DA.GetData(i, ref key)) return;
                tree = Utilities.Filter.Sort(tree, Utilities.Filter.FilterType.Key, out Vals, key);
                DA.SetDataTree(i, Vals);
            }
            DA.SetDataTree(0, tree);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Keys can only be added after Key 1, which keeps the Attributes input and the first
            // key fixed.
            return side == GH_ParameterSide.Input && index > 1;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // At least one key must always remain, so Key 1 and the Attributes input cannot be
            // removed.
            return side == GH_ParameterSide.Input && Params.Input.Count > 2 && index > 1;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The output is registered at the same index as the new input, so key input i always
            // pairs with values output i.
            Params.RegisterOutputParam(new Param_String(), index);
            return new Param_String();
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the values output at the same index as the removed key input.
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            for (int i = 2; i < Params.Input.Count; i++)
            {
                var param = Params.Input[i];
                param.Name = $"Search Key {i}";
                param.NickName = $"[]K{i}";
                param.Description = "Additional Search Key. Will create another layer to the tree.";
                param.Access = GH_ParamAccess.item;

                // Every extra key gets the same auto-fill link to the Attributes input as Key 1.
                Interaction.AutoFillValueList.RegisterParam(param, Params.Input[0], Interaction.AutoFillValueList.ValueListType.Keys);

                // The matching output shares index i, following the pairing set up in
                // CreateParameter.
                var param_Out = Params.Output[i];
                param_Out.Name = "Values";
                param_Out.NickName = $"V{i}";
                param_Out.Description = "Found values, structured in parallel";
                param_Out.Access = GH_ParamAccess.tree;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ef_Sort_by_Key; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("EDF795F1-FE2C-484A-92D6-B40601D8E10A"); }
        }
    }
}
