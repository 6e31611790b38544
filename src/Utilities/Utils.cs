using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Evdanix.Genie.Components;

namespace Evdanix.Genie.Utilities {
	/// <summary>
	/// Static helpers. Nearly all of them read HttpContext.Current (session, request, response or
	/// MapPath), so they work only while a request is being served. GetFolder is the one instance
	/// member.
	/// </summary>
	public class Utils {
		/// <summary>
		/// Joins entries in report output. The Construct and Create link methods split on it, or on
		/// its uppercase form when isUpperCase is set.
		/// </summary>
		public readonly static string ReportSeparator = "<br />";
		/// <summary>
		/// Attempts XmlWppRequest makes before giving up.
		/// </summary>
		private const int maxTries = 5;
		private const int nWait = 250;	// 1/4 second sleep between tries

		public static string GetEntriesX(string currentTextbaseName, string strNamespace, XmlElement xRecSet
								,string appFieldName, string editViewSeparator, string editViewBullet) 
		{
			//returns the contents of a WPP named field contained in xRecSet
			//a request for the contents of a WPP field that exists in more than one place 
			// within a record or contains two or more entries will return all the entries in a string formatted
			// with the editViewBullet and editViewSeparator parameters
			string EntryText = "";
			
			if (string.IsNullOrEmpty(currentTextbaseName)) {return "";}
			if (string.IsNullOrEmpty(strNamespace)) {return "";}
			if (xRecSet == null) {return "";}
			
			StringBuilder sb = new StringBuilder();
			string entryName = GenieFieldMaps.Instance.AltName(currentTextbaseName, appFieldName);
			XmlNodeList xNL = xRecSet.GetElementsByTagName(entryName, strNamespace);
			if (xNL.Count == 0) {
				return "";
			}
			// A bullet goes before the first entry only when there are several, so a single entry
			// comes back bare. Example: entries a, b with bullet "* " and separator "<br />" give
			// "* a<br />* b".
			if (xNL.Count > 1)  {sb.Append(editViewBullet);}
			for (int j=0;j<xNL.Count;j++) {
				if (j>0) {
					sb.Append(editViewSeparator);
					sb.Append(editViewBullet);
				}
				sb.Append((xNL[j].InnerText));
			}
			EntryText = sb.ToString();
			return EntryText;
		}

		public static string GetEntriesXForReport(string currentTextbaseName, string strNamespace, XmlElement xRecSet, string appFieldName) {
			//returns the contents of a WPP named field contained in xRecSet
			// Different in this respect from the get EntriesX above -- in that 
			// this one uses <br /> for a separator and does not do bullets
			string EntryText;

			if (string.IsNullOrEmpty(currentTextbaseName)) {return "";}
			if (string.IsNullOrEmpty(strNamespace)) {return "";}
			if (xRecSet == null) {return "";}

			StringBuilder sb = new StringBuilder();
			string entryName = GenieFieldMaps.Instance.AltName(currentTextbaseName, appFieldName);
			XmlNodeList xNL = xRecSet.GetElementsByTagName(entryName, strNamespace);
			if (xNL.Count == 0) {
				return "";
			}
			for (int j=0;j<xNL.Count;j++) {
				if (j>0) {
					sb.Append(Utils.ReportSeparator);
				}
				sb.Append(xNL[j].InnerText);
			}
			EntryText = sb.ToString();

			return EntryText;
		}

		public static string GetEntriesStringX(string currentTextbaseName, string strNamespace, XmlElement xRecSet
									, string appFieldName, string separator, bool firstOnly) {
			//same as above only that separator is not editviewbullet
			//and the caller can request just the first entry found
			string EntryText = "";
			StringBuilder sb = new StringBuilder();
			string entryName = Global.AppConfig.AltName(currentTextbaseName, appFieldName);
			XmlNodeList xNL = xRecSet.GetElementsByTagName(entryName, strNamespace);
			for (int j=0;j<xNL.Count;j++) {
				if (j>0) {
					sb.Append(separator);
				}
				sb.Append((xNL[j].InnerText));

				// With firstOnly, the loop stops after the first entry, so no separator is ever
				// added.
				if (firstOnly) {
					break;
				}
			}
			EntryText = sb.ToString();
			return EntryText;
		}

		public static void PutEntriesX(string currentTextbaseName, string strNamespace, XmlDocument xmlDoc, XmlElement xRec, string appFieldName, string fieldValue) {
			//put the fieldValue into xRec.  Wpp allows for multiple instances of a field
			//into a common record, and will record each as '\r\n'.  This function parses
			//the input fieldValue for '\r\n'
			// and creates an Xml element for the record for each one

			string nLChar = "\r\n";
			string bullet = "*";

			if (string.IsNullOrEmpty(currentTextbaseName)) {return;}
			if (string.IsNullOrEmpty(strNamespace)) {return;}
			if (xmlDoc == null) {return;}

			string entryName = Global.AppConfig.AltName(currentTextbaseName, appFieldName);
			// Splits on '\r' only. The '\n' left at the start of each piece is removed by Trim.
			// Example: "one\r\n*two\r\n" adds elements one and two, and the empty last piece is
			// skipped.
			string[] array = fieldValue.Split(nLChar[0]);
			bool inserted = false;
			for (int i=0;i<=array.GetUpperBound(0);i++) {
				string word = array[i].Trim();
				if (word != "") {
					// One leading '*' is removed, and the rest is not trimmed again, so "* two" is
					// stored as " two".
					if (word.StartsWith(bullet)) {
						word = word.Remove(0, bullet.Length);
					}
					//prepend wpp namespace prefix
					XmlElement xElem = xmlDoc.CreateElement("inmr0:"+entryName, strNamespace);
					xElem.InnerText = word;
					xRec.AppendChild(xElem);
					inserted = true;
				}
			}
			// A value with no non-blank lines still adds one empty element, so the field is
			// present in the record.
			if (!inserted) {
				XmlElement xElem = xmlDoc.CreateElement("inmr0:"+entryName, strNamespace);
				xElem.InnerText = "";
				xRec.AppendChild(xElem);
			}
		}

		public static string GetWppEntriesStringX(string currentTextbaseName, string strNamespace, string appFieldName, XmlDocument sourceXml, string separator) {
			//joins the non-empty entries of the field found in sourceXml with separator
			string EntryText = "";
			string entryName;
			entryName = GenieFieldMaps.Instance.AltName(currentTextbaseName, appFieldName);

			XmlNodeList xNL = sourceXml.GetElementsByTagName(entryName, strNamespace);
			foreach (XmlNode node in xNL) {
				string myText = node.InnerText;
				// Empty entries are skipped, so the separator never appears doubled or at either
				// end.
				if (myText != "") {
					if (EntryText != "") {
						EntryText += separator;
					}
					EntryText += myText;
				}
			}
			return EntryText;
		}

		/// <summary>
		/// Returns the index of the first Record row whose ID column equals RecID, compared by
		/// exact ordinal match. Returns -1 when the textbase has no ID field, when data, table or
		/// column is missing, or when no row matches.
		/// </summary>
		public static int GetOffset(string RecID, String textbaseName, DataSet textbaseData) {
			// get textbase ID field
			string textbaseIDField =  Utils.GetTextbaseID(textbaseName);
			if (textbaseIDField == "") {
				// this textbase is not supported
				return -1;
			}

			// if no textbaseData, can't do anything
			if (textbaseData == null) {
				return -1;
			}

			if (textbaseData.Tables["Record"] == null
				|| textbaseData.Tables["Record"].Columns[textbaseIDField] == null
				) {
				// there isn't the table and/or column we need in the data
				return -1;
			}

			for(int i=0; i < textbaseData.Tables["Record"].Rows.Count; i++){
				if (RecID == textbaseData.Tables["Record"].Rows[i][textbaseIDField].ToString()){
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Builds query string for FromSearch
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		internal static string BuildSearchQueryString(HttpRequest request) {
			NameValueCollection fields = null;

			// Form fields take precedence. The query string is used only when the form is empty.
			if (request.Form.Count>0 || request.QueryString.Count>0)
			{
				// accentuate the positive -- if you've got some picking from the query screen
				// remember to validate it
				if (request.Form.Count > 0) {
					fields = request.Form;
				}
				else if (request.QueryString.Count > 0) {
					fields = request.QueryString;
				}
				if (fields == null) {return "";}
		
				string queryString = "";
				foreach (string key in fields) {
					// don't pass any Request Formelements left over from previous screens
					if ((!key.StartsWith("__")) 
						&& (!key.StartsWith("Navbar")) 
						) {
						// Keys starting with "__" are the page's hidden state fields. Each value
						// is URL-encoded and each pair ends with '&'.
						string sParam = HttpContext.Current.Server.UrlEncode(fields[key]);
						queryString += key.Replace("QueryScreenControl1$","") + "=" + sParam + "&"; // remove query screen prefix before submitting
					}
				}
				// These two pairs are always appended, so a non-empty result always ends with '&'.
				queryString += "xm=1&";
				queryString += "xe=2&";

				return queryString;
			}
			else {
				return "";
			}
		}

		/// <summary>
		/// Parses a Q#=term pair from a query string
		/// </summary>
		/// <param name="queryString"></param>
		/// <returns>Hashtable of Q# keys with term values</returns>
		internal static Hashtable GetSearchParams(string queryString) {
			Hashtable h = new Hashtable();
			if (string.IsNullOrEmpty(queryString)) {
				return h;
			}
			// Only pairs starting with 'Q' are kept. The key is the text before the first '=' and
			// the term is everything after it. Example: Q0=cat&x=1&Q1=a=b gives Q0→cat and Q1→a=b.
			// A repeated key makes Hashtable.Add throw.
			List<string> qparams = new List<string>(queryString.Split('&'));
			foreach (string s in qparams) {
				if (s.StartsWith("Q")) {
					// only pass these to server for encoding
					int equalpos = s.IndexOf('=');
					string key = s.Substring(0, equalpos);
					string term = s.Substring(equalpos + 1);
					if (term == null) {
						term = "";
					}
					h.Add(key, term);
				}
			}
			return h;
		}

		public static string BuildCartQueryString(string RFValue, bool isXML) {
			string strQry = "";
			
			DataTable catCart = (DataTable) HttpContext.Current.Session["CatalogCart"];
			if ((catCart != null) && (catCart.Rows.Count > 0)) {
				// Column 0 of each cart row is an ID. Example: IDs 12 and 15 give "find CatID=12 /
				// 15", URL-encoded into QY. An empty or missing cart sends an empty QY.
				StringBuilder sb = new StringBuilder("find CatID=");
				bool first = true;
				foreach (DataRow row in catCart.Rows) {
					if (!first) {
						sb.Append(" / ");
					}
					sb.Append(row[0].ToString());
					first = false;
				}
				strQry = sb.ToString();
			}

			string queryString = "&AC=QBE_QUERY&QY=" + HttpContext.Current.Server.UrlEncode(strQry);
			queryString += "&TN=Catalog&RF=" 
				+ RFValue 
				+ "&CS=1&BG=ffffff&FG=000000"
				+ "&MF=" + ResUtil.GetCultureMsgFile(true);

			if (isXML) {
				queryString += "&XM=1&XE=2";
			}

			return queryString;
		}

		
		/// <summary>
		/// Given a session variable key, pare it down to the saved url, minus the query string params
		/// </summary>
		/// <param name="sessionID"></param>
		/// <returns></returns>
		public static string GetURLFromSession(string sessionID){
			// gets the saved url from the session variable.
			string url = "";
			// Example: a stored "list.aspx?AC=QUERY&RF=Brief&ReportName=R1" gives
			// "list.aspx?AC=QUERY&ReportName=R1". A URL with XslQuery is kept whole. One without
			// '?' or without AC gives "".
			string s = (string)HttpContext.Current.Session[sessionID];
			if (!string.IsNullOrEmpty(s)) {
				int i = s.IndexOf("?");
				if (i != -1)  {
					url = s.Substring(0,i);
					string qp = GetParamValue(sessionID, "XslQuery");
					if( qp != "" ) {
						url = s;	// If it's XSL then there are no parameters to strip, save the query
					} else {
						qp = GetParamValue(sessionID, "AC");
						if( qp == "" ){
							url = "";
						}else{
							url = url + "?AC=" + qp;

							qp = GetParamValue(sessionID, "ReportName");
							if (qp != "" ){
								url = url + "&ReportName=" + qp;
							} 

							qp = GetParamValue(sessionID, "Type");
							if (qp != "" ){
								url = url + "&Type=" + qp;
							} 
						}
					}
				}
			}
			return url;
		}	
		public static string GetParamValue(string sessionID, string param) {
			// param value extractor.
			string val = "";
			// just assumes you want the param value to terminate with an '&' .
			string s = (string)HttpContext.Current.Session[sessionID];
			if (!string.IsNullOrEmpty(s)) {
				// The first occurrence of the name is used, and one character after it is skipped
				// as '='. The value runs to the next '&' or to the end. Example:
				// "p.aspx?AC=QUERY&RF=Brief" with RF gives Brief.
				int i = s.IndexOf(param);	//where the param name begins
				if (i != -1)  {
					int j = s.IndexOf("&",i);	//end of that param
					if (j == -1)  {
						j = s.Length;
					}
					if (i != -1)  {
						i = i + param.Length + 1;	//strip  param and '='
						val = s.Substring(i, j-i);
					}
				}
			}
			return val;
		}	

		public static string GetActiveConfigFile(string fileName) {
			string uiCulture = Thread.CurrentThread.CurrentUICulture.ToString();
			return GetActiveConfigFile(fileName, uiCulture);
		}

		/// <summary>
		/// MyConfigFiles is searched completely before ConfigFiles. If neither holds the file, an
		/// error paragraph is written to the response and null is returned, so callers must handle
		/// null.
		/// </summary>
		public static string GetActiveConfigFile(string fileName, string uiCulture) {
			// ConfigFiles
			string subFolder1 = @"ConfigFiles/";
			string subFolder2 = @"MyConfigFiles/";
			string extConfig = ".config";

			string path = GetActiveConfigFile(subFolder2, fileName, uiCulture);
			if (string.IsNullOrEmpty(path)) {
				path = GetActiveConfigFile(subFolder1, fileName, uiCulture);
			}
			if (string.IsNullOrEmpty(path)) {
				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ConfigError_FileNotFound", fileName + extConfig)));
			}
			
			return path;
		}
		private static string GetActiveConfigFile(string subFolder, string fileName, string uiCulture) {
			string extConfig = ".config";
			string path;
			FileInfo fi;

			// Within one folder the order is My{name}.{culture}.config, {name}.{culture}.config,
			// My{name}.config, then {name}.config. Example: reports under fr-CA tries
			// Myreports.fr-CA.config first and reports.config last. An empty culture skips the
			// first two names.
			if (!string.IsNullOrEmpty(uiCulture)) {
				// {subFolder}My{fileName}.xx-YY.config
				path = subFolder + "My" + fileName + "." + uiCulture + extConfig;
				// The path is relative, so MapPath resolves it against the current request's
				// folder.
				path = HttpContext.Current.Server.MapPath(path);
				fi = new FileInfo(path);
				if (fi.Exists) { return path; }

				// {subFolder}{fileName}.xx-YY.config
				path = subFolder + fileName + "." + uiCulture + extConfig;
				path = HttpContext.Current.Server.MapPath(path);
				fi = new FileInfo(path);
				if (fi.Exists) { return path; }
			}

			// {subFolder}My{fileName}.{extConfig}
			path = subFolder + "My" + fileName + extConfig;
			path = HttpContext.Current.Server.MapPath(path);
			fi = new FileInfo(path);
			if (fi.Exists) { return path; }

			// {subFolder}{fileName}.{extConfig}
			path = subFolder + fileName + extConfig;
			path = HttpContext.Current.Server.MapPath(path);
			fi = new FileInfo(path);
			if (fi.Exists) { return path; }
			
			return null;
		}
		public static string FormatErrorDisplay(string msg) {
			// An empty message gives "" rather than an empty error paragraph.
			if (string.IsNullOrEmpty(msg)) {
				return "";
			}
			else {
				return "<p class='edit_error' align='left'>" + msg + "</p>";
			}
		}

		public static int FindItemByText(DropDownList dropdownList, string itemText) {
			//return index of matching dropdownlist item.
			//this was needed when an external password change in WPP can break the tie
			//to the locations dropdownlist, and there is no failsafe way to find a match
			//by only the default method provided by dotnet.
			int i;
			for (i = 0; i < dropdownList.Items.Count; i++) {
				// The comparison ignores case and trims only the searched text, not the item text.
				// Returns the first match or -1.
				if (dropdownList.Items[i].Text.ToLower() == itemText.Trim().ToLower()) {
					return i;
				}
			}
			return -1;
		}

		public static int FindItemByValue(DropDownList dropdownList, string itemValue) {
			if (dropdownList == null) return -1;

			//return index of matching dropdownlist item
			for (int i = 0; i < dropdownList.Items.Count; i++) {
				if (dropdownList.Items[i].Value.ToLower() == itemValue.Trim().ToLower()) {
					return i;
				}
			}
			return -1;
		}

		public static bool IsInCart(string ID) {
			DataTable catCart = (DataTable) HttpContext.Current.Session["CatalogCart"];
			if (catCart == null) {
				return false;
			}
			foreach (DataRow row in catCart.Rows) {
				if (row[0].ToString() == ID) {
					return true;
				}
			}

			return false;
		}

		// A record ID taken from a request goes into a find command, so only letters and digits
		// are let through.
		public static bool IsPlainID(string ID) {
			if (string.IsNullOrEmpty(ID)) {
				return false;
			}
			foreach (char c in ID) {
				// char.IsLetterOrDigit accepts any Unicode letter or digit, not only A–Z and 0–9.
				// Spaces, quotes and punctuation are refused.
				if (!char.IsLetterOrDigit(c)) {
					return false;
				}
			}
			return true;
		}

		private static readonly string[] serverExecutableExtensions = {
			".aspx", ".asp", ".asa", ".ashx", ".asmx", ".ascx", ".asax", ".axd", ".master",
			".svc", ".soap", ".rem", ".cshtml", ".vbhtml", ".config", ".cer", ".cdx",
			".shtml", ".shtm", ".stm", ".htr", ".idc", ".xamlx", ".php", ".exe", ".dll",
			".bat", ".cmd" };

		// An uploaded file with one of these extensions could be run by the web server.
		public static bool IsServerExecutable(string FileName) {
			// Trailing dots and spaces are trimmed first because Windows drops them when saving,
			// so "page.aspx. " would be stored as page.aspx. Matching ignores case, and a name
			// without an extension gives "" and does not match.
			string ext = Path.GetExtension(FileName.TrimEnd('.', ' ')).ToLower();
			return Array.IndexOf(serverExecutableExtensions, ext) >= 0;
		}

		public static int GetCartCount() {
			DataTable catCart = (DataTable) HttpContext.Current.Session["CatalogCart"];
			if ((catCart != null) && (catCart.Rows.Count > 0)) {
				return catCart.Rows.Count;
			}
			else {
				return 0;
			}
		}

		public static string ConstructEmailLink(string strFieldValue, string strSeparator, bool isUpperCase) {
			// convert e-mail addresses to clickable mailto links

			int currentPosition = 0;
			int cutOutPosition;
			int occurrencePosition;

			if (!isUpperCase) {
				occurrencePosition = strFieldValue.IndexOf(ReportSeparator);
			}
			else {
				occurrencePosition = strFieldValue.IndexOf(ReportSeparator.ToUpper());
			}

			string sub;
			StringBuilder sb = new StringBuilder("");
			ArrayList al = new ArrayList();
			while (occurrencePosition != -1) {
				//occurrencePosition == index of separator
				cutOutPosition = occurrencePosition - currentPosition;
				sub = strFieldValue.Substring(currentPosition, cutOutPosition);
				al.Add(sub);
				currentPosition = currentPosition + cutOutPosition + ReportSeparator.Length;
				if (!isUpperCase) {
					occurrencePosition = strFieldValue.IndexOf(ReportSeparator, currentPosition);
				}
				else {
					occurrencePosition = strFieldValue.IndexOf(ReportSeparator.ToUpper(), currentPosition);
				}
			}
			// A value ending in a separator adds no empty link, and an empty value returns "".
			if (currentPosition < strFieldValue.Length - 1) {
				cutOutPosition = strFieldValue.Length - currentPosition;
				sub = strFieldValue.Substring(currentPosition, cutOutPosition);
				al.Add(sub);
			}
			for (int k=0;k<al.Count;k++) {
				if (k>0) {
					if (!string.IsNullOrEmpty(strSeparator)) {
						sb.Append(strSeparator);
					}
					else {
						sb.Append("<br />");
					}
				}
				sb.Append("<a id='EmailLink' href=\"mailto:");
				sb.Append(HttpUtility.HtmlAttributeEncode(al[k].ToString()));
				sb.Append("\">");
				sb.Append(HttpUtility.HtmlEncode(al[k].ToString()));
				sb.Append("</a>");
			}

			
			return sb.ToString();

		}

		public static string ConstructURL(string strFieldValue, string strFieldName, string strSeparator, bool isUpperCase) {
			// convert atricle URL to clickable <a> link
			string clickableValue = "";
			string[] fields;

			// handle globally any double bullets
			string separator = ReportSeparator;
			if (isUpperCase) {
				separator = separator.ToUpper();
			}
			// The separator is swapped for '`' before splitting, so a backtick inside a value also
			// splits it.
			strFieldValue = strFieldValue.Replace(separator,"`");

			fields = strFieldValue.Split('`');
			int j=fields.Length;
			
			foreach(string s in fields ) {
				j--;
				string t = s;
				clickableValue += "<a id='URLLink' href=\"";
				if (t.ToLower().StartsWith("www")) {
					clickableValue += "http://";
				}
				clickableValue += HttpUtility.HtmlAttributeEncode(s.Trim());
				clickableValue += "\" target=\"blank\">";
				// Long values are shown as the first 24 characters, "..." and the last 23, 50 in
				// all, while href keeps the full text.
				if (s.Length > 50) {
					clickableValue += HttpUtility.HtmlEncode(s.Trim().Substring(0, 24) + "..." + s.Trim().Substring(s.Length-23));
				}
				else {
					clickableValue += HttpUtility.HtmlEncode(s.Trim());
				}
				clickableValue += "</a>";
				if (j!=0) {
					if (!string.IsNullOrEmpty(strSeparator)) {
						clickableValue += strSeparator;
					}
					else {
						clickableValue += "|";
					}
				}
			}
			
			return clickableValue;

		}

		public static string ConstructFileLink(string strFieldValue, string strSeparator, bool isUpperCase) {
			// convert file names to clickable <a> links
			string clickableValue = "";
			string[] fields;

			// handle globally any double bullets
			string separator = ReportSeparator;
			if (isUpperCase) {
				separator = separator.ToUpper();
			}

			string docFolder = GenieAppConfig.Instance.GetValue("DocumentFolder");
			bool isUNC = false;
			if (docFolder.StartsWith(@"\\")){	// Network Share
				isUNC = true;
				docFolder = docFolder.Substring(4);	// strip off \\localhost where genie resides
			}else if (docFolder.Substring(1,1)==":"){	// Local Drive
				isUNC = true;	// no difference between accessing UNC and Local currently
			}
			
			strFieldValue = strFieldValue.Replace(separator,"|");
			fields = strFieldValue.Split('|');
			int j = fields.Length;
			
			foreach (string s in fields) {
				j--;
				clickableValue += "<a id='FileLink' href=\"";
				if (isUNC){
					clickableValue += "file:///" + docFolder.Replace(@"\", @"/").Replace("//","/") + "/";
				}else{
					clickableValue += GenieAppConfig.Instance.GetWebApplicationHostUrl()
						+ HttpContext.Current.Request.ApplicationPath
						+ "/" + docFolder + "/";
				}
				clickableValue += HttpUtility.HtmlAttributeEncode(s.Trim());
				clickableValue += "\" target=\"blank\">" + HttpUtility.HtmlEncode(s.Trim());
				clickableValue += "</a>";
				if (j!=0) {
					if (!string.IsNullOrEmpty(strSeparator)) {
						clickableValue += strSeparator;
					}
					else {
						clickableValue += " | ";
					}
				}
			}
			
			return clickableValue;

		}

		public static string CreateImageLink(string strFieldValue, string strSeparator, bool isUpperCase, string fileDirectory) {
			// convert image file names to clickable <a> links
			string clickableValue = "";
			string[] fields;

			// handle globally any double bullets
			string separator = ReportSeparator;
			if (isUpperCase) {
				separator = separator.ToUpper();
			}
			strFieldValue = strFieldValue.Replace(separator,"|");
			fields = strFieldValue.Split('|');
			int j=fields.Length;
			
			foreach (string s in fields) {
				j--;
				clickableValue += "<a id='ImageLink' href=\"";
				clickableValue += GenieAppConfig.Instance.GetWebApplicationHostUrl() 
					+ HttpContext.Current.Request.ApplicationPath
					+ "/" + fileDirectory + "/";
				clickableValue += HttpUtility.HtmlAttributeEncode(s.Trim());
				clickableValue += "\" target=\"blank\">" + HttpUtility.HtmlEncode(s.Trim());
				clickableValue += "</a>";
				if (j!=0) {
					if (!string.IsNullOrEmpty(strSeparator)) {
						clickableValue += strSeparator;
					}
					else {
						clickableValue += " | ";
					}
				}
			}
			
			return clickableValue;

		}

		public static string ConstructImageLink(string strFieldValue, string strSeparator, bool isUpperCase) {
			string fileDirectory = GenieAppConfig.Instance.GetValue("ImageFolder");
			return CreateImageLink(strFieldValue, strSeparator, isUpperCase, fileDirectory);
		}

		public static string ConstructToCImageLink(string strFieldValue, string strSeparator, bool isUpperCase) {
			string fileDirectory = GenieAppConfig.Instance.GetValue("ToCImageFolder");
			return CreateImageLink(strFieldValue, strSeparator, isUpperCase, fileDirectory);
		}

		public static string ConstructInlineImage(string strFieldValue, bool isUpperCase, string imageWidth, string imageHeight) {
			string fileDirectory = GenieAppConfig.Instance.GetValue("ImageFolder");
			return CreateInlineImage(strFieldValue, isUpperCase, fileDirectory, imageWidth, imageHeight);
		}

		public static string ConstructToCInlineImage(string strFieldValue, bool isUpperCase, string imageWidth, string imageHeight) {
			string fileDirectory = GenieAppConfig.Instance.GetValue("ToCImageFolder");
			return CreateInlineImage(strFieldValue, isUpperCase, fileDirectory, imageWidth, imageHeight);
		}

		public static string CreateInlineImage(string strFieldValue, bool isUpperCase, string fileDirectory, string imageWidth, string imageHeight) {
			// convert image file names to inline <img> tags
			string clickableValue = "";
			string[] fields;

			// handle globally any double bullets
			string separator = ReportSeparator;
			if (isUpperCase) {
				separator = separator.ToUpper();
			}
			strFieldValue = strFieldValue.Replace(separator,"|");
			fields = strFieldValue.Split('|');
			int j=fields.Length;
			
			foreach (string s in fields) {
				j--;
				clickableValue += "<img src=\"";
				clickableValue += GenieAppConfig.Instance.GetWebApplicationHostUrl() 
					+ HttpContext.Current.Request.ApplicationPath 
					+ "/" + fileDirectory + "/";
				clickableValue += HttpUtility.HtmlAttributeEncode(s.Trim());
				clickableValue += "\"";
				string strSize = "";
				// Width and height become inline CSS in pixels. Either may be empty, and when both
				// are empty no style is written. Example: "120" and "" give width:120px.
				if (imageWidth != "") {
					strSize = "width:" + imageWidth + "px";
				}
				if (imageHeight != "") {
					if (strSize != "") {
						strSize += ";";
					}
					strSize += "height:" + imageHeight + "px";
				}
				if (strSize != "") {
					clickableValue += "style=\"" + strSize + "\"";
				}
				clickableValue += ">";
				if (j!=0) {
					// Images are separated by spaces only. This method takes no separator.
					clickableValue += "       ";
				}
			}
			
			return clickableValue;

		}

		public static string ConstructToCIconButton(string strFieldValue) {
			string clickableValue = "";

			string fileDirectory = GenieAppConfig.Instance.GetValue("ToCImageFolder");
			clickableValue += "<a id='IconLink' href=\"";
			clickableValue += GenieAppConfig.Instance.GetWebApplicationHostUrl() 
				+ HttpContext.Current.Request.ApplicationPath
				+ "/" + fileDirectory + "/";
			clickableValue += HttpUtility.HtmlAttributeEncode(strFieldValue.Trim());
			clickableValue += "\" target=\"blank\"><img src=\"images/View_ItemToC.gif\" alt=\"";
			clickableValue += ResUtil.GetString("AltText_ToC") + "\" border=0>";
			clickableValue += "</a>";
			
			return clickableValue;

		}


		public static string ConstructSeeAlsoLink (string strFieldValue, string strFieldName, string strSeparator, string strTextBaseName, string strReportName, string sessionID, bool isUpperCase){
			
			// '_at_' or '.' standing for '@' is turned into '@', and each '@' is then quoted.
			// Example: Cat.Author becomes Cat'@'Author, written as 'Cat'@'Author' in the query.
			if(strFieldName.IndexOf("_at_") != -1) 
				strFieldName = strFieldName.Replace("_at_", "@");
			else if (strFieldName.IndexOf(".") != -1)
				strFieldName = strFieldName.Replace(".", "@");

			strFieldName = strFieldName.Replace("@","'@'");	// Just quote the '@' and fix all the link fields
			
			string seealsoRF = "";
			if (sessionID!= null) {
				seealsoRF = Utils.GetParamValue(sessionID,"RF");
			}
			string[] fields;
			string queryTerms = "";

			// handle globally any double bullets
			if(!isUpperCase)
				strFieldValue = strFieldValue.Replace(ReportSeparator,  " | " );	// Expand these into spaces so the '!' after the '/'  works right
			else
				strFieldValue = strFieldValue.Replace(ReportSeparator.ToUpper(),  " | " );	// Expand these into spaces so the '!' after the '/'  works right

			fields = strFieldValue.Split('|');
			int j=fields.Length;
	
			foreach( string s in fields ) {
				string t = s;
				j--;
				string term = t.Replace("\"", " ").Replace("*", " ").Replace(":", " ").Replace("&", " ").Replace("/", " ");   //clear out quotes, stars and colons
				term = "\"" + System.Web.HttpContext.Current.Server.UrlEncode(term) + "\"";

				//*** Fix the query string to point back to this machine no matter what
				string strData = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);

				string link = strData + "?AC=QBE_QUERY"
					+ "&QY=Find+'" + strFieldName + "'+=+"
					+ term;
				// A textbase query constraint takes precedence over the user's location filter, so
				// at most one of them is added.
				string[] q = Keys.GetQueryConstraint(strTextBaseName);
				if (q != null) {
					//Need to link up "find" to the next command with a plus sign instead of blank
					link += "+" + q[1] + "+'" + Utils.SubstFields(strTextBaseName,q[2]) + "'";	// " LocationID = 12"
					link += System.Web.HttpContext.Current.Server.UrlEncode(q[3]);	// "Level > 0"
				}
				else if (GenieAppConfig.ApplyQueryFilters) {
					string location = Utils.GetUserLocationCookie("QueryFilterLocation");
					// The location filter needs both ApplyQueryFilters and a non-empty
					// QueryFilterLocation cookie.
					if (location.ToLower() != "") {
						link += "+and+'" + Utils.SubstFields("Catalog", "CatLocation") + "'"  + "+=+";	// Now deal with embedded '+',  '%2B'
						link += HttpContext.Current.Server.UrlEncode(location);
					}
				}
				link += "&BU=" + strData 
					+ "&TN=" + strTextBaseName 
					+ "&MR=0&TX=1000";
				// RF is copied from the URL saved in the session, so the linked results use the
				// same format.
				if (seealsoRF != "") {
					link += "&RF=" + seealsoRF;
				}
				// The public role always gets Type=Opac. Other roles get it only when the current
				// request already has Type=opac.
				if (Keys.GetCurrentRole().ToLower() == "public") {
					link += "&Type=Opac";
				}
				else if ((HttpContext.Current.Request.Params["Type"] != null) 
					&& (HttpContext.Current.Request["Type"].ToLower() == "opac"))
				{
					link += "&Type=Opac";
				}
				link += "&BG=ffffff&FG=000000" 
					+ "&XM=1&XE=2"
					+ "&ReportName=" + strReportName
					+ "&MF=" + ResUtil.GetCultureMsgFile(true);
				queryTerms += "<a id='SeeAlsoLink' href=\"" + HttpUtility.HtmlAttributeEncode(link) + "\""
					+  ">"  + HttpUtility.HtmlEncode(s.Trim()) + "</a>";

				if (j!=0) {
					if (!string.IsNullOrEmpty(strSeparator)) {
						queryTerms += strSeparator;
					}
					else {
						queryTerms += " | ";
					}
				}
			}
				
			return queryTerms;
		}

		public static string ConstructWordList(string strFieldValue, bool isUpperCase) {
			string cell="";
			string[] pieces=null;
			string separator = ReportSeparator;
			if (isUpperCase) {
				separator = separator.ToUpper();
			}
			string s = strFieldValue.Replace(separator, "|");

			pieces = s.Split('|');
			if(pieces.Length > 0) {
				// Only the first entry is used. Spaces become line breaks before underscores
				// become spaces, so New_York City shows as New York<br />City.
				cell = pieces[0].Replace(" ","<br />").Replace("_", " ");
			}
		
			return cell;
		}

		public static string GetInnerMsg(Exception myException) {
			while(myException.InnerException != null) {
				myException = myException.InnerException ;
			}
			return myException.Message;
		}
		
		public static void LogErrors(Exception myException) {
			if (myException is ThreadAbortException) {									//	happens when we call Response.Redirect
				return;
			}
			
			// The relative path resolves against the current request's folder. Only the file is
			// created, so the GenieLogs folder must already exist.
			string FilePath =HttpContext.Current.Server.MapPath(@"GenieLogs\GenieMessages.log") ;
			if (!File.Exists(FilePath)) {
				FileStream fsTemp = File.Create(FilePath);
				fsTemp.Close();			
				
			}

			// Open file and set up for writing.
			using (FileStream fs = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.Read)) {
				using (StreamWriter w = new StreamWriter(fs))
				{
					w.WriteLine("---------- {0}------------" , DateTime.Now);
					w.WriteLine(myException.ToString());
					w.WriteLine(" ");
					w.Flush();
				}
			}
		}
		
		public static string MakeSafe(string inString) {
			// for now, just change < to ! and move on
			string s = inString.ToLower();
			// Triggered only by "<script" in any case. Then every '<' in the text becomes '!', not
			// just the one in the tag.
			int i = s.IndexOf("<script");
			if (i >= 0) {
				inString = inString.Replace('<', '!');
			}
			return inString;
		}

		public static string GetDisplayFooter(string fieldValue, string footer) {
			// deals with the footer alert msg display
			// when the field exists twice on a record

			string strFooter = "";
			// When the footer starts with the value's last character, that character is dropped
			// from the footer so it is not shown twice. Example: value "Smith." with footer ".
			// Retired" gives " Retired". An empty value or footer gives "".
			if (footer != "" && fieldValue != "") {
				char ch = fieldValue[fieldValue.Length-1];
				if (footer.Length > 0 && footer[0] == ch)  {
					strFooter = footer.Substring(1, footer.Length - 1);
				}else{
					strFooter = footer;
				}
			}
			return strFooter;

		}

		public static string GetSecondaryTextbaseName(string primaryField) {
			string secondaryTextbase = "";
			// Lookup ignores case, and unknown fields give "". This list must cover the same
			// fields as GetSecondaryField.
			switch(primaryField.ToLower()) {
				case "ordcatid":
				case "itemcatid":
				case "sercatid":
				case "rescatid":
				case "loancatid":
					secondaryTextbase = CatalogTextbase.TextbaseName;
					break;
				case "ordsuppid":
				case "sersuppid":
					secondaryTextbase = SupplierTextbase.TextbaseName;
					break;
				case "ordreqid":
				case "loanborrid":
				case "resborrid":
				case "illborrid":
					secondaryTextbase = BorrowerTextbase.TextbaseName;
					break;
				case "itemordid":
					secondaryTextbase = OrderTextbase.TextbaseName;
					break;
				case "illilnid":
					secondaryTextbase = ILLenderTextbase.TextbaseName;
					break;
				case "loanitembc":
				case "resitembc":
					secondaryTextbase = ItemTextbase.TextbaseName;
					break;
				case "itemtocid":
				case "sertocid":
					secondaryTextbase = TocTextbase.TextbaseName;
					break;
			}

			return secondaryTextbase; 
		}

		public static string GetSecondaryField (string PrimaryID, string PrimaryField, string SecondaryField) {
			switch (PrimaryField.ToLower()){
				case "ordcatid":
				case "itemcatid":
				case "sercatid":
				case "rescatid":
				case "loancatid":
					return GetCatalogFields(PrimaryID, SecondaryField);
				case "ordreqid":
				case "loanborrid":
				case "resborrid":
				case "illborrid":
					return GetBorrowerFields(PrimaryID, SecondaryField);
				case "ordsuppid":
				case "sersuppid":
					return GetSupplierFields(PrimaryID, SecondaryField);
				case "illilnid":
					return GetILLenderFields (PrimaryID, SecondaryField);
				case "loanitembc":
				case "resitembc":
					return GetItemsFields(PrimaryID, SecondaryField);
				case "itemordid":
					return GetOrderFields(PrimaryID, SecondaryField);
				case "itemtocid":
				case "sertocid":
					return GetTocFields(PrimaryID, SecondaryField);
			}

			return "";
		}

		public static string GetCatalogFields(string PrimaryID, string SecondaryField) {
			CatalogTextbase catTB = new CatalogTextbase();
			XmlElement Results = catTB.QueryX("find 'CatID' = " + PrimaryID, null, null);

			if ((Results != null) && (catTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(CatalogTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}
	
		public static string GetBorrowerFields(string PrimaryID, string SecondaryField) {
			BorrowerTextbase borrTB = new BorrowerTextbase();
			XmlElement Results = borrTB.QueryX("find 'BorrID' = " + PrimaryID, null, null);

			if ((Results != null) && (borrTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(BorrowerTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}

		public static string GetSupplierFields(string PrimaryID, string SecondaryField) {
			SupplierTextbase suppTB = new SupplierTextbase();
			XmlElement Results = suppTB.QueryX("find 'SuppID' = " + PrimaryID, null, null);

			if ((Results != null) && (suppTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(SupplierTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}

		public static string GetILLenderFields(string PrimaryID, string SecondaryField) {
			ILLenderTextbase illTB = new ILLenderTextbase();
			XmlElement Results = illTB.QueryX("find 'ILnID' = " + PrimaryID, null, null);

			if ((Results != null) && (illTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(ILLenderTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}

		public static string GetItemsFields(string PrimaryID, string SecondaryField) {
			ItemTextbase itemTB = new ItemTextbase();
			// The barcode is compared as a quoted value. The other lookups pass the ID unquoted.
			XmlElement Results = 
				itemTB.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = '" + PrimaryID + "'", null, null);

			if ((Results != null) && (itemTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(ItemTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}

		public static string GetOrderFields(string PrimaryID, string SecondaryField) {
			OrderTextbase ordersTB = new OrderTextbase();
			XmlElement Results = ordersTB.QueryX("find 'OrdID' = " + PrimaryID, null, null);

			if ((Results != null) && (ordersTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(OrderTextbase.TextbaseName, GenieTextbase.StrNamespace,  Results, SecondaryField);
			}
			return "";
		}
		public static string GetTocFields(string PrimaryID, string SecondaryField) {
			// Only the requested field is projected.
			string[] projFields = new string[1]{GenieFieldMaps.Instance.AltName(TocTextbase.TextbaseName, SecondaryField)};
			TocTextbase tocTB = new TocTextbase();
			XmlElement Results = tocTB.QueryX("find 'ToCID' = " + PrimaryID, projFields ,null);

			if ((Results != null) && (tocTB.NumRecs(Results) > 0)) {
				return Utils.GetEntriesXForReport(TocTextbase.TextbaseName, GenieTextbase.StrNamespace, Results, SecondaryField);
			}
			return "";

		}
		

		/// <summary>
		/// Loads {Schema attribute, or the lowercased textbase name}_report.xsd and declares each
		/// report field it lacks, so ReadXmlSchema gives the DataSet a column for it. Example:
		/// textbase Catalog with no Schema attribute loads catalog_report.xsd.
		/// </summary>
		public static void SetSchema(string currentTextbaseName, string currentReportName, DataSet TextbaseData) {
			// sets the dataset's schema
			XmlDocument xmlDoc = new XmlDocument();

			// load the schema, so we can add elements we would otherwise lose
			string schema = ReportsConfig.Instance.GetReportAttribute(currentReportName, "Schema") ;
			if (schema == "" ) {
				schema = currentTextbaseName.ToLower();
			}
			schema += "_report.xsd";
			xmlDoc.Load(HttpContext.Current.Server.MapPath(schema));
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			nsmgr.AddNamespace("xs","http://www.w3.org/2001/XMLSchema");
			nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");

			XmlNode node, nodeLast;
			node = xmlDoc.SelectSingleNode("//xs:element[@name='Record']", nsmgr);

			if (node != null) {
				// New declarations go two levels below the Record element, into its first child's
				// first child.
				nodeLast = node.FirstChild.FirstChild;
                XmlNodeList reportFields = ReportsConfig.Instance.GetFields(currentReportName);
				foreach (XmlNode fld in reportFields) {
					ReportField rf = new ReportField(fld, currentTextbaseName);
					string fieldName;
					// Dotted names are declared under their substitute name, the element
					// BuildReportDataTransform writes for them.
					if (rf.HasDot()) {
						fieldName = rf.SubstituteName;
					}else{
						fieldName = rf.Name;
					}
					if (fieldName == "") {
						// invalid entry causes control's "SchemaMissing" message
						continue;
					}

					// The "//" path searches the whole schema, so a field declared anywhere in it
					// counts as present and is not added again.
					if (node.SelectSingleNode("//xs:element[@name='" + fieldName +"']", nsmgr) == null) {
						// we don't already have this element, need to insert it
						if (!rf.Visible) {
							// can't find out from schema whether it's visible
							// a hidden field with more than one occurrence
							// generates an error for us in browser
							rf.MaxOccurs = "1";
						}
						XmlElement newElem = xmlDoc.CreateElement("xs:element", "http://www.w3.org/2001/XMLSchema");
						newElem.SetAttribute("name", fieldName);
						newElem.SetAttribute("minOccurs", rf.MinOccurs);
						newElem.SetAttribute("maxOccurs", rf.MaxOccurs);
						nodeLast.AppendChild(newElem);
					}
				}
			}

			//Write it and read it out
			MemoryStream memStr = new MemoryStream();
			xmlDoc.Save(memStr);
			// Rewinds the stream so ReadXmlSchema reads from the start of what Save just wrote.
			memStr.Position = 0;
			TextbaseData.ReadXmlSchema(memStr);	// Let the DataSet find the Schema now
			memStr.Close();
		}

		/// <summary>
		/// This overload always loads catalog_report.xsd, whatever the textbase. Every mapped field
		/// it lacks is declared with minOccurs 0 and maxOccurs unbounded.
		/// </summary>
		public static void SetSchema(string currentTextbaseName, DataSet TextbaseData) {
			// sets the dataset's schema
			XmlDocument xmlDoc = new XmlDocument();

			// load the schema, so we can add elements we would otherwise lose
			xmlDoc.Load(HttpContext.Current.Server.MapPath("catalog_report.xsd"));
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			nsmgr.AddNamespace("xs","http://www.w3.org/2001/XMLSchema");
			nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");

			XmlNode node;
			node = xmlDoc.SelectSingleNode("//xs:element[@name='Record']", nsmgr);
			if (node != null) {
				node = node.FirstChild.FirstChild;
				ArrayList fieldNames = GenieFieldMaps.Instance.GetFieldAppNames(currentTextbaseName);
				foreach (string appName in fieldNames) {
					string fieldName = GenieFieldMaps.Instance.AltName(currentTextbaseName, appName);
					if (fieldName == "") {
						// invalid entry causes control's "SchemaMissing" message
						continue;
					}

					if (node.SelectSingleNode("//xs:element[@name='" + fieldName +"']", nsmgr) == null) {
						// we don't already have this element, need to insert it
						XmlElement newElem = xmlDoc.CreateElement("xs:element", "http://www.w3.org/2001/XMLSchema");
						newElem.SetAttribute("name", fieldName);
						newElem.SetAttribute("minOccurs", "0");
						newElem.SetAttribute("maxOccurs", "unbounded");
						node.AppendChild(newElem);
					}
				}
			}

			//Write it and read it out
			MemoryStream memStr = new MemoryStream();
			xmlDoc.Save(memStr);
			memStr.Position = 0;
			TextbaseData.ReadXmlSchema(memStr);	// Let the DataSet find the Schema now
			memStr.Close();
		}

		public static XmlDocument BuildReportDataTransform(string currentTextbaseName
									, string currentReportName) {
			/*
			 * - selects xml nodes with "." (which would parse badly in css selection) and creates a new safe node for them
			 * constructs an XSLT 1.0 transform for Attributes
			 */
			XmlDocument xslt = new XmlDocument();
			xslt.Load(HttpContext.Current.Server.MapPath("FixLinked.xsl"));
			XmlNamespaceManager ns = new XmlNamespaceManager(xslt.NameTable);
			// Here "xs" is bound to the XSLT namespace, not to XML Schema as in SetSchema.
			ns.AddNamespace("xs","http://www.w3.org/1999/XSL/Transform");
			ns.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");

			XmlNode rootNode = xslt.SelectSingleNode("xs:stylesheet", ns);

			XmlNodeList reportFields = ReportsConfig.Instance.GetFields(currentReportName);
			foreach (XmlNode node in reportFields) {
				ReportField reportField = new ReportField(node, currentTextbaseName);
				if (reportField.HasDot()) {
					XmlElement xTemplate = xslt.CreateElement("xs:template"
						, "http://www.w3.org/1999/XSL/Transform");
					// Example: field A.B gets a template matching inm:A.B that writes an element
					// named inm: plus its substitute name, holding the same text.
					xTemplate.SetAttribute("match", "inm:" + reportField.Name);
					XmlNode xNode = rootNode.AppendChild(xTemplate);
					
					XmlElement xElement = xslt.CreateElement("xs:element"
						, "http://www.w3.org/1999/XSL/Transform");
					xElement.SetAttribute("name", "inm:" + reportField.SubstituteName);
					xNode = xNode.AppendChild(xElement);

					XmlElement xValueOf = xslt.CreateElement("xs:value-of"
						, "http://www.w3.org/1999/XSL/Transform");
					xValueOf.SetAttribute("select", ".");
					xNode.AppendChild(xValueOf);
				}
			}

			return xslt;
		}

		public static ArrayList CreatePageList(string TextbaseName, string ReportName, XmlDocument RecordSet) {
			/*
			 * creates a list of XmlDocuments, each containing a sub set of the original XmlDocument
			 * This is to give the ability to have a page break after each group
			 * Creates a single doc if we dont need to break pages
			 */
			bool pageBreak = false;
			string strPageBreak = ReportsConfig.Instance.GetReportAttribute(ReportName, "PageBreak");
			if (strPageBreak.ToLower() == "true") {
				pageBreak = true;
			}

			ArrayList arDocuments = new ArrayList();
			if (!pageBreak) {
				arDocuments.Add(RecordSet);
				return arDocuments;
			}

			NameTable nt = new NameTable();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
			nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");
			nsmgr.AddNamespace("inmRP","http://www.evdanix.com/webpublisher/records-processed");

			string groupBy = ReportsConfig.Instance.GetReportAttribute(ReportName, "GroupBy");

			XmlNodeList rsRecordNodes = RecordSet.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);

			bool newDocument = true;
			XmlNode xRecordset = null;
			XmlDocument xDocCurrent = null;

			foreach (XmlNode rsRec in rsRecordNodes) {
				if (rsRec != null) {
					// Grouping depends on the %%GroupStart markers from MarkGroupInfo. Without
					// them only the first record starts a document, and every record lands in it.
					if (groupBy != "" && groupBy.ToUpper() != "%%NULL") {
						string groupByStr = GenieFieldMaps.Instance.AltName(TextbaseName, groupBy);
						// A configured group field missing from any record throws, naming the
						// reports config file.
						XmlNode groupNode = rsRec.SelectSingleNode("inm:"+groupByStr, nsmgr);
						if (groupNode == null) {
							string sEx = ResUtil.GetString("ConfigError_FieldNotFound"
								, ReportsConfig.Instance.ReportsConfigFile
								, groupByStr);
							Exception ex = new Exception(sEx);
							throw ex;
						}
						if (groupNode.InnerText.IndexOf("%%GroupStart") != -1) {
							newDocument = true;	// we just found the first node in our group
						}
					}else {
						// no grouping, everything's on the same page
						newDocument = true;
						// With no grouping, every record starts its own document and so prints on
						// its own page.
						xRecordset = null;
					}
					if (newDocument) {
						// All page documents share one NameTable with the namespace manager used
						// to select records.
						xDocCurrent = new XmlDocument(nt);
						// #1 must import each node to new doc
						XmlNode xClone1 = RecordSet.FirstChild;
						XmlNode xClone2 = RecordSet.SelectSingleNode("inm:Results", nsmgr);
						XmlNode xClone3 = RecordSet.SelectSingleNode("inm:Results/inm:Recordset", nsmgr);
						// The wrappers are imported shallow, so each page gets the Query, Results
						// and Recordset elements with their attributes but only its own records.
						xDocCurrent.AppendChild(xDocCurrent.ImportNode(xClone1, false));	// Query element
						XmlNode xResults = xDocCurrent.AppendChild(xDocCurrent.ImportNode(xClone2, false));	// Results element
						xRecordset = xResults.AppendChild(xDocCurrent.ImportNode(xClone3, false));// Recordset (only place the '\r\n' appears)
					}
					if (xRecordset != null) {
						//use the \r\n from just this group only
						//gotcha #1 - doc to which we are appending is not the source doc
						xRecordset.AppendChild(xDocCurrent.ImportNode(rsRec, true));	// Record

						if (newDocument) {
							// finished appending the nodes of the group
							// set the flag and reset the document, go to the next node
							arDocuments.Add(xDocCurrent);
							newDocument = false;
						}
					}
				}
			}


			return arDocuments;
		}

		public static string GetQuerySessionID(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "BorrowerSearchString";
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "LoansSearchString";
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "SerialsSearchString";
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "SupplierSearchString";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ILLSearchString"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "ILlenderSearchString"; 
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "OrdersSearchString"; 
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName) {
				return "CatalogSearchString"; 
			}else if (textbaseName.ToLower() == ReserveTextbase.TextbaseName.ToLower()) {
				return "ReservesSearchString"; 
			}else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "ItemsSearchString"; 
			}else {
				return textbaseName + "SearchString"; 
			}
		}

		public static string GetDefaultReportPage(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "borrower_report.aspx";
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "loans_report.aspx";
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "serials_report.aspx";
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "supplier_report.aspx";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ill_report.aspx"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "illender_report.aspx"; 
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "orders_report.aspx"; 
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "catalog_report.aspx"; 
			} else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "items_report.aspx"; 
			}else {
				return "";
			}
		}

		public static string GetDefaultSearchPage(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "borrower_search.aspx";
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "loans_search.aspx";
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "serials_search.aspx";
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "supplier_search.aspx";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ill_search.aspx"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "illender_search.aspx"; 
			}else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "items_search.aspx"; 
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "orders_search.aspx"; 
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "catalog_search.aspx"; 
			}else {
				return "";
			}
		}

		public static string GetDefaultEditPage(string textbaseName) {
			// A page configured for the textbase overrides the built-in names.
			string page = GenieAppConfig.Instance.GetDefaultEditPage(textbaseName);
			if (!string.IsNullOrEmpty(page)) {
				return page;
			}

			// use Genie defaults
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "borrower_edit.aspx";
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "loans_edit.aspx";
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "serials_edit.aspx";
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "supplier_edit.aspx";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ill_edit.aspx"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "illender_edit.aspx"; 
			}else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "items_edit.aspx"; 
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "orders_edit.aspx"; 
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "catalog_edit.aspx"; 
			}else {
				return "";
			}
		}

		public static string GetTextbaseID(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "BorrID";
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "CatID";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ILLID"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "ILnID"; 
			}else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "ItemID"; 
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "LoanID"; 
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "OrdID"; 
			}else if (textbaseName.ToLower() == ReserveTextbase.TextbaseName.ToLower()) {
				return "ResID"; 
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "SerID"; 
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "SuppID"; 
			}else if (textbaseName.ToLower() == TocTextbase.TextbaseName.ToLower()) {
				return "ToCID"; 
			}else {
				return "";
			}
		}

		public static string GetTextbaseNameField(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "BorrName";
			}else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "LoanID";
			}else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "SerTitle";
			}else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "SuppName";
			}else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ILLArticleTitle"; 
			}else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "ILnName";
			}else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "OrdItemNumber"; 
			}else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "CatTitle"; 
			}else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "ItemBarCode"; 
			}else if (textbaseName.ToLower() == ReserveTextbase.TextbaseName.ToLower()) {
				return "ResID"; 
			}else if (textbaseName.ToLower() == TocTextbase.TextbaseName.ToLower()) {
				return "ToCFileName"; 
			}else {
				return "";
			}
		}

		public static string AddParam(string param) {
			// Params looks in the query string, form, cookies and server variables. Example:
			// AddParams("RF", "Type") with only RF=Brief present gives "&RF=Brief".
			if (string.IsNullOrEmpty(HttpContext.Current.Request.Params[param])) {
				return "";
			}
			return "&" + param + "=" + HttpContext.Current.Request.Params[param];
		}

		public static string AddParams(params string[] ParamNames) {
			string addStr = "";
			foreach (string param in ParamNames) {
				addStr += Utils.AddParam(param);
			}
			return addStr;
		}

		/// <summary>
		/// Whenever a GroupBy is set, this marks group boundaries in SearchResult in place, even
		/// when no table is built. CreatePageList, IsFirstRecordInGroup, IsLastRecordInGroup and
		/// the one-record-per-group pass look only for those markers. It returns a table only when
		/// OneRecordPerGroup is "true". It returns null otherwise, or when SearchResult is null.
		/// </summary>
		public static DataTable AdjustGroupByData(XmlDocument SearchResult, string CurrentTextbaseName, string CurrentReportName) {
			DataTable groupByTable = null;
			string groupByStr =  ReportsConfig.Instance.GetReportAttribute(CurrentReportName, "GroupBy");
			if (groupByStr == "" || groupByStr.ToLower() == "%%null") {
				// no groupby
				return null;
			}else {
				if (SearchResult != null) {
					NameTable nt = new NameTable();
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
					nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");
					string onePerGrp =  ReportsConfig.Instance.GetReportAttribute(CurrentReportName, "OneRecordPerGroup");

					// always mark the search result document to identify groups
					MarkGroupInfo(groupByStr, SearchResult, CurrentTextbaseName, nsmgr);
					if (onePerGrp.ToLower() == "true") {
						groupByTable = TransformGroupRecordsToOneRecord(groupByStr, SearchResult, CurrentTextbaseName, CurrentReportName, nsmgr);
					}
					return groupByTable;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends %%GroupStart to the group field of the first record in each run of equal values,
		/// and %%GroupEnd to the last one. Values are compared ignoring case, and runs must be
		/// contiguous, so records must arrive sorted by that field or one value forms several
		/// groups. Only the first '|' field of GroupBy is used. Example: A, a, B gives
		/// A%%GroupStart, a%%GroupEnd, B%%GroupStart%%GroupEnd.
		/// </summary>
		private static void MarkGroupInfo(string GroupBy, XmlDocument SearchResult, string CurrentTextbaseName, XmlNamespaceManager NSmgr) {
			string[] groupByFields = GroupBy.Split('|');
			// "%%" as the starting value makes the first record always open a group.
			string lastGroup = "%%";

			if (groupByFields.Length == 0) {
				// nothing we can do
				return;
			}
			XmlNodeList recordNodes = SearchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", NSmgr);
			if (recordNodes == null) {
				// no records, can't do any better
				return;
			}
			XmlNode lastNode = null;

			foreach( XmlNode recordNode in recordNodes) {
				if (recordNode != null) {
					string fieldName = GenieFieldMaps.Instance.AltName(CurrentTextbaseName, groupByFields[0]);
					XmlNode valueNode = recordNode.SelectSingleNode("inm:" + fieldName, NSmgr);
					// Every record must carry the group field. One that lacks it stops the whole
					// pass with an error naming the reports config file, with '_at_' shown as '@'.
					if (valueNode == null) {
						string fldName = fieldName;
						fldName = fldName.Replace("_at_", "@");
						string sEx = ResUtil.GetString("ConfigError_FieldNotFound"
							, ReportsConfig.Instance.ReportsConfigFile
							, fldName);
						Exception ex = new Exception(sEx);
						throw ex;
					}
					// lastGroup holds the bare value, not the marked text, so the next record is
					// compared without the marker.
					if (valueNode.InnerText.ToLower() != lastGroup.ToLower()) {
						// first entry for this node (and it should be the first entry in the text)
						lastGroup = valueNode.InnerText;
						valueNode.InnerText += "%%GroupStart";
						if (lastNode != null) {
							lastNode.InnerText += "%%GroupEnd";
						}
						lastNode = valueNode;
					}else {
						lastNode = valueNode;
					}
				}
			}

			if (lastNode != null) {
				lastNode.InnerText += "%%GroupEnd";
			}
		}

		/// <summary>
		/// Builds one DataTable row per group, then removes every record except the one holding
		/// %%GroupEnd, the last of its group. Example: groups of 3 and 2 records leave 2 records
		/// and 2 rows. MarkGroupInfo must have run first.
		/// </summary>
		private static DataTable TransformGroupRecordsToOneRecord(string groupBy, XmlDocument searchResult, string currentTextbaseName, string currentReportName, XmlNamespaceManager nsmgr) {
			/*
			 * If OneRecordPerGroup is true,
			 * turns multiple records into a single record according to GroupBy
			 */

			// first, build a datatable
			//		with a column for each function used in the report
			DataTable dt = new DataTable();
			XmlNodeList ndlReportFields = ReportsConfig.Instance.GetFields(currentReportName);
			ArrayList arFunctions = new ArrayList();
			foreach(XmlNode node in ndlReportFields) {
				string fieldFunction;
				ReportField reportField = new ReportField(node, currentTextbaseName);
				fieldFunction = reportField.UseFunction;
				if (fieldFunction != "") {
					// Several fields may share one function. Its column is added once, but each
					// such field is still kept in arFunctions.
					if (dt.Columns[fieldFunction] == null) {
						dt.Columns.Add(new DataColumn(fieldFunction, typeof(object)));
					}
					arFunctions.Add(reportField);
				}
			}

			// next put the real data (that's in the XmlDocument)
			//		into the table
			// do the functions and put results in the table
			// remove all but one record from the xmldoc
			XmlNodeList xnlRecordNodes = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
			if (xnlRecordNodes == null) {
				return dt;
			}
			for(int i=0; i < xnlRecordNodes.Count; i++) {
				XmlNode node = xnlRecordNodes[i];
				if (node != null) {
					string groupByField = GenieFieldMaps.Instance.AltName(currentTextbaseName, groupBy);
					XmlNode groupNode = node.SelectSingleNode("inm:"+groupByField, nsmgr);

					if (groupNode != null && groupNode.InnerText.IndexOf("%%GroupStart") != -1) {
						//create a new row in our table
						DataRow dr = dt.NewRow();
						// The row is added before the functions are called. They receive i, the
						// index of the group's first record.
						dt.Rows.Add (dr);
						// now do the funtions
						for(int j=0; j<arFunctions.Count; j++) {
							ReportField rf = (ReportField)arFunctions[j];
							if (rf.UseFunction == null) {
								continue;
							}
							switch (rf.UseFunction.ToLower()) {
								case "totalloans":
									Functions.TotalLoans(currentTextbaseName, xnlRecordNodes, groupByField, nsmgr, i, dt);
									break;
								case "latestdate":
									Functions.LatestDate(rf.Name, currentTextbaseName, xnlRecordNodes, groupByField, nsmgr, i, dt);
									break;
								case "countdistinct":
									Functions.CountDistinct(rf.Name, currentTextbaseName, xnlRecordNodes, groupByField, nsmgr, i, dt);
									break;
								case "averageloandays":
									Functions.AverageLoanDays(currentTextbaseName, xnlRecordNodes, groupByField, nsmgr, i, dt);
									break;
								case "grandaverageloandays":
									// The grand average runs once, at record 0, which always opens
									// a group after MarkGroupInfo.
									if (i == 0) {
										Functions.GrandAverageLoanDays(currentTextbaseName, xnlRecordNodes, groupByField, nsmgr, dt);
									}
									break;
							}
						}
					}
				}
			}

			// finally, remove all but one record from the xmldoc
			for(int i=0; i < xnlRecordNodes.Count; i++) {
				XmlNode node = xnlRecordNodes[i];
				if (node != null) {
					string groupByField = GenieFieldMaps.Instance.AltName(currentTextbaseName, groupBy);
					XmlNode groupNode = node.SelectSingleNode("inm:"+groupByField, nsmgr);
					// Only records whose group field lacks %%GroupEnd are dropped. A record
					// without the group field is kept.
					if (groupNode != null && groupNode.InnerText.IndexOf("%%GroupEnd") == -1) {
						node.ParentNode.RemoveChild(node);
					}
				}
			}

			return dt;
		}

		/// <summary>
		/// ApplyFunctions
		/// </summary>
		/// <param name="searchResult">the search result - totally raw from SearchCatalog</param>
		/// <param name="TextbaseName">name of the textbase being searched</param>
		/// <param name="ReportName">resource key for this report's name, as defined in reports.config</param>
		/// <remarks>ApplyFunctions processes the raw search result by applying the following report functions:
		///		UseFunctions
		///		OneRecordPerEntry
		///  Saving this search result ( as XML document ) to a dataset will result
		///  in exactly the records that can be presented for the report.
		///  
		/// </remarks>
		public static void ApplyFunctions(XmlDocument searchResult, string TextbaseName, string ReportName, string LabelName) {
			NameTable nt = new NameTable();
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
			nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");

			XmlNodeList ndlReportFields = null;
			// Report fields take precedence over label fields. With neither, the result is left
			// unchanged.
			if (!string.IsNullOrEmpty(ReportName)) {
				ndlReportFields = ReportsConfig.Instance.GetFields(ReportName);
			}
			else if (!string.IsNullOrEmpty(LabelName)) {
				ndlReportFields = LabelsConfig.Instance.GetFields(LabelName);
			}
			if (ndlReportFields == null) {
				return;
			}
			// For each field the order is function, then AddField, then OneRecordPerEntry, so
			// split records already carry the function results.
			foreach( XmlNode node in ndlReportFields) {
				ReportField reportField = new ReportField(node, TextbaseName);
				// functions
				if (reportField.UseFunction != "") {
					switch (reportField.UseFunction.ToLower()) {
						case "firstentry":
							Functions.GetFirstEntry(searchResult, reportField, nsmgr);
							break;
						case "numberofentries":
							Functions.GetNumberOfEntries(searchResult, reportField, nsmgr);
							break;
						case "numberofwords":
							Functions.GetNumberOfWords(searchResult, reportField, nsmgr);
							break;
					}

				}
				// actions
				if (reportField.AddField != "") {
					Functions.AddField(searchResult, reportField, nsmgr);
				}
				if (reportField.OneRecordPerEntry) {
					ProcessOneRecordPerEntry(searchResult, reportField, nsmgr);
				}			
			}
		}

		/// <summary>
		/// Splits a record holding N entries of the field into N records with one entry each,
		/// placed right after the original in entry order. Example: entries a, b, c become three
		/// records otherwise identical to the original.
		/// </summary>
		public static void ProcessOneRecordPerEntry(XmlDocument searchResult, ReportField reportField, XmlNamespaceManager nsmgr) {
			try {
				XmlNodeList xnlRecordNodes = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
				XmlNode recordsetNode = searchResult.SelectSingleNode("inm:Results/inm:Recordset", nsmgr);
				for (int i=0;i<xnlRecordNodes.Count;i++) {
					XmlNode node = xnlRecordNodes[i];
					if (node != null) {
						XmlNodeList entries = node.SelectNodes("inm:" + reportField.Name, nsmgr);
						// Each clone holds a single entry, so if the loop reaches the clones it
						// leaves them unchanged.
						if (entries != null && entries.Count > 1) {
							// yes two or more entries
							for (int j=entries.Count-1;j>=1;j--) {
								// get a new clone
								XmlNode newNode = node.CloneNode(true);
								// yank all nodes except the one we want - extra or missing nodes will cause problems for indexed reports
								XmlNodeList entries2 = newNode.SelectNodes("inm:" + reportField.Name, nsmgr); 
								for (int k=0;k<entries2.Count;k++) {
									if (k != j) {
										newNode.RemoveChild(entries2[k]);
									}
								}
								// insert the new clone
								if (recordsetNode != null) {
									// Clones are made from the last entry down, and each goes
									// directly after the original. The later insert therefore
									// lands first, giving the order a, b, c.
									recordsetNode.InsertAfter(newNode, node);
								}
							}
							// yank all entries except the first one
							for (int j=1;j<entries.Count;j++) {
								// The original is trimmed only after every clone was copied from
								// it with all entries still present.
								node.RemoveChild(entries[j]);
							}
						}
					}
				}
			}
			catch (Exception ex) {
				// Any failure is rethrown with the report-function message in front. Only the
				// inner message text is kept.
				throw new Exception(ResUtil.GetString("ErrorText_ReportFunction", "OneRecordPerEntry") + " " + ex.Message);
			}
		}

		public static bool IsFirstRecordInGroup(string groupKeyName, string groupKeyValue, int dataSetIndex, System.Data.DataSet dataSet) {
			// "%%null" means no grouping, so only index 0 starts the single group.
			if (groupKeyName.ToLower() == "%%null" && dataSetIndex == 0) {
				return true;
			}else {
				if (groupKeyValue != null && groupKeyValue.IndexOf("%%GroupStart") != -1) {
					return true;
				}else {
					return false;
				}
			}
		}

		public static bool IsLastRecordInGroup(string GroupKeyName, string GroupKeyValue, int dataSetIndex, System.Data.DataSet dataSet) {
			// With "%%null", only the last row of the Record table ends the group.
			if (GroupKeyName.ToLower() == "%%null") {
				int numRows = dataSet.Tables["Record"].Rows.Count;
				if (dataSetIndex == numRows-1) {
					return true;
				}
			}else {
				if (GroupKeyValue != null && GroupKeyValue.IndexOf("%%GroupEnd") != -1) {
					return true;
				}
			}
			return false;
		}

		public static string GetFieldValue(DataGridItem container, string fieldName) {
			string rConfigFN = ReportsConfig.Instance.ReportsConfigFile;
			// Grids whose UniqueID starts with "Edit" name the edit screens config file in the
			// error instead of the reports config.
			if (container.UniqueID.StartsWith("Edit")){
				rConfigFN = EditScreensConfig.Instance.EditScreensConfigFile;
			}
			try {
				DataRowView drv = (DataRowView)container.DataItem;
				string strValue = drv[fieldName].ToString();
				return strValue;
			}
			catch {
				try {
					// A repeating field is held in a child table reached through relation
					// Record_{field}, with its value in column {field}_Column. Only the first
					// child's value is returned.
					DataView dv = ((DataRowView)container.DataItem).CreateChildView("Record_" + fieldName);
					string strValue = dv[0][fieldName + "_Column"].ToString();
					return strValue;
				}
				catch {
					string FieldName = fieldName;
					FieldName = FieldName.Replace("_at_", "@");
					string sEx = ResUtil.GetString("ConfigError_FieldNotFound", rConfigFN, FieldName); 
					Exception ex = new Exception(sEx);
					throw ex;
				}
			}
		}

		public static string GetFieldValue(DataSet dataSet, int dataSetIndex, string fieldName) {
			DataTable dt = null;
			DataRow dr = null;
			try {
				dt = dataSet.Tables["Record"];
				dr = dt.Rows[dataSetIndex];
				string strValue = dr[fieldName].ToString();
				return strValue;
			}
			catch {
				try {
					// Same fallback as the grid version. A bad index or a missing field ends in
					// the "fail get field" message.
					DataRow[] drChildren = dr.GetChildRows(dt.ChildRelations["Record_" + fieldName]);
					string strValue = drChildren[0][fieldName + "_Column"].ToString();
					return strValue;
				}
				catch {
					string msg = ResUtil.GetString("ErrorText_FailGetField", fieldName);
					throw new Exception(msg);
				}
			}
		}

		public static void CheckReportReadiness(string BriefReport, string FullReport) {
			string strMissedIDs = "";
			// Stays true while every checked report exists. Any missing report sets it to false
			// and is listed by name, separated by spaces.
			bool bReportMissed = true;

			if (FullReport != "SerialsDetail") {	// SerialsDetail always uses SerialsIssueBrief
				if (!ReportsConfig.Instance.IfReportExists(BriefReport)) {	// Brief claims it needs these formats.
					bReportMissed = false;
					strMissedIDs = BriefReport;
				}
			}
			if (FullReport != "") {
				if (!ReportsConfig.Instance.IfReportExists(FullReport)){
					bReportMissed = false;
					if (strMissedIDs != "" ){
						strMissedIDs += " ";
					}
					strMissedIDs += FullReport;
				}
			}

			if (!bReportMissed) {
				string sErr = ResUtil.GetString("ConfigError_RepNotFound", strMissedIDs, ReportsConfig.Instance.ReportsConfigFile)
					 + " " + ResUtil.GetString("ConfigError_RepNotFoundExtra");

				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(sErr));
			}
		}

		public static int DateDiff(string StartDate, string EndDate) {
			if (StartDate == "" || EndDate == ""){
				return 0;
			}

			int result;
			// Parsing uses the current culture and sits outside the try, so unparseable text
			// throws. Days round to nearest with halves to even: 36 hours gives 2 and 12 hours
			// gives 0. An end before the start is negative.
			DateTime dStart = DateTime.Parse(StartDate);
			DateTime dEnd   = DateTime.Parse(EndDate);
			try {
				TimeSpan ts = new TimeSpan(dEnd.Ticks- dStart.Ticks);
				result = Convert.ToInt32(ts.TotalDays);
			}catch {
				result = -1;
			}
			return result;
		}

		public static int GenieRound(Decimal decimalValue) {
			//rounds halves away from zero
			int sign = Math.Sign(decimalValue);
			double absValue = (double)Math.Abs(decimalValue);
			// Example: 2.5→3, -2.5→-3, 2.49→2. Results beyond the int range throw from
			// Convert.ToInt32.
			double plusAHalf = absValue + 0.5;
			double nearestInt = Math.Floor(plusAHalf);
			return Convert.ToInt32(sign * nearestInt);
		}

		public static decimal GenieCurrencyParser(string strValue) {
			// Uses the current culture's currency symbol and grouping, and accepts parentheses for
			// negatives. Example: "(1,234.50)" gives -1234.50 under a culture using ',' and '.'.
			// Invalid text throws FormatException.
			return decimal.Parse(strValue, System.Globalization.NumberStyles.Currency);
		}

		public static string SubstFields(string TextbaseName, string FieldList) {
			StringBuilder output = new StringBuilder();

			string[] list =  FieldList.Split('|');

			foreach (string field in list) {
				// Spaces become '_' before the name is mapped, and '.' in the mapped name becomes
				// '@'.
				string name = field.Trim().Replace(" ", "_");
				if (output.Length > 0) {
					output.Append("|");
				}
				
				output.Append(Global.AppConfig.AltName(TextbaseName.Trim(), name).Replace(".", "@"));
			}
			return output.ToString();
		}

		public static string SubstLabels(string currentTextbaseName, string FieldList) {
			StringBuilder output = new StringBuilder();

			string[] list =  FieldList.Split('|');

			foreach (string field in list) {
				string name = field.Trim().Replace(" ", "_");
				if (output.Length > 0) {
					output.Append("|");
				}
				
				string fieldName =  Global.AppConfig.AltLabel(currentTextbaseName.Trim(), name, Global.AppConfig.AltName(currentTextbaseName.Trim(), name));
				// Single quotes in labels are escaped as \'.
				fieldName = fieldName.Replace("'", "\\'");
				output.Append(fieldName);
			}
			return output.ToString();
		}

		#region User Cookie Methods
		/// <summary>
		/// Set User Location Cookie
		/// </summary>
		/// <param name="strCookieName">UserLocationCookie Name</param>
		/// <param name="strCookieValue">UserLocationCookie Value</param>
		public static void SetUserLocationCookie(string strCookieName, string strCookieValue){
			HttpCookie myCookie = new HttpCookie(strCookieName, strCookieValue);
			myCookie.Expires = GenieAppConfig.Instance.GetLocationCookieExpires();
			HttpContext.Current.Response.AppendCookie(myCookie);
		}
		/// <summary>
		/// Get the Value of User Location Cookie
		/// </summary>
		/// <param name="strCookieName">User Location Cookie Name</param>
		/// <returns></returns>
		public static string GetUserLocationCookie(string strCookieName) {
			string result= "";
			if(HttpContext.Current.Request.Cookies[strCookieName] != null) {
				result = HttpContext.Current.Request.Cookies[strCookieName].Value;
			}
			return result;
		}

		/// <summary>
		/// Set Catalog/PublicAccess Person Cookie
		/// </summary>
		/// <param name="strCookieName">User Location Cookie Name</param>
		/// <param name="strCookieValue">User Location Cookie Name</param>
		public static void SetPersistsCookie(string strCookieName, string strCookieValue) {
			HttpCookie myCookie = new HttpCookie(strCookieName, strCookieValue);
			myCookie.Expires = GenieAppConfig.Instance.GetPersistentCookieExpires();
			HttpContext.Current.Response.AppendCookie(myCookie);
		}

		public static void SetPersistsCookie(string strCookieName, string strCookieValue, bool bEncode) {
			string encValue;
			if (bEncode){
				encValue = HttpContext.Current.Server.UrlEncode(strCookieValue);
			}else{
				encValue = strCookieValue;
			}
			HttpCookie myCookie = new HttpCookie(strCookieName, encValue);
			myCookie.Expires = GenieAppConfig.Instance.GetPersistentCookieExpires();
			HttpContext.Current.Response.AppendCookie(myCookie);
		}

		/// <summary>
		/// Get the Value of Catalog/PublicAccess Person Cookie
		/// </summary>
		/// <param name="strCookieName">Catalog/Public Access Person </param>
		/// <returns></returns>
		public static string GetCookie(string strCookieName) {
			string result= "";
			if(HttpContext.Current.Request.Cookies[strCookieName] != null) {
				result = HttpContext.Current.Request.Cookies[strCookieName].Value;
			}
			return result;
		}

		public static string GetCookie(string strCookieName, bool bEncode) {
			string result = null;

			if(HttpContext.Current.Request.Cookies[strCookieName] != null)
			{
				if (bEncode)
				{
					// Decoded only when bEncode is set, which matches SetPersistsCookie(name,
					// value, true).
					result = HttpContext.Current.Server.UrlDecode(HttpContext.Current.Request.Cookies[strCookieName].Value);
				}else
				{					
					result = HttpContext.Current.Request.Cookies[strCookieName].Value;
				}
			}
			else
				result = "";

			return result;
		}

		#endregion

		// determine whether the item is sitting on reserve
		public static bool IsActiveReserve(string loanItemBC, string loanCatID) {
			// we will look on active reserves for either the 
			//		item on reserve that matches the item being voided on loan
			// or
			//		any title reserve that matches the title of the item on loan
			string[] projFields = new string[] {"ResID"};
			string itemBarCode = ReserveTextbase.UserResItemBC;
			string resCatID = ReserveTextbase.UserResCatID;
			string resStatus = ReserveTextbase.UserResStatus;
			string resType = ReserveTextbase.UserResType;
			ReserveTextbase reserveTextbase = new ReserveTextbase();
			// Matches an active reserve on this exact item, or an active reserve of any type other
			// than item on the same catalog record.
			string queryText = "find (%f1=active) and ((%f2=%v2 and %f3=item) or (%f4=%v4 not %f5=item))";

			queryText = queryText.Replace("%f1", "'" + resStatus + "'");
			queryText = queryText.Replace("%f2", "'" + itemBarCode + "'");
			queryText = queryText.Replace("%v2", "'" + loanItemBC + "'");
			queryText = queryText.Replace("%f3", "'" + resType + "'");
			queryText = queryText.Replace("%f4", "'" + resCatID + "'");
			queryText = queryText.Replace("%v4", "'" + loanCatID + "'");
			queryText = queryText.Replace("%f5", "'" + resType + "'");

			try {
				XmlElement resResults = reserveTextbase.QueryX(queryText, projFields, null);
				return (reserveTextbase.NumRecs(resResults) > 0);
			}
			catch (Exception ex) {
				// A failed lookup is logged and shown as an error, then reported as false, so
				// callers see "not on reserve".
				Utils.LogErrors(ex);
				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_FindReserves", ex.Message)));
				return false;
			}
		}

		/// <summary>
		/// Standard routine to send request to WPP and return XmlDocument
		/// </summary>
		/// <param name="queryParams">URI query parameters (queries, sorting, ...)</param>
		/// <returns></returns>
		public static XmlDocument WppRequest(string queryParams) {
			// Single attempt, unlike XmlWppRequest. Any network or XML error goes straight to the
			// caller.
			queryParams += "&xm=1";
			queryParams += "&xe=2";
			queryParams += "&mf=" + ResUtil.GetCultureMsgFile(true);
			string url = GenieAppConfig.Instance.GetWebApplicationHostUrl() 
				+ Keys.WppDll()
				+ "?"
				+ queryParams;

			HttpWebRequest request = 
				(HttpWebRequest)WebRequest.Create(url);

			request.Credentials = Keys.GetCredentials();
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			
			XmlDataDocument searchResult= new XmlDataDocument();
			// The whole response is parsed before Close, so the document does not depend on the
			// open connection.
			searchResult.Load(response.GetResponseStream());
			response.Close();
			return searchResult;
		}

		/// <summary>
		/// BuildXmlQueryInput:  converts HTTP GET API URI to XML POST API request
		/// </summary>
		/// <param name="textbaseName"></param>
		/// <param name="xmlURI"></param>
		/// <param name="keyFields"></param>
		/// <param name="sortFields"></param>
		/// <returns></returns>
		public static string BuildXmlQueryInput(
			string textbaseName
			,string xmlURI
			, string keyFields
			, string sortFields
			){
			if (string.IsNullOrEmpty(xmlURI)) {return "";}

			StringBuilder sb = new StringBuilder();

			sb.Append("<?xml version=\"1.0\" ?>\r\n");
			sb.Append("<Query SOAPFormat='Y' xmlns=\"http://www.evdanix.com/webpublisher/query\">\r\n");
			sb.Append("<AC>QUERY</AC>\r\n");
			sb.Append("<TN>" + textbaseName + "</TN>\r\n");
			// The query sits in CDATA, so its quotes, '<' and '>' need no XML escaping.
			sb.Append(@"<QY><![CDATA[" + BuildXmlQueryString(xmlURI) 
				+ "]]></QY>\r\n");
			// keyFields and sortFields are ready-made XML fragments, such as those from
			// CollectSummaryReportKeyFields and CollectSummaryReportSortFields, and are appended
			// unchanged.
			if (keyFields != string.Empty) {
				sb.Append(keyFields);
			}
			sb.Append(@"<MR>" + 0 + "</MR>\r\n");
			string mf = ResUtil.GetCultureMsgFile(false);
			// MF is sent only when a culture message file is known.
			if (!string.IsNullOrEmpty(mf)) {
				sb.Append(@"<MF>" + mf + "</MF>\r\n");
			}
			if (sortFields != string.Empty) {
				sb.Append(sortFields);
			}
			sb.Append("</Query>\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// BuildXmlQueryString
		/// </summary>
		/// <param name="xmlURI">All the GET params to be converted to XML QBE</param>
		/// <returns>a WPP acceptable XML QBE string</returns>
		/// <remarks>
		/// Parses the GET params and constructs and XML QBE string.
		/// GET params ( with optional BNF *):
		/// QY = free text search for all fields in the textbase
		/// QI# = Field Identifier - can be anything
		///		* QF# = free text to find in the field (for all QF# with value, combine with | metachar )
		///		* QB# = before field # ( cases: find qi0 >= 5, or: find qi1 contains somename, and: find qi2 = 1)
		///		* QP# = after field# ( cases: find qf0 >= 5, or: find qf1 contains somename, and: find qf2 = 1)
		///		* QQ# = Do not use logical precedence rules. Terms are processed from left to right as in TS to TQA.
		/// </remarks>
		private static string BuildXmlQueryString(string xmlURI) {
			// parse all the URI params
			// rewrite the query in strict XML QBE
			// return the resulting XML document
			if (string.IsNullOrEmpty(xmlURI)) {return "";}
			// Going by the code, each QI# value is the search term and QF# lists the fields it is
			// searched in, separated by '|'. QB# is the join word placed before term # (AND when
			// absent). Terms follow the order GetQueryList returns. Example: QI0=smith,
			// QF0=Author|Title, QI1=cat, QF1=Subject, QB1=OR gives Find ((('Author' / 'Title') ct
			// smith) OR (('Subject') ct cat)).
			string outStr = "";
			QueryCollection qc = new QueryCollection(xmlURI);

			ParamPair ppSS = qc.GetParamPair("SS");
			bool searchShortcut = false;
			// SS=1 turns on shortcut rewriting of every term by strAddRelations.
			if (ppSS != null && ppSS.PValue == "1") {
				searchShortcut = true;
			}
			ParamPair ppQY = qc.GetParamPair("QY");
			// A QY parameter wins outright. Its value is returned as the whole query and every
			// QI/QF/QB pair is ignored.
			if (ppQY == null) {
				// no free text search
				//just walk QI fields pairs and build a query based on the params
				ArrayList qlist = qc.GetQueryList();
				foreach (ParamPair pp in qlist) {
					string paramKey = pp.PName.ToUpper();

					string boolConj="AND";
					int iQI = paramKey.IndexOf("QI");
					// A QI with an empty value adds nothing, not even its join word.
					if (iQI != -1 && pp.PValue != string.Empty) {
						//we've found a query field identifer ( 'QI' )  with value

						string strNum = paramKey.Substring(iQI+2);

						// check for a QB
						ParamPair ppQB = qc.GetParamPair("QB" + strNum);
						if (ppQB != null) {
							boolConj = ppQB.PValue;
						}
						// build the QBE query
						if (outStr != string.Empty) {
							outStr = outStr + " " + boolConj; 
						}
						else {
							// When the first term's join word is NOT, the query opens with
							// "(Findall NOT " instead of "Find (". The ")" added after the loop
							// closes whichever one was opened.
							if (boolConj.ToLower()=="not") {
								outStr = "(Findall NOT ";
							}
						}

						ParamPair ppQF = qc.GetParamPair("QF" + strNum);
						if (ppQF != null) {
							//should be something in the field
							string strQFValue = HttpContext.Current.Server.UrlDecode(ppQF.PValue);
							string[] listQFValues = strQFValue.Split('|');	//handle multiple selections
							for(int i=0; i<listQFValues.Length; i++) {
								if (outStr != string.Empty) {
									outStr = outStr + " " + "";
								}
								else {
									outStr = "Find (";
								}
								if (i == 0) {
									outStr = outStr + "((";		//parens needed around all.
								}
								else {
									outStr = outStr + "/ ";		//no parens needed around rest, '/' is the reason
								}
								if (listQFValues[i].IndexOf("@") != -1) {
									//should get the lang suffix (qslang in some documentation)
									//we expect the following format of QFvalue@lang
									string strSubValue = listQFValues[i].Substring(0, listQFValues[i].IndexOf("@"));
									string strSubLang = listQFValues[i].Substring(listQFValues[i].IndexOf("@")+1);
									outStr = outStr + @"'" + strSubValue + "'" + @"@" + @"'" + strSubLang + "'" + "";
								}
								else {
									outStr = outStr + @"'" + listQFValues[i] + "'" + "";
								}
								//need to check if this is the last of the split -- close the parens if so
								if (i == listQFValues.Length - 1) {
									// The field group closes only after the last listed field, so
									// all fields of one QI share a single comparison joined by
									// '/'.
									outStr = outStr + ")";

									string pValue = HttpContext.Current.Server.UrlDecode(pp.PValue.Trim());
									if (searchShortcut) {
										pValue = strAddRelations(pValue);
									}
									// Keywords inside the term are quoted before the term is
									// appended, so a term such as "cats and dogs" is not read as
									// two clauses.
									pValue = Utils.QuoteSpecialWords(pValue);
									pValue = pValue.Replace("\u00A0", "_");	//sneaky uses non-breaking space instead of underscore to get by wpp.

									// A term that already starts with <, = or > supplies its own
									// comparison. Anything else gets " ct ". Example: >=5 gives ')
									// >=5' and smith gives ') ct smith'.
									switch (pValue[0]) {
									case '<':
									case '=':
									case '>':
										outStr = outStr + " " + pValue;
										break;
									default:
										outStr = outStr + " ct ";
										outStr = outStr + pValue;
										break;
									}
									//restore any plus signs
									outStr = outStr.Replace("+", @"%2B");
									// The '+' replacement just above runs over everything built so
									// far, so every literal '+' in the query reaches the server as
									// "%2B".
									outStr = outStr + @")";	//close the field grouping
								}
							}
						}
					} //we're still in the check for qi# exists
				}
				// Closes the opening "Find (" or "(Findall NOT ". When no QI had a value, the
				// result stays empty.
				if (outStr != string.Empty) {
					outStr = outStr + @")";	//close the "Find" statement
				}
			}
			else {
				outStr = ppQY.PValue;
			}

			return outStr;
		}
		/// <summary>
		/// Wraps the query keywords findall, getdeferred, get, and, or, not and ct in double quotes
		/// so they are searched as words. Leading characters that are not letters or digits, such
		/// as "&gt;= ", are kept as the head. If a quote appears before the first letter or digit,
		/// the text is returned unchanged.
		/// </summary>
		public static string QuoteSpecialWords(string sArg)  {
			int i=0;
			char c;
			for (;i<sArg.Length;i++)  {
				c = sArg[i];
				if (c=='"' || c=='\'')  {
					return sArg;
				}
				if (Char.IsLetter(c) || Char.IsDigit(c))  {
					break;
				}
			}

			if (i>sArg.Length)  {
				return sArg;
			}
			string sHead = sArg.Substring(0,i);
			// The tail is lowercased for matching, so a changed result comes back lowercased. When
			// nothing was quoted, the check at the end returns the original casing. Example: Cats
			// AND Dogs gives cats "and" dogs.
			string sTail = sArg.Substring(i).ToLower();
			string[] sAary = new string[] { "findall", "getdeferred", "get", "and", "or", "not", "ct" };

			foreach (string s in sAary)  {
				if (sTail.CompareTo(s)==0)  {
					sTail = "\"" + sTail + "\"";
					break;
				}
				if (sTail.StartsWith(s + " "))  {
					sTail = "\"" + s + "\"" + sTail.Substring(s.Length);
				}
				if (sTail.EndsWith(" " + s))  {
					sTail = sTail.Substring(0,sTail.Length-s.Length) + "\"" + s + "\"";
				}
				// Only keywords with spaces on both sides match here, so a word that merely
				// contains one, such as "order", is left alone.
				sTail = sTail.Replace(" " + s + " "," \"" + s + "\" ");
			}
			sTail = sHead + sTail;
			if (sTail == sArg.ToLower())  {
				return sArg;
			}
			return sTail;
		}

		/// <summary>
		/// Rewrites a shortcut search phrase into query syntax. Outside quotes, words are joined
		/// with " &amp; ", a space followed by "-" becomes " ! ", " OR " becomes " / " and ':'
		/// stays an operator. A quoted phrase stays one term. Example, with no configured stop
		/// words among the words: cat dog OR "big fish" -eel gives cat &amp; dog / "big fish" !
		/// eel.
		/// </summary>
		private static string strAddRelations(string pSrc) {
			/*
				Rules for 'AND'
				Embedded in a text string will be replaced with ~&~.
				This tilde will be removed after all the ~&~ are in place.

				Rule #0
					'-' preceded and followed by a space ==> '~!~' (exclude)
				Rule #1
					Space enclosed by quotes goes to ~
				Rule #2
					Leading space by run of 4 tildes
				Rule #3
					Trailing space is removed
				Rule #4
					Embedded space becomes tilde followed by run of tildes
					' ' ==> ~&~
				Rule #5
					Remove tilde
				Rule #6
					OR is changed into /



				Rules for finds with leading stop words

				|the |of |an |a	(before yard?)
				Rule #1
					|the | |of | |a | |an | ==> | |
			*/

			string s = pSrc.Trim();
			string sStopWords = GenieAppConfig.Instance.GetStopWords();
			string[] sAryStop = sStopWords.Split(' ');
			// Padding ':' with spaces makes it a token of its own. The later " : " replacement
			// then restores a bare ':' instead of joining it with " & ". Example: title:cat ends
			// as title : cat.
			s = s.Replace(":"," : ");

			bool qts = false;
			char ThisC = '\0', LastC='\0', QuoteC='\0';
			int i=0, j=s.Length;
			for (;i<j;i++)  {
				ThisC = s[i];
				// The opening quote character is remembered, so an apostrophe inside a
				// double-quoted phrase (or the reverse) does not end the phrase.
				if (ThisC=='\'' || ThisC=='\"')  {
					if (qts)  {
						if (ThisC == QuoteC)  {
							qts = false;
							QuoteC = '\0';
						}
					}
					else {
						qts = true;
						QuoteC = ThisC;
					}
				}
				else if (qts)  {
					if (ThisC==' ')  {
						// A space inside quotes becomes '~'. That way it survives the word-joining
						// step and turns back into a space at the end, so a quoted phrase is never
						// split by " & ".
						s = s.Substring(0,i) + '~' + s.Substring(i+1);
						ThisC = '~';
					}
				}
				else {
					switch (ThisC)  {
						case '&':
						case '/':
						case '!':
							// Outside quotes, a typed '&', '/' or '!' is blanked to a space, so
							// operators in the result come only from the rules applied after the
							// loop.
							s = s.Substring(0,i) + " " + s.Substring(i+1);
							ThisC = ' ';
							break;
						default:
							// Proximity terms such as w3 or p12 between spaces are fenced with '~'
							// in place of those spaces. Example: cat w3 dog comes out as cat w3
							// dog rather than cat & w3 & dog. The bound on i leaves room for at
							// least one digit and a following space.
							if (LastC==' ' && i<(j-2))  {
								if (ThisC=='p' || ThisC=='P' || ThisC=='w' || ThisC=='W')  {
									if (Char.IsNumber(s[i+1]))  {
										int i2 = i+1;
										for (;i2<j && Char.IsNumber(s[i2]);i2++);
										if (i2>(i+1) && i2<j && s[i2]==' ')  {
											s = s.Substring(0,i-1) + "~" + s.Substring(i,i2-i) + "~" + s.Substring(i2+1);
											i = i2;
											ThisC = '~';
										}
										break;
									}
								}
							}

							// At the start of a word, a configured stop word followed by a space
							// or the end of the text is cut out, ignoring case. A text that is
							// nothing but that stop word is kept, so the search never becomes
							// empty.
							if (i==0 || LastC==' ')  {
								foreach (string sStop in sAryStop)  {
									int sL = sStop.Length;
									if (s.IndexOf(sStop,i,StringComparison.CurrentCultureIgnoreCase)==i)  {
										if (i+sL==s.Length || s[i+sL]==' ')  {
											if (s.Length<=sL)  {
												break;
											}
											s = s.Remove(i,sL);
											j = s.Length;
											ThisC = ' ';
											break;
										}
									}
								}
							}
							break;
					}
				}
				LastC = ThisC;
			}
			s = s.Trim();
			// Collapses runs of spaces left by blanking and stop-word removal, so each gap yields
			// exactly one " & ". Repeats until the length stops changing.
			do  {
				j = s.Length;
				s = s.Replace("  "," ");
			}  while (j!=s.Length);
			// These three replacements must come before the general space replacement. Otherwise
			// the spaces around "-", "OR" and ":" would already have become " & ".
			s = s.Replace(" -","~!~");
			s = s.Replace(" OR ","~/~");
			s = s.Replace(" : ","~:~");
			s = s.Replace(" ","~&~");
			// Every '~' (phrase spaces, proximity fences and the operator markers just added)
			// becomes a plain space.
			s = s.Replace("~"," ");
			return s.ToString();
		}

		public static string CollectSummaryReportKeyFields(string textbaseName, string reportName) {
			StringBuilder sb = new StringBuilder();
			Hashtable unique = new Hashtable();

			// Output order is the ID first, then undotted fields, then dotted fields, then cart
			// fields. The Hashtable keeps each name once. Example: <KeyFields>,
			// <KeyField>CatID</KeyField>, ..., </KeyFields>, each on its own line.
			string textbaseID = Utils.GetTextbaseID(textbaseName);
			XmlNodeList fieldNodes = ReportsConfig.Instance.GetFields(reportName);
			sb.Append("<KeyFields>\r\n");

			// textbase ID
			sb.Append(string.Format("<KeyField>{0}</KeyField>\r\n", textbaseID));
			unique.Add(textbaseID, "");

			// report fields
			foreach (XmlNode node in fieldNodes) {
				ReportField rf = new ReportField(node, textbaseName);
				if (!rf.HasDot()) {
					string key = rf.Name;
					if (key == "") {
						// invalid entry causes control's "SchemaMissing" message
						continue;
					}
					if (unique[key] == null) {
						unique.Add(key, "");
						sb.Append(string.Format("<KeyField>{0}</KeyField>\r\n", key));
					}
				}
			}
			foreach (XmlNode node in fieldNodes) {
				ReportField rf = new ReportField(node, textbaseName);
				if (rf.HasDot()) {
					string key = rf.Name;
					if (key == "") {
						// invalid entry causes control's "SchemaMissing" message
						continue;
					}
					if (unique[key] == null) {
						unique.Add(key, "");
						sb.Append(string.Format("<KeyField>{0}</KeyField>\r\n", key));
					}
				}
			}


            //Components --added so we can have the fields we need for cart components.
			if (reportName == "InfoCartBrief" ||reportName == "OpacCartBrief"){
				string cfgType = "Opac";
				string[] cfgTypes = new string[] {"Request", "EmailText", "EmailLink", "DownloadCsv", "DownloadXml"};
				// InfoCartBrief reads the Library cart settings, and OpacCartBrief reads the Opac
				// ones.
				if (reportName == "InfoCartBrief") {
					cfgType = "Library";
				}
				foreach (string type in cfgTypes){
					string[] cartFields = GenieAppConfig.Instance.GetCartFields(cfgType, type);
					if (cartFields != null) {
						foreach (string fld in cartFields){
							string key = GenieFieldMaps.Instance.AltName(textbaseName, fld);
							if (unique[key] == null) {
								sb.Append(string.Format("<KeyField>{0}</KeyField>\r\n", key));
								unique.Add(key, "");
							}
						}
					}
				}
			}
			sb.Append("</KeyFields>\r\n");
			return sb.ToString();
		}

		public static string CollectSummaryReportSortFields(string textbaseName, string reportName) {
			/*
			 * Collects any sorting parameters for the IMAP url
			 * always returns a root node, though it may be empty
			 */
			string sortMethod = ReportsConfig.Instance.GetReportAttribute(reportName, "SortMethod");
			// An unset SortMethod means "textbase". Only "specify" (any case) lists fields, and
			// other methods give an empty SortFields element.
			if (sortMethod == string.Empty) {
				sortMethod = "textbase";
			}
			// The line break inside the opening tag is whitespace within the tag, which XML
			// allows.
			string sortFields = "<SortFields sort=\"" + sortMethod + "\"\r\n>";
			// one node for each field when sortMethod is "specify"
			if (sortMethod.ToLower() == "specify") {
				string sort = ReportsConfig.Instance.GetReportAttribute(reportName, "SortBy");
				if (sort != string.Empty) {
					string[] ids = sort.Split('|');
					foreach(string id in ids) {
						// each result here will have just a single field
						if (id != string.Empty) {
							string field = GenieFieldMaps.Instance.AltName(textbaseName, id);
							string sortType = ReportsConfig.Instance.GetFieldAttribute(reportName, textbaseName, field, "SortType");
							if (sortType == string.Empty) {
								sortType = "sort";
							}
							string reverse = ReportsConfig.Instance.GetFieldAttribute(reportName, textbaseName, field, "Reverse");
							// be flexible with "y" and "n"
							if (reverse == string.Empty || reverse.ToLower() == "false") {
								// Any Reverse value other than empty or "false" counts as y.
								// Example output: <SortField type="sort"
								// reverse="y">CatTitle</SortField>.
								reverse = "n";
							}else {
								reverse = "y";
							}
							sortFields += 
								string.Format(@"<SortField type=""{0}"" reverse=""{1}"">{2}</SortField>" + "\r\n"
								,sortType
								,reverse
								,field);
						}
					}
				}
			}
			sortFields += "</SortFields>\r\n";
			return sortFields;
		}

		/// <summary>
		/// XmlWppRequest:  a routine for POSTing search requests to WPP
		/// </summary>
		/// <returns>XmlDocument: the response from WPP SOAP as System.Xml.Document</returns>
		/// <param name="queryParams">string: the XML query string.</param>
		public static XmlDocument XmlWppRequest(string queryParams) {
			// converting to bytes here to prevent unnecesary repeetition
			byte[] outBytes= System.Text.Encoding.GetEncoding("UTF-8").GetBytes(queryParams);
			// The body is encoded to UTF-8 once and reused. There are up to maxTries (5) attempts
			// with nWait (250 ms) after each failure, so a total failure adds 1250 ms of sleep.
			// Every failure is logged with its attempt number, and after the fifth the last
			// error's message is thrown.
			int tries = 0;
			// This placeholder never surfaces, since at least one attempt runs and each failure
			// replaces it.
			Exception lastEx = new Exception("success");
			while (tries < maxTries) {
				try {
					string url = GenieAppConfig.Instance.GetWebApplicationHostUrl() 
						+ Keys.WppDll()
						+ "?";
					HttpWebRequest request =
						(HttpWebRequest)WebRequest.Create(url);

					request.Credentials = Keys.GetCredentials();
					request.Method = "POST";
					request.ContentType = "text/xml";
					request.ContentLength = outBytes.Length;
					Stream outStream = request.GetRequestStream();
					outStream.Write(outBytes, 0, outBytes.Length);
					outStream.Close();
					// now get the response from WPP and return to caller
					HttpWebResponse response = (HttpWebResponse)request.GetResponse();
					XmlDataDocument searchResult= new XmlDataDocument();
					searchResult.Load(response.GetResponseStream());
					response.Close();
					return searchResult;
				}
				catch (Exception ex) {
					++tries;
					//Log original error and its filter
					lastEx = ex;	// remain open, there possibly could be another error in two or so tries
					Utils.LogErrors(new Exception(string.Format("WPP attempt: {0}",tries), lastEx));
					Thread.Sleep(nWait);
				}
			}
			throw new Exception("XmlWppRequest, " + lastEx.Message);
		}

		
		public static string GetQueryScreenNameSessionKey(string textbaseName) {
			if (textbaseName.ToLower() == BorrowerTextbase.TextbaseName.ToLower()) {
				return "BorrowerQueryScreen";
			}
			else if (textbaseName.ToLower() == LoanTextbase.TextbaseName.ToLower()) {
				return "LoansQueryScreen";
			}
			else if (textbaseName.ToLower() == SerialTextbase.TextbaseName.ToLower()) {
				return "SerialsQueryScreen";
			}
			else if (textbaseName.ToLower() == SupplierTextbase.TextbaseName.ToLower()) {
				return "SuppliersQueryScreen";
			}
			else if (textbaseName.ToLower() == ILLTextbase.TextbaseName.ToLower()) {
				return "ILLQueryScreen"; 
			}
			else if (textbaseName.ToLower() == ILLenderTextbase.TextbaseName.ToLower()) {
				return "ILLenderQueryScreen"; 
			}
			else if (textbaseName.ToLower() == ItemTextbase.TextbaseName.ToLower()) {
				return "ItemsQueryScreen"; 
			}
			else if (textbaseName.ToLower() == OrderTextbase.TextbaseName.ToLower()) {
				return "OrdersQueryScreen"; 
			}
			else if (textbaseName.ToLower() == CatalogTextbase.TextbaseName.ToLower()) {
				return "CatalogQueryScreen"; 
			}
			else if (textbaseName.ToLower() == "Opac".ToLower()) {
				return "OpacQueryScreen"; 
			}
			else if (textbaseName.ToLower() == "OpacItems".ToLower()) {
				return "OpacItemsQueryScreen"; 
			}
			else if (textbaseName.ToLower() == "OpacLoans".ToLower()) {
				return "OpacLoansQueryScreen"; 
			}else {
				return ""; 
			}

		}

		public static string GetQueryScreenName(string textbaseName) {
			//returns the query screen used on the previous search
			// We need to know where we came from so that when we
			// go back to the search screen we append the
			// correct targets for the get and ft params on url
			string qsn = "";
			// Returns "" when the search screen stored nothing for this textbase, or when the
			// textbase has no key.
			if (HttpContext.Current.Session[GetQueryScreenNameSessionKey(textbaseName)] != null) {
				qsn = HttpContext.Current.Session[GetQueryScreenNameSessionKey(textbaseName)].ToString();
			}
			return qsn;
		}

		public static Hashtable ParseSelectedItems(string IDs) {
			// Example: "A:1|A:2|A:2|B" gives A→{1, 2} and B→null. The split is at the first ':',
			// so a value may contain ':', and repeated values are ignored. A key first seen
			// without ':' keeps null, and later values for it are dropped.
			string[] items = IDs.Split("|".ToCharArray());
			Hashtable newItems = new Hashtable();
			foreach (string s in items) {
				int iPos = s.IndexOf(":");
				if (iPos != -1) {
					string itemKey = s.Substring(0, iPos);
					string itemValue = s.Substring(iPos+1, s.Length-iPos-1);
					if (newItems.ContainsKey(itemKey) == false) {
						Hashtable nh = new Hashtable();
						try {
							nh.Add(itemValue, "");
						}
						catch {}
						newItems.Add(itemKey, nh);
					}else {
						Hashtable exHT = (Hashtable)newItems[itemKey];
						try {
							if (exHT != null) {
								exHT.Add(itemValue, "");
							}
						}
						catch {}
					}
				}else {
					if (newItems.ContainsKey(s) == false) {
						newItems.Add(s,null);
					}
				}
			}
			return newItems;
		}

		/// <summary>
		/// A relative value is joined to the application's physical path, and the result always
		/// ends with '\'. Example: Docs gives {app}\Docs\, and \\srv\share gives \\srv\share\.
		/// </summary>
		public string GetFolder(string key) {
			string path = GenieAppConfig.Instance.GetValue(key);
			bool isUNC = false;
			if (path.StartsWith(@"\\")){	// Network Share
				isUNC = true;
			}
			if (!isUNC){
				string absolutePath = HttpContext.Current.Request.PhysicalApplicationPath;
				if (!absolutePath.EndsWith(@"\")){
					absolutePath = absolutePath + @"\";
				}
				path = absolutePath + path;
			}

			if( !path.EndsWith(@"\")) {
				path = path + @"\";
			}
			return path;
		}

		public static int GetNumber(string s) {
			try {
				// Non-numeric text, overflow, zero and negative numbers all give 0. Example:
				// "7"→7, "-3"→0, "x"→0.
				int number = int.Parse(s);
				if (Single.IsNaN(number)) {
					return 0;
				}
				if (number > 0) {
					return number;
				}
				return 0;
			}
			catch { return 0; }
		}
	} // end of class
} // end of namespace
