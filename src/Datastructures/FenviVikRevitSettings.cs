/*
 * A settings object that lists category names and Revit built-in categories, each with an include
 * flag, and writes itself to a file as XML.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace PrineZa.RevitUtilities.Datastructures
{
    public class FENVIVIKRevitSettings
    {
        public List<string> Categories { get; set; }
        public List<FENVIVIKCategory> RevitCategories { get; set; }

        public void Save(string FileName)
        {
            using (StreamWriter sw = new StreamWriter(FileName))
            {
                // Serializing on GetType() writes a subclass with its own public properties.
                // StreamWriter replaces any existing file at FileName.
                XmlSerializer xmlser = new XmlSerializer(this.GetType());
                xmlser.Serialize(sw, this);
                sw.Flush();
            }
        }
    }

    public class FENVIVIKCategory
    {
        public string Name { get; set; }
        public bool Include { get; set; }

        public Autodesk.Revit.DB.BuiltInCategory Code { get; set; }
    }
}
