using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen;

/// <summary>
///     Global variables and lists are defined here.
/// </summary>
public static class Globals
{
    /// <summary>
    /// Horizontal is a second name for HorizontalGroup. Both equal 0, so either one compares equal,
    /// and ToString on 0 may return either name.
    /// </summary>
    public enum GroupType
    {
        HorizontalGroup = 0,
        SlopeGroup = 1,
        EquationGroup = 2,
        Horizontal = HorizontalGroup
    }

    public enum LeaderPlacement
    {
        LeadersToTop,
        LeadersToBottom
    }

    public enum PointOrLineMatEVENT
    {
        Line,
        Point,
        LineEvent,
        PointEvent
    }

    /// <summary>
    /// Values are set explicitly and are not contiguous. CreateTilesTool shares 0 with
    /// AlignmentSheetTool, LabelStationTool is 21, and the last two are 1000 and 1001, so don't
    /// list them by walking a numeric range.
    /// </summary>
    public enum SelectAlignmentSenderType
    {
        Undefined = -1,
        AlignmentSheetTool = 0,
        EditTilesTool = 1,
        ImportMaterialsTool = 2,
        CalculateStationTool = 3,
        ImportCodesTool = 4,
        FTTablesTool = 5,
        LabelStationTool = 21,
        CreateTilesTool = AlignmentSheetTool,
        LoadLayerTool = 6,
        LoadFTLayerTool = 7,
        NewWorkspace = 8,
        CutAndCreateWorkspace = 9,
        CreateAnnotationCommand = 10,
        NewWorkspaceFromClicks = 11,
        GenerateMaterialsFromClicks = 12,
        GenerateMaterialsFromClick = 13,
        CategoriesTool = 14,
        BatchAlignmentOperationsTool = 15,
        Set2DMeasuresTool = 16,
        Set3DMeasuresTool = 17,
        SetEQMeasuresTool = 18,
        ILICalibration = 19,
        NewAlignmentTool = 20,
        LoadLayerToolWithFT = 1000,
        Orbital = 1001
    }

    /// <summary>
    /// Horizontal, Slope and Equations get 0, 1 and 2 from their order, and None is -1. Reordering
    /// the first three changes their values.
    /// </summary>
    public enum AlignmentType
    {
        Horizontal,
        Slope,
        Equations,
        None = -1
    }

    // [Surface].[Type] values (15 = a surface read from a feature table, drawn in graph bands, not in the profile).
    public enum SurfaceType
    {
        GraphFeature = 15
    }

    public enum ProgressEnum
    {
        DoNotCancel = 0,
        Cancel = 1,
        CancelAll = 2
    }

    #region Public properties

    public static string CLIENTAPP_ID = "YOUR_CLIENT_APP_ID";

    public static ObservableCollection<TextStyle> AllTextStyles { get; set; } = new();

    public static System.Data.DataTable dtTempLogin;

    public static System.Data.DataTable dtPermLogin;

    /// <summary>
    /// Must be assigned before TraceException or GraphBandGeneration write to it, because both call
    /// it with no null check.
    /// </summary>
    public static wndTrackProgress ProgressBox;

    public static string strUserId = "";

    public static string strPwd = "";

    public static long licenseId = 0;

    public static string companyId = "";

    public static int iCheckoutType = 2;

    public static string sCheckoutAppType = "Standard";

    public static string strApp = "Lightning NexGen";

    public static Polyline
        pRouteHorizontalLabelStation { get; set; } = null; //these polylines hold the psudo route that
    // was created for the purpose of running the generatelabels and generatanno

    public static Polyline
        pRouteSlopeLabelStation { get; set; } = null; //these polylines hold the psudo route that
    // was created for the purpose of running the generatelabels and generatanno

    public static Polyline
        pRouteEquationLabelStation { get; set; } = null; //these polylines hold the psudo route that
    // was created for the purpose of running the generatelabels and generatanno

    public const decimal QUARTER = 2.4M;

    public static string sRevisonString = "";

    public static string daysLeft = "";

    public static string strTempLogin = ""; //username@computername

    public static string strOldCompName = ""; //hold the computer name for querying temp logins

    public static int borrowDays = 0; //how many days to borrow license is set in Administration>Settings

    public static string strExpDate = "";

    public static string mac = "";

    public static string computerName = "";

    /// <summary>
    /// Set once when the class is first initialized, so it keeps that year for the rest of the
    /// session.
    /// </summary>
    public static string thisYear = DateTime.Now.Year.ToString();

    public static bool isGenerating = false; //this is used to check if the wndprogress or progressor are shown

    /// <summary>
    /// This list and the collections below have no initializer and stay null until assigned, unlike
    /// AllTextStyles.
    /// </summary>
    public static IList<NorthArrowStyleItem>
        NorthArrowSyms { get; set; } //  when the wndSelectNorthArrowSymbol box is opened it requests this list of north arrows

    public static ObservableCollection<SymbolStyleItem> PointSyms { get; set; }

    public static ObservableCollection<SymbolStyleItem> LinearSyms { get; set; }

    public static ObservableCollection<SymbolStyleItem> PolygonSyms { get; set; }

    public static ObservableCollection<Surface> SurfaceList { get; set; }

    public static ObservableCollection<CrossSection> CrossSections { get; set; }

    #endregion

    /// <summary>
    ///     Writes an exception, with the class and method it was caught in, to the progress box.
    /// </summary>
    public static void TraceException(string typeName, string methodName, Exception ex)
    {
        // Only the message is written; the stack trace and any inner exception are dropped.
        ProgressBox.WriteLine("Exception in " + typeName + "." + methodName + ": " + ex.Message, false);
    }
}
