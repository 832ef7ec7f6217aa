/*
 * Typed table of EDI_DD rows over SAPTable, in the same shape as the other list classes: storage,
 * removal and lookup go straight to the base List.
 */
namespace SAP.Connector.Rfc {
    
    
    /// <remarks/>
    [System.ComponentModel.ToolboxItemAttribute(false)]
    [System.SerializableAttribute()]
    internal class EDI_DDList : SAPTable {
        
        /// <summary>
        /// GetElementType and CreateNewRow give the base table the row type and blank rows of that
        /// type.
        /// </summary>
        public override System.Type GetElementType() {
            return typeof(EDI_DD);
        }

        public override object CreateNewRow() {
            return new EDI_DD();
        }

        public EDI_DD this[int index] {
            get {
                return ((EDI_DD)(base.List[index]));
            }
            set {
                base.List[index] = value;
            }
        }
        
        public int Add(EDI_DD value) {
            return base.List.Add(value);
        }
        
        public void Insert(int index, EDI_DD value) {
            base.List.Insert(index, value);
        }
        
        /// <summary>
        /// IndexOf and Contains look the row up through the base List, and return -1 and false when
        /// it is absent.
        /// </summary>
        public int IndexOf(EDI_DD value) {
            return base.List.IndexOf(value);
        }
        
        public bool Contains(EDI_DD value) {
            return base.List.Contains(value);
        }
        
        public void Remove(EDI_DD value) {
            base.List.Remove(value);
        }
        
        public void CopyTo(EDI_DD[] array, int index) {
            ((System.Collections.ICollection)(base.List)).CopyTo(array, index);
        }
    }
}
