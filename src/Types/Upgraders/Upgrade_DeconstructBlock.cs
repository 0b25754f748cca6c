/*
 * Upgrades a component and then grows the graph around the result. First the base upgrade builds
 * NewComponent, tying the new "Transform" output to the old "Plane" name and carrying the old
 * "Recursive" message over as toggle 0. Two more components are then emitted by id and placed to
 * the right. The recipients of NewComponent's second output move to the first emitted component,
 * which is fed from that output and from the second emitted component. Both helpers are inserted
 * into the document, but only NewComponent is returned.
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
    public class Upgrade_DeconstructBlock : SelreTo_CustomUpgrader
    {
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Throws InvalidCastException unless the target is a GH_Component. The pivot, object
            // count and message are all read before base.Upgrade runs.
            var oldComp = (GH_Component)target;

            var pivot = oldComp.Attributes.Pivot;
            // Recorded now so the two helper components can be inserted at the indices the
            // document had before the upgrade.
            int objectCount = document.ObjectCount;

            // get und set message
            bool recursive = oldComp.Message == "Recursive";

            outputMapNewToOld = new Dictionary<string, string>
            {
                { "Transform", "Plane" },
            };

            // create a new version
            base.Upgrade(target, document);
            
            ((SelreToComponent)NewComponent).SetBooleanToggle(0, recursive);

            // EmitObject returns null for an unregistered id, and the cast and CreateAttributes
            // would then fail.
            var replacementComp = (GH_Component)Grasshopper.Instances.ComponentServer.EmitObject(new Guid("610e689b-5adc-47b3-af8f-e3a32b7ea341"));
            replacementComp.CreateAttributes();
            // Pivot is a PointF struct, so these shifts change only the local copy. With an old
            // pivot at X=500, the replacement lands at 700 and the source at 600, between the two.
            pivot.X += 200;
            replacementComp.Attributes.Pivot = pivot;
            replacementComp.Attributes.ExpireLayout();

            var sourceComp = (GH_Component)Grasshopper.Instances.ComponentServer.EmitObject(new Guid("17b7152b-d30d-4d50-b9ef-c9fe25576fc2"));
            sourceComp.CreateAttributes();
            pivot.X -= 100;
            sourceComp.Attributes.Pivot = pivot;
            sourceComp.Attributes.ExpireLayout();

            // link it up
            GH_UpgradeUtil.MigrateRecipients(NewComponent.Params.Output[1], replacementComp.Params.Output[0]);
            // The migration must happen first. Once this wire exists, this input becomes a
            // recipient of output 1 and would be moved onto the replacement's own output.
            replacementComp.Params.Input[1].AddSource(NewComponent.Params.Output[1]);
            replacementComp.Params.Input[0].AddSource(sourceComp.Params.Output[0]);


            // Both caches are discarded before inserting so the document rebuilds them including
            // the new objects.
            document.DestroyAttributeCache();
            document.DestroyObjectTable();
            // The indices come from the pre-upgrade count; for a ten-object document the helpers
            // go to 10 and 11.
            document.AddObject(replacementComp, true, objectCount);
            document.AddObject(sourceComp, true, objectCount+1);

            return NewComponent;
        }

        public override Guid UpgradeFrom => new Guid("4ce65b8a-ef44-4b3d-96cc-c3d9aaf73b29");

        public override Guid UpgradeTo => new Guid("4dc635bf-da73-4849-a009-b784d1bbd4b5");
    }

}
