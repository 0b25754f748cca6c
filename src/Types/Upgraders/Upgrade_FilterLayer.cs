/*
 * Upgrades a component through SelreTo_CustomUpgrader and renames a single output. The old
 * "Geometry" output is paired with the new "Included Geometry"; inputs keep their names, and
 * nothing is done after base.Upgrade.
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
    public class Upgrade_FilterLayer : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The key is the new output name and the value the old one. It is set before
            // base.Upgrade, since that call builds NewComponent.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Included Geometry", "Geometry" },
            };

            // create new version
            base.Upgrade(target, document);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("6fd4cd6b-fbc6-49b4-9748-9acdda5ebabb");

        public override Guid UpgradeTo => new Guid("626ab3b4-358e-4223-a425-449222e78d98");
    }
}
