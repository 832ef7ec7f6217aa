/*
 * Typed table of EDI_DD40 rows built on SAPTable, whose List does the storing while these members
 * only add the EDI_DD40 types and casts.
 */
namespace SAP.Connector.Rfc {
    
    
    /// <remarks/>
    [System.ComponentModel.ToolboxItemAttribute(false)]
    [System.SerializableAttribute()]
    internal class EDI_DD40List : SAPTable {
        
        /// <summary>
        /// GetElementType and CreateNewRow give the base table its row type and blank rows, so both
        /// must name EDI_DD40.
        /// </summary>
        public override System.Type GetElementType() {
            return typeof(EDI_DD40);
        }
        
        public override object CreateNewRow() {
            return new EDI_DD40();
        }
        
        public EDI_DD40 this[int index] {
            get {
                return ((EDI_DD40)(base.List[index]));
            }
            set {
                base.List[index] = value;
            }
        }
        
        /// <summary>
        /// Returns the index the new row got in the underlying list.
        /// </summary>
        public int Add(EDI_DD40 value) {
            return base.List.Add(value);
        }
        
        public void Insert(int index, EDI_DD40 value) {
            base.List.Insert(index, value);
        }
        
        public int IndexOf(EDI_DD40 value) {
            return base.List.IndexOf(value);
        }
        
        public bool Contains(EDI_DD40 value) {
            return base.List.Contains(value);
        }
        
        public void Remove(EDI_DD40 value) {
            base.List.Remove(value);
        }
        
        public void CopyTo(EDI_DD40[] array, int index) {
            ((System.Collections.ICollection)(base.List)).CopyTo(array, index);
        }
    }
}
