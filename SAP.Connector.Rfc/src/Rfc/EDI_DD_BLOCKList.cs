/*
 * Typed table of EDI_DD_BLOCK rows over SAPTable; SAPIDocSender fills one with the data lines of
 * any IDoc that is not version 40 and sends it as IDOC_DATA.
 */
namespace SAP.Connector.Rfc {
    using System;
    
    
    /// <remarks/>
    [System.ComponentModel.ToolboxItemAttribute(false)]
    [System.SerializableAttribute()]
    public class EDI_DD_BLOCKList : SAPTable {
        
        public override System.Type GetElementType() {
            return typeof(EDI_DD_BLOCK);
        }
        
        /// <summary>
        /// Supplies a blank EDI_DD_BLOCK, matching the type GetElementType gives, for the base
        /// table to fill.
        /// </summary>
        public override object CreateNewRow() {
            return new EDI_DD_BLOCK();
        }
        
        public EDI_DD_BLOCK this[int index] {
            get {
                return ((EDI_DD_BLOCK)(base.List[index]));
            }
            set {
                base.List[index] = value;
            }
        }
        
        public int Add(EDI_DD_BLOCK value) {
            return base.List.Add(value);
        }
        
        public void Insert(int index, EDI_DD_BLOCK value) {
            base.List.Insert(index, value);
        }
        
        public int IndexOf(EDI_DD_BLOCK value) {
            return base.List.IndexOf(value);
        }
        
        public bool Contains(EDI_DD_BLOCK value) {
            return base.List.Contains(value);
        }
        
        public void Remove(EDI_DD_BLOCK value) {
            base.List.Remove(value);
        }
        
        /// <summary>
        /// CopyTo goes through ICollection, so the array must have room for every row from index
        /// onward or the copy throws.
        /// </summary>
        public void CopyTo(EDI_DD_BLOCK[] array, int index) {
            ((System.Collections.ICollection)(base.List)).CopyTo(array, index);
        }
    }
}
