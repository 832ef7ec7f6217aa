/*
 * Runs the login provider and the connection lookup through ASP.NET without a web server. A fake
 * worker request supplies either a GET or a form POST, and PageFor wraps it in an HttpContext
 * carrying a given session and attaches that to a Page. The test asks three pages that share one
 * session container: one with no form, one posting credentials, and one empty request that must
 * reuse what the post left behind. The session is the only state carried between them.
 */
using System;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class WebTests : IClassFixture<BackendFixture>
    {
        /// <summary>
        /// Shared by the class's tests; its SystemNumber string is parsed to a short for the
        /// destination.
        /// </summary>
        private readonly BackendFixture backend;

        public WebTests(BackendFixture backend)
        {
            this.backend = backend;
            // As an application does at its start: under Mono a Page replaces the configuration
            // system, after which the configuration file is no longer read.
            Assert.NotNull(Config.Instance);
        }

        /// <summary>
        /// A request to a page: a POST of form fields, or a GET with none.
        /// </summary>
        class Request : HttpWorkerRequest
        {
            private readonly byte[] body;
            /// <summary>
            /// A null form becomes an empty body, which makes the request a GET below.
            /// </summary>
            public Request(string form) { body = Encoding.UTF8.GetBytes(form ?? ""); }
            public override string GetHttpVerbName() { return body.Length > 0 ? "POST" : "GET"; }
            public override string GetKnownRequestHeader(int index)
            {
                // The urlencoded content type lets ASP.NET parse the body into form fields; any
                // other header is reported as absent.
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                // Byte length of the UTF-8 body, so "a=b" gives "3".
                if (index == HeaderContentLength) return body.Length.ToString();
                return null;
            }
            public override byte[] GetPreloadedEntityBody() { return body; }
            /// <summary>
            /// The whole body is already in memory, so the runtime does not need to read any more
            /// of it.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            public override string GetUriPath() { return "/login.aspx"; }
            public override string GetQueryString() { return ""; }
            public override string GetRawUrl() { return "/login.aspx"; }
            public override string GetHttpVersion() { return "HTTP/1.1"; }
            public override string GetRemoteAddress() { return "127.0.0.1"; }
            public override int GetRemotePort() { return 0; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 80; }
            public override string GetFilePath() { return "/login.aspx"; }
            public override string GetAppPath() { return "/"; }
            public override string GetAppPathTranslated() { return AppDomain.CurrentDomain.BaseDirectory; }
            public override string GetFilePathTranslated() { return AppDomain.CurrentDomain.BaseDirectory + "login.aspx"; }
            /// <summary>
            /// Response output is discarded; the tests only inspect the returned connections.
            /// </summary>
            public override void SendStatus(int statusCode, string statusDescription) { }
            public override void SendKnownResponseHeader(int index, string value) { }
            public override void SendUnknownResponseHeader(string name, string value) { }
            public override void SendResponseFromMemory(byte[] data, int length) { }
            public override void SendResponseFromFile(string filename, long offset, long length) { }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { }
        }

        /// <summary>
        /// A page with the request and session ASP.NET hands it (Mono's Page.SetContext, which its
        /// request processing calls).
        /// </summary>
        static Page PageFor(string form, HttpSessionStateContainer session)
        {
            Page page = new Page();
            HttpContext context = new HttpContext(new Request(form));
            // Every page built from the same container sees the same session items, which is how
            // the login carries over between requests.
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            // SetContext is non-public, so it is found and invoked by reflection.
            typeof(Page).GetMethod("SetContext", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { context });
            return page;
        }

        [Fact]
        public void LoginFormLogsTheSessionOnAndLaterRequestsKeepIt()
        {
            Destination dest = new Destination();
            dest.AppServerHost = "localhost";
            dest.SystemNumber = short.Parse(backend.SystemNumber);
            // The session is new, not read-only, in-process and has a 20-minute timeout, so the
            // provider can store into it.
            HttpSessionStateContainer session = new HttpSessionStateContainer("s1", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

            // A GET with no fields on a fresh session yields no connection.
            Assert.Null(SAPLoginProvider.GetSAPConnection(PageFor(null, session), dest));
            // Form fields sap-user, sap-password and sap-language come out as USER, PASSWD and
            // LANG in the connection string.
            Connection posted = SAPLoginProvider.GetSAPConnection(PageFor("sap-user=DEMO&sap-password=secret&sap-language=DE", session), dest);
            Assert.Contains("USER=DEMO PASSWD=secret", posted.ConnectionString);
            Assert.Contains("LANG=DE", posted.ConnectionString);

            TestProxy proxy = new TestProxy();
            // This request carries no fields, so any login must come from the session stored by
            // the POST.
            proxy.Connection = Connection.GetConnection(PageFor(null, session), dest);
            string echotext, resptext;
            proxy.StfcConnection("web", out echotext, out resptext);
            // The reply must name the user posted earlier, showing that the backend logon used it.
            Assert.Contains("USER=DEMO", resptext);
            proxy.Connection.Close();
        }
    }
}
