/*
 * Reads the add-in settings by loading an XML file that sits beside the assembly and deserializing
 * it into the settings type. A second method builds a sample settings object with one included
 * Doors category and saves it to a fixed absolute path.
 */
using PrineZa.RevitUtilities.Datastructures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
namespace PrineZa.RevitUtilities
{
    static class Utilities
    {
        /// <summary>
        /// Gets the settings that drive how families and categories are included
        /// </summary>
        internal static FENVIVIKRevitSettings GetSettings()
        {
            FENVIVIKRevitSettings settings = null;
            try
            {
                // The path is taken from the executing assembly's location, so the XML file has to
                // be deployed in the same folder as the add-in DLL.
                var currentpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var xmlpath = Path.Combine(currentpath, "FENVIVIKRevitSettings.xml");


                if (!File.Exists(xmlpath))
                    throw new Exception("FENVIVIKRevitSettings.xml file not found.");

                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, Load does not fetch external resources such as DTDs or
                // entities referenced by the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(xmlpath);
                // The loaded XML is turned back into a string and fed to XmlSerializer through a
                // StringReader, so the root element must match the settings type.
                string xmlstring = xmlDocument.InnerXml;

                var deserializer = new XmlSerializer(typeof(FENVIVIKRevitSettings));
                using (TextReader tr = new StringReader(xmlstring))
                {
                    settings = deserializer.Deserialize(tr) as FENVIVIKRevitSettings;
                }


                return settings;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal static void CreateSettings()
        {
            try
            {
                FENVIVIKRevitSettings settings = new FENVIVIKRevitSettings();
                settings.RevitCategories = new List<FENVIVIKCategory>();
                settings.RevitCategories.Add(new FENVIVIKCategory() { Name = "Doors", Include = true, Code = Autodesk.Revit.DB.BuiltInCategory.OST_Doors });
                settings.Save(@"C:\Temp\fenvivik.xml");


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
