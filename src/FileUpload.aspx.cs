/*
 * Serves a popup page that takes one uploaded file, saves it into a server folder and writes its
 * name into a textbase record. Page_Load reads the query parameters into fields on every request.
 * btnUpload_Click then runs ValidateFileName, which calls DoesFileAlreadyExist and, for images,
 * CheckForExistingFile. Next it runs UploadFile, then UpdateTextbase, which hands off to a
 * per-textbase update method. Last, it writes script that puts the file name into an element of
 * the opener window, posts that window back and closes the popup. The fields are shared state: the
 * click handler may replace DestDirectory with an import folder, while finalDestDir keeps the
 * folder that was requested.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.XPath;

using System.IO;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;


namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for FileUpload.
	/// </summary>
	public class FileUpload : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblUploadInstructions;
		protected System.Web.UI.WebControls.Label lblUploadMsg;
		protected System.Web.UI.WebControls.Button btnUpload;
		protected System.Web.UI.WebControls.Button btnClose;
		protected System.Web.UI.WebControls.CheckBox chkExtractText;
		protected System.Web.UI.HtmlControls.HtmlTableRow checkBoxRow;
  
		protected System.Web.UI.HtmlControls.HtmlInputFile fileSource;

		/// <summary>
		/// Folder taken from the UploadDir parameter. btnUpload_Click may overwrite it with an
		/// import folder before UploadFile builds the target path.
		/// </summary>
		private string DestDirectory = null;
		/// <summary>
		/// Id of the element in the opener window that receives the saved file name, after
		/// Page_Load strips a leading "EI".
		/// </summary>
		private string EditBox = null;
		/// <summary>
		/// Chooses image, tocimage, document or tocdocument behaviour. It is compared after
		/// ToLower, so case does not matter.
		/// </summary>
		private string UploadType = null;
		/// <summary>
		/// Selects which duplicate check DoesFileAlreadyExist runs and which update method
		/// UpdateTextbase calls.
		/// </summary>
		private string TextbaseName = null;
		/// <summary>
		/// Record field that receives the file name. DoesFileAlreadyExist overwrites it with the
		/// serial ToC ID field name for the serials textbase.
		/// </summary>
		private string FieldName = null;
		private string recordID = null;
		/// <summary>
		/// Copy of the requested folder that is never reassigned. UploadFile compares it with
		/// DestDirectory to tell whether an import folder was swapped in, and CheckForExistingFile
		/// looks in this folder.
		/// </summary>
		private string finalDestDir = null;

		protected static string PageTitle 
		{
			get { return ResUtil.GetString("PageTitle_UploadFile"); }
		}


		/// <summary>
		/// Runs on every request, including the postback that raises btnUpload_Click, so the fields
		/// are filled again before the click handler reads them.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{

			this.chkExtractText.Text = ResUtil.GetString("LabelText_ExtractText");
			btnUpload.Text = ResUtil.GetString("ButtonText_FileUpload"); 
			btnClose.Text = ResUtil.GetString("ButtonText_Close"); 

			// The instructions name the button captions set just above, so they must be assigned
			// first.
			this.lblUploadInstructions.Text = ResUtil.GetString("ScreenTips_FileUpload", "Browse", btnUpload.Text, btnClose.Text);

			recordID = Request.Params["recordID"];		
			TextbaseName = Request.Params["TN"];
			FieldName = Request.Params["FN"];
			DestDirectory = Request.Params["UploadDir"];
			finalDestDir = DestDirectory;
			// For example "EIAuthor" becomes "Author". Other values pass unchanged.
			EditBox = Request.Params["EI"];
			if (EditBox != null)
			{
				if (EditBox.StartsWith("EI"))
				{
					EditBox = EditBox.Remove(0,2);
				}
			}
			UploadType = Request.Params["UploadType"];

			// An empty UploadType falls back to table-of-contents image behaviour.
			if (UploadType == String.Empty)
				UploadType = "ToCImage";

			if (!IsPostBack)
			{
				// On first display, the extract-text row is shown and ticked only for document or
				// tocdocument uploads whose matching import-folder setting is non-empty.
				if (UploadType.ToLower() == "document" && GenieAppConfig.Instance.GetValue("ImportFolder") != string.Empty)
				{
						this.chkExtractText.Checked = true;
						checkBoxRow.Visible = true;						
				}
                if (UploadType.ToLower() == "tocdocument" && GenieAppConfig.Instance.GetValue("ToCImportFolder") != string.Empty)
                {
                    this.checkBoxRow.Visible = true;
                    this.chkExtractText.Checked = true;
                }
				// The Close button shuts the popup on the client without a postback.
				btnClose.Attributes.Add("onclick", "self.close();");
			}
			// Evaluates binding expressions in the markup, such as PageTitle.
			DataBind();
			if(fileSource != null)
			{
				fileSource.Focus();
			}
		}

		/// <summary>
		/// Builds the full target path, refuses disallowed folders and file types, saves the file
		/// and reports the result in lblUploadMsg. It returns false with an error shown on any
		/// failure, and true only once SaveAs has succeeded.
		/// </summary>
		private bool UploadFile() 
		{
			HttpPostedFile File = fileSource.PostedFile;
			
			// Drops any client-side path, so "C:\docs\a.pdf" becomes "a.pdf".
			string fileFilename = System.IO.Path.GetFileName(File.FileName);
			if (fileFilename == "")
			{
				lblUploadMsg.Text = ResUtil.GetString("ErrorText_FileNotSelected");
				lblUploadMsg.CssClass = "edit_error";
				return false;
			}

			string labelStatus = String.Empty;
			string destDir = String.Empty;

			try
			{
				string ctype;
				int clength;
				bool isFullPath;

				lblUploadMsg.CssClass = "edit_success";
				
				ctype = File.ContentType;
				clength = File.ContentLength;
				isFullPath = false;
				// A path is treated as full when it starts with a backslash or has a drive colon
				// as its second character, such as "D:\Files". Any other path is joined to the
				// application root: "C:\site\" with "images" gives "C:\site\images".
				if (DestDirectory.StartsWith(@"\"))
				{
					isFullPath = true;
				}
				else if (DestDirectory.Substring(1, 1) == ":")
				{
					isFullPath = true;
				}

				if (isFullPath == true)
					destDir = DestDirectory;
				else
				{
					destDir = Request.PhysicalApplicationPath;
					if (destDir.EndsWith(@"\"))
					{
						destDir += DestDirectory;
					}
					else
					{
						destDir += @"\" + DestDirectory;
					}
				}

				// Appends the bare file name with one separating backslash, so "C:\site\images"
				// becomes "C:\site\images\a.jpg".
				if (destDir.EndsWith(@"\"))
				{
					destDir += fileFilename;
				}
				else
				{
					destDir += @"\" + fileFilename;
				}

				// The requested folder must be one that the upload links send, from the settings.
				if (DestDirectory == finalDestDir && Array.IndexOf(new string[] { GenieAppConfig.Instance.GetValue("DocumentFolder"), GenieAppConfig.Instance.GetValue("ImageFolder"), GenieAppConfig.Instance.GetValue("ToCImageFolder") }, DestDirectory) == -1)
				{
					// Only the folder the page was opened with is checked against the three
					// configured folders. An import folder chosen by btnUpload_Click makes
					// DestDirectory differ from finalDestDir, so it skips this check.
					throw new InvalidOperationException("Upload folder not allowed.");
				}
				// Names that Utils.IsServerExecutable flags are refused before anything is
				// written.
				if (Utils.IsServerExecutable(fileFilename))
				{
					throw new InvalidOperationException("File type not permitted.");
				}

				// The path is HTML-encoded before it goes into the label. The status text is
				// appended after it.
				lblUploadMsg.Text = "Upload folder: " + HttpUtility.HtmlEncode(destDir) + ". ";

				File.SaveAs(destDir);
   
				// Size is shown in kilobytes in fixed-point format, alongside the name and the
				// content type sent by the client.
				labelStatus += ResUtil.GetString("StatusText_Uploaded", fileFilename, ConvertKilo(clength).ToString("F"), ctype);
				lblUploadMsg.Text += labelStatus;
			}
			catch (Exception ex)
			{
				// The exception message is appended to any folder text already in the label, and
				// the style switches to error.
				Utils.LogErrors(ex);
				lblUploadMsg.Text += ex.Message;
				lblUploadMsg.CssClass = "edit_error";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts bytes to kilobytes by dividing by 1024: 2048 gives 2.0 and 1536 gives 1.5. Zero
		/// or negative input gives 0.
		/// </summary>
		private static float ConvertKilo(int Bytes)
		{
			if (Bytes > 0)
			{
				float ConvertedBytes = (float)Bytes/1024;
				return ConvertedBytes;
			}
			return 0;
		}

		protected void btnUpload_Click(object sender, System.EventArgs e)
		{
			try
			{
				// With extract text ticked, the file goes to an import folder: ToCImportFolder for
				// serials and ImportFolder for everything else. The serials test compares lower
				// case.
				if (chkExtractText.Checked)
				{
					if (TextbaseName.ToLower().CompareTo("serials") == 0)
					{
						DestDirectory = GenieAppConfig.Instance.GetValue("ToCImportFolder");
					}
					else
					{
						DestDirectory = GenieAppConfig.Instance.GetValue("ImportFolder");
					}
				}
				// Validation runs before saving, so nothing is written when no file was chosen, it
				// is empty, or its name is already in use.
				bool toContinue = ValidateFileName();
				if (toContinue) 
				{
					string recErrMsg = "";
					try
					{
						// the records name the file only once it is saved
						if (UploadFile() == true)
						{
							// The record is updated when a record id is present. For the serials
							// textbase it is also updated with an empty id so that a ToC record
							// can still be created. The two conditions exclude each other, so
							// UpdateTextbase runs at most once.
							if (recordID != String.Empty)
							{
								recErrMsg = UpdateTextbase();
							}

							if ((recordID == string.Empty) && (TextbaseName.CompareTo(SerialTextbase.TextbaseName) == 0 ))
							{
								recErrMsg = UpdateTextbase();
							}

							// A record error replaces the upload message and returns before any
							// script is written. The file stays saved, but the opener is not
							// updated.
							if (recErrMsg != String.Empty)
							{
								lblUploadMsg.Text = recErrMsg;
								lblUploadMsg.CssClass = "edit_error";
								return;
							}

							string scriptString = "";
							scriptString +=			"<script language=javascript>\n";
							scriptString +=			" if (window.opener != null) {\n";
							
							// The element id is JavaScript-encoded before it is placed inside the
							// quoted argument.
							scriptString +=			"   var target = window.opener.document.getElementById('" + HttpUtility.JavaScriptStringEncode(EditBox) + "');\n";
							scriptString +=			"   if (target != null) {\n";
							// Single quotes in the file name are replaced before the name is
							// placed in the quoted literal, so the literal stays closed.
							scriptString +=			"     target.value = '" + Path.GetFileName(fileSource.PostedFile.FileName.Replace("'", "&apos;")) + "';}}\n";
							scriptString +=			"window.opener.__doPostBack();\n";
							scriptString +=			"  window.close();";
							scriptString +=			"</script>";

							Response.Write(scriptString);
							
							// The saved name is kept in session under ImageName for image and
							// tocimage uploads, and under DocumentName for all other types.
							if (UploadType.ToLower().CompareTo("image") == 0 || UploadType.ToLower().CompareTo("tocimage") == 0)
							{
								Session["ImageName"] = Path.GetFileName(fileSource.PostedFile.FileName);
							}
							else
							{
								Session["DocumentName"] = Path.GetFileName(fileSource.PostedFile.FileName);
							}
						}
					}
					catch(Exception ex)
					{
						Utils.LogErrors(ex);
						lblUploadMsg.Text = ex.Message;
						lblUploadMsg.CssClass = "edit_error";
					}
					return;
				}
			}
			catch(SystemException ex)
			{
				// This outer handler catches only SystemException raised while choosing the folder
				// or validating. Errors during upload and record update are handled by the inner
				// catch.
				Utils.LogErrors(ex);
				lblUploadMsg.Text = ex.Message;
				lblUploadMsg.CssClass = "edit_error";
			}
		}

		/// <summary>
		/// Returns false with a message when no file was chosen, the posted content is empty, or
		/// DoesFileAlreadyExist reports a clash (that method writes its own message).
		/// </summary>
		private bool ValidateFileName()
		{
			string fileFullName = "";

			HttpPostedFile File = fileSource.PostedFile;
			fileFullName = fileSource.PostedFile.FileName;
			
			if (fileFullName != "")
			{
				// A name was given but no bytes arrived, which the page reports as a file that
				// does not exist.
				if (File.ContentLength <= 0)
				{
					lblUploadMsg.Text = ResUtil.GetString("ErrorText_FileNotExist", fileFullName );
					lblUploadMsg.CssClass = "edit_error";
					return false;

				}
			}
			else
			{
				lblUploadMsg.Text = ResUtil.GetString("ErrorText_FileNotSelected");
				lblUploadMsg.CssClass = "edit_error";
				return false;
			}
			if (DoesFileAlreadyExist(fileFullName)== true)
			{
				return false;
			}			

			return true;
		}

		/// <summary>
		/// Matches the exact, case-sensitive textbase name. Only the serials branch catches errors
		/// and returns their message. Other branches let exceptions reach btnUpload_Click. An
		/// unmatched name does nothing and returns "".
		/// </summary>
		private string UpdateTextbase()
		{
			if (TextbaseName.CompareTo(SerialTextbase.TextbaseName) == 0 )
			{
				try
				{
					// The ToC record is found or created first. Its id is then linked to the
					// serial record, but only when a record id was given.
					string tocID = UpdateToCTextbase();

					if (recordID != String.Empty)
					{
						UpdateSerialTextbase(tocID);
					}
				}
				catch(Exception ex)
				{
					Utils.LogErrors(ex);
					return ex.Message;
				}
			}
			else if (TextbaseName.CompareTo(CatalogTextbase.TextbaseName) == 0 )
			{
				UpdateCatalogTextbase();
			}
			else if (TextbaseName.CompareTo(BorrowerTextbase.TextbaseName) == 0 )
			{
				UpdateBorrowerTextbase();
			}
			else if (TextbaseName.CompareTo(ILLTextbase.TextbaseName) == 0 )
			{
				UpdateILLTextbase();
			}
			else if (TextbaseName.CompareTo(ItemTextbase.TextbaseName) == 0 )
			{
				UpdateIemsTextbase();
			}
			else if (TextbaseName.CompareTo(ILLenderTextbase.TextbaseName) == 0 )
			{
				UpdateILLenderTextbase();
			}
			else if (TextbaseName.CompareTo(LoanTextbase.TextbaseName) == 0 )
			{
				UpdateLoansTextbase();
			}
			else if (TextbaseName.CompareTo(OrderTextbase.TextbaseName) == 0 )
			{
				UpdateOrdersTextbase();
			}
			else if (TextbaseName.CompareTo(ReserveTextbase.TextbaseName) == 0 )
			{
				UpdateReservesTextbase();
			}
			else if (TextbaseName.CompareTo(SupplierTextbase.TextbaseName) == 0 )
			{
				UpdateSupplierTextbase();
			}
			return "";
		}

		/// <summary>
		/// Opens the record named by the recordID request parameter, sets FieldName to the bare
		/// file name and saves it. The update methods for the other textbases follow the same three
		/// steps.
		/// </summary>
		private void UpdateBorrowerTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			BorrowerTextbase textbase = new BorrowerTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		private void UpdateCatalogTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			CatalogTextbase textbase = new CatalogTextbase();

			textbase.CreateRecord(recordID);
			textbase.PutEntriesX(FieldName, fileFilename);
			textbase.Update();
		}

		private void UpdateILLenderTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			ILLenderTextbase textbase = new ILLenderTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}
		
		private void UpdateILLTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			ILLTextbase textbase = new ILLTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		private void UpdateIemsTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			ItemTextbase textbase = new ItemTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		private void UpdateLoansTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			LoanTextbase textbase = new LoanTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		private void UpdateOrdersTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			OrderTextbase textbase = new OrderTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		private void UpdateReservesTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			ReserveTextbase textbase = new ReserveTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		/// <summary>
		/// Links the ToC id to the serial record. A failure is logged and rethrown, so
		/// UpdateTextbase logs it again and returns its message.
		/// </summary>
		private void UpdateSerialTextbase(string tocID)
		{
			SerialTextbase textbase = new SerialTextbase();
			try
			{
				textbase.UpdateTableOfContentsInfo(recordID, tocID);
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				throw ex;
			}
		}

		private void UpdateSupplierTextbase()
		{
			string recordID = Request.Params["recordID"];

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			SupplierTextbase textbase = new SupplierTextbase();

			textbase.CreateRecord(recordID);

			textbase.PutEntriesX(FieldName, fileFilename);

			textbase.Update();
		}

		/// <summary>
		/// Looks up ToC records by file name and returns the ToCID of the match. With no match it
		/// creates a record holding the name and returns the value from AddSingle. Quotes become
		/// spaces in the query, so "O'Neil.pdf" is searched as "O Neil.pdf".
		/// </summary>
		private string UpdateToCTextbase()
		{
			string retVal;

			HttpPostedFile File = fileSource.PostedFile;
			string fileFilename = Path.GetFileName(File.FileName);

			TocTextbase tocTextbase = new TocTextbase();

			XmlElement hitlist = tocTextbase.QueryX("Find '" + TocTextbase.UserToCFileName + "' = '" + fileFilename.Replace("'", " ") + "'");

			if (tocTextbase.NumRecs(hitlist) > 0)
			{
				retVal = tocTextbase.GetEntriesX("ToCID", hitlist);
			}
			else
			{
				tocTextbase.CreateRecord();
				tocTextbase.PutEntriesX("ToCFileName", fileFilename);
				retVal = tocTextbase.AddSingle();
			}
			return retVal;
		}

		/// <summary>
		/// Returns true, after setting an error message, when the file name clashes with other
		/// records or, for images, with a file on disk. The filter word fills the file-type slot of
		/// the message.
		/// </summary>
		private bool DoesFileAlreadyExist(string fName)
		{
			string filter;
			bool FileOnDisk = false;

			filter = "document";
			if (UploadType.ToLower().CompareTo("image") == 0)
			{
				filter = ResUtil.GetString("LabelText_FileTypeImage");
			}
			else if (UploadType.ToLower().CompareTo("tocimage") == 0)
			{
				filter = ResUtil.GetString("LabelText_FileTypeTocImage");
			}
			else if (UploadType.ToLower().CompareTo("tocdocument") == 0)
			{
				filter = ResUtil.GetString("LabelText_FileTypeTocDocument");
			}
			else if (UploadType.ToLower().CompareTo("document") == 0)
			{
				filter = ResUtil.GetString("LabelText_FileTypeDocument");
			}
			//check to see if file is used by other records
			string exceptTextbase;
			XmlElement resultsX;
			int nmRecs;
			string query, tocIDs;
			SerialTextbase sTextbase;
			ItemTextbase itemTextbase;
			TocTextbase tocTextbase;
			
			CatalogTextbase textbase;
			string msgText, msgStart, msgEnd;

            // For serials, if no ToC record has this name there is no clash. Otherwise the method
            // counts serial records other than the current one that link to those ToC ids. If
            // there are none, it counts item records that link to them, and names the item
            // textbase in the message.
            if (TextbaseName.ToLower().CompareTo(SerialTextbase.TextbaseName.ToLower()) == 0)
            {
                sTextbase = new SerialTextbase();
                itemTextbase = new ItemTextbase();
                tocTextbase = new TocTextbase();
                FieldName = Genie.Components.SerialTextbase.UserSerToCID;
                exceptTextbase = SerialTextbase.TextbaseName;

                query = "find '" + Genie.Components.TocTextbase.UserToCFileName + "' = '" + Path.GetFileName(fName).Replace("'", " ") + "'";
                resultsX = tocTextbase.QueryX(query);

                nmRecs = tocTextbase.NumRecs(resultsX);
                tocIDs = tocTextbase.GetEntriesX("ToCID", resultsX);

                if (nmRecs == 0)
                {
                    return false;
                }
                else if (nmRecs > 0)
                {
                    query = "find ('" + Genie.Components.SerialTextbase.UserSerToCID + "' = " + tocIDs + ") not ('" + Genie.Components.SerialTextbase.UserSerCatID + "' = '" + (recordID ?? String.Empty).Replace("'", " ") + "')";
                    resultsX = sTextbase.QueryX(query);
                    nmRecs = sTextbase.NumRecs(resultsX);
                    if (nmRecs == 0)
                    {
                        exceptTextbase = ItemTextbase.TextbaseName;
                        resultsX = itemTextbase.QueryX("find '" + ItemTextbase.UserItemToCID + "' = '" + tocIDs + "'");
                        nmRecs = itemTextbase.NumRecs(resultsX);
                    }
                }
            }
			else if (UploadType.ToLower().CompareTo("image") == 0)
			{
				exceptTextbase = "";
				nmRecs = 0;
				FileOnDisk = CheckForExistingFile(fName);
			}
			else if (TextbaseName.ToLower().CompareTo(CatalogTextbase.TextbaseName.ToLower()) == 0)
			{
				// For the catalog, it counts other catalog records whose FieldName holds this
				// name, excluding the current CatID. Without a record id, every match counts.
				textbase = new CatalogTextbase();
				exceptTextbase = CatalogTextbase.TextbaseName;
				if (recordID != String.Empty)
				{
					query = "find ('" + (FieldName ?? String.Empty).Replace("'", " ") + "' = '" + Path.GetFileName(fName).Replace("'", " ") + "') not (CatID = '" + (recordID ?? String.Empty).Replace("'", " ") + "')";
				}
				else
				{
					query = "find ('" + (FieldName ?? String.Empty).Replace("'", " ") + "' = '" + Path.GetFileName(fName.Replace("'", " ")) + "')";
				}
				resultsX = textbase.QueryX(query);
				nmRecs = textbase.NumRecs(resultsX);
			}
			else
			{
				// Any textbase that is not serials or catalog and is not an image upload is
				// reported as missing, and the upload is blocked.
				msgText = ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ResUtil.GetString("ErrorText_TextbaseMissing", TextbaseName);
				lblUploadMsg.Text = msgText;
				lblUploadMsg.CssClass = "edit_error";
				return true;
			}

			// A clash on disk is reported ahead of any record clash.
			if (FileOnDisk)
			{
				msgStart = ResUtil.GetString("ErrorText_FileUpload", Path.GetFileName(fName)) + " " + ResUtil.GetString("ErrorText_FileInFolder", DestDirectory);
				lblUploadMsg.Text = msgStart;
				lblUploadMsg.CssClass = "edit_error";

				return true;
			}
			if (nmRecs > 0)
			{
				msgEnd = ResUtil.GetString("ErrorText_RecordSave") + "<br />" + ResUtil.GetString("ErrorText_FileInOtherRecord", exceptTextbase, filter, Path.GetFileName(fName));
				lblUploadMsg.Text = msgEnd;
				lblUploadMsg.CssClass = "edit_error";
				return true;
			}
			return false;
		}

		/// <summary>
		/// Joins the application root, finalDestDir and the bare file name with single backslashes,
		/// for example "C:\site\" + "images" + "a.jpg" gives "C:\site\images\a.jpg", and reports
		/// whether that file exists.
		/// </summary>
		private bool CheckForExistingFile(string fname)
		{
			fname = Path.GetFileName(fname);
			FileInfo fiAttachment;

			string filename = Request.PhysicalApplicationPath;
			if (!filename.EndsWith(@"\"))
			{
				filename += @"\";
			}

			filename = filename + finalDestDir;
			if (!filename.EndsWith(@"\"))
			{
				filename = filename + @"\";
			}

			filename = filename + fname;

			fiAttachment = new FileInfo(filename);
			
			if (fiAttachment.Exists)
			{
				return true ; 
			}
            
			return false ;
		}
	}
}
