/*
 * Describes one IDoc data record as seven character fields for RFC marshalling. Each property is a
 * plain get/set over its backing field, with no checks or trimming. The field attributes lay the
 * fields end to end: each Offset is the previous Offset plus Length, from Segnam 0+30=30 for Mandt
 * through Hlevel 61+2=63 for Sdata. Sdata's 63+1000 then ends at the structure Length of 1063.
 * Every Length2 and Offset2 is exactly twice its Length and Offset, which matches the structure's
 * Length2 of 2126.
 */
namespace SAP.Connector.Rfc {
    using System;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [RfcStructureAttribute(AbapName = "EDI_DD40", Length = 1063, Length2 = 2126)]
    internal class EDI_DD40 : SAPStructure {
        
        /// <summary>
        /// Nothing here pads or cuts a value to its declared Length; the fixed width comes only
        /// from the attribute on each property.
        /// </summary>
        private string _Segnam;
        
        private string _Mandt;
        
        private string _Docnum;
        
        private string _Segnum;
        
        private string _Psgnum;
        
        private string _Hlevel;
        
        /// <summary>
        /// Sdata is the largest field, 1000 characters at offset 63, and fills all the room after
        /// the six leading fields.
        /// </summary>
        private string _Sdata;
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Segnam", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Offset = 0, Length2 = 60, Offset2 = 0)]
        public string Segnam {
            get {
                return this._Segnam;
            }
            set {
                this._Segnam = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Mandt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 30, Length2 = 6, Offset2 = 60)]
        public string Mandt {
            get {
                return this._Mandt;
            }
            set {
                this._Mandt = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Docnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 16, Offset = 33, Length2 = 32, Offset2 = 66)]
        public string Docnum {
            get {
                return this._Docnum;
            }
            set {
                this._Docnum = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Segnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 49, Length2 = 12, Offset2 = 98)]
        public string Segnum {
            get {
                return this._Segnum;
            }
            set {
                this._Segnum = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Psgnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 55, Length2 = 12, Offset2 = 110)]
        public string Psgnum {
            get {
                return this._Psgnum;
            }
            set {
                this._Psgnum = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Hlevel", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 61, Length2 = 4, Offset2 = 122)]
        public string Hlevel {
            get {
                return this._Hlevel;
            }
            set {
                this._Hlevel = value;
            }
        }
        
        /// <remarks/>
        [RfcFieldAttribute(AbapName = "Sdata", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1000, Offset = 63, Length2 = 2000, Offset2 = 126)]
        public string Sdata {
            get {
                return this._Sdata;
            }
            set {
                this._Sdata = value;
            }
        }
    }
}
