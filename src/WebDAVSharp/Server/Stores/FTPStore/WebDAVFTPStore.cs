/*
 * Serves a WebDAV tree from an FTP server through FluentFTP, with a MemoryCache in front of it.
 * Each thread gets its own connected FtpClient, cached under a per-thread key that expires
 * AbsoluteExpiration milliseconds after creation. After that, the next Client read on that thread
 * disposes the old client and connects a new one. Listings and single-item info share the same
 * cache, keyed by path, with a 60-second expiry, so a path key can hold either an FtpListItem
 * array or one FtpListItem. The collection and document classes reach the server only through
 * Client, Cache, GetListingInfo and GetObjectInfo. FluentFTP log entries come back through Log and
 * are raised as NotifyEvent.
 */
using FluentFTP;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace WebDAVSharp.Server.Stores.FTPStore
{
    /// <summary>
    ///     Provides a simple webdav store.
    /// </summary>
    public sealed class WebDavFTPStore : IWebDavStore, IWebDavFTPStore, IFtpLogger
    {
        /// <summary>
        /// Signature of NotifyEvent: the mapped trace level, the FluentFTP log message and any
        /// exception attached to the entry.
        /// </summary>
        public delegate void NotifyEventHandler(TraceLevel level, string message, Exception exception);

        /// <summary>
        /// Holds FTP sessions under "FTPSession" plus the thread id, and listings and item info
        /// under their paths.
        /// </summary>
        private ObjectCache _cache = null;
        /// <summary>
        /// The client each thread made last, closed once the cache has let it expire.
        /// </summary>
        private readonly ThreadLocal<FtpClient> _threadClient = new ThreadLocal<FtpClient>();
        /// <summary>
        /// Lifetime in milliseconds of each cached FtpClient; the default 60000 is one minute. It
        /// is read each time a client is made, so a change applies only to clients made afterwards.
        /// </summary>
        public int AbsoluteExpiration = 60000;
        private string _rootPath;
        /// <summary>
        /// Connection settings kept so a new FtpClient can be made whenever a thread's cached one
        /// has expired.
        /// </summary>
        private string host;
        private string user; private string pass; private int port;

        /// <summary>
        /// Only stores settings and creates the cache; no connection is opened until Client is
        /// first read. path becomes the root collection's path.
        /// </summary>
        public WebDavFTPStore(string host, string path = null, string user = null, string pass = null, int port = 21)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            this.host = host;
            this.pass = pass;
            this.user = user;
            this.port = port;

            _rootPath = path;
            _cache = new MemoryCache("WebDavFTPStore");

            // One FtpConfig instance is passed to every FtpClient this store makes.
            Config = new FtpConfig();
        }



        /// <summary>
        /// On finalization, disposes each disposable value still in the cache, which includes
        /// FtpClient sessions that have not yet expired.
        /// </summary>
        ~WebDavFTPStore()
        {
            // Caches くりあ
            if (_cache == null)
                return;

            // GetValues is asked for every key the cache holds.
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
        /// A new root collection object is built on each read; it carries nothing but the store and
        /// the root path.
        /// </summary>
        public IWebDavStoreCollection Root => new WebDavFTPStoreCollection(null, this, _rootPath);

        public IFtpClient Client
        {
            get
            {
                // The key is per managed thread, so threads never share a cached client; thread 7,
                // for example, uses "FTPSession7".
                var cid = "FTPSession" + Thread.CurrentThread.ManagedThreadId.ToString();

                var client = _cache[cid] as FtpClient;
                if (client == null)
                {
                    // This thread's expired client is closed before the next one is made.
                    _threadClient.Value?.Dispose();
                    client = new FtpClient(host, user, pass, port, Config, this);
                    client.Config.LogToConsole = false;
                    client.Connect();

                    // The expiry is absolute, not sliding: a client in constant use is still
                    // replaced AbsoluteExpiration ms after it was made.
                    _cache.Add(cid, client, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(AbsoluteExpiration) });
                    // Remembered so that this thread can dispose the client once its cache entry
                    // has gone.
                    _threadClient.Value = client;
                }             
                return client;
            }
        }

        public ObjectCache Cache => _cache;

        /// <summary>
        /// ディレクトリ情報一覧を取得
        /// </summary>
        /// <param name="path">ディレクトリのパス</param>
        public FtpListItem[] GetListingInfo(string path)
        {
            // An empty array counts as a miss, so an empty folder is listed from the server on
            // every call.
            FtpListItem[] fileList = _cache[path] as FtpListItem[];
            if (fileList == null || fileList.Length == 0)
            {
                // The folder's own entries are listed, and each is cached below so later
                // GetObjectInfo calls avoid round trips.
                fileList = Client.GetListing(path);
                // キャッシュセット
                if (fileList != null)
                {
                    _cache.Add(path, fileList, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
                }
                // Also records the folder itself as a directory entry stamped with the current
                // time; Add keeps any entry already cached under this key, such as the listing
                // just stored.
                SetObjectInfo(path, new FtpListItem()
                {
                    Created = DateTime.Now,
                    Modified = DateTime.Now,
                    Type = FtpObjectType.Directory,
                    SubType = FtpObjectSubType.SelfDirectory,
                    FullName = path,
                    Name = System.IO.Path.GetFileName(path)
                });
            }

            // Runs on cache hits too, so each child's info is offered to the cache on every call;
            // Add keeps entries that are already there.
            foreach (var item in fileList)
            {
                SetObjectInfo(item.FullName, item);
            }

            return fileList;
        }

        /// <summary>
        /// Add does not replace, so an unexpired listing already under the path stays.
        /// </summary>
        public void SetListingInfo(string path, FtpListItem[] fileList)
        {
            _cache.Add(path, fileList, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
        }

        public void SetObjectInfo(string path, FtpListItem fileInfo)
        {
            _cache.Add(path, fileInfo, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
        }

        /// <summary>
        /// 個別情報取得
        /// </summary>
        public FtpListItem GetObjectInfo(string path, bool forceUpdate = false)
        {
            // A cached listing array under this path is no item info, so the server is asked.
            if (_cache[path] is FtpListItem cached && !forceUpdate)
                return cached;

            // For the root, a listing is read first, which caches the root's children.
            if(path == "/")
            {
                GetListingInfo(path);
            }

            var fileinfo = Client.GetObjectInfo(path);
            // キャッシュセット
            if (fileinfo != null)
            {
                // Add leaves an existing cached entry in place; the freshly read info is still
                // returned to the caller.
                _cache.Add(path, fileinfo, new CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(60) });
            }

            return fileinfo;
        }

        public event NotifyEventHandler NotifyEvent;

        public FtpConfig Config { get; private set; }
   
        /// <summary>
        /// Ftpnログ出力
        /// </summary>
        public void Log(FtpLogEntry entry)
        {
            // Maps FluentFTP severity onto TraceLevel, with Warn becoming Warning and any other
            // severity Off, then raises NotifyEvent. Exceptions from handlers are caught so they
            // do not propagate into the FTP call that logged.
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
        #endregion
    }
}
