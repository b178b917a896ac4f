/*
 * Creates a new layout in the current ArcGIS Pro project as a renamed copy of an existing one. On
 * load each layout item of the project is wrapped in a MyLayoutPrjItem for the combo box, and the
 * first is preselected. Create checks that the name is non-empty and unused. It then opens the
 * chosen layout on the worker thread, copies it with LayoutFactory and renames the copy. A
 * newLayout still null afterwards signals failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndNewTemplate.xaml: creates a new sheet template (a layout of the
    /// ArcGIS Pro project, as the projects name it in [Project].[TemplatePath]) as a copy of an existing layout.
    /// </summary>
    public partial class wndNewTemplate : ThemedWindow
    {
        public wndNewTemplate()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndNewTemplate_Loaded;
            cmdCreate.Click += cmdCreate_Click;
            cmdClose.Click += cmdClose_Click;
        }

        private void wndNewTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wrapper keeps the LayoutProjectItem, which cmdCreate_Click needs to open the
                // layout.
                ObservableCollection<MyLayoutPrjItem> myLPI = new ObservableCollection<MyLayoutPrjItem>();
                foreach (var ltPrj in Project.Current.GetItems<LayoutProjectItem>())
                {
                    myLPI.Add(new MyLayoutPrjItem
                    {
                        Name = ltPrj.Name,
                        Url = ltPrj.Path,
                        ID = ltPrj.ID,
                        LayoutProjectItem = ltPrj
                    });
                }
                cboLayout.ItemsSource = myLPI;
                // Preselecting the first layout lets Create work without an explicit choice.
                if (myLPI.Count > 0)
                    cboLayout.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the layouts of this project:  " + ex.Message, false);
            }
        }

        private async void cmdCreate_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed, so a name of only spaces counts as empty.
            string sName = txtTemplateName.Text?.Trim();
            if (cboLayout.SelectedIndex == -1 || string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Select a layout to copy and enter a name for the new template.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The string comparison is exact and case-sensitive.
            if (Project.Current.GetItems<LayoutProjectItem>().Any(x => x.Name == sName))
            {
                MessageBox.Show("A layout named " + sName + " already exists in this project.  Please choose another name.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            MyLayoutPrjItem lytItm = (MyLayoutPrjItem)cboLayout.SelectedItem;
            // Declared outside the lambda so the result set on the worker thread can be checked
            // after the await.
            Layout newLayout = null;
            try
            {
                await QueuedTask.Run(() =>
                {
                    Layout lyt = lytItm.LayoutProjectItem.GetLayout();
                    newLayout = LayoutFactory.Instance.CopyLayout(lyt);
                    // The null check on the copy leaves newLayout null, which the check below
                    // reports.
                    newLayout?.SetName(sName);
                });
            }
            catch (Exception ex)
            {
                // Only logged here; the user hears of the failure from the null check that
                // follows.
                Globals.ProgressBox.WriteLine("Error creating the template " + sName + ":  " + ex.Message, false);
            }

            // Null when GetLayout or CopyLayout threw, or when the copy returned nothing.
            if (newLayout == null)
            {
                MessageBox.Show("The template " + sName + " could not be created.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("Template " + sName + " created from layout " + lytItm.Name + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
