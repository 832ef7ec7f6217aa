/*
 * Declares the P/Invoke surface of the native librfc32 RFC library: opening and closing
 * connections, server dispatch, synchronous, transactional and queued calls, structure
 * installation, internal table handling, BCD and string conversion, and transaction-ID helpers.
 * Connection, table and type handles cross the boundary as plain int values. Buffers that the
 * native side fills or owns are passed as IntPtr, and callers must pin, allocate or free them.
 * Parameter and table lists travel as arrays of RFC_PARAMETER and RFC_TABLE structs, and their
 * In/Out attributes decide whether native writes are copied back. The nested delegates give the
 * callback shapes registered through RfcInstallFunction and RfcInstallTransactionControl2.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using c = SAP.Connector.Rfc;
using System.Text;
namespace SAP.Connector.Rfc
{

	/// <summary>
	/// Intends to reproduce all functions provided to C# programmers.
	/// Note: Parameters as void* are depicted as int although mono usually has 64 Bit for pointers. 
	/// </summary>
	unsafe internal class RfcApi 
	{
		/// <summary>
		/// The static constructor runs once, before any member of RfcApi is first used.
		/// </summary>
		static RfcApi()
		{
			// Resolves every DllImport entry point at type initialization, so a missing library or
			// export fails here as a TypeInitializationException instead of at the first real
			// call.
			Marshal.PrelinkAll(typeof(RfcApi));
		}

		/// <summary>
		/// SuppressUnmanagedCodeSecurity, repeated on each import, skips the per-call stack walk
		/// for the unmanaged-code permission. [Out] asks the marshaler to copy the native error
		/// details back into error_info after the call.
		/// </summary>
		[DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcOpenEx")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcOpenEx([MarshalAs(UnmanagedType.LPStr)]string conn_param, [Out][MarshalAs(UnmanagedType.LPStruct)] RFC_ERROR_INFO_EX error_info);
		/// <summary>
		/// hRfc is the int handle obtained from RfcOpenEx or RfcAcceptExt.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcClose")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcClose(int hRfc);
		[DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcCleanupContext")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcCleanupContext(int hRfc);
		/// <summary>
		/// The command line is marshaled as an ANSI copy that lives only for the duration of the
		/// call.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcAcceptExt")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcAcceptExt([MarshalAs(UnmanagedType.LPStr)]string commandLine);
		/// <summary>
		/// rfc_attributes is filled on return, so the caller passes an instance to receive the
		/// values.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcGetAttributes")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcGetAttributes(int handle, [Out][MarshalAs(UnmanagedType.LPStruct)] RFC_ATTRIBUTES rfc_attributes);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcSetCodePage")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcSetCodePage(int handle, [MarshalAs(UnmanagedType.LPStr)]string codepage);
		/// <summary>
		/// Takes the same int connection handle as the other server-side calls and returns the
		/// native code as a plain int.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcDispatch")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcDispatch(int hRfc);

        //have to use pointer because string does not allow forceful conversion to uint8*.
		[DllImport("librfc32.dll",CharSet=CharSet.Ansi, EntryPoint="RfcGetNameEx")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcGetName(int hRfc,IntPtr functionName);


		/// <summary>
		/// tables goes in only, so any change the native side makes to the array is not copied
		/// back.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcRaiseErrorMessage")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcRaiseErrorMessage(int hRfc, [MarshalAs(UnmanagedType.LPStr)][In] string exceptionname, [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables, [MarshalAs(UnmanagedType.LPStr)][In] string errmsg);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcAbort")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcAbort(int hRfc, [MarshalAs(UnmanagedType.LPStr)][In] string errmsg);
		/// <summary>
		/// seconds is passed unchanged as a native int.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcWaitForRequest")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcWaitForRequest(int hRfc, int seconds);
		/// <summary>
		/// Reads the error details of the last failed call into error_info, in the same way as
		/// RfcOpenEx.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcLastErrorEx")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcLastErrorEx([Out][MarshalAs(UnmanagedType.LPStruct)] RFC_ERROR_INFO_EX error_info);
        /// <summary>
        /// Both arrays are marked In only, so values written by the native side are not visible in
        /// the managed arrays afterwards.
        /// </summary>
        [DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcCall")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int RfcCall(
                int handle,
                [MarshalAs(UnmanagedType.LPStr)] string function,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] parameters,
                [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables
            );


		/// <summary>
		/// parameters and tables are In, Out, so the marshaler copies native writes back into the
		/// managed structs. exception is a raw IntPtr, so the marshaler neither converts nor frees
		/// what it points to.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcReceive")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcReceive(int handle, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] parameters, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables, out IntPtr exception);
		/// <summary>
		/// exporting goes in only, while importing and tables are copied back after the call so
		/// they can carry results.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcCallReceive")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcCallReceive( int handle, [MarshalAs(UnmanagedType.LPStr)] string function, [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] exporting, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] importing, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables, out IntPtr exception);
		/// <summary>
		/// As for RfcCallReceive, exception is a native pointer of the library's that is not freed
		/// here.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcCallReceiveEx")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcCallReceiveEx( int handle, [MarshalAs(UnmanagedType.LPStr)] string function, [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] exporting, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] importing, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] changing, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables, out IntPtr exception);
		/// <summary>
		/// tid is a raw pointer, so its buffer must be pinned or allocated by the caller and stay
		/// valid until the call returns.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcIndirectCallEx")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcIndirectCallEx( int handle, [MarshalAs(UnmanagedType.LPStr)] string function, [In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] exporting, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables, IntPtr tid );
		/// <summary>
		/// qname is an ANSI string copy. qcount and tid pass through unchanged, and tid follows the
		/// same pinning rule as in RfcIndirectCallEx.
		/// </summary>
		[DllImport("librfc32.dll",CharSet = CharSet.Ansi, EntryPoint="RfcQueueInsert")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcQueueInsert(int handle,[MarshalAs(UnmanagedType.LPStr)] string function,[In][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] exporting,[In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables,[MarshalAs(UnmanagedType.LPStr)] string qname,int qcount, IntPtr tid);

		/// <summary>
		/// Takes the same kind of tid pointer as the call that used it.
		/// </summary>
		[DllImport("librfc32.dll",CharSet=CharSet.Ansi, EntryPoint="RfcConfirmTransID")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcConfirmTransID(int handle, IntPtr tid);

		/// <summary>
		/// Binds to the RfcInstallStructure2 export. SizeParamIndex = 2 names entries, the third
		/// argument counting from zero, as the element count of the array. rfcTypeHandle is passed
		/// by reference so the native side can write the type handle back.
		/// </summary>
		[DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcInstallStructure2")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcInstallStructure([MarshalAs(UnmanagedType.LPStr)] string name, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] RFC_TYPE_ELEMENT[] elements, int entries, ref int rfcTypeHandle);
		/// <summary>
		/// SizeParamIndex = 2 again names entries. identifier is passed as a pointer to the first
		/// byte of the managed array for the duration of the call.
		/// </summary>
		[DllImport("librfc32.dll",CharSet = CharSet.Ansi, EntryPoint = "RfcInstallUnicodeStructure")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcInstallUnicodeStructure([MarshalAs(UnmanagedType.LPStr)] string name,[MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 2)] RFC_UNICODE_TYPE_ELEMENT[] elements,int entries,int flag,byte[] identifier,ref int rfcTypeHandle);

		/// <summary>
		/// All outputs are written by the native side; on a failing return code they should not be
		/// read. Heads, Fields, SId and exception point into the library's own memory.
		/// </summary>
		[DllImport("librfc32.dll",CharSet = CharSet.Ansi, EntryPoint = "RfcGetStructureInfoFlat")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcGetStructureInfoFlat(int hRfc,[MarshalAs(UnmanagedType.LPStr)] string StructureName,int bInstall,out int CntHeads,out IntPtr Heads,out int CntFields,out IntPtr Fields,out RFCTYPE TypeKind,out int B1Slen,out int B2Slen,out int B4Slen,out IntPtr SId,out int TypeHandle,out IntPtr exception);


		/// <summary>
		/// Neither array carries In or Out, so the default for arrays of structs applies and native
		/// writes are not copied back.
		/// </summary>
		[DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcSendData")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcSendData(int handle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] parameters, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables);
		/// <summary>
		/// Declared to return RFC_RC directly, while most imports here return a plain int that the
		/// caller interprets.
		/// </summary>
		[DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcGetData")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcGetData(int handle, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_PARAMETER[] parameters, [In, Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] RFC_TABLE[] tables);

                /// <summary>
                /// The marshaler turns f_ptr into a native function pointer. The delegate must stay
                /// referenced for as long as the library can call it, or it may be
                /// garbage-collected.
                /// </summary>
                [DllImport("librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcInstallFunction")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcInstallFunction([MarshalAs(UnmanagedType.LPStr)] string functionName, RFC_ONCALL f_ptr, [MarshalAs(UnmanagedType.LPStr)] string docu);
		// prototype changed to do it with delegates
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcInstallTransactionControl2")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void RfcInstallTransactionControl2( RFC_ON_CHECK_TID onCheckTID, RFC_ON_COMMIT onCommit, RFC_ON_ROLLBACK onRollback, RFC_ON_CONFIRM_TID onConfirmTID);

		// RFC Table
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItCreate")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItCreate([MarshalAs(UnmanagedType.LPStr)] string name, int leng, int occu, int memo);
		/// <summary>
		/// itab is the int table handle returned by ItCreate.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItDelete")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItDelete(int itab);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItDelLine")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItDelLine(int itab, int index);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItFree")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItFree(int itab);
		/// <summary>
		/// Returns a raw pointer into native table memory. The marshaler does not copy what it
		/// points to.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItGetLine")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr ItGetLine(int itab, int line);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItAppLine")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItAppLine(int itab);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "ItFill")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int ItFill(int itab);

		/// <summary>
		/// decimals is passed by reference so the native side can update it. bcd is a caller-owned
		/// output buffer of out_len bytes.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcConvertCharToBcd")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcConvertCharToBcd([MarshalAs(UnmanagedType.LPStr)] string decInText, int in_len, ref int decimals, IntPtr bcd, int out_len);
		/// <summary>
		/// A StringBuilder marshaled as LPStr is passed as a native buffer sized from its capacity,
		/// and the ANSI text is copied back. The builder's capacity should therefore cover out_len.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcConvertBcdToChar")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcConvertBcdToChar(IntPtr bcd, int in_len, int decimals, [MarshalAs(UnmanagedType.LPStr)] StringBuilder decInText, int out_len);

		//typedef* void RFC_XSTRING;
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcAllocString")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern IntPtr RfcAllocString(int len);
		/// <summary>
		/// Takes the pointer produced by RfcAllocString. The marshaler never frees it on its own.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcFreeString")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void RfcFreeString(IntPtr rfcstring);
		/// <summary>
		/// Takes the same xstring pointer and returns RFC_RC directly.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcResizeXString")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcResizeXString(IntPtr xstring, int length);
		/// <summary>
		/// szNewName follows the same StringBuilder capacity rule as in RfcConvertBcdToChar, with
		/// uNewSize as its limit.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcNormalizeTabOrFldName")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int RfcNormalizeTabOrFldName([MarshalAs(UnmanagedType.LPStr)] string szOrgName, int uOrgSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szNewName, int uNewSize);
		/// <summary>
		/// RfcTIDUtil.CreateNewTid passes a fixed-pinned buffer of TID_SIZE + 1 = 25 bytes. The
		/// extra byte stays zero, which lets TidToString read the ID as a NUL-terminated string.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcCreateLocalTransID")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcCreateLocalTransID(IntPtr tid);
		/// <summary>
		/// RfcTIDUtil.GuidToTid pins the 16 bytes from Guid.ToByteArray as guid and a 25-byte array
		/// as tid for this call.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcGuidToTid")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcGuidToTid(IntPtr guid, IntPtr tid);
		/// <summary>
		/// RfcTIDUtil.TidToGuid pins the caller's tid array and a 16-byte array, then builds a Guid
		/// from those 16 bytes.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcTidToGuid")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcTidToGuid(IntPtr tid, IntPtr guid);
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcAllowStartProgram")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcAllowStartProgram([MarshalAs(UnmanagedType.LPStr)] string szProg);
		/// <summary>
		/// No length is passed, so the ticket builder's capacity alone bounds the native buffer.
		/// </summary>
		[DllImport( "librfc32.dll", CharSet = CharSet.Ansi, EntryPoint = "RfcGetTicket")]
		[SuppressUnmanagedCodeSecurity]
		internal static extern RFC_RC RfcGetTicket(int hRfc, [MarshalAs(UnmanagedType.LPStr)] StringBuilder ticket);

		/// <summary>
		/// Shape of a server function handler: it receives the connection handle and returns RFC_RC
		/// to the library.
		/// </summary>
		internal delegate RFC_RC RFC_ONCALL( int hRfc);
		/// <summary>
		/// The transaction callbacks get tid as a raw pointer. RfcTIDUtil.PtrToTid copies its 24
		/// bytes into a 25-byte array with a trailing zero.
		/// </summary>
		internal delegate int RFC_ON_CHECK_TID(IntPtr tid, int hRfc);
		internal delegate int RFC_ON_COMMIT(IntPtr tid, int hRfc);
		/// <summary>
		/// isValid arrives as a native int rather than a bool.
		/// </summary>
		internal delegate void RFC_ON_ROLLBACK(IntPtr tid, int hRfc, int isValid);
		/// <summary>
		/// Like the other callbacks, the delegate instance passed to RfcInstallTransactionControl2
		/// must stay referenced while the library can still invoke it.
		/// </summary>
		internal delegate int RFC_ON_CONFIRM_TID(IntPtr tid, int hRfc);
	}
}
