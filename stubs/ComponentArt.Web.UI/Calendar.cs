// Stand-in for the commercial ComponentArt.Web.UI library, written for this project with only
// the members the site calls: a month grid for picking one date.
namespace ComponentArt.Web.UI
{
	using System;
	using System.Globalization;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	/// <summary>
	///	Month grid with previous/next month links. Clicking a day posts back and makes it the
	///	SelectedDate; the date and the month shown are kept in view state.
	/// </summary>
	public class Calendar : WebControl, IPostBackEventHandler
	{
		public Calendar() : base(HtmlTextWriterTag.Table) { }

		/// <summary>Culture of the month and day names when DateTimeFormat is not set.</summary>
		public string CultureName { get; set; }

		/// <summary>Month names, day names and first day of the week.</summary>
		public DateTimeFormatInfo DateTimeFormat { get; set; }

		public DateTime SelectedDate
		{
			get { return (DateTime)(ViewState["SelectedDate"] ?? DateTime.MinValue); }
			set
			{
				ViewState["SelectedDate"] = value.Date;
				ViewState["VisibleMonth"] = new DateTime(value.Year, value.Month, 1);
			}
		}

		private DateTime VisibleMonth
		{
			get { return (DateTime)(ViewState["VisibleMonth"] ?? new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)); }
		}

		// "s" + yyyyMMdd selects a day; "m" + yyyyMMdd shows that month.
		public void RaisePostBackEvent(string eventArgument)
		{
			DateTime date = DateTime.ParseExact(eventArgument.Substring(1), "yyyyMMdd", CultureInfo.InvariantCulture);
			if (eventArgument[0] == 's')
			{
				SelectedDate = date;
			}
			else
			{
				ViewState["VisibleMonth"] = date;
			}
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			DateTimeFormatInfo format = DateTimeFormat ?? (string.IsNullOrEmpty(CultureName) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(CultureName)).DateTimeFormat;
			DateTime month = VisibleMonth;
			DateTime day = month.AddDays(-(((int)month.DayOfWeek - (int)format.FirstDayOfWeek + 7) % 7));
			writer.Write("<tr class=\"CalendarTitle\"><td>" + Link("m", month.AddMonths(-1), "&lt;") + "</td><td colspan=\"5\" style=\"text-align:center\">"
				+ HttpUtility.HtmlEncode(format.GetMonthName(month.Month) + " " + month.Year) + "</td><td>" + Link("m", month.AddMonths(1), "&gt;") + "</td></tr><tr class=\"CalendarDayNames\">");
			for (int i = 0; i < 7; i++)
			{
				writer.Write("<th>" + HttpUtility.HtmlEncode(format.AbbreviatedDayNames[((int)format.FirstDayOfWeek + i) % 7]) + "</th>");
			}
			writer.Write("</tr>");
			for (int i = 0; i < 42; i++, day = day.AddDays(1))
			{
				string css = day == SelectedDate ? "SelectedDay" : day.Month != month.Month ? "OtherMonthDay" : day == DateTime.Today ? "Today" : "Day";
				writer.Write((i % 7 == 0 ? "<tr>" : "") + "<td class=\"" + css + "\">" + Link("s", day, day.Day.ToString(CultureInfo.InvariantCulture)) + "</td>" + (i % 7 == 6 ? "</tr>" : ""));
			}
		}

		private string Link(string action, DateTime date, string html)
		{
			string script = Page.ClientScript.GetPostBackClientHyperlink(this, action + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			return "<a href=\"" + HttpUtility.HtmlAttributeEncode(script) + "\">" + html + "</a>";
		}
	}
}
