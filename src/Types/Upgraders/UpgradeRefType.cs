using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Component_SelreTo_Ref_Type version 5 to version 6.
    /// </summary>
    public class UpgradeRefType : SelreTo_SwapUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("633cd6b6-54da-485e-8540-c687306f76fa");
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeTo => new Guid("40f44a9d-40aa-4196-96a7-c927d53a73b6");
    }
}
