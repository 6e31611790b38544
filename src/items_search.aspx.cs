/*
 * Sets up the item search screen after a search-rights check. The screen name comes from the
 * QueryScreen query value if one is given. Otherwise it comes from the Name column of the first
 * configured query screen for the item textbase, and failing that it stays items_search. The query
 * control is then loaded with that screen and the ItemsBrief report, and its title fills the page
 * title literal.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public class items_search : Page
    {
        #region Declarations

        protected Literal lblPageTitle;
        protected QueryScreenControl QueryScreenControl1;
        private static string textbaseName = ItemTextbase.TextbaseName;
        private string screenName = "items_search";
        private string reportName = "ItemsBrief";

        #endregion

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        #region Auto-generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        #endregion

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Keys.CanSearch(textbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }
            if (!String.IsNullOrEmpty(Request.Params["QueryScreen"]))
            {
                screenName = Request.Params["QueryScreen"];
            }
            else
            {
                // A null table or one with no rows leaves the items_search default in place.
                DataTable queryScreens = QueryConfig.Instance.GetQueryScreens(textbaseName);
                if (queryScreens != null)
                {
                    if (queryScreens.Rows.Count > 0)
                    {
                        DataRow tmpQueryScreen = queryScreens.Rows[0];
                        screenName = tmpQueryScreen["Name"].ToString();
                    }
                }
            }
            QueryScreenControl1.setQueryData(screenName, textbaseName, reportName);
            // The literal carries the whole title element, so its text is the control's page title
            // followed by a space.
            lblPageTitle.Text = "<title>" + QueryScreenControl1.strPageTitle + " </title>";
        }
    }
}
