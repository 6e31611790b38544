/*
 * Builds a reserves table at run time. CreateDataGrid adds a bold title label and a DataGrid whose
 * five template columns come from the rows of an in-memory DataTable, followed by a hidden ResID
 * column and a Cancel link column. Each item template puts the field name into a Literal and, at
 * binding, replaces it with that field's value; multi-line values are joined with "; ".
 * GetReservesGrid returns the grid to the page and ShowTitle hides the title. Both are only
 * meaningful after CreateDataGrid has run.
 */
namespace Evdanix.Genie
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Evdanix.Genie.Components;
	using Evdanix.Genie.Utilities;

	/// <summary>
	///		Summary description for ReservesGrid.
	///
	/// </summary>
	public class ReservesGrid : System.Web.UI.UserControl
	{
		// default datagrid header settings
		private string HeaderStyleCssClass					= "gridheader";
		/// <summary>
		/// Header and item styling applied to every template column; heights are in pixels.
		/// </summary>
		private HorizontalAlign HeaderStyleHorizontalAlign	= HorizontalAlign.Center;
		private int HeaderStyleHeight						= 25;
		private int ItemStyleHeight							= 20;

		private Label title;
		private DataGrid reservesGrid;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Binding the control also binds the grid, which fires the item templates' DataBinding
			// handlers.
			this.DataBind();
		}

		// gets the datagrid that is constructed and returns it to the calling page
		public DataGrid GetReservesGrid()
		{
			return reservesGrid;
		}

		#region Web Form Designer generated code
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
		/// Title and grid are added to Controls in that order, so the title renders above the grid.
		/// </summary>
		public void CreateDataGrid()
		{
			#region DataGrid title stuff
			title = new Label();
			title.Text = "<br />" + ResUtil.GetString("LabelText_CurrentReserves") + "<br />";
			title.Attributes.Add("style", "font-weight:bold");
			this.Controls.Add(title);
			#endregion
			
			#region Original datagrid stuff
			reservesGrid = new DataGrid();
			this.Controls.Add(reservesGrid);

			reservesGrid.Visible = true;
			reservesGrid.ID = "ReservesGrid";
			reservesGrid.AllowPaging = false;
			reservesGrid.ShowHeader = true;
			reservesGrid.AutoGenerateColumns = false;
			reservesGrid.CssClass = "reserves_grid";
			reservesGrid.AlternatingItemStyle.CssClass = "reserves_grid_alt";
			
			// Each table row becomes one column, in row order.
			DataTable dt = ReservesGrid.CreateDataTable();

			for ( int row = 0; row < dt.Rows.Count; row++ ) {
				DataRow dr = dt.Rows[row];
				
				TemplateColumn col = new TemplateColumn();
				string name = dr["Label"].ToString();
				// The header template receives the display label, and the item template receives
				// the field name that it resolves for each row at binding time.
				col.HeaderTemplate = new DataGridTemplate(ListItemType.Header, name);
				col.HeaderStyle.Height = HeaderStyleHeight;
				col.HeaderStyle.CssClass = HeaderStyleCssClass;
				col.HeaderStyle.HorizontalAlign = HeaderStyleHorizontalAlign;
				col.ItemTemplate = new DataGridTemplate(ListItemType.Item, dr["Name"].ToString());
				col.ItemStyle.Height = ItemStyleHeight;
				// No row sets Width, so the cell is DBNull, whose ToString is "", and the column
				// keeps its default width.
				if ((dt.Columns.Contains("Width")) && (dr["Width"].ToString() != ""))
					col.ItemStyle.Width = Unit.Pixel(Convert.ToInt32(dr["Width"]));
				// Every row uses "Center"; lower-casing matches it here, and any unlisted value
				// leaves the default alignment.
				switch (dr["Align"].ToString().ToLower()) {
					case "center":
						col.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
						break;
					case "left":
						col.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
						break;
					case "right":
						col.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
						break;
				}
				reservesGrid.Columns.Add(col);
				
			}

			// create foreign key column - used for cancelling reserve
			BoundColumn boundCol = new BoundColumn();
			boundCol.DataField = "ResID";
			boundCol.Visible = false;
			reservesGrid.Columns.Add(boundCol);

			// CommandName "Cancel" makes each link raise the grid's CancelCommand, which the page
			// handles. It cancels a listed reserve, so the boxes for a new one are not validated; the
			// column does not pass CausesValidation on to its links under Mono, so each link is set.
			ButtonColumn bcol = new ButtonColumn();
			reservesGrid.ItemCreated += delegate(object sender, DataGridItemEventArgs e) {
				// The last cell belongs to the Cancel column because it is added last; adding a
				// column after it would point this at the wrong cell.
				foreach (Control link in e.Item.Cells[e.Item.Cells.Count - 1].Controls)
					if (link is LinkButton) ((LinkButton)link).CausesValidation = false;
			};
			reservesGrid.Columns.Add(bcol);
			bcol.ButtonType = ButtonColumnType.LinkButton;
			bcol.Text = ResUtil.GetString("LabelText_Cancel");
			bcol.ItemStyle.Width = Unit.Pixel(50);
			bcol.ItemStyle.CssClass = "grey_button";
			bcol.CommandName = "Cancel";
			bcol.HeaderStyle.CssClass = "gridheader";
			bcol.HeaderStyle.Height = 25;
			bcol.ItemStyle.HorizontalAlign = HorizontalAlign.Center;
			this.Controls.Add(reservesGrid);
			#endregion

		}

		private static DataTable CreateDataTable(){
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("Name", typeof(string)));			//Column Name
			dt.Columns.Add(new DataColumn("Width", typeof(int)));			//Column Width
			dt.Columns.Add(new DataColumn("Align", typeof(string)));		//Column Alignment
			dt.Columns.Add(new DataColumn("Label", typeof(string)));		//Column Label

			DataRow dr = dt.NewRow();
			// The row is added before its fields are filled in; later assignments still reach the
			// table because the DataRow is the same object.
			dt.Rows.Add(dr);
			// Row order fixes column order: name, request date, type, item, location.
			dr["Name"] = GenieFieldMaps.Instance.AltName(ReserveTextbase.TextbaseName, "BorrName.ResBorrID");
			dr["Align"] = "Center";
			dr["Label"] = GenieFieldMaps.Instance.AltLabel(ReserveTextbase.TextbaseName,"ResBorrID","Name");

			dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr["Name"] = ReserveTextbase.UserResDateRequested;
			dr["Align"] = "Center";
			dr["Label"] = GenieFieldMaps.Instance.AltLabel(ReserveTextbase.TextbaseName,"ResDateRequested","Request Date");

			dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr["Name"] = ReserveTextbase.UserResType;
			dr["Align"] = "Center";
			dr["Label"] = GenieFieldMaps.Instance.AltLabel(ReserveTextbase.TextbaseName,"ResType","Type");
		
			dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr["Name"] = ReserveTextbase.UserResItemBC;
			dr["Align"] = "Center";
			dr["Label"] = GenieFieldMaps.Instance.AltLabel(ReserveTextbase.TextbaseName,"ResItemBC","Item");
		
			dr = dt.NewRow();
			dt.Rows.Add(dr);
			dr["Name"] = ReserveTextbase.UserResLocation;
			dr["Align"] = "Center";
			dr["Label"] = GenieFieldMaps.Instance.AltLabel(ReserveTextbase.TextbaseName,"ResLocation","Location");
			
			return dt;
		}

		public void ShowTitle(bool show){
			// Does nothing until CreateDataGrid has created the title.
			if (title != null){
				title.Visible = show;
			}
		}

		#region public class DataGridTemplate 
		/// <summary>
		/// Template shared by headers and items; footers render nothing.
		/// </summary>
		public class DataGridTemplate : ITemplate
		{
			private ListItemType templateType;
			private string columnName;

			public DataGridTemplate(ListItemType type, string colname)
			{
				templateType = type;
				columnName = colname;
			}
			
			public void InstantiateIn(System.Web.UI.Control container)
			{
				Literal lc = new Literal();
				switch(templateType) {
					case ListItemType.Header:
						lc.Text = columnName;
						container.Controls.Add(lc);
						break;
					case ListItemType.Item:
						lc.Text = columnName;
						container.Controls.Add(lc);
						// Until binding, Text holds the field name; the handler reads it back as
						// the lookup key and then overwrites it.
						lc.DataBinding += new System.EventHandler(DataGrid_DataBinding);
						break;
					case ListItemType.Footer:
						break;
				}
			}
	
			protected static void DataGrid_DataBinding(object sender, System.EventArgs e){
				Literal l = (Literal)sender;
				// The Literal's naming container is the grid row, which provides the data item for
				// the lookup.
				DataGridItem container = (DataGridItem)l.NamingContainer;

				l.Text = FormatFieldValue(container, l.Text);
			}

			/// <summary>
			/// Splits a value on CRLF, strips one leading asterisk from each piece and joins the
			/// pieces with "; ". For example, "*A\r\nB\r\n" gives pieces "A" and "B", then "A; B";
			/// the trailing separator adds no piece, but "A\r\n\r\nB" gives "A; ; B".
			/// </summary>
			protected static string FormatFieldValue(DataGridItem container, string FieldName)
			{
				String temp = Utils.GetFieldValue(container, FieldName);
				
				int posBegin = 0;
				int posEnd, count;

				int pos = temp.IndexOf("\r\n");
				// handle the no character string separator cases
				if (pos == -1){
					// A value without CRLF is returned as is, so a leading asterisk is only
					// stripped from multi-line values.
					return temp;
				}
						
				string tempString;
				// generalized result string builder
				System.Text.StringBuilder resultBuilder = new System.Text.StringBuilder("");
						
				// array list that holds the split strings
				System.Collections.ArrayList resultList = new System.Collections.ArrayList();

				// handle the string splitting and building
				while (pos != -1){
					count = pos - posBegin;
					tempString = temp.Substring(posBegin, count);
					if ((tempString.Length > 0) && (tempString.StartsWith("*"))){
						tempString = tempString.Substring(1, tempString.Length - 1);
					}
					resultList.Add(tempString);
					posBegin += (count + "\r\n".Length);
					pos = temp.IndexOf("\r\n", posBegin);
				}

				// Picks up the text after the last separator, if there is any.
				if (posBegin < temp.Length){
					count = temp.Length - posBegin;
					tempString = temp.Substring(posBegin, count);
					if ((tempString.Length > 0) && (tempString.StartsWith("*")))
						tempString = tempString.Substring(1, tempString.Length - 1);
					resultList.Add(tempString);
							
				}
						
				for (int loop=0; loop<resultList.Count; loop++) {
					resultBuilder.Append(resultList[loop]);
					if (loop != resultList.Count - 1)  {
						resultBuilder.Append("; ");
					}
				}
				return resultBuilder.ToString();
			}
		}
		#endregion
	}

}
