/*
 * Maps the ABAP structure EDI_DD_BLOCK onto a serializable class whose one character field, BLOCK,
 * is read and written as a string.
 */
namespace SAP.Connector.Rfc {
    
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [RfcStructureAttribute(AbapName = "EDI_DD_BLOCK", Length = 1055, Length2 = 2110)]
    public class EDI_DD_BLOCK : SAPStructure {
        
        private string _Block;
        
        /// <remarks/>
        [RfcFieldAttribute("BLOCK", RFCTYPE.RFCTYPE_CHAR, 1055, 2110, 0, 0, 0)]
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
