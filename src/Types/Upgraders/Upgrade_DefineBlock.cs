/*
 * Upgrades a component by swapping it through SelreTo_CustomUpgrader. The old "Block" output is
 * linked to the new output named "Block Definition", and no input names are remapped.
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
    public class Upgrade_DefineBlock : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // the str rename
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Block Definition", "Block" },
            };

            // create a new version
            base.Upgrade(target, document);
            // NewComponent is the object that base.Upgrade filled in, returned unchanged.
            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("52048c46-5fd4-4e5c-aec5-22e09c3ad658");

        public override Guid UpgradeTo => new Guid("5f01981b-73f6-4485-91b6-59aed4f64d05");
    }

}
