/*
 * Round-trips a settings file holding one FTP and one IMAP connection and checks that each loads
 * back as its own subclass with every field intact. It also pins down the rule
 * UpdatesController.VersionCompare uses to decide whether one version is newer than another.
 */
using System.IO;
using NetUse.Configuration;
using Xunit;

namespace NetUse.Tests
{
    /// <summary>
    /// The settings file and the update check's version rule.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SavedConnectionsComeBack()
        {
            // Uses its own temporary file, leaving the default settings file that other tests
            // write untouched.
            var file = Path.GetTempFileName();
            var ftp = new FTPConnection
            {
                Type = typeof(FTPConnection), Name = "files", DriveLetter = "X:", Host = "ftp.example.test",
                Port = 2121, Username = "ftpuser", Password = "ftppass", Enabled = false
            };
            var imap = new IMAPConnection
            {
                Type = typeof(IMAPConnection), Name = "mail", DriveLetter = "Y:", Host = "imap.example.test",
                Port = 1993, Username = "imapuser", Password = "imappass", Path = "/"
            };
            var settings = new AppSettings();
            settings.Application.Connetions.Add(ftp);
            settings.Application.Connetions.Add(imap);
            settings.Application.CheckForUpdates = false;
            settings.Application.AutoStart = false;
            new ConfigurationController { SettingsFile = file }.Save(settings);

            var loaded = new ConfigurationController { SettingsFile = file }.Load().Application;
            Assert.False(loaded.CheckForUpdates);
            Assert.False(loaded.AutoStart);
            var loadedFtp = Assert.IsType<FTPConnection>(loaded.Connetions[0]);
            // ID is compared as well, so the generated identifier must survive the round trip.
            Assert.Equal((ftp.Type, ftp.ID, "files", "X:", "ftp.example.test", 2121, "ftpuser", "ftppass", false),
                (loadedFtp.Type, loadedFtp.ID, loadedFtp.Name, loadedFtp.DriveLetter, loadedFtp.Host, loadedFtp.Port, loadedFtp.Username, loadedFtp.Password, loadedFtp.Enabled));
            var loadedImap = Assert.IsType<IMAPConnection>(loaded.Connetions[1]);
            // Enabled was never set on the IMAP connection, so the expected true is the default
            // value that loads back.
            Assert.Equal((imap.Type, imap.ID, "mail", "Y:", "imap.example.test", 1993, "imapuser", "imappass", true),
                (loadedImap.Type, loadedImap.ID, loadedImap.Name, loadedImap.DriveLetter, loadedImap.Host, loadedImap.Port, loadedImap.Username, loadedImap.Password, loadedImap.Enabled));
        }

        [Fact]
        public void VersionCompareFindsTheNewerVersion()
        {
            // Returns true only when the first version is strictly newer.
            Assert.True(UpdatesController.VersionCompare("1.3.0", "1.2.9"));
            Assert.False(UpdatesController.VersionCompare("1.2.0", "1.3.0"));
            Assert.False(UpdatesController.VersionCompare("1.2.3", "1.2.3"));
            // A trailing .0 does not make the version newer.
            Assert.False(UpdatesController.VersionCompare("1.2.3", "1.2.3.0"));
            // Parts compare as numbers, so 10 beats 9, whereas a text comparison would rank 9
            // higher.
            Assert.True(UpdatesController.VersionCompare("1.2.10", "1.2.9"));
        }
    }
}
