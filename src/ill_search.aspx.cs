/*
 * Shows the ILL query screen: after a search-permission check, it chooses a screen name, passes it
 * with the textbase and the ILLBrief report name to the query control, and writes the control's
 * title into the page.
 */
using System;
using System.Web;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Evdanix.Genie
{
    public class ill_search : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal lblPageTitle;
        private string screenName = "ill_search";
        private string reportName = "ILLBrief";
        private static string textbaseName = ILLTextbase.TextbaseName;
        protected QueryScreenControl QueryScreenControl1;

        override protected void OnInit(EventArgs e)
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

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!Keys.CanSearch(textbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            // A non-empty QueryScreen parameter wins; otherwise the Name column of the first
            // configured screen is used, and with no configured screens the default ill_search
            // stays.
            if (!String.IsNullOrEmpty(Request.Params["QueryScreen"]))
            {
                screenName = Request.Params["QueryScreen"];
            }
            else
            {
                DataTable screens = QueryConfig.Instance.GetQueryScreens(textbaseName);
                if (screens != null && screens.Rows.Count > 0)
                {
                    DataRow row = screens.Rows[0];
                    screenName = row["Name"].ToString();
                }
            }
            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
            // The title text is read from the control after setQueryData has configured it, then
            // wrapped in a title element inside the literal.
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
        }
    }
}
