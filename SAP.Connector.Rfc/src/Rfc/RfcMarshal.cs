/*
 * Converts values both ways between .NET objects and the byte layouts the RFC library uses. The
 * field methods read or write one value at an offset in a managed byte buffer. The
 * scalar-parameter methods work on native addresses and also handle STRING, XSTRING and XMLDATA,
 * which sit behind pointers. MapParameter sizes a parameter, NewRfcParameter and NewRfcTable build
 * native entries of that size, and NetScalarParamToRfcScalarParam fills the buffer. XML
 * serializers, keyed by parameter name and type, are cached in a shared static table, and the
 * XMLDATA path also uses an XSLT loaded from an embedded resource.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Policy;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.IO;
using System.Text;
using System.Globalization;

using SAP.Connector.Rfc;
 
namespace SAP.Connector.Rfc
{
	internal class RfcMarshal
	{
		[DllImport("kernel32.dll", EntryPoint="RtlMoveMemory")]
		internal static extern void CopyMemory(IntPtr dest, IntPtr src, int len);

		[DllImport("kernel32.dll", EntryPoint="RtlFillMemory")]
		internal static extern void FillMemory(IntPtr dest, int len, byte fill);

		[DllImport("kernel32.dll")]
		internal static extern int WideCharToMultiByte(uint codePage, uint dwFlags, IntPtr lpWideCharStr, int cchWideChar,IntPtr lpMultiByteStr,int cbMultiByte,IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);

		[DllImport("kernel32.dll")]
		internal static extern int MultiByteToWideChar(uint codePage, uint dwFlags,IntPtr lpMultiByteStr,int cbMultiByte,IntPtr lpWideCharStr,int cchWideChar);

		/// <summary>
		/// Counts bytes up to the zero terminator; the STRING and XMLDATA readers use it, so their
		/// len becomes a byte count.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern int lstrlen(IntPtr lpString);


		/// <summary>
		/// Reads one field of len bytes at offset in src. Character types go through the given
		/// encoding: CHAR and NUM lose trailing blanks, while DATE and TIME keep every character.
		/// Binary numbers are reinterpreted straight from the bytes in the process's byte order. An
		/// unhandled type yields null, and any failure other than RfcMarshalException is traced and
		/// rethrown wrapped.
		/// </summary>
		internal static Object RfcFieldToNetField(byte[] src, int offset, RFCTYPE type, Encoding encoding, int len, int decimals)
		{
			char[] charTrimEnd={' '};
			try
			{
				switch(type)
				{
					case RFCTYPE.CHAR:
						
						string valCHAR = encoding.GetString(src, offset, len);
						return valCHAR.TrimEnd(charTrimEnd);
						
					case RFCTYPE.DATE:
						
						return encoding.GetString(src, offset, len);
						
					case RFCTYPE.BCD:
						// Text buffer of two characters per packed byte plus two, e.g. an 8-byte
						// field gets 18 characters.
						int tmpLength = len * 2 + 2;
						StringBuilder bcdVal = new StringBuilder(tmpLength);
						
						unsafe
						{
							//make bcd into string value
							fixed (byte * pSrc = &src[offset])
							{
								int result = RfcApi.RfcConvertBcdToChar(new IntPtr((void*)pSrc), len, decimals, bcdVal, tmpLength);
							}
						}
						
						bcdVal.Length = tmpLength;
						// Invariant culture, so a dot is the decimal separator whatever the
						// thread's locale.
						IFormatProvider provider = NumberFormatInfo.InvariantInfo;
						return Decimal.Parse(bcdVal.ToString(),provider);
						
					case RFCTYPE.TIME:
						return encoding.GetString(src, offset, len);
						
					case RFCTYPE.BYTE:
						byte[] valBYTE = new byte[len];
					    Array.Copy(src, offset, valBYTE, 0, len);
						return valBYTE;
						
					case RFCTYPE.NUM:
						string valNUM = encoding.GetString(src, offset, len);
						
						return valNUM.TrimEnd(charTrimEnd);
						
					case RFCTYPE.FLOAT:
						unsafe
						{
							fixed (byte* pSrc = &src[offset])
							{
								// Reads 8 raw bytes as a double; fixed pins the array, and
								// &src[offset] throws if offset lies outside it.
								return *((double*)pSrc);
							}
						}
						
					case RFCTYPE.INT:
						unsafe
						{
							fixed (byte* pSrc = &src[offset])
							{
								return *((int*)pSrc);
							}
						}
						
					case RFCTYPE.INT2:
						unsafe
						{
							fixed (byte* pSrc = &src[offset])
							{
								return *((Int16*)pSrc);
							}
						}
						
					case RFCTYPE.INT1: 
						// A single byte, boxed as byte rather than sbyte.
						return src[offset];
				}
				return null;
			}
			catch (RfcMarshalException mEx)
			{
				throw;
			}
			catch (Exception ex)
			{
				string errMsg = "System exception thrown while marshaling " + type + " to .NET type.";
				RfcMarshalException newEx = new RfcMarshalException(errMsg, ex);
				NCoTrace.WriteError(newEx.Message);
				throw newEx;
			}
		}

		/// <summary>
		/// Writes one value into dest at offset, taking len bytes. charSize is bytes per character,
		/// so numChars is the width in characters, e.g. len 20 with charSize 2 gives 10. A null
		/// value leaves dest untouched for BCD, BYTE and the binary number types. For the other
		/// types, CHAR becomes blanks and DATE, TIME and NUM become zeros.
		/// </summary>
		internal static void NetFieldToRfcField(Object src, RFCTYPE type, Encoding encoding, byte[] dest, int offset, int len, int charSize, int decimals)
		{
			int numChars = len / charSize;
			
			try
			{
				switch(type)
				{
					case RFCTYPE.CHAR:
					    string valCHAR = null;
					    if (src != null)
					    {
						    string s = (string) src;
						    valCHAR = s.PadRight(numChars);
					    }
					    else
					    {
						    valCHAR = new string(' ', numChars);
					    }
					    // Only the first numChars characters are encoded, so a longer string is
					    // cut to the field width and a shorter one ends in blanks.
					    encoding.GetBytes(valCHAR, 0, numChars, dest, offset);
					    break;
					
					case RFCTYPE.DATE:
						string valDATE;
						
						valDATE = ValidateRfcDateTime((string)src, RFCTYPE.DATE);
						encoding.GetBytes(valDATE, 0, numChars, dest, offset);
						break;
					
					case RFCTYPE.BCD:
						if(src==null){
							return;
						}
						
						// The unboxing needs a boxed decimal exactly; any other numeric type
						// throws and is wrapped below.
						decimal bcdVal = (decimal) src;
						IFormatProvider provider = NumberFormatInfo.InvariantInfo;
						string strValue = bcdVal.ToString(provider);
						
						// A copy, because the library takes the decimal count by reference.
						int preDecimals = decimals;
						unsafe
						{
							
							fixed (byte* pDest = &dest[offset])
							{
								int result = RfcApi.RfcConvertCharToBcd(strValue, strValue.Length, ref preDecimals, new IntPtr((void*)pDest), len);
								if(result != 0)
								{
									string errMsg = "value "+strValue + " exceeds maximum allowable length.";
									throw new RfcMarshalException(errMsg);
								}
							}
						}
						break;
					
					case RFCTYPE.TIME:
						string valTIME;
						
						valTIME = ValidateRfcDateTime((string)src, RFCTYPE.TIME);
						encoding.GetBytes(valTIME, 0, numChars, dest, offset);
						break;
					
					case RFCTYPE.BYTE:
						
						if(src==null){
							return;
						}
						
						// Copies exactly len bytes, so a longer array is cut and a shorter one
						// throws.
						Array.Copy((byte[])src, 0, dest, offset, len);
						break;
					
					case RFCTYPE.NUM:
						string valNUM = ValidateRfcNum((string)src, numChars);
						encoding.GetBytes(valNUM, 0, numChars, dest, offset);
						break;
					
					case RFCTYPE.FLOAT:
						if(src==null){
							return;
						}
						unsafe
						{
							fixed (byte* pDest = &dest[offset])
							{
								*((double*)pDest) = (double)src;
							}
						}
						break;
					
					case RFCTYPE.INT:
						if(src==null){
							return;
						}
						unsafe
						{
							fixed (byte* pDest = &dest[offset])
							{
								*((int*)pDest) = (int)src;
							}
						}
						break;
					
					case RFCTYPE.INT2:
						if(src==null){
							return;
						}
						unsafe
						{
							fixed (byte* pDest = &dest[offset])
							{
								*((Int16*)pDest) = (Int16)src;
							}
						}
						break;
					
					case RFCTYPE.INT1:
						if(src==null){
							return;
						}
						// The cast needs a boxed byte.
						dest[offset] = (byte)src;
						break;

					default:
						break;
				}
			}
			catch (RfcMarshalException mEx)
			{
				throw;
			}
			catch (Exception ex )
			{
				string errMsg = "System exception thrown while marshaling .NET type " + src.ToString()+ " to " + type;
				RfcMarshalException newEx = new RfcMarshalException(errMsg, ex);
				NCoTrace.WriteError(newEx.Message);
				throw newEx;
			}
		}

		/// <summary>
		/// Reads a scalar parameter from native memory at src. Fixed-size types are read directly
		/// at src, len bytes for character and byte types. For STRING and XMLDATA, src holds a
		/// pointer to zero-terminated bytes; for XSTRING, it holds an RFC_XSTRING. For these three,
		/// len is set to the byte count actually read. TABLE and unhandled types give null.
		/// </summary>
		internal static Object RfcScalarParamToNetScalarParam(SAPConnection conn, Type t, string rfcParamName, IntPtr src, RFCTYPE type, ref int len, int decimals)
		{
			char[] charTrimEnd={' '};
			Encoding encoding;
			
			//Encode as needed
			encoding = conn.CodepageEncoding;

			try
			{
				switch(type)
				{
					case RFCTYPE.CHAR:
					{
						byte[] result = new byte[len];
						Marshal.Copy(src, result, 0, len);
						string valCHAR;

						// All len bytes are decoded in the connection's code page before trailing
						// blanks are removed.
						valCHAR = encoding.GetString(result);

						
						return valCHAR.TrimEnd(charTrimEnd);
					}
					case RFCTYPE.DATE:
					{
						byte[] result = new byte[len];
						Marshal.Copy(src, result, 0, len);
						return encoding.GetString(result);
					}
					case RFCTYPE.BCD :
					{
						int tmpLength = len * 2 + 2;
						StringBuilder bcdVal = new StringBuilder(tmpLength);
						//make bcd into string value
						RfcApi.RfcConvertBcdToChar(src, len, decimals, bcdVal, tmpLength);
						bcdVal.Length = tmpLength;
						IFormatProvider provider = NumberFormatInfo.InvariantInfo;
						return Decimal.Parse(bcdVal.ToString(),provider);
					}
					case RFCTYPE.TIME:
					{
						byte[] result = new byte[len];
						Marshal.Copy(src, result, 0, len);
						return encoding.GetString(result);
					}
					case RFCTYPE.BYTE:
					{
						byte[] result = new byte[len];
						Marshal.Copy(src, result, 0, len);
						return result;
					}
					case RFCTYPE.TABLE:
						return null;
					case RFCTYPE.NUM:
					{
						byte[] result = new byte[len];
						Marshal.Copy(src, result, 0, len);
						string valNUM = encoding.GetString(result);

						return valNUM.TrimEnd(charTrimEnd);
					}
					case RFCTYPE.FLOAT:
					{
						unsafe
						{
							return *((double*)src.ToPointer());
						}
					}
					case RFCTYPE.INT:
					{
						unsafe
						{
							return *((int*)src.ToPointer());
						}
					}
					case RFCTYPE.INT2:
					{
						unsafe
						{
							return *((Int16*)src.ToPointer());
						}
					}
					case RFCTYPE.INT1:
					{
						unsafe
						{
							return *((byte*)src.ToPointer());
						}
					}
					case RFCTYPE.XMLDATA: /* varying conversion out of SAP */
					{
						// The slot holds a pointer; a null pointer and empty text both give null.
						IntPtr pByte = Marshal.ReadIntPtr(src);
						if (pByte.Equals(IntPtr.Zero)) return null;
						len = lstrlen(pByte);
						if (len == 0) return null;

						byte[] result = new byte[len];
						Marshal.Copy(pByte, result, 0, len);

						if (conn.utf8Encoding == null) conn.utf8Encoding = (UTF8Encoding)Encoding.UTF8;
						MemoryStream strmResult = new MemoryStream(result);

						// When a row type is found, the XML is first rewritten by the embedded
						// XSLT, with the row type's name as the item parameter. The output goes to
						// a new stream whose starting capacity is len plus 1024.
						Type elementType = SAPTable.GetElementType(t);
						if (elementType != null)
						{
							XmlDocument xDoc = new XmlDocument();
							xDoc.XmlResolver = null;
							xDoc.Load(strmResult);
							XslTransform transformer = getXslRfcXmlData();
							XsltArgumentList argList = new XsltArgumentList();
							argList.AddParam("item", "", elementType.Name);
							strmResult = new MemoryStream(len + 1024);
							transformer.Transform(xDoc, argList, strmResult,null);
						}
						// The serializer expects a root element named rfcParamName. Rewinding is
						// needed because the transform leaves its output stream positioned at the
						// end.
						XmlSerializer serializer = GetXmlSerializer(rfcParamName, t); 
						strmResult.Seek(0, System.IO.SeekOrigin.Begin);
						return serializer.Deserialize(strmResult);
					}
					case RFCTYPE.STRING:  /* varying conversion out of SAP */
					{
						IntPtr pByte = Marshal.ReadIntPtr(src);
						if (pByte.Equals(IntPtr.Zero)) return null;
						len = lstrlen(pByte);
						// Empty text gives an empty string here, where XMLDATA gives null.
						if (len == 0) return "";
						if (conn.utf8Encoding == null) conn.utf8Encoding = (UTF8Encoding)Encoding.UTF8;
						byte[] result = new byte[len];
						Marshal.Copy(pByte, result, 0, len);
						// Decoded as UTF-8 whatever the connection's code page.
						return conn.utf8Encoding.GetString(result);
					}
					case RFCTYPE.XSTRING: /* 'external pointer conversion */
					{
						RFC_XSTRING xstr = (RFC_XSTRING)Marshal.PtrToStructure(src, typeof(RFC_XSTRING));
						byte[] result = new byte[xstr.length];
						// With empty content, len keeps its input value and the result is a
						// zero-length array.
						if (xstr.length > 0)
						{
							len = xstr.length;
							Marshal.Copy(xstr.content, result, 0, xstr.length);
						}
						return result;
						
					}
				}
				return null;
			}
			catch (RfcMarshalException mEx)
			{
				throw;
			}
			catch (Exception ex )
			{
				string errMsg = "System exception thrown while marshaling " + type + "to .NET type.";
				RfcMarshalException newEx = new RfcMarshalException(errMsg, ex);
				NCoTrace.WriteError(newEx.Message);
				throw newEx;
			}
		}
	
		

		/// <summary>
		/// Converts a .NET scalar value into the RFC library's form at addr (allocated here when
		/// addr is zero) and returns addr. STRING and XMLDATA go as a pointer to zero-terminated UTF-8
		/// text, XSTRING as an RFC_XSTRING; leng becomes their byte count. Other types are written
		/// in leng bytes in the connection's code page.
		/// </summary>
		internal static IntPtr NetScalarParamToRfcScalarParam(Object src, Type t, string rfcParamName, SAPConnection conn, RFCTYPE type, ref int leng, int decimals, IntPtr addr)
		{
			switch(type)
			{
				case RFCTYPE.STRING:
				case RFCTYPE.XMLDATA:
				{
					// STRING takes the value as is, while XMLDATA serializes a non-null object
					// with a root named after the parameter. A null value gives empty text.
					string text = "";
					if (type == RFCTYPE.STRING && src != null)
						text = (string)src;
					else if (src != null)
					{
						// Written as UTF-8, the encoding the text goes in.
						MemoryStream stream = new MemoryStream();
						GetXmlSerializer(rfcParamName, t).Serialize(stream, src);
						text = Encoding.UTF8.GetString(stream.ToArray());
					}
					// The terminator is in the buffer but not in leng, e.g. "abc" gives 4 bytes
					// and leng 3. This method does not free the content buffer; addr receives its
					// pointer.
					byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
					IntPtr content = Marshal.AllocHGlobal(bytes.Length);
					Marshal.Copy(bytes, 0, content, bytes.Length);
					// A caller-supplied addr only receives the pointer.
					if (addr == IntPtr.Zero) addr = AllocZeroed(IntPtr.Size);
					Marshal.WriteIntPtr(addr, content);
					leng = bytes.Length - 1;
					return addr;
				}
				case RFCTYPE.XSTRING:
				{
					byte[] bytes = (src == null) ? new byte[0] : (byte[])src;
					RFC_XSTRING xstr = new RFC_XSTRING();
					xstr.length = bytes.Length;
					// At least one byte is allocated, so an empty value still gets a distinct
					// content pointer.
					xstr.content = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
					Marshal.Copy(bytes, 0, xstr.content, bytes.Length);
					if (addr == IntPtr.Zero) addr = AllocZeroed(Marshal.SizeOf(typeof(RFC_XSTRING)));
					Marshal.StructureToPtr(xstr, addr, false);
					leng = bytes.Length;
					return addr;
				}
				default:
				{
					// Two spare bytes beyond leng; only leng bytes are copied to addr.
					byte[] buf = new byte[leng + 2];
					// Two bytes per character for a Unicode partner, so a 10-byte CHAR holds 5
					// characters.
					NetFieldToRfcField(src, type, conn.CodepageEncoding, buf, 0, leng, conn.IsPartnerUnicodeSystem ? 2 : 1, decimals);
					if (addr == IntPtr.Zero) addr = AllocZeroed(leng);
					Marshal.Copy(buf, 0, addr, leng);
					return addr;
				}
			}
		}

		/// <summary>
		/// Returns unmanaged memory filled with zeros, at least one byte long so a zero length
		/// still yields a pointer. It comes from AllocHGlobal and is released with FreeHGlobal.
		/// </summary>
		internal static IntPtr AllocZeroed(int len)
		{
			byte[] zeros = new byte[Math.Max(len, 1)];
			IntPtr p = Marshal.AllocHGlobal(zeros.Length);
			Marshal.Copy(zeros, 0, p, zeros.Length);
			return p;
		}

		/// <summary>
		/// Maps a method parameter to its RFC form: a table (RfcType TABLE) or a structure (a
		/// SAPStructure) gets its row's or its own installed layout, a scalar the byte length of
		/// its type, Length2 for a Unicode partner.
		/// </summary>
		internal static ParameterMap MapParameter(SAPConnection conn, ParameterInfo p, RfcParameterAttribute pa)
		{
			ParameterMap pm = new ParameterMap();
			// A ref or out parameter is unwrapped so its element type is mapped.
			pm.t = p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
			pm.direction = pa.Direction;
			pm.decimals = pa.Decimals;
			pm.isTable = pa.RfcType == RFCTYPE.TABLE;
			if (pm.isTable || typeof(SAPStructure).IsAssignableFrom(pm.t))
			{
				// For a table, the row type's layout is used; the type handle and byte length both
				// come from that layout.
				pm.structInfo = RfcStructureUtil.GetRfcStructureInfo(conn, pm.isTable ? SAPTable.GetElementType(pm.t) : pm.t);
				pm.rfctype = pm.structInfo.typeHandle;
				pm.len = pm.structInfo.length;
				return pm;
			}
			pm.rfctype = (int)pa.RfcType;
			switch (pa.RfcType)
			{
				case RFCTYPE.CHAR: case RFCTYPE.NUM: case RFCTYPE.DATE: case RFCTYPE.TIME:
					// Character fields take Length2 for a Unicode partner and Length otherwise.
					pm.len = conn.IsPartnerUnicodeSystem ? pa.Length2 : pa.Length; break;
				case RFCTYPE.FLOAT: pm.len = 8; break;
				case RFCTYPE.INT: pm.len = 4; break;
				case RFCTYPE.INT2: pm.len = 2; break;
				case RFCTYPE.INT1: pm.len = 1; break;
				// These slots hold only a pointer or an RFC_XSTRING, matching what
				// NetScalarParamToRfcScalarParam writes into addr.
				case RFCTYPE.STRING: case RFCTYPE.XMLDATA: pm.len = IntPtr.Size; break;
				case RFCTYPE.XSTRING: pm.len = Marshal.SizeOf(typeof(RFC_XSTRING)); break;
				default: pm.len = pa.Length; break;
			}
			return pm;
		}

		/// <summary>
		/// A parameter entry for the RFC library with a zeroed buffer of the parameter's length.
		/// </summary>
		internal static RFC_PARAMETER NewRfcParameter(string name, ParameterMap pm)
		{
			RFC_PARAMETER par = new RFC_PARAMETER();
			par.name = name;
			// nlen counts the characters of name.
			par.nlen = name.Length;
			par.type = pm.rfctype;
			par.leng = pm.len;
			// A zeroed buffer of pm.len bytes (at least one) that NetScalarParamToRfcScalarParam
			// can fill in place.
			par.addr = AllocZeroed(pm.len);
			return par;
		}

		/// <summary>
		/// Unlike NewRfcParameter, no memory is allocated; only the name, type and row length are
		/// set.
		/// </summary>
		internal static RFC_TABLE NewRfcTable(string name, ParameterMap pm)
		{
			RFC_TABLE tab = new RFC_TABLE();
			tab.name = name;
			tab.nlen = name.Length;
			tab.type = pm.rfctype;
			tab.leng = pm.len;
			return tab;
		}

		private static XslTransform processor = null;

		/// <summary>
		/// Loaded once, behind a lock with a second null check, so concurrent first callers build a
		/// single transform.
		/// </summary>
		private static XslTransform XslRfcXmlData
		{
			get
			{
				if ( null == processor ) 
				{
					lock(typeof(RfcMarshal)) //deal with syncronyzation isues
					{
						if ( null == processor ) 
						{
							// GetCallingAssembly and RfcMarshal's namespace together locate the
							// StructTransform.xslt resource.
							Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
							Stream stream = assembly.GetManifestResourceStream(typeof(RfcMarshal), "StructTransform.xslt");

							processor = new XslTransform();
							XmlTextReader reader = new XmlTextReader(stream);
							processor.Load(reader, null, null);
							reader.Close();
						}
					}
				}
				return processor;
			}
		} 

		/// <summary>
		/// Builds a new transform from the same resource on every call, with no caching; the
		/// XMLDATA reader uses this one.
		/// </summary>
		private static XslTransform getXslRfcXmlData()
		{
			Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
			Stream stream = assembly.GetManifestResourceStream(typeof(RfcMarshal), "StructTransform.xslt");

			XslTransform processor = new XslTransform();
			XmlTextReader reader = new XmlTextReader(stream);
			processor.Load(reader, null, null);
			reader.Close();

			return processor;
		}
		

		
		/// <summary>
		/// Keys join the parameter name and the type's full name, so one type under two parameter
		/// names gets two serializers.
		/// </summary>
		private static Hashtable _xmlSerializers = new Hashtable(10);

		internal static XmlSerializer GetXmlSerializer(string rfcParamName, Type t)
		{
			// The first read takes no lock; a miss is checked again under the lock so only one
			// serializer is stored per key.
			XmlSerializer serializer = (XmlSerializer)_xmlSerializers[rfcParamName + t.FullName]; 
			if ( null == serializer ) 
			{
				// Creation is serialized under the cache's lock, the one writer the shared table
				// allows.
				lock(_xmlSerializers)
				{
					serializer = (XmlSerializer)_xmlSerializers[rfcParamName + t.FullName]; 
					if ( null == serializer ) 
					{
						XmlRootAttribute root = new XmlRootAttribute();
						root.ElementName = rfcParamName;
						serializer = new XmlSerializer(t, root);
						_xmlSerializers[rfcParamName + t.FullName] = serializer;
					}
				}
			}
			return serializer;
		}
		

		/// <summary>
		/// DATE pads to 8 characters and TIME to 6; null or empty input gives all zeros. A longer
		/// result is not cut here, because the caller encodes only the field width.
		/// </summary>
		private static string ValidateRfcDateTime(string src,RFCTYPE type){

			bool isDate = (type == RFCTYPE.DATE);
			int maxLength = (isDate)?8:6;

			if(src==null || src.Length < 1){
				if(!isDate){
					return "000000";					
				}else{
					return "00000000";
				}
			}
			// Blanks become zeros and separators are dropped, each part left-padded to two digits,
			// then the result is right-padded with zeros, for example "2024-1-5" becomes
			// "20240105".
			src=src.Replace(' ','0');
			src=RemoveDelimitors(src);
			src=src.PadRight(maxLength,'0');
				 
			return src;
		}

		/// <summary>
		/// Splits on '-', '.', '/' and ':' and joins the pieces. Pieces of two or more characters
		/// are kept, e.g. "12:5:30" becomes "120530".
		/// </summary>
		private static string RemoveDelimitors(string src){

			char[] delimitors= new char[]{'-','.','/',':'};

			string [] parts=src.Split(delimitors);
			string result="";
			foreach( string part in parts ){
				result=result+part.PadLeft(2,'0');
			}
			return result;
		}
		

		private static string ValidateRfcNum(string src, int len){
			// NUM values are trimmed, must contain only digits and fit the width, and are
			// left-padded with zeros to the width; empty input becomes all zeros.
			if((src==null) || (src.Length<1)){
				return new string('0',len);
			}	
			else
			{
				// Trimming comes before the digit check, so outer blanks are accepted but inner
				// blanks throw.
				src= src.Trim();
				foreach(char c in src){
					if(!Char.IsDigit(c)){
						throw new RfcMarshalException("Value of type RFCTYPE_NUM contains non-digital character.");
					}
				}
				if(src.Length > len){
					throw new RfcMarshalException("Value of type RFCTYPE_NUM exceeds the field length of " + len + " digits.");
				}
				return src.PadLeft(len,'0');
			}
		}

	}//Class RfcMarshal

}//Namespace SAP>Rfc
