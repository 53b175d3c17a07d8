/*
 * Serves IMAP mailboxes as a WebDAV tree through S22.Imap: mailboxes become collections and
 * messages become documents named by subject. The constructor logs in one ImapClient that every
 * caller shares, and Client logs it in again when it is no longer authenticated. A MemoryCache
 * holds the mailbox list under "#mailbox#" and message headers under their item paths, each for 60
 * seconds. GetMailboxList builds the full mailbox list, including every parent prefix, and
 * GetMailBox and GetMailBoxInfo answer lookups and child listings from it. Log maps FluentFTP log
 * entries onto NotifyEvent, as the FTP store does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using FluentFTP;
using S22.Imap;


namespace WebDAVSharp.Server.Stores.IMAPStore
{
    /// <summary>
    ///     Provides a simple webdav store.
    /// </summary>
    public sealed class WebDavIMAPStore : IWebDavStore, IWebDavIMAPStore, IFtpLogger
    {
        /// <summary>
        /// Signature of NotifyEvent: mapped trace level, message and any attached exception.
        /// </summary>
        public delegate void NotifyEventHandler(TraceLevel level, string message, Exception exception);

        private ObjectCache _cache = null;
        public int AbsoluteExpiration = 60000;

        /// <summary>
        /// Connects with SSL (the true argument) and logs in at once, so a failed connect or login
        /// surfaces from the constructor; 993 is the standard IMAPS port.
        /// </summary>
        public WebDavIMAPStore(string host, string path = null, string user = null, string pass = null, int port = 993)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            _cache = new MemoryCache("WebDavIMAPStore");
            this._user = user;
            this._pass = pass;
            this._port = port;
            this._host = host;

            _client = new ImapClient(_host, _port, true);
            _client.Login(_user, _pass, S22.Imap.AuthMethod.Login);
            _rootPath = path;
        }

        /// <summary>
        /// Cached MailMessage objects implement IDisposable and are disposed here; the cached
        /// mailbox list is not disposable and is skipped.
        /// </summary>
        ~WebDavIMAPStore()
        {
            // Caches くりあ
            if (_cache == null)
                return;

            var caches = _cache.GetValues(null, _cache.Select(x => x.Key).ToArray());

            if (caches == null)
                return;

            foreach (var objs in caches.Values)
            {
                if (objs == null)
                    continue;

                var disposable = objs as IDisposable;
                disposable?.Dispose();
            }
        }

        #region IWebDavStore Member
        /// <summary>
        /// Names the root mailbox; Root wraps it in a name-only MailboxInfoEx.
        /// </summary>
        private string _rootPath;
        private string _user;
        private string _pass;
        private string _host;
        private int _port;
        /// <summary>
        /// The single client every request goes through; the Client setter can replace it.
        /// </summary>
        private ImapClient _client;

        public IWebDavStoreCollection Root
        {
            get
            {
                // A name-only entry, so the root's counts are all zero.
                var mailbox = new MailboxInfoEx(_rootPath);
                return new WebDavIMAPStoreCollection(null, this, mailbox);
            }
        }

        public ObjectCache Cache => _cache;

        public ImapClient Client
        {
            get
            {
                // Logs in again when the session has lost its authentication; the same client
                // object is reused.
                if (_client.Authed == false)
                {
                    _client.Login(_user, _pass, AuthMethod.Login);
                }
                return _client;
            }
            set
            {
                _client = value;
            }
        }

        public event NotifyEventHandler NotifyEvent;

        /// <summary>
        /// Ftpnログ出力
        /// </summary>
        public void Log(FtpLogEntry entry)
        {
            // Warn becomes Warning and unknown severities Off; exceptions from handlers are caught
            // so they do not escape into the caller.
            try
            {
                TraceLevel level = TraceLevel.Off;

                switch (entry.Severity)
                {
                    case FtpTraceLevel.Verbose:
                        level = TraceLevel.Verbose;
                        break;
                    case FtpTraceLevel.Info:
                        level = TraceLevel.Info;
                        break;
                    case FtpTraceLevel.Error:
                        level = TraceLevel.Error;
                        break;
                    case FtpTraceLevel.Warn:
                        level = TraceLevel.Warning;
                        break;
                    default:
                        level = TraceLevel.Off;
                        break;
                }
                NotifyEvent?.Invoke(level, entry.Message, entry.Exception);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fetches header-only copies of messages 1 to Messages with one server call each, so a
        /// mailbox of 3 messages costs one info call and three fetches. Nothing is cached here.
        /// </summary>
        public System.Net.Mail.MailMessage[] GetListingInfo(string path)
        {
            MailboxInfo mailboxInfo = Client.GetMailboxInfo(path);
            List<System.Net.Mail.MailMessage> messageList = new List<System.Net.Mail.MailMessage>();
            // IMAP UIDs start at 1; the messages are read from the mailbox that path names.
            for (uint i = 1; i <= mailboxInfo.Messages; ++i)
            {
                var message = Client.GetMessage(i, FetchOptions.HeadersOnly, true, path);
                messageList.Add(message);
            }

            return messageList.ToArray();
        }

        public void SetListingInfo(string path, System.Net.Mail.MailMessage[] messageList)
        {
            // Add keeps any unexpired entry already under the path, unlike GetObjectInfo, which
            // uses Set.
            _cache.Add(path, messageList, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
        }

        public void SetObjectInfo(string path, System.Net.Mail.MailMessage message)
        {
            _cache.Add(path, message, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
        }

        /// <summary>
        /// 個別情報取得
        /// </summary>
        public System.Net.Mail.MailMessage GetObjectInfo(string path, bool forceUpdate = false)
        {
            // A cached value that is not a MailMessage, such as an array stored by SetListingInfo,
            // yields null here rather than a server lookup.
            if (_cache.Contains(path) && !forceUpdate)
                return _cache[path] as System.Net.Mail.MailMessage;


            // The root has no message of its own; this only reads the listing, and its result is
            // not used.
            if (path == "/")
            {
                GetListingInfo(path);
            }

            // Messages are found by subject equal to the last path segment, because items are
            // named by subject, in the mailbox that the rest of the path names. With several
            // matches only the first UID is used.
            var mailbox = path.Substring(0, path.LastIndexOf('/')).Trim('/');
            // "/Inbox/Hello" gives mailbox "Inbox" and subject "Hello"; "/Inbox/Sub/Hello" gives
            // mailbox "Inbox/Sub".
            var searchCondition = SearchCondition.Subject(Path.GetFileName(path));
            var uids = Client.Search(searchCondition, mailbox);

            System.Net.Mail.MailMessage mailMessage = null;
            // With no match the result stays null and nothing is cached, so the next call searches
            // the server again.
            if (uids != null && uids.Any())
            {
                mailMessage = Client.GetMessage(uids.First(), FetchOptions.HeadersOnly, true, mailbox);
                // The UID is kept in X-UID, as the listing does, for OpenReadStream. Set replaces
                // what is cached, so that forceUpdate refreshes it.
                mailMessage.Headers["X-UID"] = uids.First().ToString();
                _cache.Set(path, mailMessage, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
            }

            return mailMessage;
        }

        private List<MailboxInfoEx> GetMailboxList()
        {
            // A missing or empty cached list leads to a rebuild. The cached list object itself is
            // returned, so callers share one instance.
            var mailBoxInfoExList = _cache.Contains("#mailbox#") ? _cache.Get("#mailbox#") as List<MailboxInfoEx> : new List<MailboxInfoEx>();
            if (mailBoxInfoExList.Count > 0)
                return mailBoxInfoExList;

            List<string> mailboxList = new List<string>(Client.ListMailboxes());
            // With no name this reads the client's default mailbox, which is added first.
            var mailboxInfo = Client.GetMailboxInfo();
            mailBoxInfoExList.Add(new MailboxInfoEx(mailboxInfo));
            // ディレクトリ存在チェック
            foreach (var path in mailboxList)
            {
                var mailboxName = "";
                // Every prefix of a hierarchical name is added once: "A/B/C" yields "A", "A/B" and
                // "A/B/C", so parents appear even when the server does not list them.
                foreach (var boxname in path.Split(new char[] { '/' }))
                {
                    mailboxName += boxname;
                    if (mailBoxInfoExList.Find((x) => x.Name == mailboxName) == null)
                    {
                        try
                        {
                            var info = Client.GetMailboxInfo(mailboxName);
                            mailBoxInfoExList.Add(new MailboxInfoEx(info));
                        }
                        catch (Exception ex)
                        {
                            // A name whose info cannot be read still gets a name-only entry, so
                            // the tree keeps its shape.
                            mailBoxInfoExList.Add(new MailboxInfoEx(mailboxName));
                        }
                    }
                    mailboxName += "/";
                }
            }

            // Add keeps a list that another caller may have cached in the meantime.
            _cache.Add("#mailbox#", mailBoxInfoExList, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
            return mailBoxInfoExList;
        }


        public MailboxInfoEx GetMailBox(string name)
        {
            // Names are stored without a leading slash, so "/Inbox" and "Inbox" find the same
            // entry.
            if (name.StartsWith("/"))
                name = name.Substring(1);

            foreach (var item in GetMailboxList())
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            // Returned when no mailbox has exactly this name.
            return null;
        }

        /// <summary>
        /// Lists the direct child mailboxes of path as name-only entries.
        /// </summary>
        public MailboxInfoEx[] GetMailBoxInfo(string path = "/")
        {
            var list = GetMailboxList();

            List<MailboxInfoEx> infos = new List<MailboxInfoEx>();

            if (path.StartsWith("/"))
                path = path.Substring(1);

            string root = "";
            if(path.Length > 0)
            {
                // A name becomes a prefix: "Inbox" gives "Inbox/", "Inbox/Sub" gives "Inbox/Sub/".
                root = path + "/";
            }

            foreach (var item in list)
            {
                if (item.Name.StartsWith(root))
                {
                    var boxname = item.Name;
                    if (root != "")
                    {
                        // Only the leading root is removed.
                        boxname = boxname.Substring(root.Length);
                    }

                    // With path "Inbox", the item "Inbox/Sub/Deep" gives "Inbox/" plus "Sub", that
                    // is "Inbox/Sub"; at the root, "Inbox/Sub" gives "Inbox". The item "Inbox"
                    // itself does not start with "Inbox/" and is skipped.
                    boxname = root + boxname.Split('/')[0];
                    // Several mailboxes under one child collapse into a single entry.
                    if(infos.FindAll((x)=>x.Name == boxname).Count <= 0)
                        infos.Add(new MailboxInfoEx(boxname));
                }
            }

            return infos.ToArray();
        }

        #endregion
    }
}
