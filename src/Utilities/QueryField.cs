/*
 * Reads one query-field element of the query set-up XML into the settings used to draw a search
 * input: type, CSS classes, field list, label, button texts, action and display switches. Every
 * setting starts from a default in its field initializer, and the constructor overwrites it only
 * when the matching attribute is present. The properties then expose each setting read-write.
 */
using System;
using System.Xml;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// In Query screen, every query field come from Query field set-up file.
	/// This class will manage all query field node information.  
	/// </summary>		

	public class QueryField
	{
        private bool showCalendar=false;

		private bool isHidden=false;//프론트에 나타낼 필요가 없는 필드
		private string cssClass="SearchTextInput";
        private string lblCssClass = "SearchLabel";
		private string fieldList="";
		private string fieldType="QueryField";
		private string display="";
		private string chkid="";
        private bool showBrowse = true;
        private bool showBoolean = true;
        private bool showCheckBox = true;
		/// <summary>
		/// Default button captions come from the resource strings, padded with two spaces on each
		/// side, and are looked up again for every new instance.
		/// </summary>
		private string submitButton ="  "+ResUtil.GetString("ButtonText_SubmitQuery")+"  ";
		private string resetButton  ="  "+ResUtil.GetString("ButtonText_Reset")+"  ";
		private string action="";

        private string defaultValue = "";
        private string booleanValue = "";

		/// <summary>
		/// Attribute names are matched case-sensitively, as XML attribute names are, so "cssclass"
		/// would not be read.
		/// </summary>
		public QueryField(XmlNode node)
		{

			XmlAttribute attr=node.Attributes["Type"];
			if(attr!=null)
				fieldType=attr.Value;

			attr=node.Attributes["CssClass"];
			if(attr!=null)
				cssClass=attr.Value;

			attr=node.Attributes["LabelCssClass"];
			if(attr!=null)
				lblCssClass=attr.Value;

			attr=node.Attributes["FieldList"];
			if(attr !=null)
				fieldList=attr.Value;
			
			attr=node.Attributes["Display"];
			if(attr !=null)
				display=attr.Value;
			

			attr=node.Attributes["ResetButtonText"];
			if(attr !=null)
				resetButton=attr.Value;

			attr=node.Attributes["SubmitButtonText"];
			if(attr!=null)
				submitButton=attr.Value;

            // ShowBrowse, ShowBoolean and ShowCheckBox default to true, and only a value equal to
            // "false" after lower-casing and trimming turns them off; any other text, even "no",
            // leaves them on.
            attr = node.Attributes["ShowBrowse"];
            if (attr != null)
            {
                string showB = attr.Value;
                if (showB.ToLower().Trim() == "false")
                    showBrowse = false;
            }


            // Opposite default: the calendar stays off unless the value is "true" after
            // lower-casing and trimming.
            attr = node.Attributes["ShowCalendar"];
            if (attr != null) {
                string showCal = attr.Value;
                if (showCal.ToLower().Trim() == "true")
                    showCalendar = true;
            }

            attr = node.Attributes["ShowBoolean"];
            if (attr != null)
            {
                string showB = attr.Value;
                if (showB.ToLower().Trim() == "false")
                    showBoolean = false;
            }


            attr = node.Attributes["ShowCheckBox"];
            if (attr != null)
            {
                string showC = attr.Value;
                if (showC.ToLower().Trim() == "false")
                    showCheckBox = false;
            }

			attr=node.Attributes["Action"];
			if(attr !=null)
				action=attr.Value;


			// The attribute is spelled "chkID" and fills the chkID property, whose backing field
			// is chkid.
			attr=node.Attributes["chkID"];
			if(attr!=null)
				chkID	=attr.Value;


			// Unlike the other switches, any present value other than "true" explicitly sets the
			// field false, so IsHidden="yes" leaves the field shown.
			attr=node.Attributes["IsHidden"];
			if(attr!=null)
            {
                string hidden = attr.Value;
                if (hidden.ToLower().Trim() == "true")
                    isHidden = true;
                else
                    isHidden = false;
            }


            // DefaultValue and BooleanValue stay "" when absent, so callers cannot tell an absent
            // attribute from an empty one.
            attr = node.Attributes["DefaultValue"];
            if (attr != null )
                defaultValue = attr.Value;


            attr = node.Attributes["BooleanValue"];
            if (attr != null)
                booleanValue = attr.Value;



		}

        /*****************************************
         *  userlogview.aspx 에서 LogKey 값을 Query field 로 가졌을 때
         *  Description(?) 에서 log key 이외의 값들을 가져오면 안되므로 
         *  이를 위해 넣은 함수임 : 표준 coding 아님. 비즈니스 로직이므로 어쩔 수 없는 결정임 June 20 2007
        ******************************************/
        public string GetFirstField()
        {
            // Example: FieldList "TI | AU" gives "TI". An empty list yields "" because Split
            // always returns at least one element.
            string[] fields = fieldList.Split('|');
            string singleField = fields[0];
            return singleField.Trim();
        }

		#region --- PROPERTIES-----
		
		public string Type{ get{ return fieldType;	} set{ fieldType=value;	} }


		public string CssClass{ get{ return cssClass;	} set{ cssClass=value;	} }

        public string LblCssClass { get { return lblCssClass; } set { lblCssClass = value; } }

		public string FieldList { get { return fieldList;	}set { fieldList=value;	} }

		public string Display{get{return display;	}set{display=value;}}

        public bool ShowBrowse { get { return showBrowse; } set { showBrowse = value; } }

        public bool ShowCalendar { get { return showCalendar; } set { showCalendar = value; } }

        public bool ShowBoolean { get { return showBoolean; } set { showBoolean = value; } }

		public string SubmitButton  { get { return submitButton;	} set { submitButton=value;	} }

		public string ResetButton  { get { return resetButton; } set { resetButton=value; } }

		public string Action  { get { return action;	} set { action=value; } }

        public bool ShowCheckBox { get { return showCheckBox; } set { showCheckBox = value; } }

		public string chkID  { get { return chkid; } set { chkid=value; } }


		public bool IsHidden{ get { return isHidden;	} set { isHidden=value;	} 	}

        public string DefaultValue { get { return defaultValue; } set { defaultValue = value; } }
        public string BooleanValue { get { return booleanValue; } set { booleanValue = value; } }
		#endregion
	}
}
