/*
 * Clicking loads the field names of the layer chosen in uc.cboLayer, sorted, into the
 * crossing-layer control through GlobalFunctions.LoadFields. Nothing happens with no layer chosen,
 * no layer found or no fields, and exceptions are swallowed.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using ArcGIS.Desktop.Mapping;
using System;

namespace LightningNexGen
{
    public class NewFieldButton : System.Windows.Controls.Button
    {
        public ArcGIS.Desktop.Mapping.Map map { get; set; }
        public ucCrossingLayer uc { get; set; }

        public NewFieldButton() : base()
        {
            this.Click += Me_Click;

        }
        private async void Me_Click(object sender, RoutedEventArgs e)
        {
            string layername = "";
            ArcGIS.Desktop.Mapping.FeatureLayer pSelLayer = null;
            if (uc.cboLayer.SelectedIndex == -1)
            {
                return;
            }
            try
            {

                layername = uc.cboLayer.SelectedItem.ToString();
                pSelLayer = GlobalFunctions.FindLayerByName(map, layername);
                if (pSelLayer != null)
                {

                    System.Collections.Generic.List<string> fields = await GlobalFunctions.populateFieldListAsync(pSelLayer);
                    // A layer with no fields leaves the control untouched instead of calling
                    // LoadFields with an empty list.
                    if (fields.Count > 0)
                    {
                        fields.Sort();
                        GlobalFunctions.LoadFields(uc, "", "", "", false, fields);
                    }
                }
            }
            catch (Exception)
            {


            }




        }
    }
}
