/*
 * Merges the list of Rhino files in each branch into one destination file when the Merge button is
 * pressed, handing the work to Utilities.Files.MergeFiles. Before solving, it checks that every
 * branch of the Destination input holds exactly one path, and throws otherwise. SolveInstance
 * refuses an existing destination unless Overwrite is on. It builds Safest bake settings with
 * optional duplicate-name handling for blocks and dim styles, then passes the Network Save toggle
 * and the version through. The output reports success or the path of the failing branch.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Types;
using System.IO;
using SelreTo.Interaction;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace SelreTo.Components.Files
{
    public class Component_MergeFiles : SelreToComponentWithVersionInput
    {
        public Component_MergeFiles()
          : base("Merge Rhino Files", "MergeF", "Merge Rhino files into a single, with various settings.", "selreTo", "09 Files")
        {
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite",
                "When checked, component will automatically overwrite the specified file.", false);

            AddToggleState("networkMode", "Network Save", "", "Network Save",
                "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                true);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();

            // The whole Destination tree is checked at once, before any branch solves. A branch
            // with zero paths or several paths stops the solution with this exception.
            IGH_Structure destinationTree = Params.Input[1].VolatileData;
            if (destinationTree.Paths.Any(path => destinationTree.get_Branch(path).Count != 1))
                throw new ArgumentException("Each branch of the Destination input must have exactly one filepath.");
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Merge");
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Source Files", "S", "Paths for files to merge together. The list within each branch will be merged.", GH_ParamAccess.list);
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name Handling", "[]BN", "Choose how to handle duplicate Block Names. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("DimStyle Name Handling", "[]DS", "Choose how to handle duplicate DimStyles. Attach ValueList for options.", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;

            // Value-list auto-fill is attached to both name-handling inputs. The inputs were added
            // above, so Params.Input[2] and [3] already exist at this point.
            RegisterAutoFills();
            // The base call comes last, so any inputs it adds follow the four above.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }

        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[2], AutoFillValueList.ValueListType.BakeSettingOptions);
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.BakeSettingOptions);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!IsButtonActive) return;

            List<string> sourceFiles = new List<string>();
            if (!DA.GetDataList(0, sourceFiles)) return;

            List<string> destinationFiles = new List<string>();
            if (!DA.GetDataList(1, destinationFiles)) return;

            int fileVersion = 0;
            // When there is no Version input, fileVersion stays 0 and is passed on unchanged.
            if (Params.Input.Count > InputLocation)
            {
                DA.GetData("Version", ref fileVersion);
            }

            // Only the first path is used; the check in BeforeSolveInstance ensures each branch
            // has exactly one.
            string filePath = destinationFiles[0];

            if (File.Exists(filePath) && !booleanToggles[0].State)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File '{filePath}' already exists. Change the file name or set component to Overwrite.");
                return;
            }

            BakeSettings bakeSettings = new BakeSettings(BakeSettingPresets.Safest);

            string duplicateBlockOption = "";
            // When given, the text is parsed by member name into ResolveDuplicateNameMethod. A
            // string that matches no member makes Enum.Parse throw here, outside the try below.
            if (DA.GetData(2, ref duplicateBlockOption))
                bakeSettings.DuplicateBlockNameMethod = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), duplicateBlockOption);

            string duplicateDimStyleOption = "";
            // Same parsing as for block names, applied to dim style handling.
            if (DA.GetData(3, ref duplicateDimStyleOption))
                bakeSettings.DuplicateDimStyle = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), duplicateDimStyleOption);

            bool fileSaved = false;
            try
            {
                // The Network Save toggle and the version go straight through to the merge.
                fileSaved = Utilities.Files.MergeFiles(sourceFiles, filePath, bakeSettings, booleanToggles[1].State, fileVersion);
            }
            catch (Exception ex)
            {
                // An exception becomes a runtime error and leaves fileSaved false, so the output
                // names the failing branch.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }

            DA.SetData(0, fileSaved
                ? "File saved successfully."
                : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Merge_3dm;

        public override Guid ComponentGuid => new Guid("EEDCFE4D-5C87-4750-9C48-ECC0F18406BA");
    }
}
