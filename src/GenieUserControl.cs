namespace Evdanix.Genie.GenieUserControl
{
	using System.Collections.Generic;
	using System.Xml.Linq;

	/// <summary>
	///	Base class of the user controls an edit screen loads for fields of Type UserControl
	///	({ControlName}.ascx). EditScreenControl sets the layout properties and the config, then
	///	calls Initialize; the save code reads Text, AdditionalOutputFields and the shared fields.
	/// </summary>
	public class GenieUserControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// The field value the edit screen reads and writes. Kept in view state so it survives a
		/// postback; a control with its own inputs overrides it.
		/// </summary>
		public virtual string Text
		{
			get
			{
				object o = ViewState["Text"];
				return (o == null) ? "" : (string)o;
			}
			set
			{
				ViewState["Text"] = value;
			}
		}

		public virtual string CssClass
		{
			get
			{
				object o = ViewState["CssClass"];
				return (o == null) ? "" : (string)o;
			}
			set
			{
				ViewState["CssClass"] = value;
			}
		}

		public virtual bool ReadOnly
		{
			get
			{
				object o = ViewState["ReadOnly"];
				return (o == null) ? false : (bool)o;
			}
			set
			{
				ViewState["ReadOnly"] = value;
			}
		}

		public virtual string ToolTip
		{
			get
			{
				object o = ViewState["ToolTip"];
				return (o == null) ? "" : (string)o;
			}
			set
			{
				ViewState["ToolTip"] = value;
			}
		}

		/// <summary>
		/// The control's own Field element from EditScreens.config, set on every request.
		/// </summary>
		public XElement ConfigElement { get; set; }

		/// <summary>
		/// The screen's ControlParams element, or null when the screen has none.
		/// </summary>
		public XElement ControlParams { get; set; }

		/// <summary>
		/// Names of record fields the control needs; the edit page fills SharedFields with their
		/// values. Null when the control shares nothing.
		/// </summary>
		public List<string> FieldsToShare { get; set; }

		/// <summary>
		/// Shared field values by name, one dictionary for all user controls of the screen.
		/// </summary>
		public Dictionary<string, string> SharedFields { get; set; }

		/// <summary>
		/// XML fields the control needs, by name, with the XML used when the record has none.
		/// </summary>
		public Dictionary<string, string> XmlFieldsToShare { get; set; }

		public Dictionary<string, XElement> SharedXmlFields { get; set; }

		/// <summary>
		/// Further fields, by name, that the save writes to the record besides Text. Null when
		/// there are none.
		/// </summary>
		public Dictionary<string, string> AdditionalOutputFields { get; protected set; }

		/// <summary>
		/// Called once the config is set, before the shared field lists are read; a control sets
		/// FieldsToShare and XmlFieldsToShare here.
		/// </summary>
		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Called before Text and AdditionalOutputFields are read for a required check or a save,
		/// so the control can work out its final values.
		/// </summary>
		public virtual void PostProcess()
		{
		}
	}
}
