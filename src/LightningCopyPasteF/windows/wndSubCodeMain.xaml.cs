using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndSubCodeMain.xaml
    /// </summary>
    public partial class wndSubCodeMain : Window
    {
        

        public wndSubCodeMain()
        {
            InitializeComponent();

            cmdClose.Click += cmdClose_Click;
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
