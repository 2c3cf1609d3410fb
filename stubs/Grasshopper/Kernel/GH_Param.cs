// Stand-in for Grasshopper's parameters (Grasshopper.Kernel, Grasshopper.Kernel.Parameters), written
// for this project: a parameter holds its defaults and its volatile data as goo of one type.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        /// <summary>The goo type that the parameter holds.</summary>
        Type Type { get; }
        IGH_Structure VolatileData { get; }
        void AddVolatileData(GH_Path path, int index, object data);
    }

    /// <summary>The host's hold on a parameter: it names it, gives it defaults and collects or clears its data.</summary>
    internal interface IGH_HostedParam
    {
        void Setup(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<object> defaults);
        void CollectData();
        void ClearData();
    }

    public class GH_Param<T> : IGH_Param, IGH_HostedParam where T : class, IGH_Goo
    {
        private GH_Structure<T> volatileData = new GH_Structure<T>();
        private readonly List<T> persistentData = new List<T>();

        public string Name { get; private set; }
        public string NickName { get; private set; }
        public string Description { get; private set; }
        public GH_ParamAccess Access { get; private set; }
        public bool Optional { get; set; }
        public Type Type => typeof(T);
        public IGH_Structure VolatileData => volatileData;

        /// <summary>Puts the data, converted to this parameter's goo, at that index of the branch.</summary>
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            if (!volatileData.PathExists(path)) volatileData.AppendRange(new T[0], path);
            var branch = (List<T>)volatileData.get_Branch(path);
            while (branch.Count <= index) branch.Add(null);
            branch[index] = ToGoo(data);
        }

        void IGH_HostedParam.Setup(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<object> defaults)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
            foreach (var value in defaults) persistentData.Add(ToGoo(value));
        }

        /// <summary>An input with no data takes its defaults, as an unwired Grasshopper input does.</summary>
        void IGH_HostedParam.CollectData()
        {
            if (volatileData.PathCount == 0 && persistentData.Count > 0)
                volatileData.AppendRange(persistentData, new GH_Path(0));
        }

        void IGH_HostedParam.ClearData() => volatileData = new GH_Structure<T>();

        private static T ToGoo(object data)
        {
            if (data is T goo) return goo;
            if (typeof(T).IsInterface) return GH_Convert.ToGoo(data) as T;
            var converted = (T)Activator.CreateInstance(typeof(T));
            return converted.CastFrom(data) ? converted : null;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_Param<GH_Number> { }
    public class Param_Integer : GH_Param<GH_Integer> { }
    public class Param_String : GH_Param<GH_String> { }
    public class Param_Boolean : GH_Param<GH_Boolean> { }
    public class Param_Interval : GH_Param<GH_Interval> { }
    public class Param_Point : GH_Param<GH_Point> { }
    public class Param_Vector : GH_Param<GH_Vector> { }
    public class Param_Plane : GH_Param<GH_Plane> { }
    public class Param_Line : GH_Param<GH_Line> { }
    public class Param_Curve : GH_Param<GH_Curve> { }
    public class Param_Surface : GH_Param<GH_Surface> { }
    public class Param_Brep : GH_Param<GH_Brep> { }
    public class Param_Mesh : GH_Param<GH_Mesh> { }
    public class Param_SubD : GH_Param<GH_SubD> { }
    public class Param_Geometry : GH_Param<IGH_GeometricGoo> { }
    public class Param_GenericObject : GH_Param<IGH_Goo> { }
}
