/*
 * Supplies repeater templates whose items are labels filled in at data-binding time from report
 * field settings. The constructor records the report, textbase and session, reads the report's
 * default CSS class and notes whether the request is for a cart page. SetGroupInfo must be called
 * before binding, because the binding handler reads the enclosing grid item and the total tables
 * it stores. During binding, the repeater's numeric ID selects a report field and its DataMember
 * selects the row column, and the label text depends on the item type: separator text, a header, a
 * footer, or the row value shaped by a function, a template or its TreatAs kind.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// An repeater template creation class
    /// </summary>
    public class RepeaterTemplate:ITemplate
    {
        /// <summary>
        /// Decides which of the four label kinds InstantiateIn creates; other item types get
        /// nothing.
        /// </summary>
        private ListItemType templateType;
        private string currentReportName;
        private string currentTextbaseName = "";
        /// <summary>
        /// Passed on to see-also links as the session value.
        /// </summary>
        private string currentSessionKey = "";
        // Grouping information
        private string currentGroupKeyName = "";
        private string currentGroupKeyValue = "";
        /// <summary>
        /// The sub-total and grand-total tables are only handed on to Functions.FunctionHandler.
        /// </summary>
        private DataTable calculationTable;
        private DataTable grandTotalsTable;
        // The container the repeater will be put into
        private DataGridItem dataGridContainer;
        private bool isBatchPrint = false;
        /// <summary>
        /// Set on cart pages; together with isBatchPrint it replaces see-also links with plain
        /// text.
        /// </summary>
        private bool isInfoCart = false;
        /// <summary>
        /// Keeps the missing-field error from being written more than once per template instance.
        /// </summary>
        private bool errorDisplayed = false;
        private string defaultClass = "";
        /// <summary>
        /// Creates a new repeater template
        /// </summary>
        /// <param name="type"> Indicates the item type to create</param>
        /// <param name="reportName">The report name</param>
        /// <param name="textbaseName">The textbase name</param>
        /// <param name="sessionID">The current session ID</param>
        public RepeaterTemplate(ListItemType type, string reportName, string textbaseName, string sessionID, bool batchPrintFlag )
        { 
            templateType = type;
            currentReportName = reportName;
            currentTextbaseName = textbaseName;
            currentSessionKey = sessionID;
            isBatchPrint = batchPrintFlag;
            // A report without a DefaultClass attribute falls back to SearchResultsText.
            defaultClass = ReportsConfig.Instance.GetReportAttribute(currentReportName, "DefaultClass");
            if(String.IsNullOrEmpty(defaultClass))
            {
                defaultClass = "SearchResultsText";
            }
            // GetLeftPart(UriPartial.Path) drops the query string, so only the path is searched,
            // case-insensitively, for opac_cart or catalog_cart.
            string currentTemplateUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
            if(currentTemplateUrl.ToLower().IndexOf("opac_cart") != -1 || currentTemplateUrl.ToLower().IndexOf("catalog_cart") != -1)
            {
                isInfoCart = true;
            }
        }

        /// <summary>
        /// Use this method to set any grouping information before calling the 
        /// InstantiateIn method
        /// </summary>
        /// <param name="groupKeyName">The name of the field the grouping put on</param>
        /// <param name="groupKeyValue">The value of the field the grouping is put on </param>
        /// <param name="container">The container the repeater is instantiated into.</param>
        /// <param name="grandTotals">The grand totals for the report</param>
        /// <param name="calculation">The sub totals for the report</param>
        public void SetGroupInfo(string groupKeyName, string groupKeyValue, DataGridItem container, DataTable grandTotals, DataTable calculation)
        {
            currentGroupKeyName = groupKeyName;
            currentGroupKeyValue = groupKeyValue;
            calculationTable = calculation;
            grandTotalsTable = grandTotals;
            dataGridContainer = container;
        }

        /// <summary>
        ///  Instantiates a repeater into a container
        /// </summary>
        /// <param name="container">The container to fill</param>
        public void InstantiateIn(System.Web.UI.Control container)
        {  
            // Each recognised type adds an empty label carrying the default class, and its text is
            // set later in Repeater_DataBinding. Any other ListItemType, such as AlternatingItem,
            // adds no control.
            switch (templateType)
            {
                case ListItemType.Separator:
                    Label separator = new Label();
                    separator.Attributes.Add("class",defaultClass);
                    separator.DataBinding += new EventHandler(Repeater_DataBinding);
                    container.Controls.Add(separator);
                    break;

                case ListItemType.Header:
                    Label header = new Label();
                    header.Attributes.Add("class",defaultClass); 
                    header.DataBinding += new EventHandler(Repeater_DataBinding);
                    container.Controls.Add(header);
                    break;
                case ListItemType.Item: 
                    Label item = new Label();
                    item.Attributes.Add("class",defaultClass);
                    item.DataBinding += new EventHandler(Repeater_DataBinding);
                    container.Controls.Add(item);
                    break;
                case ListItemType.Footer:
                    Label footer = new Label();
                    footer.Attributes.Add("class",defaultClass);
                    footer.DataBinding += new EventHandler(Repeater_DataBinding);
                    container.Controls.Add(footer);
                    break;
            }
        }

        /// <summary>
        /// Handles the repeater's data binding
        /// </summary>
        private void Repeater_DataBinding(Object sender, EventArgs e) 
        {
            // The sender is the label; its naming container is the RepeaterItem, whose parent must
            // be a Repeater whose DataSource is a DataView.
            Label lc = (Label )sender;
	        RepeaterItem container = (RepeaterItem )lc.NamingContainer;
            // Get the actual repeater
            string groupMember = ((Repeater)container.Parent).DataMember;
            // DataMember is the prefix of the column read below, so a member Title reads column
            // Title_Column.
            DataView dv = (DataView)((Repeater)(container.Parent)).DataSource;

            // Get the individual field 
            ReportField reportField = ReportsConfig.Instance.GetReportFieldByIndex(currentTextbaseName,currentReportName, int.Parse(container.Parent.ID));
            // The repeater's ID must parse as an integer, which indexes the report fields. When no
            // field matches, the error is written straight into the response once and every
            // affected label stays empty.
            if(reportField == null)
            {
                if(!errorDisplayed)
                {
                    HttpContext.Current.Response.Write(
                        Utils.FormatErrorDisplay(
                        ResUtil.GetString
                        (
                        "ConfigError_RFONotFound",
                        (container.Parent.ID))));
                    errorDisplayed = true;
                }
                return;
            }
            // A group header shows only on the first grid record of its group and a group footer
            // only on the last; on other records the label is cleared.
            if(reportField.GroupHeader && 
               !Utils.IsFirstRecordInGroup
                            (currentGroupKeyName, 
                            currentGroupKeyValue, 
                            dataGridContainer.DataSetIndex,
                            (DataSet)((DataGrid)dataGridContainer.Parent.Parent).DataSource))
            {
                lc.Text = "";
                return;
            }
            // make sure we only display the group footer on the last record having the same 
            // value
            if(reportField.GroupFooter &&
               !Utils.IsLastRecordInGroup
                            (currentGroupKeyName,
                            currentGroupKeyValue, 
                            dataGridContainer.DataSetIndex,
                            (DataSet)((DataGrid)dataGridContainer.Parent.Parent).DataSource))
            {
                lc.Text = "";
                return;
            }
            // An inline style takes precedence: the field's CSS class is added only when no style
            // is set, and with neither the label keeps the default class.
            string s = reportField.Style;
            string styleClass = reportField.CssClass;
            string repeaterColumnValue;
            switch (container.ItemType)
            {
                case ListItemType.Separator:
                    lc.Text = reportField.Separator;
                    if(!String.IsNullOrEmpty(s))
                    {
                        lc.Attributes.Add("style",s);
                    }
                    else if(!String.IsNullOrEmpty(styleClass))
                    {
                        lc.Attributes.Add("class",styleClass);
                    }
                    break;

                case ListItemType.Header:
                    string headHelper = "";
                    // The header tests the first row's column. After the %%GroupStart and
                    // %%GroupEnd markers are removed, any remaining text selects Header, while an
                    // empty view or empty value selects NoContentHeader.
                    if(dv.Count != 0)
                    {
                        headHelper = dv[0][groupMember + "_Column"].ToString() ;
                    }
                    headHelper = headHelper.Replace("%%GroupStart","");
                    headHelper = headHelper.Replace("%%GroupEnd","");
                    if(headHelper != "" )
                    {
                        lc.Text = reportField.Header;
                    }
                    else
                    {
                        lc.Text = reportField.NoContentHeader;
                    }
                    if(!String.IsNullOrEmpty(s))
                    {
                        lc.Attributes.Add("style",s);
                    }
                    else if(!String.IsNullOrEmpty(styleClass))
                    {
                        lc.Attributes.Add("class",styleClass);
                    }
                    break;
                case ListItemType.Footer:
                    string footHelper = "";
                    if(dv.Count != 0)
                    {
                        // The footer looks at the last row, with < escaped and the markers
                        // removed; if nothing is left the label stays empty and unstyled.
                        footHelper = dv[dv.Count-1][groupMember + "_Column"].ToString().Replace("<","&lt;");
                    }
                    footHelper = footHelper.Replace("%%GroupStart","");
                    footHelper = footHelper.Replace("%%GroupEnd","");
                    if (footHelper != "" )
                    {
                        // If the footer starts with the value's last character, that character is
                        // dropped from the footer, so a value ending in . with footer .) produces
                        // ).
                        char c = footHelper[footHelper.Length-1];
                        string s_footer = reportField.Footer;
                        if(s_footer.Length > 0)
                        {
                            if(s_footer[0] == c)
                            {
                                lc.Text = s_footer.Substring(1,s_footer.Length-1);
                            }
                            else
                            {
                                lc.Text = s_footer;
                            }
                        }
                        else
                        {
                            lc.Text = s_footer;
                        }
                    }
                    else
                    {
                        break;
                    }
                    if(!String.IsNullOrEmpty(s))
                    {
                        lc.Attributes.Add("style",s);
                    }
                    else if(!String.IsNullOrEmpty(styleClass))
                    {
                        lc.Attributes.Add("class",styleClass);
                    }
                    break;

                default:
                    // Special processing - so we have to take a little special steps...
                    if(reportField.UseFunction != "" && 
                        reportField.UseFunction.ToLower() != "numberofentries" &&
                        reportField.UseFunction.ToLower() != "firstentry" &&
                        reportField.UseFunction.ToLower() != "numberofwords")
                    {
                        lc.Text = Functions.FunctionHandler(reportField, currentTextbaseName, currentReportName, dataGridContainer, grandTotalsTable, calculationTable);
                        if (reportField.UpperCase == true)
                        {
                            lc.Text = lc.Text.ToUpper();
                        }
                    }
                    else if(reportField.UseTemplate != "")
                    {
                        // The column value is HTML-encoded into every %s of the template, so
                        // template <b>%s</b> with A&B gives <b>A&amp;B</b>. An empty value leaves
                        // the label blank, and the group markers are not removed here.
                        repeaterColumnValue = GetFieldValue(container,groupMember + "_Column");
                        if(repeaterColumnValue != "")
                        {
                            lc.Text =reportField.UseTemplate.Replace("%s",HttpUtility.HtmlEncode(repeaterColumnValue));
                        }
                    }
                    else // Perform the regular processing...
                    {
                        string treatAs = reportField.TreatAs;
                        string separator = reportField.Separator;
                        // Markers are removed and upper-casing is applied before the empty check,
                        // so a value made only of markers leaves the label empty and unstyled.
                        repeaterColumnValue = GetFieldValue(container,groupMember + "_Column");
                        repeaterColumnValue = repeaterColumnValue.Replace("%%GroupStart","");
                        repeaterColumnValue = repeaterColumnValue.Replace("%%GroupEnd","");
                        if(reportField.UpperCase == true)
                        {
                            repeaterColumnValue = repeaterColumnValue.ToUpper();
                        }
                            

                        if(repeaterColumnValue == "")
                        {
                            return;
                        }

                        // TreatAs is matched case-insensitively; the Utils helpers build the
                        // markup for each kind, and any unlisted kind shows the value with only <
                        // escaped.
                        switch (treatAs.ToLower())
                        {
                            case "email":
                                lc.Text = Utils.ConstructEmailLink(repeaterColumnValue,reportField.Separator,reportField.UpperCase);
                                break;
                            case "seealso":
                                // See-also links are built only outside batch print and cart
                                // pages; otherwise the value is shown as escaped text.
                                if(!isBatchPrint && !isInfoCart)
                                    lc.Text = Utils.ConstructSeeAlsoLink(repeaterColumnValue,groupMember,separator, currentTextbaseName ,currentReportName, currentSessionKey ,reportField.UpperCase);
                                else
                                    lc.Text = repeaterColumnValue.Replace("<","&lt;");
                                break;
                            case "url":
                                lc.Text = Utils.ConstructURL(repeaterColumnValue,groupMember,reportField.Separator,reportField.UpperCase);
                                break;
                            case "wordlist":
                                // Each space starts a new line and underscores then become spaces,
                                // so red_wine white shows red wine and white on two lines.
                                lc.Text = HttpUtility.HtmlEncode(repeaterColumnValue).Replace(" ","<br />").Replace("_"," ");
                                break;
                            case "filelink" :
                                lc.Text = Utils.ConstructFileLink(repeaterColumnValue,reportField.Separator, reportField.UpperCase);
                                break;
                            case "imagelink" :
                                lc.Text = Utils.ConstructImageLink(repeaterColumnValue,reportField.Separator, reportField.UpperCase);
                                break;
                            case "tocimagelink" :
                                lc.Text = Utils.ConstructToCImageLink(repeaterColumnValue,reportField.Separator, reportField.UpperCase);
                                break;
                            case "image" :
                                lc.Text = Utils.ConstructInlineImage(repeaterColumnValue,reportField.UpperCase, reportField.ImageWidth, reportField.ImageHeight);
                                break;
                            case "tocimage":
                                lc.Text = Utils.ConstructToCInlineImage(repeaterColumnValue,reportField.UpperCase, reportField.ImageWidth, reportField.ImageHeight);
                                break;
                            case "tocicon":
                                lc.Text = Utils.ConstructToCIconButton(repeaterColumnValue);
                                break;
                            default:
                                lc.Text = repeaterColumnValue.Replace("<","&lt;");
                                break;
                        }
                        if(!String.IsNullOrEmpty(s))
                        {
                            lc.Attributes.Add("style",s);
                        }
                        else if(!String.IsNullOrEmpty(styleClass))
                        {
                            lc.Attributes.Add("class",styleClass);
                        }
                            
                    }
                    break;
            }
        }

        /// <summary>
        /// Extracts a value from a repeater using a specified field
        /// </summary>
        /// <param name="container">The repeater</param>
        /// <param name="fieldName">The name of the field to use when extracting the value</param>
        /// <returns>A string representing the ...string</returns>
        public static string GetFieldValue(RepeaterItem container, string fieldName)
        {
        	try
            {
                // DataBinder.Eval reads the named column from the row's data item. Any failure,
                // including a value that is not a string, is reported as a missing field.
                return (string)DataBinder.Eval(container.DataItem, fieldName);
            } 
            catch
            {
                string temp = fieldName;
                // _at_ in the column name is turned back into @ for the message, so
                // Author_at_Name_Column is reported as Author@Name_Column.
                temp = temp.Replace("_at_","@");
                string s = ResUtil.GetString("ConfigError_FieldNotFound", ReportsConfig.Instance.ReportsConfigFile, temp);
                Exception e = new Exception(s);
                throw e;
            }
        }
    }

}
