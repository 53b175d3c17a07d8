// Stands in for the WebDAVSharp.Server library, which no registry serves: a small WebDAV server
// over HttpListener that answers every request through the store it is given.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using WebDAVSharp.Server.Stores;

namespace WebDAVSharp.Server
{
    public class WebDavServer : IDisposable
    {
        private const string Dav = "DAV:";
        private readonly IWebDavStore _store;
        private HttpListener _listener;

        public WebDavServer(IWebDavStore store)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
        }

        /// <summary>
        /// Listens on the prefix (for example http://localhost:9000/) and answers requests one at a
        /// time on a background thread.
        /// </summary>
        public void Start(string url)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            var listener = _listener;
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (_listener != null && _listener.IsListening)
                _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            ((IDisposable)_listener)?.Dispose();
            _listener = null;
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                // A body that was written has sent its status with it.
                var status = Answer(context.Request, response);
                if (response.StatusCode != status)
                    response.StatusCode = status;
            }
            catch (Exception ex)
            {
                try
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    Write(response, Encoding.UTF8.GetBytes(ex.Message), "text/plain");
                }
                catch (Exception)
                {
                }
            }
            try
            {
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        private static string[] Segments(Uri uri)
        {
            return uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
        }

        /// <summary>
        /// Walks from the store's root by name; null when a segment is missing or not a collection.
        /// </summary>
        private IWebDavStoreItem Resolve(string[] segments, int count)
        {
            IWebDavStoreItem item = _store.Root;
            for (var i = 0; i < count && item != null; i++)
                item = (item as IWebDavStoreCollection)?.GetItemByName(segments[i]);
            return item;
        }

        private int Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var segments = Segments(request.Url);
            var name = segments.LastOrDefault();
            switch (request.HttpMethod)
            {
                case "OPTIONS":
                    response.AddHeader("DAV", "1");
                    response.AddHeader("MS-Author-Via", "DAV");
                    response.AddHeader("Allow", "OPTIONS, PROPFIND, GET, HEAD, PUT, DELETE, MKCOL, COPY, MOVE");
                    return (int)HttpStatusCode.OK;
                case "PROPFIND":
                    return PropFind(request, response, segments);
                case "GET":
                case "HEAD":
                {
                    var document = Resolve(segments, segments.Length);
                    if (document == null)
                        return (int)HttpStatusCode.NotFound;
                    if (!(document is IWebDavStoreDocument doc) || document.IsCollection)
                        return (int)HttpStatusCode.MethodNotAllowed;
                    response.ContentType = doc.MimeType;
                    if (request.HttpMethod == "HEAD")
                    {
                        response.ContentLength64 = doc.Size;
                        return (int)HttpStatusCode.OK;
                    }
                    using (var stream = doc.OpenReadStream() ?? throw new IOException("The store gave no stream for " + doc.ItemPath))
                        stream.CopyTo(response.OutputStream);
                    return (int)HttpStatusCode.OK;
                }
                case "PUT":
                {
                    if (!(Resolve(segments, segments.Length - 1) is IWebDavStoreCollection parent) || name == null)
                        return (int)HttpStatusCode.Conflict;
                    var existing = parent.GetItemByName(name);
                    if (existing != null && existing.IsCollection)
                        return (int)HttpStatusCode.MethodNotAllowed;
                    var doc = existing as IWebDavStoreDocument ?? parent.CreateDocument(name)
                        ?? throw new IOException("The store made no document " + name);
                    using (var stream = doc.OpenWriteStream(false) ?? throw new IOException("The store gave no stream for " + doc.ItemPath))
                        request.InputStream.CopyTo(stream);
                    return (int)(existing == null ? HttpStatusCode.Created : HttpStatusCode.NoContent);
                }
                case "DELETE":
                {
                    var parent = Resolve(segments, segments.Length - 1) as IWebDavStoreCollection;
                    var item = name == null ? null : parent?.GetItemByName(name);
                    if (item == null)
                        return (int)HttpStatusCode.NotFound;
                    parent.Delete(item);
                    return (int)HttpStatusCode.NoContent;
                }
                case "MKCOL":
                {
                    if (!(Resolve(segments, segments.Length - 1) is IWebDavStoreCollection parent) || name == null)
                        return (int)HttpStatusCode.Conflict;
                    if (parent.GetItemByName(name) != null)
                        return (int)HttpStatusCode.MethodNotAllowed;
                    if (parent.CreateCollection(name) == null)
                        throw new IOException("The store made no collection " + name);
                    return (int)HttpStatusCode.Created;
                }
                case "COPY":
                case "MOVE":
                    return CopyOrMove(request, segments);
                // LOCK, UNLOCK and PROPPATCH fall through to 405 in this stub, while
                // WebDAVSharp.Server answers them with its own method handlers.
                default:
                    return (int)HttpStatusCode.MethodNotAllowed;
            }
        }

        private int CopyOrMove(HttpListenerRequest request, string[] segments)
        {
            var source = Resolve(segments, segments.Length);
            if (source == null || segments.Length == 0)
                return (int)HttpStatusCode.NotFound;
            var destination = request.Headers["Destination"];
            if (destination == null)
                return (int)HttpStatusCode.BadRequest;
            var target = Segments(new Uri(request.Url, destination));
            if (target.Length == 0 || !(Resolve(target, target.Length - 1) is IWebDavStoreCollection parent))
                return (int)HttpStatusCode.Conflict;
            var name = target.Last();
            var existed = parent.GetItemByName(name) != null;
            var result = request.HttpMethod == "COPY"
                ? parent.CopyItemHere(source, name, true)
                : parent.MoveItemHere(source, name);
            if (result == null)
                throw new IOException($"The store did not {request.HttpMethod} {source.ItemPath} to {name}");
            return (int)(existed ? HttpStatusCode.NoContent : HttpStatusCode.Created);
        }

        private int PropFind(HttpListenerRequest request, HttpListenerResponse response, string[] segments)
        {
            var item = Resolve(segments, segments.Length);
            if (item == null)
                return (int)HttpStatusCode.NotFound;

            var href = "/" + string.Concat(segments.Select(s => Uri.EscapeDataString(s) + "/"));
            var xml = new MemoryStream();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("D", "multistatus", Dav);
                WriteResponse(writer, item, item.IsCollection ? href : href.TrimEnd('/'));
                if (request.Headers["Depth"] != "0" && item is IWebDavStoreCollection collection)
                {
                    foreach (var child in collection.Items)
                    {
                        var childHref = href + Uri.EscapeDataString(child.Name);
                        WriteResponse(writer, child, child.IsCollection ? childHref + "/" : childHref);
                    }
                }
                writer.WriteEndElement();
            }
            response.StatusCode = 207;
            Write(response, xml.ToArray(), "text/xml; charset=\"utf-8\"");
            return 207;
        }

        private static void WriteResponse(XmlWriter writer, IWebDavStoreItem item, string href)
        {
            writer.WriteStartElement("response", Dav);
            writer.WriteElementString("href", Dav, href);
            writer.WriteStartElement("propstat", Dav);
            writer.WriteStartElement("prop", Dav);
            writer.WriteElementString("displayname", Dav, item.Name);
            writer.WriteStartElement("resourcetype", Dav);
            if (item.IsCollection)
                writer.WriteElementString("collection", Dav, "");
            writer.WriteEndElement();
            if (!item.IsCollection && item is IWebDavStoreDocument doc)
            {
                writer.WriteElementString("getcontentlength", Dav, doc.Size.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("getcontenttype", Dav, doc.MimeType);
                writer.WriteElementString("getetag", Dav, doc.Etag);
            }
            writer.WriteElementString("creationdate", Dav, item.CreationDate.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
            writer.WriteElementString("getlastmodified", Dav, item.ModificationDate.ToUniversalTime().ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteElementString("status", Dav, "HTTP/1.1 200 OK");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void Write(HttpListenerResponse response, byte[] body, string contentType)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
