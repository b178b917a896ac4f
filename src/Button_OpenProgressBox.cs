/*
 * Toggles the shared progress log window. A hidden or collapsed window is made visible and a
 * visible one is collapsed, each change made through the application dispatcher so it runs on the
 * UI thread. When no window exists yet, one is created with its on-top setting read from the saved
 * settings, a notice is shown, and the new window is then opened.
 */
using System;
using System.Windows;

namespace LightningNexGen
{
    internal class OpenProgressBox : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                if (Globals.ProgressBox == null)
                {
                    Globals.ProgressBox = new wndTrackProgress();
                    Globals.ProgressBox.chkAlwaysOnTop.IsChecked = LightningNexGen.Properties.Settings.Default.LogWindowOnTop;
                    Globals.ProgressBox.Owner = Application.Current.MainWindow;
                    Globals.ProgressBox.Topmost = LightningNexGen.Properties.Settings.Default.LogWindowOnTop;
                    Globals.ProgressBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("There is no progress log to display.  Error loading the window.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Each branch returns straight away, and Visibility has only these three
                    // states, so the Show call below runs only for a newly created window.
                    if (Globals.ProgressBox.Visibility == Visibility.Hidden || Globals.ProgressBox.Visibility == Visibility.Collapsed)
                    {
                        Application.Current.Dispatcher.Invoke(() => Globals.ProgressBox.Visibility = Visibility.Visible);
                        return;
                    }
                    if (Globals.ProgressBox.Visibility == Visibility.Visible)
                    {
                        Application.Current.Dispatcher.Invoke(() => Globals.ProgressBox.Visibility = Visibility.Collapsed);
                        return;
                    }
                }

                Application.Current.Dispatcher.Invoke(new Action(() => Globals.ProgressBox.Show()));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Enabled = true;
        }
    }
}
