/*
 * Runs a loan checkout screen: Page_Load binds a generic edit screen to the loan textbase, wires
 * its command events, and makes the borrower, item and loan-term fields post back on change.
 * Hidden shadow textboxes keep the text last looked up, so that on a postback only a changed
 * borrower or item list triggers a new lookup. Lookups go through DoWebQuery, which fetches XML
 * over HTTP and can rename linked fields with an XSL built on the fly. CheckOut_Command validates
 * the form, then for each barcode checks in any open loan, creates a new loan and closes matching
 * reserves. Each of these steps appends its errors to one errReport string passed by ref. PageUse,
 * taken from the "Use" parameter, decides whether the remember-me cookie is used and whether the
 * form is cleared after a clean checkout.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Xml;
using System.IO;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Evdanix.Genie
{
	public class Opac_Checkout : System.Web.UI.Page
	{
        /// <summary>
        /// Field initializers run when the page object is built, before Page_Load. This link text
        /// goes into the records-added message after checkout.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(LoanTextbase.TextbaseName);
        /// <summary>
        /// Item heading text, inserted into the "searching" activity label that CreateLoan reports
        /// when a step fails.
        /// </summary>
        private string itemHeading = GenieFieldMaps.Instance.Heading(ItemTextbase.TextbaseName);
        /// <summary>
        /// Reserve heading text, used in the activity label for reserve-update errors in
        /// ClearReserves.
        /// </summary>
        private string reserveHeading = GenieFieldMaps.Instance.Heading(ReserveTextbase.TextbaseName);
        /// <summary>
        /// PutEntries splits only on the first character ('\r'). The '\n' that follows stays at the
        /// start of the next entry and is removed by Trim.
        /// </summary>
        private string EditViewSeparator = "\r\n";
        /// <summary>
        /// A leading bullet on an entry is removed by PutEntries, so "*A1" and "A1" name the same
        /// barcode.
        /// </summary>
        private string EditViewBullet = "*";
        /// <summary>
        /// Defaults to "public" when no "Use" parameter is given. Public use disables the
        /// remember-me cookie and clears the form after a successful checkout.
        /// </summary>
        private string PageUse = "public";
        /// <summary>
        /// Startup script that focuses the element whose id replaces REQUEST_LASTFOCUS. The
        /// one-millisecond timeout lets the page finish rendering first, and the try/catch ignores
        /// an id with no matching element.
        /// </summary>
        private string SCRIPT_DOFOCUS = @"window.setTimeout('DoFocus()', 1);
          function DoFocus()
          {
              try {
                  document.getElementById('REQUEST_LASTFOCUS').focus();
              } catch (ex) {}
          }";
        /// <summary>
        /// Created anew on every request. CheckinPrevious and CreateLoan both call ClearDocument on
        /// it before building a record, so each update or add carries only the current record.
        /// </summary>
        private LoanTextbase loanTextbase;
        /// <summary>
        /// The borrower, items and term controls are looked up from EditScreenControl1 in
        /// Page_Load. Handlers use borrower and itemsLoaned without null checks.
        /// </summary>
        private TextBox borrower;
        private Label itemsFeedback;
        private Label borrowerInfo;
        private TextBox itemsLoaned;
        private DropDownList loanTerm;

        /// <summary>
        /// Dynamically created hidden boxes that hold the borrower text and item list as they were
        /// at the last lookup.
        /// </summary>
        protected TextBox borrowerShadow;
        protected TextBox itemShadow;
        protected EditScreenControl EditScreenControl1;
        /// <summary>
        /// Read from the page setting. When it is true, the focus-tracking attributes and the focus
        /// script are skipped.
        /// </summary>
        private Boolean bMaintainScrollback;

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent only attaches Page_Load to the Load event.
		/// </summary>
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
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{   
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Step order matters: culture first, then screen setup, then the control lookups that need
		/// the screen, then the shadows, DataBind, and last the lookups that compare against the
		/// shadows.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            // Language driven by calling application
            if (!String.IsNullOrEmpty(Request.Params["Language"]))
            {
                string sLanguage = Request.Params["Language"];
                if (sLanguage != String.Empty)
                {
                    // Storing the language in session keeps it for later requests that arrive
                    // without the Language parameter.
                    Session["GenieLanguage"] = sLanguage;
                    ResUtil.SetCulture(sLanguage);
                }
            }

            // Init Controls
            loanTextbase = new LoanTextbase();

			// Every later step uses controls built by SetScreenData. If it fails, the error is
			// logged and shown, and Page_Load returns early.
			try
			{
				// Builds the screen for the loan textbase under the screen name "opac_checkout",
				// with delete permission taken from Keys.CanDelete.
				EditScreenControl1.SetScreenData(LoanTextbase.TextbaseName, "opac_checkout", "", Keys.CanDelete(LoanTextbase.TextbaseName), false);
				// These handlers must be attached on every request, because the edit screen raises
				// its command events later in the same postback.
				EditScreenControl1.OnCheckOut += new CommandEventHandler(CheckOut_Command);
				EditScreenControl1.OnReset += new CommandEventHandler(Reset_Command);
				EditScreenControl1.OnViewItems += new CommandEventHandler(ViewItems_Command);
				EditScreenControl1.OnViewBorrower += new CommandEventHandler(ViewBorrower_Command);
                EditScreenControl1.OnRememberMe += new CommandEventHandler(RememberMe_Command);
			}
			catch (Exception ex)
			{
                Utils.LogErrors(ex);
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ex.Message));
				return;
			}
			
			// Use is no longer a session variable: determine via query string var
			if (!String.IsNullOrEmpty(Request.Params["Use"]))
				PageUse = Request.Params["Use"].ToLower();

            // Don't allow remember me on public interface
            LinkButton remember = (LinkButton)EditScreenControl1.FindControl("rememberme");
            // The link is hidden whatever PageUse is.
            if (remember != null)
            {
                remember.Visible = false;
            }

            // is the MaintainScrollPositionOnPostBack turned on?  if so, we *don't* want to do the Focus() things below.
            bMaintainScrollback = this.Page.MaintainScrollPositionOnPostBack;

            #region initialization
			// AutoPostBack on the term list makes each change run LoanTerm_Changed on the server,
			// which rewrites the due date.
			loanTerm = EditScreenControl1.GetDropDownList(LoanTextbase.UserLoanTerm);
            if (loanTerm != null)
			{
				loanTerm.AutoPostBack = true;
				loanTerm.SelectedIndexChanged += new System.EventHandler(this.LoanTerm_Changed);
                EditFieldInterface term = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanTerm);
                loanTerm.Attributes.Add("title", ResUtil.GetString("ButtonText_Select") + " " + term.BoxLabel);
			}
			
			// initialize breadcrumb
			EditScreenControl1.ShowBreadCrumbSection(false);

			// initialize
			EditFieldInterface loanDateLoaned = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateLoaned);
			// The loan date is reset to today on every request, so LoanTerm_Changed always parses
			// a date produced by GetToday.
			if (loanDateLoaned != null)
                loanDateLoaned.Text = GenieAppConfig.Instance.GetToday();
			
			// The borrower and item boxes post back when their text changes. On blur they also
			// call the client-side checkStatus function.
			borrower = EditScreenControl1.GetTextBox(LoanTextbase.UserLoanBorrID);
			borrower.AutoPostBack = true;
			borrower.TextChanged += new System.EventHandler(this.Borrower_Changed);
			borrower.Attributes.Add("onblur", "checkStatus()");
			borrowerInfo = EditScreenControl1.GetLabel("borrowerinfo");
			
			itemsLoaned = EditScreenControl1.GetTextBox(LoanTextbase.UserLoanItemBC);
			itemsLoaned.AutoPostBack = true;
			itemsLoaned.TextChanged += new System.EventHandler(this.itemsLoaned_TextChanged);
			itemsLoaned.Attributes.Add("onblur", "checkStatus()");
			itemsFeedback = EditScreenControl1.GetLabel("itemsfeedback");
			
			// First request only: clear both feedback labels and attach the term table. The list
			// is filled later by DataBind.
			if (!IsPostBack)
			{
				if (itemsFeedback != null)
					itemsFeedback.Text = "";
				if (borrowerInfo != null)
					borrowerInfo.Text = "";
				if (loanTerm != null)
				{
					// if we can have zero terms, map then map zero to blank
					DataTable dt = GenieAppConfig.Instance.GetLoanTermMap(true);
					if (dt != null)
					{
						loanTerm.DataSource = dt;
						loanTerm.DataValueField = dt.Columns[0].ToString();
						loanTerm.DataTextField = dt.Columns[1].ToString();
					}
				}
				EditScreenControl1.AssignPersistentDataToUI();

                if (!bMaintainScrollback)
                {
                    // if MaintainScrollBack is not set, then do the 'Focus' stuff below.
                    HookOnFocus(this.Page);
                }

			}

            // Runs on every request. The posted __LASTFOCUS id is JavaScript-encoded before it
            // goes into the script, so focus returns to the control the user last entered.
            if (!bMaintainScrollback)
            {
                // if MaintainScrollBack is not set, then do the 'Focus' stuff below
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "ScriptDoFocus", SCRIPT_DOFOCUS.Replace("REQUEST_LASTFOCUS", HttpUtility.JavaScriptStringEncode(Request["__LASTFOCUS"])), true);
            }

			// create hidden variables to track changes on Borrower and Item Code
			borrowerShadow = new TextBox();
            // The shadow id is the real textbox id plus "_shadow". It is hidden by CSS and set to
            // multiline so the line breaks in a multi-item list survive the round trip.
            borrowerShadow.ID = borrower.ID + "_shadow";
			borrowerShadow.Attributes.Add("style","display:none");
			borrowerShadow.TextMode = TextBoxMode.MultiLine;
			// Adding the box to EditScreenControl1 puts it under that container's naming prefix,
			// which the form keys below depend on.
			EditScreenControl1.Controls.Add(borrowerShadow);
			
			itemShadow = new TextBox();
            itemShadow.ID = itemsLoaned.ID + "_shadow";
			itemShadow.Attributes.Add("style","display:none");
			itemShadow.TextMode = TextBoxMode.MultiLine;
			EditScreenControl1.Controls.Add(itemShadow);

			if (IsPostBack)
			{
                // The form keys are written out in full. They match only while the textboxes are
                // txtLoanBorrID and txtLoanItemBC inside EditScreenControl1.
                borrowerShadow.Text = Request.Form.Get("EditScreenControl1$txtLoanBorrID_shadow");
                itemShadow.Text = Request.Form.Get("EditScreenControl1$txtLoanItemBC_shadow");
			}

			// Binds the loan-term list to the DataSource set above on the first request.
			DataBind();
			#endregion

            if (!IsPostBack)
            {
                // Fills in the due date for the term selected first. The borrower box is then
                // filled from the remember-me cookie, which is always empty on public use.
                LoanTerm_Changed(sender, e);
                if (borrower != null)
                {
                    borrower.Text = GetRememberMe();
                    // Fire ShowBorrowerInfo
                    if (borrower.Text != "")
                        ShowBorrowerInfo();
                    else
                        SetFocus(borrower);
                }
            }
            else
            {   // Update item info if changed
                // A lookup runs only when the text differs from its shadow. For example, if the
                // shadow holds "B42" and the box now holds "B57", the borrower is looked up again
                // and ShowBorrowerInfo sets the shadow to "B57".
                if ((borrowerShadow != null) && (borrower.Text != borrowerShadow.Text))
                    ShowBorrowerInfo();
                if ((itemShadow != null) && (itemsLoaned.Text != itemShadow.Text))
                    ShowItemInfo();
                // Command handlers run after Page_Load and may call SetFocus again. The last call
                // decides which control gets focus.
                SetFocus(borrower);
            }
		}

		/// <summary>
		/// Walks the control tree depth first. Each TextBox, DropDownList, ListBox and Button gets
		/// an onfocus attribute that writes its element id into the __LASTFOCUS field, which the
		/// focus script reads on the next postback.
		/// </summary>
		private static void HookOnFocus(System.Web.UI.Control CurrentControl)
		{
			//checks if control is one of TextBox, DropDownList, ListBox or Button
            if ((CurrentControl as TextBox != null) || (CurrentControl as DropDownList != null) || (CurrentControl as ListBox != null) || (CurrentControl as Button != null))
				(CurrentControl as WebControl).Attributes.Add("onfocus", "try{document.getElementById('__LASTFOCUS').value=this.id} catch(e) {}");
			// check if this control has controls - if so call recursively
			// to get inside lower level
			if (CurrentControl.HasControls())
			{
				foreach(System.Web.UI.Control subCtl in CurrentControl.Controls)
				{
					HookOnFocus(subCtl);
				}
			}
		}


		#region Edit Events and Methods
        /// <summary>
        /// A blank item list clears the feedback. Any other text triggers a full item lookup.
        /// </summary>
        public void itemsLoaned_TextChanged(object sender, EventArgs e)
        {
            if (itemsLoaned.Text.Trim() == "")
            {
                itemsFeedback.Text = "";
                return;
            }
            ShowItemInfo();
        }

        /// <summary>
        /// A lone "*" counts as empty, because it is only the bullet character. After a lookup,
        /// focus moves on to the loan term.
        /// </summary>
        public void ViewItems_Command(object sender, CommandEventArgs e)
        {
            if (itemsLoaned.Text.Trim() == "" || itemsLoaned.Text.Trim() == "*")
            {
                itemsFeedback.Text = "<ul style=\"margin-left:25px;\"><li>" + ResUtil.GetString("ErrorText_ItemsNone") + "</li></ul>";
                return;
            }
            ShowItemInfo();
            SetFocus(loanTerm);
        }

        /// <summary>
        /// Builds an HTML list with one entry per non-blank barcode, using one web query per
        /// barcode. For example, "A1\r\n*B2" becomes two queries and two list items. The shadow is
        /// set first, so the next postback does not repeat the lookup.
        /// </summary>
        public void ShowItemInfo()
        {
            if (itemsFeedback == null)
                return;
            if (itemShadow != null)
                itemShadow.Text = itemsLoaned.Text;
            if (itemsLoaned.Text.Trim() != "")
            {
                itemsFeedback.Text = "<ul style=\"margin-left:25px;\">";
                foreach (string next in PutEntries(itemsLoaned.Text.Trim()))
                {
                    string barcode = next.Trim();
                    if (barcode != "")
                    {
                        try
                        {
                            // Asking for the linked title makes DoWebQuery run the rename
                            // transform, which outputs the title as a "_at_" element.
                            string[] fieldsToGet = new string[1];
                            fieldsToGet[0] = "CatTitle.ItemCatID";
                            // Apostrophes become spaces so that the barcode cannot close the
                            // quoted value in the query.
                            XmlDocument xmlItemDoc = DoWebQuery(ItemTextbase.TextbaseName, "find '" + ItemTextbase.UserItemBarCode + "' = '" + barcode.Replace("'", " ") + "'", "ItemTable", fieldsToGet);

                            itemsFeedback.Text += "<li>";
                            // The element name is the title field, "_at_" and the item catalog-ID
                            // field, the same form that GetFieldName produces with SubstDot set to
                            // true.
                            XmlNodeList itemTitleNodes = xmlItemDoc.GetElementsByTagName(CatalogTextbase.UserCatTitle + "_at_" + ItemTextbase.UserItemCatID, GenieTextbase.StrNamespaceQuery);
                            if (itemTitleNodes.Count > 0)
                            {
                                string title = itemTitleNodes[0].InnerText;
                                if (title == "")
                                    itemsFeedback.Text += ResUtil.GetString("ErrorText_TitleNone", barcode);
                                else
                                    itemsFeedback.Text += title;
                            }
                            else
                                itemsFeedback.Text += ResUtil.GetString("ErrorText_NotFound", barcode);

                            // The list is reused for the loan-policy element. A non-empty policy
                            // is appended after " <= ".
                            itemTitleNodes = xmlItemDoc.GetElementsByTagName(ItemTextbase.UserItemLoanPolicy, GenieTextbase.StrNamespaceQuery);
                            if (itemTitleNodes.Count > 0)
                            {
                                if (itemTitleNodes[0].InnerText != "")
                                    itemsFeedback.Text += " <= " + itemTitleNodes[0].InnerText;
                            }

                            // done for this item
                            itemsFeedback.Text += "</li>";
                        }
                        catch (Exception err)
                        {
                            // check for no records
                            if (err.Message.IndexOf("No records found") >= 0)
                                itemsFeedback.Text += "<li>" + ResUtil.GetString("ErrorText_NotFound", barcode) + "</li>";
                            else
                            {
                                Utils.LogErrors(err);
                                itemsFeedback.Text += "<li>" + ResUtil.GetString("ErrorText_Error", err.Message) + "</li>";
                            }
                        }
                    }
                }
                itemsFeedback.Text += "</ul>";
            }
        }

		public void Borrower_TextChanged(object sender, EventArgs e)
		{
			// A blank borrower clears the info label without running a query.
			if (borrower.Text.Trim() == "")
			{
				borrowerInfo.Text = "";
				return;
			}
			ShowBorrowerInfo();
		}

		/// <summary>
		/// Shows a "no borrower" message instead of querying when the box is blank. After a lookup,
		/// focus moves to the item list.
		/// </summary>
		protected void ViewBorrower_Command(object sender, CommandEventArgs e)
		{
			if (borrower.Text.Trim() == "")
			{
                borrowerInfo.Text = "<ul style=\"margin-left:25px;\"><li>" + ResUtil.GetString("ErrorText_BorrowerNone") + "</li></ul>";
				return;
			}
			ShowBorrowerInfo();
			SetFocus(itemsLoaned);
		}
		#endregion
		#region General Methods
		/// <summary>
		/// Searches the borrower name and number fields for the typed text, with '=' and
		/// apostrophes turned into spaces. No record gives the no-match text and more than one
		/// gives the multiple-match text. Exactly one gives the name, then " [number]" and "
		/// (privileges)" when those are non-empty.
		/// </summary>
		protected void ShowBorrowerInfo()
		{
			if (borrowerInfo == null)
				return;
			
			borrowerInfo.Text = "<ul style=\"margin-left:25px;\"><li>";
			if (borrowerShadow != null)
				borrowerShadow.Text = borrower.Text;

			string strQuery = "find '" + BorrowerTextbase.UserBorrName + "' / '" +
                                BorrowerTextbase.UserBorrNumber + "'='" + borrower.Text.Replace("=", " ").Replace("'", " ") + "'";
			// No report name and no secondary fields are passed, so the raw XML is read without
			// the transform.
			XmlDocument xmlDoc = DoWebQuery(BorrowerTextbase.TextbaseName, strQuery, "", null);
			
			XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
			if (nodeList.Count == 0)
			{
                borrowerInfo.Text += ResUtil.GetString("ErrorText_BorrowerNoMatch") + "</li></ul>";
                return;
			}

			if (nodeList.Count > 1)
			{
                borrowerInfo.Text += ResUtil.GetString("ErrorText_BorrowerMultiple") + " " + ResUtil.GetString("LabelText_BorrowerMoreInfo") + "</li></ul>";
				return;
			}
			
			string sBorrName = xmlDoc.GetElementsByTagName(BorrowerTextbase.UserBorrName, GenieTextbase.StrNamespaceQuery)[0].InnerText;
			string sBorrPriv = xmlDoc.GetElementsByTagName(BorrowerTextbase.UserBorrPrivileges, GenieTextbase.StrNamespaceQuery)[0].InnerText;
			string sBorrNumber = xmlDoc.GetElementsByTagName(BorrowerTextbase.UserBorrNumber, GenieTextbase.StrNamespaceQuery)[0].InnerText;
			
			borrowerInfo.Text += sBorrName;
			if (sBorrNumber != "")
			{
                borrowerInfo.Text += " [" + sBorrNumber + "]";
			}
            if (sBorrPriv != "")
            {
                borrowerInfo.Text += " (<i>" + ResUtil.GetString("LabelText_BorrowerPrivileges", sBorrPriv) + "</i>)";
            }
            borrowerInfo.Text += "</li></ul>";
		}

		/// <summary>
		/// Lists active reserves for the entered items. The barcodes are joined into an OR
		/// argument, for example "'A1' / = 'B2'", and their catalog IDs are fetched through
		/// GetCatIDs. The reserve query matches item-type reserves on the barcode and other reserve
		/// types on the catalog ID.
		/// </summary>
		protected void ViewReserves_Command(object sender, CommandEventArgs e)
		{
			// are any items active in the holdings area
			if (itemsFeedback == null) 
				return;
			
			itemsFeedback.Text = "";
            if (itemsLoaned.Text.Trim() == "")
            {
                itemsFeedback.Text = ResUtil.GetString("ErrorText_ItemsNone");
                return;
            }

			// Build search argument
			string qualifier =  ResUtil.GetString("HeaderText_ReservesActive");
			// Borrower name and catalog title are linked fields, so the transform renames them
			// into "_at_" elements that can be read per record.
			string[] fieldsToGet = new string[2];
			fieldsToGet[0] = "BorrName.ResBorrID";
            fieldsToGet[1] = "CatTitle.ResCatID";

			string[] items = PutEntries(itemsLoaned.Text);
			string SearchArg = "";
			foreach (string item in items)
			{
				if (item.Trim() != "")
				{
					if (SearchArg != "")
					{
						// Each barcode after the first is joined with " / = ". The apostrophes in
						// a barcode are replaced so the quoting stays intact.
						SearchArg += " / = ";
					}
					SearchArg += "'" + item.Replace("'", " ") + "'";
				}
			}
			if (SearchArg == "")
			{
                itemsFeedback.Text = ResUtil.GetString("ErrorText_ItemsNone");
				return;
			}

			string SearchArgCatIDs = GetCatIDs(SearchArg);
			
			/* find ('Reserve status'=active) and
			   (('Reserve type'=item and 'Reserve item barcode'=%v3) or ('Reserve catalog ID'=%v4 not 'Reserve type'=item)) */
			string search = "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item))";
			search = search.Replace("%f1", ReserveTextbase.UserResStatus);
			search = search.Replace("%f2", ReserveTextbase.UserResType);
			search = search.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", SearchArg);
			search = search.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", SearchArgCatIDs);
			search = search.Replace("%f5", ReserveTextbase.UserResType);

			XmlDocument xmlReserveDoc = DoWebQuery(ReserveTextbase.TextbaseName, search, "ReservesTable", fieldsToGet);
			XmlNodeList reserveLines = xmlReserveDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
			
			if (reserveLines.Count == 0)
			{
				qualifier += " " + ResUtil.GetString("LabelText_ReservedNone");
			}
			else
			{
				qualifier += "<ol>";
				foreach (XmlNode line in reserveLines)
				{
					// Plain fields keep their mapped names (SubstDot false). Linked fields use the
					// "_at_" names that the transform produced (SubstDot true).
					string dateRequested = line[GetFieldName(ReserveTextbase.TextbaseName, "ResDateRequested", false), GenieTextbase.StrNamespaceQuery].InnerText;
					string borrName = line[GetFieldName(ReserveTextbase.TextbaseName, "BorrName.ResBorrID", true), GenieTextbase.StrNamespaceQuery].InnerText;
					string catTitle = line[GetFieldName(ReserveTextbase.TextbaseName, "CatTitle.ResCatID", true), GenieTextbase.StrNamespaceQuery].InnerText;
					string resLocation = line[GetFieldName(ReserveTextbase.TextbaseName, "ResLocation", false), GenieTextbase.StrNamespaceQuery].InnerText;
					string resType = line[GetFieldName(ReserveTextbase.TextbaseName, "ResType", false), GenieTextbase.StrNamespaceQuery].InnerText;
					string resItemBC = line[GetFieldName(ReserveTextbase.TextbaseName, "ResItemBC", false), GenieTextbase.StrNamespaceQuery].InnerText;
					qualifier += "<li>" + dateRequested + " " + ResUtil.GetString("LabelText_ReservedBy", borrName);
					qualifier += ResUtil.GetString("LabelText_ReservedTitle", catTitle);
					// Location reserves add the location and item reserves add the barcode. Any
					// other type shows only the date, borrower and title.
					if (resType == "location")
						qualifier += ResUtil.GetString("LabelText_ReservedAtLocation", resLocation);
					else if (resType=="item")
						qualifier += ResUtil.GetString("LabelText_ReservedItem", resItemBC);

					qualifier += "</li>";
				}
				qualifier += "</ol>";
			}
			itemsFeedback.Text = qualifier;
		}

        /// <summary>
        /// Saves the trimmed borrower text in the "RememberMeEdit" cookie, but only when the page
        /// is not in public use.
        /// </summary>
        protected void RememberMe_Command(object sender, CommandEventArgs e)
        {
            if (!IsPublic())
            {
                Utils.SetPersistsCookie("RememberMeEdit", borrower.Text.Trim(), true);
            }
        }
        /// <summary>
        /// Public use never reads the cookie, so a public terminal always starts with an empty
        /// borrower.
        /// </summary>
        protected string GetRememberMe()
        {
            if (IsPublic())
                return "";
            else
            {
                return Utils.GetCookie("RememberMeEdit", true);
            }
        }

		/// <summary>
		/// Queries the item textbase directly with the OR list of barcodes. It returns the catalog
		/// IDs joined by " / ", for example "10 / 20", which is the same OR syntax that
		/// ViewReserves_Command puts into %v4.
		/// </summary>
		private static string GetCatIDs(string SearchArg)
		{
			ItemTextbase itemTextbase = new ItemTextbase();
			XmlElement xmlItems = itemTextbase.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = " + SearchArg, null, null);
			return itemTextbase.GetEntriesStringX(ItemTextbase.ItemCatID, xmlItems, " / ");
		}

		public void Borrower_Changed(object sender, EventArgs e)
		{
			ShowBorrowerInfo();
		}       
        
        /// <summary>
        /// Due date = loan date + term in days, formatted with LoanTextbase.DateFormat. An empty
        /// selection counts as 0 and blanks the due date, and -1 shows the permanent-loan text. For
        /// example, a term of 14 gives the date fourteen days after the loan date. DateTime.Parse
        /// and int.Parse throw on text that does not parse.
        /// </summary>
        public void LoanTerm_Changed(object sender, EventArgs e)
        {
            // Get the date due
            EditFieldInterface uiDateLoaned = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateLoaned);
            EditFieldInterface uiDateDue = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
            if ((loanTerm == null) || ( uiDateLoaned == null) || ( uiDateDue == null))
                return;
            
            DateTime loanDateLoaned = DateTime.Parse(uiDateLoaned.Text);

			// get term
			int termOfLoan = 0;
			if (loanTerm.SelectedValue != "")
				termOfLoan = int.Parse(loanTerm.SelectedValue);
            if (termOfLoan == 0)
            {
                uiDateDue.Text = "";
				return;
            }
            if (termOfLoan == -1)
            {
                uiDateDue.Text = ResUtil.GetString("NounText_PermanentLoan");
				return;
            }
            DateTime loanDateDue = loanDateLoaned.AddDays(termOfLoan);
            uiDateDue.Text = loanDateDue.ToString(LoanTextbase.DateFormat);
        }

		/// <summary>
		/// Checks everything before changing any record. GetBorrID returns "" for no match and a
		/// "|"-joined list for several matches. Items are required, and the term must not be "" or
		/// "0". If any check adds to errReport, only the error message is shown.
		/// </summary>
		private void CheckOut_Command(object sender, CommandEventArgs e)
		{
			// initialize
			string errReport = "";
			string borrID = "";

			// validate form
			string LoanBorrIDHeading = GenieFieldMaps.Instance.AltLabel(LoanTextbase.TextbaseName, "LoanTerm", "Term of Loan");
			string borrowerHistoryLink = GenieFieldMaps.Instance.HistoryLink(BorrowerTextbase.TextbaseName);
			if (borrower == null || borrower.Text == "")
			{
				errReport = ResUtil.GetString("ErrorText_InfoRequired", borrowerHistoryLink);
			}
			else
			{
				borrID = GetBorrID(borrower.Text);
                if (borrID == "")
					errReport = ResUtil.GetString("ErrorText_BorrowerNoMatch") + " ";
				else if (borrID.IndexOf("|") >= 0)
					errReport = ResUtil.GetString("ErrorText_BorrowerMultiple") + " ";
			}

            if (!IsPublic())
            {
                // public terminal is not remembered
                RememberMe_Command(sender, e);
            }

			if (itemsLoaned == null || itemsLoaned.Text == "")
				errReport += ResUtil.GetString("ErrorText_ItemsNone");

			if (loanTerm == null || loanTerm.SelectedItem.Value == "" | loanTerm.SelectedItem.Value == "0")
			{
				errReport += ResUtil.GetString("ErrorText_InfoRequired", LoanBorrIDHeading);
			}
			
			if (errReport != "")
			{
				EditScreenControl1.UpdateMessage(errReport, EditScreenControl.MessageType.error);
				return;
			}

			string sCatID = "";
			string itemBC = "";
			string[] itemsLoanedList = PutEntries(itemsLoaned.Text);
			int recsClosed = 0;
			int recsToAdd = 0;
			int recsReservesCleared = 0;

			// Each barcode is processed on its own. An exception on one item is logged and
			// reported, and the loop goes on to the next item.
			for (int indx=0;indx<itemsLoanedList.Length;indx++)
			{
				itemBC = itemsLoanedList[indx].Replace("'", " ").Trim();
				if (itemBC == "") continue;	// don't try to check out a blank item code
				// check in item if it's already active: if yes, add to unOpened pool
				recsClosed += CheckinPrevious(itemBC, ref errReport);

				// add a loan
                try
                {
                    int created = CreateLoan(itemBC, borrID, ref sCatID, ref errReport);
                    recsToAdd += created;
                    // Reserves are closed only when a loan was actually created. CreateLoan has by
                    // then stored the item's catalog ID in sCatID.
                    if (created == 1)
                    {
                        // clear reservations: use direct action because there is no GUI stuff
                        recsReservesCleared += ClearReserves(borrID, itemBC, sCatID, ref errReport);
                    }
                }
                catch (Exception err)
                {
                    Utils.LogErrors(err);
                    if (errReport != "")
                        errReport += "<br />";
                    errReport += ResUtil.GetString("ErrorText_LoanActivity", "", err.Message);
                }
			}
			// Errors come first, then the counts. For example, three items with one already on
			// loan give three records added and one loan closed. The success style is used only
			// when errReport is empty.
			string message = "";
			EditScreenControl.MessageType messageType = EditScreenControl.MessageType.error;
			if (errReport != "")
			{
				message = errReport + "<br />";
			}
			else
			{
				messageType = EditScreenControl.MessageType.success;
			}
			message += ResUtil.GetString("LabelText_RecordsAdded", recsToAdd, historyLinkText);
			if (recsClosed > 0)
			{
				message += " " +  ResUtil.GetString("LabelText_LoansClosed", recsClosed);
			}
			if (recsReservesCleared > 0)
			{
				message += " " +  ResUtil.GetString("LabelText_ReservesClosed", recsReservesCleared);
			}

            EditScreenControl1.UpdateMessage(message, messageType);

			Button resetButton = EditScreenControl1.GetButton("reset");
            if (resetButton != null)
                Page.SetFocus(resetButton);

			// A clean public checkout clears the form for the next borrower. The shadows are
			// cleared too, so the next postback compares against blank text.
			if (IsPublic() && errReport == "" && recsToAdd > 0)
			{
				// start again
				borrower.Text = "";
				if (borrowerInfo != null) borrowerInfo.Text = "";
				borrowerShadow.Text = "";
				itemsLoaned.Text = "";
				if (itemsFeedback != null) itemsFeedback.Text = "";
				itemShadow.Text = "";
				// Resets the term to the first entry. The due date is recalculated unless that
				// entry's value is "0", in which case the date is blanked.
				loanTerm.SelectedIndex = 0;
                if (loanTerm.SelectedValue != "0")
                {
                    LoanTerm_Changed(sender, e);
                }
                else
                {
                    EditFieldInterface uiDateDue = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
                    if (uiDateDue != null)
                        uiDateDue.Text = "";
                }
				// Passes the client id as text, built from the container prefix and the borrower's
				// id.
				SetFocus("EditScreenControl1_" + borrower.ID);
			}
        }

        /// <summary>
        /// Looks for an open loan on the barcode using OpenLoanQualifier. If one is found, the
        /// LoanID of the first record gets a return date of today. It returns the number of records
        /// updated, or 0 when there is no open loan or the update fails; any failure text is
        /// appended to errReport.
        /// </summary>
        private int CheckinPrevious(string itemBC, ref string errReport)
        {
            string genie_error = "ErrorText_LoanActivity";

            // has it been saved already
            string strLoanNotice = ResUtil.GetString(genie_error, ResUtil.GetString("LabelText_LoanCheckin"), "");

            // The caller has already replaced apostrophes in the barcode, so the quoted value
            // stays intact.
            string SearchArg = string.Format("find '{0}' = '{1}' {2}",LoanTextbase.UserLoanItemBC,itemBC,loanTextbase.OpenLoanQualifier());
			XmlElement loanDoc = loanTextbase.QueryX(SearchArg);
			if (loanDoc.InnerText != "")
			{
				string loanID = loanDoc.SelectSingleNode("inmr0:record/inmr0:LoanID", loanTextbase.NamespaceManager).InnerText;
                // it already has a loan, so check it in
                loanTextbase.ClearDocument();
                loanTextbase.CreateRecord(loanID);
                loanTextbase.AddElement(LoanTextbase.UserLoanDateReturned, GenieAppConfig.Instance.GetToday());
                int iRecords = loanTextbase.Update();
                // returns count modified: complete if success
                if (iRecords > 0)
                {
                    return iRecords;
                }
                else
                {
                    // Failure - examine errors
                    string strErrors = loanTextbase.GetErrors(strLoanNotice);
                    if (strErrors != "")
                    {
                        errReport += strErrors;
                    }
                }
			}
            return 0;
        }

		/// <summary>
		/// Looks up the item by barcode and returns its catalog IDs through sCatID. It then builds
		/// a new loan record from the fixed values and from the other form fields, saves cookies
		/// for persisted fields, and calls AddSingle. It returns 1 on success and 0 otherwise,
		/// adding messages to errReport.
		/// </summary>
		private int CreateLoan(string itemBC, string sBorrID, ref string sCatID, ref string errReport)
		{
			// these are the fields to get from Item for adding to loan
			Hashtable htFieldsToGet = new Hashtable();
            // Any form field whose AppName equals one of these keys is set explicitly below. The
            // generic copy loop skips these fields so they are not overwritten.
            htFieldsToGet.Add(LoanTextbase.LoanBorrID, "");
            htFieldsToGet.Add(LoanTextbase.LoanDateDue, "");
            htFieldsToGet.Add(LoanTextbase.LoanIfPermanent, "");
            htFieldsToGet.Add(LoanTextbase.LoanTerm, "");
            htFieldsToGet.Add(LoanTextbase.LoanItemBC, "");
            htFieldsToGet.Add(LoanTextbase.LoanCatID, "");
            string[] itemArray = { ItemTextbase.ItemID, ItemTextbase.UserItemCatID, ItemTextbase.UserItemBarCode };

            string genie_activity = "";
            try
            {
                genie_activity = ResUtil.GetString("LabelText_LoanSearching", itemHeading);
                #region load loan gobal fields
                // retrieve detail for item: barcode must be unique
                ItemTextbase itemLocal = new ItemTextbase();
                XmlElement xite = itemLocal.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = '" + itemBC + "'", itemArray);
                // Empty XML text means no item has this barcode. The item is reported as not found
                // and no loan is attempted.
                if (xite.InnerText == "")
                {
                    if (errReport != "")
                        errReport += "<br />";
                    errReport += ResUtil.GetString("ErrorText_NotFound", itemBC);
                    return 0;
                }
				// no need to normalize the return of catids
				sCatID = itemLocal.GetEntriesStringX(ItemTextbase.ItemCatID,xite," ").Trim();

				// Populate the loan data
                genie_activity = ResUtil.GetString("LabelText_LoanCreating", itemBC);
                loanTextbase.ClearDocument();
                loanTextbase.CreateRecord();
                loanTextbase.PutEntriesX(LoanTextbase.LoanItemBC, itemBC);
                loanTextbase.PutEntriesX(LoanTextbase.LoanBorrID, sBorrID);
				loanTextbase.PutEntriesX(LoanTextbase.LoanCatID, sCatID);
				// "-1" means a permanent loan, with the flag set to "Yes" and an empty due date.
				// Any other term stores the number of days and copies the due date that
				// LoanTerm_Changed put into the form.
				if (loanTerm.SelectedItem.Value == "-1")
				{
					// indefinite loan
					loanTextbase.PutEntriesX(LoanTextbase.LoanIfPermanent, "Yes");
					loanTextbase.PutEntriesX(LoanTextbase.LoanDateDue, "");
				}
				else
				{
					loanTextbase.PutEntriesX(LoanTextbase.LoanTerm, loanTerm.SelectedItem.Value);
					// DateDue is filled in by the web form; no need to calculate it twice
					EditFieldInterface uiDateDue = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
                    if (uiDateDue != null)
                        loanTextbase.PutEntriesX(LoanTextbase.LoanDateDue, uiDateDue.Text);
                }
                #endregion
                #region load from form fields 
                // for all textboxes, copy to field if connector is defined as Persist
                foreach (string strFieldName in htFieldsToGet.Keys)
                {
                    // process genie textbase field names, not the xml text names
                    string fieldName = GenieFieldMaps.Instance.AltName(LoanTextbase.TextbaseName, strFieldName);

					// lookup the field in the form and see it it is persisted - note persist happens immediately
					EditFieldInterface uiField = EditScreenControl1.GetFieldInterface(fieldName);
					if (uiField != null)
					{
						if ((uiField.NeedPersists) && (uiField.IsTextBox))
						{
							if (strFieldName == LoanTextbase.LoanBorrID)
							{
								// have to use the original field: the sbBorrID is really a keybase
                                Utils.SetPersistsCookie(uiField.AppName, borrower.Text);
							}
							else
							{
								Utils.SetPersistsCookie(uiField.AppName, uiField.Text);
							}
						}
					}
                }
                // Now use all remaining fields on form that aren't loan terms
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // Every other form field except LoanID is copied into the new record, and
                // persisted textboxes also get a cookie.
                foreach (object ctlname in fieldCollection.Keys)
                {
                    EditFieldInterface uiField = (EditFieldInterface)fieldCollection[ctlname];
					if (htFieldsToGet[uiField.AppName] == null)
					{   // is not one of the base textbase data entries
                        if (uiField.AppName != "LoanID")
                        {   // should always be blank when creating a new one
                            loanTextbase.PutEntriesX(uiField.AppName, uiField.Text);
							if (uiField.NeedPersists && uiField.IsTextBox)
							{
								Utils.SetPersistsCookie(uiField.AppName,uiField.Text);
							}
                        }
					}
				}
                #endregion
                #region attempt to add loan
                string xmlDoc = loanTextbase.AddSingle();
                // An empty result from AddSingle means the add failed. Its errors are reported
                // under the creating-loan activity text. If GetErrors returns nothing, the method
                // returns 0 with no message.
                if (xmlDoc == "")
                {
                    // Failure - examine errors
                    string strErrors = loanTextbase.GetErrors(ResUtil.GetString("ErrorText_LoanActivity", genie_activity, ""));
                    if (strErrors != "")
                    {
                        if (errReport != "")
							strErrors = "<br />" + strErrors;
						errReport += strErrors;
						return 0;
                    }
				}
				else
					return 1;	// success
                #endregion
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                if (errReport != "")
                    errReport += "<br />";
                errReport += ResUtil.GetString("ErrorText_LoanActivity", genie_activity, err.Message);
            }
			return 0;
		}

        /// <summary>
        /// Uses the same active-reserve query as ViewReserves_Command, limited to one barcode, its
        /// catalog IDs and this borrower. All matches are closed in one update with today's date
        /// and status "closed". It returns the number of records updated.
        /// </summary>
        private int ClearReserves(string sBorrID, string sItemID, string sCatID, ref string errReport)
        {
            int updateCount = 0;

            // set up Reserve search
            string genie_update = ResUtil.GetString("LabelText_LoanUpdating", reserveHeading);

            // build reserve query
            String queryWhere = "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item)) and ('%f6'='%v5')";
            queryWhere = queryWhere.Replace("%f1", ReserveTextbase.UserResStatus);
            queryWhere = queryWhere.Replace("%f2", ReserveTextbase.UserResType);
            queryWhere = queryWhere.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", sItemID);
            queryWhere = queryWhere.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", sCatID);
            queryWhere = queryWhere.Replace("%f5", ReserveTextbase.UserResType);
            queryWhere = queryWhere.Replace("%f6", ReserveTextbase.UserResBorrID).Replace("%v5", sBorrID);
			
			ReserveTextbase reserveTextbase = new ReserveTextbase();
			XmlElement xmlReserves = reserveTextbase.QueryX(queryWhere);

			if (reserveTextbase.NumRecs(xmlReserves) > 0)
			{
				// The IDs are joined with spaces and then split, and each one becomes a record in
				// a single cleared document.
				string sIDs = reserveTextbase.GetEntriesStringX(ReserveTextbase.ResID, xmlReserves, " ");
				string[] sResArray = sIDs.Split(' ');
                reserveTextbase.ClearDocument();
				foreach (string sResID in sResArray)
				{
					reserveTextbase.CreateRecord(sResID);
                    reserveTextbase.PutEntriesX(ReserveTextbase.ResDateLoaned, GenieAppConfig.Instance.GetToday());
                    reserveTextbase.PutEntriesX(ReserveTextbase.ResStatus, "closed");
				}
				int count = reserveTextbase.Update();
                updateCount += count;
                // check errors
				string errors = reserveTextbase.GetErrors(ResUtil.GetString("ErrorText_LoanActivity", genie_update, ""));
				if (errors != "")
				{
					if (errReport != "")
						errReport += "<br />";
					errReport += errors;
				}
			}
            return updateCount;
		}

		private void Reset_Command(object sender, CommandEventArgs e)
		{
            // Reloads the page with the same Use value, so public or staff mode is kept. The true
            // argument ends the current response.
            Response.Redirect("opac_checkout.aspx?Use=" + PageUse, true);
		}

		#region Inline Query Handling
		/// <summary>
		/// Sends a QBE_QUERY request with the URL-encoded query, the textbase, the report name and
		/// the culture's message file to the configured host, using the credentials from Keys.
		/// XmlResolver is null, so loading the response does not resolve external resources. With
		/// secondary fields, the XML is passed through the transform from BuildTransform before it
		/// is returned.
		/// </summary>
		private XmlDocument DoWebQuery(string textbaseName, string strQuery, string reportName, string[] secondaryFields)
		{
			// construct url
            string urlarg = "&AC=QBE_QUERY&QY=" + Server.UrlEncode(strQuery) + "&TN=" + textbaseName + "&RF=" + 
                            reportName + "&XM=1&XE=2&MF=" + ResUtil.GetCultureMsgFile(true);
            string queryUrl = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll() + "?" + urlarg;

			// issue query to web publisher returning xml
			HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create(queryUrl);
            req.Credentials = Keys.GetCredentials(); 
			HttpWebResponse response = (HttpWebResponse)req.GetResponse();

			XmlDocument xmldoc = new XmlDocument();
			xmldoc.XmlResolver = null;
			xmldoc.Load(response.GetResponseStream());
			response.Close();

			if (secondaryFields != null)
			{
                XslCompiledTransform myXslTran = new XslCompiledTransform();
				myXslTran.Load(BuildTransform(textbaseName, secondaryFields));
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                myXslTran.Transform(xmldoc,null,sw);
                // The transform writes to a StringWriter. The text is turned into UTF-16 bytes,
                // which match the UTF-16 encoding that StringWriter reports, and is loaded into a
                // new document.
                byte[] byteArray = System.Text.Encoding.Unicode.GetBytes(sb.ToString().ToCharArray());
                XmlDocument transformDoc = new XmlDocument();
                transformDoc.Load(new MemoryStream(byteArray));
                return transformDoc;
			}
			return xmldoc;
		}

		/// <summary>
		/// Runs the same borrower search as ShowBorrowerInfo and joins every BorrID found with "|".
		/// For example, matches 7 and 9 give "7|9", and no match gives "".
		/// </summary>
		private string GetBorrID(string BorrName)
		{
			// build search argument
			string strQuery = "find '" + BorrowerTextbase.UserBorrName + "' / '" + BorrowerTextbase.UserBorrNumber + 
				"'='" + BorrName.Replace("=", " ").Replace("'", " ") + "'";
			XmlDocument xmlDoc = DoWebQuery(BorrowerTextbase.TextbaseName, strQuery, "", null);
			XmlNodeList borrIDs = xmlDoc.GetElementsByTagName("BorrID", GenieTextbase.StrNamespaceQuery);
			string IDs = "";
			foreach (XmlNode ID in borrIDs)
			{
				if (IDs != "")
					IDs += "|";
				IDs += ID.InnerText;
			}
			return IDs;
			
		}

		/// <summary>
		/// Maps a field name to the element name that appears in the query XML. For
		/// "CatTitle.ResCatID", the secondary textbase comes from "ResCatID". "CatTitle" is mapped
		/// through that textbase and "ResCatID" through TextbaseName, and the two are joined by
		/// "_at_" when SubstDot is true or "." otherwise. Names with no dot, or with a dot at
		/// position 0, are mapped directly.
		/// </summary>
		protected static string GetFieldName(string TextbaseName, string OriginalName, bool SubstDot)
		{
			// set up document for transform
			int pos = OriginalName.IndexOf(".");
			string newName;
			if (pos > 0)
			{
				string prefix = OriginalName.Substring(0, pos);
				string realFieldName = OriginalName.Substring(pos + 1);
				string secondaryTextbase = Utils.GetSecondaryTextbaseName(realFieldName);
				if (SubstDot)
				{
					newName = Global.AppConfig.AltName(secondaryTextbase,prefix) + "_at_" + Global.AppConfig.AltName(TextbaseName,realFieldName);
				}
				else
				{
					newName = Global.AppConfig.AltName(secondaryTextbase,prefix) + "." + Global.AppConfig.AltName(TextbaseName,realFieldName);
				}
			}
			else
			{
				newName = Global.AppConfig.AltName(TextbaseName, OriginalName);
			}
			return newName;
		}

		/// <summary>
		/// Loads FixLinked.xsl and adds one template per field to the stylesheet root. Each
		/// template matches the dotted element name and outputs an element with the "_at_" name
		/// holding the same text. DoWebQuery runs the result, so callers can find linked values
		/// with GetElementsByTagName.
		/// </summary>
		private XmlDocument BuildTransform(string TextbaseName, string[] Fields)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Server.MapPath("FixLinked.xsl"));
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("xs", "http://www.w3.org/1999/XSL/Transform");
			nsmgr.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");
			XmlNode rootElement = doc.SelectSingleNode("xs:stylesheet", nsmgr);
			foreach (string Field in Fields)
			{
                // set up document for transform
                string oldName = GetFieldName(TextbaseName, Field, false);
                string newName = GetFieldName(TextbaseName, Field, true);

				// <xsl:template match="n:lendingID">
				XmlElement node = doc.CreateElement("xs:template", "http://www.w3.org/1999/XSL/Transform");
				node.SetAttribute("match", "inm:" + oldName);
				XmlNode newnode = rootElement.AppendChild(node); 
				//     <xsl:element name="n:traiterTitle">
				node = doc.CreateElement("xs:element", "http://www.w3.org/1999/XSL/Transform");
				node.SetAttribute("name", "inm:" + newName);
				newnode = newnode.AppendChild(node);
				//         <xsl:value-of select="."/>
				node = doc.CreateElement("xs:value-of", "http://www.w3.org/1999/XSL/Transform");
				node.SetAttribute("select", ".");
				newnode.AppendChild(node);
			}
			return doc;
		}
		#endregion
		/// <summary>
		/// Splits the text into trimmed entries and removes one leading bullet from each. For
		/// example, "*A1\r\n B2 \r\n" becomes "A1", "B2" and "". Blank entries are kept, and every
		/// caller skips them.
		/// </summary>
		private string[] PutEntries(string FieldValue)
		{
			string[] lines = FieldValue.Split(EditViewSeparator[0]);
            for (int indx = 0; indx <= lines.GetUpperBound(0); indx++)
            {
                // trim trailing blanks; protect against leading bullets
                lines[indx] = lines[indx].Trim();
                if (lines[indx] != "" && lines[indx].StartsWith(this.EditViewBullet)) lines[indx] = lines[indx].Remove(0, this.EditViewBullet.Length);
            }
            return lines;
        }

		private bool IsPublic()
		{
			// PageUse is lowercased again here, so the comparison ignores case whatever the source
			// of the value.
			return PageUse.ToLower() == "public";
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Localized title text for the page, read from the resource strings.
		/// </summary>
		protected static string PageTitle { get { return ResUtil.GetString("PageTitle_LoanCheckout"); } }
		#endregion
	}
}
