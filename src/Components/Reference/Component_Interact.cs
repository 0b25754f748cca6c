/*
 * Applies one action to Rhino objects in the active document, chosen by a tree of Guids: select,
 * deselect, hide, show or isolate. The action is a value stored under the key "mode". Each
 * context-menu handler writes it, copies it onto the custom button's caption and expires the
 * solution so it reruns. SolveInstance acts only when the button is active or the Activate input
 * is true; it flattens the Guid tree into one list and dispatches on the mode. There are no
 * outputs, and the only effect is on the Rhino document.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Properties;
namespace SelreTo.Components.Reference
{
    public class Component_Interact : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public Component_Interact()
          : base("Interact with Rhino Object", "IntObj",
            "Interact with objects from the Rhino Document",
            "selreTo", "01 Reference")
        {}

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access accepts any branch layout, but the tree is flattened in SolveInstance,
            // so branch paths have no effect on the action.
            pManager.AddParameter(new Param_Guid(), "Object Guid", "ID", "Guid of the objects", GH_ParamAccess.tree);
            // The default is false, so when this input is not connected only the button can
            // trigger the action.
            pManager.AddBooleanParameter("Activate", "A", "Activate component", GH_ParamAccess.item, false);
            
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
          
        }

        public override void CreateAttributes()
        {
            // The button caption starts as Select, which matches the fallback value of Mode.
            m_attributes = new ComponentButton(this, "Select");
        }

        /// <summary>
        /// Reads the stored mode and falls back to Select when none is stored; SolveInstance and
        /// every menu handler read through this property.
        /// </summary>
        private string Mode => GetValue("mode", "Select");

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            // The last argument ticks the entry whose name equals the current mode.
            var selectItem = Menu_AppendItem(menu, "Select", ClickedSelect, true, Mode.Equals("Select"));
            selectItem.ToolTipText = "Select provided objects";
            var deselectItem = Menu_AppendItem(menu, "Deselect", ClickedDeselect, true, Mode.Equals("Deselect"));
            deselectItem.ToolTipText = "Deselect provided objects";

            var hideItem = Menu_AppendItem(menu, "Hide", ClickedHide, true, Mode.Equals("Hide"));
            hideItem.ToolTipText = "Hide objects";

            var showItem = Menu_AppendItem(menu, "Show", ClickedShow, true, Mode.Equals("Show"));
            showItem.ToolTipText = "Show objects, if they are on a visible layer.";

            var isolateItem = Menu_AppendItem(menu, "Isolate", ClickedIsolate, true, Mode.Equals("Isolate"));
            isolateItem.ToolTipText = "Isolate objects, if they are on a visible layer.";
        }

        /// <summary>
        /// Each Clicked handler repeats three steps: store the mode, update the button caption,
        /// then expire with recompute, so the new action runs at once if the component is
        /// activated.
        /// </summary>
        protected void ClickedSelect(object sender, EventArgs e)
        {
            SetValue("mode", "Select");
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected void ClickedDeselect(object sender, EventArgs e)
        {
            SetValue("mode", "Deselect");
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected void ClickedShow(object sender, EventArgs e)
        {
            SetValue("mode", "Show");
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected void ClickedHide(object sender, EventArgs e)
        {
            SetValue("mode", "Hide");
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected void ClickedIsolate(object sender, EventArgs e)
        {
            SetValue("mode", "Isolate");
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The caption is refreshed on every solve, before the activation check, so it shows
            // Mode even when no action runs.
            if (m_attributes is ComponentButton button)
                button.DisplayText = Mode;

            bool activate = false;
            DA.GetData(1, ref activate);
            
            // Either trigger is enough. With neither an active button nor a true Activate input,
            // the solve ends before any object is touched.
            if (!IsButtonActive && !activate)
                return;

            if (!DA.GetDataTree(0, out GH_Structure<GH_Guid> inputs))
                return;

            // Flattening a shallow duplicate leaves the incoming structure untouched. After
            // Flatten all items sit in branch 0: for example, branch {0;0} holding two Guids and
            // branch {0;1} holding one become a single list of three.
            GH_Structure<GH_Guid> flattened = inputs.ShallowDuplicate();
            flattened.Flatten();
            var guids = flattened.Branches[0].Select(ghGuid => ghGuid.Value).ToList();
            // A mode that matches no case falls through the switch and has no effect.
            switch (Mode)
            {
                case "Select":
                {
                    Rhino.RhinoDoc.ActiveDoc.Objects.Select(guids);
                    break;
                }
                case "Hide":
                {
                    foreach (var guid in guids)
                    {
                        Rhino.RhinoDoc.ActiveDoc.Objects.Hide(guid, false);
                    }
                    break;
                }

                case "Show":
                {
                    foreach (var guid in guids)
                    {
                        Rhino.RhinoDoc.ActiveDoc.Objects.Show(guid, false);
                    }
                    break;
                }


                case "Isolate":
                {
                    // Isolate is done through the Rhino command, which acts on the current
                    // selection. The objects are therefore selected first, the command runs, and
                    // then everything is unselected so the selection does not remain afterwards.
                    Rhino.RhinoDoc.ActiveDoc.Objects.Select(guids);
                    Rhino.RhinoApp.RunScript(" _Isolate", false);
                    Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                    break;
                }

                case "Deselect":
                {
                    foreach (var guid in guids)
                    {
                        // FindId can return null for a Guid that is not in the document; the
                        // null-conditional skips such Guids instead of throwing.
                        Rhino.RhinoDoc.ActiveDoc.Objects.FindId(guid)?.Select(false);
                    }
                    break;
                }
            }
        }

        protected override System.Drawing.Bitmap Icon { get => Properties.Resources.ef_Interact_Rhino_Object; }
        public override Guid ComponentGuid { get => new Guid("00F624F5-E36E-49CC-A75B-C008E3BE5BE1"); }
    }
}
