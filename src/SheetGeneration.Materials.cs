/*
 * Builds the two inputs a sheet needs for its profile graph band and its materials band.
 * PrepareGraphData reads the graph settings from the nested controls of one tab and copies them
 * into a genGraphBand. GetMaterialsWithDefaults cuts the shared MaterialFunctions.MaterialList to
 * one tile's station range and appends the results to three caller-owned lists: pipe-category
 * linear materials with every gap filled by a default material, other linear materials clipped to
 * the tile, and point events. Neither method throws. Failures are reported through a message box,
 * where the graph method also returns null, or are written to Globals.ProgressBox.
 */
#pragma warning disable CS8509
#pragma warning disable CS8518
#pragma warning disable CA1416
#pragma warning disable CS8605
#region NameSpaces


using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Microsoft.VisualBasic.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;
#endregion

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        private genGraphBand PrepareGraphData(DXTabItem tab, Polyline pRouteH, Polyline pRouteS, Polyline pRouteE, Layout pPageLayout, int AID, bool bCenterGraphOnly, String sTabName, CIMLineSymbol MajorLineSymbol, CIMLineSymbol MinorLineSymbol, string formatStation)
        {
            // Created before the try so the filled object can be returned after it; the catch
            // below returns null instead, so callers must check for null.
            var oGraphBandData = new genGraphBand();

            try
            {
                // Walks a fixed control tree: the tab's ScrollViewer content is a StackPanel, its
                // third child is a StackPanel, that panel's fourth child is another StackPanel,
                // and that panel's second child is the surface list. Any change to the tab's
                // layout makes one of these casts throw, and the outer catch then returns null.
                ListBoxEdit lstbxItems = (ListBoxEdit)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((ContentControl)tab).Content).Content).Children[2]).Children[3]).Children[1];

                SpinEdit spnVScale = null;
                // Each lookup has its own try so the message names the control that failed. The
                // variable then stays null, and reading its Value or IsChecked below throws, so a
                // missing control produces a second, general message and a null result.
                try { spnVScale = GetSpinEditVScale_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Vertical Scale control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spn2DSpacing = null;
                try { spn2DSpacing = GetSpinEditHorizSpacing_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting 2D Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spnVertSpacing = null;
                try { spnVertSpacing = GetSpinEditVertSpacing_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Vertical Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spnMinor2DLines = null;
                try { spnMinor2DLines = GetSpinEditMinorHorizLines_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Minor 2D Lines control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spnMinorVertLines = null;
                try { spnMinorVertLines = GetSpinEditMinorVertLines_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Minor Vertical Lines control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spnBottomValue = null;
                try { spnBottomValue = GetSpinEditBottomValue_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Bottom Value control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                SpinEdit spnOffsetPercentage = null;
                try { spnOffsetPercentage = GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Offset Percentage control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkConstantRange = null;
                try { chkConstantRange = GetCheckEditConstantRange_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Constant Range CheckBox control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkInvertYAxis = null;
                try { chkInvertYAxis = GetCheckEditInvertYAxis_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Invert Y Axis control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkTopStations = null;
                try { chkTopStations = GetCheckEditTopStations_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Bottom Stations checkbox  control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkBottomStations = null;
                try { chkBottomStations = GetCheckEditBottomStations_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Top Station checkbox control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkValuesOnLeft = null;
                try { chkValuesOnLeft = GetCheckEditValuesOnLeft_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Bottom Stations checkbox  control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                CheckEdit chkValuesOnRight = null;
                try { chkValuesOnRight = GetCheckEditValuesOnRight_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Bottom Stations checkbox  control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }
                ComboBoxEdit cmbBoxBands = null;
                try { cmbBoxBands = GetComboBoxEdit_From_lstbxSurfaces(lstbxItems); } catch (Exception) { MessageBox.Show("Error getting Graph Band Selection control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error); }

                // Each selected list item carries its Surface in Tag. The surfaces are collected
                // in the order SelectedItems returns them; if nothing is selected, the list is
                // empty.
                List<Surface> lstFTSurfaceSelections = new List<Surface>();
                foreach (var item in lstbxItems.SelectedItems)
                {
                    lstFTSurfaceSelections.Add((Surface)((ListBoxEditItem)item).Tag);
                }

                // Decimal places for labels come from the text of the horizontal spacing.
                // InvariantCulture keeps '.' as the separator whatever the user's locale. Example:
                // 2.5 gives "2.5", so 1 place; 0.25 gives 2 places; 100 has no '.', so the count
                // stays 0.
                int iDecimalPlaces = 0;
                if (spn2DSpacing.Value.ToString(CultureInfo.InvariantCulture).IndexOfAny(".".ToCharArray()) > -1)
                {
                    iDecimalPlaces = spn2DSpacing.Value.ToString(CultureInfo.InvariantCulture).Split(".")[1].Length;
                }

                oGraphBandData.sTabName = sTabName;
                oGraphBandData.lstFTSurface = lstFTSurfaceSelections;
                oGraphBandData.dHorizSpacing = (Double)spn2DSpacing.Value;
                oGraphBandData.dVertSpacing = (Double)spnVertSpacing.Value;
                oGraphBandData.iMinorHorizontalLines = (Int32)spnMinor2DLines.Value;
                oGraphBandData.iMinorVerticalLines = (Int32)spnMinorVertLines.Value;
                // IsChecked is a nullable bool. Casting it throws when the box is indeterminate,
                // and that lands in the outer catch.
                oGraphBandData.bFlipData = (Boolean)chkInvertYAxis.IsChecked;
                oGraphBandData.dVerticalScale = (Double)spnVScale.Value;
                oGraphBandData.dOffsetPercentage = (Double)spnOffsetPercentage.Value;
                oGraphBandData.iDecimalPlaces = iDecimalPlaces;
                oGraphBandData.bCenterGraphOnly = bCenterGraphOnly;
                oGraphBandData.bConstantRange = (Boolean)chkConstantRange.IsChecked;
                oGraphBandData.dBottomValue = (Double)spnBottomValue.Value;
                oGraphBandData.sFormatStation = formatStation;
                // The band combo must hold a Band item. With no selection, this line throws and
                // the method returns null.
                oGraphBandData.sBand = ((Band)cmbBoxBands.SelectedItem).BandName;
                oGraphBandData.bLabelsOnLeft = (Boolean)chkValuesOnLeft.IsChecked;
                oGraphBandData.bLabelsOnRight = (Boolean)chkValuesOnRight.IsChecked;
                oGraphBandData.bStationsOnTop = (Boolean)chkTopStations.IsChecked;
                oGraphBandData.bStationsOnBottom = (Boolean)chkBottomStations.IsChecked;
                oGraphBandData.MinorLinesSymbol = MinorLineSymbol;
                oGraphBandData.MajorLinesSymbol = MajorLineSymbol;
            }
            catch (Exception exc)
            {
                // Every failure after the control lookups ends here. The partly filled object is
                // discarded and null goes back to the caller.
                MessageBox.Show("Error preparing graph band: " + exc.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            return oGraphBandData;
        }

        /// <summary>
        /// Gets materials and populates the three material lists for a given tile.
        /// </summary>
        private void GetMaterialsWithDefaults(Tile pTile, Int32 iDefaultMaterial, Polyline pRouteEquation,
                                              Polyline pRouteSlope, Polyline pRouteHorizontal,
                                              ref List<BOMPageData> lstPipeLineMaterials,
                                              ref List<BOMPageData> lstNonPipeLineMaterials,
                                              ref List<BOMPageData> lstPointMaterials)
        {
            // The three lists are only appended to, never cleared. Entries from earlier calls stay
            // ahead of this tile's entries.
            try
            {
                // Pipe-category entries are built by moving a cursor along the tile. The cursor
                // starts at the tile's begin station, and every entry begins where the previous
                // one ended.
                var dFirstBegSta = pTile.dBeginStation;

                // The default material fills gaps in pipe coverage. If no description has this
                // key, the result is null, and the category filters below throw when ToList runs.
                // The final catch then logs Error 103 and all three lists get nothing.
                var pMatDescrip = (from x in MaterialFunctions.MaterialDescriptionList where x.MatKey == iDefaultMaterial select x).FirstOrDefault();
                // Keeps linear materials (MatEVENT 0) that are included in the band and have
                // positive length. Sorting by BegSta lets the loops below stop at the first
                // material that starts past the tile.
                var pMaterials = MaterialFunctions.MaterialList.Where(x => x.MaterialDescription.MaterialCategory.MatEVENT == 0).Where(x => x.MaterialDescription.MaterialCategory.IncludeInBand == true).Where(x => x.BegSta < x.EndSta).OrderBy(M => M.BegSta);
                // The pipe category means the category of the default material. The next query
                // takes every other category. Both queries are deferred and run only at ToList, so
                // they keep the BegSta order.
                var pPipeCatMaterials = pMaterials.Where(D => D.MaterialDescription.MaterialCategory.MatEVENT == 0).Where(D => D.MaterialDescription.MaterialCategory.MatCategory == pMatDescrip.MaterialCategory.MatCategory).Where(D => D.MaterialDescription.MaterialCategory.IncludeInBand == true).Where(D => D.BegSta < D.EndSta);
                var pNonPipeCatMaterials = pMaterials.Where(D => D.MaterialDescription.MaterialCategory.MatEVENT == 0).Where(D => D.MaterialDescription.MaterialCategory.MatCategory != pMatDescrip.MaterialCategory.MatCategory).Where(D => D.MaterialDescription.MaterialCategory.IncludeInBand == true).Where(D => D.BegSta < D.EndSta);

                List<Material> pPipeLineMat = pPipeCatMaterials.ToList();
                List<Material> pNonPipeLineMat = pNonPipeCatMaterials.ToList();

                // The slope and equation cursors move in step with the station cursor, so a filler
                // entry can start with matching slope and equation values. All comparisons round
                // to one decimal, so 150.04 and 150.0 count as the same station.
                var dNextBegSta = dFirstBegSta;
                var dNextBegSlopeSta = pTile.dBeginSlopeStation;
                var dNextBegEquationSta = pTile.dBeginEquationStation;

                #region //Get Pipe Line Materials (pipe categories only)//

                foreach (var pPipeMat in pPipeLineMat)
                {
                    // A material that ends before the cursor is already covered or lies before the
                    // tile. Example: cursor 100 and material 20–80 is skipped.
                    if (Math.Round(pPipeMat.EndSta, 1) < Math.Round(dNextBegSta, 1))
                    {
                        continue;
                    }

                    // The list is sorted by start station, so once one material starts at or after
                    // the tile end, no later one can reach into the tile.
                    if (Math.Round(pPipeMat.BegSta, 1) >= Math.Round(pTile.dEndStation, 1))
                    {
                        break;
                    }
                    else if (Math.Round(pPipeMat.BegSta, 1) <= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) >= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) < Math.Round(pTile.dEndStation, 1))
                    {
                        BOMPageData pMaterialX = new BOMPageData()
                        {
                            MaterialDescription = pPipeMat.MaterialDescription,
                            MID = pPipeMat.MID,
                            AID = pPipeMat.AID,
                            BegSta = Math.Round(pTile.dBeginStation, 1),
                            BegSlopeSta = Math.Round(pTile.dBeginSlopeStation, 1),
                            BegEquationSta = Math.Round(pTile.dBeginEquationStation, 1),
                            EndSta = Math.Round(pPipeMat.EndSta, 1),
                            EndSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1),
                            EndEquationSta = Math.Round(pPipeMat.EndEquationSta, 1)
                        };
                        lstPipeLineMaterials.Add(pMaterialX);

                        dNextBegSta = Math.Round(pMaterialX.EndSta, 1);
                        dNextBegSlopeSta = Math.Round(pMaterialX.EndSlopeSta, 1);
                        dNextBegEquationSta = Math.Round(pMaterialX.EndEquationSta, 1);
                    }
                    else
                    {
                        // Only a material starting at or before the cursor, while the cursor is
                        // still inside the tile, can continue the coverage without a gap.
                        if (Math.Round(pPipeMat.BegSta, 1) <= Math.Round(dNextBegSta, 1) && Math.Round(dNextBegSta, 1) < Math.Round(pTile.dEndStation, 1))
                        {
                            // The material abuts the cursor exactly and is appended with its own
                            // end, which is not clipped to the tile end. Example: cursor 150 and
                            // material 150–180 give 150–180, and the cursor moves to 180.
                            if (Math.Round(dNextBegSta, 1) == Math.Round(pPipeMat.BegSta, 1))
                            {
                                BOMPageData pMaterialX = new BOMPageData()
                                {
                                    MaterialDescription = pPipeMat.MaterialDescription,
                                    MID = pPipeMat.MID,
                                    AID = pPipeMat.AID,
                                    BegSta = Math.Round(dNextBegSta, 1),
                                    BegSlopeSta = Math.Round(dNextBegSlopeSta, 1),
                                    BegEquationSta = Math.Round(dNextBegEquationSta, 1),
                                    EndSta = Math.Round(pPipeMat.EndSta, 1),
                                    EndSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1),
                                    EndEquationSta = Math.Round(pPipeMat.EndEquationSta, 1)
                                };
                                lstPipeLineMaterials.Add(pMaterialX);

                                dNextBegSta = Math.Round(pPipeMat.EndSta, 1);
                                dNextBegSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1);
                                dNextBegEquationSta = Math.Round(pPipeMat.EndEquationSta, 1);

                                continue;
                            }
                        }

                        // The material starts at or after the cursor and runs past the tile end,
                        // so it closes the tile. Example: cursor 150, tile end 200 and material
                        // 170–260 give a default 150–170, then the material 170–200, with the
                        // cursor at 200. The next material then starts at or after 200 and the
                        // loop breaks.
                        if (Math.Round(pPipeMat.BegSta, 1) >= Math.Round(dNextBegSta, 1) && Math.Round(pPipeMat.EndSta, 1) >= Math.Round(pTile.dEndStation, 1))
                        {
                            if (Math.Round(pPipeMat.BegSta, 1) > Math.Round(dNextBegSta, 1))
                            {
                                // The filler entry has no MID. Its end equation station is the
                                // route measure at the material's rounded begin station on the
                                // equation route, not a value stored on the material.
                                BOMPageData pMaterialPrevious = new BOMPageData()
                                {
                                    MaterialDescription = pMatDescrip,
                                    AID = pPipeMat.AID,
                                    BegSta = Math.Round(dNextBegSta, 1),
                                    BegSlopeSta = Math.Round(dNextBegSlopeSta, 1),
                                    BegEquationSta = Math.Round(dNextBegEquationSta, 1),
                                    EndSta = Math.Round(pPipeMat.BegSta, 1),
                                    EndSlopeSta = Math.Round(pPipeMat.BegSlopeSta, 1),
                                    EndEquationSta = Math.Round(GlobalFunctions.GetMeasureAtDistance(Math.Round(pPipeMat.BegSta, 1), pRouteEquation), 1)
                                };
                                lstPipeLineMaterials.Add(pMaterialPrevious);

                                dNextBegSta = Math.Round(pMaterialPrevious.EndSta, 1);
                                dNextBegSlopeSta = Math.Round(pMaterialPrevious.EndSlopeSta, 1);
                                dNextBegEquationSta = Math.Round(pMaterialPrevious.EndEquationSta, 1);
                            }

                            // Starts at the cursor, which is either the filler's end or the
                            // material's start. It ends at the tile's end stations, so nothing
                            // past the tile is kept.
                            BOMPageData pLastMaterial = new BOMPageData()
                            {
                                MaterialDescription = pPipeMat.MaterialDescription,
                                MID = pPipeMat.MID,
                                AID = pPipeMat.AID,
                                BegSta = Math.Round(dNextBegSta, 1),
                                BegSlopeSta = Math.Round(dNextBegSlopeSta, 1),
                                BegEquationSta = Math.Round(dNextBegEquationSta, 1),
                                EndSta = Math.Round(pTile.dEndStation, 1),
                                EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                                EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                            };
                            lstPipeLineMaterials.Add(pLastMaterial);

                            dNextBegSta = Math.Round(pTile.dEndStation, 1);
                            dNextBegSlopeSta = Math.Round(pTile.dEndSlopeStation, 1);
                            dNextBegEquationSta = Math.Round(pTile.dEndEquationStation, 1);
                        }
                        else if (Math.Round(pPipeMat.BegSta) <= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) >= Math.Round(pTile.dEndStation, 1))
                        {
                            BOMPageData pMaterialX = new BOMPageData()
                            {
                                MaterialDescription = pPipeMat.MaterialDescription,
                                MID = pPipeMat.MID,
                                AID = pPipeMat.AID,
                                BegSta = Math.Round(pTile.dBeginStation, 1),
                                EndSta = Math.Round(pTile.dEndStation, 1),
                                BegSlopeSta = Math.Round(pTile.dBeginSlopeStation, 1),
                                EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                                BegEquationSta = Math.Round(pTile.dBeginEquationStation, 1),
                                EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                            };
                            lstPipeLineMaterials.Add(pMaterialX);

                            dNextBegSta = Math.Round(pTile.dEndStation, 1);
                            dNextBegSlopeSta = Math.Round(pTile.dEndSlopeStation, 1);
                            dNextBegEquationSta = Math.Round(pTile.dEndEquationStation, 1);
                        }
                        else if (Math.Round(pPipeMat.BegSta, 1) > Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) <= Math.Round(pTile.dEndStation, 1))
                        {
                            if (Math.Round(pPipeMat.BegSta, 1) > Math.Round(dNextBegSta, 1))
                            {
                                // This filler's end equation station comes from the material's own
                                // BegEquationSta. The cursor is not moved here because the
                                // material entry right after it sets the cursor to the material's
                                // end.
                                BOMPageData pMaterialPrevious = new BOMPageData()
                                {
                                    MaterialDescription = pMatDescrip,
                                    AID = pPipeMat.AID,
                                    BegSta = Math.Round(dNextBegSta, 1),
                                    BegSlopeSta = Math.Round(dNextBegSlopeSta, 1),
                                    BegEquationSta = Math.Round(dNextBegEquationSta, 1),
                                    EndSta = Math.Round(pPipeMat.BegSta, 1),
                                    EndSlopeSta = Math.Round(pPipeMat.BegSlopeSta, 1),
                                    EndEquationSta = Math.Round(pPipeMat.BegEquationSta, 1)
                                };
                                lstPipeLineMaterials.Add(pMaterialPrevious);
                            }

                            BOMPageData pMaterialX = new BOMPageData()
                            {
                                MaterialDescription = pPipeMat.MaterialDescription,
                                MID = pPipeMat.MID,
                                AID = pPipeMat.AID,
                                BegSta = Math.Round(pPipeMat.BegSta, 1),
                                BegSlopeSta = Math.Round(pPipeMat.BegSlopeSta, 1),
                                BegEquationSta = Math.Round(pPipeMat.BegEquationSta, 1),
                                EndSta = Math.Round(pPipeMat.EndSta, 1),
                                EndSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1),
                                EndEquationSta = Math.Round(pPipeMat.EndEquationSta, 1)
                            };
                            lstPipeLineMaterials.Add(pMaterialX);

                            dNextBegSta = Math.Round(pPipeMat.EndSta, 1);
                            dNextBegSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1);
                            dNextBegEquationSta = Math.Round(pPipeMat.EndEquationSta, 1);
                        }
                    }
                }

                // Fills the tail of the tile after the last pipe-category material. It runs only
                // if something was added and the cursor stopped past the tile begin but short of
                // its end. Example: cursor 160 and tile end 200 add a default 160–200.
                if (dNextBegSta > pTile.dBeginStation && Math.Round(dNextBegSta, 1) < Math.Round(pTile.dEndStation, 1) && lstPipeLineMaterials.Count > 0)
                {
                    BOMPageData pLastMaterial = new BOMPageData()
                    {
                        MaterialDescription = pMatDescrip,
                        BegSta = Math.Round(dNextBegSta, 1),
                        BegSlopeSta = Math.Round(dNextBegSlopeSta, 1),
                        BegEquationSta = Math.Round(dNextBegEquationSta, 1),
                        EndSta = Math.Round(pTile.dEndStation, 1),
                        EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                        EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                    };

                    dNextBegSta = Math.Round(pLastMaterial.EndSta, 1);
                    dNextBegSlopeSta = Math.Round(pLastMaterial.EndSlopeSta, 1);
                    dNextBegEquationSta = Math.Round(pLastMaterial.EndEquationSta, 1);

                    lstPipeLineMaterials.Add(pLastMaterial);
                }

                // No pipe-category material reached the tile, so the whole tile becomes one
                // default entry. Its BegSta and EndSta are rounded to whole stations, while slope
                // and equation stations keep one decimal. Any exception here is swallowed and the
                // list stays empty.
                if (lstPipeLineMaterials.Count == 0)
                {
                    try
                    {
                        BOMPageData pLastMaterial = new BOMPageData()
                        {
                            MaterialDescription = pMatDescrip,
                            BegSta = Math.Round(pTile.dBeginStation),
                            BegSlopeSta = Math.Round(pTile.dBeginSlopeStation, 1),
                            BegEquationSta = Math.Round(pTile.dBeginEquationStation, 1),
                            EndSta = Math.Round(pTile.dEndStation),
                            EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                            EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                        };
                        lstPipeLineMaterials.Add(pLastMaterial);
                    }
                    catch (Exception)
                    { }
                }

                Globals.ProgressBox.WriteLine($"Pipe category materials: {lstPipeLineMaterials.Count}", false);

                #endregion
                #region //Get Non Pipe Line Materials (non-pipe categories)

                // Other-category materials use no cursor and no gap filling. Overlapping materials
                // each get their own entry, clipped to the tile, and the entries carry no MID or
                // AID.
                foreach (Material pPipeMat in pNonPipeLineMat)
                {
                    // This uses the same sorted-order stop as the pipe loop: the first material
                    // starting at or past the tile end ends the scan.
                    if (Math.Round(pPipeMat.BegSta, 1) >= Math.Round(pTile.dEndStation, 1))
                    {
                        break;
                    }

                    if (Math.Round(pPipeMat.EndSta, 1) < Math.Round(pTile.dBeginStation, 1))
                    {
                        continue;
                    }

                    // The branches are tested in order, so a material exactly matching the tile,
                    // such as 100–200 on tile 100–200, takes this first, unclipped branch.
                    if (Math.Round(pPipeMat.BegSta, 1) >= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) <= Math.Round(pTile.dEndStation))
                    {
                        BOMPageData pNonPipeMat = new BOMPageData()
                        {
                            MaterialDescription = pPipeMat.MaterialDescription,
                            BegSta = Math.Round(pPipeMat.BegSta, 1),
                            BegSlopeSta = Math.Round(pPipeMat.BegSlopeSta, 1),
                            BegEquationSta = Math.Round(pPipeMat.BegEquationSta, 1),
                            EndSta = Math.Round(pPipeMat.EndSta, 1),
                            EndSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1),
                            EndEquationSta = Math.Round(pPipeMat.EndEquationSta, 1)
                        };
                        lstNonPipeLineMaterials.Add(pNonPipeMat);
                    }
                    else if (Math.Round(pPipeMat.BegSta, 1) <= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) <= Math.Round(pTile.dEndStation, 1))
                    {
                        BOMPageData pNonPipeMat = new BOMPageData()
                        {
                            MaterialDescription = pPipeMat.MaterialDescription,
                            BegSta = Math.Round(pTile.dBeginStation, 1),
                            BegSlopeSta = Math.Round(pTile.dBeginSlopeStation, 1),
                            BegEquationSta = Math.Round(pTile.dBeginEquationStation, 1),
                            EndSta = Math.Round(pPipeMat.EndSta, 1),
                            EndEquationSta = Math.Round(pPipeMat.EndEquationSta, 1),
                            EndSlopeSta = Math.Round(pPipeMat.EndSlopeSta, 1)
                        };
                        lstNonPipeLineMaterials.Add(pNonPipeMat);
                    }
                    else if (Math.Round(pPipeMat.BegSta, 1) >= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) >= Math.Round(pTile.dEndStation))
                    {
                        BOMPageData pNonPipeMat = new BOMPageData()
                        {
                            MaterialDescription = pPipeMat.MaterialDescription,
                            BegSta = Math.Round(pPipeMat.BegSta, 1),
                            BegSlopeSta = Math.Round(pPipeMat.BegSlopeSta, 1),
                            BegEquationSta = Math.Round(pPipeMat.BegEquationSta, 1),
                            EndSta = Math.Round(pTile.dEndStation, 1),
                            EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                            EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                        };
                        lstNonPipeLineMaterials.Add(pNonPipeMat);
                    }
                    else if (Math.Round(pPipeMat.BegSta, 1) <= Math.Round(pTile.dBeginStation, 1) && Math.Round(pPipeMat.EndSta, 1) >= Math.Round(pTile.dEndStation))
                    {
                        BOMPageData pNonPipeMat = new BOMPageData()
                        {
                            MaterialDescription = pPipeMat.MaterialDescription,
                            BegSta = Math.Round(pTile.dBeginStation, 1),
                            BegSlopeSta = Math.Round(pTile.dBeginSlopeStation, 1),
                            BegEquationSta = Math.Round(pTile.dBeginEquationStation, 1),
                            EndSta = Math.Round(pTile.dEndStation),
                            EndSlopeSta = Math.Round(pTile.dEndSlopeStation, 1),
                            EndEquationSta = Math.Round(pTile.dEndEquationStation, 1)
                        };
                        lstNonPipeLineMaterials.Add(pNonPipeMat);
                    }
                }
                #endregion
                #region //Get Point Event Materials//

                // Point events (MatEVENT 1) are taken from the full list without the IncludeInBand
                // filter, sorted by BegSta so the scan can stop early.
                List<Material> pPointMaterials1 = (from M in MaterialFunctions.MaterialList where M.MaterialDescription.MaterialCategory.MatEVENT == 1 orderby M.BegSta select M).ToList();

                foreach (Material pPointMaterial in pPointMaterials1)
                {
                    // The tests use unrounded stations. A point strictly after the tile begin and
                    // at or before the tile end is kept, so on tile 100–200 a point at 100 is left
                    // out and one at 200 is included.
                    if (pPointMaterial.BegSta > pTile.dBeginStation)
                    {
                        if (pPointMaterial.BegSta > pTile.dEndStation)
                        {
                            // The list is sorted, so the first point past the tile end means no
                            // later point can fall inside the tile.
                            break;
                        }
                        else
                        {
                            // A point entry copies the material's own begin and end stations,
                            // rounded to one decimal. It has no MID or AID.
                            BOMPageData tFullMaterialX = new BOMPageData
                            {
                                MaterialDescription = pPointMaterial.MaterialDescription,
                                BegSta = Math.Round(pPointMaterial.BegSta, 1),
                                EndSta = Math.Round(pPointMaterial.EndSta, 1),
                                BegSlopeSta = Math.Round(pPointMaterial.BegSlopeSta, 1),
                                EndSlopeSta = Math.Round(pPointMaterial.EndSlopeSta, 1),
                                BegEquationSta = Math.Round(pPointMaterial.BegEquationSta, 1),
                                EndEquationSta = Math.Round(pPointMaterial.EndEquationSta, 1),
                            };

                            lstPointMaterials.Add(tFullMaterialX);
                        }
                    }
                }
                // Reports the final counts after all three passes. The pipe count matches the one
                // written after the pipe pass because later passes never add to that list.
                Globals.ProgressBox.WriteLine($"Pipe Category Linear Materials: {lstPipeLineMaterials.Count}", false);
                Globals.ProgressBox.WriteLine($"Non-Pipe Category Linear Materials: {lstNonPipeLineMaterials.Count}", false);
                Globals.ProgressBox.WriteLine($"Point Materials: {lstPointMaterials.Count}", false);
                #endregion
            }
            catch (Exception exc)
            {
                // Any exception is only logged. The lists keep whatever was appended before the
                // failure, and the caller gets no other signal.
                Globals.ProgressBox.WriteLine("Error 103: Error Populating Material Table for Materials Band: " + exc.Message, false);
            }
        }
    }
}
