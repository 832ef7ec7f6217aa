/*
 * Calls the same function modules through TestProxy over SOAP instead of RFC; the transport
 * follows from the URL that BackendFixture.SoapUrl builds. The tests cover both pairs of
 * credential parameters, how the session_mode query value in proxy.Url changes over a session's
 * life, and how a refused login and an ABAP exception reach the caller as .NET exceptions.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class SoapTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public SoapTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        static int SessionOf(string resptext)
        {
            // Reads the number after SESSION= up to the next space; 8 is the length of "SESSION=".
            // For "USER=DEMO SESSION=17 ..." it returns 17.
            return int.Parse(resptext.Substring(resptext.IndexOf("SESSION=") + 8).Split(' ')[0]);
        }

        [Fact]
        public void ProxyCallsOverSoapWithCredentialsFromEitherParameterPair()
        {
            // Both username/password and sap-user/sap-password are accepted, and the same
            // assertions run for each.
            foreach (string credentials in new string[] { "username=DEMO&password=secret", "sap-user=DEMO&sap-password=secret" })
            {
                TestProxy proxy = new TestProxy(backend.SoapUrl(credentials));
                Assert.IsType<SoapConnection>(proxy.Connection);
                string echotext, resptext;
                proxy.StfcConnection("over SOAP", out echotext, out resptext);
                Assert.Equal("over SOAP", echotext);
                Assert.Contains("USER=DEMO", resptext);

                RFCTEST sample = RfcClientTests.Sample(4);
                RFCTESTTable table = new RFCTESTTable();
                table.Add(RfcClientTests.Sample(1));
                RFCTEST echo;
                proxy.StfcStructure(sample, out echo, out resptext, ref table);
                RfcClientTests.AssertSame(sample, echo);
                Assert.Equal("1 rows received", resptext);
                Assert.Equal(2, table.Count);
                RfcClientTests.AssertSame(sample, table[1]);
                proxy.Connection.Close();
            }
        }

        [Fact]
        public void SessionLastsFromTheFirstCallToThePingOnClose()
        {
            TestProxy proxy = new TestProxy(backend.SoapUrl("username=DEMO&password=secret"));
            string echotext, first, second, third;
            proxy.StfcConnection("1", out echotext, out first);
            // The first call opens a session with session_mode=1; later calls carry no mode and
            // stay in that session, as the equal SESSION numbers show.
            Assert.Contains("session_mode=1", proxy.Url);
            proxy.StfcConnection("2", out echotext, out second);
            Assert.DoesNotContain("session_mode", proxy.Url);
            Assert.Equal(SessionOf(first), SessionOf(second));

            // Returning the connection sends session_mode=2 and closes it, so the next proxy gets
            // a different session.
            Connection.ReturnConnection(proxy.Connection);
            Assert.Contains("session_mode=2", proxy.Url);
            Assert.False(proxy.Connection.IsOpen);

            TestProxy next = new TestProxy(backend.SoapUrl("username=DEMO&password=secret"));
            next.StfcConnection("3", out echotext, out third);
            Assert.NotEqual(SessionOf(first), SessionOf(third));
            next.Connection.Close();
        }

        [Fact]
        public void WrongPasswordAndAbapExceptionsFailTheCall()
        {
            TestProxy wrong = new TestProxy(backend.SoapUrl("username=DEMO&password=wrong"));
            string echotext, resptext, status;
            // A wrong password fails at the HTTP level with 401, not as an RFC error.
            WebException denied = Assert.Throws<WebException>(() => wrong.StfcConnection("x", out echotext, out resptext));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)denied.Response).StatusCode);

            TestProxy proxy = new TestProxy(backend.SoapUrl("username=DEMO&password=secret"));
            // An ABAP exception arrives as a SOAP fault whose message carries the exception code.
            SoapException fault = Assert.Throws<SoapException>(() => proxy.RfcRaiseError("X", out status));
            Assert.Contains("RAISE_EXCEPTION", fault.Message);
            proxy.Connection.Close();
        }
    }
}
