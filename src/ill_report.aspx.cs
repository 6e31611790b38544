/*
 * Serves the ILL report page: after a search-permission check, it picks one of two report controls
 * from the AC and ReportName request parameters, configures it and hides the other, then binds
 * data. The classic control also gets an email-claim callback that mails the chosen records and
 * returns a combined status message.
 */
using System;
using System.Web;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Xsl;
using System.Data;
using System.Text;

namespace Evdanix.Genie
{
    public class ill_report : System.Web.UI.Page
    {
        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;
        /// <summary>
        /// Static fields are set before any instance field, so textbaseName already holds its value
        /// here even though it is declared further down.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private string reportName = "ILLBrief";
        private string fullReport = "ILLFull";
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
        private static readonly string textbaseName = ILLTextbase.TextbaseName;
        private static readonly string idField = Evdanix.Genie.Utilities.Utils.GetTextbaseID(textbaseName);
        private const string editParam = "RecordID";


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
            if (!Keys.CanSearch(textbaseName))
            {
                // The one-argument Redirect ends the response, so nothing below runs for a user
                // without search rights.
                Response.Redirect("access_denied.aspx");
            }

            string format = Request.Params["AC"];
            if (!string.IsNullOrEmpty(Request.Params["ReportName"]))
            {
                reportName = Request.Params["ReportName"];
            }

            XsltArgumentList args = null;
            // get report and render
            if (format == "DO_DETAIL" || format == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                ReportControl1.AddEmailClaimHandler(new ReportControl.EmailClaimHandler(DoEmailClaim));
                XSLReportControl1.Visible = false;
            }
            else
            {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, args);
                ReportControl1.Visible = false;
            }
            DataBind();
        }
        private string DoEmailClaim(string recordIDs)
        {
            string template = "EmailILLClaim";
            string configedTemplate = ReportsConfig.Instance.GetReportAttribute(reportName, "EmailClaim");
            // The configured template replaces the default only when it is non-empty, is not the
            // word true in any letter case, and exists as a report; an attribute of True keeps
            // EmailILLClaim.
            if (!String.IsNullOrEmpty(configedTemplate)
                && configedTemplate.ToLower() != bool.TrueString.ToLower()
                && ReportsConfig.Instance.IfReportExists(configedTemplate))
            {
                template = configedTemplate;
            }

            int count = 0;
            // The count comes back through ref and is shown as the sent total, while the returned
            // table feeds both the error text and the record status update.
            DataTable dt = Evdanix.Genie.Utilities.EmailUtil.ProcessEmail(this, recordIDs, textbaseName,
                template, ref count);

            string status = Utils.FormatErrorDisplay(EmailUtil.GetLogErrors(dt, "; ", false));
            string emails = ResUtil.GetString("StatusText_EmailsSent", count) + " ";

            return emails +
                   EmailUtil.DoRecordStatusUpdate(textbaseName, template, dt) + " " +
                   status;
        }

        protected string PageTitle
        {
            get { return ResUtil.GetString("PageTitle_Report", historyLinkText); }
        }
    }
}
