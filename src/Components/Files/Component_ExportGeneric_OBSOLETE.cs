/*
 * Exports objects from the active Rhino document to a new 3dm file, and only when the component's
 * button is pressed. SolveInstance reads a destination path and a list of object ids. If the file
 * already exists and Overwrite is off, it stops with an error. Otherwise a FileModifier copies
 * each object into a headless document, which is then written either directly or through the
 * network save helper. The order of the toggles registered in the constructor sets the
 * booleanToggles indices that SolveInstance reads. A text output reports the result for each
 * branch.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;

using SelreTo.Properties;

using System.IO;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

namespace SelreTo.Components.Files
{
    public class Component_ExportGeneric_OBSOLETE : Types.Components.SelreToComponent
    {
        public Component_ExportGeneric_OBSOLETE() : base("Export Generic",
                                      "ExpGen",
                                      "Export to any file type that Rhino supports.",
                                      "selreTo",
                                      "09 Files")
        {
            // Registered first, so its state is booleanToggles[0], which is checked before
            // anything is written.
            AddToggleState("Overwrite", "Overwrite Files", "", "Overwrite", "When checked, component will automatically overwrite the specified file.", false);
            // Registered second, so its state is booleanToggles[1], which chooses
            // Utilities.Files.NetworkSave over a direct Write3dmFile call.
            AddToggleState("networkMode", "Network Save", "", "Network Save", "This option is best if you are saving to a network location. It will first save the file to a local directory, then copy it to the final destination. This is significantly faster than saving over the network directly.", false);
        }
        public override GH_Exposure Exposure =>
            GH_Exposure.hidden;

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }

        public override void CreateAttributes()
        {
            m_attributes = new Types.Components.ComponentButton(this, "Export");
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Rhino Object", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Nothing is read or written unless the button is active, so ordinary recomputes leave
            // the output empty.
            if (!IsButtonActive)
            {
                return;
            }

            string destination = "";
            if (!DA.GetData(0, ref destination)) return;
            var guids = new System.Collections.Generic.List<GH_Guid>();
            if (!DA.GetDataList(1, guids)) return;
            var rhinoObjectGuids = guids.Select(x => x.Value).ToList();
            // An existing file with Overwrite off gives an error, and this iteration sets no
            // output.
            if (File.Exists(destination) && !booleanToggles[0].State)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File '" + destination + "' already exists. Change the file name or set component to Overwrite.");
            }
            else
            {
                // Starts from the Safest preset but resolves duplicate block names and dimension
                // styles with UseExisting.
                Types.BakeSettings bakeSettings = new Types.BakeSettings(Types.BakeSettingPresets.Safest) { DuplicateBlockNameMethod = Types.ResolveDuplicateNameMethod.UseExisting, DuplicateDimStyle = Types.ResolveDuplicateNameMethod.UseExisting };

                bool successfulWrite = false;
                try
                {
                    var destCheck = Utilities.Files.FilePathIsValidToWriteRhinoFile(destination, true);
                    // A failed check returns early, so no document is created and no output
                    // message is set.
                    if (!destCheck)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No access to '" + destination + "'. It may be unreachable, or open in another session.");
                        return;
                    }

                    // The using declaration disposes the headless document when the try block
                    // ends, after the write has run.
                    using var newDoc = Rhino.RhinoDoc.CreateHeadless(null);

                    Types.ObjectHandlers.FileModifier fileModifier = new Types.ObjectHandlers.FileModifier(bakeSettings);
                    foreach (var id in rhinoObjectGuids)
                    {
                        // An id with no object in the active document throws and aborts the whole
                        // export. The catch below turns this into a warning, and the output
                        // reports failure.
                        fileModifier.AddRhinoObjectToFile(Rhino.RhinoDoc.ActiveDoc.Objects.FindId(id) ?? throw Types.SelreToException.RhinoObjectNotFound(id), Rhino.RhinoDoc.ActiveDoc, newDoc);
                    }

                    var fileWriteOptions = new Rhino.FileIO.FileWriteOptions { };
                    successfulWrite = booleanToggles[1].State
                            ? Utilities.Files.NetworkSave(newDoc, destination, 7)
                            : newDoc.Write3dmFile(destination, fileWriteOptions);
                }
                catch (Exception e)
                {
                    // Exceptions become warnings rather than errors, and execution goes on to set
                    // the failure message.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, e.Message);
                }
                // The failure text names the branch path of the Destination input for this
                // iteration.
                DA.SetData(0, successfulWrite ? "File saved successfully." : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));


            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.ef_Export_to_File; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B24E3CB2-1C7A-457B-9C44-9F70DA8CED0D"); }
        }
    }
}
