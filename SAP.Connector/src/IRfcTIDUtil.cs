using System;
using System.Runtime.InteropServices ;

namespace SAP.Connector
{
	/// <summary>
	/// Interface for handling transaction IDs (TID) (internal use)
	/// </summary>
	public interface IRfcTIDUtil
	{
        /// <summary>
        /// Convert given Guid ID into unique Transaction info Hex string.
        /// IMPORTANT: The first char of TID string must be 'N' according to the RFC specification
        /// </summary>
        /// <param name="guid">Guid to convert</param>
        /// <returns>Transaction info Hex string</returns>
        byte[] GuidToTid ( Guid guid ) ;

        /// <summary>
        /// Generate new unique Transaction ID (TID string)
        /// IMPORTANT: The first char of TID string must be 'N' according to the RFC specification
        /// </summary>
        /// <returns>Unique TID string</returns>
        byte[] CreateNewTid () ;

        /// <summary>
        /// Convert given Transaction info Hex string into unique Guid
        /// IMPORTANT: The first char of TID string must be 'N' according to the RFC specification
        /// </summary>
        /// <param name="tid">Transaction info Hex string</param>
        /// <returns>Guid as unique Transaction info Hex string</returns>
        Guid TidToGuid ( byte[] tid ) ;
        
        /// <summary>
        /// Convert given Transaction info GUID into unique Transaction info string.
        /// </summary>
        /// <param name="tid">TID value to convert</param>
        /// <returns>Transaction info string</returns>
        string TidToString ( byte[] tid ) ;

        /// <summary>
        /// Convert a SAP_UC TID into a byte[]
        /// </summary>
        /// <param name="pTID">the pointer to the (unmanaged) SAP_UC TID</param>
        /// <returns>a byte[] representing the SAP_UC TID</returns>
        byte[] PtrToTid ( IntPtr pTID ) ;
	}
}
