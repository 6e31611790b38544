/*
 * Refuses access and ends the session. On the first request the page signs the user out, clears
 * the stored role and borrower ID, and expires the return-URL cookie. On every request it shows
 * the staff link and label only to users in the Staff role.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public class access_denied : Page
    {
        protected HyperLink lnkStaff;
        protected Label txtStaff;

        #region Web Form Designer generated code

        /// <summary>
        /// Page_Load is hooked to Load here, before base.OnInit runs.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
        #endregion

        #region Event Handlers ************************************************
      
        private void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Sign-out and key clearing happen only on the first request, not on postbacks.
                FormsAuthentication.SignOut();

                //after logging off set the user keys to empty
                Keys.SetCurrentRole(string.Empty);
                Keys.SetCurrentBorrID(string.Empty);

                // An expiry date in the past makes the browser drop the cookie.
                HttpContext.Current.Response.Cookies["MixedSecurity.ReturnUrl"].Expires = DateTime.Now.AddDays(-1);   
            }

            // SignOut affects later requests, so User still holds the identity this request
            // arrived with.
            lnkStaff.Visible = User.IsInRole("Staff");
            txtStaff.Visible = User.IsInRole("Staff");
        }
       #endregion

        #region Properties

        protected static string PageTitle
        {
            // Looks the title up from resources by key.
            get { return ResUtil.GetString("PageTitle_AccessDenied"); }
        }
        #endregion
    }
}
