/*
 * Writes a polyline alignment into the [point] table of the project database through ADODB, one
 * row per point, and then logs the write in [TriggerEvents]. WriteAlignment first works out the
 * alignment's length (3D when it has Z) and builds copies carrying horizontal, slope and adjusted
 * measures. It then turns each copy into a multipoint so the copies can be read in step by point
 * index. It writes a BEGIN row, the interior rows and an END row inside one transaction, and
 * commits only after all of them are saved; a cancel or an error rolls back. ConvertToDMS,
 * ToDMS_old, SignedAngle and DeltaAngle are small angle helpers kept beside it.
 */
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
namespace LightningNexGen
{
    public static partial class GlobalFunctions
    {




        /// <summary>
        /// Returns true once the point rows are committed, even if the TriggerEvents row then
        /// fails; it returns false on cancel, on any error while writing points, or on a failed
        /// commit. Mline is indexed by the same point index as the alignment, so it must have at
        /// least as many points. If AID is zero or negative, the AID the new record already carries
        /// is used for every row and for the trigger event.
        /// </summary>
        public static bool WriteAlignment(Polyline align, int AID, double dFirstStation, string EventID,
            bool bImportMeasuresAsEquations, Polyline Mline, int ProjID, bool bSetAsLength,
            Multipoint EQLine = null, 
            Multipoint SLine = null,
            Globals.AlignmentType AType = Globals.AlignmentType.Horizontal, CancelableProgressorSource cps = null, ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog prg = null)
        {
            if (cps != null)
            {
                cps.Message = "Saving Alignment - Please Wait...";
            }

            bool retVal = false;
            // Created outside the try so every catch block can roll back and close them whatever
            // step failed.
            var Conn = new ADODB.ConnectionClass();
            var rs = new ADODB.RecordsetClass();
            try
            {
                bool Has3Dz = align.HasZ;
                bool Has3Dm = align.HasM;
                bool HasCurves = align.HasCurves;
                double origLength = align.Length;
                double dX = 0.0;
                // newAlign is the copy prepared below for horizontal measures. polylineFinal is
                // left as rebuilt and later carries the slope measures.
                Polyline newAlign = RebuildPolyline(align, Has3Dz, Has3Dm);
                Polyline polylineFinal = RebuildPolyline(align, Has3Dz, Has3Dm);

                
                // Any exception from the Z handling is swallowed, so the rest of the write goes on
                // with whatever Zs newAlign holds.
                try
                {
                    if (Has3Dz)
                    {
                        GeometryEngine.Instance.ReplaceNaNZs(newAlign, 0D);
                        GeometryEngine.Instance.SetConstantZ(newAlign, 0);
                        
                    }
                }
                catch { }
                #region calcproj
                // d3Dlength is the top measure for the slope copy. r is the bulge value written to
                // each row and is reused by the per-segment code further down.
                double d3Dlength = 0.0;
                double r = 0.0;
                // Four cases: curved with Z sums the segments one by one; curved without Z uses
                // the 2D length; straight with Z uses Length3D; anything else uses the 2D length.
                if (HasCurves)
                {
                    if (Has3Dz)
                    {
                        // Curved Alignment contains 3D Align segments
                        try
                        {
                            Globals.ProgressBox.WriteLine("Calculating 3D Length.");
                            var Parts = align.Parts;
                            foreach (var item in Parts)
                            {
                                foreach (var v in item)
                                {
                                    //Is the Segment a Curve?
                                    if (v.IsCurve)
                                    {

                                    
                                        // Curve

                                        r = Convert.ToDouble(Math.Abs(((EllipticArcSegment)v).CentralAngle * 0.25));
                                        var dCurveLength = ((Segment)(EllipticArcSegment)v).Length;
                                        r = Convert.ToDouble(Math.Abs(dX));
                                        
                                            var dSegmentLength = v.Length;

                                        Globals.ProgressBox.WriteLine($"Elliptical Curve Length: {dCurveLength}, Segment Length: {dSegmentLength}");
                                        // A curve adds only its own segment length, so any change
                                        // in elevation along an arc is not counted.
                                        d3Dlength += ((Segment)(EllipticArcSegment)v).Length;
                                                          
                                    } // END - Segment is Curve
                                else
                                    {
                                        var dStartElev = v.StartPoint.Z;
                                        var dEndElev = v.EndPoint.Z;
                                        var dDiffInElevs = Math.Abs(dStartElev - dEndElev);
                                        var d2DLength = v.Length;
                                        var d2DlengthSquared = Math.Pow(d2DLength, 2);
                                        var d3DlengthSquared = Math.Pow(dDiffInElevs, 2);
                                        // Straight segments use Pythagoras on plan length and
                                        // rise; for example, a 2D length of 30 with Zs of 5 and 45
                                        // gives sqrt(900 + 1600) = 50.
                                        var dCalc = Math.Sqrt(d2DlengthSquared + d3DlengthSquared);
                                        d3Dlength += dCalc;
                                        r = 0;
                                        if(dCalc > d3Dlength)
                                        {
                                            Globals.ProgressBox.WriteLine($"Segment length: {d2DLength},  {d3Dlength}");
                                        }
                                    }
                                }
                            }
                            Globals.ProgressBox.WriteLine($"Completed calculating 3D length: {d3Dlength}.");
                        }
                        catch (Exception ex)
                        {
                            // On an exception the loop stops and d3Dlength keeps the partial sum
                            // reached so far, which then becomes the slope measure range.
                            Globals.ProgressBox.WriteLine("An error occurred while calculating 3D length. " + ex.Message);
                        }
                    }  // END - Alignment is Curved 3D
                else
                    {
                        d3Dlength = origLength;

                    } // END - Alignment is curved
                }  // END - Alignments Curved Checking
                else if(Has3Dz)
                {
                    // Non Curved Alignment contains 3D Segments
                    d3Dlength = align.Length3D;
                }
                else
                {
                    // Neither 3D or Curved
                    d3Dlength = origLength;
                }
                #endregion

                

                #region BuildMultipoints

               

                Polyline newAlignPointsforEachAID = newAlign;
                Polyline slopeMs = polylineFinal;
                // eqMs spreads measures from 0 at the first point to the 2D length at the last by
                // distance along the line; for a 500-unit line, the midpoint gets M 250.
                Polyline eqMs = (Polyline)GeometryEngine.Instance.SetAndInterpolateMsBetween(newAlign, 0, origLength);

                if (Has3Dz)
                {
                    // With Z, the slope copy's last point gets M equal to the 3D length, so its
                    // measures grow faster than the horizontal ones on sloped stretches.
                    slopeMs = (Polyline)GeometryEngine.Instance.SetAndInterpolateMsBetween(polylineFinal, 0, d3Dlength);
                }
                else
                {
                    slopeMs = (Polyline)GeometryEngine.Instance.SetAndInterpolateMsBetween(polylineFinal, 0, origLength);
                }



                // Create the multipoints of each line
                Polyline project_according_to_ALIGNMENT = null;
                Segment firstStationSegment = null;

                // Determine which alignment we are going to adjust the measures on
                if (AType == Globals.AlignmentType.Slope)
                {
                    project_according_to_ALIGNMENT = (Polyline)slopeMs.Clone();
                }
                else if (AType == Globals.AlignmentType.Horizontal)
                {
                    project_according_to_ALIGNMENT = (Polyline)eqMs.Clone();
                }

                // A supplied EQLine takes precedence over both the alignment type and
                // dFirstStation; its points become the adjusted line as given.
                if (EQLine != null)
                {
                    project_according_to_ALIGNMENT = PolylineBuilder.CreatePolyline(EQLine);
                }
                else if (dFirstStation != 0)
                {
                    // A non-zero first station shifts the adjusted measures; for example, with
                    // dFirstStation 1000 and a horizontal length of 500, the adjusted M runs from
                    // 1000 to 1500.
                    if (AType == Globals.AlignmentType.Slope)
                    {
                        project_according_to_ALIGNMENT = (Polyline)slopeMs.Clone();
                        project_according_to_ALIGNMENT = (Polyline)GeometryEngine.Instance.SetAndInterpolateMsBetween(polylineFinal, dFirstStation, d3Dlength + dFirstStation);
                    }
                    else if (AType == Globals.AlignmentType.Horizontal)
                    {
                        project_according_to_ALIGNMENT = (Polyline)eqMs.Clone();
                        project_according_to_ALIGNMENT = (Polyline)GeometryEngine.Instance.SetAndInterpolateMsBetween(newAlignPointsforEachAID, dFirstStation, polylineFinal.Length + dFirstStation);
                    }
                }
                var prev = 0.0;
                MapPoint prevPt = null;
                // The four multipoints are later read with the same index i. By the code, alignMP
                // holds the slope measures and slopeMP holds the horizontal (eqMs) measures.
                Multipoint alignMP = MultipointBuilderEx.CreateMultipoint(slopeMs);
                Multipoint slopeMP = MultipointBuilderEx.CreateMultipoint(eqMs);
                Multipoint adjustedMP = MultipointBuilderEx.CreateMultipoint(project_according_to_ALIGNMENT);
                Multipoint measureMP = MultipointBuilderEx.CreateMultipoint(Mline);
                ICollection<Segment> m_SegListA = new List<Segment>();
                ICollection<Segment> m_SegListS = new List<Segment>();
                ICollection<Segment> m_SegListAP = new List<Segment>();
                // Segment k of these lists is the one that starts at point k of a single-part
                // line, which is how the loop below matches a bulge to a point.
                slopeMs.GetAllSegments(ref m_SegListA);
                eqMs.GetAllSegments(ref m_SegListS);
                project_according_to_ALIGNMENT.GetAllSegments(ref m_SegListAP);
                if (AType == Globals.AlignmentType.Slope)
                {
                    adjustedMP = MultipointBuilderEx.CreateMultipoint(project_according_to_ALIGNMENT);
                    // Only the first segment is picked here; it sets the bulge of the BEGIN row.
                    firstStationSegment = m_SegListA.ElementAtOrDefault(0);
                }
                else if (AType == Globals.AlignmentType.Horizontal)
                {
                    // Default to Horizontal
                    adjustedMP = MultipointBuilderEx.CreateMultipoint(project_according_to_ALIGNMENT);
                    firstStationSegment = m_SegListS.ElementAtOrDefault(0);
                }
                #endregion

                #region WriteRecords

                // The connection string comes from the application's settings; it is opened again
                // later for the trigger event.
                Conn.Open(Properties.Settings.Default.ProjectConnectionString);




                // One transaction spans every point row, so a rollback on cancel or error leaves
                // no partial alignment in [point].
                Conn.BeginTrans();
                // The keyset, optimistic-lock recordset is opened only so that AddNew and Update
                // can append rows; the selected row itself is not read.
                rs.Open("select top 1 * from [point]", Conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                rs.AddNew(Missing.Value, Missing.Value);
                
                
                // The BEGIN row's position comes from the horizontal multipoint, as do the
                // positions of all the rows after it.
                var m_point = slopeMP.Points[0];
                var measureStart = measureMP.Points[0];
                
                // Only a circular elliptic arc gives a bulge here, tan(centralAngle / 4); for a
                // quarter circle of pi/2 that is tan(pi/8), about 0.4142, with the sign following
                // the arc's central angle. Lines and a missing segment give 0.
                if (firstStationSegment == null)
                {
                    r = 0;
                }
                else if (firstStationSegment.IsCurve == true)
                {

                    var sType = firstStationSegment.SegmentType;
                    if (sType == SegmentType.Bezier)
                    {
                        var bsc = (CubicBezierSegment)firstStationSegment;
                    }
                    else if (sType == SegmentType.EllipticArc)
                    {
                        var esc = (EllipticArcSegment)firstStationSegment;
                        var ea = EllipticArcBuilder.CreateEllipticArcSegment(firstStationSegment as EllipticArcSegment);
                        if (ea.IsCircular)
                        {
                            // Circle
                            r = Math.Tan(esc.CentralAngle / 4);
                        }
                    }
                }
                else
                {
                    r = 0;
                }
                if (AID > 0)
                {
                    rs.Fields["AID"].Value = AID;
                }
                else
                {
                    AID = (int)rs.Fields["AID"].Value;
                }
                
                rs.Fields["Bulge"].Value = r;
                rs.Fields["X"].Value = m_point.X;
                rs.Fields["Y"].Value = m_point.Y;
                // A NaN Z on the BEGIN row is stored as DBNull, while the interior and END rows
                // store 0 instead.
                if (double.IsNaN(m_point.Z) == false)
                {
                    rs.Fields["Z"].Value = m_point.Z;
                }
                else
                {
                    rs.Fields["Z"].Value = DBNull.Value;
                }
                try
                {
                    // With an EQLine, the BEGIN row takes its stations from the multipoints.
                    // Without one, Station and SlopeStation are 0 and Eqstation is the first
                    // station, unless measures are imported as equations.
                    if (EQLine != null)
                    {
                        rs.Fields["Station"].Value = slopeMP.Points[0].M;
                        rs.Fields["SlopeStation"].Value = alignMP.Points[0].M;
                        
                        if (bImportMeasuresAsEquations == true)
                        {
                            rs.Fields["Eqstation"].Value = measureMP.Points[0].M;
                        }
                        else
                        {
                            rs.Fields["Eqstation"].Value = adjustedMP.Points[0].M;
                        }
                    }
                    else
                    {
                        rs.Fields["Station"].Value = 0;
                        rs.Fields["SlopeStation"].Value = 0;
                        if (bImportMeasuresAsEquations == true)
                        {
                            rs.Fields["Eqstation"].Value = measureMP.Points[0].M;
                        }
                        else
                        {
                            rs.Fields["Eqstation"].Value = dFirstStation;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading the start measures falls back to the first station
                    // for Eqstation and leaves the other station fields as already set.
                    rs.Fields["Eqstation"].Value = dFirstStation;
                }
                
                rs.Fields["StaDisplay"].Value = 1;
                rs.Fields["Offset"].Value = 0;
                rs.Fields["Type"].Value = 0;
                rs.Fields["Desc"].Value = "BEGIN STA.";
                rs.Fields["Code"].Value = "CLDEF";
                try
                {
                    // For a geographic reference, X is stored in lat and Y in long as they are.
                    // Otherwise the point is projected, and if the projected values can't be
                    // stored, the raw coordinates are used instead.
                    if (align.SpatialReference.IsGeographic)
                    {
                        rs.Fields["lat"].Value = m_point.X;
                        rs.Fields["long"].Value = m_point.Y;
                    }
                    else
                    {
                        var pt = ProjectPointToGCS(m_point);
                        try
                        {
                            rs.Fields["lat"].Value = pt.X;
                            rs.Fields["long"].Value = pt.Y;
                        }
                        catch(Exception)
                        {

                            rs.Fields["lat"].Value = m_point.X;
                            rs.Fields["long"].Value = m_point.Y;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure here is only logged, so the row is still saved, possibly without
                    // lat and long.
                    Globals.ProgressBox.WriteLine($"Error writing first Lat and Long for AID {AID}:  " + ex.Message);
                }

                rs.Update(Missing.Value, Missing.Value);
                rs.MoveLast();
                // Keep track of the previous point so to calculate the curve
                // delta correctly
                prevPt = (MapPoint)m_point.Clone();
                prev = r;
                // The loop covers only the interior points, since the first and last are written
                // separately; for 5 points, count is 3 and i runs 1 to 3. With 2 points the loop
                // is skipped.
                var count = alignMP.PointCount - 2;
                if (cps != null)
                {
                    // Max is PointCount - 1, one step per interior row and one for the END row,
                    // although only interior rows advance the value.
                    cps.Progressor.Max = (uint)(alignMP.PointCount - 1);
                }
                if (cps != null)
                {
                    cps.Progressor.Value = 0;
                }
                // Holder for each stationed point
                MapPoint slopeMappoint = null;
                MapPoint equationMappoint = null;
                MapPoint adjustedMappoint = null;
                MapPoint measureMappoint = null;
                Globals.ProgressBox.WriteLine($"Writing alignment - AID {AID}");
                // A cancel already pending here only resets the message; the checks inside the
                // loop do the rollback.
                if (cps is not null)
                {
                    if (cps.Progressor.CancellationToken.IsCancellationRequested)
                    {
                        cps.Message = "Saving Alignment - Please Wait...";
                    }
                }
                for (int i = 1; i <= count; i++)
                {

                    if (cps is not null)
                    {
                        // Check if cancelling
                        if (cps.Progressor.CancellationToken.IsCancellationRequested)
                        {
                            Globals.ProgressBox.WriteLine($"Cancelled writing alignment AID {AID}");
                            cps.Progressor.Message = "Cancelling Writing Alignment...";
                            // Rolling back also discards the BEGIN row and every earlier interior
                            // row, and returning false here means no trigger event is written.
                            Conn.RollbackTrans();
                            if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                rs.Close();
                            if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                Conn.Close();
                            return false;
                        }
                    }
                    var Legend = String.Empty;
                    rs.AddNew(Missing.Value, Missing.Value);
                    slopeMappoint = alignMP.Points[i];
                    adjustedMappoint = adjustedMP.Points[i];
                    measureMappoint = measureMP.Points[i];
                    // This second assignment replaces the one from alignMP, so X, Y, Z and Station
                    // come from the horizontal measures, while SlopeStation is read from alignMP
                    // directly below.
                    slopeMappoint = slopeMP.Points[i];
                    // get the segment that starts at this point
                    firstStationSegment = m_SegListS.ElementAtOrDefault(i);
                    if (firstStationSegment == null)
                    {
                        r = 0;
                    }
                    else if (firstStationSegment.IsCurve == true)
                    {
                        Segment geom = firstStationSegment;

                        // Get the inline type.
                        var sType = geom.SegmentType;
                        if (sType == SegmentType.Bezier)
                        {
                            var bsc = (CubicBezierSegment)geom;
                        }
                        else if (sType == SegmentType.EllipticArc)
                        {

                            // Determine if the object passed is an ellipse that's circular.
                            // If so, incorporate that into the model.

                            if (EllipticArcBuilder.CreateEllipticArcSegment(firstStationSegment as EllipticArcSegment).IsCircular)
                            {
                                // Circle
                                var esc = (EllipticArcSegment)geom;
                                // The same bulge rule as the BEGIN row: the tangent of a quarter
                                // of the circular arc's central angle.
                                r = Math.Tan(esc.CentralAngle / 4);
                            }
                        }
                        else if (sType == SegmentType.Line)
                        {
                            r = 0;
                        }
                    }
                    else
                    {
                        r = 0;
                    }

                    rs.Fields["AID"].Value = AID;
                    rs.Fields["Bulge"].Value = r;
                    rs.Fields["StaDisplay"].Value = 1;
                    rs.Fields["X"].Value = slopeMappoint.X;
                    rs.Fields["Y"].Value = slopeMappoint.Y;
                    if (double.IsNaN(slopeMappoint.Z) == false)
                    {
                        rs.Fields["Z"].Value = slopeMappoint.Z;
                    }
                    else
                    {
                        // Unlike the BEGIN row, a NaN Z is stored as 0 here.
                        rs.Fields["Z"].Value = 0;
                    }
                    rs.Fields["Station"].Value = slopeMappoint.M;
                    rs.Fields["SlopeStation"].Value = alignMP.Points[i].M;
                    // Eqstation comes either from the imported measure line or from the adjusted
                    // line (first-station shift or EQLine).
                    if (bImportMeasuresAsEquations == true)
                    {
                        rs.Fields["Eqstation"].Value = measureMP.Points[i].M;
                    }
                    else
                    {
                        rs.Fields["Eqstation"].Value = adjustedMP.Points[i].M;
                    }
                    rs.Fields["Code"].Value = "CLDEF";
                    try
                    {
                        if (align.SpatialReference.IsGeographic)
                        {
                            rs.Fields["lat"].Value = slopeMappoint.X;
                            rs.Fields["long"].Value = slopeMappoint.Y;
                        }
                        else
                        {
                            var pt = ProjectPointToGCS(slopeMappoint);
                            try
                            {
                                rs.Fields["lat"].Value = pt.X;
                                rs.Fields["long"].Value = pt.Y;
                            }
                            catch (Exception)
                            {

                                rs.Fields["lat"].Value = slopeMappoint.X;
                                rs.Fields["long"].Value = slopeMappoint.Y;
                            }
                        }
                    }
                    catch(Exception)
                    {

                    }
                    // i + 1 is at most PointCount - 1, so the next point always exists inside the
                    // loop. The angle at curMP is taken between the legs from prevPt and to
                    // m_point2.
                    MapPoint m_point2 = slopeMP.Points[i + 1];
                    MapPoint curMP = slopeMP.Points[i];
                    var theta = R2D(DeltaAngleAtMid(prevPt,curMP,m_point2));
                    
                    string strang;
                    strang = ToDMS(theta);
                    var Direction = GetLeftOrRight(theta);
                    // Desc joins the segment code, built from this row's bulge and the previous
                    // one, with the angle in DMS form and its left or right side.
                    Legend = $"{GetSegmentCode(r, prev)} ‹ {strang} {Direction}";
                    rs.Fields["DefAngle"].Value = theta;

                    rs.Fields["Desc"].Value = Legend;
                    // prevPt is moved on only after the angle is computed, so the next row
                    // measures its turn from this point.
                    prevPt = (MapPoint)curMP.Clone();
                    prev = r;
                    // Checked again before Update so that a cancel requested during this row
                    // discards the pending row along with the rest.
                    if (cps is not null)
                    {
                        // Check if cancelling
                        if (cps.Progressor.CancellationToken.IsCancellationRequested)
                        {
                            Conn.RollbackTrans();
                            if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                rs.Close();
                            if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                Conn.Close();
                            cps.Message = "Cancelling writing the alignment data...";
                            Globals.ProgressBox.WriteLine($"Cancelled writing the alignment data for AID {AID}");
                            return false;
                        }
                    }


                    // save the current stuff
                    rs.Update(Missing.Value, Missing.Value);
                    //Project Progress Dialog            
                    if (cps is not null)
                    {
                        cps.Progressor.Value += 1;
                        // The status is the rounded share of steps done; with Max 4 and Value 2 it
                        // reads "50% Completed".
                        cps.Progressor.Status = $"{(int)Math.Round((double)(cps.Progressor.Value * 100) / cps.Progressor.Max)}% Completed";
                        // Check if cancelling
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            Conn.RollbackTrans();
                            if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                rs.Close();
                            if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                Conn.Close();
                            return false;
                        }
                    }

                }
                slopeMappoint = null;
                adjustedMappoint = null;
                measureMappoint = null;
                // for the last point in the alignment
                rs.AddNew(Missing.Value, Missing.Value);
                slopeMappoint = alignMP.Points[alignMP.PointCount - 1];
                adjustedMappoint = adjustedMP.Points[adjustedMP.PointCount - 1];
                slopeMappoint = slopeMP.Points[slopeMP.PointCount - 1];
                measureMappoint = measureMP.Points[measureMP.PointCount - 1];

                rs.Fields["Station"].Value = slopeMappoint.M;
                rs.Fields["SlopeStation"].Value = alignMP.Points[alignMP.PointCount - 1].M;
                if (bImportMeasuresAsEquations == true)
                {
                    rs.Fields["Eqstation"].Value = measureMP.Points[measureMP.PointCount - 1].M;
                }
                else
                {
                    rs.Fields["Eqstation"].Value = adjustedMP.Points[adjustedMP.PointCount - 1].M;
                }
                rs.Fields["AID"].Value = AID;
                rs.Fields["Desc"].Value = "END STA.";
                rs.Fields["Code"].Value = "CLDEF";
                // The END row has no following leg, so its deflection is 0. Its bulge is the r
                // left by the last interior row, or by the BEGIN row when there are only two
                // points.
                rs.Fields["DefAngle"].Value = 0;
                rs.Fields["Bulge"].Value = r;
                rs.Fields["StaDisplay"].Value = 1;
                rs.Fields["X"].Value = slopeMappoint.X;
                rs.Fields["Y"].Value = slopeMappoint.Y;
                if (double.IsNaN(slopeMappoint.Z) == false)
                {
                    rs.Fields["Z"].Value = slopeMappoint.Z;
                }
                else
                {
                    rs.Fields["Z"].Value = 0;
                }
                try
                {
                    if (align.SpatialReference.IsGeographic)
                    {
                        rs.Fields["lat"].Value = slopeMappoint.X;
                        rs.Fields["long"].Value = slopeMappoint.Y;
                    }
                    else
                    {
                        var pt = ProjectPointToGCS(slopeMappoint);
                        try
                        {
                            rs.Fields["lat"].Value = pt.X;
                            rs.Fields["long"].Value = pt.Y;
                        }
                        catch (Exception)
                        {

                            rs.Fields["lat"].Value = slopeMappoint.X;
                            rs.Fields["long"].Value = slopeMappoint.Y;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As with the BEGIN row, a lat/long failure is only logged and the row is
                    // still saved.
                    Globals.ProgressBox.WriteLine($"Error writing Lat and Long for AID {AID}:  " + ex.Message);
                }


                rs.Update(Missing.Value, Missing.Value);

                #endregion
            }
            catch (Exception ex)
            {
                // Any error while building geometry or writing rows lands here. The rollback is
                // wrapped in its own try because the transaction may not have begun yet.
                System.Windows.MessageBox.Show("Error populating Point table:  " + ex.Message);
                Globals.ProgressBox.WriteLine("Error populating Point table:  " + ex.Message);
                try { Conn.RollbackTrans(); } catch { }
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    Conn.Close();
                return false;
            }


            // Commit all the point updates
            try
            {
                // retVal becomes true only after this commit succeeds, and it then gates the
                // trigger event below.
                Conn.CommitTrans();

                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    Conn.Close();
                retVal = true;
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error Comitting Transaction:  " + ex.Message);
                Globals.ProgressBox.WriteLine("Error Committing Transaction:  " + ex.Message);
                // After a failed commit, the rollback is tried before closing, and false is
                // returned.
                Conn.RollbackTrans();
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    Conn.Close();
                retVal = false;
                return false;
            }

            // Update the trigger events table for the change to the project database
            rs = new ADODB.RecordsetClass();
            try
            {
                if (retVal == true)
                {
                    // INSERT A RECORD INTO TRIGGEREVENTS

                    Conn.Open(Properties.Settings.Default.ProjectConnectionString);



                    Conn.BeginTrans();
                    // One row records which alignment changed; for AID 42, IDRange is "42-42",
                    // stamped with the local time, user name and project.
                    rs.Open("select top 1 * from [TriggerEvents]", Conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                    rs.AddNew(Missing.Value, Missing.Value);
                    rs.Fields["EventName"].Value = "Write Alignment";
                    rs.Fields["IDRange"].Value = $"{AID}-{AID}";
                    rs.Fields["Date_Triggered"].Value = DateTime.Now;
                    rs.Fields["Triggered_By"].Value = Environment.UserName;
                    rs.Fields["AID"].Value = AID;
                    rs.Fields["ProjID"].Value = ProjID;

                    rs.Update(Missing.Value, Missing.Value);
                    Conn.CommitTrans();
                    if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        rs.Close();
                    if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        Conn.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A failed trigger event is shown and logged, but the committed points stand, so
                // the method still returns true.
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error Committing Transaction for Trigger Event:  " + ex.Message);
                Globals.ProgressBox.WriteLine($"Error Committing Transaction for Trigger Event for AID {AID}:  " + ex.Message);
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    Conn.Close();
                if (retVal == true) return true;
                return false;
            }
            // Final cleanup, closing whatever is still open before returning.
            if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                rs.Close();
            if (Conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                Conn.Close();
            if (retVal == true) return true;
            return false;
        }
        /// <summary>
        /// Degrees and minutes are cut toward zero, and the signs are dropped when formatting; for
        /// example, 12.5083 gives 12°, 30.498 minutes gives 30', and 29.88 seconds prints as 30.
        /// Seconds that round to 60 print as 60 and are not carried into the minutes.
        /// </summary>
        public static string ConvertToDMS(double decimalDegrees)
        {
            int degrees = (int)decimalDegrees;
            double minutesAsDecimal = (decimalDegrees - degrees) * 60D;
            int minutes = (int)minutesAsDecimal;
            double seconds = Math.Round((minutesAsDecimal - minutes) * 60D, 2);
            return $"{Math.Abs(Convert.ToInt32(degrees)):00}° {Math.Abs(Convert.ToInt32(minutes)):00}' {Math.Abs(Convert.ToInt32(seconds)):00}\"";
        }
        /// <summary>
        /// Marks the side as "RT" for zero or positive angles and "LT" for negative ones; degrees
        /// and minutes are cut toward zero and printed without sign, so -12.5 shows 12° 30' with
        /// LT.
        /// </summary>
        public static string ToDMS_old(double DecimalDegrees)
        {
            int d = 0;
            int m = 0;
            int s = 0;
            string l;
            l = DecimalDegrees >= 0 ? "RT" : "LT";
            d = (int)Microsoft.VisualBasic.Conversion.Fix(DecimalDegrees);
            m = (int)((DecimalDegrees - d) * 60);
            s = (int)Microsoft.VisualBasic.Conversion.Fix(m - Microsoft.VisualBasic.Conversion.Fix(m)) * 60;
            return $"{Math.Abs(d):00}° {Math.Abs(m):00}' {Math.Abs(s):00}\" {l}";
        }

        /// <summary>
        /// Returns, in radians from -pi to pi, the signed turn from the start-to-end vector to the
        /// start-to-p vector, positive counterclockwise when Y points up. From (0,0) to (1,0), p at
        /// (0,1) gives pi/2, p at (0,-1) gives -pi/2, and a point straight behind gives pi.
        /// </summary>
        private static double SignedAngle(MapPoint start, MapPoint end, MapPoint p)
        {
            double ax = end.X - start.X;
            double ay = end.Y - start.Y;
            double bx = p.X - start.X;
            double by = p.Y - start.Y;
            double det = ax * by - ay * bx;
            double dot = ax * bx + ay * by;
            return Math.Atan2(det, dot);
        }

        /// <summary>
        /// Gives the same signed angle as SignedAngle, but for two bare vectors, and throws if
        /// either one has zero length; for a = (1,0) and b = (1,1), det and dot are both 1/sqrt(2),
        /// giving pi/4.
        /// </summary>
        private static double DeltaAngle(double ax, double ay, double bx, double by)
        {
            double magA = Math.Sqrt(ax * ax + ay * ay);
            double magB = Math.Sqrt(bx * bx + by * by);
            if (magA == 0 || magB == 0) throw new ArgumentException("Zero-length vector");
            // normalize to unit vectors (helps numeric stability)
            ax /= magA; ay /= magA;
            bx /= magB; by /= magB;
            double det = ax * by - ay * bx;   // cross
            double dot = ax * bx + ay * by;   // dot
            return Math.Atan2(det, dot);
        }
    }
}
