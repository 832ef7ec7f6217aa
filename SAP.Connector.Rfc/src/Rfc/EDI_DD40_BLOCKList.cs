/*
 * Typed table of EDI_DD40_BLOCK rows over SAPTable's List; SAPIDocSender fills one with the data
 * lines of a version 40 IDoc and passes it as IDOC_DATA_REC_40.
 */
namespace SAP.Connector.Rfc {
    using System;
    
    
    /// <remarks/>
    [System.ComponentModel.ToolboxItemAttribute(false)]
    [System.SerializableAttribute()]
    public class EDI_DD40_BLOCKList : SAPTable {
        
        public override System.Type GetElementType() {
            return typeof(EDI_DD40_BLOCK);
        }
        
        /// <summary>
        /// Gives the base table a blank row of the same type that GetElementType reports.
        /// </summary>
        public override object CreateNewRow() {
            return new EDI_DD40_BLOCK();
        }
        
        public EDI_DD40_BLOCK this[int index] {
            get {
                // The cast assumes every stored row is an EDI_DD40_BLOCK; any other object placed
                // in List directly would throw InvalidCastException here.
                return ((EDI_DD40_BLOCK)(base.List[index]));
            }
            set {
                base.List[index] = value;
            }
        }
        
        public int Add(EDI_DD40_BLOCK value) {
            return base.List.Add(value);
        }
        
        public void Insert(int index, EDI_DD40_BLOCK value) {
            base.List.Insert(index, value);
        }
        
        public int IndexOf(EDI_DD40_BLOCK value) {
            return base.List.IndexOf(value);
        }
        
        public bool Contains(EDI_DD40_BLOCK value) {
            return base.List.Contains(value);
        }
        
        public void Remove(EDI_DD40_BLOCK value) {
            base.List.Remove(value);
        }
        
        public void CopyTo(EDI_DD40_BLOCK[] array, int index) {
            ((System.Collections.ICollection)(base.List)).CopyTo(array, index);
        }
    }
}
