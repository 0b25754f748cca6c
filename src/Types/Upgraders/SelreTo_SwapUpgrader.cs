using System;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Contains default methods for unchanged components upgrading.
    /// </summary>
    public abstract class SelreTo_SwapUpgrader : IGH_UpgradeObject
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. Usually same as ComponentGuid.
        /// </summary>
        public abstract Guid UpgradeFrom { get; }
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. Usually same as ComponentGuid.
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
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The target is expected to be a component. The swap passes true and does no manual
            // migration, so all wiring is left to GH_UpgradeUtil.
            var oldComponent = target as IGH_Component;
            var newComponent = GH_UpgradeUtil.SwapComponents(oldComponent, UpgradeTo, true);
            // Removes " (R6)" along with the space before it, e.g. "Bake (R6)" becomes "Bake".
            if (newComponent.NickName.EndsWith("(R6)"))
            {
                newComponent.NickName = newComponent.NickName.Substring(0, newComponent.NickName.Length - 5);
            }
            return newComponent;
        }
        /// <summary>
        /// Last version update
        /// </summary>
        public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
    }
}
