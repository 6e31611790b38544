/*
 * Shows item search results as a report, after checking that the user may search the item
 * textbase. The ReportName query value, or the default brief report, decides which of two report
 * controls is filled and shown, and the other is hidden. The full report name, ID field, session
 * query key and CatalogID edit parameter go only to the non-XSLT control.
 */
using System;
using System.Web.UI;
using System.Xml.Xsl;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public class items_report : Page
    {
        #region Declarations

        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private string reportName = "ItemsBrief";
        private string fullReport = "ItemsFull";
        readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
        /// <summary>
        /// Static initializers run in textual order, so this must stay above idField, which reads
        /// it.
        /// </summary>
        private static readonly string textbaseName = ItemTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        private const string editParam = "CatalogID";

        #endregion

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        #region Auto-generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        #endregion

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Keys.CanSearch(textbaseName))
            {
                // Redirect ends the response here, so the report set-up below is not reached
                // without search rights.
                Response.Redirect("access_denied.aspx");
            }
            string action = Request.Params["AC"];
            if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
            {
                reportName = Request.Params["ReportName"];
            }
            XsltArgumentList xslArgs = null;

            // A name ending in .xslt, in any case, goes to the XSL control unless AC asks for
            // detail or summary. For example, ReportName=list.xslt with AC=DO_DETAIL still uses
            // ReportControl1, and the default ItemsBrief always does.
            if (action == "DO_DETAIL" || action == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                ReportControl1.SetReportData(reportName, fullReport, textbaseName,
                    idField, sessionKeyQuery, editParam);
                XSLReportControl1.Visible = false;
            }
            else
            {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, xslArgs);
                ReportControl1.Visible = false;
            }

            DataBind();
        }

        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_Report", historyLinkText);
            }
        }
    }
}
