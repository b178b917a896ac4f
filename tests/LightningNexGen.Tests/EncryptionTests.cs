using System;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     GlobalFunctions.EncryptionHelper, AES over the JSON of an object.
    /// </summary>
    public class EncryptionTests
    {
        [Fact]
        public void AnEncryptedObjectDecryptsToTheSameValues()
        {
            var message = new GlobalFunctions.Message { Content = "Route 66", Version = 1.2M, Timestamp = new DateTime(2024, 5, 1, 8, 30, 0) };

            string cipher = GlobalFunctions.EncryptionHelper.EncryptObject(message);
            var back = GlobalFunctions.EncryptionHelper.DecryptToObject<GlobalFunctions.Message>(cipher);

            // The cipher text must not carry the plain content.
            Assert.DoesNotContain("Route 66", cipher);
            // Version is a decimal and Timestamp a DateTime, so the JSON round trip must keep
            // their exact values, not only the string.
            Assert.Equal((message.Content, message.Version, message.Timestamp), (back.Content, back.Version, back.Timestamp));
        }
    }
}
