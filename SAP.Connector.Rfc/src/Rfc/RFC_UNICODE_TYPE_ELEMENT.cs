/*
 * Sequential layout matches a native record describing one type element: its name, RFC type,
 * decimals, and the c1, c2 and c4 length/offset pairs.
 */
using System.Runtime.InteropServices;

namespace SAP.Connector.Rfc
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RFC_UNICODE_TYPE_ELEMENT
    {
        /// <summary>
        /// Marshaled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string name;
        internal RFCTYPE type;
        internal int decimals;
        internal int c1_length;
        internal int c1_offset;
        internal int c2_length;
        internal int c2_offset;
        internal int c4_length;
        internal int c4_offset;
    }
}
