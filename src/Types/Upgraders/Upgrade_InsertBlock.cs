/*
 * Upgrades a component through SelreTo_CustomUpgrader and renames two inputs. "BlockName" is
 * paired with "Block Name" and "Source Plane" with "Plane"; outputs keep their names.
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
    public class Upgrade_InsertBlock : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The keys are the new input names and the values the old ones. Both renames must be
            // in place before base.Upgrade, since that call builds NewComponent.
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Block Name", "BlockName" },
                { "Plane", "Source Plane" },
            };

            // create new version
            base.Upgrade(target, document);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("6a9b71fd-0d46-407b-8da4-1e8e5a9946a6");

        public override Guid UpgradeTo => new Guid("a3864a75-9cfd-4403-a3b8-c81076e60d1e");
    }

}
