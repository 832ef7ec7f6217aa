/*
 * Runs a registered RFC server class against the gateway of the test backend and checks what
 * callers see. TestServer answers four function modules with plain echo or error logic and records
 * each transactional step in Events. Each test starts a server under its own program ID, waits in
 * CallWhenRegistered until the gateway routes calls to it, calls it through TestProxy, then stops
 * it, so servers never answer one another's calls. Further tests cover pausing and resuming
 * registration, an IDoc receiver fed by an IDoc sender, and starting programs at the partner's
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SAP.Connector;
using SAP.Connector.Rfc;
using Xunit;

namespace SAP.Connector.Tests
{
    /// <summary>
    /// Each handler is bound to its function module by the AbapName in RfcMethod, and each
    /// parameter's attributes give its direction and its byte length in both layouts, mirroring the
    /// matching TestProxy method.
    /// </summary>
    public class TestServer : SAPServer
    {
        /// <summary>
        /// Filled by Append and the transaction hooks in the order the calls arrive;
        /// TRfcGoesThroughTheTransactionSteps compares it entry for entry, so any new entry changes
        /// that expected list.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        /// <summary>
        /// TIDs, kept as strings, that have been committed and not yet confirmed; CheckTransaction
        /// answers 1 for these, and ConfirmTransaction removes them.
        /// </summary>
        private readonly List<string> committed = new List<string>();

        /// <summary>
        /// Besides a connection string, the server takes the same arguments as an array, or program
        /// ID, gateway host and gateway service given separately;
        /// EveryConstructorFormRegistersAndServesCalls starts one server of each form.
        /// </summary>
        public TestServer(string connectionString) : base(connectionString) { }
        public TestServer(string[] args) : base(args) { }
        public TestServer(string programId, string gwhost, string sapgwxx) : base(programId, gwhost, sapgwxx, null) { }
        public TestServer(string connectionString, SAPServerHost host) : base(connectionString, host) { }

        [RfcMethod(AbapName = "STFC_CONNECTION")]
        public void StfcConnection(
            [RfcParameter(AbapName = "REQUTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string requtext,
            [RfcParameter(AbapName = "ECHOTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string echotext,
            [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext)
        {
            echotext = requtext;
            // Putting ProgramID in the reply lets a test tell which registered server answered.
            resptext = "served by " + ProgramID;
        }

        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void StfcStructure(
            [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCTEST importstruct,
            [RfcParameter(AbapName = "ECHOSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out RFCTEST echostruct,
            [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext,
            [RfcParameter(AbapName = "RFCTABLE", RfcType = RFCTYPE.TABLE, Direction = RFCINOUT.INOUT)] RFCTESTTable rfctable)
        {
            echostruct = importstruct;
            // RESPTEXT counts the rows before the import structure is appended, so a caller that
            // sends one row reads "1 rows received" and gets two rows back, the second equal to
            // IMPORTSTRUCT.
            resptext = rfctable.Count + " rows received";
            rfctable.Add(importstruct);
        }

        [RfcMethod(AbapName = "STFC_STRING")]
        public void StfcXmlData(
            [RfcParameter(AbapName = "ISTRING", RfcType = RFCTYPE.XMLDATA, Direction = RFCINOUT.IN)] RFCTESTTable istring,
            [RfcParameter(AbapName = "ESTRING", RfcType = RFCTYPE.XMLDATA, Direction = RFCINOUT.OUT)] out RFCTESTTable estring)
        {
            // The XMLDATA table goes back unchanged, so a round trip compares what the client
            // encodes with what it decodes.
            estring = istring;
        }

        [RfcMethod(AbapName = "RFC_RAISE_ERROR")]
        public void RaiseError(
            [RfcParameter(AbapName = "MESSAGETYPE", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 1, Length2 = 2)] string messagetype,
            [RfcParameter(AbapName = "STATUS", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 1, Length2 = 2)] out string status)
        {
            // X raises an ABAP exception that reaches the caller under its own code,
            // RAISE_EXCEPTION; Y throws an ordinary .NET exception, which the error test expects
            // to arrive as an RfcAbapException with code TARGET_METHOD_EXCEPTION and this message;
            // any other value is echoed in STATUS.
            if (messagetype == "X")
                throw new RfcAbapException("RAISE_EXCEPTION", "raised by the server");
            if (messagetype == "Y")
                throw new InvalidOperationException("the server method failed");
            status = messagetype;
        }

        [RfcMethod(AbapName = "Z_QUEUE_APPEND", IsTRfc = true)]
        public void Append(
            [RfcParameter(AbapName = "TEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 40, Length2 = 80)] string text)
        {
            // CurrentRfcTID is the TID of the transactional call being served; logging it lets the
            // test tie each call to its check and its commit or rollback.
            Events.Add("call " + CurrentRfcTID + " " + text);
            // Throwing makes the call fail; the expected log then shows a rollback and no commit
            // for that TID.
            if (text == "fail")
                throw new InvalidOperationException("append failed");
        }

        /// <summary>
        /// Answering 1 for a TID already committed makes the repeat skip: in the test, the second
        /// send of one TID logs only check, with no call and no commit. Answering 0 lets the call
        /// run.
        /// </summary>
        protected override int CheckTransaction(RfcTID tid)
        {
            Events.Add("check " + tid);
            return committed.Contains(tid.ToString()) ? 1 : 0;
        }

        protected override int CommitTransaction(RfcTID tid)
        {
            Events.Add("commit " + tid);
            // Recording the TID here is what makes CheckTransaction refuse a repeat of it until
            // ConfirmTransaction.
            committed.Add(tid.ToString());
            return 0;
        }

        protected override void RollbackTransaction(RfcTID tid)
        {
            // Only logged; a failed TID never enters committed, so there is nothing to remove.
            Events.Add("rollback " + tid);
        }

        protected override int ConfirmTransaction(RfcTID tid)
        {
            Events.Add("confirm " + tid);
            // Once the TID is removed, a later call with it would run again.
            committed.Remove(tid.ToString());
            return 0;
        }

        /// <summary>
        /// Calls STFC_CONNECTION on a new connection through the gateway until the server has
        /// registered, and returns its RESPTEXT.
        /// </summary>
        public static string CallWhenRegistered(string connectionString, int seconds)
        {
            // Retries go on until a failed attempt ends after this deadline, so with 0 seconds the
            // first failure is rethrown as soon as the clock has moved past the start.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // A new proxy and connection for each attempt, since finally closes every one,
                // including the one that succeeded, after RESPTEXT has been read.
                TestProxy proxy = new TestProxy(connectionString);
                try
                {
                    string echotext, resptext;
                    proxy.StfcConnection("ping", out echotext, out resptext);
                    return resptext;
                }
                catch (RfcCommunicationException)
                {
                    // Only communication failures are retried; any other exception, such as an
                    // RfcAbapException from the server, goes straight to the caller.
                    if (DateTime.Now > end) throw;
                    // The pause keeps the loop from calling the gateway without a break while
                    // registration is pending.
                    Thread.Sleep(100);
                }
                finally
                {
                    proxy.Connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// All tests of the class share one BackendFixture, which supplies the gateway's system number
    /// and builds connection strings that reach a registered program ID.
    /// </summary>
    public class ServerTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public ServerTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void EveryConstructorFormRegistersAndServesCalls()
        {
            // The gateway service is sapgw followed by the system number: a system number of 00
            // gives sapgw00.
            string gw = "sapgw" + backend.SystemNumber;
            TestServer[] servers =
            {
                new TestServer("-aSRVA -glocalhost -x" + gw),
                new TestServer(new string[] { "-aSRVB", "-glocalhost", "-x" + gw }),
                new TestServer("SRVC", "localhost", gw),
            };
            // Each server is started and waited on before the next one, so a slow registration
            // fails the test in that server's own iteration.
            foreach (TestServer server in servers)
            {
                server.Start();
                Assert.Equal("served by " + server.ProgramID,
                    TestServer.CallWhenRegistered(backend.GatewayConnectionString(server.ProgramID), 10));
            }

            // One structure call to SRVA checks both directions of the mapping: the echoed
            // structure, the row count taken before the append, and the appended row at index 1.
            TestProxy proxy = new TestProxy(backend.GatewayConnectionString("SRVA"));
            RFCTEST sample = RfcClientTests.Sample(3);
            RFCTESTTable table = new RFCTESTTable();
            table.Add(RfcClientTests.Sample(1));
            RFCTEST echo;
            string resptext;
            proxy.StfcStructure(sample, out echo, out resptext, ref table);
            RfcClientTests.AssertSame(sample, echo);
            Assert.Equal("1 rows received", resptext);
            Assert.Equal(2, table.Count);
            RfcClientTests.AssertSame(sample, table[1]);
            proxy.Connection.Close();

            // Status is checked right after Stop, with no waiting, so Stop must have finished by
            // the time it returns.
            foreach (TestServer server in servers)
            {
                server.Stop();
                Assert.Equal(SAPServerStatus.Stopped, server.ServerStatus);
            }
        }

        [Fact]
        public void ErrorsAnswerTheCallerAndTheServerGoesOn()
        {
            TestServer server = new TestServer("-aSRVERR -glocalhost -xsapgw" + backend.SystemNumber);
            server.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVERR"), 10);
            TestProxy proxy = new TestProxy(backend.GatewayConnectionString("SRVERR"));
            string status;

            // TestServer has no handler for Z_NOT_THERE, so it is the server side that refuses the
            // call.
            Assert.Contains("FUNCTION NOT IMPLEMENTED", Assert.ThrowsAny<RfcException>(() => proxy.NotThere()).ErrorCode);
            Assert.Equal("RAISE_EXCEPTION", Assert.Throws<RfcAbapException>(() => proxy.RfcRaiseError("X", out status)).ErrorCode);
            RfcAbapException failed = Assert.Throws<RfcAbapException>(() => proxy.RfcRaiseError("Y", out status));
            Assert.Equal("TARGET_METHOD_EXCEPTION", failed.ErrorCode);
            Assert.Contains("the server method failed", failed.Message);
            // The same connection is used after three failed calls, showing that both the server
            // and the connection still serve a normal call.
            proxy.RfcRaiseError("A", out status);
            Assert.Equal("A", status);
            proxy.Connection.Close();
            server.Stop();
        }

        [Fact]
        public void TRfcGoesThroughTheTransactionSteps()
        {
            TestServer server = new TestServer("-aSRVTRFC -glocalhost -xsapgw" + backend.SystemNumber);
            server.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVTRFC"), 10);
            TestProxy proxy = new TestProxy(backend.GatewayConnectionString("SRVTRFC"));

            // The expected Events trace this: the first send logs check, call and commit; the
            // second logs only check, because CheckTransaction answers 1; ConfirmTID logs confirm;
            // the failing TID logs check, call and rollback.
            RfcTID tid = RfcTID.NewTID();
            proxy.TRfcAppend("hello", tid);
            proxy.TRfcAppend("hello", tid);
            proxy.ConfirmTID(tid);
            RfcTID failing = RfcTID.NewTID();
            Assert.ThrowsAny<RfcException>(() => proxy.TRfcAppend("fail", failing));
            proxy.Connection.Close();
            server.Stop();

            Assert.Equal(new string[]
            {
                "check " + tid, "call " + tid + " hello", "commit " + tid,
                "check " + tid, "confirm " + tid,
                "check " + failing, "call " + failing + " fail", "rollback " + failing,
            }, server.Events.ToArray());
        }

        [Fact]
        public void XmlDataArgumentReadsBackAsSent()
        {
            TestServer server = new TestServer("-aSRVXML -glocalhost -xsapgw" + backend.SystemNumber);
            server.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVXML"), 10);
            TestProxy proxy = new TestProxy(backend.GatewayConnectionString("SRVXML"));
            RFCTESTTable table = new RFCTESTTable();
            for (int i = 0; i < 3; i++)
                table.Add(RfcClientTests.Sample(i));
            // Non-ASCII letters together with &, < and > in one CHAR30 field check that the
            // XMLDATA round trip keeps markup characters and non-ASCII text intact.
            table[2].RfcChar30 = "Gr\u00fc\u00dfe & <mehr>";
            RFCTESTTable echo;
            proxy.StfcXmlData(table, out echo);
            Assert.Equal(3, echo.Count);
            for (int i = 0; i < 3; i++)
                RfcClientTests.AssertSame(table[i], echo[i]);
            proxy.Connection.Close();
            server.Stop();
        }

        [Fact]
        public void PauseClosesTheRegistrationAndContinueRegistersAgain()
        {
            TestServer server = new TestServer("-aSRVPAUSE -glocalhost -xsapgw" + backend.SystemNumber);
            server.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVPAUSE"), 10);

            server.Pause();
            // The status is polled for up to 50 × 100 ms, about 5 s, because Pause need not have
            // reached Paused by the time it returns.
            for (int i = 0; i < 50 && server.ServerStatus != SAPServerStatus.Paused; i++)
                Thread.Sleep(100);
            Assert.Equal(SAPServerStatus.Paused, server.ServerStatus);
            // With 0 seconds CallWhenRegistered makes a single attempt and rethrows, so the
            // exception shows that the registration is gone.
            Assert.Throws<RfcCommunicationException>(() => TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVPAUSE"), 0));

            server.Continue();
            // The 10 s wait covers the time Continue needs to register again.
            Assert.Equal("served by SRVPAUSE", TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVPAUSE"), 10));
            server.Stop();
        }

        [Fact]
        public void IDocReceiverGetsBothLayouts()
        {
            SAPIDocReceiver receiver = new SAPIDocReceiver("-aIDOCRCV -glocalhost -xsapgw" + backend.SystemNumber);
            List<string> received = new List<string>();
            // BeginReceive gives each received IDoc its own StringWriter, and EndReceive collects
            // that writer's text, so received holds one string per IDoc in arrival order.
            receiver.BeginReceive += delegate(object s, SAPIDocReceiver.ReceiveEventArgs e) { e.WriteTo = new StringWriter(); };
            receiver.EndReceive += delegate(object s, SAPIDocReceiver.ReceiveEventArgs e) { received.Add(e.WriteTo.ToString()); };
            receiver.Start();

            SAPIDocSender sender = null;
            // The new layout is submitted until the receiver has taken an IDoc, up to 100
            // attempts; a new sender is created for each attempt and closed when the gateway
            // refuses it.
            for (int i = 0; i < 100 && received.Count == 0; i++)
            {
                try
                {
                    sender = new SAPIDocSender(backend.GatewayConnectionString("IDOCRCV"));
                    sender.SubmitIDoc(new StringReader("EDI_DC40  new layout\nE2EDK01 data 40"), RfcTID.NewTID());
                }
                catch (RfcCommunicationException)
                {
                    sender.Connection.Close();
                    Thread.Sleep(100);
                }
            }
            // The sender from the last attempt, whose submit succeeded, sends the old layout. The
            // two-entry expectation holds only if EndReceive has run before SubmitIDoc returns,
            // since otherwise the loop would send the new layout again.
            sender.SubmitIDoc(new StringReader("EDI_DC    old layout\nE1EDK01 data 30"), RfcTID.NewTID());
            sender.Connection.Close();
            receiver.Stop();

            // Both layouts come out line by line, every line ended with Environment.NewLine, the
            // last one included.
            Assert.Equal(new string[]
            {
                "EDI_DC40  new layout" + Environment.NewLine + "E2EDK01 data 40" + Environment.NewLine,
                "EDI_DC    old layout" + Environment.NewLine + "E1EDK01 data 30" + Environment.NewLine,
            }, received.ToArray());
        }

        [Fact]
        public void ProgramsAllowedInTheConfigMayBeStartedByThePartner()
        {
            TestServer server = new TestServer("-aSRVSTART -glocalhost -xsapgw" + backend.SystemNumber);
            server.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("SRVSTART"), 10);
            TestProxy proxy = new TestProxy(backend.GatewayConnectionString("SRVSTART"));
            // A new GUID in the temp directory, so the test cannot find a file left behind by
            // another run.
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            // touch creating the file shows that an allowed command runs; rm refused with
            // PROGRAM_NOT_ALLOWED, with the file still present, shows that the refused command did
            // not run.
            proxy.StartProgram("touch " + marker);
            Assert.True(File.Exists(marker));
            Assert.Equal("PROGRAM_NOT_ALLOWED", Assert.Throws<RfcAbapException>(() => proxy.StartProgram("rm " + marker)).ErrorCode);
            Assert.True(File.Exists(marker));
            File.Delete(marker);
            proxy.Connection.Close();
            server.Stop();
        }
    }
}
