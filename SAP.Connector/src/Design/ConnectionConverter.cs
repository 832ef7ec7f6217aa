/*
 * Type converter that lets a designer property pick an SAP connection from the IDestination
 * components on the design surface. It also offers a login-form choice when the root component is
 * a Page. Listed values are wrapped in design-time connection objects and shown with a "...from "
 * prefix. They are turned back into objects by stripping that prefix before the base reference
 * lookup. For serialization, each wrapper supplies its own InstanceDescriptor, so generated code
 * calls a Connection method rather than referencing the wrapper.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace SAP.Connector.Design
{
    class ConnectionConverter : ReferenceConverter
    {
        const string prefix = "...from ";

        public ConnectionConverter() : base(typeof(IDestination)) { }

        /// <summary>
        /// Returns null unless the edited object is a sited component whose designer host has a
        /// Page as its root; only then is the login-form option offered.
        /// </summary>
        DesignTimeConnection GetLoginConnection(ITypeDescriptorContext context)
        {
            if (context.Instance != null && context.Instance is IComponent && ((IComponent)context.Instance).Site != null)
            {
                IDesignerHost dh = (IDesignerHost)((IComponent)context.Instance).Site.GetService(typeof(IDesignerHost));
                Page page = dh.RootComponent as Page;
                if (page != null)
                {
                    return new LoginPageDesignTimeConnection(page);
                }
            }
            return null;
        }

        object Decorate(object o)
        {
            string s = o as string;
            if (s != null)
            {
                return prefix + s;
            }
            return o;
        }

        /// <summary>
        /// Reverses Decorate, so "...from dest1" becomes "dest1"; strings without the prefix and
        /// non-strings pass through unchanged.
        /// </summary>
        object Undecorate(object o)
        {
            string s = o as string;
            if (s != null && s.StartsWith(prefix))
            {
                return s.Substring(prefix.Length);
            }
            return o;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            StandardValuesCollection baseValues = base.GetStandardValues(context);
            DesignTimeConnection dtc = GetLoginConnection(context);

            // One extra slot is reserved for the login option: with two base values and a Page
            // root, the array has three entries and the login connection goes last, at index 2.
            object[] values = new object[baseValues.Count + ((dtc == null) ? 0 : 1)];
            for (int i = 0; i < baseValues.Count; i++)
            {
                IDestination dest = baseValues[i] as IDestination;
                if (dest != null)
                {
                    values[i] = new DestinationDesignTimeConnection(dest);
                }
                else
                {
                    values[i] = baseValues[i];
                }
            }
            if (dtc != null)
            {
                values[values.Length - 1] = dtc;
            }
            return new StandardValuesCollection(values);
        }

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
            DesignTimeConnection dtc = value as DesignTimeConnection;
            if (dtc != null)
            {
                if (destinationType == typeof(string))
                {
                    return Decorate(dtc.Name);
                }
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    return dtc.GetInstanceDescriptor();
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The prefix must be removed first, since the base converter resolves references by
            // the plain component name.
            value = Undecorate(value);
            object o = base.ConvertFrom(context, culture, value);
            IDestination d = o as IDestination;
            if (d != null)
            {
                return new DestinationDesignTimeConnection(d);
            }
            // The login option has no component behind it, so its fixed name is matched here; a
            // resolved destination takes precedence.
            if ((value as string) == LoginPageDesignTimeConnection.FixedName)
            {
                return GetLoginConnection(context);
            }
            return o;
        }
    }
}
