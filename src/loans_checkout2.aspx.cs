/*
 * Drives a loan checkout screen. On each request it wires an edit-screen control's command events
 * and its borrower, items and loan-term inputs. On checkout it validates those inputs, then for
 * each entered barcode it closes any still-open loan, creates a new loan record and closes the
 * active reserves matched to that borrower and item. Borrower and item lookups run as HTTP queries
 * that return XML; when linked fields are requested, the XML is first rewritten through an XSLT
 * built from a stylesheet file. Hidden shadow textboxes keep the text last looked up, so a
 * postback can tell whether the borrower or item fields changed and refresh the feedback labels.
 * Page_Load must run before any command handler, because it fills the control fields those
 * handlers read.
 */
namespace Evdanix.Genie
{
    using ComponentArt.Web.UI;
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;
    using System.Xml.Xsl;

    using Evdanix.Genie.Components;
    using Evdanix.Genie.Utilities;

    /// <summary>
    /// Code-behind page whose fields are rebuilt on each request; the event handlers below rely on
    /// Page_Load having assigned them first.
    /// </summary>
    public class Loans_Checkout : Page
    {
        /// <summary>
        /// Created afresh in each Page_Load and shared by the open-loan queries, CheckinPrevious
        /// and CreateLoan. Both of those clear its document before building a record, so for each
        /// barcode the checkin must finish before the loan is created.
        /// </summary>
        private Evdanix.Genie.Components.LoanTextbase loanTextbase;
        /// <summary>
        /// Startup script that focuses the element whose id replaces the REQUEST_LASTFOCUS token
        /// one millisecond after load; Page_Load substitutes the encoded __LASTFOCUS form value. A
        /// missing element makes focus() throw, and the empty catch swallows that.
        /// </summary>
        private const string SCRIPT_DOFOCUS = @"window.setTimeout('DoFocus()', 1);
          function DoFocus()
          {
              try {
                  document.getElementById('REQUEST_LASTFOCUS').focus();
              } catch (ex) {}
          }";

        /// <summary>
        /// Borrower search box: it accepts a name or a number, which ShowBorrowerInfo and GetBorrID
        /// query against either borrower field.
        /// </summary>
        private TextBox borrower;
        private Label borrowerInfo;
        /// <summary>
        /// Label that receives the HTML list built by ShowItemInfo, ViewReserves_Command and
        /// ViewItems_Command; it can be null when the layout has no such label.
        /// </summary>
        private Label itemsFeedback;
        /// <summary>
        /// Multi-line items box; PutEntries splits it into one barcode per line.
        /// </summary>
        private TextBox itemsLoaned;
        /// <summary>
        /// Field initializers run each time the page object is built; this heading is placed in
        /// CreateLoan's "searching" progress text.
        /// </summary>
        private string itemHeading = GenieFieldMaps.Instance.Heading(ItemTextbase.TextbaseName);
        private DropDownList loanTerm;
        /// <summary>
        /// Heading used in ClearReserves' progress text when reserve errors are reported.
        /// </summary>
        private string reserveHeading = GenieFieldMaps.Instance.Heading(ReserveTextbase.TextbaseName);
        /// <summary>
        /// Link text inserted into the summary message at the end of CheckOut_Command.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(LoanTextbase.TextbaseName);
        /// <summary>
        /// PutEntries splits only on the first character, the carriage return; the line feed left
        /// at the start of each following piece is removed by Trim.
        /// </summary>
        private string EditViewSeparator = "\r\n";
        /// <summary>
        /// Leading marker that PutEntries strips once from each entry, so "*1234" becomes barcode
        /// 1234.
        /// </summary>
        private string EditViewBullet = "*";
        /// <summary>
        /// Hidden textbox created in Page_Load that holds the borrower text last looked up; the
        /// postback comparison uses it to detect edits.
        /// </summary>
        protected TextBox borrowerShadow;
        protected EditScreenControl EditScreenControl1;
        /// <summary>
        /// Hidden counterpart of borrowerShadow for the items box; ShowItemInfo updates it.
        /// </summary>
        protected TextBox itemShadow;

        /// <summary>
        /// Copied from the page setting. When it is false, the page restores focus itself through
        /// the __LASTFOCUS hidden field and the DoFocus script.
        /// </summary>
        private bool bMaintainScrollback;

        /// <summary>
        /// Localized title taken from the resource key on each access.
        /// </summary>
        protected static string PageTitle
        {
            get { return Evdanix.Genie.Utilities.ResUtil.GetString("PageTitle_LoanCheckout"); }
        }

        /// <summary>
        /// Attaches Page_Load to the Load event; OnInit calls it so the handler is present before
        /// the Load phase.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        protected override void OnInit(EventArgs e)
        {
            // Attaches the Load handler, then lets the base page finish its own initialization.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Runs on every request. It checks edit rights, configures the edit screen and subscribes
        /// to its commands, and wires the borrower, items and term inputs. It then adds the shadow
        /// textboxes and, on a postback, compares each input with its shadow to refresh the
        /// feedback. Command and TextChanged handlers fire after this method, so they see the
        /// fields it sets.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Redirect user if they do not have proper privileges
            if (!Keys.CanEdit(LoanTextbase.TextbaseName))
            {
                // Redirect with one argument ends the response, so the rest of the method does not
                // run for a user without edit rights.
                Response.Redirect("access_denied.aspx");
            }

            // Used later by ShowBorrowerInfo for its open-loan qualifier and by the checkout
            // helpers.
            loanTextbase = new LoanTextbase();

            try
            {
                // Configures the control for the loan textbase, passing whether the user may
                // delete. If this throws, the catch hides the control and writes the error message
                // into the response instead of rendering the form.
                EditScreenControl1.SetScreenData(LoanTextbase.TextbaseName, "loans_checkout", "",
                    Keys.CanDelete(LoanTextbase.TextbaseName), false);

                // Event subscriptions are not kept between requests, so they are added again on
                // every request, postbacks included, before the command events are raised.
                EditScreenControl1.OnCheckOut += CheckOut_Command;
                EditScreenControl1.OnReset += Reset_Command;
                EditScreenControl1.OnViewItems += ViewItems_Command;
                EditScreenControl1.OnViewBorrower += ViewBorrower_Command;
                EditScreenControl1.OnViewReserves += ViewReserves_Command;
            }
            catch (Exception eX)
            {
                Utils.LogErrors(eX);
                // The form is hidden and the method returns, so none of the field wiring below
                // happens after a setup failure.
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(eX.Message));
                return;
            }

            // REQUEST_LASTFOCUS can't be persisted because of the timing of changes that could display a message
            bMaintainScrollback = this.Page.MaintainScrollPositionOnPostBack;

            // Null when the layout has no term field; the wiring below is then skipped, and
            // CheckOut_Command reports the term as required.
            loanTerm = EditScreenControl1.GetDropDownList(LoanTextbase.UserLoanTerm);
            if (loanTerm != null)
            {
                // Changing the term posts back so LoanTerm_Changed can recompute the due date
                // shown on the screen.
                loanTerm.AutoPostBack = true;
                loanTerm.SelectedIndexChanged += new System.EventHandler(this.LoanTerm_Changed);
                EditFieldInterface selectInterface = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanTerm);
                // Gives the list a tooltip made of the localized "select" text and the field's box
                // label.
                loanTerm.Attributes.Add("title",
                    Evdanix.Genie.Utilities.ResUtil.GetString("ButtonText_Select") + " " + selectInterface.BoxLabel);
            }

            // hide the title information
            EditScreenControl1.ShowBreadCrumbSection(false);

            // Set on every request, postbacks included, so an edited loaned date is replaced by
            // today's value before LoanTerm_Changed parses it.
            EditFieldInterface fi = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateLoaned);
            if (fi != null)
            {
                fi.Text = Evdanix.Genie.Utilities.GenieAppConfig.Instance.GetToday();
            }

            // Posts back on change so Borrower_Changed can look up the borrower; the blur handler
            // also calls the client function checkStatus.
            borrower = EditScreenControl1.GetTextBox(LoanTextbase.UserLoanBorrID);
            borrower.AutoPostBack = true;
            borrower.TextChanged += new System.EventHandler(this.Borrower_Changed);
            borrower.Attributes.Add("onblur", "checkStatus()");

            // If the layout has no separate borrower label, borrowerInfo falls back to the items
            // label a few lines below, and both lookups then write to one place.
            borrowerInfo = EditScreenControl1.GetLabel("borrowerinfo");

            // Items box wired the same way as the borrower box, with itemsLoaned_TextChanged as
            // its change handler.
            itemsLoaned = EditScreenControl1.GetTextBox(LoanTextbase.UserLoanItemBC);
            itemsLoaned.AutoPostBack = true;
            itemsLoaned.TextChanged += new System.EventHandler(this.itemsLoaned_TextChanged);
            itemsLoaned.Attributes.Add("onblur", "checkStatus()");
            itemsFeedback = EditScreenControl1.GetLabel("itemsfeedback");
            if (borrowerInfo == null)
            {
                borrowerInfo = itemsFeedback; // Use the same feedback field for both if separate feedback is not available
            }

            // First request only: clear the feedback, fill the term list and restore persisted
            // field values.
            if (!IsPostBack)
            {
                if (itemsFeedback != null)
                {
                    itemsFeedback.Text = "";
                }

                if (borrowerInfo != null)
                {
                    borrowerInfo.Text = "";
                }

                if (loanTerm != null)
                {
                    // create the drop down list for options for shortcut resolution
                    DataTable table = Evdanix.Genie.Utilities.GenieAppConfig.Instance.GetLoanTermMap(false);
                    if (table != null)
                    {
                        loanTerm.DataSource = table;
                        // The column names are taken from the table itself, so the map's column
                        // order, not its column names, decides the binding.
                        loanTerm.DataValueField = table.Columns[0].ToString();
                        loanTerm.DataTextField = table.Columns[1].ToString();

                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            DataRow row = table.Rows[i];
                            // The first row whose third column reads "true", in any letter case,
                            // becomes the initial selection; later rows flagged the same way are
                            // ignored because of the break.
                            if (row[2].ToString().ToLower() == "true")
                            {
                                // The list has no items yet; this.DataBind further down fills
                                // them, and the index set here applies after that binding.
                                loanTerm.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }

                EditScreenControl1.AssignPersistentDataToUI();

                // Attributes on web controls are kept in view state, so hooking the focus handlers
                // on the first request carries them into later postbacks.
                if (!bMaintainScrollback)
                    // Persist LASTFOCUS vanishes because of postbacks from Browse windows
                    HookOnFocus(this.Page as Control);
            }

            if (!bMaintainScrollback)
            {
                // JavaScriptStringEncode escapes the posted id so it stays inside the quoted
                // getElementById argument. On the first request the value is absent, the encoded
                // text is empty, and the lookup fails quietly inside the script's try.
                this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "ScriptDoFocus",
                    SCRIPT_DOFOCUS.Replace("REQUEST_LASTFOCUS",
                        HttpUtility.JavaScriptStringEncode(Request["__LASTFOCUS"])), true);
            }

            // add two hidden textboxes to store the initial value of the borrower search field
            borrowerShadow = new TextBox();
            // The shadow IDs are derived from the input IDs, while the postback read further down
            // uses fixed form keys. Those keys match only when the inputs are named txtLoanBorrID
            // and txtLoanItemBC inside EditScreenControl1.
            borrowerShadow.ID = borrower.ID + "_shadow";
            borrowerShadow.Attributes.Add("style", "display:none");
            // Multiline, so the newline-separated barcodes copied from the items box are posted
            // back unchanged and compare equal to it.
            borrowerShadow.TextMode = TextBoxMode.MultiLine;
            // Created and added on every request; their posted values are read explicitly from the
            // form just below.
            EditScreenControl1.Controls.Add(borrowerShadow);

            itemShadow = new TextBox();
            itemShadow.ID = itemsLoaned.ID + "_shadow";
            itemShadow.Attributes.Add("style", "display:none");
            itemShadow.TextMode = TextBoxMode.MultiLine;
            EditScreenControl1.Controls.Add(itemShadow);

            // read from the form variables on a postback
            if (IsPostBack)
            {
                // Restores the text that was last looked up, as the browser posted it back; a
                // missing key gives null.
                borrowerShadow.Text = Request.Form.Get("EditScreenControl1$txtLoanBorrID_shadow");
                itemShadow.Text = Request.Form.Get("EditScreenControl1$txtLoanItemBC_shadow");
            }

            // Binds the term list to the table assigned on the first request. It must run after
            // DataSource is set and before LoanTerm_Changed reads the selected value.
            this.DataBind();

            if (!IsPostBack)
            {
                // Fills the due date for the default term on the first display, using the loaned
                // date set earlier in this method.
                this.LoanTerm_Changed(sender, e); // Set the Calculated dates
                if (borrower != null)
                {
                    SetFocus(borrower);
                }
            }
            else
            {
                // compare to the input fields
                if (borrowerShadow != null)
                {
                    // A difference means the box was edited since the last lookup (for example a
                    // name typed and another button pressed), so the borrower details are fetched
                    // again and the shadow is updated.
                    if (borrower.Text != borrowerShadow.Text)
                    {
                        this.ShowBorrowerInfo();
                    }
                }

                if (itemShadow != null)
                {
                    // Same comparison for the items box; ShowItemInfo copies the new text into the
                    // shadow so the next postback compares against it.
                    if (itemsLoaned.Text != itemShadow.Text)
                    {
                        this.ShowItemInfo();
                    }
                }
            }
        }


        /// <summary>
        /// Records the id of the last focused input control in __LASTFOCUS so that focus can be restored after a postback
        /// </summary>
        /// <param name="CurrentControl"></param>
        private static void HookOnFocus(Control CurrentControl)
        {
            //checks if control is one of TextBox, DropDownList, ListBox or Button
            if ((CurrentControl is TextBox) || (CurrentControl is DropDownList) || (CurrentControl is ListBox) ||
                (CurrentControl is Button))
                //adds a script tag to the control which will
                // set the value of a hidden field with the controls client ID which then
                //can be used on the server to determine where the last focus was.

                (CurrentControl as WebControl).Attributes.Add("onfocus",
                    "try{document.getElementById('__LASTFOCUS').value=this.id} catch(e) {}");

            //checks if the control has children
            if (CurrentControl.HasControls())
            {
                //if it does, iterate through all its children and repeat this function
                foreach (Control CurrentChildControl in CurrentControl.Controls)
                {
                    // Depth-first over the whole control tree, so inputs nested in panels or in
                    // the edit screen control also get the onfocus handler.
                    HookOnFocus(CurrentChildControl);
                }
            }
        }

        /// <summary>
        /// Blank input clears the items feedback; otherwise every entered barcode is looked up and
        /// listed.
        /// </summary>
        public void itemsLoaned_TextChanged(object sender, EventArgs e)
        {
            if (itemsLoaned.Text.Trim() == "")
            {
                itemsFeedback.Text = "";
                return;
            }

            this.ShowItemInfo();
        }

        /// <summary>
        /// Command behind "view items". A box holding only the bullet is treated as empty and gets
        /// the "no items" message instead of a lookup.
        /// </summary>
        public void ViewItems_Command(object sender, CommandEventArgs e)
        {
            if (itemsLoaned.Text.Trim() == "" || itemsLoaned.Text.Trim() == "*") // * is the default value
            {
                itemsFeedback.Text =
                    "<ul style=\"margin-left:25px;\"><li>" +
                    Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_ItemsNone") + "</li></ul>";
                return;
            }

            this.ShowItemInfo();

            SetFocus(loanTerm); // After loading the screen, set focus to the 'Term of Loan' field as needed
        }

        /// <summary>
        /// Writes an HTML bulleted list into itemsFeedback with one entry per barcode line. Each
        /// entry holds the linked catalog title (or a not-found text), the item's loan policy after
        /// " &lt;= ", and a bracketed summary of its active reserves. The current text is copied
        /// into the item shadow first, so the next postback treats it as already shown.
        /// </summary>
        public void ShowItemInfo()
        {
            if (itemsFeedback == null) // quit if there's nowhere to report
            {
                return;
            }

            if (itemShadow != null)
            {
                itemShadow.Text = itemsLoaned.Text;
            }

            if (itemsLoaned.Text.Trim() != "")
            {
                // Show bib information for the current item being searched - may be an unlinked item
                itemsFeedback.Text = "<ul style=\"margin-left:25px;\">";

                // For example, "*111\r\n*222" gives "111" and "222"; blank pieces are skipped in
                // the loop.
                string[] arrItemIDs = PutEntries(itemsLoaned.Text.Trim());

                foreach (string unparsedItemID in arrItemIDs)
                {
                    string itemID = unparsedItemID.Trim();

                    if (itemID == "")
                    {
                        continue;
                    }

                    try
                    {
                        // Requesting this linked field makes DoWebQuery pass the reply through the
                        // built XSLT, which renames the dotted element to its "_at_" form.
                        string[] fields = new string[] {"CatTitle.ItemCatID"};
                        // uses links so that this is only good for * linked records
                        XmlDocument xDoc = this.DoWebQuery(ItemTextbase.TextbaseName,
                            "find '" + ItemTextbase.UserItemBarCode + "' = '" + QueryTerm(itemID) + "'", "ItemTable", fields);

                        // build the title token
                        itemsFeedback.Text += "<li>";
                        // The name built here is meant to equal the one GetFieldName creates with
                        // SubstDot true, which is the element name the transform writes.
                        XmlNodeList elements =
                            xDoc.GetElementsByTagName(
                                CatalogTextbase.UserCatTitle + "_at_" + ItemTextbase.UserItemCatID,
                                GenieTextbase.StrNamespaceQuery);
                        // An element with empty text means the item exists but has no title; no
                        // element at all gives the not-found text.
                        if (elements.Count > 0)
                        {
                            string catTitle = elements[0].InnerText;
                            if (catTitle == "")
                            {
                                itemsFeedback.Text += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_TitleNone",
                                    HttpUtility.HtmlEncode(itemID));
                            }
                            else
                            {
                                itemsFeedback.Text += HttpUtility.HtmlEncode(catTitle);
                            }
                        }
                        else
                        {
                            itemsFeedback.Text += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_NotFound",
                                HttpUtility.HtmlEncode(itemID));
                        }

                        // Read from the same reply; the " <= " marker and the policy are added
                        // only when the policy text is not empty.
                        elements = xDoc.GetElementsByTagName(ItemTextbase.UserItemLoanPolicy,
                            GenieTextbase.StrNamespaceQuery);
                        if (elements.Count > 0 && elements[0].InnerText != "")
                        {
                            itemsFeedback.Text += " <= " + elements[0].InnerText;
                        }


                        // Runs two more queries per barcode (catalog IDs and reserves), so each
                        // extra line in the box costs three round trips.
                        itemsFeedback.Text += this.GetReserveInfo(itemID);

                        itemsFeedback.Text += "</li>";
                    }
                    catch (Exception eX)
                    {
                        Utils.LogErrors(eX);

                        // The per-barcode try means one failing barcode still leaves entries for
                        // the others. A message containing "No records found" is shown as not
                        // found, and any other failure is shown with its message.
                        if (eX.Message.IndexOf("No records found") >= 0)
                        {
                            itemsFeedback.Text += "<li>" +
                                                  Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_NotFound",
                                                      HttpUtility.HtmlEncode(itemID)) + "</li>";
                        }
                        else
                        {
                            itemsFeedback.Text += "<li>" + Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error",
                                                                HttpUtility.HtmlEncode(eX.Message)) + "</li>";
                        }
                    }
                }

                itemsFeedback.Text += "</ul>";
            }
        }

        /// <summary>
        /// Blank input clears the borrower feedback; otherwise the borrower is looked up.
        /// </summary>
        public void Borrower_TextChanged(object sender, EventArgs e)
        {
            if (borrower.Text.Trim() == "")
            {
                borrowerInfo.Text = "";
                return;
            }

            this.ShowBorrowerInfo();
        }

        /// <summary>
        /// Command behind "view borrower". After showing the details it moves focus to the items
        /// box, the next input in the checkout flow.
        /// </summary>
        protected void ViewBorrower_Command(object sender, CommandEventArgs e)
        {
            if (borrower.Text.Trim() == "")
            {
                borrowerInfo.Text =
                    "<ul style=\"margin-left:25px;\"><li>" +
                    Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_BorrowerNone") + "</li></ul>";
                return;
            }

            this.ShowBorrowerInfo();

            SetFocus(itemsLoaned);
        }

        /// <summary>
        /// Looks up the borrower by name or number and rejects zero or several matches with a
        /// message. For a single match it lists the borrower's open loans with their due dates,
        /// marking overdue ones. xDoc is reused for the loan query, so the name, number, privileges
        /// and ID are read from the borrower reply before that query runs.
        /// </summary>
        protected void ShowBorrowerInfo()
        {
            if (borrowerInfo == null) // quit if there's nowhere to report
            {
                return;
            }

            borrowerInfo.Text = "<ul style=\"margin-left:25px;\"><li>";

            if (borrowerShadow != null)
            {
                borrowerShadow.Text = borrower.Text;
            }

            // The slash joins two field names, so the text is matched against either the name or
            // the number field. Equals signs and quotes become spaces, so O'Brien is searched as
            // "O Brien" and the quoted term is not ended early.
            string query = "find '" + BorrowerTextbase.UserBorrName + "' / '" + BorrowerTextbase.UserBorrNumber + "'='" +
                           borrower.Text.Replace("=", " ").Replace("'", " ") + "'";
            XmlDocument xDoc = this.DoWebQuery(BorrowerTextbase.TextbaseName, query, "", null);

            XmlNodeList elements = xDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
            // One reply record is required; no match and several matches each end with their own
            // message and close the list markup.
            if (elements.Count == 0)
            {
                // reject the entry - or go to the next step
                borrowerInfo.Text +=
                    Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_BorrowerNoMatch") + "</li></ul>";
                return;
            }
            else if (elements.Count > 1)
            {
                // reject the entry - or go to the next step
                borrowerInfo.Text += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_BorrowerMultiple") + " " +
                                     Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_BorrowerMoreInfo") +
                                     "</li></ul>";
                return;
            }

            // Indexing [0] relies on the single record carrying each of these elements.
            string borrName = xDoc.GetElementsByTagName(BorrowerTextbase.UserBorrName, GenieTextbase.StrNamespaceQuery)[
                0].InnerText;
            string borrPrivileges =
                xDoc.GetElementsByTagName(BorrowerTextbase.UserBorrPrivileges, GenieTextbase.StrNamespaceQuery)[0].
                    InnerText;
            string borrNumber = xDoc.GetElementsByTagName(BorrowerTextbase.UserBorrNumber, GenieTextbase.StrNamespaceQuery)
                [0].InnerText;
            string borrID = xDoc.GetElementsByTagName("BorrID", GenieTextbase.StrNamespaceQuery)[0].InnerText;

            // get the loan information for this borrower
            string[] fields = new string[] {"CatTitle.LoanCatID"};
            string reserveInfo = "<br/>" + Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_LoansActive");
            // For a borrower ID of 42 this reads find '<loan borrower field>' = '42' followed by
            // the open-loan qualifier, so only loans without a return are listed.
            query = string.Format("find '{0}' = '{1}' {2}", LoanTextbase.UserLoanBorrID, borrID,
                this.loanTextbase.OpenLoanQualifier());
            // Passing the linked title field triggers the XSLT rewrite, so the title is read below
            // under its "_at_" name.
            xDoc = this.DoWebQuery(LoanTextbase.TextbaseName, query, "GenieByTitle", fields);
            elements = xDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
            if (elements.Count == 0)
            {
                reserveInfo += " " + Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedNone");
            }
            else
            {
                reserveInfo += "<ol>";
                foreach (XmlNode reserve in elements)
                {
                    string catTitle =
                        reserve[GetFieldName(LoanTextbase.TextbaseName, "CatTitle.LoanCatID", true),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string loanDue = reserve[LoanTextbase.UserLoanDateDue, GenieTextbase.StrNamespaceQuery].InnerText;
                    // An empty due date means a permanent loan, which is shown with its own label
                    // instead of a date.
                    if (loanDue == "")
                    {
                        loanDue = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_PermanentLoan");
                    }
                    else
                    {
                        // Parsed with the server's current culture. A date strictly before today
                        // is wrapped in the error style; an item due today is not marked.
                        DateTime dt = DateTime.Parse(loanDue);
                        if (DateTime.Compare(dt, DateTime.Today) < 0)
                        {
                            loanDue = "<span class='edit_error'>" + loanDue + "</span>";
                        }

                        loanDue = Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoanDue", loanDue);
                    }

                    reserveInfo += "<li>" + catTitle + " (" + loanDue + ")</li>";
                }

                reserveInfo += "</ol>";
            }


            // The result reads as name, then [number] and (privileges) when those are set, then
            // the open-loans block.
            borrowerInfo.Text += borrName;
            if (borrNumber != "")
            {
                borrowerInfo.Text += " [" + borrNumber + "]";
            }

            if (borrPrivileges != "")
            {
                borrowerInfo.Text += " (<i>" +
                                     Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_BorrowerPrivileges",
                                         borrPrivileges) + "</i>)";
            }

            borrowerInfo.Text += "<br/>" + reserveInfo;
            borrowerInfo.Text += "</li></ul>";
        }

        /// <summary>
        /// Command behind "view reserves". It replaces the items feedback with every active reserve
        /// for the entered barcodes: reserves placed on the item itself, and other reserve types
        /// placed on the item's catalog record.
        /// </summary>
        protected void ViewReserves_Command(object sender, CommandEventArgs e)
        {
            if (itemsFeedback == null) // quit if there's nowhere to report
            {
                return;
            }

            itemsFeedback.Text = "";

            if (itemsLoaned.Text.Trim() == "")
            {
                // Unlike ViewItems_Command, this message is written without list markup, and a box
                // holding only "*" is not caught here.
                itemsFeedback.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_ItemsNone");
                return;
            }

            // First show the reserve activity for these items
            string reserveInfo = Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_ReservesActive");
            // find (choice1) and ('%f3'='%v3' or ('%f4'='%v4' not choice2))

            string[] fields = new string[] {"BorrName.ResBorrID", "CatTitle.ResCatID"};
            // Entries come back trimmed, with the bullet stripped.
            string[] arrItemIDs = PutEntries(itemsLoaned.Text);
            string items = "";
            foreach (string itemID in arrItemIDs)
            {
                if (itemID.Trim() != "")
                {
                    if (items != "")
                    {
                        // Barcodes 111 and 222 give '111' / = '222', which is placed as the value
                        // part of both this qualifier and GetCatIDs' barcode search.
                        items += " / = ";
                    }

                    items += "'" + QueryTerm(itemID) + "'";
                }
            }

            if (items == "")
            {
                itemsFeedback.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_ItemsNone");
                return;
            }

            // Catalog IDs of all the matched items, joined with " / "; if no barcode matches an
            // item, this is empty and the %v4 slot is left blank.
            string catIDs = GetCatIDs(items);

            // The placeholders are replaced in turn. The query keeps active reserves that are
            // either item-type on one of the barcodes, or of another type on one of their catalog
            // IDs.
            string qualifier =
                "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item))";
            qualifier = qualifier.Replace("%f1", ReserveTextbase.UserResStatus);
            qualifier = qualifier.Replace("%f2", ReserveTextbase.UserResType);
            qualifier = qualifier.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", items);
            qualifier = qualifier.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", catIDs);
            qualifier = qualifier.Replace("%f5", ReserveTextbase.UserResType);

            XmlDocument xDoc = this.DoWebQuery(ReserveTextbase.TextbaseName, qualifier, "ReservesTable", fields);

            XmlNodeList elements = xDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
            if (elements.Count == 0)
            {
                reserveInfo += " " + Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedNone");
            }
            else
            {
                reserveInfo += "<ol>";
                foreach (XmlNode reserve in elements)
                {
                    // GetFieldName gives plain names for own fields and "_at_" names for the
                    // linked borrower and title fields, matching the rewritten reply.
                    string reqDate =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResDateRequested", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string reqBy =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "BorrName.ResBorrID", true),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string title =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "CatTitle.ResCatID", true),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string resLocation =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResLocation", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string resType =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResType", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string resItemBC =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResItemBC", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    reserveInfo += "<li>" + reqDate + " " +
                                   Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedBy", reqBy);
                    reserveInfo += Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedTitle", title);
                    // Location reserves add the location and item reserves add the barcode; any
                    // other type shows only date, borrower and title.
                    if (resType == "location")
                    {
                        reserveInfo += Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedAtLocation",
                            resLocation);
                    }
                    else if (resType == "item")
                    {
                        reserveInfo += Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedItem", resItemBC);
                    }

                    reserveInfo += "</li>";
                }

                reserveInfo += "</ol>";
            }

            itemsFeedback.Text = reserveInfo;
        }

        /// <summary>
        /// Blanks out equals signs and single quotes so the value stays one quoted term; for
        /// example a'b=c becomes "a b c".
        /// </summary>
        private static string QueryTerm(string value)
        {
            return value.Replace("=", " ").Replace("'", " ");
        }

        /// <summary>
        /// SearchArg must already be quoted, and may be several terms joined as in
        /// ViewReserves_Command. The item lookup goes through ItemTextbase.QueryX rather than
        /// DoWebQuery, and the matching items' catalog IDs come back joined with " / ".
        /// </summary>
        private static string GetCatIDs(string SearchArg)
        {
            ItemTextbase ipCI = new ItemTextbase();
            XmlElement ReturnDoc = ipCI.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = " + SearchArg, null, null);
            return ipCI.GetEntriesStringX("ItemCatID", ReturnDoc, " / ");
        }

        /// <summary>
        /// Builds the same reserve query as ViewReserves_Command for a single barcode and condenses
        /// the matches into " [Reserves: date by borrower; …]". It returns an empty string when
        /// there are none, so ShowItemInfo can append the result unconditionally.
        /// </summary>
        private string GetReserveInfo(string itemID)
        {
            // summary of the active reserves for this item
            string[] fields = new string[] {"BorrName.ResBorrID", "CatTitle.ResCatID"};
            string itemTerm = "'" + QueryTerm(itemID) + "'";
            string catIDs = GetCatIDs(itemTerm);

            string qualifier =
                "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item))";
            qualifier = qualifier.Replace("%f1", ReserveTextbase.UserResStatus);
            qualifier = qualifier.Replace("%f2", ReserveTextbase.UserResType);
            qualifier = qualifier.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", itemTerm);
            qualifier = qualifier.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", catIDs);
            qualifier = qualifier.Replace("%f5", ReserveTextbase.UserResType);

            XmlDocument xDoc = this.DoWebQuery(ReserveTextbase.TextbaseName, qualifier, "ReservesTable", fields);

            XmlNodeList elements = xDoc.GetElementsByTagName("Record", GenieTextbase.StrNamespaceQuery);
            if (elements.Count > 0)
            {
                string reserveInfo = " <i>[" + Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_Reserves") + ": ";
                bool firstTime = true;
                foreach (XmlNode reserve in elements)
                {
                    string reqDate =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResDateRequested", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string reqBy =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "BorrName.ResBorrID", true),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string resLocation =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResLocation", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    string resType =
                        reserve[GetFieldName(ReserveTextbase.TextbaseName, "ResType", false),
                            GenieTextbase.StrNamespaceQuery].InnerText;
                    // Entries are separated by "; " with no leading separator; for example two
                    // reserves give "d1 by A; d2 by B".
                    if (!firstTime)
                    {
                        reserveInfo += "; ";
                    }

                    reserveInfo += reqDate + " " +
                                   Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedBy", reqBy);
                    // Only location reserves add a location; other types show date and borrower
                    // only.
                    if (resType == "location")
                    {
                        reserveInfo += Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservedAtLocation",
                            resLocation);
                    }

                    firstTime = false;
                }

                reserveInfo += "]</i>";

                return reserveInfo;
            }

            return "";
        }

        /// <summary>
        /// Handler wired to the borrower box's TextChanged event in Page_Load; it always reloads
        /// the borrower details.
        /// </summary>
        public void Borrower_Changed(object sender, EventArgs e)
        {
            this.ShowBorrowerInfo();
        }

        /// <summary>
        /// Recomputes the due-date field from the loaned date and the selected term. For example, a
        /// term value of "14" sets the due date to the loaned date plus 14 days in
        /// LoanTextbase.DateFormat, "0" or an empty value clears it, and "-1" shows the
        /// permanent-loan text. CreateLoan later saves whatever this field holds.
        /// </summary>
        public void LoanTerm_Changed(object sender, EventArgs e)
        {
            EditFieldInterface actual = this.EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateLoaned);
            EditFieldInterface calc = this.EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
            if (loanTerm == null || actual == null || calc == null)
                return; // nothing to show here

            // Loaned-date text that DateTime.Parse cannot read throws FormatException here.
            DateTime dtActual = DateTime.Parse(actual.Text);

            // Map the input request to the loan policy in the list
            int len = 0;
            if (loanTerm.SelectedValue != "")
            {
                // Option values must be integers; int.Parse throws on anything else.
                len = int.Parse(loanTerm.SelectedValue);
            }

            if (len == 0)
            {
                calc.Text = ""; // Use a default
                return;
            }

            if (len == -1)
            {
                calc.Text = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_PermanentLoan");
                return;
            }

            DateTime dt = dtActual.AddDays(len);
            calc.Text = dt.ToString(LoanTextbase.DateFormat);
        }

        /// <summary>
        /// Command behind "check out". It first collects every validation message and stops if
        /// there is any. Otherwise, for each barcode it closes a still-open loan, creates the new
        /// loan and, when that succeeds, closes the borrower's matching reserves. It then reports
        /// the counts, marked as an error if any step added a message.
        /// </summary>
        private void CheckOut_Command(object sender, CommandEventArgs e)
        {
            string feedback = "";
            string borrID = "";

            string loanTermAltLabel = GenieFieldMaps.Instance.AltLabel(LoanTextbase.TextbaseName, "LoanTerm",
                "Term of Loan");
            string borrHistory = GenieFieldMaps.Instance.HistoryLink(BorrowerTextbase.TextbaseName);

            if (borrower == null || borrower.Text == "")
            {
                feedback = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_InfoRequired", borrHistory);
            }
            else
            {
                // An empty result means no matching borrower, and a "|" means several matched; for
                // example "12|15" is rejected as ambiguous.
                borrID = GetBorrID(borrower.Text);
                if (borrID == "")
                {
                    feedback = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_BorrowerNoMatch") + " ";
                }
                else if (borrID.IndexOf("|") >= 0)
                {
                    feedback = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_BorrowerMultiple") + " ";
                }
            }

            // Messages are appended rather than returned one at a time, so a single check can
            // report a missing borrower, missing items and a missing term together.
            if (itemsLoaned == null || itemsLoaned.Text == "")
            {
                feedback += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_ItemsNone");
            }

            // An empty value or "0" counts as no term chosen; "-1" (permanent loan) is accepted.
            if (loanTerm == null || loanTerm.SelectedItem.Value == "" || (loanTerm.SelectedItem.Value == "0"))
            {
                feedback += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_InfoRequired", loanTermAltLabel);
            }

            if (feedback != "")
            {
                EditScreenControl1.UpdateMessage(feedback, EditScreenControl.MessageType.error);
                return;
            }

            // Fields are all OK, do the loan checkout
            string sCatID = "";
            string feedbackLoanReport = "";
            string[] arrItemID = PutEntries(itemsLoaned.Text);
            int countCheckinLoans = 0;
            int countCheckoutLoans = 0;
            int countRemovedReserves = 0;

            foreach (string sItemIDUnTrim in arrItemID)
            {
                string sItemID = sItemIDUnTrim.Trim();
                if (sItemID == "")
                {
                    continue;
                }

                // Runs before CreateLoan, so an item still out on an earlier loan gets that loan
                // closed with today's return date before the new loan is created.
                countCheckinLoans += this.CheckinPrevious(sItemID, ref feedback);

                try
                {
                    // Errors inside CreateLoan are already appended to feedback; this catch only
                    // sees exceptions raised outside its own try.
                    int countCreate = CreateLoan(sItemID, borrID, ref sCatID, ref feedback);
                    countCheckoutLoans += countCreate;

                    // Reserves are closed only when exactly one loan was created, using the
                    // catalog ID that CreateLoan wrote into sCatID.
                    if (countCreate == 1)
                    {
                        countRemovedReserves += ClearReserves(borrID, sItemID, sCatID, ref feedback);
                    }
                }
                catch (Exception eX)
                {
                    Utils.LogErrors(eX);
                    if (feedback != "")
                    {
                        feedback += "<br />";
                    }

                    feedback += Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_LoanActivity",
                        feedbackLoanReport, eX.Message);
                }
            } // of loop through items 

            EditScreenControl.MessageType feedbackType;

            // Any collected message makes the whole result an error, but the counts are still
            // shown; for example, with one good and one unknown barcode the message shows the
            // not-found text followed by a count of 1.
            if (feedback != "")
            {
                feedbackType = EditScreenControl.MessageType.error;
                feedback = feedback + "<br />";
            }
            else
            {
                feedbackType = EditScreenControl.MessageType.success;
                feedback = "";
            }

            feedback += Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_RecordsAdded", countCheckoutLoans,
                historyLinkText);

            if (countCheckinLoans > 0)
            {
                feedback += " " + Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoansClosed", countCheckinLoans);
            }

            if (countRemovedReserves > 0)
            {
                feedback += " " + Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_ReservesClosed",
                    countRemovedReserves);
            }

            EditScreenControl1.UpdateMessage(feedback, feedbackType);
            // Moving focus to the reset button lets the next checkout start from a cleared screen.
            Button button = EditScreenControl1.GetButton("reset");
            if (button != null) SetFocus(button);
        }


        /// <summary>
        /// Looks for an open loan on this barcode; if one exists, it sets that loan's return date
        /// to today. It returns the number of records Update reports as changed, or 0 when there is
        /// no open loan or the update fails; in the failure case the formatted errors are appended
        /// to errReport.
        /// </summary>
        private int CheckinPrevious(string itemBC, ref string errReport)
        {
            string feedbackErrorCheckin = "ErrorText_LoanActivity";
            // Action text, built from the localized "checkin" label with an empty message, that
            // GetErrors receives for its report.
            string feedbackActionCheckin = Evdanix.Genie.Utilities.ResUtil.GetString(feedbackErrorCheckin,
                Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoanCheckin"), "");


            // Check whether the item is still on an open loan - same barcode, same textbase, and no return date
            string query = string.Format("find '{0}' = '{1}' {2}", LoanTextbase.UserLoanItemBC, QueryTerm(itemBC),
                this.loanTextbase.OpenLoanQualifier());
            XmlElement xElem = this.loanTextbase.QueryX(query, null, null);
            // Empty text means no open loan matched, so there is nothing to close.
            if (xElem.InnerText != "")
            {
                // Only record one previous open Loan for each item - multiple previous loans mean a datafile format error
                string loanID = xElem.SelectSingleNode("inmr0:record/inmr0:LoanID", loanTextbase.NamespaceManager).
                    InnerText;
                // Clearing first drops whatever record the shared loanTextbase still holds, so the
                // update carries only this loan ID and its return date.
                this.loanTextbase.ClearDocument();
                this.loanTextbase.CreateRecord(loanID);
                this.loanTextbase.AddElement(LoanTextbase.UserLoanDateReturned,
                    GenieAppConfig.Instance.GetToday());

                int intChange = this.loanTextbase.Update();
                if (intChange > 0)
                {
                    return intChange;
                }
                else
                {
                    string feedbackLoanReport = this.loanTextbase.GetErrors(feedbackActionCheckin);
                    if (feedbackLoanReport != "")
                    {
                        errReport = errReport + feedbackLoanReport;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Finds the item by barcode and sets sCatID to its catalog ID. It then builds a new loan
        /// record from the barcode, borrower ID, catalog ID, term and due date, plus every other
        /// field on the screen, saving persisted field values as cookies along the way, and adds
        /// the record. It returns 1 when AddSingle returns a non-empty result; otherwise it returns
        /// 0 with the reason appended to errReport.
        /// </summary>
        private int CreateLoan(string itemBC, string sBorrID, ref string sCatID, ref string errReport)
        {
            // Used only as a set of names: the values are empty strings, but a present key gives a
            // non-null lookup. The generic field copy below therefore skips these fields, because
            // they are set explicitly here.
            Hashtable specialFields = new Hashtable(6);
            specialFields.Add("LoanBorrID", "");
            specialFields.Add("LoanDateDue", "");
            specialFields.Add("LoanIfPermanent", "");
            specialFields.Add("LoanTerm", "");
            specialFields.Add("LoanItemBC", "");
            specialFields.Add("LoanCatID", "");

            // Only the item ID, catalog ID and barcode are requested from the item lookup.
            string[] arrFields = new string[3] {"ItemID", ItemTextbase.UserItemCatID, ItemTextbase.UserItemBarCode};

            string feedbackActionLoad = "";
            try
            {
                // The progress text is updated at each stage, so a caught exception reports
                // whether it happened while searching for the item or while creating the loan.
                feedbackActionLoad = Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoanSearching",
                    itemHeading);

                ItemTextbase itemTextbase = new ItemTextbase();
                XmlElement xItem = itemTextbase.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = '" + QueryTerm(itemBC) + "'",
                    arrFields, null);
                // Empty text means no item carries this barcode; the not-found message is appended
                // and no loan is created.
                if (xItem.InnerText == "")
                {
                    if (errReport != "")
                    {
                        errReport = errReport + "<br />";
                    }

                    errReport = errReport + Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_NotFound", itemBC);
                    return 0;
                }

                // Several catalog IDs on one item would end up space-joined in sCatID, which is
                // also what ClearReserves receives.
                sCatID = itemTextbase.GetEntriesStringX("ItemCatID", xItem, " ").Trim();

                feedbackActionLoad = Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoanCreating", itemBC);

                // The shared document may still hold the checkin record from CheckinPrevious or
                // the previous item's loan, so it is cleared before the new record is created.
                this.loanTextbase.ClearDocument();
                this.loanTextbase.CreateRecord();

                this.loanTextbase.PutEntriesX("LoanItemBC", itemBC);
                this.loanTextbase.PutEntriesX("LoanBorrID", sBorrID);
                this.loanTextbase.PutEntriesX("LoanCatID", sCatID);

                // A permanent loan stores the permanent flag with an empty due date. Any other
                // term stores the term value and the due-date text that LoanTerm_Changed placed on
                // the screen.
                if (loanTerm.SelectedItem.Value == "-1")
                {
                    this.loanTextbase.PutEntriesX("LoanIfPermanent", "Yes");
                    this.loanTextbase.PutEntriesX("LoanDateDue", "");
                }
                else
                {
                    this.loanTextbase.PutEntriesX("LoanTerm", loanTerm.SelectedItem.Value);
                    EditFieldInterface actual = this.EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
                    if (actual != null)
                        this.loanTextbase.PutEntriesX("LoanDateDue", actual.Text);
                }

                // do a single pass through persists
                foreach (string name in specialFields.Keys)
                {
                    // Maps each internal field name to the name the screen uses, so the matching
                    // screen field can be found.
                    string sUIAppName = GenieFieldMaps.Instance.AltName(LoanTextbase.TextbaseName, name);

                    // need to call the text box interface.
                    EditFieldInterface efi = this.EditScreenControl1.GetFieldInterface(sUIAppName);
                    if (efi != null && efi.NeedPersists && efi.IsTextBox)
                    {
                        // replace the editable text version of the LoanBorrID with the BorrID
                        if (name == "LoanBorrID")
                        {
                            // The cookie keeps the typed borrower text (name or number) rather
                            // than the resolved ID, so the box is refilled with what the user
                            // entered.
                            Utils.SetPersistsCookie(efi.AppName, borrower.Text);
                        }
                        else
                        {
                            Utils.SetPersistsCookie(efi.AppName, efi.Text);
                        }
                    }
                }

                Hashtable fieldCollection = this.EditScreenControl1.FieldCollection;
                // Every other screen field is copied into the record except LoanID, so a field
                // added to the screen layout is saved without changes here.
                foreach (object key in fieldCollection.Keys)
                {
                    EditFieldInterface field = (EditFieldInterface) fieldCollection[key];
                    if (specialFields[field.AppName] == null && field.AppName != "LoanID")
                    {
                        this.loanTextbase.PutEntriesX(field.AppName, field.Text);
                        if (field.NeedPersists && field.IsTextBox)
                        {
                            Utils.SetPersistsCookie(field.AppName, field.Text);
                        }
                    }
                }

                // add this one record
                string sAddResult = this.loanTextbase.AddSingle();
                if (sAddResult != "")
                {
                    return 1;
                }
                else
                {
                    string feedbackLoanReport =
                        this.loanTextbase.GetErrors(Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_LoanActivity",
                            feedbackActionLoad, ""));
                    // add in a break if the errors are not empty
                    if (feedbackLoanReport != "")
                    {
                        if (errReport != "")
                        {
                            errReport = errReport + "<br />";
                        }

                        errReport = errReport + feedbackLoanReport;
                    }
                }
            }
            catch (Exception eX)
            {
                // An exception is logged, then reported with the current progress text, and the
                // method falls through to return 0.
                Utils.LogErrors(eX);

                if (errReport != "")
                {
                    errReport = errReport + "<br />";
                }

                errReport = errReport + Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_LoanActivity",
                    feedbackActionLoad, eX.Message);
            }

            return 0;
        }

        /// <summary>
        /// Finds this borrower's active reserves on this item, either item-type on the barcode or
        /// another type on its catalog ID, and closes them in a single Update, giving each today's
        /// loan date and a closed status. Reserves held by other borrowers do not match the query
        /// and stay open. It returns the count Update reports.
        /// </summary>
        private int ClearReserves(String sBorrID, String sItemID, String sCatID, ref String errReport)
        {
            int countClearReserves = 0;
            // clear the reserve on successful checkout
            string feedbackActionClear = Evdanix.Genie.Utilities.ResUtil.GetString("LabelText_LoanUpdating",
                reserveHeading);

            // Same qualifier as the reserve views, plus a final clause that limits the result to
            // the borrower who is checking out.
            string queryReserve =
                "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item)) and ('%f6'='%v5')";
            queryReserve = queryReserve.Replace("%f1", ReserveTextbase.UserResStatus);
            queryReserve = queryReserve.Replace("%f2", ReserveTextbase.UserResType);
            queryReserve = queryReserve.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", "'" + QueryTerm(sItemID) + "'");
            queryReserve = queryReserve.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", sCatID);
            queryReserve = queryReserve.Replace("%f5", ReserveTextbase.UserResType);
            queryReserve = queryReserve.Replace("%f6", ReserveTextbase.UserResBorrID).Replace("%v5", sBorrID);
            ReserveTextbase reserveTextbase = new ReserveTextbase();
            XmlElement resX = reserveTextbase.QueryX(queryReserve, null, null);
            if (reserveTextbase.NumRecs(resX) > 0)
            {
                // IDs come back space-joined and are split into one update record each; for
                // example "5 9" gives two records.
                string IDs = reserveTextbase.GetEntriesStringX("ResID", resX, " ");
                string[] reserveIDs = IDs.Split(' ');
                reserveTextbase.ClearDocument();
                foreach (string sReserveID in reserveIDs)
                {
                    reserveTextbase.CreateRecord(sReserveID);
                    reserveTextbase.PutEntriesX("ResDateLoaned", GenieAppConfig.Instance.GetToday());
                    reserveTextbase.PutEntriesX("ResStatus", "closed");
                }

                // All closed reserves are sent in one Update, and its changed count is added to
                // the total.
                int rcu = reserveTextbase.Update();
                countClearReserves += rcu;

                // Even if there were no errors with the update, there may be some information about loaning when another user has the item on reserve. 
                string feedbackReserveErrors =
                    reserveTextbase.GetErrors(Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_LoanActivity",
                        feedbackActionClear, ""));
                // Error text is appended even when the update succeeded, separated from earlier
                // messages by a line break.
                if (feedbackReserveErrors != "")
                {
                    if (errReport != "")
                    {
                        errReport = errReport + "<br />";
                    }

                    errReport = errReport + feedbackReserveErrors;
                }
            }

            return countClearReserves;
        }

        private void Reset_Command(object sender, CommandEventArgs e)
        {
            // Redirecting reloads the page as a fresh request, so IsPostBack is false and
            // Page_Load resets every field and label.
            Response.Redirect("loans_checkout.aspx", true);
        }

        /// <summary>
        /// Encapsulation for repeated WebQeuery calls
        /// </summary>
        /// <param name="textbaseName">Textbase Name of the data to query</param>
        /// <param name="strQuery">Qualifier string</param>
        /// <param name="reportName">Report format</param>
        /// <param name="secondaryFields">Array of Linked fields to search on</param>
        /// <returns></returns>
        private XmlDocument DoWebQuery(string textbaseName, string strQuery, string reportName,
            string[] secondaryFields)
        {
            // Fix the query
            string strParam = "&AC=QBE_QUERY" +
                              "&QY=" + Server.UrlEncode(strQuery) +
                              "&TN=" + textbaseName +
                              "&RF=" + reportName +
                              "&XM=1" +
                              "&XE=2" +
                              "&MF=" + Evdanix.Genie.Utilities.ResUtil.GetCultureMsgFile(true);

            // Call Web Publisher Pro using HttpWebRequest with NT credentials and get the XML result
            string strServerUrl = Evdanix.Genie.Utilities.Keys.WppDll() + "?" + strParam;
            // The parameter string starts with "&", so the URL reads host, query path, then
            // "?&AC=…". Only the query text is URL-encoded; the textbase and report names are
            // inserted as given.
            string strAbsoluteUrl = GenieAppConfig.Instance.GetWebApplicationHostUrl() + strServerUrl;

            HttpWebRequest req = (HttpWebRequest) WebRequest.Create(strAbsoluteUrl);
            req.Credentials = Evdanix.Genie.Utilities.Keys.GetCredentials();
            // A non-success HTTP status makes GetResponse throw WebException, which reaches the
            // caller; ShowItemInfo, for example, catches it per barcode.
            HttpWebResponse res = (HttpWebResponse) req.GetResponse();

            XmlDocument xDocXml = new XmlDocument();
            // With no resolver, DTDs or external entities referenced by the reply are not fetched.
            xDocXml.XmlResolver = null;
            xDocXml.Load(res.GetResponseStream());
            res.Close();

            // Without linked fields the raw reply is returned, and element names are read exactly
            // as the server sent them.
            if (secondaryFields == null)
            {
                return xDocXml;
            }

            // if there are linked fields, then interpret the response using the XSLT to fix references "CatTitle.CatTitle" arriving as referring to TextbaseName=CatTitle Field=CatTitle
            XslCompiledTransform xslCTransform = new XslCompiledTransform();
            // The stylesheet is rebuilt for every call, with one template per requested linked
            // field.
            xslCTransform.Load(this.BuildTransform(textbaseName, secondaryFields));

            StringBuilder transformBuilder = new StringBuilder();
            using (StringWriter reformatted = new StringWriter(transformBuilder))
            {
                xslCTransform.Transform(xDocXml, null, reformatted);
            }

            // StringWriter reports UTF-16, so an XML declaration written by the transform names
            // the same encoding as these Unicode bytes.
            byte[] bytesString = Encoding.Unicode.GetBytes(transformBuilder.ToString().ToCharArray());
            // But the document cannot be loaded directly as an inmr0: query/response returned - it must be turned into an inmr query/response through an XSLT as displayed above
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(new MemoryStream(bytesString));
            return xDoc;
        }

        /// <summary>
        /// Looks up the borrower by name or number in the same way as ShowBorrowerInfo and joins
        /// every BorrID found with "|". For example, two matches 12 and 15 give "12|15", and no
        /// match gives "".
        /// </summary>
        private string GetBorrID(string BorrName)
        {
            // Query for the borrower name, expecting one BorrName in the textbase
            string query = "find '" + BorrowerTextbase.UserBorrName + "' / '" + BorrowerTextbase.UserBorrNumber +
                           "'='" + BorrName.Replace("=", " ").Replace("'", " ") + "'";
            XmlDocument xDoc = this.DoWebQuery(BorrowerTextbase.TextbaseName, query, "", null);

            XmlNodeList elements = xDoc.GetElementsByTagName("BorrID", GenieTextbase.StrNamespaceQuery);
            string result = "";
            foreach (XmlNode node in elements)
            {
                if (result != "")
                {
                    result += "|";
                }

                result += node.InnerText;
            }

            return result;
        }

        /// <summary>
        /// Turns a field spec into the element name used in replies. For example,
        /// "CatTitle.ItemCatID" becomes the alternative name of CatTitle in the textbase that
        /// GetSecondaryTextbaseName finds for ItemCatID, joined by "_at_" (SubstDot true) or "."
        /// (false) to the alternative name of ItemCatID in TextbaseName. A name without a dot, or
        /// whose dot is its first character, is simply mapped in TextbaseName.
        /// </summary>
        protected static string GetFieldName(string TextbaseName, string OriginalName, bool SubstDot)
        {
            // the translations of CatTitle.ItemCatID so that it will be caught by the XSLT
            int intDotPos = OriginalName.IndexOf(".");
            string result;
            // Identify the field
            if (intDotPos > 0)
            {
                // user interface name of the field in the primary textbase
                String firstField = OriginalName.Substring(0, intDotPos);
                String secondField = OriginalName.Substring(intDotPos + 1);
                String textbaseName = Utils.GetSecondaryTextbaseName(secondField);
                if (SubstDot)
                {
                    result = Global.AppConfig.AltName(textbaseName, firstField) + "_at_" +
                             Global.AppConfig.AltName(TextbaseName, secondField);
                }
                else
                {
                    result = Global.AppConfig.AltName(textbaseName, firstField) + "." +
                             Global.AppConfig.AltName(TextbaseName, secondField);
                }
            }
            else
            {
                result = Global.AppConfig.AltName(TextbaseName, OriginalName);
            }

            return result;
        }


        /// <summary>
        /// Loads FixLinked.xsl from the page's folder and adds one template per linked field to its
        /// root. Each template matches the dotted element name and writes the same text under the
        /// "_at_" name, which is the form the readers look up. The file must declare the inm
        /// prefix, because the generated match and name attributes use it.
        /// </summary>
        private XmlDocument BuildTransform(string TextbaseName, string[] Fields)
        {
            // load the xslt
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(Server.MapPath("FixLinked.xsl"));
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xDoc.NameTable);
            namespaceManager.AddNamespace("xs", "http://www.w3.org/1999/XSL/Transform");
            namespaceManager.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");

            // Looked up as xs:stylesheet in the XSLT namespace; a root written as xsl:transform
            // would not be found here.
            XmlNode xNode = xDoc.SelectSingleNode("xs:stylesheet", namespaceManager);

            // select first element to which we can add child elements. This is now an XSLT: build some elements!
            foreach (string sFieldName in Fields)
            {
                string sOut = GetFieldName(TextbaseName, sFieldName, false);
                string sIn = GetFieldName(TextbaseName, sFieldName, true);
                // Two independent structures - the template is appended to the stylesheet, the standard output element created as a child of the template
                XmlElement xTemplateNew = xDoc.CreateElement("xs:template",
                    "http://www.w3.org/1999/XSL/Transform");
                xTemplateNew.SetAttribute("match", "inm:" + sOut);
                XmlNode xTemplateNode = xNode.AppendChild(xTemplateNew);

                XmlElement xElemNew = xDoc.CreateElement("xs:element",
                    "http://www.w3.org/1999/XSL/Transform");
                xElemNew.SetAttribute("name", "inm:" + sIn);
                XmlNode xElemNode = xTemplateNode.AppendChild(xElemNew);


                XmlElement xValueNew = xDoc.CreateElement("xs:value-of",
                    "http://www.w3.org/1999/XSL/Transform");
                // Outputs the matched element's text, so only the element name changes.
                xValueNew.SetAttribute("select", ".");
                xElemNode.AppendChild(xValueNew);
            }

            return xDoc;
        }


        /// <summary>
        /// Splits multi-line field text into entries, trimming each and removing one leading
        /// bullet. For example, "*111\r\n*222\r\n" gives "111", "222" and a final empty entry;
        /// empty entries are kept, and callers skip them.
        /// </summary>
        private string[] PutEntries(string FieldValue)
        {
            string s = FieldValue;

            string[] arr;
            arr = s.Split(EditViewSeparator[0]);
            for (int i = 0; i <= arr.GetUpperBound(0); i++)
            {
                arr[i] = arr[i].Trim();
                if (arr[i] != "" && arr[i].StartsWith(EditViewBullet))
                {
                    arr[i] = arr[i].Remove(0, EditViewBullet.Length);
                }
            }

            return arr;
        }
    }
}
