/*
 * Builds a statistics page. On first load it reads the active Statistics XML configuration, runs
 * each configured statistic's query against the search service to get a hit count, and fills a
 * grid with one row per statistic along with its view, print and email settings. The filled
 * DataTable is kept in session, so later postbacks rebind the same rows without running the
 * queries again. Grid row commands use the stored row to put query parameters in session and
 * redirect to a view or print page, or pass the row's settings to the email helper. Row binding
 * blanks the action cells for statistics with no hits or with no configured action.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Xml;
using Evdanix.Genie.Utilities;
using ComponentArt.Web.UI;

namespace Evdanix.Genie {
    public class statistics_report : System.Web.UI.Page {

        //Page controls
        protected System.Web.UI.WebControls.Label ErrLabel;
        protected System.Web.UI.WebControls.Panel UpdatePanel;
        protected System.Web.UI.WebControls.GridView StatsGrid;
        protected System.Web.UI.WebControls.Label lblPageHeader;

        //Local variables and objects
        protected string StatsString = "";
        /// <summary>
        /// One row per statistic, with every column typed as string. GetDetail rebuilds it on the
        /// first request and Page_Load restores it from session on postbacks. The row command and
        /// row binding handlers index into it by grid row position.
        /// </summary>
        protected DataTable StatsData = null;
        protected XmlDocument StatConfigDoc = null;

        //Override the base OnInit event
        protected override void OnInit(EventArgs e) {
            // Attaches Page_Load to the Load event before the base initialization runs, so the
            // handler is in place for this request's Load phase.
            InitializeComponent();
            base.OnInit(e);
        }

        // Wires up the Page_Load handler
        private void InitializeComponent() {
            this.Load += new EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Checks access before anything else. Response.Redirect(string) ends the current response,
        /// so none of the code below runs for a user who is denied.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            //Quickly check user rights since someone might try to call the page w/o going through login
            if (!Keys.CanSearch("Loans")) {
                //Send user to the access denied page
                Response.Redirect("access_denied.aspx");
            }
            // Only the first request runs the queries. Postbacks reuse the session copy so that
            // StatsGrid_RowCommand sees the same rows, in the same order, that the user clicked
            // on.
            if (!IsPostBack) {
                ErrLabel.Text = "";
                //Read the statistics configuration, calculate the hit count for each entry and bind the grid
                StatsString = GetDetail();

                //Save the data for returned postback
                Session["StatsData"] = this.StatsData;
            } else {
                // Restores the table saved on the first request and rebinds it, so the grid and
                // the row indexes stay aligned with StatsData.
                StatsData = (DataTable)Session["StatsData"];
                this.StatsGrid.DataSource = this.StatsData;
                this.StatsGrid.DataBind();
            }

            lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + ResUtil.GetString("PageTitle_Statistics");

            // Binds the page and its child controls on every request, first load and postback
            // alike.
            this.DataBind();
        }

        /// <summary>
        /// Builds StatsData from the active Statistics configuration, with one row per
        /// gen:Statistic element, then binds the grid. When no config path is found it returns
        /// before creating the table, so StatsData keeps its earlier value, which is null on a new
        /// page, and that value is what Page_Load then saves to session.
        /// </summary>
        protected string GetDetail() {

            string retMarkup = "";
            string FullPath = Utils.GetActiveConfigFile("Statistics");
            if (FullPath == null) {
                return "";
            }

            //Create datatable with display columns only
            StatsData = new DataTable();
            // HitCount is a string column as well, because DoQuery returns the service's count
            // text unparsed.
            StatsData.Columns.Add(new DataColumn("Label", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Textbase", typeof(string)));
            StatsData.Columns.Add(new DataColumn("View", typeof(string)));
            StatsData.Columns.Add(new DataColumn("ViewReport", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Print", typeof(string)));
            StatsData.Columns.Add(new DataColumn("PrintReport", typeof(string)));
            StatsData.Columns.Add(new DataColumn("PrintLabel", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Email", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Type", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Subject", typeof(string)));
            StatsData.Columns.Add(new DataColumn("FieldList", typeof(string)));
            StatsData.Columns.Add(new DataColumn("LabelList", typeof(string)));
            StatsData.Columns.Add(new DataColumn("HeaderList", typeof(string)));
            StatsData.Columns.Add(new DataColumn("SortBy", typeof(string)));
            StatsData.Columns.Add(new DataColumn("Query", typeof(string)));
            StatsData.Columns.Add(new DataColumn("TreatAs", typeof(string)));
            StatsData.Columns.Add(new DataColumn("HitCount", typeof(string)));

            XmlDocument xmlDoc = new XmlDocument();
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);
            // Every XPath below uses the gen prefix, so configuration elements must be in this
            // namespace or SelectNodes matches nothing.
            nsmgr.AddNamespace("gen", "http://www.evdanix.com/genie");
            // A failure while loading the file or building any row is logged and its message is
            // appended to ErrLabel. Rows added before the failure stay in StatsData, but the grid
            // binding at the end of the try block is skipped.
            try {
                xmlDoc.Load(FullPath);
                XmlNodeList xnl = xmlDoc.SelectNodes("gen:Statistics/gen:Statistic", nsmgr);
                foreach (XmlNode xn in xnl) {
                    // The Textbase child's text is used for the field-name mapping, for the
                    // hit-count query and as the stored textbase. A missing child gives an empty
                    // string.
                    string label = ReturnChildValue(xn, "Textbase", nsmgr);
                    // The query is translated to alternate field names before it runs. The
                    // translated text is what gets stored and later reused by the view, print and
                    // email commands.
                    string query = SubstFieldNames(ReturnChildValue(xn, "Query", nsmgr), label);
                    string hits = DoQuery(label, query);
                    DataRow dr = StatsData.NewRow();
                    dr["Label"] = ReturnChildValue(xn, "Label", nsmgr);
                    dr["Textbase"] = label;
                    dr["Query"] = query;
                    dr["HitCount"] = hits;
                    // Query, View, Print and Email are optional. When one is absent its columns
                    // stay DBNull, whose ToString() is an empty string, and StatsGrid_RowDataBound
                    // treats that empty string as "not configured".
                    XmlNode mynode = xn.SelectSingleNode("gen:Query", nsmgr);
                    if (mynode != null) {
                        dr["SortBy"] = ReturnAttribute(mynode, "SortBy");
                    }
                    mynode = xn.SelectSingleNode("gen:View", nsmgr);
                    if (mynode != null) {
                        dr["View"] = mynode.InnerText.ToString();
                        dr["ViewReport"] = ReturnAttribute(mynode, "Report");
                    }
                    mynode = xn.SelectSingleNode("gen:Print", nsmgr);
                    if (mynode != null) {
                        dr["Print"] = mynode.InnerText.ToString();
                        dr["PrintReport"] = ReturnAttribute(mynode, "Report");
                        dr["PrintLabel"] = ReturnAttribute(mynode, "Label");
                    }
                    mynode = xn.SelectSingleNode("gen:Email", nsmgr);
                    if (mynode != null) {
                        dr["Email"] = mynode.InnerText.ToString();
                        dr["Type"] = ReturnAttribute(mynode, "Type");
                        dr["Subject"] = ReturnAttribute(mynode, "Subject");
                        dr["FieldList"] = ReturnAttribute(mynode, "FieldList");
                        dr["LabelList"] = ReturnAttribute(mynode, "LabelList");
                        dr["HeaderList"] = ReturnAttribute(mynode, "HeaderList");
                        // TreatAs is read only for the routeserials email type, matched
                        // case-insensitively through ToLower; every other type stores an empty
                        // string.
                        if (dr["Type"].ToString().ToLower() == "routeserials") {
                            dr["TreatAs"] = ReturnAttribute(mynode, "TreatToCImageAs");
                        }
                        else {
                            dr["TreatAs"] = "";
                        }
                    }
                    StatsData.Rows.Add(dr);
                }
                this.StatsGrid.DataSource = this.StatsData;
                this.StatsGrid.DataBind();
            }
            catch(Exception ex) {
                Utils.LogErrors(ex);
                ErrLabel.Text += ex.Message + "<br>";
                this.ErrLabel.CssClass = "edit_error";
            }
            return retMarkup;
        }

        /// <summary>
        /// Returns the text of the first gen-prefixed child with that name, or an empty string when
        /// there is none, so callers never receive null.
        /// </summary>
        private static string ReturnChildValue(XmlNode node, string childName, XmlNamespaceManager nsmgr) {
            XmlNode subChild = node.SelectSingleNode("gen:" + childName , nsmgr);
            if (subChild == null){
                return "";
            }
            else{
                return subChild.InnerText.ToString();
            }
        }

        /// <summary>
        /// Returns the attribute's value, or an empty string when the attribute is absent.
        /// </summary>
        private static string ReturnAttribute(XmlNode node, string attrString) {
            XmlAttribute attr = node.Attributes[attrString] ;
            if (attr == null){
                return "";
            }
            else {
                return attr.Value.ToString();
            }
        }

        /// <summary>
        /// Replaces each application field name mapped for the textbase with its alternate name,
        /// working through the list in order so each replacement runs on the result of the previous
        /// one. For example, with a mapping Title to TI, the query "Title=war" becomes "TI=war".
        /// Every substring occurrence is replaced, not only whole field names.
        /// </summary>
        private static string SubstFieldNames(string origQuery, string textbaseName){
            ArrayList appFieldNames;
            appFieldNames = GenieFieldMaps.Instance.GetFieldAppNames(textbaseName);
            string altField;
            foreach (string appFieldName in appFieldNames){
                 altField = GenieFieldMaps.Instance.AltName(textbaseName, appFieldName);
                 origQuery = origQuery.Replace(appFieldName, altField);
            }
            return origQuery;
        }

        //Returns "-1" for error, "0" for none, otherwise count of matching records should return
        private string DoQuery(string sTextbase, string sQuery) {
            // Stays "-1" unless the response carries a setCount value.
            string retHits = "-1";

            // Only the query text is URL-encoded; the textbase name is appended as given.
            string requestString = "AC=QBE_QUERY&QY=" + Server.UrlEncode(sQuery) + "&TN=" + sTextbase + "&FN=/";
            try {
                XmlDocument xmlResult = Utils.WppRequest(requestString);
                // Setup XML Namespace Management.
                string inmNamespace = "http://www.evdanix.com/webpublisher/query";
                NameTable xmlNameTable = new NameTable();
                XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlNameTable);
        	    xmlns.AddNamespace("inm", inmNamespace);
        	    // Check to see if WppRequest has returned an error message
                XmlNode err = xmlResult.SelectSingleNode("//inm:Error", xmlns);
                    if (err != null) {
                        ErrLabel.Text += ResUtil.GetString("ErrorText_TextbaseSearch", sTextbase) + " " + err.InnerText + "<br>";
                        this.ErrLabel.CssClass = "edit_error";
                        return retHits;
                    }
                // Finally, if there are no errors, parse return XML for setCount value.
                XmlNode recset = xmlResult.SelectSingleNode("//inm:Recordset", xmlns);
                // If Recset is null, the hit count stays at -1.
                if (recset != null) {
                    // The count is taken from the setCount attribute of the first Recordset
                    // element, unparsed, so setCount="12" returns "12".
                    XmlAttribute setCount = recset.Attributes["setCount"];
                    if (setCount != null) {
                        retHits = setCount.Value.ToString();
                    }
                }
            }
            catch (Exception ex) {
                // Any exception, including one from the request itself, is logged and shown, and
                // the method returns "-1".
                Utils.LogErrors(ex);
                ErrLabel.Text += ex.Message + "<br>";
                this.ErrLabel.CssClass = "edit_error";
            }
            return retHits;
        }

        /// <summary>
        /// Returns false only for the exact strings "0" and "-1". Any other text, including an
        /// empty string or a non-number, counts as having hits.
        /// </summary>
        protected static bool HasHits(string numHits) {
            if (numHits == "0" || numHits == "-1") {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the parameter string that the viewer pages read back from session. For textbase
        /// Loans and query a=1 it gives TN=Loans&amp;XC= followed by the Keys.WppDll() value, then
        /// &amp;AC=QBE_QUERY&amp;NP=1&amp;MR=0&amp;XM=1&amp;QY=a%3d1&amp;MF= followed by the
        /// culture message file.
        /// </summary>
        private string BuildQueryParams(string sTextbase, string sQueryString) {
            StringBuilder request = new StringBuilder("TN=" + sTextbase);
            request.Append("&XC=");
            request.Append(Keys.WppDll());
            request.Append("&AC=QBE_QUERY&NP=1&MR=0&XM=1&QY=" + Server.UrlEncode(sQueryString) + "&MF=" + ResUtil.GetCultureMsgFile(true));
            return request.ToString();
        }

        protected void StatsGrid_RowCommand(object sender, GridViewCommandEventArgs e) {
            // CommandArgument is parsed as a row index into StatsData, so the grid rows and
            // StatsData rows must be in the same order. A non-numeric argument makes int.Parse
            // throw.
            int ndx = int.Parse(e.CommandArgument.ToString());
            DataRow stat = StatsData.Rows[ndx];
            if (e.CommandName == "ViewStats") {
                string querystr = stat["Query"].ToString();
                string labelTxbase = stat["Textbase"].ToString();
                string viewLink = stat["View"].ToString();
                string rptName;
                string getStr;
                //Deal with known custom cases first
                switch (viewLink.ToLower()) {
                    case "loansoverdue_report.aspx":
                        //Don't allow SortOrder override in configuration for this one as business logic would have to be implemented to handle that...
                        //Just use specific report defined in Loans.xml
                        labelTxbase = "LoansSearchString";
                        rptName = "LoansOverdue";
                        getStr = "&RF=GenieOverdue&DF=GenieFull";
                        break;
                    case "serials_report.aspx":
                        labelTxbase = "SerialsSearchString";
                        rptName = stat["ViewReport"].ToString();
                        getStr = "";
                        break;
                    default:
                        labelTxbase = Utils.GetQuerySessionID(labelTxbase);
                        rptName = stat["ViewReport"].ToString();
                        getStr = "";
                        break;
                }
                // The session key must be the one the target page reads. Because Response.Redirect
                // ends the response, the CommandName checks below do not run after this.
                Session[labelTxbase] = BuildQueryParams(stat["Textbase"].ToString(), querystr) + getStr;
                Response.Redirect(viewLink + "?AC=QBE_QUERY&ReportName=" + rptName + "&Type=Statistics&TextbaseName=" + stat["Textbase"]);
            }
            if (e.CommandName == "PrintStats") {
                string querystr = stat["Query"].ToString();
                string labelTxbase = stat["Textbase"].ToString();
                string viewLink = stat["Print"].ToString();
                string rptName = stat["PrintReport"].ToString();
                string bookLabel = stat["PrintLabel"].ToString();
                string getStr = "";
                // Print always takes its session key from GetQuerySessionID, whatever the target
                // page is.
                labelTxbase = Utils.GetQuerySessionID(labelTxbase);
                Session[labelTxbase] = BuildQueryParams(stat["Textbase"].ToString(), querystr) + getStr;
                //Label printing relies on the SessionID being passed to the viewer
                if (viewLink.ToLower() == "booklabel.aspx") {
                    Response.Redirect(viewLink + "?LabelName=" + bookLabel + "&SessionID=" + labelTxbase + "&Type=Statistics&TextbaseName=" + stat["Textbase"]);
                }
                else {
                    Response.Redirect(viewLink + "?AC=QBE_QUERY&ReportName=" + rptName + "&Type=Statistics&TextbaseName=" + stat["Textbase"]);
                }
            }
            if (e.CommandName == "EmailStats") {
        		//Check for valid Config/Email settings
                if (Global.AppConfig.GetValue("MailServer") == "") {
                    ErrLabel.Text = ResUtil.GetString("ErrorText_EmailNoServer");
                    ErrLabel.CssClass = "edit_error";
                    return;
                }
                else if (Global.AppConfig.GetValue("LibraryEmail") == "") {
                    ErrLabel.Text = ResUtil.GetString("ErrorText_EmailAddrLibMissing");
                    ErrLabel.CssClass = "edit_error";
                    return;
                }
                else{
                    //Extract email message "type" from config file
                    string emailType = stat["Email"].ToString();
                    string reportType = stat["Type"].ToString();
                    string fieldList = stat["FieldList"].ToString();
                    string emailSubject = stat["Subject"].ToString();
                    string sortBy = stat["SortBy"].ToString();
                    string query = stat["Query"].ToString();
                    string tbName = stat["Textbase"].ToString();
                    string labelList = stat["LabelList"].ToString();
                    string HeaderList = stat["HeaderList"].ToString();
                    string statLabel = stat["Label"].ToString();
                    string treatAs = stat["TreatAs"].ToString();
                    // All email settings come from the stored row, with its query already
                    // translated to alternate field names.
                    ParamPair results = EmailUtil.ProcessEmailRequest(tbName, query, reportType, emailSubject, fieldList, sortBy, emailType, labelList,  HeaderList, treatAs, statLabel);
                    // A null result leaves ErrLabel unchanged. Otherwise the message is shown
                    // either way, and PName "Error" alone selects the error style.
                    if (results != null){
                        ErrLabel.Text = results.PValue;
                        if (results.PName == "Error"){
                            ErrLabel.CssClass = "edit_error";
                            return;
                        }
                        else {
                            ErrLabel.CssClass = "edit_success";
                        }
                    }
                }
            }
        }

        protected void StatsGrid_RowDataBound(object sender, GridViewRowEventArgs e) {
            if (e.Row.RowType == DataControlRowType.DataRow) {
                // Reads the first cell's text as the hit count. With no hits, all three action
                // cells (4, 5 and 6) are blanked and the per-action checks are skipped.
                if (!HasHits(e.Row.Cells[0].Text)) {
                    e.Row.Cells[4].Text = "";
                    e.Row.Cells[5].Text = "";
                    e.Row.Cells[6].Text = "";
                    return;
                }
                // DataItemIndex gives the row's position in the data source, so it selects the
                // matching StatsData row.
                int ndx = e.Row.DataItemIndex;
                DataRow stat = StatsData.Rows[ndx];
                // Cell 4 belongs to View, cell 5 to Email and cell 6 to Print. Each one is blanked
                // when its configured target is empty.
                if (stat["View"].ToString() == "") {
                    e.Row.Cells[4].Text = "";
                }
                if (stat["Email"].ToString() == "") {
                    e.Row.Cells[5].Text = "";
                }
                if (stat["Print"].ToString() == "") {
                    e.Row.Cells[6].Text = "";
                }
            }
        }

        //Set the page title
        protected static string PageTitle {
            // Looks up the localized title on every read, so it follows the current culture.
            get {
                return ResUtil.GetString("PageTitle_Statistics");
            }
        }

    } //End of class
} //End of namespace
