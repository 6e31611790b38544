/*
 * Builds and caches one parsed edit-screens XML document per culture, and answers XPath queries
 * against it using the "gen" namespace prefix. Separately, it creates ASP.NET WebForms controls
 * for downloading configuration files and for uploading files, with the upload folder chosen by
 * upload type from the application config or the session. Callers get the edit-screens config only
 * through Instance, which loads the file on first use for the current culture; Reload empties that
 * cache. The component constructors build their controls at once, and pages read them through
 * getter properties.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace Evdanix.Genie.Utilities
{
  #region EditScreensConfig class
  /// <summary>
  /// Wraps a single loaded XmlDocument and its namespace manager; the private constructor means
  /// instances come only from the Instance property.
  /// </summary>
  internal sealed class EditScreensConfig 
  {
    /// <summary>
    /// Keep dictionnary of loaded Edit screens config for each culture.
    /// Hope each culture will use a given edit config file even if each Language has a specific folder 
    /// In fact share the Edit configs accross cultures that load the same file
    /// </summary>
    private static volatile Dictionary<string, EditScreensConfig> editCfgs = new Dictionary<string, EditScreensConfig>();
    /// <summary>
    /// Lock object that makes sure only one thread at a time builds and adds a cache entry.
    /// </summary>
    private static object syncRoot = new Object();
    private XmlDocument editScreensConfigDoc = null;
    /// <summary>
    /// Maps the "gen" prefix used by every XPath query in this class.
    /// </summary>
    private XmlNamespaceManager nsmgr = null;

    /// <summary>
    /// Set before loading so the error message can name the file that failed.
    /// </summary>
    public string EditScreensConfigFile = null;

    /// <summary>
    /// Resolves the active "EditScreens" file and parses it; a null path throws, and a parse or
    /// load failure is rethrown with the localized "ConfigError_XML" message carrying the path and
    /// the original message.
    /// </summary>
    private EditScreensConfig()
    {
      EditScreensConfigFile = Utils.GetActiveConfigFile("EditScreens");
      if (EditScreensConfigFile != null)
      {
        NameTable nt = new NameTable();
        nsmgr = new XmlNamespaceManager(nt);

        // The queries below match elements only when they are in this namespace URI.
        nsmgr.AddNamespace("gen", "www.evdanix.com/genie");

        // Load Edit screens config file
        try
        {
          editScreensConfigDoc = new XmlDocument();
          //The file may be stored on a remote server
          editScreensConfigDoc.Load(EditScreensConfigFile);

        }
        catch (Exception ex)
        {
          string msg = ResUtil.GetString("ConfigError_XML", EditScreensConfigFile, ex.Message);
          throw new Exception(msg);
        }

      }
      else
      {
        throw new Exception("");
      }
    }

    public static EditScreensConfig Instance
    {
      get 
      {
        // The first check runs without the lock so an already cached culture is returned cheaply;
        // the second check inside the lock stops a second thread from loading the same culture
        // again.
        if (!editCfgs.ContainsKey(ResUtil.GetCulture()))
        {
          lock (syncRoot)
          {
            if (!(editCfgs.ContainsKey(ResUtil.GetCulture())))
            {
              try
              {
                // Copy-on-write: a new dictionary is filled and then swapped in whole, so readers
                // outside the lock never see a dictionary part-way through modification; the
                // volatile field publishes the new reference.
                Dictionary<string, EditScreensConfig> newCfgs = new Dictionary<string, EditScreensConfig>(editCfgs);
                newCfgs.Add(ResUtil.GetCulture(), new EditScreensConfig());
                editCfgs = newCfgs;
              }
              catch (Exception ex)
              {
                // A construction failure surfaces as a new Exception carrying the same message.
                throw new Exception(ex.Message);
              }
            }
          }
        }
        return editCfgs[ResUtil.GetCulture()]; 
      }
    }
  
    public bool IsEditScreenExist(string editScreenName)
    {
      // The screen name is placed between single quotes inside the XPath predicate; the method
      // returns true when an EditScreen with that Name attribute exists.
      XmlNode node = editScreensConfigDoc.SelectSingleNode("gen:EditScreens/gen:EditScreen[@Name='" + editScreenName + "']", nsmgr);
      return node != null;
    }

    public XmlNodeList GetFields(string editScreenName)
    {
      if (editScreensConfigDoc == null)
      {
        return null;
      }
      else
      {
        // Returns the Field children of the named screen in document order; an unknown name yields
        // an empty list, not null.
        XmlNodeList nodes = editScreensConfigDoc.SelectNodes("gen:EditScreens/gen:EditScreen[@Name='" + editScreenName + "']/gen:Field", nsmgr);
        return nodes;
      }
    }

    /// <summary>
    /// Builds an EditScreenInfo from the screen node, the namespace manager and the given textbase;
    /// returns null when there is no document or no screen with that name.
    /// </summary>
    public EditScreenInfo GetEditScreenInfo(string editScreenName, string currentTextbase)
    {
      if (editScreensConfigDoc == null)
      {
        return null;
      }
      else
      {
        string xpathExpr = "gen:EditScreens/gen:EditScreen[@Name='" + editScreenName + "']";
        XmlNode editScreenNode = editScreensConfigDoc.SelectSingleNode(xpathExpr, nsmgr);
        if (editScreenNode == null)
        {
          return null;
        }
        else
        {
          EditScreenInfo editScreenInfo = new EditScreenInfo(editScreenNode, nsmgr, currentTextbase);
          return editScreenInfo;
        }
      }
    }

    /// <summary>
    /// Replaces the shared cache with an empty one, so the next Instance access for each culture
    /// reloads its file; references already held keep their old document.
    /// </summary>
    public void Reload()
    {
      editCfgs = new Dictionary<string, EditScreensConfig>();
    }
  }
 #endregion

  #region FileDownloadComponent class

    /// <summary>
    /// Offers the current configuration files in a drop-down list whose items show the file type
    /// and whose values hold the file location.
    /// </summary>
    public class FileDownloadComponent
    {
      private Label messageLabel = null;
      private string type = null;
      private DropDownList listCfgFiles = null;

      public FileDownloadComponent(string theType)
      {
        type = theType;
        // Both branches call CreateControls, so every type gets the same controls.
        switch (type)
        {
          case DownloadType.ConfigFile:
            CreateControls();
            break;
          default:
            CreateControls();
            break;
        }
      }

      private void CreateControls()
      {
        string cfgFile;
        // The array order sets the order of the drop-down items.
        string[] cfgArray = new string[] { "Queries", "Reports","EditScreens", "Genie", "Labels", "GenieFieldMaps", "NavbarMenuData","Statistics", "UserData" };

        DataTable dataTable = new DataTable();
        dataTable.Columns.Add("Type", typeof(System.String));
        dataTable.Columns.Add("Location", typeof(System.String));

        foreach (string cfgFileType in cfgArray)
        {
          // A session value takes precedence: for "Queries", Session["QueriesPath"] is read first,
          // and the active config file is used only when that value is null or empty. A type with
          // neither source is left out of the list.
          cfgFile = (string)HttpContext.Current.Session[cfgFileType + "Path"];
          if (string.IsNullOrEmpty(cfgFile))
          {
            cfgFile = Utils.GetActiveConfigFile(cfgFileType);
          }          
          if (!string.IsNullOrEmpty(cfgFile))
          {
            dataTable.Rows.Add(new object[] { cfgFileType, cfgFile });
          }
        }

        listCfgFiles = new DropDownList();
        listCfgFiles.DataSource = dataTable;
        listCfgFiles.DataTextField = "Type";
        listCfgFiles.DataValueField = "Location";
        listCfgFiles.DataBind();

        messageLabel = new Label();
      }

      public DropDownList ListCfgFiles
      {
        get { return listCfgFiles; }    
      }
    
      public Label MessageLabel
      {
        get { return messageLabel; }
      }

      public string Type
      {
        get { return type; }
      }
    }

    /// <summary>
    /// Type names accepted by FileDownloadComponent.
    /// </summary>
    public class DownloadType
    {
      public const string ConfigFile = "ConfigFile";
    }
  #endregion

  #region FileUploadComponent class

  /// <summary>
  /// Holds the controls for one file upload and the target folder resolved for its type.
  /// </summary>
  public class FileUploadComponent
  {
    private HtmlInputFile fileSource = null;
    private Label fileSourceLabel = null;
    private Label messageLabel = null;
    private HyperLink fileLink = null;
    private TextBox fileName = null;
    private CheckBox textExtract = null;
    private string uploadDirectory = null;
    private string importDirectory = null;
    private string type = null;
    private string linkText = null;


    /// <summary>
    /// A missing folder setting (an empty string) throws the localized
    /// "ConfigError_UploadFolderMissing" message naming the key and the app config file. A type not
    /// in the switch leaves uploadDirectory null without throwing.
    /// </summary>
    public FileUploadComponent(string theType)
    {
      type = theType;
      switch (type)
      {
        case UploadType.Document:
          uploadDirectory = GenieAppConfig.Instance.GetValue("DocumentFolder");
          // The import folder is read only for documents; CreateControls uses it to decide whether
          // to offer text extraction.
          importDirectory = GenieAppConfig.Instance.GetValue("ImportFolder");
          if (uploadDirectory == "")
          {
            string msgDocument = ResUtil.GetString("ConfigError_UploadFolderMissing", "DocumentFolder",GenieAppConfig.Instance.AppConfigFile);
            throw new Exception(msgDocument);
          }
          break;
        case UploadType.Image:
          uploadDirectory = GenieAppConfig.Instance.GetValue("ImageFolder");
          if (uploadDirectory == "")
          {
            string msgImage = ResUtil.GetString("ConfigError_UploadFolderMissing", "ImageFolder",GenieAppConfig.Instance.AppConfigFile);
            throw new Exception(msgImage);
          }
          break;
        case UploadType.bookWhereXML:
          uploadDirectory = GenieAppConfig.Instance.GetValue("BookWhereFolder");
          if (uploadDirectory == "")
          {
            string msgTocImage = ResUtil.GetString("ConfigError_UploadFolderMissing", "BookWhereFolder", GenieAppConfig.Instance.AppConfigFile);
            throw new Exception(msgTocImage);
          }
          break;
        case UploadType.ImportFile:
          uploadDirectory = (string)HttpContext.Current.Session["ImportTargetFolder"];
          // The session folder is checked for both null and empty, because the session entry may
          // be absent.
          if (string.IsNullOrEmpty(uploadDirectory))
          {
            string msgImportFolder = ResUtil.GetString("ConfigError_UploadFolderMissing", "UploadFolder element, Folder", GenieAppConfig.Instance.AppConfigFile);
            throw new Exception(msgImportFolder);
          }
          break;
        case UploadType.TocImage:
          uploadDirectory = GenieAppConfig.Instance.GetValue("ToCImageFolder");
          if (uploadDirectory == "")
          {
            string msgTocImage = ResUtil.GetString("ConfigError_UploadFolderMissing", "ToCImageFolder",GenieAppConfig.Instance.AppConfigFile);
            throw new Exception(msgTocImage);
          }
          break;
        case UploadType.ConfigFile:
          // Config files go to this fixed folder name with no configuration lookup.
          uploadDirectory = "MyConfigFiles";
          break;
      }
      
      CreateControls();
    }

    private void CreateControls()
    {
      fileSourceLabel = new Label();

      fileLink = new HyperLink();
      fileLink.Target = "_blank";
      // IDs are built from the type, so an "Image" component gets "lnkImageUpload",
      // "inImageUpload" and "txtImageUpload", and components of different types can share a page.
      fileLink.ID = "lnk" + type + "Upload";

      fileSource = new HtmlInputFile();
      fileSource.ID = "in" + type + "Upload";

      fileName = new TextBox();
      fileName.ID = "txt" + type + "Upload";

      messageLabel = new Label();

      // The checkbox is created only for Document uploads whose import folder is not the empty
      // string.
      if (type == UploadType.Document && importDirectory != "")
      {
        textExtract = new CheckBox();
      }
    }

    public HtmlInputFile FileSource
    {
      get { return fileSource; }
    }

    public Label FileSourceLabel
    {
      get { return fileSourceLabel; }
    }

    public HyperLink FileLink
    {
      get { return fileLink; }
    }

    public TextBox FileName
    {
      get { return fileName; }
    }

    public Label MessageLabel
    {
      get { return messageLabel; }
    }

    /// <summary>
    /// Null unless the extraction checkbox was created, so callers must check before using it.
    /// </summary>
    public CheckBox ExtractOption
    {
      get { return textExtract; }
    }

    public string Type
    {
      get { return type; }
    }

    public string UploadDirectory
    {
      get { return uploadDirectory; }
    }

    public string ImportDirectory
    {
      get { return importDirectory; }
    }

    /// <summary>
    /// Holds only what callers assign; nothing in this class sets it.
    /// </summary>
    public string LinkText
    {
      get { return linkText; }
      set { linkText = value; }
    }
  }

  /// <summary>
  /// Type names compared by the constructor's switch and embedded in control IDs; TocImage's value
  /// is spelled "ToCImage", so its IDs use that spelling.
  /// </summary>
  public class UploadType
  {
    public const string Document = "Document";
    public const string Image = "Image";
    public const string TocImage = "ToCImage";
    public const string bookWhereXML = "BookWhereFile";
    public const string ImportFile = "ImportFile";
    public const string ConfigFile = "ConfigFile";
  }
  #endregion
}
