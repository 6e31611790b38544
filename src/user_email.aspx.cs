/*
 * Popup page that sends an email on behalf of the signed-in borrower. On first load it fills To
 * from the LibraryEmail setting and From with the borrower's address, which it looks up in the
 * borrower textbase by BorrID. On the Send click it checks the From address and each
 * semicolon-separated To address, then sends the message. On success it writes a script that
 * closes the window; on failure it shows the mail error in Msg.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
    public class user_email : System.Web.UI.Page
    {
        protected TextBox ToLine;
        protected TextBox FromLine;
        protected TextBox SubjectLine;
        protected TextBox Message;
        protected Button SendEmailButton;
        protected Label Msg;
        protected RequiredFieldValidator ToValidator;
        protected RequiredFieldValidator FromValidator;
        protected Label Label1;

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.SendEmailButton.Click += new EventHandler(this.SendEmail);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The borrower comes from Keys.GetCurrentBorrID, not from the BorrID query parameter
            // that the opening page puts in the popup URL.
            string borrID = Keys.GetCurrentBorrID();

            // Load email components
            if (!IsPostBack)
            {
                // The addresses are filled only on the first request. On the Send postback the
                // user's edits to To and From are kept.
                string userEmail = GetBorrowerEmail(borrID);  
                string libraryEmail = Global.AppConfig.GetValue("LibraryEmail"); 

                ToLine.Text = libraryEmail;
                FromLine.Text = userEmail; 
            }

            this.DataBind();
        }

        /// <summary>
        /// Runs a find query on the BorrID field that returns name and email, and gives back the
        /// email entry as a string.
        /// </summary>
        private static string GetBorrowerEmail(string borrID)
        {
            string[] fieldsToReturn = new string[]{ BorrowerTextbase.UserBorrName, BorrowerTextbase.UserBorrEmail }; 
            BorrowerTextbase borTextbase = new BorrowerTextbase();
            // Single quotes are removed so the ID cannot end the quoted literal in the find query;
            // for example, ab'c becomes abc. A null ID passes through unchanged.
            if (borrID != null)
                borrID = borrID.Replace("'", "");
            XmlElement elem = borTextbase.QueryX("find 'BorrID' = '" + 
				                                        borrID + "'",
				                                        fieldsToReturn,
				                                        null);
			
            return borTextbase.GetEntriesStringX(BorrowerTextbase.UserBorrEmail, elem, true);
        }

        /// <summary>
        /// SendEmail - sends email making sure it has valid email addr(s) and then displays
        /// a message letting user know it's OK to close the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendEmail(Object sender, EventArgs e)
        {
            DataBind();

            string fromLine = FromLine.Text.Trim();
            // From must be one valid address.
            if (!EmailUtil.ValidateEmailAddress(fromLine))
            {
                Msg.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", fromLine);
                Msg.CssClass = "edit_error";
                return;
            }

            string toLine = ToLine.Text.Trim();
            // An empty To box skips the check entirely. Otherwise To is split on ';' without
            // trimming, so "a;b" checks "a" and "b", "a; b" checks " b", and a trailing ';' adds
            // an empty piece. The first invalid piece stops the send and is named in the message.
            if (toLine != String.Empty)
            {
                string[] emailAddresses = toLine.Split(';');

                foreach (string em in emailAddresses)
                {
                    if (!EmailUtil.ValidateEmailAddress(em))
                    {
                        Msg.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", em);
                        Msg.CssClass = "edit_error";
                        return;
                    }
                }
            }

            // An empty return string means the send succeeded. Any other text is the error that is
            // shown to the user.
            string sErrMsg = EmailUtil.SendEmail(toLine, fromLine, toLine, SubjectLine.Text, Message.Text, null); 
            if (sErrMsg == "")
            {
                Msg.Text = ResUtil.GetString("StatusText_EmailSent");
                Msg.CssClass = "edit_success";

                // Close Popup after email sent message appears
                string strScript = "<script language=javascript>";
                strScript += " window.close();";
                strScript += "</script>";
                Response.Write(strScript);
            }
            else
            {         
                Msg.Text = ResUtil.GetString("ErrorText_EmailSend", sErrMsg);
                Msg.CssClass = "edit_error";
            }
        }
        #endregion

        #region Property Accessors
        protected static string PageTitle
        {
            get { return ResUtil.GetString("PageTitle_UserEmail"); }
        }
        #endregion
    }
}
