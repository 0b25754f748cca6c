/*
 * Finds .3dm files in one folder and turns each into a linked block definition. The inputs are a
 * folder path and a file name pattern. SolveInstance checks the folder, lists the top-level files
 * that match the pattern, and passes each file to Utilities.Blocks.ImportLinkedBlock along with
 * the two toggle flags. createdDefinitionsDictionary is reset in BeforeSolveInstance, so within
 * one solution each file is imported at most once. Later iterations that match the same file get
 * the same definition object back. Clicking a toggle rebuilds the component message and expires
 * the solution, so the import runs again with the new flags.
 */
using SelreTo.Types.Blocks;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SelreTo.Components.Blocks
{
    public class Component_DefineLinkedBlock : Types.Components.SelreToComponent
    {
        public override void CreateAttributes()
        {
            // The component's attributes are replaced with a ComponentButton labelled "Update".
            m_attributes = new Types.Components.ComponentButton(this, "Update");
        }

        /// <summary>
        /// Keys are the full paths returned by Directory.GetFiles. The dictionary is rebuilt before
        /// every solution, so the reuse only spans the iterations of one solution.
        /// </summary>
        private Dictionary<string, SelreToInstanceDefinition> createdDefinitionsDictionary;

        public Component_DefineLinkedBlock() : base("Define Linked Block", "DefLnkBlock", "Create a Linked Block Definition. Definition can be instantiated as a block.", "selreTo", "05 Blocks")
        {
            // Toggles are read by position, not by name. booleanToggles[0] is this Embedded flag
            // and booleanToggles[1] is the layer style flag, which both SolveInstance and
            // UpdateMessages depend on, so this call must stay first.
            AddToggleState("embedded", "Embedded and Linked",
           "Linked\nOnly", "Embedded\n+ Linked",
           "When checked, the block type will be Embedded and Linked.",
           false);

            AddToggleState("referenceLayerStyle", "Set Layer Style to Reference",
            "Style: Active", "Style: Reference",
            "If checked, Layer Style of Linked Block will be Reference instead of Active",
            false);
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path of Folder", "F", "Specify the folder path", GH_ParamAccess.item);
            // With the default "*", the pattern becomes "*.3dm" further down, which selects every
            // .3dm file in the folder.
            pManager.AddTextParameter("Block Name (File Name)", "N", "Specify the Block name", GH_ParamAccess.item, "*");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Definition", "D", "Created Block Definition", GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            createdDefinitionsDictionary = new Dictionary<string, SelreToInstanceDefinition>();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = "";
            if (!DA.GetData(0, ref path)) return;

            string fileName = "";
            if (!DA.GetData(1, ref fileName)) return;

            List<SelreToInstanceDefinition> definitions = new List<SelreToInstanceDefinition>();

            List<SelreToBlock> createdBlocksList = new List<SelreToBlock>();


            // This is a substring test, so any path containing ".3dm" anywhere is rejected,
            // including a folder such as "parts.3dm.old". An empty list is still written to the
            // output.
            if (path.Contains(".3dm"))
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, $"Folder name {path} should not include .3dm extension");
                DA.SetDataList(0, definitions);
                return;
            }

            if (!System.IO.Directory.Exists(path))
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, $"Folder {path} does not exist");
                DA.SetDataList(0, definitions);
                return;
            }

            // Only appends the extension when it is absent: "Door" becomes "Door.3dm" and "*"
            // becomes "*.3dm", while "Door.3dm" is left as it is.
            if (!fileName.Contains(".3dm")) fileName += ".3dm";

            string[] files = System.IO.Directory.GetFiles(path, fileName, System.IO.SearchOption.TopDirectoryOnly);
            // A three-character extension in a GetFiles pattern also matches longer extensions
            // such as ".3dmbak". This case-sensitive EndsWith keeps only paths ending exactly in
            // ".3dm".
            files = files.Where(fp => fp.EndsWith(".3dm")).ToArray();

            if (files.Length == 0)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, $"Folder {path} contains no files that match file name {fileName}");
                DA.SetDataList(0, definitions);
                return;
            }
            int count = 0;
            foreach (string file in files)
            {
                if (!createdDefinitionsDictionary.ContainsKey(file))
                {
                    // The toggle states are read at import time. Because they don't change during
                    // one solution, every cached definition was built with the same flags.
                    SelreToInstanceDefinition def = Utilities.Blocks.ImportLinkedBlock(file, booleanToggles[0].State, booleanToggles[1].State);
                    createdDefinitionsDictionary.Add(file, def);
                }

                // Runs for both new and cached entries, so the output follows the order of files.
                definitions.Add(createdDefinitionsDictionary[file]);
                count++;
            }
            DA.SetDataList(0, definitions);
        }

        protected override System.Drawing.Bitmap Icon => SelreTo.Properties.Resources.ef_Define_Linked_Block;

        public override Guid ComponentGuid => new Guid("ECFC0D0C-D460-4CED-9E00-14A678375497");
        #region Toggles
        /// <summary>
        /// The event arguments are not used; the message is rebuilt from the current state of every
        /// toggle.
        /// </summary>
        protected override void UpdateToggles(object sender, Types.Components.ComponentStateToggle.ToggleClickedEventArgs eventArgs)
        {

            //determine the correct value based on the estate of every boolean toggle.
            UpdateMessages();
        }

        /// <summary>
        /// The first toggle's message is always shown. The second toggle's message is appended only
        /// while the first toggle is false, e.g. Embedded off and Reference on gives
        /// "Linked\nOnly\nStyle: Reference", while Embedded on gives just "Embedded\n+ Linked".
        /// </summary>
        private void UpdateMessages()
        {
            string newMessage = "";

            var toggle = booleanToggles[0];
            string message = toggle.State ? toggle.TrueStateMessage : toggle.FalseStateMessage;
            if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(newMessage))
                newMessage += "\n";
            newMessage += message;

            // The Count check matters because the constructor's first AddToggleState call runs
            // this method while only one toggle is registered.
            if (!toggle.State && booleanToggles.Count > 1)
            {
                toggle = booleanToggles[1];
                message = toggle.State ? toggle.TrueStateMessage : toggle.FalseStateMessage;
                if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(newMessage))
                    newMessage += "\n";
                newMessage += message;
            }

            Message = newMessage;
            // Expiring with recompute makes the import run again with the new flags.
            ExpireSolution(true);
        }

        /// <summary>
        /// If a value is already stored under the attribute name, the method returns before
        /// creating a toggle or subscribing to its clicks. Otherwise it registers the toggle,
        /// stores its default and refreshes the message.
        /// </summary>
        protected override void AddToggleState(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string tooltip, bool defaultState)
        {
            //we don't need to add values that already exist.
            if (GetValue(componentAttributeName, null) != null)
                return;

            SelreTo.Types.Components.ComponentStateToggle toggle = new SelreTo.Types.Components.ComponentStateToggle(componentAttributeName, menuText, falseStateMessage, trueStateMessage, tooltip, defaultState);

            toggle.ToggleClicked += UpdateToggles;
            booleanToggles.Add(toggle);

            SetValue(componentAttributeName, defaultState);
            UpdateMessages();
        }

        #endregion
    }
}
