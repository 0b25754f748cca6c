/*
 * Upgrades the component identified by UpgradeFrom to the shared pass-through target. It maps the
 * old Referenced Geometry or selreTo Attributes input to Attributes, User Keys and User Values to
 * Keys and Values, and Color to Object Color. Name, Layer and the Attributes output keep their
 * names.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace SelreTo.Types.Upgraders
{
    public class Upgrade_ModifyAttributes : SelreTo_Upgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Each key must match a parameter name on the new component exactly, spelling
            // included, or UpgradeInputs skips that input and it receives no wires.
            inputMapNewToOld = new Dictionary<string, string> {
                { "Attributes", "Referenced Geometry or selreTo Attributes" },
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Name", "Name" },
                { "Layer", "Layer" },
                { "Object Color", "Color" }
            };

            outputMapNewToOld = new Dictionary<string, string> {
                { "Attributes", "Attributes" }
            };

            base.Upgrade(target, document);
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, EventArgs.Empty);

            return NewComponent;
        }
        public override DateTime Version { get; }

        public override Guid UpgradeFrom
        {
            get { return new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935"); }
        }
        public override Guid UpgradeTo
        {
            get { return new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891"); }
        }
    }
}
