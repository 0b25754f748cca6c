/*
 * Upgrades one component id to another through SelreTo_CustomUpgrader without overriding Upgrade.
 * No input or output renaming maps are assigned here, so the inherited upgrade runs exactly as the
 * base defines it.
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
    public class Upgrade_Bake : SelreTo_CustomUpgrader
    {
        public override Guid UpgradeFrom => new Guid("772378d0-45f9-40a5-875a-8dff08bfe315");

        public override Guid UpgradeTo => new Guid("952406ae-3c7c-4bec-9f73-13b48f514fcf");
    }
}
