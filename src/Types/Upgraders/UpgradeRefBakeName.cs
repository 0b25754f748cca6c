using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Component_SelreTo_Ref_BakeName version 5 to version 6.
    /// </summary>
    public class UpgradeRefBakeName : SelreTo_SwapUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("3c9236f6-181d-4550-a225-2b33140d0d5c");
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeTo => new Guid("da7236cb-834f-4078-9d8f-6d98450b0e28");
    }
}
