// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data, Grasshopper.DataTree), written
// for this project: paths, goo structures and plain-value trees, no more than the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;1}.</summary>
    public class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }

        public int[] Indices { get; }

        public bool Equals(GH_Path other) => other != null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (hash, index) => hash * 31 + index);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>What the host reads of any tree of goo.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>A tree of goo: one list of items for each path, in the order the paths were made.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> paths = new List<GH_Path>();
        private readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths => paths;
        public int PathCount => paths.Count;
        public IList<List<T>> Branches => branches;
        private List<T> EnsurePath(GH_Path path)
        {
            int index = paths.IndexOf(path);
            if (index >= 0) return branches[index];
            paths.Add(path);
            branches.Add(new List<T>());
            return branches[branches.Count - 1];
        }

        public void Append(T data) => Append(data, new GH_Path(0));
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public bool PathExists(GH_Path path) => paths.Contains(path);

        /// <summary>The branch at the path, or null where there is none.</summary>
        public IList get_Branch(GH_Path path)
        {
            int index = paths.IndexOf(path);
            return index < 0 ? null : branches[index];
        }

        public List<T> get_DataList(GH_Path path)
        {
            int index = paths.IndexOf(path);
            return index < 0 ? new List<T>() : new List<T>(branches[index]);
        }

        public IEnumerable<T> AllData(bool skipNulls) => branches.SelectMany(branch => branch).Where(item => !skipNulls || item != null);
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();
    }
}

namespace Grasshopper
{
    /// <summary>What the host reads of a tree of plain values.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList Branch(GH_Path path);
    }

    /// <summary>A tree of plain values, which the host wraps into goo when it is set on an output.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly List<GH_Path> paths = new List<GH_Path>();
        private readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths => paths;

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>The branch at the path, or null where there is none.</summary>
        public List<T> Branch(GH_Path path)
        {
            int index = paths.IndexOf(path);
            return index < 0 ? null : branches[index];
        }
        IList IGH_DataTree.Branch(GH_Path path) => Branch(path);

        private List<T> EnsurePath(GH_Path path)
        {
            if (Branch(path) == null)
            {
                paths.Add(path);
                branches.Add(new List<T>());
            }
            return Branch(path);
        }
    }
}
