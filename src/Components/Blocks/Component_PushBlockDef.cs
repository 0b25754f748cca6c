/*
 * Writes block definitions into the active Rhino document, in two phases per solution.
 * BeforeSolveInstance checks the activation input and, if activated by input or button, walks the
 * whole object tree. It gathers each definition found directly, via a block, or via attributed
 * geometry that wraps a block, into a set. SolveInstance then syncs every gathered definition to
 * RhinoDoc.ActiveDoc, where the overwrite toggle picks between overwriting and raising an error on
 * a name clash. The input tree is passed through unchanged.
 */
using SelreTo.Components.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace SelreTo.Components.Blocks
{
    public class Component_PushBlockDef : Types.Components.SelreToComponent
    {
        /// <summary>
        /// Shared between the two phases: filled in BeforeSolveInstance and read in SolveInstance;
        /// the HashSet keeps a definition reached through several blocks from being pushed more
        /// than once, as judged by the type's equality.
        /// </summary>
        HashSet<Types.Blocks.SelreToInstanceDefinition> _selreToInstanceDefinitions = new HashSet<Types.Blocks.SelreToInstanceDefinition>();
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Push_Block_Definitions;
        public override Guid ComponentGuid => new Guid("5FD51359-F4C2-4EDE-9B0F-7E5971D2FF95");

        public Component_PushBlockDef()
          : base("Push Block Definitions", "PushBlk", 
                "Push block definitions to Rhino document", 
                "selreTo", "05 Blocks")
        {
            AddToggleState("overwriteBlocks", "Overwrite Blocks", "Preserve", "Overwrite", "When checked, this will overwrite the definition of the block of the same name in the Active Document.", false);
            SetValue("activate", false);
        }

        public override void CreateAttributes()
        {
            m_attributes = new SelreTo.Types.Components.ComponentButton(this, "Push");
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Objects", "O", "Blocks to Define", GH_ParamAccess.tree);
            pManager.AddBooleanParameter("Activate", "A", "Push definitions to Rhino", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Objects", "O", "Pass-through of input objects. If component was activated, the blocks within this stream will have been pushed.", GH_ParamAccess.tree);
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            // Recreated at the start of every solution so definitions gathered in an earlier run
            // are not pushed again.
            _selreToInstanceDefinitions = new HashSet<Types.Blocks.SelreToInstanceDefinition>();
            base.BeforeSolveInstance();
            //if an activate value is not given, assume an E has been set to the physical button and use that automatically.
            if (Params.Input[1].VolatileData.DataCount > 1)
                throw new ArgumentOutOfRangeException("Only one value is allowed for the activation input.");
            else if (Params.Input[1].VolatileData.DataCount == 0 && !IsButtonActive)
                return;

            bool activate = false;
            if (!Params.Input[1].VolatileData.IsEmpty)
            {
                // The single value is read from the first branch and cast directly to GH_Boolean.
                Grasshopper.Kernel.Types.GH_Boolean b = (Grasshopper.Kernel.Types.GH_Boolean)Params.Input[1].VolatileData.get_Branch(0)[0];
                activate = b.Value;
            }

            if (!IsButtonActive && !activate)
                return;

            // AllData(true) flattens every branch and skips null items, so the item's position in
            // the tree does not matter.
            foreach (var item in Params.Input[0].VolatileData.AllData(true))
            {
                switch (item)
                {
                    case Types.Blocks.SelreToInstanceDefinition selreToInstanceDefinition:
                        _selreToInstanceDefinitions.Add(selreToInstanceDefinition);
                        break;
                    case Types.Blocks.SelreToBlock selreToBlock:
                        _selreToInstanceDefinitions.Add(selreToBlock.SelreToInstanceDefinition);
                        break;
                    // Attributed geometry counts only when its wrapped value is a block; other
                    // wrapped geometry is ignored.
                    case Types.SelreToAttributedGeometry selreToAttributedGeometry:
                        if (selreToAttributedGeometry.Value is Types.Blocks.SelreToBlock b)
                        {
                            _selreToInstanceDefinitions.Add(b.SelreToInstanceDefinition);
                        }
                        
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool activate = false;

            GH_Structure<Grasshopper.Kernel.Types.IGH_Goo> ghGoos;
            if (!DA.GetDataTree(0, out ghGoos))
                return;
            // The output gets a shallow copy of the structure, so it does not share the tree
            // object with the input parameter's data.
            ghGoos = ghGoos.ShallowDuplicate();

            // && binds tighter than ||, so this is (value read and true) or button pressed,
            // matching the gate used while gathering.
            if (DA.GetData(1, ref activate) && activate || IsButtonActive)
            {
                foreach (var def in _selreToInstanceDefinitions)
                {
                    // Each sync has its own try block, so one failing definition is reported as an
                    // error and the rest are still pushed.
                    try
                    {
                        def.SyncToDocument(RhinoDoc.ActiveDoc, booleanToggles[0].State ? Types.ResolveDuplicateNameMethod.Overwrite : Types.ResolveDuplicateNameMethod.ThrowError);
                    }
                    catch (Exception ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                    }
                    
                }
            }

            // The pass-through is set whether or not anything was pushed.
            DA.SetDataTree(0, ghGoos);
        }
    }
}
