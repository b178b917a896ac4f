/*
 * A WPF window with no logic of its own; its constructor only loads the XAML-defined layout.
 */
using ArcGIS.Desktop.Layouts;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndPleaseWait.xaml
    /// </summary>
    public partial class wndPleaseWait : System.Windows.Window
    {
        public wndPleaseWait()
        {
            // The window's XAML-declared controls exist only after this call returns.
            InitializeComponent();

        }
    }
}
