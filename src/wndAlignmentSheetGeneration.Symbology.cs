/*
 * Manages the symbology and material-description parts of the alignment-sheet window. It copies
 * the text-style editors onto a TextStyle record and deletes text styles from TSYMTable and
 * Globals.AllTextStyles. It loads north-arrow, point, line and polygon symbols from a named
 * project style into the shared Globals collections and binds them to this window's lists and
 * combos. Symbol pickers (wndSymbolPicker) read those same collections, so PopulateSymbols fills
 * what they offer; a pick is written to a button Tag or onto a material description. Deleting a
 * material description first checks the Alignment table for references, then removes it from the
 * shared list and the MatDesc table and reloads the material controls.
 */
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        #region Class Variables
        #region TextStyles
        /// <summary>
        /// Copies the current state of every text-style editor onto the given TextStyle in place
        /// and always returns true; nothing is saved to the database here. Each checkbox must hold
        /// true or false, because IsChecked.Value throws on a null (indeterminate) state.
        /// </summary>
        public bool UpdateTextStyleRecord(TextStyle pTextStyle)
        {
            pTextStyle.Bold = chkIsBold.IsChecked.Value;
            pTextStyle.Italic = chkIsItalic.IsChecked.Value;
            pTextStyle.Underline = chkIsUnderlined.IsChecked.Value;
            pTextStyle.FontName = cboFontSelector.Text;
            // Only R, G and B are taken from the picker, so FromArgb(r, g, b) forces alpha to 255
            // and ToArgb packs the value as 0xAARRGGBB; for example, red (255, 0, 0) is stored as
            // 0xFFFF0000, which is -65536 as an int.
            pTextStyle.FontColor = System.Drawing.Color.FromArgb(clrTextStyle.Color.R, clrTextStyle.Color.G, clrTextStyle.Color.B).ToArgb();
            pTextStyle.FontSize = Convert.ToDouble(numSizeTextStyle.Value);
            pTextStyle.HaloSize = Convert.ToDouble(numHaloSizeTextStyle.Value);
            pTextStyle.HaloColor = System.Drawing.Color.FromArgb(clrHaloTextStyle.Color.R, clrHaloTextStyle.Color.G, clrHaloTextStyle.Color.B).ToArgb();
            pTextStyle.HotDogSize = Convert.ToDouble(numHotDogSizeTextStyle.Value);
            pTextStyle.HotDogColor = System.Drawing.Color.FromArgb(clrHotDogTextStyle.Color.R, clrHotDogTextStyle.Color.G, clrHotDogTextStyle.Color.B).ToArgb();
            pTextStyle.HotDogRounded = chkRoundingTextStyle.IsChecked.Value;
            pTextStyle.FillHotDog = chkFillHotDog.IsChecked.Value;
            pTextStyle.HotDogFillColor = System.Drawing.Color.FromArgb(clrHotDogFillTextStyle.Color.R, clrHotDogFillTextStyle.Color.G, clrHotDogFillTextStyle.Color.B).ToArgb();

            // The HotDog and Halo switches are stored separately from their sizes and colours, so
            // those values are kept even when the switch is off.
            pTextStyle.HotDog = chkHasHotDog.IsChecked.Value;
            pTextStyle.Halo = chkHasHalo.IsChecked.Value;

            return true;
        }
        /// <summary>
        /// Deletes the style's row from TSYMTable, drops it from Globals.AllTextStyles, rebuilds
        /// the list box and reselects the same position before reloading the editors; it always
        /// returns true.
        /// </summary>
        public bool DeleteTextStyleRecord(TextStyle pTextStyle)
        {
            // The index is captured before the list is rebuilt, so the position that was selected
            // before the delete is selected again afterwards.
            int old = lstbxTextStylesList.SelectedIndex;
            // A null name is matched as an empty string, and single quotes are doubled so the name
            // stays one SQL literal; for example, Main's becomes 'Main''s'. Only rows with Class =
            // 1 are removed.
            GlobalFunctions.ExecuteCommand("DELETE FROM [TSYMTable] WHERE [Name] = '" + (pTextStyle.TextStyleName ?? "").Replace("'", "''") + "' AND [Class] = 1", "");

            // Any exception from the in-memory removal or the rebinding is swallowed, so the
            // repopulate, reselect and reload below still run.
            try
            {
                Globals.AllTextStyles.Remove(pTextStyle);
                lstbxTextStylesList.Items.Clear();
                lstbxTextStylesList.ItemsSource = Globals.AllTextStyles;
            }
            catch(Exception) { }
            PopulateTextStyleList();
            lstbxTextStylesList.SelectedIndex = old;
            LoadAllTextStyleControls();
            return true;
        }
        #endregion


        #endregion

        #region Symbology
        /// <summary>
        /// Opens the symbol picker over the polygon symbols and, if one is chosen, stores its key
        /// on this button's Tag, which is the only place this handler keeps the choice.
        /// </summary>
        private void cmdDOCSymbolKey_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var wnd = new wndSymbolPicker() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                wnd.lstbxSymbols.ItemsSource = Globals.PolygonSyms;
                wnd.ShowDialog();
                // selectedSymbol stays null when the picker closes without a choice, and then
                // nothing changes.
                if (wnd.selectedSymbol != null)
                {
                    // The key is read from the picker list's SelectedItem and looked up again in
                    // Globals.PolygonSyms; if the lookup misses, only a progress message is
                    // written.
                    string SymbolKey = ((ArcGIS.Desktop.Mapping.SymbolStyleItem)wnd.lstbxSymbols.SelectedItem).Key;
                    var sym = Globals.PolygonSyms.FirstOrDefault(x => x.Key == SymbolKey);
                    if (sym == null)
                    {
                        Globals.ProgressBox.WriteLine("Could not get symbol. No polygon symbol was found with the name " + SymbolKey + ".", false);
                    }
                    else
                    {
                        cmdDOCSymbolKey.Tag = sym.Key;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("An error occurred attempting to assign the symbol to the DOM Symbol Key: " + ex.Message + ".", false);
            }
        }

        /// <summary>
        /// Lets the user pick a line symbol for a material description. The clicked button's Tag
        /// carries the MatKey, and the matching description takes over the symbol's name, key and
        /// preview image plus this window's AID before the linear list is refreshed.
        /// </summary>
        public void ChangeLineSymbol(object sender, RoutedEventArgs e)
        {
            try
            {
                var wnd = new wndSymbolPicker() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                wnd.lstbxSymbols.ItemsSource = Globals.LinearSyms;
                wnd.ShowDialog();
                if (wnd.selectedSymbol != null)
                {
                    string SymbolKey = ((ArcGIS.Desktop.Mapping.SymbolStyleItem)wnd.lstbxSymbols.SelectedItem).Key;
                    var sym = Globals.LinearSyms.FirstOrDefault(x => x.Key == SymbolKey);
                    if (sym != null)
                    {
                        // Tag must hold a boxed int; any other value makes the cast throw, and the
                        // outer catch logs the error.
                        int MatKey = (int)((Button)e.Source).Tag;
                        var md = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(x => x.MatKey == MatKey);
                        // When no description has this MatKey, the method stops after logging and
                        // no refresh happens.
                        if(md == null)
                        {
                            Globals.ProgressBox.WriteLine("Could not get Material Description. No Material Description was found with MatKey " + MatKey.ToString() + ".", false);
                            return;
                        }
                        // The description's Name is overwritten with the symbol's name, not kept.
                        md.Name = sym.Name;
                        md.SymbolKey = sym.Key;
                        md.Image = sym.PreviewImage;
                        md.AID = AID;
                        // The refresh handler is called directly, so null sender and args are
                        // passed.
                        cmdRefreshLinearMaterialDescriptions_Click(null, null);
                    }
                    else
                    {
                        Globals.ProgressBox.WriteLine("Could not get symbol. No linear symbol was found with the name " + SymbolKey + ".", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("An error occurred attempting to assign the symbol to the material description: " + ex.Message + ".", false);
            }
        }
        /// <summary>
        /// Works like ChangeLineSymbol but offers Globals.PointSyms and refreshes the point
        /// description list afterwards.
        /// </summary>
        public void ChangePointSymbol(object sender, RoutedEventArgs e)
        {
            try
            {
                var wnd = new wndSymbolPicker() { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                wnd.lstbxSymbols.ItemsSource = Globals.PointSyms;
                wnd.ShowDialog();
                if (wnd.selectedSymbol != null)
                {
                    string SymbolKey = ((ArcGIS.Desktop.Mapping.SymbolStyleItem)wnd.lstbxSymbols.SelectedItem).Key;
                    var sym = Globals.PointSyms.FirstOrDefault(x => x.Key == SymbolKey);
                    if (sym != null)
                    {
                        // Tag must be a boxed int MatKey; a failed cast is caught and logged
                        // below.
                        int MatKey = (int)((Button)e.Source).Tag;
                        var md = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(x => x.MatKey == MatKey);
                        if (md == null)
                        {
                            Globals.ProgressBox.WriteLine("Could not get Material Description. No Material Description was found with MatKey " + MatKey.ToString() + ".", false);
                            return;
                        }
                        md.Name = sym.Name;
                        md.SymbolKey = sym.Key;
                        md.Image = sym.PreviewImage;
                        md.AID = AID;
                        cmdRefreshPointMaterialDescriptions_Click(null, null);
                    }
                    else
                    {
                        Globals.ProgressBox.WriteLine("Could not get symbol. No point symbol was found with the name " + SymbolKey + ".", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("An error occurred attempting to assign the symbol to the material description: " + ex.Message + ".", false);
            }
        }
        /// <summary>
        /// Finds the project style item named stylesname and loads each symbol category from it on
        /// the ArcGIS Pro worker thread via QueuedTask.Run. After each await it binds the results
        /// to controls and the Globals collections. Each category has its own try block, so a
        /// failure in one still lets the others load. If no style matches, the Globals collections
        /// keep their earlier contents and only the surface symbol combo is rebound.
        /// </summary>
        public async Task PopulateSymbols(string stylesname)
        {
            try
            {
                // FirstOrDefault gives null when no style has that name; if the lookup throws,
                // Styles keeps whatever it held before.
                Styles = Project.Current.GetItems<StyleProjectItem>().FirstOrDefault(x=>x.Name == stylesname);
            }
            catch (Exception) { }
            if (Styles != null)
            {
                #region North Arrows
                try
                {
                    ObservableCollection<SymbolBox> lstNAI = new ObservableCollection<SymbolBox>();
                    IList<NorthArrowStyleItem> lstNorthArrows = null;
                    // The style query runs inside QueuedTask.Run and hands its result out through
                    // the captured local. The loop below runs only after the await completes.
                    await QueuedTask.Run(() => { lstNorthArrows = Styles.GetNorthArrows(); });
                    foreach (var item in lstNorthArrows)
                    {
                        lstNAI.Add(new SymbolBox { Image = item.PreviewImage, Name = item.Name, SymbolKey = item.Key });
                    }
                    // The point list's template is set here as well as in the point section; the
                    // north arrows themselves go only to cboNorthArrowItem.
                    lstbxPSYM.ItemTemplate = (DataTemplate)TryFindResource("SymbolBox");
                    cboNorthArrowItem.ItemsSource = lstNAI;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("There was an error loading north arrow symbols:  " + ex.Message, false);
                }
                #endregion
                #region POINTS
                try
                {
                    // PointSyms is reset to an empty collection first, so if the query below
                    // throws, the point controls that read the Globals collection later see no
                    // symbols rather than the previous set.
                    Globals.PointSyms = new ObservableCollection<SymbolStyleItem>();
                    IList<SymbolStyleItem> lstPointSymbols = null;
                    await QueuedTask.Run(() => { lstPointSymbols = Styles.GetPointSymbols(); });
                    // Symbols are sorted by Name ascending. Several controls then receive this one
                    // collection instance, and replacing Globals.PointSyms later does not update
                    // those controls, because ItemsSource keeps the old instance.
                    Globals.PointSyms = lstPointSymbols.OrderBy(x => x.Name).ToObservableCollection();
                    lstbxPSYM.ItemTemplate = (DataTemplate)TryFindResource("SymbolBox");
                    lstbxPSYM.ItemsSource = Globals.PointSyms;
                    cboSuraceFeaturePointSymbol.ItemsSource = Globals.PointSyms;
                    cboSuraceFeatureTelecomPointSymbol.ItemsSource = Globals.PointSyms;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("There was an error loading point symbols:  " + ex.Message, false);
                }
                #endregion
                #region LINES
                try
                {
                    IList<SymbolStyleItem> lstLineSymbols = null;
                    await QueuedTask.Run(() => { lstLineSymbols = Styles.GetLineSymbols(); });
                    // The sorted line collection is shared by the line list, the profile, match,
                    // break, dimension and leader combos, and the line symbol picker.
                    Globals.LinearSyms = lstLineSymbols.OrderBy(x => x.Name).ToObservableCollection();
                    lstbxLSYM.ItemTemplate = (DataTemplate)TryFindResource("SymbolBox");
                    lstbxLSYM.ItemsSource = Globals.LinearSyms;
                    cboProfileMajorLinesSymbol.ItemsSource = Globals.LinearSyms;
                    cboProfileMinorLinesSymbol.ItemsSource = Globals.LinearSyms;
                    cboMatchLinesSymbol.ItemsSource = Globals.LinearSyms;
                    cboBreakLinesSymbol.ItemsSource = Globals.LinearSyms;
                    cboDimensionsLinesSymbol.ItemsSource = Globals.LinearSyms;
                    cboLeadersLinesSymbol.ItemsSource = Globals.LinearSyms;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("There was an error loading line symbols:  " + ex.Message, false);
                }
                #endregion
                #region POLYGONS
                try
                {
                    // As with points, the polygon collection is emptied before the query, so a
                    // failed load leaves it empty.
                    Globals.PolygonSyms = new ObservableCollection<SymbolStyleItem>();
                    IList<SymbolStyleItem> lstPolygonSymbols = null;
                    await QueuedTask.Run(() => { lstPolygonSymbols = Styles.GetPolygonSymbols(); });
                    // The sorted polygon collection feeds the polygon list and the DOC symbol-key
                    // picker.
                    Globals.PolygonSyms = lstPolygonSymbols.OrderBy(x => x.Name).ToObservableCollection();
                    lstbxPGONSYM.ItemTemplate = (DataTemplate)TryFindResource("SymbolBox");
                    lstbxPGONSYM.ItemsSource = Globals.PolygonSyms;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("There was an error loading line symbols:  " + ex.Message, false);
                }
                #endregion
            }

            // The surface combo is pointed at the collection that matches the checked graph radio,
            // tested in the order point, line, bar. When none is checked, its source is left
            // unchanged, and any exception here is swallowed.
            try
            {
                if (radProfPointGraph.IsChecked.Value)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.PointSyms;
                }
                else
                if (radProfLineGraph.IsChecked.Value)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.LinearSyms;
                }
                else
                if (radProfBarGraph.IsChecked.Value)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.PolygonSyms;
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Runs only when a surface row has focus; it then switches the surface combo to line
        /// symbols and marks that Surface as Linear. With no focused row, neither the combo nor any
        /// surface changes.
        /// </summary>
        private void radProfLineGraph_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GridViewSurfaces.GetFocusedRow() != null)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.LinearSyms;
                    ((Surface)GridViewSurfaces.GetFocusedRow()).GraphType = LNXGraphType.Linear;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Same as the line case, but it shows point symbols and sets GraphType to Point on the
        /// focused Surface.
        /// </summary>
        private void radProfPointGraph_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GridViewSurfaces.GetFocusedRow() != null)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.PointSyms;
                    ((Surface)GridViewSurfaces.GetFocusedRow()).GraphType = LNXGraphType.Point;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Same as the line case, but it shows polygon symbols and sets GraphType to Bar on the
        /// focused Surface.
        /// </summary>
        private void radProfBarGraph_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GridViewSurfaces.GetFocusedRow() != null)
                {
                    cboSurfaceSymbol.ItemsSource = Globals.PolygonSyms;
                    ((Surface)GridViewSurfaces.GetFocusedRow()).GraphType = LNXGraphType.Bar;
                }
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Writes the selected symbol's key onto the focused Surface, but only when both a focused
        /// row and a selected item exist; cast errors are swallowed.
        /// </summary>
        private void cboSurfaceSymbol_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GridViewSurfaces.GetFocusedRow() != null && cboSurfaceSymbol.SelectedItem != null)
                {
                    ((Surface)GridViewSurfaces.GetFocusedRow()).SymbolKey = ((SymbolStyleItem)cboSurfaceSymbol.SelectedItem).Key;
                }
            }
            catch (Exception)
            {
                
            }
        }
        public void LoadSymbols()
        {
        }

        public void ChangedCategory(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion

        #region Material Description
        /// <summary>
        /// Selects the linear description item that was clicked; if the event source is not a
        /// ListBoxEditItem, the cast throws and the selection stays as it was.
        /// </summary>
        private void ClickMeLineMatDesc(object sender, MouseButtonEventArgs e)
        {
            try
            {
                lstbxLinearMatDesc.SelectedItem = (ListBoxEditItem)e.Source;
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Selects the point description item that was clicked, with the same cast rule as the
        /// linear handler.
        /// </summary>
        private void ClickMePointMatDesc(object sender, MouseButtonEventArgs e)
        {
            try
            {
                lstbxPointMatDesc.SelectedItem = (ListBoxEditItem)e.Source;
            }
            catch (Exception ex)
            {
                
            }
        }
        #region Materials
        /// <summary>
        /// Removes the material from the in-memory MaterialList only; no database row is touched
        /// here.
        /// </summary>
        private void DeleteSelected(Material material)
        {
            MaterialFunctions.MaterialList.Remove(material);
        }
        /// <summary>
        /// After a Yes/No prompt that defaults to No, deletes every Material row for this AID and
        /// then empties MaterialList.
        /// </summary>
        private void DeleteAllMaterials(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show("Are you sure you want to remove all materials?  This action cannot be undone!", "Remove All Materials", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    // The database delete runs first, so if it throws, the in-memory list is left
                    // intact and the error is shown and logged.
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Material] WHERE [AID] = " + AID, "");
                    MaterialFunctions.MaterialList.Clear();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error Deleting all Materials:  " + ex.Message);
                    Globals.ProgressBox.WriteLine("Error Deleting Material:  " + ex.Message, false);
                }
            }
        }
        #endregion
        #region Materials Descriptions
        /// <summary>
        /// Deletes a linear material description unless any Alignment row uses its MatKey as the
        /// default, with references from other alignments checked before this alignment's own. With
        /// no associated materials it removes the description without asking; otherwise it asks for
        /// confirmation and shows the count.
        /// </summary>
        public void ClickMeDeleteLineMatDesc(object sender, RoutedEventArgs e)
        {
            try
            {
                int matkey = (int)((Button)e.Source).Tag;

                // Both reference queries run before either result is checked.
                var query1 = GlobalFunctions.QueryDataTable($"SELECT * FROM [Alignment] WHERE AID <> {AID} AND [MatKey]={matkey}", "");
                var query2 = GlobalFunctions.QueryDataTable($"SELECT * FROM [Alignment] WHERE AID = {AID} AND [MatKey]={matkey}", "");

                if (query1.Rows.Count > 0)
                {
                    MessageBox.Show("You cannot delete this material description, because it is a default material for another alignment.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                else
                if (query2.Rows.Count > 0)
                {
                    MessageBox.Show("You cannot delete this material description, because it is your default material.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                // If no description has this MatKey, matdesc is null, the next line throws, and
                // the empty catch ends the method silently.
                var matdesc = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(x => x.MatKey == matkey);
                var list = MaterialFunctions.MaterialList.Where(c=>c.MaterialDescription.MatKey == matdesc.MatKey).ToList();
                if (list.Count == 0)
                {
                    // The MatDesc row is deleted only when the description was actually removed
                    // from the in-memory list; LoadMaterialControls runs in either case.
                    if (MaterialFunctions.MaterialDescriptionList.Remove(matdesc))
                    {
                        GlobalFunctions.ExecuteCommand($"DELETE FROM [MatDesc] WHERE [MatKey] = {matdesc.MatKey}", "");
                    }
                    LoadMaterialControls();
                }
                else
                {
                    if (MessageBox.Show($"There are {list.Count} materials associated to this material description.  All of these materials will be deleted as well.  Are you sure you want to delete them?", "Lightning NexGen", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (MaterialFunctions.MaterialDescriptionList.Remove(matdesc))
                        {
                            GlobalFunctions.ExecuteCommand($"DELETE FROM [MatDesc] WHERE [MatKey] = {matdesc.MatKey}", "");
                        }
                        LoadMaterialControls();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same reference checks as the linear version, but the confirmation is always shown,
        /// including when zero materials are associated. On Yes the description is removed from the
        /// list and then from MatDesc.
        /// </summary>
        public void ClickMeDeletePointMatDesc(object sender, RoutedEventArgs e)
        {
            try
            {
                int matkey = (int)((Button)e.Source).Tag;

                var query1 = GlobalFunctions.QueryDataTable($"SELECT * FROM [Alignment] WHERE AID <> {AID} AND [MatKey]={matkey}", "");
                var query2 = GlobalFunctions.QueryDataTable($"SELECT * FROM [Alignment] WHERE AID = {AID} AND [MatKey]={matkey}", "");

                if (query1.Rows.Count > 0)
                {
                    System.Windows.MessageBox.Show("You cannot delete this material description, because it is a default material for another alignment.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                else
                if (query2.Rows.Count > 0)
                {
                    System.Windows.MessageBox.Show("You cannot delete this material description, because it is your default material.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                var matdesc = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(x => x.MatKey == matkey);
                // The count shown in the prompt comes from materials whose description has this
                // MatKey; a missing description throws here and is swallowed.
                var list = MaterialFunctions.MaterialList.Where(c => c.MaterialDescription.MatKey == matdesc.MatKey).ToList();
                if (MessageBox.Show($"There are {list.Count} materials associated to this material description.  All of these materials will be deleted as well.  Are you sure you want to delete them?", "Lightning NexGen", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    if (MaterialFunctions.MaterialDescriptionList.Remove(matdesc))
                    {
                        GlobalFunctions.ExecuteCommand($"DELETE FROM MATDESC WHERE MatKey = {matdesc.MatKey}", "");
                    }
                    LoadMaterialControls();
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        #endregion
        #endregion


    }
}
