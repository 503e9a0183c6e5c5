/*
 * Exports a few FenvivikAsset objects to a temporary .xlsx and reads the file back, using NPOI for
 * NPOIManager's output and the Open XML SDK for OpenXMLManager's. Both tests swallow a
 * Win32Exception from the export and still read the file, so they depend on the file being fully
 * written before that exception. The file is deleted only when all asserts pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using PrineZa.RevitUtilities.Managers;
using PrineZa.RevitUtilities.Viewmodels;
using Xunit;

namespace PrineZa.RevitUtilities.Tests
{
    public class ExportTests
    {
        [Fact]
        public void NPOIManagerWritesOneRowPerAssetWithItsRoomColumns()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            // The assets cover a Space, a door with RSType "Door Room", and a door with no RSType;
            // the third has RoomNumber, FromRoom and ToRoom set, yet its room columns must come
            // out empty.
            List<FenvivikAsset> assets = new List<FenvivikAsset>
            {
                new FenvivikAsset { Category = "Doors", Family = "Fan", FamilyType = "F1", RSType = "Space", SpaceName = "Plant", SpaceNumber = "S1", RoomNumber = "R9" },
                new FenvivikAsset { Category = "Doors", Mark = "D1", RSType = "Door Room", RoomNumber = "102", FromRoom = "Hall - 101", ToRoom = "Office - 102" },
                new FenvivikAsset { Category = "Doors", RoomNumber = "103", FromRoom = "x", ToRoom = "y" },
            };

            // The shell's opening of the file fails under Mono once the file is written.
            try { NPOIManager.ExportToExcel(path, assets, "B7"); }
            catch (Win32Exception) { }

            using (FileStream fs = File.OpenRead(path))
            {
                ISheet sheet = new XSSFWorkbook(fs).GetSheet("Summary");
                Assert.Equal(new[] { "Building #", "Room #", "From Room", "To Room" }, Cells(sheet, 0));
                // For the Space asset the columns take SpaceNumber, SpaceName, then SpaceNumber
                // again; RoomNumber R9 is not used.
                Assert.Equal(new[] { "B7", "S1", "Plant", "S1" }, Cells(sheet, 1));
                Assert.Equal(new[] { "B7", "102", "Hall - 101", "Office - 102" }, Cells(sheet, 2));
                Assert.Equal(new[] { "B7", "", "", "" }, Cells(sheet, 3));
                // Column 4 of the second asset's row joins Category and Mark with " / ".
                Assert.Equal("Doors / D1", sheet.GetRow(2).GetCell(4).StringCellValue);
                // LastRowNum is zero-based, so 3 means the header plus one row per asset.
                Assert.Equal(3, sheet.LastRowNum);
            }
            File.Delete(path);
        }

        [Fact]
        public void OpenXMLManagerWritesEachValueUnderItsHeader()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            List<FenvivikAsset> assets = new List<FenvivikAsset>
            {
                new FenvivikAsset { RevitUniqueId = "u1", Document = "m.rvt", Floor = "Level 1", XlsRoomNumber = "101", Manufacturer = "Acme", Model = "SF-36", OmniCode = "23.30.10.00" },
            };

            try { OpenXMLManager.Export(path, assets, "B7"); }
            catch (Win32Exception) { }

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, false))
            {
                Row[] rows = document.WorkbookPart.WorksheetParts.First().Worksheet.Descendants<Row>().ToArray();
                string[] header = rows[0].Elements<Cell>().Select(c => c.CellValue.Text).ToArray();
                string[] values = rows[1].Elements<Cell>().Select(c => c.CellValue.Text).ToArray();
                // Equal lengths rule out skipped cells, so the header position found below also
                // indexes the matching value.
                Assert.Equal(header.Length, values.Length);
                Assert.Equal("23.30.10.00", values[Array.IndexOf(header, "Spec Section # (Matching Spec Section # of Submittal)")]);
            }
            File.Delete(path);
        }

        private static string[] Cells(ISheet sheet, int row)
        {
            IRow r = sheet.GetRow(row);
            // Columns 6, 8, 9 and 10 hold building, room, from room and to room; GetCell returns
            // null for a cell never created, which ends in a NullReferenceException rather than a
            // mismatch.
            return new[] { r.GetCell(6).StringCellValue, r.GetCell(8).StringCellValue, r.GetCell(9).StringCellValue, r.GetCell(10).StringCellValue };
        }
    }
}
