/*
 * Logs users in and sends them back to the page they asked for, kept in the
 * MixedSecurity.ReturnUrl cookie. Page_Load signs out and goes to catalog search when that cookie
 * is missing or points at default.aspx, and lets public pages through under the Public role
 * without a password. LoginBtn_Click checks credentials with Keys.CheckUser, or on a later submit
 * completes a new user's password confirmation, enforces the maximum user count in single-user
 * configuration and raises the logged-in counter. RedirectFromLoginPage then sets the forms
 * authentication cookie and redirects, but only to a local URL.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Evdanix.Genie;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie {
	/// <summary>
	/// Login page for all .NET roles.
	/// It logins the user in and redirects him or her back to the requested page.
	/// </summary>
	public class Login : System.Web.UI.Page {
        protected System.Web.UI.WebControls.TextBox UserName;
        protected System.Web.UI.WebControls.RequiredFieldValidator Requiredfieldvalidator1;
        protected System.Web.UI.WebControls.TextBox UserPass;
        protected System.Web.UI.WebControls.RequiredFieldValidator Requiredfieldvalidator2;
        protected System.Web.UI.HtmlControls.HtmlTableRow ConfirmPassword;
        protected System.Web.UI.WebControls.TextBox ConfirmBox;
        protected System.Web.UI.WebControls.Label ConfirmLabel;
        protected System.Web.UI.WebControls.Button LoginBtn;
        protected System.Web.UI.WebControls.Label Msg;
        protected System.Web.UI.WebControls.Image LogoImage;

        private void Page_Load(object sender, System.EventArgs e) {
            LogoImage.ImageUrl = Global.AppConfig.LogoName();
            string returnUrl = "";

            if (Request.Cookies["MixedSecurity.ReturnUrl"] == null) {
                FormsAuthentication.SignOut();
                Response.Redirect("catalog_search.aspx");
            } else {
                returnUrl = Request.Cookies["MixedSecurity.ReturnUrl"].Value;
            }

            // Strip off everything before the last slash
            int rulIndex = returnUrl.LastIndexOf("/");
            // Keeps only the page part; for example "/app/loans_report.aspx" becomes
            // "loans_report.aspx", which is the form Keys.IsPublic and the default.aspx test are
            // given.
            if (rulIndex >= 0) {
                returnUrl = returnUrl.Substring(rulIndex + 1);
            }

            if (returnUrl.EndsWith("default.aspx")) {
                FormsAuthentication.SignOut();
                Response.Redirect("catalog_search.aspx");
            }

            // Check to see if public - if public, don't verify password, just redirect
            if (Keys.IsPublic(returnUrl)) {
                Keys.SetCurrentRole("Public");
                FormsAuthentication.SetAuthCookie("Public", false);
                Response.Redirect(IsLocalUrl(returnUrl) ? returnUrl : "catalog_search.aspx");
            }

             DataBind();
        }


		#region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent() {
            LoginBtn.Click += new System.EventHandler(this.LoginBtn_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Performs Login check
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		public void LoginBtn_Click(object sender, System.EventArgs e) {
            // Stops when the required-field validators fail.
            if (!Page.IsValid) {
                return;
            }

			// First check for a new user password confirmation
			if (ConfirmBox.Visible) {
				// Reached on the submit after CheckUser reported a new user, since that branch
				// below makes the confirm box visible.
				if (UserPass.Text == ConfirmBox.Text) {
					if (Keys.ResetPassword(UserName.Text, UserPass.Text)) {
					    // Limit applies only to non-public roles in singleuser configuration; for
					    // example, with a maximum of 1 and the counter at 1 the login is refused.
					    // A missing counter converts to 0.
					    if (Keys.GetCurrentRole().ToLower() != "public" 
					    	&& GenieAppConfig.GetConfiguration().ToLower().CompareTo("singleuser") == 0
					    	&& Convert.ToInt32(Application["NumberOfLoggedInUsers"]) >= GenieAppConfig.GetMaxUsers()) {
							        Msg.Text = ResUtil.GetString("LoginError_MaxUsers", GenieAppConfig.GetMaxUsers());
					            return;
					    }
					    if (Keys.GetCurrentRole().ToLower() != "public") {
                            // Counted before redirecting; Logout decrements the same counter.
                            Functions.IncrementNumberOfUsers();
					    }
						RedirectFromLoginPage(); // If successful redirect
					} else {
						Msg.Text = ResUtil.GetString("LoginError_FailSave");
					}
					return;
				}
				Msg.Text = ResUtil.GetString("LoginError_PasswordNoMatch");
				return;
			}

			// Check user name and login
			string check = Keys.CheckUser(UserName.Text, UserPass.Text, true);

			// An empty result from CheckUser means the credentials were accepted.
			if (check == "") {
				if (Keys.GetCurrentRole().ToLower() != "public" 
				    && GenieAppConfig.GetConfiguration().ToLower().CompareTo("singleuser") == 0
				    && Convert.ToInt32(Application["NumberOfLoggedInUsers"]) >= GenieAppConfig.GetMaxUsers()) {
                        Msg.Text = ResUtil.GetString("LoginError_MaxUsers", GenieAppConfig.GetMaxUsers());
					    return;
				}
				if (Keys.GetCurrentRole().ToLower() != "public") {
                    Functions.IncrementNumberOfUsers();
				}
				RedirectFromLoginPage(); // If successful redirect
			} else {
				// Format messages
				if (check.StartsWith(ResUtil.GetString("LoginStatus_NewUser"))) {
					Msg.Text = check + ". " + ResUtil.GetString("LoginMsg_ConfirmPassword");
					ConfirmBox.Visible = true;
					ConfirmLabel.Visible = true;
				} else if (check.EndsWith(ResUtil.GetString("LoginError_InvalidGroup"))) {
					Msg.Text = check + ". " + ResUtil.GetString("LoginMsg_NeedAssistance");
				} else if (check.EndsWith(".")) {
					Msg.Text = check;
				} else {
					Msg.Text = check + ". " + ResUtil.GetString("LoginMsg_TryAgain");
				}
			}
		}

        /// <summary>
        /// From login page - takes us back to origin.
        /// </summary>
        private void RedirectFromLoginPage() {
            // Form authentication cookie based on UserName for other authorization used later
            FormsAuthentication.SetAuthCookie(UserName.Text, false);

            // Get ReturnUrl from Cookie.
            string returnUrl;
            // The cookie is read again here because this runs on the button postback, not from
            // Page_Load's local value.
            if (Request.Cookies["MixedSecurity.ReturnUrl"] == null) {
                FormsAuthentication.SignOut();
                Response.Redirect("catalog_search.aspx");
                return;
            }
            returnUrl = Request.Cookies["MixedSecurity.ReturnUrl"].Value;

            // redirect to originally requested URL within this site
            if (!IsLocalUrl(returnUrl)) {
                // Non-local return URLs fall back to catalog search rather than leaving the site.
                Response.Redirect("catalog_search.aspx");
                return;
            }
            Response.Redirect(returnUrl);
        }

        /// <summary>
        /// Local means a rooted path on this host or a relative path with no scheme; null or empty
        /// is not local.
        /// </summary>
        private static bool IsLocalUrl(string url) {
            if (string.IsNullOrEmpty(url)) {
                return false;
            }
            // "/" and "/loans.aspx" pass, but "//host" and "/\\host" fail, since browsers read a
            // leading double slash as another host.
            if (url[0] == '/' || url[0] == '\\') {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            int queryIndex = url.IndexOfAny(new[] { '?', '#' });
            string path = queryIndex >= 0 ? url.Substring(0, queryIndex) : url;
            return path.IndexOf(':') < 0;
        }

        #region Public Properties
        protected static string PageTitle {
            get {
                return ResUtil.GetString("PageTitle_LibraryLogin");
            }
        }
        #endregion
	}
}
