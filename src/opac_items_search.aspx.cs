/*
 * Shows the item search form. The screen name comes from the QueryScreen parameter, else from the
 * first configured screen for the item textbase, else from the default. Utils.MakeSafe is applied
 * to it before QueryScreenControl1 receives it with the textbase and brief report name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
public class opac_items_search : System.Web.UI.Page
{
	private string screenName = "opac_items_search";
	private string reportName = "OpacItemsBrief";
	static private string textbaseName = Genie.Components.ItemTextbase.TextbaseName;

	protected System.Web.UI.WebControls.Literal lblPageTitle;
	protected QueryScreenControl QueryScreenControl1;

	protected override void OnInit(EventArgs e)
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
		if (!String.IsNullOrEmpty(Request.Params["QueryScreen"]))
		{
			screenName = Request.Params["QueryScreen"];
		}
		else
		{
			System.Data.DataTable queryScreens = Genie.Utilities.QueryConfig.Instance.GetQueryScreens(textbaseName);
			// A null or empty screen table keeps the default opac_items_search name.
			if (queryScreens != null && queryScreens.Rows.Count > 0)
			{
				// Get the DataRow of result
				DataRow row = queryScreens.Rows[0];
				screenName = row["Name"].ToString();
			}
		}
		screenName = Utils.MakeSafe(screenName);
		this.QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
		// strPageTitle is read only after setQueryData has been given the screen, and the title
		// tag is built by hand around it.
		this.lblPageTitle.Text = "<title>" + this.QueryScreenControl1.strPageTitle + " </title>";
	}
}
}
