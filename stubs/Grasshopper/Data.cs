// Stand-in for the host (Grasshopper): data paths, structures and trees with Grasshopper's path rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    [Flags] public enum GH_GraftMode { GraftNullItems = 1, GraftEmptyLists = 2, GraftAll = 3 }

    /// <summary>A branch address {a;b;c}. Ordered lexicographically, a prefix before its extensions.</summary>
    [Serializable]
    public class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _indices;
        public GH_Path() { _indices = new int[0]; }
        public GH_Path(params int[] args) { _indices = args == null ? new int[0] : (int[])args.Clone(); }
        public GH_Path(GH_Path other) { _indices = (int[])other._indices.Clone(); }
        private GH_Path(int[] indices, bool raw) { _indices = indices; }

        public int[] Indices => (int[])_indices.Clone();
        public int Length => _indices.Length;

        public GH_Path AppendElement(int element) => new GH_Path(_indices.Concat(new[] { element }).ToArray(), true);
        public GH_Path PrependElement(int element) => new GH_Path(new[] { element }.Concat(_indices).ToArray(), true);
        public GH_Path CullElement() => new GH_Path(_indices.Take(Math.Max(0, _indices.Length - 1)).ToArray(), true);
        public GH_Path CullFirstElement() => new GH_Path(_indices.Skip(1).ToArray(), true);
        public bool IsCoincident(GH_Path other) => other is not null && _indices.SequenceEqual(other._indices);

        public int CompareTo(GH_Path other)
        {
            if (other is null) return 1;
            int n = Math.Min(_indices.Length, other._indices.Length);
            for (int i = 0; i < n; i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public override bool Equals(object obj) => obj is GH_Path p && IsCoincident(p);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public static bool operator ==(GH_Path a, GH_Path b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
        public string ToString(bool includeBrackets) => includeBrackets ? ToString() : string.Join(";", _indices);
    }

    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(int index);
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Flatten(GH_Path path = null);
    }

    /// <summary>A tree of goo: branches kept sorted by path.</summary>
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _data = new SortedList<GH_Path, List<T>>();

        public GH_Structure() { }
        public GH_Structure(GH_Structure<T> other, bool shallowCopy)
        {
            foreach (var kv in other._data)
                _data.Add(new GH_Path(kv.Key), kv.Value.Select(x => shallowCopy || x == null ? x : (T)x.Duplicate()).ToList());
        }

        public IList<GH_Path> Paths => _data.Keys;
        public IList<List<T>> Branches => _data.Values;
        public int PathCount => _data.Count;
        public int DataCount => _data.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public T get_FirstItem(bool skipNulls) => AllData(skipNulls).OfType<T>().FirstOrDefault();

        public List<T> get_Branch(GH_Path path) => _data.TryGetValue(path, out var b) ? b : null;
        public List<T> get_Branch(int index) => _data.Values[index];
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        IList IGH_Structure.get_Branch(int index) => get_Branch(index);
        public List<T> get_DataList(GH_Path path) => _data.TryGetValue(path, out var b) ? b : null;
        public bool PathExists(GH_Path path) => path is not null && _data.ContainsKey(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_data.TryGetValue(path, out var b)) { b = new List<T>(); _data.Add(new GH_Path(path), b); }
            return b;
        }
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) { var b = EnsurePath(path); if (data != null) b.AddRange(data); }
        public void Insert(T data, GH_Path path, int index)
        {
            var b = EnsurePath(path);
            while (b.Count < index) b.Add(default);
            b.Insert(index, data);
        }
        public bool RemovePath(GH_Path path) => path is not null && _data.Remove(path);

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => _data.Values.SelectMany(b => b).Where(x => !skipNulls || x != null).Cast<IGH_Goo>();
        public List<T> FlattenData() => _data.Values.SelectMany(b => b).ToList();
        public IEnumerator<T> GetEnumerator() => _data.Values.SelectMany(b => b).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public GH_Structure<T> ShallowDuplicate() => new GH_Structure<T>(this, true);

        /// <summary>Every item gets a branch of its own: {path;index}; the mode says whether nulls and empty lists stay.</summary>
        public void Graft(GH_GraftMode mode)
        {
            var old = _data.ToList();
            _data.Clear();
            foreach (var kv in old)
            {
                if (kv.Value.Count == 0 && mode.HasFlag(GH_GraftMode.GraftEmptyLists)) EnsurePath(kv.Key);
                for (int i = 0; i < kv.Value.Count; i++)
                    if (kv.Value[i] != null || mode.HasFlag(GH_GraftMode.GraftNullItems)) Append(kv.Value[i], kv.Key.AppendElement(i));
            }
        }

        public void Flatten(GH_Path path = null)
        {
            var all = _data.Values.SelectMany(b => b).ToList();
            _data.Clear();
            AppendRange(all, path ?? new GH_Path(0));
        }

        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }

}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    /// <summary>A tree of plain values.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly SortedList<GH_Path, List<T>> _data = new SortedList<GH_Path, List<T>>();
        public DataTree() { }

        public IList<GH_Path> Paths => _data.Keys;
        public bool PathExists(GH_Path path) => _data.ContainsKey(path);
        public List<T> EnsurePath(GH_Path path)
        {
            if (!_data.TryGetValue(path, out var b)) { b = new List<T>(); _data.Add(new GH_Path(path), b); }
            return b;
        }
        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        /// <summary>
        /// Branch by index is reachable here only through IGH_DataTree, whereas Grasshopper's
        /// DataTree also offers it as a public method.
        /// </summary>
        IList IGH_DataTree.Branch(int index) => _data.Values[index];
    }
}
