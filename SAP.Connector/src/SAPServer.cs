/*
 * Loads a companion assembly named SAP.Connector.Rfc with the same version, public key token and
 * culture as the running assembly. It then creates RFC client, TID utility and connection objects
 * from that assembly through reflection, caching the assembly and each resolved type in static
 * fields. SAPClientPseudoList presents one owner object as a list and, for data binding, reports
 * item properties by following a chain of property accessors from the owner, stepping into the
 * first element of any list along the way.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace SAP.Connector
{
	/// <summary>
	/// Resolves the SAP.Connector.Rfc types by name at runtime and caches each type after the first
	/// lookup.
	/// </summary>
	internal class RfcConnectorLoader
	{
		/// <summary>
		/// Each cache is null until its first lookup and is reused by later calls.
		/// </summary>
		private static Assembly assmRfcConnector = null;
		private static Type typeRfcClient = null;
		private static Type typeRfcTIDUtil = null;
		private static Type typeRfcConnection = null;
		
		private static Assembly LoadRfcConnector()
		{
			if (assmRfcConnector == null)
			{
				AssemblyName conAssmName = typeof(RfcConnectorLoader).Assembly.GetName();
				AssemblyName rfcAssmName = new AssemblyName();
				rfcAssmName.Name = "SAP.Connector.Rfc";
				// Copying version, public key token and culture from this assembly makes
				// Assembly.Load bind only to a matching build of SAP.Connector.Rfc.
				rfcAssmName.Version = conAssmName.Version;
				rfcAssmName.SetPublicKeyToken(conAssmName.GetPublicKeyToken());
				rfcAssmName.CultureInfo = conAssmName.CultureInfo;
				assmRfcConnector = Assembly.Load(rfcAssmName);
			}
			return assmRfcConnector;
		}
		internal static IRfcClient GetRfcClient()
		{
			if(typeRfcClient == null)
			{
				// Passing true makes GetType throw when the type is missing, so a failed lookup
				// never leaves a null cached.
				typeRfcClient = LoadRfcConnector().GetType("SAP.Connector.Rfc.RfcClient", true);
			}
			// Only the Type is cached; every call creates a new instance.
			return (IRfcClient)Activator.CreateInstance(typeRfcClient);
		}
		internal static IRfcTIDUtil GetRfcTIDUtil()
		{
			if(typeRfcTIDUtil == null)
			{
				typeRfcTIDUtil = LoadRfcConnector().GetType("SAP.Connector.Rfc.RfcTIDUtil", true);
			}
			return (IRfcTIDUtil)Activator.CreateInstance(typeRfcTIDUtil);
		}
		internal static Connection GetRfcConnection(string connectionString)
		{
			if(typeRfcConnection == null)
			{
				typeRfcConnection = LoadRfcConnector().GetType("SAP.Connector.SAPConnection", true);
			}
			// The one-element argument array selects the SAPConnection constructor that accepts
			// the connection string.
			return (Connection)Activator.CreateInstance(typeRfcConnection, 
				new object[1]{ connectionString });
		}
		internal static Connection GetRfcConnection(IDestination dest)
		{
			if(typeRfcConnection == null)
			{
				typeRfcConnection = LoadRfcConnector().GetType("SAP.Connector.SAPConnection", true);
			}
			// Shares the cached type with the string overload; the constructor is chosen from the
			// runtime type of dest.
			return (Connection)Activator.CreateInstance(typeRfcConnection, 
				new object[1]{ dest });
		}
	}

	internal class SAPClientPseudoList : CollectionBase, ITypedList
	{
		private object owner;
		public SAPClientPseudoList(object owner) 
		{
			this.owner = owner;
			// The list starts with the owner as its only item, so a bound control sees one row.
			InnerList.Add(owner);
		}
        /// <summary>
        /// Checks in order: array element type, ITypedList, a typed Item indexer, then the first
        /// element's runtime properties; otherwise an empty collection.
        /// </summary>
        private static PropertyDescriptorCollection GetItemProperties(Type listType, IList list)
        {
            if (typeof( Array ).IsAssignableFrom(listType))
            {
                return TypeDescriptor.GetProperties(listType.GetElementType());
            }
            if (list is ITypedList)
            {
                return ((ITypedList) list).GetItemProperties(null);
            }
            
            PropertyInfo[] infos = listType.GetProperties();
            for (int i = 0; i < infos.Length; i++)
            {
                // An indexer typed object says nothing about the items, so it is skipped.
                if ("Item" == infos[i].Name && infos[i].PropertyType != typeof(object))
                {
                    return TypeDescriptor.GetProperties(infos[i].PropertyType, new Attribute[] { new BrowsableAttribute(true) });
                }
            }
            if (list != null && list.Count > 0)
            {
                return TypeDescriptor.GetProperties(list[0], new Attribute[] { new BrowsableAttribute(true) });
            }
            return new PropertyDescriptorCollection(null);
        }
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) 
		{
			PropertyDescriptorCollection properties = null;

			// With no accessors, the owner's own properties are returned.
			properties = TypeDescriptor.GetProperties(owner);
			object val = owner;
			Type type = owner.GetType();
			if (listAccessors != null)
			{
				for (int i = 0; i < listAccessors.Length; i++)
				{
					// Names are matched case-sensitively against the properties found at the
					// previous step.
					PropertyDescriptor pd = properties.Find(listAccessors[i].Name, false);
					if (pd == null)
					{
						throw new Exception(string.Format(
                            "Property {0} not found in {1}", listAccessors[i].Name, type));
					}
					// Once the value is null, the walk continues by declared type alone.
					if (val != null)
					{
						val = pd.GetValue(val);
					}
					type = pd.PropertyType;
					if(typeof(IList).IsAssignableFrom(type))
					{
						properties = GetItemProperties(type, (IList)val);
						if (val != null && ((IList)val).Count > 0)
						{
							// Deeper steps read values from the first element only; an empty or
							// null list continues by type alone.
							val = ((IList)val)[0];
						}
						else
						{
							val = null;
						}
					}
					else
					{
						properties = TypeDescriptor.GetProperties(type);
					}
				}
			}
			return properties;
		}
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return owner.GetType().Name;
		}
	}
    
	[ToolboxItem( false ), ToolboxBitmap( typeof(SAPServerBase), "SAPServer.bmp" )]
	public abstract class SAPServerBase : System.ComponentModel.Component
	{
        protected SAPServerBase()
		{}
	}
}
