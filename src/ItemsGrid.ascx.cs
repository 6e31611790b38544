/*
 * Builds a paged DataGrid of item records at run time. CreateDataGrid turns a column description
 * table into template columns, then appends an Edit link column. The table comes from the screen's
 * configured field list, or from a fixed default set when there is none. When paging is on, it
 * also adds a DataGridPager control whose page changes come back through SelectPage, which rebinds
 * the grid and raises OnItemSelection. Each data cell starts as a Literal holding its field name,
 * and that name is replaced with the formatted value when the row binds. Page_Load's DataBind
 * binds every child control, so CreateDataGrid has to run before Load for the grid to be bound
 * there.
 */
using System;
using System.Drawing;
using System.Data;
using System.Text;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
	/// <summary>
	///		Grid of item records with an edit column.
	///	</summary>
public class ItemsGrid : System.Web.UI.UserControl
{
	/// <summary>
	/// Header and item style values applied to every field column; the Edit column sets the same
	/// header class and height with its own literals.
	/// </summary>
	private string HeaderStyleCssClass = "gridheader";
	private HorizontalAlign HeaderStyleHorizontalAlign = HorizontalAlign.Center;
	private int HeaderStyleHeight = 25;
	private int ItemStyleHeight = 20;

	/// <summary>
	/// Only created when the screen allows paging, so it stays null otherwise and
	/// PagerUpdateSelection then does nothing.
	/// </summary>
	private DataGridPager pager;	// pager user control

	private System.Web.UI.WebControls.DataGrid itemGrid;

	/// <summary>
	/// Raised by SelectPage after a page change, always with index 0.
	/// </summary>
	public delegate void ItemSelectionHandler( int selectIndex );
	public event ItemSelectionHandler OnItemSelection;


	#region Web Form Designer generated code
	protected override void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	///	</summary>
	private void InitializeComponent()
	{    
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion

	//----------------------------------------------------------------------------
	private void Page_Load(object sender, System.EventArgs e)
	{
		this.DataBind();
	}

	public DataGrid GetItemGrid() 
	{
		return itemGrid;
	}

	public void CreateDataGrid( EditScreenInfo screenInfo ) 
	{
		itemGrid = new DataGrid();
		itemGrid.Visible = true;
		itemGrid.ID = "ItemGrid";

		if ( screenInfo.AllowPaging ) 
		{
			itemGrid.AllowPaging = true;
			// The grid's own pager row is hidden; page navigation comes from the DataGridPager
			// control added below, showing PageSize rows per page.
			itemGrid.PagerStyle.Visible = false;		
			itemGrid.PageSize = screenInfo.PageSize;		
		}

		itemGrid.AlternatingItemStyle.BackColor = Color.Gainsboro;
		
		itemGrid.ShowHeader = true;
		itemGrid.AutoGenerateColumns = false;

		itemGrid.BorderWidth = 1;
		itemGrid.BackColor = System.Drawing.Color.White;
		itemGrid.BorderColor = System.Drawing.Color.LightSteelBlue;
		itemGrid.Width = Unit.Pixel(670);

		// create columns in grid based on field list read in from file
		DataTable dtColumnDesc = CreateDataTable( screenInfo );
		// create columns from Table
		for ( int i = 0; i < dtColumnDesc.Rows.Count; i++ ) 
		{
			DataRow dr = dtColumnDesc.Rows[i];

			//create the item template column
			TemplateColumn tc = new TemplateColumn();		
			// Label feeds the header template and Name the item template; at bind time Name is
			// both the column read from the row and the test for the location column.
			string strLabel = dr["Label"].ToString();			
			tc.HeaderTemplate = new DataGridTemplate(ListItemType.Header, strLabel);
			tc.HeaderStyle.Height = HeaderStyleHeight;
			tc.HeaderStyle.CssClass = HeaderStyleCssClass;
			tc.HeaderStyle.HorizontalAlign = HeaderStyleHorizontalAlign;
			tc.ItemTemplate = new DataGridTemplate(ListItemType.Item, dr["Name"].ToString());
			tc.ItemStyle.Height = ItemStyleHeight;
			// Both description tables define Width, so the test hinges on the value. A row whose
			// Width was never set holds DBNull, whose string is empty, and the cell keeps its
			// default width. In the default table only Item ID (60) and Bar Code (100) get fixed
			// widths.
			if ( dtColumnDesc.Columns.Contains( "Width" ) && dr[ "Width" ].ToString() != "" ) 
			{
				tc.ItemStyle.Width = Unit.Pixel( int.Parse( dr[ "Width" ].ToString() ) );
			}
			// Matched in lower case, so the stored "Center" selects HorizontalAlign.Center; any
			// other value leaves the alignment unset.
			switch ( dr["Align"].ToString().ToLower() ) 
			{
				case "center":
					tc.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
					break;
				case "left":
					tc.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
					break;
				case "right":
					tc.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Right;
					break;
			}

			//add the tc to the DataGrid
			itemGrid.Columns.Add(tc);
		}

		//create edit column
		ButtonColumn buttonEdit = new ButtonColumn();
		//set properties
		itemGrid.Columns.Add(buttonEdit);
		// The Edit column is added after all field columns, so it is last; clicking it raises the
		// grid's ItemCommand with CommandName EditItem.
		buttonEdit.ButtonType = ButtonColumnType.LinkButton;
		buttonEdit.Text = ResUtil.GetString( "ButtonText_Edit");
		buttonEdit.ItemStyle.Width = Unit.Pixel(50);
		buttonEdit.ItemStyle.CssClass = "grey_button";
		buttonEdit.CommandName = "EditItem"; 
		buttonEdit.HeaderStyle.CssClass = "gridheader";
		buttonEdit.HeaderStyle.Height = 25;
		buttonEdit.ItemStyle.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;

		if ( itemGrid.AllowPaging == true ) 
		{
			// The pager is added to Controls before the grid, so it renders above it; setting its
			// DataGrid hands it the grid whose pages it drives.
			pager = (DataGridPager)LoadControl("./UserControls/DataGridPager.ascx");
			this.Controls.Add(pager);

			pager.DataGrid = itemGrid;
			pager.OnPageSelection +=new DataGridPager.PageSelectionHandler(SelectPage);
		}

		this.Controls.Add(itemGrid);
	}


	public void SelectPage( int pageIndex ) 
	{
		// Setting CurrentPageIndex alone does not change the rows shown; DataBind re-renders the
		// new page from the grid's data source.
		itemGrid.CurrentPageIndex = pageIndex;
		itemGrid.DataBind();

		// inform EditItem to update current index
		if ( OnItemSelection != null ) 
		{
			OnItemSelection( 0 );
		}

	}

	public void PagerUpdateSelection() 
	{
		// Moves the pager's highlighted page to the grid's current page index.
		if ( pager != null ) pager.SetSelectedPage( itemGrid.CurrentPageIndex );
	}


	//-----------------------------------------------------------------------------
	private static DataTable CreateDataTable( EditScreenInfo screenInfo ) 
	{
		ItemInfo columnInfo = screenInfo.ItemGridInfo;
			
		// With no configured field list, fall back to the fixed six-column default.
		if ( columnInfo == null ||
			 columnInfo.FieldList == null ||
			 columnInfo.FieldList.Count == 0 ) 
		{
			// create default data table
			return CreateDefaultDataTable();
		}

		DataTable dt = new DataTable();
		dt.Columns.Add(new DataColumn("Name", typeof(string)));
		dt.Columns.Add(new DataColumn("Width", typeof(int)));
		dt.Columns.Add(new DataColumn("Align", typeof(string)));
		dt.Columns.Add(new DataColumn("Label", typeof(string)));
		foreach ( InfoField fieldInfo in columnInfo.FieldList ) 
		{
			//add the dr to the DataRow
			DataRow dr = dt.NewRow();
			dt.Rows.Add(dr);
			// The stored name is the field name passed through GenieFieldMaps AltName for the item
			// textbase; the cell reads this name from the bound row, so it must match a column of
			// the grid's data source.
			dr["Name"] = GenieFieldMaps.Instance.AltName( Evdanix.Genie.Components.ItemTextbase.TextbaseName, fieldInfo.FieldName );
			if ( fieldInfo.Width != "" ) 
			{
				// Width must be empty or an integer string, e.g. "80" gives an 80-pixel column;
				// int.Parse throws FormatException on anything else.
				dr["Width"] = int.Parse( fieldInfo.Width );
			}
			// Configured columns are always centred.
			dr["Align"] = "Center";
			dr["Label"] = fieldInfo.Label;
		}

		return dt;

	}

	//-----------------------------------------------------------------------------
	private static DataTable CreateDefaultDataTable() 
	{
		// Same four columns as CreateDataTable, so CreateDataGrid reads either table the same way.
		DataTable dt = new DataTable();
		dt.Columns.Add(new DataColumn("Name", typeof(string)));
		dt.Columns.Add(new DataColumn("Width", typeof(int)));
		dt.Columns.Add(new DataColumn("Align", typeof(string)));
		dt.Columns.Add(new DataColumn("Label", typeof(string)));

		//add the dr to the DataRow
		DataRow dr = dt.NewRow();
		dt.Rows.Add(dr);
		dr["Name"] = "ItemID";
		dr["Width"] = 60;
		dr["Align"] = "Center";
		// Labels come from GenieFieldMaps AltLabel, with the English text passed alongside the
		// field key.
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemID", "Item ID");
		
		//add the dr1 to the DataRow
		dr = dt.NewRow();
		dt.Rows.Add(dr);
		dr["Name"] = ItemTextbase .UserItemBarCode;
		dr["Width"] = 100;
		dr["Align"] = "Center";
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemBarCode", "Bar Code");

		//add the dr2 to the DataRow
		dr = dt.NewRow();
		dt.Rows.Add(dr);
		dr["Name"] = ItemTextbase.UserItemCopyInfo;
		dr["Align"] = "Center";
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemCopyInfo", "Copy Information");
										      
		//add the dr3 to the DataRow
		dr = dt.NewRow();
		dt.Rows.Add(dr);
		dr["Name"] = ItemTextbase.UserItemVolume;
		dr["Align"] = "Center";
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemVolume", "Vol.");
											 
		//add the dr4 to the DataRow
		dr = dt.NewRow();
		dt.Rows.Add(dr);
		dr["Name"] = ItemTextbase.UserItemIssue;
		dr["Align"] = "Center";
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemIssue", "No.");
											 
		//add the dr5 to the DataRow
		dr = dt.NewRow();
		dt.Rows.Add(dr);
		// The location column is bound by this name; DataGrid_DataBinding recognises it and shows
		// location, sub-location and shelf together.
		dr["Name"] = ItemTextbase.UserItemLocation;
		dr["Align"] = "Center";
		dr["Label"] = GenieFieldMaps.Instance.AltLabel(Evdanix.Genie.Components.ItemTextbase.TextbaseName, "ItemLocation", "Location");

		return dt;
	}

	//---------------------------------------------------
	// DataGrid Column template
	public class DataGridTemplate : ITemplate 
	{

		/// <summary>
		/// InstantiateIn receives only the container, so this value fixed at construction decides
		/// what to build; types other than Header and Item add nothing.
		/// </summary>
		private ListItemType templateType;
		/// <summary>
		/// Header text for a header template; for an item template, the data field to show.
		/// </summary>
		private string columnName;

		//--------------------------------------------------
		public DataGridTemplate( ListItemType type, string colname ) 
		{
			templateType = type;
			columnName = colname;
		}

		//--------------------------------------------------
		public void InstantiateIn(System.Web.UI.Control container) 
		{
			// NAME
			Literal lc = new Literal();

			switch ( templateType ) 
			{
				case ListItemType.Header:
					lc.Text = columnName ;
					container.Controls.Add(lc);
					break;
					
				case ListItemType.Item:
					// The literal carries the field name until binding, when DataGrid_DataBinding
					// reads it back and swaps in the value; nothing else links the cell to its
					// field.
					lc.Text = columnName;	// copy field name
					container.Controls.Add(lc);

					//attach databinding event handler to do the real work
					// to replace any garbage value with ""
					lc.DataBinding += new EventHandler(DataGrid_DataBinding);
					break;
			}
		}

		//--------------------------------------------------
		protected static void DataGrid_DataBinding(object sender, EventArgs e) 
		{
			Literal lc = (Literal)sender;	// read databinding field name from literal
			// The literal sits directly in the cell, so its naming container is the DataGridItem
			// whose DataItem is the bound row.
			DataGridItem container = (DataGridItem)lc.NamingContainer;

			// The location column is built from three fields and HTML-encoded; every other column
			// goes through FormatFieldValue.
			if ( lc.Text == ItemTextbase.UserItemLocation ) 
			{
				lc.Text = System.Web.HttpUtility.HtmlEncode( LocationDisplay( container ) );
			}
			else
			{
				lc.Text = FormatFieldValue( container, lc.Text );
			}
		}

		//--------------------------------------------------
		protected static string LocationDisplay( DataGridItem container ) 
		{
			string location;
			// DataItem must be a DataRowView, so the data source has to be a DataTable or DataView
			// with location, sub-location and shelf columns.
			DataRowView row = (DataRowView)container.DataItem;
				
			location = row[ ItemTextbase.UserItemLocation ].ToString().Trim();

			string subLoc = row[ ItemTextbase.UserItemSubLocation ].ToString().Trim();
			// Each part is trimmed and skipped when empty, and a comma goes only between non-empty
			// parts: location "Main", sub-location "" and shelf "B2" give "Main, B2".
			if ( subLoc != "" ) 
			{
				if ( location != "" ) 
				{
					location += ", ";
				}
				location += subLoc;
			}

			string shelf = row[ ItemTextbase.UserItemShelf ].ToString().Trim();
			if ( shelf != "" ) 
			{
				if ( location != "" ) 
				{
					location += ", ";
				}
				location += shelf;
			}

			return location;
		
		}

		//--------------------------------------------------
		protected static string FormatFieldValue( DataGridItem container, string FieldName ) {

			string fieldValue;

			fieldValue = Utils.GetFieldValue( container, FieldName );

			const string CR = "\r\n";

			int BeginIndex = 0;
			int Length;
			// A single-line value skips the splitting below.
			int EOL_Index = fieldValue.IndexOf( CR );
			// if no CR, return as-is.
			if ( EOL_Index == -1 ) 
			{
				return fieldValue;
			}

			string sLine;
			StringBuilder mOutputString = new StringBuilder ("",0);
			ArrayList aList = new ArrayList();

			// Splits on CRLF and drops one leading "*" from each line: "*Vol 1\r\nVol 2" yields
			// "Vol 1" and "Vol 2", joined as "Vol 1; Vol 2". Empty lines are kept, so "a\r\n\r\nb"
			// gives "a; ; b".
			while ( EOL_Index != -1 )
			{
				Length = EOL_Index-BeginIndex;
				sLine = fieldValue.Substring( BeginIndex, Length );
				if ( sLine.Length > 0 && sLine.StartsWith("*") ) 
				{
					sLine = sLine.Substring(1, sLine.Length - 1);	// remove *
				}

				aList.Add( sLine );
				// Step past the line and its two-character CRLF.
				BeginIndex = BeginIndex + Length + CR.Length;
				EOL_Index = fieldValue.IndexOf( CR, BeginIndex );
			}

			// A value ending in CRLF leaves BeginIndex at the length, so no empty last item is
			// added: "a\r\nb\r\n" gives "a; b".
			if ( BeginIndex < fieldValue.Length ) 
			{
				Length = fieldValue.Length - BeginIndex;
				sLine = fieldValue.Substring( BeginIndex, Length );
				if ( sLine.Length > 0 && sLine.StartsWith("*") ) 
				{
					sLine = sLine.Substring(1, sLine.Length - 1);	// remove *
				}

				aList.Add( sLine );
			}

			for ( int i = 0; i < aList.Count; i++ ) 
			{
				mOutputString.Append( aList[ i ] );
				if ( i != aList.Count -1 ) 
				{
					mOutputString.Append( "; " );
				}
			}

			return mOutputString.ToString();
		}

	}
}
}
