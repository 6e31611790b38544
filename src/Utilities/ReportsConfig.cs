/*
 * Loads the reports XML configuration once per culture and answers lookups on it: which reports
 * exist, their attributes and Field lists, the report lists shown for a textbase, and the
 * ItemInfo, ReserveInfo, LoanInfo, SerialInfo, EmailInfo and ActionInfo sections of a report.
 * Instance keys its cache on ResUtil.GetCulture(), so lookups run against the document for the
 * current culture. All queries use the "gen" prefix registered in the constructor and build
 * attribute tests through XPathLiteral. Section getters return the node or null, and the matching
 * Get...Fields methods return that node's gen:Field children, or null when given null.
 */
namespace Evdanix.Genie.Utilities
{
	using System;
	using System.Web;
	using System.Xml;
	using System.Data;
	using System.Text;
	using System.Collections.Generic;
	using Evdanix.Genie;
	
	/// <summary>
	/// This class reads the reports configuration file, one instance per culture.
	/// It gives access to the report lists, report fields and the extra info sections of each report.
	/// </summary>
	sealed class ReportsConfig
	{
		private XmlDocument reportsConfigDoc;
		private XmlNamespaceManager nsmgr;
		public string ReportsConfigFile;
		
		private ReportsConfig()
		{
			// Utils.GetActiveConfigFile picks the file path; a null path or a load failure throws,
			// so construction never completes without a parsed document.
			ReportsConfigFile = Utils.GetActiveConfigFile("Reports");
			if (ReportsConfigFile != null)
			{
				// Create NameTable and NamespaceManager.
				NameTable nt = new NameTable();
				nsmgr = new XmlNamespaceManager(nt);
				// Every XPath in this class uses the gen prefix, so elements in the config file
				// must be in this namespace to be found.
				nsmgr.AddNamespace("gen", "www.evdanix.com/genie");
				try
				{
					reportsConfigDoc = new XmlDocument();
					reportsConfigDoc.Load(ReportsConfigFile);
				}
				catch (Exception e)
				{
					// Load errors are rethrown with a localized message carrying the file path and
					// the parser's message.
					throw new Exception(ResUtil.GetString("ConfigError_XML", ReportsConfigFile, e.Message));
				}
			}
			else
			{
				throw new Exception("");
			}
		}

		/// <summary>
		/// Holds one loaded configuration per culture name. A published dictionary is never
		/// modified; the reference is replaced with a new one instead, which is why the field is
		/// volatile.
		/// </summary>
		private static volatile Dictionary<string, ReportsConfig> reportCfgs = new Dictionary<string, ReportsConfig>();
		private static object syncRoot = new object();

		/// <summary>
		/// Checks the cache without locking, then rechecks inside the lock, so only one thread
		/// builds the instance for a culture. The new entry goes into a copy that is then swapped
		/// in, so readers outside the lock never see a dictionary mid-change. If construction
		/// throws, nothing is cached and the next access tries again.
		/// </summary>
		public static ReportsConfig Instance
		{
			get
			{
				if(!reportCfgs.ContainsKey(ResUtil.GetCulture()))
				{
					lock (syncRoot) 
					{
						if(!reportCfgs.ContainsKey(ResUtil.GetCulture()))
						{
							try
							{
								Dictionary<string, ReportsConfig> copy = new Dictionary<string, ReportsConfig>(reportCfgs);
								copy.Add(ResUtil.GetCulture(), new ReportsConfig());
								reportCfgs = copy;
							}
							catch (Exception e)
							{
								throw new Exception(e.Message);
							}
						}
					}
				}
				return reportCfgs[ResUtil.GetCulture()];
			}
		}
		
		public bool IfReportExists(string reportName)
		{
			XmlNode node = reportsConfigDoc.SelectSingleNode("gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]", nsmgr);				
			return (node != null);
		}

		public XmlNodeList GetFields(string reportName)
		{
			if (reportsConfigDoc == null)
			{
				return null;
			}
			XmlNodeList xn = reportsConfigDoc.SelectNodes("gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:Field", nsmgr);				
			return xn;
		}
		
		public ReportField GetReportFieldByIndex(string textbaseName, string reportName, int fieldIndex)
		{
			XmlNodeList xn = GetFields(reportName);
			ReportField field = new ReportField(xn[fieldIndex], textbaseName);
			return field;
		}

		/// <summary>
		/// True when any Field element's whole inner text equals tagName exactly, for example
		/// "%%CheckBox" in HasCheckBox.
		/// </summary>
		public bool FindSpecialTagByName(string reportName, string tagName)
		{
			XmlNodeList xn = GetFields(reportName);			
			if (xn != null && xn.Count > 0)
			{
				foreach(XmlNode node in xn)
				{
					if (node.InnerText == tagName)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool HasCheckBox(string reportName)
		{
			return FindSpecialTagByName(reportName, "%%CheckBox");
		}	
		
		public string GetFieldAttribute(string reportName, string textbaseName, string fieldName, string attribute)
		{
			// Incoming names have "_at_" turned into ".", so "a_at_b" matches a field whose
			// adjusted name is "a.b".
			if (fieldName.IndexOf("_at_") != -1)
			{
				fieldName = fieldName.Replace("_at_", ".");
			}
			
			XmlNodeList xn = Instance.GetFields(reportName);
			
			foreach (XmlNode node in xn)
			{
				ReportField field = new ReportField();
				// ReportField.AdjustFieldName derives the name to compare from the node's Name
				// attribute and the textbase; the first matching field decides the result.
				if (field.AdjustFieldName(node, textbaseName, "Name") == fieldName)
				{
					XmlAttribute attributeValue = node.Attributes[attribute];
					if (attributeValue != null && attributeValue.Value != "")
					{
						return attributeValue.Value;
					}
					else
					{
						// A missing or empty attribute falls back to "; " for Separator and "" for
						// anything else; a field not found at all also gives "".
						if (attribute == "Separator") {
							return "; ";
						} else {
							return "";
						}
					}
				}
			}
			return "";
		}	
		
		public string GetReportAttribute(string reportName, string attribute)
		{
			string huh = "";
			if (reportsConfigDoc == null)
			{
				return "";
			}
			XmlNode xn = reportsConfigDoc.SelectSingleNode("gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]", nsmgr);				
			if (xn != null)
			{
				XmlAttribute xa = (XmlAttribute) xn.Attributes.GetNamedItem(attribute);
				if (xa != null)
				{
					huh = xa.Value;
				}
			}
			return huh;			
		}
	
		public DataTable GetReportAndLabelList(string textbaseName)
		{
			if (reportsConfigDoc == null)
			{
				return null;
			}
			
			// The request overrides the textbase name passed in: the Type parameter or the page
			// URL selects the OPAC report lists.
			string type = HttpContext.Current.Request.Params["Type"];
			if (type == null) {
				type = "";
			}
			else {
				type = type.ToLower();
			}
			string url = HttpContext.Current.Request.ServerVariables["URL"];
			// opac_items and opac_loans are tested before plain opac because both URLs also
			// contain "opac"; reordering these checks would send them to the Opac list.
			if (type == "opacitems" || url.ToLower().IndexOf("opac_items") != -1) {
				textbaseName = "OpacItems";
			}			
			else if (type == "opacloans" || url.ToLower().IndexOf("opac_loans") != -1) {
				textbaseName = "OpacLoans";
			}
			else if (type == "opac" || url.ToLower().IndexOf("opac") != -1) {
				textbaseName = "Opac";
			}
			// Claim requests on the serial textbase use the separate SerialsClaim list.
			if (textbaseName == Components.SerialTextbase.TextbaseName && HttpContext.Current.Request.Params["Type"] != null && HttpContext.Current.Request.Params["Type"].ToLower() == "claim") {
				textbaseName = "SerialsClaim";
			}

			string addressReportList = "gen:Reports/gen:ReportList[@TextbaseName=" + XPathLiteral(textbaseName) + "]/gen:Report";
			
			XmlNodeList xn = reportsConfigDoc.SelectNodes(addressReportList, nsmgr);
			if (xn == null || xn.Count == 0)
			{
				return null;
			}

			DataTable reportNameTable = new DataTable();
			reportNameTable.Columns.Add(new DataColumn("Name", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("Form", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("Display", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("PageName", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("PageSize", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("PrintFriendly", typeof(string)));
			reportNameTable.Columns.Add(new DataColumn("Type", typeof(string)));

			for (int i = 0; i < xn.Count; i++)
			{
				XmlNode node = xn[i];
				// Entries lacking Name or Display are skipped; other missing attributes become "",
				// and a missing Type becomes "Report".
				if (node.Attributes["Name"] != null && node.Attributes["Display"] != null)
				{
					DataRow row = reportNameTable.NewRow();
					if (node.Attributes["Name"] != null)
					{
						row["Name"] = node.Attributes["Name"].Value;
					}
					else
					{
						row["Name"] = "";
					}
					if (node.Attributes["Form"] != null)
					{
						row["Form"] = node.Attributes["Form"].Value;
					}
					else
					{
						row["Form"] = "";
					}
					if (node.Attributes["Display"] != null)
					{
						row["Display"] = node.Attributes["Display"].Value;
					}
					else
					{
						row["Display"] = "";
					}
					if (node.Attributes["PageName"] != null)
					{
						row["PageName"] = node.Attributes["PageName"].Value;
					}
					else
					{
						row["PageName"] = "";
					}
					if (node.Attributes["PageSize"] != null)
					{
						row["PageSize"] = node.Attributes["PageSize"].Value;
					}
					else
					{
						row["PageSize"] = "";
					}
					if (node.Attributes["PrintFriendly"] != null)
					{
						row["PrintFriendly"] = node.Attributes["PrintFriendly"].Value;
					}
					else
					{
						row["PrintFriendly"] = "";
					}
					if (node.Attributes["Type"] != null)
					{
						row["Type"] = node.Attributes["Type"].Value;
					}
					else
					{
						row["Type"] = "Report";
					}

					reportNameTable.Rows.Add(row);
				}
			}

			return reportNameTable;		
		}
		
		/// <summary>
		/// Builds the whole list for the current request and returns the first row whose Name
		/// matches exactly and case-sensitively, or null.
		/// </summary>
		public DataRow FindReportByName(string textbaseName, string Name)
		{
			DataTable reportTable = GetReportAndLabelList(textbaseName);
			if (reportTable == null)
			{
				return null;
			}
			for (int i = 0; i < reportTable.Rows.Count; i++)
			{
				DataRow row = reportTable.Rows[i];
				if (row["Name"].ToString() == Name)
				{
					return row;
				}
			}
			return null;		
		}

		/// <summary>
		/// True if the report has ShowItemInfo="true" in any letter case, or has an ItemInfo
		/// section at all.
		/// </summary>
		public bool ShowItemInfo(string reportName)
		{
			if (GetReportAttribute(reportName, "ShowItemInfo").ToLower() == "true")
			{
				return true;
			}
			XmlNode itemNode = GetItemInfo(reportName);
			if (itemNode != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns 100 when the attribute is empty or Utils.GetNumber throws; otherwise returns
		/// whatever Utils.GetNumber yields.
		/// </summary>
		public int MaxItems(string reportName)
		{
			string maxValue = GetReportAttribute(reportName, "MaxItems");
			if(maxValue == "")
			{
				return 100;
			}
			else
			{
				try
				{
					int max = Utils.GetNumber(maxValue);
					return max;
				}
				catch
				{}
				return 100;
			}
		}

		/// <summary>
		/// Same rule as ShowItemInfo, using the ShowReserves attribute or a ReserveInfo section.
		/// </summary>
		public bool ShowReserveInfo(string reportName)
		{
			if (GetReportAttribute(reportName, "ShowReserves").ToLower() == "true")
			{
				return true;
			}
			XmlNode reserveNode = GetReserveInfo(reportName);
			if (reserveNode != null)
			{
				return true;
			}
			return false;
		}

		public bool ShowSerialInfo(string reportName)
		{
			XmlNode serialNode = GetSerialInfo(reportName);
			if (serialNode != null)
			{
				return true;
			}

			return false;
		}

		public XmlNode GetItemInfo(string reportName)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressItemInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:ItemInfo";
				xn = reportsConfigDoc.SelectSingleNode(addressItemInfo, nsmgr);
			}
			return xn;			
		}
			
		public XmlNodeList GetItemFields(XmlNode itemNode)
		{
			if (itemNode == null)
			{
				return null;
			}
			XmlNodeList xn = itemNode.SelectNodes("gen:Field", nsmgr);				
			return xn;			
		}

		public XmlNode GetReserveInfo(string reportName)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressReserveInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:ReserveInfo";
				xn = reportsConfigDoc.SelectSingleNode(addressReserveInfo, nsmgr);
			}
			return xn;			
		}
			
		public XmlNodeList GetReserveFields(XmlNode reserveNode)
		{
			if (reserveNode == null)
			{
				return null;
			}
			XmlNodeList xn = reserveNode.SelectNodes("gen:Field", nsmgr);				
			return xn;			
		}
		public XmlNode GetLoanInfo(string reportName)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressReserveInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:LoanInfo";
				xn = reportsConfigDoc.SelectSingleNode(addressReserveInfo, nsmgr);
			}
			return xn;			
		}
			
		public XmlNodeList GetLoanFields(XmlNode loanNode)
		{
			if (loanNode == null)
			{
				return null;
			}
			XmlNodeList xn = loanNode.SelectNodes("gen:Field", nsmgr);				
			return xn;			
		}



		public XmlNode GetSerialInfo(string reportName)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressSerialInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:SerialInfo";
				xn = reportsConfigDoc.SelectSingleNode(addressSerialInfo, nsmgr);
			}
			return xn;			
		}
			
		public XmlNodeList GetSerialFields(XmlNode serialNode)
		{
			if (serialNode == null)
			{
				return null;
			}
			XmlNodeList xn = serialNode.SelectNodes("gen:Field", nsmgr);				
			return xn;			
		}
		
		public XmlNode GetEmailInfo(string reportName)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressEmailInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:EmailInfo";
				xn = reportsConfigDoc.SelectSingleNode(addressEmailInfo, nsmgr);
			}
			return xn;
		}
		
		/// <summary>
		/// With a trigger, only an ActionInfo whose Trigger attribute equals it matches; without
		/// one, the report's first ActionInfo is returned.
		/// </summary>
		public XmlNode GetActionInfo(string reportName, string triggerAttribute)
		{
			XmlNode xn = null;
			if (reportsConfigDoc != null)
			{
				string addressActionInfo = "gen:Reports/gen:Report[@Name=" + XPathLiteral(reportName) + "]/gen:ActionInfo";
				if (!string.IsNullOrEmpty(triggerAttribute)) {
					addressActionInfo += "[@Trigger=" + XPathLiteral(triggerAttribute) + "]";
				}
				xn = reportsConfigDoc.SelectSingleNode(addressActionInfo, nsmgr);
			}
			return xn;
		}
		
		
		/// <summary>
		/// Drops the cached configurations of every culture, not only this one; the next Instance
		/// access reloads the file. Instances already held by callers keep their old document.
		/// </summary>
		public void Reload()
		{
            reportCfgs = new Dictionary<string, ReportsConfig>();
		}

		/// <summary>
		/// Builds an XPath string literal, treating null as empty. A value with no apostrophe goes
		/// in single quotes, and one with an apostrophe but no double quote goes in double quotes.
		/// A value with both is split at each apostrophe into a concat call, for example a'b"c
		/// becomes concat('a', "'", 'b"c').
		/// </summary>
		private static string XPathLiteral(string value)
		{
			if (value == null)
			{
				value = "";
			}
			if (value.IndexOf('\'') == -1)
			{
				return "'" + value + "'";
			}
			if (value.IndexOf('"') == -1)
			{
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}
	}
}
