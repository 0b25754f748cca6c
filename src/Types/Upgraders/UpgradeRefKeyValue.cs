/*
 * Registers a plain component swap. SelreTo_SwapUpgrader carries out the replacement, while the
 * two overridden properties give the id of the component being retired and the id of the one that
 * takes its place.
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
    public class UpgradeRefKeyValue : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("c88c209d-a303-4e5d-b897-1b7b870b61f0");

        public override Guid UpgradeTo => new Guid("febb015c-bcf2-41c9-bbf9-bc5b8c8cfa63");
    }
}
