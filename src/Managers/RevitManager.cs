/*
 * Static helpers over a Revit document. They find the open UI view for the active view, collect
 * elements, and read or write parameters by name or built-in id. They also find which family
 * instances of one category lie in a room. That room search works in two steps. It first fixes a
 * vertical range: the room's level up to the next level above the room's upper limit. It then
 * keeps instances that are active in a chosen phase, whose location Z falls in that range, and
 * whose bounding-box centre, lowered to one foot above the room's level, lies inside the room. The
 * phase used is the document's last phase, from GetDesiredPhaseBasis. GetRooms drives this for
 * every placed room, but only writes counts to debug output.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PrineZa.RevitUtilities.Managers
{
    class RevitManager
    {
        /// <summary>
        /// Eager singleton with a private constructor. Every other member is static, so the
        /// instance carries no state.
        /// </summary>
        private static readonly RevitManager _Instance = new RevitManager();

      

        private RevitManager()
        {

        }
       

        public static RevitManager Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Matches open UI views against the active view's id and returns the first match. It
        /// returns null when no open UI view shows the active view.
        /// </summary>
        public static UIView GetActiveUiView(UIDocument uidoc)
        {
            // Choose the active view
            Document doc = uidoc.Document;
            View view = doc.ActiveView;

            // Loop over the opened UIViews to get UIView that corresponds to active view
            IList<UIView> views = uidoc.GetOpenUIViews();
            UIView uiview = null;
            foreach (var v in views)
            {
                if (v.ViewId.Equals(view.Id))
                {
                    uiview = v;
                    break;
                }
            }
            return uiview;
        }

        /// <summary>
        /// Keeps non-type elements whose category reports material quantities; elements with no
        /// category are skipped.
        /// </summary>
        public static List<Element> GetAllModelElements(Document doc)
        {
            List<Element> elements = new List<Element>();

            FilteredElementCollector collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();

            foreach(var c in collector)
            {
                if (c.Category != null && c.Category.HasMaterialQuantities)
                {
                    elements.Add(c);
                }
            }
            return elements;
        }
        /// <summary>
        /// The phase basis is worked out once and shared by every room. Unplaced rooms are skipped
        /// so only rooms with a location and non-zero area are searched.
        /// </summary>
        public static void GetRooms(Document doc)
        {
            
            RoomFilter rFilter = new RoomFilter();

            
            Phase phsBasis = GetDesiredPhaseBasis(doc);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.WherePasses(rFilter).WhereElementIsNotElementType();
            // ToList runs the collector once just to count; the foreach below runs it again.
            int i = collector.ToList().Count();

            if (i > 0)
            {
                foreach (var el in collector)
                {
                    Autodesk.Revit.DB.Architecture.Room rm = el as Autodesk.Revit.DB.Architecture.Room;
                    if (!IsRoomPlaced(rm))
                        continue;

                    // A fixed integer is cast to BuiltInCategory and used as the category to
                    // search for in each room.
                    BuiltInCategory cat = (BuiltInCategory)(-2000171);
                    List<FamilyInstance> lst = FamilyInstanceCategoryInThisRoom(rm, cat, doc, phsBasis);
                    System.Diagnostics.Debug.WriteLine($"{rm.Name} has {lst.Count} instances");
                }
            }
        }

        /// <summary>
        /// Every branch lands on the last phase. Size 1 gives index 0, size 2 gives index 1, and
        /// size 5 gives d = 4.
        /// </summary>
        public static Phase GetDesiredPhaseBasis(Document doc)
        {
            int d = doc.Phases.Size - 1;
            Autodesk.Revit.DB.Phase result = doc.Phases[0];

            if (doc.Phases.Size == 1)
            {
                result = doc.Phases[0];
            }
            if (doc.Phases.Size == 2)
            {
                result = doc.Phases[1];
            }
            if (doc.Phases.Size > 2)
            {
                result = doc.Phases[d];
            }
            return result;
        }

        public static List<FamilyInstance> FamilyInstanceCategoryInThisRoom(Autodesk.Revit.DB.Architecture.Room _room, BuiltInCategory bic, Document _Doc, Phase phsBasis)
        {
            ProjectLocation pLoc = _Doc.ActiveProjectLocation;

            XYZ point = new XYZ(0.0, 0.0, 0.0);

            ProjectPosition pPos = pLoc.GetProjectPosition(point);
            double div = pPos.Elevation;
            // div is reset to 0 after being read, so every "+ div" below adds nothing.
            div = 0;
            
            bool TestIt = false;
            double LimitOffset = (_room.Level.Elevation + div); 

            // Default top of the room when it has no upper limit: 7.5 feet above its level. A
            // level at 10 gives 17.5.
            double UpperLimit = _room.Level.Elevation+div+7.5;
            double offSet = 0.1;

            // Look for LimitOffset and align with height of room
            if (_room.UpperLimit != null)
            {
                // The room's limit offset is added to its upper level, less 0.1. An upper level at
                // 10 with offset 8 gives 17.9.
                UpperLimit = _room.UpperLimit.Elevation + div + _room.LimitOffset - (offSet);
            }
            else
            {
            }
            
            // level of UpperLimit


            double lastUpperLimit = UpperLimit;

            FilteredElementCollector collectorLevels = new FilteredElementCollector(_Doc);
            ICollection<Element> elemLevels = collectorLevels.OfClass(typeof(Level)).ToElements();

            Level AboveUpperLimit = null;
            double deltaLevel = 1000;
            string MyMessage = "";
            // Finds the nearest level strictly above UpperLimit. Only levels less than 1000 feet
            // above can win, because deltaLevel starts there. With UpperLimit 17.9 and levels at
            // 10, 20 and 30, the level at 20 wins (delta 2.1). If no level is found,
            // lastUpperLimit keeps UpperLimit.
            foreach (var elem in elemLevels)
            {
                Level level = elem as Level;
                if (level != null)
                {
                    // TestIt is false, so neither this message text nor the box below is ever
                    // produced.
                    if (TestIt)
                        MyMessage += "Level Name=" + level.Name + "\nLevel Elev=" + level.Elevation.ToString() + "\n\n";
                    if (level.Elevation > UpperLimit)
                    {
                        double thisDelta = level.Elevation - UpperLimit;
                        if (thisDelta < deltaLevel)
                        {
                            deltaLevel = thisDelta;
                            AboveUpperLimit = level;
                        }
                    }
                }
            }
            if (AboveUpperLimit != null)
            {
                lastUpperLimit = AboveUpperLimit.Elevation; 
                if(TestIt) 
                    MessageBox.Show("Next higher Level above room's LimitOffset \nName =" + AboveUpperLimit.Name.ToString() + "\nelev =" + lastUpperLimit.ToString(), "Next higher Level Results");

            }

            
            List<FamilyInstance> lstFi = new List<FamilyInstance>();
            try
            {
                // Non-type, view-independent family instances of the requested category only.
                FilteredElementCollector cols = new FilteredElementCollector(_Doc);
                cols.WhereElementIsNotElementType().WhereElementIsViewIndependent()
                .OfCategory(bic).OfClass(typeof(FamilyInstance));

                bool ShowRoomBaseOffsetMessage = true;
                foreach (FamilyInstance i in cols)
                {
                    try
                    {
                        BoundingBoxXYZ boundingBoxXYZ = i.get_BoundingBox(null);
                        if (boundingBoxXYZ == null)
                        {
                            // Instances without a bounding box cannot give a centre point and are
                            // skipped.
                            continue;
                        }

                        double zHeight = 0;
                      
                       // The test height is fixed at one foot above the room's level, not taken
                       // from the instance. That is why a room base offset above one foot triggers
                       // the warning below.
                       zHeight = _room.Level.Elevation + 1 + div;

                        // An instance without a point location makes this cast null. The next line
                        // then throws, the inner catch shows the message, and that instance is
                        // skipped.
                        LocationPoint locationpoint = i.Location as LocationPoint;
                        double locz = locationpoint.Point.Z + div;


                        //Quick test for any room base offsets greater than 1
                        if (_room.BaseOffset > 1)
                        {
                            // Only show this once
                            if (ShowRoomBaseOffsetMessage)
                            {
                                TaskDialog.Show("Warning", "The room Base Offset is set higher than 1 foot." +
                                    "Some items will not be counted.");
                                ShowRoomBaseOffsetMessage = false;
                            }
                        }

                        XYZ center = new XYZ((boundingBoxXYZ.Min.X + boundingBoxXYZ.Max.X) / 2,
                                             (boundingBoxXYZ.Min.Y + boundingBoxXYZ.Max.Y) / 2,
                                             zHeight);
                        // Instances that are past, demolished, future or temporary in the basis
                        // phase are left out; other statuses, such as New and Existing, pass.
                        ElementOnPhaseStatus ph = i.GetPhaseStatus(phsBasis.Id);
                        if (ph != ElementOnPhaseStatus.Past &&
                            ph != ElementOnPhaseStatus.Demolished &&
                            ph != ElementOnPhaseStatus.Future &&
                            ph != ElementOnPhaseStatus.Temporary)
                        {

                            // Inclusive range from the room's level to the next level above. With
                            // a level at 10 and lastUpperLimit 20, a Z of 10 or 20 passes, but
                            // 20.5 fails.
                            if (locz >= _room.Level.Elevation + div && locz <= lastUpperLimit + div)
                            {
                                if (_room.IsPointInRoom(center))
                                {
                                    lstFi.Add(i);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }
                return lstFi;
            }
            catch
            {
                // A failure building the collector returns an empty list instead of throwing.
                return new List<FamilyInstance>();
            }
        }
        // Does not seem to be need for any revit DB or api purposes, but spaces that are not placed still show in the 
        // collectors.  So this could be a way to determine if they are placed in the model or not.
        
        public static bool IsRoomPlaced(Autodesk.Revit.DB.Architecture.Room _Room)
        {
            try
            {
                //Rooms may contain bad data and produce incorrect results.
                if (_Room.Location != null && Math.Round(_Room.Area) != 0.0)
                    return true;

                return false;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks the element up by id, then uses the name-based overload.
        /// </summary>
        public static void SetStringParameter(ElementId elemId, string paramName, string value, Document doc)
        {
            Autodesk.Revit.DB.Element elem = doc.GetElement(elemId);
            SetStringParameter(elem, paramName, value);
        }

        /// <summary>
        /// Sets the first parameter whose definition name matches; a name with no match changes
        /// nothing. Revit only accepts Set inside an open transaction, so callers must have one
        /// started.
        /// </summary>
        public static void SetDoubleParameter(Autodesk.Revit.DB.Element elemType, string paramName, double value)
        {
            List<Parameter> lst = GetParameterList(elemType);

            Parameter param = lst.Where(x => x.Definition.Name == paramName).FirstOrDefault();

            if (param != null)
                param.Set(value);

        }

        public static void SetStringParameter(Autodesk.Revit.DB.Element elemType, string paramName, string value)
        {
            List<Parameter> lst = GetParameterList(elemType);
            Parameter param = lst.Where(x => x.Definition.Name == paramName).FirstOrDefault();
           
            if (param != null)
                param.Set(value);

        }

        /// <summary>
        /// Returns 0 when no parameter has that name, which cannot be told apart from a stored 0.
        /// </summary>
        public static double GetDoubleParameter(Autodesk.Revit.DB.Element elemType, string paramName)
        {
            double value = 0;

            List<Parameter> lst = GetParameterList(elemType);

            Parameter param = lst.Where(x => x.Definition.Name == paramName).FirstOrDefault();

            if (param != null)
                value = param.AsDouble();

            return value;
        }

        /// <summary>
        /// Returns an empty string when no parameter has that name; otherwise returns whatever
        /// AsString gives.
        /// </summary>
        public static string GetStringParameter(Autodesk.Revit.DB.Element elemType, string paramName)
        {
            string value = string.Empty;

            List<Parameter> lst = GetParameterList(elemType);

            Parameter param = lst.Where(x => x.Definition.Name == paramName).FirstOrDefault();

            if (param != null)
                value = param.AsString();

            return value;
        }

        /// <summary>
        /// Uses the built-in parameter id directly instead of matching by name, so the user's
        /// language and naming do not matter.
        /// </summary>
        public static string GetStringParameter(Autodesk.Revit.DB.Element elemType, BuiltInParameter paraIndex)
        {
            string value = string.Empty;

            Parameter param = elemType.get_Parameter(paraIndex);
            if (param != null)
                value = param.AsString();

            return value;
        }

        /// <summary>
        /// Copies the element's parameter set into a list so LINQ can filter it. Each get or set
        /// call builds a new copy.
        /// </summary>
        private static List<Parameter> GetParameterList(Autodesk.Revit.DB.Element elem)
        {
            List<Parameter> lst = elem.Parameters.Cast<Parameter>().ToList();
            return lst;
        }

    }
}
