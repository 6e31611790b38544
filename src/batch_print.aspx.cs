using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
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
	/// Summary description for batch_print.
	/// </summary>
	public class batch_print : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label StatusMessage;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		private string  currentTextbaseName;
		private string  currentReportName;
		private string	currentSessionID;

		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Left;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Top;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Footer;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Header;
		protected System.Web.UI.HtmlControls.HtmlInputHidden Bottom;
		protected Button MarkAsRouted;
		protected Button BackToStatistics;
		protected Button BackToCart;
		protected Label referrer;
		protected ReportSelection ReportSelection1;

		public bool errorDisplayed;
		private XmlDocument queryResult;
		private XmlNamespaceManager nsmgr;
		private NameTable nt;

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
			this.Load += new System.EventHandler(this.Page_Load);
			this.MarkAsRouted.Click += new System.EventHandler(this.MarkAsRouted_Click);
			this.BackToStatistics.Click += new System.EventHandler(this.BackToStatistics_Click);
			this.BackToCart.Click += new System.EventHandler(this.BackToCart_Click);
		}

		/// <summary>
		/// Without both TextbaseName and ReportName the page returns at once and builds nothing
		/// further.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Check for the page paramters
			if ((Request.Params["TextbaseName"]==null) || (Request.Params["TextbaseName"]=="")) return;
			if ((Request.Params["ReportName"]==null) || (Request.Params["ReportName"]=="")) return;

			if ((Request.Params["Type"]!=null) && Request.Params["Type"].ToLower()=="statistics")
			{
				BackToStatistics.Visible = true;
			}
			else
			{
				BackToStatistics.Visible = false;
			}

			if (!IsPostBack)
			{
				// The referrer is captured on the first request only and carried through postbacks
				// by the label's view state.
				Uri referrerUri = Request.UrlReferrer;
				// A referrer is kept only when its scheme, host and port match this request; any
				// other referrer leaves the text empty, so BackToCart stays hidden.
				referrer.Text = (referrerUri != null
					&& String.Equals(referrerUri.GetLeftPart(UriPartial.Authority), Request.Url.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
					? referrerUri.AbsoluteUri : "";
			}

			// Matches "_cart" anywhere in the referrer, in any letter case, including its query
			// string.
			if (referrer.Text.ToLower().IndexOf("_cart") != -1)
			{
				BackToCart.Visible = true;
				ReportSelection1.Visible = false;
			}
			else
			{
				BackToCart.Visible = false;
			}

			errorDisplayed = false;

			currentTextbaseName = Request.Params["TextbaseName"];
			currentReportName = Request.Params["ReportName"];	// this is the name attribute of the report

			// set up namespace
			nt = new NameTable();
			nsmgr = new XmlNamespaceManager(nt);
			// DoQuery resolves its error XPath against these prefixes, so renaming one here breaks
			// that lookup.
			nsmgr.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");
			nsmgr.AddNamespace("inmRP", "http://www.evdanix.com/webpublisher/records-processed");
			
			try
			{
				// A report that is not ready surfaces as an exception; its message is
				// HTML-encoded, shown and logged, and the page stops.
				Evdanix.Genie.Utilities.Utils.CheckReportReadiness(currentReportName, "");
			}
			catch (Exception exc)
			{
				ReportSelection1.Visible = false;
				Response.Write(Utils.FormatErrorDisplay(Server.HtmlEncode(exc.Message)));
				Utils.LogErrors(exc);		// do not display error in Production mode, instead will log them.
				return;
			}

			// The query comes from one source only: QY in the request, else a SessionID from the
			// request, else the session ID stored for the textbase. With QY present,
			// currentSessionID stays null and the request query is used below.
			string queryString = "";
			string queryStr = Request.Params["QY"];
			// if there is real query string, then the list of reports to display will be generated based on the textbase represented by the query
			if (!string.IsNullOrEmpty(queryStr))
			{
				queryString = Utils.BuildSearchQueryString(Request);
			}
			else
			{
				// in this case, the list of reports to display will be generated based on the textbase defined by the user
				// it is the case for either Results or Hitlist pages user clicks on "Print" button
				if ((Request.Params["SessionID"]==null) || (Request.Params["SessionID"]==""))
				{
					// user clicks Print button on the input form, 
					// get the query info from <ReportRepository>.config based on the textbase
					currentSessionID = Utils.GetQuerySessionID(currentTextbaseName);

					// The error is written but loading goes on; with neither a session ID nor a
					// query string the method returns at the empty-query check.
					if (currentSessionID == "")
					{
						Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_NoSessionQuery")));
					}
				}
				else
				{
					currentSessionID = Request.Params["SessionID"];
				}
			}

			// The selection list is set up before the query, so it is built even when no query is
			// found.
			ReportSelection1.SetupList(currentTextbaseName, currentReportName, currentSessionID, this.IsPostBack);
			
			string reportFormName = ReportsConfig.Instance.GetReportAttribute(currentReportName, "Form");
			QueryCollection queryCol = null;
			if (!string.IsNullOrEmpty(currentSessionID))
			{
				queryCol = new QueryCollection((string)Session[currentSessionID]);
			}
			else if (queryString != "")
			{
				queryCol = new QueryCollection(queryString);
			}
			if (queryCol != null)
			{
				// RF is overwritten with the report's Form attribute whichever source the query
				// came from.
				queryCol.ReplaceParamVal("RF", reportFormName);
				queryString = queryCol.ToString();
			}

			if (string.IsNullOrEmpty(queryString)) return;
	
			// Pick up footer saved from CSS Style sheet defined in Report repository(Genie.ReportsRepository.config)
			string footer = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PrintFooter");
			if (footer != null) Footer.Value = footer;

			// Pick up header saved from CSS Style sheet defined in Report repository(Genie.ReportsRepository.config)
			string header = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PrintHeader");
			if (header != null) Header.Value = header;

			try
			{
				// Order matters: ApplyFunctions changes queryResult in place before grouping and
				// paging read it, and CreatePrintList reads the field, so it must be assigned
				// first.
				queryResult = DoQuery(queryString);
				Utils.ApplyFunctions(queryResult, currentTextbaseName, currentReportName, null);

				System.Data.DataTable	CalculationTable;
				CalculationTable = Utils.AdjustGroupByData(queryResult, currentTextbaseName, currentReportName);

				ArrayList printListAry = CreatePrintList();
				PopulateBatchPrintControl(printListAry, CalculationTable);
				// Databinding to regenerate the html lost due to last post.
				this.DataBind();
			}
			catch (Exception exc)
			{
				ReportSelection1.Visible = false;

				Response.Write(Utils.FormatErrorDisplay(Server.HtmlEncode(exc.Message)));
				Utils.LogErrors(exc);		// do not display error in Production mode, instead will log them.
				return;
			}

			// Reached only after a successful query; every error path above returns before this
			// visibility is set.
			MarkAsRouted.Visible = ShowMarkAsRoutedButton();
		}

		/// <summary>
		/// With a Form attribute the query string is sent as a GET to the host URL plus
		/// Keys.WppDll() and the response is parsed as XML; without one, a summary query is built
		/// from the report's key and sort fields.
		/// </summary>
		private XmlDocument DoQuery(string xmlURI)
		{
			XmlDocument queryResult = new XmlDocument();
			// Check to see if need to pass a format name
			string reportFormName = ReportsConfig.Instance.GetReportAttribute(currentReportName, "Form");
			if (reportFormName != string.Empty)
			{
				// create a web request
				string wppResponse = GenieAppConfig.Instance.GetWebApplicationHostUrl() 
					+ Keys.WppDll() + "?" + xmlURI;

						
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wppResponse);
				req.Credentials = Keys.GetCredentials();
						
				// create a web response
				HttpWebResponse res = (HttpWebResponse)req.GetResponse();

				// load the report request from the web response
				queryResult.Load(res.GetResponseStream()); 
						
				res.Close();  
			}
			else
			{
				// Build query parameters using the information in the report config file
						
				// get the fields to accumulate the summary on
				string keyFields = Utils.CollectSummaryReportKeyFields(currentTextbaseName, currentReportName);

				// get the fields to sort by
				string sortFields = Utils.CollectSummaryReportSortFields(currentTextbaseName, currentReportName);

				// create the magic XmlDocument
				string mergedFilter = Utils.BuildXmlQueryInput(currentTextbaseName, xmlURI, keyFields, sortFields);

				// make the service request
				queryResult = Utils.XmlWppRequest(mergedFilter);

				// An inm:Error element in the result becomes an exception, so Page_Load's handler
				// shows its text.
				XmlNode errorNode = queryResult.SelectSingleNode("inmRP:Results/inm:Error", nsmgr);
				if (errorNode != null)
				{
					throw new Exception(errorNode.InnerText);
				}
			}

			return queryResult;
		}

		/// <summary>
		/// Populates the batch print control that has been dynamically added.
		/// </summary>
		/// <param name="docList">ArrayList containing XmlDocument(s) that should be included in the print control.</param>
		private void PopulateBatchPrintControl(ArrayList docList, DataTable CalculationTable)
		{
			// One user control per document; a failure is written and logged for that document and
			// the loop moves on to the next.
			for (int i=0; i<docList.Count; i++)
			{
				try 
				{
					// Load control from control library (aspx user control)
					BatchPrintControl batchPrintControl = (BatchPrintControl)LoadControl("./UserControls/BatchPrintControl.ascx");

					if (batchPrintControl != null) 
					{
						// Dynamically add control to place holder on form
						Form1.Controls.Add(batchPrintControl);
					
						// Populate created user controls with data
						batchPrintControl.SetupReportData(currentTextbaseName, currentReportName, (XmlDocument)docList[i], CalculationTable);
						// Breaks go between documents only: three documents give two break divs.
						if (i != (docList.Count-1))
						{
							Label myLabel = new Label();
							// Label renders Text without encoding, so this markup reaches the page
							// as a div.
							myLabel.Text = "<div style=\"PAGE-BREAK-AFTER:always\">&nbsp;</div>";
							Form1.Controls.Add(myLabel);
						}
					}
				}
				catch (Exception exc)
				{
					Response.Write(Utils.FormatErrorDisplay(Server.HtmlEncode(exc.Message)));
					Utils.LogErrors(exc);		// do not display error in Production mode, instead will log them.
				}
			}
		}

		/// <summary>
		/// Create list of XmlDocuments to print.
		/// The list will contain all hit records or only the records in the current page
		/// depending upon user selection.
		/// </summary>
		/// <returns></returns>
		private ArrayList CreatePrintList()
		{
			// Reads the queryResult field, which Page_Load must set first.
			return Utils.CreatePageList(currentTextbaseName, currentReportName, queryResult);
		}

		private bool ShowMarkAsRoutedButton()
		{
			bool outValue = false;
			// Shown only for the serial textbase when the report's MarkAsRouted attribute is
			// "true" in any letter case.
			if ((currentTextbaseName == SerialTextbase.TextbaseName) &&
				(ReportsConfig.Instance.GetReportAttribute(currentReportName, "MarkAsRouted").ToLower() == "true"))
			{
				outValue = true;
			}

			return outValue;
		}

		private void MarkAsRouted_Click(object sender, System.EventArgs e)
		{
			// Get the textbase and call the MarkAsRouted method
			SerialTextbase textbase = new SerialTextbase();
			// Click handlers run after Page_Load, so queryResult holds this postback's query
			// result; it is null if Page_Load returned before the query.
			string errorStr = textbase.MarkAllAsRouted(queryResult);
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
		private void BackToCart_Click(object sender, System.EventArgs e)
		{
			// Go back to the page of the user control.
			Response.Redirect( referrer.Text );			
		}

		protected string PageTitle 
		{
			get
			{
				return (Evdanix.Genie.Utilities.GenieFieldMaps.Instance.HistoryLink(currentTextbaseName) + " " + Evdanix.Genie.Utilities.ResUtil.GetString("HeaderText_Report"));
			}
		}
	}
}
