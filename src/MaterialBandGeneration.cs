/*
 * Lays out the material band for one plan page on an ArcGIS Pro layout. Each material's station
 * range is mapped linearly onto the width of a band rectangle. DrawMaterials draws material lines,
 * labelled bubbles, dimension lines and text, break lines, point markers and station labels, then
 * gathers them into named groups and can build a bill-of-materials table for the page. It works
 * through three material lists held as properties in a fixed order (pipe linear, non-pipe linear,
 * point, then stations), and calls AddBubble and CreateDimensionLine for the shapes. The station
 * passes draw the station entries that the material loops collect, so that order matters. All
 * settings come from the public properties, which must be set before the call; results land on the
 * layout and in dtBOM.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime;
using System.Xml.Linq;
using ADODB;
using System.Windows.Media;
using Microsoft.VisualBasic.Logging;
using System.Windows.Documents;
using static System.Collections.Specialized.BitVector32;
using ZALVITROLicenseManagement;
using System.Text.Encodings.Web;
using DevExpress.XtraEditors.Repository;

namespace LightningNexGen
{
    /// <summary>
    /// Holds the band settings and the three input material lists. DrawMaterials reads the
    /// settings, sorts and edits the three lists in place, and writes dtBOM.
    /// </summary>
    public class MaterialBandGeneration
    {
        #region Properties

        //General Settings
        public bool bDrawBOM { get; set; }

        /// <summary>
        /// Text style for every station label: the begin and end labels, the primary labels and the
        /// flipped secondary labels, all drawn rotated 90 degrees.
        /// </summary>
        public TextStyle tsStationsTextStyle { get; set; }
        /// <summary>
        /// When true, the unit suffix of the dimension text is upper-cased, so " ft" becomes " FT".
        /// Material labels and station labels are not affected.
        /// </summary>
        public bool bUpperCase { get; set; }
        /// <summary>
        /// Sets only the visibility of the group of material label texts; the texts are still
        /// created when this is false.
        /// </summary>
        public bool bDrawLabels { get; set; } = true;

        /// <summary>
        /// Its unrotated bounds define the band: the material area is these bounds narrowed on the
        /// left and right by the tile's match-line width. Its Name also prefixes the name of the
        /// finished outer group.
        /// </summary>
        public ArcGIS.Desktop.Layouts.Element BandRectangle { get; set; }

        /// <summary>
        /// Compared case-insensitively with "US" and "METRIC"; any other value gives the suffix
        /// "Units" and a scale of 1. The scale only changes how far pipe dimension text is shifted
        /// down.
        /// </summary>
        public string Units { get; set; } = "US";

        public Polyline pRouteLine { get; set; }

        /// <summary>
        /// Matched against MatKey in MaterialFunctions.MaterialDescriptionList to fill the fallback
        /// BOM row when no pipe material on the page has a nonzero length.
        /// </summary>
        public int iDefaultMaterial { get; set; }
        public string sDefaultMaterial { get; set; }

        /// <summary>
        /// Number of decimal places in the dimension length text; zero or a negative value gives
        /// whole numbers. Station labels use the formatStation argument instead.
        /// </summary>
        public int iStationDecimalPlaces { get; set; }

        /// <summary>
        /// Pipe materials. DrawMaterials replaces this list with a copy sorted by BegSta, may
        /// reverse it, and clips the entries' BegSta and EndSta to the tile, so the caller sees
        /// those changes afterwards.
        /// </summary>
        public System.Collections.Generic.List<BOMPageData> lstPipeLineMaterials { get; set; }
        /// <summary>
        /// Non-pipe linear materials. They are sorted by BegSta and possibly reversed, like the
        /// pipe list, but are not clipped to the tile.
        /// </summary>
        public System.Collections.Generic.List<BOMPageData> lstNonPipeLineMaterials { get; set; }
        /// <summary>
        /// Point materials. They are sorted by BegSta and possibly reversed, and each one is drawn
        /// at its BegSta.
        /// </summary>
        public System.Collections.Generic.List<BOMPageData> lstPointMaterials { get; set; }

        public string sFormatString { get; set; } = "";
        /// <summary>
        /// Selects the station label alignment. 2 gives Left for primary labels and Right for
        /// secondary, 1 centers both, and 0 gives Right and Left; any other value leaves both at
        /// the enum's zero value.
        /// </summary>
        public int iHorizontalAlignmentStations { get; set; }
        /// <summary>
        /// Template whose columns are copied into dtBOM. It must have the columns MatDesc, BegSta,
        /// EndSta, BegSlopeSta, EndSlopeSta, BegEquationSta, EndEquationSta, BOMOrder, MatNum and
        /// MatUOM, which the BOM step writes by name.
        /// </summary>
        public System.Data.DataTable dtBillOfMaterials { get; set; }
        /// <summary>
        /// Output table, rebuilt on each DrawMaterials call when bDrawBOM is true. It holds rows
        /// for the page's materials, or a single default-material row.
        /// </summary>
        public System.Data.DataTable dtBOM { get; set; }

        /// <summary>
        /// In US units, chooses a single quote instead of " ft" as the dimension suffix, so 200
        /// reads "200'".
        /// </summary>
        public bool bReplaceFTwithSingleQuote { get; set; }

        /// <summary>
        /// Style for the linear material labels placed in bubbles above or below the pipe and
        /// non-pipe lines.
        /// </summary>
        public TextStyle tsLineLabelsTextStyle { get; set; }
        /// <summary>
        /// Style for the point material labels, which are placed at the marker's X at the
        /// point-label height.
        /// </summary>
        public TextStyle tsPointLabelsTextStyle { get; set; }
        /// <summary>
        /// Style for the dimension length text of both kinds of linear material.
        /// </summary>
        public TextStyle tsDimensionsTextStyle { get; set; }

        /// <summary>
        /// Height of the point material label text as a percent of band height, measured from the
        /// bottom. A value of 30 on a 2-inch band puts the text 0.6 above the band's bottom edge.
        /// </summary>
        public int iPointMaterialTextOffset { get; set; }

        /// <summary>
        /// Percent height of the linear material label text. When FlipSecondary is set, secondary
        /// materials use 100 minus this value, so 25 becomes 75.
        /// </summary>
        public int iLinearMaterialTextOffset { get; set; }

        /// <summary>
        /// Percent height of the line the point markers sit on; the point leaders also start there.
        /// </summary>
        public int iPointMaterialOffset { get; set; }
        /// <summary>
        /// Percent height of the drawn material lines. The lower ends of the break lines, the
        /// linear leader start points and the station leader ends also use it.
        /// </summary>
        public int iLineMaterialOffset { get; set; }
        /// <summary>
        /// Percent height of the primary station labels; flipped secondary labels use 100 minus
        /// this value.
        /// </summary>
        public int iStationLabelPlacementY { get; set; }

        public StyleProjectItem Styles { get; set; }

        //Material Options
        public bool bDrawStations { get; set; }
        /// <summary>
        /// Sets the visibility of both bubble groups, linear and point; the bubbles are still built
        /// when this is false.
        /// </summary>
        public bool bDrawBubbleAroundMatNum { get; set; }
        /// <summary>
        /// When true, material leaders are built and their group is shown. When false, no material
        /// leader geometry is created at all, unlike most of the visibility flags here.
        /// </summary>
        public bool bDrawMaterialLeader { get; set; }
        /// <summary>
        /// Sets only the visibility of the dimension line graphics; whether they exist depends on
        /// DimensionLinesSymbol.
        /// </summary>
        public bool bDrawDimensionLines { get; set; }
        /// <summary>
        /// Sets only the visibility of the dimension length texts, which are always created for
        /// each drawn linear material.
        /// </summary>
        public bool bDrawDimensionText { get; set; }
        /// <summary>
        /// Hides the point marker group when true; the markers are still created.
        /// </summary>
        public bool bDoNotDrawMarkerSymbols { get; set; }
        /// <summary>
        /// Sets the visibility of the vertical break lines drawn at both ends of each linear
        /// material.
        /// </summary>
        public bool bDrawBeaklines { get; set; }
        /// <summary>
        /// Builds the two match lines at the sides of the material area and sets their group's
        /// visibility.
        /// </summary>
        public bool bDrawMatchLines { get; set; }
        /// <summary>
        /// When true, each station list keeps only the first entry per rounded station, so a
        /// station shared by two materials gets one label.
        /// </summary>
        public bool bRemoveDups { get; set; }
        public bool bDoNotOverlapMaterialLabels { get; set; }
        /// <summary>
        /// Replaces the default 0.25-wide symbol for both the match lines and the break lines.
        /// </summary>
        public ArcGIS.Core.CIM.CIMLineSymbol BreakLinesSymbol { get; set; }
        /// <summary>
        /// Replaces the default 0.5-wide symbol used for every material and station leader line.
        /// </summary>
        public ArcGIS.Core.CIM.CIMLineSymbol LeaderLinesSymbol { get; set; }
        public ArcGIS.Core.CIM.CIMLineSymbol MatchLinesSymbol { get; set; }

        /// <summary>
        /// Dimension line graphics are built only when this is set. When it is null,
        /// CreateDimensionLine returns null and no dimension lines are drawn.
        /// </summary>
        public ArcGIS.Core.CIM.CIMLineSymbol DimensionLinesSymbol { get; set; }

        /// <summary>
        /// Moves the labels of secondary linear materials to the mirrored height within the band.
        /// </summary>
        public bool FlipSecondary { get; set; }
        /// <summary>
        /// Enables the second station pass, which draws the flipped entries at the mirrored height
        /// with the secondary alignment. The flag is also stored on the secondary entries.
        /// </summary>
        public bool FlipSecondaryStations { get; set; }
        /// <summary>
        /// Builds leaders from the station labels to the material line, and sets their group's
        /// visibility.
        /// </summary>
        public bool bDrawLeadersToStations { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Draws the whole band for one tile in a single call. The band geometry comes from
        /// BandRectangle and the station range from pTile; station text uses formatStation with
        /// middle dots replaced by periods. When rightToLeft is true, stations increase from right
        /// to left: the X mapping is mirrored, the lists are reversed and most overlap nudges go
        /// leftward. Cancellation through cps returns at once, before any grouping and before dtBOM
        /// is built. An exception outside the per-item handlers is logged and ends the call.
        /// </summary>
        public void DrawMaterials(Tile pTile, ArcGIS.Desktop.Layouts.Layout pPageLayout, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            try
            {
                string pUnit = string.Empty;
                double fltScale = 1.0;
                // Picks the dimension suffix and a scale. The scale only feeds
                // fltPercentBubbleOffset, which becomes 0.035 in US units or 0.0889 in metric.
                if (Units.ToUpper() == "US")
                {//'US
                    fltScale = 1; //1 foot = 1 unit
                    if (bReplaceFTwithSingleQuote)
                    {
                        pUnit = "'";
                    }
                    else
                    {
                        pUnit = " ft";
                    }
                }
                else if (Units.ToUpper() == "METRIC")
                {//metric
                    fltScale = 2.54; //1 cm = 1 unit: if page unit is cm
                    pUnit = " m";
                }
                else
                {
                    fltScale = 1;
                    pUnit = "Units";
                }
                // In a custom numeric format, a '#' prints a digit only when it is significant, so
                // 250.4 gives "250". With two decimal places the format becomes "#####.00" and
                // 250.4 gives "250.40".
                string format = "#####"; //eliminate the decimal if it's not used
                if (iStationDecimalPlaces > 0)
                {
                    string sDecimalPlaces = "";
                    for (int i = 0; i < iStationDecimalPlaces; i++)
                    {
                        sDecimalPlaces += "0";
                    }
                    // Appends one zero per decimal place, so 3 places give "#####.000".
                    format += "." + sDecimalPlaces;
                }

                //Get Band Rectangle Geometry
                var pEnvBand = BandRectangle.GetBounds(false);
                //Get band coordinates
                ArcGIS.Core.Geometry.Coordinate2D pCoordLL = new ArcGIS.Core.Geometry.Coordinate2D(pEnvBand.XMin + pTile.dEngineerMatchLineWidth, pEnvBand.YMin);
                // The four corners inset the band by the tile's match-line width on each side. A
                // 10-inch band with a 0.25 match-line width leaves a 9.5-inch material area. All
                // later X positions use these inset corners, while the break lines still reach up
                // to pEnvBand.YMax.
                ArcGIS.Core.Geometry.Coordinate2D pCoordLR = new ArcGIS.Core.Geometry.Coordinate2D(pEnvBand.XMax - pTile.dEngineerMatchLineWidth, pEnvBand.YMin);
                ArcGIS.Core.Geometry.Coordinate2D pCoordUR = new ArcGIS.Core.Geometry.Coordinate2D(pEnvBand.XMax - pTile.dEngineerMatchLineWidth, pEnvBand.YMax);
                ArcGIS.Core.Geometry.Coordinate2D pCoordUL = new ArcGIS.Core.Geometry.Coordinate2D(pEnvBand.XMin + pTile.dEngineerMatchLineWidth, pEnvBand.YMax);
                //Get the total x and y dims of the materials area
                double fltTotalYDimensionOfMatArea = pCoordUR.Y - pCoordLL.Y;  //inches
                // Distance the pipe dimension text is shifted below its dimension line, in page
                // units.
                double fltPercentBubbleOffset = 0.035 * fltScale; //inches
                double fltTotalXDimensionOfMatArea = pCoordLR.X - pCoordLL.X; //inches
                HorizontalAlignment horzAlignStationText = 0;
                HorizontalAlignment horzAlignStationTextSecondary = 0;

                //Determine left or right alignment for the station labels
                if (iHorizontalAlignmentStations == 2)
                {
                    // In cases 2 and 0 the primary and secondary alignments are mirror images of
                    // each other.
                    horzAlignStationText = HorizontalAlignment.Left;
                    horzAlignStationTextSecondary = HorizontalAlignment.Right;
                }
                else if (iHorizontalAlignmentStations == 1)
                {
                    horzAlignStationText = HorizontalAlignment.Center;
                    horzAlignStationTextSecondary = HorizontalAlignment.Center;
                }
                else if (iHorizontalAlignmentStations == 0)
                {
                    horzAlignStationText = HorizontalAlignment.Right;
                    horzAlignStationTextSecondary = HorizontalAlignment.Left;
                }

                // Each height below is the band's bottom plus a percent of its height. With YMin
                // 1.0, a height of 2.0 and an offset of 40, the value is 1.8.
                double fltPercentToLabels = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((double)iPointMaterialTextOffset * 0.01);
                double fltPercentToMapScaleLabels = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((double)iLinearMaterialTextOffset * 0.01);
                double fltPercentToLabelsBubbles = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((double)iPointMaterialOffset * 0.01);
                double fltPercentToMapScaleLabelsBubbles = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((double)iLineMaterialOffset * 0.01);
                double fltStationLabelYCoordPercent1 = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((double)iStationLabelPlacementY * 0.01);
                // Mirror of the primary station height: a placement of 20 gives 20 percent for
                // primary labels and 80 percent for secondary labels.
                double fltStationLabelYCoordPercent2 = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((100.0 - (double)iStationLabelPlacementY) * 0.01);

                // Default black symbols: 0.5 wide for the leaders and 0.25 wide for the match and
                // break lines. The custom properties below can replace them.
                ArcGIS.Core.CIM.CIMLineSymbol sLineSymbol = SymbolFactory.Instance.ConstructLineSymbol(ArcGIS.Core.CIM.CIMColor.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                ArcGIS.Core.CIM.CIMLineSymbol sLineSymbolThin = SymbolFactory.Instance.ConstructLineSymbol(ArcGIS.Core.CIM.CIMColor.CreateRGBColor(0, 0, 0, 100), 0.25, SimpleLineStyle.Solid);

                //Set up custom symbols
                if (!(BreakLinesSymbol == null)) { sLineSymbolThin = BreakLinesSymbol; }
                // Passed to AddBubble for every bubble; the leaders themselves are drawn with
                // sLineSymbol.
                CIMLineSymbol cLeaderSymbol = SymbolFactory.Instance.ConstructLineSymbol(ArcGIS.Core.CIM.CIMColor.CreateRGBColor(0, 0, 0, 100), 0.25, SimpleLineStyle.Solid);
                if (!(LeaderLinesSymbol == null)) { sLineSymbol = LeaderLinesSymbol; }

                // Station entries collected while the materials are drawn and used later by the
                // station passes. The primary list gets the non-secondary pipe and non-pipe
                // entries plus every point entry; the secondary list gets only the linear
                // materials flagged Secondary.
                List<StaEqSlopeClr> lstSlopeStaPri = new List<StaEqSlopeClr>();
                List<StaEqSlopeClr> lstSlopeStaSec = new List<StaEqSlopeClr>();

                // oListStationElements collects the material label texts from all three loops.
                // oListMaterialElements collects the linear materials' bubbles, which each later
                // linear bubble is checked against for overlap.
                IList<Element> oListStationElements = new List<Element>();
                IList<Element> oListMaterialElements = new List<Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> DimSymbols = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> DimElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                // MatBubbleSymbols receives every material leader line, BubbleElements the point
                // bubbles, and BubbleConnectorElements the break lines drawn at each linear
                // material's ends.
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> MatBubbleSymbols = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> BubbleElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> BubbleConnectorElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> pointElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> pOtherMaterialElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> pStationSymbols = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                System.Collections.Generic.IList<ArcGIS.Desktop.Layouts.Element> MatMatchSymbols = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();

                // Station length of the tile. Every X mapping divides by it, so a tile whose begin
                // and end stations are equal produces non-finite positions.
                double fltTileTotalStationDistance = pTile.dEndStation - pTile.dBeginStation; //feet or meters
                double fltXCoord = pCoordLL.X;

                // Origin of the X mapping: the left inset edge normally, or the right one when
                // stations run right to left.
                if (rightToLeft) { fltXCoord = pCoordLR.X; }

                // The match lines run the full band height along the left and right inset edges of
                // the material area.
                if (bDrawMatchLines)
                {
                    var pPointList2 = new List<Coordinate2D>
                    {
                        pCoordUL,
                        pCoordLL
                    };

                    var pPointList3 = new List<Coordinate2D>
                    {
                        pCoordUR,
                        pCoordLR
                    };
                    //Create line
                    var StationMatchLine = PolylineBuilder.CreatePolyline(pPointList2);
                    var StationMatchLine2 = PolylineBuilder.CreatePolyline(pPointList3);

                    if (rightToLeft) { var TempLine = StationMatchLine2; StationMatchLine2 = StationMatchLine; StationMatchLine = TempLine; }

                    //Make Graphic
                    ArcGIS.Desktop.Layouts.GraphicElement pMatchLineEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationMatchLine, sLineSymbolThin, "");
                    ArcGIS.Desktop.Layouts.GraphicElement pMatchLineEl2 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationMatchLine2, sLineSymbolThin, "");

                    MatMatchSymbols.Add(pMatchLineEl);
                    MatMatchSymbols.Add(pMatchLineEl2);
                }

                //Draw Stations
                System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element> ListAllStationTextElements = new System.Collections.Generic.List<ArcGIS.Desktop.Layouts.Element>();
                //Add begin station
                Coordinate2D mapPtIni2 = new Coordinate2D(pCoordLL.X, fltStationLabelYCoordPercent1);
                // The first station label sits at the left inset edge and shows the begin equation
                // station, or the end one when the band runs right to left. It seeds the overlap
                // list that later station labels are checked against.
                String pStationText = (!rightToLeft ? pTile.dBeginEquationStation : pTile.dEndEquationStation).ToString(formatStation).Replace("·", ".");
                ArcGIS.Desktop.Layouts.GraphicElement pGrhStationInit = GlobalFunctions.MakeTextElement(mapPtIni2, pPageLayout, pStationText, tsStationsTextStyle, 90, horzAlignStationText, ArcGIS.Core.CIM.VerticalAlignment.Bottom);
                ListAllStationTextElements.Add(pGrhStationInit);

                int iCounter = 0;

                int iCounterSecondary = 0;

                // Sorting by BegSta lets later bubbles be pushed away from earlier ones in station
                // order. The sorted lists replace the properties, and the local aliases below
                // refer to these same list objects.
                lstPipeLineMaterials = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(lstPipeLineMaterials, x => x.BegSta));
                lstNonPipeLineMaterials = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(lstNonPipeLineMaterials, x => x.BegSta));
                lstPointMaterials = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(lstPointMaterials, x => x.BegSta));
                var lstListPipeLineMaterials = lstPipeLineMaterials;
                var lstListNonPipeLineMaterials = lstNonPipeLineMaterials;
                var lstListStationMaterials = lstPointMaterials;

                System.GC.Collect();
                Globals.ProgressBox.WriteLine($"Drawing pipe linear materials ({lstListPipeLineMaterials.Count})");
                if (rightToLeft)
                {
                    // Reverse works in place on the property lists as well, so the BOM rows built
                    // later also come out in reversed order.
                    lstListPipeLineMaterials.Reverse();
                    lstListNonPipeLineMaterials.Reverse();
                    lstListStationMaterials.Reverse();
                }

                if (!rightToLeft) { fltXCoord = pCoordLL.X; } else { fltXCoord = pCoordLR.X; }
                // Pipe materials: each one is clipped to the tile and its stations mapped to X.
                // Then its line, optional label bubble and leader, dimension, break lines and
                // station entry are drawn or recorded.
                foreach (BOMPageData pObjLine in lstListPipeLineMaterials)
                {
                    try
                    {
                        // Materials entirely outside the tile are skipped. Materials that overlap
                        // the tile have their stations clipped in place to the tile bounds, and
                        // the BOM rows later hold those clipped values. On a tile from 1000 to
                        // 1500, a material from 900 to 1200 becomes 1000 to 1200.
                        if (pObjLine.EndSta < pTile.dBeginStation || pObjLine.BegSta > pTile.dEndStation) { continue; }
                        if (pObjLine.EndSta >= pTile.dEndStation) { pObjLine.EndSta = pTile.dEndStation; }
                        if (pObjLine.BegSta <= pTile.dBeginStation) { pObjLine.BegSta = pTile.dBeginStation; }

                        double fltXCoordBeginFeature = 0;
                        double fltXCoordEndFeature = 0;

                        //Draw Lines
                        double fltBeginStation = Math.Round(pObjLine.BegSta, 4);
                        double fltEndStation = Math.Round(pObjLine.EndSta, 4);

                        if (!rightToLeft)
                        {
                            // Linear mapping: with a tile from 1000 to 1500 and a 9.5-inch area
                            // starting at X 0.5, station 1200 maps to 0.5 + 0.4 * 9.5 = 4.3.
                            fltXCoordBeginFeature = fltXCoord + ((fltBeginStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                            fltXCoordEndFeature = fltXCoord + ((fltEndStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        }
                        else
                        {
                            // Mirrored mapping: the begin station is measured leftward from the
                            // right edge and gives the larger X. The swap keeps
                            // fltXCoordBeginFeature the smaller of the two.
                            fltXCoordEndFeature = fltXCoord - ((fltBeginStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                            fltXCoordBeginFeature = fltXCoord - ((fltEndStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        }
                        // Compared at two decimals, so a tiny floating-point overshoot past an
                        // edge still passes. Anything further out is logged with the tile page and
                        // MID and skipped.
                        if (Math.Round(fltXCoordEndFeature, 2) > Math.Round(pCoordLR.X, 2) || Math.Round(fltXCoordBeginFeature, 2) > Math.Round(pCoordLR.X, 2) ||
                            Math.Round(fltXCoordEndFeature, 2) < Math.Round(pCoordLL.X, 2) || Math.Round(fltXCoordBeginFeature, 2) < Math.Round(pCoordLL.X, 2))
                        { Globals.ProgressBox.WriteLine("Material location error on tile " + pTile.iPage + ".  MID: " + pObjLine.MID + ", " + fltXCoordBeginFeature.ToString("##") + ", " + fltXCoordEndFeature.ToString("##")); continue; }
                        if (iCounter > lstListPipeLineMaterials.Count)
                        { Globals.ProgressBox.WriteLine("Material location warning on tile " + pTile.iPage + ".  MID: " + pObjLine.MID + ", " + fltXCoordBeginFeature.ToString("##") + ", " + fltXCoordEndFeature.ToString("##")); continue; }

                        //Get color/weight
                        CIMSymbol linearSymb = GlobalFunctions.GetMyLinearSymbolFromLSYMS(pObjLine.MaterialDescription.SymbolKey).Symbol;

                        List<Coordinate2D> pCoordinates = new List<Coordinate2D>()
                        {
                                new Coordinate2D(fltXCoordBeginFeature, fltPercentToMapScaleLabelsBubbles),
                                new Coordinate2D(fltXCoordEndFeature, fltPercentToMapScaleLabelsBubbles)
                        };
                        // The material line is drawn at the line-material height across the mapped
                        // X range.
                        Polyline myPolylineAbovePrevious = PolylineBuilder.CreatePolyline(pCoordinates);
                        var pMatEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, myPolylineAbovePrevious, linearSymb, "");

                        pOtherMaterialElements.Add(pMatEl);

                        double fltPercentLabel = fltPercentToMapScaleLabels;
                        string strLabel = pObjLine.MaterialDescription.Label;

                        // Only materials marked IsLabel get a label, bubble and leader; the
                        // dimension and break lines below are drawn for every material that gets
                        // this far.
                        if (pObjLine.MaterialDescription.IsLabel)
                        {
                            if (pObjLine.MaterialDescription.Secondary && FlipSecondary)
                            {
                                // Secondary materials go to the mirrored height when FlipSecondary
                                // is set, so an offset of 25 gives 75 percent.
                                fltPercentLabel = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((100 - iLinearMaterialTextOffset) * 0.01);
                            }
                            List<Coordinate2D> pCoordinatesLabel = new List<Coordinate2D>()
                            {
                                new Coordinate2D(fltXCoordBeginFeature, fltPercentLabel),
                                new Coordinate2D(fltXCoordEndFeature, fltPercentLabel)
                            };
                            Polyline myPolylineAbovePreviousLabel = PolylineBuilder.CreatePolyline(pCoordinatesLabel);
                            // An empty label line skips the rest of this material, including its
                            // dimension, break lines and station entry.
                            if (myPolylineAbovePreviousLabel.IsEmpty == true)
                            {
                                continue;
                            }

                            // The label is centered on the point 0.5 layout units along its line
                            // from the begin end, because the distance is passed as a length
                            // rather than a ratio.
                            ArcGIS.Desktop.Layouts.GraphicElement pLabelEl = GlobalFunctions.MakeTextElement(
                               GeometryEngine.Instance.QueryPoint(myPolylineAbovePreviousLabel, 0, 0.5, AsRatioOrLength.AsLength).Coordinate2D
                                                               , pPageLayout
                                                               , strLabel
                                                               , tsLineLabelsTextStyle
                                                               , 0
                                                               , HorizontalAlignment.Center
                                                               , ArcGIS.Core.CIM.VerticalAlignment.Center
                                                               );

                            //Add a bubble around the label
                            Envelope pLblElEnv = pLabelEl.GetBounds(false);
                            Coordinate2D pLblElGeomCtr = (GeometryEngine.Instance.Centroid(pLblElEnv)).Coordinate2D;
                            // The leader's start point is taken now, from the label's original
                            // center over the material line. After a nudge, the leader therefore
                            // runs from the material to the moved bubble.
                            Coordinate2D pOrgLeaderLblPoint = new Coordinate2D(pLblElGeomCtr.X, fltPercentToMapScaleLabelsBubbles);
                            // AddBubble returns null on failure, which leaves pEnvThisBubble null
                            // and skips the leader and the overlap list entry below.
                            Element pMatBubble = AddBubble(pLabelEl, pPageLayout, cLeaderSymbol);
                            ArcGIS.Core.Geometry.Envelope pEnvThisBubble = null;
                            if (pMatBubble != null)
                            {
                                pEnvThisBubble = pMatBubble.GetBounds();
                            }

                            // Overlap resolution: while the bubble meets any earlier linear
                            // bubble, it is moved so its left edge sits 0.0075 right of the first
                            // bubble it meets. When right to left, its right edge is placed 0.0075
                            // left of that bubble instead. The check then repeats until nothing is
                            // hit. With an earlier bubble whose XMax is 3.2, the new left edge is
                            // 3.2075.
                            if (oListMaterialElements.Count > 0)
                            {//Verify This Bubble doesn't overlap existing bubbles
                                try
                                {
                                    bool bOverlap = oListMaterialElements.Any(element =>
                                        GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)));
                                    while (bOverlap)
                                    {
                                        foreach (var element in oListMaterialElements)
                                        {
                                            if (GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)))
                                            {
                                                if (!rightToLeft)
                                                {
                                                    //If it does, move the label
                                                    double fltX2 = element.GetBounds(true).XMax + 0.0075;
                                                    pMatBubble.SetAnchor(ArcGIS.Core.CIM.Anchor.LeftMidPoint);
                                                    pMatBubble.SetAnchorPoint(new Coordinate2D(fltX2, pEnvThisBubble.YMax));
                                                    pMatBubble.SetX(fltX2);
                                                    pEnvThisBubble = pMatBubble.GetBounds(false);
                                                    break;
                                                }
                                                else if (rightToLeft)
                                                {
                                                    //If it does, move the label
                                                    double fltX2 = element.GetBounds(true).XMin - 0.0075;
                                                    pMatBubble.SetAnchor(ArcGIS.Core.CIM.Anchor.RightMidPoint);
                                                    pMatBubble.SetAnchorPoint(new Coordinate2D(fltX2, pEnvThisBubble.YMax));
                                                    pMatBubble.SetX(fltX2);
                                                    pEnvThisBubble = pMatBubble.GetBounds(false);
                                                    break;
                                                }
                                            }
                                        }
                                        bOverlap = oListMaterialElements.Any(element =>
                                            GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)));
                                    }

                                    // The label text then follows its bubble to the bubble's
                                    // center. An exception anywhere in this block ends the
                                    // adjustment, keeping whatever moves were already made.
                                    pLabelEl.SetAnchor(ArcGIS.Core.CIM.Anchor.RightMidPoint);
                                    pLabelEl.SetAnchorPoint(pEnvThisBubble.CenterCoordinate);
                                    pLabelEl.SetX(pEnvThisBubble.CenterCoordinate.X);
                                    pLabelEl.SetY(pEnvThisBubble.CenterCoordinate.Y);
                                }
                                catch (Exception ex) { }
                            }
                            // The leader runs from the original point on the material line to the
                            // bubble's bottom edge, or to its top edge when the label sits below
                            // the material line.
                            if (bDrawMaterialLeader && pMatBubble != null)
                            {
                                pEnvThisBubble = pMatBubble.GetBounds();
                                Coordinate2D pCoordBubbleTop = new Coordinate2D(pEnvThisBubble.CenterCoordinate.X, pEnvThisBubble.YMin);
                                if (fltPercentLabel < fltPercentToMapScaleLabelsBubbles) { pCoordBubbleTop = new Coordinate2D(pEnvThisBubble.CenterCoordinate.X, pEnvThisBubble.YMax); }
                                var pBubblePolyList = new List<Coordinate2D>
                                {
                                    pOrgLeaderLblPoint,
                                    pCoordBubbleTop
                                };
                                Polyline pLeaderPoly = PolylineBuilder.CreatePolyline(pBubblePolyList);
                                ArcGIS.Desktop.Layouts.GraphicElement pLeaderEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLeaderPoly, sLineSymbol, "");
                                if (pLeaderEl != null) { MatBubbleSymbols.Add(pLeaderEl); }
                            }

                            // Only the bubble joins the overlap list, so later linear bubbles
                            // avoid it; the label text goes to the label group.
                            if (pMatBubble != null)
                            {
                                oListMaterialElements.Add(pMatBubble);
                            }
                            if (pLabelEl != null)
                            {
                                oListStationElements.Add(pLabelEl);
                            }
                        }

                        //Draw dimension line
                        double fltPercentDimension = 50;
                        // DimPlacement is a percent of band height; zero or a negative value falls
                        // back to the middle, 50.
                        if (pObjLine.MaterialDescription.DimPlacement > 0)
                        {
                            fltPercentDimension = pObjLine.MaterialDescription.DimPlacement;
                        }
                        else
                        {
                            fltPercentDimension = 50;
                        }
                        double fltPercentDimensionLine = pCoordLL.Y + fltTotalYDimensionOfMatArea * (fltPercentDimension / 100.0);
                        // The pipe dimension text sits fltPercentBubbleOffset below the dimension
                        // line.
                        double fltPercentDimensinTextt = pCoordLL.Y + fltTotalYDimensionOfMatArea * (fltPercentDimension / 100.0) - fltPercentBubbleOffset;
                        Coordinate2D startpoint = new Coordinate2D(fltXCoordBeginFeature, fltPercentDimensionLine);
                        Coordinate2D endpoint = new Coordinate2D(fltXCoordEndFeature, fltPercentDimensionLine);

                        // Null when DimensionLinesSymbol is unset; in that case no dimension
                        // graphic is kept.
                        Element pDimSymbol = CreateDimensionLine(startpoint, endpoint, pPageLayout);
                        Envelope pEnvDim = pDimSymbol?.GetBounds();
                        if (pDimSymbol != null) { DimSymbols.Add(pDimSymbol); }
                        // The length shown is the clipped station span, so a material from 900 to
                        // 1200 on a tile starting at 1000 reads 200.
                        double fltDimensionLength = fltEndStation - fltBeginStation;

                        //Draw dimension text
                        string strUpperLowerDimText = pUnit;
                        if (bUpperCase) { strUpperLowerDimText = strUpperLowerDimText.ToUpper(); }
                        Coordinate2D pCoordGeomDimText = new Coordinate2D((fltXCoordBeginFeature + fltXCoordEndFeature) * 0.5, fltPercentDimensinTextt);
                        // The text is the length plus the suffix, for example "200 ft", or "200'"
                        // with the quote option.
                        ArcGIS.Desktop.Layouts.GraphicElement pDimTextEl = GlobalFunctions.MakeTextElement(pCoordGeomDimText
                                                                        , pPageLayout
                                                                        , fltDimensionLength.ToString(format) + strUpperLowerDimText
                                                                        , tsDimensionsTextStyle
                                                                        , 0
                                                                        , HorizontalAlignment.Center
                                                                        , VerticalAlignment.Top
                                                                        );
                        // Re-anchors the text so its top-left corner sits on the computed point,
                        // so the text extends right and down from the span's midpoint.
                        pDimTextEl.SetAnchor(ArcGIS.Core.CIM.Anchor.TopLeftCorner);
                        pDimTextEl.SetAnchorPoint(pCoordGeomDimText);
                        DimElements.Add(pDimTextEl);

                        //Draw Beaklines
                        var pPointList1 = new List<Coordinate2D>
                        {
                            new Coordinate2D(fltXCoordBeginFeature, pEnvBand.YMax),
                            new Coordinate2D(fltXCoordBeginFeature, fltPercentToMapScaleLabelsBubbles)
                        };

                        var pPointList2 = new List<Coordinate2D>
                        {
                            new Coordinate2D(fltXCoordEndFeature, pEnvBand.YMax),
                            new Coordinate2D(fltXCoordEndFeature, fltPercentToMapScaleLabelsBubbles)
                        };
                        //Create line
                        var StationBreakLine = PolylineBuilder.CreatePolyline(pPointList1);
                        var StationBreakLine2 = PolylineBuilder.CreatePolyline(pPointList2);

                        //Make Graphic
                        ArcGIS.Desktop.Layouts.GraphicElement pbreaklineEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationBreakLine, sLineSymbolThin, "");
                        ArcGIS.Desktop.Layouts.GraphicElement pbreaklineEl2 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationBreakLine2, sLineSymbolThin, "");

                        BubbleConnectorElements.Add(pbreaklineEl);
                        BubbleConnectorElements.Add(pbreaklineEl2);

                        // Secondary pipe materials record one entry at BegSta that carries
                        // EndSlopeSta and the FlipSecondaryStations flag. Primary ones record
                        // BegSta with BegSlopeSta and no flip. Stations are rounded to whole
                        // units, so 1234.6 becomes 1235.
                        if (pObjLine.MaterialDescription.Secondary)
                        {
                            lstSlopeStaSec.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.BegSta),
                                EQStation = (int)Math.Round(pObjLine.BegEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.EndSlopeSta),
                                flip = FlipSecondaryStations
                            });
                        }
                        else
                        {
                            lstSlopeStaPri.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.BegSta),
                                EQStation = (int)Math.Round(pObjLine.BegEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.BegSlopeSta),
                                flip = false
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one material is logged and the loop moves on to the next;
                        // MID -1 gets its own message.
                        if (pObjLine != null)
                        {
                            if (pObjLine.MID == -1)
                            {
                                Globals.ProgressBox.WriteLine("MID -1 Material did not draw.  " + ex.Message + ", " + ex.StackTrace);
                            }
                            else
                            {
                                Globals.ProgressBox.WriteLine("Error Drawing Line Material with MID " + pObjLine.MID + ":  " + ex.Message + ", " + ex.StackTrace);
                            }
                        }
                        else
                        {
                            Globals.ProgressBox.WriteLine("Error Drawing Line Material (no MID):  " + ex.Message + ", " + ex.StackTrace);
                        }
                    }

                    // Materials skipped by continue never reach this counter or the cancellation
                    // check below.
                    iCounter++;
                    // A cancel request returns at once. No groups are created, and dtBOM is not
                    // rebuilt.
                    if (cps.CancellationTokenSource.IsCancellationRequested) { return; }
                }

                System.GC.Collect();
                Globals.ProgressBox.WriteLine($"Drawing non-pipe linear materials ({lstListNonPipeLineMaterials.Count})");
                if (!rightToLeft) { fltXCoord = pCoordLL.X; } else { fltXCoord = pCoordLR.X; }
                // Non-pipe linear materials follow the pipe steps with these differences: no
                // clipping to the tile, an exact rather than rounded bounds check, and a label
                // placed by passing its line to MakeTextElement. The dimension text also gets no
                // downward shift and no re-anchoring, and each material records two station
                // entries, one for its begin and one for its end.
                foreach (BOMPageData pObjLine in lstListNonPipeLineMaterials)
                {
                    try
                    {
                        double fltXCoordBeginFeature = 0;
                        double fltXCoordEndFeature = 0;

                        //Draw Lines
                        double fltBeginStation = Math.Round(pObjLine.BegSta, 4);
                        double fltEndStation = Math.Round(pObjLine.EndSta, 4);

                        if (!rightToLeft)
                        {
                            fltXCoordBeginFeature = fltXCoord + ((fltBeginStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                            fltXCoordEndFeature = fltXCoord + ((fltEndStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        }
                        else
                        {
                            fltXCoordEndFeature = fltXCoord - ((fltBeginStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                            fltXCoordBeginFeature = fltXCoord - ((fltEndStation - pTile.dBeginStation) / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        }
                        // Without clipping, a material that reaches past the tile maps outside the
                        // area, so it is logged and skipped here.
                        if (fltXCoordEndFeature > pCoordLR.X || fltXCoordBeginFeature > pCoordLR.X || fltXCoordEndFeature < pCoordLL.X || fltXCoordBeginFeature < pCoordLL.X)
                        { Globals.ProgressBox.WriteLine("Material location error on tile " + pTile.iPage + ".  MID: " + pObjLine.MID + ", " + fltXCoordBeginFeature.ToString("##") + ", " + fltXCoordEndFeature.ToString("##")); continue; }
                        // This only logs a warning; the material is still drawn.
                        if (iCounterSecondary >= lstListNonPipeLineMaterials.Count)
                        { Globals.ProgressBox.WriteLine("Material location warning on tile " + pTile.iPage + ".  MID: " + pObjLine.MID + ", " + fltXCoordBeginFeature.ToString("##") + ", " + fltXCoordEndFeature.ToString("##")); }

                        //Get color/weight
                        CIMLineSymbol cLinearSymb = (CIMLineSymbol)GlobalFunctions.GetMyLinearSymbolFromLSYMS(pObjLine.MaterialDescription.SymbolKey).Symbol;
                        Polyline myPolylineAbovePrevious = PolylineBuilder.CreatePolyline(new List<Coordinate2D>()
                        {
                                new Coordinate2D(fltXCoordBeginFeature, fltPercentToMapScaleLabelsBubbles),
                                new Coordinate2D(fltXCoordEndFeature, fltPercentToMapScaleLabelsBubbles)
                        });

                        var pMatEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, myPolylineAbovePrevious, cLinearSymb, "");

                        pOtherMaterialElements.Add(pMatEl);

                        double fltPercentLabel = fltPercentToMapScaleLabels;
                        string strLabel = pObjLine.MaterialDescription.Label;

                        if (pObjLine.MaterialDescription.IsLabel)
                        {
                            if (pObjLine.MaterialDescription.Secondary && FlipSecondary)
                            {
                                fltPercentLabel = pCoordLL.Y + fltTotalYDimensionOfMatArea * ((100 - iLinearMaterialTextOffset) * 0.01);
                            }
                            Polyline myPolylineAbovePreviousLabel = PolylineBuilder.CreatePolyline(
                            new List<Coordinate2D>()
                            {
                            new Coordinate2D(fltXCoordBeginFeature, fltPercentLabel),
                            new Coordinate2D(fltXCoordEndFeature,fltPercentLabel)
                            });

                            ArcGIS.Desktop.Layouts.GraphicElement pLabelEl = GlobalFunctions.MakeTextElement(
                                new Coordinate2D()
                                                               , pPageLayout
                                                               , strLabel
                                                               , tsLineLabelsTextStyle
                                                               , 0
                                                               , HorizontalAlignment.Center
                                                               , ArcGIS.Core.CIM.VerticalAlignment.Center
                                                               , myPolylineAbovePreviousLabel
                                );

                            //Add a bubble around the label
                            Envelope pLblElEnv = pLabelEl.GetBounds(false);
                            Coordinate2D pLblElGeomCtr = (GeometryEngine.Instance.Centroid(pLblElEnv)).Coordinate2D;
                            Coordinate2D pOrgLeaderLblPoint = new Coordinate2D(pLblElGeomCtr.X, fltPercentToMapScaleLabelsBubbles);
                            Element pMatBubble = AddBubble(pLabelEl, pPageLayout, cLeaderSymbol);
                            ArcGIS.Core.Geometry.Envelope pEnvThisBubble = null;
                            if (pMatBubble != null)
                            {
                                pEnvThisBubble = pMatBubble.GetBounds();
                            }

                            // Same overlap resolution as for the pipe labels, but the bubble is
                            // always pushed rightward, anchored on its left midpoint, whatever the
                            // band direction.
                            if (oListMaterialElements.Count > 0)
                            {//Verify This Bubble doesn't overlap existing bubbles
                                try
                                {
                                    bool bOverlap = oListMaterialElements.Any(element =>
                                        GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)));
                                    while (bOverlap)
                                    {
                                        foreach (var element in oListMaterialElements)
                                        {
                                            if (GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)))
                                            {
                                                //If it does, move the label
                                                double fltX2 = element.GetBounds(true).XMax + 0.0075;
                                                pMatBubble.SetAnchor(ArcGIS.Core.CIM.Anchor.LeftMidPoint);
                                                pMatBubble.SetAnchorPoint(new Coordinate2D(fltX2, pEnvThisBubble.YMax));
                                                pMatBubble.SetX(fltX2);
                                                pEnvThisBubble = pMatBubble.GetBounds(false);
                                                break;
                                            }
                                        }
                                        bOverlap = oListMaterialElements.Any(element =>
                                            GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)));
                                    }

                                    pLabelEl.SetAnchor(ArcGIS.Core.CIM.Anchor.RightMidPoint);
                                    pLabelEl.SetAnchorPoint(pEnvThisBubble.CenterCoordinate);
                                    pLabelEl.SetX(pEnvThisBubble.CenterCoordinate.X);
                                    pLabelEl.SetY(pEnvThisBubble.CenterCoordinate.Y);
                                }
                                catch (Exception ex) { }
                            }
                            if (bDrawMaterialLeader && pMatBubble != null)
                            {
                                pEnvThisBubble = pMatBubble.GetBounds();
                                Coordinate2D pCoordBubbleTop = new Coordinate2D(pEnvThisBubble.CenterCoordinate.X, pEnvThisBubble.YMin);
                                if (fltPercentLabel < fltPercentToMapScaleLabelsBubbles) { pCoordBubbleTop = new Coordinate2D(pEnvThisBubble.CenterCoordinate.X, pEnvThisBubble.YMax); }
                                Polyline pLinePolyNew = PolylineBuilder.CreatePolyline(new List<Coordinate2D>()
                             {
                                      pOrgLeaderLblPoint,
                                     pCoordBubbleTop
                                   });
                                ArcGIS.Desktop.Layouts.GraphicElement pLeaderEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLinePolyNew, sLineSymbol, "");
                                if (pLeaderEl != null) { MatBubbleSymbols.Add(pLeaderEl); }
                            }
                            if (pMatBubble != null)
                            {
                                oListMaterialElements.Add(pMatBubble);
                            }
                            if (pLabelEl != null)
                            {
                                oListStationElements.Add(pLabelEl);
                            }
                        }

                        //Draw dimension line
                        double fltPercentDimension = 50;
                        if (pObjLine.MaterialDescription.DimPlacement > 0)
                        {
                            fltPercentDimension = pObjLine.MaterialDescription.DimPlacement;
                        }
                        else
                        {
                            fltPercentDimension = 50;
                        }
                        double fltPercentDimensionLine = pCoordLL.Y + fltTotalYDimensionOfMatArea * (fltPercentDimension / 100.0);
                        // Unlike the pipe text, this text sits at the dimension line's own height
                        // with no offset.
                        double fltPercentDimensinTextt = pCoordLL.Y + fltTotalYDimensionOfMatArea * (fltPercentDimension / 100.0);
                        Coordinate2D startpoint = new Coordinate2D(fltXCoordBeginFeature, fltPercentDimensionLine);
                        Coordinate2D endpoint = new Coordinate2D(fltXCoordEndFeature, fltPercentDimensionLine);

                        Element pDimSymbol = CreateDimensionLine(startpoint, endpoint, pPageLayout);
                        Envelope pEnvDim = pDimSymbol?.GetBounds();
                        if (pDimSymbol != null) { DimSymbols.Add(pDimSymbol); }

                        double fltDimensionLength = fltEndStation - fltBeginStation;

                        //Draw dimension text
                        string strUpperLowerDimText = pUnit;
                        if (bUpperCase == true) { strUpperLowerDimText = strUpperLowerDimText.ToUpper(); }
                        // The text is the length, a space, then the suffix.
                        ArcGIS.Desktop.Layouts.GraphicElement pDimTextEl = GlobalFunctions.MakeTextElement(new Coordinate2D((fltXCoordBeginFeature + fltXCoordEndFeature) * 0.5, fltPercentDimensinTextt)
                                                                        , pPageLayout
                                                                        , fltDimensionLength.ToString(format) + " " + strUpperLowerDimText
                                                                        , tsDimensionsTextStyle
                                                                        , 0
                                                                        , HorizontalAlignment.Center
                                                                        , ArcGIS.Core.CIM.VerticalAlignment.Top
                                                                        );

                        DimElements.Add(pDimTextEl);

                        //Draw Beaklines
                        var pPointList1 = new List<Coordinate2D>
                        {
                            new Coordinate2D(fltXCoordBeginFeature, pEnvBand.YMax),
                            new Coordinate2D(fltXCoordBeginFeature, fltPercentToMapScaleLabelsBubbles)
                        };

                        var pPointList2 = new List<Coordinate2D>
                        {
                            new Coordinate2D(fltXCoordEndFeature, pEnvBand.YMax),
                            new Coordinate2D(fltXCoordEndFeature, fltPercentToMapScaleLabelsBubbles)
                        };
                        //Create line
                        var StationBreakLine = PolylineBuilder.CreatePolyline(pPointList1);
                        var StationBreakLine2 = PolylineBuilder.CreatePolyline(pPointList2);

                        //Make Graphic
                        ArcGIS.Desktop.Layouts.GraphicElement pbreaklineEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationBreakLine, sLineSymbolThin, "");
                        ArcGIS.Desktop.Layouts.GraphicElement pbreaklineEl2 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, StationBreakLine2, sLineSymbolThin, "");

                        BubbleConnectorElements.Add(pbreaklineEl);
                        BubbleConnectorElements.Add(pbreaklineEl2);

                        // Both ends of a non-pipe material become station entries. Secondary ones
                        // carry the FlipSecondaryStations flag, so the secondary pass can pick
                        // them up.
                        if (pObjLine.MaterialDescription.Secondary)
                        {
                            lstSlopeStaSec.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.BegSta),
                                EQStation = (int)Math.Round(pObjLine.BegEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.BegSlopeSta),
                                flip = FlipSecondaryStations && pObjLine.MaterialDescription.Secondary
                            });
                            lstSlopeStaSec.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.EndSta),
                                EQStation = (int)Math.Round(pObjLine.EndEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.EndSlopeSta),
                                flip = FlipSecondaryStations && pObjLine.MaterialDescription.Secondary
                            });
                        }
                        else
                        {
                            lstSlopeStaPri.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.BegSta),
                                EQStation = (int)Math.Round(pObjLine.BegEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.BegSlopeSta),
                                flip = false
                            });
                            lstSlopeStaPri.Add(new StaEqSlopeClr()
                            {
                                Station = (int)Math.Round(pObjLine.EndSta),
                                EQStation = (int)Math.Round(pObjLine.EndEquationSta),
                                SlopeStation = (int)Math.Round(pObjLine.EndSlopeSta),
                                flip = false
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        if (pObjLine != null)
                        {
                            Globals.ProgressBox.WriteLine("Error Drawing Line Material with MID " + pObjLine.MID + ":  " + ex.Message + ", " + ex.StackTrace);
                        }
                        else
                        {
                            Globals.ProgressBox.WriteLine("Error Drawing Line Material (no MID):  " + ex.Message + ", " + ex.StackTrace);
                        }
                    }
                    iCounterSecondary++;
                    if (cps.CancellationTokenSource.IsCancellationRequested) { return; }
                }

                System.GC.Collect();
                Globals.ProgressBox.WriteLine($"Drawing point materials ({lstListStationMaterials.Count})");
                // Point materials: each gets a marker at its mapped BegSta on the point-marker
                // line, an optional label bubble with its own overlap pass, and one primary
                // station entry that may carry a color.
                foreach (BOMPageData pObjPoint in lstListStationMaterials)
                {
                    try
                    {
                        //Draw Points
                        double fltPointBeginStation = Math.Round(pObjPoint.BegSta, 4) - pTile.dBeginStation;
                        // Uses fltXCoord as the non-pipe pass left it. Points are not filtered to
                        // the tile, so a point outside the tile range maps outside the band.
                        double fltXCoordPoint = fltXCoord + (fltPointBeginStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        if (rightToLeft) { fltXCoordPoint = fltXCoord - (fltPointBeginStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea; }

                        //Create coordinate
                        var vCoor = new Coordinate2D(fltXCoordPoint, fltPercentToLabelsBubbles);

                        var pMapPoint = vCoor.ToMapPoint();

                        //Get Symbol
                        ArcGIS.Desktop.Mapping.SymbolStyleItem pStyleitem = GlobalFunctions.GetMyPointSymbolFromPSYMS(pObjPoint.MaterialDescription.SymbolKey);
                        // A null style item skips only the marker; the label and the station entry
                        // are still made.
                        if (pStyleitem != null)
                        {
                            ArcGIS.Core.CIM.CIMPointSymbol pointSymbol = ((ArcGIS.Core.CIM.CIMPointSymbol)pStyleitem.Symbol);
                            ArcGIS.Desktop.Layouts.GraphicElement pMarkerEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pMapPoint, pointSymbol, "");
                            if (pMarkerEl != null) { pointElements.Add(pMarkerEl); }
                        }

                        if (pObjPoint.MaterialDescription.IsLabel)
                        {
                            // The label sits at the marker's X, at the point-label height.
                            Coordinate2D pMatLabelPoint = new Coordinate2D(pMapPoint.X, fltPercentToLabels);
                            string strMatLabelPoint = pObjPoint.MaterialDescription.Label;
                            ArcGIS.Desktop.Layouts.GraphicElement pTxtEl = GlobalFunctions.MakeTextElement(pMatLabelPoint
                                                               , pPageLayout
                                                               , strMatLabelPoint
                                                               , tsPointLabelsTextStyle
                                                               , 0
                                                               , HorizontalAlignment.Center
                                                               , ArcGIS.Core.CIM.VerticalAlignment.Center
                                                              );
                            //Add a bubble around the label
                            Element pMatPointBubble = AddBubble(pTxtEl, pPageLayout, cLeaderSymbol);
                            if (pMatPointBubble != null)
                            {
                                //check overlap with the previous point bubbles
                                ArcGIS.Core.Geometry.Envelope pEnvThisBubble = pMatPointBubble.GetBounds();
                                // Point bubbles are checked only against earlier point bubbles,
                                // not against linear bubbles. Each hit moves the bubble 0.0075
                                // past the hit bubble, rightward, or leftward when right to left.
                                // The anchor's Y is taken from the top of the last point bubble
                                // added.
                                if (BubbleElements.Count > 0)
                                {
                                    try
                                    {
                                        var lastElement = BubbleElements[BubbleElements.Count - 1];
                                        ArcGIS.Core.Geometry.Envelope pEnvLastChecked = lastElement.GetBounds();
                                        bool bOverlap = BubbleElements.Any(element =>
                                            GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(true)));
                                        while (bOverlap)
                                        {
                                            foreach (var element in BubbleElements)
                                            {
                                                if (GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(false)))
                                                {
                                                    double fltX2 = element.GetBounds(false).XMax + 0.0075;
                                                    pMatPointBubble.SetAnchor(ArcGIS.Core.CIM.Anchor.LeftMidPoint);
                                                    if (rightToLeft)
                                                    {
                                                        fltX2 = element.GetBounds(false).XMin - 0.0075;
                                                        pMatPointBubble.SetAnchor(ArcGIS.Core.CIM.Anchor.RightMidPoint);
                                                    }
                                                    pMatPointBubble.SetAnchorPoint(new Coordinate2D(fltX2, pEnvLastChecked.YMax));
                                                    pMatPointBubble.SetX(fltX2);
                                                    pEnvThisBubble = pMatPointBubble.GetBounds(false);
                                                    break;
                                                }
                                            }
                                            bOverlap = BubbleElements.Any(element =>
                                                GeometryEngine.Instance.Intersects(pEnvThisBubble, element.GetBounds(false)));
                                        }

                                        pTxtEl.SetAnchor(ArcGIS.Core.CIM.Anchor.RightMidPoint);
                                        pTxtEl.SetAnchorPoint(pEnvThisBubble.CenterCoordinate);
                                        pTxtEl.SetX(pEnvThisBubble.CenterCoordinate.X);
                                        pTxtEl.SetY(pEnvThisBubble.CenterCoordinate.Y);

                                    }
                                    catch (Exception ex) { }
                                }
                                // Added after its adjustment, so it becomes an obstacle for the
                                // point bubbles that follow.
                                BubbleElements.Add(pMatPointBubble);
                                if (bDrawMaterialLeader)
                                {
                                    Coordinate2D pCoordStationLabeBubble = new Coordinate2D(pMapPoint.X, fltPercentToLabelsBubbles);

                                    Coordinate2D pCoordBubbleToUse = new Coordinate2D();
                                    pEnvThisBubble = pMatPointBubble.GetBounds(false);

                                    // The leader ends at the bubble edge facing the marker line:
                                    // the bottom edge when the bubble's center is above that line,
                                    // the top edge otherwise.
                                    if (pEnvThisBubble.Extent.CenterCoordinate.Y > pCoordStationLabeBubble.Y) { pCoordBubbleToUse.X = pEnvThisBubble.Extent.CenterCoordinate.X; pCoordBubbleToUse.Y = pEnvThisBubble.YMin; }
                                    else { pCoordBubbleToUse.X = pEnvThisBubble.Extent.CenterCoordinate.X; pCoordBubbleToUse.Y = pEnvThisBubble.YMax; }
                                    var pPointListBubbleLine = new List<Coordinate2D>
                                    {
                                        pCoordStationLabeBubble,
                                        pCoordBubbleToUse
                                    };

                                    Polyline pLinePolyNew = PolylineBuilder.CreatePolyline(pPointListBubbleLine);
                                    ArcGIS.Desktop.Layouts.GraphicElement pLineEl2 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLinePolyNew, sLineSymbol, "");
                                    if (pLineEl2 != null) { MatBubbleSymbols.Add(pLineEl2); }
                                }
                            }
                            if (pTxtEl != null) { oListStationElements.Add(pTxtEl); }
                        }

                        // Each point that gets this far adds a primary entry, labelled or not; its
                        // StationColor later tints that station's label.
                        lstSlopeStaPri.Add(new StaEqSlopeClr()
                        {
                            Station = (int)Math.Round(pObjPoint.BegSta),
                            EQStation = (int)Math.Round(pObjPoint.BegEquationSta),
                            SlopeStation = (int)Math.Round(pObjPoint.BegSlopeSta),
                            flip = FlipSecondaryStations && pObjPoint.MaterialDescription.Secondary,
                            color = pObjPoint.MaterialDescription.StationColor
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure on one point is logged with its MID, and the loop continues
                        // with the next point.
                        if (pObjPoint != null)
                        {
                            Globals.ProgressBox.WriteLine("Error Drawing Point Material with MID " + pObjPoint.MID + ":  " + ex.Message + ", " + ex.StackTrace);
                        }
                        else
                        {
                            Globals.ProgressBox.WriteLine("Error Drawing Point Material (no MID):  " + ex.Message + ", " + ex.StackTrace);
                        }
                    }
                    // Cancellation returns before the station labels, the grouping and the BOM
                    // step.
                    if (cps.CancellationTokenSource.IsCancellationRequested) { return; }
                }

                System.GC.Collect();

                // The station passes map stations with the same formula as the materials, from
                // this reset origin.
                if (!rightToLeft) { fltXCoord = pCoordLL.X; } else { fltXCoord = pCoordLR.X; }
                //Get the list of primary stations and decide what to draw
                var lstListPrimary = System.Linq.Enumerable.OrderBy(lstSlopeStaPri, x => x.Station);

                List<StaEqSlopeClr> lstPri = null;
                if (bRemoveDups)
                {
                    // OrderBy keeps the recording order among equal stations, so DistinctBy keeps
                    // the first entry recorded at each station. When a pipe entry and a point
                    // entry share a rounded station, the pipe entry wins, along with its lack of
                    // color.
                    lstPri = System.Linq.Enumerable.ToList(System.Linq.Enumerable.DistinctBy(lstListPrimary, x => x.Station));
                }
                else
                {
                    lstPri = System.Linq.Enumerable.ToList(lstListPrimary);
                }
                Globals.ProgressBox.WriteLine("Drawing Material Band Stations...");

                Envelope pOutlineSta = null;
                foreach (var v in lstPri)
                {
                    double flStationValue = v.Station;
                    double flStationValueEQ = v.EQStation;
                    // Stations that round to the tile's begin or end are skipped, since the first
                    // and last labels show those ends.
                    if (Math.Round(flStationValue) != Math.Round(pTile.dBeginStation) && Math.Round(flStationValue) != Math.Round(pTile.dEndStation))
                    {
                        double fltXCoordStation = flStationValue - pTile.dBeginStation;
                        double fltXCoordStationPercent = fltXCoord + (fltXCoordStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                        if (rightToLeft) { fltXCoordStationPercent = fltXCoord - (fltXCoordStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea; }
                        var vCoor = new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent1);
                        // Labels show the equation station, while the raw station sets the
                        // position.
                        String sStationText2 = flStationValueEQ.ToString(formatStation).Replace("·", ".");

                        CIMColor pColor = null;
                        // Zero and -16777216 leave pColor null. Any other value is converted
                        // through mediacolorfromint into an RGB CIM color for this label.
                        if (v.color == 0 || v.color == -16777216)
                        { pColor = null; }
                        else
                        { System.Windows.Media.Color inputColor = GlobalFunctions.mediacolorfromint(v.color); pColor = ColorFactory.Instance.CreateRGBColor(inputColor.R, inputColor.G, inputColor.B); }

                        ArcGIS.Desktop.Layouts.GraphicElement pGrhStationBuffered = GlobalFunctions.MakeTextElement(vCoor
                                                                         , pPageLayout
                                                                         , sStationText2
                                                                         , tsStationsTextStyle
                                                                         , 90
                                                                         , horzAlignStationText
                                                                         , VerticalAlignment.Bottom
                                                                         , null
                                                                         , ArcGIS.Core.CIM.Anchor.BottomLeftCorner
                                                                         , pColor
                                                                         );
                        // Overlap is checked against every station label so far, including the
                        // begin label. On a hit, the label's X becomes the hit label's XMax plus
                        // 1.5 times its own width, so XMax 3.0 and width 0.1 give 3.15. Right to
                        // left, it becomes the hit label's XMin minus its own width. The check
                        // repeats until the label is clear.
                        pOutlineSta = pGrhStationBuffered.GetBounds(true);
                        try
                        {

                            bool bOverlap = ListAllStationTextElements.Any(element =>
                                GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)));
                            while (bOverlap)
                            {
                                foreach (var element in ListAllStationTextElements)
                                {
                                    if (GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)))
                                    {
                                        fltXCoordStationPercent = element.GetBounds(true).XMax + pOutlineSta.Width + (pOutlineSta.Width * 0.5);
                                        if (rightToLeft) { fltXCoordStationPercent = element.GetBounds(true).XMin - pOutlineSta.Width; }
                                        pGrhStationBuffered.SetAnchorPoint(new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent1));
                                        pGrhStationBuffered.SetX(fltXCoordStationPercent);
                                        break;
                                    }
                                }
                                pOutlineSta = pGrhStationBuffered.GetBounds(true);
                                bOverlap = ListAllStationTextElements.Any(element =>
                                    GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)));
                            }
                        }
                        catch (Exception ex) { }

                        // The leader runs from the label's top middle to the material-line height
                        // at the label's unmoved X, so a nudged label still points at its station.
                        if (bDrawLeadersToStations)
                        {
                            Coordinate2D pCoordBubbleToUse = new Coordinate2D(pOutlineSta.CenterCoordinate.X, pOutlineSta.YMax);
                            Coordinate2D pOrigPoint = new Coordinate2D(vCoor.X, fltPercentToMapScaleLabelsBubbles);
                            var pBubblePolyList = new List<Coordinate2D>
                        {
                                pCoordBubbleToUse,
                                pOrigPoint
                        };
                            Polyline pBubblePoly = PolylineBuilder.CreatePolyline(pBubblePolyList);
                            ArcGIS.Desktop.Layouts.GraphicElement pBubbleEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBubblePoly, sLineSymbol, "");
                            if (pBubbleEl != null) { pStationSymbols.Add(pBubbleEl); }
                        }

                        // Added after its adjustment, so later labels, including the secondary and
                        // end labels, are pushed away from it.
                        ListAllStationTextElements.Add(pGrhStationBuffered);
                    }
                }

                //Draw station labels for secondary stations
                if (!rightToLeft) { fltXCoord = pCoordLL.X; } else { fltXCoord = pCoordLR.X; }

                // The secondary pass runs only when FlipSecondaryStations is set and entries
                // exist, and it draws only entries flagged flip. Its labels join the same overlap
                // list as the primary ones.
                if (lstSlopeStaSec.Count > 0 && FlipSecondaryStations)
                {

                    //Get the list of secondary stations and decide what to draw
                    pOutlineSta = null;
                    System.Linq.IOrderedEnumerable<StaEqSlopeClr> lstListSecondary = System.Linq.Enumerable.OrderBy(lstSlopeStaSec, x => x.Station);
                    List<StaEqSlopeClr> lstSec = null;
                    if (bRemoveDups)
                    {
                        lstSec = System.Linq.Enumerable.ToList(System.Linq.Enumerable.DistinctBy(lstListSecondary, x => x.Station));
                    }
                    else
                    {
                        lstSec = System.Linq.Enumerable.ToList(lstListSecondary);
                    }
                    foreach (var v in System.Linq.Enumerable.Where(lstSec, x => x.flip == true))
                    {
                        double flStationValue = v.Station;
                        double flStationValueEQ = v.EQStation;
                        if (Math.Round(flStationValue) != Math.Round(pTile.dBeginStation) && Math.Round(flStationValue) != Math.Round(pTile.dEndStation))
                        {
                            double fltXCoordStation = flStationValue - pTile.dBeginStation;
                            double fltXCoordStationPercent = fltXCoord + (fltXCoordStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea;
                            if (rightToLeft) { fltXCoordStationPercent = fltXCoord - (fltXCoordStation / fltTileTotalStationDistance) * fltTotalXDimensionOfMatArea; }
                            // Same X placement as the primary labels, but at the mirrored height
                            // and with the secondary alignment.
                            var vCoor = new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent2);
                            string sStationText2 = flStationValueEQ.ToString(formatStation).Replace("·", ".");
                            CIMColor pColor = null;
                            if (v.color == 0 || v.color == -16777216)
                            { pColor = null; }
                            else
                            { System.Windows.Media.Color inputColor = GlobalFunctions.mediacolorfromint(v.color); pColor = ColorFactory.Instance.CreateRGBColor(inputColor.R, inputColor.G, inputColor.B); }

                            ArcGIS.Desktop.Layouts.GraphicElement pGrhStationBuffered = GlobalFunctions.MakeTextElement(vCoor
                                                                             , pPageLayout
                                                                             , sStationText2
                                                                             , tsStationsTextStyle
                                                                             , 90
                                                                             , horzAlignStationTextSecondary
                                                                             , VerticalAlignment.Bottom
                                                                             , null
                                                                             , ArcGIS.Core.CIM.Anchor.BottomLeftCorner
                                                                             , pColor
                                                                             );
                            pOutlineSta = pGrhStationBuffered.GetBounds(true);
                            try
                            {

                                bool bOverlap = ListAllStationTextElements.Any(element =>
                                    GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)));
                                while (bOverlap)
                                {
                                    foreach (var element in ListAllStationTextElements)
                                    {
                                        if (GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)))
                                        {
                                            fltXCoordStationPercent = element.GetBounds(true).XMax + pOutlineSta.Width + (pOutlineSta.Width * 0.5);
                                            if (rightToLeft) { fltXCoordStationPercent = element.GetBounds(true).XMin - pOutlineSta.Width; }
                                            pGrhStationBuffered.SetAnchorPoint(new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent2));
                                            pGrhStationBuffered.SetX(fltXCoordStationPercent);
                                            break;
                                        }
                                    }
                                    pOutlineSta = pGrhStationBuffered.GetBounds(true);
                                    bOverlap = ListAllStationTextElements.Any(element =>
                                        GeometryEngine.Instance.Intersects(pOutlineSta, element.GetBounds(true)));
                                }
                            }
                            catch (Exception ex) { }

                            if (bDrawLeadersToStations)
                            {
                                // For these labels, the leader starts from the label's bottom
                                // middle rather than its top.
                                Coordinate2D pCoordBubbleToUse = new Coordinate2D(pOutlineSta.CenterCoordinate.X, pOutlineSta.YMin);
                                Coordinate2D pOrigPoint = new Coordinate2D(vCoor.X, fltPercentToMapScaleLabelsBubbles);
                                var pBubblePolyList = new List<Coordinate2D>
                            {
                                    pCoordBubbleToUse ,
                                    pOrigPoint
                            };
                                Polyline pBubblePoly = PolylineBuilder.CreatePolyline(pBubblePolyList);
                                ArcGIS.Desktop.Layouts.GraphicElement pBubbleEl = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBubblePoly, sLineSymbol, "");
                                if (pBubbleEl != null) { pStationSymbols.Add(pBubbleEl); }
                            }

                            ListAllStationTextElements.Add(pGrhStationBuffered);
                        }
                    }
                }

                //Draw the end station
                Coordinate2D mapPtEnd2 = new Coordinate2D(pCoordLR.X, fltStationLabelYCoordPercent1);
                // The last label sits at the right inset edge with top alignment. It shows the end
                // equation station, or the begin one when the band runs right to left.
                String pEndStationText = (!rightToLeft ? pTile.dEndEquationStation : pTile.dBeginEquationStation).ToString(formatStation).Replace("·", ".");
                ArcGIS.Desktop.Layouts.GraphicElement pGrhStationEnd = GlobalFunctions.MakeTextElement(mapPtEnd2
                                                                 , pPageLayout
                                                                 , pEndStationText
                                                                 , tsStationsTextStyle
                                                                 , 90
                                                                 , horzAlignStationText
                                                                 , VerticalAlignment.Top
                                                                 );

                // On a hit, left to right moves the label to the hit label's XMax plus 1.5 of its
                // own widths, which can fall beyond the band edge.
                Envelope pOutlineStaLast = pGrhStationEnd.GetBounds(true);
                try
                {

                    bool bOverlap = ListAllStationTextElements.Any(element =>
                        GeometryEngine.Instance.Intersects(pOutlineStaLast, element.GetBounds(true)));
                    while (bOverlap)
                    {
                        foreach (var element in ListAllStationTextElements)
                        {
                            if (GeometryEngine.Instance.Intersects(pOutlineStaLast, element.GetBounds(true)))
                            {
                                if (!rightToLeft)
                                {
                                    double fltXCoordStationPercent = element.GetBounds(true).XMax + pOutlineStaLast.Width + pOutlineStaLast.Width * 0.5;
                                    mapPtEnd2 = new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent1);
                                    pGrhStationEnd.SetAnchorPoint(mapPtEnd2);
                                    pGrhStationEnd.SetX(fltXCoordStationPercent);
                                    break;
                                }
                                else
                                {
                                    // Right to left, the label's X becomes the hit label's XMin
                                    // minus half its own width; with XMin 0.6 and width 0.1, that
                                    // is 0.55.
                                    double fltXCoordStationPercent = element.GetBounds(true).XMin - pOutlineStaLast.Width + (pOutlineStaLast.Width * 0.5);
                                    mapPtEnd2 = new Coordinate2D(fltXCoordStationPercent, fltStationLabelYCoordPercent1);
                                    pGrhStationEnd.SetAnchorPoint(mapPtEnd2);
                                    pGrhStationEnd.SetX(fltXCoordStationPercent);
                                    break;
                                }
                            }
                        }
                        pOutlineStaLast = pGrhStationEnd.GetBounds(true);
                        bOverlap = ListAllStationTextElements.Any(element =>
                            GeometryEngine.Instance.Intersects(pOutlineStaLast, element.GetBounds(true)));
                    }
                }
                catch (Exception ex) { }
                ListAllStationTextElements.Add(pGrhStationEnd);

                System.GC.Collect();

                //Create elements.
                var eleMatGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, oListMaterialElements);
                // Each collection becomes one group element whose visibility a single flag sets
                // below.
                var eleStaGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, ListAllStationTextElements);
                var elePointGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, pointElements);
                var eleDimSymbolGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, DimSymbols);
                var eleDimTextGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, DimElements);
                var elePointBubbleGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, BubbleElements);
                var eleBreakLineGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, BubbleConnectorElements);
                var eleLeaderLinesGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, MatBubbleSymbols);
                var eleMatMatchLinesGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, MatMatchSymbols);
                var eleStaToBandLinesGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, pStationSymbols);

                //Separate group for material labels
                var eleLineBubbleGroup = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, oListStationElements);

                // Most flags act here by hiding whole groups; hidden graphics are still part of
                // the output.
                eleMatMatchLinesGroup.SetVisible(bDrawMatchLines);
                eleStaGroup.SetVisible(bDrawStations);
                eleLeaderLinesGroup.SetVisible(bDrawMaterialLeader);
                eleStaToBandLinesGroup.SetVisible(bDrawLeadersToStations);
                eleLineBubbleGroup.SetVisible(bDrawLabels);
                eleDimSymbolGroup.SetVisible(bDrawDimensionLines);
                eleDimTextGroup.SetVisible(bDrawDimensionText);
                elePointGroup.SetVisible(!bDoNotDrawMarkerSymbols);
                // One flag governs both bubble groups, the linear one and the point one.
                eleMatGroup.SetVisible(bDrawBubbleAroundMatNum);
                elePointBubbleGroup.SetVisible(bDrawBubbleAroundMatNum);
                eleBreakLineGroup.SetVisible(bDrawBeaklines);

                // All eleven groups are wrapped into one outer group, whose name is built from the
                // band rectangle's name.
                System.Collections.Generic.IList<Element> eleMatOutline = new System.Collections.Generic.List<Element> { eleMatMatchLinesGroup, eleBreakLineGroup, eleStaGroup, eleLeaderLinesGroup, eleStaToBandLinesGroup, eleLineBubbleGroup, eleDimSymbolGroup, eleDimTextGroup, elePointGroup, elePointBubbleGroup, eleMatGroup };

                //Create group then add to layout adding to materials group
                var eleMat = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, eleMatOutline, "");
                eleMat.SetName(BandRectangle.Name + ".MaterialsGroup");

                if (oListStationElements.Count > 0)
                {
                    var stationBubbles = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(eleLineBubbleGroup, oListStationElements, "");
                }

                //add BOM table entries based on lists of materials
                //Create based off materials to display, not database itself
                //After creating material outline, create bill of materials for pages where there are materials
                try
                {
                    // The BOM rows come from the lists as drawing left them: sorted, possibly
                    // reversed, and with pipe stations clipped to the tile.
                    if (bDrawBOM == true)
                    {
                        // Clone copies the template's columns without its rows, so dtBOM starts
                        // empty on each call.
                        dtBOM = dtBillOfMaterials.Clone();
                        //foreach pipeline material
                        foreach (BOMPageData pBomMatObject in lstPipeLineMaterials)
                        {
                            // Pipe entries whose BegSta equals EndSta get no row; this includes
                            // materials clipped down to a single tile edge. Entries skipped in
                            // drawing for lying outside the tile were not clipped, so they still
                            // get rows here if their stations differ.
                            if (pBomMatObject.BegSta != pBomMatObject.EndSta)   //Don't show asset to next asset instances
                            {
                                System.Data.DataRow pMdrNewRow = dtBOM.NewRow();
                                pMdrNewRow["MatDesc"] = pBomMatObject.MaterialDescription.MatDesc;
                                pMdrNewRow["BegSta"] = pBomMatObject.BegSta;
                                pMdrNewRow["EndSta"] = pBomMatObject.EndSta;
                                pMdrNewRow["BegSlopeSta"] = pBomMatObject.BegSlopeSta;
                                pMdrNewRow["EndSlopeSta"] = pBomMatObject.EndSlopeSta;
                                pMdrNewRow["BegEquationSta"] = pBomMatObject.BegEquationSta;
                                pMdrNewRow["EndEquationSta"] = pBomMatObject.EndEquationSta;
                                pMdrNewRow["BOMOrder"] = pBomMatObject.MaterialDescription.BOMOrder;
                                pMdrNewRow["MatNum"] = pBomMatObject.MaterialDescription.Label;
                                pMdrNewRow["MatUOM"] = pBomMatObject.MaterialDescription.MatUOM;

                                dtBOM.Rows.Add(pMdrNewRow);
                            }
                        }

                        // With no pipe row, one row for the default material is added, spanning
                        // the whole tile. If no description has a MatKey equal to
                        // iDefaultMaterial, x is null and the BOM handler logs the failure,
                        // leaving dtBOM without rows.
                        if (dtBOM.Rows.Count == 0)
                        { //Each page must have at least one piece of material to work
                            //Find the attributes for the user selected default material
                            var x = MaterialFunctions.MaterialDescriptionList.FirstOrDefault(md => md.MatKey == iDefaultMaterial);
                            System.Data.DataRow pMdrNewRow = dtBOM.NewRow();
                            pMdrNewRow["MatDesc"] = x.MatDesc;
                            pMdrNewRow["BegSta"] = pTile.dBeginStation;
                            pMdrNewRow["EndSta"] = pTile.dEndStation;
                            pMdrNewRow["BegSlopeSta"] = pTile.dBeginSlopeStation;
                            pMdrNewRow["EndSlopeSta"] = pTile.dEndSlopeStation;
                            pMdrNewRow["BegEquationSta"] = pTile.dBeginEquationStation;
                            pMdrNewRow["EndEquationSta"] = pTile.dEndEquationStation;
                            pMdrNewRow["BOMOrder"] = x.BOMOrder;
                            pMdrNewRow["MatNum"] = x.Label;
                            pMdrNewRow["MatUOM"] = x.MatUOM;
                            dtBOM.Rows.Add(pMdrNewRow);
                        }

                        //foreach non-pipeline line material
                        foreach (BOMPageData pBomMatObject in lstListNonPipeLineMaterials)
                        {
                            // Every non-pipe entry gets a row, with no length check and no check
                            // against the tile range.
                            System.Data.DataRow pMdrNewRow = dtBOM.NewRow();
                            pMdrNewRow["MatDesc"] = pBomMatObject.MaterialDescription.MatDesc;
                            pMdrNewRow["BegSta"] = pBomMatObject.BegSta;
                            pMdrNewRow["EndSta"] = pBomMatObject.EndSta;
                            pMdrNewRow["BegSlopeSta"] = pBomMatObject.BegSlopeSta;
                            pMdrNewRow["EndSlopeSta"] = pBomMatObject.EndSlopeSta;
                            pMdrNewRow["BegEquationSta"] = pBomMatObject.BegEquationSta;
                            pMdrNewRow["EndEquationSta"] = pBomMatObject.EndEquationSta;
                            pMdrNewRow["BOMOrder"] = pBomMatObject.MaterialDescription.BOMOrder;
                            pMdrNewRow["MatNum"] = pBomMatObject.MaterialDescription.Label;
                            pMdrNewRow["MatUOM"] = pBomMatObject.MaterialDescription.MatUOM;

                            dtBOM.Rows.Add(pMdrNewRow);
                        }

                        //foreach point material
                        foreach (BOMPageData pBomMatObject in lstListStationMaterials)
                        {
                            // Every point entry gets a row as well, carrying both its BegSta and
                            // its EndSta.
                            System.Data.DataRow pMdrNewRow = dtBOM.NewRow();
                            pMdrNewRow["MatDesc"] = pBomMatObject.MaterialDescription.MatDesc;
                            pMdrNewRow["BegSta"] = pBomMatObject.BegSta;
                            pMdrNewRow["EndSta"] = pBomMatObject.EndSta;
                            pMdrNewRow["BegSlopeSta"] = pBomMatObject.BegSlopeSta;
                            pMdrNewRow["EndSlopeSta"] = pBomMatObject.EndSlopeSta;
                            pMdrNewRow["BegEquationSta"] = pBomMatObject.BegEquationSta;
                            pMdrNewRow["EndEquationSta"] = pBomMatObject.EndEquationSta;
                            pMdrNewRow["BOMOrder"] = pBomMatObject.MaterialDescription.BOMOrder;
                            pMdrNewRow["MatNum"] = pBomMatObject.MaterialDescription.Label;
                            pMdrNewRow["MatUOM"] = pBomMatObject.MaterialDescription.MatUOM;

                            dtBOM.Rows.Add(pMdrNewRow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure anywhere in the BOM step is logged and ends that step; the drawn
                    // band is kept.
                    Globals.ProgressBox.WriteLine("Error setting up BOM table from band generation.  " + ex.Message);
                }

            }
            catch (Exception ex)
            {
                // An error outside the per-item handlers ends the call here, and no later step
                // runs.
                Globals.ProgressBox.WriteLine("Error retrieving Materials:  " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a white-filled circle with a 0.5-wide black outline around a text element and
        /// returns it, or returns null on any exception. The radius is half the larger side of the
        /// text's bounds plus 0.025, so text 0.3 wide and 0.1 tall gives 0.175. The circle is
        /// centered on the center of the text's bounds, measured before any nudging by the caller.
        /// </summary>
        public Element AddBubble(ArcGIS.Desktop.Layouts.Element pTextEl, ArcGIS.Desktop.Layouts.Layout pPageLayout, CIMLineSymbol pLSym)
        {
            try
            {
                CIMStroke outlinestrokeMat = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                CIMPolygonSymbol pPolyOutlineMat = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(255, 255, 255, 100), SimpleFillStyle.Solid, outlinestrokeMat);

                double fltDia = 0.0;
                var vTextGeom = pTextEl.GetBounds(false);
                if (vTextGeom.Height >= vTextGeom.Width)
                {
                    fltDia = vTextGeom.Height * 0.5 + 0.025;
                }
                else
                {
                    fltDia = vTextGeom.Width * 0.5 + 0.025;
                }

                // Buffering the center point by the radius gives the circle polygon.
                Polygon pPolyOutline = (Polygon)GeometryEngine.Instance.Buffer(vTextGeom.Center, fltDia);
                return ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, pPolyOutline, pPolyOutlineMat, "");
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a dimension graphic between two points: the main line with bow-tie markers at its
        /// begin and end, plus a short vertical tick centered on each end, all grouped into one
        /// element. It returns null when DimensionLinesSymbol is null or when building fails.
        /// </summary>
        public ArcGIS.Desktop.Layouts.Element CreateDimensionLine(Coordinate2D startpoint, Coordinate2D endpoint, ArcGIS.Desktop.Layouts.Layout pPageLayout, bool issmall = false )
        {
            System.Collections.Generic.List<Coordinate2D> list = new System.Collections.Generic.List<Coordinate2D>();
            // The ticks span 0.05 above and below each end point, so an end at Y 2.0 gives a tick
            // from 2.05 to 1.95.
            Coordinate2D start1 = new Coordinate2D(startpoint.X, startpoint.Y + 0.05);
            Coordinate2D start2 = new Coordinate2D(startpoint.X, startpoint.Y - 0.05);
            Coordinate2D end1 = new Coordinate2D(endpoint.X, endpoint.Y + 0.05);
            Coordinate2D end2 = new Coordinate2D(endpoint.X, endpoint.Y - 0.05);

            System.Collections.Generic.List<Coordinate2D> list1 = new System.Collections.Generic.List<Coordinate2D>() { start1, start2 };
            System.Collections.Generic.List<Coordinate2D> list2 = new System.Collections.Generic.List<Coordinate2D>() { end1, end2 };
            list.Add(startpoint);
            list.Add(endpoint);

            Polyline polyLine = PolylineBuilder.CreatePolyline(list);

            try
            {
                if (DimensionLinesSymbol!=null)
                {
                    var transLineDimensionforward = new ArcGIS.Core.CIM.CIMSolidStroke
                    {
                        Color = ColorFactory.Instance.BlackRGB,
                        Enable = true,
                        ColorLocked = true,
                        CapStyle = ArcGIS.Core.CIM.LineCapStyle.Butt,
                        JoinStyle = ArcGIS.Core.CIM.LineJoinStyle.Bevel,
                        MiterLimit = 10,
                        Width = 0.5,
                        CloseCaps3D = false
                    };
                    // The factory's bow-tie marker supplies the graphics, size and frame. Copies
                    // rotated 90 and 270 degrees are placed just at the begin and just at the end
                    // of the line.
                    var vMarkerLineForward = SymbolFactory.Instance.ConstructMarker(ColorFactory.Instance.BlackRGB, 2.5, SimpleMarkerStyle.BowTieVertical) as CIMVectorMarker;
                    var markerLineForward = new ArcGIS.Core.CIM.CIMVectorMarker
                    {
                        ScaleSymbolsProportionally = true,
                        MarkerGraphics = vMarkerLineForward.MarkerGraphics,
                        Size = vMarkerLineForward.Size,
                        Frame = vMarkerLineForward.Frame,
                        Rotation = 90,
                        MarkerPlacement = new ArcGIS.Core.CIM.CIMMarkerPlacementAtExtremities
                        {
                            AngleToLine = false,
                            ExtremityPlacement = ArcGIS.Core.CIM.ExtremityPlacement.JustBegin,
                            Offset = 0,
                            OffsetAlongLine = 0
                        }
                    };
                    var markerLineForward2 = new ArcGIS.Core.CIM.CIMVectorMarker
                    {
                        ScaleSymbolsProportionally = true,
                        MarkerGraphics = vMarkerLineForward.MarkerGraphics,
                        Size = vMarkerLineForward.Size,
                        Frame = vMarkerLineForward.Frame,
                        Rotation = 270,
                        MarkerPlacement = new ArcGIS.Core.CIM.CIMMarkerPlacementAtExtremities
                        {
                            AngleToLine = false,
                            ExtremityPlacement = ArcGIS.Core.CIM.ExtremityPlacement.JustEnd,
                            Offset = 0,
                            OffsetAlongLine = 0
                        }
                    };
                    // The symbol layers are, in order: the 0.5-wide solid stroke, then the begin
                    // marker, then the end marker.
                    var lineSymbol = new ArcGIS.Core.CIM.CIMLineSymbol
                    {
                        SymbolLayers = new ArcGIS.Core.CIM.CIMSymbolLayer[]
                    {
                        transLineDimensionforward, markerLineForward, markerLineForward2
                    }
                    };
                    // The ticks use a separate thin black line, 0.15 wide.
                    var sLineSymbolDim = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100),
                                                                                0.15,
                                                                                SimpleLineStyle.Solid);

                    var p1 = PolylineBuilder.CreatePolyline(list1);
                    var p2 = PolylineBuilder.CreatePolyline(list2);

                    var stationDimension = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, polyLine, lineSymbol, "");
                    var stationP1 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, p1, sLineSymbolDim, "");
                    var stationP2 = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGraphicElement(pPageLayout, p2, sLineSymbolDim, "");

                    System.Collections.Generic.IList<Element> pGroupEls = new System.Collections.Generic.List<Element>() { stationDimension, stationP1, stationP2 };
                    return ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pPageLayout, pGroupEls);
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        #endregion

    }

}
