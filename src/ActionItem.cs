namespace Evdanix.Genie
{
	/// <summary>
	/// Immutable text/command pair; Separator stays empty unless the three-argument constructor is
	/// used.
	/// </summary>
	public class ActionItem
	{
		/// <summary>
		/// Used by ActionBar between items whose own separator is empty.
		/// </summary>
		const string defaultSeparator = " | ";
		string command = "";
		string separator = "";
		string text = "";

		public ActionItem(string theText, string theCommand)
		{
			text = theText;
			command = theCommand;
		}

		public ActionItem(string theText, string theCommand, string separatorImage)
		{
			text = theText;
			command = theCommand;
			separator = separatorImage;
		}

		/// <summary>
		/// Text to be displayed for this item. The text should be resourced by da developer
		/// e.g. ResUtil.GetString("xx")
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
		}

		/// <summary>
		/// Command that is invoked when the item is clicked. It is recommended that command be kept short.
		/// </summary>
		public string Command
		{
			get
			{
				return command;
			}
		}

		/// <summary>
		/// HTML to be rendered in between items.
		/// </summary>
		public string Separator
		{
			get
			{
				return separator;
			}
		}
        /// <summary>
        /// Always returns the same constant, whatever separator the item was created with.
        /// </summary>
        public string DefaultSeparator
        {
            get
            {
                return defaultSeparator;
            }
        }
	}
}
