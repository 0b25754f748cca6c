using System;
using System.Linq;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using Grasshopper;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;

namespace SelreTo.Utilities
{
    static class Blocks
    {
        /// <summary>
        /// Return the first SelreTo instance definition in the current document with the specified name
        /// </summary>
        /// <returns>The matching instance definition, or null if none was found</returns>
        public static SelreToInstanceDefinition FindDefinitionInActiveDoc(string name)
        {
            // Returns null when no definition has that name. The direct cast throws if the match
            // is not a SelreToInstanceDefinition.
            InstanceDefinition rhinoDef = GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc, false).InstanceDefinitionTable.FindByName(name);
            return (SelreToInstanceDefinition)(rhinoDef == null ? null : GlobalModelReference.GetOrLoadSelreToModel(RhinoDoc.ActiveDoc, false).InstanceDefinitionTable.GetMatch(rhinoDef));
        }

        /// <summary>
        /// Import instance definition to active document from a different rhino file
        /// </summary>
        /// <param name="filepath">File path to rhino file. Can be absolute, relative, or right click -> copy full path</param>
        /// <param name="embedded">Whether or not to embed when importing.</param>
        /// <param name="layerTypeIsReference">The instance definition's layers should be reference geometry</param>
        /// <returns>Newly imported instance definition</returns>
        public static SelreToInstanceDefinition ImportLinkedBlock(string filepath, bool embedded = false, bool layerTypeIsReference = false)
        {
            // Existence is checked before the extension. Both messages carry only the file name,
            // not the full path.
            if (!System.IO.File.Exists(filepath))
            {
                throw new System.IO.FileNotFoundException(string.Format("File {0} could not be found", System.IO.Path.GetFileName(filepath)), System.IO.Path.GetFileName(filepath));
            }

            // Case-insensitive, so ".3DM" is accepted.
            if (!System.IO.Path.GetExtension(filepath).Equals(".3dm", StringComparison.OrdinalIgnoreCase))
            {
                throw new System.FormatException("Must be a Rhino (.3dm) file");
            }

            return new SelreToInstanceDefinition(filepath, embedded, layerTypeIsReference);
        }

        internal static SelreToInstanceDefinition GetSelreToInstanceDefinition(InstanceObject instanceObject, RhinoDoc rhinoDoc)
        {
            // Unlike FindDefinitionInActiveDoc, a non-SelreTo match gives null here instead of
            // throwing.
            return GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc, false).InstanceDefinitionTable.GetMatch(instanceObject.InstanceDefinition) as SelreToInstanceDefinition;
        }
    }
}
