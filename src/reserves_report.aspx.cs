/*
 * Shows a search-results report for the reserves textbase, provided the user has search rights on
 * it. On each load it picks one of two report controls, sets up only that one and hides the other.
 * ReportControl1 gets the report name, the full-report name, the textbase, its ID field, the
 * session query key and the edit parameter. XSLReportControl1 gets only the report name, textbase
 * and session key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Xsl;

using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public class reserves_report :
        Page
    {
        #region Constants

        private const string editParam = "RecordID";

        #endregion


        private string heading = GenieFieldMaps.Instance.Heading(textbaseName);
        private string reportName = "ReservesBrief";
        private string fullReport = "ReservesFull";
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID( textbaseName );
        /// <summary>
        /// Static, so it is set before the instance initializers for heading and sessionKeyQuery
        /// read it.
        /// </summary>
        private static readonly string textbaseName = ReserveTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        protected ReportControl ReportControl1;
        protected Evdanix.Genie.XSLReportControl XSLReportControl1;

        #region OnInit & Page_Load

        override protected void OnInit(EventArgs e)
        {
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
            // Response.Redirect(string) ends the response, so no report is set up for a denied
            // user.
            if (!Keys.CanSearch(textbaseName))
                Response.Redirect("access_denied.aspx");

            string Action = Request.Params["AC"];
            if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
                reportName = Request.Params["ReportName"];

            XsltArgumentList renderingArgs = null;
            // With ReportName=Brief.xslt and no AC, the XSL control is used. With AC=DO_DETAIL, or
            // the default ReservesBrief, ReportControl1 is used.
            if ((Action == "DO_DETAIL") || (Action == "DO_SUMMARY") ||
                (!reportName.ToLower().EndsWith(".xslt")))
            {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
                XSLReportControl1.Visible = false;
            }
            else
            {
                // required argument for report control component
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, renderingArgs);
                ReportControl1.Visible = false;
            }

            // Evaluates the page's binding expressions, such as those reading PageTitle.
            DataBind();
        }

        #endregion

        protected string PageTitle { get { return ResUtil.GetString("PageTitle_Report", heading); } }
    }
}
