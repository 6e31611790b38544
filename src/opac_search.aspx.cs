/*
 * Runs the public catalog search page. It takes a language from the request, storing it in session
 * and setting the culture, or else reads it back from session. It picks a query screen from the
 * request or the first configured Opac screen, sets up QueryScreenControl with the catalog
 * textbase and OpacBrief report, and takes the page title from it. When cultures are configured it
 * either hides the control's language list or makes it post back, so a new choice sets the culture
 * and redirects.
 */
using System;
using System.Data;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie {
    public class opac_search : System.Web.UI.Page {
        string screenName = "opac_search";
        string reportName = "OpacBrief";
        static string textbaseName = CatalogTextbase.TextbaseName;
        protected System.Web.UI.WebControls.Literal lblPageTitle;
        protected QueryScreenControl QueryScreenControl1;
        protected System.Web.UI.WebControls.DropDownList ddlCulture;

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
			string lang;

			// A language in the request is kept in session so later requests without the parameter
			// still know it.
			if (!string.IsNullOrEmpty(Request.Params["Language"])) {
				lang = Request.Params["Language"];
				if (lang != string.Empty) {
                    Session["GenieLanguage"] = lang;
					ResUtil.SetCulture(lang);
				}
			}
            else {
				lang = (string)Session["GenieLanguage"];
			}

			if (!string.IsNullOrEmpty(Request.Params["QueryScreen"])) {
                screenName = Request.Params["QueryScreen"];
            }
            else {
                DataTable queryScreens = QueryConfig.Instance.GetQueryScreens("Opac");
                if (queryScreens != null && queryScreens.Rows.Count > 0) {
                    DataRow row = queryScreens.Rows[0];
                    screenName = row["Name"].ToString();
                }
            }

            // Screen is embedded in popup contents and spaces confuse them
            screenName = Utils.MakeSafe(screenName);

            // The name has already passed through Utils.MakeSafe, so the control receives the
            // cleaned name.
            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + "</title>";

		    DataTable culArt = GenieAppConfig.Instance.GetCultureList();
	        if (culArt != null) {
                // Replaces the page's own field with the list owned by the query control, so
                // settings below act on the rendered dropdown.
                ddlCulture = QueryScreenControl1.GetCultureList();
                if (ddlCulture != null) {
                    // When a language is already known and the configuration asks for it, the list
                    // is hidden and no change handler is wired.
                    if (!string.IsNullOrEmpty(lang) && GenieAppConfig.Instance.GetCultureListSuppressParam()) {
                        ddlCulture.Visible = false;
                        return;
                    }
					ddlCulture.AutoPostBack = true;

                    // Wired in Page_Load, which runs before control change events on a postback,
                    // so this handler is in place when the selection change is raised.
                    ddlCulture.SelectedIndexChanged += new
                        System.EventHandler(this.ddlCulture_SelectedIndexChanged);
                    ddlCulture.Attributes.Add("title", "select language");
				}
			}
		}

	    private void ddlCulture_SelectedIndexChanged(object sender, System.EventArgs e) {
			var currentCul = ddlCulture.SelectedValue.ToString();
			// An empty selection leaves the culture and page as they are.
			if (currentCul != string.Empty) {
                ResUtil.SetCulture(currentCul);
                Response.Redirect("opac.aspx?QueryScreen=" + screenName);
			}
		}
	}
}
