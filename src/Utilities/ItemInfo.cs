/*
 * Reads the optional gen:ItemsGrid child of a screen node into two lists: sort field names, and
 * InfoField columns that each carry a name, a label and a width.
 */
using System;
using System.Collections;
using System.Xml;

namespace Evdanix.Genie.Utilities
{
	public class ItemInfo
	{
		private ArrayList fieldList;
		private string[] sortFieldList;
		public ItemInfo(XmlNode node, XmlNamespaceManager nsmgr, string tbName)
		{
			XmlNode itGridNode = node.SelectSingleNode("gen:ItemsGrid", nsmgr);
			if(itGridNode != null)
			{
				//SortBy Fields
				XmlAttribute tempAtt = itGridNode.Attributes["SortBy"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					string temp = tempAtt.Value;
					// "Title|Date" gives ["Title", "Date"], and empty segments such as those in
					// "A||B" are kept as empty strings. SortFieldList stays null when there is no
					// grid or no SortBy attribute.
					sortFieldList = temp.Split('|');
				}
				
				XmlNodeList fieldNodeList = itGridNode.SelectNodes("gen:Field", nsmgr);
				// FieldList is null when there is no grid or no Field children. It can still be
				// empty, because Fields without a Name are dropped.
				if(fieldNodeList != null && fieldNodeList.Count > 0)
				{
					fieldList = new ArrayList();
					foreach(XmlNode childNode in fieldNodeList)
					{
						InfoField aField = new InfoField(childNode, tbName);
						if(aField.FieldName != "")
						{
							try{
								fieldList.Add(aField);
							}catch{}
						}
					}
				}
			}
			
		}
		

		public ArrayList FieldList{
			get{
				return fieldList;
			}
		}

		public string[] SortFieldList{
		

			get{
				return sortFieldList;
			}
		}

	}
	
	public class InfoField
	{
		private string fieldName = "";
		private string width = "";
		private string label = "";
		public InfoField(XmlNode node, string textbaseName)
		{
			if(node != null)
			{
				XmlAttribute att = node.Attributes["Name"];
				if(att != null && att.Value != "")
				{
					fieldName = att.Value;
				}
				
				att = node.Attributes["Label"];
				if(att != null && att.Value != "")
				{
					label = att.Value;
				}
				else
				{
                    // With no Label attribute, AltLabel is asked for one using only the textbase
                    // and field name.
                    label = GenieFieldMaps.Instance.AltLabel(textbaseName, fieldName);
				}
				
				att = node.Attributes["Width"];
				if(att != null && att.Value != "")
				{
					// Width is kept as the raw string, with no unit split and no parsing.
					width = att.Value;
				}


			}
		}
		

		public string FieldName{
			get{
				return fieldName;
			}
		}

		public string Width{
			get{
				return width;
			}
		}

		public string Label{
			get{
				return label;
			}
		}
	}
}
