/*
 * Upgrades a component through SelreTo_CustomUpgrader and renames one output. The old output "Geo"
 * is linked to the new "Geometry"; inputs are not remapped, and the result of base.Upgrade is
 * returned as it is.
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
using System.Security.Cryptography;
using Rhino.Render;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_FilterUserAtt : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The key is the new output name and the value the old name. It is set before
            // base.Upgrade because that call creates NewComponent.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Geometry", "Geo" },
            };

            // create new version
            base.Upgrade(target, document);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("32bcc754-de29-46b9-bf31-ed3bd4a5acf0");

        public override Guid UpgradeTo => new Guid("DD9CC658-951A-44FE-AD6A-E34135C6FC3D");
    }

}
