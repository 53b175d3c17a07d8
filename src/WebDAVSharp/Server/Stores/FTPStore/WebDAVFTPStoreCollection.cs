/*
 * Represents an FTP directory as a WebDAV collection and maps each WebDAV operation onto FluentFTP
 * calls through the store's per-thread Client. Children come from the store's cached listing.
 * After a change on the server, the affected folder's cached listing, keyed by its path, is
 * removed so the next Items read fetches it again. Client-supplied names pass IsPlainName before
 * use, so each can add only a single path segment. GetItemByName and MoveItemHere turn any
 * exception into null, CopyItemHere returns null on an invalid name or a failed transfer, and the
 * create methods throw on an invalid name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WebDAVSharp.Server.Stores.BaseClasses;
using FluentFTP;
using FluentFTP.Client.BaseClient;

namespace WebDAVSharp.Server.Stores.FTPStore
{
    /// <summary>
    /// ファイルツリーのディレクトリ情報
    /// </summary>
    internal class WebDavFTPStoreCollection  : WebDavFTPStoreItem, IWebDavStoreCollection
    {
        /// <summary>
        /// Same path as ItemPath, kept for joining child names.
        /// </summary>
        private readonly string _path;
        
        /// <summary>
        /// コレクションを生成
        /// </summary>
        /// <param name="parentCollection">親ディレクトリ</param>
        /// <param name="store">FTPストア</param>
        /// <param name="path">コレクションパス</param>
        public WebDavFTPStoreCollection(WebDavFTPStoreCollection parentCollection, IWebDavFTPStore store, string path)
            : base(parentCollection, store, path)
        {
            _path = path;
        }

        #region IWebDavStoreCollection Member
        /// <summary>
        /// ディレクトリ情報取得
        /// </summary>
        public IEnumerable<IWebDavStoreItem> Items
        {
            get
            {
                // Goes through the store, so within a minute of the last read the listing may come
                // from cache and miss changes made by other clients.
                var listing = _store.GetListingInfo(ItemPath);
                var list = new List<IWebDavStoreItem>();

                if (listing != null)
                {
                    foreach (var item in listing)
                    {
                        // Anything that is not a directory, links included, becomes a document.
                        if (item.Type == FtpObjectType.Directory)
                        {
                            // Directory
                            list.Add(new WebDavFTPStoreCollection(this, _store, item.FullName));
                        }
                        else
                        {
                            // File
                            list.Add(new WebDavFTPStoreDocument(this, _store, item.FullName));
                        }
                    }
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// 単一のエントリ名かどうか
        /// </summary>
        private static bool IsPlainName(string name)
        {
            // Rejects null, empty, "." and "..", and any name containing a slash or backslash;
            // "a/b" and "..\x" fail while "report.txt" passes, which keeps a name inside this
            // directory.
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        /// <summary>
        /// Copies through a local temp file: download, then upload under the new name. With
        /// includeContent ignored, directories go through the same file path. Returns null when
        /// either transfer fails.
        /// </summary>
        public IWebDavStoreItem CopyItemHere(IWebDavStoreItem source, string destinationName, bool includeContent)
        {
            if (!IsPlainName(destinationName))
                return null;

            // GetTempFileName creates an empty file, so Resume starts the download from its zero
            // length.
            var tmp = System.IO.Path.GetTempFileName();
            try
            {
                // ダウンロード
                var ret = _store.Client.DownloadFile(tmp, source.ItemPath, FtpLocalExists.Resume);
                // Backslashes from Path.Combine on Windows are turned into FTP slashes, as
                // CreateCollection does.
                var destinationPath = System.IO.Path.Combine(ItemPath, destinationName).Replace("\\", "/");
                // The upload is tried only after a successful download; otherwise ret carries the
                // download status through to the null return.
                if (ret == FtpStatus.Success)
                {
                    // アップロード
                    ret = _store.Client.UploadFile(tmp, destinationPath, FtpRemoteExists.Overwrite);
                    // This folder's cached listing is dropped whether or not the upload succeeded.
                    _store.Cache.Remove(ItemPath);
                }
                // A plain WebDavFTPStoreItem is returned, not a document or collection object.
                return ret == FtpStatus.Success ? new WebDavFTPStoreItem(this, _store, destinationPath) : null;
            }
            finally
            {
                // The temp file is removed whether or not the copy went through.
                File.Delete(tmp);
            }
        }

        /// <summary>
        /// コレクション作成
        /// </summary>
        /// <param name="name">オブジェクト名</param>
        /// <returns>作成結果</returns>
        public IWebDavStoreCollection CreateCollection(string name)
        {
            if (!IsPlainName(name))
                throw new ArgumentException("Invalid name.", nameof(name));

            // With _path "/docs" and name "new" this gives "/docs/new"; the true flag lets
            // FluentFTP create any missing parent directories as well.
            var filepath = System.IO.Path.Combine(_path, name).Replace("\\", "/");
            _store.Client.CreateDirectory(filepath, true);
            // ItemPath equals _path here; dropping it makes the new directory appear in the next
            // Items read.
            _store.Cache.Remove(ItemPath);
            return new WebDavFTPStoreCollection(this, _store, filepath);
        }

        /// <summary>
        /// ドキュメント作成
        /// </summary>
        /// <param name="name">オブジェクト名</param>
        public IWebDavStoreDocument CreateDocument(string name)
        {
            if (!IsPlainName(name))
                throw new ArgumentException("Invalid name.", nameof(name));

            // Only builds the item; nothing is created on the server until a write stream is
            // opened. Backslashes from Path.Combine on Windows are turned into FTP slashes.
            var filepath = System.IO.Path.Combine(_path, name).Replace("\\", "/");
            return new WebDavFTPStoreDocument(this, _store, filepath);
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="item">削除オブジェクト対象</param>
        public void Delete(IWebDavStoreItem item)
        {
            // IsCollection asks the store, so it may reach the server when the item's info is not
            // cached.
            if (item.IsCollection)
            {
                // Auto lets FluentFTP choose how the listing for the recursive delete is read.
                _store.Client.DeleteDirectory(item.ItemPath, FtpListOption.Auto);
            }
            else
            {
                _store.Client.DeleteFile(item.ItemPath);
            }
            // Both this folder's listing and the item's own entry are removed, so neither Items
            // nor GetObjectInfo serves the deleted item from cache.
            _store.Cache.Remove(ItemPath);
            _store.Cache.Remove(item.ItemPath);
        }

        /// <summary>
        /// アイテムをnameで指定して取得ディレクトリ名 or ファイル名で指定可能
        /// </summary>
        public IWebDavStoreItem GetItemByName(string name)
        {
            if (!IsPlainName(name))
                return null;

            // Joins with exactly one slash: "/" and "a" give "/a", and "/docs" and "a" give
            // "/docs/a".
            var path = _path + (_path.EndsWith("/") ? "" : "/") + name;

            try
            {
                // キャッシュからオブジェクト取得
                var obj = _store.GetObjectInfo(path);
                if (obj != null)
                {
                    // Directories become collections; anything else becomes a document.
                    if (obj.Type == FtpObjectType.Directory)
                    {
                        return new WebDavFTPStoreCollection(this, _store, path);
                    }
                    else
                    {
                        return new WebDavFTPStoreDocument(this, _store, path);
                    }
                }
                else
                {
                    // サーバにクエリしてAPIを叩いてる。
                    if (_store.Client.DirectoryExists(path))
                    {
                        // Caches this directory's listing before returning the collection.
                        _store.GetListingInfo(path);
                        return new WebDavFTPStoreCollection(this, _store, path);
                    }
                    else if (_store.Client.FileExists(path))
                    {
                        return new WebDavFTPStoreDocument(this, _store, path);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Reached when neither existence check finds the path, or when any call above threw.
            return null;
        }

        /// <summary>
        /// Returns null for an invalid name and on failure.
        /// </summary>
        public IWebDavStoreItem MoveItemHere(IWebDavStoreItem source, string destinationName)
        {
            if (!IsPlainName(destinationName))
                return null;

            // Joined the same way as in GetItemByName.
            var destPath = _path + (_path.EndsWith("/") ? "" : "/") + destinationName;
            try
            {
                // When the source's parent has this collection's Name, the item is renamed in
                // place; otherwise it is moved.
                if (source.ParentCollection.Name == Name)
                {
                    // Rename
                    _store.Client.Rename(source.ItemPath, destPath);
                    _store.Cache.Remove(source.ParentCollection.ItemPath);
                    _store.Cache.Remove(source.ItemPath);
                    return new WebDavFTPStoreItem(this, _store, destPath);
                }
                else
                {
                    // Move
                    if (source.IsCollection)
                    {
                        // An existing target is handled with FtpRemoteExists.AddToEnd for
                        // directories and with Overwrite for files.
                        if (_store.Client.MoveDirectory(source.ItemPath, destPath, FtpRemoteExists.AddToEnd))
                        {
                            // Drops the source's parent listing and the source's own cache entry.
                            _store.Cache.Remove(source.ParentCollection.ItemPath);
                            _store.Cache.Remove(source.ItemPath);
                            return new WebDavFTPStoreItem(this, _store, destPath);
                        }
                    }
                    else
                    {
                        if (_store.Client.MoveFile(source.ItemPath, destPath, FtpRemoteExists.Overwrite))
                        {
                            _store.Cache.Remove(source.ParentCollection.ItemPath);
                            _store.Cache.Remove(source.ItemPath);
                            return new WebDavFTPStoreItem(this, _store, destPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // do nothing
            }

            // Reached when a move call returns false or any call threw.
            return null;
        }

        #endregion
    }
}
