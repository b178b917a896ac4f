/*
 * Code-behind for the alignment sheet window that manages elevation surfaces, redraws the
 * elevation chart's reference lines and removes user and graph band tabs. The surface handlers
 * work on the row focused in GridViewSurfaces and keep the database, the shared
 * Globals.SurfaceList and the controls bound to it in step. The add and refresh handlers reload
 * that list and then call ReLoadMyElevationData. After an edit, chart_BoundDataChanged rebuilds
 * the min/max lines on the Y axis and the sheet breaks on the X axis. The two band removers ask
 * for confirmation, delete the selected tab and then select the last remaining tab.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using ArcGIS.Desktop.Core;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ArcGIS.Desktop.Framework.Dialogs;
using ADODB;
using System.Data.SqlClient;
using System.Data.OleDb;
using Microsoft.Win32;



namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// Removes the selected material band tab after a Yes/No prompt, but first drops from that
        /// tab's selection every category that no other material tab also has selected. For
        /// example, if the selected tab has Steel and Concrete selected and another material tab
        /// has only Steel, Concrete is deselected, Steel stays, and then the tab is removed.
        /// </summary>
        public void RemoveMaterialEventBandX()
        {
            try
            {
                if (tcUserEventBands.Items.Count > 0 && System.Windows.MessageBox.Show("Are you sure you would like to remove this User Band?", "Remove User Band", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (tcUserEventBands.SelectedIndex > -1)
                    {
                        // Every row of MatCategory is checked; rows with a null category are
                        // skipped.
                        var materials = GlobalFunctions.QueryDataTable("SELECT * FROM [MatCategory]", "");
                        var usedmaterials = new List<string>();

                        foreach (DataRow m in materials.Rows)
                        {
                            if (!(m["MatCategory"] is DBNull))
                            {
                                ListBoxEdit lstbxMaterials = null;
                                // This scan runs once per category row, and the Contains check
                                // keeps usedmaterials free of duplicates, so it holds the same set
                                // each time.
                                foreach (DXTabItem i in tcUserEventBands.Items)
                                {
                                    StackPanel s = null;
                                    // A tab's content is either a ScrollViewer wrapping the
                                    // StackPanel or the StackPanel itself.
                                    if (i.Content is ScrollViewer scrollViewer)
                                    {
                                        s = (StackPanel)scrollViewer.Content;
                                    }
                                    else
                                    {
                                        s = (StackPanel)(i.Content);
                                    }
                                    if (i.Tag.ToString().ToUpper() == "MATERIAL")
                                    {
                                        // The material list box sits at a fixed place in the tab's
                                        // layout: child 1 of the root panel, then child 3, then
                                        // child 1.
                                        var lstbx = (ListBoxEdit)((StackPanel)((StackPanel)s.Children[1]).Children[3]).Children[1];
                                        // The selected tab's list box is only remembered as the
                                        // one to edit, so its own selections never count as used
                                        // elsewhere.
                                        if (i == tcUserEventBands.SelectedItem)
                                        {
                                            lstbxMaterials = lstbx;
                                            continue;
                                        }

                                        foreach (string o in lstbx.SelectedItems)
                                        {
                                            if (!usedmaterials.Contains(o))
                                            {
                                                usedmaterials.Add(o);
                                            }
                                        }
                                    }
                                }

                                // A category still selected on another material tab stays selected
                                // here, and only unshared categories are removed.
                                if (!usedmaterials.Contains(m["MatCategory"].ToString()))
                                {
                                    try
                                    {
                                        // A failed removal is logged and the loop moves on to the
                                        // next category.
                                        lstbxMaterials.SelectedItems.Remove(m["MatCategory"].ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message, false);
                                    }
                                }
                            }
                        }

                        tcUserEventBands.Items.RemoveAt(tcUserEventBands.SelectedIndex);
                        // After removal the last tab becomes selected, which is -1 when no tabs
                        // remain.
                        tcUserEventBands.SelectedIndex = tcUserEventBands.Items.Count - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any error the selected tab is still removed, and the original exception is
                // logged only if that second attempt also fails.
                try
                {
                    tcUserEventBands.Items.RemoveAt(tcUserEventBands.SelectedIndex);
                }
                catch (Exception)
                {
                    Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message, false);
                }
            }
        }


        private void cmdAddSurface_Click(object sender, RoutedEventArgs e)
        {
            // Opens the elevation source dialog modally, owned by and centred on this window, and
            // shares the project object with it.
            wndElevationSource wndNew = new wndElevationSource
            {
                Owner = this,
                MainForm = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                LNXProj = LNXProj
            };
            bool? dialogResult = wndNew.ShowDialog();

            // The surface list is reloaded whatever the dialog returned, and the returned list
            // replaces the shared one and rebinds the grid.
            try
            {
                Globals.SurfaceList = GlobalFunctions.LoadSurfaces(AID, Globals.SurfaceList);
                GridViewSurfaces.ItemsSource = Globals.SurfaceList;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message, false);
            }

            // Wrapped on its own so a failed surface reload doesn't stop the elevation data
            // reload.
            try
            {
                ReLoadMyElevationData();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message, false);
            }


            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Deletes the focused surface's database row by SID after confirmation and then removes it
        /// from the shared list.
        /// </summary>
        private void cmdRemoveSurface_Click(object sender, RoutedEventArgs e)
        {
            var selectedSurface = (Surface)GridViewSurfaces.GetFocusedRow();
            if (selectedSurface != null)
            {
                if (ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Are you sure you want to delete this surface?\n\nYou cannot restore this data.", "Lightning NexGen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {

                        // Query the data
                        GlobalFunctions.ExecuteCommand($"DELETE FROM [Surface] WHERE [SID] = {selectedSurface.SID}", "");
                        // Reached only when the DELETE didn't throw, so a failed delete leaves the
                        // surface in the list.
                        Globals.SurfaceList.Remove(selectedSurface);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error deleting from Surface itm and SurfDef itm:  " + ex.Message, false);
                    }
                }
            }
        }

        /// <summary>
        /// Prompts for a new name prefilled with the current one and writes it to the Surface
        /// table; cancelling returns without a change.
        /// </summary>
        private void cmdRenameSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedSurface = (Surface)GridViewSurfaces.GetFocusedRow();

                if (selectedSurface != null)
                {
                    string newName = string.Empty;

                    wndCustomInputBox wnd = new wndCustomInputBox
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Title = "Rename Surface"
                    };

                    wnd.lblCommand.Content = "Rename Surface " + selectedSurface.SurfaceName.ToString();

                    wnd.txtInput.Text = selectedSurface.SurfaceName;

                    wnd.ShowDialog();

                    if (wnd.DialogResultTrue)
                    {
                        newName = wnd.txtInput.Text;
                    }
                    else
                    {
                        return;
                    }

                    // Single quotes are doubled for the SQL string literal, so a name like Pipe's
                    // Top is sent as 'Pipe''s Top'.
                    GlobalFunctions.ExecuteCommand($"UPDATE [Surface] SET [Name] = '{(newName ?? string.Empty).Replace("'", "''")}' WHERE [SID] = {selectedSurface.SID}", "");
                    // The in-memory name changes only after the UPDATE returns without an
                    // exception.
                    selectedSurface.SurfaceName = newName;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("An Error Occurred Renaming the Surface:  " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the elevation editor for the focused surface with the project connection string
        /// and the station format typed in txtStationFormat.
        /// </summary>
        private void cmdEditSurface_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedSurface = (Surface)GridViewSurfaces.GetFocusedRow();

                if (selectedSurface != null)
                {
                    wndElevationEdit Wnd = new wndElevationEdit
                    {
                        surface = selectedSurface,
                        ConnString = Properties.Settings.Default.ProjectConnectionString,
                        MainForm = this,
                        Owner = this,
                        formatStation = txtStationFormat.Text,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };

                    // Only graph-feature surfaces pass their source table and field, and the
                    // editor is told which kind it has through TypeFT.
                    if (selectedSurface.Type == (int)Globals.SurfaceType.GraphFeature)
                    {
                        Wnd.TypeFT = true;
                        Wnd.sFTTable = selectedSurface.FT_Table;
                        Wnd.sFTFieldName = selectedSurface.FT_Field;
                    }
                    else
                    {
                        Wnd.TypeFT = false;
                    }

                    // The chart's reference lines are rebuilt only when the editor returns true.
                    if (Wnd.ShowDialog() == true)
                    {
                        //** refresh chart
                        chart_BoundDataChanged(null, null);
                    }

                    // Forces a garbage collection after the editor closes, whatever its result.
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Events
        /// <summary>
        /// The constant lines drawn behind the series on the chart's Y axis, reached by casting the
        /// diagram to XYDiagram2D.
        /// </summary>
        private ConstantLineCollection ConstantLinesY
        {
            get { return ((XYDiagram2D)chart.Diagram).AxisY.ConstantLinesBehind; }
        }

        /// <summary>
        /// The X-axis equivalent, which holds the sheet break lines.
        /// </summary>
        private ConstantLineCollection ConstantLinesX
        {
            get { return ((XYDiagram2D)chart.Diagram).AxisX.ConstantLinesBehind; }
        }

        /// <summary>
        /// Rebuilds the chart's reference lines: Min and Max elevation lines on Y from the selected
        /// surface and, when ShtGen is set, one break line and one shaded strip per sheet tile on
        /// X. Any exception is swallowed, so lines added before a failure stay on the chart.
        /// </summary>
        private void chart_BoundDataChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                XYDiagram2D diagram = (XYDiagram2D)chart.Diagram;

                // With no points in the first series, the existing lines are left untouched.
                if (diagram.Series[0].Points.Count == 0)
                {
                    //** No Points
                    return;
                }

                //** Init Min Max Constant Lines
                ConstantLinesY.Clear();
                ConstantLinesX.Clear();
                double dMin = 0;
                double dMax = 0;

                //** Set Min Max Constant Lines
                try
                {
                    // NaN elevations are ignored. With no selected surface or no non-NaN values
                    // this throws, the catch swallows it, and both values stay 0.
                    dMin = ((Surface)GridViewSurfaces.SelectedItem).SurfaceDef.Where(x => !double.IsNaN(x.Elevation)).Min(x => x.Elevation);
                    dMax = ((Surface)GridViewSurfaces.SelectedItem).SurfaceDef.Where(x => !double.IsNaN(x.Elevation)).Max(x => x.Elevation);
                }
                catch (Exception)
                {
                }

                //** Constant Lines
                ConstantLine l1 = new ConstantLine(dMin, "Min: " + Math.Round(dMin, 2).ToString()) { Brush = new SolidColorBrush(System.Windows.Media.Colors.Black) };
                l1.Title.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                ConstantLine l2 = new ConstantLine(dMax, "Max: " + Math.Round(dMax, 2).ToString()) { Brush = new SolidColorBrush(System.Windows.Media.Colors.Black) };
                l2.Title.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);

                ConstantLinesY.AddRange(new[] { l1, l2 });

                // Equal values, including the 0/0 left after a failed lookup, get one "(No Range)"
                // line with a red title in place of the Min and Max pair.
                if (dMin == dMax)
                {
                    ConstantLinesY.Clear(); //<< remove the others
                    ConstantLine l3 = new ConstantLine(dMax, "(No Range)") { Brush = new SolidColorBrush(System.Windows.Media.Colors.Black) };
                    l3.Title.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    ConstantLinesY.AddRange(new[] { l3 });
                }

                // Only the Y lines get Near title alignment; the X break lines keep their default.
                foreach (var line in ConstantLinesY)
                {
                    line.Title.Alignment = ConstantLineTitleAlignment.Near;
                }

                if (ShtGen != null)
                {
                    // Break Lines
                    ConstantLine l4 = new ConstantLine
                    {
                        Value = ShtGen.MyGroup.pTiles[0].dBeginStation
                    };
                    ConstantLinesX.Add(l4);

                    // Tiles (0–1000) and (1000–2000) give a yellow strip 0–1000 with a "Sheet 1"
                    // line at 1000, then a gray strip 1000–2000 with a "Sheet 2" line at 2000.
                    for (int i = 0; i <= ShtGen.MyGroup.pTiles.Count - 1; i++)
                    {
                        Strip s = new Strip(ShtGen.MyGroup.pTiles[i].dBeginStation, ShtGen.MyGroup.pTiles[i].dEndStation);

                        // Even indexes get light goldenrod yellow and odd ones light gray, so
                        // neighbouring sheets alternate.
                        if (i % 2 == 0)
                        {
                            s.Brush = new SolidColorBrush(Colors.LightGoldenrodYellow);
                        }
                        else
                        {
                            s.Brush = new SolidColorBrush(Colors.LightGray);
                        }
                        diagram.AxisX.Strips.Add(s);

                        var endLine = new ConstantLine
                        {
                            Value = ShtGen.MyGroup.pTiles[i].dEndStation,
                            Brush = new SolidColorBrush(Colors.Black),
                        };

                        ConstantLineTitle endLineTitle = new ConstantLineTitle { Foreground = new SolidColorBrush(Colors.Black) };
                        Label gl = new Label { Content = "Sheet " + (i + 1).ToString(), FontFamily = new FontFamily("Calibri"), FontSize = 10, VerticalAlignment = VerticalAlignment.Bottom };
                        endLineTitle.Content = gl;
                        endLine.Title = endLineTitle;

                        ConstantLinesX.Add(endLine);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads the surfaces into Globals.SurfaceList and rebinds that list to the grid, the
        /// surface feature list box and all four surface combo boxes; nothing is caught here, so an
        /// error reaches the caller.
        /// </summary>
        private void cmdRefreshSurfaces_Click(object sender, RoutedEventArgs e)
        {
            GlobalFunctions.LoadSurfaces(AID, Globals.SurfaceList);

            GridViewCrossSections.ItemsSource = Globals.CrossSections;

            lstbxSurfaceFeaturesSurfaces.ItemsSource = Globals.SurfaceList;


            GridViewSurfaces.ItemsSource = Globals.SurfaceList;

            cboNaturalGroundSurface.ItemsSource = Globals.SurfaceList;
            cboTopOfPipeSurface.ItemsSource = Globals.SurfaceList;
            cboTopSurface.ItemsSource = Globals.SurfaceList;
            cboBottomSurface.ItemsSource = Globals.SurfaceList;

            GridViewSurfaces.RefreshData();


            // The symbol choices follow the selected surface's graph type: Point uses point
            // symbols, Linear uses linear ones and Bar uses polygon ones. With no selection or
            // another type, the combo keeps its previous source.
            if (GridViewSurfaces.SelectedItem != null && ((Surface)GridViewSurfaces.SelectedItem).GraphType == LNXGraphType.Point)
            {
                cboSurfaceSymbol.ItemsSource = Globals.PointSyms;
            }

            if (GridViewSurfaces.SelectedItem != null && ((Surface)GridViewSurfaces.SelectedItem).GraphType == LNXGraphType.Linear)
            {
                cboSurfaceSymbol.ItemsSource = Globals.LinearSyms;
            }

            if (GridViewSurfaces.SelectedItem != null && ((Surface)GridViewSurfaces.SelectedItem).GraphType == LNXGraphType.Bar)
            {
                cboSurfaceSymbol.ItemsSource = Globals.PolygonSyms;
            }

            ReLoadMyElevationData();
        }

        /// <summary>
        /// Removes the selected graph band tab after confirmation, with no material bookkeeping,
        /// and then selects the last tab.
        /// </summary>
        public void RemoveGraphBandX()
        {
            try
            {
                if (tcGraphEventBands.Items.Count > 0 && System.Windows.MessageBox.Show("Are you sure you would like to remove Graph Band?", "Remove Graph Band", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (tcGraphEventBands.SelectedIndex > -1)
                    {
                        tcGraphEventBands.Items.RemoveAt(tcGraphEventBands.SelectedIndex);
                        tcGraphEventBands.SelectedIndex = tcGraphEventBands.Items.Count - 1;
                    }
                }
            }
            catch (Exception)
            {
                // On an error the selected tab is removed again, and a second failure is ignored
                // without logging.
                try
                {
                    tcGraphEventBands.Items.RemoveAt(tcGraphEventBands.SelectedIndex);
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion
    }
}
