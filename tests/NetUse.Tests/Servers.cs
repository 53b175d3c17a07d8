/*
 * Provides the test setup: real local servers (pyftpdlib for FTP, dovecot for IMAP) on free
 * loopback ports, a NetUseController connected to them, and WebDAV calls to the drive it hosts.
 * Drive ties these together for a test class: a derived constructor starts a server and calls
 * Connect, which waits for the Connected event and reads the hosted URL from the connection log.
 * Dispose disconnects first and then stops the server. Dav returns HTTP error statuses as ordinary
 * values, so tests can assert on them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetUse;
using NetUse.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetUse.Tests
{
    /// <summary>
    /// Test setup: local servers from Debian's packages on 127.0.0.1, and WebDAV calls to a drive.
    /// </summary>
    public static class Servers
    {
        /// <summary>
        /// Runs a tool to completion and returns its stdout followed by its stderr; a non-zero exit
        /// fails the test with that output as the message.
        /// </summary>
        public static string Run(string file, string arguments, string input = null)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = input != null
            };
            using (var process = Process.Start(info))
            {
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    // Closing stdin gives the child end of input, so tools that read until then,
                    // such as doveadm save, can finish.
                    process.StandardInput.Close();
                }
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, $"{file} {arguments}: {output}");
                return output;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port, which is then released so a
        /// server can bind the same number.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns once a TCP connect to the port succeeds, trying 100 times at 100 ms intervals,
        /// about 10 s, before throwing TimeoutException.
        /// </summary>
        public static Process Start(string file, string arguments, int port)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(file + " did not listen on " + port);
        }

        /// <summary>
        /// Counts the TCP connections to 127.0.0.1:port that are established on this machine.
        /// </summary>
        public static int Established(int port)
        {
            // After splitting, fields[2] is the remote address and fields[3] the state; matching
            // on the remote side counts only client sockets, since the server side of each
            // loopback connection holds the port as its local address. The port is written as four
            // uppercase hex digits, so 2121 gives 0849. The header line never matches.
            return File.ReadLines("/proc/net/tcp").Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Count(fields => fields[2] == $"0100007F:{port:X4}" && fields[3] == "01");
        }

        public static string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "netuse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Connects the connection through the controller and returns the URL it hosts the drive
        /// on, once Connected is raised.
        /// </summary>
        public static string Connect(NetUseController controller, BaseConnectionInfo connection)
        {
            // Adds the connection to the controller's settings only if it is missing, so
            // connecting it again does not list it twice.
            if (!controller.Settings.Application.Connetions.Contains(connection))
                controller.Settings.Application.Connetions.Add(connection);
            var connected = new ManualResetEventSlim();
            // The handler is attached before ConnectDrive so an early Connected event is not
            // missed, and only this connection's ID sets it.
            controller.Connected += id => { if (id == connection.ID) connected.Set(); };
            if (connection is FTPConnection ftp)
                controller.ConnectDrive(ftp);
            else
                controller.ConnectDrive((IMAPConnection)connection);
            // Waits up to 30 s; on timeout, the connection's log messages become the failure text.
            Assert.True(connected.Wait(30000), string.Join("\n", connection.Log.Select(e => e.Message)));
            const string hosting = "Hosting WebDAV Server on ";
            // Takes the last hosting line, so after a reconnect the newest URL wins.
            return connection.Log.Select(e => e.Message).Last(m => m.StartsWith(hosting)).Substring(hosting.Length);
        }

        public static void Disconnect(NetUseController controller, BaseConnectionInfo connection)
        {
            var disconnected = new ManualResetEventSlim();
            controller.Disconnected += id => { if (id == connection.ID) disconnected.Set(); };
            controller.DisconnectDrive(connection);
            Assert.True(disconnected.Wait(30000));
        }

        /// <summary>
        /// Sends a WebDAV request and returns its status and body; a relative destination is made
        /// absolute against the URL.
        /// </summary>
        public static (int Status, string Body) Dav(string method, string url, string body = null, string destination = null, string depth = "1")
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // Depth is sent with every method; the default of 1 makes PROPFIND list a collection
            // and its direct children, while 0 lists only the resource itself.
            request.Headers["Depth"] = depth;
            request.Timeout = 60000;
            if (destination != null)
                request.Headers["Destination"] = new Uri(new Uri(url), destination).ToString();
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return ((int)response.StatusCode, reader.ReadToEnd());
        }
    }

    /// <summary>
    /// A drive connected through its own NetUseController to a test server, for a test class.
    /// </summary>
    public abstract class Drive : IDisposable
    {
        public readonly NetUseController Controller = new NetUseController();
        public BaseConnectionInfo Connection { get; private set; }
        public string Url { get; private set; }
        private IDisposable _server;

        /// <summary>
        /// Called from a derived constructor once its server is started; until then, Connection and
        /// Url are null.
        /// </summary>
        protected void Connect(IDisposable server, BaseConnectionInfo connection)
        {
            _server = server;
            Connection = connection;
            Url = Servers.Connect(Controller, connection);
        }

        public void Dispose()
        {
            // Disconnects while the server is still running, then stops the server.
            Servers.Disconnect(Controller, Connection);
            _server.Dispose();
        }
    }

    /// <summary>
    /// pyftpdlib, run by Debian's python3, over a folder holding hello.txt and docs/a.txt.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Folder and Port are ready by the
        /// time files are seeded and the server is started.
        /// </summary>
        public readonly string Folder = Servers.TempFolder();
        public readonly int Port = Servers.FreePort();
        private readonly Process _process;

        public FtpServer()
        {
            File.WriteAllText(Path.Combine(Folder, "hello.txt"), "hello from ftp");
            Directory.CreateDirectory(Path.Combine(Folder, "docs"));
            File.WriteAllText(Path.Combine(Folder, "docs", "a.txt"), "a");
            // -w grants write access and -d serves the folder; the user and password match those
            // in Connection below.
            _process = Servers.Start("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {Port} -w -d {Folder} -u tester -P secret", Port);
        }

        public FTPConnection Connection(string driveLetter) => new FTPConnection
        {
            Name = "ftp", Type = typeof(FTPConnection), DriveLetter = driveLetter,
            Host = "127.0.0.1", Port = Port, Username = "tester", Password = "secret"
        };

        public void Dispose()
        {
            _process.Kill();
        }
    }

    /// <summary>
    /// Debian's dovecot over TLS with a throwaway certificate for localhost that Mono trusts,
    /// and a user whose mailboxes are INBOX, INBOX/Sub, INBOX/Sub/Deep and Archive; two messages
    /// in INBOX/Sub/Deep share a subject.
    /// </summary>
    public sealed class ImapServer : IDisposable
    {
        public readonly string Folder = Servers.TempFolder();
        public readonly int Port = Servers.FreePort();
        private readonly string _config;

        public ImapServer()
        {
            // Creates a self-signed certificate for localhost; -nodes leaves the key unencrypted
            // so dovecot can load it without a passphrase.
            Servers.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -addext subjectAltName=DNS:localhost -keyout {Folder}/key.pem -out {Folder}/cert.pem");
            // Adds the certificate to the current user's Mono trust store so that the client's TLS
            // check accepts it.
            Servers.Run("cert-sync", $"--quiet --user {Folder}/cert.pem");
            // Writes a passwd-file entry giving user, plain password, uid, gid and a home under
            // Folder; the doubled braces in the interpolated string produce the literal {PLAIN}.
            File.WriteAllText(Path.Combine(Folder, "passwd"), $"tester:{{PLAIN}}secret:65534:65534::{Folder}/home::\n");
            _config = Path.Combine(Folder, "dovecot.conf");
            // The inbox namespace uses / as its separator, so mailbox names such as INBOX/Sub/Deep
            // match the drive's paths; the plain listener is given port 0, leaving only the TLS
            // listener on Port.
            File.WriteAllText(_config, $@"protocols = imap
listen = 127.0.0.1
base_dir = {Folder}/run
state_dir = {Folder}/state
log_path = {Folder}/dovecot.log
ssl = required
ssl_cert = <{Folder}/cert.pem
ssl_key = <{Folder}/key.pem
ssl_dh = </usr/share/dovecot/dh.pem
auth_mechanisms = plain login
passdb {{
  driver = passwd-file
  args = {Folder}/passwd
}}
userdb {{
  driver = passwd-file
  args = {Folder}/passwd
}}
mail_location = sdbox:~/mail
namespace inbox {{
  inbox = yes
  separator = /
}}
service imap-login {{
  inet_listener imap {{
    port = 0
  }}
  inet_listener imaps {{
    port = {Port}
  }}
}}
");
            Directory.CreateDirectory(Path.Combine(Folder, "home"));
            // Gives the home folder to the uid and gid named in the passwd entry, so dovecot can
            // create the mail store there.
            Servers.Run("chown", $"-R 65534:65534 {Folder}/home");
            // The returned process is not kept, since Dispose stops the server through doveadm
            // stop instead.
            Servers.Start("dovecot", $"-c {_config}", Port);
            Doveadm("mailbox create -u tester INBOX/Sub INBOX/Sub/Deep Archive");
            Save("INBOX", "Hello", null, "Hello body");
            Save("INBOX", "Report", "<report@example.test>", "Report body");
            Save("INBOX", "Spam", null, "Spam body");
            Save("INBOX/Sub", "Nested", "<nested@example.test>", "Nested body");
            Save("INBOX/Sub/Deep", "Plan", null, "Plan body");
            Save("INBOX/Sub/Deep", "Twin", null, "First twin");
            Save("INBOX/Sub/Deep", "Twin", null, "Second twin");
            Save("Archive", "Old", null, "Old body");
        }

        public string Doveadm(string arguments, string input = null) => Servers.Run("doveadm", $"-c {_config} {arguments}", input);

        private void Save(string mailbox, string subject, string messageId, string body)
        {
            // The Message-ID header is included only when one is given; otherwise the headers go
            // straight from Subject to Date.
            var id = messageId == null ? "" : $"Message-ID: {messageId}\r\n";
            // The message reaches doveadm save on stdin, with CRLF line endings and a blank line
            // separating the headers from the body.
            Doveadm($"save -u tester -m {mailbox}", $"From: a@example.test\r\nTo: tester@example.test\r\nSubject: {subject}\r\n{id}Date: Mon, 14 Dec 2026 10:00:00 +0000\r\n\r\n{body}\r\n");
        }

        public IMAPConnection Connection(string driveLetter) => new IMAPConnection
        {
            Name = "imap", Type = typeof(IMAPConnection), DriveLetter = driveLetter, Path = "/",
            Host = "localhost", Port = Port, Username = "tester", Password = "secret"
        };

        public void Dispose()
        {
            Servers.Run("doveadm", $"-c {_config} stop");
        }
    }
}
