/*
 * Builds, in code, the settings page for one material event band and adds it to tcUserEventBands
 * as a new tab. The arguments seed every control: flags become check states, integers become
 * spinner values, a combo index or text-style ids, and RowsBAND, when given, supplies the chosen
 * band name and the pre-checked material categories. The page is built bottom-up from stack
 * panels, with hidden transparent separators as fixed gaps, and only the finished root panel goes
 * into the tab. Any exception is caught and shown in a message box. A tab is created only when the
 * header name is non-empty.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComboBoxEdit = DevExpress.Xpf.Editors.ComboBoxEdit;
using Exception = System.Exception;
using GroupBox = System.Windows.Controls.GroupBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using Separator = System.Windows.Controls.Separator;
using StackPanel = System.Windows.Controls.StackPanel;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// Builds every control first, then fills and selects the combos, and only at the end wraps
        /// the page in a tab. That order lets selection run against combos whose items already
        /// exist. The column-name arguments take no part in the shown steps. None of the controls
        /// is kept in a field, so after this call they can be reached only through the tab's
        /// content and header.
        /// </summary>
        public void AddNewMaterialEventBandX(bool bVisible, string sHeaderName, Int32 iLinearEventTS, Int32 iPointEventTS, Int32 iDimensionTS, Int32 iPointPlacement, Int32 iLinearPlacement, bool bBubble, bool bLeaderToBubble, Int32 iPointOffset, Int32 iLineOffset, bool bShowStationsImmediatelyBelowLine, bool bShowStations, bool bShowBreakLines, bool bDimensions, Int32 iStationPlacement, Int32 iStationAlignment, bool bDrawBOM, bool bAppendUOM, string sBOMTable = "", string sItemNoCol = "", string sDescCol = "", string sQuantityCol = "", string sUOMCol = "", DataTable RowsBAND = null)
        {
            try
            {
                // The root of the page. It stacks spWrapper1 (a top margin), spWrapper2 (the band
                // picker and categories side by side) and m300EMaterialTable1 (the option rows),
                // in that order.
                StackPanel spWrapper = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical };
                StackPanel spWrapper1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical };
                // Horizontal, so the band picker column and the categories column sit next to each
                // other, spaced by sepC1, sepC2 and a trailing 15-unit gap.
                StackPanel spWrapper2 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                StackPanel spWrapper3 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                StackPanel spWrapper3a = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                StackPanel spWrapper4 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                // Every separator in this method is transparent and set to Hidden rather than
                // Collapsed. A Hidden element still takes up its Height or Width in layout, which
                // turns each one into a fixed invisible gap.
                Separator sep8 = new Separator();
                sep8.Height = 10;
                sep8.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep8.Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep8.Visibility = System.Windows.Visibility.Hidden;
                spWrapper3.Children.Add(sep8);
                // These two set Width, not Height, because they go into the horizontal spWrapper2,
                // where only width spaces the columns. That gives 17 units before the band picker
                // and 25 between it and the categories.
                Separator sepC1 = new Separator();
                sepC1.Width = 17;
                sepC1.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepC1.Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepC1.Visibility = System.Windows.Visibility.Hidden;
                Separator sepC2 = new Separator();
                sepC2.Width = 25;
                sepC2.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepC2.Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepC2.Visibility = System.Windows.Visibility.Hidden;
                // Stacks the Event Band caption over its combo. The pair is later placed in
                // spWrapper3a, the left column of spWrapper2.
                StackPanel sp1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center };
                Label label2 = new Label();
                label2.Content = "Event Band";
                label2.FontSize = 11;
                label2.Padding = new Thickness(1, 3, 1, 1);

                label2.HorizontalAlignment = HorizontalAlignment.Center;
                // The band picker. It is tagged Band and does not allow typing, so its value is
                // either one of the listed bands or nothing, in which case the NullText prompt
                // shows.
                ComboBoxEdit ceBand = new ComboBoxEdit();
                ceBand.Width = 160;
                ceBand.Height = 23;
                ceBand.NullText = "Select Event Band Name";
                ceBand.IsTextEditable = false;
                ceBand.Tag = "Band";
                ceBand.FontSize = 11;
                // With mouse-wheel spinning off, scrolling the page's ScrollViewer over this combo
                // does not change the chosen band.
                ceBand.AllowSpinOnMouseWheel = false;
                // TryFindResource returns null when no Band resource is found. The cast then
                // yields null and the combo uses its default item look instead of throwing.
                ceBand.ItemTemplate = (DataTemplate)this.TryFindResource("Band");
                // Items come from lstBands. Both the display and the value member are BandName,
                // which is why the stored band is selected by name further down rather than by an
                // id.
                ceBand.ItemsSource = lstBands;
                ceBand.DisplayMember = "BandName";
                ceBand.ValueMember = "BandName";
                sp1.Children.Add(label2);
                sp1.Children.Add(ceBand);

                Separator sep1 = new Separator();
                sep1.Height = 5;
                sep1.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep1.Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep1.Visibility = System.Windows.Visibility.Hidden;

                spWrapper3a.Children.Add(sp1);

                Label label3 = new Label();
                label3.Content = "Categories";
                label3.FontSize = 11;
                label3.Padding = new Thickness(1, 3, 1, 1);

                label3.HorizontalAlignment = HorizontalAlignment.Center;

                // A checked list with multiple selection, so several material categories can be
                // ticked for a single band.
                ListBoxEdit lbCategories = new ListBoxEdit();
                lbCategories.StyleSettings = new CheckedListBoxEditStyleSettings();
                lbCategories.Width = 150;
                lbCategories.Height = 140;


                lbCategories.SelectionMode = System.Windows.Controls.SelectionMode.Multiple;
                // Fills the list from the MatCategory rows whose MatEVENT is below 2. For example,
                // rows with MatEVENT 0 and 1 are listed and a row with 2 is not. The query runs
                // again every time a band page is built.
                foreach (DataRow row in GlobalFunctions.QueryDataTable("SELECT * FROM [MatCategory] WHERE MatEVENT < 2", "").Rows)
                {
                    // Rows with a DBNull category are skipped, so no blank entry appears in the
                    // list.
                    if (!(row["MatCategory"] is DBNull))
                    {
                        lbCategories.Items.Add(row["MatCategory"]);
                    }
                }

                // With no RowsBAND, nothing starts checked. Otherwise each row's CAT value, when
                // not DBNull, is added to the selection.
                if (RowsBAND != null)
                {
                    foreach (DataRow row in RowsBAND.Rows)
                    {
                        if (!(row["CAT"] is DBNull))
                        {
                            // Runs after the list has been filled above, so the CAT values are
                            // added to a list whose items already exist.
                            lbCategories.SelectedItems.Add(row["CAT"]);
                        }
                    }
                }

                spWrapper4.Children.Add(label3);
                spWrapper4.Children.Add(lbCategories);
                spWrapper4.Children.Add(new Separator { Width = 8, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });
                spWrapper4.Children.Add(new Separator { Width = 17, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                // A column fixed at 385 units wide that stacks the option rows built below. It
                // puts a 15-unit gap at the top, a 3-unit gap between rows, and a 15-unit gap on
                // each side of the BOM group.
                StackPanel m300EMaterialTable1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 385 };

                // A % label follows each offset and placement spinner. The five labels are
                // separate objects with identical settings, because a WPF element can have only
                // one parent and so cannot be reused across rows.
                Label label8s = new Label();
                label8s.Content = "%";
                label8s.FontSize = 11;
                label8s.Padding = new Thickness(3, 1, 1, 3);

                label8s.HorizontalAlignment = HorizontalAlignment.Center;
                label8s.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label8s.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                Label label8os = new Label();
                label8os.Content = "%";
                label8os.FontSize = 11;
                label8os.Padding = new Thickness(3, 1, 1, 3);

                label8os.HorizontalAlignment = HorizontalAlignment.Center;
                label8os.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label8os.VerticalAlignment = System.Windows.VerticalAlignment.Center;


                Label label8oss = new Label();
                label8oss.Content = "%";
                label8oss.FontSize = 11;
                label8oss.Padding = new Thickness(3, 1, 1, 3);

                label8oss.HorizontalAlignment = HorizontalAlignment.Center;
                label8oss.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label8oss.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                Label label8osss = new Label();
                label8osss.Content = "%";
                label8osss.FontSize = 11;
                label8osss.Padding = new Thickness(3, 1, 1, 3);

                label8osss.HorizontalAlignment = HorizontalAlignment.Center;
                label8osss.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label8osss.VerticalAlignment = System.Windows.VerticalAlignment.Center;


                Label label8ossss = new Label();
                label8ossss.Content = "%";
                label8ossss.FontSize = 11;
                label8ossss.Padding = new Thickness(3, 1, 1, 3);

                label8ossss.HorizontalAlignment = HorizontalAlignment.Center;
                label8ossss.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label8ossss.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // The two bubble options share the first option row, with a 20-unit gap between
                // them, and start from bBubble and bLeaderToBubble.
                CheckEdit ckbSection001 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Bubble around Label", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bBubble };
                CheckEdit ckbSection011 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Leader to Bubble", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bLeaderToBubble };

                Label label19 = new Label();
                label19.Content = "Linear Event Text Style";
                label19.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label19.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label19.FontSize = 11;
                label19.Padding = new Thickness(3);

                label19.HorizontalAlignment = HorizontalAlignment.Center;

                // The linear-event text style. Its items are not set here; they come later from
                // Globals.AllTextStyles and LoadTextStylesComboBox, once all controls exist.
                ComboBoxEdit ceSection13 = new ComboBoxEdit();
                ceSection13.Width = 150;
                ceSection13.Height = 23;
                ceSection13.FontSize = 11;
                ceSection13.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                ceSection13.IsTextEditable = false;
                ceSection13.ItemTemplate = (DataTemplate)this.TryFindResource("TextStyle");
                ceSection13.DisplayMember = "TextStyleName";
                // All three text-style combos use TSYMID as their value and TextStyleName as their
                // text. That is why a stored id is selected by TSYMID, while the fallback picks
                // the style named Default by name.
                ceSection13.ValueMember = "TSYMID";


                Label label18 = new Label();
                label18.Content = "Point Event Text Style";
                label18.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label18.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label18.FontSize = 11;
                label18.Padding = new Thickness(3);

                label18.HorizontalAlignment = HorizontalAlignment.Center;

                ComboBoxEdit ceSection18 = new ComboBoxEdit();

                ceSection18.Width = 150;
                ceSection18.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                ceSection18.Height = 23;
                ceSection18.FontSize = 11;

                ceSection18.IsTextEditable = false;
                ceSection18.ItemTemplate = (DataTemplate)this.TryFindResource("TextStyle");
                ceSection18.DisplayMember = "TextStyleName";
                ceSection18.ValueMember = "TSYMID";
                

                Label label28 = new Label();
                label28.Content = "Offset";
                label28.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label28.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label28.FontSize = 11;
                label28.Padding = new Thickness(15,3,3,3);

                label28.HorizontalAlignment = HorizontalAlignment.Center;

                // Offsets and placements are SpinEdits seeded from the integer arguments through
                // EditValue, so a stored number appears as it is. For example, an iLineOffset of
                // 20 shows as 20 beside its % label.
                SpinEdit nbLinearEventOffset = new SpinEdit();
                nbLinearEventOffset.Width = 50;
                nbLinearEventOffset.Height = 23;
                nbLinearEventOffset.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                nbLinearEventOffset.FontSize = 11;
                nbLinearEventOffset.Padding = new Thickness(3);
                nbLinearEventOffset.EditValue = iLineOffset;


                Label label29 = new Label();
                label29.Content = "Offset";
                label29.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label29.FontSize = 11;
                label29.Padding = new Thickness(15, 3, 3, 3);

                label29.HorizontalAlignment = HorizontalAlignment.Center;
                SpinEdit nbPointEventOffset = new SpinEdit();
                nbPointEventOffset.Width = 50;
                nbPointEventOffset.Height = 23;
                nbPointEventOffset.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                nbPointEventOffset.FontSize = 11;
                nbPointEventOffset.Padding = new Thickness(3);
                nbPointEventOffset.EditValue = iPointOffset;

                Label label27 = new Label();
                label27.Content = "Linear Placement";
                label27.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label27.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label27.FontSize = 11;
                label27.Padding = new Thickness(3);

                label27.HorizontalAlignment = HorizontalAlignment.Center;

                // The linear and point placement spinners share one row, separated by a 20-unit
                // gap. Each is followed by its own % label.
                SpinEdit nbLinearEventPlacement = new SpinEdit();
                nbLinearEventPlacement.Width = 50;
                nbLinearEventPlacement.Height = 23;
                nbLinearEventPlacement.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                nbLinearEventPlacement.FontSize = 11;
                nbLinearEventPlacement.Padding = new Thickness(3);

                nbLinearEventPlacement.HorizontalAlignment = HorizontalAlignment.Center;
                nbLinearEventPlacement.EditValue = iLinearPlacement;

                Label label30 = new Label();
                label30.Content = "Point Placement";
                label30.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label30.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label30.FontSize = 11;
                label30.Padding = new Thickness(3);

                label30.HorizontalAlignment = HorizontalAlignment.Center;

                SpinEdit nbPointEventPlacement = new SpinEdit();
                nbPointEventPlacement.Width = 50;
                nbPointEventPlacement.Height = 23;
                nbPointEventPlacement.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                nbPointEventPlacement.FontSize = 11;
                nbPointEventPlacement.Padding = new Thickness(3);
                nbPointEventPlacement.EditValue = iPointPlacement;




                // STATIONS
                CheckEdit ckSection003 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Draw Stations", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bShowStations };

                Label label17 = new Label();
                label17.Content = "Station Placement";
                label17.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label17.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label17.FontSize = 11;
                label17.Padding = new Thickness(3);

                label17.HorizontalAlignment = HorizontalAlignment.Center;

                // Built in a single initializer but set up like the other spinners (50 wide, 23
                // high, font 11) and seeded from iStationPlacement.
                SpinEdit nbSection004 = new SpinEdit() { Width = 50, Height = 23, EditValue =iStationPlacement, VerticalAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, Padding = new Thickness(3) };


                Label label16 = new Label();
                label16.Content = "Align at";
                label16.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label16.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label16.FontSize = 11;
                label16.Padding = new Thickness(3);

                label16.HorizontalAlignment = HorizontalAlignment.Center;

                // The alignment choices are added in the order Top, Center, Bottom, so
                // iStationAlignment acts as an index into that list.
                ComboBoxEdit ceSection005 = new ComboBoxEdit() { Width = 80, Height = 23, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center,Padding = new Thickness(3), HorizontalAlignment = HorizontalAlignment.Center };
                ceSection005.Items.Add("Top");
                ceSection005.Items.Add("Center");
                ceSection005.Items.Add("Bottom");
                // For example, 0 selects Top, 1 selects Center and 2 selects Bottom, while -1
                // leaves nothing selected.
                ceSection005.SelectedIndex =iStationAlignment;


                CheckEdit ckSection006 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Draw Dimensions", VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, IsChecked = bDimensions };

                Label label20 = new Label();
                label20.Content = "Dimensions Text Style";
                label20.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                label20.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                label20.FontSize = 11;
                label20.Padding = new Thickness(3);

                label20.HorizontalAlignment = HorizontalAlignment.Center;

                // The dimension text style uses the same value and display members as the two
                // event-style combos, so the same selection rules apply to it below.
                ComboBoxEdit ceSection022 = new ComboBoxEdit() { Width = 150, Height = 23, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center,Padding = new Thickness(3), HorizontalAlignment = HorizontalAlignment.Center };

                ceSection022.IsTextEditable = false;
                ceSection022.ItemTemplate = (DataTemplate)this.TryFindResource("TextStyle");
                ceSection022.DisplayMember = "TextStyleName";
                ceSection022.ValueMember = "TSYMID";
                

                CheckEdit ckbSection012 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Show Break Lines", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bShowBreakLines };


                Label label8 = new Label();
                label8.Content = "BOM Table Options";
                label8.Padding = new Thickness(1);
                
                // The BOM options sit in a gray-bordered GroupBox of fixed size, 350 by 270, with
                // label8 as its title. Its content is assigned further down, once all of its rows
                // exist.
                GroupBox enhancements009 = new GroupBox() { BorderBrush = new System.Windows.Media.SolidColorBrush() { Color = Colors.Gray }, BorderThickness = new Thickness(2), Width=350, Height=270, Header = label8 ,VerticalAlignment= System.Windows.VerticalAlignment.Center};


                // The width-only spacers sep2 to sep7 go between controls inside the horizontal
                // option rows. The height-only spacers sep81 to sep86 go between those rows in the
                // vertical column.
                Separator sep2 = new Separator();
                sep2.Width = 20;
                sep2.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep2.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep2.Visibility = System.Windows.Visibility.Hidden;

                Separator sep3 = new Separator();
                sep3.Width = 20;
                sep3.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep3.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep3.Visibility = System.Windows.Visibility.Hidden;

                Separator sep4 = new Separator();
                sep4.Width = 14;
                sep4.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep4.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep4.Visibility = System.Windows.Visibility.Hidden;

                Separator sep5 = new Separator();
                sep5.Width = 20;
                sep5.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep5.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep5.Visibility = System.Windows.Visibility.Hidden;
                Separator sep6 = new Separator();
                sep6.Width = 5;
                sep6.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep6.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep6.Visibility = System.Windows.Visibility.Hidden;
                Separator sep7 = new Separator();
                sep7.Width = 7;
                sep7.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep7.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep7.Visibility = System.Windows.Visibility.Hidden;
                Separator sep81 = new Separator();
                sep81.Height = 3;
                sep81.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep81.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep81.Visibility = System.Windows.Visibility.Hidden;
                Separator sep82 = new Separator();
                sep82.Height = 3;
                sep82.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep82.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep82.Visibility = System.Windows.Visibility.Hidden;
                Separator sep83 = new Separator();
                sep83.Height = 3;
                sep83.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep83.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep83.Visibility = System.Windows.Visibility.Hidden;
                Separator sep84 = new Separator();
                sep84.Height = 3;
                sep84.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep84.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep84.Visibility = System.Windows.Visibility.Hidden;
                Separator sep85 = new Separator();
                sep85.Height = 3;
                sep85.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep85.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep85.Visibility = System.Windows.Visibility.Hidden;
                Separator sep86 = new Separator();
                sep86.Height = 3;
                sep86.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep86.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep86.Visibility = System.Windows.Visibility.Hidden;

                Separator sep812 = new Separator();
                sep812.Height = 15;
                sep812.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep812.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep812.Visibility = System.Windows.Visibility.Hidden;



                // Each horizontal row holds one group of options. Top to bottom in
                // m300EMaterialTable1 they are: bubble options, linear style and offset, point
                // style and offset, placements, stations, dimensions, break lines, then the BOM
                // group in row 009.
                StackPanel spCheckBoxesPlusStyle01 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle02 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle03 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle04 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle05 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle06 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle07 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel spCheckBoxesPlusStyle009 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                spCheckBoxesPlusStyle01.Children.Add(ckbSection001);
                spCheckBoxesPlusStyle01.Children.Add(sep2);
                spCheckBoxesPlusStyle01.Children.Add(ckbSection011);

                spCheckBoxesPlusStyle02.Children.Add(label19);
                spCheckBoxesPlusStyle02.Children.Add(ceSection13);
                spCheckBoxesPlusStyle02.Children.Add(label28);
                spCheckBoxesPlusStyle02.Children.Add(nbLinearEventOffset);
                spCheckBoxesPlusStyle02.Children.Add(label8s);

                spCheckBoxesPlusStyle03.Children.Add(label18);
                spCheckBoxesPlusStyle03.Children.Add(ceSection18);
                spCheckBoxesPlusStyle03.Children.Add(label29);
                spCheckBoxesPlusStyle03.Children.Add(nbPointEventOffset);
                spCheckBoxesPlusStyle03.Children.Add(label8os);

                spCheckBoxesPlusStyle04.Children.Add(label27);
                spCheckBoxesPlusStyle04.Children.Add(nbLinearEventPlacement);
                spCheckBoxesPlusStyle04.Children.Add(label8oss);
                spCheckBoxesPlusStyle04.Children.Add(sep3);
                spCheckBoxesPlusStyle04.Children.Add(label30);
                spCheckBoxesPlusStyle04.Children.Add(nbPointEventPlacement);
                spCheckBoxesPlusStyle04.Children.Add(label8osss);

                // The stations row holds Draw Stations, the station placement spinner with its %
                // label, and the alignment combo, separated by 14-unit and 7-unit gaps.
                spCheckBoxesPlusStyle05.Children.Add(ckSection003);
                spCheckBoxesPlusStyle05.Children.Add(sep4);
                spCheckBoxesPlusStyle05.Children.Add(label17);
                spCheckBoxesPlusStyle05.Children.Add(nbSection004);
                spCheckBoxesPlusStyle05.Children.Add(label8ossss);
                spCheckBoxesPlusStyle05.Children.Add(sep7);
                spCheckBoxesPlusStyle05.Children.Add(label16);
                spCheckBoxesPlusStyle05.Children.Add(ceSection005);

                // sep6 comes first so the Draw Dimensions check starts 5 units in, and a 7-unit
                // gap closes the row after the style combo.
                spCheckBoxesPlusStyle06.Children.Add(sep6);
                spCheckBoxesPlusStyle06.Children.Add(ckSection006);
                spCheckBoxesPlusStyle06.Children.Add(sep5);
                spCheckBoxesPlusStyle06.Children.Add(label20);
                spCheckBoxesPlusStyle06.Children.Add(ceSection022);
                spCheckBoxesPlusStyle06.Children.Add(new Separator { Width = 7, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                spCheckBoxesPlusStyle07.Children.Add(ckbSection012);

                // BOM TABLE OPTIONS

                Separator sep10 = new Separator();
                sep10.Height = 15;
                sep10.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep10.Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sep10.Visibility = System.Windows.Visibility.Hidden;

                // Starts from bDrawBOM. This method only sets its checked state; it does not
                // enable or disable the table fields below.
                CheckEdit ckSection009 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Draw Bill of Materials Table", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bDrawBOM };

                Label lHeader2 = new Label();
                lHeader2.Content = "Bill of Materials Table";
                lHeader2.VerticalAlignment = VerticalAlignment.Center;
                lHeader2.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lHeader2.FontSize = 11;
                lHeader2.Padding = new Thickness(3);
                lHeader2.HorizontalAlignment = HorizontalAlignment.Center;

                StackPanel spBOMTables222 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                // The BOM table picker. Typing is disabled, so its value is always an item that
                // GetTables put into the list.
                ComboBoxEdit ceSection10 = new ComboBoxEdit() { Width = 150, Height = 23, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center, IsTextEditable = false };

                // The index is set to 0 only after GetTables has filled the combo, because before
                // the fill there is nothing to select.
                GetTables(ceSection10);

                ceSection10.SelectedIndex = 0;
                // Keeps the first table unless sBOMTable is non-empty and found among the items.
                // For example, with items A and B and an sBOMTable of B, B is chosen; an unknown
                // name or the default empty string leaves A.
                if (!string.IsNullOrEmpty(sBOMTable) && ceSection10.Items.Contains(sBOMTable))
                {
                    ceSection10.SelectedItem = sBOMTable;
                }


                spBOMTables222.Children.Add(lHeader2);
                spBOMTables222.Children.Add(ceSection10);
                spBOMTables222.Children.Add(new Separator { Width = 35, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                Separator sepbbbbb0 = new Separator();
                sepbbbbb0.Height = 5;
                sepbbbbb0.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb0.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb0.Visibility = System.Windows.Visibility.Hidden;

                Label lTable4 = new Label();
                lTable4.Content = "Item Number Column";
                lTable4.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lTable4.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lTable4.FontSize = 11;
                lTable4.Padding = new Thickness(3);
                lTable4.HorizontalAlignment = HorizontalAlignment.Center;

                // The item-number, description, quantity and unit-of-measure column combos are
                // created without items, and this method does not fill them.
                ComboBoxEdit ceSection11 = new ComboBoxEdit() { Width = 150, Height = 23, IsTextEditable = false, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                StackPanel spBOMTables22a1 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

                spBOMTables22a1.Children.Add(lTable4);
                spBOMTables22a1.Children.Add(ceSection11);
                spBOMTables22a1.Children.Add(new Separator { Width = 35, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                Separator sepbbbbb8 = new Separator();
                sepbbbbb8.Height = 5;
                sepbbbbb8.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb8.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb8.Visibility = System.Windows.Visibility.Hidden;

                Label lTable5 = new Label();
                lTable5.Content = "Description Column";
                lTable5.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lTable5.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lTable5.FontSize = 11;
                lTable5.Padding = new Thickness(3);
                lTable5.HorizontalAlignment = HorizontalAlignment.Center;

                ComboBoxEdit ceSection12 = new ComboBoxEdit() { Width = 150, Height = 23, IsTextEditable = false, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                StackPanel spBOMTables22p = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

                spBOMTables22p.Children.Add(lTable5);
                spBOMTables22p.Children.Add(ceSection12);
                spBOMTables22p.Children.Add(new Separator { Width = 35, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                Separator sepbbbbb2 = new Separator();
                sepbbbbb2.Height = 5;
                sepbbbbb2.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb2.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbb2.Visibility = System.Windows.Visibility.Hidden;

                Label lTable6 = new Label();
                lTable6.Content = "Quantity Column";
                lTable6.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lTable6.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lTable6.FontSize = 11;
                lTable6.Padding = new Thickness(3);
                lTable6.HorizontalAlignment = HorizontalAlignment.Center;

                ComboBoxEdit ceSection13a = new ComboBoxEdit() { Width = 150, Height = 23, IsTextEditable = false, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                StackPanel spBOMTables22p3 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

                spBOMTables22p3.Children.Add(lTable6);
                spBOMTables22p3.Children.Add(ceSection13a);
                spBOMTables22p3.Children.Add(new Separator { Width = 35, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });




                // Append UOM is wrapped in its own centered panel, so it sits centered while the
                // label-and-combo rows around it are right-aligned with a 35-unit right margin.
                CheckEdit ckSection020 = new DevExpress.Xpf.Editors.CheckEdit() { Content = "Append UOM to Quantity", VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, IsChecked = bAppendUOM };
                StackPanel ckSection020WithAlignment = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                ckSection020WithAlignment.Children.Add(ckSection020);


                Separator sepbbbbbM0 = new Separator();
                sepbbbbbM0.Height = 10;
                sepbbbbbM0.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM0.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM0.Visibility = System.Windows.Visibility.Hidden;

                Separator sepbbbbbM1 = new Separator();
                sepbbbbbM1.Height = 10;
                sepbbbbbM1.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM1.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM1.Visibility = System.Windows.Visibility.Hidden;

                Separator sepbbbbbM2 = new Separator();
                sepbbbbbM2.Height = 10;
                sepbbbbbM2.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM2.Background =
                    new System.Windows.Media.SolidColorBrush(Colors.Transparent);
                sepbbbbbM2.Visibility = System.Windows.Visibility.Hidden;

                Label lTable7 = new Label();
                lTable7.Content = "Unit of Measure Column";
                lTable7.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                lTable7.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                lTable7.FontSize = 11;
                lTable7.Padding = new Thickness(3);
                lTable7.HorizontalAlignment = HorizontalAlignment.Center;

                // The unit-of-measure column row is built after the Append UOM check but placed
                // after it in the group, making it the last row.
                ComboBoxEdit ceSection14a = new ComboBoxEdit() { Width = 150, Height = 23, IsTextEditable = false, FontSize = 11, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                StackPanel spBOMTables22p6 = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };

                spBOMTables22p6.Children.Add(lTable7);
                spBOMTables22p6.Children.Add(ceSection14a);
                spBOMTables22p6.Children.Add(new Separator { Width = 35, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                // The group's rows run top to bottom in this list. There are 5-unit gaps between
                // the table and column pickers, 10-unit gaps around the Append UOM check, and a
                // 15-unit gap at the top.
                enhancements009.Content = new StackPanel()
                {
                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children =
                    {
                        sep10,
                        ckSection009,
                        sepbbbbbM0,
                        spBOMTables222,
                        sepbbbbb0,
                        spBOMTables22a1,
                        sepbbbbb8,
                        spBOMTables22p,
                        sepbbbbb2,
                        spBOMTables22p3,
                        sepbbbbbM1,
                        ckSection020WithAlignment,
                        sepbbbbbM2,
                        spBOMTables22p6
                    }
                };

                // Row 009 holds only the group box, so the box is centered the same way as the
                // other option rows.
                spCheckBoxesPlusStyle009.Children.Add(enhancements009);

                // TEXT STYLE BINDINGS //

                ceSection13.ItemsSource = Globals.AllTextStyles;

                // Each text-style combo is loaded here, after ceSection13 has been given
                // Globals.AllTextStyles and before any style is selected below, so the selection
                // calls run against filled combos.
                GlobalFunctions.LoadTextStylesComboBox(ceSection13);
                GlobalFunctions.LoadTextStylesComboBox(ceSection18);
                GlobalFunctions.LoadTextStylesComboBox(ceSection022);

                if (RowsBAND != null)
                {
                    // The band name is read from the first row only, so a non-null RowsBAND needs
                    // at least one row. An empty table throws here, the catch reports it, and no
                    // tab is added.
                    DataRow row = RowsBAND.Rows[0];
                    if (!(row["BName"] is DBNull))
                    {
                        string sName = row["BName"].ToString();
                        GlobalFunctions.SelectItemInBandDropDownByName(ceBand, sName);
                    }
                }
                
                // Each stored id is handled in one of three ways. For example, an iLinearEventTS
                // of 7 selects the style whose TSYMID is 7, -1 selects the style named Default,
                // and -2 or lower selects nothing and keeps whatever the load left.
                if (iLinearEventTS > -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByTSYMID(ceSection13, iLinearEventTS);
                }
                else if (iLinearEventTS == -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByName(ceSection13, "Default");
                }
                // The point-event style follows the same three cases as the linear style above.
                if (iPointEventTS > -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByTSYMID(ceSection18, iPointEventTS);
                }
                else if (iPointEventTS == -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByName(ceSection18, "Default");
                }
                // The dimension style follows the same three cases, applied to ceSection022.
                if (iDimensionTS > -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByTSYMID(ceSection022, iDimensionTS);
                }
                else if (iDimensionTS == -1)
                {
                    GlobalFunctions.SelectItemInTextStylesDropDownByName(ceSection022, "Default");
                }

                // The order of adding sets the vertical order on the page: a 15-unit top gap, rows
                // 01 to 07 with a 3-unit gap before each row after the first, then the BOM group
                // between two 15-unit gaps.
                m300EMaterialTable1.Children.Add(sep812);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle01);
                m300EMaterialTable1.Children.Add(sep81);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle02);
                m300EMaterialTable1.Children.Add(sep82);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle03);
                m300EMaterialTable1.Children.Add(sep83);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle04);
                m300EMaterialTable1.Children.Add(sep84);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle05);
                m300EMaterialTable1.Children.Add(sep85);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle06);
                m300EMaterialTable1.Children.Add(sep86);
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle07);
                m300EMaterialTable1.Children.Add(new Separator { Height = 15, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });
                m300EMaterialTable1.Children.Add(spCheckBoxesPlusStyle009);
                m300EMaterialTable1.Children.Add(new Separator { Height = 15, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                // Places the band picker column (spWrapper3a) and the categories column
                // (spWrapper4) side by side: 17 units from the left, 25 apart, and 15 units after.
                spWrapper2.Children.Add(sepC1);
                spWrapper2.Children.Add(spWrapper3a);
                spWrapper2.Children.Add(sepC2);
                spWrapper2.Children.Add(spWrapper4);
                spWrapper2.Children.Add(new Separator { Width = 15, Foreground = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Background = new System.Windows.Media.SolidColorBrush(Colors.Transparent), Visibility = System.Windows.Visibility.Hidden });

                // spWrapper1 carries only spWrapper3, which holds the 10-unit spacer sep8, so it
                // gives the page a top margin.
                spWrapper1.Children.Add(spWrapper3);

                spWrapper.Children.Add(spWrapper1);
                spWrapper.Children.Add(spWrapper2);
                spWrapper.Children.Add(m300EMaterialTable1);
                spWrapper.HorizontalAlignment = HorizontalAlignment.Center;



                // A tab is created only for a non-empty header name. With an empty name,
                // everything built above is dropped, but the selected tab still moves to the last
                // one below. A null name throws on Length, and the catch reports it.
                if (sHeaderName.Length > 0)
                {
                    DXTabItem tItem040 = new DXTabItem();


                    // The header text is colored with two stops: orange at offset 0 and yellow at
                    // 0.4.
                    GradientStopCollection myGradientStopCollection12 = new GradientStopCollection();
                    myGradientStopCollection12.Add(new GradientStop() { Color = System.Windows.Media.Color.FromRgb(255, 170, 0) });
                    myGradientStopCollection12.Add(new GradientStop() { Color = System.Windows.Media.Color.FromRgb(255, 220, 0), Offset = 0.4 });

                    // The header check shows bVisible. The check and the editable header text are
                    // plain locals, reachable later only through the tab header.
                    CheckEdit cbUserBand = new CheckEdit() { Content = "", IsChecked = bVisible, VerticalAlignment = System.Windows.VerticalAlignment.Center, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };

                    // EndPoint (0, 1.5) stretches the gradient axis to 1.5 times the text height.
                    // The yellow stop at 0.4 therefore lands at 0.4 × 1.5 = 0.6 of the height, so
                    // the text fades from orange to yellow over its upper part and is solid yellow
                    // below that.
                    TextEdit tbUserBand = new TextEdit()
                    {
                        Text = "",
                        FontFamily = new System.Windows.Media.FontFamily("Calibri"),
                        FontWeight = FontWeights.Bold,
                        FontSize = 15,
                        Foreground = new LinearGradientBrush() { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1.5), GradientStops = myGradientStopCollection12,ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation },
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };

                    cbUserBand.IsChecked = bVisible;
                    tbUserBand.Text = sHeaderName;

                    StackPanel tempstack1 = new StackPanel();
                    tempstack1.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    tempstack1.Children.Add(cbUserBand);
                    tempstack1.Children.Add(tbUserBand);


                    // The page is wrapped in a ScrollViewer, so content taller than the tab can be
                    // scrolled.
                    tItem040.Content = new ScrollViewer() { Content = spWrapper };
                    tItem040.Header = tempstack1;
                    tItem040.Tag = "Material";


                    // Nothing before this point changes tcUserEventBands. A failure anywhere above
                    // leaves its items as they were.
                    tcUserEventBands.Items.Add(tItem040);



                    // The tab control's Tag is set to the integer 0 each time a tab is added.
                    tcUserEventBands.Tag = 0;
                }
                // Runs whether or not a tab was added and selects the last tab. For example, with
                // 3 tabs it selects index 2, and with none it sets -1.
                tcUserEventBands.SelectedIndex = tcUserEventBands.Items.Count - 1;
            }
            catch (Exception ex)
            {
                // Any failure above, from the category query to a missing first RowsBAND row, is
                // shown as a single message with the exception text. The method then returns
                // without rethrowing.
                System.Windows.MessageBox.Show("Error adding settings for Event Band: " + ex.Message);
            }
        }
    }
}
