using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Component_SelreTo_Ref_Layer version 5 to version 6.
    /// </summary>
    public class UpgradeRefLayer : SelreTo_SwapUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("fbef6069-523d-427d-94b3-91495fd64c23");
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeTo => new Guid("ba27bdb1-e99e-4d4d-9228-24aa0c27d613");
    }
}
