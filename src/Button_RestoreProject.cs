/*
 * Opens the restore-project window non-modally over ArcGIS Pro, but only in Access mode when the
 * seed file exists and a seed connection string is set. Otherwise, and on any error, nothing
 * happens.
 */
using System;
using System.IO;
using System.Windows;

namespace LightningNexGen
{
    internal class RestoreProject : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                if (!LightningNexGen.Properties.Settings.Default.DBTypeSQL && File.Exists(LightningNexGen.Properties.Settings.Default.LastSeedFileLocation))
                {
                    wndRestoreProject wnd = new wndRestoreProject();
                    wnd.Owner = Application.Current.MainWindow;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (LightningNexGen.Properties.Settings.Default.SeedConnectionString.Length > 0)
                        wnd.Show();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
