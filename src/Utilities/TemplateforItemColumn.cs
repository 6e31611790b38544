/*
 * Fills each cell of a DataGrid column with a running item number and, optionally, an image
 * marking records already in the cart.
 */
namespace Evdanix.Genie.Utilities
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	
	public class TemplateForItemColumn : ITemplate
	{
		private DataGrid currentGrid = null;
		private bool currentItemVisible = true;
		private bool cartImageVisible = false;
		
		
		public TemplateForItemColumn(DataGrid grid, bool itemVisible, bool bShowCartImage)
		{
			currentGrid = grid;
			currentItemVisible = itemVisible;
			cartImageVisible =  bShowCartImage;

		}


		/// <summary>
		/// Adds nothing when item numbers are hidden; the cart image is only ever added alongside
		/// the number label.
		/// </summary>
		public void InstantiateIn(Control container)
		{
			if (currentItemVisible)
			{
				Label l = new Label();
				container.Controls.Add(l);
				l.DataBinding += new EventHandler(this.ItemNumberColumn_DataBinding);

				if (cartImageVisible)
				{
					Image image;
					image = new Image();
					image.ImageUrl = GenieAppConfig.Instance.GetCheckImage();
					image.AlternateText = "In Cart";
					container.Controls.Add(image);
					image.DataBinding += new EventHandler(this.ItemNumberColumn_DataBinding);
				}
			}
		}

		private void ItemNumberColumn_DataBinding(object sender, EventArgs e)
		{
			// Both controls share this handler, so the sender's type name tells the label from the
			// image.
			if (sender.GetType().ToString() == "System.Web.UI.WebControls.Label")
			{
				Label l = (Label)sender;
				DataGridItem container = (DataGridItem)l.NamingContainer;
				// Numbers continue across pages: page index 2, page size 10 and row index 3 give
				// 2*10+3+1 = 24.
				l.Text = Convert.ToString(currentGrid.CurrentPageIndex * currentGrid.PageSize + container.ItemIndex + 1) + ".    ";
			}
			else
			{
				Image image = (Image)sender;
				string currentUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
				// On the cart pages themselves the image is always hidden; elsewhere it shows only
				// when the row's CatID is in the cart.
				if (currentUrl.ToLower().IndexOf("opac_cart") != -1 || currentUrl.ToLower().IndexOf("catalog_cart") != -1)
				{
					image.Visible = false;
					return;
				}
				DataGridItem container = (DataGridItem)image.NamingContainer;
				image.ImageUrl = GenieAppConfig.Instance.GetCheckImage();
				image.AlternateText = "In Cart";
				image.Visible = Utils.IsInCart((string)DataBinder.Eval(container.DataItem, "CatID"));
			}
			return;
		}
	}
}
