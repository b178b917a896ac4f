/*
 * A themed dialog that lists symbol style items and lets the user pick one. On load it applies the
 * SymbolBox template to the list. The button stores the chosen item in selectedSymbol and closes
 * the window, so the caller reads selectedSymbol after the window has closed, where null means
 * nothing was picked.
 */
using ArcGIS.Desktop.Mapping;
using System.Windows;
using System.Windows.Controls;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndSymbolPicker.xaml
    /// </summary>
    public partial class wndSymbolPicker : DevExpress.Xpf.Core.ThemedWindow
    {
        public ArcGIS.Desktop.Mapping.SymbolStyleItem selectedSymbol { get; set; } 

        public wndSymbolPicker()
        {
            InitializeComponent();
            this.Icon = GlobalFunctions.ToImageSource(LightningNexGen.Properties.Resources.Lightning_Icon);
            this.Loaded += thisLoaded;
        }

        private void thisLoaded(object sender, RoutedEventArgs e)
        {
            lstbxSymbols.ItemTemplate = (DataTemplate)TryFindResource("SymbolBox");
            lstbxSymbols.ItemsSource = lstbxSymbols.ItemsSource;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the click does nothing and the window stays open; the as cast
            // gives null for any item that is not a SymbolStyleItem.
            if (lstbxSymbols.SelectedItem != null)
            {
                selectedSymbol = lstbxSymbols.SelectedItem as ArcGIS.Desktop.Mapping.SymbolStyleItem;
                this.Close();
            }
        }
    }

}
