using System;
using System.Web;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Help link shown in the page header.
	/// </summary>
	public class HelpLink : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.HyperLink	lnkHelp;
		protected System.Web.UI.WebControls.Image		imgHelp;

		protected System.Web.UI.WebControls.Label		lblHelpId;

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		//----------------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
			lnkHelp.NavigateUrl = GetHelpUrl();
			lnkHelp.Text = ResUtil.GetString( "LinkText_Help");
			lnkHelp.Visible = true;
		}

		/// <summary>
		/// GetHelpUrl
		/// </summary>
		/// <returns></returns>
		public string GetHelpUrl() 
		{
			string sHelpID, sHelpType; 

			// Any request path containing "opac", in any case and in any segment, gets the SEARCH
			// help type; every other page gets CSHW.
			if ( this.Context.Request.FilePath.ToString().ToLower().IndexOf( "opac") != -1 )
			{
				sHelpType = "SEARCH";
				sHelpID = "20000";
			}
			else
			{
				sHelpID = "20000";
				sHelpType = "CSHW";
			}

			// The result is a javascript: URL, so the link only works where the page defines
			// OpenHelpWindow. The help ID and type are put inside single quotes and are not
			// escaped.
			return "javascript:OpenHelpWindow('" + sHelpID + "','" + sHelpType + "')";
		}
	}
}
