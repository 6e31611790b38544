// Stand-in for the commercial ComponentArt.Web.UI library, written for this project with only
// the members the site calls: a set of pages of which one is shown at a time.
namespace ComponentArt.Web.UI
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	///	Holds PageView children and shows the selected one. The others are rendered hidden,
	///	so their form fields still post back.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class MultiPage : WebControl, IPostBackEventHandler
	{
		public delegate void PageSelectedEventHandler(object sender, MultiPageSelectEventArgs e);

		/// <summary>Raised when a tab of a linked TabStrip selects a page.</summary>
		public event PageSelectedEventHandler PageSelected;

		public MultiPage() : base(HtmlTextWriterTag.Div)
		{
			PageViews = new PageViewCollection(this);
		}

		/// <summary>Kept for markup; selecting a page always posts back.</summary>
		public bool AutoPostBack { get; set; }

		public PageViewCollection PageViews { get; private set; }

		public int SelectedIndex
		{
			get { return (int)(ViewState["SelectedIndex"] ?? 0); }
			set { ViewState["SelectedIndex"] = value; }
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			SelectedIndex = int.Parse(eventArgument, CultureInfo.InvariantCulture);
			if (PageSelected != null)
			{
				PageSelected(this, new MultiPageSelectEventArgs());
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			for (int i = 0; i < PageViews.Count; i++)
			{
				PageViews[i].hidden = i != SelectedIndex;
				PageViews[i].RenderControl(writer);
			}
		}
	}

	/// <summary>
	///	The PageView children of a MultiPage, in order; Add puts a page into its Controls.
	/// </summary>
	public class PageViewCollection
	{
		private readonly MultiPage owner;

		internal PageViewCollection(MultiPage owner)
		{
			this.owner = owner;
		}

		private List<PageView> Pages
		{
			get { return owner.Controls.OfType<PageView>().ToList(); }
		}

		public int Count
		{
			get { return Pages.Count; }
		}

		public PageView this[int index]
		{
			get { return Pages[index]; }
		}

		public void Add(PageView page)
		{
			owner.Controls.Add(page);
		}
	}

	/// <summary>
	///	One page of a MultiPage: a div holding its child controls.
	/// </summary>
	[ParseChildren(false), PersistChildren(true)]
	public class PageView : WebControl
	{
		internal bool hidden;

		public PageView() : base(HtmlTextWriterTag.Div) { }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (hidden)
			{
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
			}
		}
	}

	public class MultiPageSelectEventArgs : EventArgs
	{
	}
}
