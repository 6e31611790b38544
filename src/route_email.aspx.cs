/*
 * Builds and sends a routing notice email for one serial record to the borrowers on its route
 * list. On the first request, GetRecordValues looks up the serial by RecordID and fills the title.
 * It finds the table-of-contents image name and, if that file exists on disk, stores the name in
 * session under "ToCImageAttachment" and shows the attach and link options. It then queries the
 * borrowers named in the route list and adds their addresses to To. On the send postback,
 * SendEmail reads that session value back, validates the addresses, fills the HTML template's
 * placeholders, optionally attaches the file or inserts a link, and sends the message. On success
 * it writes script that updates the opening window and closes this one.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;
using System.Xml;
using System.Drawing.Text;

namespace Evdanix.Genie
{
	public class route_email : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox ToLine;
		protected System.Web.UI.WebControls.TextBox CcLine;
		protected System.Web.UI.WebControls.TextBox BccLine;
		protected System.Web.UI.WebControls.TextBox FromLine;
		protected System.Web.UI.WebControls.TextBox SubjectLine;
		protected System.Web.UI.WebControls.TextBox Title;
		protected System.Web.UI.WebControls.TextBox Comments;
		protected System.Web.UI.WebControls.Button SendEmailButton;
		protected System.Web.UI.WebControls.Label Msg;

		protected System.Web.UI.WebControls.CheckBox chkIncludeToC;
		protected System.Web.UI.WebControls.CheckBox chkIncludeImageLink;
		protected System.Web.UI.HtmlControls.HtmlTableRow chkImageLinkRow;
		protected System.Web.UI.HtmlControls.HtmlTableRow chkAttachRow;

		/// <summary>
		/// Image file name for the table of contents. Fields do not survive between requests, so
		/// SendEmail re-reads it from session rather than relying on the value GetRecordValues set.
		/// </summary>
		private string image;
		/// <summary>
		/// Reused for the serial query and then overwritten by the borrower query in
		/// GetRecordValues.
		/// </summary>
		private XmlElement xRecSet;

		protected System.Web.UI.WebControls.RequiredFieldValidator ToValidator;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.RequiredFieldValidator Fromvalidator;
		
		[DebuggerStepThrough]
		private void InitializeComponent()
		{    
			this.SendEmailButton.Click += new System.EventHandler(this.SendEmail);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load and Click handlers are attached
		/// before those events fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		protected static string PageTitle
		{
			get
			{
				return Evdanix.Genie.Utilities.ResUtil.GetString("PageTitle_RoutingEmail");
			}
		}

		/// <summary>
		/// Performs the access and ID checks on every request. Response.Redirect(string) ends the
		/// response, so code after a failed check does not run. DataBind runs on each request so
		/// binding expressions such as PageTitle are evaluated.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			//Redirect to access_denied page if user is not allowed to access Serial records
			if (!Keys.CanSearch(SerialTextbase.TextbaseName))
			{
				Response.Redirect("access_denied.aspx");
			}

			if (!Utils.IsPlainID(Request.Params["RecordID"]))
			{
				Response.Redirect("serials_search.aspx?Type=route");
			}

			// Fields are filled only on the first request, so values the user edited are kept
			// across the send postback.
			if (!IsPostBack)
			{
				GetRecordValues(Request.Params["RecordID"]);
			}
			DataBind();
		}

		/// <summary>
		/// A bad From address returns at once with its own message. Invalid To, Cc and Bcc
		/// addresses are collected into one message first, and nothing is sent while any error
		/// exists.
		/// </summary>
		private void SendEmail(object sender, EventArgs e)
		{
			string errmsg="", subject;
      
			//Get setting for subject line.
			subject = SubjectLine.Text;

			//Get active template
			string template = ResUtil.GetActiveTemplate("RouteEmailTemplate.htm");

			//Validate email addresses
			if(!EmailUtil.ValidateEmailAddress(FromLine.Text))
			{
        Msg.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", FromLine.Text);
				Msg.CssClass = "edit_error";
				return;
			}

			string toAddr = ToLine.Text;
			string ccAddr = CcLine.Text;
			string bccAddr = BccLine.Text;

			// To is checked unconditionally, but Cc and Bcc are checked only when non-empty.
			// Errors are joined with "<br>", so an invalid To and an invalid Bcc give
			// "msgTo<br>msgBcc".
			if(!EmailUtil.ValidateEmailAddress(toAddr))
			{
				if (errmsg != "")
				{
					errmsg += "<br>";
				}
        errmsg += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", toAddr);
			}

			if (ccAddr != string.Empty)
			{
				if(!EmailUtil.ValidateEmailAddress(ccAddr))
				{
					if (errmsg != "")
					{
						errmsg += "<br>";
					}
          errmsg += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", ccAddr);
				}
			}

			if (bccAddr != string.Empty)
			{
				if(!EmailUtil.ValidateEmailAddress(bccAddr))
				{
					if (errmsg != "")
					{
						errmsg += "<br>";
					}
          errmsg += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", bccAddr);
				}
			}

			if(errmsg != "")
			{
        // The leading "<br/>" starts the collected list on a new line after the general send-error
        // text.
        Msg.Text = ResUtil.GetString("ErrorText_EmailSend", "<br/>" + errmsg);
				Msg.CssClass = "edit_error";
				return;
			}

			// Put text block into the template.
			string enc = "iso-8859-1";
			// The template file is read as ISO-8859-1.
			Encoding encoding = Encoding.GetEncoding(enc);
			StreamReader reader = new StreamReader(template, encoding);
			string emailtext = reader.ReadToEnd();
			reader.Close();
			emailtext = emailtext.Replace("[Title]", Title.Text);
			// CRLF pairs become "<br />" so multi-line comments and config values keep their line
			// breaks in the HTML body.
			emailtext = emailtext.Replace("[Comments]", Comments.Text.Replace("\r\n", "<br />"));
			emailtext = emailtext.Replace("[LibraryName]", Global.AppConfig.GetValue("LibraryName"));
			emailtext = emailtext.Replace("[E-mail]", Global.AppConfig.GetValue("LibraryEmail"));
			emailtext = emailtext.Replace("[Address]", Global.AppConfig.GetValue("Address").Replace("\r\n", "<br />"));
			emailtext = emailtext.Replace("[Telephone]", Global.AppConfig.GetValue("Telephone"));
			emailtext = emailtext.Replace("[WebSite]", Global.AppConfig.GetValue("WebSite").Replace("\r\n", "<br />"));

			//Set up for attachments.
			ArrayList files = new ArrayList();
			// Both Checked and Visible must be true. The checkbox is made visible only when
			// GetRecordValues found the image file.
			if (chkIncludeToC.Checked && (chkIncludeToC.Visible))
			{
				//Attachment requested.
				String filePath = this.Request.PhysicalApplicationPath;
				String ImageFolder = GenieAppConfig.Instance.GetValue("ToCImageFolder");
				image = this.Session["ToCImageAttachment"].ToString();
				// Backslashes are added only when missing. For example, "C:\app" + "toc" + "x.gif"
				// becomes "C:\app\toc\x.gif". Existence is checked again here, and if the file is
				// gone the mail is sent without an attachment and no message is shown.
				if (!filePath.EndsWith("\\")){filePath = filePath + "\\";}
				filePath = filePath + ImageFolder;
				if (!filePath.EndsWith("\\")){filePath = filePath + "\\";}
				filePath = filePath + image;
				if (System.IO.File.Exists(filePath))
				{files.Add(filePath);}
			}

			//Prepare image tag.
			if (chkIncludeImageLink.Checked && (chkIncludeImageLink.Visible))
			{
				//Link requested.
				String filePath = GenieAppConfig.Instance.GetWebApplicationHostUrl();
				String ImageFolder = GenieAppConfig.Instance.GetValue("ToCImageFolder");
				filePath = filePath + Request.ApplicationPath;
				image = this.Session["ToCImageAttachment"].ToString();					
				if (!filePath.EndsWith("/")){filePath = filePath + "/";}
				filePath = filePath + ImageFolder;
				if (!filePath.EndsWith("/")){filePath = filePath + "/";}
				filePath = filePath + image;
				emailtext = emailtext.Replace("[TocImageLink]", "<p><a href=\"" + filePath+ "\">" + ResUtil.GetString("LinkText_ViewToC") + "</a></p>");
			}
			else
			{
				// The placeholder is removed when no link is wanted, so the raw token does not
				// appear in the sent mail.
				emailtext = emailtext.Replace("[TocImageLink]", "");
			}

			string resultMsg = EmailUtil.SendEmail(toAddr, FromLine.Text, toAddr, subject, emailtext, files, ccAddr, bccAddr);

			// An empty result string is treated as success. Any other text is shown as the send
			// error.
			if (resultMsg == "")
			{
        // Single quotes are escaped because Msg.Text is embedded in a single-quoted JavaScript
        // string below.
        Msg.Text = ResUtil.GetString("StatusText_EmailSent").Replace("'", @"\'");
				Msg.CssClass = "edit_success";
				//Clear message on openers form, if it's open
				string s = "";
				// The script clears the opener's route-date box if it holds a value, copies the
				// status text into the opener's label, and closes this window. The null checks let
				// it run when the opener page lacks those controls.
				s = s + "<script language=javascript>";
				s = s + "  var dateBox=window.opener.document.getElementById('EditScreenControl1_txtSerDateToRoute');";
				s = s + "  var msgBox=window.opener.document.getElementById('EditScreenControl1_UpdateLabel');";
				s = s + "  if (dateBox != null) {";
				s = s + "     if (dateBox.value != '') {";
				s = s + "       dateBox.value = '';}}";
				s = s + "   if (msgBox != null) {";
				s = s + "     msgBox.innerText = '" + Msg.Text + "';}";
				s = s + " window.close();";
				s = s + "</script>";
				Response.Write(s);
			}
			else
			{
        Msg.Text = ResUtil.GetString("ErrorText_EmailSend", resultMsg);
				Msg.CssClass = "edit_error";
			}     
		}

		private void GetRecordValues(string RecordID)
		{
			SerialTextbase oSerials = new SerialTextbase();
			BorrowerTextbase oBorrowers = new BorrowerTextbase();
			try
			{
				// RecordID reaches this point only after Page_Load's IsPlainID check.
				xRecSet = oSerials.QueryX("find 'SerID' = " + RecordID, null, null);
				if (oSerials.NumRecs(xRecSet) > 0)
				{
					Title.Text = oSerials.GetEntriesX("SerTitle", xRecSet);
					string ToCID = oSerials.GetEntriesX("SerToCID", xRecSet);
					TocTextbase oToC = new TocTextbase();
					image = oToC.GetNameByID(ToCID);
					// An empty name means no image, so the attach and link controls stay as
					// declared in the markup.
					if (image.CompareTo("") != 0)
					{
						//Validate that file exists before saving
						String filePath = this.Request.PhysicalApplicationPath;
						String ImageFolder = GenieAppConfig.Instance.GetValue("ToCImageFolder");
						if (!filePath.EndsWith("\\")){filePath = filePath + "\\";}
						filePath = filePath + ImageFolder;
						if (!filePath.EndsWith("\\")){filePath = filePath + "\\";}
						filePath = filePath + image;
						if (System.IO.File.Exists(filePath))
						{
							//Set the session variable so it can be attached later...
							this.Session["ToCImageAttachment"] = image;
							chkIncludeImageLink.Visible = true;
							chkIncludeImageLink.Checked = true;
							chkIncludeToC.Visible = true;
							// The link option is on by default and the attachment option is off.
							chkIncludeToC.Checked = false;
							chkAttachRow.Visible = true;
							chkImageLinkRow.Visible = true;
						}
					}

					//Get list of borrowers on route, extract E-mail addresses and add to ToLine
					string route = oSerials.GetEntriesStringX("SerRouteList", xRecSet);
					// Turns the semicolon-separated route list into a single find. For example,
					// "Ann;Bob" becomes "find 'Name' = Ann / =Bob", where Name is the field name
					// returned by AltName.
					route = "find '" + Global.AppConfig.AltName(BorrowerTextbase.TextbaseName, "BorrName") + "' = " + route.Replace(";", " / =");
					xRecSet = oBorrowers.QueryX(route, null, null);
					if (oBorrowers.NumRecs(xRecSet) > 0)
					{
						// Addresses are appended to whatever To already holds.
						ToLine.Text += oBorrowers.GetEntriesStringX("BorrEmail", xRecSet);
					}
				}
			}
			catch(Exception ex)
			{
				Utils.LogErrors(ex);
				Trace.Warn(ex.Message);
			}
			//Check for un-set To-line
			if (ToLine.Text == "")
			{
					ToLine.Text = ResUtil.GetString("ErrorText_EmailNoAddr");
			}
			// This is set after the try block, so From gets the library address even when the
			// lookup failed.
			FromLine.Text= Global.AppConfig.GetValue( "LibraryEmail");
		}
	}
}
