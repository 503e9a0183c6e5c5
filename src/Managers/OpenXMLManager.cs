/*
 * Writes a list of assets to a new single-sheet Excel workbook at the given path, then opens that
 * file with the program the shell associates with it. The workbook part, one worksheet part and
 * its sheet data are built first, then a header row, then one row per asset, and only after the
 * worksheet is saved is the sheet registered in the workbook under the name "Summary". The header
 * row and every data row have 18 cells that must stay in step, because columns are set by append
 * order alone. The viewer is started only after the package has been closed.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PrineZa.RevitUtilities.Viewmodels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PrineZa.RevitUtilities.Managers
{
    /// <summary>
    /// Holds no state; each Export call builds and disposes its own document, so calls do not share
    /// anything but the target path they are given.
    /// </summary>
    static class OpenXMLManager
    {
        /// <summary>
        /// sBuildingNumber is copied into the building column of every row, while all other per-row
        /// values come from the matching asset; an empty assets list still produces a file holding
        /// just the header row.
        /// </summary>
        public static void Export(String sPath, List<FenvivikAsset> assets, string sBuildingNumber)
        {
            // If any step throws inside the using block, the document is still disposed before the
            // exception leaves this method, and the file is not opened.
            try
            {
                // Create a spreadsheet document by supplying the filepath and sheet type.
                // By default, AutoSave = true, Editable = true, and Type = xlsx.
                using (SpreadsheetDocument document =
                    SpreadsheetDocument.Create(sPath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    // Add a WorkbookPart to the document.
                    WorkbookPart workbookpart = document.AddWorkbookPart();
                    // The workbook element must exist before parts are related to it, because the
                    // sheet entry added near the end is appended to this same element.
                    workbookpart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                    // Add a WorksheetPart to the WorkbookPart.
                    WorksheetPart wsp = workbookpart.AddNewPart<WorksheetPart>();
                    wsp.Worksheet = new Worksheet();
                    // SheetData is the worksheet's only child, so the Worksheet.First() calls
                    // below always reach it, and First().First() always reaches the header row.
                    wsp.Worksheet.AppendChild(new SheetData());

                    // Add the header row.
                    wsp.Worksheet.First().AppendChild(new Row());
                    // No cell carries a cell reference, so a value's column is fixed only by its
                    // position in the row; adding, removing or reordering a header cell needs the
                    // same change in the data row below.
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("FENVIVIK Asset Id"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Revit ExtIdentifier"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Revit Element Id"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Revit File"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Asset Name (Revit Category / Mark)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Asset Description (Revit Family / Type)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Building #"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Floor #"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Room #"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("CMS Location (FENVIVIK INternal Use)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Asset Group (FENVIVIK INternal Use)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Manufacturer"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Model Number"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Serial Number"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Warranty Guarantor Parts"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Warranty Start Date (mm/dd/yy)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Warranty End Date (mm/dd/yy)"),
                        DataType = CellValues.String
                    });
                    wsp.Worksheet.First().First().AppendChild(new Cell()
                    {
                        CellValue = new CellValue("Spec Section # (Matching Spec Section # of Submittal)"),
                        DataType = CellValues.String
                    });

                    // Each asset gives exactly one row, in the list's order, placed after the
                    // header row.
                    foreach (FenvivikAsset asset in assets)
                    {
                        // The new row becomes the last child of the sheet data, which is why the
                        // cells below are appended through Last().
                        wsp.Worksheet.First().AppendChild(new Row());
                        // This first column is written blank for every asset.
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.RevitUniqueId),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.ElementId.ToString()),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.Document),
                            DataType = CellValues.String
                        });
                        // String concatenation turns a null part into empty text, so a Category of
                        // "Doors" with a null Mark gives "Doors / ".
                        string sAssetName = asset.Category + " / " + asset.Mark;
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(sAssetName),
                            DataType = CellValues.String
                        });
                        // Built the same way as the name, so a Family "Basic Wall" with FamilyType
                        // "Generic" gives "Basic Wall / Generic".
                        string sAssetDesc = asset.Family + " / " + asset.FamilyType;
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(sAssetDesc),
                            DataType = CellValues.String
                        });
                        // The same building number goes into this column on every row.
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(sBuildingNumber),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.Floor),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.XlsRoomNumber),
                            DataType = CellValues.String
                        });
                        // This blank and the next one fill the two internal-use columns, so
                        // Manufacturer lands in column 12 as its header does.
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.Manufacturer),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.Model),
                            DataType = CellValues.String
                        });
                        // These four blanks line up with the serial number, the warranty guarantor
                        // and the two warranty date columns, which are left for people to fill in.
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(""),
                            DataType = CellValues.String
                        });
                        // The 18th cell, under the spec section header, is taken from the asset's
                        // OmniCode.
                        wsp.Worksheet.First().Last().AppendChild(new Cell()
                        {
                            CellValue = new CellValue(asset.OmniCode),
                            DataType = CellValues.String
                        });
                    }
                    // The worksheet is saved once all rows are in, before its relationship id is
                    // read for the sheet entry.
                    wsp.Worksheet.Save();

                    // Add Sheets to the Workbook.
                    document.WorkbookPart.Workbook.AppendChild(new Sheets());

                    // Only one worksheet part exists, so WorksheetParts.First() is the part filled
                    // above, and its relationship id ties the "Summary" tab to those rows.
                    document.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet()
                    {
                        Id = document.WorkbookPart.GetIdOfPart(document.WorkbookPart.WorksheetParts.First()),
                        SheetId = 1,
                        Name = "Summary"
                    });

                    // Values are written straight into each cell as text, so no shared string
                    // table part is added before the workbook is saved.
                    document.WorkbookPart.Workbook.Save();
                }
                // Runs after the using block, so the package is closed before the viewer starts.
                Thread.Sleep(200);
                // The path is handed to the shell as a document rather than run as an executable.
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = sPath;
                // Shell execution is what lets a data file such as an .xlsx open in its associated
                // program.
                info.UseShellExecute = true;
                // Process.Start can return null when no new process is started, such as when an
                // already running program takes the file.
                Process p = Process.Start(info);
                // Disposing only frees this handle; the program that opened the workbook keeps
                // running.
                p?.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure from building, saving or opening the file is passed on to the
                // caller.
                throw ex;
            }
        }
    }
}
