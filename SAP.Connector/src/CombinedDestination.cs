/*
 * Wraps one inner IDestination, a SAPLogonDestination until DestinationType is set, and shows
 * designers and property grids one merged, sorted property list: the wrapper's own properties plus
 * the inner destination's properties marked with Destination.ImportantAttribute.
 * DestinationTypeListConverter turns the DestinationType dropdown into a fixed list of exported
 * destination classes keyed by their description text. Setting DestinationType clears the cached
 * descriptor collections and swaps in a fresh instance of the chosen class. GetPropertyOwner sends
 * each merged descriptor to the wrapper or the inner destination, and the ISerializable members
 * use that routing to save and restore values as strings.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace SAP.Connector
{
    /// <summary>
    ///   Combined Destination.
    /// </summary>
    [Serializable]
    public class CombinedDestination : Component, IDestinationHolder, ICustomTypeDescriptor, ISerializable
    {
        /// <summary>
        /// Only the DestinationType setter replaces this instance, because Internal has no setter.
        /// </summary>
        private IDestination destination = new SAPLogonDestination();

        /// <summary>
        /// Orders descriptors by Destination.PositionAttribute.Pos, and a missing attribute counts
        /// as 0. For example, DestinationType (-1) sorts before unmarked properties (0), which sort
        /// before Internal (20).
        /// </summary>
        private class PropertySorter : IComparer
        {
            #region IComparer Members

            public int Compare(object o1, object o2)
            {
                PropertyDescriptor p1 = (PropertyDescriptor)o1;
                Destination.PositionAttribute pos1 = (Destination.PositionAttribute)p1.Attributes[typeof (Destination.PositionAttribute)];
                int pos1val = 0;
                if (pos1 != null)
                    pos1val = pos1.Pos;
                PropertyDescriptor p2 = (PropertyDescriptor)o2;
                Destination.PositionAttribute pos2 = (Destination.PositionAttribute)p2.Attributes[typeof (Destination.PositionAttribute)];
                int pos2val = 0;
                if (pos2 != null)
                    pos2val = pos2.Pos;
                return pos1val - pos2val;
            }

            #endregion
        }

        /// <summary>
        /// Builds its lookup once, when it is constructed. It scans the public types of the
        /// assembly holding SAPClient and takes each class that implements an interface named
        /// IDestination, except CombinedDestination, and that has a DescriptionAttribute. Classes
        /// without a description are not offered. Hashtable.Add throws if two classes share the
        /// same description.
        /// </summary>
        internal class DestinationTypeListConverter : TypeConverter
        {
            private Hashtable destinationTypes = new Hashtable();

            public DestinationTypeListConverter()
                : base()
            {
                Type[] types = typeof(SAPClient).Assembly.GetExportedTypes();
                foreach (Type t in types)
                {
                    // GetInterface matches by simple name, so any interface called IDestination
                    // qualifies.
                    if (t.IsClass && (t.GetInterface("IDestination") != null))
                    {
                        if (t != typeof(CombinedDestination))
                        {
                            object[] da = t.GetCustomAttributes(typeof(DescriptionAttribute), false);
                            if ((da != null) && (da.Length >= 1))
                            {
                                string desc=((DescriptionAttribute)da[0]).Description;
                                destinationTypes.Add(desc, t);
                            }
                        }
                    }
                }
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof (string))
                    return true;
                else
                    return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// A string must match a description exactly. An unknown string yields null, which the
            /// DestinationType setter treats as keeping the current destination.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value.GetType() == typeof (string))
                {
                    if (destinationTypes.Contains(value))
                        return destinationTypes[value];
                    else
                        return null;
                }
                else
                    return base.ConvertFrom(context, culture, value);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof (string) || destinationType == typeof (InstanceDescriptor))
                    return true;
                else
                    return base.CanConvertTo(context, destinationType);
            }

            /// <summary>
            /// The value is expected to be a Type. For display it gives the DescriptionAttribute
            /// text, falling back to the type name.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                             Type destinationType)
            {
                Type t = (Type)value;
                if (destinationType == typeof (string))
                {
                    object[] da = t.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    if ((da != null) && (da.Length >= 1))
                    {
                        return ((DescriptionAttribute)da[0]).Description;
                    }
                    else
                        return t.Name;
                }
                else if (destinationType == typeof (InstanceDescriptor))
                {
                    // The InstanceDescriptor represents a call to Type.GetType(string) with the
                    // assembly-qualified name, so designer code can recreate the chosen Type.
                    Type[] typeArgs = new[] {typeof (string)};
                    MethodInfo gettype = typeof (Type).GetMethod("GetType", typeArgs);
                    if (gettype != null)
                    {
                        object[] args = new object[] {t.AssemblyQualifiedName};
                        return new InstanceDescriptor(gettype, args);
                    }
                    else
                        return null;
                }
                else
                    return base.ConvertTo(context, culture, value, destinationType);
            }

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Exclusive standard values limit the grid to a dropdown of the table's types, with no
            /// free text.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(destinationTypes.Values);
            }
        }

        /// <summary>
        /// Read-only and expandable, so the full inner destination can be edited in place. Position
        /// 20 sorts it after properties without a position.
        /// </summary>
        [Destination.Position(20)]
        [TypeConverter(typeof (ExpandableObjectConverter))]
        [Category("General")]
        [Description("If you need special settings, change them here")]
        public IDestination Internal
        {
            get { return destination; }
        }

        /// <summary>
        /// RefreshProperties.All makes the grid query the property list again after a change, which
        /// matters because the merged list depends on the destination type.
        /// </summary>
        [RefreshProperties(RefreshProperties.All)]
        [Category("General")]
        [Description(
            "Select the Type of Connection you want to use. SAPLogonDestion picks from Systems from SAPLOGON.INI. For a custom system, select \"Destination\""
            )]
        [Destination.Position(-1)]
        [TypeConverter(typeof (DestinationTypeListConverter))]
        public Type DestinationType
        {
            get
            {
                return destination.GetType();
            }
            set
            {
                // The caches are cleared even when value is null. In that case the current
                // destination stays, but the list is rebuilt on the next request.
                DestinationTypeChanged();
                if (value != null)
                {
                    // The class needs a public parameterless constructor. Settings held by the
                    // previous destination are dropped with it.
                    destination = (IDestination)Activator.CreateInstance(value);
                }
            }
        }

        /// <summary>
        /// Holds the wrapper's own descriptors, the inner destination's important descriptors, and
        /// the sorted merge of both.
        /// </summary>
        private PropertyDescriptorCollection myProps = null;
        private PropertyDescriptorCollection childProps = null;
        private PropertyDescriptorCollection allProps = null;
        /// <summary>
        /// Holds the filter array used for the cached merge. It is compared by reference, so an
        /// equal but different array still causes a rebuild.
        /// </summary>
        private Attribute[] allPropsFilter = null;

        /// <summary>
        /// Clearing allProps alone forces the rebuild. allPropsFilter is left as it is.
        /// </summary>
        private void DestinationTypeChanged()
        {
            myProps = null;
            childProps = null;
            allProps = null;
        }

        #region Constructor

        public CombinedDestination() : base()
        {
        }

        #endregion

        #region ICustomTypeDescriptor

        /// <summary>
        /// Passing true for noCustomTypeDesc makes TypeDescriptor read the class metadata directly
        /// instead of calling back into this implementation. The members below do the same.
        /// </summary>
        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return ((ICustomTypeDescriptor)this).GetEvents(null);
        }

        String ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Relies on childProps from the latest GetProperties call. Descriptors that came from the
        /// inner destination must get and set values on it, not on the wrapper.
        /// </summary>
        Object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            if (pd != null && childProps.Contains(pd))
                return destination;
            return this;
        }

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The merged list is cached until DestinationTypeChanged clears it or another
            // attributes filter is asked for.
            if (allProps == null || attributes != allPropsFilter)
            {
                allPropsFilter = attributes;
                myProps = TypeDescriptor.GetProperties(this, attributes, true);
                // The inner properties are always filtered by ImportantAttribute, whatever filter
                // the caller passed.
                childProps = TypeDescriptor.GetProperties(destination, new Attribute[]{new Destination.ImportantAttribute()});
                // The collection returned by TypeDescriptor is read-only, so it is copied into an
                // array to build a collection that can be added to.
                PropertyDescriptor[] pd = new PropertyDescriptor[childProps.Count];
                childProps.CopyTo(pd, 0);
                allProps = new PropertyDescriptorCollection(pd);
                foreach (PropertyDescriptor prop in myProps)
                {
                    allProps.Add(prop);
                }
                // Sort returns a new collection, so the result must be assigned back.
                allProps = allProps.Sort(new PropertySorter());
            }
            return allProps;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        Object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        String ICustomTypeDescriptor.GetClassName()
        {
            return GetType().Name;
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Constructor for class CombinedDestination
        /// </summary>
        public CombinedDestination(SerializationInfo info, StreamingContext context)
            : this()
        {
            string destinationTypeName = info.GetString("DestinationType");
            TypeConverter tc=TypeDescriptor.GetProperties(this)["DestinationType"].Converter;
            DestinationType=(Type)tc.ConvertFromString(destinationTypeName);
            // The list is fetched after the type is set, so it holds the restored destination's
            // descriptors.
            PropertyDescriptorCollection allProps = ((ICustomTypeDescriptor)this).GetProperties();
            // The DestinationType entry is also visited here, but its property type is Type, so
            // neither branch applies it again.
            foreach ( SerializationEntry entry in info){
                // Only entries stored as strings are considered. Values saved through other paths
                // are not applied.
                if(entry.Value.GetType()==typeof(string)) {
                    string val = (string) entry.Value;
                    PropertyDescriptor pd = allProps[entry.Name];
                    if (pd != null) {
                        // Only string and short properties are restored. Other entries, such as
                        // the text saved for Internal, are read but ignored.
                        if (pd.PropertyType == typeof (string))
                            pd.SetValue(((ICustomTypeDescriptor)this).GetPropertyOwner(pd), val);
                        else if (pd.PropertyType == typeof (short)) {
                            // The descriptor's converter parses the text, for example "3" becomes
                            // short 3.
                            TypeConverter c = pd.Converter;
                            pd.SetValue(((ICustomTypeDescriptor)this).GetPropertyOwner(pd), c.ConvertFromString(val));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one entry per merged property that has a non-null value, named after the
        /// descriptor. Properties left out keep the new instance's defaults when the object is
        /// reloaded.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            PropertyDescriptorCollection allProps = ((ICustomTypeDescriptor)this).GetProperties();
            foreach (PropertyDescriptor pd in allProps)
            {
                object val = pd.GetValue(((ICustomTypeDescriptor)this).GetPropertyOwner(pd));
                if (val != null)
                {
                    if (typeof (string) == val.GetType())
                        info.AddValue(pd.Name, val);
                    else
                    {
                        // For DestinationType this is DestinationTypeListConverter, which writes
                        // the description text that the constructor reads back. For other types it
                        // is the descriptor's converter, such as ExpandableObjectConverter for
                        // Internal.
                        TypeConverter c = pd.Converter;
                        if (c != null)
                        {
                            info.AddValue(pd.Name, c.ConvertToString(val));
                        }
                    }
                }
            }
        }

        #endregion
    }
}
