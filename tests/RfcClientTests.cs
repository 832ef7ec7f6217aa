/*
 * Runs client calls against the test backend through TestProxy and SAPConnection. It covers
 * connection attributes, logon and communication failures, ABAP exceptions, unknown functions,
 * BAPI returns, performance counters, transaction IDs and logon by SSO ticket. Sample builds an
 * RFCTEST row from an index, and AssertSame compares every field. EchoStructuresAndTables uses
 * both to round-trip structures, tables and strings. It is shared with UnicodeRfcClientTests,
 * which runs it against a Unicode backend.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SAP.Connector;
using SAP.Connector.Rfc;
using Xunit;

namespace SAP.Connector.Tests
{
    public class RfcClientTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public RfcClientTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        internal static RFCTEST Sample(int i)
        {
            RFCTEST s = new RFCTEST();
            // Most fields depend on i, so rows from different indexes differ. Sample(7) gives
            // RfcInt1 207 and RfcNum "0000012352", ten digits.
            s.RfcFloat = 1.5 + i;
            s.RfcChar4 = "AB" + i;
            s.RfcInt4 = -123456 + i;
            s.RfcInt2 = (short)(-1234 + i);
            // The cast is unchecked, so any i above 55 wraps past 255.
            s.RfcInt1 = (byte)(200 + i);
            s.RfcNum = "00000" + (12345 + i);
            s.RfcDate = "20261214";
            s.RfcTime = "235959";
            s.RfcBcd = -1234.56m + i;
            s.RfcByte = new byte[] { 1, 2, 0xFE, (byte)i };
            s.RfcChar30 = "Row " + i;
            return s;
        }

        internal static void AssertSame(RFCTEST expected, RFCTEST actual)
        {
            Assert.Equal(expected.RfcFloat, actual.RfcFloat);
            Assert.Equal(expected.RfcChar4, actual.RfcChar4);
            Assert.Equal(expected.RfcInt4, actual.RfcInt4);
            Assert.Equal(expected.RfcInt2, actual.RfcInt2);
            Assert.Equal(expected.RfcInt1, actual.RfcInt1);
            Assert.Equal(expected.RfcNum, actual.RfcNum);
            Assert.Equal(expected.RfcDate, actual.RfcDate);
            Assert.Equal(expected.RfcTime, actual.RfcTime);
            Assert.Equal(expected.RfcBcd, actual.RfcBcd);
            // Assert.Equal compares byte arrays element by element.
            Assert.Equal(expected.RfcByte, actual.RfcByte);
            Assert.Equal(expected.RfcChar30, actual.RfcChar30);
        }

        internal static void EchoStructuresAndTables(string connectionString)
        {
            TestProxy proxy = new TestProxy(connectionString);
            RFCTEST sample = Sample(7);
            RFCTESTTable table = new RFCTESTTable();
            table.Add(Sample(1));
            table.Add(Sample(2));
            RFCTEST echo;
            string resptext;
            // The table goes by ref; two rows are sent and three come back, the last one equal to
            // sample.
            proxy.StfcStructure(sample, out echo, out resptext, ref table);
            AssertSame(sample, echo);
            Assert.Equal(3, table.Count);
            AssertSame(Sample(2), table[1]);
            AssertSame(sample, table[2]);

            proxy.StfcStructureTableIn(sample, out resptext, table);
            // The reply text starts with the row count received, 3 after the echo above.
            Assert.StartsWith("3 rows", resptext);
            RFCTESTTable outTable;
            proxy.StfcStructureTableOut(sample, out outTable);
            Assert.Single(outTable);
            AssertSame(sample, outTable[0]);

            string estring;
            byte[] exstring;
            // The string has non-ASCII letters and is longer than the CHAR fields; the bytes
            // include 0 and 255, the two byte extremes.
            proxy.StfcString("Grüße, a longer string than any CHAR field", new byte[] { 0, 1, 2, 255 }, out estring, out exstring);
            Assert.Equal("Grüße, a longer string than any CHAR field", estring);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, exstring);
            proxy.Connection.Close();
        }

        [Fact]
        public void OpenReadsAttributesAndFailuresHaveTheirExceptions()
        {
            SAPConnection conn = new SAPConnection(backend.ConnectionString);
            conn.Open();
            Assert.True(conn.IsOpen);
            Assert.Equal(3, conn.SystemID.Length);
            // The attributes are read from the backend at Open; the system number must match the
            // fixture's.
            Assert.Equal(backend.SystemNumber, conn.SystemNumber);
            Assert.NotEqual("", conn.ApplicationServer);
            Assert.NotEqual("", conn.SystemRelease);
            Assert.NotEqual("", conn.KernelRelease);
            Assert.Equal("1100", conn.PartnerCodepage);
            Assert.Equal("1100", conn.OwnCodepage);
            Assert.Equal(1252, conn.CodepageEncoding.CodePage);
            conn.Close();
            Assert.False(conn.IsOpen);

            SAPConnection wrong = new SAPConnection(backend.ConnectionString.Replace("PASSWD=secret", "PASSWD=wrong"));
            // A wrong password fails with RfcLogonException, while a system number where nothing
            // listens fails with RfcCommunicationException.
            Assert.Throws<RfcLogonException>(() => wrong.Open());
            SAPConnection nobody = new SAPConnection("ASHOST=localhost SYSNR=" + BackendFixture.FreeSystemNumber() + " CLIENT=000 USER=u PASSWD=p");
            Assert.Throws<RfcCommunicationException>(() => nobody.Open());
        }

        [Fact]
        public void ProxyCallsStfcConnectionAndRecordsPerformance()
        {
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            string echotext, resptext;
            proxy.StfcConnection("Hello backend", out echotext, out resptext);
            Assert.Equal("Hello backend", echotext);
            Assert.Contains("USER=DEMO", resptext);

            PerformanceData perf = ((SAPConnection)proxy.Connection).Performance;
            Assert.Equal("StfcConnection", perf.LastCalledMethod);
            Assert.Equal("STFC_CONNECTION", perf.LastCalledRFM);
            // One call sends 255 bytes and receives 510. After the second call, TotalBytesSent
            // sums both calls, 255 + 255 = 510.
            Assert.Equal(255, perf.BytesSent);
            Assert.Equal(510, perf.BytesReceived);
            proxy.StfcConnection("again", out echotext, out resptext);
            Assert.Equal(510, perf.TotalBytesSent);
            proxy.Connection.Close();
        }

        [Fact]
        public void ProxyEchoesEveryScalarTypeInStructuresAndTables()
        {
            EchoStructuresAndTables(backend.ConnectionString);

            // One-digit parts between separators keep their places; a NUM wider than its field fails.
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            RFCTEST sample = Sample(0), echo;
            // With separators, one-digit parts are padded: "9:5:3" becomes "090503", and the month
            // and day gain leading zeros the same way.
            sample.RfcDate = "2026-1-5";
            sample.RfcTime = "9:5:3";
            RFCTESTTable table = new RFCTESTTable();
            string resptext;
            proxy.StfcStructure(sample, out echo, out resptext, ref table);
            Assert.Equal("20260105", echo.RfcDate);
            Assert.Equal("090503", echo.RfcTime);
            // Eleven digits, one more than the ten of Sample's RfcNum, so marshalling must throw.
            sample.RfcNum = "12345678901";
            Assert.Throws<RfcMarshalException>(() => proxy.StfcStructure(sample, out echo, out resptext, ref table));
            proxy.Connection.Close();
        }

        [Fact]
        public void AbapExceptionsBapiErrorsAndUnknownFunctionsThrow()
        {
            TestProxy proxy = new TestProxy(backend.ConnectionString);
            string status;
            proxy.RfcRaiseError("A", out status);
            Assert.Equal("A", status);
            // Status "A" returns normally. "X" makes the function raise, which arrives as
            // RfcAbapException carrying the exception's name.
            RfcAbapException abap = Assert.Throws<RfcAbapException>(() => proxy.RfcRaiseError("X", out status));
            Assert.Equal("RAISE_EXCEPTION", abap.ErrorCode);
            // ThrowsAny accepts any RfcException subclass, so the exact type for an unknown
            // function is not pinned.
            Assert.ThrowsAny<RfcException>(() => proxy.NotThere());

            string name;
            BAPIRETURN ret;
            proxy.BapiCompanyGetdetail("000001", out name, out ret);
            Assert.Equal("Demo Company Inc.", name);
            // Success shows as an empty Type and failure as "E"; BapiException takes its message
            // from the BAPIRETURN.
            Assert.Equal("", ret.Type);
            proxy.BapiCompanyGetdetail("999999", out name, out ret);
            Assert.Equal("E", ret.Type);
            Assert.Equal("Company 999999 does not exist", new BapiException(ret).Message);
            proxy.Connection.Close();
        }

        [Fact]
        public void TidsAreMadeAndConverted()
        {
            RfcTIDUtil util = new RfcTIDUtil();
            RfcTID tid = RfcTID.NewTID();
            Assert.Equal(24, tid.ToString().Length);
            // Two new TIDs must differ.
            Assert.NotEqual(tid.ToString(), RfcTID.NewTID().ToString());

            IntPtr p = Marshal.AllocHGlobal(25);
            // ToBytes is copied into unmanaged memory, read back through the IntPtr constructor,
            // and the memory is freed right after.
            Marshal.Copy(tid.ToBytes(), 0, p, 25);
            Assert.Equal(tid.ToString(), new RfcTID(p).ToString());
            Marshal.FreeHGlobal(p);

            Guid guid = Guid.NewGuid();
            byte[] fromGuid = util.GuidToTid(guid);
            // A TID made from a Guid starts with 'N' and converts back to the same Guid.
            Assert.Equal('N', (char)fromGuid[0]);
            Assert.Equal(24, util.TidToString(fromGuid).Length);
            Assert.Equal(guid, util.TidToGuid(fromGuid));
        }

        [Fact]
        public void SsoTicketLogsOnAsItsUser()
        {
            // The ticket is issued over the fixture's logon, then used in place of user and
            // password.
            string ticket = SAPConnection.GetSAPSSOTicket(backend.ConnectionString, 2);
            Assert.NotEqual("", ticket);
            TestProxy proxy = new TestProxy("ASHOST=localhost SYSNR=" + backend.SystemNumber + " CLIENT=000 MYSAPSSO2=" + ticket);
            string echotext, resptext;
            proxy.StfcConnection("sso", out echotext, out resptext);
            Assert.Contains("USER=DEMO", resptext);
            proxy.Connection.Close();

            // Prefixing one character changes the ticket, and the changed ticket must be refused
            // at logon.
            SAPConnection forged = new SAPConnection("ASHOST=localhost SYSNR=" + backend.SystemNumber + " CLIENT=000 MYSAPSSO2=x" + ticket);
            Assert.Throws<RfcLogonException>(() => forged.Open());
        }
    }

    public class UnicodeRfcClientTests : IClassFixture<UnicodeBackendFixture>
    {
        private readonly UnicodeBackendFixture backend;

        public UnicodeRfcClientTests(UnicodeBackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void UnicodePartnerUsesTheSecondLayout()
        {
            SAPConnection conn = new SAPConnection(backend.ConnectionString);
            conn.Open();
            // A Unicode partner reports other codepages than the fixture in RfcClientTests, and
            // the same echo round trip must then pass with the second layout.
            Assert.Equal("4103", conn.PartnerCodepage);
            Assert.Equal(1200, conn.CodepageEncoding.CodePage);
            conn.Close();
            RfcClientTests.EchoStructuresAndTables(backend.ConnectionString);
        }
    }
}
