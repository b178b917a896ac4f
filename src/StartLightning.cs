/*
 * Button that checks for an active 2D map, then opens the project selection window marked as sent
 * from the alignment sheet tool.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Windows;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
	internal class StartLightningPro : Button
	{
		
		protected override void OnClick()
		{
			try
			{
				// The null test comes first so Map is never read from a missing view; views of
				// other map types, such as scenes, are turned away.
				if (MapView.Active == null || MapView.Active.Map.MapType != ArcGIS.Core.CIM.MapType.Map)
				{
					ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("An active 2D Map tab is required to use this tool.", "Lightning NexGen");
					return;
				}

				wndSelectProject frmWin = new() { SentFromTool = SelectAlignmentSenderType.AlignmentSheetTool };
				frmWin.Owner = Application.Current.MainWindow;
				frmWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				// Show is modeless, so the click returns while the window stays open above the
				// main window.
				frmWin.Show();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error showing main form: " + ex.Message + ".");
			}
		}
	}
}
