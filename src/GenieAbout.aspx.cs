/*
 * Renders an about page showing the logo, version, the current user with group and role, and a
 * platform marker. Users who cannot search the catalog are redirected away. Administrators also
 * see a reset button and any field-map configuration error. The reset handler reloads each
 * configuration singleton, rebuilds the MARC map transform when one is configured, and reports
 * success in the same label that Page_Load uses for errors; Load runs before the click handler, so
 * the success text replaces any error text.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for GenieAbout.
	/// </summary>
	public class GenieAbout : System.Web.UI.Page
	{
		public static string GenieVersion = "3.6";		
		public static string GenieVersionExtended = "3.6"; //don't use this for feature code changes, just for version info.

		protected System.Web.UI.WebControls.Image LogoImage;
		protected System.Web.UI.WebControls.Label lblSerialNumber;
		protected System.Web.UI.WebControls.Label lblVersion;
		protected System.Web.UI.WebControls.Button btnReset;
		protected System.Web.UI.WebControls.Button btnClose;
		protected System.Web.UI.WebControls.Label ErrLabel;
		protected System.Web.UI.WebControls.Label Platform;
		protected System.Web.UI.WebControls.Label UserName;
		protected System.Web.UI.WebControls.Label UserInfo;
 
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Any time before the postback event phase works, which comes after Load.
			btnReset.Click += new EventHandler(btnReset_Click);

			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected static string PageTitle
		{
			get
			{
				// The resource key is chosen again on each read, so a configuration reload changes
				// the title.
				if (Global.AppConfig.IsPresto())
				{
					return ResUtil.GetString("PageTitle_AboutPresto");
				}
				else
				{
					return ResUtil.GetString("PageTitle_AboutGenie");
				}
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Response.Redirect(string) ends the request, so nothing below runs for denied users.
			if (Keys.CanSearch("Catalog") == false)
				Response.Redirect("access_denied.aspx");

			LogoImage.ImageUrl = Global.AppConfig.LogoName();
			lblSerialNumber.Text = "DXxx-xxx-xxxx";
			lblSerialNumber.Visible = true;
			lblVersion.Text = GenieVersionExtended;

			string group = Keys.GetCurrentGroup();
			UserName.Text = User.Identity.Name;
			// Group "Staff" and role "Editor" give "(Staff, Editor)"; an empty group gives
			// "(Editor)".
			UserInfo.Text = "(";
			if (group !="")
			{
				UserInfo.Text += group + ", ";
			}
			UserInfo.Text += Keys.GetCurrentRole() + ")";

			if (User.IsInRole("Administrators"))
			{
				btnReset.Visible = true;	  
				// An empty string means the field maps loaded without error.
				string err = Global.AppConfig.MapError(); 
				if (err != "")
				{
					ErrLabel.Visible = true;	  
					ErrLabel.CssClass = "edit_error";
					ErrLabel.Text = ResUtil.GetString("ConfigError_XML", "(My)GenieFieldMaps.config", err);
				}
			}
	  
 		  // Closes the window on the client without a postback.
 		  btnClose.Attributes.Add("onclick", "self.close();");

			
			//determine platform
			if (Keys.WppDll().ToLower().IndexOf("dbtwpub.dll") > 0)
			{
				// An HTML comment appears in the page source but not in the rendered page.
				Platform.Text = "<!-- DB/Text platform -->";
			}
			else
			{
				Platform.Text = "<!-- DB/Text for SQL platform -->";
			}

			DataBind();
		}

		private void btnReset_Click(object sender,EventArgs e)
		{
			Utilities.GenieAppConfig.Reload();
			Utilities.GenieFieldMaps.Instance.Reload();
			Utilities.QueryConfig.Instance.Reload();
			Utilities.EditScreensConfig.Instance.Reload();
			Utilities.ReportsConfig.Instance.Reload();
			Utilities.LabelsConfig.Instance.Reload();
			try
			{
				// Reads the configuration reloaded above, so a newly added or removed transform
				// setting takes effect.
				if (GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "MapImportTransform", "")!="")
				{
					TransformUtil.UpdateMarcMapTransform();
				}

			}
			catch (Exception ex)
			{
				// A failed MARC update is logged and traced, but the success message below is
				// still shown.
				Utils.LogErrors(ex);
				Trace.Write("Updating MARC edit parameters failed.");
			}

			ErrLabel.Visible = true;
			ErrLabel.CssClass = "edit_success";
			ErrLabel.Text = ResUtil.GetString("StatusText_Reset");

		}
	}
}
