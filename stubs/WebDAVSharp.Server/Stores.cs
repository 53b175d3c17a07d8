// Stands in for the WebDAVSharp.Server library, which no registry serves: the store interfaces
// that NetUse's FTP and IMAP stores implement, with the members they declare.
using System;
using System.Collections.Generic;
using System.IO;

namespace WebDAVSharp.Server.Stores
{
    public interface IWebDavStore
    {
        IWebDavStoreCollection Root { get; }
    }

    public interface IWebDavStoreItem
    {
        IWebDavStoreCollection ParentCollection { get; }
        string Name { get; set; }
        string ItemPath { get; }
        bool IsCollection { get; }
        DateTime CreationDate { get; }
        DateTime ModificationDate { get; }
        int Hidden { get; }
    }

    public interface IWebDavStoreCollection : IWebDavStoreItem
    {
        IEnumerable<IWebDavStoreItem> Items { get; }
        IWebDavStoreItem GetItemByName(string name);
        IWebDavStoreCollection CreateCollection(string name);
        IWebDavStoreDocument CreateDocument(string name);
        void Delete(IWebDavStoreItem item);
        IWebDavStoreItem CopyItemHere(IWebDavStoreItem source, string destinationName, bool includeContent);
        IWebDavStoreItem MoveItemHere(IWebDavStoreItem source, string destinationName);
    }

    public interface IWebDavStoreDocument : IWebDavStoreItem
    {
        long Size { get; }
        string MimeType { get; }
        string Etag { get; }
        Stream OpenReadStream();
        Stream OpenWriteStream(bool append);
    }
}

namespace WebDAVSharp.Server.Stores.BaseClasses
{
    /// <summary>
    /// Common base of store items: the parent collection and the name the item was made with.
    /// </summary>
    public class WebDavStoreItemBase : IWebDavStoreItem
    {
        protected WebDavStoreItemBase(IWebDavStoreCollection parentCollection, string name)
        {
            ParentCollection = parentCollection;
            Name = name;
        }

        public IWebDavStoreCollection ParentCollection { get; }

        public virtual string Name { get; set; }

        public virtual string ItemPath => Name;

        public virtual bool IsCollection => this is IWebDavStoreCollection;

        public virtual DateTime CreationDate => DateTime.Now;

        public virtual DateTime ModificationDate => DateTime.Now;

        public virtual int Hidden => 0;
    }
}
