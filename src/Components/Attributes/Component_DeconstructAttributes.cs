/*
 * Exposes the attributes carried by an object or attribute set as Grasshopper outputs.
 * SolveInstance reads the input through GetSelreToData and always fills the Keys and Values lists.
 * Up to four optional outputs (bake name, name, layer, color) can be added or removed by the user.
 * The IGH_VariableParameterComponent methods allow this only at the end of the output list, so
 * each index always maps to the same field. SolveInstance then fills whichever of those outputs
 * currently exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Types;
using SelreTo.Components.Params;
using System.Drawing;

namespace SelreTo.Components.Attributes
{
    public class Component_DeconstructAttributes : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_DeconstructAttributes()
          : base("Deconstruct Attributes", "DecAtt",
              "Extract all selreTo attributes from an object.",
              "selreTo Beta", "03 Attributes")
        {
            // Registers the "fullpath" toggle through the base class, with its default state off.
            AddToggleState("fullpath", "Full Layer Path", "", "Full Path", "When checked, the full layer path will be returned", false);
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs 0 and 1 are the only fixed outputs; indices 2 to 5 are added by the user
            // through CreateParameter.
            pManager.Register_StringParam("Keys", "K", "User text Keys",GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "User text Values", GH_ParamAccess.list);
        }


        protected override void BeforeSolveInstance()
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo referencedObject = null;
            if (!DA.GetData<IGH_Goo>(0, ref referencedObject)) return;

            SelreToData attributes = referencedObject.GetSelreToData();

            // Keys starting with "BakeName" are left out of K and V, and the bake name can be read
            // from optional output 2 instead. Values are looked up key by key, so the two lists
            // stay aligned index for index.
            List<string> keys = attributes.Attributes.GetUserStrings().AllKeys.Where(key => !key.StartsWith("BakeName")).ToList();
            List<string> values = keys.Select(key => attributes.Attributes.GetUserString(key)).ToList();

            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);

            // With no optional outputs there is nothing more to set.
            if (Params.Output.Count == 2) return;

            // Loops over the optional outputs that exist. Because outputs can only be appended,
            // three outputs means only the bake name is set, and six means all four extras are
            // set.
            for (int i = 2; i < Params.Output.Count; i++)
            {
                switch (i)
                {
                    case 2:
                        DA.SetData(2, Utilities.Attributes.GetBakeName(attributes.Attributes));
                        break;
                    case 3:
                        DA.SetData(3, attributes.Attributes.Name);
                        break;
                    case 4:
                        // An explicit null leaves the layer output empty for this item when the
                        // data carries no layer.
                        if (attributes.Layer is null)
                        {
                            DA.SetData(4, null);
                        }
                        else
                        {
                            DA.SetData(4, attributes.Layer);

                        }
                        break;
                    case 5:
                        DA.SetData(5, attributes.ComputedReferenceColor);
                        break;
                    default: 
                        break;
                }
            }


        }
        protected override Bitmap Icon => Properties.Resources.Selreto_DeAtt;

        /// <summary>
        /// Grasshopper matches saved definitions to the component by this GUID, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135");



        /// <summary>
        /// Appending is allowed only on the output side, only at the end, and only while there are
        /// at most 5 outputs. For example, with 4 outputs only index 4 (Layer) can be inserted, and
        /// with 6 nothing more can be added.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Output) return false;
            if (Params.Output.Count > 5) return false;
            if (Params.Output.Count != index) return false;

            return true;
        }
        /// <summary>
        /// Only the last output can be removed, and never one of the fixed Keys/Values pair, since
        /// the count must be at least 3.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Input) return false;
            if (Params.Output.Count < 3) return false;
            if (Params.Output.Count - 1 != index) return false;

            return true;
        }

        /// <summary>
        /// Picks the parameter type by index, matching the case order in SolveInstance. Given the
        /// insert rules, only indices 2 to 5 reach here, so the closing plain string parameter is a
        /// default for other indices.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            switch (index)
            {
                case 2:
                    Param_String bakeName = new Param_String()
                    {
                        Name = "BakeName",
                        NickName = "B",
                        Description = "Object BakeName",
                        Optional = true,
                        Access = GH_ParamAccess.item
                    };
                    return bakeName;
                case 3:
                    Param_String name = new Param_String()
                    {
                        Name = "Name",
                        NickName = "N",
                        Description = "Object Name",
                        Optional = true,
                        Access = GH_ParamAccess.item
                    };
                    return name;
                case 4:
                    Param_Layer layer = new Param_Layer()
                    {
                        Name = "Layer",
                        NickName = "L",
                        Description = "Object Layer",
                        Optional = true,
                        Access = GH_ParamAccess.item
                    };
                    return layer;
                case 5:
                    Param_GenericObject color = new Param_GenericObject()
                    {
                        Name = "Color",
                        NickName = "C",
                        Description = "Object Color",
                        Optional = true,
                        Access = GH_ParamAccess.item
                    };
                    return color;
            }
            return new Param_String();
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
