/*
 * Fills the alignment sheet generation window when it loads, working from one project row and one
 * alignment ID. It reads the coordinate system, symbol style, layout, map frame and map names from
 * the project row, then fills dropdowns, lists and summary boxes from database queries and the
 * open ArcGIS Pro project. Calls that ArcGIS Pro requires on its worker thread go through
 * QueuedTask.Run, and control updates happen on the UI thread between awaits. Most stages sit in
 * their own try block, so a failure is logged to Globals.ProgressBox and loading moves on. A
 * missing layout, map or template table closes the window instead. A progress dialog tracks the
 * stages and is hidden once the saved defaults have been applied.
 */
using System.Runtime.CompilerServices;
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;

namespace LightningNexGen;

/// <summary>
/// Interaction logic for wndAlignmentSheetGeneration.xaml
/// </summary>
public partial class wndAlignmentSheetGeneration : ThemedWindow, 
    IComponentConnector,
    IStyleConnector
{
    /// <summary>
    /// Loaded handler for the window. It is async void, so each await hands control back to the WPF
    /// dispatcher and the rest of the method resumes on the UI thread. An exception thrown outside
    /// the try blocks has no caller to return to. Fields such as ThisLayout, lstBands, stylesname,
    /// EnvMapFrame and the page and frame sizes are set by earlier stages and read by later ones in
    /// this method, so the order of the stages matters.
    /// </summary>
    private async void wndAlignmentSheetGeneration_Loaded(object sender, RoutedEventArgs e)
    {
        // The native handle exists once the window has loaded. Clearing the Win32 WS_SYSMENU bit
        // from the window style removes the title bar's system menu, which also removes its close
        // button.
        var hwnd = new WindowInteropHelper(this).Handle;
        var extendedStyle = GlobalFunctions.GetWindowLongPtr(hwnd, GWL_STYLE);
        GlobalFunctions.SetWindowLongPtr(hwnd, GWL_STYLE, extendedStyle & ~WS_SYSMENU);

        this.Title = sAlignmentName + " - Lightning NexGen " + Properties.Settings.Default.VersionString + Globals.sRevisonString +
                     " © Contoso Geospatial, LLC, 2019-" + Globals.thisYear;

        // The dialog is created with a maximum of 8, and the progressor maximum is then set to 9.
        // Eight stage steps follow in this method, and each one adds 1 to Value.
        ProgressDialog pProgress = new("Loading Settings...", "Cancelling...", 8U, false);
        CancelableProgressorSource cps = new(pProgress);
        pProgress.Show();
        cps.Progressor.Max = (uint)9;
        cps.Progressor.Value = 0U;
        cps.Message = "Loading Settings...";

        try
        {
            // The notice label takes part in layout but is fully transparent at Opacity 0. Tile
            // generation stays disabled while loading, and any exception from these three
            // assignments is ignored.
            lblUnacceptableNotice.Visibility = Visibility.Visible;
            lblUnacceptableNotice.Opacity = 0.0;
            cmdGenerateTiles.IsEnabled = false;
        }
        catch (Exception)
        {
        }

        // Only two alignment types change the 3D tiles option: Slope alignments start with it
        // checked, and alignments of type None hide it entirely. Every other type leaves the
        // checkbox as the XAML declares it.
        switch (this.ATYPE)
        {
            case Globals.AlignmentType.Slope:
                chk3DTiles.IsChecked = true;
                break;
            case Globals.AlignmentType.None:
                chk3DTiles.Visibility = Visibility.Collapsed;
                break;
        }

        // Precondition: the project query must return at least one row. Indexing Rows[0] sits
        // outside any try block, so an empty result throws out of this handler.
        var DTProject = GlobalFunctions.QueryDataTable("SELECT * FROM [Project] WHERE [ProjID] = " + ProjID, "");
        var drProject = DTProject.Rows[0];

        cps.Progressor.Status = "Getting Projection and Alignment Information...";

        // These values start empty so that a field the parsing below cannot find shows as a blank
        // value rather than failing.
        var sProjectionXML = "";
        SpatialReference? sr = null;
        var sPCSName = "";
        var sDatum = "";
        var sGeoGCS = "";
        var sUnitDegree = "";
        var WKID = "";
        var sProjection = "";
        var sProjectionUnit = "";
        var sAuthority = "";

        // A DBNull Projection_Param leaves the XML empty, so no spatial reference is built and the
        // coordinate system panel is not touched.
        if (!(drProject["Projection_Param"] is DBNull))
        {
            sProjectionXML = drProject["Projection_Param"].ToString();
        }

        // SpatialReferenceBuilder has to run on the ArcGIS Pro worker thread, so the result is
        // captured into sr inside the lambda. A parse error is logged and leaves sr null.
        await QueuedTask.Run(() =>
        {
            try
            {
                if (sProjectionXML.Length > 0)
                {
                    sr = SpatialReferenceBuilder.FromXml(sProjectionXML);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message);
            }
        });

        // When sr is null, the whole coordinate system block is skipped and tbPCSInfo keeps
        // whatever it already showed.
        if (sr != null)
        {
            try
            {
                // If any of these property reads throws, the catch below keeps the values assigned
                // before the failure, and the rest stay empty.
                sPCSName = sr.Name;
                sDatum = sr.Datum.Name;
                sGeoGCS = sr.Gcs.Name;
                sUnitDegree = sr.Gcs.Unit.Name;
                sProjectionUnit = sr.Unit.Name;
                WKID = sr.LatestWkid.ToString();
                // The authority is cut straight out of the stored XML text. For example, with
                // ...AUTHORITY[&quot;EPSG&quot;,2236]..., Remove drops everything before the tag
                // and Replace strips the tag text. IndexOf finds the first closing bracket,
                // Substring gives &quot;EPSG&quot;,2236, and removing &quot; leaves EPSG,2236. If
                // no closing bracket follows, Substring gets -1 and throws into the catch below.
                if (sProjectionXML.Contains("AUTHORITY["))
                {
                    var iPos = 0;
                    var iPos2 = 0;
                    iPos2 = sProjectionXML.IndexOf("AUTHORITY[");
                    var s = sProjectionXML.Remove(0, iPos2);
                    s = s.Replace("AUTHORITY[", "");
                    iPos = s.IndexOf("]");
                    sAuthority = s.Substring(0, iPos);
                    sAuthority = sAuthority.Replace("&quot;", "");
                }

                // This uses the same cut-out approach as the authority.
                // PROJECTION[&quot;Transverse_Mercator&quot;] becomes Transverse_Mercator once the
                // tag and the &quot; entities are removed.
                if (sProjectionXML.Contains("PROJECTION["))
                {
                    var iPos1 = 0;
                    var iPos21 = 0;
                    iPos21 = sProjectionXML.IndexOf("PROJECTION[");
                    var s1 = sProjectionXML.Remove(0, iPos21);
                    s1 = s1.Replace("PROJECTION[", "");
                    iPos1 = s1.IndexOf("]");
                    sProjection = s1.Substring(0, iPos1);
                    sProjection = sProjection.Replace("&quot;", "").ToString();
                }
            }
            catch (Exception ex)
            {
            }

            // The panel is rebuilt as pairs of runs. Each label is bold black and each value is
            // normal weight in ARGB(255,50,50,75). A carriage return after each value starts the
            // next label on a new line.
            tbPCSInfo.Inlines.Clear();
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "PCS Name:  ", FontWeight = FontWeights.Bold
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sPCSName.Replace("\"", "").Replace("&", "") + "\r", FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "GCS Name:  ", FontWeight = FontWeights.Bold, Foreground =
                    new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sGeoGCS.Replace("\"", "").Replace("&", "") + "\r", FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "Datum:  ", FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sDatum.Replace("\"", "").Replace("&", "") + "\r", FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "GCS Unit:  ", FontWeight = FontWeights.Bold, Foreground =
                    new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
            });
            // A leftover UNIT[ prefix is stripped from the angular unit name, along with quotes
            // and ampersands.
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sUnitDegree.Replace("\"", "").Replace("UNIT[", "").Replace("&", "") + "\r",
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "Projection Type:  ", FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
            });
            // The projection value is cleaned of both raw quotes and any &quot; entities that
            // remain.
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sProjection.Replace("\"", "").Replace("&quot;", "") + "\r", FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = "PCS Unit:  ", FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
            });
            tbPCSInfo.Inlines.Add(new Run
            {
                Text = sProjectionUnit.Replace("\"", "").Replace("&", "") + "\r", FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
            });
            try
            {
                // The authority text controls the last line. An empty authority shows Custom with
                // no WKID. Text with one comma, such as EPSG,2236, splits into two parts, and only
                // the part before the comma is shown, followed by the WKID taken from
                // sr.LatestWkid.
                if (sAuthority.Length > 0)
                {
                    var split = sAuthority.Split(new[] { "," }, StringSplitOptions.None);

                    // With two parts, split[0] replaces sAuthority. If the text starts with a
                    // comma, split[0] is empty, and nothing at all is added for authority or WKID.
                    if (split.Count() == 2)
                    {
                        sAuthority = split[0];
                        if (sAuthority.Length > 0)
                        {
                            tbPCSInfo.Inlines.Add(new Run
                            {
                                Text = "Authority:  ", FontWeight = FontWeights.Bold, Foreground =
                                    new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                            });
                            tbPCSInfo.Inlines.Add(new Run
                            {
                                Text = sAuthority.Replace("\"", "").Replace("&", ""),
                                FontWeight = FontWeights.Normal,
                                Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                            });
                            // This hidden separator still takes up 75 units of width. It acts as a
                            // gap between the authority value and the WKID label on the same line.
                            tbPCSInfo.Inlines.Add(new Separator
                                { Visibility = Visibility.Hidden, Width = 75.0 });
                            tbPCSInfo.Inlines.Add(new Run
                                {
                                    Text = "WKID:  ", FontWeight = FontWeights.Bold, Foreground =
                                        new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                                }
                            );
                            tbPCSInfo.Inlines.Add(new Run
                                {
                                    Text = WKID.ToString(), FontWeight = FontWeights.Normal, Foreground =
                                        new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                                }
                            );
                        }
                    }
                    else if (split.Count() == 1)
                    {
                        // With no comma, the whole authority text is shown as it is, followed by
                        // the WKID.
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = "Authority:  ", FontWeight = FontWeights.Bold, Foreground =
                                new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = sAuthority.Replace("\"", "").Replace("&", ""),
                            FontWeight = FontWeights.Normal,
                            Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                        });
                        // This branch uses transparent brushes instead of Visibility.Hidden.
                        // Either way, the separator reserves 75 units of width without drawing
                        // anything visible.
                        tbPCSInfo.Inlines.Add(new Separator
                        {
                            Foreground = new SolidColorBrush(Colors.Transparent),
                            Background = new SolidColorBrush(Colors.Transparent), Width = 75.0
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = "WKID:  ", FontWeight = FontWeights.Bold, Foreground =
                                new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = WKID.Replace("\"", "").Replace("&", ""), FontWeight = FontWeights.Normal,
                            Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                        });
                    }
                    else
                    {
                        // With two or more commas, for example A,B,C, the authority is not split
                        // at all and the whole string is shown before the WKID.
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = "Authority:  ", FontWeight = FontWeights.Bold, Foreground =
                                new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = sAuthority.Replace("\"", "").Replace("&", ""),
                            FontWeight = FontWeights.Normal,
                            Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                        });
                        tbPCSInfo.Inlines.Add(new Separator
                        {
                            Visibility = Visibility.Hidden, Width = 75.0
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = "WKID:  ", FontWeight = FontWeights.Bold, Foreground =
                                new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                        });
                        tbPCSInfo.Inlines.Add(new Run
                        {
                            Text = WKID.ToString().Replace("\"", "").Replace("&", ""),
                            FontWeight = FontWeights.Normal,
                            Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                        });
                    }
                }
                else
                {
                    // A blank authority, either missing from the XML or not parsed, is labelled
                    // Custom, and no WKID line is added.
                    tbPCSInfo.Inlines.Add(new Run
                    {
                        Text = "Authority:  ", FontWeight = FontWeights.Bold, Foreground =
                            new SolidColorBrush(Color.FromArgb(byte.MaxValue, 0, 0, 0))
                    });
                    tbPCSInfo.Inlines.Add(new Run
                    {
                        Text = "Custom", FontWeight = FontWeights.Normal,
                        Foreground = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 50, 50, 75))
                    });
                }
            }
            catch (Exception ex)
            {
                // Assigning Text replaces every inline built so far, so on failure the panel shows
                // only this message.
                tbPCSInfo.Text = "Something went wrong: " + ex.Message;
            }
        }

        try
        {
            // Style resolution. A StyleFile name is used only if a style item with exactly that
            // name exists in the current ArcGIS Pro project. If none matches, stylesname keeps the
            // value it held before this handler ran.
            if (!(DTProject.Rows[0]["StyleFile"] is DBNull))
            {
                var sStyleName = DTProject.Rows[0]["StyleFile"].ToString();

                // The search stops at the first style whose Name matches. The comparison is
                // ordinal and case-sensitive.
                foreach (StyleProjectItem s in Project.Current.GetItems<StyleProjectItem>())
                {
                    if (s.Name == sStyleName)
                    {
                        stylesname = sStyleName;
                        break;
                    }
                }
            }
            else
            {
                // This branch is reached only when the project row has no StyleFile. An empty
                // stylesname then falls back to the ArcGIS 2D style, and the name is shown in red.
                if (string.IsNullOrEmpty(stylesname))
                {
                    Globals.ProgressBox.WriteLine("Could not locate your Style or you have not yet selected it.  The default ArcGIS 2D will be used.  Be sure to update all of your symbol controls before cutting sheets.");
                    stylesname = "ArcGIS 2D";
                    tbStyleName.Foreground = Brushes.Red;
                }
            }
            
            // This second check catches the case where a StyleFile was stored but no project style
            // matched and no earlier name existed. The result is the same fallback to ArcGIS 2D
            // shown in red.
            if (string.IsNullOrEmpty(stylesname))
            {
                Globals.ProgressBox.WriteLine("Could not locate your Symbols " + stylesname + " associated with this project.  If the style " + stylesname + " is in your ArcGIS Pro project, you will need to update your Contoso Geospatial database to include in this.\nThe default ArcGIS 2D Style will be used until you locate the style.\nBe sure to update all of your symbol controls before cutting sheets.  " + "  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template(Layout), and Style.");
                stylesname = "ArcGIS 2D";
                tbStyleName.Foreground = Brushes.Red;
            }
        }
        catch (Exception ex)
        {
            // On an exception, the user is told and the name turns red. stylesname is not replaced
            // here, so it can stay empty when the symbols are populated below.
            MessageBox.Show("Could not find style: " + stylesname +
                            " in your project.  You must have a style set up to export sheets.  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template(Layout), and Style.");
            Globals.ProgressBox.WriteLine("Missing Symbol Style.\n" + stylesname +
                                          " not found!  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template(Layout), and Style.");
            tbStyleName.Foreground = Brushes.Red;
        }

        Globals.ProgressBox.WriteLine("Loading Symbol Styles...");

        cps.Progressor.Status = "Loading Symbol Styles...";
        // First of the eight progress steps, which brings Value to 1.
        cps.Progressor.Value = cps.Progressor.Value + 1U;

        // The style name is displayed before the symbols are loaded, so a red fallback name is
        // visible while PopulateSymbols runs.
        tbStyleName.Text = stylesname;

        txtStationFormat.DataContext = LNXProj;
        // The station format box is bound to LNXProj before the awaited symbol load.
        // PopulateSymbols receives whichever style name the steps above settled on.
        await PopulateSymbols(stylesname);

        DataTable dtDefaultMaterial = null;

        try
        {
            dtDefaultMaterial = GlobalFunctions.QueryDataTable("SELECT * FROM [Alignment] WHERE [AID] = " + AID, "");

            if (dtDefaultMaterial.Rows.Count > 0)
            {
                var r = dtDefaultMaterial.Rows[0];
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error getting the default material..." + ex.Message);
        }

        var sLayoutName = "";
        var sMapFrameName = "";

        try
        {
            // MapFrame holds the name of the map frame to pre-select later in cboMapFrame. A
            // DBNull leaves the name empty.
            if (!(drProject["MapFrame"] is DBNull))
            {
                sMapFrameName = drProject["MapFrame"].ToString();;
            }

            // TemplatePath holds the name of the layout to look for in the layout dropdown, not a
            // file path that is opened here.
            if (!(drProject["TemplatePath"] is DBNull))
            {
                sLayoutName = drProject["TemplatePath"].ToString();
            }
            else
            {
                // Close is requested here, but the method keeps running: the layout items load
                // next and the lookup runs with sLayoutName still empty.
                MessageBox.Show(@"Error getting layout information.  Your layout is misssing or not set for this project.", @"Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
            }

            // The layout items have to be loaded before the name lookup, so that the dropdown has
            // entries to match.
            GlobalFunctions.LoadLayoutItems(this);

            // Two outcomes count as not found: the helper returning false, or returning true with
            // nothing selected. Both show the same message, close the window and stop loading.
            if (!GlobalFunctions.SelectItemInTemplateDropDownByName(cboTemplatePane, sLayoutName))
            {
                MessageBox.Show(@"Could not find layout """ + sLayoutName + @""" in this ArcGIS Pro project.  Make sure that it exists in the Layouts section of the Catalog pane, and that the spelling is correct." + "\nIf the layout no longer exists, you may consider creating a new alignment and select a different layout.\n\nThis can also be an indication that the wrong LNX Project and alignment were selected.", @"Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Close();
                return;
            }
            else
            {
                if (cboTemplatePane.SelectedItem == null)
                {
                    MessageBox.Show(@"Could not find layout """ + sLayoutName + @""" in this ArcGIS Pro project.  Make sure that it exists in the Layouts section of the Catalog pane, and that the spelling is correct." + "\nIf the layout no longer exists, you may consider creating a new alignment and select a different layout.\n\nThis can also be an indication that the wrong LNX Project and alignment were selected.", @"Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                    return;
                }

                // The selected entry wraps a layout project item. GetLayout must run on the ArcGIS
                // Pro worker thread, and ThisLayout is then used by the tables, bands and map
                // frame stages below.
                ThisLayoutItem = ((MyLayoutPrjItem)cboTemplatePane.SelectedItem).LayoutProjectItem;

                await QueuedTask.Run(() => { ThisLayout = ThisLayoutItem.GetLayout(); });
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error getting layout:  " + ex.Message + ".   Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template(Layout), and Style.", @"Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // The tile and tab panels are enabled only when a layout is selected in the dropdown.
        // Otherwise they are disabled, and the table and band setup is skipped.
        if (cboTemplatePane.SelectedIndex > -1)
        {
            stkTilesmf.IsEnabled = true;
            stkTilesmp.IsEnabled = true;
            dxtabcontrol2.IsEnabled = true;

            try
            {
                // If the layout's tables cannot be read, the error is logged and the window is
                // closed.
                PopulateTables(ThisLayout);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting LNX Template Information " + ex.Message +
                                              "  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template(Layout), and Style.");
                Close();
            }

            try
            {
                if (ThisLayout != null)
                {
                    // GetBands runs only when a layout was loaded. Otherwise lstBands keeps its
                    // earlier value, and if that is null, both selection loops below are skipped.
                    lstBands = GetBands();
                }

                // All six band dropdowns share the same list instance, so they all offer the same
                // bands.
                cboStationBand.ItemsSource = lstBands;
                cboProfileBand.ItemsSource = lstBands;
                cboOwnershipBand.ItemsSource = lstBands;
                cboMaterialsBand.ItemsSource = lstBands;
                cboDOCBand.ItemsSource = lstBands;
                cboCrossSectionBand.ItemsSource = lstBands;

                // Each default selection is the first band whose name matches exactly. If no band
                // matches, the dropdown is left unselected.
                if (cboProfileBand.ItemsSource != null)
                {
                    foreach (Band b in lstBands)
                    {
                        if (b.BandName == "Band.Profile")
                        {
                            cboProfileBand.SelectedItem = b;
                            break;
                        }
                    }
                }

                if (cboStationBand.ItemsSource != null)
                {
                    foreach (Band b in lstBands)
                    {
                        if (b.BandName == "Band.Stations")
                        {
                            cboStationBand.SelectedItem = b;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodBase.GetCurrentMethod()) + ": " +
                                                ex.Message);
            }
        }
        else
        {
            stkTilesmf.IsEnabled = false;
            stkTilesmp.IsEnabled = false;
            dxtabcontrol2.IsEnabled = false;
        }

        try
        {
            // Only the column names are needed, so the query fetches at most one row. The names
            // are sorted with the default string comparer before being added.
            var dtTableFields = GlobalFunctions.QueryDataTable("Select top 1 * from Sheet", "");
            var sFields = new List<string>();
            foreach (DataColumn dc in dtTableFields.Columns)
            {
                sFields.Add(dc.ColumnName);
            }

            sFields.Sort();

            foreach (var s in sFields)
            {
                // The names are appended to Items rather than bound, so they are added on top of
                // anything the dropdown already holds.
                cboMLSheetFields.Items.Add(s);
            }
        }
        catch (Exception ex)
        {
        }

        // Get the export sheet map frame / Export sheet layout
        CIMPage pPage = null;
        ObservableCollection<MyMapFrame> lstMapFrames = null;

        try
        {
            // The main and key map frame dropdowns share one collection. The main one is then
            // pre-selected by the MapFrame name from the project row.
            lstMapFrames = GlobalFunctions.LoadMapFrames(ThisLayout);
            cboMapFrame.ItemsSource = lstMapFrames;
            cboKeyMapFrame.ItemsSource = lstMapFrames;

            GlobalFunctions.SelectItemInMapFrameDropDownByName(cboMapFrame, sMapFrameName);

            var MyFrame = (MyMapFrame)cboMapFrame.SelectedItem;
            MapFrame mf = null;

            // The frame bounds and the page come from the ArcGIS Pro worker thread. If no frame
            // was selected, MyFrame is null and the lambda throws. The await rethrows that
            // exception into the catch below, and the frame and page sizes keep their earlier
            // values.
            await QueuedTask.Run(() =>
            {
                mf = MyFrame.MapFrame;
                EnvMapFrame = mf.GetBounds(false);
                dDataFrameHeight = EnvMapFrame.Height;
                dDataFrameWidth = EnvMapFrame.Width;
                pPage = ThisLayout.GetPage();
            });
            // pPage is read only after the await, once the worker-thread lambda has assigned it.
            dPageWidth = pPage.Width;
            dPageHeight = pPage.Height;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Map Frames: " + ex.Message +
                                          ".  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template (Layout), and Style.\"");
        }

        try
        {
            var sMapName = "";
            cps.Progressor.Status = "Loading Maps...";
            // Second progress step.
            cps.Progressor.Value = cps.Progressor.Value + 1U;
            GlobalFunctions.LoadMapItems(this);

            // Both map dropdowns are bound to lstMapPrjItems after LoadMapItems(this) has run.
            cboMapItem.ItemsSource = lstMapPrjItems;
            cboKeyMap.ItemsSource = lstMapPrjItems;

            // MXD holds the name of the map to select. If it is DBNull, the user is told and the
            // window is closed, and any exception in this stage also closes the window.
            if (!(drProject["MXD"] is DBNull))
            {
                sMapName = drProject["MXD"].ToString();
                GlobalFunctions.SelectItemInMapDropDownByName(cboMapItem, sMapName);
            }
            else
            {
                MessageBox.Show("Could not load map: Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template (Layout), and Style.",
                    @"Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error Loading Map: MXD field is null.  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template (Layout), and Style.");
                this.Close();
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Map: " + ex.Message +
                                          ".  Be sure this ArcGIS Pro project contains all of the relevant Map(s), LNX Template (Layout), and Style.");
            this.Close();
        }

        // Sheet Groups
        try
        {
            // A null group list leaves the sheet group dropdown unbound, so it does not fail.
            lstSheetGroups = GlobalFunctions.LoadGroups(AID);
            if (lstSheetGroups != null)
            {
                cboSheetGroup.ItemsSource = lstSheetGroups;
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodBase.GetCurrentMethod()) + ": " +
                                            ex.Message);
        }


        // Get Map Text Styles
        Globals.ProgressBox.WriteLine("Loading Text Styles");
        cps.Progressor.Status = "Loading Text Styles...";
        // Third progress step.
        cps.Progressor.Value = cps.Progressor.Value + 1U;
        try
        {
            // The style list is built first and the style controls loaded next. Then one
            // Globals.AllTextStyles collection is bound to thirteen controls, so a change to that
            // collection shows in all of them.
            PopulateTextStyleList();
            LoadAllTextStyleControls();
            lstbxTextStylesList.ItemsSource = Globals.AllTextStyles;
            cboTextStylePIBand.ItemsSource = Globals.AllTextStyles;
            cboTextStyleElevations.ItemsSource = Globals.AllTextStyles;
            cboTextStyleStations.ItemsSource = Globals.AllTextStyles;
            cboTextStyleMatchLines.ItemsSource = Globals.AllTextStyles;
            cboTextStyleOwnershipDistance.ItemsSource = Globals.AllTextStyles;
            cboTextStyleDimensionText.ItemsSource = Globals.AllTextStyles;
            cboTextStylePointMaterialText.ItemsSource = Globals.AllTextStyles;
            cboTextStyleLinearMaterialText.ItemsSource = Globals.AllTextStyles;
            cboTextStyleSurfaceFeatures.ItemsSource = Globals.AllTextStyles;
            cboTextStyleDOC.ItemsSource = Globals.AllTextStyles;
            cboTextStyleTelecomSurfaceFeatures.ItemsSource = Globals.AllTextStyles;
            cboLabelTextStyle.ItemsSource = Globals.AllTextStyles;

        }
        catch (Exception ex)
        {
        }

        // Populate Page Size Scales
        Globals.ProgressBox.WriteLine("Loading Layout Information...");
        cps.Progressor.Status = "Loading Layout Information...";
        // Fourth progress step.
        cps.Progressor.Value = cps.Progressor.Value + 1U;

        try
        {
            // A new scale list is built on each load, so entries from an earlier load are not
            // carried over.
            lstScales = new ObservableCollection<typeScale>();
            // Scale holds the ratio denominator. For the imperial entries it is the feet per inch
            // times 12. For example, 1 inch = 25 feet is 300 inches, which gives Scale 300. The
            // entries are added in ascending order.
            if (!bMetricProjectUnits)
            {
                lstScales.Add(new()
                {
                    Scale = 300, sScale = "1\" = 25' (1:300)"
                });
                lstScales.Add(new()
                {
                    Scale = 600, sScale = "1\" = 50' (1:600)"
                });
                lstScales.Add(new()
                {
                    Scale = 1200, sScale = "1\" = 100' (1:1200)"
                });
                lstScales.Add(new()
                {
                    Scale = 2400, sScale = "1\" = 200' (1:2400)"
                });
                lstScales.Add(new()
                {
                    Scale = 3000, sScale = "1\" = 250' (1:3000)"
                });
                lstScales.Add(new()
                {
                    Scale = 3600, sScale = "1\" = 300' (1:3600)"
                });
                lstScales.Add(new()
                {
                    Scale = 4800, sScale = "1\" = 400' (1:4800)"
                });
                lstScales.Add(new()
                {
                    Scale = 6000, sScale = "1\" = 500' (1:6000)"
                });
                lstScales.Add(new()
                {
                    Scale = 7200, sScale = "1\" = 600' (1:7200)"
                });
                lstScales.Add(new()
                {
                    Scale = 8400, sScale = "1\" = 700' (1:8400)"
                });
                lstScales.Add(new()
                {
                    Scale = 9600, sScale = "1\" = 800' (1:9600)"
                });
                lstScales.Add(new()
                {
                    Scale = 10800, sScale = "1\" = 900' (1:10800)"
                });
                lstScales.Add(new()
                {
                    Scale = 12000, sScale = "1\" = 1000' (1:12000)"
                });
                lstScales.Add(new()
                {
                    Scale = 14400, sScale = "1\" = 1200' (1:14400)"
                });
                lstScales.Add(new()
                {
                    Scale = 15000, sScale = "1\" = 1250' (1:15000)"
                });
                lstScales.Add(new()
                {
                    Scale = 15600, sScale = "1\" = 1300' (1:15600)"
                });
                lstScales.Add(new()
                {
                    Scale = 16800, sScale = "1\" = 1400' (1:16800)"
                });
                lstScales.Add(new()
                {
                    Scale = 18000, sScale = "1\" = 1500' (1:18000)"
                });
                lstScales.Add(new()
                {
                    Scale = 19200, sScale = "1\" = 1600' (1:19200)"
                });
                lstScales.Add(new()
                {
                    Scale = 20400, sScale = "1\" = 1700' (1:20400)"
                });
                lstScales.Add(new()
                {
                    Scale = 21600, sScale = "1\" = 1800' (1:21600)"
                });
                lstScales.Add(new()
                {
                    Scale = 22800, sScale = "1\" = 1900' (1:22800)"
                });
                lstScales.Add(new()
                {
                    Scale = 24000, sScale = "1\" = 2000' (1:24000)"
                });
                lstScales.Add(new()
                {
                    Scale = 25200, sScale = "1\" = 2100' (1:25200)"
                });
                lstScales.Add(new()
                {
                    Scale = 26400, sScale = "1\" = 2200' (1:26400)"
                });
                lstScales.Add(new()
                {
                    Scale = 27000, sScale = "1\" = 2250' (1:27000)"
                });
                lstScales.Add(new()
                {
                    Scale = 30000, sScale = "1\" = 2500' (1:30000)"
                });
                lstScales.Add(new()
                {
                    Scale = 36000, sScale = "1\" = 3000' (1:36000)"
                });

                // The unit captions across the form switch between inch/foot wording and
                // centimeter/meter wording, depending on the same project unit flag as the scale
                // list.
                lblPageUnits.Content = "Inch";
                lblPageUnitsPlural.Content = "Inches";
                lblPageUnitsSingular.Content = "Inch";
                lblPageUnitsShort.Content = "in";

                lblMapUnits.Content = "Feet";
                lblMapUnitsSingular.Content = "Foot";
                lblMapUnitsPlural.Content = "Feet";
                lblMapUnitsShort.Content = "ft";

                lblVerticalScaleText.Text = "Vertical Scale: 1 Inch = ";
                lblMapUnits.Content = "Feet";

                // Imperial projects start with zero X and Y offsets, and metric projects with
                // 1.25.
                numOffsetX.Value = decimal.Zero;
                numOffsetY.Value = decimal.Zero;
            }
            else if (bMetricProjectUnits)
            {
                // The metric entries are also added in ascending order of Scale, from 500 to
                // 100000.
                lstScales.Add(new()
                {
                    Scale = 500, sScale = "1 cm = 0.5 m (1:500)"
                });
                lstScales.Add(new()
                {
                    Scale = 1000, sScale = "1 cm = 1 m (1:1000)"
                });
                lstScales.Add(new()
                {
                    Scale = 1500, sScale = "1 cm = 1.5 m (1:1500)"
                });
                lstScales.Add(new()
                {
                    Scale = 2000, sScale = "1 cm = 2 m (1:2000)"
                });
                lstScales.Add(new()
                {
                    Scale = 2500, sScale = "1 cm = 2.5 m (1:2500)"
                });
                lstScales.Add(new()
                {
                    Scale = 3000, sScale = "1 cm = 3 m (1:3000)"
                });
                lstScales.Add(new()
                {
                    Scale = 3500, sScale = "1 cm = 3.5 m (1:3500)"
                });
                lstScales.Add(new()
                {
                    Scale = 4000, sScale = "1 cm = 4 m (1:4000)"
                });
                lstScales.Add(new()
                {
                    Scale = 4500, sScale = "1 cm = 4.5 m (1:4500)"
                });
                lstScales.Add(new()
                {
                    Scale = 5000, sScale = "1 cm = 5 m (1:5000)"
                });
                lstScales.Add(new()
                {
                    Scale = 6000, sScale = "1 cm = 6 m (1:6000)"
                });
                lstScales.Add(new()
                {
                    Scale = 7000, sScale = "1 cm = 7 m (1:7000)"
                });
                lstScales.Add(new()
                {
                    Scale = 8000, sScale = "1 cm = 8 m (1:8000)"
                });
                lstScales.Add(new()
                {
                    Scale = 9000, sScale = "1 cm = 9 m (1:9000)"
                });
                lstScales.Add(new()
                {
                    Scale = 10000, sScale = "1 cm = 10 m (1:10000)"
                });
                lstScales.Add(new()
                {
                    Scale = 15000, sScale = "1 cm = 15 m (1:15000)"
                });
                lstScales.Add(new()
                {
                    Scale = 20000, sScale = "1 cm = 20 m (1:20000)"
                });
                lstScales.Add(new()
                {
                    Scale = 25000, sScale = "1 cm = 25 m (1:25000)"
                });
                lstScales.Add(new()
                {
                    Scale = 30000, sScale = "1 cm = 30 m (1:30000)"
                });
                lstScales.Add(new()
                {
                    Scale = 35000, sScale = "1 cm = 35 m (1:35000)"
                });
                lstScales.Add(new()
                {
                    Scale = 40000, sScale = "1 cm = 40 m (1:40000)"
                });
                lstScales.Add(new()
                {
                    Scale = 45000, sScale = "1 cm = 45 m (1:45000)"
                });
                lstScales.Add(new()
                {
                    Scale = 50000, sScale = "1 cm = 50 m (1:50000)"
                });
                lstScales.Add(new()
                {
                    Scale = 60000, sScale = "1 cm = 60 m (1:60000)"
                });
                lstScales.Add(new()
                {
                    Scale = 70000, sScale = "1 cm = 70 m (1:70000)"
                });
                lstScales.Add(new()
                {
                    Scale = 80000, sScale = "1 cm = 80 m (1:80000)"
                });
                lstScales.Add(new()
                {
                    Scale = 90000, sScale = "1 cm = 90 m (1:90000)"
                });
                lstScales.Add(new()
                {
                    Scale = 100000, sScale = "1 cm = 100 m (1:100000)"
                });

                lblPageUnits.Content = "Centimeters";
                lblPageUnitsPlural.Content = "Centimeters";
                lblPageUnitsSingular.Content = "Centimeter";
                lblPageUnitsShort.Content = "cm";

                lblMapUnits.Content = "Meter";
                lblMapUnitsSingular.Content = "Meter";
                lblMapUnitsPlural.Content = "Meters";
                lblMapUnitsShort.Content = "m";

                lblVerticalScaleText.Text = "Vertical Scale: 1 cm = ";

                numOffsetX.Value = 1.25m;
                numOffsetY.Value = 1.25m;
            }

            
            // The scale dropdown is bound once, after whichever list was built. An exception while
            // building the list leaves it unbound, and the empty catch hides that.
            cboScale.ItemsSource = lstScales;
        }
        catch
        {
        }

        // Fill in the top part of the form (Layout, Project and Centerline Info)

        Globals.ProgressBox.WriteLine("Loading Layout Details, Project Details, And Centerline Details...");
        cps.Progressor.Status = "Loading Layout Details, Project Details, And Centerline Details...";
        // These counters stay at zero if the summary block below fails before they are assigned.
        var Tables = 0;
        var Bands = 0;
        var DataFrames = 0;

        try
        {
            txtAID.FontWeight = FontWeights.Bold;
            txtMatKey.FontWeight = FontWeights.Bold;
            txtAlignmentName.FontWeight = FontWeights.Bold;
            txtLength.FontWeight = FontWeights.Bold;
            txtSlopeLength.FontWeight = FontWeights.Bold;
            txtABeginStation.FontWeight = FontWeights.Bold;
            txtAEndStation.FontWeight = FontWeights.Bold;
            txtAType.FontWeight = FontWeights.Bold;
            txtPipelineID.FontWeight = FontWeights.Bold;

            // If map frame loading failed, lstMapFrames is null and Count throws. The catch then
            // skips all the summary boxes, and only the bold font settings above have been
            // applied.
            DataFrames = lstMapFrames.Count;
            Bands = lstBands.Count;
            Tables = cboTableBOM.Items.Count;
            // Math.Round to one decimal uses banker's rounding, so a page height of 8.25 is
            // displayed as 8.2 and 11.35 is displayed as 11.3 or 11.4, depending on its binary
            // value.
            txtPageHeight.Text = Math.Round(dPageHeight,1).ToString();
            txtPageHeight.Foreground = new SolidColorBrush(Colors.Black);
            txtPageHeight.FontWeight = FontWeights.Bold;

            txtPageWidth.Text = Math.Round(dPageWidth,1).ToString();
            txtPageWidth.Foreground = new SolidColorBrush(Colors.Black);
            txtPageWidth.FontWeight = FontWeights.Bold;

            txtDataFrameWidth.Text = Math.Round(dDataFrameWidth,1).ToString();
            txtDataFrameWidth.Foreground = new SolidColorBrush(Colors.Black);
            txtDataFrameWidth.FontWeight = FontWeights.Bold;

            txtDataFrameHeight.Text = Math.Round(dDataFrameHeight,1).ToString();
            txtDataFrameHeight.Foreground = new SolidColorBrush(Colors.Black);
            txtDataFrameHeight.FontWeight = FontWeights.Bold;

            txtNumberOfTables.Text = Tables.ToString();
            txtNumberOfTables.Foreground = new SolidColorBrush(Colors.Black);
            txtNumberOfTables.FontWeight = FontWeights.Bold;

            txtNumberOfBands.Text = Bands.ToString();
            txtNumberOfBands.Foreground = new SolidColorBrush(Colors.Black);
            txtNumberOfBands.FontWeight = FontWeights.Bold;

            txtNumberOfDataFrames.Text = DataFrames.ToString();
            txtNumberOfDataFrames.Foreground = new SolidColorBrush(Colors.Black);
            txtNumberOfDataFrames.FontWeight = FontWeights.Bold;
        }
        catch (Exception ex)
        {
        }
        

        try
        {
            // The Type 0 points are fetched and sorted by Station. Only their count is used below,
            // to decide whether to fill the station range.
            var dtPoints = GlobalFunctions.QueryDataTable("Select * FROM [Point] WHERE [AID] = " + AID + " And [Type] = 0", "")
                .Select("", "Station ASC");
            var el = "Feet";
            if (bMetricProjectUnits)
            {
                el = "Meters";
            }

            txtAID.Text = AID.ToString();
            txtPipelineID.Text = PIPELINEID;
            txtAlignmentName.Text = sAlignmentName;
            txtMatKey.Text = iDefaultMaterial.ToString();
            // Lengths are rounded to whole units and then grouped: 12345.6 becomes 12,346. With
            // the # placeholders, a length of 0 formats as an empty string, so only the unit word
            // is shown.
            var stHorLength = Math.Round(pRouteHorizontal.Length).ToString("###,###,###,###,###");
            // The slope length is the 3D length of the horizontal route, while the station range
            // below comes from pRouteSlope.
            var stSlopeLength = Math.Round(pRouteHorizontal.Length3D).ToString("###,###,###,###,###");

            txtLength.Text = stHorLength + " " + el;
            txtSlopeLength.Text = stSlopeLength + " " + el;
            if (dtPoints.Length > 0)
            {
                try
                {
                    // The first and last M values of the slope route become the begin and end
                    // stations. For example, 0 and 15234.5 are formatted with the project's
                    // station format and then limit the station inputs.
                    GeometryEngine.Instance.QueryFirstLastM(pRouteSlope, out var dBeginStation, out var dEndStation);
                    txtABeginStation.Text = dBeginStation.ToString(LNXProj.StationFormat);
                    txtAEndStation.Text = dEndStation.ToString(LNXProj.StationFormat);
                    // The end station minimum is set to the end station first. The category
                    // branches below widen it to begin-to-end for event values 0 and 1.
                    numBeginStation.MinValue = (decimal)dBeginStation;
                    numEndStation.MinValue = (decimal)dEndStation;
                    // For material categories with MatEVENT 0 or 1, both station inputs are
                    // limited to the route's begin-to-end range. If no category is selected, the
                    // cast throws and the catch leaves the earlier limits in place.
                    if (((MaterialCategory)cboMaterialCategory.SelectedItem).MatEVENT == 0)
                    {
                        numBeginStation.MinValue = (decimal)dBeginStation;
                        numBeginStation.MaxValue = (decimal)dEndStation;
                        numEndStation.MinValue = (decimal)dBeginStation;
                        numEndStation.MaxValue = (decimal)dEndStation;
                    }
                    else if (((MaterialCategory)cboMaterialCategory.SelectedItem).MatEVENT == 1)
                    {
                        numBeginStation.MinValue = (decimal)dBeginStation;
                        numBeginStation.MaxValue = (decimal)dEndStation;
                        numEndStation.MinValue = (decimal)dBeginStation;
                        numEndStation.MaxValue = (decimal)dEndStation;
                    }
                }
                catch (Exception ex)
                {
                }
            }

            // Slope alignments are labelled Slope, and every other alignment type, including None,
            // is labelled Horizontal.
            if (ATYPE == Globals.AlignmentType.Slope)
            {
                txtAType.Text = "Slope";
            }
            else
            {
                txtAType.Text = "Horizontal";
            }
        }
        catch (Exception ex)
        {
        }

        Globals.ProgressBox.WriteLine("Loading Material Data");
        // Fill in the Materials
        cps.Progressor.Status = "Loading Material Data...";
        // Fifth progress step.
        cps.Progressor.Value = cps.Progressor.Value + 1U;
        try
        {
            // The alignment ID is assigned to MaterialFunctions before the material controls are
            // loaded.
            MaterialFunctions.AID = AID;
            LoadMaterialControls();
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Materials (1):  " + ex.Message);
        }

        try
        {
            // Only eight of the text style dropdowns fall back to the style named Default, and
            // only when nothing is selected after LoadAllTextStyleControls. Match lines, surface
            // features, telecom surface features and label keep whatever state they have.
            if (cboTextStyleElevations.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleElevations, "Default");
            }
            
            if (cboTextStyleStations.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleStations, "Default");
            }
            if (cboTextStylePIBand.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStylePIBand, "Default");
            }
            if (cboTextStyleOwnershipDistance.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleOwnershipDistance, "Default");
            }
            if (cboTextStyleDimensionText.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleDimensionText, "Default");
            }
            if (cboTextStylePointMaterialText.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStylePointMaterialText, "Default");
            }
            if (cboTextStyleLinearMaterialText.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleLinearMaterialText, "Default");
            }
            if (cboTextStyleDOC.SelectedIndex == -1)
            {
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyleDOC, "Default");
            }
            
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Selecting Text Styles Controls: " + ex.Message);
        }
        //-- Get Surface file ---
        cps.Progressor.Status = "Loading Elevation Data...";
        // Sixth progress step.
        cps.Progressor.Value = cps.Progressor.Value + 1U;

        // Get the Surface files
        Globals.ProgressBox.WriteLine("Loading Elevation Data...");
        try
        {
            // A fresh list is passed to LoadSurfaces, and the list it returns replaces
            // Globals.SurfaceList. Six controls are then bound to that one list after the
            // elevation data is reloaded.
            Globals.SurfaceList = new();
            Globals.SurfaceList = GlobalFunctions.LoadSurfaces(AID, Globals.SurfaceList);
            ReLoadMyElevationData();

            GridViewSurfaces.ItemsSource = Globals.SurfaceList;
            lstbxSurfaceFeaturesSurfaces.ItemsSource = Globals.SurfaceList;
            cboNaturalGroundSurface.ItemsSource = Globals.SurfaceList;
            cboTopOfPipeSurface.ItemsSource = Globals.SurfaceList;
            cboTopSurface.ItemsSource = Globals.SurfaceList;
            cboBottomSurface.ItemsSource = Globals.SurfaceList;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Elevation Data " + ex.Message);
        }

        try
        {
            // The cross sections are loaded for this alignment, and the grid is then bound to
            // Globals.CrossSections.
            CrossSection.LoadCrossSection(AID);
            GridViewCrossSections.ItemsSource = Globals.CrossSections;
        }
        catch (Exception ex)
        {
        }

        // Load the ownership and telecom automation layers
        try
        {
            // Both layer queries use the active map view. If no map view is active, MapView.Active
            // is null, and the stage is logged as failed with its dropdowns left as they were.
            var lstPolygonLayers = await GlobalFunctions.populateLayerAsync(GeometryType.Polygon, ArcGIS.Desktop.Mapping.MapView.Active.Map, false);
            var lstPointLayers = await GlobalFunctions.populateLayerAsync(GeometryType.Point, ArcGIS.Desktop.Mapping.MapView.Active.Map, false);

            // Items are cleared before adding, so loading again does not duplicate layer names.
            // Polygon layers fill the ownership, soil crossing and county dropdowns, and point
            // layers fill the telecom dropdown.
            cboTelecomAutomationLayer.Items.Clear();

            cboOwnershipLayer.Items.Clear();
            cboSoilCrossingLayer.Items.Clear();
            cboCountyLayer.Items.Clear();

            foreach (string sLayer in lstPolygonLayers)
            {
                cboOwnershipLayer.Items.Add(sLayer);
                cboSoilCrossingLayer.Items.Add(sLayer);
                cboCountyLayer.Items.Add(sLayer);
            }

            foreach (string sLayer in lstPointLayers)
            {
                cboTelecomAutomationLayer.Items.Add(sLayer);
            }

        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Ownership and Soil Crossing Layer names" + ex.Message);
        }

      
        try
        {
            // The cross-section DEM dropdown is filled from the raster layers of the active map.
            populateRasterLayers(cboCrossSectionDEMSourceLayer, ArcGIS.Desktop.Mapping.MapView.Active.Map);
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error populating material categories listbox:  " + ex.Message);
        }

        // When the north arrow dropdown has items but nothing selected, its first item is
        // selected.
        if (this.cboNorthArrowItem.SelectedIndex == -1 && this.cboNorthArrowItem.ItemsSource != null)
        {
            this.cboNorthArrowItem.SelectedIndex = 0;
        }


        // Material Categories And Classes
        try
        {
            // Material categories reach the listbox through its DataContext, not its ItemsSource.
            lstbxMaterialCategories.DataContext = MaterialFunctions.MaterialCategoryList;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error populating material categories listbox:  " + ex.Message);
        }

        try
        {
            // Populate the Event Datalist but events will also handle the change as well...
            cps.Progressor.Status = "Loading Crossings / Event Layers Data...";
            // Seventh progress step.
            cps.Progressor.Value = cps.Progressor.Value + 1U;
            Globals.ProgressBox.WriteLine("Loading Crossings / Event Layers Data...");

            // The crossing layer collection starts empty before the database load. Each layer it
            // then holds is added to the form one at a time.
            CrossingLayers = [];
            LoadLayersEventsFromDatabase();

            foreach (CrossingLayer cL in CrossingLayers)
            {
                AddNewCrossingLayerX(cL);
                Globals.ProgressBox.WriteLine("Loading Crossings / Event Layers Data for " + cL.LayerName + "...");

            }

            // Where is evaluated lazily over the collection instance that exists at this point.
            // The surface features list shows only polyline, point and point-event layers, and
            // reflects their current membership each time it is enumerated.
            lstbxCrossingLayersSurfaceFeatures.ItemsSource = CrossingLayers.Where(x =>
                x.thisLayerType == CrossingLayerType.Polyline || x.thisLayerType == CrossingLayerType.Point || x.thisLayerType == CrossingLayerType.PointEvent);
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Crossing Layers:  " + ex.Message);

        }

        try
        {
            // And the summary tables
            cps.Progressor.Status = "Loading Custom Tables Data...";
            // Eighth and last progress step.
            cps.Progressor.Value = cps.Progressor.Value + 1U;

            Globals.ProgressBox.WriteLine("Loading Custom Tables Data...");
            LoadSummaryTablesFromDatabase();
            foreach (CustomTable ct in CustomTables)
            {
                // Each custom table loaded from the database is added to the form with its key,
                // route measure, sort, unique-row and field-map settings passed through as stored.
                AddNewCustomTableX(ct.MapTableName, ct.LayoutTableName, ct.Visible, ct.AddKeyField, ct.KeyFieldName, ct.KeyFieldAlphabetic, ct.RouteIDField, ct.BeginMeasureField,
                    ct.EndMeasureField, ct.SortByField, ct.SortFieldName, ct.UniqueRowsOnly, ct.lstFieldMap);
                Globals.ProgressBox.WriteLine("Loading Custom Tables Data for " + ct.MapTableName + "...");
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error Loading Custom Tables:  " + ex.Message);
        }

        if (bMetricProjectUnits)
        {
            // For metric projects the single-quote ownership option is hidden.
            chkOwnershipUseSingleQuote.Visibility = Visibility.Hidden;
        }

        Globals.ProgressBox.WriteLine("Getting settings from Defaults...");

        try
        {
            // The database helper is created once, with this window as its MainForm, and reused on
            // later loads.
            if (clsDB == null)
            {
                clsDB = new clsDatabase();
                clsDB.MainForm = this;
            }

            // The saved defaults are applied after the lists and dropdowns above have been bound,
            // so they apply to controls that already hold their items.
            clsDB.PopulateFormFromDefaultsTable(this);
            Globals.ProgressBox.WriteLine("Completed loading defaults.");
        }
        catch
        {
            Globals.ProgressBox.WriteLine("Could not load defaults.  Please consult with a Contoso Geospatial representative.");
        }

        AnimationColor();

        try
        {
            // The progress dialog is hidden before the window is made visible.
            pProgress.Hide();
        }
        catch (Exception)
        {
        }

        try
        {
            this.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine(ex.Message);
        }

        try
        {
            // If the checkbox state is null, IsChecked.Value throws InvalidOperationException,
            // which is logged here. When the profile is drawn, the current profile spacing and
            // vertical scale are copied into their inputs.
            if (chkProfDrawProfile.IsChecked.Value)
            {
                numProfSpacingMajorHorizontalLines.Value = (decimal)ProfileHorizontalSpacing;
                numProfVerticalScale.Value = (decimal)ProfileVerticalScale;
            }
            
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error settomg horizontal spacing for profile on loading.  " +  ex.Message);

        }


        Globals.ProgressBox.WriteLine("Completed loading LNX project contents.");
    }
}
