/*
 * A combo box listing Horizontal, Slope and Equation, filled when constructed and set to its first
 * entry. Choosing an item has no effect beyond the null and empty checks.
 */
using System.Linq;
using ArcGIS.Desktop.Framework.Contracts;

namespace LightningNexGen
{
    internal class SelectStationTypeComboBox : ArcGIS.Desktop.Framework.Contracts.ComboBox
    {
        private bool _isInitialized;

        public SelectStationTypeComboBox()
        {
            UpdateCombo();
        }

        private void UpdateCombo()
        {
            // The flag keeps the three items from being added again if this method runs more than
            // once; a repeat call only reselects the first item.
            if (_isInitialized)
                SelectedItem = ItemCollection.FirstOrDefault();

            if (!_isInitialized)
            {
                Clear();
                Add(new ComboBoxItem("Horizontal"));
                Add(new ComboBoxItem("Slope"));
                Add(new ComboBoxItem("Equation"));
                _isInitialized = true;
            }

            Enabled = true;
            SelectedItem = ItemCollection.FirstOrDefault();
        }

        protected override void OnSelectionChange(ComboBoxItem item)
        {
            if (item == null)
                return;

            if (string.IsNullOrEmpty(item.Text))
                return;
        }
    }
}
