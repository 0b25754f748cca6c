/*
 * Supplies the ids for a component swap and nothing else. The inherited SelreTo_SwapUpgrader
 * replaces the component identified by UpgradeFrom with the one identified by UpgradeTo.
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
using Rhino.Render.Fields;

namespace SelreTo.Types.Upgraders
{
    public class Upgrade_GetRhinoAttributes : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("cd946524-7e5d-47ae-9206-df4bb3835a30");

        public override Guid UpgradeTo => new Guid("cd005ca9-63d2-4c0e-a667-8aea1aa85c52");

    }

}
