/*
 * Button that opens the new-template window, modeless and centred on the main window.
 */
using System.Windows;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen;

internal class NewTemplate : Button
{
    protected override void OnClick()
    {
        var newTemp = new wndNewTemplate();
        newTemp.Owner = Application.Current.MainWindow;
        newTemp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        newTemp.Show();
    }
}
