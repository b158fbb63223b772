/*
 * Checks how VersionWrap reads and writes versions and how Utils takes a version and a code from
 * an installer file name. In the format strings, D writes one part, D2 pads a part to two digits,
 * and a part marked "?" ends the text when it is zero or absent. The default ToString joins the
 * first three parts with dots and puts a dash before the fourth.
 */
using Xunit;

namespace InstallerLogic.Tests
{
    public class VersionTests
    {
        [Fact]
        public void formatsWriteThePartsAndAnOptionalZeroPartEndsTheText()
        {
            Assert.Equal("10.0.19045-2965", VersionWrap.fromString("10.0.19045.2965").ToString());
            Assert.Equal("10.0.19045", VersionWrap.fromString("10.0.19045.2965").toString("D.D.?D"));
            Assert.Equal("10.0", VersionWrap.fromString("10.0").toString("D.D.?D"));
            Assert.Equal("6.01", VersionWrap.fromString("6.1").toString("D.D2"));
        }

        [Fact]
        public void fromStringTakesUpToFourNumbersAndNothingWithoutThem()
        {
            // Only the first four runs of digits count, so the trailing 5 is dropped; text with no
            // digits gives null.
            Assert.Equal(new[] { 1, 2, 3, 4 }, VersionWrap.fromString("v1.2.3 build 4 extra 5").toArray());
            Assert.Null(VersionWrap.fromString("latest"));
            Assert.Null(VersionWrap.fromString(null));
        }

        [Fact]
        public void versionFromFilenameReadsTheDashedOrTheDottedForm()
        {
            Assert.Equal(new[] { 1, 2, 3, 45 }, Utils.versionFromFilename(@"C:\dl\NorthwindToolbox-1.2.3-45.exe").toArray());
            Assert.Equal(new[] { 4, 3, 2, 1 }, Utils.versionFromFilename("NorthwindToolbox_4.3.2.1.exe").toArray());
            Assert.Null(Utils.versionFromFilename("NorthwindToolbox.exe"));
        }

        [Fact]
        public void theWrapperFileNameGivesTheWiCode()
        {
            // As these cases show, the code is the segment after the first dash, with or without a
            // version after it; a name without one gives an empty string, and a name not ending in
            // ".exe" gives null.
            Assert.Equal("ABC123", Utils.getCodeFromFilename("NorthwindToolbox-ABC123-1.2.3-45.exe"));
            Assert.Equal("ABC123", Utils.getCodeFromFilename("NorthwindToolbox-ABC123.exe"));
            Assert.Equal("", Utils.getCodeFromFilename("NorthwindToolbox.exe"));
            Assert.Null(Utils.getCodeFromFilename("NorthwindToolbox.zip"));
        }
    }
}
