/*
 * Serves an administrator-only search form for key records and turns its posted fields into a
 * query for the report page. Page_Load turns away users outside the Administrators role, fills
 * labels and buttons with localized text, and wires two browse buttons to open a lookup window for
 * group and user names. On submit, SubmitButton_ServerClick walks the posted fields in order,
 * pairs each QI value with the QB operator and QF field name seen before it, and redirects to
 * key_report.aspx with the assembled query.
 */
namespace Evdanix.Genie {
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;

	public class key_search : System.Web.UI.Page {
		protected System.Web.UI.HtmlControls.HtmlForm qbe_form;
		protected System.Web.UI.HtmlControls.HtmlInputHidden TN;
		protected System.Web.UI.HtmlControls.HtmlInputHidden QF0;
		protected System.Web.UI.HtmlControls.HtmlInputHidden QF1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden QF2;
		protected System.Web.UI.HtmlControls.HtmlInputHidden QF3;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.HtmlControls.HtmlSelect QI1;
		protected System.Web.UI.HtmlControls.HtmlInputButton IndexButtonGroup;
		protected System.Web.UI.HtmlControls.HtmlInputButton IndexButtonUser;
		protected System.Web.UI.HtmlControls.HtmlInputButton SubmitButton;
		protected System.Web.UI.HtmlControls.HtmlInputButton ResetButton;
		protected System.Web.UI.WebControls.Panel leftpanel;
		protected System.Web.UI.WebControls.Label lblPageHeader;
		protected NavbarUserControl NavbarUserControl1;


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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.SubmitButton.ServerClick += new System.EventHandler(this.SubmitButton_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e) {
			// Response.Redirect with one argument ends the response, so the setup below runs only
			// for members of the role.
			if(!User.IsInRole("Administrators")) {
				Response.Redirect("access_denied.aspx");
			}

			// The click script is built here, but myRootDirectory and OpenerName are left outside
			// the quoted literal, so the browser supplies their values when the button is clicked.
			IndexButtonGroup.Attributes.Add ("onclick", "NewWindow('/EvdanixBrowse/Index_browse.aspx?TN=GenieKey&ID=" + Utilities.Keys.GetKeyTbPassword() + "&XC=" + Utilities.Keys.WppDll() + "&QF=KeyGroupName&QFS=KeyGroupName|KeyUserGroup&QI=2&MF=" + Utilities.ResUtil.GetCultureMsgFile(true) + Utilities.ResUtil.GetCultureParamBrowse() +"&IdxType=1&Root='+myRootDirectory+'&Opener='+OpenerName,'','500','300','center','front')");

			IndexButtonUser.Attributes.Add("onclick", "NewWindow('/EvdanixBrowse/Index_browse.aspx?TN=GenieKey&ID=" + Utilities.Keys.GetKeyTbPassword() + "&XC=" + Utilities.Keys.WppDll() + "&QF=KeyUserName&QFS=KeyUserName&QI=3&MF=" + Utilities.ResUtil.GetCultureMsgFile(true) + Utilities.ResUtil.GetCultureParamBrowse() + "&IdxType=1&Root='+myRootDirectory+'&Opener='+OpenerName,'','500','300','center','front')");

			lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + Utilities.ResUtil.GetString("LinkText_KeySearch");
			
			IndexButtonGroup.Value = Utilities.ResUtil.GetString("ButtonText_Browse");
			IndexButtonUser.Value = Utilities.ResUtil.GetString("ButtonText_Browse");
			SubmitButton.Value = Utilities.ResUtil.GetString("ButtonText_SubmitQuery");
			ResetButton.Value = Utilities.ResUtil.GetString("ButtonText_Reset");
			// Only the display text of QI1's first option is localized; its submitted value comes
			// from the markup.
			QI1.Items[0].Text = LabelAny;
			DataBind();
		}

		protected static string PageTitle {
			get { return Utilities.ResUtil.GetString("PageTitle_KeySearch"); }
		}

		protected static string LabelAny {
			get { return Utilities.ResUtil.GetString("LabelText_LoginTypeAny"); }
		}
		protected static string LabelRole {
			get { return Utilities.ResUtil.GetString("HeaderText_Role"); }
		}
		/// <summary>
		/// ToLower() uses the current culture, matching the culture-specific resource text.
		/// </summary>
		protected static string LabelRoleLC {
			get { return Utilities.ResUtil.GetString("HeaderText_Role").ToLower(); }
		}
		protected static string LabelGroup {
			get { return Utilities.ResUtil.GetString("HeaderText_Group"); }
		}
		protected static string LabelGroupLC {
			get { return Utilities.ResUtil.GetString("HeaderText_Group").ToLower(); }
		}
		protected static string LabelUser {
			get { return Utilities.ResUtil.GetString("HeaderText_User"); }
		}
		protected static string LabelUserLC {
			get { return Utilities.ResUtil.GetString("HeaderText_User").ToLower(); }
		}

		private void SubmitButton_ServerClick(object sender, System.EventArgs e) {
			string QryMark = "";
			string FieldOp = "";
			string FieldName = "";
			string KeyType = "";
			NameValueCollection formData = Request.Form;
			// The loop relies on fields arriving in form order: a QI value uses whichever QB and
			// QF were read most recently. Keys with other prefixes are ignored.
			foreach (string key in formData)
			{
				if (key.StartsWith("QB"))
				{
					FieldOp = HttpContext.Current.Server.UrlEncode(formData[key]);
				}
				else if (key.StartsWith("QF"))
				{
					// Pipes become slashes before encoding, so "KeyGroupName|KeyUserGroup" is sent
					// as "KeyGroupName%2fKeyUserGroup".
					FieldName = HttpContext.Current.Server.UrlEncode(formData[key].Replace("|", "/"));
				}
				else if (key.StartsWith("QI"))
				{
					string val = HttpContext.Current.Server.UrlEncode(formData[key]).Trim();
					// KeyType is taken even when the value is empty, so the Type parameter may be
					// blank.
					if (FieldName == "KeyType") {
						KeyType = val;
					}

					// Empty inputs add no clause. The first clause starts with "find ", and each
					// later one is joined by the preceding operator.
					if (val != "") {
						if (QryMark == "") {
							QryMark = "find ";
						} else {
							QryMark = QryMark + " " + FieldOp + " ";
						}
						QryMark = QryMark + FieldName;
						// A leading "=" gives an exact match: "=bob" under KeyUserName yields
						// "KeyUserName=bob", while "bob" yields "KeyUserName CT bob".
						if (formData[key].Trim().StartsWith("=")) {
							QryMark = QryMark + "=" + HttpContext.Current.Server.UrlEncode(formData[key].Trim().Substring(1));
						} else {
							QryMark = QryMark + " CT " + val;
						}
					}
				}
			}
			Response.Redirect("key_report.aspx?AC=QBE_QUERY&QY=" + QryMark + "&Type=" + KeyType);
		}
	}
}
