/*
 * Checks whether catalog records already match the order held in session under OrderInfo, and lets
 * an editor link one of them to that order. Page_Load requires catalog edit rights and picks the
 * ISSN or ISBN field mapping by the order's serial flag. It then queries the catalog by item
 * number and/or title, and either reports that nothing matched or fills one of two grids. Choosing
 * a grid row stores the row's CatID on the order record and sets the hidden SelectFlag. The close
 * button's script reads that flag to decide whether to reload the opener's order edit page. The
 * UserCat* and ItemNumberMap fields are set in Page_Load and must be set before the query and grid
 * methods run.
 */
namespace Evdanix.Genie
{
    using Evdanix.Genie.Components;
    using Evdanix.Genie.Utilities;
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;

    public class cataloged_items : Page
    {
        protected Button btnClose;
        protected DataGrid ItemListGrid;
        /// <summary>
        /// Display labels for the ISBN, ISSN and title fields, used in messages and in ISSNLabel.
        /// </summary>
        private string labelCatISBN = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, "CatISBN", "ISBN");
        private string labelCatISSN = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, "CatISSN", "ISSN");
        private string labelCatTitle = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, "CatTitle", "Title");
        /// <summary>
        /// Internal field name read from record XML (CatISSN or CatISBN); UserItemNumberMap holds
        /// the matching user-facing name used for query text and grid columns.
        /// </summary>
        protected string ItemNumberMap;
        /// <summary>
        /// Taken from session in Page_Load; every later method assumes it is non-null, which
        /// Page_Load ensures before calling them.
        /// </summary>
        private OrderInfo orderInfo;
        protected DataGrid SerialListGrid;
        protected HtmlInputHidden SelectFlag;
        protected Label UpdateLabel;
        protected string UserCatAuthor;
        protected string UserCatPublisher;
        protected string UserCatTitle;
        protected string UserItemNumberMap;

        /// <summary>
        /// Fills one grid row from a record node, with column names matching SetupDataGrid. The
        /// author is skipped for serials because that column does not exist, and DataRow's string
        /// indexer throws on an unknown column.
        /// </summary>
        private void AddItemFromXML(DataTable itemTable, XmlNode node)
        {
            DataRow row = itemTable.NewRow();
            itemTable.Rows.Add(row);
            row["CatID"] = Utils.GetEntriesXForReport(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, Evdanix.Genie.Components.GenieTextbase.StrNamespace, (XmlElement) node, "CatID");
            row[this.UserItemNumberMap] = Utils.GetEntriesXForReport(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, Evdanix.Genie.Components.GenieTextbase.StrNamespace, (XmlElement) node, this.ItemNumberMap);
            row[this.UserCatTitle] = Utils.GetEntriesXForReport(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, Evdanix.Genie.Components.GenieTextbase.StrNamespace, (XmlElement) node, "CatTitle");
            row[this.UserCatPublisher] = Utils.GetEntriesXForReport(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, Evdanix.Genie.Components.GenieTextbase.StrNamespace, (XmlElement) node, "CatPublisher");
            if (!this.orderInfo.IsSerial)
            {
                row[this.UserCatAuthor] = Utils.GetEntriesXForReport(Evdanix.Genie.Components.CatalogTextbase.TextbaseName, Evdanix.Genie.Components.GenieTextbase.StrNamespace, (XmlElement) node, "CatAuthor");
            }
        }

        /// <summary>
        /// Requests CatID, title, item number, publisher and author for the records matching the
        /// order. On any exception it shows the error, logs it and returns null. Page_Load treats
        /// that the same as no matches, so the no-records text is appended after the error.
        /// </summary>
        private XmlNodeList CheckCatalogExistence()
        {
            string[] elementPaths = new string[] { "CatID", this.UserCatTitle, this.UserItemNumberMap, this.UserCatPublisher, this.UserCatAuthor };
            Evdanix.Genie.Components.CatalogTextbase catalogTextbase = new Evdanix.Genie.Components.CatalogTextbase();
            try
            {
                XmlElement record = catalogTextbase.QueryX(this.GetCatalogQueryString(), elementPaths, null);
                return catalogTextbase.RecordNodes(record);
            }
            catch (Exception exception)
            {
                this.UpdateLabel.Text = ResUtil.GetString("ErrorText_Error", new object[] { exception.Message }) + "<br />";
                this.UpdateLabel.CssClass = "edit_error";
                Utils.LogErrors(exception);
            }
            return null;
        }

        /// <summary>
        /// Builds a query over the user-facing field names, joining the parts with "or". For
        /// example, item number 0-12'3 and title Cats yield find 'ISBNfield'='0-12 3' or
        /// 'Titlefield'='Cats'. Single quotes in values become spaces so they cannot close the
        /// quoted value. Page_Load guarantees at least one part is present.
        /// </summary>
        private string GetCatalogQueryString()
        {
            bool flag = false;
            string origQuery = "find ";
            if (this.orderInfo.ItemNumber != "")
            {
                flag = true;
                origQuery = origQuery + "'" + this.UserItemNumberMap + "'";
                origQuery = origQuery + "='" + this.orderInfo.ItemNumber.Replace("'", " ") + "'";
            }
            if (this.orderInfo.CatTitle != "")
            {
                if (flag)
                {
                    origQuery = origQuery + " or ";
                }
                origQuery = origQuery + "'" + this.UserCatTitle + "'='" + this.orderInfo.CatTitle.Replace("'", " ") + "'";
            }
            return origQuery;
        }

        /// <summary>
        /// Mirrors the query terms for display, using the ISSN label for serials. Values are
        /// HTML-encoded because the text goes into the label's markup.
        /// </summary>
        private string GetOrderInfoMessage()
        {
            bool flag = false;
            string str = "";
            if (this.orderInfo.ItemNumber != "")
            {
                flag = true;
                if (this.orderInfo.IsSerial)
                {
                    str = str + this.labelCatISSN + ": ";
                }
                else
                {
                    str = str + this.labelCatISBN + ": ";
                }
                str = str + HttpUtility.HtmlEncode(this.orderInfo.ItemNumber);
            }
            if (this.orderInfo.CatTitle != "")
            {
                if (flag)
                {
                    str = str + " or ";
                }
                str = str + this.labelCatTitle + ": " + HttpUtility.HtmlEncode(this.orderInfo.CatTitle);
            }
            return str;
        }

        /// <summary>
        /// Page_Load runs before postback commands and rebinds the grid by running the query again.
        /// The clicked row index therefore maps to a row of that same table. The null check covers
        /// requests where this grid was not bound.
        /// </summary>
        protected void ItemListGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            if (e.CommandName == "SelectItem")
            {
                int itemIndex = e.Item.ItemIndex;
                DataTable dataSource = (DataTable) this.ItemListGrid.DataSource;
                if (dataSource != null)
                {
                    string str = dataSource.Rows[itemIndex]["CatID"].ToString();
                    this.SaveCatalogID(str);
                    this.SelectFlag.Value = "true";
                }
            }
        }

        private void ItemListGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Column caption for the item number: ISSN for serial orders, ISBN otherwise.
        /// </summary>
        protected string ISSNLabel
        {
            get
            {
                if (this.orderInfo.IsSerial)
                {
                    return this.labelCatISSN;
                }
                return this.labelCatISBN;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        protected static string PageTitle
        {
            get
            {
                return ResUtil.GetString("PageTitle_CheckForRecords");
            }
        }

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Evdanix.Genie.Utilities.Keys.CanEdit(Evdanix.Genie.Components.CatalogTextbase.TextbaseName))
            {
                base.Response.Redirect("access_denied.aspx");
            }
            if (base.Session["OrderInfo"] != null)
            {
                this.orderInfo = (OrderInfo) base.Session["OrderInfo"];
            }
            // With no order, or neither title nor item number, nothing can be queried; the page
            // shows an error and the close button only closes the window.
            if ((this.orderInfo == null) || ((this.orderInfo.CatTitle == "") && (this.orderInfo.ItemNumber == "")))
            {
                this.UpdateLabel.Text = ResUtil.GetString("ErrorText_CheckNoFields");
                this.UpdateLabel.CssClass = "edit_error";
                this.btnClose.Attributes.Add("onclick", "self.close();");
            }
            else
            {
                this.UserCatTitle = Evdanix.Genie.Components.CatalogTextbase.UserCatTitle;
                this.UserCatAuthor = Evdanix.Genie.Components.CatalogTextbase.UserCatAuthor;
                this.UserCatPublisher = Evdanix.Genie.Components.CatalogTextbase.UserCatPublisher;
                if (this.orderInfo.IsSerial)
                {
                    this.UserItemNumberMap = Evdanix.Genie.Components.CatalogTextbase.UserCatISSN;
                    this.ItemNumberMap = "CatISSN";
                }
                else
                {
                    this.UserItemNumberMap = Evdanix.Genie.Components.CatalogTextbase.UserCatISBN;
                    this.ItemNumberMap = "CatISBN";
                }
                // Cleared so the messages below build on an empty label unless
                // CheckCatalogExistence writes an error first.
                this.UpdateLabel.Text = "";
                XmlNodeList nodeList = this.CheckCatalogExistence();
                if ((nodeList == null) || (nodeList.Count == 0))
                {
                    Label updateLabel = this.UpdateLabel;
                    updateLabel.Text = updateLabel.Text + ResUtil.GetString("LabelText_CheckNoRecords", new object[] { this.GetOrderInfoMessage() });
                    // Adds a sentence separator before the create-record hint whenever earlier
                    // text exists.
                    if (this.UpdateLabel.Text != "")
                    {
                        this.UpdateLabel.Text = this.UpdateLabel.Text + ". ";
                    }
                    this.UpdateLabel.Text = this.UpdateLabel.Text + ResUtil.GetString("LabelText_CheckCreateRecord");
                    this.UpdateLabel.CssClass = "edit_success";
                    this.btnClose.Attributes.Add("onclick", "self.close();");
                    this.DataBind();
                }
                else
                {
                    Label label3 = this.UpdateLabel;
                    label3.Text = label3.Text + " " + ResUtil.GetString("LabelText_CheckFound", new object[] { nodeList.Count.ToString() });
                    Label label4 = this.UpdateLabel;
                    label4.Text = label4.Text + " " + this.GetOrderInfoMessage();
                    if (this.UpdateLabel.Text != "")
                    {
                        this.UpdateLabel.Text = this.UpdateLabel.Text + ".  ";
                    }
                    this.UpdateLabel.Text = this.UpdateLabel.Text + ResUtil.GetString("LabelText_CheckOptions");
                    this.UpdateLabel.CssClass = "edit_success";
                    // Link back to the order edit page, e.g.
                    // .../orders_edit.aspx?RecordID=42&Serial="true" for serial order 42; the flag
                    // values carry literal double quotes.
                    string str = GenieAppConfig.Instance.GetWebApplicationHostUrl() + base.Request.ApplicationPath + "/orders_edit.aspx";
                    if (this.orderInfo != null)
                    {
                        str = str + "?RecordID=" + this.orderInfo.OrderID;
                        if (this.orderInfo.IsReceiving)
                        {
                            str = str + "&Receiving=\"true\"";
                        }
                        if (this.orderInfo.IsSerial)
                        {
                            str = str + "&Serial=\"true\"";
                        }
                    }
                    // SelectFlag is set to "true" on the server only after a row is selected. The
                    // opener is therefore reloaded only when the order was changed; otherwise the
                    // window just closes.
                    this.btnClose.Attributes.Add("onclick", "if(document.getElementById('SelectFlag').value=='true'){window.opener.location.href='" + str + "';} self.close();");
                    this.SetupDataGrid(nodeList);
                    this.DataBind();
                }
            }
        }

        private void InitializeComponent()
        {
            this.ItemListGrid.SelectedIndexChanged += new EventHandler(this.ItemListGrid_SelectedIndexChanged);
            this.Load += new EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Needs the order's ID. It builds an order textbase record under that ID with the catalog
        /// ID element and updates it, then reports either the collected errors (prefixed with the
        /// save-error text) or success in UpdateLabel.
        /// </summary>
        private bool SaveCatalogID(string catID)
        {
            string str = ResUtil.GetString("ErrorText_CheckSave");
            if (this.orderInfo.OrderID == "")
            {
                this.UpdateLabel.Text = str + ResUtil.GetString("ErrorText_CheckNoOrdID");
                this.UpdateLabel.CssClass = "edit_error";
                return false;
            }
            OrderTextbase textbase = new OrderTextbase();
            textbase.CreateRecord(this.orderInfo.OrderID);
            textbase.AddElement(OrderTextbase.UserOrdCatID, catID);
            textbase.Update();
            string str2 = textbase.GetErrors(str);
            if (str2 != "")
            {
                this.UpdateLabel.Text = str2;
                this.UpdateLabel.CssClass = "edit_error";
                return false;
            }
            this.UpdateLabel.Text = ResUtil.GetString("StatusText_CheckSuccess");
            this.UpdateLabel.CssClass = "edit_success";
            return true;
        }

        /// <summary>
        /// Serial counterpart of ItemListGrid_ItemCommand; it relies on the same rebinding in
        /// Page_Load so the row index matches the table.
        /// </summary>
        protected void SerialListGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            if (e.CommandName == "SelectSerial")
            {
                int itemIndex = e.Item.ItemIndex;
                DataTable dataSource = (DataTable) this.SerialListGrid.DataSource;
                if (dataSource != null)
                {
                    string str = dataSource.Rows[itemIndex]["CatID"].ToString();
                    this.SaveCatalogID(str);
                    this.SelectFlag.Value = "true";
                }
            }
        }

        /// <summary>
        /// Builds the table behind whichever grid fits the order: author is included only for
        /// non-serial orders. Serial orders go to SerialListGrid and others to ItemListGrid, and
        /// the unused grid is hidden. Command handlers are attached here, during Load, so they are
        /// in place before postback commands are raised.
        /// </summary>
        private void SetupDataGrid(XmlNodeList nodeList)
        {
            DataTable itemTable = new DataTable();
            itemTable.Columns.Add(new DataColumn("CatID", typeof(string)));
            itemTable.Columns.Add(new DataColumn(this.UserItemNumberMap, typeof(string)));
            itemTable.Columns.Add(new DataColumn(this.UserCatTitle, typeof(string)));
            itemTable.Columns.Add(new DataColumn(this.UserCatPublisher, typeof(string)));
            if (!this.orderInfo.IsSerial)
            {
                itemTable.Columns.Add(new DataColumn(this.UserCatAuthor, typeof(string)));
            }
            for (int i = 0; i < nodeList.Count; i++)
            {
                this.AddItemFromXML(itemTable, nodeList[i]);
            }
            if (!this.orderInfo.IsSerial)
            {
                this.ItemListGrid.DataSource = itemTable;
                this.ItemListGrid.DataBind();
                this.ItemListGrid.ItemCommand += new DataGridCommandEventHandler(this.ItemListGrid_ItemCommand);
                this.SerialListGrid.Visible = false;
            }
            else
            {
                this.SerialListGrid.DataSource = itemTable;
                this.SerialListGrid.DataBind();
                this.SerialListGrid.ItemCommand += new DataGridCommandEventHandler(this.SerialListGrid_ItemCommand);
                this.ItemListGrid.Visible = false;
            }
        }
    }
}
