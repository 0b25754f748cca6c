// Stand-in for the host (Grasshopper): document objects, parameters, components and their solution.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    [Flags] public enum GH_Exposure { primary = 2, secondary = 4, tertiary = 8, quarternary = 16, hidden = 65536 }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_ParameterSide { Input, Output }
    public enum GH_ParamKind { floating, input, output }
    public enum GH_ObjectEventType { NickName, Sources, Layout, PersistentData }
    public enum GH_GetterResult { success, cancel }
    public enum GH_LoadingInstruction { Proceed }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
        public virtual string Version => GetType().Assembly.GetName().Version.ToString();
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public class GH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
        { Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory; }
        public string Name, NickName, Description, Category, SubCategory;
    }

    public class GH_ObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The sender argument is dropped in this stub, so these event args carry only the change
        /// type; Grasshopper's own class also keeps the sender object.
        /// </summary>
        public GH_ObjectChangedEventArgs(IGH_DocumentObject sender, GH_ObjectEventType type) { Type = type; }
        public GH_ObjectEventType Type { get; }
    }

    public class GH_SolutionExpiredEventArgs : EventArgs
    {
        /// <summary>
        /// The recompute flag is ignored in this stub, so handlers cannot read it back;
        /// Grasshopper's own event args keep it.
        /// </summary>
        public GH_SolutionExpiredEventArgs(bool recompute) { }
    }

    public delegate void IGH_DocumentObject_ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);
    public delegate void IGH_DocumentObject_SolutionExpiredEventHandler(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void AddedToDocument(GH_Document document);
        bool AppendMenuItems(ToolStripDropDown menu);
        event IGH_DocumentObject_ObjectChangedEventHandler ObjectChanged;
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject(GH_InstanceDescription tag)
        {
            Name = tag.Name; NickName = tag.NickName; Description = tag.Description; Category = tag.Category; SubCategory = tag.SubCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set => m_attributes = value;
        }
        public abstract void CreateAttributes();

        public event IGH_DocumentObject_ObjectChangedEventHandler ObjectChanged;
        public event IGH_DocumentObject_SolutionExpiredEventHandler SolutionExpired;
        public virtual void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(this, type));
        protected void RaiseSolutionExpired(bool recompute) => SolutionExpired?.Invoke(this, new GH_SolutionExpiredEventArgs(recompute));

        public virtual GH_Document OnPingDocument() => m_document ?? (Attributes?.GetTopLevel?.DocObject as GH_DocumentObject)?.m_document;
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public abstract void ExpireSolution(bool recompute);

        public void RecordUndoEvent(string name) => OnPingDocument()?.UndoUtil.RecordEvent(new GH_UndoRecord(name));

        /// <summary>
        /// This stub's menu holds only a disabled item with the object's name, followed by the
        /// subclass's additional items; Grasshopper's own menu also adds its standard object
        /// entries around them.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, Name, null, false);
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            return sep;
        }

        /// <summary>
        /// In this stub, Write and Read touch nothing and always report success; Grasshopper's
        /// document objects write and read their instance id, name and nickname.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();
        protected GH_ActiveObject(GH_InstanceDescription tag) : base(tag) { }

        public bool Locked { get; set; }
        public bool Expired { get; internal set; } = true;
        public bool Hidden { get; set; }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.level == level).Select(m => m.text).ToList();
        public IEnumerable<(GH_RuntimeMessageLevel level, string text)> AllRuntimeMessages => _messages;
        public virtual void ClearRuntimeMessages() => _messages.Clear();

        public abstract void CollectData();
        public abstract void ComputeData();
        public abstract void ClearData();

        /// <summary>Expires this object and everything downstream; with recompute, the document solves again.</summary>
        public override void ExpireSolution(bool recompute)
        {
            ExpireDownStreamObjects();
            var doc = OnPingDocument();
            if (recompute && doc != null) doc.NewSolution(false);
        }

        public virtual void ExpireDownStreamObjects() => Expire(new HashSet<GH_ActiveObject>());
        private void Expire(HashSet<GH_ActiveObject> seen)
        {
            if (!seen.Add(this)) return;
            Expired = true;
            RaiseSolutionExpired(false);
            foreach (var r in DownstreamObjects()) r.Expire(seen);
        }
        internal abstract IEnumerable<GH_ActiveObject> DownstreamObjects();
        internal abstract IEnumerable<GH_ActiveObject> UpstreamObjects();
    }
}
