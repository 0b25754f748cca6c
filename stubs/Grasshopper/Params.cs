// Stand-in for the host (Grasshopper): parameters, their data collection and the casts into their goo type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamKind Kind { get; }
        Type Type { get; }
        string TypeName { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddSource(IGH_Param source);
        void AddSource(IGH_Param source, int index);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        void AddVolatileData(GH_Path path, int index, object data);
    }

    /// <summary>Stand-in helper: what the solution writes into any parameter, whatever its goo type.</summary>
    internal interface IGH_DataSink
    {
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void SetPersistentData(params object[] values);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_DataSink where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        protected GH_Param(GH_InstanceDescription tag) : base(tag) { }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_ParamKind Kind
        {
            get
            {
                var owner = Attributes?.GetTopLevel?.DocObject as IGH_Component;
                if (owner == null || ReferenceEquals(owner, this)) return GH_ParamKind.floating;
                return owner.Params.Input.Contains(this) ? GH_ParamKind.input : GH_ParamKind.output;
            }
        }
        public Type Type => typeof(T);
        public virtual string TypeName => typeof(T).Name;
        public IList<IGH_Param> Sources => _sources;
        public IList<IGH_Param> Recipients => _recipients;
        public int SourceCount => _sources.Count;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);
        public override GH_Document OnPingDocument() => m_document ?? (Attributes?.GetTopLevel?.DocObject is GH_DocumentObject top && !ReferenceEquals(top, this) ? top.OnPingDocument() : null);

        public void AddSource(IGH_Param source) => AddSource(source, _sources.Count);
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || _sources.Contains(source)) return;
            _sources.Insert(Math.Min(index, _sources.Count), source);
            if (!source.Recipients.Contains(this)) source.Recipients.Add(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireDownStreamObjects();
        }
        public void RemoveSource(IGH_Param source)
        {
            if (!_sources.Remove(source)) return;
            source.Recipients.Remove(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireDownStreamObjects();
        }
        public void RemoveAllSources() { foreach (var s in _sources.ToList()) RemoveSource(s); }

        internal override IEnumerable<GH_ActiveObject> DownstreamObjects()
        {
            if (Attributes?.GetTopLevel?.DocObject is GH_ActiveObject owner && !ReferenceEquals(owner, this)) yield return owner;
            foreach (var r in _recipients)
            {
                var top = r.Attributes?.GetTopLevel?.DocObject as GH_ActiveObject;
                yield return top ?? (GH_ActiveObject)r;
            }
        }
        internal override IEnumerable<GH_ActiveObject> UpstreamObjects()
        {
            foreach (var s in _sources) yield return s.Attributes?.GetTopLevel?.DocObject as GH_ActiveObject ?? (GH_ActiveObject)s;
        }

        public override void ClearData() { m_data = new GH_Structure<T>(); }
        public override void CollectData()
        {
            m_data = new GH_Structure<T>();
            if (_sources.Count > 0) CollectVolatileData_FromSources();
            else CollectVolatileData_Custom();
        }
        public override void ComputeData() { Expired = false; }

        /// <summary>Copies the data of every source afresh, cast into T, keeping the paths.</summary>
        protected virtual void CollectVolatileData_FromSources()
        {
            m_data = new GH_Structure<T>();
            foreach (var source in _sources)
            {
                var data = source.VolatileData;
                for (int i = 0; i < data.PathCount; i++)
                {
                    var path = data.Paths[i];
                    var target = m_data.EnsurePath(path);
                    foreach (var item in data.get_Branch(i)) target.Add(ConvertItem(item));
                }
            }
            OnVolatileDataCollected();
        }
        protected virtual void CollectVolatileData_Custom() { }
        protected virtual void OnVolatileDataCollected() { }

        protected virtual T PreferredCast(object data) => null;
        protected virtual T InstantiateT() { try { return Activator.CreateInstance<T>(); } catch { return null; } }

        /// <summary>Grasshopper's cast: T as is, the parameter's preferred cast, then T's CastFrom, then the data's CastTo.</summary>
        internal T ConvertItem(object item)
        {
            if (item == null) return null;
            if (item is T t) return t;
            var pref = PreferredCast(item);
            if (pref == null && item is IGH_Goo g0 && !(g0.ScriptVariable() is IGH_Goo)) pref = PreferredCast(g0.ScriptVariable());
            if (pref != null) return pref;
            var inst = InstantiateT();
            if (inst != null && inst.CastFrom(item)) return inst;
            if (item is IGH_Goo goo && goo.CastTo(out T cast)) return cast;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(item as IGH_Goo)?.TypeName ?? item.GetType().Name} to {TypeName}");
            return null;
        }

        public void AddVolatileData(GH_Path path, int index, object data) => m_data.Insert(ConvertItem(data), path, index);
        public void AddVolatileDataList(GH_Path path, IEnumerable list) { var b = m_data.EnsurePath(path); foreach (var o in list) b.Add(ConvertItem(o)); }
        void IGH_DataSink.SetPersistentData(params object[] values) => (this as GH_PersistentParam<T>)?.SetPersistentData(values);
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private GH_Structure<T> _persistent = new GH_Structure<T>();
        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }


        /// <summary>Sets the persistent data; each value is cast into T.</summary>
        public void SetPersistentData(params object[] values)
        {
            _persistent = new GH_Structure<T>();
            foreach (var v in values) _persistent.Append(ConvertItem(v), new GH_Path(0));
            OnObjectChanged(GH_ObjectEventType.PersistentData);
            ExpireSolution(false);
        }

        protected override void CollectVolatileData_Custom()
        {
            m_data = new GH_Structure<T>();
            for (int i = 0; i < _persistent.PathCount; i++) m_data.AppendRange(_persistent.Branches[i].Select(x => x == null ? null : (T)x.Duplicate()), _persistent.Paths[i]);
        }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendPromptOne(menu);
            Menu_AppendPromptMore(menu);
            Menu_AppendInternaliseData(menu);
            Menu_AppendManageCollection(menu);
        }
        /// <summary>"Set one"/"Set Multiple": the prompt's answer becomes the persistent data and the solution runs again.</summary>
        protected virtual void Menu_AppendPromptOne(ToolStripDropDown menu)
            => Menu_AppendItem(menu, "Set one " + TypeName, (s, e) => { T v = null; if (Prompt_Singular(ref v) == GH_GetterResult.success) { SetPersistentData(v); ExpireSolution(true); } }, SourceCount == 0);
        protected virtual void Menu_AppendPromptMore(ToolStripDropDown menu)
            => Menu_AppendItem(menu, "Set Multiple " + (TypeName.EndsWith("y") ? TypeName.Substring(0, TypeName.Length - 1) + "ies" : TypeName + "s"), (s, e) => { var l = new List<T>(); if (Prompt_Plural(ref l) == GH_GetterResult.success) { SetPersistentData(l.ToArray()); ExpireSolution(true); } }, SourceCount == 0);
        protected virtual void Menu_AppendInternaliseData(ToolStripDropDown menu)
            => Menu_AppendItem(menu, "Internalise data", (s, e) => { SetPersistentData(m_data.AllData(false).Cast<object>().ToArray()); RemoveAllSources(); }, SourceCount > 0);
        /// <summary>
        /// In this stub, the collection entry is always disabled and has no click handler;
        /// Grasshopper opens a collection editor from it.
        /// </summary>
        protected virtual void Menu_AppendManageCollection(ToolStripDropDown menu) => Menu_AppendItem(menu, "Manage " + TypeName + " collection", null, false);
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel;

    /// <summary>Stand-in helper: a persistent parameter whose prompts cancel (there is no Rhino to pick from).</summary>
    public abstract class GH_NoPromptParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        protected GH_NoPromptParam(string name, string nickname, string description)
            : base(new GH_InstanceDescription(name, nickname, description, "Params", "Primitive")) { }
        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
    }

    public class Param_GenericObject : GH_NoPromptParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Generic Data", "Data", "Contains a collection of generic data") { }
        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
        public override string TypeName => "Generic Data";
        protected override IGH_Goo PreferredCast(object data) => data is IGH_Goo g ? g : GH_Convert.ToGoo(data);
    }

    public class Param_String : GH_NoPromptParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments") { }
        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
    }

    public class Param_Number : GH_NoPromptParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers") { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }

    public class Param_Integer : GH_NoPromptParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers") { }
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }

    public class Param_Boolean : GH_NoPromptParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values") { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }

    public class Param_Colour : GH_NoPromptParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of RGB colours") { }
        public override Guid ComponentGuid => new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650");
    }

    public class Param_Guid : GH_NoPromptParam<GH_Guid>
    {
        public Param_Guid() : base("Guid", "ID", "Contains a collection of Globally Unique Identifiers") { }
        public override Guid ComponentGuid => new Guid("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a");
    }

    public class Param_StructurePath : GH_NoPromptParam<GH_StructurePath>
    {
        public Param_StructurePath() : base("Data Path", "Path", "Contains a collection of data-tree paths") { }
        public override Guid ComponentGuid => new Guid("56c9c942-791f-4eeb-a4f0-82b93f1c0909");
    }

    public class Param_Point : GH_NoPromptParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points") { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }

    public class Param_Plane : GH_NoPromptParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional axis-systems") { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
    }

    public class Param_Curve : GH_NoPromptParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves") { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
        protected override GH_Curve PreferredCast(object data)
        {
            var geo = GH_Convert.ToGeometryBase(data);
            return geo is Rhino.Geometry.Curve c ? new GH_Curve(c) { ReferenceID = (data as IGH_GeometricGoo)?.ReferenceID ?? Guid.Empty } : null;
        }
    }

    public class Param_Transform : GH_NoPromptParam<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "Contains a collection of transformations") { }
        public override Guid ComponentGuid => new Guid("28f40e48-e739-4211-91bd-f4aefa5965f8");
    }

    public class Param_Geometry : GH_NoPromptParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry") { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
        public override string TypeName => "Geometry";
        protected override IGH_GeometricGoo PreferredCast(object data) => GH_Convert.ToGeometricGoo(data);
    }
}
