/*
 * Rebuilds alignment centerlines from stored vertex rows and creates new alignment records.
 * ReadAlignment reads one alignment's vertices in station order. It turns each vertex's bulge into
 * a straight or circular-arc segment, building three polylines that share X, Y and Z but carry
 * Station, SlopeStation or EQStation as M. CreateAlignment resolves a material key and a geometry
 * type string, then hands off to InsertAlignmentRecord. That method computes a slope length and
 * writes the Alignment row through ADO inside a transaction, returning the new AID or -1.
 * EscapeLikeValue and SearchTheDataTable match material descriptions literally, and
 * RebuildPolyline returns a copy with both Z and M enabled.
 */
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using BCrypt.Net;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using static LightningNexGen.Globals;
using Convert = System.Convert;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;

namespace LightningNexGen
{
    public static partial class GlobalFunctions
    {
        /// <summary>
        /// Each row yields one point per output, and from the second row on a segment joins the
        /// previous point to the current one. The bulge stored on a row shapes the segment leaving
        /// that row, so it is carried in PrevBulge until the next row. The ref outputs are assigned
        /// only at the end; if the outer block throws, they keep their incoming values.
        /// </summary>
        public static void ReadAlignment(int AID, ref Polyline pRouteHorizontal, ref Polyline pRouteSlope, ref Polyline pRouteEquation, CancelableProgressorSource cps = null, ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog prg = null)
        {
            try
            {
                // Zero means the segment leaving the previous row is a straight line.
                double PrevBulge = 0;
                string atmpQuery = $"Select * from [Point] WHERE [AID] = {AID} AND [TYPE]=0 AND [Z] IS NOT NULL";

                // Ordering by station matters because segments join consecutive rows, so row order
                // defines the path.
                DataTable dtPoints = GlobalFunctions.QueryDataTable($"select * from [point] WHERE [AID] = {AID} AND [type] = 0  order by [station]");

                var retCount = GlobalFunctions.QueryDataTable(atmpQuery).Rows.Count;

                // The progressor range is set only above 10000 rows; a null cps throws here and is
                // swallowed by the empty catch.
                if (dtPoints.Rows.Count > 10000)
                {
                    try
                    {
                        cps.Progressor.Max = (uint)Globals.dtPermLogin.Rows.Count;
                        cps.Progressor.Value = 0;
                    }
                    catch (Exception ex) { }
                }

                List<MapPoint> pOrgPoints = new List<MapPoint>();
                List<MapPoint> pSlopePoints = new List<MapPoint>();
                List<MapPoint> pEquationPoints = new List<MapPoint>();
                List<Segment> pOrgPointSegs = new List<Segment>();
                List<Segment> pSlopePointSegs = new List<Segment>();
                List<Segment> pEquationPointSegs = new List<Segment>();
                prg?.Show();
                foreach (DataRow row in dtPoints.Rows)
                {
                    try
                    {

                        // Cancelling only leaves the loop; the three polylines are still built
                        // from the segments gathered so far.
                        if (cps != null)
                        {
                            if (cps.Progressor.CancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }

                        double Elevation = 0;
                        // A null Z is stored as elevation 0.
                        if (row["Z"] is not DBNull)
                        {
                            Elevation = Convert.ToDouble(row["Z"]);
                        }
                        else
                        {
                            Elevation = 0.0;
                        }

                        // The three points differ only in M: Station, SlopeStation and EQStation.
                        // All geometry uses the active map's spatial reference, so a map view must
                        // be active.
                        MapPoint pMapPoint2 = MapPointBuilderEx.CreateMapPoint(Convert.ToDouble(row["X"]), Convert.ToDouble(row["Y"]), Elevation, Convert.ToDouble(row["Station"]), MapView.Active.Map.SpatialReference);
                        MapPoint pSlopePoint = MapPointBuilderEx.CreateMapPoint(Convert.ToDouble(row["X"]), Convert.ToDouble(row["Y"]), Elevation, Convert.ToDouble(row["SlopeStation"]), MapView.Active.Map.SpatialReference);
                        MapPoint pEquationPoint = MapPointBuilderEx.CreateMapPoint(Convert.ToDouble(row["X"]), Convert.ToDouble(row["Y"]), Elevation, Convert.ToDouble(row["EQStation"]), MapView.Active.Map.SpatialReference);
                        pOrgPoints.Add(pMapPoint2); //Horizontal Points
                        pSlopePoints.Add(pSlopePoint); // Slope Points
                        pEquationPoints.Add(pEquationPoint); // Equation Points

                        if (pOrgPoints.Count > 1)
                        {
                            // Index Count - 2 is the point made from the previous row, the start
                            // of the new segment.
                            MapPoint Pt1 = pOrgPoints[pOrgPoints.Count() - 2];
                            MapPoint pSlopePt1 = pSlopePoints[pSlopePoints.Count() - 2];
                            MapPoint pEquPt1 = pEquationPoints[pEquationPoints.Count() - 2];

                            var CWOrientation = ArcOrientation.ArcCounterClockwise;
                            // A bulge is tan(θ/4) of the arc's included angle θ, so rad =
                            // 4·atan(|bulge|), and its sign gives the direction: positive is
                            // counter-clockwise. For a bulge of 1, rad = π, a semicircle.
                            double db = Math.Abs(PrevBulge);
                            if (PrevBulge != 0)
                            {
                                if (PrevBulge > 0)
                                {
                                    CWOrientation = ArcOrientation.ArcCounterClockwise;
                                }
                                else
                                {
                                    CWOrientation = ArcOrientation.ArcClockwise;
                                }
                                double rad = Math.Atan(db) * 4;

                                // the centre lies off the middle of the chord by (chord / 2) / tan(rad / 2), left of it for a counter-clockwise arc
                                double dOffset = (PrevBulge > 0 ? 1 : -1) / (2 * Math.Tan(rad / 2));
                                // Example: chord (0,0) to (10,0) with bulge 0.4142 gives rad = π/2
                                // and dOffset = 0.5, so the centre is (5 - 0·0.5, 0 + 10·0.5) =
                                // (5,5). That is a radius of about 7.07 and a 90°
                                // counter-clockwise arc. For a semicircle, tan(π/2) is huge and
                                // the centre falls on the chord midpoint.
                                Coordinate2D pCenter = new Coordinate2D((Pt1.X + pMapPoint2.X) / 2 - (pMapPoint2.Y - Pt1.Y) * dOffset, (Pt1.Y + pMapPoint2.Y) / 2 + (pMapPoint2.X - Pt1.X) * dOffset);

                                EllipticArcSegment pErsHorizontal = EllipticArcBuilderEx.CreateCircularArc(Pt1, pMapPoint2, pCenter, CWOrientation, MapView.Active.Map.SpatialReference);
                                // The slope and equation arcs reuse the same centre because their
                                // X and Y match the horizontal points; only M differs.
                                EllipticArcSegment pErsSlope = EllipticArcBuilderEx.CreateCircularArc(pSlopePt1, pSlopePoint, pCenter, CWOrientation, MapView.Active.Map.SpatialReference);
                                EllipticArcSegment pErsEquation = EllipticArcBuilderEx.CreateCircularArc(pEquPt1, pEquationPoint, pCenter, CWOrientation, MapView.Active.Map.SpatialReference);

                                pOrgPointSegs.Add(pErsHorizontal);
                                pSlopePointSegs.Add(pErsSlope);
                                pEquationPointSegs.Add(pErsEquation);
                            }
                            else
                            {
                                // A zero previous bulge gives a straight segment in all three
                                // outputs.
                                var pLineHorizontal = LineBuilder.CreateLineSegment(Pt1, pMapPoint2, MapView.Active.Map.SpatialReference);
                                var pLineSlope = LineBuilder.CreateLineSegment(pSlopePt1, pSlopePoint, MapView.Active.Map.SpatialReference);
                                var pLineEquation = LineBuilder.CreateLineSegment(pEquPt1, pEquationPoint, MapView.Active.Map.SpatialReference);
                                pOrgPointSegs.Add(pLineHorizontal);
                                pSlopePointSegs.Add(pLineSlope);
                                pEquationPointSegs.Add(pLineEquation);
                            }
                        }
                        // The current row's bulge is kept for the next segment. The last row's
                        // bulge has no following point and so shapes nothing. A row that throws
                        // before this step leaves PrevBulge at its earlier value.
                        if (Convert.ToDouble(row["Bulge"]) == 0)
                        {
                            PrevBulge = 0;
                        }
                        else
                        {
                            PrevBulge = Convert.ToDouble(row["Bulge"]);
                        }
                    }
                    catch (Exception ex) { }
                    if (cps != null)
                    {
                        if (cps != null)
                        {
                            cps.Progressor.Value = cps.Progressor.Value;
                        }
                    }
                }

                // With fewer than two usable rows the segment lists stay empty, and the polylines
                // are built from no segments.
                pRouteHorizontal = PolylineBuilderEx.CreatePolyline(pOrgPointSegs, MapView.Active.Map.SpatialReference);
                pRouteSlope = PolylineBuilderEx.CreatePolyline(pSlopePointSegs, MapView.Active.Map.SpatialReference);
                pRouteEquation = PolylineBuilderEx.CreatePolyline(pEquationPointSegs, MapView.Active.Map.SpatialReference);
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row catch reports here and leaves the ref outputs
                // unassigned by this call.
                MessageBox.Show("Error rebuilding centerline: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns the new AID, or -1 when the project query is null, the material is unknown, the
        /// lookup throws or the insert fails.
        /// </summary>
        public static int CreateAlignment(Polyline pline, LightningProject project, Globals.AlignmentType AType, string sMaterial, double BegSta, string aname, string adesc, int oid, string PIPELINEID)
        {
            int tmpAID = -1;
            int tmpMatKey = -1;

            try
            {
                // Only a null result stops here; an empty result table continues.
                if (QueryDataTable($"SELECT * FROM [Project] WHERE [ProjID] = {project.ProjID}") == null)
                {
                    return -1;
                }
                // Single quotes are doubled to keep the SQL literal intact, and a null material
                // becomes an empty string. The first matching row supplies the key.
                DataTable dtMat = QueryDataTable("SELECT * FROM [MatDesc] WHERE [MatDesc] = '" + (sMaterial ?? "").Replace("'", "''") + "'");
                if (dtMat.Rows.Count > 0)
                {
                    DataRow dr = dtMat.Rows[0];
                    if (dr != null)
                    {
                        // The unboxing cast requires MatKey to come back as a 32-bit integer.
                        tmpMatKey = (int)dr["MatKey"];
                    }
                }
                else
                {
                    tmpMatKey = -1;
                    MessageBox.Show("Could not get matkey from MatDesc table for " + sMaterial + ".");
                    Globals.ProgressBox.WriteLine("Could not get matkey from MatDesc table for " + sMaterial + ".");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                // Exceptions during the project or material lookup return -1 without any message.
                return -1;
            }

            string tmpAlignmentType = string.Empty;
            bool tmpUse3D = false;
            // Only Slope and Horizontal set a type string. Any other value passes an empty string
            // with the 3D flag false, which is written to the UseSlope column.
            if (AType == Globals.AlignmentType.Slope)
            {
                tmpAlignmentType = "esriGeometry3DPolyline";
                tmpUse3D = true;
            }
            else if (AType == Globals.AlignmentType.Horizontal)
            {
                tmpAlignmentType = "esriGeometry2DPolyline";
                tmpUse3D = false;
            }

            // default to not great aid
            int tmpAID2 = -1;
            Recordset pRSAlign = new Recordset();
            try
            {
                tmpAID2 = InsertAlignmentRecord(pline, project.ProjID, tmpMatKey, tmpAlignmentType, BegSta, aname, adesc, oid, PIPELINEID, tmpUse3D);
                // InsertAlignmentRecord already shows its own message on failure, so a failed
                // insert produces a second dialog here.
                if (tmpAID2 == -1)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"Error Creating Alignment.  Please see Log File.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return -1;
                }
                return tmpAID2;
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Exception thrown getting AID from alignment: " + ex.Message + "\n" + ex.StackTrace);
                Globals.ProgressBox.WriteLine("Exception thrown getting AID from alignment: " + ex.Message + "\n" + ex.StackTrace);
                // Returns whatever AID was obtained, which stays -1 if the insert threw before
                // returning.
                return tmpAID2;
            }
        }
        /// <summary>
        /// Builds a DataTable.Select filter on the MatDesc column. The search text is escaped and
        /// no wildcards are added, so this matches the whole description literally. Case handling
        /// follows the table's CaseSensitive setting. Returns null on error, for example when the
        /// column is missing.
        /// </summary>
        public static DataRow[] SearchTheDataTable(string searchText, DataTable myDataTable)
        {
            DataRow[] drResults;
            string searchExpression;

            try
            {
                searchExpression = Convert.ToString("MatDesc LIKE '") + EscapeLikeValue(searchText) + "'";
                drResults = myDataTable.Select(searchExpression);
                return drResults;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Escapes a value for a DataColumn LIKE expression. The characters [, ], % and * are
        /// wrapped in brackets so they match literally, and apostrophes are doubled. Example: 50%'s
        /// becomes 50[%]''s. A null value throws at value.Length, is caught, and yields an empty
        /// string after a message box.
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            try
            {
                StringBuilder sb = new StringBuilder(value.Length);
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    switch (c)
                    {
                        case ']':
                        case '[':
                        case '%':
                        case '*':
                            sb.Append("[").Append(c).Append("]");
                            break;
                        case '\'':
                            sb.Append("''");
                            break;
                        default:
                            sb.Append(c);
                            break;
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
        }


        /// <summary>
        /// The first pass applies the requested HasZ/HasM to a snapshot. The builder then turns
        /// both flags on, and each segment of the first part is rewritten. Its endpoints take Z and
        /// M from the source when the flag is true, or 0 otherwise. Parts after the first are not
        /// rewritten.
        /// </summary>
        private static Polyline RebuildPolyline(Polyline polyline, bool HasZ, bool HasM)
        {
            PolylineBuilderEx pPb = new PolylineBuilderEx(polyline);
            pPb.HasZ = HasZ;
            pPb.HasM = HasM;

            // pPolylineMod is a fixed snapshot to read segments from while pPb is changed in
            // place.
            var pPolylineMod = pPb.ToGeometry();

            // Both flags are turned on before replacing segments so the builder keeps the Z and M
            // values set on the new endpoints.
            pPb.HasZ = true;
            pPb.HasM = true;
            ReadOnlySegmentCollection seg = pPolylineMod.Parts[0];
            int cnt = seg.Count;

            for (int i = 0; i < cnt; i++)
            {
                var pSeg = seg[i];
                double dZS = double.NaN;
                double dME = double.NaN;
                double dZE = double.NaN;
                double dME2 = double.NaN;

                if (HasZ)
                {
                    dZS = pSeg.StartPoint.Z;
                }
                else
                {
                    dZS = 0;
                }

                if (HasM)
                {
                    dME = pSeg.StartPoint.M;
                }
                else
                {
                    dME = 0;
                }
                // The booleans enable Z and M and disable IDs; the following setters reassert the
                // same values.
                MapPointBuilderEx pMPb = new MapPointBuilderEx(pSeg.StartPoint.X, pSeg.StartPoint.Y, true, dZS, true, dME, false, 0, polyline.SpatialReference);
                pMPb.HasM = true;
                pMPb.HasZ = true;
                pMPb.Z = dZS;
                pMPb.M = dME;
                var FSP = pMPb.ToGeometry();

                if (HasZ)
                {
                    dZE = pSeg.EndPoint.Z;
                }
                else
                {
                    dZE = 0;
                }

                if (HasM)
                {
                    dME2 = pSeg.EndPoint.M;
                }
                else
                {
                    dME2 = 0;
                }
                MapPointBuilderEx pMPb2 = new MapPointBuilderEx(pSeg.EndPoint.X, pSeg.EndPoint.Y, true, dZE, true, dME2, false, 0, polyline.SpatialReference);
                pMPb2.HasM = true;
                pMPb2.HasZ = true;
                pMPb2.Z = dZE;
                pMPb2.M = dME2;
                var FEP = pMPb2.ToGeometry();

                var FSType = pSeg.SegmentType;
                SegmentBuilderEx pTBuilder = null;
                // Copying through a type-specific builder keeps an arc's or Bezier's shape
                // parameters while only the endpoints are replaced.
                switch (FSType)
                {
                    case SegmentType.Line:
                        pTBuilder = new LineBuilderEx((LineSegment)pSeg);
                        break;

                    case SegmentType.Bezier:
                        pTBuilder = new CubicBezierBuilderEx((CubicBezierSegment)pSeg);
                        break;

                    case SegmentType.EllipticArc:
                        pTBuilder = new EllipticArcBuilderEx((EllipticArcSegment)pSeg);
                        break;
                }
                pTBuilder.StartPoint = FSP;
                pTBuilder.EndPoint = FEP;
                pSeg = pTBuilder.ToSegment();

                // The segment count does not change, so index i in part 0 stays aligned with the
                // snapshot.
                pPb.ReplaceSegment(0, i, pSeg);
            }

            // This is the final geometry that has both Z- and M-aware attributes.
            polyline = pPb.ToGeometry();
            return polyline;
        }

        /// <summary>
        /// Create a new alignment record.  This is the main function to create a new alignment and insert
        /// a corresponding record into the alignment table.
        /// </summary>
        public static int InsertAlignmentRecord(Polyline pCenterline, int ProjID, int MatKey, string eLineType, double BegSta, string aname, string adesc, int OID, string PIPELINEID, bool UseSlope)
        {
            // The connection and recordset are created before the try so the catch can roll back
            // and close them.
            Connection conn = new ConnectionClass();
            Recordset rs = new RecordsetClass();
            int returnAID = -1;
            String atmpGUID = "";

            try
            {
                // The new GUID is stored as Handle. An empty or null pipeline id gets its own
                // fresh GUID, so the later length check always passes.
                if (string.IsNullOrEmpty(atmpGUID))
                {
                    atmpGUID = Guid.NewGuid().ToString();
                }
                if (string.IsNullOrEmpty(PIPELINEID))
                {
                    PIPELINEID = Guid.NewGuid().ToString();
                }

                // The slope length depends on curves and Z. Curved 3D lines are summed segment by
                // segment, straight-only 3D lines use Length3D, and 2D lines use the plain length.
                bool bHasCurve = pCenterline.HasCurves;
                bool bHasZ = pCenterline.HasZ;
                bool bHasM = pCenterline.HasM;

                double SlopeLength = 0;
                if (bHasCurve == true)
                {
                    if (bHasZ == true)
                    {
                        try
                        {
                            Globals.ProgressBox.WriteLine("Calculating 3D Length.", false);
                            var parts = pCenterline.Parts;
                            var pTmp2Len = 0.0;
                            foreach (var part in parts)
                            {
                                foreach (var seg in part)
                                {
                                    pTmp2Len += seg.Length;
                                    var FSType = seg.SegmentType;
                                    switch (FSType)
                                    {
                                        case SegmentType.Line:
                                            // A line's slope length is √(l² + Δz²). Example:
                                            // planar length 30 with Z going 100 → 140 gives √(900
                                            // + 1600) = 50.
                                            var fromZ = seg.StartPoint.Z;
                                            var toZ = seg.EndPoint.Z;
                                            var diffZ = Math.Abs(fromZ - toZ);
                                            var llen = seg.Length;
                                            var l2 = Math.Pow(llen, 2);
                                            var d2 = Math.Pow(diffZ, 2);
                                            var minDist = Math.Sqrt(l2 + d2);
                                            SlopeLength += minDist;
                                            if (minDist < SlopeLength)
                                            {
                                                Globals.ProgressBox.WriteLine($"Segment length: {llen},  {minDist}", false);
                                            }
                                            break;
                                        // Bezier and arc segments add their planar length, with no
                                        // Z contribution.
                                        case SegmentType.Bezier:
                                            SlopeLength += seg.Length;
                                            break;
                                        case SegmentType.EllipticArc:
                                            SlopeLength += ((EllipticArcSegment)seg).Length;
                                            break;
                                    }
                                }
                            }
                            Globals.ProgressBox.WriteLine($"Completed calculating 3D length: {SlopeLength}.", false);
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while calculating 3D length. " + ex.Message, false);
                        }
                    }
                    else
                    {
                        SlopeLength = pCenterline.Length;
                    }
                }
                else
                {
                    if (bHasZ == true)
                    {
                        try
                        {
                            SlopeLength = pCenterline.Length3D;
                            Globals.ProgressBox.WriteLine($"Completed calculating 3D length: {SlopeLength}.", false);
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while calculating 3D length. " + ex.Message, false);
                        }
                    }
                    else
                    {
                        SlopeLength = pCenterline.Length;
                    }
                }

                // A zero result, as when a 3D calculation throws before adding anything, falls
                // back to the 2D length.
                if (SlopeLength == 0)
                {
                    SlopeLength = pCenterline.Length;
                }

                // The insert runs in a transaction on the project connection from settings,
                // committed only after the AID is read.
                conn.Open(Properties.Settings.Default.ProjectConnectionString);
                conn.BeginTrans();

                // A keyset cursor with optimistic locking allows AddNew/Update and reading the
                // generated AID back from the same record.
                rs.Open("Select * from [Alignment]", conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                rs.AddNew();
                rs.Fields["ProjID"].Value = ProjID;
                rs.Fields["Beg_Station"].Value = BegSta;
                rs.Fields["Name"].Value = aname;
                rs.Fields["Description"].Value = adesc;
                rs.Fields["Date_Created"].Value = DateTime.Now;
                rs.Fields["CreatedBy"].Value = Environment.UserName;
                rs.Fields["MastDWG"].Value = Properties.Settings.Default.RouteLayerName;
                rs.Fields["Handle"].Value = atmpGUID;
                rs.Fields["MatKey"].Value = MatKey;
                rs.Fields["EType"].Value = eLineType;
                rs.Fields["UseSlope"].Value = UseSlope;
                rs.Fields["Length"].Value = pCenterline.Length;
                // Without Z, SlopeLength equals the 2D length regardless of the computed value.
                if (bHasZ == true)
                {
                    rs.Fields["SlopeLength"].Value = SlopeLength;
                }
                else
                {
                    rs.Fields["SlopeLength"].Value = pCenterline.Length;
                }
                rs.Fields["Active"].Value = 1;
                if (PIPELINEID.Length > 0)
                {
                    rs.Fields["PIPELINEID"].Value = PIPELINEID;
                }
                // If these columns are absent or reject the value, the exception is ignored and
                // the row is still saved.
                try
                {
                    rs.Fields["SourceLayerName"].Value = Properties.Settings.Default.RouteLayerName;
                    rs.Fields["SourceOID"].Value = OID;
                }
                catch (Exception ex) { }
                rs.Update();
                // The AID is available only after Update, and the cast expects a 32-bit integer.
                returnAID = (int)rs.Fields["AID"].Value;
                rs.Close();
                conn.CommitTrans();
                conn.Close();
            }
            catch (Exception ex)
            {
                // On any failure the transaction is rolled back and -1 is returned after the
                // message.
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"Could not write to database: " + ex.Message + "\n\n" + ex.StackTrace);
                conn.RollbackTrans();
                conn.Close();
                return -1;
            }
            // A successful insert returns the database AID, anything else -1.
            if (returnAID > -1)
            {
                return returnAID;
            }
            else
            {
                return -1;
            }
        }
    }
}
