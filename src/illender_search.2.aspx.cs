namespace Evdanix.Genie {
    using System;
    using System.Data;

    using Evdanix.Genie.Utilities;
    using Evdanix.Genie.Components;

    public class illender_search : System.Web.UI.Page {

        static private string textbaseName = ILLenderTextbase.TextbaseName;

        private String screenName = "illender_search";

        // get this -just once for this screen, then save it
        private String reportName = "ILLenderBrief";
		protected System.Web.UI.WebControls.Literal lblPageTitle;
		protected QueryScreenControl QueryScreenControl1;

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

		private void InitializeComponent() {    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e) {
            #region Security Key Verification
			if(!Keys.CanSearch( textbaseName )) {	
				//user has insufficient rights to view this page
				Response.Redirect( "access_denied.aspx" );
			}
			#endregion

            // Query Screen passed on Query String
			if (!String.IsNullOrEmpty(Request.Params["QueryScreen"])) {
				// query screen passed
				screenName = Request.Params["QueryScreen"];
			} else {
				// Grab first available query screen
				DataTable qry = QueryConfig.Instance.GetQueryScreens(textbaseName);
				if (qry != null && qry.Rows.Count > 0) {
					DataRow screenInfo = qry.Rows[0];
					screenName = screenInfo["Name"].ToString();
				}
			}

			QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
			lblPageTitle.Text =  "<title>" + QueryScreenControl1.strPageTitle + " </title>";
		}
	}
}
