/*
 * Turns one report-field element of the report set-up XML into display settings for a report
 * column or entry. The constructor first resolves the Name attribute through AdjustFieldName,
 * which splits "secondary.primary" names and maps each part through GenieFieldMaps, then copies
 * the remaining attributes, parsing a few into flags or counts. GetActiveDisplay later fills the
 * label from the same primary and secondary parts when no Display attribute was given. Most
 * properties are read-only and a few return lower-cased values.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// In Report screen, every field come from Report-Field set-up file.
	/// This class will manage all report field node information.  
	/// </summary>

	public class ReportField
	{



        private bool oneRecordPerEntry = false;
        private bool upperCase = false;
        private bool showHeader = false;
        private bool groupHeader = false;
        private bool groupFooter = false;
		private string name ="";
		/// <summary>
		/// Defaults used when the attributes are absent are MinOccurs "0" and MaxOccurs
		/// "unbounded"; Separator below defaults to "; ".
		/// </summary>
		private string minOccurs ="0";
		private string maxOccurs ="unbounded";

		private string header ="";//상단에 나타나는 헤더
		private string noContentHeader = "";
		private string addField="";
		private string addFieldSeparator="";
		private string footer ="";//밑줄에 나타나는 Footer Html..

		private string style ="";
		private string displayStyle ="";
		private string cssClass ="";
		private string displayCss ="";
		private string substituteName ="";
		private string display ="";

		private string secondaryField ="";
		private string primaryField ="";

		private string separator ="; ";//default separator is ;
		private string width ="";
		private string usetemplate ="";
		private string treatAs="";
		private string useFunction="";
		private string groupBy ="";
		private string columnHeader="";
		private string align="";
        private string headerAlign = "";
		private string cellspacing="";
		private string cellpadding="";
		private string vAlign="";
		private string height="";
		private string headerCss="";
		private string headerStyle="";
        private string preDefinedTag = "";

		private string bindingField="";
        private string imageWidth = "";
        private string imageHeight = "";

        private bool visible = true;

        /// <summary>
        /// Both stay 1 unless UseFunction carries a parsable number in parentheses.
        /// </summary>
        private int numberOfEntries = 1;//유스텝 일때 입력하는 필드의 entry 갯수
        private int numberOfWords = 1;//유스텝 일때 입력하는 필드의 단어 갯수

		/// <summary>
		/// Leaves every setting at its default; Name, PrimaryField and SecondaryField stay "".
		/// </summary>
		public ReportField()
		{
		}


		public ReportField(XmlNode node,string currentTextbaseName)
		{


			// Must run first: it sets name, primaryField, secondaryField and substituteName, which
			// GetActiveDisplay and the name-based properties rely on.
			AdjustFieldName(node,currentTextbaseName,"Name");

			XmlAttribute attr=node.Attributes["MinOccurs"];
			if(attr !=null)
				minOccurs =attr.Value;

			attr=node.Attributes["MaxOccurs"];
			if(attr!=null)
				maxOccurs	=attr.Value;

			attr=node.Attributes["Header"];
			if(attr!=null)
				header	=attr.Value;

            attr = node.Attributes["NoContentHeader"];
            if (attr != null)
                noContentHeader = attr.Value;

			attr=node.Attributes["AddField"];
			if(attr!=null)
				addField	=attr.Value;

			attr=node.Attributes["AddFieldSeparator"];
			if(attr!=null)
				addFieldSeparator	=attr.Value;

			attr=node.Attributes["Footer"];
			if(attr!=null)
				footer	=attr.Value;

			attr=node.Attributes["Style"];
			if(attr!=null)
				style	=attr.Value;

			attr=node.Attributes["DisplayStyle"];
			if(attr!=null)
				displayStyle	=attr.Value;

			attr=node.Attributes["CssClass"];
			if(attr!=null)
				cssClass	=attr.Value;

			attr=node.Attributes["DisplayCss"];
			if(attr!=null)
				displayCss	=attr.Value;

			attr=node.Attributes["Display"];
			if(attr!=null)
				display	=attr.Value;


			attr=node.Attributes["Separator"];
			if(attr!=null)
				separator	=attr.Value;

			attr=node.Attributes["Width"];
			if(attr!=null)
				width	=attr.Value;



            // Only the exact lower-case text "true" turns this on, whereas Visible, GroupHeader,
            // GroupFooter and UpperCase below lower-case their value first.
            attr = node.Attributes["ShowHeader"];
            if (attr != null && attr.Value == "true")
                showHeader = true;

			attr=node.Attributes["UseTemplate"];
			if(attr!=null)
				usetemplate =attr.Value;

            attr = node.Attributes["TreatAs"];
			if(attr!=null)
				treatAs =attr.Value;

			// Image sizes are read only when TreatAs is "image" or "tocimage" in any case;
			// otherwise they stay "" even if the attributes are set.
			if(treatAs.ToLower()=="image" || treatAs.ToLower() =="tocimage")
			{
				attr=node.Attributes["ImageWidth"];
				if(attr!=null)
					imageWidth =attr.Value;


				attr=node.Attributes["ImageHeight"];
				if(attr!=null)
					imageHeight=attr.Value;
			}


			attr=node.Attributes["UseFunction"];
			if(attr!=null)
			{
				useFunction=attr.Value;
			
				//for useStep and useKeyWord
				
				if(useFunction.ToLower().StartsWith("numberofentries"))
				{
					// Example: "NumberOfEntries(3)" becomes "NumberOfEntries|3" after the bracket
					// replacements, so useFunction is cut to "NumberOfEntries" and numberOfEntries
					// becomes 3. A non-numeric count falls back to 1. Without parentheses the
					// split gives one element, which leaves useFunction whole and the count at 1.
					string temp=useFunction.Replace("(","|");
					temp=temp.Replace(")","");
					string[] Temp =temp.Split('|');
					if(Temp.Length>=2)
					{
						useFunction =Temp[0];
						try
						{
							numberOfEntries=int.Parse(Temp[1]);
						}
						catch(Exception)
						{numberOfEntries =1;}
					}
				}
				if(useFunction.ToLower().StartsWith("numberofwords"))
				{
					// Same parsing as above, filling numberOfWords instead.
					string temp=useFunction.Replace("(","|");
					temp=temp.Replace(")","");
					string[] Temp =temp.Split('|');
					if(Temp.Length>=2)
					{
						useFunction =Temp[0];
						try
						{
							numberOfWords=int.Parse(Temp[1]);
						}
						catch(Exception)
						{numberOfWords =1;}
					}
				}
				
			}


			attr=node.Attributes["GroupBy"];
			if(attr!=null)
				groupBy=attr.Value;

			attr=node.Attributes["ColumnHeader"];
			if(attr!=null)
				columnHeader =attr.Value;
		
			attr=node.Attributes["Align"];
			if(attr!=null)
				align=attr.Value;

            attr = node.Attributes["HeaderAlign"];
            if (attr != null)
                headerAlign = attr.Value;

			attr=node.Attributes["CellSpacing"];
			if(attr!=null)
				cellspacing=attr.Value;

			attr=node.Attributes["CellPadding"];
			if(attr!=null)
				cellpadding=attr.Value;

			attr=node.Attributes["VAlign"];
			if(attr!=null)
				vAlign =attr.Value;

			attr=node.Attributes["Height"];
			if(attr!=null)
				height=attr.Value;

			attr=node.Attributes["HeaderCss"];
			if(attr!=null)
				headerCss=attr.Value;

			attr=node.Attributes["HeaderStyle"];
			if(attr!=null)
				headerStyle=attr.Value;


			// An empty value is skipped. Otherwise the name is mapped for the current textbase and
			// every '.' becomes "_at_", so a mapped "Loan.Title" is stored as "Loan_at_Title".
			attr=node.Attributes["BindingField"];
			if(attr!=null && attr.Value!="")
			{
				bindingField=GenieFieldMaps.Instance.AltName(currentTextbaseName,attr.Value);
				bindingField =bindingField.Replace(".","_at_");
			}

            attr = node.Attributes["Visible"];
            if (attr != null && attr.Value .ToLower() == "false")
                visible = false;

            attr = node.Attributes["GroupHeader"];
            if (attr != null && attr.Value.ToLower() == "true")
                groupHeader = true;

            attr = node.Attributes["GroupFooter"];
            if (attr != null && attr.Value.ToLower() == "true")
                groupFooter = true;

            attr = node.Attributes["UpperCase"];
            if (attr != null && attr.Value.ToLower() == "true")
                upperCase = true;

            // The alternative spelling OneEntryPerRecord is consulted only when OneRecordPerEntry
            // is absent.
            attr = node.Attributes["OneRecordPerEntry"];
            if (attr == null)
                attr = node.Attributes["OneEntryPerRecord"];
            if (attr != null && attr.Value.ToLower() =="true")
               oneRecordPerEntry =true;



			// The element's text content, including that of any child elements, is kept as the
			// predefined tag.
			preDefinedTag=node.InnerText;

		}

        //when table display config has second field description
        public bool HasDot()
        {
            // Tests the name after AdjustFieldName has mapped it, where a split secondary.primary
            // name is rebuilt with a dot.
            if (name.IndexOf(".") == -1)
                return false;
            else
                return true;
        }



		/// <summary>
		/// The label is computed once and cached in display, so later calls return it regardless of
		/// their arguments; a Display attribute skips the lookup entirely. For a secondary field
		/// the label comes from the secondary textbase. If that textbase name is "", display stays
		/// empty and the next call tries again.
		/// </summary>
		public string GetActiveDisplay(string currentTextbaseName,bool bSecondaryField)
		{

			if(display.Length==0)
			{
				if(bSecondaryField==true)
				{
					string secondaryName=this.GetSecondaryTextbaseName();

					if(secondaryName !="")
						display=GenieFieldMaps.Instance.AltLabel(secondaryName,secondaryField);
				}
				else
				{
					display=GenieFieldMaps.Instance.AltLabel(currentTextbaseName,primaryField);
				}
			}
			return display;
		}



		/// <summary>
		/// The second textbase name is a textbase thought to be referenced by the currentTextbase
		/// This method deduces the second textbase based on the filename alone
		/// </summary>

		private string GetSecondaryTextbaseName()
		{
			// Passes the current PrimaryField, so during AdjustFieldName it sees the part after
			// the dot.
			return Utils.GetSecondaryTextbaseName(this.PrimaryField);
		}
		

		/// <summary>
		/// Example: "Loan.Title" gives secondaryField "Loan" and primaryField "Title". Each part is
		/// mapped with AltName, the first against the secondary textbase and the second against
		/// textbaseName, then joined with "_at_" into SubstituteName and with "." into Name. A name
		/// without a dot, or with a dot only at position 0, is mapped whole and leaves
		/// secondaryField and substituteName untouched. A missing or empty attribute sets name to
		/// "" and returns it.
		/// </summary>
		public string AdjustFieldName(XmlNode node,string textbaseName,string fieldName)
		{
			//ReportField Name can be either primary or secondary field

			XmlAttribute attr=node.Attributes[fieldName];
			if(attr!=null && attr.Value !=""){

				name=attr.Value;
				primaryField=attr.Value;

				int indexOfDot= name.IndexOf(".");
				if (indexOfDot > 0)
				{
					secondaryField=name.Substring(0,indexOfDot);
					primaryField=name.Substring(indexOfDot+1);

					string sname=GetSecondaryTextbaseName();
					//Apply Alt Name to both parts of the secondary field
					substituteName=GenieFieldMaps.Instance.AltName(sname,secondaryField) +"_at_" + GenieFieldMaps.Instance.AltName(textbaseName,primaryField);
					name=GenieFieldMaps.Instance.AltName(sname,secondaryField) +"." + GenieFieldMaps.Instance.AltName(textbaseName,primaryField);
				}
				else
				{
					
					name= GenieFieldMaps.Instance.AltName(textbaseName,name);
				}
			}
			else
				name ="";
				
			return name; 
		}



		#region PROPERTIES
		/// <summary>
		/// EngineDescriptionName
		/// </summary>
		public string Name{	get{return name;}	set{name=value;}}

		/// <summary>
		/// Only set for dotted names; otherwise "".
		/// </summary>
		public string SubstituteName{ get{return substituteName;}}

		/// <summary>
		/// DisplayText
		/// </summary>
		public string Display{	get{return display;}		set{display=value;}	}

		/// <summary>
		/// MinOccurs
		/// </summary>
		public string MinOccurs{		get{return minOccurs;}	}

		/// <summary>
		/// MaxOccurs
		/// </summary>
		public string MaxOccurs{
			get{return maxOccurs;		}
			set{		maxOccurs=value;	}
			}

		/// <summary>
		/// HtmlHeader
		/// </summary>
		public string Header{	get{return header;	}}

		/// <summary>
		/// HtmlStyle
		/// </summary>
		public string Style{	get{return style;	} 		set{ style =value;}	}

		/// <summary>
		/// HtmlStyle
		/// </summary>
		public string DisplayStyle{	get{return displayStyle;	} 	set{displayStyle =value;} }

		/// <summary>
		/// HtmlCss
		/// </summary>
		public string CssClass{	get{return cssClass;} set{cssClass =value;} }

		/// <summary>
		/// HtmlCss
		/// </summary>
		public string DisplayCss{	get{return displayCss;	} 	set{displayCss =value;}	}


        public string PrimaryField { get { return primaryField;}}
     
				
		public string SecondaryField{	get{return secondaryField;} }
		/// <summary>
		/// HtmlFooter
		/// </summary>
		public string Footer{	get{return footer;} }


		public string Separator{get{return separator;}}


		public string Width{get{return width;}}

		public string ImageWidth{get{return imageWidth;}}
		public string ImageHeight{get{return imageHeight;}}

        public bool ShowHeader { get { return showHeader; } }

		/// <summary>
		/// UseFunction, HeaderAlign and VAlign return lower-cased text while the stored values keep
		/// their original case, so comparisons against them should use lower case.
		/// </summary>
		public string UseFunction{get{return useFunction.ToLower();}}
		public string UseTemplate{	get{return usetemplate;}	}
        public string TreatAs { get { return treatAs; } }

		public string GroupBy{get{return groupBy;}	}
		public string ColumnHeader{get{return columnHeader;}}
		public string Align{get{return align;}}
        public string HeaderAlign { get { return headerAlign.ToLower(); } }
		public string CellSpacing{get{return cellspacing;}	}
		public string CellPadding{get{return cellpadding;}}
		public string VAlign{get{return vAlign.ToLower();}}
		public string Height{get{return height;}	}

		public string HeaderCss{get{return headerCss;}	}
		public string HeaderStyle{get{return headerStyle;}	}
		public string BindingField{get{return bindingField;}}

        public bool Visible { get { return visible; } }

        public bool GroupHeader { get { return groupHeader; } }
        public bool GroupFooter { get { return groupFooter; } }

        public string NoContentHeader { get { return noContentHeader; } }
		public string AddField{get{return addField;}}
		public string AddFieldSeparator{get{return addFieldSeparator;}}
		public string PreDefinedTag{get{return preDefinedTag;}}

        public bool UpperCase { get { return upperCase; } }

        public bool OneRecordPerEntry { get { return oneRecordPerEntry; } }

        public int NumberOfEntries { get { return numberOfEntries; } }
        public int NumberOfWords { get { return numberOfWords; } }

		#endregion PROPERTIES


	}

}
