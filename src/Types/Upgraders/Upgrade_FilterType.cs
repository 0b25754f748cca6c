/*
 * Carries an old component over to its replacement through SelreTo_CustomUpgrader. The only change
 * beyond the id swap is that the old "Geometry" output is matched to the new "Included Geometry".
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
    public class Upgrade_FilterType : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The key is the new output name and the value the old one. It is filled ahead of
            // base.Upgrade, which produces NewComponent.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Included Geometry", "Geometry" },
            };

            // create new version
            base.Upgrade(target, document);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("397636b3-96e5-4640-8962-178e92533c4c");

        public override Guid UpgradeTo => new Guid("8f3db753-d59c-4b9d-89e1-cef927ad5f0f");
    }

}
