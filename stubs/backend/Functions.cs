// Functions.cs - part of the stand-in for the backend system (stubs/backend), written for this
// project's tests: its function modules. Each computes its answer from its input; parameters the
// caller did not send are initial, and the library takes from the result only what it asks for.
// To add a function, add an entry to the table below.
using System;
using System.Collections.Generic;
using System.IO;

namespace Backend
{
    delegate void Fn(Session s, Rec input, Rec output);

    static class Functions
    {
        static readonly Dictionary<string, Fn> table = new Dictionary<string, Fn>(StringComparer.OrdinalIgnoreCase)
        {
            { "RFC_PING", (s, i, o) => { } },

            { "STFC_CONNECTION", (s, i, o) =>
                {
                    o["ECHOTEXT"] = V.Char(i.Str("REQUTEXT"));
                    o["RESPTEXT"] = V.Char(string.Format("SYSID={0} USER={1} SESSION={2} CALLS={3} CLIENT={4}", Program.SysId, s.User, s.No, ++s.Calls, s.Client));
                } },

            // echo of a structure of every scalar type and of a table of it (in, out, changing)
            { "STFC_STRUCTURE", (s, i, o) =>
                {
                    V imp = i.Get("IMPORTSTRUCT") ?? V.Struct(new Rec());
                    List<V> rows = i.Table("RFCTABLE");
                    o["ECHOSTRUCT"] = imp;
                    o["RESPTEXT"] = V.Char(rows.Count + " rows received");
                    rows.Add(imp);
                    o["RFCTABLE"] = V.Table(rows);
                } },

            { "STFC_STRING", (s, i, o) =>
                {
                    o["ESTRING"] = new V(V.STRING, i.Str("ISTRING"));
                    o["EXSTRING"] = new V(V.XSTRING, i.Bytes("IXSTRING"));
                } },

            { "RFC_RAISE_ERROR", (s, i, o) =>
                {
                    string t = i.Str("MESSAGETYPE");
                    if (t == "X") throw Fail.Abap("RAISE_EXCEPTION", "Exception raised for MESSAGETYPE X");
                    o["STATUS"] = V.Char(t);
                } },

            { "BAPI_COMPANY_GETDETAIL", (s, i, o) =>
                {
                    string id = i.Str("COMPANYID");
                    Rec ret = new Rec();
                    if (id == "000001")
                    {
                        o["COMPANY_NAME"] = V.Char("Demo Company Inc.");
                        ret["TYPE"] = V.Char("");
                    }
                    else
                    {
                        o["COMPANY_NAME"] = V.Char("");
                        ret["TYPE"] = V.Char("E");
                        ret["CODE"] = V.Char("FN001");
                        ret["MESSAGE"] = V.Char("Company " + id + " does not exist");
                    }
                    o["RETURN"] = V.Struct(ret);
                } },

            // calls STFC_CONNECTION back on the caller and returns what the callback answered
            { "STFC_CALLBACK", (s, i, o) =>
                {
                    Rec cin = new Rec();
                    cin["REQUTEXT"] = V.Char(i.Str("REQUTEXT"));
                    Rec r;
                    try { r = s.CallBack("STFC_CONNECTION", cin); }
                    catch (Fail e) { throw Fail.Abap("CALLBACK_FAILED", e.Message == e.Key ? e.Key : e.Key + ": " + e.Message); }
                    o["ECHOTEXT"] = V.Char(r.Str("ECHOTEXT"));
                    o["RESPTEXT"] = V.Char(r.Str("RESPTEXT"));
                } },

            { "DDIF_FIELDINFO_GET", Dictionary.FieldInfoGet },

            // IDocs by tRFC: each TID's IDoc goes to --out as <TID>.idoc, control lines first
            { "IDOC_INBOUND_ASYNCHRONOUS", (s, i, o) => WriteIDoc(s, i.Table("IDOC_CONTROL_REC_40"), i.Table("IDOC_DATA_REC_40")) },
            { "INBOUND_IDOC_PROCESS", (s, i, o) => WriteIDoc(s, i.Table("IDOC_CONTROL"), i.Table("IDOC_DATA")) },

            // qRFC: appends TEXT to the log of the queue the call runs in; Z_QUEUE_READ returns it
            { "Z_QUEUE_APPEND", (s, i, o) =>
                {
                    if (s.Queue == null) throw Fail.Abap("NO_QUEUE", "Z_QUEUE_APPEND runs in a qRFC queue only");
                    lock (queueLogs)
                    {
                        if (!queueLogs.ContainsKey(s.Queue)) queueLogs[s.Queue] = new List<string>();
                        queueLogs[s.Queue].Add(i.Str("TEXT"));
                    }
                } },
            { "Z_QUEUE_READ", (s, i, o) =>
                {
                    List<string> log;
                    lock (queueLogs) queueLogs.TryGetValue(i.Str("QNAME"), out log);
                    o["LOG"] = new V(V.STRING, log == null ? "" : string.Join(",", log));
                } },
        };

        static readonly Dictionary<string, List<string>> queueLogs = new Dictionary<string, List<string>>();

        static void WriteIDoc(Session s, List<V> control, List<V> data)
        {
            if (Program.OutDir == null) throw Fail.Abap("NO_OUT_DIR", "the backend runs without --out");
            List<string> lines = new List<string>();
            foreach (V row in control) lines.Add(row.AsRec.Str("BLOCK"));
            foreach (V row in data) lines.Add(row.AsRec.Str("BLOCK"));
            File.WriteAllLines(Path.Combine(Program.OutDir, (s.Tid ?? "sync") + ".idoc"), lines.ToArray());
        }

        public static Rec Run(Session s, string name, Rec input)
        {
            Fn f;
            if (!table.TryGetValue(name, out f)) throw new Fail(104, "FU_NOT_FOUND", "Function module " + name + " not found");
            Rec output = new Rec();
            f(s, input, output);
            return output;
        }
    }
}
