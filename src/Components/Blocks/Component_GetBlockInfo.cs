/*
 * Reads existing blocks and the active Rhino document, and wraps named definitions for further
 * use. Two components take a SelreToBlock from Param_Block. Get Block Info reports its name,
 * placement, update type, source archive and presence in the document. Explode Block returns its
 * geometry, one level or recursively, chosen by a toggle. The other two components read
 * RhinoDoc.ActiveDoc directly: List Blocks In Document lists definition names, and Insert Block
 * finds a definition by name and places it with a transform taken from a plane.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace SelreTo.Components.Blocks
{
    public class Component_GetBlockInfo : Types.Components.SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Get_Block_Info;
        public override Guid ComponentGuid => new Guid("A3AB6691-48C0-47A9-956F-A7EC22CC04C6");

        public Component_GetBlockInfo()
          : base("Get Block Info", "Block Info",
                "Returns information about a block instance",
                "selreTo", "05 Blocks")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Param_Block supplies the value, so the input can hold a block instance or a block
            // definition, as the description says.
            pManager.AddParameter(new Params.Param_Block(), "Block", "B", "Block or Block Definition to interrogate", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of the Block", GH_ParamAccess.item);
            pManager.Register_PlaneParam("Plane", "P", "Transformed Base Plane");
            pManager.Register_TransformParam("Transform", "X", "The block's transformation");
            pManager.Register_StringParam("Block Type", "T", "Block Type");
            pManager.Register_StringParam("FilePath", "F", "Filepath if the block is linked. Otherwise returns null");
            pManager.Register_BooleanParam("Active", "D", "True if the block's definition is present and up-to-date in the active document.");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Types.Blocks.SelreToBlock block = new Types.Blocks.SelreToBlock();
            if(!DA.GetData(0, ref block))
                return;
            // GetData can succeed while delivering a null item from an empty slot, so the null
            // case is checked separately before any member is read.
            if (block is null)
                return;

            DA.SetData(0, block.DefinitionName);
            // Starting from world XY and applying the block's transform gives its placed base
            // plane; for example, a pure move by (10,0,0) yields a plane with origin (10,0,0) and
            // unchanged axes.
            Plane p = Plane.WorldXY;
            p.Transform(block.xForm);
            DA.SetData(1, p);
            DA.SetData(2, block.xForm);
            // Definition-level properties come through the block's SelreToInstanceDefinition; the
            // update type is emitted as its enum name text.
            DA.SetData(3, block.SelreToInstanceDefinition.UpdateType.ToString());
            DA.SetData(4, block.SelreToInstanceDefinition.SourceArchive);
            DA.SetData(5, block.SelreToInstanceDefinition.IsInDocument);
        }
    }

    public class Component_ExplodeBlock : Types.Components.SelreToComponent
    {
        public Component_ExplodeBlock()
          : base("Explode Block", "ExpBlock",
                "Explode a block to get its geometry.",
                "selreTo", "05 Blocks")
        {
            // This is the first toggle added, and SolveInstance reads it as booleanToggles[0]; it
            // starts unchecked, so only one level is exploded by default.
            AddToggleState("recursive", "Explode Recursively", "One Level", "Recursive", "When checked, nested blocks will also be exploded.", false);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Block(), "Block", "B", "Block or Block Definition to interrogate", GH_ParamAccess.item);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Explode_Block;
        public override Guid ComponentGuid => new Guid("4DC635BF-DA73-4849-A009-B784D1BBD4B5");
        
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of the Block", GH_ParamAccess.item);
            pManager.Register_TransformParam("Transform", "X", "The block's transformation");
            pManager.Register_GeometryParam("Geometry", "G", "Geometry from block", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Types.Blocks.SelreToBlock block = new Types.Blocks.SelreToBlock();
            if (!DA.GetData(0, ref block))
                return;

            // The toggle state is passed straight to Explode, so checked means nested blocks are
            // exploded as well.
            DA.SetDataList(2, block.Explode(booleanToggles[0].State));
            DA.SetData(0, block.DefinitionName);
            DA.SetData(1, block.xForm);
        }
    }

    public class Component_ListBlocksInDocument : Types.Components.SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_List_Blocks_In_Document;
        public override Guid ComponentGuid => new Guid("2169A2C7-8EB2-41B9-9292-76D4A626A167");

        public Component_ListBlocksInDocument()
          : base("List Blocks In Document", "ListBlockD",
                "List all block names from the Rhino document",
                "selreTo", "05 Blocks")
        {
            // Defaults to checked, so full names, including any reference prefix, are returned
            // unless the user turns it off.
            AddToggleState("fullName", "Return Full Name", "", "Full Path", "When checked, it will include the prefix if the block came from a referenced model.", true);
        }


        public override void CreateAttributes()
        {
            // Replaces the default attributes with a button labelled "Update"; the component has
            // no inputs.
            m_attributes = new SelreTo.Types.Components.ComponentButton(this, "Update");
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of Blocks", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<string> names = new List<string>();
            // Enumerates the active document's definition table, whichever document this component
            // belongs to.
            foreach (Rhino.DocObjects.InstanceDefinition instDef in RhinoDoc.ActiveDoc.InstanceDefinitions)
            {
                // Deleted definitions can still appear in the table, so they are skipped to list
                // only live blocks.
                if (instDef.IsDeleted)
                    continue;

                if (booleanToggles[0].State)
                    names.Add(instDef.Name);
                else
                {
                    // Keeps the text after the last colon, trimmed: "Ref : Chair" gives "Chair",
                    // "A:B:C" gives "C", and a name with no colon is returned trimmed but
                    // otherwise unchanged.
                    var split = instDef.Name.Split(':');
                    names.Add(split[split.Length - 1].Trim());
                }
            }

            DA.SetDataList(0, names);
        }
    }

    public class Component_InsertBlock : Types.Components.SelreToComponent
    {
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Insert_Block;
        public override Guid ComponentGuid => new Guid("A3864A75-9CFD-4403-A3B8-C81076E60D1E");

        public Component_InsertBlock()
          : base("Insert Block", "Insert",
                "Insert a block from the active document",
                "selreTo", "05 Blocks")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Block Name", "N", "Name of block", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Insertion Plane", GH_ParamAccess.item, Plane.WorldXY);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block", "B", "Block", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string blockname = "";
            if(!DA.GetData(0, ref blockname))
                return;
            Grasshopper.Kernel.Types.GH_Plane p = new Grasshopper.Kernel.Types.GH_Plane();
            DA.GetData(1, ref p);

            Transform xform;
            // The block's placement transform is built from the insertion plane relative to world
            // XY; the default world XY input gives the identity placement.
            xform = p != null ? Transform.ChangeBasis(p.Value, Plane.WorldXY) : Transform.Identity;

            // Lookup is by name in the active Rhino document; a null result means no such
            // definition, reported as an error with no output.
            Types.Blocks.SelreToInstanceDefinition def = Utilities.Blocks.FindDefinitionInActiveDoc(blockname);
            if (def is null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Block '" + blockname + "' could not be found.");
                return;
            }

            Types.Blocks.SelreToBlock b = new Types.Blocks.SelreToBlock(def, xform);
            DA.SetData(0, b);
        }
    }

}
