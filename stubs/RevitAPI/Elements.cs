// Stand-in for Revit's API: a document holding its elements in memory, and the element
// classes that the add-in reads, each answering from that model.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        private readonly List<string> _parameterNames = new List<string>();
        internal Transaction OpenTransaction;

        internal Document(string pathName) { PathName = pathName; }

        public string PathName { get; }
        public PhaseArray Phases { get; } = new PhaseArray();
        /// <summary>
        /// This is always the document's first view, not the view the user has active as in Revit.
        /// </summary>
        public View ActiveView => Elements.OfType<View>().FirstOrDefault();
        public ProjectLocation ActiveProjectLocation { get; } = new ProjectLocation();

        public Element GetElement(ElementId id) => Elements.FirstOrDefault(e => e.Id == id);

        internal T Add<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(Elements.Count + 1);
            element.UniqueId = Guid.NewGuid() + "-" + element.Id.IntegerValue.ToString("x8");
            Elements.Add(element);
            if (element is Phase phase)
                Phases.Append(phase);
            return element;
        }

        // Built-in parameters have their fixed ids; every other parameter name gets one id
        // per document, numbered apart from the element ids.
        internal ElementId ParameterId(string name)
        {
            if (Parameter.BuiltIns.TryGetValue(name, out BuiltInParameter builtIn))
                return new ElementId(builtIn);
            if (!_parameterNames.Contains(name))
                _parameterNames.Add(name);
            return new ElementId(-2 - _parameterNames.IndexOf(name));
        }
    }

    public class Element
    {
        internal readonly List<Parameter> ParameterList = new List<Parameter>();
        internal ElementId TypeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Document Document { get; internal set; }
        public virtual string Name { get; set; }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }
        public ParameterSet Parameters => new ParameterSet(ParameterList);

        public ElementId GetTypeId() => TypeId;
        public bool HasPhases() => CreatedPhaseId != ElementId.InvalidElementId;
        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            ParameterList.FirstOrDefault(p => p.Id == new ElementId(parameterId));
        public IList<Parameter> GetParameters(string name) => ParameterList.Where(p => p.Definition.Name == name).ToList();
        public Parameter LookupParameter(string name) => GetParameters(name).FirstOrDefault();
        /// <summary>
        /// Every element except a family instance has no box in this stub, whereas Revit gives
        /// model elements such as walls and rooms a bounding box.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;

        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => e is FamilyInstance fi && fi.Host == this && filter.PassesFilter(e))
                .Select(e => e.Id).ToList();

        public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
        {
            if (!HasPhases())
                return ElementOnPhaseStatus.None;
            List<ElementId> order = Document.Phases.Cast<Phase>().Select(p => p.Id).ToList();
            int at = order.IndexOf(phaseId), created = order.IndexOf(CreatedPhaseId), demolished = order.IndexOf(DemolishedPhaseId);
            if (at < created)
                return ElementOnPhaseStatus.Future;
            if (demolished >= 0 && at > demolished)
                return ElementOnPhaseStatus.Past;
            if (at == demolished)
                return created == demolished ? ElementOnPhaseStatus.Temporary : ElementOnPhaseStatus.Demolished;
            return at == created ? ElementOnPhaseStatus.New : ElementOnPhaseStatus.Existing;
        }
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; }
    }

    public class Family : Element { }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
    }

    public class Phase : Element { }

    public class PhaseFilter : Element { }

    public class Wall : Element { }

    public class MEPCurve : Element
    {
        public Level ReferenceLevel { get; internal set; }
    }

    /// <summary>A room or space: a box of the model at one phase.</summary>
    public class SpatialElement : Element
    {
        internal ElementId PhaseId;
        internal BoundingBoxXYZ Box;

        public string Number { get; internal set; }
        public Level Level => Document.GetElement(LevelId) as Level;
        /// <summary>
        /// The area is always the box's width times its depth, so every room and space is a
        /// rectangle, whereas Revit computes the area from the room's actual boundary.
        /// </summary>
        public double Area => (Box.Max.X - Box.Min.X) * (Box.Max.Y - Box.Min.Y);
    }

    public class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get; internal set; }
        public Element Host { get; internal set; }
        internal XYZ FacingOrientation;

        public Room Room => get_Room(LastPhase);
        public Room FromRoom => get_FromRoom(LastPhase);
        public Room ToRoom => get_ToRoom(LastPhase);

        public Room get_Room(Phase phase) => SpatialAt<Room>(phase, 0);
        // A door's rooms stand behind it and in front of it along its facing.
        public Room get_FromRoom(Phase phase) => SpatialAt<Room>(phase, -1);
        public Room get_ToRoom(Phase phase) => SpatialAt<Room>(phase, 1);
        public Mechanical.Space get_Space(Phase phase) => SpatialAt<Mechanical.Space>(phase, 0);

        // The families of this model nest no sub-components.
        public ICollection<ElementId> GetSubComponentIds() => new List<ElementId>();

        // A point-based instance of this model has no extent of its own.
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            XYZ point = ((LocationPoint)Location).Point;
            return new BoundingBoxXYZ { Min = point, Max = point };
        }

        private Phase LastPhase => Document.Phases[Document.Phases.Size - 1];

        private T SpatialAt<T>(Phase phase, int side) where T : SpatialElement
        {
            XYZ p = ((LocationPoint)Location).Point;
            XYZ at = new XYZ(p.X + side * FacingOrientation.X, p.Y + side * FacingOrientation.Y, p.Z + side * FacingOrientation.Z);
            return Document.Elements.OfType<T>().FirstOrDefault(s => s.PhaseId == phase.Id && s.Box.Holds(at));
        }
    }

    public class View : Element
    {
        // As in Revit, two views may not share a name.
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && Document.Elements.OfType<View>().Any(v => v != this && v.Name == value))
                    throw new ArgumentException($"The name \"{value}\" is already in use by another view.");
                base.Name = value;
            }
        }
    }

    public enum ScheduleFieldType { Instance }

    public class SchedulableField
    {
        internal readonly ElementId ParameterId;

        /// <summary>
        /// The field type is ignored, and only the parameter id is kept.
        /// </summary>
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { ParameterId = parameterId; }
    }

    public class ScheduleField
    {
        private readonly string _name;
        internal ScheduleField(string name) { _name = name; }
        public string GetName() => _name;
    }

    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly Document _document;

        internal ScheduleDefinition(Document document) { _document = document; }

        public ScheduleField AddField(SchedulableField field)
        {
            Parameter parameter = _document.Elements.SelectMany(e => e.ParameterList).First(p => p.Id == field.ParameterId);
            ScheduleField added = new ScheduleField(parameter.Definition.Name);
            _fields.Add(added);
            return added;
        }

        public int GetFieldCount() => _fields.Count;
        public ScheduleField GetField(int index) => _fields[index];
    }

    public class ViewSchedule : View
    {
        public ScheduleDefinition Definition { get; private set; }

        /// <summary>
        /// This creates the schedule even when no transaction is open, unlike Revit, which throws
        /// when a document is modified outside a transaction.
        /// </summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            Category category = new Category((BuiltInCategory)categoryId.IntegerValue);
            ViewSchedule schedule = new ViewSchedule { Name = category.Name + " Schedule", Definition = new ScheduleDefinition(document) };
            return document.Add(schedule);
        }

        // The parameters that the elements of the category carry, each once.
        public static IList<ElementId> GetAvailableParameters(Document document, ElementId categoryId) =>
            document.Elements.Where(e => e.Category != null && e.Category.Id == categoryId)
                .SelectMany(e => e.ParameterList).Select(p => p.Id).Distinct().ToList();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public Level UpperLimit { get; internal set; }
        public double LimitOffset { get; internal set; }
        public double BaseOffset { get; internal set; }

        public bool IsPointInRoom(XYZ point) => Box.Holds(point);
    }

    public class RoomFilter : ElementFilter
    {
        public override bool PassesFilter(Element element) => element is Room;
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        public bool IsPointInSpace(XYZ point) => Box.Holds(point);
    }
}
