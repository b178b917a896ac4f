/*
 * Runs a password prompt window. The caller reads DialogResultTrue after the window closes. OK or
 * Enter sets it true, Cancel sets it false, and any other way of closing leaves the last value. On
 * activation the password box gets focus. On load an endless animation cycles the border colour,
 * and the window can be dragged by its body.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndEnterPassword.xaml
    /// </summary>
    public partial class wndEnterPassword : Window
    {
        public bool DialogResultTrue { get; set; }

        public wndEnterPassword()
        {
            InitializeComponent();

            this.Activated += WndEnterPassword_Activated;
            this.Loaded += wndProgress_Loaded;
            this.MouseLeftButtonDown += wndProgress_MouseLeftButtonDown;
            this.cmdOK.Click += cmdOK_Click;
            this.cmdCancel.Click += cmdCancel_Click;
            this.txtPassword.KeyDown += txtPassword_KeyDown;

        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResultTrue = true;
            this.Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResultTrue = false;
            this.Close();
        }

        private void WndEnterPassword_Activated(object sender, EventArgs e)
        {
            txtPassword.Focus();
            // With the text selected, typing replaces any earlier entry.
            txtPassword.SelectAll();
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter does the same as OK.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                DialogResultTrue = true;
                this.Close();
            }
        }

        private void wndProgress_Loaded(object sender, RoutedEventArgs e)
        {
            Color darkBlue = (Color)ColorConverter.ConvertFromString("#315C90");
            Color skyBlue = Colors.SkyBlue;

            ColorAnimation ca = new ColorAnimation(
                darkBlue,
                skyBlue,
                new Duration(TimeSpan.FromSeconds(3)));

            Storyboard sb = new Storyboard();

            // AutoReverse with Forever makes the colour swing dark blue to sky blue and back, 3
            // seconds each way. WPF requires the acceleration and deceleration ratios to sum to at
            // most 1; here they sum to 0.9.
            sb.RepeatBehavior = RepeatBehavior.Forever;
            sb.AutoReverse = true;

            sb.AccelerationRatio = 0.8;
            sb.DecelerationRatio = 0.1;

            sb.Children.Add(ca);

            try
            {
                System.Windows.Media.Animation.Storyboard.SetTarget(ca, this.brder);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(ca, new PropertyPath("BorderBrush.Color"));
                sb.Begin();
            }
            catch (Exception)
            {

            }
 
        }


        private void wndProgress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which this handler guarantees.
            this.DragMove();
        }
    }
}
