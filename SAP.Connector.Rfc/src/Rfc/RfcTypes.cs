using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SAP.Connector.Rfc
{
    /// <summary>
    /// A scalar or structure parameter handed to the RFC library. addr is memory of our own
    /// (AllocHGlobal); an array handed to the library ends with an entry whose nlen is 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct RFC_PARAMETER
    {
        [MarshalAs(UnmanagedType.LPStr)]
        internal string name;
        internal int nlen;
        internal int type;
        internal int leng;
        internal IntPtr addr;

        internal static void FreeParameters(RFC_PARAMETER[] parameters)
        {
            if (parameters == null) return;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].addr != IntPtr.Zero)
                    Marshal.FreeHGlobal(parameters[i].addr);
                parameters[i].addr = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A table parameter: ithandle is a table of the RFC library (ItCreate). An array handed to
    /// the library ends with an entry whose nlen is 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct RFC_TABLE
    {
        [MarshalAs(UnmanagedType.LPStr)]
        internal string name;
        internal int nlen;
        internal int type;
        internal int leng;
        internal int ithandle;

        /// <summary>
        /// Forgets the handles without deleting them, for tables that belong to the library.
        /// </summary>
        internal static void EmptyTables(RFC_TABLE[] tables)
        {
            if (tables == null) return;
            for (int i = 0; i < tables.Length; i++)
                tables[i].ithandle = 0;
        }

        internal static void FreeTables(RFC_TABLE[] tables)
        {
            if (tables == null) return;
            for (int i = 0; i < tables.Length; i++)
            {
                if (tables[i].ithandle != 0)
                    RfcApi.ItDelete(tables[i].ithandle);
                tables[i].ithandle = 0;
            }
        }
    }

    /// <summary>
    /// One field of a structure installed with RfcInstallStructure; length and offset in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct RFC_TYPE_ELEMENT
    {
        [MarshalAs(UnmanagedType.LPStr)]
        internal string name;
        internal RFCTYPE type;
        internal int length;
        internal int decimals;
        internal int offset;
    }

    /// <summary>
    /// The library's error record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class RFC_ERROR_INFO_EX
    {
        internal RFC_ERROR_GROUP group;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        internal string key = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 513)]
        internal string message = "";

        /// <summary>
        /// The record's text; the library writes it in the logon language. A record without text
        /// names its group and key.
        /// </summary>
        internal string GetErrorMessage(Encoding encoding, string language)
        {
            if (message != null && message.Trim().Length > 0)
                return message.Trim();
            return string.Format("{0}: {1}", group, key);
        }
    }

    /// <summary>
    /// Attributes of an open connection, as RfcGetAttributes fills them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class RFC_ATTRIBUTES
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        internal string sysid = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 101)]
        internal string partner_host = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        internal string systnr = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        internal string own_codepage = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        internal string partner_codepage = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        internal string real_partner_codepage = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        internal string partner_rel = "";
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        internal string kernel_rel = "";
    }
}
