/*
 * Opens the window for choosing between SQL and Access as a modal dialog centred on ArcGIS Pro,
 * showing any error in an error box.
 */
using System;
using System.Windows;

namespace LightningNexGen
{
    internal class SetSource : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                wndSQLorAccess wnd = new wndSQLorAccess();
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
