// Stand-in for the commercial ComponentArt.Web.UI library, written for this project with only
// the members the site calls: a menu of nested links bound to an XML document.
namespace ComponentArt.Web.UI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Xml;

	/// <summary>
	///	Menu built by DataBind from the element children of the DataSource document's root.
	///	Each element is an item whose attributes set the NavBarItem properties of the same name
	///	(case ignored, so Id sets ID); its child elements are its sub-items. The items are kept
	///	in view state.
	/// </summary>
	public class NavBar : WebControl
	{
		public NavBar() : base(HtmlTextWriterTag.Div) { }

		/// <summary>An XmlDocument, read by DataBind.</summary>
		public object DataSource { get; set; }

		public List<NavBarItem> Items { get; private set; } = new List<NavBarItem>();

		public override void DataBind()
		{
			base.DataBind();
			// Without a document (a page's DataBind reaching the menu on a postback) the items
			// from view state are kept.
			XmlDocument document = DataSource as XmlDocument;
			if (document != null && document.DocumentElement != null)
			{
				Items.Clear();
				Fill(Items, document.DocumentElement);
			}
		}

		private static void Fill(List<NavBarItem> items, XmlNode parent)
		{
			foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>())
			{
				NavBarItem item = new NavBarItem();
				foreach (XmlAttribute attribute in element.Attributes)
				{
					PropertyInfo property = typeof(NavBarItem).GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (property != null && property.GetSetMethod() != null)
					{
						property.SetValue(item, Convert.ChangeType(attribute.Value, property.PropertyType), null);
					}
				}
				Fill(item.Items, element);
				items.Add(item);
			}
		}

		/// <summary>The first item at any depth whose ID matches exactly, or null.</summary>
		public NavBarItem FindItemById(string id)
		{
			return Find(Items, id);
		}

		private static NavBarItem Find(List<NavBarItem> items, string id)
		{
			foreach (NavBarItem item in items)
			{
				NavBarItem found = item.ID == id ? item : Find(item.Items, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		protected override object SaveViewState()
		{
			return new Pair(base.SaveViewState(), Save(Items));
		}

		protected override void LoadViewState(object savedState)
		{
			Pair state = (Pair)savedState;
			base.LoadViewState(state.First);
			Items = Restore((object[])state.Second);
		}

		private static object[] Save(List<NavBarItem> items)
		{
			return items.Select(i => (object)new object[] { i.ID, i.Text, i.NavigateUrl, i.Target, i.Expanded, Save(i.Items) }).ToArray();
		}

		private static List<NavBarItem> Restore(object[] state)
		{
			return state.Cast<object[]>().Select(s => new NavBarItem { ID = (string)s[0], Text = (string)s[1], NavigateUrl = (string)s[2],
				Target = (string)s[3], Expanded = (bool)s[4], Items = Restore((object[])s[5]) }).ToList();
		}

		// An item with sub-items is a header that shows or hides them on click (shown when
		// Expanded); an item without is a link to its NavigateUrl.
		protected override void RenderContents(HtmlTextWriter writer)
		{
			Render(writer, Items);
		}

		private void Render(HtmlTextWriter writer, List<NavBarItem> items)
		{
			foreach (NavBarItem item in items)
			{
				string text = HttpUtility.HtmlEncode(item.Text);
				if (item.Items.Count > 0)
				{
					writer.Write("<div class=\"NavGroup\"><a href=\"#\" class=\"NavGroupHeader\" onclick=\"var s=this.nextSibling.style;s.display=s.display=='none'?'':'none';return false;\">"
						+ text + "</a><div class=\"NavGroupItems\"" + (item.Expanded ? "" : " style=\"display:none\"") + ">");
					Render(writer, item.Items);
					writer.Write("</div></div>");
				}
				else if (string.IsNullOrEmpty(item.NavigateUrl))
				{
					writer.Write("<div class=\"NavItem\">" + text + "</div>");
				}
				else
				{
					writer.Write("<div class=\"NavItem\"><a href=\"" + TabStrip.Attr(item.NavigateUrl.StartsWith("~") ? ResolveClientUrl(item.NavigateUrl) : item.NavigateUrl) + "\""
						+ (string.IsNullOrEmpty(item.Target) ? "" : " target=\"" + TabStrip.Attr(item.Target) + "\"") + ">" + text + "</a></div>");
				}
			}
		}
	}

	/// <summary>
	///	One menu item and its sub-items.
	/// </summary>
	public class NavBarItem
	{
		public string ID { get; set; }
		public string Text { get; set; }
		public string NavigateUrl { get; set; }
		public string Target { get; set; }
		public bool Expanded { get; set; }
		public List<NavBarItem> Items { get; internal set; } = new List<NavBarItem>();
	}
}
