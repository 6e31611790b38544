/*
 * Runs the add and edit screen for ILLender textbase records. Page_Load checks edit rights and
 * reads the RecordID and Duplicate parameters to choose between editing, adding and duplicating.
 * It then sets up EditScreenControl1's buttons and attaches its command events to the handlers
 * below. Session carries state between requests: TextbaseData is the last result set used for
 * record offsets, CurrentValues is the snapshot that lets Save write only changed fields, and
 * DuplicateData, ImageName and DocumentName carry values into a duplicate or across postbacks.
 * Most handlers end in a Response.Redirect, with query parameters such as bAddedSuccessfully
 * telling the next load which message and buttons to show.
 */
namespace Evdanix.Genie {
    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Xml;

    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Evdanix.Genie.Utilities;

    using Evdanix.Genie.Components;

    /// <summary>
    /// Code-behind for the edit page. A new instance serves each request, so these fields are
    /// rebuilt on every load, and anything that must outlive a postback or redirect goes through
    /// Session or the query string.
    /// </summary>
    public class illender_Edit : Page {

        /// <summary>
        /// Textbase key passed to every Keys, Utils and resource lookup on this page.
        /// </summary>
        private static readonly String textbaseName = ILLenderTextbase.TextbaseName;

        /// <summary>
        /// Created in Page_Load before any command handler runs; the handlers reuse it for queries,
        /// deletes, updates and adds.
        /// </summary>
        private ILLenderTextbase thisTextbase;
        /// <summary>
        /// Label used for the bread crumb entries and inside the page title.
        /// </summary>
        private String historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        /// <summary>
        /// Name of the record ID field. It is skipped when copying or saving fields, and it is used
        /// in the delete query and when reading a row's ID during navigation.
        /// </summary>
        private static String idField = Utils.GetTextbaseID(textbaseName);
        /// <summary>
        /// Field whose edit control receives input focus on each load.
        /// </summary>
        private static readonly String thisFocusField = ILLenderTextbase.UserILnName;

        private String editPage = "illender_edit.aspx";
        /// <summary>
        /// Report and search pages are the fallback targets for bread crumb links and for the
        /// redirects after a delete.
        /// </summary>
        private String reportPage = Utils.GetDefaultReportPage(textbaseName);
        private String searchPage = Utils.GetDefaultSearchPage(textbaseName);
        private String editScreen = "illender_edit";

        /// <summary>
        /// Position of the current record in the cached result rows. It stays -1 for a new record,
        /// and any value below 0 hides the next and previous buttons.
        /// </summary>
        int nRecordOffset = -1;
        /// <summary>
        /// An empty string means a new record; Page_Load, ConstructHyperlinks and GetRecordValues
        /// all test for "".
        /// </summary>
        String thisID = "";

        protected EditScreenControl EditScreenControl1;
        protected System.Web.UI.WebControls.Label EditTipsHead;
        protected System.Web.UI.WebControls.Label EditTipsBody;
        protected System.Data.DataSet TextbaseData;

        /// <summary>
        /// Stays 0 when Session holds no result set, so the last-row check in Page_Load compares
        /// the offset against -1.
        /// </summary>
        private int nRecordCount;

        private bool isDuplicate = false;
        private bool isNewRecord = false;
        /// <summary>
        /// Field values as first loaded, keyed by user field name. AddSave_Command compares against
        /// them so a save writes only edited fields.
        /// </summary>
        private Hashtable currentValueCollection;

        #region Web Form Designer generated code
        /// <summary>
        /// Attaches Page_Load to the Load event. It must run before the Load event fires, or
        /// Page_Load never runs.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        protected override void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        #endregion



        /// <summary>
        /// Builds the whole screen on every request. Steps run in order: rights check, mode
        /// detection, screen setup, handler wiring, button layout, data load or restore, messages,
        /// focus, bread crumbs and upload controls.
        /// </summary>
        private void Page_Load(object sender, EventArgs e) {

            #region Security Key Verification
            // Response.Redirect(string) ends the response, so nothing below runs for a user
            // without edit rights.
            if (!Keys.CanEdit(textbaseName)) {
                //user has insufficient rights to view this page
                Response.Redirect("access_denied.aspx");
            }
            #endregion

            // Result set cached in Session by the search and report flow; it may be null when the
            // page is opened directly.
            TextbaseData = (System.Data.DataSet)Session["TextbaseData"];
            if (TextbaseData != null) {
                nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
            }

            // Display tip
            EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
            EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

            // Only a RecordID that passes IsPlainID is treated as an existing record. Any other
            // value, or none, leaves thisID empty and switches to add mode.
            if (Utils.IsPlainID(Request.Params["RecordID"])) {
                //loading existing record
                thisID = Request.Params["RecordID"];
                // Locates the record in the cached result rows so the next and previous buttons
                // know where they are.
                nRecordOffset = GetOffset(thisID);
            } else {
                isNewRecord = true;
                //adding record
            }
            // Duplicate mode is on only when the parameter is exactly "true".
            if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true") {
                isDuplicate = true;
            }

            thisTextbase = new ILLenderTextbase();

            // Initial EditScreenControl
            try {
                // Loads the screen definition and builds the field controls. On failure the
                // control is hidden and the method returns before any command handler is attached,
                // so no button can act on a half-built screen.
                EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Keys.CanDelete(textbaseName), true);
            } catch (Exception err) {
                //log error
                Utils.LogErrors(err);

                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(err.Message));
                return;
            }

            // If screen left tip - show it
            if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left") {
                // A tip configured for the left side of the screen replaces the default tip body
                // set above.
                EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
            }

            // Add event handler for custom command
            EditScreenControl1.OnRemoveImage += new CommandEventHandler(this.RemoveImage_Command);

            // Add event handler for EditScreenControl buttons
            EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(this.AddSave_Command);
            // Event subscriptions are not kept between requests, so they are attached again on
            // every load, including postbacks, before the control raises its command events.
            EditScreenControl1.OnNewButtonClick += new CommandEventHandler(this.New_Command);
            EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(this.Delete_Command);
            EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(this.NextRecord_Command);
            EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(this.PrevRecord_Command);
            EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(this.Duplicate_Command);

            // A new record shows only Add. An existing record shows Save, New, Delete and
            // Duplicate instead.
            if (thisID == "") {
                EditScreenControl1.ShowButtonAndParentCell("add", true);
                EditScreenControl1.ShowButtonAndParentCell("save", false);
                EditScreenControl1.ShowButtonAndParentCell("new", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
            } else {
                EditScreenControl1.ShowButtonAndParentCell("add", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", true);
                EditScreenControl1.ShowButtonAndParentCell("new", true);
                EditScreenControl1.ShowButtonAndParentCell("save", true);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                // Navigation appears only when the record was found in the cached rows and the
                // page is not the one shown right after an add, since a new record is not in that
                // result set.
                if (Request.Params["bAddedSuccessfully"] != "true" && nRecordOffset >= 0) {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
                    // At the ends of the result set the matching button stays visible but
                    // disabled. With 5 rows, offset 0 disables prev and offset 4 (5 - 1) disables
                    // next.
                    if (nRecordOffset == 0) {
                        EditScreenControl1.EnableButton("prevrecord", false);
                    }
                    if (nRecordOffset == nRecordCount - 1) {
                        EditScreenControl1.EnableButton("nextrecord", false);
                    }
                } else {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                }
            }

            // if this is the first time through get data from database, if not restore it from Session
            if (!IsPostBack) {
                // A duplicate fills its fields from the Session copy made by Duplicate_Command
                // instead of reading the database.
                if (isDuplicate) {
                    RestoreRecord();
                } else {
                    // A plain first load discards anything left over from an earlier duplicate or
                    // file upload.
                    Session["DuplicateData"] = null;
                    Session["DocumentName"] = null;
                    Session["ImageName"] = null;
                    //load the record
                    GetRecordValues(thisID);

                    // collect current values - needed for save
                    currentValueCollection = EditScreenControl1.CollectCurrentValues();
                    if (EditScreenControl1.ImageUpload != null) {
                        // The upload field names are added so the add path in AddSave_Command
                        // finds them in the snapshot and writes the file names.
                        currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                    }
                    if (EditScreenControl1.DocumentUpload != null) {
                        currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                    }
                    // Kept in Session because a postback creates a new page instance; the else
                    // branch below reads it back.
                    Session["CurrentValues"] = currentValueCollection;
                }
                // Persistent values (saved by earlier adds through SetPersistsCookie) are filled
                // only into a blank new record, never into a duplicate.
                if (!isDuplicate && thisID == "") {
                    // If adding new record - add persistent data to the screen
                    EditScreenControl1.AssignPersistentDataToUI();
                }
            } else {
                // Postbacks restore the file names kept in Session by GetRecordValues,
                // Duplicate_Command or the upload flow.
                if ((EditScreenControl1.ImageUpload != null) && (Session["ImageName"] != null)) {
                    EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
                }
                if ((EditScreenControl1.DocumentUpload != null) && (Session["DocumentName"] != null)) {
                    EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
                }
                // restore collection of existing values
                currentValueCollection = (Hashtable)Session["CurrentValues"];
            }

            // These two flags arrive on the redirects made by Delete_Command and AddSave_Command.
            if (Request.Params["bDeletedSuccessfully"] == "true") {
                // Recor deleted
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordDeleted"), EditScreenControl.MessageType.success);
            }
            if (Request.Params["bAddedSuccessfully"] == "true") {
                // Record added
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
            }

            // set focus to the specificied EditUIControl
            EditFieldInterface editInterface = EditScreenControl1.GetFieldInterface(thisFocusField);
            // The focus field may not be on this screen definition, in which case no focus is set.
            if (editInterface != null) {
                SetFocus(editInterface.UIControl);
            }

            // Display links if search item defined
            ConstructHyperlinks();

            // Passes the add and duplicate modes so the upload controls can be set up for the
            // current mode.
            SetupFileUploadControls();

            // Upload URLs are set only on the first load of each mode; postbacks keep the
            // controls' existing state.
            if (!IsPostBack) {
                if (EditScreenControl1.ImageUpload != null) {
                    this.EditScreenControl1.ImageUpload.SetUploadURL();
                }
                if (EditScreenControl1.DocumentUpload != null) {
                    this.EditScreenControl1.DocumentUpload.SetUploadURL();
                }
            }

            // Data bind to force a lot more pages to be data-ignorable
            DataBind();
        }



        /// <summary>
        /// Rebuilds the bread crumb trail: back to search, results and optionally the full display,
        /// then a final label for Edit or Duplicate.
        /// </summary>
        private void ConstructHyperlinks() {
            //Add links to cascading bread crumb control
            BreadCrumbs breadCrumbs = EditScreenControl1.BreadCrumbControl;
            if (breadCrumbs == null) {
                return;
            }

            // Cleared first so links are never added twice across postbacks.
            breadCrumbs.Reset();

            // A blank new record shows no trail at all.
            if (thisID == "" && !isDuplicate) {
                //New Record - just need "Add New Record" link
                EditScreenControl1.ShowBreadCrumbSection(false);
                return;
            }

            // Without StartPage the record was not reached from a search, so the only link leads
            // back to a blank add screen.
            if (Request.Params["StartPage"] == null) {
                // From AddNew_Search
                breadCrumbs.AddLink("BreadCrumb_AddNew", historyLinkText, false, "~/../" + editPage);
            } else {
                //add links from query
                String queryLink = "~/../" + searchPage;
                // RestoreQuery=1 is added only when a query screen name is configured for this
                // textbase.
                if (Utils.GetQueryScreenName(textbaseName) != null) {
                    queryLink += "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";
                }
                breadCrumbs.AddLink("BreadCrumb_Search", historyLinkText, true, queryLink);

                // Uses the results URL saved in Session when there is one; otherwise it falls back
                // to a summary report request.
                String QueryResultsLink = Utils.GetURLFromSession("LastResult");
                if (QueryResultsLink == "") {
                    QueryResultsLink = "~/../" + reportPage + "?AC=DO_SUMMARY";
                }
                breadCrumbs.AddLink("BreadCrumb_SearchResults", QueryResultsLink);

                // The full display link is added only when FullDisplay=true is on the query
                // string, with a DO_DETAIL report as the fallback URL.
                if (Request.Params["FullDisplay"] == "true") {
                    String QueryFullDisplayLink = Utils.GetURLFromSession("FullRecord");
                    if (QueryFullDisplayLink == "") {
                        QueryFullDisplayLink = "~/../" + reportPage + "?AC=DO_DETAIL";
                    }
                    breadCrumbs.AddLink("BreadCrumb_FullDisplay", QueryFullDisplayLink);
                }
            }

            if (!isDuplicate) {
                breadCrumbs.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record");
            } else {
                breadCrumbs.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
            }
        }

        private void SetupFileUploadControls() {
            EditScreenControl1.SetupFileUploadControls(isNewRecord, this.isDuplicate);
        }

        /// <summary>
        /// Reads one record and fills every field control and upload link with its values. On zero
        /// or several matches, or an exception, it shows an error message instead of throwing.
        /// </summary>
        private void GetRecordValues(String RecordID) {
            //don't bother to retrieve if empty id
            if (RecordID == "") {
                return;
            }

            // get collection of textbox controls
            Hashtable editUIControls = EditScreenControl1.FieldCollection;

            //setup variables for query
            String[] FieldArray;
            // The query asks for every screen field plus one extra slot for each configured upload
            // control. For example, 6 field controls plus image and document give 8 names.
            int nTotalFields = editUIControls.Count;
            if (EditScreenControl1.ImageUpload != null) {
                nTotalFields++;
            }
            if (EditScreenControl1.DocumentUpload != null) {
                nTotalFields++;
            }

            FieldArray = new String[nTotalFields];

            // Get configured application fields - from edit screen fields
            int nField = 0;
            foreach (Object key in editUIControls.Keys) {
                FieldArray[nField++] = key.ToString();
            }
            // if image field is configured - add it
            if (EditScreenControl1.ImageUpload != null) {
                FieldArray[nField++] = EditScreenControl1.ImageUpload.UserFieldName;
            }
            if (EditScreenControl1.DocumentUpload != null) {
                // The document name always takes the last slot, so no increment is needed.
                FieldArray[nField] = EditScreenControl1.DocumentUpload.UserFieldName;
            }

            try {
                System.Xml.XmlElement rsTemp;
                // find the requested RecordID and return defined fields
                rsTemp = thisTextbase.QueryX("find ILnID = " + RecordID, FieldArray, null);
                int nRecs = thisTextbase.NumRecs(rsTemp);
                // Fields are filled only when exactly one record matches; 0 or 2+ goes to the
                // error branch below.
                if (nRecs == 1) {
                    EditFieldInterface editInterface;
                    // iterate thru each control and load the returned field value
                    foreach (Object key in editUIControls.Keys) {
                        editInterface = (EditFieldInterface)editUIControls[key];
                        // Each control is filled from the returned XML by its application field
                        // name.
                        editInterface.Text = thisTextbase.GetEntriesX(editInterface.AppName, rsTemp);
                    }
                    // Add record id to upload controls
                    if (EditScreenControl1.ImageUpload != null) {
                        // The upload controls get the record id so uploads attach to this record.
                        EditScreenControl1.ImageUpload.RecordID = RecordID;
                    }
                    if (EditScreenControl1.DocumentUpload != null) {
                        EditScreenControl1.DocumentUpload.RecordID = RecordID;
                    }

                    if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null) {
                        //update details of external image control (File Link and Upload)
                        EditScreenControl1.ImageUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.ImageUpload.FieldName, rsTemp);
                        // With no stored image the link is hidden and the upload link offers to
                        // add a new image; either way Session["ImageName"] is set so postbacks can
                        // restore the link.
                        if (EditScreenControl1.ImageUpload.FileLink.Text == "") {
                            Session["ImageName"] = "";
                            EditScreenControl1.ImageUpload.FileLink.Visible = false;
                            EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                        } else {
                            Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                        }
                    }

                    if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null) {
                        //update details of external Document control (File Link and Upload)
                        EditScreenControl1.DocumentUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.DocumentUpload.FieldName, rsTemp);
                        // Same rule as for the image: an empty document name hides the link, and
                        // the name is always copied to Session.
                        if (EditScreenControl1.DocumentUpload.FileLink.Text == "") {
                            Session["DocumentName"] = "";
                            EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                            EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                        } else {
                            Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
                        }
                    }
                } else {
                    //did not find id or found multiple
                    String sAlertID = ResUtil.GetString("ErrorText_RecordLoad") + "<br />";
                    String sErrOrMulti;
                    if (nRecs == 0) {
                        sErrOrMulti = "ErrorText_RecordIdNone";
                    } else {
                        sErrOrMulti = "ErrorText_RecordIdMultiple";
                    }
                    sAlertID += ResUtil.GetString(sErrOrMulti, RecordID);
                    EditScreenControl1.UpdateMessage(sAlertID, EditScreenControl.MessageType.error);
                }
            } catch (Exception ex) {
                // error occurred try to load record
                //log error
                Utils.LogErrors(ex);

                // Exceptions are logged and shown together with the record load error text;
                // nothing is rethrown.
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Fills the duplicate screen from Session["DuplicateData"], which Duplicate_Command set to
        /// the previous screen's field collection. If that entry is null, the form stays blank.
        /// </summary>
        private void RestoreRecord() {
            Hashtable tempCollection = (Hashtable)Session["DuplicateData"];
            if (tempCollection != null) {
                Hashtable editUIControls = EditScreenControl1.FieldCollection;
                EditFieldInterface editUIControl;

                foreach (Object key in editUIControls.Keys) {
                    editUIControl = (EditFieldInterface)editUIControls[key];
                    // The ID field is never copied, so the duplicate is saved as a new record with
                    // its own id.
                    if (editUIControl.AppName == idField) {
                        // nothing to do
                    } else if (!editUIControl.ClearOnDuplicate && tempCollection[editUIControl.UserName] != null) {
                        // Copies by user name, so a field is left empty when it is marked
                        // ClearOnDuplicate or missing from the earlier screen.
                        editUIControl.Text = ((EditFieldInterface)tempCollection[editUIControl.UserName]).Text;
                    }
                }
                //save imageName variable
                if ((EditScreenControl1.ImageUpload != null) && Session["ImageName"] != null && Session["ImageName"].ToString() != "") {
                    EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
                }
                if ((EditScreenControl1.DocumentUpload != null) && Session["DocumentName"] != null && Session["DocumentName"].ToString() != "") {
                    EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
                }

            }
        }


        /// <summary>
        /// Looks up the record's position in the cached result set for this textbase.
        /// </summary>
        protected int GetOffset(String RecID) {
            return Utils.GetOffset(RecID, textbaseName, TextbaseData);
        }

        /// <summary>
        /// Moves one row forward in the cached result set and reloads the page on that row's id.
        /// For example, offset 2 reads row 3's idField value. Page_Load disables this button on the
        /// last row.
        /// </summary>
        private void NextRecord_Command(Object sender, CommandEventArgs e) {
            if (nRecordCount >= 0) {
                nRecordOffset++;
                String newRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                String editPageLoc = editPage + "?RecordID=" + newRecordID;
                // Keeps StartPage on the URL, since ConstructHyperlinks tests it to build the
                // search trail.
                editPageLoc += Utils.AddParams("StartPage");
                Response.Redirect(editPageLoc);
            }
        }

        /// <summary>
        /// Mirror of NextRecord_Command: one row back, the same redirect, and the button is
        /// disabled on row 0.
        /// </summary>
        private void PrevRecord_Command(Object sender, CommandEventArgs e) {
            if (nRecordCount > 0) {
                nRecordOffset--;
                String newRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                String editPageLoc = editPage + "?RecordID=" + newRecordID;
                editPageLoc += Utils.AddParams("StartPage");
                Response.Redirect(editPageLoc);
            }
        }

        /// <summary>
        /// A bare edit URL has no RecordID, so the next load starts a blank new record.
        /// </summary>
        private void New_Command(Object sender, CommandEventArgs e) {
            Response.Redirect(editPage);
        }

        /// <summary>
        /// Deletes the current record, keeps the cached result set in step, and then redirects to
        /// results or search. If the delete fails it shows the textbase errors on this page
        /// instead.
        /// </summary>
        private void Delete_Command(Object sender, CommandEventArgs e) {
            //just have to delete this record
            String[] tempArray = { idField };
            String query = "find " + idField + " = " + thisID;
            try {
                // Success means exactly one record was removed; any other count goes to the error
                // branch.
                int nDelete = thisTextbase.DeleteX(query, tempArray);
                if (nDelete == 1) {
                    // find current record in record table and remove it
                    if (Request.Params["bAddedSuccessfully"] == "true" && Request.Params["StartPage"] == null) {
                        Response.Redirect(editPage + "?bDeletedSuccessfully=true");
                    }
                    int recOffset = GetOffset(thisID);
                    if (recOffset >= 0) {
                        // Marks the row deleted in the cached result set and writes the set back
                        // to Session for later pages.
                        TextbaseData.Tables["Record"].Rows[recOffset].Delete();
                        Session["TextbaseData"] = TextbaseData;
                    }

                    //switch based on total records returned
                    String sTotalRecs = Utils.GetParamValue("LastResult", "TotalRecords");
                    if (sTotalRecs != "") {
                        nRecordCount = Int32.Parse(sTotalRecs);
                    }

                    // With more than one record in the result, the user goes back to the results.
                    // Otherwise (for example a total of 1, now deleted) the user goes back to the
                    // search screen.
                    if (nRecordCount > 1) {
                        String QueryResultsLink = Utils.GetURLFromSession("LastResult");
                        if (QueryResultsLink != "") {
                            Response.Redirect(QueryResultsLink);
                        } else {
                            Response.Redirect(reportPage + "?AC=QBE_QUERY");
                        }
                    } else {
                        String queryLink = searchPage;
                        if (Utils.GetQueryScreenName(textbaseName) != null) {
                            queryLink += "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName);
                        }
                        Response.Redirect(queryLink);
                    }
                } else {
                    // Errors are shown only if the textbase reports some.
                    String sErrs = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));
                    if (sErrs != "") {
                        EditScreenControl1.UpdateMessage(sErrs, EditScreenControl.MessageType.error);
                    }
                }
            } catch (Exception ex) {
                //log error
                Utils.LogErrors(ex);

                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Saves the current field controls and file names in Session, then reloads the page in
        /// duplicate mode, where Page_Load calls RestoreRecord.
        /// </summary>
        private void Duplicate_Command(Object sender, CommandEventArgs e) {
            //store current controls in Session Collection
            Session["DuplicateData"] = EditScreenControl1.FieldCollection;

            String PageLoc = editPage + "?Duplicate=true";
            PageLoc += Utils.AddParams("StartPage");

            if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null) {
                Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
            }
            if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null) {
                Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
            }

            //redirect to edit in duplicate mode
            Response.Redirect(PageLoc);
        }

        /// <summary>
        /// Handles both Add and Save, chosen by CommandName: "save" updates the current record with
        /// changed fields only, and any other command adds a new record with every field. A
        /// successful add redirects; a save or a failed add stays on the page with a message.
        /// </summary>
        private void AddSave_Command(Object sender, CommandEventArgs e) {

            String operation = ResUtil.GetString("ErrorText_RecordSave");
            ArrayList changedFields = new ArrayList();
            // clear any prior messages
            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

            //Validate required fields - if missing exit immediately
            if (!EditScreenControl1.ValidateRequiredFields() ) {
                return;
            }

            try {
                // Clear the textbase object's internal XML document
                thisTextbase.ClearDocument();

                // Create a record
                if (e.CommandName == "save") {
                    // Save targets the existing record by id; add creates a record with no id.
                    thisTextbase.CreateRecord(thisID);
                } else {
                    thisTextbase.CreateRecord();
                }

                Hashtable editUIControls = EditScreenControl1.FieldCollection;

                // iterate through Edit fields hashtable - setting textbase fielddata to their value
                EditFieldInterface editInterface;
                foreach (Object key in editUIControls.Keys) {
                    editInterface = (EditFieldInterface)editUIControls[key];
                    // The ID field is never written.
                    if (!(editInterface.AppName == idField)) {
                        if (e.CommandName == "save") {
                            // if value of control has changed - save it
                            if ((currentValueCollection[editInterface.UserName] != null) && (currentValueCollection[editInterface.UserName].ToString() != editInterface.Text)) {
                                changedFields.Add(editInterface.UserName);
                                thisTextbase.PutEntriesX(editInterface.AppName, editInterface.Text);
                            }
                        } else {
                            thisTextbase.PutEntriesX(editInterface.AppName, editInterface.Text);

                            // Save value display in persist format in cookie
                            if (editInterface.NeedPersists && editInterface.IsTextBox) {
                                // On add, text box fields marked for persistence are remembered in
                                // a cookie for the next new record.
                                Utils.SetPersistsCookie(editInterface.AppName, editInterface.Text);
                            }
                        }
                    }
                }
                if (e.CommandName == "save") {
                    //update the record
                    thisTextbase.Update();
                } else {

                    // On add, the file names are written only when the snapshot holds their key,
                    // which Page_Load adds on first load whenever the upload control exists.
                    if (EditScreenControl1.ImageUpload != null) {
                        // add image to list of changed fields
                        if (currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null) {
                            if (isDuplicate || isNewRecord) {
                                // new record - don't worry if imageName is blank
                                changedFields.Add(EditScreenControl1.ImageUpload.UserFieldName);
                                thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                            }
                        }
                    }
                    if (EditScreenControl1.DocumentUpload != null) {
                        // add document to list of changed fields
                        if (currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null) {
                            changedFields.Add(EditScreenControl1.DocumentUpload.UserFieldName);
                            if (isDuplicate || isNewRecord) {
                                // new record - don't worry if document name is blank
                                thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                            }
                        }
                    }
                    //Add the record
                    String newRecID = thisTextbase.AddSingle();
                    if (newRecID != "") {
                        //redirect back to edit.aspx with newly added record's id
                        String PageLoc = editPage + "?RecordID=" + newRecID + "&bAddedSuccessfully=true";
                        PageLoc += Utils.AddParams("StartPage");
                        Response.Redirect(PageLoc);
                    }
                }
                // NOTE - for Save or Add, if we get back here, something didn't work

                // Check for any errors
                String sErrors = thisTextbase.GetErrors(operation);
                if (sErrors != "") {
                    //display errors
                    EditScreenControl1.UpdateMessage(sErrors, EditScreenControl.MessageType.error);
                } else {
                    //save operation succeeded
                    // need to update hidden fields in case user doesn't navigate but does a dup operation
                    if (e.CommandName == "save") {
                        // Refreshes the snapshot with the saved values. currentValueCollection is
                        // the same Hashtable held in Session["CurrentValues"], so the next save
                        // compares against what was just stored.
                        foreach (String field in changedFields) {
                            editInterface = EditScreenControl1.GetFieldInterface(field);
                            currentValueCollection[editInterface.UserName] = editInterface.Text;
                        }
                        //display record updation succeded
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);
                    } else {
                        //display record added succeded
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
                    }
                }
            } catch (Exception ex) {
                //log error
                Utils.LogErrors(ex);

                // Exceptions are logged and shown after the save error text.
                EditScreenControl1.UpdateMessage(operation + "<br/>" + ex.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Shared by the image and document remove links; the sender's ID tells them apart. For an
        /// existing record the file field is cleared in the database right away. For a new record
        /// or a duplicate only the screen and Session are reset.
        /// </summary>
        protected void RemoveImage_Command(Object sender, CommandEventArgs e) {
            //both images and attachements use this event
            try {
                LinkButton removeLink = (LinkButton)sender;

                if (!isDuplicate && !isNewRecord) {
                    // update relevant record
                    thisTextbase.CreateRecord(thisID);
                    // In the database step, any ID other than "imageremove" clears the document
                    // field. The screen reset below needs the exact ID "documentremove".
                    if (removeLink.ID == "imageremove") {
                        thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
                    } else {
                        thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");
                    }
                    thisTextbase.Update();

                    String sErrors = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
                    if (sErrors != "") {
                        //display errors
                        EditScreenControl1.UpdateMessage(sErrors, EditScreenControl.MessageType.error);
                    }
                }

                // reset the link
                if (removeLink.ID == "imageremove") {
                    // Session is set to null so the next postback does not put the removed name
                    // back on the link.
                    Session["ImageName"] = null;
                    EditScreenControl1.ImageUpload.FileLink.Text = "";
                    EditScreenControl1.ImageUpload.FileLink.Visible = false;
                    EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
                    EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                } else if (removeLink.ID == "documentremove") {
                    Session["DocumentName"] = null;
                    EditScreenControl1.DocumentUpload.FileLink.Text = "";
                    EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                    EditScreenControl1.DocumentUpload.RemoveLink.Visible = false;
                    EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                }
            } catch (Exception ex) {
                // show error
                Utils.LogErrors(ex);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
            }

        }


        /// <summary>
        /// The PageTitle_AddEdit resource text, formatted with historyLinkText.
        /// </summary>
        protected String PageTitle {
            get {
                String sBaseTitle = "PageTitle_AddEdit";
                return ResUtil.GetString(sBaseTitle, historyLinkText);
            }
        }
    }
}
