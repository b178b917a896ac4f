/*
 * Clicking removes the selected entry from uc.lstbxDescriptionFields, then resets every CheckEdit
 * in the entry that is now last, unchecking and enabling each one. Nothing happens when the list
 * is missing or has no selection, and errors are shown in a message box.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using ArcGIS.Desktop.Mapping;
using System.Windows.Controls;
using System;

namespace LightningNexGen
{
    public class RemoveFieldButton : System.Windows.Controls.Button
    {
        public ucCrossingLayer uc { get; set; }
        public RemoveFieldButton() : base()
        {
            this.Click += Me_Click;

        }
        private void Me_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (uc.lstbxDescriptionFields != null)
                {
                    if (uc.lstbxDescriptionFields.SelectedIndex > -1)
                    {
                        uc.lstbxDescriptionFields.Items.Remove(uc.lstbxDescriptionFields.SelectedItem);
                        int n = 0;
                        foreach (ListBoxItem item in uc.lstbxDescriptionFields.Items)
                        {
                            // n counts items in order, so only the final item matches; with three
                            // items left, n reaches 2 on the last one. An emptied list skips the
                            // loop.
                            if (n == uc.lstbxDescriptionFields.Items.Count - 1)
                            {
                                // Expects each item's Content to be a StackPanel of StackPanels
                                // holding the controls; any other layout throws and ends in the
                                // message box.
                                foreach (StackPanel pnl in ((item.Content as StackPanel).Children))
                                {
                                    foreach (UIElement span in (pnl as StackPanel).Children)
                                    {
                                        if (span is CheckEdit)
                                        {
                                            CheckEdit chk = (CheckEdit)span;
                                            chk.IsChecked = false;
                                            chk.IsEnabled = true;
                                        }
                                    }
                                }

                            }
                            n = n + 1;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
