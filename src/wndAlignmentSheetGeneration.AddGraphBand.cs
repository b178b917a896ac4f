/*
 * Builds one tab of graph band settings for the alignment sheet window, entirely in code, and adds
 * it to the tcGraphEventBands tab control. AddGraphBandX first collects the graph feature surfaces
 * from Globals.SurfaceList. If saved rows are passed in, it uses them to preselect a band name and
 * the linked surfaces. It then assembles nested StackPanels, two GroupBoxes and a Grid around
 * DevExpress editors whose starting values come from its parameters. Each event handler is
 * attached only after that control's starting value is set. The finished panel goes into a
 * ScrollViewer inside a DXTabItem, the newest tab is selected, and ReloadSurfaceSettings is called
 * with the surface list box as the last step.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using DevExpress.Xpf.Editors;
using Label = System.Windows.Controls.Label;

namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// Returns nothing. An exception anywhere in the build is caught by the outer catch and
        /// shown in a message box. Reading RowsBAND has its own catch, which logs to the progress
        /// box and lets the build continue. When RowsBAND is null or has no rows, the band combo
        /// starts blank and no surface is checked. None of the created controls is stored in a
        /// field by this method. They are reachable only through the tab added to tcGraphEventBands
        /// and through the handlers attached to them.
        /// </summary>
        public void AddGraphBandX(bool bVisible, string sHeaderName, bool bOverride,
            bool bConstantRange, double dBottomValue, double dScale, double dOffsetGap,
            double dSpacingHorizontalLines, int iMinorHorizontalLines,
            double dSpacingVerticalLines, int iMinorVerticalLines,
            bool bUseSettingsFromProfile, bool bInvertYAxis, bool bStationValuesOnTop,
            bool bStationValuesOnBottom, bool bGraphValuesOnLeft, bool bGraphValuesOnRight,
            DataTable RowsBAND = null)
        {
            try
            {
                // Only surfaces whose Type equals the GraphFeature value qualify. The same filter
                // runs again when the list box is filled, so both lists match in content and order
                // as long as Globals.SurfaceList does not change in between.
                List<Surface> lstFTForThisGraph = (from x in Globals.SurfaceList where x.Type == (int)Globals.SurfaceType.GraphFeature select x).ToList();
                if (lstFTForThisGraph.Count == 0)
                {
                    // With no graph feature surfaces, the method logs to the progress box and
                    // returns before any control is built. No tab is added and the current tab
                    // selection is left as it was.
                    Globals.ProgressBox.WriteLine("You have no attached FT Surfaces in your Database.", false);
                    return;
                }

                // Here I will write the setting related to the band
                System.Windows.Controls.StackPanel stkGraphBandAndSurface = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                // stkGraphBand gets no children in this method. It still takes a slot in the outer
                // panel, between the top spacer and stkMain.
                System.Windows.Controls.StackPanel stkGraphBand = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                // stkMain is horizontal and holds the band column (stkLeft) and the surface column
                // (stkRight) side by side. The two inner panels stack their own contents
                // vertically.
                System.Windows.Controls.StackPanel stkMain = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                System.Windows.Controls.StackPanel stkLeft = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                System.Windows.Controls.StackPanel stkRight = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                // This title label sits above the combo box built next. The combo lists lstBands
                // and both shows and returns each item's BandName, so its EditValue is the band
                // name string. Because TryFindResource is used with "as", a missing "Band"
                // resource gives a null template and the default item look. Typing and mouse-wheel
                // spinning are turned off, so the value changes only by picking from the list.
                System.Windows.Controls.Label lblGraphBandTitle = new System.Windows.Controls.Label
                {
                    Content = "Graph Band",
                    FontSize = 11,
                    Padding = new System.Windows.Thickness(1, 3, 1, 1),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                };

                // Create and configure the cboGraphBand combo box
                DevExpress.Xpf.Editors.ComboBoxEdit cboGraphBand = new DevExpress.Xpf.Editors.ComboBoxEdit
                {
                    Width = 160,
                    Height = 23,
                    NullText = "Select Graph Band Name",
                    IsTextEditable = false,
                    Tag = "Band",
                    FontSize = 12,
                    AllowSpinOnMouseWheel = false,
                    ItemTemplate = TryFindResource("Band") as DataTemplate,
                    ItemsSource = lstBands,
                    DisplayMember = "BandName",
                    ValueMember = "BandName"
                };

                // Add handlers and initialize stackpanel and child controls
                List<int> lstLinkedSIDs = new List<int>();
                // RowsBAND holds saved rows for this band: the first row supplies the band name,
                // and every row may supply one linked surface ID. This runs before the combo's
                // EditValueChanged handler is attached below, so selecting the saved band does not
                // call cboThisGraphBandChanged.
                if (RowsBAND != null)
                {
                    // Any failure while reading the rows is logged to the progress box, and the
                    // build continues with the SIDs gathered up to that point. Examples are a
                    // missing BName or SID column, or an SID stored as a type other than Int32.
                    try
                    {

                        if (RowsBAND.Rows.Count > 0)
                        {

                            // Only the first row's BName is read; BName in later rows is ignored.
                            DataRow firstRow = RowsBAND.Rows[0];
                            // A DBNull band name leaves the combo empty, so it shows its NullText
                            // prompt.
                            if (!(firstRow["BName"] is DBNull))
                            {
                                string sBName = firstRow["BName"].ToString();
                                GlobalFunctions.SelectItemInBandDropDownByName(cboGraphBand, sBName);
                            }

                            foreach (DataRow RowSurfaces in RowsBAND.Rows)
                            {
                                if (!(RowSurfaces["SID"] is DBNull))
                                {
                                    // The (int) cast is an unboxing cast, so it succeeds only when
                                    // the column holds Int32 values. A long or decimal column
                                    // throws InvalidCastException into the catch below. Rows with
                                    // a DBNull SID are skipped. Duplicate SIDs do no harm, because
                                    // the list is only used for Contains checks.
                                    int SID = (int)RowSurfaces["SID"];
                                    lstLinkedSIDs.Add(SID);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error adding Selecting Band Name: " + ex.Message, false);
                    }
                }

                // Attached after preselection so that loading saved rows does not raise the band
                // change handler. From here on, every choice the user makes in the combo calls
                // cboThisGraphBandChanged.
                cboGraphBand.AddHandler(DevExpress.Xpf.Editors.BaseEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler(cboThisGraphBandChanged));
                // The left column stacks, top to bottom: the title, the combo, a 15 high spacer,
                // the button, and a 30 high spacer. The extra 5 high Spacer follows them in
                // stkLeft.
                System.Windows.Controls.StackPanel stkGraphBandItems = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                stkGraphBandItems.Children.Add(lblGraphBandTitle);
                stkGraphBandItems.Children.Add(cboGraphBand);
                stkGraphBandItems.Children.Add(new Separator { Height = 15, Visibility = System.Windows.Visibility.Hidden });
                // The button starts disabled and nothing in this method enables it. A disabled WPF
                // button raises no Click, so OptimizeGraphProperties cannot run from it until
                // something else sets IsEnabled. The TextBlock content, with its embedded newline,
                // puts the caption on two lines inside the 40 high button.
                Button button = new Button { Width = 160, Height = 40, Content = new TextBlock { Text = "Calculate Optimal Scale\nand 2D Spacing", HorizontalAlignment = System.Windows.HorizontalAlignment.Center }, FontSize = 12, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch, IsEnabled = false };
                stkGraphBandItems.Children.Add(button);
                button.AddHandler(Button.ClickEvent, new RoutedEventHandler(OptimizeGraphProperties));
                stkGraphBandItems.Children.Add(new Separator { Height = 30, Visibility = System.Windows.Visibility.Hidden });
                Separator Spacer = new Separator { Height = 5, Visibility = System.Windows.Visibility.Hidden };
                stkLeft.Children.Add(stkGraphBandItems);
                stkLeft.Children.Add(Spacer);

                //---------------------------------
                // SURFACES

                Label lblSurface = new Label
                {
                    Content = "Surfaces",
                    FontSize = 11,
                    Padding = new System.Windows.Thickness(1, 3, 1, 1),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                };

                // Create and configure the lstbxSurfaces list box
                DevExpress.Xpf.Editors.ListBoxEdit lstbxSurfaces = new DevExpress.Xpf.Editors.ListBoxEdit
                {
                    StyleSettings = new DevExpress.Xpf.Editors.CheckedListBoxEditStyleSettings(),
                    SelectionMode = System.Windows.Controls.SelectionMode.Multiple,
                    Width = 150,
                    Height = 150
                };

                // Add items to the list box
                foreach (Surface FTSurfaceInDatabase in (from x in Globals.SurfaceList where x.Type == (int)Globals.SurfaceType.GraphFeature select x).ToList())
                {
                    // Each item shows the surface name and carries the Surface object itself in
                    // Tag, so code reading the checked items can get back to the surfaces. An item
                    // is checked when its SID appeared in the saved rows. For example, saved SIDs
                    // {3, 7} with surfaces 3, 5 and 7 in that order check the first and third
                    // items. The selection is set before the list's handler is attached, so
                    // preselection does not reach AnythingInSurfaces_From_lstbxSurfaces.
                    ListBoxEditItem lbi = new ListBoxEditItem
                    {
                        Content = FTSurfaceInDatabase.SurfaceName,
                        Tag = FTSurfaceInDatabase
                    };

                    if (lstLinkedSIDs.Contains(FTSurfaceInDatabase.SID))
                        lbi.IsSelected = true;

                    lstbxSurfaces.Items.Add(lbi);
                }

                stkRight.Children.Add(lblSurface);
                // The "Surfaces" label and the 150 by 150 checked list with multiple selection
                // form the right column. After this, the list's EditValueChanged is routed to
                // AnythingInSurfaces_From_lstbxSurfaces, so every check or uncheck by the user
                // calls it.
                stkRight.Children.Add(lstbxSurfaces);

                // Add handler to the lstbxSurfaces
                lstbxSurfaces.AddHandler(DevExpress.Xpf.Editors.BaseEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler(AnythingInSurfaces_From_lstbxSurfaces));

                System.Windows.Controls.StackPanel stkGraphSettingGroup = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                // The hidden 310 wide separator gives this vertical panel a minimum width of 310
                // before any group box is added to it.
                stkGraphSettingGroup.Children.Add(new Separator { Width = 310, Visibility = System.Windows.Visibility.Hidden });

                //------------------------------
                // GRAPH SETTINGS

                System.Windows.Controls.StackPanel stkGraphPropertiesNLJoin = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                // This horizontal panel holds the second group box, just as
                // stkGraphPropertiesNLJoin holds the first. Each is preceded by a hidden separator
                // that sets a minimum row height.
                System.Windows.Controls.StackPanel stkAdditionalProps = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
                StackPanel stkTitle = new StackPanel { Orientation = Orientation.Horizontal };
                stkTitle.Children.Add(new Label { Content = "Graph Settings", Padding = new Thickness(1) });
                stkTitle.Children.Add(new Separator { Width = 20, Visibility = Visibility.Hidden });
                // Starts from bOverride. Both Checked and Unchecked are routed to
                // StopOptimizationFromCheckEditOverride, so that handler runs on every toggle in
                // either direction. This check box sits in the group box header next to the "Graph
                // Settings" label, not inside the settings grid.
                DevExpress.Xpf.Editors.CheckEdit chkOverrideVerticalScaleOptimization = new DevExpress.Xpf.Editors.CheckEdit { Content = "Override Vertical Scale Optimization", IsChecked = bOverride };
                chkOverrideVerticalScaleOptimization.ToolTip = "Vertical Scale Optimization will help determine the surface will remain within the graph for the scale.  Disabling this will let you change the scale to anything you prefer.";
                stkTitle.Children.Add(chkOverrideVerticalScaleOptimization);
                chkOverrideVerticalScaleOptimization.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent, new RoutedEventHandler(StopOptimizationFromCheckEditOverride));
                chkOverrideVerticalScaleOptimization.AddHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent, new RoutedEventHandler(StopOptimizationFromCheckEditOverride));

                // Create and configure the gbxGraphSettings
                GroupBox gbxGraphSettings = new GroupBox
                {
                    BorderBrush = new SolidColorBrush { Color = System.Windows.Media.Colors.Gray },
                    BorderThickness = new Thickness(2),
                    Width = 400,
                    Height = 255,
                    Header = stkTitle,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };

                Grid grdSettingsColumns = new Grid();
                // The first column (275) holds the right-aligned labels and editors. The second
                // (50) holds the left-aligned unit texts. Together they take 325 of the 400 wide
                // group box.
                grdSettingsColumns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(275) });
                grdSettingsColumns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                // Add specific properties to inside the group box
                StackPanel stkSpecificPropertiesPartOne = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                StackPanel stkSpecificPropertiesPartTwo = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                GradientStopCollection gscBlueGradient = new GradientStopCollection();
                gscBlueGradient.Add(new GradientStop { Color = System.Windows.Media.Color.FromRgb(0, 25, 75) });
                // The gradient runs from RGB (0, 25, 75) at offset 0 to (0, 20, 50) at offset 0.4.
                // The brushes below stretch it to EndPoint (0, 1.5) of the text's bounding box, so
                // offset 0.4 lands at 0.4 × 1.5 = 0.6 of the text height. Below that point the
                // last colour is held. Both bold unit texts share this one collection.
                gscBlueGradient.Add(new GradientStop { Color = System.Windows.Media.Color.FromRgb(0, 20, 50), Offset = 0.4 });

                //*******************************************
                // SPECIFIC PROPERTIES

                // Constant Range & Bottom Value
                StackPanel stkConstantRange = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                // stkConstantRangeUnits gets no children. It exists only to fill the first row of
                // the unit column.
                StackPanel stkConstantRangeUnits = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                DevExpress.Xpf.Editors.CheckEdit chkConstantRange = new DevExpress.Xpf.Editors.CheckEdit { Content = "Constant Range:  Bottom Value", VerticalAlignment = System.Windows.VerticalAlignment.Center, FontSize = 11, IsChecked = bConstantRange };
                stkConstantRange.Children.Add(chkConstantRange);
                stkConstantRange.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Value changes in the bottom value editor call
                // AnythingInSurfaces_From_SomeSpinEdit. Toggling the Constant Range box, in either
                // direction, calls StopOptimizationFromSetConstantBottomValue. Both starting
                // values are set in the initializers before the handlers are attached.
                DevExpress.Xpf.Editors.SpinEdit spnBottomValue = new DevExpress.Xpf.Editors.SpinEdit { EditValue = dBottomValue, Width = 70 };
                stkConstantRange.Children.Add(spnBottomValue);
                spnBottomValue.AddHandler(DevExpress.Xpf.Editors.BaseEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler(AnythingInSurfaces_From_SomeSpinEdit));
                chkConstantRange.AddHandler(DevExpress.Xpf.Editors.CheckEdit.CheckedEvent, new RoutedEventHandler(StopOptimizationFromSetConstantBottomValue));
                chkConstantRange.AddHandler(DevExpress.Xpf.Editors.CheckEdit.UncheckedEvent, new RoutedEventHandler(StopOptimizationFromSetConstantBottomValue));

                // dScale and Units
                StackPanel stkDScaleAndUnits = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };

                // Page and Map Units
                StackPanel stkPageAndMap = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                // The scale text reads the window's lblPageUnitsSingular once, at build time. For
                // instance, if that label shows "foot", the text is "Scale: 1 foot =". Later
                // changes to the label do not update this text. If the label's Content is null,
                // ToString throws, the outer catch reports it, and no tab is added.
                stkDScaleAndUnits.Children.Add(new TextBlock
                {
                    Text = "Scale: 1 " + lblPageUnitsSingular.Content.ToString() + " =",
                    FontWeight = FontWeights.Bold,
                    FontSize = 14,
                    Foreground = new LinearGradientBrush { ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation, StartPoint = new Point(0, 0), EndPoint = new Point(0, 1.5), GradientStops = gscBlueGradient },
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });
                stkDScaleAndUnits.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // The scale editor starts from dScale but is neither named nor given a handler
                // here. It is the third child of stkDScaleAndUnits, after the text and the 5 wide
                // spacer.
                stkDScaleAndUnits.Children.Add(new DevExpress.Xpf.Editors.SpinEdit { Width = 60, EditValue = dScale });
                stkPageAndMap.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Like the scale text, the map unit text in the right column is copied from
                // lblMapUnitsPlural when the tab is built.
                stkPageAndMap.Children.Add(new TextBlock
                {
                    Text = lblMapUnitsPlural.Content.ToString(),
                    FontWeight = FontWeights.Bold,
                    FontSize = 14,
                    Foreground = new LinearGradientBrush { ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation, StartPoint = new Point(0, 0), EndPoint = new Point(0, 1.5), GradientStops = gscBlueGradient },
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });

                // Offset Gap
                StackPanel stkOffset = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                StackPanel stkOffsetUnits = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                stkOffset.Children.Add(new System.Windows.Controls.Label { Content = "Vertical Offset Gap", FontSize = 11 });
                stkOffset.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                DevExpress.Xpf.Editors.SpinEdit spnOffsetGap = new DevExpress.Xpf.Editors.SpinEdit { EditValue = dOffsetGap, Width = 70 };
                stkOffset.Children.Add(spnOffsetGap);
                // Offset gap edits go to the same shared spin handler as the bottom value. The "%"
                // label beside it is the unit for this row.
                spnOffsetGap.AddHandler(DevExpress.Xpf.Editors.BaseEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler(AnythingInSurfaces_From_SomeSpinEdit));
                stkOffsetUnits.Children.Add(new System.Windows.Controls.Label { Content = "%", FontSize = 11 });

                // Horizontal Line Spacing
                StackPanel stkHorLines = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                StackPanel stkMapUnits1 = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                stkHorLines.Children.Add(new System.Windows.Controls.Label { Content = "Spacing of Horizontal Lines", FontSize = 11 });
                stkHorLines.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Increment and MinValue are decimals, matching the SpinEdit's decimal limits. The
                // 0.01 minimum keeps the spacing above zero, and the arrows step by 0.01, for
                // example 0.50 to 0.51. Value changes call AnythingInSurfaces_From_SomeSpinEdit.
                DevExpress.Xpf.Editors.SpinEdit spnHorLines = new DevExpress.Xpf.Editors.SpinEdit { EditValue = dSpacingHorizontalLines, Width = 70, Increment = 0.01M, MinValue = 0.01M };
                stkHorLines.Children.Add(spnHorLines);
                spnHorLines.AddHandler(DevExpress.Xpf.Editors.SpinEdit.EditValueChangedEvent, new DevExpress.Xpf.Editors.EditValueChangedEventHandler(AnythingInSurfaces_From_SomeSpinEdit));
                stkMapUnits1.Children.Add(new System.Windows.Controls.Label { Content = lblMapUnitsPlural.Content.ToString(), FontSize = 11 });

                // Minor
                StackPanel stkSpMajHz = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                // stkMinorHzUnits is another empty unit slot, for the minor horizontal row.
                StackPanel stkMinorHzUnits = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                stkSpMajHz.Children.Add(new System.Windows.Controls.Label { Content = "Minor Horizontal Lines", FontSize = 11 });
                stkSpMajHz.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Starts from the int count. MinValue 0 keeps the count from going negative. No
                // handler is attached to this editor.
                DevExpress.Xpf.Editors.SpinEdit spnMinHzLines = new DevExpress.Xpf.Editors.SpinEdit { EditValue = iMinorHorizontalLines, MinValue = 0, Width = 70 };
                stkSpMajHz.Children.Add(spnMinHzLines);

                // Vertical Line Spacing

                StackPanel stkVerLines = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                StackPanel stkMapUnits2 = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                stkVerLines.Children.Add(new System.Windows.Controls.Label { Content = "Spacing of Vertical Lines", FontSize = 11 });
                stkVerLines.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Unlike the horizontal spacing editor, this one sets no minimum and no increment,
                // and no handler is attached.
                DevExpress.Xpf.Editors.SpinEdit spnVerticalLines = new DevExpress.Xpf.Editors.SpinEdit { EditValue = dSpacingVerticalLines, Width = 70 };
                stkVerLines.Children.Add(spnVerticalLines);
                stkMapUnits2.Children.Add(new System.Windows.Controls.Label { Content = lblMapUnitsPlural.Content.ToString(), FontSize = 11 });

                // Minor
                StackPanel stkSpMajVz = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Height = 23, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                stkSpMajVz.Children.Add(new System.Windows.Controls.Label { Content = "Minor Vertical Lines", FontSize = 11 });
                stkSpMajVz.Children.Add(new System.Windows.Controls.Separator { Width = 5, Visibility = System.Windows.Visibility.Hidden });
                // Starts from the int count with a minimum of 0. Its width is set after
                // construction to the same 70 used by the other editors.
                DevExpress.Xpf.Editors.SpinEdit spnMinorVz = new DevExpress.Xpf.Editors.SpinEdit { EditValue = iMinorVerticalLines, MinValue = 0 };
                spnMinorVz.Width = 70;
                stkSpMajVz.Children.Add(spnMinorVz);

                // Add all of the stackpanels made above and add them to the appropriate display side with dividers between the boxes to space them out
                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                // Each row is a 3 high hidden separator followed by a 23 high row panel, so row n
                // starts at 26 × (n − 1) + 3. The right column uses the same step, so each unit
                // text lines up with its editor. For example, the offset row is third in both
                // columns and starts at 26 × 2 + 3 = 55.
                stkSpecificPropertiesPartOne.Children.Add(stkConstantRange);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartOne.Children.Add(stkDScaleAndUnits);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartOne.Children.Add(stkOffset);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartOne.Children.Add(stkHorLines);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartOne.Children.Add(stkSpMajHz);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartOne.Children.Add(stkVerLines);

                stkSpecificPropertiesPartOne.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                // Minor Vertical Lines is the seventh row on the left and has no partner on the
                // right, where the column stops after six rows.
                stkSpecificPropertiesPartOne.Children.Add(stkSpMajVz);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                // The empty unit panels still take 23 of height. Removing one would move every
                // unit text below it up by one row, out of line with its editor.
                stkSpecificPropertiesPartTwo.Children.Add(stkConstantRangeUnits);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartTwo.Children.Add(stkPageAndMap);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartTwo.Children.Add(stkOffsetUnits);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartTwo.Children.Add(stkMapUnits1);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartTwo.Children.Add(stkMinorHzUnits);

                stkSpecificPropertiesPartTwo.Children.Add(new Separator { Height = 3, Visibility = Visibility.Hidden });
                stkSpecificPropertiesPartTwo.Children.Add(stkMapUnits2);

                // Grid.SetColumn is an attached property, so each panel must be given its column
                // before or after being added to the grid; column 0 is the default.
                Grid.SetColumn(stkSpecificPropertiesPartOne, 0);
                Grid.SetColumn(stkSpecificPropertiesPartTwo, 1);
                grdSettingsColumns.Children.Add(stkSpecificPropertiesPartOne);
                grdSettingsColumns.Children.Add(stkSpecificPropertiesPartTwo);
                // The two-column grid becomes the whole content of the settings group box, under
                // the header that holds the title and the override check box.
                gbxGraphSettings.Content = grdSettingsColumns;

                // Set left/right side choices

                // Left and Right Side Choice Group
                StackPanel stkLeftAndRightSideChoice = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                // Header text for the second group box, followed by a 20 wide gap, the same layout
                // as the first header.
                stkLeftAndRightSideChoice.Children.Add(new System.Windows.Controls.Label { Content = "Additional Graph Options", Padding = new Thickness(1) });
                stkLeftAndRightSideChoice.Children.Add(new System.Windows.Controls.Separator { Width = 20, Visibility = System.Windows.Visibility.Hidden });

                // Left
                StackPanel stkSpecificSides = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
                // Three centred horizontal rows: station values (top and bottom), graph values
                // (left and right), and the Y axis inversion.
                StackPanel stkLeftSide = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                StackPanel stkRightSide = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };
                StackPanel stkInvertSide = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Bottom };

                // StationValuesOnTop
                DevExpress.Xpf.Editors.CheckEdit chkStationValuesOnTop = new DevExpress.Xpf.Editors.CheckEdit { Content = "Show Station Values on Top", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 11, IsChecked = bStationValuesOnTop };
                // Starts from bStationValuesOnTop. None of the five check boxes in this group gets
                // a handler in this method.
                stkLeftSide.Children.Add(chkStationValuesOnTop);
                stkLeftSide.Children.Add(new Separator { Width = 15, Visibility = Visibility.Hidden });

                // StationValuesOnBottom
                DevExpress.Xpf.Editors.CheckEdit chkStationValuesOnBottom = new DevExpress.Xpf.Editors.CheckEdit { Content = "Show Station Values on Bottom", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 11, IsChecked = bStationValuesOnBottom };
                // Starts from bStationValuesOnBottom and sits to the right of the top option,
                // after the 15 wide spacer.
                stkLeftSide.Children.Add(chkStationValuesOnBottom);

                // GraphValuesOnLeft
                DevExpress.Xpf.Editors.CheckEdit chkGraphValuesOnLeft = new DevExpress.Xpf.Editors.CheckEdit { Content = "Show Graph Values on Left", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 11, IsChecked = bGraphValuesOnLeft };
                // Starts from bGraphValuesOnLeft, on the second row.
                stkRightSide.Children.Add(chkGraphValuesOnLeft);
                stkRightSide.Children.Add(new Separator { Width = 15, Visibility = Visibility.Hidden });

                //GraphValuesOnRight
                DevExpress.Xpf.Editors.CheckEdit chkGraphValuesOnRight = new DevExpress.Xpf.Editors.CheckEdit { Content = "Show Graph Values on Right", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 11, IsChecked = bGraphValuesOnRight };
                // Starts from bGraphValuesOnRight, after the 15 wide spacer on the second row.
                stkRightSide.Children.Add(chkGraphValuesOnRight);

                //InvertYAxis
                DevExpress.Xpf.Editors.CheckEdit chkInvertYAxis = new DevExpress.Xpf.Editors.CheckEdit { Content = "Invert Y Axis", VerticalAlignment = System.Windows.VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, FontSize = 11, IsChecked = bInvertYAxis };
                // Starts from bInvertYAxis and is the only control on the third row.
                stkInvertSide.Children.Add(chkInvertYAxis);
                // Four 5 high spacers surround the three rows: one before each row and one after
                // the last. That adds 20 of spacing inside the 130 high group box.
                stkSpecificSides.Children.Add(new Separator { Height = 5, Visibility = Visibility.Hidden });
                stkSpecificSides.Children.Add(stkLeftSide);
                stkSpecificSides.Children.Add(new Separator { Height = 5, Visibility = Visibility.Hidden });
                stkSpecificSides.Children.Add(stkRightSide);
                stkSpecificSides.Children.Add(new Separator { Height = 5, Visibility = Visibility.Hidden });
                stkSpecificSides.Children.Add(stkInvertSide);
                stkSpecificSides.Children.Add(new Separator { Height = 5, Visibility = Visibility.Hidden });

                GroupBox gbxAdditionalProperties = new GroupBox
                {
                    BorderBrush = new SolidColorBrush { Color = System.Windows.Media.Colors.Gray },
                    BorderThickness = new Thickness(2),
                    Width = 400,
                    Height = 130,
                    Header = stkLeftAndRightSideChoice,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };

                //----------------------------
                Grid grdSettingsSides = new Grid();

                grdSettingsSides.Children.Add(stkSpecificSides);
                // A single-cell Grid wraps the vertical panel as the group box content.
                gbxAdditionalProperties.Content = grdSettingsSides;

                // In a horizontal panel, the 25 high hidden separator only sets a minimum row
                // height. The 255 high group box beside it sets the actual height.
                stkGraphPropertiesNLJoin.Children.Add(new Separator { Height = 25, Visibility = System.Windows.Visibility.Hidden });
                stkGraphPropertiesNLJoin.Children.Add(gbxGraphSettings);
                stkAdditionalProps.Children.Add(new Separator { Height = 15, Visibility = System.Windows.Visibility.Hidden });
                stkAdditionalProps.Children.Add(gbxAdditionalProperties);
                stkGraphSettingGroup.Children.Add(stkGraphPropertiesNLJoin);

                stkGraphSettingGroup.Children.Add(new Separator { Height = 15, Visibility = System.Windows.Visibility.Hidden });
                stkGraphSettingGroup.Children.Add(stkAdditionalProps);

                // Side spacers of 15, a middle gap of 30, the 160 wide band column and the 150
                // wide list column give stkMain a width of about 15 + 160 + 30 + 150 + 15 = 370.
                stkMain.Children.Add(new Separator { Width = 15, Visibility = System.Windows.Visibility.Hidden });
                stkMain.Children.Add(stkLeft);
                stkMain.Children.Add(new Separator { Width = 30, Visibility = System.Windows.Visibility.Hidden });
                stkMain.Children.Add(stkRight);
                stkMain.Children.Add(new Separator { Width = 15, Visibility = System.Windows.Visibility.Hidden });

                // The outer panel order is: top spacer, empty stkGraphBand, the band and surface
                // columns, the two settings group boxes, bottom spacer. It is then centred.
                stkGraphBandAndSurface.Children.Add(new Separator { Height = 15, Visibility = System.Windows.Visibility.Hidden });
                stkGraphBandAndSurface.Children.Add(stkGraphBand);
                stkGraphBandAndSurface.Children.Add(stkMain);
                stkGraphBandAndSurface.Children.Add(stkGraphSettingGroup);
                stkGraphBandAndSurface.Children.Add(new Separator { Height = 15, Visibility = System.Windows.Visibility.Hidden });
                stkGraphBandAndSurface.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                // Stop if there are no surfaces to select
                if (lstbxSurfaces.Items.Count == 0)
                {
                    // Reached only after the whole panel has been built. On this return, the panel
                    // is dropped without being added to the tab control, and the selected tab does
                    // not change.
                    System.Windows.MessageBox.Show("There are no attached FT surfaces that can be selected. Attach a new FT surface or remove one or more surfaces from another event band.  You can do so from the Manage Surfaces button on the Profile / Surfaces tab.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Check ShtGen instance and disable stkGraphBandAndSurface if necessary
                if (ShtGen == null)
                {
                    // Disabling the outer panel disables every control inside it. The tab is still
                    // added and visible, but the user cannot trigger any of its handlers.
                    stkGraphBandAndSurface.IsEnabled = false;
                }

                // A null sHeaderName throws here into the outer catch. An empty name skips the
                // tab, but the code after this block still runs: SelectedIndex moves to the last
                // existing tab, and ReloadSurfaceSettings gets a list box that is in no window.
                if (sHeaderName.Length > 0)
                {
                    // The ScrollViewer lets the tall settings panel scroll when the tab area is
                    // shorter than it.
                    ScrollViewer svwr = new ScrollViewer { Content = stkGraphBandAndSurface };

                    // With empty Content, only the box is drawn, just before the title. It starts
                    // from bVisible, and both Checked and Unchecked go to
                    // GraphEventVisibleChanged, so every toggle of the tab's visibility flag calls
                    // it.
                    DevExpress.Xpf.Editors.CheckEdit chkTabVisible = new DevExpress.Xpf.Editors.CheckEdit
                    {
                        Content = "",
                        IsChecked = bVisible,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                    };

                    chkTabVisible.AddHandler(DevExpress.Xpf.Editors.CheckEdit.CheckedEvent, new RoutedEventHandler(GraphEventVisibleChanged));
                    chkTabVisible.AddHandler(DevExpress.Xpf.Editors.CheckEdit.UncheckedEvent, new RoutedEventHandler(GraphEventVisibleChanged));

                    TextBlock txtGraphEventBand = new TextBlock
                    {
                        Text = sHeaderName, // Set the dynamic title here
                        FontFamily = new FontFamily("Calibri"),
                        FontWeight = FontWeights.Bold,
                        FontSize = 15,
                        Foreground = System.Windows.Media.Brushes.Black,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };

                    // The header panel puts the visibility check box before the bold 15 point
                    // Calibri title taken from sHeaderName.
                    StackPanel headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    headerPanel.Children.Add(chkTabVisible);
                    headerPanel.Children.Add(txtGraphEventBand);

                    // The settings sit inside the ScrollViewer as the tab's content. The tab
                    // item's Tag is the string "Graph", while the band combo's Tag is "Band".
                    DXTabItem dti = new DXTabItem
                    {
                        Content = svwr,
                        Header = headerPanel,
                        Tag = "Graph"
                    };

                    tcGraphEventBands.Items.Add(dti);
                    // The tab control's Tag is set to the int 1 every time a tab is added here.
                    tcGraphEventBands.Tag = 1;
                }

                // Selects the newest tab: with three tabs the index is 2, and with none it is −1,
                // meaning no selection. The reload that follows receives the list box whose
                // checked items already reflect the saved SIDs. It runs last, after the list has
                // been filled and, when a header name was given, after its tab has been added.
                tcGraphEventBands.SelectedIndex = tcGraphEventBands.Items.Count - 1;
                // Reload the surface settings
                ReloadSurfaceSettings(lstbxSurfaces);
            }
            catch (Exception Exception)
            {
                // Exceptions not handled by the RowsBAND catch end up here. Only the message is
                // shown, and whatever tab was already added stays in the tab control.
                System.Windows.MessageBox.Show("Error adding settings for Event Band: " + Exception.Message);
            }
        }
    }
}
