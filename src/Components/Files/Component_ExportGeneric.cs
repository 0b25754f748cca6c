/*
 * Exports chosen objects from the active Rhino document to any format that Rhino's _-Export
 * command supports, by selecting the objects and running the command as a script. It runs when the
 * Export button is pressed or when the Export input is true. It builds the target path from
 * folder, name and extension, and refuses to replace an existing file unless the Overwrite toggle
 * is on. When the axis plane is neither default nor WorldXY, each object is copied with a
 * plane-to-WorldXY transform, the copies are exported, and the copies are then purged; otherwise
 * the original objects are exported. With Network Save on, the command writes to the temp folder
 * and the result is copied to the destination afterwards.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using SelreTo.Types.Components;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Grasshopper.Kernel.Data;
using System.Drawing;
using System.IO;

namespace SelreTo.Components.Files
{
    public class Component_ExportGeneric : SelreToComponent
    {
        /// <summary>
        /// A single double-quote character. Paths and scheme names are wrapped in it so the command
        /// line reads a value with spaces as one token.
        /// </summary>
        const string quote = @"""" ;

        public Component_ExportGeneric()
            : base("Export Generic", "ExpGen", "Export to any file type that Rhino supports.", "selreTo", "09 Files")
        {
            // The Overwrite toggle is registered first, so booleanToggles[0] is Overwrite and
            // booleanToggles[1] is Network Save.
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite",
                "When checked, component will automatically overwrite the specified file.", false);

            AddToggleState("networkMode", "Network Save", "", "Network Save",
                "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.",
                true);
        }
        public override void CreateAttributes()
        {
            m_attributes = new ComponentButton(this, "Export");
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddTextParameter("Folder Path", "F", "Folder to save exported objects", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "N", "Exported file name.", GH_ParamAccess.item);
            pManager.AddTextParameter("File Extension", "E", "Extension of file will determine the output file format", GH_ParamAccess.item, ".3dm");
            pManager.AddParameter(new Param_Guid(), "Rhino Objects", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used", GH_ParamAccess.item);
            // The default is false, so the component stays idle until this input or the button
            // turns it on.
            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);

            // Objects, axis plane and scheme are marked optional. The axis plane also falls back
            // to its WorldXY default.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The Export input is read only when the button is not active; a button press exports
            // whatever this input holds.
            if (!IsButtonActive)
            {
                bool ExportModel = false;
                if (!DA.GetData<bool>("Export", ref ExportModel) ) return;
                if (ExportModel == false) return;
            }
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<string> outputMsg = new List<string>();

            string FolderPath = null;
            if (!DA.GetData("Folder Path", ref FolderPath)) return;

            string fileName = null;
            if (!DA.GetData("File Name", ref fileName)) return;

            string fileExtension = ".3dm";
            if (!DA.GetData("File Extension", ref fileExtension)) return;

            // When no scheme is wired, this value is kept and goes through the same quoting as a
            // supplied scheme.
            string ExportScheme = "enter ";
            DA.GetData<string>("Export Scheme", ref ExportScheme);

            List<Guid> RhinoObjectIDs = new List<Guid>();
            if (!DA.GetDataList("Rhino Objects", RhinoObjectIDs)) return;

            GH_Plane axisSystem = new GH_Plane();
            DA.GetData("Axis System", ref axisSystem);

            // An empty id list writes a message to the output and stops before any path or
            // document work.
            if (RhinoObjectIDs.Count.Equals(0))
            {
                outputMsg.Add("No objects were found");
                DA.SetDataList(0, outputMsg);
                return;
            }

            // determine the file name
            string dirPath = FolderPath;
            // The folder and name are joined by string concatenation with a backslash, not with
            // Path.Combine.
            dirPath = dirPath + @"\";
            // ChangeExtension with null strips any extension from the name, so plan.dwg becomes
            // plan and only the extension input picks the format.
            string exportFile = System.IO.Path.ChangeExtension(fileName, null);
            outputMsg.Add("name is: " + fileName);
            // Build Output file Path
            fileExtension = fileExtension.Replace(".", "");
            // All dots are removed and then one is added at the front, so dwg, .dwg and ..dwg all
            // become .dwg. For example, F=C:\Out, N=plan.3dm and E=dwg give C:\Out\plan.dwg.
            fileExtension = "." + fileExtension;
            string filePathAndName = dirPath + exportFile + fileExtension;
            // The check uses the final destination, not the temp path, so Network Save does not
            // get around it.
            if (File.Exists(filePathAndName) && !booleanToggles[0].State)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File '" + filePathAndName + "' already exists. Change the file name or set component to Overwrite.");
                return;
            }

            List<Guid> objectsToExport = new List<Guid>();
            List<Guid> objectsToDelete = new List<Guid>();

            // if axsis system is autmoatic or WorldXY do not change anything, just pass in the objects for export
            if (axisSystem.Value == default(Plane) || axisSystem.Value == Plane.WorldXY) { objectsToExport = RhinoObjectIDs; }
            else
            {
                // Undo recording is switched off while the temporary copies are made, so the
                // copies never become undo steps. It is switched back on after the loop.
                doc.UndoRecordingEnabled = false;
                for (int i = 0; i < RhinoObjectIDs.Count; i++)
                {
                    // Ids with no matching object are skipped, so in this branch they are neither
                    // exported nor purged.
                    if (doc.Objects.FindId(RhinoObjectIDs[i]) == null) continue;
                    // Generate Index Tranform
                    // Get Current ItemPlane

                    Plane unOrientedPlane = axisSystem.Value;
                    // Each object gets its own copy mapped from the axis plane onto WorldXY. The
                    // copy's id is kept both for export and for the purge afterwards.
                    Guid orientedObject = orientToWorldXY(RhinoObjectIDs[i], unOrientedPlane, ref doc);

                    objectsToExport.Add(orientedObject);
                    objectsToDelete.Add(orientedObject);
                }
                doc.UndoRecordingEnabled = true;
            }

            // Make sure directory exists
            if (!string.IsNullOrEmpty(dirPath))
            {
                // The folder is created only if it is missing. If creation fails, the solve ends
                // with both a runtime error and an output message.
                if (!Directory.Exists(dirPath))
                {
                    try
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    catch
                    {
                        string create_error_msg = "folder " + dirPath + " could not be created. Try setting a local folder.";
                        outputMsg.Add(create_error_msg);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, create_error_msg);
                        DA.SetDataList(0, outputMsg);
                        return;
                    }
                }
            }


            //// Export file
            //// Deselect all and select objects for export
            doc.Objects.UnselectAll();
            //// ExportName
            ExportScheme = quote + (ExportScheme ?? "").Replace(quote, "") + quote;
            // Save Variable
            string tempPath = Path.Combine(Path.GetTempPath(), exportFile + fileExtension);
            // With Network Save on, the command writes to a temp path with the same file name. Any
            // quotes already in the path are removed before one pair wraps it.
            string savePath = quote + (booleanToggles[1].State ? tempPath : filePathAndName).Replace(quote, "") + quote;
            // Export writes the current selection, which is why everything was unselected first.
            int objectsSelected = doc.Objects.Select(objectsToExport);
            if (objectsToExport.Count > 0)
            {

                // The Do_Not_Trigger_Update string is cleared on every object about to be
                // exported, whether it is an original or a copy.
                foreach (Guid objectID in objectsToExport)
                {
                    RhinoObject exportObject = doc.Objects.FindId(objectID);
                    exportObject?.Attributes.DeleteUserString("Do_Not_Trigger_Update");
                }


                // STEP and SketchUp exports send a second Enter after the scheme. Every other
                // extension, dwg included, gets the same single-Enter script.
                if (fileExtension.Contains("stp") || fileExtension.Contains("step") || fileExtension.EndsWith("skp") == true)
                {
                    RhinoApp.RunScript(" _-Export " + savePath + " S " + ExportScheme + " Enter " + " Enter ", false);
                }

                else if (fileExtension.Contains("dwg") == true)
                {
                    RhinoApp.RunScript(" _-Export " + savePath + " S " + ExportScheme + " Enter ", false);
                }

                else
                {
                    RhinoApp.RunScript(" _-Export " + savePath + " S " + ExportScheme + " Enter ", false);
                }

                // The loop waits without doing anything until the scripted command finishes, so
                // the copy and cleanup below act on the finished export.
                while (Rhino.Commands.Command.InScriptRunnerCommand())
                {
                    // Do nothing until the command has completed its operation.
                }
                // The temp file replaces any existing destination file and is then deleted. If the
                // export left no temp file, nothing is copied.
                if (booleanToggles[1].State && File.Exists(tempPath)) { File.Copy(tempPath, filePathAndName, true); File.Delete(tempPath); }

                // Delete oriented objects
                doc.Objects.UnselectAll();
                // Only the oriented copies are in this list, never the originals. Each copy is
                // unlocked, shown and tagged Do_Not_Trigger_Update before Purge removes it.
                foreach (Guid objectID in objectsToDelete)
                {
                    RhinoObject objRef = doc.Objects.FindId(objectID);
                    doc.Objects.Unlock(objectID, true);
                    doc.Objects.Show(objectID, true);
                    objRef.Attributes.SetUserString("Do_Not_Trigger_Update", "True");
                    doc.Objects.Purge(objRef);
                }
                // RhinoOutput Confirmation
                bool fileCreated = System.IO.File.Exists(filePathAndName);
                // A file that exists but cannot be opened exclusively is reported as locked. A
                // file that is missing is reported in the output list instead.
                if (fileCreated && IsFileLocked(filePathAndName) == true)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File Export Error. The file: " + filePathAndName + " is locked or in use.");
                }
                else if (fileCreated == true)
                {
                    outputMsg.Add("File was successfully saved to: " + filePathAndName);
                }
                else
                {
                    outputMsg.Add("Error saving file: " + filePathAndName + " it may be open in another application");
                }
            }
            else { outputMsg.Add("No objects could be found for this export. Make sure they are selectable in Rhino before you export them"); }

            DA.SetDataList(0, outputMsg);
            RhinoApp.WriteLine("Passed");
        }
        /// <summary>
        /// Tries to open the file exclusively for read and write, and counts any exception as
        /// locked. It is called only after File.Exists has returned true.
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            bool Locked = false;
            try
            {
                FileStream fs = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch
            {
                Locked = true;
            }
            return Locked;
        }
        /// <summary>
        /// Makes a copy of the object with a transform from orPln to WorldXY and returns the copy's
        /// id; passing false to Transform keeps the original in place. The source is tagged
        /// Do_Not_Trigger_Update before the copy is made and untagged afterwards.
        /// </summary>
        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            // Orient WorldXY Plane. 
            Plane worldXY = new Plane(
              new Point3d(0, 0, 0),
              new Vector3d(1, 0, 0),
              new Vector3d(0, 1, 0));

            // Orientation plane per Item
            Plane itemPlane = orPln;

            // Generate transform Matrix
            Transform xform = Transform.PlaneToPlane(itemPlane, worldXY);

            // Get RhinoObject 
            RhinoObject objRef = doc.Objects.FindId(objID);

            // Add Custom UserString to not trigger component update
            objRef.Attributes.SetUserString("Do_Not_Trigger_Update", "True");

            // Transform and catch the new ID. This way only the objects we want to export and Not the original geo one.
            // Transform OBJECT
            Guid transFormID = doc.Objects.Transform(objID, xform, false);

            // Check New object UserString for Do_Not_Trigger_Update
            RhinoObject transformedObject = doc.Objects.FindId(transFormID);
            string checkUserStr = transformedObject.Attributes.GetUserString("Do_Not_Trigger_Update");


            objRef.Attributes.DeleteUserString("Do_Not_Trigger_Update");


            return transFormID;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Export_to_File;

        public override Guid ComponentGuid => new Guid("5FC33391-2A7F-42FE-B0B4-349D239E32E0");
    }
}
