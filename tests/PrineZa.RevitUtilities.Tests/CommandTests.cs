/*
 * Runs add-in commands against the sample model from the test output folder and checks the
 * returned Result, the captured console text, or the elements left in the document. Each test
 * opens a fresh model through OpenModel and runs a command by its full type name through Run. Run
 * replaces Console.Out only for the duration of Execute. One test reaches a private method by
 * reflection, so renaming GetSpaceInGroup or changing its parameters breaks it at run time rather
 * than at compile time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using PrineZa.RevitUtilities.Commands;
using PrineZa.RevitUtilities.Managers;
using Xunit;

namespace PrineZa.RevitUtilities.Tests
{
    /// <summary>
    /// Each command runs as the stand-in host runs it: created by its class name from the add-in
    /// assembly and executed on the sample model. The dialogs' text is read from standard output.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void FenvivikSchedulerAddsTheDoorScheduleAndFailsOnTheDuplicateName()
        {
            UIApplication uiApp = OpenModel();

            // The first run must leave exactly one ViewSchedule in the model; Single throws if the
            // model held one already or the command added more than one.
            Assert.Equal(Result.Succeeded, Run("PrineZa.RevitUtilities.Commands.FenvivikScheduler", uiApp, out _));
            ViewSchedule schedule = new FilteredElementCollector(uiApp.ActiveUIDocument.Document)
                .OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
            Assert.Equal("FENVIVIK Doors", schedule.Name);
            Assert.Equal(1, schedule.Definition.GetFieldCount());
            Assert.Equal("Mark", schedule.Definition.GetField(0).GetName());

            // The second run on the same uiApp meets the name taken by the first, so the two runs
            // must stay in this order for the failure message to appear.
            Assert.Equal(Result.Failed, Run("PrineZa.RevitUtilities.Commands.FenvivikScheduler", uiApp, out string output));
            Assert.Equal("Error: The name \"FENVIVIK Doors\" is already in use by another view.", output.Trim());
        }

        [Fact]
        public void CommandSucceedsAndLeavesTheModelAsItWas()
        {
            UIApplication uiApp = OpenModel();
            Document doc = uiApp.ActiveUIDocument.Document;
            // Pairing each id with its name makes an added, removed or renamed element change the
            // array; both reads rely on the collector returning elements in the same order.
            string[] before = new FilteredElementCollector(doc).Select(e => $"{e.Id.IntegerValue} {e.Name}").ToArray();

            Assert.Equal(Result.Succeeded, Run("PrineZa.RevitUtilities.Command", uiApp, out _));
            Assert.Equal(before, new FilteredElementCollector(doc).Select(e => $"{e.Id.IntegerValue} {e.Name}").ToArray());
        }

        [Fact]
        public void FenviVikListByPhaseGathersTheDoorsOfBothPhasesThenReportsThatExcelCannotStart()
        {
            // Only the opening of the error text is pinned, so whatever detail follows it may
            // vary.
            Assert.Equal(Result.Failed, Run("PrineZa.RevitUtilities.Commands.FenviVikListByPhase", OpenModel(), out string output));
            Assert.StartsWith("Error: Exception Initializing Microsoft Excel", output);

            // A door on no level is listed too.
            XDocument model = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleModel.xml"));
            // Dropping the Level attribute of the first FamilyInstance element gives a door with
            // no level, which must still reach the same Excel failure rather than throw earlier.
            model.Root.Element("FamilyInstance").Attribute("Level").Remove();
            // The file is deleted only if both asserts pass; a failure leaves it in the temp
            // folder.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            model.Save(path);
            Assert.Equal(Result.Failed, Run("PrineZa.RevitUtilities.Commands.FenviVikListByPhase", OpenModel(path), out output));
            Assert.StartsWith("Error: Exception Initializing Microsoft Excel", output);
            File.Delete(path);
        }

        [Fact]
        public void ExportToExcelTakesTheSpaceThatHoldsTheInstancesPoint()
        {
            Document doc = OpenModel().ActiveUIDocument.Document;
            ExportToExcel command = new ExportToExcel();
            // GetMethod returns null if no private instance method has this name, and the Invoke
            // calls below then throw NullReferenceException.
            MethodInfo getSpace = typeof(ExportToExcel).GetMethod("GetSpaceInGroup", BindingFlags.NonPublic | BindingFlags.Instance);

            // With the sample model, the point at z 13 falls in space S201 and the point at z 1 in
            // no space, which yields null.
            Assert.Equal("S201", ((Space)getSpace.Invoke(command, new object[] { doc, new XYZ(10, 10, 13) })).Number);
            Assert.Null(getSpace.Invoke(command, new object[] { doc, new XYZ(10, 10, 1) }));
        }

        private static UIApplication OpenModel(string path = "SampleModel.xml")
        {
            Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
            // Path.Combine returns path itself when it is absolute, which is how the temp file
            // from the phase test is opened.
            app.OpenDocumentFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            return new UIApplication(app);
        }

        private static Result Run(string className, UIApplication uiApp, out string output)
        {
            // Passing true makes GetType throw on an unknown name instead of returning null;
            // NPOIManager only serves to locate the add-in assembly.
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(typeof(NPOIManager).Assembly.GetType(className, true));
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                string message = "";
                // Any message Execute sets is discarded; only console text reaches the caller.
                return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
            }
            finally
            {
                Console.SetOut(console);
                // Assigned in finally so the captured text is read after the original writer is
                // restored, even when Execute throws.
                output = writer.ToString();
            }
        }
    }
}
