/*
 * Builds the per-tile content of a generated sheet: readable elapsed-time text, label and band
 * data for crossing layers, and an ownership table clipped to the tile's station range.
 * PrepareCrossingLayers sends each visible crossing layer to a database query by its type, and its
 * results go into three caller-owned lists that it only appends to or replaces entries in.
 * Point-like layers become label tables keyed by band name, and polygon and linear-event layers
 * become band generator objects. DrawLayoutOwnershipTable reads parcel locations, cuts the rows
 * that overlap the tile ends to the tile's equation stations, and renames and formats the columns
 * through "source;target" pairs before placing the table on the layout. Both methods read the
 * shared sUnits field and write failures to Globals.ProgressBox instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using Microsoft.VisualBasic;
using DataTable = System.Data.DataTable;

namespace LightningNexGen
    {
    public partial class SheetGeneration
        {



        /// <summary>
        /// Joins the non-zero hour, minute and second parts with ", " and adds a plural "s" when a
        /// count is above one. For example, 1 h 0 min 5 s gives "1 hour, 5 seconds", and 0 h 2 min
        /// 1 s gives "2 minutes, 1 second". Only the Hours, Minutes and Seconds components are
        /// read, so a 26-hour span gives "2 hours" and milliseconds are dropped.
        /// </summary>
        private string FormatTimeSpent(TimeSpan timeSpent)
            {
            string formattedString = "";
            if (timeSpent.Hours > 0)
                {
                formattedString += $"{timeSpent.Hours} hour{((timeSpent.Hours > 1) ? "s" : "")}";
                }
            if (timeSpent.Minutes > 0)
                {
                // The separator is written only after an earlier part, so the text never starts
                // with a comma.
                if (formattedString != "")
                    {
                    formattedString += ", ";
                    }
                formattedString += $"{timeSpent.Minutes} minute{((timeSpent.Minutes > 1) ? "s" : "")}";
                }
            if (timeSpent.Seconds > 0)
                {
                if (formattedString != "")
                    {
                    formattedString += ", ";
                    }
                formattedString += $"{timeSpent.Seconds} second{((timeSpent.Seconds > 1) ? "s" : "")}";
                }
            // A zero span, or one under a second, leaves every part empty and gets this fixed
            // text.
            if (formattedString == "")
                {
                formattedString = "less than a second";
                }
            return formattedString;

            }

        /// <summary>
        /// Processes the crossing layers in collection order and appends to the ref lists.
        /// Polyline, Point and PointEvent layers add or replace a label table in lstLabelTables.
        /// Polygon layers add a PolygonBandGeneration and LineEvent layers add a
        /// LinearEventBandGeneration. Hidden layers, and layer types with no case here, add
        /// nothing. The lists must already exist, because entries are added without a null check.
        /// </summary>
        private void PrepareCrossingLayers(ObservableCollection<CrossingLayer> lstCrossingLayers,
            int ProjID, int AID, Layout newlyt, ObservableCollection<TextStyle> lstTextStyles, TextStyle tsStationsTextStyle, Tile tile,
            ref List<PolygonBandGeneration> lstgenPolygonCrossingBand, ref List<LinearEventBandGeneration> lstgenLineEventCrossingBand, ref List<DataTable> lstLabelTables,
            bool bUpperCase, Map map, string sFormatStation, double filterPIs,bool rightToLeft)
            {

            try
                {
                #region Crossing Bands

                // With no layer collection the ref lists are left unchanged.
                if (lstCrossingLayers == null)
                    {
                    return;
                    }
                foreach (CrossingLayer aCrossingLayer in lstCrossingLayers)
                    {
                    // Each layer has its own try, so one layer that fails is logged and the rest
                    // are still processed.
                    try
                        {
                        switch (aCrossingLayer.thisLayerType)
                            {
                            case CrossingLayerType.Polyline:

                                if (aCrossingLayer.Visible)
                                    {
                                    try
                                        {


                                        // Polyline layers take POINT rows of Type 2 whose CODE
                                        // equals the layer name and whose StaDisplay is non-zero,
                                        // sorted by station. Single quotes are doubled, so a name
                                        // that holds an apostrophe stays inside the SQL string
                                        // literal.
                                        DataTable LabelData = GlobalFunctions.QueryDataTable($"SELECT * FROM [POINT] WHERE [AID] = {AID} AND [Type]=2 AND [CODE]='{aCrossingLayer.LayerName?.Replace("'", "''")}' AND [StaDisplay] <> 0 ORDER BY [Station] ASC", "");

                                        // Several layers can name the same band, and their points
                                        // then collect in the single table already stored for that
                                        // band name.
                                        DataTable aLabelTabel = GetTableInTableListByName(lstLabelTables, aCrossingLayer.BandName);

                                        // The band element is found on the layout by band name and
                                        // given to AppendPointsToLabelTable together with the
                                        // layer's label settings.
                                        Element enBand = newlyt.FindElement(aCrossingLayer.BandName);

                                        if (aLabelTabel == null)
                                            {
                                            // The first layer seen for a band starts a new label
                                            // table that is named after the band.
                                            aLabelTabel = GlobalFunctions.CreatePointEventLabelTable(aCrossingLayer.BandName);
                                            // dLinesData goes in by ref as null and is not read
                                            // afterwards in this method.
                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref aLabelTabel, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                                sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(aLabelTabel);
                                            }
                                        else
                                            {
                                            // The stored table is copied and renamed, the old
                                            // entry is removed, and the copy is filled and added
                                            // again. The list therefore holds one table for the
                                            // band name, and the updated table moves to the end of
                                            // the list.
                                            DataTable tempLabelTable = aLabelTabel.Copy();
                                            tempLabelTable.TableName = aCrossingLayer.BandName;
                                            lstLabelTables.Remove(aLabelTabel);
                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref tempLabelTable, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                                sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(tempLabelTable);
                                            }
                                        }
                                    catch (System.Exception ex)
                                        {
                                        // A failed query or append skips only this layer, and the
                                        // message names the layer.
                                        Globals.ProgressBox.WriteLine("Could not get data for crossing layer " + aCrossingLayer.LayerName + ":  " + ex.Message);
                                        }
                                    }
                                break;

                            case CrossingLayerType.Point:

                                if (aCrossingLayer.Visible)
                                    {
                                    try
                                        {
                                        // Point layers use the same flow with POINT rows of Type
                                        // 1.
                                        DataTable LabelData = GlobalFunctions.QueryDataTable($"SELECT * FROM [POINT] WHERE [AID] = {AID} AND [Type]=1 AND [CODE]='{aCrossingLayer.LayerName?.Replace("'", "''")}' AND [StaDisplay] <> 0 ORDER BY [Station] ASC", "");

                                        DataTable aLabelTabel = GetTableInTableListByName(lstLabelTables, aCrossingLayer.BandName);

                                        Element enBand = newlyt.FindElement(aCrossingLayer.BandName);
                                        if (aLabelTabel == null)
                                            {
                                            aLabelTabel = GlobalFunctions.CreatePointEventLabelTable(aCrossingLayer.BandName);

                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref aLabelTabel, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                                sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(aLabelTabel);
                                            }
                                        else
                                            {
                                            DataTable tempLabelTable = aLabelTabel.Copy();
                                            tempLabelTable.TableName = aCrossingLayer.BandName;
                                            lstLabelTables.Remove(aLabelTabel);

                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref tempLabelTable, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                              sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(tempLabelTable);
                                            }
                                        }
                                    catch (System.Exception ex)
                                        {
                                        Globals.ProgressBox.WriteLine("Could not get data for crossing layer " + aCrossingLayer.LayerName + ":  " + ex.Message);
                                        }
                                    }

                                break;
                            case CrossingLayerType.PointEvent:

                                if (aCrossingLayer.Visible)
                                    {
                                    try
                                        {


                                        // PointEvent layers read rows of Type 11 and need
                                        // StaDisplay equal to exactly 1, while the Point and
                                        // Polyline cases accept any non-zero value.
                                        DataTable LabelData = GlobalFunctions.QueryDataTable($"SELECT * FROM [POINT] WHERE [AID] = {AID} AND [Type]=11 AND [CODE]='{aCrossingLayer.LayerName?.Replace("'", "''")}' AND [StaDisplay] = 1 ORDER BY [Station] ASC", "");

                                        DataTable aLabelTabel = GetTableInTableListByName(lstLabelTables, aCrossingLayer.BandName);

                                        Element enBand = newlyt.FindElement(aCrossingLayer.BandName);

                                        if (aLabelTabel == null)
                                            {
                                            aLabelTabel = GlobalFunctions.CreatePointEventLabelTable(aCrossingLayer.BandName);
                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref aLabelTabel, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                                sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(aLabelTabel);
                                            }
                                        else
                                            {
                                            DataTable tempLabelTable = aLabelTabel.Copy();
                                            tempLabelTable.TableName = aCrossingLayer.BandName;
                                            lstLabelTables.Remove(aLabelTabel);
                                            DataTable dLinesData = null;
                                            AppendPointsToLabelTable(ref tempLabelTable, LabelData, tile, aCrossingLayer.TextStyle, enBand,
                                                sUnits, aCrossingLayer.WordWrap, bUpperCase, AID, ref dLinesData, sFormatStation, filterPIs, aCrossingLayer.StationLabels, aCrossingLayer.LeaderLines, aCrossingLayer.thisSymbolType, aCrossingLayer.SymbolKey, rightToLeft, aCrossingLayer.SymbolLineLocation);
                                            lstLabelTables.Add(tempLabelTable);
                                            }
                                        }
                                    catch (System.Exception ex)
                                        {
                                        // The error text names this kind of layer so that it can
                                        // be told apart from the other cases in the log.
                                        Globals.ProgressBox.WriteLine("Could not get data for point event layer " + aCrossingLayer.LayerName + ":  " + ex.Message);
                                        }
                                    }
                               
                                break;
                            case CrossingLayerType.Polygon:

                                if (aCrossingLayer.Visible)
                                    {
                                    try
                                        {
                                        // Polygon layers are not turned into label tables. Each
                                        // one becomes its own band generator for the band element
                                        // with this name.
                                        Element enTB = newlyt.FindElement(aCrossingLayer.BandName);
                                        TextStyle aTS = aCrossingLayer.TextStyle;
                                        // The generator is created with no route line and takes
                                        // the layer object and the shared units.
                                        PolygonBandGeneration genPolygonCrossingsBand = new PolygonBandGeneration
                                            {
                                            Units = sUnits, pRouteLine = null, BandRectangle = enTB, aCrossingLayer = aCrossingLayer
                                            };

                                        genPolygonCrossingsBand.aCrossingLayer.BreakLines = aCrossingLayer.BreakLines;
                                        genPolygonCrossingsBand.aCrossingLayer.StationLabels = aCrossingLayer.StationLabels;
                                        genPolygonCrossingsBand.aCrossingLayer.UseStationTextStyle = aCrossingLayer.UseStationTextStyle;

                                        // Finds the Wet_Type row whose Description matches the
                                        // layer name within the project. If there is no match,
                                        // Rows[0] throws, and the catch below logs the layer.
                                        DataRow dRow = GlobalFunctions.QueryDataTable($"SELECT * FROM [Wet_Type] WHERE [Description] = '{aCrossingLayer.LayerName?.Replace("'", "''")}' AND [ProjID] = {ProjID}", "")
                                            .Rows[0];
                                        // Joins Wet_Type, Wetlands and WetLocation to get every
                                        // location of that type on this alignment, ordered by
                                        // starting station.
                                        DataTable PolyDatatable = GlobalFunctions.QueryDataTable(
                                            $"SELECT * FROM (Wet_Type INNER JOIN Wetlands ON Wet_Type.Wet_TypeID = Wetlands.Wet_TypeID) INNER JOIN WetLocation ON Wetlands.WETLANDID = WetLocation.WETLANDID WHERE (((Wet_Type.Wet_TypeID)={dRow["Wet_TypeID"]})) AND [WetLocation].[AID] = {AID} ORDER BY [WetLocation].[Station1] ASC", "");

                                        // GetPolygonCrossings turns the joined rows into the table
                                        // the band generator uses, with the tile and the station
                                        // format passed in.
                                        DataTable PolydataTable = GetPolygonCrossings(AID, tile, PolyDatatable, sFormatStation);

                                        genPolygonCrossingsBand.PolygonsTable = PolydataTable;
                                        genPolygonCrossingsBand.tsStationsTextStyle = tsStationsTextStyle;

                                        // The generator is only collected here, and drawing
                                        // happens later from the caller's list.
                                        lstgenPolygonCrossingBand.Add(genPolygonCrossingsBand);
                                        }
                                    catch (System.Exception ex)
                                        {
                                        Globals.ProgressBox.WriteLine("Could not get data for polygon crossing layer " + aCrossingLayer.LayerName + ":  " + ex.Message);
                                        }
                                    }

                                break;

                            case CrossingLayerType.LineEvent:

                                if (aCrossingLayer.Visible)
                                    {
                                    try
                                        {
                                        // LineEvent layers follow the polygon flow, but each
                                        // builds a LinearEventBandGeneration that also holds the
                                        // map and the layer's label rotation setting.
                                        Element enTB = newlyt.FindElement(aCrossingLayer.BandName);
                                        TextStyle aTS = aCrossingLayer.TextStyle;
                                        LinearEventBandGeneration genLineCrossingBand = new LinearEventBandGeneration
                                            {
                                            Units = sUnits,
                                            BandRectangle = enTB,
                                            aCrossingLayer = aCrossingLayer,
                                            bRotateVertically = aCrossingLayer.RotateLabelsHorizontally,
                                            map = map
                                            };
                                        genLineCrossingBand.aCrossingLayer.BreakLines = aCrossingLayer.BreakLines;
                                        genLineCrossingBand.aCrossingLayer.StationLabels = aCrossingLayer.StationLabels;
                                        genLineCrossingBand.aCrossingLayer.DrawNoText = aCrossingLayer.DrawNoText;

                                        // Same Wet_Type lookup by description and project as the
                                        // polygon case, and it fails in the same way when no row
                                        // matches.
                                        DataRow dRow = GlobalFunctions.QueryDataTable($"SELECT * FROM [Wet_Type] WHERE [Description] = '{aCrossingLayer.LayerName?.Replace("'", "''")}' AND [ProjID] = {ProjID}", "")
                                            .Rows[0];
                                        DataTable PolyDatatable = GlobalFunctions.QueryDataTable(
                                            $"SELECT * FROM (Wet_Type INNER JOIN Wetlands ON Wet_Type.Wet_TypeID = Wetlands.Wet_TypeID) INNER JOIN WetLocation ON Wetlands.WETLANDID = WetLocation.WETLANDID WHERE (((Wet_Type.Wet_TypeID)={dRow["Wet_TypeID"]})) and [WetLocation].[AID] = {AID} ORDER BY [WetLocation].[Station1] ASC", "");
                                        // The joined table is named after the layer before
                                        // GetPolygonCrossings converts it.
                                        PolyDatatable.TableName = aCrossingLayer.LayerName;
                                        DataTable PolydataTable = GetPolygonCrossings(AID, tile, PolyDatatable,sFormatStation);

                                        genLineCrossingBand.PolygonsTable = PolydataTable;
                                        genLineCrossingBand.tsStationsTextStyle = tsStationsTextStyle;
                                        // One generator is added for each visible LineEvent layer
                                        // that succeeds.
                                        lstgenLineEventCrossingBand.Add(genLineCrossingBand);
                                        }
                                    catch (Exception ex)
                                        {
                                        Globals.ProgressBox.WriteLine("Could not get data for linear events layer " + aCrossingLayer.LayerName + ":  " + ex.Message);
                                        }
                                    }
                                break;

                            }
                        }
                    catch (System.Exception ex)
                        {
                        // Catches failures outside the per-case handlers, such as reading the
                        // layer type, and moves on to the next layer.
                        Globals.ProgressBox.WriteLine("Error getting crossing layer:  " + ex.Message);
                        }
                    }
            #endregion
                }
            catch (System.Exception)
                {

                }
            }

        /// <summary>
        /// Queries the parcel locations for the alignment and keeps the ones that touch the tile.
        /// It then copies the mapped columns into a new table and sends it to PopulateTableOnLayout
        /// under a key taken from the layout table name. Each lstSourceTarget entry must be
        /// "source;target". The target names become the output columns and the source names choose
        /// the input columns, matched by position. Any exception stops the whole table and is only
        /// logged.
        /// </summary>
        private void DrawLayoutOwnershipTable(Tile tile, Layout newlyt, string sLayoutOwnershipTableName, int decplaces, int AID,List<string> lstSourceTarget,string sFormatStation)
            {
            try
                {
                #region Ownerships

                // Property is joined to PropLocation on PARCEL_ID for this alignment, and the rows
                // are ordered by Station1 so that later selections keep station order.
                DataTable oData = GlobalFunctions.QueryDataTable($"SELECT *  FROM Property as pr inner JOIN PropLocation as pl on pr.PARCEL_ID = pl.PARCEL_ID WHERE AID = {AID} ORDER BY Station1 ASC", "");


                // DestData gets one column per target name, and its rows are the output.
                DataTable DestData = new DataTable();

                // SourceData never gets rows and only holds the source column names, in the same
                // order as the DestData columns.
                DataTable SourceData = new DataTable();
                foreach (string s in lstSourceTarget)
                    {
                    // An entry without ';' makes arr[1] throw, so nothing is drawn and the message
                    // is logged.
                    string[] arr = s.Split(';');

                    string ss = arr[0]; string dd = arr[1];

                    DestData.Columns.Add(new DataColumn {ColumnName = dd });
                    }






                //get any ownerships that overlap the view
                DataRow[] beginowners = oData.Select (FormattableString.Invariant($"Station1 < {tile.dBeginStation} AND Station2 > {tile.dBeginStation}"));
                // Selects the parcels that lie wholly between the tile's begin and end stations.
                // FormattableString.Invariant keeps the decimal point as '.' in the filter text
                // under any culture.
                DataRow[] truebegineowners = oData.Select(FormattableString.Invariant($"Station1 >= {tile.dBeginStation} AND Station2 <= {tile.dEndStation}"));
                ////get any ownerships that overlap the view
                DataRow[] endowners = oData.Select(FormattableString.Invariant($"Station1 < {tile.dEndStation} AND Station2 > {tile.dEndStation}"));

                // Clone copies the schema and not the rows, so the clipped rows take the same
                // columns as the query result.
                DataTable dtOwnershipsInRange = oData.Clone();
                dtOwnershipsInRange.Clear();
                // Takes the first column of the first parcel that crosses the tile start. If there
                // is none, the index throws, the exception is swallowed and -1 remains.
                int beginowner = -1;
                try
                    {
                    beginowner = (int)beginowners[0][0];

                    }
                catch (System.Exception)
                    {


                    }

                // The sentinel differs from the begin sentinel, so when neither end is crossed the
                // two values are not equal and the single-parcel branch is not taken.
                int endowner = -20;
                try
                    {
                    endowner = (int)endowners[0][0];

                    }
                catch (System.Exception)
                    {


                    }

                //if there are no ownerships in range, there is one ownerservice.
                if (beginowner == endowner && truebegineowners.Length == 0)
                    {
                    // One parcel that crosses both tile ends, with nothing wholly inside, gives
                    // one row. For example, on a tile from 100 to 200, a parcel from 50 to 300 is
                    // written with its start and end set to the tile's begin and end equation
                    // stations.
                    DataRow r;
                    if (beginowners.Length != 0)
                        {

                        r = dtOwnershipsInRange.NewRow();
                        for (int c = 0, loopTo = oData.Columns.Count - 1; c <= loopTo; c++)
                            {
                            // Column names are compared without case. Every start-station column
                            // gets the tile's begin equation station, every end-station column
                            // gets its end equation station, and all other values come from the
                            // crossing parcel.
                            if (oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation1")
                                {
                                r[c] = tile.dBeginEquationStation;
                                }
                            else if (oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation2")
                                {
                                r[c] = tile.dEndEquationStation;
                                }
                            else
                                {
                                r[c] = beginowners[0][c];
                                }
                            }
                        dtOwnershipsInRange.Rows.Add(r);
                        }
                    }

                else
                    {

                    // When several parcels share the tile, the parcel that crosses the start is
                    // cut only at its start and keeps its own end.
                    DataRow rr;
                    if (beginowners.Length != 0)
                        {

                        rr = dtOwnershipsInRange.NewRow();
                        for (int c = 0, loopTo1 = oData.Columns.Count - 1; c <= loopTo1; c++)
                            {
                            if (oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation1")
                                {
                                rr[c] = tile.dBeginEquationStation;
                                }
                            else
                                {
                                rr[c] = beginowners[0][c];
                                }
                            }
                        dtOwnershipsInRange.Rows.Add(rr);
                        }

                    //handle if we have one inside
                    if (truebegineowners.Length != 0)
                        {
                        DataRow r;
                        foreach (DataRow row in truebegineowners)
                            {

                            r = dtOwnershipsInRange.NewRow();
                            for (int c = 0, loopTo2 = oData.Columns.Count - 1; c <= loopTo2; c++)
                                {
                                if (oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation1" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation1")
                                    {
                                    r[c] = row[c];
                                    }
                                else
                                    {
                                    r[c] = row[c];
                                    }
                                }
                            dtOwnershipsInRange.Rows.Add(r);
                            }
                        }

                    //last overlapping
                    if (endowners.Length != 0)
                        {

                        rr = dtOwnershipsInRange.NewRow();
                        for (int c = 0, loopTo3 = oData.Columns.Count - 1; c <= loopTo3; c++)
                            {
                            if (oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "station2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "slopestation2" | oData.Columns[c].ColumnName.ToString().ToLower().ToString() == "eqstation2")
                                {
                                rr[c] = tile.dEndEquationStation;
                                }
                            else
                                {
                                rr[c] = endowners[0][c];
                                }
                            }
                        dtOwnershipsInRange.Rows.Add(rr);
                        }
                    }

                // The source names are added in list order, so index c in SourceData pairs with
                // index c in DestData.
                foreach (string s in lstSourceTarget)
                    {
                    string[] arr = s.Split(';');

                    string ss = arr[0]; string dd = arr[1];

                    SourceData.Columns.Add(new DataColumn { ColumnName = ss });
                    }


                // Builds one output row for each clipped parcel, in the order start crosser, inner
                // parcels, end crosser.
                foreach (DataRow row in dtOwnershipsInRange.Rows)
                    {
                    DataRow r;
                    r = DestData.NewRow();
                    for (int c = 0, loopTo4 = DestData.Columns.Count - 1; c <= loopTo4; c++)
                        {
                        // The value is read by source column name, so a name that is not in the
                        // query result throws and no table is drawn.
                        string temp = row[SourceData.Columns[c].ColumnName].ToString();
                        // Information.IsNumeric decides whether a value gets numeric handling, and
                        // the rounded value is used only for station columns. Numeric values in
                        // other columns keep their original text.
                        if (Information.IsNumeric(temp))
                            {
                            double conv = System.Math.Round(double.Parse(temp), decplaces);
                            // Any source column whose name contains "station", in any case, is
                            // formatted with sFormatStation plus a "." and one optional digit for
                            // each decimal place. For example, with "0+00" and two places the
                            // format is "0+00.##", so 1234.567 rounds to 1234.57 and shows as
                            // "12+34.57", and 1234.5 shows as "12+34.5".
                            if (SourceData.Columns[c].ColumnName.ToString().ToLower().Contains("station"))
                                {
                                int tempdec = decplaces;
                                string sStationFormat = sFormatStation;
                                if (tempdec > 0)
                                    {
                                    sStationFormat += ".";
                                    for (int d = 0, loopTo5 = decplaces - 1; d <= loopTo5; d++)
                                        {
                                        sStationFormat += "#";
                                        }
                                    }
                                temp = conv.ToString(sStationFormat);
                                }
                            r[DestData.Columns[c].ColumnName] = temp;
                            }
                        else
                            {
                            r[DestData.Columns[c].ColumnName] = temp;
                            }
                        }
                    DestData.Rows.Add(r);
                    }

                // The table key is the layout table name minus its first six characters. A name
                // shorter than six characters throws, and the exception is logged.
                string keyname = sLayoutOwnershipTableName.Substring(6, sLayoutOwnershipTableName.Length-6);
                // With an empty mapping list nothing is placed on the layout. With mappings but no
                // parcels in range, a table with no rows is still populated.
                if (DestData.Columns.Count > 0 && SourceData.Columns.Count > 0)
                    {
                    PopulateTableOnLayout(DestData, keyname, newlyt, "");
                    }
                #endregion
                }
            catch (System.Exception ex)
                {
                // Only the exception message is logged, and the layout is left without the
                // ownership table.
                Globals.ProgressBox.WriteLine(ex.Message);
                }
            }

        }
    }
