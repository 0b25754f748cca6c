using SelreTo.Types;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Topology;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;


namespace SelreTo.Utilities
{
    /// <summary>
    /// Helpers for comparing, reshaping and aligning Grasshopper data trees.
    /// </summary>
    internal static class Trees
    {
        /// <summary>
        /// I'm going to need this more frequently. Hence the extra method.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryTree"></param>
        /// <param name="secondaryTree"></param>
        /// <returns></returns>
        public static GH_Structure<T> GraftParallel<T>(GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree) where T : IGH_Goo
        {

            // For every item in a primary branch, the matching secondary branch is added on a new sub-branch.
            GH_Structure<T> outTree = new GH_Structure<T>();

            // Branches are paired by index, not by path. For example, a primary branch {0} with 3
            // items and a secondary branch [a,b] give {0;0}, {0;1} and {0;2}, each holding [a,b].
            // An empty primary branch contributes nothing.
            if (primaryTree.PathCount != secondaryTree.PathCount)
            {
                throw new ArgumentException("Trees must have the same number of branches.");
            }

            for (int pathIdx = 0; pathIdx < primaryTree.PathCount; pathIdx++)
            {
                // We're going to append an element to the end of the path representing any branches within that branch.

                for (int j = 0; j < primaryTree.Branches[pathIdx].Count; j++)
                {
                    outTree.AppendRange(secondaryTree.Branches[pathIdx], primaryTree.Paths[pathIdx].AppendElement(j));
                }
            }




            return outTree;
        }

        /// <summary>
        /// Scrubs items in a secondary tree that sit at null items in the primary tree.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryTree">The "hole" tree.</param>
        /// <param name="secondaryTree">The data contained at those holes to be scrubbed.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static GH_Structure<T> CleanParallel<T>(GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree, bool removeEmpty) where T : IGH_Goo
        {
            // The primary tree only marks positions. Items in the output are removed wherever the
            // primary holds null at the same path and index.
            GH_Structure<T> outputTree = secondaryTree.ShallowDuplicate();

            // These trees have to match exactly or else they won't work.
            if(!Trees.DoTreesMatchExactly(primaryTree, secondaryTree))
            {
                throw new ArgumentException("Secondary Tree must match the primary tree exactly.");
            }

          

            foreach(GH_Path path in primaryTree.Paths)
            { 
                System.Collections.IList list = primaryTree.get_Branch(path);

                // Removal runs backwards so that RemoveAt does not shift indices that have not
                // been visited yet.
                for(int i = list.Count - 1; i >= 0; i--)
                {
                    if(list[i] == null)
                        outputTree.get_DataList(path).RemoveAt(i);
                }

                // This drops every branch left empty, including branches that were already empty
                // on input.
                if(removeEmpty)
                {
                    if(outputTree.get_DataList(path).Count == 0)
                    {
                        outputTree.RemovePath(path);
                    }
                }

            }
            return outputTree;
        } 
         
        public static GH_Structure<T> RemoveEmptyBranches<T>(this GH_Structure<T> tree) where T : IGH_Goo
        {
            GH_Structure<T> outputTree = tree.ShallowDuplicate();

            // The loop reads the input tree and removes from the copy, so its indices are not
            // disturbed by the removals.
            for (int i = 0; i < tree.PathCount; i++) { 

                if(tree.Branches[i].Count == 0)
                    outputTree.RemovePath(tree.Paths[i]);
            }

            return outputTree;
        }


        /// <summary>
        /// This function yanks out damn near every conceivable edge case... partly.
        /// 
        /// GUIDES THE SECONDARY TREE.
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="primaryTree"></param>
        /// <param name="secondaryTree"></param>
        /// <returns></returns>
        public static GH_Structure<T> GetMatchingBranches<T>(this GH_Structure<T> primaryTree, GH_Structure<T> secondaryTree) where T : IGH_Goo
        { 

            GH_Structure<T> outputTree = secondaryTree.ShallowDuplicate();

            

            // The loop runs backwards because paths are removed from the same collection it
            // indexes. Only exact path matches survive, and item counts are not compared.
            for (int i = outputTree.Paths.Count - 1; i >= 0; i--)
            {           
                    GH_Path path = outputTree.Paths[i];

                    // This only looks for full overlaps unfortunately
                    if (!primaryTree.PathExists(path))
                        outputTree.RemovePath(path);
            }

            return outputTree;

        }



        /// <summary>
        /// This shifts a tree from one sub-value to another WITHOUT resorting the tree.
        /// e.g.
        /// {1;2;3} could shift to {2;3} or {1;2}.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="treeToShift"></param>
        /// <param name="shiftDepth"></param>
        /// <param name="shiftFromStart"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static GH_Structure<T> ShiftMatch<T>(GH_Structure<T> treeToShift, int shiftDepth, bool shiftFromStart = false) where T : IGH_Goo
        {
            // Keeps shiftDepth indices of each path: the first ones when shiftFromStart is false,
            // the last ones when it is true. {1;2;3} at depth 2 becomes {1;2} or {2;3}.
            int localOffset = shiftDepth;

            GH_Structure<T> outputTree = new GH_Structure<T>();
            
            foreach (GH_Path path in treeToShift.Paths)
            {
                // A path shorter than the requested depth throws before anything is written.
                if(path.Length < localOffset)
                {
                    throw new ArgumentException("Secondary tree has branches with fewer levels than guide tree.");
                }

                GH_Path newPath = new GH_Path();

                if (!shiftFromStart) { 
                    
                    // Shift From End.
                    for (int i = 0; i < localOffset; i++)
                    {
                        newPath = newPath.AppendElement(path.Indices[i]);
                    }


                } else
                {
                    // Shift from beginning
                    
                    for (int i = path.Indices.Length - localOffset; i < path.Indices.Length; i++)
                    {
                        newPath = newPath.AppendElement(path.Indices[i]);
                    }
                    
                }



                // Paths that collapse to the same shorter path are merged in source order. At
                // depth 2, {0;0;0} and {0;0;1} both end up in {0;0}.
                outputTree.AppendRange(treeToShift.get_DataList(path), newPath);




            }


        return outputTree;
           

        }


        /// <summary>
        /// Shifts the secondary tree to the depth of the guide tree's paths.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="guideTree"></param>
        /// <param name="secondaryTree"></param>
        /// <param name="shiftFromStart"></param>
        /// <returns></returns>
        /// <exception cref="InvalidDataException"></exception>
        public static GH_Structure<T> ShiftMatch<T>(GH_Structure<T> guideTree, GH_Structure<T> secondaryTree, bool shiftFromStart = false) where T : IGH_Goo
        {
            // Every guide path must have the same length, and that length becomes the depth passed
            // to the shift.
            int numberOfPathDimensions = guideTree.Paths[0].Length;

            if (guideTree.Paths.Any(ghPath => ghPath.Length != numberOfPathDimensions))
            {
                throw new InvalidDataException("Guide Tree does not have a consistent depth in all branches.");
            }

            return ShiftMatch(secondaryTree, numberOfPathDimensions, shiftFromStart);
        }


       /// <summary>
       /// Checks if the corresponding paths in the trees match exactly.
       /// </summary>
       /// <param name="param1"></param>
       /// <param name="param2"></param>
       /// <returns></returns>
        public static bool DoParamTreesMatchPathsExactly(IGH_Param param1, IGH_Param param2)
        {
            // If the branches are not even...
            if (param1.VolatileData.PathCount != param2.VolatileData.PathCount)
                return false;
            
            // Paths are compared position by position, so the same set of paths in a different
            // order counts as a mismatch.
            for(int i = 0; i < param1.VolatileData.PathCount; i++) 
            {
                if (param1.VolatileData.Paths[i] != param2.VolatileData.Paths[i])
                    return false;
            
            }
            return true;
        }

        /// <summary>
        /// Checks if the trees have the same number of branches and the same item count in each branch.
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns></returns>
        public static bool DoParamTreesMatchPathsAndCounts(IGH_Param param1, IGH_Param param2)
        {
            // If the branches are not even...
            if (param1.VolatileData.PathCount != param2.VolatileData.PathCount)
                return false;

            // Only item counts are compared here, index by index; the paths themselves may differ.
            for (int i = 0; i < param1.VolatileData.PathCount; i++)
            {
                if(param1.VolatileData.get_Branch(i).Count != param2.VolatileData.get_Branch(i).Count)
                    return false;
               
            }
            return true;
        }

        public static bool DoParamTreesMatchExactly(IGH_Param param1, IGH_Param param2)
        {

            // First check if the paths match.
            if (!DoParamTreesMatchPathsExactly(param1, param2))
                return false;

            
            for(int i = 0; i < param1.VolatileData.PathCount;i++)
            {
                // check if counts align
                if (param1.VolatileData.get_Branch(i).Count != param2.VolatileData.get_Branch(i).Count)
                    return false;
            }
            
            return true;
        }


        public static bool DoTreesMatchPathsExactly<T>(GH_Structure<T> tree1, GH_Structure<T> tree2) where T : IGH_Goo
        {
            if (tree1.PathCount != tree2.PathCount)
                return false;

            for(int i = 0; i < tree1.PathCount; i++)
            {  
                if(tree1.Paths[i] != tree2.Paths[i])
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Checks if the branches of two trees match completely. (excludes the data matching)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tree1"></param>
        /// <param name="tree2"></param>
        /// <returns></returns>
        public static bool DoTreesMatchExactly<T>(GH_Structure<T> tree1, GH_Structure<T> tree2) where T : IGH_Goo
        {

            // First check if the paths match.
            if (!DoTreesMatchPathsExactly(tree1, tree2))
                return false;

            // Now check if the count at each path matches.
            for (int i = 0; i < tree1.PathCount; i++)
            {
                // check if counts align
                if (tree1.Branches[i].Count != tree2.Branches[i].Count)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// For compatibility purposes. The trees must have equal branches or be only 1 level down.
        /// </summary>
        /// <param name="primaryTree"></param>
        /// <param name="secondaryTree"></param>
        /// <returns></returns>
        public static bool IsCompatibleTree(IGH_Structure primaryTree, IGH_Structure secondaryTree)
        {
            // A tree with a single branch is compatible with any tree. Otherwise the branch counts
            // must be equal and each path must be coincident with the path at the same index.
            IList<GH_Path> primaryPaths = primaryTree.Paths;
            IList<GH_Path> secondaryPaths = secondaryTree.Paths;

            // check if either tree has 1 branch.
            if (primaryPaths.Count == 1 || secondaryPaths.Count == 1)
            {
                return true;
            }

            if (primaryPaths.Count != secondaryPaths.Count)
            {
                return false;
            }

            // Resume the original operation.
            bool allMatch = true;
            for (int i = 0; i < primaryPaths.Count; i++)
            {
                // if we find one is not in coincidence...
                if (primaryPaths[i].IsCoincident(secondaryPaths[i])) 
                    continue;


                allMatch = false;
                break;
            }

            return allMatch;
        }


        /// <summary>
        /// Meaning the branches have to perfectly match.  OR the value one must be a 1 item List...s
        /// Attempts to make tree compatible for dual list operations like Macro's TreeElement.
        /// Also pollutes the output trees...
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tree1"></param>
        /// <param name="tree2"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static bool CreateCompatibleTrees<T>(ref GH_Structure<T> tree1, ref GH_Structure<T> tree2) where T : IGH_Goo
        {
            // Both trees are passed by ref and may be replaced with new trees. The return value is
            // true only when they were reshaped.
            if(!Trees.IsCompatibleTree(tree1, tree2))
            {
                throw new ArgumentException("Geometry and Attribute trees are not compatible. Lists should have same length, or only 1 Attribute per branch.");
            }


            IList<GH_Path> primaryPaths = tree1.Paths;
            IList<GH_Path> secondaryPaths = tree2.Paths;


            // Both have one...
            if(tree1.PathCount == 1 && tree2.PathCount == 1)
            { 

                // With one branch each, tree2's items are moved onto tree1's path. For example,
                // tree1 {0} and tree2 {3} leave tree2's items at {0}, and tree1 is unchanged.
                GH_Structure<T> graftedTree = new GH_Structure<T>();

                graftedTree.AppendRange(tree2.Branches[0], tree1.Paths[0]);
                tree2 = graftedTree;
                return true;
            }

            // The single-branch tree becomes the home tree. When neither tree is single-branch,
            // tree1 is home, the block below is skipped and the method returns false with both
            // trees unchanged.
            bool primaryHome = tree1.PathCount != 1;
            bool secondaryHome = tree2.PathCount != 1;

            bool primaryStays = true;

            GH_Structure<T> treeHome = new GH_Structure<T>();
            GH_Structure<T> treeAway = new GH_Structure<T>();

            // Create priortity for the inner tree graft operation
            if (!secondaryHome && primaryHome)
            {
                // Graft the home tree to the away tree.
                treeHome = tree2;
                treeAway = tree1;

                primaryStays = false;

            }
            else
            {
                // Graft the away tree to the home tree.
                treeHome = tree1;
                treeAway = tree2;

            }



            if (treeHome.PathCount == 1)
            {
                // We need to ADD items to the original trees based on the away tree.
                // And then create the corresponding tree paths.

                int homeCount = treeHome.Branches[0].Count;
                bool homeIsTree = true; // Tree contains all of the appropriate values. Flat is broken down into all the values here.

                int awayCount = treeAway.Branches[0].Count;


                GH_Structure<T> treeHomeGrafted = new GH_Structure<T>();
                GH_Structure<T> treeAwayGrafted = new GH_Structure<T>();
                
                // If the counts of all the branches align AND the home count is the same as the away count... skip all this.
                int branchShift = 0;

                // First check if the branches are uneven.
                foreach(List<T> awayBranch in treeAway.Branches)
                {
                    if (awayBranch.Count != homeCount)
                    {
                        homeIsTree = false;
                        break;
                    }
                }

                // When every away branch has as many items as the home branch, the whole home list
                // is copied onto each away path with a leading 0. Home [a,b] with away {1} and {2}
                // gives home {0;1}[a,b], {0;2}[a,b] and away {0;1}, {0;2}.
                if (homeIsTree && awayCount == homeCount)
                {
                    // All of the branches are the same length across the home guide tree.
                  
                    foreach(GH_Path path in treeAway.Paths)
                    {
                        treeHomeGrafted.AppendRange(treeHome.Branches[0], path.PrependElement(branchShift));
                        treeAwayGrafted.AppendRange( treeAway.get_DataList(path), path.PrependElement(branchShift));
                    }

                    branchShift += 1;
                }
                else
                {
                    // Some of the home tree is flattened out into eeeevery item in the tree.

                    foreach (T goo in treeHome.Branches[0])
                    {
                        // Otherwise home item k gets its own leading index k, and every away
                        // branch is repeated under it. Home [a,b] with away {1} and {2} gives home
                        // {0;1}[a], {0;2}[a], {1;1}[b], {1;2}[b], with the away branches copied
                        // under both {0;…} and {1;…}.
                        foreach (GH_Path path in treeAway.Paths)
                        {
                            treeHomeGrafted.Insert(goo, path.PrependElement(branchShift), 0);
                            treeAwayGrafted.AppendRange(treeAway.get_DataList(path), path.PrependElement(branchShift));
                        }

                        branchShift += 1;
                    }


                    

                
                }


                // Results go back to the argument each tree came from, so the caller's tree1 and
                // tree2 keep their roles.
                if (primaryStays)
                {
                    tree1 = treeHomeGrafted;
                    tree2 = treeAwayGrafted;
                }
                else
                {
                    tree2 = treeHomeGrafted;
                    tree1 = treeAwayGrafted;
                }




                    return true;
            }

            return false;
        }


    }
}
