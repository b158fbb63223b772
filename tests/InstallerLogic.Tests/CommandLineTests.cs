using Xunit;

// The registry, the current folder and the download cache are shared by the tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallerLogic.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void optionsTakeTheirValuesFlagsAreSetAndUnknownTokensSkipped()
        {
            var cmdLine = new CommandLine(new[] {
                "--locale", "de-DE", "--silent", "--other-tool", "--wi-code", "ABC 1",
                "--use-version", "2.1.3-45", "--keep-files", "--url-ref" });

            Assert.Equal("de-DE", cmdLine.LocaleName);
            Assert.True(cmdLine.Silent);
            Assert.True(cmdLine.KeepInstalledFiles);
            Assert.False(cmdLine.ShowGUI);
            Assert.False(cmdLine.CepOff);
            Assert.Equal("ABC 1", cmdLine.WiCode);
            // The dash before 45 separates the fourth part, just as the dots separate the others.
            Assert.Equal(new[] { 2, 1, 3, 45 }, cmdLine.UseVersion.toArray());
            // The last option has no value left.
            Assert.Null(cmdLine.UrlRef);
        }

        [Fact]
        public void anOptionTakesTheNextTokenEvenWhenItIsAnOption()
        {
            var cmdLine = new CommandLine(new[] { "--wi-code", "--show-gui" });

            Assert.Equal("--show-gui", cmdLine.WiCode);
            Assert.False(cmdLine.ShowGUI);
        }

        [Fact]
        public void webDomainIsKeptWithAValueAndDroppedWithout()
        {
            Assert.Equal("northwind.test", new CommandLine(new[] { "--web-domain", "northwind.test" }).WebDomain);
            // An option with no token after it leaves the property null.
            Assert.Null(new CommandLine(new[] { "--web-domain" }).WebDomain);
        }
    }
}
