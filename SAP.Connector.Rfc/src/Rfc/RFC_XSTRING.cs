/*
 * Sequential length-and-pointer pair for native calls; content is an unmanaged address, not a
 * managed array.
 */
namespace SAP.Connector.Rfc
{
    using System;

    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    internal struct RFC_XSTRING
    {
        internal int length;
        internal IntPtr content;
    }
}
