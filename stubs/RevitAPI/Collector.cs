// Stand-in for Revit's API: FilteredElementCollector and the element filters, over the
// elements that a stand-in document holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        /// <summary>
        /// This accepts any type, unlike Revit, which throws for classes such as Room that exist
        /// only in the API and must be matched with a filter such as RoomFilter.
        /// </summary>
        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements; }

        public FilteredElementCollector OfCategory(BuiltInCategory category) =>
            Where(e => e.Category != null && e.Category.BuiltInCategory == category);
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        // No element of a stand-in model belongs to one view.
        public FilteredElementCollector WhereElementIsViewIndependent() => this;
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        /// <summary>
        /// A collector with no filter applied still enumerates every element here, unlike Revit,
        /// which throws when an unfiltered collector is iterated.
        /// </summary>
        public IList<Element> ToElements() => _elements.ToList();

        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> passes)
        {
            _elements = _elements.Where(passes);
            return this;
        }
    }
}
