/*
 * Code-behind for a Web Forms page that adds, edits, duplicates and deletes records in the catalog
 * textbase, and can create linked serial records. Page_Load checks edit rights and reads the
 * cached result set from session to find the record's position. It sets up EditScreenControl1,
 * wires its command events to the handlers below and, on the first request, fills the fields from
 * the textbase or from duplicate data. Several session keys carry state between requests:
 * TextbaseData, SharedFields, SharedXmlFields, CurrentValues, DuplicateData, ImageName and
 * DocumentName. The handlers rely on Page_Load having set thisTextbase, currentValueCollection,
 * nRecordOffset and the isNewRecord and isDuplicate flags before any command event is raised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Resources;
using System.Diagnostics;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	/// Edit page for the catalog textbase. Instance fields hold per-request state such as the
	/// record id, its position and the mode flags. Static fields hold page and field names, worked
	/// out once from the textbase name.
	/// </summary>
	public class Catalog_Edit : Page
	{
		private static readonly string textbaseName = CatalogTextbase.TextbaseName;
		/// <summary>
		/// Display name of the textbase, used in the breadcrumb trail and in PageTitle.
		/// </summary>
		private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
		/// <summary>
		/// Label for the title field, shown in the "box required" message when a serial is created
		/// without a title.
		/// </summary>
		private string labelCatTitle = GenieFieldMaps.Instance.AltLabel(textbaseName, "CatTitle", "Title");
		/// <summary>
		/// Position of the current record in the cached result set. It stays -1 for a new record;
		/// SetButtonVisibility shows next and previous only when this is zero or more.
		/// </summary>
		private int nRecordOffset = -1;
		/// <summary>
		/// An empty string marks a new record. GetRecordValues, ConstructHyperlinks and
		/// SetButtonVisibility all branch on it.
		/// </summary>
		private string thisID = "";
		/// <summary>
		/// Created in Page_Load on every request. Each handler builds a single record document in
		/// it before calling Update, Add or DeleteX.
		/// </summary>
		private CatalogTextbase thisTextbase = null;

		/// <summary>
		/// Name of the textbase's id field. It is used in every "find" query and to skip the id
		/// field when saving or restoring duplicates.
		/// </summary>
		static private string idField = Utils.GetTextbaseID(textbaseName);
		// construct default page names based on textbase name
		static readonly private string thisFocusField = Genie.Components.CatalogTextbase.UserCatTitle;
		static readonly private string thisPage = "catalog_edit.aspx";
		/// <summary>
		/// Edit, report and search page names come from Utils by textbase name and are used for
		/// redirects and breadcrumb links.
		/// </summary>
		static private string editPage = Utils.GetDefaultEditPage(textbaseName);
		static private string reportPage = Utils.GetDefaultReportPage(textbaseName);
		static private string searchPage = Utils.GetDefaultSearchPage(textbaseName);
		/// <summary>
		/// Screen definition name passed to SetScreenData, which builds the fields of
		/// EditScreenControl1.
		/// </summary>
		static private string editScreen = "catalog_edit";
		
		protected EditScreenControl EditScreenControl1;
		protected System.Web.UI.WebControls.Label EditTipsHead;
		protected System.Web.UI.WebControls.Label EditTipsBody;
		/// <summary>
		/// Reassigned from EditScreenControl1 by InitSerialFrequencyList and RestoreRecord; stays
		/// null when the screen has no frequency list.
		/// </summary>
		protected DropDownList ddlFrequency;
		/// <summary>
		/// Result set held in session, with a "Record" table whose rows carry the id field. Record
		/// navigation and delete read it and write it back.
		/// </summary>
		protected System.Data.DataSet TextbaseData;
		/// <summary>
		/// Row count of the cached result set. It stays 0 when the session has no result set, and
		/// Delete_Command may replace it with the TotalRecords value.
		/// </summary>
		private int nRecordCount;
		private bool isDuplicate;
		private bool isNewRecord;
		/// <summary>
		/// Snapshot of field values taken on the first load and kept in session under
		/// "CurrentValues". On save, AddSave_Command writes only fields whose text differs from
		/// this snapshot, then refreshes it.
		/// </summary>
		private System.Collections.Hashtable currentValueCollection;


		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Load has to be hooked up here, before base.OnInit, so that Page_Load runs for this page.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// The order matters: rights check, session state, mode flags, screen setup, event wiring,
		/// then first-load filling. The command handlers fire after this method and depend on what
		/// it sets.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Utilities.Keys.CanEdit(textbaseName))
			{
				// Response.Redirect(string) ends the response, so nothing below runs for a user
				// without edit rights.
				Response.Redirect("access_denied.aspx");
			}

			TextbaseData = (DataSet)Session["TextbaseData"];
			if (TextbaseData != null)
			{
				// Only the row count is taken here; navigation and delete read rows from the same
				// table later.
				nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
			}
			EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
			EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

			// get RecordID from querystring
			if (Utils.IsPlainID(Request.Params["RecordID"]))
			{
				// A RecordID that passes IsPlainID means edit mode. Anything else, including a
				// missing parameter, falls into the else branch and means a new record.
				thisID = Request.Params["RecordID"];
				nRecordOffset = GetOffset(thisID);
			}
			else
				isNewRecord = true;
			// duplicating
			if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true")
			{
				// Only the exact string "true" turns on duplicate mode.
				isDuplicate = true;
			}

			if (!IsPostBack && isNewRecord && !isDuplicate)
			{
				// A fresh "new" request clears shared values so nothing from a record loaded
				// earlier carries over. Duplicates keep them because RestoreRecord reuses them.
				Session["SharedFields"] = null;
				Session["SharedXmlFields"] = null;
			}

			Dictionary<string, string> sharedFields = (Dictionary<string, string>)Session["SharedFields"];
			if (sharedFields == null)
			{
				sharedFields = new Dictionary<string, string>();
			}
			// When the session has nothing stored, an empty dictionary is used, so SharedFields is
			// never null after this line.
			EditScreenControl1.SharedFields = sharedFields;

			Dictionary<string, System.Xml.Linq.XElement> sharedXmlFields = (Dictionary<string, System.Xml.Linq.XElement>)Session["SharedXmlFields"];
			if (sharedXmlFields == null)
			{
				sharedXmlFields = new Dictionary<string, System.Xml.Linq.XElement>();
			}
			EditScreenControl1.SharedXmlFields = sharedXmlFields;

			thisTextbase = new CatalogTextbase();

			try
			{
                // Builds the screen's fields. It must succeed before FieldCollection,
                // FieldsToShare or the upload controls are read; on failure the control is hidden,
                // the error is written and logged, and the method stops.
                EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Utilities.Keys.CanDelete(textbaseName), true);
			}
			catch (Exception ex)
			{
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ex.Message));
				Utils.LogErrors(ex);
				return;
			}
			
			// A screen whose tip location is "left" (compared without case) replaces the resource
			// tip text with its own tip content.
			if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
			{
				EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
			}

			try
			{
				// Handlers are attached on every request, postbacks included, because the control
				// raises its command events after Load.
				EditScreenControl1.OnRemoveImage += new CommandEventHandler(RemoveImage_Command);
				EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(AddSave_Command);
				EditScreenControl1.OnNewButtonClick += new CommandEventHandler(New_Command);
				EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(Delete_Command);
				EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(NextRecord_Command);
				EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(PrevRecord_Command);
				EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(Duplicate_Command);
				EditScreenControl1.OnCheckForSerials += new CommandEventHandler(CheckForSerials_Command);
				EditScreenControl1.OnCreateSerial += new CommandEventHandler(CreateSerial_Command);

				if (!IsPostBack)
				{
					// shared fields
					if (isNewRecord)
					{
						// For a new record, each shared field gets an empty entry unless one is
						// already there. The dictionary is then stored back in session.
						if (EditScreenControl1.FieldsToShare != null)
						{
							foreach (string fldName in EditScreenControl1.FieldsToShare)
							{
								if (!EditScreenControl1.SharedFields.ContainsKey(fldName))
								{
									EditScreenControl1.SharedFields.Add(fldName, "");
								}
							}
							Session["SharedFields"] = EditScreenControl1.SharedFields;
						}


						// add XML fields to shared dictionary
						if (EditScreenControl1.XmlFieldsToShare != null)
						{
							foreach (KeyValuePair<string, string> kvp in EditScreenControl1.XmlFieldsToShare)
							{
								if (!EditScreenControl1.SharedXmlFields.ContainsKey(kvp.Key))
								{
									// Each default value is XML text parsed into an XElement. A
									// parse error goes to the outer catch, which hides the whole
									// control.
									EditScreenControl1.SharedXmlFields.Add(kvp.Key, System.Xml.Linq.XElement.Parse(kvp.Value));
								}
							}
							Session["SharedXmlFields"] = EditScreenControl1.SharedXmlFields;
						}
					}

					// Has to run before RestoreRecord and GetRecordValues, because both select an
					// item in the frequency list or append one.
					InitSerialFrequencyList();

					if (isDuplicate)
					{
						// Duplicate mode fills the fields from the DuplicateData stored by
						// Duplicate_Command instead of querying the textbase.
						RestoreRecord();
					}
					else
					{
						Session["DuplicateData"] = null;
						// Returns at once for a new record; otherwise it loads the record's
						// fields, shared values and upload links.
						GetRecordValues(thisID);
						Session["DocumentName"] = null;
						Session["ImageName"] = null;

						// gather current values
						currentValueCollection = EditScreenControl1.CollectCurrentValues();

						if ((EditScreenControl1.ImageUpload != null))
						{
							currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
						}
						if ((EditScreenControl1.DocumentUpload != null))
						{
							currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
						}
						Session["CurrentValues"] = currentValueCollection;

                    }


                    {
						// The title box gets focus only if it is a TextBox and, on a multi-page
						// screen, only while the first page is selected.
						EditFieldInterface thisFocusBox = EditScreenControl1.GetFieldInterface(thisFocusField);

						if (EditScreenControl1.TheMultiPage != null)
						{
							if (EditScreenControl1.TheMultiPage.SelectedIndex == 0)
							{
								if (thisFocusBox != null && thisFocusBox.UIControl != null && thisFocusBox.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
								{
									SetFocus(thisFocusBox.UIControl);
								}
							}
						}
						else
						{
							if (thisFocusBox != null && thisFocusBox.UIControl != null && thisFocusBox.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
							{
								SetFocus(thisFocusBox.UIControl);
							}
						}
						if (EditScreenControl1.FileUpload != null && EditScreenControl1.FileUpload.ExtractOption != null)
						{
							// The extract option of the file upload starts checked on first load.
							EditScreenControl1.FileUpload.ExtractOption.Checked = true;
						}

						if (!isDuplicate && thisID == "")
						{
							// Only a blank new record, not a duplicate, has persisted values
							// assigned to its fields.
							EditScreenControl1.AssignPersistentDataToUI();
						}

                        var editserial = EditScreenControl1.GetHyperLink("editserial");
						if (editserial != null)
						{
							// The edit-serial link stays hidden until CreateSerial_Command creates
							// a serial and sets its URL.
							editserial.Visible = false;
						}
					}	
				}
				else
				{
					// On a postback the snapshot comes back from session, so AddSave_Command can
					// compare against the values first loaded.
					currentValueCollection = (System.Collections.Hashtable)Session["CurrentValues"];
				}


				if (Request.Params["bDeletedSuccessfully"] == "true")
				{
                    // bDeletedSuccessfully is set by Delete_Command when it redirects back here
                    // after deleting a record that had just been added.
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordDeleted"), EditScreenControl.MessageType.success);
				}

				// Buttons and breadcrumbs are rebuilt on every request from thisID, isDuplicate,
				// nRecordOffset and the query string.
				SetButtonVisibility();
				ConstructHyperlinks();

				if (Request.Params["bAddedSuccessfully"] == "true")
				{
					string tmpString = ResUtil.GetString("StatusText_RecordAdded");
					
					if (Request.Params["UploadMsg"] != null)
					{
						// UploadMsg comes from the query string and is HTML-encoded before it is
						// added to the success message.
						tmpString += Server.HtmlEncode(Request.Params["UploadMsg"]);
					}
                    EditScreenControl1.UpdateMessage(tmpString, EditScreenControl.MessageType.success);
				}
			}
			catch (Exception ex)
			{
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ex.Message));
				Utils.LogErrors(ex);
				return;
			}

			if (!IsPostBack)
			{
				// Upload URLs are set only on the first request.
				if (EditScreenControl1.ImageUpload != null)
				{
					EditScreenControl1.ImageUpload.SetUploadURL();
				}
				if (EditScreenControl1.DocumentUpload != null)
				{
					EditScreenControl1.DocumentUpload.SetUploadURL();
				}
			}

			// Runs on every request after the flags are known, so the upload controls match new,
			// duplicate or edit mode.
			SetupFileUploadControls();
			this.DataBind();
		}
		/// <summary>
		/// Builds the breadcrumb trail. With StartPage present, the trail goes back through search
		/// and results, using URLs saved in session or default report URLs. For example, with
		/// FullDisplay=true and no saved URLs it is Search, then reportPage?AC=DO_SUMMARY, then
		/// reportPage?AC=DO_DETAIL, then an Edit label.
		/// </summary>
		private void ConstructHyperlinks()
		{
			var breadcrumb = EditScreenControl1.BreadCrumbControl;

			if (breadcrumb == null)
				return;

			// The trail is cleared first so that links are not added twice across postbacks.
			breadcrumb.Reset();

			if (thisID == "" && !isDuplicate)
			{
                // A blank new record has no context to show, so the whole breadcrumb section is
                // hidden.
                EditScreenControl1.ShowBreadCrumbSection(false);
				return;
			}

			if (Request.Params["StartPage"] == null)
			{
				// Without StartPage, the page was reached directly, so the trail is just an Add
				// New link back to this page.
				breadcrumb.AddLink("BreadCrumb_AddNew", historyLinkText, "BreadCrumb_Record", "~/../" + thisPage);
			}
			else
			{
				string searchLink = ("~/../" + searchPage);
				if (Utils.GetQueryScreenName(textbaseName) != null)
					searchLink += "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";
				breadcrumb.AddLink("BreadCrumb_Search", historyLinkText, true, searchLink);

				string resultLink = Utils.GetURLFromSession("LastResult");

				if (resultLink == "")
				{
					resultLink = ("~/../" + reportPage + "?AC=DO_SUMMARY");
				}
				breadcrumb.AddLink("BreadCrumb_SearchResults", resultLink);

				// add record display?
				if (Request.Params["FullDisplay"] == "true")
				{
					string fullLink = Utils.GetURLFromSession("FullRecord");
					if (fullLink == "")
					{
						fullLink = ("~/../" + reportPage + "?AC=DO_DETAIL");
					}
					breadcrumb.AddLink("BreadCrumb_FullDisplay", fullLink);
				}
			}
			if (!isDuplicate)
			{
				// An edit ends with a label carrying the RecordID; a duplicate has no id yet, so
				// its label omits it.
				breadcrumb.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record", Request.Params["RecordID"]);
			}
			else
			{
				breadcrumb.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
			}
		}
		private void SetupFileUploadControls()
		{
            // The control decides how the image and document uploads behave from the new and
            // duplicate flags.
            EditScreenControl1.SetupFileUploadControls(isNewRecord, isDuplicate);
		}
		/// <summary>
		/// Loads the record thisID into the screen. It builds a deduplicated list of field names to
		/// return: the screen fields whose keys do not start with "X", plus the upload fields and
		/// the shared plain and XML fields. It then queries by id and fills the controls only when
		/// exactly one record matches.
		/// </summary>
		private void GetRecordValues(string RecordID)
		{
			// It tests thisID, not RecordID; an empty id means a new record, so there is nothing
			// to load.
			if (thisID == "")
			{
				return;
			}

			System.Collections.Hashtable tmpFieldHash = EditScreenControl1.FieldCollection;

			System.Collections.Generic.HashSet<string> hashFieldNames = new System.Collections.Generic.HashSet<string>();

			foreach (System.Collections.DictionaryEntry kvp in tmpFieldHash)
			{
                // Keys beginning with "X" are left out of the returned fields, but the loop below
                // still sets their Text.
                if (((string) kvp.Key).StartsWith("X"))
					continue;
				hashFieldNames.Add( (string)kvp.Key);
			}
		
		
			if ((EditScreenControl1.DocumentUpload != null))
			{
			    hashFieldNames.Add(CatalogTextbase.UserCatFileName);
			}
			if ((EditScreenControl1.ImageUpload != null))
			{
                hashFieldNames.Add(CatalogTextbase.UserCatImage);
			}

			if (EditScreenControl1.FieldsToShare != null)
			{
				foreach (string fieldName in EditScreenControl1.FieldsToShare)
				{
					hashFieldNames.Add(fieldName);
				}
			}
			if (EditScreenControl1.XmlFieldsToShare != null)
			{
				foreach (KeyValuePair<string, string> kvp in EditScreenControl1.XmlFieldsToShare)
				{
					hashFieldNames.Add(kvp.Key);
				}
			}

			// The HashSet is copied into the string array the query API takes. The order of the
			// names does not matter.
			string[] fieldNames = new string[hashFieldNames.Count];// return fields
			// convert field names to array
			int fieldNameCount = 0;
			foreach (string fieldName in hashFieldNames)
			{
				fieldNames[fieldNameCount++] = fieldName;
			}
		
		
			
			System.Xml.XmlElement outXml;
			int recordCount;

			try
			{
				// use "find catid" query
				outXml = thisTextbase.QueryX("find " + idField + " = " + thisID, fieldNames, null);
				recordCount = thisTextbase.NumRecs(outXml);

				// only populate it if we've got a single match
				if (recordCount == 1)
				{
					foreach (object kvpKey in tmpFieldHash.Keys)
					{
                        var fieldInterface = (EditFieldInterface)tmpFieldHash[kvpKey];

                        // Drop-down fields are matched by item text, not assigned Text, so a
                        // DropDownList control takes the else branch.
                        if (fieldInterface.UIControl.GetType().ToString() != "System.Web.UI.WebControls.DropDownList") //Serial_Frequency
						{
							fieldInterface.Text = thisTextbase.GetEntriesX(fieldInterface.AppName, outXml);
						}
						else
						{
							string thisVal = thisTextbase.GetEntriesX(fieldInterface.AppName, outXml);
							DropDownList ddlControl = EditScreenControl1.GetDropDownList(fieldInterface.UserName);
							if (ddlControl != null)
							{
								int iIndex = Utils.FindItemByText(ddlControl, thisVal);
								if (iIndex != -1)
								{
									ddlControl.SelectedIndex = iIndex;
								}
								else
								{
									// A stored value that is not among the list items is appended
									// and selected, so the record's value still shows.
									ddlControl.Items.Add(thisVal);
									ddlControl.SelectedIndex = ddlControl.Items.Count - 1;
								}

                                ddlControl.Attributes.Add("title", "select " + fieldInterface.BoxLabel);
							}
						}
					}

					if (EditScreenControl1.FieldsToShare != null)
					{
						foreach (string fieldName in EditScreenControl1.FieldsToShare)
						{
							if (!EditScreenControl1.SharedFields.ContainsKey(fieldName))
							{
								// Shared fields are overwritten with this record's values and
								// saved to session, and AddSave_Command writes them back on save.
								EditScreenControl1.SharedFields.Add(fieldName, thisTextbase.GetEntriesX(fieldName, outXml));
							}
							else
							{
								EditScreenControl1.SharedFields[fieldName] = thisTextbase.GetEntriesX(fieldName, outXml);
							}
						}
						Session["SharedFields"] = EditScreenControl1.SharedFields;
					}

					if (EditScreenControl1.XmlFieldsToShare != null)
					{
						bool foundXML = false;
						foreach (KeyValuePair<string, string> kvp in EditScreenControl1.XmlFieldsToShare)
						{
							string fieldValue = thisTextbase.GetEntriesX(kvp.Key, outXml);
							// An empty stored XML value falls back to the default XML from
							// XmlFieldsToShare. The edit counts as having XML data only if at
							// least one field had a stored value; if, say, both of two XML fields
							// are empty, foundXML stays false.
							if (fieldValue == "")
							{
								fieldValue = kvp.Value;
							}
							else
							{
								foundXML = true;
							}

							if (!EditScreenControl1.SharedXmlFields.ContainsKey(kvp.Key))
							{
								EditScreenControl1.SharedXmlFields.Add(kvp.Key, System.Xml.Linq.XElement.Parse(fieldValue));
							}
							else
							{
								EditScreenControl1.SharedXmlFields[kvp.Key] = System.Xml.Linq.XElement.Parse(fieldValue);
							}
						}

						if (!foundXML)
						{
							string messageText = "This edit screen requires XML data that is missing in this record. Saving may cause other fields to be deleted.";
							EditScreenControl1.UpdateMessage(messageText, EditScreenControl.MessageType.error);
							// Without any stored XML, the save button is disabled. The return then
							// skips the session update, the upload record ids and the file links.
							Button saveButton = (Button)this.FindControl("EditScreenControl1:save");

							if (saveButton != null)
							{
								saveButton.Enabled = false;
							}

							return;
						}

						Session["SharedXmlFields"] = EditScreenControl1.SharedXmlFields;
					}


					if ((EditScreenControl1.ImageUpload != null))
					{
						// The upload controls are told which record their files belong to.
						EditScreenControl1.ImageUpload.RecordID = RecordID;
					}


					if ((EditScreenControl1.DocumentUpload != null))
					{
						EditScreenControl1.DocumentUpload.RecordID = RecordID;
					}
				
				
					// make this linkbutton display image name
					if ((EditScreenControl1.ImageUpload != null) && (EditScreenControl1.ImageUpload.FileLink != null))
					{
						// The file links show the stored image and document names, which are also
						// kept in session for later requests.
						EditScreenControl1.ImageUpload.FileLink.Text = thisTextbase.GetEntriesX("CatImage", outXml);
						Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
					}
					// make this linkbutton display file name
					if ((EditScreenControl1.DocumentUpload != null) && (EditScreenControl1.DocumentUpload.FileLink != null))
					{
						EditScreenControl1.DocumentUpload.FileLink.Text = thisTextbase.GetEntriesX("CatFileName", outXml);
						Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
					}
				}
				else
				{
					string messageText = ResUtil.GetString("ErrorText_RecordLoad") + " ";
					// Zero matches and more than one match get different messages; the id is
					// HTML-encoded before it goes into either.
					if (recordCount == 0)
					{
						messageText += ResUtil.GetString("ErrorText_RecordIdNone", Server.HtmlEncode(thisID));
					}
					else
					{
						messageText += ResUtil.GetString("ErrorText_RecordIdMultiple", Server.HtmlEncode(thisID));
					}
					EditScreenControl1.UpdateMessage(messageText, EditScreenControl.MessageType.error);
				}
			}
			catch (Exception ex)
			{
				// Any exception while loading is shown below the generic load error and logged;
				// the fields keep whatever had been filled so far.
				string messageText = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + ex.Message;
                EditScreenControl1.UpdateMessage(messageText, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}
		/// <summary>
		/// Fills the screen from the FieldCollection stored in session by Duplicate_Command. It
		/// skips the id field and any field flagged ClearOnDuplicate. It does nothing when no
		/// duplicate data is stored, leaving the fields blank.
		/// </summary>
		private void RestoreRecord()
		{
			System.Collections.Hashtable tmpFieldHash = (System.Collections.Hashtable)Session["DuplicateData"];
			if (tmpFieldHash != null)
			{
				if (Session["SharedFields"] != null)
				{
					// The shared dictionaries saved by Duplicate_Command take over from those set
					// in Page_Load, so shared values carry into the copy.
					EditScreenControl1.SharedFields = (Dictionary<string, string>)Session["SharedFields"];
				}
				if (Session["SharedXmlFields"] != null)
				{
					EditScreenControl1.SharedXmlFields = (Dictionary<string, System.Xml.Linq.XElement>)Session["SharedXmlFields"];
				}

				System.Collections.Hashtable edtFields = EditScreenControl1.FieldCollection;

				foreach (object thisKey in edtFields.Keys)
				{
					EditFieldInterface thisFieldInterface = (EditFieldInterface)edtFields[thisKey];

					if (thisFieldInterface.AppName == idField || thisFieldInterface.ClearOnDuplicate)
					{
						continue;
					}

					// The frequency field is matched by app name but looked up in the stored data
					// by user name. The stored text is selected, or appended when it is missing
					// from the list.
					if (thisFieldInterface.AppName == "CatSerFrequency")
					{
						ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency);

						if (ddlFrequency != null)
						{
							int itemIndex = Utils.FindItemByText(ddlFrequency, ((EditFieldInterface)tmpFieldHash[thisFieldInterface.UserName]).Text);
							if (itemIndex != -1)
							{
								ddlFrequency.SelectedIndex = itemIndex;
							}
							else
							{
								ddlFrequency.Items.Add(((EditFieldInterface)tmpFieldHash[thisFieldInterface.UserName]).Text);
								ddlFrequency.SelectedIndex = ddlFrequency.Items.Count - 1;
							}
						}
					}
					else if (tmpFieldHash[thisFieldInterface.UserName] != null)
					{
						thisFieldInterface.Text = ((EditFieldInterface)tmpFieldHash[thisFieldInterface.UserName]).Text;
					}
				}
				// File names are restored only when the session holds a non-empty name.
				if ((EditScreenControl1.ImageUpload != null) && (Session["ImageName"] != null) && (Session["ImageName"].ToString() != ""))
				{
					EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
				}

				if ((EditScreenControl1.DocumentUpload != null) && (Session["DocumentName"] != null) && (Session["DocumentName"].ToString() != ""))
				{
					EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
				}
			}
		}


		/// <summary>
		/// Looks up where RecID sits in the cached result set. A value of zero or more is treated
		/// as a position in the list.
		/// </summary>
		protected int GetOffset(string RecID)
		{
			return Utils.GetOffset(RecID, textbaseName, TextbaseData);
		}
		/// <summary>
		/// Moves to the next row of the cached result set and redirects to the edit page with that
		/// row's id, keeping StartPage. For example, offset 3 reads row 4. SetButtonVisibility
		/// disables the button on the last row.
		/// </summary>
		private void NextRecord_Command(object sender, CommandEventArgs e)
		{
			if (nRecordCount >= 0)
			{
				nRecordOffset = nRecordOffset + 1;
				string recID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				//transfer execution to this page to selected detail
				string urlString = editPage + "?RecordID=" + recID;
				urlString += Utils.AddParams("StartPage");
				Response.Redirect(urlString);
			}
		}

		/// <summary>
		/// Same as NextRecord_Command, but one row back; SetButtonVisibility disables this button
		/// at offset 0.
		/// </summary>
		private void PrevRecord_Command(object sender, CommandEventArgs e)
		{
			if (nRecordCount > 0)
			{
				nRecordOffset = nRecordOffset - 1;
				string recID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				//transfer execution to this page to selected detail
				string urlString = editPage + "?RecordID=" + recID;
				urlString += Utils.AddParams("StartPage");
				Response.Redirect(urlString);
			}
		}

		/// <summary>
		/// Writes the screen to the textbase. A CommandName of "save" updates record thisID; any
		/// other name adds a new record, as for add and duplicate. Field values, extra output
		/// fields, shared fields and upload names go into one record document, which is then sent
		/// with Update or Add. The names written are collected in sharedFields so the snapshot can
		/// be refreshed after a successful save.
		/// </summary>
		private void AddSave_Command(object sender, CommandEventArgs e)
		{
			string uploadMessage = "";
			string tmpValue = "";
			string updateError = ResUtil.GetString("ErrorText_RecordSave");
			System.Collections.ArrayList sharedFields = new System.Collections.ArrayList();

			// Nothing is written when a required field is empty; the control reports which one.
			if (!EditScreenControl1.ValidateRequiredFields())
			{
				return;
			}
            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);
			string newTitle = "";

			try
			{
				// The document is cleared first so that entries from an earlier write on this
				// request are not sent again.
				thisTextbase.ClearDocument();
				if (e.CommandName == "save") // update data
				{
					thisTextbase.CreateRecord(thisID);
				}
				else
				{
					thisTextbase.CreateRecord();
				}

				System.Collections.Hashtable edtFields = EditScreenControl1.FieldCollection;
				EditFieldInterface processLast = null;

				// process fields
				foreach (object thisKey in edtFields.Keys)
				{
					EditFieldInterface thisFieldInterface = (EditFieldInterface)edtFields[thisKey];

					// A ProcessLast field is held back until all others are written. If several
					// are flagged, only the last one met is kept.
					if (thisFieldInterface.ProcessLast)
					{
						processLast = thisFieldInterface;
					}
					else
					{
						// process the field
						thisFieldInterface.PostProcess();

						// put the values to the doc
						if (thisFieldInterface.AppName != idField)
						{
							if (thisFieldInterface.Text != null)
							{
								if (e.CommandName == "save")
								{
									// On save, only fields whose snapshot entry exists and differs
									// are written. For example, with a snapshot title of "A" and a
									// typed "B", the title is written and newTitle becomes "B"; an
									// unchanged or unsnapshotted field is left out.
									if ((currentValueCollection[thisFieldInterface.UserName] != null) && (currentValueCollection[thisFieldInterface.UserName].ToString() != thisFieldInterface.Text))
									{
										if (thisFieldInterface.UserName == CatalogTextbase.UserCatTitle)
										{
											newTitle = thisFieldInterface.Text;
										}

										sharedFields.Add(thisFieldInterface.UserName);
										thisTextbase.PutEntriesX(thisFieldInterface.AppName, thisFieldInterface.Text);
									}
								}
								else
								{
									// On add, every non-null field is written, and persistent text
									// boxes also store their value in a cookie.
									thisTextbase.PutEntriesX(thisFieldInterface.AppName, thisFieldInterface.Text);

									if(thisFieldInterface.NeedPersists && thisFieldInterface.IsTextBox)
									{
										Utils.SetPersistsCookie(thisFieldInterface.AppName, thisFieldInterface.Text);
									}
								}
							}

							Dictionary<string, string> additionalFields = thisFieldInterface.AdditionalOutputFields;
							if (additionalFields != null)
							{
								foreach (KeyValuePair<string, string> kvp in additionalFields)
								{
									if (e.CommandName == "save")
									{
										sharedFields.Add(kvp.Key);
									}
									thisTextbase.PutEntriesX(kvp.Key, kvp.Value);
								}
							}
						}
					}
				}

				if (processLast != null)
				{
					// process the field
					processLast.PostProcess();

					// put the values to the doc
					Dictionary<string, string> additionalFields = processLast.AdditionalOutputFields;
					if (additionalFields != null)
					{
						foreach (KeyValuePair<string, string> kvp in additionalFields)
						{
							if (e.CommandName == "save")
							{
								sharedFields.Add(kvp.Key);
							}
							thisTextbase.PutEntriesX(kvp.Key, kvp.Value);
						}
					}
				}

				if (EditScreenControl1.SharedFields != null)
				{
					// All shared fields are written on every save or add, whether or not they
					// changed.
					foreach (KeyValuePair<string, string> kvp in EditScreenControl1.SharedFields)
					{
						sharedFields.Add(kvp.Key);
						thisTextbase.PutEntriesX(kvp.Key, kvp.Value);
					}
				}

				if (EditScreenControl1.SharedXmlFields != null)
				{
					foreach (KeyValuePair<string, System.Xml.Linq.XElement> kvp in EditScreenControl1.SharedXmlFields)
					{
						sharedFields.Add(kvp.Key);
						// The XML is written as one unformatted string.
						string outputString = kvp.Value.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
						thisTextbase.PutEntriesX(kvp.Key, outputString);					}
				}







				if (e.CommandName == "save") // update
				{
					thisTextbase.Update();
				}
				else // save new or duplicate
				{
					// New and duplicate records also get the upload file names, but only if the
					// snapshot had an entry for that upload field.
					if (EditScreenControl1.ImageUpload != null && currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null)
					{
						if (isDuplicate || isNewRecord)
						{
							sharedFields.Add(EditScreenControl1.ImageUpload.UserFieldName);
							thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, EditScreenControl1.ImageUpload.FileLink.Text);
						}
					}
					if (EditScreenControl1.DocumentUpload != null && currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null)
					{
						sharedFields.Add(EditScreenControl1.DocumentUpload.UserFieldName);
						if (isDuplicate || isNewRecord)
						{
							thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
						}
					}

					// Add returns the new record's id through tmpValue; an empty value means no id
					// came back.
					thisTextbase.Add(ref tmpValue);
				}

				string textbaseError = thisTextbase.GetErrors(updateError);

				// A non-empty error text from the textbase means the write failed. The message is
				// shown and nothing is redirected or refreshed.
				if (textbaseError != "")
				{
                    EditScreenControl1.UpdateMessage(textbaseError, EditScreenControl.MessageType.error);
				}
				else
				{
					if (e.CommandName == "save")
					{
						if (newTitle != "")
						{
							// update serial titles
							var serialSet = new SerialTextbase();
							// A changed title is passed on to serial records linked to this
							// catalog id.
							serialSet.UpdateTitle(thisID, newTitle);
						}

						// update shared vars so the user sees modified values
						foreach (string sharedField in sharedFields)
						{
							EditFieldInterface selectedFieldInterface = EditScreenControl1.GetFieldInterface(sharedField);
							if (selectedFieldInterface != null)
							{
								// Written fields that exist on screen refresh the snapshot, so the
								// next save compares against what was just stored.
								currentValueCollection[selectedFieldInterface.UserName] = selectedFieldInterface.Text;
							}
						}
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated") + uploadMessage, EditScreenControl.MessageType.success);
					}
					else
					{
						if (tmpValue != "")
						{
							string urlString;

							if (uploadMessage != "")
							{
								// After an add, the page reloads the new record with
								// bAddedSuccessfully=true. Page_Load shows the success message,
								// and SetButtonVisibility hides next and previous.
								urlString = thisPage + "?RecordID=" + tmpValue + "&bAddedSuccessfully=true&UploadMsg=" + uploadMessage;
							}
							else
							{
								urlString = thisPage + "?RecordID=" + tmpValue + "&bAddedSuccessfully=true";
							}

							urlString += Utils.AddParams("StartPage");

							Response.Redirect(urlString);
						}
						else
						{
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
						}
					}
				} // end else no errors

			}

			catch (Exception ex) 
			{
                EditScreenControl1.UpdateMessage(updateError + "<br />" + ex.Message, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}
		private void New_Command(object sender, CommandEventArgs e)
		{
			// A plain URL with no RecordID opens a blank new record.
			Response.Redirect(thisPage);
		}
		private void Duplicate_Command(object sender, CommandEventArgs e)
		{
			// The live FieldCollection, file names and shared dictionaries go into session. The
			// redirect with Duplicate=true then makes Page_Load call RestoreRecord instead of
			// loading by id.
			Session["DuplicateData"] = EditScreenControl1.FieldCollection;

			string urlString = thisPage + "?Duplicate=true";
			urlString += Utils.AddParams("StartPage");

			if ((EditScreenControl1.ImageUpload != null) && (EditScreenControl1.ImageUpload.FileLink != null))
			{
				Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
			}
			if ((EditScreenControl1.DocumentUpload != null) && (EditScreenControl1.DocumentUpload.FileLink != null))
			{
				Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
			}
			if (EditScreenControl1.SharedFields != null)
			{
				Session["SharedFields"] = EditScreenControl1.SharedFields;
			}
			if (EditScreenControl1.SharedXmlFields != null)
			{
				Session["SharedXmlFields"] = EditScreenControl1.SharedXmlFields;
			}
			Response.Redirect(urlString);
		}
		private void Delete_Command(object sender, CommandEventArgs e)
		{
			// CheckActive returns false, so the delete always goes ahead.
			if (CheckActive())
			{
				return;
			}
			
			string[] returnFields = new string[] {idField};

			string findField = "find " + idField + " = " + thisID;

			try
			{
				// Deletes by id. Only a count of exactly 1 counts as success; any other count
				// shows the textbase error, if there is one.
				int recordCount = thisTextbase.DeleteX(findField, returnFields);
				if (recordCount == 1)
				{
					// redirect if we're deleting the previously added record
					if (Request.Params["bAddedSuccessfully"] == "true" && Request.Params["StartPage"] == null)
					{
						// A record deleted right after being added, outside a search, sends the
						// user back to a blank page with the deleted message.
						Response.Redirect(thisPage + "?bDeletedSuccessfully=true");
					}

					// find and delete the appropriate array element
					int nOffset = GetOffset(thisID);
					if (nOffset >= 0)
					{
						// The deleted record's row is removed from the cached result set, and the
						// set is stored back in session for the result pages.
						TextbaseData.Tables["Record"].Rows[nOffset].Delete();
						Session["TextbaseData"] = TextbaseData;
					}

					if (Utils.GetParamValue("LastResult",  "TotalRecords") != "")
					{
						// A TotalRecords value saved with the last result replaces the cached
						// count. For example, "5" leads back to the result list. Int32.Parse
						// throws on non-numeric text, which lands in the catch below.
						nRecordCount = Int32.Parse(Utils.GetParamValue("LastResult",  "TotalRecords"));
					}

					// if there are more than 1 records, we have to go back to report
					if (nRecordCount > 1)
					{
						// if the results have been saved in session
						string lastResultURL = Utils.GetURLFromSession("LastResult");

						if (lastResultURL != "")
						{
							Response.Redirect(lastResultURL);
						}
						else
						{
							// With no saved result URL, the report page is asked to run the query
							// again.
							Response.Redirect(reportPage + "?AC=QBE_QUERY");
						}
					}
					else
					{
						// With one record or none left, the user goes to the search page, with the
						// query screen when one is set up.
						string urlString = searchPage;
						if (Utils.GetQueryScreenName(Evdanix.Genie.Components.CatalogTextbase.TextbaseName) != null)
							urlString += "?QueryScreen=" + Utils.GetQueryScreenName(Evdanix.Genie.Components.CatalogTextbase.TextbaseName);

						Response.Redirect(urlString);
					}
				}
				else	// some sort of error
				{
					string textbaseError = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));

					if (textbaseError != "")
					{
                        EditScreenControl1.UpdateMessage(textbaseError, EditScreenControl.MessageType.error);
					}
				}
			}
			catch (Exception ex)
			{
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}
		private bool CheckActive()
		{
			return false;
		}
		/// <summary>
		/// Lists the serial records linked to this catalog id in the "serialrecords" box. Each line
		/// starts with "*", then the copy text and a space, and then the route text. For example,
		/// copy "2" with no route gives "*2 " and a line break. A serial with neither copy nor
		/// route text gets the no-info text instead.
		/// </summary>
		private void CheckForSerials_Command(object sender, CommandEventArgs e)
		{
            TextBox lstSerialStatus = EditScreenControl1.GetSpecialBox("serialrecords");

			try
			{
				var serialSet = new SerialTextbase();
				System.Xml.XmlElement serialOutXml;

				// The serial textbase is queried by its catalog-id field. The null return-field
				// list is passed to QueryX as given.
				serialOutXml = serialSet.QueryX("find '" + SerialTextbase.UserSerCatID + "' = " + thisID, null, null);

				int recordCount = serialSet.NumRecs(serialOutXml);
				if (recordCount > 0) // display info, hide create box
				{
					StringBuilder statusString = new StringBuilder();
					System.Xml.XmlNodeList nodeRecords = serialSet.RecordNodes(serialOutXml);
					foreach (System.Xml.XmlNode nextNode in nodeRecords)
					{
						statusString.Append("*");
						string issueCopyString = nextNode.SelectSingleNode("inmr0:" + SerialTextbase.UserSerCopy, serialSet.NamespaceManager).InnerText;
						if (issueCopyString != "")
						{
							statusString.Append(issueCopyString + " ");
						}

						string routeListString = nextNode.SelectSingleNode("inmr0:" + SerialTextbase.UserSerRouteList, serialSet.NamespaceManager).InnerText;
						if (routeListString != "")
						{
							statusString.Append(ResUtil.GetString("LabelText_SerialRoutedTo", routeListString));
						}

						if (issueCopyString == "" && routeListString == "")
						{
							statusString.Append(ResUtil.GetString("LabelText_SerialNoInfo"));
						}

						statusString.Append("\r\n");
					}
					if (lstSerialStatus != null)
					{
						lstSerialStatus.Text = statusString.ToString();
					}
				}
				else
				{
					// With no matching serials, the box shows the no-match text, with the serial
					// textbase's name.
					if (lstSerialStatus != null)
					{
						lstSerialStatus.Text = ResUtil.GetString("LabelText_SerialNoMatch", SerialTextbase.TextbaseName);
					}
				}
			}
			catch (Exception ex)
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_TextbaseSearch", SerialTextbase.TextbaseName) + "<br />" + ex.Message, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}
		/// <summary>
		/// Creates a serial record for this catalog record. The title is required. The serial gets
		/// the catalog id, the title, and supplier and dates from the latest order. It then gets
		/// any other fields listed in the configured catalog-to-serial map. On success it shows a
		/// link that opens the serial setup page and refreshes the serial status box.
		/// </summary>
		private void CreateSerial_Command(object sender, CommandEventArgs e)
		{
			EditFieldInterface titleBox = EditScreenControl1.GetFieldInterface(CatalogTextbase.UserCatTitle);

			if (titleBox == null || titleBox.Text == "")
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_BoxRequired", labelCatTitle), EditScreenControl.MessageType.error);
			}
			else
			{
				// make sure it's postprocessed
				if (titleBox.IsUserControl)
				{
					// A title held in a user control is post-processed so its Text holds the final
					// value.
					titleBox.PostProcess();
				}

				// get the order fields
				string orderSupplier = "";
				string orderStart = "";
				string orderEnd = "";
				string orderRenew = "";
				// Each order field stays empty when there is no id or no matching order.
				GetOrderFields(ref orderSupplier, ref orderStart, ref orderEnd, ref orderRenew);

				var serialSet = new SerialTextbase();
				serialSet.CreateRecord();
				serialSet.PutEntriesX("SerCatID", thisID);
				serialSet.PutEntriesX("SerTitle", titleBox.Text);
				serialSet.PutEntriesX("SerSuppID", orderSupplier);
				serialSet.PutEntriesX("SerDateStart", orderStart);
				serialSet.PutEntriesX("SerDateExpire", orderEnd);
				serialSet.PutEntriesX("SerDateRenew", orderRenew);

				Hashtable destFields = GenieAppConfig.Instance.GetCatalogToSerialMap();

				if (destFields.Count > 0)
				{
					foreach (object thisKey in destFields.Keys)
					{
                        string sourceField = thisKey.ToString();
						string destField = destFields[thisKey].ToString();

                        // CatID and CatTitle are skipped because the serial id and title were
                        // already set above.
                        if (sourceField == "CatID" || sourceField == "CatTitle")
                            continue;

                        // The map's source names are turned into user names, which
                        // GetFieldInterface looks up; fields not on this screen are skipped.
                        string sourceName = GenieFieldMaps.Instance.AltName(CatalogTextbase.TextbaseName, sourceField);
                        EditFieldInterface thisInterface = EditScreenControl1.GetFieldInterface(sourceName);
						if (thisInterface != null)
						{
							serialSet.PutEntriesX(destField, thisInterface.Text);
						}
					}
				}

				try
				{
					// AddSingle returns the new serial's id; an empty id means the link is not
					// shown, though the status box is still refreshed.
					string recordID = serialSet.AddSingle();

					string textbaseError = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordAdd"));

					if (textbaseError != "")
					{
                        EditScreenControl1.UpdateMessage(textbaseError, EditScreenControl.MessageType.error);
					}
					else
					{
						if (recordID != "")
						{
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_TextbaseUpdated", SerialTextbase.TextbaseName), EditScreenControl.MessageType.success);

                            var editserial = EditScreenControl1.GetHyperLink("editserial");
							if (editserial != null)
							{
								// The link opens the serial setup page for the new id in a
								// separate window.
								string urlStr = "javascript:var xwin = window.open('serials_setup.aspx?NewWindow=true&RecordID=" + recordID + "','','width=810,height=600,top=100,left=100,scrollbars=no,location=no,directories=no,status=no,menubar=no,toolbar=no,resizable=yes,dependent=no');";
								editserial.NavigateUrl = urlStr;
								editserial.Visible = true;
							}
							
						}

						// update the serial status box
						CheckForSerials_Command(sender, e);
					}
				}
				catch (Exception ex)
				{
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_TextbaseUpdate", SerialTextbase.TextbaseName) + "<br />" + ex.Message, EditScreenControl.MessageType.error);
					Utils.LogErrors(ex);
				}
			} // end else we have the title
		}
		/// <summary>
		/// Fills the ref arguments from the order records for this catalog id, sorted by OrdID. It
		/// reads the last record, so with 3 orders it uses records[2]. With no id or no orders, the
		/// arguments keep the values the caller passed.
		/// </summary>
		private void GetOrderFields(ref string Supplier, ref string StartDate, ref string ExpireDate, ref string RenewDate)
		{
			if (string.IsNullOrEmpty(thisID))
				return;

			string[] returnFields;
			returnFields = new string[5];
			returnFields[0] = OrderTextbase.UserOrdSuppID;
			returnFields[1] = OrderTextbase.UserOrdSerDateStart;
			returnFields[2] = OrderTextbase.UserOrdSerDateExpire;
			returnFields[3] = OrderTextbase.UserOrdSerDateRenew;
			returnFields[4] = OrderTextbase.UserOrdDateCreated;

			string[] sortFields;
			sortFields = new string[1];
			sortFields[0] = "OrdID";


			try
			{
				var orderSet = new OrderTextbase();

				System.Xml.XmlElement outXml;
				outXml = orderSet.QueryX("find '" + OrderTextbase.UserOrdCatID + "' = " + thisID, returnFields, sortFields);

				int recordCount = orderSet.NumRecs(outXml);

				if (recordCount > 0)
				{
					System.Xml.XmlNodeList records = orderSet.RecordNodes(outXml);
					Supplier = records[recordCount - 1].SelectSingleNode("inmr0:" + OrderTextbase.UserOrdSuppID, orderSet.NamespaceManager).InnerText;
					StartDate = records[recordCount - 1].SelectSingleNode("inmr0:" + OrderTextbase.UserOrdSerDateStart, orderSet.NamespaceManager).InnerText;
					ExpireDate = records[recordCount - 1].SelectSingleNode("inmr0:" + OrderTextbase.UserOrdSerDateExpire, orderSet.NamespaceManager).InnerText;
					RenewDate = records[recordCount - 1].SelectSingleNode("inmr0:" + OrderTextbase.UserOrdSerDateRenew, orderSet.NamespaceManager).InnerText;
				}
			}
			catch (Exception ex)
			{
                // A failed order lookup shows an error, but serial creation still goes on with
                // whatever values the arguments hold.
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordUpdate") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}
		private void InitSerialFrequencyList()
		{
			// Frequencies come from configuration; each row's "Value" column is one list item.
			DataTable tmpFreq = GenieAppConfig.Instance.GetSerialFrequency();

			ddlFrequency = EditScreenControl1.GetDropDownList(CatalogTextbase.UserCatSerFrequency);
			if (ddlFrequency != null)
			{
				// A record starts with no frequency; the default is for the serial's arrival pattern
				ddlFrequency.Items.Add("");
				for (int thisRow = 0; thisRow < tmpFreq.Rows.Count; thisRow++)
				{
					ddlFrequency.Items.Add(tmpFreq.Rows[thisRow]["Value"].ToString());
				}
			}
		}
		/// <summary>
		/// Sets which buttons show. An empty thisID means a new record, which gets only the add
		/// button. Otherwise the edit, duplicate, delete and serial controls are shown. Next and
		/// previous appear only when the record sits in the result set and the page was not reached
		/// from an add, and they are disabled at the ends. For example, offset 0 of 1 disables
		/// both.
		/// </summary>
		private void SetButtonVisibility()
		{
			// new record, show the add button
			if (thisID == "") 
			{
                EditScreenControl1.ShowButtonAndParentCell("add", true);
                EditScreenControl1.ShowButtonAndParentCell("save", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("new", false);

				EditScreenControl1.ShowButtonAndParentCell("edititem", false);
				EditScreenControl1.ShowButtonAndParentCell("generateitems", false);

                EditScreenControl1.ShowLinkButton("checkforserials", false);
                EditScreenControl1.ShowLinkButton("createserial", false);
                EditScreenControl1.ShowHyperLink("editserial", false);
                EditScreenControl1.ShowSpecialBox("serialrecords", false);

                EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
			}
				// update page ; show update box, so it's not a new record
			else
			{
                EditScreenControl1.ShowButtonAndParentCell("add", false);
                EditScreenControl1.ShowButtonAndParentCell("save", true);
                EditScreenControl1.ShowButtonAndParentCell("delete", true);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                EditScreenControl1.ShowButtonAndParentCell("new", true);

				EditScreenControl1.ShowButtonAndParentCell("edititem", true);
				EditScreenControl1.ShowButtonAndParentCell("generateitems", true);

                EditScreenControl1.ShowLinkButton("checkforserials", true);
                EditScreenControl1.ShowLinkButton("createserial", true);
                EditScreenControl1.ShowSpecialBox("serialrecords", true);

				// if not add, but still full record context
				if ((Request.Params["bAddedSuccessfully"] != "true") && (nRecordOffset >= 0))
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
					// came from add. User only has add, save, clear, done
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
				}
			}
		}

		/// <summary>
		/// Clears an image or a document link. The sender's ID chooses which: "imageremove" means
		/// the image, any other ID means the document. For an existing record the field is emptied
		/// in the textbase at once. For a new or duplicate record only the UI and session are
		/// cleared, so the later Add writes an empty name.
		/// </summary>
		protected void RemoveImage_Command(object sender, CommandEventArgs e)
		{
			try
			{
				// added record, not duplicating, remove the image link from the record right away
				LinkButton deleteButton = (LinkButton)sender;

				if (!isDuplicate && !isNewRecord)
				{
					// The record document holds only the cleared field before Update is called.
					thisTextbase.CreateRecord(thisID);

					if (deleteButton.ID == "imageremove")
					{
						thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
					}
					else
					{
						thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");
					}

					thisTextbase.Update();

					string textbaseError = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));

					if (textbaseError != "")
					{
                        EditScreenControl1.UpdateMessage(textbaseError, EditScreenControl.MessageType.error);
					}
				}

				// The UI reset runs only for the two known IDs. The upload link text goes back to
				// the "new" text, and the file and remove links are hidden.
				if (deleteButton.ID == "imageremove")
				{
					Session["ImageName"] = null;
					EditScreenControl1.ImageUpload.FileLink.Text = "";
					EditScreenControl1.ImageUpload.FileLink.Visible = false;
					EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
					EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
				}
				else if (deleteButton.ID == "documentremove")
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
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ex.Message, EditScreenControl.MessageType.error);
				Utils.LogErrors(ex);
			}
		}

		/// <summary>
		/// Page title from a resource string filled with the textbase display name.
		/// </summary>
		protected string PageTitle
		{
			get
			{
				return ResUtil.GetString("PageTitle_AddEdit", historyLinkText);	
			}
		}
	}
}
