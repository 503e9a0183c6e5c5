// Stand-in for Revit's API: reads a stand-in model, a plain XML file whose format the
// README gives, into a document.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        internal static Document Read(string path)
        {
            Document doc = new Document(Path.GetFullPath(path));
            foreach (XElement x in XDocument.Load(path).Root.Elements())
            {
                switch (x.Name.LocalName)
                {
                    case "Phase":
                        doc.Add(new Phase { Name = Text(x, "Name") });
                        break;
                    case "Level":
                        doc.Add(new Level { Name = Text(x, "Name"), Elevation = Number(Text(x, "Elevation")) });
                        break;
                    case "Room":
                        AddSpatial(doc, x, new Room(), BuiltInCategory.OST_Rooms);
                        break;
                    case "Space":
                        AddSpatial(doc, x, new Space(), BuiltInCategory.OST_MEPSpaces);
                        break;
                    case "View":
                        doc.Add(new View { Name = Text(x, "Name") });
                        break;
                    case "FamilyType":
                        string familyName = Text(x, "Family");
                        Family family = doc.Elements.OfType<Family>().FirstOrDefault(f => f.Name == familyName)
                            ?? doc.Add(new Family { Name = familyName });
                        AddParameters(doc.Add(new FamilySymbol
                        {
                            Name = Text(x, "Name"),
                            FamilyName = familyName,
                            Family = family,
                            Category = new Category((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), Text(x, "Category"))),
                        }), x);
                        break;
                    case "FamilyInstance":
                        FamilySymbol symbol = Find<FamilySymbol>(doc, Text(x, "Type"), s => s.FamilyName == Text(x, "Family"));
                        FamilyInstance fi = doc.Add(new FamilyInstance
                        {
                            Name = symbol.Name,
                            Symbol = symbol,
                            TypeId = symbol.Id,
                            Category = symbol.Category,
                            LevelId = x.Attribute("Level") == null ? ElementId.InvalidElementId : Find<Level>(doc, Text(x, "Level")).Id,
                            Location = new LocationPoint(Point(Text(x, "Point"))),
                            FacingOrientation = Point(Text(x, "Facing")),
                            CreatedPhaseId = Find<Phase>(doc, Text(x, "PhaseCreated")).Id,
                        });
                        if (x.Attribute("PhaseDemolished") != null)
                            fi.DemolishedPhaseId = Find<Phase>(doc, Text(x, "PhaseDemolished")).Id;
                        // The value stored here is the phase's name as a string, whereas Revit's
                        // Phase Created parameter holds the phase's element id.
                        fi.ParameterList.Add(new Parameter(fi, "Phase Created", Text(x, "PhaseCreated")));
                        fi.ParameterList.Add(new Parameter(fi, "Level", fi.LevelId));
                        AddParameters(fi, x);
                        break;
                    default:
                        throw new InvalidDataException($"{path}: unknown element <{x.Name.LocalName}>.");
                }
            }
            return doc;
        }

        private static void AddSpatial(Document doc, XElement x, SpatialElement spatial, BuiltInCategory category)
        {
            spatial.Name = Text(x, "Name");
            spatial.Number = Text(x, "Number");
            spatial.Category = new Category(category);
            spatial.LevelId = Find<Level>(doc, Text(x, "Level")).Id;
            spatial.PhaseId = Find<Phase>(doc, Text(x, "Phase")).Id;
            spatial.Box = new BoundingBoxXYZ { Min = Point(Text(x, "Min")), Max = Point(Text(x, "Max")) };
            XYZ min = spatial.Box.Min, max = spatial.Box.Max;
            spatial.Location = new LocationPoint(new XYZ((min.X + max.X) / 2, (min.Y + max.Y) / 2, min.Z));
            doc.Add(spatial);
        }

        // <Parameter Name="..." Value="..."/> children; an empty value is a parameter with no value.
        private static void AddParameters(Element element, XElement x)
        {
            foreach (XElement p in x.Elements("Parameter"))
            {
                string value = Text(p, "Value");
                element.ParameterList.Add(new Parameter(element, Text(p, "Name"), value.Length == 0 ? null : value));
            }
        }

        private static T Find<T>(Document doc, string name, Func<T, bool> also = null) where T : Element =>
            doc.Elements.OfType<T>().FirstOrDefault(e => e.Name == name && (also == null || also(e)))
            ?? throw new InvalidDataException($"{doc.PathName}: no {typeof(T).Name} named \"{name}\".");

        private static string Text(XElement x, string attribute) =>
            (string)x.Attribute(attribute) ?? throw new InvalidDataException($"<{x.Name.LocalName}> has no {attribute}.");

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        // "x,y,z" in feet.
        private static XYZ Point(string text)
        {
            double[] c = text.Split(',').Select(Number).ToArray();
            return new XYZ(c[0], c[1], c[2]);
        }
    }
}
