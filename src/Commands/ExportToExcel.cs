/*
 * Gathers every family instance of the categories switched on in the settings from each open
 * document, turns each one into an asset record and shows the whole list in an export dialog.
 * Execute drives everything. GetFenviVikElements supplies the elements per document,
 * GetStringParameter reads type parameters, and the room and space helpers fill in location
 * details, either by point containment or by per-phase lookup. The point lookups reuse collectors
 * kept in fields, which Execute clears before each document so each document is searched against
 * its own rooms and spaces. Any exception stops the export and is reported in an error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using PrineZa.RevitUtilities.Datastructures;
using PrineZa.RevitUtilities.Viewmodels;
using PrineZa.RevitUtilities.Managers;
using PrineZa.RevitUtilities.Dialogs;

namespace PrineZa.RevitUtilities.Commands
{
    /// <summary>
    /// Manual mode means Revit starts no transaction for this command; none is opened because the
    /// command only reads the model.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    class ExportToExcel : IExternalCommand
    {
        #region Class Members
        DocumentManager _docMan;
        List<FenvivikFamily> _familysProcessed { get; set; }
        FENVIVIKRevitSettings _settings { get; set; }

        /// <summary>
        /// Cached collectors for GetSpaceInGroup and GetRoomOfGroup. They are built on first use
        /// and must be reset to null whenever the document changes.
        /// </summary>
        Autodesk.Revit.DB.FilteredElementCollector spaceCollector { get; set; }
        Autodesk.Revit.DB.FilteredElementCollector roomCollector { get; set; }

        #endregion


        /// <summary>
        /// Implement IExternalCommand.Execute method
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData,
              ref string message,
              ElementSet elements)
        {
            try
            {
                _docMan = new DocumentManager(commandData);
                _familysProcessed = new List<FenvivikFamily>();
                _settings = Utilities.GetSettings();

                UIApplication uiApp = commandData.Application;

                List<Element> lst = GetFenviVikElements(_docMan.Document, _settings);
                PhaseArray pa = _docMan.Document.Phases;


                FilteredElementCollector levels = new FilteredElementCollector(_docMan.Document);
                var levelList = levels.OfClass(typeof(Autodesk.Revit.DB.Level))
                    .OfType<Level>()
                    .OrderBy(lev => lev.Elevation)
                    .ToList();

                var filteredElementsPhases = new FilteredElementCollector(_docMan.Document).OfClass(typeof(PhaseFilter));

                var phaseFilters = filteredElementsPhases.Cast<PhaseFilter>().ToList();
                PhaseFilter showAllFilter = phaseFilters.Find(p => p.Name.ToUpper() == "SHOW ALL");

                Phase currentPhase = null;
                foreach (Phase p in pa)
                {
                    if (p.Name == "Interior Fitout")
                    {
                        currentPhase = p;
                    }
                }
                
                List<FenvivikAsset> assetList = new List<FenvivikAsset>();
                // Running one-based number shared across all documents. It is incremented only
                // after an asset is added, so skipped elements leave no gaps.
                int iIndex = 1;

                // Every open document is processed in turn, and assets from all of them end up in
                // one list.
                foreach (Document doc in uiApp.Application.Documents)
                {
                    lst = GetFenviVikElements(doc, _settings);

                    // Clearing the cached collectors here makes the first room or space lookup in
                    // this document rebuild them for this document.
                    spaceCollector = null;
                    roomCollector = null;
                    foreach (Element element in lst)
                    {
                        if (element is FamilyInstance fi)
                        {
                            // The creation phase name is found by matching the element's
                            // CreatedPhaseId against the phases of the active document. When
                            // nothing matches, the name stays empty and the element is kept.
                            Parameter param = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
                            string sPhaseName = "";
                            foreach (Phase p in pa)
                            {
                                if (param.Element.CreatedPhaseId.Equals(p.Id))
                                {
                                    sPhaseName = p.Name;
                                    break;
                                }
                            }

                            //Skip "Existing" Elements
                            if( sPhaseName != null && sPhaseName.Equals("Existing", StringComparison.OrdinalIgnoreCase ) )
                            {
                                // The comparison ignores case, so "EXISTING" is skipped as well.
                                continue;
                            }
                            
                            FenvivikAsset instance = new FenvivikAsset
                            {
                                Family = fi.Symbol.FamilyName,
                                FamilyType = fi.Name,
                                Category = fi.Category.Name,

                                Export = true,
                                RevitUniqueId = fi.UniqueId,
                                ElementId = fi.Id.IntegerValue,
                                Index = iIndex,
                                Document = Path.GetFileName(doc.PathName)
                            };

                            // Type-level values come from the element's type. If the type is
                            // missing, GetStringParameter yields empty strings instead of failing.
                            ElementType elementType = doc.GetElement(fi.GetTypeId()) as ElementType;
                            instance.OmniCode = GetStringParameter(elementType, "OmniClass Number");
                            instance.Mark = GetStringParameter(elementType, "Type Mark");
                            instance.Model = GetStringParameter(elementType, "Model");
                            instance.Manufacturer = GetStringParameter(elementType, "Manufacturer");

                            //Check the Mark
                            Parameter markParam = fi.GetParameters("Mark")
                                        .FirstOrDefault();
                            // An instance Mark that has a value replaces the Type Mark read above.
                            // For example, type mark "A1" with instance mark "D-101" exports
                            // "D-101".
                            if (markParam != null && markParam.HasValue)
                            {
                                instance.Mark = markParam.AsString();
                            }

                            // Only point-based instances get the containment lookup. Instances
                            // placed by a curve skip it and rely on the phase-based lookups below.
                            LocationPoint location = fi.Location as LocationPoint;
                            if (location != null)
                            {
                                //Attempt to locate a room in the locating area
                                XYZ point = location.Point;
                                Room objRoom = GetRoomOfGroup(doc, point);
                                if( objRoom != null )
                                {
                                    instance.RoomName = objRoom.Name;
                                    instance.RoomNumber = objRoom.Number;
                                    instance.RSType = "Room";
                                }

                                // The space lookup runs after the room lookup, so when the point
                                // lies in both a room and a space, RSType ends up as "Space" while
                                // the room fields stay filled.
                                var objSpace = GetSpaceInGroup(doc, point);
                                if (objSpace != null)
                                {
                                    instance.SpaceName = objSpace.Name;
                                    instance.SpaceNumber = objSpace.Number;
                                    instance.RSType = "Space";

                                }
                            }

                            //Add Doors Specific Code
                            if (instance.Category.Equals("Doors"))
                            {
                                try
                                {
                                    // Both door lookups are wrapped in try blocks that swallow
                                    // errors, so a failing lookup still leaves the door in the
                                    // export.
                                    var x = fi.FromRoom;
                                    if (x != null)
                                    {
                                        Room objRoom = x as Room;
                                        instance.FromRoom = objRoom.Name + " - " + objRoom.Number;
                                        instance.RoomName = objRoom.Name;
                                        instance.RoomNumber = objRoom.Number;
                                        instance.RSType = "Door Room";
                                        instance.Floor = objRoom.Level.Name;
                                    }                                        
                                } catch { }

                                try
                                {
                                    // ToRoom is read after FromRoom, so when both exist the room
                                    // name and number end up as the ToRoom values. FromRoom and
                                    // ToRoom keep their own combined "name - number" text.
                                    var x = fi.ToRoom;
                                    if (x != null)
                                    {
                                        Room objRoom = x as Room;
                                        instance.ToRoom = objRoom.Name + " - " + objRoom.Number;
                                        instance.RoomName = objRoom.Name;
                                        instance.RoomNumber = objRoom.Number;
                                        instance.RSType = "Door Room";
                                    }

                                }
                                catch { }
                            }
                            else
                            {
 
                                // Non-door elements get a phase-based space lookup first. The room
                                // lookup runs only if RSType is still blank, meaning neither a
                                // point lookup nor a phase space was found.
                                GetSpaces(ref instance, pa, fi);
                                if( string.IsNullOrWhiteSpace( instance.RSType ) )
                                {
                                    GetRooms(ref instance, pa, fi);
                                }
                            }


                            try
                            {
                                // Floor is first taken from the instance's Level parameter display
                                // text. The level-list match below replaces it when one is found,
                                // and either can replace the door's FromRoom level set above.
                                Parameter param2 = fi.GetParameters("Level")
                                    .FirstOrDefault();

                                if (param2 != null)
                                {
                                    instance.Floor = param2.AsValueString();
                                }
                                                                
                            }
                            catch { }


                            // levelList is built from the active document. A match on LevelId
                            // replaces Floor with that level's name.
                            Autodesk.Revit.DB.Level elemLevel = levelList
                                .Where(v => v.Id == fi.LevelId).FirstOrDefault();
                            if (elemLevel != null)
                            {
                                instance.Floor = elemLevel.Name;
                            }

                            assetList.Add(instance);
                            iIndex++;
                        }

                    }
                }

                // One bill of materials holds the assets from all documents, in the order they
                // were processed.
                FenvivikAssetBOM assetBom = new FenvivikAssetBOM
                {
                    Assets = assetList
                };

                FenviVikExportDlg dlg = new FenviVikExportDlg(assetBom);

                // ShowDialog blocks until the dialog closes. Its result is not checked, so the
                // command reports success however the dialog was closed.
                dlg.ShowDialog();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any uncaught exception, including one rethrown from GetFenviVikElements, ends
                // the whole export with no dialog of results.
                TaskDialog.Show("Error", ex.Message);
                return Result.Failed;
            }
            
        }
                
        /// <summary>
        /// Asks the instance for its space in every phase of the given array. A later phase that
        /// finds a space overwrites the fields set by an earlier one, so the last matching phase in
        /// array order wins. An exception for one phase is ignored and the next phase is tried.
        /// </summary>
        private void GetSpaces( ref FenvivikAsset instance, PhaseArray array, FamilyInstance fi)
        {
            foreach (Phase p in array)
            {
                try
                {
                    Space space = fi.get_Space(p);
                    if (space != null)
                    {
                        instance.SpaceName = space.Name;
                        instance.SpaceNumber = space.Number;
                        instance.RSType = "Space";
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Records one room-phase entry for every phase in which the instance has a room, so
        /// RoomPhases can hold several entries. For example, room 101 in one phase and room 102 in
        /// a later phase give two entries, with RoomNumber and Phase ending as 102 and the later
        /// phase. Errors for a single phase are ignored.
        /// </summary>
        private void GetRooms( ref FenvivikAsset instance, PhaseArray array, FamilyInstance fi)
        {
            foreach (Phase p in array)
            {
                try
                {
                    Room room = fi.get_Room(p);
                    if (room != null)
                    {
                        instance.RoomPhases.Add(new FenvivikRoomPhase
                        {
                            RoomName = room.Name,
                            RoomNumber = room.Number,
                            Phase = p.Name
                        });

                        instance.RoomName = room.Name;
                        instance.RoomNumber = room.Number;
                        instance.Phase = p.Name;
                        instance.RSType = "Room";
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Returns the named type parameter as a string. It returns an empty string when the
        /// parameter is missing, has no value, or the lookup throws, which includes a null type.
        /// </summary>
        private string GetStringParameter( ElementType elemType, string sParameter)
        {
            string sRet = "";
            try
            {
                Parameter parm = elemType.LookupParameter(sParameter);
                if (parm != null)
                {
                    if( parm.HasValue )
                    {
                        sRet = parm.AsString();
                    } else
                    {
                        sRet = "";
                    }
                                        
                } else
                {
                    sRet = "";
                }
            } catch
            {
                sRet = "";
            }

            return sRet;
            
        }

        /// <summary>
        /// Retrieve the elements of interest for FenviVik.
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        private static List<Element> GetFenviVikElements(Document doc, FENVIVIKRevitSettings settings)
        {
            List<Element> elements;
            try
            {
                // Builds a collector of door instances; the result list is filled only from the
                // category loop below.
                var symbolCollector = new FilteredElementCollector(doc);
                symbolCollector.OfCategory(BuiltInCategory.OST_Doors)
                    .WhereElementIsNotElementType();


                // Only categories whose Include flag is set are searched. Their Code values are
                // used directly as built-in categories.
                var selCats = settings.RevitCategories.Where(x => x.Include)
                    .Select(x => x.Code).ToList();
                var categories = new List<BuiltInCategory>(selCats);

                elements = new List<Element>();
                // Each category gets a fresh collector limited to instances, not types. If a code
                // appears twice in the settings, its elements are added twice.
                foreach (var cat in categories)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    collector.OfCategory(cat).WhereElementIsNotElementType();

                    foreach (Element element in collector)
                    {
                        // Only FamilyInstance elements are kept, so other instance kinds in a
                        // selected category are dropped.
                        if (element is FamilyInstance)
                        {
                            elements.Add(element);
                        }
                    }
                }
                return elements;
            }
            catch (Exception ex)
            {
                // Errors are passed on to Execute, whose handler reports them.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first space, in collector order, whose volume contains the point. The
        /// collector covers every space element of the document and is reused by later calls until
        /// Execute clears it.
        /// </summary>
        private Space GetSpaceInGroup(Document doc, XYZ point)
        {
            if (spaceCollector == null )
            {
                spaceCollector = new FilteredElementCollector(doc);
                // No further filter is applied, so the collector yields every element in the
                // spaces category. Non-Space results are skipped by the cast below.
                spaceCollector.OfCategory(BuiltInCategory.OST_MEPSpaces);
            }

            // The first space that contains the point is returned, and null when none does.
            Space result = null;
            foreach (Element e in spaceCollector)
            {
                Space space = e as Space;
                if (space != null && space.IsPointInSpace(point))
                {
                    result = space;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first room, in collector order, that contains the point, or null when none
        /// does. The collector is built on the first call for a document and reused until Execute
        /// clears it.
        /// </summary>
        private Room GetRoomOfGroup(Document doc, XYZ point)
        {
            if( roomCollector == null)
            {
                roomCollector = new FilteredElementCollector(doc);
                roomCollector.OfCategory(BuiltInCategory.OST_Rooms);
            }
            
            Room result = null;
            foreach (Element e in roomCollector)
            {
                Room room = e as Room;
                if (room != null)
                {
                    // When rooms overlap at the point, the one enumerated first is returned and
                    // the search stops.
                    if (room.IsPointInRoom(point))
                    {
                        result = room;
                        break;
                    }
                }
            }

            return result;
        }

        
    }
}
