/*
 * P/Invoke declarations and constants for the Windows networking (mpr.dll), message formatting and
 * registry calls that map and unmap drives and turn result codes into log text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NetUse
{
    class Win32API
    {
        /// <summary>
        /// Flags for WNetAddConnection2 and WNetCancelConnection2, combined with OR.
        /// CONNECT_UPDATE_PROFILE makes Windows update the remembered connection in the user
        /// profile, and CONNECT_TEMPORARY marks a connection as temporary.
        /// </summary>
        public const int CONNECT_UPDATE_PROFILE = 0x00000001;
        public const int CONNECT_TEMPORARY = 4;
        public const int NO_ERROR = 0;
        public const int RESOURCEUSAGE_CONNECTABLE = 0x00000001;
        /// <summary>
        /// Values follow the Win32 resource scope constants. Connected is 1, so the rest run from 2
        /// to 5.
        /// </summary>
        public enum ResourceScope : int
        {
            Connected = 1,
            GlobalNetwork,
            Remembered,
            Recent,
            Context
        };

        public enum ResourceType : int
        {
            Any = 0,
            Disk = 1,
            Print = 2,
            Reserved = 8,
        }

        public enum ResourceDisplaytype : int
        {
            Generic = 0x0,
            Domain = 0x01,
            Server = 0x02,
            Share = 0x03,
            File = 0x04,
            Group = 0x05,
            Network = 0x06,
            Root = 0x07,
            Shareadmin = 0x08,
            Directory = 0x09,
            Tree = 0x0a,
            Ndscontainer = 0x0b
        }

        /// <summary>
        /// Bit flags OR-ed together for FormatMessage. The callers use FROM_SYSTEM to look the code
        /// up in the system message table and IGNORE_INSERTS to leave %n placeholders untouched.
        /// </summary>
        public enum FORMAT_MESSAGE : uint
        {
            ALLOCATE_BUFFER = 0x00000100,
            IGNORE_INSERTS = 0x00000200,
            FROM_SYSTEM = 0x00001000,
            ARGUMENT_ARRAY = 0x00002000,
            FROM_HMODULE = 0x00000800,
            FROM_STRING = 0x00000400,
        }

        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Sequential layout keeps the native field order, and as a class it is passed by
        /// reference, matching the pointer WNetAddConnection2 expects. With no CharSet given, its
        /// strings marshal as ANSI, matching the ANSI entry point chosen for WNetAddConnection2 by
        /// default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NETRESOURCE
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }


        /// <summary>
        /// Returns ERROR_MORE_DATA when remoteName is too small, with length set to the size
        /// needed.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)]string localName, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder remoteName, ref int length);

        [DllImport("mpr.dll")]
        public static extern uint WNetAddConnection2(NETRESOURCE netResource, string password, string username, uint flags);

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        public static extern uint WNetCancelConnection2(string name, int flags, bool force);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId,
            uint dwLanguageId, StringBuilder lpBuffer, uint nSize, IntPtr Arguments);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

        [DllImport("Advapi32.dll")]
        public static extern int RegDisablePredefinedCache();
    }
}
