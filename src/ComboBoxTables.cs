/*
 * Turns a layout's element names into column names. When a table is selected, each element of
 * TheLayout qualifies if its name has four dot-separated parts and contains both the selected text
 * and ".Header". Each qualifying name contributes what is left after removing ".Header" and the
 * "table." prefix. The results are appended to this same box's items, which are not cleared first.
 * Nothing happens until TheLayout is set, and the handler swallows any exception.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using ArcGIS.Desktop.Layouts;
using System.Collections.Generic;
using System.Linq;
using System;

namespace LightningNexGen
{
    public class ComboBoxTables : ComboBoxEdit
    {
        public ucCrossingLayer uc { get; set; }
        public Layout TheLayout { get; set; }
        public ComboBoxTables() : base()
        {
            this.SelectedIndexChanged += ComboBoxTables_SelectedIndexChanged;
        }


        public void ComboBoxTables_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {

            try
            {
                if (TheLayout != null)
                {
                    List<string> fields = GetColumnNames(this.SelectedItem.ToString());
                    foreach (string field in fields)
                    {
                        this.Items.Add(field);
                    }
                }
            }
            catch (Exception)
            {


            }




        }

        private List<string> GetColumnNames(string sTableName)
        {
            try
            {
                List<string> results = new List<string>();
                foreach (Element element in TheLayout.Elements)
                {
                    // Example: table "T.Crossings" and element "T.Crossings.Owner.Header" split
                    // into four parts and reduce to "Owner"; the table test is a substring match,
                    // not a prefix match.
                    if ((element.Name.Split(".").Count() == 4) && (element.Name.Contains(sTableName)) && (element.Name.Contains(".Header")))
                    {
                        string HeaderLessName = element.Name.Replace(".Header", "");
                        results.Add(HeaderLessName.Replace(sTableName + ".", ""));
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting LNXTemplate Information  " + ex.Message, false);
            }
            return null;
        }
    }
}
