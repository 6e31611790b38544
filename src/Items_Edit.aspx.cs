/*
 * Lets a user view, add, update, duplicate and delete the item records that belong to one catalog,
 * chosen by the CatalogID request value. Page_Load checks edit rights and resolves the catalog ID,
 * mapping a serial ID to its catalog when the page is opened from serial editing. It then sets up
 * EditScreenControl1 and attaches the button and grid handlers. On the first request it queries
 * the item textbase for that catalog and fills a DataTable kept in an ItemSession under
 * Session["ItemSession"]; postbacks reuse that object. The session's selected index decides which
 * row fills the edit fields, which buttons show, and which record save and delete act on. After a
 * successful add, save or delete, the in-memory table is changed to match and the catalog's
 * location list is rebuilt from the remaining rows.
 */
using System;
using System.Collections;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;
using System.Xml;
using System.Data;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.UI;

namespace Evdanix.Genie
{
    /// <summary>
    /// Summary description for Items_Edit.
    /// </summary>
    public class Items_Edit : System.Web.UI.Page
    {

        /// <summary>
        /// Per-user list and selection, stored in Session so that it outlives each request;
        /// Page_Load always assigns it before any button or grid handler runs.
        /// </summary>
        private ItemSession itemSession;
        /// <summary>
        /// Created in Page_Load only after the catalog ID has been checked; loading, saving and
        /// deleting all go through this one instance.
        /// </summary>
        private ItemTextbase itemTextbase;
        /// <summary>
        /// Stays empty unless the CatalogID request value passes Utils.IsPlainID; an empty value
        /// makes Page_Load redirect before anything else is loaded.
        /// </summary>
        private string catID = "";
        /// <summary>
        /// Computed once when the page object is built and used only by PageTitle.
        /// </summary>
        private string heading = GenieFieldMaps.Instance.Heading(ItemTextbase.TextbaseName);
        /// <summary>
        /// Fields that are always loaded into the item table even when the screen layout does not
        /// show them, so the ID and location columns exist for save, delete and location updates.
        /// Each is looked up by its alt name, and only the ones missing from the field collection
        /// are added.
        /// </summary>
        private string[] requiredFields = new string[] {"ItemID", 
		                                                "ItemBarCode", 
		                                                "ItemCopyInfo", 
		                                                "ItemLocation", 
		                                                "ItemSubLocation", 
		                                                "ItemShelf"};

        // page object

        protected EditScreenControl EditScreenControl1;
        /// <summary>
        /// Taken from EditScreenControl1 on every load; it can be null, which is why most uses
        /// check it first.
        /// </summary>
        protected System.Web.UI.WebControls.DataGrid ItemListGrid;
        /// <summary>
        /// Filled by UpdateCatalogLocations; the close-button script built for the CatalogEdit
        /// opener copies its value back into the opener page.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden LocationList;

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

        /// <summary>
        /// InitializeComponent must run before base.OnInit so that Page_Load is attached to Load
        /// before the page lifecycle raises it.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        #endregion

        /// <summary>
        /// Runs on every request, first request and postbacks alike; the button and grid events it
        /// attaches fire after Load, so it must always set up itemSession and itemTextbase first.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Response.Redirect with one argument ends the response, so nothing below runs for a
            // user without edit rights.
            if (!Keys.CanEdit(ItemTextbase.TextbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            // which catalog are we editing items for?
            if (Utils.IsPlainID(Request.Params["CatalogID"]))
                catID = Request.Params["CatalogID"];

            // if a catalog wasn't selected send it back to the catalog quick find
            if (catID == "")
            {
                // A request that came from serial editing goes back to the serial search instead
                // of the catalog search.
                if (Request.Params["Opener"] == "SerialEdit")
                {
                    Response.Redirect("serials_search.aspx");
                }
                else
                {
                    Response.Redirect("catalog_search.aspx");
                }
            }

            // if the item is coming from serials edit, find the CatID of the serial
            if (Request.Params["Opener"] == "SerialEdit")
            {
                // catID is overwritten here, so the query, the saved ItemCatID and the location
                // update all use the mapped catalog ID rather than the value passed in.
                SerialTextbase serTextbase = new SerialTextbase();
                catID = serTextbase.GetSerCatID(catID);
            }

            // create a textbase object
            itemTextbase = new ItemTextbase();

            // get screen information from the database
            try
            {
                // Screen data must load before FieldCollection, buttons or grids can be used; on
                // failure the error is logged and shown, the control is hidden, and the method
                // returns before any handler is attached.
                EditScreenControl1.SetScreenData("Items", "items_edit", "", Keys.CanDelete(ItemTextbase.TextbaseName), true);
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(ex.Message));
                return;
            }

            // wire up some button click events
            EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(AddSave_Command);
            // Handlers are attached again on every request because event subscriptions are not
            // kept between postbacks, and they must exist before the control raises its click
            // events.
            EditScreenControl1.OnNewButtonClick += new CommandEventHandler(New_Command);
            EditScreenControl1.OnDeleteButtonClick += new CommandEventHandler(Delete_Command);
            EditScreenControl1.OnDuplicateButtonClick += new CommandEventHandler(Duplicate_Command);

            // when the item paging grid updates the item selection, you will get a callback to this method
            ItemsGrid igc = EditScreenControl1.GetItemsGridControl();
            // The grid reports an index within the current page; ItemSelectionHandler turns it
            // into an index in the full table.
            igc.OnItemSelection += new Evdanix.Genie.ItemsGrid.ItemSelectionHandler(ItemSelectionHandler);

            // if you use an item list/datagrid you'll need a reference to it for later
            ItemListGrid = EditScreenControl1.GetItemListGrid();

            // load the data
            if (!IsPostBack)  // first time = all items
            {
                /// new session
                itemSession = new ItemSession();
                // A fresh session replaces any earlier one on each non-postback request, so
                // reopening the page always reloads the list from the textbase.
                Session["ItemSession"] = itemSession;


                // if load is successful for items
                if (GetRecordValues() && ItemListGrid != null)
                {
                    // Binding happens only when the load succeeded; with zero results ItemTable
                    // may still be null.
                    ItemListGrid.DataSource = itemSession.ItemTable;
                    ItemListGrid.DataBind();


                    // determine which item to display first
                    if (!string.IsNullOrEmpty(Request.Params["ItemID"]))
                    {
                        // the list has refreshed.  if we got a selected item (due to link from report), select it
                        string itemID = Request.Params["ItemID"];
                        // Linear scan comparing ItemID text; the first match is selected and the
                        // loop stops. When nothing matches, the fields keep the first item that
                        // GetRecordValues already displayed.
                        for (int i = 0; i < itemSession.ItemTable.Rows.Count; i++)
                        {
                            if (itemSession.ItemTable.Rows[i]["ItemID"].ToString() == itemID)
                            {
                                // found the selected item so go ahead and select it
                                SelectItem(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // non-postback; display the first item
                        ItemListGrid.SelectedIndex = itemSession.SelectedItemIndex;
                    }

                }


                // set up some client-side UI tricks
                // the close button runs some javascript onclick (close gets found in XML table)
                Button cmd = EditScreenControl1.GetButton("close");
                // The close button's client script depends on which page opened this window, given
                // by the Opener request value.
                if (cmd != null)
                {
                    if (Request.Params["Opener"] == "CatalogFull")
                    {
                        //catalog detail report - URL is catalog_report.aspx
                        string actionPath = Request.Url.GetLeftPart(UriPartial.Path);
                        // GetLeftPart(UriPartial.Path) drops the query string; cutting after the
                        // last slash keeps the folder, so a path ending in /items_edit.aspx
                        // becomes one ending in /catalog_report.aspx?AC=DO_DETAIL.
                        int lastSlash = actionPath.LastIndexOf("/");
                        actionPath = actionPath.Substring(0, lastSlash + 1);
                        actionPath += "catalog_report.aspx?AC=DO_DETAIL";

                        // The opener reloads the detail report so it shows the edited items, then
                        // this window closes.
                        cmd.Attributes.Add("onclick", "window.opener.location.href='" + actionPath + "'; self.close();");
                    }
                    else if (Request.Params["Opener"] == "CatalogEdit")
                    {
                        // The script writes the hidden LocationList value into the opener's
                        // catalog location textbox, only when that box exists and the value is not
                        // empty, then closes this window.
                        string jsCode = "var location=window.opener.document.getElementById('EditScreenControl1_txtCatLocation');";
                        jsCode += "if (location != null){";
                        jsCode += "  var value=document.getElementById('LocationList').value;";
                        jsCode += "  if (value != '') {";
                        jsCode += "    location.value=value}};";
                        jsCode += "self.close();";
                        cmd.Attributes.Add("onclick", jsCode);

                    }
                    else
                    {
                        // Any other opener just closes the window.
                        cmd.Attributes.Add("onclick", "self.close();");
                    }
                }
            }
            else // postback
            {
                // The session can be missing on a postback, for example after it expires; a new
                // empty one is stored so that later code has an object, but its ItemTable is null.
                itemSession = (ItemSession)Session["ItemSession"];
                if (itemSession == null)
                {
                    itemSession = new ItemSession();
                    Session["ItemSession"] = itemSession;
                }
                // Rebinding from the session table on each postback keeps the grid rows in step
                // with the in-memory list.
                if (ItemListGrid != null)
                {
                    // Binds the grid to the session table kept from the earlier request.
                    ItemListGrid.DataSource = itemSession.ItemTable;
                    ItemListGrid.DataBind();
                }
            }

            // Runs after the selection state for this request is known, so the visible buttons
            // match it.
            UpdateButtons();

            // Puts the cursor in the barcode field when the screen layout includes it.
            EditFieldInterface fi = EditScreenControl1.GetFieldInterface(ItemTextbase.UserItemBarCode);
            if (fi != null)
            {
                SetFocus(fi.UIControl);
            }


            // without this call y'all wont get <%# Container.DataItem("Author") %>
            DataBind();

            // when the item list/datagrid gets clicked, you'll get a callback to this method
            ItemListGrid.ItemCommand += new DataGridCommandEventHandler(ItemListGrid_ItemCommand);

            //hide the items grid and table if there are no items
            if (itemSession != null)
            {
                // The items grid control is hidden when there is no table or it has no rows, and
                // shown otherwise.
                if (itemSession.ItemTable == null || itemSession.ItemTable.Rows.Count == 0)
                {
                    igc.Visible = false;
                }
                else
                {
                    igc.Visible = true;
                }
            }
        }

        /// <summary>
        /// Loads every item of the catalog into a new session table and shows the first one.
        /// Returns false when no catalog is set or when building the query or reading results
        /// throws, and true otherwise, including when zero records are found.
        /// </summary>
        private bool GetRecordValues()
        {
            // make sure we have an item to work with
            if (catID == "")
                return false;

            // get the display list for the item grid
            EditScreenInfo screenInfo = EditScreenControl1.ScreenInfo;
            // Sort entries arrive as app names; each is turned into the textbase's alt name before
            // the query.
            string[] sortArray = screenInfo.ItemGridInfo.SortFieldList;
            if ((sortArray != null) && (sortArray.Length > 0))
            {
                // change the app names in the sort list to the alt names
                for (int i = 0; i < sortArray.Length; i++)
                {
                    // A leading minus marks a descending sort and is kept; for example "-ItemID"
                    // becomes "-" followed by the alt name of ItemID.
                    bool descending = (sortArray[i].Substring(0, 1) == "-");
                    if (descending)
                    {
                        sortArray[i] = "-" + GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, sortArray[i].Substring(1));
                    }
                    else
                    {
                        sortArray[i] = GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, sortArray[i]);
                    }
                }
            }
            else
            {
                // define a default display list
                sortArray = new string[1];
                // Without a configured sort list, results are ordered by ItemID.
                sortArray[0] = "ItemID";
            }

            // Clears any message left from an earlier action.
            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                EditScreenControl.MessageType.none);

            try
            {
                // get all the fields to use
                Hashtable fldColl = EditScreenControl1.FieldCollection;

                // The array must hold every screen field plus each required field the screen
                // lacks; for example 8 screen fields with 2 required fields absent give 10 slots.
                // Both loops below use the same test, so the array is filled exactly.
                int numFlds = fldColl.Count;
                foreach (string required in requiredFields)
                {
                    string altName = GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, required);
                    if (fldColl[altName] == null)
                    {
                        numFlds++;
                    }
                }

                string[] fields = new string[numFlds];
                int fieldIndex = 0;

                // Screen field keys come first in the requested field list.
                foreach (object key in fldColl.Keys)
                {
                    fields[fieldIndex++] = key.ToString();
                }

                foreach (string required in requiredFields)
                {
                    string altName = GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, required);
                    if (fldColl[altName] == null)
                    {
                        fields[fieldIndex++] = altName;
                    }
                }

                //search the textbase to get the appropriate items results
                XmlElement resultElm = itemTextbase.QueryX("find '" + ItemTextbase.UserItemCatID + "' = " + catID,
                    fields, sortArray);

                // The record count decides between filling the table and leaving the form ready
                // for a new entry.
                int resCount = itemTextbase.NumRecs(resultElm);

                // With no results, ItemTable is left as it was, which is null for a fresh session,
                // and persistent default values are placed in the fields.
                if (resCount > 0)
                {
                    // put the results into a datatable
                    itemSession.ItemTable = NewItemTable();
                    XmlNodeList recNodes = itemTextbase.RecordNodes(resultElm);
                    for (int i = 0; i < recNodes.Count; i++)
                    {
                        // Rows are appended in result order, so row indexes match the sorted query
                        // order.
                        int newItem = AddItemFromXML(recNodes[i]);
                        if (i == 0)
                        {
                            // The first record fills the edit fields and becomes the selection.
                            PopulateItemFromDataRow(newItem);
                            itemSession.SelectedItemIndex = newItem;
                        }
                    }
                }
                else
                {
                    // Fills the empty form with persistent default values.
                    EditScreenControl1.AssignPersistentDataToUI();
                }

            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + ex.Message + "<br/>",
                    EditScreenControl.MessageType.error);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Appends one row to the session table and fills it from an XML record node, returning the
        /// new row's index. The row is added before its values are set, and its columns must match
        /// the ones NewItemTable created.
        /// </summary>
        private int AddItemFromXML(XmlNode node)
        {
            DataTable itemTable = itemSession.ItemTable;

            DataRow row = itemTable.NewRow();
            itemTable.Rows.Add(row);

            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                EditFieldInterface fi = (EditFieldInterface)fldColl[key];
                // Values are read by the field's app name but stored under its user name, which is
                // the column name NewItemTable used.
                row[fi.UserName] = itemTextbase.GetEntriesX(fi.AppName, (XmlElement)node);
            }

            foreach (string required in requiredFields)
            {
                string altName = GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, required);
                if (fldColl[altName] == null)
                {
                    // Required fields missing from the screen are read by their app name and
                    // stored under their alt name, matching the extra columns.
                    row[altName] = itemTextbase.GetEntriesX(required, (XmlElement)node);
                }
            }

            // The new row is always last, so its index is Count - 1.
            return itemSession.ItemTable.Rows.Count - 1;
        }

        /// <summary>
        /// Copies a table row into the edit fields, one field per column by user name. An index of
        /// -1, meaning no selection, leaves the fields unchanged.
        /// </summary>
        private void PopulateItemFromDataRow(int rowIndex)
        {
            if (rowIndex == -1) return;

            DataRow row = itemSession.ItemTable.Rows[rowIndex];

            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                EditFieldInterface fi = (EditFieldInterface)fldColl[key];
                fi.Text = row[fi.UserName].ToString();
            }

        }


        /// <summary>
        /// Handles clicks on the item list; only the EditItem command selects an item.
        /// </summary>
        protected void ItemListGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            if (e.CommandName == "EditItem")
            {
                // clear messages
                EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                    EditScreenControl.MessageType.none);

                // display selected item
                if (ItemListGrid != null)
                {
                    // e.Item.ItemIndex counts from the top of the current page; for example page
                    // index 2 with page size 10 and item 3 gives table row 23.
                    int itemIndex = (ItemListGrid.CurrentPageIndex * ItemListGrid.PageSize + e.Item.ItemIndex);
                    SelectItem(itemIndex);
                }
            }
        }

        /// <summary>
        /// Called by the paging items grid with an index within the current page, and also by
        /// AddSave_Command after an add.
        /// </summary>
        public void ItemSelectionHandler(int itemIndex)
        {
            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                    EditScreenControl.MessageType.none);

            if (ItemListGrid != null)
            {
                // Same page-to-table conversion as ItemListGrid_ItemCommand.
                int index = ItemListGrid.CurrentPageIndex * ItemListGrid.PageSize + itemIndex;
                SelectItem(index);
            }
        }

        /// <summary>
        /// Makes a table row current: fills the fields, records the index on both the grid and the
        /// session, updates the buttons, and rebinds the page so bound expressions such as
        /// CurrentItemID see the new selection.
        /// </summary>
        private void SelectItem(int index)
        {
            PopulateItemFromDataRow(index);

            ItemListGrid.SelectedIndex = index;
            itemSession.SelectedItemIndex = index;

            UpdateButtons();
            DataBind();
        }

        /// <summary>
        /// Builds an empty table of string columns: one per screen field, named by user name, plus
        /// one per required field the screen lacks, named by alt name. This layout must match the
        /// field list used in GetRecordValues and the writes in AddItemFromXML.
        /// </summary>
        private DataTable NewItemTable()
        {
            DataTable itemTable = new DataTable();
            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                EditFieldInterface fi = (EditFieldInterface)fldColl[key];
                itemTable.Columns.Add(new DataColumn(fi.UserName, System.Type.GetType("System.String")));
            }

            foreach (string required in requiredFields)
            {
                string altName = GenieFieldMaps.Instance.AltName(ItemTextbase.TextbaseName, required);
                if (fldColl[altName] == null)
                {
                    itemTable.Columns.Add(new DataColumn(altName, System.Type.GetType("System.String")));
                }
            }

            return itemTable;
        }

        /// <summary>
        /// Handles both buttons: a "save" command updates the selected record, and any other
        /// command adds a new one. The record is written to the textbase first, and the session
        /// table, grid and catalog locations are changed only when that write succeeds.
        /// </summary>
        private void AddSave_Command(object sender, CommandEventArgs e)
        {
            string errorText = ResUtil.GetString("ErrorText_RecordSave");
            if (e.CommandName != "save")
            {
                errorText = ResUtil.GetString("ErrorText_RecordAdd");
            }

            bool success;

            // add or update the item text object
            string itemID = "";
            string[] fldList = new string[1];
            fldList[0] = "ItemID";

            // Stops before any message is cleared or anything is written when a required field is
            // empty.
            if (!EditScreenControl1.ValidateRequiredFields())
            {
                return;
            }

            // clear messages
            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                 EditScreenControl.MessageType.none);

            Hashtable fldColl = EditScreenControl1.FieldCollection;
            try
            {
                // Clears the textbase's working document so values from an earlier record are not
                // carried into this one.
                itemTextbase.ClearDocument();


                // update or create the record
                if (e.CommandName == "save")
                {
                    // Save updates the record whose ItemID is in the selected row, so it needs a
                    // valid selection; UpdateButtons shows Save only when one exists.
                    itemTextbase.CreateRecord(itemSession.ItemTable.Rows[itemSession.SelectedItemIndex]["ItemID"].ToString());
                }
                else // add
                {
                    itemTextbase.CreateRecord();
                }

                foreach (object key in fldColl.Keys)
                {

                    EditFieldInterface fi = (EditFieldInterface)fldColl[key];

                    // ItemID and ItemCatID are never taken from the form; the ID comes from the
                    // selected row or the add, and the catalog ID is written below from catID.
                    if ((fi.AppName != "ItemID")
                        && (fi.AppName != "ItemCatID"))
                    {
                        // Fields for which HasDot is true are skipped when writing the record.
                        if (!fi.HasDot)
                        {
                            itemTextbase.PutEntriesX(fi.AppName, fi.Text);
                            // Some fields write extra name/value pairs alongside their own value.
                            Dictionary<String, String> dExtra = fi.AdditionalOutputFields;
                            if (dExtra != null)
                            {
                                foreach (KeyValuePair<String, String> pair in dExtra)
                                {
                                    itemTextbase.PutEntriesX(pair.Key, pair.Value);
                                }
                            }
                        }
                        // Only on add, and only for textbox fields marked as persisting, is the
                        // entered value stored in a cookie.
                        if ((e.CommandName == "add") && (fi.NeedPersists) && (fi.IsTextBox) && !fi.HasDot)
                        {
                            Utils.SetPersistsCookie(fi.AppName, fi.Text);
                        }
                    }
                }

                // Every saved or added item is tied to the catalog this page is editing.
                itemTextbase.PutEntriesX("ItemCatID", catID);

                // update or commit the record
                if (e.CommandName == "save")
                { // save
                    itemTextbase.Update();
                }
                else
                { // add
                    // AddSingle returns the new record's ID; an empty ID is treated as a failed
                    // add below.
                    itemID = itemTextbase.AddSingle();
                }

                // A non-empty error string from the textbase marks the operation as failed and is
                // shown to the user.
                string dbErrorString = itemTextbase.GetErrors(errorText, true);
                if (dbErrorString != "")
                {
                    success = false;
                    EditScreenControl1.UpdateMessage(dbErrorString,
                        EditScreenControl.MessageType.error);
                }
                else
                {
                    success = true;
                    // An add that reports no errors but returns no ID still counts as a failure.
                    if ((e.CommandName != "save") && (itemID == ""))
                    {
                        // the add didn't work
                        success = false;
                        EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_ItemNoID"),
                            EditScreenControl.MessageType.error);
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.UpdateMessage(errorText + "<br/>" + ex.Message,
                    EditScreenControl.MessageType.error);
                success = false;
            }

            if (success)
            {
                if (e.CommandName == "save")
                {
                    if (ItemListGrid != null)
                    {
                        // Copies the saved form values back into the grid's selected row so the
                        // list shows the update without a reload.
                        UpdateItemFromUI(ItemListGrid.SelectedIndex);
                    }
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"),
                        EditScreenControl.MessageType.success);
                }
                else
                {
                    // The new row goes at the end of the session table with the ID returned by the
                    // textbase.
                    AddItemFromUI(itemID);

                    if (ItemListGrid != null)
                    {
                        // The new row is last in the table, so it becomes the selection.
                        ItemListGrid.SelectedIndex = itemSession.ItemTable.Rows.Count - 1;
                        itemSession.SelectedItemIndex = ItemListGrid.SelectedIndex;
                        ItemsGrid igc = EditScreenControl1.GetItemsGridControl();
                        if (itemSession.ItemTable.Rows.Count > 0)
                        {
                            igc.Visible = true;
                            if (ItemListGrid.AllowPaging)
                            {
                                // Jumps to the last page and selects the row there; for example 25
                                // rows with page size 10 gives index 24 and page-relative index 4,
                                // which ItemSelectionHandler turns back into 2 * 10 + 4 = 24.
                                ItemListGrid.CurrentPageIndex = ItemListGrid.PageCount - 1;
                                int pgIndex = ItemListGrid.SelectedIndex % ItemListGrid.PageSize;
                                ItemSelectionHandler(pgIndex);
                                igc.PagerUpdateSelection();
                            }
                        }
                        else
                        {
                            igc.Visible = false;
                        }
                    }

                    UpdateButtons();
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"),
                        EditScreenControl.MessageType.success);
                }
                // Rebuilds the catalog's location list, since the added or changed item may carry
                // a new location.
                UpdateCatalogLocations();
            }
        }

        /// <summary>
        /// Appends a row built from the current form values, with ItemID set to the ID the textbase
        /// returned, and rebinds the grid. The table is created first if none exists, as after
        /// loading a catalog with no items.
        /// </summary>
        private DataRow AddItemFromUI(string ItemID)
        {
            DataTable itemTable = itemSession.ItemTable;
            if (itemTable == null)
            {
                itemTable = NewItemTable();
                itemSession.ItemTable = itemTable;
            }

            DataRow row = itemTable.NewRow();

            // The ItemID field, when present, is given the new ID before the copy so the form and
            // the row agree.
            EditFieldInterface fi = EditScreenControl1.GetFieldInterface("ItemID");
            if (fi != null)
            {
                fi.Text = ItemID;
            }
            itemTable.Rows.Add(row);
            getItemFromUI(row);
            // Sets the ID column directly after copying the form values.
            row["ItemID"] = ItemID;

            if (ItemListGrid != null)
            {
                ItemListGrid.DataSource = itemSession.ItemTable;
                ItemListGrid.DataBind();
            }
            return row;
        }

        /// <summary>
        /// Copies each edit field's text into the row's column of the same user name; the reverse
        /// of PopulateItemFromDataRow.
        /// </summary>
        private void getItemFromUI(DataRow itemRow)
        {
            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                EditFieldInterface fi = (EditFieldInterface)fldColl[key];
                itemRow[fi.UserName] = fi.Text;
            }
        }

        /// <summary>
        /// Refreshes a table row from the form and rebinds the grid. Returns false only when no
        /// table exists.
        /// </summary>
        private bool UpdateItemFromUI(int index)
        {
            DataTable itemTable = itemSession.ItemTable;
            if (itemTable == null)
            {
                return false;
            }

            DataRow row;
            if (index != -1)
            {
                row = itemTable.Rows[index];
            }
            else
            {
                row = itemTable.NewRow();
            }

            getItemFromUI(row);

            if (ItemListGrid != null)
            {
                ItemListGrid.DataBind();
            }
            return true;
        }


        /// <summary>
        /// Deletes the selected item's record from the textbase, then from the session table, then
        /// rebuilds the catalog locations. The delete must report exactly one record removed; any
        /// other count shows an error and leaves the table unchanged.
        /// </summary>
        private void Delete_Command(object sender, CommandEventArgs e)
        {
            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                EditScreenControl.MessageType.none);
            // Reads the ID of the selected row; the Delete button is shown only when a row is
            // selected.
            string itemID = itemSession.ItemTable.Rows[itemSession.SelectedItemIndex]["ItemID"].ToString();

            string[] fldList = new string[1];
            fldList[0] = itemTextbase.IDField;

            int result;
            try
            {
                result = itemTextbase.DeleteX("find ItemID = " + itemID, fldList);
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + ex.Message,
                    EditScreenControl.MessageType.error);
                return;
            }

            if (result != 1)
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete"),
                    EditScreenControl.MessageType.error);
                return;
            }

            // The in-memory row is removed only after the textbase delete succeeded, and the
            // locations are rebuilt from the rows that remain.
            DeleteItemFromItemTable();

            UpdateCatalogLocations();
        }

        /// <summary>
        /// Removes the selected row and chooses the next selection. Removing a middle row lets the
        /// following row move into the same index, while removing the last row moves the selection
        /// back one. For example, with 3 rows deleting index 2 leaves a count of 2, so the new
        /// index is 1; deleting the only row gives -1.
        /// </summary>
        private void DeleteItemFromItemTable()
        {
            DataTable itemTable = itemSession.ItemTable;
            DataRow row = (DataRow)itemSession.ItemTable.Rows[itemSession.SelectedItemIndex];
            itemTable.Rows.Remove(row);

            int newIndex;
            if (itemSession.SelectedItemIndex == itemSession.ItemTable.Rows.Count)
            {
                //selected the last item, which is now gone
                newIndex = itemSession.SelectedItemIndex - 1;
                // Determine whether the selected page is now empty after the deletion
                int maxPage = itemSession.ItemTable.Rows.Count / ItemListGrid.PageSize;
                if (itemSession.ItemTable.Rows.Count % ItemListGrid.PageSize != 0)
                {
                    maxPage++;
                }
                // When the current page no longer exists, the grid moves to the last page, or to
                // page 0 when the table is empty.
                if (ItemListGrid.CurrentPageIndex >= maxPage)
                {
                    // Reset current page and retrieve details from new page
                    ItemListGrid.CurrentPageIndex = maxPage - 1 > 0 ? maxPage - 1 : 0;
                }
            }
            else
            {
                //selected an existing item, the selection index is unchanged
                newIndex = itemSession.SelectedItemIndex;
            }
            // A new index of -1 means the table is empty, so the fields are cleared instead of
            // selecting a row.
            if (newIndex != -1)
            {
                // refresh the UI with the appropriate item
                SelectItem(newIndex);
            }
            else
            {
                // it was the last item; reset UI
                ResetItemUI();
                DataBind();
            }
            string msg = ResUtil.GetString("StatusText_RecordDeleted");
            // With nothing left, the selection is cleared, a note that the catalog has no items is
            // added to the message, and only the Add button stays visible.
            if (newIndex == -1)
            {
                if (itemSession != null)
                {
                    itemSession.SelectedItemIndex = -1;
                }
                msg = msg + "<br/>" + ResUtil.GetString("ErrorText_CatalogNoItem");
                UpdateButtons();
            }
            // The items grid control is shown only while rows remain, and its pager is told about
            // the new selection.
            ItemsGrid igc = EditScreenControl1.GetItemsGridControl();
            if (itemTable.Rows.Count > 0)
            {
                igc.Visible = true;
                igc.PagerUpdateSelection();
            }
            else
            {
                igc.Visible = false;
            }
            EditScreenControl1.UpdateMessage(msg,
                EditScreenControl.MessageType.success);
        }

        /// <summary>
        /// Empties the text of every edit field.
        /// </summary>
        private void ResetItemUI()
        {
            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                EditFieldInterface fi = (EditFieldInterface)fldColl[key];
                fi.Text = "";
            }
        }

        /// <summary>
        /// Prepares a blank form for a new item: clears the selection so that only the Add button
        /// shows, empties the fields, then fills in persistent default values.
        /// </summary>
        private void New_Command(object sender, CommandEventArgs e)
        {

            if (ItemListGrid != null)
            {
                ItemListGrid.SelectedIndex = -1;
            }

            if (itemSession != null)
            {
                itemSession.SelectedItemIndex = -1;
            }

            // clear the UI -- empty values 
            ResetItemUI();

            // put persistent values into UI
            EditScreenControl1.AssignPersistentDataToUI();

            DataBind();

            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                EditScreenControl.MessageType.none);

            UpdateButtons();
        }

        /// <summary>
        /// Starts a new item from a copy of the current one: the form keeps its values, while
        /// ItemID and every field marked ClearOnDuplicate are emptied. The selection is cleared so
        /// that only Add shows, and the copy is saved as a new record.
        /// </summary>
        private void Duplicate_Command(object sender, CommandEventArgs e)
        {
            if (ItemListGrid != null)
            {
                ItemListGrid.SelectedIndex = -1;
            }

            if (itemSession != null)
            {
                itemSession.SelectedItemIndex = -1;
            }

            DataBind();
            EditScreenControl1.UpdateMessage(ResUtil.GetString("UpdateMsg_Placeholder"),
                EditScreenControl.MessageType.none);

            UpdateButtons();

            //clear the UI -- empty values
            EditFieldInterface fi;

            //clear the "key" value
            fi = EditScreenControl1.GetFieldInterface("ItemID");
            if (fi != null)
            {
                fi.Text = "";
            }

            //clear other "Clear" values
            Hashtable fldColl = EditScreenControl1.FieldCollection;
            foreach (object key in fldColl.Keys)
            {
                fi = (EditFieldInterface)fldColl[key];
                if (fi.ClearOnDuplicate)
                {
                    fi.Text = "";
                }
            }
        }

        //*******************************************************************
        // Catalog information has changed.  Update the catalog record.
        private void UpdateCatalogLocations()
        {
            // Collects the distinct item locations, passes them to the catalog textbase for this
            // catalog, and gets back the resulting location list through the ref argument.
            Hashtable itemLocations = GetItemLocations();
            CatalogTextbase catTextBase = new CatalogTextbase();
            string locationList = "";

            string errMsg = catTextBase.AddLocations(catID, itemLocations, ref locationList);
            // A non-empty return value is an error message; the hidden field is updated only on
            // success.
            if (errMsg != "")
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_CatLocationUpdate")
                    + "<br/>" + errMsg, EditScreenControl.MessageType.error);
            }
            else
            {
                LocationList.Value = locationList;
            }
        }

        //*******************************************************************
        // Get the Locations (and sublocations) based on all the items.
        private Hashtable GetItemLocations()
        {
            // Builds a table of distinct item locations keyed by trimmed lowercase text, so "Main
            // " and "main" count once; the first spelling found is kept, trimmed, as the value,
            // and empty locations are skipped.
            Hashtable items = new Hashtable();

            //load existing values to preserve
            if (itemSession != null && itemSession.ItemTable != null
                && itemSession.ItemTable.Columns.Contains(ItemTextbase.UserItemLocation))
            {
                // Reads every row of the session table, whatever page the grid is on.
                for (int i = 0; i < itemSession.ItemTable.Rows.Count; i++)
                {
                    DataRow row = itemSession.ItemTable.Rows[i];
                    if (row != null && row[ItemTextbase.UserItemLocation].ToString() != "")
                    {
                        string key = row[ItemTextbase.UserItemLocation].ToString().ToLower().Trim();
                        if (!items.ContainsKey(key))
                        {
                            items.Add(key, row[ItemTextbase.UserItemLocation].ToString().Trim());
                        }
                    }
                }
            }

            return items;
        }


        //*******************************************************************
        // 
        private void UpdateButtons()
        {
            // Shows either the buttons for an existing item or just Add, depending on whether a
            // row is selected; with no session it behaves as if nothing were selected.
            int selectedItem = -1;

            if (itemSession != null)
            {
                selectedItem = itemSession.SelectedItemIndex;
            }

            // No selection: only Add is offered.
            if (selectedItem == -1)
            {
                EditScreenControl1.ShowButtonAndParentCell("save", false);
                EditScreenControl1.ShowButtonAndParentCell("new", false);
                EditScreenControl1.ShowButtonAndParentCell("delete", false);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", false);
                EditScreenControl1.ShowButtonAndParentCell("add", true);
            }
            else
            {
                // A row is selected: Save, New, Delete and Duplicate are offered and Add is
                // hidden.
                EditScreenControl1.ShowButtonAndParentCell("save", true);
                EditScreenControl1.ShowButtonAndParentCell("new", true);
                EditScreenControl1.ShowButtonAndParentCell("delete", true);
                EditScreenControl1.ShowButtonAndParentCell("duplicate", true);
                EditScreenControl1.ShowButtonAndParentCell("add", false);
            }
        }

        /// <summary>
        /// Gives the selected row's ItemID, or an empty string when there is no session, no
        /// selection, no table, or the index is beyond the last row.
        /// </summary>
        protected string CurrentItemID
        {
            get
            {
                if (itemSession == null)
                {
                    return "";
                }
                if (itemSession.SelectedItemIndex == -1)
                {
                    return "";
                }
                if (itemSession.ItemTable != null
                    && itemSession.ItemTable.Rows.Count > itemSession.SelectedItemIndex
                    && itemSession.ItemTable.Rows[itemSession.SelectedItemIndex]["ItemID"] != null)
                {
                    return itemSession.ItemTable.Rows[itemSession.SelectedItemIndex]["ItemID"].ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Builds the title from the PageTitle_Edit resource string and this textbase's heading.
        /// </summary>
        protected String PageTitle
        {
            get { return ResUtil.GetString("PageTitle_Edit", heading); }
        }
    }

    //**************************************************************************
    //**************************************************************************
    //
    public class ItemSession
    {
        /// <summary>
        /// Holds the catalog's items loaded by the edit page; null until a load finds records or an
        /// add creates the table.
        /// </summary>
        private DataTable itemTable;
        /// <summary>
        /// Index of the current row in itemTable, or -1 when no item is selected.
        /// </summary>
        private int selectedItemIndex;


        /// <summary>
        /// A new session starts with no item selected.
        /// </summary>
        public ItemSession()
        {
            selectedItemIndex = -1;
        }

        /// <summary>
        /// Replaced as a whole on each load; rows are added and removed in place by the edit page.
        /// </summary>
        public DataTable ItemTable
        {
            get { return itemTable; }
            set { itemTable = value; }
        }

        /// <summary>
        /// Callers set this to -1 to mean no selection; other values are row indexes into
        /// ItemTable.
        /// </summary>
        public int SelectedItemIndex
        {
            get { return selectedItemIndex; }
            set { selectedItemIndex = value; }
        }
    }
}
