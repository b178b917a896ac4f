/*
 * Validates every setting in the alignment sheet generation window before sheets can be produced,
 * sorting problems into blocking entries in RequirementEntries and advisory entries in
 * WarningEntries. CheckRequirements clears both lists and confirms that a sheet group exists. It
 * then checks the band, text style, crossing layer, profile, table, symbol and export controls in
 * turn. Last, it rebuilds the lstPages field from the page selection and inspects the output
 * folder and the files about to be written. The ready indicator is shown and cmdCutSheets enabled
 * only when RequirementEntries ends up empty, so warnings never block. The clear button only
 * blanks the output folder text box.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Reads the window's controls and writes its results into the shared RequirementEntries,
        /// WarningEntries and lstPages fields, then sets the ready panel and cmdCutSheets from
        /// them. Most checks treat a SelectedIndex of -1 as nothing chosen. Checkboxes are compared
        /// with true or false, so an indeterminate checkbox counts as neither checked nor
        /// unchecked. The refresh button is shown only while requirements remain.
        /// </summary>
        private void CheckRequirements()
        {
            // Any exception not caught by the inner handlers lands in the catch at the end, which
            // writes it to the progress box. In that case the ready indicators hidden below stay
            // hidden, and cmdCutSheets keeps whatever enabled state it had before.
            try
            {
                // Hidden up front so the window never shows ready after a failed check; the branch
                // at the end turns them back on only when no requirement was found.
                this.vwLightningBolt.Visibility = Visibility.Hidden;
                this.txbReady.Visibility = Visibility.Hidden;

                // Both lists are rebuilt from scratch on each call, so entries from an earlier
                // check never linger after the user fixes a setting.
                RequirementEntries.Clear(); //List of Required items 
                WarningEntries.Clear(); //List of Warnings (not required)

                // A missing ShtGen and a ShtGen without MyGroup give the same single requirement.
                // Either case skips every other check, including the page list, so lstPages keeps
                // whatever the previous call left in it.
                if (this.ShtGen == null)
                {
                    RequirementEntries.Add(new LogEntry { Message = "THERE IS NO SHEET GROUP.  IMPORT OR GENERATE TILES. (Sheet Group)" });
                }
                else if (this.ShtGen.MyGroup == null)
                {
                    RequirementEntries.Add(new LogEntry { Message = "THERE IS NO SHEET GROUP.  IMPORT OR GENERATE TILES. (Sheet Group)" });
                }
                else
                {
                    // The non-short-circuit & evaluates both sides; with bool operands the result
                    // matches &&. The ownership band is required only when ownership drawing is
                    // on.
                    if (cboOwnershipBand.SelectedIndex == -1 & chkDrawOwnership.IsChecked == true)
                        RequirementEntries.Add(new LogEntry { Message = "THE OWNERSHIP BAND HAS NOT BEEN SET. (Ownership)" }); //Key
                    if (cboDOCBand.SelectedIndex == -1 & chkShowDOC.IsChecked == true)
                        RequirementEntries.Add(new LogEntry { Message = "THE DEPTH OF COVER BAND HAS NOT BEEN SET. (Depth of Cover Band)" }); //Key
                    // The stationing band matters only when PIs are drawn, so an unchecked box
                    // skips this check entirely.
                    if (chkDrawPIs.IsChecked == true)
                    {
                        if (cboStationBand.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE STATIONING BAND HAS NOT BEEN SET. UNCHECK DRAW STATION TABLE OR CHOOSE A BAND (PI Options and Key Map)"
                            }); //Key
                    }

                    // Each band and text style from here down is only required when the feature
                    // that uses it is switched on.
                    if (chkDrawMaterials.IsChecked == true)
                        if (cboMaterialsBand.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE MATERIALS BAND HAS NOT BEEN SET. (Materials Band)" }); //Key
                    // The profile band is needed only when the profile is drawn; the surface data
                    // behind the profile is checked further down.
                    if (chkProfDrawProfile.IsChecked == true)
                        if (cboProfileBand.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE PROFILE BAND HAS NOT BEEN SET. (Profile Band)" }); //Key
                    // Showing depth of cover needs its own text style, in addition to the band
                    // checked above.
                    if (chkShowDOC.IsChecked == true)
                        if (cboTextStyleDOC.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE TEXT STYLE FOR THE DEPTH OF COVER BAND HAS NOT BEEN SET. (Depth of Cover)" }); //Key
                    if (chkDrawOwnership.IsChecked == true)
                        if (cboTextStyleOwnershipDistance.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE TEXT STYLE FOR THE OWNERSHIP BAND HAS NOT BEEN SET. (Ownership)" }); //Key
                    // Unlike its neighbours, the match line text style is required whatever
                    // checkboxes are set.
                    if (cboTextStyleMatchLines.SelectedIndex == -1)
                        RequirementEntries.Add(new LogEntry { Message = "THE TEXT STYLE FOR THE MATCH LINES IS NOT SET. (North Arrow & Match Lines)" }); //Key
                    if (chkDrawPIs.IsChecked == true)
                        if (cboTextStyleStations.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE TEXT STYLE FOR ALL STATIONS HAS NOT BEEN SET. (Text Styles)" }); //Key
                    // Showing depth of cover needs both the top and the bottom of pipe surface
                    // combos set; each missing one adds its own entry.
                    if (chkShowDOC.IsChecked == true)
                    {
                        if (cboTopSurface.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "THE TOP OF PIPE SURFACE FOR THE DOC HAS NOT BEEN SET. (Depth of Cover)" }); //Key
                        if (cboBottomSurface.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            { Message = "THE BOTTOM OF PIPE SURFACE FOR THE DOC BAND HAS NOT BEEN SET. (Depth of Cover)" }); //Key
                    }
                    // An empty ownership list is allowed, so it is logged as a warning rather than
                    // a requirement.
                    if (chkDrawOwnership.IsChecked == true)
                    {
                        if (lstbxOwnershipBand.Items.Count == 0)
                            WarningEntries.Add(new LogEntry { Message = "THE OWNERSHIP BAND HAS NO CONTENT. (Ownership)" });
                    }


                    // Each tab in npCrossingLayers is one crossing or event layer. Its header text
                    // names the layer in messages, and its content is the ucCrossingLayer whose
                    // controls are checked.
                    foreach (PageViewItem pve in npCrossingLayers.Items)
                    {
                        // Per-layer guard: a failed cast or unboxing abandons the rest of this
                        // layer's checks without a message. Entries already added for the layer
                        // are kept, and the loop moves on to the next tab.
                        try
                        {
                            string sCLName = ((TextBlock)pve.Header).Text;

                            ucCrossingLayer uc = (ucCrossingLayer)pve.Content;

                            if (uc.cboBand.SelectedIndex == -1)
                                RequirementEntries.Add(new LogEntry
                                {
                                    Message = "THE BAND FOR THE CROSSINGS/EVENT LAYER \"" + sCLName +
                                    "\" IS NOT SET. (Crossings / Events)"
                                });
                            // Band, layer and text style are required for every crossing layer
                            // regardless of its type.
                            if (uc.cboLayer.SelectedIndex == -1) //Crossing Layer
                                RequirementEntries.Add(new LogEntry
                                {
                                    Message = "THE LAYER FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                    "\" IS NOT SET. (Crossings / Events)"
                                });
                            if (uc.cboTextStyle.SelectedIndex == -1)
                                RequirementEntries.Add(new LogEntry
                                {
                                    Message = "THE TEXT STYLE FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                    "\" IS NOT SET. (Crossings / Events)"
                                });

                            // Unboxing EditValue throws when no type is picked. The per-layer
                            // handler catches this, which ends this layer's checks here.
                            CrossingLayerType thisType = (CrossingLayerType)uc.cboCLType.EditValue;

                            // Defaults to NoSymbol when the symbol type combo is empty, so such a
                            // layer needs no symbol.
                            SymbolType symbolType = SymbolType.NoSymbol;
                            if (uc.cboSymbolType.EditValue != null)
                                symbolType = (SymbolType)uc.cboSymbolType.EditValue;

                            // A symbol must be chosen only when the symbol type says to take it
                            // from the key.
                            if (symbolType == SymbolType.UseFromKey)
                            {
                                if (uc.cboSymbol.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE CROSSING/EVENT LAYER \"" + sCLName + "\" MUST HAVE A SYMBOL SELECTED. (Crossings / Events)"
                                    });
                            }

                            // Only the two event types need a route ID field; Point and Polyline
                            // layers skip this check.
                            if (thisType == CrossingLayerType.LineEvent ||
                                thisType == CrossingLayerType.PointEvent)
                            {
                                if (uc.cboRouteEventID.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" MUST HAVE A ROUTE ID FIELD SELECTED. (Crossings / Events)"
                                    });
                            }

                            // Collects the chosen description fields by walking the list's
                            // controls. Each ListBoxItem holds a StackPanel whose children are
                            // StackPanels of controls, and every ComboBoxEdit with a selection
                            // contributes its item text. For example, two rows where only one
                            // combo has a pick give a count of 1 and no message. A layout that
                            // doesn't match these casts throws into the per-layer handler.
                            List<string> lstDescriptionFields = new List<string>();
                            foreach (var obj in uc.lstbxDescriptionFields.Items)
                            {
                                // Each cast here assumes that row layout; a row shaped differently
                                // throws and ends this layer's checks.
                                ListBoxItem lbi = (ListBoxItem)obj;
                                StackPanel sp = (StackPanel)lbi.Content;
                                foreach (var obj2 in sp.Children)
                                {
                                    StackPanel sp2 = (StackPanel)obj2;
                                    foreach (UIElement ctrl in sp2.Children)
                                    {
                                        // Controls other than ComboBoxEdit in a row are skipped.
                                        if (ctrl is ComboBoxEdit)
                                        {
                                            ComboBoxEdit cbo = (ComboBoxEdit)ctrl;
                                            if (cbo.SelectedIndex > -1)
                                            {
                                                // Only the list's count is used below; the field
                                                // texts themselves are not examined.
                                                lstDescriptionFields.Add(cbo.SelectedItem.ToString());
                                            }
                                        }
                                    }
                                }
                            }

                            // At least one description field must be chosen for every layer,
                            // whatever its type.
                            if (lstDescriptionFields.Count == 0)
                                RequirementEntries.Add(new LogEntry
                                {
                                    Message = "THE CROSSING/EVENT LAYER \"" + sCLName + "\" HAS NO DESCRIPTIONS. (Crossings / Events)"
                                });

                            switch (thisType)
                                {
                                case CrossingLayerType.Point:
                                case CrossingLayerType.PointEvent:
                                case CrossingLayerType.Polyline:
                                    {
                                        if (symbolType == SymbolType.UseFromKey)
                                        {
                                            if (uc.cboSymbol.SelectedIndex == -1)
                                                RequirementEntries.Add(new LogEntry
                                                {
                                                    Message = "THE CROSSING/EVENT LAYER \"" + sCLName + "\" MUST HAVE A SYMBOL SELECTED. (Crossings / Events)"
                                                });
                                        }
                                        break;
                                    }
                            }

                            // Line events need begin and end values for each of the three station
                            // kinds, six fields in all. Point events check only the begin combos,
                            // which the messages call the station, slope station and EQ station.
                            if (thisType == CrossingLayerType.LineEvent)
                            {
                                if (uc.cboBeginStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE BEGIN STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboEndStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE END STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboBeginSlopeStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE BEGIN SLOPE STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboEndSlopeStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE END SLOPE STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboBeginEQStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE BEGIN EQ STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboEndEQStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE END EQ STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                            }
                            else if (thisType == CrossingLayerType.PointEvent)
                            {
                                if (uc.cboBeginStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboBeginSlopeStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE SLOPE STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                                if (uc.cboBeginEQStation.SelectedIndex == -1)
                                    RequirementEntries.Add(new LogEntry
                                    {
                                        Message = "THE EQ STATION FIELD FOR THE CROSSING/EVENT LAYER \"" + sCLName +
                                        "\" IS NOT SET. (Crossings / Events)"
                                    });
                            }
                        }
                        catch (Exception ex) { }
                    }


                    // With a null SurfaceList this whole profile data check is skipped, while an
                    // empty list is reported as missing profile data.
                    if (chkProfDrawProfile.IsChecked == true && Globals.SurfaceList != null) //Profile Checked, Check to make sure there are Surfaces
                    {
                        if (Globals.SurfaceList.Count == 0)
                        {
                            RequirementEntries.Add(new LogEntry
                                {
                                    Message = "THERE IS NO PROFILE DATA.  UNCHECK \"DRAW PROFILE\" OR ADD SURFACE DATA. (Profile Band)"
                                });
                        }
                        else
                        {
                            int cnt = 0;
                            // Sums the SurfaceDef entries of surfaces flagged DrawInProfile. For
                            // example, flagged surfaces with 0 and 3 entries give cnt = 3 and
                            // pass. Data held only by unflagged surfaces gives cnt = 0 and a
                            // requirement.
                            foreach (Surface surfColl in Globals.SurfaceList.Where(x => x.DrawInProfile)) //Check to make sure there are Surfaces to draw
                                cnt += surfColl.SurfaceDef.Count;

                            // Surfaces exist, but none flagged for the profile has any
                            // definitions.
                            if (cnt == 0)
                            {
                                RequirementEntries.Add(new LogEntry
                                        {
                                            Message = "THERE ARE NO SURFACES.  UNCHECK \"DRAW PROFILE\" OR ADD AT LEAST ONE SURFACE. (Surfaces and Cross-Sections / Profile Band)"
                                        });
                            }
                        }
                    }

                    // Materials text styles are required only when materials are drawn. The
                    // dimension text style also needs dimension text turned on.
                    if (chkDrawMaterials.IsChecked == true)
                    {
                        if (chkDrawDimensionText.IsChecked == true)
                            if (cboTextStyleDimensionText.SelectedIndex == -1)
                                RequirementEntries.Add(new LogEntry
                                {
                                    Message =
                                        "THE TEXT STYLE FOR THE DIMENSION TEXT HAS NOT BEEN SET.  UNCHECK \"DRAW DIMENSION LINES\" OR SELECT A TEXT STYLE. (Materials Band)"
                                });
                        if (cboTextStyleLinearMaterialText.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            { Message = "THE TEXT STYLE FOR THE LINEAR MATERIALS HAS NOT BEEN SET. (Materials Band)" }); //Key
                        if (cboTextStylePointMaterialText.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            { Message = "THE TEXT STYLE FOR THE POINT MATERIALS HAS NOT BEEN SET. (Materials Band)" }); //Key
                    }

                    // Both the station table and its station field must be chosen whenever the
                    // station table is drawn.
                    if (chkDrawPITable.IsChecked == true)
                    {
                        if (cboTablePI.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE STATION TABLE HAS NOT BEEN SET. UNCHECK \"DRAW STATION TABLE\" OR PROVIDE THE TABLE NAME (PI Options and Key Map)"
                            });
                        if (cboPITableStationField.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE STATION FIELD HAS NOT BEEN SET. UNCHECK \"DRAW STATION FIELD\" OR PROVIDE THE TABLE NAME (Stationing Band)"
                            });
                        
                    }

                    if (chkDrawRevisionsTable.IsChecked == true)
                    {
                        // The table name and the field selection are checked separately, so a
                        // single run can report both.
                        if (cboTableRevisions.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "YOU MUST SELECT A REVISIONS TABLE. UNCHECK \"DRAW REVISIONS TABLE\" OR SELECT A TABLE. (Title Block / Revisions)"
                            });

                        // Any one selected field satisfies the revision table. For example, only
                        // the checked-by combo set to index 0 gives iChkByFields = 0 and no
                        // message.
                        int iRevFields = -1, iChkDateFields = -1, iChkByFields = -1;

                        int iRevNumFields = cboRevisionTableNumberField.SelectedIndex;
                        iRevFields = cboRevisionTableRevisionField.SelectedIndex;
                        iChkDateFields = cboRevisionTableCheckedDateField.SelectedIndex;
                        iChkByFields = cboRevisionTableCheckedByField.SelectedIndex;

                        if (iRevNumFields == -1 && iRevFields == -1 && iChkDateFields == -1 && iChkByFields == -1) //User didn't select any.
                        {
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE REVISION TABLE HAS NOT BEEN PROPERLY SET UP.  SELECT AT LEAST 1 OF THE REVISION FIELDS OR UNCHECK \"DRAW REVISIONS TABLE\"  (Title Block / Revisions)"
                            });
                        }
                    }

                    // The bill of materials needs its table plus the description, item number and
                    // quantity fields, each reported separately.
                    if (chkBOMTable.IsChecked == true)
                    {
                        if (cboTableBOM.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE BILL OF MATERIALS TABLE HAS NOT BEEN SET. UNCHECK \"DRAW BILL OF MATERIALS TABLE\" OR PROVIDE THE TABLE NAME (Materials Band / Bill of Materials)"
                            });
                        if (cboBOMDescription.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE MATERIAL DESCRIPTION FIELD HAS NOT BEEN SET. UNCHECK \"DRAW BILL OF MATERIALS TABLE\" OR PROVIDE THE FIELD NAME (Materials Band / Bill of Materials)"
                            });
                        if (cboBOMItemNum.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE ITEM NUMBER FIELD HAS NOT BEEN SET. UNCHECK \"DRAW BILL OF MATERIALS TABLE\" OR PROVIDE THE FIELD NAME (Materials Band / Bill of Materials)"
                            });
                        if (cboBOMQty.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry
                            {
                                Message =
                                    "THE QUANTITY FIELD HAS NOT BEEN SET. UNCHECK \"DRAW BILL OF MATERIALS TABLE\" OR PROVIDE THE FIELD NAME (Materials Band / Bill of Materials)"
                            });

                        // A missing unit of measure only raises a warning, and none at all when
                        // appending the UOM to the quantity is checked.
                        if (cboBOMUOM.SelectedIndex == -1)
                            if (chkAppendUOMToQuantity.IsChecked != true)
                                WarningEntries.Add(new LogEntry { Message = "THERE IS NO UNIT OF MEASURE FIELD SELECTED FOR THE BOM TABLE. (Materials Band / Bill of Materials Table)" });
                    }

                    // Match line and break line symbols are required whatever features are
                    // enabled. The dimension line symbol is required only when both dimension
                    // lines and materials are drawn.
                    if (this.cboMatchLinesSymbol.SelectedIndex == -1)
                        RequirementEntries.Add(new LogEntry { Message = "THE MATCH LINES SYMBOL HAS NOT BEEN SET. (North Arrow & Match Lines)" }); //Key
                    if (this.cboBreakLinesSymbol.SelectedIndex == -1)
                        RequirementEntries.Add(new LogEntry { Message = "THE BREAK LINES SYMBOL HAS NOT BEEN SET. (Symbols)" }); //Key
                    if (this.cboDimensionsLinesSymbol.SelectedIndex == -1 && chkDrawDimensionLines.IsChecked == true && chkDrawMaterials.IsChecked == true)
                        RequirementEntries.Add(new LogEntry { Message = "THE DIMENSION LINES SYMBOL HAS NOT BEEN SET. (Symbols)" }); //Key
                    

                    // When horizontal profile labels are on and surfaces exist, the leader symbol
                    // is needed only if some surface has Label set. Only when that first condition
                    // is false are surface feature text leaders considered instead.
                    if (cboLeadersLinesSymbol.SelectedIndex == -1)
                    {
                        if (chkHorizontalProfileLabels.IsChecked == true && Globals.SurfaceList != null && Globals.SurfaceList.Count > 0)
                        {
                            foreach (Surface surfColl in Globals.SurfaceList)
                            {
                                if (surfColl.Label == true)
                                {
                                    RequirementEntries.Add(new LogEntry
                                    { Message = "THE LEADER LINE SYMBOL HAS NOT BEEN SET. (Symbols)" }); //Key
                                    // One labelled surface is enough to require the symbol, so the
                                    // loop stops at the first and adds at most one message.
                                    break;
                                }
                            }
                        }
                        else if (chkSurfaceFeaturesDrawTextLeaders.IsChecked == true && chkDrawSurfaceFeatures.IsChecked == true)
                            RequirementEntries.Add(new LogEntry { Message = "THE LEADER LINE SYMBOL HAS NOT BEEN SET. (Symbols)" }); 
                    }

                    // The major and minor graph line symbols are needed only when the profile is
                    // drawn.
                    if (this.chkProfDrawProfile.IsChecked == true)
                    {
                        if (this.cboProfileMajorLinesSymbol.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "YOU MUST SELECT THE MAJOR GRAPH LINES SYMBOL. (Symbols)" }); //Key

                        if (this.cboProfileMinorLinesSymbol.SelectedIndex == -1)
                            RequirementEntries.Add(new LogEntry { Message = "YOU MUST SELECT THE MINOR GRAPH LINES SYMBOL. (Symbols)" }); //Key
                    }

                    // At least one output kind must be chosen, otherwise the run would write
                    // nothing.
                    if (this.chkExportPAGX.IsChecked == false && this.chkExportPDFs.IsChecked == false && this.chkSaveLayouts.IsChecked == false)
                        RequirementEntries.Add(new LogEntry { Message = "NOTHING WILL BE EXPORTED USING THE CURRENT EXPORT SETTINGS. CHECK \"SAVE LAYOUTS\", \"EXPORT PAGX FILES\", OR \"EXPORT PDFs\" TO CONTINUE. (Export Options)" });


                    //Check Export Settings
                    try
                    {
                        // lstPages is a window field rebuilt here with 1-based page numbers, each
                        // within 1 through pTiles.Count. The overwrite checks below read it.
                        lstPages = new List<int>();



                        //***** All Pages *****
                        if (this.radAllPages.IsChecked == true)
                        {
                            // All Pages adds every page in order; for example, five tiles give 1,
                            // 2, 3, 4, 5.
                            for (int iPage = 1, loopTo = this.ShtGen.MyGroup.pTiles.Count; iPage <= loopTo; iPage++)
                            {
                                if (iPage <= this.ShtGen.MyGroup.pTiles.Count & iPage >= 1)
                                {
                                    lstPages.Add(iPage);
                                }
                            }
                        }
                        else if (this.radPages.IsChecked == true)
                        {
                            // Comma separated pieces are each a single page or a start-end range.
                            // Pages outside 1 to pTiles.Count are dropped without a message.
                            string[] strPages = this.txtPages.Text.Split(",");
                            //Check to make sure it is a comma separated value
                            if (((IEnumerable<string>)strPages).Count() == 0)
                            {
                                //Check to see if it's a range
                                if (this.txtPages.Text.Contains("-"))
                                {
                                    string[] rngPages = this.txtPages.Text.Split("-");
                                    //Make sure its only a start and end page
                                    if ((((string[])rngPages).Count() == 2) && Information.IsNumeric(((string[])rngPages)[0]) & Information.IsNumeric(((string[])rngPages)[1]))
                                    {
                                        string strStPage = rngPages[0];
                                        string strEndPage = rngPages[1];
                                        //Check that all items are numeric
                                        if (Information.IsNumeric(strStPage) & Information.IsNumeric(strEndPage))
                                        {
                                            //Integer start and end pages
                                            int iStPage = GlobalFunctions.intfromstr(strStPage);
                                            int iEndPage = GlobalFunctions.intfromstr(strEndPage);
                                            //Make sure the range is in bounds
                                            for (int iPage = iStPage, loopTo1 = iEndPage; iPage <= loopTo1; iPage++)
                                            {
                                                if (iPage <= this.ShtGen.MyGroup.pTiles.Count & iPage >= 1)
                                                {
                                                    lstPages.Add(iPage);
                                                }
                                            }
                                        }
                                    }
                                }
                                //Check if there is only a single page in the settings
                                else if (Information.IsNumeric(this.txtPages.Text))
                                {
                                    int onlyPage = GlobalFunctions.intfromstr(this.txtPages.Text);
                                    //Check to see that the page is in the valid range
                                    if (onlyPage <= this.ShtGen.MyGroup.pTiles.Count & onlyPage >= 1)
                                    {
                                        lstPages.Add(onlyPage);
                                    }
                                }
                            }
                            else if (((IEnumerable<string>)strPages).Count() > 0)
                            {
                                //Loop through items for pages or ranges
                                foreach (string str in strPages)
                                {
                                    // Numeric pieces are taken as one page, and other pieces
                                    // containing a hyphen are read as ranges. With 10 tiles,
                                    // "1,3-5,12" gives 1, 3, 4, 5 and drops 12. Duplicates are
                                    // kept, so "2,1-3" gives 2, 1, 2, 3.
                                    if (Information.IsNumeric(str))
                                    {
                                        // The numeric piece is converted with
                                        // GlobalFunctions.intfromstr, and the page is kept only if
                                        // it lies within 1 to pTiles.Count.
                                        int iPage = GlobalFunctions.intfromstr(str);
                                        try
                                        {
                                            //Try to add cut sheet in the range of valid pages only.
                                            if (iPage <= this.ShtGen.MyGroup.pTiles.Count & iPage >= 1)
                                            {
                                                lstPages.Add(iPage);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                    //Check ranges
                                    else if (str.Contains("-"))
                                    {
                                        // A range must split into exactly two numeric parts, so a
                                        // piece such as "1-2-3" adds nothing. A reversed range
                                        // like "5-3" also adds nothing, since the loop starts past
                                        // its end.
                                        string[] rngPages = str.Split("-");
                                        //Sheet Range must only have a start and end
                                        if ((((string[])rngPages).Count() == 2))
                                        {
                                            string strStPage = rngPages[0];
                                            string strEndPage = rngPages[1];
                                            //Check that both are valid integers
                                            if (Information.IsNumeric(strStPage) & Information.IsNumeric(strEndPage))
                                            {
                                                //Convert to ints
                                                int iStPage = GlobalFunctions.intfromstr(strStPage);
                                                int iEndPage = GlobalFunctions.intfromstr(strEndPage);
                                                //Loop through proper range and add pages to list
                                                for (int iPage = iStPage, loopTo2 = iEndPage; iPage <= loopTo2; iPage++)
                                                {
                                                    if (iPage <= this.ShtGen.MyGroup.pTiles.Count & iPage >= 1)
                                                    {
                                                        lstPages.Add(iPage);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // & binds tighter than |, so this fires when the text is empty without All
                        // Pages, or when no valid page survived at all. For example, "0,99" with
                        // 10 tiles leaves lstPages empty.
                        if (this.txtPages.Text.Length == 0 & !(bool)this.radAllPages.IsChecked | lstPages.Count == 0)
                            RequirementEntries.Add(new LogEntry
                            { Message = "THERE ARE NO PAGES IN THE PAGE(S) SETTING. PAGES MUST BE IN THE CORRECT FORMAT, OR SELECT \"ALL PAGES\" (Export Options)" }); //Key

                        // An empty folder gives one requirement. Otherwise Directory.Exists
                        // returning false covers both a missing folder and one this user cannot
                        // reach.
                        string sOutFolder = this.txtOutputFolder.Text;
                        if (string.IsNullOrEmpty(sOutFolder) == true)
                        {
                            RequirementEntries.Add(new LogEntry
                            { Message = "THE OUTPUT FOLDER HAS NOT BEEN SET." }); //Key
                        }
                        else
                        {
                            if (Directory.Exists(sOutFolder) == false)
                            {
                                RequirementEntries.Add(new LogEntry
                                { Message = "THE OUTPUT FOLDER \"" + sOutFolder + "\" DOES NOT EXIST OR CANNOT BE ACCESSED ON THIS PC. (Export Options)" }); //Key
                            }
                        }

                        // Only PDF and PAGX exports are checked for existing outputs. Each
                        // selected page is matched to the tile whose iPage equals it. Paths are
                        // built as the folder, a backslash and the file name.
                        if (chkExportPDFs.IsChecked == true || chkExportPAGX.IsChecked == true)
                        {
                            for (int iPageCount = 0, loopTo3 = lstPages.Count - 1; iPageCount <= loopTo3; iPageCount++)
                            {
                                int iPage = Convert.ToInt32(lstPages[iPageCount]);
                                Tile findTile = ShtGen.MyGroup.pTiles.FirstOrDefault(x => x.iPage == iPage)!;

                                // An existing PDF is only a warning, but one that IsFileLocked
                                // reports as in use blocks the run.
                                if (chkExportPDFs.IsChecked == true && File.Exists(sOutFolder + "\\" + findTile.sFileName))
                                {
                                    WarningEntries.Add(new LogEntry { Message = findTile.sFileName + " WILL BE OVERWRITTEN." });

                                    if (GlobalFunctions.IsFileLocked(new FileInfo(sOutFolder + "\\" + findTile.sFileName)))
                                        RequirementEntries.Add(new LogEntry { Message = findTile.sFileName + " IS IN USE.  YOU MUST CLOSE IT TO CONTINUE."});
                                }

                                // The PAGX target is named from sDrawingName with a .pagx
                                // extension, and its warning shows the full path.
                                if (chkExportPAGX.IsChecked == true && File.Exists(sOutFolder + "\\" + findTile.sDrawingName + ".pagx"))
                                {
                                    WarningEntries.Add(new LogEntry { Message = sOutFolder + "\\" + findTile.sDrawingName + ".pagx WILL BE OVERWRITTEN." });

                                    if (GlobalFunctions.IsFileLocked(new FileInfo(sOutFolder + "\\" + findTile.sFileName)))
                                        RequirementEntries.Add(new LogEntry { Message = findTile.sFileName + " IS IN USE.  YOU MUST CLOSE IT TO CONTINUE." });
                                }
                            }
                        }
                    } //End Pages Checking
                    catch (Exception ex)
                    {
                        // Errors while building pages or checking files go to the progress box.
                        // Requirements gathered before the error still decide the state below.
                        Globals.ProgressBox.WriteLine("Error Setting up Pages for Exporting:  " + ex.Message, false);
                    }
                }

                // Warnings never affect this choice. Any requirement hides the ready indicator,
                // shows the requirements panel and refresh button, and disables cmdCutSheets.
                if (RequirementEntries.Count > 0)
                {
                    this.txbReady.Visibility = Visibility.Hidden;
                    this.tbRequirements.Visibility = Visibility.Visible;

                    this.vwLightningBolt.Visibility = Visibility.Hidden;
                    this.cmdRefreshRequirements.Visibility = Visibility.Visible;

                    // Generation through cmdCutSheets is unavailable while any requirement is
                    // listed.
                    this.cmdCutSheets.IsEnabled = false;
                }
                else
                {
                    // With no requirements, the ready indicator is shown, the requirement list
                    // hidden and cmdCutSheets enabled.
                    this.vwLightningBolt.Visibility = Visibility.Visible;
                    this.txbReady.Visibility = Visibility.Visible;
                    this.tbRequirements.Visibility = Visibility.Hidden;
                    this.vwLightningBolt.Visibility = Visibility.Visible;

                    this.cmdCutSheets.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner handlers are only logged. The panel and button are left
                // as they were, apart from the ready indicators hidden at the start.
                Globals.ProgressBox.WriteLine(ex.Message, false);
            }
        }
        /// <summary>
        /// Only blanks the text box without re-running the checks; the next check will then report
        /// the output folder as not set.
        /// </summary>
        private void cmdClearOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            this.txtOutputFolder.Text = "";
        }
    }
}
