/*
 * Cloud login dialog. It copies the typed credentials into Globals.strUserId and Globals.strPwd,
 * then either validates them online through ValidateUser or, with no connection detected, checks
 * them against the cached "SystemUserInfo" table. Callers read isCloudAuthenticated after
 * ShowDialog returns; only an online validation returning HTTP 200 sets it to true. With "remember
 * me" checked, the user name and a DPAPI-protected password go into the application settings, and
 * the Loaded handler restores them through UnprotectPassword. Pressing Enter in the password box
 * submits the form, and a double-click while Ctrl and Alt are both held clears the saved license
 * type.
 */
using ZALVITROLicenseManagement;
using DevExpress.Xpf.Editors;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace LightningNexGen {
   /// <summary>
   /// Interaction logic for wndLogin.xaml
   /// </summary>
   public partial class wndLogin : Window {        
      public DatabaseFunctions licenseManagement = new DatabaseFunctions();
      public Utilities licenseUtilities = new Utilities();
      /// <summary>
      /// Filled through a ref argument by CheckTempLoginValidation; codes 1 to 3 select the offline
      /// error messages.
      /// </summary>
      private int errorCode = 0;

      public wndLogin() {
         InitializeComponent();
         Loaded += wndLogin_Loaded;
         MouseDoubleClick += wndLogin_MouseDoubleClick;
         cmdClose.Click += CmdClose_Click;
         cmdSubmit.Click += CmdSubmit_Click; ;
         // Enter in the password box runs the same path as the submit button.
         txtPassword.KeyDown += new KeyEventHandler(txtPassword_KeyDown);
         this.MouseDoubleClick += new MouseButtonEventHandler(wndLogin_MouseDoubleClick);
      }

      /// <summary>
      /// The offline path never sets this property, so after an offline login it keeps its previous
      /// value, which is false for a new window.
      /// </summary>
      public bool isCloudAuthenticated { get; set; }

      /// <summary>
      /// Closing either stores or blanks the remembered credentials, depending on the checkbox; any
      /// settings error is discarded so that the window still closes.
      /// </summary>
      private void CmdClose_Click(object sender, RoutedEventArgs e) {
         try {
            if ( chkRememberMe.IsChecked.Value ) {
               Properties.Settings.Default.CloudUser = txtUsername.Text.Trim();
               Properties.Settings.Default.CloudPassword = ProtectPassword(txtPassword.Text.Trim());
               Properties.Settings.Default.RememberMe = chkRememberMe.IsChecked.Value;
            } else {
               Properties.Settings.Default.CloudUser = "";
               Properties.Settings.Default.CloudPassword = "";
               Properties.Settings.Default.RememberMe = chkRememberMe.IsChecked.Value;
            }
            Properties.Settings.Default.Save();
         } catch ( Exception ex ) { }
         this.Close();
      }

      private void CmdSubmit_Click(object sender, RoutedEventArgs e) {
         try {
            // The credentials are saved before any validation, so they stay remembered even when
            // the login then fails.
            if ( chkRememberMe.IsChecked.Value ) {
               Properties.Settings.Default.CloudUser = txtUsername.Text.Trim();
               Properties.Settings.Default.CloudPassword = ProtectPassword(txtPassword.Text.Trim());
               Properties.Settings.Default.RememberMe = chkRememberMe.IsChecked.Value;
               Properties.Settings.Default.Save();
            }
         } catch ( Exception ex ) { }

         try {
            Globals.strUserId = txtUsername.Text.Trim();
            // These Globals are set before the branch because ValidateUser below reads them, and
            // the license service window reads strUserId later.
            Globals.strPwd = txtPassword.Text.Trim();

            if ( !licenseUtilities.CheckForInternetConnection() ) {
               System.Windows.MessageBox.Show("No internet connection seems to be available.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);

               Globals.dtTempLogin = licenseUtilities.LoadDataTable("SystemUserInfo");

               if ( Globals.dtTempLogin != null ) {
                  string strLicenseType = "Standard";
                  // edays starts as the checkout type and strLicenseType starts as "Standard";
                  // both are passed by reference so the validator can replace them.
                  string edays = Globals.iCheckoutType.ToString();
                  if ( !licenseUtilities.CheckTempLoginValidation(Globals.dtTempLogin, ref errorCode, txtUsername.Text.Trim(), txtPassword.Text.Trim(), ref edays, ref strLicenseType) ) {
                     // A failed validation with a code other than 1, 2 or 3 returns without any
                     // message.
                     if ( errorCode == 1 ) {
                        System.Windows.MessageBox.Show("Invalid Check-Out.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                     } else if ( errorCode == 2 ) {
                        System.Windows.MessageBox.Show("Your Borrowed License has Expired.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                     } else if ( errorCode == 3 ) {
                        System.Windows.MessageBox.Show("Log in Failed.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                     }
                     return;
                  }

                  string strLicenseType1 = Globals.dtTempLogin.Rows[0]["ComputerName"].ToString();
                  Globals.strUserId = txtUsername.Text.Trim();
                  Globals.strPwd = txtPassword.Text.Trim();

                  // After an offline validation, the service window opens modally; its Loaded
                  // handler reports the remaining borrowed days from the same cached table.
                  wndLicenseService dlgLicensService = new wndLicenseService();
                  dlgLicensService.Owner = Application.Current.MainWindow;
                  dlgLicensService.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                  dlgLicensService.ShowDialog();

                  if ( chkRememberMe.IsChecked.Value ) {
                     Properties.Settings.Default.CloudUser = txtUsername.Text.Trim();
                     Properties.Settings.Default.CloudPassword = ProtectPassword(txtPassword.Text.Trim());
                     Properties.Settings.Default.Save();
                  }

                  this.Close();
               } else {
                  System.Windows.MessageBox.Show("Cannot log in!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                  this.Close();
               }
            } else if ( licenseUtilities.CheckForInternetConnection() ) {
               // Only HTTP 200 counts as success; any other status clears the flag and keeps the
               // window open for another attempt.
               if ( licenseManagement.ValidateUser(Globals.strUserId, Globals.strPwd, Globals.CLIENTAPP_ID).HttpStatusCode == HttpStatusCode.OK ) {
                  isCloudAuthenticated = true;
                  Properties.Settings.Default.RememberMe = chkRememberMe.IsChecked.Value;

                  if ( chkRememberMe.IsChecked.Value ) {
                     Properties.Settings.Default.CloudUser = txtUsername.Text.Trim();
                     Properties.Settings.Default.CloudPassword = ProtectPassword(txtPassword.Text.Trim());
                  } else {
                     Properties.Settings.Default.RememberMe = chkRememberMe.IsChecked.Value;
                  }
                  Properties.Settings.Default.Save();
                  this.Close();
               } else {
                  isCloudAuthenticated = false;
                  System.Windows.MessageBox.Show("Invalid Email or Password. Please check your credentials!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
               }
            }
         } catch ( Exception ex ) {
            // Any exception, including a failed service call, is shown as the same credentials
            // warning, and the window stays open.
            System.Windows.MessageBox.Show("Invalid Email or Password. Please check your credentials!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
         }
      }

      private void wndLogin_Loaded(object sender, RoutedEventArgs e) {
         // The checkbox always follows the saved setting, but the fields are filled only when
         // RememberMe is set.
         chkRememberMe.IsChecked = Properties.Settings.Default.RememberMe;
         if ( Properties.Settings.Default.RememberMe ) {
            txtUsername.Text = Properties.Settings.Default.CloudUser;
            txtPassword.Text = UnprotectPassword(Properties.Settings.Default.CloudPassword);
         }
      }

      /// <summary>
      /// DPAPI with CurrentUser scope means only the same Windows user can decrypt the value;
      /// Base64 makes the bytes storable as a string setting. A null input returns "" and an empty
      /// one returns itself.
      /// </summary>
      private static string ProtectPassword(string password) {
         if ( string.IsNullOrEmpty(password) ) return password ?? "";
         byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
         return Convert.ToBase64String(data);
      }

      /// <summary>
      /// A value that is not Base64, or that DPAPI cannot decrypt, is returned unchanged, so the
      /// text box shows the stored string as it is.
      /// </summary>
      private static string UnprotectPassword(string stored) {
         if ( string.IsNullOrEmpty(stored) ) return stored ?? "";
         try {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
         } catch ( FormatException ) {
            return stored;
         } catch ( CryptographicException ) {
            return stored;
         }
      }

      private void txtPassword_KeyDown(object sender, KeyEventArgs e) {
         if ( e.Key == Key.Enter ) {
            // Null arguments are passed because CmdSubmit_Click never reads its sender or event
            // arguments.
            CmdSubmit_Click(null, null);
            return;
         }
      }

      private void wndLogin_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
         // The | operator binds tighter than &&, so this reads as (either Ctrl) and (either Alt).
         if ( Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl) && Keyboard.IsKeyDown(Key.LeftAlt) | Keyboard.IsKeyDown(Key.RightAlt) ) {
            // An empty license type matches neither case in wndLicenseMode, so its radio buttons
            // are not set from settings and its check-out does nothing until a type is saved
            // again.
            Properties.Settings.Default.LicenseType = "";
            Properties.Settings.Default.Save();
         }
      } // end: wndLogin_MouseDoubleClick
   }
}
