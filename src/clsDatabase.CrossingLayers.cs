using ADODB;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using ArcGIS.Core.Geometry;
using DevExpress.Xpf.Core;
using Effects = System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Security.AccessControl;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using MapView = ArcGIS.Desktop.Mapping.MapView;
using System.Linq;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Reflection.Metadata;
using System.Data.OleDb;
using System.Net.NetworkInformation;
using DevExpress.Pdf;
using MapPoint = ArcGIS.Core.Geometry.MapPoint;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using bsd_database_updates;
using DevExpress.Xpf.Charts;
using System.Security.Authentication;
using System.Net.Http.Json;
using System.Net.Http;

namespace LightningNexGen
{
    public partial class clsDatabase
    {

        /// <summary>
        /// Rebuilds the Layer rows for the current project from the crossing-layer tabs. All
        /// existing rows for the project are deleted first. Then one Layer row is inserted per tab,
        /// skipping the "New Crossing Layer" tab, along with one LayerAttributes row per chosen
        /// description field. Errors are reported through message boxes or the progress box and
        /// never thrown to the caller.
        /// </summary>
        public void InsertCrossingLayers(bool bIsSeed)
        {
            // The outer finally block restores the arrow cursor, and it also runs on the seed
            // early return inside the try.
            MainForm.Cursor = Cursors.Wait;

            Connection cn = new Connection();

            //First delete all information from the database in the Layers Table
            string SQlDelete = $"DELETE FROM [Layer] WHERE [ProjID] = {MainForm.ProjID}";
            // A failed delete is only reported, and insertion still goes ahead afterwards.
            try
            {
                GlobalFunctions.ExecuteCommand(SQlDelete, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Delete Layer Failed!  " + ex.Message);
            }
            try
            {
                // In seed mode only the delete above takes effect, so the project is left with no
                // Layer rows. The connection is never opened on this path.
                if (bIsSeed)
                {
                    return;
                }

                cn.Open(Properties.Settings.Default.ProjectConnectionString);
                Recordset recSet = new Recordset();
                // The TOP 1 keyset/optimistic recordset is only a handle for AddNew and Update.
                // The row it fetches is never read.
                recSet.Open("SELECT top 1 * FROM [Layer]", cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                try
                {
                    // Each tab's content must be a ucCrossingLayer and its header a TextBlock. An
                    // exception anywhere before the row insert below, such as a failed cast or an
                    // empty band selection, is caught by the handler after this loop. That ends
                    // the loop, so the remaining tabs are not saved.
                    foreach (PageViewItem item in MainForm.npCrossingLayers.Items)
                    {
                        ucCrossingLayer ctlCrossing = (ucCrossingLayer)item.Content;
                        string LayerName = ((TextBlock)item.Header).Text;

                        // The comparison ignores case, so any capitalisation of the placeholder
                        // header is skipped.
                        if (LayerName.ToUpper() != "NEW CROSSING LAYER")
                        {
                            CrossingLayer thisCrossingLayer = new CrossingLayer();

                            thisCrossingLayer.LayerName = LayerName;

                            // A band must be selected. With no selection the cast result is null,
                            // and the dereference throws into the handler that stops the whole
                            // loop.
                            thisCrossingLayer.BandName = ((Band)ctlCrossing.cboBand.SelectedItem).BandName.ToString();
                            thisCrossingLayer.Visible = ctlCrossing.chkDraw.IsChecked.Value;
                            thisCrossingLayer.LeaderLines = ctlCrossing.chkLeaderLines.IsChecked.Value;
                            thisCrossingLayer.DrawNoText = ctlCrossing.chkNoText.IsChecked.Value;

                            // Every branch below assigns CLType, which C# requires before it is
                            // used. The fallback value is Polyline when there is no selection or
                            // the item is not a ValueDescription. The EditValue path runs only if
                            // the first attempt throws.
                            CrossingLayerType CLType;
                            try
                            {
                                if (ctlCrossing.cboCLType.SelectedItem != null)
                                {
                                    if (ctlCrossing.cboCLType.SelectedItem is ValueDescription)
                                    {
                                        CLType = (CrossingLayerType)((ValueDescription)ctlCrossing.cboCLType.SelectedItem).Value;
                                    }
                                    else
                                    {
                                        CLType = CrossingLayerType.Polyline;
                                    }
                                }
                                else
                                {
                                    CLType = CrossingLayerType.Polyline;
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    if (ctlCrossing.cboCLType.EditValue != null)
                                    {
                                        if (ctlCrossing.cboCLType.EditValue is CrossingLayerType)
                                        {
                                            CLType = (CrossingLayerType)ctlCrossing.cboCLType.SelectedItem;
                                        }
                                        else if (ctlCrossing.cboCLType.EditValue is CrossingLayerType)
                                        {
                                            CLType = (CrossingLayerType)ctlCrossing.cboCLType.SelectedItem;
                                        }
                                        else
                                        {
                                            CLType = CrossingLayerType.Polyline;
                                        }
                                    }
                                    else
                                    {
                                        CLType = CrossingLayerType.Polyline;
                                    }
                                }
                                catch (Exception eCI)
                                {
                                    CLType = CrossingLayerType.Polyline;
                                }
                            }

                            // Same pattern as the layer type, with Standard as the fallback on
                            // every path that finds no usable value.
                            DogLegType DLType;
                            try
                            {
                                if (ctlCrossing.cboDLType.SelectedItem != null)
                                {
                                    if (ctlCrossing.cboDLType.SelectedItem is ValueDescription)
                                    {
                                        DLType = (DogLegType)((ValueDescription)ctlCrossing.cboDLType.SelectedItem).Value;
                                    }
                                    else
                                    {
                                        DLType = DogLegType.Standard;
                                    }
                                }
                                else
                                {
                                    DLType = DogLegType.Standard;
                                }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    if (ctlCrossing.cboDLType.EditValue != null)
                                    {
                                        if (ctlCrossing.cboDLType.EditValue is ValueDescription)
                                        {
                                            DLType = (DogLegType)((ValueDescription)ctlCrossing.cboDLType.SelectedItem).Value;
                                        }
                                        else if (ctlCrossing.cboDLType.EditValue is DogLegType)
                                        {
                                            DLType = (DogLegType)ctlCrossing.cboDLType.SelectedItem;
                                        }
                                        else { DLType = DogLegType.Standard; }
                                    }
                                    else { DLType = DogLegType.Standard; }
                                }
                                catch (Exception eDL) { DLType = DogLegType.Standard; }
                            }
                            // Initialised here because the innermost catch below assigns nothing.
                            // Without a value here, SType would not be definitely assigned.
                            SymbolType SType = SymbolType.NoSymbol;
                            try
                            {
                                if (ctlCrossing.cboSymbolType.SelectedItem != null)
                                {
                                    if (ctlCrossing.cboSymbolType.SelectedItem is ValueDescription)
                                    {
                                        SType = (SymbolType)((ValueDescription)ctlCrossing.cboSymbolType.SelectedItem).Value;
                                    }
                                    else
                                    {
                                        SType = SymbolType.NoSymbol;
                                    }
                                }
                                else
                                { SType = SymbolType.NoSymbol; }
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    if (ctlCrossing.cboSymbolType.EditValue != null)
                                    {
                                        if (ctlCrossing.cboSymbolType.EditValue is SymbolType)
                                        {
                                            SType = (SymbolType)ctlCrossing.cboSymbolType.SelectedItem;
                                        }
                                        else if (ctlCrossing.cboSymbolType.EditValue is SymbolType)
                                        {
                                            SType = (SymbolType)ctlCrossing.cboSymbolType.SelectedItem;
                                        }
                                        else
                                        { SType = SymbolType.NoSymbol; }
                                    }
                                    else
                                    { SType = SymbolType.NoSymbol; }
                                }
                                catch (Exception eST) { }
                            }

                            thisCrossingLayer.thisLayerType = CLType;
                            thisCrossingLayer.thisDogLegType = DLType;
                            thisCrossingLayer.thisSymbolType = SType;
                            // An empty string, not DBNull, is what gets stored in SymbolKey when
                            // no symbol is chosen.
                            thisCrossingLayer.SymbolKey = ctlCrossing.cboSymbol.SelectedIndex > -1 ? ctlCrossing.cboSymbol.EditValue.ToString() : "";

                            // This is null when no text style is chosen, and then the TSYMID
                            // column is left unset on insert.
                            thisCrossingLayer.TextStyle = (TextStyle)ctlCrossing.cboTextStyle.SelectedItem;
                            // Casting the spin value to int truncates toward zero, so 12.9 is
                            // saved as 12. The same applies to the other numeric settings below.
                            thisCrossingLayer.Offset = (int)ctlCrossing.numScanOffset.Value;
                            thisCrossingLayer.RotateLabelsHorizontally = ctlCrossing.chkDrawTextHorizontally.IsChecked.Value;
                            thisCrossingLayer.LabelLocation = (int)ctlCrossing.numTextLocation.Value;
                            thisCrossingLayer.WordWrap = ctlCrossing.chkWordWrap.IsChecked.Value;
                            thisCrossingLayer.StationLabels = ctlCrossing.chkLabelStations.IsChecked.Value;
                            thisCrossingLayer.BreakLines = ctlCrossing.chkDrawBreaklines.IsChecked.Value;
                            thisCrossingLayer.DogLegs = ctlCrossing.chkDogLegs.IsChecked.Value;
                            thisCrossingLayer.ColorizeDescriptions = ctlCrossing.chkColorizeText.IsChecked.Value;
                            thisCrossingLayer.ColorizeBreaklines = ctlCrossing.chkColorizeBreaklines.IsChecked.Value;
                            thisCrossingLayer.ColorizeStations = ctlCrossing.chkColorizeStations.IsChecked.Value;

                            // These four lists are parallel: index x in each list describes the
                            // same description row. Alignment holds only while every row
                            // contributes exactly one check box, one field combo, one prefix and
                            // one suffix.
                            thisCrossingLayer.lstPrefixes = new List<string>();
                            thisCrossingLayer.lstDescriptionFields = new List<string>();
                            thisCrossingLayer.lstSuffixes = new List<string>();
                            thisCrossingLayer.lstNewLines = new List<bool>();

                            // Controls are told apart by type and by a case-insensitive Tag of
                            // "field", "prefix" or "suffix". A null Tag on a combo or text edit
                            // throws here.
                            foreach (ListBoxItem itm in ctlCrossing.lstbxDescriptionFields.Items)
                            {
                                foreach (StackPanel stkpnl in ((StackPanel)itm.Content).Children)
                                {
                                    foreach (UIElement child in stkpnl.Children)
                                    {
                                        if (child is CheckEdit)
                                        {
                                            CheckEdit chkpnl = (CheckEdit)child;
                                            thisCrossingLayer.lstNewLines.Add(chkpnl.IsChecked.Value);
                                        }
                                        else if (child is ComboBoxEdit)
                                        {
                                            ComboBoxEdit cboedt = (ComboBoxEdit)child;
                                            if (cboedt.Tag.ToString().ToLower() == "field")
                                            {
                                                // An empty string keeps the indices aligned when no
                                                // field is chosen. Such entries are skipped when
                                                // attributes are written.
                                                thisCrossingLayer.lstDescriptionFields.Add(cboedt.SelectedIndex > -1 ? cboedt.SelectedItem.ToString() : "");
                                            }
                                        }
                                        else if (child is TextEdit)
                                        {
                                            TextEdit txtpnl = (TextEdit)child;
                                            if (txtpnl.Tag.ToString().ToLower() == "prefix")
                                            {
                                                thisCrossingLayer.lstPrefixes.Add(txtpnl.Text);
                                            }
                                            else if (txtpnl.Tag.ToString().ToLower() == "suffix")
                                            {
                                                thisCrossingLayer.lstSuffixes.Add(txtpnl.Text);
                                            }
                                        }
                                    }
                                }
                            }
                            thisCrossingLayer.SymbolLineLocation = (int)ctlCrossing.numSymbolLocation.Value;
                            // Unset combos become empty strings here, and the insert turns those
                            // into DBNull.
                            thisCrossingLayer.RouteEventID = ctlCrossing.cboRouteEventID.EditValue != null ? ctlCrossing.cboRouteEventID.EditValue.ToString() : "";
                            thisCrossingLayer.BeginMeasure = ctlCrossing.cboBeginStation.EditValue != null ? ctlCrossing.cboBeginStation.EditValue.ToString() : "";
                            thisCrossingLayer.EndMeasure = ctlCrossing.cboEndStation.EditValue != null ? ctlCrossing.cboEndStation.EditValue.ToString() : "";
                            thisCrossingLayer.SlopeStation1 = ctlCrossing.cboBeginSlopeStation.EditValue != null ? ctlCrossing.cboBeginSlopeStation.EditValue.ToString() : "";
                            thisCrossingLayer.SlopeStation2 = ctlCrossing.cboEndSlopeStation.EditValue != null ? ctlCrossing.cboEndSlopeStation.EditValue.ToString() : "";
                            thisCrossingLayer.EQStation1 = ctlCrossing.cboBeginEQStation.EditValue != null ? ctlCrossing.cboBeginEQStation.EditValue.ToString() : "";
                            thisCrossingLayer.EQStation2 = ctlCrossing.cboEndEQStation.EditValue != null ? ctlCrossing.cboEndEQStation.EditValue.ToString() : "";
                            try
                            {
                                // The layer row is committed by its own Update before the
                                // attribute rows are written. The attribute rows read LID back
                                // from this updated row to link to it.
                                recSet.AddNew();
                                recSet.Fields["ProjID"].Value = MainForm.ProjID;
                                recSet.Fields["LayerName"].Value = thisCrossingLayer.LayerName;
                                recSet.Fields["LayerType"].Value = -1;
                                recSet.Fields["CrossingType"].Value = (int)thisCrossingLayer.thisLayerType;
                                recSet.Fields["Offset"].Value = thisCrossingLayer.Offset;
                                recSet.Fields["StationLabels"].Value = thisCrossingLayer.StationLabels;
                                recSet.Fields["RotateVertically"].Value = thisCrossingLayer.RotateLabelsHorizontally;
                                recSet.Fields["DogLegs"].Value = thisCrossingLayer.DogLegs;
                                recSet.Fields["DogLegType"].Value = (int)thisCrossingLayer.thisDogLegType;
                                recSet.Fields["BreakLines"].Value = thisCrossingLayer.BreakLines;
                                recSet.Fields["BandName"].Value = thisCrossingLayer.BandName;
                                if (thisCrossingLayer.TextStyle != null)
                                    recSet.Fields["TSYMID"].Value = thisCrossingLayer.TextStyle.TSYMID;
                                recSet.Fields["SymPlacement"].Value = thisCrossingLayer.SymbolLineLocation;
                                recSet.Fields["TextPlacement"].Value = thisCrossingLayer.LabelLocation;
                                // The symbol is carried by SymbolKey and SymbolType, and SYMID is
                                // always written as null.
                                recSet.Fields["SYMID"].Value = DBNull.Value;
                                recSet.Fields["WordWrap"].Value = thisCrossingLayer.WordWrap;
                                recSet.Fields["Visible"].Value = thisCrossingLayer.Visible;
                                recSet.Fields["LeaderLines"].Value = thisCrossingLayer.LeaderLines;
                                // An empty or null value is stored as DBNull rather than an empty
                                // string. The same applies to the measure and station columns
                                // below.
                                recSet.Fields["RouteEventID"].Value = (thisCrossingLayer.RouteEventID != null && thisCrossingLayer.RouteEventID.Length > 0) ? thisCrossingLayer.RouteEventID : DBNull.Value;
                                recSet.Fields["DrawNoText"].Value = thisCrossingLayer.DrawNoText;
                                recSet.Fields["ColorizeDescriptions"].Value = thisCrossingLayer.ColorizeDescriptions;
                                recSet.Fields["ColorizeBreaklines"].Value = thisCrossingLayer.ColorizeBreaklines;
                                recSet.Fields["ColorizeStations"].Value = thisCrossingLayer.ColorizeStations;
                                recSet.Fields["SymbolKey"].Value = thisCrossingLayer.SymbolKey;
                                recSet.Fields["SymbolType"].Value = (int)thisCrossingLayer.thisSymbolType;
                                recSet.Fields["BeginMeasure"].Value = (thisCrossingLayer.BeginMeasure != null && thisCrossingLayer.BeginMeasure.Length > 0) ? thisCrossingLayer.BeginMeasure : DBNull.Value;
                                recSet.Fields["EndMeasure"].Value = (thisCrossingLayer.EndMeasure != null && thisCrossingLayer.EndMeasure.Length > 0) ? thisCrossingLayer.EndMeasure : DBNull.Value;
                                recSet.Fields["SlopeStation1"].Value = (thisCrossingLayer.SlopeStation1 != null && thisCrossingLayer.SlopeStation1.Length > 0) ? thisCrossingLayer.SlopeStation1 : DBNull.Value;
                                recSet.Fields["SlopeStation2"].Value = (thisCrossingLayer.SlopeStation2 != null && thisCrossingLayer.SlopeStation2.Length > 0) ? thisCrossingLayer.SlopeStation2 : DBNull.Value;
                                recSet.Fields["EQStation1"].Value = (thisCrossingLayer.EQStation1 != null && thisCrossingLayer.EQStation1.Length > 0) ? thisCrossingLayer.EQStation1 : DBNull.Value;
                                recSet.Fields["EQStation2"].Value = (thisCrossingLayer.EQStation2 != null && thisCrossingLayer.EQStation2.Length > 0) ? thisCrossingLayer.EQStation2 : DBNull.Value;
                                recSet.Fields["UseStationTextStyle"].Value = false;
                                recSet.Update();
                                // A separate recordset is opened for each layer. It is closed in
                                // the finally block, so a failure on one layer's attributes does
                                // not leave it open when the next layer starts.
                                Recordset recLayerAttr = new Recordset();
                                try
                                {
                                    recLayerAttr.Open("SELECT * FROM [LayerAttributes]", cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                                    // The prefix, suffix and new-line lists must be at least as
                                    // long as the field list. A shorter list throws
                                    // ArgumentOutOfRangeException into the handler below, which
                                    // drops the rest of this layer's attributes.
                                    for (int x = 0; x <= thisCrossingLayer.lstDescriptionFields.Count - 1; x++)
                                    {
                                        // Rows with no field chosen produce no attribute row.
                                        // Their prefix, suffix and new-line values are discarded
                                        // with them.
                                        if (thisCrossingLayer.lstDescriptionFields[x].Length == 0)
                                            continue;
                                        recLayerAttr.AddNew();
                                        recLayerAttr.Fields["LID"].Value = recSet.Fields["LID"].Value;
                                        recLayerAttr.Fields["DescriptionField"].Value = thisCrossingLayer.lstDescriptionFields[x].ToString();
                                        recLayerAttr.Fields["Prefix"].Value = thisCrossingLayer.lstPrefixes[x].ToString();
                                        recLayerAttr.Fields["Suffix"].Value = thisCrossingLayer.lstSuffixes[x].ToString();
                                        recLayerAttr.Fields["NewLine"].Value = thisCrossingLayer.lstNewLines[x];
                                        recLayerAttr.Update();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The layer row is already committed at this point, so it
                                    // stays saved with only the attributes written before the
                                    // failure.
                                    MessageBox.Show("Insert Crossing Layer Info Failed");
                                    Globals.ProgressBox.WriteLine("Insert Crossing Layer Failed.");
                                }
                                finally
                                {
                                    if (recLayerAttr.State == (int)ObjectStateEnum.adStateOpen)
                                        recLayerAttr.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Insert Crossing Layer Failed:  " + ex.Message);
                            }
                        }
                    }

                    recSet.Update();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error preparing to save crossing information in crossing layer \"LayerName\":  " + ex.Message);
                }
                finally
                {
                    if (recSet.State == (int)ObjectStateEnum.adStateOpen)
                        recSet.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error inserting Crossing Layer data:  " + ex.Message);
            }
            finally
            {
                // The connection is closed only if it was opened. In seed mode it never was.
                if (cn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    cn.Close();
                }
                MainForm.Cursor = Cursors.Arrow;
            }
        }
    }
}
