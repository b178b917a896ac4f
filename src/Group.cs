/*
 * Carries what one page group needs: its tiles, scale, sheet length, route polylines, data frame
 * and match line sizes, county lookup names, surfaces, layout page and export file names. Values
 * set to -1 mark ones not yet chosen, and the collections and geometries start null, so callers
 * must assign them before use.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
	public class Group
	{
		// Class to store information about Page Groups and Aligment Sheet File Export options
		public bool bIgnoreHooks { get; set; }
		public bool bOneTile { get; set; }
		public int GroupID { get; set; } = -1;
		public ObservableCollection<Tile> pTiles { get; set; }
		public string ThisGroupName { get; set; } = "";
		public int GroupScale { get; set; } = -1;
		public double LinearUnitsPerSheet { get; set; } = -1;
		/// <summary>
		/// One polyline each for the horizontal, slope and equation routes, plus the route line
		/// itself.
		/// </summary>
		public Polyline pRouteHorizontal { get; set; }
		public Polyline pRouteSlope { get; set; }
		public Polyline pRouteEquation { get; set; }
		public Polyline pRouteLine { get; set; }
		public int AID { get; set; } = -1;
		public string CreatedBy { get; set; } = "";
		/// <summary>
		/// DateCreated has no initializer, so it is DateTime.MinValue until set.
		/// </summary>
		public DateTime DateCreated { get; set; }
		public string PageRange { get; set; } = "";
		public string PIPELINEID { get; set; } = "";
		public int iLastTile { get; set; } = -1;
		public bool LastUsed { get; set; }
		public double dDataFrameWidth { get; set; }
		public double dDataFrameHeight { get; set; }
		public double dMatchLineWidth { get; set; }
		public Envelope EnvMap { get; set; }
		public string sCountyLayerName { get; set; } = "";
		public string sCountyFieldName { get; set; } = "";
		public string sStateFieldName { get; set; } = "";

		public CIMPage page { get; set; }
		public List<Surface> lstSurfaces { get; set; }
		public double dCorridorBuffer { get; set; }
		public string FormatFileName { get; set; } = "";
		public bool LeftToRight { get; set; } = true;
		public string MergedFileName { get; set; } = "";

    public double ProfileHorzontalSpacing { get; set; } = -1;
    public double ResizeIncrement { get; set; }
    public bool REGENERATE { get; set; }
    public AlignmentType ATYPE { get; set; }
    public GroupType GTYPE { get; set; }
    /// <summary>
    /// Unit defaults to feet when a group is created.
    /// </summary>
    public LinearUnit Unit { get; set; } = LinearUnit.Feet;
    /// <summary>
    /// Holds a reference to one tile, null until assigned.
    /// </summary>
    public Tile pTileToSplit { get; set; }
    public SolidColorBrush brush {  get; set; }

  }
}
