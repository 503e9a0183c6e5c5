// Stand-in for Revit's API: the value types, enums, parameters and transactions of
// Autodesk.Revit.DB that the add-in calls, answering from a model held in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Doors = -2001000,
        OST_Rooms = -2001001,
        OST_MEPSpaces = -2001002,
        OST_Walls = -2000011,
    }

    public enum BuiltInParameter
    {
        ALL_MODEL_MARK = -1001000,
        ELEM_COMMENTS_PARAM = -1001001,
        FAMILY_LEVEL_PARAM = -1001002,
        PHASE_CREATED = -1001003,
    }

    public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Future, Temporary }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }
        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; internal set; }
        public XYZ Max { get; internal set; }

        internal bool Holds(XYZ p) =>
            p.X >= Min.X && p.X <= Max.X && p.Y >= Min.Y && p.Y <= Max.Y && p.Z >= Min.Z && p.Z <= Max.Z;
    }

    public class Location { }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class ProjectPosition
    {
        internal ProjectPosition(double elevation) { Elevation = elevation; }
        public double Elevation { get; }
    }

    /// <summary>The model's survey point is its origin, so a point's project elevation is its Z.</summary>
    public class ProjectLocation
    {
        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(point.Z);
    }

    public class Category
    {
        internal Category(BuiltInCategory builtInCategory) { BuiltInCategory = builtInCategory; }
        internal BuiltInCategory BuiltInCategory { get; }
        /// <summary>
        /// The name below drops the "OST_" prefix, so OST_MEPSpaces is named "MEPSpaces", where
        /// Revit names that category "Spaces".
        /// </summary>
        public ElementId Id => new ElementId(BuiltInCategory);
        // OST_Doors is named "Doors".
        public string Name => BuiltInCategory.ToString().Substring("OST_".Length);
        public bool HasMaterialQuantities =>
            BuiltInCategory != BuiltInCategory.OST_Rooms && BuiltInCategory != BuiltInCategory.OST_MEPSpaces;
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        // Parameters of these names answer get_Parameter(BuiltInParameter) and carry its id.
        internal static readonly Dictionary<string, BuiltInParameter> BuiltIns = new Dictionary<string, BuiltInParameter>
        {
            { "Mark", BuiltInParameter.ALL_MODEL_MARK },
            { "Comments", BuiltInParameter.ELEM_COMMENTS_PARAM },
            { "Level", BuiltInParameter.FAMILY_LEVEL_PARAM },
            { "Phase Created", BuiltInParameter.PHASE_CREATED },
        };

        private object _value;

        internal Parameter(Element element, string name, object value)
        {
            Element = element;
            Definition = new Definition(name);
            _value = value;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public ElementId Id => Element.Document.ParameterId(Definition.Name);
        public bool HasValue => _value != null;
        public string AsString() => _value as string;
        // An element id shows as the name of the element it names, as Revit shows a level.
        public string AsValueString() => _value is ElementId id ? Element.Document.GetElement(id)?.Name : _value?.ToString();
        public double AsDouble() => _value is double d ? d : 0;
        /// <summary>
        /// Both setters always store the value and return true, unlike Revit, which throws when no
        /// transaction is open and returns false when the value does not fit the parameter's
        /// storage type or the parameter is read-only.
        /// </summary>
        public bool Set(string value) { _value = value; return true; }
        public bool Set(double value) { _value = value; return true; }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly IEnumerable<Parameter> _parameters;
        internal ParameterSet(IEnumerable<Parameter> parameters) { _parameters = parameters; }
        public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
    }

    public class FamilyParameter { }

    public class ElementSet { }

    public class PhaseArray : IEnumerable
    {
        private readonly List<Phase> _phases = new List<Phase>();
        internal void Append(Phase phase) => _phases.Add(phase);
        public int Size => _phases.Count;
        public Phase this[int index] => _phases[index];
        public IEnumerator GetEnumerator() => _phases.GetEnumerator();
    }

    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();
        internal void Insert(Document document) => _documents.Add(document);
        internal Document First => _documents.Count == 0 ? null : _documents[0];
        public IEnumerator GetEnumerator() => _documents.GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private bool _started;
        private int _elementCount; // what the document held at Start

        public Transaction(Document document) { _document = document; }
        public Transaction(Document document, string name) : this(document) { }

        /// <summary>
        /// This Start accepts a transaction that has no name and one started while another is open
        /// on the document, overwriting OpenTransaction, unlike Revit, which throws in both cases;
        /// the name given to the constructor or to Start(string) is ignored.
        /// </summary>
        public void Start()
        {
            _started = true;
            _elementCount = _document.Elements.Count;
            _document.OpenTransaction = this;
        }

        public void Start(string name) => Start();

        /// <summary>
        /// This returns nothing, where Revit's Commit returns a TransactionStatus.
        /// </summary>
        public void Commit()
        {
            if (!_started)
                throw new InvalidOperationException("The transaction has not been started.");
            _started = false;
            _document.OpenTransaction = null;
        }

        // Discards what was added since Start: on Dispose, or by the host when a command returns
        // with the transaction still open.
        internal void RollBack()
        {
            _started = false;
            _document.Elements.RemoveRange(_elementCount, _document.Elements.Count - _elementCount);
            _document.OpenTransaction = null;
        }

        // As in Revit, disposing a transaction that is still open rolls it back.
        public void Dispose()
        {
            if (_started)
                RollBack();
        }
    }
}
