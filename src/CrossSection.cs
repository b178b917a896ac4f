/*
 * Reads one alignment's cross sections and their points from the project database into
 * Globals.CrossSections. It runs one query for the cross sections, ordered by station, and then
 * one more query per cross section for its points, ordered by offset. Null columns leave the
 * defaults: ids stay -1 and numbers stay 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

namespace LightningNexGen
{
  public class CrossSection
  {
    // A cross section at a station: a row of [CrossSect] and its points ([CrossSectDef])
    public int CSID { get; set; } = -1;
    public int AID { get; set; } = -1;
    public double Station { get; set; }
    public ObservableCollection<CrossSectDef> CrossSectDef { get; set; } = new();

    // Loads the cross sections of an alignment into Globals.CrossSections
    public static void LoadCrossSection(int AID)
    {
      // A new collection replaces the old one instead of clearing it, so code that still holds the
      // previous collection keeps the previous items.
      Globals.CrossSections = new ObservableCollection<CrossSection>();

      DataTable dtCrossSections = GlobalFunctions.QueryDataTable($"SELECT * FROM [CrossSect] WHERE [AID] = {AID} ORDER BY [Station]", "");
      foreach (DataRow dr in dtCrossSections.Rows)
      {
        CrossSection crossSection = new CrossSection { AID = AID };
        // If CSID is null it stays -1, and the points query then looks for [CSID] = -1.
        if (dr["CSID"] is not DBNull)
          crossSection.CSID = Convert.ToInt32(dr["CSID"]);
        if (dr["Station"] is not DBNull)
          crossSection.Station = Convert.ToDouble(dr["Station"]);

        // Each point gets this cross section's CSID, not the one in its own row.
        DataTable dtCrossSectDef = GlobalFunctions.QueryDataTable($"SELECT * FROM [CrossSectDef] WHERE [CSID] = {crossSection.CSID} ORDER BY [OFFSET]", "");
        foreach (DataRow drDef in dtCrossSectDef.Rows)
        {
          CrossSectDef crossSectDef = new CrossSectDef { CSID = crossSection.CSID };
          if (drDef["CSDID"] is not DBNull)
            crossSectDef.CSDID = Convert.ToInt32(drDef["CSDID"]);
          if (drDef["OFFSET"] is not DBNull)
            crossSectDef.Offset = Convert.ToDouble(drDef["OFFSET"]);
          if (drDef["ELEVATION"] is not DBNull)
            crossSectDef.Elevation = Convert.ToDouble(drDef["ELEVATION"]);
          crossSection.CrossSectDef.Add(crossSectDef);
        }

        // The cross section is added only after all its points are in place, so each entry in
        // Globals.CrossSections is complete.
        Globals.CrossSections.Add(crossSection);
      }
    }
  }
}
