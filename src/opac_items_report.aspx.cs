using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
/// <summary>
/// Items report page: shows item search results as a brief or full report, or through an XSL
/// stylesheet when the report name ends in .xslt.
/// </summary>
public class opac_items_report : System.Web.UI.Page
{
    private static readonly string textbaseName = Genie.Components.ItemTextbase.TextbaseName;
    private static readonly string idField = Utils.GetTextbaseID(textbaseName);
    private string historyLinkText = Genie.Utilities.GenieFieldMaps.Instance.HistoryLink(textbaseName);
    private const string editParam = "CatalogID";
    private string reportName = "OpacItemsBrief";
    private string fullReport = "OpacItemsFull";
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

	private void Page_Load(object sender, EventArgs e) {
		
		string action = Request.Params["AC"];
		if (string.IsNullOrEmpty(action))
		{
			// With no action and no stored query there is nothing to report, so the patron is sent
			// back to the search page.
			if (Session[sessionKeyQuery] == null || (Session[sessionKeyQuery].ToString() == ""))
			{
				Response.Redirect("opac_items_search.aspx");
			}
		}

		if (!String.IsNullOrEmpty(Request.Params["ReportName"]))
		{
			// GetFileName keeps only the last path segment, so a value like "a/b/c.xslt" becomes
			// "c.xslt" and cannot point into another folder.
			reportName = System.IO.Path.GetFileName(Request.Params["ReportName"]);
		}

		System.Xml.Xsl.XsltArgumentList argList = null;
		//
		// Handle detail and summary reports
		//
		if (action == "DO_DETAIL" || action == "DO_SUMMARY" || !reportName.ToLower().EndsWith(".xslt"))
		{
			this.ReportControl1.SetReportData(reportName, fullReport, textbaseName, idField,sessionKeyQuery,editParam);
			this.XSLReportControl1.Visible = false;
		}
		else  // render as XSL only search results
		{
			this.XSLReportControl1.SetReportData(reportName, textbaseName, sessionKeyQuery, argList);
			this.ReportControl1.Visible = false;
		}
		// Binding runs last so the page title and controls use the report data set above.
		this.DataBind();    //Render the page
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
