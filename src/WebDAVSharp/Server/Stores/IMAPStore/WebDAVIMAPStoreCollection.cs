using System;
using System.Collections.Generic;
using System.IO;
using S22.Imap;
using WebDAVSharp.Server.Stores.BaseClasses;

namespace WebDAVSharp.Server.Stores.IMAPStore
{
    /// <summary>
    /// ファイルツリーのディレクトリ情報
    /// </summary>
    internal class WebDavIMAPStoreCollection  : WebDavIMAPStoreItem, IWebDavStoreCollection
    {
        private readonly WebDavIMAPStoreCollection _parentCollection;
        private readonly string _path;
        private MailboxInfoEx _mailbox;

        /// <summary>
        /// コレクションを生成
        /// </summary>
        /// <param name="parentCollection">親ディレクトリ</param>
        /// <param name="store">IMAPストア</param>
        /// <param name="mailbox">メールボックス情報</param>
        public WebDavIMAPStoreCollection(WebDavIMAPStoreCollection parentCollection, IWebDavIMAPStore store, MailboxInfoEx mailbox)
            : base(parentCollection, store, mailbox.Name, null, null)
        {
            _parentCollection = parentCollection;
            _mailbox = mailbox;
            _path = mailbox.Name;
            _isDirectory = true;
        }

        #region IWebDavStoreCollection Member
        /// <summary>
        /// ディレクトリ情報取得
        /// </summary>
        public IEnumerable<IWebDavStoreItem> Items
        {
            get
            {
                List<IWebDavStoreItem> list = new List<IWebDavStoreItem>();

                var mailboxes = _store.GetMailBoxInfo(ItemPath);
                    
                foreach (var item in mailboxes)
                {
                    // Directory
                    list.Add(new WebDavIMAPStoreCollection(this, _store, item));
                }

                // The root holds only mailboxes, no messages.
                if (ItemPath != "/")
                {
                    var mailboxInfo = _store.GetMailBox(ItemPath);

                    // ディレクトリ情報
                    if (mailboxInfo != null)
                    {
                        // The count comes from GetMailboxInfo; placeholder mailboxes report zero
                        // and show no messages.
                        if (mailboxInfo.Messages > 0)
                        {
                            var uids = _store.Client.Search(SearchCondition.All(), mailboxInfo.Name);
                            var messages = _store.Client.GetMessages(uids, FetchOptions.HeadersOnly, false, mailboxInfo.Name);
                            var uidenu = uids.GetEnumerator();
                            var msgenu = messages.GetEnumerator();

                            // Assumes GetMessages yields one message per UID in the same order,
                            // pairing them positionally.
                            while (uidenu.MoveNext())
                            {
                                msgenu.MoveNext();

                                // The UID is kept in a header of its own, because
                                // OpenReadStream fetches the message by it.
                                msgenu.Current.Headers["X-UID"] = uidenu.Current.ToString();

                                // Messages are named by subject; a name met before in this listing
                                // gets the UID after it, so that each message has a path of its own.
                                var name = msgenu.Current.Subject;
                                if (list.Exists(x => x.Name == name))
                                    name += " (" + uidenu.Current + ")";
                                var path = ItemPath + "/" + name;
                                // ディレクトリエントリーにメール情報を追加
                                list.Add(new WebDavIMAPStoreDocument(this, _store, path, msgenu.Current, mailboxInfo));
                                // Add keeps any entry already cached under this path.
                                _store.SetObjectInfo(path, msgenu.Current);
                            }
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public IWebDavStoreItem CopyItemHere(IWebDavStoreItem source, string destinationName, bool includeContent)
        {
            return null;
        }

        /// <summary>
        /// コレクション作成
        /// </summary>
        /// <param name="name">オブジェクト名</param>
        /// <returns>作成結果</returns>
        public IWebDavStoreCollection CreateCollection(string name)
        {
            // The mailbox is made inside this one, and the cached mailbox list is dropped so that
            // GetMailBox finds it.
            var mailbox = (_path.TrimEnd('/') + "/" + name).TrimStart('/');
            _store.Client.CreateMailbox(mailbox);
            _store.Cache.Remove("#mailbox#");
            var info = _store.GetMailBox(mailbox);
            return new WebDavIMAPStoreCollection(this, _store, info);
        }

        /// <summary>
        /// ドキュメント作成
        /// </summary>
        /// <param name="name">オブジェクト名</param>
        public IWebDavStoreDocument CreateDocument(string name)
        {
            // Only builds the item with no message; nothing is stored on the server. The path is
            // joined with a slash, as everywhere else in this store.
            var filepath = _path.TrimEnd('/') + "/" + name;
            return new WebDavIMAPStoreDocument(this, _store, filepath, null, null);
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="item">削除オブジェクト対象</param>
        public void Delete(IWebDavStoreItem item)
        {
            // For a mailbox, the cached mailbox list is dropped, as CreateCollection does, so the
            // mailbox lists no more. A message is deleted from this mailbox by the UID kept in its
            // X-UID header.
            if (item.IsCollection)
            {
                _store.Client.DeleteMailbox(item.ItemPath);
                _store.Cache.Remove("#mailbox#");
            }
            else
            {
                _store.Client.DeleteMessage(uint.Parse(_store.GetObjectInfo(item.ItemPath).Headers["X-UID"]), _path);
                _store.Cache.Remove(item.ItemPath);
            }
        }

        /// <summary>
        /// アイテムをnameで指定して取得ディレクトリ名 or ファイル名で指定可能
        /// </summary>
        public IWebDavStoreItem GetItemByName(string name)
        {
            var path = _path.TrimEnd('/') + "/" + name;

            try
            {
                // キャッシュからオブジェクト取得
                var mailbox = _store.GetMailBox(path);
                if (mailbox != null)
                {
                    return new WebDavIMAPStoreCollection(this, _store, mailbox);
                }
                else
                {
                    var obj = _store.GetObjectInfo(path);
                    if (obj != null)
                    {
                        // The message belongs to this collection's mailbox.
                        return new WebDavIMAPStoreDocument(this, _store, path, obj, _mailbox);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any server error also yields null.
            return null;
        }

        /// <summary>
        /// 無効？
        /// </summary>
        public IWebDavStoreItem MoveItemHere(IWebDavStoreItem source, string destinationName)
        {
            return null;
        }

        #endregion
    }
}
