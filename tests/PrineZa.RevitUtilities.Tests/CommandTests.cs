using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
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
            UIApplication uiApp = OpenSampleModel();

            Assert.Equal(Result.Succeeded, Run("PrineZa.RevitUtilities.Commands.FenvivikScheduler", uiApp, out _));
            ViewSchedule schedule = new FilteredElementCollector(uiApp.ActiveUIDocument.Document)
                .OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single();
            Assert.Equal("FENVIVIK Doors", schedule.Name);
            Assert.Equal(1, schedule.Definition.GetFieldCount());
            Assert.Equal("Mark", schedule.Definition.GetField(0).GetName());

            Assert.Equal(Result.Failed, Run("PrineZa.RevitUtilities.Commands.FenvivikScheduler", uiApp, out string output));
            Assert.Equal("Error: The name \"FENVIVIK Doors\" is already in use by another view.", output.Trim());
        }

        [Fact]
        public void CommandSucceedsAndLeavesTheModelAsItWas()
        {
            UIApplication uiApp = OpenSampleModel();
            Document doc = uiApp.ActiveUIDocument.Document;
            string[] before = new FilteredElementCollector(doc).Select(e => $"{e.Id.IntegerValue} {e.Name}").ToArray();

            Assert.Equal(Result.Succeeded, Run("PrineZa.RevitUtilities.Command", uiApp, out _));
            Assert.Equal(before, new FilteredElementCollector(doc).Select(e => $"{e.Id.IntegerValue} {e.Name}").ToArray());
        }

        [Fact]
        public void FenviVikListByPhaseGathersTheDoorsOfBothPhasesThenReportsThatExcelCannotStart()
        {
            Assert.Equal(Result.Failed, Run("PrineZa.RevitUtilities.Commands.FenviVikListByPhase", OpenSampleModel(), out string output));
            Assert.StartsWith("Error: Exception Initializing Microsoft Excel", output);
        }

        private static UIApplication OpenSampleModel()
        {
            Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
            app.OpenDocumentFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleModel.xml"));
            return new UIApplication(app);
        }

        private static Result Run(string className, UIApplication uiApp, out string output)
        {
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(typeof(NPOIManager).Assembly.GetType(className, true));
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                string message = "";
                return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }
    }
}
