/*
 * Upgrades one component id to another through SelreTo_CustomUpgrader while leaving Upgrade itself
 * unoverridden. No renaming maps are set here, so the inherited upgrade runs as the base defines
 * it.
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
using System.Security.Cryptography;
using Rhino.Render;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_GetSelreToAtt : SelreTo_CustomUpgrader
    {
        public override Guid UpgradeFrom => new Guid("7ef341f1-de2a-43ef-8fda-c7fcf8a40feb");

        public override Guid UpgradeTo => new Guid("c94520af-6b18-4fb5-933f-ff072f46da2f");
    }

}
