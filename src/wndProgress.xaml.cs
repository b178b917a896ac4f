/*
 * Shows the progress of a running job and lets the user stop it. Each cancel path records the
 * request in ways the running code can check: the bCancelPressed or bCancelAllPressed flag, a
 * Globals.ProgressEnum value stored in the progress bar's Tag, and, for the button paths, a
 * cancellation request on the BackgroundWorker when one has been assigned to bgw. The Tag starts
 * as DoNotCancel when the window loads, and the bar is held just below its maximum.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace LightningNexGen
{
    public partial class wndProgress : Window
    {
        /// <summary>
        /// Assigned from outside this window; while it is null, the cancel buttons only set the
        /// flags and the Tag.
        /// </summary>
        public BackgroundWorker bgw;

        public wndProgress()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource((Properties.Resources.Lightning_Icon));
            Loaded += WndProgress_Loaded;

            MouseDoubleClick += WndProgress_MouseDoubleClick;
            MouseLeftButtonDown += WndProgress_MouseLeftButtonDown;
            cmdCancel.Click += cmdCancel_Click;
            cmdCancelAll.Click += CmdCancelAll_Click;
            thisProgressBar.EditValueChanging += ThisProgressBar_EditValueChanging;
            cmdCancel.MouseDown += CmdCancel_MouseDown;
        }
        private void WndProgress_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the cancel signal to DoNotCancel at load, before any cancel input can change
            // it.
            thisProgressBar.Tag = Globals.ProgressEnum.DoNotCancel;
        }

        public bool bCancelPressed { get; set; }
        public bool bCancelAllPressed { get; set; }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            thisProgressBar.Tag = Globals.ProgressEnum.Cancel;
            bCancelPressed = true;
            if (bgw != null) { bgw.CancelAsync(); }
        }
        private void CmdCancelAll_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer cancels everything; No and Cancel leave the job running.
            if (MessageBox.Show("Are you sure that you want to cancel?", "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                bCancelAllPressed = true;
                thisProgressBar.Tag = Globals.ProgressEnum.CancelAll;
                if (bgw != null) { bgw.CancelAsync(); }
            }
        }
        /// <summary>
        /// A double-click counts as a single cancel and also closes the window, without asking the
        /// worker to stop.
        /// </summary>
        private void WndProgress_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            thisProgressBar.Tag = Globals.ProgressEnum.Cancel;
            bCancelPressed = true;
            this.Close();
        }
        private void WndProgress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { DragMove(); }
        private void ThisProgressBar_EditValueChanging(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            try
            {
                // Keeps the bar from reaching its end: with a Maximum of 100, a current Value of
                // 100 is set back to 99.
                if (thisProgressBar.Value >= thisProgressBar.Maximum)
                {
                    thisProgressBar.Value = thisProgressBar.Maximum - 1;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Pressing the cancel button also cancels, and shows 'Cancelling...' at once.
        /// </summary>
        private void CmdCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bCancelPressed = true;
            thisProgressBar.Tag = Globals.ProgressEnum.Cancel;
            txtNotice2.Text = "Cancelling...";
            if (bgw != null) { bgw.CancelAsync(); }
        }
    }
}
