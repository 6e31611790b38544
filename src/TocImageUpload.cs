/*
 * Prepares the controls and settings for one file upload field. The constructor turns an upload
 * type and a textbase name into a configured folder, derives a browsable URL for that folder, and
 * creates the label, links and remove button that a page then places. Callers set RecordID,
 * TextbaseName, UserFieldName and Target and then call SetUploadURL, which copies those values
 * into a popup link, so it must run after they are set. The remaining properties read and write
 * their fields directly.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{

    /// <summary>
    /// Summary description for TocImageUpload.
    /// </summary>
    public class TocImageUpload 
    {
        protected Label lblToCImage;
        protected LinkButton lnkTocRemove;
        protected HyperLink lnkToCImage;
        protected HyperLink lnkUploadToCImage;
        protected Label messageLabel;
        private string recordID = "";
        private string imageName = "";
        private string uploadDirectory = "";
        private string uploadDirectoryUrl = "";
        /// <summary>
        /// Link captions load from resources when the object is built and can be replaced through
        /// NewImageText, ReplacementImageText and RemoveImageText.
        /// </summary>
        private string strNewImageText = ResUtil.GetString("LinkText_Upload");
        private string strReplaceMentImageText = ResUtil.GetString("LinkText_Replace");
        private string strRemoveImageText = ResUtil.GetString("LinkText_Remove");
        private string strReplacementHelpText = "";
        private string strNewHelpText = "";
        private string target = "";
        private string uploadType = "";
        private string action = "";
        private string  textbaseName="";
        private string fieldName ="";
        private string userFieldName ="";

        /// <summary>
        /// An empty strType becomes "Image", or "ToCImage" when the textbase is exactly "serials".
        /// The type is then matched case-insensitively against four names, and persistType only
        /// names the setting in the error message below.
        /// </summary>
        public TocImageUpload(string strType, string tb)
        {
            textbaseName = tb;
            string persistType = "ToCImageFolder";
            if(strType == "")
            {
                if(textbaseName != "serials")
                {
                    strType = "Image";
                }
                else
                {
                    strType = "ToCImage";
                }
            }
            uploadType = strType.ToLower();
            if (uploadType == "tocimage")
            {
                persistType = "ToCImageFolder";
                uploadDirectory = GenieAppConfig.Instance.GetValue("ToCImageFolder");
            } 
            else if (uploadType == "image") 
            {
                persistType = "ImageFolder";
                uploadDirectory = GenieAppConfig.Instance.GetValue("ImageFolder");
            }
            else if (uploadType == "document")
            {
                persistType = "DocumentFolder";
                uploadDirectory = GenieAppConfig.Instance.GetValue("DocumentFolder");
            }
            else if (uploadType == "tocdocument")
            {
                persistType = "ToCImportFolder";
                uploadDirectory = GenieAppConfig.Instance.GetValue("DocumentFolder");
            }
            // An empty folder setting, or a type outside the four names, leaves uploadDirectory
            // empty and stops construction with a resource message naming the setting and the
            // configuration file.
            if(uploadDirectory == "")
            {
                string s1 = "ConfigError_UploadFolderMissing";
                string s2 = ResUtil.GetString(s1,persistType, GenieAppConfig.Instance.AppConfigFile);
                throw new Exception(s2);
            }
            if(uploadDirectory.StartsWith("\\"))
            {
                uploadDirectoryUrl = "file://" + (uploadDirectory.StartsWith("\\\\") ? uploadDirectory.Substring(2) : uploadDirectory).Replace("\\","/").Replace("//","/");
            }
            else if (uploadDirectory.Substring(1,1)== ":")
            {
                uploadDirectoryUrl = "file:///" + uploadDirectory.Replace("\\","/").Replace("//","/");
            }
            else 
            {
                // Anything else is treated as relative to the application root, so uploads becomes
                // ~/uploads/.
                uploadDirectoryUrl = "~/" + uploadDirectory + "/";
            }
            // A trailing slash is guaranteed so a file name can be appended directly.
            if(!uploadDirectoryUrl.EndsWith("/"))
            {
                uploadDirectoryUrl += "/";
            }
            // Any SystemException while creating the controls is rethrown as a plain Exception
            // that carries only the original message.
            try
            {
                // Create the components
                messageLabel = new Label();
                lblToCImage = new Label();
                lnkToCImage = new HyperLink();
                lnkTocRemove = new LinkButton();

                // Modify the ID names for document and toc, due to clash  in GenieMaster.cs
                if (uploadType.ToLower().CompareTo("document") == 0 || uploadType.ToLower().CompareTo("tocdocument") == 0)
                {
                    lnkTocRemove.ID = "documentremove";
                }
                else if (uploadType.ToLower().CompareTo("image") == 0 || uploadType.ToLower().CompareTo("tocimage") == 0)
                {
                    lnkTocRemove.ID = "imageremove";
                }    

                lnkUploadToCImage = new HyperLink();
                // The current file link opens in a new browser window.
                lnkToCImage.Target = "_blank";
                lnkUploadToCImage.Text = ResUtil.GetString("LinkText_UploadImage");
            } 
            catch(System.SystemException ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Builds a javascript: link that calls NewWindow with fileupload.aspx and this field's
        /// settings as query parameters, followed by fixed literal arguments. Only UploadDirectory
        /// is URL-encoded; the other values are inserted as they stand, and HttpContext.Current
        /// must be available.
        /// </summary>
        public void SetUploadURL()
        {
            UploadLink.NavigateUrl = "javascript:NewWindow('fileupload.aspx";
            // With directory C:\Up, textbase books, field Cover, type image, record 12 and target
            // x, the query reads
            // ?UploadDir=C%3a%5cUp&TN=books&FN=Cover&UploadType=image&recordID=12&EI=x.
            UploadLink.NavigateUrl += "?UploadDir=" + HttpContext.Current.Server.UrlEncode(UploadDirectory);
            UploadLink.NavigateUrl += "&TN=" + TextbaseName;
            UploadLink.NavigateUrl += "&FN=" + UserFieldName;
            UploadLink.NavigateUrl += "&UploadType=" + UploadType;
            UploadLink.NavigateUrl += "&recordID=" + RecordID;
            UploadLink.NavigateUrl += "&EI=" + Target;
            
            UploadLink.NavigateUrl +="','','490','275','center','front');";
            
        }

        /// <summary>
        /// The four control properties return the instances created by the constructor so the page
        /// can place them.
        /// </summary>
        public Label FileLabel
        {
            get
            {
                return lblToCImage;
            }
        }

        public HyperLink FileLink
        {
            get
            {
                return lnkToCImage;
            }
        }

        public HyperLink UploadLink
        {
            get
            {
                return lnkUploadToCImage;
            }
        }

        public LinkButton RemoveLink
        {
            get
            {
                return lnkTocRemove;
            }
        }
        
        public Label MessageLabel
        {
            get
            {
                return messageLabel;
            }
        }

        public string ReplacementImageText
        {
            get
            {
                return strReplaceMentImageText;
            }
            set
            {
                strReplaceMentImageText = value;
            }
        }
        
        public string NewImageText
        {
            get
            {
                return strNewImageText;
            }
            set
            {
                strNewImageText = value;
            }
        }

        public string RemoveImageText
        {
            get
            {
                return strRemoveImageText;
            }
            set
            {
                strRemoveImageText = value;
            }
        }

        public string ReplacementHelpText
        {
            get
            {
                return strReplacementHelpText;
            }
            set
            {
                strReplacementHelpText = value;
            }
        }
        
        public string NewHelpText
        {
            get
            {
                return strNewHelpText;
            }
            set
            {
                strNewHelpText = value;
            }
        }

        public string Action
        {
            get
            {
                return action;
            }
        }

        /// <summary>
        /// Setting UploadDirectory does not recompute UploadDirectoryUrl, so a caller that changes
        /// one must set the other to match.
        /// </summary>
        public string UploadDirectory
        {
            get 
            {
                return uploadDirectory;
            }
            set 
            {
                uploadDirectory = value;
            }
        }
        public string UploadDirectoryUrl
        {
            get 
            {
                return uploadDirectoryUrl;
            }
            set 
            {
                uploadDirectoryUrl = value;
            }
        }
        public string ImageName
        {
            get 
            {
                return imageName;
            }
            set 
            {
                imageName = value;
            }
        }

        /// <summary>
        /// Always lowercase, since the constructor lowers it, and there is no setter.
        /// </summary>
        public string UploadType
        {
            get
            {
                return uploadType;
            }
        }

        /// <summary>
        /// Sent as recordID by SetUploadURL; an empty value yields recordID= with nothing after it.
        /// </summary>
        public string RecordID
        {
            get
            {
                return recordID;
            }
            set
            {
                recordID = value;
            }
        }

        public string TextbaseName
        {
            get
            {
                return textbaseName;
            }
            set
            {
                textbaseName = value;
            }
        }

        public string FieldName
        {
            get
            {
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }

        /// <summary>
        /// Sent as FN by SetUploadURL.
        /// </summary>
        public string UserFieldName
        {
            get
            {
                return userFieldName;
            }
            set
            {
                userFieldName = value;
            }
        }

        /// <summary>
        /// Sent as EI by SetUploadURL.
        /// </summary>
        public string Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }
    }
}
