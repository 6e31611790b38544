namespace Evdanix.Genie
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml;
    using System.Xml.XPath;
    using ComponentArt.Web.UI;
    using Evdanix.Genie.Components;
    using Evdanix.Genie.Utilities;

    /// <summary>
    /// Add, save, delete, duplicate and next/previous navigation for one borrower record. The
    /// request parameters RecordID, Duplicate, StartPage, FullDisplay, bAddedSuccessfully and
    /// bDeletedSuccessfully choose which of these modes is shown.
    /// </summary>
    public class Borrower_Edit : System.Web.UI.Page
    {
        private static readonly String textbaseName = BorrowerTextbase.TextbaseName;
        private String historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private static readonly String idField = Utils.GetTextbaseID(textbaseName);
        private static readonly String thisFocusField = BorrowerTextbase.UserBorrNumber;
        private static readonly String thisPage = "borrower_edit.aspx";
        private static String editPage = Utils.GetDefaultEditPage(textbaseName);
        private static String reportPage = Utils.GetDefaultReportPage(textbaseName);
        private static String searchPage = Utils.GetDefaultSearchPage(textbaseName);
        private static String editScreen = "borrower_edit";

        private BorrowerTextbase thisTextbase;
        protected EditScreenControl EditScreenControl1;
        protected System.Web.UI.WebControls.Label EditTipsHead;
        protected System.Web.UI.WebControls.Label EditTipsBody;
		protected System.Data.DataSet TextbaseData;

        /// <summary>
        /// A value of -1 means the record is not in the cached result set, or is new. Page_Load
        /// hides the next/previous buttons whenever this stays negative.
        /// </summary>
        private int nRecordOffset = -1;
        private int nRecordCount;
        private String thisID = "";
        private String thisName = "";
        private bool isDuplicate = false;
        private bool isNewRecord = false;
        /// <summary>
        /// Field values as first loaded, keyed by user field name. The table is kept in
        /// Session["CurrentValues"] between postbacks so that a save writes only the fields that
        /// differ from it.
        /// </summary>
        private Hashtable currentValueCollection;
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
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Main functions for the Edit. <p />The function follows this sequence - </p>
        /// <list type="number">
        /// <item>Check for permission to edit the textbase. If fine, proceed, else redirect to Access Denied. </item>
        /// <item>Check if there is a valid RecordId in the request. If so, load the record, else create a new blank form. </item>
        /// <item>Construct the object model of the fields on the screen.</item>
        /// <item>Construct navigation links based on available textbase data.</item>
        /// <item>Create object collections for uploads files.</item>
        /// </list>
        /// <para>
        /// The function has provisions for navigation (next and previous) based on available textbase
        /// data; if it is available it is loaded into the page. The value needed for navigation is 
        /// the string of records that were selected by the user in the Report screen.
        /// </para>
        /// <para>
        /// The function uses screen layout and editable fields from the XML document compiled from 
        /// configuration data.<see cref="EditScreenControl"/> <see cref="Evdanix.Genie.Utilities.GenieFieldMaps"/> 
        /// </para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, System.EventArgs e)
        {
			// Response.Redirect ends the response by default, so nothing below runs for a user
			// without edit rights.
			if (!Keys.CanEdit(textbaseName)) { Response.Redirect("access_denied.aspx"); }
            //  Get text data being shown for navigation
            TextbaseData = (DataSet)Session["TextbaseData"];
            if (TextbaseData != null)
            {
                // Without a cached result set the count stays 0 and the offset stays -1, so
                // navigation is never shown.
                nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
            }
            // load screen tips
            EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
            EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

            // Only a value accepted by Utils.IsPlainID is kept in thisID. That value is later
            // placed directly into the find and delete query text. Any other value opens a blank
            // new record.
            if (Utils.IsPlainID(Request.Params["RecordID"]))
            {
                thisID = Request.Params["RecordID"];
                nRecordOffset = GetOffset(thisID);
            }
            else // new blank record
            {
                isNewRecord = true;
            }
            // Only the exact text "true" turns on duplicate mode.
            if ((Request.Params["Duplicate"] != null) && (Request.Params["Duplicate"] == "true"))
            {
                isDuplicate = true;
            }
            thisTextbase = new BorrowerTextbase();
            // SetScreenData must run before anything reads ScreenInfo, FieldCollection or the
            // upload controls.
            try
            {
                EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Keys.CanDelete(textbaseName), true);
            }  //  Setting Screen can throw an exception, e.g. GenieFieldMaps may not be available
            catch (Exception err)
            {
                // On failure the page shows only the error and returns before any command handler
                // is attached, so no button can act.
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(err.Message));
                Utils.LogErrors(err);
                return;
            }

            if (EditScreenControl1.ScreenInfo.TipInfo != null)
            {
                if (EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
                {
                    EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
                }
            }
            // can't override the remove link handlers in the HTML, so do it here.
            EditScreenControl1.OnRemoveImage += new CommandEventHandler(RemoveImage_Command);
            // assign the page's command handlers to the EditScreenControl events
            EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(AddSave_Command);
            EditScreenControl1.OnNewButtonClick += new CommandEventHandler(New_Command);
            EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(Delete_Command);
            EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(NextRecord_Command);
            EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(PrevRecord_Command);
            EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(Duplicate_Command);

            // A new record offers only Add. Every other action needs an existing ID.
            if (thisID == "") // new blank record
            {
                EditScreenControl1.ShowButtonAndParentCell("add", true);
                EditScreenControl1.ShowButtonAndParentCell("delete", false);
                EditScreenControl1.ShowButtonAndParentCell("new", false);
                EditScreenControl1.ShowButtonAndParentCell("save", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
            }
            else // exiting record
            {
                EditScreenControl1.ShowButtonAndParentCell("add", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", true);
                EditScreenControl1.ShowButtonAndParentCell("new", true);
                EditScreenControl1.ShowButtonAndParentCell("save", true);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                // Navigation appears only when the record sits in the cached result set, and not
                // right after an add. For example, with 5 cached rows, offset 0 disables Previous
                // and offset 4 disables Next.
                if ((Request.Params["bAddedSuccessfully"] != "true") && nRecordOffset >= 0)
                {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
                    if (nRecordOffset == 0) { EditScreenControl1.EnableButton("prevrecord", false); }
                    if (nRecordOffset == (nRecordCount - 1)) { EditScreenControl1.EnableButton("nextrecord", false); }
                }
                else
                {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                }
            }
            if (!IsPostBack)
            {   // restore data saved from a duplicate record request, else do a regular record load.
                if (isDuplicate)
                {
                    // assign the labels provided by user
                    RestoreRecord();
                }
                else
                {
                    // Clear upload names and duplicate data left by an earlier record.
                    // GetRecordValues then refills the upload names from the stored record.
                    Session["DocumentName"] = null;
                    Session["ImageName"] = null;
                    Session["DuplicateData"] = null; 
                    GetRecordValues();
                    // save the current values for comparison during save to identify changed routes.
                    currentValueCollection = EditScreenControl1.CollectCurrentValues();
                    if (EditScreenControl1.ImageUpload != null)
                    {
                        currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                    }
                    if (EditScreenControl1.DocumentUpload != null)
                    {
                        currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                    }
                    Session["CurrentValues"] = currentValueCollection;
                }
                // Values remembered in persistent cookies prefill only a truly blank form, never a
                // duplicate.
                if (!isDuplicate && thisID == "")  
                {
                    // if this is a blank record, retain some persistent field data provided earlier by user. 
                    EditScreenControl1.AssignPersistentDataToUI();  
                }
            }
            else
            {
                // Postbacks compare against the snapshot from the first load, not against what the
                // textbase holds now.
                currentValueCollection = (Hashtable)Session["CurrentValues"];
            }
            // This flag is set by the redirect that follows a successful add.
            if (Request.Params["bAddedSuccessfully"] == "true")
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
            }
            if (Request.Params["bDeletedSuccessfully"] == "true")
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordDeleted"), EditScreenControl.MessageType.success);
            }
            // set the focus
            EditFieldInterface thisInterface = EditScreenControl1.GetFieldInterface(thisFocusField);
            if (thisInterface != null)
            {
                SetFocus(thisInterface.UIControl);
            }

            // Breadcrumbs and upload controls rely on thisID, isNewRecord and isDuplicate being
            // settled above. Upload URLs are set only on the first load.
            ConstructHyperlinks();
            SetupFileUploadControls();
            if ((!IsPostBack) && EditScreenControl1.ImageUpload != null)
            {
                EditScreenControl1.ImageUpload.SetUploadURL();
            }
            if ((!IsPostBack) && EditScreenControl1.DocumentUpload != null)
            {
                EditScreenControl1.DocumentUpload.SetUploadURL();
            }
			// Evaluates the data-binding expressions on the page.
			DataBind();
		}  /* Page_Load */
        #endregion
        /// <summary>
        /// New records get no trail. Without StartPage the trail is a single link back to a blank
        /// add page. Otherwise it runs search, results, optional full display, then this record.
        /// </summary>
        private void ConstructHyperlinks()
        {
            BreadCrumbs breadCrumbs = EditScreenControl1.BreadCrumbControl;
            // The breadcrumb control may be absent.
            if (breadCrumbs == null) { return; }	// user has probably no rights
            breadCrumbs.Reset();
            if (thisID == "" && !isDuplicate)	// new record
            {
                EditScreenControl1.ShowBreadCrumbSection(false);
                return;
            }
            else if (Request.Params["StartPage"] == null)  //  cannot have a Crumbtrail
            {
                breadCrumbs.AddLink("BreadCrumb_AddNew", historyLinkText, false,
                    "~/../" + thisPage);
            }
            else
            {
                String searchPath = "~/../" + searchPage;
                // When a query screen is configured, the search link asks that screen to restore
                // the last query.
                if (Utils.GetQueryScreenName(textbaseName) != null)
                    searchPath = searchPath + "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";

                breadCrumbs.AddLink("BreadCrumb_Search", historyLinkText, true, searchPath);
                String viewPath = Utils.GetURLFromSession("LastResult");
                // An empty string means no results URL was stored, so the trail falls back to the
                // summary report.
                if (viewPath == "")
                    viewPath = "~/../" + reportPage + "?AC=DO_SUMMARY";
                breadCrumbs.AddLink("BreadCrumb_SearchResults", viewPath);
                if (Request.Params["FullDisplay"] == "true")
                {
                    String fullPath = Utils.GetURLFromSession("FullRecord");
                    if (fullPath == "")
                    {
                        fullPath = "~/../" + reportPage + "?AC=DO_DETAIL";
                    }
                    breadCrumbs.AddLink("BreadCrumb_FullDisplay", fullPath);
                }
            }	// end else edit
            
            // A duplicate has no record ID yet, so its label carries none.
            if (!isDuplicate)
                breadCrumbs.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record", Request.Params["RecordID"]);
            else
                breadCrumbs.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
        }

        private void SetupFileUploadControls()
        {
            EditScreenControl1.SetupFileUploadControls(isNewRecord, isDuplicate);
        }
        /// <summary>
        /// Get the data corresponding to the splay screen fields from the textbase. 
        /// Put it into the editscreen fields.
        /// <p />
        /// For uploaded file data, first attempt the textbase value, if that is etmpty retain 
        /// value in the session variable.
        /// </summary>
        private void GetRecordValues()
        {
            // A new record has nothing to load.
            if (thisID == "")
                return;
            Hashtable fieldCollection = EditScreenControl1.FieldCollection;
            // One slot for each screen field plus one for each upload control. For example, 6
            // fields with both uploads give 8 field names to fetch.
            int AdditionalUploadfieldCount = fieldCollection.Count;
            if (EditScreenControl1.ImageUpload != null)
                AdditionalUploadfieldCount++;
            if (EditScreenControl1.DocumentUpload != null)
                AdditionalUploadfieldCount++;

            String[] vars = new String[AdditionalUploadfieldCount];
            int i = 0;
            foreach (Object o in fieldCollection.Keys)
            {
                vars[i++] = o.ToString();
            }
            if (EditScreenControl1.ImageUpload != null)
                vars[i++] = EditScreenControl1.ImageUpload.UserFieldName;

            if (EditScreenControl1.DocumentUpload != null)
                vars[i] = EditScreenControl1.DocumentUpload.UserFieldName;

            try
            {
                XmlElement Results = thisTextbase.QueryX("find " + idField + " = " + thisID, vars, null);

                int nRecs = thisTextbase.NumRecs(Results);
                // The ID must match exactly one record. Zero and several matches get separate
                // messages, and the ID is HTML-encoded before it is shown.
                if (nRecs == 1)
                {
                    // Hashtable key is the Xpath. Value is the control.
                    foreach (Object Key in fieldCollection.Keys)
                    {
                        EditFieldInterface thisInterface = (EditFieldInterface)fieldCollection[Key];
                        thisInterface.Text = thisTextbase.GetEntriesX(thisInterface.AppName, Results);
                    }
                    if (EditScreenControl1.ImageUpload != null)
                    {
                        EditScreenControl1.ImageUpload.RecordID = thisID;
                    }
                    if (EditScreenControl1.DocumentUpload != null)
                    {
                        EditScreenControl1.DocumentUpload.RecordID = thisID;
                    }
                    if ((EditScreenControl1.ImageUpload != null) && (EditScreenControl1.ImageUpload.FileLink != null))
                    {
                        EditScreenControl1.ImageUpload.FileLink.Text =
                            thisTextbase.GetEntriesX(EditScreenControl1.ImageUpload.FieldName, Results);
                        // Seed the session upload names from the stored record so that a later
                        // duplicate can carry them over.
                        Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                    }
                    if ((EditScreenControl1.DocumentUpload != null) && (EditScreenControl1.DocumentUpload.FileLink != null))
                    {
                       EditScreenControl1.DocumentUpload.FileLink.Text =
                            thisTextbase.GetEntriesX(EditScreenControl1.DocumentUpload.FieldName, Results);
                        Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
                    }
                }
                else
                {
                    String sErrMsg = ResUtil.GetString("ErrorText_RecordLoad") + "<br />";
                    String sDisplayErr;
                    if (nRecs == 0)
                        sDisplayErr = "ErrorText_RecordIdNone";
                    else
                        sDisplayErr = "ErrorText_RecordIdMultiple";
                    sErrMsg = sErrMsg + ResUtil.GetString(sDisplayErr, HttpUtility.HtmlEncode(thisID));
                    EditScreenControl1.UpdateMessage(sErrMsg, EditScreenControl.MessageType.error);
                }
            }
            catch (Exception err)
            {
                // On a load failure the fields keep whatever was already set, and the error is
                // shown and logged.
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                Utils.LogErrors(err);
            }   
        }
        /// <summary>
        /// Restore a record that had been previously stored in a Session variable. 
        /// This is used for duplicate records that are created. Only those screen fields <br />
        /// are duplicated for which the Clear On Duplicate flag in the screen layout is not set.
        /// </summary>
        private void RestoreRecord()
        {

            // This holds the field collection stored by Duplicate_Command. If it is missing, the
            // form stays blank.
            Hashtable duplicateRecord = (Hashtable)Session["DuplicateData"];
            if (duplicateRecord != null)
            {
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                foreach (Object Key in fieldCollection.Keys)
                {
                    EditFieldInterface thisInterface = (EditFieldInterface)fieldCollection[Key];
                    // The ID field is never copied, nor is any field flagged ClearOnDuplicate.
                    if ((thisInterface.AppName != idField) && !thisInterface.ClearOnDuplicate)
                    {
                        if (duplicateRecord[thisInterface.UserName] != null)
                        {
                            thisInterface.Text = ((EditFieldInterface)duplicateRecord[thisInterface.UserName]).Text;
                        }
                    }
                }
                if (EditScreenControl1.ImageUpload != null)
                {
                    // Upload names come from the session values written by Duplicate_Command. An
                    // empty name leaves the link unchanged.
                    if (Session["ImageName"] != null && Session["ImageName"].ToString() != "")
                    {
                        EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
                    }
                }
                if (EditScreenControl1.DocumentUpload != null)
                {
                    if (Session["DocumentName"] != null && Session["DocumentName"].ToString() != "")
                    {
                        EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Return the record offset of the record on the current page in the search results 
        /// </summary>
        /// <param name="RecID"></param>
        /// <returns></returns>
        protected int GetOffset(String RecID)
        {
            // Callers treat a negative result as "not in the cached result set".
            return Utils.GetOffset(RecID, textbaseName, TextbaseData);
        }
        /// <summary>
        /// Event handler. Get the next record from the search results. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NextRecord_Command(Object sender, CommandEventArgs e)
        {
            if (nRecordCount >= 0)
            {
                // The row is read by the offset computed in Page_Load, so this relies on the
                // cached result set being unchanged since then. Next is disabled on the last row.
                nRecordOffset++;
                String recID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                String sURL = editPage + "?RecordID=" + recID;
                sURL = sURL + Utils.AddParams("StartPage");
                // StartPage is carried forward so the trail back to the search survives
                // navigation.
                Response.Redirect(sURL);
            }
        }
        /// <summary>
        /// Event handler. Get the previous record from the search results.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrevRecord_Command(Object sender, CommandEventArgs e)
        {
            if (nRecordCount > 0)
            {
                // Previous is disabled on row 0, so the decrement does not go below zero.
                nRecordOffset--;
                String recID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                String sURL = editPage + "?RecordID=" + recID;
                sURL = sURL + Utils.AddParams("StartPage");
                Response.Redirect(sURL);
            }
        }
        /// <summary>
        /// Event handler for Save (from an existing record) or Add (for a new record). Check the screen fields for blanks if \n
        /// any are required. This is not processed by the browser since the save button is actually a regular link button. <br />
        /// 
        /// If this is an existing record, update only the route list and if needed the circulation status in the serials textbase. <br />
        /// This is done before updating the record with possy new data.<br />
        /// If this is a new record, add it to the textbase.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddSave_Command(Object sender, CommandEventArgs e)
        {
            String sErrMsg = ResUtil.GetString("ErrorText_RecordSave");

            ArrayList changes = new ArrayList();

            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none); // Clear any previous messages
            // Required fields are checked on the server, because the save button is a plain link
            // button. On failure the control has already set the message.
            if (!EditScreenControl1.ValidateRequiredFields())
            {   // blank required fields found
                return;
            }
            String oldRoute = "";
            String newRoute = "";
            try
            {
                // Clearing first stops entries from an earlier call leaking into this record.
                // Passing the ID targets the existing record, and omitting it starts a new one.
                thisTextbase.ClearDocument();
                if (thisID != "")
                    thisTextbase.CreateRecord(thisID);
                else
                    thisTextbase.CreateRecord();
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                foreach (Object Key in fieldCollection.Keys)
                {
                    EditFieldInterface thisInterface = (EditFieldInterface)fieldCollection[Key];
                    // The ID field is never written from the form.
                    if (thisInterface.AppName != idField)
                    {
                        if ((e.CommandName == "save"))
                        {
                            // On save, a field missing from the snapshot is never written.
                            // Unchanged fields are skipped as well.
                            if ((currentValueCollection[thisInterface.UserName] != null) &&
                                currentValueCollection[thisInterface.UserName].ToString() != (thisInterface.Text))
                            {
                                // Serial route lists are keyed by borrower name, so the old and
                                // new names are kept to rename the route after a successful
                                // update.
                                if (thisInterface.UserName == BorrowerTextbase.UserBorrName)
                                {
                                    oldRoute = currentValueCollection[thisInterface.UserName].ToString();
                                    newRoute = thisInterface.Text;
                                }

                                changes.Add(thisInterface.UserName);
                                thisTextbase.PutEntriesX(thisInterface.AppName, thisInterface.Text);
                            }
                        }
                        else
                        {
                            // On add, every field is written. Flagged text boxes also remember
                            // their value in a persistent cookie, which later prefills blank
                            // forms.
                            thisTextbase.PutEntriesX(thisInterface.AppName, thisInterface.Text);
                            // store control's value in a persistent cookie
                            if (thisInterface.NeedPersists && thisInterface.IsTextBox)
                            {
                                Utils.SetPersistsCookie(thisInterface.AppName, thisInterface.Text);
                            }
                        }
                    }
                }
                if (e.CommandName == "save")  // existing record
                {
                    thisTextbase.Update();
                }
                else  // new record 
                {
                    // Upload file names are written only on add, and only when the snapshot holds
                    // a key for that upload.
                    if ((EditScreenControl1.ImageUpload != null) && (currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null))
                    {
                        if (isDuplicate || isNewRecord)
                        {
                            changes.Add(EditScreenControl1.ImageUpload.UserFieldName);
                            thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                        }
                    }
                    if ((EditScreenControl1.DocumentUpload != null) && (currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null))
                    {
                        changes.Add(EditScreenControl1.DocumentUpload.UserFieldName);
                        if (isDuplicate || isNewRecord)
                        {
                            thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                        }
                    }
                    // A non-empty ID means the add succeeded. The redirect reloads that record
                    // with a success message and hidden navigation. An empty ID falls through to
                    // the error report.
                    String newID = thisTextbase.AddSingle();
                    if (newID != "")
                    {
                        String returnPath = thisPage + "?RecordID=" + newID + "&bAddedSuccessfully=true";
                        returnPath = returnPath + Utils.AddParams("StartPage", "FullDisplay");
                        Response.Redirect(returnPath);
                    }
                }
                // Textbase errors are collected after the update or add, before any success
                // message is shown.
                String sErrors = thisTextbase.GetErrors(sErrMsg, true);
                if (sErrors != "")
                {
                    EditScreenControl1.UpdateMessage(sErrors, EditScreenControl.MessageType.error);
                }
                else if (e.CommandName == "save")
                {
                    // The route list is renamed only when the update raised no errors and both the
                    // old and new names are non-empty.
                    if (oldRoute != "" && newRoute != "")
                    {
                        SerialTextbase serialTextbase = new SerialTextbase();
                        serialTextbase.UpdateRouteList(oldRoute, newRoute);
                    }
                    // Refresh the snapshot so that the next save compares against the values just
                    // stored.
                    foreach (String UserName in  changes)
                    {
                        EditFieldInterface thisInterface = EditScreenControl1.GetFieldInterface(UserName);
                        currentValueCollection[thisInterface.UserName] = thisInterface.Text;
                    }
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);
                }
                else
                {
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
                }
            }
            catch (Exception err)
            {
                EditScreenControl1.UpdateMessage(sErrMsg + "<br />" + err.Message, EditScreenControl.MessageType.error);
                Utils.LogErrors(err);
            }
        }
        private void New_Command(Object sender, CommandEventArgs e)
        {
            // With no parameters the page opens as a blank new record.
            Response.Redirect(thisPage);
        }
        private void Duplicate_Command(Object sender, CommandEventArgs e)
        {
            // The control objects are stored, not copies of their text. RestoreRecord reads .Text
            // from them on the redirected request.
            Session["DuplicateData"] = EditScreenControl1.FieldCollection;
            String sURL = thisPage + "?Duplicate=true";
            sURL = sURL + Utils.AddParams("StartPage", "FullDisplay");
            if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
            {
                Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
            }
            if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
            {
                Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
            }
            // The redirected request has no RecordID, so it is treated as new, while
            // Duplicate=true restores the stored values.
            Response.Redirect(sURL);
        }
        /// <summary>
        /// Event handler. Check for active loans if deleting an existing borrower. <br />
        /// Get the borrower name before deleting the record so its serial can be adjusted.
        /// Check if the record was a direct record from search results or picked from the report. <br />
        /// In the former case, attempt to get a newer number of search results count in case there was a previous deletion 
        /// or addition otherwise the current active number which is too high by 1. <br />
        /// Get the next number and return it to the report screen after fixing the query number. If the last number from results was ambiguous, <br />
        /// use the query string to get the search page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Command(Object sender, CommandEventArgs e)
        {
            // Deletion stops when the borrower has active loans or the loan check itself fails.
            if (CheckActive()) { return; }
			// The name must be read before the record is gone, because the serial route list is
			// removed by name.
			EditFieldInterface borrNameField = (EditFieldInterface)EditScreenControl1.FieldCollection[BorrowerTextbase.UserBorrName];
            if (borrNameField != null)
			    thisName = borrNameField.Text;
			String[] vars = new String[] { idField };
			String sQuery = "find " + idField + " = " + thisID;
			try
			{
                int nDeleted = thisTextbase.DeleteX(sQuery, vars);
                // Reserves and routes are cleaned up only when exactly one record was deleted.
                if (nDeleted == 1)
                {
                    ReserveTextbase reserveTextbase = new ReserveTextbase();
                    reserveTextbase.CancelReserves(thisID);
                    SerialTextbase serialTextbase = new SerialTextbase();
                    serialTextbase.RemoveRouteList(thisName);
                    if (Request.Params["bAddedSuccessfully"] == "true" && Request.Params["StartPage"] == null)
                    // came in from Details page after adding a record, go back there
                    {
                        // After deleting a record that was just added, with no search trail, the
                        // user returns to a blank form with a deleted message.
                        Response.Redirect(thisPage + "?bDeletedSuccessfully=true");
                    }
                    int nOffset = GetOffset(thisID);
                    if (nOffset >= 0)
                    {
                        // Mark the row deleted in the cached result set and store the set back, so
                        // navigation skips it.
                        TextbaseData.Tables["Record"].Rows[nOffset].Delete();
                        Session["TextbaseData"] = TextbaseData;
                    }
                    String sFound = Utils.GetParamValue("LastResult", "TotalRecords");
                    if (sFound != "")
                    {
                        // The total from the last result URL is preferred over the cached count. A
                        // non-numeric value makes int.Parse throw, which is reported below.
                        nRecordCount = int.Parse(sFound);
                    }
                    // The count was taken before this deletion, so a value above 1 means at least
                    // one result remains. Otherwise the user goes back to the search screen.
                    if (nRecordCount > 1)
                    {
                        String sLastResult = Utils.GetURLFromSession("LastResult");
                        if (sLastResult != "")
                        {
                            Response.Redirect(sLastResult);
                        }
                        else
                        {
                            Response.Redirect(reportPage + "?AC=QBE_QUERY");
                        }
                    }
                    else
                    {
                        String searchPath = searchPage;
                        if (Utils.GetQueryScreenName(textbaseName) != null)
                            searchPath = searchPath + "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName);
                        Response.Redirect(searchPath);
                    }
                }
                else
                {
                    // Nothing is shown when the textbase reports no error text.
                    String sErrMsg = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));
                    if (sErrMsg != "")
                    {
                        EditScreenControl1.UpdateMessage(sErrMsg, EditScreenControl.MessageType.error);
                    }
                }
			}
			catch (Exception err)
			{
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                Utils.LogErrors(err);
            }
        }

		/// <summary>
		/// Returns true to block deletion. A failure while checking loans also returns true.
		/// </summary>
		private bool CheckActive()
		{
			bool hasLoans = false;
			try
			{
				LoanTextbase loanTextbase = new LoanTextbase();
				hasLoans = loanTextbase.HasActiveLoan(thisID);
			}
            catch (Exception err)
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                Utils.LogErrors(err);
                return true;
            }
            if (hasLoans)
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_BorrowerDelete"), EditScreenControl.MessageType.error);
            }
			return hasLoans;
		}
        /// <summary>
        /// Event handler for the remove link from an uploaded file. This removes the link to the uploaded file, not the file itself.
        /// Needed for unused images.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RemoveImage_Command(Object sender, CommandEventArgs e)
        {
            try
            {
                LinkButton linkClicked = (LinkButton)sender;
                // For a stored record the textbase entry is cleared at once. For a new or
                // duplicate record only the form and session are cleared. The file itself is never
                // removed.
                if (!isDuplicate && !isNewRecord)
                {
                    thisTextbase.CreateRecord(thisID);
                    // Any sender other than "imageremove" clears the document field here.
                    if (linkClicked.ID == "imageremove")
                    {
                        thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
                    }
                    else
                    {
                        thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");
                    }
                    thisTextbase.Update();
                    String sErrMsg = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
                    if (sErrMsg != "")
                    {
                        EditScreenControl1.UpdateMessage(sErrMsg, EditScreenControl.MessageType.error);
                    }
                }
                if (linkClicked.ID == "imageremove")
                {
                    Session["ImageName"] = null;
                    // The link is reset to its empty state, with the upload prompt switched to the
                    // new-file text.
                    EditScreenControl1.ImageUpload.FileLink.Text = "";
                    EditScreenControl1.ImageUpload.FileLink.Visible = false;
                    EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
                    EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                }
                else if (linkClicked.ID == "documentremove")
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
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + err.Message, EditScreenControl.MessageType.error);
                Utils.LogErrors(err);
            }
        }
        protected String PageTitle
        {
            get { return ResUtil.GetString("PageTitle_AddEdit", (historyLinkText)); }
        }
    }
}
