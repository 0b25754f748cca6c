/*
 * Bakes a geometry tree into the active Rhino document, each item with its matching selreTo
 * attributes. BeforeSolveInstance checks once per solution that the Geometry and Attributes trees
 * match and that at most one BakeName is given, then creates a fresh BakeUtility. SolveInstance
 * flattens both trees and builds BakeSettings from the context-menu preset or from the Bake
 * Settings input. It bakes only when the button is pressed or the Bake input is true, wrapping the
 * work in one undo record and optionally grouping results per original branch. Baked objects are
 * output as SelreToGhost references.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Utilities;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Components.Bake
{
    public class Component_Bake : SelreToComponent
    {
        /// <summary>
        /// Created anew in each BeforeSolveInstance, so every solution bakes with a fresh utility.
        /// </summary>
        BakeUtility bakeUtility;

        bool hasBakeName => Params.Input[2].VolatileDataCount > 0;
        /// <summary>
        /// Set by BeforeSolveInstance; false makes SolveInstance return without baking or output.
        /// </summary>
        bool _inputsAreProper = false;

        public Component_Bake()
          : base("Bake Objects", "Bake",
              "Bake objects to Rhino with Rhino attributes and user attributes",
              "selreTo", "06 Bake")
        {
            m_attributes = new ComponentButton(this, "Bake");
            // Starts at Safest, the same name the menu treats as the default when no preset is
            // stored.
            Message = "Safest";
            AddToggleState("createGroups", "Group Objects in Same Branch", "", "Grouped", "When checked, objects on the same branch will be grouped", false);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Bake Settings", "S", "Provide bake settings here for more control over bake behavior. This will override any presets selected on the component.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Optional toggle input to trigger baking.", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
            pManager.Register_GenericParam("Guids", "G", "Guids of Baked Geometry", GH_ParamAccess.list);
        }

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Each item is checked when the stored preset equals its label, with Safest assumed
            // when none is stored; the strings must match the case labels in SolveInstance
            // exactly.
            var safestItem = Menu_AppendItem(menu, "Safest", PresetClickedSafest, true, GetValue("preset", "Safest").Equals("Safest"));
            safestItem.ToolTipText = "Turn off all automatic features, and throw errors on any name conflicts.";
            var moderateItem = Menu_AppendItem(menu, "Moderate", PresetClickedModerate, true, GetValue("preset", "Safest").Equals("Moderate"));
            moderateItem.ToolTipText = "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";
            var bulldozeItem = Menu_AppendItem(menu, "Bulldoze", PresetClickedBulldoze, true, GetValue("preset", "Safest").Equals("Bulldoze"));
            bulldozeItem.ToolTipText = "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";
        }

        protected void PresetClickedSafest(Object sender, EventArgs e)
        {
            // Stores the choice, shows it under the component and expires the solution so the bake
            // settings are rebuilt.
            SetValue("preset", "Safest");
            Message = "Safest";
            ExpireSolution(true);
        }
        protected void PresetClickedModerate(Object sender, EventArgs e)
        {
            SetValue("preset", "Moderate");
            Message = "Moderate";
            ExpireSolution(true);
        }
        protected void PresetClickedBulldoze(Object sender, EventArgs e)
        {
            SetValue("preset", "Bulldoze");
            Message = "Bulldoze";
            ExpireSolution(true);
        }
        protected override void BeforeSolveInstance()
        {
            // No attribute data means every object bakes with default attributes, so the tree
            // check is skipped.
            if (Params.Input[1].VolatileDataCount == 0)
            {
                // Attributes parameter not connected, bake with defaults
                _inputsAreProper = true;
            }
            else
            {
                // With attributes present, the two trees must have the same paths and item counts,
                // because SolveInstance pairs them item by item after flattening.
                _inputsAreProper = Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[0], Params.Input[1]);
                if (!_inputsAreProper) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Geometry and Attributes tree must match exactly.");
            }

            // More than one BakeName item blocks baking altogether, since the bake call takes a
            // single name. A connected Bake Settings item also switches the message to Custom,
            // because that input overrides the preset.
            if (Params.Input[2].VolatileDataCount > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Specify only one BakeName. If you need more detail, use Attributes or multiple Bake components.");
                _inputsAreProper = false;
            }
            // Update the component message to reflect whether custom bake settings are supplied
            Message = Params.Input[3].VolatileDataCount > 0 ? "Custom" : GetValue("preset", "Safest");
            bakeUtility = new BakeUtility();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (_inputsAreProper == false)
            {
                return;
            }
            GH_Structure<IGH_GeometricGoo> geometryTree;
            if (!DA.GetDataTree(0, out geometryTree)) return;
            GH_Structure<IGH_Goo> attributesTree;
            DA.GetDataTree(1, out attributesTree);
            // Shallow duplicates let the trees be flattened here without restructuring the data
            // held by the input parameters.
            attributesTree = attributesTree.ShallowDuplicate();
            geometryTree = geometryTree.ShallowDuplicate();
            // This copy keeps the original branch layout, which the grouping step below needs
            // after the other tree is flattened.
            var geometryTreeCopy = geometryTree.ShallowDuplicate();
            attributesTree.Flatten(null);
            geometryTree.Flatten(null);

            // After flattening, attribute item n belongs to geometry item n; every item must be
            // SelreToData for this cast to succeed.
            var attributesList = attributesTree.Cast<SelreToData>().ToList();
            string bakeName = string.Empty;
            DA.GetData(2, ref bakeName);
            bool forceBake = false;
            DA.GetData(4, ref forceBake);

            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            // Only Moderate and Bulldoze change the starting Safest settings; any other stored
            // value, including the default, leaves them as they are. Moderate is Safest plus
            // AutoPush and AutoManifest.
            switch (GetValue("preset", "safest"))
            {
                case "Moderate":
                    bakeSettings.AutoPush = true; 
                    bakeSettings.AutoManifest = true;
                    break;
                case "Bulldoze":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Bulldoze);
                    break;
            }
            // Bake setting override
            IGH_Goo bakeSettingReference = null;
            DA.GetData(3, ref bakeSettingReference);
            // A connected Bake Settings item replaces the preset settings entirely; anything other
            // than SelreToBakeSettingsGoo throws and stops the solve.
            if (bakeSettingReference != null)
            {
                if (bakeSettingReference is SelreToBakeSettingsGoo refBakeSettings)
                {
                    bakeSettings = refBakeSettings.Value;
                }
                else
                {
                    throw new ArgumentException("BakeSettings input is invalid.");
                }
            }

            var references = new List<SelreToGhost>();
            var guids = new List<System.Guid>();
            // Without the button pressed or the Bake input true, nothing is baked and the Guids
            // output gets an empty list.
            if (IsButtonActive || forceBake)
            {
                var doc = RhinoDoc.ActiveDoc;
                // Get an undo record, run the bake utility, close the undo record
                var id = doc.BeginUndoRecord("selreTo Bake");
                // Everything baked here, groups included, becomes one undo step, and the finally
                // block closes the record even if baking throws.
                try
                {
                    // The whole flattened geometry list goes in as branch 0 together with the
                    // attribute list; each returned object is wrapped as a SelreToGhost in the
                    // active document.
                    references = bakeUtility.Bake(doc, geometryTree.Branches[0], attributesList, bakeName, bakeSettings, true)
                        .Select(g => new SelreToGhost(g, RhinoDoc.ActiveDoc)).ToList();

                    // Grouping is read from the first boolean toggle; the constructor registers
                    // the createGroups toggle.
                    var createGroups = booleanToggles[0].State;
                    // Check for groups to create
                    if (createGroups)
                    {
                        // i walks the baked results in flattened order while the loops walk the
                        // unflattened copy, so each branch claims the next run of results.
                        // Branches of 2 and 3 items take results 0–1 and 2–4. This relies on one
                        // result per geometry item.
                        int i = 0;
                        foreach (var branch in geometryTreeCopy.Branches)
                        {
                            // Create a list of the guids on this branch
                            List<System.Guid> branchGuids = new List<Guid>();
                            foreach (var item in branch)
                            {
                                branchGuids.Add(references[i].ReferenceID);
                                i++;
                            }
                            // Add a group from that guid list
                            doc.Groups.Add(branchGuids);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures during baking or grouping become a warning, and the Guids output
                    // still receives whatever references were collected before the failure.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                }
                finally
                {
                    doc.EndUndoRecord(id);
                }
            }
            DA.SetDataList(1, references);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Bake_Objects;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("952406AE-3C7C-4BEC-9F73-13B48F514FCF"); }
        }
    }
}
