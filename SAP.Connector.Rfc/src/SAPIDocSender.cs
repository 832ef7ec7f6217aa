/*
 * Reads an IDoc as text lines, sorts them into control and data tables, and sends them to SAP by
 * transactional RFC. The first line must start with EDI_DC, and its seventh and eighth characters
 * choose the path. "40" sends the 40 block tables through IDOC_INBOUND_ASYNCHRONOUS; anything else
 * sends the older block tables through INBOUND_IDOC_PROCESS. ParseIDocStream leaves the tables and
 * the isIDocVersion4 flag in instance fields that SubmitIDoc then reads, so each send depends on
 * the parse just before it.
 */
namespace SAP.Connector
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Drawing;

    using SAP.Connector.Rfc;

    /// <summary>
    /// SAP.Connector class for iDoc sending.
    /// </summary>
    [System.Drawing.ToolboxBitmapAttribute(typeof(EDI_DD_BLOCK), "SAPIDocSender.bmp")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "GetCustomerWebServiceSoap", Namespace = "urn:sap-com:document:sap:soap:functions:uc-style")]
    [System.ComponentModel.ToolboxItemAttribute(true)]
    public class SAPIDocSender : SAPClient
    {
        /// <summary>
        /// Tables for the older format, replaced on each parse of such an IDoc and sent by
        /// INBOUND_IDOC_PROCESS.
        /// </summary>
        private EDI_DC_BLOCKList ediDCList;
        private EDI_DD_BLOCKList ediDDList;

        /// <summary>
        /// Tables for the 40 format, replaced on each parse of a version 40 IDoc; the lists of the
        /// other format keep their last contents.
        /// </summary>
        private EDI_DC40_BLOCKList ediDC40List;
        private EDI_DD40_BLOCKList ediDD40List;

        /// <summary>
        /// Set by ParseIDocStream from the first line and read by SubmitIDoc to pick the RFC call;
        /// false until the first parse.
        /// </summary>
        private bool isIDocVersion4 = false;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SAPIDocSender()
        {
        }

        /// <summary>
        /// Initialize iDoc sender with connection string.
        /// </summary>
        /// <param name="ConnectionString">Connection string for SAP server.</param>
        public SAPIDocSender(string ConnectionString) : base(ConnectionString)
        {
        }
    
        /// <summary>
        /// Sends the older-format control and data tables under the ABAP name INBOUND_IDOC_PROCESS,
        /// with the caller's tid as the transaction ID.
        /// </summary>
        [RfcMethodAttribute(AbapName = "INBOUND_IDOC_PROCESS")]
        internal void TRfcInBoundIDocProcess([RfcParameterAttribute(AbapName = "IDOC_CONTROL", RfcType = RFCTYPE.RFCTYPE_ITAB, Direction = RFCINOUT.IN)] [System.Xml.Serialization.XmlArrayAttribute("IDOC_CONTROL", IsNullable = false)] [System.Xml.Serialization.XmlArrayItemAttribute("EDI_DC_BLOCK", IsNullable = false)] EDI_DC_BLOCKList iDocControl, [RfcParameterAttribute(AbapName = "IDOC_DATA", RfcType = RFCTYPE.RFCTYPE_ITAB, Direction = RFCINOUT.IN)] [System.Xml.Serialization.XmlArrayAttribute("IDOC_DATA", IsNullable = false)] [System.Xml.Serialization.XmlArrayItemAttribute("EDI_DD_BLOCK", IsNullable = false)] EDI_DD_BLOCKList iDocData, RfcTID tid)
        {
            // The string names this method for tRfcInvoke, and the array lists the tables in the
            // same order as the parameters, control first.
            this.tRfcInvoke("TRfcInBoundIDocProcess", new object[] {
                        iDocControl,
                        iDocData}, tid);
        }

        /// <summary>
        /// Same as the method above for the 40 format, sent as IDOC_INBOUND_ASYNCHRONOUS with the
        /// IDOC_CONTROL_REC_40 and IDOC_DATA_REC_40 tables.
        /// </summary>
        [RfcMethodAttribute(AbapName = "IDOC_INBOUND_ASYNCHRONOUS")]
        internal void TRfcIDocInBoundAsynchronous([RfcParameterAttribute(AbapName = "IDOC_CONTROL_REC_40", RfcType = RFCTYPE.RFCTYPE_ITAB, Direction = RFCINOUT.IN)] [System.Xml.Serialization.XmlArrayAttribute("IDOC_CONTROL_REC_40", IsNullable = false)] [System.Xml.Serialization.XmlArrayItemAttribute("EDI_DC40_BLOCK", IsNullable = false)] EDI_DC40_BLOCKList iDocControlRec40, [RfcParameterAttribute(AbapName = "IDOC_DATA_REC_40", RfcType = RFCTYPE.RFCTYPE_ITAB, Direction = RFCINOUT.IN)] [System.Xml.Serialization.XmlArrayAttribute("IDOC_DATA_REC_40", IsNullable = false)] [System.Xml.Serialization.XmlArrayItemAttribute("EDI_DD40_BLOCK", IsNullable = false)] EDI_DD40_BLOCKList iDocDataRec40, RfcTID tid)
        {
            this.tRfcInvoke("TRfcIDocInBoundAsynchronous", new object[] {
                        iDocControlRec40,
                        iDocDataRec40}, tid);
        }

        /// <summary>
        /// Send iDoc to SAP server.
        /// </summary>
        /// <param name="iDoc">TextReader to iDoc.</param>
        /// <param name="tid">RFC Transaction ID</param>
        public void SubmitIDoc(TextReader iDoc, RfcTID tid)
        {
            // Parsing must run first because it sets isIDocVersion4 and builds the fresh lists
            // that the branch below reads.
            ParseIDocStream(iDoc);

            if (isIDocVersion4)
                TRfcIDocInBoundAsynchronous(ediDC40List, ediDD40List, tid);
            else
                TRfcInBoundIDocProcess(ediDCList, ediDDList, tid);
        }

        /// <summary>
        /// Send iDoc to SAP server.
        /// </summary>
        /// <param name="iDocPath">Path to iDoc.</param>
        /// <param name="tid">RFC Transaction ID</param>
        public void SubmitIDoc(string iDocPath, RfcTID tid)
        {
            // The using block disposes the reader even if parsing or the RFC call throws.
            using (StreamReader sr = new StreamReader(iDocPath))
                SubmitIDoc(sr, tid);
        }

        /// <summary>
        /// Parse IDoc Stream and split it into EDI_DC and EDI_DD blocks for both 48 and 40 IDoc versions.
        /// </summary>
        /// <param name="iDoc">TextReader for IDoc.</param>
        private void ParseIDocStream(TextReader iDoc)
        {
            string iDocLine = null;

            if (iDoc == null)
                throw new ArgumentNullException("iDoc", "Invalid IDoc.");

            iDocLine = iDoc.ReadLine();
            // The length check guards the Substring below, which needs eight characters; a null
            // first line means the reader was empty.
            if (iDocLine == null ||
                iDocLine.Length < 8 ||
                !iDocLine.StartsWith("EDI_DC"))
                throw new ArgumentException("Invalid IDoc.", "iDoc");

            // A first line beginning EDI_DC40 gives "40" here and selects the 40 format; any other
            // two characters fall to the older format.
            string version = iDocLine.Substring(6, 2);
            isIDocVersion4 = version == "40";

            if (isIDocVersion4)
            {
                ediDC40List = new EDI_DC40_BLOCKList();
                ediDD40List = new EDI_DD40_BLOCKList();

                // The loop starts with the first line already read, so the header lands in the
                // control list too, and it then reads until ReadLine returns null.
                for (; iDocLine != null; iDocLine = iDoc.ReadLine())
                {
                    if (iDocLine.StartsWith("EDI_DC"))
                    {
                        EDI_DC40_BLOCK row40 = new EDI_DC40_BLOCK();
                        row40.Block = iDocLine;
                        ediDC40List.Add(row40);
                    }
                    else
                    {
                        // Every line that does not begin with EDI_DC becomes a data row holding
                        // the raw line text, and that includes an empty line.
                        EDI_DD40_BLOCK row40 = new EDI_DD40_BLOCK();
                        row40.Block = iDocLine;
                        ediDD40List.Add(row40);
                    }
                }
            }
            else
            {
                ediDCList = new EDI_DC_BLOCKList();
                ediDDList = new EDI_DD_BLOCKList();

                // Same split for the older format. A reader with lines EDI_DC..., A, EDI_DC..., B
                // ends with two control rows and two data rows, each list in reading order.
                for (; iDocLine != null; iDocLine = iDoc.ReadLine())
                {
                    if (iDocLine.StartsWith("EDI_DC"))
                    {
                        EDI_DC_BLOCK row48 = new EDI_DC_BLOCK();
                        row48.Block = iDocLine;
                        ediDCList.Add(row48);
                    }
                    else
                    {
                        EDI_DD_BLOCK row48 = new EDI_DD_BLOCK();
                        row48.Block = iDocLine;
                        ediDDList.Add(row48);
                    }
                }
            }
        }


    }

}
