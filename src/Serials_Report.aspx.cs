/*
 * Serves a serials report page: after a search-permission check, it picks either the standard
 * report control or the XSLT report control from the requested report name and action, and hides
 * the other. When the standard control is used, it is wired to callbacks for batch check-in or
 * skip, claim and route emails, and adding or removing a borrower. Static fields fix the textbase,
 * its ID field and its session query key. The callbacks are registered in Page_Load and read
 * reportName, so they act on the report chosen from the request.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Xml.Xsl;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Evdanix.Genie
{
    public class Serials_Report : System.Web.UI.Page
    {
        #region Web Form Designer generated code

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

        #endregion

        protected ReportControl ReportControl1;
        protected XSLReportControl XSLReportControl1;

        /// <summary>
        /// This instance initializer reads the static textbaseName; static fields are initialized
        /// before any instance field, so the textual order does not leave it null.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private static readonly string textbaseName = Evdanix.Genie.Components.SerialTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        /// <summary>
        /// This is the default brief report, which a non-empty ReportName request value replaces;
        /// fullReport is passed alongside it to the standard control.
        /// </summary>
        private string reportName = "SerialsBrief";
        private string fullReport = "SerialsFull";
        private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);
        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_Report", historyLinkText);
            }
        }

        private const string editParam = "RecordID";

        private void Page_Load(object sender, System.EventArgs e)
        {
            // SECURITY
            if (!Keys.CanSearch(textbaseName))
            {
                // Redirect with only a URL ends the response, so the report setup below does not
                // run for users who cannot search.
                Response.Redirect("access_denied.aspx");
            }

            // Get actionTrigger and its value
            string action = Request.Params["AC"];
            if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
            {
                reportName = Request.Params["ReportName"];
            }
            XsltArgumentList xslArgs = null;

            // DO_DETAIL or DO_SUMMARY forces the standard control even for an XSLT report, and the
            // extension test ignores case; e.g. ReportName=Claims.XSLT with no AC goes to the XSL
            // control, but with AC=DO_DETAIL it goes to the standard one.
            if (action == "DO_DETAIL" || action == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
            {
                // Set default report type, which is .rep (in xml report config file)
                ReportControl1.SetReportData( reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam );
                // Callbacks are registered on every load and read the reportName field set above,
                // so email and borrower actions use the report named in the current request.
                ReportControl1.AddSerialsCheckInOrSkipHandler( DoCheckInOrSkip );
                ReportControl1.AddEmailClaimHandler ( DoEmailClaim );
                ReportControl1.AddSerialsEmailRouteHandler ( DoEmailRoute );
                ReportControl1.AddAddButtonHandler ( DoAddBorrower );
                ReportControl1.AddRemoveButtonHandler ( DoRemoveBorrower );
                XSLReportControl1.Visible = false;

            }
            else
            {
                // Set report ReportType xslt, which is .xslt (in xml report config file)
                XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, xslArgs);
                ReportControl1.Visible = false;
            }
            // Binds data expressions on the page and its controls after one of the two report
            // controls has been hidden.
            DataBind();
        }

        private static DataTable DoCheckInOrSkip(string serialsIDs, SerialTextbase.OpType type)
        {
            SerialTextbase obj = new SerialTextbase();
            // Delegates the whole batch and the OpType value to SerialTextbase and returns its
            // result table unchanged.
            DataTable dt = obj.ProcessBatchCheckinOrSkip(serialsIDs, type);
            return dt;
        }

        private string DoEmailClaim (string serialIDs)
        {
            string claimReport = "EmailSerialsClaim"; 
            string claimReportX = ReportsConfig.Instance.GetReportAttribute(reportName, "EmailClaim");
            // The report's EmailClaim attribute overrides the default only when it names an
            // existing report; empty values, missing reports or "true" in any case keep
            // EmailSerialsClaim, e.g. "True" keeps the default while "MyClaim" is used if
            // configured.
            if (!String.IsNullOrEmpty(claimReportX) &&
                claimReportX.ToLower() != "true" &&
                ReportsConfig.Instance.IfReportExists(claimReportX))
            {
                claimReport = claimReportX;
            }
            int emailCount = 0;
            // emailCount is filled by reference with the number sent, and the result table then
            // feeds both the error text and the record status update.
            DataTable dtResults = EmailUtil.ProcessEmail (this, serialIDs, SerialTextbase.TextbaseName, claimReport, ref emailCount);
            var errorText = Utils.FormatErrorDisplay(EmailUtil.GetLogErrors(dtResults, "; ", false));

            var emailStatus = ResUtil.GetString("StatusText_EmailsSent", emailCount) + " ";
            var updateStatus = EmailUtil.DoRecordStatusUpdate(SerialTextbase.TextbaseName, claimReport, dtResults) + " ";

            // The status text is the sent count, then the status update message, then the
            // formatted errors, each joined by a space.
            return emailStatus + updateStatus + errorText;
        }

        private string DoEmailRoute (string serialIDs)
        {
            string routeReport = "EmailSerialsRoute"; // Use the specified report mapped in Serials_Report.xml as <EmailRoute>xxx</EmailRoute> 
            string routeReportX = ReportsConfig.Instance.GetReportAttribute(reportName, "EmailRoute");
            // Uses the same override rule as the claim handler, reading the EmailRoute attribute
            // and defaulting to EmailSerialsRoute.
            if (!String.IsNullOrEmpty(routeReportX) &&
                routeReportX.ToLower() != "true" &&
                ReportsConfig.Instance.IfReportExists(routeReportX))
            {
                routeReport = routeReportX;
            }
            int emailCount = 0;
            DataTable dtResults = EmailUtil.ProcessEmail(this, serialIDs, SerialTextbase.TextbaseName, routeReport, ref emailCount);
            var errorText = Utils.FormatErrorDisplay(EmailUtil.GetLogErrors(dtResults, "; ", false));

            var emailStatus = ResUtil.GetString("StatusText_EmailsSent", emailCount) + " ";
            var updateStatus = EmailUtil.DoRecordStatusUpdate(SerialTextbase.TextbaseName, routeReport, dtResults) + " ";

            return emailStatus + updateStatus + errorText;
        }

        private string DoAddBorrower(string serialIDs, string borrName)
        {
            string borrField = "[BorrName]";
            string borrVal = borrName;
            // An empty borrower name returns a formatted error before anything is stored in
            // session or any record is updated.
            if (String.IsNullOrEmpty (borrVal))
            {
                return Utils.FormatErrorDisplay ( ResUtil.GetString ("ErrorText_BorrowerNone") );
            }
            // Stores the borrower name and the triggering button in session before the update.
            Session["BorrowerName"] = borrName;
            Session["ActionTrigger"] = "AddButton";
            // Passes the [BorrName] field, the name and the serial IDs to the status update for
            // the current report, and returns its message as the result.
            string borrWho = EmailUtil.DoRecordStatusUpdate(SerialTextbase.TextbaseName, reportName, borrField, borrVal, serialIDs, null);
            // Rebinds the page after an add; the remove handler does not.
            DataBind();
            return borrWho;
        }

        private string DoRemoveBorrower(string serialIDs, string borrName)
        {
            string borrField = "[BorrName]";
            string borrVal = borrName;
            if (String.IsNullOrEmpty(borrVal))
            {
                return Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_BorrowerNone"));
            }
            Session["BorrowerName"] = borrName;
            // Differs from the add handler only in this ActionTrigger value and in not calling
            // DataBind.
            Session["ActionTrigger"] = "RemoveButton";
            string borrWho = EmailUtil.DoRecordStatusUpdate(SerialTextbase.TextbaseName, reportName, borrField, borrVal, serialIDs, null);
            return borrWho;
        }
    }
}
