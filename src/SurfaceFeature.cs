/*
 * Reads the features placed along one surface of the profile from [SurfaceFeature], ordered by
 * station. Each call returns a new collection that is not kept anywhere. Each column is copied
 * only if it is not null, so missing values keep the defaults: ids -1, SymbolScale 1, empty text
 * and 0 for numbers.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace LightningNexGen
{
  public class SurfaceFeature
  {
    // A feature drawn along a surface in the profile: a row of [SurfaceFeature]
    public int SFID { get; set; } = -1;
    public int SID { get; set; } = -1;
    public double Station { get; set; }
    public double Elevation { get; set; }
    public string Description { get; set; } = "";
    public bool Above { get; set; }
    public double Bump { get; set; }
    public string SymbolKey { get; set; } = "";
    public double SymbolScale { get; set; } = 1;
    public int TSYMID { get; set; } = -1;

    public static ObservableCollection<SurfaceFeature> LoadSurfaceFeatures(Surface surface)
    {
      // A table with no matching rows gives an empty collection, not null.
      ObservableCollection<SurfaceFeature> surfaceFeatures = new ObservableCollection<SurfaceFeature>();

      // Only the surface's SID is used. Each feature's SID is still read from its own row.
      DataTable dtSurfaceFeatures = GlobalFunctions.QueryDataTable($"SELECT * FROM [SurfaceFeature] WHERE [SID] = {surface.SID} ORDER BY [Station]", "");
      foreach (DataRow dr in dtSurfaceFeatures.Rows)
      {
        SurfaceFeature surfaceFeature = new SurfaceFeature();
        if (dr["SFID"] is not DBNull)
          surfaceFeature.SFID = Convert.ToInt32(dr["SFID"]);
        if (dr["SID"] is not DBNull)
          surfaceFeature.SID = Convert.ToInt32(dr["SID"]);
        if (dr["Station"] is not DBNull)
          surfaceFeature.Station = Convert.ToDouble(dr["Station"]);
        if (dr["Elevation"] is not DBNull)
          surfaceFeature.Elevation = Convert.ToDouble(dr["Elevation"]);
        // The Desc column fills Description.
        if (dr["Desc"] is not DBNull)
          surfaceFeature.Description = dr["Desc"].ToString();
        // Convert.ToBoolean accepts a numeric value, where any non-zero value is true, or a text
        // value of "True" or "False".
        if (dr["Above"] is not DBNull)
          surfaceFeature.Above = Convert.ToBoolean(dr["Above"]);
        if (dr["Bump"] is not DBNull)
          surfaceFeature.Bump = Convert.ToDouble(dr["Bump"]);
        if (dr["SymbolKey"] is not DBNull)
          surfaceFeature.SymbolKey = dr["SymbolKey"].ToString();
        // A null SymbolScale keeps a scale of 1, not 0.
        if (dr["SymbolScale"] is not DBNull)
          surfaceFeature.SymbolScale = Convert.ToDouble(dr["SymbolScale"]);
        // A null TSYMID stays -1.
        if (dr["TSYMID"] is not DBNull)
          surfaceFeature.TSYMID = Convert.ToInt32(dr["TSYMID"]);
        surfaceFeatures.Add(surfaceFeature);
      }

      return surfaceFeatures;
    }
  }
}
