using System;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using PrineZa.RevitUtilities.Datastructures;
using PrineZa.RevitUtilities.Managers;


namespace PrineZa.RevitUtilities.Commands
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
    class FenvivikScheduler : IExternalCommand
    {
        private DocumentManager _docMan;
        private List<FenvivikFamily> _familysProcessed { get; set; }
        private FENVIVIKRevitSettings _settings { get; set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Managers
                _docMan = new DocumentManager(commandData);

                // Helpers
                _familysProcessed = new(); // Avoiding the processing of the same FamilySymbol twice
                _settings = Utilities.GetSettings();


                UIApplication uiApp = commandData.Application;
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
                Autodesk.Revit.DB.Document currentDoc = commandData.Application.ActiveUIDocument.Document;



                // The schedule can only be created inside an open transaction; without Commit it
                // is rolled back when the transaction is disposed.
                using Transaction trans = new Transaction(currentDoc, "Create schedule");
                // start the transaction
                trans.Start();
                // create the new schedule
                ViewSchedule schedule = ViewSchedule.CreateSchedule(currentDoc, new ElementId(BuiltInCategory.OST_Doors));

                // If a view already has this name, setting Name throws; the transaction is then
                // rolled back, and the error dialog is shown.
                schedule.Name = "FENVIVIK Doors";

                // Get list of filterable fields
                var fields = ViewSchedule.GetAvailableParameters(currentDoc, new ElementId(BuiltInCategory.OST_Doors));

                // Set the schedule fields
                foreach (var id in fields)
                {
                    // Only the Mark field is added, so the schedule holds one column; if Mark is
                    // not in the available parameters, the schedule has no fields.
                    if (new ElementId(BuiltInParameter.ALL_MODEL_MARK) == id)
                        schedule.Definition.AddField(new SchedulableField(ScheduleFieldType.Instance, id));
                }

            trans.Commit();

            return Result.Succeeded;
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
            }
    }
}
