/*
 * Declares a plain swap upgrade. The inherited SelreTo_SwapUpgrader replaces the component with id
 * UpgradeFrom by the component with id UpgradeTo; nothing else is customised.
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
    public class Upgrade_ModRhinoAtt : SelreTo_SwapUpgrader
    {
        public override Guid UpgradeFrom => new Guid("58c53dd4-667c-4f2a-9cd5-b4aeb85afc47");

        public override Guid UpgradeTo => new Guid("c75526b4-8580-45c3-8def-308afd13c92f");
    }
}
