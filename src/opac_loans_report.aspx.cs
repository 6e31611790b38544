using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
/// <summary>
/// Loans report page: lists a patron's loans through the renewal report and wires up renewal of the
/// selected loans.
/// </summary>
public class opac_loans_report : System.Web.UI.Page
{
    private static readonly string textbaseName = Evdanix.Genie.Components.LoanTextbase.TextbaseName;
	private static readonly string idField = Utils.GetTextbaseID(textbaseName);
    private string historyLinkText = Evdanix.Genie.Utilities.GenieFieldMaps.Instance.HistoryLink(textbaseName);
    private const string editParam = "RecordID";
	private string reportName = "OpacLoansRenewal";
    /// <summary>
    /// An empty full report name is passed on for loans, unlike the catalogue and item pages, which
    /// name a full report.
    /// </summary>
    private string fullReport = "";
    private readonly string sessionKeyQuery = Utils.GetQuerySessionID(textbaseName);

    protected ReportControl ReportControl1;
    protected XSLReportControl XSLReportControl1;

	protected override void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
	
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        this.Load += new System.EventHandler(this.Page_Load);
	}

	private void Page_Load(object sender, EventArgs e)
	{

        string action = Request.Params["AC"];
		if (string.IsNullOrEmpty(action))
		{
			// With no action and no stored query, the patron goes back to the loans search in
			// renewal mode.
			if (Session[sessionKeyQuery] == null || (Session[sessionKeyQuery].ToString() == ""))
			{
				Response.Redirect("opac_loans_search.aspx?Type=renew");
			}
		}

		if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
		{
			// Only the file name part of the requested report is kept, so a path cannot reach
			// outside the report folder.
			reportName = System.IO.Path.GetFileName(Request.Params["ReportName"]);
		}

		System.Xml.Xsl.XsltArgumentList argList = null;
		//
		// Handle detail and summary reports
		//
        if (action == "DO_DETAIL" || action == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
		{
			this.ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
            // The renew handler is attached only when the standard report control is shown; the
            // XSL view offers no renewal.
            this.ReportControl1.AddRenewItemsHandler(DoRenewItems);
			this.XSLReportControl1.Visible = false;
		}
		else  // render as XSL only search results
		{
			this.XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, argList);
			this.ReportControl1.Visible = false;
		}
		this.DataBind();    //Render the page
    }
    /// <summary>
    /// Delegate function for renew items
    /// </summary>
    /// <param name="loanIDs"></param>
    /// <param name="dueDate"></param>
    /// <returns></returns>
    private static System.Data.DataTable DoRenewItems(string loanIDs, string dueDate) 
    {
        Genie.Components.LoanTextbase loanTextbase = new Genie.Components.LoanTextbase();
        DataTable results = loanTextbase.ProcessRenewItems(loanIDs, dueDate);
        return results;
    }
    //Call this to get Page Title into the head section
    protected string PageTitle
    {
        get
        {
            return Genie.Utilities.ResUtil.GetString("PageTitle_Report", historyLinkText);
        }
    }
}
}
