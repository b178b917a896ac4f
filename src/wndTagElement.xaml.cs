/*
 * Tags the single selected element of the active layout by renaming it "CustomTag.<field>" or
 * "Band.<name>". On load it reads the column names of the [Sheet] table from a one-row query. On
 * the worker thread it takes the selected element and collects the distinct band names already
 * used in the layout. The radio buttons switch the combo box between those two lists, prefilled
 * from the element's current name when it has the matching prefix. OK renames the element and
 * closes the dialog with true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndTagElement.xaml: names the layout element selected by the Layout_ElementTag tool
    /// "CustomTag.&lt;Sheet field&gt;" (a text the sheet generation fills from the [Sheet] table) or "Band.&lt;name&gt;" (a band).
    /// </summary>
    public partial class wndTagElement : ThemedWindow
    {
        /// <summary>
        /// Set only when exactly one element is selected. Null makes Loaded close the window.
        /// </summary>
        private Element SelectedElement;
        private List<string> lstSheetFields = new List<string>();
        private List<string> lstBandNames = new List<string>();

        public wndTagElement()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndTagElement_Loaded;
            radText.Checked += radType_Checked;
            radBand.Checked += radType_Checked;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
        }

        private async void wndTagElement_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the columns matter, so a single row is requested.
                DataTable dtSampleRecord = GlobalFunctions.QueryDataTable("Select top 1 * from [Sheet]", "");
                if (dtSampleRecord != null)
                {
                    foreach (DataColumn col in dtSampleRecord.Columns)
                        lstSheetFields.Add(col.ColumnName);
                    lstSheetFields.Sort();
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error reading the fields of the sheet table: " + ex.Message, false);
            }

            try
            {
                await QueuedTask.Run(() =>
                {
                    Layout layout = LayoutView.Active.Layout;
                    var elems = layout.GetSelectedElements();
                    // With none or several selected, SelectedElement stays null.
                    if (elems.Count == 1)
                        SelectedElement = elems.First();

                    foreach (Element el in layout.Elements.Where(x => x.Name.StartsWith("Band.")))
                    {
                        // Takes the text between the first and second period, so "Band.Profile.1"
                        // yields "Profile". This is why cmdOK_Click rejects periods.
                        string n = el.Name.Split(".")[1];
                        // Several elements can belong to one band, so each name is listed once.
                        if (!lstBandNames.Contains(n))
                            lstBandNames.Add(n);
                    }
                });
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error reading the selected layout element: " + ex.Message, false);
            }

            // Also covers a failure on the worker thread, since the element is then never set.
            if (SelectedElement == null)
            {
                MessageBox.Show("Select one element of the layout to tag.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
                return;
            }

            txtElementName.Text = SelectedElement.Name;
            FillNames();
        }

        private void radType_Checked(object sender, RoutedEventArgs e)
        {
            // Before load the lists are still empty, and Loaded calls FillNames itself.
            if (IsLoaded)
                FillNames();
        }

        private void FillNames()
        {
            cboName.Items.Clear();
            // Anything but a checked band option, including null, shows the sheet fields.
            List<string> lstNames = radBand.IsChecked == true ? lstBandNames : lstSheetFields;
            foreach (string n in lstNames)
                cboName.Items.Add(n);
            lblName.Text = radBand.IsChecked == true ? "Band Name:" : "Sheet Field:";

            string sPrefix = radBand.IsChecked == true ? "Band." : "CustomTag.";
            // Prefills the current tag. An element named "CustomTag.X" shows "X" while the text
            // option is checked.
            if (SelectedElement != null && SelectedElement.Name.StartsWith(sPrefix))
                cboName.Text = SelectedElement.Name.Substring(sPrefix.Length);
        }

        private async void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            string sName = cboName.Text?.Trim();
            // Band names are read back by splitting on periods, so a period in the name would cut
            // it short.
            if (string.IsNullOrEmpty(sName) || sName.Contains("."))
            {
                MessageBox.Show("Enter a name without periods for the tag.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            string sTag = (radBand.IsChecked == true ? "Band." : "CustomTag.") + sName;
            try
            {
                // Setting DialogResult closes a window opened with ShowDialog, so the window stays
                // open when renaming fails.
                await QueuedTask.Run(() => SelectedElement.SetName(sTag));
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"There was an error tagging the element: {ex.Message}.", false);
                MessageBox.Show("The element could not be tagged: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog, telling the caller that nothing was tagged.
            DialogResult = false;
        }
    }
}
