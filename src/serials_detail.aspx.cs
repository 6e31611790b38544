/*
 * Shows the detail report for one serial record, using a ReportControl keyed by the SerID request
 * parameter. If SerID is missing or empty, the report is hidden and an error is written instead.
 * Otherwise the control is given the serial textbase name, the "SerialsDetail" prefix and "SerID"
 * as the key field, then the requested ID.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using System.Web.Configuration;
using System.Web.Routing;


namespace Evdanix.Genie
{
	public class serials_detail : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell report_border;
		protected ReportControl ReportControl1;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
	
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		protected static string PageTitle
		{
			get
			{
				return Evdanix.Genie.Utilities.ResUtil.GetString("PageTitle_SerialDetail");
				
			}
		}

	
		private void Page_Load(object sender, System.EventArgs e)
		{
            string tb = SerialTextbase.TextbaseName;
			string sSQL = "";
			string prefix = "SerialsDetail";
			
			// DataBind runs before the ID check, so PageTitle is bound even on the error path.
			DataBind();
			
			// abort if no report ID is specified
			if (Request.Params["SerID"] == null || Request.Params["SerID"] == "")
			{
				// The report is hidden so that only the error text shows when no ID is given.
				ReportControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_SerialNoID")));
				return;
			}
			// An empty query string and empty trailing arguments are passed. The control receives
			// its settings through SetReportData before SetRecordID gives it the record.
			ReportControl1.SetReportData(sSQL, prefix, tb, "SerID", "", "");
			ReportControl1.SetRecordID(Request.Params["SerID"]);
		}
		
	}
}
