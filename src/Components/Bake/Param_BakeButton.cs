/*
 * Bake All button that, when triggered, drives every Bake and Bake To File component in the
 * Grasshopper document. Each solution expiry rescans the document for those components. When the
 * button is pressed or collected data is pending, it marks each one as button-active and expires
 * it. Only one instance may exist per document: adding or re-identifying a second copy removes
 * that copy again.
 */
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelreTo.Properties;

namespace SelreTo.Components.Bake
{
    public class Param_BakeButton : ComponentWithButtonOnly, IGH_InstanceGuidDependent
    {
        /// <summary>
        /// Refilled by FindAssociatedComponents before each use, so components added or deleted
        /// since the last expiry are picked up.
        /// </summary>
        List<SelreToComponent> allBakeComps = new List<SelreToComponent>();
        public Param_BakeButton()
            : base("Bake All selreTo", "Bake All",
                the_description: "Bake all selreTo objects with this button",
                the_category: "selreTo",
                the_subcategory: "06 Bake")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ef_Bake_All_selreTo;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("379832A6-07FD-4E87-A9A8-D2C3402C4E48"); }
        }

        /// <summary>
        /// Both branches trigger the same way; the second also clears IsDataCollected so that
        /// pending state fires only once.
        /// </summary>
        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            FindAssociatedComponents();

            try
            {
                if (ButtonPressed)
                {
                    foreach (SelreToComponent comp in allBakeComps)
                    { comp.IsButtonActive = true; comp.ExpireSolution(true); }
                }
                else if (!ButtonPressed && IsDataCollected)
                {
                    foreach (SelreToComponent comp in allBakeComps)
                    { comp.IsButtonActive = true; comp.ExpireSolution(true); }

                    IsDataCollected = false;
                }
            }
            catch (Exception)
            {
                // The pressed state is reset before rethrowing, so the button does not stay down
                // after a failure.
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }

        public override void AddedToDocument(GH_Document document)
        {
            foreach (var obj in this.OnPingDocument().Objects)
            {
                // Another object of this component type with a different instance ID means a
                // duplicate; the newly added one removes itself and the existing one stays.
                if (obj.ComponentGuid == this.ComponentGuid && obj.InstanceGuid != this.InstanceGuid)
                {
                    MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                    this.OnPingDocument().RemoveObject(this,false);
                    return;

                }
            }
            FindAssociatedComponents();
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Runs when instance IDs are remapped, such as on paste, and applies the same
        /// single-instance rule against the active canvas document.
        /// </summary>
        public void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map)
        {
            foreach (var obj in Instances.ActiveCanvas.Document.Objects)
            {
                if (obj.ComponentGuid == this.ComponentGuid && obj.InstanceGuid != this.InstanceGuid)
                {
                    MessageBox.Show("Only one bake all component is allowed on the canvas. Removing the excessive component.");
                    this.OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
        }

        public override void FindAssociatedComponents()
        {
            allBakeComps = new List<SelreToComponent>();

            var doc = OnPingDocument();
            // Without a document the list stays empty, so a press triggers nothing.
            if (doc is null) return;

            allBakeComps.AddRange(doc.Objects.OfType<Component_Bake>());
            allBakeComps.AddRange(doc.Objects.OfType<Component_BakeToFile>());

        }

    }
}
