/*
 * Builds the material and bill-of-materials controls of the alignment sheet window, lets the user
 * reorder bill-of-materials rows, and samples a raster elevation surface into cross-section
 * records. LoadMaterialControls binds the shared lists in MaterialFunctions to the grid, list
 * boxes and combo boxes, and splits descriptions by their category's MatEVENT: 1 for point
 * materials and 0 for linear ones. Each MaterialDescription holds its bill-of-materials position
 * in BOMOrder. AddMatTypesToBOMList renumbers it from the grid's visible order, and the shift
 * buttons swap it with a neighbour in sorted order. The cross-section scan replaces this
 * alignment's CrossSect rows by walking pRouteHorizontal at a fixed station increment. It writes
 * CrossSectDef elevation rows for the centre and for left and right offsets through ADODB
 * recordsets, then reloads the cross-section grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace LightningNexGen;

/// <summary>Interaction logic for wndAlignmentSheetGeneration.xaml</summary>
public partial class wndAlignmentSheetGeneration : ThemedWindow
{
    /// <summary>
    /// Reloads the material data, then binds each control in its own try block, so a failed binding
    /// is logged or dropped and the later bindings still run.
    /// </summary>
    public void LoadMaterialControls()
    {
        // This call is outside every try block, so an exception here leaves the method before any
        // control is bound.
        MaterialFunctions.LoadAllMaterialData();

        try
        {
            gridMaterials.ItemsSource = MaterialFunctions.MaterialList;

            // The cast gives null when nothing is selected yet, as on a first load before the
            // category default is chosen at the end of this method; no category filter is then set
            // here.
            var MatCat = (MaterialCategory)cboMaterialCategory.SelectedItem;

            if (MatCat != null)
            {
                // The criteria follow each material through its description to its category. The ?
                // placeholder takes MatCategory as a parameter, so the category text is never
                // pasted into the criteria string.
                gridMaterials.FilterCriteria = CriteriaOperator.Parse("MaterialDescription.MaterialCategory.MatCategory = ?", MatCat.MatCategory);

                cboMaterialDescription.FilterCriteria = CriteriaOperator.Parse("MaterialCategory.MatCategory = ?", MatCat.MatCategory);
            }
        }
        catch (Exception EX)
        {
            Globals.ProgressBox.WriteLine("Error Filtering Materials " + EX.Message, false);
        }


        try
        {
            // Only categories with MatEVENT 0 or 1 pass, which are the linear and point values
            // used below. A category with MatEVENT 2 or higher is hidden from both category
            // controls.
            var masterFilter = CriteriaOperator.Parse("MatEVENT < 2");

            lstbxMaterialCategories.ItemsSource = MaterialFunctions.MaterialCategoryList;
            lstbxMaterialCategories.FilterCriteria = masterFilter;

            cboMaterialCategory.ItemsSource = MaterialFunctions.MaterialCategoryList;
            cboMaterialCategory.FilterCriteria = masterFilter;

            cboMainMaterial.ItemsSource = MaterialFunctions.MaterialDescriptionList;
            cboMaterialDescription.ItemsSource = MaterialFunctions.MaterialDescriptionList;

            // Point descriptions are those whose category has MatEVENT 1, and linear ones have
            // MatEVENT 0. A description in any other category appears in neither list box.
            var pointMatFilter = CriteriaOperator.Parse("MaterialCategory.MatEVENT = ?", 1);
            var lineMatFilter = CriteriaOperator.Parse("MaterialCategory.MatEVENT = ?", 0);

            lstbxPointMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
            lstbxPointMatDesc.FilterCriteria = pointMatFilter;

            lstbxLinearMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
            lstbxLinearMatDesc.FilterCriteria = lineMatFilter;

            // The main material combo shares the linear filter, so only linear descriptions can be
            // picked as the main material.
            cboMainMaterial.FilterCriteria = lineMatFilter;
            // Makes the combo show the MatDesc property of each bound MaterialDescription.
            cboMainMaterial.DisplayMember = "MatDesc";
        }
        catch (Exception)
        {
        }

        try
        {
            // The default is matched on MatKey. When no description has that key, the combo keeps
            // whatever selection it had.
            var defaultdesc = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(x => x.MatKey == iDefaultMaterial);
            if (defaultdesc != null)
            {
                cboMainMaterial.SelectedItem = defaultdesc;
            }
        }
        catch (Exception exA)
        {
            Globals.ProgressBox.WriteLine("Error Loading Default Material Descriptions Drop-Down " + exA.Message, false);
        }

        try
        {
            // The BOM grid is bound to the whole description list with no MatEVENT filter, so it
            // shows point and linear descriptions together.
            GridViewBOMData.ItemsSource = MaterialFunctions.MaterialDescriptionList;
        }
        catch (Exception ex_B6)
        {
            Globals.ProgressBox.WriteLine("Error Loading BOM Order Table " + ex_B6.Message, false);
        }

        try
        {
            // A default category is chosen only when at least one material exists. The string
            // comparison is exact and case-sensitive: with categories VALVE and PIPE, PIPE is
            // chosen whatever their order, but a category named Pipe would not match.
            if (MaterialFunctions.MaterialList.Count > 0)
            {
                var defaultmatexits = MaterialFunctions.MaterialCategoryList.FirstOrDefault(x => x.MatCategory == "PIPE");
                if (defaultmatexits != null)
                {
                    cboMaterialCategory.SelectedItem = defaultmatexits;
                }
                else
                {
                    // Without a PIPE category, the category of the first material is used. A
                    // missing description or category on that material throws, and the exception
                    // is logged below.
                    cboMaterialCategory.SelectedItem = MaterialFunctions.MaterialList[0].MaterialDescription.MaterialCategory;
                }
            }
        }
        catch (Exception exA)
        {
            Globals.ProgressBox.WriteLine("Error Loading Material Category Combobox " + exA.Message, false);
        }
    }

    private void gridmaterials_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
    }

    /// <summary>
    /// PostEditor commits the editor's value to the bound item while the edit is still in progress,
    /// so the row object holds the new value without waiting for the editor to close.
    /// </summary>
    private void gridmaterials_CellValueChanging(object sender, CellValueChangedEventArgs e)
    {
        ((TableView)sender).PostEditor();
    }

    /// <summary>
    /// Renumbers BOMOrder from 0 upward in the grid's current visible row order, including any sort
    /// the user has applied, by moving the focused row from first to last. For example, visible
    /// rows C, A, B become C=0, A=1, B=2. Afterward the focus rests on the last row.
    /// </summary>
    private void AddMatTypesToBOMList()
    {
        try
        {
            GridViewBOMData.ItemsSource = MaterialFunctions.MaterialDescriptionList;

            GridViewBOMData.View.MoveFirstRow();
            // With zero visible rows the loop body never runs. Rows hidden by a filter are not
            // visited, so they keep their old BOMOrder.
            for (int i = 0; i <= GridViewBOMData.VisibleRowCount - 1; i++)
            {
                ((MaterialDescription)GridViewBOMData.CurrentItem).BOMOrder = i;
                // Moving to the next row changes CurrentItem, which is the item the next iteration
                // numbers.
                GridViewBOMData.View.MoveNextRow();
            }
        }
        catch (Exception)
        {
        }
    }

    private void cmdBOMRefresh_Click(object sender, RoutedEventArgs e)
    {
    }

    private void cmdRefreshBOMItemOrder(object sender, RoutedEventArgs e)
    {
        try
        {
            // AddMatTypesToBOMList catches its own exceptions, so this outer catch only guards the
            // call itself.
            AddMatTypesToBOMList();
        }
        catch (Exception)
        {
        }

        // The cursor is reset to the arrow whether or not the renumbering succeeded.
        Cursor = System.Windows.Input.Cursors.Arrow;
    }

    /// <summary>
    /// Swaps the BOMOrder of the focused item with the item just before it in BOMOrder order. With
    /// A=0, B=1, C=2 and C focused, C's sorted index is 2, so B is its neighbour: C becomes 1 and B
    /// becomes 2.
    /// </summary>
    private void cmdBOMItemShiftUp_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (GridViewBOMData.CurrentItem != null)
            {
                try
                {
                    var md = (MaterialDescription)GridViewBOMData.CurrentItem;
                    int intOg = md.BOMOrder;

                    // A fresh sorted collection is built on each click and used only to find
                    // neighbours. OrderBy is stable, so items with equal BOMOrder keep their list
                    // order.
                    var md_BOMOrdered = MaterialFunctions.MaterialDescriptionList.OrderBy(MD => MD.BOMOrder).ToObservableCollection();

                    // IndexOf gives -1 when the focused item is not in the description list.
                    int mdi = md_BOMOrdered.IndexOf(md);

                    try
                    {
                        // At index 0, or when IndexOf gave -1, the index is negative and the
                        // indexer throws. The exception is dropped and nothing changes. When both
                        // items share one BOMOrder value, the swap leaves their order as it was.
                        var mdUp = md_BOMOrdered[mdi - 1];
                        int intNew = mdUp.BOMOrder;

                        md.BOMOrder = intNew;
                        mdUp.BOMOrder = intOg;
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    try
                    {
                        _ = md_BOMOrdered[mdi + 1];
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    // Re-reads the bound items so the grid shows the changed BOMOrder values and
                    // any sort on them.
                    GridViewBOMData.RefreshData();
                }
                catch (Exception EX)
                {
                    Globals.ProgressBox.WriteLine("Error getting BOM settings " + EX.Message, false);
                }
            }
        }
        catch (Exception EX)
        {
            Globals.ProgressBox.WriteLine("Error getting/setting BOM settings " + EX.Message, false);
        }
    }

    /// <summary>
    /// Mirrors the shift-up handler, swapping BOMOrder with the next item in sorted order. With
    /// A=0, B=1, C=2 and A focused, A becomes 1 and B becomes 0.
    /// </summary>
    private void cmdBOMItemShiftDn_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (GridViewBOMData.CurrentItem != null)
            {
                var md = (MaterialDescription)GridViewBOMData.CurrentItem;
                int intOg = md.BOMOrder;

                var md_BOMOrdered = MaterialFunctions.MaterialDescriptionList.OrderBy(MD => MD.BOMOrder).ToObservableCollection();

                int mdi = md_BOMOrdered.IndexOf(md);

                try
                {
                    // On the last item, mdi + 1 equals Count and the indexer throws. The exception
                    // is dropped, so the item keeps its BOMOrder.
                    var mdDn = md_BOMOrdered[mdi + 1];
                    int intNew = mdDn.BOMOrder;

                    md.BOMOrder = intNew;
                    mdDn.BOMOrder = intOg;
                }
                catch (Exception)
                {
                    // ignored
                }

                try
                {
                    _ = md_BOMOrdered[mdi - 1];
                }
                catch (Exception)
                {
                    // ignored
                }

                GridViewBOMData.RefreshData();
            }
        }
        catch (Exception EX)
        {
            Globals.ProgressBox.WriteLine("Error getting/setting BOM settings " + EX.Message, false);
        }
    }

    private void cmdBOMApply_Click(object sender, RoutedEventArgs e)
    {
        // AddMatTypesToBOMList handles its own exceptions, so the cursor reset below is reached.
        AddMatTypesToBOMList();
        Cursor = System.Windows.Input.Cursors.Arrow;
    }

    /// <summary>
    /// Replaces the alignment's cross-section data by sampling the chosen DEM raster along
    /// pRouteHorizontal. Raster and geometry work runs inside QueuedTask.Run, and the awaits keep
    /// the window responsive. Row-level failures are only logged. An exception that escapes the
    /// queued work sets isErr and selects the error message.
    /// </summary>
    private async void cmdScanCrossSections_Click(object sender, RoutedEventArgs e)
    {
        ADODB.Connection dbs = null;
        ADODB.Recordset rstCrossSect = null;
        ADODB.Recordset rstCrossDef = null;
        double offsetDistance;
        int incrementOnRoute;
        int totalDistanceLeftAndRight;
        RasterLayer rstraLayer;
        ArcGIS.Core.Data.Raster.Raster raster;
        bool isErr;

        try
        {
            // With no layer selected, SelectedItem is null and ToString throws. The outer catch
            // logs it and no scan happens.
            var rasterLayerName = cboCrossSectionDEMSourceLayer.SelectedItem.ToString();

            isErr = false;
            offsetDistance = Convert.ToDouble(numCrossSectionOffsetDistance.Value);
            // Convert.ToInt32 rounds half to even, so a width of 24.5 becomes 24 and one of 25.5
            // becomes 26.
            incrementOnRoute = Convert.ToInt32(numCrossSectionIncrement.Value);
            totalDistanceLeftAndRight = Convert.ToInt32(numCrossSectionTotalWidth.Value);

            Layer layer = null;

            // The search also looks inside group layers, and the first layer with the name is
            // used.
            var layers = MapView.Active.Map.FindLayers(rasterLayerName, true);

            var map = MapView.Active.Map;


            if (layers.Count > 0)
            {
                layer = layers[0];
            }

            // With no match the cast gives null and the method returns silently. A match that is
            // not a raster layer makes the cast throw, and the outer catch logs it.
            rstraLayer = (RasterLayer)layer;

            if (rstraLayer == null)
            {
                return;
            }

            raster = null;

            try
            {
                // GetRaster runs on the ArcGIS Pro worker thread through QueuedTask, and the
                // lambda stores its result in the captured variable.
                await QueuedTask.Run(() => { raster = rstraLayer.GetRaster(); });
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an issue getting your raster from your raster layer. " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("There was an issue getting your raster from your raster layer. " + ex.Message, false);

                return;
            }

            // This alignment's existing CrossSect rows are deleted before any are added, so a
            // rerun replaces the data instead of appending to it.
            GlobalFunctions.ExecuteCommand($"DELETE FROM [CrossSect] WHERE [AID] = {AID}", "");

            dbs = new ConnectionClass();

            dbs.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);

            rstCrossSect = new ADODB.RecordsetClass();
            rstCrossDef = new ADODB.RecordsetClass();

            // Keyset cursors with optimistic locking let AddNew and Update append rows. CSID is
            // read back right after each CrossSect Update to link that section's CrossSectDef
            // rows.
            rstCrossSect.Open("SELECT * FROM [CrossSect]", dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
            rstCrossDef.Open("SELECT * FROM [CrossSectDef]", dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);

            try
            {
                // CSID carries over from station to station. When a CrossSect insert fails, the
                // CrossSectDef rows that follow use the previous station's CSID, or -1 at the
                // first station.
                int CSID = -1;
                // dLastValue is shared by every station and both sides, and the centre sample
                // never updates it. With duplicate removal on, a left sample of 101.2 at station
                // 10 is skipped when the last right sample at station 0 was also 101.2. NaN equals
                // nothing, so NaN samples are never skipped.
                double dLastValue = double.NaN;
                bool ignoreAdjacentValues;

                ignoreAdjacentValues = chkCrossSectRemoveDuplicates.IsChecked.Value;

                // The dialog's step count is the route's point count, but the progressor below
                // uses the route length as Max and the station distance as Value, so the bar
                // tracks distance along the route.
                var pProgress = new ProgressDialog("Scanning Cross-Section Data...Please Wait...", "Cancelling", (uint)pRouteHorizontal.PointCount, false);

                pProgress.Show();

                var cps = new CancelableProgressorSource(pProgress);
                cps.Value = 0;
                cps.Max = Convert.ToUInt32(pRouteHorizontal.Length);

                pProgress.Show();

                cps.Message = "Scanning DEM Data...";

                try
                {
                    await QueuedTask.Run(() =>
                    {
                        // The counter may run up to the route length, but stations are counter
                        // times increment, and the check below stops the loop past the end. With
                        // length 105 and increment 10, stations 0 through 100 are written, and 110
                        // breaks the loop. A station exactly at the route's end is kept.
                        for (int c_segLoop = 0; c_segLoop < pRouteHorizontal.Length; c_segLoop++)
                        {
                            double Station = c_segLoop * incrementOnRoute;

                            string cSectionName = "Cross Section Location " + Station.ToString(LNXProj.StationFormat);

                            if (Station > pRouteHorizontal.Length)
                            {
                                break;
                            }

                            // Gives the point at the station's distance along the route from its
                            // start, without extending the route beyond either end.
                            var LocationPoint = GeometryEngine.Instance.QueryPoint(pRouteHorizontal, SegmentExtensionType.NoExtension, Station, AsRatioOrLength.AsLength);

                            try
                            {
                                rstCrossSect.AddNew(Type.Missing, Type.Missing);

                                rstCrossSect.Fields["AID"].Value = AID;
                                rstCrossSect.Fields["SectionName"].Value = cSectionName;
                                rstCrossSect.Fields["Station"].Value = Station;
                                rstCrossSect.Fields["X"].Value = LocationPoint.X;
                                rstCrossSect.Fields["Y"].Value = LocationPoint.Y;

                                rstCrossSect.Update(Type.Missing, Type.Missing);

                                CSID = (int)rstCrossSect.Fields["CSID"].Value;
                            }
                            catch (Exception exA)
                            {
                                Globals.ProgressBox.WriteLine("Error deleting from Surface itm and SurfDef itm:  " + exA.Message, false);
                            }

                            try
                            {
                                // The centre sample is stored at OFFSET 0. A NaN or infinite
                                // elevation there is written as a database null.
                                double rasterCellValue = GetRasterCellValue(raster, LocationPoint);

                                rstCrossDef.AddNew(Type.Missing, Type.Missing);

                                rstCrossDef.Fields["CSID"].Value = CSID;
                                rstCrossDef.Fields["OFFSET"].Value = 0;

                                if (!double.IsNaN(rasterCellValue) && !double.IsNegativeInfinity(rasterCellValue) && !double.IsInfinity(rasterCellValue))
                                    rstCrossDef.Fields["ELEVATION"].Value = rasterCellValue;
                                else
                                {
                                    rstCrossDef.Fields["ELEVATION"].Value = DBNull.Value;
                                }

                                rstCrossDef.Update(Type.Missing, Type.Missing);
                            }
                            catch (Exception exA)
                            {
                                Globals.ProgressBox.WriteLine("Error deleting from Surface itm and SurfDef itm:  " + exA.Message, false);
                            }


                            // Offsets step by offsetDistance up to half the total width, and left
                            // offsets are stored as negatives. With offset 5 and width 50, the
                            // left rows are -5 through -25 and the right rows 5 through 25. The
                            // offsetDistance > 0 test skips both side loops when the offset is
                            // zero or negative, since the counter could otherwise never reach the
                            // limit.
                            for (double iLft = offsetDistance; offsetDistance > 0 && iLft <= totalDistanceLeftAndRight * .5; iLft = iLft + offsetDistance)
                            {
                                try
                                {
                                    // The route segment nearest the station point gives the local
                                    // direction. Its index is used against the first part of the
                                    // polyline only.
                                    var segIndex = GeometryEngine.Instance.NearestPoint(pRouteHorizontal, LocationPoint).SegmentIndex;

                                    var routeEnumerator = pRouteHorizontal.Parts.GetEnumerator();

                                    routeEnumerator.MoveNext();

                                    var routeSeg = routeEnumerator.Current[segIndex.Value];

                                    var lineSeg = LineBuilder.CreateLineSegment(routeSeg.StartCoordinate, routeSeg.EndCoordinate, pRouteHorizontal.SpatialReference);

                                    // The left loop adds 90 to the segment angle here and the
                                    // right loop adds 270, so the two sides are built from the
                                    // same segment at angles 180 apart.
                                    double myangLeft = GlobalFunctions.D2R(GlobalFunctions.R2D(lineSeg.Angle) + 90.0);

                                    var mapPoint = GeometryEngine.Instance.ConstructPointFromAngleDistance(LocationPoint, myangLeft, iLft, null);

                                    double rasterCellValue = GetRasterCellValue(raster, mapPoint);

                                    // A skipped sample writes no row and leaves dLastValue
                                    // unchanged.
                                    if (ignoreAdjacentValues && dLastValue == rasterCellValue)
                                    {
                                        continue;
                                    }

                                    rstCrossDef.AddNew(Type.Missing, Type.Missing);

                                    rstCrossDef.Fields["CSID"].Value = CSID;
                                    rstCrossDef.Fields["OFFSET"].Value = iLft * -1;

                                    if (!double.IsNaN(rasterCellValue))
                                        rstCrossDef.Fields["ELEVATION"].Value = rasterCellValue;
                                    else
                                    {
                                        rstCrossDef.Fields["ELEVATION"].Value = DBNull.Value;
                                    }

                                    rstCrossDef.Update(Type.Missing, Type.Missing);

                                    dLastValue = rasterCellValue;
                                }
                                catch (Exception exA)
                                {
                                    Globals.ProgressBox.WriteLine("Error deleting from Surface itm and SurfDef itm:  " + exA.Message, false);
                                }
                            }

                            for (double iRt = offsetDistance; offsetDistance > 0 && iRt <= totalDistanceLeftAndRight * .5; iRt = iRt + offsetDistance)
                            {
                                try
                                {
                                    var segIndex = GeometryEngine.Instance.NearestPoint(pRouteHorizontal, LocationPoint).SegmentIndex;

                                    var routeEnumerator = pRouteHorizontal.Parts.GetEnumerator();
                                    routeEnumerator.MoveNext();

                                    var routeSeg = routeEnumerator.Current[segIndex.Value];

                                    var lineSeg = LineBuilder.CreateLineSegment(routeSeg.StartCoordinate, routeSeg.EndCoordinate, pRouteHorizontal.SpatialReference);

                                    double myangRight = GlobalFunctions.D2R(GlobalFunctions.R2D(lineSeg.Angle) + 270.0);

                                    var mapPoint = GeometryEngine.Instance.ConstructPointFromAngleDistance(LocationPoint, myangRight, iRt, pRouteHorizontal.SpatialReference);

                                    double rasterCellValue = GetRasterCellValue(raster, mapPoint);

                                    if (ignoreAdjacentValues && dLastValue == rasterCellValue)
                                    {
                                        continue;
                                    }

                                    rstCrossDef.AddNew(Type.Missing, Type.Missing);

                                    rstCrossDef.Fields["CSID"].Value = CSID;
                                    rstCrossDef.Fields["OFFSET"].Value = iRt;

                                    if (!double.IsNaN(rasterCellValue))
                                        rstCrossDef.Fields["ELEVATION"].Value = rasterCellValue;
                                    else
                                    {
                                        rstCrossDef.Fields["ELEVATION"].Value = DBNull.Value;
                                    }

                                    rstCrossDef.Update(Type.Missing, Type.Missing);

                                    dLastValue = rasterCellValue;
                                }
                                catch (Exception exA)
                                {
                                    Globals.ProgressBox.WriteLine("Error deleting from Surface itm and SurfDef itm:  " + exA.Message, false);
                                }
                            }

                            // The progress value is the station distance, on the same scale as the
                            // route-length Max.
                            cps.Value = Convert.ToUInt32(Station);

                            // Cancellation is checked only after a whole station, centre and both
                            // sides, has been written.
                            if (cps.CancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }
                        }

                        // On a normal finish the recordsets and connection are closed inside the
                        // queued work. The State checks after the task then find them closed and
                        // skip them.
                        if (rstCrossDef.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            rstCrossDef.Close();
                        }

                        if (rstCrossSect.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            rstCrossSect.Close();
                        }

                        if (dbs.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            dbs.Close();
                        }

                        isErr = false;
                    });
                }
                catch (Exception exB)
                {
                    // Only exceptions that escape the queued work set isErr. Failures of single
                    // rows were logged inside the loop and do not count as errors.
                    isErr = true;
                    Globals.ProgressBox.WriteLine("Error Scanning DEM Values for Cross-Sections:  " + exB.Message, false);
                }

                pProgress.Hide();

                if (isErr)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error Creating Cross-Section Values.\n\nCheck the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // An error takes precedence over a cancellation when choosing the final
                    // message.
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Cancelled Creating Cross-Section Values.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Completed Creating Cross-Section Values.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("There was an issue scanning the data:  " + ex.Message, false);
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("There was an issue scanning the data:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OKCancel, MessageBoxImage.None);
            }

            // These closes cover an exception that escaped the queued work before its own closes
            // ran. The State checks skip objects that are already closed.
            if (rstCrossDef.State == (int)ObjectStateEnum.adStateOpen)
            {
                rstCrossDef.Close();
            }

            if (rstCrossSect.State == (int)ObjectStateEnum.adStateOpen)
            {
                rstCrossSect.Close();
            }

            if (dbs.State == (int)ObjectStateEnum.adStateOpen)
            {
                dbs.Close();
            }
        }
        catch (Exception exA)
        {
            Globals.ProgressBox.WriteLine("There was an issue scanning the data:  " + exA.Message, false);
        }

        try
        {
            // The grid is reloaded after a completed scan and after a logged failure, but the
            // early returns above skip it.
            CrossSection.LoadCrossSection(AID);
            GridViewCrossSections.ItemsSource = Globals.CrossSections;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void cmdClearCrossSections_Click(object sender, RoutedEventArgs e)
    {
        // Clears the in-memory cross-section collection and deletes this alignment's CrossSect
        // rows, but only after the user answers Yes.
        if (MessageBox.Show("Are you sure you want to clear all cross-section data for this alignment?", "Lightning NexGen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {
            try
            {
                Globals.CrossSections.Clear();
                GlobalFunctions.ExecuteCommand($"DELETE FROM [CrossSect] WHERE [AID] = {AID}", "");
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Maps a map coordinate to a pixel column and row, then reads band 0 there. Any failure gives
    /// NaN instead of an exception: a point off the raster, a null raster or location, a null pixel
    /// value, or a value that does not convert to double. The scan calls it inside QueuedTask.
    /// </summary>
    public double GetRasterCellValue(ArcGIS.Core.Data.Raster.Raster raster, MapPoint location)
    {
        double rasterval = double.NaN;

        try
        {
            // Item1 is passed as the column and Item2 as the row of the pixel to read.
            var XY = raster.MapToPixel(location.X, location.Y);
            var pixelBlock = raster.GetPixelValue(0, XY.Item1, XY.Item2);
            if (pixelBlock != null)
            {
                try
                {
                    return Convert.ToDouble(pixelBlock);
                }
                catch (Exception)
                {
                    return rasterval;
                }
            }

            return rasterval;
        }
        catch (Exception)
        {
            return rasterval;
        }
    }

    /// <summary>
    /// Fills the combo with the names of raster layers, and only once the window is loaded. Only
    /// the map's top-level layers are visited, so rasters inside group layers are left out.
    /// </summary>
    public void populateRasterLayers(ComboBoxEdit cbo, Map pmap)
    {
        try
        {
            if (IsLoaded)
            {
                cbo.Clear();
                for (int i = 0; i <= pmap.Layers.Count - 1; i++)
                {
                    var pLayer = pmap.Layers[i];
                    if (pLayer is RasterLayer)
                    {
                        // Only the name is stored. The scan finds the layer again by name and uses
                        // the first match, so two layers with the same name resolve to whichever
                        // is found first.
                        cbo.Items.Add(pLayer.Name);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void chkRightToLeft_Checked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Nothing is saved when GroupID is 0 or less.
            if (GroupID > 0)
            {
                // The stored flag is the inverse of the check box: checking it sets LeftToRight to
                // false.
                bool checkRightToLeft = !chkRightToLeft.IsChecked.Value;
                if (ShtGen.MyGroup != null)
                {
                    ShtGen.MyGroup.LeftToRight = checkRightToLeft;
                }

                // The bool is written into the SQL text as True or False, so a checked box gives
                // SET [LeftRight] = False.
                GlobalFunctions.ExecuteCommand($"UPDATE [Group] SET [LeftRight] = {checkRightToLeft} WHERE [GroupID] = {GroupID}", "");
            }
        }
        catch (Exception)
        {
        }
    }

    private void cmdSecondaryBOMAddField_Click(object sender, RoutedEventArgs e)
    {
    }

    private void cmdSecondaryBOMRemoveField_Click(object sender, RoutedEventArgs e)
    {
    }

    private void cmdSecondaryBOMClearCustomFields_Click(object sender, RoutedEventArgs e)
    {
    }

    private void cmdSecondaryBOMClearAllFields_Click(object sender, RoutedEventArgs e)
    {
    }
}
