/*
 * Scans feature layers against the route in pRouteHorizontal and writes the matches through the
 * Insert helpers. DoWorkLines and DoWorkPoints read their layer, output recordset, filter,
 * crossing layer and station display flag from fixed slots of the parameters array.
 * DoWorkProperties reads its layer, five recordsets, filter, field list, unit flag, spatial
 * reference and geometry flag the same way. Each of the three hands a per-row action to ScanRows,
 * which walks the filtered rows, logs a row that throws and goes on, and stops when cancelled.
 * Stations come from GetStationsAtPoint, which measures along pRouteHorizontal and converts
 * through pRouteSlope and pRouteEquation, so those routes and AID must be set before a scan runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Feature = ArcGIS.Core.Data.Feature;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using Row = ArcGIS.Core.Data.Row;

namespace LightningNexGen
{
    /// <summary>
    /// Crossing layer scan of polyline and point layers, and the ownership scan.
    /// </summary>
    public partial class wndAlignmentSheetGeneration
    {
        /// <summary>
        /// Writes a [Point] crossing (Type 2) for every place where a feature of a polyline layer crosses the route.
        /// </summary>
        public int DoWorkLines(object sender, object[] parameters, CancelableProgressorSource cps)
        {
            // Counts crossing points, not features: a line that crosses the route three times adds
            // three. The lambda captures this variable, so increments made while ScanRows runs are
            // seen by the message and return below.
            var iCount = 0;
            try
            {
                FeatureLayer pFLyr = (FeatureLayer) parameters[1];
                Recordset recPoint = (Recordset) parameters[2];
                QueryFilter pQF = (QueryFilter) parameters[3];
                var cl = (CrossingLayer) parameters[5];
                bool bStaDisplay = (bool) parameters[6];

                // The renderer is read once per scan; GetCategoryValue uses it only when it is a
                // unique value renderer keyed on a single field.
                var pRenderer = pFLyr.GetRenderer();
                ScanRows(pFLyr, pQF, cps, cl.LayerName, MethodInfo.GetCurrentMethod(), crRow =>
                {
                    var sText = GetCrossingText(crRow, cl);
                    var sCatNum = GetCategoryValue(crRow, pRenderer);
                    // The shape is projected into the route's spatial reference so the
                    // intersection and the station measurement compare like coordinates. The cast
                    // expects a polyline; a row of another shape throws, and ScanRows logs that
                    // row and moves on.
                    var pLine = (Polyline) GeometryEngine.Instance.Project(((Feature) crRow).GetShape(), pRouteHorizontal.SpatialReference);
                    // A zero-dimension intersection yields the points where route and line meet; a
                    // line that never touches the route gives an empty multipoint and writes
                    // nothing.
                    var pCrossings = (Multipoint) GeometryEngine.Instance.Intersection(pRouteHorizontal, pLine, GeometryDimensionType.EsriGeometry0Dimension);

                    foreach (var pPt in pCrossings.Points)
                    {
                        double[] dStations = GetStationsAtPoint(pPt);
                        // Offset is 0 because each crossing lies on the route, and Z falls back to
                        // 0 when the point carries none.
                        InsertCrossingPoint(recPoint, pPt, dStations[0], dStations[1], dStations[2], pPt.HasZ ? pPt.Z : 0, 0, 2,
                            sText, cl.LayerName, bStaDisplay, sCatNum);
                        iCount += 1;
                    }
                });

                // Shown after ScanRows returns, including after a cancel, so the count is of the
                // crossings written so far.
                MessageBox.Show($"{iCount} Total Line Crossings Scanned for Crossing Layer \"{cl.LayerName}\"", "Lightning NexGen",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Globals.ProgressBox.WriteLine($"{iCount} Total Line Crossings Scanned for Crossing Layer \"{cl.LayerName}\".", false);
            }
            catch (Exception ex)
            {
                // Only failures outside the per-row action reach here, such as a bad parameter
                // cast or a failing search; the count so far is still returned.
                Globals.ProgressBox.WriteLine("An error occured while attempting to scan a polyline layer: " + ex.Message, true);
            }

            return iCount;
        }

        /// <summary>
        /// Writes a [Point] crossing (Type 1) for every feature of a point layer within the layer's offset of the route.
        /// </summary>
        public int DoWorkPoints(object sender, object[] parameters, CancelableProgressorSource cps)
        {
            // One per feature the filter selects. No distance test is made here, so only pQF
            // decides which points are written.
            var iCount = 0;
            try
            {
                FeatureLayer pFLyr = (FeatureLayer) parameters[1];
                Recordset recPoint = (Recordset) parameters[2];
                QueryFilter pQF = (QueryFilter) parameters[3];
                var cl = (CrossingLayer) parameters[5];
                bool bStaDisplay = (bool) parameters[6];

                var pRenderer = pFLyr.GetRenderer();
                ScanRows(pFLyr, pQF, cps, cl.LayerName, MethodInfo.GetCurrentMethod(), crRow =>
                {
                    // The cast expects a single point; a multipoint row throws and is logged by
                    // ScanRows.
                    var pPt = (MapPoint) GeometryEngine.Instance.Project(((Feature) crRow).GetShape(), pRouteHorizontal.SpatialReference);
                    // Only the distance from the route is kept, as dOffset; the along-route
                    // distance and the side outputs are discarded. With NoExtension a point beyond
                    // either end is measured to that end.
                    GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pPt,
                        AsRatioOrLength.AsLength, out _, out double dOffset, out _);
                    double[] dStations = GetStationsAtPoint(pPt);
                    // Passes Type 1 with the measured offset, unlike the Type 2 crossings of
                    // DoWorkLines, which sit on the route with offset 0.
                    InsertCrossingPoint(recPoint, pPt, dStations[0], dStations[1], dStations[2], pPt.HasZ ? pPt.Z : 0, dOffset, 1,
                        GetCrossingText(crRow, cl), cl.LayerName, bStaDisplay, GetCategoryValue(crRow, pRenderer));
                    iCount += 1;
                });

                MessageBox.Show($"{iCount} Total Points Scanned for Crossing Layer \"{cl.LayerName}\"", "Lightning NexGen",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Globals.ProgressBox.WriteLine($"{iCount} Total Points Scanned for Crossing Layer \"{cl.LayerName}\".", false);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("An error occured while attempting to scan a point layer: " + ex.Message, true);
            }

            return iCount;
        }

        /// <summary>
        /// Scans the ownership polygons crossed by the route: one [Property] per parcel with its [PropLocation] stations and,
        /// when the geometry is written, its [Entity], [EntDef] vertices and [Event_Crossing].  Returns the number of properties written.
        /// </summary>
        public int DoWorkProperties(object[] args, CancelableProgressorSource prog)
        {
            // Counts properties whose action finishes; a row that throws partway is not counted,
            // though rows it already inserted stay.
            var iCount = 0;
            // Slots 0 and 8 of args are not read here.
            FeatureLayer pFLyr = (FeatureLayer) args[1];
            Recordset proprst = (Recordset) args[2];
            Recordset proplocrst = (Recordset) args[3];
            Recordset entityrst = (Recordset) args[4];
            Recordset entdefrst = (Recordset) args[5];
            Recordset eventcrossingrst = (Recordset) args[6];
            QueryFilter pQF = (QueryFilter) args[7];
            List<string> lstFields = (List<string>) args[9];
            bool bMetric = (bool) args[10];
            SpatialReference pSR = (SpatialReference) args[11];
            bool bInsertGeo = (bool) args[12];

            // lstFields order: Owner, Tract, UOM, Area, Description, County, State, City, Section, Township, Range, Survey, Volume, Linked Document, Abstract, Custom 1-15
            ScanRows(pFLyr, pQF, prog, pFLyr.Name, MethodInfo.GetCurrentMethod(), crRow =>
            {
                // One string per entry of lstFields, in the same order; an empty field name, a
                // field the row lacks or a null value gives an empty string. The indexes below
                // reach v[29], so lstFields must hold at least 30 entries.
                var v = lstFields.Select(f => f.Length > 0 && crRow.FindField(f) > -1 && crRow[crRow.FindField(f)] is not DBNull
                    ? crRow[crRow.FindField(f)].ToString() : string.Empty).ToList();
                // A failed parse is ignored and leaves dArea at 0, for example with an empty or
                // non-numeric area.
                double.TryParse(v[3], out double dArea);
                // The argument order differs from lstFields: Tract (v[1]) comes before Owner
                // (v[0]), and v[14] is passed ahead of v[12] and v[13].
                InsertProperty(proprst, v[1], v[0], v[2], dArea, v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11], v[14], v[12], v[13],
                    v[15], v[16], v[17], v[18], v[19], v[20], v[21], v[22], v[23], v[24], v[25], v[26], v[27], v[28], v[29]);
                // Reads PARCEL_ID from the recordset's current record after InsertProperty; this
                // value ties the location, entity and crossing rows below to the property.
                int iPARCEL_ID = Convert.ToInt32(proprst.Fields["PARCEL_ID"].Value);

                // The parcel is projected into pSR, which the caller supplies; the intersection
                // below compares it with pRouteHorizontal's coordinates.
                var pParcel = (Polygon) GeometryEngine.Instance.Project(((Feature) crRow).GetShape(), pSR);
                // A one-dimension intersection gives the pieces of route inside the parcel. A
                // route that enters the parcel twice yields two parts, and so two location rows.
                var pInRoute = (Polyline) GeometryEngine.Instance.Intersection(pRouteHorizontal, pParcel, GeometryDimensionType.EsriGeometry1Dimension);
                foreach (var part in pInRoute.Parts)
                {
                    // Each part is measured from the start of its first segment to the end of its
                    // last.
                    double[] dBegin = GetStationsAtPoint(part.First().StartPoint);
                    double[] dEnd = GetStationsAtPoint(part.Last().EndPoint);
                    // The factor turns a station difference into the written lengths. For example,
                    // with bMetric false and stations 1000 to 1330, the length is 330 × (1/16.5) =
                    // 20; with bMetric true, 100 units give 19.8838782.
                    double dRods = bMetric ? 0.198838782 : 1 / 16.5;
                    // Begin and end stations are passed as horizontal, equation, slope (indexes 0,
                    // 2, 1); the second length uses the slope difference.
                    InsertPropLocation(proplocrst, iPARCEL_ID.ToString(), dBegin[0], dBegin[2], dBegin[1], dEnd[0], dEnd[2], dEnd[1],
                        (dEnd[0] - dBegin[0]) * dRods, (dEnd[1] - dBegin[1]) * dRods, (dEnd[0] - dBegin[0]) * dRods);
                }

                if (bInsertGeo)
                {
                    // The object ID is cast to int and doubles as the feature key of the entity
                    // and the crossing.
                    var lOID = (int) crRow.GetObjectID();
                    InsertEntity(entityrst, pFLyr.Name, lOID.ToString());
                    // Read from the entity recordset's current record after InsertEntity, so the
                    // vertices and the crossing refer to it.
                    int iEntity_ID = Convert.ToInt32(entityrst.Fields["Entity_ID"].Value);
                    var iEvent = 0;
                    // iEvent numbers the parcel's vertices from 0 upward across all of its parts.
                    foreach (var pPt in pParcel.Points)
                    {
                        MapPoint geoPoint = GlobalFunctions.ProjectPointToGCS(pPt);
                        // Each vertex is written with its projected X, Y and Z, Z being 0 when
                        // absent, and with its geographic X and Y from ProjectPointToGCS.
                        InsertEntDef(entdefrst, pPt.X, pPt.Y, pPt.HasZ ? pPt.Z : 0, geoPoint.X, geoPoint.Y, iEntity_ID, iEvent++);
                    }
                    InsertEventCrossing(eventcrossingrst, pFLyr.Name, lOID.ToString(), iPARCEL_ID, iEntity_ID, lOID, AID);
                }
                // Counted whether or not the geometry was written.
                iCount += 1;
            });

            Globals.ProgressBox.WriteLine($"{iCount} Total Properties Scanned for Ownership Layer \"{pFLyr.Name}\".", false);
            return iCount;
        }

        /// <summary>
        /// Runs writeRow on every row of the layer that the filter selects, logging the exception of a row it could not write,
        /// and moves the progressor on a row at a time until it is cancelled.
        /// </summary>
        private static void ScanRows(FeatureLayer pFLyr, QueryFilter pQF, CancelableProgressorSource cps, string sLayerName, MethodBase method,
            Action<Row> writeRow)
        {
            // Without a recycling cursor each Current is its own Row object, so the row handed to
            // writeRow does not change under it when the cursor moves.
            using (var pcsrRows = pFLyr.GetTable().Search(pQF, false))
            {
                while (pcsrRows.MoveNext())
                {
                    Row crRow = pcsrRows.Current;
                    try
                    {
                        // An exception from one row is logged under the caller's method name, and
                        // the loop goes on to the next row.
                        writeRow(crRow);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(method) + ": " + ex.Message, false);
                    }

                    // Cancellation is checked only after a row's action has run, so the row in
                    // hand always finishes, and the progressor is not advanced for it.
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        Globals.ProgressBox.WriteLine($"Cancelled Writing \"{sLayerName}\" to Project Database.", false);
                        break;
                    }
                    // Advances one step per row, including rows whose action threw.
                    cps.Value += 1;
                }
            }
        }

        /// <summary>
        /// Horizontal, slope and equation stations of the route at the point nearest the given point.
        /// </summary>
        private double[] GetStationsAtPoint(MapPoint pPt)
        {
            // The distance along the route from its start to the point on it nearest pPt; with
            // NoExtension, a point past an end measures to that end.
            GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pPt,
                AsRatioOrLength.AsLength, out double dDistance, out _, out _);
            double dStation = 0, dSlopeStation = 0, dEQStation = 0, dTemp = 0;
            // Turns that distance into the horizontal, slope and equation stations for alignment
            // AID; the value returned in dTemp is not used.
            GlobalFunctions.GetMeasureAtDistance(dDistance, pRouteHorizontal, pRouteSlope, pRouteEquation,
                ref dStation, ref dSlopeStation, ref dEQStation, ref dTemp, AID, Globals.AlignmentType.Horizontal, false);
            // The order [horizontal, slope, equation] is the order that callers index into.
            return new[] { dStation, dSlopeStation, dEQStation };
        }

        /// <summary>
        /// The crossing text of a row: the crossing layer's description fields with their prefixes, suffixes and new lines.
        /// </summary>
        private string GetCrossingText(Row crRow, CrossingLayer cl)
        {
            var sText = string.Empty;
            // lstSuffixes, lstPrefixes and lstNewLines are indexed in step with
            // lstDescriptionFields, so each must be at least as long.
            for (int i = 0; i <= (cl.lstDescriptionFields.Count - 1); i++)
            {
                // Starting from the suffix means a missing or null field still contributes its
                // prefix and suffix.
                var sDescription = cl.lstSuffixes[i];
                var pField = crRow.FindField(cl.lstDescriptionFields[i]);
                if (pField > -1 && crRow[pField] is not DBNull)
                {
                    var sAttributeValue = crRow[pField].ToString();
                    // With a coded value domain, a value that parses as an integer is replaced by
                    // its description when that code exists; for example, a value of 3 with the
                    // pair 3→"A" becomes "A". Any other value is kept as text.
                    if (crRow.GetFields()[pField].GetDomain() is CodedValueDomain domain && int.TryParse(sAttributeValue, out var nCodedVal)
                        && domain.GetCodedValuePairs().TryGetValue(nCodedVal, out var strCodedVal))
                        sAttributeValue = strCodedVal;
                    sDescription = sAttributeValue + sDescription;
                }
                sDescription = cl.lstPrefixes[i] + sDescription;

                // A part marked for a new line is followed by "|"; other parts are joined with a
                // leading space. For example, values X (new line) and Y (no new line) with empty
                // affixes give "X| Y".
                if (cl.lstNewLines[i])
                    sText = sText + sDescription + "|";
                else
                    sText = sText + " " + sDescription;
            }
            // Trim drops the leading space added when the first part is not a new line part.
            return sText.Trim();
        }

        /// <summary>
        /// The category value of a row: the value of the field of the layer's unique value renderer.
        /// </summary>
        private static string GetCategoryValue(Row crRow, CIMRenderer pRenderer)
        {
            // Only a unique value renderer with exactly one field and a non-null value for it
            // gives text; every other case returns an empty string.
            if (pRenderer is CIMUniqueValueRenderer renderer && renderer.Fields.Count() == 1 && crRow.FindField(renderer.Fields[0]) > -1
                && crRow[crRow.FindField(renderer.Fields[0])] is not DBNull)
                return crRow[crRow.FindField(renderer.Fields[0])].ToString();
            return string.Empty;
        }
    }
}
