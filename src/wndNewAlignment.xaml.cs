/*
 * Builds a new alignment from the single polyline feature handed in through pFeature. On load, the
 * window fills the event ID list with that feature's field names and the material list with PIPE
 * materials. Each edit re-runs ValidateValues, which decides whether OK is enabled. OK reads the
 * shape and the chosen ID attribute on the ArcGIS worker thread and projects the shape to the
 * active map. It then gets a new alignment ID from GlobalFunctions.CreateAlignment and writes the
 * vertices with GlobalFunctions.WriteAlignment under a cancellable progress dialog. pFeature and
 * project must be set before the window is shown.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndNewAlignment.xaml
    /// </summary>
    public partial class wndNewAlignment : Window
    {
        /// <summary>
        /// Supplies ProjID and is passed to CreateAlignment; vertices are only written when its
        /// ProjID is greater than zero.
        /// </summary>
        public LightningProject project { get; set; }

        public int MatKey {  get; set; } = -1;
        
        public double dBeginStation { get; set; }
        
        public double dStart { get; set; }   
        
        /// <summary>
        /// Source feature whose shape and attributes become the alignment; when null, loading stops
        /// with an error and ValidateValues keeps OK disabled.
        /// </summary>
        public ArcGIS.Core.Data.Feature pFeature { get; set; }

        public wndNewAlignment()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent, because the named controls exist
            // only once it has run.
            this.Loaded += wndNewAlignment_Loaded;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
            txtAlignmentDescription.EditValueChanged += txtAlignmentDescription_EditValueChanged;
            txtAlignmentName.EditValueChanged += txtAlignmentName_EditValueChanged;
            cboMainMaterial.SelectedIndexChanged += cboMainMaterial_SelectedIndexChanged;
            radUseRouteSlopeMeasures.Checked += radUseRouteSlopeMeasures_Checked;
            radUseRouteHorizontalMeasures.Checked += radUseRouteHorizontalMeasures_Checked;
        }

        private void wndNewAlignment_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check for a valid polyline first
                if (pFeature == null)
                {
                    MessageBox.Show("Feature not found.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // populateCBOFieldList is async void and is not awaited, so the material list
                // below fills while the field names are still being read; IsLoaded is already true
                // inside the Loaded handler.
                populateCBOFieldList(cboEventID, this.IsLoaded, pFeature);

                //Populate Material drop-down lists
                string sQuery = @"SELECT * From MATDESC md INNER JOIN MatCategory mc ON mc.MatCATEGORY = md.MatCategory WHERE (mc.MatEvent=0 OR mc.MatEvent=2) AND (md.MatCategory='PIPE')";
                // Only materials in the PIPE category whose category MatEvent is 0 or 2 are
                // listed, and each row's MatDesc text becomes a combo item.
                DataTable pDT = GlobalFunctions.QueryDataTable(sQuery, "");
                foreach (DataRow pRow in pDT.Rows)
                {
                    cboMainMaterial.Items.Add(pRow["MatDesc"]);
                }
            }
            catch (Exception ed)
            {
                MessageBox.Show("Error getting Material Types:  " + ed.Message,"Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Skipped when pFeature is null, because that return leaves the try block before this
            // line; it still runs after a caught query error.
            txtAlignmentName.Focus();
        }

        private async void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            bool IsErr = false;
            try
            {

                //Get Values from dialog window
                int AID = -1;
                Globals.AlignmentType AType = Globals.AlignmentType.Horizontal;
                // Horizontal stays the default when neither radio button is checked.
                if (radUseRouteHorizontalMeasures.IsChecked.Value)
                {
                    AType = Globals.AlignmentType.Horizontal;
                } else if (radUseRouteSlopeMeasures.IsChecked.Value)
                {
                    AType = Globals.AlignmentType.Slope;
                }

                double BegSta = Convert.ToDouble(numBeginStation.Value);
                
                 
                // ValidateValues enables OK only after a material is selected, so SelectedItem is
                // set on the normal path.
                string sMaterial = cboMainMaterial.SelectedItem.ToString();
                string eventIDfield = "";
                // The event ID field may be left unselected here; the worker below turns an empty
                // field name into IsErr.
                if (cboEventID.SelectedIndex > -1)
                {
                    eventIDfield = cboEventID.SelectedItem.ToString();
                }

                string aname= txtAlignmentName.Text;
                string adesc= txtAlignmentDescription.Text;
                
                string PIPELINEID = "";
                int oid = 0;
                bool bImportMeasuresAsEquations = chkImportMsAsEquations.IsChecked.Value;
              
                Polyline pPolyline = null;

                ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Writing Alignment...", "Cancelling...", true);
                // Feature reads must run on the ArcGIS worker thread; oid, pPolyline, PIPELINEID
                // and IsErr are captured locals, read again after the await.
                await QueuedTask.Run(() =>
                {
                    try
                    {
                        oid =(int)pFeature.GetObjectID();
                        //It's a feature  (ArcGIS.Core.Data.Feature)
                        if (eventIDfield.Length > 0)
                        {
                            pPolyline = (Polyline)pFeature.GetShape();
                            // A null attribute leaves PIPELINEID as the empty string.
                            if (!(pFeature[eventIDfield] is DBNull))
                            {
                                PIPELINEID = pFeature[eventIDfield].ToString();
                            }
                        }
                        else
                        {
                            // Handled after the await with a warning and a return that leaves the
                            // window open, so the user can choose a field and press OK again.
                            IsErr = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed ID read is logged and treated as an empty ID, not as an error;
                        // if GetShape itself threw, pPolyline stays null and the projection step
                        // below fails and returns.
                        Globals.ProgressBox.WriteLine("Writing Polyline: Could not get PIPELINEID: " + ex.Message + "\n\nContinuing...");
                        PIPELINEID = "";
                    }
                });

                if (IsErr)
                {
                    MessageBox.Show("Please select an event ID field.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Project polyline to the current map spatial reference
                Polyline pPolylineProjected = null;
                try
                {
                    // A clone is projected, so pPolyline keeps the shape as read from the feature.
                    // A null pPolyline or no active map view lands in the catch, which logs the
                    // problem and returns without closing the window.
                    pPolylineProjected = (Polyline)GeometryEngine.Instance.Project(((Polyline)pPolyline.Clone()), MapView.Active.Map.SpatialReference);
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Could not project polyline: " + ex.Message);
                    return;
                }


                // Runs on the UI thread; a returned ID of zero or less counts as failure and is
                // logged together with the project ID.
                AID = GlobalFunctions.CreateAlignment(pPolylineProjected, project, AType, sMaterial, BegSta, aname, adesc, oid, PIPELINEID);
                if (AID <= 0)
                {
                    IsErr = true;
                    Globals.ProgressBox.WriteLine($"New AID: {AID} for alignment {aname}.  ProjID: {project.ProjID}");
                }
                else
                {
                    // With a ProjID of zero or less, no vertices are written and IsErr stays
                    // false, so the completion message is still shown.
                    if ((AID > 0) && (project.ProjID > 0))
                    {
                        // Wraps pProgress so that WriteAlignment can report progress through cps,
                        // and its Progressor is also passed to QueuedTask.Run.
                        CancelableProgressorSource cps = new ArcGIS.Desktop.Framework.Threading.Tasks.CancelableProgressorSource(pProgress);
                        await QueuedTask.Run(() =>
                        {
                            try
                            {
                                if (cps.Progressor.CancellationToken.IsCancellationRequested)
                                {
                                    System.Windows.MessageBox.Show("User cancelled writing alignment.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Information);
                                    this.Close();
                                }

                                // The maximum and counter use the unprojected polyline's point
                                // count. For 10 points, Max is 10 and the message reads "Writing
                                // Alignment: 0 of 9".
                                cps.Progressor.Max = Convert.ToUInt32(pPolyline.PointCount);
                                cps.Progressor.Value = 0;
                                cps.Message = $"Writing Alignment:  {cps.Progressor.Value} of {pPolyline.PointCount - 1}";
                                pProgress.Show();
                                                                
                                bool IsWritten = GlobalFunctions.WriteAlignment(pPolylineProjected, AID, BegSta, "", bImportMeasuresAsEquations, pPolylineProjected, project.ProjID, true, null,null, AType, cps, pProgress);

                                
                                // Cancellation after the write is only reported; whether it counts
                                // as an error depends on IsWritten.
                                if (cps.Progressor.CancellationToken.IsCancellationRequested)
                                {
                                    System.Windows.MessageBox.Show("Cancelled Writing Alignment.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);
                                    Globals.ProgressBox.WriteLine("User cancelled writing alignment");
                                }
                                if (!IsWritten)
                                {
                                    IsErr = true;
                                }

                            }
                            catch (Exception ex)
                            {
                                // An exception here shows its own message, and the generic error
                                // message below is shown as well.
                                IsErr = true;
                                if (IsErr)
                                {
                                    System.Windows.MessageBox.Show("Error Writing Alignment:  " + ex.Message, "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }, cps.Progressor);
                    }



                }
                // Runs whether or not the write step ran.
                pProgress.Hide();

                if (IsErr)
                {

                    MessageBox.Show("Error Writing Alignment.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);

                }
                else
                {
                      MessageBox.Show("Completed Writing Alignment.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Information);

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Writing Alignment:  " + ex.Message, "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached after the outcome message or the outer catch; the earlier returns bypass it.
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void txtAlignmentName_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ValidateValues();
            // Every name edit overwrites the description with the name, so a description typed by
            // hand is lost when the name changes.
            txtAlignmentDescription.Text = txtAlignmentName.Text;
        }

        public void ValidateValues()
        {
            // Events raised before the window has loaded are ignored, which leaves OK in its
            // designer state until the first edit after loading.
            if (this.IsLoaded)
            {
                // OK is enabled only when name and description are non-empty, pFeature is set and
                // a material is selected; the measure type never affects the result.
                try
                {                    if ((txtAlignmentName.Text.Length > 0) & (txtAlignmentDescription.Text.Length > 0))
                    {
                        if (pFeature != null)
                        {
                            if (cboMainMaterial.SelectedIndex >-1)
                            {
                                cmdOK.IsEnabled = true;
                            }
                            else
                            {
                                cmdOK.IsEnabled = false;
                            }
                        }
                        else
                        {
                            cmdOK.IsEnabled = false;
                        }

                    }
                    else
                    {
                        cmdOK.IsEnabled = false;
                    }
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show("Error while picking your alignment.  " + e.Message);
                }
            }

        }


        private void txtAlignmentDescription_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            ValidateValues();
        }
        

        private void cboMainMaterial_SelectedIndexChanged(object sender,RoutedEventArgs e)
        {
            ValidateValues();
        }

        private void radUseRouteSlopeMeasures_Checked(object sender, RoutedEventArgs e)
        {
            // The measure-type radio buttons re-run validation even though the chosen type does
            // not change its outcome.
            ValidateValues();
        }

        private void radUseRouteHorizontalMeasures_Checked(object sender, RoutedEventArgs e)
        {
            ValidateValues();
        }

        /// <summary>
        /// Fills a string combobox with the field names of a single feature
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="IsLoaded"></param>
        /// <param name="pFeature"></param>
        public async void populateCBOFieldList(ComboBoxEdit cbo, bool IsLoaded, Feature pFeature)
        {
            List<ArcGIS.Core.Data.Field> flds;
            try
            {
                if (IsLoaded)
                {
                    // The list is cleared first, so repeated calls do not duplicate names; with a
                    // null feature it is left empty.
                    cbo.Items.Clear();
                    flds = new List<ArcGIS.Core.Data.Field>();
                    if (pFeature != null)
                    {
                        
                        await QueuedTask.Run(() =>
                        {
                            try
                            {
                                // Field access runs on the ArcGIS worker thread; on failure a
                                // message is shown and flds stays an empty list.
                                flds = pFeature.GetFields().ToList();
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show($"Error getting fields from the feature class:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        });

                        // After the await, execution resumes on the UI thread, where combo items
                        // may be added; names appear in the feature's field order.
                        foreach (ArcGIS.Core.Data.Field fld in flds)
                        {
                            cbo.Items.Add(fld.Name);
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the worker lambda are only logged to the progress box, not
                // shown to the user.
                Globals.ProgressBox.WriteLine(ex.Message);
            }
        }

    }
}
