/*
 * Adds objects to and deletes objects from an existing Rhino file on disk when the Activate button
 * is pressed, through a FileModifier held in a field. A new FileModifier is created in
 * BeforeSolveInstance and disposed in AfterSolveInstance, so one instance serves every branch of a
 * solution. Its bake settings are replaced for each branch. SolveInstance requires the file to
 * already exist, builds Safest bake settings with optional duplicate handling for block names and
 * dim styles, and reports success or the failing branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Grasshopper.Kernel;
using System.Drawing;
using SelreTo.Types.Components;
using Grasshopper.Kernel.Types;
using System.IO;
using SelreTo.Types;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Interaction;


namespace SelreTo.Components.Files
{
    public class Component_ModifyFile : SelreToComponent
    {
        /// <summary>
        /// The modifier exists only between BeforeSolveInstance and AfterSolveInstance;
        /// SolveInstance relies on that window.
        /// </summary>
        FileModifier _fileModifier;

        public Component_ModifyFile()
          : base("Modify Rhino File", "Modify3dm", "Add or remove objects from an external Rhino file.", "selreTo", "09 Files")
        {
            // This is the only toggle, so booleanToggles[0] means Network Save in this component.
            AddToggleState("networkMode", "Network Save", "", "Network Save",
                "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Activate");
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File to Modify", "F", "Path for file to modify.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Objects to Add", "A", "Objects to add to the file. These should be either Reference Geometry, Ghost Geometry, or a Guid", GH_ParamAccess.list);
            pManager.AddGenericParameter("Objects to Delete", "D", "Objects to delete from the file. These should be Ghost Geometry (from the same model), or a Guid", GH_ParamAccess.list);
            pManager.AddTextParameter("Block Name Handling", "[]BN", "Choose how to handle duplicate Block Names. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("DimStyle Name Handling", "[]DS", "Choose how to handle duplicate DimStyles. Attach ValueList for options.", GH_ParamAccess.item);

            // Both object lists are optional, so one run may only add objects or only delete them.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            // Value-list auto-fill is attached to inputs 3 and 4 once they exist.
            RegisterAutoFills();
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }

        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.BakeSettingOptions);
            AutoFillValueList.RegisterParam(Params.Input[4], AutoFillValueList.ValueListType.BakeSettingOptions);
        }


        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // The modifier starts with default bake settings; each SolveInstance replaces them
            // before use.
            _fileModifier = new FileModifier(new BakeSettings());
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();
            // Disposal happens after every solution, including ones where the button was inactive
            // and nothing changed.
            _fileModifier.Dispose();
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!IsButtonActive) return;
            string file = null;
            if (!DA.GetData(0, ref file)) return;

            List<IGH_Goo> objectsToAdd = new List<IGH_Goo>();
            DA.GetDataList(1, objectsToAdd);

            List<IGH_Goo> objectsToDelete = new List<IGH_Goo>();
            DA.GetDataList(2, objectsToDelete);

            // Unlike the export components, this one needs the target to exist. A missing file
            // gives a warning and sets no output.
            if (!File.Exists(file))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File '{file}' does not exist.");
                return;
            }

            BakeSettings bakeSettings = new BakeSettings(BakeSettingPresets.Safest);

            string duplicateBlockOption = "";
            // The text is parsed by member name, so an unknown option makes Enum.Parse throw
            // before the try.
            if (DA.GetData(3, ref duplicateBlockOption))
                bakeSettings.DuplicateBlockNameMethod = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), duplicateBlockOption);

            string duplicateDimStyleOption = "";
            if (DA.GetData(4, ref duplicateDimStyleOption))
                bakeSettings.DuplicateDimStyle = (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), duplicateDimStyleOption);

            bool fileSaved = false;
            try
            {
                // The settings are assigned right before the call because the shared modifier
                // would otherwise keep an earlier branch's settings.
                _fileModifier.BakeSettings = bakeSettings;
                // The fourth argument is the Network Save toggle.
                fileSaved = _fileModifier.ModifyFile(file, objectsToAdd, objectsToDelete, booleanToggles[0].State);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }

            // fileSaved is false when ModifyFile returns false or throws, and then the output
            // names the branch.
            DA.SetData(0, fileSaved 
                ? "File saved successfully." 
                : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Modify_3dm;

        public override Guid ComponentGuid => new Guid("4ACA5B18-6228-4883-86AD-F2E0C95D3E01");
    }
}
