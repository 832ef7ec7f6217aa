/*
 * Builds and caches the native RFC layout of .NET structure types, and moves rows between .NET
 * objects and native internal tables through RfcApi. GetRfcStructureInfo derives one element
 * (name, type, length, decimals, offset) per field, either from the type's field attributes or,
 * for deep structures, from system metadata. It registers the layout with RfcInstallStructure and
 * caches it per system and type. GetITabFromArray and GetITabFromList get a table handle through
 * CreateITab and append one marshalled line per element via ToRfcStructure, while FillListWithITab
 * reads lines back through FromRfcStructure. Every marshalling step relies on GetTypeProperties
 * returning properties in the same order as the layout's elements, so property i and element i
 * describe the same field.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace SAP.Connector.Rfc
{
    public class RfcStructureUtil
    {
        /// <summary>
        /// Keyed by the connection's SystemID joined to the type's full name, so one type gets a
        /// separate layout per system, since lengths and offsets differ between Unicode and
        /// non-Unicode partners.
        /// </summary>
        static Hashtable _rfcStructCache = new Hashtable(10);
        /// <summary>
        /// Keyed by type full name only: the sorted property order does not depend on the
        /// connection, because GetTypeProperties reads the attributes with a null connection.
        /// </summary>
        static Hashtable _rfcStructurePropertyInfosCache = new Hashtable(10);
        /// <summary>
        /// Shared comparer that Array.Sort in GetTypeProperties uses to order field attributes.
        /// </summary>
        static RfcFieldOrderComparer _rfcFieldComparer = new RfcFieldOrderComparer();

        /// <summary>
        /// Returns the cached layout, or builds, installs and caches it. The cache is read before
        /// the lock and not read again inside it, so a thread that waited on the lock for the same
        /// type builds and installs the layout again, and the later write replaces the entry.
        /// </summary>
        internal static RfcStructInfo GetRfcStructureInfo(SAPConnection conn, Type t)
        {
            // check the cache for this type
            RfcStructInfo rfcStruct = (RfcStructInfo)_rfcStructCache[conn.SystemID + t.FullName];
            if (rfcStruct != null)
                return rfcStruct;

            // do not validate when one of the Rfc structures is involved in RFC_READ_TABLE
            bool doStructureValidation = conn.bValidateRfcStructure;
            conn.bValidateRfcStructure = false;
            lock (t)
            {
                RFC_TYPE_ELEMENT[] rfcElements = null;
                int nElements = 0;

                try
                {
                    rfcStruct = new RfcStructInfo();
                    RfcStructureAttribute rfcStructAttr;
                    rfcStructAttr = RfcAttributeUtil.GetRfcStructureAttribute(conn, t);
                    // An empty ABAP name falls back to the .NET type's full name, which is then
                    // used as the installed structure name.
                    rfcStruct.abapName = rfcStructAttr.AbapName.Length == 0 ? t.ToString() : rfcStructAttr.AbapName;

                    // if the structure is a deep structure, we fetch attributes from the R/3 instead of through reflection
                    if (rfcStructAttr.IsRfcDeepStruct)
                    {
                        RfcMetadata metadata = new RfcMetadata();
                        metadata.Connection = conn;
                        RfcSubFieldAttribute[] rfcSubFlds = null;
                        int lengthDataTypeC, lengthDataTypeN;
                        // Returns false when the name is not a flattenable deep structure, which
                        // ends in the exception below. On success it yields the flattened leaf
                        // fields plus the total length for each codepage kind.
                        bool confirmDeepType = metadata.GetFlatStructFromDeepStruct(
                            rfcStructAttr.AbapName, out rfcSubFlds, out lengthDataTypeC, out lengthDataTypeN);
                        if (confirmDeepType)
                        {
                            rfcStruct.isRfcDeepStruct = true;
                            nElements = rfcSubFlds.Length;
                            // Unicode partners use the N length and the second length/offset of
                            // each sub-field; others use the C length and the first length/offset.
                            rfcStruct.length = conn.IsPartnerUnicodeSystem ? lengthDataTypeN : lengthDataTypeC;

                            rfcElements = new RFC_TYPE_ELEMENT[nElements];
                            for (int i = 0; i < nElements; ++i)
                            {
                                rfcElements[i].name = rfcSubFlds[i].AbapName;
                                rfcElements[i].type = rfcSubFlds[i].RfcType;
                                rfcElements[i].length = conn.IsPartnerUnicodeSystem ? rfcSubFlds[i].Length2 : rfcSubFlds[i].Length;
                                rfcElements[i].decimals = rfcSubFlds[i].Decimals;
                                rfcElements[i].offset = conn.IsPartnerUnicodeSystem ? rfcSubFlds[i].Offset2 : rfcSubFlds[i].Offset;
                            }
                        }
                        else
                        {
                            string errMessage = "Either ABAP structure " + rfcStructAttr.AbapName + " desn't exist or it is not a TYPE1 deep structure.";
                            throw new RfcMarshalException(errMessage);
                        }
                    }
                    else
                    {
                        // Properties come back sorted, so the elements are built in layout order.
                        PropertyInfo[] properties = RfcStructureUtil.GetTypeProperties(t);
                        // Sized to all properties, but nElements counts only properties that carry
                        // a field attribute. Slots past nElements stay default, and only nElements
                        // is passed on as the field count.
                        rfcElements = new RFC_TYPE_ELEMENT[properties.Length];
                        rfcStruct.length = conn.IsPartnerUnicodeSystem ? rfcStructAttr.Length2 : rfcStructAttr.Length;

                        for (int i = 0; i < properties.Length; i++)
                        {
                            RfcFieldAttribute rfcFieldAttr = RfcAttributeUtil.GetRfcFieldAttribute(conn, properties[i]);
                            if (rfcFieldAttr != null)
                            {
                                rfcElements[nElements].name = rfcFieldAttr.AbapName;
                                rfcElements[nElements].type = rfcFieldAttr.RfcType;
                                // Character and numeric fields take the attribute length for the
                                // partner's codepage, and binary numbers get fixed byte sizes.
                                // TIME and DATE double for Unicode: 6 characters become 12 bytes
                                // and 8 become 16. Any other type keeps the non-Unicode Length for
                                // both partners.
                                switch (rfcFieldAttr.RfcType)
                                {
                                    case RFCTYPE.RFCTYPE_CHAR:
                                        rfcElements[nElements].length = conn.IsPartnerUnicodeSystem ? rfcFieldAttr.Length2 : rfcFieldAttr.Length;
                                        break;
                                    case RFCTYPE.RFCTYPE_NUM:
                                        rfcElements[nElements].length = conn.IsPartnerUnicodeSystem ? rfcFieldAttr.Length2 : rfcFieldAttr.Length;
                                        break;
                                    case RFCTYPE.RFCTYPE_FLOAT:
                                        rfcElements[nElements].length = 8;
                                        break;
                                    case RFCTYPE.RFCTYPE_INT:
                                        rfcElements[nElements].length = 4;
                                        break;
                                    case RFCTYPE.RFCTYPE_INT2:
                                        rfcElements[nElements].length = 2;
                                        break;
                                    case RFCTYPE.RFCTYPE_INT1:
                                        rfcElements[nElements].length = 1;
                                        break;
                                    case RFCTYPE.RFCTYPE_TIME:
                                        rfcElements[nElements].length = conn.IsPartnerUnicodeSystem ? 12 : 6;
                                        break;
                                    case RFCTYPE.RFCTYPE_DATE:
                                        rfcElements[nElements].length = conn.IsPartnerUnicodeSystem ? 16 : 8;
                                        break;
                                    default:
                                        rfcElements[nElements].length = rfcFieldAttr.Length;
                                        break;
                                }
                                rfcElements[nElements].decimals = rfcFieldAttr.Decimals;
                                // Offsets are byte positions in a row buffer, so a Unicode partner
                                // uses the second offset set, which matches the doubled character
                                // widths.
                                rfcElements[nElements].offset = conn.IsPartnerUnicodeSystem ? rfcFieldAttr.Offset2 : rfcFieldAttr.Offset;

                                nElements++;
                            }
                        }

                        if (doStructureValidation)
                        {
                            // when we run RFC_READ_TABLE ourselves, DO NOT call this check, so that we surpress infinite recursion
                            RfcMetadata metaData = new RfcMetadata();
                            metaData.Connection = conn;
                            try
                            {
                                // Attributes adjusted to match the R/3 values. If an exception is thrown,  trace it.
                                nElements = metaData.GetStructureDescription(rfcStructAttr.AbapName, rfcElements, ref rfcStruct.length);
                            }
                            catch (Exception e)
                            {
                                NCoTrace.WriteError(e.Message);
                            }
                        }
                    }
                }
                finally
                {
                    // Restore the caller's validation setting, also when building the layout
                    // fails.
                    conn.bValidateRfcStructure = doStructureValidation;
                }

                // The element array and count are stored before installing, because the
                // marshalling methods read them from the cached info.
                rfcStruct.rfcFieldsDescription = rfcElements;
                rfcStruct.fldcnt = nElements;

                // Installs the layout in the native runtime and receives its handle through
                // typeHandle. On failure the native error is traced and thrown, and nothing is
                // cached, so the next call tries again. The validation flag has already been
                // restored by the finally block.
                RFC_RC ret = (RFC_RC)RfcApi.RfcInstallStructure(
                    rfcStruct.abapName, rfcElements, nElements, ref rfcStruct.typeHandle);
                if (ret != RFC_RC.RFC_OK)
                {
                    RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
                    RfcApi.RfcLastErrorEx(errorInfo);

                    RfcException excp = new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null, null));
                    NCoTrace.WriteError(excp.Message);
                    throw excp;
                }

                // Writes take the cache's own lock, while reads at the top of the method go
                // unlocked; a Hashtable allows many readers alongside one writer.
                lock (_rfcStructCache)
                    _rfcStructCache[conn.SystemID + t.FullName] = rfcStruct;
            }

            return rfcStruct;
        }

        /// <summary>
        /// t is the array type, and its element type decides the row layout. A new table is always
        /// created, so a null array yields an empty table handle that the caller owns.
        /// </summary>
        internal static int GetITabFromArray(SAPConnection conn, object arr, Type t, RfcStructInfo structInfo)
        {
            Type EleType = t.GetElementType();

            // Create an empty internal table.
            int itab = CreateITab(conn, EleType, structInfo);
            // A zero handle means the native table could not be created; the native error is
            // turned into an RfcException.
            if (itab == 0)
            {
                RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
                RfcApi.RfcLastErrorEx(errorInfo);

                RfcException excp = new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null, null));
                NCoTrace.WriteError(excp.Message);
                throw excp;
            }

            if (arr == null)
                return itab;

            PropertyInfo[] properties = RfcStructureUtil.GetTypeProperties(EleType);
            // The buffer is twice the record length plus two bytes, but only structInfo.length
            // bytes are copied into each row. For example, a length of 100 gives a 202-byte buffer
            // with 100 bytes copied per row. The buffer is reused and cleared for each row, so a
            // null element or field gives zeros, not the previous row's bytes.
            byte[] buf = new byte[structInfo.length * 2 + 2];
            Array ar = (Array)arr;

            try
            {
                foreach (object item in ar)
                {
                    // ItAppLine appends an empty line and returns its address. The marshalled
                    // bytes are copied into that line after they are built.
                    IntPtr ptBuf = new IntPtr(RfcApi.ItAppLine(itab));

                    Array.Clear(buf, 0, buf.Length);
                    RfcStructureUtil.ToRfcStructure(item, buf, EleType, conn.CodepageEncoding, conn.IsPartnerUnicodeSystem, properties, structInfo);

                    // Only the record length is copied, so the extra bytes of the buffer never
                    // reach the native line.
                    System.Runtime.InteropServices.Marshal.Copy(buf, 0, ptBuf, structInfo.length);
                }
            }
            catch
            {
                // A row that fails to marshal releases the table made here.
                RfcApi.ItDelete(itab);
                throw;
            }

            return itab;
        }

        /// <summary>
        /// Fills an existing table handle or creates one. A null list deletes any existing handle
        /// and returns 0, so the caller must replace its stored handle with the result. Any IList
        /// that is not a SAPTable is rejected.
        /// </summary>
        internal static int GetITabFromList(SAPConnection conn, object list, Type t, RfcStructInfo structInfo, int itab)
        {
            IList ilist = (IList)list;

            if (ilist == null)
            {
                if (itab != 0)
                    RfcApi.ItDelete(itab);
                return 0;
            }

            SAPTable sTab = list as SAPTable;
            if (sTab == null)
                throw new ArgumentException("not a valid SAPTable object", "list");

            // The element type comes from the SAPTable instance. A nonzero handle is reused after
            // ItFree empties it; a zero handle gets a new table, and if creation returns zero the
            // error path below runs.
            Type ElementType = sTab.GetElementType();
            // Create an empty internal table.
            if (itab == 0)
                itab = CreateITab(conn, ElementType, structInfo);
            else
                RfcApi.ItFree(itab); // destroy contents

            if (itab == 0)
            {
                RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
                RfcApi.RfcLastErrorEx(errorInfo);

                RfcException excp = new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null, null));
                NCoTrace.WriteError(excp.Message);
                throw excp;
            }

            // An empty list leaves the table empty but still returns a valid handle.
            if (ilist.Count == 0)
                return itab;

            PropertyInfo[] properties = RfcStructureUtil.GetTypeProperties(ElementType);
            foreach (object item in ilist)
            {
                IntPtr ptBuf = new IntPtr(RfcApi.ItAppLine(itab));
                // A new buffer per row starts zeroed, so null rows or fields leave zeros in that
                // line.
                byte[] buf = new byte[structInfo.length * 2 + 2];
                RfcStructureUtil.ToRfcStructure(item, buf, ElementType, conn.CodepageEncoding, conn.IsPartnerUnicodeSystem, properties, structInfo);
                System.Runtime.InteropServices.Marshal.Copy(buf, 0, ptBuf, structInfo.length);
            }

            return itab;
        }

        /// <param name="t">this must be the type of the internal table's row structure</param>
        internal static int CreateITab(SAPConnection conn, Type t, RfcStructInfo structInfo)
        {
            // A null structInfo means the row layout is looked up or built here, which may install
            // the structure as a side effect.
            if (structInfo == null)
                structInfo = RfcStructureUtil.GetRfcStructureInfo(conn, t);

            // Creates an empty table with rows of the structure's byte length. A zero result
            // signals failure, which every caller checks.
            return RfcApi.ItCreate(
                structInfo.abapName,
                structInfo.length,
                0,
                0);
        }

        /// <summary>
        /// Reuses the given list or creates one from t, and always clears it first. BeginInit and
        /// EndInit bracket the fill, and the finally block calls EndInit on the early empty return
        /// as well.
        /// </summary>
        internal static IList FillListWithITab(SAPConnection conn, object list, int itab, Type t, RfcStructInfo structInfo)
        {
            int retCnt = 0;

            IList ilist = (IList)list;
            if (ilist == null)
                ilist = (IList)Activator.CreateInstance(t);

            System.ComponentModel.ISupportInitialize supportInitIlist = ilist as System.ComponentModel.ISupportInitialize;
            if (supportInitIlist != null)
                supportInitIlist.BeginInit();

            try
            {
                ilist.Clear();

                Encoding encoding = conn.CodepageEncoding;
                // ItFill returns the number of lines. A zero handle leaves the count at 0, so the
                // result is an empty list.
                if (itab != 0)
                    retCnt = RfcApi.ItFill(itab);
                if (retCnt == 0)
                    return ilist;

                // t is the list type, so the row type is resolved from it before any layout
                // lookup.
                Type innerType = SAPTable.GetElementType(t);
                if (structInfo == null)
                    structInfo = RfcStructureUtil.GetRfcStructureInfo(conn, innerType);

                // Reading needs only the record length plus two spare bytes, whereas the write
                // path allocates twice the length.
                byte[] buf = new byte[structInfo.length + 2];

                PropertyInfo[] pis = RfcStructureUtil.GetTypeProperties(innerType);

                for (int idx = 0; idx < retCnt; ++idx)
                {
                    IntPtr ptBuf = RfcApi.ItGetLine(itab, idx + 1);
                    System.Runtime.InteropServices.Marshal.Copy(ptBuf, buf, 0, structInfo.length);
                    // The cast requires the row type to derive from SAPStructure; any other type
                    // throws InvalidCastException.
                    ilist.Add(
                        (SAPStructure)RfcStructureUtil.FromRfcStructure(buf, innerType, encoding, pis, structInfo));
                }
                return ilist;
            }
            finally
            {
                if (supportInitIlist != null)
                    supportInitIlist.EndInit();
            }
        }

        #region Marshalling methods
        /// <summary>
        /// Creates a new instance of t and sets its properties from the row bytes. A flat layout
        /// pairs property i with element i for fldcnt fields. A deep layout walks the properties
        /// and recurses into nested structures while eleIndex moves through the flat element list.
        /// For properties A (a field), B (a structure with two fields) and C (a field), A reads
        /// element 0, B's fields read 1 and 2, and C reads 3.
        /// </summary>
        internal static object FromRfcStructure(byte[] src, Type t, Encoding encoding, PropertyInfo[] propinfos, RfcStructInfo structInfo)
        {
            if (src == null)
                return null;

            object destObj = Activator.CreateInstance(t);

            int fldcnt = structInfo.fldcnt;
            int eleIndex = 0;
            RFC_TYPE_ELEMENT[] rfcelements = structInfo.rfcFieldsDescription;

            if (!structInfo.isRfcDeepStruct)
            {
                for (int i = 0; i < fldcnt; ++i)
                {
                    object destField = RfcMarshal.RfcFieldToNetField(src, rfcelements[eleIndex].offset,
                        rfcelements[eleIndex].type, encoding, rfcelements[eleIndex].length, rfcelements[eleIndex].decimals);
                    propinfos[i].SetValue(destObj, destField, null);
                    ++eleIndex;
                }
            }
            else
            {
                fldcnt = propinfos.Length;
                for (int i = 0; i < fldcnt; ++i)
                {
                    // Only a property whose direct base type is SAPStructure counts as nested; a
                    // type derived further down is read as a single field.
                    if (propinfos[i].PropertyType.BaseType == typeof(SAPStructure))
                    {
                        PropertyInfo[] innerpropinfos = RfcStructureUtil.GetTypeProperties(propinfos[i].PropertyType);
                        object objField = RfcFieldsToNetSubStructure(src, propinfos[i].PropertyType, encoding, innerpropinfos, rfcelements, ref eleIndex);
                        propinfos[i].SetValue(destObj, objField, null);
                    }
                    else
                    {
                        object destField = RfcMarshal.RfcFieldToNetField(src, rfcelements[eleIndex].offset,
                            rfcelements[eleIndex].type, encoding, rfcelements[eleIndex].length, rfcelements[eleIndex].decimals);
                        propinfos[i].SetValue(destObj, destField, null);
                        ++eleIndex;
                    }
                }
            }

            return destObj;
        }

        /// <summary>
        /// Builds one nested instance. j is shared by reference across the recursion and advances
        /// once per leaf field, so after the call it points at the first element past this
        /// sub-structure.
        /// </summary>
        internal static object RfcFieldsToNetSubStructure(byte[] src, Type t, Encoding encoding, PropertyInfo[] propinfos, RFC_TYPE_ELEMENT[] rfcelms, ref int j)
        {
            object objInner = Activator.CreateInstance(t);

            for (int i = 0; i < propinfos.Length; ++i)
            {
                if (propinfos[i].PropertyType.BaseType == typeof(SAPStructure))
                {
                    PropertyInfo[] innerpropinfos = RfcStructureUtil.GetTypeProperties(propinfos[i].PropertyType);
                    object objField = RfcFieldsToNetSubStructure(src, propinfos[i].PropertyType, encoding, innerpropinfos, rfcelms, ref j); // recursion
                    propinfos[i].SetValue(objInner, objField, null);
                }
                else
                {
                    object objField = RfcMarshal.RfcFieldToNetField(src, rfcelms[j].offset,
                                    rfcelms[j].type, encoding, rfcelms[j].length, rfcelms[j].decimals);
                    propinfos[i].SetValue(objInner, objField, null);
                    ++j;
                }
            }
            return objInner;
        }

        /// <summary>
        /// Writes obj's properties into dest at each element's offset and length. A null object
        /// leaves dest untouched, and the callers pass a zeroed buffer. Character widths are passed
        /// as 2 bytes for Unicode partners and 1 otherwise.
        /// </summary>
        internal static void ToRfcStructure(object obj, byte[] dest, Type t, Encoding encoding, bool isUnicode, PropertyInfo[] propinfos, RfcStructInfo structInfo)
        {
            if (obj == null)
                return;
            if (t == null)
                t = obj.GetType();

            int fldcnt = structInfo.fldcnt;

            RFC_TYPE_ELEMENT[] rfcelements = structInfo.rfcFieldsDescription;
            int charSize = isUnicode ? 2 : 1;

            if (!structInfo.isRfcDeepStruct)
            {
                for (int i = 0; i < fldcnt; ++i)
                {
                    RfcMarshal.NetFieldToRfcField(propinfos[i].GetValue(obj, null),
                            rfcelements[i].type, encoding, dest, rfcelements[i].offset, rfcelements[i].length, charSize, rfcelements[i].decimals);
                }
            }
            else
            {
                // j advances once per leaf, in the same order FromRfcStructure reads. Reading and
                // writing therefore map each flattened element to the same property.
                int j = 0;
                fldcnt = propinfos.Length;
                for (int i = 0; i < fldcnt; ++i)
                {
                    if (propinfos[i].PropertyType.BaseType == typeof(SAPStructure))
                    {
                        PropertyInfo[] innerpropinfos = RfcStructureUtil.GetTypeProperties(propinfos[i].PropertyType);
                        NetSubStructToRfcFields(propinfos[i].GetValue(obj, null), propinfos[i].PropertyType, encoding, dest, charSize,
                                                innerpropinfos, rfcelements, ref j);
                    }
                    else
                    {
                        RfcMarshal.NetFieldToRfcField(propinfos[i].GetValue(obj, null),
                            rfcelements[j].type, encoding, dest, rfcelements[j].offset, rfcelements[j].length, charSize, rfcelements[j].decimals);
                        ++j;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the leaf fields of one nested structure value and advances the shared element
        /// index j once per field, recursing for deeper nested structures.
        /// </summary>
        internal static void NetSubStructToRfcFields(object obj, Type t, Encoding encoding, byte[] dest, int charSize,
                                                     PropertyInfo[] propinfos, RFC_TYPE_ELEMENT[] rfcelms, ref int j)
        {
            for (int i = 0; i < propinfos.Length; ++i)
            {
                if (propinfos[i].PropertyType.BaseType == typeof(SAPStructure))
                {
                    PropertyInfo[] innerpropinfos = RfcStructureUtil.GetTypeProperties(propinfos[i].PropertyType);
                    NetSubStructToRfcFields(propinfos[i].GetValue(obj, null), propinfos[i].PropertyType, encoding, dest, charSize,
                                    innerpropinfos, rfcelms, ref j); // recursion
                }
                else
                {
                    RfcMarshal.NetFieldToRfcField(propinfos[i].GetValue(obj, null),
                        rfcelms[j].type, encoding, dest, rfcelms[j].offset, rfcelms[j].length, charSize, rfcelms[j].decimals);
                    ++j;
                }
            }
        }

        /// <summary>
        /// Returns the properties declared on t itself, public and non-public instance ones,
        /// without inherited members, ordered by their field attributes. The array is cached by
        /// type full name and returned to every caller as the same instance.
        /// </summary>
        internal static PropertyInfo[] GetTypeProperties(Type t)
        {
            PropertyInfo[] propertyInfos = (PropertyInfo[])_rfcStructurePropertyInfosCache[t.FullName];
            if (propertyInfos != null)
                return propertyInfos;

            // The lock is on the shared cache, which takes one writer at a time. Two threads can
            // still both miss the cache and build the entry; the later write replaces the earlier
            // one with an equivalent array.
            lock (_rfcStructurePropertyInfosCache)
            {
                // Attributes are read with a null connection, so the ordering does not depend on
                // any particular system.
                propertyInfos = t.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                RfcFieldAttribute[] rfcFields = new RfcFieldAttribute[propertyInfos.Length];
                for (int i = 0; i < rfcFields.Length; ++i)
                    rfcFields[i] = RfcAttributeUtil.GetRfcFieldAttribute(null, propertyInfos[i]);
                // Sort orders the attribute array and applies the same reordering to the property
                // array. If B is declared before A but the comparer puts A's attribute first, the
                // result is A then B, whatever the declaration order.
                Array.Sort(rfcFields, propertyInfos, _rfcFieldComparer); // sort array by offset
                _rfcStructurePropertyInfosCache[t.FullName] = propertyInfos;
            }

            return propertyInfos;
        }
        #endregion
    }
}
