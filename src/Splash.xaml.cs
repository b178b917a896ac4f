using System.Windows;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        public Splash()
        {
            // Loads Splash.xaml; named elements stay null until this call runs.
            InitializeComponent();
        }

    }
}
