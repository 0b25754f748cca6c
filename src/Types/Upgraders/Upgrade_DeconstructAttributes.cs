/*
 * Upgrades the component identified by UpgradeFrom to the pass-through component identified by
 * UpgradeTo. It maps the old Geometry input to Attributes, moves the old Color output onto Display
 * Colour and keeps the other output names, then hides unconnected parameters on the new component.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace SelreTo.Types.Upgraders
{
    public class Upgrade_DeconstructAttributes : SelreTo_Upgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            inputMapNewToOld = new Dictionary<string, string> { { "Attributes", "Geometry" } };

            outputMapNewToOld = new Dictionary<string, string>
                {
                { "Keys", "Keys" },
                { "Values", "Values" },
                { "Name", "Name" },
                { "Layer", "Layer" },
                { "Display Colour", "Color" }
            };

            // The maps must be assigned before this call because base.Upgrade reads them. The cast
            // that follows requires the swapped-in component to be a SelreToPassThroughComponent.
            base.Upgrade(target, document);
            
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);
            
            return NewComponent;
        }
        public override DateTime Version { get; }

        public override Guid UpgradeFrom
        {
            get { return new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135"); }
        }
        public override Guid UpgradeTo
        {
            get { return new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891"); }
        }
    }
}
