using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Web.UI.WebControls;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;
using System.Text;

namespace Evdanix.Genie
{
	/// <summary>
	/// Editing screen for Serial textbase
	/// </summary>
	public class Serials_Edit : System.Web.UI.Page
	{
		private SerialTextbase thisTextbase;
		protected EditScreenControl EditScreenControl1;
		protected Label EditTipsHead;
		protected Label EditTipsBody;
		protected DataSet TextbaseData;

		#region " Web Form Designer generated code "

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		/// <summary>
		/// Raises the on init event of the page
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		/// <summary>
		/// Loads the page components and fill the controls
		/// </summary>
		/// <param name="sender">The source object for the Page_Load event</param>
		/// <param name="e">The argument for the Page_Load event</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Keys.CanEdit(textbaseName))
			{
				Response.Redirect("access_denied.aspx");
			}
			TextbaseData = (DataSet) Session["TextbaseData"];
			if (TextbaseData != null)
			{
				nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
			}

			//Initialize the tips
			EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
			EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

			//Requested serial ID
			if (Utils.IsPlainID(Request.Params["RecordID"]))
			{
				thisID = Request.Params["RecordID"];
				nRecordOffset = GetOffset(thisID);
			}

			//Check if this is a duplicate request
			if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true")
			{
				isDuplicate = true;
			}

			//Check for missing record id unless duplicating
			if (thisID == "" && !isDuplicate)
			{
				Response.Redirect(searchPage);
			}

			//Initialize the Record textbase
			thisTextbase = new SerialTextbase();

			//Load data into edit screen from requested screen file
			try
			{
				EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Keys.CanDelete(textbaseName), true);
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ex.Message));
				return;
			}
			// if tips are to the left, fill the left column
			if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
				EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;

            EditScreenControl1.OnRemoveImage += new CommandEventHandler(RemoveImage_Command);
			//Set events for buttons created by the EditScreenControl
			EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(AddSave_Command);
			EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(Delete_Command);
			EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(NextRecord_Command);
			EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(PrevRecord_Command);
			EditScreenControl1.OnCheckinSerial += new CommandEventHandler(CheckinSerial_Command);
			EditScreenControl1.OnSkipMissingSerial += new CommandEventHandler(SkipMissingSerial_Command);
			EditScreenControl1.OnClearRouteDate += new CommandEventHandler(ClearRouteDate_Command);
			EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(Duplicate_Command);
			EditScreenControl1.OnCreateItemForIssue += new CommandEventHandler(CreateItemForIssue_Command);
			EditScreenControl1.OnSetup += new CommandEventHandler(Setup_Command);

			// Show/hide the buttons based on whether this is add or update
			if (thisID == "")
			{
				EditScreenControl1.ShowButtonAndParentCell("add", true);
				EditScreenControl1.ShowButtonAndParentCell("delete", false);
				EditScreenControl1.ShowButtonAndParentCell("save", false); 
				EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
				EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
				EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
				EditScreenControl1.ShowButtonAndParentCell("edititem", false);
				EditScreenControl1.ShowLinkButton("createitemforissue", false);
			}
			else
			{
				EditScreenControl1.ShowButtonAndParentCell("add", false);
				EditScreenControl1.ShowButtonAndParentCell("delete", true);
				EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
				// Show/hide save button depending on whether we're in add mode or not
				EditScreenControl1.ShowButtonAndParentCell("save", true);
				// Show/hide previous and next buttons 
				if (Request.Params["bAddedSuccessfully"] != "true" && nRecordOffset >= 0)
				{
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
				}
				else
				{
					EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
					EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
				}
				if (!Keys.CanEdit(ItemTextbase.TextbaseName))
				{
					EditScreenControl1.ShowButtonAndParentCell("edititem", false);
					EditScreenControl1.ShowLinkButtonAndParentCell("createitemforissue", false);
				}
				else
				{
					EditScreenControl1.ShowButtonAndParentCell("edititem", true);
					EditScreenControl1.ShowLinkButtonAndParentCell("createitemforissue", true);
				}
			}

			linkTable = (Hashtable) Session["LinkTable"];

			// Populate the textboxes with existing data unless posting back
			if (!IsPostBack)
			{
				if (isDuplicate)
				{
					RestoreRecord();
				}
				else
				{
					// no need to maintain these between records now
					linkTable = null;
					Session["LinkTable"] = null;
					Session["DuplicateData"] = null;
					Session["ImageName"] = null;
					Session["DocumentName"] = null;
					GetRecordValues();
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
			}
			else
			{
				currentValueCollection = (Hashtable) Session["CurrentValues"];
			}
			// Indicates a completed delete - display confirmation message
			if (Request.Params["bDeletedSuccessfully"] == "true")
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordDeleted"), EditScreenControl.MessageType.success);
			}
			// Indicates a completed add - display confirmation message
			if (Request.Params["bAddedSuccessfully"] == "true")
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
			}
			EditFieldInterface focusField;
			// find desired focus field and set focus, or if none specified, set focus to cat no
			focusField = EditScreenControl1.GetFieldInterface(thisFocusField);
			if (focusField != null)
			{
				SetFocus(focusField.UIControl);
			}

            ConstructHyperlinks();

            SetupFileUploadControls();
			// set up hyperlinks now that data is available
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
			
			//Bind Visual Controls
			DataBind();
		}

		/// <summary>
		/// Configure the hyperlinks on this page
		/// </summary>
		private void ConstructHyperlinks()
		{
			BreadCrumbs breadcrumbControl = this.EditScreenControl1.BreadCrumbControl;
            if (breadcrumbControl == null)
            {
                return;
            }
            breadcrumbControl.Reset();
			bool isStatisticsReport = false;

			if (thisID != "" || isDuplicate)
			{
				string srchpgname;
				//adjust our history to begin the trail at the statistics report page
				if (!string.IsNullOrEmpty(Request.Params["Type"]))
				{
					if (Request["Type"].ToLower() == "statistics")
					{
						srchpgname = @"~/../statistics_report.aspx";
						isStatisticsReport = true;
					}
					else
					{
						srchpgname = @"~/../" + searchPage + "?Type=" + Request.Params["Type"];
					}
				}
				else
				{
					srchpgname = "~/../" + searchPage + "?Type=search";
				}

                if (Utils.GetQueryScreenName(textbaseName) != null && !isStatisticsReport)
                {
                    srchpgname = srchpgname + "&QueryScreen=" + Utils.GetQueryScreenName(textbaseName) + "&RestoreQuery=1";
                }

				if (isStatisticsReport)
				{
					breadcrumbControl.AddLink("BreadCrumb_Statistics", srchpgname);
				}
				else
				{
					breadcrumbControl.AddLink("BreadCrumb_Search", historyLinkText, true, srchpgname);
				}
				
				string LastResultURL = Utils.GetURLFromSession("LastResult");
				if (LastResultURL == "")
				{
					if (Request.Params["Type"] != null && Request.Params["Type"] != "claim")
						LastResultURL = "~/../" + reportPage + "?AC=DO_SUMMARY&Type=" + Request.Params["Type"];
					else
						LastResultURL = "~/../" + reportPage + "?AC=DO_SUMMARY";
				}
			
				breadcrumbControl.AddLink("BreadCrumb_SearchResults", LastResultURL);
			}
			if (Request.Params["FullDisplay"] == "true")
			{
				string FullRecLink = Utils.GetURLFromSession("FullRecord");
				if (FullRecLink == "")
				{
					FullRecLink = "~/../" + reportPage + "?AC=DO_DETAIL";
				}
				
				breadcrumbControl.AddLink("BreadCrumb_FullDisplay", FullRecLink);
			}

			if (!isDuplicate)
				breadcrumbControl.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record");
			else
                breadcrumbControl.AddLabel("BreadCrumb_Duplicate", historyLinkText, "BreadCrumb_Record");
		}
        /// <summary>
        /// Setups the file upload controls.
        /// </summary>
        private void SetupFileUploadControls()
        {
            this.EditScreenControl1.SetupFileUploadControls(false, this.isDuplicate);
        }
		/// <summary>
		/// Find offset of record in data set
		/// </summary>
		/// <param name="RecID">record ID to find</param>
		/// <returns></returns>
		protected int GetOffset(string RecID)
		{
			return Utils.GetOffset(RecID, textbaseName, TextbaseData);
		}
	
		/// <summary>
		/// Handle next record button on edit screen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NextRecord_Command(object sender, CommandEventArgs e)
		{
			if (nRecordCount >= 0)
			{
				nRecordOffset ++;
				string nextRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				string nextLink = editPage + "?RecordID=" + nextRecordID;
				//OK to pass along querystring parameters
				nextLink = nextLink + Utils.AddParams("Type");
				Response.Redirect(nextLink);
			}
		}

		/// <summary>
		/// Handle previous button on edit screen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PrevRecord_Command(object sender, CommandEventArgs e)
		{
			if (nRecordCount > 0)
			{
				nRecordOffset --;
				string prevRecordID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
				string nextLink = editPage + "?RecordID=" + prevRecordID;
				//OK to pass along querystring parameters
				nextLink = nextLink + Utils.AddParams("Type");
				Response.Redirect(nextLink);
			}
		}

		/// <summary>
		/// Restores a previously duplicated record onto the edit screen
		/// </summary>
		private void RestoreRecord()
		{
			Hashtable dataStore = (Hashtable) Session["DuplicateData"];
			linkTable = (Hashtable) Session["LinkTable"];
			string strSuppID = "";
			if (linkTable != null && linkTable[SerialTextbase.UserSerSuppID] != null)
			{
				strSuppID = linkTable[SerialTextbase.UserSerSuppID].ToString();
			}
			if (dataStore != null)
			{
				Hashtable thisCollection = EditScreenControl1.FieldCollection;
				foreach (object obj in thisCollection.Keys)
				{
					EditFieldInterface tmpField = (EditFieldInterface) thisCollection[obj];
					if (tmpField.AppName != idField && !tmpField.ClearOnDuplicate)
					{
						if (tmpField.AppName == "SerSuppID")
						{
							DropDownList ddl = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
							if (ddl != null)
								InitSupplierList(strSuppID);
							else
							    tmpField.Text = GetSupplierName(strSuppID);
						}
						else
						{
							//fix for Null Reference Exception due to (untraced) changes to the user field set
							if (dataStore[tmpField.UserName] != null)
								tmpField.Text = ((EditFieldInterface) dataStore[tmpField.UserName]).Text;
						}
					}
				}

				// remove these here to avoid resetting the hyperlinks
				if (EditScreenControl1.ImageUpload != null && Session["ImageName"] != null
					&& Session["ImageName"].ToString() != "")
				{
					EditScreenControl1.ImageUpload.FileLink.Text = Session["ImageName"].ToString();
				}
				if (EditScreenControl1.DocumentUpload != null && Session["DocumentName"] != null
					&& Session["DocumentName"].ToString() != "")
				{
					EditScreenControl1.DocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
				}
			}
		}

		private void CheckinSerial_Command(object sender, CommandEventArgs e)
		{
			EditFieldInterface dueField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesDue);
			EditFieldInterface recdField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesRecd);
			if (dueField == null || recdField == null)
				return;

			string[] datesDue = PutEntries(dueField.Text);
			if (dueField.Text.Trim() != "" && datesDue.Length > 0)
			{
				// may need to reformat string here
				string datesDueentry = datesDue[0];
				if (!string.IsNullOrEmpty(volIssueFormat) && !string.IsNullOrEmpty(movedIssueFormat))
				{
					string volIssueSeparator = volIssueFormat.Substring(0,1);
					string[] parts = datesDueentry.Split(volIssueSeparator[0]);
					if (parts.Length > 0)
					{
						datesDueentry = movedIssueFormat.Replace("{d}", parts[0].Trim());
						if (parts.Length > 1)
						{
							datesDueentry = datesDueentry.Replace("{V}", parts[1].Trim());
						}
						else
						{
							datesDueentry = datesDueentry.Replace("{V}", "").Trim();
							if (datesDueentry.EndsWith(volIssueSeparator))
								datesDueentry = datesDueentry.Replace(volIssueSeparator, "").Trim();
						}
						datesDueentry = datesDueentry.Replace("{t}", GenieAppConfig.Instance.GetToday());
					}
				}
				recdField.Text = InsertEntry(datesDueentry, recdField.Text);
				
				// if route is not empty, add to route recd field
				EditFieldInterface rlField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerRouteList);
				if (rlField != null && rlField.Text.Trim() != "")
				{
					EditFieldInterface drField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDateToRoute);
					if (drField != null)
					{
						drField.Text = InsertEntry(datesDueentry, drField.Text);
					}
				}
				datesDue[0] = "";
				dueField.Text = GetEntries(datesDue);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_IssueCheckedIn"),
					EditScreenControl.MessageType.error);
			}
			else
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_IssuesNone"),
				EditScreenControl.MessageType.error);
			}
		}
        private void SkipMissingSerial_Command(object sender, CommandEventArgs e)
        {
            EditFieldInterface dueField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesDue);
            if (dueField == null)
                return;

            // may need to reformat string here'
            string[] datesDue = PutEntries(dueField.Text);
            if (dueField.Text.Trim() != "" && datesDue.Length > 0)
            {
                string datesDueentry = datesDue[0];
                if (!string.IsNullOrEmpty(volIssueFormat) && !string.IsNullOrEmpty(missingIssueFormat))
                {
                    string volIssueSeparator = volIssueFormat.Substring(0, 1);
                    string[] parts = datesDueentry.Split(volIssueSeparator[0]);
                    if (parts.Length > 0)
                    {
                        datesDueentry = missingIssueFormat.Replace("{d}", parts[0].Trim());
                        if (parts.Length > 1)
                        {
                            datesDueentry = datesDueentry.Replace("{V}", parts[1].Trim());
                        }
                        else
                        {
                            datesDueentry = datesDueentry.Replace("{V}", "").Trim();
                            if (datesDueentry.EndsWith(volIssueSeparator))
                                datesDueentry = datesDueentry.Replace(volIssueSeparator, "").Trim();
                        }
                        datesDueentry = datesDueentry.Replace("{t}", GenieAppConfig.Instance.GetToday());
                    }
                }

                EditFieldInterface missingField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesMissing);
                if (missingField != null)
                {
                    missingField.Text = InsertEntry(datesDueentry, missingField.Text);
                }
                datesDue[0] = "";
                dueField.Text = GetEntries(datesDue);
                string msg = ResUtil.GetString("StatusText_IssueMoved",
                    thisTextbase.AltLabel("SerDatesMissing", "Issues Missing"));
                EditScreenControl1.UpdateMessage(msg, EditScreenControl.MessageType.error);
            }
            else
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_IssuesNone"),
                    EditScreenControl.MessageType.error);
            }
        }

		/// <summary>
		/// Handle save button click on edit screen
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddSave_Command(object sender, CommandEventArgs e)
		{
			string tocID = "";
			ArrayList changedFields = new ArrayList();

			//Validate fields if enabled in genie.config
			if (! EditScreenControl1.ValidateRequiredFields())
				return;
			//Validate the supplier as well - Fixes START PR# 346d
			if (!this.ValidateSupplier())
				return;
			// End PR# 346d

			// insure no leftover messages if validation not done
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

			//Loop through the fields on the edit screen and send the load request
			//to the ILS Textbase API
			try
			{
				Hashtable thisCollection = EditScreenControl1.FieldCollection;

				thisTextbase.ClearDocument();
				if (e.CommandName == "save")
					thisTextbase.CreateRecord(thisID);
				else
				{
					thisTextbase.CreateRecord();

					// take care of any links
					if (linkTable != null)
					{
						foreach (object obj in linkTable.Keys)
						{
							if (thisCollection[obj] == null)
								thisTextbase.AddElement(obj.ToString(), linkTable[obj].ToString());
						}
					}
				}

				// now do everything that's on the edit screen
				foreach (object obj in thisCollection.Keys)
				{
					EditFieldInterface tmpField = (EditFieldInterface) thisCollection[obj];

					// only want to add fields that have changed
					bool fieldChanged = false;
					if (e.CommandName == "save")
					{
						if (currentValueCollection[tmpField.UserName] != null
							&& currentValueCollection[tmpField.UserName].ToString() != tmpField.Text)
						{
							fieldChanged = true;
						}
					}
					else
					{
						fieldChanged = true;
					}

					// now add field
					if (fieldChanged)
					{
						if (tmpField.AppName == "SerSuppID")
						{
							// find the correct supplier ID
							DropDownList ddl = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
							if (ddl != null)
							{
								thisTextbase.PutEntriesX(tmpField.AppName, ddl.SelectedValue);
								changedFields.Add(tmpField.UserName);
							}
							else
							{
								SupplierTextbase tmpTextbase = new SupplierTextbase();
								string suppID = tmpTextbase.GetSupplierID(tmpField.Text);
								thisTextbase.PutEntriesX(tmpField.AppName, suppID);
								changedFields.Add(tmpField.UserName);
							}
						}
						else if (! tmpField.HasDot && tmpField.AppName != "SerID")
						{
							thisTextbase.PutEntriesX(tmpField.AppName, tmpField.Text);
							changedFields.Add(tmpField.UserName);
						}
					}
				}

				// if here, we've already added the data to the textbase
				// But sometimes its the first time we've connected the
				// ToC table to this record.

				// handle image
				// handle document
				if (EditScreenControl1.ImageUpload != null && currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] != null)
				{
					changedFields.Add(EditScreenControl1.ImageUpload.UserFieldName);
					if (isDuplicate)
					{
						// need to add to mediafile data
						TocTextbase tmpToc = new TocTextbase();
						tocID = tmpToc.GetIDByName(EditScreenControl1.ImageUpload.FileLink.Text);
						thisTextbase.PutEntriesX("SerToCID", tocID);
					}
				}
				if (EditScreenControl1.DocumentUpload != null && currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] != null)
				{
					changedFields.Add(EditScreenControl1.DocumentUpload.UserFieldName);
					if (isDuplicate)
					{
						// need to add to mediafile data
						TocTextbase tmpToc = new TocTextbase();
						tocID = tmpToc.GetIDByName(EditScreenControl1.DocumentUpload.FileLink.Text);
						thisTextbase.PutEntriesX("SerToCID", tocID);
					}
				}

				// save the record
				if (e.CommandName == "save")
				{
					thisTextbase.Update();
				}
				else
				{
					string addedID = thisTextbase.AddSingle();
					if (addedID != "")
					{
						// if the add succeeded, and a record was linked during the process,
						// we need to insert information about this record in the ToC table
						if (linkTable != null && linkTable["SerCatID"] != null)
						{
							string catID = linkTable["SerCatID"].ToString();
							try
							{
								if (catID != "" && tocID != "")
								{
									thisTextbase.UpdateTableOfContentsInfo(catID, tocID);
								}
							}
							catch (SystemException ex)
							{
								Utils.LogErrors(ex);
								EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_ToCUpdate")
									+ "<br />" + ex.Message, EditScreenControl.MessageType.error);
							}
						}

                        string saveLink = "serials_edit.aspx?RecordID=" + addedID + "&bAddedSuccessfully=true";

                        //OK to pass along querystring parameters
                        saveLink = saveLink + Utils.AddParams("StartPage", "FullDisplay", "Type");

						Response.Redirect(saveLink);
					}
				}

				string errStr = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
				if (errStr != "")
				{
					EditScreenControl1.UpdateMessage(errStr, EditScreenControl.MessageType.error);
				}
				else
				{
					// reset comparison values
					if (e.CommandName == "save")
					{
						foreach (string fieldName in changedFields)
						{
							if (EditScreenControl1.ImageUpload != null && fieldName == EditScreenControl1.ImageUpload.FieldName)
							{
								currentValueCollection[EditScreenControl1.ImageUpload.UserFieldName] = EditScreenControl1.ImageUpload.FileLink.Text;
							}
							else if (EditScreenControl1.DocumentUpload != null && fieldName == EditScreenControl1.DocumentUpload.FieldName)
							{
								currentValueCollection[EditScreenControl1.DocumentUpload.UserFieldName] = EditScreenControl1.DocumentUpload.FileLink.Text;
							}
							else
							{
								EditFieldInterface field = EditScreenControl1.GetFieldInterface(fieldName);
								currentValueCollection[field.UserName] = field.Text;
							}
						}
						EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"),
							EditScreenControl.MessageType.success);
					}
					else
					{
						EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"),
							EditScreenControl.MessageType.success);
					}
				}
                SetupFileUploadControls();
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ex.Message,
					EditScreenControl.MessageType.error);
			}

		}

		/// <summary>
		/// Delete record when requested
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Delete_Command(object sender, CommandEventArgs e)
		{
			string[] args = {"SerID"};
			int numdeleted = 0;
			try
			{
				// now remove (or mark as removed) the reocrd from the Textbase

                numdeleted = thisTextbase.DeleteX("find SerID = " + thisID, args); 
				
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + ex.Message,
					EditScreenControl.MessageType.error);
			}

			if (numdeleted == 1)
			{
				// redirect to edit page only if this was a recent add
				if (Request.Params["bAddedSuccessfully"] == "true" && Request.Params["StartPage"] == null)
				{
					Response.Redirect("serials_edit.aspx?bDeletedSuccessfully=true");
				}

				// update our dataset so we don't attempt to use this record if we return to it
				int offsetToDelete = GetOffset(thisID);
				if (offsetToDelete >= 0)
				{
					TextbaseData.Tables["Record"].Rows[offsetToDelete].Delete();
					Session["TextbaseData"] = TextbaseData;
				}
				
				//Re-load session variables with data from last search
				string totalRecords = Utils.GetParamValue("LastResult", "TotalRecords");
				if (totalRecords != "")
				{
					nRecordCount = Int32.Parse(totalRecords);
				}

			    //Otherwise, jump back out to the results screen and see how things ended up...
                if (nRecordCount > 1)
                {
                    string LastResultURL = Utils.GetURLFromSession("LastResult");
                    if (LastResultURL != "")
                        Response.Redirect(LastResultURL);
                    else
                        Response.Redirect("serials_report.aspx?AC=QBE_QUERY");
                }
                else
				{
					// no user search to go back to...  Just give them another edit to go...
					string searchLink = "serials_search.aspx";
					if (Utils.GetQueryScreenName(textbaseName) != null)
						searchLink = searchLink + "?QueryScreen=" + Utils.GetQueryScreenName(textbaseName);
					Response.Redirect(searchLink);
				}
				return;
			}
			// provide feedback if delete of this record failed
			string errStr = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));
			if (errStr != "")
			{
				EditScreenControl1.UpdateMessage(errStr, EditScreenControl.MessageType.error);
			}
		}

        /// <summary>
		/// Gets the data from the textbase for the single record to edit
		/// </summary>
		private void GetRecordValues()
		{
			Hashtable thisCollection = EditScreenControl1.FieldCollection;
			// these fields are included but NOT shown on the screen because they are required
			// information to interact with related textbases
			string [] args = {SerialTextbase.UserSerCatID, SerialTextbase.UserSerSuppID};
			int nArgs = thisCollection.Count;
			if (EditScreenControl1.ImageUpload != null)
			{
				nArgs ++;
			}
			if (EditScreenControl1.DocumentUpload != null)
			{
				nArgs ++;
			}
			foreach (string item in args)
			{
				if (thisCollection[item] == null)
				{
					nArgs ++;
				}
			}
			string[] fieldList = new string[nArgs];
			int i = 0;
			// first get everything that is on the edit screen
			foreach (object key in thisCollection.Keys)
			{
				fieldList[i++] = key.ToString();
			}
			if (EditScreenControl1.ImageUpload != null)
			{
				fieldList[i++] = SerialTextbase.UserSerToCID;
			}
			if (EditScreenControl1.DocumentUpload != null)
			{
				fieldList[i++] = SerialTextbase.UserSerToCID;
			}
			// then add the other fields (even if now shown on the screen)
			foreach (string item in args)
			{
				if (thisCollection[item] == null)
				{
					fieldList[i++] = item;
				}
			}

			try
			{
				string fullQuery = "find " + idField + " = " + thisID;
				System.Xml.XmlElement xn = thisTextbase.QueryX(fullQuery, fieldList, null);
				int numHits = thisTextbase.NumRecs(xn);
				if (numHits > 0)
				{
					if (EditScreenControl1.ImageUpload != null)
					{
						EditScreenControl1.ImageUpload.RecordID = thisTextbase.GetEntriesX("SerCatID", xn);
					}
					if (EditScreenControl1.DocumentUpload != null)
					{
						EditScreenControl1.DocumentUpload.RecordID = thisTextbase.GetEntriesX("SerCatID", xn);
					}
					// first do everything that's on the edit screen
					foreach (object key in thisCollection.Keys)
					{
						EditFieldInterface tmpField = (EditFieldInterface) thisCollection[key];
						if (tmpField.UIControl.GetType().ToString() != "System.Web.UI.WebControls.DropDownList")
						{
							if (tmpField.HasDot)
							{
								if (linkTable == null)
								{
									linkTable = new Hashtable();
									Session["LinkTable"] = linkTable;
								}
								if (linkTable[tmpField.UserPrimaryName] == null)
								{
									string tmpValue = thisTextbase.GetEntriesX(tmpField.PrimaryName, xn);
									if (tmpValue != "")
									{
										linkTable.Add(tmpField.UserPrimaryName, tmpValue);
									}
								}
								tmpField.Text = thisTextbase.GetEntriesX(tmpField.AppName, xn);
							}
							else if (tmpField.AppName == "SerSuppID")
							{
								tmpField.Text = GetSupplierName(thisTextbase.GetEntriesX(tmpField.AppName, xn));
							}
							else
							{
								tmpField.Text = thisTextbase.GetEntriesX(tmpField.AppName, xn);
							}
						}
						else
						{
							DropDownList ddl = EditScreenControl1.GetDropDownList(tmpField.UserName);
							if (ddl != null && tmpField.AppName == "SerSuppID")
							{
								string suppID = thisTextbase.GetEntriesX("SerSuppID", xn);
								// without calling this here, it won't get set properly
								InitSupplierList(suppID);
							}
						}
					}
					if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
					{
						TocTextbase tocTextbase = new TocTextbase();
						EditScreenControl1.ImageUpload.FileLink.Text = tocTextbase.GetNameByID(thisTextbase.GetEntriesX("SerToCID", xn));
						if (EditScreenControl1.ImageUpload.FileLink.Text == "")
						{
							EditScreenControl1.ImageUpload.FileLink.Visible = false;
							EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
						}
						Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                    }
                    if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
                    {
                        TocTextbase tocTextbase = new TocTextbase();


                        EditScreenControl1.DocumentUpload.FileLink.Text = tocTextbase.GetNameByID(thisTextbase.GetEntriesX("SerToCID", xn));
                        if (EditScreenControl1.DocumentUpload.FileLink.Text == "")
                        {
                            EditScreenControl1.DocumentUpload.FileLink.Text = tocTextbase.GetNameByID(thisTextbase.GetEntriesX("SerToCID", xn));
                        }
                        else
                            EditScreenControl1.DocumentUpload.FileLink.Text = tocTextbase.GetNameByID(thisTextbase.GetEntriesX("SerToCID", xn));
                        Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;

                        if (EditScreenControl1.DocumentUpload.FileLink.Text == "")
                        {
                            EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                            EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + ex.Message,
					EditScreenControl.MessageType.error);
			}
		}

		/// <summary>
		/// Populate supplier drop down list
		/// </summary>
		/// <param name="strSuppID">supplier id that should be highlighted</param>
		private void InitSupplierList(string strSuppID)
		{
			// see if there is a ddl to populate
			DropDownList ddl = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);
			if (ddl == null)
				return;

			// get a list of all suppliers
			string[] args = {SupplierTextbase.UserSuppName, "SuppID"};
			int nHits;
			SupplierTextbase supptextbase = new SupplierTextbase();
			XmlElement hits = supptextbase.QueryX("find SuppID = *", args, args);
			XmlNodeList records = supptextbase.RecordNodes(hits);
			nHits = records.Count;
			ddl.Items.Clear();
            ddl.Items.Add("");
            ddl.Items[0].Value = "";
			for (int i = 0; i < nHits; i++)
			{
				ddl.Items.Add(records[i].SelectSingleNode("inmr0:" + SupplierTextbase.UserSuppName, supptextbase.NamespaceManager).InnerText);
				ddl.Items[i+1].Value = records[i].SelectSingleNode("inmr0:SuppID", supptextbase.NamespaceManager).InnerText;
				ddl.Enabled = true;
			}

			// find record with same name as one on edit screen
            int nItemIndex = Utils.FindItemByValue(ddl, strSuppID);
			// otherwise add it to the list with a note that it is not found
			if (nItemIndex == -1)
			{
				ListItem li = new ListItem();
				li.Text = strSuppID;
				if (strSuppID != "")
					li.Text += " " + ResUtil.GetString("ErrorText_SupplierNotFound");
				li.Value = strSuppID;
				ddl.Items.Add(li);
				ddl.Items.FindByValue(strSuppID).Selected = true;
				ddl.Enabled = true;
			}
			else
			{
				ddl.SelectedIndex = nItemIndex;
			}
		}


		/// <summary>
		/// Joins array members into a single string
		/// </summary>
		/// <param name="FieldArray">array of lines of field text</param>
		/// <returns></returns>
		private static string GetEntries(string[] FieldArray)
		{
			StringBuilder tmpString = new StringBuilder();
			bool isFirst = true;
			bool isMulti = (FieldArray.Length > 1);
			foreach (string str in FieldArray)
			{
				if (str != "")
				{
					if (!isFirst)
					{
						tmpString.Append("\r\n");
					}
					// put a star on multiple fields
					if (isMulti)
					{
						tmpString.Append("*");
					}
					tmpString.Append(str);
					isFirst = false;				
				}
			}
			return tmpString.ToString();
		}

		/// <summary>
		/// Splits string into array of lines
		/// </summary>
		/// <param name="FieldValue"></param>
		/// <returns></returns>
		private static string[] PutEntries(string FieldValue)
		{
			string[] FieldArray = FieldValue.Split('\r');

			for (int i = 0; i <= FieldArray.GetUpperBound(0); i++) 
			{ 
				// trim extra characters
				FieldArray[i] = FieldArray[i].Trim();
				// if the string begins with a *, it is already in multifield format
				if (FieldArray[i] != "")
				{
					if (FieldArray[i].StartsWith("*"))
					{
						// remove the *
						FieldArray[i] = FieldArray[i].Remove(0, "*".Length);
					}
				}
			}
			return FieldArray;
		}

		/// <summary>
		/// Adds an entry to the top of the existing list
		/// </summary>
		/// <param name="NewString">entry to add</param>
		/// <param name="OldString">current list of values</param>
		/// <returns></returns>
		private static string InsertEntry(string NewString, string OldString)
		{
			if (OldString == "")
			{
				return NewString;
			}
			else
			{
				if (OldString.StartsWith("*"))
				{
					return "*" + NewString + "\r\n" + OldString;
				}
				else
				{
					return "*" + NewString + "\r\n*" + OldString;
				}
			}
		}

		private void ClearRouteDate_Command(object sender, CommandEventArgs e)
		{
			// erase the date to route field
			EditFieldInterface dateToRouteField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDateToRoute);
			if (dateToRouteField != null)
			{
				dateToRouteField.Text = "";
			}
            string msg = ResUtil.GetString("StatusText_RouteDateCleared",
                thisTextbase.AltLabel("SerDateToRoute", "Issue Waiting to be Routed"));
			EditScreenControl1.UpdateMessage(msg, EditScreenControl.MessageType.error);
		}

		/// <summary>
		/// Stage something to be added as a new record
		/// </summary>
		/// <param name="sender">object invoking the event</param>
		/// <param name="e">parameters for the event</param>
		private void Duplicate_Command(object sender, CommandEventArgs e)
		{
			// find any supplier drop down list or text field on the edit page
			DropDownList ddl = EditScreenControl1.GetDropDownList(SerialTextbase.UserSerSuppID);

			if (ddl != null)
			{
				if (linkTable == null)
				{
					linkTable = new Hashtable();
					Session["LinkTable"] = linkTable;
				}

				if (linkTable[SerialTextbase.UserSerSuppID] == null)
				{
					linkTable.Add(SerialTextbase.UserSerSuppID, ddl.SelectedItem.Value);
				}
				else
				{
					linkTable[SerialTextbase.UserSerSuppID] = ddl.SelectedItem.Value;
				}
			}
			else
			{
				TextBox tb = EditScreenControl1.GetTextBox(SerialTextbase.UserSerSuppID);
				if (tb != null && tb.Text != String.Empty)
				{
					string suppID;
					try
					{
						SupplierTextbase tmpTextbase = new SupplierTextbase();
						suppID = tmpTextbase.GetSupplierID(tb.Text);

						if (suppID == string.Empty)
						{
							EditFieldInterface tmpField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
							if(tmpField != null)
							{
								EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Invalid",tmpField.BoxLabel), 
									EditScreenControl.MessageType.error);
								return;
							}
						}
					}
					catch (Exception ex)
					{
						Utils.LogErrors(ex);
						EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Finding", supplierNoun) 
							+ ex.Message,
							EditScreenControl.MessageType.error);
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

			// remove if not using image services
			if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
			{
				Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
			}
			if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
			{
				Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
			}

			// remember everything on the screen
			Session["LinkTable"] = linkTable;
			Session["DuplicateData"] = EditScreenControl1.FieldCollection;
			string dupLink = "serials_edit.aspx?Duplicate=true";
			if (Request.Params["StartPage"] != null)
			{
				dupLink = dupLink + "&StartPage=" + Request.Params["StartPage"];
			}
			if (Request.Params["FullDisplay"] == "true")
			{
				dupLink = dupLink + "&FullDisplay=true";
			}
			Response.Redirect(dupLink);
		}

		/// <summary>
		/// Given a serial, add an item record
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CreateItemForIssue_Command(object sender, CommandEventArgs e)
		{
			try
			{
				ItemTextbase itemTextbase = new ItemTextbase();
				itemTextbase.CreateRecord();
				// catalog ID
				string tmpID = thisTextbase.GetSerCatID(thisID);
				itemTextbase.PutEntriesX(ItemTextbase.UserItemCatID, tmpID);
				// Media file
				if (EditScreenControl1.ImageUpload != null && Session["ImageName"] != null)
				{
					tmpID = thisTextbase.FindFieldValue(thisID, "SerToCID", SerialTextbase.UserSerToCID);
					itemTextbase.PutEntriesX(ItemTextbase.UserItemToCID, tmpID);
				}
				else if (EditScreenControl1.DocumentUpload != null && Session["DocumentName"] != null)
				{
					tmpID = thisTextbase.FindFieldValue(thisID, "SerToCID", SerialTextbase.UserSerToCID);
					itemTextbase.PutEntriesX(ItemTextbase.UserItemToCID, tmpID);
				}
				// volume, issue
				EditFieldInterface tmpField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerDatesRecd);
				if (tmpField != null && tmpField.Text.Trim() != "")
				{
                    string tmpStr = SerialTextbase.GetVolumeIssue(PutEntries(tmpField.Text)[0]);
					if (tmpStr != "")
					{
						string[] parts = tmpStr.Split('|');
						itemTextbase.PutEntriesX(ItemTextbase.UserItemVolume, parts[0]);
						itemTextbase.PutEntriesX(ItemTextbase.UserItemIssue, parts[1]);
					}
				}
				// save it
				string addedID = itemTextbase.AddSingle();
				string errStr = itemTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordAdd"));
				if (errStr != "")
				{
					EditScreenControl1.UpdateMessage(errStr, EditScreenControl.MessageType.error);
				}
				else if (addedID != "")
				{
					EditScreenControl1.UpdateMessage(
						ResUtil.GetString("StatusText_TextbaseUpdated", ItemTextbase.TextbaseName), EditScreenControl.MessageType.success);
				}
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", ex.Message), EditScreenControl.MessageType.error);
			}
		}

		/// <summary>
		/// Given a serial, go to set up (receipt) information
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Setup_Command(object sender, CommandEventArgs e)
		{
			string setupLink = "serials_setup.aspx?RecordID=" + thisID;
			if (Request.Params["StartPage"] != null)
			{
				setupLink = setupLink + "&StartPage=" + Request.Params["StartPage"];
			}
			if (Request.Params["FullDisplay"] == "true")
			{
				setupLink = setupLink + "&FullDisplay=true";
			}
			if (!string.IsNullOrEmpty(Request.Params["Type"]))
			{
				setupLink = setupLink + "&Type=" + Request.Params["Type"];
			}
			setupLink = setupLink + "&From=" + editPage;
			Response.Redirect(setupLink);
		}

		private bool ValidateSupplier()
		{
			string errStr = ResUtil.GetString("ErrorText_RecordUpdate") + "<br />";
            TextBox tb = EditScreenControl1.GetTextBox(SerialTextbase.UserSerSuppID);
			if (tb != null && tb.Text != String.Empty)
			{
				string suppID;
				try
				{
					SupplierTextbase tmpTextbase = new SupplierTextbase();
					suppID = tmpTextbase.GetSupplierID(tb.Text);

					if (suppID == string.Empty)
					{
						EditFieldInterface tmpField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
						if(tmpField != null)
						{
							EditScreenControl1.UpdateMessage(errStr + ResUtil.GetString("ErrorText_Invalid", tmpField.BoxLabel),
								EditScreenControl.MessageType.error);
							return false;
						}
					}
				}
				catch (Exception ex)
				{
					Utils.LogErrors(ex);
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Finding", supplierNoun) + ex.Message,
						EditScreenControl.MessageType.error);
				}
			}
			return true;
		}

		private string GetSupplierName(string suppID)
		{
			string strSupplierName = "";
			if (suppID == string.Empty)
				return strSupplierName;
			try
			{
				SupplierTextbase tmpTextbase = new SupplierTextbase();
				strSupplierName = tmpTextbase.GetSupplierName(suppID);
				if (strSupplierName == "")
				{
					EditFieldInterface tmpField = EditScreenControl1.GetFieldInterface(SerialTextbase.UserSerSuppID);
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FieldGetName", tmpField.BoxLabel), EditScreenControl.MessageType.error);
				}
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", ex.Message), EditScreenControl.MessageType.error);
			}
			return strSupplierName;
		}

        protected void RemoveImage_Command(object sender, CommandEventArgs e)
        {
            try
            {
                LinkButton sel = (LinkButton)sender;

                // user wants to remove the image hyperlink from the record

                // first we have to remove the ToC ID link from the record
                // just to get rid of some annoying exceptions/errors...
                if (!this.isDuplicate)
                {
                    thisTextbase.CreateRecord(thisID);
                    thisTextbase.PutEntriesX("SerToCID", "");
                    thisTextbase.Update();
                    string errorString = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
                    if (errorString != "")
                    {
                        EditScreenControl1.UpdateMessage(errorString, EditScreenControl.MessageType.error);
                    }
                }

                // now get rid of the fileinkname in the session data
                if (sel.ID == "imageremove")
                {
                    Session["ImageName"] = null;

                    // now make the file display with a new name
                    this.EditScreenControl1.ImageUpload.FileLink.Text = "";
                    this.EditScreenControl1.ImageUpload.FileLink.Visible = false;
                    this.EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
                    this.EditScreenControl1.ImageUpload.UploadLink.Text = this.EditScreenControl1.ImageUpload.NewImageText;
                }
                else if (sel.ID == "documentremove")
                {
                    Session["DocumentName"] = null;

                    // now make the file display with a new name
                    this.EditScreenControl1.DocumentUpload.FileLink.Text = "";
                    this.EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                    this.EditScreenControl1.DocumentUpload.RemoveLink.Visible = false;
                    this.EditScreenControl1.DocumentUpload.UploadLink.Text = this.EditScreenControl1.DocumentUpload.NewImageText;
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ex.Message,
                    EditScreenControl.MessageType.error);
            }
        }
        
		/// <summary>
		/// Get the page title
		/// </summary>
		protected string PageTitle
		{
			get
			{
				return ResUtil.GetString("PageTitle_AddEdit", historyLinkText);
			}
		}

		private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
		private string supplierNoun = GenieFieldMaps.Instance.HistoryLink(SupplierTextbase.TextbaseName).ToLower();

		//Page links
		private string editPage = "serials_edit.aspx";
		private string reportPage = Utils.GetDefaultReportPage(textbaseName);
		private string searchPage = Utils.GetDefaultSearchPage(textbaseName);

		private string editScreen = "serials_edit";

		private int nRecordCount;
		private int nRecordOffset = -1;
		private string thisID = "";
		private static readonly string textbaseName = SerialTextbase.TextbaseName;
		private static string idField = Utils.GetTextbaseID(textbaseName);
		private static readonly string thisFocusField = SerialTextbase.UserSerTitle;
		private bool isDuplicate;
		private Hashtable linkTable;
		private Hashtable currentValueCollection;

        private readonly string volIssueFormat = GenieAppConfig.Instance.GetValue("VolumeIssueFormat");
        private readonly string movedIssueFormat = GenieAppConfig.Instance.GetValue("MovedIssueFormat");
        private readonly string missingIssueFormat = GenieAppConfig.Instance.GetValue("MissingIssueFormat");
	}
}
