/*
 * Writes a list of assets to a new .xlsx file and then opens that file with the program the shell
 * associates with it. The single static method builds an in-memory NPOI workbook with one
 * "Summary" sheet. It fills a fixed 20-column header row and then one row per asset, deriving the
 * room columns from each asset's RSType. It saves the workbook to the given path, closes the file,
 * waits, and launches it.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PrineZa.RevitUtilities.Viewmodels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PrineZa.RevitUtilities.Managers
{
    public static class NPOIManager
    {
        /// <summary>
        /// Any file already at sPath is replaced. An empty asset list still produces a workbook
        /// with only the header row. The building number is copied unchanged into every data row.
        /// </summary>
        public static void ExportToExcel(string sPath, List<FenvivikAsset> assets, string sBuildingNumber)
        {
            using (var fs = new FileStream(sPath, FileMode.Create, FileAccess.Write))
            {
                // Nothing reaches the disk until workbook.Write; until then the stream only holds
                // an empty, truncated file.
                IWorkbook workbook = new XSSFWorkbook();

                ISheet sheet1 = workbook.CreateSheet("Summary");

                int rowNumber = 0;

                // The header cell indexes 0–19 must stay aligned with the cell indexes used for
                // each asset row below.
                IRow row = sheet1.CreateRow(rowNumber);

                row.CreateCell(0).SetCellValue("FENVIVIK Asset Id");
                row.CreateCell(1).SetCellValue("Revit ExtIdentifier");
                row.CreateCell(2).SetCellValue("Revit Element Id");
                row.CreateCell(3).SetCellValue("Revit File");
                row.CreateCell(4).SetCellValue("Asset Name (Revit Category / Mark)");
                row.CreateCell(5).SetCellValue("Asset Description (Revit Family / Type)");
                row.CreateCell(6).SetCellValue("Building #");
                row.CreateCell(7).SetCellValue("Floor #");
                row.CreateCell(8).SetCellValue("Room #");
                row.CreateCell(9).SetCellValue("From Room");
                row.CreateCell(10).SetCellValue("To Room");
                row.CreateCell(11).SetCellValue("CMS Location (FENVIVIK Internal Use)");
                row.CreateCell(12).SetCellValue("Asset Group");
                row.CreateCell(13).SetCellValue("Manufacturer");
                row.CreateCell(14).SetCellValue("Model Number");
                row.CreateCell(15).SetCellValue("Serial Number");
                row.CreateCell(16).SetCellValue("Warranty Guarantor Parts");
                row.CreateCell(17).SetCellValue("Warranty Start Date (mm/dd/yy)");
                row.CreateCell(18).SetCellValue("Warranty End Date (mm/dd/yy)");
                row.CreateCell(19).SetCellValue("Spec Section # (Matching Spec Section # of Submittal)");


                // Data rows start directly under the header, and rowNumber advances by one per
                // asset.
                rowNumber = 1;

                foreach (var a in assets)
                {
                    row = sheet1.CreateRow(rowNumber);
                    row.CreateCell(0).SetCellValue("");
                    row.CreateCell(1).SetCellValue(a.RevitUniqueId);
                    // The element id is stored as text rather than as a numeric cell.
                    row.CreateCell(2).SetCellValue(a.ElementId.ToString());
                    row.CreateCell(3).SetCellValue(a.Document);
                    // For example, Category "Doors" and Mark "D12" give "Doors / D12". A null part
                    // interpolates as empty, giving "Doors / ".
                    string sCategoryAndMark = $"{a.Category} / {a.Mark}";
                    row.CreateCell(4).SetCellValue(sCategoryAndMark);
                    string sTypeAndName = $"{a.Family} / {a.FamilyType}";
                    row.CreateCell(5).SetCellValue(sTypeAndName);
                    row.CreateCell(6).SetCellValue(sBuildingNumber);
                    row.CreateCell(7).SetCellValue(a.Floor);
                    // Room # stays blank when RSType is blank or when the chosen number is blank.
                    // RSType equal to "Space" in any letter case uses SpaceNumber. Every other
                    // value, including "Room" and "Door Room", uses RoomNumber.
                    string sRoomNumber = "";
                    if (string.IsNullOrWhiteSpace(a.RSType))
                    {
                        sRoomNumber = "";
                    }
                    else
                    {
                        if (a.RSType.Equals("Space", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!string.IsNullOrWhiteSpace(a.SpaceNumber))
                            {
                                sRoomNumber = a.SpaceNumber;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(a.RoomNumber))
                            {
                                sRoomNumber = a.RoomNumber;
                            }
                        }
                    }
                    row.CreateCell(8).SetCellValue(sRoomNumber);

                    //For Room, use FromRoom and ToRoom as-is.
                    //For Space, use SpaceName in FromRoom and SpaceNumber in ToRoom
                    //For Door Room, set FromRoom and ToRoom as-is.
                    if (!string.IsNullOrWhiteSpace(a.RSType))
                    {
                        // These Equals calls are case-sensitive, unlike the Room # check above. An
                        // RSType of "space" therefore gets SpaceNumber in Room # but blank From/To
                        // Room cells.
                        if (a.RSType.Equals("Room"))
                        {
                            row.CreateCell(9).SetCellValue(a.FromRoom);
                            row.CreateCell(10).SetCellValue(a.ToRoom);
                        }
                        else if (a.RSType.Equals("Space"))
                        {
                            // For spaces the From/To pair holds the space's name and number rather
                            // than adjacent rooms.
                            row.CreateCell(9).SetCellValue(a.SpaceName);
                            row.CreateCell(10).SetCellValue(a.SpaceNumber);
                        }
                        else if (a.RSType.Equals("Door Room"))
                        {
                            row.CreateCell(9).SetCellValue(a.FromRoom);
                            row.CreateCell(10).SetCellValue(a.ToRoom);
                        }
                        else
                        {
                            // Unrecognised RSType values still create both cells, so each row has
                            // the same column set.
                            row.CreateCell(9).SetCellValue("");
                            row.CreateCell(10).SetCellValue("");
                        }
                    }
                    else
                    {
                        row.CreateCell(9).SetCellValue("");
                        row.CreateCell(10).SetCellValue("");
                    }
                    // Columns 0, 11, 12 and 15–18 are written empty so they appear as blank fields
                    // to fill in later.
                    row.CreateCell(11).SetCellValue("");
                    row.CreateCell(12).SetCellValue("");
                    row.CreateCell(13).SetCellValue(a.Manufacturer);
                    row.CreateCell(14).SetCellValue(a.Model);
                    row.CreateCell(15).SetCellValue("");
                    row.CreateCell(16).SetCellValue("");
                    row.CreateCell(17).SetCellValue("");
                    row.CreateCell(18).SetCellValue("");
                    row.CreateCell(19).SetCellValue(a.OmniCode);
                    rowNumber += 1;
                }

                // AutoSizeColumn measures the cells that exist at the time of the call, so it runs
                // only after every data row has been written.
                sheet1.AutoSizeColumn(0);
                sheet1.AutoSizeColumn(1);
                sheet1.AutoSizeColumn(2);
                sheet1.AutoSizeColumn(3);
                sheet1.AutoSizeColumn(4);
                sheet1.AutoSizeColumn(5);
                sheet1.AutoSizeColumn(6);
                sheet1.AutoSizeColumn(7);
                sheet1.AutoSizeColumn(8);
                sheet1.AutoSizeColumn(9);
                sheet1.AutoSizeColumn(10);
                sheet1.AutoSizeColumn(11);
                sheet1.AutoSizeColumn(12);
                sheet1.AutoSizeColumn(13);
                sheet1.AutoSizeColumn(14);
                sheet1.AutoSizeColumn(15);
                sheet1.AutoSizeColumn(16);
                sheet1.AutoSizeColumn(17);
                sheet1.AutoSizeColumn(18);

                // Serialises the whole workbook into the stream. The using block then closes the
                // file before it is opened below.
                workbook.Write(fs);

            }
            // Pauses two seconds on the calling thread after the file is closed and before it is
            // handed to the shell.
            Thread.Sleep(2000);

            ProcessStartInfo pi = new ProcessStartInfo();
            pi.FileName = sPath;
            // With shell execution, a document path opens in its associated application rather
            // than being run as an executable.
            pi.UseShellExecute = true;
            Process p1 = Process.Start(pi);
            // Process.Start can return null when no new process is started, hence the
            // null-conditional call. Dispose only frees the handle and leaves the opened
            // application running.
            p1?.Dispose();
        }
    }
}
