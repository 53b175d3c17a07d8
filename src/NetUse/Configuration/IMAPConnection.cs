/*
 * Holds the settings for one IMAP connection, in the same property-grid form as the FTP settings.
 * Enabled starts true and Port starts at 993, while Host, Username and a grid-masked Password
 * start null. Clone returns a shallow memberwise copy. Every property declared here is a bool, int
 * or string, so the copy shares nothing mutable with the original.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;

namespace NetUse.Configuration
{
    [Serializable]
    [DefaultProperty("Enabled")]
    public class IMAPConnection : BaseConnectionInfo
    {
        [Category("	Connection")]
        [Description("Automatically connect when application starts.")]
        [DefaultValue(true)]
        public override bool Enabled { get; set; } = true;
        [Category("	Connection")]
        [Description("Hostname of the IMAP sever to connect with.")]
        public override string Host { get; set; } = null;
        [Category("	Connection")]
        [Description("IMAP server remote port number. Default is 993")]
        [DefaultValue(993)]
        public int Port { get; set; } = 993;
        [Category("	Connection")]
        [Description("IMAP server username.")]
        public string Username { get; set; } = null;
        [Category("	Connection")]
        [Description("IMAP server password.")]
        [PasswordPropertyText(true)]
        public string Password { get; set; } = null;
        public override BaseConnectionInfo Clone()
        {
            return (IMAPConnection)this.MemberwiseClone();
        }
    }
}
