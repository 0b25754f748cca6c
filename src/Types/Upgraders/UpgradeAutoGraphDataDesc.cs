using System;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Upgrader from Param_AutoGraph_Attributes version 5 to version 6.
    /// </summary>
    public class UpgradeAutoGraphDataDesc : SelreTo_ParamUpgrader
    {
        /// <summary>
        /// Get the <see cref="Guid"/> of the Param that is being upgraded from. 
        /// Should be same as ComponentGuid of extended GHParam.
        /// </summary>
        public override Guid UpgradeFrom => new Guid("1f236b21-abc9-4888-b622-98afdf08d15f");
        /// <summary>
        /// Get the <see cref="Guid"/> of the Param that is being upgraded to. 
        /// Should be same as ComponentGuid of extended GHParam.
        /// </summary>
        public override Guid UpgradeTo => new Guid("5BD835D3-A4C1-4922-839B-3A9EBEB78B67");
    }
}
