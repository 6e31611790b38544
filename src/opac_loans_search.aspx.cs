/*
 * Shows the loan renewal search form, first applying any Language parameter to Session and the
 * culture. It then picks a query screen from the QueryScreen parameter, else the first configured
 * loan screen, else the default name. Utils.MakeSafe is applied to the name before it goes to
 * QueryScreenControl1 with the OpacLoansRenewal report, whose page title fills the head.
 */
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
public class opac_loans_search : System.Web.UI.Page
{
	private string screenName = "opac_loans_search";
	private string reportName = "OpacLoansRenewal";
	static private string textbaseName = Evdanix.Genie.Components.LoanTextbase.TextbaseName;

	protected System.Web.UI.WebControls.Literal lblPageTitle;
	protected QueryScreenControl QueryScreenControl1;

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

	private void Page_Load(object sender, System.EventArgs e)
	{
		if (!String.IsNullOrEmpty(Request.Params["Language"])) {
			string sLanguage = Request.Params["Language"];
			if (sLanguage != string.Empty) {
				// Stored in Session so the choice lasts past this request. SetCulture runs before
				// setQueryData, so the screen and title below are built under the new culture.
				Session["GenieLanguage"] = sLanguage;
				ResUtil.SetCulture(sLanguage);
			}
		}
	
		if (!String.IsNullOrEmpty(Request.Params["QueryScreen"]))
		{
			this.screenName = Request.Params["QueryScreen"];
		}
		else
		{
			DataTable queryScreens = Utilities.QueryConfig.Instance.GetQueryScreens(textbaseName);
			if (queryScreens != null && queryScreens.Rows.Count > 0)
			{
				// Get the DataRow of result
				DataRow row = queryScreens.Rows[0];
				this.screenName = row["Name"].ToString();
			}
		}
		// Applied alike to the request value, the configured name and the default.
		this.screenName = Utils.MakeSafe(screenName);
		this.QueryScreenControl1.setQueryData(this.screenName, textbaseName, this.reportName);
		this.lblPageTitle.Text = "<title>" +this.QueryScreenControl1.strPageTitle + "</title>";
	}
}
}
