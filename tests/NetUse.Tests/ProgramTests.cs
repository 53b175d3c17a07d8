/*
 * Drives the real application in two ways: one test launches the built executable twice as
 * separate processes, and the other shows the main form inside the test process. Both tests first
 * write the default settings file that the application reads. WaitFor pumps the WinForms message
 * loop while polling, so a form shown on the test thread keeps handling its messages during the
 * wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NetUse.Configuration;
using Xunit;

namespace NetUse.Tests
{
    /// <summary>
    /// NetUse started as a user starts it, and the main form over saved settings.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Saves through a ConfigurationController with no SettingsFile set, so the settings land
        /// in its default file; the update check is switched off.
        /// </summary>
        private static void SaveSettings(params BaseConnectionInfo[] connections)
        {
            var settings = new AppSettings();
            settings.Application.CheckForUpdates = false;
            settings.Application.Connetions.AddRange(connections);
            new ConfigurationController().Save(settings);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Polls up to 600 times at 50 ms intervals, roughly 30 s in all, before failing with
            // "timed out".
            for (var i = 0; !done(); i++)
            {
                Assert.True(i < 600, "timed out");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Starts NetUse as the README does; its stderr collects what the Shell stand-in prints
        /// when the form labels a connected drive.
        /// </summary>
        private static Process StartNetUse(StringBuilder stderr)
        {
            // The root is five levels above the folder holding the test assembly; both the
            // launcher and the built NetUse.exe are located relative to it.
            var root = Path.Combine(Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location), "../../../../..");
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(Path.Combine(root, "stubs/win32/NetUse"), Path.Combine(root, "src/NetUse/bin/Debug/net48/NetUse.exe"))
                {
                    UseShellExecute = false, RedirectStandardError = true
                }
            };
            // Lines arrive on another thread, so the builder is locked both here and wherever the
            // test reads it.
            process.ErrorDataReceived += (sender, e) => { lock (stderr) stderr.AppendLine(e.Data); };
            process.Start();
            process.BeginErrorReadLine();
            return process;
        }

        [Fact]
        public void ASecondStartSaysAlreadyRunning()
        {
            SaveSettings(new FTPConnection { Name = "ftp", DriveLetter = "P:", Host = "127.0.0.1" });
            StringBuilder firstErr = new StringBuilder(), secondErr = new StringBuilder();
            var first = StartNetUse(firstErr);
            Process second = null;
            try
            {
                // The first instance must have labelled its drive before the second starts, so the
                // second finds it already running.
                WaitFor(() => { lock (firstErr) return firstErr.ToString().Contains("P:\\ labelled"); });
                second = StartNetUse(secondErr);
                // The second start shows its message and waits there, with no form of its own.
                Thread.Sleep(8000);
                Assert.False(second.HasExited);
                lock (secondErr)
                    Assert.DoesNotContain("labelled", secondErr.ToString());
            }
            finally
            {
                first.Kill();
                // second remains null if the wait above failed, so it is killed only when it was
                // actually started.
                second?.Kill();
            }
        }

        [Fact]
        public void TheFormConnectsAtStartAndDisconnectsAtExit()
        {
            using (var server = new FtpServer())
            {
                var saved = server.Connection("G:");
                SaveSettings(saved);
                var form = new frmAppMain();
                form.Show();
                var connection = form._controller.FindConnection(saved.ID);
                WaitFor(() => connection.Status == ConnectionStatus.Connected);
                const string hosting = "Hosting WebDAV Server on ";
                var url = connection.Log.Select(e => e.Message).Single(m => m.StartsWith(hosting)).Substring(hosting.Length);
                Assert.Contains("<D:href>/hello.txt</D:href>", Servers.Dav("PROPFIND", url).Body);

                form.exitToolStripMenuItem.PerformClick();
                WaitFor(() => connection.Status == ConnectionStatus.Disconnected);
                // Once the drive is disconnected nothing answers, so the request fails without any
                // response and Servers.Dav lets the WebException through.
                Assert.Throws<System.Net.WebException>(() => Servers.Dav("PROPFIND", url));
            }
        }
    }
}
