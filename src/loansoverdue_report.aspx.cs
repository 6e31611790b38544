/*
 * Runs a saved loans query against the web application's query endpoint and reshapes the XML reply
 * with a stylesheet that is extended at runtime. It loads the result into a DataSet whose schema
 * is also extended at runtime, and shows the records in a checkbox grid. On postback, the checkbox
 * states are copied into a "__checked" column, and a filtered view of the checked rows is kept in
 * session. The Go button walks the checked rows, groups consecutive rows that share a borrower
 * name, and sends one HTML overdue email per group. Print builds a LoanID query from the checked
 * rows and redirects to the batch print page. The session keys "TextbaseData" and
 * "CheckedTextbaseData" carry the data between requests, so DoQuery must run on the first load
 * before any grid postback can work.
 */
namespace Evdanix.Genie {
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Xsl;
	using System.Data.OleDb;
	using System.Net;
	using System.Xml.Serialization;

	public class loansoverdue_report : System.Web.UI.Page {
		/// <summary>
		/// These hold the "_at_" forms of the field names from GetFieldName. They are recomputed on
		/// every load and match the column names created by SetSchema.
		/// </summary>
		protected string UserLoanDate;
		protected string UserDueDate;
		protected string UserBorrName;
		protected string UserEmail;
		protected string UserTitle;
		/// <summary>
		/// Holds the borrower name whose email table EmailItems is building. SendEmail reads it to
		/// name the borrower in its error messages.
		/// </summary>
		protected string CurrentBorrower;
		/// <summary>
		/// The recipient SendEmail uses. It is set when a new borrower run starts in EmailItems.
		/// </summary>
		protected string CurrentBorrowerEmail = "";
		private string LoansTextbaseName = Evdanix.Genie.Components.LoanTextbase.TextbaseName;
		/// <summary>
		/// Collects per-borrower failure messages, joined with "&lt;br /&gt;", and shows them under
		/// the summary after sending.
		/// </summary>
		private string EmailStatusMessage;
		/// <summary>
		/// Counted up when a borrower's table is started and counted down by each failed send, so
		/// it ends as the number of borrowers actually emailed.
		/// </summary>
		private int NumBorrowers;

		/// <summary>
		/// Built from the extended schema in DoQuery, and taken back from session on postback.
		/// </summary>
		protected DataSet TextbaseData;
		/// <summary>
		/// The Record table's default view after the "__checked='True'" filter is applied.
		/// </summary>
		protected DataView CheckedTextbaseData;
		/// <summary>
		/// Hidden field that carries the query text across posts. When it is empty, DoQuery falls
		/// back to the session search string.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden QueryStringCtrl;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Panel CheckboxPanel;
		protected System.Web.UI.WebControls.Button SelectAllButton;
		protected System.Web.UI.WebControls.Button ClearAllButton;
		protected System.Web.UI.WebControls.Button GoButton;
		protected System.Web.UI.WebControls.Label UpdateLabel;
		protected System.Web.UI.WebControls.Panel UpdatePanel;
		protected System.Web.UI.WebControls.Label SummaryStatus;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.HyperLink HyperLink1;
		protected System.Web.UI.WebControls.Button PrintButton;
		protected System.Web.UI.WebControls.DataGrid CheckboxformGrid;
		protected System.Web.UI.WebControls.Label lblPageHeader;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.TextbaseData = new DataSet();
			((System.ComponentModel.ISupportInitialize)(this.TextbaseData)).BeginInit();
			// 
			// TextbaseData
			// 
			this.TextbaseData.DataSetName = "NewDataSet";
			this.TextbaseData.Locale = new System.Globalization.CultureInfo("en-US");
			this.SelectAllButton.Click += new System.EventHandler(this.SelectAllButton_Click);
			this.ClearAllButton.Click += new System.EventHandler(this.ClearAllButton_Click);
			this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
			this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.TextbaseData)).EndInit();
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e) {
			HyperLink1.Text = Utilities.ResUtil.GetString("LabelText_LoanSearch");

			// When a query screen is configured for the loans textbase, the link is pointed at it.
			// If the link has no query string, the parameter is appended; otherwise the existing
			// parameters are rebuilt with QueryScreen replaced.
			if (Utilities.Utils.GetQueryScreenName(LoansTextbaseName) != null)
			{
				int sept = HyperLink1.NavigateUrl.IndexOf('?');
				if (sept == -1)
				{
					HyperLink1.NavigateUrl += "?QueryScreen=" + Utilities.Utils.GetQueryScreenName(LoansTextbaseName);
				}
				else
				{
					// Despite its name, this keeps the text after the '?'. For example,
					// "search.aspx?a=1" gives "a=1", and the link is cut back to "search.aspx?" so
					// the rebuilt parameters can be appended.
					string leftside = HyperLink1.NavigateUrl.Remove(0, sept + 1);
					HyperLink1.NavigateUrl = HyperLink1.NavigateUrl.Substring(0, sept + 1);

					Utilities.QueryCollection qc = new Utilities.QueryCollection(leftside);

					qc.ReplaceParamVal("QueryScreen", Utilities.Utils.GetQueryScreenName(LoansTextbaseName));

					HyperLink1.NavigateUrl += qc.ToString();
				}
			}


			// A statistics request replaces the link completely, discarding any QueryScreen set
			// above.
			if (Request["Type"] != null && Request["Type"].ToLower() == "statistics")
			{
				HyperLink1.NavigateUrl = "statistics_report.aspx";
				HyperLink1.Text = Utilities.ResUtil.GetString("BreadCrumb_Statistics");
			}
			
			// Response.Redirect(string) ends the response, so nothing below runs for a user
			// without search rights.
			if (!Utilities.Keys.CanSearch(LoansTextbaseName))
			{
				Response.Redirect("access_denied.aspx");
			}

			UserLoanDate = GetFieldName("LoanDateLoaned", true);
			UserDueDate = GetFieldName("LoanDateDue", true);
			UserBorrName = GetFieldName("BorrName.LoanBorrID", true);
			UserEmail = GetFieldName("BorrEmail.LoanBorrID", true);
			UserTitle = GetFieldName("CatTitle.LoanCatID", true);

			if (!IsPostBack) {
				// first time only: perform a query to populate the dataview
				DoQuery();
			} else {
				// A grid postback must arrive before checkbox states are read. Rows are matched to
				// Record rows by position, so the grid must list the records in table order.
				if (CheckboxPanel.Visible) {
					TextbaseData = (DataSet) Session["TextbaseData"];

					int CheckboxRow = 0;
					// Only Item and AlternatingItem rows advance the index, so header and footer
					// rows do not shift the mapping.
					foreach (DataGridItem myItem in CheckboxformGrid.Items) {
						if ((myItem.ItemType == System.Web.UI.WebControls.ListItemType.Item) ||
							(myItem.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)) {

							bool status = ((System.Web.UI.WebControls.CheckBox) myItem.FindControl("CheckBox2")).Checked;
							// The value is stored as the text "True" or "False", which is what the
							// row filter below compares against.
							TextbaseData.Tables["Record"].Rows[CheckboxRow++]["__checked"] = status.ToString();
						}
					}

					// after setting __checked column to true/false in the dataset's table,
					// apply filter to dataset; it returns entries where __checked is true (checkbox checked)
					TextbaseData.DefaultViewManager.DataViewSettings["Record"].RowFilter = "__checked='True'";

					CheckedTextbaseData = TextbaseData.Tables["Record"].DefaultView;

					// save dataset and dataview in session variables
					Session["TextbaseData"] = TextbaseData;
					Session["CheckedTextbaseData"] = CheckedTextbaseData;
				}
			}

			lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + PageTitle;
			// Reports the total of Record rows, not just the checked ones.
			SummaryStatus.Text = Utilities.ResUtil.GetString("LabelText_RecordsFound", TextbaseData.Tables["Record"].Rows.Count);
		}

		protected static string PageTitle {
			get { return Utilities.ResUtil.GetString("PageTitle_LoansOverdue"); }
		}


		/// <summary>
		/// Splits a "field.link" name. For example, "BorrName.LoanBorrID" takes its field name from
		/// the borrower textbase and its link name from the loans textbase, joined by "_at_" or by
		/// "." depending on SubstDot. Any link other than LoanBorrID is resolved against the
		/// catalog textbase. A name with no dot, or with a dot at position 0, is resolved as a
		/// plain loans field.
		/// </summary>
		public string GetFieldName(string OriginalName, bool SubstDot)
		{
			int sep = OriginalName.IndexOf(".");
			if (sep > 0)
			{
				string field = OriginalName.Substring(0, sep);
				string textbase = OriginalName.Substring(sep + 1);
				string type;
				if (textbase == "LoanBorrID")
				{
					type = Evdanix.Genie.Components.BorrowerTextbase.TextbaseName;
				}
				else
				{
					type = Evdanix.Genie.Components.CatalogTextbase.TextbaseName;
				}
				if (SubstDot)
				{
					return Global.AppConfig.AltName(type, field) + "_at_" + Global.AppConfig.AltName(LoansTextbaseName, textbase);
				}
				else
				{
					// The dotted form is the element name in the raw query reply, which
					// BuildTransform matches on.
					return Global.AppConfig.AltName(type, field) + "." + Global.AppConfig.AltName(LoansTextbaseName, textbase);
					// need to use "." version for creating transform
				}
			}
			else
				return Global.AppConfig.AltName(LoansTextbaseName, OriginalName);
		}

		/// <summary>
		/// Loads the base schema and appends one element to the node found by taking the first
		/// child of the first child of the Record element. Each element is named from GetFieldName
		/// and marked 0..unbounded. The DataSet maps each repeating simple element to a child table
		/// with a "&lt;name&gt;_Column" column and a "Record_&lt;name&gt;" relation, which
		/// GetFieldValue relies on. If Record is not found, the schema is loaded unchanged.
		/// </summary>
		private void SetSchema()
		{
			XmlDocument mySchemaDoc = new XmlDocument();
			mySchemaDoc.Load(Server.MapPath("loansoverdue_report.xsd"));

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(mySchemaDoc.NameTable);
			nsmgr.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
			nsmgr.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");

			XmlNode root = mySchemaDoc.SelectSingleNode("//xs:element[@name='Record']", nsmgr);
			if (root != null)
			{
				root = root.FirstChild.FirstChild;

				string[] names = {"LoanItemID", 
									 "LoanCatID", 
									 "LoanBorrID", 
									 "LoanDateLoaned", 
									 "LoanTerm", 
									 "LoanDateDue", 
									 "LoanIfPermanent", 
									 "BorrName.LoanBorrID", 
									 "BorrEmail.LoanBorrID", 
									 "CatTitle.LoanCatID", 
									 "LoanItemBC"};
				foreach(string OriginalName in names) {
					XmlElement nodeNew = mySchemaDoc.CreateElement("xs", "element", "http://www.w3.org/2001/XMLSchema");
					nodeNew.SetAttribute("name", GetFieldName(OriginalName, true));
					nodeNew.SetAttribute("minOccurs", "0");
					nodeNew.SetAttribute("maxOccurs", "unbounded");
					root.AppendChild(nodeNew);
				}
			}

			MemoryStream m = new MemoryStream();
			mySchemaDoc.Save(m);
			// The stream must be rewound after saving, or ReadXmlSchema would start at its end.
			m.Position = 0;

			TextbaseData.ReadXmlSchema(m);
			m.Close();
		}

		/// <summary>
		/// Appends one template per linked field to FixLinked.xsl. Each template matches the dotted
		/// element, such as inm:BorrName.LoanBorrID, and writes its text into an element with the
		/// "_at_" name, so that linked values land in the columns created by SetSchema.
		/// </summary>
		private XmlDocument BuildTransform()
		{
			XmlDocument myRulesDoc = new XmlDocument();
			myRulesDoc.Load(Server.MapPath("FixLinked.xsl"));

			XmlNamespaceManager nsmgr = new XmlNamespaceManager(myRulesDoc.NameTable);
			nsmgr.AddNamespace("xs", "http://www.w3.org/1999/XSL/Transform");
			nsmgr.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");

			XmlNode root = myRulesDoc.SelectSingleNode("xs:stylesheet", nsmgr);

			string[] names = {"BorrName.LoanBorrID", "BorrEmail.LoanBorrID", "CatTitle.LoanCatID"};
			foreach(string OriginalName in names) {
				string MatchName = GetFieldName(OriginalName, false);
				string ElementName = GetFieldName(OriginalName, true);

				XmlElement nodeNew = myRulesDoc.CreateElement("xs", "template", "http://www.w3.org/1999/XSL/Transform");
				nodeNew.SetAttribute("match", "inm:" + MatchName);
				XmlNode t = root.AppendChild(nodeNew);
				nodeNew = myRulesDoc.CreateElement("xs", "element", "http://www.w3.org/1999/XSL/Transform");
				nodeNew.SetAttribute("name", "inm:" + ElementName);
				t = t.AppendChild(nodeNew);
				nodeNew = myRulesDoc.CreateElement("xs", "value-of", "http://www.w3.org/1999/XSL/Transform");
				nodeNew.SetAttribute("select", ".");
				t.AppendChild(nodeNew);
			}

			return myRulesDoc;
		}
		
		/// <summary>
		/// Reset clears both the data and the schema, so SetSchema has to run before anything is
		/// loaded. With no query in the hidden field or in session, the method returns with empty
		/// tables, and nothing is saved to session or bound.
		/// </summary>
		private void DoQuery()
		{
			TextbaseData.Reset();
			SetSchema();

			// check query string for query
			string query;
			if (QueryStringCtrl.Value == "") {
				query = (string)Session["LoansSearchString"];
				if (string.IsNullOrEmpty(query)) {
					return;
				} else {
					QueryStringCtrl.Value = query;
				}
			} else {
				query = QueryStringCtrl.Value;
			}

			// The query text is appended raw after '?' to the host URL and the endpoint name.
			string QueryString =  Utilities.GenieAppConfig.Instance.GetWebApplicationHostUrl() 
								+ Utilities.Keys.WppDll()
								+ "?" 
								+ query;

			HttpWebRequest wreq = (HttpWebRequest) HttpWebRequest.Create(QueryString);
			wreq.Credentials = Utilities.Keys.GetCredentials();
			HttpWebResponse wresp = (HttpWebResponse) wreq.GetResponse();		
			
			XmlDocument inputXML = new XmlDocument();
			// A null resolver keeps the loader from fetching any external resources the reply
			// refers to.
			inputXML.XmlResolver = null;
			inputXML.Load(wresp.GetResponseStream());
			wresp.Close();

			XslCompiledTransform myXslTransform = new XslCompiledTransform();
			myXslTransform.Load(BuildTransform());

			StringBuilder sb = new StringBuilder();
			StringWriter swriter = new StringWriter(sb);

			myXslTransform.Transform(inputXML, null, swriter);

			// The transformed text is turned into UTF-16 bytes so that it can be streamed into an
			// XmlDataDocument bound to TextbaseData. Loading it fills the dataset's tables.
			byte[] byteArray = Encoding.Unicode.GetBytes(sb.ToString().ToCharArray());
	
			XmlDataDocument xmldataDocument = new XmlDataDocument(TextbaseData);
			xmldataDocument.Load(new MemoryStream(byteArray));

			// is it an error message?
			if (TextbaseData.Tables["Error"].Rows.Count > 0) {
				// Rows in the Error table mark a failed query. The third item of the first row is
				// taken as the message text.
				SummaryStatus.Visible = true;
				SummaryStatus.Text = Utilities.ResUtil.GetString("ErrorText_Query") + " " + TextbaseData.Tables["Error"].Rows[0].ItemArray[2];
				SummaryStatus.CssClass = "edit_error";
			}
			
			// Save the DataSet in Session
			Session["TextbaseData"] = TextbaseData;
			// Binds the whole page, including the checkbox grid, to the newly filled dataset.
			DataBind();
		}

		/// <summary>
		/// Sets every data row's checkbox to DoCheck and leaves header and footer rows alone.
		/// </summary>
		private void ResetAll(bool DoCheck) {
			foreach (DataGridItem myItem in CheckboxformGrid.Items) {
				if ((myItem.ItemType == System.Web.UI.WebControls.ListItemType.Item) ||
					(myItem.ItemType == System.Web.UI.WebControls.ListItemType.AlternatingItem)) {
					((System.Web.UI.WebControls.CheckBox) myItem.FindControl("CheckBox2")).Checked = DoCheck;
				}
			}
		}

		private void SelectAllButton_Click(object sender, System.EventArgs e) {
			ResetAll(true);
		}

		private void ClearAllButton_Click(object sender, System.EventArgs e) {
			ResetAll(false);
		}

		private void GoButton_Click(object sender, System.EventArgs e) {
			EmailItems();
		}

		/// <summary>
		/// Reads a field's values through the child relation built by SetSchema. Non-empty values
		/// are joined with "; " and '&lt;' is escaped. For example, children "Smith", "", "Jones"
		/// give "Smith; Jones", or only "Smith" when OneValue is true.
		/// </summary>
		private string GetFieldValue(DataRowView dataRow, string Tbfield, bool OneValue)
		{
			string DBField = GetFieldName(Tbfield, true);
			DataView children = dataRow.CreateChildView("Record_" + DBField);

			bool first = true;
			StringBuilder sb = new StringBuilder();
			foreach (DataRowView childRow in children) {
				if ((string)childRow[DBField + "_Column"] != "")
				{
					if (!first)
						sb.Append("; ");
					sb.Append(((string)childRow[DBField + "_Column"]).Replace("<", "&lt;"));
					first = false;
					if (OneValue)
						break;
				}
			}
			return sb.ToString();
		}

		private void DoEmailCell(StringBuilder sb, DataRowView dataRow, string Tbfield)
		{
			sb.Append("<td  valign='top'>");
			sb.Append(GetFieldValue(dataRow, Tbfield, false));
			sb.Append("</td>");
		}

		/// <summary>
		/// Checks, in order, that rows are checked, a mail server is set, and the library address
		/// is present and valid. Each failing check stops with an error label before anything is
		/// sent. The "MyReservedName" start value makes the first checked row open a new borrower
		/// run.
		/// </summary>
		private void EmailItems () {
			CurrentBorrower = "MyReservedName";
			EmailStatusMessage = "";
			NumBorrowers = 0;

			if (CheckedTextbaseData.Count == 0) {
				UpdateLabel.Text = Utilities.ResUtil.GetString("LabelText_CheckItem");
				UpdateLabel.CssClass = "edit_error";
				return;
			}
			
			if (Global.AppConfig.GetValue("MailServer") == "") {
				UpdateLabel.Text = Utilities.ResUtil.GetString("ErrorText_EmailNoServer");
				UpdateLabel.CssClass = "edit_error";
				return;
			}
			if (Global.AppConfig.GetValue("LibraryEmail") == "") {
				UpdateLabel.Text = Utilities.ResUtil.GetString("ErrorText_EmailAddrLibMissing");
				UpdateLabel.CssClass = "edit_error";
				return;
			}
			if (!Utilities.EmailUtil.ValidateEmailAddress(Global.AppConfig.GetValue("LibraryEmail"))) {
				UpdateLabel.Text = Utilities.ResUtil.GetString("ErrorText_EmailAddrLibInvalid", Global.AppConfig.GetValue("LibraryEmail"));
				UpdateLabel.CssClass = "edit_error";
				return;
			}
			
			// Takes the view saved by the postback branch of Page_Load, so the loop sees the
			// filtered rows.
			CheckedTextbaseData = (DataView)Session["CheckedTextbaseData"];

			int NumItems = 0;
			int SumItems = 0;
			StringBuilder TitleTable = new StringBuilder();

			// A borrower change is detected only against the previous row. Rows are therefore
			// grouped by consecutive runs, and the order of the view decides which rows share an
			// email.
			foreach (DataRowView dataRow in CheckedTextbaseData) {
				string BorrName = GetFieldValue(dataRow, "BorrName.LoanBorrID", true);
				string CatID = GetFieldValue(dataRow, "LoanCatID", true);
				string ItemBC = GetFieldValue(dataRow, "LoanItemBC", true);
				if (BorrName != CurrentBorrower) {
					// Sends the previous borrower's table before starting a new one. On the first
					// change, the table is empty and SendEmail returns true without sending.
					if (SendEmail(TitleTable.ToString())) {
						SumItems += NumItems;
					}
					TitleTable.Remove(0, TitleTable.Length);

					NumItems = 0;
					CurrentBorrowerEmail = GetFieldValue(dataRow, "BorrEmail.LoanBorrID", false);
					// A row with no name or email is reported by its barcode and skipped.
					// CurrentBorrower is not updated, so each following row of that borrower is
					// reported and skipped as well.
					if ((BorrName == "") || (CurrentBorrowerEmail == "")) {
						if (EmailStatusMessage.Length > 0)
							EmailStatusMessage += "<br />";
						EmailStatusMessage += Utilities.ResUtil.GetString("ErrorText_EmailNoBorrInfo", ItemBC);
						continue;
					}

					TitleTable.Append("<table cellpadding=\"3\" style=\"font-size: 10pt; color: #404040; font-family: Verdana\">\r\n");
					TitleTable.Append("<tr><td></td><td valign='top'><u>");
					TitleTable.Append(Utilities.ResUtil.GetString("HeaderText_Title"));
					TitleTable.Append("</u></td><td width='90'><u>");
					TitleTable.Append(Utilities.ResUtil.GetString("HeaderText_LoanDate"));
					TitleTable.Append("</u></td><td width='90'><u>");
					TitleTable.Append(Utilities.ResUtil.GetString("HeaderText_LoanDueDate"));
					TitleTable.Append("</u></td>\r\n</tr>\r\n");
					CurrentBorrower = BorrName;
					NumBorrowers++;
				}
				// The first column holds a red asterisk when the item is an active reserve.
				TitleTable.Append("<tr><td valign='top' style=\"color: red\">");
				if (Utilities.Utils.IsActiveReserve(ItemBC, CatID))
				{
					TitleTable.Append("*");
				}
				TitleTable.Append("</td>");
				DoEmailCell(TitleTable, dataRow, "CatTitle.LoanCatID");
				DoEmailCell(TitleTable, dataRow, "LoanDateLoaned");
				DoEmailCell(TitleTable, dataRow, "LoanDateDue");
				TitleTable.Append("</tr>\r\n<tr></tr>\r\n");

				NumItems++;
			}

			// Flushes the last borrower's table, which the loop only sends when it sees a change.
			if (SendEmail(TitleTable.ToString())) {
				SumItems += NumItems;
			}

			UpdateLabel.CssClass = "edit_success";
			// SumItems counts only the items in emails that were sent successfully.
			UpdateLabel.Text = Utilities.ResUtil.GetString("StatusText_OverduesSent", SumItems, NumBorrowers.ToString());
			if (EmailStatusMessage.Length > 0) {
				UpdateLabel.Text += "<br />" + EmailStatusMessage;
				UpdateLabel.CssClass = "edit_error";
			}
			
			CheckboxPanel.Visible = true;
		}

		/// <summary>
		/// Uses CurrentBorrower and CurrentBorrowerEmail, so EmailItems calls it before moving
		/// those fields to the next borrower. An empty table counts as success. Each failure adds a
		/// message and undoes the NumBorrowers increment made when the table was started.
		/// </summary>
		private bool SendEmail(string TitleTable) {
			// prep message
			string Subject = Utilities.ResUtil.GetString("LabelText_OverdueNotice");

			string HTMLPath = Utilities.ResUtil.GetActiveTemplate("OverdueEmailBatch.htm");
			string FromName = Global.AppConfig.GetValue("LibraryEmail");
			string To = CurrentBorrowerEmail;

			if (TitleTable == "")
				return true;
			
			if (To == "") {
				if (EmailStatusMessage.Length > 0)
					EmailStatusMessage += "<br />";
				EmailStatusMessage += Utilities.ResUtil.GetString("ErrorText_EmailAddrMissing", CurrentBorrower);
				NumBorrowers--;
				return false;
			}
				
			// read shell email message
			Encoding encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
			StreamReader SR = new StreamReader(HTMLPath, encoding);
			string contents = SR.ReadToEnd(); 
			SR.Close();
			
			// substitute tokens
			contents = contents.Replace("[Title]", TitleTable + "</table>");

			contents = contents.Replace("[LibraryName]", Global.AppConfig.GetValue("LibraryName"));
			contents = contents.Replace("[E-mail]", Global.AppConfig.GetValue("LibraryEmail"));
			contents = contents.Replace("[Address]", Global.AppConfig.GetValue("Address").Replace("\r\n", "<br />"));
			contents = contents.Replace("[Telephone]", Global.AppConfig.GetValue("Telephone"));
			contents = contents.Replace("[WebSite]", Global.AppConfig.GetValue("WebSite").Replace("\r\n", "<br />"));

			// validate e-mail
			
			if (!Utilities.EmailUtil.ValidateEmailAddress(To)) {
				if (EmailStatusMessage.Length > 0)
					EmailStatusMessage += "<br />";
				EmailStatusMessage += Utilities.ResUtil.GetString("ErrorText_EmailSendAddrInvalid", CurrentBorrower, To);
				NumBorrowers--;
				return false;
			}

			// And, drumroll ... send the email!
			string SMTPError = Utilities.EmailUtil.SendEmail(To, FromName, To, Subject, contents, null);
			if (SMTPError != "") {
				if (EmailStatusMessage.Length > 0)
					EmailStatusMessage += "<br />";
				EmailStatusMessage = EmailStatusMessage + SMTPError;
				NumBorrowers--;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Joins the checked LoanIDs with " / ", for example "find LoanID=12 / 15". The result is
		/// URL-encoded into a report query for the LoanOverdueNotice report.
		/// </summary>
		private void PrintButton_Click(object sender, System.EventArgs e) {
			if (CheckedTextbaseData.Count == 0) {
				UpdateLabel.Text = Utilities.ResUtil.GetString("LabelText_CheckItem");
				UpdateLabel.CssClass = "edit_error";
				return;
			}
			
			
			CheckedTextbaseData = (DataView)Session["CheckedTextbaseData"];

			// build query of checked values
			string QueryString;
			
			StringBuilder sb1 = new StringBuilder("find LoanID=");
			bool first = true;
			foreach (DataRowView dataRow in CheckedTextbaseData) {
				if (!first)
					sb1.Append(" / ");
				sb1.Append(dataRow["LoanID"]);
				first = false;
			}
			QueryString = sb1.ToString();

			QueryString = "&AC=QBE_QUERY&QY=" + HttpContext.Current.Server.UrlEncode(QueryString) + "&TN=" + LoansTextbaseName + "&RF=LoanOverdueNotice&BG=ffffff&FG=000000";
			QueryString = QueryString + "&XM=1&XE=2&MF=" + Utilities.ResUtil.GetCultureMsgFile(true);
		
			// The batch print page receives the query through session rather than through its URL.
			Session["LoanOverdueNoticeQuery"] = QueryString;

			string destination = "batch_print.aspx?TextbaseName=" + LoansTextbaseName + "&ReportName=LoanOverdueNotice&SessionID=LoanOverDueNoticeQuery";
			Response.Redirect(destination);
		}
	}
}
