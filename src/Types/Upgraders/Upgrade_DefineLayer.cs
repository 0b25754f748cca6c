/*
 * Upgrades two versions of an older component to one newer one. Before the base upgrade builds
 * NewComponent, five old input names are matched to renamed inputs. Any inputs left without a
 * connection are then hidden through SelreToPassThroughComponent. The V5 class reuses all of this
 * and differs only in its source id.
 */
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace SelreTo.Types.Upgraders
{
    public class Upgrade_DefineLayerV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The keys are the new input names and the values the old ones. Five renames run in
            // this one pass, each needing an exact match on the old name.
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Full Path", "Name" },
                { "Display Colour", "Color" },
                { "Print Width", "Line Thickness" },
                { "Print Colour", "Plot Color" },
                { "Material Name", "Material" },
            };

            // The cast after this call throws InvalidCastException if the new component is not a
            // SelreToPassThroughComponent.
            base.Upgrade(target, document);
            // hide unused
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, new EventArgs());

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("a0188226-c749-43ff-8622-dc57dc76b339");

        public override Guid UpgradeTo => new Guid("5d34755c-b027-4171-864c-7e244ce3ec28");
    }

    /// <summary>
    /// Both old versions therefore share the same maps and the same target id.
    /// </summary>
    public class Upgrade_DefineLayerV5 : Upgrade_DefineLayerV4
    {
        public override Guid UpgradeFrom => new Guid("B243E218-53D0-406B-A787-CBEB312C5ACA");
    }

}
