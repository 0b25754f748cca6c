/*
 * Splits one path string into its folder, its file name without extension and its file name with
 * extension, using System.IO.Path on each solve.
 */
using System;
using Grasshopper.Kernel;
using System.Drawing;
using SelreTo.Types.Components;
using System.IO;

namespace SelreTo.Components.Files
{
    public class Component_DeconFilePath : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public Component_DeconFilePath()
          : base("Deconstruct FilePath", "DecPath", "Split a file path string into folder and filename", "selreTo", "09 Files")
        { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "F", "Filepath", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Folder", "Fo", "Folder");
            pManager.Register_StringParam("File Name", "Fn", "File Name without extension");
            pManager.Register_StringParam("File Name with Extension", "Fn+", "File Name including extension");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string filepath = null;
            // With no input data the method returns at once, so all three outputs stay empty for
            // this iteration.
            if (!DA.GetData(0, ref filepath)) return;

            // GetDirectoryName drops the last segment: C:\Jobs\plan.3dm gives C:\Jobs, and a bare
            // root such as C:\ gives null.
            DA.SetData(0, Path.GetDirectoryName(filepath));
            // Only the last extension is removed, so C:\Jobs\plan.v2.3dm gives plan.v2 here and
            // plan.v2.3dm on the third output.
            DA.SetData(1, Path.GetFileNameWithoutExtension(filepath));
            DA.SetData(2, Path.GetFileName(filepath));
        }
        protected override Bitmap Icon => Properties.Resources.ef_Deconstruct_File_Path;
        public override Guid ComponentGuid => new Guid("A4898A16-5374-4F8B-89C5-F38DD92EFF21");

    }
}
