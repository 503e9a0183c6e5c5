/*
 * Builds a list of every door family instance in the open Revit document that has phases, then
 * hands it to ExcelManager.ExportDoors. Each entry holds the door's family name, its instance
 * Name, its level, its Mark, the phases it was created and demolished in, and the rooms on each
 * side for every phase from creation up to demolition. Execute drives the whole run:
 * GetFenviVikElements supplies the doors, levels are matched by Id, and the document's phase
 * sequence sets which phases are scanned. Any exception shows an error dialog and returns Failed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using PrineZa.RevitUtilities.Datastructures;
using PrineZa.RevitUtilities.Managers;
using PrineZa.RevitUtilities.Viewmodels;


namespace PrineZa.RevitUtilities.Commands
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, and Execute opens none, since
    /// it only reads the model.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Journaling(Autodesk.Revit.Attributes.JournalingMode.NoCommandData)]
    class FenviVikListByPhase : IExternalCommand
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

                // Holds only door instances; element types were filtered out by the collector.
                List<Element> FamInstFENVIVIK = GetFenviVikElements(_docMan.Document, _settings);
                List<FenvivikAsset> assets = new();
                int index = 1;

                PhaseArray phases = _docMan.Document.Phases;

                // Collect levels.
                var lvCollector = new FilteredElementCollector(_docMan.Document);
                // The level lookup below matches by Id, so this elevation order does not change
                // which level a door gets.
                List<Level> levels = lvCollector.OfClass(typeof(Level)).OfType<Level>().OrderBy(lev => lev.Elevation).ToList();

                List<FENVIVIKDoor> doors = new();

                // First go through Items and grab all of the elements
                foreach (Element elem in FamInstFENVIVIK)
                {

                    if (elem is FamilyInstance fi)
                    {

                        FENVIVIKDoor door = new()
                        {
                            Family = fi.Symbol.FamilyName,
                            FamilyInstance = fi.Name,
                        };

                       // Level
                       Level lev = levels.Where(x => x.Id.Equals(fi.LevelId)).FirstOrDefault();
                        // FirstOrDefault gives null when the door's LevelId matches no Level; the
                        // door is then listed with no level.
                        door.Level = lev?.Name;

                        // Instance Mark
                        Parameter paramMark = fi.GetParameters("Mark").FirstOrDefault();
                        // Mark stays null when the door has no Mark parameter or the parameter has
                        // no value.
                        if (paramMark is not null && paramMark.HasValue)
                            door.Mark = paramMark.AsString();

                        // Doors without phases never reach the exported list.
                        if (fi.HasPhases())
                        {
                            // Get phase created
                            ElementId phaseCreatedID = fi.CreatedPhaseId;
                            Phase createdPhase = null;

                            // Phases are walked in document order, so creation is always met
                            // before any later phase whose rooms are read.
                            foreach (Phase ph in phases)
                            {
                                if (ph.Id.Equals(phaseCreatedID))
                                {
                                    door.PhaseCreated = ph.Name;
                                    // Once it is set, every phase from creation onward is queried
                                    // for rooms.
                                    createdPhase = ph;
                                }

                                // Checked on every pass, including before creation, so the
                                // demolition name is set whenever its phase is reached.
                                if (ph.Id.Equals(fi.DemolishedPhaseId))
                                    door.PhaseDemolished = ph.Name;

                                // Rooms are read for the created phase and every later one up to
                                // the phase the door is demolished in.
                                if (createdPhase is not null)
                                {
                                    // A failure reading one side in one phase is swallowed, so the
                                    // other side and the remaining phases are still read.
                                    try
                                    {
                                        Autodesk.Revit.DB.Architecture.Room fromR = fi.get_FromRoom(ph);
                                        if (fromR is not null)
                                        {
                                            door.Phases.Add($"From Room Phase {ph.Name}, From Room {fromR.Name}");
                                            // Overwritten on each phase with a room, so the number
                                            // kept comes from the last scanned phase that had a
                                            // From room. For example, with phases Existing then
                                            // New, a door created in Existing keeps New's room
                                            // number if New has one.
                                            door.FromRoomNumber = fromR.Number;
                                        }
                                    }
                                    catch { }

                                    try
                                    {
                                        Autodesk.Revit.DB.Architecture.Room toR = fi.get_ToRoom(ph);
                                        if (toR is not null)
                                        {
                                            door.Phases.Add($"To Room Phase {ph.Name}, To Room {toR.Name}");
                                            door.ToRoomNumber = toR.Number;
                                        }
                                    }
                                    catch { }

                                }

                                // The door is gone in the phases after its demolition.
                                if (door.PhaseDemolished is not null)
                                    break;
                            }

                            // Added even when no room was found in any phase, in which case Phases
                            // stays empty.
                            doors.Add(door);
                        }
                    }
                }

                // Export runs only after every door has been processed; a failure here still goes
                // to the error dialog.
                ExcelManager.ExportDoors(doors);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any failure aborts the whole export and shows only the exception message.
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Returns the type parameter's string, or an empty string when the parameter is missing,
        /// has no value, or the lookup throws.
        /// </summary>
        private string GetStringParameter(ElementType elemType, string sParameter)
        {
            string retValue = "";

            // Check to see if there is an associated parameter to an element type
            try
            {
                Parameter param = elemType.LookupParameter(sParameter);

                if (param != null)
                {
                    if (param.HasValue == true)
                        retValue = param.AsString();
                    else
                        retValue = "";
                }
                else
                    retValue = "";
            }
            catch
            {
                retValue = "";
            }

            return retValue;
        }

        /// <summary>
        /// Returns every non-type element in the doors category that is a FamilyInstance; other
        /// door-category instances are skipped.
        /// </summary>
        private static List<Element> GetFenviVikElements(Autodesk.Revit.DB.Document doc, FENVIVIKRevitSettings settings)
        {
            try
            {
                List<Element> elements = new();

                FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
                filteredElementCollector.OfCategory(BuiltInCategory.OST_Doors).WhereElementIsNotElementType();

                foreach (Element e in filteredElementCollector)
                {
                    if (e is FamilyInstance)
                    {
                        elements.Add(e);
                    }
                }

                return elements;
            }
            catch (Exception ex)
            {
                // Passes the exception on to Execute, which shows its message and returns Failed.
                throw ex;
            }
        }
    }
}
