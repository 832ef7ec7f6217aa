/*
 * Reads structure layouts from the partner's data dictionary through DDIF_FIELDINFO_GET and turns
 * them into layout data for marshalling. GetStructureDescription copies offsets, lengths and
 * decimals into existing type elements by field name and decodes the total byte length.
 * GetFlatStructFromDeepStruct instead builds a new flat field list. Flatten walks the dictionary
 * fields recursively for it, carrying two running offsets and two alignments side by side: one for
 * the single-byte layout and one for the Unicode layout. Each remote lookup goes through
 * GetFieldInfo and uses whatever Connection holds at the time of the call.
 */
using System;
using System.Collections;

namespace SAP.Connector.Rfc
{
    /// <summary>
    /// One field of a deep structure's flat layout: Length and Offset for a single-byte partner,
    /// Length2 and Offset2 for a Unicode one.
    /// </summary>
    public class RfcSubFieldAttribute : RfcFieldAttribute
    {
    }

    /// <summary>
    /// Reads structure layouts from the partner's dictionary with DDIF_FIELDINFO_GET.
    /// </summary>
    internal class RfcMetadata
    {
        private SAPConnection connection;

        public SAPConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        private class DictionaryClient : SAPClient
        {
            [RfcMethod(AbapName = "DDIF_FIELDINFO_GET")]
            public void DdifFieldinfoGet(
                [RfcParameter(AbapName = "TABNAME", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 30, Length2 = 60)] string tabname,
                [RfcParameter(AbapName = "X030L_WA", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out X030L x030l,
                [RfcParameter(AbapName = "DFIES_TAB", RfcType = RFCTYPE.TABLE, Direction = RFCINOUT.OUT)] ref DDFIELDS dfiesTab)
            {
                // The table goes in with the name and comes back filled; results[0] is the X030L
                // header and results[1] is the field table.
                object[] results = SAPInvoke("DdifFieldinfoGet", new object[] { tabname, dfiesTab });
                x030l = (X030L)results[0];
                dfiesTab = (DDFIELDS)results[1];
            }
        }

        private DDFIELDS GetFieldInfo(string abapName, out X030L x030l)
        {
            // A new client is made for each lookup, so Flatten makes one remote call per nested
            // structure it meets.
            DictionaryClient client = new DictionaryClient();
            client.Connection = connection;
            DDFIELDS fields = new DDFIELDS();
            client.DdifFieldinfoGet(abapName, out x030l, ref fields);
            return fields;
        }

        /// <summary>
        /// Puts the partner's offsets, lengths and decimals into the elements of the same name, and
        /// its byte length (X030L's TABLEN, a 4-byte big-endian number) into length. Returns the
        /// number of elements.
        /// </summary>
        public int GetStructureDescription(string abapName, RFC_TYPE_ELEMENT[] elements, ref int length)
        {
            X030L x030l;
            DDFIELDS fields = GetFieldInfo(abapName, out x030l);

            // Counting stops at the array end or at the first element with a null name, so any
            // elements after a null name are ignored.
            int count = 0;
            while (count < elements.Length && elements[count].name != null)
                count++;
            foreach (DFIES field in fields)
            {
                for (int i = 0; i < count; i++)
                {
                    // The match ignores case. Dictionary fields with no matching element are
                    // skipped, and if several elements share a name, all of them get the values.
                    if (string.Compare(elements[i].name, field.Fieldname, true) == 0)
                    {
                        elements[i].offset = int.Parse(field.Offset);
                        elements[i].length = int.Parse(field.Intlen);
                        elements[i].decimals = int.Parse(field.Decimals);
                    }
                }
            }
            byte[] tablen = x030l.Tablen;
            // For example, TABLEN bytes {0, 0, 1, 4} give 260.
            length = (tablen[0] << 24) | (tablen[1] << 16) | (tablen[2] << 8) | tablen[3];
            return count;
        }

        /// <summary>
        /// The flat layout of a structure whose components nest other structures: its own fields
        /// (DFIES_TAB) with each nested one (COMPTYPE 'S', type in ROLLNAME) replaced by the fields
        /// of that type, read the same way. Each field is aligned to its size (FLOAT 8, INT 4,
        /// INT2 2, and in the Unicode layout characters 2), a nested structure and the whole to
        /// their strictest component. False when the partner doesn't know it.
        /// </summary>
        public bool GetFlatStructFromDeepStruct(string abapName, out RfcSubFieldAttribute[] fields,
            out int lengthDataTypeC, out int lengthDataTypeN)
        {
            fields = null;
            lengthDataTypeC = lengthDataTypeN = 0;
            X030L x030l;
            DDFIELDS top;
            try
            {
                top = GetFieldInfo(abapName, out x030l);
            }
            catch (RfcAbapException e)
            {
                NCoTrace.WriteError(e.Message);
                return false;
            }
            if (top.Count == 0)
                return false;

            ArrayList flat = new ArrayList();
            // Alignments start at 1, so Align never divides by zero and an empty nesting adds no
            // padding.
            int alignC = 1, alignN = 1;
            Flatten(top, flat, ref lengthDataTypeC, ref lengthDataTypeN, ref alignC, ref alignN);
            // The totals are padded to the strictest alignment. For example, CHAR 3 then INT gives
            // offC 3, aligned to 4, plus 4 is 8; with alignC 4 that stays 8.
            lengthDataTypeC = Align(lengthDataTypeC, alignC);
            lengthDataTypeN = Align(lengthDataTypeN, alignN);
            fields = (RfcSubFieldAttribute[])flat.ToArray(typeof(RfcSubFieldAttribute));
            return true;
        }

        private void Flatten(DDFIELDS fields, ArrayList flat, ref int offC, ref int offN, ref int alignC, ref int alignN)
        {
            foreach (DFIES field in fields)
            {
                if (field.Comptype == "S")
                {
                    X030L nested;
                    ArrayList inner = new ArrayList();
                    int lenC = 0, lenN = 0, innerC = 1, innerN = 1;
                    // The nested type is laid out on its own from offset 0 and then shifted as a
                    // block. For example, with offC 3, innerC 4 and lenC 6: offC becomes 4, the
                    // parts move by 4, and offC ends at 4 + 8 = 12.
                    Flatten(GetFieldInfo(field.Rollname, out nested), inner, ref lenC, ref lenN, ref innerC, ref innerN);
                    offC = Align(offC, innerC);
                    offN = Align(offN, innerN);
                    foreach (RfcSubFieldAttribute part in inner)
                    {
                        part.Offset += offC;
                        part.Offset2 += offN;
                        flat.Add(part);
                    }
                    offC += Align(lenC, innerC);
                    offN += Align(lenN, innerN);
                    alignC = Math.Max(alignC, innerC);
                    alignN = Math.Max(alignN, innerN);
                    continue;
                }

                RfcSubFieldAttribute sub = new RfcSubFieldAttribute();
                sub.AbapName = field.Fieldname;
                sub.Decimals = int.Parse(field.Decimals);
                // Leng counts characters for the text types; packed and raw fields use the byte
                // length Intlen instead, and the fixed numeric types set their own size.
                int chars = int.Parse(field.Leng);
                int align = 1;
                switch (field.Inttype)
                {
                    case "C": sub.RfcType = RFCTYPE.CHAR; break;
                    case "N": sub.RfcType = RFCTYPE.NUM; break;
                    case "D": sub.RfcType = RFCTYPE.DATE; break;
                    case "T": sub.RfcType = RFCTYPE.TIME; break;
                    case "P": sub.RfcType = RFCTYPE.BCD; chars = int.Parse(field.Intlen); break;
                    case "X": sub.RfcType = RFCTYPE.BYTE; chars = int.Parse(field.Intlen); break;
                    case "F": sub.RfcType = RFCTYPE.FLOAT; chars = align = 8; break;
                    case "I": sub.RfcType = RFCTYPE.INT; chars = align = 4; break;
                    case "s": sub.RfcType = RFCTYPE.INT2; chars = align = 2; break;
                    case "b": sub.RfcType = RFCTYPE.INT1; chars = 1; break;
                    // This exception passes through GetFlatStructFromDeepStruct, which catches
                    // only RfcAbapException.
                    default: throw new RfcMarshalException("Field " + field.Fieldname + " has unsupported type " + field.Inttype + ".");
                }
                bool isText = sub.RfcType == RFCTYPE.CHAR || sub.RfcType == RFCTYPE.NUM
                    || sub.RfcType == RFCTYPE.DATE || sub.RfcType == RFCTYPE.TIME;
                sub.Length = chars;
                // Text types take two bytes per character in the Unicode layout and align to 2
                // there. For example, CHAR 5 at offC 3 and offN 7 gets Offset 3 and Offset2 8,
                // leaving offC 8 and offN 18.
                sub.Length2 = isText ? chars * 2 : chars;
                sub.Offset = offC = Align(offC, align);
                sub.Offset2 = offN = Align(offN, isText ? 2 : align);
                offC += sub.Length;
                offN += sub.Length2;
                alignC = Math.Max(alignC, align);
                alignN = Math.Max(alignN, isText ? 2 : align);
                flat.Add(sub);
            }
        }

        private static int Align(int offset, int align)
        {
            // Rounds up to the next multiple of align, which must be positive: Align(5, 4) is 8,
            // and Align(8, 4) stays 8.
            return (offset + align - 1) / align * align;
        }
    }
}
