// BrireMex runner: plays Grasshopper's part for the BrireMex plug-in on a machine without Rhino.
// It loads BrireMex.dll from its own folder as Grasshopper loads a .gha and finds the components.
//   --list           prints each component with its inputs and outputs.
//   DEFINITION-FILE  solves the file's lines in order and prints each component's messages and outputs.
// A definition line is `id: Component Input=value Input=value ...`; blank lines and # lines are skipped.
// The component goes by class name, an input by name or nickname. Tokens split on spaces outside double
// quotes ("Boundary Curve"=... or T="a b"). A value is items split by '|'; an item may start with {i;j}
// to put it and the items after it on that path (default {0}). A value @id.Output wires the whole tree
// of an earlier line's output. Items are read by the input's type (Reader.cs): number, integer, boolean
// and text as written; interval a,b; point, vector and plane (its origin) x,y,z; line x,y,z;x,y,z;
// curve x,y,z;x,y,z;... (closed when the last point repeats the first); Brep, surface and mesh a planar
// polygon x,y,z;... (a Brep also box:x,y,z;x,y,z, two opposite corners); a geometry or generic input takes text:VALUE@x,y,z (a TextEntity), a point, a
// curve, a number or else text. Relative file paths are passed as written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: BrireMex.Runner --list | DEFINITION-FILE");
            return 2;
        }
        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "BrireMex.dll"));
        var components = assembly.GetTypes()
            .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .OrderBy(t => t.FullName)
            .ToDictionary(t => t.Name);
        if (args[0] == "--list")
        {
            foreach (var type in components.Values) List(type);
            return 0;
        }
        return Solve(File.ReadAllLines(args[0]), components);
    }

    static void List(Type type)
    {
        var component = (GH_Component)Activator.CreateInstance(type);
        Console.WriteLine($"{type.Name}  \"{component.Name}\" ({component.NickName})  {component.Category} > {component.SubCategory}");
        foreach (var param in component.Params.Input) Console.WriteLine("  in  " + Describe(param));
        foreach (var param in component.Params.Output) Console.WriteLine("  out " + Describe(param));
    }

    static string Describe(IGH_Param param) =>
        $"{param.Name} ({param.NickName})  {param.Access}  {param.Type.Name}{(param.Optional ? "  optional" : "")}";

    static int Solve(string[] lines, Dictionary<string, Type> components)
    {
        var solved = new Dictionary<string, GH_Component>();
        int failures = 0;
        for (int n = 1; n <= lines.Length; n++)
        {
            string line = lines[n - 1].Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try
            {
                int colon = line.IndexOf(':');
                if (colon < 0) throw new FormatException("expected `id: Component Input=value ...`");
                string id = line.Substring(0, colon).Trim();
                var tokens = Tokens(line.Substring(colon + 1));
                if (tokens.Count == 0 || !components.TryGetValue(tokens[0], out var type))
                    throw new FormatException($"unknown component '{tokens.FirstOrDefault()}'");
                var component = (GH_Component)Activator.CreateInstance(type);
                foreach (string token in tokens.Skip(1))
                {
                    int eq = token.IndexOf('=');
                    if (eq < 0) throw new FormatException($"expected Input=value, got '{token}'");
                    string name = token.Substring(0, eq).Trim('"'), value = token.Substring(eq + 1).Trim('"');
                    var input = Find(component.Params.Input, name)
                        ?? throw new FormatException($"{type.Name} has no input '{name}'");
                    if (value.StartsWith("@")) Wire(input, value.Substring(1), solved);
                    else Fill(input, value);
                }
                component.ComputeData();
                solved[id] = component;
                Print(id, component);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error: line {n}: {(ex is FormatException ? "" : ex.GetType().Name + ": ")}{ex.Message}");
                failures++;
            }
        }
        return failures == 0 ? 0 : 1;
    }

    // Splits on spaces outside double quotes; the quotes stay in the token.
    static List<string> Tokens(string text)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool quoted = false;
        foreach (char c in text + " ")
        {
            if (c == '"') quoted = !quoted;
            if (c == ' ' && !quoted)
            {
                if (current.Length > 0) tokens.Add(current.ToString());
                current.Clear();
            }
            else current.Append(c);
        }
        return tokens;
    }

    static IGH_Param Find(List<IGH_Param> parameters, string name) =>
        parameters.FirstOrDefault(p => p.Name == name) ?? parameters.FirstOrDefault(p => p.NickName == name);

    static void Wire(IGH_Param input, string source, Dictionary<string, GH_Component> solved)
    {
        int dot = source.IndexOf('.');
        if (dot < 0) throw new FormatException($"expected @id.Output, got '@{source}'");
        string id = source.Substring(0, dot), name = source.Substring(dot + 1);
        if (!solved.TryGetValue(id, out var upstream)) throw new FormatException($"unknown upstream id '{id}'");
        var output = Find(upstream.Params.Output, name) ?? throw new FormatException($"'{id}' has no output '{name}'");
        foreach (var path in output.VolatileData.Paths)
            foreach (var goo in output.VolatileData.get_Branch(path)) Add(input, path, goo);
    }

    static void Fill(IGH_Param input, string value)
    {
        var path = new GH_Path(0);
        foreach (string part in value.Split('|'))
        {
            string item = part;
            object data;
            try
            {
                if (item.StartsWith("{") && item.Contains('}'))
                {
                    int close = item.IndexOf('}');
                    path = new GH_Path(item.Substring(1, close - 1).Split(';').Select(i => int.Parse(i, Inv)).ToArray());
                    item = item.Substring(close + 1);
                }
                data = Reader.Read(input.Type, item);
            }
            catch (Exception ex)
            {
                throw new FormatException($"{input.Name}: '{part}': {(ex is FormatException ? "" : ex.GetType().Name + ": ")}{ex.Message}");
            }
            if (Add(input, path, data) == null)
                throw new FormatException($"{input.Name}: '{item}' does not convert to {input.Type.Name}");
        }
    }

    // Appends the data to the input's branch at the path and returns the goo it became.
    static object Add(IGH_Param input, GH_Path path, object data)
    {
        int index = input.VolatileData.get_Branch(path)?.Count ?? 0;
        input.AddVolatileData(path, index, data);
        return input.VolatileData.get_Branch(path)[index];
    }

    static void Print(string id, GH_Component component)
    {
        Console.WriteLine($"{id}: {component.GetType().Name}");
        foreach (var level in new[] { GH_RuntimeMessageLevel.Remark, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
            foreach (string message in component.RuntimeMessages(level)) Console.WriteLine($"  {level}: {message}");
        foreach (var output in component.Params.Output)
        {
            Console.WriteLine($"  {output.Name}");
            var tree = output.VolatileData;
            foreach (var path in tree.Paths)
            {
                var branch = tree.get_Branch(path);
                for (int i = 0; i < branch.Count; i++)
                {
                    string text;
                    try { text = Show(((IGH_Goo)branch[i])?.ScriptVariable()); }
                    catch (Exception ex) { text = $"(not printable: {ex.GetType().Name}: {ex.Message})"; }
                    text = text.TrimEnd().Replace("\r", "");
                    if (text.Contains('\n')) text = "\n      " + text.Replace("\n", "\n      ");
                    else text = " " + text;
                    Console.WriteLine($"    {path} [{i}]{text}");
                }
            }
        }
    }

    static string Show(object value) => value switch
    {
        null => "null",
        string text => text,
        double number => Num(number),
        Interval interval => $"interval {Num(interval.T0)},{Num(interval.T1)}",
        Point3d point => "point " + Xyz(point),
        Vector3d vector => "vector " + Xyz(vector),
        Plane plane => $"plane origin {Xyz(plane.Origin)} normal {Xyz(plane.ZAxis)}",
        Line line => $"line {Xyz(line.From)} to {Xyz(line.To)}",
        Curve curve => $"curve {(curve.IsClosed ? "closed" : "open")} {string.Join(" ", curve.ToNurbsCurve().Points.Select(p => Xyz(p.Location)))}",
        Brep brep => $"brep faces {brep.Faces.Count} edges {brep.Edges.Count()} area {Num(brep.GetArea())}",
        Surface surface => "surface corners " + string.Join(" ", Corners(surface).Select(Xyz)),
        Mesh mesh => $"mesh vertices {mesh.Vertices.Count} faces {mesh.Faces.Count}",
        SubD subD => "subd " + Box(subD.GetBoundingBox(true)),
        TextEntity entity => $"text \"{entity.PlainText}\" at {Xyz(entity.Plane.Origin)}",
        IDictionary dictionary => "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => $"{k}: {Show(dictionary[k])}")) + "}",
        _ => Convert.ToString(value, Inv),
    };

    static IEnumerable<Point3d> Corners(Surface surface)
    {
        Interval u = surface.Domain(0), v = surface.Domain(1);
        return new[] { surface.PointAt(u.T0, v.T0), surface.PointAt(u.T1, v.T0), surface.PointAt(u.T1, v.T1), surface.PointAt(u.T0, v.T1) };
    }

    static string Box(BoundingBox box) => $"box {Xyz(box.Min)} to {Xyz(box.Max)}";

    static string Xyz(Point3d point) => $"{Num(point.X)},{Num(point.Y)},{Num(point.Z)}";

    static string Xyz(Vector3d vector) => $"{Num(vector.X)},{Num(vector.Y)},{Num(vector.Z)}";

    static string Num(double number) => Math.Round(number, 6).ToString(Inv);
}
