/*
 * Holds the stations, mileposts, elevations, angles, outline and layout element of one sheet as
 * plain get/set properties, with no logic or checks of its own.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
  public class Tile
  {
    // One sheet (tile) of a page group: a [Sheet] row and the extent it cuts from the route
    public Tile() { }

    /// <summary>
    /// Sets only IsLoading. Every other property keeps its initial value, so the caller must fill
    /// in the stations, the geometry and the names.
    /// </summary>
    public Tile(bool isLoading)
    {
      IsLoading = isLoading;
    }

    public bool IsLoading { get; set; }
    /// <summary>
    /// Starts at -1 rather than 0, so a tile that has not yet been given a sheet row id can be told
    /// apart from one whose id really is 0.
    /// </summary>
    public int SID { get; set; } = -1;
    public int iPage { get; set; }
    public string iPageNumber { get; set; } = "";
    public double dBeginStation { get; set; }
    public double dEndStation { get; set; }
    public double dBeginSlopeStation { get; set; }
    public double dEndSlopeStation { get; set; }
    public double dBeginEquationStation { get; set; }
    public double dEndEquationStation { get; set; }
    public int iBeginMP { get; set; }
    public int iEndMP { get; set; }
    public double dBeginPlusFootage { get; set; }
    public double dEndPlusFootage { get; set; }
    public double dMinimumZ { get; set; }
    public double dMaximumZ { get; set; }
    public double dElevationRange { get; set; }
    public double dRotationAngle { get; set; }
    public double dMatchLineWidth { get; set; }
    public double dEngineerMatchLineWidth { get; set; }
    public double EntryAngle { get; set; }
    public double ExitAngle { get; set; }
    /// <summary>
    /// Stays null until assigned, as do TileElement and the other reference-typed members. The
    /// class never builds or checks the polygon itself.
    /// </summary>
    public Polygon pPolygon { get; set; }
    public Coordinate2D CoordsLeft { get; set; }
    public Coordinate2D CoordsRight { get; set; }
    /// <summary>
    /// Every string property starts as an empty string rather than null, so reading one before it
    /// is set gives "".
    /// </summary>
    public string sFileName { get; set; } = "";
    public string sDrawingName { get; set; } = "";
    public string sCountyName { get; set; } = "";
    public double Length2D { get; set; }
    public double Length3D { get; set; }
    public double dRatio { get; set; }
    public bool bSplit { get; set; }
    public GraphicElement TileElement { get; set; }
    public int lScale { get; set; }
  }
}
