using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using SAP.Connector;
using SAP.Connector.Rfc;
using Xunit;

namespace SAP.Connector.Tests
{
    /// <summary>
    /// Answers STFC_CONNECTION when the backend's STFC_CALLBACK calls back on the client; the
    /// backend copies ECHOTEXT and RESPTEXT from this answer into its own output, so the test can
    /// tell that this method ran.
    /// </summary>
    public class CallbackServer : SAPServer
    {
        [RfcMethod(AbapName = "STFC_CONNECTION")]
        public void StfcConnection(
            [RfcParameter(AbapName = "REQUTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string requtext,
            [RfcParameter(AbapName = "ECHOTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string echotext,
            [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext)
        {
            echotext = requtext;
            resptext = "answered by the callback server";
        }
    }

    public class AsyncAndCallbackTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public AsyncAndCallbackTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        class Form1 : Control
        {
            /// <summary>
            /// Lets the test block until the AsyncCallback has run; OnDone only sets this event.
            /// </summary>
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public void OnDone(IAsyncResult result) { Done.Set(); }
        }

        [Fact]
        public void BeginEndReturnWhatTheCallReturnsAndRefreshBoundTables()
        {
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            RFCTESTTable table = new RFCTESTTable();
            table.Add(RfcClientTests.Sample(1));
            int changes = 0, resets = 0;
            table.ListChanged += delegate(object sender, ListChangedEventArgs e)
            {
                changes++;
                if (e.ListChangedType == ListChangedType.Reset) resets++;
            };

            Form1 form = new Form1();
            IAsyncResult ar = proxy.BeginStfcStructure(RfcClientTests.Sample(5), table, new AsyncCallback(form.OnDone), null);
            // Waits ten seconds at most; false here means the completion callback never ran.
            Assert.True(form.Done.WaitOne(10000));
            // The bound table raises no ListChanged before End is called.
            Assert.Equal(0, changes);

            RFCTEST echo;
            string resptext;
            RFCTESTTable result;
            // End fills the out parameters and hands back the same table object given to Begin.
            // The table now holds the one row sent plus the import structure STFC_STRUCTURE
            // appends, so Count is 2, and this refresh raises exactly one ListChanged, a Reset.
            proxy.EndStfcStructure(ar, out echo, out resptext, out result);
            RfcClientTests.AssertSame(RfcClientTests.Sample(5), echo);
            Assert.Same(table, result);
            Assert.Equal(2, table.Count);
            Assert.Equal(1, changes);
            Assert.Equal(1, resets);

            // With MESSAGETYPE A the backend only echoes STATUS. With X it raises RAISE_EXCEPTION,
            // which comes out of End rather than Begin, as an RfcAbapException whose ErrorCode is
            // that key.
            Assert.Equal("A", proxy.EndRfcRaiseError(proxy.BeginRfcRaiseError("A", null, null)));
            IAsyncResult failing = proxy.BeginRfcRaiseError("X", null, null);
            Assert.Equal("RAISE_EXCEPTION", Assert.Throws<RfcAbapException>(() => proxy.EndRfcRaiseError(failing)).ErrorCode);
            proxy.Connection.Close();
        }

        [Fact]
        public void CallbackServerAnswersTheBackendsCallback()
        {
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            string echotext, resptext;
            // With no callback server the callback is refused. The check searches ErrorCode and
            // Message joined, so it does not depend on which of the two carries the text.
            RfcAbapException refused = Assert.Throws<RfcAbapException>(() => proxy.StfcCallback("no server", out echotext, out resptext));
            Assert.Contains("CALLBACK FUNCTION NOT IMPLEMENTED", refused.ErrorCode + refused.Message);

            proxy.CallbackServer = new CallbackServer();
            proxy.StfcCallback("call me back", out echotext, out resptext);
            Assert.Equal("call me back", echotext);
            Assert.Equal("answered by the callback server", resptext);
            proxy.Connection.Close();
        }
    }
}
