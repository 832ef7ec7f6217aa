/*
 * Holds one record of the X030L structure as plain properties, so the connector can move it over
 * RFC and serialize it to XML. Each property carries two attributes: an XML element name, and an
 * RFC field description giving the type, two widths and two start offsets. The offsets give two
 * layouts that differ only for CHAR fields, which take twice their first width in the second
 * layout; BYTE fields keep the same width in both. The properties only get and set their backing
 * fields, with no checks, conversion or copying.
 */
using System.Xml.Serialization;
using SAP.Connector;
using SAP.Connector.Rfc;
namespace SAP.Connector.Rfc
{
    /// <remarks/>
    [XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
    [RfcStructureAttribute(AbapName="X030L", Length=147, Length2=254)]
    public class X030L : SAPStructure
    {

        /// <summary>
        /// Backing field for Tabname, declared as CHAR 30/60, so it fills offsets 0 to 29 in the
        /// first layout and 0 to 59 in the second.
        /// </summary>
        private string _Tabname;

        /// <summary>
        /// One CHAR starting at 30/60, directly after the previous field (0 + 30 and 0 + 60), with
        /// no padding between them.
        /// </summary>
        private string _Dbase;

        /// <summary>
        /// A 16-byte BYTE field at 31/62; because BYTE widths are not doubled, the gap between the
        /// two layouts stays at 31 across it.
        /// </summary>
        private byte[] _Uuid;

        /// <summary>
        /// First of three 14-character stamps: 31 + 16 = 47 and 62 + 16 = 78, and each one moves
        /// the next start by 14 and 28.
        /// </summary>
        private string _Crstamp;

        private string _Abstamp;

        private string _Dystamp;

        /// <summary>
        /// First BYTE field after the stamps: 89 = 47 + 3 × 14 and 162 = 78 + 3 × 28, so the
        /// layouts are 73 apart from here on.
        /// </summary>
        private byte[] _Fldcnt;

        /// <summary>
        /// A 4-byte field at 91/164, so the next field starts at 95/168.
        /// </summary>
        private byte[] _Tablen;

        private byte[] _Keycnt;

        private byte[] _Keylen;

        private byte[] _Clpos;

        private string _Tabtype;

        /// <summary>
        /// Single CHAR at 100/174, straight after the one-character TABTYPE field at 99/172, which
        /// pushes the second layout two bytes further.
        /// </summary>
        private string _Tabform;

        /// <summary>
        /// A 30/60 CHAR field at 101/176, so the byte field after it starts at 131/236.
        /// </summary>
        private string _Refname;

        /// <summary>
        /// Starts a run of six single-byte fields at 131 to 136 in the first layout and 236 to 241
        /// in the second.
        /// </summary>
        private byte[] _Flagbyte;

        private byte[] _Exrout;

        private byte[] _Flag3;

        private byte[] _Flag4;

        private byte[] _Flag5;

        private byte[] _Flag6;

        /// <summary>
        /// Last CHAR field: one character at 137/242 that moves the next field to 138/244.
        /// </summary>
        private string _Bufstate;

        private byte[] _Bufparm;

        private byte[] _Align;

        private byte[] _Pointerlg;

        private byte[] _Unicodelg;

        private byte[] _Compcnt;

        /// <summary>
        /// Last field: 2 bytes at 145/251, so the first layout ends at 147, the Length given on the
        /// class attribute.
        /// </summary>
        private byte[] _Leafcnt;

        /// <remarks/>
        [XmlElementAttribute("TABNAME")]
        [RfcFieldAttribute("TABNAME", RFCTYPE.RFCTYPE_CHAR, 30, 60, 0, 0, 0)]
        public string Tabname
        {
            get
            {
                // Returns the stored reference, which is null until something assigns the field.
                return this._Tabname;
            }
            set
            {
                // Stores the value as given, with no check against the 30-character width declared
                // in the attribute and no null check.
                this._Tabname = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("DBASE")]
        [RfcFieldAttribute("DBASE", RFCTYPE.RFCTYPE_CHAR, 1, 2, 0, 30, 60)]
        public string Dbase
        {
            get
            {
                return this._Dbase;
            }
            set
            {
                this._Dbase = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("UUID")]
        [RfcFieldAttribute("UUID", RFCTYPE.RFCTYPE_BYTE, 16, 16, 0, 31, 62)]
        public byte[] Uuid
        {
            get
            {
                // Hands out the same array instance, so changing its bytes changes this record.
                return this._Uuid;
            }
            set
            {
                // Keeps the caller's array itself, not a copy, and does not check that it holds
                // the declared 16 bytes.
                this._Uuid = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("CRSTAMP")]
        [RfcFieldAttribute("CRSTAMP", RFCTYPE.RFCTYPE_CHAR, 14, 28, 0, 47, 78)]
        public string Crstamp
        {
            get
            {
                return this._Crstamp;
            }
            set
            {
                this._Crstamp = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("ABSTAMP")]
        [RfcFieldAttribute("ABSTAMP", RFCTYPE.RFCTYPE_CHAR, 14, 28, 0, 61, 106)]
        public string Abstamp
        {
            get
            {
                return this._Abstamp;
            }
            set
            {
                this._Abstamp = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("DYSTAMP")]
        [RfcFieldAttribute("DYSTAMP", RFCTYPE.RFCTYPE_CHAR, 14, 28, 0, 75, 134)]
        public string Dystamp
        {
            get
            {
                return this._Dystamp;
            }
            set
            {
                this._Dystamp = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLDCNT")]
        [RfcFieldAttribute("FLDCNT", RFCTYPE.RFCTYPE_BYTE, 2, 2, 0, 89, 162)]
        public byte[] Fldcnt
        {
            get
            {
                return this._Fldcnt;
            }
            set
            {
                // Stores whatever array is passed, so it can differ from the declared 2-byte
                // width.
                this._Fldcnt = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("TABLEN")]
        [RfcFieldAttribute("TABLEN", RFCTYPE.RFCTYPE_BYTE, 4, 4, 0, 91, 164)]
        public byte[] Tablen
        {
            get
            {
                return this._Tablen;
            }
            set
            {
                this._Tablen = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("KEYCNT")]
        [RfcFieldAttribute("KEYCNT", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 95, 168)]
        public byte[] Keycnt
        {
            get
            {
                return this._Keycnt;
            }
            set
            {
                this._Keycnt = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("KEYLEN")]
        [RfcFieldAttribute("KEYLEN", RFCTYPE.RFCTYPE_BYTE, 2, 2, 0, 96, 169)]
        public byte[] Keylen
        {
            get
            {
                return this._Keylen;
            }
            set
            {
                this._Keylen = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("CLPOS")]
        [RfcFieldAttribute("CLPOS", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 98, 171)]
        public byte[] Clpos
        {
            get
            {
                return this._Clpos;
            }
            set
            {
                this._Clpos = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("TABTYPE")]
        [RfcFieldAttribute("TABTYPE", RFCTYPE.RFCTYPE_CHAR, 1, 2, 0, 99, 172)]
        public string Tabtype
        {
            get
            {
                return this._Tabtype;
            }
            set
            {
                this._Tabtype = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("TABFORM")]
        [RfcFieldAttribute("TABFORM", RFCTYPE.RFCTYPE_CHAR, 1, 2, 0, 100, 174)]
        public string Tabform
        {
            get
            {
                return this._Tabform;
            }
            set
            {
                this._Tabform = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("REFNAME")]
        [RfcFieldAttribute("REFNAME", RFCTYPE.RFCTYPE_CHAR, 30, 60, 0, 101, 176)]
        public string Refname
        {
            get
            {
                return this._Refname;
            }
            set
            {
                // Stores the string as is, with no check against the declared 30-character width.
                this._Refname = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLAGBYTE")]
        [RfcFieldAttribute("FLAGBYTE", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 131, 236)]
        public byte[] Flagbyte
        {
            get
            {
                return this._Flagbyte;
            }
            set
            {
                this._Flagbyte = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("EXROUT")]
        [RfcFieldAttribute("EXROUT", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 132, 237)]
        public byte[] Exrout
        {
            get
            {
                return this._Exrout;
            }
            set
            {
                this._Exrout = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLAG3")]
        [RfcFieldAttribute("FLAG3", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 133, 238)]
        public byte[] Flag3
        {
            get
            {
                return this._Flag3;
            }
            set
            {
                this._Flag3 = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLAG4")]
        [RfcFieldAttribute("FLAG4", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 134, 239)]
        public byte[] Flag4
        {
            get
            {
                return this._Flag4;
            }
            set
            {
                this._Flag4 = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLAG5")]
        [RfcFieldAttribute("FLAG5", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 135, 240)]
        public byte[] Flag5
        {
            get
            {
                return this._Flag5;
            }
            set
            {
                this._Flag5 = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("FLAG6")]
        [RfcFieldAttribute("FLAG6", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 136, 241)]
        public byte[] Flag6
        {
            get
            {
                return this._Flag6;
            }
            set
            {
                this._Flag6 = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("BUFSTATE")]
        [RfcFieldAttribute("BUFSTATE", RFCTYPE.RFCTYPE_CHAR, 1, 2, 0, 137, 242)]
        public string Bufstate
        {
            get
            {
                return this._Bufstate;
            }
            set
            {
                // Holds a single CHAR field by declaration, but the setter takes a string of any
                // length.
                this._Bufstate = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("BUFPARM")]
        [RfcFieldAttribute("BUFPARM", RFCTYPE.RFCTYPE_BYTE, 2, 2, 0, 138, 244)]
        public byte[] Bufparm
        {
            get
            {
                return this._Bufparm;
            }
            set
            {
                this._Bufparm = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("ALIGN")]
        [RfcFieldAttribute("ALIGN", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 140, 246)]
        public byte[] Align
        {
            get
            {
                return this._Align;
            }
            set
            {
                this._Align = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("POINTERLG")]
        [RfcFieldAttribute("POINTERLG", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 141, 247)]
        public byte[] Pointerlg
        {
            get
            {
                return this._Pointerlg;
            }
            set
            {
                this._Pointerlg = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("UNICODELG")]
        [RfcFieldAttribute("UNICODELG", RFCTYPE.RFCTYPE_BYTE, 1, 1, 0, 142, 248)]
        public byte[] Unicodelg
        {
            get
            {
                return this._Unicodelg;
            }
            set
            {
                this._Unicodelg = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("COMPCNT")]
        [RfcFieldAttribute("COMPCNT", RFCTYPE.RFCTYPE_BYTE, 2, 2, 0, 143, 249)]
        public byte[] Compcnt
        {
            get
            {
                return this._Compcnt;
            }
            set
            {
                this._Compcnt = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("LEAFCNT")]
        [RfcFieldAttribute("LEAFCNT", RFCTYPE.RFCTYPE_BYTE, 2, 2, 0, 145, 251)]
        public byte[] Leafcnt
        {
            get
            {
                // Returns the stored array reference, which is shared with whoever set it.
                return this._Leafcnt;
            }
            set
            {
                this._Leafcnt = value;
            }
        }
    }
}
