/*
 * Pairs an obsolete component id with its replacement for Grasshopper's upgrade mechanism. The
 * swap is handled entirely by the inherited SelreTo_SwapUpgrader logic, with no extra wiring or
 * parameter renaming.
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
    public class Upgrade_CreateTree : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("2bf4104d-6edc-443e-981f-dcef44e7b53c");

        public override Guid UpgradeTo => new Guid("94d51d65-9a03-47d7-aba6-3847b9067e30");
    }
}
