using System;
using System.Windows;
using ArcGIS.Desktop.Framework.Contracts;
using System.Windows.Threading;

namespace LightningNexGen
{
    internal class ChangeLicenseType : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        { 
            try
            {
                wndLicenseMode wnd = new wndLicenseMode();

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
