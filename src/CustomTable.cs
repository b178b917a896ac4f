/*
 * Pairs a map table with a layout table and names the route ID and measure fields used to match
 * its rows, plus options for a key column, unique rows and sorting.
 */
using System.Collections.Generic;
using ArcGIS.Core.Data;
using DevExpress.Xpf.Editors;

namespace LightningNexGen
{
	/// <summary>
	/// Store custom table data to access for report writing
	/// </summary>
	public class CustomTable
	{
		public int CTID { get; set; }
    public string MapTableName { get; set; } = "";
		public Table mapTable { get; set; }
 		public string LayoutTableName { get; set; } = "";
    public string RouteIDField { get; set; } = "";
    public string BeginMeasureField { get; set; } = "";
    public string EndMeasureField { get; set; } = "";
    public string RouteEventID { get; set; }  = "";
		public bool Visible { get; set; }
		/// <summary>
		/// ProjID starts at -1, while CTID starts at 0 because it has no initializer.
		/// </summary>
		public int ProjID { get; set; } = -1;
		public bool  AddKeyField { get; set; }
		public string KeyFieldName { get; set; } = "";
		public bool KeyFieldAlphabetic { get; set; }
		public string UniqueFieldName { get; set; } = "";
		public bool UniqueRowsOnly { get; set; } = false;
		public bool SortByField {  get; set; }
		public string SortFieldName { get; set; } = "";
		/// <summary>
		/// Null until assigned.
		/// </summary>
		public List<string> lstFieldMap { get; set; }
	}
}
