// Stand-in for the host (Grasshopper): the document, its solution of expired objects, groups, undo records and upgrades.
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Special;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _solving;
        private bool _again;

        public delegate void GH_ScheduleDelegate(GH_Document doc);

        public Guid DocumentID { get; } = Guid.NewGuid();
        public string FilePath { get; set; }
        public IList<IGH_DocumentObject> Objects => _objects.AsReadOnly();
        public int ObjectCount => _objects.Count;
        public GH_UndoUtil UndoUtil { get; } = new GH_UndoUtil();
        /// <summary>Stand-in: the objects that solved in the last solution, in order.</summary>
        public List<IGH_ActiveObject> SolvedObjects { get; } = new List<IGH_ActiveObject>();

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, _objects.Count);
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            _objects.Insert(Math.Max(0, Math.Min(index, _objects.Count)), obj);
            if (obj is GH_DocumentObject d) d.m_document = this;
            obj.AddedToDocument(this);
            obj.Attributes.PerformLayout(); // the canvas lays out what it shows
            if (obj is GH_ActiveObject a && _objects.Contains(obj)) a.ExpireDownStreamObjects(); // unless it removed itself
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            if (obj is IGH_Param p) { p.RemoveAllSources(); foreach (var r in p.Recipients.ToList()) r.RemoveSource(p); }
            if (obj is IGH_Component c)
            {
                foreach (var i in c.Params.Input) i.RemoveAllSources();
                foreach (var o in c.Params.Output) foreach (var r in o.Recipients.ToList()) r.RemoveSource(o);
            }
            if (obj is GH_DocumentObject d) { d.RemovedFromDocument(this); d.m_document = null; }
            if (update) NewSolution(false);
            return true;
        }

        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var o in _objects)
            {
                if (o.InstanceGuid == id) return o;
                if (!topLevelOnly && o is IGH_Component c) { var p = c.Params.Input.Concat(c.Params.Output).FirstOrDefault(x => x.InstanceGuid == id); if (p != null) return p; }
            }
            return null;
        }

        public List<IGH_DocumentObject> SelectedObjects() => _objects.Where(o => o.Attributes != null && o.Attributes.Selected).ToList();
        public void DeselectAll() { foreach (var o in _objects) if (o.Attributes != null) o.Attributes.Selected = false; }

        /// <summary>Grasshopper drops its caches here; the stand-in keeps none.</summary>
        public void DestroyAttributeCache() { }
        public void DestroyObjectTable() { }

        /// <summary>
        /// The delay is ignored in this stub: unless a solution is already running, the callbacks
        /// and a new solution run at once. Grasshopper instead waits the given number of
        /// milliseconds before it solves.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            if (callback != null) _scheduled.Add(callback);
            if (!_solving) NewSolution(false);
        }

        /// <summary>Solves the expired objects in document order, upstream first; repeats while objects expire again (at most 20 rounds).</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects) foreach (var a in _objects.OfType<GH_ActiveObject>()) a.ExpireDownStreamObjects();
            if (_solving) { _again = true; return; }
            _solving = true;
            try
            {
                for (int round = 0; round < 20; round++)
                {
                    _again = false;
                    var callbacks = _scheduled.ToList();
                    _scheduled.Clear();
                    foreach (var cb in callbacks) cb(this);
                    var seen = new HashSet<GH_ActiveObject>();
                    foreach (var obj in _objects.OfType<GH_ActiveObject>().ToList()) Solve(obj, seen);
                    if (!_again && _scheduled.Count == 0 && !_objects.OfType<GH_ActiveObject>().Any(o => o.Expired)) break;
                }
            }
            finally { _solving = false; }
        }

        private void Solve(GH_ActiveObject obj, HashSet<GH_ActiveObject> seen)
        {
            if (!obj.Expired || !seen.Add(obj)) return;
            foreach (var up in obj.UpstreamObjects().ToList()) Solve(up, seen);
            obj.ClearRuntimeMessages();
            try { obj.CollectData(); obj.ComputeData(); }
            catch (Exception e) { obj.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); }
            obj.Expired = false;
            SolvedObjects.Remove(obj);
            SolvedObjects.Add(obj);
        }
    }

    /// <summary>An undo record: the stand-in keeps the actions, it never undoes them.</summary>
    public class GH_UndoRecord
    {
        public GH_UndoRecord(string name) { Name = name; }
        public string Name { get; }
        public List<IGH_UndoAction> Actions { get; } = new List<IGH_UndoAction>();
        public void AddAction(IGH_UndoAction action) => Actions.Add(action);
        public int ActionCount => Actions.Count;
    }

    /// <summary>The document's undo history (recorded, never undone here).</summary>
    public class GH_UndoUtil
    {
        public List<GH_UndoRecord> Records { get; } = new List<GH_UndoRecord>();
        public void RecordEvent(GH_UndoRecord record) => Records.Add(record);
    }

    public interface IGH_UndoAction { }

    public interface IGH_UpgradeObject
    {
        Guid UpgradeFrom { get; }
        DateTime Version { get; }
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }

    public interface IGH_InstanceGuidDependent
    {
    }

    public static class GH_UpgradeUtil
    {
        /// <summary>Replaces a component by a new one of another id, at its place, moving the wires of the inputs and outputs with the same names.</summary>
        public static IGH_Component SwapComponents(IGH_Component oldComponent, Guid newId, bool swapParameters)
        {
            var doc = oldComponent.OnPingDocument();
            var newComponent = Instances.ComponentServer.EmitObject(newId) as IGH_Component;
            if (newComponent == null) return null;
            newComponent.CreateAttributes();
            newComponent.Attributes.Pivot = oldComponent.Attributes.Pivot;
            newComponent.NickName = oldComponent.NickName;
            if (swapParameters)
            {
                foreach (var i in newComponent.Params.Input) { var o = oldComponent.Params.Input.FirstOrDefault(x => x.Name == i.Name); if (o != null) MigrateSources(o, i); }
                foreach (var i in newComponent.Params.Output) { var o = oldComponent.Params.Output.FirstOrDefault(x => x.Name == i.Name); if (o != null) MigrateRecipients(o, i); }
            }
            if (doc != null)
            {
                int index = doc.Objects.IndexOf(oldComponent);
                doc.RemoveObject(oldComponent, false);
                doc.AddObject(newComponent, false, index);
            }
            return newComponent;
        }

        public static void MigrateSources(IGH_Param from, IGH_Param to)
        {
            foreach (var s in from.Sources.ToList()) { to.AddSource(s); from.RemoveSource(s); }
        }

        public static void MigrateRecipients(IGH_Param from, IGH_Param to)
        {
            foreach (var r in from.Recipients.ToList()) { int i = r.Sources.IndexOf(from); r.RemoveSource(from); r.AddSource(to, Math.Max(0, i)); }
        }

        /// <summary>Wires the given sources into the target (the old parameter is gone already).</summary>
        public static void MigrateSources(IEnumerable<IGH_Param> sources, IGH_Param to) { foreach (var s in sources) to.AddSource(s); }
        /// <summary>Wires the target into the given recipients (the old parameter is gone already).</summary>
        public static void MigrateRecipients(IEnumerable<IGH_Param> recipients, IGH_Param to) { foreach (var r in recipients) r.AddSource(to); }
    }
}

namespace Grasshopper.Kernel.Undo
{
    public class GH_UndoAction : IGH_UndoAction { }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>
    /// These constructors ignore their argument in this stub, so the records hold nothing to
    /// restore. Grasshopper's wire, remove, add and pivot actions capture the state that undo puts
    /// back.
    /// </summary>
    public class GH_WireAction : Undo.GH_UndoAction { public GH_WireAction(IGH_Param param) { } }
    public class GH_RemoveObjectAction : Undo.GH_UndoAction { public GH_RemoveObjectAction(IGH_DocumentObject obj) { } }
    public class GH_AddObjectAction : Undo.GH_UndoAction { public GH_AddObjectAction(IGH_DocumentObject obj) { } }
    public class GH_PivotAction : Undo.GH_UndoAction { public GH_PivotAction(IGH_DocumentObject obj) { } }
}
