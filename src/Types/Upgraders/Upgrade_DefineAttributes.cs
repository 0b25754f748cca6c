/*
 * Upgrades the component identified by UpgradeFrom to the same pass-through target used by the
 * Deconstruct and Modify upgraders. It moves User Keys and User Values onto Keys and Values and
 * Color onto Object Colour, keeps Name, Layer and the Attributes output, and then hides
 * unconnected parameters.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace SelreTo.Types.Upgraders
{
    public class Upgrade_DefineAttributes : SelreTo_Upgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            inputMapNewToOld = new Dictionary<string, string> {
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Name", "Name" },
                { "Layer", "Layer" },
                { "Object Colour", "Color" }
            };

            outputMapNewToOld = new Dictionary<string, string> {
                { "Attributes", "Attributes" }
            };

            // The return value is ignored. This override returns the NewComponent field that
            // base.Upgrade has set.
            base.Upgrade(target, document);
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }
        public override DateTime Version { get;  }

        public override Guid UpgradeFrom
        {
            get { return new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6"); }
        }
        public override Guid UpgradeTo
        {
            get { return new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891"); }
        }
    }
}
