/*
 * Opens the license mode window as a modal dialog centred on the ArcGIS Pro main window. Any error
 * raised while building or showing it is written to the shared progress log and also shown in an
 * error box.
 */
using System;
using System.Windows;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Windows.Threading;
using ArcGIS.Desktop.Core;
using ADODB;
using ArcGIS.Core.Internal;

namespace LightningNexGen
{
    internal class ChangeLicenseType : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        { 
            try
            {
                wndLicenseMode wnd = new wndLicenseMode();

                // Making the main window the owner keeps the dialog above Pro and gives
                // CenterOwner a window to centre on.
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message, false);
                System.Windows.MessageBox.Show(ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            return;
        }
    }
}
