// Stand-in for the commercial ComponentArt.Web.UI library, written for this project with only
// the members the site calls: a row of tabs that selects a page of a MultiPage by postback.
namespace ComponentArt.Web.UI
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	///	Row of tabs; clicking tab i posts back and selects PageView i of the linked MultiPage.
	/// </summary>
	public class TabStrip : WebControl, IPostBackEventHandler
	{
		public TabStrip() : base(HtmlTextWriterTag.Table) { }

		public string DefaultItemLookId { get; set; }
		public string DefaultSelectedItemLookId { get; set; }
		public string DefaultDisabledItemLookId { get; set; }
		public Unit DefaultGroupTabSpacing { get; set; }
		public string ImagesBaseUrl { get; set; }
		/// <summary>ID of the MultiPage (in the same naming container) whose pages the tabs select.</summary>
		public string MultiPageId { get; set; }
		public bool ScrollingEnabled { get; set; }
		/// <summary>Kept for markup; a click always posts back.</summary>
		public bool AutoPostBackOnSelect { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public List<TabStripTab> Tabs { get; } = new List<TabStripTab>();
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public List<ItemLook> ItemLooks { get; } = new List<ItemLook>();

		private MultiPage LinkedMultiPage
		{
			get { return string.IsNullOrEmpty(MultiPageId) || NamingContainer == null ? null : NamingContainer.FindControl(MultiPageId) as MultiPage; }
		}

		// The selected index lives in the MultiPage's view state when there is one, so the
		// strip itself may run without view state.
		private int SelectedIndex
		{
			get
			{
				MultiPage multiPage = LinkedMultiPage;
				return multiPage != null ? multiPage.SelectedIndex : (int)(ViewState["SelectedIndex"] ?? 0);
			}
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			ViewState["SelectedIndex"] = int.Parse(eventArgument, CultureInfo.InvariantCulture);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// Clicks go to the MultiPage, whose ID is stable, so it selects the page and raises
			// PageSelected.
			Control target = (Control)LinkedMultiPage ?? this;
			int selected = SelectedIndex;
			writer.Write("<tr>");
			for (int i = 0; i < Tabs.Count; i++)
			{
				ItemLook look = FindLook(i == selected ? DefaultSelectedItemLookId : DefaultItemLookId);
				if (i > 0 && !DefaultGroupTabSpacing.IsEmpty)
				{
					writer.Write("<td style=\"width:" + Css(DefaultGroupTabSpacing) + "\"></td>");
				}
				if (!string.IsNullOrEmpty(look.LeftIconUrl))
				{
					writer.Write("<td>" + Icon(look.LeftIconUrl, look.LeftIconWidth, look.LeftIconHeight) + "</td>");
				}
				writer.Write("<td class=\"" + Attr(look.CssClass) + "\" style=\"white-space:nowrap;padding:" + Css(look.LabelPaddingTop) + " "
					+ Css(look.LabelPaddingRight) + " " + Css(look.LabelPaddingBottom) + " " + Css(look.LabelPaddingLeft) + "\"");
				if (!string.IsNullOrEmpty(look.HoverCssClass))
				{
					writer.Write(" onmouseover=\"" + Attr(HoverScript(look, true)) + "\" onmouseout=\"" + Attr(HoverScript(look, false)) + "\"");
				}
				writer.Write("><a href=\"" + Attr(Page.ClientScript.GetPostBackClientHyperlink(target, i.ToString(CultureInfo.InvariantCulture)))
					+ "\">" + HttpUtility.HtmlEncode(Tabs[i].Text) + "</a></td>");
				if (!string.IsNullOrEmpty(look.RightIconUrl))
				{
					writer.Write("<td>" + Icon(look.RightIconUrl, look.RightIconWidth, look.RightIconHeight) + "</td>");
				}
			}
			writer.Write("<td style=\"width:100%\"></td></tr>");
		}

		private ItemLook FindLook(string lookId)
		{
			return ItemLooks.Find(l => l.LookId == lookId) ?? new ItemLook();
		}

		// Swaps the label class and the icons between the normal and hover looks.
		private string HoverScript(ItemLook look, bool hover)
		{
			string script = "this.className='" + (hover ? look.HoverCssClass : look.CssClass) + "';";
			if (!string.IsNullOrEmpty(look.LeftIconUrl))
			{
				script += "this.previousSibling.firstChild.src='" + Url(hover && !string.IsNullOrEmpty(look.HoverLeftIconUrl) ? look.HoverLeftIconUrl : look.LeftIconUrl) + "';";
			}
			if (!string.IsNullOrEmpty(look.RightIconUrl))
			{
				script += "this.nextSibling.firstChild.src='" + Url(hover && !string.IsNullOrEmpty(look.HoverRightIconUrl) ? look.HoverRightIconUrl : look.RightIconUrl) + "';";
			}
			return script;
		}

		private string Icon(string url, Unit width, Unit height)
		{
			return "<img src=\"" + Attr(Url(url)) + "\" alt=\"\" style=\"display:block;"
				+ (width.IsEmpty ? "" : "width:" + Css(width) + ";") + (height.IsEmpty ? "" : "height:" + Css(height)) + "\" />";
		}

		// A relative URL is taken from the page's folder (the application's), not from the
		// user control that holds the strip.
		private string Url(string url)
		{
			return Page.ResolveUrl((ImagesBaseUrl ?? "") + url);
		}

		internal static string Css(Unit unit)
		{
			return unit.IsEmpty ? "0" : unit.ToString(CultureInfo.InvariantCulture);
		}

		internal static string Attr(string value)
		{
			return HttpUtility.HtmlAttributeEncode(value ?? "");
		}
	}

	/// <summary>
	///	One tab of a TabStrip.
	/// </summary>
	public class TabStripTab
	{
		public string ID { get; set; }
		public string Text { get; set; }
	}

	/// <summary>
	///	A named set of classes, paddings and icons for tabs, chosen by LookId.
	/// </summary>
	public class ItemLook
	{
		public string LookId { get; set; }
		public string CssClass { get; set; }
		public string HoverCssClass { get; set; }
		public Unit LabelPaddingLeft { get; set; }
		public Unit LabelPaddingRight { get; set; }
		public Unit LabelPaddingTop { get; set; }
		public Unit LabelPaddingBottom { get; set; }
		public string LeftIconUrl { get; set; }
		public string RightIconUrl { get; set; }
		public string HoverLeftIconUrl { get; set; }
		public string HoverRightIconUrl { get; set; }
		public Unit LeftIconWidth { get; set; }
		public Unit LeftIconHeight { get; set; }
		public Unit RightIconWidth { get; set; }
		public Unit RightIconHeight { get; set; }
	}
}
