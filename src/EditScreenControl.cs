/*
 * Builds an ASP.NET edit form at runtime from an EditScreenInfo configuration and passes its
 * button and link commands on to the hosting page as events. The host calls SetScreenData, which
 * clears and rebuilds the whole control tree in a fixed order: logo, title, breadcrumbs, toolbar,
 * the edit section in table or tab layout with an optional side tip, and then the required-field
 * validators. While building, every control a caller may need later is registered in Hashtables
 * keyed by configured names. The public Show, Get and Collect methods read only those tables, so
 * they find nothing until SetScreenData has run. Inside a section, %% marker fields open and close
 * tables, rows and nested tables through a layout cursor kept in instance fields. Each private
 * command handler raises its public event only when a subscriber exists; hiding and showing
 * sections and selecting a tab fall back to built-in behaviour when nobody subscribes.
 */
namespace Evdanix.Genie
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using System.Drawing;
	using Evdanix.Genie;
	using Evdanix.Genie.Components;
	using Evdanix.Genie.Utilities;
	using ComponentArt.Web.UI;
	using Evdanix.Genie.GenieUserControl;
	using System.Xml.Linq;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web.Services;
	using System.Web.Services.Protocols;

	/// <summary>
	///	EditScreenControl declaration
	/// </summary>
	public class EditScreenControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// Name of the textbase the screen edits. It selects the screen configuration, the grid
		/// that gets added, the Opener parameter of item popups and the upload rules. SetScreenData
		/// replaces it only when given a non-null value, so passing null keeps the previous one.
		/// </summary>
		private string currentTextbaseName = "";
		/// <summary>
		/// Key into EditScreensConfig, used by both CreateControls and the existence check in
		/// Page_Load. As with the textbase name, a null passed to SetScreenData keeps the old
		/// value.
		/// </summary>
		private string currentScreenName = "";
		/// <summary>
		/// An empty string means add mode, so CreateTitle uses TitleForAdd. Any other value, null
		/// included, selects TitleForEdit. The value is also put into the item, overdue and routing
		/// popup URLs.
		/// </summary>
		private string currentRecordID = "";
		/// <summary>
		/// Read only while the toolbar buttons are built, so changing it after SetScreenData has no
		/// effect until the next rebuild. False leaves the delete button disabled, with no handler
		/// and no confirm prompt.
		/// </summary>
		private bool canDelete = false;
		/// <summary>
		/// Follows the same build-time rule as canDelete, but for the duplicate button.
		/// </summary>
		private bool canDuplicate = false;
		/// <summary>
		/// Assigned only by CreateToolbar, and UpdateMessage writes into it. A screen without a
		/// toolbar, or whose toolbar has neither a title nor buttons, leaves it unassigned.
		/// </summary>
		private Label theUpdateLabel = null;
		/// <summary>
		/// Outer table of the breadcrumb strip, kept so that ShowBreadCrumbSection can hide the
		/// strip as a whole.
		/// </summary>
		private Table breadCrumbContainer = null;
		private OrderItemGrid ordItemGrid = null;
		private ItemsGrid itemsGrid = null;
		private ReservesGrid reservesGrid = null;
		/// <summary>
		/// Layout cursor for LoadFieldElement: the table, row and cell that the next field or
		/// marker builds on. Null means not open yet, and the content cases create any missing
		/// level on demand. These values carry over from one element to the next and from one
		/// section to the next; only CreateControls and the %%StartTable and %%EndTable markers
		/// reset all six.
		/// </summary>
		private Table currentTable = null;
		private TableRow currentRow = null;
		private TableCell currentCell = null;
		/// <summary>
		/// Second-level cursor for a table nested inside a cell of currentRow by %%StartSubTable.
		/// While subRow is non-null, content goes into new cells of subRow instead of currentRow.
		/// </summary>
		private Table subTable = null;
		private TableRow subRow = null;
		private TableCell subCell = null;
		/// <summary>
		/// Label holding the screen title, rewritten by SetScreenTitle. CreateControls does not
		/// reset it, so after a rebuild with an empty title it still refers to a label from an
		/// earlier build.
		/// </summary>
		private Label titleLabel = null;
		/// <summary>
		/// A new instance is created in CreateBreadCrumbControl on every rebuild, so hosts should
		/// read it only after SetScreenData.
		/// </summary>
		public BreadCrumbs BreadCrumbControl;

		/// <summary>
		/// Maps EditField.UserName to its EditFieldInterface. Hashtable.Add throws on a repeated
		/// UserName. Enumeration order is unspecified, so the code that iterates it (validators,
		/// ValidateRequiredFields, CollectCurrentValues) does not follow screen order.
		/// </summary>
		private System.Collections.Hashtable fieldCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Holds the same EditFieldInterface objects as fieldCollection, but in creation order.
		/// multiPage1_PageSelected relies on that order to focus the first field of a tab.
		/// </summary>
		private System.Collections.ArrayList fieldList = new System.Collections.ArrayList();
		/// <summary>
		/// Sub-section title tables, keyed by the lowercased section name. ShowSection and the
		/// other section lookups index this table directly, so callers must pass lowercase names.
		/// Only table-layout sub-sections are registered; tab pages are not.
		/// </summary>
		private System.Collections.Hashtable sectionTitleContainers = new System.Collections.Hashtable();
		/// <summary>
		/// Sub-section body panels, keyed like the title tables by the lowercased section name.
		/// ShowSectionBody and SectionVisible read only this table.
		/// </summary>
		private System.Collections.Hashtable sectionBodyContainers = new System.Collections.Hashtable();
		/// <summary>
		/// Toolbar buttons and ActionButton elements share this table, keyed by the configured Name
		/// in its original case. A name used twice makes Hashtable.Add throw during the build.
		/// </summary>
		private System.Collections.Hashtable buttonCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Link buttons keyed by their control ID: the hide_ and show_ pairs of collapsible
		/// sections, plus the fixed IDs that CreateLinkButton assigns.
		/// </summary>
		private System.Collections.Hashtable linkButtonCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Browse links under "lnk" plus AppName, and the predefined hyperlinks under their fixed
		/// IDs, for ShowHyperLink and GetHyperLink.
		/// </summary>
		private System.Collections.Hashtable hyperLinkCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Only the %%ItemsFeedback and %%BorrowerInfo labels are stored here, under
		/// "itemsfeedback" and "borrowerinfo".
		/// </summary>
		private System.Collections.Hashtable labelCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Text boxes of the %% special boxes, keyed by "txt" plus the lowercased tag without its
		/// %% prefix. For example, %%StartVolume gives "txtstartvolume".
		/// </summary>
		private System.Collections.Hashtable specialBoxCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Matching captions of the special boxes, keyed the same way with "lbl", for example
		/// "lblstartvolume".
		/// </summary>
		private System.Collections.Hashtable specialLabelCollection = new System.Collections.Hashtable();
		/// <summary>
		/// Result of the configuration lookup in CreateControls. When it is null the screen is
		/// unknown, and nothing past the reset step is built.
		/// </summary>
		private EditScreenInfo screenInfo = null;
		/// <summary>
		/// Created by the first tab section and shared by all later ones. CreateControls sets both
		/// this and the MultiPage back to null, so a rebuild starts new ones.
		/// </summary>
		private TabStrip tabStrip1;
		private MultiPage multiPage1;
		/// <summary>
		/// One instance per upload kind, made on first use and kept for the life of this control.
		/// CreateControls does not clear these three, so a rebuild reuses the same components.
		/// </summary>
		private FileUploadComponent bookwhereUpload;
		private FileUploadComponent importUpload;
		private FileUploadComponent configUpload;
		/// <summary>
		/// Replaced by a new component each time an image or document upload element is laid out.
		/// SetupFileUploadControls and the ImageUpload and DocumentUpload properties read whichever
		/// was made last.
		/// </summary>
		private TocImageUpload imageUpload;
		private TocImageUpload documentUpload;
		/// <summary>
		///    OnAddSaveButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnAddSaveButtonClick;

		/// <summary>
		///    OnSaveAllButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnSaveAllButtonClick;

		/// <summary>
		///    OnNewButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnNewButtonClick;

		/// <summary>
		///    OnDeleteButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnDeleteButtonClick;

		/// <summary>
		///    OnNextRecordButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnNextRecordButtonClick;

		/// <summary>
		///    OnPrevRecordButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnPrevRecordButtonClick;

		/// <summary>
		///    OnHideSectionButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnHideSectionButtonClick;

		/// <summary>
		///    OnShowSectionButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnShowSectionButtonClick;

		/// <summary>
		///    OnNewItemButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnNewItemButtonClick;

		/// <summary>
		///    OnAddItemButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnAddItemButtonClick;

		/// <summary>
		///    OnUpdateItemButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnUpdateItemButtonClick;

		/// <summary>
		///    OnDeleteItemButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnDeleteItemButtonClick;

		/// <summary>
		///    OnMarkReceivedButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnMarkReceivedButtonClick;

		/// <summary>
		///    OnCreateCatalogButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCreateCatalogButtonClick;

		/// <summary>
		///    OnItemRecordButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnItemRecordButtonClick;

		/// <summary>
		///    OnDownloadButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnDownloadButtonClick;

		/// <summary>
		///    OnCheckForSerials (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCheckForSerials;

		/// <summary>
		///    OnCreateSerial (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCreateSerial;

		/// <summary>
		///    OnCheckIn (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCheckIn;

		/// <summary>
		///    OnCheckOut (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCheckOut;

		/// <summary>
		///    OnReset (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnReset;

		/// <summary>
		///    OnViewItems (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnViewItems;

		/// <summary>
		///    OnViewBorrower (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnViewBorrower;

		/// <summary>
		///    OnViewReserves (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnViewReserves;

		/// <summary>
		///    OnRememberMe (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnRememberMe;

		/// <summary>
		///    OnCreateItemForIssue (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCreateItemForIssue;

		/// <summary>
		///    OnCheckinSerial (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCheckinSerial;

		/// <summary>
		///    OnSkipMissingSerial (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnSkipMissingSerial;

		/// <summary>
		///    OnClearRouteDate (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnClearRouteDate;

		/// <summary>
		///    OnGenerateDates (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnGenerateDates;

		/// <summary>
		///    OnCreateItems (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnCreateItems;

		/// <summary>
		///    OnDuplicateButtonClick (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnDuplicateButtonClick;

		/// <summary>
		///    OnRemoveImage (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnRemoveImage;

		/// <summary>
		///    OnSetup (CommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.CommandEventHandler OnSetup;

		/// <summary>
		///    onItemGridCommand (DataGridCommandEventHandler)
		/// </summary>
		public event System.Web.UI.WebControls.DataGridCommandEventHandler onItemGridCommand;

		/// <summary>
		///    OnPageSelected (PageSelectedEventHandler)
		/// </summary>
		public event ComponentArt.Web.UI.MultiPage.PageSelectedEventHandler onPageSelected;

		/// <summary>
		/// Union of the field names that embedded GenieUserControls ask to share. CreateUserControl
		/// builds it up without duplicates, and it stays null until some control asks.
		/// </summary>
		public List<string> FieldsToShare { get; set; }
		/// <summary>
		/// Handed by reference to each sharing user control at the moment that control is built
		/// inside SetScreenData. A host must therefore set it before calling SetScreenData for the
		/// controls to receive it.
		/// </summary>
		public Dictionary<string, string> SharedFields { get; set; }
		/// <summary>
		/// Name/value pairs merged from user controls. When two controls give the same key, the
		/// value from the first one is kept.
		/// </summary>
		public Dictionary<string, string> XmlFieldsToShare { get; set; }
		/// <summary>
		/// Passed to user controls in the same way as SharedFields, at build time, so it too must
		/// be set before SetScreenData.
		/// </summary>
		public Dictionary<string, XElement> SharedXmlFields { get; set; }

		/// <summary>
		///		Page_Load event handler implementation.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Hidden instances skip the configuration check entirely.
			if (!this.Visible) {
				return;
			}
			// Runs on every load. An unknown screen writes a formatted error straight into the
			// HTTP response instead of throwing. Any control tree already built by SetScreenData
			// is left untouched.
			if (!Evdanix.Genie.Utilities.EditScreensConfig.Instance.IsEditScreenExist(currentScreenName)) {
				// Get Error Text
				string errorText = Evdanix.Genie.Utilities.ResUtil.GetString("ConfigError_ESNotFound",
					new object[] {currentScreenName,Evdanix.Genie.Utilities.EditScreensConfig.Instance.EditScreensConfigFile});
				System.Web.HttpContext.Current.Response.Write(Evdanix.Genie.Utilities.Utils.FormatErrorDisplay(errorText));
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to the Load event. This has to happen during Init
		/// so that the handler is subscribed before the Load phase starts.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Configures the client-side tab strip for tab layout. The looks added below are referred
		/// to by their LookId strings from the Default*ItemLookId properties, so renaming a look
		/// means renaming both places.
		/// </summary>
		private void CreateTabStrip(EditSection editSection)
		{
			this.tabStrip1 = new ComponentArt.Web.UI.TabStrip();
			this.tabStrip1.CssClass = "TopGroup";
			this.tabStrip1.DefaultItemLookId = "DefaultTabLook";
			this.tabStrip1.DefaultSelectedItemLookId = "SelectedTabLook";
			this.tabStrip1.DefaultDisabledItemLookId = "DisabledTabLook";
			this.tabStrip1.DefaultGroupTabSpacing = Unit.Pixel(1);
			this.tabStrip1.ImagesBaseUrl = "images/";
			// Ties the strip to the MultiPage by ID. CreateMultiPageObject gives the MultiPage
			// exactly "MultiPage1", so the two strings must stay equal.
			this.tabStrip1.MultiPageId = "MultiPage1";
			this.tabStrip1.ScrollingEnabled = false;
			// A width unit of "%" means percent. Any other unit string, including an empty one, is
			// taken as pixels.
			if (editSection.WidthUnit == "%")
			{
				tabStrip1.Width = Unit.Percentage(editSection.Width);
			}
			else
			{
				tabStrip1.Width = Unit.Pixel(editSection.Width);
			}	
			
			ComponentArt.Web.UI.ItemLook look1 = new ComponentArt.Web.UI.ItemLook();
			look1.LookId = "DefaultTabLook";
			look1.CssClass = "DefaultTab";
			look1.HoverCssClass = "DefaultTabHover";
			look1.LabelPaddingLeft = Unit.Pixel(10);
			look1.LabelPaddingRight = Unit.Pixel(10);
			look1.LabelPaddingTop = Unit.Pixel(5);
			look1.LabelPaddingBottom = Unit.Pixel(4);
			look1.LeftIconUrl = "tab_left_icon.gif";
			look1.RightIconUrl = "tab_right_icon.gif";
			look1.HoverLeftIconUrl = "hover_tab_left_icon.gif";
			look1.HoverRightIconUrl = "hover_tab_right_icon.gif";
			look1.LeftIconWidth = Unit.Pixel(3);
			look1.LeftIconHeight = Unit.Pixel(21);
			look1.RightIconWidth = Unit.Pixel(3);
			look1.RightIconHeight = Unit.Pixel(21);
			this.tabStrip1.ItemLooks.Add(look1);

			ComponentArt.Web.UI.ItemLook look2 = new ComponentArt.Web.UI.ItemLook();
			look2.LookId = "SelectedTabLook";
			look2.CssClass = "SelectedTab";
			look2.HoverCssClass = "DefaultTabHover";
			look2.LabelPaddingLeft = Unit.Pixel(10);
			look2.LabelPaddingRight = Unit.Pixel(10);
			look2.LabelPaddingTop = Unit.Pixel(4);
			look2.LabelPaddingBottom = Unit.Pixel(4);
			look2.LeftIconUrl = "selected_tab_left_icon.gif";
			look2.RightIconUrl = "selected_tab_right_icon.gif";
			look2.HoverLeftIconUrl = "hover_tab_left_icon.gif";
			look2.HoverRightIconUrl = "hover_tab_right_icon.gif";
			look2.LeftIconWidth = Unit.Pixel(3);
			look2.LeftIconHeight = Unit.Pixel(21);
			look2.RightIconWidth = Unit.Pixel(3);
			look2.RightIconHeight = Unit.Pixel(21);
			this.tabStrip1.ItemLooks.Add(look2);		

			// Tab clicks do not post back from the strip itself. The MultiPage has AutoPostBack
			// on, and its PageSelected event is what reaches the server.
			this.tabStrip1.EnableViewState = false; 
			this.tabStrip1.AutoPostBackOnSelect = false;
		}

		/// <summary>
		/// Builds the page container that the tab strip switches between. Each tab section later
		/// adds one PageView to it.
		/// </summary>
		private void CreateMultiPageObject(EditSection editSection)
		{
			this.multiPage1 = new MultiPage();
			multiPage1.ID = "MultiPage1";
			multiPage1.CssClass = "MultiPage";
			multiPage1.AutoPostBack = true;
			multiPage1.Attributes.Add("selectedindexchange","ClosePopup()");

			if (editSection.WidthUnit == "%")
			{
				multiPage1.Width = Unit.Percentage(editSection.Width);
			}
			else
			{
				multiPage1.Width = Unit.Pixel(editSection.Width);
			}
			// A page change posts back and arrives at multiPage1_PageSelected. That handler either
			// raises onPageSelected or focuses the first field of the chosen tab.
			multiPage1.PageSelected+= new ComponentArt.Web.UI.MultiPage.PageSelectedEventHandler(multiPage1_PageSelected);
		}
		
		/// <summary>
		/// Rebuilds the whole control tree from scratch. Everything registered for lookups is
		/// cleared first, so a second call does not collide on Hashtable.Add keys. Some fields are
		/// not reset here: the three file upload components, the grids, the title label and the
		/// update label. They keep their earlier objects until the new build replaces them.
		/// </summary>
		private void CreateControls()
		{
			this.Controls.Clear();
			fieldCollection.Clear();
			fieldList.Clear();
			sectionTitleContainers.Clear();
			sectionBodyContainers.Clear();
			buttonCollection.Clear();
			linkButtonCollection.Clear();
			hyperLinkCollection.Clear();
			labelCollection.Clear();
			specialBoxCollection.Clear();
			specialLabelCollection.Clear();
			this.tabStrip1 = null;
			this.multiPage1 = null;
			this.currentTable = null;
			this.currentRow = null;
			this.currentCell = null;
			this.subTable = null;
			this.subRow = null;
			this.subCell = null;
			// The lookup uses both the screen name and the textbase name. A null result skips the
			// entire build, leaving the control empty apart from the cleared collections.
			screenInfo = Evdanix.Genie.Utilities.EditScreensConfig.Instance.GetEditScreenInfo(currentScreenName, currentTextbaseName);
			 
			if (screenInfo != null)
			{
				CreateLogo();
				CreateTitle();
				CreateBreadCrumbControl();
				
				// Any location other than "bottom", compared case-insensitively, puts the toolbar
				// above the edit section. The toolbar is therefore built either here, before the
				// fields, or at the very end.
				if ((screenInfo.ToolBar != null) && (screenInfo.ToolBar.Location.ToLower() != "bottom"))
				{
					CreateToolbar();
				}

				// Without a tip, the section goes straight into this control. With a tip, a
				// single-row table holds the section, a 6-pixel gap cell and the tip cell side by
				// side.
				if (screenInfo.TipInfo == null)
				{
					LoadEditSection(this);
				}
				else
				{
					Table mainSection = new Table();
					mainSection.CellPadding = 0;
					mainSection.CellSpacing = 0;
					this.Controls.Add(mainSection);

					TableRow mainRow = new TableRow();
					TableCell mainCell = new TableCell();
					mainSection.Rows.Add(mainRow);
					mainRow.Cells.Add(mainCell);
					mainCell.VerticalAlign = VerticalAlign.Top;
					// LoadEditSection puts the table layout inside mainCell. The tab layout panel
					// and its grids are added to this control itself instead.
					this.LoadEditSection(mainCell);

					TableCell spaceCell = new TableCell();
					spaceCell.Width = Unit.Pixel(6);
					mainRow.Cells.Add(spaceCell);

					mainCell = new TableCell();
					if (screenInfo.TipInfo.WidthUnit == "%")
					{
						mainCell.Width = Unit.Percentage(screenInfo.TipInfo.Width);
					}
					else
					{
						mainCell.Width =  Unit.Pixel(screenInfo.TipInfo.Width);
					}
					mainCell.VerticalAlign = VerticalAlign.Top;
					// LoadScreenTip draws nothing for a TipLocation of "left", but the cell still
					// takes its configured width.
					LoadScreenTip(screenInfo.TipInfo, mainCell);
					mainRow.Cells.Add(mainCell);
				}
				// Must come after the edit section, because the validators are made from
				// fieldCollection, which is filled only while fields are laid out.
				CreateValidationControl();
				if ((screenInfo.ToolBar != null) && (screenInfo.ToolBar.Location.ToLower() == "bottom"))
				{
					CreateToolbar();
				}
			}
		}

		/// <summary>
		/// Shows the logo only to the "public" role, compared case-insensitively, and only when
		/// ShowPowerBy is on. The image is created first and simply not added when it is not
		/// visible.
		/// </summary>
		private void CreateLogo()
		{
			if (Keys.GetCurrentRole().ToLower() != "public") return;

			System.Web.UI.WebControls.Image myLogo = new System.Web.UI.WebControls.Image();
			// The path is the application root plus the configured logo source, so the setting is
			// read as relative to the application.
			myLogo.ImageUrl = Request.ApplicationPath + "/" + GenieAppConfig.MyLogoSource;
			myLogo.Visible = GenieAppConfig.ShowPowerBy;
			if (myLogo.Visible) {
				Table myLogoTable = new Table();
				myLogoTable.CellPadding = 0;
				myLogoTable.CellSpacing = 0;
				TableRow myLogoRow = new TableRow();
				TableCell myLogoCell = new TableCell();
				myLogoCell.Controls.Add(myLogo);
				myLogoRow.Cells.Add(myLogoCell);
				myLogoTable.Rows.Add(myLogoRow);
				this.Controls.Add(myLogoTable);
			}
		}

		/// <summary>
		/// Chooses the add or edit title from currentRecordID: an empty ID gives TitleForAdd, while
		/// a record ID such as "42" gives TitleForEdit. An empty title builds nothing, and
		/// titleLabel then keeps whatever label an earlier build left.
		/// </summary>
		private void CreateTitle()
		{
			string screenTitle;
			if (currentRecordID == "")
			{
				screenTitle = screenInfo.TitleForAdd;
			}
			else
			{
				screenTitle = screenInfo.TitleForEdit;

			}
			if (screenTitle == "")
			{
				return;
			}

			if (screenTitle.Length > 0)
			{
				Table titleTable = new Table();
				TableRow titleRow = new TableRow();
				TableCell titleCell = new TableCell();
				titleTable.Rows.Add(titleRow);
				titleRow.Cells.Add(titleCell);
				// Only "px" means pixels here. Every other unit, including an empty one, becomes a
				// percentage, which is the opposite default to the edit section's "%" check.
				if (screenInfo.TitleWidthUnit == "px")
				{
					titleTable.Width = Unit.Pixel(screenInfo.TitleWidth);
				} else
				{
					titleTable.Width = Unit.Percentage(screenInfo.TitleWidth);
				}
				titleTable.CellSpacing = 0;
				titleTable.CellPadding = 0;
				if (screenInfo.TitleCss.Length > 0)
				{
					titleCell.CssClass = screenInfo.TitleCss;
				} 
				titleLabel = new Label();
				// Prefixes the heading from AppConfig. SetScreenTitle uses the same prefix when it
				// swaps titles later.
				titleLabel.Text = Global.AppConfig.GenieHeading(true) + screenTitle;
				titleCell.Controls.Add(titleLabel);
				// The second row is an 8-pixel spacer below the title.
				titleRow = new TableRow();
				titleCell = new TableCell();
				titleTable.Rows.Add(titleRow);
				titleRow.Cells.Add(titleCell);
				titleCell.Height = Unit.Pixel(8);
				this.Controls.Add(titleTable);
			}
		}

		/// <summary>
		/// Draws the toolbar box: a bordered outer table, a header row with a bullet and the title,
		/// and a 40-pixel button row. The button row is split into three cells: the buttons, an
		/// information icon, and the update area holding the message label and the validation
		/// summary.
		/// </summary>
		private void CreateToolbar()
		{
			ToolbarInfo toolBar = screenInfo.ToolBar;
			if (toolBar == null)
				return;

			// Nothing is drawn when there is neither a title nor a button. theUpdateLabel then
			// stays unassigned, and UpdateMessage has no label to write to.
			if ((toolBar.Title == "") && ((toolBar.ButtonList == null) || (toolBar.ButtonList.Count == 0)))
				return;
			
			Table outsideTable = new Table();
			this.Controls.Add(outsideTable);
			if (toolBar.WidthUnit == "px")
			{
				outsideTable.Width = Unit.Pixel(toolBar.Width);
			} else
			{
				outsideTable.Width = Unit.Percentage(toolBar.Width);
			}
			outsideTable.BorderWidth = 1;
			outsideTable.CellSpacing = 0;
			outsideTable.CellPadding = 0;
			outsideTable.CssClass = toolBar.BorderCss;
			TableRow outsideRow = new TableRow();
			TableCell outsideCell = new TableCell();
			outsideTable.Rows.Add(outsideRow);
			outsideRow.Cells.Add(outsideCell);
			
			// inside border table
			Table insideBorderTable = new Table();
			outsideCell.Controls.Add(insideBorderTable);
			insideBorderTable.Width = Unit.Percentage(100);
			insideBorderTable.CellSpacing = 0;
			insideBorderTable.CellPadding = 0;

			TableRow insideBorderRow = new TableRow();
			TableCell insideBorderCell = new TableCell();
			insideBorderTable.Rows.Add(insideBorderRow);
			insideBorderRow.Cells.Add(insideBorderCell);

			// title table
			Table titleTable = new Table();
			insideBorderCell.Controls.Add(titleTable);
			titleTable.Width = Unit.Percentage(100);
			titleTable.CellSpacing = 0;
			titleTable.CellPadding = 5;
			titleTable.BorderWidth = 0;
			TableRow titleRow = new TableRow();
			TableCell titleCell = new TableCell();
			titleTable.Rows.Add(titleRow);
			titleRow.Cells.Add(titleCell);
			titleCell.CssClass = toolBar.HeaderCss;
			HtmlImage titleImage = new HtmlImage();
			titleImage.Src = "../images/bullet.gif";
			titleImage.Width = 6;
			titleImage.Attributes.Add("alt","");
			titleCell.Controls.Add(titleImage);

			Label titleLabel = new Label();
			titleLabel.Text = " " + toolBar.Title;
			titleCell.Controls.Add(titleLabel);

			// Button row
			TableRow buttonRow = new TableRow();
			TableCell buttonCell = new TableCell();
			titleTable.Rows.Add(buttonRow);
			buttonRow.Cells.Add(buttonCell);
			buttonCell.CssClass = toolBar.BodyCss;
			buttonCell.Height = Unit.Pixel(40);
			
			// Button Table
			Table buttonTable = new Table();
			buttonCell.Controls.Add(buttonTable);
			buttonTable.CellPadding = 0;
			buttonTable.CellSpacing = 0;
			buttonTable.Width = Unit.Percentage(100);
			buttonTable.BorderWidth = Unit.Pixel(0);

			TableRow breadCrumbRow = new TableRow();
			buttonTable.Rows.Add(breadCrumbRow);
			TableCell buttonSplitCell = new TableCell();
			buttonSplitCell.CssClass = toolBar.VSeparator;
			if (toolBar.ButtonCellWidthUnit == "px")
			{
				buttonSplitCell.Width = Unit.Pixel(toolBar.ButtonCellWidth);
			} else
			{
				buttonSplitCell.Width = Unit.Percentage(toolBar.ButtonCellWidth);
			}
			buttonSplitCell.VerticalAlign = VerticalAlign.Middle;
			breadCrumbRow.Cells.Add(buttonSplitCell);
			
			// Buttons go into the first cell, with one nested table per button row.
			CreateToolBarButtons(toolBar, buttonSplitCell);

			// spacer
			TableCell spaceCell = new TableCell();
			breadCrumbRow.Cells.Add(spaceCell);
			spaceCell.CssClass = toolBar.InfoImageCss;
			HtmlImage infoImage = new HtmlImage();
			infoImage.Src = "../images/alert_Information.gif";
			infoImage.Height = 24;
			infoImage.Width = 24;
			infoImage.Align = "middle";
			infoImage.Alt = "Information:";
			spaceCell.Controls.Add(infoImage);

			TableCell updateCell = new TableCell();
			updateCell.VerticalAlign = VerticalAlign.Middle;
			breadCrumbRow.Cells.Add(updateCell);
			// The fixed IDs "UpdatePanel" and "UpdateLabel" give the message area stable control
			// IDs.
			Panel updatePanel = new Panel();
			updatePanel.ID = "UpdatePanel";
			updateCell.Controls.Add(updatePanel);

			Label label = new Label();
			label.ID = "UpdateLabel";
			label.CssClass = toolBar.UpdateLabelCss;
			label.Text = ResUtil.GetString("UpdateMsg_Placeholder"); //"[system updated message area]";
			updatePanel.Controls.Add(label);
			// This is the only place the message label reference is stored, and UpdateMessage
			// depends on it.
			this.theUpdateLabel = label;

			// Every RequiredFieldValidator made in CreateValidationControl uses Display None.
			// Their messages therefore appear only in this summary, shown as a list.
			ValidationSummary validationSummary = new ValidationSummary();
			validationSummary.ID = "validation";
			validationSummary.CssClass = "edit_error";
			validationSummary.DisplayMode = ValidationSummaryDisplayMode.List;
			updateCell.Controls.Add(validationSummary);

			// Spacer
			HtmlGenericControl divControl2 = new HtmlGenericControl("div");
			divControl2.Attributes.Add("Height","8");
			this.Controls.Add(divControl2);
			divControl2.InnerHtml = "&nbsp;";
		}
		
		/// <summary>
		/// Wraps the breadcrumb control in a one-cell table. The table is sized by the title width
		/// settings, "px" as pixels and anything else as percent, and is kept for
		/// ShowBreadCrumbSection. Each rebuild replaces BreadCrumbControl with a new BreadCrumbs
		/// instance.
		/// </summary>
		private void CreateBreadCrumbControl()
		{
			Table tableContainer = new Table();
			tableContainer.CellSpacing = 0;
			tableContainer.CellPadding = 0;
			if (screenInfo.TitleWidthUnit == "px")
			{
				tableContainer.Width = Unit.Pixel(screenInfo.TitleWidth);
			} else
			{
				tableContainer.Width = Unit.Percentage(screenInfo.TitleWidth);
			}

			TableRow row = new TableRow();
			TableCell cell = new TableCell();
			this.Controls.Add(tableContainer);
			breadCrumbContainer = tableContainer;
			tableContainer.Rows.Add(row);
			row.Cells.Add(cell);
			cell.CssClass = screenInfo.BreadCrumbCss;
			this.BreadCrumbControl = new BreadCrumbs();
			cell.Controls.Add(this.BreadCrumbControl);
			cell.VerticalAlign = VerticalAlign.Top;
		}

		/// <summary>
		/// Lays out the toolbar buttons in configured order. A new inner table starts at the first
		/// button and at every button marked NewRow, and each button sits in its own cell of that
		/// table's single row. A button's Name serves as both control ID and CommandName, and the
		/// lowercased name picks the handler. A name that matches no case gets a button with no
		/// handler.
		/// </summary>
		private void CreateToolBarButtons(ToolbarInfo toolBar, TableCell buttonCell)
		{
			// Placeholder only. The first button always opens a table, which replaces this row
			// before it is used.
			TableRow spaceRow = new TableRow();
			// create ToolBar buttons set 1
			if (toolBar.HasButton())
			{
				
				// create buttons
				int i = 0;
				foreach (ActionButton button in toolBar.ButtonList)
				{
					if (i == 0 || button.NewRow)
					{
						Table buttonTable = new Table();
						buttonCell.Controls.Add(buttonTable);
						buttonTable.CellPadding = 1;
						// First set of buttons table
						buttonTable.CellSpacing = 0;
						buttonTable.BorderWidth = 0;
						// Button set 1
						spaceRow = new TableRow();
						buttonTable.Controls.Add(spaceRow);
					}
					i++;

					Button objButton = new Button();
					// Keyed by the original-case Name, while the switch below compares lowercase.
					// EnableButton and the other lookups must therefore use the configured case.
					buttonCollection.Add(button.Name, objButton);
					objButton.CssClass = button.ButtonCss;
					objButton.ID=button.Name;
					objButton.Text=button.Text;
					objButton.CommandName=button.Name;
					TableCell theCell = new TableCell();
					spaceRow.Controls.Add(theCell);
					theCell.Controls.Add(objButton);

					// Buttons with CausesValidation false post back without running the
					// required-field validators. This lets new, duplicate, delete, record
					// navigation and reset work on incomplete forms, while add, save and the rest
					// still validate.
					switch (objButton.ID.ToLower())
					{
						case "add":
							objButton.Command += new CommandEventHandler(this.AddSave_Command);
							break;
						case "save":
							objButton.Command += new CommandEventHandler(this.AddSave_Command);
							break;
						case "saveall":
							objButton.Command += new CommandEventHandler(this.SaveAll_Command);
							break;
						case "new":
							objButton.Command += new CommandEventHandler(this.New_Command);
							objButton.CausesValidation = false;
							break;
						case "duplicate":
							// don't allow duplicate until record has been saved
							if (!canDuplicate)
								objButton.Enabled = false;
							else
								objButton.Command += new CommandEventHandler(this.Duplicate_Command);
							objButton.CausesValidation = false;
							break;
						case "delete":
							// Without delete rights the button is shown disabled. With them, the
							// onclick confirm returns false when the user cancels, which stops the
							// postback, so Delete_Command never runs.
							if (!canDelete)
							{
								objButton.Enabled = false;
							}
							else
							{
								objButton.Command += new CommandEventHandler(this.Delete_Command);
								string confirm = "var yesno = confirm(\"" + ResUtil.GetString("ConfirmMsg_DeleteRecord") + "\");if (yesno == true){return true;} else {return false;}";
								objButton.Attributes.Add("onclick", confirm);
							}
							objButton.CausesValidation = false;
							break;
						case "nextrecord":
							objButton.Command += new CommandEventHandler(this.NextRecord_Command);
							objButton.CausesValidation = false;
							break;
						case "prevrecord":
							objButton.Command += new CommandEventHandler(this.PrevRecord_Command);
							objButton.CausesValidation = false;
							break;
						case "checkin":
							objButton.Command += new CommandEventHandler(this.CheckIn_Command);
							break;
						case "checkout":
							objButton.Command += new CommandEventHandler(this.CheckOut_Command);
							break;
						case "reset":
							objButton.Command += new CommandEventHandler(this.Reset_Command);
							objButton.CausesValidation = false;
							break;
						// Opens the items editor in a client window and returns false, so no
						// postback happens. The Opener parameter tells the popup which screen
						// opened it; it is left out for textbases other than catalog and serial.
						case "edititem":
							string targetUrl = "NewWindow('items_edit.aspx?CatalogID=" + currentRecordID;
							if (currentTextbaseName == CatalogTextbase.TextbaseName)
							{
								targetUrl += "&Opener=CatalogEdit";
							}
							else if (currentTextbaseName == SerialTextbase.TextbaseName)
							{
								targetUrl += "&Opener=SerialEdit";
							}
							targetUrl += "','','760','800','center','front');return false;";
							objButton.Attributes.Add("onclick", targetUrl);
							objButton.CausesValidation = false;
							break;
						// Uses the same client-only popup pattern as edititem, aimed at the item
						// generation page, with its own window height.
						case "generateitems":
							targetUrl = "NewWindow('items_generate.aspx?CatalogID=" + currentRecordID;
							if (currentTextbaseName == CatalogTextbase.TextbaseName)
							{
								targetUrl += "&Opener=CatalogEdit";
							}
							else if (currentTextbaseName == SerialTextbase.TextbaseName)
							{
								targetUrl += "&Opener=SerialEdit";
							}
							targetUrl += "','','760','700','center','front');return false;";
							objButton.Attributes.Add("onclick", targetUrl);
							objButton.CausesValidation = false;
							break;
						case "generatedates":
							objButton.Command += new CommandEventHandler(this.GenerateDates_Command);
							break;
						case "createitems":
							objButton.Command += new CommandEventHandler(this.CreateItems_Command);
							break;
						case "setup":
							objButton.Command += new CommandEventHandler(this.Setup_Command);
							break;
						case "download":
							objButton.Command += new CommandEventHandler(this.Download_Command);
							break;
					}	
				}
			}
			
			
		}
		
		/// <summary>
		/// Builds the main edit section in one of two layouts. "table" draws a bordered box with a
		/// header and a body cell that receives all elements. Any other type builds a tab strip in
		/// which each sub-section becomes a tab. After the elements, at most one grid is added,
		/// checked in this order: the order item grid for the order textbase, the items grid for
		/// the "items_edit" screen, or the reserves grid for the reserve textbase.
		/// </summary>
		private void LoadEditSection(Control container)
		{
			EditSection editSectionData = screenInfo.EditControls;
			if (editSectionData == null)
				return;
			
			if (editSectionData.EditSectionType == "table")
			{
				Table editSectionOuterTable = new Table();
				editSectionOuterTable.CssClass = screenInfo.EditControls.BorderCss;
				Table editSectionTable = editSectionOuterTable;
				TableRow rowContainer = new TableRow();
				TableCell cellContainer = new TableCell();
				container.Controls.Add(editSectionTable);
				rowContainer.Cells.Add(cellContainer);
			
				if (editSectionData.WidthUnit == "%")
				{
					editSectionTable.Width = Unit.Percentage(editSectionData.Width);
				}
				else
				{
					editSectionTable.Width = Unit.Pixel(editSectionData.Width);
				}
				editSectionTable.CellSpacing = 0;
				editSectionTable.CellPadding = 0;
				TableRow row = new TableRow();
				editSectionTable.Rows.Add(row);
				TableCell cell = new TableCell();
				row.Cells.Add(cell);

				Table section1 = new Table();
				cell.Controls.Add(section1);
				section1.Width = Unit.Percentage(100);
				section1.CellPadding = 5;
				section1.CellSpacing = 0;
				section1.BorderWidth = 0;
		
				TableRow section1row = new TableRow();
				section1.Rows.Add(section1row);
		
				TableCell section1cell = new TableCell();
				section1row.Cells.Add(section1cell);
				section1cell.CssClass = screenInfo.EditControls.HeaderCss;

				HtmlImage image = new HtmlImage();
				image.Src = "../images/bullet.gif";
				image.Height = 10;
				image.Width = 6;
				image.Attributes.Add("alt","");
				section1cell.Controls.Add(image);
				if (screenInfo.EditControls.Title != "") 
				{
					Label label = new Label();
					label.Text = " " + screenInfo.EditControls.Title;
					section1cell.Controls.Add(label);
				}

				TableRow editRow = new TableRow();
				TableCell editCell = new TableCell();
				section1.Rows.Add(editRow);
				editRow.Cells.Add(editCell);
				editCell.CssClass = screenInfo.EditControls.BodyCss;

				// Fields, sub-sections and buttons are laid out into editCell. If a layout table
				// was opened earlier, the cursor may send them into that table instead.
				this.LoadElements(editSectionData, editCell);

				// Each grid's DataGrid ItemCommand is routed to ItemGrid_ItemCommand, which passes
				// it on to onItemGridCommand.
				if (currentTextbaseName == OrderTextbase.TextbaseName)
				{
					CreateOrdItemGrid(editCell);
					ordItemGrid.GetItemGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);
					return;
				} 
				if (screenInfo.Name == "items_edit")
				{
					CreateItemsGrid(editCell);
					itemsGrid.GetItemGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);				
					return;
				}
				if (currentTextbaseName == ReserveTextbase.TextbaseName)
				{
					// The reserves grid is added to this control after the whole edit table, not
					// into editCell.
					CreateReservesGrid(this);
					reservesGrid.GetReservesGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);				
					return;
				}
			} 
			else 
			{
				// Tab layout. The panel holds only top-level fields; each sub-section goes to the
				// tab strip and MultiPage, which LoadTabSection adds directly to this control.
				Panel tabPanel = new Panel();
				this.Controls.Add(tabPanel);
				LoadTabElements(editSectionData, tabPanel);

				if (currentTextbaseName == OrderTextbase.TextbaseName)
				{
					CreateOrdItemGrid(this);
					// In tab layout, every grid is fixed at 700 pixels wide.
					ordItemGrid.GetItemGrid().Width = 700;
					ordItemGrid.GetItemGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);		
					return;
				} 
				if (screenInfo.Name == "items_edit")
				{
					CreateItemsGrid(this);
					itemsGrid.GetItemGrid().Width = 700;
					itemsGrid.GetItemGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);				
					return;
				}
				if (currentTextbaseName == ReserveTextbase.TextbaseName)
				{
					CreateReservesGrid(this);
					reservesGrid.GetReservesGrid().Width = 700;
					reservesGrid.GetReservesGrid().ItemCommand += new DataGridCommandEventHandler(this.ItemGrid_ItemCommand);				
					return;
				}
			}
		}

		/// <summary>
		/// Renders one sub-section of the table layout: an optional title table, drawn only when
		/// Title is non-empty, and a body panel that LoadSubElements fills. Both are registered
		/// under the lowercased section name, so a second section with the same name makes
		/// Hashtable.Add throw.
		/// </summary>
		private void LoadSubSection(EditSection subSection, WebControl bodyCell)
		{
			if (subSection.Title != "")
			{
				// Sub section title
				Table subSectionTitleTable = new Table();
				sectionTitleContainers.Add(subSection.Name.ToLower(), subSectionTitleTable);
				
				subSectionTitleTable.Width = Unit.Percentage(100);
				subSectionTitleTable.CellPadding = 0;
				subSectionTitleTable.CellSpacing = 0;
				subSectionTitleTable.BorderWidth = 0;

				
				// space between the main table and the sub table
				TableRow spaceRow = new TableRow();
				subSectionTitleTable.Rows.Add(spaceRow);
				TableCell spaceCell = new TableCell();
				spaceRow.Cells.Add(spaceCell);
				// A 10-pixel spacer row separates the sub-section title from whatever came before
				// it.
				spaceRow.Height = Unit.Pixel(10);
				spaceCell.Text = "&nbsp;";

				TableRow titleRow = new TableRow();
				subSectionTitleTable.Rows.Add(titleRow);
				TableCell titleCell = new TableCell();
				titleCell.Height = Unit.Pixel(28);
				titleCell.VerticalAlign = VerticalAlign.Middle;
				titleRow.Cells.Add(titleCell);
				titleCell.CssClass = subSection.SubHeaderCss;
				titleCell.VerticalAlign = VerticalAlign.Middle;
				HtmlImage image = new HtmlImage();
				image.Src = "../images/bullet.gif";
				image.Height = 10;
				image.Width = 6;
				image.Attributes.Add("alt","");
				titleCell.Controls.Add(image);
				
				// The text of sub section title
				Label label = new Label();
				label.Text = " " + subSection.Title;
				titleCell.Controls.Add(label);

				// A collapsible section gets a Hide link, visible at first, and a Show link,
				// hidden at first. Both IDs carry the section name in its original case.
				// HideSection_Command and ShowSection_Command strip the prefix from the clicked
				// link's ID to find the section again.
				if( subSection.HideSection)
				{
					TableCell buttonCell = new TableCell();
					titleRow.Cells.Add(buttonCell);
					buttonCell.CssClass = subSection.SubHeaderCss;
					buttonCell.HorizontalAlign = HorizontalAlign.Right;
					// Section Hide Button
					LinkButton hidden = new LinkButton();
					hidden.ID = "hide_" + subSection.Name;
					hidden.Visible = true;
					hidden.CausesValidation = false;
					hidden.Text = ResUtil.GetString("ButtonText_Hide");
					hidden.CssClass = "menulinks";
					buttonCell.Controls.Add(hidden);
					linkButtonCollection.Add(hidden.ID,hidden);
					hidden.Command += new CommandEventHandler(this.HideSection_Command);

					LinkButton show= new LinkButton();
					show.ID = "show_" + subSection.Name;
					show.Visible = false;
					show.CausesValidation = false;
					show.Text = ResUtil.GetString("ButtonText_Show");
					show.CssClass = "menulinks";
					buttonCell.Controls.Add(show);
					linkButtonCollection.Add(show.ID,show);
					show.Command += new CommandEventHandler(this.ShowSection_Command);
				}
				bodyCell.Controls.Add(subSectionTitleTable);
				
				titleRow = new TableRow();
				subSectionTitleTable.Rows.Add(titleRow);
			}
			Panel subSectionBodyPanel = new Panel();
			subSectionBodyPanel.Visible = true;
			// store ths container	
			sectionBodyContainers.Add(subSection.Name.ToLower(), subSectionBodyPanel);
			bodyCell.Controls.Add(subSectionBodyPanel);

			// A sub-section can contain only fields and buttons, because LoadSubElements ignores
			// nested sections.
			LoadSubElements(subSection, subSectionBodyPanel);
		}

		/// <summary>
		/// Turns one sub-section into a tab. The strip and MultiPage are created on the first call
		/// and reused after that; then a tab and a PageView with the same ID, the section name, are
		/// added. multiPage1_PageSelected compares that ID with each field's SectionName to choose
		/// a field to focus. Tab bodies are not registered in sectionBodyContainers, so ShowSection
		/// cannot hide them.
		/// </summary>
		private void LoadTabSection(EditSection subSection)
		{
			if (this.tabStrip1 == null)
			{
				this.CreateTabStrip(subSection);
				this.Controls.Add(this.tabStrip1);
			}
			if (this.multiPage1 == null)
			{
				this.CreateMultiPageObject(subSection);
				this.Controls.Add(this.multiPage1);
			}

			// Top horizontal tab
			TabStripTab tab1 = new TabStripTab();
			tab1.Text = subSection.Title;
            tab1.ID = subSection.Name;
			tabStrip1.Tabs.Add(tab1);

			// Create the specific tab page for this top tab
			ComponentArt.Web.UI.PageView page = new ComponentArt.Web.UI.PageView();
			page.CssClass = "PageContent";
			page.ID = subSection.Name;
			multiPage1.PageViews.Add(page);

			Panel subSectionBodyPanel = new Panel();
			subSectionBodyPanel.Visible = true;
			page.Controls.Add(subSectionBodyPanel);
			HtmlGenericControl spaceLine = new HtmlGenericControl();
			// Line breaks above and below the body give the page content some vertical space.
			spaceLine.InnerHtml = "<br />";
			subSectionBodyPanel.Controls.Add(spaceLine);			
			LoadSubElements(subSection, subSectionBodyPanel);
			spaceLine = new HtmlGenericControl();
			spaceLine.InnerHtml = "<br />";
			subSectionBodyPanel.Controls.Add(spaceLine);
		}

		/// <summary>
		/// Dispatches the section's elements in order by their exact runtime type name. A subclass
		/// of one of these types, or any other type, is skipped. Sub-sections go to LoadSubSection
		/// here; LoadTabElements is the tab-layout twin that sends them to LoadTabSection instead.
		/// </summary>
		private void LoadElements(EditSection editSectionData, WebControl bodyCell)
		{
			if ((editSectionData == null)||(editSectionData.EditElements == null))
				return;

			for (int i=0; i<editSectionData.EditElements.Count; i++)
			{
				var element = editSectionData.EditElements[i];
				switch (element.GetType().ToString()) 
				{
					case "Evdanix.Genie.Utilities.EditField":  
						this.LoadFieldElement((EditField)element, bodyCell);
						break;
					case "Evdanix.Genie.Utilities.EditSection":
						this.LoadSubSection((EditSection)element, bodyCell);
						break;
					case "Evdanix.Genie.Utilities.ActionButton":
						this.LoadActionButton((ActionButton)element);
						break;				
				}
			}
		}

		/// <summary>
		/// Tab-layout version of LoadElements. Top-level fields and buttons go into the panel, and
		/// sub-sections become tabs.
		/// </summary>
		private void LoadTabElements(EditSection editSectionData, WebControl panel)
		{
			if ((editSectionData == null)||(editSectionData.EditElements == null))
				return;

			for (int i=0; i<editSectionData.EditElements.Count; i++)
			{
				var element = editSectionData.EditElements[i];
				switch (element.GetType().ToString()) 
				{
					case "Evdanix.Genie.Utilities.EditField":  
						this.LoadFieldElement((EditField)element, panel);
						break;
					case "Evdanix.Genie.Utilities.EditSection":
						this.LoadTabSection((EditSection)element);
						break;
					case "Evdanix.Genie.Utilities.ActionButton":
						this.LoadActionButton((ActionButton)element);
						break;				
				}
			}
		}

		/// <summary>
		/// Third dispatcher, used for a sub-section body. It handles fields and buttons only and
		/// passes over nested EditSection elements, so sections nest just one level deep.
		/// </summary>
		private void LoadSubElements(EditSection subSection, WebControl bodyCell)
		{
			if (subSection.EditElements != null)
			{
				for (int i=0; i<subSection.EditElements.Count; i++)
				{
					var element = subSection.EditElements[i];
					switch (element.GetType().ToString()) 
					{
						case "Evdanix.Genie.Utilities.EditField":
							this.LoadFieldElement((EditField)element, bodyCell);
							break;
						case "Evdanix.Genie.Utilities.ActionButton":
							this.LoadActionButton((ActionButton)element);
							break;		
					}
				}
			}
		}

		/// <summary>
		/// Places one EditField using the layout cursor fields. Tags starting with %% either move
		/// the cursor (start or end a table, row or sub-table) or insert a special control. Any
		/// other field becomes a data-entry box if it has a UserName. Every content case makes sure
		/// a table, a row and a new cell exist before drawing, and uses subRow when a sub-table row
		/// is open. For example, %%StartTable, field A, field B, %%EndRow, field C puts A and B
		/// side by side in row 1 and C alone in row 2.
		/// </summary>
		private void LoadFieldElement(EditField editField, WebControl bodyCell)
		{
			// Only the prefix selects this branch, so a %% tag that matches no case below produces
			// nothing.
			if (editField.PreDefinedTag.StartsWith("%%"))
			{
				switch (editField.PreDefinedTag)
				{
					// A new table replaces any open one and clears both cursor levels. The new
					// table is placed in bodyCell.
					case "%%StartTable":
						this.currentTable = CreateTable(editField, bodyCell);
						this.currentRow = null;
						this.currentCell = null;
						this.subTable = null;
						this.subRow = null;
						this.subCell = null;
						break;
					// Closing only clears the cursor. The next content creates a fresh table in
					// whatever bodyCell it is laid out with.
					case "%%EndTable":
						this.currentTable = null;
						this.currentRow = null;
						this.currentCell = null;
						this.subTable = null;
						this.subRow = null;
						this.subCell = null;
						break;
					case "%%StartRow":
						// Inside an open sub-table, a row marker starts a sub-row. Otherwise it
						// starts a row in the main table, creating the table first if needed.
						if (this.subTable == null) 
						{
							if (this.currentTable == null)
							{
								this.currentTable = CreateTable(editField, bodyCell);
							}
							this.currentRow = CreateTableRow(editField, this.currentTable);
							this.currentCell = null;
						} else 
						{
							this.subRow = CreateTableRow(editField, this.subTable);
						}
						break;
					// Ends the innermost open row: the sub-row when a sub-table is open, otherwise
					// the main row.
					case "%%EndRow":
						if (this.subTable != null)
						{
							this.subRow = null;
							this.subCell = null;
						} else 
						{
							this.currentRow = null;
							this.currentCell = null;
						}
						break;
					// The sub-table lives in a new cell of the current main row. Content reaches
					// it only after a %%StartRow sets subRow; until then, content goes into new
					// cells of the main row.
					case "%%StartSubTable":
						if (this.currentRow == null)
						{
							if (this.currentTable == null)
							{
								this.currentTable = CreateTable(editField, bodyCell);
							}
							this.currentRow = CreateTableRow(editField, this.currentTable);
						}
						this.currentCell = CreateTableCell(editField, this.currentRow);
						this.subTable = CreateTable(editField, this.currentCell);
						this.subRow = null;
						break;
					// Clears only the sub-table level. The main row stays open, so the content
					// that follows joins it as further cells.
					case "%%EndSubTable":
						this.subTable = null;
						this.subRow = null;
						this.subCell = null;
						break;
					case "%%Label":
						if (this.subRow == null)
						{
							if (this.currentRow == null)
							{
								if (this.currentTable == null)
								{
									this.currentTable = CreateTable(editField, bodyCell);
								}
								this.currentRow = CreateTableRow(editField, this.currentTable);
							}
							this.currentCell = CreateTableCell(editField, this.currentRow);
							this.CreateLabel(editField, this.currentCell);
						} else
						{
							this.subCell = CreateTableCell(editField, this.subRow);
							this.CreateLabel(editField, this.subCell);
						}
						break;
					// Link-button tags. CreateLinkButton wires each one to its own command event,
					// chosen by tag.
					case "%%CheckForSerials":
					case "%%CreateSerial":
					case "%%ViewItems":
					case "%%ViewBorrower":
					case "%%ViewReserves":
					case "%%CreateItem":
					case "%%RememberMe":
						if (this.subRow == null)
						{
							if (this.currentRow == null)
							{
								if (this.currentTable == null)
								{
									this.currentTable = CreateTable(editField, bodyCell);
								}
								this.currentRow = CreateTableRow(editField, this.currentTable);
							}
							this.currentCell = CreateTableCell(editField, this.currentRow);
							this.CreateLinkButton(editField, this.currentCell, null);
						} else
						{
							this.subCell = CreateTableCell(editField, this.subRow);
							this.CreateLinkButton(editField, this.subCell, null);
						}
						break;
					// Hyperlink tags. For the mail-based ones, CreateHyperLink returns early when
					// there is no MailServer setting, leaving the new cell empty.
					case "%%OverdueNotice":
					case "%%CheckForReserve":
					case "%%PrintRoutingNotice":
					case "%%EmailRoutingNotice":
					case "%%EditSerial":
						if (this.subRow == null)
						{
							if (this.currentRow == null)
							{
								if (this.currentTable == null)
								{
									this.currentTable = CreateTable(editField, bodyCell);
								}
								this.currentRow = CreateTableRow(editField, this.currentTable);
							}
							this.currentCell = CreateTableCell(editField, this.currentRow);
							this.CreateHyperLink(editField, this.currentCell);
						} else
						{
							this.subCell = CreateTableCell(editField, this.subRow);
							this.CreateHyperLink(editField, this.subCell);
						}
						break;
					// Labelled text boxes kept outside the field collection. Reach them with
					// GetSpecialBox and ShowSpecialBox, not with GetTextBox.
					case "%%SerialRecords":
					case "%%LoanItemInfo":
					case "%%StartVolume":
					case "%%SerialDuration":
					case "%%StartIssue":
					case "%%IssuesPerVolume":
					case "%%NumberOfItems":
						if (this.subRow == null)
						{
							if (this.currentRow == null)
							{
								if (this.currentTable == null)
								{
									this.currentTable = CreateTable(editField, bodyCell);
								}
								this.currentRow = CreateTableRow(editField, this.currentTable);
							}
							this.currentCell = CreateTableCell(editField, this.currentRow);
							this.CreateSpecialItemBox(editField, this.currentCell);
						} else
						{
							this.subCell = CreateTableCell(editField, this.subRow);
							this.CreateSpecialItemBox(editField, this.subCell);
						}
						break;
					// File uploads take one of two paths. The three file kinds, compared
					// case-insensitively, use FileUploadComponent; everything else uses
					// TocImageUpload for images and documents. Both paths lay out a control cell
					// followed by a help cell.
					case "%%FileUpload":
						if (editField.UploadType.ToLower().CompareTo("bookwhere") == 0 
							||  editField.UploadType.ToLower().CompareTo("importfile") == 0
							||  editField.UploadType.ToLower().CompareTo("configfile") == 0)
						{
							FileUploadComponent theComponent;
							
							// for totaldatabase controls
							if (editField.UploadType.ToLower().CompareTo("bookwhere") == 0)
							{
								// With no BookWhereFolder setting the whole method returns, so the
								// element leaves no cell and the component is not created.
								if (GenieAppConfig.Instance.GetValue("BookWhereFolder") == "")
								{
									return;
								}
								// Components are reused across calls and rebuilds. The constructor
								// argument becomes the Type that LayoutUploadControls tests.
								if (bookwhereUpload == null)
								{
									bookwhereUpload = new FileUploadComponent("BookWhereFile");
								}
								theComponent = bookwhereUpload;
							}
							else if (editField.UploadType.ToLower().CompareTo("importfile") == 0)
							{
								if (importUpload == null)
								{
									importUpload = new FileUploadComponent("ImportFile");
								}
								theComponent = importUpload;
							}
							else if (editField.UploadType.ToLower().CompareTo("configfile") == 0)
							{
								if (configUpload == null)
								{
									configUpload = new FileUploadComponent("ConfigFile");
								}
								theComponent = configUpload;
							}

							else
							{
								if (importUpload == null)
								{
									importUpload = new FileUploadComponent("ImportFile");
								}
								theComponent = importUpload;
							}

							// Each upload takes two cells: first the controls, then the help text.
							if (this.subRow == null)
							{
								if (this.currentRow == null)
								{
									if (this.currentTable == null)
									{
										this.currentTable = CreateTable(editField, bodyCell);
									}
									this.currentRow = CreateTableRow(editField, this.currentTable);
								}
								this.currentCell = CreateTableCell(editField, this.currentRow);
								LayoutUploadControls(theComponent, editField, this.currentCell);
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.LayoutUploadHelpBox(theComponent, editField, this.currentCell);
							}
							else 
							{
								this.subCell = CreateTableCell(editField, this.subRow);
								LayoutUploadControls(theComponent, editField, this.subCell);
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.LayoutUploadHelpBox(theComponent, editField, this.subCell);
							
							}
						}
						else
						{
							try
							{
								// set the upload control tyoe to be image if the control is under tocimage and tocdocument
								//  because the user control can only have one uploadtype
								if (currentTextbaseName.CompareTo(CatalogTextbase.TextbaseName) != 0 &&
									currentTextbaseName.CompareTo(SerialTextbase.TextbaseName) != 0)
								{
									// The change is made on the EditField object itself, so that
									// object keeps "Image" as its upload type after this call.
									editField.UploadType = "Image";
								}
							TocImageUpload theTableUpload;
							// A page holds at most one document upload and one image upload. If
							// the remove link of an earlier one ("documentremove" or
							// "imageremove") is already in the tree, break leaves this case
							// without drawing anything.
							if (editField.UploadType.ToLower().CompareTo("document") == 0)
							{
								if (this.FindControl("documentremove") != null)
									break;
								documentUpload = new TocImageUpload("Document",currentTextbaseName);
								theTableUpload = documentUpload;
								// An empty folder setting returns from the whole method. By that
								// point documentUpload has already been replaced by the new
								// component.
								if (GenieAppConfig.Instance.GetValue("DocumentFolder") == "")
								{
									return;
								}
							}
							else if (editField.UploadType.ToLower().CompareTo("tocdocument") == 0)
							{
								if (this.FindControl("documentremove") != null)
									break;
								documentUpload = new TocImageUpload("ToCDocument", currentTextbaseName);
								theTableUpload = documentUpload;
								if (GenieAppConfig.Instance.GetValue("DocumentFolder") == "")
								{
									return;
								}
							}
							// for BrowseToC
							else if (editField.UploadType.ToLower().CompareTo("image") == 0)
							{
								if (this.FindControl("imageremove") != null)
									break;
								imageUpload = new TocImageUpload("Image",currentTextbaseName);
								theTableUpload = imageUpload;
								if (GenieAppConfig.Instance.GetValue("ImageFolder") == "")
								{
									return;
								}
							}
							else if (editField.UploadType.ToLower().CompareTo("tocimage") == 0)
							{
								if (this.FindControl("imageremove") != null)
									break;
								imageUpload = new TocImageUpload("ToCImage",currentTextbaseName);
								theTableUpload = imageUpload;
								// ToC images check their own ToCImageFolder setting, separate from
								// ImageFolder.
								if (GenieAppConfig.Instance.GetValue("ToCImageFolder") == "")
								{
									return;
								}
							}
							else
							{
								imageUpload = new TocImageUpload("Image",currentTextbaseName);
								theTableUpload = imageUpload;
								if (GenieAppConfig.Instance.GetValue("ImageFolder") == "")
								{
									return;
								}
							}

						
							if (this.subRow == null)
							{
								if (this.currentRow == null)
								{
									if (this.currentTable == null)
									{
										this.currentTable = CreateTable(editField, bodyCell);
									}
									this.currentRow = CreateTableRow(editField, this.currentTable);
								}

								// CreateToCImageUploadLink draws into the currentCell field rather
								// than taking a cell argument, so currentCell has to be set right
								// before the call.
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.CreateToCImageUploadLink(theTableUpload, editField);
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.CreateTocUploadHelpBox(theTableUpload, editField,this.currentCell);
								// The help cell gets the help CSS class, applied after the help
								// box has been added.
								this.currentCell.CssClass = editField.HelpDisplayCSS;
							}
							else 
							{
								this.subCell = CreateTableCell(editField, this.subRow);
								this.CreateToCImageUploadLink(theTableUpload,editField);
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.CreateTocUploadHelpBox(theTableUpload, editField,this.currentCell);
								this.currentCell.CssClass = editField.HelpDisplayCSS;
							}
						} catch (Exception ex)
						{
							// Any failure while building an image or document upload is logged and
							// traced, and that element is skipped without stopping the rest of the
							// screen.
							Utils.LogErrors(ex);
							Trace.Warn(ex.Message);
						}
						}
						break;
						case "%%FileDownload":
						// A new download component is made every time. Its list always gets the ID
						// "ddlConfigFiles", so two such elements on one screen would share a
						// control ID.
						FileDownloadComponent theDownloadComponent;	
								// for configfiles listing control
								 theDownloadComponent = new
									FileDownloadComponent("ConfigFile");
								

								if (this.subRow == null)
								{
									if (this.currentRow == null)
									{
										if (this.currentTable == null)
										{
											this.currentTable = CreateTable(editField, bodyCell);
										}
										this.currentRow = CreateTableRow(editField, this.currentTable);
									}
									this.currentCell = CreateTableCell(editField, this.currentRow);
									LayoutDownloadControls(theDownloadComponent, editField, this.currentCell);
									this.currentCell = CreateTableCell(editField, this.currentRow);
									this.LayoutDownloadHelpBox(theDownloadComponent, editField, this.currentCell);
								}
								else 
								{
									this.subCell = CreateTableCell(editField, this.subRow);
									LayoutDownloadControls(theDownloadComponent, editField, this.subCell);
									this.currentCell = CreateTableCell(editField, this.currentRow);
									this.LayoutDownloadHelpBox(theDownloadComponent, editField, this.subCell);
							
								}
							break;
						// These labels are registered in labelCollection by CreateLabel, so
						// GetLabel can find them later.
						case "%%ItemsFeedback":
						case "%%BorrowerInfo":
							if (this.subRow == null)
							{
								if (this.currentRow == null)
								{
									if (this.currentTable == null)
									{
										this.currentTable = CreateTable(editField, bodyCell);
									}
									this.currentRow = CreateTableRow(editField, this.currentTable);
								}
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.CreateLabel(editField, this.currentCell);
							} else
							{
								this.subCell = CreateTableCell(editField, this.subRow);
								this.CreateLabel(editField, this.subCell);
							}
							break;
						}
					} else
					{
						// A plain field with an empty UserName is skipped silently. UserName is
						// also the key under which the field is found later.
						if (editField.UserName != "") 
						{
							if (this.subRow == null)
							{
								if (this.currentRow == null)
								{
									if (this.currentTable == null)
									{
										this.currentTable = CreateTable(editField, bodyCell);
									}
									this.currentRow = CreateTableRow(editField, this.currentTable);
								}
								this.currentCell = CreateTableCell(editField, this.currentRow);
								this.CreateFieldBox(editField, this.currentCell);
							} else
							{
								this.subCell = CreateTableCell(editField, this.subRow);
								this.CreateFieldBox(editField, this.subCell);
							}
						}
					}
						
		}


		/// <summary>
		/// Adds a configured button as a new cell in the open main row; with no row open, the
		/// button is dropped. The button joins buttonCollection under its Name and, by lowercased
		/// name, gets one of the item or catalog handlers. "checkcatalog" only opens a client
		/// window.
		/// </summary>
		private void LoadActionButton(ActionButton actionButton)
		{
			if (this.currentRow != null)
			{
				this.currentCell = CreateTableCell(actionButton, this.currentRow);
				// View state is off for both the cell and the button, so nothing about them is
				// restored from the previous request.
				this.currentCell.EnableViewState = false;
				if (actionButton.Width != 0)
				{
					if (actionButton.WidthUnit == "%")
					{
						this.currentCell.Width = Unit.Percentage(actionButton.Width);
					} 
					else
					{
						this.currentCell.Width = Unit.Pixel(actionButton.Width);
					}
				}
				this.currentRow.Cells.Add(this.currentCell);
		
				Button button = new Button();
				button.CssClass = actionButton.ButtonCss;
				button.ID = actionButton.Name;
				button.Text = actionButton.Text;
				button.EnableViewState = false;
				if (actionButton.ButtonWidth != 0)
				{
					button.Width = actionButton.ButtonWidth;
				}
				this.currentCell.Controls.Add(button);
				this.buttonCollection.Add(actionButton.Name, button);
				button.CommandName = actionButton.Name;
	
				// Because attributes are cleared before the switch, the checkcatalog onclick is
				// the only attribute the switch below can add to the rendered button.
				button.Attributes.Clear();
				switch (actionButton.Name.ToLower()) 
				{
					case "createcatalog":
						button.Command += new CommandEventHandler(this.CreateCatalog_Command);
						break;
					case "checkcatalog":
						string targetUrl = "NewWindow('check_catalog.aspx','','760','400','center','front');";
						button.Attributes.Add("onclick", targetUrl);
						break;
					case "createitem":
						button.Command += new CommandEventHandler(this.CreateItem_Command);
						break;
					case "additem":
						button.Command += new CommandEventHandler(this.AddItem_Command);
						break;
					case "deleteitem":
						button.Command += new CommandEventHandler(this.DeleteItem_Command);
						break;
					case "markreceived":
						button.Command += new CommandEventHandler(this.MarkReceived_Command);
						break;
					case "newitem":
						button.Command += new CommandEventHandler(this.NewItem_Command);
						break;
					case "updateitem":
						button.Command += new CommandEventHandler(this.UpdateItem_Command);
						break;
				}
			}
		}

		/// <summary>
		/// Creates a table sized and styled from a marker field and adds it to container.
		/// DisplayCss wins over Style: a non-empty CSS class suppresses the inline style. Alignment
		/// values other than center, left or right, compared in any case, leave the default.
		/// </summary>
		private static Table CreateTable(EditField editField, WebControl container)
		{
			Table theTable = new Table();
			if (editField.WidthUnit == "%")
			{
				theTable.Width = Unit.Percentage(editField.Width);
			} 
			else
			{
				theTable.Width = Unit.Pixel(editField.Width);
			}
			theTable.CellPadding = editField.CellPadding;
			theTable.CellSpacing = editField.CellSpacing;
			if (editField.DisplayCss != "")
			{
				theTable.CssClass = editField.DisplayCss;
			} 
			else if (editField.Style != "")
			{
				theTable.Attributes.Add("Style", editField.Style);
			}
			container.Controls.Add(theTable);
			if (editField.Align != null)
			{
				switch (editField.Align.ToLower())
				{
					case "center":
						theTable.HorizontalAlign = HorizontalAlign.Center;
						break;
					case "left":
						theTable.HorizontalAlign = HorizontalAlign.Left;
						break;	
					case "right":
						theTable.HorizontalAlign = HorizontalAlign.Right;
						break;	
				}
			}
			// ShowBorder draws a 1-pixel red border around the table.
			if (editField.ShowBorder)
			{
				theTable.BorderWidth = 1;
				theTable.BorderColor = Color.Red;
			}
			return theTable;
		}

		/// <summary>
		/// Appends a row to table and styles it from the field. A Height of -1 means leave it
		/// unset; any other value, including 0, becomes a pixel height.
		/// </summary>
		private static TableRow CreateTableRow(EditField editField, Table table)
		{
			TableRow theTableRow = new TableRow();
			table.Rows.Add(theTableRow);

			if (editField.Height != -1)
			{
				theTableRow.Height = Unit.Pixel(editField.Height);
			}
			if (editField.Align != null)
			{
				switch (editField.Align.ToLower())
				{
					case "center":
						theTableRow.HorizontalAlign = HorizontalAlign.Center;
						break;
					case "left":
						theTableRow.HorizontalAlign = HorizontalAlign.Left;
						break;	
					case "right":
						theTableRow.HorizontalAlign = HorizontalAlign.Right;
						break;	
				}
			}
			if (editField.VAlign != null)
			{
				switch (editField.VAlign.ToLower())
				{
					case "middle":
						theTableRow.VerticalAlign = VerticalAlign.Middle;
						break;
					case "top":
						theTableRow.VerticalAlign = VerticalAlign.Top;
						break;	
					case "bottom":
						theTableRow.VerticalAlign = VerticalAlign.Bottom;
						break;	
				}
			}
			if (editField.DisplayCss != "")
			{
				theTableRow.CssClass = editField.DisplayCss;
			} 
			else if (editField.Style != "")
			{
				theTableRow.Attributes.Add("Style", editField.Style);
			}
			return theTableRow;
		}

		/// <summary>
		/// Appends a cell to tableRow. Unlike the ActionButton overload, the width is always set,
		/// so a Width of 0 produces an explicit zero width rather than no width.
		/// </summary>
		private static TableCell CreateTableCell(EditField editField, TableRow tableRow)
		{
			TableCell theTableCell = new TableCell();
			if (editField.Align != null)
			{
				switch (editField.Align.ToLower())
				{
					case "center":
						theTableCell.HorizontalAlign = HorizontalAlign.Center;
						break;
					case "left":
						theTableCell.HorizontalAlign = HorizontalAlign.Left;
						break;
					case "right":
						theTableCell.HorizontalAlign = HorizontalAlign.Right;
						break;
				}
			}
			if (editField.VAlign != null)
			{
				switch (editField.VAlign.ToLower())
				{
					case "middle":
						theTableCell.VerticalAlign = VerticalAlign.Middle;
						break;
					case "top":
						theTableCell.VerticalAlign = VerticalAlign.Top;
						break;	
					case "bottom":
						theTableCell.VerticalAlign = VerticalAlign.Bottom;
						break;	
				}
			}
			if (editField.WidthUnit == "%")
			{
				theTableCell.Width = Unit.Percentage(editField.Width);
			} 
			else
			{
				theTableCell.Width = Unit.Pixel(editField.Width);
			}
			// ColSpan is copied as is; a value of 0 leaves the span unset in the rendered cell.
			theTableCell.ColumnSpan = editField.ColSpan;
			tableRow.Cells.Add(theTableCell);
			return theTableCell;
		}

		/// <summary>
		/// Cell for an ActionButton. A Width of 0 means no width, and Style is applied as an inline
		/// attribute regardless of any CSS class.
		/// </summary>
		private static TableCell CreateTableCell(ActionButton actionButton, TableRow tableRow)
		{
			TableCell theTableCell = new TableCell();
			if (actionButton.Align != null)
			{
				switch (actionButton.Align.ToLower())
				{
					case "center":
						theTableCell.HorizontalAlign = HorizontalAlign.Center;
						break;
					case "left":
						theTableCell.HorizontalAlign = HorizontalAlign.Left;
						break;
					case "right":
						theTableCell.HorizontalAlign = HorizontalAlign.Right;
						break;
				}
			}
			if (actionButton.VAlign != null)
			{
				switch (actionButton.VAlign.ToLower())
				{
					case "middle":
						theTableCell.VerticalAlign = VerticalAlign.Middle;
						break;
					case "top":
						theTableCell.VerticalAlign = VerticalAlign.Top;
						break;	
					case "bottom":
						theTableCell.VerticalAlign = VerticalAlign.Bottom;
						break;	
				}
			}
			if (actionButton.Width != 0)
			{
				if (actionButton.WidthUnit == "%")
				{
					theTableCell.Width = Unit.Percentage(actionButton.Width);
				} 
				else
				{
					theTableCell.Width = Unit.Pixel(actionButton.Width);
				}
			}
			theTableCell.ColumnSpan = actionButton.ColSpan;
			if (actionButton.Style != "")
			{
				theTableCell.Attributes.Add("Style", actionButton.Style);
			}
			tableRow.Cells.Add(theTableCell);
			return theTableCell;	
		}

		/// <summary>
		/// Builds the entry block for one data field inside a &lt;p&gt;. The block holds an
		/// optional required icon, the caption, optional browse, calendar, serial and route links
		/// separated by two spaces, a line break, and then the input control. The input is a text
		/// box, a GenieUserControl, a read-only Label, or a drop-down list for any other type. The
		/// field is registered in fieldCollection and fieldList before the input is placed.
		/// </summary>
		private void CreateFieldBox(EditField editField, TableCell tableCell)
		{
			HtmlImage requiredImage = null;
			HyperLink browseLink = null;
			HtmlImage calendarButton = null;
			Control mainControl;
			LinkButton checkinLink = null;
			LinkButton skipMissingIssueLink = null;
			LinkButton clearRouteDateLink = null;

			HtmlGenericControl theContainer = new HtmlGenericControl("p");
			tableCell.Controls.Add(theContainer);

			Label fieldLabel = CreateFieldLabel(editField);

			if (editField.Type == EditField.FieldType.TextBox)
			{
				mainControl = CreateTextbox(editField);
			} 
			else if (editField.Type == EditField.FieldType.UserControl)
			{
				// User controls are loaded and initialized right away, and their shared-field
				// requests are merged into this control's lists.
				mainControl = CreateUserControl(editField);
			}
			else if (editField.Type == EditField.FieldType.Label)
			{
				// Label type shows a computed value. Its ID still follows the "txt" plus AppName
				// pattern, so CreateFieldLabel's AssociatedControlID matches it.
				Label computedLabel = new Label();
				computedLabel.ID = "txt" + editField.AppName;
				if (editField.CssClass != "") 
				{
					computedLabel.CssClass = editField.CssClass;
				} 
				else if (editField.Style != "")
				{
					computedLabel.Attributes.Add("Style", editField.Style);
				}

				mainControl = computedLabel;
			} 

			else
			{
				mainControl = CreateDropDownList(editField);
			}
			// required icon
			if (editField.Required)
			{
				requiredImage = CreateRequiredImage();
			}
			else if (currentScreenName.ToLower() == "loans_checkout" || currentScreenName.ToLower() == "opac_checkout")
			{
				// On the checkout screens, compared case-insensitively, the LoanItemBC, LoanBorrID
				// and LoanTerm fields become required even when the configuration says otherwise;
				// loans_edit does the same for LoanTerm. Required is written back onto the
				// EditField before the EditFieldInterface is built from it.
				if (editField.AppName == "LoanItemBC" || 
					editField.AppName == "LoanBorrID" ||
					editField.AppName == "LoanTerm")
				{
					editField.Required = true;
					requiredImage = CreateRequiredImage();
	
				}
			}
			else if (currentScreenName.ToLower() == "loans_edit")
			{
				if (editField.AppName == "LoanTerm")
					{
						editField.Required = true;
						requiredImage = CreateRequiredImage();
	
					}
			}

			// browse
			if (editField.ShowBrowse && editField.Type != EditField.FieldType.DropDown)
			{
				// Drop-down lists never get a browse link.
				browseLink = CreateBrowseLink(editField);
			}

			// calendar
			if (editField.ShowCalendar)
			{
				calendarButton = CreateCalendarButton(editField);
			}
			
			// serial checkin
			if (editField.ShowCheckIn)
			{
				checkinLink = CreateLinkButton(editField, null, "checkinserial");
			}

			// serial skip missing issue
			if (editField.ShowSkipMissingIssues)
			{
				skipMissingIssueLink = CreateLinkButton(editField, null, "skipmissingserial");
			}
			
			// email overdues
			if (editField.ShowEmailOverdues)
			{
				skipMissingIssueLink = CreateLinkButton(editField, null, "emailoverdues");
			}

			// print overdues
			if (editField.ShowPrintOverdues)
			{
				skipMissingIssueLink = CreateLinkButton(editField, null, "printoverdues");
			}

			// Clear Route Date
			if (editField.ShowClearRouteDate)
			{
				clearRouteDateLink = CreateLinkButton(editField, null, "clearroutedate");
			}


			if (requiredImage != null)
			{
				theContainer.Controls.Add(requiredImage);
			}
			theContainer.Controls.Add(fieldLabel);
			if (browseLink != null)
			{
				Label spaceLine4 = new Label();
				spaceLine4.Text += "&nbsp;&nbsp;";
				theContainer.Controls.Add(spaceLine4);
				theContainer.Controls.Add(browseLink);
			}
			if (calendarButton != null)
			{
				Label spaceLine5 = new Label();
				spaceLine5.Text += "&nbsp;&nbsp;";
				theContainer.Controls.Add(spaceLine5);
				theContainer.Controls.Add(calendarButton);
			}
			if (checkinLink != null)
			{
				Label spaceLine7 = new Label();
				spaceLine7.Text += "&nbsp;&nbsp;";
				theContainer.Controls.Add(spaceLine7);
				theContainer.Controls.Add(checkinLink);
			}
			if (skipMissingIssueLink != null)
			{
				Label spaceLine8 = new Label();
				spaceLine8.Text += "&nbsp;&nbsp;";
				theContainer.Controls.Add(spaceLine8);
				theContainer.Controls.Add(skipMissingIssueLink);
			}
			if (clearRouteDateLink != null)
			{
				Label spaceLine11 = new Label();
				spaceLine11.Text += "&nbsp;&nbsp;";
				theContainer.Controls.Add(spaceLine11);
				theContainer.Controls.Add(clearRouteDateLink);
			}
		
			HtmlGenericControl spaceLine3 = new HtmlGenericControl();
			spaceLine3.InnerHtml = "<br />";
			
			// fieldCollection is keyed by UserName, while control IDs use AppName. Hashtable.Add
			// throws if two fields share a UserName.
			EditFieldInterface newField = new EditFieldInterface(editField, mainControl);
			fieldCollection.Add( editField.UserName, newField);
			fieldList.Add(newField);

			// Label fields skip the line break, so the value follows the caption on the same line.
			if (editField.Type != EditField.FieldType.Label)
			{
				theContainer.Controls.Add(spaceLine3);
			}
			theContainer.Controls.Add(mainControl);
			
		}

		/// <summary>
		/// Builds one of the %% special boxes: an optional required icon, a caption and a text box
		/// whose IDs come from the tag. For example, "%%NumberOfItems" gives "lblnumberofitems" and
		/// "txtnumberofitems". Both are registered for ShowSpecialBox, GetSpecialBox and
		/// GetSpecialBoxLabel, and a repeated tag makes Hashtable.Add throw. They are not in
		/// fieldCollection, so validators and CollectCurrentValues ignore them.
		/// </summary>
		private void CreateSpecialItemBox(EditField editField, TableCell tableCell)
		{
			HtmlImage requiredImage = null;
			if (editField.Required)
			{
				requiredImage = CreateRequiredImage();
			}
						
			Label boxLabel = new Label();
			TextBox textBox = new TextBox();
			
			string tag = editField.PreDefinedTag.Replace("%%","").ToLower();
			boxLabel.ID = "lbl" + tag;			
			textBox.ID = "txt" + tag;
			boxLabel.AssociatedControlID = textBox.ID;
			if (editField.ToolTip != "")
				textBox.ToolTip = editField.ToolTip;

			specialBoxCollection.Add(textBox.ID, textBox);
			specialLabelCollection.Add(boxLabel.ID, boxLabel);
			
			// Container
			HtmlGenericControl containerPart = new HtmlGenericControl("p");
			tableCell.Controls.Add(containerPart);

			boxLabel.Text = editField.Display;
			// These tests compare against null, not an empty string, so an empty DisplayCss or
			// Style is still assigned to the caption.
			if (editField.DisplayCss != null)
			{
				boxLabel.CssClass = editField.DisplayCss;
			}
			if (editField.Style != null)
			{
				boxLabel.Attributes.Add("Style", editField.Style);
			}
			textBox.CssClass = editField.CssClass; 
			// More than one line switches the box to multi-line mode, and Rows takes NumLines in
			// either case.
			if (editField.NumLines > 1)
			{
				textBox.TextMode = TextBoxMode.MultiLine;
			} 
			else
			{
				textBox.TextMode = TextBoxMode.SingleLine;
			}
			if (editField.ReadOnly)
			{
				textBox.ReadOnly = true;
			}
			textBox.TabIndex = editField.TabIndex;
			textBox.Rows = editField.NumLines;
			if (requiredImage != null)
			{
				containerPart.Controls.Add(requiredImage);
			}
			containerPart.Controls.Add(boxLabel);
			HtmlGenericControl spaceLine3 = new HtmlGenericControl();
			spaceLine3.InnerHtml = "<br />";
			containerPart.Controls.Add(spaceLine3);
			
			containerPart.Controls.Add(textBox);
		}

		/// <summary>
		/// Creates the order item grid and wraps it in a one-cell table added to container. The
		/// caller then attaches ItemGrid_ItemCommand to the inner DataGrid.
		/// </summary>
		private void CreateOrdItemGrid(Control container)
		{
			ordItemGrid = new OrderItemGrid();
			ordItemGrid.CreateDataGrid();
			Table outTable = new Table();
			outTable.CellPadding = 0;
			outTable.CellSpacing = 0;
			TableRow outRow = new TableRow();
			TableCell outCell = new TableCell();
			container.Controls.Add(outTable);
			outTable.Rows.Add(outRow);
			outRow.Cells.Add(outCell);
			outCell.Controls.Add(ordItemGrid);
		}

		/// <summary>
		/// Wraps the items grid the same way. This grid builds its columns from screenInfo, and its
		/// wrapper uses cell spacing 6, where the other two grids use 0.
		/// </summary>
		private void CreateItemsGrid(Control container)
		{
			itemsGrid = new ItemsGrid();
			itemsGrid.CreateDataGrid(screenInfo);
			Table outTable = new Table();
			outTable.CellPadding = 0;
			outTable.CellSpacing = 6;
			TableRow outRow = new TableRow();
			TableCell outCell = new TableCell();
			container.Controls.Add(outTable);
			outTable.Rows.Add(outRow);
			outRow.Cells.Add(outCell);
			outCell.Controls.Add(itemsGrid);
		}

		/// <summary>
		/// Wraps the reserves grid the same way as the order grid.
		/// </summary>
		private void CreateReservesGrid(Control container)
		{
			reservesGrid = new ReservesGrid();
			reservesGrid.CreateDataGrid();
			Table outTable = new Table();
			outTable.CellPadding = 0;
			outTable.CellSpacing = 0;
			TableRow outRow = new TableRow();
			TableCell outCell = new TableCell();
			container.Controls.Add(outTable);
			outTable.Rows.Add(outRow);
			outRow.Cells.Add(outCell);
			outCell.Controls.Add(reservesGrid);
		}
	
		/// <summary>
		/// Required-field marker image, shared by data fields and special boxes.
		/// </summary>
		private static HtmlImage CreateRequiredImage()
		{
			HtmlImage theimage = new HtmlImage();
			theimage.Src = "../images/required_field.gif";
			theimage.Alt = "!";
			return theimage;
		}

		/// <summary>
		/// Caption for a field. Its AssociatedControlID of "txt" plus AppName matches the ID that
		/// every input type gets in CreateFieldBox, so the caption renders as the label for that
		/// input.
		/// </summary>
		private static Label CreateFieldLabel(EditField editField)
		{
			Label theLabel = new Label();
			theLabel.Text = editField.Display;
			theLabel.ID = "lbl" + editField.AppName;
			theLabel.AssociatedControlID = "txt" + editField.AppName;
			return theLabel;
		}
		
		/// <summary>
		/// Builds the Browse link for a field. The browse source defaults to this textbase and the
		/// field's own AppName. BrowseTN switches the textbase, and BrowseField counts only when
		/// BrowseTN is also set. BrowseType 1 or 2 uses BrowseURL, 3 uses IndexBrowseURL, and any
		/// other value leaves the link with no URL. The target argument is this control's ID,
		/// "_txt" and the AppName; for example, control "Edit1" and AppName "Title" give
		/// "Edit1_txtTitle".
		/// </summary>
		private HyperLink CreateBrowseLink(EditField editField)
		{
			string controlBrowseTN;
			string controlBrowseField;
			
			HyperLink theLink = new HyperLink();
			theLink.Text = ResUtil.GetString("LinkText_Browse");
			theLink.ID = "lnk" + editField.AppName;
			HyperLink hyperlinkControl = theLink;
			controlBrowseTN = currentTextbaseName;
			controlBrowseField = editField.AppName;
			if (editField.BrowseTN != "")
			{
				controlBrowseTN = editField.BrowseTN;
				if (editField.BrowseField != "")
				{
					controlBrowseField = editField.BrowseField;
				}				
			}

			switch (editField.BrowseType) 
			{
				case 1:
				case 2:
					hyperlinkControl.NavigateUrl = Global.AppConfig.BrowseURL(controlBrowseTN, controlBrowseField, this.ID+"_txt"+editField.AppName, editField.BrowseType);
					break;
				case 3:
					hyperlinkControl.NavigateUrl = Global.AppConfig.IndexBrowseURL(controlBrowseTN, controlBrowseField, this.ID+"_txt"+editField.AppName,"true");
					break;
			}
			theLink.Attributes.Add("Style", "FONT-WEIGHT: normal");
			theLink.Attributes.Add("title", "Browse options for " + editField.Display);
			// Keyed by "lnk" plus AppName, so ShowHyperLink can hide a field's browse link.
			hyperLinkCollection.Add(theLink.ID, theLink);
			return theLink;
		}

		/// <summary>
		/// Builds a text box with the ID "txt" plus AppName. It is multi-line when NumLines is
		/// greater than 1 or when TextMode is exactly "multiline" (case-sensitive), and Rows is
		/// copied from NumLines either way.
		/// </summary>
		private static TextBox CreateTextbox(EditField editField)
		{
			TextBox theBox = new TextBox();
			theBox.ID = "txt" + editField.AppName;
			theBox.CssClass = editField.CssClass;

			// text mode
			if (editField.NumLines > 1 || editField.TextMode == "multiline")
			{
				theBox.TextMode = TextBoxMode.MultiLine;
			} 
			else
			{
				theBox.TextMode = TextBoxMode.SingleLine;
			}

			// readonly mode
			if (editField.ReadOnly)
			{
				theBox.ReadOnly = true;
			}

			// others
			theBox.TabIndex = editField.TabIndex;
			theBox.Rows = editField.NumLines;
			if (editField.ToolTip != "")
				theBox.ToolTip = editField.ToolTip;
			return theBox;
		}

		/// <summary>
		/// Loads a GenieUserControl from ControlName plus ".ascx", a path resolved relative to this
		/// control's location. It configures the control before Initialize runs: ID, CSS, read-only
		/// state, tooltip, its XML configuration and the screen's ControlParams. It then merges the
		/// control's shared-field requests into this control's lists. For example, one control
		/// sharing A and B and another sharing B and C leave FieldsToShare as A, B, C.
		/// </summary>
		private GenieUserControl.GenieUserControl CreateUserControl(EditField editField)
		{
			GenieUserControl.GenieUserControl theBox;

			// An .ascx whose class is not a GenieUserControl fails this cast with an
			// InvalidCastException.
			GenieUserControl.GenieUserControl theControl =	(GenieUserControl.GenieUserControl) this.LoadControl(string.Format("{0}.ascx",editField.ControlName)); 
			
			theBox = (GenieUserControl.GenieUserControl)theControl;
			theBox.ID = "txt" + editField.AppName;
			theBox.CssClass = editField.CssClass;

			// readonly mode
			if (editField.ReadOnly)
			{
				theBox.ReadOnly = true;
			}

			// others
			if (editField.ToolTip != "")
				theBox.ToolTip = editField.ToolTip;

			// The EditField holds its configuration as an XmlNode. Parsing its OuterXml gives the
			// control its own XElement copy.
			theBox.ConfigElement = XElement.Parse(editField.ConfigElement.OuterXml);
			theBox.ControlParams = screenInfo.ControlParams;
			theBox.Initialize();

			if (theBox.FieldsToShare != null)
			{
				foreach (var field in theBox.FieldsToShare)
				{
					if (FieldsToShare == null)
						FieldsToShare = new List<string>();
					if (!FieldsToShare.Contains(field))
						FieldsToShare.Add(field);
				}
				// Every sharing control receives the same SharedFields dictionary object, or null
				// if the host has not set one yet.
				theBox.SharedFields = SharedFields;
				
			}

			if (theBox.XmlFieldsToShare != null)
			{
				foreach (var kvp in theBox.XmlFieldsToShare)
				{
					if (XmlFieldsToShare == null)
						XmlFieldsToShare = new Dictionary<string, string>();
					// The first value for a key wins, and later controls cannot change it.
					if (!XmlFieldsToShare.ContainsKey(kvp.Key))
						XmlFieldsToShare.Add(kvp.Key, kvp.Value);
				}
				theBox.SharedXmlFields = SharedXmlFields;
			}
			return theBox;
		}
	

		/// <summary>
		/// Builds a LinkButton either for a predefined tag (name is null) or for one of the inline
		/// field actions (name given). Only recognised tags and names get a command handler and a
		/// fixed ID. Only buttons with an ID are registered in linkButtonCollection, and a second
		/// button with the same ID makes Hashtable.Add throw. When no cell is given, the caller
		/// places the button.
		/// </summary>
		private LinkButton CreateLinkButton(EditField editField, TableCell tableCell, string name)
		{
			// A non-empty ImageURL is drawn only when a tableCell is given. Calls from
			// CreateFieldBox pass null, so no image is added for those links.
			if (editField.ImageURL != "" && tableCell != null)
			{
				CreateImage(editField, tableCell);
				Label spaceLine = new Label();
				spaceLine.Text = " ";
				tableCell.Controls.Add(spaceLine);
			}
		
			LinkButton button = new LinkButton();
			button.Visible = true;
			// Link buttons never trigger validation, so they work while required fields are still
			// empty.
			button.CausesValidation = false;
			button.Text = editField.Display;
			if (editField.DisplayCss != "")
			{
				button.CssClass = editField.DisplayCss;
			} 
			if (editField.Style != "")
			{
				button.Attributes.Add("Style", editField.Style);
			} 


			if (name == null) 
			{

				switch (editField.PreDefinedTag) 
				{
					case "%%CheckForSerials":
						button.Command += new CommandEventHandler(this.CheckForSerials_Command);
						button.ID = "checkforserials";
						break;
					case "%%CreateSerial":
						button.Command += new CommandEventHandler(this.CreateSerial_Command);
						button.ID = "createserial";
						break;
					case "%%ViewItems":
						button.Command += new CommandEventHandler(this.ViewItems_Command);
						button.ID = "viewitems";
						break;
					case "%%ViewBorrower":
						button.Command += new CommandEventHandler(this.ViewBorrower_Command);
						button.ID = "viewborrower";
						break;
					case "%%ViewReserves":
						button.Command += new CommandEventHandler(this.ViewReserves_Command);
						button.ID = "viewreserves";
						break;
					case "%%RememberMe":
						button.Command += new CommandEventHandler(this.RememberMe_Command);
						button.ID = "rememberme";
						break;
					case "%%CreateItem":
						button.Command += new CommandEventHandler(this.CreateItemForIssue_Command);
						button.ID = "createitemforissue";
						break;
				}
			}
			else 
			{
				// Named actions replace the configured Display with a localized caption and render
				// in normal font weight.
				switch (name) 
				{
					case "checkinserial":
						button.Command += new CommandEventHandler(this.CheckinSerial_Command);
						button.ID = "checkinserial";
						button.Text = ResUtil.GetString("ButtonText_CheckIn"); 
						button.Attributes.Add("Style", "font-weight: normal");
						break;
					case "skipmissingserial":
						button.Command += new CommandEventHandler(this.SkipMissingSerial_Command);
						button.ID = "skipmissingserial";
						button.Text = ResUtil.GetString("ButtonText_SkipMissing");
						button.Attributes.Add("Style", "font-weight: normal");
						break;
					case "clearroutedate":
						button.Command += new CommandEventHandler(this.ClearRouteDate_Command);
						button.ID = "clearroutedate";
						button.Text = ResUtil.GetString("ButtonText_Clear"); 
						button.Attributes.Add("Style", "font-weight: normal");
						break;
				}
			}
		
			if (!string.IsNullOrEmpty(button.ID))
			{
				linkButtonCollection.Add(button.ID, button);
			}
			if (tableCell != null)
			{
				tableCell.Controls.Add(button);	
			}
			
			return button;
		}
		
		/// <summary>
		/// Builds a predefined hyperlink in tableCell, preceded by its optional image. The overdue
		/// and email routing links depend on mail, so they are skipped and null is returned when no
		/// MailServer is configured. Overdue and routing links carry the current record ID into a
		/// javascript: window.open URL. CheckForReserve and EditSerial get only an ID, so callers
		/// can set them up through GetHyperLink.
		/// </summary>
		private HyperLink CreateHyperLink(EditField editField, TableCell tableCell)
		{
			if (editField.PreDefinedTag == "%%OverdueNotice" || editField.PreDefinedTag == "%%EmailRoutingNotice")
			{
				if (Global.AppConfig.GetValue("MailServer") == "")
				{
					return null;
				}
			}

			if (editField.ImageURL != "")
			{
				CreateImage(editField, tableCell);
				Label spaceLine = new Label();
				spaceLine.Text = " ";
				tableCell.Controls.Add(spaceLine);
			}			

			HyperLink theLink = new HyperLink();
			theLink.Visible = true;
			theLink.Text = editField.Display;
			if (editField.DisplayCss != "")
			{
				theLink.CssClass = editField.DisplayCss;
			} 
			if (editField.Style != "")
			{
				theLink.Attributes.Add("Style", editField.Style);
			}
			tableCell.Controls.Add(theLink);


			switch (editField.PreDefinedTag) 
			{
				case "%%OverdueNotice":
					theLink.NavigateUrl = "javascript:var xwin = window.open('overdue_email.aspx?LoanID=" + this.currentRecordID + "','','width=550,height=400,top=100,left=100,scrollbars=no,location=no,directories=no,status=no,menubar=no,toolbar=no,resizable=no,dependent=no');";
					theLink.ID = "overduenotice";
					break;
				case "%%CheckForReserve":
					theLink.ID = "checkforreserve";		
					theLink.Target = "_blank";
					break;
				case "%%PrintRoutingNotice":
					theLink.NavigateUrl = "javascript:var xwin = window.open('route_print.aspx?RecordID=" + this.currentRecordID + "','','width=550,height=400,top=100,left=100,scrollbars=no,location=no,directories=no,status=no,menubar=yes,toolbar=no,resizable=no,dependent=no');";
					theLink.ID = "printroutingnotice";
					break;
				case "%%EmailRoutingNotice":
					theLink.NavigateUrl = "javascript:var xwin = window.open('route_email.aspx?RecordID=" + this.currentRecordID + "','','width=550,height=460,top=100,left=100,scrollbars=no,location=no,directories=no,status=no,menubar=no,toolbar=no,resizable=no,dependent=no');";
					theLink.ID = "emailroutingnotice";
					break;
				case "%%EditSerial":
					theLink.ID = "editserial";
					break;
			}
			// Only IDs set by the switch are registered. Any other tag produces a link that is not
			// registered.
			if (!string.IsNullOrEmpty(theLink.ID))
			{
				hyperLinkCollection.Add(theLink.ID, theLink);
			}
			tableCell.Controls.Add(theLink);
			return theLink;
		}

		/// <summary>
		/// Draws the optional icon in front of a link, with the path prefixed by "../". The overdue
		/// notice icon is left out when there is no MailServer setting, matching CreateHyperLink.
		/// </summary>
		private static void CreateImage(EditField editField, TableCell tableCell)
		{
			if (editField.PreDefinedTag == "%%OverdueNotice" && Global.AppConfig.GetValue("MailServer") == "")
			{
				return;
			}

			if (editField.ImageURL != "")
			{
				System.Web.UI.WebControls.Image theImage = new System.Web.UI.WebControls.Image();
				theImage.ImageUrl = "../" + editField.ImageURL;
				theImage.ImageAlign = ImageAlign.Middle;
				theImage.AlternateText = " ";
				tableCell.Controls.Add(theImage);
			}
		}

		/// <summary>
		/// Plain text label used for %%Label and the two feedback tags. The feedback labels are
		/// registered under fixed lowercase keys, so GetLabel can fill them later. Tags are
		/// compared lowercased, so %%ItemsFeedback matches in any case.
		/// </summary>
		private Label CreateLabel(EditField editField, TableCell tableCell)
		{
			Label theLabel = new Label();
			theLabel.Text = editField.Display;
			theLabel.CssClass = editField.DisplayCss;
			if (editField.Style != "")
			{
				theLabel.Attributes.Add("style", editField.Style);
			}
			switch (editField.PreDefinedTag.ToLower()) 
			{
				case "%%itemsfeedback":
					labelCollection.Add("itemsfeedback", theLabel);
					break;
				case "%%borrowerinfo":
					labelCollection.Add("borrowerinfo", theLabel);
					break;
			}
			tableCell.Controls.Add(theLabel);
			return theLabel;
		}

		/// <summary>
		/// Creates a drop-down with no items, the ID "txt" plus AppName, and a localized "select"
		/// prefix before the caption in its tooltip.
		/// </summary>
		private static DropDownList CreateDropDownList(EditField editField)
		{
			DropDownList dropdownlistControl = new DropDownList();
			dropdownlistControl.ID += "txt" + editField.AppName;
			dropdownlistControl.CssClass = editField.CssClass;
			dropdownlistControl.Attributes.Add("title", ResUtil.GetString("ButtonText_Select") + " " + editField.Display);
			return dropdownlistControl;
		}
		
		/// <summary>
		/// Calendar icon that opens the popup with QI set to this control's ID, "_txt" and the
		/// AppName. This is the same form the browse link uses to name the field's box.
		/// </summary>
		private HtmlImage CreateCalendarButton(EditField editField)
		{
			HtmlImage theButton = new HtmlImage();
			theButton.Src = "../images/btn_calendar.gif";
			theButton.Alt = "Calendar lookup for " + editField.Display;
			theButton.Attributes.Add("onclick", "NewWindow('calendar_popup.aspx?&QI=" + this.ID + "_txt"
				+ editField.AppName + "&Target=Edit','','400','420','center','front')");
			return theButton;
		}

		/// <summary>
		/// Draws the side tip box: a bordered outer table holding an inner table with a spacer row,
		/// an icon-and-title row and the content row. A TipLocation of "left", in any case, draws
		/// nothing here. Both tables take the same configured width, "%" as percent and any other
		/// unit as pixels.
		/// </summary>
		private static void LoadScreenTip(ScreenTip tipInfo, Control tableCell)
		{
			if (tipInfo != null)
			{
				if (tipInfo.TipLocation.ToLower() == "left")
				return;

				Table outTable = new Table();
				outTable.CssClass = "screentip_border";
				outTable.CellSpacing = 1;
				outTable.CellPadding = 0;
				if (tipInfo.WidthUnit == "%")
				{
					outTable.Width = Unit.Percentage(tipInfo.Width);
				}
				else
				{
					outTable.Width = Unit.Pixel(tipInfo.Width);
				}
				tableCell.Controls.Add(outTable);
				TableRow outTableRow = new TableRow();
				outTable.Rows.Add(outTableRow);
				TableCell outTableCell = new TableCell();
				outTableRow.Cells.Add(outTableCell);

				Table edTable = new Table();
				edTable.CellSpacing = 0;
				edTable.CellPadding = 5;
				edTable.CssClass = "screentip_background";
				if (tipInfo.WidthUnit == "%")
				{
					edTable.Width = Unit.Percentage(tipInfo.Width);
				}
				else
				{
					edTable.Width = Unit.Pixel(tipInfo.Width);
				}
				outTableCell.Controls.Add(edTable);

				// space row
				TableRow edTableRow0 = new TableRow();
				edTable.Rows.Add(edTableRow0);
				TableCell edTableCell0 = new TableCell();
				edTableRow0.Cells.Add(edTableCell0);
				edTableCell0.CssClass = "screentip_space";
				HtmlImage img1 = new HtmlImage();
				img1.Width = 1;
				img1.Src = "../images/spacer.gif";
				img1.Attributes.Add("alt","");
				edTableCell0.Controls.Add(img1);

				// tip icon and title
				TableRow edTableRow1 = new TableRow();
				edTable.Rows.Add(edTableRow1);
				TableCell edTableCell1 = new TableCell();
				edTableRow1.Cells.Add(edTableCell1);
				edTableCell1.CssClass = "sidemenuhead2";
				if (tipInfo.ShowIcon)
				{
					HtmlImage iconImage = new HtmlImage();
					iconImage.Src = "../" + tipInfo.IconPath;
					iconImage.Align = "middle";
					iconImage.Alt = "Tips";
					edTableCell1.Controls.Add(iconImage);
				}
					if (tipInfo.Title != "")
					{
						Label titleLabel = new Label();
						titleLabel.Text = tipInfo.Title;
						edTableCell1.Controls.Add(titleLabel);
					}

				// screen tip content
				TableRow edTableRow2 = new TableRow();
				edTable.Rows.Add(edTableRow2);
				TableCell edTableCell2 = new TableCell();
				edTableRow2.Cells.Add(edTableCell2);
				edTableCell2.CssClass = "sidemenutxt";
				// An empty tip content leaves the content row blank.
				if (tipInfo.TipContent != string.Empty)
				{
					Label contentLabel = new Label();
					contentLabel.Text = tipInfo.TipContent;
					edTableCell2.Controls.Add(contentLabel);
				} 
			}
		}

		/// <summary>
		/// Adds a RequiredFieldValidator, with ID "Re" plus AppName, for every required field whose
		/// input is not a GenieUserControl; user controls do their own check. The validators are
		/// added to this control after the edit section, and their messages show only in the
		/// toolbar's ValidationSummary. If building one validator fails, the error is logged and
		/// traced and the loop moves on.
		/// </summary>
		private void CreateValidationControl()
		{		
			EditFieldInterface editFieldObj;
			foreach (string key in this.fieldCollection.Keys)
			{ 
				try
				{
					editFieldObj=(EditFieldInterface)this.fieldCollection[key];
					if ( editFieldObj != null && editFieldObj.IsRequired && !(editFieldObj.UIControl is GenieUserControl.GenieUserControl))   // for usercontrol, the check is performed in the usercontrol
					{
						RequiredFieldValidator requireFieldValidatorControl = new RequiredFieldValidator();
						requireFieldValidatorControl.ID = "Re" + editFieldObj.AppName;
						requireFieldValidatorControl.ForeColor = Color.Empty; 
						requireFieldValidatorControl.CssClass = "edit_error";
						requireFieldValidatorControl.EnableViewState = false;
						requireFieldValidatorControl.Display = ValidatorDisplay.None;
						requireFieldValidatorControl.ErrorMessage =  ResUtil.GetString("ErrorText_FieldRequired", new object[] { editFieldObj.BoxLabel });
						// ControlToValidate uses the input's ID, which is "txt" plus AppName for
						// every input kind built here.
						requireFieldValidatorControl.ControlToValidate = editFieldObj.UIControl.ID;
						this.Controls.Add(requireFieldValidatorControl);
					}
				} catch (Exception ex)
				{
					Utils.LogErrors(ex);
					Trace.Warn(ex.Message);
				}
			}
		}

		
		/// <summary>
		/// Lays out an image or document upload. The first row holds a centred caption; the second
		/// holds the file link and an upload cell with the upload link, two line breaks and the
		/// remove link. Everything is written into the currentCell field, which the caller sets
		/// first. The new, replacement and remove link texts override the component's defaults only
		/// when configured non-empty, while the replacement help text is always overwritten.
		/// </summary>
		private void CreateToCImageUploadLink(TocImageUpload tocUpload, EditField editField)
		{
			Table outTable = new Table();
			TableRow outRow = new TableRow();
			TableRow helpTextRow = new TableRow();
			TableCell displayCell = new TableCell();
			TableCell linkCell = new TableCell();
			TableCell uploadCell = new TableCell();

			Label spaceLine = new Label();
			spaceLine.Text = "<br /><br />";

			string displayText = editField.Display;
			if (displayText == "")
			{
				displayText = ResUtil.GetString("LabelText_ToCImage");
			}
			if (editField.NewImageLinkText != "")
			{
				tocUpload.NewImageText = editField.NewImageLinkText;
			}
			if (editField.ReplacementLinkText != "")
			{
				tocUpload.ReplacementImageText = editField.ReplacementLinkText;
			}
			if (editField.RemoveImageText != "")
			{
				tocUpload.RemoveImageText = editField.RemoveImageText;
			}
			tocUpload.ReplacementHelpText = editField.ReplacementHelpText;
			tocUpload.FieldName = editField.PrimaryName;
			tocUpload.UserFieldName = editField.UserName;
			// A click on the remove link raises OnRemoveImage and skips validation.
			tocUpload.RemoveLink.Command += new CommandEventHandler(this.RemoveImage_Command);
			tocUpload.RemoveLink.CausesValidation = false;

			tocUpload.FileLabel.Text = displayText;
			displayCell.CssClass = "edit_upload_label";
			displayCell.Controls.Add(tocUpload.FileLabel);
			displayCell.Width = Unit.Percentage(100);
			displayCell.HorizontalAlign = HorizontalAlign.Center;
			outRow.Cells.Add(displayCell);

			linkCell.Controls.Add(tocUpload.FileLink);
			uploadCell.Controls.Add(tocUpload.UploadLink);
			uploadCell.Controls.Add(spaceLine);
			tocUpload.RemoveLink.Text = tocUpload.RemoveImageText;
			uploadCell.Controls.Add(tocUpload.RemoveLink);

			helpTextRow.Cells.Add(linkCell);
			helpTextRow.Cells.Add(uploadCell);

			outTable.Rows.Add(outRow);
			outTable.Rows.Add(helpTextRow);
			currentCell.Controls.Add(outTable);

			// for BrowseToC only, set help text after upload is added
			tocUpload.TextbaseName = this.currentTextbaseName;
			// This overrides the PrimaryName value set above, so AppName is the FieldName the
			// component keeps.
			tocUpload.FieldName = editField.AppName;
			// Combines this control's ID and the file link's ID with an underscore, the same form
			// the browse links use.
			tocUpload.Target = this.ID + "_" + tocUpload.FileLink.ID;
		}

		/// <summary>
		/// Lays out a FileUploadComponent: caption, two spaces, the extract option, the file link,
		/// a line break, the file input and the file name box. Each part is optional and added only
		/// when the component provides it. For BookWhereFile, ImportFile and ConfigFile, the file
		/// link keeps its own text and the file name box is left out.
		/// </summary>
		private static void LayoutUploadControls(FileUploadComponent theUploadObj, EditField editField, WebControl currentCell)
		{
			if (theUploadObj.FileSourceLabel != null)
			{
				string displayText = editField.Display;
				if (displayText == "")
				{
					displayText = ResUtil.GetString("LabelText_BookwhereFile");
				}					
				theUploadObj.FileSourceLabel.Text = displayText;
				// Ties the caption to the input ID "in" plus Type plus "Upload", for example
				// "inImportFileUpload" for the import component.
				theUploadObj.FileSourceLabel.AssociatedControlID = "in" + theUploadObj.Type + "Upload";
				currentCell.Controls.Add(theUploadObj.FileSourceLabel);
			}
			
			Label fileSpace = new Label();
			fileSpace.Text = "&nbsp;&nbsp;";
			currentCell.Controls.Add(fileSpace);

			if (theUploadObj.ExtractOption != null)
			{
				theUploadObj.ExtractOption.Text = editField.ExtractTextDisplay;
				currentCell.Controls.Add(theUploadObj.ExtractOption);					
			}

			if (theUploadObj.FileLink != null)
			{
				if (theUploadObj.Type == "Document")
				{
					theUploadObj.FileLink.Text = editField.FileLinkDisplay;
					theUploadObj.LinkText = editField.FileLinkDisplay;
				} else if (theUploadObj.Type != "BookWhereFile" &&
					theUploadObj.Type != "ImportFile" &&
					theUploadObj.Type != "ConfigFile")
				{
					theUploadObj.FileLink.Text = editField.ImageLinkDisplay;
					theUploadObj.LinkText = editField.ImageLinkDisplay;
				}
				currentCell.Controls.Add(theUploadObj.FileLink);
				theUploadObj.FileLink.Attributes.Add("Style","font-weight: normal");
				
			}

			Label lineSpace = new Label();
			lineSpace.Text = "<br />";
			currentCell.Controls.Add(lineSpace);

			if (theUploadObj.FileSource != null)
			{
				theUploadObj.FileSource.Size = editField.UploadBoxSize;
				currentCell.Controls.Add(theUploadObj.FileSource);
			}
			if (theUploadObj.FileName != null)
			{
				if (theUploadObj.Type != "BookWhereFile" &&
					theUploadObj.Type != "ConfigFile"  &&
					theUploadObj.Type != "ImportFile")
				{
					theUploadObj.FileName.CssClass = editField.CssClass;
					currentCell.Controls.Add(theUploadObj.FileName);
				}
			}


		}
		/// <summary>
		/// Puts the component's message label, if there is one, into the help cell with
		/// NewHelpText. CSS and inline style are applied only when configured non-empty.
		/// </summary>
		public void LayoutUploadHelpBox(FileUploadComponent theUploadObj, EditField editField, WebControl container)
		{
			if (theUploadObj.MessageLabel != null)
			{
				theUploadObj.MessageLabel.Text = editField.NewHelpText;
				if (editField.HelpDisplayCSS != "")
				{
					theUploadObj.MessageLabel.CssClass = editField.HelpDisplayCSS;
				}
				if (editField.Style !="")
				{
					theUploadObj.MessageLabel.Attributes.Add("Style", editField.Style);
				}
				container.Controls.Add(theUploadObj.MessageLabel);
			}
		}

		/// <summary>
		/// Only the configuration file list is placed, and its ID is forced to "ddlConfigFiles".
		/// </summary>
		private static void LayoutDownloadControls(FileDownloadComponent theDownloadObj, EditField editField, WebControl currentCell)
		{

			if (theDownloadObj.ListCfgFiles != null)
			{
				theDownloadObj.ListCfgFiles.CssClass = editField.CssClass;
				theDownloadObj.ListCfgFiles.ID = "ddlConfigFiles";
				currentCell.Controls.Add(theDownloadObj.ListCfgFiles); 
			}

		}
		/// <summary>
		/// Download counterpart of LayoutUploadHelpBox, with the same rules for text, CSS and
		/// style.
		/// </summary>
		public void LayoutDownloadHelpBox(FileDownloadComponent theDownloadObj, EditField editField, WebControl container)
		{
			if (theDownloadObj.MessageLabel != null)
			{
				theDownloadObj.MessageLabel.Text = editField.NewHelpText;
				if (editField.HelpDisplayCSS != "")
				{
					theDownloadObj.MessageLabel.CssClass = editField.HelpDisplayCSS;
				}
				if (editField.Style != "")
				{
					theDownloadObj.MessageLabel.Attributes.Add("Style", editField.Style);
				}
				container.Controls.Add(theDownloadObj.MessageLabel);
			}
		}

		/// <summary>
		/// Stores both help texts on the component so that SetupFileUploadControls can switch
		/// between them later, and shows the new-file text for now.
		/// </summary>
		public void CreateTocUploadHelpBox(TocImageUpload theUploadObj, EditField editField, WebControl container)
		{
			theUploadObj.ReplacementHelpText = editField.ReplacementHelpText;
			theUploadObj.MessageLabel.Text = editField.NewHelpText;
			theUploadObj.NewHelpText = editField.NewHelpText;
			if (editField.DisplayCss != "")
			{
				theUploadObj.MessageLabel.CssClass = editField.DisplayCss;
			}
			if (editField.Style != "")
			{
				theUploadObj.MessageLabel.Attributes.Add("Style", editField.HelpDisplayCSS);
			}
			container.Controls.Add(theUploadObj.MessageLabel);
		}

		/// <summary>
		/// Puts each upload into its "new" or "replace" state once the record is known. A file name
		/// stored in the session (ImageName or DocumentName) overrides the link text. An empty link
		/// text hides the file and remove links and shows the new-file texts. Otherwise the link
		/// points at the upload directory plus the file name; for example, "a.jpg" with
		/// UploadDirectoryUrl "files/" gives "files/a.jpg", and both links show. For documents,
		/// when an ImportFolder setting exists, add mode hides the whole document block and
		/// duplicate mode hides only the upload link.
		/// </summary>
		public void SetupFileUploadControls(bool isNewRecord, bool isDuplicateRecord)
		{
			// the page can hold two uploadable items (images and docs)
			// theImageUpload will always have the tocimages, and theDocumentUpload will have tocdocs
			
			TocImageUpload theImageUpload = this.ImageUpload;
			if (theImageUpload != null)
			{
				if (Session["ImageName"] != null)
				{
					theImageUpload.FileLink.Text = Session["ImageName"].ToString();
				}
				if (theImageUpload.FileLink.Text == "")
				{
					theImageUpload.UploadLink.Text = theImageUpload.NewImageText;
					theImageUpload.MessageLabel.Text = theImageUpload.NewHelpText;
					theImageUpload.FileLink.Visible = false;
					theImageUpload.RemoveLink.Visible = false;
				}
				else
				{
					theImageUpload.UploadLink.Text = theImageUpload.ReplacementImageText;
					theImageUpload.MessageLabel.Text = theImageUpload.ReplacementHelpText;
					imageUpload.FileLink.NavigateUrl = this.imageUpload.UploadDirectoryUrl + theImageUpload.FileLink.Text;
					theImageUpload.FileLink.Visible = true;
					theImageUpload.RemoveLink.Visible = true;
				}
			}

			if (documentUpload != null)
			{
				TocImageUpload theDocumentUpload = this.DocumentUpload;

				if (Session["DocumentName"] != null)
				{
					theDocumentUpload.FileLink.Text = Session["DocumentName"].ToString();
				}
				if (theDocumentUpload.FileLink.Text == "")
				{
					theDocumentUpload.UploadLink.Text = theDocumentUpload.NewImageText;
					theDocumentUpload.MessageLabel.Text = theDocumentUpload.NewHelpText;
					theDocumentUpload.FileLink.Visible = false;
					theDocumentUpload.RemoveLink.Visible = false;
				}
				else
				{
					theDocumentUpload.UploadLink.Text = theDocumentUpload.ReplacementImageText;
					theDocumentUpload.MessageLabel.Text = theDocumentUpload.ReplacementHelpText;
					theDocumentUpload.FileLink.NavigateUrl = theDocumentUpload.UploadDirectoryUrl + theDocumentUpload.FileLink.Text;
					theDocumentUpload.FileLink.Visible = true;
					theDocumentUpload.RemoveLink.Visible = true;
				}
			
				if (isNewRecord)  // we're in the ADD mode
				{
					if (GenieAppConfig.Instance.GetValue("ImportFolder") != "")
					{
						theDocumentUpload.FileLink.Visible = false;
						theDocumentUpload.RemoveLink.Visible = false;
						theDocumentUpload.UploadLink.Visible = false;
						theDocumentUpload.MessageLabel.Visible = false;
						theDocumentUpload.FileLabel.Visible = false;
					}
				}

				if (isDuplicateRecord)  // we're in the Duplicate mode
				{
					if (GenieAppConfig.Instance.GetValue("ImportFolder") != "")
					{
						theDocumentUpload.UploadLink.Visible = false;
					}
				}
			}
		}


		// events
		private void AddSave_Command(Object sender, CommandEventArgs e)
		{
			// Every command handler below follows this pattern: raise the matching public event
			// when someone subscribes, otherwise do nothing. The sender is the clicked control,
			// and e carries its CommandName, which is the configured button name.
			if (this.OnAddSaveButtonClick != null)
				this.OnAddSaveButtonClick(sender, e);
		}
		private void SaveAll_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnSaveAllButtonClick != null)
				this.OnSaveAllButtonClick(sender, e);
		}
		private void New_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnNewButtonClick != null)
				this.OnNewButtonClick(sender, e);
		}
		private void Delete_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnDeleteButtonClick != null)
				this.OnDeleteButtonClick(sender, e);
		}
		private void NextRecord_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnNextRecordButtonClick != null)
				this.OnNextRecordButtonClick(sender, e);
		}
		private void PrevRecord_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnPrevRecordButtonClick != null)
				this.OnPrevRecordButtonClick(sender, e);
		}
		private void HideSection_Command(Object sender, CommandEventArgs e)
		{
			// With no subscriber, the control collapses the section itself: it recovers the
			// section name from the link ID, hides the body and swaps which link is visible.
			if (this.OnHideSectionButtonClick != null)
				this.OnHideSectionButtonClick(sender, e);
			else			
			{
				// handle by the page
				LinkButton button = (LinkButton)sender;
				String id = button.ID;
				id = id.Replace("hide_","");
				ShowSectionBody(id, false);
				ShowLinkButton("show_" + id, true);
				ShowLinkButton("hide_" + id, false);
			}
		}
		private void ShowSection_Command(Object sender, CommandEventArgs e)
		{
			// Mirror of HideSection_Command: with no subscriber, it shows the body and swaps the
			// links back.
			if (this.OnShowSectionButtonClick != null)
			{
				this.OnShowSectionButtonClick(sender, e);
			} 
			else
			{
				// handle by the page
				LinkButton button = (LinkButton)sender;
				String id = button.ID;
				id = id.Replace("show_","");
				ShowSectionBody(id, true);
				ShowLinkButton("show_" + id, false);
				ShowLinkButton("hide_" + id, true);
			}
		}
		private void NewItem_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnNewItemButtonClick != null)
				this.OnNewItemButtonClick(sender, e);
		}
		private void AddItem_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnAddItemButtonClick != null)
				this.OnAddItemButtonClick(sender, e);
		}
		private void UpdateItem_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnUpdateItemButtonClick != null)
				this.OnUpdateItemButtonClick(sender, e);
		}
		private void DeleteItem_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnDeleteItemButtonClick != null)
				this.OnDeleteItemButtonClick(sender, e);
		}
		private void MarkReceived_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnMarkReceivedButtonClick != null)
				this.OnMarkReceivedButtonClick(sender, e);
		}
		private void CreateCatalog_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCreateCatalogButtonClick != null)
				this.OnCreateCatalogButtonClick(sender, e);
		}
		/// <summary>
		/// The createitem button raises OnItemRecordButtonClick, an event whose name differs from
		/// the handler's.
		/// </summary>
		private void CreateItem_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnItemRecordButtonClick != null)
				this.OnItemRecordButtonClick(sender, e);
		}
		private void CheckForSerials_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCheckForSerials != null)
				this.OnCheckForSerials(sender, e);
		}
		private void CreateSerial_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCreateSerial != null)
				this.OnCreateSerial(sender, e);
		}
		private void CheckIn_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCheckIn != null)
				this.OnCheckIn(sender, e);
		}
		private void CheckOut_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCheckOut != null)
				this.OnCheckOut(sender, e);
		}
		private void Reset_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnReset != null)
				this.OnReset(sender, e);
		}
		private void ViewItems_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnViewItems != null)
				this.OnViewItems(sender, e);
		}
		private void ViewBorrower_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnViewBorrower != null)
				this.OnViewBorrower(sender, e);
		}
		private void ViewReserves_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnViewReserves != null)
				this.OnViewReserves(sender, e);
		}
		private void RememberMe_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnRememberMe != null)
				this.OnRememberMe(sender, e);
		}
		private void RemoveImage_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnRemoveImage != null)
				this.OnRemoveImage(sender, e);
		}
		private void CheckinSerial_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCheckinSerial != null)
				this.OnCheckinSerial(sender, e);
		}
		private void SkipMissingSerial_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnSkipMissingSerial != null)
				this.OnSkipMissingSerial(sender, e);
		}
		private void ClearRouteDate_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnClearRouteDate != null)
				this.OnClearRouteDate(sender, e);
		}
		private void GenerateDates_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnGenerateDates != null)
				this.OnGenerateDates(sender, e);
		}
		private void CreateItems_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnCreateItems != null)
				this.OnCreateItems(sender, e);
		}
		private void Setup_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnSetup != null)
				this.OnSetup(sender, e);	
		}
		private void Download_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnDownloadButtonClick != null)
				this.OnDownloadButtonClick(sender, e);
		}
		
		/// <summary>
		///    ItemGrid_ItemCommand (DataGridCommand)
		/// </summary>
		protected void ItemGrid_ItemCommand(Object sender, DataGridCommandEventArgs e)
		{
			if (this.onItemGridCommand != null)
				this.onItemGridCommand(sender, e);
		}

		/// <summary>
		///    multiPage1_PageSelected (PageSelectedEventHandler)
		/// </summary>
		protected void multiPage1_PageSelected(Object sender, ComponentArt.Web.UI.MultiPageSelectEventArgs e)
		{
			// With no subscriber, the control moves focus. It takes the ID of the selected
			// PageView, which LoadTabSection set to the section name, and focuses the first field,
			// in creation order, whose SectionName matches case-insensitively. A negative
			// SelectedIndex or a missing MultiPage does nothing.
			if (this.onPageSelected != null)
			{
				this.onPageSelected(sender, e);
			} else
			{
				// handle by the page
				MultiPage mpage1 = this.TheMultiPage;
				if (mpage1 == null) return;

				if (mpage1.SelectedIndex >= 0)
				{
					string selectedDivId = mpage1.PageViews[mpage1.SelectedIndex].ID;
					for (int i = 0; i < FieldList.Count; i++)
					{
						EditFieldInterface fieldInfo = (EditFieldInterface)FieldList[i];
						if (fieldInfo.SectionName.ToLower() == selectedDivId.ToLower())
						{
							fieldInfo.UIControl.Focus();
							break;
						}
					}
				}


			}		
		}
		private void Duplicate_Command(Object sender, CommandEventArgs e)
		{
			if (this.OnDuplicateButtonClick != null)
				this.OnDuplicateButtonClick(sender, e);
		}
        private void CreateItemForIssue_Command(Object sender, CommandEventArgs e)
        {
            // Raised by the %%CreateItem link that CreateLinkButton builds.
            if (this.OnCreateItemForIssue != null)
                this.OnCreateItemForIssue(sender, e);
        }

		// public method
		public void SetScreenData(string textbaseName, string screenName, string recordID, bool allowDelete, bool allowDuplicate)
		{
			// A null textbase or screen name keeps the current value, while the record ID and the
			// two permissions are always replaced. The whole tree is then rebuilt, and every
			// accessor below depends on that rebuild having run.
			if (textbaseName != null){ currentTextbaseName = textbaseName;}
			
			if (screenName != null) { currentScreenName = screenName; }
			
			canDelete = allowDelete;
			canDuplicate = allowDuplicate;
			currentRecordID = recordID;

			// Must run after the assignments above, because the title, button states and popup
			// URLs read these fields during the build.
			this.CreateControls();
		}

		public void ShowSection(string name, bool show)
		{
			// Hides or shows a table-layout sub-section's title table and body panel. The name
			// must be the lowercased section name, and unknown names are ignored.
			Table theTable = (Table) sectionTitleContainers[name];
			if (theTable != null)
			{
				theTable.Visible = show;
			}
			
			WebControl panel = (WebControl)sectionBodyContainers[name];
			if (panel != null)
			{
				panel.Visible = show;
			}
		}
		
		public void ShowSectionBody(string name, bool show)
		{
			// Affects only the body, leaving the title and the hide and show links as they are.
			WebControl panel = (WebControl)sectionBodyContainers[name];
			if (panel != null)
			{
				panel.Visible = show;
			}
		}

		public bool SectionVisible(string name)
		{
			// Reports body visibility for table layout. Tab layout, an unknown name, or a missing
			// EditControls all count as visible.
			bool show = true;
			string editSectionType = "table";
			if (screenInfo.EditControls != null)
			{
				editSectionType = screenInfo.EditControls.EditSectionType;
			}
			if (editSectionType == "table")
			{
				WebControl panel = (WebControl)sectionBodyContainers[name];
				if (panel != null)
				{
					show = panel.Visible;
				}
			}
			return show;
		}

		public void ShowButton(string name, bool show)
		{
			// Unknown names are ignored.
			Button theButton =  (Button) buttonCollection[name];
			if (theButton != null)
			{
				theButton.Visible = show;
			}
		}

		public void ShowButtonAndParentCell(string name, bool show)
		{
			// Also hides the button's parent, the table cell it was placed in, so the cell's space
			// goes away too.
			Button theButton =  (Button) buttonCollection[name];
			if (theButton != null)
			{
				theButton.Visible = show;
				theButton.Parent.Visible = show;
			}		
		}

		public void ShowLinkButton(string name, bool show)
		{
			LinkButton theButton =  (LinkButton) linkButtonCollection[name];
			if (theButton != null)
			{
				theButton.Visible = show;
			}
		}

		public void ShowLinkButtonAndParentCell(string name, bool show)
		{
			// Link button version of ShowButtonAndParentCell, which also hides the cell holding
			// the link.
			LinkButton theButton =  (LinkButton) linkButtonCollection[name];
			if (theButton != null)
			{
				theButton.Visible = show;
				theButton.Parent.Visible = show;
			}
		}

		public void ShowHyperLink(string name, bool show)
		{
			HyperLink theHyperLink =  (HyperLink) hyperLinkCollection[name];
			if (theHyperLink != null)
			{
				theHyperLink.Visible = show;
			}
		}

		public HyperLink GetHyperLink(string name)
		{
			// Returns null for a name that was never registered.
			HyperLink theHyperLink =  (HyperLink) hyperLinkCollection[name];
			return theHyperLink;

		}

		public bool ButtonVisible(string name)
		{
			// Unknown names report false, both here and in ButtonEnable.
			bool visible = false;
			Button theButton =  (Button) buttonCollection[name];
			if (theButton != null)
			{
				visible = theButton.Visible;
			}
			return visible;
		}

		public void EnableButton(string name, bool enable)
		{
			Button theButton =  (Button) buttonCollection[name];
			if (theButton != null)
			{
				theButton.Enabled = enable;
			}
		}
		
		public bool ButtonEnable(string name)
		{
			bool enable = false;
			Button theButton =  (Button) buttonCollection[name];
			if (theButton != null)
			{
				enable = theButton.Enabled;
			}
			return enable;
		}

		public Label GetLabel(string name) 
		{
			// Only "itemsfeedback" and "borrowerinfo" can be found; any other name returns null.
			Label theLabel = (Label)labelCollection[name];
			return theLabel;
		}

		public DropDownList GetDropDownList(string name)
		{
			DropDownList dropDownList = null;
			// Looks up by UserName and compares the exact type name, so only a control that is
			// exactly a DropDownList qualifies; otherwise it returns null.
			EditFieldInterface theFieldInterface = (EditFieldInterface)fieldCollection[name];
			if (theFieldInterface != null && theFieldInterface.UIControl.GetType().ToString() == "System.Web.UI.WebControls.DropDownList")
			{
				dropDownList = (DropDownList)theFieldInterface.UIControl;
			}
			return dropDownList;
		}

		public TextBox GetTextBox(string name)
		{
			TextBox textBox = null;
			// Same rule for TextBox. Special boxes are not in fieldCollection, so they need
			// GetSpecialBox.
			EditFieldInterface theFieldInterface = (EditFieldInterface)fieldCollection[name];
			if (theFieldInterface != null && theFieldInterface.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
			{
				textBox = (TextBox)theFieldInterface.UIControl;
			}
			return textBox;
		}
		public Button GetButton(string name)
		{
			Button button = null;
			button = (Button)buttonCollection[name];
			return button;
		}

		public FileUploadComponent FileUpload
		{
			// FileUpload is a second name for the BookWhere component.
			get {return this.bookwhereUpload;}
		}
		public FileUploadComponent BookWhereUpload
		{
			get {return this.bookwhereUpload;}
		}
		public FileUploadComponent ImportUpload 
		{
			get {return this.importUpload;}
		}
		public FileUploadComponent ConfigUpload
		{
			get {return this.configUpload;}
		}
		public TocImageUpload ImageUpload
		{
			get {return this.imageUpload;}
		}
		public TocImageUpload DocumentUpload
		{
			get {return this.documentUpload;}
		}
		public EditScreenInfo ScreenInfo
		{
			get {return screenInfo;}
		}

		public EditFieldInterface GetFieldInterface(string name)
		{
			EditFieldInterface theFieldInterface = null;
			
			// Returns null when no field has that UserName.
			if (fieldCollection.ContainsKey(name)) 
			{
				theFieldInterface  = (EditFieldInterface)fieldCollection[name];
			}
			return theFieldInterface;
		}



		public void UpdateMessage(string message, EditScreenControl.MessageType type)
		{
			// Colours the toolbar message by type (success, error, or the default class for
			// anything else) and sets its text. It needs the toolbar from the last SetScreenData
			// to have been built.
			if (type == EditScreenControl.MessageType.success)
			{
				theUpdateLabel.CssClass = "edit_success";
			} 
			else if (type == EditScreenControl.MessageType.error)
			{
				theUpdateLabel.CssClass = "edit_error";
			} 
			else
			{
				theUpdateLabel.CssClass = "update_default";
			}
			theUpdateLabel.Text = message;
		}

		public void ShowBreadCrumbSection(bool show)
		{
			// Needs a screen configuration found by the last build, because the container is made
			// only then.
			breadCrumbContainer.Visible = show;
		}


		// properties
		public enum MessageType
		{
			/// <summary>
			/// none selects the "update_default" CSS class in UpdateMessage.
			/// </summary>
			none,
			success,
			error
		}

		public Hashtable FieldCollection
		{
			// Live references, not copies: callers see, and can change, the same tables the
			// control uses.
			get {return fieldCollection;}
		}

		public ArrayList FieldList
		{
			get {return fieldList;}
		}

		public Hashtable SpecialBoxCollection
		{
			get {return specialBoxCollection;}
		}

		public DataGrid GetOrdItemListGrid()
		{
			// Each grid accessor assumes its grid was built, which happens only for the order
			// textbase, the "items_edit" screen or the reserve textbase respectively. Otherwise
			// the field is null or still holds a grid from an earlier build.
			return this.ordItemGrid.GetItemGrid();
		}

		public DataGrid GetItemListGrid()
		{
			return this.itemsGrid.GetItemGrid();
		}

		public ItemsGrid GetItemsGridControl()
		{
			return this.itemsGrid;
		}

		public DataGrid GetReserveListGrid()
		{
			return this.reservesGrid.GetReservesGrid();
		}

		public void ShowReserveGrid(bool show)
		{
			// Does nothing when no reserves grid was built.
			if (this.reservesGrid != null)
			{
				this.reservesGrid.Visible = show;
			}
		}

		public MultiPage TheMultiPage
		{
			get {return multiPage1;}
		}

		public void ShowSpecialBox(string name, bool show)
		{
			// The name is the lowercase tag without %%, for example "startvolume", matching the
			// IDs from CreateSpecialItemBox. A missing label or box is skipped.
			string labelId = "lbl" + name;
			string boxId = "txt" + name;

			Label label = (Label) specialLabelCollection[labelId];
			if (label != null)
			{
				label.Visible = show;
			}

			TextBox textBox = (TextBox)specialBoxCollection[boxId];
			if (textBox != null)
			{
				textBox.Visible = show;
			}
		}

		public TextBox GetSpecialBox(string Name)
		{
			// Strips %% but keeps the case, so callers need the lowercase tag, for example
			// "%%startvolume" or "startvolume".
			string boxId = "txt" + Name.Replace("%%","");
			TextBox textBox = (TextBox)specialBoxCollection[boxId];
			return textBox;
		}
		public string GetSpecialBoxLabel(string Name)
		{
			string labelId = "lbl" + Name.Replace("%%", "");
			Label label = (Label)specialLabelCollection[labelId];
			if (label != null)
			{
				return label.Text;
			}
			// Returns an empty string when no caption with that ID exists.
			return "";
		}

		// EDIT SCREEN EVENT RELATED FUNCTIONS --------------------------------

		public void SetScreenTitle(bool isEdit)
		{
			// Does nothing before a title label has been built, or when no configuration was
			// found.
			if (titleLabel != null && screenInfo != null)
			{
				if (isEdit)
				{
					titleLabel.Text = Global.AppConfig.GenieHeading(true) + screenInfo.TitleForEdit;
                }
				else
				{
					titleLabel.Text = Global.AppConfig.GenieHeading(true) + screenInfo.TitleForAdd;
                }
			}
		}
		public string GetScreenTitle(bool isEdit)
		{
			// Returns an empty string when no configuration was found; otherwise it gives the add
			// or edit title without the heading prefix.
			if (screenInfo == null)
			{
				return "";
			}
			if (!isEdit) 
			{
				return screenInfo.TitleForAdd;
			}
			return screenInfo.TitleForEdit;
		}

		public bool ValidateRequiredFields()
		{
			EditFieldInterface tmpObject;
			// Checks fields in Hashtable order and returns false at the first required field whose
			// text is empty and stays unresolved. A GenieUserControl gets a PostProcess call first
			// and counts as filled if that yields text; otherwise an error message is shown. Other
			// fields produce a message only for the serials_setup key below, and otherwise return
			// false without a message.
			foreach (string key in fieldCollection.Keys)
			{
				tmpObject = (EditFieldInterface)fieldCollection[key];
				if (tmpObject.IsRequired && string.IsNullOrEmpty(tmpObject.Text))
				{
					bool isErrMsgNeeded = false;
					// The key is the catalog frequency user name and the serial catalog ID user
					// name joined by a dot.
					if (this.screenInfo.Name == "serials_setup" 
						&& key.ToString() == CatalogTextbase.UserCatSerFrequency + "."+ SerialTextbase.UserSerCatID)
						isErrMsgNeeded = true;
					
					// for userControl control interface, the PostProcess method must be called to re-evaluate the required fields
					if (tmpObject.UIControl is GenieUserControl.GenieUserControl)
					{
						tmpObject.PostProcess();
						if (!string.IsNullOrEmpty(tmpObject.Text))
						{
							// this has been resolved by "PostProcess"
							continue;
						}
						isErrMsgNeeded = true; // display the error message

					}

					if (isErrMsgNeeded)
						this.UpdateMessage(ResUtil.GetString("ErrorText_FieldRequired", new object[] { tmpObject.BoxLabel }), EditScreenControl.MessageType.error);
					return false;
				}
			}
			return true;
		}

		public Hashtable CollectCurrentValues()
		{
			// Snapshot of the current input values, keyed by UserName, for text boxes, drop-downs
			// and user controls; Label fields are left out. A field that throws is logged and
			// omitted.
			Hashtable results = new Hashtable();
			EditFieldInterface theFieldInterface;
			foreach (string key in this.fieldCollection.Keys)
			{ 
				try
				{
					theFieldInterface=(EditFieldInterface)this.fieldCollection[key];
					if (theFieldInterface != null)
					{
						if (theFieldInterface.UIControl is DropDownList || theFieldInterface.UIControl is TextBox || theFieldInterface.UIControl is GenieUserControl.GenieUserControl)
						{
							results.Add(key, theFieldInterface.Text);
						}
					}
				} catch (Exception ex)
				{
					Utils.LogErrors(ex);
					Trace.Warn(ex.Message);
				}
			}
			return results;
		}

		public void AssignPersistentDataToUI()
		{
			// Fills persistent text boxes from cookies named by AppName. A "%0d%0a" in the stored
			// value becomes a line break again, and an empty cookie leaves the box unchanged.
			EditFieldInterface textBox;
			string persistValue;

			foreach (string boxName in this.FieldCollection.Keys)
			{
				textBox = (EditFieldInterface)fieldCollection[boxName];
				if (textBox != null)
				{
					if (textBox.IsTextBox && textBox.NeedPersists)
					{
						persistValue = Utils.GetCookie(textBox.AppName);
						if (persistValue != "")
						{
							textBox.Text = persistValue.Replace("%0d%0a", "\r\n");
						}
					}
				}
			}
		}
	}

}
