using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Web;

namespace WebDAVSharp.Server.Stores.IMAPStore
{
    /// <summary>
    /// ファイルツリーのドキュメント情報
    /// </summary>
    [DebuggerDisplay("File ({Name})")]
    internal class WebDavIMAPStoreDocument : WebDavIMAPStoreItem, IWebDavStoreDocument
    {
        /// <summary>
        /// ドキュメント情報を生成
        /// </summary>
        /// <param name="parentCollection">親ディレクトリ</param>
        /// <param name="store">IMAPサーバー情報</param>
        /// <param name="path">ドキュメントパス</param>
        internal WebDavIMAPStoreDocument(WebDavIMAPStoreCollection parentCollection, IWebDavIMAPStore store, string path, MailMessage mailMessage, MailboxInfoEx mailboxInfo)
            : base(parentCollection, store, path, mailMessage, mailboxInfo)
        {

        }

        #region IWebDavStoreDocument Member
        /// <summary>
        /// ファイルサイズ取得
        /// The UTF-8 bytes of the body that OpenReadStream writes; none for a document with no
        /// message, or with only its headers fetched.
        /// </summary>
        public long Size => System.Text.Encoding.UTF8.GetByteCount(_mailMessage?.Body ?? "");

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
            // The UID was kept in X-UID while listing.
            uint uid = uint.Parse(_mailMessage.Headers["X-UID"]);
            // The message is fetched in full from its own mailbox, replacing the header-only copy.
            _mailMessage = _store.Client.GetMessage(uid, mailbox: _mailboxInfo.Name);
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            // Writes UTF-8 by default; the writer is left undisposed so closing it cannot close
            // the returned stream.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
            writer.Write(_mailMessage.Body);
            writer.Flush();
            // Rewound so the caller reads from the start.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// 書き込みストリームオープン
        /// </summary>
        /// <param name="append">アペンドフラグ</param>
        public Stream OpenWriteStream(Boolean append)
        {
            return null;
        }

        #endregion
    }
}
