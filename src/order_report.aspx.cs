/*
 * Shows an orders report after a search-rights check. Page_Load takes the report name from the
 * ReportName parameter, or uses the brief default. The standard ReportControl renders it, with
 * renew and email-claim callbacks wired to the two handlers below, unless the name ends in .xslt
 * and AC is neither detail mode. In that case XSLReportControl renders it instead. Only one of the
 * two controls is left visible.
 */
using System;
using System.Data;
using System.Web.UI;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for order_report.
	/// </summary>
	public class order_report : Page
	{
		/// <summary>
		/// Static fields are initialized before any instance field, so textbaseName is already set
		/// here even though it is declared further down.
		/// </summary>
		private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);

		protected ReportControl ReportControl1;
		protected XSLReportControl XSLReportControl1;

		private string reportName = "OrdersBrief";
		private string fullReport = "OrdersFull";
		private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);

		private static readonly string textbaseName = OrderTextbase.TextbaseName;
		private static readonly string idField = Utils.GetTextbaseID(textbaseName);
		private const string editParam = "RecordID";

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
            Load += Page_Load;
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// The single-argument Redirect ends the response, so users without search rights never
			// reach the rest of Page_Load.
			if (!Keys.CanSearch(textbaseName)) { Response.Redirect("access_denied.aspx"); }

			string AppCode = Request.Params["AC"];
			
            if (!string.IsNullOrEmpty(Request.Params["ReportName"]))
            {
                reportName = Request.Params["ReportName"];
            }

            // Never assigned, so the XSL control always receives null arguments.
            System.Xml.Xsl.XsltArgumentList xslArgs = null;

            //check if this report is XSLT formatted.
            // for did checking, don't check for XSLT
            if (AppCode == "DO_DETAIL" || AppCode == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                // Example: ReportName=Orders.XSLT with no AC takes the else branch, because the
                // check lowercases the name; the same name with AC=DO_SUMMARY still lands here.
                ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);

                ReportControl1.AddRenewOrdersHandler(new ReportControl.RenewOrdersHandler(DoRenewOrders));
                ReportControl1.AddEmailClaimHandler(new ReportControl.EmailClaimHandler(DoEmailClaim));
                XSLReportControl1.Visible = false;
            }
            else
            {
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, xslArgs);
                ReportControl1.Visible = false;

            }
			
			DataBind();
		}

		private static DataTable DoRenewOrders(string ordIDs)
		{
			OrderTextbase o = new OrderTextbase();
			DataTable dt = o.ProcessRenewItems(ordIDs);
			return dt;
		}

		/// <summary>
		/// Sends claim emails for the given records and returns a space-separated status line: sent
		/// count, record status update result, then formatted errors. The default template is used
		/// unless the report's EmailClaim attribute names another existing report; a value of
		/// "true" in any case keeps the default.
		/// </summary>
		private string DoEmailClaim(string recordIDs)
		{
			string claimsTemplate = "EmailOrdersClaim";

			string customTemplate = ReportsConfig.Instance.GetReportAttribute(reportName, "EmailClaim");
			if (!string.IsNullOrEmpty(customTemplate) && customTemplate.ToLower() != "true")
			{
				if (ReportsConfig.Instance.IfReportExists(customTemplate))
				{
					//reset the claimsTemplate variable with the custom template name
					claimsTemplate = customTemplate;
				}
			}

			// ProcessEmail receives this by ref, and its value afterwards feeds the sent-count
			// message.
			int count = 0;

			DataTable results = EmailUtil.ProcessEmail(this, recordIDs, OrderTextbase.TextbaseName, claimsTemplate, ref count);
			string result;

			//errors?
			string log = Utils.FormatErrorDisplay(EmailUtil.GetLogErrors(results, "; ", false));

			result = ResUtil.GetString("StatusText_EmailsSent", count) + " ";

			//add log entries
			result += EmailUtil.DoRecordStatusUpdate(OrderTextbase.TextbaseName, claimsTemplate, results) + " ";

            result += log;
            return result;

		
		}
		protected string PageTitle
		{
			get { return ResUtil.GetString("PageTitle_Report", historyLinkText); }
		}
	}
}
