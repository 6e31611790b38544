using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data;
using System.Text;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Shows borrower search results through either the Genie report control or the XSL report
	/// control.
	/// </summary>
	public class borrower_report : System.Web.UI.Page
	{
        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;
        private const String fullReport = "BorrowerFull";
        private const String editParam = "RecordID";
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private static readonly String textbaseName = BorrowerTextbase.TextbaseName;
        private String reportName = "BorrowerBrief";
        private static readonly String idField = Utils.GetTextbaseID(textbaseName);
        private String historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private readonly String sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
        #region Web Form Designer generated code

        /// <summary>
        /// Main functions for the Report. <p />The function follows this sequence - </p>
        /// <list type="number">
        /// <item>Check for permission to search the textbase. If fine, proceed, else redirect to Access Denied. </item>
        /// <item>Check the command issued and selecta resultset accordingly.</item>
        /// </list>
        /// <para>
        /// The function has provisions for XSL reports as well as Genie reports. <see cref="Evdanix.Genie.ReportControl"/> <see cref="Evdanix.Genie.XSLReportControl"/>
        /// </para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, System.EventArgs e)
        {
			if (!Keys.CanSearch(textbaseName)) { Response.Redirect("access_denied.aspx"); }

            String sCommand = Request.Params["AC"];
            if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
                reportName = Request.Params["ReportName"];
            XsltArgumentList argList = null;
            // Detail and summary commands always use the Genie report, as does any report name not
            // ending in ".xslt" in any letter case. Only the remaining requests use the XSL
            // control, which receives no arguments.
            if (sCommand == "DO_DETAIL" || sCommand == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                XSLReportControl1.Visible = false;
            }
            else
            {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, argList);
                ReportControl1.Visible = false;
            }
			DataBind() /* needed to EVAL item.value in page link */;
		}  /* Page_Load */
        #endregion

        protected String PageTitle
        {
            get { return ResUtil.GetString("PageTitle_Report", (historyLinkText)); } 
        }
    }
}
