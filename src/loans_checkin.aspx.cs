using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;


namespace Evdanix.Genie
{
	/// <summary>
	/// Check in loaned material
	/// </summary>
	public partial class loans_checkin : System.Web.UI.Page
	{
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected EditScreenControl EditScreenControl1;
		private Components.LoanTextbase loanTextbase;

		#region Page_Load, Events
		protected static string PageTitle
		{
			get
			{
				return ResUtil.GetString("PageTitle_LoanCheckin");
			}
		}

		/// <summary>
		/// Handles the Load event of the Page control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Response.Redirect(string) ends the response, so nothing below runs for users without
			// edit rights.
			if (!Keys.CanEdit(LoanTextbase.TextbaseName))
				Response.Redirect("access_denied.aspx");

			// If setup fails, the handlers may not be attached and loanTextbase stays unset; the
			// control is hidden so no command can be raised.
			try
			{
				EditScreenControl1.SetScreenData(LoanTextbase.TextbaseName, "loans_checkin", "", Keys.CanDelete(LoanTextbase.TextbaseName), false);

				EditScreenControl1.OnCheckIn += new CommandEventHandler(CheckIn_Command);
				EditScreenControl1.OnReset += new CommandEventHandler(Reset_Command);
				EditScreenControl1.ShowBreadCrumbSection(false);
				EditScreenControl1.ShowHyperLink("checkforreserve", false);
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				EditScreenControl1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(ex.Message));
				return;
			}

			// Created on every request; postback command events fire after Load, so
			// CheckIn_Command always sees an instance.
			loanTextbase = new LoanTextbase();

			//Clear prior message
			if (IsPostBack)
				EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);

			//Focus on main entry field.
			EditFieldInterface myEntryFieldInterface = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanItemBC);
			DataBind();
			if (myEntryFieldInterface != null)
				SetFocus(myEntryFieldInterface.UIControl);
		}

		/// <summary>
		/// Handles the Command event of the Reset control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void Reset_Command(object sender, CommandEventArgs e)
		{
			// Redirecting to the page itself gives a fresh request and drops the posted field
			// values.
			Response.Redirect("loans_checkin.aspx", true);
		}

		/// <summary>
		/// Handles the Command event of the Checkin control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Web.UI.WebControls.CommandEventArgs"/> instance containing the event data.</param>
		private void CheckIn_Command(object sender, CommandEventArgs e)
		{
			string[] entriesArray;
			string value;
			string moreFormFields;
			string returnDate;
			string bcField;
			string crField;
			string findExpression;
			string loanIdFieldValue;
			string bcFieldValue;
			string[] loanIdEntriesArray;
			string[] bcFieldEntriesArray;
			int bcEntries;
			int numCheckedOut;
			int iLoan;
			HyperLink lnReserve;

			EditFieldInterface myIncomingItemBCFieldInterface = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanItemBC);
			// A missing field or empty text stops before any query is run.
			if (myIncomingItemBCFieldInterface == null || myIncomingItemBCFieldInterface.Text == string.Empty)
			{
				EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_LoanItemRequired"), EditScreenControl.MessageType.error);
				return;
			}

			string tempArgs = myIncomingItemBCFieldInterface.Text;
			entriesArray = PutEntries(tempArgs);

			bcEntries = 0;
			numCheckedOut = 0;
			bcField = "";
			crField = "";
			moreFormFields = "";
			EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);
			for (iLoan = 0; iLoan <= entriesArray.GetUpperBound(0); iLoan++)
			{
				value = entriesArray[iLoan].Trim();
				if (value != "")
				{
					if (bcField != "")
						bcField += " / = ";
					// Single quotes become spaces so a value cannot close its quoted literal;
					// entries are joined as 'A' / = 'B'.
					bcField = bcField + "'" + value.Replace("'", " ") + "'";
				}
			}

			try
			{
				findExpression = string.Format("find '{0}' = {1} {2}",
					 LoanTextbase.UserLoanItemBC, bcField, loanTextbase.OpenLoanQualifier());

				XmlElement srchResults = loanTextbase.QueryX(findExpression, null, null);

				// None of the entered barcodes matches an open loan.
				if (loanTextbase.NumRecs(srchResults) == 0)
				{
					EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_LoansNotFound"), EditScreenControl.MessageType.error);
					return;
				}

				returnDate = GenieAppConfig.Instance.GetToday();
				loanIdFieldValue = loanTextbase.GetEntriesStringX("LoanID", srchResults, "|");
				loanIdEntriesArray = loanIdFieldValue.Split('|');
				bcFieldValue = loanTextbase.GetEntriesStringX("LoanItemBC", srchResults, "|");
				bcFieldEntriesArray = bcFieldValue.Split('|');
				
				//Each loan found will be updated. Then see if any bc items didn't get found, and return those to the user.
				bcEntries = bcFieldEntriesArray.Length;

				foreach(string bc in bcFieldEntriesArray)
				{
					for(int entryCtr=0; entryCtr<entriesArray.Length; entryCtr++)
					{
						// Exact, case-sensitive match against the trimmed entries. A matched entry
						// is blanked so only unmatched ones remain; the break means a barcode
						// entered twice is cleared once per found record.
						if(bc==entriesArray[entryCtr])
						{
							entriesArray[entryCtr]="";
							break;
						}
					}
				}

				// The document is cleared first so only the return records built here are sent to
				// CheckIn.
				loanTextbase.ClearDocument();
				foreach(string loanId in loanIdEntriesArray)
				{
					loanTextbase.CreateRecord(loanId);
					loanTextbase.AddElement(LoanTextbase.UserLoanDateReturned, returnDate);
					loanTextbase.AddElement(LoanTextbase.UserLoanIfPermanent, "");
				}

				// bcField and crField are passed by ref; their values after this call decide
				// whether the reserve link below is built and what it queries.
				numCheckedOut=loanTextbase.CheckIn(ref bcField, ref crField);
				moreFormFields = loanTextbase.GetErrors("");
			}
			catch (Exception ex)
			{
				Utils.LogErrors(ex);
				// Exception text is appended after any earlier errors, separated by a line break.
				if (moreFormFields != "")
					moreFormFields += "<br />";

				moreFormFields += ResUtil.GetString("ErrorText_Error", ex.Message);
			}
				
			// Entries left non-blank after the matching loop are reported as having no open loan.
			if (entriesArray.Length > bcEntries)
			{
				if (moreFormFields != "")
					moreFormFields += "<br />";
				
				moreFormFields = moreFormFields + ResUtil.GetString("ErrorText_LoansOpenNotFound") + " ";
				foreach (string bc in entriesArray)
				{
					if (bc != "")
						moreFormFields = moreFormFields + bc + " ";
				}
			}
			// Any collected error text shows the whole message as an error, even when some loans
			// were updated.
			if (moreFormFields != "")
				EditScreenControl1.UpdateMessage(moreFormFields + "<br/>" + ResUtil.GetString("StatusText_LoansUpdated", numCheckedOut), EditScreenControl.MessageType.error);
			else
				EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_LoansUpdated", numCheckedOut), EditScreenControl.MessageType.success);

			if (bcField != "" || crField != "")
			{
				//Check to see if any queued reserves for these items (+queried cat) exist.
				findExpression = Keys.WppDll()
				+ "?TN=" + ReserveTextbase.TextbaseName + "&RF=" + ResUtil.GetCultureReportName("ReservesTable") + "&BU=" + Request.Url.AbsoluteUri
				+ "&MF=" + ResUtil.GetCultureMsgFile(true) + "&NP=1&AC=QBE_QUERY&MR=0&CS=1&BG=ffffff&QY=find (";
				if (bcField != "")
					findExpression += "('" + ReserveTextbase.UserResItemBC + "'=" + bcField + ")";
				if (crField != "")
				{
					if (bcField != "")
						findExpression += " OR ";

					findExpression += "('" + ReserveTextbase.UserResCatID + "'=" + crField + ")";
				}
				// Only reserves with active status are matched.
				findExpression += ") AND ('" + "" + ReserveTextbase.UserResStatus + "'=active)";

				lnReserve = EditScreenControl1.GetHyperLink("checkforreserve");
				if (lnReserve != null)
				{ 
				    lnReserve.NavigateUrl = findExpression;
				    lnReserve.Visible = true;
				}
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Puts the entries.
		/// </summary>
		/// <param name="FieldValue">The field value.</param>
		/// <returns></returns>
		private static string[] PutEntries(string FieldValue)
		{
			string[] entries;
			string tempString = FieldValue.Trim();
			// Only the first character of "\r\n", a carriage return, is the split character; the
			// '\n' left at the start of each following entry is removed by the Trim below.
			char[] delimiter = new[] { "\r\n"[0] };

			entries = tempString.Split(delimiter);

			// strip the leading asterisk, if any, from each entry.
			for (int I = 0; I <= entries.GetUpperBound(0); I++)
			{
				entries[I] = entries[I].Trim();
				if (entries[I] != "")
				{
					// Only one leading asterisk is removed, so "**X" becomes "*X".
					if (entries[I].StartsWith("*"))
						entries[I] = entries[I].Remove(0, "*".Length);
				}
			}
			return entries;
		}

		#endregion
	}
}
