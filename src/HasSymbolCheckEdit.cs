/*
 * Routes both Checked and Unchecked to one shared handler whose body is empty; the uc property
 * links the box to its crossing-layer control.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using DevExpress.Xpf.WindowsUI;

namespace LightningNexGen
{
    public class HasSymbolCheckEdit : CheckEdit
    {
        public ucCrossingLayer uc { get; set; }
        public HasSymbolCheckEdit() : base()
        {
            this.Checked += HasSymbolCheckEdit_CheckedOrUncecked;
            this.Unchecked += HasSymbolCheckEdit_CheckedOrUncecked;
        }

        private void HasSymbolCheckEdit_CheckedOrUncecked(object sender, RoutedEventArgs e)
        {
        }
    }
}
