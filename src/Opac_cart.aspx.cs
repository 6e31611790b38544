/*
 * Runs a catalog cart page that shows the records a user has gathered in session and lets them act
 * on those records. Each load reads the cart table from session and joins the first column of its
 * rows into a search expression. It then configures the report control and registers
 * RemoveFromCart as the control's removal callback. The Go button dispatches the configured action
 * chosen in the list: it shows the request or email panel, streams an XML or CSV download, or
 * redirects to a print page. The send handlers and downloads read the data set held in session
 * under "TextbaseData" and format each configured field through per-format helpers that expand
 * that field's child rows. Cookies carry the last sender address and library recipient from one
 * request to the next.
 */
using System;
using System.Web.UI;
using System.Xml;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.IO;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;


namespace Evdanix.Genie {
    public class opac_cart : System.Web.UI.Page {
		#region Declarations
		/// <summary>
		/// Static fields are initialized when the type is first used, before any instance field
		/// initializer runs, so textbaseName is already set here even though it is declared below.
		/// </summary>
		private string heading = GenieFieldMaps.Instance.Heading( textbaseName );
		private string EmailCookie = "GenieEmailSender";
		private string LibraryEmail = "GenieLibraryEmail";
		private static string textbaseName = Evdanix.Genie.Components.CatalogTextbase.TextbaseName;
		protected System.Data.DataSet CartData;
		/// <summary>
		/// Built in Page_Load from the cart IDs; for example, rows with IDs 12 and 40 give "find
		/// CatID=12 / 40". GetSearchUrl sends it for the print and email-link actions, and it stays
		/// null when the cart is empty.
		/// </summary>
		private string RidQueryString;
		/// <summary>
		/// Selects the "Opac" section of the cart configuration, which supplies actions, field
		/// lists, library addresses and link text.
		/// </summary>
		private string CartKey = "Opac";
		private string thisPage = "opac_cart.aspx";
		protected System.Data.DataView CartDataView;
		protected System.Web.UI.HtmlControls.HtmlInputHidden QueryStringCtrl;
		/// <summary>
		/// Chooses between table rows and line-break layout for email bodies; GoButton_Click resets
		/// it to true, and the send handlers set it false when the selected action's UseTable
		/// attribute is "false".
		/// </summary>
		private bool bUseTable = true;
		private string MsgCartEmpty = ResUtil.GetString( "ErrorText_CartNoItems" );

		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.HyperLink BackToSearchPage;
		protected System.Web.UI.WebControls.Image BackToSearchResultsImage;
		protected System.Web.UI.WebControls.HyperLink BackToSearchResults;
		protected System.Web.UI.WebControls.Image BackToFullRecordImage;
		protected System.Web.UI.WebControls.HyperLink BackToFullRecord;
		protected System.Web.UI.WebControls.Panel ControlPanel;
		protected System.Web.UI.WebControls.Button ClearAllButton;
		protected System.Web.UI.WebControls.DropDownList ActionList;
		protected System.Web.UI.WebControls.Button GoButton;
		protected System.Web.UI.WebControls.Label UpdateLabel;
		protected System.Web.UI.WebControls.Panel UpdatePanel;
		protected System.Web.UI.WebControls.Panel SummaryPanel;
		protected System.Web.UI.WebControls.DataGrid CartGrid;
		protected System.Web.UI.WebControls.LinkButton PrevTop;
		protected System.Web.UI.WebControls.LinkButton NextTop;
		protected System.Web.UI.WebControls.LinkButton PrevBot;
		protected System.Web.UI.WebControls.LinkButton NextBot;
		protected System.Web.UI.WebControls.Label LinkSpacerTop;
		protected System.Web.UI.WebControls.Label LinkSpacerBot;
		protected System.Web.UI.WebControls.Panel RequestSetupPanel;
		protected System.Web.UI.WebControls.Panel PanelTo;
		protected System.Web.UI.WebControls.DropDownList AddrToList;
		protected System.Web.UI.WebControls.Button RequestSendButton;
		protected System.Web.UI.WebControls.Button RequestCancelButton;
		protected System.Web.UI.WebControls.TextBox RequestMessage;
		protected System.Web.UI.WebControls.TextBox RequestSender;
		protected System.Web.UI.WebControls.Panel EmailSetupPanel;
		protected System.Web.UI.WebControls.Button EmailSendButton;
		protected System.Web.UI.WebControls.Button EmailCancelButton;
		protected System.Web.UI.WebControls.TextBox EmailSender;
		protected System.Web.UI.WebControls.TextBox EmailTo;
		protected System.Web.UI.WebControls.TextBox EmailSubject;
		protected System.Web.UI.WebControls.TextBox EmailMessage;
		protected System.Web.UI.HtmlControls.HtmlInputHidden EmailFormatCtrl;
		protected System.Web.UI.WebControls.Label SummaryLabel;
		protected System.Web.UI.WebControls.Label EmailStatusLabel;
		/// <summary>
		/// Cart rows held in session under "CatalogCart"; column 0 is the record ID that
		/// RemoveFromCart matches and the search expression lists.
		/// </summary>
		protected System.Data.DataTable MyCart;
		protected System.Data.DataView CurrentDataView;
		protected System.Web.UI.WebControls.HyperLink CartLink;
		protected ReportControl ReportControl1;
		protected System.Web.UI.WebControls.Label lblPageHeader;

		protected static string PageTitle {
			get { return ResUtil.GetString( "PageTitle_InfoCart" );}
		}

		protected static string MyLogoSource {
			get { return GenieAppConfig.MyLogoSource;}
		}

		protected string Heading {
			// The configured application heading followed by the textbase-specific heading from
			// the field maps.
			get { return Global.AppConfig.GenieHeading( true ) + heading;}
		}

        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load handler and button handlers are
        /// attached before the Load event fires.
        /// </summary>
        override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {
			this.CartData = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(CartData)).BeginInit();
			CartData.DataSetName = "NewDataSet";
			CartData.Locale = new System.Globalization.CultureInfo("en-US");
			this.ClearAllButton.Click += new System.EventHandler(this.ClearAllButton_Click);
			this.GoButton.Click += new System.EventHandler(this.GoButton_Click);
			this.RequestSendButton.Click += new System.EventHandler(this.RequestSendButton_Click);
			this.RequestCancelButton.Click += new System.EventHandler(this.RequestCancelButton_Click);
			this.EmailSendButton.Click += new System.EventHandler(this.EmailSendButton_Click);
			this.EmailCancelButton.Click += new System.EventHandler(this.EmailCancelButton_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(CartData)).EndInit();
		}
		#endregion
		/// <summary>
		/// Setup the enqiry screen
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
            //show the back link infomation
			BackToFullRecordImage.Visible = false;
			// All back links start hidden and are shown only by the session flag below or by
			// cookies in ConstructHyperlinks.
			BackToFullRecord.Visible = false;
			BackToSearchResultsImage.Visible = false;
			BackToSearchResults.Visible = false;
			// The values "true" and "false" both produce the same back-to-results link; any other
			// value leaves it hidden.
			if (Session["FullDisplay"] != null)
			{
				if (Session["FullDisplay"].ToString()== "true")
				{
					BackToSearchResults.Visible = true;
					BackToSearchResults.NavigateUrl = "opac_report.aspx?AC=QBE_QUERY&Type=Opac";
					BackToSearchResultsImage.Visible =true;
				}
				if (Session["FullDisplay"].ToString()== "false")
				{
					BackToSearchResults.Visible = true;
					BackToSearchResults.NavigateUrl = "opac_report.aspx?AC=QBE_QUERY&Type=Opac";
					BackToSearchResultsImage.Visible =true;
				}

			}
			

			// The cast yields null when nothing has been stored in the session yet.
			MyCart = (DataTable) Session["CatalogCart"];
			if ( MyCart != null && MyCart.Rows.Count > 0 ) {
				CartLink.Text = MyCart.Rows.Count + " " + ResUtil.GetString( "LabelText_CartItemsIn" );
                // Joins IDs with " / " between them; the first flag keeps a separator from
                // appearing before the first ID.
                StringBuilder srch = new StringBuilder("find CatID=");
				bool first = true;
				foreach ( DataRow row in MyCart.Rows ) {
					if ( !first ) {
						srch.Append(" / ");
					}
					srch.Append(row[0].ToString());
					first = false;
				}
				RidQueryString = srch.ToString();
			} else {
				// With an empty cart, both session entries are cleared so later postbacks and
				// actions see no cart, and the report control is told to update its cart info and
				// is then hidden.
				UpdateLabel.Text = MsgCartEmpty;
				UpdateLabel.CssClass = "edit_error";
				MyCart = null;
				Session["CatalogCart"] = MyCart;
				Session["CartData"] = null;
				ReportControl1.UpdateCartInfo( "OpacCartBrief" );
				ReportControl1.Visible = false;
			}

			// Only on the first request are the action list built and the cart query stored under
			// "InfoCartSearchString", the session key later passed to SetReportData and to
			// batch_print; the hyperlinks are also fixed up here.
			if ( !IsPostBack ) {
				BuildCartActionList();
				Session["InfoCartSearchString"] =  Utils.BuildCartQueryString ( "", true );
				// Fixup the back hyperlinks
                ConstructHyperlinks();
			} else {
				// On a postback, the record data is reloaded only while the summary panel is
				// visible; otherwise CartData keeps the empty data set created in
				// InitializeComponent.
				if (SummaryPanel.Visible) {
					CartData = (DataSet) Session[ "TextbaseData" ];
					if ( CartData != null ) {
                        CartDataView = CartData.Tables["Record"].DefaultView;
					}
				}
			}

			// The page object is recreated on every request, so the report settings and the
			// removal callback are attached again each time.
			ReportControl1.SetReportData( "OpacCartBrief", "CatalogFull", textbaseName, "CatID", "InfoCartSearchString", "RecordID" );
			ReportControl1.AddRemoveFromCartHandler( new ReportControl.RemoveFromCartHandler(RemoveFromCart) );


			lblPageHeader.Text = Heading;
			BackToSearchPage.Text = ResUtil.GetString( "LabelText_CatalogSearch" );

            // Points the search link back at the saved query screen: a URL without '?' gets
            // QueryScreen and RestoreQuery=1 appended.
            if (Utils.GetQueryScreenName("Opac") != null)
            {
                int i = BackToSearchPage.NavigateUrl.IndexOf('?');
                if (i == -1) 
                {
                    BackToSearchPage.NavigateUrl += 
                        "?QueryScreen=" +
                        Utils.GetQueryScreenName("Opac") +
                        "&RestoreQuery=1";
                }
                else
                {
                    // With existing parameters, the URL is split after '?'; QueryCollection
                    // replaces only QueryScreen, and the parameters are rebuilt onto the base.
                    // RestoreQuery is not added in this branch.
                    string queryParams = BackToSearchPage.NavigateUrl.Remove(0, i + 1);
                    BackToSearchPage.NavigateUrl = BackToSearchPage.NavigateUrl.Substring(0, i + 1);
                    QueryCollection queryCollection = new QueryCollection(queryParams);
                    queryCollection.ReplaceParamVal("QueryScreen", Utils.GetQueryScreenName("Opac"));
                    BackToSearchPage.NavigateUrl += queryCollection.ToString();
                }
            }

            // Resolves the data-binding expressions on the page, such as Heading and PageTitle.
            DataBind();
        } // Page_Load

		
		/// <summary>
		/// Build the actions list
		/// </summary>
		private void BuildCartActionList() {

            // Column 0 of the configured action table is used as each item's value and column 1 as
            // its text; a null table leaves the list empty but still gives it a tooltip.
            DataTable dt = GenieAppConfig.Instance.GetCartActions(CartKey);
			if (dt !=null) {
				ActionList.DataSource = dt;
				ActionList.DataValueField = dt.Columns[0].ToString() ;
				ActionList.DataTextField  = dt.Columns[1].ToString() ;
				ActionList.DataBind();
			}

			// Add tool tip - select action
			ActionList.Attributes.Add("title", "Select action");
		}


		private string GetFieldName( string OriginalName ) {
			// Maps a configured field to its alternate name, which is used as the XML element
			// name, the child-relation suffix and the CSV header.
			string newName = Global.AppConfig.AltName( textbaseName, OriginalName );
			return newName;
		}

		protected bool HasContent() {
			// Count is tested first so that row 0 is read only when it exists; the column read is
			// CurrentField plus "_Column".
			return CurrentDataView.Count != 0 && CurrentDataView[0][CurrentField + "_Column"].ToString() != "";
		}


	    /// <summary>
		/// Remove a record from the cart
		/// </summary>
		protected bool RemoveFromCart( string id )
	    {
            // Compares column 0 as a string. Only the first match is removed, and the loop breaks
            // at once because changing Rows while enumerating it would invalidate the enumerator.
            bool bFound = false;

            if ( MyCart != null )
	        {
		        foreach ( DataRow r in MyCart.Rows ) {
			        if ( r[0].ToString() == id ) {
				        MyCart.Rows.Remove( r );
				        bFound = true;
				        break;
			        }
		        }

		        if ( bFound ) {
					Session[ "CatalogCart" ] = MyCart;
					// On success the page redirects to reload with the shorter cart;
					// Response.Redirect without false ends the request, so the return below is
					// reached only when no row was found.
					Response.Redirect( thisPage + "?AC=QBE_QUERY" );
                }
	        }

            return bFound;
        }

		// *********************** EVENT HANDLERS ***********************/

		/// <summary>
		/// Clear all records in cart
		/// </summary>
		private void ClearAllButton_Click(object sender, System.EventArgs e) {
			// After the redirect, Page_Load sees a null cart and shows the empty-cart message.
			MyCart = null;
			Session[ "CatalogCart" ] = MyCart;
			Response.Redirect( thisPage );
		}

		/// <summary>
		/// Setup for action
		/// </summary>
		private void GoButton_Click(object sender, System.EventArgs e) {

			// Guards every action against an empty cart or missing record data; the "Record" table
			// is read only after CartData is known to be non-null.
			if ( MyCart == null || MyCart.Rows.Count < 1  || CartData == null || CartData.Tables["Record"].Rows.Count == 0) {
				UpdateLabel.Text = MsgCartEmpty;
				UpdateLabel.CssClass = "edit_error";
				return;
			}

			UpdateLabel.Text = ResUtil.GetString ( "StatusText_Placeholder" );
			UpdateLabel.CssClass = "update_default";
			EmailStatusLabel.Text = "";
			bUseTable = true;

			// Built-in action values are handled directly; any other value is looked up in the
			// configuration, and only actions whose Type is "print" are run.
			switch ( ActionList.SelectedValue  ) {
				case "Request" :
					RequestItems();
					break;
				case "EmailText" :
					EmailItems( "Text" );
					break;
				case "EmailLink" :
					EmailItems( "Link" );
					break;
				case "DownloadXml" :
					DownloadXml();
					break;
				case "DownloadCsv" :
					DownloadCsv();
					break;
				case "Print" :
					PrintItems();
					break;
				default :
					if ( GenieAppConfig.Instance.GetCartActionAttribute ( CartKey, ActionList.SelectedValue, "Type" ).ToLower() == "print" ) {
						string reportName = GenieAppConfig.Instance.GetCartActionAttribute ( CartKey, ActionList.SelectedValue, "Report" );
						try {
							// A failure while starting a configured print report is logged and
							// shown in the update label instead of ending the page.
							PrintReport ( reportName );
						} catch (Exception ex) {
                            Utils.LogErrors(ex);
							UpdateLabel.Text = Utils.FormatErrorDisplay(ex.Message);
						}
					} else {
						UpdateLabel.Text = ResUtil.GetString( "ErrorText_CartActionInvalid", ActionList.SelectedValue );
						UpdateLabel.CssClass = "edit_error";
					}
					break;
			}
		}

		private void PrintReport( string reportName ) {
            // Passes the session key name "InfoCartSearchString" rather than the query itself,
            // together with the report name from the action configuration.
            string url = "batch_print.aspx?TextbaseName=" + CatalogTextbase.TextbaseName + "&SessionID=InfoCartSearchString&ReportName=" + reportName;
			Response.Redirect ( url );
		}

		private void DoEmailRow(StringBuilder sb, DataRowView dataRow, string TbField)
		{
			string nodeName = GetFieldName(TbField);
            string label = Global.AppConfig.AltLabel(textbaseName, TbField, TbField);
            // Spaces become &nbsp; so a multi-word label stays on one line in the email.
            label = label.Replace(" ", "&nbsp;") + ":";
			DataView childView = new DataView();
			string content = "";
			string format;
			if ( bUseTable ) {
				format = "<tr><td align='right' valign='top'>{0}</td><td align='left' valign='top'>{1}</td></tr>\r\n";
			} else {
				format = "{0} {1}<br />\r\n";
			}
			try
			{
                // CatID is read straight from the record row; every other field comes from child
                // rows through the relation "Record_" plus the alternate name, in the column named
                // alternate name plus "_Column".
                if (TbField == "CatID")
                {
                    content = dataRow["CatID"].ToString();
                }
                else
                {
                    childView = dataRow.CreateChildView("Record_" + nodeName);
                }
				if ( content != "") {
					// Only '<' is escaped, which is enough to stop field text from opening HTML
					// tags in the email body.
					sb.Append(string.Format( format, label, content.Replace("<", "&lt;") ));
				} else {
					foreach ( DataRowView dr in childView ) {
						if ( (string)dr[nodeName + "_Column"] != "" ) {
							content = ((string)dr[nodeName + "_Column"]).Replace("<", "&lt;");
							if (TbField =="CatTitle")
							{
							content = "<b>" + content + "</b>";
							}
							
							sb.Append(string.Format( format, label, content ));
							// After the first value, the label becomes blank spaces so that
							// repeated values of a multi-valued field line up under one label.
							label = "&nbsp;&nbsp;";
						}
					}
				}
			}
			catch(Exception ex)
			{
                Utils.LogErrors(ex);
				// The exception is logged here and rethrown so the caller can report which field
				// failed.
				throw ex;
			}
		}

		/// <summary>
		/// Request items by email
		/// </summary>
		private void RequestSendButton_Click(object sender, System.EventArgs e) {
			EmailStatusLabel.Text = "";

			// Verify the sender (username @ library)
			string senderAddress = RequestSender.Text.Trim();
			// Checks run in a fixed order: sender present, sender valid, recipient present,
			// recipient valid, mail server configured. The first failure sets the status text and
			// stops.
			if ( senderAddress == "" ) {
				EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_EmailAddrRequired" );
				SetInitialFocus(RequestSender);
				return;
			}
			if ( !EmailUtil.ValidateEmailAddress( senderAddress ) ) {
				EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_EmailAddrInvalidFor", senderAddress );
				EmailStatusLabel.CssClass = "edit_error";
				return;
			}

			// Verify the recipient
			string recip;
			// The recipient comes from the dropdown when configured library addresses exist;
			// otherwise it is the single LibraryEmail setting.
			if ( PanelTo.Visible ) {
				recip = AddrToList.SelectedValue;
			} else {
				recip = Global.AppConfig.GetValue ("LibraryEmail" );
			}
			if ( recip == "" ) {
				EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_EmailAddrLibMissing" );
				SetInitialFocus(RequestSender);
				return;
			}
			if ( !EmailUtil.ValidateEmailAddress( recip ) ) {
				EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_EmailAddrLibInvalid", recip );
				EmailStatusLabel.CssClass = "edit_error";
				return;
			}

			// Check for a SMTP server
			if ( Global.AppConfig.GetValue ( "MailServer" ) == "" ) {
				EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_EmailNoServer" );
				SetInitialFocus(RequestSender);
				return;
			}

			// get data for emailing from the session variable
			CartData = (DataSet) Session[ "TextbaseData" ];
			// Record data is taken from the session again here, because this postback does not go
			// through GoButton_Click.
			CartDataView = CartData.Tables["Record"].DefaultView;

			// The posted action list still holds the selected action, so its UseTable attribute
			// decides the layout.
			if ( GenieAppConfig.Instance.GetCartActionAttribute ( CartKey, ActionList.SelectedValue, "UseTable" ).ToLower() == "false" ) {
				bUseTable = false;
			}
			
			StringBuilder sb = new StringBuilder( "<body style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n" );
			// The user's message is escaped for '<' and its newlines are turned into <br /> so it
			// keeps its line breaks in HTML.
			sb.Append( RequestMessage.Text.Replace("<", "&lt;").Replace("\n", "<br />") );
			sb.Append( "<br /><br />\r\n" );
			if ( bUseTable ) {
				sb.Append( "<table style=\"font-size: 10pt; color: #404040; font-family: Verdana\">\r\n" );
			} else {
				sb.Append( "<span style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n" );
			}

			foreach ( DataRowView row in	CartDataView ) {
                // Fetches the Request field list for each record and formats every field; the
                // first field that fails stops the send and shows which field it was.
                string[] fieldlist = GenieAppConfig.Instance.GetCartFields(CartKey, "Request");
				foreach ( string tf in fieldlist ) {
					try {
						DoEmailRow (sb, row, tf );
					} catch (Exception ex) {
                        Utils.LogErrors(ex);
						EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_CartFieldInvalid", tf );
						EmailStatusLabel.CssClass = "edit_error";
						UpdateLabel.Text = Utils.FormatErrorDisplay(ex.Message);
						return;
					}
				}
				// A horizontal rule separates records in either layout.
				if ( bUseTable ) {
					sb.Append( "<tr><td colspan=2><hr></td></tr>\r\n" );
				} else {
					sb.Append( "<hr>\r\n" );
				}
			}
	
			if ( bUseTable ) {
				sb.Append( "</table>" );
			}

			sb.Append( "<br /><br /></body>\r\n" );

			String msg= EmailUtil.SendEmail( recip, senderAddress, recip, ResUtil.GetString ( "LabelText_CartRequest" ), sb.ToString(), null );
			// An empty return string from SendEmail is treated as success; only then are the
			// sender and library cookies saved and the control panel restored.
			if ( msg == "" ) {
				Response.Cookies[ EmailCookie ].Value = RequestSender.Text;
				Response.Cookies[ LibraryEmail ].Value = recip;
				UpdateLabel.Text = ResUtil.GetString ( "StatusText_CartSent", recip );
				UpdateLabel.CssClass = "edit_success";
				RequestSetupPanel.Visible = false;
				EmailStatusLabel.Text = "";
				ControlPanel.Visible = true;
			} else {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailSend", msg );
				EmailStatusLabel.CssClass = "edit_error";
				SetInitialFocus(RequestSender);
			}
		}

		/// <summary>
		/// Cancel sending the request email
		/// </summary>
		private void RequestCancelButton_Click(object sender, System.EventArgs e) {
			RequestSetupPanel.Visible = false;
			ControlPanel.Visible = true;
			EmailStatusLabel.Text = "";
		}

		/// <summary>
		/// Send the (user defined) email
		/// </summary>
		private void EmailSendButton_Click(object sender, System.EventArgs e) {

			// Get email parameters
			string recip = EmailTo.Text.Trim();
			// Both addresses are required, and focus goes to the sender box if it is blank,
			// otherwise to the recipient box.
			string senderAddress = EmailSender.Text.Trim();

			// Verify data
			EmailStatusLabel.Text = "";
			if ( senderAddress == "" || recip == "" ) {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailAddrsRequired" );
				if ( EmailSender.Text.Trim() == "") {
					SetInitialFocus(EmailSender);
				} else {
					SetInitialFocus(EmailTo);
				}
				return;
			}
			if ( !EmailUtil.ValidateEmailAddress( senderAddress ) ) {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailAddrInvalidFor", senderAddress );
				EmailStatusLabel.CssClass = "edit_error";
				return;
			}
			if ( !EmailUtil.ValidateEmailAddress( recip ) ) {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailAddrInvalidFor", recip );
				EmailStatusLabel.CssClass = "edit_error";
				return;
			}
			// Check for a SMTP server
			if ( Global.AppConfig.GetValue ( "MailServer" ) == "" ) {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailNoServer" );
				SetInitialFocus(EmailSender);
				return;
			}

			// get data for emailing from the session variable
			CartData = (DataSet) Session[ "TextbaseData" ];
            // Reloads record data from the session for this postback, as the request handler does.
            CartDataView = CartData.Tables["Record"].DefaultView;

			if ( GenieAppConfig.Instance.GetCartActionAttribute ( CartKey, ActionList.SelectedValue, "UseTable" ).ToLower() == "false" ) {
				bUseTable = false;
			}

			StringBuilder sb = new StringBuilder ( "<body style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n" );
			sb.Append( EmailMessage.Text.Replace("<", "&lt;").Replace("\n", "<br />") );
			sb.Append( "<br /><br />\r\n" );
			if ( bUseTable ) {
				sb.Append( "<table style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n" );
			} else {
				sb.Append( "<span style=\"font-size: 10pt; color: #404040; background-color: white; font-family: Verdana\">\r\n" );
			}

			// The hidden field keeps the format chosen in EmailItems across the postback. "Link"
			// sends one link to the web print search instead of the field values of each record.
			if ( EmailFormatCtrl.Value == "Link" ) {
				string linkText = GenieAppConfig.Instance.GetCartEmailLinkText( CartKey, "EmailLink" );
				// Configured link text is used when present; otherwise it falls back to the
				// resource string.
				if ( linkText == null) {
					linkText = ResUtil.GetString ( "LinkText_CartEmailLink" );
				}
				if ( bUseTable ) {
					sb.Append( "<tr><td>" );
				}
				sb.Append("<a href=");
				sb.Append(GetSearchUrl());
				sb.Append(">" + linkText + "</a>");
				if ( bUseTable ) {
					sb.Append( "</td></tr>" );
				}
			} else {
                // Text format uses the EmailText field list, read once for all records.
                string[] fieldlist = GenieAppConfig.Instance.GetCartFields(CartKey, "EmailText");

				foreach ( DataRowView row in	CartDataView ) {
					foreach ( string tf in fieldlist ) {
						try {
							DoEmailRow ( sb, row, tf );
						} catch (Exception ex) {
                            Utils.LogErrors(ex);
							EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_CartFieldInvalid", tf );
							EmailStatusLabel.CssClass = "edit_error";
							return;
						}
					}
					if ( bUseTable ) {
						sb.Append( "<tr><td colspan=2><hr></td></tr>\r\n" );
					} else {
						sb.Append( "<hr>\r\n" );
					}
				}
			}

			if ( bUseTable ) {
				sb.Append( "</table>" );
			}

			sb.Append( "<br /><br /></body>\r\n" );

			String msg= EmailUtil.SendEmail( recip, EmailSender.Text, recip, EmailSubject.Text, sb.ToString(), null );
			if ( msg == "" ) {
				// Only the sender cookie is updated here; the library cookie belongs to the
				// request flow.
				Response.Cookies[ EmailCookie ].Value = EmailSender.Text;
				UpdateLabel.Text = ResUtil.GetString ( "StatusText_CartSent", recip );
				UpdateLabel.CssClass = "edit_success";
				EmailSetupPanel.Visible = false;
				ControlPanel.Visible = true;
			} else {
				EmailStatusLabel.Text = ResUtil.GetString ( "ErrorText_EmailSend", msg );
				EmailStatusLabel.CssClass = "edit_error";
				SetInitialFocus(EmailSender);
			}
		}

		/// <summary>
		/// Cancel sending the (user defined) email
		/// </summary>
		private void EmailCancelButton_Click(object sender, System.EventArgs e) {
			EmailSetupPanel.Visible = false;
			ControlPanel.Visible = true;
			EmailStatusLabel.Text = "";
		}

		private void RequestItems() {
			// Hides the action controls and opens the request panel, prefilling the sender from
			// the cookie when it holds a value.
			EmailStatusLabel.Text = "";
			ControlPanel.Visible = false;
			// Get list of possible library recipients
			BuildRequestToList();
			// Get the last sender
			if ( Request.Cookies[ EmailCookie ] != null && Request.Cookies[ EmailCookie ].Value != "" ) {
				RequestSender.Text = Request.Cookies[ EmailCookie ].Value;
			}
			RequestSetupPanel.Visible = true;
			SetInitialFocus(RequestSender);
		}
	
		private void BuildRequestToList () {

            // With no configured library addresses the To panel is hidden, and
            // RequestSendButton_Click falls back to the LibraryEmail setting.
            string[] addrs = GenieAppConfig.Instance.GetLibraryEmails(CartKey);
			if ( addrs == null || addrs.Length == 0) {
				PanelTo.Visible = false;
				return;
			}

			DataTable dt = new DataTable();
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Email", typeof(string));

			int i;
			foreach ( string addr in addrs ) {
				// An entry of the form "Name <address>" shows just "Name" in the list; the whole
				// entry stays as the value. Entries without " <" at a position above 0 show
				// unchanged.
				i = addr.IndexOf(" <");
				if ( i > 0 ) {
					dt.Rows.Add(new object[] { addr.Substring(0, i), addr });
				} else {
					dt.Rows.Add(new object[] { addr, addr });
				}
			}

			AddrToList.DataSource = dt;
			AddrToList.DataTextField = "Name";
			AddrToList.DataValueField = "Email";
			AddrToList.DataBind();
			// Setting SelectedValue to a value that is not in the list can throw, so the failure
			// is logged and the default selection is kept.
			try {
				if ( Request.Cookies[ LibraryEmail ] != null && Request.Cookies[ LibraryEmail ].Value != "" ) {
					AddrToList.SelectedValue = Request.Cookies[ LibraryEmail ].Value;
				}
			} catch (Exception e) {
                Utils.LogErrors(e);
			}

			// Add tool tip - select to address
			AddrToList.Attributes.Add("title", "Select To Address");
		}

		private void EmailItems( string EFormat ) {
			EmailStatusLabel.Text = "";
			ControlPanel.Visible = false;
			// Binds the email panel's expressions before it is shown, then records the chosen
			// format in the hidden field for the send postback.
			EmailSetupPanel.DataBind();
			// Get the last sender
			if ( Request.Cookies[ EmailCookie ] != null && Request.Cookies[ EmailCookie ].Value != "" ) {
				EmailSender.Text = Request.Cookies[ EmailCookie ].Value;
			}
			EmailSetupPanel.Visible = true;
			EmailFormatCtrl.Value = EFormat;
			SetInitialFocus(EmailSender);
		}

		private void DoAddFieldXml( XmlTextWriter xw, DataRowView dataRow, string TbField ) {
			string nodeName = GetFieldName( TbField );
			DataView childView = new DataView();
			string content = "";
			try
			{
                if (TbField == "CatID")
                {
                    content = dataRow["CatID"].ToString();
                }
                else
                {
                    // Child rows use the same relation naming as DoEmailRow.
                    childView = dataRow.CreateChildView("Record_" + nodeName);
                }
				if ( content != "" ) {
					xw.WriteStartElement("inm", nodeName, "http://www.evdanix.com/webpublisher/query" );
					if ( content != "" ) {
						xw.WriteString (content);
					}
					xw.WriteEndElement();
				} else {
					// Each child value becomes its own element, so a multi-valued field produces
					// repeated sibling elements, and empty values are written as empty elements.
					foreach ( DataRowView dr in childView ) {
					xw.WriteStartElement("inm", nodeName, "http://www.evdanix.com/webpublisher/query" );
					xw.WriteString ( (string)dr[nodeName + "_Column"] );
					xw.WriteEndElement();
					}
				}
			}
			catch (Exception ex) {
                Utils.LogErrors(ex);
				throw ex;
			}
		}

		private void DownloadXml() {
			// Clears the buffered page output and writes the XML straight to the response: a
			// Results root carrying product attributes, one Recordset whose setCount is the number
			// of records, and one Record per cart row.
			string[] fieldlist = GenieAppConfig.Instance.GetCartFields( CartKey, "DownloadXml" );
			Response.Clear();
			XmlTextWriter xw = new XmlTextWriter(Response.Output);
			xw.Formatting = Formatting.Indented;
			xw.WriteStartDocument();
			xw.WriteStartElement("inm", "Results", "http://www.evdanix.com/webpublisher/query" );
			xw.WriteAttributeString( "productTitle", "Evdanix Genie" );
			xw.WriteAttributeString( "productVersion", GenieAbout.GenieVersion);
			xw.WriteStartElement("inm", "Recordset", "http://www.evdanix.com/webpublisher/query" );
			xw.WriteAttributeString( "setCount", CartDataView.Count.ToString() );
			foreach ( DataRowView row in	CartDataView ) {
				xw.WriteStartElement("inm", "Record", "http://www.evdanix.com/webpublisher/query" );
				foreach ( string tf in fieldlist ) {
					try {
						DoAddFieldXml ( xw, row, tf );
					} catch (Exception ex) {
                        Utils.LogErrors(ex);
						EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_CartFieldInvalid", tf );
						EmailStatusLabel.CssClass = "edit_error";
						// When a field fails, the partial XML is cleared and the method returns,
						// so the page renders normally and shows the error label.
						Response.Clear();
						return;
					}
				}
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndDocument();
			xw.Flush();
			xw.Close();
			string downloadFilename = "GenieResults.xml";
			// The octet-stream type and attachment disposition make the browser save the output as
			// a file; Response.End then stops the rest of page processing.
			Response.ContentType = "application/octet-stream";
			Response.AddHeader("Content-Disposition", "attachment; filename=\"" + downloadFilename + "\"");
			Response.Flush();
			Response.End();
			UpdateLabel.Text = ResUtil.GetString( "StatusText_CartDownload" );
			UpdateLabel.CssClass = "edit_success";
		}

		private void DoAddFieldCsv( StringBuilder sb, DataRowView dataRow, string TbField ) {
			string nodeName = GetFieldName( TbField );
			DataView childView = new DataView();
			string content = "";
			try
			{
                if (TbField == "CatID")
                {
                    content = dataRow["CatID"].ToString();
                }
                else
                {
                    childView = dataRow.CreateChildView("Record_" + nodeName);
                }
				bool first = true;
				// Each field is wrapped in double quotes, and inner quotes are doubled; values a"b
				// and c give "a""b|c", with multiple values joined by '|'.
				sb.Append("\"");
				if ( content != "" ) {
					sb.Append (content.Replace("\"", "\"\""));
				} else {
					foreach ( DataRowView item in childView ) {
						if ( !first ) {
							sb.Append("|");
						}
						first = false;
						sb.Append( ((string)item[nodeName + "_Column"]).Replace("\"", "\"\"") );
					}
				}
				sb.Append("\"");
			}
			catch(Exception ex) {
                Utils.LogErrors(ex);
				throw ex;
			}
		}

		private void DownloadCsv() {
			// Output is encoded as ISO-8859-1. The header row lists the alternate field names,
			// separated by commas and not quoted.
			string[] fieldlist = GenieAppConfig.Instance.GetCartFields( CartKey, "DownloadCsv" );
			Response.Clear();
			StreamWriter sw = new StreamWriter( Response.OutputStream, System.Text.Encoding.GetEncoding("ISO-8859-1") );

			// Write header row
			StringBuilder sb = new StringBuilder();
			foreach ( string tf in fieldlist ) {
				if ( sb.Length > 0 ) {
					sb.Append(",");
				}
				sb.Append(GetFieldName( tf ));
			}
			sw.WriteLine(sb);

			// Now iterate all selected records
			foreach ( DataRowView row in	CartDataView ) {
				// The builder is emptied and reused for each record; the length check adds a comma
				// before every field except the first.
				sb.Remove(0, sb.Length);
				foreach ( string tf in fieldlist ) {
					if ( sb.Length > 0 ) {
						sb.Append(",");
					}
					try {
						DoAddFieldCsv ( sb, row, tf );
					} catch (Exception ex) {
                        Utils.LogErrors(ex);
						EmailStatusLabel.Text = ResUtil.GetString( "ErrorText_CartFieldInvalid", tf );
						EmailStatusLabel.CssClass = "edit_error";
						return;
					}
				}
				sw.WriteLine(sb);
			}

			sw.Flush();
			sw.Close();
			string downloadFilename = "GenieResults.csv";
			Response.ContentType = "application/octet-stream";
			Response.AddHeader("Content-Disposition", "attachment; filename=\"" + downloadFilename + "\"");
			Response.Flush();
			Response.End();
			UpdateLabel.Text = ResUtil.GetString( "StatusText_CartDownload" );
			UpdateLabel.CssClass = "edit_success";
		}

		private void PrintItems() {
			// Passing false keeps the request running instead of ending it with a thread abort.
			Response.Redirect ( GetSearchUrl(), false );
		}

		private string GetSearchUrl() {
			// Builds the web print query URL; QY carries the URL-encoded cart search expression,
			// and MF selects the message file for the current culture.
			string url =
				GenieAppConfig.Instance.GetWebApplicationHostUrl()
				+ Keys.WppDll()
				+ "?"
				+ "&QY=" + Server.UrlEncode(RidQueryString)
				+ "&TN=Catalog&RF=WebPrint&CS=1"
				+ "&AC=QBE_QUERY"
				+ "&BG=ffffff&FG=000000"
				+ "&MF=" + ResUtil.GetCultureMsgFile( true );
			return url;
		}

		/// <summary>
		/// Fixup back hyperlink information.
		/// </summary>
		private void ConstructHyperlinks() {

			// -Back To Search Screen-
			string GenieKey = textbaseName + "_DbtwLastResult";
			// Cookies named after the textbase plus a suffix hold the last results and full-record
			// URLs; a cookie here replaces the back-to-results link chosen from the session flag.
			if ( Request.Cookies[ GenieKey ] != null && Request.Cookies[ GenieKey ].Value != "" ) {
				BackToSearchResults.NavigateUrl = Request.Cookies[ GenieKey ].Value;
				BackToSearchResults.Visible = true;
				BackToSearchResultsImage.Visible = true;
			}

			// -Back To Full Record-
			GenieKey = textbaseName + "_DbtwFullRecord";
			if ( Request.Cookies[ GenieKey ] != null && Request.Cookies[ GenieKey ].Value != "" ) {
				BackToFullRecord.NavigateUrl = Request.Cookies[ GenieKey ].Value;
				BackToFullRecord.Visible = true;
				BackToFullRecordImage.Visible = true;
			}
		}

		protected static void SetInitialFocus(Control ctrl) {
			StringBuilder sb = new StringBuilder();

			sb.Append("<script language='JavaScript'>");
			sb.Append("function SetInitialFocus()");
			sb.Append("{");
			sb.Append("   document.");

			// Walks up the parents until it reaches the enclosing HtmlForm, whose client ID the
			// script uses to find the control by its unique name.
			Control form = ctrl.Parent;
			while (form.GetType() != typeof(HtmlForm)) {
				form = form.Parent;
			}
			sb.Append(form.ClientID);

			sb.Append("[\'");
			sb.Append(ctrl.UniqueID);
			sb.Append("\'].focus();");
			sb.Append("}");
			sb.Append("window.onload = SetInitialFocus;");
			sb.Append("</script>");

			// The script is registered under the key "InitialFocus", so in a request that sets
			// focus more than once only the first registration is emitted.
			ctrl.Page.ClientScript.RegisterClientScriptBlock(typeof(opac_cart),"InitialFocus", sb.ToString());
		}

		/// <summary>
		/// Field name that HasContent joins with "_Column" to choose the column it checks.
		/// </summary>
		protected string CurrentField;

	} // class
} // namespace
