/*
 * Exercises an FTP connection mounted as a drive from end to end. Each test sends WebDAV requests
 * to the URL the controller hosts, then checks the effect in the FTP server's folder on disk.
 * FtpDrive is an xUnit class fixture, so every test in the class shares one server and one
 * connected drive, and anything one test leaves behind stays visible to the others.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace NetUse.Tests
{
    public sealed class FtpDrive : Drive
    {
        public readonly FtpServer Server = new FtpServer();

        public FtpDrive()
        {
            Connect(Server, Server.Connection("F:"));
        }

        /// <summary>
        /// Maps a drive-relative name onto the server's folder, so tests can seed or inspect the
        /// disk behind the drive; for example, "moving/m.txt" becomes Folder/moving/m.txt.
        /// </summary>
        public string Local(string name) => Path.Combine(Server.Folder, name);
    }

    /// <summary>
    /// An FTP connection as a drive, through NetUseController.ConnectDrive and its WebDAV
    /// server, each change checked in the FTP server's folder.
    /// </summary>
    public class FtpDriveTests : IClassFixture<FtpDrive>
    {
        private readonly FtpDrive _drive;

        public FtpDriveTests(FtpDrive drive)
        {
            _drive = drive;
        }

        [Fact]
        public void ListsReadsAndWritesFiles()
        {
            // With the default Depth of 1, PROPFIND answers 207 Multi-Status and lists the root's
            // direct children; folder hrefs end in a slash and file hrefs do not.
            var list = Servers.Dav("PROPFIND", _drive.Url);
            Assert.Equal(207, list.Status);
            Assert.Contains("<D:href>/hello.txt</D:href>", list.Body);
            Assert.Contains("<D:href>/docs/</D:href>", list.Body);

            Assert.Equal((200, "hello from ftp"), Servers.Dav("GET", _drive.Url + "hello.txt"));
            Assert.Equal(404, Servers.Dav("GET", _drive.Url + "missing.txt").Status);

            Assert.Equal(201, Servers.Dav("PUT", _drive.Url + "new.txt", "uploaded").Status);
            Assert.Equal((200, "uploaded"), Servers.Dav("GET", _drive.Url + "new.txt"));
            Assert.Equal("uploaded", File.ReadAllText(_drive.Local("new.txt")));
        }

        [Fact]
        public void MakesRenamesCopiesAndDeletes()
        {
            // These files are written straight to disk rather than through the drive, so the
            // operations below must handle files the drive never wrote itself.
            File.WriteAllText(_drive.Local("old.txt"), "old");
            File.WriteAllText(_drive.Local("gone.txt"), "gone");

            Assert.Equal(201, Servers.Dav("MKCOL", _drive.Url + "made").Status);
            Assert.True(Directory.Exists(_drive.Local("made")));

            // The relative destination resolves against the source URL, so .../old.txt with
            // renamed.txt gives .../renamed.txt, a rename within the same folder.
            Assert.Equal(201, Servers.Dav("MOVE", _drive.Url + "old.txt", destination: "renamed.txt").Status);
            Assert.False(File.Exists(_drive.Local("old.txt")));
            Assert.Equal("old", File.ReadAllText(_drive.Local("renamed.txt")));

            Assert.Equal(201, Servers.Dav("COPY", _drive.Url + "renamed.txt", destination: "copy.txt").Status);
            Assert.Equal("old", File.ReadAllText(_drive.Local("copy.txt")));
            Assert.True(File.Exists(_drive.Local("renamed.txt")));

            Assert.Equal(204, Servers.Dav("DELETE", _drive.Url + "gone.txt").Status);
            Assert.False(File.Exists(_drive.Local("gone.txt")));
        }

        [Fact]
        public void ListingsShowTheFoldersOwnEntriesAndTheDrivesChanges()
        {
            // a.txt exists only inside docs, so a Depth 1 listing of the root must not reach into
            // subfolders.
            Assert.DoesNotContain("<D:href>/a.txt</D:href>", Servers.Dav("PROPFIND", _drive.Url).Body);

            Servers.Dav("MKCOL", _drive.Url + "fresh");
            Servers.Dav("PUT", _drive.Url + "fresh.txt", "fresh");
            Servers.Dav("COPY", _drive.Url + "hello.txt", destination: "hello-copy.txt");
            var listing = Servers.Dav("PROPFIND", _drive.Url).Body;
            Assert.Contains("<D:href>/fresh/</D:href>", listing);
            Assert.Contains("<D:href>/fresh.txt</D:href>", listing);
            Assert.Contains("<D:href>/hello-copy.txt</D:href>", listing);
        }

        [Fact]
        public void TheListedRootShowsTheServersModificationTime()
        {
            // The root is listed once before its time changes, so the Depth 0 request below must
            // report the time set afterwards rather than one seen earlier.
            Servers.Dav("PROPFIND", _drive.Url);
            Directory.SetLastWriteTimeUtc(_drive.Server.Folder, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Assert.Contains("<D:getlastmodified>Thu, 02 Jan 2020 03:04:05 GMT</D:getlastmodified>", Servers.Dav("PROPFIND", _drive.Url, depth: "0").Body);
        }

        [Fact]
        public void AnExpiredConnectionIsClosedWhenTheNextOneOpens()
        {
            // Uses its own server and controller, so the socket count below sees only this
            // connection and not the fixture's.
            using (var server = new FtpServer())
            {
                var controller = new NetUseController();
                var connection = server.Connection("E:");
                connection.CacheTimeout = 1000;
                var url = Servers.Connect(controller, connection);
                for (var i = 0; i < 3; i++)
                {
                    Assert.Equal((200, "hello from ftp"), Servers.Dav("GET", url + "hello.txt"));
                    Thread.Sleep(1500);
                }
                // Each 1500 ms sleep outlasts the CacheTimeout set above, yet exactly one client
                // socket to the FTP port may remain established, so each expired connection must
                // be closed by the time the next one opens.
                Assert.Equal(1, Servers.Established(server.Port));
                Servers.Disconnect(controller, connection);
            }
        }

        [Fact]
        public void MovesAFolderIntoAnother()
        {
            Directory.CreateDirectory(_drive.Local("moving"));
            File.WriteAllText(_drive.Local("moving/m.txt"), "m");

            // The base .../moving has no trailing slash, so docs/moved resolves to .../docs/moved,
            // which moves the folder under docs.
            Assert.Equal(201, Servers.Dav("MOVE", _drive.Url + "moving", destination: "docs/moved").Status);
            Assert.Equal("m", File.ReadAllText(_drive.Local("docs/moved/m.txt")));
            Assert.False(Directory.Exists(_drive.Local("moving")));
        }
    }
}
