/*
 * Shared static helpers for alignment work in ArcGIS Pro. They cover plane geometry and angle math
 * (turn angle at a vertex, degree and radian folding, bearings, left/right side tests, curve point
 * codes), writing station equations and depth-of-cover values to project database tables, building
 * CIM text, line, point and polygon graphics on a layout, and finding or starting the license
 * helper. D2R, R2D and CalcDelta share FixAngle, MakeTextElement builds its symbol through
 * MakeTextSymbol, and the license methods share the LicenseHelperLocation setting that LocateLPLH
 * and IsLicenseAppRunning write and StartLPLH reads. AnglefromXAxis and the segment overload of
 * GetLeftOrRight need an active map view. Many methods catch exceptions and return null or an
 * empty string, so callers must check results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System.Diagnostics;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using ArcGIS.Core.Data.Raster;
using System.Windows.Controls.Primitives;
using DateTime = System.DateTime;
using System.Text.Json;
using ArcGIS.Core.CIM;
using System.Windows.Media;
using ArcGIS.Desktop.Framework.Contracts;
using System.IO.Pipes;
using DevExpress.Xpf.Dialogs;
using RectangleF = System.Drawing.RectangleF;
using DevExpress.Xpf.Grid;
using LineSegment = ArcGIS.Core.Geometry.LineSegment;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Data.OleDb;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace LightningNexGen;
public static partial class GlobalFunctions
{
    #region Bearing and Angle of Curves

    /// <summary>
    /// Returns the signed turn angle at mid, in radians within (-π, π], between direction back→mid
    /// and direction mid→next. Positive means a counterclockwise (left) turn. Example: back (0,0),
    /// mid (1,0), next (1,1) give v1 = (1,0), v2 = (0,1), cross = 1, dot = 0, so the result is π/2.
    /// A straight run gives 0, and so does a repeated point.
    /// </summary>
    static double DeltaAngleAtMid(MapPoint back, MapPoint mid, MapPoint next)
    {
        // A null point throws ArgumentNullException before any coordinate is read.
        if (back == null || mid == null || next == null)
            throw new ArgumentNullException("Points cannot be null");

        // vector components for segment back -> mid
        double v1x = mid.X - back.X;
        double v1y = mid.Y - back.Y;

        // vector components for segment mid -> next
        double v2x = next.X - mid.X;
        double v2y = next.Y - mid.Y;

        // lengths
        double len1 = Math.Sqrt(v1x * v1x + v1y * v1y);
        double len2 = Math.Sqrt(v2x * v2x + v2y * v2y);

        // degenerate segments (zero length) -> can't compute a meaningful delta
        if (len1 == 0.0 || len2 == 0.0)
            return 0.0;

        // normalize
        v1x /= len1; v1y /= len1;
        v2x /= len2; v2y /= len2;

        // signed angle using atan2(cross, dot)
        double cross = v1x * v2y - v1y * v2x; // determinant (z component of 3D cross)
        double dot = v1x * v2x + v1y * v2y;
        double angleBetweenVectors = Math.Atan2(cross, dot); // radians, in (-PI, PI]

        // The sign convention matches GetLeftOrRight(double), where a positive value yields "LT."
        // and a negative one "RT.".
        return angleBetweenVectors;
    }
    #endregion
    #region Miscellaneous

    /// <summary>
    /// Formats decimal degrees as D° MM' S" text. Degrees and minutes are truncated toward zero,
    /// the leftover seconds are rounded to whole seconds, and each part is written without its
    /// sign. Example: 12.5 gives degree 12, decMinutes 30, minutes 30 and seconds 0, so the text is
    /// 12° 30' 0". Input of -12.5 yields the same text, so the caller must carry the sign or
    /// hemisphere separately.
    /// </summary>
    public static string ToDMS(double DecimalDegrees)
    {
        int degree = (int)DecimalDegrees;
        double decMinutes = (DecimalDegrees - degree) * 60;
        int minutes = (int)decMinutes;

        double decSeconds = (decMinutes - minutes) * 60;
        double seconds = decSeconds;

        string DMSString;
        // Minutes use "D2" and are padded to two digits, so 5 becomes "05". Seconds use "F0" with
        // no padding.
        DMSString = Math.Abs(degree).ToString() + "°" + " " + Math.Abs((minutes)).ToString("D2") + "'" + " " + Math.Abs(seconds).ToString("F0") + "\"";
        return DMSString;
    }
    /// <summary>
    /// Projects the point into WGS84 geographic coordinates through GeometryEngine. Returns null
    /// when the projected geometry is not a MapPoint. Also returns null when projection throws,
    /// after showing the error in a message box.
    /// </summary>
    public static MapPoint ProjectPointToGCS(MapPoint mp)
    {
        try
        {
            //Project coordinates to latitude and longitude
            var projGeogMapPt = GeometryEngine.Instance.Project(mp, SpatialReferences.WGS84) as MapPoint;
            if (projGeogMapPt == null)
                return null;
            return projGeogMapPt;
        }
        catch (Exception e)
        {
            MessageBox.Show("Error Projecting Point: " + e.Message);
            return null;
        }
    }

    #endregion

    #region Math functions

    /// <summary>
    /// Straight-line distance in the XY plane, e.g. (0,0) to (3,4) gives 5.
    /// </summary>
    public static double Dis2D(double X1, double Y1, double X2, double Y2)
    {
        return Math.Sqrt(System.Math.Pow((X2 - X1), 2) + System.Math.Pow((Y2 - Y1), 2));
    }

    /// <summary>
    /// Same as Dis2D with the Z difference added under the root, e.g. (0,0,0) to (1,2,2) gives 3.
    /// </summary>
    public static double Dis3D(double X1, double Y1, double Z1, double X2, double Y2, double Z2)
    {
        return Math.Sqrt(System.Math.Pow((X2 - X1), 2) + System.Math.Pow((Y2 - Y1), 2) + System.Math.Pow((Z2 - Z1), 2));
    }

    /// <summary>
    /// Converts degrees to radians after FixAngle removes whole turns. So 370 becomes 10° (about
    /// 0.1745 rad), and -370 becomes -10°, keeping the sign of the input.
    /// </summary>
    public static double D2R(double Ang)
    {
        return FixAngle(Ang, 360) * (Math.PI / 180.0);
    }

    /// <summary>
    /// Converts radians to degrees after removing whole multiples of 2π. Finite results therefore
    /// lie strictly between -360 and 360.
    /// </summary>
    public static double R2D(double Ang)
    {
        return FixAngle(Ang, 2 * Math.PI) * (180.0 / Math.PI);
    }

    #region For D2R and R2D
    /// <summary>
    /// Removes whole multiples of Radix by truncating Ang / Radix toward zero with Fix and
    /// subtracting that many Radix. The remainder keeps the sign of Ang and has magnitude below
    /// Radix. Example: Ang 725 with Radix 360 gives Fix(2.01) = 2 and 725 - 720 = 5, while Ang -725
    /// gives -5.
    /// </summary>
    private static double FixAngle(double Ang, double Radix)
    {
        return Ang - System.Math.Round(Microsoft.VisualBasic.Conversion.Fix(Ang / Radix)) * Radix;
    }
    #endregion

    /// <summary>
    /// Returns the signed difference Ang1 - Ang2, folded the shortest way round into [-π, π]
    /// radians or [-180, 180] degrees. With IsDegree, the inputs are converted to radians, the
    /// radian branch runs, and the result is converted back. Example in degrees: 350 and 10 give a
    /// raw difference of about 5.934 rad, which exceeds π. Subtracting 2π leaves about -0.349 rad,
    /// returned as -20.
    /// </summary>
    public static double CalcDelta(double Ang1, double Ang2, bool IsDegree = false)
    {
        if (IsDegree)
        {
            return R2D(CalcDelta(D2R(Ang1), D2R(Ang2), false));
        }
        else
        {
            double Ret = FixAngle(Ang1, 2 * Math.PI) - FixAngle(Ang2, 2 * Math.PI);
            // One 2π correction is enough because both operands were already reduced below a full
            // turn, so their difference lies strictly between -2π and 2π.
            return Ret - (System.Math.Abs(Ret) > Math.PI ? System.Math.Sign(Ret) * 2 * Math.PI : 0);
        }
    }

    /// <summary>
    /// Returns the Angle property of a segment from BegPoint to EndPoint, built in the active map's
    /// spatial reference, so an active map view is required. A null point returns 0, which cannot
    /// be told apart from a true zero angle.
    /// </summary>
    public static double AnglefromXAxis(MapPoint BegPoint, MapPoint EndPoint)
    {
        //angle to X axis
        if (BegPoint == null || EndPoint == null)
        {
            return 0;
        }

        var line = LineBuilderEx.CreateLineSegment(BegPoint, EndPoint, MapView.Active.Map.SpatialReference);
        return line.Angle;
    }
    #endregion

    #region Segment Code, LT and RT, Bearing
    //Returns "P.C.", "P.I.", "P.T.", or "P.C.C."
    public static string GetSegmentCode(double dblCurrBulge, double dblLastBulge)
    {
        
        // Classifies a vertex only by whether the last and current bulges are zero, meaning
        // straight. Straight then curve gives "P.C.", curve then straight "P.T.", curve then curve
        // "P.C.C.", and straight then straight "P.I.". Example: last 0 with current 0.25 returns
        // "P.C.". The sign and size of a nonzero bulge do not matter.
        if (dblLastBulge != 0)
        {
            if (dblCurrBulge == 0)
                return "P.T.";
            else
                return "P.C.C.";
        }
        else
        {
            if (dblCurrBulge == 0)
                return "P.I.";
            else
                return "P.C.";
        }
    }

    /// <summary>
    /// Finds the side of the turn by testing the start of pLn2 (the vertex after pLn1 when the two
    /// are consecutive) against a chord from pLn1's start to pLn2's end. NearestPoint's IsRightSide
    /// maps true to "LT." and false to "RT.". A null segment, or any exception, returns an empty
    /// string. The chord polyline uses the active map's spatial reference.
    /// </summary>
    static string GetLeftOrRight(LineSegment pLn1, LineSegment pLn2)
    {
        //line 2 should be chosen line and line 1 the preceeding

        string status = string.Empty;

        try
        {
            if (pLn1 != null && pLn2 != null)
            {
                var ln = LineBuilderEx.CreateLineSegment(pLn1.StartPoint, pLn2.EndPoint); //datum

                var snapPoint = pLn2.StartPoint; //start of the second

                var polyline = PolylineBuilderEx.CreatePolyline(ln, MapView.Active.Map.SpatialReference);

                var result = GeometryEngine.Instance.NearestPoint(polyline, snapPoint);

                // A vertex lying right of the chord means the path bends left there. Example:
                // A(0,0), B(1,-1), C(2,0) puts B right of the eastward chord, the turn at B is to
                // the left, and the result is "LT.".
                status = result.IsRightSide ? "LT." : "RT.";
            }
        }
        catch (Exception)
        {
            return status;
        }

        return status;
    }
    /// <summary>
    /// Three-point side test using QueryPointAndDistance on the chord from FirstPt to LastPt. When
    /// MiddlePt is reported on the LeftSide the result is "LT.", otherwise "RT.". Any exception,
    /// including a null FirstPt whose SpatialReference is read first, returns an empty string.
    /// </summary>
    static string GetLeftOrRight(MapPoint FirstPt, MapPoint MiddlePt, MapPoint LastPt)
    {
        String szLeftOrRight = "";

        try
        {
            var seg1 = LineBuilderEx.CreateLineSegment(FirstPt, MiddlePt, FirstPt.SpatialReference);
            var seg2 = LineBuilderEx.CreateLineSegment(MiddlePt, LastPt, FirstPt.SpatialReference);
            var datum = LineBuilderEx.CreateLineSegment(FirstPt, LastPt, FirstPt.SpatialReference);

            LeftOrRightSide pSide = LeftOrRightSide.LeftSide;

            GeometryEngine.Instance.QueryPointAndDistance(datum, SegmentExtensionType.NoExtension, MiddlePt, AsRatioOrLength.AsRatio, out double distAlongCurve, out double distFromCurve, out pSide);
            if (pSide == LeftOrRightSide.LeftSide)
            {
                szLeftOrRight = "LT.";
            }
            else
            {
                szLeftOrRight = "RT.";
            }


        }
        catch (Exception )
        {
        }
        return szLeftOrRight;
    }

    /// <summary>
    /// Maps a signed deflection angle to a side: positive gives "LT.", negative "RT.", and exactly
    /// 0 an empty string.
    /// </summary>
    static string GetLeftOrRight(double defangle)
    {
        if (defangle == 0)
            return "";

        if (defangle > 0)
            return "LT.";
        else
            return "RT.";
    }

    /// <summary>
    /// Returns the segment's direction in degrees within [0, 360), measured counterclockwise from
    /// the positive X axis. Despite their names, deltaX holds the Y difference and deltaY the X
    /// difference, matching Atan2's (y, x) order. Example: (0,0) to (0,-1) gives Atan2(-1, 0) =
    /// -90, shifted to 270. A zero-length segment gives 0.
    /// </summary>
    private static double CalculateBearing(LineSegment segment)
    {
        MapPoint startPoint = segment.StartPoint;
        MapPoint endPoint = segment.EndPoint;

        double deltaX = endPoint.Y - startPoint.Y;
        double deltaY = endPoint.X - startPoint.X;

        double bearing = Math.Atan2(deltaX, deltaY);
        bearing = bearing * 180 / Math.PI;

        if (bearing < 0)
            bearing = bearing + 360;

        return bearing; 
    }

    #endregion
    /// <summary>
    /// Appends one station equation row to the Equation table through an ADO recordset. The query
    /// returns at most one existing row for the alignment. AddNew then Update writes the new record
    /// with the given stations, mileposts, name, description and type, marked active. EQID and
    /// AppliedDate are not assigned here. A failure shows a message box and is not rethrown, so the
    /// caller cannot tell whether the row was written.
    /// </summary>
    static void AddEquation(double dStaBehind, double dStaAhead, double MPBehind, double MPAhead, string EQName, string EQDesc, ADODB.Connection con, int AID, Globals.AlignmentType aType )
    {
        try
        {
            var rs = new ADODB.Recordset();
            rs.Open($"select top 1 [AID], [EQID], [StaBehind], [StaAhead], [MPBehind], [MPAhead], [EqName], [EqDesc],[EqType], [Active], [AppliedDate] FROM Equation WHERE [AID] = {AID} ORDER BY [StaBehind]", con, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);


            // The keyset cursor with optimistic locking makes the recordset updatable, which
            // AddNew requires.
            rs.AddNew();

            rs.Fields["AID"].Value = AID;
            rs.Fields["StaBehind"].Value = dStaBehind;
            rs.Fields["StaAhead"].Value = dStaAhead;
            rs.Fields["MpBehind"].Value = MPBehind;
            rs.Fields["MpAhead"].Value = MPAhead;
            rs.Fields["EqName"].Value = EQName;
            rs.Fields["Eqdesc"].Value = EQDesc;
            rs.Fields["active"].Value = true;
            rs.Fields["EqType"].Value = aType;
            rs.Update();

            rs.Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error adding Equation:  " + ex.Message);
        }
    }
    /// <summary>
    /// Writes depth of cover into SurfDef for each NGSurface entry. It takes the TOPSurface entry
    /// returned by getOrCreateSurfDefBetween for the same station. When both elevations are
    /// numbers, it stores NG elevation minus top elevation in the DOC column of the row with the NG
    /// entry's SDID. Example: NG 101.5 and top 97.0 store 4.5. Entries with a NaN elevation on
    /// either side are left unchanged.
    /// </summary>
    public static void calcDOC(Surface TOPSurface, Surface NGSurface)
    {
        // Returns before any dialog or connection is created when either surface is null.
        if (TOPSurface == null|NGSurface == null) return;

        //Create the Progress Dialog
        ProgressDialog progDlg = new ProgressDialog("Updating DOC... Please Wait...", "Canceling...", false);

        //Create the CancelableProgressorSource
        var cps = new CancelableProgressorSource(progDlg);
        // The progress range is sized to the number of NG entries.
        cps.Max = (uint)NGSurface.SurfaceDef.Count;
        progDlg.Show();

        using OleDbConnection con = new OleDbConnection(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);
        // One connection serves every update in the loop. The using declaration disposes it when
        // the method ends, after the finally block has already closed it.
        con.Open();
        try
        {
            foreach (var NGsd in NGSurface.SurfaceDef)
            {

                var TopSurfaceSD = getOrCreateSurfDefBetween(TOPSurface.SurfaceDef.ToList(), NGsd.Station, false);
                if (double.IsNaN(NGsd.Elevation) == false && double.IsNaN(TopSurfaceSD.Elevation) == false)
                {
                    double Doc = NGsd.Elevation - TopSurfaceSD.Elevation;

                    // OleDb parameters are positional, so they must be added in the order of the ?
                    // markers: DOC first, then SDID.
                    using (OleDbCommand cmd = new OleDbCommand("Update [SurfDef] SET [DOC] = ? WHERE [SDID] = ?", con))
                    {
                        cmd.Parameters.AddWithValue("@DOC", Doc);
                        cmd.Parameters.AddWithValue("@SDID", NGsd.SDID);
                        cmd.ExecuteNonQuery();
                    }

                }

            }
            // This message appears only when the whole loop finished. A failure partway leaves
            // earlier rows already written, since no transaction wraps the loop.
            MessageBox.Show("Successfully calculated Depth of Cover.", "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

        }
        catch (Exception ex)
        {
            MessageBox.Show("Error Calculating DOC: \n\n" + ex.Message, "Lightning NexGen"
              , MessageBoxButton.OK
              , MessageBoxImage.Error);

            // The error is also written to Globals.ProgressBox, with the stack trace.
            Globals.ProgressBox.WriteLine("Error Calculating DOC: " + ex.Message + ex.StackTrace, false);
        }
        finally
        {
            con.Close();
        }

        // Hiding happens after the try block, so it also runs after a caught error.
        progDlg.Hide();
    }
    /// <summary>
    /// Creates a horizontal line graphic on the layout from (dFromX, dLinearY) to (dToX, dLinearY)
    /// using sym. Returns null for a null sym or equal X values, which give a zero-length line.
    /// Also returns null when element creation throws, after logging the error to
    /// Globals.ProgressBox.
    /// </summary>
    public static GraphicElement RenderlineSymbol(CIMSymbol sym, double dFromX, double dToX, double dLinearY, Envelope EnvBand, Layout pPageLayout)
    {
        try
        {

            if (sym != null)
            {
                //line
                Coordinate2D pFromPoint = new Coordinate2D();
                pFromPoint.X = dFromX;
                pFromPoint.Y = dLinearY;

                Coordinate2D pToPoint = new Coordinate2D();
                pToPoint.X = dToX;
                pToPoint.Y = dLinearY;

                Polyline pCurLine = PolylineBuilder.CreatePolyline(new List<Coordinate2D> { pFromPoint, pToPoint });
                // Equal X values give Length 0, so nothing is created for them.
                if (pCurLine.Length > 0)
                {
                    return ElementFactory.Instance.CreateGraphicElement(pPageLayout, pCurLine, sym, "", true, null);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Could not render symbol.  Error: " + ex.Message + ".", false);
        }
        return null;
    }
    /// <summary>
    /// Places sym as a point graphic at pt on the layout. A null sym returns null, and a creation
    /// error is logged and also returns null.
    /// </summary>
    public static GraphicElement RenderPointSymbol(CIMSymbol sym, Coordinate2D pt, Layout pPageLayout)
    {
        try
        {

            if (sym != null)
            {
                return ElementFactory.Instance.CreateGraphicElement(pPageLayout
                    , pt.ToMapPoint()
                    , sym, ""
                    , true, null);
            }
            else
            {
                return null;
            }

        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Could not render symbol.  Error: " + ex.Message + ".", false);
        }
        return null;
    }
    /// <summary>
    /// Places the polygon on the layout with sym only when its perimeter Length is above zero. A
    /// null sym, an empty polygon, or a null polygon (whose Length access throws and is caught) all
    /// return null.
    /// </summary>
    public static GraphicElement RenderPolygonSymbol(CIMSymbol sym, Polygon polygon, Layout pPageLayout)
    {
        try
        {

            if (sym != null)
            {
                if (polygon.Length > 0)
                {
                    return ElementFactory.Instance.CreateGraphicElement(pPageLayout, polygon, sym, "", true, null);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Could not render symbol.  Error: " + ex.Message + ".", false);
        }
        return null;
    }
    
    //Text

    public static TextElement MakeTextElement(Coordinate2D pPoint
        , Layout pLayout, string strText, TextStyle txtStyle
        , int iRotationAngle = 0
        , HorizontalAlignment hAlignment = HorizontalAlignment.Left
        , VerticalAlignment VAL = VerticalAlignment.Bottom
        , Polyline pPolylineCurve = null
        , Anchor anch = Anchor.CenterPoint
        , CIMColor clr = null
        )
    {
        // Builds a text graphic on pLayout. A null txtStyle is replaced by the style named
        // "Default" from Globals.AllTextStyles. When clr is given it replaces the style's font
        // color through MakeTextSymbol. With pPolylineCurve the text is splined along that curve
        // and pPoint and iRotationAngle are ignored; otherwise it is point text at pPoint, rotated
        // by iRotationAngle. The anchor is set only when it differs from CenterPoint. Any failure,
        // including a null symbol from MakeTextSymbol, is logged and returns null.
        try
        {
            if (txtStyle == null)
            {
                if (Globals.AllTextStyles == null)
                {
                    //load default
                    if (txtStyle == null)
                    {
                        try
                        {
                            txtStyle = Globals.AllTextStyles.FirstOrDefault(x => x.TextStyleName == "Default");
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
                else
                {
                    txtStyle = Globals.AllTextStyles.FirstOrDefault(x => x.TextStyleName == "Default");
                }

            }

            CIMTextSymbol txtSym = MakeTextSymbol(txtStyle, clr);
            // Alignment is set after MakeTextSymbol returns, so it overrides whatever the symbol
            // factory produced.
            txtSym.HorizontalAlignment = hAlignment;
            txtSym.VerticalAlignment = VAL;

            if (pPolylineCurve != null)
            {
                var textElement = ElementFactory.Instance.CreateTextGraphicElement(pLayout, TextType.SplinedText, pPolylineCurve, txtSym, strText, "", true, null);
                if (anch != Anchor.CenterPoint)
                {
                    textElement.SetAnchor(anch);
                }
                return (TextElement)textElement;
            }
            else if (pPolylineCurve == null)
            {
                var textElement = ElementFactory.Instance.CreateTextGraphicElement(pLayout, TextType.PointText, pPoint.ToMapPoint(), txtSym, strText, "", true, null);
                if (anch != Anchor.CenterPoint)
                {
                    textElement.SetAnchor(anch);
                }
                // Rotation applies only on the point-text path.
                textElement.SetRotation(iRotationAngle);
                return (TextElement)textElement;
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error making text element: " + ex.Message, false);
            return null;
        }
        return null;
    }

    /// <summary>
    /// Converts a TextStyle into a CIMTextSymbol. Each stored color is an int read as ARGB, and its
    /// alpha byte is scaled to a 0–100 value for ColorFactory: A = 255 gives 100, and A = 128 gives
    /// 50 (50.2 truncated). When ocolor is given it replaces only the font color; halo and box
    /// colors still come from the style. An exception, such as one from a null txtStyle, is logged
    /// and returns null.
    /// </summary>
    public static CIMTextSymbol MakeTextSymbol(TextStyle txtStyle,CIMColor ocolor = null)
    {
        try
        {
            System.Drawing.Color fClr = System.Drawing.Color.FromArgb((int)txtStyle.FontColor);
            System.Drawing.Color hClr = System.Drawing.Color.FromArgb((int)txtStyle.HotDogColor);
            System.Drawing.Color halClr = System.Drawing.Color.FromArgb((int)txtStyle.HaloColor);
            System.Drawing.Color hfillClr = System.Drawing.Color.FromArgb((int)txtStyle.HotDogFillColor);
            int transp = (int)(fClr.A / 255.0 * 100);
            int hDogTransp = (int)(hClr.A / 255.0 * 100);
            int hfillTransp = (int)(hfillClr.A / 255.0 * 100);
            int halTransp = (int)(halClr.A / 255.0 * 100);
            var cim = ColorFactory.Instance.CreateRGBColor(fClr.R, fClr.G, fClr.B, transp);
            if (ocolor!=null)
            {
                cim = ocolor;
            }
            CIMColor halColor = ColorFactory.Instance.CreateRGBColor(halClr.R, halClr.G, halClr.B, halTransp);
            CIMColor hDogColor = ColorFactory.Instance.CreateRGBColor(hClr.R, hClr.G, hClr.B, hDogTransp);
            CIMColor fillHdogColor = ColorFactory.Instance.CreateRGBColor(hfillClr.R, hfillClr.G, hfillClr.B, hfillTransp);
            var textSym = new CIMTextSymbol();
            CIMBalloonCallout balloonCallout = null;


            var fontWeight = "Regular";
            if (txtStyle.Bold) fontWeight = "Bold";

            //SimpleTextSym
            textSym = SymbolFactory.Instance.ConstructTextSymbol(cim, txtStyle.FontSize, txtStyle.FontName, fontWeight);
            // With HotDog, the text gets a balloon callout box, rounded or square per
            // HotDogRounded. Its background polygon has a stroke of HotDogSize in the box color
            // and a fill that is solid only with FillHotDog; otherwise the fill style is Null and
            // only the outline shows. The margin pads the text by 2.5 left and right and 2 top and
            // bottom.
            if (txtStyle.HotDog == true)
            {
                var dogStroke = new CIMSolidStroke
                {
                    CapStyle = LineCapStyle.Square,
                    Color = hDogColor,
                    JoinStyle = LineJoinStyle.Miter,
                    Width = txtStyle.HotDogSize
                };

                var dogSym = new CIMBalloonCallout();

                if (txtStyle.HotDogRounded) dogSym.BalloonStyle = BalloonCalloutStyle.RoundedRectangle;
                else dogSym.BalloonStyle = BalloonCalloutStyle.Rectangle;

                CIMPolygonSymbol dogPoly;
                if (txtStyle.FillHotDog == true) dogPoly = SymbolFactory.Instance.ConstructPolygonSymbol(fillHdogColor, SimpleFillStyle.Solid, dogStroke);
                else dogPoly = SymbolFactory.Instance.ConstructPolygonSymbol(fillHdogColor, SimpleFillStyle.Null, dogStroke);

                dogSym.Margin = new CIMTextMargin { Left = 2.5, Right = 2.5, Bottom = 2D, Top = 2D };

                balloonCallout = dogSym;
                dogSym.BackgroundSymbol = dogPoly;

            }

            // The halo is a solid polygon in the halo color. HaloSize sets both its stroke width
            // and the symbol's halo size.
            if (txtStyle.Halo)
            {

                var halSolidStroke = new CIMSolidStroke();
                halSolidStroke.Color = halColor;
                halSolidStroke.JoinStyle = LineJoinStyle.Miter;
                halSolidStroke.Width = txtStyle.HaloSize;
                var halPoly = SymbolFactory.Instance.ConstructPolygonSymbol(halColor, SimpleFillStyle.Solid, halSolidStroke);
                textSym.HaloSymbol = halPoly;
                textSym.HaloSize = txtStyle.HaloSize;
            }

            // Callout is assigned even when it is null, so a symbol without HotDog carries no
            // callout.
            textSym.Callout = balloonCallout;
            textSym.Underline = txtStyle.Underline;

            return textSym;


        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error creating text style symbol: " + ex.Message, false);
        }
        return null;
    }

    /// <summary>
    /// Builds the same symbol as MakeTextSymbol, but the font color, including its alpha, comes
    /// from newfclr instead of the style. The style is read from a copy made by a System.Text.Json
    /// serialize and deserialize round trip, so TextStyle must survive that round trip.
    /// Construction mirrors MakeTextSymbol step for step, so a change to one normally needs the
    /// same change in the other. Errors are logged and return null.
    /// </summary>
    public static CIMTextSymbol ChangeTextColor(TextStyle txtStyle, System.Drawing.Color newfclr)
    {
        try
        {
            //make a copy of the text style
             TextStyle txtStyles = JsonSerializer.Deserialize<TextStyle>(JsonSerializer.Serialize(txtStyle));
            

            System.Drawing.Color fClr = newfclr;
            System.Drawing.Color hClr = System.Drawing.Color.FromArgb((int)txtStyles.HotDogColor);
            System.Drawing.Color halClr = System.Drawing.Color.FromArgb((int)txtStyles.HaloColor);
            System.Drawing.Color hfillClr = System.Drawing.Color.FromArgb((int)txtStyles.HotDogFillColor);
            int transp = (int)(fClr.A / 255.0 * 100);
            int hDogTransp = (int)(hClr.A / 255.0 * 100);
            int hfillTransp = (int)(hfillClr.A / 255.0 * 100);
            int halTransp = (int)(halClr.A / 255.0 * 100);
            var cim = ColorFactory.Instance.CreateRGBColor(fClr.R, fClr.G, fClr.B, transp);
            
            CIMColor halColor = ColorFactory.Instance.CreateRGBColor(halClr.R, halClr.G, halClr.B, halTransp);
            CIMColor hDogColor = ColorFactory.Instance.CreateRGBColor(hClr.R, hClr.G, hClr.B, hDogTransp);
            CIMColor fillHdogColor = ColorFactory.Instance.CreateRGBColor(hfillClr.R, hfillClr.G, hfillClr.B, hfillTransp);
            var textSym = new CIMTextSymbol();
            CIMBalloonCallout balloonCallout = null;


            var fontWeight = "Regular";
            if (txtStyles.Bold) fontWeight = "Bold";

            //SimpleTextSym
            textSym = SymbolFactory.Instance.ConstructTextSymbol(cim, txtStyles.FontSize, txtStyles.FontName, fontWeight);
            if (txtStyles.HotDog == true)
            {
                var dogStroke = new CIMSolidStroke
                {
                    CapStyle = LineCapStyle.Square,
                    Color = hDogColor,
                    JoinStyle = LineJoinStyle.Miter,
                    Width = txtStyles.HotDogSize
                };

                var dogSym = new CIMBalloonCallout();

                if (txtStyles.HotDogRounded) dogSym.BalloonStyle = BalloonCalloutStyle.RoundedRectangle;
                else dogSym.BalloonStyle = BalloonCalloutStyle.Rectangle;

                CIMPolygonSymbol dogPoly;
                if (txtStyles.FillHotDog == true) dogPoly = SymbolFactory.Instance.ConstructPolygonSymbol(fillHdogColor, SimpleFillStyle.Solid, dogStroke);
                else dogPoly = SymbolFactory.Instance.ConstructPolygonSymbol(fillHdogColor, SimpleFillStyle.Null, dogStroke);

                dogSym.Margin = new CIMTextMargin { Left = 2.5, Right = 2.5, Bottom = 2D, Top = 2D };

                balloonCallout = dogSym;
                dogSym.BackgroundSymbol = dogPoly;

            }

            if (txtStyles.Halo)
            {

                var halSolidStroke = new CIMSolidStroke();
                halSolidStroke.Color = halColor;
                halSolidStroke.JoinStyle = LineJoinStyle.Miter;
                halSolidStroke.Width = txtStyles.HaloSize;
                var halPoly = SymbolFactory.Instance.ConstructPolygonSymbol(halColor, SimpleFillStyle.Solid, halSolidStroke);
                textSym.HaloSymbol = halPoly;
                textSym.HaloSize = txtStyles.HaloSize;
            }

            textSym.Callout = balloonCallout;
            textSym.Underline = txtStyles.Underline;

            return textSym;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error creating text style symbol: " + ex.Message, false);
        }
        return null;

    }

    #region License
    /// <summary>
    /// Starts the license helper at the path held in the LicenseHelperLocation setting, with
    /// CreateNoWindow set. LocateLPLH and IsLicenseAppRunning write that setting. Exceptions from
    /// Process.Start are not caught here.
    /// </summary>
    public static void StartLPLH()
    {
        var procStart = new System.Diagnostics.ProcessStartInfo();
        procStart.FileName = LightningNexGen.Properties.Settings.Default.LicenseHelperLocation;
        procStart.CreateNoWindow = true;


        System.Diagnostics.Process.Start(procStart);
    }

    /// <summary>
    /// Lets the user pick the helper executable in a dialog that lists .exe files and opens in the
    /// system directory. On confirmation, the chosen path is saved to LicenseHelperLocation and
    /// persisted. Cancelling leaves the setting unchanged. An error shows a message box instead of
    /// throwing.
    /// </summary>
    public static void LocateLPLH()
    {
        try
        {
            var selectExecutable = new DXOpenFileDialog();
            selectExecutable.Filter = "LNXServerLicensing.exe (.exe)|*.exe";
            selectExecutable.InitialDirectory = Environment.SystemDirectory;
            selectExecutable.Title = "Locate the LNXServerLicensing.exe File";
            selectExecutable.Multiselect = false;

            if (selectExecutable.ShowDialog() == true)
            {
                //Get license helper location
                LightningNexGen.Properties.Settings.Default.LicenseHelperLocation = selectExecutable.FileName;
                LightningNexGen.Properties.Settings.Default.Save();
            }
        }
        catch (Exception)
        {
            MessageBox.Show("Error Locating LNX Server Licensing Folder.\n\nPlease be sure that LNX Server Licensing was installed correctly."
                , "Cannot License Lightning NexGen"
                , MessageBoxButton.OK
                , MessageBoxImage.Error);
        }




    }

    /// <summary>
    /// Returns true when GetProcess yields a process. As a side effect it stores that process's
    /// executable path in LicenseHelperLocation, so StartLPLH later launches the same file. Reading
    /// MainModule can throw for a process the caller cannot inspect; that, like any other error,
    /// shows a message and returns false.
    /// </summary>
    public static bool IsLicenseAppRunning()
    {
        try
        {
            Process myProcess = GetProcess();
            if (myProcess != null)
            {
                var lHelperLocation = myProcess.MainModule.FileName;
                LightningNexGen.Properties.Settings.Default.LicenseHelperLocation = lHelperLocation;
                LightningNexGen.Properties.Settings.Default.Save();
                return true;
            }
            else return false;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error while trying to find the licensing process:  " + ex.Message);
            return false;
        }
    }


    #endregion
}
