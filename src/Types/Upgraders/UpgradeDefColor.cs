/*
 * Declares a Grasshopper upgrade that swaps one component for another. All replacement work is
 * inherited from SelreTo_SwapUpgrader, and this class supplies only the obsolete id (UpgradeFrom)
 * and the replacement id (UpgradeTo).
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
    public class UpgradeDefColor : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("4d56f12a-53ed-42b8-803b-ff66c85a4d6b");

        public override Guid UpgradeTo => new Guid("8ff730e1-8633-4629-a027-0abc243877bd");
    }
}
