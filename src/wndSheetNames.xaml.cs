/*
 * Lets the user build drawing-number text and PDF file names for the sheets in one group, then
 * writes them to the Sheet table. Loaded binds the group's Sheet rows to the DevExpress grid. The
 * two Apply buttons rewrite DrawingNumberText or BuiltFile in that bound DataView only, for the
 * selected rows or, with none selected, every visible row. OK copies the view and updates each
 * sheet by SID, and closing stores the two format text boxes as project defaults. ProjID, GroupID,
 * AID and the name properties must be set before the window loads, because the queries and the
 * default file name use them.
 */
using DevExpress.Xpf.Grid;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    public partial class wndSheetNames : Window
    {
        public int ProjID { get; set; }
        public string sProject { get; set; } = "";
        public int AID { get; set; }
        public string sAlignmentName { get; set; } = "";
        /// <summary>
        /// Custom numeric format for station tokens. The '+' is a literal, so 12345.6 formats as
        /// 123+46.
        /// </summary>
        public string sFormatStation { get; set; } = "####0+00";
        public int PIPELINEID { get; set; }
        public int GroupID { get; set; }

        public wndSheetNames()
        {
            InitializeComponent();
            this.Closed += wndSheetNames_Closed;
            this.Loaded += wndSheetNames_Loaded;
            this.cmdOK.Click += cmdOK_Click;
            this.cmdCancel.Click += cmdCancel_Click;
            this.cmdApplyDrawingNumbers.Click += cmdApplyDrawingNumbers_Click;
            this.cmdApplyFileNames.Click += cmdApplyFileNames_Click;
        }

        /// <summary>
        /// Runs however the window closes, after OK or Cancel alike. The FormatFileName default is
        /// deleted first, then both format strings are inserted for ProjID.
        /// </summary>
        private void wndSheetNames_Closed(object? sender, EventArgs e)
        {
            try
            {
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Sheets' AND [SETTING]='FormatFileName' AND [ProjID] = {ProjID}");
                GlobalFunctions.InsertDefaultSQL("Sheets", "FormatFileName", txtFileNameFormatting.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, ProjID, false);
                GlobalFunctions.InsertDefaultSQL("Sheets", "FormatDrawingNumberText", txtDrawingNumber.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, ProjID, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not update REV database.  An error occurred:  " + ex.Message + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The grid is bound to whatever the Sheet query returns. The file name format box is
        /// prefilled only when the group has no sheets yet.
        /// </summary>
        private void wndSheetNames_Loaded(object sender, RoutedEventArgs e)
        {
            string sSQL = $"SELECT * FROM [Sheet] WHERE [GroupID] = {GroupID}";
            // Fallback file name format. For example, project P1 and alignment North give
            // P1_North.
            string strFile = sProject + "_" + sAlignmentName;

            DataTable dtTiles = GlobalFunctions.QueryDataTable(sSQL);

            try
            {
                if (dtTiles.Rows.Count == 0)
                {
                    // Runs only for an empty group, so the file name format comes from the project
                    // record or the fallback.
                    DataTable dtProject = GlobalFunctions.QueryDataTable($"SELECT * FROM [Project] WHERE [ProjID] = {ProjID}");
                    Action resetFileName = () =>
                    {
                        txtFileNameFormatting.Text = strFile;
                    };

                    try
                    {
                        // If there is no project row, or more than one, the text box is left
                        // unchanged.
                        if (dtProject.Rows.Count == 1)
                        {
                            DataRow? drProject = dtProject.Rows[0];
                            // DBNull means the project has no stored format, so the
                            // project_alignment fallback is used.
                            if (drProject?["FormatFileName"] is not DBNull)
                            {
                                txtFileNameFormatting.Text = drProject?["FormatFileName"].ToString();
                            }
                            else
                            {
                                resetFileName();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors reading the project are written to the progress box rather than
                        // shown in a dialog.
                        Globals.ProgressBox.WriteLine("Error getting file name format:  " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                DataView dvTiles = dtTiles.DefaultView;
                // Binding the DataView means Apply edits change rows in memory only; nothing
                // reaches the database until OK.
                GridViewSheetNames.ItemsSource = dvTiles;
                cmdOK.IsEnabled = true;
                tblTiles.BestFitColumns();
                // Starting with every row selected makes the Apply buttons act on all rows unless
                // the user narrows the selection.
                GridViewSheetNames.SelectAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot retrieve sheet names or an error occurred:  " + ex.Message);
            }
        }

        /// <summary>
        /// ToTable copies the rows of the bound view, including edits made by the Apply buttons,
        /// and each row is written back with separate UPDATE statements keyed by SID. Quotes are
        /// doubled so text such as O'Neil stays inside the SQL literal. The window closes in
        /// finally, so after an error the message is shown and rows after the failing one are not
        /// written.
        /// </summary>
        private void cmdOK_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dt = ((DataView)GridViewSheetNames.ItemsSource).ToTable();
                int i = 0;
                int iSID = 0;

                foreach (DataRow dr in dt.Rows)
                {
                    iSID = (int)dr["SID"];
                    // DWGNo is saved from whatever the grid row holds; the Apply buttons here do
                    // not set it.
                    GlobalFunctions.ExecuteCommand("UPDATE [SHEET] SET [DrawingNumberText] = '" + dr["DrawingNumberText"].ToString()?.Replace("'", "''") + "' WHERE [SID] = " + iSID.ToString());
                    GlobalFunctions.ExecuteCommand("UPDATE [SHEET] SET [DWGNo] = '" + dr["DWGNo"].ToString()?.Replace("'", "''") + "' WHERE [SID] = " + iSID.ToString());

                    // BuiltFile is saved only when a file name format is present. With an empty
                    // format box, the stored file names are left alone.
                    if (txtFileNameFormatting.Text.Length > 0)
                    {
                        GlobalFunctions.ExecuteCommand($"UPDATE [SHEET] Set [BuiltFile] = '{dr["BuiltFile"].ToString()?.Replace("'", "''")}' WHERE [SID] = {iSID.ToString()}");
                    }
                    // Counts the rows written, for the success message.
                    i++;
                }

                MessageBox.Show($"{i} Sheet Names Successfully Updated.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Updating Records: " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.Close();
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets DrawingNumberText to the text box value plus a dash and the padded sheet number. It
        /// acts on the selected rows or, when none are selected, on every visible row. Nothing
        /// happens while a grid cell is being edited.
        /// </summary>
        private void cmdApplyDrawingNumbers_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (!tblTiles.IsEditing)
                {
                    List<int> intSelections = new List<int>();

                    foreach (int i in GridViewSheetNames.GetSelectedRowHandles())
                    {
                        intSelections.Add(i);
                    }

                    // Selected handles are processed from highest to lowest.
                    intSelections.Sort();
                    intSelections.Reverse();

                    try
                    {
                        if (intSelections.Count == 0)
                        {
                            DataTable dt = ((DataView)GridViewSheetNames.ItemsSource).ToTable();

                            // Visible row positions 0 to VisibleRowCount-1 serve as row handles
                            // here.
                            for (int i = 0; i <= GridViewSheetNames.VisibleRowCount - 1; i++)
                            {
                                DataRowView drv = (DataRowView)GridViewSheetNames.GetRow(i);

                                // Replaces any earlier value rather than appending to it, so
                                // applying twice does not stack suffixes.
                                drv["DrawingNumberText"] = txtDrawingNumber.Text;
                                int iSheetNo = (int)drv["SheetNo"];

                                // Places marked '0' are always printed and places marked '#' only
                                // when needed. Sheet 7 with two digits gives 07, and sheet 1234
                                // with three digits gives 1234. If no radio button is checked,
                                // three digits are used.
                                string sFormatString = "########000";
                                if (rad1Digit.IsChecked == true) sFormatString = "########0";
                                else if (rad2Digits.IsChecked == true) sFormatString = "########00";
                                else if (rad3Digits.IsChecked == true) sFormatString = "########000";
                                else if (rad4Digits.IsChecked == true) sFormatString = "########0000";
                                else if (radNoPageNumbers.IsChecked == true) sFormatString = "";

                                // With no page numbers, the empty format yields the general
                                // number, but the branch below adds nothing in that case.
                                string sText = iSheetNo.ToString(sFormatString);
                                if (sFormatString == "")
                                {
                                    drv["DrawingNumberText"]+= "";
                                }
                                else
                                {
                                    // For example, text C-100 and sheet 7 with two digits give
                                    // C-100-07.
                                    drv["DrawingNumberText"] += "-" + sText;
                                }
                                // Refreshes the grid so the edited DataRowView value shows at
                                // once.
                                GridViewSheetNames.RefreshRow(i);
                            }
                        }
                        else
                        {
                            // Same formatting as above, applied only to the selected handles.
                            foreach (int i in intSelections)
                            {
                                DataRowView drv = (DataRowView)GridViewSheetNames.GetRow(i);

                                drv["DrawingNumberText"] = txtDrawingNumber.Text;
                                int iSheetNo = (int)drv["SheetNo"];

                                string sFormatString = "########000";
                                if (rad1Digit.IsChecked == true) sFormatString = "########0";
                                else if (rad2Digits.IsChecked == true) sFormatString = "########00";
                                else if (rad3Digits.IsChecked == true) sFormatString = "########000";
                                else if (rad4Digits.IsChecked == true) sFormatString = "########0000";
                                else if (radNoPageNumbers.IsChecked == true) sFormatString = "";

                                string sText = iSheetNo.ToString(sFormatString);
                                if (sFormatString == "")
                                {
                                    drv["DrawingNumberText"] += "";
                                }
                                else
                                {
                                    drv["DrawingNumberText"] += "-" + sText;
                                }
                                GridViewSheetNames.RefreshRow(i);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error Setting Text for Drawing Numbers: " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting row handles: " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Fills BuiltFile for the chosen rows by expanding &lt;prefix.column&gt; tokens in the
        /// file name format. The s. prefix reads the sheet row, a. the alignment row and p. the
        /// project row. The result is turned into a legal file name, gets a dash and page number
        /// unless page numbers are off, and ends in .pdf. Changes stay in the grid until OK saves
        /// them.
        /// </summary>
        private void cmdApplyFileNames_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                string sFormatString = "########000";
                if (rad1Digit.IsChecked == true) sFormatString = "########0";
                else if (rad2Digits.IsChecked == true) sFormatString = "########00";
                else if (rad3Digits.IsChecked == true) sFormatString = "########000";
                else if (rad4Digits.IsChecked == true) sFormatString = "########0000";
                else if (radNoPageNumbers.IsChecked == true) sFormatString = "";

                // TOP 1 keeps at most one project row. With none, drProject stays null and p.
                // tokens become empty text.
                DataTable dtProject = GlobalFunctions.QueryDataTable($"Select TOP 1 * from [Project] Where [ProjID] = {ProjID}");
                DataRow? drProject = null;
                if (dtProject.Rows.Count > 0)
                {
                    drProject = dtProject.Rows[0];
                }

                // While a cell is being edited, the button does nothing.
                if (!tblTiles.IsEditing)
                {
                    List<int> intSelections = new List<int>();

                    foreach (int i in GridViewSheetNames.GetSelectedRowHandles())
                    {
                        intSelections.Add(i);
                    }

                    intSelections.Sort();
                    intSelections.Reverse();

                    // Get alignment info
                    DataTable dtAlignments = GlobalFunctions.QueryDataTable($"SELECT TOP 1 * FROM [Alignment] WHERE [AID] = {AID}");
                    DataRow? drAlignments = null;
                    // An empty alignment result stops the whole method before any row changes. The
                    // message goes to the progress box, not a dialog.
                    if (dtAlignments != null)
                    {
                        if (dtAlignments.Rows.Count == 1)
                        {
                            drAlignments = dtAlignments.Rows[0];
                        }
                        else if (dtAlignments.Rows.Count == 0)
                        {
                            Globals.ProgressBox.WriteLine("There was an error returning Alignment records from the database.");
                            return;
                        }
                    }

                    // Token values for s. come from these database rows, not from the grid, so
                    // unsaved grid edits are not seen by tokens.
                    DataTable dtSheets = GlobalFunctions.QueryDataTable($"SELECT * FROM [Sheet] WHERE [GroupID] = {GroupID}");
                    List<string> strlItems = new List<string>();
                    string strFormat = txtFileNameFormatting.Text;
                    string strCurrent = "";
                    string strInToken = "";

                    // Scans the format for <...> tokens. For <P.Name>_<s.Begin_Sta> it collects
                    // p.name and s.begin_sta and lower-cases them in the format as well, so the
                    // later Replace calls on <item> match. A < with no closing > adds no token,
                    // and the catch skips any position that fails.
                    for (int i = 0; i <= strFormat.Length - 1; i++)
                    {
                        try
                        {
                            strCurrent = strFormat.Substring(i, strFormat.Length - i);
                            if (strCurrent.StartsWith("<"))
                            {
                                for (int j = 0; j <= strCurrent.Length - 1; j++)
                                {
                                    // Finds the first > after the <; j is its offset within the
                                    // suffix.
                                    if (strCurrent.Substring(j, strCurrent.Length - j).StartsWith(">"))
                                    {
                                        strInToken = strFormat.Substring(i + 1, j - 1);
                                        strlItems.Add(strInToken.ToLower());
                                        // Moves i to the >, so scanning resumes after the token.
                                        i = j + i;
                                        // Lower-cases every occurrence of the token's text in the
                                        // format, inside or outside brackets. Column lookups still
                                        // work because DataRow falls back to a case-insensitive
                                        // column name match.
                                        strFormat = strFormat.Replace(strInToken, strInToken.ToLower());
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    string strFieldValue = "";

                    try
                    {
                        if (intSelections.Count == 0)
                        {
                            for (int i = 0; i <= GridViewSheetNames.VisibleRowCount - 1; i++)
                            {
                                DataRowView drv = (DataRowView)GridViewSheetNames.GetRow(i);

                                int iSheetNo = (int)drv["SheetNo"];
                                string sFormattedValue = "";
                                string sCurrentFormat = strFormat;
                                string sAlignmentValue = "";

                                DataRow? drvSheet = null;
                                // Matches the grid row to its database row by SheetNo. No match
                                // ends the method with a message, leaving rows already processed
                                // changed. Several matches leave drvSheet null, so s. tokens
                                // resolve to empty text.
                                DataRow[] drvSheets = dtSheets.Select("SheetNo=" + iSheetNo.ToString());

                                if (drvSheets.Count() == 1)
                                {
                                    drvSheet = drvSheets[0];
                                }
                                else if (drvSheets.Count() == 0)
                                {
                                    MessageBox.Show("There was an error returning Sheet records from the database.");
                                    return;
                                }

                                foreach (string item in strlItems)
                                {
                                    string strOut = "";

                                    if (item.ToLower().StartsWith("s."))
                                    {
                                        // A DBNull column leaves strOut empty.
                                        if (drvSheet?[item.Replace("s.", "")] is not DBNull)
                                        {
                                            strOut = drvSheet?[item.Replace("s.", "")].ToString() ?? "";
                                        }

                                        if (item.ToLower().Contains("_sta"))
                                        {
                                            double stationValue = Convert.ToDouble(strOut);
                                            sFormattedValue = stationValue.ToString(sFormatStation).Replace("·", ".");
                                        }
                                        else if (item.ToLower().Contains("_slopesta"))
                                        {
                                            // Slope stations fall back to the raw text when it
                                            // does not parse as a number.
                                            sFormattedValue = (double.TryParse(strOut, out double dSlope) ? dSlope.ToString(sFormatStation) : strOut).Replace("·", ".");
                                        }
                                        else if (item.ToLower().Contains("plusfootage"))
                                        {
                                            // Plus footage is padded to four digits, so 45 becomes
                                            // 0045.
                                            sFormattedValue = double.TryParse(strOut, out double dPlus) ? dPlus.ToString("0000") : strOut;
                                        }
                                        else if (item.ToLower().Contains("milepost"))
                                        {
                                            // Mileposts are rounded to whole numbers, so 12.6
                                            // becomes 13.
                                            sFormattedValue = double.TryParse(strOut, out double dMile) ? dMile.ToString("####0") : strOut;
                                        }
                                        else
                                        {
                                            sFormattedValue = strOut.ToString();
                                        }

                                        // Replaces every occurrence of this token in the row's
                                        // copy of the format.
                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", sFormattedValue);
                                    }
                                    else if (item.ToLower().StartsWith("a."))
                                    {
                                        // With no alignment row, drAlignments is null and the
                                        // token becomes empty text.
                                        if (drAlignments?[item.Replace("a.", "")] is not DBNull)
                                        {
                                            sAlignmentValue = drAlignments?[item.Replace("a.", "")].ToString() ?? "";
                                        }
                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", sAlignmentValue);
                                    }
                                    else if (item.ToLower().StartsWith("p."))
                                    {
                                        if (drProject?[item.Replace("p.", "")] is not DBNull)
                                        {
                                            strFieldValue = drProject?[item.Replace("p.", "")].ToString() ?? "";
                                        }
                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", strFieldValue);
                                    }
                                }

                                // Sanitize file name
                                foreach (char c in Path.GetInvalidFileNameChars()) { sCurrentFormat = sCurrentFormat.Replace(c, '_'); }
                                // Spaces become underscores too, after the characters invalid in
                                // file names, including the < and > of any unknown token, were
                                // replaced just above.
                                sCurrentFormat = sCurrentFormat.Replace(" ", "_");


                                // Build final file name
                                string sPageNumber = Strings.Format(iSheetNo, sFormatString);
                                string sBuiltFileName = sCurrentFormat;

                                // The page number uses the same digit format as drawing numbers.
                                // For example, a format of <p.name> with name Main Line, sheet 7
                                // and three digits gives Main_Line-007.pdf.
                                if (radNoPageNumbers.IsChecked == false)
                                {
                                    sBuiltFileName += "-" + sPageNumber;
                                }

                                sBuiltFileName += ".pdf";
                                drv["BuiltFile"] = sBuiltFileName;

                                GridViewSheetNames.RefreshRow(i);

                            }
                        }
                        else
                        {
                            // Same expansion for the selected rows, with three differences:
                            // slope-station tokens have no separate case and keep the raw value,
                            // station results keep any middle dot, and the page number comes from
                            // ToString instead of Strings.Format.
                            foreach (int i in intSelections)
                            {
                                DataRowView drv = (DataRowView)GridViewSheetNames.GetRow(i);

                                // Convert.ToInt32 accepts any numeric SheetNo type, while the
                                // other branch casts straight to int.
                                int iSheetNo = Convert.ToInt32(drv.Row["SheetNo"]);
                                string sCurrentFormat = strFormat;
                                string sAlignmentValue = "";

                                DataRow? drvSheet = null;
                                DataRow[] drvSheets = dtSheets.Select("SheetNo=" + iSheetNo.ToString());
                                if (drvSheets.Count() == 1)
                                {
                                    drvSheet = drvSheets[0];
                                }
                                else if (drvSheets.Count() == 0)
                                {
                                    MessageBox.Show("There was an error returning Sheet records from the database.");
                                    return;
                                }

                                foreach (string item in strlItems)
                                {
                                    string strOut = "";
                                    string sSheetValue = "";

                                    if (item.ToLower().StartsWith("s."))
                                    {
                                        if (drvSheet?[item.Replace("s.", "")] is not DBNull)
                                        {
                                            sSheetValue = drvSheet?[item.Replace("s.", "")].ToString() ?? "";
                                        }

                                        if (item.Contains("_sta"))
                                        {
                                            // Throws on empty or non-numeric text, as in the
                                            // all-rows branch.
                                            strOut = Convert.ToDouble(sSheetValue).ToString(sFormatStation);
                                        }
                                        else if (item.Contains("plusfootage"))
                                        {
                                            strOut = double.TryParse(sSheetValue, out double dPlus) ? dPlus.ToString("0000") : sSheetValue;
                                        }
                                        else if (item.Contains("milepost"))
                                        {
                                            strOut = double.TryParse(sSheetValue, out double dMile) ? dMile.ToString("####0") : sSheetValue;
                                        }
                                        else
                                        {
                                            strOut = sSheetValue.ToString();
                                        }

                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", strOut);
                                    }
                                    else if (item.ToLower().StartsWith("a."))
                                    {
                                        if (drAlignments?[item.Replace("a.", "")] is not DBNull)
                                        {
                                            sAlignmentValue = drAlignments?[item.Replace("a.", "")].ToString() ?? "";
                                        }
                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", sAlignmentValue);
                                    }
                                    else if (item.ToLower().StartsWith("p."))
                                    {
                                        if (drProject?[item.Replace("p.", "")] is not DBNull)
                                        {
                                            strFieldValue = drProject?[item.Replace("p.", "")].ToString() ?? "";
                                        }
                                        sCurrentFormat = sCurrentFormat.Replace("<" + item + ">", strFieldValue);
                                    }
                                }

                                // Sanitize file name
                                foreach (char c in Path.GetInvalidFileNameChars()) { sCurrentFormat = sCurrentFormat.Replace(c, '_'); }
                                sCurrentFormat = sCurrentFormat.Replace(" ", "_");


                                // Build final file name
                                {
                                    {
                                        string sPageNumber = iSheetNo.ToString(sFormatString);
                                        string sBuiltFileName = sCurrentFormat;
                                        if (radNoPageNumbers.IsChecked == false)
                                        {
                                            sBuiltFileName = sCurrentFormat + "-" + sPageNumber;
                                        }
                                        sBuiltFileName += ".pdf";
                                        // Written to the bound row only; OK saves it as BuiltFile.
                                        drv["BuiltFile"] = sBuiltFileName;
                                        GridViewSheetNames.RefreshRow(i);
                                    }

                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error Setting Text for File Names.  Be sure you have your formatting correct.  " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting row handles: " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
