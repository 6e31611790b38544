/*
 * Turns one field element of an edit-screen configuration into a settings object that a screen
 * builder can query. The constructor does all the work in one pass. It reads each known attribute
 * of the node and stores the result in a private field that a property returns. When an attribute
 * is absent, empty or unparsable, it falls back to a default, or to a text looked up through
 * GenieFieldMaps or ResUtil. After construction only UploadType and Required can change. The
 * parameterless constructor parses nothing, so every field keeps its initializer and ConfigElement
 * stays null.
 */
using System;
using System.Xml;

namespace Evdanix.Genie.Utilities
{
	public class EditField
	{
		/// <summary>
		/// Ways a field can be drawn; the constructor maps the Type attribute onto these and leaves
		/// TextBox for any value it does not recognize.
		/// </summary>
		public enum FieldType
		{
			TextBox = 1,
			DropDown = 2,
			Label = 3,
			UserControl = 4
		}

		/// <summary>
		/// Sources a browse can draw from. The value is stored as a plain int in browseType, so
		/// callers of BrowseType depend on these numbers.
		/// </summary>
		public enum IndexType
		{
			TERM_INDEX = 1, 
			VALIDATION_LIST = 2, 
			FIELD_VALUE = 3, 
		}
		//private members
		private string userName = "", appName = "", sectionName = "";
		/// <summary>
		/// Set only when the Name attribute contains a dot, which is also the only case in which
		/// the primary and secondary names are filled.
		/// </summary>
		private bool hasDot = false;
		private FieldType type = FieldType.TextBox;
		/// <summary>
		/// These initializers are the defaults for attributes the node lacks. extractTextDisplay
		/// calls ResUtil here, so that lookup runs even for the parameterless constructor.
		/// </summary>
		private string display = "", displayCss = "", cssClass = "",
			widthUnit = "%", heightUnit = "px", preDefinedTag = "",
			align = "", vAlign = "", style = "", fileLinkDisplay = "",
			imageLinkDisplay = "", extractTextDisplay = ResUtil.GetString("LabelText_ExtractText"),
			lnkNewLinkText = "", lnkReplaceLinkText="", helpDisplayCSS="", newHelpText="",replacementHelpText="",
			removeLinkText="", strUploadType="", imageURL="", browseTN="",browseField="", textMode="", primaryName="",
			secondaryName="", userPrimaryName="", userSecondaryName="", toolTip="", controlName="";
		/// <summary>
		/// width starts at 50 with widthUnit "%", so a field with no Width attribute is 50% wide.
		/// height is -1 with heightUnit "px" when the Height attribute is missing or unparsable.
		/// </summary>
		private int numLines = 1, width=50, height = -1, colSpan = 1,
			browseType = 2, uploadBoxSize = 35;
		private bool required = false, showBrowse=false, showCalendar=false, isReadOnly=false,
			showBorder=false, showCheckIn=false, showSkipMissingIssues=false,
			showEmailOverdues=false,showPrintOverdues=false,showClearRouteDate=false;
		private bool autoIncrement;
		private bool processLast;
		private bool persists;
		private bool clearOnDuplicate;
		private short tabIndex = 0;
		private int cellpadding = 0,cellspacing=0;
		/// <summary>
		/// Kept so that callers can read attributes this class does not parse.
		/// </summary>
		private System.Xml.XmlNode configElement;
        #region public properties
        public EditField()
        {
        }

        //--------------------------------------------------
        public EditField(string name, System.Xml.XmlNode node, string currentTextbaseName)
		{
			// node must be non-null and carry an Attributes collection, because it is indexed
			// without a check; name is stored unchanged as SectionName.
			sectionName = name;
			configElement = node;
			// Name is read first because the Display fallback further down calls AppName.
			System.Xml.XmlAttribute att = node.Attributes["Name"];
			if(att != null && att.Value != "")
			{
				appName = att.Value;
                // appName keeps the raw attribute value, while userName holds the value that
                // GenieFieldMaps returns for the current textbase.
                userName = GenieFieldMaps.Instance.AltName(currentTextbaseName, att.Value);

                // Splits at the first dot only, so "a.b.c" gives SecondaryName "a" and PrimaryName
                // "b.c". Without a dot both stay empty and HasDot stays false.
                int dotPos = appName.IndexOf(".");
                if (dotPos != -1)
                {
                    hasDot = true;
                    secondaryName = appName.Substring(0, dotPos);
                    primaryName = appName.Substring(dotPos + 1);
                    // The user name is split at its own first dot; without a dot its parts stay
                    // empty.
                    int userDotPos = userName.IndexOf(".");
                    if (userDotPos != -1)
                    {
                        userSecondaryName = userName.Substring(0, userDotPos);
                        userPrimaryName = userName.Substring(userDotPos + 1);
                    }
                }	
			}

			att = node.Attributes["Type"];
			if(att != null && att.Value != "")
			{
				switch(att.Value.ToLower())
				{
                    case "textbox":
						type = FieldType.TextBox;
						break;
                    case "dropdownlist":
						type = FieldType.DropDown;
						break;
                    case "label":
						type = FieldType.Label;
						break;
                    // ControlName and ProcessLast are read only for user controls; for every other
                    // type controlName stays empty and processLast stays false.
                    case "usercontrol":
                        type = FieldType.UserControl;
                        //name of the control
                        att = node.Attributes["ControlName"];
                        if (att != null && att.Value != "")
                        {
                            controlName = att.Value;
                        }
                        //user control load option
                        att = node.Attributes["ProcessLast"];
                        if (att != null && att.Value != "")
                        {
                            // Any value other than "true", in any letter case, leaves processLast
                            // false.
                            processLast = (att.Value.ToLower() == "true");
                        }
                        break;
				}
			}

			att = node.Attributes["BrowseType"];
			if(att != null && att.Value != "")
			{
				// The plural "validation_lists" is the form matched here. An unrecognized value
				// keeps the initial 2, which equals VALIDATION_LIST.
				switch(att.Value.ToLower())
				{
                    case "term_index":
						browseType = (int)IndexType.TERM_INDEX;
						break;
                    case "validation_lists":
						browseType = (int)IndexType.VALIDATION_LIST;
						break;
                    case "field_value":
						browseType = (int)IndexType.FIELD_VALUE;
						break;
				}
			}
			
			att = node.Attributes["Display"];
			if(att != null)
				display = att.Value;
            // Only a non-label field with an empty Display falls back to AltLabel, passing AppName
            // for both its name and default arguments. A label with no Display keeps an empty
            // string.
            if (display == "" && type != FieldType.Label)
            {
                display = GenieFieldMaps.Instance.AltLabel(currentTextbaseName, AppName, AppName);
            }
			//if Hyperlink
			att = node.Attributes["FileLinkDisplay"];
			if(att != null)
				fileLinkDisplay = att.Value;
			// An absent attribute and an empty one both fall back to the ResUtil string; the image
			// link text below follows the same rule.
			if (fileLinkDisplay == "")
				fileLinkDisplay = ResUtil.GetString("LinkText_ViewDocument");
				
			att = node.Attributes["ImageLinkDisplay"];
			if(att != null)
				imageLinkDisplay = att.Value;
			if (imageLinkDisplay == "")
				imageLinkDisplay = ResUtil.GetString("LinkText_ViewImage");

			// Unlike the two link texts above, a present but empty ExtractTextDisplay replaces the
			// resource default with an empty string.
			att = node.Attributes["ExtractTextDisplay"];
			if(att != null)
				extractTextDisplay = att.Value;
			att = node.Attributes["NewLinkText"];
			if(att != null)
				lnkNewLinkText = att.Value;

			att = node.Attributes["ReplaceLinkText"];
			if(att != null)
				lnkReplaceLinkText = att.Value;

			att = node.Attributes["UploadType"];
			if(att != null)
				strUploadType = att.Value;

			att = node.Attributes["ReplacementHelpText"];
			if(att != null)
				replacementHelpText = att.Value;

			att = node.Attributes["NewHelpText"];
			if(att != null)
				newHelpText = att.Value;

			att = node.Attributes["RemoveLinkText"];
			if(att != null)
				removeLinkText = att.Value;
			
			// The numeric attributes from here on share one pattern. An absent or empty value
			// keeps the initializer, and a value that int.Parse rejects (such as "35px", or one
			// beyond int range) resets to a fixed fallback, here 35.
			att = node.Attributes["UploadBoxSize"];
			if(att != null && att.Value != "")
			{
				try{
					uploadBoxSize = int.Parse(att.Value);
				}catch{
					uploadBoxSize = 35;
				}
			}

			att = node.Attributes["DisplayCss"];
			if(att != null)
				displayCss = att.Value;

			att = node.Attributes["HelpDisplayCss"];
			if(att != null)
				helpDisplayCSS = att.Value;

			att = node.Attributes["CssClass"];
			if(att != null)
				cssClass = att.Value;

			att = node.Attributes["Style"];
			if(att != null)
				style = att.Value;
			
			att = node.Attributes["ToolTip"];
			if(att != null)
				toolTip = att.Value;

			att = node.Attributes["TextMode"];
			// Anything except "multiline", including a missing attribute, yields "singleline", so
			// TextMode always holds one of those two strings.
			if(att != null && att.Value.ToLower() == "multiline")
				textMode = "multiline";
			else textMode = "singleline";

			// Each flag attribute below is set only by "true" in any letter case. Values such as
			// "yes" or "1" leave it false, and nothing here resets a flag to false.
			att = node.Attributes["Required"];
			if(att != null && att.Value.ToLower() == "true")
				required = true;

			att = node.Attributes["ShowBrowse"];
			if(att != null && att.Value.ToLower() == "true")
				showBrowse = true;

			att = node.Attributes["ShowCalendar"];
			if(att != null && att.Value.ToLower() == "true")
				showCalendar = true;

			att = node.Attributes["CheckIn"];
			if(att != null && att.Value.ToLower() == "true")
				showCheckIn = true;

			att = node.Attributes["SkipMissingIssues"];
			if(att != null && att.Value.ToLower() == "true")
				showSkipMissingIssues = true;

			att = node.Attributes["EmailOverdues"];
			if(att != null && att.Value.ToLower() == "true")
				showEmailOverdues = true;

			att = node.Attributes["PrintOverdues"];
			if(att != null && att.Value.ToLower() == "true")
				showPrintOverdues = true;

			att = node.Attributes["ClearRouteDate"];
			if(att != null && att.Value.ToLower() == "true")
				showClearRouteDate = true;

			att = node.Attributes["ReadOnly"];
			if(att != null && att.Value.ToLower() == "true")
				isReadOnly = true;

			att = node.Attributes["ShowBorder"];
			if(att != null && att.Value.ToLower() == "true")
				showBorder = true;
			
			att = node.Attributes["AutoIncrement"];
			if(att != null && att.Value.ToLower() == "true")
				autoIncrement = true;
		
			att = node.Attributes["Persists"];
			if(att != null && att.Value.ToLower() == "true")
			{
				persists = true;
			}
			att = node.Attributes["ClearOnDuplicate"];

			if(att != null && att.Value.ToLower() == "true")
				clearOnDuplicate = true;
			att = node.Attributes["NumLines"];
			if(att != null && att.Value != "")
			{
				try{
					numLines = int.Parse(att.Value);
				}catch{
					numLines = 1;
				}
			}

			att = node.Attributes["ColSpan"];
			if(att != null && att.Value != "")
			{
				try{
					colSpan = int.Parse(att.Value);
				}catch{
					colSpan = 1;
				}
			}
			
			att = node.Attributes["TabIndex"];
			if(att != null && att.Value != "")
			{
				try{
					// short.Parse rejects values outside -32768..32767, so "40000" lands in the
					// catch and TabIndex becomes 0.
					int i = short.Parse(att.Value);
					tabIndex = (short)i;
				}catch {
					tabIndex = 0;
				}
			}
			
			// The unit is chosen before parsing, and the fallback depends on it. "80%" gives 80
			// with "%", and "300" gives 300 with "px". "300px" sets "px" but fails int.Parse and
			// becomes 350, while "abc%" becomes 50.
			att = node.Attributes["Width"];
			if(att != null && att.Value != "")
			{
                string temp = att.Value;
                if (temp.IndexOf("%") != -1)
                {
                    widthUnit = "%";
                    // Replace removes every percent sign, not just a trailing one, so "5%0" parses
                    // as 50.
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

            // Height detects its unit the same way as Width. Any parse failure gives -1, whatever
            // unit was detected, and that unit is kept.
            att = node.Attributes["Height"];
            if (att != null && att.Value != "")
            {
                string temp = att.Value;
                if (temp.IndexOf("%") != -1)
                {
                    heightUnit = "%";
                    temp = temp.Replace("%", "");
                }
                else
                {
                    heightUnit = "px";
                }

                try
                {
                    height = int.Parse(temp);
                }
                catch
                {
                    height = -1;
                }
            }
			
			// CellPadding and CellSpacing end up 0 both when absent and when unparsable.
			att = node.Attributes["CellPadding"];
			if(att != null && att.Value != "")
			{
				try{
					cellpadding = int.Parse(att.Value);
				}catch{
					cellpadding = 0;
				}
			}

			att = node.Attributes["CellSpacing"];
			if(att != null && att.Value != "")
			{
				try{
					cellspacing = int.Parse(att.Value);
				}catch{
					cellspacing = 0;
				}
			}

			// Empty Align, VAlign, ImageURL, BrowseTN and BrowseField attributes are ignored, so
			// these keep their empty defaults.
			att = node.Attributes["Align"];
			if(att != null && att.Value != "")
				align = att.Value;

			att = node.Attributes["VAlign"];
			if(att != null && att.Value != "")
				vAlign = att.Value; 
			
			att = node.Attributes["ImageURL"];
			if(att != null && att.Value != "")
				imageURL = att.Value;

			att = node.Attributes["BrowseTN"];
			if(att != null && att.Value != "")
				browseTN = att.Value;

			att = node.Attributes["BrowseField"];
			if(att != null && att.Value != "")
				browseField = att.Value;

			// InnerText joins the text of the node and of all its descendants, so text inside
			// child elements ends up here too.
			preDefinedTag = node.InnerText;


        }
        public string UserName
        {
            get { return userName; }
        }
        public string AppName
        {
            get { return appName; }
        }
        public string PrimaryName
        {
            get { return primaryName; }
        }
        public string SecondaryName
        {
            get { return secondaryName; }
        }
        public string UserPrimaryName
        {
            get { return userPrimaryName; }
        }
        public string UserSecondaryName
        {
            get { return userSecondaryName; }
        }
        public bool HasDot
        {
            get { return hasDot; }
        }
        public string SectionName
        {
            get { return sectionName; }
        }
        public FieldType Type
        {
            get { return type; }
        }
        public int BrowseType
        {
            get { return browseType; }
        }
        public string Display
        {
            get { return display; }
        }
        public string FileLinkDisplay
        {
            get { return fileLinkDisplay; }
        }
        public string ImageLinkDisplay
        {
            get { return imageLinkDisplay; }
        }
        /// <summary>
        /// NewImageLinkText, ReplacementLinkText and RemoveImageText return the NewLinkText,
        /// ReplaceLinkText and RemoveLinkText attributes.
        /// </summary>
        public string NewImageLinkText
        {
            get { return lnkNewLinkText; }
        }
        public string HelpDisplayCSS
        {
            get { return helpDisplayCSS; }
        }
        public string ReplacementLinkText
        {
            get { return lnkReplaceLinkText; }
        }
        public string ReplacementHelpText
        {
            get { return replacementHelpText; }
        }
        public string NewHelpText
        {
            get { return newHelpText; }
        }
        public string RemoveImageText
        {
            get { return removeLinkText; }
        }
        /// <summary>
        /// One of the two settable properties. Setting it changes only this object; ConfigElement
        /// still holds the original attribute.
        /// </summary>
        public string UploadType
        {
            get { return strUploadType; }
            set { strUploadType = value; }
        }
        public string ExtractTextDisplay
        {
            get { return extractTextDisplay; }
        }
        public int UploadBoxSize
        {
            get { return uploadBoxSize; }
        }
        public string DisplayCss
        {
            get { return displayCss; }
        }
        public string CssClass
        {
            get { return cssClass; }
        }
        public string Style
        {
            get { return style; }
        }
        /// <summary>
        /// Settable, so a caller can change whether the field is required after the XML has been
        /// read.
        /// </summary>
        public bool Required
        {
            get { return required; }
            set { required = value; }
        }
        public bool ShowBrowse
        {
            get { return showBrowse; }
        }
        public bool ShowCalendar
        {
            get { return showCalendar; }
        }
        public bool ShowCheckIn
        {
            get { return showCheckIn; }
        }
        public bool ShowSkipMissingIssues
        {
            get { return showSkipMissingIssues; }
        }
        public bool ShowEmailOverdues
        {
            get { return showEmailOverdues; }
        }
        public bool ShowPrintOverdues
        {
            get { return showPrintOverdues; }
        }
        public bool ShowClearRouteDate
        {
            get { return showClearRouteDate; }
        }

        public bool ShowBorder
        {
            get { return showBorder; }
        }
        public bool ReadOnly
        {
            get { return isReadOnly; }
        }

        public bool AutoIncrement
        {
            get { return autoIncrement; }
        }
        public int NumLines
        {
            get { return numLines; }
        }
        public int ColSpan
        {
            get { return colSpan; }
        }
        /// <summary>
        /// A short, matching the range TabIndex is parsed with.
        /// </summary>
        public short TabIndex
        {
            get { return tabIndex; }
        }
        public int Width
        {
            get { return width; }
        }
        /// <summary>
        /// -1 stands for no usable Height; check for it before applying HeightUnit.
        /// </summary>
        public int Height
        {
            get { return height; }
        }
        public string WidthUnit
        {
            get { return widthUnit; }
        }
        public string HeightUnit
        {
            get { return heightUnit; }
        }
        public string Align
        {
            get { return align; }
        }
        public string VAlign
        {
            get { return vAlign; }
        }
        public int CellPadding
        {
            get { return cellpadding; }
        }
        public int CellSpacing
        {
            get { return cellspacing; }
        }
        public string ImageURL
        {
            get { return imageURL; }
        }
        public string TextMode
        {
            get { return textMode; }
        }
        public string BrowseTN
        {
            get { return browseTN; }
        }
        public string BrowseField
        {
            get { return browseField; }
        }
        public string PreDefinedTag
        {
            get { return preDefinedTag; }
        }

        public string ToolTip
        {
            get { return toolTip; }
        }

        public bool Persists
        {
            get { return persists; }
        }

        public bool ClearOnDuplicate
        {
            get { return clearOnDuplicate; }
        }

        public string ControlName
        {
            get { return controlName; }
        }

        /// <summary>
        /// Returns the same node that was passed to the constructor. Later edits to it are visible
        /// through this property but are not parsed into this object's fields.
        /// </summary>
        public System.Xml.XmlNode ConfigElement
        {
            get { return configElement; }
        }

        public bool ProcessLast
        {
            get { return processLast; }
        }
        #endregion public properties
    }
}
