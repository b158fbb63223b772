/*
 * Tests the download cache: getInfo turns a link into an entry with a file in the current folder
 * and a registry subkey holding the link and path, and remove deletes both. Because new files land
 * in the current folder, the constructor makes a fresh temporary folder current, and Dispose,
 * which xUnit calls after each test, restores the old one and deletes the temporary one. The
 * second test writes a registry entry by hand and has initialize load it before getInfo looks the
 * link up.
 */
using System;
using System.IO;
using Xunit;

namespace InstallerLogic.Tests
{
    /// <summary>
    /// The cache that --clear empties. New cache files go to the current folder, so each test runs
    /// in a folder of its own.
    /// </summary>
    public class DownloadInfoTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the folder before
        /// it is changed and Dispose can return to it.
        /// </summary>
        private readonly string _previousFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each test instance gets a folder
        /// of its own.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "InstallerLogic.Tests-" + Guid.NewGuid().ToString("N"));

        public DownloadInfoTests()
        {
            Directory.CreateDirectory(_folder);
            Directory.SetCurrentDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previousFolder);
            // The folder stops being current on the line above before this recursive delete, since
            // Windows will not delete a process's current folder.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void getInfoCreatesTheFileAndTheEntryAndRemoveDeletesBoth()
        {
            const string link = "https://cdn.northwind.test/files/NorthwindToolbox-1.2.3-45.exe";

            var info = DownloadInfo.getInfo(link);

            // The file is named after the last segment of the link and created in the current
            // folder.
            Assert.Equal(Path.Combine(_folder, "NorthwindToolbox-1.2.3-45.exe"), info.Path);
            Assert.True(File.Exists(info.Path));
            // The version comes from the dashed file name, so "1.2.3-45" gives 1, 2, 3, 45.
            Assert.Equal(new[] { 1, 2, 3, 45 }, info.Version.toArray());
            using (var root = DownloadInfo.getRootKey())
            using (var key = root.OpenSubKey(info.Id))
            {
                Assert.Equal(link, key.GetValue("link"));
                Assert.Equal(info.Path, key.GetValue("path"));
            }
            // Links compare without case.
            Assert.Same(info, DownloadInfo.getInfo(link.ToUpper()));

            info.remove();

            Assert.False(File.Exists(info.Path));
            using (var root = DownloadInfo.getRootKey())
            {
                Assert.Null(root.OpenSubKey(info.Id));
            }
            // remove also drops the entry from the in-memory list that getAll returns.
            Assert.DoesNotContain(info, DownloadInfo.getAll());
        }

        [Fact]
        public void initializeReadsAnEarlierEntryAndItsPartialFileIsKept()
        {
            const string link = "https://cdn.northwind.test/files/NorthwindToolbox-2.0.0-7.exe";
            // A ".part" name that no link would produce shows that the stored path is used as it
            // is, not rebuilt from the link.
            var path = Path.Combine(_folder, "earlier.part");
            File.WriteAllText(path, "partial");
            using (var root = DownloadInfo.getRootKey())
            using (var key = root.CreateSubKey("earlier-entry"))
            {
                key.SetValue("link", link);
                key.SetValue("path", path);
                // Named as initialize reads it: Mono's registry, unlike Windows', tells names by case.
                key.SetValue("version", "2.0.0-7");
            }

            // initialize runs after the entry is written so that the entry is in the cache when
            // getInfo looks the link up.
            DownloadInfo.initialize();
            var info = DownloadInfo.getInfo(link);
            // remove runs before the asserts, so the hand-made registry entry is gone even if one
            // of them fails.
            info.remove();

            Assert.Equal("earlier-entry", info.Id);
            Assert.Equal(path, info.Path);
            Assert.Equal(new[] { 2, 0, 0, 7 }, info.Version.toArray());
            Assert.False(File.Exists(path));
        }
    }
}
