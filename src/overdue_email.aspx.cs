/*
 * Runs a form that emails an overdue notice for one loan. On first load, GetRecordValues follows
 * the loan's catalog and borrower IDs to prefill the title, the library From address and the
 * borrower To address. SendEmail validates the addresses, fills the HTML template's placeholders
 * and sends the mail. On success it writes script that appends a dated note to the opener's loan
 * notes box and closes the window; on failure it shows the error in Msg.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Diagnostics;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    /// <summary>
    /// Summary description for overdue_email.
    /// </summary>
    public class overdue_email : Page
    {
        protected TextBox ToLine = null;
        protected TextBox CcLine;
        protected TextBox BccLine;
        protected TextBox FromLine;
        protected TextBox SubjectLine;
        protected TextBox OverdueItems;
        protected TextBox OverdueComments;
        protected Button SendEmailButton;
        protected Label Msg;

        /// <summary>
        /// Overwritten by each of the three successive queries in GetRecordValues, so it always
        /// holds the latest result set.
        /// </summary>
        private XmlElement xRecSet = null;
        protected RequiredFieldValidator ToValidator;
        protected RequiredFieldValidator Fromvalidator;

        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.SendEmailButton.Click += new EventHandler(this.SendEmail);
            this.Load += new EventHandler(this.Page_Load);
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Keys.CanSearch(LoanTextbase.TextbaseName)) { Response.Redirect("access_denied.aspx"); }

            // Non-plain IDs are turned away here before the ID is concatenated into a textbase
            // query in GetRecordValues.
            if (!Utils.IsPlainID(Request.Params["LoanID"]))
            {
                Response.Redirect("loans_search.aspx");
            }

            // Prefilled only on the first request, so postbacks keep the user's edits.
            if (!IsPostBack)
            {
                GetRecordValues(Request.Params["LoanID"]);
            }

            DataBind();
        }

        private void SendEmail(Object sender, EventArgs e)
        {
            // Collects one message per invalid To, Cc or Bcc address, joined by <br>, so every
            // problem shows at once. The From check returns on its own before this runs.
            string err = "";


            //create the From line
            if (!EmailUtil.ValidateEmailAddress(FromLine.Text))
            {
                Msg.Text = ResUtil.GetString("ErrorText_EmailAddrInvalidFor", FromLine.Text);
                Msg.CssClass = "edit_error";
                return;
            }


            string subject = SubjectLine.Text;

            //just always use this for now.
            string OverdueMessageFile = ResUtil.GetActiveTemplate("OverdueEmailTemplate.htm");

            string To = ToLine.Text;
            string Cc = CcLine.Text;
            string Bcc = BccLine.Text;

            //check email address validity
            if (!EmailUtil.ValidateEmailAddress(To))
            {
                if (err != "")
                {
                    err += "<br>";
                }
                err += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", To);
            }

            // Cc and Bcc are optional and skipped when empty, while To is always checked. Example:
            // To "x", Cc "", Bcc "y" yields the message for x, then <br>, then the message for y.
            if ((Cc != string.Empty) && !EmailUtil.ValidateEmailAddress(Cc))
            {
                if (err != "")
                {
                    err += "<br>";
                }
                err += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", Cc);
            }

            if ((Bcc != string.Empty) && !EmailUtil.ValidateEmailAddress(Bcc))
            {
                if (err != "")
                {
                    err += "<br>";
                }
                err += ResUtil.GetString("ErrorText_EmailAddrInvalidFor", Bcc);
            }

            if (err != "")
            {
                Msg.Text = ResUtil.GetString("ErrorText_EmailSend", "<br/>" + err);
                Msg.CssClass = "edit_error";
                return;
            }


            // Read as Latin-1, so the template file must be saved in that encoding.
            Encoding enc = Encoding.GetEncoding("iso-8859-1");

            var sr = new StreamReader(OverdueMessageFile, enc);
            string strBody = sr.ReadToEnd();

            sr.Close();

            // CRLF becomes <br /> in the comments, address and website, so line breaks survive in
            // the HTML body.
            strBody = strBody.Replace("[Title]", OverdueItems.Text);
            strBody = strBody.Replace("[Overdue Comments]", OverdueComments.Text.Replace("\r\n", "<br />"));

            strBody = strBody.Replace("[LibraryName]", Global.AppConfig.GetValue("LibraryName"));
            strBody = strBody.Replace("[E-mail]", Global.AppConfig.GetValue("LibraryEmail"));
            strBody = strBody.Replace("[Address]", Global.AppConfig.GetValue("Address").Replace("\r\n", "<br />"));
            strBody = strBody.Replace("[Telephone]", Global.AppConfig.GetValue("Telephone"));
            strBody = strBody.Replace("[WebSite]", Global.AppConfig.GetValue("WebSite").Replace("\r\n", "<br />"));

            string status = EmailUtil.SendEmail(To, FromLine.Text, To, subject, strBody, (ArrayList)null, Cc, Bcc);

            // An empty status from SendEmail is treated as success.
            if (status == "")
            {
                //add status note to loan record
                string OverdueNoticeStatusText = ResUtil.GetString("StatusText_EmailOverdueSent",
                    GenieAppConfig.Instance.GetToday());
                // Escaped because the note is placed inside single-quoted JavaScript string
                // literals below.
                OverdueNoticeStatusText = OverdueNoticeStatusText.Replace("'", "\\'");
                string strScript = "";
                strScript += "<script language=javascript>";
                // The notes box is touched only if the opener form and field exist; an empty box
                // gets the note alone, otherwise a newline goes first.
                strScript += " if ((window.opener.EditForm != null) &&";
                strScript += "     (window.opener.EditForm.EditScreenControl1_txtLoanNotes != null)) {";
                strScript += " if (window.opener.EditForm.EditScreenControl1_txtLoanNotes.value == '') {";
                strScript += " window.opener.EditForm.EditScreenControl1_txtLoanNotes.value += '" +
                             OverdueNoticeStatusText + "';}";
                strScript += " else {window.opener.EditForm.EditScreenControl1_txtLoanNotes.value += '\\n" +
                             OverdueNoticeStatusText + "';}}";
                strScript += " window.close();";
                strScript += "</script>";
                Response.Write(strScript);
            }
            else
            {
                Msg.Text = ResUtil.GetString("ErrorText_EmailSend", status);
                Msg.CssClass = "edit_error";
            }
        }

        /// <summary>
        /// Each lookup depends on the one before. If no loan is found, nothing is filled in; a
        /// missing catalog record leaves the title empty but still sets From and To. Any exception
        /// is logged and traced, and the page still renders.
        /// </summary>
        private void GetRecordValues(string RecordID)
        {
            // get catalog data
            CatalogTextbase textbase1 = new CatalogTextbase();

            LoanTextbase lt = new LoanTextbase();
            BorrowerTextbase bt = new BorrowerTextbase();
            string CatID;
            string By;
            string BorrID;

            try
            {
                xRecSet = lt.QueryX("find 'LoanID' = " + RecordID, null, null);

                if (lt.NumRecs(xRecSet) > 0)
                {
                    //also grab the catalogid and borrowerid
                    CatID = lt.GetEntriesStringX("LoanCatID", xRecSet, true);
                    BorrID = lt.GetEntriesStringX("LoanBorrID", xRecSet, true);

                    //get the catalog record data
                    xRecSet = textbase1.QueryX("find CatID = " + CatID, null, null);
                    if (textbase1.NumRecs(xRecSet) > 0)
                    {
                        By = textbase1.GetEntriesStringX("CatSubtitle", xRecSet, false);
                        // Example: title "Atlas" with subtitle "Europe" gives "Atlas: Europe"; an
                        // empty subtitle leaves just "Atlas".
                        if (By != "") By = ": " + By;
                        this.OverdueItems.Text = textbase1.GetEntriesStringX("CatTitle", xRecSet, false) + By;
                    }

                    //get library email
                    FromLine.Text = Global.AppConfig.GetValue("LibraryEmail");

                    //move to the borrower database to get the borrower email
                    xRecSet = bt.QueryX("find BorrID = " + BorrID, null, null);

                    if (bt.NumRecs(xRecSet) > 0)
                    {
                        ToLine.Text = bt.GetEntriesX("BorrEmail", xRecSet);
                    }

                    // Also covers a borrower record that was not found, putting a message text in
                    // the To box.
                    if (ToLine.Text == "")
                    {
                        ToLine.Text = ResUtil.GetString("ErrorText_EmailNoAddr");
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                Trace.Warn(ex.Message);
            }
        }

        protected static string PageTitle
        {
            get { return ResUtil.GetString("PageTitle_OverdueEmail"); }
        }
    }
}
