/*
 * Holds a read-only snapshot of a mailbox's name, flags, message and unread counts, next UID and
 * storage figures. One constructor copies these from a MailboxInfo read from the server. The other
 * builds an entry from a name alone, with no flags and every number zero, for mailboxes whose info
 * could not be read and for child entries listed by name.
 */
using System.Collections.Generic;
using S22.Imap;

namespace WebDAVSharp.Server.Stores.IMAPStore
{
    public class MailboxInfoEx
    {
        public MailboxInfoEx(MailboxInfo info)
        {
            this.Name = info.Name;
            this.Flags = info.Flags;
            this.Messages = info.Messages;
            this.Unread = info.Unread;
            this.NextUID = info.NextUID;
            this.UsedStorage = info.UsedStorage;
            this.FreeStorage = info.FreeStorage;
        }

        public MailboxInfoEx(string name)
        {
            this.Name = name;
            this.Flags = new List<MailboxFlag>();
            this.Messages = 0;
            this.Unread = 0;
            this.NextUID = 0;
            this.UsedStorage = 0;
            this.FreeStorage = 0;

        }

        public string Name { get; }
        public IEnumerable<MailboxFlag> Flags { get; }
        public int Messages { get; }
        public int Unread { get; }
        public uint NextUID { get; }
        public ulong UsedStorage { get; }
        public ulong FreeStorage { get; }

    }
}
