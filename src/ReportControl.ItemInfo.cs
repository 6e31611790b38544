/*
 * Builds the item section of a full catalog report as an HTML table. The items of a record are
 * queried from the Items textbase by catalog ID, and GetOpenLoans fetches the record's open loans
 * once into a Hashtable keyed by item barcode, so each item row can find its loan. GetItemInfo
 * writes a fixed line per item, while GetUserDefinedItemInfo lays rows out from the report's
 * ItemInfo and LoanInfo fields through FormatOtherInfoFields. Both methods stop after the report's
 * MaxItems rows and show a failure in DetailStatus instead of throwing. Each returns "" when
 * nothing was appended.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
    public partial class ReportControl
    {
        #region Items
        /// <summary>
        /// Items of a catalog record for a full report without ItemInfo fields: one numbered line
        /// per item (call number, copy, location, barcode) plus its open loan. At most MaxItems
        /// lines; "" when the record has no items.
        /// </summary>
        private string GetItemInfo(string catID)
        {
            // Stays empty unless the record has items, so the length test at the end tells "no
            // items" from a table that was started.
            StringBuilder result = new StringBuilder("");
            ItemTextbase itemRT = new ItemTextbase();
            try
            {
                // No field list or sort order is passed here, unlike the user-defined layout,
                // which can pass the fields it needs and SortBy.
                XmlElement xRecSet = itemRT.QueryX("find '" + ItemTextbase.UserItemCatID + "' = "
                    + QueryValue(catID), null, null);

                XmlNodeList xResultList = itemRT.RecordNodes(xRecSet);

                if (xResultList.Count > 0)
                {
                    // Loans are fetched once for the whole record rather than once per item; with
                    // a null field list the due date and borrower fields are both available.
                    Hashtable loans = GetOpenLoans(catID, null);
                    // The limit is set per full report, so the same record can list a different
                    // number of items in different reports.
                    int maxItems = ReportsConfig.Instance.MaxItems(currentFullReportName);

                    result.Append("<table>");
                    result.Append("<tr><td><p /></td></tr><tr><td class='display_head' colspan=2><p>");
                    result.Append(ResUtil.GetString("HeaderText_ItemInfo"));
                    result.Append("</p></td></tr>");
                    // i numbers the lines from 1 and also counts against the limit. With MaxItems
                    // 3, items 1 to 3 are written and the loop breaks when i reaches 4.
                    int i = 1;
                    foreach (XmlNode node in xResultList)
                    {
                        if (i > maxItems)
                        {
                            break;
                        }
                        string sEntry = i + ". ";
                        i++;

                        // Only non-empty parts are joined, with ", " between them. Several entries
                        // in one field are shown separated by "; ". For example, call number
                        // "QA76" and location "Main" with no copy info give "1. QA76, Main".
                        string[] parts = {ItemTextbase.ItemCallNumber, ItemTextbase.ItemCopyInfo,
                            ItemTextbase.ItemLocation, ItemTextbase.ItemSubLocation};
                        string temp;
                        // Starts empty so the first non-empty part gets no leading comma; it
                        // becomes ", " after that.
                        string separator = "";
                        foreach (string part in parts)
                        {
                            temp = GetEntriesX(ItemTextbase.TextbaseName, GenieTextbase.StrNamespace,
                                (XmlElement)node, part);
                            if (temp != "")
                            {
                                sEntry += separator + temp.Replace(Utils.ReportSeparator, "; ");
                                separator = ", ";
                            }
                        }

                        string barcode = GetEntriesX(ItemTextbase.TextbaseName, GenieTextbase.StrNamespace,
                            (XmlElement)node, ItemTextbase.ItemBarCode);
                        if (barcode != "")
                        {
                            sEntry += " " + ResUtil.GetString("LabelText_Item", barcode);
                        }

                        // An item without a barcode cannot be matched to a loan and gets no loan
                        // text. The Hashtable indexer returns null for a barcode with no open
                        // loan.
                        XmlElement loan = (barcode != "") ? (XmlElement)loans[barcode] : null;
                        if (loan != null)
                        {
                            temp = GetEntriesX(LoanTextbase.TextbaseName, GenieTextbase.StrNamespace,
                                loan, LoanTextbase.LoanDateDue);
                            // An open loan with no due date is shown with the permanent-loan label
                            // instead of a due date.
                            if (temp == "")
                            {
                                sEntry += ", " + ResUtil.GetString("LabelText_LoanPerm");
                            }
                            else
                            {
                                sEntry += ", " + ResUtil.GetString("LabelText_Loan", temp);
                            }

                            // Borrower names are not shown in the OPAC
                            temp = GetEntriesX(LoanTextbase.TextbaseName, GenieTextbase.StrNamespace,
                                loan, LoanTextbase.LoanBorrID);
                            if (!this.isOpac && temp != "")
                            {
                                // When the borrower ID resolves to no name, no "loan to" text is
                                // added.
                                temp = GetBorrowerName(temp);
                                if (temp != "")
                                    sEntry += " " + ResUtil.GetString("LabelText_LoanTo", temp);
                            }
                        }
                        result.Append("<tr><td>" + sEntry + "</td></tr>");
                    }
                }
            }
            catch (Exception exc)
            {
                // Any partial table already in result is kept. It is still closed and returned
                // below, next to the error shown in DetailStatus.
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
            }

            // The closing tag is added only here, so a table cut short by an exception is also
            // closed.
            if (result.Length > 0)
            {
                result.Append("</table>");
                return result.ToString();
            }
            return "";
        }

        /// <summary>
        /// Items of a catalog record laid out by the report's ItemInfo fields (mapped against
        /// Items), each followed by its LoanInfo fields (mapped against Loans) while the item is
        /// on loan. Heading, CssClass, Style, SortBy and ShowItemNumber come from ItemInfo.
        /// </summary>
        private string GetUserDefinedItemInfo(string catID, ReportOtherInfo reportItemInfo)
        {
            StringBuilder strbReturn = new StringBuilder("");
            ItemTextbase itemRT = new ItemTextbase();
            // SortBy is "|"-separated. For example, "ItemLocation|ItemCallNumber" gives two sort
            // keys. It stays null when SortBy is empty.
            string[] sortList = null;
            if (reportItemInfo.SortBy != "")
            {
                sortList = reportItemInfo.SortBy.Split('|');
            }
            try
            {
                XmlNodeList xFieldList = reportItemInfo.FieldList;
                XmlNodeList xLoanFieldList = reportItemInfo.LoanFields;
                // When LoanInfo has no fields, no loan query is made and loans stays null. loans
                // is read only inside showLoans branches.
                bool showLoans = (xLoanFieldList != null && xLoanFieldList.Count > 0);

                // The barcode is added to the fields so that items can be matched to loans
                string[] fieldList = new string[xFieldList.Count + 1];
                // Each Field element is resolved against the Items textbase, and its Name becomes
                // a requested return field. With 3 ItemInfo fields the array holds 4 names, the
                // barcode last.
                for (int i = 0; i < xFieldList.Count; i++)
                {
                    ReportField reportField = new ReportField(xFieldList[i], ItemTextbase.TextbaseName);
                    fieldList[i] = reportField.Name;
                }
                fieldList[xFieldList.Count] = ItemTextbase.UserItemBarCode;

                XmlElement xRecSet = itemRT.QueryX("find '" + ItemTextbase.UserItemCatID + "' = "
                    + QueryValue(catID), fieldList, sortList);

                XmlNodeList xResultList = itemRT.RecordNodes(xRecSet);

                if (xResultList.Count > 0)
                {
                    Hashtable loans = null;
                    if (showLoans)
                    {
                        // As with the items, one extra slot holds the loan's item barcode field,
                        // so GetOpenLoans can key each loan by barcode even when LoanInfo does not
                        // list it.
                        string[] loanFieldList = new string[xLoanFieldList.Count + 1];
                        for (int i = 0; i < xLoanFieldList.Count; i++)
                        {
                            ReportField reportField = new ReportField(xLoanFieldList[i], LoanTextbase.TextbaseName);
                            loanFieldList[i] = reportField.Name;
                        }
                        loanFieldList[xLoanFieldList.Count] = LoanTextbase.UserLoanItemBC;
                        loans = GetOpenLoans(catID, loanFieldList);
                    }
                    int maxItems = ReportsConfig.Instance.MaxItems(currentFullReportName);

                    strbReturn.Append("<table>");
                    // HeadingStyle takes precedence over the CSS class. The class defaults to
                    // display_head when ItemInfo gives none.
                    string headCss = "display_head";
                    if (reportItemInfo.HeadingCss != "")
                    {
                        headCss = reportItemInfo.HeadingCss;
                    }
                    if (reportItemInfo.HeadingStyle != "")
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td style='" + reportItemInfo.HeadingStyle + "' colspan=2><p>");
                    }
                    else
                    {
                        strbReturn.Append("<tr><td><p /></td></tr><tr><td class='" + headCss + "' colspan=2><p>");
                    }
                    strbReturn.Append(reportItemInfo.Heading);
                    strbReturn.Append("</p></td></tr>");

                    // iIndex is zero-based and counts every written item, whether or not numbers
                    // are shown. The displayed number is iIndex + 1.
                    int iIndex = 0;
                    foreach (XmlNode node in xResultList)
                    {
                        if (iIndex >= maxItems)
                        {
                            break;
                        }
                        string sEntry = "";
                        if (reportItemInfo.ShowItemNumber)
                        {
                            sEntry = (iIndex + 1) + ". ";
                        }
                        iIndex++;

                        // The item's row text comes entirely from the ItemInfo fields, each
                        // formatted by FormatFieldInfo.
                        sEntry += FormatOtherInfoFields(xFieldList, ItemTextbase.TextbaseName, (XmlElement)node);

                        if (showLoans)
                        {
                            string barcode = GetEntriesX(ItemTextbase.TextbaseName, GenieTextbase.StrNamespace,
                                (XmlElement)node, ItemTextbase.ItemBarCode);
                            // loans is non-null here because showLoans was true when it was
                            // filled.
                            XmlElement loan = (barcode != "") ? (XmlElement)loans[barcode] : null;
                            if (loan != null)
                            {
                                sEntry += FormatOtherInfoFields(xLoanFieldList, LoanTextbase.TextbaseName, loan);
                            }
                        }
                        strbReturn.Append("<tr><td>" + sEntry + "</td></tr>");
                    }
                }
            }
            catch (Exception exc)
            {
                Utils.LogErrors(exc);
                DetailStatus.Visible = true;
                DetailStatus.Text = ResUtil.GetString("ErrorText_RecordLoad") + "<br />" +
                    exc.Message + "<br /><br />";
                DetailStatus.CssClass = "edit_error";
            }

            if (strbReturn.Length > 0)
            {
                strbReturn.Append("</table>");
                return strbReturn.ToString();
            }
            return "";
        }

        /// <summary>
        /// Open loans of a catalog record by item barcode (the first loan found per barcode).
        /// fieldList null returns all fields.
        /// </summary>
        private Hashtable GetOpenLoans(string catID, string[] fieldList)
        {
            // Returns an empty table when the record has no open loans, so callers' lookups yield
            // null rather than failing.
            Hashtable loans = new Hashtable();
            LoanTextbase loanRT = new LoanTextbase();
            // The open-loan qualifier is appended to the catalog-ID search, so loans already
            // returned are left out.
            XmlElement xRecSet = loanRT.QueryX("find '" + LoanTextbase.UserLoanCatID + "' = "
                + QueryValue(catID) + " " + loanRT.OpenLoanQualifier(), fieldList, null);
            if (loanRT.NumRecs(xRecSet) > 0)
            {
                foreach (XmlNode node in loanRT.RecordNodes(xRecSet))
                {
                    string barcode = GetEntriesX(LoanTextbase.TextbaseName, GenieTextbase.StrNamespace,
                        (XmlElement)node, LoanTextbase.LoanItemBC);
                    // Loans with no barcode are skipped. If two open loans share barcode "B1", the
                    // first in result order is kept and the second is ignored.
                    if (barcode != "" && !loans.ContainsKey(barcode))
                    {
                        loans.Add(barcode, node);
                    }
                }
            }
            return loans;
        }

        /// <summary>
        /// One record laid out by the Field elements of a report sub-section, as the reserve
        /// and serial info do: %%Label prints Display, other tags print nothing.
        /// </summary>
        private string FormatOtherInfoFields(XmlNodeList xFieldList, string textbaseName, XmlElement record)
        {
            // Fields are concatenated in config order with no separator of their own; any spacing
            // comes from FormatFieldInfo.
            string sEntry = "";
            foreach (XmlNode xField in xFieldList)
            {
                string strTemp = "";
                ReportField reportField = new ReportField(xField, textbaseName);
                if (reportField.Name != "")
                {
                    // A dotted field is looked up under the name SecondaryField.PrimaryField;
                    // otherwise only PrimaryField is read from the record.
                    if (reportField.HasDot())
                    {
                        strTemp = GetEntriesX(textbaseName, GenieTextbase.StrNamespace, record,
                            reportField.SecondaryField + "." + reportField.PrimaryField);
                    }
                    else
                    {
                        strTemp = GetEntriesX(textbaseName, GenieTextbase.StrNamespace, record,
                            reportField.PrimaryField);
                    }
                }
                else if (reportField.PreDefinedTag == "%%Label" && reportField.Display != "")
                {
                    strTemp = reportField.Display;
                }
                // The value is passed to FormatFieldInfo even when empty, so the field's
                // formatting settings decide what an empty field produces.
                sEntry += this.FormatFieldInfo(strTemp, reportField);
            }
            return sEntry;
        }
        #endregion
    }
}
