/*
 * An external command that collects the wall instances of the active document and writes each
 * wall's name to the debug output. It then starts and commits a transaction with nothing done in
 * between, and reports success.
 */
#region Namespaces
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;

#endregion

namespace PrineZa.RevitUtilities
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so any model change has to
    /// happen inside an explicit Transaction such as the one below.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class Command : IExternalCommand
    {

        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Document doc = uiDoc.Document;
            Selection sel = uiDoc.Selection;


            // The walls of the model, each name printed to the debug output.
            var model_walls = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Walls).OfClass(typeof(Wall));
            foreach (Element element in model_walls)
            {
                Debug.Print(element.Name);
            }

            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Transaction Name");
                trans.Commit();
            }

            return Result.Succeeded;
        }
    }
}
