/*
 * Renders a printable routing slip for one serial record identified by the RecordID request
 * parameter. On the first request, GetRecordValues queries the record and fills the labels. To
 * gets the route list, From gets the library name, and the date is today's. The subject is the
 * bold title, and the body is standard routing text. If no record matches, only the body is set,
 * to an error naming the ID.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;
using System.Xml;

namespace Evdanix.Genie
{
	public class route_print : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label ToLine;
		protected System.Web.UI.WebControls.Label FromLine;
		protected System.Web.UI.WebControls.Label SendDate;
		protected System.Web.UI.WebControls.Label Subject;
		protected System.Web.UI.WebControls.Label Body;

		/// <summary>
		/// Holds the serial query result for this request.
		/// </summary>
		private XmlElement xRecSet;
		
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
	
		[DebuggerStepThrough]
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// A RecordID that fails IsPlainID redirects to the search page. Response.Redirect(string)
		/// ends the response, so the query below never sees such an ID.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Abort if no record ID is specified.
			if(!Utils.IsPlainID(Request.Params["RecordID"]))
			{
				Response.Redirect("serials_search.aspx?Type=route");
			}
			if (!IsPostBack)
			{
				GetRecordValues(Request.Params["RecordID"]);
			}
			
		}

		private void GetRecordValues(string RecordID)
		{
			// Go fetch the requested record.
			SerialTextbase oSerials = new SerialTextbase();
			xRecSet = oSerials.QueryX("find 'SerID' = " + RecordID, null, null);
			if (oSerials.NumRecs(xRecSet) > 0)
			{
				//Set the fields in the form.
				ToLine.Text = oSerials.GetEntriesStringX("SerRouteList", xRecSet, "<br />");
				FromLine.Text = Global.AppConfig.GetValue("LibraryName");
				SendDate.Text = GenieAppConfig.Instance.GetToday();
				Subject.Text = "<b>" + oSerials.GetEntriesStringX("SerTitle", xRecSet, true) + "</b>";
				Body.Text = ResUtil.GetString("BodyText_EmailRouting");
			}
			else
			{
				// The ID is HTML-encoded because Body renders its text as HTML.
				Body.Text = "<b>" + ResUtil.GetString("ErrorText_SerialFindID", HttpUtility.HtmlEncode(RecordID)) + "</b>";
			}
		}		
	}
}
