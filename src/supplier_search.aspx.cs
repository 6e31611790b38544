using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    /// <summary>
    /// Query page for the supplier textbase. It picks the query screen, then hands it and the brief
    /// report name to the query control.
    /// </summary>
    public class supplier_search : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal lblPageTitle;
        private readonly static string textbaseName = SupplierTextbase.TextbaseName;    // Genie textbase
        protected QueryScreenControl QueryScreenControl1;
        private string screenName = "supplier_search";
        private string reportName = "SupplierBrief";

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

        /// <summary>
        /// Page Load processes/displays the query page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
            if (!Evdanix.Genie.Utilities.Keys.CanSearch(SupplierTextbase.TextbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            // A QueryScreen in the request wins. Otherwise the first configured screen is used,
            // and with none configured the default "supplier_search" stays.
            if (!string.IsNullOrEmpty(Request.Params["QueryScreen"]))
            {
                screenName = Request.Params["QueryScreen"];
            }
            else
            {
                // get the first query screen for this textbase
                DataTable dtScreens = QueryConfig.Instance.GetQueryScreens(textbaseName);
                if (dtScreens != null && dtScreens.Rows.Count > 0)
                {
                    DataRow row = dtScreens.Rows[0];
                    screenName = row["Name"].ToString();
                }
            }

            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);

            // The literal emits the whole title element, built from the query control's page
            // title.
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
        }
    }
}
