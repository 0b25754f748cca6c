/*
 * Bake Group button: triggers only the Bake and Bake To File components that share a canvas group
 * with it. Like the Bake All button, it rebuilds its target list on every solution expiry. It then
 * marks each target as button-active and expires it when pressed or when collected data is
 * pending.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelreTo.Properties;

namespace SelreTo.Components.Bake
{
    public class Param_BakeGroupButton : ComponentWithButtonOnly
    {
        List<SelreToComponent> allBakeComps = new List<SelreToComponent>();
        public Param_BakeGroupButton()
            : base("Bake Group", "Bake Group",
                the_description: "Activate all Bake components that share this button's group",
                the_category: "selreTo",
                the_subcategory: "06 Bake")
        {
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ef_Bake_Group;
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
            get { return new Guid("9FC3573F-C9C0-40AD-ADD5-63F813E8492F"); }
        }

        public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            FindAssociatedComponents();
            try
            {
                // Same triggering logic as the Bake All button; only the target set differs.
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
                // Resets the pressed state before rethrowing, so a failed trigger does not leave
                // the button down.
                ButtonPressed = false;
                throw new Exception("Somehow this button cannot complete the task");
            }
        }

        public override void FindAssociatedComponents()
        {
            allBakeComps = new List<SelreToComponent>();

            GH_Document doc = OnPingDocument();
            var groups = doc.Objects.OfType<GH_Group>().ToList();

            // Takes each group that directly contains this button and walks its objects, including
            // those of nested groups; a button that is in no group finds no targets.
            foreach (IGH_DocumentObject obj in groups.Where(gh_Group => gh_Group.ObjectIDs.Contains(this.InstanceGuid)).SelectMany(gh_Group => gh_Group.ObjectsRecursive()))
            {
                // The Contains checks stop a component that sits in several matching groups from
                // being triggered twice.
                if (obj is Component_Bake bake && !allBakeComps.Contains(bake)) { allBakeComps.Add(bake); }
                else if (obj is Component_BakeToFile bTF && !allBakeComps.Contains(bTF)) { allBakeComps.Add(bTF); }
            }

        }

    }
}
