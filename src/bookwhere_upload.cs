/*
 * Serves a file upload page whose form is drawn by EditScreenControl. Page_Load picks the
 * textbase, edit screen and target folder from the Type, Name and EditScreen request parameters,
 * checks edit permission, configures the control and wires its save and download commands.
 * AddSave_Command takes the first upload component the control offers (BookWhere, then config,
 * then import), checks the posted file with ValidateFileName, and saves it through UploadFile
 * under the application's physical path. OnDownload_Command sends back the config file chosen in
 * the control's drop-down as an attachment. The fields uploadType, postedFile and fileName carry
 * state between these steps within one request.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	public class bookwhere_upload : System.Web.UI.Page
    {
        protected EditScreenControl EditScreenControl1;
        private HttpPostedFile postedFile;
        private string fileName;
		private string uploadType;
		/// <summary>
		/// The catalog textbase is the default; only an importfile request that has a Name replaces
		/// it, through GetUploadParams.
		/// </summary>
		private string textbaseName = CatalogTextbase.TextbaseName;
		private string editScreenName;
	    /// <summary>
	    /// This is set only by GetUploadParams, so it is still null when it reaches the session
	    /// without a Name.
	    /// </summary>
	    private string targetFolder;

	    #region Web Form Designer generated code
		// This call is required by the ASP.NET Web Form Designer.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent() 
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// A missing or empty Type falls back to BookWhere; later comparisons lower-case it, so
			// "ImportFile" and "importfile" behave the same.
			if(Request.Params["Type"] != null && Request.Params["Type"] != "")
			{
				 uploadType = Request.Params["Type"];
			}
			else
			{
				uploadType = "BookWhere";
			}

            if (uploadType.ToLower() == "importfile" && !string.IsNullOrEmpty(Request.Params["Name"]))
            {
                string sName = Request.Params["Name"];
                // GetUploadParams fills targetFolder and textbaseName by reference before the
                // permission check, so the check applies to the textbase this upload will target.
                GenieAppConfig.Instance.GetUploadParams(sName, ref targetFolder, ref textbaseName);
            }
            if (!Keys.CanEdit(textbaseName)) {
                Response.Redirect("access_denied.aspx");
            }
            // Any Type other than bookwhere or configfile (case-insensitive) takes the import
            // branch, whose screen name the EditScreen parameter can override.
            if (uploadType.ToLower() == "bookwhere")
			{
				editScreenName = "bookwhere_upload";
			}
			else if (uploadType.ToLower() == "configfile")
			{
				editScreenName = "config_upload";
			}
				else // unspecified file import
			{
				editScreenName = "import_upload";
				string sEditscreen = Request.Params["EditScreen"];
				if(!string.IsNullOrEmpty(sEditscreen))
				{
					editScreenName = sEditscreen;
				}
                Session["ImportTargetFolder"] = targetFolder;
			}

			//	Set the edit screen information.
			try
			{
				// If this fails, the control is hidden, the error is shown and logged, and the
				// method returns before the handlers are attached, so no save or download command
				// runs in this request.
				EditScreenControl1.SetScreenData(textbaseName, editScreenName, "",
						Keys.CanDelete(textbaseName), true);
			}
			catch(Exception ex)
			{
				EditScreenControl1.Visible = false;
				Response.Write( Utils.FormatErrorDisplay(ex.Message) );
				Utils.LogErrors(ex);
				return;
			}


			// Handlers do not persist between requests, so they are attached on every load, before
			// postback command events are raised.
			EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(AddSave_Command);
			EditScreenControl1.OnDownloadButtonClick += new CommandEventHandler(OnDownload_Command);
			// When the request carries bAddedSuccessfully=true, the upload success message is
			// shown on arrival.
			if( Request.Params["bAddedSuccessfully"] == "true" )
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_FileUpload"), EditScreenControl.MessageType.success);
			}
            // Focus is set only when the file input exists; the colon-separated name addresses it
            // inside EditScreenControl1.
            if (FindControl("EditScreenControl1:inBookWhereFileUpload") != null)
            {
                SetFocus("EditScreenControl1:inBookWhereFileUpload");
            }
			//--------------------
			//	Set hyperlinks
			//--------------------
			ConstructHyperlinks();
			this.DataBind();
        }
		protected string PageTitle
		{
			get
			{
				// BookWhere gets its own title; every other upload type shares the generic one.
				if ( uploadType.ToLower() == "bookwhere" )
				{  
					return ResUtil.GetString("PageTitle_BookwhereUpload");
				}
				else
				{
					return ResUtil.GetString("PageTitle_UploadFile");
				}
			}
		}
		private void ConstructHyperlinks() 
		{
			BreadCrumbs breadCrumbs = EditScreenControl1.BreadCrumbControl;
			if (breadCrumbs == null)
				return;
			breadCrumbs.Reset();

			// The trail is reset and its section hidden.
			EditScreenControl1.ShowBreadCrumbSection(false); // handle rendering 
		}
		private void AddSave_Command(object sender, CommandEventArgs e)
		{
			//	Save file and report success or failure
			string UploadMsg = "";

			//	Get the item we are updating.
			FileUploadComponent fileUpload = null;

			fileUpload = EditScreenControl1.BookWhereUpload;
			if(fileUpload == null)
			{
				fileUpload = EditScreenControl1.ConfigUpload;
			}

			if (fileUpload != null)
			{
				//	If we are uploading a configuration file, is it of the right type.
				if(uploadType.ToLower() == "configfile")
				{
					// For "C:\files\myLib.config" the last backslash is at index 8, and the rest,
					// "mylib.config", starts with "my" and ends with ".config", so the file is
					// accepted; "lib.config" is rejected. With no backslash iStart is -1, so the
					// whole name is checked.
					string sFile  = fileUpload.FileSource.Value.ToLower();
					int iStart = sFile.LastIndexOf('\\');
					// Ensure file is named *.config and myXXX.config //
					if (!sFile.EndsWith(".config") || !sFile.Substring(iStart+1).StartsWith("my"))
					{
						UploadMsg = ResUtil.GetString("ErrorText_ConfigFileUpload", fileUpload.FileSource.Value);
						EditScreenControl1.UpdateMessage(UploadMsg, EditScreenControl.MessageType.error);
						return;
					}
				}
			}
			else
			{
				fileUpload = EditScreenControl1.ImportUpload;
			}

			if (fileUpload != null)
			{
				//	Validate the file to be uploaded.
				if(!ValidateFileName(fileUpload.FileSource, ref postedFile, ref fileName))
				{
					return;
				}

				//	Note that if the file name is read-only, the file is not saved.
				if(fileName != "" && fileUpload.FileName.ReadOnly == false)
				{
					try
					{
                        UploadFile(postedFile, fileName, fileUpload.UploadDirectory, ref UploadMsg);
					}
					catch(Exception ex)
					{
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FileUpload", fileName) + " " + ex.Message, EditScreenControl.MessageType.error);
                        // The file name box is cleared only when the file input is visible on the
                        // form.
                        if (fileUpload.FileSource.Visible)
                        {
                            fileUpload.FileName.Text = "";
                        }

						fileName = "";
						Utils.LogErrors(ex);
						return;
					}
				}
			}
			// fileName is empty when no file was posted or the file input was hidden, as
			// ValidateFileName returns true with an empty name in those cases.
			if(fileName == "")
			{
				UploadMsg = ResUtil.GetString("ErrorText_InfoRequired",fileUpload.FileSourceLabel.Text);
				EditScreenControl1.UpdateMessage(UploadMsg, EditScreenControl.MessageType.error);
				return;
			}
			EditScreenControl1.UpdateMessage(UploadMsg, EditScreenControl.MessageType.success);
		}

        private void UploadFile(HttpPostedFile PostedFile, string FileName, string DestDirectory, ref string UploadMsg)
        {
            try
            {
                // Type and size are read before saving so the success message can report them.
                string fileType = PostedFile.ContentType;
                int fileSize = PostedFile.ContentLength;

                // Config uploads skip the executable check; AddSave_Command has already limited
                // them to names ending in ".config".
                if (uploadType.ToLower() != "configfile" && Utils.IsServerExecutable(FileName))
                {
                    throw new InvalidOperationException("File type not permitted.");
                }

                //	Append the physical file path.
                string uploadDirectory = Request.PhysicalApplicationPath;
                if(uploadDirectory.EndsWith("\\"))
                {
                    uploadDirectory = uploadDirectory + DestDirectory;
                }
                else
                {
                    uploadDirectory = uploadDirectory + "\\" + DestDirectory;
                }

                if(uploadDirectory.EndsWith("\\"))
                {
                    uploadDirectory = uploadDirectory + FileName;
                }
                else
                {
                    uploadDirectory = uploadDirectory + "\\" + FileName;
                }

                //	Save the file to the upload directory.
                PostedFile.SaveAs(uploadDirectory);
                //	Format the success message.
                UploadMsg +=  ResUtil.GetString("StatusText_Uploaded",FileName,ConvertKilo(fileSize).ToString("F"),fileType);

            }
            catch(Exception ex)
            {
                Utils.LogErrors(ex);
                // The error is logged here and rethrown to AddSave_Command, which shows it and
                // logs it again.
                throw ex;
            }
        }
        private void OnDownload_Command(object sender, CommandEventArgs e)
        {
            // When the list is absent or nothing is selected, the method ends without touching the
            // response.
            DropDownList ddlConfigFiles = (DropDownList)EditScreenControl1.FindControl("ddlConfigFiles");
            if (ddlConfigFiles == null)
            {
                return;
            }
            if (ddlConfigFiles.SelectedIndex < 0)
            {
                return;
            }

            // The selected value is used as the path to read. The download name is "My" plus the
            // item's text plus ".config"; for example, an item "Catalog" gives "MyCatalog.config".
            string sFile = ddlConfigFiles.SelectedValue;


            // Clear discards buffered page output so only the file is sent, and Close ends the
            // response so no page markup follows it.
            Response.Clear();
            Response.ContentType = "application/octet-stream";
            Response.AddHeader("Content-Disposition", "attachment; filename=" + "My" + ddlConfigFiles.SelectedItem + ".config");
            Response.WriteFile(sFile);
            Response.Flush();
            Response.Close();

        }
        /// <summary>
        /// 2048 bytes gives 2.0, which the caller formats with "F" as "2.00"; zero or a negative
        /// count gives 0.
        /// </summary>
        private static float ConvertKilo(int  Bytes )
        {
            if (Bytes > 0 )
            {
                float fKilobytes = (float) Bytes / 1024;
                return fKilobytes;
            }
            else 
            {
                return 0;
            }
        }
		private bool ValidateFileName(HtmlInputFile FileSource, ref HttpPostedFile PostedFile, ref string FileName)
		{
            string fileName = "";
            // If the input is hidden, has no posted file, or has an empty name, the method still
            // returns true, with an empty FileName, and leaves the decision to the caller.
            if (FileSource.Visible && FileSource.PostedFile != null && FileSource.PostedFile.FileName != "")
            {
                PostedFile = FileSource.PostedFile;
                //	Separate the file name from the entire file path.
                fileName = Path.GetFileName(PostedFile.FileName);

                // A zero-length posting is reported as a file that does not exist and stops the
                // upload.
                if (PostedFile.ContentLength <= 0)
                {
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FileNotExist", fileName), EditScreenControl.MessageType.error);
                    return false;
                }
            }
            FileName = fileName;
            return true;
		}
    }
}
