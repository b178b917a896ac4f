using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Core;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using ArcGIS.Core.CIM;
using ADODB;

namespace LightningNexGen
{
    internal class AboutButton : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            string stProVersionInfo = GlobalFunctions.GetProVersionString();
            
            // The version setting and the revision string are joined with no separator, so any
            // spacing has to come from the revision string itself.
            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"Lightning NexGen v. {Properties.Settings.Default.VersionString}{Globals.sRevisonString} for ArcGIS Pro {stProVersionInfo}" + "\n" +
                $"Copyright © JalsaVel, LLC, 2019-{Globals.thisYear}", "About Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
    }
}
