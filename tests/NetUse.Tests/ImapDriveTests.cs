/*
 * Exercises an IMAP account mounted as a drive, where mailboxes appear as folders and messages as
 * files named after their subject. Messages are read with GET and removed with DELETE, and each
 * change is checked on the dovecot side through doveadm. ImapDrive is a shared class fixture, so
 * every test works on the same mailboxes that ImapServer seeds.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace NetUse.Tests
{
    public sealed class ImapDrive : Drive
    {
        public readonly ImapServer Server = new ImapServer();

        public ImapDrive()
        {
            Connect(Server, Server.Connection("I:"));
        }
    }

    /// <summary>
    /// An IMAP connection as a drive, through NetUseController.ConnectDrive and its WebDAV
    /// server, on a dovecot that listens on a port other than 993.
    /// </summary>
    public class ImapDriveTests : IClassFixture<ImapDrive>
    {
        private readonly ImapDrive _drive;

        public ImapDriveTests(ImapDrive drive)
        {
            _drive = drive;
        }

        /// <summary>
        /// Drops trailing whitespace, such as the CRLF that ImapServer.Save appends to each body,
        /// so the result compares equal to the saved text.
        /// </summary>
        private static (int, string) Body((int Status, string Body) response) => (response.Status, response.Body.TrimEnd());

        [Fact]
        public void ListsMailboxesAndReadsMessages()
        {
            var root = Servers.Dav("PROPFIND", _drive.Url);
            Assert.Equal(207, root.Status);
            Assert.Contains("<D:href>/INBOX/</D:href>", root.Body);
            Assert.Contains("<D:href>/Archive/</D:href>", root.Body);

            var inbox = Servers.Dav("PROPFIND", _drive.Url + "INBOX");
            Assert.Contains("<D:href>/INBOX/Sub/</D:href>", inbox.Body);
            Assert.Contains("<D:href>/INBOX/Hello</D:href>", inbox.Body);
            Assert.Contains("<D:href>/INBOX/Report</D:href>", inbox.Body);

            Assert.Equal(404, Servers.Dav("PROPFIND", _drive.Url + "NoSuchName").Status);
            Assert.Equal((200, "Hello body"), Body(Servers.Dav("GET", _drive.Url + "INBOX/Hello")));

            Assert.Equal(204, Servers.Dav("DELETE", _drive.Url + "INBOX/Spam").Status);
            // doveadm search prints nothing when no message matches, so an empty result shows the
            // Spam message is gone while INBOX itself remains.
            Assert.Equal("", _drive.Server.Doveadm("search -u tester mailbox INBOX subject Spam"));
            Assert.Contains("INBOX", _drive.Server.Doveadm("mailbox list -u tester").Split('\n'));

            // DELETE on a folder removes the whole mailbox, and the next root listing must drop it
            // as well.
            Assert.Equal(204, Servers.Dav("DELETE", _drive.Url + "Archive").Status);
            Assert.DoesNotContain("Archive", _drive.Server.Doveadm("mailbox list -u tester").Split('\n'));
            Assert.DoesNotContain("<D:href>/Archive/</D:href>", Servers.Dav("PROPFIND", _drive.Url).Body);
        }

        [Fact]
        public void OpensNestedMailboxesAndMessagesWithMessageId()
        {
            // Nothing lists INBOX/Sub/Deep, so its message is found by its path alone.
            Assert.Equal((200, "Plan body"), Body(Servers.Dav("GET", _drive.Url + "INBOX/Sub/Deep/Plan")));
            var sub = Servers.Dav("PROPFIND", _drive.Url + "INBOX/Sub");
            Assert.Equal(207, sub.Status);
            Assert.Contains("<D:href>/INBOX/Sub/Deep/</D:href>", sub.Body);
            Assert.Contains("<D:href>/INBOX/Sub/Nested</D:href>", sub.Body);

            // INBOX is listed before Report, which carries a Message-ID, is opened; Nested is
            // reached through the INBOX/Sub listing above.
            Servers.Dav("PROPFIND", _drive.Url + "INBOX");
            Assert.Equal((200, "Report body"), Body(Servers.Dav("GET", _drive.Url + "INBOX/Report")));
            Assert.Equal((200, "Nested body"), Body(Servers.Dav("GET", _drive.Url + "INBOX/Sub/Nested")));
        }

        [Fact]
        public void MessagesWithTheSameSubjectHavePathsOfTheirOwn()
        {
            // Both messages have the subject Twin, so their hrefs must differ; the regex collects,
            // in listing order, every href whose last segment starts with Twin.
            var deep = Servers.Dav("PROPFIND", _drive.Url + "INBOX/Sub/Deep").Body;
            var twins = Regex.Matches(deep, "<D:href>(/INBOX/Sub/Deep/Twin[^<]*)</D:href>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // Each href is opened in turn and must return its own message, the first twin and then
            // the second, in the order they were saved.
            Assert.Equal(new[] { "First twin", "Second twin" }, twins.Select(href => Body(Servers.Dav("GET", _drive.Url + href.TrimStart('/'))).Item2));
        }

        [Fact]
        public void MakesMailboxesInsideTheCollection()
        {
            Servers.Dav("PROPFIND", _drive.Url + "INBOX");
            // MKCOL under an already listed mailbox creates a child of it, while MKCOL at the root
            // creates a top-level mailbox.
            Assert.Equal(201, Servers.Dav("MKCOL", _drive.Url + "INBOX/New").Status);
            Assert.Equal(201, Servers.Dav("MKCOL", _drive.Url + "NewBox").Status);

            var mailboxes = _drive.Server.Doveadm("mailbox list -u tester").Split('\n');
            Assert.Contains("INBOX/New", mailboxes);
            Assert.Contains("NewBox", mailboxes);
            Assert.DoesNotContain("New", mailboxes);
        }
    }
}
