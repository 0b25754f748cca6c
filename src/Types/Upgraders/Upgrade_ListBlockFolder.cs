/*
 * Upgrades a component by renaming one input and one output, then filling in an input that has no
 * old counterpart. The map links old "Path of Folder" to "Folder" and old "Name" to "Files". After
 * base.Upgrade builds NewComponent, its second input is given a default of "*.3dm".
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
    public class Upgrade_ListBlockFolder : SelreTo_CustomUpgrader
    {

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Folder", "Path of Folder" },
            };

            // The key is the new output name and the value the old one. Like the input map, it is
            // assigned before base.Upgrade.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Files", "Name" },
            };

            // create a new version
            base.Upgrade(target, document);

            // add file type param
            ((Grasshopper.Kernel.Parameters.Param_String)NewComponent.Params.Input[1]).SetPersistentData("*.3dm");

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("3618d5bc-4715-4dac-9c21-1a80b99ed460");

        public override Guid UpgradeTo => new Guid("c2716c5f-5797-4673-9435-1688efbbae61");
    }
}
