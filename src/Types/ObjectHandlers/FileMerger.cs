/*
 * Merges several Rhino model files into one new model file. The constructor stores the source
 * paths, the destination and the bake settings. MergeFiles checks every path before opening
 * anything. It then opens each source as a headless document and copies its layers, block
 * definitions, dimension styles and objects, in that order, into one shared headless document.
 * Finally it saves that document to the destination.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.IO;
using SelreTo.Utilities;

namespace SelreTo.Types.ObjectHandlers
{
    class FileMerger : ObjectCourier
    {
        /// <summary>
        /// This sequence is enumerated twice, once to validate and once to merge, so it should
        /// yield the same paths both times.
        /// </summary>
        private readonly IEnumerable<string> sourceFilePaths;
        private readonly string destinationPath;

        public FileMerger(IEnumerable<string> filepaths, string destinationFilePath, BakeSettings settings)
        {
            sourceFilePaths = filepaths;
            destinationPath = destinationFilePath;
            BakeSettings = settings;
        }

        internal bool MergeFiles(bool networkSave = false, int version = 0)
        {
            // Every source is checked before any document is opened, so one bad path throws before
            // any merging work is done.
            foreach (var sourceFilePath in sourceFilePaths)
            {
                if (!Files.FilePathIsValidRhinoReference(sourceFilePath))
                    throw new FileNotFoundException($"File '{sourceFilePath}' is not a valid path to a Rhino model", sourceFilePath);
            }

            if (!Files.FilePathIsValidToWriteRhinoFile(destinationPath, false)) throw new AccessViolationException("File cannot be written to. Either it is locked, or is not a valid Rhino filepath.");

            using var mergedDoc = RhinoDoc.CreateHeadless(null);

            foreach (var sourceFilePath in sourceFilePaths)
            {
                using (RhinoDoc sourceDoc = RhinoDoc.CreateHeadless(sourceFilePath))
                {
                    // Runs once for each source document, before any of that document's tables are
                    // copied.
                    ReInit();

                    foreach (Layer sourceLayer in sourceDoc.Layers)
                    {
                        FindOrAddLayerToRhino(sourceLayer, sourceDoc, mergedDoc, false);
                    }

                    foreach (InstanceDefinition sourceInstanceDef in sourceDoc.InstanceDefinitions)
                    {
                        FindOrAddInstanceDefinition(sourceInstanceDef, sourceDoc, mergedDoc, BakeSettings.DuplicateBlockNameMethod);
                    }

                    foreach (var dimStyle in sourceDoc.DimStyles)
                    {
                        FindOrAddDimStyle(dimStyle.Id, sourceDoc, mergedDoc, BakeSettings.DuplicateDimStyle);
                    }

                    foreach (var rhObj in sourceDoc.Objects)
                    {
                        AddRhinoObjectToFile(rhObj, sourceDoc, mergedDoc);
                    }
                }


            }

            bool success = false;

            // A version of 0 falls back to the version read from the merged document.
            if (version == 0)
                version = mergedDoc.ReadFileVersion();

            // The result reports whether the chosen save path (network save or a plain SaveAs)
            // succeeded.
            success = networkSave ? Files.NetworkSave(mergedDoc, destinationPath, version) : mergedDoc.SaveAs(destinationPath, version);

            return success;
        }


    }

}
