/*
 * Provides a swap upgrade between two component ids. The base SelreTo_SwapUpgrader performs the
 * replacement itself, and this class exists only to pair the retired id with its successor.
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
    public class Upgrade_CleanParallel : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("67ae3b21-6c45-4da1-8c7e-5fd594f246ab");

        public override Guid UpgradeTo => new Guid("b1c12861-e70a-4e40-b41b-5dbd89b39f13");
    }

}
