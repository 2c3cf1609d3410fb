// Stand-in for Grasshopper's component base (Grasshopper.Kernel.GH_Component), written for this
// project. It plays the host's part too: Params, ComputeData and RuntimeMessages let a runner or a
// test feed a component's inputs, solve it once and read its outputs and messages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Builds the component's input and output lists from its two Register methods during
    /// construction. ComputeData then plays out one solution: inputs collect their data or fall
    /// back to their defaults, and outputs are cleared. A required input left empty adds a Warning
    /// and stops the run. Otherwise SolveInstance runs inside a catch that turns any exception into
    /// an Error message, and RuntimeMessages reads these messages back by level.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Remark, Warning, Error }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(message => message.Level == level).Select(message => message.Text).ToList();

        /// <summary>Collects the inputs, solves once and keeps the outputs, as Grasshopper does when
        /// the component expires; a required input with no data gives a Warning and skips the solve,
        /// and an exception thrown by SolveInstance becomes an Error message.</summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (IGH_HostedParam input in Params.Input) input.CollectData();
            foreach (IGH_HostedParam output in Params.Output) output.ClearData();
            foreach (var input in Params.Input.Where(input => !input.Optional && !input.VolatileData.AllData(false).Any()))
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count > 0) return;
            try
            {
                // SolveInstance runs exactly once here, whatever the inputs' access and tree
                // shapes. Grasshopper instead calls it once per item or branch combination when
                // item or list inputs carry more data than a single call takes.
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
            }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> parameters;

            internal GH_ParamManager(List<IGH_Param> parameters) { this.parameters = parameters; }

            public IGH_Param this[int index] => parameters[index];

            private int Add<TParam>(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
                where TParam : IGH_Param, new()
            {
                var param = new TParam();
                ((IGH_HostedParam)param).Setup(name, nickname, description, access, defaults);
                parameters.Add(param);
                return parameters.Count - 1;
            }

            /// <summary>
            /// The angle parameter here is a plain number parameter with no degrees setting.
            /// Grasshopper's angle parameter can convert degrees to radians before the solve.
            /// </summary>
            public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add<Param_Number>(name, nickname, description, access, defaultValue);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Boolean>(name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
                Add<Param_Boolean>(name, nickname, description, access, defaultValue);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Integer>(name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
                Add<Param_Integer>(name, nickname, description, access, defaultValue);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Number>(name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
                Add<Param_Number>(name, nickname, description, access, defaultValue);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> defaultValues) =>
                Add<Param_Number>(name, nickname, description, access, defaultValues.Cast<object>().ToArray());
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_String>(name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<string> defaultValues) =>
                Add<Param_String>(name, nickname, description, access, defaultValues.Cast<object>().ToArray());
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Interval>(name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval defaultValue) =>
                Add<Param_Interval>(name, nickname, description, access, defaultValue);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Point>(name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Vector>(name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Plane>(name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane defaultValue) =>
                Add<Param_Plane>(name, nickname, description, access, defaultValue);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Line>(name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Curve>(name, nickname, description, access);
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Surface>(name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Brep>(name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Mesh>(name, nickname, description, access);
            public int AddSubDParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_SubD>(name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_Geometry>(name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add<Param_GenericObject>(name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters) { }
        }
    }
}
