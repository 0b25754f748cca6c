using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Component_SelreTo_Add_Leader version 5 to version 6.
    /// </summary>
    public class Upgrade_AddLeader : SelreTo_SwapUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("97e44e9e-d181-4285-8922-8fd4ba6aff90");
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeTo => new Guid("0B82CD66-C725-415B-A5E4-66B63C952518");
    }
}
