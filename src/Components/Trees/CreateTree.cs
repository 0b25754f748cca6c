/*
 * Builds a new data tree by placing each data item on the branch path given for it. The data and
 * path trees are flattened in branch order and paired by position, so item i goes to path i
 * wherever those items sit in their own trees. Paths from the optional Ensure input are then
 * created as empty branches when they don't already exist. Both required inputs must hold the same
 * total number of items, or the component stops with an error.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Components.Trees
{
    public class Component_CreateTree : SelreTo.Types.Components.SelreToComponent
    {
        /// <summary>
        /// Initializes a new instance of the Component_CreateTree class.
        /// </summary>
        public Component_CreateTree()
          : base("Create Tree", "Tree",
              "Create tree by specifying a branch path for each item",
              "selreTo", "07 Trees")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data to add to tree", GH_ParamAccess.tree);
            pManager.AddPathParameter("Path", "P", "Path for each data item", GH_ParamAccess.tree);
            pManager.AddPathParameter("Ensure", "E", "Paths that have to be created regardless of Data items", GH_ParamAccess.tree);
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data in new tree structure", GH_ParamAccess.tree);
            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> data = new GH_Structure<IGH_Goo>();
            GH_Structure<GH_StructurePath> ghPathStructure = new GH_Structure<GH_StructurePath>();
            GH_Structure<GH_StructurePath> ghPathStructureEnsure = new GH_Structure<GH_StructurePath>();

            if (!DA.GetDataTree(0, out data)) return;
            if (!DA.GetDataTree(1, out ghPathStructure)) return;
            // The result is ignored because this input is optional, so a missing Ensure input
            // doesn't stop the solve.
            DA.GetDataTree(2, out ghPathStructureEnsure);

            // Only the total item counts are compared, not the branch layouts. Data {0}:[a,b]
            // {1}:[c] with one branch of three paths passes this check.
            if (data.DataCount != ghPathStructure.DataCount)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input trees must have equal number of items");
                return;
            }

            // Flattening keeps branch order, and the loop below pairs items by index.
            var listData = new List<IGH_Goo>(data.FlattenData());
            var ghListPath = ghPathStructure.FlattenData();
            var ghListPathEnsure = ghPathStructureEnsure.FlattenData();


            var treeNew = new DataTree<IGH_Goo>();
            for (int i = 0; i <= listData.Count - 1; i++)
            {
                // Items sent to the same path collect on that branch in order. Data a,b,c with
                // paths {0},{1},{0} gives {0}:[a,c] and {1}:[b].
                treeNew.Add(listData[i], ghListPath[i].Value);
            }
            // Paths that already exist are filtered out, so branches filled by data stay as they
            // are. Only paths that are still missing get an empty branch.
            foreach (var ghPath in ghListPathEnsure.Where(ghPath => !treeNew.PathExists(ghPath.Value))) { treeNew.EnsurePath(ghPath.Value); }

            DA.SetDataTree(0, treeNew);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => SelreTo.Properties.Resources.ef_Create_Tree;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("94D51D65-9A03-47D7-ABA6-3847B9067E30");
    }
}
