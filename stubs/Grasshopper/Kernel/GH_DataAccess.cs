// Stand-in for Grasshopper's data access (Grasshopper.Kernel.IGH_DataAccess), written for this
// project: it hands a solving component its inputs, converted as Grasshopper converts them, and
// takes its outputs, wrapping plain values in the goo of the output's type.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Components read their inputs by index or by name and write their outputs by index.
    /// GH_DataAccess serves these calls against the component's parameters, converting goo through
    /// GH_Convert and adding an Error message for each item that fails. Outputs go through
    /// AddVolatileData, so the output parameter wraps each value.
    /// </summary>
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        public GH_DataAccess(GH_Component component) { this.component = component; }

        private IGH_Param Input(string name) =>
            component.Params.Input.First(param => param.Name == name || param.NickName == name);

        public bool GetData<T>(string name, ref T destination) => GetData(component.Params.Input.IndexOf(Input(name)), ref destination);
        public bool GetDataList<T>(string name, List<T> list) => GetDataList(component.Params.Input.IndexOf(Input(name)), list);
        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo =>
            GetDataTree(component.Params.Input.IndexOf(Input(name)), out tree);

        /// <summary>An item input gets the first item of its first branch.</summary>
        public bool GetData<T>(int index, ref T destination)
        {
            // Only the first item of the first branch is read, and any further items or branches
            // are ignored; Grasshopper would feed each one to a further solve.
            var data = component.Params.Input[index].VolatileData;
            if (data.Paths.Count == 0 || data.get_Branch(data.Paths[0]).Count == 0) return false;
            if (!Convert((IGH_Goo)data.get_Branch(data.Paths[0])[0], out T value)) return false;
            destination = value;
            return true;
        }

        /// <summary>A list input gets its first branch.</summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = component.Params.Input[index].VolatileData;
            if (data.Paths.Count == 0) return false;
            var items = data.get_Branch(data.Paths[0]);
            if (items.Count == 0) return false;
            foreach (IGH_Goo goo in items)
                if (Convert(goo, out T value)) list.Add(value);
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            var data = component.Params.Input[index].VolatileData;
            tree = new GH_Structure<T>();
            foreach (var path in data.Paths)
            {
                var branch = new List<T>();
                foreach (IGH_Goo goo in data.get_Branch(path))
                    branch.Add(Convert(goo, out T value) ? value : default);
                tree.AppendRange(branch, path);
            }
            return true;
        }

        private bool Convert<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (GH_Convert.TryConvert(goo, out value)) return true;
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Data conversion failed from {goo.GetType().Name} to {typeof(T).Name}");
            return false;
        }

        public bool SetData(int index, object data)
        {
            component.Params.Output[index].AddVolatileData(new GH_Path(0), 0, data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = component.Params.Output[index];
            int i = 0;
            foreach (var item in data) output.AddVolatileData(new GH_Path(0), i++, item);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            foreach (var path in tree.Paths) SetBranch(index, path, tree.get_Branch(path));
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            foreach (var path in tree.Paths) SetBranch(index, path, tree.Branch(path));
            return true;
        }

        private void SetBranch(int index, GH_Path path, IList items)
        {
            var output = component.Params.Output[index];
            var existing = output.VolatileData.get_Branch(path);
            int start = existing == null ? 0 : existing.Count;
            for (int i = 0; i < items.Count; i++) output.AddVolatileData(path, start + i, items[i]);
        }
    }
}
