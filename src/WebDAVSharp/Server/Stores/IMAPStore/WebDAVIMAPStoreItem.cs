/*
 * Base for IMAP-backed WebDAV items. It holds the item path, the MailMessage and its mailbox for
 * messages, and, for mailboxes, a directory flag that the collection subclass sets. Dates come
 * from the message's Date and Received headers and fall back to the current time, and renaming has
 * no effect.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Runtime.Caching;
using S22.Imap;
using WebDAVSharp.Server.Stores.BaseClasses;

namespace WebDAVSharp.Server.Stores.IMAPStore
{
    internal class WebDavIMAPStoreItem : WebDavStoreItemBase
    {
        protected readonly IWebDavIMAPStore _store;
        private readonly string _path;
        /// <summary>
        /// Set to true by WebDavIMAPStoreCollection after this constructor runs; for paths other
        /// than "/" it alone decides IsCollection.
        /// </summary>
        protected bool _isDirectory;
        protected MailMessage _mailMessage;
        protected MailboxInfoEx _mailboxInfo;
        internal WebDavIMAPStoreItem(WebDavIMAPStoreCollection parentCollection, IWebDavIMAPStore store, string path, MailMessage mailMessage = null, MailboxInfoEx mailboxInfo = null)
            : base(parentCollection, path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            _mailboxInfo = mailboxInfo;
            _mailMessage = mailMessage;
            _store = store;
            _path = path;
            // Every item starts as a document until a subclass says otherwise.
            _isDirectory = false;
        }

        #region IWebDavStoreItem メンバ

        /// <summary>
        /// ディレクトリかどうか
        /// </summary>
        public bool IsCollection
        {
            get
            {
                // Answered from local state only, with no server query.
                if (_path == "/" || _isDirectory == true)
                    return true;

                return false;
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
                DateTime date;
                try
                {
                    // With no message or no Date header, sent is null, and the current time is
                    // formatted and then parsed back.
                    var sent = this._mailMessage?.Headers["Date"];
                    if (sent == null)
                    {
                        date = DateTime.Now;
                        sent = date.ToString();
                    }
                    // Parsing uses the current culture; a header it cannot read lands in the catch
                    // and gives the current time.
                    date = DateTime.Parse(sent);
                }
                catch(Exception ex)
                {
                    date = DateTime.Now;
                }

                return date;
            }
        }

        /// <summary>
        /// ファイル更新日時
        /// </summary>
        public override DateTime ModificationDate
        {
            get
            {
                DateTime date;
                try
                {
                    // A Received header carries routing text before its date, which DateTime.Parse
                    // may reject; the catch then gives the current time.
                    var sent = this._mailMessage?.Headers["Received"];
                    if (sent == null)
                    {
                        date = DateTime.Now;
                        sent = date.ToString();
                    }
                    date = DateTime.Parse(sent);
                }
                catch (Exception ex)
                {
                    date = DateTime.Now;
                }

                return date;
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

            // Assigning a name changes nothing, either locally or on the server.
            set
            {
                return;
            }
        }


        #endregion
    }
}
