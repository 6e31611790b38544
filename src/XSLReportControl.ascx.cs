/*
 * Shows one page of query results as HTML by running an XSLT stylesheet over XML fetched from a
 * query service, and adds breadcrumb, back, previous/next and cart links around it. The host must
 * call SetReportData before Load to supply the report name, textbase, session key and XSLT
 * arguments; a config failure there is kept in reportConfigError and makes Page_Load show only an
 * error. On first load DoQuery takes the query from the request, or from the query string saved in
 * Session under the session key, fetches the XML and reads its paging counts into fields.
 * XslReportTransform then hands the document, stylesheet and arguments to the Xml control, and
 * SetNextPrev builds links from those fields. Session entries "LastResult" and "FullRecord" hold
 * list and single-record URLs, and "CatalogCart" feeds the cart extension object.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using Saxon.Api;
using System.Drawing;

using Evdanix.Genie.Utilities;
using Evdanix.Genie;
namespace Evdanix.Genie
{
	public class XSLReportControl : System.Web.UI.UserControl
	{
		/// <summary>
		/// ASP.NET fills these protected control fields from server controls with matching IDs in
		/// the markup; renaming one on only one side leaves it null.
		/// </summary>
		protected System.Web.UI.WebControls.Image BackToSearchResultsImage;
		protected System.Web.UI.WebControls.Label lblBreadTrailLocation;
		protected System.Web.UI.WebControls.Label SummaryStatus;
		protected System.Web.UI.WebControls.Label LinkSpacerTop;
		protected System.Web.UI.WebControls.Xml XmlReportTransform;
		protected System.Web.UI.WebControls.Label LinkSpacerBot;
		protected System.Web.UI.WebControls.HyperLink PrevLinkTop;
		protected System.Web.UI.WebControls.HyperLink NextLinkTop;
		protected System.Web.UI.WebControls.HyperLink PrevLinkBot;
		protected System.Web.UI.WebControls.HyperLink lnkSearchPage;
		protected System.Web.UI.WebControls.HyperLink BackToSearchResults;
		protected System.Web.UI.WebControls.HyperLink NextLinkBot;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.LinkButton lnkOpacCart;
		protected System.Web.UI.WebControls.Panel GeneralHeaderPanel;
		protected System.Web.UI.WebControls.Panel ReportContent;
		protected System.Web.UI.WebControls.Image imgCorpLogo;

		/// <summary>
		/// Query string without host or page, built by DoQuery and reused as the base for every
		/// previous/next link and the stylesheet's QueryString parameter.
		/// </summary>
		protected string XmlUri;
		protected int CurrPage;
		protected XsltArgumentList XsltArgs;
		protected int ParamSp; // set position
		protected int SetCount; // number of record returned by WPP
		protected int CurrentPage; // current page number USER IS VIEWING
		protected int PageCount; // TOTAL PAGES AVAILABLE IN SET
		// A PAGE IS A GROUP OF RECORDS (YOU MIGHT GET MORE THAN 50 RECORDS IN A SET BUT YOU WILL ONLY
		//HAVE 50 IN A PAGE BY DEFAULT UNLESS USER HIT NEXT PAGE
		protected int PageSize; // number of records displayed per page
		/// <summary>
		/// setEntry attributes of the first and last Record in the response, read only when
		/// TotalRecs is non-zero, so both stay 0 for an empty result. Convert.ToInt16 throws
		/// OverflowException above 32767.
		/// </summary>
		protected int SetEntryFirst;
		protected int SetEntryLast;
		protected string Action;
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.Image imgLeadLinks;
		protected Evdanix.Genie.ReportSelection ReportSelection1;
		protected System.Web.UI.WebControls.Label FullDisplay;
		/// <summary>
		/// Total hit count, taken from the Recordset queryCount attribute.
		/// </summary>
		protected int TotalRecs;

		/// <summary>
		/// These three are set by SetReportData and must be set before Page_Load runs.
		/// </summary>
		private string currentTextbaseName;
		private string currentReportName;
		private string sessionID;

		//OPAC Specific
		private bool isOpac;
		/// <summary>
		/// Set by Page_Load before DoQuery, which uses them to stamp Type into the saved
		/// result-list URL.
		/// </summary>
		private bool isOpacItems;
		private bool isOpacLoans;
		/// <summary>
		/// Empty means no config error; otherwise holds the exception message from SetReportData.
		/// </summary>
		private string reportConfigError="";

		/// <summary>
		/// Used when neither the MR parameter nor the report's PageSize column gives a size.
		/// </summary>
		private static readonly int DefaultPageSize = 20;

		protected override void OnInit(EventArgs e)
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
			base.Load += new System.EventHandler(this.Page_Load);
			lnkOpacCart.Click += new System.EventHandler(this.lnkOpacCart_Click);

		}

		#region Event Handlers
		/// <summary>
		/// Builds the search breadcrumb, chooses the OPAC mode, handles the config-error case, and
		/// on first load only runs the query and paging links. Report selection and print-friendly
		/// layout are applied on every load.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// A hidden control returns at once, so no query is sent.
			if (this.Visible == false)
			{
				return;
			}
			// True while no '?' has been appended, choosing '?' or '&' for the next parameter.
			// With Type=x, Receiving set and query screen Q the link is
			// ../TB_Search.aspx?Type=x&Receiving="true"&QueryScreen=Q.
			bool extra_URLParm = true;

			string searchLink = "../" + currentTextbaseName + "_Search.aspx";

			if((Request.Params["Type"]!= null) && (Request.Params["Type"] != ""))
			{
				searchLink += "?Type=" + Request.Params["Type"];
				extra_URLParm = false;
			}

			if((Request.Params["Receiving"]!= null) && (Request.Params["Receiving"] != ""))
			{
				// The user came from the OPAC_Cart's Issuance view to see the issues they checked in.
				if(extra_URLParm == true)
				{
					searchLink += "?Receiving=\"true\"";
					extra_URLParm = false;
				}
				else
				{
					searchLink += "&Receiving=\"true\"";
				}
			}

			if(Utils.GetQueryScreenName(currentTextbaseName) != null)
			{
				if(extra_URLParm == true)
				{
					searchLink += "?";
				}
				else
				{
					searchLink += "&";
				}

				// Add On the Query Screen entry
				searchLink += "QueryScreen=" + Utils.GetQueryScreenName(currentTextbaseName);
			}

			lnkSearchPage.NavigateUrl = searchLink;

			lnkSearchPage.Text  = HistoryLink + " " + ResUtil.GetString("BreadCrumb_Search") + " ";

			// Look at the URL the user entered to determine whether or not this is an OPAC Report or not
			string URL = Request.Url.GetLeftPart(UriPartial.Path);
			// ---------------------------GENERAL OPAC----------------------------
			string parse;
			if(Request.Params["Type"] == null)
				parse = "";
			else
				parse = Request.Params["Type"].ToString().ToLower();

			// Order matters: "opacitems" and "opacloans" both contain "opac", so they must be
			// tested before the generic OPAC branch or they would match it. currentReportName must
			// be non-null here.
			if( parse == "opacitems" || currentReportName.ToLower().IndexOf("opacitems") != -1 || URL.ToLower().IndexOf("opac_items") != -1)
			{
				imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" + GenieAppConfig.MyLogoSource;
				imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;   

				imgCorpLogo.AlternateText = "Logo";
				// Replaces the textbase search link built above.
				lnkSearchPage.NavigateUrl = "../opac_items_search.aspx";

				if (Utils.GetQueryScreenName("OpacItems") != null)
					lnkSearchPage.NavigateUrl += "?QueryScreen=" + Utils.GetQueryScreenName("OpacItems");

				UpdateCartInfo();

				isOpacLoans = false;
				isOpacItems = true;
				isOpac = false;
			}
			else if(parse == "opacloans" || currentReportName.ToLower().IndexOf("opacloans") != -1 || URL.ToLower().IndexOf("opac_loans") != -1)
			{
				imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" + GenieAppConfig.MyLogoSource;
				imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;   

				imgCorpLogo.AlternateText = "Logo";
				// This link already carries Type=renew, so the query screen is joined with '&'.
				lnkSearchPage.NavigateUrl = "../opac_loans_search.aspx?Type=renew";

				if (Utils.GetQueryScreenName("OpacLoans") != null)
					lnkSearchPage.NavigateUrl += "&QueryScreen=" + Utils.GetQueryScreenName("OpacLoans");

				UpdateCartInfo();

				isOpacLoans = true;
				isOpacItems = false;
				isOpac = false;
			}
			else if(parse == "opac" || currentReportName.ToLower().IndexOf("opac") != -1 || URL.ToLower().IndexOf("opac") != -1)
			{
				imgCorpLogo.ImageUrl = Request.ApplicationPath + "/" + GenieAppConfig.MyLogoSource;
				imgCorpLogo.Visible = GenieAppConfig.ShowPowerBy;   

				imgCorpLogo.AlternateText = "Logo";
				lnkSearchPage.NavigateUrl = "../opac.aspx";

				if (Utils.GetQueryScreenName("Opac") != null)
					lnkSearchPage.NavigateUrl += "?QueryScreen=" + Utils.GetQueryScreenName("Opac");

				UpdateCartInfo();

				isOpacLoans = false;
				isOpacItems = false;
				isOpac = true;
			}
			else
			{
				lnkOpacCart.Visible = false;
				Image1.Visible = false;   
				imgCorpLogo.Visible = false;
    
				isOpac = false;
				isOpacItems = false;
			}
            
			// check if the request is from statistics

			if (Request["Type"] != null && Request["Type"].ToString().ToLower()=="statistics")
			{
				lnkSearchPage.NavigateUrl = "../statistics_report.aspx";
                lnkSearchPage.Text = ResUtil.GetString("BreadCrumb_Statistics") + " ";
			}

			// A config error hides the report parts and writes the error to the response before
			// any query is sent.
			if (reportConfigError != "")
			{
				System.Web.UI.HtmlControls.HtmlTableCell report_border = (System.Web.UI.HtmlControls.HtmlTableCell)Page.FindControl("report_border");

				if (report_border != null)
				{
					report_border.Attributes.Add("class","report_border");
				}

				ReportSelection1.Visible = false;
				ReportContent.Visible = false;
				BackToSearchResults.Visible = false;
				BackToSearchResultsImage.Visible = false;

				DataBind();
				Response.Write(Utils.FormatErrorDisplay(reportConfigError));
				return;
			}

			// On a postback DoQuery and SetNextPrev are skipped, so PageSize, counts and link
			// fields keep their default values.
			if (!IsPostBack)
			{
				// False means there was no query string or the stylesheet could not be set up;
				// print-friendly processing still runs so the border class is set.
				if (DoQuery() == false)
				{
					ProcessPrintFriendly();
					ReportSelection1.Visible = false;
					ReportContent.Visible = false;
					BackToSearchResults.Visible = false;
					BackToSearchResultsImage.Visible =false;
					this.DataBind();
					return;
				}
				// put code here that set the back next, etc only if not post back... queries etc done only when it's first time load
				ConstructHyperlinks();
				SetNextPrev();
			}
			// Runs after DoQuery, so on first load the report list reads the session query that
			// DoQuery just stored.
			ReportSelection1.SetupList(currentTextbaseName, currentReportName, sessionID, IsPostBack);

			ProcessPrintFriendly();
			DataBind();
		}
		#endregion

		/// <summary>
		/// Returns false for an empty query or a transform setup failure; a failed HTTP request or
		/// a missing Recordset attribute throws instead. Fills PageSize, the counts, the status
		/// text, the breadcrumb label and the session URLs.
		/// </summary>
		private bool DoQuery()
		{

			string QueryParams;
			// QY takes priority and XslQuery is the fallback; either one marks a new search rather
			// than paging.
			string qy = Request.Params["QY"];

			if (qy == null)
			{
				qy = Request.Params["XslQuery"];
			}

			QueryCollection qc;

			// A new search: the request's parameters become the query, saved under the session key
			// so later requests without QY reuse it.
			if ((qy != null) && (qy.Length != 0))
			{
				// get the querystring and store value
				QueryParams = Utils.BuildSearchQueryString(Request);

				qc = new QueryCollection(QueryParams);
				Session[sessionID] = qc.ToString();
			}
			else
			{
				// we already have a query string in the storage
				qc = new Utilities.QueryCollection((string)Session[sessionID]);
				// Only a missing ReportName is filled in. These edits change the local copy, not
				// the session value.
				if (string.IsNullOrEmpty(qc.GetParamVal("ReportName")))
				{
					qc.ReplaceParamVal("ReportName", currentReportName);
				}

				qc.ReplaceParamVal("XslQuery","true");
			}

			string paramMR = qc.GetParamVal("MR");
			if (paramMR != null)
			{
				// MR is the page size; a non-numeric value makes int.Parse throw.
				PageSize = int.Parse(paramMR);
			}
			else
			{
				PageSize = 0;
			}

			// MR absent or "0": take the report's PageSize column, else 20, and write it back into
			// MR so the request and later links carry it. With no MR and a blank column, MR
			// becomes 20.
			if (PageSize == 0)
			{
                DataRow dr = ReportsConfig.Instance.FindReportByName(currentTextbaseName, qc.GetParamVal("ReportName"));

				// PageSize if not already set will be set for each report that got processed for this resquest.
				if ((dr != null) && dr.Table.Columns.Contains("PageSize") && dr["PageSize"].ToString() != "")
				{
					PageSize = Int32.Parse(dr["PageSize"].ToString());
				}
				else // Use the default if PageSize is not defined
				{
					PageSize = DefaultPageSize;
				}

				qc.ReplaceParamVal("MR", PageSize.ToString());
			}
			XmlUri = qc.ToString(); 

			if (string.IsNullOrEmpty(XmlUri))
                return false;

			XmlDocument WppXml = WppRequest(XmlUri);

			// All paging values are attributes of the Recordset element in this namespace; a
			// missing one gives a null node and a NullReferenceException.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(WppXml.NameTable);
			nsmgr.AddNamespace("inm", "http://www.evdanix.com/webpublisher/query");
			XmlNode setCount = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/@setCount", nsmgr);
			XmlNode queryCount = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/@queryCount", nsmgr);
			XmlNode page = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/@page", nsmgr);
			XmlNode pageCount = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/@pageCount", nsmgr);

			SetCount = Convert.ToInt32(setCount.InnerText);
            TotalRecs = Convert.ToInt32(queryCount.InnerText);
			CurrentPage = Convert.ToInt32(page.InnerText);
			PageCount = Convert.ToInt32(pageCount.InnerText);

			if (TotalRecs != 0)
			{
				XmlNode firstNode = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/inm:Record[position()=1]/@setEntry", nsmgr);
				XmlNode lastNode = WppXml.SelectSingleNode("/inm:Results/inm:Recordset/inm:Record[last()]/@setEntry", nsmgr);
				SetEntryFirst = Convert.ToInt16(firstNode.InnerText);
				SetEntryLast = Convert.ToInt16(lastNode.InnerText);

				// Reachable when the report config sets PageSize to 0; the whole result is then
				// one page.
				if (PageSize == 0)
				{
					PageSize = TotalRecs;
				}

			}
			// One is added for display, so setEntry 4 is shown as record 5.
			int displayFirst = SetEntryFirst + 1;

			// A page size of 1 is the single-record full display; any other size shows the record
			// total.
			if (PageSize != 1)
			{
				SummaryStatus.Text = ResUtil.GetString("LabelText_RecordsFound", new object[] {TotalRecs});

			}
			else 
			{
				SummaryStatus.Text = ResUtil.GetString("LabelText_RecordOf", new object[] {displayFirst, TotalRecs});
			}


			// The stylesheet is chosen by currentReportName, not by the ReportName in the query.
			if (XslReportTransform(WppXml, currentReportName, XmlUri) == false)
			{
                return false;
			}

            // List view: TotalRecords is dropped, the OPAC Type is stamped in, and the URL is
            // saved with the current total for the back link built by ConstructHyperlinks. XmlUri
            // itself changes, so the paging links also carry Type.
            if (PageSize > 1)
			{
				qc = new QueryCollection(XmlUri);
                qc.RemoveParam("TotalRecords");

				if (isOpac == true)
				{
					qc.ReplaceParamVal("Type", "opac");
				}
				else if (isOpacItems == true)
				{
					qc.ReplaceParamVal("Type", "OpacItems");
				}
				else if (isOpacLoans == true)
				{
					qc.ReplaceParamVal("Type", "OpacLoans");
				}

				XmlUri = qc.ToString();
				Session["LastResult"] = Request.ServerVariables["URL"] + "?" + XmlUri + "&TotalRecords=" + TotalRecs;

				lblBreadTrailLocation.Text = ResUtil.GetString("LabelText_SearchResults");
			}
			else if (PageSize == 1)
			{
				// only save to session if it's a result that give you 1 record at a time
				Session["FullRecord"] = Request.ServerVariables["URL"] + "?" + XmlUri;

				lblBreadTrailLocation.Text = ResUtil.GetString("LabelText_FullDisplay");

			}

            return true;
		}
        /// <summary>
        /// Loads the named stylesheet from the XSLreports folder, adds parameters and extension
        /// objects, and gives all three to the Xml control, which runs the transform when it
        /// renders. Any setup exception is logged, shown in SummaryStatus, and turned into false.
        /// </summary>
        private bool XslReportTransform(XmlDocument WppXml, string transformName, string XmlUri)
		{
			// try catch - club everything inside
			try
			{
				System.Xml.Xsl.XslTransform trans = new System.Xml.Xsl.XslTransform();
				string reportsFolder = Server.MapPath("./XSLreports/");
				string reportPath = Server.MapPath("./XSLreports/" + transformName);
				// transformName comes from the report name; a name such as "../x.xsl" resolves
				// outside the folder and is rejected.
				if (!IsWithinFolder(reportsFolder, reportPath))
				{
					throw new ArgumentException("The report stylesheet is not available.");
				}
				trans.Load(reportPath);

				// Reuses the argument list passed to SetReportData when there is one.
				if (XsltArgs == null) // we'll only get here when the report has not been ordered as yet.
				{
					XsltArgs = new XsltArgumentList() ;
				}

				// The stylesheet gets this page's URL with MR=1 and without SP or ReportName, so
				// it can link to one record, plus the message-format flags and the culture's
				// message file.
				QueryCollection qc = new QueryCollection(XmlUri);
				qc.ReplaceParamVal("MR","1");
				qc.RemoveParam("SP");
				qc.RemoveParam("ReportName");
				string queryString = Request.ServerVariables["URL"] + "?" + qc;

				//localized message file
				queryString += "&xm=1";
				queryString += "&xe=2";
				queryString += "&mf=" + ResUtil.GetCultureMsgFile(true);

				//BRIEF version of current query
				XsltArgs.AddParam("QueryString", "", queryString);

				// fix up to allow users to place URL within their XSLT
				//Now add Extension object..
				XslUrlCoding binder = new XslUrlCoding();
				// We add it with a namespace which should be used in the
				// stylesheet.
				XsltArgs.AddExtensionObject ("urn:xsltExtension-UrlCode", binder);
				
				// fix up to enable showing cart icons based on contents of cart
				DataTable cartItems = (DataTable)Session["CatalogCart"];
				// The session cart may be null; cart.IsInCart then returns false.
				cart cartObj = new cart(cartItems);
				XsltArgs.AddExtensionObject ("urn:xsltExtension-Cart", cartObj);

				XmlReportTransform.Document = WppXml;
				XmlReportTransform.TransformArgumentList = XsltArgs ;
				XmlReportTransform.Transform = trans;

			}
			catch (Exception te)
			{
				Utils.LogErrors(te);

				SummaryStatus.Visible = true;
				SummaryStatus.Text = ResUtil.GetString("ErrorText_TransformFailed") + te.Message;
				SummaryStatus.CssClass = "edit_error";
				return false;
			}

			return true;
		}

		/// <summary>
		/// The base folder is normalised to one trailing separator so a sibling such as XSLreports2
		/// does not pass. For example, XSLreports\..\web.config resolves to the parent folder and
		/// fails the prefix test; the comparison ignores case.
		/// </summary>
		private static bool IsWithinFolder(string baseFolder, string path)
		{
			string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

        /// <summary>
        /// Sends the query with xm=1 and xe=2 to the configured host and service path using the
        /// configured credentials, and parses the reply as XML. GetResponse throws WebException on
        /// an error status, and the exception reaches DoQuery's caller.
        /// </summary>
        private XmlDocument WppRequest(string QueryParams)
		{
			QueryParams = QueryParams + "&xm=1&";
			QueryParams = QueryParams + "xe=2&";

			string StrWebQuery = GenieAppConfig.Instance.GetWebApplicationHostUrl() + Keys.WppDll() + "?" + QueryParams;

			Trace.Write("StrWebQuery", StrWebQuery);
			HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(StrWebQuery);
			WebReq.Credentials = Keys.GetCredentials();
			HttpWebResponse WebResp = (HttpWebResponse)WebReq.GetResponse();
			XmlDataDocument xmlDoc = new XmlDataDocument();
			// With no resolver, external DTDs or entities named in the reply are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(WebResp.GetResponseStream());
			WebResp.Close();
			// return dataset of citations
			return xmlDoc;

		}
		/// <summary>
		/// The back-to-results link appears only in single-record view with a non-empty LastResult;
		/// list view hides it. With no LastResult its visibility stays as set in markup.
		/// </summary>
		private void ConstructHyperlinks()
		{
			if (Session["LastResult"] != null)
			{
				if (Session["LastResult"].ToString() != "")
				{
					if (PageSize > 1)
					{
						this.BackToSearchResults.Visible = false;
						this.BackToSearchResultsImage.Visible = false;
					}
					else
					{
						BackToSearchResults.NavigateUrl = Session["LastResult"].ToString();
						BackToSearchResults.Visible = true;
						BackToSearchResultsImage.Visible = true;
					}
				}
			}
		}
		/// <summary>
		/// Builds previous/next URLs by changing SP in XmlUri. For pages SP is a page number; for
		/// PageSize 1 it is a record position.
		/// </summary>
		private void SetNextPrev()
		{
			// setnextprev
			int LastPage = 0;

			if (PageSize > 0)
			{
				// Ceiling division: 45 records at 20 per page gives (45+19)/20 = 3.
				LastPage = (TotalRecs + PageSize - 1) / PageSize;
			}

			QueryCollection qc;
			int previous;

			// There is a previous link only when the first entry is past position 0 and the set is
			// non-empty.
			if ((SetEntryFirst > 0) && (SetCount != 0))
			{
				qc = new QueryCollection(XmlUri);

				previous = CurrentPage;

				previous--;
				if (PageSize == 1)
				{
					// With one record per page, setEntry 4 (shown as 5) gives previous SP 4 and
					// next SP 6, one either side of the displayed number.
					previous = this.SetEntryFirst;

				}

				qc.ReplaceParamVal("SP", previous.ToString());

				PrevLinkTop.Visible = true;
				PrevLinkBot.Visible = true;
				LinkSpacerTop.Visible = true;
				LinkSpacerBot.Visible = true;

				PrevLinkTop.NavigateUrl = Request.ServerVariables["URL"] + "?" + qc;
				PrevLinkBot.NavigateUrl = Request.ServerVariables["URL"] + "?" + qc;

				if (PageSize > 1)
				{
					PrevLinkTop.Text = ResUtil.GetString("LabelText_RecordsPrevious", new object[] {PageSize});
					PrevLinkBot.Text = ResUtil.GetString("LabelText_RecordsPrevious", new object[] {PageSize});
				}
				else
				{
					PrevLinkTop.Text = ResUtil.GetString("LabelText_RecordPrevious");
					PrevLinkBot.Text = ResUtil.GetString("LabelText_RecordPrevious");
				}
			}
			else 
			{
				PrevLinkTop.Visible = false;
				PrevLinkBot.Visible = false;
				LinkSpacerTop.Visible = false;
				LinkSpacerBot.Visible = false;
			}

			// The spacers are also hidden in the else branch, so on the last page they are hidden
			// even when the previous link shows.
			if (CurrentPage != PageCount)  
			{
				int nextDisplay = PageSize;
				// The next link's count is reduced when the next page is the last one: with 45
				// records, 20 per page and SetEntryFirst 20, 20+40 > 45, so it shows 45 - 2*20 =
				// 5.
				if (SetEntryFirst + PageSize + PageSize > TotalRecs)
				{
					nextDisplay = TotalRecs - (LastPage - 1) * PageSize;
				}

				qc = new QueryCollection(XmlUri);
				qc.ReplaceParamVal("ReportName", currentReportName);

				qc.ReplaceParamVal("XslQuery","true");
				// Page 0 is treated as page 1, so its next link asks for page 2.
				if (CurrentPage == 0)
				{
					CurrentPage = 1;
				}
				int next = CurrentPage;
				next++;
                
				if (PageSize == 1)
				{
					next = SetEntryFirst + 2;
				}

				qc.ReplaceParamVal("SP", next.ToString());
				NextLinkTop.Visible = true;
				NextLinkBot.Visible = true;

				NextLinkTop.NavigateUrl = Request.ServerVariables["URL"] + "?" + qc;
				NextLinkBot.NavigateUrl = Request.ServerVariables["URL"] + "?" + qc;

				if (PageSize > 1)
				{
					NextLinkTop.Text = ResUtil.GetString("LabelText_RecordsNext", new object[] {nextDisplay});
					NextLinkBot.Text = ResUtil.GetString("LabelText_RecordsNext", new object[] {nextDisplay});
				}
				else
				{
					NextLinkTop.Text = ResUtil.GetString("LabelText_RecordNext");
					NextLinkBot.Text = ResUtil.GetString("LabelText_RecordNext");
				}

			}
			else
			{
				NextLinkTop.Visible = false;
				NextLinkBot.Visible = false;
				LinkSpacerTop.Visible = false;
				LinkSpacerBot.Visible = false;
			}
		}

		protected void DoPrev(object sender, System.EventArgs e)
		{
			SetNextPrev();
		}
		protected void DoNext(object sender, System.EventArgs e)
		{
			SetNextPrev();
		}

		#region Properties
		protected string Heading
		{
			get
			{
				return Global.AppConfig.GenieHeading(true) + Utilities.GenieFieldMaps.Instance.Heading(currentTextbaseName);
			}
		}

		protected string HistoryLink
		{
			get
			{
				return Utilities.GenieFieldMaps.Instance.HistoryLink(currentTextbaseName);    
			}
		}

		#endregion

		/// <summary>
		/// Matches DoQuery's single-record branch, which saves FullRecord.
		/// </summary>
		protected bool IsFullDisplay()
		{
			if (PageSize == 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The fields are assigned before the try, so they stay set even if the lookup fails. The
		/// report's Form column is written as RF into the saved session query so the report
		/// selection control can read it without reloading config. A missing column or DBNull in
		/// Form throws and is kept in reportConfigError.
		/// </summary>
		public void SetReportData(string reportName, string textBaseName, string sessionKey, XsltArgumentList args)
		{
			currentTextbaseName = textBaseName;
			currentReportName = reportName;
			sessionID = sessionKey;
			XsltArgs = args;
			try 
			{
                DataRow dr = ReportsConfig.Instance.FindReportByName(currentTextbaseName, currentReportName);

				String defaultForm = "";

				if(dr != null)
				{
					defaultForm = (string) dr["Form"];
				}

				if(Session[sessionID] != null)
				{
					// Store the default form in the session so the report selection control will have access it without reading the config file again.
					QueryCollection qc = new QueryCollection((string)Session[sessionID]);
					qc.ReplaceParamVal("RF", defaultForm);
					Session[sessionID] = qc.ToString();
				}
			}
			catch (Exception e)
			{
				Utils.LogErrors(e);
				reportConfigError = e.Message;
			}
		}


		#region OPAC-Specific

		#region EventHandler
		private void lnkOpacCart_Click(object sender, System.EventArgs e)
		{
			// The relative URL resolves against the current page's folder.
			Response.Redirect("opac_cart.aspx?AC=QBE_QUERY");
		}

		#endregion

		/// <summary>
		/// Determine whether or not a report is to be rendered print friendly.
		/// This is based on the record of the report on the configuration file
		/// </summary>
		/// <returns></returns>
		private bool IsPrintFriendly()
		{
			// The selected list index is used directly as a row index into the report table, so
			// the list must follow the table's row order; an out-of-range index throws. Only a
			// trimmed, case-insensitive "true" counts.
			bool result = false;

            DataTable config = ReportsConfig.Instance.GetReportAndLabelList(currentTextbaseName);
			
			if(config != null && ReportSelection1.SelectedIndex!=-1)
			{
				DataRow rowReport = config.Rows[ReportSelection1.SelectedIndex];

				if (rowReport != null && config.Columns.Contains("PrintFriendly"))
				{
					string value = rowReport["PrintFriendly"].ToString();

					if(value.Trim().ToLower()=="true")
						result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Process print friendly if it IsPrintFriendly() returns true;
		/// </summary>
		private void ProcessPrintFriendly()
		{
			// Either missing page control is skipped. The print-friendly layout hides the status
			// text, left panel and header and uses a different border class.
			System.Web.UI.HtmlControls.HtmlTableCell report_border = (System.Web.UI.HtmlControls.HtmlTableCell)Page.FindControl("report_border");

			System.Web.UI.Control leftPanel = (System.Web.UI.Control )Page.FindControl("LeftPanel");

			if(IsPrintFriendly())
			{
				SummaryStatus.Visible =false;
			

				if(report_border != null)
				{
					report_border.Attributes.Add("class","report_print_friendly");
				}

				if(leftPanel != null)
				{
					leftPanel.Visible = false;
				}

				GeneralHeaderPanel.Visible = false;
			}
			else
			{
				if(report_border != null)
				{
					report_border.Attributes.Add("class","report_border");
				}

				if(leftPanel != null)
				{
					leftPanel.Visible = true;
				}

				GeneralHeaderPanel.Visible = true;
			}
		}

		/// <summary>
		/// The cart image is shown only when ShowCartImage is "true", and its URL changes only for
		/// a non-empty CartImageURL. The link text is the item count followed by the configured
		/// message, or the localized default when that message is empty.
		/// </summary>
		public void UpdateCartInfo()
		{
			//Update Cart Image
			string show = GenieAppConfig.Instance.GetCartAttribute("ShowCartImage");

			if(show != null && show.ToLower()=="true")
			{
				string image = GenieAppConfig.Instance.GetCartAttribute("CartImageURL");

				if(!string.IsNullOrEmpty(image))
				{
					Image1.ImageUrl = "../" + image;
					Image1.AlternateText = "Cart";
				}
			}
			else
			{
				Image1.Visible = false;
			}

			//Update Cart message
			string showMessage = GenieAppConfig.Instance.GetCartAttribute("ShowCartMessage");

			if(showMessage != null && showMessage.ToLower()=="true")
			{
				//Get message from Web.config file
				string message = GenieAppConfig.Instance.GetCartAttribute("CartMessage");
			
				if(!string.IsNullOrEmpty(message))
				{
					lnkOpacCart.Text = Utils.GetCartCount()+ " " + message;
				}
				else 
				{
					//Use Genie default message if it does not specified in .config
					lnkOpacCart.Text =  Utils.GetCartCount() + " " +  ResUtil.GetString("LabelText_CartItemsIn");
				}
			}
			else
			{
				lnkOpacCart.Visible = false;
			}
		}

		#endregion OPAC-Specific
	}
	/// <summary>
	/// Exposed to stylesheets under urn:xsltExtension-Cart. IsInCart compares the ID with each
	/// row's first column as a string and returns false for a null table.
	/// </summary>
	public class cart
	{
		private DataTable intDataTable;

		public cart(DataTable dtCart)
		{
			intDataTable = dtCart;
		}
		public bool IsInCart(string ID)
		{
			if (intDataTable == null)
			{
				return false;
			}
			foreach(DataRow dr in intDataTable.Rows)
			{
				if(dr[0].ToString()==ID)
				{
					return true;
				}
			}
			return false;
		} 
	}
	//used internally by the transform code to help encode urlss within xslt
	public class XslUrlCoding
	{
		/// <summary>
		/// Called from stylesheets through urn:xsltExtension-UrlCode to URL-encode or decode values
		/// with HttpUtility.
		/// </summary>
		public string GetEncodedString(String toEncode)
		{
			return HttpUtility.UrlEncode(toEncode);
		}
		public string GetDencodedString(String toEncode)
		{
			return HttpUtility.UrlDecode(toEncode);
		}
	}
}
