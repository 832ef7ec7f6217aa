/*
 * Declares the client-side types that the server, SOAP and transaction tests call with. RFCTEST
 * and RFCTESTTable describe the structure and the table the tests exchange, and TestProxy maps
 * each function module to a C# method. Every proxy method packs its IN and INOUT arguments into an
 * object array and hands it, with the C# method's name, to SAPInvoke, tRfcInvoke, qRfcInvoke or
 * BeginSAPInvoke. Where results come back, it casts them into the out and ref parameters in the
 * order those are declared. RfcParameter attributes give the RFC names and layouts, while
 * XmlElement and SoapDocumentMethod give the SOAP ones.
 */
using System;
using SAP.Connector;
using SAP.Connector.Rfc;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SAP.Connector.Tests
{
    /// <summary>
    /// RFCTEST of the backend stand-in: one field of each scalar type, in both layouts.
    /// </summary>
    [RfcStructure(AbapName = "RFCTEST", Length = 88, Length2 = 144)]
    public class RFCTEST : SAPStructure
    {
        /// <summary>
        /// Offset and Length describe the first layout, Offset2 and Length2 the second.
        /// Character-like fields (CHAR, NUM, DATE, TIME) take twice the bytes in the second layout,
        /// while FLOAT, INT, INT2, INT1, BCD and BYTE keep their size.
        /// </summary>
        [XmlElement("RFCFLOAT", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCFLOAT", RfcType = RFCTYPE.FLOAT, Length = 8, Length2 = 8, Offset = 0, Offset2 = 0)]
        public double RfcFloat { get; set; }
        [XmlElement("RFCCHAR4", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCCHAR4", RfcType = RFCTYPE.CHAR, Length = 4, Length2 = 8, Offset = 8, Offset2 = 8)]
        public string RfcChar4 { get; set; }
        /// <summary>
        /// In the first layout fields follow one another with no gaps: FLOAT fills 0 to 8 and
        /// RFCCHAR4 8 to 12, so RFCINT4 starts at 12. In the second layout RFCCHAR4 fills 8 to 16,
        /// so RFCINT4 starts at 16.
        /// </summary>
        [XmlElement("RFCINT4", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCINT4", RfcType = RFCTYPE.INT, Length = 4, Length2 = 4, Offset = 12, Offset2 = 16)]
        public int RfcInt4 { get; set; }
        [XmlElement("RFCINT2", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCINT2", RfcType = RFCTYPE.INT2, Length = 2, Length2 = 2, Offset = 16, Offset2 = 20)]
        public short RfcInt2 { get; set; }
        [XmlElement("RFCINT1", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCINT1", RfcType = RFCTYPE.INT1, Length = 1, Length2 = 1, Offset = 18, Offset2 = 22)]
        public byte RfcInt1 { get; set; }
        /// <summary>
        /// In the second layout RFCINT1 ends at 23 but RFCNUM starts at 24, leaving one byte of
        /// padding before the wide field; the first layout places it directly at 19.
        /// </summary>
        [XmlElement("RFCNUM", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCNUM", RfcType = RFCTYPE.NUM, Length = 10, Length2 = 20, Offset = 19, Offset2 = 24)]
        public string RfcNum { get; set; }
        [XmlElement("RFCDATE", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCDATE", RfcType = RFCTYPE.DATE, Length = 8, Length2 = 16, Offset = 29, Offset2 = 44)]
        public string RfcDate { get; set; }
        [XmlElement("RFCTIME", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCTIME", RfcType = RFCTYPE.TIME, Length = 6, Length2 = 12, Offset = 37, Offset2 = 60)]
        public string RfcTime { get; set; }
        /// <summary>
        /// Decimals = 2 gives the scale of the packed number held in these 8 bytes.
        /// </summary>
        [XmlElement("RFCBCD", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCBCD", RfcType = RFCTYPE.BCD, Length = 8, Length2 = 8, Decimals = 2, Offset = 43, Offset2 = 72)]
        public decimal RfcBcd { get; set; }
        [XmlElement("RFCBYTE", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCBYTE", RfcType = RFCTYPE.BYTE, Length = 4, Length2 = 4, Offset = 51, Offset2 = 80)]
        public byte[] RfcByte { get; set; }
        /// <summary>
        /// The last field ends at 85 in the first layout (55 + 30) and at 144 in the second (84 +
        /// 60); the structure lengths are 88, which is 85 rounded up, and 144.
        /// </summary>
        [XmlElement("RFCCHAR30", Form = XmlSchemaForm.Unqualified)]
        [RfcField(AbapName = "RFCCHAR30", RfcType = RFCTYPE.CHAR, Length = 30, Length2 = 60, Offset = 55, Offset2 = 84)]
        public string RfcChar30 { get; set; }
    }

    /// <summary>
    /// Typed wrapper over SAPTable's List; GetElementType and CreateNewRow name RFCTEST as the row
    /// type when a table is filled.
    /// </summary>
    public class RFCTESTTable : SAPTable
    {
        public override Type GetElementType() { return typeof(RFCTEST); }
        public override object CreateNewRow() { return new RFCTEST(); }
        /// <summary>
        /// The indexer casts, so a row of another type stored through List would throw
        /// InvalidCastException here.
        /// </summary>
        public RFCTEST this[int index] { get { return (RFCTEST)List[index]; } }
        /// <summary>
        /// Returns the index of the new row, as List.Add does.
        /// </summary>
        public int Add(RFCTEST row) { return List.Add(row); }
    }

    /// <summary>
    /// A proxy of the backend stand-in's function modules, written as RfcClient reads proxies.
    /// </summary>
    public class TestProxy : SAPClient
    {
        /// <summary>
        /// Namespace of the SOAP request and response elements; each SOAP action is this namespace,
        /// a colon and the function module name.
        /// </summary>
        const string Ns = "urn:sap-com:document:sap:rfc:functions";

        public TestProxy() { }
        public TestProxy(string connectionString) : base(connectionString) { }

        [RfcMethod(AbapName = "STFC_CONNECTION")]
        [SoapDocumentMethod("urn:sap-com:document:sap:rfc:functions:STFC_CONNECTION", RequestNamespace = Ns, RequestElementName = "STFC_CONNECTION", ResponseNamespace = Ns, ResponseElementName = "STFC_CONNECTION.Response")]
        public void StfcConnection(
            [XmlElement("REQUTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "REQUTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string requtext,
            [XmlElement("ECHOTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "ECHOTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string echotext,
            [XmlElement("RESPTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext)
        {
            // results[0] and results[1] are ECHOTEXT and RESPTEXT, in the order the out parameters
            // are declared.
            object[] results = SAPInvoke("StfcConnection", new object[] { requtext });
            echotext = (string)results[0];
            resptext = (string)results[1];
        }

        /// <summary>
        /// Besides this method, StfcConnection and RfcRaiseError also carry SoapDocumentMethod, and
        /// these three are the ones SoapTests calls over SOAP.
        /// </summary>
        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        [SoapDocumentMethod("urn:sap-com:document:sap:rfc:functions:STFC_STRUCTURE", RequestNamespace = Ns, RequestElementName = "STFC_STRUCTURE", ResponseNamespace = Ns, ResponseElementName = "STFC_STRUCTURE.Response")]
        public void StfcStructure(
            [XmlElement("IMPORTSTRUCT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCTEST importstruct,
            [XmlElement("ECHOSTRUCT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "ECHOSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out RFCTEST echostruct,
            [XmlElement("RESPTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext,
            [XmlArray("RFCTABLE", Form = XmlSchemaForm.Unqualified), XmlArrayItem("item", Form = XmlSchemaForm.Unqualified)]
            [RfcParameter(AbapName = "RFCTABLE", RfcType = RFCTYPE.TABLE, Direction = RFCINOUT.INOUT)] ref RFCTESTTable rfctable)
        {
            // rfctable is sent as INOUT and replaced by the returned table, which is how the tests
            // see two rows after sending one.
            object[] results = SAPInvoke("StfcStructure", new object[] { importstruct, rfctable });
            echostruct = (RFCTEST)results[0];
            resptext = (string)results[1];
            rfctable = (RFCTESTTable)results[2];
        }

        /// <summary>
        /// Same function module, but with RFCTABLE marked IN only and ECHOSTRUCT left out, so the
        /// result array holds just RESPTEXT at index 0.
        /// </summary>
        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void StfcStructureTableIn(
            [XmlElement("IMPORTSTRUCT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCTEST importstruct,
            [XmlElement("RESPTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext,
            [RfcParameter(AbapName = "RFCTABLE", RfcType = RFCTYPE.TABLE, Direction = RFCINOUT.IN)] RFCTESTTable rfctable)
        {
            object[] results = SAPInvoke("StfcStructureTableIn", new object[] { importstruct, rfctable });
            resptext = (string)results[0];
        }

        /// <summary>
        /// RFCTABLE is marked OUT, so only the structure is sent, and the returned table is
        /// results[0].
        /// </summary>
        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void StfcStructureTableOut(
            [XmlElement("IMPORTSTRUCT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCTEST importstruct,
            [RfcParameter(AbapName = "RFCTABLE", RfcType = RFCTYPE.TABLE, Direction = RFCINOUT.OUT)] out RFCTESTTable rfctable)
        {
            object[] results = SAPInvoke("StfcStructureTableOut", new object[] { importstruct });
            rfctable = (RFCTESTTable)results[0];
        }

        /// <summary>
        /// STFC_STRING is mapped twice: here with STRING and XSTRING parameters, and in StfcXmlData
        /// with the same ABAP names typed XMLDATA, each carrying a whole RFCTESTTable.
        /// </summary>
        [RfcMethod(AbapName = "STFC_STRING")]
        public void StfcString(
            [RfcParameter(AbapName = "ISTRING", RfcType = RFCTYPE.STRING, Direction = RFCINOUT.IN)] string istring,
            [RfcParameter(AbapName = "IXSTRING", RfcType = RFCTYPE.XSTRING, Direction = RFCINOUT.IN)] byte[] ixstring,
            [RfcParameter(AbapName = "ESTRING", RfcType = RFCTYPE.STRING, Direction = RFCINOUT.OUT)] out string estring,
            [RfcParameter(AbapName = "EXSTRING", RfcType = RFCTYPE.XSTRING, Direction = RFCINOUT.OUT)] out byte[] exstring)
        {
            object[] results = SAPInvoke("StfcString", new object[] { istring, ixstring });
            estring = (string)results[0];
            exstring = (byte[])results[1];
        }

        [RfcMethod(AbapName = "STFC_STRING")]
        public void StfcXmlData(
            [RfcParameter(AbapName = "ISTRING", RfcType = RFCTYPE.XMLDATA, Direction = RFCINOUT.IN)] RFCTESTTable istring,
            [RfcParameter(AbapName = "ESTRING", RfcType = RFCTYPE.XMLDATA, Direction = RFCINOUT.OUT)] out RFCTESTTable estring)
        {
            object[] results = SAPInvoke("StfcXmlData", new object[] { istring });
            estring = (RFCTESTTable)results[0];
        }

        [RfcMethod(AbapName = "RFC_RAISE_ERROR")]
        [SoapDocumentMethod("urn:sap-com:document:sap:rfc:functions:RFC_RAISE_ERROR", RequestNamespace = Ns, RequestElementName = "RFC_RAISE_ERROR", ResponseNamespace = Ns, ResponseElementName = "RFC_RAISE_ERROR.Response")]
        public void RfcRaiseError(
            [XmlElement("MESSAGETYPE", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "MESSAGETYPE", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 1, Length2 = 2)] string messagetype,
            [XmlElement("STATUS", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "STATUS", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 1, Length2 = 2)] out string status)
        {
            object[] results = SAPInvoke("RfcRaiseError", new object[] { messagetype });
            status = (string)results[0];
        }

        [RfcMethod(AbapName = "BAPI_COMPANY_GETDETAIL")]
        public void BapiCompanyGetdetail(
            [RfcParameter(AbapName = "COMPANYID", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 6, Length2 = 12)] string companyid,
            [RfcParameter(AbapName = "COMPANY_NAME", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 30, Length2 = 60)] out string companyName,
            [RfcParameter(AbapName = "RETURN", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out BAPIRETURN ret)
        {
            object[] results = SAPInvoke("BapiCompanyGetdetail", new object[] { companyid });
            companyName = (string)results[0];
            ret = (BAPIRETURN)results[1];
        }

        /// <summary>
        /// Asynchronous form of StfcStructure; the table goes in by value and comes back from
        /// EndStfcStructure, whose result array has the same order as the synchronous call's.
        /// </summary>
        public IAsyncResult BeginStfcStructure(RFCTEST importstruct, RFCTESTTable rfctable, AsyncCallback callback, object state)
        {
            return BeginSAPInvoke("StfcStructure", new object[] { importstruct, rfctable }, callback, state);
        }

        public void EndStfcStructure(IAsyncResult result, out RFCTEST echostruct, out string resptext, out RFCTESTTable rfctable)
        {
            object[] results = EndSAPInvoke(result);
            echostruct = (RFCTEST)results[0];
            resptext = (string)results[1];
            rfctable = (RFCTESTTable)results[2];
        }

        public IAsyncResult BeginRfcRaiseError(string messagetype, AsyncCallback callback, object state)
        {
            return BeginSAPInvoke("RfcRaiseError", new object[] { messagetype }, callback, state);
        }

        public string EndRfcRaiseError(IAsyncResult result)
        {
            // STATUS is the only output, so it is item 0.
            return (string)EndSAPInvoke(result)[0];
        }

        /// <summary>
        /// Shaped like StfcConnection but bound to STFC_CALLBACK.
        /// </summary>
        [RfcMethod(AbapName = "STFC_CALLBACK")]
        public void StfcCallback(
            [XmlElement("REQUTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "REQUTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string requtext,
            [XmlElement("ECHOTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "ECHOTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string echotext,
            [XmlElement("RESPTEXT", Form = XmlSchemaForm.Unqualified)] [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext)
        {
            object[] results = SAPInvoke("StfcCallback", new object[] { requtext });
            echotext = (string)results[0];
            resptext = (string)results[1];
        }

        /// <summary>
        /// The RfcQueueItem carries the TID, the queue name and a position;
        /// QRfcRunsCallsInQueueOrder shows that calls run by that position, not by their order of
        /// arrival.
        /// </summary>
        [RfcMethod(AbapName = "Z_QUEUE_APPEND")]
        public void QueueAppend(
            [RfcParameter(AbapName = "TEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 40, Length2 = 80)] string text,
            RfcQueueItem item)
        {
            qRfcInvoke("QueueAppend", new object[] { text }, item);
        }

        /// <summary>
        /// Same function module as QueueAppend, sent transactionally under tid; TestServer.Append
        /// logs it together with that TID.
        /// </summary>
        [RfcMethod(AbapName = "Z_QUEUE_APPEND")]
        public void TRfcAppend(
            [RfcParameter(AbapName = "TEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 40, Length2 = 80)] string text,
            RfcTID tid)
        {
            tRfcInvoke("TRfcAppend", new object[] { text }, tid);
        }

        [RfcMethod(AbapName = "RFC_START_PROGRAM")]
        public void StartProgram(
            [RfcParameter(AbapName = "COMMAND", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string command)
        {
            // The result is discarded; a refused command reaches the caller as an
            // RfcAbapException, which the start-program test expects.
            SAPInvoke("StartProgram", new object[] { command });
        }

        [RfcMethod(AbapName = "Z_QUEUE_READ")]
        public void QueueRead(
            [RfcParameter(AbapName = "QNAME", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 24, Length2 = 48)] string qname,
            [RfcParameter(AbapName = "LOG", RfcType = RFCTYPE.STRING, Direction = RFCINOUT.OUT)] out string log)
        {
            // LOG lists the texts run in the queue, joined by commas, and is empty while none has
            // run, as QRfcRunsCallsInQueueOrder checks.
            log = (string)SAPInvoke("QueueRead", new object[] { qname })[0];
        }

        [RfcMethod(AbapName = "Z_NOT_THERE")]
        public void NotThere()
        {
            // TestServer has no handler for Z_NOT_THERE; ServerTests calls it to see how an
            // unknown function is refused.
            SAPInvoke("NotThere", new object[0]);
        }
    }
}
