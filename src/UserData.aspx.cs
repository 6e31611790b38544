using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Web.UI.WebControls.WebParts;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using SWF = System.Web.Configuration;

namespace Evdanix.Genie
{
    /// <summary>
    /// Shows the signed-in borrower's reports, one for each UserDataQuery entry in the active
    /// "UserData" config file, each under its own heading.
    /// </summary>
    public class UserData : System.Web.UI.Page
    {
        protected Label ErrLabel;
        protected Label lblPageHeader;
        protected Label lblPageHeader2;
        protected Label lblEndLinks;
        protected Literal lblPageTitle;
        protected HtmlTableCell ReportContainer;
        protected HyperLink Email;
        protected Panel lnkLogin;
        protected HyperLink BackToSearchPage;

        /// <summary>
        /// Maps each report control to its heading cell, so OnPreRender can put the record count in
        /// front of the heading once the report has run.
        /// </summary>
        private Dictionary<ReportControl, TableCell> countLabelCollection = new Dictionary<ReportControl, TableCell>();
        private string borrID = "";	// id of borrower entry
        private string borrName = "";	// name of borrower entry
        public string strPageTitle;  
        List<UserDataQuery> queryList;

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
            this.Load += new System.EventHandler(Page_Load);

        }

        private void Page_Load(Object sender, EventArgs e)
        {
            // The title comes from the config attribute for the product flavour. An empty
            // attribute falls back to the localized resource string.
            string strTitleKey = Global.AppConfig.IsPresto() ? "MyPrestoLinkText" : "MyGenieLinkText";
            string strResourceFile = Global.AppConfig.IsPresto() ? "LinkText_OpacMyPresto" : "LinkText_OpacMyGenie";
            strPageTitle = GenieAppConfig.Instance.GetOpacMyGenieAttribute(strTitleKey);
            if (strPageTitle == String.Empty)
                strPageTitle = ResUtil.GetString(strResourceFile);

            // An empty borrower ID means no borrower is bound to this session. The user is signed
            // out, the role is cleared and the login link is shown instead of reports.
            borrID = GetBorrID();
            if (borrID == "")
            {
                ErrLabel.Text = ResUtil.GetString("ErrorText_BorrIDMissing") + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
                ErrLabel.CssClass = "edit_error";
                FormsAuthentication.SignOut();
                Keys.SetCurrentRole("");
                // Lets the login flow return to this page, with the same query, after the user
                // signs in again.
                Response.Cookies["MixedSecurity.ReturnUrl"].Value = "~/UserData.aspx?AC=QBE_QUERY&Type=UserData";
                lnkLogin.Visible = true;
                Email.Visible = false;
            }
            else
            {
                //prepare page only on the initial load
                if (!IsPostBack)
                {
               
                    // The name is looked up only on the first request. It must be known before
                    // ReadConfigFile runs so that [BorrName] can be substituted.
                    try
                    {
                        BorrowerTextbase borTextbase = new BorrowerTextbase();
                        borrName = borTextbase.GetNameByID(borrID);
                    }
                    catch (Exception ex)
                    {
                        Utils.LogErrors(ex);
                        ErrLabel.Text += ResUtil.GetString("ErrorText_FieldGetName", ResUtil.GetString("HeaderText_Borrower")) + " " + ex.Message;
                        ErrLabel.CssClass = "edit_error";
                        return;
                    }
                    if (borrName == "")
                    {
                        ErrLabel.Text = ResUtil.GetString("ErrorText_FieldGetName", ResUtil.GetString("HeaderText_Borrower"));
                        ErrLabel.CssClass = "edit_error";
                        return;
                    }
                    // Clears any text set before this point.
                    ErrLabel.Text = "";
  
                    // The parsed list is kept in session so postbacks rebuild the same reports
                    // without rereading the file or the borrower name.
                    queryList = ReadConfigFile();
                    // Save config in session
                    Session["UserDataQueryList"] = queryList;

                    // Hide email button if mail is not setup
                    string mailServer = Global.AppConfig.GetValue("MailServer");
                    // The email button is hidden when no mail server is configured.
                    if (mailServer == "") 
                        Email.Visible = false;
                }
                else
                {
                    queryList = (List<UserDataQuery>)Session["UserDataQueryList"];
                }
             
                // Reports are dynamic controls, so they are rebuilt on every request, postbacks
                // included. queryList is null when no config file is active or the session entry
                // is gone, and then no reports appear.
                if (queryList != null)
                {
                    try
                    {
                        CreateReports();
                    }
                    catch (Exception ex)
                    {
                        Utils.LogErrors(ex);
                        ErrLabel.Text += ex.Message + " ";
                        ErrLabel.CssClass = "edit_error";
                    }
                }
            }

            // Set Header Accessibility
            lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + strPageTitle;
            lblPageHeader2.Text = strPageTitle;
            lblEndLinks.Text = strPageTitle;

            // A Literal renders its text as is, so the title element is written straight into the
            // page.
            lblPageTitle.Text = "<title>" + strPageTitle + "</title>";

            // set localized string
            BackToSearchPage.Text = ResUtil.GetString("LabelText_CatalogSearch"); 

            // Set qyscreen for backtosearch link
            if (Utils.GetQueryScreenName("opac") != "")
                BackToSearchPage.NavigateUrl += "?QueryScreen=" + Utils.GetQueryScreenName("opac");

     
            // Binding runs last, after borrID and the labels are set, so binding expressions see
            // the final values.
            this.DataBind();
        }

        /// <summary>
        /// Runs after Load and the control events, so each report's NumberOfRecords is read after
        /// the report has run. For example, 3 records under the heading "Loans" gives "3 Loans".
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (countLabelCollection != null)
            {
                // set count label for each report
                foreach (KeyValuePair<ReportControl, TableCell> kvp in countLabelCollection)
                {
                    // don't add count for borrower report
                    if (kvp.Key.ID != "borrower_info")
                    {
                        kvp.Value.Text = kvp.Key.NumberOfRecords + " " + kvp.Value.Text;
                    }
                }
            }

        }

        protected static string MyLogoSource
        {
            get { return GenieAppConfig.MyLogoSource; }
        }

        /// <summary>
        /// Open XML config file and read the entries
        /// </summary>
        protected List<UserDataQuery> ReadConfigFile()
        {
            string activeFilePath = Utils.GetActiveConfigFile("UserData");
            // With no active file this returns null, not an empty list, and Page_Load then builds
            // no reports.
            if (activeFilePath == null)
                return null;

            // Instantiate new List for query list
            queryList = new List<UserDataQuery>();

            //Instantiate the XML document and namespace manager. Load Xml.
            XmlDocument xmlDoc = new XmlDocument();
            // No external DTDs or entities are fetched while the file loads.
            xmlDoc.XmlResolver = null;
            NameTable nt = new NameTable();
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(nt);

            // Config elements must be in this namespace. Elements without it are not matched.
            nsmgr.AddNamespace("gen", "http://www.evdanix.com/genie");
            try
            {
                // On any load or parse error, the entries read so far are returned and the error
                // is written to the response.
                xmlDoc.Load(activeFilePath);

                XmlNodeList qNodes = xmlDoc.SelectNodes("gen:UserData/gen:UserDataQuery", nsmgr);
                foreach (XmlNode qNode in qNodes)
                {
                    // Missing attributes or child elements become empty strings, not nulls.
                    UserDataQuery q = new UserDataQuery();
                    q.Name = ReturnAttribute(qNode, "Name");
                    q.Heading = ReturnChildValue(qNode, "Heading", nsmgr);
                    q.TextbaseName = ReturnChildValue(qNode, "Textbase", nsmgr);
                    q.ReportName = ReturnChildValue(qNode, "Report", nsmgr);

                    // Replace field alias with full field names
                    string strQuery = SubstFieldNames(ReturnChildValue(qNode, "Query", nsmgr), q.TextbaseName);

                    // In genie formula query replace [BorrID] or [BorrName] string with actual values
                    if (strQuery.IndexOf("[BorrID]") != -1)
                        strQuery = strQuery.Replace("[BorrID]", borrID);
                    else if (strQuery.IndexOf("[BorrName]") != -1)
                        strQuery = strQuery.Replace("[BorrName]", borrName);

                    q.Query = strQuery;

                    // get optional sort attribute
                    XmlNode sortNode = qNode.SelectSingleNode("gen:Query", nsmgr);
                    if (sortNode != null)
                    {
                        // SortBy is an attribute of the Query element. It stays unset when there
                        // is no Query element.
                        q.SortBy = ReturnAttribute(sortNode, "SortBy");
                    }
                    
                    queryList.Add(q);
                }

            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ConfigError_XML",
                                                                                        activeFilePath,
                                                                                        ex.Message)));
            }

            // The list is also left in the queryList field, because this method assigns that field
            // directly.
            return queryList;

        }

        private void CreateReports()
        {
            ReportControl reportControl;
            TableCell reportContainerCell;

            // iterate through report control user control
            foreach (UserDataQuery q in queryList)
            {
                // load user control
                reportControl = (ReportControl)LoadControl("./UserControls/ReportControl.ascx");
                // The heading cell is registered against this control before the control is added
                // to the page.
                reportContainerCell = CreateContainerTable(reportControl, q.Heading);
              
                if (reportControl != null)
                {
                    // The config Name becomes the control ID. "borrower_info" is the one ID that
                    // OnPreRender leaves without a count.
                    reportControl.ID = q.Name;

                    //  Store query into session    
                    string strSessionObject = Utils.GetQuerySessionID(q.TextbaseName);
                    string textbaseID = Utils.GetTextbaseID(q.TextbaseName);
                    // The query reaches the report through session, under the textbase's query
                    // key, URL-encoded after a "QY=" prefix.
                    Session[strSessionObject] = "QY=" + HttpContext.Current.Server.UrlEncode(q.Query);

                    // set report control info
                    reportControl.SetReportData(q.ReportName, "", q.TextbaseName, textbaseID, strSessionObject, "");

                    // add report as child control to container table
                    reportContainerCell.Controls.Add(reportControl);
                }
            }
        }

        /// <summary>
        /// Builds a three-row table inside ReportContainer: the heading row, the report cell and a
        /// 10px spacer. Returns the report cell.
        /// </summary>
        private TableCell CreateContainerTable(ReportControl reportControl, string queryHeading)
        {
            // Create container table
            Table table = new Table();
            // add outer report & table container to the own Report Container cell
            if (ReportContainer != null)
                ReportContainer.Controls.Add(table);

            // Set up an entire container table for the report heading and table report control
            // First, set the widths and borders
            table.Width = Unit.Percentage(100);
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.BorderWidth = 0;

            // Create Title row for report heading title label
            TableRow tr = new TableRow();
            tr.Height = Unit.Pixel(28);
            table.Rows.Add(tr);

            // Report Heading Text
            TableCell reportHeadingCell = new TableCell();
            reportHeadingCell.CssClass = "subheader_cell";
            // Dictionary.Add throws if the same control is registered twice. Each call gets a
            // newly loaded control.
            countLabelCollection.Add(reportControl, reportHeadingCell);
            
            reportHeadingCell.HorizontalAlign = HorizontalAlign.Left;
            reportHeadingCell.VerticalAlign = VerticalAlign.Middle;
            tr.Cells.Add(reportHeadingCell);

            reportHeadingCell.Text = queryHeading;

            // create new row for the report itself
            table.Controls.Add(tr);
            TableRow tr2 = new TableRow();
            TableCell reportWrapper = new TableCell();
            reportWrapper.ColumnSpan = 1;
            table.Controls.Add(tr2);
            tr2.Controls.Add(reportWrapper);

            // create spacer row
            TableRow spaceTr3 = new TableRow();
            spaceTr3.Height = Unit.Pixel(10);
            table.Controls.Add(spaceTr3);
            TableCell spaceCell4 = new TableCell();
            spaceCell4.Text = "&nbsp;";
            spaceTr3.Controls.Add(spaceCell4);

            return reportWrapper;
        }

        /// <summary>
        /// Returns "" when the child element is missing, so callers never get null.
        /// </summary>
        private static string ReturnChildValue(XmlNode node,
			                                        string childName,
			                                        XmlNamespaceManager nsmgr)
        {
            XmlNode tmpNode = node.SelectSingleNode("gen:" + childName, nsmgr);

            if (tmpNode == null)
            {
                return "";
            }

            return tmpNode.InnerText;
        }

        /// <summary>
        /// Returns "" when the attribute is missing.
        /// </summary>
        private static string ReturnAttribute(XmlNode node,
		                                          string attrString)
        {
            XmlAttribute tmpAttr = node.Attributes[attrString];

            if (tmpAttr == null)
            {
                return "";
            }

            return tmpAttr.Value;
        }

        /// <summary>
        /// Get the GenieFieldMap to replace alias with full field name in a Genie formula query
        /// </summary>
        /// <param name="origQuery">original query</param>
        /// <returns>Genie formula query with the alias replaced by full field tag</returns>
        private static string SubstFieldNames(string origQuery, string textbaseName)
        {
            // Each app name is replaced wherever it appears in the text, in the order the map
            // lists the names.
            ArrayList fieldAppNamesInQuery = GenieFieldMaps.Instance.GetFieldAppNames(textbaseName);

            foreach (string fieldAppName in fieldAppNamesInQuery)
                origQuery = origQuery.Replace(fieldAppName, GenieFieldMaps.Instance.AltName(textbaseName, fieldAppName));


            return origQuery;
        }


        private static string GetBorrID()
        {
            // Get current borrower's ID
            return Keys.GetCurrentBorrID();
        }

        /// <summary>
        /// Script that opens the email popup. user_email reads the borrower from
        /// Keys.GetCurrentBorrID, not from the BorrID in this URL.
        /// </summary>
        protected string GetJavaScript()
        {
            string JavaScriptStr = "javascript:" +
                       "var xwin = window.open('user_email.aspx?BorrID=" + borrID + "','','"
                        + "width=550,height=400,"
                        + "top=100,left=100,"
                        + "scrollbars=no,"
                        + "location=no,"
                        + "directories=no,"
                        + "status=no,"
                        + "menubar=no,"
                        + "toolbar=no,"
                        + "resizable=no,"
                        + "dependent=no');";

            return JavaScriptStr;
        }

        #region Error message utilities

        /// <summary>
        /// Adds an error message to the end of the error message label,
        /// separating the new message from previous messages with a
        /// <br> tag.
        /// </summary>
        /// <param name="message">Error message.</param>
        public void AddErrorMessage(string message)
        {
            // If there's something in the message label...
            if (ErrLabel.Text != "")
            {
                // Tack on the HTML line break.
                ErrLabel.Text += "<br>";
            }

            // Either way, add on the new message to the end of the Text.
            ErrLabel.Text += message;
            ErrLabel.CssClass = "edit_error";
        }
        #endregion

    }
}
