/*
 * Sends IDocs and queued calls to the backend over RFC and checks their effect through files the
 * backend writes under OutDir, one per TID. The tests cover sending the same TID again before and
 * after ConfirmTID, the choice of inbound function by control record layout, ordering within a
 * qRFC queue, and an old-layout IDoc with a long data line sent to the backend of
 * UnicodeBackendFixture.
 */
using System;
using System.IO;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class TransactionTests : IClassFixture<BackendFixture>
    {
        /// <summary>
        /// A leading EDI_DC40 marks the newer layout and a plain EDI_DC the older one; lines are
        /// separated by \n and compared line by line with File.ReadAllLines.
        /// </summary>
        const string IDoc40 = "EDI_DC40  000000000000012345 740 53  2 ORDERS05\nE2EDK01005 first data line\nE2EDK14 second data line";
        const string IDoc30 = "EDI_DC    000000000000012346 30B 53 ORDERS02\nE1EDK01 old layout data";
        private readonly BackendFixture backend;

        public TransactionTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        string OutFile(RfcTID tid)
        {
            // The file the backend writes for a TID: OutDir/<tid>.idoc.
            return Path.Combine(backend.OutDir, tid + ".idoc");
        }

        [Fact]
        public void TRfcRunsOncePerTidUntilConfirmed()
        {
            SAPIDocSender sender = new SAPIDocSender(backend.ConnectionString);
            RfcTID tid = RfcTID.NewTID();
            sender.SubmitIDoc(new StringReader(IDoc40), tid);
            Assert.True(File.Exists(OutFile(tid)));

            // Deleting the file and sending the same TID again shows that the second send did not
            // run; after ConfirmTID the same TID runs again.
            File.Delete(OutFile(tid));
            sender.SubmitIDoc(new StringReader(IDoc40), tid);
            Assert.False(File.Exists(OutFile(tid)));

            sender.ConfirmTID(tid);
            sender.SubmitIDoc(new StringReader(IDoc40), tid);
            Assert.True(File.Exists(OutFile(tid)));
            sender.Connection.Close();
        }

        [Fact]
        public void IDocFilesGoByTheirLayoutsFunction()
        {
            SAPIDocSender sender = new SAPIDocSender(backend.ConnectionString);
            string path = Path.GetTempFileName();
            File.WriteAllText(path, IDoc30);
            RfcTID tid = RfcTID.NewTID();
            sender.SubmitIDoc(path, tid);
            // LastCalledRFM shows which function the sender chose: INBOUND_IDOC_PROCESS for the
            // older layout, IDOC_INBOUND_ASYNCHRONOUS for EDI_DC40.
            Assert.Equal("INBOUND_IDOC_PROCESS", ((SAPConnection)sender.Connection).Performance.LastCalledRFM);
            Assert.Equal(IDoc30.Split('\n'), File.ReadAllLines(OutFile(tid)));

            File.WriteAllText(path, IDoc40);
            tid = RfcTID.NewTID();
            sender.SubmitIDoc(path, tid);
            Assert.Equal("IDOC_INBOUND_ASYNCHRONOUS", ((SAPConnection)sender.Connection).Performance.LastCalledRFM);
            Assert.Equal(IDoc40.Split('\n'), File.ReadAllLines(OutFile(tid)));

            // Text that does not start with a control record is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => sender.SubmitIDoc(new StringReader("E2EDK01 no control record"), RfcTID.NewTID()));
            File.Delete(path);
            sender.Connection.Close();
        }

        [Fact]
        public void QRfcRunsCallsInQueueOrder()
        {
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            // A new queue name for each run, Q followed by 8 hex digits, so entries from earlier
            // runs cannot mix in.
            string queue = "Q" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Position 2 is sent first and stays unprocessed, as the empty log shows, until
            // position 1 arrives; then all three run in position order.
            proxy.QueueAppend("second", new RfcQueueItem(RfcTID.NewTID(), queue, 2));
            string log;
            proxy.QueueRead(queue, out log);
            Assert.Equal("", log);

            proxy.QueueAppend("first", new RfcQueueItem(RfcTID.NewTID(), queue, 1));
            proxy.QueueAppend("third", new RfcQueueItem(RfcTID.NewTID(), queue, 3));
            proxy.QueueRead(queue, out log);
            Assert.Equal("first,second,third", log);
            proxy.Connection.Close();
        }
    }

    public class UnicodeTransactionTests : IClassFixture<UnicodeBackendFixture>
    {
        private readonly UnicodeBackendFixture backend;

        public UnicodeTransactionTests(UnicodeBackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void OldLayoutIDocArrivesWhole()
        {
            // The data line is E1EDK01, then 1045 x's, then END, 1055 characters in all, so the
            // comparison shows whether the line arrives whole with its end intact.
            string idoc = "EDI_DC    000000000000012347 30B 53 ORDERS02\nE1EDK01" + new string('x', 1045) + "END";
            SAPIDocSender sender = new SAPIDocSender(backend.ConnectionString);
            RfcTID tid = RfcTID.NewTID();
            sender.SubmitIDoc(new StringReader(idoc), tid);
            Assert.Equal(idoc.Split('\n'), File.ReadAllLines(Path.Combine(backend.OutDir, tid + ".idoc")));
            sender.Connection.Close();
        }
    }
}
