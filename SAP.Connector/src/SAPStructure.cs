using System;
using System.Collections;
using System.ComponentModel;
using SAP.Connector.Design;

namespace SAP.Connector
{
    /// <summary>
    /// Base of the classes that stand for RFC structures; RfcStructure and RfcField attributes
    /// describe their layout.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SAPStructureTypeConverter))]
    public abstract class SAPStructure
    {
    }

    /// <summary>
    /// Base of the typed lists that stand for RFC tables. A grid bound to it sees its changes
    /// through ListChanged unless change notification is turned off.
    /// </summary>
    [Serializable]
    public abstract class SAPTable : CollectionBase, IBindingList
    {
        [NonSerialized]
        private ListChangedEventHandler listChanged;
        private bool changeNotification = true;

        /// <summary>
        /// The row type of the table.
        /// </summary>
        public abstract Type GetElementType();

        /// <summary>
        /// A new, empty row of the row type.
        /// </summary>
        public abstract object CreateNewRow();

        /// <summary>
        /// The row type of a table type (a SAPTable class or an array), or null for any other type.
        /// </summary>
        public static Type GetElementType(Type t)
        {
            if (t == null)
                return null;
            if (t.IsArray)
                return t.GetElementType();
            if (typeof(SAPTable).IsAssignableFrom(t) && !t.IsAbstract)
                return ((SAPTable)Activator.CreateInstance(t)).GetElementType();
            return null;
        }

        /// <summary>
        /// While false, changes raise no ListChanged events; setting it back to true raises a
        /// Reset, so bound controls read the whole table again.
        /// </summary>
        [Browsable(false)]
        public bool ChangeNotification
        {
            get { return changeNotification; }
            set
            {
                changeNotification = value;
                if (value)
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            if (changeNotification && listChanged != null)
                listChanged(this, e);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        protected override void OnClearComplete()
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        #region IBindingList

        public event ListChangedEventHandler ListChanged
        {
            add { listChanged += value; }
            remove { listChanged -= value; }
        }

        public object AddNew()
        {
            object row = CreateNewRow();
            List.Add(row);
            return row;
        }

        bool IBindingList.AllowNew { get { return true; } }
        bool IBindingList.AllowEdit { get { return true; } }
        bool IBindingList.AllowRemove { get { return true; } }
        bool IBindingList.SupportsChangeNotification { get { return true; } }
        bool IBindingList.SupportsSearching { get { return false; } }
        bool IBindingList.SupportsSorting { get { return false; } }
        bool IBindingList.IsSorted { get { return false; } }
        ListSortDirection IBindingList.SortDirection { get { return ListSortDirection.Ascending; } }
        PropertyDescriptor IBindingList.SortProperty { get { return null; } }
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        void IBindingList.RemoveSort() { throw new NotSupportedException(); }
        int IBindingList.Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }

        #endregion
    }
}
