/*
 * Shows and edits key records of one type (role, group or user), chosen by the Type request
 * parameter, for members of the Administrators role. Records are fetched from a SOAP key service,
 * held in DataGrids and written back to it. On a first open with AC=QBE_QUERY, DoQuery runs the
 * query, fills KeyData (and GroupData for user pages) and stores both DataSets in session; every
 * later request reloads them from session, so session holds the working copy between postbacks.
 * Grid handlers find a row by its absolute position, CurrentPageIndex * PageSize + ItemIndex,
 * change it, call the service, then AcceptChanges or RejectChanges and save KeyData to session
 * again. Binding-time helpers (GetIndex, GetGroupIndex, UserNameDisplay, PasswordDisplay,
 * BorrowerBrowser) read one-shot state that ResetPassword sets just before it rebinds the user
 * grid.
 */
namespace Evdanix.Genie

{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Resources;
	using System.Web.UI;
	using System.Web.Services;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.ComponentModel;
	using System.Collections;
	using System.Xml;
	using System.Xml.Xsl;
	using System.Xml.XPath;
	using System.IO;
	using Evdanix.Genie.Utilities;

	/// <summary>
	/// key_report Page Behind
	/// </summary>
	public class key_report : System.Web.UI.Page
	{
		protected string CurrentTextbaseName;
		/// <summary>
		/// Taken from the AC request parameter; the value "QBE_QUERY" on a first open runs DoQuery
		/// instead of reading the datasets from session.
		/// </summary>
		protected string Action;
		/// <summary>
		/// Taken from the Type request parameter; "role", "group" or "user" picks the visible
		/// panel, the validation rules in onUpdate and the add button that EnableAddButton toggles.
		/// </summary>
		protected string Type;
		/// <summary>
		/// Query text sent to queryX; read from QY on the first load, then carried in the hidden
		/// QueryStringCtrl field.
		/// </summary>
		protected string QueryString;
		/// <summary>
		/// Shown in place of any non-empty password; onUpdate treats a password label that still
		/// shows this text as unchanged.
		/// </summary>
		protected static string ObscuredSign = "****";

		/// <summary>
		/// Passed to every service call (queryX, qdelete, update); fetched again on each Page_Load.
		/// </summary>
		string sKeyPassword;
		/// <summary>
		/// True only on user pages when GroupData has at least one record; picks the group-or-role
		/// message in onUpdate and the warning header colour in Page_Load.
		/// </summary>
		protected bool HaveGroups;

		/// <summary>
		/// Records shown in the active grid, kept in session under "KeyData"; row positions must
		/// match grid positions, which is why deletes are followed by AcceptChanges to remove the
		/// rows physically.
		/// </summary>
		protected DataSet KeyData;
		/// <summary>
		/// All group records, used on user pages; DoQuery inserts a blank row at position 0 when
		/// any groups exist.
		/// </summary>
		protected DataSet GroupData;

		protected ArrayList passwordArray;

		#region WebControls

		protected HtmlForm form1;
		protected HtmlInputHidden QueryStringCtrl;
		protected Label EditTipsHeadRole;
		protected Label EditTipsHeadGroup;
		protected Label EditTipsHeadUser;
		protected Label EditTipsBodyRole;
		protected Label EditTipsBodyGroup;
		protected Label EditTipsBodyUser;

		protected Panel SummaryPanel;
		protected Label SummaryStatus;

		protected Panel RolePanel;
		protected DataGrid RoleResultGrid;

		protected Panel GroupPanel;
		protected DataGrid GroupResultGrid;
		protected Button AddGroupButton;
		protected DropDownList ddlGroupRoles;

		protected Panel UserPanel;
		protected DataGrid UserResultGrid;
		protected Button AddUserButton;

		protected Label MessageLabel;

		protected Label lblGroupRole;
		protected Label lblUserRole;
		protected DropDownList ddlGroups;
		protected DropDownList ddlUserRoles;
		protected Label lblPageHeader;
		protected NavbarUserControl NavbarUserControl1;

		#endregion WebControls

		/// <summary>
		/// Set by onEdit when the edited user row has a stored password, cleared by ResetPassword,
		/// read through ResetButtonVisible while binding.
		/// </summary>
		private bool isResetButtonVisible;
		/// <summary>
		/// Set by ResetPassword so PasswordDisplay returns an empty string for the edited row
		/// during the rebind that follows.
		/// </summary>
		private bool hidePassword;
		/// <summary>
		/// One-shot value: -1 means nothing remembered; GetGroupIndex returns a remembered value
		/// once and clears it.
		/// </summary>
		private int currentGroupIndex;
		/// <summary>
		/// One-shot value: -1 means nothing remembered; GetIndex returns a remembered value once
		/// and clears it.
		/// </summary>
		private int currentRoleIndex;
		/// <summary>
		/// One-shot value: null means nothing remembered; UserNameDisplay returns it once for the
		/// edited row and clears it.
		/// </summary>
		private string currentUserName;
		private string NounRole;
		private string NounGroup;
		private string NounUser;
		private string NounUsers;
		private string NounConstraint;
		protected string CurrentField;
		protected DataView CurrentDataView;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so that the grid, button, paging and Load handlers
			// are attached before the page goes on to load.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.KeyData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.KeyData)).BeginInit();
			this.GroupData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.GroupData)).BeginInit();
			this.RoleResultGrid.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.RoleResultGrid_ItemCommand);
			this.UserResultGrid.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.UserResultGrid_ItemCommand);
			this.AddGroupButton.Click += new System.EventHandler(this.AddGroupButton_Click);
			this.AddUserButton.Click += new System.EventHandler(this.AddUserButton_Click);
			// 
			// KeyData
			// 


			this.KeyData.DataSetName = "GenieKey_recordset";
			this.KeyData.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// GroupData
			// 

			this.GroupData.DataSetName = "GenieKey_recordset";
			this.GroupData.Locale = new System.Globalization.CultureInfo("en-US");
			this.UserResultGrid.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.OnPageChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.KeyData)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.GroupData)).EndInit();

		}
		#endregion
		#region Event Handlers
		/// <summary>
		///  Handles the page Load event.
		///   Sets the screen tips and nouns from resources
		///   Reloads the datasets from the session when needed
		///   If not PostBack
		///    If opening for new QBE query, do the query
		///    Show the panel for the requested type and bind its grid
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Response.Redirect(string) ends the response, so nothing below runs for a
			// non-administrator.
			if(!this.User.IsInRole("Administrators"))
			{
				Response.Redirect("access_denied.aspx");
			}
			this.EditTipsHeadRole.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_EditHeader");
			this.EditTipsHeadGroup.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_EditHeader");
			this.EditTipsHeadUser.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_EditHeader");

			this.EditTipsBodyRole.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_KeyBodyRole");
			this.EditTipsBodyGroup.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_KeyBodyGroup");
			this.EditTipsBodyUser.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ScreenTips_KeyBodyUser");
			this.NounRole = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_Role");
			this.NounGroup = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_Group");
			this.NounUser = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_User");
			this.NounUsers = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_Users");
			this.NounConstraint = Evdanix.Genie.Utilities.ResUtil.GetString("NounText_Constraint");
			this.CurrentTextbaseName = "GenieKey";
			this.sKeyPassword = Evdanix.Genie.Utilities.Keys.GetKeyTbPassword();
			this.MessageLabel.Text = "";
			this.MessageLabel.Visible = false;
			this.isResetButtonVisible = false;
			this.hidePassword = false;
			// The page object is new on every request, so the one-shot edit state starts empty
			// each time.
			this.currentGroupIndex = -1;
			this.currentRoleIndex = -1;
			this.currentUserName = null;

			this.Action = Request.Params["AC"];
			this.Type = Request.Params["Type"];

			// Get datasets from session if needed
			if (IsPostBack || Action != "QBE_QUERY")
			{
				KeyData = (DataSet)Session["KeyData"];
				GroupData = (DataSet)Session["GroupData"];
			}
			// Initial page open
			if(!this.IsPostBack)
			{
				// Get the data, if coming for first time from QBE
				if(this.Action == "QBE_QUERY")
				{
					this.DoQuery();
				}
				// The page-wide bind runs first; the grid for the requested type is then bound on
				// its own in the switch.
				this.DataBind();
				this.RolePanel.Visible
					= this.Type == "role";
				this.GroupPanel.Visible
					= this.Type == "group";
				this.UserPanel.Visible
					= this.Type == "user";
				switch(this.Type)
				{
					case "role":
						this.RoleResultGrid.DataBind();
						break;
					case "group":
						//Role for new
						if(ddlGroupRoles != null)
						{
							ddlGroupRoles.Attributes.Add("title","select role for group");
						}
						this.GroupResultGrid.DataBind();
						break;
					case "user":
						// Group and Role for New and reset
						if (ddlGroups != null)
						{
							ddlGroups.Attributes.Add("title","select group for user");
						}

						if (ddlUserRoles != null)
						{
							ddlUserRoles.Attributes.Add("title","select role for user");
						}

						this.UserResultGrid.DataBind();
						break;
					default:
						break;
				}
			}		
			// Computed on every request, after the session reload; the Type test short-circuits,
			// so GroupData is only read on user pages.
			HaveGroups = Type == "user" && (GroupData.Tables["record"] != null && GroupData.Tables["record"].Rows.Count > 0);

			// Any page where HaveGroups is false, role and group pages included, gets the header
			// of UserResultGrid's column at index 5 coloured red.
			if (!HaveGroups)
			{
				// style for warning header
				UserResultGrid.Columns[5].HeaderStyle.ForeColor = Color.Red;
			}

			this.lblPageHeader.Text
				= Global.AppConfig.GenieHeading(true)
				+ Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_SecurityLogins");
			
		}
		#endregion

		/// <summary>
		/// Loads the schema into both datasets, runs the saved query, replaces borrower IDs with
		/// names, loads all groups for user pages, and saves both datasets to session.
		/// </summary>
		private void DoQuery()
		{
			//load in schema 
			key_report.SetSchema(this.GroupData);
			key_report.SetSchema(this.KeyData);

			// only read the session if HTML has been reset
			if(this.QueryStringCtrl.Value == "")
			{
				this.QueryString = Request.Params["QY"];
				if(this.QueryString == "")
				{
					return;
				}
				else
				{
					this.QueryStringCtrl.Value = QueryString;
				}
			}
			else
			{
				this.QueryString = this.QueryStringCtrl.Value;
			}

			try
			{
				// The query to be constructed
				GenieKeySOAP.GenieKey_SOAP ws = new GenieKeySOAP.GenieKey_SOAP();
				ws.Credentials = Evdanix.Genie.Utilities.Keys.GetCredentials();
				XmlElement xeResult = ws.queryX(QueryString,null,null,sKeyPassword);
				// Binding an XmlDataDocument to KeyData makes LoadXml fill the dataset's tables;
				// AcceptChanges then marks the rows as unchanged, so later RejectChanges calls
				// return to this loaded state.
				XmlDataDocument xdd = new XmlDataDocument(this.KeyData);
				xdd.LoadXml(xeResult.OuterXml);
				this.KeyData.AcceptChanges();

				Evdanix.Genie.Components.BorrowerTextbase bt 
					= new Evdanix.Genie.Components.BorrowerTextbase();
				// Borrower IDs are swapped for names for display, and onUpdate converts them back
				// with GetIdByName. A failed lookup logs the error, shows it, leaves that row's ID
				// in place and moves on to the next row.
				for (int i = 0; (i < KeyData.Tables["record"].Rows.Count); i++)
				{
					DataRow dr = KeyData.Tables["record"].Rows[i];
					if (dr["KeyBorrID"] != null 
						&& dr["KeyBorrID"].ToString() != "")
					{
						try
						{
							dr["KeyBorrID"] = bt.GetNameByID(dr["KeyBorrID"].ToString());
						}
						catch (Exception ex)
						{
							Utilities.Utils.LogErrors(ex);
							MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_FieldGetName", Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_Borrower")) + " " + ex.Message;
							MessageLabel.Visible = true;
							MessageLabel.CssClass = "edit_error";
						}
					}
				}

				// Nothing retrieved 
				// but still have schema to use with new adds
				if (GroupData.Tables["record"] == null)
				{
					// This return is inside the try, so it also skips the session save at the end
					// of the method.
					return;
				}
				if (this.Type == "user")
				{
					// The wildcard query fetches every group record into GroupData for the user
					// grid's group dropdown.
					xeResult = ws.queryX("find KeyGroupName=*",null,null,sKeyPassword);
					xdd = new XmlDataDocument(this.GroupData);
					xdd.LoadXml(xeResult.OuterXml);
					this.GroupData.AcceptChanges();
					// With no groups, the column at index 4 of the user grid is hidden. Otherwise
					// a blank row goes in at position 0, so an empty group name maps to index 0 in
					// GetGroupIndex.
					if (GroupData.Tables["record"].Rows.Count == 0)
					{
						// no rows, so hide column, which doesn't need a blank row
						UserResultGrid.Columns[4].Visible = false;
					}
					else
					{
						//create blank row
						DataRow newdr = GroupData.Tables["record"].NewRow();
						newdr["KeyType"] = this.Type;
						newdr["KeyID"] = "";
						newdr["KeyGroupName"] = "";      

						GroupData.Tables["record"].Rows.InsertAt(newdr, 0);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure is logged and shown, and the session is still written with whatever
				// was loaded before the failure.
				Utilities.Utils.LogErrors(e);
				MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error", e.Message);
				MessageLabel.Visible = true;
				MessageLabel.CssClass = "edit_error";
			}
			Session["KeyData"] = KeyData;
			Session["GroupData"] = GroupData;

		}
		/// <summary>
		/// Reads key_report.xsd from the application folder and applies it through an in-memory
		/// stream; KeyData and GroupData share this one schema.
		/// </summary>
		static public void SetSchema(DataSet dataSet)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(HttpContext.Current.Server.MapPath("key_report.xsd"));

			MemoryStream stream = new MemoryStream();
			doc.Save(stream);
			stream.Position = 0;
			dataSet.ReadXmlSchema(stream);
			stream.Close();
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void RoleResultGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
		{
			// Role grid commands are ignored here.
			return;	
		}

		/// <summary>
		///  
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void UserResultGrid_ItemCommand(object sender, DataGridCommandEventArgs e)
		{
			// Only the ResetPassword command is acted on here.
			if(e.CommandName == "ResetPassword")
			{
				this.ResetPassword(e);
			}
		}
		/// <summary>
		/// Maps a role name to its dropdown position. With hasEmpty a blank entry leads the list,
		/// so "Staff" gives 2 without it and 3 with it. An unknown role gives 0, which is the blank
		/// entry when hasEmpty is true.
		/// </summary>
		protected int GetIndex(string role, bool hasEmpty)
		{
			string[] roles =
				{"Administrators", "Catalogers", "Staff", "Public"};
			string[] rolesEmpty =
				{"", "Administrators", "Catalogers", "Staff", "Public"};
			string[] selectedRoles;
			if(hasEmpty)
			{
				selectedRoles = rolesEmpty;
			}
			else
			{
				selectedRoles = roles;
			}
			// On user pages a role index remembered by ResetPassword wins and is cleared, so only
			// the first call during a rebind gets it.
			if(this.Type == "user" && this.currentRoleIndex != -1)
			{
				int temp = this.currentRoleIndex;
				this.currentRoleIndex = -1;
				return temp;
			}
			for(int i = 0; i < selectedRoles.Length; i++)
			{
				if(role == selectedRoles[i])
				{
					return i;
				}
			}
			return 0;
		}
		/// <summary>
		/// Maps a group name to its row position in GroupData, which matches the dropdown order.
		/// For rows blank, "A", "B", the name "B" gives 2 and an empty or unknown name gives 0.
		/// </summary>
		protected int GetGroupIndex(string group)
		{
			if(this.GroupData.Tables["record"] == null)
			{
				// With no group table, the remembered index (normally -1) is returned without
				// being cleared.
				return this.currentGroupIndex;
			}
			// A group index remembered by ResetPassword is returned once and then cleared.
			if(this.Type == "user" && this.currentGroupIndex != -1)
			{
				int temp = this.currentGroupIndex;
				this.currentGroupIndex = -1;
				return temp;
			}
			for(int i = 0; i < this.GroupData.Tables["record"].Rows.Count; i++)
			{
				if(this.GroupData.Tables["record"].Rows[i]["KeyGroupName"].ToString() == group)
				{
					return i;
				}
			}
			return 0;
		}
		/// <summary>
		/// Puts the clicked item into edit mode. On user pages it also decides whether the
		/// reset-password button shows, and the add button is disabled while an item is being
		/// edited.
		/// </summary>
		protected void onEdit(object source, DataGridCommandEventArgs e)
		{			
			DataTable dt = KeyData.Tables["record"];
			if (dt == null)
			{
				return;
			}
			DataGrid dg = (DataGrid)source;
			dg.EditItemIndex = e.Item.ItemIndex;
			if (Type == "user")
			{
				// Absolute row position, for example page 2 with PageSize 10 and item 3 gives row
				// 23.
				int intIndex = dg.CurrentPageIndex * dg.PageSize
					+ e.Item.ItemIndex;
				DataRow dr = dt.Rows[intIndex];
				if (dr != null
					&& dt.Columns.Contains("KeyUserPassword")
					&& dr["KeyUserPassword"].ToString() != ""
					)
				{
					this.isResetButtonVisible = true;
				}
			}
			dg.DataBind();
			EnableAddButton(false);
		}

		/// <summary>
		/// Deletes the clicked row. A row never saved is removed locally; a saved row is deleted
		/// through the service, and its local removal is undone if that fails.
		/// </summary>
		protected void onDelete(object source, DataGridCommandEventArgs e)
		{
			DataGrid dg = (DataGrid)source;
			int intIndex = dg.CurrentPageIndex * dg.PageSize
				+ e.Item.ItemIndex;
			string[] fieldsOnly = { "KeyID" };
			if (KeyData.Tables["record"] == null)
			{
				return;
			}
			string keyID = KeyData.Tables["record"].Rows[intIndex]["KeyID"].ToString();
			// Prevent deleting group if it has users
			if (keyID != "" && Type == "group")
			{
				DataRow dr = KeyData.Tables["record"].Rows[intIndex];
				if (dr != null && HasUser(dr["KeyGroupName"].ToString()))
				{
					this.MessageLabel.Text
						= ResUtil.GetString("ErrorText_GroupWithUsers", NounGroup, NounUsers);
					this.MessageLabel.Visible = true;
					this.MessageLabel.CssClass = "edit_error";
					return;
				}
			}

			// Mark as deleted
			KeyData.Tables["record"].Rows[intIndex].Delete();
			// If new unsaved record
			if (keyID == "")
			{
				// AcceptChanges physically removes the deleted row, so later grid positions line
				// up with table rows again.
				KeyData.AcceptChanges();
				Session["KeyData"] = KeyData;
			}
			else
			{
				//Advanced Web Search
				GenieKeySOAP.GenieKey_SOAP ws = new GenieKeySOAP.GenieKey_SOAP();
				ws.Credentials = Evdanix.Genie.Utilities.Keys.GetCredentials();
				try
				{
					// The service deletes by a find query on the record's KeyID; on failure
					// RejectChanges restores the row that Delete marked.
					string sQY = "find KeyID=" + keyID;
					GenieKeySOAP.GenieKey_resulttype rt =
						ws.qdelete(sQY, fieldsOnly, sKeyPassword);
						// Check for error.
					if (rt.summary.succeeded != "1")
					{
						MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error", rt.record[0].__errorText.ToString());
						MessageLabel.Visible = true;
						MessageLabel.CssClass = "edit_error";
						KeyData.RejectChanges();
					}
					else
					{
						KeyData.AcceptChanges();
						Session["KeyData"] = KeyData;
					}
				}
				catch (Exception exc)
				{
					Utilities.Utils.LogErrors(exc);
					MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error", exc.Message);
					MessageLabel.Visible = true;
					MessageLabel.CssClass = "edit_error";
					KeyData.RejectChanges();
				}
			}
			// Steps back a page when the deleted row was the only one on the last page. With
			// PageSize 10 and 21 rows, deleting row 20 (page 2, item 0) leaves 20 rows, and 20 >=
			// 20 moves to page 1.
			if (intIndex >= KeyData.Tables["record"].Rows.Count
				&& e.Item.ItemIndex == 0 && dg.CurrentPageIndex > 0)
			{
				// Move to previous index
				--dg.CurrentPageIndex;
			}
			dg.EditItemIndex = -1;
			EnableAddButton(true);
			dg.DataBind();
		}

		/// <summary>
		/// Copies the edited cells and template controls into the KeyData row, validates by type,
		/// and sends the whole record to the service's update call. On failure it rejects the
		/// changes; on success it stores any new KeyID.
		/// </summary>
		protected void onUpdate(object source, DataGridCommandEventArgs e)
		{
			DataGrid dg = (DataGrid)source;
			int intIndex = dg.CurrentPageIndex * dg.PageSize
				+ e.Item.ItemIndex;
			string[] fieldsOnly = { "KeyID" };

			//enumerate the edited DataGrid items
			DataRow row = KeyData.Tables["record"].Rows[intIndex];
			int columnOffset = 0;
			bool hasGroupChanged = false;
			string oldGroupName = "";
			// columnOffset counts every column, visible or not, so it stays equal to the cell
			// position. Only visible BoundColumns are read, each through the TextBox that is the
			// first control in its cell.
			foreach(DataGridColumn col in dg.Columns)
			{
				if(col.Visible && col.GetType().ToString().EndsWith("BoundColumn"))
				{
					string key = ((BoundColumn)col).DataField.ToString();
					try
					{
						TextBox tb
							= (TextBox)e.Item.Cells[columnOffset].Controls[0];
						string val = tb.Text.Trim();
						if (key == "KeyGroupName" && val != row[key].ToString())
						{
							hasGroupChanged = true;
							oldGroupName = row[key].ToString();
						}
						// For the KeyUserPassword column the text is copied only when it is empty;
						// any other value leaves the stored password as it is.
						if (key != "KeyUserPassword" || val == "")
						{
							row[key] = val;
						}
					}
					catch (Exception ex)
					{
						Utilities.Utils.LogErrors(ex);
					}
				}
				columnOffset++;
			}
			if (Type == "group")
			{
				// Renaming a group that still has users is refused, and RejectChanges restores the
				// bound-column values copied above.
				if (hasGroupChanged && oldGroupName != "" && HasUser(oldGroupName))
				{
					MessageLabel.Text = ResUtil.GetString("ErrorText_GroupWithUsers", NounGroup, NounUsers);
					MessageLabel.Visible = true;
					MessageLabel.CssClass = "edit_error";
					KeyData.RejectChanges();
					return;
				}
			}
			if(Type == "user")
			{
				DropDownList ddlRole = (DropDownList)
					e.Item.FindControl("ddlUserRoles");
				if (ddlRole != null)
				{
					row["KeyUserRole"] = ddlRole.SelectedValue.ToString();
				}
				ddlRole = (DropDownList)
					e.Item.FindControl("ddlGroups");
				if (ddlRole != null)
				{
					row["KeyUserGroup"] = ddlRole.SelectedValue.ToString();
				}
				// Either set to only changed password, 
				// or retain old value if ****
				Label lblPassword = (Label)
					e.Item.FindControl("lblResetUserPassword");
				// A password label that still shows ObscuredSign keeps the old value; any other
				// text, including the empty text shown after a reset, replaces it.
				if (lblPassword != null && lblPassword.Text != key_report.ObscuredSign )
				{
					row["KeyUserPassword"]
						= lblPassword.Text;
				}
				TextBox txtBox = (TextBox)
					e.Item.FindControl("txtUserName");
				if (txtBox != null)
				{
					row["KeyUserName"]
						= txtBox.Text;
				}
				txtBox = (TextBox)
					e.Item.FindControl("txtBorrID");
				row["KeyBorrID"]
					= txtBox.Text;
			}
			else if (Type == "group")
			{
				// group role group constraints
				DropDownList ddlRole = (DropDownList)
					e.Item.FindControl("ddlGroupRoles");
				if (ddlRole != null)
				{
					row["KeyGroupRole"] = ddlRole.SelectedValue.ToString();
				}
				TextBox txtBox = (TextBox)
					e.Item.FindControl("txtConstraint");
				if (txtBox != null)
				{
					row["KeyGroupConstraint"] = txtBox.Text.Trim();
				}
			}
			// Validate for saving
			string errors = ""; // accumulate all errors
			// Role rows are not checked. A group needs a name, a constraint and a role. A user
			// needs a name and exactly one of group or role: both empty or both set is an error.
			// Messages are joined with spaces, and on error the row keeps its edited values and
			// the grid stays in edit mode.
			if (Type != "role")
			{	
				if (this.Type == "group")
				{
					if (row["KeyGroupName"].ToString() == "")
					{
						errors = ResUtil.GetString("ErrorText_InfoRequired", NounGroup)  + " ";
					}
					if (row["KeyGroupConstraint"].ToString() == "")
					{
						errors += ResUtil.GetString("ErrorText_InfoRequired", NounConstraint) + " ";
					}
					if (row["KeyGroupRole"].ToString() == "")
					{
						errors += ResUtil.GetString("ErrorText_InfoRequired", NounRole) + " ";
					}
				}
				else
				{
					if (row["KeyUserName"].ToString() == "")
					{
						errors = ResUtil.GetString("ErrorText_InfoRequired", NounUser) + " ";
					}
					if (row["KeyUserGroup"].ToString() == ""
						&& row["KeyUserRole"].ToString() == "")
					{
						if (HaveGroups)
						{
							errors += ResUtil.GetString("ErrorText_GroupOrRoleRequired", NounGroup, NounRole) + " ";
						}
						else
						{
							errors += ResUtil.GetString("ErrorText_InfoRequired", NounRole) + " ";
						}
					}
					if (row["KeyUserGroup"].ToString() != ""
						&& row["KeyUserRole"].ToString() != "")
					{
						errors += ResUtil.GetString("ErrorText_GroupAndRole", NounGroup, NounRole) + " ";
					}
				}
			}
			if (errors != "")
			{
				MessageLabel.Text = errors;
				MessageLabel.Visible = true;
				MessageLabel.CssClass = "edit_error";
				return;
			}
			//define record parameters
			GenieKeySOAP.GenieKey_recordsettypeRecord[] recordset
				= new GenieKeySOAP.GenieKey_recordsettypeRecord[1];
			// One record carries every field of the row; fieldsOnly names KeyID for the update
			// call.
			recordset.Initialize();
			recordset[0]
				= new GenieKeySOAP.GenieKey_recordsettypeRecord();
			recordset[0].KeyID
				= row["KeyID"].ToString();
			recordset[0].KeyType
				= row["KeyType"].ToString();
			recordset[0].KeyRoleName
				= row["KeyRoleName"].ToString();
			recordset[0].KeyRoleLogin
				= row["KeyRoleLogin"].ToString();
			recordset[0].KeyRolePassword
				= row["KeyRolePassword"].ToString();
			recordset[0].KeyGroupName
				= row["KeyGroupName"].ToString();
			recordset[0].KeyGroupConstraint
				= row["KeyGroupConstraint"].ToString();
			recordset[0].KeyGroupRole
				= row["KeyGroupRole"].ToString();
			recordset[0].KeyUserName
				= row["KeyUserName"].ToString();
			recordset[0].KeyUserPassword
				= row["KeyUserPassword"].ToString();
			recordset[0].KeyUserGroup
				= row["KeyUserGroup"].ToString();
			recordset[0].KeyUserRole
				= row["KeyUserRole"].ToString();
			// The borrower name shown in the grid is turned back into an ID. If that fails,
			// KeyBorrID is not assigned on the record, the error is shown, and the update still
			// goes ahead.
			if(row["KeyBorrID"].ToString() != "")
			{
				Evdanix.Genie.Components.BorrowerTextbase bt 
					= new Evdanix.Genie.Components.BorrowerTextbase();
				try
				{
					string taggedBorrID = bt.GetIDByName(row["KeyBorrID"].ToString());
					recordset[0].KeyBorrID = taggedBorrID;
				}
				catch (Exception ex)
				{
					Utilities.Utils.LogErrors(ex);
					MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_FieldGetID", Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_Borrower")) + " " + ex.Message;
					MessageLabel.Visible = true;
					MessageLabel.CssClass = "edit_error";
				}
			}
			GenieKeySOAP.GenieKey_SOAP ws = new GenieKeySOAP.GenieKey_SOAP();
			ws.Credentials = Evdanix.Genie.Utilities.Keys.GetCredentials();
			try
			{
				// update the key record
				GenieKeySOAP.GenieKey_resulttype rt =
					ws.update(recordset, fieldsOnly, sKeyPassword);
				// Check for error.
				if (rt.summary.succeeded != "1")
				{
					MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error", rt.record[0].__errorText.ToString());
					MessageLabel.Visible = true;
					MessageLabel.CssClass = "edit_error";
					KeyData.RejectChanges();
				}
				else
				{
					// A result of "added" means the service created the record; copying its KeyID
					// back makes later edits and deletes treat the row as saved, not new.
					if (rt.record[0].__result.ToString().ToLower() == "added")
					{
						//add a new unique ID
						row["KeyID"] = rt.record[0].KeyID;
					}
					KeyData.AcceptChanges();
					Session["KeyData"] = KeyData;
					// The add button is turned back on only after a successful save.
					EnableAddButton(true);
				}	
			}
			catch (Exception exc)
			{
				Utilities.Utils.LogErrors(exc);
				MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_Error", exc.Message);
				MessageLabel.Visible = true;
				MessageLabel.CssClass = "edit_error";
				KeyData.RejectChanges();
			}
			//different from delete to detect errors on the Web service call
			dg.EditItemIndex = -1;
			dg.DataBind();
		}

		/// <summary>
		/// Leaves edit mode. A new row with an empty KeyID is removed; an existing row needs no
		/// undo, because cell values reach KeyData only in onUpdate.
		/// </summary>
		protected void onCancel(object source, DataGridCommandEventArgs e)
		{
			DataGrid dg = (DataGrid)source;
			int intIndex = dg.CurrentPageIndex * dg.PageSize
				+ e.Item.ItemIndex;
			// New unsaved record was edited - remove it on cancel
			bool isNew = KeyData.Tables["record"].Rows[intIndex]["KeyID"].ToString() == "";
			if (isNew)
			{
   				// Mark as deleted
				KeyData.Tables["record"].Rows[intIndex].Delete();
				KeyData.AcceptChanges();
				Session["KeyData"] = KeyData;
			}
			dg.EditItemIndex = -1;
			dg.DataBind();
			EnableAddButton(true);
		}
		/// <summary>
		/// The new row goes in at position 0 and the grid moves to page 0, item 0, so the absolute
		/// index 0 used by onUpdate and onCancel points at it. The row is left in the Added state,
		/// so a RejectChanges after a failed save removes it.
		/// </summary>
		private void AddGroupButton_Click(object sender, System.EventArgs e)
		{
			// Add a new row in edit mode to new record set, 
			// then refresh data grid
			DataRow newdr
				= KeyData.Tables["record"].NewRow();
			newdr["KeyType"] = this.Type;
			newdr["KeyID"] = "";
			newdr["KeyGroupName"] = ""; 
			newdr["KeyGroupConstraint"] = ""; 
			newdr["KeyGroupRole"] = ""; 
			KeyData.Tables["record"].Rows.InsertAt(newdr, 0);
			GroupResultGrid.CurrentPageIndex = 0;
			GroupResultGrid.EditItemIndex = 0;
			this.GroupResultGrid.DataBind();
			EnableAddButton(false);
		}
		/// <summary>
		/// Same as the group add: the new row goes in at position 0, the grid moves to page 0, item
		/// 0, and the add button is disabled until the edit ends.
		/// </summary>
		private void AddUserButton_Click(object sender, System.EventArgs e)
		{
			// Add a new row in edit mode to new record set, 
			// then refresh data grid
			DataRow newdr
				= KeyData.Tables["record"].NewRow();
			newdr["KeyType"] = this.Type;
			newdr["KeyID"] = "";
			newdr["KeyUserGroup"] = ""; 
			newdr["KeyUserRole"] = ""; 
			newdr["KeyBorrID"] = ""; 
			KeyData.Tables["record"].Rows.InsertAt(newdr, 0);
			UserResultGrid.CurrentPageIndex = 0;
			UserResultGrid.EditItemIndex = 0;
			UserResultGrid.DataBind();
			EnableAddButton(false);
		}
		/// <summary>
		/// Only the button for the current type is touched; role pages have no add button.
		/// </summary>
		private void EnableAddButton(bool doEnable)
		{
			if (Type == "group")
			{
				AddGroupButton.Enabled = doEnable;
			}
			else if (Type == "user")
			{
				AddUserButton.Enabled = doEnable;
			}
		}
		/// <summary>
		/// Handles the grid page_change event
		/// </summary>
		/// <remarks>
		/// If user goes to a different grid page, 
		/// edit item index must  be reset. 
		/// Just rebind the data to grid
		/// </remarks>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void OnPageChanged(Object source, DataGridPageChangedEventArgs e)
		{
			// Only the user grid's paging is wired to this handler. The edited row's position is
			// computed from the old page before it changes, so a new unsaved row can be dropped
			// first.
			DataGrid dg = (DataGrid)source;
			if (dg.EditItemIndex >= 0 )
			{
				int intIndex = dg.CurrentPageIndex * dg.PageSize
					+ dg.EditItemIndex;
				// New unsaved record was edited - remove it on cancel
				bool isNew = KeyData.Tables["record"].Rows[intIndex]["KeyID"].ToString() == "";
				if (isNew)
				{
   					// Mark as deleted
					KeyData.Tables["record"].Rows[intIndex].Delete();
					KeyData.AcceptChanges();
					Session["KeyData"] = KeyData;
				}
			}
			dg.CurrentPageIndex = e.NewPageIndex;
			dg.EditItemIndex = -1;
			EnableAddButton(true);
			dg.DataBind();
		}
		/// <summary>
		/// Asks the service for user records whose KeyUserGroup equals the name and counts the
		/// "record" elements in the recordset's namespace. Any error is shown and returns false, so
		/// the caller goes on as if the group had no users.
		/// </summary>
		private bool HasUser(string groupName)
		{
			GenieKeySOAP.GenieKey_SOAP ws = new GenieKeySOAP.GenieKey_SOAP();
			ws.Credentials = Evdanix.Genie.Utilities.Keys.GetCredentials();
			string qry = "find KeyType=user AND KeyUserGroup='" + groupName + "'";
			string key = "http://www.evdanix.com/webpublisher/schemas/" + "GenieKey_recordset";
			try
			{
				XmlElement xeResult = ws.queryX(qry, null, null, sKeyPassword);
				int searchCount = 0;
				if (xeResult != null)
				{
					searchCount = xeResult.GetElementsByTagName("record", key).Count;
				}
				if (searchCount >= 1)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				Utilities.Utils.LogErrors(ex);
				MessageLabel.Text = Evdanix.Genie.Utilities.ResUtil.GetString("ErrorText_UserInGroup", NounUser, NounGroup, groupName) + "<br/>" + ex.Message;
				MessageLabel.Visible = true;
				MessageLabel.CssClass = "edit_error";
				return false;
			}
			return false;
		}
		/// <summary>
		/// Resets the display fields in Edit mode.
		/// This must be called once page is reset in a page reload
		/// so that the row does not still have its 
		/// old values after an immediate update.
		/// (if screen refreshed after db is updated).
		/// Note that currentGroupIndex, currentRoleIndex
		/// and curentUsername should already have been set. 
		/// </summary>
		protected string UserNameDisplay(System.Web.UI.WebControls.DataGridItem container)
		{
			string displayName;
			DataRowView drv = (DataRowView)container.DataItem;
			bool isSelectedRow = false;
			// The edited row is found by matching KeyID. Only one new row with an empty KeyID can
			// exist at a time, because the add button stays disabled during editing.
			if (this.UserResultGrid.EditItemIndex >= 0)
			{
				int rowIndex
					= UserResultGrid.CurrentPageIndex * UserResultGrid.PageSize
					+ UserResultGrid.EditItemIndex;
				DataRow selectedrow
					= KeyData.Tables["record"].Rows[rowIndex];
				if (drv["KeyID"].ToString() == selectedrow["KeyID"].ToString())
				{
					isSelectedRow = true;
				}
			}
			// The name remembered by ResetPassword is used once for the edited row, so the rebind
			// keeps what was typed.
			if (isSelectedRow && this.currentUserName != null)
			{
				displayName = this.currentUserName;
				this.currentUserName = null;
			}
			else
			{
				displayName = drv["KeyUserName"].ToString();
			}
			return displayName;
		}
		/// <summary>
		/// Conceals the password when not needed,
		/// and resets if needed. See also resetPassword
		/// </summary>
		protected string PasswordDisplay(System.Web.UI.WebControls.DataGridItem container)
		{
			string displayPassword;
			DataRowView drv = (DataRowView)container.DataItem;
			bool isSelectedRow = false;
			if (this.UserResultGrid.EditItemIndex >= 0)
			{
				int rowIndex
					= UserResultGrid.CurrentPageIndex * UserResultGrid.PageSize
					+ UserResultGrid.EditItemIndex;
				DataRow selectedrow
					= KeyData.Tables["record"].Rows[rowIndex];
				if (drv["KeyID"].ToString() == selectedrow["KeyID"].ToString())
				{
					isSelectedRow = true;
				}
			}
			// After a reset the edited row shows an empty password; otherwise any stored password
			// shows as ObscuredSign, and an empty one shows as empty.
			if (this.hidePassword && isSelectedRow != false)
			{
				//password will set
				displayPassword = "";
			}
			else
			{
				displayPassword = drv["KeyUserPassword"].ToString(); ;
				if (displayPassword != "")
				{
					displayPassword = ObscuredSign;
				}
			}
			return displayPassword;
		}
		/// <summary>
		/// User has requested a reset of the password in the 
		/// currently selected row. Remembers the selected group,
		/// role and user name, then rebinds the user grid.
		/// </summary>
		/// <param name="e"></param>
		protected void ResetPassword(DataGridCommandEventArgs e)
		{
			// Saves the edited item's group, role and user name before rebinding, because binding
			// rebuilds the edit template from KeyData; GetGroupIndex, GetIndex and UserNameDisplay
			// then return these values once.
			if (Type == "user")
			{
				this.hidePassword = true;
				this.isResetButtonVisible = false;
				//Remember selected items, only even for new add
				DropDownList ddl =
					(DropDownList)e.Item.FindControl("ddlGroups");
				if(ddl != null)
				{
					currentGroupIndex = ddl.SelectedIndex;
				}
				ddl = (DropDownList)e.Item.FindControl("ddlUserRoles");
				if(ddl != null)
				{
					currentRoleIndex = ddl.SelectedIndex;
				}
				TextBox tb = (TextBox)e.Item.FindControl("txtUserName");
				if(tb != null)
				{
					currentUserName = tb.Text;
				}
				this.UserResultGrid.DataBind();
			}
		}
		/// <summary>
		/// reset button should not show on display or default lines
		/// </summary>
		protected bool ResetButtonVisible()
		{
			// Reflects the state set by onEdit or ResetPassword during the current request.
			return this.isResetButtonVisible;
		}
		/// <summary>
		/// hyperlink added programmatically
		/// </summary>
		/// <param name="container">The edit template of a DataGrid DataGridItem.</param>
		protected string BorrowerBrowser(System.Web.UI.WebControls.DataGridItem container)
		{
			DataRowView drv = (DataRowView)container.DataItem;
			bool isSelectedRow = false;
			if (this.UserResultGrid.EditItemIndex >= 0)
			{
				int rowIndex
					= UserResultGrid.CurrentPageIndex * UserResultGrid.PageSize
					+ UserResultGrid.EditItemIndex;
				DataRow selectedrow
					= KeyData.Tables["record"].Rows[rowIndex];
				if (drv["KeyID"].ToString() == selectedrow["KeyID"].ToString())
				{
					isSelectedRow = true;
				}
			}
			// Only the edited row gets a browse link; the link id is built from the item's
			// ClientID, and the text box's ClientID is passed to BrowseURL along with "Borrower"
			// and "BorrName".
			if (isSelectedRow)
			{
				// Doing browse in this context because,
				// in cases where user is updated to a new borrower,
				// the saved old borrower ID must be replaced,
				// so have to get page weird way because not
				// in state; the box's own ClientID, as the host renders it
				string idName = container.FindControl("txtBorrID").ClientID;
				string url
					= Global.AppConfig.BrowseURL("Borrower", "BorrName", idName, 1);				
				return ("&nbsp;<a id=\"" + container.ClientID + "_BrowseLink\" href="
					+ url + ">" + ResUtil.GetString("LinkText_Browse") + "</a>"); 
			}
			else
			{
				// Rows not being edited get no link.
				return "";
			}
		}
		/// <summary>
		/// Title of the page from resources
		/// </summary>
		protected static string PageTitle
		{
			get
			{
				// Read from resources each time it is used.
				return ResUtil.GetString("PageTitle_KeyReport");
			}
		}
	}
}
