/*
 * Shows the orders query screen after a search-rights check. The screen is chosen by priority: an
 * explicit QueryScreen parameter, then Type=renew in any case, which also switches the report,
 * then the first configured screen. If none is configured, the orders_search default stays. The
 * control is then set up, and its title is written into the literal as a raw title element.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for orders_search.
	/// </summary>
	public class orders_search : Page
	{
		protected Literal lblPageTitle;
		protected QueryScreenControl QueryScreenControl1;

		private string screenName = "orders_search";
		private string reportName = "OrdersBrief";

		private static string textbaseName = OrderTextbase.TextbaseName;
		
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
			if (!Keys.CanSearch(textbaseName)) { Response.Redirect("access_denied.aspx"); }

			if (!string.IsNullOrEmpty(Request.Params["QueryScreen"]))
			{
				screenName = Request.Params["QueryScreen"];
			}
			else if (!string.IsNullOrEmpty(Request.Params["Type"]))
			{
				//special modes
				string type = Request.Params["Type"];
				if (type.ToLower() == "renew")
				{
					screenName = "orders_renew";
					reportName = "OrdersRenew";
				}
			}
			else //pick up the first screen for this database
			{
				// Rows come back in configuration order, and only the first row's Name is used.
				DataTable dt = QueryConfig.Instance.GetQueryScreens(textbaseName);
				if (dt != null && dt.Rows.Count > 0)
				{
					DataRow r = dt.Rows[0];
					screenName = r["Name"].ToString();
				}
			}

			QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
			lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
		}
	}
}
