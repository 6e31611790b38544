/*
 * Shows the catalog query screen. Page_Load first resolves the UI language, either from a Language
 * parameter (stored in session and applied) or from the session. It then checks search rights and
 * picks a query screen: the QueryScreen parameter, or else the first configured screen for the
 * textbase. It passes the screen to QueryScreenControl1 and copies that control's title into a
 * title tag. A culture drop-down from the navbar control is either hidden or set to post back.
 * Changing its value applies the new culture and redirects to this page with the current screen.
 */
namespace Evdanix.Genie
{
    using Evdanix.Genie.Components;
    using Evdanix.Genie.Utilities;
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class catalog_search : Page
    {
        protected DropDownList ddlCulture;
        protected Literal lblPageTitle;
        protected NavbarUserControl NavbarUserControl1;
        protected QueryScreenControl QueryScreenControl1;
        private string reportName = "CatalogBrief";
        private string screenName = "catalog_search";
        private static string textbaseName = CatalogTextbase.TextbaseName;

        private void ddlCulture_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedValue = this.ddlCulture.SelectedValue.ToString();
            // An empty selection changes nothing and does not redirect.
            if (selectedValue != string.Empty)
            {
                ResUtil.SetCulture(selectedValue);
                // Page_Load runs before change events on postback, so screenName already holds the
                // resolved screen and the redirect keeps the user on it.
                base.Response.Redirect("catalog_search.aspx?QueryScreen=" + this.screenName);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            string language;
            // A Language parameter is both remembered under GenieLanguage and applied now. Without
            // one, the session value is used only to decide drop-down visibility below and may be
            // null.
            if (!string.IsNullOrEmpty(base.Request.Params["Language"]))
            {
                language = base.Request.Params["Language"];
                if (language != string.Empty)
                {
                    base.Session["GenieLanguage"] = language;
                    ResUtil.SetCulture(language);
                }
            }
            else
            {
                language = (string) base.Session["GenieLanguage"];
            }
            if (!Keys.CanSearch(textbaseName))
            {
                base.Response.Redirect("access_denied.aspx");
            }
            if (!string.IsNullOrEmpty(base.Request.Params["QueryScreen"]))
            {
                this.screenName = base.Request.Params["QueryScreen"];
            }
            else
            {
                // Fallback when no screen is requested: the Name column of the first configured
                // screen row, or the "catalog_search" default if none exist.
                DataTable queryScreens = QueryConfig.Instance.GetQueryScreens(textbaseName);
                if ((queryScreens != null) && (queryScreens.Rows.Count > 0))
                {
                    DataRow row = queryScreens.Rows[0];
                    this.screenName = row["Name"].ToString();
                }
            }
            this.QueryScreenControl1.setQueryData(this.screenName, textbaseName, this.reportName);
            // Written as raw markup into the literal, so the query screen's title becomes the
            // page's title element.
            this.lblPageTitle.Text = "<title>" + this.QueryScreenControl1.strPageTitle + " </title>";
            DataTable cultureList = GenieAppConfig.Instance.GetCultureList();
            if (cultureList != null)
            {
                // Replaces the field with the navbar's drop-down, so the change handler below is
                // attached to the control actually rendered.
                this.ddlCulture = this.NavbarUserControl1.GetCultureList();
                if (this.ddlCulture != null)
                {
                    // Hidden only when a language is known and suppression is configured. For
                    // example, a session language of "fr" with suppression on hides the list,
                    // while no language or suppression off keeps it active.
                    if (!(string.IsNullOrEmpty(language) || !GenieAppConfig.Instance.GetCultureListSuppressParam()))
                    {
                        this.ddlCulture.Visible = false;
                    }
                    else
                    {
                        this.ddlCulture.AutoPostBack = true;
                        // Attached on every load because the handler is not declared in markup;
                        // Load runs before postback change events, so the change is still caught.
                        this.ddlCulture.SelectedIndexChanged += new EventHandler(this.ddlCulture_SelectedIndexChanged);
                        this.ddlCulture.Attributes.Add("title", "select language");
                    }
                }
            }
        }
    }
}
