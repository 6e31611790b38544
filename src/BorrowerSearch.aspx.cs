/*
 * Checks search permission and redirects to the access-denied page if it is missing, then chooses
 * a query screen: the QueryScreen request parameter if given, else the first configured screen for
 * the textbase. It hands the screen, textbase and report name to the query control and writes a
 * title element from the control's title.
 */
using System;
using System.Xml.XPath;
using System.Data;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	public class borrower_search : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Literal lblPageTitle;
        private string screenName = "borrower_search";
        string reportName = "BorrowerBrief";
         protected QueryScreenControl QueryScreenControl1;

        private static string textbaseName = BorrowerTextbase.TextbaseName;

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
			if (!Keys.CanSearch(textbaseName)) { Response.Redirect("access_denied.aspx"); }
			
			if (!String.IsNullOrEmpty(Request.Params["QueryScreen"]))
			{
				screenName = Request.Params["QueryScreen"];
			}
			else
			{
				/* Get the first QBE for the textbase */
				DataTable qbeScreens = QueryConfig.Instance.GetQueryScreens(textbaseName);
				// With no configured screens, screenName keeps its initial value
				// "borrower_search".
				if (qbeScreens != null && qbeScreens.Rows.Count > 0)
				{
					DataRow dr = qbeScreens.Rows[0];
					screenName = dr["Name"].ToString();
				}
			}
            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
            // The title is read only after setQueryData has received the screen.
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
		}  /* Page_Load */
    }
}
