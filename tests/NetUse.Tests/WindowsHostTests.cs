/*
 * Exercises NetUseController against the real Windows host: it maps and unmaps drives served by an
 * FtpServer, checks the status and log messages kept on each connection, writes a drive label
 * under the user's MountPoints2 key, and toggles the Run value through
 * ApplicationSettings.AutoStart. Tests that call ConnectDrive subscribe to Connected or
 * Disconnected first and then wait up to 30 seconds for the event. Each drive test disconnects its
 * letter at the end.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using NetUse.Configuration;
using Xunit;

namespace NetUse.Tests
{
    /// <summary>
    /// Drive mapping, log and status, the drive label and start at logon,
    /// through NetUseController and the Windows stand-ins.
    /// </summary>
    public class WindowsHostTests : IDisposable
    {
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER where LabelsTheDrive looks for the map point's
        /// subkey.
        /// </summary>
        private const string MountPoints2 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own server, and
        /// Dispose stops it.
        /// </summary>
        private readonly FtpServer _server = new FtpServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ConnectsAndDisconnectsADrive()
        {
            var controller = new NetUseController();
            var connection = _server.Connection("M:");
            // Servers.Connect returns the URL the drive was mapped to, and the expected log line
            // is built from it.
            var url = Servers.Connect(controller, connection);
            Assert.Equal(ConnectionStatus.Connected, connection.Status);
            var log = connection.Log.Select(e => e.Message).ToList();
            Assert.Contains($"Connecting M: to {url}", log);
            // The message keeps its trailing CRLF, so the match must include it exactly.
            Assert.Contains("The operation completed successfully.\r\n", log);

            Servers.Disconnect(controller, connection);
            Assert.Equal(ConnectionStatus.Disconnected, connection.Status);
            // Once the drive is disconnected, a PROPFIND to the same URL is expected to throw
            // WebException.
            Assert.Throws<System.Net.WebException>(() => Servers.Dav("PROPFIND", url));
        }

        [Fact]
        public void ConnectingAgainRemapsAnUnmappedDriveToItsServer()
        {
            var controller = new NetUseController();
            var connection = _server.Connection("R:");
            var url = Servers.Connect(controller, connection);
            // The drive is unmapped outside NetUse, while its server keeps running.
            Assert.Equal(0u, Win32API.WNetCancelConnection2("R:", 0, true));
            var connected = new ManualResetEventSlim();
            // The handler is attached before ConnectDrive, so an event raised quickly is still
            // caught.
            controller.Connected += id => connected.Set();

            controller.ConnectDrive(connection);
            Assert.True(connected.Wait(30000));
            Assert.Contains($"Connecting R: to {url}", connection.Log.Select(e => e.Message));
            Servers.Disconnect(controller, connection);
        }

        [Fact]
        public void ADriveConnectsForAConnectionTheSettingsDoNotHold()
        {
            var controller = new NetUseController();
            var connection = _server.Connection("U:");
            var connected = new ManualResetEventSlim();
            // The handler filters by ID because Connected can fire for other connections too.
            controller.Connected += id => { if (id == connection.ID) connected.Set(); };

            controller.ConnectDrive(connection);
            Assert.True(connected.Wait(30000));
            Servers.Disconnect(controller, connection);
        }

        [Fact]
        public void ASecondConnectionOnTheSameLetterFails()
        {
            var controller = new NetUseController();
            var first = _server.Connection("N:");
            Servers.Connect(controller, first);
            var second = _server.Connection("N:");
            // Unlike U: in the previous test, this connection is added to the settings before it
            // connects.
            controller.Settings.Application.Connetions.Add(second);
            var disconnected = new ManualResetEventSlim();
            controller.Disconnected += id => { if (id == second.ID) disconnected.Set(); };

            controller.ConnectDrive(second);
            // The clash surfaces as a Disconnected event for the second connection, not as an
            // exception, and the first drive stays mapped.
            Assert.True(disconnected.Wait(30000));
            Assert.Contains("The local device name is already in use.\r\n", second.Log.Select(e => e.Message));
            Assert.Equal(ConnectionStatus.Disconnected, second.Status);
            Servers.Disconnect(controller, first);
        }

        [Fact]
        public void LabelsTheDrive()
        {
            const string mapPoint = "##localhost@9999#DavWWWRoot";
            // SetVolumeLabel returns true once the label is stored under MountPoints2 with the map
            // point as its subkey name.
            Assert.True(new NetUseController().SetVolumeLabel("L:\\", "Remote Drive", mapPoint));
            using (var key = Registry.CurrentUser.OpenSubKey(MountPoints2 + "\\" + mapPoint))
                Assert.Equal("Remote Drive", key.GetValue("_LabelFromReg"));
        }

        [Fact]
        public void AutoStartWritesTheRunValue()
        {
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Setting AutoStart to true writes the netuse Run value, and setting it to false
            // removes it.
            var settings = new ApplicationSettings { AutoStart = true };
            using (var key = Registry.CurrentUser.OpenSubKey(run))
                Assert.EndsWith("netuse.exe", (string)key.GetValue("netuse"));
            settings.AutoStart = false;
            using (var key = Registry.CurrentUser.OpenSubKey(run))
                Assert.Null(key.GetValue("netuse"));
        }
    }
}
