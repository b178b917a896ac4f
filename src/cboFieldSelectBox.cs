/*
 * On a selection change, retitles the enclosing PageViewItem tab with the text of uc.cboLayer in
 * bold 12-point type, but only while a layer is selected there. uc must be set and its parent must
 * be a PageViewItem. Any exception, including a null EditValue, is swallowed without logging.
 */
using System;
using System.Collections.Generic;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    public class cboFieldSelectBox : ComboBoxEdit
    {
        public cboFieldSelectBox()
            : base()
        {
            this.SelectedIndexChanged += new System.Windows.RoutedEventHandler(this.cboFieldSelectionBox_SelectedIndexChanged);
        }
        public ucCrossingLayer uc { get; set; }
        public FeatureLayer pflayer { get; set; }

        private void cboFieldSelectionBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ComboBoxEdit pcboBx = null;

                // The cast throws if uc's parent is another kind of element, which ends the
                // handler in the empty catch.
                PageViewItem ancestor = (PageViewItem)uc.Parent;
                //find layer name or Event layer name / LineID Name in parent content
                TextBlock hdrtext = new TextBlock() { Text = uc.cboLayer.EditValue.ToString() };
                hdrtext.VerticalAlignment = VerticalAlignment.Center;
                hdrtext.FontSize = 12;
                hdrtext.FontWeight = FontWeights.Bold;

                // The header TextBlock is built either way, but the tab keeps its old header when
                // nothing is selected.
                if (uc.cboLayer.SelectedIndex > -1)
                {
                    ancestor.Header = hdrtext;
                }

                if (pcboBx == null)
                {
                    return;
                }
                //we have a feature layer to search for fields
                if (pflayer != null)
                {

                    pcboBx.Items.Clear();
                    List<string> lstFields = GlobalFunctions.populateFieldList(pflayer);
                    foreach (string s in lstFields)
                    {
                        pcboBx.Items.Add(s);
                    }
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
