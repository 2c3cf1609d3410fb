// Part of the stand-in for RhinoCommon (Rhino's geometry SDK) written for this project; it is not
// the real library. RhinoDoc.ActiveDoc is one in-memory document with an absolute tolerance of
// 0.001; its DimStyles and InstanceDefinitions tables work (plain lists). RhinoObject and
// TextObject are plain data holders.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        private RhinoDoc()
        {
        }

        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance => 0.001;

        public DimStyleTable DimStyles { get; } = new DimStyleTable();

        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
    }
}

namespace Rhino.DocObjects
{
    // An object in a document, holding its geometry.
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry)
        {
            Geometry = geometry;
        }

        public GeometryBase Geometry { get; }
    }

    public class TextObject : RhinoObject
    {
        internal TextObject(TextEntity text) : base(text)
        {
        }

        public TextEntity TextGeometry => (TextEntity)Geometry;
    }

    // A block definition: the objects it is made of.
    public class InstanceDefinition
    {
        private readonly RhinoObject[] objects;

        internal InstanceDefinition(IEnumerable<RhinoObject> objects)
        {
            this.objects = objects.ToArray();
        }

        public Guid Id { get; } = Guid.NewGuid();

        public RhinoObject[] GetObjects() => (RhinoObject[])objects.Clone();
    }
}

namespace Rhino.DocObjects.Tables
{
    // The document's dimension styles; names are compared ignoring case, as Rhino does.
    public class DimStyleTable
    {
        private readonly List<DimensionStyle> styles = new List<DimensionStyle>();

        internal DimStyleTable()
        {
        }

        public DimensionStyle FindName(string name)
        {
            return styles.Find(style => string.Equals(style.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // Stores a copy of the style and returns its index; -1 when the name is empty or taken.
        public int Add(DimensionStyle dimstyle, bool reference)
        {
            if (dimstyle == null || string.IsNullOrEmpty(dimstyle.Name) || FindName(dimstyle.Name) != null) return -1;
            var stored = dimstyle.Duplicate();
            if (stored.Id == Guid.Empty || styles.Exists(style => style.Id == stored.Id)) stored.Id = Guid.NewGuid();
            stored.Index = styles.Count;
            styles.Add(stored);
            return stored.Index;
        }

        // Replaces the settings of the style with the given Id, which keeps its Id and Index.
        public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
        {
            int index = styles.FindIndex(style => style.Id == dimstyleId);
            if (newSettings == null || index < 0) return false;
            var stored = newSettings.Duplicate();
            stored.Id = dimstyleId;
            stored.Index = index;
            styles[index] = stored;
            return true;
        }

        // Nothing in the stand-in reads the current style, so this only checks the index.
        public bool SetCurrent(int index, bool quiet) => index >= 0 && index < styles.Count;
    }

    public class InstanceDefinitionTable
    {
        private readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        internal InstanceDefinitionTable()
        {
        }

        public InstanceDefinition this[int index] => definitions[index];

        public InstanceDefinition FindId(Guid id) => definitions.Find(definition => definition.Id == id);

        // Adds a definition made of copies of the geometry moved so that basePoint is the block's
        // origin, and returns its index. The name and description are not kept.
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry)
        {
            var move = Transform.Translation(Point3d.Origin - basePoint);
            definitions.Add(new InstanceDefinition(geometry.Select(item =>
            {
                var copy = item.Duplicate();
                copy.Transform(move);
                return new RhinoObject(copy);
            })));
            return definitions.Count - 1;
        }
    }
}
