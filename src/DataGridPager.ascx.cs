/*
 * Pages a DataGrid that is handed in through the write-only DataGrid property, using a drop-down
 * of pages and first, previous, next and last links. The control never changes the grid's page
 * itself. It raises OnPageSelection with the chosen zero-based index and then reads the grid's
 * CurrentPageIndex and PageCount to enable or disable the links. OnPreRender rebuilds the page
 * list on every request.
 */
namespace Evdanix.Genie {
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Evdanix.Genie.Utilities;

	/// <summary>
	///		Summary description for DataGridPager.
	/// </summary>
	public class DataGridPager : System.Web.UI.UserControl
	{
		public delegate void PageSelectionHandler(int pageIndex);
	
		private DataGrid dataGrid;
		/// <summary>
		/// Delegate chain behind OnPageSelection; the add and remove accessors lock on the control
		/// instance while changing it.
		/// </summary>
		private PageSelectionHandler bc;

		protected System.Web.UI.WebControls.DropDownList PageList;
		protected System.Web.UI.WebControls.LinkButton lnkFirst;
		protected System.Web.UI.WebControls.LinkButton lnkPrev;
		protected System.Web.UI.WebControls.LinkButton lnkNext;
		protected System.Web.UI.WebControls.LinkButton lnkLast;

		public event PageSelectionHandler OnPageSelection{
			add {
				lock(this) { bc += value; }
			}
			remove {
				lock(this) { bc -= value; }
			}
		}

		public DataGrid DataGrid{
			set { dataGrid = value; }
		}

		protected void Page_Load(object sender, System.EventArgs e) {}

		private void InitDropDownList(){
			PageList.Items.Clear();		
			// Item values are zero-based and the text is one-based: with PageCount 3 the values
			// are 0, 1, 2 and the texts are "1 of 3 ", "2 of 3 ", "3 of 3 ".
			for ( int i = 0; i < dataGrid.PageCount; i++ ){				
				ListItem item = new ListItem();
				item.Value = Convert.ToString(i);
				item.Text = Convert.ToString(i + 1) + " of " + dataGrid.PageCount + " ";
				PageList.Items.Add(item);
			}		
		}

		private void EnableLinks(){
			if (dataGrid == null)
				return;

			lnkFirst.Enabled = true;
			lnkLast.Enabled = true;
			lnkPrev.Enabled = true;
			lnkNext.Enabled = true;

			if (dataGrid.CurrentPageIndex == 0) {
				lnkFirst.Enabled = false;
				lnkPrev.Enabled = false;
			}

			// With a single page, index 0 meets both conditions, so all four links end up
			// disabled.
			if (dataGrid.CurrentPageIndex == dataGrid.PageCount-1) {
				lnkLast.Enabled = false;
				lnkNext.Enabled = false;
			}
		}

		protected override void OnPreRender(EventArgs e){
			if (dataGrid != null) {
				int n = PageList.SelectedIndex;
				InitDropDownList();
				// Rebuilding clears the items, so the earlier selection is saved and restored,
				// clamped to the last item if the page count has shrunk.
				PageList.SelectedIndex = Math.Min(n, PageList.Items.Count - 1);
				EnableLinks();
			}
		}

		protected void OnSelectIndexChanged(object sender, System.EventArgs e){
			if ((sender == PageList) && (bc != null)){
				bc(Convert.ToInt32(PageList.SelectedValue));
				// Runs after the handler, so it sees whatever CurrentPageIndex the handler left on
				// the grid.
				EnableLinks();
			}
		}

		public void SetSelectedPage(int pageIndex)
		{
			if (PageList == null)
				return;

			// set the dropdown before enabling links
			InitDropDownList();
			EnableLinks();
			// Set after the list is rebuilt, because InitDropDownList clears every item and with
			// it any earlier selection.
			PageList.SelectedValue = pageIndex.ToString();
		}

		
		public void LinkCommand(object sender, System.Web.UI.WebControls.CommandEventArgs e) {
			if (dataGrid == null)
				return;

			int pageIndex = -1;
			// An unknown command leaves pageIndex at -1, so nothing is raised; PREV from page 0
			// also gives -1 and is dropped the same way.
			switch (e.CommandName.ToUpper()) {
				case "FIRST":
					pageIndex = 0;
					break;
				case "LAST":
					pageIndex = dataGrid.PageCount - 1;
					break;
				case "PREV":
					pageIndex = dataGrid.CurrentPageIndex - 1;
					break;
				case "NEXT":
					pageIndex = dataGrid.CurrentPageIndex + 1;
					break;
			}

			if ((pageIndex != -1) && (bc != null)) {
				bc(pageIndex);
				SetSelectedPage(pageIndex);
			}

		}



	}

}
