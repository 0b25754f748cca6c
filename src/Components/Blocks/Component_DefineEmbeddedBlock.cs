/*
 * Turns Grasshopper inputs into a block definition object without touching the Rhino document. The
 * inputs are a geometry list, an optional attribute list, a block name and a base plane. They are
 * packed into a SelreToInstanceDefinition, which is set as the single output. Geometry uses list
 * access while name and plane use item access, so Grasshopper runs the solve once per input branch
 * and each branch yields its own definition.
 */
using SelreTo.Types.Blocks;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelreTo.Components.Blocks
{
    public class Component_DefineEmbeddedBlock : Types.Components.SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Define_Embedded_Block;
        public override Guid ComponentGuid => new Guid("5F01981B-73F6-4485-91B6-59AED4F64D05");

        public Component_DefineEmbeddedBlock()
          : base("Define Embedded Block", "DefEmbed", 
                "Define an Embedded Block.", 
                "selreTo", "05 Blocks")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry in each block definition. Each branch will become a block definition.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to geometry in the block definition", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name", "N", "Block name for each block definition. Each branch needs its own name. Overwrites the definition if a block definition with the same name exists in the document.", GH_ParamAccess.item);
            // When nothing is connected the plane input supplies world XY, so a plane is normally
            // always retrieved.
            pManager.AddPlaneParameter("Base Plane", "P", "Base plane for each block definition. Each branch needs its own base plane.", GH_ParamAccess.item, Plane.WorldXY);
            // Only the attribute input is optional; an unconnected geometry or name input stops
            // Grasshopper from solving this component.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Definition", "BD", "Block definition", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Grasshopper.Kernel.Types.IGH_GeometricGoo> geoms = new List<Grasshopper.Kernel.Types.IGH_GeometricGoo>();
            // Without geometry the solve ends early and the output stays empty for this branch.
            if(!DA.GetDataList(0, geoms))
                return;

            List<Types.SelreToData> attrs = new List<Types.SelreToData>();
            // The result is ignored because attributes are optional; unconnected, the list simply
            // stays empty.
            DA.GetDataList(1, attrs);

            Grasshopper.Kernel.Types.GH_String name = new Grasshopper.Kernel.Types.GH_String();
            DA.GetData(2, ref name);
            Grasshopper.Kernel.Types.GH_Plane basePlane = new Grasshopper.Kernel.Types.GH_Plane();
            DA.GetData(3, ref basePlane);

            // Geometry and attribute lists are handed over whole, so how attributes pair with
            // geometry is up to the definition type.
            SelreToInstanceDefinition definition = new SelreToInstanceDefinition(geoms, attrs, name.Value, basePlane.Value);

            DA.SetData(0, definition);
        }
    }
}
