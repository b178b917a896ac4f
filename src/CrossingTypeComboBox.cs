/*
 * Fills the layer choices of the shared uc control to match the selected crossing type. On each
 * selection change the handler empties uc.cboLayer, calls getLayers, then picks the symbol list
 * from this box's SelectedIndex. That choice overrides the point-symbol default that getLayers
 * sets. getLayers resolves the type from uc.cboCLType and asks GlobalFunctions.populateLayer for
 * names of layers with the matching geometry. It also clears the seven field boxes and, for event
 * types, relabels the station labels. Both map and uc must be set first; errors are logged and
 * also shown in a message box.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    /// <summary>
    /// Summary description for cboBoxCrossingType.
    /// </summary>
    public class CrossingTypeComboBox : ComboBoxEdit
    {
        /// <summary>
        /// Searched by populateLayer for candidate layers, so it must be set before getLayers runs.
        /// </summary>
        public ArcGIS.Desktop.Mapping.Map map { get; set; }
        public ucCrossingLayer uc { get; set; }

        public CrossingTypeComboBox() : base()
        {
            this.SelectedIndexChanged += CrossingTypeComboBox_Changed;
         }

        /// <summary>
        /// Public, so it can also be called outside a selection change; it resets uc.cboLayer
        /// itself before filling it.
        /// </summary>
        public void getLayers()
        {
            try
            {
                CrossingLayerType ThisfeatureLayerType = CrossingLayerType.Polyline;
                //enable/disable layerbox based on selected type
                uc.cboLayer.Items.Clear();
                uc.cboLayer.SelectedIndex = -1;
                uc.cboLayer.EditValue = "";
                // Point symbols are the default here; the change handler replaces them afterwards
                // for indices 0 and 3.
                uc.cboSymbol.ItemsSource = Globals.PointSyms;
                try
                {
                    // Same resolution as in the layer box. A ValueDescription's integer Value is
                    // cast and a CrossingLayerType is used as is. Anything else, or nothing
                    // selected, means Polyline.
                    if (uc.cboCLType.SelectedItem != null)
                    {
                        if (uc.cboCLType.SelectedItem is ValueDescription)
                        {

                            ThisfeatureLayerType = (CrossingLayerType)((ValueDescription)uc.cboCLType.SelectedItem).Value;
                        }
                        else if (uc.cboCLType.SelectedItem is CrossingLayerType)
                        {
                            ThisfeatureLayerType = (CrossingLayerType)(uc.cboCLType.SelectedItem);
                        }
                        else
                        {
                            ThisfeatureLayerType = CrossingLayerType.Polyline;
                        }
                    }
                    else
                    {
                        ThisfeatureLayerType = CrossingLayerType.Polyline;
                    }
                }
                catch (Exception)
                {
                    // Runs only if reading SelectedItem threw; a second failure still gives
                    // Polyline.
                    try
                    {
                        if (uc.cboCLType.EditValue != null)
                        {
                            if (uc.cboCLType.EditValue is ValueDescription)
                            {
                                ThisfeatureLayerType = (CrossingLayerType)((ValueDescription)uc.cboCLType.SelectedItem).Value;
                            }
                            else if (uc.cboCLType.EditValue is CrossingLayerType)
                            {
                                ThisfeatureLayerType = (CrossingLayerType)(uc.cboCLType.SelectedItem);
                            }
                            else
                            {
                                ThisfeatureLayerType = CrossingLayerType.Polyline;
                            }
                        }
                        else
                        {
                            ThisfeatureLayerType = CrossingLayerType.Polyline;
                        }
                    }
                    catch (Exception)
                    {
                        ThisfeatureLayerType = CrossingLayerType.Polyline;
                    }
                }
                // The type holds one value, so at most one of these branches runs. A value
                // matching none leaves uc.cboLayer empty and the field boxes uncleared.
                if (ThisfeatureLayerType == CrossingLayerType.Polyline)
                {
                    // The last argument is false for the plain geometry types and true for
                    // LineEvent and PointEvent, which otherwise reuse the polyline and point
                    // geometry filters.
                    List<string> lstLines = GlobalFunctions.populateLayer(ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline, map, false);
                    foreach (string str in lstLines)
                    {
                        uc.cboLayer.Items.Add(str);
                    }
                    // Only the item lists are cleared; each box's EditValue text is left as it
                    // was.
                    uc.cboRouteEventID.Items.Clear();
                    uc.cboBeginStation.Items.Clear();
                    uc.cboBeginSlopeStation.Items.Clear();
                    uc.cboBeginEQStation.Items.Clear();
                    uc.cboEndStation.Items.Clear();
                    uc.cboEndSlopeStation.Items.Clear();
                    uc.cboEndEQStation.Items.Clear();
                }
                if (ThisfeatureLayerType == CrossingLayerType.Polygon)
                {
                    List<string> lstPolygons = GlobalFunctions.populateLayer(ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon, map, false);
                    foreach (string str in lstPolygons)
                    {
                        uc.cboLayer.Items.Add(str);
                    }
                    uc.cboRouteEventID.Items.Clear();
                    uc.cboBeginStation.Items.Clear();
                    uc.cboBeginSlopeStation.Items.Clear();
                    uc.cboBeginEQStation.Items.Clear();
                    uc.cboEndStation.Items.Clear();
                    uc.cboEndSlopeStation.Items.Clear();
                    uc.cboEndEQStation.Items.Clear();
                }
                if (ThisfeatureLayerType == CrossingLayerType.Point)
                {
                    List<string> lstPoints = GlobalFunctions.populateLayer(ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint, map, false);
                    foreach (string str in lstPoints)
                    {
                        uc.cboLayer.Items.Add(str);
                    }
                    // Only the point branch touches chkDrawTextHorizontally, and it only enables
                    // it; no branch here disables it again.
                    uc.chkDrawTextHorizontally.IsEnabled = true;
                    uc.cboRouteEventID.Items.Clear();
                    uc.cboBeginStation.Items.Clear();
                    uc.cboBeginSlopeStation.Items.Clear();
                    uc.cboBeginEQStation.Items.Clear();
                    uc.cboEndStation.Items.Clear();
                    uc.cboEndSlopeStation.Items.Clear();
                    uc.cboEndEQStation.Items.Clear();
                }
                if (ThisfeatureLayerType == CrossingLayerType.LineEvent)
                {
                    List<string> lstLines = GlobalFunctions.populateLayer(ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline, map, true);
                    foreach (string str in lstLines)
                    {
                        uc.cboLayer.Items.Add(str);
                    }
                    // LineEvent labels name the begin and end stations separately.
                    uc.lblBeginStation.Content = "Begin Station";
                    uc.lblBeginSlopeStation.Content = "Begin Slope Station";
                    uc.lblBeginEQStation.Content = "Begin EQ Station";
                    uc.lblEndStation.Content = "End Station";
                    uc.lblEndSlopeStation.Content = "End Slope Station";
                    uc.lblEndEQStation.Content = "End EQ Station";
                    uc.cboRouteEventID.Items.Clear();
                    uc.cboBeginStation.Items.Clear();
                    uc.cboBeginSlopeStation.Items.Clear();
                    uc.cboBeginEQStation.Items.Clear();
                    uc.cboEndStation.Items.Clear();
                    uc.cboEndSlopeStation.Items.Clear();
                    uc.cboEndEQStation.Items.Clear();
                }
                if (ThisfeatureLayerType == CrossingLayerType.PointEvent)
                {
                    List<string> lstPoints = GlobalFunctions.populateLayer(ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint, map, true);
                    foreach (string str in lstPoints)
                    {
                        uc.cboLayer.Items.Add(str);
                    }
                    // PointEvent relabels only the three begin labels to single-station names; the
                    // end labels keep whatever text they had.
                    uc.lblBeginStation.Content = "Station";
                    uc.lblBeginSlopeStation.Content = "Slope Station";
                    uc.lblBeginEQStation.Content = "EQ Station";
                    uc.cboRouteEventID.Items.Clear();
                    uc.cboBeginStation.Items.Clear();
                    uc.cboBeginSlopeStation.Items.Clear();
                    uc.cboBeginEQStation.Items.Clear();
                    uc.cboEndStation.Items.Clear();
                    uc.cboEndSlopeStation.Items.Clear();
                    uc.cboEndEQStation.Items.Clear();
                }

            }
            catch (Exception ex)
            {
                // Unlike the layer box, which only logs, errors here are both logged to
                // Globals.ProgressBox and shown to the user.
                Globals.ProgressBox.WriteLine("Error in CrossingType: " + ex.Message, false);
                MessageBox.Show(ex.Message);
            }


        }

        private void CrossingTypeComboBox_Changed(object sender, RoutedEventArgs e)
        {
            try
            {
                //enable/disable layerbox based on selected type
                uc.cboLayer.Items.Clear();
                uc.cboLayer.SelectedIndex = -1;
                uc.cboLayer.EditValue = "";
                // getLayers must run before the symbol choice below, because it sets PointSyms and
                // would otherwise overwrite the index-based list.
                getLayers();
                // Indices 0 and 3 get linear symbols and 1, 2 and 4 get point symbols. Any other
                // index, including -1, keeps the PointSyms that getLayers set.
                if (this.SelectedIndex == 0)
                {
                    uc.cboSymbol.ItemsSource = Globals.LinearSyms;
                }
                else if (this.SelectedIndex == 1)
                {
                    uc.cboSymbol.ItemsSource = Globals.PointSyms;
                }
                else if (this.SelectedIndex == 2)
                {
                    uc.cboSymbol.ItemsSource = Globals.PointSyms;
                }
                else if (this.SelectedIndex == 3)
                {
                    uc.cboSymbol.ItemsSource = Globals.LinearSyms;
                }
                else if (this.SelectedIndex == 4)
                {
                    uc.cboSymbol.ItemsSource = Globals.PointSyms;
                }


            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error in CrossingType: " + ex.Message, false);
                MessageBox.Show(ex.Message);
            }

        }
    }
}
