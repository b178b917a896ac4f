/*
 * A small menu window for the code tools. One button opens the project codes window as a modal
 * dialog owned by this window. Another opens the project selection window without blocking, marked
 * as coming from the import-codes tool. The constructor wires the click handlers.
 */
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
            cmdProjectCodes.Click += cmdProjectCodes_Click;
            cmdImportCodes.Click += cmdImportCodes_Click;
        }

        private void cmdProjectCodes_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the codes window closes, and mainform gives that window a
            // reference back to this one.
            wndCodes wnd = new wndCodes { mainform = this, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            wnd.ShowDialog();
        }

        private void cmdImportCodes_Click(object sender, RoutedEventArgs e)
        {
            // Show is modeless, so this window stays usable while a project is picked.
            wndSelectProject wnd = new wndSelectProject { SentFromTool = Globals.SelectAlignmentSenderType.ImportCodesTool, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            wnd.Show();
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
