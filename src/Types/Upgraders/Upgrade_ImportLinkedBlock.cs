/*
 * Registers a swap upgrade between two component ids. SelreTo_SwapUpgrader performs the exchange,
 * so any change to how parameters carry over must be made in that base class rather than here.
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
using Rhino.Collections;
using Rhino.Render.Fields;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_ImportLinkedBlock : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("44088360-bfb8-4431-bbab-3fd8275dd871");

        public override Guid UpgradeTo => new Guid("ecfc0d0c-d460-4ced-9e00-14a678375497");
    }
}
