/*
 * Starts a sheet export. Export logs the start, raises the shared Globals.isGenerating flag and
 * builds a progress dialog. It passes the form, text styles, cancel source and dialog to
 * BeginExportAsync, then hides and disposes the dialog. Any exception is shown in an error message
 * box, and the flag is lowered afterwards.
 */
#nullable disable
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Media.TextFormatting;
using Image = System.Drawing.Image;
using ADODB;
using Microsoft.VisualBasic;
using static System.Net.Mime.MediaTypeNames;
using Point = System.Drawing.Point;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using ArcGIS.Desktop.Framework;
using System.Runtime.CompilerServices;
using Table = ArcGIS.Core.Data.Table;

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        wndProgress wndProg;
        ArcGIS.Desktop.Layouts.Element pProfileBandElement;
        #region "Public Variables..."

        public bool Completed = false;

        #endregion
        #region "Private Variables..."

        bool bError;
        bool bLineCrossingBand;
        bool bOwnershipBand;
        public bool bCancelAll { get; set; }
        public bool bThisPageOUTOFBOUNTS { get; set; }
        #endregion
        /// <summary>
        /// Win32 DeleteFile with Unicode paths; it returns false on failure, and SetLastError lets
        /// Marshal.GetLastWin32Error report why.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string lpFileName);


        public void Export(wndAlignmentSheetGeneration Mainform, ObservableCollection<TextStyle> lstTextStyles, CancelableProgressorSource cps)
        {
            try
            {
                Globals.ProgressBox.WriteLine("Began Exporting...", false);
                // The dialog gets an initial caption and a cancelling caption, and is handed to
                // the export so it can be driven from there.
                ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog progressDialog = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Initializing...", "Cancelling...", 20, false);
                Globals.isGenerating = true;
                BeginExportAsync(Mainform, lstTextStyles, cps, progressDialog);
                // Runs as soon as BeginExportAsync returns control, so the dialog is hidden and
                // released here.
                progressDialog.Hide();
                progressDialog.Dispose();
            }

            catch (Exception ex)
            { MessageBox.Show("General Error Exporting:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
            // Sits after the catch, so the flag is cleared on both success and a reported error.
            Globals.isGenerating = false;
        }
    }
}
