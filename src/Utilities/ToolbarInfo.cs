/*
 * Builds the layout settings for a screen's toolbar, its buttons and its edit sections from
 * configuration XML. ToolbarInfo takes its width from the caller and reads only the title, button
 * cell width, location and gen:Button children of the gen:Toolbar element. ActionButton parses a
 * single button element. EditSection reads a gen:EditSection element, or a SubSection passed to it
 * directly, and walks its children in document order. It collects EditField, nested EditSection
 * and ActionButton objects into one mixed list. CSS class names not taken from an attribute are
 * fixed by initializers.
 */
using System;
using System.Collections;
using System.Xml;

namespace Evdanix.Genie.Utilities
{
	public class ToolbarInfo
	{
		//object member
		private string title = "";
		private string borderCss = "toolbar_border_color";
		private string headerCss = "header_cell";
		private string bodyCss = "toolbar_body_color";
		private string hSeparator = "blue_1px_line_separator";
		private string vSeparator = "toolbar_vertical_separator";
		private string infoImageCss = "toolbar_Info_Image";
		private string updateLabelCss = "update_default";
		private int width = 700;
		private string widthUnit = "px";
		private int buttonCellWidth = 230;
		private string buttonCellWidthUnit = "px";
		private string location = "top";
		
		/// <summary>
		/// Null until at least one named gen:Button child exists; HasButton returns false in both
		/// the null and the empty case.
		/// </summary>
		private ArrayList buttonList;
		
		/// <summary>
		/// theWidth and theUnitType are used as given, and no toolbar attribute overrides them.
		/// Without a gen:Toolbar child, only these values and the initializers apply.
		/// </summary>
		public ToolbarInfo(XmlNode node, XmlNamespaceManager nsmgr, int theWidth, string theUnitType)
		{
			XmlNode toolbarNode = node.SelectSingleNode("gen:Toolbar", nsmgr);
			
			width = theWidth;
			widthUnit = theUnitType;

			if(toolbarNode != null)
			{
				XmlAttribute tempAtt = toolbarNode.Attributes["Title"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					title = tempAtt.Value;
				}
				
				tempAtt = toolbarNode.Attributes["ButtonCellWidth"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					// "40%" gives 40 with "%". An unparsable percentage becomes 50, and an
					// unparsable pixel value becomes 230, the default.
					string temp = tempAtt.Value;
					if(temp.IndexOf("%") != -1)
					{
						buttonCellWidthUnit = "%";
						temp = temp.Replace("%", "");
					}
					else
					{
						buttonCellWidthUnit = "px";
					}

					try
					{
						buttonCellWidth = int.Parse(temp);
					}
					catch
					{
						if(buttonCellWidthUnit == "%")
						{
							buttonCellWidth = 50;	
						}
						else
						{
							buttonCellWidth = 230;
						}
					}
				}
				
				tempAtt = toolbarNode.Attributes["Location"];
				// Only "bottom", in any letter case, changes the location; any other value leaves
				// "top".
				if(tempAtt != null && tempAtt.Value != "" && tempAtt.Value.ToLower() == "bottom")
				{
					location = "bottom";									
				}

				XmlNodeList childNodes = toolbarNode.SelectNodes("gen:Button", nsmgr);
				if(childNodes != null && childNodes.Count > 0)
				{
					buttonList = new ArrayList();
					
					foreach(XmlNode childNode in childNodes)
					{
						ActionButton aButton = new ActionButton(childNode);
						// Buttons without a Name are skipped here, whereas buttons inside an
						// EditSection are kept whatever their name.
						if(aButton.Name != "")
						{
							try
							{
								buttonList.Add(aButton);
							}
							catch{}
						}
					}
				}

			}
		}
		
		public bool HasButton()
		{
			if(buttonList != null && buttonList.Count > 0)
				return true;
			else
				return false;
		}

		public string Title{
			get{
				return title;
			}
		}

		public string BorderCss{
			get{
				return borderCss;
			}
		}

		public string HeaderCss{
			get{
				return headerCss;
			}
		}

		public string BodyCss{
			get{
				return bodyCss;
			}
		}
		
		public int Width{
			get{
				return width;
			}
		}

		public string WidthUnit{
			get{
				return widthUnit;
			}
		}

		public int ButtonCellWidth{
			get{
				return buttonCellWidth;
			}
		}
		public string ButtonCellWidthUnit{
			get{
				return buttonCellWidthUnit;
			}
		}
		public string Location{
			get{
				return location;
			}
		}
		public string HSeparator{
			get{
				return hSeparator;
			}
		}
		public string VSeparator{
			get{
				return vSeparator;
			}
		}
		public string InfoImageCss{
			get{
				return infoImageCss;
			}
		}
		
		public string UpdateLabelCss{
			get{
				return updateLabelCss;
			}
		}
		
		public ArrayList ButtonList{
			get{
				return buttonList;
			}
		}
		

	}

	public class ActionButton
	{
		//object member
		private string name = "";
		private string text = "";
		/// <summary>
		/// cssClass and buttonCss are never read from the node, so CssClass is always empty and
		/// ButtonCss is always "grey_button".
		/// </summary>
		private string cssClass = "";
		private string buttonCss = "grey_button";
		private string align = "";
		private string vAlign = "";
		private string style = "";
		private int colSpan = 1;
		private int buttonWidth = 0;
		private int width = 0;
		private string widthUnit = "px";
		private bool newRow = false;
		
		public ActionButton(XmlNode node)
		{
			if(node != null)
			{
				XmlAttribute att = node.Attributes["Name"];
				if(att != null && att.Value != "")
				{
					// Lowercased, so "Save" becomes "save"; callers must compare against lowercase
					// names.
					name = att.Value.ToLower();
				}
				
				att = node.Attributes["Text"];
				if(att != null && att.Value != "")
				{
					text = att.Value;
				}

				att = node.Attributes["Style"];
				if(att != null)
					style = att.Value;
				
				att = node.Attributes["ColSpan"];
				if(att != null && att.Value != "")
				{
					try{
						colSpan = int.Parse(att.Value);
					}catch{
						colSpan = 1;
					}
				}
				
				att = node.Attributes["ButtonWidth"];
				if(att != null && att.Value != "")
				{
					try{
						// Both an absent and an unparsable ButtonWidth leave 0.
						buttonWidth = int.Parse(att.Value);
					}catch{
						buttonWidth = 0;
					}
				}
				
				att = node.Attributes["Width"];
				// Without a Width attribute, width stays 0 with "px". "25%" gives 25 with "%",
				// while an unparsable value becomes 50 for "%" and 350 for "px".
				if(att != null && att.Value != "")
				{
					string temp = att.Value;
					if(temp.IndexOf("%") != -1)
					{
						widthUnit = "%";
						temp = temp.Replace("%", "");
					}
					else
					{
						widthUnit = "px";
					}
					try{
						width = int.Parse(temp);
					}catch{
						if(widthUnit == "%")
						{
							width = 50;	
						}
						else
						{
							width = 350;
						}
					}
				}

				att = node.Attributes["Align"];
				if(att != null && att.Value != "")
					align = att.Value;

				att = node.Attributes["VAlign"];
				if(att != null && att.Value != "")
					vAlign = att.Value;			

				att = node.Attributes["NewRow"];
				if(att != null && att.Value.ToLower() == "true")
					newRow = true;
				
			}

		}

		public string Name{
			get{
				return name;
			}
		}
		public string Text{
			get{
				return text;
			}
		}
		
		public string CssClass{
			get{
				return cssClass;
			}
		}
		
		public string ButtonCss{
			get{
				return buttonCss;
			}
		}
		
		public int ColSpan{
			get{
				return colSpan;
			}
		}
		
		public int ButtonWidth{
			get{
				return buttonWidth;
			}
		}

		public int Width{
			get{
				return width;
			}
		}

		public string WidthUnit{
			get{
				return widthUnit;
			}
		}
		
		public string Align{
			get{
				return align;
			}
		}
				
		public string VAlign{
			get{
				return vAlign;
			}
		}
		public string Style{
			get{
				return style;
			}
		}

		public bool NewRow{
			get{
				return newRow;
			}
		}
	}

	
	public class EditSection
	{
		//object member
		private bool hideSection = false;
		private string title = "";
		private string name = "";
		private int width = 700;
		private string widthUnit = "px";
		private string borderCss = "editsection_border_color";
		private string headerCss = "header_cell";
		private string subheaderCss = "subheader_cell";
		private string hSeparator = "blue_1px_line_separator";
		private string bodyCss = "editsection_body_color";
		private string sectionType = "table";
		
		private ArrayList editElements;
		public EditSection(XmlNode node, XmlNamespaceManager nsmgr, string currentTextbase)
		{
			// A SubSection node is itself the section, which is how the recursive call below
			// reuses this constructor; any other node is searched for a gen:EditSection child.
			// node must not be null, because LocalName is read before any check.
			XmlNode editSectionNode = node;
            if (editSectionNode.LocalName != "SubSection")
            {
                editSectionNode = node.SelectSingleNode("gen:EditSection", nsmgr);
            }
            
            if (editSectionNode != null)
			{
				XmlAttribute tempAtt = editSectionNode.Attributes["Title"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					title = tempAtt.Value;
				}
			
				tempAtt = editSectionNode.Attributes["Name"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					// Lowercased and passed to every EditField in this section as its section
					// name, so a section named "Main" gives its fields the section name "main".
					name = tempAtt.Value.ToLower();
				}

				tempAtt = editSectionNode.Attributes["HideSection"];
				if(tempAtt != null && tempAtt.Value.ToLower() == "true")
				{
					hideSection = true;
				}
				tempAtt = editSectionNode.Attributes["SectionType"];
				// Comparing the lowercased value with "" is the same as testing for an empty
				// value. A given type is stored lowercased; otherwise it stays "table".
				if(tempAtt != null && tempAtt.Value.ToLower() != "")
				{
					sectionType = tempAtt.Value.ToLower();
				}
				
				// Width is read from the section itself, independently of the screen title width.
				// "90%" gives 90 with "%", an unparsable "x%" becomes 100, and an unparsable pixel
				// value becomes 700.
				tempAtt = editSectionNode.Attributes["Width"];
				if(tempAtt != null && tempAtt.Value != "")
				{
					string temp = tempAtt.Value;
					if(temp.IndexOf("%") != -1)
					{
						widthUnit = "%";
						temp = temp.Replace("%", "");
					}
					else
					{
						widthUnit = "px";
					}

					try
					{
						width = int.Parse(temp);
					}
					catch
					{
						if(widthUnit == "%")
						{
							width = 100;	
						}
						else
						{
							width = 700;
						}
					}
				}

				XmlNodeList childNodes = editSectionNode.ChildNodes;
				// The list is created whenever the section has any child nodes, including
				// whitespace or comments, so it can end up empty. It stays null only for a missing
				// or childless section.
				if(childNodes.Count > 0)
				{
					editElements = new ArrayList();
					foreach(XmlNode childNode in childNodes)
					{
						// Children are matched by LocalName alone, so their namespace is ignored,
						// and any other name is skipped. The list keeps document order and mixes
						// three types, so readers must test the type of each element.
						switch(childNode.LocalName)
						{
							case "Field":
								EditField ef = new EditField(name, childNode, currentTextbase);
								editElements.Add(ef);
						        break;
                            case "SubSection":
						        // Follows nested SubSection elements to any depth, and each one
						        // builds its own EditSection with its own lowercased name.
						        EditSection es = new EditSection(childNode, nsmgr, currentTextbase);
						        editElements.Add(es);
						        break;
						    case "Button":
						        ActionButton btn = new ActionButton(childNode);
						        editElements.Add(btn);
						        break;
						}
					}
				}
			}
			
			
		}

		public string Name{
			get{
				return name;
			}
		}
		
		public string Title{
			get{
				return title;
			}
		}

		public string BorderCss{
			get{
				return borderCss;
			}
		}

		public string HeaderCss{
			get{
				return headerCss;
			}
		}

		public string SubHeaderCss{
			get{
				return subheaderCss;
			}
		}
		
		public string BodyCss{
			get{
				return bodyCss;
			}
		}
		
		public int Width{
			get{
				return width;
			}
		}
	

		public string WidthUnit{
			get{
				return widthUnit;
			}
		}

		public bool HideSection{
			get{
				return hideSection;
			}
		}
		public string HSeparator{
			get{
				return hSeparator;
			}
		}
		public ArrayList EditElements{
			get{
				return editElements;
			}
		}
		public string EditSectionType{
			get{
				return sectionType;
			}
		}

		
	}
}
