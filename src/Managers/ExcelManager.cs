/*
 * Writes lists of Revit doors or assets into a new Excel workbook through COM interop and leaves
 * Excel open for the user to see. Both export methods first call InitializeExcel, which starts a
 * hidden Excel instance and stores it and a new workbook in the shared static fields. They then
 * write a header row on the first sheet, fill one row per item from row 2 down, rename the sheet
 * and autofit its columns. Each call replaces the instance held in the fields, and nothing in this
 * class closes Excel or the workbook. Errors reach the caller only after the finally block has
 * made any started Excel visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PrineZa.RevitUtilities.Datastructures;
using PrineZa.RevitUtilities.Viewmodels;
using Excel = Microsoft.Office.Interop.Excel;

namespace PrineZa.RevitUtilities.Managers
{
    internal static class ExcelManager
    {
        /// <summary>
        /// Set by InitializeExcel and read by both exports; the finally blocks test it for null to
        /// decide whether there is an Excel window to show.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Application MyApp;
        /// <summary>
        /// Workbook added to MyApp by InitializeExcel; its first sheet is the one both exports
        /// write to.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Workbook MyBook;

        /// <summary>
        /// Writes one row per door, grouped by PhaseCreated and sorted by Level within each group.
        /// For example, doors with phases [New, Existing, New] give the group order New then
        /// Existing, so every New door comes before every Existing door. An empty list leaves only
        /// the header row.
        /// </summary>
        public static void ExportDoors(List<FENVIVIKDoor> doors)
        {
            try
            {
                //open excel and extract data
                InitializeExcel();

                // Excel sheet indexes start at 1, so this is the workbook's first sheet.
                Microsoft.Office.Interop.Excel.Worksheet MySheet = (Microsoft.Office.Interop.Excel.Worksheet)MyBook.Sheets[1];

                //write header row
                MySheet.Cells[1, 1] = "Level";
                MySheet.Cells[1, 2] = "Mark";
                MySheet.Cells[1, 3] = "Family and Type";
                MySheet.Cells[1, 4] = "From Room Number";
                MySheet.Cells[1, 5] = "To Room Number";
                MySheet.Cells[1, 6] = "Phase Created";
                MySheet.Cells[1, 7] = "Phase Demolished";

                //Get list of phase created strings from doors list
                List<string> PhaseList = doors
                    .GroupBy(p => p.PhaseCreated)
                    .Select(g => g.First().PhaseCreated)
                    .ToList();

                //start at second row; first row is the header. The rows run on through every
                //phase group, so each door gets its own row.
                int currentrow = 2;

                // PhaseList holds each distinct PhaseCreated value in the order it first appears
                // in the input, including a null phase if one occurs. Each pass filters the whole
                // door list again for that phase.
                foreach (string phase in PhaseList)
                {

                    //create a list for each phase then order by Level
                    List<FENVIVIKDoor> unordered = doors.Where(x => x.PhaseCreated == phase).ToList();
                    // OrderBy is a stable sort, so doors on the same level keep their input order.
                    List<FENVIVIKDoor> ordered = unordered.OrderBy(c => c.Level).ToList();

                    //iterate through each door and write data to spreadsheet
                    foreach (FENVIVIKDoor doorObject in ordered)
                    {
                        MySheet.Cells[currentrow, 1] = doorObject.Level;
                        MySheet.Cells[currentrow, 2] = doorObject.Mark;
                        // Joins the two values with a colon, e.g. "Single-Flush: 36x84".
                        MySheet.Cells[currentrow, 3] = doorObject.Family + ": " + doorObject.FamilyInstance;
                        MySheet.Cells[currentrow, 4] = doorObject.FromRoomNumber;
                        MySheet.Cells[currentrow, 5] = doorObject.ToRoomNumber;
                        MySheet.Cells[currentrow, 6] = doorObject.PhaseCreated;
                        MySheet.Cells[currentrow, 7] = doorObject.PhaseDemolished;

                        //go to next row
                        currentrow = currentrow + 1;

                    }
                }

                //label active worksheet
                MySheet.Name = "Summary";

                //auto fit columns and make visible
                MySheet.Columns.AutoFit();

            }
            //catch excel error and throw to UI
            catch (Exception ex)
            {
                throw ex;
            }

            //make excel visible whenever it started
            finally
            {
                // Excel is shown even when writing fails, so the user can see whatever was written
                // before the error; where it never started, the initialisation error goes on.
                if (MyApp != null)
                    MyApp.Visible = true;
            }


        }

        /// <summary>
        /// Writes assets in input order with no grouping or sorting, one row each from row 2 down.
        /// The same building number goes on every row. Column 1 has a header but is never filled.
        /// </summary>
        public static void ExporttoExcel(string sPath, List<FenvivikAsset> assets, string sBuildingNumber)
        {
            try
            {
                //open excel and extract data
                InitializeExcel();

                Microsoft.Office.Interop.Excel.Worksheet MySheet = (Microsoft.Office.Interop.Excel.Worksheet)MyBook.Sheets[1];

                //write header row
                MySheet.Cells[1, 1] = "Facility Asset Id";
                MySheet.Cells[1, 2] = "Revit ExtIdentifier";
                MySheet.Cells[1, 3] = "Revit Element Id";
                MySheet.Cells[1, 4] = "Revit File";
                MySheet.Cells[1, 5] = "Asset Name (Revit Category/Mark)";
                MySheet.Cells[1, 6] = "Asset Description";
                MySheet.Cells[1, 7] = "Building #";
                MySheet.Cells[1, 8] = "Floor #";
                MySheet.Cells[1, 9] = "Room #";
                MySheet.Cells[1, 10] = "From";
                MySheet.Cells[1, 11] = "To";
                MySheet.Cells[1, 12] = "Phase Created";
                MySheet.Cells[1, 13] = "Phase Demolished";
                MySheet.Cells[1, 14] = "CMS Location (Facility Internal Use)";
                MySheet.Cells[1, 15] = "Asset Group (Facility Internal Use)";
                MySheet.Cells[1, 16] = "Manufacturer";
                MySheet.Cells[1, 17] = "Model Number";
                MySheet.Cells[1, 18] = "Serial Number";
                MySheet.Cells[1, 19] = "Warranty Guarantor Parts";
                MySheet.Cells[1, 20] = "Warranty Start Date (mm/dd/yy)";
                MySheet.Cells[1, 21] = "Warranty End Date (mm/dd/yy)";
                MySheet.Cells[1, 22] = "Spec Section # (Matching Spec Section # of Submittal)";
                // Text format is set on the building, floor and room columns before any values are
                // written, so entries such as "0101" stay text and keep their leading zeros.
                MySheet.Columns[7, Type.Missing].NumberFormat = "@";
                MySheet.Columns[8, Type.Missing].NumberFormat = "@";
                MySheet.Columns[9, Type.Missing].NumberFormat = "@";
                // Each header cell in columns 1 to 22 is shaded one at a time.
                MySheet.Cells[1, 1].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 2].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 3].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 4].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 5].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 6].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 7].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 8].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 9].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 10].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 11].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 12].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 13].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 14].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 15].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 16].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 17].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 18].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 19].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 20].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 21].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;
                MySheet.Cells[1, 22].Interior.Color = Excel.XlRgbColor.rgbAliceBlue;

                //start at second row; first row is the header
                int currentrow = 2;
                //iterate through each asset and write data to spreadsheet
                foreach (FenvivikAsset curAsset in assets)
                {
                    // Revit Unique ID
                    MySheet.Cells[currentrow, 2] = curAsset.RevitUniqueId;
                    // Element Id
                    MySheet.Cells[currentrow, 3] = curAsset.ElementId;
                    // File Asset comes from
                    MySheet.Cells[currentrow, 4] = curAsset.Document ?? "";
                    // Category / Mark
                    MySheet.Cells[currentrow, 5] = $"{curAsset.Category} / {curAsset.Mark}";
                    // Family / FamilyType
                    string sFam = curAsset.Family.Trim();
                    // The trimmed values are used only for the comparison below; the untrimmed
                    // Family and FamilyType are what get written.
                    string sFamType = curAsset.FamilyType.Trim();
                    // Family "Basic Wall" and FamilyType "basic wall " match after trimming and
                    // ignoring case, so only "Basic Wall" is written. Otherwise both appear, e.g.
                    // "Pump - P1".
                    if (sFam.Equals(sFamType, StringComparison.OrdinalIgnoreCase))
                    {
                        MySheet.Cells[currentrow, 6] = curAsset.Family;
                    }
                    else
                    {
                        MySheet.Cells[currentrow, 6] = string.Format("{0} - {1}", curAsset.Family, curAsset.FamilyType);
                    }

                    // Building Number
                    MySheet.Cells[currentrow, 7] = sBuildingNumber;
                    // Floor
                    MySheet.Cells[currentrow, 8] = curAsset.Floor;
                    // Room/Space/Door Number
                    if (string.IsNullOrWhiteSpace(curAsset.RSType)) { }
                    else if (curAsset.RSType.Equals("Space", StringComparison.OrdinalIgnoreCase))
                    {
                        // A blank RSType leaves column 9 empty. "Space", in any letter case,
                        // writes SpaceNumber, and any other value, including "Room" and "Door
                        // Room", writes RoomNumber.
                        MySheet.Cells[currentrow, 9] = curAsset.SpaceNumber;
                    }
                    else
                    {
                        MySheet.Cells[currentrow, 9] = curAsset.RoomNumber;
                    }

                    // From / To
                    if (!string.IsNullOrWhiteSpace(curAsset.RSType))
                    {
                        // These comparisons are case-sensitive, unlike the one for column 9. An
                        // RSType of "space" therefore puts SpaceNumber in column 9 but leaves From
                        // and To empty.
                        if (curAsset.RSType.Equals("Room"))
                        {
                            MySheet.Cells[currentrow, 10] = curAsset.FromRoom;
                            MySheet.Cells[currentrow, 11] = curAsset.ToRoom;
                        }
                        else if (curAsset.RSType.Equals("Space"))
                        {
                            // Space rows put the space's name under From and its number under To.
                            MySheet.Cells[currentrow, 10] = curAsset.SpaceName;
                            MySheet.Cells[currentrow, 11] = curAsset.SpaceNumber;
                        }
                        else if (curAsset.RSType.Equals("Door Room"))
                        {
                            MySheet.Cells[currentrow, 10] = curAsset.FromRoom;
                            MySheet.Cells[currentrow, 11] = curAsset.ToRoom;
                        }
                        else
                        {
                            // An RSType that matches none of the three values writes empty strings
                            // to both columns.
                            MySheet.Cells[currentrow, 10] = "";
                            MySheet.Cells[currentrow, 11] = "";
                        }
                    }
                    else
                    {
                        MySheet.Cells[currentrow, 10] = "";
                        MySheet.Cells[currentrow, 11] = "";
                    }
                    // Columns 14, 15 and 18 to 21 have headers but get no data. The OmniCode is
                    // written to column 22, under the spec section.
                    MySheet.Cells[currentrow, 12] = curAsset.PhaseCreated;
                    MySheet.Cells[currentrow, 13] = curAsset.PhaseDemolished;
                    // Manufacturer
                    MySheet.Cells[currentrow, 16] = curAsset.Manufacturer;
                    // Model
                    MySheet.Cells[currentrow, 17] = curAsset.Model;
                    // Omniclass
                    MySheet.Cells[currentrow, 22] = curAsset.OmniCode;
                    //go to next row
                    currentrow = currentrow + 1;
                }

                //label active worksheet
                MySheet.Name = "Summary";

                //auto fit columns and make visible
                MySheet.Columns.AutoFit();

            }
            //catch excel error and throw to UI
            catch (Exception ex)
            {
                throw ex;
            }

            //make excel visible whenever it started
            finally
            {
                if (MyApp != null)
                    MyApp.Visible = true;
            }


        }

        /// <summary>
        /// Called at the start of each export. It overwrites MyApp and MyBook and keeps Excel
        /// hidden until the export's finally block shows it. On failure it throws a new exception
        /// that carries only the original message with a prefix. If Excel starts but adding the
        /// workbook fails, MyApp is already set, so the caller's finally still shows that empty
        /// Excel.
        /// </summary>
        public static void InitializeExcel()
        {
            try
            {
                // Marshal.GetTypeFromCLSID looks up the COM type registered for the given class
                // id. Activator.CreateInstance then starts that COM server, and the result is cast
                // to the Excel Application interface.
                MyApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                MyApp.Visible = false;

                // The exports reach this workbook's sheet through Sheets[1].
                MyBook = MyApp.Workbooks.Add(1);

            }
            catch (Exception ex)
            {
                throw new Exception("Exception Initializing Microsoft Excel: " + ex.Message);
            }
        }
    }
}
