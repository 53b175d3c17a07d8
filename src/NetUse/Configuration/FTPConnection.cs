/*
 * Holds the settings for one FTP connection, shown and edited in a property grid and marked
 * serializable. Each setting is an auto-property. Its initializer sets the starting value, and its
 * attributes give the category, description, display name and the default that the grid compares
 * against. The transfer, encryption and verification settings are typed with FluentFTP's own
 * enums. Clone produces an independent copy through a shallow memberwise copy.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using FluentFTP;

namespace NetUse.Configuration
{
    /// <summary>
    /// DefaultProperty makes Enabled the property a property grid selects first when it shows this
    /// object.
    /// </summary>
    [Serializable]
    [DefaultProperty("Enabled")]
    public class FTPConnection : BaseConnectionInfo
    {
        /// <summary>
        /// The leading tab in the category name makes it sort ahead of "Advanced" when the grid
        /// orders categories alphabetically. DefaultValue matches the initializer, so an untouched
        /// true shows as unchanged.
        /// </summary>
        [Category("	Connection")]
        [Description("Automatically connect when application starts.")]
        [DefaultValue(true)]
        public override bool Enabled { get; set; } = true;

        /// <summary>
        /// Host has no initializer or DefaultValue, so it starts null and the grid has no default
        /// to reset it to.
        /// </summary>
        [Category("	Connection")]
        [Description("Hostname of the FTP sever to connect with.")]
        public override string Host { get; set; }

        /// <summary>
        /// Nothing here checks the range, so any int the grid accepts is stored as entered.
        /// </summary>
        [Category("	Connection")]
        [Description("FTP server remote port number. Default is 21")]
        [DefaultValue(21)]
        public int Port { get; set; } = 21;

        /// <summary>
        /// The remote directory starts at the server root "/".
        /// </summary>
        [Category("	Connection")]
        [Description("FTP server remote root directory. Deault is /")]
        [DefaultValue("/")]
        public override string Path { get; set; } = "/";

        [Category("	Connection")]
        [Description("FTP server username.")]
        public string Username { get; set; }

        /// <summary>
        /// PasswordPropertyText only masks the value in the grid display. The string itself is
        /// stored as entered.
        /// </summary>
        [Category("	Connection")]
        [Description("FTP server password.")]
        [PasswordPropertyText(true)]
        public string Password { get; set; }

        /// <summary>
        /// The values are in milliseconds: 60000 means 60 seconds.
        /// </summary>
        [Category("	Connection")]
        [DefaultValue(60000)]
        [Description(
            "The length of time in milliseconds to cache directory/file changes. Default is 60000 (60 seconds)")]
        [DisplayName("Cache Expiration (ms)")]
        public int CacheTimeout { get; set; } = 60000;

        /// <summary>
        /// The starting value is 0, and the matching DefaultValue lets the grid treat 0 as the
        /// unchanged setting.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(0)]
        [Description(
            "The length of time in milliseconds to wait for a connection attempt to succeed before giving up. Default is 0 (Use OS default timeout)")]
        [DisplayName("Connection Timeout (ms)")]
        public int ConnectionTimeout { get; set; } = 0;

        /// <summary>
        /// 15000 ms means 15 seconds. This timeout and the read timeouts below share that starting
        /// value.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(15000)]
        [Description(
            "The length of time in milliseconds for a data connection to be established before giving up. Default is 15000 (15 seconds)")]
        [DisplayName("Data Connection Connect Timeout (ms)")]
        public int DataConnectionConnectTimeout { get; set; } = 15000;

        [Category("Advanced")]
        [DefaultValue(true)]
        [Description(
            "Indicates if data channel transfers should be encrypted. Only valid if EncryptionMode property is not equal to None")]
        [DisplayName("Data Connection Encryption")]
        public bool DataConnectionEncryption { get; set; } = true;

        [Category("Advanced")]
        [DefaultValue(15000)]
        [Description(
            "the length of time in milliseconds the data channel should wait for the server to send data. Default value is 15000 (15 seconds).")]
        [DisplayName("Data Connection Read Timeout (ms)")]
        public int DataConnectionReadTimeout { get; set; } = 15000;

        /// <summary>
        /// DefaultValue holds the same enum member as the initializer, PASV, so PASV is what the
        /// grid shows as unchanged.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(FtpDataConnectionType.PASV)]
        [Description(
            "Data connection type, default is AutoPassive which tries a connection with EPSV first and if it fails then tries PASV before giving up. If you know exactly which kind of connection you need you can slightly increase performance by defining a specific type of passive or active data connection here. The default value is AutoPassive")]
        [DisplayName("Data Connection Type")]
        public FtpDataConnectionType DataConnectionType { get; set; } = FtpDataConnectionType.PASV;

        /// <summary>
        /// Starts at FtpEncryptionMode.Auto, and DefaultValue names the same member, so the grid
        /// and the starting value agree.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(FtpEncryptionMode.Auto)]
        [Description(
            "Type of SSL to use, or none. Default is none. Explicit is TLS, Implicit is SSL. The default value is Auto")]
        [DisplayName("Encryption Mode")]
        public FtpEncryptionMode EncryptionMode { get; set; } = FtpEncryptionMode.Auto;

        /// <summary>
        /// Starts at 3 attempts.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(3)]
        [Description(
            "Maximum number of passive connections made in order to find a working port for Passive Data Connection (PASV and EPSV). Only used if PassiveBlockedPorts is non-null.")]
        [DisplayName("Passive Max Attempts")]
        public int PassiveMaxAttempts { get; set; } = 3;

        [Category("Advanced")]
        [DefaultValue(15000)]
        [Description(
            "Length of time wait in milliseconds for data to be read from the underlying stream. The default value is 15000 (15 seconds).")]
        [DisplayName("Read Timeout")]
        public int ReadTimeout { get; set; } = 15000;

        /// <summary>
        /// Starts at 3 retries.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(3)]
        [Description(
            "Retry attempts allowed when a verification failure occurs during download or upload. This value must be set to 1 or more.")]
        [DisplayName("Retry Attempts")]
        public int RetryAttempts { get; set; } = 3;

        [Category("Advanced")]
        [DefaultValue(4096)]
        [Description(
            "(NOT USED) The number of bytes transferred in a single chunk (a single FTP command). Used by UploadFile/UploadFileAsync and DownloadFile/DownloadFileAsync to transfer large files in multiple chunks.")]
        [DisplayName("Transfer Chunk Size")]
        public int TransferChunkSize { get; set; } = 4096;

        [Category("Advanced")]
        [DefaultValue(FtpDataType.Binary)]
        [Description("Controls if the high-level API uploads files in Binary or ASCII mode.")]
        [DisplayName("Upload Data Type")]
        public FtpDataType UploadDataType { get; set; } = FtpDataType.Binary;

        /// <summary>
        /// DefaultValue(0) on its own would store an int, and a boxed int never equals a boxed
        /// uint, so the grid would treat 0 as changed. The typeof(uint), "0" form converts the text
        /// to uint 0, which matches the initializer. The uint type also rules out negative limits.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(typeof(uint), "0")]
        [Description(
            "Rate limit for uploads in kbyte/s. Set this to 0 for unlimited speed.")]
        [DisplayName("Upload Rate Limit")]
        public uint UploadRateLimit { get; set; } = 0;

        /// <summary>
        /// Uses the same uint default form as UploadRateLimit, for the same reason.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(typeof(uint), "0")]
        [Description(
            "Rate limit for downloads in kbytes/s. Set this to 0 for unlimited speed. The default value is 0.")]
        [DisplayName("Download Rate Limit")]
        public uint DownloadRateLimit { get; set; } = 0;

        [Category("Advanced")]
        [DefaultValue(false)]
        [Description("Accept any SSL certificate received from the server and skip performing the validation using the ValidateCertificate callback. Useful for Powershell users.")]
        [DisplayName("Validate Any Certificate")]
        public bool ValidateAnyCertificate { get; set; } = false;

        [Category("Advanced")]
        [DefaultValue(true)]
        [Description(
            "Indicates if the certificate revocation list is checked during authentication. Useful when you need to maintain the certificate chain validation, but skip the certificate revocation check. WARNING: Enabling this can cause memory leaks in some conditions.")]
        [DisplayName("Validate Certificate Revocation")]
        public bool ValidateCertificateRevocation { get; set; } = true;

        /// <summary>
        /// Starts with only the Date verification selected.
        /// </summary>
        [Category("Advanced")]
        [DefaultValue(FtpVerifyMethod.Date)]
        [Description(
            "Defines which verification types should be performed when uploading/downloading files using the high-level APIs. Multiple verification types can be combined.")]
        [DisplayName("Verify Method")]
        public FtpVerifyMethod VerifyMethod { get; set; } = FtpVerifyMethod.Date;

        [Category("Advanced")]
        [DefaultValue(false)]
        [Description(
            "Enables/disables the init sequence performed immediately after connection for some servers, like IBM OS/400. The default value is false.")]
        [DisplayName("Post Connect")]
        public bool PostConnect { get; set; } = false;

        [Category("Advanced")]
        [DefaultValue(false)]
        [Description(
            "Value indicating if KeepAlive should be set on the underlying stream's socket. If the connection is alive, the option is adjusted in real-time. The value is stored and the KeepAlive option is set accordingly upon any new connections. The value set here is also applied to all future data streams. It has no affect on cloned control connections or data connections already in progress. The default value is false.")]
        [DisplayName("Socket Keep Alive")]
        public bool SocketKeepAlive { get; set; } = false;

        /// <summary>
        /// MemberwiseClone copies field by field. Every property declared in this class is a value
        /// type, an enum or an immutable string, so these settings can be changed on the copy
        /// without affecting the original.
        /// </summary>
        public override BaseConnectionInfo Clone()
        {
            return (FTPConnection)MemberwiseClone();
        }
    }
}
