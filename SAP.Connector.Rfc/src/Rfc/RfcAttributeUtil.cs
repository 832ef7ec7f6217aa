using System;
using System.Reflection;
using c = SAP.Connector.Rfc;

namespace  SAP.Connector.Rfc
{
	/// <summary>
	/// Provides methods to locate and retreive attributes.
	/// </summary>
	internal class RfcAttributeUtil
	{
		//methods
		static internal RfcFieldAttribute GetRfcFieldAttribute(SAPConnection conn, MemberInfo m)
		{ 
			// Searches for custom attribures.
			RfcFieldAttribute ret = null; // set to null if no attribute specified for the given SystemRelease
			// Virtual members, such as props, fields and methods are searched for attributes.
			String senderSystemRelease= conn==null ? "" : conn.SystemRelease;
			// GetCustomAttributes returns an empty array rather than null when nothing matches.
			RfcFieldAttribute[] attr = (RfcFieldAttribute[])Attribute.GetCustomAttributes(m, typeof(RfcFieldAttribute));
			if(attr==null || attr.Length==0) return null; //indicates no attributes defined
			String compAttrRelease=null;
			// With no release known, an attribute with an empty Release wins at once; otherwise
			// the one with the highest release string is kept.
			if(senderSystemRelease.Length==0)	//search for the general entry
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)  // if specific matched, this value should be overriden.
					{
						ret=attr[i];
						break;
					}
					// Comparison is case-insensitive and by string, not by number, so "46C" ranks
					// above "46B" and "9" ranks above "10"; any string compares above null, so the
					// first entry always sets the starting value.
					if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
					{
						compAttrRelease=attr[i].Release;	//prepare for next loop
						ret=attr[i];
					}
                    
				}				
			}
			else  // for non-empty String, designated release shall be compared with each entry.
			{
				for(int i=0;i<attr.Length;i++)
				{
					// The empty-release entry ends the search only when it is reached, so specific
					// entries found earlier are replaced by it while later ones are never looked
					// at.
					if(attr[i].Release.Length==0)	//  the general entry matched, make it override the specific.
					{
						ret=attr[i];
						break;
					}
					// Only releases at or below the partner's release are candidates; of those,
					// the highest wins. With the partner at "46C" and entries "40B" and "46D",
					// "40B" is picked.
					if((String.Compare(senderSystemRelease,attr[i].Release,true))>= 0)
					{
						if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
						{
							compAttrRelease=attr[i].Release;
							ret=attr[i];
						}
					}
				}
			}
			if(ret!=null)
			switch(ret.RfcType)
			{
			// Date and time lengths are fixed whatever the attribute says: 8 and 6 characters,
			// with the second length being double that, which fits two bytes per character.
			case c.RFCTYPE.DATE:
				ret.Length=8;
				ret.Length2=16;
				break;
			case c.RFCTYPE.TIME:
				ret.Length=6;
				ret.Length2=12;
				break;
			}


			// If a custom attribute was found...
			return ret; 
		}

		/// <summary>
		/// Follows the same release rules as GetRfcFieldAttribute, with one difference in the
		/// second loop.
		/// </summary>
		static internal RfcParameterAttribute GetRfcParameterAttribute(SAPConnection conn, ParameterInfo p)
		{ 
			// Searches for custom attribures.
			RfcParameterAttribute ret = null;
			String senderSystemRelease= conn ==null ? "" : conn.SystemRelease;
			// Virtual members, such as props, fields and methods are searched for attributes.
			RfcParameterAttribute[] attr = (RfcParameterAttribute[])Attribute.GetCustomAttributes(p, typeof(RfcParameterAttribute));
			String compAttrRelease=null;

			// Unlike GetRfcFieldAttribute, there is no check for an empty attribute list, and the
			// loops below rely on getting an empty array, not null.
			if(senderSystemRelease.Length==0)	//search for the general entry
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)  // if specific matched, this value should be overriden.
					{
						ret=attr[i];
						break;
					}
					if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
					{
						compAttrRelease=attr[i].Release;	//prepare for next loop
						ret=attr[i];
					}
                    
				}				
			}
			else  // for non-empty String, designated release shall be compared with each entry.
			{
				for(int i=0;i<attr.Length;i++)
				{
					// Here the empty-release check sits inside the release test; any release
					// compares at or above the empty string, so the empty entry still ends the
					// search when it is reached.
					if((String.Compare(senderSystemRelease,attr[i].Release,true))>= 0)
					{
						if(attr[i].Release.Length==0)	// the general entry matched, make it override the specific.
						{
							ret=attr[i];
							break;
						}
						if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
						{
							compAttrRelease=attr[i].Release;
							ret=attr[i];
						}
					}
				}
			}
			if(ret!=null)
			{
				switch(ret.RfcType)
				{
					case c.RFCTYPE.DATE:
						ret.Length=8;
						ret.Length2=16;
						break;
					case c.RFCTYPE.TIME:
						ret.Length=6;
						ret.Length2=12;
						break;
				}
			}


			// If a custom attribute was found...
			return ret; 
		}

		/// <summary>
		/// Uses the same release rules as GetRfcFieldAttribute but leaves the lengths as they are.
		/// </summary>
		static internal RfcStructureAttribute GetRfcStructureAttribute(SAPConnection conn,Type t)
		{
			// Searches for custom attribures.
			RfcStructureAttribute ret=null;	//default -- no attribute match is found
			String senderSystemRelease= conn==null ? "" : conn.SystemRelease;
			// Virtual members, such as props, fields and methods are searched for attributes.
			RfcStructureAttribute[] attr = (RfcStructureAttribute[])Attribute.GetCustomAttributes(t, typeof(RfcStructureAttribute));
			String compAttrRelease=null;
			if(senderSystemRelease.Length==0)	//search for the general entry
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)  // if specific matched, this value should be overriden.
					{
						ret=attr[i];
						break;
					}
					if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
					{
						compAttrRelease=attr[i].Release;	//prepare for next loop
						ret=attr[i];					// found entry
					}
                    
				}				
			}
			else  // for non-empty String, designated release shall be compared with each entry.
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)	// the general entry matched, make it override the specific.
					{
						ret=attr[i];
						break;
					}
					if((String.Compare(senderSystemRelease,attr[i].Release,true))>= 0)
					{
						if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
						{
							compAttrRelease=attr[i].Release;
							ret=attr[i];
						}
					}
				}
			}
			return ret; 
		}
		

		/// <summary>
		/// Uses the same release rules as GetRfcStructureAttribute; the first empty-release entry
		/// reached stops the search.
		/// </summary>
		static internal RfcMethodAttribute GetRfcMethodAttribute(SAPConnection conn, MemberInfo m)
		{ 
			// Searches for custom attribures.
			RfcMethodAttribute ret = null;
			String senderSystemRelease= conn==null ? "" : conn.SystemRelease;
			// Virtual members, such as props, fields and methods are searched for attributes.
			RfcMethodAttribute[] attr = (RfcMethodAttribute[])Attribute.GetCustomAttributes(m, typeof(RfcMethodAttribute));
			String compAttrRelease=null;
			if(senderSystemRelease.Length==0)	//search for the general entry
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)  // if specific matched, this value should be overriden.
					{
						ret=attr[i];
						break;
					}
					if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
					{
						compAttrRelease=attr[i].Release;	//prepare for next loop
						ret=attr[i];
					}
                    
				}				
			}
			else  // for non-empty String, designated release shall be compared with each entry.
			{
				for(int i=0;i<attr.Length;i++)
				{
					if(attr[i].Release.Length==0)	// the general entry matched, make it override the specific.
					{
						ret=attr[i];
						break;
					}
					if((String.Compare(senderSystemRelease,attr[i].Release,true))>= 0)
					{
						if(String.Compare(attr[i].Release,compAttrRelease,true)>=0)
						{
							compAttrRelease=attr[i].Release;
							ret=attr[i];
						}
					}
				}
			}

			// If a custom attribute was found...
			return ret; 
		}
	}
}
