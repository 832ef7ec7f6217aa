// Backend.cs - a stand-in for the backend system (application server and gateway on one port),
// written for this project's tests; not the vendor's system. It speaks the framing of the
// stand-in RFC library (stubs/librfc32, see Wire.cs).
// mono Backend.exe --sysnr 00 [--http 8000] --user DEMO:secret [--user ...] [--out DIR] [--unicode] [--sysid SID] [--verbose]
// System id BCK, or BCU with --unicode (callers cache layouts per system id). Prints
// "listening on 33nn" when ready; --verbose logs logons and transactions to stdout too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Backend
{
    /// <summary>A logon session on one connection.</summary>
    class Session
    {
        public Stream S;
        public string User, Client, Lang;
        public int No;
        public int Calls;               // STFC_CONNECTION calls in this context; RfcCleanupContext resets it
        public string Tid;              // the TID of the tRFC/qRFC being run, else null
        public string Queue;            // the queue of the qRFC being run, else null

        /// <summary>Calls a function back on the caller while a call of the caller runs.</summary>
        public Rec CallBack(string function, Rec input)
        {
            Wire.WriteFrame(S, Wire.Msg('C', w => { Wire.WriteStr(w, function); Wire.WriteRec(w, input); }));
            byte[] f = Wire.ReadFrame(S);
            if (f == null) throw new IOException("caller closed the connection during a callback");
            BinaryReader r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
            if (f[0] == 'R') return Wire.ReadRec(r);
            if (f[0] == 'X') { int g = r.ReadInt32(); string key = Wire.ReadStr(r); throw new Fail(g, key, Wire.ReadStr(r)); }
            throw new Fail(107, "RFC_ERROR_PROTOCOL", "unexpected answer to a callback");
        }
    }

    static class Program
    {
        public static string SysNr = "00", CodePage = "1100", SysId = null, OutDir = null, Host = "localhost";
        public static int HttpPort = 0;
        public static bool Verbose;
        public static void Log(string format, params object[] args) { if (Verbose) lock (Users) Console.WriteLine(format, args); }
        public static readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static int sessions;
        public static int NextSession() { return Interlocked.Increment(ref sessions); }
        static readonly byte[] secret = new byte[32];

        static int Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--sysnr": SysNr = v.PadLeft(2, '0'); i++; break;
                    case "--http": HttpPort = int.Parse(v); i++; break;
                    case "--user": { int c = v.IndexOf(':'); Users[c < 0 ? v : v.Substring(0, c)] = c < 0 ? "" : v.Substring(c + 1); i++; break; }
                    case "--out": OutDir = v; i++; break;
                    case "--unicode": CodePage = "4103"; break;
                    case "--verbose": Verbose = true; break;
                    case "--sysid": SysId = v; i++; break;
                    default: Console.Error.WriteLine("unknown option " + a); return 2;
                }
            }
            if (SysId == null) SysId = CodePage == "4103" ? "BCU" : "BCK";
            if (OutDir != null) Directory.CreateDirectory(OutDir);
            if (HttpPort != 0) Soap.Start(HttpPort);
            try { Host = Dns.GetHostName(); } catch (Exception) { }
            RandomNumberGenerator.Create().GetBytes(secret);
            int port = 3300 + int.Parse(SysNr);
            TcpListener l = new TcpListener(IPAddress.Any, port);
            l.Start();
            Console.WriteLine("listening on " + port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient tc = l.AcceptTcpClient();
                tc.NoDelay = true;
                new Thread(() => Serve(tc)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient tc)
        {
            Stream s = tc.GetStream();
            bool keep = false;
            try
            {
                byte[] f = Wire.ReadFrame(s);
                if (f == null) return;
                Rec kv = Wire.ReadRec(new BinaryReader(new MemoryStream(f, 1, f.Length - 1)));
                if (f[0] == 'G')
                {
                    Wire.WriteFrame(s, Accepted(SysId, null, null));
                    Gateway.Register(kv.Str("PROGID"), tc);
                    keep = true;
                    return;
                }
                if (f[0] != 'L') return;
                if (kv.Str("TPNAME") != "") { Gateway.Route(kv.Str("TPNAME"), s); return; }
                Session ss = Logon(kv);
                ss.S = s;
                bool sso = kv.Str("GETSSO2") == "1" || kv.Str("GETSSO") == "1";
                Wire.WriteFrame(s, Accepted(SysId, ss, sso ? MakeTicket(ss) : null));
                Loop(ss);
            }
            catch (Fail e) { try { Wire.WriteFrame(s, Wire.Error(e.Group, e.Key, e.Message)); } catch (Exception) { } }
            catch (IOException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally { if (!keep) tc.Close(); }
        }

        public static byte[] Accepted(string sysid, Session ss, string ticket)
        {
            Rec a = new Rec();
            a["SYSID"] = V.Char(sysid);
            a["HOST"] = V.Char(Host);
            a["SYSNR"] = V.Char(SysNr);
            a["CODEPAGE"] = V.Char(CodePage);
            // Release 700 and kernel 721 are fixed for every logon here, whereas a real system
            // reports the release and kernel it actually runs.
            a["REL"] = V.Char("700");
            a["KERNEL"] = V.Char("721");
            if (ss != null) a["SESSION"] = V.Char(ss.No.ToString());
            if (ticket != null) a["TICKET"] = V.Char(ticket);
            return Wire.Msg('A', w => Wire.WriteRec(w, a));
        }

        static Session Logon(Rec kv)
        {
            string user = kv.Str("USER").ToUpperInvariant(), ticket = kv.Str("MYSAPSSO2"), pw;
            if (ticket != "")
            {
                user = CheckTicket(ticket);
                if (user == null) throw new Fail(103, "RFC_ERROR_LOGON_FAILURE", "SSO ticket is not valid");
            }
            else if (!Users.TryGetValue(user, out pw) || pw != kv.Str("PASSWD"))
                throw new Fail(103, "RFC_ERROR_LOGON_FAILURE", "Name or password is incorrect (repeat logon)");
            Session ss = new Session();
            ss.User = user;
            ss.Client = kv.Str("CLIENT") == "" ? "000" : kv.Str("CLIENT");
            ss.Lang = kv.Str("LANG") == "" ? "EN" : kv.Str("LANG").ToUpperInvariant();
            ss.No = Interlocked.Increment(ref sessions);
            Program.Log("logon {0} client {1} session {2}", ss.User, ss.Client, ss.No);
            return ss;
        }

        // ticket: hex(USER|CLIENT|ticks) "." hex(HMAC-SHA256 of it with this process's secret)
        static string MakeTicket(Session ss)
        {
            // The ticket is signed with an HMAC keyed by a secret drawn at start-up, so only this
            // process accepts it. Real logon tickets are signed with the issuing system's
            // certificate.
            byte[] p = Encoding.UTF8.GetBytes(ss.User + "|" + ss.Client + "|" + DateTime.UtcNow.Ticks);
            return Hex(p) + "." + Hex(new HMACSHA256(secret).ComputeHash(p));
        }

        static string CheckTicket(string t)
        {
            try
            {
                string[] parts = t.Split('.');
                byte[] p = Unhex(parts[0]);
                // Only the user name is taken from a valid ticket; the client and the time in it
                // are never checked, so tickets here do not expire, unlike real logon tickets,
                // which carry a validity period.
                if (parts.Length != 2 || Hex(new HMACSHA256(secret).ComputeHash(p)) != parts[1]) return null;
                return Encoding.UTF8.GetString(p).Split('|')[0];
            }
            catch (Exception) { return null; }
        }

        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
        static byte[] Unhex(string s)
        {
            byte[] b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
            return b;
        }

        /// <summary>Serves a logged-on connection until the caller closes it.</summary>
        static void Loop(Session ss)
        {
            while (true)
            {
                byte[] f = Wire.ReadFrame(ss.S);
                if (f == null) return;
                BinaryReader r = new BinaryReader(new MemoryStream(f, 1, f.Length - 1));
                byte[] reply;
                try
                {
                    switch ((char)f[0])
                    {
                        case 'C':
                            {
                                string fn = Wire.ReadStr(r);
                                reply = Wire.Result(Functions.Run(ss, fn, Wire.ReadRec(r)));
                                break;
                            }
                        case 'T':
                        case 'q':
                            {
                                string tid = Wire.ReadStr(r), queue = null;
                                int qcount = 0;
                                if (f[0] == 'q') { queue = Wire.ReadStr(r); qcount = r.ReadInt32(); }
                                string fn = Wire.ReadStr(r);
                                Transactions.Run(ss, tid, queue, qcount, fn, Wire.ReadRec(r));
                                reply = Wire.Result(new Rec());
                                break;
                            }
                        case 'F':
                            Transactions.Confirm(Wire.ReadStr(r));
                            reply = Wire.Result(new Rec());
                            break;
                        case 'K':
                            ss.Calls = 0;
                            reply = Wire.Result(new Rec());
                            break;
                        default:
                            reply = Wire.Error(107, "RFC_ERROR_PROTOCOL", "unexpected frame " + (char)f[0]);
                            break;
                    }
                }
                catch (Fail e) { reply = Wire.Error(e.Group, e.Key, e.Message); }
                catch (IOException) { return; }
                catch (Exception e) { reply = Wire.Error(104, "SYSTEM_FAILURE", e.GetType().Name + ": " + e.Message); }
                Wire.WriteFrame(ss.S, reply);
            }
        }
    }

    /// <summary>
    /// tRFC/qRFC: each TID runs once; a confirmed TID is forgotten. A qRFC call runs in the order
    /// of its queue's counter (1, 2, ...): a call that comes before its predecessors waits in the
    /// queue and runs when they have run.
    /// </summary>
    static class Transactions
    {
        class Luw { public string Tid, Fn; public Rec Input; }
        static readonly Dictionary<string, string> done = new Dictionary<string, string>();
        static readonly Dictionary<string, int> next = new Dictionary<string, int>();
        static readonly Dictionary<string, SortedList<int, Luw>> waiting = new Dictionary<string, SortedList<int, Luw>>();
        static readonly object runLock = new object();

        public static void Run(Session ss, string tid, string queue, int qcount, string fn, Rec input)
        {
            lock (runLock)          // one at a time, so calls run in the order they arrive
            {
                lock (done) if (done.ContainsKey(tid)) { Program.Log("tRFC {0} {1}: executed before, skipped", tid, fn); return; }
                if (queue == null) { Execute(ss, tid, null, fn, input); return; }

                SortedList<int, Luw> q;
                if (!waiting.TryGetValue(queue, out q)) { waiting[queue] = q = new SortedList<int, Luw>(); next[queue] = 1; }
                q[qcount] = new Luw { Tid = tid, Fn = fn, Input = input };
                Program.Log("qRFC {0} {1}: queued in {2} ({3})", tid, fn, queue, qcount);
                while (q.Count > 0 && q.Keys[0] <= next[queue])
                {
                    Luw luw = q.Values[0];
                    q.RemoveAt(0);
                    next[queue] = next[queue] + 1;
                    Execute(ss, luw.Tid, queue, luw.Fn, luw.Input);
                }
            }
        }

        static void Execute(Session ss, string tid, string queue, string fn, Rec input)
        {
            ss.Tid = tid;
            ss.Queue = queue;
            try { Functions.Run(ss, fn, input); }
            finally { ss.Tid = null; ss.Queue = null; }
            lock (done) done[tid] = fn;
            Program.Log("tRFC {0} {1}: executed", tid, fn);
        }

        public static void Confirm(string tid)
        {
            lock (done) done.Remove(tid);
            Program.Log("tRFC {0}: confirmed", tid);
        }
    }

    /// <summary>Registered servers by program id; a client naming TPNAME is relayed to a free one.</summary>
    static class Gateway
    {
        class Reg { public string ProgId; public TcpClient Tc; public Stream S; public bool Busy; }
        static readonly List<Reg> regs = new List<Reg>();

        public static void Register(string progId, TcpClient tc)
        {
            lock (regs) regs.Add(new Reg { ProgId = progId, Tc = tc, S = tc.GetStream() });
            Program.Log("registered " + progId);
        }

        public static void Route(string progId, Stream cs)
        {
            Reg reg = null;
            // a registration still serving a client that just closed is free again in a moment
            for (int wait = 0; reg == null && wait < 30; wait++)
            {
                bool busy;
                lock (regs)
                {
                    // an idle server never sends: readable means it closed the connection
                    regs.RemoveAll(x => { bool gone = !x.Busy && x.Tc.Client.Poll(0, SelectMode.SelectRead); if (gone) x.Tc.Close(); return gone; });
                    Predicate<Reg> named = x => string.Equals(x.ProgId, progId, StringComparison.OrdinalIgnoreCase);
                    reg = regs.Find(x => !x.Busy && named(x));
                    if (reg != null) reg.Busy = true;
                    busy = reg == null && regs.Exists(named);
                }
                if (!busy) break;
                Thread.Sleep(100);
            }
            if (reg == null)
            {
                Wire.WriteFrame(cs, Wire.Error(102, "RFC_ERROR_COMMUNICATION", "program " + progId + " is not registered at the gateway"));
                return;
            }
            bool dead = false;
            try
            {
                Wire.WriteFrame(cs, Program.Accepted("(extern)", null, null));
                // frames alternate: client request, server answer (or callback), client answer ...
                while (true)
                {
                    byte[] f = Wire.ReadFrame(cs);
                    if (f == null) break;
                    byte[] a = null;
                    try { Wire.WriteFrame(reg.S, f); a = Wire.ReadFrame(reg.S); } catch (IOException) { }
                    if (a == null)
                    {
                        dead = true;
                        Wire.WriteFrame(cs, Wire.Error(102, "RFC_ERROR_COMMUNICATION", "registered program " + progId + " closed the connection"));
                        break;
                    }
                    Wire.WriteFrame(cs, a);
                }
            }
            catch (IOException) { }
            finally
            {
                lock (regs)
                {
                    if (dead) { regs.Remove(reg); reg.Tc.Close(); }
                    else reg.Busy = false;
                }
            }
        }
    }
}
