// Stand-in for Grasshopper's goo types (Grasshopper.Kernel.Types), written for this project: each
// goo wraps one value, and GH_Convert does the conversions that Grasshopper makes between them.
using System;
using System.Globalization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Each goo wraps one value. CastFrom unwraps incoming goo through ScriptVariable and converts
    /// the value with GH_Convert.TryCast. TryConvert builds a new goo of the requested type or
    /// casts out a plain value, and ToGoo picks the goo class from the value's runtime type.
    /// </summary>
    public interface IGH_Goo
    {
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }
        protected GH_Goo(T value) { Value = value; }

        public T Value { get; set; }

        public bool CastFrom(object source)
        {
            if (!GH_Convert.TryCast(source is IGH_Goo goo ? goo.ScriptVariable() : source, out T value)) return false;
            Value = value;
            return true;
        }

        public bool CastTo<Q>(out Q target) => GH_Convert.TryCast(Value, out target);
        public object ScriptVariable() => Value;
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public class GH_String : GH_Goo<string> { public GH_String() { } public GH_String(string value) : base(value) { } }
    public class GH_Integer : GH_Goo<int> { public GH_Integer() { } public GH_Integer(int value) : base(value) { } }
    public class GH_Number : GH_Goo<double> { public GH_Number() { } public GH_Number(double value) : base(value) { } }
    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean() { } public GH_Boolean(bool value) : base(value) { } }
    public class GH_Interval : GH_Goo<Interval> { public GH_Interval() { } public GH_Interval(Interval value) : base(value) { } }
    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper() { } public GH_ObjectWrapper(object value) : base(value) { } }
    public class GH_Point : GH_Goo<Point3d>, IGH_GeometricGoo { public GH_Point() { } public GH_Point(Point3d value) : base(value) { } }
    public class GH_Vector : GH_Goo<Vector3d>, IGH_GeometricGoo { public GH_Vector() { } public GH_Vector(Vector3d value) : base(value) { } }
    public class GH_Plane : GH_Goo<Plane>, IGH_GeometricGoo { public GH_Plane() { } public GH_Plane(Plane value) : base(value) { } }
    public class GH_Line : GH_Goo<Line>, IGH_GeometricGoo { public GH_Line() { } public GH_Line(Line value) : base(value) { } }
    public class GH_Curve : GH_Goo<Curve>, IGH_GeometricGoo { public GH_Curve() { } public GH_Curve(Curve value) : base(value) { } }
    public class GH_Surface : GH_Goo<Surface>, IGH_GeometricGoo { public GH_Surface() { } public GH_Surface(Surface value) : base(value) { } }
    public class GH_Brep : GH_Goo<Brep>, IGH_GeometricGoo { public GH_Brep() { } public GH_Brep(Brep value) : base(value) { } }
    public class GH_Mesh : GH_Goo<Mesh>, IGH_GeometricGoo { public GH_Mesh() { } public GH_Mesh(Mesh value) : base(value) { } }
    public class GH_SubD : GH_Goo<SubD>, IGH_GeometricGoo { public GH_SubD() { } public GH_SubD(SubD value) : base(value) { } }

    /// <summary>The conversions Grasshopper makes when data flows into and out of a component.</summary>
    public static class GH_Convert
    {
        /// <summary>Converts a plain value: numbers and integers into each other (rounding), anything to
        /// text, text to numbers and booleans, a one-face Brep to its surface, and a value to any type
        /// it already is.</summary>
        public static bool TryCast<Q>(object value, out Q target)
        {
            target = default;
            object result = value;
            var type = typeof(Q);
            if (value is Q same) { target = same; return true; }
            if (value == null) return false;
            if (type == typeof(string)) result = Convert.ToString(value, CultureInfo.InvariantCulture);
            else if (type == typeof(double) && (value is int || value is string)) result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            else if (type == typeof(int) && (value is double || value is string)) result = (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else if (type == typeof(bool) && value is string text && bool.TryParse(text, out bool flag)) result = flag;
            else if (type == typeof(bool) && (value is int || value is double)) result = Convert.ToDouble(value) != 0;
            else if (type == typeof(Surface) && value is Brep brep && brep.Faces.Count == 1) result = brep.Faces[0];
            else return false;
            target = (Q)result;
            return true;
        }

        /// <summary>Converts goo into the type a component asks for: another goo type or a plain value.</summary>
        public static bool TryConvert<Q>(IGH_Goo goo, out Q target)
        {
            target = default;
            if (goo is Q same) { target = same; return true; }
            if (goo == null) return false;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(Q)) && !typeof(Q).IsInterface && !typeof(Q).IsAbstract)
            {
                var converted = (IGH_Goo)Activator.CreateInstance(typeof(Q));
                if (!converted.CastFrom(goo)) return false;
                target = (Q)converted;
                return true;
            }
            return goo.CastTo(out target);
        }

        /// <summary>Wraps a plain value in the goo that matches its type.</summary>
        public static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string text: return new GH_String(text);
                case int integer: return new GH_Integer(integer);
                case double number: return new GH_Number(number);
                case bool flag: return new GH_Boolean(flag);
                case Interval interval: return new GH_Interval(interval);
                case Point3d point: return new GH_Point(point);
                case Vector3d vector: return new GH_Vector(vector);
                case Plane plane: return new GH_Plane(plane);
                case Line line: return new GH_Line(line);
                case Curve curve: return new GH_Curve(curve);
                case Brep brep: return new GH_Brep(brep);
                case Surface surface: return new GH_Surface(surface);
                case Mesh mesh: return new GH_Mesh(mesh);
                case SubD subD: return new GH_SubD(subD);
                default: return new GH_ObjectWrapper(value);
            }
        }
    }
}
