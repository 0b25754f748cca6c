/*
 * Reads the selreTo data attached to a geometry or attributes input and outputs its user text as
 * parallel Keys and Values lists. Any key that starts with BakeName is left out. Through the
 * context menu the user can append up to four more outputs, always in the order BakeName, Name,
 * Layer, Color. SolveInstance fills each extra output by its index, so an output's position
 * decides what it receives. Outputs can only be added or removed at the end, which keeps each
 * index tied to its meaning.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using System;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    public class Component_DeconstructAttributes_OBSOLETE : SelreToComponent, IGH_VariableParameterComponent
    {
        public Component_DeconstructAttributes_OBSOLETE()
          : base("Deconstruct Attributes", "DecAtt", 
                "Extract all selreTo attributes from an object.", 
                "selreTo", "03 Attributes")
        {
            AddToggleState("fullpath", "Full Layer Path", "", "Full Path", "When checked, the full layer path will be returned", false);
        }
        /// <summary>
        /// Hidden exposure keeps this component off the toolbar while existing definitions can
        /// still load it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "User text Keys", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "User text Values", GH_ParamAccess.list);
        }

        /// <summary>
        /// This empty override replaces the base class's BeforeSolveInstance, so none of its
        /// pre-solution work runs here.
        /// </summary>
        protected override void BeforeSolveInstance() { }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo? rhinoGoo = null;
            if (!DA.GetData(0, ref rhinoGoo)) return;
            // Geometry and attributes inputs both resolve into one data holder, and its Attributes
            // and Layer feed every output below.
            var efData = Utilities.Attributes.GetSelreToData(rhinoGoo);

            // User keys and button overrides won't be included to prevent infinite loop
            var keys = efData.Attributes.GetUserStrings().AllKeys
                .Where(key => !key.StartsWith("BakeName")).ToList();
            // Values are looked up per filtered key, so Keys and Values always have the same
            // length and pair by index.
            var values = keys.Select(key => efData.Attributes.GetUserString(key)).ToList();

            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);

            // Skip optional outputs if they are not enabled
            if (Params.Output.Count == 2) return;

            // Major hack until Listeners can be used to create additional outputs 
            // until a user has selected them in the context menu to lower the insert order
            for (int i = 2; i < Params.Output.Count; i++)
            {
                // Only outputs that exist are visited, so with 4 outputs i runs over 2 and 3;
                // BakeName and Name are filled, and Layer and Color are never computed.
                switch (i)
                {
                    case 2: // Name which has been baked or assigned to the object
                        DA.SetData(2, Utilities.Attributes.GetBakeName(efData.Attributes));
                        break;
                    case 3: // Name which has been baked or assigned to the object
                        DA.SetData(3, efData.Attributes.Name);
                        break;
                    case 4: // Layer
                        // A missing layer sets a null output, and continue moves straight on to
                        // the next index.
                        if (efData.Layer == null) { DA.SetData(4, null); continue; }

                        DA.SetData(4, efData.Layer);
                        break;
                    case 5: // Color
                        DA.SetData(5, efData.GetColor());
                        break;
                }
            }
        }
        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.Selreto_DeAtt;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135");

        /// <summary>
        /// Outputs can only be appended, because index must equal the current count and the count
        /// must be at most 5. With 2 outputs only index 2 (BakeName) can be added, and the total
        /// stops at 6, with Color at index 5.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) =>
            side == GH_ParameterSide.Output &&
            Params.Output.Count <= 5 &&
            Params.Output.Count == index;

        /// <summary>
        /// Only the last output can be removed, and only while there are at least 3, so Keys and
        /// Values always remain.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index) =>
            side != GH_ParameterSide.Input &&
            Params.Output.Count >= 3 &&
            Params.Output.Count-1 == index;

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Indices 2 to 5 follow the same order that SolveInstance writes; any other index
            // falls back to a plain string parameter.
            switch (index)
            {
                case 2:
                    return new Param_String()
                    {
                        Name = "BakeName",
                        NickName = "B",
                        Description = "Object BakeName",
                        Optional = true,
                        Access = GH_ParamAccess.item,
                    };
                case 3:
                    return new Param_String()
                    {
                        Name = "Name",
                        NickName = "N",
                        Description = "Object Name",
                        Optional = true,
                        Access = GH_ParamAccess.item,
                    };
                case 4:
                    return new Params.Param_Layer()
                    {
                        Name = "Layer",
                        NickName = "L",
                        Description = "Object Layer",
                        Optional = true,
                        Access = GH_ParamAccess.item,
                    };
                case 5:
                    return new Param_GenericObject()
                    {
                        Name = "Color",
                        NickName = "C",
                        Description = "Object Color",
                        Optional = true,
                        Access = GH_ParamAccess.item,
                    };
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
