/*
 * Upgrades a component, renames one output, and carries a mode that was shown as the old
 * component's message over to a boolean toggle. The message is read from the target before
 * base.Upgrade, and the toggle is set on NewComponent afterwards.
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
    public class Upgrade_RefBlockName : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The key is the new output name and the value the old one. It is set before
            // base.Upgrade so that call can use it.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Block Instances", "Block" },
            };

            // get und set message
            bool allWithName = ((GH_Component)target).Message == "All";

            // create a new version
            base.Upgrade(target, document);

            ((SelreToComponent)NewComponent).SetBooleanToggle(1, allWithName);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("cacfd440-9a00-4571-b2cd-476d635fb0f4");

        public override Guid UpgradeTo => new Guid("773f97ed-f9e3-4c9c-aca9-fc5062dfc61f");
    }

}
