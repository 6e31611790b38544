/*
 * Shows ILLender search results after checking search rights. The AC and ReportName parameters
 * choose between ReportControl1, which gets the brief and full report names, the ID field, the
 * session query key and the RecordID parameter name, and XSLReportControl1 for a stylesheet
 * report. The control that is not used is hidden.
 */
namespace Evdanix.Genie {
    using System;
    using System.Data;
    using System.Text;
    using System.Xml;
    
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    
    using Evdanix.Genie.Utilities;
    using Evdanix.Genie.Components;

    public class illender_report : System.Web.UI.Page {

        private static readonly String textbaseName = ILLenderTextbase.TextbaseName;

        private String historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);

        // get this -just once for this screen, then save it
        private String reportName = "ILLenderBrief";
        private String fullReport = "ILLenderFull";
        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;
        private readonly String idField = Utils.GetTextbaseID(textbaseName);
        private readonly String sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);

        private const String editParam = "RecordID";

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e) {
            #region Security Key Verification
            if (!Keys.CanSearch(textbaseName)) {
                //user has insufficient rights to view this page
                Response.Redirect("access_denied.aspx");
            }
            #endregion

            String sActionCommand = Request.Params["AC"];

            //Report Name passed on Query String
            if (!String.IsNullOrEmpty(Request.Params["ReportName"])) {
                reportName = Request.Params["ReportName"];
            }

            System.Xml.Xsl.XsltArgumentList xslTransformArgs = null;
          
            // DO_DETAIL and DO_SUMMARY always use ReportControl1, even when the name ends in
            // .xslt. For example, "Custom.XSLT" with no AC goes to XSLReportControl1; the
            // extension check ignores case.
            if (sActionCommand == "DO_DETAIL" || sActionCommand == "DO_SUMMARY" || (!reportName.ToLower().EndsWith(".xslt"))) {
                ReportControl1.SetReportData(reportName, this.fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                XSLReportControl1.Visible = false;
            } else if (reportName.ToLower().EndsWith(".xslt")) { // not DO_SUMMARY NOR DO_DETAIL
                // No extra transform arguments are passed; the argument list stays null.
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, xslTransformArgs);
                ReportControl1.Visible = false;
            }

            // Data bind to force a lot more pages to be data-ignorable
            this.DataBind();
        }

        /// <summary>
        /// The PageTitle_Report resource text, formatted with historyLinkText.
        /// </summary>
        protected String PageTitle {
            get {
                String sBaseTitle = "PageTitle_Report";
                return ResUtil.GetString(sBaseTitle, historyLinkText);
            }
        }
    }
}
