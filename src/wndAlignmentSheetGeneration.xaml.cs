/*
 * This is the state and event wiring of a WPF alignment-sheet window built on a DevExpress themed
 * window inside ArcGIS Pro. Its properties hold the ArcGIS layout, map and map-frame objects,
 * project and database references, alignment identity, page and profile geometry, and the
 * collections behind the grids and lists. The constructor builds the controls, binds the
 * requirement and warning logs to their displays, then subscribes every button, checkbox, editor,
 * list and grid to its handler. Further setup is deferred to the Loaded event, which fires after
 * the constructor has returned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.Eventing;
using System.Drawing;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Drawing.Color;
using DataTable = System.Data.DataTable;
using DragEventArgs = System.Windows.DragEventArgs;
using FontStyle = System.Drawing.FontStyle;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Forms.Design;
using System.Windows.Media.Media3D;

namespace LightningNexGen;

public partial class wndAlignmentSheetGeneration : ThemedWindow, System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// The layout, layout item, map item and map frame have no initialiser and the constructor does
    /// not set them, so each stays null until assigned from outside.
    /// </summary>
    public Layout ThisLayout { get; set; }
    public LayoutProjectItem ThisLayoutItem { get; set; }
    public MapProjectItem ThisMapItem { get; set; }
    public MapFrame ThisMapFrame { get; set; }
    /// <summary>
    /// Envelope of the map frame; like the other geometry properties here it is null until
    /// assigned.
    /// </summary>
    public Envelope EnvMapFrame { get; set; } 
    
    public string sProjectFolder { get; set; }
    public string sProject { get; set; }
    public clsDatabase clsDB { get; set; }
    public KeyMapSettings thisKeyMapSettings { get; set; }
    
    /// <summary>
    /// Starts false, since a bool property defaults to false and the constructor leaves it alone.
    /// </summary>
    public bool bMetricProjectUnits { get; set; }
    /// <summary>
    /// The three route polylines are separate properties with no default, so each is null until
    /// set.
    /// </summary>
    public Polyline pRouteHorizontal { get; set; }
    public Polyline pRouteSlope { get; set; }
    public Polyline pRouteEquation { get; set; }
    public DataRow drAlignment { get; set; }
    public string EventID { get; set; }
    public string sProjectLocation { get; set; }
    public int iDefaultMaterial { get; set; }
    public string sDefaultMaterial { get; set; }
    /// <summary>
    /// The three ids start at -1 rather than the int default of 0.
    /// </summary>
    public int ProjID { get; set; } = -1;
    public int AID { get; set; } = -1;
    public int GroupID { get; set; } = -1;
    
    /// <summary>
    /// Count of horizontal graph lines, plus the vertical and horizontal graph space in paper
    /// units; all default to zero.
    /// </summary>
    public int iNumberOfGraphHorizontalLines { get; set; }
    public double dTotalAvailableVGraphSpacePaper { get; set; }
    public double dTotalAvailableHGraphSpacePaper { get; set; }
    
    public double dDataFrameHeight { get; set; }
    public double dDataFrameWidth { get; set; }
    public double dPageHeight { get; set; }
    public double dPageWidth { get; set; }
    public Globals.AlignmentType ATYPE { get; set; }
    public LayoutProjectItem pTemplateLayout { get; set; }
    public StyleProjectItem Styles { get; set; }
    
    public double dBeginStation { get; set; }
    
    public LightningProject LNXProj { get; set; }
    
    /// <summary>
    /// Paths start as empty strings rather than null, so string methods called on them before
    /// assignment do not throw a NullReferenceException.
    /// </summary>
    public string sStyleFileLocation { get; set; } = "";
    public string sTemplateLocation { get; set; } = "";
    public string GDBPath { get; set; } = "";
    public string SDEPath { get; set; } = "";
    public string MDBFile { get; set; } = "";
    public ObservableCollection<Group> lstSheetGroups { get; set; }
    /// <summary>
    /// Starts at -1 rather than zero.
    /// </summary>
    public double LargestElevDiff { get; set; } = -1;
    /// <summary>
    /// The only private string field here; it starts empty and, unlike the public settings, is not
    /// reachable from outside the window.
    /// </summary>
    private string PageUnits = "";
    public ObservableCollection<MyLayoutPrjItem> lstLayoutPrjItems { get; set; }
    public ObservableCollection<MyMapPrjItem> lstMapPrjItems { get; set; }
    public ObservableCollection<MyMapFrame> lstMapFrames { get; set; }
    public string sAlignmentName { get; set; } = "";
    public string sAlignmentDesignator { get; set; } = "";
    public string sAlignmentDescription { get; set; } = "";
    public string sDBGroupName { get; set; } = "";
    public ObservableCollection<LogEntry> RequirementEntries { get; set; }
    public ObservableCollection<LogEntry> WarningEntries { get; set; }
    public string PIPELINEID { get; set; } = "";
    /// <summary>
    /// Default preferred horizontal spacing of 0.15, expressed in page units.
    /// </summary>
    public double dPreferredHorizontalSpacingPageUnits { get; set; } = .15;
    /// <summary>
    /// Style name used by default when no other is assigned.
    /// </summary>
    public string stylesname { get; set; } = "ArcGIS 2D";

    public ObservableCollection<CrossingLayer> CrossingLayers { get; set; }
    public ObservableCollection<CustomTable> CustomTables { get; set; }

    /// <summary>
    /// Profile spacing and vertical scale both start at -1 rather than zero.
    /// </summary>
    public double ProfileHorizontalSpacing { get; set; } = -1;
    public double ProfileVerticalScale { get; set; } = -1;

    /// <summary>
    /// A public field rather than a property, created at declaration so it is an empty list, not
    /// null, before any use.
    /// </summary>
    public System.Collections.Generic.List<int> lstPages = new System.Collections.Generic.List<int>();
    public ObservableCollection<Band> lstBands { get; set; }
    /// <summary>
    /// Private and without an initialiser, so it stays null until assigned inside the window.
    /// </summary>
    private ObservableCollection<typeScale> lstScales { get; set; }
    /// <summary>
    /// The two offset strings start as "Right" and "Top", giving a top-right default position.
    /// </summary>
    public string sNAOffsetH = "Right";
    public string sNAOffsetV = "Top";
    

    /// <summary>
    /// Building the window only creates controls and attaches handlers; no project, map or database
    /// work happens here.
    /// </summary>
    public wndAlignmentSheetGeneration()
    {
        // Must run before any of the lines below, because the named controls they touch are
        // created by this call and would be null before it.
        this.InitializeComponent();
        // Converts the embedded icon resource into an ImageSource, which is the type WPF requires
        // for the window icon.
        this.Icon = GlobalFunctions.ToImageSource(LightningNexGen.Properties.Resources.Lightning_Icon);

        // Both log collections are created before they are assigned as DataContext, so the bound
        // displays never see a null context; as ObservableCollections, later adds and removes
        // reach the displays through change notifications.
        WarningEntries = new ObservableCollection<LogEntry>();
        RequirementEntries = new ObservableCollection<LogEntry>();
        MyRequirements.DataContext = RequirementEntries;
        MyWarnings.DataContext = WarningEntries;
        // Loaded fires only after layout is complete, so work that needs a rendered window belongs
        // in that handler rather than in the constructor.
        this.Loaded += wndAlignmentSheetGeneration_Loaded;
        // Ownership buttons are wired in add, remove and clear-all triples for band fields,
        // scanning fields and custom items.
        this.lstbxTextStylesList.SelectedIndexChanged += lstTextStylesList_SelectedIndexChanged;
        this.cmdOwnershipAddFieldToBand.Click += cmdOwnershipAddFieldToBand_Click;
        this.cmdOwnershipRemoveFieldtoBand.Click += cmdOwnershipRemoveFieldToBand_Click;
        this.cmdOwnershipClearAllFieldToBand.Click += cmdOwnershipClearAllFieldFromBand_Click;
        this.cmdOwnershipAddScanningField.Click += cmdOwnershipAddScanningField_Click;
        this.cmdOwnershipRemoveScanningField.Click += cmdOwnershipRemoveScanningField_Click;
        this.cmdOwnershipClearAllScanningFields.Click += cmdOwnershipClearAllScanningFields_Click;
        this.cmdOwnershipAddCustomItem.Click += cmdOwnershipAddCustomItem_Click;
        this.cmdOwnershipRemoveCustomItem.Click += cmdOwnershipRemoveCustomItem_Click;
        this.cmdOwnershipClearAllCustomItems.Click += cmdOwnershipClearAllCustomItems_Click;
        this.cmdScanOwnership.Click += cmdScanOwnership_Click;
        this.cmdZoomToEntireLine.Click += cmdZoomToEntireLine_Click;
        this.cmdZoomToSelectedTile.Click += cmdZoomToSelectedTile_Click;

        // Close, folder browsing and the profile grid-line editors follow.
        this.cmdClose.Click += cmdClose_Click;
        this.cmdBrowseOutputFolder.Click += cmdBrowseOutputFolder_Click;
        this.numProfSpacingMajorHorizontalLines.EditValueChanged += numProfSpacingMajorHorizontalLines_EditValueChanged;
        // The minor-line checkboxes have separate Checked and Unchecked handlers, unlike the
        // text-style checkboxes below, which share one handler for both events.
        this.chkProfShowMinorHorizLines.Unchecked += chkProfShowMinorHorizLines_UnChecked;
        this.chkProfShowMinorVerticalLines.Unchecked += chkProfShowMinorVerticalLines_UnChecked;
        this.chkProfShowMinorHorizLines.Checked += chkProfShowMinorHorizLines_Checked;
        this.chkProfShowMinorVerticalLines.Checked += chkProfShowMinorVerticalLines_Checked;
        this.chkProfFlipData.Checked += chkProfFlipData_Checked;
        this.chkProfFlipData.Unchecked += chkProfFlipData_Unchecked;
        this.numProfOffset.EditValueChanged += numProfOffset_EditValueChanged;
        this.cmdGenerateTiles.Click += cmdGenerateTiles_Click;
        this.cmdAddScale.Click += cmdAddScale_Click;
        this.numSetMatchLineWidth.EditValueChanged += numSetMatchLineWidth_EditValueChanged;
        this.numLinearUnitsPerSheet.EditValueChanged += numLinearUnitsPerSheet_EditValueChanged;
        this.cboScale.SelectedIndexChanged += cboScale_SelectedIndexChanged;
        this.cmdOptimalScaleHorizontalSpacing.Click += cmdOptimalScaleHorizontalSpacing_Click;
        // Reacts to the generate-tiles button becoming enabled or disabled, not to clicks; clicks
        // are handled separately above.
        this.cmdGenerateTiles.IsEnabledChanged += cmdGenerateTiles_IsEnabledChanged;
        this.cmdImportSheets.Click += cmdImportSheets_Click;
        this.cmdDrawTilesGenerated.Click += cmdDrawTilesGenerated_Click;
        this.cmdClearAllStationTableFields.Click += cmdClearAllStationTableFields_Click;
        this.cmdNewCL.Click += cmdNewCL_Click;
        this.cmdRemoveCL.Click += cmdRemoveCL_Click;
        this.cmdScanCurrentCL.Click += cmdScanCurrentCL_Click;
        this.cmdScanAllCL.Click += cmdScanAllCL_Click;
        // One handler per corner button.
        this.cmdNATopLeft.Click += cmdNATopLeft_click;
        this.cmdNATopRight.Click += cmdNATopRight_click;
        this.cmdNABottomLeft.Click += cmdNABottomLeft_click;
        this.cmdNABottomRight.Click += cmdNABottomRight_click;
        // The major horizontal spacing editor is subscribed to both EditValueChanging and
        // EditValueChanged, so its handlers get one call before the new value is committed and
        // another after.
        numProfSpacingMajorHorizontalLines.EditValueChanging += numProfSpacingMajorHorizontalLines_EditValueChanging;
        cmdAddRevision.Click += cmdAddRevision_Click;
        cmdRemoveRevision.Click += cmdRemoveRevision_Click;
        cmdClearRevisions.Click += cmdClearRevisions_Click;
        cmdAddTaggedElement.Click += cmdAddTaggedElement_Click;
        cmdRemoveTagggedElement.Click += cmdRemoveTaggedElement_Click;
        cmdClearTaggedElements.Click += cmdClearTaggedElement_Click;
        cboTableRevisions.SelectedIndexChanged += cboTableRevisions_SelectedIndexChanged;
        cboTablePI.SelectedIndexChanged += cboTablePI_SelectedIndexChanged;
        this.cmdAddNewUserBand.Click += cmdAddNewEventBand;
        this.cmdDeleteUserBand.Click += cmdDeleteUserBand_Click;
        this.cmdAddNewGraphBand.Click += cmdAddNewGraphBand_Click;
        this.cmdDeleteGraphBand.Click += cmdDeleteGraphBand_Click;
        this.cmdAddNewTextStyle.Click += cmdAddNewTextStyle_Click;
        this.cmdDeleteTextStyle.Click += cmdDeleteTextStyle_Click;
        this.cmdRenameTextStyle.Click += cmdRenameTextStyle_Click;
        this.clrHaloTextStyle.EditValueChanged += clrHaloTextStyle_EditValueChanged;
        this.clrHotDogTextStyle.EditValueChanged += clrHotDogTextStyle_EditValueChanged;
        this.clrTextStyle.EditValueChanged += clrTextStyle_EditValueChanged;
        this.clrHotDogFillTextStyle.EditValueChanged += clrHotDogFillTextStyle_EditValueChanged;
        this.numHaloSizeTextStyle.EditValueChanged += numHaloSizeTextStyle_EditValueChanged;
        this.numSizeTextStyle.EditValueChanged += numSizeTextStyle_EditValueChanged;
        this.numHotDogSizeTextStyle.EditValueChanged += numHotDogSizeTextStyle_EditValueChanged;
        // Each of these checkboxes sends Checked and Unchecked to the same handler, so that
        // handler has to read the current IsChecked value rather than assume which way it flipped.
        this.chkFillHotDog.Checked += chkFillHotDog_Checked;
        this.chkFillHotDog.Unchecked += chkFillHotDog_Checked;
        this.chkRoundingTextStyle.Checked += chkRoundingTextStyle_Checked;
        this.chkRoundingTextStyle.Unchecked += chkRoundingTextStyle_Checked;
        this.chkHasHalo.Checked += chkHasHalo_Checked;
        this.chkHasHalo.Unchecked += chkHasHalo_Checked;
        this.chkHasHotDog.Checked += chkHasHotDog_Checked;
        this.chkHasHotDog.Unchecked += chkHasHotDog_Checked;
        this.cboFontSelector.EditValueChanged += cboFontSelector_EditValueChanged;
        this.chkIsItalic.Checked += chkIsItalic_Checked;
        this.chkIsItalic.Unchecked += chkIsItalic_Checked;
        this.chkIsBold.Checked += chkIsBold_Checked;
        this.chkIsBold.Unchecked += chkIsBold_Checked;
        this.chkIsUnderlined.Checked += chkIsUnderlined_Checked;
        this.chkIsUnderlined.Unchecked += chkIsUnderlined_Checked;
        this.cmdOpenProject.Click += cmdOpenProject_Click;
        this.cmdEditFormatFileNames.Click += cmdEditFormatFileNames_Click;
        this.cmdClearTheDOCStuff.Click += cmdClearTheDOCStuff_Click;
        this.cmdCalculateDOC.Click += cmdCalculateDOC_Click;
        this.cmdCutSheets.Click += cmdCutSheets_Click;
        this.cmdRefreshRequirements.Click += cmdRefreshRequirements_Click;
        this.cmdBOMItemShiftUp.Click += cmdBOMItemShiftUp_Click;
        this.cmdBOMItemShiftDn.Click += cmdBOMItemShiftDn_Click;
        // GotFocus can fire each time keyboard focus returns to this tab, not only on first
        // display, so its handler may run many times.
        this.tiMaterialBillTable.GotFocus += tiMaterialBillTable_GotFocus;
        this.cmdDOCSymbolKey.Click += cmdDOCSymbolKey_Click;
        this.cmdAddLinearMatDesc.Click += cmdAddLinearMatDesc_Click;
        this.cmdAssignLabelsLine.Click += cmdAssignLabelLines_Click;
        this.cmdAssignLabelsPoint.Click += cmdAssignLabelsPoints_Click;
        this.cmdAssignSymbolsLine.Click += cmdAssignSymbolsLine_Click;
        this.cmdAssignSymbolsPoint.Click += cmdAssignSymbolsPoint_Click;
        this.cmdAddMaterial.Click += cmdAddMaterial_Click;
        this.cboMaterialCategory.SelectedIndexChanged += cboMaterialCategory_SelectedIndexChanged;
        // The linear and point refresh buttons share one handler.
        this.cmdRefreshLinearMaterialDescriptions.Click += cmdRefreshMaterialDescriptions_Click;
        this.cmdRefreshPointMaterialDescriptions.Click += cmdRefreshMaterialDescriptions_Click;
        this.cmdSetDimensionValues.Click += cmdSetDimensionValues_Click;
        this.cmdDeleteGroup.Click += cmdDeleteGroup_Click;
        this.cmdAddPointMatDesc.Click += cmdAddPointMatDesc_Click;
        // Same repeated-firing behaviour as the bill-of-materials tab focus above.
        tabExport.GotFocus += tabExport_GotFocus;
        this.cmdClearOutputFolder.Click += cmdClearOutputFolder_Click;
        this.lstbxCrossingLayersSurfaceFeatures.SelectedIndexChanged += lstbxCrossingLayersSurfaceFeatures_SelectedIndexChanged;
        this.lstbxSurfaceFeaturesSurfaces.SelectedIndexChanged += lstbxSurfaceFeaturesSurfaces_SelectedIndexChanged;
        this.tblSurfaceFeatures.KeyDown += tblSurfaceFeatures_KeyDown;
        this.cboTelecomAutomationLayer.SelectedIndexChanged +=    cboTelecomAutomationLayer_SelectedIndexChanged;
        // Fires on every tab switch in the main tab control.
        this.dxtabcontrol.SelectionChanged +=    dxtabcontrol_SelectionChanged;
        this.cmdDeleteSelectedSurfaceFeatures.Click +=    this.cmdDeleteSelectedSurfaceFeatures_Click;
        this.cmdScanSurfaceFeatures.Click +=    cmdScanSurfaceFeatures_Click;
        this.cmdRefreshDOCStuff.Click += cmdRefreshDOCStuff_Click;
        this.cboTableBOM.SelectedIndexChanged += cboTableBOM_SelectedIndexChanged;
        // Materials grid edits raise CellValueChanging during editing and CellValueChanged once
        // the value is posted, and each goes to its own handler.
        this.tableviewMaterials.CellValueChanged += gridmaterials_CellValueChanged;
        this.tableviewMaterials.CellValueChanging += gridmaterials_CellValueChanging;
        
        // The graph-type radio buttons subscribe only to Checked; checking one unchecks the others
        // in its group without raising a handler, so each handler runs only when its type becomes
        // selected.
        this.radProfLineGraph.Checked += radProfLineGraph_Checked;
        this.radProfPointGraph.Checked += radProfPointGraph_Checked;
        this.radProfBarGraph.Checked += radProfBarGraph_Checked;
        this.cboSurfaceSymbol.SelectedIndexChanged += cboSurfaceSymbol_SelectedIndexChanged;
        this.cboCountyLayer.SelectedIndexChanged += cboCountyLayer_SelectedIndexChanged;
        this.cmdRenameSurface.Click += cmdRenameSurface_Click;
        this.cmdEditSurface.Click += cmdEditSurface_Click;
        this.cmdRemoveSurface.Click += cmdRemoveSurface_Click;
        this.cmdRefreshSurfaces.Click += cmdRefreshSurfaces_Click;
        this.cmdAddSurface.Click += cmdAddSurface_Click;
        // Checked and Unchecked share one handler, as with the text-style checkboxes.
        chkRightToLeft.Checked += chkRightToLeft_Checked;
        chkRightToLeft.Unchecked += chkRightToLeft_Checked;
        this.cmdAddSummaryTable.Click += cmdAddSummaryTable_Click;
        this.cmdRemoveSummaryTable.Click += cmdRemoveSummaryTable_Click;
        this.cmdCreateCustomTable.Click += cmdCreateCustomTable_Click;
        // CustomColumnDisplayText changes only the text the grid shows, leaving the underlying
        // cell values as they are.
        GridViewSurfaceFeatures.CustomColumnDisplayText += GridViewSurfaceFeatures_CustomColumnDisplayText;
        GridViewSurfaces.CustomColumnDisplayText += GridViewSurfaces_CustomColumnDisplayText;
        // Last subscription; after it the window is fully wired but still has no data until Loaded
        // runs.
        this.cmdScanTelecomSurfaceFeatures.Click += cmdScanTelecomSurfaceFeatures_Click;
        
    }
}
