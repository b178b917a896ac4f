/*
 * Stores the name of the feature layer selected in the Contents pane as the route layer setting,
 * which the alignment tool later uses to find the layer by name. It requires an active 2D map view
 * and exactly one selected layer, and that layer must be a feature layer. Each failed check shows
 * a message and leaves the setting unchanged.
 */
using System;
using System.Linq;
using System.Windows;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
    internal class SetRouteLayer : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            try
            {
                if (MapView.Active == null || MapView.Active.ViewingMode != MapViewingMode.Map)
                {
                    MessageBox.Show("An active 2D MapView is required to use this tool.", "Lightning NexGen");
                    return;
                }

                if (MapView.Active.GetSelectedLayers().Count != 1)
                {
                    MessageBox.Show("You have " + MapView.Active.GetSelectedLayers().Count.ToString() + " layers selected.  You must have 1 selected feature layer selected in the Contents pane. Your Route Layer has not been set.", "Lightning NexGen");
                    return;
                }

                // The as cast yields null for a group, raster or other non-feature layer, and the
                // next check turns that into a message.
                FeatureLayer layer = MapView.Active.GetSelectedLayers().First() as FeatureLayer;
                if (layer == null)
                {
                    MessageBox.Show("One feature layer must be selected in the Contents pane.", "Lightning NexGen");
                    return;
                }

                LightningNexGen.Properties.Settings.Default.RouteLayerName = layer.Name;
                LightningNexGen.Properties.Settings.Default.Save();

                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Your Route Layer has been set to " + LightningNexGen.Properties.Settings.Default.RouteLayerName + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred.  " + ex.Message, "Lightning NexGen");
            }
        }
    }
}
