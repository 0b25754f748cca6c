/*
 * Provides the two ids for a component swap. SelreTo_SwapUpgrader replaces the old component with
 * the new one, and no renaming or extra wiring is added here.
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
    public class Upgrade_RemoveRhinoAtt : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("f258740f-4aef-4690-9a49-47adf928eb94");

        public override Guid UpgradeTo => new Guid("ff26e04e-feb1-4be9-8366-f8081f6a786b");

    }
}
