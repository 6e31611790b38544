using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evdanix.Genie.Utilities;


namespace Evdanix.Genie
{
	/// <summary>
	/// Adds records to or removes them from the session cart, then returns to the previous page.
	/// </summary>
	public class CartMethods : System.Web.UI.Page
	{

		#region Page Level Controls

		protected System.Data.DataTable MyCart;
		private string referrer;


		#endregion

		#region Page Level Methods


		/// <summary>
		/// Runs on every request and always ends in a redirect, so the page renders no content of
		/// its own.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			MyCart = (DataTable)Session["CatalogCart"];
			//the ID of the record in the database the cart manages
			string recordId = Request.Params["id"];

			//the action the cart needs to perform.  An example would be "add"
			string action = Request.Params["action"];

			// The right-hand ToLower does nothing, so action must be exactly "add" or "remove" in
			// lower case.
			if (recordId != null && action == "add".ToLower())
			{
				AddToCart(recordId);
			}

			if (recordId != null && action == "remove".ToLower())
			{
				RemoveFromCart(recordId);
			}


			//Get the previous page and redirect there so the user sees the update.

			referrer = Request.Params["Return"];
			// Return is used only when IsLocalUrl accepts it; ReportName is appended with "?", so
			// Return must not already carry a query string.
			if(!String.IsNullOrEmpty(referrer) && IsLocalUrl(referrer))
			{
				if(Request.Params["ReportName"] != null)
				{
					referrer += "?ReportName=" + Request.Params["ReportName"];
				}
			}
			else
			{
				// Otherwise the request's referrer is used, and without one the catalogue search.
				referrer = Request.UrlReferrer != null ? Request.UrlReferrer.ToString() : "catalog_search.aspx";
			}
			Response.Redirect(referrer);

		}

		/// <summary>
		/// Checks that a return address points to a page of this site.
		/// </summary>
		private bool IsLocalUrl(string url)
		{
			// Rejects control characters and leading "//", "/\" or "\", which browsers may treat
			// as pointing to another host; absolute URLs must be http or https on this request's
			// host; everything else counts as relative.
			string value = url.Trim();
			foreach(char c in value)
			{
				if(Char.IsControl(c)) return false;
			}
			if(value.StartsWith("//") || value.StartsWith("/\\") || value.StartsWith("\\")) return false;
			Uri uri;
			if(Uri.TryCreate(value, UriKind.Absolute, out uri))
			{
				return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
					&& String.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}
			return true;
		}


		/// <summary>
		/// Remove the record id from the session that contains the cart.
		/// </summary>
		/// <param name="id">Database id of the record to update</param>
		/// <returns>if the record was successfully removed, will be false if not in cart</returns>
		protected bool RemoveFromCart(string id)
		{
			bool success = false;
			if(MyCart != null)
			{
				// Rows are compared on their first column as strings; the loop breaks right after
				// Remove so the collection is not enumerated after it changes.
				foreach(DataRow dr in MyCart.Rows)
				{
					if(dr[0].ToString() == id)
					{
						MyCart.Rows.Remove(dr);
						success = true;
						break;
					}
				}
				if(success)
				{
					// The session only sees the table again when a row was actually removed.
					Session["CatalogCart"] = MyCart;
				}
			}

			return success;


		}


		/// <summary>
		/// See if the id is in the session that contains the cart
		/// </summary>
		/// <param name="id">Database id of the record to update</param>
		/// <returns>if the record is already in session, true if it is, false otherwise</returns>
		protected bool IsInCart(string id)
		{
			// A missing cart holds no ids.
			if(MyCart == null) return false;
			foreach(DataRow dr in MyCart.Rows)
			{
				if(dr[0].ToString() == id)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Add the record id to the session that contains the cart.
		/// </summary>
		/// <param name="id">Database id of the record to update</param>
		/// <returns>if the record was successfully added</returns>
		protected bool AddToCart(string id)
		{
			//The cart does not exist yet, create it
			if(MyCart == null)
			{
				// A new cart has one string column "ID", which the lookups read by index 0.
				MyCart = new DataTable();
				MyCart.Columns.Add(new DataColumn("ID", typeof(string)));
			}
			else
			{
				// Duplicate ids are refused, so each id appears at most once.
				if(IsInCart(id))
				{
					return false;
				}
			}



			DataRow d = MyCart.NewRow();
			d[0] = id;
			MyCart.Rows.Add(d);

			//Save the cart in session
			Session["CatalogCart"] = MyCart;
			return true;


		}
		#endregion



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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
