using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The merged PDF's name is checked and mended before the merge (SheetGeneration.BeginExportAsync).
    /// </summary>
    public class FileNameTests
    {
        [Fact]
        public void AnInvalidMergedFileNameIsMendedIntoAValidOne()
        {
            string name = "Line 7/Group A-Merged.pdf";
            Assert.False(GlobalFunctions.IsValidFilename(name));

            // The '/' is replaced with '_', and the rest of the name is kept as it was.
            name = GlobalFunctions.FixFileName(name);

            Assert.Equal("Line 7_Group A-Merged.pdf", name);
            Assert.True(GlobalFunctions.IsValidFilename(name));
        }

        [Fact]
        public void AFixedFileNameIsCutTo260Characters()
        {
            // 300 characters are cut to the first 260.
            Assert.Equal(new string('a', 260), GlobalFunctions.FixFileName(new string('a', 300)));
        }
    }
}
