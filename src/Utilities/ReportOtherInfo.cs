/*
 * Reads one extra info section of a named report (item, reserve, serial, email or action) from the
 * per-culture ReportsConfig and exposes its attributes as read-only properties. The constructor
 * does all the work: it picks the section node by InfoType, copies every known attribute it finds
 * on that node into fields that otherwise keep their defaults, and for item, reserve and serial
 * sections also collects the node's Field children. For item sections it also loads the report's
 * LoanInfo fields. Nothing changes after construction, so each instance is a snapshot of the
 * configuration at that moment.
 */
namespace Evdanix.Genie.Utilities
{	
	using System;
	using System.Web;
	using System.Xml;
	
	/// <summary>
	/// This class is the ReportOtherInfo Class.
	/// It is used to find some fields in the reports configuration with each InfoType.
	/// Such as ReserveInfo, ItemInfo and so on.
	/// </summary>

	public class ReportOtherInfo
	{
		/// <summary>
		/// Field children of the selected section; set only for Item, Reserve and Serial when the
		/// section exists, otherwise null.
		/// </summary>
		private XmlNodeList fieldList;
		/// <summary>
		/// Field children of the report's LoanInfo section; set only for InfoType.Item, and null
		/// when the report has no LoanInfo.
		/// </summary>
		private XmlNodeList loanFields;
		private string heading = "";
		private string headingCss = "";
		private string headingStyle = "";
		/// <summary>
		/// Defaults to true, so item numbers show unless the section says otherwise.
		/// </summary>
		private bool showItemNumber = true;
		private bool viewDetail = false;
		private string sortBy = "";
		private string emailToAddress = "";
		private string emailToField = "";
		private string emailToName = "";
		private string emailFrom = "";
		private string emailSubject = "";
		private string emailCC = "";
		private string emailBCC = "";
		private string emailAttachField = "";
		private string emailFontName = "";
		/// <summary>
		/// Stays 0 when the section has no FontSize attribute.
		/// </summary>
		private int emailFontSize = 0;
		private string actionType = "";
		private string actionField = "";
		private string actionUpdate = "";
		private string actionEntry = "";
		private string actionText = "";
		private string actionOldText = "";
		private string actionTrigger = "";
		
		/// <summary>
		/// A missing section or attribute leaves the defaults above, so callers get empty strings
		/// rather than null for the text properties.
		/// </summary>
		public ReportOtherInfo(string reportName, InfoType type)
		{
			XmlNode xn = null;
			switch (type) 
			{
				case InfoType.Item:
					xn = ReportsConfig.Instance.GetItemInfo(reportName);
					break;
				case InfoType.Reserve:
					xn = ReportsConfig.Instance.GetReserveInfo(reportName);
					break;
				case InfoType.Serial:
					xn = ReportsConfig.Instance.GetSerialInfo(reportName);
					break;
				case InfoType.Email:
					xn = ReportsConfig.Instance.GetEmailInfo(reportName);
					break;
				case InfoType.Action:
					// Action sections are chosen by the trigger stored in the session under
					// "ActionTrigger"; when that is null or empty, GetActionInfo returns the
					// report's first ActionInfo regardless of trigger. This branch needs a current
					// HttpContext with session state.
					string triggerAttribute = (string)HttpContext.Current.Session["ActionTrigger"];
					xn = ReportsConfig.Instance.GetActionInfo(reportName, triggerAttribute);
					break;
			}

			if (xn != null)
			{
				// All attributes are read whatever the type, so an attribute from another group,
				// for example Subject on an ItemInfo node, is still picked up and exposed.
				if (xn.Attributes["Heading"] != null)
				{
					heading = xn.Attributes["Heading"].Value;
				}
				if (xn.Attributes["CssClass"] != null)
				{
					headingCss = xn.Attributes["CssClass"].Value;
				}
				if (xn.Attributes["Style"] != null)
				{
					headingStyle = xn.Attributes["Style"].Value;
				}
				if (xn.Attributes["SortBy"] != null)
				{
					sortBy = xn.Attributes["SortBy"].Value;
				}
				if (xn.Attributes["ShowItemNumber"] != null)
				{
					string ShowItemNumberValue = xn.Attributes["ShowItemNumber"].Value;
					// Only the value "false", in any letter case, turns numbering off; any other
					// value keeps the default true.
					if (ShowItemNumberValue.ToLower() == "false")
					{
						showItemNumber = false;
					}
				}
				if (xn.Attributes["ViewDetail"] != null)
				{
					string ViewDetailValue = xn.Attributes["ViewDetail"].Value;
					// Only "true", in any letter case, turns the detail view on; other values
					// leave it false.
					if (ViewDetailValue.ToLower() == "true")
					{
						viewDetail = true;
					}
				}
				if (xn.Attributes["ToAddress"] != null)
				{
					emailToAddress = xn.Attributes["ToAddress"].Value;
				}
				if (xn.Attributes["ToField"] != null)
				{
					emailToField = xn.Attributes["ToField"].Value;
				}
				if (xn.Attributes["ToName"]!=null)
				{
					emailToName=xn.Attributes["ToName"].Value;
				}
				if (xn.Attributes["From"]!=null)
				{
					emailFrom=xn.Attributes["From"].Value;
				}
				if (xn.Attributes["Subject"]!=null)
				{
					emailSubject=xn.Attributes["Subject"].Value;
				}
				if (xn.Attributes["CC"]!=null)
				{
					emailCC=xn.Attributes["CC"].Value;
				}
				if (xn.Attributes["BCC"]!=null)
				{
					emailBCC=xn.Attributes["BCC"].Value;
				}
				if (xn.Attributes["AttachField"]!=null)
				{
					emailAttachField=xn.Attributes["AttachField"].Value;
				}
				if (xn.Attributes["FontName"]!=null)
				{
					emailFontName=xn.Attributes["FontName"].Value;
				}
				if (xn.Attributes["FontSize"]!=null)
				{
					emailFontSize=Utils.GetNumber(xn.Attributes["FontSize"].Value);
				}
				if (xn.Attributes["Type"]!=null)
				{
					actionType=(xn.Attributes["Type"].Value);
				}
				if (xn.Attributes["Field"]!=null)
				{
					actionField=(xn.Attributes["Field"].Value);
				}
				if (xn.Attributes["UpdateAction"]!=null)
				{
					actionUpdate=(xn.Attributes["UpdateAction"].Value);
				}
				if (xn.Attributes["Entry"]!=null)
				{
					actionEntry=(xn.Attributes["Entry"].Value);
				}
				if (xn.Attributes["Text"]!=null)
				{
					actionText=(xn.Attributes["Text"].Value);
				}

				if (xn.Attributes["OldText"]!=null)
				{
					actionOldText=(xn.Attributes["OldText"].Value);
				}
				if (xn.Attributes["Trigger"]!=null)
				{
					actionTrigger = (xn.Attributes["Trigger"].Value);
				}

				// Email and Action sections get no field list here, so FieldList stays null for
				// them.
				switch (type) 
				{
					case InfoType.Item:
						fieldList = ReportsConfig.Instance.GetItemFields(xn);
						break;
					case InfoType.Reserve: 
						fieldList = ReportsConfig.Instance.GetReserveFields(xn);
						break;
					case InfoType.Serial: 
						fieldList = ReportsConfig.Instance.GetSerialFields(xn); 
						break;
				}
			}
			// This runs outside the section check, so loan fields are loaded even when the report
			// has no ItemInfo section.
			if (type == InfoType.Item)
			{
				xn = ReportsConfig.Instance.GetLoanInfo(reportName);
				if (xn!=null)
				{
					loanFields = ReportsConfig.Instance.GetLoanFields(xn);
				}
			}
		}

		/// <summary>
		/// Selects which child section of the report element the constructor reads.
		/// </summary>
		public enum InfoType
		{
			Item,
			Reserve,
			Serial,
			Email,
			Action
		}
		
		public string Heading
		{
			get
			{
				return heading;
			}
		}
		
		public string HeadingCss
		{
			get
			{
				return headingCss;
			}
		}
		
		public string HeadingStyle
		{
			get
			{
				return headingStyle;
			}
		}
		
		public string SortBy
		{
			get
			{
				return sortBy;
			}
		}
		
		public XmlNodeList FieldList
		{
			get
			{
				return fieldList;
			}
		}
		
		
		public XmlNodeList LoanFields
		{
			get
			{
				return loanFields;
			}
		}
		
		/// <summary>
		/// False both when no field list was loaded and when the section has no Field children.
		/// </summary>
		public bool HasField
		{
			get
			{
				return (fieldList != null && fieldList.Count > 0);
			}
		}

		public bool ShowItemNumber
		{
			get
			{
				return showItemNumber;
			}
		}

		public bool ViewDetail
		{
			get
			{
				return viewDetail;
			}
		}

		public string EmailToAddress
		{
			get
			{
				return emailToAddress;
			}
		}
		
		public string EmailToField
		{
			get
			{
				return emailToField;
			}
		}
		
		public string EmailToName
		{
			get
			{
				return emailToName;
			}
		}
		
		public string EmailFrom
		{
			get
			{
				return emailFrom;
			}
		}
		
		public string EmailSubject
		{
			get
			{
				return emailSubject;
			}
		}
		
		public string EmailCC
		{
			get
			{
				return emailCC;
			}
		}
		
		public string EmailBCC
		{
			get
			{
				return emailBCC;
			}
		}
		
		public string EmailAttachField
		{
			get
			{
				return emailAttachField;
			}
		}
		
		public string EmailFontName
		{
			get
			{
				return emailFontName;
			}
		}

		public int EmailFontSize
		{
			get
			{
				return emailFontSize;
			}
		}
		
		public string ActionType
		{
			get
			{
				return actionType;
			}
		}
		
		public string ActionField
		{
			get
			{
				return actionField;
			}
		}
		
		public string ActionUpdate
		{
			get
			{
				return actionUpdate;
			}
		}
		
		public string ActionEntry
		{
			get
			{
				return actionEntry;
			}
		}
		
		public string ActionText
		{
			get
			{
				return actionText;
			}
		}

		public string ActionOldText
		{
			get
			{
				return actionOldText;
			}
		}

		public string ActionTrigger 
		{
			get {
				return actionTrigger;
			}
		}
	}
}
