/*
 * Bakes Grasshopper geometry, with optional attributes, into an external Rhino file and outputs
 * ghost references to the baked objects. BeforeSolveInstance checks the input tree shapes once per
 * solution and stores the verdict in _inputsAreProper, which SolveInstance reads before touching
 * any data. The same method switches the preset to Custom while a Settings object is wired in.
 * SolveInstance builds bake settings from the preset or that input. Only when the button is active
 * or the Bake toggle is true does it open a headless document, bake, save (optionally through a
 * temp copy) and reopen the saved file to build the ghosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;
using SelreTo.Types;
using SelreTo.Utilities;
using System.IO;
using Rhino;
using SD = System.Drawing;
using GH_IO.Serialization;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Properties;

namespace SelreTo.Components.Bake
{
    public class Component_BakeToFile : SelreToComponentWithVersionInput
    {

        /// <summary>
        /// Recreated at the start of every SolveInstance call, so no bake state carries over from
        /// one iteration to the next.
        /// </summary>
        private BakeUtility bakeUtility;

        /// <summary>
        /// True when input index 2, the Attributes input, holds any data.
        /// </summary>
        private bool hasBakeName
        { get { return Params.Input[2].VolatileDataCount > 0; } }

        /// <summary>
        /// Set by BeforeSolveInstance for the whole solution; when false, every SolveInstance call
        /// returns before setting any output.
        /// </summary>
        bool _inputsAreProper = false;

        public Component_BakeToFile()
          : base("Bake Objects To File", "BakeToFile",
              "Bake objects to an external Rhino File with Rhino attributes and user attributes",
              "selreTo", "06 Bake")
        {
            // Toggle index 0, read as booleanToggles[0] in SolveInstance; it is on by default, so
            // saves go through the temp folder unless the user turns it off.
            AddToggleState(
                "networkMode",
                "Network Save",
                "",
                "Network Save",
                "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                true);
            // Replaces the default canvas attributes with a Bake button.
            m_attributes = new ComponentButton(this, "Bake");
            // Defaults are the Moderate preset and Add To File mode, both kept as stored component
            // values rather than fields.
            Preset = "Moderate";
            SetValue("overwriteMode", "Add To File");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Input indices used throughout: 0 file path, 1 geometry, 2 attributes, 3 bake name, 4
            // settings, 5 bake toggle.
            pManager.AddTextParameter("FilePath", "F", "Filepath for Rhino file for baking geometry", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Bake Settings", "S", "Provide bake settings here for more control over bake behavior. This will override any presets selected on the component.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Optional toggle input to trigger baking.", GH_ParamAccess.item, false);

            // FilePath and Geometry stay required; every other input may be left empty.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            // Called last so any inputs the base class adds come after index 5; SolveInstance
            // reads Version by name only when more than six inputs exist.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guids", "G", "Guids of Baked Geometry", GH_ParamAccess.list);
        }

        /// <summary>
        /// Falls back to Moderate when no preset value has been stored yet.
        /// </summary>
        protected string Preset
        {
            get => GetValue("preset", "Moderate");
            set => SetValue("preset", value);
        }

        #region Menu Appending and Actions
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Preset items are greyed out while the preset is Custom, which happens while the
            // Settings input is wired; the check mark follows the stored value.
            var safestButton = Menu_AppendItem(menu, "Safest", PresetClickedSafest, !Preset.Equals("Custom"), Preset.Equals("Safest"));
            safestButton.ToolTipText = "Turn off all automatic features, and throw errors on any name conflicts.";

            var moderateButton = Menu_AppendItem(menu, "Moderate", PresetClickedModerate, !Preset.Equals("Custom"), Preset.Equals("Moderate"));
            moderateButton.ToolTipText = "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";

            var bulldozeButton = Menu_AppendItem(menu, "Bulldoze", PresetClickedBulldoze, !Preset.Equals("Custom"), Preset.Equals("Bulldoze"));
            bulldozeButton.ToolTipText = "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";

            Menu_AppendSeparator(menu);

            // The three mode items act as a radio group over the single overwriteMode value: Add
            // To File, Overwrite or Overwrite BN.
            var addModeButton = Menu_AppendItem(menu, "Add to File", ModeClickedAdd, true, GetValue("overwriteMode", "Add To File").Equals("Add To File"));
            addModeButton.ToolTipText= "If the file already exists and this option is set, objects are added to the file. Be sure to check your bake settings.";


            var overWriteModeButton = Menu_AppendItem(menu, "Overwrite File", ModeClickedOverwrite, true, GetValue("overwriteMode", "Add To File").Equals("Overwrite"));
            overWriteModeButton.ToolTipText = "If the file already exists and this option is set, the file will be saved over.";


            var overWriteBakeNameModeButton = Menu_AppendItem(menu, "Overwrite BakeName", ModeClickedOverwriteBN, true, GetValue("overwriteMode", "Add To File").Equals("Overwrite BN"));
            overWriteBakeNameModeButton.ToolTipText = "If the file already exists and this option is set, objects with the specified Bake Name will be replaced with the new objects.";

            SetMessage();

        }

        /// <summary>
        /// Each preset handler stores its choice, refreshes the message and expires the solution so
        /// the next solve uses the new setting.
        /// </summary>
        protected void PresetClickedSafest(Object sender, EventArgs e)
        {
            SetValue("preset", "Safest");
            SetMessage();
            ExpireSolution(true);
        }

        protected void PresetClickedModerate(Object sender, EventArgs e)
        {
            SetValue("preset", "Moderate");
            SetMessage();
            ExpireSolution(true);
        }

        protected void PresetClickedBulldoze(Object sender, EventArgs e)
        {
            SetValue("preset", "Bulldoze");
            SetMessage();
            ExpireSolution(true);
        }

        /// <summary>
        /// Mode handlers follow the same pattern; SolveInstance compares these strings verbatim, so
        /// their spelling must stay exactly as stored here.
        /// </summary>
        protected void ModeClickedAdd(Object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Add To File");
            SetMessage();
            ExpireSolution(true);
        }

        protected void ModeClickedOverwrite(Object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Overwrite");
            SetMessage();
            ExpireSolution(true);
        }

        protected void ModeClickedOverwriteBN(Object sender, EventArgs e)
        {
            SetValue("overwriteMode", "Overwrite BN");
            SetMessage();
            ExpireSolution(true);
        }

        /// <summary>
        /// Shows the preset on the first line and the mode on the second, for example "Moderate"
        /// followed by " + Add To File".
        /// </summary>
        protected void SetMessage()
        { Message = GetValue("preset", "Safest") + "\n + " + GetValue("overwriteMode", "Add To File"); }


        #endregion Menu Appending and Actions

        /// <summary>
        /// Runs once before the per-branch SolveInstance calls, so an error found here blocks every
        /// branch of the solution.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _inputsAreProper = true;
            SetMessage();

            // Ensure Each Branch has only one file
            var fileIn = Params.Input[0].VolatileData;
            // A branch holding zero or several file paths is an error; for example a branch
            // carrying two paths fails the whole solution.
            foreach (GH_Path path in fileIn.Paths)
            {
                if (fileIn.get_Branch(path).Count!= 1)
                {
                    _inputsAreProper = false;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one filepath per branch.");
                }

            }

            // if more the one file we need all other inputs to be simple lists or the same tree


            // Count paths for the main file input 0
            var fileInCount = Params.Input[0].VolatileData.PathCount;
            // Checks Geometry (index 1) and Attributes (index 2) against the file tree: each must
            // have as many branches as FilePath or at most one. With 3 file branches, 3 or 1
            // geometry branches pass, while 2 fail.
            for (int i = 1; i < 3; i++)
            {

                if (Params.Input[i].VolatileData.PathCount == fileInCount || Params.Input[i].VolatileData.PathCount <= 1)
                {
                    continue;
                }

                _inputsAreProper = false;

                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input trees are incorrect. Each branch should correspond to one file.");
            }


            // When attributes are given, they must have the same structure as the Geometry tree,
            // so that each object pairs with its own attribute.
            if(Params.Input[2].VolatileDataCount > 0)
            {
                if (!Utilities.Trees.DoParamTreesMatchPathsAndCounts(Params.Input[1],Params.Input[2]))
                {
                    _inputsAreProper=false;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,"The Geometry and Attributes trees must have the same structure.");
                }
            }
            

            // A wired Settings input overrides presets, so the preset becomes Custom; once it is
            // unwired, Custom falls back to Moderate rather than to any earlier choice.
            if(Params.Input[4].SourceCount > 0)
            {
                SetValue("preset", "Custom");
                SetMessage();
            }
            else if (Preset.Equals("Custom"))
            {
                SetValue("preset", "Moderate");
                SetMessage();
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            bakeUtility = new BakeUtility();

            // Returning here leaves the Guids output unset for this iteration.
            if (!_inputsAreProper) return;

            //Filepath
            string filePath = "";
            if (!DA.GetData(0, ref filePath))
                return;


            // Checked on every solve, even when not baking, so a locked or unreachable path is
            // reported straight away.
            if (!SelreTo.Utilities.Files.FilePathIsWriteable(filePath))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Filepath '{filePath}' is either locked, not a valid Rhino filepath, or inaccessible.");
                return;
            }

            //Geometry
            var geomList = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(1, geomList))
                return;

            //Attributes
            var attributeList = new List<IGH_Goo>();
            // Attributes are optional, so the return value is ignored and the list may stay empty.
            DA.GetDataList(2, attributeList);

            // Every attribute item is cast to SelreToData, so an item of another type makes this
            // cast throw.
            var selreToData = attributeList.Cast<SelreToData>().ToList();


            //Bake Name
            string bakename = string.Empty;
            // Left empty when no bake name is supplied.
            DA.GetData(3, ref bakename);

            //Bake toggle

            bool forceBake = false;
            
            
            DA.GetData(5, ref forceBake);

            ////Version
            int version = 0;
            // 0 means no version was given; SaveAs receives a version only when it is above 0.
            if (Params.Input.Count > 6) DA.GetData("Version", ref version);

            // Bake Overrides

            BakeSettings bakeSettings = new BakeSettings(BakeSettingPresets.Safest);

            // If the stored preset string does not parse as a member name, p holds the enum's
            // default value, and that value then drives the settings.
            Enum.TryParse(GetValue("preset", "Moderate"), out BakeSettingPresets p);
            bakeSettings=new BakeSettings(p);


            IGH_Goo bakeSettingsReference = null;
            DA.GetData(4, ref bakeSettingsReference);
            // A Settings object replaces the preset-based settings entirely; goo of any other type
            // stops the solve with an exception.
            if (bakeSettingsReference != null)
            {
                if (bakeSettingsReference is SelreToBakeSettingsGoo g)
                {
                    bakeSettings = g.Value;
                }
                else
                {
                    throw new ArgumentException("BakeSettings input is invalid.");
                }
            }


            // BakedObjects from Bake
            var bakedObjects = new List<Guid>();
            var bakedGhosts = new List<SelreToGhost>();

            // Baking happens only when the component button is active or the Bake toggle is true;
            // otherwise the output receives an empty list.
            if (IsButtonActive || forceBake)
            {
                RhinoDoc doc = null;
                try
                {

                    //// Get File

                    if (!SelreTo.Utilities.Files.FilePathIsValidToWriteRhinoFile(filePath, true))
                    {
                        throw new Exception("File path is not valid, or folder could not be created / accessed");
                    }

                    // In Overwrite mode the headless document starts empty, so the saved file
                    // replaces the old one. In the other two modes filePath is passed as the
                    // template, so the existing file's content is the starting point.
                    doc = RhinoDoc.CreateHeadless(GetValue("overwriteMode", "add").Equals("Overwrite") ? null : filePath);

                    // Set dimatrible values from invoking doc

                    if (RhinoDoc.ActiveDoc != null)
                    {
                        // Units are copied from the active document so that baked geometry keeps
                        // its scale in the target file.
                        doc.ModelUnitSystem = RhinoDoc.ActiveDoc.ModelUnitSystem;
                        doc.PageUnitSystem = RhinoDoc.ActiveDoc.PageUnitSystem;
                    }


                    //Create Objects


                    foreach (var goo in geomList)
                    {
                        // All goo is validated before any object is added to the document.
                        Utilities.Bake.CheckGeometricGooIsValid(goo);
                    }


                    // Only Overwrite BN asks Bake to replace objects that share the bake name; Add
                    // To File only adds.
                    var overwriteBakeNames = GetValue("overwriteMode", "add").Equals("Overwrite BN");

                    // Push Blocks 
                    bakeSettings.AutoPush = true;
                    // AutoPush is forced on just before this call, whatever the preset or the
                    // Settings input specified.
                    bakedObjects = bakeUtility.Bake(doc, geomList, selreToData, bakename, bakeSettings, overwriteBakeNames);

                    var networkSave = booleanToggles[0].State;

                    bool fileSaved = false;

                    if (networkSave)
                    {
                        // Writes to the system temp folder under the same file name, copies that
                        // over the target, then deletes the temp copy; a target ending in a.3dm is
                        // first saved as a.3dm in the temp folder.
                        var tempLocation = Path.GetTempPath();
                        var tempFileName = Path.GetFileName(filePath);
                        tempLocation = Path.Combine(tempLocation, tempFileName);

                        fileSaved = version > 0 ? doc.SaveAs(tempLocation, version) : doc.SaveAs(tempLocation);
                    
                        File.Copy(tempLocation, filePath, true);
                        File.Delete(tempLocation);
                        // Counts as saved only if SaveAs succeeded and the target file now exists.
                        fileSaved = fileSaved && File.Exists(filePath);
                    }
                    else
                    { 
                       
                        fileSaved = version > 0 ? doc.SaveAs(filePath, version) : doc.SaveAs(filePath); }


                    // A failed save goes to the catch block and is reported as an error, not
                    // returned silently.
                    if (!fileSaved) throw new Exception("Something went wrong. File not saved.");

                    // The baking document is closed and the saved file reopened, so the ghosts
                    // refer to objects as they exist in the written file.
                    doc.Dispose();
                    doc = RhinoDoc.CreateHeadless(filePath);
                    bakedGhosts = bakedObjects.Select(objId => new SelreToGhost(objId, doc)).ToList();
                    doc.Dispose();
                }
                catch (Exception e)
                {
                    // Any failure, from path validation to the copy, disposes the document if one
                    // exists and becomes a runtime error instead of propagating.
                    doc?.Dispose();
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                }
            }

            //Set Output
            DA.SetDataList(0, bakedGhosts);

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ef_Bake_Objects_to_File;
            }
        }

        public override Guid ComponentGuid
        {
            // Fixed identifier for this component type; saved definitions and the Bake All
            // button's duplicate check depend on it staying the same.
            get { return new Guid("EBDA1A19-721F-4C73-9F7D-FDFE2F60A11D"); }
        }
    }
}
