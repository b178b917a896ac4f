/*
 * Code-behind helpers for the alignment sheet window. They add event-crossing rows to an ADO
 * recordset, filter material items by their category's MatEVENT flag, and reload materials and
 * surfaces. They also build ownership band and custom table mapping rows as list items, and run
 * the label and grid scroll animations. AnimateInOrOut ties the match line width check to the
 * Generate Tiles button: it enables the button only while the notice label is Hidden.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ADODB;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using grid = DevExpress.Xpf.Grid;
using WindowsBase = System.Windows;



namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// Inserts an event crossing record for a parcel
        /// </summary>
        /// <param name="glbrst"></param>
        /// <param name="Layer"></param>
        /// <param name="Hdl"></param>
        /// <param name="iPARCEL_ID"></param>
        /// <param name="Entity_ID"></param>
        /// <param name="OID"></param>
        /// <param name="AID"></param>
        public void InsertEventCrossing(Recordset glbrst, string Layer, string Hdl, int iPARCEL_ID, int Entity_ID, int OID, int AID)
        {
            // Any failure from AddNew through Update is written to the progress box and not
            // rethrown, so the caller carries on either way.
            try
            {

                // AddNew opens a new row in the caller's recordset; the field values below are
                // only stored once Update runs at the end.
                glbrst.AddNew();
                glbrst.Fields["RefTable_ID"].Value = iPARCEL_ID;
                // RefTable and Layer both take the Layer argument, so the two columns always match
                // for rows written here.
                glbrst.Fields["RefTable"].Value = Layer;
                // Every row written here is typed as a polygon and flagged Closed = 1, whatever
                // layer is passed in.
                glbrst.Fields["Etype"].Value = "esriGeometryPolygon";
                glbrst.Fields["Layer"].Value = Layer;
                // The Handle column is filled from OID, not from the Hdl argument.
                glbrst.Fields["Handle"].Value = OID;
                glbrst.Fields["Closed"].Value = 1;
                glbrst.Fields["Entity_ID"].Value = Entity_ID;
                glbrst.Fields["AID"].Value = AID;
                // ProjID is the window's current project id, not a parameter, so it must be set
                // before this is called.
                glbrst.Fields["ProjID"].Value = ProjID;

                glbrst.Update();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Insert eventcrossing Failed:  " + ex.Message);

            }
        }



        /// <summary>
        /// Shows Only Points For Surface Materials (excludes line materials) 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool ShowOnlyPointsFilter(object item)
        {
            // A null item survives the cast and is caught by the check below; any other type than
            // MaterialDescription makes the cast throw.
            var mat = (MaterialDescription)item;

            if (mat != null && (object)mat != DBNull.Value)
            {
                // Only MatEVENT == 1 passes. For example a category with MatEVENT 2 is rejected
                // here and also by ShowOnlyLinesFilter, which accepts only 0.
                if (mat.MaterialCategory.MatEVENT == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shows Only Lines For Surface Materials (excludes point materials)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool ShowOnlyLinesFilter(object item)
        {
            // Same cast and null handling as ShowOnlyPointsFilter; the two filters differ only in
            // the MatEVENT value they accept.
            var mat = (MaterialDescription)item;

            if (mat != null && (object)mat != DBNull.Value)
            {
                // Only MatEVENT == 0 passes, so a material matches at most one of the two filters.
                if (mat.MaterialCategory.MatEVENT == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes Material Data By Looking At the Category Stage State
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RefreshMaterials(object sender, WindowsBase.RoutedEventArgs e)
        {
            try
            {
                // Wraps LoadMaterialControls so it can be wired directly as a routed event
                // handler; the sender and event args are not used.
                LoadMaterialControls();
            }
            catch (Exception e_)
            {

            }
        }


        #region Animations
        /// <summary>
        /// Shrink To Nothing
        /// </summary>
        public void FadeToTransparent()
        {
            try
            {
                // No From value is set, so both animations start from the label's current font
                // size and opacity, even mid-way through a previous fade.
                DoubleAnimation animation = new DoubleAnimation();
                animation.To = 0;
                animation.Duration = TimeSpan.FromSeconds(1.25);
                // BeginAnimation replaces any running animation on the same property. Calling this
                // during FadeFromTransparent therefore reverses the fade smoothly instead of
                // stacking the two.
                this.lblNoElevationSource.BeginAnimation(TextBlock.FontSizeProperty, animation);

                // The opacity fade runs in parallel with the font shrink and uses the same 1.25
                // second duration, so both reach 0 together.
                DoubleAnimation animation2 = new DoubleAnimation();
                animation2.To = 0;
                animation2.Duration = TimeSpan.FromSeconds(1.25);
                lblNoElevationSource.BeginAnimation(OpacityProperty, animation2);
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Unable to animate text, which threw an error.  " + e.Message);
            }
        }

        /// <summary>
        /// Grow From Nothing
        /// </summary>
        public void FadeFromTransparent()
        {
            try
            {
                // The animated values hold at their end after finishing, so this method is what
                // brings the label back from FadeToTransparent's 0 size and 0 opacity.
                DoubleAnimation animation = new DoubleAnimation();
                // Grows the font to a fixed 20, regardless of the size the label had before it was
                // shrunk.
                animation.To = 20;
                animation.Duration = TimeSpan.FromSeconds(1.25);
                this.lblNoElevationSource.BeginAnimation(TextBlock.FontSizeProperty, animation);

                DoubleAnimation animation2 = new DoubleAnimation();
                // Opacity goes back to 1, fully opaque, over the same 1.25 seconds as the font
                // growth.
                animation2.To = 1;
                animation2.Duration = TimeSpan.FromSeconds(1.25);
                lblNoElevationSource.BeginAnimation(OpacityProperty, animation2);
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Unable to animate text, which threw an error.  " + e.Message);
            }
        }


        private void AnimationColor()
        {
            try
            {
                try
                {
                    // AutoReverse makes each cycle go Red to Salmon and back, 400 ms each way, 800
                    // ms per full pulse, repeating until stopped.
                    ColorAnimation ca = new ColorAnimation
                    {
                        From = Colors.Red,
                        To = Colors.Salmon,
                        Duration = TimeSpan.FromMilliseconds(400),
                        AutoReverse = true,
                        EasingFunction = new QuadraticEase
                        {
                            EasingMode = EasingMode.EaseOut
                        },
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    System.Windows.Media.Animation.Storyboard.SetTarget(ca, lblUnacceptableNotice);
                    // The property path reaches into the label's Foreground brush and animates its
                    // Color, not the Foreground property itself.
                    System.Windows.Media.Animation.Storyboard.SetTargetProperty(ca, new PropertyPath("Foreground.Color"));

                    System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
                    sb.Children.Add(ca);

                    // Begin with no argument works here because the target was set as an object
                    // with SetTarget, not looked up by name.
                    sb.Begin();
                }
                catch (Exception e)
                {

                }
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error Animating: " + e.Message);
            }

        }


        /// <summary>
        /// Animates the notice that the current value is not acceptable
        /// </summary>
        /// <param name="MinVal"></param>
        /// <param name="MaxVal"></param>
        private void AnimateInOrOut(double MinVal, double MaxVal)
        {
            // The range is half-open: with MinVal 1 and MaxVal 10, a width of 1 is accepted but 10
            // is not, and 0.5 is rejected. The doubles are cast to decimal to compare with the
            // spin editor's decimal Value.
            if (numSetMatchLineWidth.Value >= (decimal)MaxVal || numSetMatchLineWidth.Value < (decimal)MinVal)
            {
                // Only a Hidden notice is shown; if it is already Visible, nothing restarts, so
                // repeated out-of-range edits do not stack animations.
                if (lblUnacceptableNotice.Visibility == WindowsBase.Visibility.Hidden)
                {
                    // The notice is made Visible before the storyboard starts, so the opacity
                    // animation from 0 to 1 can be seen.
                    lblUnacceptableNotice.Visibility = WindowsBase.Visibility.Visible;

                    Duration duration = new Duration(TimeSpan.FromMilliseconds(400));
                    // The colour pulse repeats forever with AutoReverse, so the notice keeps
                    // flashing until the value comes back into range.
                    ColorAnimation ca = new ColorAnimation
                    {
                        From = Colors.LightSalmon,
                        To = Colors.Red,
                        Duration = duration,
                        AutoReverse = true,
                        EasingFunction = new QuadraticEase
                        {
                            EasingMode = EasingMode.EaseOut
                        },
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    // Fades the notice in from fully transparent to opaque over the same 400 ms as
                    // one half of the colour pulse.
                    DoubleAnimation da = new DoubleAnimation(0, 1, duration);

                    System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
                    sb.AutoReverse = false;
                    // WPF requires AccelerationRatio plus DecelerationRatio to be at most 1; 0.3 +
                    // 0.3 = 0.6 meets that.
                    sb.AccelerationRatio = .3;
                    sb.DecelerationRatio = .3;

                    sb.Children.Add(da);
                    sb.Children.Add(ca);
                    try
                    {
                        System.Windows.Media.Animation.Storyboard.SetTarget(ca, lblUnacceptableNotice);
                        System.Windows.Media.Animation.Storyboard.SetTargetProperty(ca, new PropertyPath("Foreground.Color"));

                        System.Windows.Media.Animation.Storyboard.SetTarget(da, lblUnacceptableNotice);
                        System.Windows.Media.Animation.Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));

                        // Begin with the label as the containing object and Compose handoff blends
                        // these animations with any still running on the label, rather than
                        // cutting them off.
                        sb.Begin(lblUnacceptableNotice, HandoffBehavior.Compose);

                    }
                    catch (Exception e)
                    {

                    }
                }
            }
            else
            {
                // Reached when the value is back in range; only a Visible notice is faded out, so
                // an already Hidden one is left alone.
                if (lblUnacceptableNotice.Visibility == WindowsBase.Visibility.Visible)
                {
                    Duration duration = new Duration(TimeSpan.FromMilliseconds(400));
                    ColorAnimation ca = new ColorAnimation
                    {
                        From = Colors.LightSalmon,
                        To = Colors.Red,
                        Duration = duration,
                        EasingFunction = new QuadraticEase
                        {
                            EasingMode = EasingMode.EaseOut
                        },
                        AutoReverse = true,
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    // Opacity runs from 1 down to 0, the reverse of the fade-in above.
                    DoubleAnimation da = new DoubleAnimation(1, 0, duration);

                    System.Windows.Media.Animation.Storyboard sb = new System.Windows.Media.Animation.Storyboard();
                    sb.AutoReverse = false;
                    sb.AccelerationRatio = .3;
                    sb.DecelerationRatio = .3;
                    // Only the opacity animation is added to this storyboard; the colour animation
                    // is given a target below but is not a child, so it does not run.
                    sb.Children.Add(da);
                    try
                    {
                        System.Windows.Media.Animation.Storyboard.SetTarget(da, lblUnacceptableNotice);
                        System.Windows.Media.Animation.Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
                        System.Windows.Media.Animation.Storyboard.SetTarget(ca, lblUnacceptableNotice);
                        System.Windows.Media.Animation.Storyboard.SetTargetProperty(ca, new PropertyPath("Foreground.Color"));
                        sb.Begin(lblUnacceptableNotice, HandoffBehavior.Compose);
                    }
                    catch (Exception e)
                    {

                    }
                    // Visibility is set right after Begin returns, and the check below reads it,
                    // so the button state follows the range check at once, not after the 400 ms
                    // fade.
                    lblUnacceptableNotice.Visibility = WindowsBase.Visibility.Hidden;
                }
            }


            // Any visibility other than Hidden, Collapsed included, disables Generate Tiles.
            if (lblUnacceptableNotice.Visibility == WindowsBase.Visibility.Hidden)
            {
                cmdGenerateTiles.IsEnabled = true;
            }
            else
            {
                cmdGenerateTiles.IsEnabled = false;
            }
        }


        /// <summary>
        /// Path: Generation/General/NumSetMatchLineWidth
        /// </summary>
        private void table_CustomScrollAnimation(object sender, grid.CustomScrollAnimationEventArgs e)
        {
            // Replacing e.Storyboard makes the grid run this storyboard for the scroll instead of
            // its default one.
            e.Storyboard = new Storyboard();
            // An exponent of 8 with EaseOut covers most of the distance early and then slows
            // sharply, spread over 1.2 seconds.
            ExponentialEase easing = new ExponentialEase { Exponent = 8, EasingMode = EasingMode.EaseOut };
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = e.OldOffset,
                To = e.NewOffset,
                Duration = new Duration(TimeSpan.FromMilliseconds(1200)),
                EasingFunction = easing,
            };
            e.Storyboard.Children.Add(animation);
        }

        /// <summary>
        /// Path: Generation/Ownership Band
        /// </summary>
        private void Table_CustomScrollAnimation(object sender, grid.CustomScrollAnimationEventArgs e)
        {
            // Same approach as table_CustomScrollAnimation, but for the grid wired to this
            // handler, with a shorter 600 ms scroll.
            e.Storyboard = new Storyboard();
            // ExponentialEase with Exponent 0 gives straight linear motion from the old offset to
            // the new one.
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = e.OldOffset,
                To = e.NewOffset,
                Duration = new Duration(TimeSpan.FromMilliseconds(600)),
                EasingFunction = new ExponentialEase { Exponent = 0 },
            };
            e.Storyboard.Children.Add(animation);
        }
        #endregion

        public void AddSurface(wndElevationSource wndElevSource)
        {
            try
            {
                // The surface name is read from the elevation source window's text box; the code
                // below does not use it further.
                string selectedTable = wndElevSource.txtSurfaceName.Text;

                double MinValue = 0;
                double MaxValue = 0;

                // The draw-profile check box is enabled as soon as a surface is added, even if
                // reloading fails below.
                chkProfDrawProfile.IsEnabled = true;

                try
                {
                    // Reloads the shared Globals.SurfaceList for this alignment (AID). If this
                    // fails, the steps below work on whatever list contents remain.
                    GlobalFunctions.LoadSurfaces(AID, Globals.SurfaceList);
                }
                catch (Exception e)
                {
                    Globals.ProgressBox.WriteLine(e.Message);
                }

                // Min and max Z are computed only over surfaces flagged DrawInProfile. The values
                // start at 0 and are filled by reference; elevation data and vertical scale are
                // refreshed only when the helper returns true.
                if (GlobalFunctions.GetMinMaxZFromMultipleSurfaces(Globals.SurfaceList.Where(x => x.DrawInProfile).ToList(), ref MinValue, ref MaxValue))
                {
                    try
                    {
                        ReLoadMyElevationData();
                    }
                    catch (Exception e)
                    {
                        Globals.ProgressBox.WriteLine(e.Message);
                    }
                    // The scale is set after the reload, using the same DrawInProfile subset that
                    // was used for the min/max check.
                    SetMinimumVerticalScale(Globals.SurfaceList.Where(x => x.DrawInProfile).ToList());
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        public void AddOwnershipFieldToOwnerBandX(string sFieldName, string sTextStyle)
        {
            try
            {
                // Each ownership band entry is one list item holding a field name picker and a
                // text style picker side by side.
                ListBoxEditItem lbi = new ListBoxEditItem() { Height = 45, Width = 360, MaxWidth = 600, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, HorizontalContentAlignment = WindowsBase.HorizontalAlignment.Center };
                StackPanel outterSP = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, VerticalAlignment = WindowsBase.VerticalAlignment.Center };

                Label lblTextStyle = new Label() { Content = "Text Style", Padding = new WindowsBase.Thickness(1), FontSize = 11, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center };
                // The ItemTemplate comes from a TextStyle resource looked up with TryFindResource;
                // if none is found, the cast yields null and the default template is used.
                ComboBoxEdit cboTextStyle = new ComboBoxEdit() { Width = 150, Height = 22, NullText = "Select Text Style", FontSize = 11, Tag = @"TextStyle", IsTextEditable = false, AllowSpinOnMouseWheel = true, ItemTemplate = (DataTemplate)TryFindResource(@"TextStyle") };



                cboTextStyle.ItemsSource = Globals.AllTextStyles;


                // Items show TextStyleName while the combo's value is the style's TSYMID.
                cboTextStyle.DisplayMember = @"TextStyleName";
                cboTextStyle.ValueMember = @"TSYMID";
                cboTextStyle.ItemsSource = Globals.AllTextStyles;
                StackPanel TextStyleStack = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, Width = 170 };
                TextStyleStack.Children.Add(lblTextStyle);
                TextStyleStack.Children.Add(cboTextStyle);






                Label lblType = new Label() { Content = "Field Name", Padding = new WindowsBase.Thickness(1), FontSize = 11, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center };
                ComboBoxEdit cboType = new ComboBoxEdit() { NullText = "Select Field", IsTextEditable = false, Height = 22, Width = 150, FontSize = 11, Tag = @"Type", Foreground = new SolidColorBrush(Colors.Black) };
                // TOP 1 limits the query to at most one row; only the column names of the Property
                // table are used to fill the field list.
                foreach (DataColumn dc in GlobalFunctions.QueryDataTable("SELECT TOP 1 * FROM [Property]", @"").Columns)
                {

                    cboType.Items.Add(dc.ColumnName);

                }

                StackPanel TypeStack = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, Width = 170 };
                TypeStack.Children.Add(lblType);
                TypeStack.Children.Add(cboType);


                // The field name stack comes first, then a Wingdings glyph label, then the text
                // style stack, so each row reads field on the left and style on the right.
                outterSP.Children.Add(TypeStack);
                outterSP.Children.Add(new Label() { Content = "ð", FontFamily = new FontFamily(@"Wingdings"), Padding = new System.Windows.Thickness(2), FontSize = 20, VerticalAlignment = WindowsBase.VerticalAlignment.Bottom }); ;
                outterSP.Children.Add(TextStyleStack);

                // The text style is preselected by name through the shared helper; the field is
                // preselected only when a name is given.
                GlobalFunctions.SelectItemInTextStylesDropDownByName(cboTextStyle, sTextStyle);
                if (!string.IsNullOrEmpty(sFieldName))
                {
                    // IndexOf returns -1 when sFieldName is not one of the Property columns, which
                    // leaves the combo with no selection.
                    cboType.SelectedIndex = cboType.Items.IndexOf(sFieldName);
                }


                lbi.Content = outterSP;
                // The item is appended to lstbxOwnershipBand, so rows appear in the order this
                // method is called.
                lstbxOwnershipBand.Items.Add(lbi);
            }
            catch (Exception e)
            {

            }
        }

        public void AddOwnershipCustomTableX(string Source, string Target)
        {
            try
            {
                try
                {
                    // Nothing is added unless a template table is selected, because the target
                    // column list depends on that selection.
                    if (cboOwnershipTemplateTable.SelectedIndex > -1)
                    {
                        ComboBoxEdit colSource = new ComboBoxEdit() { Height = 22, FontSize = 11, Width = 150, IsTextEditable = false, IsReadOnly = false };
                        ComboBoxEdit colTarget = new ComboBoxEdit() { Height = 22, FontSize = 11, Width = 150, IsTextEditable = false, IsReadOnly = false };


                        // Both full tables are queried, but only their column lists are used to
                        // fill the source combo.
                        DataTable dt = GlobalFunctions.QueryDataTable(@"SELECT * FROM [Property]", @"");
                        DataTable dt2 = GlobalFunctions.QueryDataTable(@"SELECT * FROM [PropLocation]", @"");





                        // Property columns are listed first, then PropLocation columns. If both
                        // tables share a column name it appears twice, and IndexOf below selects
                        // the first, the Property one.
                        foreach (DataColumn dc in dt.Columns)
                        {

                            colSource.Items.Add(dc.ColumnName.ToString());
                        }
                        foreach (DataColumn dc2 in dt2.Columns)
                        {

                            colSource.Items.Add(dc2.ColumnName.ToString());
                        }



                        // Target choices are the column names of the selected template table in
                        // ThisLayout.
                        foreach (string i in GlobalFunctions.GetLayoutColumnNames(cboOwnershipTemplateTable.SelectedItem.ToString(), ThisLayout))
                        {
                            colTarget.Items.Add(i);

                        }


                        StackPanel sp1 = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, Width = 170 };
                        StackPanel sp2 = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, Width = 170 };

                        Label lblColSource = new Label() { Content = "Ownership Field Name", HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, FontSize = 11, Padding = new WindowsBase.Thickness(1) };
                        Label lblColTarget = new Label() { Content = "LNX Template Field Name", HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, FontSize = 11, Padding = new WindowsBase.Thickness(1) };
                        Label lblArrow = new Label() { Content = "ð", FontFamily = new FontFamily(@"Wingdings"), Padding = new System.Windows.Thickness(2), FontSize = 20, VerticalAlignment = WindowsBase.VerticalAlignment.Bottom };

                        StackPanel sp3 = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, VerticalAlignment = WindowsBase.VerticalAlignment.Center };

                        sp1.Children.Add(lblColSource);
                        sp1.Children.Add(colSource);

                        sp2.Children.Add(lblColTarget);
                        sp2.Children.Add(colTarget);

                        sp3.Children.Add(sp1);
                        sp3.Children.Add(lblArrow);
                        sp3.Children.Add(sp2);

                        ListBoxEditItem lbi = new ListBoxEditItem() { Height = 45, Width = 360, MaxWidth = 600, HorizontalAlignment = WindowsBase.HorizontalAlignment.Center, HorizontalContentAlignment = WindowsBase.HorizontalAlignment.Center, Content = sp3 };


                       


                        // The row is added to the list before its selections are made, so it
                        // appears even when Source or Target match nothing.
                        lstbxOwnershipCustomTableItems.Items.Add(lbi);



                        // Source and Target must not be null because Length is read. An empty
                        // string or a name missing from the list leaves that combo unselected.
                        if (Source.Length > 0 && colSource.Items.IndexOf(Source) > -1)
                        {
                            colSource.SelectedIndex = colSource.Items.IndexOf(Source);
                        }
                        if (Target.Length > 0 && colTarget.Items.IndexOf(Target) > -1)
                        {
                            colTarget.SelectedIndex = colTarget.Items.IndexOf(Target);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure while querying or building the row is reported to the progress box
                    // with this message, and no row is added if the failure came before the
                    // Items.Add call.
                    Globals.ProgressBox.WriteLine("Error getting document fields for template And the database  " + e.Message);
                }
            }
            catch (Exception e)
            {

            }
        }

    }

}
