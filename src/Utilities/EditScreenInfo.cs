/*
 * Reads the top-level configuration of one edit screen: its titles, title width and paging. It
 * then hands the same node to ToolbarInfo, EditSection and ItemInfo, which each look for their own
 * gen: child element. Title width is parsed before the toolbar is built because the toolbar copies
 * it as its own width. With a null node every property keeps its default and the child objects
 * stay null.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Evdanix.Genie.Utilities
{
	public class EditScreenInfo
	{
		//object member
		private string name = "";
		private string titleForAdd = "";
		private string titleForEdit = "";
		private string titleCss = "tblheader";
        private string breadCrumbCss = "breadcrumb_section";
        private int titleWidth = 700;
		private string titleWidthUnit = "px";
		private ToolbarInfo toolbarInfo;
		private XElement controlParams;
		private bool allowPaging = false;
		private int pageSize = 10;
		private EditSection editSection;
		private ItemInfo itemGridInfo;
        private ScreenTip tipInfo;

		/// <summary>
		/// nsmgr must map the "gen" prefix, because every child lookup here and in the helper
		/// classes uses it.
		/// </summary>
		public EditScreenInfo(XmlNode node, XmlNamespaceManager nsmgr, string currentTextbase)
		{
			if(node != null)
			{
				XmlAttribute tempAtt = node.Attributes["Name"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					name = tempAtt.Value;
				}
				
				tempAtt = node.Attributes["TitleForAdd"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					titleForAdd = tempAtt.Value;
				}

				tempAtt = node.Attributes["TitleForEdit"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					titleForEdit = tempAtt.Value;
				}

				tempAtt = node.Attributes["TitleCss"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					titleCss = tempAtt.Value;
				}

				// "80%" gives 80 with "%", and "900" gives 900 with "px". An unparsable "x%"
				// becomes 100, and an unparsable pixel value becomes 700.
				tempAtt = node.Attributes["TitleWidth"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					try
					{
						string temp = tempAtt.Value;
						if(temp.IndexOf("%") != -1)
						{
							titleWidthUnit = "%";
							temp = temp.Replace("%", "");
						}
						else
						{
							titleWidthUnit = "px";
						}

						titleWidth = int.Parse(temp);
					}
					catch
					{	//default
						if(titleWidthUnit == "%")
						{
							titleWidth = 100;	
						}
						else
						{
							titleWidth = 700;
						}
					}
				}
				tempAtt = node.Attributes["AllowPaging"];
				if(tempAtt != null && tempAtt.Value.ToLower() == "true")
				{
					allowPaging = true;
					
					// PageSize is read only when AllowPaging is "true"; otherwise it stays 10. A
					// present but unparsable value gives 20, not 10.
					tempAtt = node.Attributes["PageSize"];
					if(tempAtt != null && tempAtt.Value != "")
					{
						try
						{
							pageSize = int.Parse(tempAtt.Value);
						}
						catch
						{
							pageSize = 20;
						}
					}
				}
				//get toolbar
				toolbarInfo = new ToolbarInfo(node, nsmgr, titleWidth, titleWidthUnit);
				editSection = new EditSection(node, nsmgr, currentTextbase);
				itemGridInfo = new ItemInfo(node, nsmgr, currentTextbase);

                // TipInfo stays null when the node has no gen:EditTips child.
                XmlNode tempTipNode = node.SelectSingleNode("gen:EditTips", nsmgr);
                if (tempTipNode != null)
                {
                    tipInfo = new ScreenTip(tempTipNode, "Edit");
                }

				XmlNode paramsNode = node.SelectSingleNode("gen:ControlParams", nsmgr);
				// The element is copied into a separate LINQ to XML tree by reparsing its markup,
				// so later changes to the XmlNode do not reach ControlParams.
				if(paramsNode != null)
				{
					//format into xelement
					controlParams = XElement.Parse(paramsNode.OuterXml);
				}
			}
			
		}

		public string Name{
			get{
				return name;
			}
		}

		public string TitleForAdd{
			get{
				return titleForAdd;
			}
		}

		public string TitleForEdit{
			get{
				return titleForEdit;
			}
		}

		public string TitleCss{
			get{
				return titleCss;
			}
		}
		
		public int TitleWidth{
			get{
				return titleWidth;
			}
		}

		public string TitleWidthUnit{
			get{
				return titleWidthUnit;
			}
		}

		public ToolbarInfo ToolBar{
			get{
				return toolbarInfo;
			}
		}

		public XElement ControlParams{
			get{
				return controlParams;
			}
		}

        public string BreadCrumbCss
        {
            get
            {
                return breadCrumbCss;
            }
        }

        public EditSection EditControls
        {
        	get
        	{
        		return editSection;
        	}
        }
		
		public ItemInfo ItemGridInfo{
			get
			{
				return itemGridInfo;
			}
		}


		public ScreenTip TipInfo
        {
            get
            {
                return tipInfo;
            }
        }

		public bool AllowPaging{
			get{
				return allowPaging;
			}
		}

		public int PageSize{
			get{
				return pageSize;
			}
		}
		
	}
}
