namespace Evdanix.Genie {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Configuration;
	using System.Web.UI;
	using Evdanix.Genie.Utilities;

	/// <summary>
	///		Summary description for ReportSelection.
	///		
	/// </summary>
	public class ReportSelection : System.Web.UI.UserControl
	{
		// key stuff
		private string currentReportName = "";		// Default report name based on Name attribute in config.xml
		private string currentTextbaseName = "";
		private string currentSessionID = "";

		protected System.Web.UI.WebControls.DropDownList ReportOptions;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ReportOptions.SelectedIndexChanged += new System.EventHandler(this.ReportOptions_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion

		/// <summary>
		/// Stores the textbase, report and session key before the postback check so the
		/// SelectedIndexChanged handler has them on postbacks too. The list itself is only built on
		/// the first request and is kept by view state after that.
		/// </summary>
		public void SetupList( string textbaseName, string reportName, string sessionID, bool bIsPostBack){
			currentTextbaseName = textbaseName;
			currentReportName = reportName;
			currentSessionID = sessionID;
			bool isOk = false;
			if (bIsPostBack)
				return;

			// test to see if the session is valid; if the current SessionID does not exist
			// hide this control
			if (Session[sessionID] == null )
			{
				ReportOptions.Visible = false;
				return;
			}

			DataTable dt = ReportsConfig.Instance.GetReportAndLabelList(textbaseName);
			// With no table or fewer than two entries there is nothing to switch to, so the
			// control is hidden.
			if (null == dt || dt.Rows.Count < 2){
				ReportOptions.Visible = false;
				return;
			}

			ReportOptions.Visible = true;
			ReportOptions.Items.Clear();

			for ( int row = 0; row < dt.Rows.Count; row++ ){
				// The item value is the row index rather than the report name, so the change
				// handler depends on the list order matching the table order on each request.
				ListItem li = new ListItem(dt.Rows[row]["Display"].ToString(), row.ToString());
				ReportOptions.Items.Add(li);
				
				// Names are compared without case here, but the change handler compares them with
				// case.
				if (dt.Rows[row]["Name"].ToString().ToLower() == reportName.ToLower()){
					ReportOptions.SelectedIndex = row;
					ReportOptions.SelectedItem.Text = li.Text;
					ReportOptions.SelectedItem.Value = li.Value;
					isOk = true;
				}
			}
		
			ReportOptions.Attributes.Add("title", "Select Report");

			// if the current report is not in this list, dont show list
			if (!isOk)
			{
				// Hides the list when the current report name matches no configured entry, so the
				// selection never shows a report other than the one in use.
				ReportOptions.Visible = false;
			}
		}

		private void ReportOptions_SelectedIndexChanged(object sender, System.EventArgs e) {
			// currentSessionID is the session key, and the value stored under it must be non-empty
			// before any redirect happens.
			String sessionID = (string)Session[currentSessionID];
			if ( sessionID == null || sessionID == "" )
				return;

			DataTable dt = ReportsConfig.Instance.GetReportAndLabelList(currentTextbaseName);
			if (dt == null)
				return;

			// The selected index doubles as the row index, because the list was filled in table
			// order.
			DataRow dr = dt.Rows[ReportOptions.SelectedIndex];
			if (null == dr)
				return;

			// Picking the report already in use does nothing.
			if ( currentReportName == dr["Name"].ToString() )
				return;
			
			string newURL;
			if ( dr["Type"].ToString() == "Label" ){
				newURL = "BookLabel.aspx?LabelName=" + dr["Name"] + "&SessionID=" + currentSessionID;
				// Clearing the name ends up adding nothing, since a redirect follows.
				currentReportName = ""; //This ensures the Default report loads on Detail/History pages
			}else{
				newURL = dr["PageName"].ToString();
				if (newURL == null || newURL == ""){
					// determine default report pages
					if ((Request["Type"] != null) && (Request["Type"].ToLower() == "opacitems"))
						newURL = "opac_items_report.aspx";
					else if ((Request["Type"] != null) && (Request["Type"].ToLower() == "opacloans"))
						newURL = "opac_loans_report.aspx";
					else if ((Request["Type"] != null) && (Request["Type"].ToLower() == "opac"))
						newURL = "opac_report.aspx";
					else
						newURL = Utils.GetDefaultReportPage(currentTextbaseName);
						
				}
				// A report with no PageName falls back to an OPAC page chosen by the request Type,
				// then to the textbase default, and last to the current page URL.
				if (newURL != null && newURL != "")
					newURL += "?AC=QBE_QUERY&ReportName=" + dr["Name"];
				else
					// this preserves behavior for reload with fragment error
					newURL = Request.ServerVariables["URL"] + "?AC=QBE_QUERY&ReportName=" + dr["Name"];
			}
			
			// Carries the textbase and the Receiving, Type and Use request values into the new URL
			// so the query options survive the switch.
			newURL += "&TextbaseName=" + currentTextbaseName;

			if ( Request.Params["Receiving"] != null && Request.Params["Receiving"] != "" )
				newURL += "&Receiving=true";
			
			if ( Request.Params["Type"] != null && Request.Params["Type"] != "" )
				newURL += "&Type=" + Request.Params["Type"];

			if ( Request.Params["Use"] != null && Request.Params["Use"] != "" )
				newURL += "&Use=" + Request.Params["Use"];

			Response.Redirect(newURL);
		}

		public int SelectedIndex {
			get { return ReportOptions.SelectedIndex; }
		}

	}
}
