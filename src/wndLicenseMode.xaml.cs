/*
 * Lets the user choose between server and cloud licensing, stored in the application settings, and
 * check the extension license in or out. Each time licensing is checked, the check-in and
 * check-out buttons are reset from LightningNexGenModule._extensionState: check-in is enabled only
 * when the extension is enabled, and check-out only when it is not. CheckLicensing must run before
 * that field is read, because the buttons reflect whatever state the last call left. A cloud
 * check-out first runs the license service window modally and then rechecks; a server check-out
 * rechecks directly.
 */
using System;
using System.Windows;


namespace LightningNexGen {
   /// <summary>
   /// Interaction logic for wndLicenseMode.xaml
   /// </summary>
   public partial class wndLicenseMode : Window {
      public wndLicenseMode() {
         InitializeComponent();
         Loaded += wndLicenseMode_Loaded;
         cmdSave.Click += cmdSave_Click;
      }

      /// <summary>
      /// Settings are written only when one of the two options is checked; if neither is, nothing
      /// is saved and the window still closes.
      /// </summary>
      private void cmdSave_Click(object sender, RoutedEventArgs e) {
         if ( rdoServer.IsChecked.Value ) {
            Properties.Settings.Default.LicenseType = "Server";
            Properties.Settings.Default.Save();
            Globals.ProgressBox.WriteLine("Licensing method has been set to server licensing.", false);
         } else if ( rdoCloud.IsChecked.Value ) {
            Properties.Settings.Default.LicenseType = "Cloud";
            Properties.Settings.Default.Save();
            Globals.ProgressBox.WriteLine("Licensing method has been set to cloud licensing.", false);
         }
         this.Close();
      }

      private void wndLicenseMode_Loaded(object sender, RoutedEventArgs e) {
         // The two buttons are always set opposite to each other, so only the action that changes
         // the current state is offered.
         bool bLicensedCondition = LightningNexGenModule._extensionState == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Enabled;
         cmdCheckIn.IsEnabled = bLicensedCondition;
         cmdCheckOut.IsEnabled = !bLicensedCondition;
         // A stored value other than "Server" or "Cloud" leaves both radio buttons as the XAML
         // initialised them.
         if ( Properties.Settings.Default.LicenseType == "Server" ) {
            rdoServer.IsChecked = true;
            rdoCloud.IsChecked = false;
         } else if ( Properties.Settings.Default.LicenseType == "Cloud" ) {
            rdoServer.IsChecked = false;
            rdoCloud.IsChecked = true;
         }
      }

      /// <summary>
      /// Rechecks the license and refreshes the buttons before closing; any exception from the
      /// check is discarded, so the window closes either way.
      /// </summary>
      private void cmdClose_Click(object sender, RoutedEventArgs e) {
         try {
            LightningNexGenModule.CheckLicensing("LIGHTNINGNEXGEN");
            bool bLicensedCondition = LightningNexGenModule._extensionState == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Enabled;
            cmdCheckIn.IsEnabled = bLicensedCondition;
            cmdCheckOut.IsEnabled = !bLicensedCondition;
         } catch ( Exception ex ) { }
         this.Close();
      }

      /// <summary>
      /// Frees up the license of a cloud license.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void cmdCheckIn_Click(object sender, RoutedEventArgs e) {
         // The "CHECKIN" key is passed to the same CheckLicensing entry point used for checking
         // out, and the buttons are refreshed afterwards from the state it leaves.
         LightningNexGenModule.CheckLicensing("CHECKIN");
         bool bLicensedCondition = LightningNexGenModule._extensionState == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Enabled;
         cmdCheckIn.IsEnabled = bLicensedCondition;
         cmdCheckOut.IsEnabled = !bLicensedCondition;
      }

      /// <summary>
      /// Secures a cloud license to run the extension.
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void cmdCheckOut_Click(object sender, RoutedEventArgs e) {
         // A null license type becomes an empty string, which matches no case, so nothing happens
         // until a type has been saved.
         switch ( Properties.Settings.Default.LicenseType ?? "" ) {
            case "Cloud":
               wndLicenseService dlgLicenseService = new wndLicenseService();
               dlgLicenseService.Owner = this;
               dlgLicenseService.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               // ShowDialog blocks until the service window closes, so the check below sees
               // whatever that window checked out.
               dlgLicenseService.ShowDialog();

               LightningNexGenModule.CheckLicensing("LIGHTNINGNEXGEN");
               bool b = (LightningNexGenModule._extensionState == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Enabled);
               cmdCheckIn.IsEnabled = b;
               cmdCheckOut.IsEnabled = !b;
               break;
            case "Server":
               LightningNexGenModule.CheckLicensing("LIGHTNINGNEXGEN");
               bool bValid = (LightningNexGenModule._extensionState == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Enabled);
               cmdCheckIn.IsEnabled = bValid;
               cmdCheckOut.IsEnabled = !bValid;
               break;
         }
      }
   }
}
