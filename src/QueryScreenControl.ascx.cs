/*
 * Builds a configurable search form inside an ASP.NET user control and turns a submitted search
 * into a redirect to a report page. The host calls setQueryData first to record the screen name,
 * textbase and brief report. Page_Load reads those fields to fetch the field definitions from
 * QueryConfig and emits rows of numbered QI, QF and QB inputs. All rows draw on one shared box
 * counter, and a query saved in session can refill the boxes on a first request. Loan screens add
 * check boxes whose client scripts receive box numbers. Submit_Click stores the posted query under
 * the same session key, picks a report and destination page and redirects, while the screen
 * drop-down redirects to another configured screen.
 */
namespace Evdanix.Genie
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Net;
    using System.Drawing;
    using System.Text;
    using System.IO;
    using System.Web;
    using System.Web.Caching;
    using System.Web.SessionState;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Xml;	
	using Evdanix.Genie.Utilities;
    using Evdanix.Genie.Components;
	using System.Collections.Generic;

	/// <summary>
	/// Code-behind for the query screen; the fields below are written by setQueryData and by the
	/// row builders and read later in the same request, so the order of those calls decides what
	/// each method sees.
	/// </summary>
	public class QueryScreenControl : System.Web.UI.UserControl
	{
        /// <summary>
        /// Public pixel width, 712, the same number that setQueryData assigns to
        /// lblPageHeader.Width on OPAC screens.
        /// </summary>
        public int intTableHeaderWidth = 712;

        #region Protected Members
        /// <summary>
        /// Container that Page_Load fills with the generated table, the optional SS hidden row and
        /// a trailing line break.
        /// </summary>
        protected System.Web.UI.WebControls.Panel pnlQueryBoxes;
		/// <summary>
		/// Set by setQueryData from the screen's Title attribute, falling back to the textbase
		/// name, and trimmed.
		/// </summary>
		public string strPageTitle;		
		/// <summary>
		/// The three loan check boxes stay null until retCheckBoxCell builds them, which happens
		/// only on the loans textbase for a matching chkID, so every use is guarded by a null
		/// check.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox PermanentLoanCheckBox;
		protected System.Web.UI.WebControls.CheckBox OverdueLoanCheckBox;
		protected System.Web.UI.WebControls.CheckBox ActiveLoanCheckBox;
        /// <summary>
        /// Reassigned for every visible field row, so after Page_Load it refers only to the last
        /// text box built.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlInputText inputQueryBox;
        /// <summary>
        /// Like inputQueryBox, holds only the most recently built QF hidden input.
        /// </summary>
        private System.Web.UI.HtmlControls.HtmlInputHidden inputQueryField;
		
		/// <summary>
		/// Created only by retQueryFilterBox; Submit_Click reads its SelectedValue only while
		/// bApplyQueryFilters is still true, which is the only case in which the filter row was
		/// built.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList IndexList;
		/// <summary>
		/// Turned on by setQueryData for the catalog textbase from the application config, and
		/// turned off again in Page_Load when a query constraint exists.
		/// </summary>
		protected bool bApplyQueryFilters = false;
            /// <summary>
            /// Holds the most recently built boolean drop-down; each visible row that needs one
            /// replaces it.
            /// </summary>
            private System.Web.UI.WebControls.DropDownList ddlSelect;
		/// <summary>
		/// Heading text from the screen's Heading attribute; setQueryData prefixes the application
		/// heading to it before showing it in lblPageHeader.
		/// </summary>
		private String strPageHeader;

		/// <summary>
		/// Empty until a due-date box is built; the number is pasted directly into the onclick
		/// scripts of the loan check boxes.
		/// </summary>
		private String strLoanDateDueFieldValue = ""; //Used to store the boxnumber for loandatedue for handling the ActiveCheckBox
		/// <summary>
		/// Empty until a return-date box is built; used the same way as the due-date number.
		/// </summary>
		private String strLoanDateReturnedFieldValue = ""; //Used to store the boxnumber for loandatereturned for handling the ActiveCheckBox
		/// <summary>
		/// Box number of the hidden inputs that retCheckBoxCell builds next to the permanent-loan
		/// check box; used only in its PermanentToggle call.
		/// </summary>
		private String strPermID;

		private string currentQueryScreenName; // store the queryscreen we are using
		private string currentTextbaseName; // store the textbase we are using
		/// <summary>
		/// Report name passed to setQueryData; Submit_Click falls back to it when the report list
		/// yields no row.
		/// </summary>
		private string currentBriefReportName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden TN;
        protected System.Web.UI.HtmlControls.HtmlInputHidden RF;
        protected System.Web.UI.HtmlControls.HtmlInputHidden DF;
        protected System.Web.UI.WebControls.Label lblSearchPanelHeader;
        protected System.Web.UI.WebControls.Image imgCorpLogo;
        protected System.Web.UI.WebControls.Image imgOpac;
        protected System.Web.UI.WebControls.Label lblPageHeader;
        protected System.Web.UI.WebControls.Panel pnlCartLink;
        /// <summary>
        /// Screen chooser filled by SetupScreenOptions; each item's value is its row index in the
        /// query-screen table.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlScreenOptions;
        /// <summary>
        /// Shown or hidden by SetupTipInfo from the screen's tip settings.
        /// </summary>
        protected System.Web.UI.WebControls.Panel TipPanel;
        protected System.Web.UI.HtmlControls.HtmlTable TipTable;
        protected System.Web.UI.HtmlControls.HtmlTableCell TipTitle;
        protected System.Web.UI.HtmlControls.HtmlTableCell HelpLink;
        protected System.Web.UI.HtmlControls.HtmlTableCell TipContent;
        /// <summary>
        /// Lower-cased Type request parameter, or "" when absent; Submit_Click can fill in an OPAC
        /// type when it is still empty.
        /// </summary>
        protected string type;
        /// <summary>
        /// Lower-cased Use request parameter, or "" when absent; "private" turns on the
        /// remembered-patron behaviour in GetFieldText and Submit_Click.
        /// </summary>
        protected string use;
        /// <summary>
        /// Raw RestoreQuery parameter; any non-empty value asks Page_Load to refill the form from
        /// the session query.
        /// </summary>
        protected string restoreQuery;
        /// <summary>
        /// Parameters parsed from the saved query string, keyed by posted input names such as "QI0"
        /// or "QB0"; set only on a first request that restores a query.
        /// </summary>
        protected Hashtable prevQuery;
        /// <summary>
        /// True only when a restored query produced at least one parameter; retQueryBoxRow then
        /// prefers restored values over defaults.
        /// </summary>
        protected bool bHavePrevQuery;
        #endregion

        #region Private Members
        #region Page Load
        /// <summary>
        /// Rebuilds the whole form on every request, including postbacks, because the rows are
        /// dynamic controls and the submit button's Click only reaches Submit_Click if it exists
        /// again. It reads the fields that setQueryData set, so that call must happen before this
        /// Load handler runs.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
		{
            // Request.Params also looks at form, cookie and server variables, not only the query
            // string.
            type = Request.Params["Type"];
            if (type == null)
            {
                type = "";
            }
            else type = type.ToLower();

            use = Request.Params["Use"];
            if (use == null)
            {
                use = "";
            }
            else use = use.ToLower();

            // The session query is only cleared or read on the first request; postbacks keep
            // whatever Submit_Click or an earlier page stored.
            if (!IsPostBack)
            {
                restoreQuery = Request.Params["RestoreQuery"];
                // The key comes from currentTextbaseName, so it matches the key Submit_Click
                // writes to for the same textbase, which is how a later RestoreQuery request finds
                // the query.
                string sessionKey = Utils.GetQuerySessionID(currentTextbaseName);
                // ClearQuery is compared after lower-casing, so "True" or "TRUE" also forces a
                // clear even when RestoreQuery is present.
                bool bClear = QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "ClearQuery", "false").ToLower() == "true";
                if(bClear || String.IsNullOrEmpty(restoreQuery))
                {
                    // Storing "" rather than removing the key means a later restore parses an
                    // empty query and bHavePrevQuery stays false.
                    Session[sessionKey] = "";
                }
                else
                {
                    // Example: a stored "QI0=abc&QB0=OR" would yield keys QI0 and QB0 in
                    // prevQuery, assuming Utils.GetSearchParams splits it into name-value pairs.
                    string oldquery = (string)Session[sessionKey];
                    prevQuery = Utils.GetSearchParams(oldquery);
                    bHavePrevQuery = prevQuery.Count > 0;
                }
            }
			// iCount is the single box counter for the form: field rows, the button row, check
			// boxes, hidden date fields, the constraint and the filter box all take numbers from
			// it, keeping each QIn, QFn and QBn name unique.
			Table table = new Table();
			int iCount = 0;
			// Counts visible check boxes; the first two go into rowCkBx1 and the rest into
			// rowCkBx2.
			int iCkBx = 0;
			// Record whether the configuration declared the due-date and return-date fields, so
			// hidden substitutes are added only when it did not.
			bool findDate = false;
			bool findReturn = false;			

			TableRow rowCheckboxes = new TableRow();
			TableCell cellTC2 = new TableCell();
			TableRow buttonsRow = new TableRow();
			TableCell cellCheckboxes = new TableCell();
			TableRow bottomTableRow = new TableRow();							
			// Two empty cells come first, so the check-box cell appended later becomes the third
			// cell of this row.
			bottomTableRow.Cells.Add(new TableCell());
			bottomTableRow.Cells.Add(new TableCell());
			// Nested table that holds the one or two check-box rows.
			Table caneTable = new Table();
			rowCheckboxes.Cells.Add(cellTC2);
			// The first table row carries only an empty cell.
			table.Rows.Add(rowCheckboxes);
			TableRow rowCkBx1 = new TableRow();
			TableRow rowCkBx2 = new TableRow();
			try
			{
                // An unknown screen only writes an error message to the response; the build
                // continues with whatever GetFields returns.
                if (!QueryConfig.Instance.IsQueryScreenExist(currentQueryScreenName))
                {
                    string msg = ResUtil.GetString("ConfigError_QSNotFound", currentQueryScreenName, QueryConfig.Instance.QueryConfigFile);
                    Response.Write(Utils.FormatErrorDisplay(msg));
                }

                // Unlike ClearQuery, this attribute is not lower-cased, so only the exact text
                // "true" enables the alternate syntax.
                bool bAltSyntax = QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "AlternateSyntax", "false") == "true";

				System.Xml.XmlNodeList fieldList = QueryConfig.Instance.GetFields(currentQueryScreenName);
				foreach (System.Xml.XmlNode node in fieldList)
				{
					QueryField qryField = new QueryField(node);
					// The field type is matched case-insensitively; entries of any other type are
					// ignored and take no box number.
					switch(qryField.Type.ToLower())
					{
						case "queryfield":
							// Entries with a blank FieldList are skipped entirely and take no box
							// number.
							if (qryField.FieldList.Trim() != "")
							{
								// Due and return date fields are matched case-insensitively after
								// trimming.
								if (qryField.FieldList.ToLower().Trim() == "loandatedue")
								{
									findDate=true;
								}
								if (qryField.FieldList.ToLower().Trim() == "loandatereturned")
								{
									findReturn = true;
								}
								// Hidden fields get no label row but still get a row of hidden
								// inputs under the same box number.
								if (!qryField.IsHidden)
									table.Controls.Add(retLabelRow(qryField, iCount));                                
								// The label row and the input row share boxNum, which ties the
								// label's AssociatedControlID to the text box.
								table.Controls.Add(retQueryBoxRow(qryField, iCount, bAltSyntax));
								// Example: three query fields take boxes 0, 1 and 2, so the next
								// entry gets box 3.
								iCount++;
							}
							break;
						// Only the last buttonrow entry is kept; each one still consumes a box
						// number even though it posts no QI, QF or QB input.
						case "buttonrow":
							buttonsRow = retButtonsRow(qryField);
							iCount++;
							break;
						case "checkbox":
							//only allow checkboxes on loans textbase page
							if (currentTextbaseName.ToLower()=="loans")
							{
								// iCkBx only grows for shown check boxes, so check boxes with
								// ShowCheckBox false never push later ones into the second row.
								if (iCkBx < 2)
								{
									rowCkBx1.Cells.Add(retCheckBoxCell(qryField, iCount));
								}
								else
								{
									rowCkBx2.Cells.Add(retCheckBoxCell(qryField, iCount));
								}
								if (qryField.ShowCheckBox)
								{
									iCkBx++;							
								}
								// These four adds are repeated for every loans check-box entry,
								// always with the same table, rows and cell objects.
								caneTable.Controls.Add(rowCkBx1);
								caneTable.Controls.Add(rowCkBx2);	
								cellCheckboxes.Controls.Add(caneTable);
								bottomTableRow.Cells.Add(cellCheckboxes);
								iCount++;
							}
							break;
					}
				}
				// Hidden date fields are only considered when the screen defines at least one
				// field.
				if (fieldList.Count >0)
				{
					if (currentTextbaseName.ToLower() == "loans")
					{
						// for loans page add hidden date field and hidden return date
						if (!findDate)
						{
							// The post-increment hands the current number to the hidden row and
							// then advances the counter, so the return-date row gets the next
							// number.
							table.Controls.Add(CreateHiddenDueDateField(iCount++));
						}
						if (!findReturn)
						{
							table.Controls.Add(CreateHiddenReturnDateField(iCount++));
						}
					}
				} 
				// The scripts are attached after the loop because the box numbers they carry are
				// only known once every row has been built.
				if (currentTextbaseName.ToLower() == "loans")
				{
					// add checkboxes to query box if on loan page
					if (ActiveLoanCheckBox != null)
					{
						// Example: with the due date in box 2 and the return date in box 3 the
						// attribute becomes "ActiveToggle(2,3)".
						string strActiveAttribute = "ActiveToggle("+strLoanDateDueFieldValue+","+strLoanDateReturnedFieldValue+")";
						ActiveLoanCheckBox.Attributes.Add("onclick",strActiveAttribute);
					}
					if (PermanentLoanCheckBox != null)
					{
						string strPermAttribute = "PermanentToggle("+strLoanDateDueFieldValue+","+strPermID+")";
						PermanentLoanCheckBox.Attributes.Add("onclick",strPermAttribute);
					}
					if (OverdueLoanCheckBox != null)
					{
						string strOverdueAttribute = "OverdueToggle("+strLoanDateDueFieldValue+","+strLoanDateReturnedFieldValue+")";
						OverdueLoanCheckBox.Attributes.Add("onclick",strOverdueAttribute);
					}
				}
				// add bottom two rows to table
				table.Controls.Add(bottomTableRow);
				
				// if query constraint then use it for query definition and filters may not apply
				String[] constraintParts = Keys.GetQueryConstraint(currentTextbaseName);
				// The constraint and the filter box both use the current iCount without advancing
				// it, which is possible because at most one of the two is added.
				if (constraintParts != null)
				{
					table.Controls.Add(retQueryConstraint(iCount, constraintParts));
					// Turning filters off here also stops Submit_Click from writing the location
					// cookie.
					bApplyQueryFilters = false;
				}
				else
				{
					// bApplyQueryFilters can only be true here for the catalog textbase, as
					// setQueryData sets it for no other.
					if (bApplyQueryFilters)
					{
						table.Controls.Add(retQueryFilterBox(iCount));
					}
				}
				// If no buttonrow entry exists, the empty row created at the start is added
				// instead and no submit button appears.
				table.Controls.Add(buttonsRow);
				pnlQueryBoxes.Controls.Add(table);
                //Add Hidden Field
                if (bAltSyntax)
                {
                    // The SS hidden input is posted only for screens with the alternate syntax;
                    // other screens send no SS value from the form.
                    pnlQueryBoxes.Controls.Add(createHiddenParamValue("SS", "1"));
                }
                pnlQueryBoxes.Controls.Add( new LiteralControl("<br />") );

                // Runs inside the try, so an exception earlier in the build also skips the screen
                // chooser setup.
                SetupScreenOptions();
			}
			catch(Exception exc)
			{
                // Errors are logged and traced but not shown, so the page renders with whatever
                // rows were added before the failure.
                Utils.LogErrors(exc);
				Trace.Warn(exc.Message);
			}
            // Tips are set up even after a build failure because this call sits outside the try.
            SetupTipInfo();
        }
		#endregion

        #region Form Building Methods
        /// <summary>
        /// Builds one field row of three cells: the boolean control, an empty cell, and the text
        /// box with its QF hidden input and optional browse button. Hidden fields are handed to
        /// createHiddenQueryField instead. Side effect: it records the box numbers of the loan date
        /// fields for the check-box scripts in Page_Load.
        /// </summary>
        private TableRow retQueryBoxRow(QueryField qryField, int boxNum, bool bUseAltSyntax)
		{
			// These checks run for hidden fields too, so a hidden due-date field still supplies
			// its box number.
			if (qryField.FieldList.ToLower().Trim() == "loandatedue")
			{
				//Set string to boxNum for loandatedue box for when we use the ActiveCheckBox to clear the field.
				strLoanDateDueFieldValue = boxNum.ToString();
			}
			if (qryField.FieldList.ToLower().Trim() == "loandatereturned")
			{
				//Set string to boxNum for loandatereturned box for when we use the ActiveCheckBox to clear the field.
				strLoanDateReturnedFieldValue = boxNum.ToString();
			}
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell booleanCell = new TableCell();
			TableCell TC1 = new TableCell();
			TableCell TC2 = new TableCell();

			// Example: box 3 produces the names QI3, QF3 and QB3, which the posted query and
			// FindBoxNumber rely on.
			String qiName = "QI" + boxNum;
						
			if (!qryField.IsHidden)
			{
				// Query Input Box
				inputQueryBox = new System.Web.UI.HtmlControls.HtmlInputText();
				inputQueryBox.Size = 45;
				inputQueryBox.ID = qiName;

				inputQueryBox.Name = qiName;

                string value = "";
                // A restored query takes priority; when it exists but has no entry for this box,
                // the box stays empty and neither DefaultValue nor GetFieldText is used.
                if (bHavePrevQuery)
                {
                    if (prevQuery.ContainsKey(qiName))
                    {
                        value = (string)prevQuery[qiName];
                        // An empty restored value leaves the text box with no Value set.
                        if (value != "")
                        {
                            value = HttpUtility.UrlDecode(value);
                            value = value.Replace(Convert.ToChar(65533), Convert.ToChar(160));  //replacement character restored to a non-breaking space

                            inputQueryBox.Value = value;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(qryField.DefaultValue))
                {
                    // DefaultValue from the configuration beats the computed text of GetFieldText.
                    inputQueryBox.Value = qryField.DefaultValue;
                }
                else
                {
                    // GetFieldText can also change RF and DF and write the session, depending on
                    // the Type parameter.
                    inputQueryBox.Value = GetFieldText(qryField.FieldList);
                }
				
				// The field's CSS class goes on as a plain HTML class attribute of the input.
				inputQueryBox.Attributes.Add("class", qryField.CssClass);

				// Query Input Field
				String qfName = "QF" + boxNum;
				
				inputQueryField = new System.Web.UI.HtmlControls.HtmlInputHidden();
				// The posted QF value is the field list after Utils.SubstFields for the current
				// textbase, not the raw configured text.
				inputQueryField.Value = Utils.SubstFields(currentTextbaseName, qryField.FieldList);
				inputQueryField.ID = qfName;
				inputQueryField.Name = qfName;
				TC2.Controls.Add(inputQueryField);
				

				String qbName = "QB" + boxNum;
				// When the boolean is fixed by the settings, it is posted as a hidden QB value and
				// no dropdown is made.
				if (!qryField.ShowBoolean && qryField.BooleanValue != "" )
				{
					System.Web.UI.HtmlControls.HtmlInputHidden inputBooleanField = new System.Web.UI.HtmlControls.HtmlInputHidden();
					inputBooleanField.ID = qbName;
					inputBooleanField.Value = qryField.BooleanValue;
					booleanCell.Controls.Add(inputBooleanField);
				}
				else if (qryField.FieldList.Trim() == "LoanDateDue" && !qryField.ShowBoolean)
				{
					System.Web.UI.HtmlControls.HtmlInputHidden inputBooleanField = new System.Web.UI.HtmlControls.HtmlInputHidden();
					inputBooleanField.ID = qbName;
					inputBooleanField.Value = "AND";
					booleanCell.Controls.Add(inputBooleanField);
				}
				else
				{					
                    // Query Drop Down List
                    ddlSelect = new System.Web.UI.WebControls.DropDownList();
                    // The three labels come from the screen's attributes, while the values are
                    // then fixed to AND, OR and NOT, so the posted value does not depend on
                    // translated labels.
                    ddlSelect.Items.Add(QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "BooleanAnd", "AND"));
                    ddlSelect.Items.Add(QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "BooleanOr", "OR"));
                    ddlSelect.Items.Add(QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "BooleanNot", "NOT"));
                    ddlSelect.ID = qbName;
                    ddlSelect.Items[0].Value = "AND";
                    ddlSelect.Items[1].Value = "OR";
                    ddlSelect.Items[2].Value = "NOT"; 

					// The title attribute names the field for tooltips and screen readers.
					ddlSelect.Attributes.Add("title", "Select Boolean command for " + qryField.Display);    
					try
					{
                        // Setting SelectedValue to a value that is not AND, OR or NOT throws; the
                        // catch then keeps the first item, AND, selected.
                        if (bHavePrevQuery)
                        {
                            if (prevQuery.ContainsKey(qbName))
                            {
                                value = (string)prevQuery[qbName];
                            }
                            // When prevQuery lacks this QB key, value still holds whatever the
                            // text-box step left in it.
                            ddlSelect.SelectedValue = value;
                        }                        
                        else if (qryField.BooleanValue != "")
						{
                            // Upper-casing lets a configured "or" match the "OR" item value.
                            ddlSelect.SelectedValue = qryField.BooleanValue.ToUpper();
						}
					}
					catch (Exception be)
					{
						Trace.Write(be.Message);
					}
					// The return-date boolean is always visible, whatever ShowBoolean says; every
					// other field follows ShowBoolean.
					if (qryField.FieldList.Trim() != "LoanDateReturned")
					{
						ddlSelect.Visible = qryField.ShowBoolean;
					}
					else
					{
						ddlSelect.Visible = true;
					}
					booleanCell.Controls.Add(ddlSelect);


					// Type is read straight from the query string here; index 2 is the NOT item,
					// so renewal searches on the return date start with NOT selected.
					if (Request.QueryString["Type"] != null && Request.QueryString["Type"].ToLower()  == "renew" && qryField.FieldList.ToLower().Trim() == "loandatereturned")
					{
						// if renew then hide the booleans and date returned textbox
						ddlSelect.SelectedIndex = 2;
					}            
				}

				TC2.Controls.Add(inputQueryBox);

				// Browse buttons only appear for queryfield rows whose settings ask for them.
				if (qryField.ShowBrowse && qryField.Type.ToLower() == "queryfield") // browse buttons only appear on queryfield rows
				{
					LiteralControl space = new LiteralControl("&nbsp;&nbsp;");
					HtmlInputButton browseButton = new HtmlInputButton("button");
					// The button text comes from the screen's BrowseButtonText attribute, falling
					// back to the resource string for Browse.
					browseButton.Value = QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "BrowseButtonText", ResUtil.GetString("ButtonText_Browse"));

                    browseButton.Attributes.Add("class", "index_button");
                    // The onclick opens a browse window through the client function NewWindow; the
                    // URL carries the textbase, first field, full field list, labels, box number
                    // and syntax flag, and relies on the client variables myRootDirectory and
                    // OpenerName existing on the page.
                    browseButton.Attributes.Add("onclick", "NewWindow('/EvdanixBrowse/Index_browse.aspx?TN=" + currentTextbaseName +
                        "&XC=" + Evdanix.Genie.Utilities.Keys.WppDll() +
                        "&QF=" + Utils.SubstFields(currentTextbaseName, qryField.GetFirstField()) +
                        "&QFS=" + Utils.SubstFields(currentTextbaseName, qryField.FieldList) +
                        "&QDS=" + Utils.SubstLabels(currentTextbaseName, qryField.FieldList) +
                        "&QI=" + boxNum +
                        "&SS=" + (bUseAltSyntax ? "1" : "0") +
                        "&MF=" + Evdanix.Genie.Utilities.ResUtil.GetCultureMsgFile(true) + Evdanix.Genie.Utilities.ResUtil.GetCultureParamBrowse() + 
                        "&QIP=QueryScreenControl1_&IdxType=1&Root='+myRootDirectory+'&Opener='+OpenerName,'','500','300','center','front')"); 

					browseButton.Attributes.Add("title", "Browse options for " + qryField.Display);  
					TC2.Controls.Add(space);
					TC2.Controls.Add(browseButton);
				}

				// Cell order is boolean, empty, input, which is the reverse of the first two cells
				// in retLabelRow.
				qryRow.Cells.Add(booleanCell);
				qryRow.Cells.Add(TC1);
				qryRow.Cells.Add(TC2);
			}
			else
			{
				// if hidden insert hidden fields instead of text boxes
				qryRow = createHiddenQueryField(qryField, boxNum);
			}
			
			return qryRow;
		}

		/// <summary>
		/// Builds a single-cell row of three hidden inputs for a field marked hidden. The boolean
		/// is the configured BooleanValue or AND, and the value is the DefaultValue or "". Restored
		/// queries are not applied here, so a hidden field always posts its configured value.
		/// </summary>
		private TableRow createHiddenQueryField(QueryField hqField, int i)
		{
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell TC2 = new TableCell();

			// Hidden Input Box
			HtmlInputHidden inputQueryBox = new HtmlInputHidden();

			// Query Input Field
			String qfName = "QF" + i;
			HtmlInputHidden inputQueryField = new HtmlInputHidden();
			inputQueryField.ID = qfName;
			inputQueryField.Name = qfName;
			inputQueryField.Value = Utils.SubstFields(currentTextbaseName, hqField.FieldList);

			String qbName = "QB" + i;
			HtmlInputHidden inputBooleanField = new HtmlInputHidden();
			inputBooleanField.ID = qbName;
			inputBooleanField.Name = qbName;
			if (hqField.BooleanValue != "" )
			{
				inputBooleanField.Value = hqField.BooleanValue;
			}
			else
			{
				inputBooleanField.Value = "AND";
			}

			String hName = "QI" + i;
			inputQueryBox.ID = hName;
			inputQueryBox.Name = hName;

            if (!String.IsNullOrEmpty(hqField.DefaultValue))
            {
                inputQueryBox.Value = hqField.DefaultValue;
            }
            else
            {
                inputQueryBox.Value = "";                
            }

			TC2.Controls.Add(inputBooleanField);
			TC2.Controls.Add(inputQueryBox);
			TC2.Controls.Add(inputQueryField);
			qryRow.Cells.Add(TC2);
			return qryRow;
		}

		/// <summary>
		/// Builds a single-cell row with one hidden input whose ID and Name are both paramName;
		/// Page_Load uses it for SS = "1".
		/// </summary>
		private TableRow createHiddenParamValue(string paramName, string paramValue)
		{
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell TC2 = new TableCell();

			// Hidden Input Box
			HtmlInputHidden inputQueryBox = new HtmlInputHidden();
			inputQueryBox.ID = paramName;
			inputQueryBox.Name = paramName;
			inputQueryBox.Value = paramValue;

			TC2.Controls.Add(inputQueryBox);
			qryRow.Cells.Add(TC2);
			return qryRow;
		}

		/// <summary>
		/// Builds the label row for a visible field, with an optional calendar button. It runs
		/// before retQueryBoxRow for the same field, so a label looked up here and stored back into
		/// qryField.Display also feeds the title texts built there.
		/// </summary>
		private TableRow retLabelRow(QueryField qryField, int boxNum)
		{
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell booleanCell = new TableCell();
			TableCell TC1 = new TableCell();
			TableCell TC2 = new TableCell();

            // Only an empty Display triggers the lookup; the first field of the list is used both
            // as the field name and as the fallback label.
            if (qryField.Display == "")
			{
                qryField.Display = GetFieldLabel(currentTextbaseName.Trim(), qryField.GetFirstField(), qryField.GetFirstField());
			}

			Label Label1 = new Label();
			Label1.Text = qryField.Display;
			Label1.CssClass = qryField.LblCssClass;

			String lblName = "lbl_QI" + boxNum;

			Label1.ID = lblName;
			// AssociatedControlID points at the text box that retQueryBoxRow creates with the same
			// box number in the same naming container.
			Label1.AssociatedControlID = "QI" + boxNum;
			TC2.Controls.Add(Label1);

			//Calendar Button	
			if (qryField.ShowCalendar && qryField.Type.ToLower() == "queryfield") // calendar buttons only appear on queryfield rows
			{
				LiteralControl space = new LiteralControl("&nbsp;&nbsp;");
				HtmlImage calendarButton = new HtmlImage();
				calendarButton.Src = "../images/btn_calendar.gif";
				calendarButton.Alt="Calendar lookup for " + qryField.Display;
				// The popup receives this control's ID joined to the box name; for a control with
				// ID "QueryScreenControl1" and box 4 that is "QueryScreenControl1_QI4".
				calendarButton.Attributes.Add("onclick","NewWindow('calendar_popup.aspx?&QI=" + this.ID + "_QI" + boxNum + "&Target=Query','','400','520','center','front')");
				TC2.Controls.Add(space);
				TC2.Controls.Add(calendarButton);
			}
			// Cell order is empty, boolean, label, so the label lands in the third column like the
			// text box in retQueryBoxRow.
			qryRow.Cells.Add(TC1);
			qryRow.Cells.Add(booleanCell);
			qryRow.Cells.Add(TC2);
			return qryRow;
		}

        /// <summary>
        /// Looks up the display label for a field. A name with a dot is split at the first dot: the
        /// part after it picks a secondary textbase and the part before it is the field name.
        /// Example: "A.B" looks up field "A" in Utils.GetSecondaryTextbaseName("B"). In that branch
        /// DefaultValue is not passed on.
        /// </summary>
        protected static string GetFieldLabel(string currentTextbaseName, string FieldName, string DefaultValue)
        {
            var labelSource = currentTextbaseName;
            int pos = FieldName.IndexOf(".");
            if(pos != -1)
            {
                labelSource = Utils.GetSecondaryTextbaseName(FieldName.Substring(pos + 1));
                FieldName = FieldName.Substring(0, pos);
                return GenieFieldMaps.Instance.AltLabel(labelSource, FieldName);
            }
            else
            {
                return GenieFieldMaps.Instance.AltLabel(currentTextbaseName, FieldName, DefaultValue);
            }

        }

        /// <summary>
        /// Computes the starting text of a visible box from the Type and Use parameters when there
        /// is no restored query and no default. Matching uses case-sensitive IndexOf on the field
        /// list, so any list containing the named field matches. It has side effects: the claim
        /// type also overwrites the RF and DF values, and routemanage stores the borrower name in
        /// session.
        /// </summary>
        protected string GetFieldText(string strFieldList)
        {
            string strText = "";
            string strType = Request.Params["Type"];
            if (strType != null)
            {
                switch (strType.ToLower())
                {
                    // For claim, route and renew the matching box starts with "=*"; other boxes
                    // stay empty.
                    case "claim":
                        if (strFieldList.IndexOf("SerDatesMissing") >= 0)
                        {
                            strText = "=*";
                        }
                        RF.Value = "GenieClaimBrief";
                        DF.Value = "GenieClaimFull";
                        break;
                    case "route":
                        if (strFieldList.IndexOf("SerDateToRoute") >= 0)
                        {
                            strText = "=*";
                        }
                        break;
                    case "renew":
                        if (strFieldList.IndexOf("LoanDateReturned") >= 0)
                        {
                            strText = "=*";
                        }
                        break;
                    case "routemanage":
                        if (strFieldList.IndexOf("SerRouteList") >= 0)
                        {
                            // For routemanage the borrower named by BorrID is looked up, and the
                            // method returns at once, skipping the private-use step below.
                            string borrowerId = Request.Params["BorrID"];
                            if (!String.IsNullOrEmpty(borrowerId))
                            {
                                BorrowerTextbase borrowers = new BorrowerTextbase();
                                string borrowerName = borrowers.GetNameByID(borrowerId);
                                if (!String.IsNullOrEmpty(borrowerName))
                                {
                                    Session["BorrowerName"] = borrowerName;
                                    // Quotes and ampersands become spaces before quoting; example:
                                    // a name "A'B & C" returns "='A B   C'".
                                    return "='" + borrowerName.Replace("'", " ").Replace("&", " ") + "'";
                                }
                            }
                        }
                        break;
                }
            }

            // fill in the remembered patron for a private login
            if (use == "private")
            {
                // For a private login the remembered value from the RememberMeQuery cookie
                // replaces any text the Type switch produced, for name or number boxes.
                if (strFieldList.IndexOf("BorrName") >= 0 || strFieldList.IndexOf("BorrNumber") >= 0)
                {
                    strText = Utils.GetCookie("RememberMeQuery", true);
                }
            }
            return strText;
        }

		/// <summary>
		/// Builds the location filter row. Its drop-down takes ID QI+i and sits next to a QF hidden
		/// input for CatLocation, so it posts like any other query box. The choices come from an
		/// HTTP request for the validation list, read as XML into a DataSet.
		/// </summary>
		private TableRow retQueryFilterBox(int i)
		{
			TableRow TR = new TableRow();
			TableCell TC1 = new TableCell();
			TableCell TC2 = new TableCell();
            TableCell TC3 = new TableCell();
            IndexList = new DropDownList();
            IndexList.ID = "QI" + i;

            HtmlInputHidden inputQueryField = new HtmlInputHidden();
            inputQueryField.ID = "QF" + i;
            inputQueryField.Value = Utils.SubstFields(currentTextbaseName, "CatLocation");
            inputQueryField.Name = "QF" + i;

			// The URL is assembled from the host URL, the Keys.WppDll() value, the textbase, the
			// substituted CatLocation field and the culture message file.
			string sUrl = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll() + "?&TN=" + currentTextbaseName + "&AC=VALIDATION_LISTS&FN=" + Utils.SubstFields(currentTextbaseName, "CatLocation") + "&XM=1&MF=" + Evdanix.Genie.Utilities.ResUtil.GetCultureMsgFile(true);	
			try
			{
				HttpWebRequest httpRequest = (HttpWebRequest)System.Net.WebRequest.Create(sUrl); 
				httpRequest.Credentials = Keys.GetCredentials();
				HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
				DataSet ds = new DataSet();
				ds.ReadXml(httpResponse.GetResponseStream());
				httpResponse.Close();
				// Two XML shapes are accepted: an Entry table with an Entry_Text column, or an
				// Entries table with an Entry column; if neither table is present the list stays
				// empty.
				if (ds.Tables["Entry"]!=null)
				{
					// new Validation Entry format
					IndexList.DataMember="Entry";
					IndexList.DataTextField="Entry_Text";
					IndexList.DataSource = ds; 
					IndexList.DataBind();
					IndexList.SelectedIndex = 0;
					// have datalist of values so add double quotes around values for value web request
					for (int k = 0; k < IndexList.Items.Count; k++)
					{
						// Example: a location Main gets the value "\"Main\"" while its text stays
						// Main.
						IndexList.Items[k].Value = "\"" + IndexList.Items[k].Value + "\"";
					}
				}
				else
					if (ds.Tables["Entries"]!=null)
				{
					// old validation lists Entries format
					IndexList.DataMember="Entries";
					IndexList.DataTextField="Entry";
					IndexList.DataSource = ds; 
					IndexList.DataBind();
					IndexList.SelectedIndex = 0;
					// have datalist of values so add double quotes around values for value web request
					for (int k = 0; k < IndexList.Items.Count; k++)
						IndexList.Items[k].Value = "\"" + IndexList.Items[k].Value + "\"";				
				}		
			}
			catch (Exception e)
			{
                Utils.LogErrors(e);
                Trace.Write("HttpWebRequest failed: " + e.Message);
			}			
			// The all-locations item is always appended last with an empty value.
			IndexList.Items.Add(ResUtil.GetString("LabelText_AllLocations"));
			IndexList.Items[IndexList.Items.Count-1].Value = "";			
			// The location cookie is applied only on the first request; on postback the posted
			// selection stands.
			if (!Page.IsPostBack)
			{
				try
				{
					// A cookie value that matches no item makes the setter throw, and the catch
					// selects the first item.
					IndexList.SelectedValue = Utils.GetUserLocationCookie("QueryFilterLocation");
				}
				catch
				{
					IndexList.SelectedIndex = 0;
				}
			}
            IndexList.Attributes.Add("title", ResUtil.GetString("ButtonText_Select") + " " + GenieFieldMaps.Instance.AltLabel(CatalogTextbase.TextbaseName, "CatLocation", "Location"));
			TC3.Controls.Add(IndexList);
            TC3.Controls.Add(inputQueryField);
            // TC1 is nested inside TC2 instead of being added to the row, so the row has two
            // cells, the second holding the list.
            TC2.Controls.Add(TC1);

			TR.Controls.Add(TC2);
			TR.Controls.Add(TC3);

			return TR;
		}

		/// <summary>
		/// Builds the button row: a server submit button wired to Submit_Click and an optional
		/// client-side reset button. Because the row is rebuilt on every Load, the Click handler is
		/// attached again on each postback.
		/// </summary>
		private TableRow retButtonsRow(QueryField qryField)
		{
			TableRow TR = new TableRow();
			TableCell TC1 = new TableCell();
			TableCell TC2 = new TableCell();
			TableCell TC3 = new TableCell();

			Button submitButton = new Button();
			LiteralControl space = new LiteralControl("&nbsp;");
			HtmlInputButton resetButton = new HtmlInputButton();			

			submitButton.CssClass = qryField.CssClass;
			submitButton.Text = qryField.SubmitButton;
			submitButton.Click += new System.EventHandler(this.Submit_Click);
            // The client function dbtw_q_submit decides the return value; a false result cancels
            // the postback, so Submit_Click never runs.
            submitButton.Attributes.Add("onclick", "return dbtw_q_submit();");

			TC3.CssClass = "grey_button";	
		
			TC3.Controls.Add(submitButton);
			// The reset button is only added when a non-blank reset text is configured.
			if (qryField.ResetButton != null && qryField.ResetButton.Trim() != "")
			{
				resetButton.Value = qryField.ResetButton;
                resetButton.Attributes.Add("class", qryField.CssClass);
                // The reset button only runs the client function ClearScreen and posts nothing.
                resetButton.Attributes.Add("onclick", "return ClearScreen(this.Form);");
				TC3.Controls.Add(space);
				TC3.Controls.Add(resetButton);
			}

			TR.Controls.Add(TC1);
			TR.Controls.Add(TC2);
			TR.Controls.Add(TC3);
			TR.Height = 50;

			return TR;
		}


		/// <summary>
		/// Returns a cell holding one loan check box, picked by an exact, case-sensitive chkID of
		/// Active, Overdue or Permanent. Any other chkID, or ShowCheckBox false, yields an empty
		/// cell that still gets the CSS class. Creating a box also sets the matching field that
		/// Page_Load and Submit_Click read.
		/// </summary>
		private TableCell retCheckBoxCell(QueryField qryField, int i)
		{
			//Make New Cell for return 
			TableCell outerCell = new TableCell();

			// Check Box
			if (qryField.ShowCheckBox)
			{
				if (qryField.chkID == "Active")
				{
					ActiveLoanCheckBox = new CheckBox();
					ActiveLoanCheckBox.ID = "ActiveLoanCheckBox";
					ActiveLoanCheckBox.Text = qryField.Display;
					outerCell.Controls.Add(ActiveLoanCheckBox);
				}
				else
					if (qryField.chkID == "Overdue")
				{
					OverdueLoanCheckBox = new CheckBox();
					OverdueLoanCheckBox.ID = "OverdueLoanCheckBox";
					OverdueLoanCheckBox.Text = qryField.Display;
					outerCell.Controls.Add(OverdueLoanCheckBox);
				}
				else
					if (qryField.chkID == "Permanent")
				{
					PermanentLoanCheckBox = new CheckBox();
					PermanentLoanCheckBox.ID = "PermanentLoanCheckBox";
					PermanentLoanCheckBox.Text = qryField.Display;
					// The box number is recorded so Page_Load can pass it to PermanentToggle along
					// with the due-date box.
					strPermID = i.ToString();
					// Make Hidden Input Field
					HtmlInputHidden inputQueryBox = new HtmlInputHidden();
					inputQueryBox.ID = "QI" + i;

					HtmlInputHidden inputBooleanField = new HtmlInputHidden();
					inputBooleanField.Name = "QB" + i;
					inputBooleanField.ID =  "QB" + i;
					// The permanent check box posts its own QF and QB pair under box i, with the
					// boolean fixed to AND and the field LoanIfPermanent.
					inputBooleanField.Value="AND";

					HtmlInputHidden inputQueryField = new HtmlInputHidden();
					inputQueryField.Value=Utils.SubstFields(currentTextbaseName, "LoanIfPermanent");
					inputQueryField.ID = "QF" + i;
					inputQueryField.Name="QF" + i;
		
					outerCell.Controls.Add(inputBooleanField);
					outerCell.Controls.Add(inputQueryField);
					outerCell.Controls.Add(PermanentLoanCheckBox);
					outerCell.Controls.Add(inputQueryBox);
				}

			}
			outerCell.CssClass = qryField.CssClass;

			return outerCell;
		}	
				
		/// <summary>
		/// Builds hidden QB, QI and QF inputs for the due date when the screen has no due-date
		/// field. The boolean is AND and the value is empty. It also stores the box number so the
		/// check-box scripts in Page_Load can address this box. The QF value is the literal field
		/// name, without Utils.SubstFields.
		/// </summary>
		private TableRow CreateHiddenDueDateField(int i)
		{
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell TC2 = new TableCell();

			// Make Hidden Input Field
			HtmlInputHidden inputQueryBox = new HtmlInputHidden();
			HtmlInputHidden inputBooleanField = new HtmlInputHidden();
			HtmlInputHidden inputQueryField = new HtmlInputHidden();
			
			inputQueryField.ID = "QF" + i;
			inputQueryField.Value="LoanDateDue";
			inputQueryField.Name = "QF" + i;

			inputBooleanField.Name = "QB" + i;
			inputBooleanField.ID = "QB" + i;
			inputBooleanField.Value="AND";

			inputQueryBox.ID = "QI" + i;
			inputQueryBox.Name = "QI" + i;
			inputQueryBox.Value="";

			TC2.Controls.Add(inputBooleanField);
			TC2.Controls.Add(inputQueryBox);
			TC2.Controls.Add(inputQueryField);
			qryRow.Cells.Add(TC2);

			strLoanDateDueFieldValue = i.ToString();
			return qryRow;		
		}

		/// <summary>
		/// Builds hidden QB, QI and QF inputs for the return date when the screen has no
		/// return-date field, and records the box number for the check-box scripts. As with the due
		/// date, the boolean is AND, the value is empty and the QF value is not substituted.
		/// </summary>
		private TableRow CreateHiddenReturnDateField(int i)
		{
			//Make Row
			TableRow qryRow = new TableRow();
			TableCell TC2 = new TableCell();

			// Make Hidden Input Field
			HtmlInputHidden inputQueryBox = new HtmlInputHidden();
			HtmlInputHidden inputBooleanField = new HtmlInputHidden();
			HtmlInputHidden inputQueryField = new HtmlInputHidden();
			
			inputQueryField.ID = "QF" + i;
			inputQueryField.Value="LoanDateReturned";
			inputQueryField.Name = "QF" + i;

			inputBooleanField.Name = "QB" + i;
			inputBooleanField.ID = "QB" + i;
			inputBooleanField.Value="AND";

			inputQueryBox.ID = "QI" + i;
			inputQueryBox.Name = "QI" + i;
			inputQueryBox.Value="";

			TC2.Controls.Add(inputBooleanField);
			TC2.Controls.Add(inputQueryBox);
			TC2.Controls.Add(inputQueryField);
			qryRow.Cells.Add(TC2);

            strLoanDateReturnedFieldValue = i.ToString();
			return qryRow;
		}
        /// <summary>
        /// Creates 3 hidden inputs for a query constraint taken from the config file.
        /// The parts at positions 1, 2 and 3 hold the boolean, the field and the value.
        /// These hidden input fields are created for the passed in index.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="constraintParts"></param>
        /// <returns></returns>
		private static TableRow retQueryConstraint(int i, string[] constraintParts)
		{
			// Element 0 of constraintParts is never read, so the array needs at least four
			// elements.
			TableRow result = new TableRow();
			TableCell TC2 = new TableCell();

			HtmlInputHidden fkBooleanField	= new HtmlInputHidden();
			HtmlInputHidden fkQueryField	= new HtmlInputHidden();
			HtmlInputHidden fkQueryBox		= new HtmlInputHidden();


			fkBooleanField.ID	= "QB" + i;
			fkQueryField.ID		= "QF" + i;
			fkQueryBox.ID		= "QI" + i;

			// Equal signs are stripped from the boolean and the field; example: "=AND" becomes
			// "AND".
			fkBooleanField.Value = constraintParts[1].Replace("=","");
			fkQueryField.Value	 = constraintParts[2].Replace("=","");
			// Slashes in the value get spaces around them; example: "a/b" becomes "a / b".
			fkQueryBox.Value		= constraintParts[3].Replace("/", " / ");

			// The order of the inputs in the cell has no effect on the posted names, which come
			// from the IDs.
			TC2.Controls.Add(fkQueryField);
			TC2.Controls.Add(fkBooleanField);
			TC2.Controls.Add(fkQueryBox);


			result.Cells.Add(TC2);

			return result;

		}

        #region Query Form Screen Drop Down
        /// <summary>
        /// Fills the screen chooser on the first request only; on postbacks the control keeps its
        /// items from view state. Each item's value is its row index, which
        /// ddlScreenOptions_SelectedIndexChanged uses to read the same table, so both must request
        /// the list with the same name.
        /// </summary>
        private void SetupScreenOptions()
        {
            //change query screen drop down
            if (IsPostBack) { return; }

            DataTable dt;

            // OPAC variants list the shared "Opac" screens, and
            // ddlScreenOptions_SelectedIndexChanged looks up the same list, so the index matches.
            if (IsOpacItems() || IsOpacLoans() || IsOpac())
            {
                dt = QueryConfig.Instance.GetQueryScreens("Opac");
            }
            else
            {
                dt = QueryConfig.Instance.GetQueryScreens(currentTextbaseName);
            }

            // With no table or fewer than two screens there is nothing to switch to, so the
            // chooser is hidden.
            if (dt == null || dt.Rows.Count < 2)
            {
                ddlScreenOptions.Visible = false;
                return;
            }

            ddlScreenOptions.Visible = true;
            ddlScreenOptions.Items.Clear();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each item shows the screen's Title attribute, or its Name when no title is set.
                string strText = QueryConfig.Instance.GetQueryScreenAttribute(dt.Rows[i]["Name"].ToString(), "Title", dt.Rows[i]["Name"].ToString()).Trim();
                ListItem item = new ListItem(strText, i.ToString());
                ddlScreenOptions.Items.Add(item);
                // The current screen is matched case-insensitively to preselect its item.
                if (dt.Rows[i]["Name"].ToString().ToLower() == currentQueryScreenName.ToLower())
                {
                    ddlScreenOptions.SelectedIndex = i;
                    ddlScreenOptions.SelectedItem.Text = item.Text;
                    ddlScreenOptions.SelectedItem.Value = item.Value;
                }

            }
            ddlScreenOptions.Attributes.Add("title", "Select Query Screen");   
        }
        #endregion

        #endregion
        #endregion
        #region Public Methods
        /// <summary>
        /// Records the screen, textbase and brief report before Load, and sets the page heading,
        /// title and, on OPAC pages, the side menu and logos. If it runs before this control's
        /// Page_Load, type is still null, so the OPAC checks here depend on the request path alone.
        /// </summary>
        public void setQueryData(string strQueryScreen, string tbName, string strBriefReport)
        {            
			currentQueryScreenName = strQueryScreen;

            // The current screen name goes into session under the key of the OPAC variant, or
            // under the textbase key for other pages.
            if (IsOpacItems())
            {
                Session[Utils.GetQueryScreenNameSessionKey("OpacItems")] = currentQueryScreenName;
            }
            else if (IsOpacLoans())
            {
                Session[Utils.GetQueryScreenNameSessionKey("OpacLoans")] = currentQueryScreenName;
            }
            else if (IsOpac())
            {
                Session[Utils.GetQueryScreenNameSessionKey("Opac")] = currentQueryScreenName;
            }
            else
            {
                Session[Utils.GetQueryScreenNameSessionKey(tbName)] = currentQueryScreenName;
            }

            currentBriefReportName = strBriefReport;
            // set hidden fields for text base and default report
            TN.Value = tbName;
            currentTextbaseName = tbName;

            // RF is set only on the first request, so on postback its posted value is kept.
            if (!Page.IsPostBack)
            {
                RF.Value = strBriefReport;
            }

            // The heading falls back to the textbase heading from the field maps when the screen
            // has no Heading attribute.
            strPageHeader = QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "Heading", GenieFieldMaps.Instance.Heading(tbName));
            strPageTitle = QueryConfig.Instance.GetQueryScreenAttribute(currentQueryScreenName, "Title", currentTextbaseName).Trim();            
            lblPageHeader.Text = Global.AppConfig.GenieHeading(true) + strPageHeader;
            lblSearchPanelHeader.Text = strPageTitle;
            // Filters are only turned on for the catalog; for other textbases bApplyQueryFilters
            // keeps its false default.
            if (currentTextbaseName.ToLower().Trim() == "catalog")
            {
                bApplyQueryFilters = GenieAppConfig.ApplyQueryFilters;
            }

            if (IsOpacItems() || IsOpacLoans() || IsOpac())
            {
                Table tblMenu = new Table();
                // The items and loans pages both get the search-catalog link; the plain OPAC page
                // gets the cart, search-items, account and culture menus.
                if (IsOpacItems())
                {
                    CreateSearchOpacMenu(tblMenu);
                }
                else if (IsOpacLoans())
                {
                    CreateSearchOpacMenu(tblMenu);
                 }
                else
                {
                    CreateCartMenu(tblMenu);
                    CreateSearchItemMenu(tblMenu);
                    CreateMyGenieMenu(tblMenu);
                    CreateCulturePulldown(tblMenu);

                }

                lblPageHeader.Width = 712;
                imgOpac.Visible = true;
                imgOpac.ImageUrl = Request.ApplicationPath + "/" + Global.AppConfig.SmallLogoName();
                imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" + GenieAppConfig.MyLogoSource;
                // The power-by logo is shown only when the application config asks for it; the
                // small logo is always shown on OPAC pages.
                imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;

                imgCorpLogo.AlternateText = "Company Logo";
                imgOpac.AlternateText = "Product Logo";
            }

        }

        #region Culture Support
        /// <summary>
        /// Returns the culture drop-down when CreateCulturePulldown built one, which only happens
        /// on the plain OPAC page, and null otherwise.
        /// </summary>
        public DropDownList GetCultureList()
        {
            if (this.FindControl("ddlCulture") != null)
                return (DropDownList)this.FindControl("ddlCulture");
            else
                return null;
        }
        #endregion
        #endregion

        #region Opac Menu Support


        /// <summary>
        /// Adds the cart row to the menu when the cart image or cart message is turned on. The
        /// table goes into pnlCartLink and the panel is shown even when no row was added, so the
        /// menu builders called after this one can still append to the same table.
        /// </summary>
        private void CreateCartMenu(Table tblMenu)
        {
            TableRow cartRow = new TableRow();
            cartRow.Height = Unit.Pixel(28);
            TableCell cellImage = new TableCell();
            TableCell cellLink = new TableCell();

            System.Web.UI.WebControls.Image imgCart = new System.Web.UI.WebControls.Image();
            HyperLink link = new System.Web.UI.WebControls.HyperLink();  //View Cart link
            string strTemp = GenieAppConfig.Instance.GetCartAttribute("ShowCartImage");
            // Flags are compared case-insensitively to "true"; a missing attribute counts as off.
            if (strTemp != null && strTemp.ToLower() == "true")
            {
                strTemp = GenieAppConfig.Instance.GetCartAttribute("CartImageURL");
                if (!String.IsNullOrEmpty(strTemp))
                {
                    // Configured paths are made relative to the parent folder with "../".
                    strTemp = "../" + strTemp;
                    imgCart.ImageUrl = strTemp;
                }
                imgCart.Visible = true;
                imgCart.Width = 28;
                imgCart.AlternateText = "Cart";
            }
            else
            {
                imgCart.Visible = false;
            }

            strTemp = GenieAppConfig.Instance.GetCartAttribute("ShowCartMessage");
            if (strTemp != null && strTemp.ToLower() == "true")
            {
                link.Visible = true;
                string strTemp2 = GenieAppConfig.Instance.GetCartAttribute("CartMessage");
                if (!String.IsNullOrEmpty(strTemp2))
                {
                    // Example: a cart count of 3 with message "items" shows "3 items".
                    link.Text = Utils.GetCartCount() + " " + strTemp2;
                }
                else
                {
                    link.Text = Utils.GetCartCount() + " " + ResUtil.GetString("LabelText_CartItemsIn");
                }
                link.NavigateUrl = "../opac_cart.aspx?AC=QBE_QUERY";
            }
            else
            {
                link.Visible = false;
            }

            // The row is added only when the image or the link is visible.
            if (imgCart.Visible || link.Visible)
            {
                cellImage.Controls.Add(imgCart);
                cellLink.Controls.Add(link);
                tblMenu.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                cellLink.VerticalAlign = VerticalAlign.Middle;
                cellImage.VerticalAlign = VerticalAlign.Middle;
                cellLink.HorizontalAlign = HorizontalAlign.Left;
                cartRow.Cells.Add(cellImage);
                cartRow.Cells.Add(cellLink);
                tblMenu.Rows.Add(cartRow);
            }

            pnlCartLink.Controls.Add(tblMenu);
            pnlCartLink.Visible = true;
        }

        /// <summary>
        /// Adds the search-items row to the menu when its image or link is turned on; it does not
        /// touch the panel, relying on CreateCartMenu having placed the table there.
        /// </summary>
        private static void CreateSearchItemMenu(Table tblMenu)
        {
            TableRow SearchRow = new TableRow();
            SearchRow.Height = Unit.Pixel(28);
            TableCell cellImage = new TableCell();
            TableCell cellLink = new TableCell();

            System.Web.UI.WebControls.Image imgSearch = new System.Web.UI.WebControls.Image();
            HyperLink linkSearch = new HyperLink();  //Search link


            string strTempValue = GenieAppConfig.Instance.GetOpacSearchItemsAttribute("ShowSearchItemsImage");
            if (strTempValue != null && strTempValue.ToLower() == "true")
            {
                strTempValue = GenieAppConfig.Instance.GetOpacSearchItemsAttribute("SearchItemsImageURL");
                if (!String.IsNullOrEmpty(strTempValue))
                {
                    strTempValue = "../" + strTempValue;
                    imgSearch.ImageUrl = strTempValue;
                }
                imgSearch.Visible = true;
                imgSearch.Width = 28;
                imgSearch.AlternateText = " ";
            }
            else
            {
                imgSearch.Visible = false;
            }
            string strTempValue2 = GenieAppConfig.Instance.GetOpacSearchItemsAttribute("ShowSearchItemsLink");
            if (strTempValue2 != null && strTempValue2.ToLower() == "true")
            {
                linkSearch.Visible = true;
                // Without configured link text the link keeps an empty Text.
                string strTempValue3 = GenieAppConfig.Instance.GetOpacSearchItemsAttribute("SearchItemsLinkText");
                if (!String.IsNullOrEmpty(strTempValue3))
                {
                    linkSearch.Text = strTempValue3;
                }
                linkSearch.NavigateUrl = "../opac_items_search.aspx?Type=OpacItems";
            }
            else
            {
                linkSearch.Visible = false;
            }


            if (imgSearch.Visible || linkSearch.Visible)
            {
                cellImage.Controls.Add(imgSearch);
                cellLink.Controls.Add(linkSearch);
                tblMenu.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                cellLink.VerticalAlign = VerticalAlign.Middle;
                cellImage.VerticalAlign = VerticalAlign.Middle;
                cellLink.HorizontalAlign = HorizontalAlign.Left;
                SearchRow.Cells.Add(cellImage);
                SearchRow.Cells.Add(cellLink);
                tblMenu.Rows.Add(SearchRow);
            }


        }

        /// <summary>
        /// Adds the account row to the menu when its image or link is turned on. The link text
        /// comes from the config or, failing that, a resource string. A Global.AppConfig flag picks
        /// which config and resource keys are read.
        /// </summary>
        private static void CreateMyGenieMenu(Table tblMenu)
        {
            TableRow MyGenieRow = new TableRow();
            MyGenieRow.Height = Unit.Pixel(28);
            TableCell cellImage = new TableCell();
            TableCell cellLink = new TableCell();

            System.Web.UI.WebControls.Image imgMyGenie = new System.Web.UI.WebControls.Image();
            HyperLink link = new System.Web.UI.WebControls.HyperLink();  // myGenie
            string strTempValue;
            string strTempValue2;
            string strTempKey;
            string strResKey;
            strTempValue = GenieAppConfig.Instance.GetOpacMyGenieAttribute("ShowMyGenieImage");
            if (strTempValue != null && strTempValue.ToLower() == "true")
            {
                strTempValue = GenieAppConfig.Instance.GetOpacMyGenieAttribute("MyGenieImageURL");
                if (!String.IsNullOrEmpty(strTempValue))
                {
                    strTempValue = "../" + strTempValue;
                    imgMyGenie.ImageUrl = strTempValue;
                }
                imgMyGenie.Visible = true;
                imgMyGenie.AlternateText = " ";
                imgMyGenie.Width = 28;
            }
            else
            {
                imgMyGenie.Visible = false;
            }
            strTempValue2 = GenieAppConfig.Instance.GetOpacMyGenieAttribute("ShowMyGenieLink");
            if (strTempValue2 != null && strTempValue2.ToLower() == "true")
            {
                link.Visible = true;
                strTempKey = Global.AppConfig.IsPresto() ? "MyPrestoLinkText" : "MyGenieLinkText";
                strResKey = Global.AppConfig.IsPresto() ? "LinkText_OpacMyPresto" : "LinkText_OpacMyGenie";
                var mytext = GenieAppConfig.Instance.GetOpacMyGenieAttribute(strTempKey);
                // An empty configured text falls back to the resource string.
                if (String.IsNullOrEmpty(mytext))
                {
                    mytext = ResUtil.GetString(strResKey);
                }
                link.Text = mytext;

                link.NavigateUrl = "../UserData.aspx?AC=QBE_QUERY&Type=UserData";
            }
            else
            {
                link.Visible = false;
            }

            if (link.Visible || imgMyGenie.Visible)
            {
                cellImage.Controls.Add(imgMyGenie);
                cellLink.Controls.Add(link);
                tblMenu.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                cellLink.VerticalAlign = VerticalAlign.Middle;
                cellImage.VerticalAlign = VerticalAlign.Middle;
                cellLink.HorizontalAlign = HorizontalAlign.Left;
                MyGenieRow.Cells.Add(cellImage);
                MyGenieRow.Cells.Add(cellLink);
                tblMenu.Rows.Add(MyGenieRow);
            }



        }

        /// <summary>
        /// Adds a culture drop-down row to the menu, with one item per configured culture, and
        /// selects the current culture. No list means no row.
        /// </summary>
        private static void CreateCulturePulldown(Table tblMenu)
        {
            DataTable dt = GenieAppConfig.Instance.GetCultureList();
            if( dt == null) return;
            DropDownList ddlCulture = new DropDownList();  // culture pulldown
            ddlCulture.ID = "ddlCulture";
            // This is added as an ordinary attribute, so it is rendered into the HTML rather than
            // acted on by the server.
            ddlCulture.Attributes.Add("runat", "server");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ListItem item = new ListItem(dt.Rows[i]["Display"].ToString(), dt.Rows[i]["Name"].ToString());
                ddlCulture.Items.Add(item);
                // Items are compared with the current culture exactly; if several match, the last
                // one wins.
                if (dt.Rows[i]["Name"].ToString() == ResUtil.GetCulture())
                {
                    ddlCulture.SelectedIndex = ddlCulture.Items.Count - 1; // just added current item
                }
            }

            TableRow row4 = new TableRow();
            TableCell cellImage4 = new TableCell();
            // The cell spans both columns of the menu rows above it.
            cellImage4.ColumnSpan = 2;
            cellImage4.Controls.Add(ddlCulture);
            row4.Cells.Add(cellImage4);

            tblMenu.Rows.Add(row4);
        }


        /// <summary>
        /// Adds the search-catalog row for the OPAC items and loans pages. Unlike CreateCartMenu,
        /// it places the table in pnlCartLink and shows the panel only when a row was added.
        /// </summary>
        private void CreateSearchOpacMenu(Table tblMenu)
        {
            TableRow SearchRow = new TableRow();
            SearchRow.Height = Unit.Pixel(28);
            TableCell cellImage = new TableCell();
            TableCell cellLink = new TableCell();

            System.Web.UI.WebControls.Image imgSearch = new System.Web.UI.WebControls.Image();
            HyperLink linkSearch = new System.Web.UI.WebControls.HyperLink();  //Search link


            string strTempValue = GenieAppConfig.Instance.GetOpacSearchCatalogAttribute("ShowSearchCatalogImage");
            if (strTempValue != null && strTempValue.ToLower() == "true")
            {
                strTempValue = GenieAppConfig.Instance.GetOpacSearchCatalogAttribute("SearchCatalogImageURL");
                if (!String.IsNullOrEmpty(strTempValue))
                {
                    strTempValue = "../" + strTempValue;
                    imgSearch.ImageUrl = strTempValue;
                }
                imgSearch.Visible = true;
                imgSearch.Width = 28;
                imgSearch.AlternateText = " ";
            }
            else
            {
                imgSearch.Visible = false;
            }
            string strTempValue2 = GenieAppConfig.Instance.GetOpacSearchCatalogAttribute("ShowSearchCatalogLink");
            if (strTempValue2 != null && strTempValue2.ToLower() == "true")
            {
                linkSearch.Visible = true;
                string strTempValue3 = GenieAppConfig.Instance.GetOpacSearchCatalogAttribute("SearchCatalogLinkText");
                if (!String.IsNullOrEmpty(strTempValue3))
                {
                    linkSearch.Text = strTempValue3;
                }
                linkSearch.NavigateUrl = "../opac.aspx";

                // When a query screen is remembered for the OPAC, the link reopens that screen
                // through the QueryScreen parameter.
                if (Utils.GetQueryScreenName("opac") != "")
                {
                    linkSearch.NavigateUrl = linkSearch.NavigateUrl + "?QueryScreen=" + Utils.GetQueryScreenName("opac");
                }
            }
            else
            {
                linkSearch.Visible = false;
            }


            if (linkSearch.Visible || imgSearch.Visible)
            {
                cellImage.Controls.Add(imgSearch);
                cellLink.Controls.Add(linkSearch);
                tblMenu.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
                cellLink.VerticalAlign = VerticalAlign.Middle;
                cellImage.VerticalAlign = VerticalAlign.Middle;
                cellLink.HorizontalAlign = HorizontalAlign.Left;
                SearchRow.Cells.Add(cellImage);
                SearchRow.Cells.Add(cellLink);
                tblMenu.Rows.Add(SearchRow);
                pnlCartLink.Controls.Add(tblMenu);
                pnlCartLink.Visible = true;
            }


        }


        #endregion

        #region Events
        /// <summary>
        /// Runs after the postback that the submit button started. It saves the location filter and
        /// the remembered patron in cookies. Then it chooses the report and form and stores the
        /// rebuilt query in session under the key Page_Load restores from. Finally it redirects to
        /// the report page, and any exception is logged and its message written to the response.
        /// </summary>
        private void Submit_Click(Object sender, System.EventArgs e)
        {
            //update the global cookie if one of QueryScreen boxes was displayed
            if (bApplyQueryFilters && currentTextbaseName.ToLower().Trim() == "catalog")
            {
                Utils.SetUserLocationCookie("QueryFilterLocation", IndexList.SelectedValue);
            }

            //save the textbox value if this is a library patron login that we are trying to display back on the login screen
            if (IsOpacLoans() && use=="private")
            {
                // The name box is preferred; the number box is only searched when no name box is
                // found.
                int qfnum = FindBoxNumber("BorrName");
                if(qfnum < 0) {qfnum = FindBoxNumber("BorrNumber");}

                if(qfnum >=0)
                {
                    // The posted key uses the naming-container prefix "QueryScreenControl1$", so
                    // this lookup only matches while the control keeps that ID on the page.
                    String value = Request.Params["QueryScreenControl1$QI"+qfnum];
                    if (value != null && value.Trim() != "")
                    {
                        // Blank values are not saved, so an earlier remembered value survives an
                        // empty submission.
                        Utils.SetPersistsCookie("RememberMeQuery", value.Trim(), true);
                    }
                }
            }

            string strReportName;
            String strNewTitle = "";
            string defaultForm = "";
            var strReportSource = currentBriefReportName;
            try
            {
                DataTable dt;
                if (IsOpacItems())
                {
                    // An empty type is filled in for OPAC pages, so it is carried on the
                    // destination URL below.
                    if(type == "") { type = "opacitems"; }
                    dt = ReportsConfig.Instance.GetReportAndLabelList("OpacItems");
                }
                else if (IsOpacLoans())
                {
                    if (type == "") { type = "opacloans"; }
                    dt = ReportsConfig.Instance.GetReportAndLabelList("OpacLoans");
                }
                else if (IsOpac())
                {
                    if (type == "") { type = "opac"; }
                    dt = ReportsConfig.Instance.GetReportAndLabelList("Opac");
                }
                else
                {
                    if (type == "claim")
                    {
                        // Claim searches use the SerialsClaim report list rather than the
                        // textbase's own list.
                        dt = ReportsConfig.Instance.GetReportAndLabelList("SerialsClaim");
                    }
                    else
                    {
                        dt = ReportsConfig.Instance.GetReportAndLabelList(currentTextbaseName);
                    }
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row of the list counts: its Name becomes the report source
                    // and its PageName the destination page.
                    DataRow row = dt.Rows[0];  // first one
                    strReportSource = (string)row["Name"];
                    // Names ending in .xslt take the form from the row itself; others ask
                    // ReportsConfig for the report's Form attribute.
                    if (strReportSource.ToLower().EndsWith(".xslt"))
                    {
                        defaultForm = (string)row["Form"];
                    }
                    else
                    {
                        defaultForm = ReportsConfig.Instance.GetReportAttribute(strReportSource, "Form");
                    }
                    strNewTitle = row["PageName"].ToString();
                }

                // A checked overdue box replaces whatever form was chosen above.
                if (currentTextbaseName.ToLower() == "loans" && OverdueLoanCheckBox != null && OverdueLoanCheckBox.Checked)
                {
                    defaultForm = "GenieOverdue";
                }

                // The query string is rebuilt from the posted request, and its RF parameter is
                // replaced only when a form was found.
                String queryString = Utils.BuildSearchQueryString(Request);
                if (defaultForm != "")
                {
                    QueryCollection qc = new QueryCollection(queryString);
                    qc.ReplaceParamVal("RF", defaultForm);
                    queryString = qc.ToString();
                }
                String sessionKey = Utils.GetQuerySessionID(currentTextbaseName);
                // This is the value Page_Load parses into prevQuery when a later request asks to
                // restore the query.
                Session[sessionKey] = queryString;

                // These special cases override the report name and clear the page name, so the
                // destination falls back to the per-textbase report page.
                if (currentTextbaseName.ToLower() == "loans" && OverdueLoanCheckBox != null && OverdueLoanCheckBox.Checked)
                {
                    strReportName = "LoanOverdueSelect";
                    strNewTitle = "";
                }
                else if (type == "checkin")
                {
                    strReportName = "SerialsCheckInOrSkip";
                    strNewTitle = "";
                }
                else if (currentTextbaseName == LoanTextbase.TextbaseName && type == "renew")
                {
                    strReportName = "LoansRenewal";
                    strNewTitle = "";
                }
                else if (currentTextbaseName == OrderTextbase.TextbaseName && type == "renew")
                {
                    strReportName = "OrdersRenew";
                    strNewTitle = "";
                }
                else if (currentTextbaseName == SerialTextbase.TextbaseName && type == "routemanage")
                {
                    strReportName = "SerialsRouteMaint";
                    strNewTitle = "";
                }
                else
                {
                    strReportName = strReportSource;
                }
                
                String strDestination;
                if (strNewTitle != "")
                {
                    // Example: PageName "batch_print.aspx" with report R gives
                    // "batch_print.aspx?ReportName=R", to which the textbase is appended below
                    // instead of AC.
                    strDestination = strNewTitle + "?ReportName=" + strReportName;
                }
                else
                {
                    if (IsOpacItems())
                    {
                        strDestination = "opac_items_report.aspx" + "?ReportName=" + strReportName;
                    }
                    else
                    {
                        if (IsOpacLoans())
                        {
                            strDestination = "opac_loans_report.aspx" + "?ReportName=" + strReportName + "&Use=" + use;
                        }
                        else
                        {
                            if (IsOpac())
                            {
                                strDestination = "opac_report.aspx" + "?ReportName=" + strReportName;
                            }
                            else
                            {
                                // Example: textbase "Catalog" with report "Brief" gives
                                // "catalog_report.aspx?ReportName=Brief", then "&AC=QBE_QUERY" is
                                // added.
                                strDestination = currentTextbaseName.ToLower() + "_report.aspx" + "?ReportName=" + strReportName;
                            }
                        }
                    }
                }

                if(strNewTitle == "batch_print.aspx")
                {
                    strDestination = strDestination + "&TextbaseName=" + currentTextbaseName;
                }
                else 
                {
                    strDestination += "&AC=" + "QBE_QUERY";
                }

                //add filter that indicates this is receiving search activity
                if (!String.IsNullOrEmpty( Request.Params["Receiving"])) 
                {
                    // The value is written with literal double quotes, as "&Receiving=\"true\"".
                    strDestination += "&" + "Receiving" + "=\"true\""; 
                }               

                // Whatever Utils.AddParam returns for BorrID is appended as is.
                strDestination += Utils.AddParam("BorrID");              

                // The lower-cased type, including an OPAC type filled in above, is passed on to
                // the report page.
                if(type != "") { strDestination = strDestination + "&Type=" + type;}

                Response.Redirect(strDestination);
            }
            catch(Exception ex)
            {
                Utils.LogErrors(ex);
                Response.Write(Utils.FormatErrorDisplay(ex.Message));
            }
        }

        /// <summary>
        /// Redirects to the screen picked in the chooser. It reads the same table as
        /// SetupScreenOptions and indexes it by SelectedIndex. Picking the screen already shown
        /// does nothing.
        /// </summary>
        private void ddlScreenOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataTable queryScreenTable = QueryConfig.Instance.GetQueryScreens((IsOpacItems() || IsOpacLoans() || IsOpac()) ? "Opac" : currentTextbaseName);

            if (queryScreenTable == null) { return; }
            DataRow currentRow = queryScreenTable.Rows[ddlScreenOptions.SelectedIndex];
            if (currentRow == null) { return; }
            if (currentQueryScreenName == currentRow["Name"].ToString()) { return; }

            // The screen's own PageName wins; otherwise a default search page is chosen by OPAC
            // variant or by Utils.GetDefaultSearchPage.
            string newPage = currentRow["PageName"].ToString();
            if (newPage == "")
            {
                if (IsOpacItems())
                {
                    newPage = "opac_items_search.aspx";
                }
                else if (IsOpacLoans())
                {
                    newPage = "opac_loans_search.aspx?Type=renew";
                }
                else
                {
                    if (IsOpac())
                    {
                        newPage = "opac.aspx";
                    }
                    else
                    {
                        newPage = Utils.GetDefaultSearchPage(currentTextbaseName);
                    }
                }
            }

            // When a default page is given, the QueryScreen parameter is added with "?", or with
            // "&" when the page name already has a query string, like the loans one above.
            if (newPage != "")
            {
                newPage = newPage + (newPage.IndexOf('?') >= 0 ? "&" : "?") + "QueryScreen=" + currentRow["Name"];
            }
            else
            {
                // When no page name can be found, the current URL is reused with the new screen.
                newPage = Request.ServerVariables["URL"] + "?QueryScreen=" + currentRow["Name"];
            }

            //add filter that indicates this is receiving search activity
            if (!String.IsNullOrEmpty(Request.Params["Receiving"]))
            {
                // Here the value is plain true, without the quotes that Submit_Click adds.
                newPage += "&" + "Receiving" + "=true";
            }

            if (!String.IsNullOrEmpty(Request.Params["Type"]))
            {
                // Type is copied from the request as posted, without lower-casing.
                newPage = newPage + "&" + "Type" + "=" + Request.Params["Type"];
            }
   
            Response.Redirect(newPage);
        }

		#endregion

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load and SelectedIndexChanged
        /// handlers are attached before those events can fire.
        /// </summary>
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
            ddlScreenOptions.SelectedIndexChanged +=new EventHandler(ddlScreenOptions_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.Page_Load);            
		}
        #endregion
        
        #region Tips and Help
        /// <summary>
        /// Fills the tip panel from the screen's tip settings. With no settings the panel stays as
        /// the markup defines it, and with ShowTips off the whole panel is hidden. The icon and
        /// title are written as raw inner HTML, the icon first and the title appended after it.
        /// </summary>
        private void SetupTipInfo()
        {
            ScreenTip tip = QueryConfig.Instance.GetTipSettings(currentQueryScreenName);

            if (tip != null)
            {
                if (!tip.ShowTips)
                {
                    TipPanel.Visible = false;
                    return;
                }
                if(tip.ShowIcon)
                {
                    // ImageURL goes in as raw HTML, so the configured value is rendered as markup,
                    // not as a URL.
                    TipTitle.InnerHtml = tip.ImageURL;
                }

                if(tip.ShowTitle)
                {
                    TipTitle.InnerHtml += tip.Title;
                }
                TipContent.InnerHtml = tip.TipContent;
                if (!tip.ShowHelpLink)
                {
                    // Only the help link is hidden; the tip title and content stay visible.
                    this.HelpLink.Visible = false;
                }
            }
            
        }

        #endregion
        
        #region utility methods
        /// <summary>
        /// True when type is "opacitems" or the request path contains "opac_items", compared
        /// case-insensitively.
        /// </summary>
        private bool IsOpacItems()
        {
            if (type == "opacitems" || Request.FilePath.ToLower().IndexOf("opac_items") != -1) { return true; }
            return false;
        }

        /// <summary>
        /// True when type is "opacloans" or the request path contains "opac_loans".
        /// </summary>
        private bool IsOpacLoans()
        {
            if (type == "opacloans" || Request.FilePath.ToLower().IndexOf("opac_loans") != -1) { return true; }
            return false;
        }

        /// <summary>
        /// Matches "opac.aspx" in the path, so the opac_items and opac_loans pages do not match
        /// here; callers test those two first.
        /// </summary>
        private bool IsOpac()
        {
            if (type == "opac" || Request.FilePath.ToLower().IndexOf("opac.aspx") != -1) { return true; }
            return false;
        }

        /// <summary>
        /// Scans the posted QF0, QF1 and so on and returns the first number whose value contains
        /// fieldName, or -1. It stops at the first number with no posted value. Example: with QF0
        /// and QF1 posted and QF2 absent, QF3 is never read. Because QF values pass through
        /// Utils.SubstFields, the match is against the substituted text.
        /// </summary>
        private int FindBoxNumber(string fieldName)
        {
            int count = 0;
            while (true)
            {
                // This depends on the same "QueryScreenControl1$" prefix; if the control gets a
                // different ID, this always returns -1.
                String qfnum = Request.Params["QueryScreenControl1$QF" + count];
                if (String.IsNullOrEmpty(qfnum)) { return -1; }
                if (qfnum.IndexOf(fieldName) >= 0) { return count; }

                count++;
            }
        }

		#endregion

    }
}
