/*
 * A progress log window that shows timestamped messages in a list bound to LogEntries. It can also
 * copy each message to a text file and, when asked, to an ErrorLog database table. WriteLine is
 * the entry point: it queues the on-screen entry on the dispatcher, then appends to the file
 * through LogToFile when SaveProgressToLogFile is set. The log file path, the always-on-top choice
 * and the font size live in application settings and are saved as soon as they change. Closing is
 * cancelled, so the window is only hidden and keeps its entries, and WriteLine and LogToFile
 * swallow every exception so logging does not throw to callers.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.VisualBasic;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndTrackProgress.xaml
    /// </summary>
    public partial class wndTrackProgress : DevExpress.Xpf.Core.ThemedWindow
    {
        /// <summary>
        /// These are the Win32 style index and the system menu bit; clearing the bit removes the
        /// title-bar menu and its close button.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        /// <summary>
        /// Bound as the DataContext, so it must only be changed on the UI thread, which is why
        /// WriteLine adds to it through the dispatcher.
        /// </summary>
        public ObservableCollection<LogEntry> LogEntries { get; set; }

        public wndTrackProgress()
        {
            this.Icon = GlobalFunctions.ToImageSource(LightningNexGen.Properties.Resources.Lightning_Icon);
            InitializeComponent();
            LogEntries = new ObservableCollection<LogEntry>();
            this.DataContext = LogEntries;
            // The method named Loaded hides the inherited event, so base is needed to reach the
            // event itself.
            base.Loaded += Loaded;
            cmdOpenLogFile.Click += cmdOpenLogFile_Click;
            cmdClose.Click += cmdClose_Click;
            cmdChangeLogFileLocation.Click += cmdChangeLogFileLocation_Click;
            // Paired with cmdClose, which hides the window instead of closing it.
            this.Closing += wndTrackProgress_Closing;
            chkWriteToLogFile.Checked += chkWriteToLogFile_Checked;
            chkAlwaysOnTop.Checked += chkAlwaysOnTop_CheckChanged;
            chkAlwaysOnTop.Unchecked += chkAlwaysOnTop_CheckChanged;
            sldFontSize.ValueChanged += sldFontSize_ValueChanged;
        }

        public void Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window handle exists by the time Loaded fires, so the style can be read and
                // changed here.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                var currentStyle = GlobalFunctions.GetWindowLongPtr(hwnd, GWL_STYLE);

                // Remove the WS_SYSMENU style
                GlobalFunctions.SetWindowLongPtr(hwnd, GWL_STYLE, currentStyle & ~WS_SYSMENU);

                bool writetolog = Properties.Settings.Default.SaveProgressToLogFile;
                // When file logging is on but the saved file is missing, a new path is built under
                // LocalApplicationData from ErrorLog_ and the short date.
                if (writetolog && !System.IO.File.Exists(Properties.Settings.Default.LogFileLocation))
                {                
                    Properties.Settings.Default.LogFileLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\ErrorLog_" + DateTime.Now.ToShortDateString() + ".txt";
                    // Slashes in the short date would read as folder separators, so they become
                    // dashes; the backslashes of the folder part are left alone.
                    Properties.Settings.Default.LogFileLocation = Properties.Settings.Default.LogFileLocation.Replace("/", "-");
                    Properties.Settings.Default.Save();
                }

                if (writetolog)
                {
                    try
                    {
                        // A newly built path does not exist yet, so this check skips it, and the
                        // file is created by the first LogToFile append.
                        if (System.IO.File.Exists(Properties.Settings.Default.LogFileLocation))
                        {
                            this.tbLogFileLocation.Text = Properties.Settings.Default.LogFileLocation;
                            // AppendText opens the file, and the writer is closed at once so the
                            // file is free before LogToFile appends to it.
                            using (StreamWriter sw = File.AppendText(Properties.Settings.Default.LogFileLocation))
                            {
                                sw.Close();
                                this.LogToFile(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " Opened Log File.");
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Open failures are reported in the on-screen log itself.
                        this.WriteLine("Could not open the log file:  " + ex1.Message);
                    }
                }
            }
            catch (Exception ex) { }

        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the window and its entries for the next time it is shown.
            this.Hide();
        }

        private void cmdOpenLogFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // An empty path means no log file is set; UseShellExecute opens the file in
                    // whatever program handles its extension.
                    if (Properties.Settings.Default.LogFileLocation.Length > 0)
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = Properties.Settings.Default.LogFileLocation,
                            UseShellExecute = true
                        });
                    }
                }
                catch (Exception ex) { Globals.ProgressBox.WriteLine("Could not open explorer - " + ex.Message); }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Keeps the view pinned to the newest entry until the user scrolls up, and pins it again
        /// once they scroll back to the bottom.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (e.ExtentHeightChange == 0)
                {
                    // Content unchanged : User scroll event
                    if (((ScrollViewer)e.Source).VerticalOffset == ((ScrollViewer)e.Source).ScrollableHeight)
                    {
                        // Scroll bar is in bottom
                        // Set auto scroll mode
                        AutoScroll = true;
                    }
                    else
                    {
                        // Scroll bar isn't in bottom
                        // Unset auto scroll mode
                        AutoScroll = false;
                    }
                }

                // Scrolling to ExtentHeight moves to the very end after new entries have grown the
                // content.
                if (AutoScroll && e.ExtentHeightChange != 0)
                {
                    // Content scroll event : Auto scroll event
                    // Content changed and auto scroll mode set
                    // Autoscroll
                    ((ScrollViewer)e.Source).ScrollToVerticalOffset(((ScrollViewer)e.Source).ExtentHeight);
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Prefixes the message with the short date and time and writes it on a new line, so "Done"
        /// becomes a newline followed by date, time, a colon and "Done". A null or empty message,
        /// or an empty path, writes nothing, and AppendAllText creates a missing file.
        /// </summary>
        private void LogToFile(string logMessage)
        {
            try
            {
                if (string.IsNullOrEmpty(logMessage))
                {
                    return;
                }

                string messageLogged = $"{System.DateTime.Now.ToShortDateString()} {System.DateTime.Now.ToShortTimeString()}:  {logMessage}";
                if (Properties.Settings.Default.LogFileLocation.Length == 0)
                {
                    return;
                }

                System.IO.File.AppendAllText(Properties.Settings.Default.LogFileLocation, "\n" + messageLogged);
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Starts true so a fresh window follows new output.
        /// </summary>
        private bool AutoScroll = true;
        /// <summary>
        /// Safe to call from worker threads, because BeginInvoke queues the list update and returns
        /// before the entry is shown. The entry is built first, so its time is the time of the
        /// call.
        /// </summary>
        public void WriteLine(string msg, bool bWriteToDB = false)
        {
            try
            {
                LogEntry aLogEntry;

                aLogEntry = new LogEntry
                {
                    DateTime = Microsoft.VisualBasic.DateAndTime.Now,
                    Message = msg
                };

                // Add new log text to the main thread on the left side of interface
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.LogEntries.Add(aLogEntry);
                }), Array.Empty<object>());

                if (Properties.Settings.Default.SaveProgressToLogFile)
                {
                    try
                    {
                        LogToFile(msg);
                    }
                    catch (Exception ex) { }
                }

                // With no project connection string the database step is skipped, and it only runs
                // for callers that pass bWriteToDB.
                if (Properties.Settings.Default.ProjectConnectionString.Length == 0)
                    return;
                // Single quotes are doubled to keep the SQL literals intact, so "can't" becomes
                // "can''t"; date parts are not zero-padded, so a time of 9:05:03 is written as
                // 9:5:3.
                if (bWriteToDB)
                    GlobalFunctions.ExecuteCommand($"INSERT INTO [ErrorLog] (Error, CreatedBy, Date_Created) VALUES ('{msg?.Replace("'", "''")}', '{Environment.UserName?.Replace("'", "''")}', '{DateTime.Now.Year}-{DateTime.Now.Month}-{DateTime.Now.Day} {DateTime.Now.Hour}:{DateTime.Now.Minute}:{DateTime.Now.Second}')", "");
            }
            catch (Exception ex) { }
        }

        private void cmdChangeLogFileLocation_Click(object sender, RoutedEventArgs e)
        {
            // Configure save file dialog box
            DevExpress.Xpf.Dialogs.DXSaveFileDialog dlg = new DevExpress.Xpf.Dialogs.DXSaveFileDialog();
            // Only .log files are offered, starting in the user's Documents folder.
            dlg.Filter = "Log Files (*.log)|*.log";
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            using (dlg)
            {
                // Show save file dialog box Process save file dialog box results
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // Choosing a file also turns file logging on; the file itself is created
                        // by the LogToFile call below.
                        Properties.Settings.Default.SaveProgressToLogFile = true;
                        Properties.Settings.Default.LogFileLocation = dlg.FileName;
                        Properties.Settings.Default.Save();
                        if (Properties.Settings.Default.LogFileLocation.Length != 0)
                        {
                            // Unlike Loaded, which shows the bare path, this adds a label in front
                            // of it.
                            this.tbLogFileLocation.Text = "Log File Location:  " + Properties.Settings.Default.LogFileLocation;
                        }
                        this.LogToFile("Opened Log File.");
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            GC.Collect();
        }

        private void wndTrackProgress_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;  // this will make it so the user can't close it, but can hide it
        }

        private void chkWriteToLogFile_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the box's state each time it becomes checked.
            Properties.Settings.Default.SaveProgressToLogFile = chkWriteToLogFile.IsChecked.Value;
            Properties.Settings.Default.Save();
        }

        private void chkAlwaysOnTop_CheckChanged(object sender, System.EventArgs e)
        {
            // Wired to both Checked and Unchecked, so the saved setting follows every change.
            Properties.Settings.Default.LogWindowOnTop = chkAlwaysOnTop.IsChecked.Value;
            Properties.Settings.Default.Save();
        }

        private void sldFontSize_ValueChanged(object sender, System.EventArgs e)
        {

            // Saved on every value change, so dragging the slider writes the settings many times.
            Properties.Settings.Default.LogFontSize = sldFontSize.Value;
            Properties.Settings.Default.Save();
        }
    }
}
