/*
 * Adds, edits, duplicates, deletes and steps through records of the ILL textbase, using an
 * EditScreenControl for the fields and buttons. Page_Load checks edit rights and reads the cached
 * search result from session. It picks add or edit mode from the RecordID parameter, sets up the
 * buttons and wires the control's events, then on first load either fills the fields from the
 * textbase or restores duplicated values. State passes between requests through session entries
 * (TextbaseData, LinkTable, CurrentValues, DuplicateData, ImageName, DocumentName) and through the
 * query parameters that the command handlers put on their redirects back to this page. Borrower
 * and lender are shown as names but stored as IDs, so they are converted on load and again on
 * save.
 */
using System;
using System.Data;

namespace Evdanix.Genie
{
	/// <summary>
	/// Add and edit records in the ILL textbase.
	/// </summary>
	public class ILL_Edit : System.Web.UI.Page
	{
		/// <summary>
		/// Static fields are shared by every request. idField is the ID field of this textbase; it
		/// builds the "find &lt;idField&gt; = &lt;id&gt;" queries and names the column read from
		/// cached result rows.
		/// </summary>
		private static readonly string textbaseName = Components.ILLTextbase.TextbaseName;
		private static readonly string idField = Utilities.Utils.GetTextbaseID(textbaseName);
		/// <summary>
		/// The borrower field gets the input focus at the end of Page_Load.
		/// </summary>
		private static readonly string thisFocusField = Components.ILLTextbase.UserILLBorrID;

		/// <summary>
		/// This label for the textbase is used in the breadcrumbs, the page title and one lookup
		/// error message.
		/// </summary>
		private string historyLinkText = Utilities.GenieFieldMaps.Instance.HistoryLink(textbaseName);
		/// <summary>
		/// Every redirect back to this page builds its query string on this name.
		/// </summary>
		private string editPage = "ill_edit.aspx";
		private string reportPage = Utilities.Utils.GetDefaultReportPage(textbaseName);
		private string searchPage = Utilities.Utils.GetDefaultSearchPage(textbaseName);
		private string editScreen = "ill_edit";

		protected EditScreenControl EditScreenControl1;
		protected System.Web.UI.WebControls.Label EditTipsHead;
		protected System.Web.UI.WebControls.Label EditTipsBody;
		/// <summary>
		/// This is the search result DataSet kept in session. The row order of its "Record" table
		/// defines what previous and next mean.
		/// </summary>
		protected DataSet TextbaseData;

		private Components.ILLTextbase thisTextbase;
		/// <summary>
		/// Stays 0 when no DataSet is in session. Delete_Command overwrites it with the
		/// TotalRecords value of LastResult.
		/// </summary>
		private int nRecordCount;
		/// <summary>
		/// Stays -1 until GetOffset sets it. Any negative value hides the previous and next
		/// buttons.
		/// </summary>
		private int nRecordOffset = -1;
		/// <summary>
		/// Both flags go to SetupFileUploadControls. RemoveImage_Command and AddSave_Command also
		/// check them to decide whether upload values are written.
		/// </summary>
		private bool isDuplicate;
		private bool isNewRecord;
		/// <summary>
		/// An empty ID means add mode. This includes the duplicate flow, whose redirect carries no
		/// RecordID.
		/// </summary>
		private string thisID = "";
		/// <summary>
		/// Holds one primary entry per linked field, keyed by UserPrimaryName and read from the
		/// loaded record. It is kept in session so that a duplicate can write these entries into
		/// the new record.
		/// </summary>
		private System.Collections.Hashtable linkTable;
		/// <summary>
		/// Holds the field values as first shown, keyed by user field name. On save only fields
		/// whose text differs from this snapshot are written.
		/// </summary>
		private System.Collections.Hashtable currentValueCollection;

		/// <summary>
		/// Initialize the page.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// The Load handler has to be attached before base.OnInit raises later events, or
			// Page_Load would never run.
			InitializeComponent();
			base.OnInit(e);
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, EventArgs e)
		{
			// Response.Redirect(string) ends the response, so nothing below runs for a user
			// without edit rights.
			if (!Utilities.Keys.CanEdit(textbaseName))
			{
				Response.Redirect("access_denied.aspx");
			}

			// The DataSet is missing when the page is opened without a prior search. The count
			// then stays 0.
			TextbaseData = (DataSet)Session["TextbaseData"];
			if (TextbaseData != null)
			{
				nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
			}


			// Retrieve ID of record to be displayed.
			EditTipsHead.Text = Utilities.ResUtil.GetString("ScreenTips_EditHeader");
			EditTipsBody.Text = Utilities.ResUtil.GetString("ScreenTips_EditBody");

			// A RecordID that is not a plain ID is treated as no ID at all. thisID stays "" and
			// the page opens as a new record.
			if (Utilities.Utils.IsPlainID(Request.Params["RecordID"]))
			{
				thisID = Request.Params["RecordID"];
				nRecordOffset = GetOffset(thisID);
			}
			else
			{
				isNewRecord = true;
			}

			// Only the literal value "true" turns on duplicate mode.
			if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true")
			{
				isDuplicate = true;
			}

			thisTextbase = new Components.ILLTextbase();

			try
			{
				// If building the screen fails, the control is hidden and the error is written
				// directly. The method returns before any events are wired, so no buttons work on
				// this request.
				EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Utilities.Keys.CanDelete(textbaseName), true);
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				EditScreenControl1.Visible = false;
				Response.Write(Utilities.Utils.FormatErrorDisplay(ex.Message));
				return;
			}

			// The screen's own tip replaces the default tip body only when its location is "left",
			// in any letter case.
			if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
			{
				EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
			}

			// The handlers are wired on every request, postbacks included, because the button
			// events are raised after Load.
			EditScreenControl1.OnRemoveImage += new System.Web.UI.WebControls.CommandEventHandler(RemoveImage_Command);
			EditScreenControl1.OnAddSaveButtonClick += new System.Web.UI.WebControls.CommandEventHandler(AddSave_Command);
			EditScreenControl1.OnNewButtonClick += new System.Web.UI.WebControls.CommandEventHandler(New_Command);
			EditScreenControl1.OnDeleteButtonClick += new System.Web.UI.WebControls.CommandEventHandler(Delete_Command);
			EditScreenControl1.OnNextRecordButtonClick += new System.Web.UI.WebControls.CommandEventHandler(NextRecord_Command);
			EditScreenControl1.OnPrevRecordButtonClick += new System.Web.UI.WebControls.CommandEventHandler(PrevRecord_Command);
			EditScreenControl1.OnDuplicateButtonClick += new System.Web.UI.WebControls.CommandEventHandler(Duplicate_Command);

			// In add and duplicate mode only the Add button is shown.
			if (thisID == "")
			{
				EditScreenControl1.ShowButtonAndParentCell("add", true);
				EditScreenControl1.ShowButtonAndParentCell("save", false);
				EditScreenControl1.ShowButtonAndParentCell("new", false);
				EditScreenControl1.ShowButtonAndParentCell("delete", false);
				EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
				EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
				EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);

				// Set the request date to today's date in add mode
				Utilities.EditFieldInterface ifReqDate = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLRequestDate);
				// This sits outside the IsPostBack check, so every add-mode request sets the
				// request date to today in ILLTextbase.DateFormat.
				if (ifReqDate != null)
				{
					ifReqDate.Text = System.DateTime.Now.ToString(Components.ILLTextbase.DateFormat);
				}

				// The need-before default is set only on first load, so a date the user typed
				// survives postbacks. For example, with DaysUntilILLNeedBefore at 14, a load on 1
				// March gives 15 March.
				if (!IsPostBack)
				{
					Utilities.EditFieldInterface ifilldate = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLNeedBefore);
					if (ifilldate != null)
					{
						ifilldate.Text = System.DateTime.Now.AddDays(Components.ILLTextbase.DaysUntilILLNeedBefore).ToString(Components.ILLTextbase.DateFormat);
					}

				}
			}
			else
			{
				EditScreenControl1.ShowButtonAndParentCell("add", false);
				EditScreenControl1.ShowButtonAndParentCell("delete", true);
				EditScreenControl1.ShowButtonAndParentCell("new", true);
				EditScreenControl1.ShowButtonAndParentCell("save", true);
				EditScreenControl1.ShowButtonAndParentCell("duplicate", true);

				// Previous and next appear only when the record is in the cached list and was not
				// just added. For example, at offset 0 of 5 previous is disabled, and at offset 4
				// next is disabled because 4 == 5 - 1. With a single row both are disabled.
				if (Request.Params["bAddedSuccessfully"] != "true" && nRecordOffset >= 0)
				{
					EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
					EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
					if (nRecordOffset == 0)
					{
						EditScreenControl1.EnableButton("prevrecord", false);
					}
					if (nRecordOffset == (nRecordCount - 1))
					{
						EditScreenControl1.EnableButton("nextrecord", false);
					}
				}
				else
				{
					EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
					EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
				}
			}

			// The handlers run after Load, so they need this table restored on every request.
			linkTable = (System.Collections.Hashtable)Session["LinkTable"];

			if (!IsPostBack)
			{
				// A duplicate keeps the session link table and upload names that Duplicate_Command
				// stored. A normal first load clears them so that nothing from an earlier record
				// leaks in.
				if (isDuplicate)
				{
					RestoreRecord();
				}
				else
				{
					linkTable = null;
					Session["LinkTable"] = null;
					Session["DocumentName"] = null;
					Session["ImageName"] = null;
					Session["DuplicateData"] = null;

					GetRecordValues();

					// The snapshot is taken after GetRecordValues, so borrower and lender already
					// hold names. The upload file names are added under their user field names.
					currentValueCollection = EditScreenControl1.CollectCurrentValues();
					if (EditScreenControl1.ImageUpload != null)
					{
						currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
					}
					if (EditScreenControl1.DocumentUpload != null)
					{
						currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
					}
					// Postbacks compare against this first-load snapshot, not against the posted
					// values.
					Session["CurrentValues"] = currentValueCollection;

				}

				// Values remembered in persistence cookies fill the form only for a plain add, not
				// for a duplicate.
				if (!isDuplicate && thisID == "")
				{
					EditScreenControl1.AssignPersistentDataToUI();
				}
			}
			else
			{
				// This reuses the snapshot from first load. It is null if the session has lost it.
				currentValueCollection = (System.Collections.Hashtable)Session["CurrentValues"];
			}

			// Both flags arrive on redirects issued by Delete_Command and AddSave_Command.
			if (Request.Params["bDeletedSuccessfully"] == "true")
			{
				EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("StatusText_RecordDeleted"), Evdanix.Genie.EditScreenControl.MessageType.success);
			}
			if (Request.Params["bAddedSuccessfully"] == "true")
			{
				EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("StatusText_RecordAdded"), Evdanix.Genie.EditScreenControl.MessageType.success);
			}

			// Focus on textbox (thisFocusField)
			Utilities.EditFieldInterface ifFocus = EditScreenControl1.GetFieldInterface(thisFocusField);
			if (ifFocus != null)
			{
				SetFocus(ifFocus.UIControl);
			}

			ConstructHyperlinks();

			SetupFileUploadControls();

			// Upload URLs are set only on first load.
			if (!IsPostBack)
			{
				if (EditScreenControl1.ImageUpload != null)
				{
					EditScreenControl1.ImageUpload.SetUploadURL();
				}
				if (EditScreenControl1.DocumentUpload != null)
				{
					EditScreenControl1.DocumentUpload.SetUploadURL();
				}
			}

			// Evaluates the binding expressions in the markup, such as PageTitle.
			this.DataBind();
		}

		/// <summary>
		/// Rebuilds the breadcrumb trail on each request. Without StartPage the user did not come
		/// from a search, so the trail starts at the add-new link. With StartPage it links back to
		/// the search page, the result list and, when FullDisplay=true, the full display, each
		/// using a session URL or a report page default. The trail ends with an edit label carrying
		/// the record ID, or a duplicate label.
		/// </summary>
		private void ConstructHyperlinks()
		{
			BreadCrumbs bc = EditScreenControl1.BreadCrumbControl;
			if (bc == null)
			{
				return;
			}

			bc.Reset();

			// A duplicate also has an empty thisID but continues past this point, so it keeps a
			// trail.
			if (thisID == "" && !isDuplicate)	//Add mode
			{
				EditScreenControl1.ShowBreadCrumbSection(false);
				return;
			}
			else if (Request.Params["StartPage"] == null)
			{
				bc.AddLink("BreadCrumb_AddNew", historyLinkText, false, "~/../" + editPage);
			}
			else
			{
				string searchUrl = "~/../" + searchPage;
				// The query screen name and RestoreQuery=1 are appended only when the textbase has
				// a query screen.
				if (Utilities.Utils.GetQueryScreenName(textbaseName) != null)
				{
					searchUrl += "?QueryScreen=" + Utilities.Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";
				}

				bc.AddLink("BreadCrumb_Search", historyLinkText, true, searchUrl);

				string urlReturn = Utilities.Utils.GetURLFromSession("LastResult");

				// With no stored result URL, the link falls back to the report page summary
				// action.
				if (urlReturn == "")
				{
					urlReturn = "~/../" + reportPage + "?AC=DO_SUMMARY";
				}

				bc.AddLink("BreadCrumb_SearchResults", urlReturn);

				if (Request.Params["FullDisplay"] == "true")
				{
					string fullRecordURL = Utilities.Utils.GetURLFromSession("FullRecord");
					if (fullRecordURL == "")
					{
						fullRecordURL = "~/../" + reportPage + "?AC=DO_DETAIL";
					}
					bc.AddLink("BreadCrumb_FullDisplay", fullRecordURL);
				}
			}

			if (!isDuplicate)
			{
				// The RecordID parameter is passed to the label as received.
				bc.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record", Request.Params["RecordID"]);
			}
			else
			{
				bc.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
			}
		}

		private void SetupFileUploadControls()
		{
			EditScreenControl1.SetupFileUploadControls(isNewRecord, isDuplicate);
		}

		/// <summary>
		/// Fetches the record by ID and fills every screen field. It first builds the list of field
		/// names to fetch: all FieldCollection keys, the borrower and lender ID fields when they
		/// are not on screen, and the upload field names. For example, 10 screen fields with the
		/// borrower on screen, no lender field and only an image upload give 10 + 1 + 1 = 12 names.
		/// Exactly one hit fills the form; zero or several hits show an error instead.
		/// </summary>
		private void GetRecordValues()
		{
			if (thisID == "")	// For an Add command, never init record.
			{
				return;
			}

			System.Collections.Hashtable FieldCollection = EditScreenControl1.FieldCollection;

			// Retrieve and fill in textbox values ...
			string[] fieldNames;

			// These two fields are always fetched so their stored IDs can be turned into names
			// further down.
			string[] additionalFieldNames = { Components.ILLTextbase.UserILLBorrID, Components.ILLTextbase.UserILLILnID };

			// Make room in the array for the additional fields
			int nFieldCount = FieldCollection.Count;
			foreach (string s in additionalFieldNames)
			{
				if (FieldCollection[s] == null)
				{
					nFieldCount++;
				}
			}

			if (EditScreenControl1.ImageUpload != null)
			{
				nFieldCount++;
			}
			if (EditScreenControl1.DocumentUpload != null)
			{
				nFieldCount++;
			}
			fieldNames = new String[nFieldCount];

			int j = 0;
			// Find additional fields not in collection:
			foreach (Object o in FieldCollection.Keys)
			{
				fieldNames[j++] = o.ToString();
			}
			foreach (string s in additionalFieldNames)
			{
				if (FieldCollection[s] == null)
				{
					fieldNames[j++] = s;
				}
			}

			if (EditScreenControl1.ImageUpload != null)
			{
				fieldNames[j++] = EditScreenControl1.ImageUpload.UserFieldName;
			}

			if (EditScreenControl1.DocumentUpload != null)
			{
				// This is the last slot, so no increment is needed.
				fieldNames[j] = EditScreenControl1.DocumentUpload.UserFieldName;
			}

			try
			{
				System.Xml.XmlElement XmlRecord = thisTextbase.QueryX("find " + idField + " = " + thisID, fieldNames, null);

				int nRecCount = thisTextbase.NumRecs(XmlRecord);
				if (nRecCount == 1)
				{
					//... then fill in the text fields with values ...
					foreach (Object o in FieldCollection.Keys)
					{
						Utilities.EditFieldInterface ef = (Utilities.EditFieldInterface)FieldCollection[o];

						// A linked field stores its primary entry once per UserPrimaryName. An
						// empty entry means the record has no link, and the error names the
						// secondary textbase.
						if (ef.HasDot)
						{
							if (linkTable == null)
							{
								linkTable = new System.Collections.Hashtable();
								// The table goes into session as soon as it is created.
								Session["LinkTable"] = linkTable;
							}
							if (linkTable[ef.UserPrimaryName] == null)
							{
								string entry = thisTextbase.GetEntriesX(ef.PrimaryName, XmlRecord);
								if (entry != "")
								{
									linkTable.Add(ef.UserPrimaryName, entry);      // Keep for use in editing
								}
								else
								{
									string tname = Utilities.Utils.GetSecondaryTextbaseName(ef.PrimaryName);
									EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("ErrorText_RecordNoLink", tname), Evdanix.Genie.EditScreenControl.MessageType.error);
								}
							}
						}
						// Every field gets its own value, whether it is linked or not.
						ef.Text = thisTextbase.GetEntriesX(ef.AppName, XmlRecord);
					}

					if (EditScreenControl1.ImageUpload != null)
					{
						EditScreenControl1.ImageUpload.RecordID = thisID;
					}

					if (EditScreenControl1.DocumentUpload != null)
					{
						EditScreenControl1.DocumentUpload.RecordID = thisID;
					}

					if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
					{
						EditScreenControl1.ImageUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.ImageUpload.FieldName, XmlRecord);
						// The session copies of the file names are read again by RestoreRecord and
						// cleared by RemoveImage_Command.
						Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
					}

					if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
					{
						EditScreenControl1.DocumentUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.DocumentUpload.FieldName, XmlRecord);
						Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
					}

					// Get names for borrower and lender from their identifiers

					Utilities.EditFieldInterface borrID = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLBorrID);
					// The stored value is an ID and is replaced by the display name.
					// AddSave_Command converts the name back with GetIDByName.
					if (borrID != null && borrID.Text != "")
					{
						Components.BorrowerTextbase btb = new Components.BorrowerTextbase();
						borrID.Text = btb.GetNameByID(borrID.Text);
					}

					Utilities.EditFieldInterface ilnID = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLILnID);
					if (ilnID != null && ilnID.Text != "")
					{
						Components.ILLenderTextbase iltb = new Components.ILLenderTextbase();
						ilnID.Text = iltb.GetNameByID(ilnID.Text);
					}
				}
				else
				{
					// A count of 0 selects the "none" message and anything above 1 selects the
					// "multiple" message. The ID is HTML-encoded because the message contains
					// markup.
					string ErrorText = Utilities.ResUtil.GetString("ErrorText_RecordLoad") + "<br />";
					string sMsgType;
					if (nRecCount == 0)
					{
						sMsgType = "ErrorText_RecordIdNone";
					}
					else
					{
						sMsgType = "ErrorText_RecordIdMultiple";
					}

					ErrorText += Utilities.ResUtil.GetString(sMsgType, Server.HtmlEncode(thisID));
					EditScreenControl1.UpdateMessage(ErrorText, Evdanix.Genie.EditScreenControl.MessageType.error);
				}
			}
			catch (Exception ex)
			{
				// Load failures only show a message; Page_Load carries on with empty fields.
				Utilities.Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
			}
		}

		/// <summary>
		/// Copies values from DuplicateData, which is the FieldCollection saved by
		/// Duplicate_Command, into the fields with matching UserName. It skips the ID field and any
		/// field marked ClearOnDuplicate.
		/// </summary>
		private void RestoreRecord()
		{
			System.Collections.Hashtable newHash = (System.Collections.Hashtable)Session["DuplicateData"];
			if (newHash != null)
			{
				System.Collections.Hashtable FieldCollection = EditScreenControl1.FieldCollection;

				foreach (object o in FieldCollection.Keys)
				{
					Utilities.EditFieldInterface ef = (Utilities.EditFieldInterface)FieldCollection[o];

					if ((ef.AppName != idField) && (ef.ClearOnDuplicate == false))
					{
						// Exception: ILLRequestDate. Forget copy. Set to current date.
						if (ef.AppName == "ILLRequestDate")
						{
							// The request date of a copy is always today, taken from
							// GenieAppConfig.
							ef.Text = Utilities.GenieAppConfig.Instance.GetToday();
						}
						else
						{
							// Exception: Set ILLNeedBefore
							if (ef.AppName == "ILLNeedBefore")
							{
								// This default survives only when the source has no value for the
								// field; otherwise the copied value below overwrites it.
								ef.Text = DateTime.Now.AddDays(Components.ILLTextbase.DaysUntilILLNeedBefore).ToString(Components.ILLTextbase.DateFormat);
							}
							if (newHash[ef.UserName] != null)
							{
								// The saved entries are interface objects, so the value is read
								// from their Text.
								ef.Text = ((Utilities.EditFieldInterface)newHash[ef.UserName]).Text;
							}
						}
					}
				}

				// Needed only for duplication of a record
				if (EditScreenControl1.ImageUpload != null)
				{
					// These names were stored by Duplicate_Command or by GetRecordValues.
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
		/// Returns the position of the ID in the cached DataSet. Page_Load treats a negative result
		/// as not in the list.
		/// </summary>
		protected int GetOffset(string RecID)
		{
			return Utilities.Utils.GetOffset(RecID, textbaseName, TextbaseData);
		}

		/// <summary>
		/// Starts from the offset that Page_Load computed on this request and moves one row
		/// forward. It redirects to the ID in that row and keeps the StartPage parameter so the
		/// breadcrumbs still lead back to the search. The button is disabled on the last row.
		/// </summary>
		private void NextRecord_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			if (nRecordCount >= 0)
			{
				nRecordOffset++;

				string NextRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				string nextPage = editPage + "?RecordID=" + NextRecordID;
				nextPage += Utilities.Utils.AddParams("StartPage");

				Response.Redirect(nextPage);
			}
		}

		/// <summary>
		/// Mirrors NextRecord_Command, moving one row back. The button is disabled at offset 0.
		/// </summary>
		private void PrevRecord_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			if (nRecordCount > 0)
			{
				nRecordOffset--;
				string PrevRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				string nextPage = editPage + "?RecordID=" + PrevRecordID;
				nextPage += Utilities.Utils.AddParams("StartPage");

				Response.Redirect(nextPage);
			}
		}

		/// <summary>
		/// A bare URL with no RecordID opens add mode.
		/// </summary>
		private void New_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			Response.Redirect(editPage);
		}

		/// <summary>
		/// Deletes the record matching thisID and treats errorCode 1 as success. A record just
		/// added outside a search returns to a blank page. Otherwise its row is removed from the
		/// cached DataSet so navigation no longer reaches it, and the user goes to the results or
		/// the search page.
		/// </summary>
		private void Delete_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			string[] fieldNames = { idField };

			string query = "find " + idField + " = " + thisID;

			try
			{
				int errorCode = thisTextbase.DeleteX(query, fieldNames);

				if (errorCode == 1)
				{
					if (Request.Params["bAddedSuccessfully"] == "true" && Request.Params["StartPage"] == null)
					{
						Response.Redirect(editPage + "?bDeletedSuccessfully=true");
					}

					// The offset is looked up again here because it is needed to find the row to
					// remove.
					int nDelRecOffset = GetOffset(thisID);

					if (nDelRecOffset >= 0)
					{
						TextbaseData.Tables["Record"].Rows[nDelRecOffset].Delete();
						Session["TextbaseData"] = TextbaseData;
					}

					// The stored TotalRecords value is parsed only when present; otherwise the
					// cached row count is used.
					string recCount = Utilities.Utils.GetParamValue("LastResult", "TotalRecords");
					if (recCount != "")
					{
						nRecordCount = Int32.Parse(recCount);
					}

					// The count was read before this deletion. For example, "5" returns to the
					// result list, while "1" goes to the search page because the only hit is now
					// gone.
					if (nRecordCount > 1)
					{
						string urlReturn = Utilities.Utils.GetURLFromSession("LastResult");
						if (urlReturn != "")
						{
							Response.Redirect(urlReturn);
						}
						else
						{
							Response.Redirect(reportPage + "?AC=QBE_QUERY");
						}
					}
					else
					{
						string nextPage = searchPage;
						if (Utilities.Utils.GetQueryScreenName(textbaseName) != null)
						{
							nextPage += "?QueryScreen=" + Utilities.Utils.GetQueryScreenName(textbaseName);
						}
						Response.Redirect(nextPage);
					}
				}
				else
				{
					// The error text is shown only when the textbase reports a non-empty one.
					string errorText = thisTextbase.GetErrors(Utilities.ResUtil.GetString("ErrorText_RecordDelete"));
					if (errorText != "")
					{
						EditScreenControl1.UpdateMessage(errorText, Evdanix.Genie.EditScreenControl.MessageType.error);
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
			}
		}

		/// <summary>
		/// Saves the whole FieldCollection, the link table and the upload names in session. It then
		/// redirects with Duplicate=true and no RecordID, so the next Page_Load runs in add mode
		/// and calls RestoreRecord.
		/// </summary>
		private void Duplicate_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			// Keep the link table and image name for the duplicate
			Session["LinkTable"] = linkTable;

			// Save the FULL hash, not just the values ...
			Session["DuplicateData"] = EditScreenControl1.FieldCollection;

			string nextPage = editPage + "?Duplicate=true";
			nextPage += Utilities.Utils.AddParams("StartPage");

			if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
			{
				Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
			}

			if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
			{
				Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
			}

			Response.Redirect(nextPage);
		}

		/// <summary>
		/// Handles both buttons. CommandName "save" updates thisID, and any other command adds a
		/// new record. The steps are: check required fields, turn the borrower and lender names
		/// into IDs, build the record, then call Update or AddSingle. On save only changed fields
		/// are written. On add every field is written, together with link entries and upload names,
		/// and success redirects to the new record.
		/// </summary>
		private void AddSave_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			string errHeading = Utilities.ResUtil.GetString("ErrorText_RecordSave");
			string borrID = null;
			string iLnID = null;

			if (!EditScreenControl1.ValidateRequiredFields())
			{
				return;
			}

			// Validate Borrower name as necessary
			System.Collections.ArrayList changedValues = new System.Collections.ArrayList();

			Utilities.EditFieldInterface ef;
			try
			{
				ef = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLBorrID);
				// On save the borrower is looked up only when its text differs from the snapshot.
				// An unchanged name leaves borrID null, so it is not written below. On add the
				// lookup always runs.
				if (ef != null && ef.Text.Trim() != "")
				{
					if (e.CommandName == "save")
					{
						if (currentValueCollection[ef.UserName] != null && (currentValueCollection[ef.UserName].ToString() != ef.Text))
						{
							Components.BorrowerTextbase btb = new Components.BorrowerTextbase();
							borrID = btb.GetIDByName(ef.Text);

							if (borrID != "")
							{
								changedValues.Add(ef.UserName);
							}
						}
					}
					else
					{
						Components.BorrowerTextbase btb = new Components.BorrowerTextbase();
						borrID = btb.GetIDByName(ef.Text);
					}

					// A null ID, meaning no lookup ran, passes this check. Only an empty result
					// from the lookup counts as an invalid name.
					if (borrID == "")
					{
						EditScreenControl1.UpdateMessage(errHeading + "<br/>" + Utilities.ResUtil.GetString("ErrorText_Invalid", thisTextbase.AltLabel("ILLBorrID", "Borrower Name")), Evdanix.Genie.EditScreenControl.MessageType.error);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				// The error names the borrower textbase through its own history link text.
				string borrName = Utilities.GenieFieldMaps.Instance.HistoryLink(Components.BorrowerTextbase.TextbaseName).ToLower();
				errHeading += "<br/>" + Utilities.ResUtil.GetString("ErrorText_Finding", borrName);

				EditScreenControl1.UpdateMessage(errHeading + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
				return;
			}

			// Validate ILL Lender name as necessary
			try
			{
				ef = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLILnID);
				if (ef != null && ef.Text.Trim() != "")
				{
					// On save the lender is looked up whenever it is non-empty, changed or not,
					// and a found ID marks it as changed.
					if (e.CommandName == "save")
					{
						Components.ILLenderTextbase ltb = new Components.ILLenderTextbase();
						iLnID = ltb.GetIDByName(ef.Text);

						if (iLnID != "")
						{
							changedValues.Add(ef.UserName);
						}
					}
					else
					{
						Components.ILLenderTextbase ltb = new Components.ILLenderTextbase();
						iLnID = ltb.GetIDByName(ef.Text);
					}

					if (iLnID == "")
					{
						EditScreenControl1.UpdateMessage(errHeading + "<br/>" + Utilities.ResUtil.GetString("ErrorText_Invalid", thisTextbase.AltLabel("ILLILnID", "Lender")), Evdanix.Genie.EditScreenControl.MessageType.error);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				string iLoanName = historyLinkText.ToLower();
				errHeading += "<br/>" + Utilities.ResUtil.GetString("ErrorText_Finding", iLoanName);

				EditScreenControl1.UpdateMessage(errHeading + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
				return;
			}

			// Clears any earlier message before saving.
			EditScreenControl1.UpdateMessage("", Evdanix.Genie.EditScreenControl.MessageType.error);
			try
			{
				System.Collections.Hashtable FieldCollection = EditScreenControl1.FieldCollection;
				thisTextbase.ClearDocument();

				// Update mode opens the record for thisID, while add mode starts a record with no
				// ID.
				if (e.CommandName == "save")
				{
					thisTextbase.CreateRecord(thisID);
				}
				else
				{
					thisTextbase.CreateRecord();
					// Linked primary entries from the loaded or duplicated record are added only
					// under keys the form has no field for.
					if (linkTable != null)
					{
						foreach (Object o in linkTable.Keys)
						{
							if (FieldCollection[o] == null)
							{
								thisTextbase.AddElement(o.ToString(), linkTable[o].ToString());
							}
						}
					}
				}

				foreach (Object o in FieldCollection.Keys)
				{
					Utilities.EditFieldInterface ef2 = (Utilities.EditFieldInterface)FieldCollection[o];
					// Exceptions for ILLID, ILLILnID, ILLBorrID
					if (ef2.UserName == Components.ILLTextbase.UserILLBorrID)
					{
						// The ID is written. A persistence cookie keeps the displayed name, not
						// the ID.
						if (!String.IsNullOrEmpty(borrID))
						{
							thisTextbase.PutEntriesX(ef2.AppName, borrID);

							Utilities.EditFieldInterface borrowerUI = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLBorrID);
							if (ef2.NeedPersists && ef2.IsTextBox)
							{
								Utilities.Utils.SetPersistsCookie(ef2.AppName, borrowerUI.Text);
							}
						}
					}
					else if (ef2.UserName == Components.ILLTextbase.UserILLILnID)
					{
						if (!String.IsNullOrEmpty(iLnID))
						{
							thisTextbase.PutEntriesX(ef2.AppName, iLnID);

							Utilities.EditFieldInterface lenderUI = EditScreenControl1.GetFieldInterface(Components.ILLTextbase.UserILLILnID);
							if (ef2.NeedPersists && ef2.IsTextBox)
							{
								Utilities.Utils.SetPersistsCookie(ef2.AppName, lenderUI.Text);
							}
						}
					}
					else if ((ef2.AppName != "ILLID") && (!ef2.HasDot))    // No ID and no linked fields
					{
						string text;
						if (e.CommandName == "save")
						{
							// A field with no snapshot entry, or with unchanged text, is not
							// written on save.
							if (currentValueCollection[ef2.UserName] != null && (currentValueCollection[ef2.UserName].ToString() != ef2.Text))
							{
								changedValues.Add(ef2.UserName);

								thisTextbase.PutEntriesX(ef2.AppName, ef2.Text);
							}
						}
						else
						{
							text = ef2.Text;

							thisTextbase.PutEntriesX(ef2.AppName, text);

							// On add, text boxes marked as persistent save their value in a
							// cookie. AssignPersistentDataToUI uses it on the next blank add.
							if (ef2.NeedPersists && ef2.IsTextBox)
							{
								Utilities.Utils.SetPersistsCookie(ef2.AppName, text);
							}
						}
					}
				}

				if (e.CommandName == "save")
				{
					thisTextbase.Update();
				}
				else
				{
					// Upload names are considered only when the snapshot holds the upload key,
					// which Page_Load adds on a plain first load.
					if (EditScreenControl1.ImageUpload != null && currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null)
					{
						if (isDuplicate || isNewRecord)
						{
							changedValues.Add(EditScreenControl1.ImageUpload.UserFieldName);
							thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, EditScreenControl1.ImageUpload.FileLink.Text);
						}
					}
					if (EditScreenControl1.DocumentUpload != null && currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null)
					{
						changedValues.Add(EditScreenControl1.DocumentUpload.UserFieldName);

						if (isDuplicate || isNewRecord)
						{
							thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
						}
					}
					// A non-empty ID means success and redirects to edit the new record with
					// bAddedSuccessfully=true. That flag hides previous and next and shows the
					// added message. An empty ID falls through to the error check.
					string recordID = thisTextbase.AddSingle();

					if (recordID != "")
					{
						string nextPage = editPage + "?RecordID=" + recordID + "&bAddedSuccessfully=true";
						nextPage += Utilities.Utils.AddParams("StartPage");

						Response.Redirect(nextPage);
					}
				}

				// Collects errors reported by the textbase calls above under the save heading.
				string errorText = thisTextbase.GetErrors(errHeading);
				if (errorText != "")
				{
					EditScreenControl1.UpdateMessage(errorText, Evdanix.Genie.EditScreenControl.MessageType.error);
					return;
				}
				else if (e.CommandName == "save")
				{
					// Persist the values of only those textboxes that were changed                   
					foreach (string fieldName in changedValues)
					{
						Utilities.EditFieldInterface ef3 = EditScreenControl1.GetFieldInterface(fieldName);
						currentValueCollection[ef3.UserName] = ef3.Text;
					}
					EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("StatusText_RecordUpdated"), Evdanix.Genie.EditScreenControl.MessageType.success);
				}
				else
				{
					EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("StatusText_RecordAdded"), Evdanix.Genie.EditScreenControl.MessageType.success);
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(errHeading + "<br/>" + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
			}
		}

		/// <summary>
		/// The sender's ID decides which upload is cleared. For an existing record the field is
		/// blanked in the textbase at once and updated. For a new or duplicated record only the
		/// session entry and the links on screen are cleared.
		/// </summary>
		protected void RemoveImage_Command(Object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			try
			{
				System.Web.UI.WebControls.LinkButton Ctrl = (System.Web.UI.WebControls.LinkButton)sender;

				if (!isDuplicate && !isNewRecord)
				{
					thisTextbase.CreateRecord(thisID);

					// Any button other than "imageremove" clears the document field here.
					if (Ctrl.ID == "imageremove")
					{
						thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
					}
					else
					{
						thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");
					}
					thisTextbase.Update();

					string errorText = thisTextbase.GetErrors(Utilities.ResUtil.GetString("ErrorText_RecordSave"));
					if (errorText != "")
					{
						EditScreenControl1.UpdateMessage(errorText, Evdanix.Genie.EditScreenControl.MessageType.error);
					}
				}

				if (Ctrl.ID == "imageremove")
				{
					Session["ImageName"] = null;
					// Hides the file and remove links and resets the upload link text, so the user
					// can upload again.
					EditScreenControl1.ImageUpload.FileLink.Text = "";
					EditScreenControl1.ImageUpload.FileLink.Visible = false;
					EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
					EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
				}
				else if (Ctrl.ID == "documentremove")
				{
					Session["DocumentName"] = null;
					EditScreenControl1.DocumentUpload.FileLink.Text = "";
					EditScreenControl1.DocumentUpload.FileLink.Visible = false;
					EditScreenControl1.DocumentUpload.RemoveLink.Visible = false;
					EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(Utilities.ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ex.Message, Evdanix.Genie.EditScreenControl.MessageType.error);
			}
		}

		// Used in ILL_Edit.aspx
		protected string PageTitle
		{
			// Builds the title from a resource string and this textbase's label.
			get
			{
				return Utilities.ResUtil.GetString("PageTitle_AddEdit", historyLinkText);
			}
		}
	}
}
