/*
 * Logs out: clears forms authentication, lowers the logged-in counter, empties the current role,
 * borrower ID and catalog cart, then redirects to the application root built from the configured
 * host URL and application path.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie {
	/// <summary>
	/// Logs the user out of the system.
	/// </summary>
	public class Logout : System.Web.UI.Page {
		#region Web Form Designer generated code
		[System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e) {
            FormsAuthentication.SignOut();

            // Pairs with the increment made at login.
            Functions.DecrementNumberOfUsers();
            Keys.SetCurrentRole("");
            Keys.SetCurrentBorrID("");
			Session["CatalogCart"] = null;
			string url = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Request.ApplicationPath;
            Response.Redirect(url);
		}
    }
}
