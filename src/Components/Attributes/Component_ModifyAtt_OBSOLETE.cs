/*
 * Takes selreTo attributes or referenced geometry, resolves its data and writes the given
 * key/value pairs into it as user text. It can also set the object name and layer.
 * BeforeSolveInstance checks once per solution that the Keys and Values trees line up and warns if
 * they don't. SolveInstance then produces no output while any warning is present. Name and Layer
 * are optional inputs the user appends through the context menu at indices 3 and 4, and
 * SolveInstance reads them only when the input count shows they exist.
 */
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    public class Component_ModifyAtt_OBSOLETE : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_ModifyAtt_OBSOLETE()
          : base("Modify selreTo Attributes", "ModAtt", 
                "Modify attributes of selreTo Attributes or Referenced Geometry",
                "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Geometry or selreTo Attributes", "A",
                "selreTo Attributes to modify", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K",
                "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V",
                "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Attributes");
        }
        protected override void BeforeSolveInstance()
        {
            // Keys and Values trees with matching paths and branch counts pass without any
            // warning.
            if (Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[1], Params.Input[2])) return;

            // With a single Keys branch, the same keys are paired with every Values branch, so
            // each Values branch must hold exactly keyCount items. For example, 3 keys against
            // Values branches of 3 and 2 items raises a warning for the second branch.
            if (Params.Input[1].VolatileData.PathCount == 1)
            {
                // Both keys and values should match in any paths, so outputs can still
                // be appropriately paired in a UserText description
                int keyCount = Params.Input[1].VolatileDataCount;
                for (int i = 0; i < Params.Input[2].VolatileData.PathCount; i++)
                {
                    if (Params.Input[2].VolatileData.get_Branch(i).Count != keyCount)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            "Lists of Keys and Values should be the same length.");
                }
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "Lists of Keys and Values should be the same length.");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Any warning already on the component, including the length warning from
            // BeforeSolveInstance, ends the iteration before inputs are read, so Attributes stays
            // unset.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning ).Count > 0) return;

            IGH_Goo? rhinoGoo = null;
            if (!DA.GetData(0, ref rhinoGoo)) return;
            var efData = Utilities.Attributes.GetSelreToData(rhinoGoo);

            List<string> keys = new List<string>();
            DA.GetDataList("User Keys", keys);
            List<string> values = new List<string>();
            DA.GetDataList("User Values", values);
            string? name = null;
            // Name and Layer exist only after the user has added them, so the input count guards
            // each lookup by name.
            if (Params.Input.Count > 3) DA.GetData("Name", ref name);
            IGH_Goo? layer = null;
            if (Params.Input.Count > 4) DA.GetData("Layer", ref layer);

            try
            {
                var selreToLayer = Utilities.Attributes.GetSelreToLayerFromGeneric(layer);
                // The output starts from the data resolved from input 0, and the user strings,
                // name and layer are then set on it.
                Types.SelreToData outputAttribute = new Types.SelreToData(efData);
                // Keys and Values pair by index, and extra values are ignored. Fewer values than
                // keys makes values[i] throw inside the try, and the catch reports that as an
                // error.
                for (int i = 0; i < keys.Count; i++)
                {
                    outputAttribute.Attributes.SetUserString(keys[i], values[i]);
                }
                // A missing or empty name keeps the name already in the data.
                if (!String.IsNullOrEmpty(name))
                    outputAttribute.Attributes.Name = name;
                // A null layer result keeps the layer already in the data.
                if (selreToLayer != null)
                    outputAttribute.Layer = selreToLayer; 

                DA.SetData(0, outputAttribute);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }
        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Selreto_ModifyEFAtt;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935");
        /// <summary>
        /// User can add parameters through the context menu (optional - name, layer)
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) =>
            side == GH_ParameterSide.Input &&
            Params.Input.Count <= 4 &&
            Params.Input.Count == index;
        /// <summary>
        /// User can remove parameters through the context menu (optional - name, layer)
        /// </summary>

        public bool CanRemoveParameter(GH_ParameterSide side, int index) => 
            side != GH_ParameterSide.Output &&
            Params.Input.Count - 1 == index &&
            Params.Input.Count > 3;

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            switch (index)
            {
                // Any index of 3 or lower yields the Name input; under CanInsertParameter this is
                // reached only at index 3.
                case <= 3:
                    return new Param_String()
                    {
                        Name = "Name",
                        NickName = "N",
                        Description = "Object Name",
                        Optional = true,
                    };
                case 4:
                    Params.Param_Layer layerParam = new Params.Param_Layer()
                    {
                        Name = "Layer",
                        NickName = "[]L",
                        Description = "Object Layer. Connect ValueList for active layers.",
                        Optional = true,
                    };
                    // The Layer input gets an auto-filled value list of layers, matching what its
                    // description tells the user to connect.
                    Interaction.AutoFillValueList.RegisterParam(layerParam,
                        Interaction.AutoFillValueList.ValueListType.Layers);
                    return layerParam;
            }
            return new Param_String();
        }

        /// <summary>
        /// Every removal that CanRemoveParameter allows is accepted.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        public void VariableParameterMaintenance()
        {
        }
    }
}
