/*
 * Cloud license service window. When it loads with no internet connection detected, it reads the
 * cached "SystemUserInfo" table, reports the days left on a borrowed license and stores a day
 * count in Globals.daysLeft. The log-in button shows wndLogin modally and, if that window reports
 * cloud authentication, sends the user, company, app, checkout type, borrow days, computer name
 * and MAC address from Globals to the license manager. The reply is a comma-separated string, and
 * its fields are written back to Globals.licenseId and either Globals.strExpDate or
 * Globals.strOldCompName.
 */
using ZALVITROLicenseManagement;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen {
   /// <summary>
   /// Interaction logic for wndLicenseService.xaml
   /// </summary>
   public partial class wndLicenseService : Window {
      private DateTime FlashTime = DateTime.Now;
      /// <summary>
      /// Client for the license update call made in CmdLogIn_Click.
      /// </summary>
      private DatabaseFunctions licenseManagement = new DatabaseFunctions();
      private Utilities licenseUtilities = new Utilities();

      private bool bError = false;
      private bool bNoLicenses = false;
      private bool bNoLicenseType = false;

      public wndLicenseService() {
         InitializeComponent();
         Loaded += wndLicenseService_Loaded;
         cmdLogIn.Click += CmdLogIn_Click;
         cmdCancel.Click += CmdCancel_Click;

         return;
      }

      private void wndLicenseService_Loaded(object sender, RoutedEventArgs e) {
         // Any exception from this probe is written to the progress box; the block below calls the
         // check again and uses its result.
         try { licenseUtilities.CheckForInternetConnection(); } catch ( Exception ex ) { Globals.ProgressBox.WriteLine("There was an error: " + ex.Message, false); }

         try {
            if ( !licenseUtilities.CheckForInternetConnection() ) {
               // Offline path: only row 0 of the cached table is read, so a table with no rows
               // throws, and the catch below logs it.
               Globals.dtTempLogin = licenseUtilities.LoadDataTable("SystemUserInfo");
               if ( Globals.dtTempLogin != null ) {
                  string strLicenseType = Globals.dtTempLogin.Rows[0]["LicenseTypeName"].ToString();
                  string strAppName = Globals.dtTempLogin.Rows[0]["AppName"].ToString();
                  string strExpDate = Globals.dtTempLogin.Rows[0]["ExpDate"].ToString();
                  string strLicenseType1 = Globals.dtTempLogin.Rows[0]["ComputerName"].ToString();
                  // DateTime.Parse uses the current culture; an ExpDate it cannot read throws, and
                  // the catch below logs it.
                  DateTime objDateTime = DateTime.Parse(strExpDate);

                  DateTime expDate = DateTime.Parse(strExpDate);
                  // diff runs from today's midnight to the stored expiry; an expiry at midnight
                  // ten days ahead gives TotalDays 10, which takes the first branch, and
                  // Duration().Days reports 10 whole days.
                  TimeSpan diff = expDate.Subtract(DateTime.Now.Date);
                  if ( diff.TotalDays > 0 ) {
                     System.Windows.MessageBox.Show($"You have { diff.Duration().Days } left of your borrowed license.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                     System.Windows.MessageBox.Show("ok!");

                  } else if ( diff.TotalDays < 15 ) {
                     System.Windows.MessageBox.Show($"You have {diff.TotalDays} left until your license for Lightning NexGen expires.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                  } else if ( diff.TotalDays <= 0 ) {
                     System.Windows.MessageBox.Show("Your license has expired.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                  }

                  // Only the day within the year is compared and the year is ignored: an expiry on
                  // day 120 checked on day 100 stores "20", and any expiry day number below
                  // today's stores "0".
                  int intExistingLicenseYear = objDateTime.DayOfYear;
                  if ( intExistingLicenseYear - DateTime.Now.DayOfYear >= 0 ) {
                     Globals.daysLeft = (intExistingLicenseYear - DateTime.Now.DayOfYear).ToString();
                  } else {
                     Globals.daysLeft = "0";
                  }
               }
            }
         } catch ( Exception ex ) {
            // Failures anywhere in the offline check are logged with the current method's details
            // rather than shown in a message box.
            Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);
         }


         return;
      } // end: wndLicenseService_Loaded

      private void CmdLogIn_Click(object sender, RoutedEventArgs e) {
         wndLogin dlgLogin = new wndLogin();
         // The login dialog is owned by the application's main window, not by this window.
         dlgLogin.Owner = Application.Current.MainWindow;
         dlgLogin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         dlgLogin.ShowDialog();
         // Returns unless wndLogin set isCloudAuthenticated; that property is set to true only by
         // a successful online validation, so closing the login window without it ends the
         // check-out here.
         try { if ( !dlgLogin.isCloudAuthenticated ) return; } catch ( Exception ex ) { Globals.ProgressBox.WriteLine("There was an error: " + ex.Message, false); }

         // Get the computer name from the operating system.
         try {
            // The computer name and MAC address are stored in Globals before the update call,
            // which sends both.
            Globals.computerName = licenseUtilities.GetComputerName();
            Globals.mac = licenseUtilities.getMacAddress().ToString();
            // The update is attempted only when a connection is detected and
            // GlobalFunctions.ValidateCloudLicenseIsAvailable returns true; otherwise the handler
            // ends without a message.
            if ( licenseUtilities.CheckForInternetConnection() && GlobalFunctions.ValidateCloudLicenseIsAvailable() ) {
               // The raw reply has trailing NUL characters removed, then its surrounding quotes,
               // and is then split on commas; for example a quoted reply true,42,99,PC1 gives the
               // four fields "true", "42", "99" and "PC1".
               string[] licenseResult = licenseManagement.UpdateLicenseManagement(Globals.licenseId, Globals.companyId, Globals.strUserId, Globals.strApp, "Standard", Globals.iCheckoutType, Globals.borrowDays, Globals.computerName, Globals.mac).Trim('\0').ToString().TrimStart('"').TrimEnd('"').Split(",");
               if ( licenseResult.Length > 0 ) {
                  string status = licenseResult[0].ToString().ToLower();
                  // The license id is taken from field 1 whatever the status is; a reply with
                  // fewer than two fields throws, and the catch below reports it as a check-out
                  // error.
                  Globals.licenseId = GlobalFunctions.intfromstr(licenseResult[1].ToString());
                  if ( status == "false" ) {
                     string error = licenseResult[2].ToString();
                  } else if ( status == "true" ) {
                     string car = licenseResult[2].ToString();
                     // When field 2 is "99", field 3 is read as the previous computer name and
                     // strExpDate keeps its earlier value; any other field 2 is stored as the
                     // expiry date.
                     if ( car == "99" ) {
                        Globals.strOldCompName = licenseResult[3].ToString();
                        MessageBox.Show("You have transferred your license from '" + Globals.strOldCompName + "' to this machine.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                     } else {
                        Globals.strExpDate = licenseResult[2].ToString();
                     }

                     // Expiry messages appear only for checkout type 2; a null or unreadable
                     // strExpDate makes DateTime.Parse throw here, which is shown by the catch
                     // below.
                     if ( Globals.iCheckoutType == 2 ) {
                        DateTime expDate = DateTime.Parse(Globals.strExpDate);
                        TimeSpan diff = expDate.Subtract(DateTime.Now.Date);
                        if ( diff.TotalDays > 0 ) {
                           MessageBox.Show("You have checked out your license.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        } else if ( diff.TotalDays < 15 ) {
                           System.Windows.MessageBox.Show($"You have {diff.TotalDays} left until your license for Lightning NexGen license expires.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        } else if ( diff.TotalDays <= 0 ) {
                           System.Windows.MessageBox.Show("Your license has expired.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                     }
                  }
               }
            }
         } catch ( Exception ex ) {
            // Parsing failures and service-call exceptions in this block are all reported through
            // this one error box.
            System.Windows.MessageBox.Show("There was an error attempting to check out a license from the cloud: " + ex.Message + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
         }
      }


      private void CmdCancel_Click(object sender, RoutedEventArgs e) {
         this.Close();
      }
   }
}
