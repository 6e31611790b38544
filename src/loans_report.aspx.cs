/*
 * Runs the loan report page. It checks that the user may search loans, reads an optional report
 * name and action from the request, and shows one of two report controls: ReportControl for detail
 * or summary actions and for any name not ending in ".xslt", or XSLReportControl otherwise.
 * ReportControl gets three callbacks, for renewing loans, emailing overdue notices and printing
 * overdue notices. The email and print callbacks read the report name chosen for this request to
 * find, in the reports configuration, which second report does the work.
 */
using System;
using System.Data;
using System.Xml.Xsl;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie {
    public class loans_report : System.Web.UI.Page {
        #region Global Variables
	    /// <summary>
	    /// Computed once per page instance; PageTitle passes it into the localized title string.
	    /// </summary>
	    private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(LoanTextbase.TextbaseName);
        /// <summary>
        /// Default report, replaced by the ReportName request parameter in Page_Load;
        /// DoEmailOverdues and DoPrintOverdues later look up their attributes under whatever name
        /// ends up here.
        /// </summary>
        private string reportName = "LoansByTitle";
        private string fullReport = "LoansFull";
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID(LoanTextbase.TextbaseName);
        private static readonly string textbaseName = LoanTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        private const string editParam = "RecordID";
        #endregion

        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent() {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e) {
            // Response.Redirect(url) ends the response, so nothing below runs for a user without
            // search rights on the loan textbase.
            if (!Keys.CanSearch(textbaseName)) {
                Response.Redirect("access_denied.aspx");
            }

            string action = Request.Params["AC"];
			if (!string.IsNullOrEmpty(Request.Params["ReportName"])) {
                reportName = Request.Params["ReportName"];
            }

            // Never assigned, so the XSL control always gets a null argument list from this page.
            XsltArgumentList args = null;

            // Example: ReportName=Overdue.XSLT with no AC goes to the XSL control, because the
            // extension test is case-insensitive; the same name with AC=DO_SUMMARY goes to
            // ReportControl.
            if ((action == "DO_DETAIL") ||
                (action == "DO_SUMMARY") ||
                (!reportName.ToLower().EndsWith(".xslt"))) {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                ReportControl1.AddRenewItemsHandler(new ReportControl.RenewItemsHandler(DoRenewItems));
                ReportControl1.AddEmailOverduesHandler(new ReportControl.EmailOverduesHandler(DoEmailOverdues));
                ReportControl1.AddPrintOverduesHandler(new ReportControl.PrintOverduesHandler(DoPrintOverdues));
                // Exactly one of the two controls stays visible for any request.
                XSLReportControl1.Visible = false;
            } else {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, args);
                ReportControl1.Visible = false;
            }

            // Evaluates the page's binding expressions, such as PageTitle.
            DataBind();
        }

        #region Public Properties
        protected string PageTitle { 
            get {
                return ResUtil.GetString("PageTitle_Report", historyLinkText);
            }
        }
        #endregion
        /// <summary>
        /// Static because it uses no page state; the loan IDs and due date go unchanged to
        /// LoanTextbase, and its table is handed back to ReportControl.
        /// </summary>
        private static DataTable DoRenewItems(string loanIDs, string dueDate) {
            var tb = new LoanTextbase();
            DataTable dt = tb.ProcessRenewItems(loanIDs, dueDate);
            return dt;
        }

        private string DoEmailOverdues(string strIDs) {
            string kReportName = ReportsConfig.Instance.GetReportAttribute(reportName, "EmailOverdues");
            // The EmailOverdues attribute must name a report that exists; an empty value, the
            // literal "true" or an unknown name returns a configuration error naming the value and
            // the config file, and no email is sent.
            if (string.IsNullOrEmpty(kReportName) || kReportName.ToLower() == "true" ||
                !ReportsConfig.Instance.IfReportExists(kReportName))
                return ResUtil.GetString("ConfigError_RepNotFound", kReportName,
                                                    ReportsConfig.Instance.ReportsConfigFile);

            // Filled through ref by ProcessEmail and reported as the count of emails sent.
            var noMaterials = 0;
            // For each selected row, send an email
            var resultTable = EmailUtil.ProcessEmail(this, strIDs, textbaseName,
                                                               kReportName, ref noMaterials);
            var errorText = Utils.FormatErrorDisplay(EmailUtil.GetLogErrors(resultTable, "; ", false));
            string emailResult = ResUtil.GetString("StatusText_EmailsSent", noMaterials) + " ";
            string recordResult = EmailUtil.DoRecordStatusUpdate(textbaseName, kReportName, resultTable) + " ";
            // Status text joins the sent count, the outcome of the record status update and any
            // logged errors.
            return emailResult + recordResult + errorText;
        }

        private string DoPrintOverdues(string strIDs) {
            string kReportName = ReportsConfig.Instance.GetReportAttribute(
                reportName, "PrintOverdues");
            if (string.IsNullOrEmpty(kReportName) || kReportName.ToLower() == "true" ||
                !ReportsConfig.Instance.IfReportExists(kReportName))
                return ResUtil.GetString("ConfigError_RepNotFound", kReportName,
                                                    ReportsConfig.Instance.ReportsConfigFile);
			// Selected IDs come pipe-separated; for example "12|15" becomes "find <id field> = 12
			// / 15".
			var query = "find " + Utils.GetTextbaseID(textbaseName) + " = "
				+ strIDs.Replace("|", " / ");

            // The query is URL-encoded because it holds spaces and "=", and is stored in session
            // for the batch print page instead of being passed in its URL.
            string queryString = "&AC=QBE_QUERY&QY=" + Server.UrlEncode(query) + "&TN="
                + textbaseName + "&RF=LoanOverdueNotice&XM=1&XE=2&MF="
                + ResUtil.GetCultureMsgFile(true);

            Session["LoanOverdueNoticeQuery"] = queryString;
            string redirectUrl = "batch_print.aspx?TextbaseName=" + textbaseName
                + "&ReportName=" + kReportName + "&SessionID=LoanOverDueNoticeQuery";
            Response.Redirect(redirectUrl);
            // Only satisfies the handler's string return type; the redirect above ends the
            // response first.
            return "";
        }

    }
}
