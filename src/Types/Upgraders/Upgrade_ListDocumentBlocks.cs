/*
 * Swaps an obsolete component for its replacement. SelreTo_SwapUpgrader handles the exchange, and
 * this class only names the UpgradeFrom and UpgradeTo ids.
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
    public class Upgrade_ListDocumentBlocks : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("05b70815-5c3d-49f4-97e9-13928c383c70");

        public override Guid UpgradeTo => new Guid("2169a2c7-8eb2-41b9-9292-76d4a626a167");

    }
}
