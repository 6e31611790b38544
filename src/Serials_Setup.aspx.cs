/*
 * Runs the ASP.NET edit page for a serial record's setup. Page_Load checks edit rights and reads
 * the session result set and the RecordID/Duplicate query parameters. It then builds the edit
 * screen, wires its button events and fills the form from the textbase, or from session data left
 * by Duplicate_Command. The loaded values go into Session["CurrentValues"] so Save_Command writes
 * only changed fields, and serials sharing the same catalogue ID are found for "save all".
 * GenerateDates_Command turns a frequency code, start date and duration into due dates that
 * UpdateRelated can copy to those related serials. State crosses requests only through session
 * keys, query-string parameters and posted text boxes.
 */
namespace Evdanix.Genie
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Diagnostics;
	using System.Text;
	using System.Web;
	using System.Web.Services;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.Xml;
    using Evdanix.Genie.Utilities;
    using Evdanix.Genie.Components;

	/// <summary>
	/// Code-behind for the serial setup screen; each request builds a new instance, so fields hold
	/// values only for one request unless they are put back from session or recomputed in
	/// Page_Load.
	/// </summary>
	public class Serials_Setup : Page
	{
        protected EditScreenControl EditScreenControl1;
        protected Label EditTipsHead;
        protected Label EditTipsBody;
        /// <summary>
        /// Re-fetched from the edit screen by each method that needs it, because the control only
        /// exists after SetScreenData has built the screen.
        /// </summary>
        private DropDownList ddlFrequency;
        protected HtmlTableCell LeftNavArea;
        /// <summary>
        /// Holds the last generated due-date list so a later "saveall" postback can pass the same
        /// dates to UpdateRelated.
        /// </summary>
        protected TextBox NewDates;
        /// <summary>
        /// Holds the start date text used for the last generation; UpdateRelated writes it to each
        /// related record's start date.
        /// </summary>
        protected TextBox FirstDate;
        /// <summary>
        /// Search result set kept in session; the row order of its "Record" table defines the
        /// offsets used by the next and previous buttons.
        /// </summary>
        protected DataSet TextbaseData;

        private SerialTextbase thisTextbase;
        private static readonly string textbaseName = SerialTextbase.TextbaseName;
        /// <summary>
        /// Static, so the ID field name is looked up once per application domain and shared by all
        /// requests.
        /// </summary>
        private static string idField = Utils.GetTextbaseID(textbaseName);
        private static string reportPage = Utils.GetDefaultReportPage(textbaseName);
        private static string searchPage = Utils.GetDefaultSearchPage(textbaseName);

        private readonly string thisFocusField = SerialTextbase.UserSerTitle;
        /// <summary>
        /// Used both as breadcrumb text and as the argument of the page title resource.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        /// <summary>
        /// Lower-cased so it reads as a noun inside the supplier lookup error messages.
        /// </summary>
        private string supplierNoun = GenieFieldMaps.Instance.HistoryLink(SupplierTextbase.TextbaseName).ToLower();
       
        /// <summary>
        /// Target of every redirect back to this page (next, previous, after add, duplicate).
        /// </summary>
        private string editPage = "serials_setup.aspx";
        /// <summary>
        /// Name of the screen definition passed to SetScreenData, which decides which fields and
        /// special boxes exist.
        /// </summary>
        private string editScreen = "serials_setup";
        /// <summary>
        /// Row count of the session result set; stays 0 when there is no result set in session.
        /// </summary>
        private int nRecordCount;
        /// <summary>
        /// Position of thisID in the result set; -1 means unknown, and Page_Load then hides the
        /// next and previous buttons.
        /// </summary>
        private int nRecordOffset = -1;
        /// <summary>
        /// Empty means no record is being edited, which Page_Load treats as add mode.
        /// </summary>
        private string thisID = "";
        /// <summary>
        /// Catalogue ID read by GetRecordValues; GetRelatedRecords returns null while it is empty,
        /// so it must run after GetRecordValues.
        /// </summary>
        private string catID = "";
        private bool isDuplicate;

        /// <summary>
        /// Label template whose {v} and {i} markers take the volume and issue numbers; when it is
        /// empty, the three volume/issue boxes are hidden on first load.
        /// </summary>
        private readonly string volIssueFormat = GenieAppConfig.Instance.GetValue("VolumeIssueFormat");
        /// <summary>
        /// Template using only {i}; when it is empty, issue-only mode still counts issues but
        /// appends no label.
        /// </summary>
        private readonly string issueOnlyFormat = GenieAppConfig.Instance.GetValue("IssueOnlyFormat");

        /// <summary>
        /// Maps user field names of linked fields (catalogue, supplier) to their IDs; shared with
        /// later requests through Session["LinkTable"].
        /// </summary>
        private Hashtable linkTable;
        /// <summary>
        /// Field values as loaded, keyed by user field name; Save_Command compares against it to
        /// decide which fields changed.
        /// </summary>
        private Hashtable currentValueCollection;
        /// <summary>
        /// IDs of other serials with the same catalogue ID; filled on first load and read back from
        /// session by SaveAll_Command.
        /// </summary>
        private string[] relatedIDs;

		[DebuggerStepThrough]
		private void InitializeComponent()
		{
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Hooks Page_Load before the base OnInit so the Load event handler is in place for this
        /// request.
        /// </summary>
        protected override void OnInit(EventArgs e)
		{
            InitializeComponent();
            base.OnInit(e);
        }

		private void Page_Load(object sender, System.EventArgs e)
		{
            // Security check
            if (!Genie.Utilities.Keys.CanEdit(textbaseName))
            {
                // Response.Redirect with one argument ends the response, so nothing below runs for
                // a user without edit rights.
                Response.Redirect("access_denied.aspx");
            }

            // May be null when no search has been run, leaving nRecordCount at 0 and the
            // navigation buttons hidden.
            TextbaseData = (DataSet)Session["TextbaseData"];
            if (TextbaseData != null)
            {
                nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
            }

            //Initialize some help
            EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
            EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

            // Initialize edit page
            if (Utils.IsPlainID(Request.Params["RecordID"]))
            {
                // Only a RecordID that passes IsPlainID is accepted; anything else leaves thisID
                // empty, and without Duplicate=true that sends the user back to search.
                thisID = Request.Params["RecordID"];
                nRecordOffset = GetOffset(thisID);
            }

            // Duplicate=true comes from the redirect in Duplicate_Command; with no RecordID it
            // opens the page in add mode prefilled by RestoreRecord.
            if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true")
            {
                isDuplicate = true;
            }

            /* Kick back to search screen if no record ID and not a duplicate */
            if (thisID == "" && !isDuplicate)
            {
                Response.Redirect(searchPage);
            }

            // Created before the screen so that every later step and event handler in this request
            // share one textbase object.
            thisTextbase = new SerialTextbase();

			// Create Edit screen
            try
            {
                // Builds the fields and special boxes; every later step reads FieldCollection, so
                // on failure the page shows the error and stops here.
                EditScreenControl1.SetScreenData(SerialTextbase.TextbaseName,
                                                editScreen, thisID,
                                                Keys.CanDelete(SerialTextbase.TextbaseName),true);
            }
            catch (Exception er)
            {
                Utils.LogErrors(er);
                EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(er.Message));
				return;
			}

            // A tip configured for the left side of this screen replaces the generic edit tips
            // body.
            if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
            {
                EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
            }

            // Wire up save button
            EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(this.Save_Command);
            EditScreenControl1.OnSaveAllButtonClick += new CommandEventHandler(this.SaveAll_Command);
            EditScreenControl1.OnGenerateDates += new CommandEventHandler(this.GenerateDates_Command);
            EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(Duplicate_Command);

            // Wire up previous and next record buttons when applicable            
            EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(this.NextRecord_Command);
            EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(this.PrevRecord_Command);

            // Set button visibility
            if (thisID == "") // Add new
            {
                EditScreenControl1.ShowButtonAndParentCell("add", true);
                EditScreenControl1.ShowButtonAndParentCell("delete", false);
                EditScreenControl1.ShowButtonAndParentCell("save", false);
                EditScreenControl1.ShowButtonAndParentCell("saveall", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
            }
            else // Edit existing
            {
                EditScreenControl1.ShowButtonAndParentCell("add", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", true);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                EditScreenControl1.ShowButtonAndParentCell("save", true);
                // Navigation shows only when the record was found in the result set and the page
                // is not the redirect after an add. Example: with 5 rows, offset 0 disables
                // previous and offset 4 disables next.
                if (Request.Params["bAddedSuccessfully"] != "true" && nRecordOffset >= 0)
                {
                    // Show next and previous when we have a good answer
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
                    if (nRecordOffset == 0)
                    {
                        EditScreenControl1.EnableButton("prevrecord", false);
                    }
                    if (nRecordOffset == nRecordCount - 1)
                    {
                        EditScreenControl1.EnableButton("nextrecord", false);
                    }
                    EditScreenControl1.ShowButtonAndParentCell("saveall", true);
                }
                else
                {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("saveall", false);
                }
            }

            // Close window setup when screen is in popup mode
            if (!string.IsNullOrEmpty(Request.Params["NewWindow"]) && Request.Params["NewWindow"] == "true")
            {
                LeftNavArea.Visible = false;
                EditScreenControl1.BreadCrumbControl.Visible = false;
                EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("saveall", false);
                EditScreenControl1.ShowButtonAndParentCell("close", true);
            }
            else
            {
                EditScreenControl1.ShowButtonAndParentCell("close", false);
            }


            // Get hyperlink results
            linkTable = (Hashtable)Session["LinkTable"];
           
			if (!IsPostBack) // Only get the record if not a postback
			{
                // Binds the frequency list first, because both RestoreRecord and GetRecordValues
                // select items in it.
                InitSerialFrequencyList();

                if (isDuplicate)
                {
                    RestoreRecord();
                }
                else
                {
                    // Initialize link table
                    linkTable = null;
                    Session["LinkTable"] = null;
                    Session["DuplicateData"] = null;
                    Session["SpecialBoxes"] = null;
                    Session["RelatedRecords"] = null;
                    GetRecordValues();

                    // Collect and save current values
                    currentValueCollection = EditScreenControl1.CollectCurrentValues();
                    Session["CurrentValues"] = currentValueCollection;

                    // Set save all button state
                    Button saveallbutton = EditScreenControl1.GetButton("saveall");
                    if (saveallbutton != null)
                    {
                        // Depends on catID set by GetRecordValues. An empty query result splits
                        // into one empty string, so the relatedIDs[0] check keeps "save all"
                        // disabled when there are no other serials.
                        relatedIDs = GetRelatedRecords();
                        Session["RelatedRecords"] = relatedIDs;
                        if (relatedIDs != null && relatedIDs.Length > 0 && relatedIDs[0] != "")
                        {
                            EditScreenControl1.EnableButton("saveall", true);
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_SerialsRelated", relatedIDs.Length), 
                                EditScreenControl.MessageType.success);
                        }
                        else
                        {
                            EditScreenControl1.EnableButton("saveall", false);
                        }
                    }
                }
                // Without a volume/issue format there is nothing to label with, so the start
                // volume, start issue and issues-per-volume boxes are hidden.
                if (string.IsNullOrEmpty(volIssueFormat))
                {
                    EditScreenControl1.ShowSpecialBox("startvolume", false);
                    EditScreenControl1.ShowSpecialBox("startissue", false);
                    EditScreenControl1.ShowSpecialBox("issuespervolume", false);
                }

                // Set close button state
                Button closebutton = EditScreenControl1.GetButton("close");
                if (closebutton != null)
                {
                    closebutton.Attributes.Add("onclick", "self.close();");
                }
            }
            else
            {
                // On postback the snapshot comes back from session, since the field itself does
                // not survive between requests.
                currentValueCollection = (Hashtable)Session["CurrentValues"];
            }

			//Check for successful add on current page load
            if (Request.Params["bAddedSuccessfully"] == "true") 
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
            }

            // Set focus to first edit box.
            EditFieldInterface focusfield = EditScreenControl1.GetFieldInterface(thisFocusField);
            if (focusfield != null)
            {
                SetFocus(focusfield.UIControl);
            }

            // Set up hyperlinks
            ConstructHyperlinks();

            // The frequency selection is saved here and put back after Page.DataBind, which
            // rebinds child controls including the frequency list whose DataSource
            // InitSerialFrequencyList may have set.
            int idxFrequency = -1;
            ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency + "." + SerialTextbase.UserSerCatID);
            if (ddlFrequency != null)
            {
                idxFrequency = ddlFrequency.SelectedIndex;
            }

            // Needed for displaying default values for new serial
            this.DataBind();

            if (ddlFrequency != null)
            {
                ddlFrequency.SelectedIndex = idxFrequency;
            }
		}

        /// <summary>
        /// Rebuilds the breadcrumb trail from the query string: search or statistics, last results,
        /// full display, the page given in From, and a final label for this screen.
        /// </summary>
        private void ConstructHyperlinks()
        {
            BreadCrumbs bcrumbs = EditScreenControl1.BreadCrumbControl;
            if (bcrumbs == null)
            {
                return;
            }

            bcrumbs.Reset();

            // Add search link to breadcrumbs based
            bool isStatistics = false;
            string searchUrl;
            // The Type parameter selects the trail's root. "statistics" (any case) points to the
            // statistics report; any other value is passed on to the search page, and a missing
            // one defaults to Type=search.
            if (!string.IsNullOrEmpty(Request.Params["Type"]))
            {
                if (Request["Type"].ToLower() == "statistics")
                {
                    searchUrl = "~/../statistics_report.aspx";
                    isStatistics=true;
                }
                else
                {
                    searchUrl = "~/../" + searchPage + "?Type=" + Request.Params["Type"];
                }
            }
            else
            {
                searchUrl = "~/../" + searchPage + "?Type=search";
            } 
                     
            // Appended with "&" because every non-statistics searchUrl already carries
            // "?Type=..."; RestoreQuery=1 goes with the query screen name.
            if (Utils.GetQueryScreenName(textbaseName) != null && !isStatistics)
            {
                searchUrl += "&QueryScreen=" +
                    Utils.GetQueryScreenName(textbaseName) +
                    "&RestoreQuery=1";
            }

            if (isStatistics)
            {
                bcrumbs.AddLink("BreadCrumb_Statistics", searchUrl);
            }
            else
            {
                bcrumbs.AddLink("BreadCrumb_Search", historyLinkText, true, searchUrl);
            }
            // Add last results to breadcrumbs
            if (thisID != "" || isDuplicate)
            {
                string resultsUrl = Utils.GetURLFromSession("LastResult");
                // An empty session URL falls back to a summary report URL, copying the Type
                // parameter.
                if (resultsUrl == "")
                {
                    resultsUrl = "~/../" + reportPage + "?AC=DO_SUMMARY";
                    resultsUrl += Utils.AddParam("Type");
                }
                bcrumbs.AddLink("BreadCrumb_SearchResults", resultsUrl);
            }

            // Add record display link to breadcrumbs
            if (Request.Params["FullDisplay"] == "true")
            {
                string fullDisplayUrl = Utils.GetURLFromSession("FullRecord");
                if (fullDisplayUrl == "")
                {
                    fullDisplayUrl = "~/../" + reportPage + "?AC=DO_DETAIL";
                }
                bcrumbs.AddLink("BreadCrumb_FullDisplay", fullDisplayUrl);
            }

            // Add link to linked record
            if (!string.IsNullOrEmpty(Request.Params["From"]))
            {
                // Links back to the page named in From for the same RecordID, keeping the Type
                // parameter.
                string fromUrl = "~/../" + Request.Params["From"] + "?RecordID=" + thisID;
                fromUrl += Utils.AddParams("Type");
                bcrumbs.AddLink("BreadCrumb_EditSerial", fromUrl);
            }
            
            // Add editing link to breadcrumbs (last breadcrumb is not a link)
            bcrumbs.AddLabel("BreadCrumb_Setup", historyLinkText, "BreadCrumb_ArrivalPattern");
        }

		// Function to get record's offset in the query recordset.
        protected int GetOffset(string RecID)
        {
            return Utils.GetOffset(RecID, textbaseName, TextbaseData);
        }

        // Event for Next (record) button on edit screen
        private void NextRecord_Command(object sender, CommandEventArgs e)
        {
            // Uses the offset found in this postback's Page_Load; the row one step further gives
            // the ID for the redirect, and Type and From are carried over.
            if (nRecordCount >= 0)
            {
                nRecordOffset = nRecordOffset + 1;
                string thisID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                string nexturl = editPage + "?RecordID=" + thisID;
                nexturl += Utils.AddParams("Type", "From");
                Response.Redirect(nexturl);
            }
        }

        // Event for Previous (record) button on edit screen
        private void PrevRecord_Command(object sender, CommandEventArgs e)
        {
            if (nRecordCount > 0)
            {
                // Mirror of NextRecord_Command: steps one row back in the session result set and
                // redirects to edit that record.
                nRecordOffset = nRecordOffset - 1;
                string thisID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
                string prevurl = editPage + "?RecordID=" + thisID;
                prevurl += Utils.AddParams("Type", "From");
                Response.Redirect(prevurl);
            }
        }

        /// <summary>
        /// Refills a new form from the collections Duplicate_Command stored in session, matching
        /// saved fields by user name and special boxes by key. The supplier comes from the link
        /// table because the saved supplier control may hold a name rather than an ID.
        /// </summary>
        private void RestoreRecord()
        {
            Hashtable duplicateData = (Hashtable)Session["DuplicateData"];
            Hashtable sbxData = (Hashtable)Session["SpecialBoxes"];

            linkTable = (Hashtable)Session["LinkTable"];

            string suppID = "";
            if (linkTable != null && linkTable[SerialTextbase.UserSerSuppID] != null)
            {
                suppID = linkTable[SerialTextbase.UserSerSuppID].ToString();
            }
 
            if (duplicateData != null)
            {
                // Create default record
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                foreach (object idx in fieldCollection.Keys)
                {
                    EditFieldInterface editbox = (EditFieldInterface)fieldCollection[idx];

                    // Clear the ID and others with the clear flag set
                    if (editbox.AppName == idField || editbox.ClearOnDuplicate)
                    {
                        continue;
                    }

                    // Supplier as a dropdown is rebuilt with the saved ID selected; as a text box
                    // it gets the supplier's name looked up from the ID.
                    if (editbox.AppName == "SerSuppID")
                    {
                        DropDownList dlSupp = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
                        if (dlSupp != null)
                        {
                            SetupSupplierList(suppID);
                        }
                        else
                        {
                            editbox.Text = GetSupplierName(suppID);
                        }
                    }
                    else if (editbox.AppName == "CatSerFrequency.SerCatID")
                    {
                        if (ddlFrequency != null)
                        {
                            int listIndex = Utils.FindItemByText(ddlFrequency, 
                                ((EditFieldInterface)duplicateData[editbox.UserName]).Text);
                            if (listIndex != -1)
                            {
                                ddlFrequency.SelectedIndex = listIndex;
                            }
                            else
                            {
                                ddlFrequency.Items.Add(((EditFieldInterface)duplicateData[editbox.UserName]).Text);
                                ddlFrequency.SelectedIndex = ddlFrequency.Items.Count - 1;
                            }
                        }
                    }
                    else if (duplicateData[editbox.UserName] != null)
                    {
                        editbox.Text = ((EditFieldInterface)duplicateData[editbox.UserName]).Text;
                    }
                }
            }
            if (sbxData != null)
            {
                Hashtable sbxCollection = EditScreenControl1.SpecialBoxCollection;
                foreach (object idx in sbxCollection.Keys)
                {
                    TextBox sbx = (TextBox)sbxCollection[idx];

                    // Special boxes are matched by key; only boxes present in both collections are
                    // copied.
                    if (sbxData[idx] != null)
                    {
                        sbx.Text = ((TextBox)sbxData[idx]).Text;
                    }
                }
            }
        }

        #region CLEARING_GENERATION
        /// <summary>
        /// Builds due dates from the frequency list value: a letter Y, M or D, a count, and
        /// optionally a space and "-d" with comma-separated weekdays to skip, 1 being Sunday.
        /// Example: "D7 -d1,7" steps 7 days and skips dates that fall on Sunday or Saturday.
        /// </summary>
        private void GenerateDates_Command(object sender, CommandEventArgs e)
        {
            string frequency = "";
            int frequencyCount = 0;
            int duration = 0;
            DateTime firstDate = DateTime.Now;
            bool useVolume = false;
            bool useIssueOnly = false;
            int startVolume = 0;
            int startIssue = 0;
            int issuesPerVolume = 0;
            bool readyToGenerate = true;
            string message = string.Empty;
            // Index n-1 matches weekday number n in the "-d" list; compared by name against
            // DayOfWeek.ToString().
            string[] dayConstants = new string[] { "Sunday", "Monday", "Tuesday", "Wednesday",
                "Thursday", "Friday", "Saturday" };
            // A single empty entry means no weekdays are skipped; the loop below tests for it.
            string[] exceptionConstants = new string[] {""};

            ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency + "." + SerialTextbase.UserSerCatID);
            if (ddlFrequency == null)
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_SerInfoRequired"), EditScreenControl.MessageType.error);
                return;
            }

            // Get frequency from box
            string freqVal = ddlFrequency.SelectedItem.Value;

            // An empty value or "0" means no frequency was chosen, which only blocks generation
            // without a frequency error.
            if (freqVal == "" || freqVal == "0")
            {
                readyToGenerate = false;
            }
            else
            {
                string[] freqTokens = freqVal.Split(new char[]{' '});

                // Interpret first part of token
                frequency = freqTokens[0].Substring(0, 1);
                
                if (frequency == "Y" || frequency == "M" || frequency == "D")
                {
                    frequencyCount = Utils.GetNumber(freqTokens[0].Substring(1));
                }
                if (frequencyCount == 0)
                {
                    message = ResUtil.GetString("ErrorText_FrequencyInvalid", freqVal);
                }
                else if (freqTokens.Length > 1 && freqTokens[1].StartsWith("-d"))
                {
                    // Skipped weekdays are read only when the frequency itself was valid.
                    exceptionConstants = freqTokens[1].Substring(2).Split(new char[] { ',' });
                }
            }

            // Get start date from box
            EditFieldInterface firstDateBox = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDateStart);
            if (firstDateBox != null && firstDateBox.Text != "")
            {
                try
                {
                    // DateTime.Parse uses the current culture; a failure puts the invalid-date
                    // message ahead of any earlier message.
                    firstDate = DateTime.Parse(firstDateBox.Text);
                }
                catch
                {
                    message = ResUtil.GetString("ErrorText_DateInvalid", thisTextbase.AltLabel("SerDateStart", "Start Date")) +
                        "<br />" + message;
                }
            }
            else
            {
                readyToGenerate = false;
            }

            // The duration counts months from the start date; 0 or less is invalid, and an empty
            // box only blocks generation.
            TextBox durationBox = EditScreenControl1.GetSpecialBox("serialduration");
            if (durationBox != null && durationBox.Text != "")
            {
                duration = Utils.GetNumber(durationBox.Text);

                if (duration < 1)
                {
                    message = ResUtil.GetString("ErrorText_DurationInvalid") + "<br />" + message;
                }
            }
            else
            {
                readyToGenerate = false;
            }

            // Messages are prepended, so the generic "information required" text always comes
            // first, with the specific problems below it.
            if (!readyToGenerate)
            {
                message = ResUtil.GetString("ErrorText_SerInfoRequired") + "<br />" + message;
            }

            if (message != "")
            {
                EditScreenControl1.UpdateMessage(message, EditScreenControl.MessageType.error);
                return;
            }

            // Exclusive limit: with 12 months, a date exactly 12 months after the start is not
            // produced.
            DateTime lastDate = firstDate.AddMonths(duration);

            TextBox sbxStartVolume = EditScreenControl1.GetSpecialBox("startvolume");
            TextBox sbxStartIssue = EditScreenControl1.GetSpecialBox("startissue");
            TextBox sbxIssuesPerVolume = EditScreenControl1.GetSpecialBox("issuespervolume");
            // Numbering is used only when a start issue is given. All three numbers positive gives
            // volume mode; start volume 0 with a positive issue gives issue-only mode. Any other
            // mix shows an error but dates are still generated, without labels.
            if (sbxStartIssue != null && sbxStartIssue.Text != "")
            {
                startIssue = Utils.GetNumber(sbxStartIssue.Text);
                if (sbxStartVolume != null)
                {
                    startVolume = Utils.GetNumber(sbxStartVolume.Text);
                }
                if (sbxIssuesPerVolume != null)
                {
                    issuesPerVolume = Utils.GetNumber(sbxIssuesPerVolume.Text);
                }
                if (startVolume > 0 && startIssue > 0 && issuesPerVolume > 0)
                {
                    useVolume = true;
                }
                else if (startVolume == 0 && startIssue > 0)
                {
                    useIssueOnly = true;
                }
                else
                {
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_SerVolInfoInvalid"), EditScreenControl.MessageType.error);
                }
            }

            StringBuilder newDates = new StringBuilder();
            DateTime currDate = firstDate;
            bool first = true;
            // Used only for "D15": it alternates between adding 15 days and going back to the same
            // day of the next month.
            bool inTheMiddleOfAMonth = false;

            while (currDate.CompareTo(lastDate) < 0)
            {
                // Check for excepted dates
                bool isException = false;
                // Each skip entry is parsed and used as a weekday number; entries that fail to
                // parse or fall outside 1..7 throw, and the catch below ignores them.
                if (exceptionConstants.Length > 0 && exceptionConstants[0] != "")
                {
                    for (int i = 0; i < exceptionConstants.Length; i++)
                    {
                        try
                        {
                            int exceptionDay = int.Parse(exceptionConstants[i]);
                            if (currDate.DayOfWeek.ToString() == dayConstants[exceptionDay-1])
                            {
                                isException = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {}
                    }
                }
                if (!isException)
                {
                    // Entries are joined with "\r\n*"; the first entry's leading "*" is added when
                    // the list is appended to the dates-due field.
                    if (!first)
                    {
                        newDates.Append("\r\n*");
                    }
                    newDates.Append(currDate.ToString(SerialTextbase.DateFormat));
                    if (useVolume)
                    {
                        // Example: start volume 3, start issue 4 and 4 issues per volume label
                        // this date with volume 3 issue 4. The counter then passes 4, so the next
                        // date gets volume 4 issue 1.
                        string issueLabel = volIssueFormat.Replace("{v}", startVolume.ToString()).Replace("{i}", startIssue.ToString());
                        newDates.Append(issueLabel);
                        startIssue++;
                        if (startIssue > issuesPerVolume)
                        {
                            startVolume++;
                            startIssue = 1;
                        }
                    }
                    else if (useIssueOnly)
                    {
                        if (!string.IsNullOrEmpty(issueOnlyFormat))
                        {
                            string issueLabel = issueOnlyFormat.Replace("{i}", startIssue.ToString());
                            newDates.Append(issueLabel);
                        }
                        startIssue++;
                    }
                    first = false;
                }

                // The step happens whether or not the date was skipped, so skipped weekdays are
                // dropped rather than moved.
                if (frequency == "Y")
                {
                    currDate = currDate.AddYears(frequencyCount);
                }
                else if (frequency == "M")
                {
                    currDate = currDate.AddMonths(frequencyCount);
                }
                else if (frequency == "D")
                {
                    // Semi-monthly case: from the 1st, the next date is the 16th; from there,
                    // minus 15 days and plus one month gives the 1st of the next month. The pair
                    // stays on the same two days whatever the month's length.
                    if (frequencyCount == 15) 
                    {
                        if (inTheMiddleOfAMonth) 
                        {
                            currDate = currDate.AddDays(-15);
                            currDate = currDate.AddMonths(1);
                        } 
                        else 
                        {
                            currDate = currDate.AddDays(frequencyCount);
                        }
                        inTheMiddleOfAMonth = !inTheMiddleOfAMonth;
                    } 
                    else
                    {
                        currDate = currDate.AddDays(frequencyCount);
                    }
                }
            }

            // The new block goes on a new line after any existing due dates and starts with "*" to
            // match the separators used between entries.
            EditFieldInterface datesDueField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesDue);
            if (datesDueField != null && datesDueField.Text != "")
            {
                datesDueField.Text += "\r\n";
            }
            datesDueField.Text += "*";
            datesDueField.Text += newDates.ToString();
            // Kept in page text boxes so that a later "saveall" postback can pass the same dates
            // and start date to the related records.
            NewDates.Text = newDates.ToString();
            FirstDate.Text = firstDateBox.Text;
            message = ResUtil.GetString("StatusText_IssuesGenerated");
            Button saveallbutton = EditScreenControl1.GetButton("saveall");
            // When "save all" is enabled, the message also prompts the user to save the related
            // serials.
            if (saveallbutton != null && saveallbutton.Enabled)
            {
                message = message + " " + ResUtil.GetString("StatusText_SaveRelated");
            }
            EditScreenControl1.UpdateMessage(message, EditScreenControl.MessageType.error);
        }
        #endregion

        /// <summary>
        /// This function takes the results of the edit screen, stores
        /// the data in a dataset, builds an XML to send up to the server
        /// to add a record.
        /// </summary>

        #region RECORD_UPDATE
        private void Save_Command(Object sender, CommandEventArgs e)
		{
            /* Creating an arraylist of updated fields for later use in
             * dealing with displays and so forth
             */
            ArrayList updatedFields = new ArrayList(); 

            // Stops when a required field is empty or a typed supplier name does not resolve to an
            // ID; both checks show their own message.
            if (!EditScreenControl1.ValidateRequiredFields())
            {
                return;
            }

            if (!ValidateSupplier())
            {
                return;
            }

            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

            try
            {
                // Discards any record the textbase object built earlier before this save builds a
                // new one.
                thisTextbase.ClearDocument();

                //Once more through the collection, this time to fill
                //the XML with the updated/added data.
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // "save" and "saveall" update the record in thisID; any other command name adds a
                // new record.
                if (e.CommandName == "save" || e.CommandName == "saveall") // editing record
                {
                    thisTextbase.CreateRecord(thisID);
                }
                else // adding record
                {
                    thisTextbase.CreateRecord();

                    // Linked IDs for fields not on the screen are written to the new record so it
                    // keeps its catalogue link; the supplier is skipped because the supplier field
                    // supplies it.
                    if (linkTable != null)
                    {
                        foreach (string linkFieldName in linkTable.Keys)
                        {
                            if (linkFieldName != SerialTextbase.UserSerSuppID && fieldCollection[linkFieldName] == null)
                            {
                                thisTextbase.AddElement(linkFieldName, linkTable[linkFieldName].ToString());
                            }
                        }
                    }
                }

                foreach (object idx in fieldCollection.Keys)
                {
                    EditFieldInterface editbox = (EditFieldInterface)fieldCollection[idx];

                    // Check whether the field has been changed 
                    // We always update the field in Add mode or duplicate record
                    bool changed = false;
                    // In edit mode a field counts as changed only when its snapshot value exists
                    // and differs, so fields missing from the snapshot are never written. Adds
                    // write every field.
                    if (e.CommandName == "save" || e.CommandName == "saveall")
                    {
                        if (currentValueCollection[editbox.UserName] != null &&
                            currentValueCollection[editbox.UserName].ToString() != editbox.Text)
                        {
                            changed = true;
                        }
                    }
                    else
                    {
                        changed = true;
                    }

                    // If so, store on edited collection
                    if (changed)
                    {
                        // The supplier is stored as an ID: taken from the dropdown's value, or
                        // looked up from the name typed in the text box.
                        if (editbox.AppName == "SerSuppID")
                        {
                            DropDownList ddlSupp = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
                            if (ddlSupp != null)
                            {
                                thisTextbase.PutEntriesX(editbox.AppName, ddlSupp.SelectedValue);
                                updatedFields.Add(editbox.UserName);
                            }
                            else
                            {
                                // Get ID for supplier name typed in box
                                SupplierTextbase suppTextbase = new SupplierTextbase();
                                string suppID = suppTextbase.GetSupplierID(editbox.Text);
                                thisTextbase.PutEntriesX(editbox.AppName, suppID);
                                updatedFields.Add(editbox.UserName);
                            }                       
                        }
                        else if (!editbox.HasDot)
                        {
                            thisTextbase.PutEntriesX(editbox.AppName, editbox.Text);
                            updatedFields.Add(editbox.UserName);
                        }

                    }
                }

                // Have the components actually perform the updates
                if (e.CommandName == "save" || e.CommandName == "saveall") // save records
                {
                    thisTextbase.Update();
                }
                else // add, "addwithcopy", "duplicate"
                {
                    // A non-empty ID means the add worked, and the redirect reopens the new record
                    // in edit mode.
                    string newid = thisTextbase.AddSingle();
                    if (newid != "")
                    {
                        // Redirect to the edit page telling it to
                        // show the record that was successfully added.
                        // "bAddedSuccessfully=true" is passed as a URL parameter to differentiate this
                        // add from the ones inside the loop.  It also has the benefit of allowing
                        // the user to refresh the page to see the record as many times as desired.
                        string resultsurl = editPage + "?RecordID=" + newid + "&bAddedSuccessfully=true";
                        resultsurl += Utils.AddParam("FullDisplay");
                        Response.Redirect(resultsurl);
                    }
                }

                // Report whether update was successful
                string errors = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));

                if (errors != "")
                {
                    EditScreenControl1.UpdateMessage(errors, EditScreenControl.MessageType.error);
                }
                else
                {
                    //clear updated field values after a successful update call
                    foreach (string key in updatedFields)
                    {
                        EditFieldInterface editfield = EditScreenControl1.GetFieldInterface(key);
                        currentValueCollection[editfield.UserName] = editfield.Text;
                    }
                    // relatedIDs is set only by SaveAll_Command in this request, so a plain "save"
                    // never updates related records.
                    if (e.CommandName == "saveall" && relatedIDs != null && relatedIDs.Length > 0)
                    {
                        // Update related records
                        int nUpdated = UpdateRelated();

                        EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated") + " " +
                            ResUtil.GetString("StatusText_RelatedUpdated",
                            GenieFieldMaps.Instance.AltLabel(SerialTextbase.TextbaseName, "SerDatesDue"),
                            nUpdated.ToString()),
                            EditScreenControl.MessageType.success);
                    }
                    else
                    {
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);
                    }
                }
			}
            catch(Exception er)
            {
                Utils.LogErrors(er);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + er.Message,
                    EditScreenControl.MessageType.error);
			}
		}

        /// <summary>
        /// The related IDs are read back from session because the field is filled only on first
        /// load; Save_Command then handles "saveall" as an edit.
        /// </summary>
        private void SaveAll_Command(Object sender, CommandEventArgs e)
        {
            relatedIDs = (string[])Session["RelatedRecords"];
            Save_Command(sender, e);
        }

        /// <summary>
        /// Adds the dates in NewDates and the start date in FirstDate to each related serial and
        /// returns the sum of Update's results. It clears and reuses thisTextbase for each record,
        /// so the main record's document is gone afterwards.
        /// </summary>
        private int UpdateRelated()
        {
            int counter = 0;
            string[] outputFields = new string[] { "SerID", SerialTextbase.UserSerDatesDue, SerialTextbase.UserSerDateStart };

            for (int i = 0; i < relatedIDs.Length; i++)
            {
                XmlElement searchrecord = thisTextbase.QueryX("find " + idField + " = " + relatedIDs[i], 
                    outputFields, null);
                string recordID = thisTextbase.GetEntriesX("SerID", searchrecord);
                thisTextbase.ClearDocument();
                thisTextbase.CreateRecord(recordID);

                // The related record's current due dates, joined with "\r", are put back before
                // the new dates are put in the same field.
                string existingDates = thisTextbase.GetEntriesStringX("SerDatesDue", searchrecord, "\r");
                if (existingDates != "")
                {
                    thisTextbase.PutEntriesX("SerDatesDue", existingDates);
                }

                thisTextbase.PutEntriesX("SerDatesDue", NewDates.Text);
                thisTextbase.PutEntriesX("SerDateStart", FirstDate.Text);
                counter = counter + thisTextbase.Update();
            }
            return counter;
        }
        #endregion

        /// <summary>
        /// Binds the frequency list with value from the first column and text from the second. It
        /// then selects each row of the frequency config flagged IsDefault; that row's "Value" is
        /// matched against item text, because SelectDropDownListItem finds items by text.
        /// </summary>
        private void InitSerialFrequencyList()
        {
            ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency + "." + SerialTextbase.UserSerCatID);
            if (ddlFrequency == null)
            {
                return;
            }

            DataTable serialFrequency = GenieAppConfig.Instance.GetSerialFrequencyTable();
            
			if (serialFrequency != null)
			{
                ddlFrequency.DataSource = serialFrequency;
				ddlFrequency.DataValueField = serialFrequency.Columns[0].ToString();
				ddlFrequency.DataTextField = serialFrequency.Columns[1].ToString();
				ddlFrequency.DataBind();
				// the configured default, until the catalogue record's own frequency replaces it
				foreach (DataRow row in GenieAppConfig.Instance.GetSerialFrequency().Rows)
					if (row["IsDefault"].ToString() == "true")
						SelectDropDownListItem(row["Value"].ToString());
			}
        }

        /// <summary>
        /// Loads the record for thisID into the screen fields, and records link IDs in linkTable
        /// and the catalogue ID in catID. For the frequency dropdown it also reads frequency and
        /// issues per volume from the linked catalogue record.
        /// </summary>
        private void GetRecordValues()
        {
            string[] catOutputFields = new string[] { "CatID", CatalogTextbase.UserCatSerFrequency, CatalogTextbase.UserCatSerIssuesPerVol };
            Hashtable fieldCollection = EditScreenControl1.FieldCollection;
            string[] linkFieldNames = new string[] { SerialTextbase.UserSerCatID, SerialTextbase.UserSerSuppID };// fields that need to be pulled for hyperlinks
            // Link fields not on the screen are still requested so their IDs can be read. Example:
            // 10 screen fields with neither link field present gives 12 output fields.
            int nTotalFields = fieldCollection.Count;
            foreach (string linkFieldName in linkFieldNames)
            {
                if (fieldCollection[linkFieldName] == null)
                {
                    nTotalFields++;
                }
            }

            string[] outputFields = new string[nTotalFields];
            int j = 0;
            foreach (object idx in fieldCollection.Keys)
            {
                outputFields[j++] = idx.ToString();
            }


            foreach (string linkFieldName in linkFieldNames)
            {
                if (fieldCollection[linkFieldName] == null)
                {
                    outputFields[j++] = linkFieldName;
                }
            }
            // Query the textbase and retrieve the output fields
				
            try
            {
                XmlElement record = thisTextbase.QueryX("find " + idField + " = " + thisID, outputFields, null);

                // Cat ID used to find data in Serial Frequency CL pairs
                catID = thisTextbase.GetEntriesX("SerCatID", record);

                // In the case of a single record result, set fields
                if (thisTextbase.NumRecs(record) == 1)
                {
                    foreach (object idx in fieldCollection.Keys)
                    {
                        EditFieldInterface editbox = (EditFieldInterface)fieldCollection[idx];

                        // Need to handle dropdowns (lookup) and linked fields differently.
                        if (editbox.UIControl.GetType().ToString() != "System.Web.UI.WebControls.DropDownList")
                        {
                            // find linked fields and store them in the hashtable.
                            if (editbox.HasDot)
                            {
                                if (linkTable == null)
                                {
                                    linkTable = new Hashtable();
                                    Session["LinkTable"] = linkTable;
                                }

                                // A link ID is stored once per primary field name. An empty link
                                // value gives an error naming the linked textbase but still fills
                                // the display text.
                                if (linkTable[editbox.UserPrimaryName] == null)
                                {
                                    string resultstext = thisTextbase.GetEntriesX(editbox.PrimaryName, record);
                                    if (resultstext != "")
                                    {
                                        linkTable.Add(editbox.UserPrimaryName, resultstext);
                                    }
                                    else
                                    {
                                        string tbaseName = Utils.GetSecondaryTextbaseName(editbox.PrimaryName);
                                        EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordNoLink", tbaseName), EditScreenControl.MessageType.error);
                                    }
                                }
                   
                                // Fill in the field with primary name. This is deliberately put outside the "if block", for some
                                // reason, who knows why, if put in it, it doesn't work.
                                editbox.Text = thisTextbase.GetEntriesX(editbox.AppName, record);
                            }
                            else if (editbox.AppName == "SerSuppID")
                            {
                                // A supplier text box shows the supplier's name, not the ID stored
                                // in the record.
                                editbox.Text = GetSupplierName(thisTextbase.GetEntriesX(editbox.AppName, record));
                            }
                            else
                            {
                                editbox.Text = thisTextbase.GetEntriesX(editbox.AppName, record);
                            }
                        }
                        else if (editbox.AppName == "SerSuppID")
                        {
                            string suppID = thisTextbase.GetEntriesX("SerSuppID", record);
                            // A supplier dropdown is rebuilt from all suppliers with this record's
                            // ID selected.
                            SetupSupplierList(suppID);
                        }
                        else if (editbox.AppName == "CatSerFrequency.SerCatID")
                        {
                            // The frequency lives on the linked catalogue record, so the serial's
                            // catalogue ID is recorded as its link and used to query the
                            // catalogue.
                            if (linkTable == null)
                            {
                                linkTable = new Hashtable();
                                Session["LinkTable"] = linkTable;
                            }
                            if (catID != "")
                            {
                                if (linkTable[editbox.UserPrimaryName] == null)
                                {
                                    linkTable.Add(editbox.UserPrimaryName, catID);
                                }

                                // Get frequency from Catalog
                                CatalogTextbase thisTextbase2 = new CatalogTextbase();
                                XmlElement catrecord = thisTextbase2.QueryX("find CatID = " + catID, catOutputFields, null);

                                int nCat = thisTextbase2.NumRecs(catrecord);
                                if (nCat == 1)
                                {
                                    string freqCat = thisTextbase2.GetEntriesStringX("CatSerFrequency", catrecord);
                                    if (freqCat != "")
                                    {
                                        // Selecting the catalogue's frequency replaces the default
                                        // chosen in InitSerialFrequencyList.
                                        SelectDropDownListItem(freqCat);
                                    }

                                    TextBox sbxCat = EditScreenControl1.GetSpecialBox("issuespervolume");
                                    if (sbxCat != null)
                                    {
                                        sbxCat.Text = thisTextbase2.GetEntriesStringX("CatSerIssuesPerVol", catrecord);
                                    }
                                }
                                else
                                {
                                    string catMessage = ResUtil.GetString("ErrorText_CatalogLoad") + "<br />";
                                    string messageResource;
                                    // Zero catalogue matches and several matches get different
                                    // messages, each including the catalogue ID.
                                    if (nCat == 0)
                                        messageResource = "ErrorText_RecordIdNone";
                                    else 
                                        messageResource = "ErrorText_RecordIdMultiple";
                                    
                                    catMessage = catMessage + ResUtil.GetString(messageResource, catID);

                                    EditScreenControl1.UpdateMessage(catMessage, EditScreenControl.MessageType.error);
                                }
                            }
                            else
                            {
                                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordNoLink", CatalogTextbase.TextbaseName), 
                                    EditScreenControl.MessageType.error);
                            }
                        }
                    }
                }

                // Since on staging field, error top when textbox gets even empty. 
                TextBox durationBox = EditScreenControl1.GetSpecialBox("serialduration");
                if (durationBox != null)
                {
                    // Each fresh load sets the duration box to 12, so date generation covers a
                    // year unless the user changes it.
                    durationBox.Text = "12";
                }
            }
            catch (Exception er)
            {
                Utils.LogErrors(er);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + er.Message,
                    EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Returns the IDs of serials with the same catalogue ID other than this one, or null when
        /// catID is empty or the query fails.
        /// </summary>
        private string[] GetRelatedRecords()
        {
            if (string.IsNullOrEmpty(catID))
            {
                return null;
            }
            string[] outputFields = new string[] { "SerID" };
            string querytext;
            try
            {
                querytext = ("find ('{0}' = {1}) not ({2} = {3})");
                // Example: catalogue field name X, catID 42 and thisID 7 give "find ('X' = 42) not
                // (SerID = 7)".
                querytext = String.Format(querytext,SerialTextbase.UserSerCatID,catID,"SerID",thisID);

                XmlElement resultsRecord = thisTextbase.QueryX(querytext, outputFields, null);
                string resultsText = thisTextbase.GetEntriesStringX("SerID", resultsRecord, "|");
                // The IDs come back joined by "|"; an empty result splits into a single empty
                // string, which Page_Load treats as none.
                return resultsText.Split('|');
            }
            catch (Exception er)
            {
                Utils.LogErrors(er);
                return null;
            }
        }

        /// <summary>
        /// Clears the frequency selection, then selects the item whose text equals myValue.
        /// FindByText returns null when no item matches, and the resulting exception is logged,
        /// leaving nothing selected.
        /// </summary>
        private void SelectDropDownListItem(string myValue)
        {
            ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency + "." + SerialTextbase.UserSerCatID);
            if (ddlFrequency == null)
            {
                return;
            }
            ddlFrequency.ClearSelection();

            if (myValue == "")
            {
                return;
            }

            try
            {
                ddlFrequency.Items.FindByText(myValue).Selected = true;
            }
            catch (Exception er)
            {
                Utils.LogErrors(er);
            }
        }

        #region DUPLICATE
        /// <summary>
        /// Rebuilds the supplier dropdown from every supplier record, with a blank first item and
        /// names as text and IDs as values, then selects suppID. An ID not in the list is added,
        /// and a non-empty one gets a "not found" suffix on its text.
        /// </summary>
        private void SetupSupplierList(string suppID)
        {
		    DropDownList ddlSupplier = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
            if (ddlSupplier != null)
            {
                //Load editable TLs
                string[] supplierColsView = new string[]{SupplierTextbase.UserSuppName,"SuppID"};
				SupplierTextbase Suppliers = new SupplierTextbase();
                // The "*" query asks for all suppliers, returning name and ID for each.
                XmlElement allSuppliers = Suppliers.QueryX("find SuppID = *",supplierColsView,supplierColsView);
            
                XmlNodeList suppList = Suppliers.RecordNodes(allSuppliers);
                int nSuppCount = suppList.Count;
                ddlSupplier.Items.Clear();

                // Make the first item empty
                ddlSupplier.Items.Add("");
                ddlSupplier.Items[0].Value="";

                for (int i = 0; i < nSuppCount; i++)
                {
                    ddlSupplier.Items.Add(suppList[i].SelectSingleNode("inmr0:" + 
                        SupplierTextbase.UserSuppName, Suppliers.NamespaceManager).InnerText);
                    // Offset by one because item 0 is the blank entry; Enabled is set only when at
                    // least one supplier comes back.
                    ddlSupplier.Items[i+1].Value = suppList[i].SelectSingleNode("inmr0:SuppID", Suppliers.NamespaceManager).InnerText;
                    ddlSupplier.Enabled = true;
                }

                // add missing supplier to list
                int suppIndex = Utils.FindItemByValue(ddlSupplier, suppID);
                if (suppIndex == -1)
                {
                    ListItem newSupp = new ListItem();
                    newSupp.Text = suppID;
                    if (suppID != "")
                    {
                        newSupp.Text = newSupp.Text + " " + ResUtil.GetString("ErrorText_SupplierNotFound");
                    }
                    newSupp.Value = suppID;
                    ddlSupplier.Items.Add(newSupp);
                    ddlSupplier.Items.FindByValue(suppID).Selected = true;
                }
                else
                {
                    ddlSupplier.SelectedIndex = suppIndex;
                }
            }
        }

        /// <summary>
        /// Event called when the duplicate button is pushed on the bottom of the edit script.
        /// Transposes the data from this script to the canned data, and jumps to a page telling
        /// it to do a duplicate on the data.  This code is found in other edit pages, only a few
        /// things are changed from page to page.
        /// </summary>
        private void Duplicate_Command(object sender, CommandEventArgs e)
        {
            // The supplier ID must be in the link table because RestoreRecord reads it from there
            // on the duplicate page.
            DropDownList suppList = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
            if (suppList != null)
            {
                if (linkTable == null)
                {
                    linkTable = new Hashtable();
                    Session["LinkTable"] = linkTable;
                }
                if (linkTable[SerialTextbase.UserSerSuppID] == null)
                {
                    linkTable.Add(SerialTextbase.UserSerSuppID, suppList.SelectedItem.Value);
                }
                else
                {
                    linkTable[SerialTextbase.UserSerSuppID] = suppList.SelectedItem.Value;
                }
            }
            else
            {
                // lookup supplier name and get ID for link table
                TextBox suppNameBox = EditScreenControl1.GetTextBox(SerialTextbase.UserSerSuppID);
                // A typed supplier name is turned into an ID; an unknown name stops the duplicate
                // with an invalid-field message when that field's interface can be found.
                if (suppNameBox != null && suppNameBox.Text != string.Empty)
                {
                    string suppID;
                    try
                    {
                        SupplierTextbase suppTextbase = new SupplierTextbase();
                        suppID = suppTextbase.GetSupplierID(suppNameBox.Text);
                        if (suppID == string.Empty)
                        {
                            EditFieldInterface sbxSupp = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
                            if (sbxSupp != null)
                            {
                                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Invalid", sbxSupp.BoxLabel), EditScreenControl.MessageType.error);
                                return;
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        Utils.LogErrors(er);
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Finding", supplierNoun) + er.Message, EditScreenControl.MessageType.error);
                        return;
                    }
                    if (linkTable == null)
                    {
                        linkTable = new Hashtable();
                    }
                    if (linkTable[SerialTextbase.UserSerSuppID] == null)
                    {
                        linkTable.Add(SerialTextbase.UserSerSuppID, suppID);
                    }
                    else
                    {
                        linkTable[SerialTextbase.UserSerSuppID] = suppID;
                    }
                }
            }

            // Stores the links and both screen collections for RestoreRecord. The redirect has no
            // RecordID, so the new page opens in add mode with Duplicate=true.
            Session["LinkTable"] = linkTable;
            Session["DuplicateData"] = EditScreenControl1.FieldCollection;
            Session["SpecialBoxes"] = EditScreenControl1.SpecialBoxCollection;

            string resultsurl = editPage + "?FullDisplay=true&Duplicate=true";
            if (!string.IsNullOrEmpty(Request["Type"]))
            {
                resultsurl = resultsurl + "&Type=" + Request["Type"];
            }
            Response.Redirect(resultsurl);
        }
        #endregion

        /// <summary>
        /// Returns false only when a name typed in the supplier text box resolves to no ID and that
        /// field's interface is found. A dropdown supplier, an empty box, or a lookup exception
        /// (logged and shown) all return true.
        /// </summary>
        private bool ValidateSupplier()
        {
            string errors = ResUtil.GetString("ErrorText_RecordUpdate") + "<br />";
            TextBox suppNameBox = EditScreenControl1.GetTextBox(SerialTextbase.UserSerSuppID);
            if (suppNameBox != null && suppNameBox.Text != string.Empty)
            {
                try
                {
                    SupplierTextbase suppTextbase = new SupplierTextbase();
                    string suppID = suppTextbase.GetSupplierID(suppNameBox.Text);
                    if (suppID == string.Empty)
                    {
                        EditFieldInterface sbxSupp = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
                        if (sbxSupp != null)
                        {
                            EditScreenControl1.UpdateMessage(errors + ResUtil.GetString("ErrorText_Invalid", sbxSupp.BoxLabel), EditScreenControl.MessageType.error);
                            return false;
                        }
                    }
                }
                catch (Exception er)
                {
                    Utils.LogErrors(er);
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Finding", supplierNoun) + er.Message, EditScreenControl.MessageType.error);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns "" for an empty ID, and also when no name is found; in that case it shows a
        /// message naming the supplier field.
        /// </summary>
        private string GetSupplierName(string suppID)
        {
            string suppValue = "";
            if (suppID == string.Empty)
            {
                return suppValue;
            }

            try
            {
                SupplierTextbase suppTextbase = new SupplierTextbase();
                suppValue = suppTextbase.GetSupplierName(suppID);
                if (suppValue == "")
                {
                    EditFieldInterface ctlSupp = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FieldGetName", ctlSupp.BoxLabel), EditScreenControl.MessageType.error);
                }
            }
            catch (Exception er)
            {
                Utils.LogErrors(er);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", er.Message), EditScreenControl.MessageType.error);
            }
            return suppValue;
        }
        /// <summary>
        /// Screen title built from the serial setup title resource, formatted with historyLinkText.
        /// </summary>
        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_SerialSetup", historyLinkText);
            }
        }

    }
}
