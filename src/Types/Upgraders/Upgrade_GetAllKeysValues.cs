/*
 * Declares a direct swap from one component id to another. SelreTo_SwapUpgrader does the
 * replacement, and this class contributes only the UpgradeFrom and UpgradeTo ids.
 */
using System;
using System.Windows.Forms;

using Grasshopper.Kernel;
using SelreTo.Types.Components;
using Grasshopper;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_GetAllKeysValues : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("f77049e8-9b33-40eb-925c-b85c10a7b7fc");

        public override Guid UpgradeTo => new Guid("b3a1317d-4e0c-43a1-b3a5-200f8b81d8ea");

    }
}
