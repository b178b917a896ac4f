/*
 * Opens a window of type wndSubCodeMain when the button is clicked; any exception raised while
 * creating or showing it is reported in a message box instead of escaping OnClick.
 */
using System;
using System.Windows;

namespace LightningNexGen
{
    internal class CodeLibrary : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                wndSubCodeMain wnd = new wndSubCodeMain();
                // The window is owned by the application's main window and centred on it, and Show
                // returns at once, so the window is modeless.
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
