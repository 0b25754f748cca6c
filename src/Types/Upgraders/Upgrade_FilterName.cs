/*
 * Replaces an old component through SelreTo_CustomUpgrader and renames one output on the way.
 * "Geometry" on the old side corresponds to "Included Geometry" on the new side, and the inputs
 * are left unmapped.
 */
using System;
using System.Collections.Generic;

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
    public class Upgrade_FilterName : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The map must be in place before base.Upgrade runs, because that call creates
            // NewComponent; assigning it afterwards would have no upgrade left to use it.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Included Geometry", "Geometry" },
            };

            // create new version
            base.Upgrade(target, document);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("54069b87-be43-41bb-8e56-57fd92be9fc0");

        public override Guid UpgradeTo => new Guid("1706a906-cf60-4290-a458-4bd7d7de5ab6");
    }

}
