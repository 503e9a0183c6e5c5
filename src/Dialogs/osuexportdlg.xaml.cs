/*
 * Window behind the asset export. It binds to a FenvivikAssetBOM and lets the user check rows,
 * then writes the checked assets to an XLSX file. The grid's selection is copied into the BOM's
 * SelectedItems on every change, and the context menu handlers check or uncheck exactly that
 * copied list. Export requires a building number, a non-empty checked set and a chosen file. It
 * stamps the building number onto each checked asset before handing the list to NPOIManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrineZa.RevitUtilities.Viewmodels;
using PrineZa.RevitUtilities.Managers;

namespace PrineZa.RevitUtilities.Dialogs
{
    /// <summary>
    /// Interaction logic for FenviVikExportDlg.xaml
    /// </summary>
    public partial class FenviVikExportDlg : Window
    {
       
        /// <summary>
        /// The BOM shared by every handler; it is also the DataContext, so the window's bindings
        /// and the handlers work on the same object.
        /// </summary>
        private FenvivikAssetBOM _bom { get; set; }

        /// <summary>
        /// With this constructor _bom and DataContext stay unset.
        /// </summary>
        public FenviVikExportDlg()
        {
            InitializeComponent();

        }

        public FenviVikExportDlg(FenvivikAssetBOM bom)
        {
            InitializeComponent();
            _bom = bom;
            DataContext = _bom;

        }

        /// <summary>
        /// Checks the building number first, then the checked rows, and only then asks for a file.
        /// This way no file dialog appears when there is nothing to export.
        /// </summary>
        private void ExportReport_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (String.IsNullOrWhiteSpace(_bom.BuildingNumber))
                {
                    System.Windows.MessageBox.Show("Please enter a valid Building Number.", "FENVIVIK Export.", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Only Export the Checked Assets
                List<FenvivikAsset> lst = _bom.Assets.Where(x => x.Export).ToList();
                if (lst.Count > 0)
                {
                    string path = "";

                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();

                    sfd.InitialDirectory = @"C:\";
                    sfd.RestoreDirectory = true;
                    sfd.Title = "Select XLSX File.";
                    sfd.DefaultExt = "XLSX";
                    sfd.Filter = "XLSX files (*.xlsx)|*.xlsx|All files (*.*)|*.*";

                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        path = sfd.FileName;
                    }
                    else
                    {
                        // Cancelling the dialog ends the export before any asset is changed.
                        return;
                    }
                    //Set the building number for each asset.
                   lst.ForEach(x => x.BuildingNumber = _bom.BuildingNumber);

                    //Export the assets the user has checked.
                   NPOIManager.ExportToExcel(path, lst, _bom.BuildingNumber);
                    MessageBox.Show(this, "Export Complete!", "FENVIVIK Export Results", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("No Assets checked for export.", "FENVIVIK Export Results.", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception exe)
            {

                // Any failure in validation, the file dialog or the Excel write ends here as a
                // message box; nothing is rethrown.
                MessageBox.Show(exe.Message, "Exception exporting to Excel.", MessageBoxButton.OK);
            }
        }

        private void panel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            var scrollViewer = (ScrollViewer)sender;
            // Delta is positive when the wheel rolls up (for example 120), so the offset drops by
            // 120 and the view scrolls up. Marking the event handled stops the routed event from
            // going further.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;

        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {

            DataGridRow dgr = sender as DataGridRow;
            FenvivikAsset ast = dgr.DataContext as FenvivikAsset;
            // Double-clicking a row flips its asset's Export flag.
            ast.Export = !ast.Export;


        }


        private void ctxCheckSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_bom.SelectedItems != null && _bom.SelectedItems.Count > 0)
                {
                    //Check all rows that are currently selected.
                    _bom.SelectedItems.Where(x => x.Export == false).ToList().ForEach(y => y.Export = true);
                }

            }
            catch { }
        }

        private void dgSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IEnumerable<FenvivikAsset> selected = dgAssets.SelectedItems.Cast<FenvivikAsset>();

            // Keeps a new list rather than the live collection, so later selection changes replace
            // it instead of changing it.
            _bom.SelectedItems = selected.ToList();
        }

        private void ctxUncheckSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_bom.SelectedItems != null && _bom.SelectedItems.Count > 0)
                {
                    //Uncheck all rows that are currently selected.
                    _bom.SelectedItems.Where(x => x.Export == true).ToList().ForEach(y => y.Export = false);
                }
            }
            catch { }
        }
    }
}
