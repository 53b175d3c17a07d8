/*
 * Declares what the IMAP-backed WebDAV store offers: cached messages and message listings by path,
 * mailbox details by path or by name, plus its cache and its IMAP client.
 */
using System.Net.Mail;
using System.Runtime.Caching;
using S22.Imap;

namespace WebDAVSharp.Server.Stores.IMAPStore
{
    internal interface IWebDavIMAPStore
    {
        MailMessage GetObjectInfo(string path, bool forceUpdate = false);
        void SetObjectInfo(string path, MailMessage mailMessage);

        MailMessage[] GetListingInfo(string path);
        void SetListingInfo(string path, MailMessage[] fileList);

        MailboxInfoEx[] GetMailBoxInfo(string path);
        MailboxInfoEx GetMailBox(string name);

        ObjectCache Cache { get; }
        ImapClient Client { get; }
    }
}
