/*
 * Shows the catalog records held in the session cart and runs actions on them. Each load checks
 * search permission, reads the cart table from Session["CatalogCart"] and clears it if empty. On
 * the first request it fills the action dropdown and stores the cart query string, then hands
 * record display to ReportControl1 along with a callback for removing items. GoButton_Click
 * dispatches the chosen action. Request and email actions open setup panels whose send buttons
 * build an HTML message from the DataSet in Session["TextbaseData"]. Downloads write XML or CSV
 * straight into the response, and print actions redirect; any change to the cart is written back
 * to the session so it survives the next request.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    /// <summary>
    /// Summary description for catalog_cart.
    /// </summary>
    public class catalog_cart : System.Web.UI.Page
    {
        #region Page variables
        /// <summary>
        /// Record data with one child table per field, reloaded from Session["TextbaseData"] on
        /// postbacks while SummaryPanel is visible and again in the send handlers. CartDataView is
        /// its "Record" table's default view.
        /// </summary>
        protected DataSet CartData;
        protected DataView CartDataView;
        protected HtmlInputHidden QueryStringCtrl;
        protected HtmlForm form1;
        protected HyperLink BackToSearchPage;
        protected System.Web.UI.WebControls.Image BackToSearchResultsImage;
        protected HyperLink BackToSearchResults;
        protected System.Web.UI.WebControls.Image BackToFullRecordImage;
        protected HyperLink BackToFullRecord;
        protected Panel ControlPanel;
        protected Button ClearAllButton;
        protected DropDownList ActionList;
        protected Button GoButton;
        protected Label UpdateLabel;
        protected Panel UpdatePanel;
        protected Panel SummaryPanel;
        protected DataGrid CartGrid;
        protected LinkButton PrevTop;
        protected LinkButton NextTop;
        protected LinkButton PrevBot;
        protected LinkButton NextBot;
        protected Label LinkSpacerTop;
        protected Label LinkSpacerBot;
        protected Panel RequestSetupPanel;
        protected Panel PanelTo;
        protected DropDownList AddrToList;
        protected Button RequestSendButton;
        protected Button RequestCancelButton;
        protected TextBox RequestMessage;
        protected TextBox RequestSender;
        protected Panel EmailSetupPanel;
        protected Button EmailSendButton;
        protected Button EmailCancelButton;
        protected TextBox EmailSender;
        protected TextBox EmailTo;
        protected TextBox EmailSubject;
        protected TextBox EmailMessage;
        protected HtmlInputHidden EmailFormatCtrl;
        /// <summary>
        /// Field name that HasContent combines with "_Column" to pick the column it tests in
        /// CurrentDataView.
        /// </summary>
        protected string CurrentField;
        protected Label SummaryLabel;
        protected Label EmailStatusLabel;
        /// <summary>
        /// Cart rows kept in Session["CatalogCart"]; RemoveFromCart matches record IDs against
        /// column 0. It is set to null whenever the cart is found empty or cleared.
        /// </summary>
        protected DataTable MyCart;
        protected DataView CurrentDataView;
        protected NavbarUserControl NavbarUserControl1;
        protected ReportControl ReportControl1;
        protected Label lblPageHeader;
        /// <summary>
        /// Reading textbaseName here is possible because static fields are initialized before any
        /// instance field initializer runs.
        /// </summary>
        private string heading = GenieFieldMaps.Instance.Heading(textbaseName);
        protected string Heading
        {
            // Configured heading prefix followed by the textbase heading; Page_Load copies it into
            // lblPageHeader on every request.
            get { return Global.AppConfig.GenieHeading(true) + heading; }
        }
        protected static string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_InfoCart");
            }
        }
        /// <summary>
        /// Cookie name used to remember the sender address; RequestItems and EmailItems read it to
        /// prefill the sender box, and both send handlers write it after a successful send.
        /// </summary>
        private string EmailCookie = "GenieEmailSender";
        /// <summary>
        /// Cookie name used to remember the library address a request was last sent to;
        /// BuildRequestToList reads it to preselect the recipient.
        /// </summary>
        private string LibraryEmail = "GenieLibraryEmail";
        /// <summary>
        /// Key passed to every configuration lookup for cart actions, field lists, link text and
        /// library addresses.
        /// </summary>
        private string CartKey = "Library";
        private string thisPage = "catalog_cart.aspx";
        /// <summary>
        /// True lays out each field as an HTML table row in outgoing mail; false uses inline lines
        /// with &lt;br /&gt;. GoButton_Click resets it to true, and the send handlers set it false
        /// when the selected action's "UseTable" attribute is "false".
        /// </summary>
        private bool bUseTable = true;
        private static string textbaseName = Evdanix.Genie.Components.CatalogTextbase.TextbaseName;
        /// <summary>
        /// Message shown whenever there is nothing in the cart to act on.
        /// </summary>
        private string MsgCartEmpty = ResUtil.GetString("ErrorText_CartNoItems");
        #endregion

        #region Web Form Designer generated code

        /// <summary>
        /// Handlers are wired before base.OnInit so the Load handler is attached before the Load
        /// event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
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
        private void InitializeComponent()
        {
            this.CartData = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(this.CartData)).BeginInit();

            this.CartData.DataSetName = "NewDataSet";
            this.CartData.Locale = new System.Globalization.CultureInfo("en-US");

            this.ClearAllButton.Click += new System.EventHandler(this.ClearAllButton_Click);
            this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
            this.RequestSendButton.Click += new System.EventHandler(this.RequestSendButton_Click);
            this.RequestCancelButton.Click += new System.EventHandler(this.RequestCancelButton_Click);
            this.EmailSendButton.Click += new System.EventHandler(this.EmailSendButton_Click);
            this.EmailCancelButton.Click += new System.EventHandler(this.EmailCancelButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);

            ((System.ComponentModel.ISupportInitialize)(this.CartData)).EndInit();
        }
        #endregion

        #region Page event handlers

        /// <summary>
        /// Runs on every request in a fixed order: reset back links, check access, check the cart,
        /// do first-load or postback setup, configure the report control, then bind the page.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

            // All back links start hidden; only the session flag below or the cookies read in
            // ConstructHyperlinks make them visible again.
            BackToFullRecordImage.Visible = false;
            BackToFullRecord.Visible = false;
            BackToSearchResultsImage.Visible = false;
            BackToSearchResults.Visible = false;

            // A FullDisplay value of "true" or "false" shows the link back to the report page with
            // AC=QBE_QUERY; a missing or any other value leaves it hidden.
            if (Session["FullDisplay"] != null)
            {
                // Check isism results page
                if (Session["FullDisplay"].ToString() == "true")
                {
                    BackToSearchResults.Visible = true;
                    BackToSearchResults.NavigateUrl = "catalog_report.aspx?AC=QBE_QUERY";
                    BackToSearchResultsImage.Visible = true;
                }

                // Check isism results page
                if (Session["FullDisplay"].ToString() == "false")
                {
                    BackToSearchResults.Visible = true;
                    BackToSearchResults.NavigateUrl = "catalog_report.aspx?AC=QBE_QUERY";
                    BackToSearchResultsImage.Visible = true;

                }
            }

            // Response.Redirect(url) ends the request, so no cart code runs for users who may not
            // search this textbase.
            if (!Utilities.Keys.CanSearch(textbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            


            // A null table and a table with zero rows are both treated as empty. Storing null back
            // lets later code treat a null cart as empty. The stored record data is dropped and
            // the report control hidden.
            MyCart = (DataTable)Session["CatalogCart"];
            if (MyCart == null || MyCart.Rows.Count <= 0)
            {
                // Cart is empty - no use in being here..
                UpdateLabel.Text = MsgCartEmpty;
                UpdateLabel.CssClass = "edit_error";
                MyCart = null;
                Session["CatalogCart"] = MyCart;
                Session["CartData"] = null;
                ReportControl1.Visible = false;
            }

            // The dropdown items and back links are set only on the first request; on postbacks
            // the dropdown keeps its items through view state. The query string is stored under
            // "InfoCartSearchString", the key name later passed to ReportControl1 and to
            // batch_print.aspx.
            if (!IsPostBack)
            {
                BuildCartActionList();
                // WPP DLL Build a query using entered ids delimited by spaces
                // We want the ids to be the normal sort order for the textbase.
                Session["InfoCartSearchString"] = Utils.BuildCartQueryString("", true);
                ConstructHyperlinks();
            }
            else
            {
                // Postbacks need the record DataSet again before binding, but only while the
                // summary panel is shown. GoButton_Click relies on CartData being loaded here.
                if (SummaryPanel.Visible)
                {
                    CartData = (DataSet)Session["TextbaseData"];
                    if (CartData != null)
                    {
                        CartDataView = CartData.Tables["Record"].DefaultView;
                        this.DataBind();
                    }
                }
            }

            // A new page instance serves each request, so the report settings and the removal
            // callback are registered again on every load.
            ReportControl1.SetReportData("InfoCartBrief", "CatalogFull", textbaseName, "CatID", "InfoCartSearchString", "RecordID");
            ReportControl1.AddRemoveFromCartHandler(new ReportControl.RemoveFromCartHandler(RemoveFromCart));


            lblPageHeader.Text = this.Heading;

            //if this is a textbase enabled query_screen go back to it
            BackToSearchPage.Text = ResUtil.GetString("LabelText_CatalogSearch");
            // When the textbase has a query screen, the back link is pointed at it. A link
            // "search.aspx" becomes "search.aspx?QueryScreen=<name>&RestoreQuery=1". A link that
            // already has a query keeps its parameters, with only QueryScreen replaced.
            if (Utils.GetQueryScreenName(textbaseName) != null)
            {
                int quePos = BackToSearchPage.NavigateUrl.IndexOf('?');

                if (quePos == -1) {

                    BackToSearchPage.NavigateUrl += "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";
                }
                else
                {

                    // Remove keeps the text after '?', while Substring keeps everything up to and
                    // including '?', so the rebuilt parameters are appended after the '?'.
                    string startQueries = BackToSearchPage.NavigateUrl.Remove(0, quePos + 1);
                    BackToSearchPage.NavigateUrl = BackToSearchPage.NavigateUrl.Substring(0, quePos + 1);
                    QueryCollection queryCollection = new QueryCollection(startQueries);
                    queryCollection.ReplaceParamVal("QueryScreen", Utilities.Utils.GetQueryScreenName(textbaseName));
                    BackToSearchPage.NavigateUrl += queryCollection.ToString();
                }

            }

            // Binds the whole page, including the header and any binding expressions that use
            // CartDataView.
            this.DataBind();
        }
        #endregion

        #region Build cart screen methods
        /// <summary>
        /// Set the cart action dropdown list to the authorized actions.
        /// </summary>
        private void BuildCartActionList()
        {
            // Each configured row gives the action key in column 0 and its display text in column
            // 1.
            DataTable dtActions = GenieAppConfig.Instance.GetCartActions(CartKey);
            ListItem SelectedItem = null;
            Hashtable usedValues = new Hashtable();

            for (int i = 0; i < dtActions.Rows.Count; i++)
            {
                // A duplicate key is reported with the config file name and the key, but the item
                // is still added, so the list can show it twice.
                if (usedValues.ContainsKey(dtActions.Rows[i][0].ToString()))
                {
                    UpdateLabel.Text = ResUtil.GetString("ErrorText_CartConfig", GenieAppConfig.Instance.AppConfigFile, dtActions.Rows[i][0].ToString());
                    UpdateLabel.CssClass = "edit_error";
                }
                else
                {
                    usedValues.Add(dtActions.Rows[i][0].ToString(), "");
                }
                ListItem item = new ListItem(dtActions.Rows[i][1].ToString(), dtActions.Rows[i][0].ToString());
                ActionList.Items.Add(item);
                // A non-empty "Type" request parameter preselects the first item whose key equals
                // it. For example, Type=EmailText selects the first EmailText row, and later
                // duplicates are ignored.
                if (Request.Params["Type"] != null && Request.Params["Type"] != "")
                {
                    if (Request.Params["Type"] == dtActions.Rows[i][0].ToString() && SelectedItem == null)
                    {
                        SelectedItem = item;
                    }
                }
            }
            if (SelectedItem != null)
            {
                SelectedItem.Selected = true;
            }

            ActionList.Attributes.Add("title", "Select action");
        }

        private string GetFieldName(string OriginalName)
        {
            // Maps a textbase field name to its configured alternate name. The data relations
            // ("Record_<name>") and columns ("<name>_Column") are looked up under this mapped
            // name.
            return Global.AppConfig.AltName(textbaseName, OriginalName);
        }
        #endregion

        #region Summary report methods
        protected bool HasContent()
        {
            // Short-circuit evaluation means an empty view returns false without indexing row 0.
            // Otherwise the result is true only when the first row's column for CurrentField is
            // non-empty.
            return (CurrentDataView.Count != 0 && CurrentDataView[0][CurrentField + "_Column"].ToString() != "");
        }
        #endregion

        #region Register delegate functions
        /// <summary>
        /// Delegate for removing a record from Cart.
        /// </summary>
        /// <param name="id">String contining the RecordID of the record to remove from Cart</param>
        /// <returns></returns>
        protected bool RemoveFromCart(string id)
        {
            // Removes the cart row whose first column equals id. It is handed to ReportControl1 as
            // the remove callback.
            bool recordRemoved = false;
            if (MyCart != null)
            {
                foreach (DataRow dr in MyCart.Rows)
                {
                    // The loop breaks right after Remove because changing the Rows collection
                    // while a foreach enumerates it would make the next step throw; only the first
                    // matching row is removed.
                    if (dr[0].ToString() == id)
                    {
                        MyCart.Rows.Remove(dr);
                        recordRemoved = true;
                        break;
                    }
                }

                if (recordRemoved == true)
                {

                    // The shrunk table is saved before the redirect, so the reloaded page builds
                    // its query and display from the remaining rows.
                    Session["CatalogCart"] = MyCart;
                    Response.Redirect(thisPage + "?AC=QBE_QUERY");
                }
            }
            return recordRemoved;
        }
        #endregion

        #region Button click handlers

        private void ClearAllButton_Click(object sender, System.EventArgs e)
        {
            // Nulling the session cart and redirecting without a query makes the next load show
            // the empty-cart message.
            MyCart = null;
            Session["CatalogCart"] = MyCart;
            Response.Redirect(thisPage);
        }

        private void GoButton_Click(object sender, System.EventArgs e)
        {
            // Both the cart rows and the loaded record data must be present, since every action
            // reads records from CartData or the cart query. CartData is only loaded on postbacks
            // while SummaryPanel is visible.
            if (MyCart == null || MyCart.Rows.Count < 1 ||
                CartData == null || CartData.Tables["Record"].Rows.Count == 0)
            {
                UpdateLabel.Text = MsgCartEmpty;
                UpdateLabel.CssClass = "edit_error";
                return;
            }
            // Clears earlier status and mail errors and restores table layout before any action
            // runs.
            UpdateLabel.Text = ResUtil.GetString("StatusText_Placeholder");
            UpdateLabel.CssClass = "update_default";
            EmailStatusLabel.Text = "";
            bUseTable = true;

            // Built-in keys map straight to actions. Any other key is looked up in the
            // configuration, where its "Type" attribute chooses label printing or report printing.
            switch (ActionList.SelectedValue)
            {
                case "Request":
                    RequestItems();
                    break;
                case "EmailText":
                    EmailItems("Text");
                    break;
                case "EmailLink":
                    EmailItems("Link");
                    break;
                case "DownloadXml":
                    DownloadXml();
                    break;
                case "DownloadCsv":
                    DownloadCsv();
                    break;
                case "Print":
                    PrintItems();
                    break;
                default:
                    //Check if custom type is "label" - print labels
                    if (GenieAppConfig.Instance.GetCartActionAttribute(CartKey, ActionList.SelectedValue, "Type").ToLower() == "label")
                    {
                        // Errors raised while starting label printing are shown formatted in
                        // UpdateLabel and logged.
                        try
                        {
                            PrintLabels(ActionList.SelectedValue);
                        }
                        catch (Exception ex)
                        {
                            UpdateLabel.Text = Utils.FormatErrorDisplay(ex.Message);
                            Utils.LogErrors(ex);
                        }
                    }
                    else if (GenieAppConfig.Instance.GetCartActionAttribute(CartKey, ActionList.SelectedValue, "Type").ToLower() == "print")
                    {
                        // The configured "Report" attribute of the action names the report passed
                        // to the batch print page.
                        string reportName = GenieAppConfig.Instance.GetCartActionAttribute(CartKey, ActionList.SelectedValue, "Report");
                        try
                        {
                            PrintReport(reportName);
                        }
                        catch (Exception ex)
                        {
                            UpdateLabel.Text = Utils.FormatErrorDisplay(ex.Message);
                            Utils.LogErrors(ex);
                        }
                    }
                    else
                    {
                        // Keys that are neither built in nor of type label or print produce an
                        // error naming the key.
                        UpdateLabel.Text = ResUtil.GetString("ErrorText_CartActionInvalid", ActionList.SelectedValue);
                        UpdateLabel.CssClass = "edit_error";
                    }
                    break;
            }
        }

        private void PrintLabels(string Type)
        {
            // The action key itself is passed as LabelName.
            string labelPage = "BookLabel.aspx?LabelName=" + Type;

            Response.Redirect(labelPage);
        }

        private void PrintReport(string reportName)
        {
            // Passes the session key name InfoCartSearchString, not the query itself, along with
            // the textbase and report names.
            string labelPage = "batch_print.aspx?TextbaseName=" + Components.CatalogTextbase.TextbaseName + "&SessionID=InfoCartSearchString&ReportName=" + reportName;

            Response.Redirect(labelPage);
        }
        #endregion

        #region Email actions
        /// <summary>
        /// Appends one field of one record to sb as HTML mail text. CatID is read directly from the
        /// record row; every other field comes from the child view reached through relation
        /// "Record_&lt;mapped name&gt;".
        /// </summary>
        private void DoEmailRow(System.Text.StringBuilder sb, DataRowView dataRow, string TbField)
        {
            string localField = GetFieldName(TbField);
            string localCaption = Global.AppConfig.AltLabel(textbaseName, TbField, TbField);
            // Spaces become &nbsp; so a caption is not wrapped, and a colon is added.
            localCaption = localCaption.Replace(" ", "&nbsp;") + ":";
            DataView dvLocal = new DataView();
            string sw = "";

            string resetCaption;

            // The two templates take the caption as {0} and the value as {1}: a right-aligned
            // table row, or an inline line ending in <br />.
            if (bUseTable)
            {
                resetCaption = "<tr><td align='right' valign='top'>{0}</td><td align='left' valign='top'>{1}</td></tr>\r\n";
            }
            else
            {
                resetCaption = "{0} {1}<br />\r\n";
            }
            try
            {
                if (TbField == "CatID")
                {
                    sw = dataRow["CatID"].ToString();
                }
                else
                {
                    dvLocal = dataRow.CreateChildView("Record_" + localField);
                }
                if (sw != "")
                {
                    // "<" is escaped to &lt; so record text cannot be read as HTML tags.
                    sb.Append(string.Format(resetCaption, localCaption, sw.Replace("<", "&lt;")));
                }
                else
                {
                    // Empty values are skipped. Only the first written value carries the caption;
                    // later ones are indented with two &nbsp;. For example, Author values "A" and
                    // "B" give rows "Author:" | A and "&nbsp;&nbsp;" | B.
                    foreach (DataRowView dr in dvLocal)
                    {
                        if ((string)dr[localField + "_Column"] != "")
                        {
                            string sTypeBuf = ((string)dr[localField + "_Column"]).Replace("<", "&lt;");
                            // Title values are shown in bold.
                            if (TbField == "CatTitle")
                            {
                                sTypeBuf = "<b>" + sTypeBuf + "</b>";
                            }
                            sb.Append(string.Format(resetCaption, localCaption, sTypeBuf));
                            localCaption = "&nbsp;&nbsp;";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown so the caller can report which field failed.
                Utils.LogErrors(e);
                throw e;
            }
        }

        /// <summary>
        /// Sends a request for the cart items to a library address. Checks run in order: sender
        /// present, sender valid, recipient present, recipient valid, mail server configured. The
        /// first failure shows a message and stops.
        /// </summary>
        private void RequestSendButton_Click(object sender, System.EventArgs e)
        {
            EmailStatusLabel.Text = "";
            string from = RequestSender.Text.Trim();
            if (from == "")
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrRequired");
                SetInitialFocus(RequestSender);
                return;
            }
            if (!EmailUtil.ValidateEmailAddress(from))
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", from);
                EmailStatusLabel.CssClass = "edit_error";
                return;
            }
            string to;
            // With PanelTo hidden (no configured library list), the recipient comes from the
            // "LibraryEmail" setting instead of the dropdown.
            if (PanelTo.Visible)
            {
                to = AddrToList.SelectedValue;
            }
            else
            {
                to = Global.AppConfig.GetValue("LibraryEmail");
            }
            if (to == "")
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrLibMissing");
                SetInitialFocus(RequestSender);
                return;
            }

            if (!EmailUtil.ValidateEmailAddress(to))
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrLibInvalid", to);
                EmailStatusLabel.CssClass = "edit_error";
                return;
            }
            if (Global.AppConfig.GetValue("MailServer") == "")
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailNoServer");
                SetInitialFocus(RequestSender);
                return;
            }
            // The dropdown still holds the action chosen before Go, so its "UseTable" attribute
            // decides the layout.
            CartData = (DataSet)Session["TextbaseData"];
            CartDataView = CartData.Tables["Record"].DefaultView;
            if (GenieAppConfig.Instance.GetCartActionAttribute(CartKey, ActionList.SelectedValue, "UseTable").ToLower() == "false")
            {
                bUseTable = false;
            }
            System.Text.StringBuilder emailBuf = new System.Text.StringBuilder("<body style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n");

            // The user's message is escaped the same way as record text, and its line breaks
            // become <br />.
            emailBuf.Append(RequestMessage.Text.Replace("<", "&lt;").Replace("\n", "<br />"));
            emailBuf.Append("<br /><br />\r\n");

            if (bUseTable)
            {
                emailBuf.Append("<table style=\"font-size: 10pt; color: #404040; font-family: Verdana\">\r\n");
            }
            else
            {
                emailBuf.Append("<span style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n");
            }
            foreach (DataRowView dataRow in CartDataView)
            {
                // Each record writes the fields configured for "Request", followed by a horizontal
                // rule separating it from the next record.
                string[] fields = GenieAppConfig.Instance.GetCartFields(CartKey, "Request");
                foreach (string field in fields)
                {
                    try
                    {
                        DoEmailRow(emailBuf, dataRow, field);
                    }
                    catch (Exception ex)
                    {
                        // A field that fails aborts the whole send, naming that field; nothing is
                        // mailed.
                        EmailStatusLabel.Text = ResUtil.GetString("ErrorText_CartFieldInvalid", field);
                        EmailStatusLabel.CssClass = "edit_error";
                        UpdateLabel.Text = Utils.FormatErrorDisplay(ex.Message);
                        Utils.LogErrors(ex);
                        return;
                    }
                }
                if (bUseTable)
                {
                    emailBuf.Append("<tr><td colspan=2><hr></td></tr>\r\n");
                }
                else
                {
                    emailBuf.Append("<hr>\r\n");
                }
            }
            if (bUseTable)
            {
                emailBuf.Append("</table>");
            }
            emailBuf.Append("<br /><br /></body>\r\n");
            string status = EmailUtil.SendEmail(to, from, to, ResUtil.GetString("LabelText_CartRequest"), emailBuf.ToString(), null);
            // An empty status string from SendEmail is treated as success; any other text is shown
            // as the send error.
            if (status == "")
            {
                // Both addresses are stored in cookies so the next request form is prefilled and
                // preselected.
                Response.Cookies[EmailCookie].Value = RequestSender.Text;
                Response.Cookies[LibraryEmail].Value = to;
                UpdateLabel.Text = ResUtil.GetString("StatusText_CartSent", to);
                UpdateLabel.CssClass = "edit_success";
                RequestSetupPanel.Visible = false;
                EmailStatusLabel.Text = "";
                ControlPanel.Visible = true;
            }
            else
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailSend", status);
                EmailStatusLabel.CssClass = "edit_error";
                SetInitialFocus(RequestSender);
            }
        }

        private void RequestCancelButton_Click(object sender, System.EventArgs e)
        {
            // Closes the request form without sending and brings back the action controls.
            RequestSetupPanel.Visible = false;
            ControlPanel.Visible = true;
            EmailStatusLabel.Text = "";
        }

        /// <summary>
        /// Sends the cart to an address typed by the user. The format stored by EmailItems decides
        /// between one link to the cart search and the records' field text.
        /// </summary>
        private void EmailSendButton_Click(object sender, System.EventArgs e)
        {
            string to = EmailTo.Text.Trim();
            string from = EmailSender.Text.Trim();
            EmailStatusLabel.Text = "";
            if (from == "" || to == "")
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrsRequired");
                // Focus goes to the sender box if it is empty, otherwise to the recipient box.
                if (EmailSender.Text.Trim() == "")
                {
                    SetInitialFocus(EmailSender);
                }
                else
                {
                    SetInitialFocus(EmailTo);
                }
                return;
            }

            if (!EmailUtil.ValidateEmailAddress(from))
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", from);
                EmailStatusLabel.CssClass = "edit_error";
                return;
            }
            if (!EmailUtil.ValidateEmailAddress(to))
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", to);
                EmailStatusLabel.CssClass = "edit_error";
                return;
            }
            if (Global.AppConfig.GetValue("MailServer") == "")
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailNoServer");
                SetInitialFocus(EmailSender);
                return;
            }
            CartData = (DataSet)Session["TextbaseData"];
            CartDataView = CartData.Tables["Record"].DefaultView;
            if (GenieAppConfig.Instance.GetCartActionAttribute(CartKey, ActionList.SelectedValue, "UseTable").ToLower() == "false")
            {
                bUseTable = false;
            }
            System.Text.StringBuilder emailBuf = new System.Text.StringBuilder("<body style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n");

            emailBuf.Append(EmailMessage.Text.Replace("<", "&lt;").Replace("\n", "<br />"));

            emailBuf.Append("<br /><br />\r\n");

            if (bUseTable)
            {
                emailBuf.Append("<table style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n");
            }
            else
            {
                emailBuf.Append("<span style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n");
            }
            // EmailFormatCtrl was set by EmailItems before the postback: "Link" writes a single
            // link, and any other value writes the records' fields.
            if (EmailFormatCtrl.Value == "Link")
            {
                // The configured link text is used when present; otherwise the resource default is
                // used.
                string sPrimaryLinkText = GenieAppConfig.Instance.GetCartEmailLinkText(CartKey, "EmailLink");
                if (sPrimaryLinkText == null)
                {
                    sPrimaryLinkText = ResUtil.GetString("LinkText_CartEmailLink");
                }
                if (bUseTable)
                {
                    emailBuf.Append("<tr><td>");
                }
                emailBuf.Append("<a href=");
                // The link target is the same search URL PrintItems redirects to.
                emailBuf.Append(GetSearchUrl());
                emailBuf.Append(">" + sPrimaryLinkText + "</a>");
                if (bUseTable)
                {
                    emailBuf.Append("</td></tr>");
                }

            }
            else
            {
                // Field names come from the "EmailText" configuration and are fetched once for all
                // records.
                string[] fields = GenieAppConfig.Instance.GetCartFields(CartKey, "EmailText");
                foreach (DataRowView dataRow in CartDataView)
                {
                    foreach (string field in fields)
                    {
                        try
                        {
                            DoEmailRow(emailBuf, dataRow, field);
                        }
                        catch (Exception ex)
                        {
                            // As with requests, one failing field cancels the whole send and names
                            // the field.
                            EmailStatusLabel.Text = ResUtil.GetString("ErrorText_CartFieldInvalid", field);
                            EmailStatusLabel.CssClass = "edit_error";
                            Utils.LogErrors(ex);
                            return;
                        }
                    }
                    if (bUseTable)
                    {
                        emailBuf.Append("<tr><td colspan=2><hr></td></tr>\r\n");
                    }
                    else
                    {
                        emailBuf.Append("<hr>\r\n");
                    }
                }
            }
            if (bUseTable)
            {
                emailBuf.Append("</table>");
            }
            emailBuf.Append("<br /><br /></body>\r\n");
            // The sender is passed exactly as typed, while the earlier checks used the trimmed
            // value.
            string status = EmailUtil.SendEmail(to, EmailSender.Text, to, EmailSubject.Text, emailBuf.ToString(), null);
            if (status == "")
            {
                // Set cookies for new defaults.
                Response.Cookies[EmailCookie].Value = EmailSender.Text;
                UpdateLabel.Text = ResUtil.GetString("StatusText_CartSent", to);
                UpdateLabel.CssClass = "edit_success";
                EmailSetupPanel.Visible = false;
                ControlPanel.Visible = true;
            }
            else  // Error, tell user and prepare to retry.
            {
                EmailStatusLabel.Text = ResUtil.GetString("ErrorText_EmailSend", status);
                EmailStatusLabel.CssClass = "edit_error";
                SetInitialFocus(EmailSender);
            }
        }

        private void EmailCancelButton_Click(object sender, System.EventArgs e)
        {
            // Closes the email form without sending and brings back the action controls.
            EmailSetupPanel.Visible = false;
            ControlPanel.Visible = true;
            EmailStatusLabel.Text = "";
        }
        #endregion

        #region Request Items actions
        /// <summary>
        /// Swaps the action controls for the request form, fills the recipient list, prefills the
        /// sender from its cookie and focuses the sender box.
        /// </summary>
        private void RequestItems()
        {
            EmailStatusLabel.Text = "";
            ControlPanel.Visible = false;
            BuildRequestToList();

            // Set defaults from cookies
            if (Request.Cookies[EmailCookie] != null)
                if (Request.Cookies[EmailCookie].Value != "")
                {
                    RequestSender.Text = Request.Cookies[EmailCookie].Value;
                }


            RequestSetupPanel.Visible = true;
            SetInitialFocus(RequestSender);

        }

        private void BuildRequestToList()
        {
            // Get the email addresses for the labels

            string[] emails = GenieAppConfig.Instance.GetLibraryEmails(CartKey);
            // With no configured addresses, PanelTo is hidden and RequestSendButton_Click falls
            // back to the "LibraryEmail" setting.
            if (emails == null || emails.Length == 0)
            {
                PanelTo.Visible = false;
                return;
            }

            // Create a datatable with columns for "Name" and "Email"
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Email", typeof(string));
            int idx;
            foreach (string email in emails)
            {
                // An entry of the form Name <address> shows only the Name part, while the value
                // keeps the whole entry. idx > 0 means an entry starting with " <", or with no "
                // <", shows the whole entry.
                idx = email.IndexOf(" <");
                if (idx > 0)
                {
                    dt.Rows.Add(email.Substring(0, idx), email);
                }
                else
                {
                    dt.Rows.Add(email, email);
                }
            }
            AddrToList.DataSource = dt;
            AddrToList.DataTextField = "Name";
            AddrToList.DataValueField = "Email";
            AddrToList.DataBind();

            // Setting SelectedValue to a value not in the bound list throws
            // ArgumentOutOfRangeException. A stale cookie is therefore logged and leaves the
            // default selection.
            try
            {
                if (Request.Cookies[LibraryEmail] != null)
                {
                    if (Request.Cookies[LibraryEmail].Value != "")
                    {
                        AddrToList.SelectedValue = Request.Cookies[LibraryEmail].Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
            }

            AddrToList.Attributes.Add("title", "Select To Address");
        }

        #endregion

        #region Email Items actions
        /// <summary>
        /// Swaps the action controls for the email form and prefills the sender from its cookie.
        /// EFormat is kept in the hidden field so EmailSendButton_Click, on a later postback, knows
        /// whether to send text or a link.
        /// </summary>
        private void EmailItems(string EFormat)
        {
            EmailStatusLabel.Text = "";
            ControlPanel.Visible = false;
            EmailSetupPanel.DataBind();

            // Set defaults from cookies
            if (Request.Cookies[EmailCookie] != null)
                if (Request.Cookies[EmailCookie].Value != "")
                {
                    EmailSender.Text = Request.Cookies[EmailCookie].Value;
                }

            EmailSetupPanel.Visible = true;
            EmailFormatCtrl.Value = EFormat;
            SetInitialFocus(EmailSender);
        }
        #endregion

        #region Download actions
        /// <summary>
        /// Writes one field of one record as XML elements with the "inm" prefix in the query
        /// namespace. CatID gives a single element; other fields give one element per child value,
        /// empty values included.
        /// </summary>
        private void DoAddFieldXml(XmlTextWriter xw, DataRowView dataRow, string TbField)
        {
            string localField = GetFieldName(TbField);
            DataView dvLocal = new DataView();
            string sw = "";

            try
            {
                if (TbField == "CatID")
                {
                    sw = dataRow["CatID"].ToString();
                }
                else
                {
                    dvLocal = dataRow.CreateChildView("Record_" + localField);
                }
                if (sw != "")
                {
                    xw.WriteStartElement("inm", localField, "http://www.evdanix.com/webpublisher/query");
                    if (sw != "")
                    {
                        xw.WriteString(sw);
                    }
                    xw.WriteEndElement();
                }
                else
                {
                    foreach (DataRowView dr in dvLocal)
                    {
                        xw.WriteStartElement("inm", localField, "http://www.evdanix.com/webpublisher/query");
                        xw.WriteString((string)dr[localField + "_Column"]);
                        xw.WriteEndElement();
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and rethrown so DownloadXml can name the failing field.
                Utils.LogErrors(e);
                throw e;
            }
        }

        /// <summary>
        /// Streams the cart records as an XML file download. The page's own output is cleared
        /// first, and the document is written straight to Response.Output.
        /// </summary>
        private void DownloadXml()
        {
            string[] fields = GenieAppConfig.Instance.GetCartFields(CartKey, "DownloadXml");
            Response.Clear();
            XmlTextWriter xw = new XmlTextWriter(Response.Output);
            xw.Formatting = Formatting.Indented;
            xw.WriteStartDocument();
            // The structure is Results (product attributes) > Recordset (setCount = record count)
            // > one Record per row, holding the configured field elements.
            xw.WriteStartElement("inm", "Results", "http://www.evdanix.com/webpublisher/query");
            // Add attributes
            xw.WriteAttributeString("productTitle", "Evdanix Genie");
            xw.WriteAttributeString("productVersion", GenieAbout.GenieVersion);
            xw.WriteStartElement("inm", "Recordset", "http://www.evdanix.com/webpublisher/query");
            xw.WriteAttributeString("setCount", CartDataView.Count.ToString());
            foreach (DataRowView dataRow in CartDataView)
            {
                xw.WriteStartElement("inm", "Record", "http://www.evdanix.com/webpublisher/query");
                foreach (string field in fields)
                {
                    try
                    {
                        DoAddFieldXml(xw, dataRow, field);
                    }
                    catch (Exception ex)
                    {
                        EmailStatusLabel.Text = ResUtil.GetString("ErrorText_CartFieldInvalid", field);
                        EmailStatusLabel.CssClass = "edit_error";
                        // A failing field discards the partly written XML, shows which field
                        // failed and lets the page render normally.
                        Response.Clear();
                        Utils.LogErrors(ex);
                        return;
                    }
                }
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.WriteEndDocument();

            xw.Flush();
            xw.Close();

            string downloadFile = "GenieResults.xml";
            // The headers are added after the body is written, which works because the response
            // output is still buffered until Flush.
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename=\"" + downloadFile + "\"");
            Response.Flush();
            // Response.End stops the page here, so no page HTML is appended to the downloaded
            // file.
            Response.End();
            UpdateLabel.Text = ResUtil.GetString("StatusText_CartDownload");
            UpdateLabel.CssClass = "edit_success";
        }

        /// <summary>
        /// Appends one quoted CSV cell. Embedded quotes are doubled, and multiple values are joined
        /// with "|". For example, values He said "hi" and X give "He said ""hi""|X".
        /// </summary>
        private void DoAddFieldCsv(System.Text.StringBuilder sb, DataRowView dataRow, string TbField)
        {
            string localField = GetFieldName(TbField);
            DataView dvLocal = new DataView();
            string sw = "";
            try
            {
                if (TbField == "CatID")
                {
                    sw = dataRow["CatID"].ToString();
                }
                else
                {
                    dvLocal = dataRow.CreateChildView("Record_" + localField);
                }

                bool first = true;
                sb.Append("\"");
                if (sw != "")
                {
                    sb.Append(sw.Replace("\"", "\"\""));
                }
                else
                {
                    foreach (DataRowView dr in dvLocal)
                    {
                        if (!first)
                        {
                            sb.Append("|");
                        }
                        first = false;
                        sb.Append(((string)dr[localField + "_Column"]).Replace("\"", "\"\""));
                    }
                }
                sb.Append("\"");
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                throw e;
            }
        }

        /// <summary>
        /// Streams the cart records as a CSV download in ISO-8859-1. The first line holds the
        /// mapped field names, then one line per record.
        /// </summary>
        private void DownloadCsv()
        {
            string[] fields = GenieAppConfig.Instance.GetCartFields(CartKey, "DownloadCsv");
            Response.Clear();
            StreamWriter sw = new StreamWriter(Response.OutputStream, Encoding.GetEncoding("ISO-8859-1"));
            StringBuilder sb = new StringBuilder();

            foreach (string field in fields)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(GetFieldName(field));
            }
            sw.WriteLine(sb);

            foreach (DataRowView dataRow in CartDataView)
            {
                // The builder still holds the header line, so it is emptied before each record.
                sb.Remove(0, sb.Length);
                foreach (string field in fields)
                {
                    // Every cell adds at least its two quote characters, so a non-empty builder
                    // reliably means a comma is needed before the next cell.
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    try
                    {
                        DoAddFieldCsv(sb, dataRow, field);
                    }
                    catch (Exception ex)
                    {
                        EmailStatusLabel.Text = ResUtil.GetString("ErrorText_CartFieldInvalid", field);
                        EmailStatusLabel.CssClass = "edit_error";
                        Utils.LogErrors(ex);
                        // A failing field stops the export after the lines already written, and
                        // the failing field is shown.
                        return;
                    }
                }
                sw.WriteLine(sb);
            }
            sw.Flush();
            sw.Close();

            string downloadFile = "GenieResults.csv";
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename=\"" + downloadFile + "\"");
            Response.Flush();
            Response.End();
            UpdateLabel.Text = ResUtil.GetString("StatusText_CartDownload");
            UpdateLabel.CssClass = "edit_success";
        }
        #endregion
        
        #region Print actions
        private void PrintItems()
        {
            // Passing false lets the current request finish instead of aborting it. The browser
            // still receives the redirect to the search URL.
            Response.Redirect(GetSearchUrl(), false);
        }
        #endregion

        /// <summary>
        /// Creates a hyperlink to use for email or print actions
        /// </summary>
        /// <returns>Hyperlink to a performed search</returns>
        private string GetSearchUrl()
        {

            // Combines the host URL, the configured WppDll path, "?" and the cart query built for
            // "WebPrint". PrintItems redirects here and the email link points here.
            string url = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll() + "?" +
                Utils.BuildCartQueryString("WebPrint", false);
            return url;
        }

        private void ConstructHyperlinks()
        {
            // The cookies named after the textbase hold URLs of the last result list and full
            // record. A non-empty value sets and shows the matching link. This runs only on the
            // first request, after the FullDisplay check, so a cookie URL replaces the
            // session-based one.
            string cookieName = textbaseName + "_DbtwLastResult";
            if (Request.Cookies[cookieName] != null)
                if (Request.Cookies[cookieName].Value != "")
                {
                    BackToSearchResults.NavigateUrl = Request.Cookies[cookieName].Value;
                    BackToSearchResults.Visible = true;
                    BackToSearchResultsImage.Visible = true;
                }

            cookieName = textbaseName + "_DbtwFullRecord";
            if (Request.Cookies[cookieName] != null)
                if (Request.Cookies[cookieName].Value != "")
                {
                    BackToFullRecord.NavigateUrl = Request.Cookies[cookieName].Value;
                    BackToFullRecord.Visible = true;
                    BackToFullRecordImage.Visible = true;
                }

        }

        /// <summary> 
        /// Adds client script  to the page which, when executed by the browser, puts the focus on the 
        ///	specified control.
        /// </summary> 
        ///	Note: To use this procedure, the page must contain a form tag with the runat=server attribute.
        /// <param name="ctrl">The control to set the initial focus to</param>
        protected static void SetInitialFocus(Control ctrl)
        {
            // The script looks the control up by the form's ClientID and the control's UniqueID,
            // and focuses it when the window loads.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<script language='JavaScript'>");
            sb.Append("function SetInitialFocus()");
            sb.Append("{");
            sb.Append("   document.");
            Control ctrlForm = ctrl.Parent;
            // Walks up the Parent chain to the enclosing HtmlForm; a control with no form ancestor
            // would reach null here.
            while (ctrlForm.GetType() != typeof(System.Web.UI.HtmlControls.HtmlForm))
                ctrlForm = ctrlForm.Parent;
            sb.Append(ctrlForm.ClientID);
            sb.Append("['");
            sb.Append(ctrl.UniqueID);
            sb.Append("'].focus();");
            sb.Append("}");
            sb.Append("window.onload = SetInitialFocus;");
            sb.Append("</script>");
            // Scripts registered with the same type and key are added only once per page, so the
            // first focus request in a request is the one kept.
            ctrl.Page.ClientScript.RegisterClientScriptBlock(typeof(catalog_cart), "InitialFocus", sb.ToString());
        }

    }
}
