/*
 * Upgrades several older attribute components to one shared replacement, each differing only in
 * how old parameter names line up with new ones. Every class fills inputMapNewToOld and/or
 * outputMapNewToOld, calls base.Upgrade to build NewComponent, then asks that component to hide
 * the parameters that ended up unconnected. The V5 subclasses inherit everything except
 * UpgradeFrom. As a result, all six classes declared here, including the inherited ones, target
 * the same UpgradeTo id.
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
using System.Drawing;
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
    public class Upgrade_DefineAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Each key is a parameter name on the new component and each value the old name. The
            // map is filled before base.Upgrade because that call is what produces NewComponent.
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Object Colour", "Color" },
            };

            // The calls after this one assume NewComponent is a SelreToPassThroughComponent;
            // otherwise the cast throws InvalidCastException.
            base.Upgrade(target, document);
            // hide unused
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, new EventArgs());

            // The new component is returned and not the target, so the caller receives the
            // replacement object.
            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("e4292421-5ac9-4652-b400-7a42e5c0ef06");

        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    /// <summary>
    /// Reuses the V4 maps and target id unchanged, so a V5 definition upgrades exactly like a V4
    /// one.
    /// </summary>
    public class Upgrade_DefineAttributesV5 : Upgrade_DefineAttributesV4
    {
        public override Guid UpgradeFrom => new Guid("20A21525-F49D-4457-B791-86F7CDB13EE6");
    }

    /// <summary>
    /// Has the same target as the define upgrades, but its maps cover both an input and two
    /// outputs.
    /// </summary>
    public class Upgrade_DeconstructAttributesV5 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Attributes", "Geometry" },
            };
            // Output renames are kept apart from input renames; the same old name "Color" maps to
            // "Display Colour" here but to "Object Colour" in the define upgrade.
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Display Colour", "Color" },
                { "Material Name", "Material" },
            };

            base.Upgrade(target, document);
            // hide unused
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, new EventArgs());

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("6A5E213C-37BB-4DC2-83BD-9CCC72D9B135");

        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    /// <summary>
    /// Differs from the V5 deconstruct upgrade only in the old input name matched to "Attributes".
    /// </summary>
    public class Upgrade_DeconstructAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Attributes", "Referenced Geometry or Attributes" },
            };
            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Display Colour", "Color" },
                { "Material Name", "Material" },
            };

            base.Upgrade(target, document);
            // hide unused
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, new EventArgs());

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("c0075dfd-f49e-4b7e-a928-e8ddadea8aae");

        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    public class Upgrade_ModifyAttributesV4 : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Combines the attribute input rename with the three define-style renames, giving four
            // entries.
            inputMapNewToOld = new Dictionary<string, string>
            {
                { "Attributes", "Referenced Geometry or selreTo Attributes" },
                { "Keys", "User Keys" },
                { "Values", "User Values" },
                { "Object Colour", "Color" },
            };

            base.Upgrade(target, document);
            // hide unused
            ((SelreToPassThroughComponent)NewComponent).HideUnconnected(NewComponent, new EventArgs());

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("{2ebff663-2ae2-4593-8b5d-20e8414a0158}");

        public override Guid UpgradeTo => new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891");
    }

    /// <summary>
    /// Inherits the V4 maps and hiding step, and overrides only the source id.
    /// </summary>
    public class Upgrade_ModifyAttributesV5 : Upgrade_ModifyAttributesV4
    {
        public override Guid UpgradeFrom => new Guid("C62673E4-31C6-4DB0-9BF1-A183D7BFF935");
    }

}
