namespace Evdanix.Genie
{
	using System;
	using System.ComponentModel;
	using System.Web.Services;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Evdanix.Genie.Utilities;

	/// <summary>
	///	PopHelpForIE the code-behind for the PopHelp.aspx page. 
	/// </summary>
	public class PopHelpForIE : Page
	{
        protected string helpFile;
        protected string helpId;
        protected string helpTopic;

		private void Page_Load(object sender, System.EventArgs e)
		{
			string culture = ResUtil.GetCultureHelpFolder();
            // Trimming the trailing '/' keeps a root application path of "/" from producing "//"
            // in the help path.
            helpFile = this.Page.Request.ApplicationPath.TrimEnd('/') + "/" + culture + "/GenieWebHelp.htm>" + Server.HtmlEncode(Request.Params["htp"]);
            // Query values are HTML-encoded because these protected fields are meant to be written
            // into the page markup.
            helpId = Server.HtmlEncode(Request.Params["hid"]);
            helpTopic = Server.HtmlEncode(Request.Params["htp"]);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e"></param>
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
	}
}
