// Replaces DevExpress.XtraEditors (WinForms): ComboBoxEdit with its Properties.Items list.
namespace DevExpress.XtraEditors
{
    public class ComboBoxEdit : System.Windows.Forms.ComboBox
    {
        public ComboBoxEdit()
        {
            Properties = new Repository.RepositoryItemComboBox(this);
        }

        public Repository.RepositoryItemComboBox Properties { get; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemComboBox
    {
        private readonly ComboBoxEdit owner;

        internal RepositoryItemComboBox(ComboBoxEdit owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns the owner's WinForms Items, not DevExpress's separate ComboBoxItemCollection.
        /// </summary>
        public System.Windows.Forms.ComboBox.ObjectCollection Items
        {
            get { return owner.Items; }
        }
    }
}
