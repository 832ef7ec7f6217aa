/*
 * Holds one IDoc data record as a single unsplit string. The Block field carries the same 1063 and
 * 2126 sizes as the structure, so SAPIDocSender can store each text line whole.
 */
namespace SAP.Connector.Rfc {
    using System;
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [RfcStructureAttribute(AbapName = "EDI_DD40_BLOCK", Length = 1063, Length2 = 2126)]
    public class EDI_DD40_BLOCK : SAPStructure {
        
        private string _Block;
        
        /// <remarks/>
        [RfcFieldAttribute("BLOCK", RFCTYPE.RFCTYPE_CHAR, 1063, 2126, 0, 0, 0)]
        public string Block {
            get {
                return this._Block;
            }
            set {
                this._Block = value;
            }
        }
    }
}
