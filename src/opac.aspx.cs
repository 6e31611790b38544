/*
 * Shows the results of a catalog search, through either the field-based ReportControl or
 * XSLReportControl for an XSLT report. On load it sends visitors back to opac.aspx when there is
 * no action and no stored query. It then takes an optional report file name and language from the
 * request, shows one control, hides the other and binds the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Text;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
public class opac_report : System.Web.UI.Page
{
	private static readonly string textbaseName = Evdanix.Genie.Components.CatalogTextbase.TextbaseName;
	private static readonly string idField = Utils.GetTextbaseID(textbaseName);
    private string historyLinkText = Evdanix.Genie.Utilities.GenieFieldMaps.Instance.HistoryLink(textbaseName);
    private const string editParam = "RecordID";
    private string reportName = "OpacBrief";
    private string fullReport = "OpacFull";
    /// <summary>
    /// Session key that holds the current catalog query; it is checked below and passed to
    /// whichever control renders the report.
    /// </summary>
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
            // With no AC action and no stored query there is nothing to report, and
            // Response.Redirect ends the request, so nothing below runs.
            if (Session[sessionKeyQuery] == null || (Session[sessionKeyQuery].ToString() == ""))
            {
                Response.Redirect("opac.aspx");
            }
        }

		if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
		{
			// GetFileName drops any directory part, so ReportName=reports/Brief.xslt becomes
			// Brief.xslt.
			reportName = System.IO.Path.GetFileName(Request.Params["ReportName"]);
		}
		if (!String.IsNullOrEmpty(Request.Params["Language"]))
		{
			string sLanguage = Request.Params["Language"];
			if (sLanguage != string.Empty)
			{
				Session["GenieLanguage"] = sLanguage;
				ResUtil.SetCulture(sLanguage);
			}
			// Runs after SetCulture, so the label text it rebuilds uses the newly chosen language.
			this.ReportControl1.RefreshSearchResultLabel();
		}

		System.Xml.Xsl.XsltArgumentList argList = null;
		//
		// Handle detail and summary reports
        //

		if (action == "DO_DETAIL" || action == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))

		{
            // The default OpacBrief has no .xslt ending and lands here. Brief.xslt with no AC goes
            // to the XSL branch instead, while DO_DETAIL and DO_SUMMARY always use this control.
            this.ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField, sessionKeyQuery, editParam);
			this.XSLReportControl1.Visible = false;
		}
		else  // render as XSL only search results
		{
			this.XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, argList);
			this.ReportControl1.Visible = false;
		}
		this.DataBind();    //Render the page
	}

    //Call this to get Page Title into the head section
    protected string PageTitle
    {
        get
        {
            // Passes the textbase's history link text with the PageTitle_Report resource key.
            return Genie.Utilities.ResUtil.GetString("PageTitle_Report", historyLinkText);
        }
    }
}
}
