/*
 * Reads the active Rhino document's path on each solve, with no inputs, and outputs its folder,
 * its file name without extension and the worksession file name.
 */
using System;
using Rhino;
using Grasshopper.Kernel;
using System.Drawing;
using SelreTo.Types.Components;
using System.IO;

namespace SelreTo.Components.Files
{
    public class Component_GetCurrentFile : SelreToComponent
    {
        public Component_GetCurrentFile()
          : base("Get Current File", "File", "Returns the file name and directory of current file.", "selreTo", "09 Files")
        { }

        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Update");
        }
        /// <summary>
        /// There are no inputs, so the result depends only on the active document at the time of
        /// the solve.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {  }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Folder", "Fo", "Parent Folder");
            pManager.Register_StringParam("File Name", "Fi", "File Name");
            pManager.Register_StringParam("Worksession", "W", "File path to worksession, if available.");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // For a document at C:\Jobs\plan.3dm, the first two outputs are C:\Jobs and plan.
            string FullPath = RhinoDoc.ActiveDoc.Path;
            DA.SetData(0, Path.GetDirectoryName(FullPath));
            DA.SetData(1, Path.GetFileNameWithoutExtension(FullPath));
            // The worksession file name is passed through as it is.
            DA.SetData(2, RhinoDoc.ActiveDoc.Worksession.FileName);
        }
        protected override Bitmap Icon => Properties.Resources.ef_Get_Current_Files;
        public override Guid ComponentGuid => new Guid("BADE3AA2-7D8B-40DE-9C5F-D5673EE2D0C6");
    }
}
