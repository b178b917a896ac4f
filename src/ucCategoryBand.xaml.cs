/*
 * Code-behind that only loads this user control's XAML-defined layout.
 */
using System.Windows.Controls;

namespace LightningNexGen
{
    public partial class ucCategoryBand : UserControl
    {
        public ucCategoryBand()
        {
            InitializeComponent();
        }
    }
}
