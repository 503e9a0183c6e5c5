// Stand-in for the Revit host program: loads an add-in through its manifest, opens stand-in
// models and runs one external command on them, printing what Revit would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mono Revit.exe MANIFEST COMMAND MODEL [MODEL ...]");
                return 2;
            }

            // 1. The manifest's applications start up and build the ribbon.
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            UIControlledApplication uiControlled = new UIControlledApplication();
            List<IExternalApplication> applications = new List<IExternalApplication>();
            Dictionary<string, string> commands = new Dictionary<string, string>();
            // Only the Assembly and FullClassName elements and the Type attribute are read here,
            // whereas Revit also requires an AddInId and a VendorId for each AddIn entry and
            // reports entries that lack them.
            foreach (XElement addIn in XDocument.Load(args[0]).Root.Elements("AddIn"))
            {
                string assemblyPath = Path.Combine(folder, (string)addIn.Element("Assembly"));
                string className = (string)addIn.Element("FullClassName");
                if ((string)addIn.Attribute("Type") != "Application")
                {
                    commands[className] = assemblyPath;
                    continue;
                }
                IExternalApplication application = (IExternalApplication)Create(assemblyPath, className);
                applications.Add(application);
                Console.WriteLine($"{className}.OnStartup: {Run(() => application.OnStartup(uiControlled))}");
            }
            Console.WriteLine(uiControlled.RibbonTabNames.Any() ? "Ribbon:" : "Ribbon: no tab");
            foreach (string tab in uiControlled.RibbonTabNames)
            {
                Console.WriteLine($"  Tab {tab}");
                foreach (RibbonPanel panel in uiControlled.GetRibbonPanels(tab))
                {
                    Console.WriteLine($"    Panel {panel.Name}");
                    foreach (PushButton button in panel.GetItems().OfType<PushButton>())
                    {
                        Console.WriteLine($"      Button \"{button.ItemText}\": {button.ClassName}");
                        commands[button.ClassName] = button.AssemblyName;
                    }
                }
            }

            // 2. The models open; the first is the active one.
            Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
            foreach (string model in args.Skip(2))
                app.OpenDocumentFile(model);
            UIApplication uiApp = new UIApplication(app);

            // 3. The command runs.
            if (!commands.TryGetValue(args[1], out string commandAssembly))
            {
                Console.Error.WriteLine($"{args[1]} is no command of the manifest or the ribbon.");
                return 2;
            }
            string message = "";
            Console.WriteLine($"{args[1]}: {Run(() => ((IExternalCommand)Create(commandAssembly, args[1])).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()))}");
            if (message.Length > 0)
                Console.WriteLine($"Message: {message}");
            foreach (Document document in app.Documents)
            {
                if (document.OpenTransaction == null)
                    continue;
                document.OpenTransaction.RollBack();
                Console.WriteLine($"Rolled back the command's open transaction on {Path.GetFileName(document.PathName)}.");
            }

            // 4. The project browser's views of the active document.
            Console.WriteLine("Views:");
            foreach (View view in new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(typeof(View)))
            {
                Console.WriteLine($"  {view.Name}");
                if (view is ViewSchedule schedule)
                    for (int i = 0; i < schedule.Definition.GetFieldCount(); i++)
                        Console.WriteLine($"    Field {schedule.Definition.GetField(i).GetName()}");
            }

            // 5. The applications shut down.
            foreach (IExternalApplication application in applications)
                Console.WriteLine($"{application.GetType().FullName}.OnShutdown: {Run(() => application.OnShutdown(uiControlled))}");
            return 0;
        }

        private static object Create(string assemblyPath, string className) =>
            Activator.CreateInstance(Assembly.LoadFrom(assemblyPath).GetType(className, true));

        // What can't run here, such as WPF under mono, is reported and the host goes on.
        private static string Run(Func<Result> call)
        {
            try
            {
                return call().ToString();
            }
            catch (Exception ex)
            {
                return $"{ex.GetType().Name}: {ex.Message}";
            }
        }
    }
}
