/*
 * Drives the order edit page, where one order number groups several textbase records, one for each
 * ordered item. Page_Load reads query flags and session state, sets up the EditScreenControl
 * screen and wires its button events. On first load it fills the dropdowns and loads every record
 * that shares the order number into orderSession.ItemTable. That session table holds one row per
 * item plus a trailing grand-total row, which item edits remove and rebuild. Adding, updating or
 * deleting an item changes only this table until AddSave_Command writes each row back, while the
 * receiving and catalog actions write straight to the textbases.
 */
using System;
using System.Data;
using System.Collections;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
	/// <summary>
	/// The page object is rebuilt on every request, so all fields start over each time. State that
	/// must last across postbacks is kept in the session: TextbaseData, OrderSession and OrderInfo.
	/// </summary>
	public class Order_Edit : System.Web.UI.Page 
	{
		/// <summary>
		/// Holds the last search result, read from Session["TextbaseData"]. Its Record table
		/// supplies record offsets for next/previous navigation, and rows are removed from it when
		/// records are deleted here.
		/// </summary>
		protected System.Data.DataSet TextbaseData;
		protected EditScreenControl EditScreenControl1;
		protected System.Web.UI.WebControls.DropDownList ddlSupplier;
		protected System.Web.UI.WebControls.DropDownList ddlOrderType;
		protected System.Web.UI.WebControls.DropDownList ddlPaymentMethod;
		protected System.Web.UI.WebControls.DropDownList ddlCurrency;
		protected System.Web.UI.WebControls.DropDownList ddlOrderStatus;
		protected System.Web.UI.WebControls.DropDownList ddlFrequency;
		protected System.Web.UI.WebControls.DropDownList ddlStatus;
		protected System.Web.UI.WebControls.DataGrid ItemListGrid;
		protected System.Web.UI.WebControls.Label EditTipsHead;
		protected System.Web.UI.WebControls.Label EditTipsBody;

		private static readonly string textbaseName = OrderTextbase.TextbaseName;
		private static readonly string idField = Utils.GetTextbaseID(textbaseName);
		private static readonly string thisPage = "orders_edit.aspx";
		/// <summary>
		/// Edit page used as the target of the next/previous record redirects.
		/// </summary>
		private static string editPage = Utils.GetDefaultEditPage(textbaseName);
		/// <summary>
		/// Noun for orders, used in the page title and in the breadcrumb labels.
		/// </summary>
		private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
		private string borrowerNoun = GenieFieldMaps.Instance.HistoryLink(BorrowerTextbase.TextbaseName);
		private string supplierNoun = GenieFieldMaps.Instance.HistoryLink(SupplierTextbase.TextbaseName);
		private string catalogNoun = GenieFieldMaps.Instance.HistoryLink(BorrowerTextbase.TextbaseName);

		private readonly string DateFormat = GenieAppConfig.Instance.GetDateFormat();
		private readonly string CurrencyFormat = GenieAppConfig.Instance.GetCurrencyFormat();

		/// <summary>
		/// Number of rows in the search result table. It stays 0 when the session has no search
		/// result.
		/// </summary>
		int nRecordCount;
		/// <summary>
		/// Position of the current record within TextbaseData. The value -1 means a new record, or
		/// a record that is not in the result set, and that hides the next and previous buttons.
		/// </summary>
		int nRecordOffset = -1;
		/// <summary>
		/// Per-user order state taken from the session: the current, first and last order numbers,
		/// the item table, the selected item index, the new-item flag, the receiving flag and the
		/// queued deletions.
		/// </summary>
		OrderSession orderSession;
		/// <summary>
		/// Set in Page_Load to "serialreceiving" or "itemreceiving". The item methods use it to
		/// tell receiving fields apart from ordinary item fields.
		/// </summary>
		string receivingSection = "";
		bool isReceiving;
		bool isEdit;
		bool isNewRecord;
		bool isDuplicate;
		bool isSerial;
		bool isFromSearch;
		bool isFromFullDisplay;
		/// <summary>
		/// Record ID from the query string. After a save it is replaced by the ID of the last added
		/// record, and the catalog and item-record handlers overwrite it with the selected row's
		/// ID.
		/// </summary>
		string ordID = "";
		/// <summary>
		/// Suffix appended to item status messages, reminding the user that item changes are not
		/// stored until the order is saved. Built at the end of Page_Load.
		/// </summary>
		string SaveChangesMessage = "";
		private OrderTextbase orderTextbase;
		/// <summary>
		/// Fields that are always fetched and kept as item table columns, even when the screen has
		/// no control for them. Each name is mapped through GenieFieldMaps.AltName before use.
		/// </summary>
		private string[] requiredFields = new string[] { "OrdID", "OrdCatID", "OrdItemNumber", "OrdCatTitle", "OrdNumberOfCopies", "OrdListPrice" };

		#region Web Form Designer generated code
		/// <summary>
		/// Attaches Page_Load to the Load event before base initialisation runs.
		/// </summary>
		override protected void OnInit(EventArgs e) 
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent() 
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Events

		#region Page Events
		/// <summary>
		/// Runs on every request. Order matters: the flags and the receiving section must be
		/// settled before the handlers are wired, and the handlers must be wired before the
		/// postback button events fire. First-load-only work (new session state, dropdowns, record
		/// load) sits inside the !IsPostBack branch.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) 
		{
			// Response.Redirect with one argument ends the response, so a user without edit rights
			// gets no further than this.
			if (!Keys.CanEdit(textbaseName)) 
			{
				Response.Redirect("access_denied.aspx");
			}

			TextbaseData = (DataSet)Session["TextbaseData"];
			if (TextbaseData != null) 
			{
				// The Record table's row count bounds the next/previous navigation further down.
				nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
			}

			EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
			EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");

			orderTextbase = new OrderTextbase();

			// The ID is accepted only when it passes Utils.IsPlainID once quotes are removed.
			// ordID still keeps the raw value here; the quotes are stripped only on the first
			// load. A missing or rejected ID puts the page in new-record mode.
			if (!string.IsNullOrEmpty(Request.Params["RecordID"]) && Utils.IsPlainID(Request.Params["RecordID"].Replace("\"", ""))) 
			{
				ordID = Request.Params["RecordID"];
				nRecordOffset = GetOffset(ordID);
			}
			else 
			{
				isNewRecord = true;
			}
            
			// Duplicate mode loads the source record first, then clears its IDs so that saving
			// creates new records.
			if (Request.Params["Duplicate"] != null && Request.Params["Duplicate"] == "true") 
			{
				isDuplicate = true;
			}

			if (!string.IsNullOrEmpty(Request.Params["FullDisplay"])) 
			{
				isFromFullDisplay = true;
			}

			// Set only from the query string here. A serial order opened without the flag is
			// detected by the lookup below.
			if (!string.IsNullOrEmpty(Request.Params["Serial"])) 
			{
				isSerial = true;
			}
			else 
			{
				isSerial = false;
			}

			// Receiving mode shows the receiving section for every item and enables the
			// mark-received logic.
			if (!string.IsNullOrEmpty(Request.Params["Receiving"])) 
			{
				isReceiving = true;
			}

			// May be null on a first visit or after the session expires. The first-load branch and
			// the postback branch each replace a missing object.
			orderSession = (OrderSession)Session["OrderSession"];

			// A record counts as serial when its serial frequency field holds a value. Only that
			// field is requested, so the query stays small.
			if (!isSerial && !string.IsNullOrEmpty(ordID)) 
			{
				// need to determine whether the order is a serial order or not.
				string[] outputList = new string[1];
				outputList[0] = OrderTextbase.UserOrdSerFrequency;
				// The ID is concatenated straight into the textbase query text.
				XmlElement xRecSet = orderTextbase.QueryX("find OrdID = " + ordID, outputList, null);
				string entry = orderTextbase.GetEntriesX(OrderTextbase.UserOrdSerFrequency, xRecSet);

				if (!string.IsNullOrEmpty(entry)) 
				{
					// there is a frequency, so this is a serial record.
					isSerial = true;
				}
			}

			// update page controls
			try 
			{
				// Serial and item orders use different screen layouts and different receiving
				// sections. Everything after this point reads receivingSection.
				if (isSerial) 
				{
					EditScreenControl1.SetScreenData(OrderTextbase.TextbaseName, "orders_serial_edit", ordID, Keys.CanDelete(Evdanix.Genie.Components.OrderTextbase.TextbaseName), true);
					receivingSection = "serialreceiving";
				}
				else
				{
					EditScreenControl1.SetScreenData(OrderTextbase.TextbaseName, "orders_item_edit", ordID, Keys.CanDelete(Evdanix.Genie.Components.OrderTextbase.TextbaseName), true);
					receivingSection = "itemreceiving";
				}

				// The grid control lives inside the screen control, so the field is reassigned
				// from there on each request.
				ItemListGrid = EditScreenControl1.GetOrdItemListGrid();
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				// On a screen setup failure the control is hidden and the method returns before
				// any handler is wired or any record is loaded.
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(Ex.Message));
				return;
			}

			// set tip text
			if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
				EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;

			// show receiving section if we need to
			if (isReceiving || (orderSession != null && orderSession.ShowReceivingInfo == true)) 
				EditScreenControl1.ShowSection(receivingSection, true);
			else 
			{
				// Clearing the stored flag stops a hidden receiving section from being treated as
				// visible by later item actions in this session.
				if (orderSession != null) orderSession.ShowReceivingInfo = false;
				EditScreenControl1.ShowSection(receivingSection, false);
			}

			// Add button handlers to the screen.
			EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(this.AddSave_Command);
			// Handlers are attached on every request because delegates are not kept between
			// requests. The Load event fires before postback events, so wiring them here lets the
			// click that caused the postback reach its handler.
			EditScreenControl1.OnNewButtonClick += new CommandEventHandler(this.NewButton_Click);
			EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(this.DeleteButton_Click);
			EditScreenControl1.OnNewItemButtonClick += new CommandEventHandler(this.btnNewItem_Click);
			EditScreenControl1.OnAddItemButtonClick += new CommandEventHandler(this.AddItem_Command);
			EditScreenControl1.OnUpdateItemButtonClick += new CommandEventHandler(this.btnUpdateItem_Click);
			EditScreenControl1.OnDeleteItemButtonClick += new CommandEventHandler(this.btnDeleteItem_Click);
			EditScreenControl1.OnNextRecordButtonClick += new CommandEventHandler(this.NextRecord_Command);
			EditScreenControl1.OnPrevRecordButtonClick += new CommandEventHandler(this.PrevRecord_Command);
			EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(this.Duplicate_Command);
			EditScreenControl1.OnMarkReceivedButtonClick += new CommandEventHandler(this.btnMarkReceived_Click);
			EditScreenControl1.OnCreateCatalogButtonClick += new CommandEventHandler(this.btnCreateCatalog_Click);
			EditScreenControl1.OnItemRecordButtonClick += new CommandEventHandler(this.btnItemRecord_Click);
			EditScreenControl1.onItemGridCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.ItemListGrid_ItemCommand);

			// With no record ID, or when duplicating, only Add is offered, since there is no
			// stored order yet to save, delete, copy or navigate from.
			if (ordID == "" || isDuplicate) 
			{
				EditScreenControl1.ShowButtonAndParentCell("add", true);
				EditScreenControl1.ShowButtonAndParentCell("delete", false);
				EditScreenControl1.ShowButtonAndParentCell("new", false);
				EditScreenControl1.ShowButtonAndParentCell("save", false);
				EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
				EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
				EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
			}
			else 
			{
				EditScreenControl1.ShowButtonAndParentCell("add", false);
				EditScreenControl1.ShowButtonAndParentCell("delete", true);
				EditScreenControl1.ShowButtonAndParentCell("new", true);
				EditScreenControl1.ShowButtonAndParentCell("save", true);
				EditScreenControl1.ShowButtonAndParentCell("duplicate", true);

				// Navigation appears only when the record sits in the search results and the
				// request is not the redirect that follows a successful add.
				if (Request.Params["bAddedSuccessfully"] != "true" && nRecordOffset >= 0) 
				{
					EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
					EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
				}
				else 
				{
					EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
					EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
				}
			}

			// only the first time the page is loaded
			if (!IsPostBack) 
			{
				// A first load throws away any order data and item state left in the session by an
				// earlier visit.
				Session["OrderData"] = null;

				orderSession = new OrderSession();
				Session["OrderSession"] = orderSession;

				if (!string.IsNullOrEmpty(ordID)) 
				{
					// Quotes are removed before ordID is used in lookups and in the item queries.
					ordID = ordID.Replace("\"", "");
					// get order number
					orderSession.CurrentOrderNumber = orderTextbase.FindFieldValue(ordID, "OrdOrderNumber", OrderTextbase.UserOrdOrderNumber);

					if (TextbaseData != null) 
					{
						try 
						{
							// Order numbers of the first and last result rows are compared with
							// the current one further down. Order numbers are compared instead of
							// row IDs because several rows can belong to one order. A lookup
							// failure is only logged and leaves the bounds unset.
							string id = TextbaseData.Tables["Record"].Rows[0]["OrdID"].ToString();
							orderSession.FirstOrderNumber = orderTextbase.FindFieldValue(id, "OrdOrderNumber", OrderTextbase.UserOrdOrderNumber);

							id = TextbaseData.Tables["Record"].Rows[nRecordCount - 1]["OrdID"].ToString();
							orderSession.LastOrderNumber = orderTextbase.FindFieldValue(id, "OrdOrderNumber", OrderTextbase.UserOrdOrderNumber);
						}
						catch (System.Exception Ex) 
						{
							Utils.LogErrors(Ex);
						}
					}

					// Disable the previous button if user is at the first record
					if (orderSession.CurrentOrderNumber == orderSession.FirstOrderNumber) 
					{
						// At the first order of the result set the previous button is disabled;
						// the next button is handled the same way at the last.
						EditScreenControl1.EnableButton("prevrecord", false);
					}

					// Disable the next button if user is at the last record
					if (orderSession.CurrentOrderNumber == orderSession.LastOrderNumber) 
					{
						EditScreenControl1.EnableButton("nextrecord", false);
					}
				}

				// get supplier and formal dropdown lists
				InitSupplierList();
				// The dropdowns are filled before GetRecordValues. Loading a record selects
				// dropdown entries by text or value, and appends any it cannot match, so the lists
				// must already exist.
				InitOrderTypeList();
				InitPaymentMethodsList();
				InitCurrenciesList();
				InitOrderStatusList();
				InitSerialFrequencyList();

				// get record
				bool result = GetRecordValues(orderSession.CurrentOrderNumber, ordID);

				// A false result means there was neither an order number nor an ID, or loading
				// threw an exception, and the screen then shows new-record defaults. A query that
				// finds nothing still returns true.
				if (result) 
				{
					// populate item grid and finish initializing the UI
					SetupItemListGrid(false);

					// Duplicate clearing runs after the item grid is filled, because it rewrites
					// the item rows' IDs and then reselects an item.
					if (isDuplicate) ClearDuplicateFields();
				}
				else 
				{
					// nothing was found, display default values for a new record

					// default status to new
					SetStatus("new");

					// check if there are receiving fields to be hidden
					if (!isReceiving) 
					{
						// For a new record the receiving section for the order kind is hidden,
						// unless the page is in receiving mode.
						if (!isSerial) 
						{
							EditScreenControl1.ShowSection("itemreceiving", false);					
						}
						else 
						{
							EditScreenControl1.ShowSection("serialreceiving", false);
						}
					}

					// set default values in fields
					EditFieldInterface fi = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdNumberOfCopies);
					// A new item starts with one copy, which is also the value CalculateTotal
					// multiplies by.
					if (fi != null) 
						fi.Text = "1";

					EditScreenControl1.AssignPersistentDataToUI();
				}
			}
			else 
			{
				// On a postback after the session expired, a fresh empty OrderSession is stored.
				// Its item table is then null, which SetupItemListGrid tolerates.
				if (orderSession == null) 
				{
					orderSession = new OrderSession();
					Session["OrderSession"] = orderSession;
				}

				// The grid is rebound on each postback so its rows and selected index follow the
				// session table.
				SetupItemListGrid(false);
			}

			// check to see which field should have focus
			if (!string.IsNullOrEmpty(Request.Params["RecordID"])) 
			{
				// Any RecordID in the query string counts as arriving from a search and as editing
				// an existing order; this affects the breadcrumbs and the button set.
				isFromSearch = true;
				isEdit = true;
			}
			
			// A known current order number also means edit mode. That covers postbacks where the
			// query string carries no RecordID.
			if (orderSession.CurrentOrderNumber != null && orderSession.CurrentOrderNumber.Length != 0)
				isEdit = true;
			
			// Duplicate always ends up in add mode, even though a source record was loaded.
			if (isDuplicate) 
				isEdit = false;
			
			// set focus to order number
			EditFieldInterface fie = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdOrderNumber);
			// Focus goes to the order number field, or to the item number field when the screen
			// has no order number field.
			if (fie != null) 
				SetFocus(fie.UIControl);
			else 
			{
				EditFieldInterface item = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdItemNumber);
				if (item != null)
					SetFocus(item.UIControl);
			}

			// Applies the title, the add/save buttons, the breadcrumbs and the item buttons for
			// the final isEdit value.
			SetupButtonAndDisplayProperty();

			// update the message
			string buttonText = "Save";

			Button btnSave;
			// The reminder names whichever button currently saves the order: Save in edit mode,
			// Add otherwise. It falls back to "Save" when that button is missing or hidden.
			if (isEdit) 
				btnSave = EditScreenControl1.GetButton("save");
			else 
				btnSave = EditScreenControl1.GetButton("add");
		
			if (btnSave != null && btnSave.Visible == true) 
				buttonText = btnSave.Text;

			SaveChangesMessage = " " + ResUtil.GetString("StatusText_OrderNeedSave", buttonText);
			// Binds the page's data-binding expressions after all state has been settled.
			DataBind();
		}

		#endregion
		#region Item grid commands
		/// <summary>
		/// Binds the grid to orderSession.ItemTable and restores the selection. It does nothing
		/// when the table is null. An empty table hides the grid.
		/// </summary>
		private void SetupItemListGrid(bool updateIndex) 
		{
			// need to persists ItemTable and SelectedItemIndex
			if (orderSession.ItemTable != null) 
			{
				ItemListGrid.DataSource = orderSession.ItemTable;
				ItemListGrid.DataBind();

				if (orderSession.ItemTable.Rows.Count < 1) 
				{
					ItemListGrid.Visible = false;
				}
				else 
				{
					ItemListGrid.Visible = true;
				}
				ItemListGrid.DataBind();
				
				// We need to make sure the index is updated if user adds a new item,
				// because after adding a new one, orderSession.SelectedItemIndex is -1
				// so in SelectItem(index) orderSession.IsCurrentItemNew is set to true.
				if (updateIndex) 
				{
					// With two items plus the grand-total row there are 3 rows, so Count - 2 = 1
					// selects the item that was just added, which sits right before the total row.
					ItemListGrid.SelectedIndex = orderSession.ItemTable.Rows.Count - 2;
					orderSession.SelectedItemIndex = ItemListGrid.SelectedIndex;
				}
				else 
				{
					// Restores the selection stored in the session. -1 leaves no row selected.
					ItemListGrid.SelectedIndex = orderSession.SelectedItemIndex;
				}
			}
		}

		/// <summary>
		/// Handles the grid's own commands. Only EditItem is acted on: it loads that row into the
		/// item fields and clears the message area.
		/// </summary>
		protected void ItemListGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "EditItem") 
			{
				int itemIndex = e.Item.ItemIndex;
				SelectItem(itemIndex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"), EditScreenControl.MessageType.none);
			}
		}
		#endregion

		#region init dropdown lists
		// get all suppliers and populate ddlSupplier
		private void InitSupplierList() 
		{
			// Fills the supplier dropdown with a blank entry followed by every supplier, name as
			// text and SuppID as value. It then selects the current order's supplier. It returns
			// early when the screen shows the supplier as something other than a dropdown.
			int nSupplierCount = 0;
			ddlSupplier = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSuppID);
			if (ddlSupplier == null) 
				return;
			
			XmlNodeList xRecSet = null;
			string suppID = "";

			SupplierTextbase suppTextbase = new SupplierTextbase();

			try 
			{
				if(ordID != "")
				{
					// The stored OrdSuppID of the current record, used for the selection at the
					// end.
					suppID = orderTextbase.FindFieldValue(ordID, "OrdSuppID", OrderTextbase.UserOrdSuppID);
				}

				string[] outputList = new string[2];
				outputList[0] = SupplierTextbase.UserSuppName;
				outputList[1] = "SuppID";

				// Lists every supplier, returning its name and ID.
				XmlElement xMainReSet = suppTextbase.QueryX("find SuppID = *", outputList, outputList);
				xRecSet = suppTextbase.RecordNodes(xMainReSet);
				nSupplierCount = xRecSet.Count;
			}
			catch (System.Exception Ex) 
			{
				// A failed query is logged and reported, and the list then holds only the blank
				// entry because nSupplierCount stays 0.
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Finding", supplierNoun.ToLower()) + Ex.Message, EditScreenControl.MessageType.error);
			}

			// Index 0 is the blank entry with an empty value, so each supplier i is stored at
			// index i + 1.
			ddlSupplier.Items.Clear();
			ddlSupplier.Items.Add("");
			ddlSupplier.Items[0].Value = "";
			
			for (int i=0; i<nSupplierCount; i++) 
			{
				ddlSupplier.Items.Add(xRecSet[i].SelectSingleNode("inmr0:" + SupplierTextbase.UserSuppName, suppTextbase.NamespaceManager).InnerText);
				ddlSupplier.Items[i+1].Value = xRecSet[i].SelectSingleNode("inmr0:SuppID", suppTextbase.NamespaceManager).InnerText;
				ddlSupplier.Enabled = true;
			}

			try 
			{
				// The stored ID is selected only when it parses as an integer. For example, "42"
				// selects the entry whose value is "42", while an empty or non-numeric ID throws
				// and leaves the blank entry selected.
				int.Parse(suppID);
				ddlSupplier.SelectedValue = suppID;
			}
			catch (System.Exception)
			{
				// do nothing, supplyID was not found or not a number
			}	
		}

		// get all available order types and populate ddlOrderType
		private void InitOrderTypeList() 
		{
			// Fills the order-type dropdown from configuration, with a leading blank entry. Each
			// row flagged IsDefault selects itself, so when several rows are flagged the last one
			// wins.
			ddlOrderType = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdOrderType);
			if (ddlOrderType == null) 
				return;

			DataTable dt =	GenieAppConfig.Instance.GetOrderTypes();

			ddlOrderType.Items.Add("");
			for(int i = 0; i < dt.Rows.Count; i++) 
			{
				ddlOrderType.Items.Add(dt.Rows[i]["Value"].ToString());
				if (dt.Rows[i]["IsDefault"].ToString().ToLower() == "true") 
				{
					ddlOrderType.SelectedIndex = ddlOrderType.Items.Count-1;
				}
			}
		}

		// get all available payment methods and populate ddlPaymentMethod
		private void InitPaymentMethodsList() 
		{
			// Same pattern as the order types, but with no blank entry, so the first payment
			// method is selected when no row is flagged as default.
			ddlPaymentMethod = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdPaymentMethod);
			if (ddlPaymentMethod == null) 
				return;
			
			DataTable dt =	GenieAppConfig.Instance.GetPaymentMethods();

			for(int i = 0; i < dt.Rows.Count; i++) 
			{
				ddlPaymentMethod.Items.Add(dt.Rows[i]["Value"].ToString());
				if (dt.Rows[i]["IsDefault"].ToString().ToLower() == "true") 
				{
					ddlPaymentMethod.SelectedIndex = ddlPaymentMethod.Items.Count-1;
				}
			}
		}

		// get all available currencies and populate ddlCurrency
		private void InitCurrenciesList() 
		{
			// Fills the currency list. There is no blank entry, and the last row flagged as
			// default is selected.
			ddlCurrency = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdCurrency);
			if (ddlCurrency == null) 
				return;
			
			DataTable dt =	GenieAppConfig.Instance.GetCurrencies();

			for(int i = 0; i < dt.Rows.Count; i++) 
			{
				ddlCurrency.Items.Add(dt.Rows[i]["Value"].ToString());
				if (dt.Rows[i]["IsDefault"].ToString().ToLower() == "true") 
				{
					ddlCurrency.SelectedIndex = ddlCurrency.Items.Count-1;
				}
			}
		}

		// get all available order statuses and populate ddlOrderStatus
		private void InitOrderStatusList() 
		{
			// Fills the status dropdown from configuration nodes: the Display attribute becomes
			// the text and the Usage attribute the value. SetStatus later matches on the value,
			// while PopulateItemFromDataRow matches on the text.
			ddlStatus = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdStatus);
			if (ddlStatus == null) 
				return;

			int i = 0;
			XmlNodeList list = GenieAppConfig.Instance.GetOrderStatus();
			foreach (XmlNode node in list) 
			{
				string display;
				if (node.Attributes["Display"] != null) 
					display = node.Attributes["Display"].Value.ToString();
				else 
					display = "";

				string usage;
				if (node.Attributes["Usage"] != null) 
					usage = node.Attributes["Usage"].Value.ToString();
				else 
				{
					// Nodes without a Usage attribute get a running number that advances only on
					// such nodes. For example, nodes with Usage "new", no Usage and no Usage get
					// the values "new", "0" and "1".
					usage = i.ToString();
					i++;
				}
					
				ListItem li = new ListItem(display, usage);
				ddlStatus.Items.Add(li);
			}
		}

		// get all available frequencies and populate ddlFrequency
		private void InitSerialFrequencyList() 
		{
			// Fills the serial frequency list from configuration. The last default-flagged row is
			// selected, and with no flag the first entry is.
			ddlFrequency = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSerFrequency);
			if (ddlFrequency == null) 
				return;

			DataTable dt =	GenieAppConfig.Instance.GetSerialFrequency();

			for(int i = 0; i < dt.Rows.Count; i++) 
			{
				ddlFrequency.Items.Add(dt.Rows[i]["Value"].ToString());
				if (dt.Rows[i]["IsDefault"].ToString().ToLower() == "true") 
				{
					ddlFrequency.SelectedIndex = ddlFrequency.Items.Count-1;
				}
			}
		}
		#endregion

		#region Button click methods

		// get offset of the current record
		protected int GetOffset(string RecID) 
		{
			// Position of the record within TextbaseData. Callers treat a negative result as not
			// found.
			return Utils.GetOffset(RecID, Evdanix.Genie.Components.OrderTextbase.TextbaseName, TextbaseData);
		}

		// new
		private void NewButton_Click(object sender, CommandEventArgs e) 
		{
			// Starts a blank order on a fresh page load, keeping the Serial flag so the same
			// screen layout is used. The receiving flag is cleared first so the new page starts
			// with the section hidden.
			string actionPage = "orders_edit.aspx";
			if (!string.IsNullOrEmpty(Request.Params["Serial"])) 
			{
				actionPage += "?Serial=" + Request.Params["Serial"];
			}

			orderSession.ShowReceivingInfo = false;

			Response.Redirect(actionPage);
		}

		// delete
		private void DeleteButton_Click(object sender, CommandEventArgs e) 
		{
			// Deletes every record that carries the current order number. It treats the delete as
			// complete only when that count equals the number of saved items in the table.
			string[] outputList = {"OrdID"};
			int numDeleted = 0;

			try 
			{
				// Double quotes in the order number are replaced by spaces so they cannot end the
				// quoted value in the query text.
				numDeleted = orderTextbase.DeleteX("find '" + OrderTextbase.UserOrdOrderNumber + "' = \"" + orderSession.CurrentOrderNumber.Replace("\"", " ") + "\"", outputList);
			}
			catch (Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + Ex.Message, EditScreenControl.MessageType.error);
			}

			// Only rows with a real ID count as saved. If some records were not deleted, the
			// textbase errors are shown and the session state is left unchanged.
			if (numDeleted == GetNumberOfSavedItems()) 
			{
				// delete items in the TextbaseData
				for (int i=0; i<orderSession.ItemTable.Rows.Count; i++) 
				{
					string id = orderSession.ItemTable.Rows[i]["OrdID"].ToString();
					if (id != "" && id != "-1") 
					{
						// Each deleted record is also removed from the cached search result, so
						// later navigation and result counts skip it.
						int offset = GetOffset(id);
						if (offset >= 0) 
							TextbaseData.Tables["Record"].Rows[offset].Delete();
					}
				}
				Session["TextbaseData"] = TextbaseData;

				// Resets the session to an empty new order before leaving the page.
				orderSession.CurrentOrderNumber = "";
				orderSession.SelectedItemIndex = -1;
				orderSession.IsCurrentItemNew = true;

				// clear out items table
				orderSession.ItemTable = NewItemTable();
				SetItemButtonVisibility(orderSession.SelectedItemIndex);

				// check number of records left after the delete, and go to the appropriate page
				string numRecs = Utils.GetParamValue("LastResult", "TotalRecords");
				// The result total stored for the last search, when present, replaces the local
				// row count. For example, a total of 5 with 2 records deleted leaves 3, which
				// leads back to the results page. A count of 0 or less leads to the search page
				// instead.
				if (numRecs != "") 
				{
					nRecordCount = int.Parse(numRecs);
				}

				if ((nRecordCount - numDeleted) > 0) 
				{
					Response.Redirect(ConstructReportURL("QBE_QUERY"));
				}
				else if ((nRecordCount - numDeleted) <= 0) 
				{
					Response.Redirect(ConstructSearchURL(true));
				}
				else 
				{
					Response.Redirect("orders_edit.aspx");
				}
			}
			else 
			{
				string errorsExist = orderTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"), true);
				if (errorsExist != "") 
					EditScreenControl1.UpdateMessage(errorsExist, EditScreenControl.MessageType.error);
			}
		}

		// duplicate
		private void Duplicate_Command(object sender, CommandEventArgs e) 
		{
			// Reloads this page with the same record and Duplicate=true, carrying the serial and
			// receiving flags, so Page_Load loads the record and then ClearDuplicateFields strips
			// its identity.
			string actionPage = thisPage + "?RecordID=" + ordID + "&Duplicate=true";
			if (isSerial) 
			{
				actionPage += "&Serial=true";
			}

			if (isReceiving) 
			{
				// The value keeps its literal quotes, the same form used by the other receiving
				// links on this page.
				actionPage += "&Receiving=\"true\"";
			}

			Response.Redirect(actionPage);
		}

		// clear fields when action is Duplicate
		private void ClearDuplicateFields() 
		{
			// Turns the loaded order into an unsaved copy. It clears the order number and all item
			// IDs so that saving adds new records, resets the status and item UI, clears fields
			// marked ClearOnDuplicate, and removes RecordID from the request.
			ordID = "";
			orderSession.CurrentOrderNumber = "";
			orderSession.CurrentOrdID = "";

			// The loop stops at Count - 1 to skip the trailing grand-total row. An empty OrdID
			// makes AddSave_Command call CreateRecord() instead of updating.
			for (int i = 0; i < orderSession.ItemTable.Rows.Count - 1; i++) 
			{
				// set item fields ID to empty
				orderSession.ItemTable.Rows[i]["OrdID"] = "";
			}

			// clear out Order Number field
			EditFieldInterface tb = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdOrderNumber);
			// The order number must be typed again; otherwise the duplicate-number check on add
			// would reject it.
			tb.Text = "";

			// set status back to new 
			SetStatus("new");

			// setup UI for item fields and such
			ResetItemUI();

			// update UI
			if (orderSession.SelectedItemIndex >= 0) 
				SelectItem(orderSession.SelectedItemIndex);
			else 
			{
				// With no previous selection, the first item is shown.
				SelectItem(0);
			}

			// remove record id from url
			PropertyInfo isrreadonly = typeof(System.Collections.Specialized.NameValueCollection).GetProperty("IsReadOnly",System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			// Request.QueryString is read-only. The collection's non-public IsReadOnly property is
			// switched off just long enough to remove RecordID, then switched back on.
			isrreadonly.SetValue(Request.QueryString, false, null);
			Request.QueryString.Remove("RecordID");
			isrreadonly.SetValue(Request.QueryString, true, null);

			// loop through all clearable fields and clear them
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach(object key in FieldCollection.Keys) 
			{
				// Each field's ClearOnDuplicate setting decides whether its value carries over to
				// the copy.
				EditFieldInterface ctl = (EditFieldInterface)FieldCollection[key];
				if (ctl.ClearOnDuplicate) 
				{
					ctl.Text = "";
				}
			}
		}

		// return the total number of items in orderSession.ItemTable that have a real ID
		private int GetNumberOfSavedItems() 
		{
			// Counts the item rows that have a stored record. Empty and "-1" IDs mark unsaved
			// items and are not counted, and the grand-total row has an empty ID. For example, IDs
			// "17", "-1" and "" give 1.
			int nCount = 0;

			for (int i = 0; i < orderSession.ItemTable.Rows.Count; i++) 
			{
				string itemID = orderSession.ItemTable.Rows[i]["OrdID"].ToString();

				if (itemID != "" && itemID != "-1") 
				{
					nCount += 1;
				}
			}

			return nCount;
		}
		#endregion

		#region Select records
		// returns true if query is successful (even if no record was found), otherwise returns false
		private bool GetRecordValues(string OrderNumber, string OrdID)
		{
			// Loads an order into orderSession.ItemTable, by order number when one is given and
			// otherwise by record ID. It returns false when neither is given or when an exception
			// occurs, and true otherwise, including when the order number matched nothing.
			if (string.IsNullOrEmpty(OrderNumber) && string.IsNullOrEmpty(OrdID)) return false;
			
			string[] outputList = {"OrdID"};

			try 
			{
				// Starts an empty item table, so rows from an earlier load are never mixed in.
				orderSession.ItemTable = NewItemTable();
				
				// populate order information
				if (!string.IsNullOrEmpty(OrderNumber))
				{
					// query textbase by order number
					XmlElement xRecSet = orderTextbase.QueryX("find '" + OrderTextbase.UserOrdOrderNumber + "' = \"" + OrderNumber.Replace("\"", " ") + "\"", outputList, outputList);
					// Every record that shares the order number is one item of the order; only
					// their IDs are fetched here.
					int numRecs = orderTextbase.NumRecs(xRecSet);
						
					if (numRecs >= 1) 
					{
						// loop through each record
						XmlNodeList theNodeList = xRecSet.SelectNodes("//inmr0:OrdID", orderTextbase.NamespaceManager);
						// Each record is loaded in turn. Its position i tells
						// GetRecordValuesByOrdID whether to fill the order-level fields (first
						// record only) and which item to show.
						for (int i = 0; i < theNodeList.Count; i++)
						{
							XmlNode node = theNodeList[i];
							GetRecordValuesByOrdID(OrdID, node.InnerText, i);
						}

						// The grand total is appended once, after all the items.
						AddGrandTotal();
						SetupItemListGrid(false);
					}
					else 
					{
						// The error names the order number field by its configured label.
						string cap = GenieFieldMaps.Instance.AltLabel(textbaseName, "OrdOrderNumber", "Order Number");
						string errorMsg = ResUtil.GetString("ErrorText_RecordLoad") + "<br />";

						if (numRecs == 0) 
						{
							errorMsg += ResUtil.GetString("ErrorText_RecordFoundNone", cap, orderSession.CurrentOrderNumber);
						}
						EditScreenControl1.UpdateMessage(errorMsg, EditScreenControl.MessageType.error);
						// Returns true even though nothing was found, so Page_Load does not switch
						// to new-record defaults.
						return true;	// nothing was found
					}
				}
				else if (!string.IsNullOrEmpty(ordID)) 
				{
					// get record by order id
					GetRecordValuesByOrdID(ordID, ordID, 0);
					AddGrandTotal();
					SetupItemListGrid(false);
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + Ex.Message, EditScreenControl.MessageType.error);
				// Load errors are shown with the exception text and reported as false.
				return false;
			}

			return true;
		}

		// query textbase for order / item info using OrdID, and update UI
		private void GetRecordValuesByOrdID(string ActiveOrdID, string CurrentOrdID, int i) 
		{
			// Build sting array that contains all of the fields that need to be reitrieved when
			// formatting for the query/display
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			// The query requests every screen field plus each required field that the screen
			// lacks. For example, 10 screen fields with OrdCatID and OrdListPrice missing give an
			// array of 12.
			int nArraySize = FieldCollection.Count;
			foreach (string Field in requiredFields) 
			{
				string fieldName = GenieFieldMaps.Instance.AltName(Evdanix.Genie.Components.OrderTextbase.TextbaseName, Field);
				if (FieldCollection[fieldName] == null) 
				{
					nArraySize += 1;
				}
			}
			
			string[] outputList = new string[nArraySize];
			int nIndex = 0;
			// Screen field names come first in the array, followed by the required fields that
			// have no control.
			foreach (object key in FieldCollection.Keys) 
			{
				outputList[nIndex++] = key.ToString();
			}

			foreach (string Field in requiredFields) 
			{
				string fieldName = GenieFieldMaps.Instance.AltName(Evdanix.Genie.Components.OrderTextbase.TextbaseName, Field);
				if (FieldCollection[fieldName] == null) 
				{
					outputList[nIndex++] = fieldName;
				}
			}

			// query textbase
			XmlElement xRecSetItem = orderTextbase.QueryX("find OrdID = " + CurrentOrdID, outputList, null);

			// Order-level fields are shared by all records of the order, so they are filled only
			// from the first record.
			if (i == 0) 
			{
				foreach (object key in FieldCollection.Keys) 
				{
					EditFieldInterface fnc = (EditFieldInterface)FieldCollection[key];
					if (fnc != null && fnc.SectionName == "order") 
					{
						// Non-dropdown controls get the stored text directly, except the supplier,
						// which is stored as an ID and shown as a name.
						if (fnc.UIControl.GetType().ToString() != "System.Web.UI.WebControls.DropDownList") 
						{
							if (fnc.AppName == "OrdSuppID") 
							{
								// get supplier name - expected input is supplID
								fnc.Text = GetSupplierName(orderTextbase.GetEntriesX(fnc.AppName, xRecSetItem));
							}
							else
							{
								fnc.Text = orderTextbase.GetEntriesX(fnc.AppName, xRecSetItem);
							} 
						}
						else 
						{
							// get current entry for dropdown list fields from the textbase
							string currentEntry = orderTextbase.GetEntriesX(fnc.AppName, xRecSetItem);
							// Stored values that are not in the dropdown are appended and
							// selected, so the stored data is still shown and saved back.
							DropDownList currentDropList = EditScreenControl1.GetDropDownList(fnc.UserName);

							if (currentDropList != null) 
							{
								int index;
								// Most dropdowns match on display text. The supplier dropdown
								// matches on value because it stores SuppID.
								if (fnc.AppName != "OrdSuppID")
                                    index = Utils.FindItemByText(currentDropList, currentEntry);
								else	// OrdSuppID is using value instead
									index = Utils.FindItemByValue(currentDropList, currentEntry);
								if (index != -1) 
								{
									currentDropList.SelectedIndex = index;
								} 
								else 
								{
									// add the item to the dropdown list
									currentDropList.Items.Add(currentEntry);
									currentDropList.SelectedIndex = currentDropList.Items.Count - 1;
									
									if (fnc.AppName == "OrdSuppID") 
									{
										// An unknown supplier ID is shown as the ID followed by a
										// not-found notice. The value stays the raw ID, so saving
										// keeps it.
										string error = currentEntry + ' ' + ResUtil.GetString("ErrorText_SupplierNotFound");
										currentDropList.Items[currentDropList.Items.Count - 1].Text = error;

										// special case, since OrdSuppID uses value not text, need to set value too
										currentDropList.Items[currentDropList.Items.Count - 1].Value = currentEntry;
										currentDropList.SelectedIndex = currentDropList.Items.Count - 1;
									}
								}
							}
						}
					}
				}
			}
			
			// populate the "item" table, and update UI with item info if this is the current order
			int itemTableIndex = AddItemFromXML(xRecSetItem);

			// With no active ID (loading by order number alone), the first item is shown.
			// Otherwise, the item whose ID matches the requested one is shown and marked as an
			// existing item.
			if ((ActiveOrdID == null || ActiveOrdID == "") && i == 0) 
			{
				PopulateItemFromDataRow(itemTableIndex);
				orderSession.SelectedItemIndex = itemTableIndex;
			}
			else if (ActiveOrdID == CurrentOrdID) 
			{
				orderSession.IsCurrentItemNew = false;
				PopulateItemFromDataRow(itemTableIndex);
				orderSession.SelectedItemIndex = itemTableIndex;
				SetItemButtonVisibility(orderSession.SelectedItemIndex);
				DataBind();
			}
		}

		// return the index of the newly created table row
		private int AddItemFromXML(XmlElement xRecSet) 
		{
			// Adds one item row built from a query result and returns its index. Item fields,
			// requestor name and required fields are filled in, plus receiving fields when
			// relevant, and the row total is computed.
			DataTable dtItems = orderSession.ItemTable;
			DataRow newRow = dtItems.NewRow();
			dtItems.Rows.Add(newRow);

			string temp = orderTextbase.GetEntriesX("OrdID", xRecSet);
			newRow["OrdID"] = temp;

			// A catalog link is read only when the table has that column. The item-records lookup
			// runs only when a catalog ID exists.
			if (dtItems.Columns.Contains(OrderTextbase.UserOrdCatID))
			{
				// get catID from the order
				newRow[OrderTextbase.UserOrdCatID] = orderTextbase.GetEntriesX("OrdCatID", xRecSet);

				// get item id from the items textbase
				if (dtItems.Columns.Contains("ItemOrdID") && newRow[OrderTextbase.UserOrdCatID].ToString() != "")
				{
					// A non-empty ItemOrdID means an item record already exists for this order
					// line, which disables the create-item button later.
					newRow["ItemOrdID"] = GetItemFromItemsTextbase(newRow[OrderTextbase.UserOrdCatID].ToString(), temp);
				}
			}

			string dateReceived = "";
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach (object key in FieldCollection.Keys) 
			{
				EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
				// Only item-section fields are copied here; order fields live in the screen
				// controls, and receiving fields are handled below.
				if (efc.SectionName != "order" && efc.SectionName != receivingSection)
				{
					newRow[efc.UserName] = orderTextbase.GetEntriesX(efc.AppName, xRecSet);

					// The row stores the requestor ID and also the borrower's name, which is what
					// the item fields display and edit.
					if (efc.UserName == OrderTextbase.UserOrdReqID && newRow[OrderTextbase.UserOrdReqID].ToString() != "") 
					{
						// need to join with borrowers textbase to get borrower number
						newRow["BorrName.OrdReqID"] = GetRequestorName(newRow[OrderTextbase.UserOrdReqID].ToString());
					}
				}
				else if (efc.SectionName == receivingSection && efc.UserName == OrderTextbase.UserOrdDateReceived) 
				{
					// The received date is captured so receiving fields are loaded even outside
					// receiving mode when the item has already been received.
					dateReceived = orderTextbase.GetEntriesX(efc.AppName, xRecSet);
				}
			}

			// Required fields without a screen control are still filled, so the totals and the
			// header info can read them.
			foreach (string Field in requiredFields) 
			{
				string fieldName = GenieFieldMaps.Instance.AltName(OrderTextbase.TextbaseName, Field);
				if (FieldCollection[fieldName] == null)
				{
					newRow[fieldName] = orderTextbase.GetEntriesX(fieldName, xRecSet);
				}
			}

			// Receiving values are copied only in receiving mode or for items that have a received
			// date.
			if (isReceiving || dateReceived != "") 
			{
				foreach (object key in FieldCollection.Keys) 
				{
					EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
					if (efc.SectionName == receivingSection)
					{
						newRow[efc.UserName] = orderTextbase.GetEntriesX(efc.AppName, xRecSet);
					}
				}
			}
			CalculateTotal(ref newRow);
			// The new row is always last, so its index is Count - 1.
			return orderSession.ItemTable.Rows.Count - 1;
		}
		#endregion

		#region Item methods
		// add an item to the order information from the UI, and return the DataRow with updated correct ID
		private DataRow AddItemFromUI()
		{
			// Appends the item currently in the UI as a new row and rebuilds the grand total. It
			// then selects the new row and returns it so the caller can mark its ID.
			DataTable dtItems = orderSession.ItemTable;
			if (dtItems == null) 
			{
				dtItems = NewItemTable();
				orderSession.ItemTable = dtItems;
			}
			
			// Removes the trailing grand-total row before adding, so the new item goes before the
			// total.
			if (dtItems.Rows.Count > 1) 
				dtItems.Rows.Remove(dtItems.Rows[dtItems.Rows.Count-1]);
			
			DataRow newRow = dtItems.NewRow();
			// An empty OrdID marks the row as unsaved.
			newRow["OrdID"] = "";
			dtItems.Rows.Add(newRow);
			getItemFromUI(ref newRow, "additem");
			CalculateTotal(ref newRow);
			AddGrandTotal();

			// Selects the row just before the new total row, which is the added item.
			SetupItemListGrid(true);

			orderSession.IsCurrentItemNew = false;

			SetItemButtonVisibility(orderSession.SelectedItemIndex);
			// Count - 2 is the new item's index, now that the total row follows it.
			UpdateOrderInfo(dtItems.Rows.Count-2);
			DataBind();

			return newRow;
		}

		/// <summary>
		/// Copies the UI into the row at index, recomputes its total and rebuilds the grand total.
		/// It returns false only when there is no item table.
		/// </summary>
		private bool UpdateItemFromUI(int index)
		{
			DataTable dtItems = orderSession.ItemTable;
			if (dtItems == null) 
				return false;
			
			DataRow itemRow = dtItems.Rows[index];
			
			getItemFromUI(ref itemRow, "updateitem");
			CalculateTotal(ref itemRow);

			// The old grand-total row is dropped and rebuilt so it reflects the changed item.
			if (dtItems.Rows.Count > 1) 
			{
				dtItems.Rows.Remove(dtItems.Rows[dtItems.Rows.Count-1]);
			}
			AddGrandTotal();

			UpdateOrderInfo(index);
			ItemListGrid.DataBind();

			return true;
		}

		// figure out the item total
		private void CalculateTotal(ref DataRow itemRow) 
		{
			// Stores the item total in the row's Total column as text: price times copies
			// formatted with CurrencyFormat, 0 when there is no price, or the error text when
			// parsing fails. For example, price "12.50" and 3 copies give 37.50 in the configured
			// format.
			string total;

			// sum up cost for each copy
			string SumItemString = itemRow[OrderTextbase.UserOrdListPrice].ToString();
			// An empty price means the item has no cost yet, so the total is 0 and no error is
			// shown.
			if (SumItemString.Length == 0) 
			{
				itemRow["Total"] = 0;
				return;
			}

			decimal SumItem = 0;

			int copies = 1;
			string error = "";

			// get user's current culture
			try 
			{
				// Prices are parsed with the application's currency parser. A parse failure
				// becomes the row's error text instead of a total.
				SumItem = Utils.GenieCurrencyParser(itemRow[OrderTextbase.UserOrdListPrice].ToString());
			}
			catch (System.Exception Ex)
			{
				Utils.LogErrors(Ex);
				error = ResUtil.GetString("ErrorText_OrderInvalidPrice", itemRow[OrderTextbase.UserOrdListPrice].ToString());
			}

			// calculate total for the item
			try 
			{
				// Both parse errors are collected, joined by a line break, so a row with a bad
				// price and bad copies shows both.
				copies = Convert.ToInt32(itemRow[OrderTextbase.UserOrdNumberOfCopies].ToString());
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				if (error != "") error += "\r\n";
				error += ResUtil.GetString("ErrorText_OrderInvalidNumCopies", itemRow[OrderTextbase.UserOrdNumberOfCopies].ToString());
			}

			if (error == "") 
			{
				decimal totalCost = SumItem * copies;
				total = totalCost.ToString(CurrencyFormat);
			}
			else 
				total = error;

			itemRow["Total"] = total;
		}

		// calcuate the grand total - should be recalculated whenever the items table is updated
		private void AddGrandTotal()
		{
			// Sums the item Total values and appends a grand-total row. Callers must first remove
			// any previous total row.
			decimal totalAmt = 0;

			for (int i=0; i<orderSession.ItemTable.Rows.Count; i++) 
			{
				string rowTotal = orderSession.ItemTable.Rows[i]["Total"].ToString();

				// get user's current culture
				try 
				{
					// Totals that hold error text fail to parse; they are logged and add nothing
					// to the sum.
					totalAmt += Utils.GenieCurrencyParser(rowTotal);
				}
				catch (System.Exception Ex) 
				{
					Utils.LogErrors(Ex);
				}
			}

			// add the grand total
			if (orderSession.ItemTable.Rows.Count > 0) 
			{
				// The total row is filled by column position. The label goes into column 2, and
				// columns 0 and 1, ItemOrdID and Total, stay empty. A table with no items gets no
				// total row.
				DataRow newRow = orderSession.ItemTable.NewRow();
				newRow[0] = "";
				newRow[1] = "";
				newRow[2] = ResUtil.GetString("LabelText_GrandTotal", totalAmt.ToString(CurrencyFormat));
				newRow[3] = "";
				newRow[4] = "";
				newRow[5] = "";
				orderSession.ItemTable.Rows.Add(newRow);
			}
		}

		/// <summary>
		/// Removes an item row from the table, rebuilds the grand total and picks the item to show
		/// next. Deletion from the textbase happens only on the next save, through DeleteList.
		/// </summary>
		private bool DeleteItem(DataRow itemRow) 
		{
			DataTable dtItems = orderSession.ItemTable;
			if (dtItems == null) 
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_OrderNoItems"), EditScreenControl.MessageType.error);
				return false;
			}

			dtItems.Rows.Remove(itemRow);

			if (dtItems.Rows.Count > 0) 
			{
				// After the item is removed, the last row is the old grand total.
				dtItems.Rows.Remove(dtItems.Rows[dtItems.Rows.Count-1]);
			}

			// find the row index to show in the UI
			int staySelected;

			// When the deleted item was last, the selection moves back one. For example, with
			// items 0 and 1 and item 1 selected, one row remains, so 1 equals the count and item 0
			// becomes selected. Deleting the only item gives -1.
			if (orderSession.SelectedItemIndex == orderSession.ItemTable.Rows.Count) 
			{
				staySelected = orderSession.SelectedItemIndex - 1;
			}
			else 
			{
				staySelected = orderSession.SelectedItemIndex;
			}

			// AddGrandTotal adds no total row when no items are left.
			AddGrandTotal();

			// update UI
			if (staySelected != -1)
				SelectItem(staySelected);
			else 
			{
				// With no items left, the UI returns to entering a new item.
				orderSession.SelectedItemIndex = -1;
				orderSession.IsCurrentItemNew = true;
				SetItemButtonVisibility(orderSession.SelectedItemIndex);
				SetupItemListGrid(false);
				ResetItemUI();
				DataBind();
			}

			EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrderItemDeleted") + SaveChangesMessage, EditScreenControl.MessageType.error);
			return true;
		}

		// show item informaiton in the UI
		private void SelectItem(int index) 
		{
			// Shows the row at index in the item fields, selects it in the grid and marks it as an
			// existing item.
			PopulateItemFromDataRow(index);

			// update grid
			ItemListGrid.SelectedIndex = index;

			orderSession.SelectedItemIndex = index;
			orderSession.IsCurrentItemNew = false;

			SetItemButtonVisibility(orderSession.SelectedItemIndex);
			DataBind();
		}

		/// <summary>
		/// Copies the item and receiving fields from the UI into itemRow and adjusts the receiving
		/// buttons. command "additem" also saves persistent values to cookies.
		/// </summary>
		private void getItemFromUI(ref DataRow itemRow, string command) 
		{
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach (object key in FieldCollection.Keys)
			{
				EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
				// Order-level fields are not stored in item rows; AddSave_Command reads them from
				// the controls.
				if (efc.SectionName != "order" && efc.SectionName != receivingSection)
				{
					// need to lookup the requestor ID
					if (efc.AppName != "OrdReqID") 
					{
						itemRow[efc.UserName] = efc.Text;
					}
					else 
					{
						// The requestor box holds a borrower name; it is turned into an ID only
						// when saving.
						itemRow["BorrName.OrdReqID"] = efc.Text;
					}

					// Fields flagged NeedPersists keep their last added value in a cookie, which
					// ResetItemUI puts back into the next new item.
					if (command == "additem" && efc.NeedPersists && efc.IsTextBox) 
					{
						Utils.SetPersistsCookie(efc.AppName, efc.Text);
					}
				}
			}
			
			// update receiving information
			if (EditScreenControl1.SectionVisible(receivingSection)) 
			{
				// Receiving values are taken only when the receiving section is visible, so a
				// hidden section leaves the stored values alone.
				foreach (object key in FieldCollection.Keys)
				{
					EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
					if (efc.SectionName == receivingSection)
					{
						itemRow[efc.UserName] = efc.Text;
					}
				}

				// enable mark as received button to true if there's no date yet
				EditFieldInterface efield = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
				// Mark received is enabled only in receiving mode, for an existing item with no
				// received date. Create item is enabled only for a received item that has a
				// catalog ID and no item record.
				if (efield != null) 
				{
					if (isReceiving) 
					{
						if (efield.Text != "" || orderSession.IsCurrentItemNew == true) 
						{
							EditScreenControl1.EnableButton("markreceived", false);
						}
						else 
						{
							EditScreenControl1.EnableButton("markreceived", true);
						}
					}

					// enable the create record button too.
					if (efield.Text != "") 
					{
						EditScreenControl1.EnableButton("markreceived", false);

						if (itemTableHas(OrderTextbase.UserOrdCatID) && itemRow[OrderTextbase.UserOrdCatID].ToString() != "") 
						{
							if (itemTableHas("ItemOrdID") && itemRow["ItemOrdID"].ToString() != "") 
							{
								EditScreenControl1.EnableButton("createitem", false);
							}
							else 
							{
								EditScreenControl1.EnableButton("createitem", true);
							}
						}
					}
					else 
					{
						EditScreenControl1.EnableButton("createitem", false);
					}
				}
				else 
				{
					EditScreenControl1.EnableButton("markreceived", false);
					EditScreenControl1.EnableButton("createitem", false);
				}
			}

			// Serial orders store the selected frequency text in each item row.
			ddlFrequency = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSerFrequency);
			if (isSerial && ddlFrequency != null) 
			{
				itemRow[OrderTextbase.UserOrdSerFrequency] = ddlFrequency.SelectedItem.Text;
			}
		}

		/// <summary>
		/// Prepares the item fields for a new entry. Copies are set to 1, other item textboxes are
		/// cleared or restored from persisted cookies, the receiving section is hidden, the status
		/// is set to new and the frequency to the first entry.
		/// </summary>
		private void ResetItemUI() 
		{
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach (object key in FieldCollection.Keys) 
			{
				EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
				if (efc != null && efc.SectionName != "order" && efc.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox") 
				{
					// Only item-section textboxes are reset. Order fields and dropdowns keep their
					// values.
					if (efc.AppName == "OrdNumberOfCopies") 
					{
						efc.Text = "1";
					}
					else 
					{
						// NOTE: 
						// when Add is clicked, subsequent item fields are showing the values from last entry - even after being cleared.
						// Calling UIControl.Clear otherwise by setting it to an empty string fails because viewstate is keeping its values
						// at the server. Hence we set this value to false.
						efc.UIControl.EnableViewState = false;
						efc.Text = "";
					}

					// A stored cookie value overrides the cleared value, so a field flagged
					// NeedPersists starts from its last added entry.
					if (efc.NeedPersists) 
					{
						string value = Utils.GetCookie(efc.AppName);
						if (value != "") 
						{
							efc.Text = value;
						}
					}
				}
			}

			// A new item has nothing received, so the receiving section and its flag are turned
			// off.
			EditScreenControl1.ShowSection(receivingSection, false);
			SetStatus("new");

			if(orderSession != null)
				orderSession.ShowReceivingInfo = false;

			if (isSerial) 
			{
				ddlFrequency = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSerFrequency);
				if (ddlFrequency != null) 
				{
					ddlFrequency.SelectedIndex = 0;
				}
			}
		}

		// in the case of a new record, set status to new, else copy from OrderTextbase.UserOrdStatus
		private void SetStatus(string status) 
		{
			// Selects the status entry whose value equals status. When no entry matches, the first
			// entry is selected.
			ddlStatus = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdStatus);
			if (ddlStatus != null) 
			{
				int index = Utils.FindItemByValue(ddlStatus, status);
				if (index != -1) 
				{
					ddlStatus.SelectedIndex = index;
				}
				else
				{
					// well, it isn't supposed to be null in this textbase.
					ddlStatus.SelectedIndex = 0;
				}
			}
		}

		// display item information, and update UI
		private void PopulateItemFromDataRow(int rowIndex) 
		{
			// -1 means no item is selected, and nothing is shown.
			if (rowIndex == -1) 
				return;

			DataRow itemRow = orderSession.ItemTable.Rows[rowIndex];

			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach (object key in FieldCollection.Keys) 
			{
				EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
				// Item-section textboxes are filled from the row's matching columns. Receiving
				// fields are handled below, only when they apply.
				if (efc != null && efc.SectionName != "order" && efc.SectionName != receivingSection && efc.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
				{
					efc.Text = itemRow[efc.UserName].ToString();
				}
			}

			ddlStatus = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdStatus);
			if (ddlStatus != null) 
			{
				// Statuses are matched on display text. An unknown stored status is appended in
				// trimmed lower case and selected.
				int index = Utils.FindItemByText(ddlStatus, itemRow[OrderTextbase.UserOrdStatus].ToString());
				if (index != -1) 
				{
					ddlStatus.SelectedIndex = index;
				}
				else
				{
					ListItem li = new ListItem(itemRow[OrderTextbase.UserOrdStatus].ToString().Trim().ToLower());
					ddlStatus.Items.Add(li);
					ddlStatus.SelectedIndex = ddlStatus.Items.Count - 1;
				}
			}

			EditFieldInterface reqfield = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdReqID);
			// The requestor box shows the borrower name saved alongside the ID, or stays empty
			// when the table has no such column.
			if (reqfield != null && reqfield.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
			{
				if (itemTableHas("BorrName.OrdReqID")) 
				{
					reqfield.Text = itemRow["BorrName.OrdReqID"].ToString();
				}
				else
				{
					reqfield.Text = "";
				}
			}

			// The receiving section is shown for items with a received date, or for every item in
			// receiving mode; the shared flag follows it.
			if (isReceiving || (itemTableHas(OrderTextbase.UserOrdDateReceived) && itemRow[OrderTextbase.UserOrdDateReceived].ToString() != "")) 
			{
				orderSession.ShowReceivingInfo = true;
				EditScreenControl1.ShowSection(receivingSection, true);
				foreach (object key in FieldCollection.Keys) 
				{
					EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
					if (efc != null && efc.SectionName == receivingSection && efc.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
					{
						efc.Text = itemRow[efc.UserName].ToString();
					}
				}

				// ensure button is correctly enabled
				SetItemButtonVisibility(rowIndex);
			}
			else 
			{
				orderSession.ShowReceivingInfo = false;
				EditScreenControl1.ShowSection(receivingSection, false);
			}

			// The stored frequency is selected by text, or appended when the list lacks it.
			if (isSerial) 
			{
				ddlFrequency = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSerFrequency);
				if (ddlFrequency != null) 
				{
					string thisItem = itemRow[OrderTextbase.UserOrdSerFrequency].ToString();
					int index = Utils.FindItemByText(ddlFrequency, thisItem);
					if (index != -1) 
					{
						ddlFrequency.SelectedIndex = index;
					}
					else 
					{
						ddlFrequency.Items.Add(thisItem);
						ddlFrequency.SelectedIndex = ddlFrequency.Items.Count - 1;
					}
				}
			}

			// Refreshes the order header info for the shown item.
			UpdateOrderInfo(rowIndex);
		}

		/// <summary>
		/// Shows or enables the item buttons for the current state. A new item offers only Add. An
		/// existing item offers update, delete and new, and enables the catalog and receiving
		/// actions depending on its catalog ID, its item record and its received date.
		/// </summary>
		private void SetItemButtonVisibility(int selectedIndex) 
		{
			// "add" and "update" are mutually exclusive
			if (orderSession.IsCurrentItemNew) 
			{
				EditScreenControl1.ShowButtonAndParentCell("additem", true);
				EditScreenControl1.ShowButton("deleteitem", false);
				EditScreenControl1.ShowButton("newitem", false);
				EditScreenControl1.ShowButton("updateitem", false);
				EditScreenControl1.ShowButton("createcatalog", false);
				EditScreenControl1.ShowButton("checkcatalog", false);
				EditScreenControl1.EnableButton("markreceived", false);
				EditScreenControl1.EnableButton("createitem", false);
			}
			else 
			{
				EditScreenControl1.ShowButtonAndParentCell("additem", false);
				EditScreenControl1.ShowButton("deleteitem", true);
				EditScreenControl1.ShowButton("newitem", true);
				EditScreenControl1.ShowButton("updateitem", true);
				EditScreenControl1.ShowButton("createcatalog", true);
				EditScreenControl1.ShowButton("checkcatalog", true);

				// For an existing item the index must point at a real row; callers pass
				// orderSession.SelectedItemIndex.
				DataRow itemRow = orderSession.ItemTable.Rows[selectedIndex];

				// need to use the Items tables to see the catalog entry
				if ((itemTableHas(OrderTextbase.UserOrdCatID) && itemRow[OrderTextbase.UserOrdCatID].ToString() != "") || !itemTableHas("OrdID") || itemRow["OrdID"].ToString() == "") 
				{
					// The catalog buttons stay disabled for items already linked to a catalog
					// record and for items not yet saved, which have an empty OrdID.
					EditScreenControl1.EnableButton("createcatalog", false);
					EditScreenControl1.EnableButton("checkcatalog", false);
				}
				else 
				{
					EditScreenControl1.EnableButton("createcatalog", true);
					EditScreenControl1.EnableButton("checkcatalog", true);
				}

				EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
				// The receiving buttons are considered only when the receiving section is visible.
				if (efc != null && EditScreenControl1.SectionVisible(receivingSection) && selectedIndex != -1) 
				{
					string dateReceived = "";
					if (itemTableHas(OrderTextbase.UserOrdDateReceived) && itemRow[OrderTextbase.UserOrdDateReceived].ToString() != "") 
						dateReceived = itemRow[OrderTextbase.UserOrdDateReceived].ToString();

					// enable markreceived button to true if there's no date yet
					if (isReceiving) 
					{
						// Mark received applies only in receiving mode and only to items with no
						// received date.
						if (dateReceived != "" || orderSession.IsCurrentItemNew == true) 
						{
							EditScreenControl1.EnableButton("markreceived", false);
						}
						else 
						{
							EditScreenControl1.EnableButton("markreceived", true);
						}
					}
					else 
					{
						EditScreenControl1.EnableButton("markreceived", false);						
					}

					// enable createrecord if the item has been received, and it doesn't have an item yet.
					if (dateReceived != "" && orderSession.IsCurrentItemNew != true) 
					{
						// An item record can be created only for a received item that is linked to
						// a catalog record and has no item record yet.
						if (itemTableHas(OrderTextbase.UserOrdCatID) && itemRow[OrderTextbase.UserOrdCatID].ToString() != "") 
						{
							if (itemTableHas("ItemOrdID") && itemRow["ItemOrdID"].ToString() != "") 
							{
								EditScreenControl1.EnableButton("createitem", false);
							}
							else 
							{
								EditScreenControl1.EnableButton("createitem", true);
							}
						}
						else 
						{
							EditScreenControl1.EnableButton("createitem", false);
						}
					}
					else 
					{
						EditScreenControl1.EnableButton("createitem", false);
					}
				}
				else 
				{
					EditScreenControl1.EnableButton("markreceived", false);
					EditScreenControl1.EnableButton("createitem", false);
				}
			}
		}
		#endregion
		#region Navigation methods
		// navigate to next record
		private void NextRecord_Command(object sender, CommandEventArgs e) 
		{
			// Walks forward through the search result rows to the first row whose order number
			// differs from the current one, and redirects to that record. Rows that belong to the
			// same order are skipped. If none is found, the page stays as it is.
			if (nRecordCount < 0) 
				return;

			string ID = ordID;
			while (nRecordOffset < nRecordCount - 1) 
			{
				nRecordOffset++;
				// Each step costs a textbase lookup of the row's order number.
				ID = TextbaseData.Tables["Record"].Rows[nRecordOffset]["OrdID"].ToString();

				// make sure the selected record and the next record are not the same
				string nextOrderNumber = orderTextbase.FindFieldValue(ID, "OrdOrderNumber", OrderTextbase.UserOrdOrderNumber);
				if (nextOrderNumber != orderSession.CurrentOrderNumber) 
				{
					string nextPage = editPage + "?RecordID=" + ID;
					// The StartPage parameter is carried along so the results page position is
					// kept.
					nextPage = nextPage + Utils.AddParams("StartPage");
					if (isReceiving) 
					{
						nextPage += "&Receiving=\"true\"";
					}
					// Response.Redirect ends the response, so the break is reached only if it
					// returns.
					Response.Redirect(nextPage);
					break;
				}
			}
		}

		// navigate to previous record
		private void PrevRecord_Command(object sender, CommandEventArgs e) 
		{
			// Mirror of NextRecord_Command, walking back from the current offset to the first row
			// of a different order.
			if (nRecordCount <= 0) 
				return; // no records in the recordset
			
			string ID = ordID;
			while (nRecordOffset > 0) 
			{
				nRecordOffset--;
				ID = TextbaseData.Tables["Record"].Rows[nRecordOffset]["OrdID"].ToString();

				// make sure the selected record and the next record are not the same
				string nextOrderNumber = orderTextbase.FindFieldValue(ID, "OrdOrderNumber", OrderTextbase.UserOrdOrderNumber);
				if (nextOrderNumber != orderSession.CurrentOrderNumber) 
				{
					string nextPage = editPage + "?RecordID=" + ID;
					nextPage = nextPage + Utils.AddParams("StartPage");
					if (isReceiving) 
					{
						nextPage += "&Receiving=\"true\"";
					}
					Response.Redirect(nextPage);
					break;
				}
			}
		}
		#endregion

		#region Add Save methods
		// add save
		private void AddSave_Command(object sender, CommandEventArgs e) 
		{
			// Saves the whole order. It validates input, puts the item being edited into the
			// table, applies queued deletions and checks that the order number is unique. It then
			// writes every item row as its own record, with the shared order fields copied into
			// each.
			string ErrorMessage = ResUtil.GetString("ErrorText_RecordSave") + "<br />";
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

			// Stops on missing required fields or an unknown supplier name before anything is
			// changed.
			if (!EditScreenControl1.ValidateRequiredFields()) 
				return;
			
			if (!ValidateSupplier()) 
				return;

			// With no selected item, the UI holds a new item. It is added to the table and marked
			// "-1" (unsaved) so the loop below creates its record.
			if (orderSession.SelectedItemIndex == -1) 
			{
				// the current item is new... add the item to the item list.
				if (ValidateRequestor()) 
				{
					DataRow newRow = AddItemFromUI();
					// "-1", like an empty ID, sends the row down the CreateRecord()/AddSingle
					// path.
					newRow["OrdID"] = "-1";
				}
				else 
					return;
			}
			else 
			{
				// if the user has something selected and clicks save, we need to update the
				// item selected with the new information from the ui.
				if (ItemListGrid.SelectedIndex != -1 && !UpdateItemFromUI(ItemListGrid.SelectedIndex)) 
				{
					// A failed update means there is no item table, so there is nothing to save.
					EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_OrderNoItems"), EditScreenControl.MessageType.error);
					return;
				}
			}

			string[] xmlInResponseTo = new string[2];
			xmlInResponseTo[0] = SupplierTextbase.UserSuppName;
			xmlInResponseTo[1] = "SuppID";

			// supplier id doesn't need to be here.
			string[] outputList = new string[2];
			// Only the order number and ID are requested by the uniqueness query.
			outputList[0] = OrderTextbase.UserOrdOrderNumber;
			outputList[1] = "OrdID";

			// delete from textbase items that were removed on the client
			RemoveDeletedItemsFromTextbase();

			// need to check if order number already exists ////////////
			EditFieldInterface tbOrdNum = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdOrderNumber);

			if (tbOrdNum != null) 
			{
				// The uniqueness check runs on add, or when the typed order number differs from
				// the loaded one. It runs after queued deletions are applied. Any existing record
				// with that number blocks the save.
				if (e.CommandName == "add" || orderSession.CurrentOrderNumber != tbOrdNum.Text.Trim()) 
				{
					try 
					{
						// Quotes in the typed number are replaced by spaces, as in the other
						// order-number queries.
						XmlElement xRecSet = orderTextbase.QueryX("find '" + OrderTextbase.UserOrdOrderNumber + "' = \"" + tbOrdNum.Text.Trim().Replace("\"", " ") + "\"", outputList, null);
						string ExistingOrderNum = orderTextbase.GetEntriesX("OrdOrderNumber", xRecSet);
						if ((ExistingOrderNum != "")) 
						{
							EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_OrdNumExists"), EditScreenControl.MessageType.error);
							return;
						}
					}
					catch (System.Exception Ex) 
					{
						Utils.LogErrors(Ex);
						EditScreenControl1.UpdateMessage(ErrorMessage + Ex.Message, EditScreenControl.MessageType.error);
						return;
					}
				}
			}

			// save or add items
			DataRow itemInfo = null;

			// Count - 1 skips the trailing grand-total row.
			for (int i = 0; i < (orderSession.ItemTable.Rows.Count - 1); i++) 
			{
				try 
				{
					itemInfo = orderSession.ItemTable.Rows[i];
					string orderID = itemInfo["OrdID"].ToString();

					// Each item starts from a cleared document, so values from the previous item
					// are not carried into it.
					orderTextbase.ClearDocument();
					// Saved rows are rewritten under their existing ID; "-1" and empty IDs create
					// new records.
					if (orderID.Length != 0 && orderID != "-1") 
					{
						orderTextbase.CreateRecord(orderID);
					}
					else 
					{
						orderTextbase.CreateRecord();
					}

					// iterate through the fields and retrieve the value of each to add to the array, and add to textbase object
					Hashtable FieldCollection = EditScreenControl1.FieldCollection;
					foreach(object key in FieldCollection.Keys) 
					{
						EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
						// Order-level values come from the screen controls and are written into
						// every item record of the order.
						if (efc.SectionName == "order") 
						{
							// OrdSuppID uses value, instead of text
							// have to look up for the supplier ID
							if (efc.AppName == "OrdSuppID") 
							{
								// A supplier dropdown supplies the ID directly. A supplier textbox
								// holds a name, which is turned into an ID here.
								ddlSupplier = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdSuppID);
								if (ddlSupplier != null) 
								{
									orderTextbase.PutEntriesX(efc.AppName, ddlSupplier.SelectedValue);
								}
								else if (EditScreenControl1.GetTextBox(OrderTextbase.UserOrdSuppID) != null)
								{
									SupplierTextbase suppTextbase = new SupplierTextbase();
									string supplierID = suppTextbase.GetSupplierID(efc.Text);
									orderTextbase.PutEntriesX(efc.AppName, supplierID);

									if (e.CommandName == "add" && efc.NeedPersists) 
									{
										Utils.SetPersistsCookie(efc.AppName, supplierID);
									}
								}
							}
							else if (efc.AppName != "OrdID" && efc.HasDot == false) 
							{
								// Fields whose AppName contains a dot (HasDot) and the OrdID field
								// are not written.
								orderTextbase.PutEntriesX(efc.AppName, efc.Text);
								if (e.CommandName == "add" && efc.NeedPersists && efc.IsTextBox) 
								{
									Utils.SetPersistsCookie(efc.AppName, efc.Text);
								}
							}
						}
						else if (efc.UserName == OrderTextbase.UserOrdReqID) 
						{
							// The row's borrower name is turned back into an ID. An empty or
							// unknown name stores an empty requestor.
							string reqName = "", reqID = "";
							if (itemTableHas("BorrName.OrdReqID")) 
								reqName = itemInfo["BorrName.OrdReqID"].ToString().Replace("'", " ");

							if (reqName != "")
								reqID = GetRequestorID(reqName);

							orderTextbase.PutEntriesX("OrdReqID", reqID);

							if (e.CommandName == "add" && efc.NeedPersists && efc.IsTextBox) 
							{
								Utils.SetPersistsCookie(efc.AppName, efc.Text);
							}
						}
						else if (itemTableHas(efc.UserName) && efc.AppName != "OrdID" && efc.HasDot == false) 
						{
							// Other item values come from the table row, not from the UI, so each
							// record gets its own item data.
							orderTextbase.PutEntriesX(efc.AppName, itemInfo[efc.UserName].ToString());
							if (e.CommandName == "add" && efc.NeedPersists && efc.IsTextBox) 
							{
								Utils.SetPersistsCookie(efc.AppName, efc.Text);
							}
						}
					}

					if (orderID.Length != 0 && orderID != "-1") 
					{
						orderTextbase.Update();
					}
					else 
					{
						// The new record ID is written back into the row and into ordID, so a
						// later save updates the record instead of adding it again.
						string result = orderTextbase.AddSingle();
						if (result != "") 
						{
							itemInfo["OrdID"] = result;
							ordID = result;
						}
					}
				}
				catch (System.Exception Ex) 
				{
					Utils.LogErrors(Ex);
					// A failure on one item is added to the textbase error log and the loop goes
					// on with the next item; the collected errors are shown afterwards.
					orderTextbase.AddItemToErrorLog("", "", ResUtil.GetString("ErrorText_OrdItemSave", itemInfo[OrderTextbase.UserOrdItemNumber].ToString()) + " " + Ex.Message);
				}
			}

			string errorsExist = orderTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"), true);
			if (errorsExist != "") 
			{
				EditScreenControl1.UpdateMessage(errorsExist, EditScreenControl.MessageType.error);
			}
			else 
			{
				// Save keeps the screen in edit mode, adopts a changed order number and hides an
				// empty receiving section outside receiving mode. Add adopts the typed order
				// number and switches to edit mode.
				if (e.CommandName == "save") 
				{
					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);

					if (tbOrdNum != null && orderSession.CurrentOrderNumber != tbOrdNum.Text.Trim()) 
					{
						orderSession.CurrentOrderNumber = tbOrdNum.Text.Trim();
					}
					
					// hide the receiving panel when saving from a regular edit and no date received is entered
					EditFieldInterface dtReceivedField = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
					if (isReceiving == false && dtReceivedField != null && dtReceivedField.Text == "") 
					{
						orderSession.ShowReceivingInfo = false;
						EditScreenControl1.ShowSection(receivingSection, false);
					}
				}
				else 
				{
					EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdOrderNumber);
					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
					orderSession.CurrentOrderNumber = efc.Text;
					isEdit = true;
				}

				// update button and display property
				SetupButtonAndDisplayProperty();
				// The order header follows the grid's selected item after the save.
				UpdateOrderInfo(ItemListGrid.SelectedIndex);
			}
		}

		// remove deleted items from textbase
		private void RemoveDeletedItemsFromTextbase() 
		{
			// Deletes every record queued in orderSession.DeleteList, keeps the cached search
			// result in step, and empties the list. Runs from AddSave_Command before the items are
			// written.
			string[] outputList = {"OrdID"};
			int listSize = orderSession.DeleteList.Count;
			int count = 0;

			foreach (object key in orderSession.DeleteList.Keys) 
			{
				int n = orderTextbase.DeleteX("find OrdID = " + key, outputList);

				// The cached result table is changed only when exactly one record matched the ID.
				if (n == 1) 
				{
					count += n;
					int offset = GetOffset((string)key);
					if (offset >= 0 && TextbaseData != null) 
					{
						string itemNum = orderSession.CurrentOrderNumber;
						// Group markers in the current order number are checked. When exactly one
						// is present, the neighbouring cached row's order number is rewritten with
						// that marker appended: the row that moves into the removed position for a
						// start marker, the row before it for an end marker.
						bool currGroupStart = itemNum.IndexOf("%%GroupStart") == -1 ? false : true;
						bool currGroupEnd = itemNum.IndexOf("%%GroupEnd") == -1 ? false : true;

						TextbaseData.Tables["Record"].Rows.RemoveAt(offset);
						if (currGroupStart != currGroupEnd) 
						{
							if (currGroupStart) 
								TextbaseData.Tables["Record"].Rows[offset][OrderTextbase.UserOrdOrderNumber] = itemNum + "%%GroupStart";
							if (currGroupEnd) 
								TextbaseData.Tables["Record"].Rows[offset-1][OrderTextbase.UserOrdOrderNumber] = itemNum + "%%GroupEnd";
						}
					}
				}
			}

			// The trimmed result table is stored back only when something was deleted.
			if (count > 0 && TextbaseData != null) 
				Session["TextbaseData"] = TextbaseData;

			// The queue is emptied even when some deletions failed.
			orderSession.DeleteList.Clear();
		}
		#endregion

		#region Utility methods
		// Create a table with the correct columns to be used in the grid
		private DataTable NewItemTable() 
		{
			// Builds the item table schema: ItemOrdID and Total, a string column per non-order
			// field keyed by UserName (receiving fields included), any required fields without a
			// control, and BorrName.OrdReqID. AddGrandTotal fills the total row by position, so
			// column order matters.
			DataTable dt = new DataTable();
			// add order information
			dt.Columns.Add (new DataColumn("ItemOrdID", typeof(string)));
			dt.Columns.Add (new DataColumn("Total", typeof(string)));

			// add item information
			Hashtable FieldCollection = EditScreenControl1.FieldCollection;
			foreach (object key in FieldCollection.Keys)
			{
				EditFieldInterface efc = (EditFieldInterface)FieldCollection[key];
				// Every field outside the order section becomes a column, matching what
				// AddItemFromXML and getItemFromUI write.
				if (efc.SectionName != "order") 
				{
					dt.Columns.Add (new DataColumn(efc.UserName, typeof(string)));
				}
			}

			foreach (string Field in requiredFields) 
			{
				string fieldName = GenieFieldMaps.Instance.AltName(OrderTextbase.TextbaseName, Field);
				if (FieldCollection[fieldName] == null)
				{
					dt.Columns.Add (new DataColumn(fieldName, typeof(string)));
				}
			}

			// The requestor name column is added only when no field already created it.
			if (dt.Columns["BorrName.OrdReqID"] == null) 
				dt.Columns.Add (new DataColumn("BorrName.OrdReqID", typeof(string)));

			return dt;
		}

		#endregion

		// set up screen UI
		private void SetupButtonAndDisplayProperty() 
		{
			// update text in search results
			BreadCrumbs BreadCrumbControl = EditScreenControl1.BreadCrumbControl;
			// Sets the title, the add/save buttons, the default order date and the breadcrumbs for
			// the current mode, then refreshes the item buttons. It returns early when the screen
			// has no breadcrumb control.
			if (BreadCrumbControl == null) 
				return;

			EditScreenControl1.SetScreenTitle(isEdit);

			if (!isEdit)
			{
				BreadCrumbControl.Reset();
				EditScreenControl1.ShowBreadCrumbSection(false);

				EditScreenControl1.ShowButtonAndParentCell("add", true);
				EditScreenControl1.ShowButtonAndParentCell("delete", false);
				EditScreenControl1.ShowButtonAndParentCell("new", false);
				EditScreenControl1.ShowButtonAndParentCell("save", false);

				EditFieldInterface fie = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateOrdered);
				if (fie != null) 
				{
					// New orders default the order date to today in the configured date format.
					fie.Text = DateTime.Now.ToString(DateFormat);
				}
			}
			else 
			{
				EditScreenControl1.ShowButtonAndParentCell("add", false);
				EditScreenControl1.ShowButtonAndParentCell("delete", true);
				EditScreenControl1.ShowButtonAndParentCell("new", true);
				EditScreenControl1.ShowButtonAndParentCell("save", true);
			}

			// Breadcrumbs depend on how the page was reached: from the full display, from search
			// results, or from a plain edit, which links back to the last results when a stored
			// URL exists.
			if (isFromFullDisplay) 
			{
				BreadCrumbControl.Reset();
				BreadCrumbControl.AddLink("BreadCrumb_OrderSearch", ConstructSearchURL(false));
				BreadCrumbControl.AddLink("BreadCrumb_SearchResults", ConstructReportURL("DO_SUMMARY"));
				BreadCrumbControl.AddLink("BreadCrumb_FullDisplay", ConstructReportURL("DO_DETAIL"));
				BreadCrumbControl.AddLabel("BreadCrumb_Edit", historyLinkText);
			}
			else if (isFromSearch) 
			{
				BreadCrumbControl.Reset();
				BreadCrumbControl.AddLink("BreadCrumb_OrderSearch", ConstructSearchURL(false));
				BreadCrumbControl.AddLink("BreadCrumb_SearchResults", ConstructReportURL("DO_SUMMARY"));
				BreadCrumbControl.AddLabel("BreadCrumb_Edit", historyLinkText);	
			}
			else if (isEdit) 
			{
				// The add-new link keeps the serial flag, so a new order uses the same layout.
				string addNewLink = "~/../orders_edit.aspx";
				if (isSerial) 
				{
					addNewLink += "?Serial=true";
				}

				BreadCrumbControl.Reset();
				string lastResult = Utils.GetURLFromSession("LastResult");
				if (lastResult != "") 
				{
					BreadCrumbControl.AddLink("BreadCrumb_OrderSearch", ConstructSearchURL(false));
					BreadCrumbControl.AddLink("BreadCrumb_SearchResults", ConstructReportURL("DO_SUMMARY"));
				}

				EditScreenControl1.ShowBreadCrumbSection(true);
				BreadCrumbControl.AddLink("BreadCrumb_AddNew", historyLinkText, false, addNewLink);
				BreadCrumbControl.AddLabel("BreadCrumb_Edit", historyLinkText);
			}

			SetItemButtonVisibility(orderSession.SelectedItemIndex);
		}

		private void AddItem_Command(object sender, CommandEventArgs e) 
		{
			// Adds the item in the UI to the table without saving, provided the requestor name is
			// valid.
			if (ValidateRequestor()) 
			{
				AddItemFromUI();
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrderItemAdded") + SaveChangesMessage, EditScreenControl.MessageType.error);
			}
		}

		private void btnNewItem_Click(object sender, CommandEventArgs e) 
		{
			// Switches the item area to entering a new item; the existing rows stay in the table.
			orderSession.IsCurrentItemNew = true;
			orderSession.SelectedItemIndex = -1;

			DataBind();

			ResetItemUI();
			SetItemButtonVisibility(orderSession.SelectedItemIndex);
			EditScreenControl1.ShowSection(receivingSection, false);
			EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"), EditScreenControl.MessageType.none);
		}
			
		private void btnUpdateItem_Click(object sender, CommandEventArgs e) 
		{
			// Writes the UI into the grid's selected row when the requestor name is valid. Nothing
			// is stored in the textbase until the order is saved.
			if (!ValidateRequestor()) 
				return;

			UpdateItemFromUI(ItemListGrid.SelectedIndex);

			EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
			// Outside receiving mode, clearing the received date hides the receiving section
			// again.
			if (efc != null && !isReceiving && efc.Text == "") 
			{
				orderSession.ShowReceivingInfo = false;

				// hide the receiving panel when updating from a regular edit and no date received is entered
				EditScreenControl1.ShowSection(receivingSection, false);
			}

			SetItemButtonVisibility(orderSession.SelectedItemIndex);
			EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrderItemUpdated") + SaveChangesMessage, EditScreenControl.MessageType.error);
		}
		
		private void btnDeleteItem_Click(object sender, CommandEventArgs e) 
		{
			// Reads the selected row before removing it, so a saved item can be queued for
			// deletion at the next save.
			DataRow itemRow = orderSession.ItemTable.Rows[ItemListGrid.SelectedIndex];
			if (itemRow != null) 
			{
				string OrdID = itemRow["OrdID"].ToString();
				string itemNumber = itemRow[OrderTextbase.UserOrdItemNumber].ToString();

				// Unsaved items with an empty ID are not queued, since there is no record to
				// delete.
				if (OrdID != "") 
				{
					orderSession.DeleteList.Add(OrdID, itemNumber);
				}
			}

			DeleteItem(itemRow);
		}

		// verify that the patron is already in the database
		private bool ValidateRequestor() 
		{
			// get borrower information
			EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdReqID);
			// A missing or empty requestor field passes. A typed name passes only when a borrower
			// with that name exists; otherwise an error names the field.
			if (efc == null) 
				return true;

			if (efc.Text.Trim().Length == 0)
				return true;

			string ErrorMessage = ResUtil.GetString("ErrorText_OrderSave") + "<br />";
			try 
			{
				// check if the value inputed in the requestor box is a valid name
				BorrowerTextbase borTextbase = new BorrowerTextbase();
				// The name is looked up and only checked for a non-empty ID here; GetRequestorID
				// repeats the lookup when saving.
				string validName = borTextbase.GetIDByName(efc.Text);
				if (validName == "") 
				{
					EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_Invalid", efc.BoxLabel), EditScreenControl.MessageType.error);
					return false;
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_Finding", borrowerNoun.ToLower()) + Ex.Message, EditScreenControl.MessageType.error);
				return false;
			}

			return true;
		}

		// verify that the supplier is already in the database
		private bool ValidateSupplier() 
		{
			string ErrorMessage = ResUtil.GetString("ErrorText_OrderSave") + "<br />";

			EditFieldInterface efc;

			// get supplier information
			TextBox tb = EditScreenControl1.GetTextBox(OrderTextbase.UserOrdSuppID);
			// Checks only a supplier given as a textbox. A dropdown always holds a known supplier
			// or the blank entry.
			if (tb != null && tb.Text != String.Empty) 
			{
				try 
				{
					// check if the value inputed in the supplier box is a valid name
					SupplierTextbase supTextbase = new SupplierTextbase();
					string validSupplier = supTextbase.GetSupplierID(tb.Text);
					if (validSupplier == String.Empty) 
					{
						efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdSuppID);
						if (efc != null) 
						{
							EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_Invalid", efc.BoxLabel), EditScreenControl.MessageType.error);
							return false;
						}
					}
				}
				catch (System.Exception Ex) 
				{
					Utils.LogErrors(Ex);
					EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_Finding", supplierNoun.ToLower()) + Ex.Message, EditScreenControl.MessageType.error);
					return false;
				}
			}
			return true;
		}

		// use ID to look up name in borrowers textbase
		private string GetRequestorName(string reqID) 
		{
			// Returns the borrower name for an ID, or "" when none is found or the lookup throws;
			// both cases also put an error message on the screen.
			string reqName = "";
			try 
			{
				BorrowerTextbase borTextbase = new BorrowerTextbase();
				reqName = borTextbase.GetNameByID(reqID);

				if (reqName == "") 
				{
					EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdReqID);
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FieldGetName", efc.BoxLabel), EditScreenControl.MessageType.error);
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", Ex.Message), EditScreenControl.MessageType.error);
			}

			return reqName;
		}

		// use ID to look up name in supplier textbase
		private string GetSupplierName(string suppID) 
		{
			// Returns the supplier name for an ID, or "" on failure, with the same error reporting
			// as GetRequestorName.
			string suppName = "";
			try 
			{
				// check if the value inputed in the supplier box is a valid name
				SupplierTextbase supTextbase = new SupplierTextbase();
				suppName = supTextbase.GetSupplierName(suppID);

				if (suppName == "") 
				{
					EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdSuppID);
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FieldGetName", efc.BoxLabel), EditScreenControl.MessageType.error);
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", Ex.Message), EditScreenControl.MessageType.error);
			}

			return suppName;
		}

		/// <summary>
		/// Looks for an item record that has the given catalog ID and order ID and returns its
		/// ItemCatID entry. A non-empty result only signals that such a record exists. Errors are
		/// logged and yield "".
		/// </summary>
		private string GetItemFromItemsTextbase(string itemCatID, string orderID) 
		{
			string[] outputList = { ItemTextbase.UserItemCatID };
			string lastRow = "";

			try 
			{
				ItemTextbase itemTextbase = new ItemTextbase();
				// Both values are placed in single-quoted query terms without escaping.
				XmlElement xRecSet = itemTextbase.QueryX("find '" + ItemTextbase.UserItemCatID + "' = '" + itemCatID + "' and '" + ItemTextbase.UserItemOrdID + "' = '" + orderID + "'", outputList, null);

				lastRow = itemTextbase.GetEntriesX("ItemCatID", xRecSet);
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_TextbaseSearch", ItemTextbase.TextbaseName) + " " + Ex.Message, EditScreenControl.MessageType.error);
			}

			return lastRow;
		}

		// use requestor name to look up the ID
		private string GetRequestorID(string reqName) 
		{
			// Turns a borrower name back into its ID when saving; an unknown name returns "" and
			// shows an error.
			string ErrorMessage = ResUtil.GetString("ErrorText_OrdRequestor", BorrowerTextbase.TextbaseName) + "<br />";
			string reqID = "";
			
			try 
			{
				BorrowerTextbase borTextbase = new BorrowerTextbase();
				reqID = borTextbase.GetIDByName(reqName);
				if (reqID == "") 
				{
					EditScreenControl1.UpdateMessage(ErrorMessage, EditScreenControl.MessageType.error);
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ErrorMessage + Ex.Message, EditScreenControl.MessageType.error);
			}

			return reqID;
		}

		#region Links and URLs

		/// <summary>
		/// Builds the order search URL. forPage picks the app-root path used with
		/// Response.Redirect, otherwise the "~/../" form used by the breadcrumbs. Receiving, Type
		/// and QueryScreen are appended with "?" first and "&amp;" after. For example, receiving
		/// mode with Type=serial gives ~/orders_search.aspx?Receiving="true"&amp;Type=serial.
		/// </summary>
		private string ConstructSearchURL(bool forPage) 
		{
			string searchPage;
			if (forPage) 
				searchPage = "~/orders_search.aspx";
			else 
				searchPage = "~/../orders_search.aspx";

			bool noQueryString = true;
			if (!string.IsNullOrEmpty(Request.Params["Receiving"])) 
			{
				searchPage += "?Receiving=\"true\"";
				noQueryString = false;
			}

			if (!string.IsNullOrEmpty(Request.Params["Type"])) 
			{
				if (noQueryString) 
					searchPage += "?";
				else 
					searchPage += "&";
				searchPage = searchPage + "Type=" + Request.Params["Type"];
				noQueryString = false;
			}

			// The query screen name for the order textbase is added when one is configured.
			if (Utils.GetQueryScreenName(OrderTextbase.TextbaseName) != null) 
			{
				if (noQueryString) 
					searchPage += "?";
				else 
					searchPage += "&";
				searchPage = searchPage + "QueryScreen=" + Utils.GetQueryScreenName(OrderTextbase.TextbaseName);
			}

			return searchPage;
		}

		/// <summary>
		/// Returns the stored URL of the full record (for DO_DETAIL) or of the last results,
		/// falling back to the report page with AC=action. In receiving mode it appends the
		/// receiving flag with "&amp;", since both forms are expected to carry a query string
		/// already.
		/// </summary>
		private string ConstructReportURL(string action) 
		{
			string reportPage;
			if (action == "DO_DETAIL") 
				reportPage = Utils.GetURLFromSession("FullRecord");
			else 
				reportPage = Utils.GetURLFromSession("LastResult");

			if (reportPage == "")
				reportPage = "~/../orders_report.aspx?AC=" + action;

			if (!string.IsNullOrEmpty(Request.Params["Receiving"])) 
			{
				reportPage += "&Receiving=\"true\"";
			}

			return reportPage;
		}
		#endregion	// Links and URLs

		#region Mark as received and copy
		// When this is clicked, the item table will need to be updated with current date and status
		private void btnMarkReceived_Click(object sender, CommandEventArgs e) 
		{
			// update date received
			EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
			// Sets the received date to today and the status to the "receiving" entry (or the
			// first entry), updates the selected row, and writes just those fields to the stored
			// record. On success it recomputes the catalog and item buttons.
			efc.Text = DateTime.Now.ToString(DateFormat);

			int index = orderSession.SelectedItemIndex;

			// update status
			ddlStatus = EditScreenControl1.GetDropDownList(OrderTextbase.UserOrdStatus);
			if (ddlStatus != null) 
			{
				// Status is matched on value here, while the row stores the display text.
				ddlStatus.SelectedIndex = Utils.FindItemByValue(ddlStatus, "receiving");
				if (ddlStatus.SelectedIndex == -1) 
					ddlStatus.SelectedIndex = 0;

				orderSession.ItemTable.Rows[index][OrderTextbase.UserOrdStatus] = ddlStatus.SelectedItem.Text;
			}

			orderSession.ItemTable.Rows[index][OrderTextbase.UserOrdDateReceived] = efc.Text;

			// UpdateOrderFields takes key/value rows, with the record ID in the first row and the
			// fields to write in the rest.
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("Key"));
			dt.Columns.Add(new DataColumn("Value"));
			DataRow dr = dt.NewRow();
			dr["Key"] = "OrdID";
			dr["Value"] = orderSession.ItemTable.Rows[index]["OrdID"].ToString();
			dt.Rows.Add(dr);

			dr = dt.NewRow();
			dr["Key"] = "OrdDateReceived";
			dr["Value"] = efc.Text;
			dt.Rows.Add(dr);
			if (ddlStatus != null) 
			{
				dr = dt.NewRow();
				dr["Key"] = "OrdStatus";
				dr["Value"] = ddlStatus.SelectedItem.Text;
				dt.Rows.Add(dr);
			}

			string ErrorMessage = ResUtil.GetString("ErrorText_OrdMarkRecd");
			bool result = UpdateOrderFields(dt, ErrorMessage);

			if (result == true) 
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrdMarkRecd"), EditScreenControl.MessageType.success);

				// enable copy to catalog button to true if catID is empty
				if ((itemTableHas(OrderTextbase.UserOrdCatID) && orderSession.ItemTable.Rows[index][OrderTextbase.UserOrdCatID].ToString() != "") || !itemTableHas("OrdID") || orderSession.ItemTable.Rows[index]["OrdID"].ToString() == "") 
				{
					// The catalog buttons follow the same rule as in SetItemButtonVisibility:
					// enabled only for a saved item with no catalog ID.
					EditScreenControl1.EnableButton("createcatalog", false);
					EditScreenControl1.EnableButton("checkcatalog", false);
				}
				else 
				{
					EditScreenControl1.EnableButton("createcatalog", true);
					EditScreenControl1.EnableButton("checkcatalog", true);
				}

				// enable copy to items button to true is ItemRecordID is empty
				if (EditScreenControl1.ButtonEnable("createcatalog") == true || (itemTableHas("ItemOrdID") && orderSession.ItemTable.Rows[index]["ItemOrdID"].ToString() != "")) 
				{
					// Create item stays disabled while a catalog record is still needed, or when
					// an item record already exists.
					EditScreenControl1.EnableButton("createitem", false);
				}
				else 
				{
					EditScreenControl1.EnableButton("createitem", true);
				}

				EditScreenControl1.EnableButton("markreceived", false);
			}
		}

		/// <summary>
		/// Creates a catalog record from the selected item and links it to the order record. Values
		/// come from a configured map of order fields to catalog fields; the map depends on whether
		/// the order is serial.
		/// </summary>
		private void btnCreateCatalog_Click(object sender, CommandEventArgs e) 
		{
			int selectedIndex;
			if (ItemListGrid == null) 
				selectedIndex = -1;
			else 
				selectedIndex = ItemListGrid.SelectedIndex;

			if (selectedIndex != -1) 
			{
				string catID = "";

				// ordID is replaced by the selected row's ID; without one, no catalog record is
				// created and the final update reports the missing ID.
				ordID = orderSession.ItemTable.Rows[selectedIndex]["OrdID"].ToString();
				if(!String.IsNullOrEmpty(ordID))
				{
					Hashtable htOrders;
					// if the order being received was added as a Serial then the record map to use
					// is the serialOrderToCatalogMap else use the ItemOrderToCatalogMap
					if (!isSerial)
					{
						htOrders = GenieAppConfig.Instance.GetItemOrderToCatalogMap();
					}
					else 
					{
						htOrders = GenieAppConfig.Instance.GetSerialOrderToCatalogMap();
					}						
				
					Hashtable valueTable = new Hashtable();
					if (htOrders.Count > 0)
					{
						// Each map key is an order field. Order-level fields are read from the
						// screen, item fields from the selected row. A row without that column
						// throws and aborts with the message.
						foreach (object key in htOrders.Keys) 
						{
							string efname = GenieFieldMaps.Instance.AltName(OrderTextbase.TextbaseName, key.ToString()); 									
							EditFieldInterface efi = EditScreenControl1.GetFieldInterface(efname);
							if (efi != null && efi.SectionName == "order"){
								valueTable.Add(htOrders[key].ToString(), efi.Text); 
							}
							else{
								try
								{
									valueTable.Add(htOrders[key].ToString(), orderSession.ItemTable.Rows[selectedIndex][efname].ToString());
								}
								catch (System.Exception Ex) 
								{
									Utils.LogErrors(Ex);
									EditScreenControl1.UpdateMessage(Ex.Message, EditScreenControl.MessageType.error);
									return;
								}

							}
						}
					} 		
								
					// create record
					catID = CreateCatalog(valueTable);
					// On success the row keeps the new catalog ID, and create item is enabled only
					// when the item has a received date.
					if (catID != "") 
					{
						orderSession.ItemTable.Rows[selectedIndex][OrderTextbase.UserOrdCatID] = catID;
						EditFieldInterface efc = EditScreenControl1.GetFieldInterface(OrderTextbase.UserOrdDateReceived);
						if (efc.Text != "") 
						{
							EditScreenControl1.EnableButton("createitem", true);
						}
						else 
						{
							EditScreenControl1.EnableButton("createitem", false);
						}
					}
					else 
					{
						return;
					}
				}

				// The new catalog ID is written to the order record as OrdCatID.
				string ErrorMessage = ResUtil.GetString("ErrorText_OrdCatAdd");
				DataTable dt = new DataTable();
				dt.Columns.Add (new DataColumn("Key"));
				dt.Columns.Add (new DataColumn("Value"));

				DataRow dr = dt.NewRow();
				dr["Key"] = "OrdID";
				dr["Value"] = ordID;
				dt.Rows.Add(dr);

				dr = dt.NewRow();
				dr["Key"] = "OrdCatID";
				dr["Value"] = catID;
				dt.Rows.Add(dr);

				bool result = UpdateOrderFields(dt, ErrorMessage);
				if (result == true) 
				{
					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrdCatAdd"), EditScreenControl.MessageType.success);

					// mark these two buttons false after the record is added to the catalog
					EditScreenControl1.EnableButton("checkcatalog", false);
					EditScreenControl1.EnableButton("createcatalog", false);
				}
			}
		}

		/// <summary>
		/// Adds one catalog record from the field/value table and returns its ID, or "" on failure,
		/// showing the outcome on screen.
		/// </summary>
		private string CreateCatalog(Hashtable catalogValues) 
		{
			string id = "";
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

			try 
			{
				CatalogTextbase catTextbase = new CatalogTextbase();
				catTextbase.CreateRecord();
				foreach (string key in catalogValues.Keys) 
				{
					catTextbase.PutEntriesX(key, catalogValues[key].ToString());
				}

				// add records type for serial record if it is not specified and this is a serial order
				// the record type to be added is the first one in the config file
				if (isSerial == true && catalogValues["CatRecordType"] == null ) {
					// Serial orders get the configured record type when the map supplied none.
					string recordType = GenieAppConfig.Instance.GetRecordTypeForSerialOrder();
					if (recordType != "") {
						catTextbase.PutEntriesX("CatRecordType",recordType);
					}
				}
				catTextbase.Add(ref id);

				string errorsExist = catTextbase.GetErrors(ResUtil.GetString("ErrorText_OrdCatAdd"), true);
				if (errorsExist != "")
					EditScreenControl1.UpdateMessage(errorsExist, EditScreenControl.MessageType.error);
				else if (id != "")
					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrdCatAdd"), EditScreenControl.MessageType.success);
				else 
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_FieldGetID", catalogNoun), EditScreenControl.MessageType.error);
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_OrdCatAdd") + " " + Ex.Message, EditScreenControl.MessageType.error);
			}

			return id;
		}

		/// <summary>
		/// Creates item records for the selected order line, one per copy, from the configured
		/// order-to-item field map. On success it marks the row as having an item record and
		/// disables the receiving and catalog buttons. It then shows the receiving section.
		/// </summary>
		private void btnItemRecord_Click(object sender, CommandEventArgs e) 
		{
			int selectedIndex;
			if (ItemListGrid == null) 
				selectedIndex = -1;
			else 
				selectedIndex = ItemListGrid.SelectedIndex;

			// showReceivingInfo also applies to the item seciton, since they're in the same place in the UI.
			if (selectedIndex != -1) 
			{
				// Copies and catalog ID are read from the row; both must be present for records to
				// be created.
				string copies = orderSession.ItemTable.Rows[selectedIndex][OrderTextbase.UserOrdNumberOfCopies].ToString();
				string itemCatID = orderSession.ItemTable.Rows[selectedIndex][OrderTextbase.UserOrdCatID].ToString();

				// Populate the array with the needed information.
				Hashtable htOrders = GenieAppConfig.Instance.GetOrderToItemMap();
				
				// The values are built exactly as in btnCreateCatalog_Click, from the screen for
				// order fields and from the row for item fields.
				Hashtable valueTable = new Hashtable();
				if (htOrders.Count > 0)
				{
					foreach (object key in htOrders.Keys) 
					{
						string efname = GenieFieldMaps.Instance.AltName(OrderTextbase.TextbaseName, key.ToString()); 									
						EditFieldInterface efi = EditScreenControl1.GetFieldInterface(efname);
						if (efi != null && efi.SectionName == "order")
						{
							valueTable.Add(htOrders[key].ToString(), efi.Text); 
						}
						else 
						{
							try 
							{
								valueTable.Add(htOrders[key].ToString(), orderSession.ItemTable.Rows[selectedIndex][efname].ToString());
							}
							catch (System.Exception Ex) 
							{
								Utils.LogErrors(Ex);
								EditScreenControl1.UpdateMessage(Ex.Message, EditScreenControl.MessageType.error);
								return;
							}
							
						}
					}
				}

				ordID = orderSession.ItemTable.Rows[selectedIndex]["OrdID"].ToString();
				// Item records are created only for a saved line with a catalog link.
				if (ordID != null && ordID != "" && itemCatID != null && itemCatID != "" && CreateItemRecord(valueTable, copies) == true) 
				{
					// update viewstate, so a valid itemid appears when the Mark record received button is clicked afterwards
					UpdateOrdItemID(itemCatID);

					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrderItemAdd"), EditScreenControl.MessageType.success);
					EditScreenControl1.EnableButton("createitem", false);
					EditScreenControl1.EnableButton("markreceived", false);
					EditScreenControl1.EnableButton("checkcatalog", false);
					EditScreenControl1.EnableButton("createcatalog", false);
				}
			}
			EditScreenControl1.ShowSection(receivingSection, true);
		}

		// populate the item record, and create copies specified by the copies parameter
		private bool CreateItemRecord(Hashtable itemValues, string copies) 
		{
			// Adds num identical item records from itemValues, where num is the copies text parsed
			// as an integer. For example, "3" adds three records and "0" adds none, and still
			// reports success when no errors were logged.
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);
			int num = int.Parse(copies);

			try 
			{
				ItemTextbase itemTextbase = new ItemTextbase();
				for (int i = 0; i < num; i++) 
				{
					// clear the arraylist first
					itemTextbase.ClearDocument();
					itemTextbase.CreateRecord();
					foreach (string key in itemValues.Keys) 
					{
						itemTextbase.PutEntriesX(key, itemValues[key].ToString());
					}
					itemTextbase.Add();
				}

				// did an error occur during creation.
				string errorsExist = itemTextbase.GetErrors(ResUtil.GetString("ErrorText_OrderItemAdd"));
				// Errors from all the adds are collected and reported once after the loop.
				if (errorsExist != "") 
				{
					EditScreenControl1.UpdateMessage(errorsExist, EditScreenControl.MessageType.error);
					return false;
				}
				else 
				{
					EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_OrderItemAdd"), EditScreenControl.MessageType.success);
					return true;
				}
			} 
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_OrderItemAdd") + "<br />" + Ex.Message, EditScreenControl.MessageType.error);
				return false;
			}
		}

		/// <summary>
		/// Stores the given ID in the selected row's ItemOrdID. The button logic reads a non-empty
		/// value there as "item record exists".
		/// </summary>
		private void UpdateOrdItemID(string catID) 
		{
			DataTable dtItems = orderSession.ItemTable;
			if (dtItems == null || ItemListGrid.SelectedIndex == -1) 
				return;

			DataRow itemRow = dtItems.Rows[ItemListGrid.SelectedIndex];
			itemRow["ItemOrdID"] = catID;
		}

		/// <summary>
		/// Writes the key/value rows in FieldList to one existing order record. Row 0's value must
		/// be the record ID, and rows 1 onward are field names and values. It returns false, with a
		/// message, when the ID is missing or the update fails.
		/// </summary>
		private bool UpdateOrderFields(DataTable FieldList, string Message) 
		{
			string ErrorMessage = ResUtil.GetString("ErrorText_Error", Message) + "<br />";
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

			// Covers an empty table, a null ID value and an empty ID.
			if (FieldList.Rows.Count == 0 || FieldList.Rows[0][1] is DBNull || FieldList.Rows[0][1].ToString() == "") 
			{
				EditScreenControl1.UpdateMessage(ErrorMessage + ResUtil.GetString("ErrorText_OrderIdMissing"), EditScreenControl.MessageType.error);
				return false;
			}
					
			string OrdID = FieldList.Rows[0][1].ToString();

			try 
			{
				orderTextbase.ClearDocument();
				orderTextbase.CreateRecord(OrdID);

				// Starts at row 1, since row 0 holds the ID.
				for (int i = 1; i < FieldList.Rows.Count; i++) 
				{
					orderTextbase.PutEntriesX(FieldList.Rows[i][0].ToString(), FieldList.Rows[i][1].ToString());
				}

				orderTextbase.Update();

				string errorsExist = orderTextbase.GetErrors(ErrorMessage, true);
				if (errorsExist != "") 
				{
					EditScreenControl1.UpdateMessage(errorsExist, EditScreenControl.MessageType.error);
					return false;
				}
			}
			catch (System.Exception Ex) 
			{
				Utils.LogErrors(Ex);
				EditScreenControl1.UpdateMessage(ErrorMessage + Ex.Message, EditScreenControl.MessageType.error);
				return false;
			}

			return true;
		}
		#endregion	// Mark as received and copy

		/// <summary>
		/// Read-only views of item and receiving state for the page's data-binding expressions.
		/// </summary>
		protected bool IsCurrentItemNew
		{
			get { return orderSession.IsCurrentItemNew; }
		}

		protected bool IsReceiving
		{
			get { return isReceiving; }
		}

		// update OrderData table which contains information for the headers
		private void UpdateOrderInfo(int CurrentIndex) 
		{
			// Builds the header info for the item at CurrentIndex and stores it in
			// Session["OrderInfo"]. Each column is read only when the item table has it.
			if (orderSession == null || orderSession.ItemTable == null) 
				return;
			
			DataRow dr = orderSession.ItemTable.Rows[CurrentIndex];

			string OrdID = "", ItemTitle = "", ItemNum = "", ItemPub = "", ItemAuthor = "";
			if (itemTableHas("OrdID")) 
				OrdID = dr["OrdID"].ToString();

			if (itemTableHas(OrderTextbase.UserOrdCatTitle)) 
				ItemTitle = dr[OrderTextbase.UserOrdCatTitle].ToString();

			if (itemTableHas(OrderTextbase.UserOrdItemNumber)) 
				ItemNum = dr[OrderTextbase.UserOrdItemNumber].ToString();

			if (itemTableHas(OrderTextbase.UserOrdCatPublisher)) 
				ItemPub = dr[OrderTextbase.UserOrdCatPublisher].ToString();

			// Author is left empty for serial orders.
			if (!isSerial && itemTableHas(OrderTextbase.UserOrdCatAuthor)) 
				ItemAuthor = dr[OrderTextbase.UserOrdCatAuthor].ToString();
			OrderInfo orderInfo = new OrderInfo(OrdID, ItemTitle, ItemNum, ItemAuthor, ItemPub, isSerial, isReceiving);
			Session["OrderInfo"] = orderInfo;
		}

		/// <summary>
		/// True only when the session, its item table and the named column all exist, so callers
		/// can index the row without a missing-column exception.
		/// </summary>
		private bool itemTableHas(string fieldName) 
		{
			return orderSession != null && orderSession.ItemTable != null && orderSession.ItemTable.Columns.Contains(fieldName);
		}

		/// <summary>
		/// Title text built from the order noun.
		/// </summary>
		protected string PageTitle 
		{
			get 
			{
				return ResUtil.GetString("PageTitle_AddEdit", historyLinkText);
			}
		}
		#endregion
	}
}
