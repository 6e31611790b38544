/*
 * Renders a catalog report for a user with search rights, choosing one of two report controls per
 * request. If the AC action is DO_DETAIL or DO_SUMMARY, or the report name does not end in
 * ".xslt", ReportControl1 gets the report settings and the XSL control is hidden. Otherwise
 * XSLReportControl1 gets them and ReportControl1 is hidden. The page title embeds the textbase's
 * history link text.
 */
namespace Evdanix.Genie
{
    using Evdanix.Genie.Utilities;
    using System;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.UI;
    using System.Xml.Xsl;

    public class catalog_report : Page
    {
        private const string editParam = "RecordID";
        private const string fullReport = "CatalogFull";
        private static readonly string textbaseName = Evdanix.Genie.Components.CatalogTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        protected ReportControl ReportControl1;
        /// <summary>
        /// Default report, replaced by any non-empty ReportName request parameter in Page_Load.
        /// </summary>
        private string reportName = "CatalogBrief";
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
        protected XSLReportControl XSLReportControl1;

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect(string) ends the response, so a user without search rights never
            // reaches the report setup below.
            if (!Keys.CanSearch(textbaseName))
            {
                base.Response.Redirect("access_denied.aspx");
            }
            string str = base.Request.Params["AC"];
            if (!string.IsNullOrEmpty(base.Request.Params["ReportName"]))
            {
                reportName = base.Request.Params["ReportName"];
            }
            // Stays null, so the XSL control is always given no extra transform arguments.
            XsltArgumentList argList = null;
            // The name check ignores case: ReportName=Brief.XSLT with no AC goes to the XSL
            // control, but AC=DO_DETAIL sends even an .xslt name to ReportControl1.
            if (((str == "DO_DETAIL") || (str == "DO_SUMMARY")) || !reportName.ToLower().EndsWith(".xslt"))
            {
                this.ReportControl1.SetReportData(reportName, "CatalogFull", textbaseName, idField, this.sessionKeyQuery, "RecordID");
                this.XSLReportControl1.Visible = false;
            }
            else
            {
                this.XSLReportControl1.SetReportData(reportName, textbaseName, this.sessionKeyQuery, argList);
                this.ReportControl1.Visible = false;
            }
            // Binds page data-binding expressions such as PageTitle after the chosen control is
            // configured.
            this.DataBind();
        }

        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_Report", new object[] { this.historyLinkText });
            }
        }
    }
}
