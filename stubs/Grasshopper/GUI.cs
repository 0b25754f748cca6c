// Stand-in for the host (Grasshopper): object attributes (layout and mouse), the canvas, the document editor with its menu strip,
// the component server and Instances. Rendering draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(PointF canvasLocation, MouseButtons button) { CanvasLocation = canvasLocation; Button = button; }
        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }

    public class GH_MenuStrip : MenuStrip { }

    public class GH_MenuShortcutEventArgs : EventArgs
    {
        public List<ToolStripMenuItem> Items { get; } = new List<ToolStripMenuItem>();
        public void AppendItem(ToolStripMenuItem item) => Items.Add(item);
    }

    /// <summary>The document editor: a real WinForms form holding the main menu strip.</summary>
    public class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            MainMenuStrip = new GH_MenuStrip();
            Controls.Add(MainMenuStrip);
        }
        public static event EventHandler<GH_MenuShortcutEventArgs> AggregateShortcutMenuItems;
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Objects }
    public enum GH_ObjectResponse { Ignore, Capture, Release }

    public class GH_Canvas : Control
    {
        public GH_Document Document { get; set; }
        /// <summary>
        /// Refresh repaints nothing in this stub, whereas Grasshopper's canvas redraws itself.
        /// </summary>
        public new void Refresh() { }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes GetTopLevel { get; }
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void ExpireLayout();
        void PerformLayout();
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private bool _layoutExpired = true;
        protected GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }
        public void ExpireLayout() => _layoutExpired = true;
        public void PerformLayout() { if (!_layoutExpired) return; Layout(); _layoutExpired = false; }
        protected virtual void Layout() => Bounds = new RectangleF(Pivot.X - 50, Pivot.Y - 10, 100, 20);
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }
        protected override void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            // Components get a fixed width of 120 and 20 units per row of parameters in this stub.
            // Grasshopper sizes them from the measured parameter names and the icon.
            Bounds = new RectangleF(Pivot.X - 60, Pivot.Y - rows * 10, 120, rows * 20);
            for (int i = 0; i < Owner.Params.Input.Count; i++) Owner.Params.Input[i].Attributes.Bounds = new RectangleF(Bounds.Left, Bounds.Top + 20 * i, 40, 20);
            for (int i = 0; i < Owner.Params.Output.Count; i++) Owner.Params.Output[i].Attributes.Bounds = new RectangleF(Bounds.Right - 40, Bounds.Top + 20 * i, 40, 20);
        }
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
    }
}

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);
        public static event CanvasCreatedEventHandler CanvasCreated;
        public static GH_Canvas ActiveCanvas { get; private set; }
        public static GH_DocumentEditor DocumentEditor { get; private set; }
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        /// <summary>Stand-in: what Grasshopper does when its window opens: the editor, the canvas (raising CanvasCreated) and a document.</summary>
        public static void CreateCanvas(GH_Document document)
        {
            DocumentEditor = new GH_DocumentEditor();
            ActiveCanvas = new GH_Canvas { Document = document };
            DocumentEditor.Controls.Add(ActiveCanvas);
            CanvasCreated?.Invoke(ActiveCanvas);
        }
    }

    /// <summary>Knows every object type that a loaded plug-in offers, by component id.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<Guid, Type> _types = new Dictionary<Guid, Type>();
        public List<IGH_UpgradeObject> Upgraders { get; } = new List<IGH_UpgradeObject>();

        /// <summary>Stand-in: registers an object type (IGH_DocumentObject) or an upgrader (IGH_UpgradeObject) found in a plug-in; a second type with an id already known is refused.</summary>
        public bool AddType(Type type)
        {
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return false;
            if (typeof(IGH_UpgradeObject).IsAssignableFrom(type)) { Upgraders.Add((IGH_UpgradeObject)Activator.CreateInstance(type)); return true; }
            if (!typeof(IGH_DocumentObject).IsAssignableFrom(type)) return false;
            var obj = (IGH_DocumentObject)Activator.CreateInstance(type);
            if (_types.ContainsKey(obj.ComponentGuid)) return false;
            _types.Add(obj.ComponentGuid, type);
            return true;
        }

        public IGH_DocumentObject EmitObject(Guid id) => _types.TryGetValue(id, out var t) ? (IGH_DocumentObject)Activator.CreateInstance(t) : null;
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A group of canvas objects, by instance id.</summary>
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base(new GH_InstanceDescription("Group", "Group", "A group of objects", "Params", "Util")) { }
        public override Guid ComponentGuid => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public void AddObject(Guid id) { if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id); }
        public override void CreateAttributes() => m_attributes = new GH_GroupAttributes(this);
        public override void ExpireSolution(bool recompute) { }
        public List<IGH_DocumentObject> ObjectsRecursive()
        {
            var doc = OnPingDocument();
            var found = new List<IGH_DocumentObject>();
            foreach (var o in ObjectIDs.Select(id => doc?.FindObject(id, true)).Where(o => o != null))
            {
                found.Add(o);
                if (o is GH_Group g) found.AddRange(g.ObjectsRecursive());
            }
            return found;
        }
        private class GH_GroupAttributes : GH_Attributes<GH_Group> { public GH_GroupAttributes(GH_Group owner) : base(owner) { } }
    }
}
