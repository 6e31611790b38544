/*
 * Runs the loan search page: after checking search rights it picks a query screen and hands it,
 * with the loan textbase and the LoansByTitle report, to QueryScreenControl, then takes the page
 * title from that control.
 */
using System;
using System.Data;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie {
	public class loans_search : System.Web.UI.Page {
        #region Global Variables
        static string textbaseName = LoanTextbase.TextbaseName;
        private string screenName = "loans_search";
        private string reportName = "LoansByTitle";
        #endregion

        protected System.Web.UI.WebControls.Literal lblPageTitle;
        protected QueryScreenControl QueryScreenControl1;

		#region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e) {	
            if (!Keys.CanSearch(textbaseName)) {
                Response.Redirect("access_denied.aspx");
            }

            // An explicit QueryScreen parameter wins over both the configured default and the
            // renew case.
            if (!string.IsNullOrEmpty(Request.Params["QueryScreen"])) {
                screenName = Request.Params["QueryScreen"];
            }
            else {
                DataTable queryScreens = QueryConfig.Instance.GetQueryScreens(textbaseName);
                // The first configured screen becomes the default; with none configured,
                // "loans_search" stays.
                if (queryScreens != null && queryScreens.Rows.Count > 0) {
                        DataRow row = queryScreens.Rows[0];
                        screenName = row["Name"].ToString();
                    }

                // Case-insensitive, so Type=Renew also selects the renew screen.
                if ((Request["Type"] != null) && Request["Type"].ToLower() == "renew") {
                    screenName = "loans_renew";
                }
            }

            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
        }
	}
}
