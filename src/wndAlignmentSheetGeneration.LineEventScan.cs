/*
 * Reads the features of a line layer through a query filter and builds a text description for each
 * one from configured fields, prefixes, suffixes and coded-value domains. It then writes each
 * feature as linked ADO records: one Wet_Type row per run, one Wetlands row per feature, and one
 * WetLocation row holding that feature's stations and measures. DoWorkLineEvents inserts the type
 * row first and reads back its ID so that ID can be stored on every wetland row. Each wetland's ID
 * is then read back and stored on its location row. Two point helpers write single point rows with
 * projected latitude and longitude. The remaining methods fill layout combo boxes with element
 * names that start with "Table." or "Band.".
 */
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using LightningNexGen.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration
    {
        /// <summary>
        /// The parameters array is positional: index 1 is the layer, 2 to 4 are the Wetlands,
        /// Wet_Type and WetLocation recordsets, 5 is the filter and 7 is the crossing settings. A
        /// wrong type at any position makes a cast throw, and the outer catch then logs it. The
        /// method returns how many location rows were inserted, including rows counted before any
        /// error.
        /// </summary>
        public int DoWorkLineEvents(object sender, object[] parameters, CancelableProgressorSource cps)
        {
            // EventCnt is declared outside the try so the outer catch can still return the count
            // reached so far.
            int EventCnt = 0;

            try
            {
                bool bProjectFeature = (bool)parameters[0];
                FeatureLayer gl = (FeatureLayer)parameters[1];
                Recordset WetRST = (Recordset)parameters[2];
                Recordset WetTypeRST = (Recordset)parameters[3];
                Recordset WetLocRST = (Recordset)parameters[4];
                QueryFilter qf = (QueryFilter)parameters[5];
                string sStationFormat = parameters[6].ToString();
                CrossingLayer p = (CrossingLayer)parameters[7];
                bool bMetric = (bool)parameters[8];

                ADODB.Connection m_cnADO;
                // A newly created ADO connection is closed, so the check below always opens it
                // with the project connection string.
                m_cnADO = new ADODB.ConnectionClass();

                if (m_cnADO.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    m_cnADO.Open(Settings.Default.ProjectConnectionString);
                }

                // Each recordset is opened here only if the caller passed it in closed; an already
                // open one keeps its own source. A keyset cursor with optimistic locking is what
                // allows the AddNew and Update calls in the insert helpers. Wetlands and Wet_Type
                // are filtered to the current ProjID; WetLocation is not filtered.
                if (WetRST.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    WetRST.Open("SELECT * FROM [Wetlands]  WHERE [ProjID] = " + ProjID, m_cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                }

                if (WetLocRST.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    WetLocRST.Open("SELECT * FROM [WetLocation]", m_cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                }

                if (WetTypeRST.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    WetTypeRST.Open("SELECT * FROM [Wet_Type] WHERE [ProjID] = " + ProjID, m_cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                }

                FeatureLayer adoLyr = gl;

                var processedRecordCount = 0;
                // The renderer is read once, before the loop, and decides which field supplies
                // each row's type value.
                CIMRenderer pRend = adoLyr.GetRenderer();
                // Create a RowCursor.

                using (RowCursor rowCursor = adoLyr.GetTable().Search(qf, false))
                {
                    int iWetID = -1;
                    int iWetTypeID = -1;

                    try
                    {
                        // This inserts a single Wet_Type row per call, named after the layer,
                        // before any feature is read. If the insert fails, iWetTypeID stays -1 and
                        // the wetland rows are still written with -1 as their type ID.
                        InsertWetType(WetTypeRST, adoLyr.Name, ref iWetTypeID);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error Inserting into wet_type itm:  " + ex.Message);
                    }

                    // Each pass handles one feature: it reads the type value, builds the
                    // description and reads the measures, then writes a wetland row followed by a
                    // location row.
                    while (rowCursor.MoveNext())
                    {
                        // Get the current row.
                        ArcGIS.Core.Data.Row row = rowCursor.Current;

                        string sDescription = "";
                        string sDesc = "";
                        string sTypeVal = "";
                        string sPrefix = "";
                        string sSuffix = "";
                        string sTotalDesc = "";

                        // The object ID is later written as text into the Wetland_ID field of the
                        // wetland row.
                        int iObjectID = (int)row.GetObjectID();

                        #region "Get 'Type' Field Value - CatNum Crossing Schedule Value"

                        // A type value is taken only from a unique-value renderer with exactly one
                        // field and at least one class. The row's own value of that field is used,
                        // or "" when it is null. For example, a renderer on a field holding "Road"
                        // for this row gives sTypeVal "Road". Renderers with several fields leave
                        // the value "". A missing field makes the indexer throw, and the catch
                        // resets the value to "".
                        try
                        {
                            // Get Type Field Value
                            if (pRend is CIMUniqueValueRenderer)
                            {
                                CIMUniqueValueRenderer pUniqueRend = (CIMUniqueValueRenderer)pRend;
                                if (pUniqueRend.Fields.Count() == 1)
                                {
                                    if (pUniqueRend.Groups[0].Classes.Count() > 0)
                                    {
                                        sTypeVal = pUniqueRend.Groups[0].Classes[0].Values[0].FieldValues[0];
                                        var m_Fields = pUniqueRend.Fields[0];
                                        if (row[row.FindField(m_Fields)] is not DBNull)
                                        {
                                            sTypeVal = row[row.FindField(m_Fields)].ToString();
                                        }
                                        else
                                        {
                                            sTypeVal = "";
                                        }
                                    }
                                }
                            }
                            else if (pRend is CIMSimpleRenderer)
                            {
                                sTypeVal = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            sTypeVal = "";
                            Globals.ProgressBox.WriteLine("Could not get a unique field value for your layer.  Value is null.");
                        }

                        #endregion "Get 'Type' Field Value - CatNum Crossing Schedule Value"

                        // lstPrefixes, lstSuffixes and lstNewLines are read with the same index j,
                        // so each must be at least as long as lstDescriptionFields. A shorter list
                        // throws, the catch below ends the loop, and the row keeps a partial
                        // description.
                        for (int j = 0; j <= p.lstDescriptionFields.Count() - 1; j++)
                        {
                            string sValue = "";
                            sPrefix = p.lstPrefixes[j];
                            sSuffix = p.lstSuffixes[j];

                            try
                            {
                                // This marker text is copied into the description as it is,
                                // without any prefix or suffix applied.
                                if (p.lstDescriptionFields[j] == "-From Station To Station-")
                                {
                                    sDesc = "-From Station To Station-";
                                }
                                else
                                {
                                    // Check if the field has data for that row
                                    if (row[p.lstDescriptionFields[j]] is not DBNull)
                                    {
                                        // Get Field's Value
                                        try
                                        {
                                            sValue = row[row.FindField(p.lstDescriptionFields[j])].ToString();
                                        }
                                        catch (Exception ex)
                                        {
                                            sValue = "";
                                        }

                                        // Get Field's Coded Value Domain Value and input result's value
                                        try
                                        {
                                            string sCodedValDomainResultValue = "";
                                            // Only coded-value domains translate values, and only
                                            // when the raw value parses as an integer. For
                                            // example, raw "3" with the pair 3 → "Open Cut"
                                            // becomes "Open Cut". When no pair matches, the raw
                                            // value stays. Any exception in this step blanks the
                                            // value.
                                            Domain pDomain = row.GetFields()[row.FindField(p.lstDescriptionFields[j])].GetDomain();
                                            if (pDomain != null)
                                            {
                                                if (pDomain is CodedValueDomain)
                                                {
                                                    CodedValueDomain pCodedValueDomain = (CodedValueDomain)pDomain;
                                                    SortedList<object, string> pSL = pCodedValueDomain.GetCodedValuePairs();
                                                    int iDomainValCount = pCodedValueDomain.GetCount();
                                                    int iOutParam;

                                                    var successful = Int32.TryParse(sValue, out iOutParam);

                                                    if (successful)
                                                    {
                                                        if (pSL.TryGetValue(iOutParam, out sCodedValDomainResultValue))
                                                        {
                                                            sValue = sCodedValDomainResultValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                                            sValue = "";
                                        }

                                        // Add Suffix to Value
                                        if (!string.IsNullOrEmpty(p.lstSuffixes[j]))
                                        {
                                            // A field with a value gets value plus suffix. A null
                                            // field, in the else branch, gets only the suffix.
                                            sDesc = sValue + sSuffix;
                                        }
                                        else
                                            sDesc = sValue;
                                    }
                                    else
                                    {
                                        //If sDesc has no data and suffix has data, assign ST value as suffix
                                        sDesc = "";
                                        if (!string.IsNullOrEmpty(p.lstSuffixes[j]))
                                        { sDesc = sSuffix; }
                                    }

                                    // Add Prefix to Value
                                    if (!string.IsNullOrEmpty(p.lstPrefixes[j]))
                                    {
                                        // The prefix is applied whether or not the field had a
                                        // value. For example, prefix "W=" and suffix " ft" give
                                        // "W=12 ft" for the value 12 and "W= ft" for null.
                                        sDesc = sPrefix + sDesc;
                                    }
                                }

                                //Append the new description and continue through lstDescriptionFields
                                if (p.lstNewLines[j])
                                {
                                    sDescription = sDescription + sDesc + "|";
                                }
                                else
                                {
                                    sDescription = sDescription + " " + sDesc;
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                                // The break ends only the field loop. The feature is still
                                // written, with the description built up to this point.
                                break;
                            }
                        }

                        // Remove white space
                        try
                        {
                            // Trim removes the leading space left by a first field without a new
                            // line, such as " A" → "A". It does not remove a trailing "|".
                            sTotalDesc = sDescription.Trim();
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                        }

                        #region "Make sure all the begin and end measure values are set correctly"

                        // NaN and int.MinValue mark values that were not read. The mile post and
                        // plus-footage values are never set in this method, so InsertWetLocation
                        // always receives the markers and writes zeros for them.
                        double dBeginMeasureValue = double.NaN;
                        double dEndMeasureValue = double.NaN;
                        double dBeginStationValue = double.NaN;
                        double dEndStationValue = double.NaN;
                        double dBeginSlopeStationValue = double.NaN;
                        double dEndSlopeStationValue = double.NaN;
                        int iBeginMPValue = int.MinValue;
                        int iEndMPValue = int.MinValue;
                        double dBeginPF = double.NaN;
                        double dEndPF = double.NaN;

                        //Set our Field Values from sParameters ADO field selections
                        string sBeginMeasureName = p.BeginMeasure;
                        string sEndMeasureName = p.EndMeasure;
                        string sBeginStationName = p.SlopeStation1;
                        string sEndStationName = p.SlopeStation2;
                        string sBeginSlopeStationName = p.EQStation1;
                        string sEndSlopeStationName = p.EQStation2;

                        if ((row.FindField(sBeginMeasureName)) > -1)
                        {
                            if (row[row.FindField(sBeginMeasureName)] is not DBNull)
                            {
                                dBeginMeasureValue = Convert.ToDouble(row[row.FindField(sBeginMeasureName)]);
                            }
                        }
                        if ((row.FindField(sEndMeasureName)) > -1)
                        {
                            if (row[row.FindField(sEndMeasureName)] is not DBNull)
                            {
                                dEndMeasureValue = Convert.ToDouble(row[row.FindField(sEndMeasureName)]);
                            }
                        }

                        if ((row.FindField(sBeginStationName)) > -1)
                        {
                            if (row[row.FindField(sBeginStationName)] is not DBNull)
                            {
                                dBeginStationValue = Convert.ToDouble(row[row.FindField(sBeginStationName)]);
                            }
                        }
                        if ((row.FindField(sEndStationName)) > -1)
                        {
                            if (row[row.FindField(sEndStationName)] is not DBNull)
                            {
                                dEndStationValue = Convert.ToDouble(row[row.FindField(sEndStationName)]);
                            }
                        }

                        if ((row.FindField(sBeginSlopeStationName)) > -1)
                        {
                            if (row[row.FindField(sBeginSlopeStationName)] is not DBNull)
                            {
                                dBeginSlopeStationValue = Convert.ToDouble(row[row.FindField(sBeginSlopeStationName)]);
                            }
                        }
                        if ((row.FindField(sEndSlopeStationName)) > -1)
                        {
                            if (row[row.FindField(sEndSlopeStationName)] is not DBNull)
                            {
                                dEndSlopeStationValue = Convert.ToDouble(row[row.FindField(sEndSlopeStationName)]);
                            }
                        }

                        //Stop editing and go to the next row if null measure or station occurs
                        if (double.IsNaN(dBeginMeasureValue) | double.IsNaN(dEndMeasureValue) | double.IsNaN(dBeginStationValue) | double.IsNaN(dEndStationValue))
                        {
                            Globals.ProgressBox.WriteLine("Station Value(s) or Measure Value(s) are null for OID " + row.GetObjectID().ToString() + ".  Skipping...");
                            cps.Value += 1;
                            continue;
                        }

                        #endregion "Make sure all the begin and end measure values are set correctly"

                        #region "Write crossing line to project db"

                        try
                        {
                            // An empty description is stored as a single space rather than as an
                            // empty string.
                            if (string.IsNullOrEmpty(sTotalDesc))
                            { sTotalDesc = " "; }
                            // A successful insert sets iWetID to the new WETLANDID, which links
                            // the location row below. A failed insert stops the whole scan, so no
                            // later feature is written.
                            InsertCrossingWetland(WetRST, iWetTypeID, p.LayerName, sTotalDesc, iObjectID.ToString(), ref iWetID, sTypeVal);
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error Inserting into wetlands itm:  " + ex.Message);
                            break;
                        }

                        try
                        {
                            // A failed location insert is only logged. The loop goes on, but
                            // EventCnt is not increased, so the wetland row is left without a
                            // location row.
                            InsertWetLocation(WetLocRST, iWetID, dBeginStationValue, dEndStationValue, dBeginSlopeStationValue, dEndSlopeStationValue, dBeginMeasureValue, dEndMeasureValue, iBeginMPValue, iEndMPValue, dBeginPF, dEndPF);
                            EventCnt++;
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error Inserting into wetlocation itm:  " + ex.Message);
                        }

                        // Cancellation is checked only after a feature's inserts are done, so the
                        // current feature is always finished first.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            Globals.ProgressBox.WriteLine("Cancelled Writing \"" + p.LayerName + "\" to Project Database.");
                            break;
                        }

                        // After a cancel break, neither the progress value nor
                        // processedRecordCount is advanced for the last feature.
                        cps.Value = cps.Value + 1;
                        processedRecordCount++;
                        #endregion "Write line to project db"
                    }
                }

                // The message box shows EventCnt, the successful location inserts, while the
                // progress log shows processedRecordCount. The two differ when location inserts
                // fail.
                MessageBox.Show(EventCnt + " Total Linear Events Scanned for Crossing Layer \"" + p.LayerName + "\"", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                Globals.ProgressBox.WriteLine(processedRecordCount + " Total Linear Events Scanned for Crossing Layer \"" + p.LayerName + "\".");
            }
            catch (Exception ex)
            {
                // Any exception that reaches here ends the scan, and the method returns the
                // location rows counted up to that point.
                Globals.ProgressBox.WriteLine("An error occured while attempting to scan a line event layer: " + ex.Message, true);
            }

            return EventCnt;
        }

        /// <summary>
        /// Writes one point row and commits it with Update. Exceptions outside the Z block are not
        /// caught here, so they reach the caller. A point with a NaN Z stores 0, and a point
        /// without Z leaves the field unset. Offset is always 0 and StaDisplay is always 1.
        /// </summary>
        public void InsertPointEvent(Recordset PointRST, MapPoint pPoint, int iType, string sDesc, string sLayer, double dStation, double dSlopeSta, double dEQSta, int iMilePost, double dPlusFootage, string sCatNum)
        {
            PointRST.AddNew();

            PointRST.Fields["X"].Value = pPoint.X;
            PointRST.Fields["Y"].Value = pPoint.Y;
            if ((pPoint).HasZ)
            {
                try
                {
                    if (double.IsNaN(pPoint.Z))
                    {
                        PointRST.Fields["Z"].Value = 0;
                    }
                    else
                    {
                        PointRST.Fields["Z"].Value = pPoint.Z;
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                }
            }
            PointRST.Fields["AID"].Value = AID;
            PointRST.Fields["Station"].Value = dStation;
            PointRST.Fields["SlopeStation"].Value = dSlopeSta;
            PointRST.Fields["Eqstation"].Value = dEQSta;
            PointRST.Fields["Offset"].Value = 0;
            PointRST.Fields["Type"].Value = iType; //1 = Curve, 2 = Point
            PointRST.Fields["Desc"].Value = sDesc;

            // The point is projected to geographic coordinates, so lat is the projected Y and long
            // is the projected X.
            MapPoint geoPoint = ProjectPointToGCS(pPoint);

            PointRST.Fields["lat"].Value = geoPoint.Y;
            PointRST.Fields["long"].Value = geoPoint.X;
            PointRST.Fields["Code"].Value = sLayer;
            PointRST.Fields["StaDisplay"].Value = 1;
            PointRST.Fields["CatNum"].Value = sCatNum;

            // The mile post and plus footage are written together, and only when neither is its
            // not-set marker. For example, 12 and 350.0 are both written, while int.MinValue or
            // NaN in either one leaves both fields unset.
            if (iMilePost > int.MinValue & !double.IsNaN(dPlusFootage))
            {
                PointRST.Fields["MilePost"].Value = iMilePost;
                PointRST.Fields["PlusFootage"].Value = dPlusFootage;
            }

            PointRST.Update();
        }

        /// <summary>
        /// Writes one crossing point row, with the whole insert inside a try, so failures are
        /// logged rather than passed to the caller. Unlike InsertPointEvent, Z is written only when
        /// present and not NaN. A null sDesc throws on Length and lands in the catch.
        /// </summary>
        public void InsertCrossingPoint(Recordset PointRST, MapPoint pPoint, double dStation, double dSlopeStation, double dEQStation, double dElevation, double dOffset, int iType, string sDesc, string sLayer, bool bStaDisplay, string sCatNum)
        {
            try
            {
                PointRST.AddNew();
                PointRST.Fields["X"].Value = pPoint.X;
                PointRST.Fields["Y"].Value = pPoint.Y;
                try
                {
                    if (pPoint.HasZ && !double.IsNaN(pPoint.Z))
                    {
                        PointRST.Fields["Z"].Value = pPoint.Z;
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                }
                PointRST.Fields["AID"].Value = AID;
                PointRST.Fields["Station"].Value = dStation;
                PointRST.Fields["SlopeStation"].Value = dSlopeStation;
                PointRST.Fields["Eqstation"].Value = dEQStation;
                // Offsets within ±0.1 are rounded to zero, so 0.05 becomes 0 while -0.2 is kept as
                // it is.
                if (dOffset < 0.100 & dOffset > -0.100)
                {
                    dOffset = 0;
                }
                PointRST.Fields["Offset"].Value = dOffset;
                PointRST.Fields["Type"].Value = iType; //1 = Curve, 2 = Point
                // An empty description falls back to the layer name.
                if (sDesc.Length == 0)
                {
                    sDesc = sLayer;
                }
                PointRST.Fields["Desc"].Value = sDesc;
                PointRST.Fields["CatNum"].Value = sCatNum;

                MapPoint geoPoint = ProjectPointToGCS(pPoint);

                PointRST.Fields["Lat"].Value = geoPoint.Y;
                PointRST.Fields["Long"].Value = geoPoint.X;
                PointRST.Fields["Code"].Value = sLayer;
                PointRST.Fields["SlopeStation"].Value = dSlopeStation;
                PointRST.Fields["StaDisplay"].Value = bStaDisplay;
                PointRST.Update();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Could not insert record into project db or data was not in the correct format: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a Wet_Type row flagged as an event for the current project. After Update it reads
        /// Wet_TypeID from the current record into the ref argument, which DoWorkLineEvents then
        /// stores on every wetland row it writes.
        /// </summary>
        public void InsertWetType(Recordset WetTypeRST, string sWetType, ref int iWetTypeID)
        {
            WetTypeRST.AddNew();

            WetTypeRST.Fields["Description"].Value = sWetType;
            WetTypeRST.Fields["IsEvent"].Value = 1;
            WetTypeRST.Fields["ProjID"].Value = ProjID;
            WetTypeRST.Update();

            iWetTypeID = (int)WetTypeRST.Fields["Wet_TypeID"].Value;
        }

        /// <summary>
        /// Adds one Wetlands row with Crossing_Area set to 0 and reads WETLANDID back after Update,
        /// giving the caller the key for its location row. CatNum gets the type value, or DBNull
        /// when that value is empty.
        /// </summary>
        public void InsertCrossingWetland(Recordset WetlandRST, int WetTypeID, string sName, string sDescription, string sWetland_ID, ref int WETLANDID, string sTypeVal)
        {
            WetlandRST.AddNew();
            WetlandRST.Fields["Wet_TypeID"].Value = WetTypeID;
            WetlandRST.Fields["Wetland_ID"].Value = sWetland_ID;
            WetlandRST.Fields["Name"].Value = sName;
            WetlandRST.Fields["Description"].Value = sDescription;
            WetlandRST.Fields["Crossing_Area"].Value = 0;
            WetlandRST.Fields["ProjID"].Value = ProjID;
            if (sTypeVal.Length > 0)
                WetlandRST.Fields["CatNum"].Value = sTypeVal;
            else
                WetlandRST.Fields["CatNum"].Value = System.DBNull.Value;
            WetlandRST.Update();

            WETLANDID = (int)WetlandRST.Fields["WETLANDID"].Value;
        }

        /// <summary>
        /// Adds one WetLocation row for the wetland, tagged with the class's AID. The int.MaxValue
        /// defaults pass the mile-post test, but the NaN footage defaults do not, so a call without
        /// footages writes zeros.
        /// </summary>
        public void InsertWetLocation(Recordset WetLocationRST, int WETLANDID, double dFromStation, double dToStation, double dFromSlopeStation, double dToSlopeStation, double dFromEQStation, double dToEQStation, int iBeginMilePost = int.MaxValue, int iEndMilePost = int.MaxValue, double dBeginPlusFootage = double.NaN, double dEndPlusFootage = double.NaN)
        {
            WetLocationRST.AddNew();
            WetLocationRST.Fields["AID"].Value = AID;
            WetLocationRST.Fields["Station1"].Value = dFromStation;
            WetLocationRST.Fields["SlopeStation1"].Value = dFromSlopeStation;
            WetLocationRST.Fields["EQStation1"].Value = dFromEQStation;
            WetLocationRST.Fields["Station2"].Value = dToStation;
            WetLocationRST.Fields["SlopeStation2"].Value = dToSlopeStation;
            WetLocationRST.Fields["EQStation2"].Value = dToEQStation;
            WetLocationRST.Fields["WETLANDID"].Value = WETLANDID;

            // All four values are written only when every one is set. For example, mile posts 5
            // and 6 with footages 120.0 and 80.0 are all stored, while any int.MinValue or NaN
            // zeroes all four.
            if (iBeginMilePost > int.MinValue & iEndMilePost > int.MinValue & !double.IsNaN(dBeginPlusFootage) & !double.IsNaN(dEndPlusFootage))
            {
                WetLocationRST.Fields["BeginMilePost"].Value = iBeginMilePost;
                WetLocationRST.Fields["EndMilePost"].Value = iEndMilePost;
                WetLocationRST.Fields["BeginPlusFootage"].Value = dBeginPlusFootage;
                WetLocationRST.Fields["EndPlusFootage"].Value = dEndPlusFootage;
            }
            else
            {
                WetLocationRST.Fields["BeginMilePost"].Value = 0;
                WetLocationRST.Fields["EndMilePost"].Value = 0;
                WetLocationRST.Fields["BeginPlusFootage"].Value = 0;
                WetLocationRST.Fields["EndPlusFootage"].Value = 0;
            }

            WetLocationRST.Update();
        }

        /// <summary>
        /// Fills the revisions, PI, ownership and BOM combo boxes with the same list of element
        /// names from the given layout.
        /// </summary>
        private void PopulateTables(Layout pGC)
        {
            try
            {
                cboTableRevisions.Items.Clear();
                cboTablePI.Items.Clear();
                cboOwnershipTemplateTable.Items.Clear();
                cboTableBOM.Items.Clear();

                List<ArcGIS.Desktop.Layouts.Element> v = pGC.Elements.Where(x => x.Name.StartsWith("Table.")).ToList();

                foreach (ArcGIS.Desktop.Layouts.Element el in v)
                {
                    // Only names with exactly two dot-separated parts qualify: "Table.Revisions"
                    // does, but "Table.Revisions.Old" does not.
                    if (el.Name.StartsWith("Table.") && el.Name.Split(".").Count() == 2)
                    {
                        cboTableRevisions.Items.Add(el.Name);
                        cboTablePI.Items.Add(el.Name);
                        cboOwnershipTemplateTable.Items.Add(el.Name);
                        cboTableBOM.Items.Add(el.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the lstBands field with a new collection on every call. It takes every
        /// ThisLayout element whose name starts with "Band.", whatever the number of parts. On an
        /// exception it returns null, while lstBands may already hold the partly filled new
        /// collection.
        /// </summary>
        public ObservableCollection<Band> GetBands()
        {
            try
            {
                List<ArcGIS.Desktop.Layouts.Element> v = ThisLayout.Elements.Where(x => x.Name.StartsWith("Band.")).ToList();
                lstBands = new ObservableCollection<Band>();

                foreach (ArcGIS.Desktop.Layouts.Element el in v)
                {                    
                    lstBands.Add(new Band
                    {
                        BandName = el.Name,
                        BandElement = el
                    });                
                }

                return lstBands;

            }

            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Clears one combo box and fills it from ThisLayout with the same two-part "Table." name
        /// rule used in PopulateTables.
        /// </summary>
        private void GetTables(DevExpress.Xpf.Editors.ComboBoxEdit cbo)
        {
            try
            {
                cbo.Items.Clear();

                foreach (ArcGIS.Desktop.Layouts.Element el in ThisLayout.Elements)
                {
                    if (el.Name.StartsWith("Table.") && el.Name.Split(".").Count() == 2)
                    {
                        cbo.Items.Add(el.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the combo box's current selection as the table name and adds that table's column
        /// names to the same combo box. The box is not cleared first, so repeated calls add the
        /// columns again. A null selection throws and is logged.
        /// </summary>
        private void GetColumns(DevExpress.Xpf.Editors.ComboBoxEdit cbo)
        {
            try
            {
                List<string> lstColumns = GlobalFunctions.GetLayoutColumnNames(cbo.SelectedItem.ToString(), this.ThisLayout);

                foreach (string sCol in lstColumns)
                {
                    cbo.Items.Add(sCol);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Exception in " + GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
            }
        }
    }
}
