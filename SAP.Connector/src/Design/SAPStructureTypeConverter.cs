/*
 * Converter that lets designer serialization recreate a structure value through a constructor
 * call.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Globalization;
using System.ComponentModel.Design.Serialization;

namespace SAP.Connector.Design
{
    class SAPStructureTypeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                // With more than one public constructor, the one at index 1 is used and its
                // arguments are read from the value's properties; otherwise the one at index 0 is
                // called with no arguments.
                ConstructorInfo[] infos = value.GetType().GetConstructors();
                if (infos.Length > 1)
                {
                    ParameterInfo[] pis = infos[1].GetParameters();
                    object[] args = new object[pis.Length];

                    PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(value);

                    for (int i = 0; i < pis.Length; i++)
                    {
                        string name = (pis[i]).Name;
                        // Each constructor parameter needs a property of the same name; for
                        // example, a parameter named Field1 takes the current value of property
                        // Field1.
                        args[i] = descriptors[name].GetValue(value);
                    }
                    // Passing true marks the descriptor complete, so no further property
                    // assignments follow the constructor call.
                    return new InstanceDescriptor(infos[1], args, true);
                }
                else
                {
                    return new InstanceDescriptor(infos[0], new object[0], false);
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
