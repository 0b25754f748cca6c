/*
 * Lists full paths of files in a folder whose names match a wildcard mask, optionally searching
 * subfolders too. The mask is applied twice, first by Directory.EnumerateFiles and then to each
 * bare file name through the project's text matcher. Only paths passing both filters are output.
 */
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelreTo.Components.Files
{
    /// <summary>
    /// Lists all files in a directory that match the search mask.
    /// </summary>
    public class Component_ListFiles : SelreToComponent
    {
        public Component_ListFiles() : base("List Files", "Files", "List all files within a directory, matching a search mask", "selreTo", "09 Files")
        {
            // Toggle index 0, read in SolveInstance; on by default, so subfolders are searched
            // unless the user turns it off.
            AddToggleState("recursive", "Include Subfolders", "One Layer", "Subfolders", "When checked, will return files within subdirectory as well", true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder", "F", "Folder to search", GH_ParamAccess.item);
            // Defaults to * so every file is listed when no mask is supplied.
            pManager.AddTextParameter("Search Mask", "S", "Search mask for results. Supports wildcard patterns.", GH_ParamAccess.item, "*");
            Params.Input[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Files", "F", "Full file paths", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string folder = "";
            if (!DA.GetData(0, ref folder)) return;
            string searchMask = "";
            if (!DA.GetData(1, ref searchMask)) return;

            // A missing folder is reported as an error and produces no output, not an empty list.
            if (!Directory.Exists(folder))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Directory '{folder}' does not exist");
                return;
            }

            // The second filter tests only the file name from Path.GetFileName, so folder names in
            // the full path never affect the match; the output keeps the full paths.
            var files = Directory.EnumerateFiles(folder, searchMask, booleanToggles[0].State ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Where(fp => SelreTo.Utilities.Attributes.IsTextMatch(Path.GetFileName(fp), searchMask, false)).ToList();
            DA.SetDataList(0, files);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ef_List_Files;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("C2716C5F-5797-4673-9435-1688EFBBAE61"); }
        }
    }
}
