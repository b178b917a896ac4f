using ArcGIS.Desktop.Framework.Contracts;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The licence state of the module.  The check out (CheckLicensing("LIGHTNINGNEXGEN")) asks
    ///     GlobalFunctions.ValidateCloudLicenseIsAvailable, whose body writes to the progress window: without WPF it
    ///     cannot run, so it is not tested here.  The check in runs through the same end of CheckLicensing.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void CheckingInDisablesTheAddIn()
        {
            LightningNexGenModule._extensionState = ExtensionState.Enabled;

            Assert.False(LightningNexGenModule.CheckLicensing("CHECKIN"));
            Assert.Equal(ExtensionState.Disabled, LightningNexGenModule._extensionState);
        }
    }
}
