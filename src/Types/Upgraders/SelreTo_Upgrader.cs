/*
 * Provides the shared routine that replaces an outdated component with a newer one and reconnects
 * its wires. Upgrade records each old input's sources and each old output's recipients, keyed by
 * parameter name, and swaps in the component identified by UpgradeTo. UpgradeInputs and
 * UpgradeOutputs then look up each new parameter's old name through the new-to-old maps and
 * migrate the recorded connections. Subclasses must fill inputMapNewToOld and outputMapNewToOld
 * before calling Upgrade, because both loops read them.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Absolute base Upgrader.
    /// </summary>
    public abstract class SelreTo_Upgrader : IGH_UpgradeObject
    {
        //Main Dictionaries for mapping Params
        internal Dictionary<string, List<IGH_Param>> inputDictionary = new Dictionary<string, List<IGH_Param>>();
        /// <summary>
        /// Keys are parameter names on the new component and values are the matching names on the
        /// old one. A new parameter that is absent from the map receives no wires.
        /// </summary>
        internal Dictionary<string,string> inputMapNewToOld;
        internal Dictionary<string, List<IGH_Param>> outputDictionary = new Dictionary<string, List<IGH_Param>>();
        internal Dictionary<string,string> outputMapNewToOld;

        private IGH_Component OldComponent;
        internal IGH_Component NewComponent;
        public abstract DateTime Version { get; }

        public abstract Guid UpgradeFrom { get; }

        public abstract Guid UpgradeTo { get; }

        /// <summary>
        /// Upgrades Component
        /// </summary>
        public virtual IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            OldComponent = target as IGH_Component;

            // ToDictionary throws if two old inputs share a name, since names are the keys. The
            // snapshot is taken before the swap, while the old connections can still be read.
            inputDictionary = OldComponent.Params.Input.ToDictionary(inputParam => inputParam.Name, inputParam => inputParam.Sources.ToList());

            outputDictionary = OldComponent.Params.Output.ToDictionary(outputParam => outputParam.Name, outputParam => outputParam.Recipients.ToList());

            NewComponent = GH_UpgradeUtil.SwapComponents(OldComponent, UpgradeTo, false);

            UpgradeInputs(NewComponent);

            UpgradeOutputs(NewComponent);

            return NewComponent;
        }

        internal void UpgradeInputs(IGH_Component newComponent)
        {
            foreach (IGH_Param inputPar in newComponent.Params.Input)
            {
                if (!inputMapNewToOld.ContainsKey(inputPar.Name))
                {
                    continue;
                }
                if (!inputDictionary.ContainsKey(inputMapNewToOld[inputPar.Name]))
                {
                    continue;
                }
                // An old input with no sources has nothing to migrate, so it is skipped. For
                // example, a map entry Attributes to Geometry moves the wires of the old Geometry
                // input onto the new Attributes input.
                if (inputDictionary[inputMapNewToOld[inputPar.Name]].Count == 0)
                {
                    continue;
                }
                GH_UpgradeUtil.MigrateSources(inputDictionary[inputMapNewToOld[inputPar.Name]], inputPar);
            }
        }
        internal void UpgradeOutputs(IGH_Component newComponent)
        {
            foreach (IGH_Param outputPar in newComponent.Params.Output)
            {
                if (!outputMapNewToOld.ContainsKey(outputPar.Name))
                {
                    continue;
                }
                if (!outputDictionary.ContainsKey(outputMapNewToOld[outputPar.Name]))
                {
                    continue;
                }
                if (outputDictionary[outputMapNewToOld[outputPar.Name]].Count == 0)
                {
                    continue;
                }
                GH_UpgradeUtil.MigrateRecipients(outputDictionary[outputMapNewToOld[outputPar.Name]], outputPar);
            }
        }
    }
}
