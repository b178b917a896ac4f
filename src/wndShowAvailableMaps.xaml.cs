using System.Windows;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndShowAvailableMaps.xaml
    /// </summary>
    public partial class wndShowAvailableMaps : Window
    {
        public wndShowAvailableMaps()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
