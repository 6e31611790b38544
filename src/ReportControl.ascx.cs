/*
 * Renders the search results of one textbase as a paged summary grid and as a one-record detail
 * view, and runs batch actions on rows the user has ticked. The host page must call SetReportData
 * before Page_Load, because that call sets the textbase and report names that nearly every other
 * member reads. On the first request with AC=QBE_QUERY, Page_Load calls DoQuery, which fetches the
 * results as XML, runs them through an XSLT transform into the TextbaseData DataSet and stores
 * that DataSet in session; later requests restore it from session under the keys held in the
 * sessionIDFor* fields. Action-bar commands return through ActionHandler to the Do* methods, and
 * those that need the host's own logic call delegates registered through the Add*Handler methods.
 * Ticked row keys are joined into pipe-separated strings and kept in session per action, so rows
 * already processed can be disabled when a page is shown again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    /// <summary>
    /// Displays summary and detail reports for textbase search results.
    /// </summary>
    public partial class ReportControl : System.Web.UI.UserControl
	{
        #region Protected / Public Properties
        #region Textbase Names
        /// <summary>
        /// Returns the textbase name set by SetReportData, or an empty string if it has not been
        /// set, so data-binding expressions never receive null.
        /// </summary>
        protected string CurrentTextbaseName
        {
            get
            {
                return null != currentTextbaseName ? currentTextbaseName : "";
            }
        }
        #endregion

        #region Data Keys
        /// <summary>
        /// Returns the key field name passed to SetReportData, or an empty string if none was
        /// given; the summary grid's hidden key column is bound to this field.
        /// </summary>
        protected string DataKey
        {
            get
            {
                return null != dataKey ? dataKey : "";
            }
        } //DataKey

        /// <summary>
        /// Returns the edit-link key passed to SetReportData; EditURL uses it as the name of the
        /// query parameter that carries the record ID to the edit page.
        /// </summary>
        protected string EditDataKey
        {
            get
            {
                return null != currentEditLinkKey ? currentEditLinkKey : "";
            }
        } //EditDataKey
        #endregion
        
        #region Report Display Properties
        protected bool ItemNumberVisible
        {
            get
            {
                // Only a value equal to "true" after trimming and lower-casing shows item numbers;
                // "TRUE " counts, while "yes" or an empty attribute hides them.
                string scrD = ReportsConfig.Instance.GetReportAttribute(currentReportName, "ShowItemNumber");
                return (scrD.Trim().ToLower() == "true");
            }
        } //ItemNumberVisible

        /// <summary>
        /// Width in pixels of the item-number column. It starts at 40 when numbers are shown and at
        /// 0 otherwise, and a non-empty ItemNumberWidth attribute replaces either value, even when
        /// numbers are hidden.
        /// </summary>
        protected int ItemNumberColumnWidth
        {
            get
            {
                int nRet = 0;

                if (this.ItemNumberVisible)
                {
                    nRet = 40;
                }

                string nW = ReportsConfig.Instance.GetReportAttribute(currentReportName, "ItemNumberWidth");
                // Example: ItemNumberWidth "60" gives 60 whatever ShowItemNumber says; an empty
                // attribute keeps the 40 or 0 chosen above.
                if (!string.IsNullOrEmpty(nW))
                {
                    try
                    {
                        nRet = Int32.Parse(nW);
                    }
                    catch
                    {
                        // A value Int32.Parse rejects, such as "60px", gives 0 here and not the
                        // default 40.
                        nRet = 0;
                    }
                }

                return nRet;
            }
        } //ItemNumberColumnWidth   
     
        /// <summary>
        /// Reading this property also writes TotalRecs, so code that reads TotalRecs afterwards
        /// sees the same count. VIEW_DETAIL shows a single record opened by SerID, so it counts as
        /// 1 whatever TextbaseData holds.
        /// </summary>
        public int NumberOfRecords
        {
            get
            {
                // calculate the total number of records returned
                if (this.Action == "VIEW_DETAIL")
                {
                    TotalRecs = 1;
                }
                else
                {
                    // With no DataSet or an empty one the count is 0; otherwise the rows of the
                    // Record table are counted.
                    if (this.TextbaseData != null && this.TextbaseData.Tables.Count > 0)
                    {
                        TotalRecs = this.TextbaseData.Tables["Record"].Rows.Count;
                    }
                    else
                    {
                        TotalRecs = 0;
                    }
                }

                return TotalRecs;
            }
        } // NumberOfRecords
        #endregion

        #region General Display Properties
        protected string Heading
        {
            get
            {
                // Joins the application-wide heading with the heading configured for the current
                // textbase.
                return Global.AppConfig.GenieHeading(true) +
                    GenieFieldMaps.Instance.Heading(currentTextbaseName);
            }
        } //Heading

        protected string HistoryLink
        {
            get
            {
                // Link text for the current textbase, placed in front of the search breadcrumb by
                // ConstructSearchLink.
                return GenieFieldMaps.Instance.HistoryLink(currentTextbaseName);
            }
        } //HistoryLink
        #endregion
        #endregion
        
		#region Protected / Private Variables
        #region Textbase Names
        /// <summary>
        /// Set only by SetReportData. Compared with the TextbaseName constants of the component
        /// classes to pick textbase-specific behaviour in many methods below.
        /// </summary>
        private string currentTextbaseName;
        /// <summary>
        /// Brief report name: it drives the summary grid and most attribute lookups, including
        /// paging, action buttons and checkboxes.
        /// </summary>
        private string currentReportName;
        /// <summary>
        /// Full report name: it drives the detail view, and it also supplies HidePanel and
        /// PrintFriendly when the action is VIEW_DETAIL.
        /// </summary>
        private string currentFullReportName;
        #endregion

        #region Data Keys
        /// <summary>
        /// Built by SetReportData from a fixed base namespace, the GetNameSpace result and
        /// "_recordset"; the instance GetEntriesX passes it when reading fields from xRecSet.
        /// </summary>
        private string strNamespace;
        private string dataKey;
        private string currentEditLinkKey;
        /// <summary>
        /// Session key under which the current query string is kept; DoQuery reads and writes it,
        /// and it is also passed to the report templates and to ReportSelection1.
        /// </summary>
        private string sessionID;
        /// <summary>
        /// Stays empty unless SetReportData caught an exception, in which case it holds the message
        /// and Page_Load shows only that error.
        /// </summary>
        private string reportConfigError = "";
        #endregion

        /// <summary>
        /// Set while PopulateDetails builds an OrdersFull detail that contains the order frequency
        /// field; EditURL then adds Serial="true" to the edit link.
        /// </summary>
        private bool isSerial;
        /// <summary>
        /// Set by ConstructSearchLink from the Type parameter or the report name. It hides the item
        /// and reserve edit links and selects which loan-term map SetLoanTermList loads.
        /// </summary>
        private bool isOpac;
        /// <summary>
        /// True for Type=userdata requests. Such requests use prefixed session keys, and CheckError
        /// reports query errors through the page.
        /// </summary>
        private bool isUserData;
        /// <summary>
        /// Stops a second exception in the same request from writing another error block to the
        /// response.
        /// </summary>
        private bool errorDisplayed;
        /// <summary>
        /// Shopping cart kept in session as "CatalogCart": a table whose first column holds record
        /// IDs. Each cart method reloads it from session first, because fields do not survive
        /// between requests.
        /// </summary>
        protected DataTable MyCart;
        
        /// <summary>
        /// Copy of the AC request parameter, read in Page_Load; values used here are QBE_QUERY,
        /// DO_SUMMARY, DO_DETAIL and VIEW_DETAIL.
        /// </summary>
        private string Action;
        /// <summary>
        /// Default session keys for results, the detail record ID and its position;
        /// SetUserDataSettings prefixes them with the control ID for user-data pages.
        /// </summary>
        private string sessionIDForTextbaseData = "TextbaseData";
        private string sessionIDForIDString = "IDstring";
        private string sessionIDForItemNumber = "ItemNumber";
        /// <summary>
        /// Session key for the summary page index. DoNext and DoPrev keep it in step, and a
        /// DO_SUMMARY request replays DoNext that many times to return to the same page.
        /// </summary>
        private string sessionIDForPage = "SummaryPageNumber";
        #endregion
			
		#region Protected / Private Variables
        /// <summary>
        /// Format of the due date passed to the renew-items handler.
        /// </summary>
        private string DateFormat = GenieAppConfig.Instance.GetDateFormat();
        /// <summary>
        /// Result set of the summary grid. It is created empty in InitializeComponent, then either
        /// filled by DoQuery or replaced by the copy stored in session.
        /// </summary>
        protected DataSet TextbaseData;
        /// <summary>
        /// Number of result rows; Page_Load, NumberOfRecords and DoQuery's status text set it, and
        /// paging and the previous/next visibility properties read it.
        /// </summary>
        protected int TotalRecs;
        /// <summary>
        /// Produced by Utils.AdjustGroupByData during DoQuery and handed to the record template;
        /// requests that do not run a query leave it null.
        /// </summary>
        protected DataTable CalculationTable;
        /// <summary>
        /// Record element of the detail record loaded by GetRecordValues; the one-argument
        /// GetEntriesX reads fields from it.
        /// </summary>
        private XmlElement xRecSet;
        /// <summary>
        /// Key of the record in the detail view; restored from session, set from SerID, or set by
        /// ShowDetail and the previous/next handlers.
        /// </summary>
        protected string IDstring;
        /// <summary>
        /// Zero-based row of the detail record in the Record table; it is shown to the user as
        /// ItemNumber + 1.
        /// </summary>
        protected int ItemNumber;

        // Batch Modify -- protected
        protected Panel BatchModPanel;
        /// <summary>
        /// Controls of the batch modify panel, which DoBatchModify fills and shows in place of the
        /// summary.
        /// </summary>
        protected Label lblPageHeader, lblScreenTips, UpdateLabel;
        protected DropDownList ddlFields;
        protected RadioButtonList btnListActions, btnListAffects;    
        protected Panel CheckBoxPanel;
        protected CheckBox chkMatchCase, chkMatchWord;
        protected System.Web.UI.WebControls.TextBox tbOldEntry, tbNewEntry;
        /// <summary>
        /// Hidden text boxes that carry the ticked-record count and key list across postbacks,
        /// because numRecs and batchSelectedItems are lost at the end of each request.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox numRecsShadow, itemsShadow;
        protected Button GoButton, ResetButton, CloseButton;

        // Batch Modify -- private
        private string batchSelectedItems;
        /// <summary>
        /// Number of keys in batchSelectedItems; GoButton_Click compares it with the number of
        /// records actually updated.
        /// </summary>
        private int numRecs;        
        #endregion

        #region Delegates and their events       
        /// <summary>
        /// The host page supplies these handlers. Each event is a multicast delegate, so when
        /// several handlers are attached, the value returned to this control is the last handler's.
        /// </summary>
        public delegate bool RemoveFromCartHandler(string ID);
        private event RemoveFromCartHandler onRemoveFromCart;

        /// <summary>
        /// The handler receives the ticked serials and whether to check in or skip. DoSerialCheckIn
        /// reads the returned table's Name and Error columns, one row per failure.
        /// </summary>
        public delegate DataTable SerialsCheckInOrSkipHandler(
            string serialList,
            Evdanix.Genie.Components.SerialTextbase.OpType type);
        private event SerialsCheckInOrSkipHandler onSerialsCheckInOrSkip;

        /// <summary>
        /// The returned string is shown as the status text after claims are e-mailed.
        /// </summary>
        public delegate string EmailClaimHandler(
            string serialList);
        private event EmailClaimHandler onEmailClaim;

        public delegate string SerialsEmailRouteHandler(
                string serialList);
        private event SerialsEmailRouteHandler onSerialsEmailRoute;

        /// <summary>
        /// The handler receives the ticked serials and the borrower name typed in SelectNameBox,
        /// and returns status text.
        /// </summary>
        public delegate string AddButtonHandler(
                string serialList, string borrName);
        private event AddButtonHandler onAddButton;

        public delegate string RemoveButtonHandler(
                string serialList, string borrName);
        private event RemoveButtonHandler onRemoveButton;

        /// <summary>
        /// The handler receives the ticked loans and a due date string, which is empty for the "-1"
        /// term; the returned table lists failures in Name and Error columns.
        /// </summary>
        public delegate DataTable RenewItemsHandler(
               string loanList, string dueDate);
        private event RenewItemsHandler onRenewItems;

        /// <summary>
        /// The handler receives the ticked orders; its returned table lists failures the same way
        /// as for loan renewals.
        /// </summary>
        public delegate DataTable RenewOrdersHandler(string orderList);
        private event RenewOrdersHandler onRenewOrders;

        /// <summary>
        /// The handler receives the ticked loans; the returned string is shown as success text.
        /// </summary>
        public delegate string EmailOverduesHandler(string loanList);
        private event EmailOverduesHandler onEmailOverdues;

        /// <summary>
        /// The handler receives the ticked loans; a non-empty return is shown as an error and an
        /// empty one shows nothing.
        /// </summary>
        public delegate string PrintOverduesHandler(string loanList);
        private event PrintOverduesHandler onPrintOverdues;
        #endregion

        #region IWebControl members
        /// <summary>
        /// Wires the grid, cart and batch-modify button events before base.OnInit, so they are
        /// attached before the Load event and before postback events fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();

            GoButton.Click += new EventHandler(GoButton_Click);
            CloseButton.Click += new EventHandler(CloseButton_Click);
            ResetButton.Click += new EventHandler(ResetButton_Click);
            
            base.OnInit(e);
        }
        
        /// <summary>
        /// Creates the empty TextbaseData with an en-US locale and hooks Page_Load; on postbacks
        /// Page_Load replaces this DataSet with the one kept in session.
        /// </summary>
        private void InitializeComponent()
		{
            TextbaseData = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(TextbaseData)).BeginInit();

            SearchResultGrid.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.SearchResultGrid_ItemCommand);
            btnAddToCart.Click += new EventHandler(btnAddToCart_Click);
            btnRemoveFromCart.Click += new EventHandler(btnRemoveFromCart_Click);
            TextbaseData.DataSetName = "NewDataSet";
            TextbaseData.Locale = new System.Globalization.CultureInfo("en-US");
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(TextbaseData)).EndInit();
        }
        #endregion
        
		#region Page_Load
		/// <summary>
		/// Order matters here: session keys are renamed and the search link built before results
		/// are restored; the grid columns are created before DataBind; checkboxes are disabled
		/// after binding; action buttons are built after any page replay.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            // A hidden control skips all loading, querying and binding.
            if (!Visible)
            {
                return;
            }

            // currentReportName is brief report name
            if (currentTextbaseName.Trim().ToLower() == "catalog")
            {
                // Catalog shows a brief display until ShowDetail sets "true"; other textbases
                // clear the flag.
                Session["FullDisplay"] = "false";
            }
            else
            {
                Session["FullDisplay"] = null;
            }
            if (reportConfigError == "")
            {
                // Readiness of the brief and full reports is checked only when SetReportData
                // succeeded.
                Evdanix.Genie.Utilities.Utils.CheckReportReadiness(this.currentReportName, this.currentFullReportName);
            }
            if (!IsPostBack)
            {
                // A new page always starts with the batch modify panel hidden.
                BatchModPanel.Visible = false;
            }
            else
            {
                // this code is primarily for catalog screen
                if (BatchModPanel.Visible)
                {
                    // On a postback with the panel open, the field states are refreshed from the
                    // radio lists, and the count and keys are restored from the hidden boxes
                    // DoBatchModify filled in an earlier request.
                    SetControlState();
                    numRecs = Utils.GetNumber(this.numRecsShadow.Text);
                    batchSelectedItems = this.itemsShadow.Text;
                }
            }

            // Besides the breadcrumb link, this sets isOpac, which SetupLoanTerm reads below.
            ConstructSearchLink();
            
            //Doing this for user config purposes
            SetUserDataSettings();

            // Called on every load so the cart count matches the session cart.
            UpdateCartInfo(currentReportName);

            // A configuration error hides both panels, binds what remains and writes the message;
            // no query or restore takes place.
            if (reportConfigError != "")
            {
                SummaryPanel.Visible = false;
                DetailPanel.Visible = false;
                this.ProcessPrintFriendly(false);                                
                this.DataBind();
                Response.Write(Utils.FormatErrorDisplay(reportConfigError));
                return;
            }

            // find the action required
            Action = Request.Params["AC"];

            // VIEW_DETAIL never restores summary results. The first QBE_QUERY request also skips
            // the restore, because DoQuery builds fresh results; every other request reloads them
            // from session.
            if (Action != "VIEW_DETAIL")
            {
                if (IsPostBack || Action != "QBE_QUERY")
                {
                    // Restore the previous results from the session
                    TextbaseData = (DataSet)Session[sessionIDForTextbaseData];
                    IDstring = (string)Session[sessionIDForIDString];
                    // The item number is restored only when one was stored, otherwise it keeps its
                    // default of 0.
                    if (Session[sessionIDForItemNumber] != null)
                    {
                        ItemNumber = (int)Session[sessionIDForItemNumber];
                    }

                    // The "records found" text uses NumberOfRecords, which also updates TotalRecs
                    // from the restored DataSet.
                    SummaryStatus.Text = ResUtil.GetString("LabelText_RecordsFound", NumberOfRecords.ToString());
                    SummaryStatus.CssClass = "'display_text'";
                }
            }
            
            // Initial page load
            if (!Page.IsPostBack)
            {
                // A new query resets the stored page index to 0. When DoQuery fails, Page_Load
                // returns at once, so no grid columns, binding or action bar are built.
                if(Action == "QBE_QUERY")
                {
                    Session[this.sessionIDForPage] = 0;
                    if (!DoQuery())
                        return;
                }
                else if (Action == "DO_DETAIL")
                {
                    // DO_DETAIL shows the detail panel; the record ID and position come from the
                    // session restore above.
                    SummaryPanel.Visible = false;
                    DetailPanel.Visible  = true;
                }
                else if (Action == "DO_SUMMARY")
                {
                    SummaryPanel.Visible = true;
                    DetailPanel.Visible  = false;
                }
                else if (Action == "VIEW_DETAIL")
                {
                    //View Detail View of first item only
                    SummaryPanel.Visible = false;
                    // VIEW_DETAIL shows one record chosen by SerID at position 0; without SerID,
                    // IDstring stays unset and GetDetail returns an empty string.
                    DetailPanel.Visible = true;

                    if (Request.Params["SerID"] != null)
                    {
                        IDstring = Request.Params["SerID"];
                        ItemNumber = 0;
                    }
                }
                // Loan-term and borrower-name controls are filled only on the first request.
                SetupLoanTerm();
                SetupSelectName();
            }
            // The report selector is refreshed on every request and told whether this is a
            // postback.
            this.ReportSelection1.SetupList(currentTextbaseName, currentReportName, sessionID, IsPostBack);

            // setting up the report
            if (TextbaseData != null && TextbaseData.Tables.Count > 0)
            {
                // Grid columns are added in code on every request that has results, so they exist
                // before DataBind and before postback commands are handled.
                TotalRecs = TextbaseData.Tables["Record"].Rows.Count;
                this.CreateDataGridControls();
            }
            else
            {
                TotalRecs = 0;
            }
                        
            // Runs after results are known because the header panel depends on the action and on
            // print-friendly settings.
            SetGeneralPanelAndLeftMenuVisibility();

            try
            {
                // Binding the whole control also evaluates the markup's binding expressions.
                // DisableProcessedItems must run afterwards because it needs the grid items that
                // binding creates.
                this.DataBind();
                DisableProcessedItems();
            }
            catch (Exception exc)
            {
                if (!errorDisplayed)
                {
                    // Any binding failure is logged and shown once; the rest of Page_Load still
                    // runs.
                    Utils.LogErrors(exc);
                    System.Web.HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(exc.Message));
                    errorDisplayed = true;
                }
            }

            // setting up the action bar
            if (Action == "DO_SUMMARY")
            {
                // The stored index is reset to 0 and DoNext is called that many times, each call
                // adding 1 back. Example: a stored 3 takes the grid to page 3 and leaves 3 in
                // session.
                int iMax = (int)Session[this.sessionIDForPage];
                Session[this.sessionIDForPage] = 0;
                if (iMax > 0)
                    for (int i = 0; i < iMax; i++)
                        DoNext();
            }

            // Buttons are built after any page replay so the previous/next labels match the
            // current page; BatchDelete also turns off rows that cannot be deleted.
            SetupActionButtons();
            if (this.TopActionBar.HasItem("BatchDelete"))
            {
                DisableIneligibleItems();
            }
		}

        /// <summary>
        /// Hides the general header for user-data pages, for reports whose HidePanel attribute is
        /// "true", and for print-friendly reports, then applies the print-friendly layout.
        /// </summary>
        private void SetGeneralPanelAndLeftMenuVisibility()
        {
            string hidePanel;
            if (this.isUserData)
            {
                hidePanel = "true";
            }
            else if (Action == "VIEW_DETAIL")
            {
                // The detail-only action reads HidePanel from the full report and every other
                // action from the brief report.
                hidePanel = ReportsConfig.Instance.GetReportAttribute(currentFullReportName, "HidePanel");
            }
            else
            {
                hidePanel = ReportsConfig.Instance.GetReportAttribute(currentReportName, "HidePanel");
            }

            if (hidePanel.ToLower() == "true" || this.IsPrintFriendly())
            {
                this.GeneralHeaderPanel.Visible = false;
            }
            else
            {
                this.GeneralHeaderPanel.Visible = true;
            }
            this.ProcessPrintFriendly(this.IsPrintFriendly());
        }
        #endregion

        #region Search Link
        /// <summary>
        /// For Type=userdata the three result keys are prefixed with this control's ID, and status
        /// and action bars are hidden. It must run before Page_Load restores results so the
        /// prefixed keys are read.
        /// </summary>
        private void SetUserDataSettings()
        {
            // We need to give unique name here so data will 
            // not overridden by "proper" search results 
            if ((null != Request["Type"])
                   && (Request["Type"].ToLower() == "userdata"))
            {
                // Example: a control with ID "Rpt1" stores its results under "Rpt1_TextbaseData"
                // and leaves "TextbaseData" untouched.
                this.sessionIDForTextbaseData = this.ID + "_TextbaseData";
                this.sessionIDForIDString = this.ID + "_IDstring";
                this.sessionIDForItemNumber = this.ID + "_ItemNumber";
                this.StatusTable.Visible = false;
                this.TopActionBarPanel.Visible = false;
                this.BottomActionBarPanel.Visible = false;
                isUserData = true;
            }
        }
        
        /// <summary>
        /// Builds the search breadcrumb URL and text, and sets isOpac. firstParam records whether
        /// the next parameter needs "?" or "&amp;". Example: Type=Items with Receiving set and
        /// query screen Q1 gives
        /// "../page?Type=Items&amp;Receiving="true"&amp;QueryScreen=Q1&amp;RestoreQuery=1".
        /// </summary>
        private void ConstructSearchLink()
        {
            bool firstParam = true;

            lnkSearchPage.NavigateUrl = "../"
                + Utils.GetDefaultSearchPage(currentTextbaseName);

            string serachType = Request["Type"];
            // A missing Type parameter becomes an empty string so the comparisons below need no
            // null checks.
            serachType = (null == serachType ? "" : serachType.ToLower());
            if (serachType != "")
            {
                lnkSearchPage.NavigateUrl += "?Type=" + Request.Params["Type"];
                firstParam = false;
            }

            // EX: Opened frmo a serials receivin screen - open the mini query screen based on archival records
            if (!(string.IsNullOrEmpty(Request.Params["Receiving"])))
            {
                if (firstParam)
                {
                    lnkSearchPage.NavigateUrl += "?Receiving=\"true\"";
                    firstParam = false;
                }
                else
                {
                    lnkSearchPage.NavigateUrl += "&Receiving=\"true\"";
                }
            }

            // The query screen name is looked up twice, once to test it and once to append it.
            if (!(string.IsNullOrEmpty(Utils.GetQueryScreenName(CurrentTextbaseName))))
            {
                if (firstParam)
                {
                    lnkSearchPage.NavigateUrl += "?";
                }
                else
                {
                    lnkSearchPage.NavigateUrl += "&";
                }
                lnkSearchPage.NavigateUrl = lnkSearchPage.NavigateUrl + "QueryScreen=" + 
                    Utils.GetQueryScreenName(CurrentTextbaseName) + "&RestoreQuery=1";
            }
            // The link text is the textbase history link followed by the localised search
            // breadcrumb.
            lnkSearchPage.Text = HistoryLink + " " +
                ResUtil.GetString("BreadCrumb_Search") + " ";
            // The opac_items and opac_loans tests come before the plain "opac" test, because
            // IndexOf("opac") would also match them. Each OPAC branch replaces the URL built above
            // instead of adding to it.
            if (serachType == "opacitems" || currentReportName.ToLower().IndexOf("opac_items") >= 0)
            {
                isOpac = true;
                lnkSearchPage.NavigateUrl = "../opac_items_search.aspx?Type=OpacItems";
                if (Utils.GetQueryScreenName("OpacItems") != null)
                {
                    lnkSearchPage.NavigateUrl += "&QueryScreen=" + 
                        Utils.GetQueryScreenName("OpacItems");
                }

                // Set corporate logo
                // on most pages there is a master page that handles this 
                // but for the popup reports nothing does it so we need
                // to add it.
                imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" +
                    GenieAppConfig.MyLogoSource;
                // Popup OPAC reports show the logo only when ShowPowerBy is set; the URL is built
                // from the application path.
                imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;
                imgCorpLogo.AlternateText = "Logo";
            }
            else if (serachType == "opacloans" || currentReportName.ToLower().IndexOf("opac_loans")>=0)
            {
                isOpac = true;
                lnkSearchPage.NavigateUrl = "../opac_loans_search.aspx?Type=OpacLoans";
                string defaultQuery = Utils.GetQueryScreenName("OpacLoans");
                if (!(string.IsNullOrEmpty(defaultQuery)))
                {
                    lnkSearchPage.NavigateUrl += "&QueryScreen=" + defaultQuery + "&RestoreQuery=1";
                }
                // The Use parameter is carried back to the loans search page.
                if (!(string.IsNullOrEmpty(Request.Params["Use"])))
                {
                    //Just in case the querycriteria returns no results
                   lnkSearchPage.NavigateUrl += "&Use=" + Request.Params["Use"];
                }
                imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" +
                    GenieAppConfig.MyLogoSource;
                imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;
                imgCorpLogo.AlternateText = "Logo";

            }
            else if (serachType == "opac" || currentReportName.ToLower().IndexOf("opac")>=0)
            {
                isOpac = true;
                lnkSearchPage.NavigateUrl = "../opac.aspx";
                string defaultQuery = Utils.GetQueryScreenName("Opac");
                if (!(string.IsNullOrEmpty(defaultQuery)))
                {
                    lnkSearchPage.NavigateUrl += "?QueryScreen=" + defaultQuery +"&RestoreQuery=1";
                }
                // OPAC reports whose names contain "cart" do not set the logo.
                if (currentReportName.ToLower().IndexOf("cart") < 0)
                {
                    imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" +
                        GenieAppConfig.MyLogoSource;
                    imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;
                    imgCorpLogo.AlternateText = "Logo"; 
                }
                
            }
            else
            {
                isOpac = false;
            }

            // Statistics replaces both the URL and the text, whatever the branches above chose.
            if (serachType == "statistics")
            {
                lnkSearchPage.NavigateUrl = "../statistics_report.aspx";
                lnkSearchPage.Text = ResUtil.GetString("Breadcrumb_Statistics") + " ";
            }
        }
        #endregion

		#region CreateDataGridControls
		/// <summary>
		/// Adds three columns in this order: the item-number template, a hidden column bound to the
		/// key field and the record template. SearchResultGrid_ItemCommand depends on the key being
		/// the second column, read as Cells[1].
		/// </summary>
		private void CreateDataGridControls()
		{
			// create the "item number" column
            TemplateColumn tcItemNumber = new TemplateColumn();
			tcItemNumber.HeaderText = "Item Number";
            tcItemNumber.HeaderStyle.CssClass = "display_none";
			SearchResultGrid.Columns.Add(tcItemNumber);
            tcItemNumber.ItemTemplate = new Utilities.TemplateForItemColumn(
                    SearchResultGrid, ItemNumberVisible, currentTextbaseName == "Catalog");
            tcItemNumber.ItemStyle.Width = System.Web.UI.WebControls.Unit.Pixel(ItemNumberColumnWidth);
            tcItemNumber.ItemStyle.VerticalAlign = VerticalAlign.Top;

			// create the "record key" column
			BoundColumn bcRecordKey = new BoundColumn();
			bcRecordKey.DataField = dataKey;
			bcRecordKey.Visible = false;
			SearchResultGrid.Columns.Add(bcRecordKey);
            
            // create the "record data" column
            TemplateColumn tcRecordData = new TemplateColumn();
			tcRecordData.HeaderText = "Record Data";
            tcRecordData.HeaderStyle.CssClass = "display_none";
			SearchResultGrid.Columns.Add(tcRecordData);
            tcRecordData.ItemTemplate = new Utilities.GenieReportTemplate(
				ListItemType.Item, currentReportName, currentTextbaseName, 
				dataKey, currentEditLinkKey, 
                sessionID,
                this.CalculationTable,
                false);

			SearchResultGrid.DataSource = TextbaseData;
            
            // Cell padding is applied only when the report gives a non-empty value.
            if (ReportsConfig.Instance.GetReportAttribute(currentReportName, "CellPadding") != "")
            {
                SearchResultGrid.CellPadding = Int32.Parse(ReportsConfig.Instance.GetReportAttribute(currentReportName, "CellPadding"));
            }

            // Page size defaults to 20 and falls back to 20 when the attribute cannot be parsed. A
            // value of 0 shows all rows on one page; for example 57 rows give a page size of 57,
            // and no rows give 20.
            string pszWww = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PageSize");
            int iWww = 20;
            if (pszWww != "")
            {
                try
                {
                    iWww = Int32.Parse(pszWww);
                }
                catch
                {
                    iWww = 20;
                }
            }
            if (iWww != 0)
            {
                SearchResultGrid.PageSize = iWww;
            }
            else
            {
                if (TextbaseData.Tables["Record"] != null && TextbaseData.Tables["Record"].Rows.Count > 0)
                {
                    SearchResultGrid.PageSize = TextbaseData.Tables["Record"].Rows.Count;
                }
                else
                {
                    SearchResultGrid.PageSize = 20;
                }
            }
		}
		#endregion

        #region SetReportData
        /// <summary>
        /// Must be called by the host page before Page_Load; it sets the textbase, report, key
        /// field, session and edit-link names. Any exception is logged and saved in
        /// reportConfigError, and Page_Load then shows only that error.
        /// </summary>
        public void SetReportData(string briefReportName, string fullReportName, string textBaseName,
            string keyDataField, string sessionKey, string editLinkKey)
        {
            currentTextbaseName = textBaseName;
            currentReportName = briefReportName;
            currentFullReportName = fullReportName;
            // The full namespace is this base, the GetNameSpace result and "_recordset"; for
            // catalog that means the base followed by "Textbase_recordset".
            strNamespace = "http://www.evdanix.com/webpublisher/schemas/";
            try
            {
                strNamespace += GetNameSpace(currentTextbaseName);
                strNamespace += "_recordset";
                dataKey = keyDataField;
                currentEditLinkKey = editLinkKey;
                sessionID = sessionKey;

                // Keep the stored query in line with the report form
                string formName = ReportsConfig.Instance.GetReportAttribute(currentReportName, "Form");
                // If a query is already stored, its RF parameter is replaced with the report's
                // Form attribute, so the next DoQuery request uses the form of the report now
                // selected.
                if (!string.IsNullOrEmpty((string)Session[sessionID]))
                {
                    QueryCollection queryCollection = new QueryCollection((string)Session[sessionID]);
                    queryCollection.ReplaceParamVal("RF", formName);
                    Session[sessionID] = queryCollection.ToString();
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                reportConfigError = exc.Message;
            }
        }
        #endregion
		
        #region GetNameSpace
        /// <summary>
        /// Textbases in the fixed list share the "Textbase" namespace part and "geniekey" maps to
        /// "GenieKey"; any other name is capitalised. Example: "myBase" gives "Mybase".
        /// </summary>
        private static string GetNameSpace(string Tbname)
		{
			switch(Tbname.ToLower())
			{
				case "geniekey":
					return "GenieKey";
				case "borrower":
				case "catalog":
				case "ill":
				case "illender":
				case "items":
				case "loans":
				case "orders":
				case "reserves":
				case "serials":
				case "supplier":
				case "toc":
					return "Textbase";
				default:
					return Tbname.ToUpper().Substring(0, 1) + Tbname.ToLower().Substring(1);
			}
		}
        #endregion

        #region Handler Registration
		/// <summary>
		/// Each Add*Handler method adds to the event with +=, so calling one twice makes the
		/// handler run twice.
		/// </summary>
		public void AddRemoveFromCartHandler(RemoveFromCartHandler h)
		{
			onRemoveFromCart += h;
		}

		public void AddSerialsCheckInOrSkipHandler(SerialsCheckInOrSkipHandler h)
		{
			onSerialsCheckInOrSkip += h;
		}

		public void AddEmailClaimHandler(EmailClaimHandler h)
		{
			onEmailClaim += h;
		}

        public void AddSerialsEmailRouteHandler(SerialsEmailRouteHandler h)
        {
            onSerialsEmailRoute += h;
        }

        public void AddAddButtonHandler(AddButtonHandler h)
        {
            onAddButton += h;
        }

        public void AddRemoveButtonHandler(RemoveButtonHandler h)
        {
            onRemoveButton += h;
        }

		public void AddRenewItemsHandler(RenewItemsHandler h)
		{
			onRenewItems += h;
		}

        public void AddRenewOrdersHandler(RenewOrdersHandler h)
        {
            onRenewOrders += h;
        }
        
        public void AddEmailOverduesHandler(EmailOverduesHandler h)
        {
            onEmailOverdues += h;
        }

        public void AddPrintOverduesHandler(PrintOverduesHandler h)
        {
            onPrintOverdues += h;
        }
        #endregion

        #region SearchResultGrid_ItemCommand
        /// <summary>
        /// Handles the detail, add-to-cart and remove-from-cart commands of a grid row. The key
        /// comes from the hidden bound column. An empty cell renders as "&amp;nbsp;", which is
        /// treated as a missing ID and reported in lblMissingId.
        /// </summary>
        protected void SearchResultGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
		{
            string strSummarySearchString;
			strSummarySearchString = e.Item.Cells[1].Text;
		    
            MyCart = (DataTable) Session["CatalogCart"];

            // Just to be safe
            if (e.CommandName == "DetailButton")
            {
                if ( (strSummarySearchString == null) || (strSummarySearchString == "") || (strSummarySearchString == "&nbsp;"))
                {
					lblMissingId.Text = ResUtil.GetString("ErrorText_RecordFull", GetTBIDField());
					lblMissingId.CssClass = "edit_error";
					return;
				}

				// The absolute row number is page index × page size + row on page. Example: page
				// 2, page size 20, fifth row (index 4) gives 44.
				ShowDetail(strSummarySearchString, SearchResultGrid.CurrentPageIndex * SearchResultGrid.PageSize + e.Item.ItemIndex);
			}
			else if (e.CommandName == "Add2Cart")
			{
                if ((strSummarySearchString == null) || (strSummarySearchString == "") || (strSummarySearchString == "&nbsp;"))
				{
					lblMissingId.Text = ResUtil.GetString("ErrorText_CartAdd", GetTBIDField());
					lblMissingId.CssClass = "edit_error";
					return;
				}

				AddToCart(strSummarySearchString);
                // The cart count is refreshed after every add from the grid.
                UpdateCartInfo(currentReportName);
            }
			else if (e.CommandName == "RemoveFromCart")
			{
                if ((strSummarySearchString == null) || (strSummarySearchString == "") || (strSummarySearchString == "&nbsp;"))
				{
					lblMissingId.Text = ResUtil.GetString("ErrorText_CartRemove", GetTBIDField());
					lblMissingId.CssClass = "edit_error";
					return;
				}

				// try to locate the delegate. if one is attached, call it.
				if (onRemoveFromCart != null)
				{
                    // A registered handler replaces local removal entirely, and the cart count is
                    // not refreshed on this path.
                    onRemoveFromCart(strSummarySearchString);
					return;
				}

				//If no delegate found, assume OPAC cart and remove the record
                RemoveFromCart(strSummarySearchString);
                UpdateCartInfo(currentReportName);
            }
		}
		#endregion

        #region RemoveFromCart
        /// <summary>
        /// Removes the first cart row whose first column equals RecordID. The loop stops right
        /// after the removal, because changing Rows while enumerating it would throw. An emptied
        /// cart is stored as null. The control is re-bound whether or not anything was removed.
        /// </summary>
        public bool RemoveFromCart(string RecordID)
        {
            MyCart = (DataTable)Session["CatalogCart"];
            bool booResult = false;

            //Loop at records stored in shopping cart.
            if (MyCart != null)
            {
                foreach (DataRow dr in MyCart.Rows)
                {
                    if (dr[0].ToString() == RecordID)
                    {
                        MyCart.Rows.Remove(dr);
                        booResult = true;
                        break;
                    }
                }

                if (booResult)
                {
                    if (MyCart.Rows.Count == 0)
                    {
                        MyCart = null;
                    }

                    Session["CatalogCart"] = MyCart;
                }
            }

            this.DataBind();
            return booResult;
        }
        #endregion

		#region AddToCart
		/// <summary>
		/// Adds RecordID to the session cart, creating a one-column "ID" table when none exists.
		/// The duplicate check runs only when a cart exists, and a duplicate returns false without
		/// re-binding.
		/// </summary>
		protected bool AddToCart(string RecordID)
		{
            MyCart = (DataTable)Session["CatalogCart"];
            if (MyCart == null)
			{
                MyCart = new DataTable();
                MyCart.Columns.Add(new DataColumn("ID", typeof(string))); 
			}
            else
            {
                if (Utils.IsInCart(RecordID))
                    return false;
            }

            DataRow dr = MyCart.NewRow();
            dr[0] = RecordID;
            MyCart.Rows.Add(dr);
			Session["CatalogCart"] = MyCart;
			this.DataBind();
            return true;
        }
		#endregion

        #region OmitRecord
        /// <summary>
        /// Removes one record from the displayed results by matching the textbase ID field. It
        /// returns false when the textbase has no ID field name, there are no results, the Record
        /// table is missing or nothing matches.
        /// </summary>
        protected bool OmitRecord(string RecordID)
        {
            string strKey = Utils.GetTextbaseID(this.currentTextbaseName);
            if (strKey == "")
                return false;
            if (TextbaseData == null)
                return false;
            
            DataTable dt = TextbaseData.Tables["Record"] as DataTable;
            if (dt == null)
                return false;

            // Single quotes are doubled for DataTable.Select; for example O'Brien becomes O''Brien
            // inside the filter.
            string safeID = (RecordID == null) ? RecordID : RecordID.Replace("'", "''");
            DataRow[] noRows = dt.Select(strKey + " = '" + safeID + "'");
            if (noRows.Length <= 0)
                return false;
            
            // Only the first match is removed, and AcceptChanges commits the removal so the row is
            // gone and not merely marked deleted.
            dt.Rows.Remove(noRows[0]);
            dt.AcceptChanges();

            this.DataBind();
            return true;
        }
        #endregion

        #region ShowSummary
        /// <summary>
        /// Switches back to the summary panel, restores brief display for catalog, rebinds only the
        /// summary panel and reapplies checkbox disabling, because a rebind recreates checkboxes in
        /// their default state.
        /// </summary>
        protected void ShowSummary(object sender, EventArgs e)
		{
            SummaryPanel.Visible = true;
            DetailPanel.Visible = false;
            this.ReportSelection1.SetupList(currentTextbaseName, currentReportName, sessionID, false);
            if (currentTextbaseName.Trim().ToLower() == "catalog")
            {
                Session["FullDisplay"] = "false";
            }
            else
            {
                Session["FullDisplay"] = null;
            }
            SummaryPanel.DataBind();
            this.DisableProcessedItems();
            if (this.TopActionBar.HasItem("BatchDelete"))
            {
                DisableIneligibleItems();
            }
        }
        #endregion

        /// <summary>
        /// Runs the query and loads its results into TextbaseData. It uses a new query when QY is
        /// present and the stored one otherwise, records return URLs in session, fetches XML,
        /// checks it, applies functions, transforms it into the DataSet and saves it. It returns
        /// false with no query string or when the schema cannot be set.
        /// </summary>
        private bool DoQuery()
		{

            if (currentTextbaseName.Trim().ToLower() == "catalog")
            {
                Session["FullDisplay"] = "false";
            }
            else
            {
                Session["FullDisplay"] = null;
           }
            // The two return URLs are cleared first so a failed query leaves no stale links.
            Session["LastResult"] = null;
            Session["FullRecord"] = null;

            string sQueryString;
            string qy = Request.Params["QY"];
            if (!string.IsNullOrEmpty(qy))
            {
                // A new search from the request replaces the stored query string for later
                // requests.
                sQueryString = Utils.BuildSearchQueryString(Request);
                // Keep the query string to a session for later usage
                Session[sessionID] = sQueryString;
            }
            else
            {
                sQueryString = (string)Session[sessionID];
            }
            
            // Without a new or stored query there is nothing to run; Page_Load then returns early.
            if (string.IsNullOrEmpty(sQueryString))
                return false;

			// The return URLs keep ReportName, Receiving and Type so coming back reproduces the
			// same report. Example: "/x/report.aspx?AC=DO_SUMMARY&ReportName=Brief&Type=Opac".
			string strBack = System.Web.HttpContext.Current.Request.ServerVariables["URL"] 
                        + "?AC=DO_SUMMARY" ;
            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["ReportName"]))
            {
                strBack = strBack + "&ReportName=" 
                                        + System.Web.HttpContext.Current.Request.Params["ReportName"];
            }

            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["Receiving"]))
            {
                strBack += "&Receiving=\"true\"";
            }

            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["Type"]))
            {
                strBack = strBack + "&Type=" + System.Web.HttpContext.Current.Request.Params["Type"];
            }
			Session["LastResult"] = strBack;
                                    
			string strDet = System.Web.HttpContext.Current.Request.ServerVariables["URL"] 
                        + "?AC=DO_DETAIL" ;
            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["ReportName"]))
            {
                strDet = strDet + "&ReportName=" 
                                + System.Web.HttpContext.Current.Request.Params["ReportName"];
            }

            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["Receiving"]))
            {
                strDet += "&Receiving=\"true\"";
            }

            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["Type"]))
            {
                strDet = strDet + "&Type=" + System.Web.HttpContext.Current.Request.Params["Type"];
            }

            Session["FullRecord"] = strDet;

            // First clear the dataset's content: note that clear is intentionally not used
            this.TextbaseData.Reset();
            if (!SetSchema())
            {
                return false;
            }
            XmlDocument xmldoc = new XmlDocument();
            string formFile = ReportsConfig.Instance.GetReportAttribute(currentReportName, "Form");
            // A report with a Form attribute sends the stored query string to the web
            // application's host URL with HTTP GET and the configured credentials. Otherwise an
            // XML request is built from the report's key and sort fields.
            if (formFile != string.Empty)
            {
                string strUrl = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll()
                    + "?" + sQueryString;
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
                req.Credentials = Keys.GetCredentials();
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                xmldoc.Load(res.GetResponseStream());
                res.Close();
            }
            else
            {
                string sbKeys = Utils.CollectSummaryReportKeyFields(currentTextbaseName, currentReportName);
                string sbSorts = Utils.CollectSummaryReportSortFields(currentTextbaseName, currentReportName);
                string strXML_Input = Utils.BuildXmlQueryInput(currentTextbaseName, sQueryString, sbKeys, sbSorts);
                xmldoc = Utils.XmlWppRequest(strXML_Input);
            }

            // The response string should not contain error
            CheckError(this.currentTextbaseName, xmldoc);
            // The CheckError result is not used here; for user-data pages the error message has
            // already been handed to the page.
            try
            {
                // A failure in the functions or the group-by step is logged and shown once, and
                // the transform below still runs on the document as it stands.
                Utils.ApplyFunctions(xmldoc, this.currentTextbaseName, currentReportName, null);
                CalculationTable = Utils.AdjustGroupByData(xmldoc, currentTextbaseName, currentReportName);
            }
            catch (Exception exc)
            {
                if (!this.errorDisplayed)
                {
                    Evdanix.Genie.Utilities.Utils.LogErrors(exc);
                    Response.Write(Utils.FormatErrorDisplay(exc.Message));
                    errorDisplayed = true;
                }
            }

            // The report-specific XSLT turns the reply into XML shaped like the DataSet schema;
            // XmlDataDocument loads it straight into TextbaseData's tables.
            XslCompiledTransform xslTran = new XslCompiledTransform();
            xslTran.Load(Utils.BuildReportDataTransform(currentTextbaseName, currentReportName));
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            xslTran.Transform(xmldoc, null, stringWriter);
            // The transformed text is turned into UTF-16 bytes so it can be read back through a
            // MemoryStream.
            byte[] xBytes = UnicodeEncoding.Unicode.GetBytes(stringBuilder.ToString().ToCharArray()); 
            XmlDataDocument xReturn  = new XmlDataDocument(this.TextbaseData);
            xReturn.Load(new MemoryStream(xBytes));

            // The schema provides an Error table; a row in it means the query failed, and its
            // third column is shown after the localised prefix.
            if (this.TextbaseData.Tables["Error"].Rows.Count > 0)
            {
                SummaryStatus.Visible = true;
                ReportSelection1.Visible = false;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_Query") + " "
                    + this.TextbaseData.Tables["Error"].Rows[0].ItemArray[2];
                SummaryStatus.CssClass = "edit_error";
            }
            else
            {
                SummaryStatus.Text = ResUtil.GetString("LabelText_RecordsFound", NumberOfRecords.ToString());
                SummaryStatus.CssClass = "'display_text'";
            }

            // The detail-only action leaves stored results alone. Other actions store the new
            // results and clear the stored detail ID and position so they cannot point into an
            // older result set.
            if (Action != "VIEW_DETAIL")
            {
                Session[sessionIDForTextbaseData] = TextbaseData;
                Session[sessionIDForIDString] = null;
                Session[sessionIDForItemNumber] = null;
            }

			return true;
		}


        /// <summary>
        /// Cart reports use the textbase-wide schema overload, and all others a per-report schema.
        /// On failure the error is logged and written once, and false stops DoQuery.
        /// </summary>
        private bool SetSchema()
        {
            try
            {
                if (this.currentReportName == "InfoCartBrief" || this.currentReportName == "OpacCartBrief")
                    Utils.SetSchema(this.currentTextbaseName, TextbaseData);                
                else
                    Utils.SetSchema(currentTextbaseName, this.currentReportName, TextbaseData);                
                return true;
            }
            catch (Exception exc)
            {
                if (!this.errorDisplayed)
                {
                    Utils.LogErrors(exc);
                    System.Web.HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_ReportSchema",
                                                    this.currentReportName, exc.Message)));
                    errorDisplayed = true;
                }
                return false;
            }
        }


        /// <summary>
        /// Looks for an Error element anywhere in the reply, using the query namespace. On a
        /// user-data page the message, tagged with the textbase name, goes to the page's error
        /// list. It returns true when an Error is found.
        /// </summary>
        private bool CheckError(string textbaseName, XmlDocument  searchResult)
        {
            string query = @"http://www.evdanix.com/webpublisher/query";

            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            nsmgr.AddNamespace("inm", query);

            XmlNode node = searchResult.SelectSingleNode("//inm:Error", nsmgr);
            if (node != null)
            {
                if (isUserData)
                {
                    string message = ResUtil.GetString("ErrorText_Query")
                     + " " + node.InnerText + " [" + textbaseName + "]";
                    ((UserData)this.Page).AddErrorMessage(message);
                }
                return true;
            }
            return false;
        }

        public void RefreshSearchResultLabel()
        {
            // Resets the results label to its localised text; called from outside this control.
            SearchResultsLabel.Text = ResUtil.GetString("LabelText_SearchResults");
        }

        /// <summary>
        /// Shows one record in detail: it stores the key and position, switches panels, sets
        /// catalog to full display, clears the serial flag and rebinds, which makes the detail
        /// markup build its content.
        /// </summary>
        protected void ShowDetail(string RecordID, int Number)
		{
			// This function will set-up the detail display
			IDstring = RecordID;
			ItemNumber = Number;
            DetailPanel.Visible = true;
            SummaryPanel.Visible = false;
            if (currentTextbaseName.Trim().ToLower() == "catalog")
            {
                Session["FullDisplay"] = "true";
            }
            else
            {
                Session["FullDisplay"] = null;
            }
            isSerial = false;
            this.DataBind();
		}

        #region GetRecordValues
        /// <summary>
        /// Loads the detail record into xRecSet through the component class whose TextbaseName
        /// matches, using a find on the key field with the value quoted by QueryValue. An unmatched
        /// textbase name leaves xRecSet unchanged and still returns true. Errors are logged and
        /// shown in DetailStatus, and false is returned.
        /// </summary>
        private bool GetRecordValues(string RecordID)
        {
            try
            {
                if (currentTextbaseName == Components.SupplierTextbase.TextbaseName)
                {
                    Components.SupplierTextbase supplierTextbase = new Components.SupplierTextbase();
                    xRecSet = supplierTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.SerialTextbase.TextbaseName)
                {
                    Components.SerialTextbase serialTextbase = new Components.SerialTextbase();
                    xRecSet = serialTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.LoanTextbase.TextbaseName)
                {
                    Components.LoanTextbase loanTextbase = new Components.LoanTextbase();
                    xRecSet = loanTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.BorrowerTextbase.TextbaseName)
                {
                    Components.BorrowerTextbase borrowerTextbase = new Components.BorrowerTextbase();
                    xRecSet = borrowerTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.ILLTextbase.TextbaseName)
                {
                    Components.ILLTextbase illTextbase = new Components.ILLTextbase();
                    xRecSet = illTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.ILLenderTextbase.TextbaseName)
                {
                    Components.ILLenderTextbase illenderTextbase = new Components.ILLenderTextbase();
                    xRecSet = illenderTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.CatalogTextbase.TextbaseName)
                {
                    Components.CatalogTextbase catalogTextbase = new Components.CatalogTextbase();
                    xRecSet = catalogTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.OrderTextbase.TextbaseName)
                {
                    Components.OrderTextbase OrderTextbase = new Components.OrderTextbase();
                    xRecSet = OrderTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.ReserveTextbase.TextbaseName)
                {
                    Components.ReserveTextbase ReserveTextbase = new Components.ReserveTextbase();
                    xRecSet = ReserveTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
                else if (currentTextbaseName == Components.ItemTextbase.TextbaseName)
                {
                    Components.ItemTextbase ItemTextbase = new Components.ItemTextbase();
                    xRecSet = ItemTextbase.QueryX("find '" + dataKey + "'= " + QueryValue(RecordID), null, null);
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
                return false;
            }
            return true;
        }
        #endregion
        
        #region GetDetail
        /// <summary>
        /// Builds the detail HTML. It returns an empty string when no record is selected or the
        /// record cannot be loaded. Except for VIEW_DETAIL it stores the key and position so later
        /// requests reopen the same record, and it fills the "record n of m" label.
        /// </summary>
        protected string GetDetail()
		{
			if (string.IsNullOrEmpty(IDstring))
				return "";
			
			DetailStatus.Text = "";
			if (!GetRecordValues(IDstring))
			{
				return "";
			}
			if (Action != "VIEW_DETAIL")
			{
				Session[sessionIDForIDString] = IDstring;
				Session[sessionIDForItemNumber] = ItemNumber;
			}

			// The position shown is ItemNumber + 1; for example ItemNumber 0 with 45 results reads
			// as record 1 of 45.
			RecordNum.Text = ResUtil.GetString("LabelText_RecordOf", (ItemNumber + 1).ToString(), NumberOfRecords.ToString());
			PrevTopDetail.Text = ResUtil.GetString("LabelText_RecordPrevious");
			NextTopDetail.Text = ResUtil.GetString("LabelText_RecordNext");

            return PopulateDetails();
		}
        #endregion

        #region PopulateDetails
        /// <summary>
        /// Builds the detail table from the full report's configured fields. It sets cart button
        /// and image visibility first, writes one label/content row per non-empty field, and then
        /// appends extra sections for borrower, catalog and OPAC full reports.
        /// </summary>
        private string PopulateDetails()
        {
            if (ReportsConfig.Instance.FindSpecialTagByName(currentFullReportName, "%%CartAdd"))
            {
                // The add button appears only when the report has a %%CartAdd tag and the record
                // is not in the cart; the remove button follows the opposite rule.
                btnAddToCart.Visible = !Utils.IsInCart(IDstring);
            }
            else
            {
                btnAddToCart.Visible = false;
            }
            if (ReportsConfig.Instance.FindSpecialTagByName(currentFullReportName, "%%CartRemove"))
            {
                btnRemoveFromCart.Visible = Utils.IsInCart(IDstring);
            }
            else
            {
                btnRemoveFromCart.Visible = false;
            }
            // Only catalog records show the cart check image.
            if (currentTextbaseName != Components.CatalogTextbase.TextbaseName)
            {
                CartImage.Visible = false;
            }
            else
            {
                CartImage.ImageUrl = GenieAppConfig.Instance.GetCheckImage();
            }

            UpdateCartInfo(currentFullReportName);

            string strTemp = "";
            // The header row is hidden with display:none and gives each column a scope.
            StringBuilder strbReturn = new StringBuilder("<table style='width: 80%;'><tr>");
            strbReturn.Append("<th style='DISPLAY: none' scope='col'>Field Name</th>");
            strbReturn.Append("<th style='DISPLAY: none' scope='col'>Field Content</th>");
            strbReturn.Append("</tr>");

            XmlNodeList xList = ReportsConfig.Instance.GetFields(currentFullReportName);

            foreach (XmlNode node in xList)
            {
                ReportField field = new ReportField(node, currentTextbaseName);

                // A dotted field reads the primary field's entries first and then picks the
                // secondary part from them; an empty primary value gives an empty result. Errors
                // are logged and shown in DetailStatus, and the loop goes on.
                if (field.HasDot())
                {
                    try
                    {
                        // Get the content of the matched tag
                        string tempStrTemp = this.GetEntriesX(field.PrimaryField);
                        if (tempStrTemp != "")
                        {
                            strTemp = Utils.GetSecondaryField(tempStrTemp, field.PrimaryField, field.SecondaryField);
                        }
                        else
                        {
                            strTemp = "";
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.LogErrors(exc);
                        DetailStatus.Visible = true;
                        DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                            exc.Message + "<br /><br />";
                        DetailStatus.CssClass = "edit_error";

                    }
                }
                else
                {
                    //A primitive field;
                    strTemp = this.GetEntriesX(field.PrimaryField);
                }

                // A %%Label field is written as its display text across both columns and is never
                // skipped for lack of content.
                if (field.PreDefinedTag == "%%Label")
                {
                    // this tag allows the user to provide explanation for the fields that have no
                    // caption. What this does is just basically printing what is entered in
                    // the display as it is. In this way, the designer may completely take control
                    // of what to print. %%Label tag may also be printed repeatedly.
                    strbReturn.Append("<tr><td class=");
                    strbReturn.Append('"' + field.CssClass);
                    strbReturn.Append('"' + "colspan=2>");
                    strbReturn.Append("</br><p>");
                    strbReturn.Append(field.Display);
                    strbReturn.Append("</p>");
                    strbReturn.Append("</td></tr>");
                    continue;
                }

                // A configured function may change the value, and runs before the empty test.
                if (field.UseFunction != "")
                {
                    strTemp = Functions.FunctionHandler(field, strTemp);
                }
                // Fields with no content after the function are left out of the table entirely.
                if (strTemp != "")
                {
                    if (field.UpperCase)
                    {
                        strTemp = strTemp.ToUpper();
                    }

                    // Find a flag to show the LinkTextTemplate
                    if ((currentFullReportName == "OrdersFull") && (field.Name == GetFieldName("OrdSerFrequency")))
                    {
                        isSerial = true;
                    }

                    //Find out display CssClass
                    string strDisplayClass;
                    strDisplayClass = "class=";
                    // The default label class is display_label when the field gives none.
                    if (field.DisplayCss == "")
                    {
                        strDisplayClass += "'display_label'";
                    }
                    else
                    {
                        strDisplayClass += "'" + field.DisplayCss + "'";
                    }

                    //Append the label row
                    strbReturn.Append("<tr><td ");
                    strbReturn.Append(strDisplayClass);
                    strbReturn.Append(">");
                    bool hasDot = field.HasDot();
                    strbReturn.Append(field.GetActiveDisplay(currentTextbaseName, hasDot));

                    string strCssClass = "class=";
                    if (field.CssClass == "")
                    {
                        strCssClass += "'display_text'";
                    }
                    else
                    {
                        strCssClass += field.CssClass;
                    }

                    // An inline style is added after the class attribute.
                    if (field.Style != "")
                    {
                        strCssClass = strCssClass + " style='" + field.Style + "'";
                    }
                
                    //Append the content row
                    strbReturn.Append("</td><td ");
                    strbReturn.Append(strCssClass);
                    strbReturn.Append(">");

                    try
                    {
                        // strConst keeps the value before link building, so header, no-content
                        // header and footer decisions use the plain text and not generated HTML.
                        string strConst = strTemp;
                        string strTreat = field.TreatAs.ToLower();
                        // See-also links are turned off in the detail-only view, so those values
                        // are shown as plain text.
                        if(Action == "VIEW_DETAIL" && strTreat == "seealso")
                            strTreat = "";

                        // Each TreatAs value hands the value to the matching Utils builder; an
                        // unknown value leaves it unchanged.
                        switch(strTreat)
                        {
                            case "email":
                                strTemp = Utils.ConstructEmailLink(strTemp, field.Separator, field.UpperCase);
                                break;
                            case "url":
                                strTemp = Utils.ConstructURL(strTemp, field.Name, field.Separator, field.UpperCase);
                                break;
                            case "filelink":
                                strTemp = Utils.ConstructFileLink(strTemp, field.Separator, field.UpperCase);
                                break;
                            case "imagelink":
                                strTemp = Utils.ConstructImageLink(strTemp, 
                                    field.Separator, field.UpperCase);
                                break;
                            case "tocimagelink":
                                strTemp = Utils.ConstructToCImageLink(strTemp, 
                                    field.Separator, field.UpperCase);
                                break;
                            case "image":
                                strTemp = Utils.ConstructInlineImage(strTemp, 
                                    field.UpperCase, field.ImageWidth, field.ImageHeight);
                                break;
                            case "tocimage":
                                strTemp = Utils.ConstructToCInlineImage(strTemp, 
                                    field.UpperCase, field.ImageWidth, field.ImageHeight);
                                break;
                            case "tocicon":
                                strTemp = Utils.ConstructToCIconButton(strTemp);
                                break;
                            case "wordlist":
                                strTemp = Utils.ConstructWordList(strTemp, field.UpperCase);
                                break;
                            case "seealso":
                                 strTemp = Utils.ConstructSeeAlsoLink(strTemp, field.Name, field.Separator, 
                                            this.currentTextbaseName, this.currentReportName, 
                                            this.sessionID, field.UpperCase);
                                break;
                        }

                        //Check to see if anything to show header first
                        if (field.Header != "" && strConst != "")
                        {
                            strbReturn.Append(field.Header);
                        }
                        else if (strConst == "")
                        {
                            strbReturn.Append(field.NoContentHeader);
                        }
                        
                        // Separators are replaced only in fields with no TreatAs. When the value
                        // has been upper-cased, the upper-cased form of the report separator is
                        // looked for, because that is what the value now contains.
                        if (field.Separator != "" && field.TreatAs == "")
                        {
                            if (field.UpperCase == true)
                            {
                                strTemp = strTemp.Replace(Utils.ReportSeparator.ToUpper(), 
                                    field.Separator);
                            }
                            else
                            {
                                strTemp = strTemp.Replace(Utils.ReportSeparator, 
                                    field.Separator);
                            }
                        }

                        strbReturn.Append(strTemp);
                        // The footer is built from the value as it was before link building.
                        if (field.Footer != "" && strConst != "")
                        {
                           strbReturn.Append(Utils.GetDisplayFooter(strConst, field.Footer));
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.LogErrors(exc);
                        DetailStatus.Visible = true;
                        DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                            exc.Message + "<br /><br />";
                        DetailStatus.CssClass = "edit_error";
                    }
                    strbReturn.Append("</td></tr>");
                }
            }
            strbReturn.Append("</table>");

            //Additional processing for the following full report format
            string tempCatID = this.GetEntriesX("CatID");
            bool additionalInformationFound = false;
            string additionalInformation;

            if (currentFullReportName.ToLower() == "borrowerfull")
            {
                // For borrowers, serial information is matched on the borrower name, with an empty
                // catalog ID.
                if (ReportsConfig.Instance.ShowSerialInfo(currentFullReportName))
                {
                    ReportOtherInfo otherInfo = new ReportOtherInfo(currentFullReportName, ReportOtherInfo.InfoType.Serial);
                    string borrName = this.GetEntriesX("BorrName");
                    additionalInformation = this.GetUserDefinedSerialInfo("", borrName, otherInfo);
                    if (additionalInformation != "")
                    {
                        additionalInformationFound = true;
                        strbReturn.Append(additionalInformation);
                    }
                }
                string routeManageShow = ReportsConfig.Instance.GetReportAttribute(currentFullReportName, "ShowManageRouteListLink").ToLower();
                if (routeManageShow == "true")
                {
                    strbReturn.Append("<table><tr><td class='display_text'>");
                    strbReturn.Append("<br /><a id='RouteManage' href=\"");
                    // The borrower ID is URL-encoded before it goes into the route-management
                    // link.
                    strbReturn.Append("serials_search.aspx?type=routemanage&BorrID=" + HttpUtility.UrlEncode(this.IDstring));
                    strbReturn.Append("\">");
                    strbReturn.Append(ResUtil.GetString("LinkText_RouteManage"));
                    strbReturn.Append("</a></td></tr></table>");
                }
            }

            //This is not a typo; intentionally 'if', not 'else if'
            if (currentFullReportName.ToLower() == "catalogfull" || currentFullReportName.ToLower() == "opacfull")
            {
                // Without configured fields the fixed item layout is used; with fields, the layout
                // they define.
                if (ReportsConfig.Instance.ShowItemInfo(currentFullReportName))
                {
                    ReportOtherInfo otherInfo = new ReportOtherInfo(currentFullReportName, ReportOtherInfo.InfoType.Item);
                    if (!otherInfo.HasField)
                    {
                        additionalInformation = this.GetItemInfo(tempCatID);
                    }
                    else
                    {
                        additionalInformation = this.GetUserDefinedItemInfo(tempCatID, otherInfo);
                    }
                    if (additionalInformation != "")
                    {
                        additionalInformationFound = true;
                        strbReturn.Append(additionalInformation);
                    }
                }
                string itemEditShow = ReportsConfig.Instance.GetReportAttribute(currentFullReportName, "ShowEditItemLink").ToLower();
                // The item edit link appears only when item information was shown, the view is not
                // OPAC, the user may edit items and the report asks for it.
                if (additionalInformationFound && !this.isOpac 
                    && Keys.CanEdit("Items") && itemEditShow == "true")
                {

                    strbReturn.Append("<table><tr><td class='display_text'>");
                    strbReturn.Append("<br /><a id='EditItem' href=\"");
                    strbReturn.Append("javascript: NewWindow(");
                    // ScriptUrlValue encodes twice, because the browser decodes a javascript: link
                    // once before running it.
                    strbReturn.Append("'items_edit.aspx?CatalogID=" + ScriptUrlValue(this.IDstring) + "&Opener=CatalogFull");
                    strbReturn.Append("','','760', '800', 'center', 'front');");
                    strbReturn.Append("\">");
                    strbReturn.Append(ResUtil.GetString("LinkText_ItemsEdit"));
                    strbReturn.Append("</a></td></tr></table>");
                }
                if (ReportsConfig.Instance.ShowReserveInfo(currentFullReportName))
                {
                    ReportOtherInfo otherInfo = new ReportOtherInfo(currentFullReportName, ReportOtherInfo.InfoType.Reserve);
                    if (!otherInfo.HasField)
                    {
                        // Reserve information follows the same choice between the fixed and the
                        // configured layout.
                        additionalInformation = this.GetReserveInfo(tempCatID);
                    }
                    else
                    {
                        additionalInformation = this.GetUserDefinedReserveInfo(tempCatID, otherInfo);
                    }
                    if (additionalInformation != "")
                    {
                        strbReturn.Append(additionalInformation);
                    }
                }
                // The reserve edit link does not depend on reserves having been found.
                if (!this.isOpac && ReportsConfig.Instance.GetReportAttribute(currentFullReportName, "ShowEditReserveLink").ToLower() == "true")
                {
                    strbReturn.Append("<table><tr><td class='display_text'>");
                    strbReturn.Append("<br /><a id='EditReserve' href=\"");
                    strbReturn.Append("javascript: var xwin=NewWindow(");
                    strbReturn.Append("'reserves_edit.aspx?CatalogID=" + ScriptUrlValue(this.IDstring));
                    strbReturn.Append("','','800','600','center','front')");
                    strbReturn.Append("\">");
                    strbReturn.Append(ResUtil.GetString("LinkText_ReservesEdit"));
                    strbReturn.Append("</a></td></tr></table>");
                }
                // Catalog serials are matched on the catalog ID, with an empty borrower name.
                if (ReportsConfig.Instance.ShowSerialInfo(currentFullReportName))
                {
                    ReportOtherInfo otherInfo = new ReportOtherInfo(currentFullReportName, ReportOtherInfo.InfoType.Serial);
                    additionalInformation = this.GetUserDefinedSerialInfo(tempCatID, "", otherInfo);
                    if (additionalInformation != "")
                    {
                        strbReturn.Append(additionalInformation);
                    }
                }
            }
            return strbReturn.ToString();
        }
        #endregion

        #region SetupActionButtons
        /// <summary>
        /// Rebuilds both action bars for the current page: paging links, then items enabled by
        /// report attributes and by the textbase. Both bars get the same items and the same
        /// handler. It returns without changes when there is no Record table.
        /// </summary>
        private void SetupActionButtons()
        {
            if (TextbaseData == null || TextbaseData.Tables["Record"] == null)
            {
                return;
            }
            int n = this.SearchResultGrid.PageSize;
            int iPage = this.SearchResultGrid.CurrentPageIndex;

            // Rounds the page count up. Example: 45 records at 20 per page give (45 + 19) / 20 = 3
            // pages.
            int iMax = (this.TotalRecs+n-1)/n;

            // Items are cleared first because this runs again after every page change.
            TopActionBar.ClearItems();
            BottomActionBar.ClearItems();

            if (iPage > 0)
            {
                this.TopActionBar.AddItem(ResUtil.GetString("LabelText_RecordsPrevious", n), "PrevRecords");
                this.BottomActionBar.AddItem(ResUtil.GetString("LabelText_RecordsPrevious", n), "PrevRecords");
            }

            if (iPage < iMax - 1)
            {
                // Size of the next page, capped at the page size. Example with 45 records at 20:
                // on page 0 it is 25, capped to 20; on page 1 it is 5.
                int iTemp = this.TotalRecs - (iPage + 1) * n;
                if (iTemp > n)
                    iTemp = n;
                this.TopActionBar.AddItem(ResUtil.GetString("LabelText_RecordsNext", iTemp), "NextRecords");
                this.BottomActionBar.AddItem(ResUtil.GetString("LabelText_RecordsNext", iTemp), "NextRecords");
            }

            // Set up the select all/clear all hyperlinks
            if (this.TotalRecs > 0)
            {
                string temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "SelectAll");
                if (temp.ToLower() == "true")
                {
                    this.TopActionBar.AddItem(ResUtil.GetString("LinkText_SelectAll"), "SelectAll");
                    this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_SelectAll"), "SelectAll");
                }
                temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "ClearAll");
                if (temp.ToLower() == "true")
                {
                    this.TopActionBar.AddItem(ResUtil.GetString("LinkText_ClearAll"), "ClearAll");
                    this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_ClearAll"), "ClearAll");
                }

                // Setup the batch modify field list
                temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "BatchModify");
                if (temp.ToLower() == "true")
                {
                    // Batch modify is offered only when the textbase has a configured list of
                    // editable fields.
                    string[] modFieldList = GenieAppConfig.Instance.GetBatchModify(currentTextbaseName);
                    if (modFieldList != null)
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_BatchModify"), "BatchModify");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_BatchModify"), "BatchModify");
                    }
                }

                temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "BatchDelete");
                // Batch delete needs both the report attribute and the textbase setting.
                if (temp.ToLower() == "true" && GenieAppConfig.Instance.GetBatchDelete(currentTextbaseName))
                {
                    this.TopActionBar.AddItem(ResUtil.GetString("LinkText_BatchDelete"), "BatchDelete");
                    this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_BatchDelete"), "BatchDelete");
                }
                
                if (this.currentTextbaseName == Components.SerialTextbase.TextbaseName)
                {
                    // setup both CheckInSerial and SkipMissingIssue
                    string serialCheckinShow = ReportsConfig.Instance.GetReportAttribute(
                            currentReportName, "CheckInSerials");
                    if (serialCheckinShow.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_SerialCheckIn"), "CheckInSerials");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_SerialCheckIn"), "CheckInSerials");
                    }

                    string serialSkipShow = ReportsConfig.Instance.GetReportAttribute(
                            currentReportName, "SkipMissingIssues");
                    if (serialSkipShow.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_SerialSkip"), "SkipMissingIssues");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_SerialSkip"), "SkipMissingIssues");
                    }

                    string claimMail = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailClaim");
                    // E-mail and print claims are offered when the attribute has any value, not
                    // only "true".
                    if (!string.IsNullOrEmpty(claimMail))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                        this.BottomActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                    }
                    string claimPrint = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PrintClaim");
                    if (!string.IsNullOrEmpty(claimPrint))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("ButtonText_Print"), "PrintClaim");
                        this.BottomActionBar.AddItem(ResUtil.GetString("ButtonText_Print"), "PrintClaim");
                    }
                    string routeMail = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailRoute");
                    if (!string.IsNullOrEmpty(routeMail))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailRoute");
                        this.BottomActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailRoute");
                    }
                    string showAdd = ReportsConfig.Instance.GetReportAttribute(currentReportName, "AddButton");
                    if (showAdd.ToLower() == "true")
                    {
                        string addText = ReportsConfig.Instance.GetReportAttribute(currentReportName, "AddButtonText");
                        // Missing button text falls back to a localised default.
                        if(string.IsNullOrEmpty(addText))
                        {
                            addText = ResUtil.GetString("ButtonText_Add");
                        }
                        this.TopActionBar.AddItem(addText, "AddButton");
                        this.BottomActionBar.AddItem(addText, "AddButton");
                    }
                    string showRemove = ReportsConfig.Instance.GetReportAttribute(currentReportName, "RemoveButton");
                    if (showRemove.ToLower() == "true")
                    {
                        string removeText = ReportsConfig.Instance.GetReportAttribute(currentReportName, "RemoveButtonText");
                        if(string.IsNullOrEmpty(removeText))
                        {
                            removeText = ResUtil.GetString("LinkText_Remove");
                        }
                        this.TopActionBar.AddItem(removeText, "RemoveButton");
                        this.BottomActionBar.AddItem(removeText, "RemoveButton");
                    }
                }
                else if (this.currentTextbaseName == Components.LoanTextbase.TextbaseName)
                {
                    string renewalShow = ReportsConfig.Instance.GetReportAttribute(
                            currentReportName, "RenewSelectedItems");
                    if (renewalShow.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_LoanRenewSelected"), "RenewItems");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_LoanRenewSelected"), "RenewItems");
                    }

                    // For loans, an EmailClaim attribute adds an item labelled as e-mailing
                    // overdues but sending the EmailClaim command.
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailClaim");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_EmailOverdues"), "EmailClaim");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_EmailOverdues"), "EmailClaim");
                    }
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailOverdues");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_EmailOverdues"), "EmailOverdues");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_EmailOverdues"), "EmailOverdues");
                    }
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PrintOverdues");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_PrintOverdues"), "PrintOverdues");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_PrintOverdues"), "PrintOverdues");
                    }
                }
                else if (this.currentTextbaseName == Components.OrderTextbase.TextbaseName)
                {
                    string renewalShow = ReportsConfig.Instance.GetReportAttribute(
                            currentReportName, "RenewSelectedItems");
                    if (renewalShow.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_OrderRenewSelected"), "RenewOrders");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_OrderRenewSelected"), "RenewOrders");
                    }
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailClaim");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                        this.BottomActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                    }
                }
                else if (this.currentTextbaseName == Components.CatalogTextbase.TextbaseName)
                {
                    // Add all to cart
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "AddAllToCart");
                    // Cart-wide actions apply only to catalog results.
                    if (temp.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_CartAddAll"), "AddAllToCart");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_CartAddAll"), "AddAllToCart");
                    }
                    // Remove everything from cart 
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "RemoveAllFromCart");
                    if (temp.ToLower() == "true")
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("LinkText_CartRemoveAll"), "RemoveAllFromCart");
                        this.BottomActionBar.AddItem(ResUtil.GetString("LinkText_CartRemoveAll"), "RemoveAllFromCart");
                    }
                }
                else if (this.currentTextbaseName == Components.ILLTextbase.TextbaseName)
                {
                    temp = ReportsConfig.Instance.GetReportAttribute(currentReportName, "EmailClaim");
                    if (!string.IsNullOrEmpty(temp))
                    {
                        this.TopActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                        this.BottomActionBar.AddItem(ResUtil.GetString("ButtonText_Email"), "EmailClaim");
                    }
                }
            }
            // The handler is added to both bars on every rebuild.
            this.TopActionBar.AddActionHandler(new ActionBar.ActionHandler(this.ActionHandler));
            this.BottomActionBar.AddActionHandler(new ActionBar.ActionHandler(this.ActionHandler));
            this.TopActionBar.CreateControls();
            this.BottomActionBar.CreateControls();
        }

        /// <summary>
        /// Sends a command name from either action bar to its Do* method; unknown commands do
        /// nothing.
        /// </summary>
        private void ActionHandler(string command)
        {
            switch (command)
            {
                case "PrevRecords":
                    DoPrev();
                    break;
                case "NextRecords":
                    DoNext();
                    break;
                case "CheckInSerials":
                    DoSerialCheckIn();
                    break;
                case "SkipMissingIssues":
                    DoSkipMissingIssues();
                    break;
                case "RenewItems":
                    DoRenewItems();
                    break;
                case "RenewOrders":
                    DoRenewOrders();
                    break;
                case "SelectAll":
                    DoSelectAll();
                    break;
                case "ClearAll":
                    DoClearAll();
                    break;
                case "EmailClaim":
                    DoEmailClaim();
                    break;
                case "EmailRoute":
                    DoEmailRoute();
                    break;
                case "AddAllToCart":
                    DoAddAllToCart();
                    break;
                case "RemoveAllFromCart":
                    DoRemoveAllFromCart();
                    break;
                case "EmailOverdues":
                    DoEmailOverdues();
                    break;
                case "PrintOverdues":
                    DoPrintOverdues();
                    break;
                case "AddButton":
                    DoAddButton();
                    break;
                case "RemoveButton":
                    DoRemoveButton();
                    break;
                case "BatchModify":
                    DoBatchModify();
                    break;
                case "BatchDelete":
                    DoBatchDelete();
                    break;
            }
        }

        /// <summary>
        /// Moves one page back, rebinds the grid, rebuilds the bars, reapplies checkbox disabling
        /// and lowers the stored page index, so a later DO_SUMMARY returns to this page.
        /// </summary>
        protected void DoPrev()
        {
            if (this.SearchResultGrid.CurrentPageIndex > 0)
            {
                this.SearchResultGrid.CurrentPageIndex -= 1;
                this.SearchResultGrid.DataBind();
                this.SetupActionButtons();
                this.DisableProcessedItems();
                if (this.TopActionBar.HasItem("BatchDelete"))
                {
                    DisableIneligibleItems();
                }
                Session[this.sessionIDForPage] = (int)Session[this.sessionIDForPage] - 1;
            }
        }

        protected void DoNext()
        {
            // PageCount comes from the bound grid, so nothing happens on the last page and the
            // stored index stays in step with the grid.
            if (this.SearchResultGrid.CurrentPageIndex < this.SearchResultGrid.PageCount - 1)
            {
                this.SearchResultGrid.CurrentPageIndex += 1;
                this.SearchResultGrid.DataBind();
                this.SetupActionButtons();
                this.DisableProcessedItems();
                if (this.TopActionBar.HasItem("BatchDelete"))
                {
                    DisableIneligibleItems();
                }
                Session[this.sessionIDForPage] = (int)Session[this.sessionIDForPage] + 1;
            }
        }
        #endregion

        #region DoAddAllToCart
        /// <summary>
        /// Adds every keyed row on the current page to the cart, skipping IDs Utils.IsInCart
        /// reports as present. Session, cart count and binding are updated only when something was
        /// added.
        /// </summary>
        protected void DoAddAllToCart()
        {
            if (SearchResultGrid == null)
            {
                return;
            }

            bool changed = false;
            MyCart = (DataTable)Session["CatalogCart"];

            foreach (DataGridItem dgi in this.SearchResultGrid.Items)
            {
                // DataKeys holds only the current page, so the absolute DataSetIndex is turned
                // into a page position. Example: index 45 on page 2 with size 20 gives 5.
                if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                {
                    //Get Key
                    string key = this.SearchResultGrid.DataKeys[dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                    if (key != "")
                    {
                        if (MyCart == null)
                        {
                            MyCart = new DataTable();
                            MyCart.Columns.Add(new DataColumn("ID", typeof(string)));
                        }

                        if (!Utils.IsInCart(key))
                        {
                            DataRow dr = MyCart.NewRow();
                            dr[0] = key;
                            MyCart.Rows.Add(dr);
                            changed = true;
                        }
                    }
                }
            }
            if (changed)
            {
                Session["CatalogCart"] = MyCart;
                UpdateCartInfo(this.currentReportName);
                this.DataBind();
            }
			return;
        }
        #endregion

        #region DoRemoveAllFromCart
		/// <summary>
		/// Removes from the cart each keyed row on the current page that it holds. When that
		/// empties the cart, the session entry becomes null.
		/// </summary>
		protected void DoRemoveAllFromCart()
		{
			if (SearchResultGrid == null)
			{
				return;
			}
			MyCart = (DataTable)Session["CatalogCart"];
			bool changed = false;
			foreach (DataGridItem dgi in SearchResultGrid.Items)
			{
				if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
				{
					//Get Key
					string key = this.SearchResultGrid.DataKeys
						[dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
					
					if ( (null != key) && (key != "") && (null != MyCart))
					{
						foreach (DataRow dr in MyCart.Rows)
						{
							// The inner loop stops after one match, because the Rows collection
							// being enumerated has just changed.
							if (dr[0].ToString() == key)
							{
								//Remove from MyCart set
								MyCart.Rows.Remove(dr);
								changed = true;
								break;
							}
						}
					}
				}
			}

            if (changed)
            {
                if (MyCart.Rows.Count == 0)
                {
                    MyCart = null;
                }
                Session["CatalogCart"] = MyCart;
                UpdateCartInfo(this.currentReportName);
                this.DataBind();
            }
			return;
		}
        #endregion

        #region SelectAll
		/// <summary>
		/// Ticks every enabled checkbox on the current page; disabled rows, already processed or
		/// ineligible, stay as they are.
		/// </summary>
		private void DoSelectAll()
		{
			if (SearchResultGrid == null)
			{
				return;
			}

            // Select all enabled items on the current page
            if (ReportsConfig.Instance.HasCheckBox(currentReportName))
            {
                foreach (DataGridItem dgi in SearchResultGrid.Items)
                {
                    if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                    {
                        CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                        if (null != cb)
                        {
                            if (cb.Enabled == true)
                            {
                                cb.Checked = true;
                            }
                        }
                    }
                }
            }
		} //DoSelectAll
        #endregion

        #region DoClearAll
		/// <summary>
		/// Unticks and re-enables every checkbox on the current page and removes this page's keys
		/// from the stored selection of the active action. Keys on other pages stay selected.
		/// </summary>
		private void DoClearAll()
		{
			if (SearchResultGrid == null)
			{
				return;
			}
            string sessionName = "";
            string secondaryKey = "";

            // Removed checkedItems for all datagrid records
            Hashtable ht = null;
            if (this.currentTextbaseName == Components.SerialTextbase.TextbaseName)
            {
                string serialCheckinShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "CheckInSerials");
                string serialSkipShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "SkipMissingIssues");
                if ((serialCheckinShow.ToLower() == "true") || (serialSkipShow.ToLower() == "true"))
                {
                    // Serial check-in and skip share one stored selection whose entries pair the
                    // serial key with its due date.
                    sessionName = "CheckinOrSkip";
                    secondaryKey = Components.SerialTextbase.UserSerDatesDue;
                }
            }
            else if (this.currentTextbaseName == Components.LoanTextbase.TextbaseName)
            {
                string LoanRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "RenewSelectedItems");
                if (LoanRenewalShow.ToLower() == "true")
                {
                    // For loans, later attributes overwrite the session name, so PrintOverdues
                    // wins over EmailOverdues, which wins over RenewLoans.
                    sessionName = "RenewLoans";
                }
                LoanRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "EmailOverdues");
                if (LoanRenewalShow.ToLower() == "true")
                {
                    sessionName = "EmailOverdues";
                }
                LoanRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "PrintOverdues");
                if (LoanRenewalShow.ToLower() == "true")
                {
                    sessionName = "PrintOverdues";
                }
            }
            else if (this.currentTextbaseName == Components.OrderTextbase.TextbaseName)
            {
                string orderRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "RenewSelectedItems");
                if (orderRenewalShow.ToLower() == "true")
                {
                    sessionName = "RenewOrders";
                }
            }

            // clean up session content
            if (sessionName != "" && Session[sessionName] != null && Session[sessionName].ToString() != "")
            {
                string temp = Session[sessionName].ToString();
                // The stored pipe string is parsed into a table keyed by record; for keyed entries
                // each value is a nested table of secondary values.
                ht = Utils.ParseSelectedItems(temp);
            }
            if (Evdanix.Genie.Utilities.ReportsConfig.Instance.HasCheckBox(currentReportName))
            {
                foreach (DataGridItem dgi in SearchResultGrid.Items)
                {
                    if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                    {
                        string mainKey = this.SearchResultGrid.DataKeys
                            [dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                        // Group markers are removed so grouped rows match the plain keys stored in
                        // session.
                        mainKey = mainKey.Replace("%%GroupStart", "");
                        mainKey = mainKey.Replace("%%GroupEnd", "");
                        CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                        if (cb != null)
                        {
                            cb.Enabled = true;
                            cb.Checked = false;
                            if (ht != null && ht.Count > 0 && ht.ContainsKey(mainKey))
                            {
                                if (secondaryKey == "")
                                {
                                    // For plain keys the whole entry is removed. For serials only
                                    // the row's due date is removed, and the key goes once no
                                    // dates remain.
                                    ht.Remove(mainKey);
                                }
                                else
                                {
                                    // Does not really check certain key, secondary key
                                    // just to be extra safe
                                    Hashtable secondary = (Hashtable)ht[mainKey];
                                    string keyValue = Utils.GetFieldValue(
                                        (DataSet)this.SearchResultGrid.DataSource, 
                                        dgi.DataSetIndex, secondaryKey);
                                    if (secondary.ContainsKey(keyValue))
                                    {
                                        secondary.Remove(keyValue);
                                        if (secondary.Count == 0)
                                        {
                                            ht.Remove(mainKey);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The remaining selection is written back as a pipe string, with "key:secondary"
                // pairs for serials. Example: key S1 left with date D2 gives "S1:D2".
                StringBuilder str = new StringBuilder();
                if (ht != null)
                {
                    foreach (Object key in ht.Keys)
                    {
                        if (str.Length != 0)
                        {
                            str.Append("|");
                        }
                        if (secondaryKey == "")
                        {
                            str.Append(key.ToString());
                        }
                        else
                        {
                            Hashtable htSecondary = (Hashtable)ht[key];
                            foreach (Object secKey in htSecondary.Keys)
                            {
                                if (str.Length != 0)
                                {
                                    str.Append("|");
                                }
                                str.Append(key + ":" + secKey);
                            }
                        }
                    }
                }
                Session[sessionName] = str.ToString();
                // Re-enabled rows are checked again so rows that cannot be deleted stay disabled.
                if (this.TopActionBar.HasItem("BatchDelete"))
                {
                    DisableIneligibleItems();
                }
            }
        }
        #endregion

        #region GetSelectedItems
        /// <summary>
        /// Returns the pipe-separated keys of enabled, ticked rows on the current page, with ":"
        /// and the secondary field value added when one is asked for. It also appends them to the
        /// session entry for the action. Example: ticked A and B with dates d1 and d2 and stored
        /// "X" give "A:d1|B:d2" and store "X|A:d1|B:d2".
        /// </summary>
        protected string GetSelectedItems(string selectedSessionKey, string secondaryKey)
        {
            StringBuilder str = new StringBuilder();
            if (SearchResultGrid != null)
            {
                foreach (DataGridItem dgi in SearchResultGrid.Items)
                {
                    if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                    {
                        CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                        // Disabled rows are skipped even when ticked, so already processed rows
                        // are not sent twice.
                        if (cb != null && cb.Enabled == true && cb.Checked == true)
                        {
                            //** Add for groupBy! key may have special tag %%GroupStart+
                            string main = this.SearchResultGrid.DataKeys
                                [dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                            main = main.Replace("%%GroupStart", "");
                            main = main.Replace("%%GroupEnd", "");
                            if (str.Length != 0)
                            {
                                str.Append("|");
                            }
                            string group = "";
                            if (secondaryKey != "")
                            {
                                try
                                {
                                    // A failed secondary lookup is logged and traced, and the key
                                    // is added without a secondary part.
                                    group = Utils.GetFieldValue(
                                        (DataSet)this.SearchResultGrid.DataSource, dgi.DataSetIndex, secondaryKey);
                                }
                                catch (Exception exc)
                                {
                                    Utils.LogErrors(exc);
                                    Trace.Warn(exc.Message);
                                }
                            }

                            if (group != "")
                            {
                                str.Append(main + ":" + group);
                            }
                            else
                            {
                                str.Append(main);
                            }

                        }
                    }
                }
            }
            if (str.Length > 0)
            {
                string temp = "";
                // With no session key given, the keys are returned but not stored.
                if (selectedSessionKey != null && selectedSessionKey != "")
                {
                    if (Session[selectedSessionKey] != null)
                    {
                        temp = Session[selectedSessionKey].ToString();
                    }
                    if (temp != "")
                    {
                        temp += "|" + str;
                    }
                    else
                    {
                        temp = str.ToString();
                    }
                    Session[selectedSessionKey] = temp;
                }
            }

            return str.ToString();
        }
        #endregion

        #region DisableProcessedItems
        /// <summary>
        /// Disables the checkboxes of rows already processed by the active serial, loan or order
        /// action, using that action's stored selection. Only renewals are looked up for loans
        /// here.
        /// </summary>
        void DisableProcessedItems()
        {
            string sessionName = "";
            string secondaryKey = "";
            if (this.currentTextbaseName == Components.SerialTextbase.TextbaseName)
            {
                string serialCheckinShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "CheckInSerials");
                string serialSkipShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "SkipMissingIssues");
                if ((serialCheckinShow.ToLower() == "true") || (serialSkipShow.ToLower() == "true"))
                {
                    sessionName = "CheckinOrSkip";
                    secondaryKey = Components.SerialTextbase.UserSerDatesDue;
                }
            }
            else if (this.currentTextbaseName == Components.LoanTextbase.TextbaseName)
            {
                string LoanRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "RenewSelectedItems");
                if (LoanRenewalShow.ToLower() == "true")
                {
                    sessionName = "RenewLoans";
                }
            }
            else if (this.currentTextbaseName == Components.OrderTextbase.TextbaseName)
            {
                string orderRenewalShow = ReportsConfig.Instance.GetReportAttribute(
                        currentReportName, "RenewSelectedItems");
                if (orderRenewalShow.ToLower() == "true")
                {
                    sessionName = "RenewOrders";
                }
            }

            // retrieve texts from session
            if (sessionName != "" && Session[sessionName] != null && Session[sessionName].ToString() != "")
            {
                string temp = Session[sessionName].ToString();
                // With checkbox, disable it (since it's already processed)
                this.DisableCheckbox(temp, secondaryKey);
            }
        }

        
        /// <summary>
        /// Disables and ticks by default, so processed rows look selected but cannot be changed.
        /// </summary>
        void DisableCheckbox(string IDs, string secondaryKey)
        {
            // Default is to check the disabled checkbox
            this.DisableCheckbox(IDs, secondaryKey, true);
        }

        /// <summary>
        /// Disables the checkboxes of current-page rows whose keys are in IDs. A plain key matches
        /// its row directly; a keyed entry matches only when the row's secondary field value is
        /// also listed. bCheckState sets the tick of each disabled box.
        /// </summary>
        void DisableCheckbox(string IDs, string secondaryKey, bool bCheckState)
        {
            if (SearchResultGrid == null)
            {
                return;
            }

            Hashtable ht = Utils.ParseSelectedItems(IDs);
            // An empty or unparsable selection changes nothing.
            if (ht == null || ht.Count == 0)
            {
                return;
            }

            if (ReportsConfig.Instance.HasCheckBox(currentReportName))
            {
                foreach (DataGridItem dgi in SearchResultGrid.Items)
                {
                    if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                    {
                        //Get Key
                        string main = this.SearchResultGrid.DataKeys
                        [dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                        main = main.Replace("%%GroupStart", "");
                        main = main.Replace("%%GroupEnd", "");

                        if (ht.ContainsKey(main))
                        {
                            if (ht[main] == null)
                            {
                                CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                                if (cb != null)
                                {
                                    cb.Enabled = false;
                                    //this CheckBox disabled, then Checked
                                    //which will have effect that it is stylistically
                                    //different, hinting that it is checked already
                                    cb.Checked = bCheckState;
                                }
                            }
                            else //should be an instance of Hashtable
                            {
                                Hashtable ht2 = (Hashtable)ht[main];
                                string group = Utils.GetFieldValue(
                                        (DataSet)this.SearchResultGrid.DataSource, dgi.DataSetIndex, secondaryKey);
                                if (ht2.ContainsKey(group))
                                {
                                    CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                                    if (cb != null)
                                    {
                                        cb.Enabled = false;
                                        cb.Checked = bCheckState;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
#endregion

        #region DisableIneligibleItems
        /// <summary>
        /// Collects the keys of the current page, checks them against the linked textbases of the
        /// current textbase, then disables every row whose key is no longer in the list. Each next
        /// textbase is checked only while keys remain, so fewer lookups run once all are excluded.
        /// </summary>
        void DisableIneligibleItems()
        {
            //only disable if checkbox exists
            if (!(ReportsConfig.Instance.HasCheckBox(currentReportName)))
            {
                return;
            }
            ArrayList avalue = new ArrayList();
            foreach (DataGridItem dgi in SearchResultGrid.Items)
            {
                if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                {
                    //Get Key
                    string value = this.SearchResultGrid.DataKeys[dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                    value = value.Replace("%%GroupStart", "");
                    value = value.Replace("%%GroupEnd", "");
                    avalue.Add(value);
                }
            }

            if (this.currentTextbaseName == Components.BorrowerTextbase.TextbaseName)
            {
                // check active loans
                GenieTextbase textbase = new GenieTextbase(Components.LoanTextbase.TextbaseName);
                // Borrowers are checked against loans, reserves, orders and ILL requests in turn.
                textbase.CheckLinks(avalue, Components.LoanTextbase.UserLoanBorrID, "", false);
                if (avalue.Count != 0)
                {
                    // check to see if borrower has any reserves
                    textbase = new GenieTextbase(Components.ReserveTextbase.TextbaseName);
                    textbase.CheckLinks(avalue, Components.ReserveTextbase.UserResBorrID, "", false);
                    if (avalue.Count != 0)
                    {
                        // check any orders
                        textbase = new GenieTextbase(Components.OrderTextbase.TextbaseName);
                        textbase.CheckLinks(avalue, Components.OrderTextbase.UserOrdReqID, "", false);
                        if (avalue.Count != 0)
                        {
                            // finally check for ill
                            textbase = new GenieTextbase(Components.ILLTextbase.TextbaseName);
                            if (textbase.CheckLinks(avalue, Components.ILLTextbase.UserILLBorrID, "", false))
                            {
                                // all checked
                            }
                        }
                    }
                }
            }
            else if (this.currentTextbaseName == Components.SupplierTextbase.TextbaseName)
            {
                // check orders
                GenieTextbase textbase = new GenieTextbase(Components.OrderTextbase.TextbaseName);
                // Suppliers are checked against orders and then serials.
                textbase.CheckLinks(avalue, Components.OrderTextbase.UserOrdSuppID, "", false);
                if (avalue.Count != 0)
                {
                    // check serials
                    textbase = new GenieTextbase(Components.SerialTextbase.TextbaseName);
                    if (textbase.CheckLinks(avalue, Components.SerialTextbase.UserSerSuppID, "", false))
                    {
                        // all checked
                    }
                }
            }
            else if (this.currentTextbaseName == Components.ILLenderTextbase.TextbaseName)
            {
                // check ILL requests
                GenieTextbase textbase = new GenieTextbase(Components.ILLTextbase.TextbaseName);
                if (textbase.CheckLinks(avalue, Components.ILLTextbase.UserILLILnID, "", false))
                {
                    // all checked
                }
            }
            else if (this.currentTextbaseName == Components.CatalogTextbase.TextbaseName)
            {
                // check items
                GenieTextbase textbase = new GenieTextbase(Components.ItemTextbase.TextbaseName);
                // Catalog records are checked against items, serials and then loans.
                textbase.CheckLinks(avalue, Components.ItemTextbase.UserItemCatID, "", false);
                if (avalue.Count != 0)
                {
                    //check serials
                    textbase = new GenieTextbase(Components.SerialTextbase.TextbaseName);
                    textbase.CheckLinks(avalue, Components.SerialTextbase.UserSerCatID, "", false);
                    if (avalue.Count != 0)
                    {
                        // check loan
                        textbase = new GenieTextbase(Components.LoanTextbase.TextbaseName);
                        if (textbase.CheckLinks(avalue, Components.LoanTextbase.UserLoanCatID, "", false))
                        {
                            // all checked
                        }
                    }
                }
            }
            else if (this.currentTextbaseName == Components.ItemTextbase.TextbaseName)
            {
                ItemTextbase it = new ItemTextbase();
                // Items are matched by barcode, so the keys are first turned into a table of
                // barcodes. Reserves are checked only for active status, and loans with the loan
                // textbase's own qualifier.
                Hashtable htBarcode = it.ReturnBarcodes(avalue);
                if (htBarcode.Count != 0)
                {
                    // First check reserve
                    // (1) there must be an item link; (2) should be active reserve
                    string qualifier = " and " + Components.ReserveTextbase.UserResStatus + " = active";
                    GenieTextbase textbase = new GenieTextbase(Components.ReserveTextbase.TextbaseName);
                    textbase.CheckLinks(avalue, htBarcode, Components.ReserveTextbase.UserResItemBC, qualifier, false);
                    if (avalue.Count != 0)
                    {
                        // finally loan
                        LoanTextbase lt = new LoanTextbase();
                        lt.CheckLinks(avalue, htBarcode, Components.LoanTextbase.UserLoanItemBC, lt.OpenLoanQualifier(), false);
                    }
                }
            }

            // avalue should contain everything that stays enabled
            // anything on the grid that does not appear should be disabled
            foreach (DataGridItem dgi in SearchResultGrid.Items)
            {
                // Disabled rows are also unticked so they cannot be submitted.
                if (dgi.ItemType == ListItemType.Item || dgi.ItemType == ListItemType.AlternatingItem)
                {
                    //Get Key
                    string main = this.SearchResultGrid.DataKeys
                    [dgi.DataSetIndex - this.SearchResultGrid.CurrentPageIndex * this.SearchResultGrid.PageSize].ToString();
                    main = main.Replace("%%GroupStart", "");
                    main = main.Replace("%%GroupEnd", "");

                    if (!(avalue.Contains(main)))
                    {
                        // The key was not matched. Disable it.
                        CheckBox cb = (CheckBox)dgi.FindControl("chkSelection");
                        if (cb != null)
                        {
                            cb.Enabled = false;
                            cb.Checked = false;
                        }
                    }
                }
            }
        }
#endregion

        #region Detail_Prev / Detail_Next
        /// <summary>
        /// Steps to the previous record, reads its key from the Record table, stores both in
        /// session and rebinds so the detail is rebuilt.
        /// </summary>
        protected void DoPrevDetail(object sender, System.EventArgs e)
		{
			if (ItemNumber > 0)
			{
				ItemNumber--;
				IDstring = GetID();
				Session[sessionIDForItemNumber] = ItemNumber;
				Session[sessionIDForIDString] = IDstring;
				this.DataBind();
			}
		}
        
		protected void DoNextDetail(object sender, System.EventArgs e)
		{
			// Stops at the last row of the Record table.
			if (ItemNumber < this.TextbaseData.Tables["Record"].Rows.Count - 1)
			{
				ItemNumber++;
				IDstring = GetID();
				Session[sessionIDForItemNumber] = ItemNumber;
				Session[sessionIDForIDString] = IDstring;
				this.DataBind();
			}
		}
        #endregion

        #region Report Preparation Code
        /// <summary>
        /// The arrival-pattern setup link is shown only for the SerialsFull report.
        /// </summary>
        protected bool SerialSetupVisible
        {
            get
            {
                if (this.currentFullReportName == "SerialsFull")
                    return true;
                return false;
            }
        }

        protected bool PrevButtonVisible
        {
            get
            {
                // Claim detail views never show previous/next navigation.
                if (ItemNumber > 0 && this.currentFullReportName != "SerialsClaimFull")
                    return true;
                return false;
            }
        }

        protected bool NextButtonVisible
        {
            get
            {
                if (ItemNumber < TotalRecs - 1 && this.currentFullReportName != "SerialsClaimFull")
                    return true;
                return false;
            }
        }

        protected bool LinkSpaceVisible
        {
            get
            {
                // The spacer between the links appears only when both are visible, that is, on
                // neither the first nor the last record.
                if (ItemNumber > 0 && ItemNumber < TotalRecs - 1 && this.currentFullReportName != "SerialsClaimFull")
                    return true;
                return false;
            }
        }

        protected bool RecordsCountVisible
        {
            get
            {
                if (this.currentFullReportName != "SerialsClaimFull" &&
                    this.currentFullReportName != "SerialsDetail")
                    return true;
                return false;
            }
        }
        #endregion

        protected bool ShowEditLink
        {
            get
            {
                // These reports never show an edit link; other reports show one when a textbase is
                // set and the user may edit it.
                if (this.currentFullReportName == "SerialsClaimFull"
                    || this.currentFullReportName == "SerialsDetail"
                    || this.currentFullReportName == "ReservesFull"
                    || this.currentFullReportName == "ItemsFull"
                    || this.currentFullReportName == "OpacItemsFull")

                    return false;
                else
                    return this.currentTextbaseName != null && Keys.CanEdit(this.currentTextbaseName);
            }
        }
        #region Serials

        /// <summary>
        /// Collects the ticked serials with their due dates, adds them to the shared CheckinOrSkip
        /// selection, calls the host handler and disables those rows. Then it shows either each
        /// failure row or a success message. Nothing ticked, or no handler, gives the unselected
        /// error.
        /// </summary>
        protected void DoSerialCheckIn()
        {
            // If already in Session
            string sessionName = "CheckinOrSkip";
            string temp = GetSelectedItems(sessionName, Components.SerialTextbase.UserSerDatesDue);

            // Update the database
            if (temp.Length != 0 && onSerialsCheckInOrSkip != null)
            {
                // Checkin the serials
                DataTable dt = onSerialsCheckInOrSkip(temp, Evdanix.Genie.Components.SerialTextbase.OpType.CheckIn);
                // We need to know which items to turn on/off
                this.DisableCheckbox(temp, Components.SerialTextbase.UserSerDatesDue);
                // Each failure row is listed with its name when it has one, otherwise with its
                // error alone.
                if (dt.Rows.Count > 0)
                {
                    string errString = ResUtil.GetString("ErrorText_BatchCheckin", dt.Rows.Count);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        if (dr["Name"].ToString() != "")
                        {
                            errString += "<br />" + dr["Name"] + ": " + dr["Error"];
                        }
                        else
                        {
                            errString += "<br />" + dr["Error"];
                        }
                    }
                    SummaryStatus.Visible = true;
                    SummaryStatus.Text = errString;
                    SummaryStatus.CssClass = "edit_error";
                }
                else
                {
                    // Let user know it's been updated successfully
                    SummaryStatus.Visible = true;
                    SummaryStatus.Text = ResUtil.GetString("StatusText_BatchCheckin");
                    SummaryStatus.CssClass = "edit_success";
                }
            }
            else // should not have come this far
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_SerialUnselected");
                SummaryStatus.CssClass = "edit_error";
            }
        }

        /// <summary>
        /// Same flow as check-in, but asks the handler to skip the issues, and uses the skip
        /// messages.
        /// </summary>
        protected void DoSkipMissingIssues()
        {
            // If already in Session
            string sessionName = "CheckinOrSkip";
            string temp = GetSelectedItems(sessionName, Components.SerialTextbase.UserSerDatesDue);
            
            // Update the database
            if (temp.Length != 0 && onSerialsCheckInOrSkip != null)
            {
                // Skip a missing issue
                DataTable dt = onSerialsCheckInOrSkip(temp, Evdanix.Genie.Components.SerialTextbase.OpType.Skip);
                // We need to know which items to turn on/off
                this.DisableCheckbox(temp, Components.SerialTextbase.UserSerDatesDue);
                if (dt.Rows.Count > 0)
                {
                    string errString = ResUtil.GetString("ErrorText_BatchSkip", dt.Rows.Count);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        if (dr["Name"].ToString() != "")
                        {
                            errString += "<br />" + dr["Name"] + ": " + dr["Error"];
                        }
                        else
                        {
                            errString += "<br />" + dr["Error"];
                        }
                    }
                    SummaryStatus.Visible = true;
                    SummaryStatus.Text = errString;
                    SummaryStatus.CssClass = "edit_error";
                }
                else
                {
                    // Let user know it's been updated successfully
                    SummaryStatus.Visible = true;
                    SummaryStatus.Text = ResUtil.GetString("StatusText_BatchSkip");
                    SummaryStatus.CssClass = "edit_success";
                }
            }
            else // should not have come this far
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_SerialUnselected");
                SummaryStatus.CssClass = "edit_error";
            }
        }

        /// <summary>
        /// Builds a numbered list of active reserves for one catalog ID: request date, borrower
        /// name and, by reserve type, the location or item barcode. An error is logged and shown in
        /// DetailStatus. No reserves give an empty string.
        /// </summary>
        private string GetReserveInfo(string catID)
        {
            StringBuilder result = new StringBuilder("");
            ReserveTextbase reserveRT = new ReserveTextbase();
            try
            {
                string strFilter = "find ('" + Components.ReserveTextbase.UserResCatID + "' = "
                    + catID + ") and ('" + Components.ReserveTextbase.UserResStatus + "' = active)";
                XmlElement xRecSet = reserveRT.QueryX(strFilter, null, null);

                XmlNodeList xResultList = reserveRT.RecordNodes(xRecSet);

                int numReserves = xResultList.Count;
                ArrayList reservedList;
                if (numReserves > 0)
                {
                    reservedList = new ArrayList();
                    result.Append("<table>");
                    result.Append("<tr><td><p /></td></tr><tr><td class='display_head' colspan=2><p>");
                    result.Append(ResUtil.GetString("HeaderText_Reserves"));
                    result.Append("</p></td></tr>");
                    int i = 1;
                    foreach (XmlNode node in xResultList)
                    {
                        string sEntry = i + ". ";
                        i++;

                        string temp = node.SelectSingleNode("inmr0:" + Components.ReserveTextbase.UserResDateRequested,
                            reserveRT.NamespaceManager).InnerText;
                        if (temp != "")
                        {
                            sEntry += temp + ", ";
                        }

                        temp = node.SelectSingleNode("inmr0:" + Components.ReserveTextbase.UserResBorrID,
                            reserveRT.NamespaceManager).InnerText;
                        if (temp != "")
                        {
                            // The borrower ID is turned into a name; an empty name leaves out the
                            // "reserved by" part.
                            temp = GetBorrowerName(temp);
                            if (temp != "")
                                sEntry += ResUtil.GetString("LabelText_ReservedBy", temp);
                        }
                        temp = node.SelectSingleNode("inmr0:" + Components.ReserveTextbase.UserResType,
                            reserveRT.NamespaceManager).InnerText;
                        // Title reserves and an empty type add nothing more; location and item
                        // types add their own detail.
                        switch (temp)
                        {
                            case "":
                            case "title":
                                break;
                            case "location":
                                temp = node.SelectSingleNode("inmr0:" + Components.ReserveTextbase.UserResLocation,
                                    reserveRT.NamespaceManager).InnerText;
                                if (temp != "")
                                    sEntry += ResUtil.GetString("LabelText_ReservedAtLocation", temp);
                                break;
                            case "item":
                                temp = node.SelectSingleNode("inmr0:" + Components.ReserveTextbase.UserResItemBC,
                                    reserveRT.NamespaceManager).InnerText;
                                if (temp != "")
                                    sEntry += ResUtil.GetString("LabelText_ReservedItem", temp);
                                break;
                            default:
                                break;
                        }
                        reservedList.Add(sEntry);
                    }
                    foreach (string entry in reservedList)
                    {
                        result.Append("<tr><td>" + entry + "</td></tr>");
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
            }

            if (result.Length > 0)
            {
                result.Append("</table>");
                return result.ToString();
            }
            return "";
        }

        /// <summary>
        /// Like GetReserveInfo, but the fields, heading, heading style and numbering come from the
        /// report's reserve configuration. Each entry is the FormatFieldInfo output of every
        /// configured field, in order.
        /// </summary>
        private string GetUserDefinedReserveInfo(string catID, ReportOtherInfo reportReserveInfo)
        {
            StringBuilder strbReturn = new StringBuilder("");
            ReserveTextbase reserveRT = new ReserveTextbase();
            try
            {
                string strFilter = "find ('" + Components.ReserveTextbase.UserResCatID + "' = "
                    + catID + ") and ('" + Components.ReserveTextbase.UserResStatus + "' = active)";

                XmlNodeList xFieldList = reportReserveInfo.FieldList;
                string[] fieldList = new string[xFieldList.Count];
                for (int i = 0; i < xFieldList.Count; i++)
                {
                    ReportField reportField = new ReportField(xFieldList[i], ReserveTextbase.TextbaseName);
                    if (reportField.Name != "")
                    {
                        // Local tags have no textbase field, so an empty name holds their place in
                        // the list of fields requested.
                        fieldList[i] = reportField.Name;
                    }
                    else
                    {
                        // It's a local tag so set it to empty
                        fieldList[i] = "";
                    }
                }
                XmlElement xRecSet = reserveRT.QueryX(strFilter, fieldList, null);

                XmlNodeList xResultList = reserveRT.RecordNodes(xRecSet);

                int numReserves = xResultList.Count;
                ArrayList reservedList;
                if (numReserves > 0)
                {
                    reservedList = new ArrayList();
                    strbReturn.Append("<table>");
                    string headCss = "display_head";
                    if (reportReserveInfo.HeadingCss != "")
                    {
                        headCss = reportReserveInfo.HeadingCss;
                    }
                    string headStyle = "";
                    if (reportReserveInfo.HeadingStyle != "")
                    {
                        headStyle = reportReserveInfo.HeadingStyle;
                    }
                    // A heading style, when given, replaces the heading class.
                    if (headStyle != "")
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td style='" + headStyle + "' colspan=2><p>");
                    }
                    else
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td class='" + headCss + "' colspan=2><p>");
                    }
                    strbReturn.Append(reportReserveInfo.Heading);
                    strbReturn.Append("</p></td></tr>");

                    int iIndex = 0;

                    if (xFieldList.Count > 0)
                    {
                        foreach (XmlNode node in xResultList)
                        {
                            string strTemp = "";
                            string sEntry = "";
                            if (reportReserveInfo.ShowItemNumber)
                            {
                                int tempIndex = iIndex + 1;
                                sEntry = tempIndex + ". ";
                            }
                            iIndex++;

                            foreach (XmlNode xField in xFieldList)
                            {
                                ReportField reportField = new ReportField(xField, ReserveTextbase.TextbaseName);
                                if (reportField.Name != "")
                                {
                                    if (reportField.HasDot())
                                    {
                                        // Dotted reserve fields are read with the secondary name,
                                        // a dot and the primary name.
                                        strTemp = GetEntriesX(ReserveTextbase.TextbaseName, 
                                            GenieTextbase.StrNamespace, (XmlElement)node,
                                            reportField.SecondaryField + "."
                                            + reportField.PrimaryField);
                                    }
                                    else
                                    {
                                        strTemp = GetEntriesX(ReserveTextbase.TextbaseName, 
                                            GenieTextbase.StrNamespace, (XmlElement)node,
                                            reportField.PrimaryField);
                                    }
                                }
                                else if (reportField.PreDefinedTag == "%%Label" && reportField.Display != "")
                                {
                                    strTemp = reportField.Display;
                                }
                                sEntry += this.FormatFieldInfo(strTemp, reportField);
                            }
                            reservedList.Add(sEntry);
                        }
                    }
                    foreach (string entry in reservedList)
                    {
                        strbReturn.Append("<tr><td>" + entry + "</td></tr>");
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
            }

            // The table is closed only if something was written; no reserves give an empty string.
            if (strbReturn.Length > 0)
            {
                strbReturn.Append("</table>");
            }

            if (strbReturn.Length > 0)
            {
                return strbReturn.ToString();
            }
            return "";
        }

        /// <summary>
        /// Builds the configured serial list for a catalog ID or, when none is given, for a
        /// borrower name on the routing list. Single quotes in the name become spaces. Optional
        /// view-detail links and item numbers are added. Without either input it returns a fixed
        /// message.
        /// </summary>
        private string GetUserDefinedSerialInfo(string catID, string borrName, ReportOtherInfo reportSerialInfo)
        {
            StringBuilder strbReturn = new StringBuilder("");
            SerialTextbase serialRT = new SerialTextbase();
            ArrayList serialList = new ArrayList();
            string[] sortList = null;
            // SortBy lists sort fields separated by "|", for example "SerTitle|SerID".
            if (reportSerialInfo.SortBy != "")
            {
                sortList = reportSerialInfo.SortBy.Split('|');
            }

            bool isCatDefined = !string.IsNullOrEmpty(catID);
            XmlElement xRecSet;
            try
            {
                if (isCatDefined)
                {
                    xRecSet = serialRT.QueryX("find '" + Components.SerialTextbase.UserSerCatID
                        + "' = " + catID, null, sortList);
                }
                else if(!string.IsNullOrEmpty(borrName))
                {
                    xRecSet = serialRT.QueryX("find '" + 
                        Components.SerialTextbase.UserSerRouteList + 
                        "' = '" + borrName.Replace("'", " ") + "'", null, sortList);
                }
                else
                {
                    return "Catalog ID or Borrower Name must be supplied.";
                }

                XmlNodeList xFilteredNodeList = serialRT.RecordNodes(xRecSet);

                int numSerials = xFilteredNodeList.Count;

                if (numSerials > 0)
                {
                    strbReturn.Append("<table>");
                    string headCss = "display_head";
                    if (reportSerialInfo.HeadingCss != "")
                    {
                        headCss = reportSerialInfo.HeadingCss;
                    }
                    string headStyle = "";
                    if (reportSerialInfo.HeadingStyle != "")
                    {
                        headStyle = reportSerialInfo.HeadingStyle;
                    }
                    if (headStyle != "")
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td style='" + headStyle + "' colspan=2><p>");
                    }
                    else
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td class='" + headCss + "' colspan=2><p>");
                    }
                    strbReturn.Append(reportSerialInfo.Heading);
                    strbReturn.Append("</p></td></tr>");

                    XmlNodeList xFieldList = reportSerialInfo.FieldList;
                    if (xFieldList != null && xFieldList.Count > 0)
                    {
                        foreach (XmlNode xnSer in xFilteredNodeList)
                        {
                            string sEntry = "";
                            ReportField reportField;
                            string strTemp = "";

                            foreach (XmlNode xField in xFieldList)
                            {
                                reportField = new ReportField(xField, SerialTextbase.TextbaseName);
                                if (reportField.Name != "")
                                {
                                    if (reportField.HasDot())
                                    {
                                        try
                                        {
                                            // Get the content of the matched tag
                                            string tempStrTemp = Utils.GetEntriesXForReport(SerialTextbase.TextbaseName,
                                                GenieTextbase.StrNamespace, (XmlElement)xnSer, reportField.PrimaryField);
                                            if (tempStrTemp != "")
                                            {
                                                strTemp = Utils.GetSecondaryField(tempStrTemp,
                                                    reportField.PrimaryField, reportField.SecondaryField);
                                            }
                                            else
                                            {
                                                strTemp = "";
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            Utils.LogErrors(exc);
                                            DetailStatus.Visible = true;
                                            DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                                                exc.Message + "<br /><br />";
                                            DetailStatus.CssClass = "edit_error";

                                        }
                                    }
                                    else
                                    {
                                        strTemp = GetEntriesX(SerialTextbase.TextbaseName,
                                            GenieTextbase.StrNamespace, (XmlElement)xnSer, reportField.PrimaryField);
                                    }
                                }
                                else if (reportField.PreDefinedTag == "%%Label" && reportField.Display != "")
                                {
                                    strTemp = reportField.Display;
                                }
                                sEntry += this.FormatFieldInfo(strTemp, reportField);
                            }

                            // A detail link is added only for serials that have a non-empty SerID;
                            // the ID is double-encoded for the javascript: link.
                            if (reportSerialInfo.ViewDetail)
                            {
                                XmlNodeList tempNodeList =
                                    ((XmlElement)xnSer).GetElementsByTagName("SerID",
                                    GenieTextbase.StrNamespace);
                                if (tempNodeList.Count > 0 && tempNodeList[0].InnerText != "")
                                {
                                    // Add a link to the serial detail view
                                    string strAdd = "<a id='SerialDetail' href=\"";
                                    strAdd += "javascript: var xwin=window.open(";
                                    strAdd += "'serials_detail.aspx?SerID=" + ScriptUrlValue(tempNodeList[0].InnerText) + "&AC=VIEW_DETAIL";
                                    strAdd += "','','width=850, height=600,";
                                    strAdd += "scrollbars=yes,location=no,directories=no,status=no,toolbar=no,resizable=yes,dependent=no, menubar=yes')";
                                    strAdd += "\">" + ResUtil.GetString("LinkText_ViewDetail") + "</a>";

                                    sEntry += strAdd;
                                }
                            }
                            serialList.Add(sEntry);
                        }
                    }
                    for (int i = 0; i < serialList.Count; i++)
                    {
                        string temp = (string)serialList[i];

                        // Numbers are added after all entries are built, counting from 1.
                        if (reportSerialInfo.ShowItemNumber)
                        {
                            int tempIndex = i + 1;
                            temp = tempIndex + ". " + temp;
                        }

                        strbReturn.Append("<tr><td>" + temp + "</td></tr>");
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
            }

            if (strbReturn.Length > 0)
            {
                strbReturn.Append("</table>");
                return strbReturn.ToString();
            }
            return "";
        }
        #endregion

        #region Select Name Control

        /// <summary>
        /// Shows the borrower picker only for serial reports offering Add or Remove buttons. It
        /// wires the browse button to open a borrower-name lookup window and pre-fills the box from
        /// the session's BorrowerName.
        /// </summary>
        private void SetupSelectName()
        {
            if (currentTextbaseName != Components.SerialTextbase.TextbaseName)
            {
                return;
            }
            if ((ReportsConfig.Instance.GetReportAttribute(
                currentReportName, "AddButton") != "true") &&
                (ReportsConfig.Instance.GetReportAttribute(
                currentReportName, "RemoveButton") != "true"))
            {
                return;
            }

            this.SelectName.Visible = true;
            this.SelectName.Attributes.Add("title", "Borrower Name");
            this.SelectNameBrowse.Value = "?";
            SelectNameBrowse.Attributes.Add("title", "Select Name");
            this.SelectNameBrowse.Attributes.Add("onclick",
                "NewWindow('/EvdanixBrowse/Index_browse.aspx?TN="
                + Components.BorrowerTextbase.TextbaseName
                + "&XC=" + Keys.WppDll()
                + "&QF=" + Components.BorrowerTextbase.UserBorrName
                + "&QFS=" + Components.BorrowerTextbase.UserBorrName
                + "&QDS=" + Utils.SubstLabels(Components.BorrowerTextbase.TextbaseName
                                                , "BorrName")
                + "&QI=" + this.ID + "_SelectNameBox"
                + "&MF=" + ResUtil.GetCultureMsgFile(true)
                + ResUtil.GetCultureParamBrowse()
                + "&ActualValue=true&IdxType=4&Target=edit&Root='+myRootDirectory+'&Opener='+OpenerName"
                + ",'','500','300','center','front');");

            string borName = (string)Session["BorrowerName"];
            if (!string.IsNullOrEmpty(borName))
            {
                SelectNameBox.Text = borName;
            }
        }

        /// <summary>
        /// E-mails claims for the ticked rows through the host handler and shows its returned text
        /// as success; nothing ticked, or no handler, shows the no-items error.
        /// </summary>
        protected void DoEmailClaim()
        {
            // If already in Session
            string tempText = GetSelectedItems("EmailClaim", "");

            // Update the database
            if (tempText.Length == 0 || onEmailClaim == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            string statText = onEmailClaim(tempText);
            // Let user know it's been updated successfully
            SummaryStatus.Visible = true;
            SummaryStatus.Text = statText;
            SummaryStatus.CssClass = "edit_success";
        }

        /// <summary>
        /// Sends route e-mails for the ticked serials through the host handler and shows its text.
        /// </summary>
        protected void DoEmailRoute()
        {
            // If already in Session
            string sessionName = "EmailRoute";
            string tempText = GetSelectedItems(sessionName, "");

            // Update the database
            if (tempText.Length == 0 || onSerialsEmailRoute == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_SerialUnselected");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            string strText = onSerialsEmailRoute(tempText);
            // Let user know it's been updated successfully
            SummaryStatus.Visible = true;
            SummaryStatus.Text = strText;
            SummaryStatus.CssClass = "edit_success";
        }

        /// <summary>
        /// Adds the ticked serials for the borrower typed in SelectNameBox; an empty name returns
        /// without any message.
        /// </summary>
        protected void DoAddButton()
        {
            // If already in Session
            string sessionName = "AddButton";
            string temp = GetSelectedItems(sessionName, "");

            // Update the database
            if (temp.Length == 0 || onAddButton == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_SerialUnselected");
                SummaryStatus.CssClass = "edit_error";
                return;
            }
            string borrName = this.SelectNameBox.Text;
            if (string.IsNullOrEmpty(borrName))
            {
                return;
            }

            string statText = onAddButton(temp, borrName);
            // Let user know it's been updated successfully
            SummaryStatus.Visible = true;
            SummaryStatus.Text = statText;
            SummaryStatus.CssClass = "edit_success";
        }

        /// <summary>
        /// Removes the ticked serials for the typed borrower; an empty name likewise returns
        /// silently.
        /// </summary>
        protected void DoRemoveButton()
        {
            // If already in Session
            string sessionName = "RemoveButton";
            string temp = GetSelectedItems(sessionName, "");

            // Update the database
            if (temp.Length == 0 || onRemoveButton == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_SerialUnselected");
                SummaryStatus.CssClass = "edit_error";
                return;
            }
            string borrName = this.SelectNameBox.Text;
            if (string.IsNullOrEmpty(borrName))
            {
                return;
            }
            string statText = onRemoveButton(temp, borrName);

            // Let user know it's been updated successfully
            SummaryStatus.Visible = true;
            SummaryStatus.Text = statText;
            SummaryStatus.CssClass = "edit_success";
        }
        #endregion

        /// <summary>
        /// The loan-term list is shown only for loan reports offering renewal.
        /// </summary>
        private void SetupLoanTerm()
        {
            string show = ReportsConfig.Instance.GetReportAttribute(currentReportName, "RenewSelectedItems");
            if (show.ToLower() == "true" && currentTextbaseName == Components.LoanTextbase.TextbaseName)
            {
                SetLoanTermList();
            }
            else
            {
                this.SelectList.Visible = false;
            }
        }

        /// <summary>
        /// Fills the list from the loan-term map. The first row marked Default is selected; with
        /// none, the first entry is.
        /// </summary>
        private void SetLoanTermList()
        {
            bool first = false;
            DataTable dt = GenieAppConfig.Instance.GetLoanTermMap(isOpac);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ListItem item = new ListItem();
                item.Text = dt.Rows[i]["DisplayTerm"].ToString();
                item.Value = dt.Rows[i]["NumOfDays"].ToString();
                if (!first && dt.Rows[i]["Default"].ToString().ToLower() == "true")
                {
                    item.Selected = true;
                    first = true;
                }
                this.SelectList.Items.Add(item);
            }
            if (!first)
            {
                this.SelectList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Renews ticked loans with a due date of today plus the selected number of days. A term of
        /// 0 is refused, and a term of -1 sends an empty due date. Example: a 14-day term from 1
        /// March gives 15 March in DateFormat. Renewed rows are then disabled and failures listed.
        /// </summary>
        protected void DoRenewItems()
        {
            string sSelectedTerm = SelectList.SelectedValue;

            string sToday = GenieAppConfig.Instance.GetToday();
            DateTime dtToday = DateTime.Parse(sToday);
            DateTime dtDue = dtToday.AddDays(Int32.Parse(sSelectedTerm));
            
            if (int.Parse(sSelectedTerm) == 0)
            {
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_LoanTermNeeded");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            //Get selected loans
            string tempText = GetSelectedItems("RenewLoans", "");
            if (tempText.Length == 0 || onRenewItems == null)
            {
                //error detected - not even one loan selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            string strDueDate = "";

            // The due date is computed before the checks, but only sent when the term is not -1.
            if (Int32.Parse(sSelectedTerm) != -1)
            {
                //Convert to date format
                strDueDate = dtDue.ToString(this.DateFormat);
            }

            //Pass processing to calling container
            DataTable dt = onRenewItems(tempText, strDueDate);

            // We need to know which items to turn on/off
            this.DisableCheckbox(tempText, "");

            // Failures are listed by name and error, or by error alone, after the localised count.
            if (dt.Rows.Count > 0)
            {
                string errString = ResUtil.GetString("ErrorText_RenewItems", dt.Rows.Count);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr["Name"].ToString() != "")
                    {
                        errString += "<br />" + dr["Name"] + ": " + dr["Error"];
                    }
                    else
                    {
                        errString += "<br />" + dr["Error"];
                    }
                }
                SummaryStatus.Visible = true;
                SummaryStatus.Text = errString;
                SummaryStatus.CssClass = "edit_error";
            }
            else
            {
                // Let user know it's been updated successfully
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("StatusText_RenewItems");
                SummaryStatus.CssClass = "edit_success";
            }
        }
        
        /// <summary>
        /// E-mails overdue notices for the ticked loans through the host handler and shows its text
        /// as success.
        /// </summary>
        protected void DoEmailOverdues()
        {
            // If already in Session
            string sessionName = "EmailOverdues";
            string tempText = GetSelectedItems(sessionName, "");

            // Update the database
            if (tempText.Length == 0 || onEmailOverdues == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }
            string statText = onEmailOverdues(tempText);

            // Let user know it's been updated successfully
            SummaryStatus.Visible = true;
            SummaryStatus.Text = statText;
            SummaryStatus.CssClass = "edit_success";
        }


        /// <summary>
        /// Prints overdue notices for the ticked loans; only a non-empty return from the handler is
        /// shown, styled as an error.
        /// </summary>
        protected void DoPrintOverdues()
        {
            // If already in Session
            string sessionName = "PrintOverdues";
            string tempText = GetSelectedItems(sessionName, "");

            // Update the database
            if (tempText.Length == 0 || onPrintOverdues == null)
            {
                //error detected - not even one serial selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }
            string statText = onPrintOverdues(tempText);

            if (!(string.IsNullOrEmpty(statText)))
            {
                SummaryStatus.Visible = true;
                SummaryStatus.Text = statText;
                SummaryStatus.CssClass = "edit_error";
                return;
            }
        }

        /// <summary>
        /// Renews the ticked orders through the host handler, disables them, and reports failures
        /// or success.
        /// </summary>
        protected void DoRenewOrders()
        {
            // If already in Session
            string sessionName = "RenewOrders";
            string tempText = GetSelectedItems(sessionName, "");

            // Update the database
            if (tempText.Length == 0 || onRenewOrders == null)
            {
                //error detected - not even one orders selected
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }
            DataTable dt = onRenewOrders(tempText);
            // We need to know which items to turn on/off
            this.DisableCheckbox(tempText, "");

            if (dt.Rows.Count > 0)
            {
                string errString = ResUtil.GetString("ErrorText_RenewItems", dt.Rows.Count);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    if (dr["Name"].ToString() != "")
                    {
                        errString += "<br />" + dr["Name"] + ": " + dr["Error"];
                    }
                    else
                    {
                        errString += "<br />" + dr["Error"];
                    }
                }
                SummaryStatus.Visible = true;
                SummaryStatus.Text = errString;
                SummaryStatus.CssClass = "edit_error";
            }
            else
            {
                // Let user know it's been updated successfully
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("StatusText_ReorderItems");
                SummaryStatus.CssClass = "edit_success";
            }
        }

        #region Batch Modification for CatalogFull Screen
        // A few notes:
        // - The implementation hides both ShowSummaryTop/Bottom and BatchModify 
        //   links when the user is in batch modify mode whereas SelectAll and ClearAll
        //   are disabled when batch modify is shown - otherwise confusing situation
        //   where a user forgets to clear the result from the previous search, goes
        //   for a new search, display new set of records, check some, and hits "Go" button.
        //
     
        protected void DoBatchModify()
        {
            // If already in Session
            this.batchSelectedItems = GetSelectedItems("BatchModify", "");

            // Set the number of records ticked
            if (this.batchSelectedItems.Length == 0) // no records ticked
            {
                // Nothing ticked shows the no-items error, and the panel stays closed.
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            // The count is the number of pipe-separated keys; for example "A|B|C" gives 3.
            string[] tmpList = this.batchSelectedItems.Split('|');
            this.numRecs = tmpList.GetLength(0);

            // keeps the state of processed selected items
            this.itemsShadow.Text = this.batchSelectedItems;
            this.numRecsShadow.Text = this.numRecs.ToString();

            
            //Populate data if they are empty - which means this is the first time
            if (this.ddlFields == null || this.ddlFields.Items.Count == 0)
            {
                this.PopulateBatchModControls();
                this.SetControlState();
            }
            // The summary is hidden while the batch modify panel is open.
            this.SummaryPanel.Visible = false;
            this.BatchModPanel.Visible = true;
        }

        /// <summary>
        /// Fills the heading, tips, field list and both radio lists, and chooses "insert" and
        /// "first" as defaults. Both lists post back when changed so SetControlState can update the
        /// fields. The text-substitution choice and its checkboxes appear only when the textbase
        /// enables SubstText.
        /// </summary>
        private void PopulateBatchModControls()
        {
            // Set up label
            this.lblPageHeader.Text = Global.AppConfig.GenieHeading(true) +
                ResUtil.GetString("PageTitle_BatchModify",
                numRecs.ToString(),
                GenieFieldMaps.Instance.HistoryLink(this.currentTextbaseName));
            this.lblScreenTips.Text = ResUtil.GetString("ScreenTips_BatchModify");

            bool showSubstText = false;
            string strShowSubstText = GenieAppConfig.Instance.GetBatchModifyAttribute(
                                        this.currentTextbaseName, "SubstText");
            if(!string.IsNullOrEmpty(strShowSubstText))
            {
                showSubstText = (strShowSubstText.ToLower() == "true");
            }

            //Populate controls
            PopulateFieldList();
            AddRadioButton(btnListActions, "ButtonText_InsertEntry", "insertEntry");
            AddRadioButton(btnListActions, "ButtonText_AppendEntry", "appendEntry");
            AddRadioButton(btnListActions, "ButtonText_DeleteEntry", "deleteEntry");
            AddRadioButton(btnListActions, "ButtonText_SubstEntry", "substEntry");
            if (showSubstText)
            {
                AddRadioButton(btnListActions, "ButtonText_SubstText", "substText");
            }
            this.btnListActions.SelectedValue = "insertEntry";
            this.btnListActions.AutoPostBack = true;

            AddRadioButton(this.btnListAffects, "ButtonText_FirstEntry", "first");
            AddRadioButton(this.btnListAffects, "ButtonText_LastEntry", "last");
            AddRadioButton(this.btnListAffects, "ButtonText_AllEntries", "all");
            AddRadioButton(this.btnListAffects, "ButtonText_MatchingEntry", "matching");
            this.btnListAffects.SelectedValue = "first";
            this.btnListAffects.AutoPostBack = true;

            this.chkMatchCase.Text = ResUtil.GetString("ButtonText_MatchCase");
            this.chkMatchWord.Text = ResUtil.GetString("ButtonText_MatchWord");
            if (!showSubstText)
            {
                CheckBoxPanel.Visible = false;
            }
        }

        /// <summary>
        /// Asks the web application for the textbase's field information and adds to the dropdown
        /// each configured field that exists there, except automatic, computed, link and
        /// access-control types. Fields unknown to the textbase are left out.
        /// </summary>
        private void PopulateFieldList()
        {
            string[] fieldList = GenieAppConfig.Instance.GetBatchModify(this.currentTextbaseName);
            if (fieldList == null)
            {
                return;
            }
            // Make a request to get the record fields of the current textbase
            string strUrl = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll()
                + "?AC=TB_FIELD_INFO&TN=" + this.currentTextbaseName;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
            req.Credentials = Keys.GetCredentials();
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            XmlDocument tbInfoDoc = new XmlDocument();
            tbInfoDoc.Load(res.GetResponseStream());
            res.Close();

            // Setup the query result namesppace manager
            string query = @"http://www.evdanix.com/webpublisher/query";
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            nsmgr.AddNamespace("inm", query);

            foreach (string field in fieldList)
            {
                // The field name is placed directly inside the XPath attribute test.
                XmlNode node = tbInfoDoc.SelectSingleNode("inm:Results/inm:ListSet/inm:List[@fieldName='"
                + field + "']", nsmgr);
                // valid field name?
                if (node != null)
                {
                    string fieldType = node.Attributes["type"].Value;
                    if (fieldType != "AutoNumber"
                        && fieldType != "AutoDate"
                        && fieldType != "CompNumber"
                        && fieldType != "CompDate"
                        && fieldType != "Link"
                        && fieldType != "AccControl"
                        )

                        this.ddlFields.Items.Add(field);

                }
            }
        }

        // Auxillary routine to put radiobutton into a list
        protected void AddRadioButton(RadioButtonList list, string resourceKey, string value)
        {
            // Three non-breaking spaces after each label keep the radio options apart.
            ListItem item = new ListItem();
            item.Text = ResUtil.GetString(resourceKey) + "&nbsp;&nbsp;&nbsp;";
            item.Value = value;
            list.Items.Add(item);
        }
        #endregion
        /// <summary>
        /// Match case and match word apply only to text substitution. The old-entry box is editable
        /// only for "matching", and the new-entry box is read-only for delete.
        /// </summary>
        private void SetControlState()
        {
            // Substitute function was selected
            this.chkMatchCase.Enabled = (this.btnListActions.SelectedValue == "substText");
            this.chkMatchWord.Enabled = (this.btnListActions.SelectedValue == "substText");

            // Arbitrarily selected entries
            if (this.btnListAffects.SelectedValue == "matching")
            {
                this.tbOldEntry.Enabled = true;
                this.tbOldEntry.CssClass = "catalog_edit_textinput";
            }
            else
            {
                this.tbOldEntry.Enabled = false;
                this.tbOldEntry.CssClass = "catalog_readonly";
            }
            if (this.btnListActions.SelectedValue == "deleteEntry")
            {
                this.tbNewEntry.Enabled = false;
                this.tbNewEntry.CssClass = "catalog_readonly";
            }
            else
            {
                this.tbNewEntry.Enabled = true;
                this.tbNewEntry.CssClass = "catalog_edit_textinput";
            }
        }

        /// <summary>
        /// Runs the batch modification on the ticked records: it maps the chosen field to its
        /// alternate name, turns the radio choices into enums, builds option attributes and finds
        /// the records by ID. Fewer updated records than ticked ones appends the errors and uses
        /// error styling.
        /// </summary>
        private void GoButton_Click(object sender, System.EventArgs e)
        {
            string fieldName = GenieFieldMaps.Instance.AltName(this.currentTextbaseName, ddlFields.SelectedValue);
            string newEntry = tbNewEntry.Text;
            string oldEntry = tbOldEntry.Text;
            Components.GenieTextbase.BatchModActions modAct;
            switch (btnListActions.SelectedValue)
            {
                case "insertEntry":
                    modAct = Components.GenieTextbase.BatchModActions.insertEntry;
                    break;
                case "appendEntry":
                    modAct = Components.GenieTextbase.BatchModActions.appendEntry;
                    break;
                case "substEntry":
                    modAct = Components.GenieTextbase.BatchModActions.substEntry;
                    break;
                case "deleteEntry":
                    modAct = Components.GenieTextbase.BatchModActions.deleteEntry;
                    break;
                case "substText":
                    modAct = Components.GenieTextbase.BatchModActions.substText;
                    break;
                default:
                    modAct = Components.GenieTextbase.BatchModActions.none;
                    break;
            }
            Components.GenieTextbase.BatchModEntries modEnt;
            switch (btnListAffects.SelectedValue)
            {
                case "all":
                    modEnt = Components.GenieTextbase.BatchModEntries.all;
                    break;
                case "first":
                    modEnt = Components.GenieTextbase.BatchModEntries.first;
                    break;
                case "last":
                    modEnt = Components.GenieTextbase.BatchModEntries.last;
                    break;
                case "matching":
                    modEnt = Components.GenieTextbase.BatchModEntries.matching;
                    break;
                default:
                    modEnt = Components.GenieTextbase.BatchModEntries.none;
                    break;
            }

            // "All" entries is narrowed for insert to the first entry and for append to the last.
            if (modEnt == Components.GenieTextbase.BatchModEntries.all)
            {
                if (modAct == Components.GenieTextbase.BatchModActions.insertEntry)
                {
                    modEnt = Components.GenieTextbase.BatchModEntries.first;
                }
                else if (modAct == Components.GenieTextbase.BatchModActions.appendEntry)
                {
                    modEnt = Components.GenieTextbase.BatchModEntries.last;
                }
            }

            // Options are attribute text such as " matchCase='Y' validation='strict'", with
            // validation taken from the textbase's config.
            string strText = "";
            if (chkMatchCase.Checked == true)
            {
                strText += " matchCase='Y'";
            }
            if (chkMatchWord.Checked == true)
            {
                strText += " matchWholeWord='Y'";
            }

            //setup validation as in config file
            string validationKind = GenieAppConfig.Instance.GetBatchModifyAttribute(this.currentTextbaseName, "Validation");
            if(!String.IsNullOrEmpty(validationKind))
            {
                strText += " validation='" + validationKind + "'";
            }

            if (numRecs > 0)
            {
                // Example: keys A|B give "find <ID field> = 'A' / 'B'", with each key quoted by
                // QueryValue.
                string find = "find " +  Utils.GetTextbaseID(this.currentTextbaseName)
                                + " = " + string.Join(" / ", Array.ConvertAll<string, string>(this.batchSelectedItems.Split('|'), QueryValue));
                Components.GenieTextbase batchUpdate
                         = new Components.GenieTextbase(this.currentTextbaseName);
                int numUpdatedR = batchUpdate.DoBatchModify(find, fieldName, newEntry, oldEntry, modAct, modEnt, strText);

                string label = GenieFieldMaps.Instance.AltLabel(this.currentTextbaseName, fieldName);
                this.UpdateLabel.Text = ResUtil.GetString("StatusText_FieldUpdated", label, numUpdatedR.ToString(), this.numRecs.ToString());
                this.UpdateLabel.CssClass = "edit_success";

                // In case of insertEntry or appendEntry, ensure number of updated records is equal to one of ticked
                if (numUpdatedR < this.numRecs)
                {
                    this.UpdateLabel.Text += batchUpdate.GetErrors(" ", true);
                    this.UpdateLabel.CssClass = "edit_error";
                }
            }
        }

        /// <summary>
        /// Restores the panel defaults and first field, and refreshes the field states to match.
        /// </summary>
        private void ResetButton_Click(object sender, System.EventArgs e)
        {
            // Field Values
            this.tbOldEntry.Text = "";
            this.tbNewEntry.Text = "";

            // CheckBox
            this.chkMatchCase.Checked = false;
            this.chkMatchWord.Checked = false;

            // RadioButton Group
            this.btnListActions.SelectedValue = "insertEntry";
            this.btnListAffects.SelectedValue = "first";

            // DropDownList
            this.ddlFields.SelectedIndex = 0;
            
            this.SetControlState();
        }
      
        /// <summary>
        /// Resets and hides the panel and clears the stored batch selection, so a later search does
        /// not reuse the old ticks. It then returns to the summary.
        /// </summary>
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            this.ResetButton_Click(sender, e);

            // Batch Modify Control
            this.BatchModPanel.Visible = false;

            //If we don't reset this.  queries after doing a batch modify will break
            Session["BatchModify"] = "";

            // Update Label
            UpdateLabel.CssClass = "update_default";
            UpdateLabel.Text = ResUtil.GetString("UpdateMsg_Placeholder");

            // We don't want to lose any selection anyway
            this.ShowSummary(sender, e);
        }

        /// <summary>
        /// Deletes the ticked records found by ID. It shows the deleted count and, when it is lower
        /// than the number ticked, the failed count and errors. Rows named in the returned list are
        /// then removed from the displayed results, which are stored again.
        /// </summary>
        protected void DoBatchDelete()
        {
            // If already in Session
            string temp = GetSelectedItems("BatchDelete", "");

            // Set the number of records ticked
            if (temp.Length == 0) // no records ticked
            {
                SummaryStatus.Visible = true;
                SummaryStatus.Text = ResUtil.GetString("ErrorText_NoItems");
                SummaryStatus.CssClass = "edit_error";
                return;
            }

            string[] tmpList = temp.Split('|');
            this.numRecs = tmpList.GetLength(0);

            // Example: "A|B" gives "find <ID field> = A / B".
            string find = "find " + Utils.GetTextbaseID(this.currentTextbaseName)
                            + " = " + temp.Replace("|", " / ");
            GenieTextbase batchDelete = new GenieTextbase(this.currentTextbaseName);

            string failedList = "";
            int numUpdatedR = batchDelete.DoBatchDelete(find, ref failedList);

            this.SummaryStatus.Visible = true;
            this.SummaryStatus.Text = ResUtil.GetString("StatusText_RecordsDeleted", numUpdatedR.ToString());
            if (numUpdatedR < this.numRecs)
            {
                this.SummaryStatus.Text += batchDelete.GetErrors(" " 
                    + ResUtil.GetString("StatusText_Failed", (numRecs - numUpdatedR).ToString()), true);
                this.SummaryStatus.CssClass = "edit_error";
            }
            else
            {
                this.SummaryStatus.CssClass = "edit_success";
            }

            if (failedList != "")
            {
                string[] splitFailedList = failedList.Split('|');
                foreach (string value in splitFailedList)
                {
                    // Values without a row, offset below 0, are skipped.
                    int offset = Utils.GetOffset(value, this.currentTextbaseName,
                        this.TextbaseData);
                    if (offset >= 0)
                    {
                        this.TextbaseData.Tables["Record"].Rows[offset].Delete();
                    }
                }
                // The results are stored under the default key, not under
                // sessionIDForTextbaseData.
                Session["TextbaseData"] = TextbaseData;
                this.SearchResultGrid.DataBind();
                DisableIneligibleItems();
            }
        }
        #region Static Utilities
        protected string GetFieldName(string OriginalName)
        {
            // Maps a standard field name to the name configured for the current textbase.
            return GenieFieldMaps.Instance.AltName(this.currentTextbaseName, OriginalName);
        }

        protected static string GetFieldLabel(string currentTextbaseName, string FieldName, string DefaultValue)
        {
            return GenieFieldMaps.Instance.AltLabel(currentTextbaseName, FieldName, DefaultValue);
        }
        #endregion

        private string GetID()
		{
			// The record key is taken from the second column of the row at ItemNumber.
			return this.TextbaseData.Tables["Record"].Rows[ItemNumber].ItemArray[1].ToString();
		}

        /// <summary>
        /// Formats one configured field as HTML: an optional label span, a span with the class or
        /// the inline style, header or no-content header, the processed value and the footer. The
        /// span is closed only when it was opened.
        /// </summary>
        public string FormatFieldInfo(string strFieldValue, ReportField reportField)
        {
            string strCssClass = "";
            string returnValue = "";

            // Add Display Label
            if (reportField.Display != "")
            {
                string strDisplayClass = "display_label";
                if (reportField.DisplayCss != "")
                {
                    strDisplayClass = reportField.DisplayCss;
                }

                strCssClass = "<span class='"+ strDisplayClass+ "'>";
                strCssClass += reportField.Display;
                strCssClass += "</span>";
                returnValue += strCssClass;
                strCssClass = "";
            }

            if (reportField.CssClass != "")
            {
                strCssClass = strCssClass + "<span class='" + reportField.CssClass;
            }
            if (reportField.Style != "")
            {
                // A style replaces a class span already started, so when both are set only the
                // style is kept.
                strCssClass = "<span style='" + reportField.Style;
            }
            if (strCssClass != "")
            {
                strCssClass += "'>";
                returnValue += strCssClass;
            }

            //Check to see if anything to show header first
            if (reportField.Header != "" && strFieldValue != "")
            {
                returnValue += reportField.Header;
            }
            else if (strFieldValue == "")
            {
                returnValue += reportField.NoContentHeader;
            }

            string strConst = strFieldValue;
            // Functions and upper-casing run before the empty test, but header and footer
            // decisions use the original value.
            if (reportField.UseFunction != "")
            {
                strFieldValue = Functions.FunctionHandler(reportField, strFieldValue);
            }

            if (reportField.UpperCase)
            {
                strFieldValue = strFieldValue.ToUpper();
            }
            if (strFieldValue != "")
            {
                if (reportField.TreatAs != "")
                {
                    switch(reportField.TreatAs.ToLower())
                    {
                        case "email":
                            strFieldValue = Utils.ConstructEmailLink(strFieldValue, reportField.Separator, reportField.UpperCase);
                            break;
                        case "url":
                            strFieldValue = Utils.ConstructURL(strFieldValue, reportField.Name, reportField.Separator, reportField.UpperCase);
                            break;
                        case "filelink":
                            strFieldValue = Utils.ConstructFileLink(strFieldValue, reportField.Separator, reportField.UpperCase);
                            break;
                        case "imagelink":
                            strFieldValue = Utils.ConstructImageLink(strFieldValue, 
                                reportField.Separator, reportField.UpperCase);
                            break;
                        case "image":
                            strFieldValue = Utils.ConstructInlineImage(strFieldValue, 
                                reportField.UpperCase, reportField.ImageWidth, reportField.ImageHeight);
                            break;
                        case "tocimagelink":
                            strFieldValue = Utils.ConstructToCImageLink(strFieldValue, 
                                reportField.Separator, reportField.UpperCase);
                            break;
                        case "tocimage":
                            strFieldValue = Utils.ConstructToCInlineImage(strFieldValue, 
                                reportField.UpperCase, reportField.ImageWidth, reportField.ImageHeight);
                            break;
                        case "tocicon":
                            strFieldValue = Utils.ConstructToCIconButton(strFieldValue);
                            break;
                        case "wordlist":
                            strFieldValue = Utils.ConstructWordList(strFieldValue, reportField.UpperCase);
                            break;
                    }
                }
                // Separators are replaced only in untreated values; unlike the detail table, the
                // upper-cased separator is not looked for here.
                if (reportField.Separator != "" && reportField.TreatAs == "")
                {
                    strFieldValue = strFieldValue.Replace(Utils.ReportSeparator, reportField.Separator);
                }
                returnValue += strFieldValue;
            }
            if (reportField.Footer != "" && strConst != "")
            {
                returnValue += Utils.GetDisplayFooter(strConst, reportField.Footer);
            }
            if (strCssClass != "")
            {
                returnValue += "</Span>";
            }
            return returnValue;
        }

        #region GetBorrowerName
        protected string GetBorrowerName(string strBorrID)
		{
            try
            {
                BorrowerTextbase borrowerTextbase = new BorrowerTextbase();
                // Returns the name for the borrower ID; an error is logged, shown in DetailStatus,
                // and an empty string returned.
                return borrowerTextbase.GetNameByID(strBorrID);
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
                return "";
            }
		}
        #endregion //GetBorrowerName
      
        #region GetFieldNames
        private string GetEntriesX(string AppFieldName)
        {
            // Reads a field of the current detail record using the textbase name and namespace set
            // by SetReportData.
            return Utils.GetEntriesXForReport(currentTextbaseName, strNamespace, xRecSet, AppFieldName);
        }
        private static string GetEntriesX(string currentTextbaseName, string strNamespace, XmlElement xRecSet, string AppFieldName)
        {
            // Reads a field of any given record element, for lists such as reserves and serials.
            return Utils.GetEntriesXForReport(currentTextbaseName, strNamespace, xRecSet, AppFieldName);
        }
        #endregion //GetFieldNames

        #region Button Handlers
        private void btnAddToCart_Click(object sender, EventArgs e)
        {
            // An empty ID or the grid's empty-cell marker is reported instead of being added.
            if (string.IsNullOrEmpty(IDstring) || IDstring == "&nbsp;")
            {
                lblFullMissingID.Text = ResUtil.GetString("ErrorText_CartAdd", GetTBIDField());
                lblFullMissingID.CssClass = "edit_error";
                return;
            }

            AddToCart(IDstring);
        }

        private void btnRemoveFromCart_Click(object sender, System.EventArgs e)
        {
            RemoveFromCart(IDstring);
        }
        #endregion

        protected string EditURL
        {
            get
            {
                string bkURL = "../"
                                       + Utils.GetDefaultEditPage(CurrentTextbaseName)
                                       + "?" + EditDataKey + "=" + HttpUtility.UrlEncode(IDstring)
                                       + "&FullDisplay=true";
                if (this.isSerial)
                {
                    bkURL += "&Serial=\"true\"";
                }
                if (!(string.IsNullOrEmpty(Request.Params["Receiving"])))
                {
                    bkURL += "&Receiving=\"true\"";
                }


                if (!string.IsNullOrEmpty(Request.Params["ReportName"]))
                {
                    bkURL += "&ReportName=" + this.Request.Params["ReportName"];
                }

                if (!string.IsNullOrEmpty(Request.Params["Type"]))
                {
                    bkURL += "&Type=" + this.Request.Params["Type"];
                }

                // Set the appropriate Session value which indicates where
                // the toolbar buttons (Save, Update etc) reside
                bkURL += "&StartPage=search";

                return bkURL;
            }
        }

        protected string ArrivalPatternURL
        {
            get
            {
                // The record ID is URL-encoded; ReportName and Type are carried over when present.
                string strRet = "../serials_setup.aspx?FullDisplay=true&RecordID=" + HttpUtility.UrlEncode(IDstring);
                if (!string.IsNullOrEmpty(Request.Params["ReportName"]))
                {
                    strRet = strRet + "&ReportName=" + this.Request.Params["ReportName"];
                }

                if (!string.IsNullOrEmpty(Request.Params["Type"]))
                {
                    strRet = strRet + "&Type=" + this.Request.Params["Type"];
                }

                return strRet;
            }
        }
        
        #region Print Friendly version Specialized Code

        /// <summary>
        /// PrintFriendly is read from the full report for VIEW_DETAIL and from the brief report
        /// otherwise; only "true" after trimming counts.
        /// </summary>
        private bool IsPrintFriendly()
        {
            bool printFriendly = false;
            string printCheck;
            if (this.Action == "VIEW_DETAIL")
            {
                printCheck = ReportsConfig.Instance.GetReportAttribute(this.currentFullReportName, "PrintFriendly");
            }
            else
            {
                printCheck = ReportsConfig.Instance.GetReportAttribute(this.currentReportName, "PrintFriendly");
            }
            if (printCheck.Trim().ToLower() == "true")
            {
                printFriendly = true;
            }

            return printFriendly;
        }

        private void ProcessPrintFriendly(bool isPrintFriendly)
        {
            // Controls are looked up on the host page by ID, and a missing control is ignored.
            // Print-friendly mode hides the status and left panel and changes the border class.
            HtmlTableCell borderTable = (HtmlTableCell)this.Page.FindControl("report_border");
            Control leftPanel = this.Page.FindControl("LeftPanel");
            if (isPrintFriendly)
            {
                SummaryStatus.Visible = false;

                if (borderTable != null)
                {
                    borderTable.Attributes.Add("class", "report_print_friendly");
                }
                if (leftPanel != null)
                {
                    leftPanel.Visible = false;
                }
            }
            else
            {
                if (borderTable != null)
                {
                    borderTable.Attributes.Add("class", "report_border");
                }
                if (leftPanel != null)
                {
                    leftPanel.Visible = true;
                }
            }
        }
        #endregion Specialized Code

        #region Cart Image/Message
        /// <summary>
        /// Shows the cart image and count only on OPAC pages, not the OPAC items or loans pages.
        /// The cart page itself uses its own CartLink and CartImage controls when present, and its
        /// image path gets no "../" prefix.
        /// </summary>
        public void UpdateCartInfo(string reportName)
        {
            bool isOpacFull = false;

            // Don't show this if the Web site is not OPAC nor OPAC report
            string strUrL = Request.Url.GetLeftPart(UriPartial.Path);

            HyperLink lnkCart = this.lnkOpacCart;
            Image imgCart = this.Image1;
            // The URL test ignores the query string and case.
            if ((strUrL.ToLower().IndexOf("opac") == -1)
               || (strUrL.ToLower().IndexOf("opac_items") != -1)
               || (strUrL.ToLower().IndexOf("opac_loans") != -1)
               )
            {
                lnkCart.Visible = false;
                imgCart.Visible = false;

                return;
            }
            if (strUrL.ToLower().IndexOf("opac_cart") != -1)
            {
                isOpacFull = true;
                HyperLink lnkSearch = (HyperLink)this.Page.FindControl("CartLink");
                if (lnkSearch != null)
                {
                    lnkCart = lnkSearch;
                }
                Image imgCart2 = (Image)this.Page.FindControl("CartImage");
                if (imgCart2 != null)
                {
                    imgCart = imgCart2;
                }
            }

            // Deal with the image first
            string showCartImage = GenieAppConfig.Instance.GetCartAttribute("ShowCartImage");
            string imageFile;
            // With the image on but no URL configured, the image is shown with its existing URL.
            if (showCartImage != null && showCartImage.ToLower() == "true")
            {
                imageFile = GenieAppConfig.Instance.GetCartAttribute("CartImageURL");
                if (!(string.IsNullOrEmpty(imageFile)))
                {
                    if (!isOpacFull)
                    {
                        imageFile = "../" + imageFile;
                    }
                    imgCart.ImageUrl = imageFile;
                }
                imgCart.Visible = true;
                imgCart.AlternateText = "Cart";
            }
            else
            {
                imgCart.Visible = false;
            }

            // Then the cart message
            string showCartMessage = GenieAppConfig.Instance.GetCartAttribute("ShowCartMessage");
            if (showCartMessage != null && showCartMessage.ToLower() == "true")
            {
                lnkCart.Visible = true;
                string message = GenieAppConfig.Instance.GetCartAttribute("CartMessage");
                if (!(string.IsNullOrEmpty(message)))
                {
                    // since we don't have count prepended, add it now
                    lnkCart.Text = Utils.GetCartCount() + " " + message;
                }
                else
                {
                    lnkCart.Text = Utils.GetCartCount() + " " +
                        ResUtil.GetString("LabelText_CartItemsIn");
                }
            }
            else
            {
                lnkCart.Visible = false;
            }
        }
        #endregion

        public void SetRecordID(string RecordID)
        {
            // Lets the host set the detail record key before binding.
            IDstring = RecordID;
        }

        #region utils
        private string GetTBIDField()
        {
            // Returns the ID field name of the current textbase, used in the missing-ID messages.
            return Utils.GetTextbaseID(currentTextbaseName);
        }

        // Quotes a single value for a textbase find command
        private static string QueryValue(string value)
        {
            // Single quotes are replaced with spaces, not escaped, before the value is wrapped in
            // quotes. Example: O'Brien gives 'O Brien', and null gives ''.
            return "'" + (value ?? "").Replace("'", " ") + "'";
        }

        // Encodes a query parameter placed in a javascript: link,
        // which the browser percent-decodes once before running it
        private static string ScriptUrlValue(string value)
        {
            // Example: "a&b" encodes to "a%26b", then to "a%2526b"; the browser's single decoding
            // of the javascript: link leaves "a%26b", so the target page receives "a&b".
            return HttpUtility.UrlEncode(HttpUtility.UrlEncode(value ?? ""));
        }

        #endregion
        
        /// <summary>
        /// ASP.NET binds these protected fields to the markup controls with matching IDs.
        /// </summary>
        protected LinkButton PrevTop;
        protected Label LinkSpacerTop;
        protected LinkButton NextTop;
        protected LinkButton PrevBot;
        protected Label LinkSpacerBot;
        protected LinkButton NextBot;
        protected Panel SummaryPanel;
        protected LinkButton PrevTopDetail;
        protected Label LinkSpacerTopDetail;
        protected LinkButton NextTopDetail;
        protected HyperLink HyperLink1;
        protected LinkButton PrevBotDetail;
        protected Label LinkSpacerBotDetail;
        protected LinkButton NextBotDetail;
        protected Panel DetailPanel;
        protected Image imgCorpLogo;
        protected Label lblMissingId;
        protected Label lblFullMissingID;
        protected HtmlInputHidden QueryStringCtrl;
        protected Label SummaryStatus;
        protected Panel GeneralHeaderPanel;
        protected Label RecordNum;
        protected LinkButton btnAddToCart;
        protected LinkButton btnRemoveFromCart;
        protected Label DetailStatus;
        protected Image CartImage;
        protected HyperLink lnkOpacCart;
        protected Image Image1;
        protected HyperLink lnkSearchPage;
        protected Image imgLeadLinks;
        protected DataGrid SearchResultGrid;
		protected DropDownList SelectList;
		protected Panel SelectName;
		protected TextBox SelectNameBox;
		protected System.Web.UI.HtmlControls.HtmlInputButton SelectNameBrowse;
        protected ReportSelection ReportSelection1;
        protected ActionBar TopActionBar, BottomActionBar;
        protected Panel TopActionBarPanel, BottomActionBarPanel;
        protected System.Web.UI.HtmlControls.HtmlTable StatusTable;
        protected System.Web.UI.WebControls.Literal SearchResultsLabel;
    }
}
