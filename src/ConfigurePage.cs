/*
 * Lets a permitted user view and edit the library's contact details and outgoing mail server
 * settings held in Global.AppConfig. On the first request Page_Load copies the stored values into
 * the form, showing the stored mail password only as asterisks. On every request it matches the
 * enabled state and style of the user name and password boxes to the authentication check box.
 * SecurityCheckBox_CheckedChanged repeats that matching when the box is toggled and clears any box
 * it disables. SaveButton_Click writes the fields back and persists them with SaveConfig.
 */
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
	public class ConfigurePage : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label UpdateLabel;
		protected System.Web.UI.WebControls.Panel UpdatePanel;
		protected System.Web.UI.WebControls.TextBox EmailBox;
		protected System.Web.UI.WebControls.TextBox Address;
		protected System.Web.UI.WebControls.TextBox LibraryName;
	    protected System.Web.UI.WebControls.TextBox TelephoneBox;
		protected System.Web.UI.WebControls.TextBox MailServer;
		protected System.Web.UI.WebControls.TextBox WebSite;
		protected System.Web.UI.WebControls.CheckBox SecurityCheckBox;
		protected System.Web.UI.WebControls.TextBox Username;
		protected System.Web.UI.WebControls.TextBox Password;
		protected System.Web.UI.WebControls.TextBox PasswordShadow;
		protected System.Web.UI.WebControls.Button SaveButton;
		protected System.Web.UI.WebControls.RequiredFieldValidator ServerValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator NameValidator;
		protected System.Web.UI.WebControls.RequiredFieldValidator EmailValidator;
		protected System.Web.UI.WebControls.Label lblPageHeader;
		protected System.Web.UI.WebControls.Label EditTipsHead;
		protected System.Web.UI.WebControls.Label EditTipsBody;

		/// <summary>
		/// Resource text that Page_Load appends to the configured heading; DataBind can also reach
		/// it from the markup.
		/// </summary>
		protected static string PageTitle
		{
			get
			{
				return ResUtil.GetString("PageTitle_ConfigureEmail");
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
            SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            SecurityCheckBox.CheckedChanged += new System.EventHandler(this.SecurityCheckBox_CheckedChanged);
            this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
            // This runs on every request, postbacks included, so any user for whom
            // Keys.CanConfigure returns false is sent to the access denied page.
            if(!Keys.CanConfigure()) {
                Response.Redirect("access_denied.aspx");
            }
            // Loading only on the first request keeps the user's posted edits from being
            // overwritten by stored values before SaveButton_Click reads them.
            if (!IsPostBack)
            {
                LibraryName.Text = Global.AppConfig.GetValue("LibraryName");
                EmailBox.Text = Global.AppConfig.GetValue("LibraryEmail");
                Address.Text = Global.AppConfig.GetValue("Address");
                TelephoneBox.Text = Global.AppConfig.GetValue("Telephone");
                MailServer.Text = Global.AppConfig.GetValue("MailServer");
                WebSite.Text = Global.AppConfig.GetValue("WebSite");
                // Only the exact stored value "y" ticks the box; any other value, including an
                // empty one, leaves authentication off.
                SecurityCheckBox.Checked = Global.AppConfig.GetValue("MailServerAuthenticate") == "y";
                if (SecurityCheckBox.Checked)
                {
                    Username.Text = Global.AppConfig.GetValue("MailUser");
                    string sPass = Global.AppConfig.GetValue("MailPassword");
                    // The real password is never put in the form; a stored "secret" (6 characters)
                    // appears as "******" in both Password and PasswordShadow.
                    Password.Text = GetObscured(sPass);
                    PasswordShadow.Text = GetObscured(sPass);
                }
            }
            // This also runs on postbacks, so the boxes follow the check box state that came back
            // with the form.
            Username.Enabled = SecurityCheckBox.Checked;
            Password.Enabled = SecurityCheckBox.Checked;
			Username.CssClass = Username.Enabled ? "catalog_edit_textinput" : "catalog_readonly";
			Password.CssClass = Password.Enabled ? "catalog_edit_textinput" : "catalog_readonly";
			lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + PageTitle;

			EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
			EditTipsBody.Text = ResUtil.GetString("ScreenTips_CfgBody");
			this.DataBind();
		}
		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			// Save the configuration values.
            if (SecurityCheckBox.Checked)
            {
                // With authentication on, both user name and password must be non-blank after
                // trimming. Otherwise an error is shown and nothing is saved, not even the other
                // fields.
                if (Username.Text.Trim() == "" || Password.Text.Trim() == "")
                {
                    UpdatePanel.Visible = true;
                    UpdateLabel.Text = ResUtil.GetString("ErrorText_AuthRequired");
                    UpdateLabel.CssClass = "edit_error";
                    return;
                }
            }
            Global.AppConfig.SetValue("LibraryName", LibraryName.Text);
            Global.AppConfig.SetValue("LibraryEmail", EmailBox.Text);
            Global.AppConfig.SetValue("Address", Address.Text);
            Global.AppConfig.SetValue("Telephone", TelephoneBox.Text);
            Global.AppConfig.SetValue("MailServer", MailServer.Text);
			Global.AppConfig.SetValue("WebSite", WebSite.Text);

            if (SecurityCheckBox.Checked)
            {

                Global.AppConfig.SetValue("MailServerAuthenticate", "y");
            }
            else
            {
                Global.AppConfig.SetValue("MailServerAuthenticate", "n");
            }
            // MailUser is written whether or not authentication is on, so unticking the box, which
            // clears Username, stores an empty user name.
            Global.AppConfig.SetValue("MailUser", Username.Text);
            string sPass = Password.Text;
            // A value that is empty, or made only of asterisks and spaces, leaves the stored
            // password as it was; this is what happens when the user does not touch the mask. For
            // example "******" turns into blanks, trims to "" and is skipped, while "pa**" is
            // saved as typed.
            if (sPass != "" && sPass.Replace('*',' ').Trim() != "")
            {
                Global.AppConfig.SetValue("MailPassword", sPass);
                PasswordShadow.Text = sPass;
            }

            // SaveConfig runs only after every SetValue call, and the success message is shown
            // only once it returns.
            Global.AppConfig.SaveConfig();
            UpdatePanel.Visible = true;
            UpdateLabel.Text = ResUtil.GetString("StatusText_CfgSaved");
            UpdateLabel.CssClass = "edit_success";
        
        }

        protected void SecurityCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Disabled boxes are cleared here, so a later save stores an empty MailUser; the
            // stored password survives because empty text is skipped in SaveButton_Click.
            Username.Enabled = SecurityCheckBox.Checked;
            Password.Enabled = SecurityCheckBox.Checked;
            if (!Username.Enabled)
            {
                Username.Text = "";
            }
			Username.CssClass = Username.Enabled ? "catalog_edit_textinput" : "catalog_readonly";
            if (!Password.Enabled)
            {
                Password.Text = "";
            }
			Password.CssClass = Password.Enabled ? "catalog_edit_textinput" : "catalog_readonly";
        }
	    /// <summary>
	    /// Returns as many asterisks as the password has characters, capped at the length of the
	    /// literal below; a null or empty password gives "".
	    /// </summary>
	    private string GetObscured(string sPassword)
	    {
	        if (string.IsNullOrEmpty(sPassword))
	        {
	            return "";
	        }
	        string sChars = "********************************";
	        return sChars.Substring(0, Math.Min(sPassword.Length, sChars.Length));
	    }

	}
}
