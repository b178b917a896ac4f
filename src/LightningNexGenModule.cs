using System;
using System.Windows;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace LightningNexGen
{
    /// <summary>
    ///     The add-in's module (Config.daml: LightningNexGen_Module).  ArcGIS Pro loads it at start; as an extension it
    ///     holds the license state that the export checks, and it creates the progress log that the add-in writes to.
    /// </summary>
    internal class LightningNexGenModule : Module, IExtensionConfig
    {
        private static LightningNexGenModule _this = null;

        internal static ExtensionState _extensionState = ExtensionState.Disabled;

        /// <summary>
        ///     The module as ArcGIS Pro created it, found by its DAML id.
        /// </summary>
        public static LightningNexGenModule Current
        {
            get
            {
                return _this ?? (_this = (LightningNexGenModule)FrameworkApplication.FindModule("LightningNexGen_Module"));
            }
        }

        public string Message { get; set; } = "";

        public string ProductName { get; set; } = "Lightning NexGen";

        public ExtensionState State
        {
            get { return _extensionState; }
            set
            {
                // The state can only be enabled through a license check out.
                if (value == ExtensionState.Enabled)
                {
                    CheckLicensing("LIGHTNINGNEXGEN");
                }
                else
                {
                    _extensionState = value;
                }
            }
        }

        protected override bool Initialize()
        {
            _this = this;
            try
            {
                CreateProgressBox();
            }
            catch (Exception ex)
            {
                Message = "Error loading the progress log: " + ex.Message;
            }
            CheckLicensing("LIGHTNINGNEXGEN");
            return true;
        }

        /// <summary>
        ///     "LIGHTNINGNEXGEN" checks a license out, "CHECKIN" checks it in.  Returns whether the add-in is licensed.
        /// </summary>
        internal static bool CheckLicensing(string id)
        {
            bool bLicensed = false;
            if (id == "LIGHTNINGNEXGEN")
            {
                try
                {
                    bLicensed = GlobalFunctions.ValidateCloudLicenseIsAvailable();
                }
                catch (Exception)
                {
                    bLicensed = false;
                }
            }

            _extensionState = bLicensed ? ExtensionState.Enabled : ExtensionState.Disabled;
            if (_this != null)
            {
                _this.Message = bLicensed ? "" : "No license for Lightning NexGen is checked out.";
            }
            return bLicensed;
        }

        private static void CreateProgressBox()
        {
            if (Globals.ProgressBox == null)
            {
                Globals.ProgressBox = new wndTrackProgress();
                Globals.ProgressBox.chkAlwaysOnTop.IsChecked = LightningNexGen.Properties.Settings.Default.LogWindowOnTop;
                Globals.ProgressBox.Topmost = LightningNexGen.Properties.Settings.Default.LogWindowOnTop;
                Globals.ProgressBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
