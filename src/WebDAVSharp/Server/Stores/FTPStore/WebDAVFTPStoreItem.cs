using System;
using WebDAVSharp.Server.Stores.BaseClasses;
using FluentFTP;
using System.IO;

namespace WebDAVSharp.Server.Stores.FTPStore
{
    internal class WebDavFTPStoreItem : WebDavStoreItemBase
    {
        protected readonly IWebDavFTPStore _store;
        /// <summary>
        /// FTP path of this item; "/" is the root.
        /// </summary>
        private readonly string _path;

        internal WebDavFTPStoreItem(WebDavFTPStoreCollection parentCollection, IWebDavFTPStore store, string path)
            : base(parentCollection, path)
        {
            // Whitespace-only paths are rejected along with null and empty.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            _store = store;
            _path = path;
        }

        #region IWebDavStoreItem メンバ
        /// <summary>
        /// ディレクトリかどうか
        /// </summary>
        public bool IsCollection
        {
            get
            {
                if (_path == "/")
                    return true;
                // Null info counts as a directory, so a path the server cannot describe is treated
                // as a collection.
                var info = _store.GetObjectInfo(_path);
                return info == null || info.Type == FtpObjectType.Directory;
            }
        }

        public int Hidden
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// ファイル作成日時
        /// </summary>
        public override DateTime CreationDate
        {
            get
            {
                var info = _store.GetObjectInfo(_path);

                // MinValue means the server gave no creation time; the current time is used
                // instead.
                if (info != null && info.Created != DateTime.MinValue)
                    return info.Created;


                // Now changes per call, so an item without a creation time never reports a stable
                // date.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// ファイル更新日時
        /// </summary>
        public override DateTime ModificationDate
        {
            get
            {
                var info = _store.GetObjectInfo(_path);
                if (info != null)
                    return info.Modified;

                return DateTime.Now;
            }
        }

        /// <summary>
        /// ファイル更新パス
        /// </summary>
        public override string ItemPath => _path;

        /// <summary>
        /// ファイル名
        /// </summary>
        public string Name
        {
            get
            {
                return System.IO.Path.GetFileName(_path);
            }

            set
            {
                // The new name stays in the same directory; GetDirectoryName returns null for a
                // root path, which makes Combine throw. Backslashes from Windows are turned into
                // FTP slashes.
                var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_path), value).Replace("\\", "/");
                _store.Client.Rename(_path, path);
                _store.Cache.Remove(_path);
                // The new path's info is read afresh after the rename.
                _store.GetObjectInfo(path, true);
            }
        }


        #endregion
    }
}
