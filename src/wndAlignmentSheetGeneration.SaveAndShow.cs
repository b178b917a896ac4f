/*
 * Part of the alignment sheet generation window that holds its show and redraw entry points and
 * some shared fields. ShowForm displays the window without blocking the caller. DrawTiles redraws
 * the generated tiles by calling the same handler as the draw button, but only once the tile grid
 * has a data source. Failures in DrawTiles go to the shared trace logger instead of reaching the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.XtraEditors;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Drawing.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using app = ArcGIS.Desktop.Framework.FrameworkApplication;
using gView = ArcGIS.Desktop.Mapping.GraphicsLayer;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Interop;
using Application = System.Windows.Application;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.VisualBasic;
using System.Security.Policy;
using System.Windows.Shapes;
using ZALVITROLicenseManagement;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.ListView;

namespace LightningNexGen
{
	public partial class wndAlignmentSheetGeneration : ThemedWindow
	{
		#region Once per app startup events

		private bool SpacingValueChanging = false;

		public TileGeneration ShtGen;

		public double dBeginMilePost;
		
		/// <summary>
		/// Win32 values as used with GetWindowLong and SetWindowLong: GWL_STYLE selects the window
		/// style value, and WS_SYSMENU is the style bit for the title-bar system menu (icon and
		/// close box).
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_SYSMENU = 0x80000;

		private double lblElevationWidth;
		private double lblElevationHeight;

		private bool bLinearUnitsDirty;
		private bool bMatchLineWidthDirty;

		#endregion

		/// <summary>
		/// Ignores the Save argument and returns true every time, so callers always see the save as
		/// accepted.
		/// </summary>
		public bool SaveChanges(bool Save)
		{
			return true;
		}

		#region Miscellaneous Events

		public void ShowForm()
		{
			// Any exception from Show is swallowed, so a failed show leaves the window hidden with
			// no message or log entry.
			try
			{
				this.Show();
			}
			catch { }
		}

		#region resize sheets

		private void cboResizeIncrement_SelectedIndexChanged(object sender, EventArgs e)
		{
		}
		#endregion

		#region Generating tiles
		public void DrawTiles()
		{ 
			try
			{
				// With no data source there are no generated tiles, so nothing is drawn. With one,
				// the draw button's click handler runs with this window as sender and null event
				// arguments.
				if (tblTiles.ItemsSource != null)
				{
					cmdDrawTilesGenerated_Click(this, null);
				}

			}
			catch (Exception ex)
			{
				// The null-conditional chain covers GetCurrentMethod or DeclaringType returning
				// null, and the method name is passed as a fixed string.
				LightningNexGen.Globals.TraceException(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType?.Name,
					"DrawTiles",
					ex);
			}
		}
		private void chkViewEachTile_CheckedChanged(object sender, EventArgs e)
		{
		}

		private void chkUseMs_CheckedChanged(object sender, EventArgs e)
		{
			try
			{
			}
			catch ( Exception ex )
			{
				LightningNexGen.Globals.TraceException ( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name,
					System.Reflection.MethodBase.GetCurrentMethod().Name,
							ex );
			}
		}
		#endregion

		#region Symbols
		#region Symbols Event Delegates

		#endregion Symbols Event Delegates

		#region Point, Line, Polygon Symbol List Events

		private void lstbxLSYM_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void lstbxPSYM_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void lstbxPGONSYM_SelectedIndexChanged(object sender, EventArgs e)
		{
		}
		#endregion Point, Line, Polygon Symbol List Events
		#endregion Symbols
	}
	#endregion
}
