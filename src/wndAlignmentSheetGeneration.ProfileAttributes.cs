/*
 * Handles the template and profile settings of the alignment sheet window. Choosing a layout
 * template enables the tile panels and the second tab control, loads the layout on the ArcGIS
 * worker thread, fills the tables and binds one band list to five band pickers. Changes to major
 * horizontal line spacing, flipping and offset recompute a minimum vertical scale from the
 * surfaces that draw in the profile and are not graph features, ordered by priority. Flipping and
 * offset skip this while the override box is checked.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// A SelectedIndex of -1 means no template is chosen, so the else branch disables the tile
        /// panels and the tab control again.
        /// </summary>
        private async void cboTemplateChanged(object sender, RoutedEventArgs e)
        {
            if (cboTemplatePane.SelectedIndex > -1)
            {
                stkTilesmf.IsEnabled = true;
                stkTilesmp.IsEnabled = true;
                dxtabcontrol2.IsEnabled = true;

                try
                {
                    // If the cast or the layout load throws, a message box is shown and the method
                    // returns before any band is loaded. A null item leaves ThisLayout holding the
                    // previously loaded layout.
                    ThisLayoutItem = ((MyLayoutPrjItem)cboTemplatePane.SelectedItem).LayoutProjectItem;
                    if (ThisLayoutItem != null)
                    {
                        // GetLayout runs inside QueuedTask.Run because ArcGIS Pro requires layout
                        // access on its worker thread.
                        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => ThisLayout = ThisLayoutItem.GetLayout());
                    }

                    try
                    {
                        // A table failure is only logged to the progress box, so band loading
                        // still runs.
                        PopulateTables(ThisLayout);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error Getting LNX Template Information " + ex.Message, false);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting layout  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                try
                {
                    string name = ((MyLayoutPrjItem)cboTemplatePane.SelectedItem).Name;
                }
                catch (Exception)
                { }
                try
                {
                    // All five pickers share the same list instance, so each of them offers the
                    // same band objects.
                    lstBands = GetBands();

                    cboStationBand.ItemsSource = lstBands;
                    cboProfileBand.ItemsSource = lstBands;
                    cboOwnershipBand.ItemsSource = lstBands;
                    cboMaterialsBand.ItemsSource = lstBands;
                    cboDOCBand.ItemsSource = lstBands;

                    if (lstBands.Count > 0)
                    {
                        foreach (Band item in lstBands)
                        {
                            // Matching uses the exact BandName string, and the break keeps the
                            // first match. If no band matches, the picker's selection stays as it
                            // was.
                            if (item.BandName == "Band.Profile")
                            {
                                cboProfileBand.SelectedItem = item;
                                break;
                            }
                        }
                    }

                    if (lstBands.Count > 0)
                    {
                        foreach (Band item in lstBands)
                        {
                            if (item.BandName == "Band.Stations")
                            {
                                cboStationBand.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while loading or preselecting bands is logged together with
                    // details of the calling method rather than shown to the user.
                    Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodBase.GetCurrentMethod()) + ": " + ex.Message, false);
                }
            }
            else
            {
                stkTilesmf.IsEnabled = false;
                stkTilesmp.IsEnabled = false;
                dxtabcontrol2.IsEnabled = false;
            }
        }

        /// <summary>
        /// Without a selected profile band the handler returns at once. Otherwise it looks up the
        /// layout element named after the band and uses its bounds to recompute the vertical scale.
        /// </summary>
        private async void numProfSpacingMajorHorizontalLines_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            string profBand = "";
            if (cboProfileBand.SelectedIndex > -1)
            { profBand = ((Band)cboProfileBand.SelectedItem).BandName; } else { return; }
            var pBandElement = ThisLayout.FindElement(profBand);
            Envelope EnvBand = null!;
            // The element bounds are read on the ArcGIS worker thread. The handler awaits that
            // read before computing the scale.
            await QueuedTask.Run(() =>
            {
                return EnvBand = pBandElement.GetBounds();
            });
            if (ShtGen != null)
            {
                // The scale is derived from the major spacing, the bottom value, the band
                // envelope, the constant range and flip options, the offset and the filtered
                // surface list.
                double dblMinScale = GetMinimumVerticalScale(Convert.ToDouble(numProfSpacingMajorHorizontalLines.Value), Convert.ToDouble(numProfBottomValue.Value),
                    EnvBand, chkProfConstantRange.IsChecked!.Value, chkProfFlipData.IsChecked!.Value, Convert.ToDouble(numProfOffset.Value),
                    Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(y => y.DrawInProfile).OrderBy(z => z.Priority).ToList());

                // An infinite result is discarded, so the vertical scale keeps its previous value.
                if (!double.IsInfinity(dblMinScale))
                {
                    numProfVerticalScale.Value = Convert.ToDecimal(dblMinScale);
                }
            }
        }

        /// <summary>
        /// The flag is raised only after the window has loaded, so values set during initialisation
        /// do not mark the spacing as changing.
        /// </summary>
        private void numProfSpacingMajorHorizontalLines_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            if (IsLoaded)
            {
                SpacingValueChanging = true;
            }
        }

        /// <summary>
        /// The IsLoaded guard keeps checkbox events raised during window initialisation from
        /// overwriting the stored minor line counts. Unchecking sets the count to 0, and checking
        /// sets it to 1.
        /// </summary>
        private void chkProfShowMinorHorizLines_UnChecked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                numProfMinorHorizontalLines.Value = 0;
            }
        }

        private void chkProfShowMinorVerticalLines_UnChecked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                numProfMinorVerticalLines.Value = 0;
            }
        }

        private void chkProfShowMinorHorizLines_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                numProfMinorHorizontalLines.Value = 1;
            }
        }

        private void chkProfShowMinorVerticalLines_Checked(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                numProfMinorVerticalLines.Value = 1;
            }
        }

        /// <summary>
        /// Checking and unchecking the flip box both trigger the same recompute, because either
        /// state changes the minimum vertical scale.
        /// </summary>
        private void chkProfFlipData_Checked(object sender, RoutedEventArgs e)
        {
            if (!chkProfOverrideOptimization.IsChecked!.Value)
            {
                SetMinimumVerticalScale(Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(y => y.DrawInProfile).OrderBy(z => z.Priority).ToList());
            }
        }

        private void chkProfFlipData_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!chkProfOverrideOptimization.IsChecked!.Value)
            {
                SetMinimumVerticalScale(Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(y => y.DrawInProfile).OrderBy(z => z.Priority).ToList());
            }
        }

        /// <summary>
        /// An offset change recomputes the scale from the same filtered surface list unless the
        /// override is checked.
        /// </summary>
        private void numProfOffset_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!chkProfOverrideOptimization.IsChecked!.Value)
            {
                SetMinimumVerticalScale(Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(y => y.DrawInProfile).OrderBy(z => z.Priority).ToList());
            }
        }
    }
}
