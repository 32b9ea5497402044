using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace BravoLin.Utilities
{
    public class RadGridViewUtilities
    {
        public static void MouseButtonRowAndCellSelect(MouseButtonEventArgs e)
        {
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            // Only clicks landing on a cell's text are handled; clicks on empty cell space or
            // buttons leave selection unchanged.
            if (originalSource is System.Windows.Controls.TextBlock)
            {
                GridViewRow row = originalSource.ParentOfType<GridViewRow>();
                if (row is not null)
                {
                    row.IsSelected = true; // Select the row
                }

                GridViewCell cell = originalSource.ParentOfType<GridViewCell>();
                if (cell != null)
                {
                    cell.IsCurrent = true; // Make this cell current
                    cell.IsSelected = true;
                }
            }
        }

        public static void CopyCellToClipboard(RadGridView radGridView)
        {
            if (radGridView.CurrentCell == null)
            {
                System.Windows.MessageBox.Show("No cell has been selected.");

                return;
            }

            // A cell with a null value copies nothing and shows no message.
            string cellValue = radGridView.CurrentCell.Value?.ToString();
            if (cellValue != null)
            {
                try
                {
                    System.Windows.Clipboard.SetText(cellValue);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // This may occasionally fail due to threading COM exceptions. This is a known issue. 
                    // The workaround is to try to acquire the clipboard again after a very short delay.
                    // https://stackoverflow.com/questions/7097613/clipboard-setdataobject-fail-from-multithread-operation#
                    System.Threading.Thread.Sleep(100);
                    // A second failure is swallowed, so the copy can silently not happen.
                    try
                    {
                        System.Windows.Clipboard.SetText(cellValue);
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // Still didn't acquire the clipboard, so just give up.
                    }
                }
            }
        }
    }
}
