/*
 * Declares what the FTP-backed WebDAV store offers: cached lookup of one FTP entry or one
 * directory listing by path, plus its cache and its FTP client.
 */
using System.Runtime.Caching;
using FluentFTP;

namespace WebDAVSharp.Server.Stores.FTPStore
{
    internal interface IWebDavFTPStore
    {
        FtpListItem GetObjectInfo(string path, bool forceUpdate = false);
        void SetObjectInfo(string path, FtpListItem fileInfo);
        
        FtpListItem[] GetListingInfo(string path);
        void SetListingInfo(string path, FtpListItem[] fileList);
        
        ObjectCache Cache { get; }
        IFtpClient Client { get; }
    }
}
