// Data jobs that need no geometry kernel, solved through ComputeData as Grasshopper solves them:
// TextDispatch and BipartiteGraph; the shared Host helper for all the data-component tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrireMex.Data;
using BrireMex.Topo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace BrireMex.Tests.DataComponents
{
    /// <summary>Plays the host: feeds inputs, wires outputs to inputs and reads outputs back.</summary>
    internal static class Host
    {
        /// <summary>
        /// Shorthand for the single-branch case: every item goes onto path {0}, where a component
        /// reading one flat list finds its data.
        /// </summary>
        public static void Set(GH_Component c, int input, params object[] items) => SetAt(c, input, new GH_Path(0), items);

        /// <summary>
        /// Feeds one branch of an input directly, without a wire. Calling it with different paths
        /// on the same input builds a tree, as the TextDispatch test does to give each path its own
        /// gates.
        /// </summary>
        public static void SetAt(GH_Component c, int input, GH_Path path, params object[] items)
        {
            // Each item's place in the argument list becomes its index in the branch, so the order
            // of the call is the order of the list the component reads.
            for (int i = 0; i < items.Length; i++) c.Params.Input[input].AddVolatileData(path, i, items[i]);
        }

        /// <summary>Copies an upstream output's whole tree into a downstream input, as a wire does.</summary>
        public static void Wire(GH_Component from, int output, GH_Component to, int input)
        {
            // Paths and indices are copied as they are, so the downstream input sees the same tree
            // shape as the upstream output. Nothing is grafted or flattened.
            var tree = from.Params.Output[output].VolatileData;
            foreach (var path in tree.Paths)
            {
                var branch = tree.get_Branch(path);
                for (int i = 0; i < branch.Count; i++) to.Params.Input[input].AddVolatileData(path, i, branch[i]);
            }
        }

        /// <summary>
        /// Flattens the output tree in path order and unwraps each goo through ScriptVariable. The
        /// cast from object is an unboxing for value types, so T must be the exact unwrapped type,
        /// such as Point3d for a point output, or it throws.
        /// </summary>
        public static List<T> All<T>(GH_Component c, int output) =>
            c.Params.Output[output].VolatileData.AllData(true).Select(goo => (T)goo.ScriptVariable()).ToList();

        /// <summary>
        /// The params are the path's indices, so Branch&lt;bool&gt;(c, 0, 1) reads branch {1} of
        /// output 0. A path the output lacks gives a null branch, and Cast then throws.
        /// </summary>
        public static List<T> Branch<T>(GH_Component c, int output, params int[] path) =>
            c.Params.Output[output].VolatileData.get_Branch(new GH_Path(path)).Cast<IGH_Goo>().Select(goo => (T)goo.ScriptVariable()).ToList();

        /// <summary>
        /// Uses GH_Path's own text form, such as {0} or {0;1}, which the tests compare against
        /// literals.
        /// </summary>
        public static List<string> Paths(GH_Component c, int output) =>
            c.Params.Output[output].VolatileData.Paths.Select(p => p.ToString()).ToList();

        /// <summary>
        /// Only error-level messages; the tests read warnings and remarks separately through
        /// RuntimeMessages.
        /// </summary>
        public static IList<string> Errors(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error);

        /// <summary>
        /// Resolves data files against the directory the test assembly runs from, not the working
        /// directory.
        /// </summary>
        public static string Data(string file) => Path.Combine(AppContext.BaseDirectory, "data", file);

        /// <summary>
        /// An absolute distance tolerance of 1e-9. The message shows both points when the check
        /// fails.
        /// </summary>
        public static void Near(Point3d expected, Point3d actual) =>
            Assert.True(expected.DistanceTo(actual) < 1e-9, $"expected {expected}, got {actual}");
    }

    public class DataComponentsTests
    {
        [Fact]
        public void TextDispatch_PairsCharactersWithGatesPerPath()
        {
            var c = new TextDispatch();
            Host.Set(c, 0, "ABA", "BB", "A B A");
            Host.SetAt(c, 1, new GH_Path(0), "A");
            Host.SetAt(c, 1, new GH_Path(1), "B", "");   // "" tests the length instead
            Host.SetAt(c, 1, new GH_Path(2), "Z");       // no gate on {2}: every text passes
            Host.SetAt(c, 2, new GH_Path(0), 2);
            Host.SetAt(c, 2, new GH_Path(1), 1, 4);
            Host.SetAt(c, 2, new GH_Path(3), 1);         // no character on {3}: no branch
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            Assert.Equal(new[] { "{0}", "{1}", "{2}" }, Host.Paths(c, 0));
            // On {0}, ABA and A B A each hold A twice, matching gate 2, while BB holds none.
            Assert.Equal(new[] { true, false, true }, Host.Branch<bool>(c, 0, 0));
            // On {1} only A B A passes both pairs: it holds a B and is 5 long against the length
            // gate of 4. ABA (3 long) and BB (2 long) fall short of that gate.
            Assert.Equal(new[] { false, false, true }, Host.Branch<bool>(c, 0, 1));
            Assert.Equal(new[] { true, true, true }, Host.Branch<bool>(c, 0, 2));

            // Character is optional: without it each gate is a minimum length.
            var d = new TextDispatch();
            Assert.True(d.Params.Input[1].Optional);
            Host.Set(d, 0, "ABA", "BB");
            // Gate 3 sits on {0} with no character paired to it. ABA is 3 long and passes; BB is
            // only 2 long and fails.
            Host.Set(d, 2, 3);
            d.ComputeData();
            Assert.Equal(new[] { true, false }, Host.Branch<bool>(d, 0, 0));
        }

        [Fact]
        public void BipartiteGraph_SplitsSquareAndSkipsUnmatchedEdge()
        {
            Point3d p0 = new Point3d(0, 0, 0), p1 = new Point3d(1, 0, 0), p2 = new Point3d(1, 1, 0), p3 = new Point3d(0, 1, 0);
            var lone = new Point3d(5, 5, 0);
            var c = new BipartiteGraph();
            Host.Set(c, 0, p0, p1, p2, p3, lone);
            // The fifth line ends at (9, 9, 9), which is none of the points, so it joins no pair
            // of nodes. The test expects one warning for it and no error.
            Host.Set(c, 1, new Line(p0, p1), new Line(p1, p2), new Line(p2, p3), new Line(p3, p0), new Line(p0, new Point3d(9, 9, 9)));
            c.ComputeData();

            Assert.Empty(Host.Errors(c));
            Assert.Single(c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // The 4-cycle colours alternately: p0 and p2 fall on one side, p1 and p3 on the other.
            // The lone point touches no edge and is expected in the first output, after the
            // square's points in input order.
            Assert.Equal(new[] { p0, p2, lone }, Host.All<Point3d>(c, 0));
            Assert.Equal(new[] { p1, p3 }, Host.All<Point3d>(c, 1));
        }

        [Fact]
        public void BipartiteGraph_OddCycleEmptiesBothOutputs()
        {
            Point3d p0 = new Point3d(0, 0, 0), p1 = new Point3d(1, 0, 0), p2 = new Point3d(0, 1, 0);
            var c = new BipartiteGraph();
            Host.Set(c, 0, p0, p1, p2);
            Host.Set(c, 1, new Line(p0, p1), new Line(p1, p2), new Line(p2, p0));
            c.ComputeData();

            // A triangle cannot be two-coloured. The test expects exactly these two messages, in
            // this order, and nothing in either output.
            Assert.Equal(new[] { "冲突：节点1和2类型相同但相邻", "非二分图结构，无法分类" }, Host.Errors(c));
            Assert.Empty(Host.All<Point3d>(c, 0));
            Assert.Empty(Host.All<Point3d>(c, 1));
        }
    }
}
