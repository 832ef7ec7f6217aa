/*
 * Designer that hides, in the property grid, each property declared on SoapHttpClientProtocol or
 * one of its base types.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.Services.Protocols;

namespace SAP.Connector.Design
{
    class SAPClientDesigner : ComponentDesigner
    {
        protected override void PostFilterProperties(IDictionary properties)
        {
            base.PostFilterProperties(properties);
            ArrayList remove = new ArrayList();
            foreach (PropertyDescriptor prop in properties.Values)
            {
                if (prop.ComponentType.IsAssignableFrom(typeof(SoapHttpClientProtocol)))
                {
                    remove.Add(prop.Name);
                }
            }
            // Names are collected first and removed afterwards, since removing entries while
            // enumerating the dictionary's values would invalidate the enumerator.
            foreach (string prop in remove)
            {
                properties.Remove(prop);
            }
        }
    }
}
