using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using FluentFTP;

namespace WebDAVSharp.Server.Stores.FTPStore
{
    /// <summary>
    /// ファイルツリーのドキュメント情報
    /// </summary>
    [DebuggerDisplay("File ({Name})")]
    internal class WebDavFTPStoreDocument : WebDavFTPStoreItem, IWebDavStoreDocument
    {
        /// <summary>
        /// ドキュメント情報を生成
        /// </summary>
        /// <param name="parentCollection">親ディレクトリ</param>
        /// <param name="store">Ftpサーバー情報</param>
        /// <param name="path">ドキュメントパス</param>
        internal WebDavFTPStoreDocument(WebDavFTPStoreCollection parentCollection, IWebDavFTPStore store, string path)
            : base(parentCollection, store, path)
        {
        }

        #region IWebDavStoreDocument Member
        /// <summary>
        /// ファイルサイズ取得
        /// </summary>
        public long Size => _store.GetObjectInfo(ItemPath).Size;

        /// <summary>
        /// MIMEタイプ記載を取得
        /// </summary>
        public string MimeType => MimeMapping.GetMimeMapping(Path.GetExtension(ItemPath));

        /// <summary>
        /// Always empty, so clients get no entity tag to compare.
        /// </summary>
        public string Etag => "";

        /// <summary>
        /// 読み込みストリームオープン
        /// </summary>
        public Stream OpenReadStream()
        {
            // Each call uses the calling thread's cached connection from the store.
            return _store.Client.OpenRead(ItemPath);
        }

        /// <summary>
        /// 書き込みストリームオープン
        /// </summary>
        /// <param name="append">アペンドフラグ</param>
        public Stream OpenWriteStream(Boolean append)
        {
            // The folder's cached listing is dropped, so that it shows what is written here.
            _store.Cache.Remove(ParentCollection.ItemPath);
            // Append continues the remote file; otherwise OpenWrite writes it from the start.
            if (append)
            {
                return _store.Client.OpenAppend(ItemPath);
            }
            return _store.Client.OpenWrite(ItemPath);
        }

        #endregion
    }
}
