/*
 * Adds a "selreTo" menu with four commands to the Grasshopper editor's menu bar for inserting and
 * removing description parameters. At plugin load, PriorityLoad prepares the global model
 * reference and waits for the first canvas. RegisterMenuItems then runs once: CreateMenu finds the
 * editor's menu strip and attaches the items built by SetMenuItems, and the same items are offered
 * to the editor's shortcut list. Each click handler schedules the matching CanvasComponentManager
 * routine on the active document instead of running it during the menu event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using SelreTo.Types;

namespace SelreTo.Interaction
{
    public class SelreToMenu : GH_AssemblyPriority
    {
        //SPECIFY NAMES FOR COMMANDS
        static ToolStripMenuItem insertLeft;
        static ToolStripMenuItem insertRight;
        static ToolStripMenuItem insertComp;
        static ToolStripMenuItem removeSelectedParams;

        /// <summary>
        /// This shared list of menu items is read both by the menu bar and by the shortcut
        /// aggregation; it stays null until SetMenuItems runs.
        /// </summary>
        static List<ToolStripMenuItem> menuItems;

        /// <summary>
        /// Grasshopper calls this when the assembly loads, before any canvas exists, so menu
        /// creation waits for the CanvasCreated event.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            Grasshopper.Instances.CanvasCreated += RegisterMenuItems;
            GlobalModelReference.Initialize();
            return GH_LoadingInstruction.Proceed;
        }

        protected void RegisterMenuItems(GH_Canvas canvas)
        {
            // Unsubscribing first means the menu is built only for the first canvas created.
            Instances.CanvasCreated -= new Instances.CanvasCreatedEventHandler(RegisterMenuItems);
            GH_DocumentEditor docEditor = Instances.DocumentEditor;
            // Without a document editor there is no menu bar to extend, so no menu is created.
            if (docEditor != null)
            {
                CreateMenu(docEditor, canvas);
            }

        }

        static void CreateMenu(GH_DocumentEditor editor, GH_Canvas canvas)
        {
            if (editor == null) return;

            GH_MenuStrip menuStrip = null;
            // Uses the first GH_MenuStrip among the editor's top-level controls; if there is none
            // the method stops without adding anything.
            foreach (Control control in editor.Controls)
            {
                menuStrip = control as GH_MenuStrip;
                if (menuStrip != null)
                {
                    break;
                }
            }
            if (menuStrip == null) return;

            ToolStripMenuItem selreToMenu = new ToolStripMenuItem();
            selreToMenu.Text = "selreTo";
            SetMenuItems(canvas);
            selreToMenu.DropDownItems.AddRange(menuItems.ToArray());

            menuStrip.Items.Add(selreToMenu);

            // Subscribing after menuItems is filled lets AggregateMenuItems hand the same item
            // objects to the editor's shortcut settings.
            GH_DocumentEditor.AggregateShortcutMenuItems += AggregateMenuItems;
        }

        static void SetMenuItems(GH_Canvas canvas)
        {
            GH_Document doc = canvas.Document;
            menuItems = new List<ToolStripMenuItem> ();

            if (!menuItems.Contains(insertLeft))
            {
                insertLeft = new ToolStripMenuItem()
                {
                    Text = "Add param left",
                    ShortcutKeys = (Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Alt),
                    ToolTipText = "Insert description parameters to the left of selected objects",
                };
                // Removing the handler before adding it keeps at most one InsertLeftClick
                // subscription on the item; the other three items follow the same pattern.
                insertLeft.Click -= new EventHandler(InsertLeftClick);
                insertLeft.Click += new EventHandler(InsertLeftClick);
                menuItems.Add(insertLeft);
            }
            
            if (!menuItems.Contains(insertRight))
            {
                insertRight = new ToolStripMenuItem()
                {
                    Text = "Add param right",
                    ShortcutKeys = (Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Alt),
                    ToolTipText = "Insert description parameters to the right of selected objects",
                };
                insertRight.Click -= new EventHandler(InsertRightClick);
                insertRight.Click += new EventHandler(InsertRightClick);
                menuItems.Add(insertRight);
            }

            if (!menuItems.Contains(insertComp))
            {
                insertComp = new ToolStripMenuItem()
                {
                    Text = "Add component parameters",
                    ShortcutKeys = (Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Shift | Keys.Alt),
                    ToolTipText = "Add params to all connected component parameters",
                };
                insertComp.Click -= new EventHandler(InsertCompClick);
                insertComp.Click += new EventHandler(InsertCompClick);
                menuItems.Add(insertComp);
            }

            if (!menuItems.Contains(removeSelectedParams))
            {
                removeSelectedParams = new ToolStripMenuItem()
                {
                    Text = "Remove selected params",
                    ShortcutKeys = (Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Shift | Keys.Alt),
                    ToolTipText = "Remove all selected description parameters and reconnect the remaining wires",
                };
                removeSelectedParams.Click -= new EventHandler(RemoveSelectedParamsClick);
                removeSelectedParams.Click += new EventHandler(RemoveSelectedParamsClick);
                menuItems.Add(removeSelectedParams);
            }
        }
        
        static void AggregateMenuItems(object sender, GH_MenuShortcutEventArgs e)
        {
            foreach (ToolStripMenuItem stripMenuItem in menuItems)
            {
                // Null entries are skipped so that only built items are appended.
                if (stripMenuItem != null) e.AppendItem(stripMenuItem);
            }
        }

        static void RemoveSelectedParamsClick(object sender, EventArgs e)
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            // The callback runs after a 1 ms delay through the document's solution scheduler, so
            // the command edits the canvas from there rather than from the menu event; the
            // null-conditional call does nothing when the canvas has no document.
            doc?.ScheduleSolution(1, CanvasComponentManager.RemoveSelectedParameters);
        }

        static void InsertLeftClick(object sender, EventArgs e)
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            doc?.ScheduleSolution(1, CanvasComponentManager.OnInsertLeftClick);
        }

        static void InsertRightClick(object sender, EventArgs e)
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            doc?.ScheduleSolution(1, CanvasComponentManager.OnInsertRightClick);
        }

        static void InsertCompClick(object sender, EventArgs e)
        {
            GH_Document doc = Instances.ActiveCanvas.Document;
            doc?.ScheduleSolution(1, CanvasComponentManager.InsertDescriptionsComponent);
        }
    }
}
