// Stands in for the S22.Imap library, which no registry serves: an IMAP client that hands every
// call on to MailKit's ImapClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using MailKit;
using MimeKit;

namespace S22.Imap
{
    public class ImapClient
    {
        private const string DefaultMailbox = "INBOX";
        private readonly MailKit.Net.Imap.ImapClient _client = new MailKit.Net.Imap.ImapClient();
        private IMailFolder _selected;

        /// <summary>
        /// Connects at once; with ssl the connection is TLS from the first byte and the server's
        /// certificate is checked as usual.
        /// </summary>
        public ImapClient(string hostname, int port = 143, bool ssl = false)
        {
            _client.Connect(hostname, port, ssl);
        }

        public bool Authed => _client.IsAuthenticated;

        public void Login(string username, string password, AuthMethod method)
        {
            _client.Authenticate(username, password);
        }

        public IEnumerable<string> ListMailboxes()
        {
            return _client.GetFolders(_client.PersonalNamespaces[0]).Select(f => f.FullName).ToList();
        }

        public MailboxInfo GetMailboxInfo(string mailbox = null)
        {
            var folder = _client.GetFolder(mailbox ?? DefaultMailbox);
            folder.Status(StatusItems.Count | StatusItems.Unread | StatusItems.UidNext);
            return new MailboxInfo
            {
                Name = folder.FullName,
                Flags = Enum.GetValues(typeof(MailboxFlag)).Cast<MailboxFlag>()
                    .Where(f => folder.Attributes.HasFlag((FolderAttributes)Enum.Parse(typeof(FolderAttributes), f.ToString()))).ToList(),
                Messages = folder.Count,
                Unread = folder.Unread,
                NextUID = folder.UidNext?.Id ?? 0
            };
        }

        public IEnumerable<uint> Search(SearchCondition criteria, string mailbox = null)
        {
            return Open(mailbox).Search(criteria.Query).Select(uid => uid.Id).ToList();
        }

        /// <summary>
        /// With seen, the message is flagged \Seen as IMAP's non-peeking fetch does.
        /// </summary>
        public MailMessage GetMessage(uint uid, FetchOptions options = FetchOptions.Normal, bool seen = true, string mailbox = null)
        {
            var folder = Open(mailbox);
            var id = new UniqueId(uid);
            MimeMessage message = options == FetchOptions.HeadersOnly
                ? new MimeMessage(folder.GetHeaders(id))
                : folder.GetMessage(id);
            if (seen)
                folder.AddFlags(id, MessageFlags.Seen, true);

            var result = new MailMessage { Body = message.TextBody ?? message.HtmlBody ?? "" };
            foreach (var header in message.Headers)
                result.Headers.Add(header.Field, header.Value);
            result.Subject = message.Subject;
            return result;
        }

        public IEnumerable<MailMessage> GetMessages(IEnumerable<uint> uids, FetchOptions options = FetchOptions.Normal, bool seen = true, string mailbox = null)
        {
            return uids.Select(uid => GetMessage(uid, options, seen, mailbox)).ToList();
        }

        /// <summary>
        /// Flags the message \Deleted and expunges the mailbox.
        /// </summary>
        public void DeleteMessage(uint uid, string mailbox = null)
        {
            var folder = Open(mailbox);
            folder.AddFlags(new UniqueId(uid), MessageFlags.Deleted, true);
            folder.Expunge();
        }

        public void CreateMailbox(string mailbox)
        {
            var separator = _client.PersonalNamespaces[0].DirectorySeparator;
            var last = mailbox.LastIndexOf(separator);
            var parent = last < 0
                ? _client.GetFolder(_client.PersonalNamespaces[0])
                : _client.GetFolder(mailbox.Substring(0, last));
            parent.Create(mailbox.Substring(last + 1), true);
        }

        public void DeleteMailbox(string mailbox)
        {
            _client.GetFolder(mailbox).Delete();
        }

        /// <summary>
        /// Selects the mailbox (the default one when none is given) for reading and writing.
        /// </summary>
        private IMailFolder Open(string mailbox)
        {
            var folder = _client.GetFolder(mailbox ?? DefaultMailbox);
            // A failed SELECT leaves no mailbox selected, while MailKit still counts the last one
            // open; so a folder counts as selected only once its own SELECT has succeeded.
            if (folder != _selected || !folder.IsOpen || folder.Access != FolderAccess.ReadWrite)
            {
                _selected = null;
                folder.Open(FolderAccess.ReadWrite);
                _selected = folder;
            }
            return folder;
        }
    }
}
