/*
 * Builds the side navigation menu for the current request. On the first load, Page_Load takes the
 * page file name from the request path. BindMenu then loads the menu XML and has NavbarItemManager
 * prune items the current role may not see or that are not meant for this page. Afterwards the
 * menu is sized from the width read out of that XML. The same pass fills a culture list on the
 * catalog search page and expands a configured menu for the page. The cart caption travels through
 * Session "CartText" from BindMenu to OnPreRender, which writes the cart row count into the cart
 * link on every request, postbacks included.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.UI.WebControls;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	///		Navigation menu filtered by the current role and page.
	/// </summary>
	public class NavbarUserControl : System.Web.UI.UserControl
	{
		protected ComponentArt.Web.UI.NavBar	NavBar1;
		protected System.Web.UI.WebControls.Table		ImageTable;
		protected System.Web.UI.WebControls.Image		Image1;
		protected System.Web.UI.WebControls.HyperLink	HyperLink1;
		protected System.Web.UI.WebControls.Panel		pnlCulture;
		protected System.Web.UI.WebControls.DropDownList ddlCulture;

		/// <summary>
		/// Default menu width in pixels; BindMenu may overwrite it with the menu XML's root Width
		/// attribute before Page_Load parses it.
		/// </summary>
		protected string sMenuWidth = "200";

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
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Cart link caption read from the menu XML; passed by ref to NavbarItemManager and then
		/// kept in Session.
		/// </summary>
		private string cartText = "";
		//--------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
			string productLogo = Global.AppConfig.IsPresto() ? "LinkText_AboutPrestoLibrary" : "LinkText_AboutGenie";
			HyperLink1.Text = ResUtil.GetString(productLogo);
			Image1.ImageUrl = "../" + Global.AppConfig.SmallLogoName();
			Image1.AlternateText = "Product Logo";
			if ( !IsPostBack ) 
			{
					
				string sPath = this.Context.Request.FilePath;

				// remove document name
				string path = "/";
				// Keeps only the text after the last "/": "/genie/Catalog_Search.aspx" gives
				// "Catalog_Search.aspx"; a path with no slash is used whole.
				char[] slashChar = path.ToCharArray();
				int lastSlashIndex = sPath.LastIndexOfAny(slashChar);
				string page; 

				if (lastSlashIndex == -1)
					page = sPath;
				else
					page = sPath.Substring(lastSlashIndex+1, sPath.Length - lastSlashIndex - 1);


				string role = Keys.GetCurrentRole();
				// Must run before the width is parsed, because it is what may replace sMenuWidth.
				BindMenu(role, page);

				int menuRowWidth;
				try 
				{
					// A non-numeric Width such as "200px" falls back to 200.
					menuRowWidth = int.Parse(sMenuWidth);
				}
				catch 
				{
					menuRowWidth = 200;
				}
				NavBar1.Width = Unit.Pixel(menuRowWidth);
				ImageTable.Width = Unit.Pixel(menuRowWidth - 1);

				// Case-insensitive test, so the culture choice appears only on the catalog search
				// page.
				if (page.ToLower() == "catalog_search.aspx") 
				{
					DataTable cultureList = GenieAppConfig.Instance.GetCultureList();
					if (cultureList != null)
					{
						for (int i = 0; i < cultureList.Rows.Count; i++) 
						{
							ListItem cultureItem = new ListItem(
								cultureList.Rows[i]["Display"].ToString(), 
								cultureList.Rows[i]["Name"].ToString()
								);

							ddlCulture.Items.Add(cultureItem);

							// Select the entry whose Name equals the current culture; if several
							// match the last wins, and if none does the list keeps its default
							// selection.
							if (cultureList.Rows[i]["Name"].ToString() == ResUtil.GetCulture()) 
							{
								ddlCulture.SelectedIndex = ddlCulture.Items.Count - 1;
							}
						}
						ddlCulture.Width = Unit.Pixel(menuRowWidth - 1);
						pnlCulture.Visible = true;
					}
				}



				#region STAFF expand navbar when open the page
				// Keys are stored from the Name attribute exactly as written, while the lookup
				// uses the lower-cased page, so a configured name must be lower case to match.
				pagesNeedExpand = new Hashtable();
				BuildExpandPageTable(pagesNeedExpand);
				if( pagesNeedExpand.ContainsKey(page.ToLower()) )
				{
					ComponentArt.Web.UI.NavBarItem itemNav = NavBar1.FindItemById((string)pagesNeedExpand[page.ToLower()]);
					if(itemNav != null)
						itemNav.Expanded = true;
				}
				#endregion STAFF

			}
		}

		//--------------------------------------------------------------------------
		// build menu
		private void BindMenu(string currentRole, string currentPage) 
		{
			XmlDocument menuDataDocument = null;
			string menuDataXml = Evdanix.Genie.Utilities.Utils.GetActiveConfigFile("NavbarMenuData");

			try 
			{
				NavbarItemManager mgr = new NavbarItemManager();
				// Both ref arguments may change: cartText gets the cart link's Text attribute and
				// sMenuWidth the root Width attribute. When menuData is null the result is null
				// and cartText stays "", which OnPreRender treats as missing.
				menuDataDocument = mgr.GetAccessibleItems(menuDataXml, currentRole,currentPage, ref cartText, ref sMenuWidth);

				// keep value in session because display page may get CartText to update cart.
				Session["CartText"] = cartText;

			}
			catch (Exception ex) 
			{
				// Any failure, including an XML error passed back by the manager, is logged and
				// written into the page; the document stays null, so the menu is left unbound.
				Utils.LogErrors(ex);
				Response.Write(Utils.FormatErrorDisplay(
					ResUtil.GetString("ConfigError_XML", menuDataXml, ex.Message)
					));
			}

			if (menuDataDocument != null)
			{
				NavBar1.DataSource = menuDataDocument;
				NavBar1.DataBind();
			}
		}

		private Hashtable pagesNeedExpand;

		// STAFF
		private static void BuildExpandPageTable( Hashtable pagesNeedExpand )
		{
			XmlNodeList nodelist = GenieAppConfig.Instance.GetExpandPageList();

			string pageName, parentMenu;
			
			foreach(XmlNode node in nodelist)
			{
				pageName = "";
				parentMenu = "";

				if(node.Attributes["Name"] != null)
					pageName = node.Attributes["Name"].Value;

				if(node.Attributes["Menu"] != null)
					parentMenu= node.Attributes["Menu"].Value;

				// Hashtable Add throws on a repeated key, so two entries with the same Name, or
				// two without one (both stored as ""), stop the page.
				pagesNeedExpand.Add(pageName, parentMenu);
			}
		}

		//--------------------------------------------------------------------------
		protected override void OnPreRender(EventArgs e) 
		{
			// Runs after Page_Load on every request; Session "CatalogCart" must hold a DataTable
			// or nothing, as the cast shows.
			DataTable cartTable = (DataTable)Session["CatalogCart"];

			// An empty or missing session caption, as when the menu XML could not be loaded, falls
			// back to the LabelText_CartItemsIn resource.
			if (Session["CartText"] != null && Session["CartText"].ToString() != "") 
			{
				cartText = (string)Session["CartText"];
			}
			else 
			{
				cartText = ResUtil.GetString("LabelText_CartItemsIn");
			}

			if ( cartTable != null && cartTable.Rows.Count > 0 ) 
			{
				// Caption is count plus text: 3 rows with caption "items in cart" give "3 items in
				// cart"; no table or an empty one gives a count of 0.
				SetItemText( "Catalog", 
					"Catalog_CartLink", 
					cartTable.Rows.Count + " " + cartText);
			}
			else 
			{
				SetItemText( "Catalog", 
					"Catalog_CartLink", 
					"0 " + cartText );
			}

			base.OnPreRender (e);

		}

	
		/// <summary>
		/// GetCultureList
		/// </summary>
		/// <returns>DropDownList</returns>
		public DropDownList GetCultureList() 
		{
			if (this.FindControl("ddlCulture") != null) 
			{
				return (DropDownList)this.FindControl("ddlCulture");
			}
			return null;
		}

		//-----------------------------------------------------------------------
		// set text of menu item
		public void SetItemText( string menuId, string itemId, string newText ) 
		{
			this.CreateChildControls();
			ComponentArt.Web.UI.NavBarItem parentItem = NavBar1.FindItemById( menuId );
			if ( parentItem != null ) 
			{
				int itemCount = parentItem.Items.Count;
				// Only direct children of the menu item are searched; every child with a matching
				// ID gets the new text.
				for ( int i = 0; i < itemCount; i++ ) 
				{
					ComponentArt.Web.UI.NavBarItem oItem = parentItem.Items[ i ];
					if ( oItem != null && oItem.ID.Equals( itemId ) ) 
					{
						oItem.Text = newText;
					}

				}
			}
		}

		//----------------------------------------------------------------------------
		public class NavbarItemManager 
		{
			private XmlDocument menuDataDocument;

			//----------------------------------------------------------------------
			public XmlDocument GetAccessibleItems( string menuData, string currentRole, string currentPage, ref string cartText, ref string sWidth ) 
			{
				if ( menuData != null ) 
				{
					// load into xml doc
					try 
					{
						menuDataDocument = new XmlDocument();
						// With no resolver, external DTDs and entities referenced by the file are
						// not fetched.
						menuDataDocument.XmlResolver = null;
						menuDataDocument.Load( menuData );

						// read attribute from root element
						XmlElement rootElement = menuDataDocument.DocumentElement;
						if ( rootElement.HasAttribute( "Width" ) ) 
						{
							sWidth = rootElement.Attributes[ "Width" ].Value;
						}

						// move through nodes: look at each menu element with children
						XmlNodeList menuNodes = menuDataDocument.SelectNodes( "//Item[@itemtype=\"Menu\"]" );
						int menuCount = menuNodes.Count;
						for ( int j = 0; j < menuCount; j++ ) 
						{
							XmlNode oMenu = menuNodes[ j ];
							if ( oMenu.HasChildNodes ) 
							{
								//check all child nodes for each child node: if not allowed or 
								//a comment, remove the node
								XmlNodeList oMenuChildren = oMenu.ChildNodes;
								int iMenuChildCount = oMenuChildren.Count;
								for ( int i = 0; i < iMenuChildCount; i++ ) 
								{
									XmlNode oChildNode = oMenuChildren[ i ];
									// check for comment
									if ( oChildNode.GetType().ToString() != "System.Xml.XmlComment" ) 
									{
										// null permission means no role can access
										XmlAttribute oPermissionAttr = null;
										if ( oChildNode.Attributes.Count > 0 ) 
										{
											oPermissionAttr = oChildNode.Attributes[ "permission" ];
										}
										string sPermission = null;
										if ( oPermissionAttr != null ) 
										{
											sPermission = oPermissionAttr.Value;
										}
										// Access is a substring test on the permission attribute:
										// role "Staff" passes "Admin,Staff"; a missing or empty
										// attribute hides the item from every role.
										if ( sPermission == null || 
											sPermission.Length == 0 || 
											sPermission.IndexOf( currentRole ) == -1 ) 
										{
											// not found or empty, remove the node
											oMenu.RemoveChild( oChildNode );
											// ChildNodes is a live list, so removing a child
											// shifts the next one into index i; stepping i and the
											// count back keeps that sibling from being skipped.
											i--;
											iMenuChildCount--;
										}
										else 
										{
											// if the "page" attribute exists, then the item is to be displayed
											// only on the given page ex. "catalog.aspx,search.aspx"
											XmlAttribute pageAttr = oChildNode.Attributes[ "page" ];
											string sPages = null;
											if (pageAttr != null) 
											{
												sPages = pageAttr.Value;
											}                            
											// remove the node if it cannot be displayed on this page
											if ( !string.IsNullOrEmpty( sPages ) && 
												sPages.ToLower().IndexOf( currentPage.ToLower() ) == -1  ) 
											{
												oMenu.RemoveChild( oChildNode );
												i--;
												iMenuChildCount--;
											}
										}
										// This runs even for a child just removed, so the cart
										// caption is read whether or not the role may see the
										// link. Every menu and non-comment child needs an Id
										// attribute, and the cart link a Text attribute, or this
										// throws.
										if ( oMenu.Attributes[ "Id" ].Value == "Catalog" && 
											oChildNode.Attributes[ "Id" ].Value == "Catalog_CartLink" ) 
										{
											cartText = oChildNode.Attributes["Text"].Value;
										}
									}
								}

								// if no accessible child exists then remove the Menu too
								if ( !oMenu.HasChildNodes ) 
								{
									// A menu whose children were all removed is taken out of its
									// parent too; comments count as children, so a menu left with
									// only comments stays.
									oMenu.ParentNode.RemoveChild( oMenu );
									j--;
								}
							}
						}
					}
					catch ( XmlException x ) 
					{
						throw x;	// throw back to caller for handling
					}
					return menuDataDocument;
				}
				// Null menu data gives null, which BindMenu treats as nothing to bind.
				return null;
			}
		}
	}
}
