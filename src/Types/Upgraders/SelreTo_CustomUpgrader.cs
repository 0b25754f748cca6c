using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Contains common methods required for upgrading <see cref="IGH_Component"/> objects, primarily methods adapted from 
    /// <see cref="GH_UpgradeUtil"/> that allow for finer control over mapping of inputs and outputs.
    /// </summary>
    public abstract class SelreTo_CustomUpgrader : IGH_UpgradeObject
    {
        /// <summary>
        /// Used to map the new (current) name of an input to historic inputs on older instances.
        /// Only needed if using <see cref="UpgradeInputs"/> in the inheritor.
        /// </summary>
        internal Dictionary<string, string> inputMapNewToOld;
        /// <summary>
        /// Used to map the new (current) name of an output changed between v5 and v6 on older instances.
        /// Only needed if using <see cref="UpgradeOutputs"/> in the inheritor.
        /// </summary>
        internal Dictionary<string, string> outputMapNewToOld;
        /// <summary>
        /// Set on each call to Upgrade. It is kept only for the length of that call.
        /// </summary>
        private IGH_Component OldComponent;
        internal IGH_Component NewComponent;

        /// <summary>
        /// Stores the <see cref="Guid"/> of the component that is being upgraded from. Same as the former component.
        /// </summary>
        public abstract Guid UpgradeFrom { get; }
        /// <summary>
        /// Stores the <see cref="Guid"/> of the component that is being upgraded to. Same as the current component.
        /// </summary>
        public abstract Guid UpgradeTo { get; }
        /// <summary>
        /// The Upgrade method is invoked on every canvas for every object that requires an upgrade. 
        /// If you have components on a canvas that share input connections and these common input connections
        /// have different sources, then calling document.ClearUndoRecords() may be appropriate. 
        /// Please note that clearing the undo queue will make the Grasshopper definition stateless - 
        /// the user will not be able to undo anything past the upgrade operation after clearing the undo queue. 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public virtual IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Maps are created on demand, so inheritors that rename nothing can leave them unset.
            // With an empty map, every new parameter looks up its own name.
            if (inputMapNewToOld == null) inputMapNewToOld = new Dictionary<string, string>();
            if (outputMapNewToOld == null) outputMapNewToOld = new Dictionary<string, string>();
            // The target is expected to be a component. Every step below reads its parameters.
            OldComponent = target as IGH_Component;

            // Connections are snapshotted before the swap, because after it the old component no
            // longer holds them. ToDictionary throws if two inputs share a name.
            inputDictionary = OldComponent.Params.Input.ToDictionary(
                inputParam => inputParam.Name,
                inputParam => inputParam.Sources.ToList());
            outputDictionary = OldComponent.Params.Output.ToDictionary(
                outputParam => outputParam.Name,
                outputParam => outputParam.Recipients.ToList());

            NewComponent = GH_UpgradeUtil.SwapComponents(OldComponent, UpgradeTo, false);
            // Strips " (R6)" including its leading space, e.g. "Bake (R6)" (9 characters) becomes
            // "Bake" (first 4).
            if (NewComponent.NickName.EndsWith("(R6)"))
            {
                NewComponent.NickName = NewComponent.NickName.Substring(0,
                    NewComponent.NickName.Length - 5);
            }

            // Inputs are migrated before outputs. Both read the snapshots taken above.
            UpgradeInputs(NewComponent);
            UpgradeOutputs(NewComponent);

            return NewComponent;
        }
        /// <summary>
        /// Version of upgrade-action
        /// </summary>
        public virtual DateTime Version => new DateTime(2023, 3, 7);

        internal void UpgradeInputs(IGH_Component newComponent)
        {
            foreach (var input in newComponent.Params.Input)
            {
                // A mapped name takes the sources of the old input. For example, with "Geo" mapped
                // to "Geometry", the new "Geo" gets the old "Geometry" wires. An unmapped name
                // looks up itself.
                var name = inputMapNewToOld.ContainsKey(input.Name)
                    ? inputMapNewToOld[input.Name]
                    : input.Name;

                // A new input with no old counterpart is left unconnected.
                if (!inputDictionary.ContainsKey(name))
                {
                    continue;
                }

                // Old inputs with no sources are skipped, so no empty migration call is made.
                if (inputDictionary[name].Count == 0)
                {
                    continue;
                }
                GH_UpgradeUtil.MigrateSources(inputDictionary[name], input);
            }
        }

        internal void UpgradeOutputs(IGH_Component newComponent)
        {
            foreach (var output in newComponent.Params.Output)
            {
                // Same name resolution as for inputs, using recipients instead of sources.
                var name = outputMapNewToOld.ContainsKey(output.Name)
                    ? outputMapNewToOld[output.Name]
                    : output.Name;

                if (!outputDictionary.ContainsKey(name))
                {
                    continue;
                }
#pragma warning disable CA1508 // Avoid dead conditional code
                if (outputDictionary[name].Count == 0)
                {
                    continue;
                }
#pragma warning restore CA1508 // Avoid dead conditional code

                GH_UpgradeUtil.MigrateRecipients(outputDictionary[name], output);
            }
        }

        /// <summary>
        /// A public Dictionary that can be used to store 
        /// relationships between input names and references to the sources that it used to have
        /// if the user wants to override the default behavior of migrating sources 
        /// with the exact same name on the new version of the component on the canvas. 
        /// This public member is populated when you call UpgradeInputs
        /// <see cref="UpgradeInputs"/>
        /// </summary>
        public Dictionary<string, List<IGH_Param>> inputDictionary = new Dictionary<string, List<IGH_Param>>();
        /// <summary>
        /// A public Dictionary that can be used to store 
        /// relationships between output names and references to recipients that it used to have
        /// if the user wants to override the default behavior of migrating recipients 
        /// with the exact same name on the new version of the component on the canvas. 
        /// This public member is populated when you call UpgradeOutputs
        /// <see cref="UpgradeOutputs"/>
        /// </summary>
        internal Dictionary<string, List<IGH_Param>> outputDictionary = new Dictionary<string, List<IGH_Param>>();
    }
}
