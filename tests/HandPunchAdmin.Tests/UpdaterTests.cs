using Galderex.AppUpdater;
using System;
using System.IO;
using Xunit;

namespace HandPunchAdmin.Tests
{
    public class UpdaterTests
    {
        private static string VersionFile(string body)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<HandPunchAdminUpdater>" + body + "</HandPunchAdminUpdater>");
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void ReadsTheVersionFileAndTellsWhetherAnUpdateIsRequired()
        {
            var updater = new Updater(VersionFile("<LatestVersion>2.1.0.0</LatestVersion><DownloadLink>file:///setup.msi</DownloadLink>"));

            Assert.Equal(new Version(2, 1, 0, 0), updater.LatestVersion);
            Assert.Equal("file:///setup.msi", updater.DownloadLink);
            Assert.True(updater.isUpdateRequired(new Version(2, 0, 9, 9)));
            Assert.False(updater.isUpdateRequired(new Version(2, 1, 0, 0)));
        }

        [Fact]
        public void AFileWithoutLatestVersionFailsConstruction()
        {
            Assert.ThrowsAny<Exception>(() => new Updater(VersionFile("<DownloadLink>x</DownloadLink>")));
        }
    }
}
