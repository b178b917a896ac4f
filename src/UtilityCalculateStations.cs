/*
 * Button that opens the project selection window for the station calculation tool and waits for it
 * to close.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using System;
using System.Windows;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
	internal class UtilityCalculateStations : Button
	{

		protected override void OnClick()
		{
      try   
			{

				wndSelectProject frmProj = new() 
					{ 
						SentFromTool = SelectAlignmentSenderType.CalculateStationTool,
					WindowStartupLocation = WindowStartupLocation.CenterScreen
					};

				frmProj.ShowDialog();


			    }
			catch (Exception ex) 
			{
				Globals.ProgressBox.WriteLine(ex.Message);
			}
      // Runs after the dialog closes or fails, so the button is re-enabled either way.
      this.Enabled = true;
    }
	}
}
