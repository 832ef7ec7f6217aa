// Dictionary.cs - part of the stand-in for the backend system (stubs/backend), written for this
// project's tests: its data dictionary and DDIF_FIELDINFO_GET. TABNAME in; X030L_WA (TABNAME,
// TABLEN as a 4-byte big-endian number, FLDCNT), DFIES_TAB (the direct components: a nested
// structure is one row with COMPTYPE 'S' and its type in ROLLNAME), FIXED_VALUES (empty: no
// domain here has fixed values) and LINES_DESCR (XMLDATA: a row per nested structure type, its
// FIELDS as rows) out. Layouts are those of the backend's code page: each field aligned to its
// size (FLOAT 8, INT 4, INT2 2, and in Unicode characters 2), the structure to its largest.
using System;
using System.Collections.Generic;
using System.Text;

namespace Backend
{
    static class Dictionary
    {
        // field: name, ABAP type (C N D T P X F I s b, or S for a nested structure), characters or
        // bytes (the nested type's name for S), decimals
        static readonly Dictionary<string, object[][]> types = new Dictionary<string, object[][]>(StringComparer.OrdinalIgnoreCase)
        {
            { "RFCTEST", new[] { F("RFCFLOAT", "F", 8), F("RFCCHAR4", "C", 4), F("RFCINT4", "I", 4), F("RFCINT2", "s", 2),
                F("RFCINT1", "b", 1), F("RFCNUM", "N", 10), F("RFCDATE", "D", 8), F("RFCTIME", "T", 6), F("RFCBCD", "P", 8, 2),
                F("RFCBYTE", "X", 4), F("RFCCHAR30", "C", 30) } },
            { "BAPIRETURN", new[] { F("TYPE", "C", 1), F("CODE", "C", 5), F("MESSAGE", "C", 220) } },
            { "RFCINNER", new[] { F("CODE", "C", 4), F("AMOUNT", "I", 4) } },
            { "RFCDEEP", new[] { F("NAME", "C", 10), F("INNER", "S", "RFCINNER"), F("COUNT", "s", 2) } },
        };

        static object[] F(string name, string type, object len, int dec = 0) { return new object[] { name, type, len, dec }; }

        static bool Unicode { get { return Program.CodePage == "4103"; } }

        /// <summary>Byte length and alignment of a field; a nested structure's from its own layout.</summary>
        static int Size(object[] f, out int align)
        {
            string t = (string)f[1];
            if (t == "S") { List<V> rows; return Layout((string)f[2], out align, out rows); }
            align = t == "F" ? 8 : t == "I" ? 4 : t == "s" ? 2 : "CNDT".Contains(t) && Unicode ? 2 : 1;
            return "CNDT".Contains(t) && Unicode ? 2 * (int)f[2] : (int)f[2];
        }

        /// <summary>The DFIES rows of a type's components; returns its byte length.</summary>
        static int Layout(string type, out int maxAlign, out List<V> rows)
        {
            object[][] fields;
            if (!types.TryGetValue(type, out fields)) throw Fail.Abap("NOT_FOUND", "Type " + type + " is not in the dictionary");
            rows = new List<V>();
            int off = 0, pos = 1;
            maxAlign = 1;
            foreach (object[] f in fields)
            {
                int align, size = Size(f, out align);
                off = (off + align - 1) / align * align;
                maxAlign = Math.Max(maxAlign, align);
                bool nested = (string)f[1] == "S";
                Rec r = new Rec();
                r["TABNAME"] = V.Char(type.ToUpperInvariant());
                r["FIELDNAME"] = V.Char((string)f[0]);
                r["LFIELDNAME"] = V.Char((string)f[0]);
                r["POSITION"] = V.Char((pos++).ToString());
                r["OFFSET"] = V.Char(off.ToString());
                r["INTLEN"] = V.Char(size.ToString());
                r["LENG"] = V.Char(nested ? size.ToString() : f[2].ToString());
                r["DECIMALS"] = V.Char(f[3].ToString());
                r["INTTYPE"] = V.Char(nested ? "u" : (string)f[1]);
                r["COMPTYPE"] = V.Char(nested ? "S" : "E");
                r["ROLLNAME"] = V.Char(nested ? (string)f[2] : "");
                rows.Add(V.Struct(r));
                off += size;
            }
            return (off + maxAlign - 1) / maxAlign * maxAlign;
        }

        public static void FieldInfoGet(Session s, Rec i, Rec o)
        {
            string name = i.Str("TABNAME");
            int align;
            List<V> rows;
            int length = Layout(name, out align, out rows);

            Rec x030l = new Rec();
            x030l["TABNAME"] = V.Char(name.ToUpperInvariant());
            x030l["TABLEN"] = new V(V.BYTE, new byte[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length });
            x030l["FLDCNT"] = new V(V.BYTE, new byte[] { (byte)(rows.Count >> 8), (byte)rows.Count });
            o["X030L_WA"] = V.Struct(x030l);
            o["DFIES_TAB"] = V.Table(rows);
            o["FIXED_VALUES"] = V.Table(new List<V>());

            StringBuilder xml = new StringBuilder("<LINES_DESCR xmlns:rfc=\"urn:sap-com:document:sap:rfc:functions\">");
            List<string> nestedTypes = new List<string>();
            Nested(name, nestedTypes);
            foreach (string t in nestedTypes)
            {
                List<V> fields;
                Layout(t, out align, out fields);
                xml.Append("<item><rfc:TYPENAME>").Append(t).Append("</rfc:TYPENAME><rfc:TYPEKIND>S</rfc:TYPEKIND><rfc:FIELDS>");
                foreach (V f in fields)
                {
                    xml.Append("<item>");
                    foreach (KeyValuePair<string, V> p in f.AsRec) xml.Append("<rfc:").Append(p.Key).Append('>').Append(p.Value.Text).Append("</rfc:").Append(p.Key).Append('>');
                    xml.Append("</item>");
                }
                xml.Append("</rfc:FIELDS></item>");
            }
            o["LINES_DESCR"] = new V(28, xml.Append("</LINES_DESCR>").ToString());
        }

        static void Nested(string type, List<string> found)
        {
            foreach (object[] f in types[type])
                if ((string)f[1] == "S" && !found.Contains((string)f[2]))
                {
                    found.Add((string)f[2]);
                    Nested((string)f[2], found);
                }
        }
    }
}
