/*
 * Asks whether the program should use an Access seed file or SQL Server, opens the matching setup
 * dialog, and records the choice in the application settings. Loaded and Activated both check the
 * SQL Server radio button when the stored DBTypeSQL setting is true, so the last choice is
 * preselected. Continue closes the window with DialogResultTrue set to true, whether or not the
 * follow-up dialog was confirmed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace LightningNexGen
{
    public partial class wndSQLorAccess : Window
    {
        /// <summary>
        /// Set to true just before the window closes itself in cmdContinue_Click.
        /// </summary>
        public bool DialogResultTrue { get; set; }

        public wndSQLorAccess()
        {
            InitializeComponent();
            this.Activated += wndSQLorAccess_Activated;
            this.Loaded += wndSQLorAccess_Loaded;
            this.MouseLeftButtonDown += wndProgress_MouseLeftButtonDown;
            this.cmdContinue.Click += cmdContinue_Click;
        }

        /// <summary>
        /// Settings change only when the follow-up dialog is confirmed. Cancelling it leaves
        /// DBTypeSQL and LastSeedFileLocation as they were, but this window still closes.
        /// </summary>
        private void cmdContinue_Click(object? sender, RoutedEventArgs? e)
        {
            try
            {
                if (radAccess.IsChecked == true)
                {
                    wndSetSeedFile wnd = new wndSetSeedFile();
                    // Assigning the owner may fail; the dialog then opens without being centred on
                    // the main window.
                    try { wnd.Owner = Application.Current.MainWindow; wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
                    catch (Exception) { }
                    wnd.ShowDialog();
                    if (wnd.DialogResultTrue)
                    {
                        Properties.Settings.Default.DBTypeSQL = false;
                        Properties.Settings.Default.LastSeedFileLocation = wnd.txtSeedFile.Text;
                    }
                }
                else if (radSQLServer.IsChecked == true)
                {
                    wndBrowseNetwork wnd = new wndBrowseNetwork();
                    try { wnd.Owner = Application.Current.MainWindow; wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
                    catch (Exception) { }
                    wnd.ShowDialog();
                    // wndBrowseNetwork is judged by the standard DialogResult, while
                    // wndSetSeedFile above is judged by its own DialogResultTrue property.
                    if (wnd.DialogResult == true)
                    {
                        Properties.Settings.Default.DBTypeSQL = true;
                        // Cleared so an old Access path is not left behind once SQL Server is
                        // chosen.
                        Properties.Settings.Default.LastSeedFileLocation = "";
                    }
                }
            }
            catch (Exception)
            {
            }

            this.DialogResultTrue = true;
            this.Close();
        }

        /// <summary>
        /// Runs each time the window gains focus, so the stored DBTypeSQL preference is reapplied
        /// on every activation, not just the first. When SQL Server is unavailable, Access is
        /// forced and Continue runs straight away.
        /// </summary>
        private void wndSQLorAccess_Activated(object? sender, EventArgs? e)
        {
            try
            {
                bool bSQL = true;
                this.radSQLServer.IsEnabled = bSQL;

                if (!bSQL)
                {
                    radAccess.IsChecked = true;
                    cmdContinue_Click(null, null);
                }

                if (Properties.Settings.Default.DBTypeSQL)
                {
                    radSQLServer.IsChecked = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void wndSQLorAccess_Loaded(object? sender, RoutedEventArgs? e)
        {
            try
            {
                // Fades the window in over 0.2 seconds.
                DoubleAnimation fade = new DoubleAnimation();
                fade.From = 0;
                fade.To = 1;
                fade.Duration = new Duration(TimeSpan.FromSeconds(.2));

                DoubleAnimation blurr = new DoubleAnimation();
                blurr.From = 0;
                blurr.To = 1;
                blurr.Duration = new Duration(TimeSpan.FromSeconds(.2));

                this.BeginAnimation(Window.OpacityProperty, fade);
                this.BeginAnimation(Window.EffectProperty, blurr);

                IsEnabled = true;
                radAccess.IsEnabled = true;
                radSQLServer.IsEnabled = true;
                if (Properties.Settings.Default.DBTypeSQL)
                {
                    radSQLServer.IsChecked = true;
                }
            }
            catch (Exception)
            {
            }
            // Set after the try so the window ends fully visible even when the animation setup
            // throws.
            this.Opacity = 1;
        }

        /// <summary>
        /// Lets the user move the window by dragging anywhere on it with the left button.
        /// </summary>
        private void wndProgress_MouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
