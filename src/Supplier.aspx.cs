/*
 * Serves the add, edit, duplicate and delete screen for one record of the supplier textbase, with
 * the UI built by an EditScreenControl. Page_Load checks edit rights and reads the cached result
 * set from session to find where the record sits. It then configures the screen, attaches this
 * page's command handlers to the control's events and decides which buttons show. On first load it
 * either copies values from a duplicated record or loads the record and snapshots its values. The
 * handlers change the textbase and usually redirect back here with query-string flags that
 * Page_Load turns into status messages. The session keys "TextbaseData", "CurrentValues",
 * "DuplicateData", "ImageName" and "DocumentName" carry state between requests.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;


    namespace Evdanix.Genie
    {
        /// <summary>
        /// Code-behind for the supplier edit screen; every handler relies on fields that Page_Load
        /// sets earlier in the same request.
        /// </summary>
        public class Supplier_Edit : System.Web.UI.Page
        {
            #region vars ---------------

            /// <summary>
            /// Shared by all requests; the id field, focus field, history text and default report
            /// and search pages are all derived from this textbase name.
            /// </summary>
            static readonly string textbaseName = SupplierTextbase.TextbaseName;  // Genie textbase

            /// <summary>
            /// This is set to the value of the textbase's unique value field
            /// </summary>
            static string idField = Utils.GetTextbaseID(textbaseName);
            /// <summary>
            /// This is the field which will get cursor focus, if no field has an error. It should be an empty string if
            ///  it's non-existent or no focus should be set for any particular field (typically the Record Identifier field)
            /// </summary>
            static readonly string thisFocusField = SupplierTextbase.UserSuppName;

            /// <summary>
            /// Label used both in the breadcrumb entries and in the PageTitle resource.
            /// </summary>
            private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);

            // Following vars may be ok for all Genie textbases

            /// <summary>
            /// This var is set to the value of the unique value field
            /// </summary>
            private string thisID = "";

            /// <summary>
            /// A new instance is created in each Page_Load, so handlers that write records work on
            /// a textbase built for the current request.
            /// </summary>
            SupplierTextbase thisTextbase;

            /// <summary>
            /// Relative URL used by every redirect back to this screen; query-string flags such as
            /// RecordID, Duplicate, StartPage and FullDisplay are appended to it.
            /// </summary>
            private string editPage = "supplier_edit.aspx";

            /// <summary>
            /// Fallback target for breadcrumbs and for the redirect after a delete when session
            /// holds no last-result URL.
            /// </summary>
            private string reportPage = Utils.GetDefaultReportPage(textbaseName);
            /// <summary>
            /// Target of the search breadcrumb and of the redirect after deleting the last
            /// remaining record.
            /// </summary>
            private string searchPage = Utils.GetDefaultSearchPage(textbaseName);
            /// <summary>
            /// Name of the EditScreen element this EditScreen uses for specifying its UI
            /// </summary>
            private string editScreen = "supplier_edit";

            /// <summary>
            /// Set from GetOffset when a RecordID is given; Page_Load and Delete_Command treat a
            /// negative value as "not in the cached result set", which hides next/previous
            /// navigation.
            /// </summary>
            private int nRecordOffset = -1; // Used to indicate the offset within the current Record XmlDocument for the current record

            /// <summary>
            /// Assigned from the markup; Page_Load wires its command events and drives all field,
            /// button and message handling through it.
            /// </summary>
            protected EditScreenControl EditScreenControl1;
            /// <summary>
            /// Header text comes from the ScreenTips_EditHeader resource.
            /// </summary>
            protected System.Web.UI.WebControls.Label EditTipsHead;
            /// <summary>
            /// Starts from a resource, but the screen's TipContent replaces it when the tip
            /// location is "left".
            /// </summary>
            protected System.Web.UI.WebControls.Label EditTipsBody;
            /// <summary>
            /// Result set held in Session["TextbaseData"]; its "Record" table gives the row order
            /// that next and previous navigation walk.
            /// </summary>
            protected DataSet TextbaseData;
            /// <summary>
            /// Row count of the cached "Record" table, left at 0 when session holds no data set;
            /// Delete_Command may overwrite it with the last result's TotalRecords.
            /// </summary>
            private int nRecordCount;

            /// <summary>
            /// True only when the query string has Duplicate=true; it selects RestoreRecord instead
            /// of GetRecordValues on first load.
            /// </summary>
            private bool isDuplicate = false;
            /// <summary>
            /// True whenever RecordID is missing or fails IsPlainID, which also covers duplicates,
            /// because the duplicate URL carries no RecordID.
            /// </summary>
            private bool isNewRecord = false;

            /// <summary>
            /// the values for text boxes, list boxes and combo boxes
            /// </summary>
            private Hashtable currentValueCollection;
            #endregion std vars ---------------

            #region Overridden Methods ---------------

            /// <summary>
            /// Hooks Page_Load to the Load event; without this call none of the page logic would
            /// run.
            /// </summary>
            [System.Diagnostics.DebuggerStepThrough()]
            private void InitializeComponent()
            {
                this.Load += new System.EventHandler(this.Page_Load);
            }

            /// <summary>
            /// InitializeComponent must run before base.OnInit so the Load handler is attached
            /// before the lifecycle reaches Load.
            /// </summary>
            protected override void OnInit(EventArgs e)
            {
                //
                // CODEGEN: This call is required by the ASP.NET Web Form Designer.
                //
                InitializeComponent();
                // Lets the base Page complete its own initialization after the handler is
                // attached.
                base.OnInit(e);
            }
            #endregion

            /// <summary>
            /// Builds HyperLinks based on landing page defaults
            /// </summary>
            private void ConstructHyperlinks()
            {
                // Without a breadcrumb control the method does nothing.
                BreadCrumbs x = EditScreenControl1.BreadCrumbControl;
                if (x == null)
                    return;

                // The trail is reset before any links are added, so each request builds it from
                // scratch.
                x.Reset();

                // A blank new record (no id and not a duplicate) gets no breadcrumb section at
                // all.
                if ((thisID == "") && (isDuplicate == false))
                {
                    EditScreenControl1.ShowBreadCrumbSection(false);
                    return;
                }

                // Without StartPage the trail is a single link back to a blank edit page. With
                // StartPage it is rebuilt as search, then results, then an optional full display.
                if (Request.Params["StartPage"] == null)
                {
                    x.AddLink("BreadCrumb_AddNew", historyLinkText, false, "~/../" + editPage);
                }
                else
                {
                    // Each built URL starts with the same "~/../" prefix as the add-new link.
                    string iSearchPage = "~/../" + searchPage;

                    // When a query screen name exists, RestoreQuery=1 is appended so the search
                    // page can reopen that query screen.
                    string qsn = Utils.GetQueryScreenName(textbaseName);
                    if (qsn != null)
                        iSearchPage += "?QueryScreen=" + qsn + "&RestoreQuery=1";

                    // Add Search link
                    x.AddLink("BreadCrumb_Search", historyLinkText, true, iSearchPage);

                    // Add Search Result link
                    string lastResult = Utils.GetURLFromSession("LastResult");
                    // If session has no last-result URL, a summary report request (AC=DO_SUMMARY)
                    // is used instead.
                    if (lastResult == "")
                        lastResult = "~/../" + reportPage + "?AC=DO_SUMMARY";
                    x.AddLink("BreadCrumb_SearchResults", lastResult);

                    // Add full display entry
                    if (Request.Params["FullDisplay"] == "true")
                    {
                        // The full-display link is added only when the request carries
                        // FullDisplay=true, and it falls back to a detail report URL the same way.
                        string fullDisplay = Utils.GetURLFromSession("FullRecord");

                        if (fullDisplay == "")
                        {
                            fullDisplay = "~/../" + reportPage + "?AC=DO_DETAIL";

                        }
                        x.AddLink("BreadCrumb_FullDisplay", fullDisplay);
                    }
                }

                // The last crumb is a plain label, naming the screen as an edit or a duplicate.
                if (!isDuplicate)
                    x.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record");
                else
                {
                    x.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
                }
            }

            /// <summary>
            /// Passes the new and duplicate flags to the control so it can set up the upload links
            /// for the screen's mode.
            /// </summary>
            private void SetupFileUploadControls()
            {
                EditScreenControl1.SetupFileUploadControls(isNewRecord, isDuplicate);
            }

            /// <summary>
            /// Looks up RecID's position in the cached data set; callers treat a negative result as
            /// not found.
            /// </summary>
            protected int GetOffset(string RecID)
            {
                return Utils.GetOffset(RecID, textbaseName, TextbaseData);
            }

            /// <summary>
            /// Moves to the next row of the cached result set by redirecting to that row's
            /// RecordID. The offset was recomputed from the current RecordID in this request's
            /// Page_Load. Example: if the current record is row 2 of 5, the redirect goes to row
            /// 3's id. Page_Load disables this button on the last row.
            /// </summary>
            private void NextRecord_Command(Object sender,
              CommandEventArgs e)
            {  //Monitor event

                if (nRecordCount >= 0)
                {
                    nRecordOffset = nRecordOffset + 1;
                    string id = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                    string url = editPage + "?RecordID=" + id;

                    // StartPage is passed on so the next screen keeps its search and results
                    // breadcrumbs.
                    if (Request.Params["StartPage"] != null)
                        url += "&StartPage=" + Request.Params["StartPage"];
                    Response.Redirect(url);
                }
            }

            /// <summary>
            /// Mirror of NextRecord_Command: it steps one row back and redirects. Page_Load
            /// disables the button on row 0, so the offset does not go below zero from the UI.
            /// </summary>
            private void PrevRecord_Command(Object sender,
              CommandEventArgs e)
            {  //Monitor event

                if (nRecordCount > 0)
                {
                    nRecordOffset--;
                    string id = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                    string url = editPage + "?RecordID=" + id;

                    if (Request.Params["StartPage"] != null)
                        url += "&StartPage=" + Request.Params["StartPage"];
                    Response.Redirect(url);
                }
            }

            /// <summary>
            /// Duplicate the data fields that were collected previous to the create new command
            /// </summary>
            private void RestoreRecord()
            {
                // Holds the field collection that Duplicate_Command stored from the source screen.
                // When it is null, for example after the session is lost, the screen keeps its
                // default values.
                Hashtable formFields = (Hashtable)Session["DuplicateData"];
                if (formFields != null)
                {
                    Hashtable editFields = EditScreenControl1.FieldCollection;
                    foreach (object oKey in editFields.Keys)
                    {
                        EditFieldInterface eScreen = (EditFieldInterface)editFields[oKey];

                        // The id field, fields flagged ClearOnDuplicate, and fields with no stored
                        // entry under their UserName are left as they are on the new screen.
                        if ((eScreen.AppName != idField) &&
                            (eScreen.ClearOnDuplicate == false) &&
                            (formFields[eScreen.UserName] != null))
                        {
                            // Only the Text value is copied; the stored entry is read as an
                            // EditFieldInterface, just like the live field.
                            eScreen.Text = ((EditFieldInterface)formFields[eScreen.UserName]).Text;
                        }
                    }
                    // set ImageUploadControl and DocUploadControl if relevant
                    if (EditScreenControl1.ImageUpload != null && Session["ImageName"] != null && Session["ImageName"].ToString() != "")
                        EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
                    // The file links are restored from the names that Duplicate_Command put in
                    // session, and only when those names are non-empty.
                    if (EditScreenControl1.DocumentUpload != null && Session["DocumentName"] != null && Session["DocumentName"].ToString() != "")
                        EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
                }
            }
            /// <summary>
            /// Loads the record named by thisID into the screen and records the upload file names
            /// in session. It does nothing for a new record.
            /// </summary>
            private void GetRecordValues()
            {
                if (thisID == "")
                    return;

                Hashtable fields = EditScreenControl1.FieldCollection;

                // One slot per field key, plus one for each upload control present. Example: 10
                // fields with both an image and a document control gives 12 names.
                string[] aFields = new string[fields.Count + (EditScreenControl1.ImageUpload != null ? 1 : 0) + (EditScreenControl1.DocumentUpload != null ? 1 : 0)];
                int nCount = 0;
                foreach (object fkey in fields.Keys)
                    aFields[nCount++] = fkey.ToString();
                // get the app names for imageUploadControl and docUploadControl
                if (EditScreenControl1.ImageUpload != null)
                    aFields[nCount++] = EditScreenControl1.ImageUpload.UserFieldName;
                // The document name takes the final slot, so nCount is not advanced after it.
                if (EditScreenControl1.DocumentUpload != null)
                    aFields[nCount] = EditScreenControl1.DocumentUpload.UserFieldName;

                // Any exception during the query or while filling fields is logged and shown as a
                // load error with the exception message.
                try
                {

                    //Create a query string
                    XmlElement oResults = thisTextbase.QueryX("find " + idField + " = " + thisID, aFields, null);
                    // Only exactly one match fills the screen; zero matches and more than one
                    // match each produce their own error text.
                    int n = thisTextbase.NumRecs(oResults);

                    if (n == 1)
                    {
                        // Each field's Text is read from the result by its AppName.
                        foreach (object fkey in fields.Keys)
                        {
                            EditFieldInterface fDef = (EditFieldInterface)fields[fkey];
                            fDef.Text = thisTextbase.GetEntriesX(fDef.AppName, oResults);
                        }
                        // handle imagUpload field
                        if (EditScreenControl1.ImageUpload != null)
                            EditScreenControl1.ImageUpload.RecordID = thisID;
                        // The upload controls get the record id so uploads can be tied to this
                        // record.
                        if (EditScreenControl1.DocumentUpload != null)
                            EditScreenControl1.DocumentUpload.RecordID = thisID;

                        if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
                        {
                            EditScreenControl1.ImageUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.ImageUpload.FieldName, oResults);
                            // The file name is kept in session so postbacks and duplicates can
                            // restore the link text.
                            Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                        }
                        if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
                        {
                            EditScreenControl1.DocumentUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.DocumentUpload.FieldName, oResults);
                            Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
                        }
                    }
                    else
                    {
                        // The message joins the general load error with a case-specific line that
                        // embeds the HTML-encoded id.
                        string sMsg = ResUtil.GetString("ErrorText_RecordLoad") + "<br />";

                        string sRes;
                        if (n == 0)
                            sRes = "ErrorText_RecordIdNone";
                        else
                            sRes = "ErrorText_RecordIdMultiple";

                        sMsg += ResUtil.GetString(sRes, HttpUtility.HtmlEncode(thisID));

                        EditScreenControl1.UpdateMessage(sMsg, EditScreenControl.MessageType.error);
                    }
                }
                catch (Exception err)
                {
                    // The error is logged first, then shown on the screen with the exception
                    // message appended.
                    Utils.LogErrors(err);

                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                }
            }

            /// <summary>
            /// Handles both the "save" command for an existing record and any other command name as
            /// an add. Save writes only fields whose text differs from the snapshot taken on first
            /// load, then calls Update. Add writes every field except the id, adds the upload
            /// fields, calls AddSingle and redirects to the new record.
            /// </summary>
            private void AddSave_Command(Object sender,
              CommandEventArgs e)
            {  //Monitor event
                // Base text for errors, used both for textbase errors and for caught exceptions.
                string sMsg = ResUtil.GetString("ErrorText_RecordSave");

                ArrayList updatedFields = new ArrayList();

                // Clears any message from an earlier action before validation or saving can post a
                // new one.
                EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

                // first validate the required fields
                if (!EditScreenControl1.ValidateRequiredFields())
                {
                    return;
                }

                try
                {
                    //Create a query string
                    thisTextbase.ClearDocument();
                    if (thisID != "")
                        thisTextbase.CreateRecord(thisID);
                    else
                        thisTextbase.CreateRecord();

                    Hashtable fields = EditScreenControl1.FieldCollection;
                    foreach (object fkey in fields.Keys)
                    {
                        EditFieldInterface fDef = (EditFieldInterface)fields[fkey];

                        if (e.CommandName == "save")
                        {
                            // A field is written only when the snapshot has an entry for it and
                            // the text changed. Example: snapshot "Acme", text "Acme Ltd", so it
                            // is written and remembered in updatedFields; identical text is
                            // skipped.
                            if ((currentValueCollection[fDef.UserName] != null) && (currentValueCollection[fDef.UserName].ToString() != fDef.Text))
                            {
                                // For SuppName each CRLF pair becomes a space. Example:
                                // "Acme\r\nLtd" is written as "Acme Ltd". A lone "\n" is left as
                                // it is.
                                if (fDef.AppName == "SuppName")
                                {
                                    updatedFields.Add(fDef.UserName);
                                    thisTextbase.PutEntriesX(fDef.AppName, fDef.Text.Replace("\r\n", " "));
                                }
                                else if (fDef.AppName != idField)
                                {
                                    updatedFields.Add(fDef.UserName);
                                    thisTextbase.PutEntriesX(fDef.AppName, fDef.Text);
                                }
                            }
                        }
                        else
                        {
                            // The add path writes every field, including empty ones, with the same
                            // SuppName line-break handling.
                            if (fDef.AppName == "SuppName")
                                thisTextbase.PutEntriesX(fDef.AppName, fDef.Text.Replace("\r\n", " "));
                            else if (fDef.AppName != idField)
                                thisTextbase.PutEntriesX(fDef.AppName, fDef.Text);
                            // Persistable text boxes store their value in a cookie on add.
                            // Page_Load calls AssignPersistentDataToUI only for a blank new
                            // record.
                            if (fDef.NeedPersists && fDef.IsTextBox)
                                Utils.SetPersistsCookie(fDef.AppName, fDef.Text);
                        }

                    }
                    // Only a save commits with Update; the add path commits through AddSingle
                    // below.
                    if (e.CommandName == "save")
                        thisTextbase.Update();
                    else
                    {
                        // set the fields for the record associated with the image
                        // if the new image is different from the original
                        if (EditScreenControl1.ImageUpload != null && currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null)
                        {
                            // The image name is written only on a new or duplicated record and
                            // only when the snapshot has an entry under the image's UserFieldName.
                            if (isDuplicate || isNewRecord)
                            {
                                updatedFields.Add(EditScreenControl1.ImageUpload.UserFieldName);
                                thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                            }
                        }
                        // set the fields for the record associated with the image
                        // if the new image is different from the original
                        if (EditScreenControl1.DocumentUpload != null && currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null)
                        {
                            // The document key is recorded in updatedFields whenever the snapshot
                            // has it, but the field is written only on a new or duplicated record.
                            updatedFields.Add(EditScreenControl1.DocumentUpload.UserFieldName);
                            if (isDuplicate || isNewRecord)
                            {
                                thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                            }
                        }
                        // A non-empty id means the add worked. The redirect then ends this
                        // request, so the message code after it in the try block does not run for
                        // a successful add.
                        string newRecID = thisTextbase.AddSingle();

                        if (newRecID != "")
                        {
                            // bAddedSuccessfully=true makes Page_Load show the added message and
                            // hide next/previous navigation for this record.
                            string url = editPage + "?RecordID=" + newRecID + "&bAddedSuccessfully=true";

                            if (Request.Params["StartPage"] != null)
                                url += "&StartPage=" + Request.Params["StartPage"];
                            if (Request.Params["FullDisplay"] == "true")
                                url += "&FullDisplay=true";

                            // StartPage and FullDisplay are carried over so the breadcrumb trail
                            // survives the add.
                            Response.Redirect(url);
                        }
                    }
                    // Check to see if any errors occurred
                    string strErrorMsg = thisTextbase.GetErrors(sMsg, true);

                    if (strErrorMsg != "")
                    {
                        EditScreenControl1.UpdateMessage(strErrorMsg, EditScreenControl.MessageType.error);
                    }
                    else
                    {
                        // After a successful save the snapshot is updated in place for each
                        // written field, so a second save compares against the values just stored.
                        if (e.CommandName == "save")
                        {
                            // update the currentValues collection with the updated fields we just saved
                            foreach (string uv in updatedFields)
                            {
                                EditFieldInterface f = EditScreenControl1.GetFieldInterface(uv);
                                currentValueCollection[f.UserName] = f.Text;
                            }
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);
                        }
                        else
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
                    }
                }
                catch (Exception err)
                {
                    Utils.LogErrors(err);

                    EditScreenControl1.UpdateMessage(sMsg + "<br />" + err.Message, EditScreenControl.MessageType.error);
                }

            }

            /// <summary>
            /// Redirecting with no RecordID gives a blank add screen, and Page_Load clears the
            /// session upload and duplicate keys on that first load.
            /// </summary>
            private void New_Command(Object sender,
              CommandEventArgs e)
            {  //Monitor event
                Response.Redirect(editPage);
            }

            /// <summary>
            /// Stores the live field collection in session and redirects with Duplicate=true. On
            /// that request Page_Load sees no RecordID, treats the screen as new, and calls
            /// RestoreRecord to copy the values.
            /// </summary>
            private void Duplicate_Command(object sender,
             CommandEventArgs e)
            {
                Session["DuplicateData"] = EditScreenControl1.FieldCollection;
                string url = editPage + "?Duplicate=true";

                if (Request.Params["StartPage"] != null)
                    url += "&StartPage=" + Request.Params["StartPage"];
                if (Request.Params["FullDisplay"] == "true")
                    url += "&FullDisplay=true";
                // Upload file names are put in session so RestoreRecord can show them on the
                // duplicate screen.
                if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
                    Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
                    Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
                //View Genie output record
                Response.Redirect(url);
            }

            /// <summary>
            /// Deletes the current record, then chooses where to go next: a blank edit page, the
            /// last result list, or the search page.
            /// </summary>
            private void Delete_Command(Object sender,
              CommandEventArgs e)
            {  //Monitor event
                // CheckActive here always returns false, so it never blocks a delete.
                if (CheckActive())
                    return;

                // The delete uses the same "find id = value" query that GetRecordValues loads
                // with, and counts success only when DeleteX returns exactly 1.
                string[] aFields = { idField };
                string query = "find " + idField + " = " + thisID;

                try
                {
                    int nRC = thisTextbase.DeleteX(query, aFields);

                    if (nRC == 1)
                    {
                        // A record that was just added, with no search context, returns to a blank
                        // edit page with the deleted message.
                        if (Request.Params["bAddedSuccessfully"] == "true" &&
                            Request.Params["StartPage"] == null)
                        {
                            Response.Redirect(editPage + "?bDeletedSuccessfully=true");
                        }
                        else
                        {
                            // Otherwise the row is marked deleted in the cached data set, and the
                            // set is stored back so the result list and navigation no longer show
                            // it.
                            int recOffset = GetOffset(thisID);
                            if (recOffset >= 0)
                            {
                                TextbaseData.Tables["Record"].Rows[recOffset].Delete();
                                Session["TextbaseData"] = TextbaseData;
                            }
                            // A numeric TotalRecords from the last result replaces the row count.
                            // A non-numeric value makes int.Parse throw, which is reported as a
                            // delete error.
                            string lastCount = Utils.GetParamValue("LastResult", "TotalRecords");

                            if (lastCount != "")
                                nRecordCount = int.Parse(lastCount);

                            // More than one record before the delete returns to the result list,
                            // or to a fresh query when no last-result URL exists. One or fewer
                            // goes back to the search page. Example: TotalRecords "5" leads to
                            // results; "1" leads to search.
                            if (nRecordCount > 1)
                            {
                                string result = Utils.GetURLFromSession("LastResult");
                                if (result != "")
                                    Response.Redirect(result);
                                else
                                    Response.Redirect(reportPage + "?AC=QBE_QUERY");
                            }
                            else
                            {
                                // When a query screen name exists it is added so the search page
                                // opens that screen.
                                string srcpageURL = searchPage;
                                string qsn = Utils.GetQueryScreenName(textbaseName);
                                if (qsn != null)
                                    srcpageURL = srcpageURL + "?QueryScreen=" + qsn;
                                Response.Redirect(srcpageURL);
                            }
                        }
                    }
                    else
                    {
                        // When DeleteX does not return exactly 1, only a non-empty error text from
                        // the textbase is shown; otherwise the screen stays unchanged.
                        string strErrorMsg = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));

                        if (strErrorMsg != "")
                        {
                            EditScreenControl1.UpdateMessage(strErrorMsg, EditScreenControl.MessageType.error);
                        }
                    }
                }
                catch (Exception err)
                {
                    // Exceptions are logged and shown with the delete error text and the exception
                    // message.
                    Utils.LogErrors(err);

                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                }
            }

            /// <summary>
            /// Guard checked before deleting; it currently returns false, which allows every
            /// delete.
            /// </summary>
            private bool CheckActive()
            {
                return false;
            }

            #region Events
            /// <summary>
            /// Handles both remove links, told apart by the sender's ID. For an existing record the
            /// stored file field is cleared and saved at once. For a new or duplicate record no
            /// stored record exists yet, so only the screen and session are cleared.
            /// </summary>
            protected void RemoveImage_Command(object sender, CommandEventArgs e)
            {
                try
                {
                    LinkButton control = (LinkButton)sender;

                    if (!isDuplicate && !isNewRecord)
                    {
                        thisTextbase.CreateRecord(thisID);
                        // Any sender ID other than "imageremove" clears the document field in the
                        // textbase.
                        if (control.ID == "imageremove")
                            thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
                        else
                            thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");

                        // Update commits only the cleared field, because CreateRecord started a
                        // fresh record with just the id.
                        thisTextbase.Update();
                        // Check to see if any errors occurred
                        string tmpMsg = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));

                        if (tmpMsg != "")
                        {
                            EditScreenControl1.UpdateMessage(tmpMsg, EditScreenControl.MessageType.error);
                        }
                    }
                    // Clearing the session name stops the postback branch of Page_Load from
                    // putting the old file name back. The link is hidden and the upload link gets
                    // its new-file text.
                    if (control.ID == "imageremove")
                    {
                        Session["ImageName"] = null;
                        EditScreenControl1.ImageUpload.FileLink.Text = "";
                        EditScreenControl1.ImageUpload.FileLink.Visible = false;
                        EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
                        EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                    }
                    else if (control.ID == "documentremove")
                    {
                        Session["DocumentName"] = null;
                        EditScreenControl1.DocumentUpload.FileLink.Text = "";
                        EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                        EditScreenControl1.DocumentUpload.RemoveLink.Visible = false;
                        EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                    }
                }
                catch (Exception err)
                {
                    // The save error text is reused for failures here.
                    Utils.LogErrors(err);

                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                }
            }

            #endregion

            /// <summary>
            /// Title formatted from the PageTitle_AddEdit resource with the history label; it is
            /// read when the DataBind call at the end of Page_Load runs.
            /// </summary>
            protected string PageTitle
            {
                get
                {
                    string resource = "PageTitle_AddEdit";
                    return ResUtil.GetString(resource, historyLinkText);
                }
            }

            /// <summary>
            /// Sets up state in a fixed order: rights, cached data, id and flags, textbase, screen,
            /// event handlers, buttons, values, messages, focus, breadcrumbs and uploads. Later
            /// steps read the flags set by earlier ones.
            /// </summary>
            private void Page_Load(object sender, System.EventArgs e)
            {
                // Users without edit rights for the textbase are sent to the access-denied page.
                if (!Evdanix.Genie.Utilities.Keys.CanEdit(SupplierTextbase.TextbaseName))
                {
                    Response.Redirect("access_denied.aspx");
                }

                // The cached result set may be missing; nRecordCount then stays 0 and navigation
                // depends only on the offset.
                TextbaseData = (DataSet)Session["TextbaseData"];
                if (TextbaseData != null)
                    nRecordCount = TextbaseData.Tables["Record"].Rows.Count;

                EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
                EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

                // Only an id accepted by IsPlainID is used. Otherwise the page acts as a new
                // record, even if a RecordID was supplied.
                if (Utils.IsPlainID(Request.Params["RecordID"]))
                {
                    thisID = Request.Params["RecordID"];
                    // The offset comes from the id's position in the cached set, so next and
                    // previous work from the current record.
                    nRecordOffset = GetOffset(thisID);

                }
                else
                    isNewRecord = true;

                // Get the isDuplicate flag from the request/url
                if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true")
                    isDuplicate = true;

                // Created before SetScreenData so that both loading and the command handlers have
                // a textbase to work with.
                thisTextbase = new SupplierTextbase();//Initialize Genie Textbase
                try
                {
                    // On failure the control is hidden and the error is written out. Returning
                    // here also skips the handler wiring, so no command can run.
                    EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Keys.CanDelete(SupplierTextbase.TextbaseName), true);
                }
                catch (Exception err)
                {
                    Utils.LogErrors(err);
                    EditScreenControl1.Visible = false;
                    Response.Write(Utils.FormatErrorDisplay(err.Message));
                    return;
                }
                // A tip placed on the left replaces the default tip body with the screen's own tip
                // text.
                if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
                {
                    EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
                }

                // Handlers are attached on every request, since each request builds a new page
                // instance.
                EditScreenControl1.OnRemoveImage += new CommandEventHandler(this.RemoveImage_Command);
                EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(this.AddSave_Command);
                EditScreenControl1.OnNewButtonClick += new CommandEventHandler(this.New_Command);
                EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(this.Delete_Command);
                EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(this.NextRecord_Command);
                EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(this.PrevRecord_Command);
                EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(this.Duplicate_Command);

                // An existing record shows delete, new, save and duplicate and hides add.
                if (thisID != "")
                {
                    EditScreenControl1.ShowButtonAndParentCell("add", false);
                    EditScreenControl1.ShowButtonAndParentCell("delete", true);
                    EditScreenControl1.ShowButtonAndParentCell("new", true);
                    EditScreenControl1.ShowButtonAndParentCell("save", true);
                    EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                    // Only show Next/Prev record navigation if we're editing a record (not adding a new one)
                    if ((Request.Params["bAddedSuccessfully"] != "true") && (nRecordOffset >= 0))
                    {
                        EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
                        EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
                        if (nRecordOffset == 0)
                            EditScreenControl1.EnableButton("prevrecord", false);
                        if (nRecordOffset == nRecordCount - 1)
                            EditScreenControl1.EnableButton("nextrecord", false);
                    }
                    else
                    {
                        EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                        EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                    }
                }
                else
                {
                    // A new or duplicate screen shows only the add button.
                    EditScreenControl1.ShowButtonAndParentCell("add", true);
                    EditScreenControl1.ShowButtonAndParentCell("delete", false);
                    EditScreenControl1.ShowButtonAndParentCell("new", false);
                    EditScreenControl1.ShowButtonAndParentCell("save", false);
                    EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                }

                // First-load work either copies values for a duplicate or loads the record and
                // snapshots it; postbacks only restore state from session.
                if (!IsPostBack)
                {
                    if (isDuplicate)
                    {

                        // A duplicate keeps the session keys that Duplicate_Command set and takes
                        // no snapshot here.
                        RestoreRecord();
                    }
                    else
                    {
                        // Stale session keys from earlier use of the screen are cleared before the
                        // record is loaded.
                        Session["DocumentName"] = null;
                        Session["ImageName"] = null;
                        Session["DuplicateData"] = null;
                        GetRecordValues();
                        // get current collection of values
                        // these values are used later to determine which fields to update for each save operation
                        currentValueCollection = EditScreenControl1.CollectCurrentValues();
                        // Upload file names join the snapshot under their UserFieldName, which is
                        // the key AddSave_Command checks for upload fields.
                        if (EditScreenControl1.ImageUpload != null)
                            currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                        if (EditScreenControl1.DocumentUpload != null)
                            currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                        // Saved so later postbacks and AddSave_Command can compare against the
                        // values shown on first load.
                        Session["CurrentValues"] = currentValueCollection;
                    }
                    // assign persistent cookies last so they don't overwrite already loaded ones
                    if (!isDuplicate && thisID == "")
                        EditScreenControl1.AssignPersistentDataToUI();
                }
                else
                {
                    // restore the currentValues collection
                    currentValueCollection = (Hashtable)Session["CurrentValues"];
                    // On postback the link texts are restored from session, so a removed file
                    // (session set to null) stays cleared.
                    if (EditScreenControl1.ImageUpload != null && Session["ImageName"] != null)
                        EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
                    if (EditScreenControl1.DocumentUpload != null && Session["DocumentName"] != null)
                        EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
                }

                // Check to see if the record was just successfully added to the database, if so display a message to that effect
                if (Request.Params["bAddedSuccessfully"] == "true")
                {
                    // Flags set by redirects after add and delete are turned into success messages
                    // here.
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
                }

                // Check to see if the record was just successfully deleted from the database, if so display a message to that effect
                if (Request.Params["bDeletedSuccessfully"] == "true")
                {
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordDeleted"), EditScreenControl.MessageType.success);
                }

                // Focus goes to the focus field when the screen defines it.
                Evdanix.Genie.Utilities.EditFieldInterface fi = EditScreenControl1.GetFieldInterface(thisFocusField);
                if (fi != null)
                    SetFocus(fi.UIControl);

                // Breadcrumbs and upload setup run after the id and the duplicate and new flags
                // are final.
                ConstructHyperlinks();
                SetupFileUploadControls();
                // url for file upload pages
                // only set on the first load, since the url is too long when it comes through in the form on a full postback
                if (!IsPostBack)
                {
                    // Each upload control present gets its URL set; SetupFileUploadControls has
                    // already run just above.
                    if (EditScreenControl1.ImageUpload != null)
                        EditScreenControl1.ImageUpload.SetUploadURL();
                    if (EditScreenControl1.DocumentUpload != null)
                        EditScreenControl1.DocumentUpload.SetUploadURL();
                }
                // Evaluates the page's binding expressions, including PageTitle, after all state
                // is in place.
                this.DataBind();
            }

        }
    }
