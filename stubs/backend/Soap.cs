// Soap.cs - part of the stand-in for the backend system (stubs/backend), written for this
// project's tests: the SOAP endpoint. HTTP on --http PORT, path /sap/bc/soap/rfc, query sap-client
// and session_mode, Basic auth with the backend's users, SOAP 1.1 document/literal: the body
// element is named after the function in urn:sap-com:document:sap:rfc:functions, its children
// are the parameters (a structure's fields and a table's <item> rows as child elements, every
// value as text); the answer is FUNCTION.Response, a SOAP fault for an error.
// session_mode=1 opens a session for the user and client that the following calls use, until the
// call with session_mode=2; a call outside a session runs in a session of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Backend
{
    static class Soap
    {
        const string Env = "http://schemas.xmlsoap.org/soap/envelope/", Rfc = "urn:sap-com:document:sap:rfc:functions";
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        public static void Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(HttpListenerContext ctx)
        {
            HttpListenerResponse resp = ctx.Response;
            try
            {
                string user = Authenticate(ctx.Request.Headers["Authorization"]);
                if (ctx.Request.Url.AbsolutePath != "/sap/bc/soap/rfc") { resp.StatusCode = 404; return; }
                if (user == null)
                {
                    resp.StatusCode = 401;
                    resp.AddHeader("WWW-Authenticate", "Basic realm=\"SAP\"");
                    return;
                }
                // A request without sap-client runs in client 000 in this stub, whereas a real SAP
                // system falls back to its configured default logon client.
                string client = ctx.Request.QueryString["sap-client"] ?? "000";
                string mode = ctx.Request.QueryString["session_mode"];

                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlElement call = null;
                foreach (XmlNode n in doc.GetElementsByTagName("Body", Env)[0].ChildNodes)
                    if (n is XmlElement) { call = (XmlElement)n; break; }

                string body;
                try
                {
                    Rec output = Functions.Run(SessionFor(user, client, mode), call.LocalName, ReadRec(call));
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, V> p in output) WriteValue(sb, p.Key, p.Value);
                    body = "<rfc:" + call.LocalName + ".Response xmlns:rfc=\"" + Rfc + "\">" + sb + "</rfc:" + call.LocalName + ".Response>";
                }
                catch (Fail e)
                {
                    resp.StatusCode = 500;
                    body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Esc(e.Key)
                        + "</faultstring><detail><rfc:" + call.LocalName + ".Exception xmlns:rfc=\"" + Rfc + "\"><Name>" + Esc(e.Key)
                        + "</Name><Text>" + Esc(e.Message) + "</Text></rfc:" + call.LocalName + ".Exception></detail></soap:Fault>";
                }
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\""
                    + Env + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                resp.ContentType = "text/xml; charset=utf-8";
                resp.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                resp.StatusCode = 500;
            }
            finally
            {
                resp.Close();
            }
        }

        static string Authenticate(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) return null;
            string[] up = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new char[] { ':' }, 2);
            string pw;
            return up.Length == 2 && Program.Users.TryGetValue(up[0], out pw) && pw == up[1] ? up[0].ToUpperInvariant() : null;
        }

        static Session SessionFor(string user, string client, string mode)
        {
            string key = user + "/" + client;
            Session ss;
            lock (sessions)
            {
                // Sessions are looked up by user and client alone, so every caller that logs on
                // with the same user and client shares one session. A real SAP system instead ties
                // a stateful session to the context cookie it returns to that one caller.
                if (mode == "1" || !sessions.TryGetValue(key, out ss))
                {
                    ss = new Session { User = user, Client = client, Lang = "EN", No = Program.NextSession() };
                    if (mode == "1") sessions[key] = ss;
                }
                if (mode == "2") sessions.Remove(key);
            }
            return ss;
        }

        /// <summary>A parameter or field list: text for a leaf, rows for item children, else fields.</summary>
        static Rec ReadRec(XmlElement e)
        {
            Rec r = new Rec();
            foreach (XmlNode n in e.ChildNodes)
            {
                XmlElement c = n as XmlElement;
                if (c == null) continue;
                List<XmlElement> kids = new List<XmlElement>();
                foreach (XmlNode k in c.ChildNodes) if (k is XmlElement) kids.Add((XmlElement)k);
                if (kids.Count == 0) r[c.LocalName] = V.Char(c.InnerText);
                else if (kids[0].LocalName == "item")
                {
                    List<V> rows = new List<V>();
                    foreach (XmlElement item in kids) rows.Add(V.Struct(ReadRec(item)));
                    r[c.LocalName] = V.Table(rows);
                }
                else r[c.LocalName] = V.Struct(ReadRec(c));
            }
            return r;
        }

        static void WriteValue(StringBuilder sb, string name, V v)
        {
            sb.Append('<').Append(name).Append('>');
            if (v.O is Rec) foreach (KeyValuePair<string, V> f in (Rec)v.O) WriteValue(sb, f.Key, f.Value);
            else if (v.O is List<V>) foreach (V row in (List<V>)v.O) WriteValue(sb, "item", row);
            else if (v.O is byte[]) sb.Append(Convert.ToBase64String((byte[])v.O));
            else sb.Append(Esc(v.Text));
            sb.Append("</").Append(name).Append('>');
        }

        static string Esc(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}
