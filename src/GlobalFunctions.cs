/*
 * Static helpers for the add-in: conversions for the LNXGraphType enum, text for log messages
 * built from reflection, icon conversion for WPF, a cloud license check that fills fields on
 * Globals, OleDb helpers that run SQL against the project database, readers for the host
 * application's version, page-size arithmetic, lookups of map layers and tables, and loaders that
 * turn database rows into project, group and surface objects. The loaders get their rows from
 * QueryDataTable, which opens and closes its own connection and uses
 * Settings.Default.ProjectConnectionString when no connection string is given. Failures are mostly
 * written to Globals.ProgressBox or shown in a message box rather than thrown, and the result is
 * then null, false, zero or an empty collection, so callers have to check results instead of
 * catching exceptions.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Data.OleDb;
using LightningNexGen.Properties;
using BSELicenseManagement;
using System.Data.Common;

namespace LightningNexGen;

public static partial class GlobalFunctions
{
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool DeleteFile(string lpFileName);

    /// <summary>
    /// Used by ToImageSource to release the GDI bitmap handle that GetHbitmap allocates.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = true)]
    private static extern bool DeleteObject(IntPtr hObject);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);


    [DllImport("user32.dll", EntryPoint = "GetWindowRect", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
    public static extern bool GetWindowRect(IntPtr hwnd, ref Rect lprect);

    public static LNXGraphType GetLNXGraphTypeFromInt(int value)
    {
        // A plain cast with no range check, so an integer with no matching member still yields an
        // LNXGraphType value, just one with no name.
        return (LNXGraphType)value;
    }

    public static string GetLNXGraphTypeStringFromInt(int value)
    {
        // Enum.GetName returns null when the integer matches no defined member, so callers can get
        // null rather than an exception.
        return Enum.GetName<LNXGraphType>((LNXGraphType)value);
    }

    public static int GetIntFromLNXGraphType(LNXGraphType graphType)
    {
        return (int)graphType;
    }

    public static int GetIntFromLNXGraphTypeString(string LNXGraphTypeName)
    {
        // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name; a
        // numeric string such as "2" is also accepted and converted directly.
        return (int)Enum.Parse(typeof(LNXGraphType), LNXGraphTypeName);
    }

    public static string GetLNXGraphTypeNameFromEnumValue(LNXGraphType graphType)
    {
        return Enum.GetName<LNXGraphType>(graphType);
    }

    /// <summary>
    /// Formats a method signature for error messages, e.g. a method Foo(int a, string b) becomes
    /// "Foo(System.Int32 a,System.String b)", and a method with no parameters becomes just "Foo".
    /// </summary>
    public static string GetInfoFromException(MethodBase method)
    {
        try
        {
            var res = method.Name?.ToString() ?? "";
            var res2 = "";

            // The parentheses are added only when there are parameters, so a parameterless method
            // never shows an empty "()".
            if (method.GetParameters().Length > 0)
            {
                res2 =
                    "(" +
                    string.Join(",",
                        method.GetParameters().Select(o => $"{o.ParameterType} {o.Name}").ToArray()) + ")";
            }

            return res + res2;
        }
        catch (Exception)
        {

        }

        // Reached only when formatting throws, for example when method is null, so callers always
        // get a string and never an exception.
        return "";
    }


    public static ImageSource ToImageSource(this System.Drawing.Icon icon)
    {
        // GetHbitmap allocates an unmanaged GDI bitmap that the garbage collector does not track;
        // the handle has to be freed with DeleteObject once WPF has built its BitmapSource from
        // it, otherwise each call leaks a GDI object.
        IntPtr hBitmap = icon.ToBitmap().GetHbitmap();
        ImageSource imageSource =
            Imaging.CreateBitmapSourceFromHBitmap(hBitmap, nint.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        DeleteObject(hBitmap);
        GC.Collect();
        return imageSource;
    }

    public static bool ValidateCloudLicenseIsAvailable()
    {
        try
        {
            // The returned text is parsed by splitting, not as JSON: it must start with "[", and
            // each quoted item is split on ';' into fields. The method returns true only for the
            // first item with a known checkout type whose eighth field reads "Standard+40".
            string strLicenses = licenseManagement.ValidateLicense(Globals.strUserId, Globals.strPwd, Globals.strApp);
            // This logs the checkout type left over from the previous check, because it is written
            // before this response is parsed.
            Globals.ProgressBox.WriteLine(strLicenses + " " + Globals.iCheckoutType, false);
            if (strLicenses.StartsWith("["))
            {
                // Trimming the outer quotes and then splitting on '"' leaves the quoted items
                // separated by leftover fragments such as "[", "]" and ","; the checks below skip
                // those fragments.
                var licenses = strLicenses.Trim('"').ToString().Split('"');
                for (var i = 0; i <= licenses.Count() - 1; i++)
                {
                    var item = licenses[i];
                    if (item == "[]") continue;
                    item = item.Trim('"');
                    if (item == "[" || item == "]" || item == ",") continue;
                    string[] noLic = item.Split(";");
                    // An item with exactly two fields is handled separately and never sets any
                    // Globals values or returns true.
                    if (noLic.Length == 2)
                    {
                        noLic[0] = noLic[0].ToString().Replace("[", "");
                        noLic[0] = noLic[0].ToString().Replace('"'.ToString(), "");
                        var noLicense = noLic[0].ToString();
                        if (noLicense == "false")
                        {
                            noLic[1] = noLic[1].ToString().Replace("]", "");
                            noLic[1] = noLic[1].ToString().Replace('"'.ToString(), "");
                        }
                    }
                    else
                    {
                        // From here an item needs at least eight fields, e.g.
                        // "12;C1;Regular;x;null;30;true;Standard+40". With fewer than seven, or a
                        // non-numeric first field, the exception escapes to the outer catch, which
                        // shows the warning box and returns false. A missing eighth field is
                        // instead caught by the inner catch and logged.
                        Globals.licenseId = long.Parse(noLic[0]);
                        Globals.companyId = noLic[1];
                        // The text of the checkout type maps to 1, 2 or 3. Any other value skips
                        // the whole item with continue, although licenseId and companyId have
                        // already been overwritten from it.
                        switch (noLic[2])
                        {
                            case "Permanent":
                                Globals.iCheckoutType = 1;
                                break;
                            case "Regular":
                                Globals.iCheckoutType = 2;
                                break;
                            case "Borrow":
                                Globals.iCheckoutType = 3;
                                break;
                            default:
                                continue;
                        }

                        // Fields 3 and 6 are read only so that an item with too few fields throws
                        // here; their values are not kept.
                        _ = noLic[3];
                        // The literal text "null" becomes an empty expiry date, so callers can
                        // test strExpDate for emptiness.
                        if (noLic[4] == "null")
                            Globals.strExpDate = "";
                        else
                            Globals.strExpDate = noLic[4];
                        Globals.daysLeft = noLic[5];
                        _ = boolfromstr(noLic[6]);
                        try
                        {
                            string strServerCheck = noLic[7];
                            // For the example field "Standard+40", strServer is "Standard" and
                            // iTools is 40, which is the only combination that returns true. Any
                            // other pair falls through to the next item.
                            if (strServerCheck.Contains("+"))
                            {
                                string[] strSplitServerCheck = strServerCheck.Split("+");
                                string strServer = strSplitServerCheck[0];
                                int iTools = intfromstr(strSplitServerCheck[1]);
                                if (iTools == 40 && strServer == "Standard")
                                {
                                    return true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors inside the server check are logged and the loop goes on, so
                            // one bad item does not hide a valid item after it.
                            Globals.ProgressBox.WriteLine("Error Validating License: \n\nException in " + GetInfoFromException(MethodBase.GetCurrentMethod()) + ": " + ex.Message, false);
                        }
                    }
                }
            }

            // Reached when the response does not start with "[" or when no item passed the server
            // check; Globals fields may still have been updated from the items that were parsed.
            return false;
        }
        catch (Exception)
        {
            MessageBox.Show("No licenses for Lightning NexGen are available.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }

    // Since a connection is not created in this routine, the connection must be created and passed into the routine, so it is in an open state when called.
    // The problem with the OLEDB driver is that the connection pooling is loathsome and sometimes does not close a connection even when you close it.
    // The only sure way to make sure a connection is closed at the right time is to call connection.close when the connection is no longer needed.
    // Therefore it is better practice to create the connection in the calling code, then after the function completes, close the connection in the calling code
    // There is too much overhead created by Opening and Closing a connection every time the function ExecuteCommandConnection is used.
    // Never use a using statement around your connection using this process, it does not work if the connection closes after the function is completed.
    public static void ExecuteCommandConnection(string sql, OleDbConnection connection = null)
    {

        // A null connection is logged and ignored rather than thrown, so the calling code cannot
        // tell this apart from a command that ran.
        if (connection == null)
        {
            Globals.ProgressBox.WriteLine("The connection is not set.", false);
            return;
        }

        // A connection that is not open is skipped silently, with no log entry; the caller must
        // open it first.
        if (connection.State == ConnectionState.Open)
        {
            try
            {
                using (OleDbCommand cmd = new OleDbCommand(sql, connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes to the progress box, and the
                // exception is swallowed.
                Globals.ProgressBox.WriteLine(ex.ToString(), false);
            }
        }
    }

    /// <summary>
    /// Opens a new connection for each call. An empty connstring falls back to the project
    /// connection string, so passing nothing targets the project database.
    /// </summary>
    public static void ExecuteCommand(string sql, string connstring = "")
    {
        if (connstring.Length == 0)
            connstring = Settings.Default.ProjectConnectionString;
        try
        {
            using (OleDbConnection cnSQLITEMP = new OleDbConnection(connstring))
            {
                // The inner catch logs failures of Open or of the command itself. The outer catch
                // below covers failures in creating the connection, such as a malformed connection
                // string.
                try
                {
                    cnSQLITEMP.Open();
                    using (OleDbCommand commandTemp = new OleDbCommand(sql, cnSQLITEMP))
                    {
                        commandTemp.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine(ex.Message.ToString(), false);
                }

                // Closed explicitly as well as disposed by the using block, so the connection is
                // released as soon as the command has finished.
                if (cnSQLITEMP.State == ConnectionState.Open)
                    cnSQLITEMP.Close();
            }
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine(ex.Message.ToString(), false);
        }
    }

    public static void UpdateStringFieldUsingInt(string table, string field, string whereIDfield, int id, string newText)
    {

        // OleDb parameters are positional, so the two AddWithValue calls must stay in the same
        // order as the '?' markers: new value first, then the id. Table and field names cannot be
        // parameters and are placed directly inside the brackets.
        string query = $"UPDATE [{table}] SET [{field}] = ? WHERE [{whereIDfield}] = ?";
        using (OleDbConnection cnLNES = new OleDbConnection
               (Settings.Default.ProjectConnectionString))
        {
            using (OleDbCommand commandLNES = new OleDbCommand(query, cnLNES))
            {
                commandLNES.Parameters.AddWithValue("?", newText);
                commandLNES.Parameters.AddWithValue("?", id);
                try
                {
                    // If Open or ExecuteNonQuery throws, Close is skipped, but the using block
                    // still disposes the connection; the error is only logged.
                    cnLNES.Open();
                    commandLNES.ExecuteNonQuery();
                    cnLNES.Close();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"An error occurred updating {field} in {table}: " + ex.Message,
                        false);
                }
            }
        }
    }

    public static void UpdateNumberFieldUsingInt(string table, string field, string whereIDfield, int whereIDvalue, double newNum)
    {

        // Same pattern as UpdateStringFieldUsingInt, only with a double value; the parameter order
        // must still match the two '?' markers.
        string query = $"UPDATE [{table}] SET [{field}] = ? WHERE [{whereIDfield}] = ?";
        using (OleDbConnection cnLNES = new OleDbConnection
               (Settings.Default.ProjectConnectionString))
        {
            using (OleDbCommand commandLNES = new OleDbCommand(query, cnLNES))
            {
                commandLNES.Parameters.AddWithValue("?", newNum);
                commandLNES.Parameters.AddWithValue("?", whereIDvalue);
                try
                {
                    cnLNES.Open();
                    commandLNES.ExecuteNonQuery();
                    cnLNES.Close();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"An error occurred updating {field} in {table}: " + ex.Message,
                        false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the filled table, or null in three cases: Fill fails (logged), Close fails (logged),
    /// or the connection cannot be created at all, which shows a message box. Callers must check
    /// for null before using Rows.
    /// </summary>
    public static DataTable QueryDataTable(string SQL, string connectionstring = "")
    {
        try
        {
            if (connectionstring.Length == 0)
                connectionstring = Settings.Default.ProjectConnectionString;
            DataTable dt = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(connectionstring))
            {
                try
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(SQL, conn))
                    {
                        // The adapter builds its own command from the SQL text and the connection.
                        // Because the connection is already open, Fill leaves it open, which is
                        // why it is closed explicitly below.
                        using (OleDbDataAdapter da = new OleDbDataAdapter(SQL, conn))
                        {
                            da.Fill(dt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Could not get datatable: " + ex.Message, false);
                    dt = null;
                }

                try
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Could not get datatable: " + ex.Message, false);
                    // Even when Fill succeeded, a failure while closing discards the data and
                    // returns null.
                    dt = null;
                }
            }

            return dt;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error Querying Table:  " + ex.Message, "Could not connect to Database", MessageBoxButton.OK,
                MessageBoxImage.Error);

            return null;
        }
    }

    /// <summary>
    /// Lists the table names reported by the provider's "Tables" schema collection. On any error
    /// the names read so far are returned, possibly none, so the result is never null.
    /// </summary>
    public static List<string> QuerySchema(string connectionstring = "")
    {
        if (connectionstring.Length == 0)
            connectionstring = Settings.Default.ProjectConnectionString;
        List<string> items = new List<string>();
        using (OleDbConnection conn = new OleDbConnection(connectionstring))
        {
            try
            {

                conn.Open();
                DataTable schemaTable = conn.GetSchema("Tables");

                foreach (DataRow row in schemaTable.Rows)
                {


                    var tablename = row["TABLE_NAME"].ToString();
                    items.Add(tablename);
                }

                conn.Close();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error: " + ex.Message, false);
            }
        }

        return items;
    }

    /// <summary>
    /// Combines the three parts, e.g. 3, 1 and 2 give "3.1.2". Each part catches its own errors, so
    /// a failure shows as "-1.0.0" rather than reaching this catch.
    /// </summary>
    public static string GetProVersionString()
    {
        try
        {
            var major = GetProVersionMajor();
            var minor = GetProVersionMinor();
            var micro = GetProVersionMicro();

            return $"{major}.{minor}.{micro}";
        }
        catch (Exception)
        {
            return "ArcGIS Pro version was not able to be obtained.";
        }
    }

    public static int GetProVersionMajor()
    {
        try
        {
            // Reads the file version of the process's entry assembly, which is the host executable
            // and not this library's assembly. If that lookup throws, for example because
            // GetEntryAssembly returns null, the method returns -1.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            return versionInfo.ProductMajorPart;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public static int GetProVersionMinor()
    {
        try
        {
            // Returns 0 on failure, unlike GetProVersionMajor, which returns -1.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            return versionInfo.ProductMinorPart;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public static int GetProVersionMicro()
    {
        try
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            return versionInfo.ProductBuildPart;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public static double GetTileWidth(long lScale, double dMatchLine, double dDataFrameWidth, double dunitConvert = 12)
    {
        try
        {
            double lineWidth = dDataFrameWidth - (dMatchLine * 2);

            return (lScale / dunitConvert) * lineWidth;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    /// <summary>
    /// Same scaling as GetTileWidth without the match line margins, e.g. scale 1200, frame height 8
    /// and the default 12 give 100 * 8 = 800.
    /// </summary>
    public static double GetLineHeight(long lScale, double dDataFrameHeight, double dunitConvert = 12)
    {
        try
        {
            return (lScale / dunitConvert) * dDataFrameHeight;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public static FeatureLayer FindLayerByName(Map map, string layerName)
    {
        var lname = layerName;
        try
        {
            // The flattened list includes feature layers nested in group layers. The name match
            // ignores case, and when several layers share a name the first in list order is
            // returned.
            FeatureLayer layer = map.GetLayersAsFlattenedList().OfType<FeatureLayer>()
                .Where(l => l.Name.Equals(layerName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (layer != null) return layer;
            Globals.ProgressBox.WriteLine("Did dot find a feature layer Name " + lname, false);
            return null;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error getting layer by Name. (" + lname + "):\n\n" + ex.Message, false);
        }

        return null;
    }

    public static StandaloneTable FindStandaloneTableByName(Map map, string layerName)
    {
        var lname = layerName;
        try
        {
            // Unlike FindLayerByName, this matches names case-sensitively and searches only the
            // map's top-level standalone tables, not those inside groups.
            StandaloneTable layer =
                map.StandaloneTables.Where(l => l.Name == layerName).FirstOrDefault();
            if (layer != null) return layer;
            Globals.ProgressBox.WriteLine("Did dot find a standalone table named " + lname, false);
            return null;
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error getting layer by Name. (" + lname + "):\n\n" + ex.Message, false);
        }

        return null;
    }

    /// <summary>
    /// Searches the flattened list of standalone tables, so tables in groups are found, and matches
    /// case-sensitively. It returns null with a different log message when the lookup throws, when
    /// no table has the name, or when the table cannot be opened.
    /// </summary>
    public static async Task<Table> FindTableByName(Map pMap, string tableName)
    {
        var tn = tableName;
        StandaloneTable satable = null;
        try
        {
            satable = pMap.GetStandaloneTablesAsFlattenedList().FirstOrDefault(tbl => tbl.Name == tn);
        }
        catch (Exception ex)
        {
            Globals.ProgressBox.WriteLine("Error getting standalone table by Name.  " + ex.Message, false);
            return null;
        }

        if (satable != null)
        {
            Table tbl = null;
            // ArcGIS Pro requires GetTable to run on the main CIM thread, which QueuedTask.Run
            // provides. The await ensures tbl has been assigned before it is checked.
            await QueuedTask.Run(() =>
            {
                try
                {
                    tbl = satable.GetTable();
                }
                catch
                {
                    Globals.ProgressBox.WriteLine("Error getting table: " + tn, false);
                }
            });
            if (tbl != null) return tbl;
            Globals.ProgressBox.WriteLine("Did dot find a table named " + tn, false);
            return null;
        }

        Globals.ProgressBox.WriteLine("Did dot find a standalone table named " + tn + ".", false);
        return null;

    }

    public static ObservableCollection<LightningProject> LoadProjects(string ConnectionString)
    {
        try
        {
            // If the query fails, QueryDataTable returns null, the loop below throws, and the
            // catch at the end makes the whole method return null.
            DataTable dr = QueryDataTable("SELECT * FROM [Project] Order By [Name]", ConnectionString);
            ObservableCollection<LightningProject> projects = new ObservableCollection<LightningProject>();
            foreach (DataRow row in dr.Rows)
            {
                // Defaults used when a column is DBNull, so a missing value gives -1 for the id,
                // true for Active and the default station format.
                int id = -1;
                String name = "";
                var descr = "";
                var act = true;
                var LUsed = false;
                var projPath = "";
                var lid = "";
                var ffn = "";
                var projfile = "";
                var projid = 0;
                var projectionName = "";
                var projDesc = "";
                var projDatum = "";
                var projparam = "";
                var tempPath = "";
                var mx = "";
                var tp = "";
                var un = 0;
                var sf = "";
                var mf = "";
                var fmt = "###0+00";
                // int.Parse throws on non-numeric text. A single bad row, or a missing column,
                // makes the whole load return null with nothing logged.
                if (row["ProjID"] is not DBNull) id = int.Parse(row["ProjID"].ToString());
                if (row["Name"] is not DBNull) name = row["Name"].ToString();
                if (row["Description"] is not DBNull) descr = row["Description"].ToString();
                if (row["Active"] is not DBNull) act = boolfromstr(row["Active"].ToString());
                if (row["LastUsed"] is not DBNull) LUsed = boolfromstr(row["LastUsed"].ToString());
                // The local names do not always match their columns; for example the MDBFile
                // column goes through lid and GDBPath through projfile. In each case the value
                // ends up in the property of the same name as the column.
                if (row["Path"] is not DBNull) projPath = row["Path"].ToString();
                if (row["MDBFile"] is not DBNull) lid = row["MDBFile"].ToString();
                if (row["FileNameFormat"] is not DBNull) ffn = row["FileNameFormat"].ToString();
                if (row["Projection_No"] is not DBNull) projid = int.Parse(row["Projection_No"].ToString());
                if (row["Projection_FileName"] is not DBNull) projectionName = row["Projection_FileName"].ToString();
                if (row["Projection_Desc"] is not DBNull) projDesc = row["Projection_Desc"].ToString();
                if (row["Projection_Datum"] is not DBNull) projDatum = row["Projection_Datum"].ToString();
                if (row["Projection_Param"] is not DBNull) projparam = row["Projection_Param"].ToString();
                if (row["GDBPath"] is not DBNull) projfile = row["GDBPath"].ToString();
                if (row["SDEPath"] is not DBNull) tempPath = row["SDEPath"].ToString();
                if (row["MXD"] is not DBNull) mx = row["MXD"].ToString();
                if (row["TemplatePath"] is not DBNull) tp = row["TemplatePath"].ToString();
                if (row["StyleFile"] is not DBNull) sf = row["StyleFile"].ToString();
                if (row["MapFrame"] is not DBNull) mf = row["MapFrame"].ToString();
                if (row["Units"] is not DBNull) un = int.Parse(row["Units"].ToString());
                if (row["StationFormat"] is not DBNull) fmt = row["StationFormat"].ToString();

                var temp = new LightningProject(true)
                {
                    ProjID = id,
                    ProjectName = name,
                    ProjectDescription = descr,
                    Active = act,
                    LastUsed = LUsed,
                    ProjectPath = projPath,
                    MDBFile = lid,
                    FileNameFormat = ffn,
                    ProjectionNo = projid,
                    Projection = projectionName,
                    ProjectionDesc = projDesc,
                    ProjectionDatum = projDatum,
                    ProjectionXML = projparam,
                    SDEPath = tempPath,
                    GDBPath = projfile,
                    StyleName = sf,
                    MXD = mx,
                    MapFrame = mf,
                    TemplatePath = tp,
                    iUnits = un,
                    StationFormat = fmt
                };
                projects.Add(temp);
            }

            return projects;
        }
        catch (Exception)
        {

        }

        return null;
    }



    public static ObservableCollection<Group> LoadGroups(int AID)
    {
        try
        {
            ObservableCollection<Group> LocGroupList = new ObservableCollection<Group>();

            // AID is an int, so it is inserted into the SQL as a plain number. Rows without a
            // group name are excluded, and the newest GroupID comes first.
            string strGroupSQL = $"SELECT * FROM [Group] WHERE [AID] = {AID} AND [Gr_Name] IS NOT NULL " +
                                 "ORDER BY [GROUPID] DESC";

            DataTable dtGroups = QueryDataTable(strGroupSQL);

            // If QueryDataTable returned null, reading Rows throws here, and the outer catch shows
            // a message box and returns null.
            foreach (DataRow dr in dtGroups.Rows)
            {
                Group sGroup = new Group();
                // The per-row catch drops a row whose values cannot be converted, such as a
                // Date_Created that is not a DateTime or a GR_Type that is not stored as an Int32;
                // the other groups still load.
                try
                {
                    if (dr["Gr_Name"] is not DBNull)
                        sGroup.ThisGroupName = dr["Gr_Name"].ToString();
                    if (dr["GroupID"] is not DBNull)
                        sGroup.GroupID = Convert.ToInt32(dr["GroupID"]);
                    if (dr["Scale"] is not DBNull)
                        sGroup.GroupScale = Convert.ToInt32(dr["Scale"]);
                    if (dr["SheetLength"] is not DBNull)
                        sGroup.LinearUnitsPerSheet = Convert.ToDouble(dr["SheetLength"]);
                    if (dr["AID"] is not DBNull)
                        sGroup.AID = Convert.ToInt32(dr["AID"]);
                    if (dr["CreatedBy"] is not DBNull)
                        sGroup.CreatedBy = dr["CreatedBy"].ToString();
                    if (dr["Date_Created"] is not DBNull)
                        sGroup.DateCreated = (DateTime)dr["Date_Created"];
                    if (dr["LastUsed"] is not DBNull)
                        sGroup.LastUsed = Convert.ToBoolean(dr["LastUsed"]);
                    if (dr["FormatFileName"] is not DBNull)
                        sGroup.FormatFileName = dr["FormatFileName"].ToString();
                    if (dr["PageRange"] is not DBNull)
                        sGroup.PageRange = dr["PageRange"].ToString();
                    if (dr["LeftRight"] is not DBNull)
                        sGroup.LeftToRight = Convert.ToBoolean(dr["LeftRight"]);
                    if (dr["GR_Type"] is not DBNull)
                    {
                        // Each type from 0 to 2 gets its own enum value and brush colour. Any
                        // other number leaves GTYPE and brush at whatever the Group constructor
                        // set.
                        int GT = (int)dr["GR_Type"];
                        switch (GT)
                        {
                            case 0:
                                sGroup.GTYPE = Globals.GroupType.HorizontalGroup;
                                sGroup.brush = new SolidColorBrush(Colors.Black);
                                break;
                            case 1:
                                sGroup.GTYPE = Globals.GroupType.SlopeGroup;
                                sGroup.brush = new SolidColorBrush(Colors.Blue);
                                break;
                            case 2:
                                sGroup.GTYPE = Globals.GroupType.EquationGroup;
                                sGroup.brush = new SolidColorBrush(Colors.Red);
                                break;
                        }
                    }

                    LocGroupList.Add(sGroup);
                }
                catch (Exception)
                {

                }
            }


            return LocGroupList;
        }
        catch (Exception e)
        {
            MessageBox.Show("There was an error loading sheet groups. " + e.Message, "Lightning NexGen",
                MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
        }

        return null;
    }

    public static ObservableCollection<Surface> LoadSurfaces(int AID, ObservableCollection<Surface> SurfaceList)
    {
        try
        {
            // The incoming collection is replaced, not filled, so the caller's collection is left
            // untouched; only the returned collection holds the loaded surfaces.
            SurfaceList = new ObservableCollection<Surface>();
            string strSurfaceSQL = $"SELECT * FROM [Surface] WHERE [AID] = {AID}";
            DataTable dtFile = QueryDataTable(strSurfaceSQL);
            foreach (DataRow dr2 in dtFile.Rows)
            {
                Surface sSurface = new Surface(true)
                {
                    AID = AID
                };


                if (dr2["Name"] is not DBNull)
                    sSurface.SurfaceName = dr2["Name"].ToString();

                // These direct casts require the column to be stored as exactly Int32 or Boolean.
                // There is no per-row catch, so one mismatched value ends the whole load, which
                // logs the error and returns null.
                if (dr2["SID"] is not DBNull)
                    sSurface.SID = (int)dr2["SID"];

                if (dr2["Type"] is not DBNull)
                    sSurface.Type = Convert.ToInt32(dr2["Type"]);

                if (dr2["GraphType"] is not DBNull)
                    sSurface.GraphType = GetLNXGraphTypeFromInt((int)dr2["GraphType"]);

                if (dr2["Priority"] is not DBNull)
                    sSurface.Priority = (int)dr2["Priority"];

                if (dr2["BarWidth"] is not DBNull)
                    sSurface.BarWidth = Convert.ToDouble(dr2["BarWidth"]);
                if (dr2["BarInterval"] is not DBNull)
                    sSurface.BarInterval = Convert.ToDouble(dr2["BarInterval"]);

                if (dr2["Label"] is not DBNull)
                    sSurface.Label = (bool)dr2["Label"];

                if (dr2["LabelTextStyle"] is not DBNull)
                    sSurface.TSYMID = (int)dr2["LabelTextStyle"];


                if (dr2["FT_Table"] is not DBNull)
                    sSurface.FT_Table = dr2["FT_Table"].ToString();

                if (dr2["FT_FieldName"] is not DBNull)
                    sSurface.FT_Field = dr2["FT_FieldName"].ToString();

                if (dr2["GenLine"] is not DBNull)

                    sSurface.DrawInProfile = (bool)dr2["GenLine"];

                if (dr2["SymbolKey"] is not DBNull)
                    sSurface.SymbolKey = dr2["SymbolKey"].ToString();

                if (dr2["LabelAngle"] is not DBNull)
                    sSurface.LabelAngle = (int)dr2["LabelAngle"];

                if (dr2["ConnectBetweenSheets"] is not DBNull)

                    sSurface.ConnectBetweenSheets = (bool)dr2["ConnectBetweenSheets"];


                // EqualInterval is true only for a positive bar interval, e.g. 5 gives true, while
                // 0, a negative value or DBNull gives false.
                if (dr2["BarInterval"] is not DBNull)
                {
                    if (sSurface.BarInterval > 0)
                    {
                        sSurface.EqualInterval = true;
                        sSurface.BarInterval = Convert.ToDouble(dr2["BarInterval"]);
                    }
                    else
                        sSurface.EqualInterval = false;
                }
                else
                    sSurface.EqualInterval = false;


                // Graph feature surfaces read their points from SurfDef by SID only when FT_Table
                // is empty. Otherwise they read the named table, limited to this AID and to rows
                // whose Active is not zero, and use FT_Field as the value column. All other
                // surface types use SurfDef with the Elevation column and pass true.
                if (sSurface.Type == (int)Globals.SurfaceType.GraphFeature)
                {
                    if (sSurface.FT_Table == "")
                    {
                        DataTable FileTableValues = QueryDataTable($"SELECT * FROM [SurfDef] WHERE [SID] = {sSurface.SID} ORDER BY [Station]");
                        // SurfaceDef is assigned only when rows exist, so a surface with no
                        // definition rows keeps whatever the Surface constructor set.
                        if (FileTableValues.Rows.Count > 0)
                            sSurface.SurfaceDef = LoadSurfDefData(FileTableValues, "Elevation", sSurface, false);
                    }
                    else
                    {
                        DataTable FileTableValues = QueryDataTable($"SELECT * FROM [{sSurface.FT_Table}] WHERE [AID] = {AID} AND [Active] <> 0 ORDER BY [Station]");
                        if (FileTableValues.Rows.Count > 0)
                            sSurface.SurfaceDef = LoadSurfDefData(FileTableValues, sSurface.FT_Field, sSurface, false);
                    }
                }
                else
                {
                    DataTable FileTableValues = QueryDataTable($"SELECT * FROM [SurfDef] WHERE [SID] = {sSurface.SID} ORDER BY [Station]");
                    if (FileTableValues.Rows.Count > 0)
                        sSurface.SurfaceDef = LoadSurfDefData(FileTableValues, "Elevation", sSurface, true);
                }


                // The features are loaded after all the columns above have been read, since
                // LoadSurfaceFeatures receives the surface itself.
                sSurface.SurfaceFeatures = SurfaceFeature.LoadSurfaceFeatures(sSurface);


                // IsLoading is cleared only after every property and the feature list have been
                // assigned.
                sSurface.IsLoading = false;
                SurfaceList.Add(sSurface);
            }

            return SurfaceList;
        }
        catch (Exception e)
        {
            Globals.ProgressBox.WriteLine("Error collecting Surface information: " + e.Message, false);
        }

        return null;
    }

}
