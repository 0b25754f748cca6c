/*
 * Validates paths for reading and writing 3dm files and saves Rhino documents. Saving either goes
 * through FileMerger or writes to the temp folder and copies the result to the destination.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelreTo.Types;
using SelreTo.Types.ObjectHandlers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SelreTo.Utilities
{
  static internal class Files
  {
    /// <summary>
    /// Returns an empty string when no check fails. Checks run in order, so only the first problem
    /// is reported. The extension test is case-sensitive, so a name ending in .3DM is reported as
    /// not a 3DM file.
    /// </summary>
    static public string WhyRhinoDocIsNull(string filepath)
    {
      string why = "";
      if (!Path.HasExtension(filepath))
      {
        why = "Filepath is missing extension:" + filepath;
        return why;
      }

      if (!filepath.EndsWith(".3dm"))
      {
        why = "Filepath does not point to a 3DM file:" + filepath;
        return why;
      }

      if (!File.Exists(filepath))
        why = "File could not be found at this path: " + filepath;

      return why;
    }

    static internal bool FilePathIsWriteable(string filePath)
    {
      // A missing file counts as writeable. An existing file is probed by opening it with no
      // sharing, which throws while another process holds it open or when access is denied.
      if (!File.Exists(filePath))
        return true;

      bool isWriteable = true;
      try
      {
        FileStream f = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        f.Close();
      }
      catch (Exception)
      {
        isWriteable = false;
      }
      return isWriteable;
    }

    static private bool CheckOrCreateFolder(string filePath)
    {
      string path = Path.GetDirectoryName(filePath);
      if (string.IsNullOrEmpty(filePath))
        return false;
      if (Directory.Exists(path))
        return true;
      if (path != null)
        Directory.CreateDirectory(path);
      return true;
    }

    static internal bool FilePathIsValidRhinoReference(string filepath)
    {
      return File.Exists(filepath) && filepath.EndsWith(".3dm");
    }

    static public bool FilePathIsValidToWriteRhinoFile(string filepath, bool createFolder = false)
    {
      if (!filepath.EndsWith(".3dm"))
        return false;

      // Unless createFolder is set, the target folder must already exist. With it set, a missing
      // folder for a new file is created by CheckOrCreateFolder.
      if (!createFolder && !Directory.Exists(Path.GetDirectoryName(filepath)))
        return false;

      return File.Exists(filepath)
        ? FilePathIsWriteable(filepath) : CheckOrCreateFolder(filepath);
    }

    static public bool MergeFiles(IEnumerable<string> sourceFiles, string destinationFile, BakeSettings bakeSettings, bool networkSave = false, int version = 0)
    {
      FileMerger fileMerger = new FileMerger(sourceFiles, destinationFile, bakeSettings);
      return fileMerger.MergeFiles(networkSave, version);
    }

    public static bool NetworkSave(RhinoDoc rhinoDoc, string destinationPath, int version = 7, Rhino.FileIO.FileWriteOptions options = null)
    {
      bool success;

      // The document is first written to a file of the same name in the temp folder, then copied
      // over the destination with overwrite. When options are given they decide the write.
      // Otherwise a version of zero or less saves in the version the document was read from.
      string tmpPath = Path.GetTempPath();
      string fileName = Path.GetFileName(destinationPath);
      tmpPath = Path.Combine(tmpPath, fileName);

      success = options != null ? rhinoDoc.Write3dmFile(tmpPath, options) : rhinoDoc.SaveAs(tmpPath, version > 0 ? version : rhinoDoc.ReadFileVersion());

      try
      {
        if (success) File.Copy(tmpPath, destinationPath, true);
      }
      finally
      {
        // The temp file is deleted even when the copy throws, and the exception still reaches the
        // caller.
        File.Delete(tmpPath);
      }

      success = success && File.Exists(destinationPath);

      return success;
    }
  }
}
