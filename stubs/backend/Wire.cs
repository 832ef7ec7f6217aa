// Wire.cs - part of the stand-in for the backend system (stubs/backend), written for this
// project's tests: the framing it shares with the stand-in RFC library (stubs/librfc32).
// Frame: i32 length | u8 kind | body. String: i32 length + UTF-8. Value: u8 tag | i32 length |
// payload (text as UTF-8, BYTE/XSTRING raw, INT* as i32, FLOAT as f64, 17 = field list,
// 5 = i32 count + row values). Field list: i32 count + (string name, value)*.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Backend
{
    /// <summary>A value with its type tag (an RFCTYPE code); O is string, int, double, byte[], Rec or List&lt;V&gt;.</summary>
    class V
    {
        public const byte CHAR = 0, BCD = 2, BYTE = 4, ITAB = 5, NUM = 6, FLOAT = 7, INT = 8, STRUCT = 17, STRING = 29, XSTRING = 30;
        public byte Tag;
        public object O;
        public V(byte tag, object o) { Tag = tag; O = o; }
        public static V Char(string s) { return new V(CHAR, s ?? ""); }
        public static V Struct(Rec r) { return new V(STRUCT, r); }
        public static V Table(List<V> rows) { return new V(ITAB, rows); }

        public string Text
        {
            get
            {
                if (O is string) return (string)O;
                if (O is int) return ((int)O).ToString();
                if (O is double) return ((double)O).ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                if (O is byte[]) return BitConverter.ToString((byte[])O).Replace("-", "");
                return "";
            }
        }
        public Rec AsRec { get { return O as Rec ?? new Rec(); } }
        public List<V> Rows { get { return O as List<V> ?? new List<V>(); } }
    }

    /// <summary>Fields by name (case-insensitive), kept in the order they were added.</summary>
    class Rec : Dictionary<string, V>
    {
        public Rec() : base(StringComparer.OrdinalIgnoreCase) { }
        public V Get(string name) { V v; return TryGetValue(name, out v) ? v : null; }
        public string Str(string name) { V v = Get(name); return v == null ? "" : v.Text; }
        public byte[] Bytes(string name) { V v = Get(name); return v == null ? new byte[0] : v.O as byte[] ?? Encoding.UTF8.GetBytes(v.Text); }
        public List<V> Table(string name) { V v = Get(name); return v == null ? new List<V>() : new List<V>(v.Rows); }
    }

    /// <summary>An error sent back as an 'X' frame: group (RFC_ERROR_GROUP), key, message.</summary>
    class Fail : Exception
    {
        public int Group;
        public string Key;
        public Fail(int group, string key, string message) : base(message) { Group = group; Key = key; }
        public static Fail Abap(string key, string message) { return new Fail(105, key, message); }
    }

    static class Wire
    {
        public static byte[] ReadFrame(Stream s)
        {
            byte[] h = ReadN(s, 4);
            if (h == null) return null;
            int n = BitConverter.ToInt32(h, 0);
            return n < 1 || n > (1 << 30) ? null : ReadN(s, n);
        }

        static byte[] ReadN(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int k = 0; k < n;)
            {
                int r;
                try { r = s.Read(b, k, n - k); } catch (IOException) { return null; } catch (ObjectDisposedException) { return null; }
                if (r <= 0) return null;
                k += r;
            }
            return b;
        }

        public static void WriteFrame(Stream s, byte[] body)
        {
            byte[] all = new byte[body.Length + 4];
            BitConverter.GetBytes(body.Length).CopyTo(all, 0);
            body.CopyTo(all, 4);
            s.Write(all, 0, all.Length);
            s.Flush();
        }

        public static byte[] Msg(char kind, Action<BinaryWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)kind);
            if (body != null) body(w);
            w.Flush();
            return ms.ToArray();
        }

        public static byte[] Result(Rec r) { return Msg('R', w => WriteRec(w, r)); }

        public static byte[] Error(int group, string key, string message)
        {
            return Msg('X', w => { w.Write(group); WriteStr(w, key); WriteStr(w, message); });
        }

        public static string ReadStr(BinaryReader r) { int n = r.ReadInt32(); return Encoding.UTF8.GetString(r.ReadBytes(n)); }
        public static void WriteStr(BinaryWriter w, string s) { byte[] b = Encoding.UTF8.GetBytes(s ?? ""); w.Write(b.Length); w.Write(b); }

        public static V ReadVal(BinaryReader r)
        {
            byte tag = r.ReadByte();
            byte[] p = r.ReadBytes(r.ReadInt32());
            switch (tag)
            {
                case V.BYTE: case V.XSTRING: return new V(tag, p);
                case V.FLOAT: return new V(tag, p.Length == 8 ? BitConverter.ToDouble(p, 0) : 0.0);
                // Tags 9 and 10 are INT2 and INT1; here they travel as four bytes like INT,
                // whereas the RFC library keeps them two and one byte wide.
                case V.INT: case 9: case 10: return new V(tag, p.Length == 4 ? BitConverter.ToInt32(p, 0) : 0);
                case V.STRUCT: return new V(tag, ReadRec(new BinaryReader(new MemoryStream(p))));
                case V.ITAB:
                    {
                        BinaryReader br = new BinaryReader(new MemoryStream(p));
                        int n = br.ReadInt32();
                        List<V> rows = new List<V>(n);
                        for (int i = 0; i < n; i++) rows.Add(ReadVal(br));
                        return new V(tag, rows);
                    }
                default: return new V(tag, Encoding.UTF8.GetString(p));
            }
        }

        public static Rec ReadRec(BinaryReader r)
        {
            Rec rec = new Rec();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++) { string k = ReadStr(r); rec[k] = ReadVal(r); }
            return rec;
        }

        public static void WriteVal(BinaryWriter w, V v)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            object o = v.O;
            if (o is string) bw.Write(Encoding.UTF8.GetBytes((string)o));
            else if (o is int) bw.Write((int)o);
            else if (o is double) bw.Write((double)o);
            else if (o is byte[]) bw.Write((byte[])o);
            else if (o is Rec) WriteRec(bw, (Rec)o);
            else if (o is List<V>) { List<V> l = (List<V>)o; bw.Write(l.Count); foreach (V x in l) WriteVal(bw, x); }
            bw.Flush();
            w.Write(v.Tag);
            w.Write((int)ms.Length);
            w.Write(ms.ToArray());
        }

        public static void WriteRec(BinaryWriter w, Rec r)
        {
            w.Write(r.Count);
            foreach (KeyValuePair<string, V> kv in r) { WriteStr(w, kv.Key); WriteVal(w, kv.Value); }
        }
    }
}
