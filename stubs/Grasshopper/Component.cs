// Stand-in for the host (Grasshopper): components, their parameter server and the iteration of SolveInstance over the data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    /// <summary>
    /// The stub's interface has only three members, unlike Grasshopper's
    /// IGH_VariableParameterComponent, which also declares CanRemoveParameter and DestroyParameter,
    /// so a component's methods of those names are not reached through this interface in the stub.
    /// </summary>
    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        bool SetDataTree(int index, IGH_DataTree tree);
        GH_Path ParameterTargetPath(int paramIndex);
    }

    public class GH_ComponentParamServer
    {
        internal readonly GH_Component Owner;
        internal GH_ComponentParamServer(GH_Component owner) { Owner = owner; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);
        public bool RegisterInputParam(IGH_Param param, int index) { Attach(param); Input.Insert(Math.Min(index, Input.Count), param); return true; }
        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);
        public bool RegisterOutputParam(IGH_Param param, int index) { Attach(param); Output.Insert(Math.Min(index, Output.Count), param); return true; }
        public bool UnregisterInputParameter(IGH_Param param) => UnregisterInputParameter(param, true);
        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (isolate) { param.RemoveAllSources(); foreach (var r in param.Recipients.ToList()) r.RemoveSource(param); }
            return Input.Remove(param);
        }
        public bool UnregisterOutputParameter(IGH_Param param) => UnregisterOutputParameter(param, true);
        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (isolate) foreach (var r in param.Recipients.ToList()) r.RemoveSource(param);
            return Output.Remove(param);
        }
        public void OnParametersChanged() => Owner.OnObjectChanged(GH_ObjectEventType.Layout);
        private void Attach(IGH_Param param) => param.Attributes = new GH_LinkedParamAttributes(param, Owner.Attributes);
        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).GetEnumerator();
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            PostConstructor();
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void PostConstructor() { }
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        public override void CreateAttributes() => m_attributes = new Attributes.GH_ComponentAttributes(this);

        /// <summary>
        /// The stub's menu holds only a disabled item with the component's name plus the additional
        /// items, unlike Grasshopper, which also puts its standard component items (preview,
        /// enable, bake and others) in the menu.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, Name, null, false);
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        // persistent values of the component (GetValue / SetValue)
        public void SetValue(string name, bool value) => _values[name] = value;
        public void SetValue(string name, string value) => _values[name] = value;
        public bool GetValue(string name, bool @default) => _values.TryGetValue(name, out var v) && v is bool b ? b : @default;
        public string GetValue(string name, string @default) => _values.TryGetValue(name, out var v) && v is string s ? s : @default;

        internal override IEnumerable<GH_ActiveObject> DownstreamObjects() => Params.Output.SelectMany(p => ((GH_ActiveObject)p).DownstreamObjects());
        internal override IEnumerable<GH_ActiveObject> UpstreamObjects() => Params.Input.SelectMany(p => ((GH_ActiveObject)p).UpstreamObjects());

        public override void ClearData() { foreach (var p in Params.Output) ((GH_ActiveObject)p).ClearData(); }
        public override void CollectData() { foreach (var p in Params.Input) ((GH_ActiveObject)p).CollectData(); }

        /// <summary>Runs SolveInstance as Grasshopper does: once for tree access, else over branches and items (longest list).</summary>
        public override void ComputeData()
        {
            ClearData();
            foreach (var p in Params) ((GH_ActiveObject)p).ClearRuntimeMessages();
            Expired = false;
            if (Locked) return;
            foreach (var p in Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data");
            }
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Any(m => m.EndsWith("failed to collect data"))) return;

            var access = new GH_DataAccess(this);
            BeforeSolveInstance();
            access.Run(SolveInstance);
            AfterSolveInstance();
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner, true) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner, false) { }
        }

        public abstract class GH_ParamManager
        {
            private readonly GH_Component _owner;
            private readonly bool _input;
            internal GH_ParamManager(GH_Component owner, bool input) { _owner = owner; _input = input; }
            private List<IGH_Param> List => _input ? _owner.Params.Input : _owner.Params.Output;
            public IGH_Param this[int index] => List[index];

            public int AddParameter(IGH_Param param)
            {
                if (_input) _owner.Params.RegisterInputParam(param); else _owner.Params.RegisterOutputParam(param);
                return List.Count - 1;
            }
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                return AddParameter(param);
            }
            public void RegisterParam(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access) => AddParameter(param, name, nickname, description, access);

            private int Add<P>(P param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults) where P : IGH_Param
            {
                int index = AddParameter(param, name, nickname, description, access);
                if (defaults != null && defaults.Length > 0) ((IGH_DataSink)param).SetPersistentData(defaults);
                return index;
            }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(new Param_String(), name, nickname, description, access, new object[] { @default });
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access, null);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, new object[] { @default });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, new object[] { @default });
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, null);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, new object[] { @default });
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access, null);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default) => Add(new Param_Colour(), name, nickname, description, access, new object[] { @default });
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access, null);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Point3d @default) => Add(new Param_Point(), name, nickname, description, access, new object[] { @default });
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, null);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane @default) => Add(new Param_Plane(), name, nickname, description, access, new object[] { @default });
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access, null);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
            public void Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => AddGenericParameter(name, nickname, description, access);
            public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_String(), name, nickname, description, access, null);
            public void Register_BooleanParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Boolean(), name, nickname, description, access, null);
            public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Number(), name, nickname, description, access, null);
            public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Curve(), name, nickname, description, access, null);
            public void Register_GeometryParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Geometry(), name, nickname, description, access, null);
            public void Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Plane(), name, nickname, description, access, null);
            public void Register_PointParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Point(), name, nickname, description, access, null);
            public void Register_TransformParam(string name, string nickname, string description, GH_ParamAccess access = GH_ParamAccess.item) => Add(new Param_Transform(), name, nickname, description, access, null);
            public int AddPathParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_StructurePath(), name, nickname, description, access, null);
        }
    }

    /// <summary>What SolveInstance reads and writes: one branch and one item of each input per iteration.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _owner;
        private int[] _branch, _item;
        private GH_Path _outputPath;
        private bool _appendIteration;
        private int _itemIndex;

        public GH_DataAccess(GH_Component owner) { _owner = owner; }
        public int Iteration { get; private set; }
        private List<IGH_Param> In => _owner.Params.Input;
        private List<IGH_Param> Out => _owner.Params.Output;

        public void Run(Action<IGH_DataAccess> solve)
        {
            int n = In.Count;
            _branch = new int[n]; _item = new int[n];
            var nonTree = Enumerable.Range(0, n).Where(i => In[i].Access != GH_ParamAccess.tree).ToList();
            if (nonTree.Count == 0) { _outputPath = new GH_Path(0); Iterate(solve); return; }

            // the input with the most branches leads the output paths
            int master = nonTree.OrderByDescending(i => In[i].VolatileData.PathCount).First();
            int branches = Math.Max(1, nonTree.Max(i => In[i].VolatileData.PathCount));
            for (int b = 0; b < branches; b++)
            {
                foreach (int i in nonTree) _branch[i] = Math.Min(b, Math.Max(0, In[i].VolatileData.PathCount - 1));
                _outputPath = In[master].VolatileData.PathCount > 0 ? In[master].VolatileData.Paths[_branch[master]] : new GH_Path(0);
                var itemInputs = nonTree.Where(i => In[i].Access == GH_ParamAccess.item && BranchOf(i) != null).ToList();
                int items = itemInputs.Count == 0 ? 1 : Math.Max(1, itemInputs.Max(i => BranchOf(i).Count));
                if (itemInputs.Any(i => BranchOf(i).Count == 0 && !In[i].Optional)) continue;
                _appendIteration = items > 1;
                for (int k = 0; k < items; k++)
                {
                    foreach (int i in itemInputs) _item[i] = Math.Min(k, BranchOf(i).Count - 1);
                    _itemIndex = k;
                    Iterate(solve);
                }
            }
        }

        private void Iterate(Action<IGH_DataAccess> solve)
        {
            try { solve(this); }
            catch (Exception e) { _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
            Iteration++;
        }

        private IList BranchOf(int i)
        {
            var d = In[i].VolatileData;
            return d.PathCount == 0 ? new List<object>() : d.get_Branch(_branch[i]);
        }
        private int InputIndex(string name) => In.FindIndex(p => p.Name == name || p.NickName == name);
        private int OutputIndex(string name) => Out.FindIndex(p => p.Name == name || p.NickName == name);

        /// <summary>Casts one item into T: the goo itself, through the target goo's CastFrom, or the goo's CastTo.</summary>
        internal static bool Cast<T>(object item, out T result)
        {
            result = default;
            if (item == null) return false;
            if (item is T t) { result = t; return true; }
            if (item is IGH_Goo goo && goo.CastTo(out T c) && c != null) { result = c; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var inst = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (inst.CastFrom(item)) { result = (T)inst; return true; }
            }
            if (typeof(T) == typeof(string) && item is IGH_Goo g) { result = (T)(object)g.ToString(); return true; }
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= In.Count) return false;
            var branch = BranchOf(index);
            if (branch == null || branch.Count == 0) return false;
            var item = In[index].Access == GH_ParamAccess.item ? branch[_item[index]] : branch[0];
            if (!Cast(item, out T value)) { if (item != null) _owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid cast: {(item as IGH_Goo)?.TypeName} » {typeof(T).Name}"); return false; }
            destination = value;
            return true;
        }
        public bool GetData<T>(string name, ref T destination) => GetData(InputIndex(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= In.Count) return false;
            var branch = BranchOf(index);
            if (branch == null || branch.Count == 0) return false;
            foreach (var item in branch) { Cast(item, out T v); list.Add(v); }
            return true;
        }
        public bool GetDataList<T>(string name, List<T> list) => GetDataList(InputIndex(name), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= In.Count) return false;
            var data = In[index].VolatileData;
            if (data is GH_Structure<T> same) { tree = same.ShallowDuplicate(); return true; }
            for (int b = 0; b < data.PathCount; b++)
            {
                var target = tree.EnsurePath(data.Paths[b]);
                foreach (var item in data.get_Branch(b)) { Cast(item, out T v); target.Add(v); }
            }
            return true;
        }

        private GH_Path PathFor(int index) => Out[index].Access != GH_ParamAccess.item && _appendIteration ? _outputPath.AppendElement(_itemIndex) : _outputPath;
        public GH_Path ParameterTargetPath(int paramIndex) => PathFor(paramIndex);

        public bool SetData(int index, object data)
        {
            if (index < 0 || index >= Out.Count) return false;
            var path = PathFor(index);
            ((IGH_DataSink)Out[index]).AddVolatileDataList(path, new[] { data });
            return true;
        }
        public bool SetData(string name, object data) => SetData(OutputIndex(name), data);
        public bool SetDataList(int index, IEnumerable data)
        {
            if (index < 0 || index >= Out.Count) return false;
            ((IGH_DataSink)Out[index]).AddVolatileDataList(PathFor(index), data ?? new object[0]);
            return true;
        }
        public bool SetDataTree(int index, IGH_Structure tree)
        {
            if (index < 0 || index >= Out.Count || tree == null) return false;
            for (int b = 0; b < tree.PathCount; b++) ((IGH_DataSink)Out[index]).AddVolatileDataList(tree.Paths[b], tree.get_Branch(b));
            return true;
        }
        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            if (index < 0 || index >= Out.Count || tree == null) return false;
            for (int b = 0; b < tree.Paths.Count; b++) ((IGH_DataSink)Out[index]).AddVolatileDataList(tree.Paths[b], tree.Branch(b));
            return true;
        }
    }
}
