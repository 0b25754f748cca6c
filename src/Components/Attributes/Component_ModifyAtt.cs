/*
 * Makes a new attribute set from existing attributes or referenced geometry, adding user text and
 * optionally replacing the name and layer. BeforeSolveInstance checks key and value tree shapes
 * once per solution. Any resulting warning stops every SolveInstance call. Optional Name (index 3)
 * and Layer (index 4) inputs are appended by the user. SolveInstance reads them by name only when
 * the input count shows they exist.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

using SelreTo.Components.Params;
using SelreTo.Types.Components;
using SelreTo.Types;
using SelreTo.Utilities;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using SelreTo.Interaction;
using Grasshopper.Kernel.Parameters;

namespace SelreTo.Components.Attributes
{
    public class Component_ModifyAtt : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_ModifyAtt()
          : base("Modify selreTo Attributes", "ModAtt",
              "Modify attributes of selreTo Attributes or Referenced Geometry",
              "selreTo Beta", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Geometry or selreTo Attributes", "A", "selreTo Attributes to modify", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }

        protected override void BeforeSolveInstance()
        {
            // Matching paths and counts pass directly. Otherwise a single key list may be shared
            // by several value branches. For example, 3 keys in one branch with two value branches
            // of 3 items passes, but a value branch of 2 items raises a warning.
            if (Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[1], Params.Input[2])) return;
            if (Params.Input[1].VolatileData.PathCount != 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Lists of Keys and Values should be the same length.");
                return;
            }

            // With one key path, the total volatile count equals the length of that single key
            // list.
            int keyCount = Params.Input[1].VolatileDataCount;

            for (int i = 0; i < Params.Input[2].VolatileData.PathCount; i++)
            {
                if (Params.Input[2].VolatileData.get_Branch(i).Count != keyCount)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Lists of Keys and Values should be the same length.");
                }
            }
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A warning raised in BeforeSolveInstance, such as a key/value length mismatch, makes
            // each iteration return without output.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count > 0) return;

            IGH_Goo referencedGeometry = null;
            if (!DA.GetData<IGH_Goo>(0, ref referencedGeometry)) return;

            SelreToData attributes = referencedGeometry.GetSelreToData();


            List<string> keys = new List<string>();
            DA.GetDataList("User Keys", keys);

            List<string> values = new List<string>();
            DA.GetDataList("User Values", values);

            string name = null;
            // GetData by name needs the parameter to exist, so the Name and Layer inputs are read
            // only when they have been appended.
            if (Params.Input.Count > 3)
            {
                DA.GetData("Name", ref name);
            }

            object layerInput = null;
            if (Params.Input.Count > 4)
            {
                DA.GetData("Layer", ref layerInput);
            }

            try
            {
                SelreToLayer layer = Utilities.Attributes.GetSelreToLayerFromGeneric(layerInput);
                // Edits are written to newAttributes, the object built from the incoming
                // attributes, which is what gets output.
                SelreToData newAttributes = new SelreToData(attributes);

                // Pairs keys and values by index, and a repeated key is overwritten by its later
                // value. If there are fewer values than keys, the index throws and the catch
                // reports it as an error.
                for (int i = 0; i < keys.Count; i++)
                {
                    newAttributes.Attributes.SetUserString(keys[i], values[i]);
                }
                // An empty or missing name keeps the existing name, and a null layer keeps the
                // existing layer.
                if (!string.IsNullOrEmpty(name))
                {
                    newAttributes.Attributes.Name = name;
                }
                if (!(layer is null))
                {
                    newAttributes.Layer = layer;
                }

                DA.SetData(0, newAttributes);

            }
            catch (Exception e)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }
        protected override Bitmap Icon => Properties.Resources.Selreto_ModifyEFAtt;

        public override Guid ComponentGuid => new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935");

        /// <summary>
        /// Inputs can only be appended at the end, and only while there are at most 4. This allows
        /// index 3 (Name) and then index 4 (Layer).
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input) return false;
            if (Params.Input.Count > 4) return false;
            if (Params.Input.Count != index) return false;

            return true;
        }
        /// <summary>
        /// Only the last input can be removed, and the first three fixed inputs are never removed.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output) return false;
            if (Params.Input.Count - 1 != index) return false;
            if (Params.Input.Count <= 3) return false;

            return true;
        }

        /// <summary>
        /// The names "Name" and "Layer" given here must match the names SolveInstance passes to
        /// DA.GetData.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (index > 4) return new Param_String();

            switch (index)
            {
                // Any index up to 3 gets the Name input, and given the insert rules that is only
                // index 3.
                default:
                    Param_String name = new Param_String()
                    {
                        Name = "Name",
                        NickName = "N",
                        Description = "Object Name",
                        Optional = true
                    };
                    return name;
                case 4:
                    Param_Layer layer = new Param_Layer()
                    {
                        Name = "Layer",
                        NickName = "[]L",
                        Description = "Object Layer. Connect ValueList for active layers.",
                        Optional = true
                    };
                    // Registers the new layer input with AutoFillValueList using the Layers list
                    // type, as Component_DefineObjAtt does for its fixed layer input.
                    AutoFillValueList.RegisterParam(layer, AutoFillValueList.ValueListType.Layers);
                    return layer;
            }
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {

        }

    }
}
