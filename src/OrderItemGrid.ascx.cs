/*
 * Shows order items in a DataGrid that is built in code. CreateDataGrid makes the grid and adds
 * one template column for each row of the table from CreateDataTable, then adds an edit link
 * column. GetItemGrid returns null until CreateDataGrid has run. Page_Load data-binds the control,
 * so each item literal swaps its field name for the formatted value from FormatFieldValue.
 * ItemListGrid_ItemCreated turns any data row whose first two data values are empty into one bold
 * row that spans the full width.
 */
namespace Evdanix.Genie
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using System.Text;

	using Evdanix.Genie.Utilities;
	using Evdanix.Genie.Components;

	/// <summary>
	///	Summary description for OrderItemGrid.
	/// </summary>
	public class OrderItemGrid : System.Web.UI.UserControl
	{
        /// <summary>
        /// Null until CreateDataGrid runs; GetItemGrid hands out this reference, so calling it
        /// earlier yields null.
        /// </summary>
        private DataGrid itemGrid;
        ///Name of the order textbase
        private string textbaseName = OrderTextbase.TextbaseName;
        //Define DataGrid headerstyle
        private string HeaderStyleCssClass = "gridheader";
        private HorizontalAlign HeaderStyleHorizontalAlign = HorizontalAlign.Center;
        private int HeaderStyleHeight = 25;
        ///Define DataGrid itemstyle
        private int ItemStyleHeight = 20;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Binds this control and its children, which includes the grid once CreateDataGrid has
			// added it; this binding is what fires each item literal's DataBinding handler.
			this.DataBind();
		}

		/// <summary>
		/// Returns the base DataGrid object of the user control
		/// </summary>
		public DataGrid GetItemGrid()
		{
			return itemGrid;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Wires Page_Load before base.OnInit raises Init, so the handler is in place well
			// before Load.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Wires up the page events.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        ///		This webform control template for DataGrid
        /// </summary>
		public class DataGridTemplate : ITemplate
		{
			/// <summary>
			/// Chooses what InstantiateIn builds; only Header and Item produce a control.
			/// </summary>
			ListItemType templateType;
			/// <summary>
			/// Header text for a header template; for an item template it is the data field name,
			/// kept in the literal's Text until binding replaces it.
			/// </summary>
			string columnName;

			public DataGridTemplate(ListItemType type, string colname)
			{
				templateType = type;
				columnName = colname;
			}

			/// <summary>
			///		This method is called once by the parent DataGrid for each of its templates.
			/// </summary>
			/// <param name="container">The parent control is passed a reference to the new LiteralControl object</param>
			public void InstantiateIn(Control container)
			{
				Literal lc = new Literal();

				switch(templateType)
				{
					// The field name is stored as the literal's text because the static binding
					// handler gets only the sender and reads the name back from lc.Text.
					case ListItemType.Item:
						lc.Text = columnName;
						container.Controls.Add(lc);
						lc.DataBinding += new EventHandler(DataGrid_DataBinding);
						break;
					case ListItemType.Header:
						lc.Text = columnName;
						container.Controls.Add(lc);
						break;
					// Footer, separator and other template types add no control.
					default:
						break;
				}
			}

			/// <summary>
			///		Replaces the literal's field name with the formatted field value when it is data bound.
			/// </summary>
			protected static void DataGrid_DataBinding(object sender, EventArgs e)
			{
				Literal lc = (Literal)sender;
				// The literal's naming container is the DataGridItem row, and that row is what the
				// field value is read from.
				DataGridItem container = (DataGridItem)lc.NamingContainer;
				lc.Text = FormatFieldValue(container, lc.Text);
			}

			/// <summary>
			///		Format the field value according to the field name.
			/// </summary>
			/// <returns>Formatted field's value</returns>
			protected static string FormatFieldValue(DataGridItem container, string FieldName)
			{
				string str = Utils.GetFieldValue(container, FieldName);
				int len = 0;
				int index;
				// A value without CRLF is returned unchanged. Otherwise each CRLF-separated piece
				// loses one leading '*' and the pieces are joined with "; ".
				int sepIndex = str.IndexOf("\r\n");

				if (sepIndex == -1)
					return str;

				string item;
				StringBuilder strFormated = new StringBuilder("");
				ArrayList arr = new ArrayList();
				// split the field into an array on line breaks, dropping a leading '*' from each element
				while (sepIndex != -1)
				{
					// index is the length of the piece from len up to the separator, and len then
					// skips the two-character CRLF. For "*A\r\nB", the first pass takes "*A",
					// trims it to "A" and moves len to 4.
					index = sepIndex - len;
					item = str.Substring(len, index);
					if(item.Length > 0 && item.StartsWith("*"))
					{
						item = item.Substring(1, item.Length-1);
					}

					arr.Add(item);
					len += index + "\r\n".Length;
					sepIndex = str.IndexOf("\r\n", len);
				}

				// Picks up the text after the last CRLF. A trailing CRLF leaves nothing here, so
				// "A\r\n" yields just "A". Empty pieces in the middle are kept, so "A\r\n\r\nB"
				// gives "A; ; B".
				if (len < str.Length)
				{
					index = str.Length - len;
					item = str.Substring(len, index);
					if(item.Length > 0 && item.StartsWith("*"))
					{
						item = item.Substring(1, item.Length-1);
					}
					arr.Add(item);
				}

				// format the string
				for (int i=0; i<arr.Count; i++)
				{
					strFormated.Append(arr[i]);
					if (i != arr.Count - 1)
						strFormated.Append("; ");
				}
				return strFormated.ToString();
			}
		}

        /// <summary>
        ///		CreateDataGrid
        ///		
        ///		Builds the item grid with a template column for each order field and an edit button column.
        /// </summary>
        public void CreateDataGrid()
        {
            // Each call creates a new grid and replaces the reference that GetItemGrid returns.
            itemGrid = new DataGrid();
            this.Controls.Add(itemGrid);
            itemGrid.Visible = true;
            itemGrid.ID = "ItemListGrid";
            itemGrid.AllowPaging = false;
            itemGrid.AlternatingItemStyle.BackColor = Color.Gainsboro;
            itemGrid.ShowHeader = true;
            itemGrid.AutoGenerateColumns = false;
            itemGrid.BorderWidth = 1;
            itemGrid.BackColor = Color.White;
            itemGrid.BorderColor = Color.LightSteelBlue;
            itemGrid.Width = Unit.Pixel(686);
            // Every item the grid creates passes through ItemListGrid_ItemCreated, which is where
            // heading rows are reshaped.
            itemGrid.ItemCreated += new DataGridItemEventHandler(ItemListGrid_ItemCreated);

            DataTable tbl = CreateDataTable();

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                DataRow originalRow = tbl.Rows[i];

                TemplateColumn tmpColumn = new TemplateColumn();
                string strText = originalRow["Label"].ToString();
                
                tmpColumn.HeaderTemplate = new DataGridTemplate(ListItemType.Header, strText);
                tmpColumn.HeaderStyle.Height = HeaderStyleHeight;
                tmpColumn.HeaderStyle.CssClass = HeaderStyleCssClass;
                tmpColumn.HeaderStyle.HorizontalAlign = HeaderStyleHorizontalAlign;
                // The item template gets the field name, not the label, so binding looks up that
                // field in the row.
                tmpColumn.ItemTemplate = new DataGridTemplate(ListItemType.Item, originalRow["Name"].ToString());
                tmpColumn.ItemStyle.Height = ItemStyleHeight;
                // Width is stored as an int, so ToString and int.Parse simply round-trip it.
                tmpColumn.ItemStyle.Width = Unit.Pixel(int.Parse(originalRow["Width"].ToString()));

                // Align is compared in lowercase, so "Center" matches "center"; any other value
                // leaves the default alignment.
                switch (originalRow["Align"].ToString().ToLower())
                {
                    case "center":
                        tmpColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
                        break;
                    case "left":
                        tmpColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                        break;
                    case "right":
                        tmpColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                        break;
                }

                itemGrid.Columns.Add(tmpColumn);
            }

            // Added after the five template columns, so it becomes the sixth and last column.
            // Clicking it raises the grid's item command with the name EditItem.
            ButtonColumn button = new ButtonColumn();
            itemGrid.Columns.Add(button);
            button.ButtonType = ButtonColumnType.LinkButton;
            button.Text = ResUtil.GetString("LabelText_Edit");
            button.ItemStyle.Width = Unit.Pixel(50);
            button.ItemStyle.CssClass = "grey_button";
            button.CommandName = "EditItem";
            button.HeaderStyle.CssClass = "gridheader";
            button.HeaderStyle.Height = 25;
            button.ItemStyle.HorizontalAlign = HorizontalAlign.Center;

            this.Controls.Add(itemGrid);
        }

        /// <summary>
        ///		Create DataTable that contains the database columns.
        /// </summary>
        /// <returns>DataTable containing 
        ///			Columns: Name, Width, Align, and Label
        ///			Rows: each column of the table);</returns>
        private DataTable CreateDataTable()
        {
            DataTable tbl = new DataTable();
            tbl.Columns.Add(new DataColumn("Name", typeof(string)));
            tbl.Columns.Add(new DataColumn("Width", typeof(int)));
            tbl.Columns.Add(new DataColumn("Align", typeof(string)));
            tbl.Columns.Add(new DataColumn("Label", typeof(string)));

            // Row order sets column order in the grid. The Total row uses a plain field name and a
            // resource label instead of an OrderTextbase field and a field-map label.
            DataRow row = tbl.NewRow();
            tbl.Rows.Add(row);
            row["Name"] = OrderTextbase.UserOrdItemNumber;
            row["Width"] = 100;
            row["Align"] = "Center";
            row["Label"] = GenieFieldMaps.Instance.AltLabel(textbaseName, "OrdItemNumber", "Item Number");

            row = tbl.NewRow();
            tbl.Rows.Add(row);
            row["Name"] = OrderTextbase.UserOrdCatTitle;
            row["Width"] = 310;
            row["Align"] = "Left";
            row["Label"] = GenieFieldMaps.Instance.AltLabel(textbaseName, "OrdCatTitle", "Title");

            row = tbl.NewRow();
            tbl.Rows.Add(row);
            row["Name"] = OrderTextbase.UserOrdNumberOfCopies;
            row["Width"] = 80;
            row["Align"] = "Center";
            row["Label"] = GenieFieldMaps.Instance.AltLabel(textbaseName, "OrdNumberOfCopies", "Number of Copies");

            row = tbl.NewRow();
            tbl.Rows.Add(row);
            row["Name"] = OrderTextbase.UserOrdListPrice;
            row["Width"] = 80;
            row["Align"] = "Center";
            row["Label"] = GenieFieldMaps.Instance.AltLabel(textbaseName, "OrdListPrice", "List Price");

            row = tbl.NewRow();
            tbl.Rows.Add(row);
            row["Name"] = "Total";
            row["Width"] = 68;
            row["Align"] = "Center";
            row["Label"] = ResUtil.GetString("LabelText_Total");

            return tbl;
        }

		/// <summary>
		///		The ItemCreated event handler.
		/// </summary>
		/// <param name="sender">Event source.</param>
		/// <param name="e">Event argument.</param>
		protected static void ItemListGrid_ItemCreated(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// DataItem is null for items not built from a data row, such as the header, and when
			// items are rebuilt without binding; those items are left alone. The cast needs a
			// source that yields DataRowView items, as a DataTable or DataView does.
			DataRowView rowView = (DataRowView)e.Item.DataItem;
			if(rowView == null)
			{
				return;
			}

			// The indexes here refer to the data source's columns, not the grid's. A row whose
			// first two data values are empty becomes a heading row that shows its third value.
			if(rowView[0].ToString() == "" && rowView[1].ToString() == "" && e.Item.Cells.Count > 1)
			{
				string s = rowView[2].ToString();
				// Removing index 1 five times drops the four other template cells and the edit
				// cell, leaving only cell 0 of the six.
				e.Item.Cells.RemoveAt(1);
				e.Item.Cells.RemoveAt(1);
				e.Item.Cells.RemoveAt(1);
				e.Item.Cells.RemoveAt(1);
				e.Item.Cells.RemoveAt(1);
				e.Item.BackColor = Color.LightSteelBlue;
				// A span of 6 lets the one remaining cell cover all five template columns and the
				// edit column.
				e.Item.Cells[0].ColumnSpan = 6;
				e.Item.Cells[0].Width = Unit.Pixel(700);
				e.Item.Cells[0].HorizontalAlign = HorizontalAlign.Center;
				e.Item.Cells[0].Text = s;
				e.Item.Font.Bold = true;
			}
		}
	}
}
