// Stands in for the S22.Imap library, which no registry serves: the types that NetUse's IMAP
// store uses, filled from what MailKit reads off the server.
using System.Collections.Generic;
using MailKit.Search;

namespace S22.Imap
{
    public enum AuthMethod
    {
        Login
    }

    /// <summary>
    /// HeadersOnly fetches the message's header; Normal the whole message.
    /// </summary>
    public enum FetchOptions
    {
        Normal,
        HeadersOnly
    }

    /// <summary>
    /// Names match MailKit's FolderAttributes, which they are read from.
    /// </summary>
    public enum MailboxFlag
    {
        NoInferiors,
        NoSelect,
        Marked,
        Unmarked,
        HasChildren,
        HasNoChildren
    }

    public class MailboxInfo
    {
        public string Name { get; internal set; }
        public IEnumerable<MailboxFlag> Flags { get; internal set; }
        public int Messages { get; internal set; }
        public int Unread { get; internal set; }
        public uint NextUID { get; internal set; }
        public ulong UsedStorage { get; internal set; }
        public ulong FreeStorage { get; internal set; }
    }

    public class SearchCondition
    {
        internal SearchQuery Query { get; private set; }

        public static SearchCondition All()
        {
            return new SearchCondition { Query = SearchQuery.All };
        }

        public static SearchCondition Subject(string text)
        {
            return new SearchCondition { Query = SearchQuery.SubjectContains(text) };
        }
    }
}
