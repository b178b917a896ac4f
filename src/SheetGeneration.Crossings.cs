/*
 * Clips station-ranged event and polygon rows to one tile's station range and rebuilds them as a
 * continuous band for that tile. It also totals a material list into a bill-of-materials table
 * that is drawn on a layout. GetLinearEventCrossings and GetPolygonCrossings share one algorithm.
 * Rows are walked in ascending Station1 order, touching pieces with the same description are
 * merged, and gaps are filled with rows whose description is "--btwn--"; the walk can end early
 * once a row is clipped at the tile end. Both then replace a station placeholder inside
 * descriptions and pad the band out to the tile end. BuildMaterialsLayoutTable sums quantities per
 * material description inside the tile and passes the table to PopulateTableOnLayout, logging
 * through ProgressBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Desktop.Layouts;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        /// <summary>
        /// Returns a new table with dtLinearEvents' schema holding the pieces that fall on the
        /// tile, plus gap rows, in station order. If anything throws, it logs and returns null.
        /// Each overlapping input row is compared with the last row already written to newdt, so
        /// the merge and gap decisions depend on the ascending sort below. bUpperCase affects only
        /// the placeholder substitution after the loop.
        /// </summary>
        private System.Data.DataTable GetLinearEventCrossings(int AID, Tile tile, System.Data.DataTable dtLinearEvents, string sUnits, string sFormatStation, bool bUpperCase = true)
        {
            try
            {
                // Clone copies columns and constraints but no rows. The table starts empty, so the
                // first overlapping row takes the "newdt.Rows.Count == 0" branch below.
                System.Data.DataTable newdt = dtLinearEvents.Clone();                                                      // create a data table with the same structure
                // An empty filter selects every row. The rows returned are the input table's own
                // rows, so the assignments to row["Station1"] and the like below change
                // dtLinearEvents itself; ImportRow then copies the changed values into newdt.
                System.Data.DataRow[] myRows = dtLinearEvents.Select("", "Station1 ASC");

                // The description column is "Wetlands.Description" when present, otherwise
                // "Description1". Every merge test, gap marker and placeholder substitution below
                // uses this column.
                string sEvent = "Wetlands.Description";
                if (newdt.Columns.IndexOf(sEvent) == -1)
                    sEvent = "Description1";

                System.Data.DataRow newRow = null;
                foreach (System.Data.DataRow row in myRows)
                {
                    // Keeps rows that overlap the tile after rounding. Math.Round uses
                    // round-half-to-even here, so 1050.5 becomes 1050 and 1051.5 becomes 1052.
                    // With a tile of 1000 to 1200, a row 900–1000 is skipped because its end is
                    // not past the tile begin, and a row 1200–1300 is skipped because its start is
                    // not before the tile end.
                    if (!(Math.Round(Convert.ToDouble(row["Station2"])) <= Math.Round(tile.dBeginStation)) && (!(Math.Round(Convert.ToDouble(row["Station1"])) >= Math.Round(tile.dEndStation))))
                    {
                        //create a row indicating material in between polys
                        System.Data.DataRow inbetweenRow = newdt.NewRow();
                        // A fresh marker row is prepared for every overlapping row, but it is only
                        // added when a gap is found below.
                        inbetweenRow[sEvent] = "--btwn--";   // This will be updated later
                        if (newdt.Rows.Count > 0)
                        {
                            // newRow is a detached snapshot of the last row written to newdt, with
                            // its station columns rounded. It lets later checks compare against
                            // the previous piece even after that piece is removed by a merge.
                            newRow = newdt.NewRow();
                            foreach (System.Data.DataColumn column in newRow.Table.Columns)
                            {
                                if ((column.ColumnName == "Station1" || column.ColumnName == "Station2" || column.ColumnName == "EQStation1" || column.ColumnName == "EQStation2"))
                                    newRow[column] = Math.Round(Convert.ToDouble(newdt.Rows[newdt.Rows.Count - 1][column.ColumnName]));
                                else
                                    newRow[column] = newdt.Rows[newdt.Rows.Count - 1][column.ColumnName];
                            }

                            // The single & evaluates both tests. When either description is
                            // DBNull, no merge is tried, and the else branch relabels the current
                            // input row as "--btwn--".
                            if (!(row[sEvent] is System.DBNull) & !(newRow[sEvent] is System.DBNull))
                            {
                                // Descriptions are compared as text, exactly and case-sensitively.
                                if (newRow[sEvent].ToString() == row[sEvent].ToString())
                                {
                                    //merge these two rows
                                    if (Math.Round(Convert.ToDouble(newRow["Station2"])) == Math.Round(Convert.ToDouble(row["Station1"])))
                                    {
                                        // Merges touching pieces that share a description. For
                                        // example, previous 1000–1050 and current 1050–1100 become
                                        // one row 1000–1100: the current row takes the previous
                                        // begin values, and the previous output row is removed.
                                        // The widened row is then re-added by the clipping checks
                                        // further down, because its Station1 no longer equals
                                        // newRow's Station2.
                                        row["Station1"] = Math.Round(Convert.ToDouble(newRow["Station1"]));
                                        row["EQStation1"] = Math.Round(Convert.ToDouble(newRow["EQStation1"]));
                                        row["BeginMilepost"] = Math.Round(Convert.ToDouble(newRow["BeginMilepost"]));
                                        row["BeginPlusFootage"] = Math.Round(Convert.ToDouble(newRow["BeginPlusFootage"]));
                                        newdt.Rows.RemoveAt(newdt.Rows.Count - 1);
                                    }
                                    else if (Math.Round(Convert.ToDouble(newRow["Station2"])) > Math.Round(Convert.ToDouble(row["Station1"])))
                                    {
                                        // When the previous same-description piece ends past this
                                        // row's start, a marker row is imported. Its Station1 is
                                        // the previous end and its Station2 is this row's start.
                                        inbetweenRow["Station1"] = Math.Round(Convert.ToDouble(newRow["Station2"]));
                                        inbetweenRow["Station2"] = Math.Round(Convert.ToDouble(row["Station1"]));
                                        inbetweenRow["EQStation1"] = Math.Round(Convert.ToDouble(newRow["EQStation2"]));
                                        inbetweenRow["EQStation2"] = Math.Round(Convert.ToDouble(row["EQStation1"]));
                                        inbetweenRow["EndMilePost"] = row["BeginMilePost"];
                                        inbetweenRow["EndPlusFootage"] = row["BeginPlusFootage"];
                                        inbetweenRow["BeginMilePost"] = newRow["EndMilePost"];
                                        inbetweenRow["BeginPlusFootage"] = newRow["EndPlusFootage"];
                                        newdt.ImportRow(inbetweenRow);
                                    }
                                }
                            }

                            else
                                row[sEvent] = "--btwn--";

                            // When this row starts exactly where the previous output ends, its
                            // begin values are copied from that end so the two share identical
                            // stations and mileposts. The end is clipped to the tile, and the row
                            // is written. The continue skips the clipping checks below.
                            if (Math.Round(Convert.ToDouble(row["Station1"])) == Math.Round(Convert.ToDouble(newRow["Station2"])))  //note that this is bug prone, if there is a crossing ending the page with a poly that doesnt end at teh page end, will never make it into the result btwn == false...
                            {
                                row["Station1"] = Math.Round(Convert.ToDouble(newRow["Station2"]));
                                row["EQStation1"] = Math.Round(Convert.ToDouble(newRow["EQStation2"]));
                                row["BeginMilePost"] = newRow["EndMilePost"];
                                row["BeginPlusFootage"] = newRow["EndPlusFootage"];
                                // The end is clipped only when the row reaches the tile end, and
                                // the loop still continues. Later rows can therefore still be
                                // examined in this branch.
                                if (Math.Round((double)row["Station2"]) >= Math.Round(tile.dEndStation))
                                {
                                    row["Station2"] = Math.Round(tile.dEndStation);
                                    row["EQStation2"] = Math.Round(tile.dEndEquationStation);
                                }

                                // The station and equation values are rounded to whole numbers
                                // before import, so all output stations are integral.
                                row["Station1"] = Math.Round(Convert.ToDouble(row["Station1"]));
                                row["Station2"] = Math.Round(Convert.ToDouble(row["Station2"]));
                                row["EQStation1"] = Math.Round(Convert.ToDouble(row["EQStation1"]));
                                row["EQStation2"] = Math.Round(Convert.ToDouble(row["EQStation2"]));
                                newdt.ImportRow(row);
                                continue;
                            }

                            else if (Math.Round(Convert.ToDouble(row["Station1"])) > Math.Round(Convert.ToDouble(newRow["Station2"])))
                            {
                                // Fills a gap between the previous piece and this one. For
                                // example, if the previous piece ends at 1050 and this row starts
                                // at 1080, a "--btwn--" row 1050–1080 is added, taking its
                                // mileposts and plus footages from the two neighbours.
                                inbetweenRow["Station1"] = Math.Round(Convert.ToDouble(newRow["Station2"]));
                                inbetweenRow["Station2"] = Math.Round(Convert.ToDouble(row["Station1"]));
                                inbetweenRow["EQStation1"] = Math.Round(Convert.ToDouble(newRow["EQStation2"]));
                                inbetweenRow["EQStation2"] = Math.Round(Convert.ToDouble(row["EQStation1"]));
                                inbetweenRow["EndMilePost"] = row["BeginMilePost"];
                                inbetweenRow["BeginMilePost"] = newRow["EndMilePost"];
                                inbetweenRow["EndPlusFootage"] = row["BeginPlusFootage"];
                                inbetweenRow["BeginPlusFootage"] = newRow["EndPlusFootage"];
                                // Rows.Add is used because inbetweenRow was created by
                                // newdt.NewRow and is still detached from newdt.
                                newdt.Rows.Add(inbetweenRow);
                            }
                            //continue nicely into another tile
                        }
                        else if (Math.Round(Convert.ToDouble(row["Station1"])) > Math.Round(tile.dBeginStation))
                        {
                            // When the first piece on the tile starts after the tile begin, a
                            // leading marker covers the gap. With the tile at 1000 and the row at
                            // 1030, the marker runs 1000–1030 and uses the tile's begin milepost
                            // and plus footage.
                            inbetweenRow["Station1"] = Math.Round(tile.dBeginStation);
                            inbetweenRow["Station2"] = Math.Round(Convert.ToDouble(row["Station1"]));
                            inbetweenRow["EQStation1"] = Math.Round(tile.dBeginEquationStation);
                            inbetweenRow["EQStation2"] = Math.Round(Convert.ToDouble(row["EQStation1"]));
                            inbetweenRow["BeginMilePost"] = tile.iBeginMP;
                            inbetweenRow["EndMilePost"] = row["BeginMilePost"];
                            inbetweenRow["BeginPlusFootage"] = tile.dBeginPlusFootage;
                            inbetweenRow["EndPlusFootage"] = row["BeginPlusFootage"];
                            newdt.Rows.Add(inbetweenRow);
                        }

                        // A row that straddles the tile begin is clipped to start exactly there,
                        // taking the tile's begin station, equation station, milepost and plus
                        // footage.
                        if (Math.Round(Convert.ToDouble(row["Station1"])) <= Math.Round(tile.dBeginStation) && Math.Round(Convert.ToDouble(row["Station2"])) >= Math.Round(tile.dBeginStation))
                        {
                            row["Station1"] = Math.Round(tile.dBeginStation);
                            row["EQStation1"] = Math.Round(tile.dBeginEquationStation);
                            row["BeginMilePost"] = tile.iBeginMP;
                            row["BeginPlusFootage"] = tile.dBeginPlusFootage;
                            // When the row also reaches the tile end, it covers the rest of the
                            // tile. It is clipped to the tile's end values and written, and the
                            // break stops the walk because nothing after it can add to this tile.
                            if (Math.Round(Convert.ToDouble(row["Station2"])) >= Math.Round(tile.dEndStation))
                            {
                                row["Station2"] = Math.Round(Convert.ToDouble(tile.dEndStation));
                                row["EQStation2"] = Math.Round(Convert.ToDouble(tile.dEndEquationStation));
                                row["EndMilePost"] = tile.iEndMP;
                                row["EndPlusFootage"] = tile.dEndPlusFootage;
                                newdt.ImportRow(row);   // This requires that a column has not been deleted from original table...
                                break;
                            }

                            else if (Math.Round(Convert.ToDouble(row["Station2"])) <= Math.Round(tile.dEndStation))
                            {
                                // A row that straddles the begin but ends inside the tile is
                                // written with its own end, and the next row is taken.
                                newdt.ImportRow(row);
                                continue;
                            }
                        }

                        // This handles a row that starts inside the tile. The same end test as
                        // above decides whether it closes the tile or is written with its own end.
                        if (Math.Round(Convert.ToDouble(row["Station1"])) >= Math.Round(Convert.ToDouble(tile.dBeginStation)))
                        {
                            if (Math.Round(Convert.ToDouble(row["Station2"])) >= Math.Round(tile.dEndStation))
                            {
                                row["Station2"] = Math.Round(Convert.ToDouble(tile.dEndStation));
                                row["EQStation2"] = Math.Round(Convert.ToDouble(tile.dEndEquationStation));
                                row["EndMilePost"] = tile.iEndMP;
                                row["EndPlusFootage"] = tile.dEndPlusFootage;
                                // Clipped at the tile end; later rows in ascending Station1 order
                                // start at or past this point, so the walk stops.
                                newdt.ImportRow(row);   // This requires that a column has not been deleted from original table...
                                break;
                            }
                            else if (Math.Round(Convert.ToDouble(row["Station2"])) <= Math.Round(tile.dEndStation))
                            {
                                // Only the end values are rounded here; Station1 keeps whatever
                                // value the earlier steps left in it.
                                row["Station2"] = Math.Round(Convert.ToDouble(row["Station2"]));
                                row["EQStation2"] = Math.Round(Convert.ToDouble(row["EQStation2"]));
                                newdt.ImportRow(row);
                            }
                        }
                    }                                                    //next within tile range start and end sta
                }

                // update description, replacing "From Station To Station" with begin and end stations
                foreach (System.Data.DataRow row in newdt.Rows)
                {
                    // Expands the placeholder. A description such as "CASING | -From Station To
                    // Station-" becomes "CASING", a newline, then EQStation1 and EQStation2
                    // formatted with sFormatStation and joined by " To ". A DBNull description
                    // turns into an empty string here and is left unchanged.
                    if (row[sEvent].ToString().Contains("| -From Station To Station-"))
                    {
                        string description = row[sEvent].ToString();
                        string reliefDescription = "\n" + Convert.ToDouble(row["EQStation1"]).ToString(sFormatStation) + " To " + Convert.ToDouble(row["EQStation2"]).ToString(sFormatStation);
                        description = description.Replace("| -From Station To Station-", reliefDescription);
                        // Upper-casing applies only to descriptions that contained the
                        // placeholder; all other descriptions keep their case.
                        if (bUpperCase)
                            description = description.ToUpper();
                        row[sEvent] = description;
                    }
                }

                // add entries for remainder of tile
                if (newdt.Rows.Count > 0 &&
                    Math.Round(Convert.ToDouble(newdt.Rows[newdt.Rows.Count - 1]["Station2"])) < Math.Round(Convert.ToDouble(tile.dEndStation)))
                {
                    // Pads the band to the tile end. If the last piece ends at 1150 and the tile
                    // ends at 1200, a "--btwn--" row 1150–1200 is added. Only its station columns
                    // and description are set. An empty result gets no padding row.
                    System.Data.DataRow newrw = newdt.NewRow();
                    //begin next tile strete row after spillover
                    newrw["Station1"] = Math.Round(Convert.ToDouble(newdt.Rows[newdt.Rows.Count - 1]["Station2"]));
                    newrw["Station2"] = Math.Round(tile.dEndStation);
                    newrw["EQStation1"] = Math.Round(Convert.ToDouble(newdt.Rows[newdt.Rows.Count - 1]["EQStation2"]));
                    newrw["EQStation2"] = Math.Round(tile.dEndEquationStation);
                    newrw[sEvent] = "--btwn--";
                    newdt.Rows.Add(newrw);
                }
                // Rows added by Rows.Add and by ImportRow remain in the added state in the
                // returned table.
                return newdt;
            }
            catch (Exception exc)
            {
                // Handle exceptions here
                ProgressBox.WriteLine("Error 103: Error Populating Material Table for Materials Band: " + exc.Message, false);
            }

            // Reached only after an exception has been logged, so callers must handle a null
            // table.
            return null;
        }

        /// <summary>
        /// Runs the same tile clipping, merging and gap filling as GetLinearEventCrossings on
        /// polygon rows, with these differences. Station values are read with (double) casts, so
        /// the columns must hold boxed doubles or the outer catch logs Error 108 and returns null.
        /// SlopeStation columns are also rounded in the snapshot. Substituted descriptions have no
        /// leading newline and are always upper-cased.
        /// </summary>
        public System.Data.DataTable GetPolygonCrossings(int AID, Tile pTile, System.Data.DataTable dtPolygonCrossings, string sFormatStation)
        {
            try
            {
                System.Data.DataTable newdt = dtPolygonCrossings.Clone();                                      // create a data table with the same structure
                System.Data.DataRow[] myRows = dtPolygonCrossings.Select("", "Station1 ASC");

                // Both fallback paths set "Description1", so any table without
                // "Wetlands.Description" uses that column name.
                string sDescription = "Wetlands.Description";
                if (newdt.Columns.IndexOf(sDescription) == -1)
                {
                    sDescription = "Description1";
                    if (newdt.Columns.IndexOf(sDescription) == -1)
                        sDescription = "Description1";
                }

                System.Data.DataRow newRow = null;
                foreach (System.Data.DataRow row in myRows)
                {
                    // The overlap test matches GetLinearEventCrossings: the row must end after the
                    // tile begin and start before the tile end, both rounded.
                    if (!(Math.Round((double)row["Station2"]) <= Math.Round(pTile.dBeginStation)) && (!(Math.Round((double)row["Station1"]) >= Math.Round(pTile.dEndStation))))
                    {
                        //create a row indicating material in between polys
                        System.Data.DataRow inbetweenRow = newdt.NewRow();
                        inbetweenRow[sDescription] = "--btwn--";   // This will be updated later
                        if (newdt.Rows.Count > 0)
                        {
                            // The per-column try leaves a column unset in the snapshot when
                            // copying or casting fails, for example when a station cell is DBNull.
                            // That column then stays DBNull in newRow and does not stop the walk.
                            newRow = newdt.NewRow();
                            foreach (System.Data.DataColumn column in newRow.Table.Columns)
                            {
                                try
                                {
                                    if (column.ColumnName == "Station1" | column.ColumnName == "Station2" | column.ColumnName == "EQStation1" | column.ColumnName == "EQStation2" | column.ColumnName == "SlopeStation1" | column.ColumnName == "SlopeStation2")
                                        newRow[column] = Math.Round((double)newdt.Rows[newdt.Rows.Count - 1][column.ColumnName]);
                                    else
                                        newRow[column] = newdt.Rows[newdt.Rows.Count - 1][column.ColumnName];
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Merging is only tried when both descriptions are present; otherwise
                            // the else relabels the current row as "--btwn--".
                            if (!(row[sDescription] is System.DBNull) & !(newRow[sDescription] is System.DBNull))
                            {
                                string newRowDesc = newRow[sDescription].ToString();
                                string rowDesc = row[sDescription].ToString();
                                if (newRowDesc == rowDesc)
                                {
                                    //merge these two rows
                                    double prevEndSta = Math.Round((double)newRow["Station2"]);
                                    double startSta = Math.Round((double)row["Station1"]);
                                    // The two pieces touch and share a description, so they are
                                    // merged. The current row takes the previous begin values,
                                    // with mileposts and plus footages copied unrounded, and the
                                    // previous output row is removed. The widened row is then
                                    // re-added by the clipping checks below.
                                    if (prevEndSta == startSta)
                                    {
                                        row["Station1"] = Math.Round((double)newRow["Station1"]);
                                        row["EQStation1"] = Math.Round((double)newRow["EQStation1"]);
                                        row["BeginMilepost"] = newRow["BeginMilepost"];
                                        row["BeginPlusFootage"] = newRow["BeginPlusFootage"];
                                        newdt.Rows.RemoveAt(newdt.Rows.Count - 1);
                                    }
                                    else
                                    {
                                        // The overlap marker casts mileposts to int, so these
                                        // columns must hold boxed Int32 values or the outer catch
                                        // ends the whole method.
                                        if (prevEndSta > startSta)
                                        {
                                            inbetweenRow["Station1"] = Math.Round((double)newRow["Station2"]);
                                            inbetweenRow["Station2"] = Math.Round((double)row["Station1"]);
                                            inbetweenRow["EQStation1"] = Math.Round((double)newRow["EQStation2"]);
                                            inbetweenRow["EQStation2"] = Math.Round((double)row["EQStation1"]);
                                            inbetweenRow["EndMilePost"] = (int)row["BeginMilePost"];
                                            inbetweenRow["EndPlusFootage"] = Math.Round((double)row["BeginPlusFootage"]);
                                            inbetweenRow["BeginMilePost"] = (int)newRow["EndMilePost"];
                                            inbetweenRow["BeginPlusFootage"] = Math.Round((double)newRow["EndPlusFootage"]);
                                            newdt.ImportRow(inbetweenRow);
                                        }
                                    }
                                }
                            }
                            else
                                row[sDescription] = "--btwn--";
                            // This row starts exactly where the previous output ends. Begin values
                            // are copied across so both pieces share identical stations and
                            // mileposts, the end is clipped to the tile, and the row is written.
                            if (Math.Round((double)row["Station1"]) == Math.Round((double)newRow["Station2"]))  //note that this is bug prone, if there is a crossing ending the page with a poly that doesnt end at teh page end, will never make it into the result btwn == false...
                            {
                                row["Station1"] = Math.Round((double)newRow["Station2"]);
                                row["EQStation1"] = Math.Round((double)newRow["EQStation2"]);
                                row["BeginMilePost"] = newRow["EndMilePost"];
                                row["BeginPlusFootage"] = newRow["EndPlusFootage"];
                                // The rounded row end is compared here with the unrounded tile
                                // end.
                                if (Math.Round((double)row["Station2"]) >= pTile.dEndStation)
                                {
                                    row["Station2"] = Math.Round(pTile.dEndStation);
                                    row["EQStation2"] = Math.Round(pTile.dEndEquationStation);
                                }

                                row["Station1"] = Math.Round((double)row["Station1"]);
                                row["Station2"] = Math.Round((double)row["Station2"]);
                                row["EQStation1"] = Math.Round((double)row["EQStation1"]);
                                row["EQStation2"] = Math.Round((double)row["EQStation2"]);
                                newdt.ImportRow(row);
                                continue;
                            }
                            else if (Math.Round((double)row["Station1"]) > Math.Round((double)newRow["Station2"]))
                            {
                                // Adds a marker row for the gap between the previous piece's end
                                // and this row's start, taking mileposts from the two neighbours.
                                inbetweenRow["Station1"] = Math.Round((double)newRow["Station2"]);
                                inbetweenRow["Station2"] = Math.Round((double)row["Station1"]);
                                inbetweenRow["EQStation1"] = Math.Round((double)newRow["EQStation2"]);
                                inbetweenRow["EQStation2"] = Math.Round((double)row["EQStation1"]);
                                inbetweenRow["EndMilePost"] = row["BeginMilePost"];
                                inbetweenRow["BeginMilePost"] = newRow["EndMilePost"];
                                inbetweenRow["EndPlusFootage"] = row["BeginPlusFootage"];
                                inbetweenRow["BeginPlusFootage"] = newRow["EndPlusFootage"];
                                newdt.Rows.Add(inbetweenRow);
                            }
                            //continue nicely into another tile
                        }
                        else if (Math.Round((double)row["Station1"]) > pTile.dBeginStation)
                        {
                            // A leading marker covers the stretch from the tile begin to the first
                            // piece when the first piece starts inside the tile.
                            inbetweenRow["Station1"] = Math.Round(pTile.dBeginStation);
                            inbetweenRow["Station2"] = Math.Round((double)row["Station1"]);
                            inbetweenRow["EQStation1"] = Math.Round(pTile.dBeginEquationStation);
                            inbetweenRow["EQStation2"] = Math.Round((double)row["EQStation1"]);
                            inbetweenRow["BeginMilePost"] = pTile.iBeginMP;
                            inbetweenRow["EndMilePost"] = row["BeginMilePost"];
                            inbetweenRow["BeginPlusFootage"] = pTile.dBeginPlusFootage;
                            inbetweenRow["EndPlusFootage"] = row["BeginPlusFootage"];
                            newdt.Rows.Add(inbetweenRow);
                        }

                        // A row that straddles the tile begin is clipped to start there, taking
                        // the tile's begin values.
                        if (Math.Round((double)row["Station1"]) <= Math.Round(pTile.dBeginStation) && Math.Round((double)row["Station2"]) >= Math.Round(pTile.dBeginStation))
                        {
                            row["Station1"] = Math.Round(pTile.dBeginStation);
                            row["EQStation1"] = Math.Round(pTile.dBeginEquationStation);
                            row["BeginMilePost"] = pTile.iBeginMP;
                            row["BeginPlusFootage"] = pTile.dBeginPlusFootage;
                            if ((double)row["Station2"] >= Math.Round(pTile.dEndStation))
                            {
                                row["Station2"] = Math.Round(pTile.dEndStation);
                                row["EQStation2"] = Math.Round(pTile.dEndEquationStation);
                                row["EndMilePost"] = pTile.iEndMP;
                                row["EndPlusFootage"] = pTile.dEndPlusFootage;
                                // The row covers the rest of the tile, so the walk stops after
                                // writing it.
                                newdt.ImportRow(row);   // This requires that a column has not been deleted from original table...
                                break;
                            }
                            else if (Math.Round((double)row["Station2"]) <= Math.Round(pTile.dEndStation))
                            {
                                newdt.ImportRow(row);
                                continue;
                            }
                        }

                        // This handles a row starting inside the tile. Reaching the tile end ends
                        // the walk; otherwise the row is written with its rounded end.
                        if (Math.Round((double)row["Station1"]) >= Math.Round(pTile.dBeginStation))
                        {
                            if (Math.Round((double)row["Station2"]) >= Math.Round(pTile.dEndStation))
                            {
                                row["Station2"] = Math.Round(pTile.dEndStation);
                                row["EQStation2"] = Math.Round(pTile.dEndEquationStation);
                                row["EndMilePost"] = pTile.iEndMP;
                                row["EndPlusFootage"] = pTile.dEndPlusFootage;
                                newdt.ImportRow(row);   // This requires that a column has not been deleted from original table...
                                break;
                            }

                            if (Math.Round((double)row["Station2"]) <= Math.Round(pTile.dEndStation))
                            {
                                row["Station2"] = Math.Round((double)row["Station2"]);
                                row["EQStation2"] = Math.Round((double)row["EQStation2"]);
                                newdt.ImportRow(row);
                            }
                        }
                    }                                                    //next within tile range start and end sta
                }

                // update description, replacing "From Station To Station" with begin and end stations
                foreach (System.Data.DataRow row in newdt.Rows)
                {
                    // The placeholder is replaced with the formatted equation stations joined by "
                    // To ", with no preceding newline.
                    if (row[sDescription].ToString().Contains("| -From Station To Station-"))
                    {
                        string description = row[sDescription].ToString();
                        string reliefDescription = Convert.ToDouble(row["EQStation1"]).ToString(sFormatStation) + " To " + Convert.ToDouble(row["EQStation2"]).ToString(sFormatStation);
                        description = description.Replace("| -From Station To Station-", reliefDescription);
                        // Upper-casing cannot be switched off here, unlike the linear version.
                        description = description.ToUpper();
                        row[sDescription] = description;
                    }
                }

                // add entries for remainder of tile
                if (newdt.Rows.Count > 0 &&
                    Math.Round((double)newdt.Rows[newdt.Rows.Count - 1]["Station2"]) < Math.Round(pTile.dEndStation))
                {
                    // Pads the band from the last piece's end to the tile end with a "--btwn--"
                    // row when a gap remains.
                    System.Data.DataRow newrw = newdt.NewRow();
                    //begin next tile strete row after spillover
                    newrw["Station1"] = Math.Round((double)newdt.Rows[newdt.Rows.Count - 1]["Station2"]);
                    newrw["Station2"] = Math.Round(pTile.dEndStation);
                    newrw["EQStation1"] = Math.Round((double)newdt.Rows[newdt.Rows.Count - 1]["EQStation2"]);
                    newrw["EQStation2"] = Math.Round(pTile.dEndEquationStation);
                    newrw[sDescription] = "--btwn--";
                    newdt.Rows.Add(newrw);
                }

                // The table is returned in station order, with merged pieces and gap rows.
                return newdt;
            }
            catch (Exception exc)
            {
                // Handle exceptions here
                ProgressBox.WriteLine("Error 108: Error Populating Polygon Table for Polygon Band: " + exc.Message, false);
            }

            // Reached only after Error 108 has been logged.
            return null;
        }

        /// <summary>
        /// Returns the first table whose TableName equals sTableName exactly, compared
        /// case-sensitively. It returns null when there is no match, or when the loop throws (for
        /// example on a null list) and the exception is swallowed.
        /// </summary>
        private System.Data.DataTable GetTableInTableListByName(List<System.Data.DataTable> lstTableData, string sTableName)
        {
            try
            {
                foreach (System.Data.DataTable tbl in lstTableData)
                {
                    if (tbl.TableName == sTableName)
                        return tbl;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds a string-typed BOM table whose column names come from the parameters, fills it
        /// with one row per distinct material description on the tile, and draws it on newlyt.
        /// Quantities are summed within the tile's station range. Failures in aggregation, row
        /// building or drawing are logged and end that step. They do not propagate to the caller.
        /// </summary>
        public void BuildMaterialsLayoutTable(MaterialBandGeneration genMaterialsBand, string sBOMTableName,
                                            string sItemColumnName, string sDescriptionColumnName, string sQuantityColumnName, string sUOMColumnName,
                                            bool bAppendUOM, bool upperCase, Layout newlyt, Tile pTile, Globals.AlignmentType ATYPE = Globals.AlignmentType.Horizontal)
        {
            System.Data.DataTable dtBOM = null;

            // Without a table name, nothing is built or drawn.
            if (string.IsNullOrEmpty(sBOMTableName))
                return;

            // Create a DataTable for BillOfMats
            dtBOM = new System.Data.DataTable(sBOMTableName);


            // using field names specified, create a set of columns matchign these names, but no static sql types...
            System.Data.DataColumn colItem = new System.Data.DataColumn(sItemColumnName,
                                                                typeof(System.String));
            System.Data.DataColumn colDescription = new System.Data.DataColumn(sDescriptionColumnName,
                                                                typeof(System.String));
            System.Data.DataColumn colQuantity = new System.Data.DataColumn(sQuantityColumnName,
                                                               typeof(System.String));
            System.Data.DataColumn colUOM = new System.Data.DataColumn(sUOMColumnName,
                                                               typeof(System.String));

            // BOMOrder is always added and is used as the sort key when the table is drawn.
            System.Data.DataColumn colBOMOrder = new System.Data.DataColumn("BOMOrder",
                                                               typeof(System.Int32));

            // use these lists to aggregate things by descriptions
            List<string> mylstNum = new List<string>();
            // These lists run in parallel: index i in each list describes the same material. The
            // key is the description, so the item number and UOM come from the first row seen with
            // that description.
            List<string> mylstDesc = new List<string>();
            List<double> mylstQty = new List<double>();
            List<string> mylstUOM = new List<string>();
            List<int> mylstCount = new List<int>();
            List<int> mylstBOMOrder = new List<int>();

            // A column whose configured name is empty is left out of the table. Column names must
            // differ from each other and from "BOMOrder", because Columns.Add throws on a
            // duplicate and these calls are not inside a try.
            if (colItem.ColumnName != "")
                dtBOM.Columns.Add(colItem);
            if (colDescription.ColumnName != "")
                dtBOM.Columns.Add(colDescription);
            if (colQuantity.ColumnName != "")
                dtBOM.Columns.Add(colQuantity);
            if (colUOM.ColumnName != "")
                dtBOM.Columns.Add(colUOM);
            dtBOM.Columns.Add(colBOMOrder);

            //if the bom doesnt pass back a valid table return
            if (genMaterialsBand.dtBOM == null)
                return;

            // An empty table is still drawn when the source table has no rows.
            Globals.ProgressBox.WriteLine("Creating BOM Table...", false);
            try
            {

                // Aggregate BOM-----------
                foreach (System.Data.DataRow row in genMaterialsBand.dtBOM.Rows)
                {
                    // Finds an existing entry by exact description. -1 means this description has
                    // not been seen yet.
                    int ii = mylstDesc.IndexOf(Convert.ToString(row["MatDesc"]));
                    // Stations are rounded to one decimal before clipping. The clipped values are
                    // rounded again to whole numbers when a length is taken.
                    double begsta = Math.Round(Convert.ToDouble(row["BegSta"]), 1);
                    double endsta = Math.Round(Convert.ToDouble(row["EndSta"]), 1);
                    double BegSlopeSta = Math.Round(Convert.ToDouble(row["BegSlopeSta"]), 1);
                    double EndSlopeSta = Math.Round(Convert.ToDouble(row["EndSlopeSta"]), 1);
                    double BegEquationSta = Math.Round(Convert.ToDouble(row["BegEquationSta"]), 1);
                    double EndEquationSta = Math.Round(Convert.ToDouble(row["EndEquationSta"]), 1);

                    // The first row for a description creates its entry in every list, so later
                    // rows can update the entry by index ii.
                    if (ii == -1) // Aggregate this iteration of the BOM          //item not in desc list - add new item
                    {
                        mylstCount.Add(1);
                        mylstNum.Add(Convert.ToString(row["MatNum"]));
                        mylstBOMOrder.Add(Convert.ToInt32(row["BOMOrder"]));
                        mylstDesc.Add(Convert.ToString(row["MatDesc"]));

                        // Clips the material run to the tile, so only the part on this sheet is
                        // counted.
                        if (begsta < pTile.dBeginStation)
                            begsta = pTile.dBeginStation;
                        if (endsta > pTile.dEndStation)
                            endsta = pTile.dEndStation;

                        //if the item is not in the desc list and the piped length is 0 we should add the item, but there should be no quantity
                        if (begsta < endsta)
                        {
                            // Length is measured on whole stations. With the tile at 1000–1200 and
                            // a run of 1049.6–1210.3, the end is clipped to 1200 and the length is
                            // 1200 − 1050 = 150.
                            double length_round = Math.Round(endsta) - Math.Round(begsta);
                            mylstQty.Add(length_round);
                            mylstUOM.Add(Convert.ToString(row["MatUOM"]));
                        }
                        else if (begsta == endsta)
                        {
                            // A run with equal begin and end counts as one unit.
                            mylstQty.Add(1);
                            mylstUOM.Add(Convert.ToString(row["MatUOM"]));
                        }
                    }
                    else   // aggregate material totals
                    {
                        // Counts how many input rows share this description.
                        mylstCount[ii] = mylstCount[ii] + 1;
                        // The BOMOrder of the latest row with this description replaces the
                        // earlier value.
                        mylstBOMOrder[ii] = Convert.ToInt32(row["BOMOrder"]);

                        if (begsta < pTile.dBeginStation)
                            begsta = pTile.dBeginStation;
                        if (endsta > pTile.dEndStation)
                            endsta = pTile.dEndStation;

                        // Extra runs with the same description add their clipped lengths to the
                        // running total.
                        if (begsta < endsta)
                        {
                            double length_round = Math.Round(endsta) - Math.Round(begsta);
                            mylstQty[ii] = mylstQty[ii] + length_round;
                        }
                        else if (begsta == endsta)
                        {
                            // For a point item the quantity becomes the row count. Three point
                            // rows with one description give 1, then 2, then 3.
                            mylstQty[ii] = mylstCount[ii];
                        }

                    }//end else (doesnt exist in list)
                }// next phys row of matalrs
                //end aggregate
            }
            catch (Exception ex)
            {
                // An exception stops aggregation, but whatever the lists hold so far is still
                // written out below.
                Globals.ProgressBox.WriteLine("Error creating BOM table:  " + ex.Message, false);
            }


            Globals.ProgressBox.WriteLine("Adding rows to BOM table...", false);
            try
            {
                // One table row is built per aggregated description, in first-seen order. The
                // final order comes from BOMOrder when the table is drawn.
                for (int i = 0; i <= mylstNum.Count - 1; i++)
                {
                    System.Data.DataRow newRow = dtBOM.NewRow();
                    if (dtBOM.Columns.IndexOf(sItemColumnName) > -1)
                        newRow[sItemColumnName] = upperCase ? mylstNum[i].ToUpper() : mylstNum[i].ToString();
                    if (dtBOM.Columns.IndexOf(sDescriptionColumnName) > -1)
                        newRow[sDescriptionColumnName] = upperCase ? mylstDesc[i].ToUpper() : mylstDesc[i].ToString();
                    if (dtBOM.Columns.IndexOf(sQuantityColumnName) > -1)
                        newRow[sQuantityColumnName] = upperCase ? mylstQty[i].ToString().ToUpper() : mylstQty[i].ToString();
                    // With bAppendUOM the quantity column must exist, because the indexer throws
                    // otherwise. The catch below then stops adding the remaining rows.
                    if (bAppendUOM)
                        newRow[sQuantityColumnName] = upperCase ? newRow[sQuantityColumnName] + " " + mylstUOM[i].ToString().ToUpper() : newRow[sQuantityColumnName] + " " + mylstUOM[i].ToString();
                    if (dtBOM.Columns.IndexOf(sUOMColumnName) > -1)
                        newRow[sUOMColumnName] = upperCase ? mylstUOM[i].ToString().ToUpper() : mylstUOM[i].ToString();
                    // BOMOrder is filled for every row, because this column is always present.
                    newRow["BOMOrder"] = mylstBOMOrder[i];
                    dtBOM.Rows.Add(newRow);
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in dtBOM and are still drawn.
                Globals.ProgressBox.WriteLine("Error adding rows to BOM table:  " + ex.Message, false);
            }


            Globals.ProgressBox.WriteLine("Drawing BOM table...", false);
            try
            {
                // The table is handed over with its own name, the target layout and the "BOMOrder
                // ASC" sort expression.
                PopulateTableOnLayout(dtBOM, dtBOM.TableName, newlyt, "BOMOrder ASC");
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error drawing BOM table:  " + ex.Message, false);
                // A drawing failure is logged and the method returns.
                return;
            }

        }


    }
}
