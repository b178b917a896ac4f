/*
 * Reacts to a new crossing-layer choice by first resetting the seven dependent field boxes on the
 * shared uc control: route event ID, plus begin and end station, slope station and EQ station. If
 * a layer is selected, it retitles the enclosing PageViewItem tab with the layer text, looks the
 * layer up by name in pMap and reads the crossing type from uc.cboCLType. Only for LineEvent and
 * PointEvent are the layer's field names fetched asynchronously and loaded into all seven boxes.
 * Both pMap and uc must be set before a selection changes, and failures are written to
 * Globals.ProgressBox.
 */
using System;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI;
using System.Collections.Generic;

namespace LightningNexGen
{
    public class CrossingLayerSelectionBox : ComboBoxEdit
    {
        public ArcGIS.Desktop.Mapping.Map pMap { get; set; }
        public ucCrossingLayer uc { get; set; }


        public CrossingLayerSelectionBox()
            : base()
        {
            this.SelectedIndexChanged += new System.Windows.RoutedEventHandler(cboLayerSelectionBox_SelectedIndexChanged);
        }

        private async void cboLayerSelectionBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //clear current edit values
                uc.cboRouteEventID.EditValue = "";
                uc.cboRouteEventID.Items.Clear();

                uc.cboBeginStation.EditValue = "";
                uc.cboBeginStation.Items.Clear();

                uc.cboBeginSlopeStation.EditValue = "";
                uc.cboBeginSlopeStation.Items.Clear();

                uc.cboBeginEQStation.EditValue = "";
                uc.cboBeginEQStation.Items.Clear();

                uc.cboEndStation.EditValue = "";
                uc.cboEndStation.Items.Clear();

                uc.cboEndSlopeStation.EditValue = "";
                uc.cboEndSlopeStation.Items.Clear();

                uc.cboEndEQStation.EditValue = "";
                uc.cboEndEQStation.Items.Clear();

                // Starts empty so that a failed field fetch leaves the loop below with nothing to
                // add.
                List<string> lstFields = new List<string>();
                if (uc.cboLayer.SelectedIndex > -1)
                {
                    FeatureLayer pLayer = null;
                    CrossingLayerType thistype;
                    try
                    {
                        string layername = uc.cboLayer.SelectedItem.ToString();
                        // Header problems, such as a parent that is not a PageViewItem or a null
                        // EditValue, are swallowed by the inner catch so the layer lookup still
                        // runs.
                        try
                        {

                            PageViewItem ancestor = (PageViewItem)uc.Parent;
                            //find layer name or Event layer name / LineID Name in parent content
                            TextBlock hdrtext = new TextBlock() { Text = uc.cboLayer.EditValue.ToString() };
                            hdrtext.VerticalAlignment = VerticalAlignment.Center;
                            hdrtext.FontSize = 12;
                            hdrtext.FontWeight = FontWeights.Bold;

                            if (uc.cboLayer.SelectedIndex > -1)
                            {
                                ancestor.Header = hdrtext;
                            }


                        }
                        catch (Exception)
                        {
                        }
                        // If the lookup throws, the error is logged and the handler returns with
                        // the field boxes left empty.
                        pLayer = GlobalFunctions.FindLayerByName(pMap, layername);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error searching for crossing / event layer: " + uc.cboLayer.SelectedItem.ToString() + ".  " + ex.Message, false);
                        return;
                    }
                    // The type defaults to Polyline. A ValueDescription item has its integer Value
                    // cast to CrossingLayerType and an enum item is used as is. Anything else, or
                    // no selection, gives Polyline.
                    thistype = CrossingLayerType.Polyline;
                    try
                    {
                        if (uc.cboCLType.SelectedItem != null)
                        {
                            if (uc.cboCLType.SelectedItem is ValueDescription)
                            {
                                thistype = (CrossingLayerType)((ValueDescription)uc.cboCLType.SelectedItem).Value;
                            }
                            else if (uc.cboCLType.SelectedItem is CrossingLayerType)
                            {
                                thistype = (CrossingLayerType)(uc.cboCLType.SelectedItem);
                            }
                            else
                            {
                                thistype = CrossingLayerType.Polyline;
                            }
                        }
                        else
                        {
                            thistype = CrossingLayerType.Polyline;
                        }
                    }
                    catch (Exception)
                    {
                        // Fallback used only when reading SelectedItem throws; a second failure
                        // also ends in Polyline.
                        try
                        {
                            if (uc.cboCLType.EditValue != null)
                            {
                                if (uc.cboCLType.EditValue is ValueDescription)
                                {
                                    thistype = (CrossingLayerType)((ValueDescription)uc.cboCLType.SelectedItem).Value;
                                }
                                else if (uc.cboCLType.EditValue is CrossingLayerType)
                                {
                                    thistype = (CrossingLayerType)(uc.cboCLType.SelectedItem);
                                }
                                else
                                {
                                    thistype = CrossingLayerType.Polyline;
                                }
                            }
                            else
                            {
                                thistype = CrossingLayerType.Polyline;
                            }
                        }
                        catch (Exception)
                        {
                            thistype = CrossingLayerType.Polyline;
                        }
                    }

                    // Point, polyline and polygon types get no field names, so their boxes stay
                    // empty.
                    if (thistype == CrossingLayerType.LineEvent || thistype == CrossingLayerType.PointEvent)
                    {
                        if (pLayer != null)
                        {

                            try
                            {
                                // An exception from the fetch is logged and lstFields stays empty,
                                // so the loop adds nothing.
                                lstFields = await GlobalFunctions.populateFieldListAsync(pLayer);
                            }
                            catch (Exception ex)
                            {

                                Globals.ProgressBox.WriteLine("Could not retrieve fields: " + ex.Message, false);
                            }

                            // Each field name goes to all seven boxes in the same order, so they
                            // offer identical choices.
                            foreach (string s in lstFields)
                            {
                                uc.cboRouteEventID.Items.Add(s);
                                uc.cboBeginStation.Items.Add(s);
                                uc.cboBeginSlopeStation.Items.Add(s);
                                uc.cboBeginEQStation.Items.Add(s);
                                uc.cboEndStation.Items.Add(s);
                                uc.cboEndSlopeStation.Items.Add(s);
                                uc.cboEndEQStation.Items.Add(s);
                            }
                        }
                        else
                        {
                            // Reached when the name lookup returned null rather than throwing.
                            Globals.ProgressBox.WriteLine("Could not find layer " + uc.cboLayer.SelectedItem.ToString(), false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Being async void, the handler relies on this catch to log anything not handled
                // above, before or after the await.
                Globals.ProgressBox.WriteLine("An error occurred while selecting a crossing layer: " + ex.Message, false);
            }

        }
    }
}
