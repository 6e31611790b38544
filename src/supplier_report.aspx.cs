using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;


namespace Evdanix.Genie
{
    /// <summary>
    /// Result page for supplier searches. AC and ReportName in the request choose which of the two
    /// report controls renders, and the other one is hidden.
    /// </summary>
    public class supplier_report : System.Web.UI.Page
    {
        private const string editParam = "RecordID";
        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;

        /// <summary>
        /// Defines the default XSL stylesheet to use to display results
        /// </summary>
        private string reportName = "SupplierBrief";
        /// <summary>
        /// used when the writer wants a link to make the opac display the full record
        /// </summary>
        private string fullReport = "SupplierFull";
        /// <summary>
        /// textbaseName is static, so it is already set when this instance field initializer runs,
        /// even though it is declared below.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);

        private readonly static string textbaseName = SupplierTextbase.TextbaseName;    // Genie textbase
        private readonly string idField = Utils.GetTextbaseID(textbaseName);
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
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
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            if (!Evdanix.Genie.Utilities.Keys.CanSearch(SupplierTextbase.TextbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            // The action
            string strFunc = Request.Params["AC"];

            // A non-empty ReportName in the request replaces the default brief report.
            if (!string.IsNullOrEmpty(Request.Params["ReportName"]))
                reportName = Request.Params["ReportName"];

            XsltArgumentList xal = null;
            // Detail and summary actions, or any report name not ending in ".xslt", go to
            // ReportControl1. For example, ReportName=list.xslt with no AC uses the XSL control,
            // with a null argument list.
            if (strFunc == "DO_DETAIL" || strFunc == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                XSLReportControl1.Visible = false;
            }
            else
            {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, xal);
                ReportControl1.Visible = false;
            }
            this.DataBind();
        }

        protected string PageTitle
        {
            get
            {
                String resource = "PageTitle_Report";
                return ResUtil.GetString(resource, historyLinkText);
            }
        }
    }
}
