/*
 * Hosts a local WebDAV server for each FTP or IMAP connection and maps a drive letter to it
 * through the Windows networking API. ConnectDrive builds the store, picks a free port, starts the
 * server and registers it in _connections under the connection ID. It then hands mapping to
 * NetAddConnection, which runs on a worker thread. DisconnectDrive stops and unregisters the
 * server, and NetCancelConnection unmaps on its own thread. Trace messages go through LogEvent,
 * whose handler from the constructor appends them to the matching connection's Log. Connected and
 * Disconnected are raised on those worker threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using NetUse.Configuration;
using WebDAVSharp.Server;
using WebDAVSharp.Server.Stores.FTPStore;
using WebDAVSharp.Server.Stores.IMAPStore;
using static NetUse.Win32API;

namespace NetUse
{
    public class NetUseController
    {
        public delegate void TraceEventHandler(NetUseTraceEvent traceEvent);
        public delegate void ConnectionEventHandler(string connectionId);
        public delegate void DisconnectEventHandler(string connectionId);

        /// <summary>
        /// Record of a running server for one connection. DisconnectDrive stops and disposes
        /// Server, and ConnectDrive reuses Uri to remap a lost drive without starting a new server.
        /// </summary>
        private class ConnectionDescriptor
        {
            public WebDavServer Server;
            public string DriveLetter;
            public Uri Uri;
            public Type ConnectionType;
            public object Connection;
        }

        public event TraceEventHandler LogEvent;
        public event ConnectionEventHandler Connected;
        public event ConnectionEventHandler Disconnected;
        /// <summary>
        /// Keyed by connection ID. An entry means a server is running, whether or not its drive is
        /// currently mapped.
        /// </summary>
        private Dictionary<string, ConnectionDescriptor> _connections;

        public AppSettings Settings { get; set; }

        public NetUseController()
        {
            // Settings are loaded first because the log handler below resolves connection IDs
            // against them.
            Settings = new ConfigurationController().Load();
            _connections = new Dictionary<string, ConnectionDescriptor>();
            // Each trace event is appended to the Log of the connection whose ID it carries.
            // Events for an ID not found in Settings are dropped.
            LogEvent += (NetUseTraceEvent traceEvent) =>
            {
                BaseConnectionInfo c = FindConnection(traceEvent.ConnectionID);
                if (c != null)
                {
                    // Log is not serialized, so connections loaded from the settings file arrive
                    // with a null Log and get a 500-entry queue here on their first event.
                    if (c.Log == null)
                        c.Log = new LimitedQueue<NetUseTraceEvent>(500);
                    c.Log.Enqueue(traceEvent);
                }
            };

            // Removes Explorer mount-point keys left from earlier runs before any new drive is
            // mapped. Its result is ignored.
            CleanupMountPoints();
        }

        /// <summary>
        /// Starts every enabled FTP or IMAP connection and skips other connection types. An
        /// exception from one connection is swallowed so the rest still start.
        /// </summary>
        public void ConnectAll()
        {
            foreach (BaseConnectionInfo connection in Settings.Application.Connetions.Where(x => x.Enabled))
            {
                try
                {
                    if (connection is FTPConnection)
                        ConnectDrive(connection as FTPConnection);
                    else if (connection is IMAPConnection)
                        ConnectDrive(connection as IMAPConnection);
                }
                catch (Exception)
                {
                }
            }
        }

        public void DisconnectAll()
        {
            // Connections disabled since they were mounted are torn down too, while their servers
            // are still registered.
            foreach (BaseConnectionInfo connection in Settings.Application.Connetions.Where(x => x.Enabled || _connections.ContainsKey(x.ID)))
            {
                try
                {
                    // Failures are swallowed so each remaining connection is still disconnected.
                    DisconnectDrive(connection);
                }
                catch (Exception)
                {
                }
            }
        }

        public void SaveSettings(AppSettings settings)
        {
            // The file is written before the in-memory settings are replaced, so if Save throws,
            // Settings keeps the old object.
            new ConfigurationController().Save(settings);
            this.Settings = settings;
        }

        public BaseConnectionInfo FindConnection(string connectId)
        {
            // Returns null when no connection has the ID. With duplicate IDs the first one wins.
            return Settings.Application.Connetions.FirstOrDefault(x => x.ID == connectId);
        }

        public bool IsConnected(BaseConnectionInfo connection)
        {
            // True only when a server is registered and the drive letter resolves as a directory;
            // a null drive letter also gives false. A running server whose drive was unmapped
            // gives false here and true from IsDisconnected.
            if (!_connections.ContainsKey(connection.ID))
                return false;

            if (!Directory.Exists(connection.DriveLetter))
                return false;

            return true;
        }

        /// <summary>
        /// A server is registered for the ID but the drive letter no longer resolves; ConnectDrive
        /// uses it to reuse the existing server and only remap the drive.
        /// </summary>
        public bool IsDisconnected(BaseConnectionInfo connection)
        {
            if (connection.DriveLetter == null) return false;
            if (_connections.ContainsKey(connection.ID) && !Directory.Exists(connection.DriveLetter))
                return true;

            return false;
        }

        public bool IsPortFree(int port)
        {
            // Compares only against the TCP listeners active at the time of the call.
            var ports = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Select(item => item.Port).ToArray();
            return ports.All(openPort => openPort != port);
        }

        private int NextFreePort()
        {
            // The search starts at a random port in 9000..9499 and walks upward with no upper
            // bound until it finds a free listener port.
            var port = new Random().Next(9000, 9500);
            while (IsPortFree(port) == false) { port++; }
            return port;
        }

        public void ConnectDrive(IMAPConnection connection)
        {
            try
            {
                // Clearing the log keeps only the messages of this attempt.
                if (connection.Log != null)
                    connection.Log.Clear();

                // A connected drive is left as it is. If a server already exists for this ID, only
                // the drive mapping is redone and no second server is started.
                if (IsConnected(connection))
                    return;
                if (IsDisconnected(connection))
                {
                    ConnectionDescriptor cd = _connections[connection.ID];
                    if (cd != null)
                    {
                        NetAddConnection(connection.ID, connection.DriveLetter, cd.Uri);
                        return;
                    }
                }

                var store = new WebDavIMAPStore(
                    connection.Host,
                    connection.Path,
                    connection.Username,
                    connection.Password,
                    connection.Port);

                // Store notifications are tagged with this connection's ID so the constructor's
                // handler files them in its Log.
                store.NotifyEvent += (level, message, exception) =>
                {
                    if (LogEvent != null)
                        LogEvent.Invoke(new NetUseTraceEvent
                        {
                            ConnectionID = connection.ID,
                            Level = level,
                            Message = message,
                            Exception = exception
                        });
                };


                var server = new WebDavServer(store);
                var port = NextFreePort();
                var uriPrefix = new Uri($"http://localhost:{port}/");
                if (LogEvent != null)
                    LogEvent.Invoke(new NetUseTraceEvent
                    {
                        ConnectionID = connection.ID,
                        Level = TraceLevel.Verbose,
                        Message = $"Hosting WebDAV Server on {uriPrefix}",
                        Exception = null
                    });

                // MapPoint uses the MountPoints2 key shape that CleanupMountPoints deletes and
                // SetVolumeLabel writes under; for example, port 9123 gives
                // ##localhost@9123#DavWWWRoot.
                connection.MapPoint = $"##localhost@{port}#DavWWWRoot";
                server.Start(uriPrefix.ToString());

                // The server is registered only after Start succeeds; Add throws if the ID is
                // already present. Mapping threads remove entries too, so the dictionary is locked.
                lock (_connections)
                _connections.Add(connection.ID, new ConnectionDescriptor
                {
                    DriveLetter = connection.DriveLetter,
                    Server = server,
                    Uri = uriPrefix,
                    Connection = connection,
                    ConnectionType = connection.GetType()
                });
                // Mapping runs on a worker thread, so this returns before the drive exists.
                // Success is announced through Connected, and failure tears the server down again.
                NetAddConnection(connection.ID, connection.DriveLetter, uriPrefix);
            }
            catch (Exception ex)
            {
                // A failure to reach the server or start the store is kept on the connection's log.
                if (LogEvent != null)
                    LogEvent.Invoke(new NetUseTraceEvent
                    {
                        ConnectionID = connection.ID,
                        Level = TraceLevel.Error,
                        Message = ex.Message,
                        Exception = ex
                    });
            }
        }

        /// <summary>
        /// Follows the same flow as the IMAP overload but has no try block, so errors from store
        /// setup, the port search or server start reach the caller. ConnectAll swallows them.
        /// </summary>
        public void ConnectDrive(FTPConnection connection)
        {
            if (connection.Log != null)
                connection.Log.Clear();

            if (IsConnected(connection))
                return;
            if (IsDisconnected(connection))
            {
                ConnectionDescriptor cd = _connections[connection.ID];
                if (cd != null)
                {
                    NetAddConnection(connection.ID, connection.DriveLetter, cd.Uri);
                    return;
                }
            }

            // Each FTP client option is copied from the connection, and CacheTimeout becomes the
            // store's AbsoluteExpiration.
            var store = new WebDavFTPStore(
                connection.Host,
                connection.Path,
                connection.Username,
                connection.Password,
                connection.Port)
            {
                AbsoluteExpiration = connection.CacheTimeout,
                Config =
                {
                    ConnectTimeout = connection.ConnectionTimeout,
                    DataConnectionConnectTimeout = connection.DataConnectionConnectTimeout,
                    DataConnectionEncryption = connection.DataConnectionEncryption,
                    DataConnectionReadTimeout = connection.DataConnectionReadTimeout,
                    DataConnectionType = connection.DataConnectionType,
                    DownloadRateLimit = connection.DownloadRateLimit,
                    EncryptionMode = connection.EncryptionMode,
                    PassiveMaxAttempts = connection.PassiveMaxAttempts,
                    PostConnect = connection.PostConnect,
                    ReadTimeout = connection.ReadTimeout,
                    RetryAttempts = connection.RetryAttempts,
                    SocketKeepAlive = connection.SocketKeepAlive,
                    TransferChunkSize = connection.TransferChunkSize,
                    UploadDataType = connection.UploadDataType,
                    UploadRateLimit = connection.UploadRateLimit,
                    ValidateAnyCertificate = connection.ValidateAnyCertificate,
                    ValidateCertificateRevocation = connection.ValidateCertificateRevocation,
                    VerifyMethod = connection.VerifyMethod
                }
            };

            store.NotifyEvent += (level, message, exception) =>
            {
                if (LogEvent != null)
                    LogEvent.Invoke(new NetUseTraceEvent
                    {
                        ConnectionID = connection.ID,
                        Level = level,
                        Message = message,
                        Exception = exception
                    });
            };


            var server = new WebDavServer(store);
            var port = NextFreePort();
            var uriPrefix = new Uri($"http://localhost:{port}/");
            if (LogEvent != null)
                LogEvent.Invoke(new NetUseTraceEvent
                {
                    ConnectionID = connection.ID,
                    Level = TraceLevel.Verbose,
                    Message = $"Hosting WebDAV Server on {uriPrefix}",
                    Exception = null
                });

            connection.MapPoint = $"##localhost@{port}#DavWWWRoot";
            server.Start(uriPrefix.ToString());
            lock (_connections)
            _connections.Add(connection.ID, new ConnectionDescriptor
            {
                DriveLetter = connection.DriveLetter,
                Server = server,
                Uri = uriPrefix,
                Connection = connection,
                ConnectionType = connection.GetType()
            });
            NetAddConnection(connection.ID, connection.DriveLetter, uriPrefix);
        }

        public void DisconnectDrive(BaseConnectionInfo connection)
        {
            // A connection with no drive letter returns before _connections is touched. Otherwise,
            // a registered server is stopped, disposed and removed under the lock. Unmapping is
            // then started whether or not a server was found.
            if (connection.DriveLetter == null)
                return;

            lock (_connections)
            if (_connections.ContainsKey(connection.ID))
            {
                var cd = _connections[connection.ID];
                // Stop comes before Dispose. Removing the entry afterwards makes both IsConnected
                // and IsDisconnected report false for this ID.
                cd.Server.Stop();
                cd.Server.Dispose();
                _connections.Remove(connection.ID);
            }
            NetCancelConnection(connection.ID, connection.DriveLetter);
        }

        /// <summary>
        /// Unmaps on a worker thread and logs the system text of the result code. It then marks the
        /// connection Disconnected and raises Disconnected whether or not the cancel succeeded.
        /// </summary>
        private void NetCancelConnection(string connectionId, string driveLetter)
        {
            var thread = new Thread(() =>
            {
                // CONNECT_UPDATE_PROFILE also removes the persistent mapping. force=false lets the
                // call fail while files on the drive are open.
                uint result = WNetCancelConnection2(driveLetter, CONNECT_UPDATE_PROFILE, false);
                // The buffer's capacity is passed to FormatMessage as its size limit.
                var sb = new StringBuilder(2048);
                // FormatMessage turns the Win32 result code into readable text for the log.
                FormatMessage((uint)(FORMAT_MESSAGE.FROM_SYSTEM | FORMAT_MESSAGE.IGNORE_INSERTS), IntPtr.Zero, result, 0, sb, (uint)sb.Capacity, IntPtr.Zero);
                if (LogEvent != null)
                    LogEvent.Invoke(new NetUseTraceEvent
                    {
                        ConnectionID = connectionId,
                        Level = TraceLevel.Verbose,
                        Message = sb.ToString(),
                        Exception = null
                    });
                var connection = FindConnection(connectionId);
                if (connection != null) connection.Status = ConnectionStatus.Disconnected;
                if (Disconnected != null)
                    Disconnected(connectionId);
            });
            thread.Start();
        }

        /// <summary>
        /// Deletes MountPoints2 subkeys shaped ##localhost...#DavWWWRoot, the same shape as the
        /// MapPoint names ConnectDrive sets on ports from earlier runs. A key that fails to delete
        /// is skipped. False is returned only when the parent key cannot be opened or listed.
        /// </summary>
        private bool CleanupMountPoints()
        {
            try
            {
                // Stops this process from reusing a cached HKEY_CURRENT_USER handle, so the
                // registry calls below open the current user's hive.
                RegDisablePredefinedCache();
                using (RegistryKey MountPoints = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2", RegistryRights.FullControl))
                    foreach (string sKeyname in MountPoints.GetSubKeyNames())
                    {
                        try
                        {
                            // DeleteSubKey with false raises no error if the key is already gone.
                            // Other failures are caught for this key alone.
                            if (sKeyname.StartsWith(@"##localhost") && sKeyname.EndsWith(@"#DavWWWRoot"))
                                MountPoints.DeleteSubKey(sKeyname, false);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// When mapPoint is given, stores the label as _LabelFromReg under the drive's MountPoints2
        /// key. It then renames the drive through the COM object created from the CLSID and used as
        /// Shell32.Shell. Returns false when NameSpace gives no Folder2 for volumeName, or when any
        /// step throws, in which case the message is shown first.
        /// </summary>
        [STAThread]
        public bool SetVolumeLabel(string volumeName, string label, string mapPoint = null)
        {
            try
            {
                RegDisablePredefinedCache();
                if (mapPoint != null)
                    using (RegistryKey regkey =
                        Registry.CurrentUser.CreateSubKey(
                            @"Software\Microsoft\Windows\CurrentVersion\Explorer\MountPoints2\" + mapPoint))
                    {
                        regkey.SetValue("_LabelFromReg", label);
                    }

                dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(Guid.Parse("13709620-C279-11CE-A49E-444553540000")));
                var folder1 = ((Shell32.Shell)shell).NameSpace(volumeName);
                if (folder1 is Shell32.Folder2 folder2)
                {
                    folder2.Self.Name = label;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Logs the intended mapping synchronously, then calls WNetAddConnection2 on a worker
        /// thread, so this call returns at once and the mapping time is spent on that thread.
        /// </summary>
        private void NetAddConnection(string connectionId, string driveLetter, Uri uri)
        {
            if (LogEvent != null)
                LogEvent.Invoke(new NetUseTraceEvent
                {
                    ConnectionID = connectionId,
                    Level = TraceLevel.Verbose,
                    Message = $"Connecting {driveLetter} to {uri}",
                    Exception = null
                });

            var thread = new Thread(() =>
            {
                var connection = FindConnection(connectionId);
                var netResource = new NETRESOURCE
                {
                    Scope = ResourceScope.Connected,
                    ResourceType = Win32API.ResourceType.Disk,
                    DisplayType = ResourceDisplaytype.Generic,
                    Usage = 0,
                    LocalName = driveLetter,
                    Provider = null,
                    RemoteName = uri.ToString()
                };

                // The null password and username use the current user's credentials.
                uint result = WNetAddConnection2(netResource, null, null, CONNECT_UPDATE_PROFILE | CONNECT_TEMPORARY);
                var sb = new StringBuilder(2048);
                FormatMessage((uint)(FORMAT_MESSAGE.FROM_SYSTEM | FORMAT_MESSAGE.IGNORE_INSERTS), IntPtr.Zero, result, 0, sb, (uint)sb.Capacity, IntPtr.Zero);
                if (LogEvent != null)
                    LogEvent.Invoke(new NetUseTraceEvent
                    {
                        ConnectionID = connectionId,
                        Level = TraceLevel.Verbose,
                        Message = sb.ToString(),
                        Exception = null
                    });

                // On success the status is set and Connected is raised on this worker thread. On
                // failure the server of a connection the settings still hold is torn down again
                // through DisconnectDrive.
                if (result == NO_ERROR)
                {
                    // The lookup happens inside the thread; if the connection was removed from
                    // settings in the meantime, connection is null here and has no status to set.
                    if (connection != null) connection.Status = ConnectionStatus.Connected;
                    if (Connected != null) Connected(connectionId);
                }
                else if (connection != null)
                {
                    connection.Status = ConnectionStatus.Disconnected;
                    // DisconnectDrive stops the server and starts the unmap thread, which raises
                    // Disconnected.
                    DisconnectDrive(connection);
                }
            });
            thread.Start();
        }

        public void ValidationConnection(string driveLetter)
        {
        }

        /// <summary>
        /// Static so ApplicationSettings.AutoStart can call it without a controller. Enabling
        /// writes the Run value netuse, pointing at netuse.exe beside the executing assembly.
        /// Disabling deletes that value only if it is present. Nothing happens when the Run key
        /// cannot be opened.
        /// </summary>
        public static void SetAutoStartTrayApp(bool enabled)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
            if (rk != null)
            {
                if (enabled)
                    rk.SetValue("netuse", Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "netuse.exe"));
                else
                {
                    if (rk.GetValue("netuse") != null)
                        rk.DeleteValue("netuse");
                }
            }
        }
    }
}
