namespace SAP.Connector {
    using System;
    using SAP.Connector.Rfc;
    using System.Text;

    #region class SAPConnection
    /// <summary>
    /// Represents a connection to SAP system.
    /// </summary>
    [Serializable()]
    public class SAPConnection : SAP.Connector.Connection
    {
        
        /// <summary>
        /// Name constants declared here but not read by any code in this class.
        /// </summary>
        const string SAP_CONNECTION = "SAPConnection";
        const string VALIDATE_RFC_STRUCTURE = "ValidateRfcStructure";

        /// <summary>
        /// The native handle is only meaningful inside this process, so it is not serialized. A
        /// deserialized copy reads as closed (IsOpen false) until it is opened again.
        /// </summary>
        [NonSerialized]
        internal int hRfc = 0; /* the Rfc connection handle */
        bool disposed = false;

        string connString = "";
        System.Text.Encoding encoding = null;

        internal string languageCode = "";
        /// <summary>
        /// Per-process helper objects. They are not serialized and are rebuilt or reset after a
        /// reopen.
        /// </summary>
        [NonSerialized]
        internal System.Text.UTF8Encoding utf8Encoding = null;
        [NonSerialized]
        internal bool IsPartnerUnicodeSystem = false;

        [NonSerialized]
        internal RFC_ATTRIBUTES attr = new RFC_ATTRIBUTES();
        [NonSerialized]
        RFC_ERROR_INFO_EX rfcerrInfo = new RFC_ERROR_INFO_EX();

        /// <summary>
        /// Seeded from Config in every constructor and again in ReSet, so each reuse starts from
        /// the configured default.
        /// </summary>
        internal bool bValidateRfcStructure = false;
        
        //to improve performance.
        [NonSerialized]
        internal PerformanceData performanceData = new PerformanceData();

        ///<summary>
        /// Constructor. Creates a new instance of SAP.Connector.SAPConnection class. <br></br>
        /// Empty Constructor does not set RFC connection string. Set ConnectionString property to set RFC connection string.
        /// </summary>
        public SAPConnection()
        {
            bValidateRfcStructure = Config.Instance.ValidateRfcStructures;
        }

        ///<summary>
        /// Constructor. Creates a new instance of SAP.Connector.SAPConnection class with a specified RFC connection string. <br></br>
        /// </summary>
        public SAPConnection(string connString)
        {
            bValidateRfcStructure = Config.Instance.ValidateRfcStructures;

            // A null or empty string leaves connString as "" and is not an error here. Open then
            // fails inside the library.
            if (connString == null || connString.Length == 0)
                return;

            this.connString = connString;
            return;
        }

        /// <summary>
        /// Constructor. Creates a new instance of SAP.Connector.SAPConnection class from a specified IDestination.
        /// </summary>
        public SAPConnection(IDestination dest) : base(dest)
        {
            bValidateRfcStructure = Config.Instance.ValidateRfcStructures;
        }

        /// <summary>
        /// MemberwiseClone copies field values, so the copy keeps the live handle and refers to the
        /// same attr and performanceData objects as this instance.
        /// </summary>
        internal SAPConnection ShallowCopy()
        {
            return (SAPConnection)MemberwiseClone();
        }

        /// <summary>
        /// Server-side constructor. With an empty programId the given connString is used as it is.
        /// Otherwise -a/-g/-x options are built and the extra connString is appended after a space.
        /// </summary>
        internal SAPConnection(string programId, string gwhost, string sapgwxx,
            string codepage, string connString)
        {
            string format = "";
            char[] quotedChars = new char[]{' ', ',', '"'};
            if (programId.Length == 0)
            {
                this.connString = connString;
            }
            else
            {
                // A programId holding a space, comma or double quote is wrapped in quotes. For
                // example "MY PROG", gateway host "h" and service "sapgw00" give -a"MY PROG" -gh
                // -xsapgw00.
                if (programId.IndexOfAny(quotedChars) != -1)
                    format = "-a\"{0}\" -g{1} -x{2}";
                else
                    format = "-a{0} -g{1} -x{2}";

                this.connString = 
                    string.Format(format, programId, gwhost, sapgwxx);
                
                if (connString.Length > 0)
                    this.connString += (" " + connString);
            }

            // Kept in attr so that Accept can later build the encoding from it.
            attr.own_codepage = codepage;
            bValidateRfcStructure = Config.Instance.ValidateRfcStructures;
        }
        ////// New: IsOpen
        /// <summary>
        /// Returns a value indicating whether the connection is open.
        /// Note: for backward compatible - server connection is opend by default
        /// and client connection is opened after a successful logon
        /// </summary>
        public override bool IsOpen
        {
            // Only a positive handle counts as open. ReSet sets the handle to 0.
            get { return hRfc>0; }
        }

        //// New: OpenResources
        /// <summary>
        /// a wrapper function hooked up the NCoContext's BeforeCall event to call connection's implementation.
        /// Implement your NCo 2.0 connection's open logic here.
        /// </summary>
        protected override int OpenResources()
        {
            return RfcOpen();
        }

        ///<summary>
        /// Calls RfcOpenEx.<br></br>
        /// Opens a connection to an external RFC client program or to the SAP gateway of an SAP R/3 system. 
        /// Returns the RFC connection handle; throws an RfcException on failure. 
        /// </summary>    
        internal int RfcOpen()
        {
            // Each attempt gets a fresh error record so an earlier failure is not reported again.
            rfcerrInfo = new RFC_ERROR_INFO_EX();
            // Parsed before the open so that an open failure can already format its message in the
            // requested language.
            SetLanguageCode(connString);
            hRfc = RfcApi.RfcOpenEx(connString, rfcerrInfo);
            if (hRfc > 0)
            {
                RfcApi.RfcGetAttributes(hRfc, attr);
                // The real partner code page is preferred when the library reports one; the plain
                // partner code page is the fallback.
                if (attr.real_partner_codepage.Length > 0)
                    InitEncoding(attr.real_partner_codepage);
                else
                    InitEncoding(attr.partner_codepage);
                // ReSet suppressed finalization, so a reopened instance must be registered again
                // to have its handle released on finalization.
                if (disposed)
                {
                    GC.ReRegisterForFinalize(this);
                    disposed = false;
                }                    
            }
            else
            {
                // ThrowRfcException always throws, so the handle is returned only on success.
                ThrowRfcException(rfcerrInfo, null, languageCode);
            }
            return hRfc;
        }

        /// <summary>
        /// Reads the value after LANG= up to the next space, upper-cased. For example "ASHOST=x
        /// LANG=de CLIENT=1" gives "DE". If LANG= ends the string or is directly followed by a
        /// space, languageCode keeps its previous value.
        /// </summary>
        private void SetLanguageCode(string connString)
        {
            string upperString = connString.ToUpper();
            int langLoc = upperString.IndexOf("LANG=");
            if (langLoc != -1)
            {
                if (upperString.Length <= langLoc + 5)
                    return;

                int spaceLoc = upperString.IndexOf(' ', langLoc);
                if (spaceLoc != -1)
                {
                    int len = spaceLoc - langLoc - 5; //5 for LANG=
                    if (len > 0)
                        languageCode = upperString.Substring(langLoc + 5, len);
                }
                else
                {
                    languageCode = upperString.Substring(langLoc + 5);
                }
            }
        }

        ///<summary>
        /// Calls RfcAcceptext<br></br>
        /// Accepts an RFC call on the connection string and returns the RFC connection handle. Throws an RfcException in the case of error.
        /// </summary>
        public int Accept()
        {
            // Server-side accept. The encoding comes from own_codepage, which the internal
            // constructor set, not from partner attributes.
            if (connString == null || connString.Length == 0)
                throw new System.ArgumentException("Invalidate connection string.");

            hRfc = RfcApi.RfcAcceptExt(connString);
            if (hRfc > 0)
            {
                InitEncoding(attr.own_codepage);
                if (disposed)
                {
                    GC.ReRegisterForFinalize(this);
                    disposed = false;
                }                    
            }
            else
            {
                // RfcAcceptExt returns no error record, so the library's last error is fetched
                // explicitly.
                rfcerrInfo = new RFC_ERROR_INFO_EX();
                RfcApi.RfcLastErrorEx(rfcerrInfo);
                ThrowRfcException(rfcerrInfo, null, null);
            }
            return hRfc;
        }

        //// New: CloseResources
        /// <summary>
        /// a wrapper function hooked up the NCoContext's BeforeCall event to call connection's implementation.
        /// Implement your NCo 2.0 connection's close logic here.
        /// </summary>
        protected override void CloseResources()
        {
            // The lock keeps two concurrent closes from both passing the handle check and closing
            // the same handle.
            lock (this)
            {
                if (hRfc > 0)
                    RfcApi.RfcClose(hRfc);
                ReSet();
            }
        }
        
        ///<summary>
        /// Calls RfcClose<br></br>
        /// Closes a connection to an external RFC client program or to the SAP gateway. 
        /// </summary>
        internal void RfcClose()
        {
            CloseResources();
        }

        /// <summary>
        /// Returns the object to its unopened state, including an empty connString. It also
        /// suppresses finalization, so a reset instance no longer touches any handle.
        /// </summary>
        private void ReSet()
        {
            rfcerrInfo = new RFC_ERROR_INFO_EX();
            hRfc = 0;
            attr = new RFC_ATTRIBUTES();
            IdleTime = 0;
            connString = "";
            IsPartnerUnicodeSystem = false;

            performanceData.Clear();

            bValidateRfcStructure = Config.Instance.ValidateRfcStructures; 

            GC.SuppressFinalize(this);
            disposed = true;
        }
        // New: PrepareForPooling
        /// <summary>
        /// Implement NCo 2.0 connection's cleanup logic for reusing a connection.
        /// This method is called while a connection is released to connection pool.
        /// Return null if connection should be closed rather than pooled.
        /// </summary>
        public override Connection PrepareForPooling()
        {
            // A copy that holds the live handle goes to the pool. This instance is reset, so it
            // neither closes nor finalizes that handle. Null means nothing was pooled.
            if( hRfc!=0 )
            {
                RFC_RC rc = RFC_RC.RFC_OK;
                // Connections whose sysid is "(extern)" are always closed rather than pooled.
                if( attr.sysid=="(extern)" )
                {
                    CloseResources();
                    return null;
                }
                // With KeepContext set, the session context is kept and rc stays RFC_OK, so the
                // connection is pooled as it is.
                if(!Config.Instance.ConnectionPool.KeepContext)
                {
                    rc = (RFC_RC)RfcApi.RfcCleanupContext(hRfc);
                }
                if (rc == RFC_RC.RFC_OK)
                {
                    IdleTime = 0;
                    SAPConnection conn = ShallowCopy();
                    ReSet();
                    return conn;
                }
                // A failed context cleanup makes the connection unfit for reuse, so it is closed
                // and null is returned.
                NCoTrace.WriteWarning("RfcCleanupContext failed." +
                                      " Closing connection");
                Close();
            }
            return null;
        }

        /// <summary>
        /// Never returns normally. It logs the message, then throws the exception subtype that
        /// matches the error group; unknown groups get the base RfcException.
        /// </summary>
        internal static void ThrowRfcException(RFC_ERROR_INFO_EX rfcerrInfo, System.Text.Encoding encoding, string languageCode)
        {
            string message = rfcerrInfo.GetErrorMessage(encoding, languageCode);
            NCoTrace.WriteError(message);
            
            switch (rfcerrInfo.group)
            {
                case RFC_ERROR_GROUP.RFC_ERROR_LOGON_FAILURE:
                    throw new RfcLogonException(rfcerrInfo.key, message);
                case RFC_ERROR_GROUP.RFC_ERROR_COMMUNICATION:
                    throw new RfcCommunicationException(rfcerrInfo.key, message);
                case RFC_ERROR_GROUP.RFC_ERROR_SYSTEM_FAILURE:
                    throw new RfcSystemException(rfcerrInfo.key, message);
                case RFC_ERROR_GROUP.RFC_ERROR_ABAP_EXCEPTION:
                    throw new RfcAbapException(rfcerrInfo.key, message);
                default:
                    throw new RfcException(rfcerrInfo.group, rfcerrInfo.key, message);
            }
        }

        //// Helpers for internal use
        private static int GetMSCodepageFromSAPCodepage(string sapCP)
        {
            switch (sapCP)
            {
                case "0120": return 1252; //cp1252
                case "0410": return 1250; //cp1250
                case "0500": return 1251; //cp1251
                case "0610": return 1254; //cp1254
                case "0700": return 1253; //cp1253
                case "0800": return 1255; //cp1255
                case "1100": return 1252; //cp1252
                case "1160": return 1252; //cp1252
                case "1401": return 28592; //iso8859-2
                case "1404": return 1250; //cp1250
                case "1405": return 1250; //cp1250
                case "1500": return 28595; //iso8859-5
                case "1504": return 1251; //cp1251
                case "1610": return 1254; //cp1254
                case "1614": return 1254; //cp1254
                case "1700": return 28597; //iso8859-7
                case "1704": return 1253; //cp1253
                case "1800": return 1255; //cp1255
                case "1804": return 1255; //cp1255
                case "1810": return 1255; //cp1255
                case "1900": return 28594; //iso8859-4
                case "1904": return 1257; //cp1257
                case "4102": return 1201; //unicode bigendian
                case "4103": return 1200; //unicode
                case "4110": return 65001; //utf-8
                case "6300": return 932; // EUC-JP
                case "8000": return 932; // shift-jis
                case "8004": return 932; // csshiftjis
                case "8300": return 950; // ZHTG
                case "8304": return 950; // x-Chinese-Big5
                case "8340": return 950; // CN-HK
                case "8341": return 950; // BIG5-CP950
                case "8400": return 936; // ZHCN
                case "8404": return 936; // GB2312
                case "8500": return 949; // KOKR
                case "8504": return 949; // ksc56011987
                case "8600": return 874; // TH
                case "8604": return 874; // TIS620-2533
                case "8700": return 1256; // AR
                case "8704": return 1256; // 1256
                default: return 1252; // en
            }
        }

        /// <summary>
        /// Translates the IBM-style codes below 1000 into their SAP equivalents. Unknown codes
        /// become "1100".
        /// </summary>
        private static string GetSAPCodepageFromIBMCodepage(string ibmCP)
        {
            switch (ibmCP)
            {
                case "0120": return "1100"; //cp1252
                case "0410": return "1404"; //cp1250
                case "0500": return "1504"; //cp1251
                case "0610": return "1614"; //cp1254
                case "0700": return "1704"; //cp1253
                case "0800": return "1804"; //cp1255
                default: return "1100";
            }
        }

        internal void InitEncoding(string sapCodepage)
        {
            // This is a string comparison, so it relies on fixed four-digit codes. For example
            // "0410" sorts before "1000", becomes "1404" and then maps to 1250.
            if (sapCodepage.CompareTo("1000") < 0) // sapCodepage is in IBM format
            {
                sapCodepage = GetSAPCodepageFromIBMCodepage(sapCodepage);
            }

            int msCP = GetMSCodepageFromSAPCodepage(sapCodepage);
            // Construct Mapping from sap codepage to ms codepage
            encoding = System.Text.Encoding.GetEncoding(msCP);

            // Only the UTF-16 code pages 1200 and 1201 mark the partner as Unicode. UTF-8 (65001)
            // does not.
            switch (msCP)
            {
                case 1200: IsPartnerUnicodeSystem = true; break;
                case 1201: IsPartnerUnicodeSystem = true; break;
                default: IsPartnerUnicodeSystem = false; break;
            }

            if (sapCodepage != null && sapCodepage.Length > 0)
            {
                // The library is told the same code page, and it is recorded as own_codepage, so
                // both sides convert alike.
                RfcApi.RfcSetCodePage(hRfc, sapCodepage);
                attr.own_codepage = sapCodepage;
            }
        }

        /// <summary>
        /// Re-reads attributes and rebuilds the encoding only when the partner code page has
        /// changed, which avoids needless RfcSetCodePage calls.
        /// </summary>
        internal void ResetEncoding()
        {
            string old = attr.partner_codepage;
            RfcApi.RfcGetAttributes(hRfc, attr);
            if (old != attr.partner_codepage)
            {
                InitEncoding(attr.partner_codepage);
            }
        }

        ///<summary>
        /// Property ConnectionString specifies or returns RFC connection string for the connection. <br></br>
        /// The connection will close before the connection string changes.
        /// </summary>
        public override string ConnectionString
        {
            get { return connString; }
            set
            {
                // An open connection is closed first, so a new string never applies to a live
                // handle. Null is stored as "".
                if (hRfc != 0)
                    Close();
                if (value != null)
                    connString = value;
                else
                    connString = "";
            }
        }

        /// <summary>
        /// Specifies the handle of the underlying RFC connection.
        /// </summary>
        public int RfcHandle
        {
            get { return hRfc; }
            set
            {
                // Assigning the same handle does nothing. Zero or a negative value closes the
                // connection.
                if (hRfc == value) return;
                
                if (value > 0)
                {
                    if (hRfc > 0)
                        CloseResources();

                    // The new handle is checked by reading its attributes. Only if that succeeds
                    // is it adopted.
                    RFC_RC rc = (RFC_RC)RfcApi.RfcGetAttributes(value, attr);
                    if (rc == RFC_RC.RFC_OK)
                    {
                        string cp = 
                            (attr.real_partner_codepage.Length > 0) ? attr.real_partner_codepage : attr.partner_codepage;
                        // Assigned before InitEncoding, because InitEncoding sends the code page
                        // to hRfc.
                        hRfc = value;
                        InitEncoding(cp);
                        if (disposed)
                        {
                            GC.ReRegisterForFinalize(this);
                            disposed = false;
                        }
                    }
                    else
                        throw new System.ArgumentException("Invalid Rfc handle " + value.ToString());
                }
                else
                    Close();
            }
        }

        /// <summary>
        /// Returns SAP Single-sign-on ticket for logon.
        /// </summary>
        public static string GetSAPSSOTicket(string connString, int version)
        {
            // The ticket buffer holds 2048 characters. Version 1 requests getsso=1; any other
            // version requests getsso2=1.
            int maxTicketLength = 2048;
            string sso = " getsso2=1";
            if (version == 1)
                sso = " getsso=1";
            
            if (connString == null || connString.Length == 0)
                throw new System.ArgumentException("Invalidate connection string.");

            connString += sso;
            string langCode = "EN";
            RFC_ERROR_INFO_EX rfcerrInfo = new RFC_ERROR_INFO_EX();
            // The message language defaults to "EN". When LANG= is present, exactly the two
            // characters after it are taken.
            string upperString = connString.ToUpper();
            int langLoc = upperString.IndexOf("LANG=");
            if (langLoc != -1)
                langCode = upperString.Substring(langLoc+5, 2);

            int hRfc = RfcApi.RfcOpenEx(connString, rfcerrInfo);
            if (hRfc > 0)
            {
                StringBuilder ticket = new StringBuilder(maxTicketLength);
                RFC_RC rc = RfcApi.RfcGetTicket(hRfc, ticket);
                // The temporary connection is closed before the result is checked, so it is
                // released on both success and failure.
                RfcApi.RfcClose(hRfc);

                if (rc == RFC_RC.RFC_OK)
                    return ticket.ToString();
                else
                {
                    RfcApi.RfcLastErrorEx(rfcerrInfo);
                    ThrowRfcException(rfcerrInfo, null, langCode);
                }
            }
            else
                ThrowRfcException(rfcerrInfo, null, langCode);
            // Never reached, because ThrowRfcException always throws. It only satisfies the
            // compiler's return requirement.
            return "";
        }

        /// <summary>
        /// System ID
        /// </summary>
        public string SystemID 
        {
            get { return attr.sysid; }
        }

        /// <summary>
        /// Application server name
        /// </summary>
        public string ApplicationServer
        {
            get { return attr.partner_host; }
        }

        /// <summary>
        /// System number
        /// </summary>
        public string SystemNumber
        {
            get { return attr.systnr; }
        }

        /// <summary>
        /// Code page of partner system
        /// </summary>
        public string PartnerCodepage
        {
            // Returns the real partner code page, which can be empty even when partner_codepage is
            // set.
            get { return attr.real_partner_codepage; }
        }

        /// <summary>
        /// Code page of .NET connector system
        /// </summary>
        public string OwnCodepage
        {
            get { return attr.own_codepage; }
            set { attr.own_codepage = value; }
        }

        /// <summary>
        /// Release of a server system. Shows the current software release.
        /// </summary>
        public string SystemRelease
        {
            get { return attr.partner_rel; }
        }

        /// <summary>
        /// Release of a server kernel. Returns info about the current software kernel release.
        /// </summary>
        public string KernelRelease
        {
            get { return attr.kernel_rel; }
        }

        /// <summary>
        /// Encoding for current code page
        /// </summary>
        public System.Text.Encoding CodepageEncoding
        {
            // A value set here is replaced by the next InitEncoding, which runs on open, accept or
            // a handle change.
            get { return encoding; }
            set { encoding = value; }
        }

        /// <summary>
        /// Whether to validate RFC structures for invoke/packing.
        /// </summary>
        public bool ShouldValidateRfcStructure 
        {
            get { return bValidateRfcStructure; }
            set { bValidateRfcStructure = value; }
        }

        /// <summary>
        /// The error record from the last open or accept attempt; it is replaced on every attempt
        /// and on reset.
        /// </summary>
        internal RFC_ERROR_INFO_EX RfcErrInfo
        {
            get { return rfcerrInfo; }
        }

        public PerformanceData Performance
        {
            get
            {
                return performanceData;
            }
        }
    }
    #endregion
}
