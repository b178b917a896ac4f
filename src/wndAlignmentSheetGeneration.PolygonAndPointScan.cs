/*
 * Scans a crossing feature layer and writes its features into project database tables through
 * ADODB recordsets, logging progress and errors to Globals.ProgressBox. DoWorkPolygons writes one
 * wetland type row for the layer. For each polygon it then writes a wetland row with a label built
 * from the layer's description fields, plus one location row per stretch of the horizontal route
 * inside the polygon, holding start and end values for the horizontal, slope and equation routes.
 * DoWorkPointEvents builds the same kind of label for each point, reads its three station values
 * from attribute fields named in the crossing layer settings, and writes one point event row. Both
 * take their inputs by position from an untyped parameter array, open their recordsets themselves
 * when passed closed, and depend on pRouteHorizontal, pRouteSlope and pRouteEquation already being
 * set on the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Connection = ADODB.Connection;
using DataGrid = System.Windows.Controls.DataGrid;
using Field = ArcGIS.Core.Data.Field;
using Feature = ArcGIS.Core.Data.Feature;
using Field2 = ADODB.Field;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using Row = ArcGIS.Core.Data.Row;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration
    {

        /// <summary>
        /// Needs ProjID and AID set on the window besides the three routes, and reports the number
        /// of polygons scanned in a message box rather than returning it.
        /// </summary>
        public void DoWorkPolygons(object sender, object[] parameters, CancelableProgressorSource cps)
        {
            // Positions in parameters: 0 bool, 1 the FeatureLayer to scan, 2 Wetlands recordset, 3
            // Wet_Type recordset, 4 WetLocation recordset, 5 the spatial filter, 6 crossing type,
            // 7 the CrossingLayer settings, 8 bool. These casts run before the try block, so a
            // short or wrongly typed array throws to the caller.
            bool bCreateDB = (bool) parameters[0];
            FeatureLayer pFLyr = (FeatureLayer) parameters[1];
            Recordset recWetland = (Recordset) parameters[2];
            Recordset recWet_Type = (Recordset) parameters[3];
            Recordset recWetlocation = (Recordset) parameters[4];
            SpatialQueryFilter pQF = (SpatialQueryFilter) parameters[5];
            string sCrossingType = parameters[6].ToString();
            var cl = (CrossingLayer) parameters[7];
            bool bIsLine = (bool) parameters[8];
            // Both IDs start at -1 and are filled through ref by InsertWetType and
            // InsertCrossingWetland; nWetLocation_ID_New then keys every WetLocation row written
            // for the current polygon.
            var nWet_ID_New = -1;
            var nWetLocation_ID_New = -1;
            var iCount = 0;
            try
            {
                // A newly created connection is closed, so it is opened with the project
                // connection string here; recordsets that arrive already open keep their own
                // connection.
                Connection cnDB = new ConnectionClass();
                if (cnDB.State == (int) ObjectStateEnum.adStateClosed)
                    cnDB.Open(Properties.Settings.Default.ProjectConnectionString);
                // Wetlands and Wet_Type are limited to the current project, while WetLocation
                // covers the whole table; all three use keyset cursors with optimistic locking so
                // rows can be added through them.
                if (recWetland.State == (int) ObjectStateEnum.adStateClosed)
                    recWetland.Open($"SELECT * FROM [Wetlands]  WHERE [ProjID] = {ProjID}", cnDB,
                        CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                if (recWetlocation.State == (int) ObjectStateEnum.adStateClosed)
                    recWetlocation.Open("SELECT * FROM [WetLocation]", cnDB, CursorTypeEnum.adOpenKeyset,
                        LockTypeEnum.adLockOptimistic);
                if (recWet_Type.State == (int) ObjectStateEnum.adStateClosed)
                    recWet_Type.Open($"SELECT * FROM [Wet_Type] WHERE [ProjID] = {ProjID}", cnDB, CursorTypeEnum.adOpenKeyset,
                        LockTypeEnum.adLockOptimistic);

                // Only features that pass pQF are visited; false asks for a non-recycling cursor,
                // so each Current row is its own object.
                var pcsrCrossings = pFLyr.GetFeatureClass().Search(pQF, false);
                // One Wet_Type row is written per scan, named after the layer, and its new ID is
                // reused for every wetland row below.
                InsertWetType(recWet_Type, pFLyr.Name, ref nWet_ID_New);

                var pRenderer = pFLyr.GetRenderer();
                while (pcsrCrossings.MoveNext())
                {
                    try
                    {
                        Row crRow = pcsrCrossings.Current;
                        var pCr = (Feature) crRow;
                        var sDescription = string.Empty;
                        var sFieldValue = string.Empty;
                        var sPrefix = string.Empty;
                        var sSuffix = string.Empty;
                        var sAttributeValue = string.Empty;
                        var sWetlandText = string.Empty;
                        var vals2 = " ".ToCharArray();
                        var lOID = crRow.GetObjectID();

                        //get category value
                        try
                        {
                            // A category exists only for a unique value renderer keyed on exactly
                            // one field whose first group has classes; the value first read from
                            // that class is replaced at once by this row's own value of the field,
                            // or empty when it is null.
                            if (pRenderer is CIMUniqueValueRenderer renderer && renderer.Fields.Count() == 1 &&
                                renderer.Groups[0].Classes.Count() > 0)
                            {
                                sFieldValue = renderer.Groups[0].Classes[0].Values[0].FieldValues[0];
                                var strField = renderer.Fields[0];
                                sFieldValue = crRow[crRow.FindField(strField)] is not DBNull
                                    ? crRow[crRow.FindField(strField)].ToString()
                                    : string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here leaves the category empty and the feature is still
                            // processed.
                            sFieldValue = string.Empty;
                            Globals.ProgressBox.WriteLine(
                                $"Could not get category value for crossing layer {cl.LayerName}.  Value is null or there was a different error: {ex.Message}.",
                                false);
                        }

                        // Builds the label from each configured description field in order.
                        // lstPrefixes, lstSuffixes and lstNewLines are read at the same index, so
                        // if one of them is shorter the index error ends the loop at that field.
                        for (int i = 0; i <= (cl.lstDescriptionFields.Count - 1); i++)
                        {
                            sPrefix = cl.lstPrefixes[i];
                            sSuffix = cl.lstSuffixes[i];
                            try
                            {
                                // This marker is not a field name; it goes into the label
                                // literally, with no prefix or suffix.
                                if (cl.lstDescriptionFields[i] == "-From Station To Station-")
                                {
                                    sDescription = "-From Station To Station-";
                                }
                                else
                                {
                                    var pField = crRow.FindField(cl.lstDescriptionFields[i]);
                                    var strField = cl.lstDescriptionFields[i];
                                    // Reset so a null field adds only its prefix, not the previous
                                    // field's text.
                                    sDescription = string.Empty;
                                    if (crRow[pField] is not DBNull)
                                    {
                                        sAttributeValue = crRow[pField].ToString();
                                        try
                                        {
                                            var strCodedVal = "";

                                            // If the field has a coded value domain and the raw
                                            // value parses as an int present in it, the code is
                                            // replaced by its description, e.g. stored 3 with pair
                                            // 3 → "Type C" gives "Type C"; non-integer codes keep
                                            // the raw text.
                                            var pDomain = crRow.GetFields()[crRow.FindField(cl.lstDescriptionFields[i])].GetDomain();
                                            if (pDomain != null && pDomain is CodedValueDomain domain)
                                            {
                                                var pCodedValueDomain = domain;
                                                var valueList = pCodedValueDomain.GetCodedValuePairs();
                                                pCodedValueDomain.GetCount();
                                                if (int.TryParse(sAttributeValue, out var nCodedVal))
                                                    if (valueList.TryGetValue(nCodedVal, out strCodedVal))
                                                        sAttributeValue = strCodedVal;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A domain lookup failure blanks the value, so this
                                            // field contributes only its prefix and suffix.
                                            Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);
                                            sAttributeValue = string.Empty;
                                        }

                                        // The suffix is added only when the field has a value; the
                                        // prefix below is added even when the field is null.
                                        if (!string.IsNullOrEmpty(cl.lstSuffixes[i]))
                                            sDescription = sAttributeValue + sSuffix;
                                        else
                                            sDescription = sAttributeValue;
                                    }

                                    if (!string.IsNullOrEmpty(cl.lstPrefixes[i]))
                                        sDescription = sPrefix + sDescription;
                                }

                                // With the new-line flag the piece is followed by "|"; otherwise
                                // it is added after a space. Example: "A" with the flag then "B"
                                // without gives "A| B".
                                if (cl.lstNewLines[i])
                                    sWetlandText = sWetlandText + sDescription + "|";
                                else
                                    sWetlandText = sWetlandText + " " + sDescription;
                            }
                            catch (Exception)
                            {
                                // Any error ends the field loop but keeps the text built so far.
                                break;
                            }
                        }

                        try
                        {
                            // Removes the leading space left when the first piece has no new-line
                            // flag.
                            sWetlandText = sWetlandText.Trim();
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // Writes the wetland row for this feature, keyed by its object ID, and
                            // returns through ref the ID its location rows use; a failure is
                            // logged and the geometry step still runs.
                            InsertCrossingWetland(recWetland, nWet_ID_New, cl.LayerName, sWetlandText, lOID.ToString(),
                                ref nWetLocation_ID_New, sFieldValue);
                        }
                        catch (Exception e)
                        {
                            Globals.ProgressBox.WriteLine("Error Inserting into wetlands itm:  " + e.Message, false);
                        }

                        try
                        {
                            // The shape is cast to Polygon, so a non-polygon layer throws and the
                            // catch below logs it, skipping location rows for that feature.
                            var pParcel = (Polygon) pCr.GetShape();

                            // Projected into the horizontal route's spatial reference so
                            // containment and intersection compare coordinates in one system.
                            var pPolyProject = (Polygon) GeometryEngine.Instance.Project(pParcel,
                                pRouteHorizontal.SpatialReference);

                            // When the polygon holds the whole horizontal route, one location row
                            // is written using the minimum and maximum M of each of the three
                            // routes as start and end.
                            if (GeometryEngine.Instance.Contains(pPolyProject, pRouteHorizontal))
                            {
                                //insert the start and end.  There will only be a Route M and one set of start / end locations

                                double dMinEventM = 0;
                                double dMaxEventM = 0;
                                double dMinEventM2 = 0;
                                double dMaxEventM2 = 0;
                                double dMinEventM3 = 0;
                                double dMaxEventM3 = 0;
                                GeometryEngine.Instance.GetMinMaxM(pRouteHorizontal, out dMinEventM, out dMaxEventM);
                                GeometryEngine.Instance.GetMinMaxM(pRouteSlope, out dMinEventM2, out dMaxEventM2);
                                GeometryEngine.Instance.GetMinMaxM(pRouteEquation, out dMinEventM3, out dMaxEventM3);

                                InsertWetLocation(recWetlocation, nWetLocation_ID_New, dMinEventM, dMaxEventM,
                                    dMinEventM2, dMaxEventM2,
                                    dMinEventM3, dMaxEventM3);
                                // The continue below skips the progress step and cancellation
                                // check at the end of the loop body, so the progressor is advanced
                                // here instead.
                                cps.Progressor.Value += 1;
                                iCount += 1;
                                continue;
                            }

                            //cut horizontal route
                            var pPI1 = (Multipart) GeometryEngine.Instance.Intersection(pRouteHorizontal, pPolyProject,
                                GeometryDimensionType.EsriGeometry1Dimension);
                            // The slope and equation routes are clipped the same way so their
                            // parts can be matched to the horizontal parts by index.
                            var pPI2 = (Multipart) GeometryEngine.Instance.Intersection(pRouteSlope, pPolyProject,
                                GeometryDimensionType.EsriGeometry1Dimension);
                            var pPI3 = (Multipart) GeometryEngine.Instance.Intersection(pRouteEquation, pPolyProject,
                                GeometryDimensionType.EsriGeometry1Dimension);
                            // Each part of the clipped horizontal route gives one location row,
                            // all under the same location ID; e.g. a route passing through the
                            // polygon twice gives two parts and two rows. Slope and equation parts
                            // are read at the same index, so if those clips have fewer parts the
                            // index throws and the remaining parts are skipped through the catch
                            // below.
                            for (int i = 0, loopTo = pPI1.PartCount - 1; i <= loopTo; i++)
                            {
                                //get the routed intersections for each part
                                var part = pPI1.Parts[i];
                                var part2 = pPI2.Parts[i];
                                var part3 = pPI3.Parts[i];
                                var seg = (IEnumerable<Segment>) part;
                                var seg2 = (IEnumerable<Segment>) part2;
                                var pPolyline = PolylineBuilder.CreatePolyline(seg, pRouteHorizontal.SpatialReference);
                                var pPolyline2 = PolylineBuilder.CreatePolyline(seg2, pRouteSlope.SpatialReference);

                                //match the points in order of part
                                var pMultipoint = MultipointBuilder.CreateMultipoint(pPolyline, pRouteHorizontal.SpatialReference);
                                var pMultipoint2 = MultipointBuilder.CreateMultipoint(pPolyline2, pRouteHorizontal.SpatialReference);
                                // The first and last vertices of this clipped horizontal part are
                                // the ends of the stretch inside the polygon.
                                var pMapPoint = pMultipoint.Points[0];
                                var pMapPoint2 = pMultipoint.Points[pMultipoint.PointCount - 1];
                                var pMapPoint3 = pMultipoint2.Points[0];
                                var pMapPoint4 = pMultipoint2.Points[pMultipoint2.PointCount - 1];

                                //now that we have distance, we'll need to use the distance and render along the original route 
                                double dValueM = 0;
                                double dValueM2 = 0;
                                double dValueM3 = 0;
                                double dValueM7 = 0;
                                double dValueM4 = 0;
                                double dValueM5 = 0;
                                double dValueM6 = 0;
                                double dValueM8 = 0;
                                double activeAngle = 0;
                                double inactiveAngle = 0;
                                LeftOrRightSide side;
                                // Each end's position is measured as a distance along the
                                // horizontal route, as a length because of AsLength, without
                                // extending the route.
                                GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal,
                                    SegmentExtensionType.NoExtension, pMapPoint, AsRatioOrLength.AsLength,
                                    out dValueM, out activeAngle, out side);
                                GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal,
                                    SegmentExtensionType.NoExtension, pMapPoint2, AsRatioOrLength.AsLength,
                                    out dValueM4, out inactiveAngle, out side);
                                double dTemp = 0d;
                                // GetMeasureAtDistance fills three values through ref from the
                                // distance, the three routes and AID: the start's go into
                                // dValueM2, dValueM3 and dValueM7 and the end's into dValueM5,
                                // dValueM6 and dValueM8.
                                GlobalFunctions.GetMeasureAtDistance(dValueM, pRouteHorizontal, pRouteSlope,
                                    pRouteEquation, ref dValueM2, ref dValueM3, ref dValueM7, ref dTemp, AID,
                                    Globals.AlignmentType.Horizontal, false);
                                double dTemp2 = 0d;
                                GlobalFunctions.GetMeasureAtDistance(dValueM4, pRouteHorizontal, pRouteSlope,
                                    pRouteEquation, ref dValueM5, ref dValueM6, ref dValueM8, ref dTemp2, AID,
                                    Globals.AlignmentType.Horizontal, false);
                                double len1 = pPolyline.Length;
                                double len2 = pPolyline2.Length;
                                // Arguments go as start and end pairs: first ref output of each
                                // call, then the second, then the third, matching the min/max
                                // pairs of the contained case.
                                InsertWetLocation(recWetlocation, nWetLocation_ID_New, dValueM2, dValueM5, dValueM3,
                                    dValueM6, dValueM7, dValueM8);
                            }

                            // Counted once per polygon whatever its number of parts, and only when
                            // the geometry step finished without error.
                            iCount += 1;
                        }

                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);
                        }

                        // Checked after each feature's rows are written; breaking out still
                        // disposes the cursor and shows the total so far.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            Globals.ProgressBox.WriteLine($"Cancelled Writing \"{cl.LayerName}\" to Project Database.", false);
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An error in one feature is logged and the scan moves on to the next.
                        Globals.ProgressBox.WriteLine("There was an error scanning polygon data:  " + e.Message, false);
                    }

                    cps.Progressor.Value += 1;
                }

                // Reached when the loop ends or is cancelled; an exception caught by the outer
                // handler skips the disposal and the message box.
                pcsrCrossings.Dispose();
                MessageBox.Show(
                    $"{iCount} Total Polygons Scanned for Crossing Layer \"{cl.LayerName}\"", "Lightning NexGen",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Globals.ProgressBox.WriteLine($"{iCount} Total Polygons Scanned for Crossing Layer \"{cl.LayerName}\".", false);
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("There was an error writing polygons to the project database:  " + e.Message +
                                              ".", false);
            }
        }

        /// <summary>
        /// Returns the number of point features that had all three station values. If an exception
        /// escapes the per-row handlers, the scan stops and the number of successful inserts so far
        /// is returned instead.
        /// </summary>
        public int DoWorkPointEvents(object sender, object[] parameters, CancelableProgressorSource cps)
        {
            int iCount2 = 0;
            try
            {
                // Positions: 0 bool, 1 the layer, 2 Point recordset, 3 query filter, 4 crossing
                // type, 5 CrossingLayer settings, 6 bool; these casts are inside the try, so a bad
                // array is logged and 0 is returned.
                bool bCreateDB = (bool) parameters[0];
                FeatureLayer pFLyr = (FeatureLayer) parameters[1];
                Recordset recPoint = (Recordset) parameters[2];
                QueryFilter pQF = (QueryFilter) parameters[3];
                string sCrossingType = parameters[4].ToString();
                var cl = (CrossingLayer) parameters[5];
                bool bIsLine = (bool) parameters[6];
                Connection cnDB = new ConnectionClass();
                if (cnDB.State == (int) ObjectStateEnum.adStateClosed)
                    cnDB.Open(Properties.Settings.Default.ProjectConnectionString);
                // The Point recordset covers the whole table, keyset and optimistic so rows can be
                // added.
                if (recPoint.State == (int) ObjectStateEnum.adStateClosed)
                    recPoint.Open("SELECT * FROM [Point]", cnDB, CursorTypeEnum.adOpenKeyset,
                        LockTypeEnum.adLockOptimistic);
                var iCount = 0;

                var recPointForSchemaUse = GlobalFunctions.QueryDataTable("SELECT top 1 * FROM [Point]", "");

                var pRenderer = pFLyr.GetRenderer();
                var pcsrCrossings = ((BasicFeatureLayer) pFLyr).GetTable().Search(pQF, false);
                while (pcsrCrossings.MoveNext())
                {
                    Row crRow = pcsrCrossings.Current;
                    var sDescription = string.Empty;
                    var sFieldValue = string.Empty;
                    var sPrefix = string.Empty;
                    var sSuffix = string.Empty;
                    var sAttributeValue = string.Empty;
                    var sPointText = string.Empty;
                    var sAttributeValue2 = "";
                    sAttributeValue = "";

                    //get category field
                    try
                    {
                        // Same category rule as for polygons: a one-field unique value renderer,
                        // value taken from this row, empty when null.
                        if (pRenderer is CIMUniqueValueRenderer renderer && renderer.Fields.Count() == 1 &&
                            renderer.Groups[0].Classes.Count() > 0)
                        {
                            sAttributeValue2 = renderer.Groups[0].Classes[0].Values[0].FieldValues[0];
                            var strField = renderer.Fields[0];
                             sAttributeValue2 = crRow[crRow.FindField(strField)] is not DBNull
                                ? crRow[crRow.FindField(strField)].ToString()
                                : string.Empty;
                        }
                    }
                    catch (Exception )
                    {
                        sAttributeValue2 = string.Empty;
                        Globals.ProgressBox.WriteLine("Could not get category field for layer.  Value is null.", false);
                    }

                    for (int i = 0; i <= (cl.lstDescriptionFields.Count - 1); i++)
                    {
                        sPrefix = cl.lstPrefixes[i];
                        sSuffix = cl.lstSuffixes[i];
                        try
                        {
                            crRow.FindField(cl.lstDescriptionFields[i]);

                                var pField = crRow.FindField(cl.lstDescriptionFields[i]);
                                var strField = cl.lstDescriptionFields[i];
                                // Unlike the polygon labels, a null field still adds its suffix:
                                // prefix "W-" and suffix " ac" on a null field give "W- ac".
                                if (crRow[pField] is not DBNull)
                                {
                                    sAttributeValue = crRow[pField].ToString();

                                    try
                                    {
                                        var strCodedVal = "";
                                        var pDomain = crRow.GetFields()[crRow.FindField(cl.lstDescriptionFields[i])].GetDomain();
                                        if (pDomain != null && pDomain is CodedValueDomain domain)
                                        {
                                            var pCodedValueDomain = domain;
                                            var valueList = pCodedValueDomain.GetCodedValuePairs();
                                            pCodedValueDomain.GetCount();
                                            // Integer codes found in a coded value domain are
                                            // replaced by their descriptions; other values stay as
                                            // read.
                                            if (int.TryParse(sAttributeValue, out var nCodedVal))
                                                if (valueList.TryGetValue(nCodedVal, out strCodedVal))
                                                    sAttributeValue = strCodedVal;
                                    }
                                }
                                catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message,false);
                                        sAttributeValue = string.Empty;
                                    }

                                    if (!string.IsNullOrEmpty(cl.lstSuffixes[i]))
                                        sDescription = sAttributeValue + sSuffix;
                                    else
                                        sDescription = sAttributeValue;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(cl.lstSuffixes[i]))
                                        sDescription = sSuffix;
                                    else
                                        sDescription = string.Empty;
                                }

                                if (!string.IsNullOrEmpty(cl.lstPrefixes[i]))
                                    sDescription = sPrefix + sDescription;

                            // Pieces without the new-line flag are joined with no separator: "A"
                            // then "B" gives "AB", while the flag on "A" gives "A|B".
                            if (cl.lstNewLines[i])
                                sPointText = sPointText + sDescription + "|";
                            else
                                sPointText += sDescription;
                        }
                        catch (Exception e)
                        {
                            Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + e.Message, false);
                            break;
                        }
                    }

                    // Only space characters are trimmed from both ends; "|" separators and other
                    // whitespace stay.
                    var vals = " ".ToCharArray();
                    sPointText = sPointText.TrimStart(vals);
                    sPointText = sPointText.TrimEnd(vals);
                    var pCr = (Feature) crRow;

                    // A non-point shape or failed projection throws outside the row handlers,
                    // which ends the whole scan in the outer catch.
                    var pPt = (MapPoint) pCr.GetShape();

                    var pPtProject =
                        (MapPoint) GeometryEngine.Instance.Project(pPt, pRouteHorizontal.SpatialReference);
                    // NaN marks a station not yet found; side of road and offset keep these
                    // initial values for every inserted point.
                    var dMeasure = double.NaN;
                    var dMeasure2 = double.NaN;
                    var dMeasure3 = double.NaN;
                    var nSideOfRoad = int.MinValue;
                    var dOffset = double.NaN;
                    var sStationField = cl.BeginMeasure;
                    var sStationField2 = cl.SlopeStation1;
                    var sStationField3 = cl.EQStation1;

                    // Stations come from the attribute fields named by BeginMeasure, SlopeStation1
                    // and EQStation1, not from the geometry. A missing field or null value leaves
                    // NaN, and a value not stored as double fails the unboxing cast and ends the
                    // scan.
                    if (crRow.FindField(sStationField) > -1 && crRow[crRow.FindField(sStationField)] is not DBNull)
                        dMeasure = (double) crRow[crRow.FindField(sStationField)];
                    if (crRow.FindField(sStationField2) > -1 && crRow[crRow.FindField(sStationField2)] is not DBNull)
                        dMeasure2 = (double) crRow[crRow.FindField(sStationField2)];
                    if (crRow.FindField(sStationField3) > -1 && crRow[crRow.FindField(sStationField3)] is not DBNull)
                        dMeasure3 = (double) crRow[crRow.FindField(sStationField3)];
                    // The non-short-circuit | runs all three tests; any NaN skips the point
                    // without counting it or advancing progress.
                    if (double.IsNaN(dMeasure) | double.IsNaN(dMeasure2) | double.IsNaN(dMeasure3))
                    {
                        Globals.ProgressBox.WriteLine(
                            $"There is a null station / slope station / equation station for OID {pCr.GetObjectID()}.  Skipping...", false);
                    }
                    else
                    {
                        try
                        {
                            // An empty label is stored as a single space.
                            if (string.IsNullOrEmpty(sPointText))
                                sPointText = " ";
                            // pPtProject is the point in the horizontal route's spatial reference,
                            // and the category value is passed last.
                            InsertPointEvent(recPoint, pPtProject, 11, sPointText,
                                pFLyr.Name, dMeasure, dMeasure2, dMeasure3, nSideOfRoad, dOffset, sAttributeValue2);
                            // Counts only inserts that succeeded; this is the value returned if
                            // the scan stops early.
                            iCount2 += 1;
                        }
                        catch (Exception )
                        {
                            Globals.ProgressBox.WriteLine("Could not insert values for Event Layer \"" + cl.LayerName + "\".", false);
                        }

                        // Counts every point with all three stations, even when its insert failed,
                        // so it can exceed iCount2.
                        iCount += 1;
                        cps.Value += 1;
                    }
                }

                pcsrCrossings.Dispose();
                MessageBox.Show(
                    $"{iCount} Total Point Events Scanned for Crossing Layer \"{cl.LayerName}\"", "Lightning NexGen",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Globals.ProgressBox.WriteLine($"{iCount} Total Point Events Scanned for Crossing Layer \"{cl.LayerName}\".", false);
                // A normal exit returns the count of points with all three stations, not the
                // number of inserted rows.
                return iCount;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("An error occured while attempting to scan a point event layer: " + ex.Message,
                    true);
            }

            // Reached only through the catch, after an error ended the scan.
            return iCount2;
        }
    }
}
