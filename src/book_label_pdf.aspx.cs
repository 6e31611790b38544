using System;
using System.Data;
using System.Text;
using System.Xml;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using System.Xml.XPath;

using ComponentArt.Web.UI;

using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for book_label.
	/// </summary>
	public class BookLabel : System.Web.UI.Page
	{
		/// <summary>
		/// Used when the request carries no TextbaseName.
		/// </summary>
		private string currentTextbaseName = "Catalog"; // will be Catalog OR Serials only
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Button BackButton;
		private string labelName = "";
		private string sessionID = "";

		protected Label lblStartLabel;
		protected Label lblNote;
		protected Label lblLeftRight;
		protected Label Label4;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Left;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Top;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Bottom;
		
		private int labelIndex;
		protected Panel Panel1;
		protected TextBox TextBox1;
		protected Panel Panel3;
		protected Button Submit;
		protected Button Button1;
		protected Button MarkAsRouted;
		protected Button BackToStatistics;
		protected ReportSelection ReportSelection1;
		private XmlDocument XmlDoc;
		private NameTable nt;
		private XmlNamespaceManager nsmgr;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// get resource text from Genie.Res.en-US.resx
			lblStartLabel.Text = ResUtil.GetString("LabelText_LabelStart");
			lblNote.Text = ResUtil.GetString("LabelText_Note");
			lblLeftRight.Text = ResUtil.GetString("LabelText_LabelLeftRight");
			Submit.Text = ResUtil.GetString("ButtonText_Submit");
			MarkAsRouted.Text = ResUtil.GetString("ButtonText_MarkAsRouted");
			BackToStatistics.Text = ResUtil.GetString("ButtonText_BackToStatistics");
			
			if ((Request.Params["TextbaseName"]!=null) && (Request.Params["TextbaseName"]!=""))
			{
				currentTextbaseName = Request.Params["TextbaseName"];
			}

			// parse the session id
			if ((Request.Params["SessionID"]!=null) && (Request.Params["SessionID"]!=""))
			{
				sessionID = Request.Params["SessionID"];
			}
				
			// Setup the NameTable and XmlNamespaceManager for parsing the results
			// of the XML query operations.
			nt = new NameTable();
			nsmgr = new XmlNamespaceManager(nt);
			nsmgr.AddNamespace("inm","http://www.evdanix.com/webpublisher/query");
	
			// LabelName is required; without it an error is written and nothing else loads.
			if ((Request.Params["LabelName"]!=null) && (Request.Params["LabelName"]!=""))
			{
				labelName = Request.Params["LabelName"];

				// An empty sessionID means a call from the cart, so the label must exist in the
				// cart section of the application config; otherwise it must exist in the reports
				// config. Only an exception from the check stops the page.
				try
				{
					// Check for Label name entry and if it's valid

					// only do this check if called from the Cart page
					// if sessionID is null, then this page is called from Cart page
					if (sessionID == "")
					{
							//Restricted to LibraryCart textbase
							LabelsConfig.Instance.IsLabelExist(labelName, "&lt;LibraryCart&gt;", GenieAppConfig.Instance.AppConfigFile);
					}
					else
					{
							// if sessionID is not null, then this page is called from Results, Hitlist, or HLItem page
							// look in the Report repository file
							//	restricted to item textbase only
							LabelsConfig.Instance.IsLabelExist(labelName, "&lt;inmg:ReportList&gt;", ReportsConfig.Instance.ReportsConfigFile);
					}
				}
				catch (Exception exc)
				{
					// no ReportSelection displayed, no need to display the message twice
					if (sessionID != "")
					{
						BackButton.Visible = false;
					}
					else
					{
						ReportSelection1.Visible = false;
					}

					Response.Write(Utils.FormatErrorDisplay(Server.HtmlEncode(exc.Message)));
					Utils.LogErrors(exc);		// do not display error in Production mode, instead will log them.
					return;
				}
			}
			else
			{
				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_LabelNameMissing")));
				return;
			}

			if ((Request.Params["Type"]!=null) && Request.Params["Type"].ToLower()=="statistics")
			{
				BackToStatistics.Visible = true;
			}
			else
			{
				BackToStatistics.Visible = false;
			}

			// On the first request the page's own path and search query, less xm and xe, are saved
			// in the session; Submit_Click builds its redirect from this.
			if (this.IsPostBack == false)
			{
				// Extract the search parameters from the current querystring
				string referralPath = Utils.BuildSearchQueryString(Request);

				// Remove the xm and xe parameters from the search query results
				QueryCollection qc = new QueryCollection(referralPath);
				qc.RemoveParam("xm");
				qc.RemoveParam("xe");

				referralPath = qc.ToString();
		
				// Use the set query retrieval to rebuild the querystring
				string returnPath = Request.Path;
				returnPath += "?";
				returnPath += referralPath;

				// Store the query string in the session object so that subsequent postbacks can accurately rebuild the page
				Session["LabelRequest"]= returnPath;
				
				// LabelIndex is 1-based in the request and made 0-based here: 5 gives 4, while 0
				// or -3 give 0. A non-numeric or out-of-range value also gives 0 and is logged.
				if (!string.IsNullOrEmpty(Request.Params["LabelIndex"]))
				{
					try
					{
						labelIndex = System.Convert.ToInt32(Request.Params["LabelIndex"]);
						labelIndex--; // using zero-baseing in the load and comparison below...
						if (labelIndex<0) labelIndex = 0;
					}
					catch (Exception labelexc)
					{
						// disable display of this exception - bad parameter in request
						labelIndex = 0;
						Trace.Warn(labelexc.Message);

						// log the error
						Utils.LogErrors(labelexc);
					}
				}

				// The box shows the 1-based position; on postback it keeps what the user typed.
				TextBox1.Text = (labelIndex+1).ToString();
				this.DataBind();
			}

			try
			{
				// Read back on every request, so after a postback the user's entry sets the start
				// position; a non-number throws and is reported below.
				labelIndex = System.Convert.ToInt32(TextBox1.Text) - 1;

				LabelInfo labelInfo = LabelsConfig.Instance.GetLabelInfo(labelName);
				if (labelInfo != null)
				{
					Left.Value = labelInfo.LeftMargin;
					Top.Value = labelInfo.TopMargin;
					Bottom.Value = labelInfo.BottomMargin;
				}

				LoadLabels(labelInfo);
				// ReportSelection appears only for calls with a session ID; the cart case gets
				// BackButton instead.
				if (sessionID != "")
				{
					ReportSelection1.SetupList(currentTextbaseName, labelName, sessionID, IsPostBack);
					BackButton.Visible = false;
					ReportSelection1.Visible = true;
				}
				else
				{
					ReportSelection1.Visible = false;
					BackButton.Visible = true;
				}
			}
			catch (Exception exc)
			{
				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_RecordLoad") + "<br />" + HttpUtility.HtmlEncode(exc.Message)));
				Utils.LogErrors(exc);		// do not display error in Production mode, instead will log them.
				return;
			}

			MarkAsRouted.Visible = ShowMarkAsRoutedButton();
		}

		#region Web Form Designer generated code

		/// <summary>
		/// Each label placed takes the next position from labelIndex onward, so records that print
		/// nothing leave no gap.
		/// </summary>
		private void LoadLabels(LabelInfo labelInfo)
		{
			string wppResponse;
			// build branch location filter
			string constraintStr = BranchLocationConstraint();
			// Without a session ID the labels come from the cart query; otherwise from the query
			// saved in the session under that ID, with RF set to the label's form when it has one.
			// A missing or empty saved query throws and Page_Load reports it.
			if (sessionID == "") 
			{
				//Construct WPP request from Construct WebPublisherPROrequest function
				wppResponse = Utils.BuildCartQueryString(labelInfo.FormName, true);
			} 
			else 
			{
				if (Session[sessionID] != null)
				{
					if (Session[sessionID].ToString() != "")
					{
						QueryCollection queryCol = new QueryCollection((string)Session[sessionID]);
						if (labelInfo.FormName != "")
						{
							queryCol.ReplaceParamVal("RF", labelInfo.FormName);
							
						}
						wppResponse = queryCol.ToString();
					}
					else
					{
						throw new Exception(ResUtil.GetString("ErrorText_SessionID", sessionID));
					}
				}
				else
				{
					throw new Exception(ResUtil.GetString("ErrorText_SessionID", sessionID));
				}
			}
			
			XmlDoc = Utils.WppRequest(wppResponse);
			// A null result yields no labels and no error.
			if (XmlDoc == null) return;

			// set up Autoincrement of item numbers, etc
			Utils.ApplyFunctions(XmlDoc, currentTextbaseName, null, labelName);
			
			XmlNodeList RecordNodes = XmlDoc.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
			
			// Display each record
			foreach(XmlNode node in RecordNodes)
			{
				if (node != null)
				{
					// page has requested item data
					if (labelInfo.HasItem)
					{	
						// When item data is requested, a record without a CatID gets no label.
						XmlNode catIdNode = node.SelectSingleNode("inm:CatID", nsmgr);
						if ((catIdNode != null) && (catIdNode.InnerText != ""))
						{
							// One item query per record: find on UserItemCatID equal to the CatID,
							// followed by the location constraint when there is one.
							string itemRequest = "AC=QBE_QUERY&TN=" + ItemTextbase.TextbaseName;
							
							if (constraintStr.Length == 0)
							{
								itemRequest += "&QY=find '" + ItemTextbase.UserItemCatID + "'=" + catIdNode.InnerText;
							}
							else
							{
								itemRequest += "&QY=find '" + ItemTextbase.UserItemCatID + "'=" + catIdNode.InnerText + constraintStr;
							}

							XmlDocument XmlRecordSet = Utils.WppRequest(itemRequest);
							XmlNodeList itemNodes = XmlRecordSet.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);

							if ((itemNodes != null) && (itemNodes.Count > 0))
							{
								// One label per matching item; when call numbers are required,
								// items without one are skipped.
								foreach (XmlNode itemNode in itemNodes)
								{
									if (labelInfo.ItemCallNumberRequired)
									{
										if (HasItemCallNumber(itemNode, nsmgr)) 
										{
											PopulateLabelControl(labelInfo, labelIndex, node, itemNode);
											labelIndex++;
										}
									}
									else
									{
										PopulateLabelControl(labelInfo, labelIndex, node, itemNode);
										labelIndex++;
									}
								}
							}
							else
							{
								// With no items found, a record-only label prints only when call
								// numbers are not required and no location constraint narrowed the
								// item query.
								if ((labelInfo.ItemCallNumberRequired == false) && (constraintStr.Length == 0))
								{
									PopulateLabelControl(labelInfo, labelIndex, node, null);
									labelIndex++;
								}
							}
						}
					}
					else
					{
						// Without item data no call number can be checked, so labels that require
						// one print nothing.
						if (labelInfo.ItemCallNumberRequired == false)
						{
							PopulateLabelControl(labelInfo, labelIndex, node, null);
							labelIndex++;
						}
					}
				}
			}
		}

		private void PopulateLabelControl(LabelInfo labelInfo, int lblIndex, XmlNode node, XmlNode itemNode)
		{
			// Load control from control library (aspx user control)
			BookLabelControl bookLabelControl = (BookLabelControl)LoadControl("./UserControls/BookLabelControl.ascx");

			if (bookLabelControl != null) 
			{
				try
				{
					// Dynamically add control to place holder on form
					Form1.Controls.Add(bookLabelControl);

					// Populate control with data
					bookLabelControl.CreateControls(labelInfo, lblIndex, node, itemNode, currentTextbaseName);
				}
				catch (Exception exc)
				{
					// Logged here and rethrown with the message only, so Page_Load shows its
					// RecordLoad error and stops; labels already added stay on the page.
					Utils.LogErrors(exc);
					// display the error to user & throw it
					throw new Exception(exc.Message) ;
				}
			}
		}

		protected override void OnInit(EventArgs e)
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
			this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
			this.Submit.Click += new System.EventHandler(this.Submit_Click);
			this.MarkAsRouted.Click += new System.EventHandler(this.MarkAsRouted_Click);
			this.BackToStatistics.Click += new System.EventHandler(this.BackToStatistics_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void BackButton_Click(object sender, System.EventArgs e)
		{
			if (labelName!="")
			{
				// The label name goes back to the cart as its Type.
				Response.Redirect("catalog_cart.aspx?Type=" + labelName);
			}
			else
			{
				Response.Redirect("catalog_cart.aspx");
			}
		}

		private void Submit_Click(object sender, System.EventArgs e)
		{
			
			string referralPath = "";

			if (Session["LabelRequest"] != null)
			{
				if ((string)Session["LabelRequest"] != "")
				{
					referralPath = (string)Session["LabelRequest"];
				}
			}

			// Strip off the "Start at" and keep everything else.
			QueryCollection qc = new QueryCollection(referralPath);
			// Drops the old start position so only the new one is appended: a saved path ending in
			// LabelIndex=3 with 7 in the box redirects with LabelIndex=7. Page_Load has already
			// run for this postback; the redirect replaces its output.
			qc.RemoveParam("LabelIndex");
			referralPath = qc.ToString();

			Response.Redirect(referralPath + "&LabelIndex=" + TextBox1.Text);
		}

		/// <summary>
		/// True only for an item whose call-number element exists and has text.
		/// </summary>
		private static bool HasItemCallNumber(XmlNode itemNode, XmlNamespaceManager nsmgr)
		{
			bool outValue = false;
			if (itemNode != null)
			{
				XmlNode itemCallNumberNode = itemNode.SelectSingleNode("inm:" 
					+ ItemTextbase.UserItemCallNumber, nsmgr);
				if ((itemCallNumberNode != null) && (!String.IsNullOrEmpty(itemCallNumberNode.InnerText)))
				{
					outValue = true;
				}
			}
			return outValue;
		}
		private string BranchLocationConstraint()
		{
			string constraintStr = "";
			string[] constraintStrings = Keys.GetQueryConstraint(currentTextbaseName);
			if (constraintStrings != null)
			{
				// Expects at least four entries: [1] the logical operator and [2] the field, both
				// with "=" removed, and [3] the location value.
				string searchField = constraintStrings[2].Replace("=", "");
				// Global setting for location query constraint
				if (searchField == CatalogTextbase.UserCatLocation)
				{
					// Only a constraint on the catalog location field is carried over, retargeted
					// to the item location field; slashes in the value get spaces, so "A/B"
					// becomes "A / B".
					string logicalOp = constraintStrings[1].Replace("=", "");
					string deepCatLocationStr = constraintStrings[3].Replace("/", " / ");

					constraintStr = " " + logicalOp + " '" + ItemTextbase.UserItemLocation + "'" 
						+ deepCatLocationStr;
				}
			}

			// If the query constraint is not defined, check the web.config setting.
			if ((constraintStr == "") &&(Evdanix.Genie.Utilities.GenieAppConfig.ApplyQueryFilters))
			{
				// Fallback when no constraint applies: the location cookie gives " AND
				// 'UserItemLocation'=value"; an empty cookie leaves no constraint.
				string deepQueryFilterLocationStr = Utils.GetUserLocationCookie("QueryFilterLocation");
				if (deepQueryFilterLocationStr != "")
				{
					constraintStr = " AND '" + ItemTextbase.UserItemLocation + "'=" + deepQueryFilterLocationStr;
				}
			}

			return constraintStr;
		}

		private bool ShowMarkAsRoutedButton()
		{
			bool outValue = false;
			// Shown only for the serial textbase when the label's MarkAsRouted attribute is "true"
			// in any letter case.
			if ((currentTextbaseName == SerialTextbase.TextbaseName) &&
				(LabelsConfig.Instance.GetLabelAttribute(labelName, "MarkAsRouted").ToLower() == "true"))
			{
				outValue = true;
			}

			return outValue;
		}

		private void MarkAsRouted_Click(object sender, System.EventArgs e)
		{
			// Get the textbase and call the MarkAsRouted method
			SerialTextbase textbase = new SerialTextbase();
			// XmlDoc is set by LoadLabels during this postback's Page_Load; it is null when no
			// query result was loaded.
			string errorStr = textbase.MarkAllAsRouted(XmlDoc);
			// if it's not success, the error string will be returned, so show it on the screen
			if (errorStr != "")
			{
				Response.Write(errorStr);
			}
		}
		private void BackToStatistics_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("statistics_report.aspx");
		}

		protected static string PageTitle 
		{
			get
			{
				return (ResUtil.GetString("PageTitle_PrintedLabels"));
			}
		}
	}
}
