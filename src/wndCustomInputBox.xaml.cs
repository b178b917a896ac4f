using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace LightningNexGen
{
    public class scantable
    {
        public int ID { get; set; }
        public string TBL { get; set; }
    }
    /// <summary>
    /// Row shape for one code entry; the two collections start empty, so a new instance has
    /// non-null lists unless a caller replaces them.
    /// </summary>
    public class SubCodedata
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public int Column { get; set; }
        public string Attribute { get; set; }
        public string DictionaryName { get; set; }
        public string SelectNames { get; set; }
        public ObservableCollection<CodeName> Dictionary { get; set; } = new ObservableCollection<CodeName>();
        public string Entity { get; set; }
        public string SelectedLayer { get; set; }
        public int DisplayNum { get; set; }
        public ObservableCollection<DisplayCol> Display { get; set; } = new ObservableCollection<DisplayCol>();
        public string Suffix { get; set; }
        public int Length { get; set; }
        public int DecimalPlaces { get; set; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public string DefaultValue { get; set; }
        public bool Required { get; set; }
        public string Format { get; set; }
        public bool AutoGen { get; set; }
        public bool AutoUpdate { get; set; }
        public long ProjID { get; set; }
    }
    public class CodeName
    {
        public string Text { get; set; }
    }
    public class DisplayCol
    {
        public string DisplayOrder { get; set; }
    }

    public class dbLayer
    {
        public int LayerID { get; set; }
        public string LayerValue { get; set; }
    }
    public class dbSymbol
    {
        public int SymID { get; set; }
        public string SymValue { get; set; }
    }
    public class dbscan
    {
        public string ScanValue { get; set; }
    }

    /// <summary>
    /// Interaction logic for wndCustomInputBox.xaml
    /// </summary>
    public partial class wndCustomInputBox : Window
    {
        /// <summary>
        /// Read by the caller after the window closes. It starts false and becomes true only
        /// through the OK path with non-empty input, so closing any other way leaves it false.
        /// </summary>
        public bool DialogResultTrue { get; set; } = false;
        public wndCustomInputBox()
        {
            InitializeComponent();

            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
            // Handles activation of the element named wndNewTextStyleName, which puts the caret in
            // the input box with its text selected so typing replaces it.
            wndNewTextStyleName.Activated += wndNewTextStyleName_Activated;
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            txtInput.KeyDown += txtInput_KeyDown;
        }
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Empty input keeps the dialog open with the result unchanged, but whitespace-only
            // text counts as non-empty and is accepted.
            if (txtInput.Text.ToString().Length == 0)
            {
                return;
            }
            DialogResultTrue = true;
            this.Close();
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResultTrue = false;
            this.Close();
        }
        private void wndNewTextStyleName_Activated(object sender, System.EventArgs e)
        {
            txtInput.Focus();
            txtInput.SelectAll();
        }
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing anywhere on it. DragMove needs the left
            // button to be down, which holds here because this only runs on MouseLeftButtonDown.
            DragMove();
        }
        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter goes through the same path as clicking OK. Passing nulls is harmless
                // because cmdOK_Click never reads its arguments, and empty input still does
                // nothing.
                cmdOK_Click(null, null);
            }
        }
    }
}
