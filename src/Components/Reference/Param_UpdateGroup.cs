/*
 * Button-only components that make other SelreTo components recompute as if their own button had
 * been pressed. Each button first rebuilds its target list, then sets IsButtonActive on every
 * target and calls ExpireSolution(true). It does this while pressed, and once more when released
 * after data was collected, clearing IsDataCollected afterwards. The group button targets SelreTo
 * components in any group containing it, including nested groups. The update-all button targets
 * every reference component in the document and removes itself if another copy with the same
 * ComponentGuid is present.
 */
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Components.Reference
{
   public class Param_UpdateGroupButton : ComponentWithButtonOnly
   {
      /// <summary>
      /// Rebuilt by FindAssociatedComponents on every solution expiry, so it reflects the current
      /// group membership.
      /// </summary>
      List<SelreToComponent> groupComponents = new List<SelreToComponent>();
      public Param_UpdateGroupButton()
        : base("Update Group", "Update Group", "Activate all SelreTo components that share this button's group",
              "selreTo", "01 Reference")
      { }

      protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Update_Group;

      public override GH_Exposure Exposure => GH_Exposure.tertiary;

      public override Guid ComponentGuid => new Guid("7F88E70F-E456-40EE-A795-78FBACEB82CE");

      public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
      {
         // Targets are refreshed before acting, so components added to or removed from the group
         // since the last run are respected.
         FindAssociatedComponents();
         try
         {
            if (ButtonPressed)
            {
               foreach (SelreToComponent component in groupComponents)
               {
                  // The flag is set before expiring, so the target already sees itself as
                  // button-activated when its new solution runs.
                  component.IsButtonActive = true;
                  component.ExpireSolution(true);
               }
            }
            else if (!ButtonPressed && IsDataCollected)
            {
               foreach (var component in groupComponents)
               {
                  component.IsButtonActive = true;
                  component.ExpireSolution(true);
               }
               // Clearing the flag makes the release pass run only once, rather than on every
               // later expiry.
               IsDataCollected = false;
            }
         }
         catch (Exception)
         {
            // Resets the pressed state so the button does not stay stuck after a failure; the
            // original exception is replaced by a generic one.
            ButtonPressed = false;
            throw new Exception("Somehow this button cannot complete the task");
         }
      }
         
      public override void FindAssociatedComponents()
      {
         groupComponents = new List<SelreToComponent>();
         var doc = OnPingDocument();
         var groups = doc.Objects.OfType<GH_Group>().ToList();

            // Takes groups whose ObjectIDs contain this button, then their objects recursively;
            // the Contains check stops a component that sits in several groups from being expired
            // twice.
            foreach (var item in groups.Where(gh_Group => gh_Group.ObjectIDs.Contains(InstanceGuid)).SelectMany(gh_Group => gh_Group.ObjectsRecursive()))
            {
                if (item is SelreToComponent comp && !groupComponents.Contains(comp))
                {
                    groupComponents.Add(comp);
                }
            }
        }
    }

   public class Param_UpdateAllReference : ComponentWithButtonOnly, IGH_InstanceGuidDependent
   {
      List<SelreToReferenceComponent> referenceComponents = new List<SelreToReferenceComponent>();
      public Param_UpdateAllReference()
        : base("Update All Reference Components", "Update Refs - All", "Update all selreTo Reference components with this button",
              "selreTo", "01 Reference")
      { }

      protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Update_All_Reference_Components;

      public override GH_Exposure Exposure => GH_Exposure.tertiary;

      public override Guid ComponentGuid => new Guid("63EAF9FD-7214-475A-8187-20A458A69138");
      public override void OnSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
      {
         FindAssociatedComponents();
         try
         {
            // The pressed state is read from the ParamButton attributes here, while the release
            // branch still uses ButtonPressed.
            if (m_attributes is SelreTo.Types.Components.ParamButton btn && btn.isPressed)
            {
               foreach (var component in referenceComponents)
               {
                  component.IsButtonActive = true;
                  component.ExpireSolution(true);
               }
            }
            else if (!ButtonPressed && IsDataCollected)
            {
               foreach (var component in referenceComponents)
               {
                  component.IsButtonActive = true;
                  component.ExpireSolution(true);
               }
               IsDataCollected = false;
            }
         }
         catch (Exception)
         {
            ButtonPressed = false;
            throw new Exception("Somehow this button cannot complete the task");
         }
      }

        public override void AddedToDocument(GH_Document document)
        {
            foreach (var comp in OnPingDocument().Objects)
            {
                // Same ComponentGuid with a different InstanceGuid means a second copy of this
                // component is already on the canvas.
                if (comp.ComponentGuid == this.ComponentGuid && comp.InstanceGuid != this.InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one Update All component is allowed on the canvas. Removing the excessive component.");
                    // The newcomer removes itself and returns before base.AddedToDocument runs.
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
            FindAssociatedComponents();
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Grasshopper calls this through IGH_InstanceGuidDependent when instance GUIDs are
        /// reassigned. It repeats the duplicate check, scanning the active canvas's document.
        /// </summary>
        public void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map)
        {
            foreach (var comp in Instances.ActiveCanvas.Document.Objects)
            {
                if (comp.ComponentGuid == this.ComponentGuid && comp.InstanceGuid != this.InstanceGuid)
                {
                    System.Windows.Forms.MessageBox.Show("Only one Update All component is allowed on the canvas. Removing the excessive component.");
                    OnPingDocument().RemoveObject(this, false);
                    return;
                }
            }
        }

        public override void FindAssociatedComponents()
      {
         referenceComponents = new List<SelreToReferenceComponent>();
         var doc = OnPingDocument();

         // Unlike the group button, this takes every SelreToReferenceComponent in the document,
         // with no group filter.
         referenceComponents = doc.Objects.OfType<SelreToReferenceComponent>().ToList();
      }
   }
}
