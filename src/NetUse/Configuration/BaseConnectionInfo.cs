/*
 * Common base for saved connections. Identity, host, path, drive letter and label are serialized,
 * while the runtime Status and trace Log are not. Browsable(false) keeps members out of a property
 * grid.
 */
using System;
using System.ComponentModel;

namespace NetUse.Configuration
{
    [Serializable]
    public abstract class BaseConnectionInfo
    {
        /// <summary>
        /// Not serialized, so after loading it holds its default value until a mapping thread sets
        /// it.
        /// </summary>
        [NonSerialized] [Browsable(false)] public ConnectionStatus Status;

        /// <summary>
        /// Assigned once per new instance and serialized, so the same ID names the connection
        /// across restarts for log routing and server lookup.
        /// </summary>
        [Browsable(false)]public string ID = Guid.NewGuid().ToString();
        [NonSerialized]
        [Browsable(false)]
        public LimitedQueue<NetUseTraceEvent> Log = new LimitedQueue<NetUseTraceEvent>(500);

        /// <summary>
        /// The constructor swaps in a 100-entry queue, but deserialization runs neither it nor
        /// field initializers, which leaves Log null.
        /// </summary>
        public BaseConnectionInfo()
        {
            this.Log = new LimitedQueue<NetUseTraceEvent>(100);
        }
        [Category("\tConnection")]
        [Description("Custom drive label name when listing the drive in the Windows Shell")]
        [DefaultValue("Remote Drive")]
        public string DriveLabel { get; set; } = "Remote Drive";

        public virtual bool Enabled { get; set; }

        [Browsable(false)] public Type Type { get; set; }

        [Browsable(false)] public string DriveLetter { get; set; }

        [Browsable(false)] public string Name { get; set; }

        [Browsable(false)] public string MapPoint { get; set; }

        public virtual string Host { get; set; }

        public virtual string Path { get; set; }

        public abstract BaseConnectionInfo Clone();
    }
}
