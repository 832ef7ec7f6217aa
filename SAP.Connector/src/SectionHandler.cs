/*
 * Reads and writes the connector's XML configuration section by reflection over public properties.
 * Create fills one root object, a new Config by default, from the section. Value and string
 * properties come from attributes, array properties from a child element with one element per
 * item, and other object properties are filled in place from a child element of the same name.
 * Serialize writes the same shape back, using Item elements for collections and leaving out
 * properties that need not be saved.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Configuration;
using System.ComponentModel;
using System.Collections;
using SAP.Connector.Internal;

namespace SAP.Connector
{
    public class SectionHandler : IReadWriteConfigurationSectionHandler, IConfigurationSectionHandler
    {
        /// <summary>
        /// The object Create fills and returns. Every Create call reuses it, so repeated calls
        /// update and return the same instance.
        /// </summary>
        private object rootForCreate;

        public SectionHandler(object rootForCreate)
        {
            this.rootForCreate = rootForCreate;
        }
        /// <summary>
        /// The parameterless form lets the configuration system create the handler from a type
        /// name; each such handler gets its own Config.
        /// </summary>
        public SectionHandler() : this(new Config())
        {
        }

        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            object root = rootForCreate;

            if (section != null)
                Deserialize(root, (XmlElement)section);

            return root;
        }

        private void WriteChild(object o, string name, XmlElement section, XmlDocument doc)
        {
            if (o != null)
            {
                XmlElement node = doc.CreateElement(name);
                Serialize(o, node, doc);
                // Empty children are left out, so an object whose properties all hold defaults
                // writes nothing.
                if (node.HasAttributes || node.HasChildNodes)
                    section.AppendChild(node);
            }
        }

        public void Serialize(object o, XmlElement section, XmlDocument doc)
        {
            if (o == null) return;
            // Clears existing attributes and children first so values from an earlier write do not
            // remain.
            section.RemoveAll();

            if (o is ICollection)
            {
                foreach (object c in (ICollection)o)
                    WriteChild(c, "Item", section, doc);
            }
            else
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(o);
                foreach (PropertyDescriptor p in properties)
                {
                    object value = p.GetValue(o);
                    // ShouldSerializeValue skips values equal to a DefaultValue attribute:
                    // MaxIdleTime 200 writes no attribute, while 300 does.
                    if (value != null && p.ShouldSerializeValue(o))
                    {
                        // Value types and strings are attributes, which is where Deserialize reads
                        // them.
                        if (p.PropertyType.IsValueType || p.PropertyType == typeof(string))
                        {
                            XmlAttribute attr = doc.CreateAttribute(p.Name);
                            attr.Value = value.ToString();
                            section.Attributes.SetNamedItem(attr);
                        }
                        else
                        {
                            WriteChild(value, p.Name, section, doc);
                        }
                    }
                }
            }
        }

        private void Deserialize(object o, XmlElement section)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(o);
            foreach (PropertyDescriptor p in properties)
            {
                if (p.PropertyType.IsValueType || p.PropertyType == typeof(string))
                {
                    XmlAttribute attr = section.Attributes[p.Name];
                    if (attr != null)
                    {
                        TypeConverter converter = p.Converter;
                        // The password converter is bypassed so the attribute text is stored
                        // exactly as written.
                        if (converter is Destination.PasswordTypeConverter)
                            converter = new StringConverter();
                        // Enums such as TraceLevel convert from member names, as in
                        // Level="Verbose". A missing attribute leaves the current value.
                        object value = converter.ConvertFrom(attr.Value);
                        p.SetValue(o, value);
                    }
                }
                else if (p.PropertyType.IsArray)
                {
                    // Child element names are not checked: every child element becomes one array
                    // entry, built with the element type's parameterless constructor.
                    XmlElement collNode = section[p.Name];
                    if (collNode != null)
                    {
                        Type elemType       = p.PropertyType.GetElementType();
                        XmlAttribute attr   = collNode.Attributes["Default"];
                        string defaultValue = null;
                        PropertyDescriptor defaultProp = null;
                        if (attr != null)
                        {
                        	defaultValue = attr.Value;
                        	defaultProp  = TypeDescriptor.GetDefaultProperty(elemType);
                        }
                        ArrayList coll  = new ArrayList();
                        foreach(XmlNode node in collNode)
                        {
                            XmlElement elementNode = node as XmlElement;
                            if (elementNode != null)
                            {
                                object newObj = Activator.CreateInstance(elemType);
                                Deserialize(newObj, elementNode);

                                // Entries whose default property equals the Default attribute are
                                // inserted at index 0, where GetDestinationByName(null) looks.
                                // With several matches, the last one read ends up first.
                                if (defaultValue != null && defaultProp != null &&
	                            	defaultValue.Equals(defaultProp.GetValue(newObj)))
                                {
                            		coll.Insert(0,newObj);
                                }
                                else
                                {
                            		coll.Add(newObj);
                                }
                            }
                        }
                        Array ar = Array.CreateInstance(elemType, coll.Count);
                        coll.CopyTo(ar);
                        // The new array replaces the property's value, so the property needs a
                        // setter.
                        p.SetValue(o, ar);
                    }
                }
                else
                {
                    // Get-only objects such as Trace are filled in place. A null current value or
                    // a missing element leaves the property unchanged.
                    object prop = p.GetValue(o);
                    XmlElement node = section[p.Name];
                    if (prop!=null && node != null)
                    {
                        Deserialize(prop, node);
                    }
                }
            }
        }
    }
}
