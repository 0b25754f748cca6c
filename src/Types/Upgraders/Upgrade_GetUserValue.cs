/*
 * Pairs a retired component id with its successor as a simple swap. All replacement logic is
 * inherited from SelreTo_SwapUpgrader, and this class contributes only the two ids.
 */
using System;

using Grasshopper.Kernel;
using SelreTo.Types.Components;
using Grasshopper;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_GetUserValue : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("214d226d-90dc-4362-aeab-1282b865d20d");

        public override Guid UpgradeTo => new Guid("21d06ea1-0fcd-4728-8f2e-a4ab311d2bd0");

    }
}
