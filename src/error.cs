using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Shows a configuration error left in session, beneath the library logo.
	/// </summary>
	public class error : System.Web.UI.Page
	{
        protected System.Web.UI.HtmlControls.HtmlTableCell ConfigError;
		protected System.Web.UI.WebControls.Image LogoImage;

		protected static string PageTitle
		{
			get
			{
				return ResUtil.GetString("PageTitle_LibraryLogin");
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			LogoImage.ImageUrl = Global.AppConfig.LogoName();
			string sError = "";
			// With no session value, sError stays "" and no label is added.
			if(Session["ConfigError"] != null)
			{
				sError = Session["ConfigError"].ToString();
			}
			if(sError != "")
			{
				// The label is created in code on each load, and Utils.FormatErrorDisplay formats
				// the message.
				Label lblErr = new Label();
				lblErr.Text = Utils.FormatErrorDisplay(sError);
                ConfigError.Controls.Add(lblErr);
			}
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
