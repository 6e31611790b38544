/*
 * Shows a pop-up calendar and a list of date comparison operators, and sends the picked date back
 * to a field of the window that opened it. Page_Load reads the QI and Target query values on every
 * request, postbacks included, so that Select_Click can still use them. On the first request only,
 * it also sets the instruction text, the Close button and the operator list. Select_Click builds a
 * script that writes into the opener's control. With Target "edit" the script replaces that
 * control's value; otherwise it adds an operator and a quoted date to the value.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using Evdanix.Genie.Utilities;
using System.Globalization;

namespace Evdanix.Genie
{
	/// <summary>
	/// Pop-up calendar that writes the selected date into a field of the opening page.
	/// </summary>
	public class calendar_popup : System.Web.UI.Page
	{

		#region WebForm generated definitions
		/// <summary>
		/// Read from GenieAppConfig on each access, and used by Select_Click to format the date it
		/// writes into the script.
		/// </summary>
		protected static string DateFormat
		{
			get { return GenieAppConfig.Instance.GetDateFormat(); }
		}
		protected static string PageTitle
		{
			get { return ResUtil.GetString("PageTitle_Calendar"); }
		}
		#endregion


		#region Page Level controls
		protected System.Web.UI.WebControls.Button Select;
		protected System.Web.UI.WebControls.Button btnClose;
		protected string TextbaseName;
		protected ComponentArt.Web.UI.Calendar Calendar1;
		protected System.Web.UI.WebControls.Label Instruction;
		protected System.Web.UI.WebControls.Label hdrSearchRelations;
		protected System.Web.UI.WebControls.RadioButtonList rbSearchRelations;
		protected System.Web.UI.WebControls.Panel queryPanel;
		protected System.Web.UI.WebControls.Panel query;
		protected string target;
		protected string controlID;

		#endregion


		#region Methods
		private void Page_Load(object sender, System.EventArgs e)
		{
			controlID = Request.Params["QI"];
			target = Request.Params["Target"];
			// Culture is set before the postback check, so postbacks keep the current culture's
			// calendar format.
			Calendar1.CultureName = CultureInfo.CurrentCulture.Name;
			Calendar1.DateTimeFormat = (DateTimeFormatInfo)CultureInfo.CurrentCulture.DateTimeFormat;
			if (!IsPostBack)
			{

				Calendar1.SelectedDate = DateTime.Today;
				// Editing takes a plain date, so the operator panel is hidden and no operator is
				// added.
				if (target != null && target.ToLower() == "edit")
				{
					Instruction.Text = ResUtil.GetString("ScreenTips_CalendarSelect", ResUtil.GetString("ButtonText_Select")) + " " + ResUtil.GetString("ScreenTips_CalendarEdit");
					queryPanel.Visible = false;
				}
				else
				{
					Instruction.Text = ResUtil.GetString("ScreenTips_CalendarSelect", ResUtil.GetString("ButtonText_Select")) + " " + ResUtil.GetString("ScreenTips_CalendarSearch");
					queryPanel.Visible = true;

				}
				btnClose.Text = ResUtil.GetString("ButtonText_Close");
				// The window closes in the browser without a postback.
				btnClose.Attributes.Add("onclick", "self.close();");
				hdrSearchRelations.Text = ResUtil.GetString("HeaderText_Operators");
				// Each value is the text Select_Click puts before the date, and ":" is handled
				// there as a range.
				AddRadioButton("Droplist_DateSearchEQ", "=");
				AddRadioButton("Droplist_DateSearchLT", "<");
				AddRadioButton("Droplist_DateSearchGT", ">");
				AddRadioButton("Droplist_DateSearchLE", "<=");
				AddRadioButton("Droplist_DateSearchGE", ">=");
				AddRadioButton("Droplist_DateSearchRange", ":");
				rbSearchRelations.SelectedValue = "=";

				this.DataBind();
			}
		}
		protected void AddRadioButton(string resourceKey, string value)
		{
			System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem();
			item.Text = ResUtil.GetString(resourceKey) + "&nbsp;&nbsp;&nbsp;";
			item.Value = value;
			rbSearchRelations.Items.Add(item);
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
			this.Select.Click += new System.EventHandler(this.Select_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void Select_Click(object sender, System.EventArgs e)
		{
			string selectScript;
			// The date is formatted with DateFormat, not with the calendar's culture.
			string cvDate = Calendar1.SelectedDate.ToString(DateFormat);

			// Without QI no script is written, and the pop-up stays open with no effect.
			if (controlID != null)
			{
				selectScript = "";
				selectScript += "<script language=javascript>\n";
				selectScript += "var receiveControl=window.opener.document.getElementById('" + HttpUtility.JavaScriptStringEncode(controlID) + "');\r\n";
				selectScript += "if(receiveControl!=null)\r\n{";

				if (target != null && target.ToLower() == "edit")
					selectScript += "receiveControl.value='" + cvDate + "';\r\n";
				else
					if (rbSearchRelations.SelectedValue == ":")
				{//range
					// For a range, an empty field becomes "d1" with quotes. A field holding "d1"
					// becomes "d1":"d2". A field holding "d1":"d2" keeps only the text before its
					// first colon and becomes "d1":"d3".
					selectScript += "if(receiveControl.value==\"\")\r\n";
					selectScript += "receiveControl.value='\"" + cvDate + "\"';\r\n";
					selectScript += "else\r\n{\r\n";
					selectScript += "curValue=receiveControl.value;\r\n";
					selectScript += "if(curValue.indexOf(\":\")!=-1)\r\n";
					selectScript += "\tcurValue=curValue.substr(0, curValue.indexOf(\":\"));\r\n";
					selectScript += "receiveControl.value=curValue+':\"" + cvDate + "\"';\r\n";
					selectScript += "}\r\n";
				}
				else
				{
					string operation = rbSearchRelations.SelectedValue;
					// An empty field becomes, for example, >="d1". Otherwise " / " and the new
					// condition are added, so conditions pile up.
					selectScript += "if(receiveControl.value==\"\")\r\n";
					selectScript += "receiveControl.value='" + operation + "\"" + cvDate + "\"';\r\n";
					selectScript += "else\r\n";
					selectScript += "receiveControl.value=receiveControl.value+' / " + operation + "\"" + cvDate + "\"';\r\n";
				}
				selectScript += "}\r\n";
				selectScript += "</script>";
				// The script goes into the postback response and runs when the pop-up reloads.
				Response.Write(selectScript);
			}
		}
		#endregion
	}
}
