/*
 * Copies objects from the active Rhino document into a new headless document and saves that as a
 * .3dm file when the Export button is pressed. SolveInstance reads the destination, the object
 * ids, an optional base plane and an optional version. It refuses to replace an existing file
 * unless the Overwrite toggle is on. Each object goes into the headless document through a
 * FileModifier that uses the Safest bake preset and reuses existing block and dim style names. The
 * Network Save toggle chooses between Utilities.Files.NetworkSave and a direct Write3dmFile. The
 * output reports success or the path of the failing branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;
using System.IO;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Types.ObjectHandlers;

namespace SelreTo.Components.Files
{
    public class Component_Export3dm : SelreToComponentWithVersionInput
    {
        public Component_Export3dm()
          : base("Export to Rhino File", "Exp3dm", "Export Objects to a 3dm File", "selreTo", "09 Files")
        {
            // Registration order sets the indexes: SolveInstance reads booleanToggles[0] as
            // Overwrite and booleanToggles[1] as Network Save.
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
            pManager.AddTextParameter("Destination ", "D", "File path to save the file out to. Only one filepath per branch.", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Guid(), "Rhino Object", "ID", "Rhino Objects to Export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Base Plane", "P", "Base Plane for export", GH_ParamAccess.item);
            // Input index 2 is the Base Plane, so the component still solves when no plane is
            // wired.
            Params.Input[2].Optional = true;
            // The base call runs after the three inputs above, so any inputs it registers come
            // after them.
            base.RegisterInputParams(pManager);

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Output Messages", "O", "Output Messages");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The method goes on only when the button has been pressed; any other recompute
            // returns without touching the file or the output.
            if (!IsButtonActive) return;
            string destination = "";
            if (!DA.GetData(0, ref destination)) return;

            List<GH_Guid> objs = new List<GH_Guid>();
            if (!DA.GetDataList(1, objs)) return;

            GH_Plane basePlane = new GH_Plane();
            DA.GetData(2, ref basePlane);

            int fileVersion = 0;
            // Version is read only when there are more inputs than InputLocation. Otherwise
            // fileVersion stays 0, and 0 later means the headless document's own version is used.
            if (Params.Input.Count > InputLocation)
            {
                DA.GetData("Version", ref fileVersion);
            }

            Transform xForm = default;

            if (basePlane != null)
            {
                // The change of basis between WorldXY and the base plane is applied only as the
                // write transform, so objects in the active document do not move.
                xForm = Transform.ChangeBasis(Plane.WorldXY, basePlane.Value);
            }
            List<Guid> objIDs = objs.Select(x => x.Value).ToList();

            // The existence check comes before any document is created, so a refused overwrite
            // copies nothing.
            if (File.Exists(destination) && !booleanToggles[0].State)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File '{destination}' already exists. Change the file name or set component to Overwrite.");
                return;
            }

            BakeSettings bakeSettings = new BakeSettings(BakeSettingPresets.Safest)
            {
                DuplicateBlockNameMethod = ResolveDuplicateNameMethod.UseExisting,
                DuplicateDimStyle = ResolveDuplicateNameMethod.UseExisting
            };

            bool fileSaved = false;
            try
            {
                // The access check sits inside the try, so an exception it throws becomes an error
                // message instead of leaving SolveInstance.
                if (!Utilities.Files.FilePathIsValidToWriteRhinoFile(destination, true))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No access to '{destination}'. It may be unreachable, or open in another session.");
                    return;
                }

                using RhinoDoc doc = RhinoDoc.CreateHeadless(null);
                FileModifier fileModifier = new FileModifier(bakeSettings);
                for (int i = 0; i < objIDs.Count; i++)
                {
                    // An id with no object in the active document throws. The catch below then
                    // ends the whole export, and no file is written with only part of the objects.
                    fileModifier.AddRhinoObjectToFile(RhinoDoc.ActiveDoc.Objects.FindId(objIDs[i]) ?? throw SelreToException.RhinoObjectNotFound(objIDs[i]), RhinoDoc.ActiveDoc, doc);
                }
                
                FileWriteOptions fileWriteOptions = new FileWriteOptions
                {
                    IncludePreviewImage = true
                };

                if (basePlane != null)
                {
                    fileWriteOptions.Xform = xForm;
                }

                // Zero means no version was given, so the version the headless document reports is
                // used instead.
                if (fileVersion == 0)
                    fileVersion = doc.ReadFileVersion();

                fileWriteOptions.FileVersion = fileVersion;

                // The boolean from either save path becomes fileSaved. An exception anywhere above
                // leaves it false, so the output names the failing branch.
                fileSaved = booleanToggles[1].State
                    ? Utilities.Files.NetworkSave(doc, destination, fileVersion, fileWriteOptions)
                    : doc.Write3dmFile(destination, fileWriteOptions);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }

            DA.SetData(0, fileSaved
                ? "File saved successfully."
                : "Something went wrong with branch:" + DA.ParameterTargetPath(0).ToString(true));
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Export_3dm;

        public override Guid ComponentGuid => new Guid("483E37DE-CF9B-4B40-9496-6A3D94072957");
    }
}
