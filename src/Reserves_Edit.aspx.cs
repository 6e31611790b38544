/*
 * Serves a pop-up page that lists the active reserves on one catalog record, lets a user add a
 * reserve or cancel one, and fills the catalog title fields on the form. Page_Load checks rights
 * and the CatalogID parameter, sets up the edit control, attaches the grid, add and type handlers,
 * and on first load builds the reserve table and fills it through GetRecordValues. The reserve
 * DataTable lives in Session["ResData"] between postbacks. Add_Command and the grid's Cancel
 * command write a record through SetRecordValues and then reload the list with
 * GetRecordValues(true). Persistent text fields are stored in cookies and read back, with location
 * and item barcode kept only when the reserve type matches.
 */
using System;
using System.Collections;

using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie {
    /// <summary>
    /// Page code-behind for editing reserves; every member below works against the field collection
    /// exposed by EditScreenControl1.
    /// </summary>
    public class Reserves_Edit
        : Page
    {
        /// <summary>
        /// True when the reserve table has at least one row; set in Page_Load and GetRecordValues,
        /// and decides whether the reserve grid is shown.
        /// </summary>
        protected bool HasReserves;
        protected EditScreenControl EditScreenControl1;

        /// <summary>
        /// Catalog record ID taken from the CatalogID parameter; it stays empty unless IsPlainID
        /// accepts the value, and it is used both in reserve queries and as ResCatID on new
        /// records.
        /// </summary>
        private string catID = "";
        /// <summary>
        /// Textbase heading resolved once per page instance at field initialisation and shown
        /// through PageTitle.
        /// </summary>
        private string heading = GenieFieldMaps.Instance.Heading(ReserveTextbase.TextbaseName);
        /// <summary>
        /// Fields that must be fetched and kept as table columns even when the screen definition
        /// has no control for them; "BorrName.ResBorrID" uses the dot notation that GetFieldName
        /// resolves.
        /// </summary>
        private string[] requiredFields = { "ResID", "ResCatID", "ResStatus", "ResType", "ResDateRequested", "ResLocation", "ResItemBC", "BorrName.ResBorrID" };
        /// <summary>
        /// Rows shown in ReserveListGrid; the same instance is kept in Session["ResData"] so it
        /// survives postbacks.
        /// </summary>
        private DataTable reserveTable;
        private ReserveTextbase reserveTextbase;
        /// <summary>
        /// Assigned in Page_Load from the edit control, so it is null until that runs.
        /// </summary>
        protected DataGrid ReserveListGrid;

        #region Web Form Designer generated code
        /// <summary>
        /// Attaches Page_Load before the base OnInit runs, so the Load event is wired for every
        /// request.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Runs on every request, so the event handlers below are attached again each time; without
        /// them postback events from the grid, add button and type list would not reach this page.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Response.Redirect with a single argument ends the response, so nothing after a
            // failed check runs.
            if (!Utilities.Keys.CanEdit(ReserveTextbase.TextbaseName))
                Response.Redirect("access_denied.aspx");

            // catID is set only when IsPlainID accepts the value; a missing or rejected CatalogID
            // leaves it empty and sends the user to the catalog search.
            if (Utilities.Utils.IsPlainID(Request.Params["CatalogID"]))
                catID = Request.Params["CatalogID"];
            if (catID == "")
                Response.Redirect("catalog_search.aspx");

            // If the screen definition cannot be loaded the error is logged and shown, the control
            // is hidden and the rest of the setup is skipped.
            try
            {
                EditScreenControl1.SetScreenData(ReserveTextbase.TextbaseName, "reserves_edit", "", Utilities.Keys.CanDelete(ReserveTextbase.TextbaseName), false);
            }
            catch (Exception e2)
            {
                Utilities.Utils.LogErrors(e2);
                EditScreenControl1.Visible = false;
                Response.Write(Utilities.Utils.FormatErrorDisplay(e2.Message));
                return;
            }

            // Add_Command handles the add/save button raised by the edit control.
            EditScreenControl1.OnAddSaveButtonClick += new CommandEventHandler(this.Add_Command);

            ReserveListGrid = EditScreenControl1.GetReserveListGrid();
            ReserveListGrid.ItemCommand += new DataGridCommandEventHandler(this.ReserveListGrid_ItemCommand);

            // A type change posts back at once so SetType can enable the location or barcode
            // fields before the form is submitted.
            DropDownList ResTypeDDL = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);
            if (ResTypeDDL != null)
            {
                ResTypeDDL.AutoPostBack = true;
                ResTypeDDL.SelectedIndexChanged += new EventHandler(this.ResType_Changed);
            }

            // A new textbase object is made on each request; only the DataTable is carried in the
            // session.
            reserveTextbase = new ReserveTextbase();

            // First load: build an empty table matching the screen fields, put the three types
            // into the list and load the active reserves together with catalog info and persisted
            // values.
            if (!IsPostBack)
            {
                reserveTable = NewReserveTable();
                Session["ResData"] = reserveTable;

                InitTypeList();
                GetRecordValues(false);

                if (ReserveListGrid != null)
                {
                    ReserveListGrid.DataSource = reserveTable;
                    ReserveListGrid.DataBind();
                }

                // make sure the close button javascript references the original catalog report,
                //  in case the caller has navigated to another report (i.e., availability)
                Button CloseBtn = EditScreenControl1.GetButton("close");
                // Points the close button's script at catalog_report.aspx in the same directory as
                // this page: everything after the last slash of the current URL is replaced, so
                // .../reserves_edit.aspx becomes .../catalog_report.aspx?AC=DO_DETAIL, and
                // validation is skipped so closing never runs validators.
                if (CloseBtn != null)
                {
                    string tmpClick = Request.Url.AbsoluteUri;
                    int pos = tmpClick.LastIndexOf("/");
                    tmpClick = tmpClick.Substring(0, pos + 1);
                    tmpClick += "catalog_report.aspx?AC=DO_DETAIL";
                    CloseBtn.Attributes.Add("onclick", "window.opener.location.href='" + tmpClick + "'; self.close();");
                    CloseBtn.CausesValidation = false;
                }
            }
            else
            {
                // Postback: reuse the table kept in the session; if the session no longer holds
                // it, an empty table is created and stored so the grid still binds.
                reserveTable = (DataTable)Session["ResData"];
                if (reserveTable == null)
                {
                    reserveTable = NewReserveTable();
                    Session["ResData"] = reserveTable;
                }

                if (ReserveListGrid != null)
                {
                    ReserveListGrid.DataSource = reserveTable;
                    ReserveListGrid.DataBind();
                }
            }

            // The grid is hidden when there are no reserves.
            HasReserves = reserveTable.Rows.Count > 0;
            if (HasReserves)
                EditScreenControl1.ShowReserveGrid(true);
            else
                EditScreenControl1.ShowReserveGrid(false);

            // Reapplies the enabled state and contents of the location and barcode fields for the
            // selected type on every request.
            SetType();

            // Puts the cursor in the borrower field when the screen has one.
            EditFieldInterface BorrowerField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResBorrID);
            if (BorrowerField != null)
                SetFocus(BorrowerField.UIControl);

            DataBind();
        }

        #endregion
        #region UI Event Handlers

        /// <summary>
        /// Switches the location and item barcode fields by the text of the selected reserve type:
        /// "title" disables and clears both, "location" enables only the location, "item" enables
        /// only the barcode. The enabled field is prefilled from its cookie when it is a persistent
        /// textbox, and the other field is emptied. Any other text, or a missing type list, leaves
        /// the fields alone.
        /// </summary>
        private void SetType()
        {
            TextBox LocCtrl = EditScreenControl1.GetTextBox(ReserveTextbase.UserResLocation);
            TextBox BarCodeCtrl = EditScreenControl1.GetTextBox(ReserveTextbase.UserResItemBC);
            HyperLink LocLink = EditScreenControl1.GetHyperLink("lnk" + ReserveTextbase.UserResLocation);
            HyperLink BCLink = EditScreenControl1.GetHyperLink("lnk" + ReserveTextbase.UserResItemBC);
            DropDownList ResTypeControl = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);
            if (ResTypeControl != null)
            {
                // Comparison is on the item text, so the strings must match those added in
                // InitTypeList.
                string TypeStr = ResTypeControl.SelectedItem.Text;
                if (TypeStr == "title")
                {
                    EnableCtrl(LocCtrl, LocLink, false);
                    EnableCtrl(BarCodeCtrl, BCLink, false);
                    EditFieldInterface ItemBCField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResItemBC);
                    if (ItemBCField != null)
                        ItemBCField.Text = "";
                    EditFieldInterface ResLocField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResLocation);
                    if (ResLocField != null)
                        ResLocField.Text = "";
                }
                else if (TypeStr == "location")
                {
                    EnableCtrl(LocCtrl, LocLink, true);
                    EnableCtrl(BarCodeCtrl, BCLink, false);
                    EditFieldInterface ResLocField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResLocation);
                    if ((ResLocField != null) && (ResLocField.NeedPersists) && (ResLocField.IsTextBox))
                        ResLocField.Text = Utilities.Utils.GetCookie(ResLocField.AppName);
                    EditFieldInterface ItemBCField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResItemBC);
                    if (ItemBCField != null)
                        ItemBCField.Text = "";
                }
                else if (TypeStr == "item")
                {
                    EnableCtrl(LocCtrl, LocLink, false);
                    EnableCtrl(BarCodeCtrl, BCLink, true);
                    EditFieldInterface ItemBCField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResItemBC);
                    if ((ItemBCField != null) && (ItemBCField.NeedPersists) && (ItemBCField.IsTextBox))
                        ItemBCField.Text = Utilities.Utils.GetCookie(ItemBCField.AppName);
                    EditFieldInterface ResLocField = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResLocation);
                    if (ResLocField != null)
                        ResLocField.Text = "";
                }
            }
        }

        /// <summary>
        /// Sets enabled state and CSS class together so a disabled textbox also looks read-only;
        /// either control may be null and is then skipped.
        /// </summary>
        private static void EnableCtrl(TextBox txtCtrlID, HyperLink linkCtrlID, bool DoEnable)
        {
            if (txtCtrlID != null)
            {
                txtCtrlID.Enabled = DoEnable;
                if (DoEnable)
                    txtCtrlID.CssClass = "item_edit_textinput";
                else
                    txtCtrlID.CssClass = "item_edit_readonly";

            }
            if (linkCtrlID != null)
                linkCtrlID.Enabled = DoEnable;
        }

        /// <summary>
        /// Handles only the "Cancel" command; other grid commands do nothing.
        /// </summary>
        protected void ReserveListGrid_ItemCommand(Object sender, DataGridCommandEventArgs e)
        {
            string CommandName = e.CommandName;
            if (CommandName == "Cancel")
            {
                // Header and footer items have a negative ItemIndex and are ignored.
                int ItemIndex = e.Item.ItemIndex;
                if (ItemIndex >= 0)
                {
                    ReserveListGrid.SelectedIndex = ItemIndex;
                    // Relies on the grid layout keeping the reserve ID in the next-to-last column.
                    string id = ReserveListGrid.SelectedItem.Cells[ReserveListGrid.Columns.Count - 2].Text;	// resID is hidden in next to last column
                    if (id != "")
                    {
                        // Marks the reserve canceled with today's date; on success the list is
                        // reloaded without touching the form fields, which also refreshes
                        // HasReserves.
                        string Err = SetRecordValues(id, true); // isCancel
                        if (Err != "")
                        {
                            EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordUpdate") + "<br />" + Err, EditScreenControl.MessageType.error);
                        }
                        else
                        {
                            GetRecordValues(true);		// bReservesOnly
                        }

                        // After a failed cancel HasReserves keeps its value from Page_Load.
                        if (HasReserves)
                            EditScreenControl1.ShowReserveGrid(true);
                        else
                            EditScreenControl1.ShowReserveGrid(false);
                    }
                }
                DataBind();
            }
        }

        /// <summary>
        /// Adds a reserve from the form: clears the message, stops if required fields are empty,
        /// saves through SetRecordValues and on success reloads the list and clears the form for
        /// the next entry.
        /// </summary>
        private void Add_Command(Object sender, CommandEventArgs e)
        {
            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);
            if (!EditScreenControl1.ValidateRequiredFields())
                return;

            // An empty resID with isCancel false takes the create branch of SetRecordValues.
            string Err = SetRecordValues("", false);    // resID, isCancel
            if (Err != "")
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordAdd") + "<br />" + Err, EditScreenControl.MessageType.error);
            }
            else
            {
                EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordAdded"), EditScreenControl.MessageType.success);
                // Reloading only the reserves updates HasReserves, which is used below to show or
                // hide the grid.
                GetRecordValues(true);			// bReservesOnly

                // clear fields, except for the persistent values 
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // Only controls whose exact runtime type is TextBox are cleared; non-persistent
                // fields are emptied, while persistent ones keep their text for the next entry.
                foreach (Object key in fieldCollection.Keys)
                {
                    EditFieldInterface fdef = (EditFieldInterface)fieldCollection[key];
                    if (fdef.UIControl.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
                    {
                        if (!fdef.NeedPersists)
                        {
                            fdef.Text = "";
                        }
                        else
                        {
                            // some textbox fields are not stored currently depending on the Restype
                            DropDownList ResTypeDDL = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);
                            // Persistent location text is kept only when the type is "location"
                            // and barcode text only when it is "item"; otherwise they are cleared
                            // like normal fields.
                            if (fdef.AppName == "ResLocation")
                            {
                                if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "location"))
                                    fdef.Text = "";
                            }
                            if (fdef.AppName == "ResItemBC")
                            {
                                if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "item"))
                                    fdef.Text = "";
                            }
                        }
                    }
                }

                if (HasReserves)
                    EditScreenControl1.ShowReserveGrid(true);
                else
                    EditScreenControl1.ShowReserveGrid(false);

            }
        }

        #endregion


        /// <summary>
        /// Reloads the active reserves for catID into reserveTable; when bReservesOnly is false it
        /// also fills the catalog fields first and the persisted values afterwards. Errors are
        /// logged and shown on the screen rather than thrown.
        /// </summary>
        private void GetRecordValues(bool bReservesOnly)
        {
            try
            {
                int Ctr = 0;
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;	// create (out of band) reserve fields, limit number selected
                if (!bReservesOnly)
                    DisplayCatalogInfo(fieldCollection);

                // The array is sized for every screen field plus each required field the screen
                // lacks; for example 6 screen fields and 2 missing required fields give 8 slots.
                int NumReserveFields = fieldCollection.Count;

                foreach (string field in requiredFields)
                {	// add required fields if missing
                    string rfield = GetFieldName(field, false);
                    if (fieldCollection[rfield] == null)
                        NumReserveFields++;
                }
                string[] ReserveFields = new string[NumReserveFields];
                // Catalog-bound dot fields are not requested from the reserve textbase; they are
                // filled by DisplayCatalogInfo instead.
                foreach (Object Key in fieldCollection.Keys)
                {
                    EditFieldInterface fdef = (EditFieldInterface)fieldCollection[Key];
                    if (fdef.HasDot)
                    {
                        string TbaseName = Utils.GetSecondaryTextbaseName(fdef.PrimaryName);
                        if (TbaseName != CatalogTextbase.TextbaseName)
                            ReserveFields[Ctr++] = Key.ToString();
                    }
                    else
                    {
                        ReserveFields[Ctr++] = Key.ToString();
                    }
                }
                // Missing required fields are requested under their resolved names so
                // AddItemFromXML and the table columns can find them.
                foreach (string field in requiredFields)
                {	// add required fields if missing
                    string rfield = GetFieldName(field, false);
                    if (fieldCollection[rfield] == null)
                        ReserveFields[Ctr++] = rfield;
                }

                // The table is cleared rather than replaced when it exists so that
                // Session["ResData"] keeps pointing at the same object.
                if (reserveTable == null)
                {	// establish new view of reserves
                    reserveTable = NewReserveTable();
                    Session["ResData"] = reserveTable;
                }
                else
                {
                    reserveTable.Rows.Clear();
                }

                // Matches reserves with active status whose catalog ID equals catID, so canceled
                // reserves drop out of the list after a cancel.
                string Query = "find ('" + ReserveTextbase.UserResStatus + "' = active)";	// bind to only active reserves
                Query += " and ('" + ReserveTextbase.UserResCatID + "' = " + catID + ")";	// bind to only reserves for this catID
                XmlElement Reserves = reserveTextbase.QueryX(Query, ReserveFields, null);
                int NumReserves = reserveTextbase.NumRecs(Reserves);
                // Each returned record becomes one row in reserveTable.
                if (NumReserves > 0)
                {
                    XmlNodeList ReserveRecords = reserveTextbase.RecordNodes(Reserves);
                    for (int i = 0; i < ReserveRecords.Count; i++)
                    {
                        AddItemFromXML(ReserveRecords[i]);
                    }
                }

                // Persisted values are applied only on the full load, so reloading after an add or
                // cancel leaves the form untouched.
                if (!bReservesOnly)
                    AssignPersistentDataToUI();

                HasReserves = reserveTable.Rows.Count > 0;               // empty table if invalid catalog record
                DataBind();
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_Error", e.Message), EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Displays the title for the reserve catalog entry being edited
        /// </summary>
        /// <param name="fieldCollection">collection of field display definitions</param>
        private void DisplayCatalogInfo(Hashtable fieldCollection)
        {
            // Names of catalog fields reached through dot notation, mapped through the
            // alternate-name table.
            ArrayList ConnectFields = new ArrayList();			// cross walk fields
            foreach (object Key in fieldCollection.Keys)
            {
                EditFieldInterface fdef = (EditFieldInterface)fieldCollection[Key];
                // Only fields whose secondary textbase is the catalog take part.
                if (fdef.HasDot)
                {
                    string TbaseName = Utils.GetSecondaryTextbaseName(fdef.PrimaryName);
                    if (TbaseName == CatalogTextbase.TextbaseName)
                    {	// genie.ini alternate name mapping from secondary lookup (back to original name) to that used for lookup
                        string ac = GenieFieldMaps.Instance.AltName(TbaseName, fdef.SecondaryName);
                        ConnectFields.Add(ac);
                    }
                }
                if (ConnectFields.Count > 0)
                {
                    string[] cts = new string[ConnectFields.Count];
                    for (int i = 0; i < ConnectFields.Count; i++)
                    {	// copy list to array
                        cts[i] = (string)ConnectFields[i];
                    }

                    CatalogTextbase catTextbase = new CatalogTextbase();
                    // Looks up the catalog record with ID catID and asks only for the collected
                    // fields.
                    XmlElement request = catTextbase.QueryX("find CatID = " + catID, cts, null);	// bind to only requested catalog entry
                    // When no record matches, the catalog title field shows a not-found message
                    // instead of data.
                    if (catTextbase.NumRecs(request) < 1)
                    {
                        EditFieldInterface fdef2 = EditScreenControl1.GetFieldInterface(CatalogTextbase.UserCatTitle + "." + ReserveTextbase.UserResCatID);
                        if (fdef2 != null)
                            fdef2.Text = ResUtil.GetString("ErrorText_CatTitleNotFound");
                            
                    }			
                    else
                    {	// found the catalog record
                        // Each collected field is filled from the found record through the control
                        // keyed as name + "." + the reserve catalog-ID field.
                        foreach (string ac in ConnectFields)
                        {
                            EditFieldInterface fdef2 = EditScreenControl1.GetFieldInterface(ac + "." + ReserveTextbase.UserResCatID);
                            if (fdef2 != null)
                                fdef2.Text = catTextbase.GetEntriesStringX(fdef2.SecondaryName, request);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one table row for a reserve record node; the row is added first and then filled
        /// column by column.
        /// </summary>
        private void AddItemFromXML(XmlNode node)
        {
            DataRow Row = reserveTable.NewRow();
            reserveTable.Rows.Add(Row);

            Hashtable fieldCollection = EditScreenControl1.FieldCollection;
            foreach (Object Key in fieldCollection.Keys)
            {
                EditFieldInterface fdef = (EditFieldInterface)fieldCollection[Key];
                // Columns follow the same rule as NewReserveTable: every field except
                // catalog-bound dot fields, keyed by the field's UserName.
                if (fdef.HasDot)
                {
                    string TbaseName = Utils.GetSecondaryTextbaseName(fdef.PrimaryName);
                    if (TbaseName != CatalogTextbase.TextbaseName)
                    {
                        Row[fdef.UserName] = reserveTextbase.GetEntriesX(fdef.AppName, (XmlElement)node);
                    }
                }
                else
                {
                    Row[fdef.UserName] = reserveTextbase.GetEntriesX(fdef.AppName, (XmlElement)node);

                }
            }

            // Required fields the screen lacks are read with their raw names but stored under the
            // resolved names used as column keys.
            foreach (string rfield in requiredFields)
            {	// add required fields if missing
                string TargetKey = GetFieldName(rfield, false);
                if (fieldCollection[TargetKey] == null)
                {
                    Row[TargetKey] = reserveTextbase.GetEntriesX(rfield, (XmlElement)node);
                }
            }
        }

        /// <summary>
        /// Create new reserve record,
        /// </summary>
        /// <returns>string containing textbase error message if error</returns>
        private string SetRecordValues(string resID, bool isCancel)
        {
            // Fields set by the code itself rather than copied from the form; they are skipped
            // when the screen values are pushed into the record.
            Hashtable strippedFields = new Hashtable();
            strippedFields.Add("ResID", "");				//  key for updates
            strippedFields.Add("ResCatID", "");				//  foreign key
            strippedFields.Add("ResBorrID", "");			// foreign key
            strippedFields.Add("ResDateRequested", "");		// foreign key
            strippedFields.Add("ResStatus", "");			// foreign key

            try
            {
                // Clears the textbase document before each write so no earlier record data is sent
                // along.
                reserveTextbase.ClearDocument(); 			// creating a new document
                // Cancel branch: opens the existing record by resID, stamps today's date as the
                // cancel date and sets status to "canceled" before updating it.
                if (isCancel)
                {
                    reserveTextbase.CreateRecord(resID);
                    reserveTextbase.PutEntriesX(ReserveTextbase.UserResDateCanceled, GenieAppConfig.Instance.GetToday());
                    reserveTextbase.PutEntriesX("ResStatus", "canceled");
                    reserveTextbase.Update();
                }
                else
                {
                    // Creates a new reserve; the borrower is entered as a full name and must
                    // resolve to a borrower ID before anything is written.
                    string resBorrIdAltLabel = reserveTextbase.AltLabel("ResBorrID", "Name");
                    string borrID = "";
                    EditFieldInterface fdef = EditScreenControl1.GetFieldInterface(ReserveTextbase.UserResBorrID);
                    if ((fdef != null) && (fdef.Text != ""))
                    {
                        BorrowerTextbase btextbase = new BorrowerTextbase();
                        borrID = btextbase.GetIDByName(fdef.Text);    // find on Full Name field
                        // A name that finds no borrower returns an "invalid" message; an empty
                        // borrower field returns an "information required" message.
                        if (borrID == "")
                        {
                            return ResUtil.GetString("ErrorText_Invalid", resBorrIdAltLabel);
                        }
                    }
                    if (borrID == "")
                    {
                        return ResUtil.GetString("ErrorText_InfoRequired", resBorrIdAltLabel);
                    }

                    // Catalog ID, borrower ID, request date and active status are set from the
                    // page state rather than from the form.
                    reserveTextbase.CreateRecord();
                    reserveTextbase.PutEntriesX("ResCatID", catID);
                    reserveTextbase.PutEntriesX("ResBorrID", borrID);
                    reserveTextbase.PutEntriesX(ReserveTextbase.UserResDateRequested, GenieAppConfig.Instance.GetToday());
                    reserveTextbase.PutEntriesX("ResStatus", "active");

                    // store persistent fields (if any) used for this reserve, 
                    //   exclude the catalog ID, the borrower ID, and the res ID
                    //   always for next new entry (in case location and barcode get cleared after add)

                    string appName;
                    // Cookies for the set fields: the borrower cookie stores the typed name rather
                    // than the resolved ID, and the catalog ID and reserve ID are never stored.
                    foreach (string field in strippedFields.Keys)
                    {	// genie.ini alternate name mapping from (original name) to actual name used in DB
                        // Maps each original field name to the name used by the screen before
                        // looking up its control.
                        appName = GenieFieldMaps.Instance.AltName(ReserveTextbase.TextbaseName, field);
                        EditFieldInterface fd = EditScreenControl1.GetFieldInterface(appName);
                        if ((fd != null) && (fd.NeedPersists) && (fd.IsTextBox))
                        {
                            if ((field == "ResBorrID") && (fdef != null))
                                Utils.SetPersistsCookie(fd.AppName, fdef.Text);  // resolved borrid not on screen
                            else
                                if ((field != "ResCatID") && (field != "ResID"))
                                Utils.SetPersistsCookie(fd.AppName, fd.Text);
                        }
                    }

                    Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                    foreach (Object Key in fieldCollection.Keys)
                    {	// push available fields into the reserve record
                        EditFieldInterface fdef2 = (EditFieldInterface)fieldCollection[Key];
                        // Copies every screen field that is not in the set above and not a dot
                        // field into the new record.
                        if ((strippedFields[fdef2.AppName] == null) && (!fdef2.HasDot))
                        {
                            reserveTextbase.PutEntriesX(fdef2.AppName, fdef2.Text);
                            // only store text box result for reserve "type" (fields validator on add), current ones
                            // excluding res item bc for now for "title" lookups, option of title entry/select/view 
                            if ((fdef2.NeedPersists) && (fdef2.IsTextBox))
                            {
                                DropDownList ResTypeDDL = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);
                                // The field value is always written to the record; these checks
                                // only decide whether it is saved to a cookie. Location is kept
                                // only for "location" type and barcode only for "item" type.
                                if (fdef2.AppName == "ResLocation")
                                {
                                    if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "location"))
                                        continue;
                                }
                                if (fdef2.AppName == "ResItemBC")
                                {
                                    if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "item"))
                                        continue;
                                }
                                Utils.SetPersistsCookie(fdef2.AppName, fdef2.Text);
                            }
                        }
                    }
                    // The record is written only here, after all entries are set.
                    reserveTextbase.Add();
                }
                // A textbase error message is returned to the caller for display; an empty string
                // means success.
                string Err = reserveTextbase.GetErrors("");
                if (Err != "")
                    return Err;
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                return e.Message;
            }
            return "";
        }

        /// <summary>
        /// Fills the reserve type list with "title", "location" and "item" (values 1, 2, 3) and
        /// selects "title"; called only on first load.
        /// </summary>
        private void InitTypeList()
        {
            DropDownList ResTypeControl = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);
            if (ResTypeControl != null)
            {
                ListItem item = new ListItem();
                item.Text = "title";
                item.Value = "1";
                ResTypeControl.Items.Add(item);

                item = new ListItem();
                item.Text = "location";
                item.Value = "2";
                ResTypeControl.Items.Add(item);

                item = new ListItem();
                item.Text = "item";
                item.Value = "3";
                ResTypeControl.Items.Add(item);

                ResTypeControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// If there is a cross textbase (dot) notation, substitute '_at_'
        /// </summary>
        /// <param name="SubstDot">true to convert dot notation, false otherwise</param>
        protected static string GetFieldName(string OriginalName, bool SubstDot)
        {
            // PosDot > 0 means a name starting with a dot is treated as a plain name.
            int PosDot = OriginalName.IndexOf(".");
            // For "BorrName.ResBorrID" the part before the dot is mapped in the textbase named
            // from "ResBorrID" and the part after it in the reserve textbase, and the two are
            // joined with "." or, if SubstDot, with "_at_".
            if (PosDot > 0)
            {
                string SecondaryName = OriginalName.Substring(0, PosDot);
                string SecondaryTextbase = OriginalName.Substring(PosDot + 1);
                string Textbase = Utils.GetSecondaryTextbaseName(SecondaryTextbase);
                if (SubstDot)
                    return Global.AppConfig.AltName(Textbase, SecondaryName) + "_at_" + Global.AppConfig.AltName(ReserveTextbase.TextbaseName, SecondaryTextbase);
                else
                    return Global.AppConfig.AltName(Textbase, SecondaryName) + "." + Global.AppConfig.AltName(ReserveTextbase.TextbaseName, SecondaryTextbase);
            }
            else
                return Global.AppConfig.AltName(ReserveTextbase.TextbaseName, OriginalName);
        }

        /// <summary>
        /// Builds an empty table with one string column per reserve field on the screen plus one
        /// per required field the screen lacks, matching the keys AddItemFromXML writes.
        /// </summary>
        private DataTable NewReserveTable()
        {
            DataTable newTable = new DataTable();
            Hashtable fieldCollection = EditScreenControl1.FieldCollection;
            foreach (Object Key in fieldCollection.Keys)
            {
                EditFieldInterface fdef = (EditFieldInterface)fieldCollection[Key];
                if (fdef.HasDot)
                {
                    string TbaseName = Utils.GetSecondaryTextbaseName(fdef.PrimaryName);
                    if (TbaseName != CatalogTextbase.TextbaseName)
                        newTable.Columns.Add(new DataColumn(fdef.UserName, typeof(System.String)));
                }
                else
                {
                    newTable.Columns.Add(new DataColumn(fdef.UserName, typeof(System.String)));
                }
            }

            foreach (string field in requiredFields)
            {	// add required fields if missing
                string TargetKey = GetFieldName(field, false);
                if (fieldCollection[TargetKey] == null)
                    newTable.Columns.Add(new DataColumn(TargetKey, typeof(System.String)));
            }
            return newTable;
        }

        /// <summary>
        /// Raised on the type list's AutoPostBack and reapplies the field states for the new type.
        /// </summary>
        public void ResType_Changed(object sender, System.EventArgs e)
        {
            SetType();
        }

        /// <summary>
        /// Assume session aware textbox/dropdown, push session key to persistent storage, and
        ///  pull initial value for new entries
        /// </summary>
        public void AssignPersistentDataToUI()
        {
            // some textbox fields are not stored currently depending on the Restype
            DropDownList ResTypeDDL = EditScreenControl1.GetDropDownList(ReserveTextbase.UserResType);

            Hashtable fc = EditScreenControl1.FieldCollection;
            foreach (string fieldName in fc.Keys)
            {
                EditFieldInterface appControl = (EditFieldInterface)EditScreenControl1.FieldCollection[fieldName];
                if ((appControl != null) && (appControl.IsTextBox) && (appControl.NeedPersists))
                {
                    if (appControl.AppName == "ResLocation")
                    {
                        if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "location"))
                            continue;
                    }
                    if (appControl.AppName == "ResItemBC")
                    {
                        if ((ResTypeDDL == null) || (ResTypeDDL.SelectedItem.Text != "item"))
                            continue;
                    }
                    string sessionKey = Utils.GetCookie(appControl.AppName);
                    if (sessionKey != "")
                        appControl.Text = sessionKey;
                }
            }
        }


        /// <summary>
        /// Page title built from the textbase heading, for use in the page markup.
        /// </summary>
        protected string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_AddEdit", heading);
            }
        }

    }
}
