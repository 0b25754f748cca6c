using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Component_SelreTo_Ref_Name version 5 to version 6.
    /// </summary>
    public class UpgradeRefName : SelreTo_SwapUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("b261713e-0681-46d9-af9e-42a94b84354f");
        /// <summary>
        /// Get the <see cref="Guid"/> of the component that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHComponent.
        /// </summary>
        public override Guid UpgradeTo => new Guid("60a419bb-fb33-4795-b8c2-76725246fb8f");
    }
}
