using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
    public class serials_search : System.Web.UI.Page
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
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion
        
        protected System.Web.UI.WebControls.Literal lblPageTitle;
        protected QueryScreenControl QueryScreenControl1;

        private string screenName = "serials_search";
        private string reportName = "SerialsBrief";
        private static string textbaseName = SerialTextbase.TextbaseName;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // SECURITY
            if (!Keys.CanSearch(textbaseName) )
            {
                Response.Redirect("access_denied.aspx");
            }

            // A QueryScreen in the request overrides the default screen name.
            string screenFromParams = Request.Params["QueryScreen"];

            // is a screen indicated in our query params?
            if (!String.IsNullOrEmpty(screenFromParams))
            {
                screenName = screenFromParams;
            }
            else // there is no screen in our query params, get the first one in our textbase's query screens
            {
                DataTable dt1 = QueryConfig.Instance.GetQueryScreens(textbaseName);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    DataRow dr = dt1.Rows[0];
                    screenName = dr["Name"].ToString ();
                }
            }

            // The search always targets the brief serials report, whatever screen is chosen.
            QueryScreenControl1.setQueryData (screenName, textbaseName, reportName);
            // The page title comes from the query screen control after setQueryData has run, so
            // these two steps must stay in this order.
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
        }
    }
}
