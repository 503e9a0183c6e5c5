/*
 * Collects family instances of the categories enabled in the settings from every document open in
 * the Revit session, turns each into an export record, and shows an export dialog listing them.
 * Execute drives the whole flow. It loads the settings, calls GetFenviVikElements for each
 * document and fills one FenvivikAsset per instance. Each record gets type parameters read through
 * GetStringParameter, its created and demolished phases, and its room, space or door-room
 * placement, looked up in the created phase. After each document, a second pass sets XlsRoomNumber
 * on every record gathered so far. The level and instance-parameter helpers below it are static or
 * instance utilities built on the same Revit element and level lookups.
 */
#region Namespaces
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Diagnostics.Eventing.Reader;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using System.IO;
using PrineZa.RevitUtilities.Managers;
using PrineZa.RevitUtilities.Viewmodels;
using PrineZa.RevitUtilities.Datastructures;
using System.Windows;
using PrineZa.RevitUtilities.Dialogs;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using static PrineZa.RevitUtilities.Utilities;
using Autodesk.Revit.DB.Architecture;
using System.Windows.Documents;
#endregion

namespace PrineZa.RevitUtilities.Commands
{
    /// <summary>
    /// With manual transaction mode Revit opens no transaction for the command, and nothing here
    /// modifies the model, so none is started.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
    class EvaluateLinkedElements : IExternalCommand
    {
        /// <summary>
        /// Built from the command data at the start of each run; its Document is the one whose
        /// elements are collected first.
        /// </summary>
        DocumentManager _docMan;

        /// <summary>
        /// Replaced with a new empty list at the start of each run.
        /// </summary>
        List<FenvivikFamily> _familysProcessed { get; set; }
        /// <summary>
        /// Loaded at the start of each run; its RevitCategories list decides which categories
        /// GetFenviVikElements collects from every document.
        /// </summary>
        FENVIVIKRevitSettings _settings { get; set; }

        /// <summary>
        /// Execute method is called by Revit when this command is run.
        /// Displays the window interface.
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            // Any exception raised while collecting or showing the dialog has its message shown in
            // a TaskDialog, and Failed is returned instead of letting the exception reach Revit.
            try
            {
                _docMan = new DocumentManager(commandData);
                _familysProcessed = new List<FenvivikFamily>();

                _settings = Utilities.GetSettings();



                Autodesk.Revit.UI.UIApplication app = commandData.Application;

                // GetFenviVikElements rethrows its errors, so a failure here ends the run through
                // the outer catch.
                var elementsWorkspace = GetFenviVikElements(_docMan.Document, _settings);

                var linkedElements = new List<FenvivikAsset>();
                // The index starts at 1 and is never reset per document, so numbering runs across
                // documents: three instances in the first document get 1 to 3, and the next
                // document starts at 4.
                int index = 1;
                // Application.Documents holds every document open in the session, which in Revit
                // includes loaded link documents as well as the host.
                foreach (Document doc in app.Application.Documents)
                {

                    var elementsLink = GetFenviVikElements(doc, _settings);

                    // PathName is empty for a document never saved, in which case the record's
                    // Document file name is empty too.
                    string title = doc.PathName;
                    Debug.WriteLine($"Document {title}");
                    PhaseArray phases = doc.Phases;


                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    // These levels are used only to find a door's floor by matching its LevelId
                    // within the same document.
                    var levelsCollection = collector.OfClass(typeof(Level)).OfType<Level>().OrderBy(lev => lev.Elevation).ToList();

                    foreach (Element element in elementsLink)
                    {
                        // GetFenviVikElements already returns only FamilyInstance objects, so the
                        // type test below admits every non-null element it gives.
                        if (element is null) continue;
                        if (element is FamilyInstance fi)
                        {
                            Debug.WriteLine($"Cat {fi.Category.Name}  Family:{fi.Symbol.FamilyName} Type:{fi.Name}");
                            Phase phCreated = null;
                            Phase phDemo = null;
                            // Document holds only the file name, without its folder, so two open
                            // documents with the same file name in different folders produce the
                            // same value.
                            var asset = new FenvivikAsset()
                            {
                                Family = fi.Symbol.FamilyName,
                                FamilyType = fi.Name,
                                Category = fi.Category.Name,
                                Export = true,
                                RevitUniqueId = fi.UniqueId,
                                ElementId = fi.Id.IntegerValue,
                                Index = index,
                                Document = Path.GetFileName(doc.PathName)
                            };

                            // When the instance has no phases, both phase names are set empty and
                            // phCreated stays null, which skips every room and space lookup
                            // further down.
                            if (fi.HasPhases())
                            {
                                // An invalid id means no phase is set. The matching Phase is
                                // kept because the room and space lookups below ask by phase.
                                if (fi.CreatedPhaseId != ElementId.InvalidElementId)
                                {
                                    // Linear search of the document's phases; the first phase
                                    // whose id matches wins and the loop stops.
                                    foreach (Phase p in phases)
                                    {
                                        if (p.Id == fi.CreatedPhaseId)
                                        {
                                            asset.PhaseCreated = p.Name ?? "";
                                            phCreated = p;
                                            break;
                                        }
                                    }
                                }
                                if (fi.DemolishedPhaseId != ElementId.InvalidElementId)
                                {
                                    foreach (Phase p in phases)
                                    {
                                        if (p.Id == fi.DemolishedPhaseId)
                                        {
                                            asset.PhaseDemolished = p.Name ?? "";
                                            phDemo = p;
                                            break;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                asset.PhaseCreated = "";
                                asset.PhaseDemolished = "";
                            }



                            // The instance's type id gives the ElementType that holds the
                            // type-level parameters read below.
                            ElementType elemType = doc.GetElement(fi.GetTypeId()) as ElementType;

                            // GetStringParameter returns an empty string when elemType is null,
                            // because the failed call is caught, and also when the parameter is
                            // missing or has no value.
                            asset.OmniCode = GetStringParameter(elemType, "OmniClass Number");
                            asset.Mark = GetStringParameter(elemType, "Type Mark");
                            asset.Model = GetStringParameter(elemType, "Model");
                            asset.Manufacturer = GetStringParameter(elemType, "Manufacturer");

                            // The instance Mark replaces the Type Mark just read, but only when
                            // the instance parameter has a value; otherwise Mark keeps the Type
                            // Mark.
                            Parameter markParam = fi.GetParameters("Mark").FirstOrDefault();
                            if (markParam != null)
                            {
                                if (markParam.HasValue)
                                {
                                    asset.Mark = markParam.AsString();
                                }
                            }


                            // The category is matched by its display name with an exact string
                            // comparison, so only a category named exactly Doors takes this
                            // branch.
                            if (asset.Category.Equals("Doors"))
                            {
                                Level level = levelsCollection.Where(x => x.Id.Equals(fi.LevelId)).FirstOrDefault();
                                if (level != null) asset.Floor = level.Name;

                                 
                                // Room lookups use the phase the door was created in; without one,
                                // the door gets no room data but is still marked as a Door Room.
                                if (phCreated != null)
                                {
                                    try
                                    {
                                        // Each lookup has its own empty catch, so a failure leaves
                                        // that side's fields unset and the other side is still
                                        // tried.
                                        var toRoom = fi.get_ToRoom(phCreated);
                                        if (toRoom != null)
                                        {
                                            // The number is stripped from the name and put in
                                            // front: a room named "Office 101" with number "101"
                                            // gives "Office", so ToRoom becomes "101 Office".
                                            var location = toRoom.Name.Replace(toRoom.Number, "").Trim();
                                            asset.ToRoom = toRoom.Number + " " + location;
                                            asset.RoomNumber = toRoom.Number;
                                            asset.XlsRoomNumber = toRoom.Number;
                                        }
                                    }
                                    catch
                                    {
                                    }



                                    try
                                    {
                                        var fromRoom = fi.get_FromRoom(phCreated);
                                        if (fromRoom != null)
                                        {

                                            var location = fromRoom.Name.Replace(fromRoom.Number, "").Trim();
                                            asset.FromRoom = fromRoom.Number + " " + location;
                                            // The to-room wins: the from-room number fills
                                            // RoomNumber only when no to-room number was set.
                                            if (string.IsNullOrWhiteSpace(asset.RoomNumber))
                                            {
                                                asset.RoomNumber = fromRoom.Number;
                                            }

                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                asset.RSType = "Door Room";
                            }
                            else
                            {
                                // The space is read before the room, so when both exist the room
                                // overwrites RSType, Floor and XlsRoomNumber while SpaceName and
                                // SpaceNumber stay filled.
                                if (phCreated != null)
                                {

                                    try
                                    {
                                        Space space = fi.get_Space(phCreated);
                                        if (space != null)
                                        {
                                            asset.SpaceName = space.Name;
                                            asset.SpaceNumber = space.Number;
                                            Level level = space.Level;
                                            asset.Floor = level.Name;
                                            asset.RSType = "Space";

                                            asset.XlsRoomNumber = space.Number;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    try
                                    {
                                        Room room = fi.get_Room(phCreated);
                                        if (room != null)
                                        {
                                            asset.RoomName = room.Name;
                                            asset.RoomNumber = room.Number;
                                            asset.RSType = "Room";
                                            Level level = room.Level;
                                            asset.Floor = level.Name;
                                            asset.XlsRoomNumber = room.Number;
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                            }



                            // The index advances only when a record is added, so skipped null
                            // elements leave no gaps in the numbering.
                            linkedElements.Add(asset);
                            index = index + 1;
                        }
                    }

                    // These counts cover every record gathered so far, across all documents
                    // processed up to this point, not only the current one.
                    int spaces = linkedElements.Where(x => x.RSType.Equals("Space")).Count();
                    int rooms = linkedElements.Where(x => x.RSType.Equals("Room")).Count();
                    int doorsRooms = linkedElements.Where(x => x.RSType.Equals("Door Room")).Count();
                    int empty = linkedElements.Where(x => x.RSType.Equals(string.Empty)).Count();
                    Debug.WriteLine($"Spaces: {spaces}");
                    Debug.WriteLine($"Rooms: {rooms}");
                    Debug.WriteLine($"Door Rooms: {doorsRooms}");
                    Debug.WriteLine($"Empty: {empty}");

                    // This pass runs again after each document over the whole list, so earlier
                    // records are recomputed with the same result. Rooms take RoomNumber, or an
                    // empty string. Spaces take SpaceNumber. Door rooms take the full ToRoom
                    // label, otherwise FromRoom, otherwise empty, which replaces the bare number
                    // set earlier: "101" becomes "101 Office".
                    foreach (FenvivikAsset asset in linkedElements)
                    {
                        if (asset.RSType.Equals("Room"))
                        {
                            string num = "";
                            if (!string.IsNullOrWhiteSpace(asset.RoomNumber)) num = asset.RoomNumber;
                            asset.XlsRoomNumber = num ?? "";
                        }
                        else if (asset.RSType.Equals("Space"))
                        {
                            asset.XlsRoomNumber = asset.SpaceNumber;
                        }
                        else if (asset.RSType.Equals("Door Room"))
                        {
                            string room = "";
                            if (!string.IsNullOrWhiteSpace(asset.ToRoom))
                            {
                                room = asset.ToRoom;
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(asset.FromRoom))
                                {
                                    room = asset.FromRoom;
                                }
                            }
                            asset.XlsRoomNumber = room;
                        }
                    }
                }



                // Records from all documents go into one bill of materials for the dialog.
                FenvivikAssetBOM options = new FenvivikAssetBOM()
                {

                    Assets = linkedElements
                };
                var dlg = new FenviVikExportDlg(options);
                // ShowDialog blocks until the window closes, and the command reports Succeeded
                // whatever the dialog's outcome.
                dlg.ShowDialog();

                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;

            }

        }

        /// <summary>
        /// Returns the display string of the instance's built-in Level parameter, or an empty
        /// string when it is absent, has no value, or reading it throws.
        /// </summary>
        internal static string GetFamilILevel(FamilyInstance fi)
        {
            string s = "";
            try
            {
                Parameter lvlParam = fi.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
                if (lvlParam != null)
                {
                    if (lvlParam.HasValue)
                    {
                        s = lvlParam.AsValueString();
                    }
                    else
                    {
                        s = "";
                    }

                }
                else
                {
                    s = "";
                }
            }
            catch
            {
                s = "";
            }
            return s;
        }
        /// <summary>
        /// Reads the instance's built-in Comments parameter as text and returns an empty string
        /// when it is absent, has no value, or reading it throws.
        /// </summary>
        internal static string GetStringInstanceParameter(FamilyInstance fi, string param)
        {
            string s = "";
            try
            {
                Parameter lvlParam = fi.get_Parameter(BuiltInParameter.ELEM_COMMENTS_PARAM);
                if (lvlParam != null)
                {
                    if (lvlParam.HasValue)
                    {
                        s = lvlParam.AsString();
                    }
                    else
                    {
                        s = "";
                    }

                }
                else
                {
                    s = "";
                }
            }
            catch
            {
                s = "";
            }
            return s;
        }

        /// <summary>
        /// Walks the sub-components in the order GetSubComponentIds gives and returns the name of
        /// the first one whose LevelId is among the given levels; it returns an empty string when
        /// none match.
        /// </summary>
        private string TraverseSubComponentsForLevel(FamilyInstance fi, List<Level> levelsCollection, Document doc)
        {
            string s = "";
            foreach (ElementId id in fi.GetSubComponentIds())
            {
                var dep = doc.GetElement(id);
                var level = levelsCollection.Where(v => v.Id == dep.LevelId).FirstOrDefault();
                if (level != null)
                {
                    s = level.Name;
                    break;
                }
            }
            return s;

        }


        /// <summary>
        /// Same search as TraverseSubComponentsForLevel, but over the family instances that depend
        /// on the element, found with a class filter; it returns the first matching level name or
        /// an empty string.
        /// </summary>
        private string TraverseForLevel(Element element, List<Level> levelsCollection)
        {



            var filter = new ElementClassFilter(typeof(FamilyInstance));
            var dependents = element.GetDependentElements(filter);
            string s = "";
            foreach (ElementId id in dependents)
            {
                var elem = element.Document.GetElement(id);
                var level = levelsCollection.Where(v => v.Id == elem.LevelId).FirstOrDefault();
                if (level != null)
                {
                    s = level.Name;
                    break;
                }

            }





            return s;
        }


        /// <summary>
        /// Resolves a level in priority order: the element's own LevelId, then for a family
        /// instance the level of its room, its host, and its host's host, and for an MEP curve its
        /// reference level. It returns null when none applies.
        /// </summary>
        Level GetPost2013Level(Element element, dynamic docController)
        {
            Level level = null;

            if (element.LevelId != ElementId.InvalidElementId)
            {
                level = element.Document.GetElement(element.LevelId) as Level;
            }
            else
            {
                if (element is FamilyInstance fi)
                {
                    try
                    {
                        // Room access can throw, for example when the instance has no valid phase,
                        // so errors are swallowed and the host chain is tried next.
                        level = GetLevelInternal(fi.Room);
                    }
                    catch (Exception)
                    {
                    }

                    if (level == null)
                    {
                        var elem = fi.Host;
                        level = GetLevelInternal(elem);

                        if (level == null && elem is FamilyInstance)
                        {
                            level = GetLevelInternal((elem as FamilyInstance).Host);
                        }
                    }

                }
                else if (element is MEPCurve curve)
                {
                    level = curve.ReferenceLevel;
                }
            }
            if (level == null)
            {
                var placePoint = element.Location as LocationPoint;
                if (placePoint != null)
                {
                }
            }

            return level;
        }

        /// <summary>
        /// Returns null for a null element or one with an invalid LevelId, which lets callers chain
        /// fallbacks without null checks of their own.
        /// </summary>
        Level GetLevelInternal(Element element)
        {
            Level level = null;

            if (element != null && element.LevelId != ElementId.InvalidElementId)
            {
                level = element.Document.GetElement(element.LevelId) as Level;
            }
            return level;
        }

        /// <summary>
        /// Looks the parameter up by name on the type, so a misspelled or renamed parameter just
        /// yields an empty string; any exception, including a null type, also yields an empty
        /// string.
        /// </summary>
        string GetStringParameter(ElementType elemType, string sParameter)
        {
            string s = "";
            try
            {
                Parameter param = elemType.LookupParameter(sParameter);
                if (param != null)
                {
                    if (param.HasValue)
                    {
                        s = param.AsString();
                    }
                    else
                    {
                        s = "";
                    }

                }
                else
                {
                    s = "";
                }
            }
            catch
            {
                s = "";
            }
            return s;
        }

        static List<Element> GetFenviVikElements(Document doc, FENVIVIKRevitSettings settings)
        {
            try
            {
                var FECollector = new FilteredElementCollector(doc);
                FECollector.OfCategory(BuiltInCategory.OST_Doors)
                          .WhereElementIsNotElementType();


                // Only categories flagged Include are kept; the foreach below converts each Code
                // to a BuiltInCategory.
                var includedCategories = settings.RevitCategories
                    .Where(x => x.Include)
                    .Select(x => x.Code)
                    .ToList();



                List<Element> elems = new List<Element>();
                // Each category gets its own collector, and results are appended in settings
                // order. A category listed twice adds its instances twice.
                foreach (BuiltInCategory bic in includedCategories)
                {
                    var collector = new FilteredElementCollector(doc);
                    collector.OfCategory(bic)
                              .WhereElementIsNotElementType();
                    foreach (Element elem in collector)
                    {
                        // Non-family elements in these categories, such as system-family walls or
                        // MEP curves, are dropped.
                        if (elem is FamilyInstance)
                        {
                            elems.Add(elem);
                        }
                    }
                }



                return elems;

            }
            catch (Exception ex)
            {
                // The exception goes back to Execute, whose catch shows its message.
                throw ex;

            }
        }
    }
}
