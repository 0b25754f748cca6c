/*
 * Maps one component id onto a newer one as a straight swap. Every step of the exchange comes from
 * SelreTo_SwapUpgrader, and only the UpgradeFrom and UpgradeTo ids are given here.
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
    public class Upgrade_BakeLayer : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("33dbf6e4-e981-4330-98b3-a70942ec6245");

        public override Guid UpgradeTo => new Guid("3b638f29-566a-45fa-802e-a92d0d64a8df");
    }
}
