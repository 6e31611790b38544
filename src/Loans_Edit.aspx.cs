/*
 * Lets a user view and edit one loan record, chosen by the RecordID query parameter, through the
 * screen control EditScreenControl1. On the first request Page_Load checks edit rights and loads
 * the configured screen. It then fills the fields from the loan textbase, adds catalog, item,
 * reserve and borrower details, and stores a snapshot of the shown values in
 * Session["CurrentValues"]. On postbacks the snapshot comes back from session, so Save_Command
 * writes only fields whose text differs from it and then refreshes it. Next, previous and delete
 * work against the search results DataSet in Session["TextbaseData"], using the row offset found
 * by GetOffset. Changing the term list recomputes the due date text, which Save_Command writes
 * later.
 */
using System;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Collections;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.Components;

namespace Evdanix.Genie
{
    /// <summary>
    /// Code-behind for loans_edit.aspx
    /// </summary>
    public class Loans_Edit : Page
    {
        /// <summary>
        /// The static fields below, such as textbaseName, are set when the type is initialized,
        /// which is before any instance initializer runs, so this line can use textbaseName even
        /// though it is declared further down.
        /// </summary>
        private string historyLinkText = GenieFieldMaps.Instance.HistoryLink(textbaseName);
        private string editPage = "loans_edit.aspx";
        private string reportPage = Utils.GetDefaultReportPage(textbaseName);
        private string searchPage = Utils.GetDefaultSearchPage(textbaseName);
        private string editScreen = "loans_edit";
        private LoanTextbase thisTextbase;
        /// <summary>
        /// An offset of -1 means the record is not in the session result set, and the next/previous
        /// buttons are then hidden. nRecordCount stays 0 when the session holds no DataSet.
        /// </summary>
        private int nRecordOffset = -1, nRecordCount;
        /// <summary>
        /// Stays empty until Page_Load reads RecordID. ConstructHyperlinks adds the search results
        /// link only when this is not empty.
        /// </summary>
        private string thisID = "";
        private static readonly string textbaseName = LoanTextbase.TextbaseName;
        private static readonly string idField = Utils.GetTextbaseID(textbaseName);
        private static readonly string thisFocusField = LoanTextbase.UserLoanItemBC;
        /// <summary>
        /// Maps each user field name to the text shown when the record was loaded. Save_Command
        /// compares against it to decide which fields changed.
        /// </summary>
        private Hashtable currentValueCollection;
        /// <summary>
        /// Null when the screen has no term drop-down. LoanTerm_Changed, Save_Command and
        /// InitLoanTermList each re-fetch or check it.
        /// </summary>
        private DropDownList loanTerm;
        /// <summary>
        /// Filled by GetRecordValues from the LoanBorrID field instead of being shown. The borrower
        /// lookup then uses it to show name, phone and fax in that field.
        /// </summary>
        private string borrowerID;

        protected EditScreenControl EditScreenControl1;
        protected Label EditTipsHead;
        protected Label EditTipsBody;
        /// <summary>
        /// The result set of the last search, read from session on each load. It is null when no
        /// search has been stored.
        /// </summary>
        protected DataSet TextbaseData;

        #region Web Form Designer generated code
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// InitializeComponent attaches Page_Load before base.OnInit runs, so the Load handler is
        /// in place for every request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        #endregion

        /// <summary>
        /// Handles Page.Load event
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect with only a URL ends the response, so nothing below runs for a
            // user without edit rights.
            if (!Keys.CanEdit(textbaseName))
            {
                Response.Redirect("access_denied.aspx");
            }

            // Tips on right edge of screen
            TextbaseData = (DataSet)Session["TextbaseData"];
            if (TextbaseData != null)
            {
                // The row count lets Page_Load disable the Next button on the last row. It also
                // caps Next/Previous navigation.
                nRecordCount = TextbaseData.Tables["Record"].Rows.Count;
            }
            // Default tips from resources. They are replaced below when the screen configuration
            // puts tips on the left.
            EditTipsHead.Text = ResUtil.GetString("ScreenTips_EditHeader");
            EditTipsBody.Text = ResUtil.GetString("ScreenTips_EditBody");
            if (!IsPostBack)
            {
                // Cleared on a fresh request only. GetRecordValues stores the names again if the
                // record has an image or a document.
                Session["ImageName"] = null;
                Session["DocumentName"] = null;
            }
            // Only a plain ID is accepted. Anything else sends the user to the checkout page
            // before any lookup is built from the ID.
            if (Utils.IsPlainID(Request.Params["RecordID"]))
            {
                thisID = Request.Params["RecordID"];
                // The offset is the record's row in the session result set. A negative value hides
                // the navigation buttons below.
                nRecordOffset = GetOffset(thisID);
            }
            else
            {
                Response.Redirect("loans_checkout.aspx");
            }

            borrowerID = "";
            // A new textbase object is made on each request. Save, delete and remove all build
            // their update on this instance.
            thisTextbase = new LoanTextbase();

            try
            {
                // Gets screen from configuration and creates field info object
                EditScreenControl1.SetScreenData(textbaseName, editScreen, thisID, Keys.CanDelete(textbaseName), false);
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                // If the screen cannot be set up, it is hidden and the error is written out. The
                // rest of the load is skipped, so no button events get wired.
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(err.Message));
                return;
            }

            // if screen tips are on the left then expose them
            if (EditScreenControl1.ScreenInfo.TipInfo != null && EditScreenControl1.ScreenInfo.TipInfo.TipLocation.ToLower() == "left")
            {
                // The location is compared in lower case, so "Left" and "LEFT" also count.
                EditTipsBody.Text = EditScreenControl1.ScreenInfo.TipInfo.TipContent;
            }

            try
            {
                // wire up button events
                EditScreenControl1.OnRemoveImage += RemoveImage_Command;
                EditScreenControl1.OnAddSaveButtonClick += Save_Command;
                EditScreenControl1.OnNewButtonClick += New_Command;
                EditScreenControl1.OnDeleteButtonClick += Delete_Command;
                EditScreenControl1.OnNextRecordButtonClick += NextRecord_Command;
                EditScreenControl1.OnPrevRecordButtonClick += PrevRecord_Command;

                loanTerm = EditScreenControl1.GetDropDownList(LoanTextbase.UserLoanTerm);
                if (loanTerm != null)
                {
                    // The term list posts back on change (see InitLoanTermList), and this handler
                    // recomputes the due date.
                    loanTerm.SelectedIndexChanged += LoanTerm_Changed;
                }

                // Example: with 5 result rows, offset 0 disables Previous and offset 4 disables
                // Next. With a single row, both are disabled.
                if (nRecordOffset >= 0)
                {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", true);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", true);
                    if (nRecordOffset == 0)
                    {
                        EditScreenControl1.EnableButton("prevrecord", false);
                    }
                    if (nRecordOffset == (nRecordCount - 1))
                    {
                        EditScreenControl1.EnableButton("nextrecord", false);
                    }
                }
                else
                {
                    EditScreenControl1.ShowButtonAndParentCell("nextrecord", false);
                    EditScreenControl1.ShowButtonAndParentCell("prevrecord", false);
                }

                if (!IsPostBack)
                {
                    // The term items must exist before GetRecordValues selects the stored term.
                    // The snapshot is taken only after all values are filled.
                    InitLoanTermList();
                    GetRecordValues();
                    currentValueCollection = EditScreenControl1.CollectCurrentValues();
                    // add upload links, which is not done by the CollectCurrentValues function

                    if (EditScreenControl1.ImageUpload != null)
                    {
                        // Upload link texts are added by hand so that the snapshot covers them.
                        // Hashtable.Add throws if the key already exists, which ends in the catch
                        // below.
                        currentValueCollection.Add(EditScreenControl1.ImageUpload.UserFieldName, EditScreenControl1.ImageUpload.FileLink.Text);
                    }

                    if (EditScreenControl1.DocumentUpload != null)
                    {
                        currentValueCollection.Add(EditScreenControl1.DocumentUpload.UserFieldName, EditScreenControl1.DocumentUpload.FileLink.Text);
                    }
                    Session["CurrentValues"] = currentValueCollection;
                }
                else
                {
                    // On a postback, the snapshot from the first request is reused, so changes are
                    // measured against the values originally shown.
                    currentValueCollection = (Hashtable)Session["CurrentValues"];
                }

                // set up breadcrumb control links
                ConstructHyperlinks();
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                EditScreenControl1.Visible = false;
                Response.Write(Utils.FormatErrorDisplay(err.Message));
                return;
            }

            // Puts the cursor in the item barcode field when the screen has one.
            EditFieldInterface fld = EditScreenControl1.GetFieldInterface(thisFocusField);
            if (fld != null)
            {
                SetFocus(fld.UIControl);    // ItemBC
            }

            // Hook up uploads
            SetupFileUploadControls();
            // Reset image path ONLY on new page
            if (!IsPostBack)
            {
                // Upload URLs are set only on a fresh request. The upload controls themselves are
                // set up on every request by the line above.
                if (EditScreenControl1.ImageUpload != null)
                {
                    EditScreenControl1.ImageUpload.SetUploadURL();
                }
                if (EditScreenControl1.DocumentUpload != null)
                {
                    EditScreenControl1.DocumentUpload.SetUploadURL();
                }
            }
            // Evaluates the page's data-binding expressions after all fields and labels have been
            // set.
            DataBind();
        }

        /// <summary>
        /// Inserts hyperlinks into BreadCrumbControl control.
        /// </summary>
        private void ConstructHyperlinks()
        {
            // Without a breadcrumb control there is nothing to build. Otherwise its links are
            // reset and rebuilt on every load.
            BreadCrumbs bc = EditScreenControl1.BreadCrumbControl;
            if (bc == null)
            {
                return;
            }
            // Clear out the previously-inserted hyperlinks
            bc.Reset();

            // bliFirstPair records whether the URL still lacks a query string, so Type is joined
            // with "?" or "&". Example: with a query screen, the URL gets
            // "?QueryScreen=…&RestoreQuery=1" and then "&Type=…"; without one, it gets "?Type=…".
            bool bliFirstPair = true;
            bool bStats = false;
            string url = "~/../" + searchPage;
            string qString = Utils.GetQueryScreenName(textbaseName);
            if (qString != null)
            {
                url += "?QueryScreen=" + qString + "&RestoreQuery=1";
                bliFirstPair = false;
            }
            string QueryParams = Request.Params["Type"];
            if (!string.IsNullOrEmpty(QueryParams))
            {
                if (Request["Type"].ToLower() == "statistics")
                {
                    // A Type of "statistics", in any case, replaces the whole URL with the
                    // statistics report and drops any query screen.
                    url = "~/../statistics_report.aspx";
                    bStats = true;
                }
                else
                {
                    if (bliFirstPair)
                    {
                        url += "?Type=" + Request.Params["Type"];
                    }
                    else
                    {
                        url += "&Type=" + Request.Params["Type"];
                    }
                }
            }
            if (bStats)
            {
                bc.AddLink("BreadCrumb_Statistics", url);
            }
            else
            {
                bc.AddLink("BreadCrumb_Search", historyLinkText, true, url);
            }

            string sLastResultLink = Utils.GetURLFromSession("LastResult");
            if (sLastResultLink == "")
            {
                // When the session has no last-result URL, the link falls back to the report
                // page's summary action.
                sLastResultLink = "~/../" + reportPage + "?AC=DO_SUMMARY";
            }
            if (thisID != "")
            {
                bc.AddLink("BreadCrumb_SearchResults", sLastResultLink);
            }
            string fullRecord = Request.Params["FullDisplay"];
            // The full-display crumb is added only when FullDisplay is exactly "true", and it
            // falls back to the report page's detail action.
            if (fullRecord == "true")
            {
                string sFullRecordLink = Utils.GetURLFromSession("FullRecord");
                if (sFullRecordLink == "")
                {
                    sFullRecordLink = "~/../" + reportPage + "?AC=DO_DETAIL";
                }
                bc.AddLink("BreadCrumb_FullDisplay", sFullRecordLink);
            }
            // The last crumb is a label, not a link, because it stands for this page.
            bc.AddLabel("BreadCrumb_Edit", historyLinkText, "BreadCrumb_Record");
        }

        /// <summary>
        /// Sets up file upload controls.
        /// </summary>
        private void SetupFileUploadControls()
        {
            EditScreenControl1.SetupFileUploadControls(false, false);
        }

        /// <summary>
        /// Reads the record and fills the controls with the record values
        /// </summary>
        private void GetRecordValues()
        {
            // dbName is reassigned before each lookup, so the error message in the catch names the
            // textbase that was queried last.
            string dbName = LoanTextbase.TextbaseName;
            // These fields are read even when the screen does not show them, because the catalog,
            // item, reserve and borrower lookups below need their values.
            string[] baseFields = { LoanTextbase.UserLoanCatID, LoanTextbase.UserLoanItemBC, LoanTextbase.UserLoanBorrID };
            try
            {
                // Get the output fields from the field list
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // The array size is the screen fields, plus each base field missing from the
                // screen, plus one per upload control. Example: 6 screen fields, one base field
                // missing and an image upload gives 6 + 1 + 1 = 8.
                int nCount = fieldCollection.Count;
                foreach (string fieldName in baseFields)
                {
                    if (fieldCollection[fieldName] == null)
                    {
                        nCount++;
                    }
                }
                if (EditScreenControl1.ImageUpload != null)
                {
                    nCount++;
                }
                if (EditScreenControl1.DocumentUpload != null)
                {
                    nCount++;
                }
                string[] outFields = new string[nCount];
                int nIndex = 0;
                // The fill order is screen fields, then upload fields, then missing base fields,
                // so nIndex ends equal to nCount.
                foreach (object fld in fieldCollection.Keys)
                {
                    outFields[nIndex++] = fld.ToString();
                }
                if (EditScreenControl1.ImageUpload != null)
                {
                    outFields[nIndex++] = EditScreenControl1.ImageUpload.FieldName;
                }
                if (EditScreenControl1.DocumentUpload != null)
                {
                    outFields[nIndex++] = EditScreenControl1.DocumentUpload.FieldName;
                }

                foreach (string fieldName in baseFields)
                {
                    if (fieldCollection[fieldName] == null)
                    {
                        outFields[nIndex++] = fieldName;
                    }
                }

                // Queries the loan record by its ID field. NumRecs tells whether it was found.
                XmlElement eXml = thisTextbase.QueryX("find " + idField + " = " + thisID, outFields);
                int nRecs = thisTextbase.NumRecs(eXml);
                if (nRecs > 0)
                {
                    // Fill in all the edit boxes and upload control(s) with field values from records
                    foreach (object fld in fieldCollection.Keys)
                    {
                        // Text fields are filled directly. Drop-down lists are matched by their
                        // full type name and handled in the else branch.
                        EditFieldInterface iFld = (EditFieldInterface)fieldCollection[fld];
                        if (iFld.UIControl.GetType().ToString() != "System.Web.UI.WebControls.DropDownList")
                        {
                            if (iFld.AppName == "LoanBorrID")
                            {
                                // The borrower ID is kept for the lookup below rather than shown.
                                // The field later shows the borrower's details.
                                borrowerID = thisTextbase.GetEntriesX(iFld.AppName, eXml);
                            }
                            else
                            {
                                iFld.Text = thisTextbase.GetEntriesX(iFld.AppName, eXml);
                                if (iFld.AppName == "LoanDateDue" && iFld.Text == "")
                                {
                                    // An empty due date is shown as the permanent-loan text.
                                    iFld.Text = ResUtil.GetString("NounText_PermanentLoan");
                                }
                            }
                        }
                        else
                        {
                            //Set selected values for drop down list.
                            string sSelValue = thisTextbase.GetEntriesX(iFld.AppName, eXml);
                            DropDownList dl = EditScreenControl1.GetDropDownList(iFld.UserName);
                            if (dl != null)
                            {
                                if (iFld.AppName == "LoanTerm")
                                {
                                    if (sSelValue == "")
                                    {
                                        // An empty stored term selects the item with value "-1",
                                        // which SelectDropDownListItem also treats as the
                                        // permanent-loan item.
                                        dl.Items.FindByValue("-1").Selected = true;
                                    }
                                    else
                                    {
                                        // A term not present in the list is added by
                                        // SelectDropDownListItem, so an odd stored term still
                                        // shows.
                                        SelectDropDownListItem(dl, sSelValue);
                                    }
                                    // Gives the list a tooltip such as the select text followed by
                                    // the field label.
                                    dl.Attributes.Add("title", ResUtil.GetString("ButtonText_Select") + " " + iFld.BoxLabel);
                                }
                            }
                        }
                    }
                    // set id record attribute for image/document upload
                    if (EditScreenControl1.ImageUpload != null)
                    {
                        // Ties the upload controls to this record's ID.
                        EditScreenControl1.ImageUpload.RecordID = thisID;
                    }
                    if (EditScreenControl1.DocumentUpload != null)
                    {
                        EditScreenControl1.DocumentUpload.RecordID = thisID;
                    }

                    // set the display text for image and document links from textbase
                    if (EditScreenControl1.ImageUpload != null && EditScreenControl1.ImageUpload.FileLink != null)
                    {
                        EditScreenControl1.ImageUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.ImageUpload.FieldName, eXml);
                        // With no stored file name, the link is hidden and the upload link offers
                        // a new file. Otherwise the name is kept in session for the upload
                        // controls.
                        if (EditScreenControl1.ImageUpload.FileLink.Text == "")
                        {
                            EditScreenControl1.ImageUpload.FileLink.Visible = false;
                            EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                        }
                        else
                        {
                            Session["ImageName"] = EditScreenControl1.ImageUpload.FileLink.Text;
                        }
                    }

                    if (EditScreenControl1.DocumentUpload != null && EditScreenControl1.DocumentUpload.FileLink != null)
                    {
                        EditScreenControl1.DocumentUpload.FileLink.Text = thisTextbase.GetEntriesX(EditScreenControl1.DocumentUpload.FieldName, eXml);
                        if (EditScreenControl1.DocumentUpload.FileLink.Text == "")
                        {
                            EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                            EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                        }
                        else
                        {
                            Session["DocumentName"] = EditScreenControl1.DocumentUpload.FileLink.Text;
                        }
                    }

                    // The item-info box is built in up to three parts joined by "\r": catalog
                    // "title: subtitle", a loan policy line, then the reserve report. Example:
                    // title "A" with subtitle "B" gives "A: B".
                    string sCatID = thisTextbase.GetEntriesX("LoanCatID", eXml);
                    TextBox itemInfo = EditScreenControl1.GetSpecialBox("loaniteminfo");
                    if (itemInfo != null)
                    {
                        // CatID
                        string[] catFields = { CatalogTextbase.UserCatTitle, CatalogTextbase.UserCatSubtitle };
                        if (sCatID != "")
                        {
                            dbName = CatalogTextbase.TextbaseName;
                            CatalogTextbase cTb = new CatalogTextbase();
                            // The catalog record supplies title and subtitle. The subtitle gets ":
                            // " only when it is not empty.
                            XmlElement eXmlCatRec = cTb.QueryX("find CatID = " + sCatID, catFields);
                            if (cTb.NumRecs(eXmlCatRec) > 0)
                            {
                                string subtitle = cTb.GetEntriesStringX("CatSubtitle", eXmlCatRec);
                                if (subtitle != "")
                                {
                                    subtitle = ": " + subtitle;
                                }
                                itemInfo.Text = cTb.GetEntriesStringX("CatTitle", eXmlCatRec) + subtitle;
                            }
                        }
                        // Barcode
                        string sItemBarCode = thisTextbase.GetEntriesX(LoanTextbase.UserLoanItemBC, eXml);
                        // The item record is found by barcode to get its loan policy, labeled with
                        // the configured name for ItemLoanPolicy.
                        if (sItemBarCode != "")
                        {
                            dbName = ItemTextbase.TextbaseName;
                            ItemTextbase iTb = new ItemTextbase();
                            string[] itemFields = { ItemTextbase.UserItemLoanPolicy };
                            // Both the field name and the barcode are wrapped in single quotes in
                            // this query.
                            XmlElement eXmlItemRec = iTb.QueryX("find '" + ItemTextbase.UserItemBarCode + "' = '" + sItemBarCode + "'", itemFields);

                            if (iTb.NumRecs(eXmlItemRec) > 0)
                            {
                                string userloanpolicy = iTb.GetEntriesStringX("ItemLoanPolicy", eXmlItemRec);
                                if (userloanpolicy != "")
                                {
                                    if (itemInfo.Text != "")
                                    {
                                        itemInfo.Text += "\r";
                                    }
                                    itemInfo.Text += GenieFieldMaps.Instance.AltLabel(ItemTextbase.TextbaseName, "ItemLoanPolicy", "Loan Policy") + ": ";
                                    itemInfo.Text += userloanpolicy;
                                }
                            }
                        }
                        // Reserve info is added only when both barcode and catalog ID are known.
                        // GetReserveInfo returns "" on failure, which adds nothing.
                        if (sItemBarCode != "" && sCatID != "")
                        {
                            // Get reserve info
                            dbName = ReserveTextbase.TextbaseName;
                            string sRes = GetReserveInfo(sItemBarCode, sCatID);
                            if (sRes != "")
                            {
                                if (itemInfo.Text != "")
                                {
                                    itemInfo.Text += "\r";
                                }
                                itemInfo.Text += sRes;
                            }
                        }
                    }
                }
                // Borrower
                EditFieldInterface borrower = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanBorrID);
                // This runs outside the nRecs check. When no loan record was found, borrowerID is
                // still the empty string set in Page_Load.
                if (borrower != null)
                {
                    dbName = BorrowerTextbase.TextbaseName;
                    string[] BorrFields = { BorrowerTextbase.UserBorrName, BorrowerTextbase.UserBorrTelephone, BorrowerTextbase.UserBorrFax };
                    BorrowerTextbase bTb = new BorrowerTextbase();
                    XmlElement eXmlBorrRec = bTb.QueryX("find BorrID = " + borrowerID, BorrFields);
                    if (bTb.NumRecs(eXmlBorrRec) > 0)
                    {
                        // Fills the borrower box with name, then phone and a formatted fax line
                        // when present, each ending in "\r".
                        borrower.Text = bTb.GetEntriesX("BorrName", eXmlBorrRec) + "\r";
                        string sBorrPhone = bTb.GetEntriesStringX("BorrTelephone", eXmlBorrRec);
                        if (sBorrPhone != "")
                        {
                            borrower.Text += sBorrPhone + "\r";
                        }
                        string sBorrFax = bTb.GetEntriesStringX("BorrFax", eXmlBorrRec);
                        if (sBorrFax != "")
                        {
                            borrower.Text += ResUtil.GetString("LabelText_BorrowerFax", sBorrFax) + "\r";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the lookups is logged and shown as an error naming the textbase
                // in dbName.
                Utils.LogErrors(e);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_TextbaseSearch", dbName) + " " + e.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Gets offset of the record with the specified unique ID 
        /// </summary>
        /// <param name="RecID">groupfield value of the record</param>
        /// <returns>offset in the dataset of the record with the specified ID</returns>
        protected int GetOffset(string RecID)
        {
            // Looks the ID up in the session result set, which may be null when no search was
            // stored.
            return Utils.GetOffset(RecID, textbaseName, TextbaseData);
        }

        /// <summary>
        /// Occurs when "Next" is clicked, show the next record
        /// </summary>
        /// <param name="sender">Button control object</param>
        /// <param name="e">Event</param>
        private void NextRecord_Command(object sender, CommandEventArgs e)
        {
            // Advances one row and reloads the page with that row's ID. The button is disabled on
            // the last row in Page_Load.
            if (nRecordCount < 0)
            {
                return;
            }
            nRecordOffset++;
            // This local thisID hides the field. Only the redirect target changes.
            string thisID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
            string paramList = "RecordID=" + thisID;
            paramList += Utils.AddParams("Type");
            // Keeps any Type parameter. The redirect starts a fresh request, so the record and the
            // snapshot are read again.
            Response.Redirect(editPage + "?" + paramList);
        }

        /// <summary>
        /// Occurs when "Back" is clicked, show the previous record
        /// </summary>
        /// <param name="sender">Button control object</param>
        /// <param name="e">Event</param>
        private void PrevRecord_Command(object sender, CommandEventArgs e)
        {
            // Steps back one row. The button is disabled at offset 0 in Page_Load.
            if (nRecordCount <= 0)
            {
                return;
            }
            nRecordOffset--;
            string thisID = TextbaseData.Tables["Record"].Rows[nRecordOffset][idField].ToString();
            string paramList = "RecordID=" + thisID;
            paramList += Utils.AddParams("Type");
            Response.Redirect(editPage + "?" + paramList);
        }

        /// <summary>
        /// Adjusts the Due Date as the User selects new Term
        /// Sends date fields to the server side, and return date value as text, this
        /// needs to be uploaded later in the save command
        /// </summary>
        /// <param name="sender">Control object calling this event</param>
        /// <param name="e">empty event args</param>
        public void LoanTerm_Changed(object sender, EventArgs e)
        {
            // the http context is lost at this point in runtime, need to recreate
            loanTerm = EditScreenControl1.GetDropDownList(LoanTextbase.UserLoanTerm);

            // The due date is computed from the loaned date or a returned date. If the term list
            // or either date field is missing, nothing changes.
            EditFieldInterface oLoanedFld = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateLoaned);
            EditFieldInterface oReturnedFld = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateReturned);
            if ((loanTerm == null) || (oLoanedFld == null) || (oReturnedFld == null))
            {
                return;
            }
            // The selected value is the number of days from the term map. It is parsed outside the
            // try below.
            int iSelectedDays = Int32.Parse(loanTerm.SelectedValue);
            try
            {
                // The loaned date is the base unless the returned field has text.
                DateTime dDateLoaned = DateTime.Parse(oLoanedFld.Text);
                if (oReturnedFld.Text != "")
                {
                    string sValues = oReturnedFld.Text;
                    // The returned field may hold several entries separated by '*'. The first one
                    // that is not empty after removing CRLFs becomes the base date. Example:
                    // "\r\n*D2" yields D2.
                    string[] values = sValues.Split('*');
                    string sItem;
                    foreach (string oItem in values)
                    {
                        sItem = oItem.Replace("\r\n", "");
                        if (sItem != "")
                        {
                            dDateLoaned = DateTime.Parse(sItem);
                            break;
                        }
                    }
                }
                EditFieldInterface oDueFld = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
                if (oDueFld != null)
                {
                    // indicates "No Due Date" item in selection list
                    if (iSelectedDays == 0)
                    {
                        // Value 0 clears the due date, -1 shows the permanent-loan text, and any
                        // other count is added to the base date. Example: 14 gives the base date
                        // plus 14 days, in LoanTextbase.DateFormat.
                        oDueFld.Text = "";
                    }
                    else
                        // indicate permanent loan
                        if (iSelectedDays == -1)
                        {
                            oDueFld.Text = ResUtil.GetString("NounText_PermanentLoan");
                        }
                        else
                        {
                            DateTime dDueDate;
                            dDueDate = dDateLoaned.AddDays(iSelectedDays);
                            oDueFld.Text = dDueDate.ToString(LoanTextbase.DateFormat);
                        }
                }
            }
            catch (Exception ex)
            {
                // A date that fails to parse is logged and traced, and the due field keeps its old
                // text.
                Utils.LogErrors(ex);
                Trace.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Occurs when "Save" is clicked, saves the data back to the Dataset and database
        /// </summary>
        /// <param name="sender">Button control object</param>
        /// <param name="e">Event</param>
        private void Save_Command(object sender, CommandEventArgs e)
        {
            // fields that are not written directly from their edit controls
            Hashtable hSkipFields = new Hashtable();
            // Keyed by AppName. These fields are not written from their own controls: LoanDateDue
            // and LoanIfPermanent are written only together with a term change, so editing the due
            // date alone is not saved.
            hSkipFields.Add("LoanID", "");
            hSkipFields.Add("LoanBorrID", "");
            hSkipFields.Add("LoanDateDue", "");
            hSkipFields.Add("LoanIfPermanent", "");

            ArrayList alUpdatedFields = new ArrayList();

            // Missing required fields stop the save before anything is written.
            if (!EditScreenControl1.ValidateRequiredFields())
            {
                return;
            }
            // Validate loan date due
            if (loanTerm != null && loanTerm.SelectedItem.Value == "0")
            {
                // Term value "0" (no due date) is rejected as missing information for the term
                // field.
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_InfoRequired", GenieFieldMaps.Instance.AltLabel(LoanTextbase.TextbaseName, "LoanTerm", "Term of Loan")), EditScreenControl.MessageType.error);
                return;
            }
            // Clear any previously displayed messages
            EditScreenControl1.UpdateMessage("", EditScreenControl.MessageType.none);
            // Hopefully, we can recover from any errors that happen now
            try
            {
                // Starts an empty update document holding just this record. Only changed fields
                // are added to it below.
                thisTextbase.ClearDocument();
                thisTextbase.CreateRecord(thisID);
                Hashtable fieldCollection = EditScreenControl1.FieldCollection;
                // Fill in all the text boxes
                foreach (object fld in fieldCollection.Keys)
                {
                    EditFieldInterface iFld = (EditFieldInterface)fieldCollection[fld];
                    // if the control has changed, then do update the textbase
                    if (currentValueCollection[iFld.UserName] != null)
                    {
                        // A field is written only if it has a snapshot entry and its text now
                        // differs from it. Fields without an entry are never written.
                        if (currentValueCollection[iFld.UserName].ToString() != iFld.Text)
                        {
                            if (iFld.UserName == LoanTextbase.UserLoanTerm)
                            {
                                EditFieldInterface loanDateDueTextBox = EditScreenControl1.GetFieldInterface(LoanTextbase.UserLoanDateDue);
                                // "-1" marks a permanent loan: the flag is set and the term and
                                // due date are cleared. Any other value clears the flag and writes
                                // the term, plus the due date text LoanTerm_Changed put in the due
                                // field.
                                if (loanTerm.SelectedItem.Value == "-1")
                                {
                                    thisTextbase.PutEntriesX("LoanIfPermanent", "Yes");
                                    thisTextbase.PutEntriesX("LoanTerm", "");
                                    thisTextbase.PutEntriesX("LoanDateDue", "");
                                    alUpdatedFields.Add(LoanTextbase.UserLoanTerm);
                                }
                                else
                                {
                                    thisTextbase.PutEntriesX("LoanIfPermanent", "");
                                    thisTextbase.PutEntriesX("LoanTerm", loanTerm.SelectedItem.Value);
                                    alUpdatedFields.Add(LoanTextbase.UserLoanTerm);
                                    if (loanDateDueTextBox != null)
                                    {
                                        thisTextbase.PutEntriesX("LoanDateDue", loanDateDueTextBox.Text);
                                    }
                                }
                            }
                            else
                            {
                                // Skipped fields and fields whose HasDot is set are left out of
                                // the update.
                                if ((hSkipFields[iFld.AppName] == null) && (!iFld.HasDot))
                                {
                                    thisTextbase.PutEntriesX(iFld.AppName, iFld.Text);
                                    alUpdatedFields.Add(iFld.UserName);
                                }
                            }
                        }
                    }
                }
                thisTextbase.Update();
                // An empty error string means the update went through.
                string sErr = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
                if (sErr != "")
                {
                    EditScreenControl1.UpdateMessage(sErr, EditScreenControl.MessageType.error);
                }
                else
                {
                    // refresh the current value collection after a successful update
                    foreach (string name in alUpdatedFields)
                    {
                        // After a successful save, the snapshot takes the saved texts, so the next
                        // save compares against them. For a term change, only the term entry is
                        // refreshed.
                        EditFieldInterface oFld = EditScreenControl1.GetFieldInterface(name);
                        currentValueCollection[oFld.UserName] = oFld.Text;
                    }
                    EditScreenControl1.UpdateMessage(ResUtil.GetString("StatusText_RecordUpdated"), EditScreenControl.MessageType.success);
                }
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br/>" + err.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Occurs when "New" is clicked, creates a new record
        /// </summary>
        /// <param name="sender">Button control object</param>
        /// <param name="e">Event</param>
        private void New_Command(object sender, CommandEventArgs e)
        {
            // Loans are not created on this page. New sends the user to the checkout page.
            Response.Redirect("loans_checkout.aspx");
        }

        /// <summary>
        /// Occurs when "Delete" is clicked, deletes the currently displayed record
        /// </summary>
        /// <param name="sender">Button control object</param>
        /// <param name="e">Event</param>
        private void Delete_Command(object sender, CommandEventArgs e)
        {
            string[] myFields = { idField };

            string myWhere = "find " + idField + " = " + thisID;
            try
            {
                // A return code of 1 is handled as a successful delete. Any other code shows the
                // textbase errors, if there are any.
                int returnCode = thisTextbase.DeleteX(myWhere, myFields);
                if (returnCode == 1)
                {
                    // if the record is just added ... when we delete it ... go to the search page
                    if (Request.Params["bAddedSuccessfully"] == "true")
                    {
                        // A record reached right after being added sends the user to the edit page
                        // with the deleted flag.
                        Response.Redirect(editPage + "?bDeletedSuccessfully=true");
                    }
                    int offset = GetOffset(thisID);
                    if (offset >= 0)
                    {
                        // Removes the row from the session result set so that later navigation
                        // matches it.
                        TextbaseData.Tables["Record"].Rows[offset].Delete();
                        Session["TextbaseData"] = TextbaseData;
                    }

                    // Get nRecordCount from session
                    string sRecordCount = Utils.GetParamValue("LastResult", "TotalRecords");
                    // The total from the last-result URL overrides the count from Page_Load.
                    // Example: "3" returns to the result list, while "1" goes to the search page.
                    if (sRecordCount != "")
                    {
                        nRecordCount = int.Parse(sRecordCount);
                    }
                    if (nRecordCount > 1)
                    {
                        // Attempt to figure out what query resulted in this set of records
                        string sCurResult = Utils.GetURLFromSession("LastResult");
                        if (sCurResult != "")
                        {
                            // Returns to the result list, or to a fresh QBE report query when no
                            // last-result URL is stored.
                            Response.Redirect(sCurResult);
                        }
                        else
                        {
                            Response.Redirect("loans_report.aspx?AC=QBE_QUERY");
                        }
                    }
                    else
                    {
                        string searchURL = searchPage;
                        string queryScreen = Utils.GetQueryScreenName(textbaseName);
                        if (queryScreen != null)
                        {
                            // The search page opens on the configured query screen when there is
                            // one.
                            searchURL += "?QueryScreen=" + queryScreen;
                        }
                        Response.Redirect(searchURL);
                    }
                }
                else
                {
                    string sErr = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordDelete"));
                    if (sErr != "")
                    {
                        EditScreenControl1.UpdateMessage(sErr, EditScreenControl.MessageType.error);
                    }
                }
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordDelete") + "<br />" + err.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Populates reserve information.
        /// </summary>
        private static string GetReserveInfo(string barCode, string catID)
        {
            // The report starts with the header line. Each reservation found is added on its own
            // line after it.
            string sReport = ResUtil.GetString("HeaderText_Reserves") + ":\r";

            string sErrMsg = ResUtil.GetString("ErrorText_FindReserves", "");
            string[] rDesired = { ReserveTextbase.UserResDateRequested, ReserveTextbase.UserResLocation, ReserveTextbase.UserResType, ReserveTextbase.UserResBorrID, ReserveTextbase.UserResCatID, ReserveTextbase.UserResLocation, ReserveTextbase.UserResItemBC };
            // Placeholders %fN take field names and %vN take values. The query asks for active
            // reservations that are either item reservations for this barcode or matches on this
            // catalog ID, with a "not" clause on item type.
            string strWhere = "find ('%f1'=active) and (('%f2'=item and '%f3'=%v3) or ('%f4'=%v4 not '%f5'=item))";
            strWhere = strWhere.Replace("%f1", ReserveTextbase.UserResStatus);
            strWhere = strWhere.Replace("%f2", ReserveTextbase.UserResType);
            // The barcode is quoted while the catalog ID is inserted as it is.
            strWhere = strWhere.Replace("%f3", ReserveTextbase.UserResItemBC).Replace("%v3", "'" + barCode + "'");
            strWhere = strWhere.Replace("%f4", ReserveTextbase.UserResCatID).Replace("%v4", catID);
            strWhere = strWhere.Replace("%f5", ReserveTextbase.UserResType);

            try
            {
                //Step one: Get all the active Reservations (ItemLinks) for this item
                //Query the Reservations Textbase
                ReserveTextbase rTb = new ReserveTextbase();
                // The record list is read only when the query returns an element. A null or empty
                // list gives the "none" text.
                XmlElement eXml = rTb.QueryX(strWhere, rDesired);
                XmlNodeList myRecList = null;
                if (eXml != null)
                {
                    myRecList = rTb.RecordNodes(eXml);
                }
                if ((myRecList != null) && (myRecList.Count >= 1))
                {
                    for (int idx = 0; idx < myRecList.Count; idx++)
                    {
                        XmlNode eRec = myRecList[idx];
                        if (idx > 0)
                        {
                            sReport += "\r";
                        }
                        // Child elements are read by field name in the textbase namespace. The
                        // borrower ID is then replaced by the borrower's name.
                        string sResDate = eRec[ReserveTextbase.UserResDateRequested, GenieTextbase.StrNamespace].InnerText;
                        string sBorrID = eRec[ReserveTextbase.UserResBorrID, GenieTextbase.StrNamespace].InnerText;
                        if (sBorrID != "")
                        {
                            BorrowerTextbase bTmpTB = new BorrowerTextbase();
                            sBorrID = bTmpTB.GetNameByID(sBorrID);
                        }

                        string sReserveType = eRec[ReserveTextbase.UserResLocation, GenieTextbase.StrNamespace].InnerText;
                        string sType = eRec[ReserveTextbase.UserResType, GenieTextbase.StrNamespace].InnerText;
                        string sItemBC = eRec[ReserveTextbase.UserResItemBC, GenieTextbase.StrNamespace].InnerText;
                        sReport += sResDate + " " + ResUtil.GetString("LabelText_ReservedBy", sBorrID);
                        if (sType == "location")
                        {
                            // Location reservations add the location and item reservations add the
                            // barcode. Other types show only the date and the borrower.
                            sReport += ResUtil.GetString("LabelText_ReservedAtLocation", sReserveType);
                        }
                        else
                        {
                            if (sType == "item")
                            {
                                sReport += ResUtil.GetString("LabelText_ReservedItem", sItemBC);
                            }
                        }
                    }
                }
                else
                {
                    sReport = sReport + " " + ResUtil.GetString("LabelText_ReservedNone");
                }
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                // On failure the error is written straight to the response and "" is returned, so
                // the caller adds no reserve text.
                HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(sErrMsg + e.Message));
                return "";
            }
            return sReport;
        }

        /// <summary>
        /// Initializes the "Term of Loan" drop down list.
        /// Loan terms may be configured in administraton under Display Options/Loans
        /// </summary>
        private void InitLoanTermList()
        {
            // Called on the first request only, before GetRecordValues selects the stored term.
            loanTerm = EditScreenControl1.GetDropDownList(LoanTextbase.UserLoanTerm);
            if (loanTerm != null)
            {
                // AutoPostBack makes each change post back, which raises LoanTerm_Changed.
                loanTerm.AutoPostBack = true;
                DataTable dtLoanTerm = GenieAppConfig.Instance.GetLoanTermMap(false);
                // Each configured term becomes an item with its display text and its day count as
                // the value. Items are appended after any the list already holds.
                for (int i = 0; i < dtLoanTerm.Rows.Count; i++)
                {
                    ListItem objListItem = new ListItem();
                    objListItem.Text = dtLoanTerm.Rows[i]["DisplayTerm"].ToString();
                    objListItem.Value = dtLoanTerm.Rows[i]["NumOfDays"].ToString();
                    loanTerm.Items.Add(objListItem);
                }
            }
        }

        /// <summary>
        /// Sets the corresponding drop down list's selected item with a 
        /// specified value.
        /// </summary>
        /// <param name="myList">The selected drop down list item.</param>
        /// <param name="myValue">The specfied value.</param>
        private static void SelectDropDownListItem(DropDownList myList, string myValue)
        {
            // An empty value selects the permanent loan item.
            if (myValue == "")
            {
                // An empty value selects the "-1" item, as for a permanent loan.
                myList.Items.FindByValue("-1").Selected = true;
                return;
            }
            try
            {
                // FindByValue returns null for a value not in the list, so setting Selected throws
                // and the catch adds the value.
                myList.Items.FindByValue(myValue).Selected = true;
            }
            catch (Exception e)
            {
                // If the drop down list did not contain an item with a specified valie
                // add it into the drop down list, and mark it as selected
                Utils.LogErrors(e);
                // Example: a stored term "21" that is not in the list is inserted at index 1 as
                // "21" followed by the days text, and then selected.
                ListItem objListItem = new ListItem();
                objListItem.Text = myValue + " " + ResUtil.GetString("NounText_Days");
                objListItem.Value = myValue;
                myList.Items.Insert(1, objListItem);
                myList.Items.FindByValue(myValue).Selected = true;
            }
        }

        /// <summary>
        /// Handles the uploading of new image file and the deletion of image files.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The command arguments passed.</param>
        protected void RemoveImage_Command(object sender, CommandEventArgs e)
        {
            // Empties one file field on this record. The sender's ID "imageremove" clears the
            // image field, and any other ID clears the document field.
            try
            {
                thisTextbase.CreateRecord(thisID);
                LinkButton rmButton = (LinkButton)sender;
                if (rmButton.ID == "imageremove")
                {
                    thisTextbase.PutEntriesX(EditScreenControl1.ImageUpload.FieldName, "");
                }
                else
                {
                    thisTextbase.PutEntriesX(EditScreenControl1.DocumentUpload.FieldName, "");
                }

                // Writes only the emptied field. The UI and session are updated only when no
                // textbase errors come back.
                thisTextbase.Update();
                string sErr = thisTextbase.GetErrors(ResUtil.GetString("ErrorText_RecordSave"));
                if (sErr != "")
                {
                    EditScreenControl1.UpdateMessage(sErr, EditScreenControl.MessageType.error);
                }
                else
                {
                    if (rmButton.ID == "imageremove")
                    {
                        // Hides the file and remove links and resets the upload link text so the
                        // screen shows no file.
                        Session["ImageName"] = null;
                        EditScreenControl1.ImageUpload.FileLink.Visible = false;
                        EditScreenControl1.ImageUpload.RemoveLink.Visible = false;
                        EditScreenControl1.ImageUpload.UploadLink.Text = EditScreenControl1.ImageUpload.NewImageText;
                    }
                    else if (rmButton.ID == "documentremove")
                    {
                        Session["DocumentName"] = null;
                        EditScreenControl1.DocumentUpload.FileLink.Visible = false;
                        EditScreenControl1.DocumentUpload.RemoveLink.Visible = false;
                        EditScreenControl1.DocumentUpload.UploadLink.Text = EditScreenControl1.DocumentUpload.NewImageText;
                    }
                }
            }
            catch (Exception err)
            {
                Utils.LogErrors(err);
                EditScreenControl1.UpdateMessage(ResUtil.GetString("ErrorText_RecordSave") + "<br />" + err.Message, EditScreenControl.MessageType.error);
            }
        }

        /// <summary>
        /// Returns the resource string for the Edit Page's Page Title.
        /// Called by the page's HTML
        ///	</summary>
        protected string PageTitle
        {
            get
            {
                // The edit title resource, formatted with the history link text.
                return ResUtil.GetString("PageTitle_Edit", historyLinkText);
            }
        }
    }
}
