using System;
using System.Runtime;
using System.Runtime.InteropServices;

using c = SAP.Connector.Rfc;

namespace  SAP.Connector.Rfc
{
	/// <summary>
	/// Allows clients to create and reterive transaction ids.
	/// </summary>

	unsafe public class RfcTIDUtil: IRfcTIDUtil
	{
		//member fields
		internal const int TID_SIZE = 24;

		//methods
		/// <summary>
		/// Create a new transaction Id.
		/// </summary>
		/// <returns>byte array representing transaction Id.</returns>
		public byte[] CreateNewTid()
		{
			// One byte more than TID_SIZE leaves a zero at the end, so the ID can be read as a
			// null-terminated string, for example by TidToString.
			byte[] tidBytes= new byte[TID_SIZE+1];
			// The array is pinned only while the native call writes into it; the pointer must not
			// be kept after the block ends.
			fixed(byte* TID=&tidBytes[0])
			{
				// The return code is not checked, so a failure returns the buffer with whatever
				// was written, or all zeros.
				RfcApi.RfcCreateLocalTransID((IntPtr)TID);
			}
			return tidBytes;
		}
		/// <summary>
		/// Convert a Guid to a transaction Id (first character 'N').
		/// </summary>
		/// <param name="guid">Guid to convert</param>
		/// <returns>byte array representing transaction Id.</returns>
		public byte[] GuidToTid(Guid guid)
		{
			byte[] tidBytes= new byte[TID_SIZE+1];
			byte[] guidBytes= guid.ToByteArray();
			fixed(byte* TID=&tidBytes[0], GUID=&guidBytes[0])
			{
				RfcApi.RfcGuidToTid((IntPtr)GUID, (IntPtr)TID);
			}
			return tidBytes;
		}
		/// <summary>
		/// Convert a transaction Id made by GuidToTid back to its Guid.
		/// </summary>
		/// <param name="tid">A size 24 byte array transaction Id</param>
		/// <returns>The Guid the transaction Id stands for</returns>
		public Guid TidToGuid(byte[] tid)
		{
			byte[] guidBytes= new byte[16];
			fixed(byte* TID=&tid[0], GUID=&guidBytes[0])
			{
				RfcApi.RfcTidToGuid((IntPtr)TID, (IntPtr)GUID);
			}
			return new Guid(guidBytes);
		}
		/// <summary>
		/// Convert a transaction Id unmanaged pointer to a managed byte array
		/// </summary>
		/// <param name="pTID">A pointer to a transaction Id</param>
		/// <returns>A managed byte array for the given transaction Id pointer</returns>
		public byte[] PtrToTid(IntPtr pTID)
		{
			// The extra byte stays zero, so the copy ends in a terminator even if the 24 source
			// bytes do not.
			byte[] tidBytes=new byte[TID_SIZE+1];
			// Exactly TID_SIZE bytes are read from the pointer, so it must refer to at least 24
			// readable bytes.
			Marshal.Copy(pTID,tidBytes,0,TID_SIZE);
			return tidBytes;

		}
		/// <summary>
		/// Convert a transaction Id managed byte array to a string
		/// </summary>
		/// <param name="tid">A size 24 byte array transaction Id</param>
		/// <returns>A string representing the given transaction Id</returns>
		public string TidToString(byte[] tid)
		{
			string retString="";
			if(tid == null)
				return retString;
			// An empty array throws here, as element 0 does not exist.
			fixed(byte* TID = &tid[0])
			{
				// Reads bytes up to the first zero in the system ANSI code page; the array must
				// contain a zero, as arrays from CreateNewTid and PtrToTid do.
				retString=new string((sbyte*)TID);
			}
			return retString;
		}
	}
}
