/*
 * Renders one label as an absolutely positioned Panel, placed on a grid of NumberAcross columns by
 * its index. Each text area of the label becomes a child Panel filled with Labels, one per field.
 * Field text comes from the record node, and from the item node when one is given, through
 * Utils.GetEntriesXForReport. It is HTML-encoded and then decorated by FormatFieldInfo with
 * headers, functions, separators, upper case and footers. CreateControls stores the textbase name
 * that GetEntriesX later reads, so it must run before any field is populated.
 */
using System;
using System.Drawing;
using System.Xml;
using Evdanix.Genie.Utilities;
using System.Collections;
using System.Web.UI.WebControls;

namespace Evdanix.Genie
{
    /// <summary>
    ///This user control displays formatted data in HTML. 
    /// </summary>
    public class BookLabelControl : System.Web.UI.UserControl
    {
        private string currentTextbaseName;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #region Web Form Designer generated code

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
        }
        #endregion

        /// <summary>
        /// Populates a Panel control with data. 
        /// </summary>
        public void CreateControls(LabelInfo labelInfo, int labelIndex, XmlNode node, XmlNode itemNode, string textbaseName)
        {
            // Stays 0 for labels in the first row.
            decimal top = 0;
            this.currentTextbaseName = textbaseName;
            // The width comes from the text areas, not from labelInfo.Width, which is used only
            // for spacing between columns.
            decimal panelWidth = CalculatePanelWidth(labelInfo);

            //for calculating the height of the label
            decimal panelHeight = labelInfo.Height;
            // Within each set of NumberDown rows, the last row uses LastSetHeight. For example,
            // with NumberAcross 3 and NumberDown 4, index 11 is row 3 and 3 % 4 == 3, so it gets
            // LastSetHeight. Index 12 is row 4 and gets Height.
            if (labelInfo.NumberDown != 0 && labelInfo.NumberAcross != 0)
            {
                int labelRow = labelIndex / labelInfo.NumberAcross;
                if (labelRow % labelInfo.NumberDown == (labelInfo.NumberDown - 1))
                {
                    panelHeight = labelInfo.LastSetHeight;
                }
            }

            // A NumberAcross of 0 adds nothing, which also keeps the divisions below from failing.
            if (labelInfo.NumberAcross != 0)
            {
                decimal left;
                // Both branches end with left = column × Width and top = row × Height. For
                // example, with NumberAcross 3, Width 2.5 and Height 1, index 7 is column 1 and
                // row 2, so left is 2.5 and top is 2. Top always steps by Height, even after a
                // shorter last row.
                if (labelIndex % labelInfo.NumberAcross != 0)
                {
                    left = (labelIndex % labelInfo.NumberAcross) * labelInfo.Width;
                    top = (labelIndex / labelInfo.NumberAcross) * labelInfo.Height;
                }
                else
                {
                    if (labelIndex / labelInfo.NumberAcross > 0)
                        top = (labelIndex / labelInfo.NumberAcross) * labelInfo.Height;
                    left = 0;
                }

                // The outer border is black and the text-area borders are red, and both follow the
                // same ShowBorder flag.
                System.Web.UI.WebControls.Panel labelBox = CreatePanel(labelInfo.Name, labelInfo.Unit, left.ToString(), top.ToString(), panelWidth.ToString(), panelHeight.ToString(), labelInfo.ShowBorder, Color.Black);
                this.Controls.Add(labelBox);

                if (labelInfo.TextAreaList != null && labelInfo.TextAreaList.Count != 0)
                {
                    for (int j = 0; j < labelInfo.TextAreaList.Count; j++)
                    {
                        TextArea textArea = (TextArea)labelInfo.TextAreaList[j];
                        if (textArea != null)
                        {
                            System.Web.UI.WebControls.Panel dataBox = CreatePanel(textArea.Name, labelInfo.Unit, textArea.Left, textArea.Top, textArea.Width, textArea.Height, labelInfo.ShowBorder, Color.Red);
                            if (textArea.Align != "")
                                dataBox.Attributes.Add("Align", textArea.Align);
                            labelBox.Controls.Add(dataBox);
                            // Record fields are added first, then item fields go into the same
                            // text area after them.
                            PopulateFieldContent(dataBox, textArea.FieldList, node);
                            if (itemNode != null)
                                PopulateFieldContent(dataBox, textArea.ItemFieldList, itemNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the width of a Panel control. 
        /// </summary>
        private static decimal CalculatePanelWidth(LabelInfo labelInfo)
        {
            decimal panelWidth = 0;
            // The null check sits in the loop condition, so a null list gives width 0.
            for (int j = 0; labelInfo.TextAreaList != null && j < labelInfo.TextAreaList.Count; j++)
            {
                TextArea textArea = (TextArea)labelInfo.TextAreaList[j];
                if (textArea != null)
                {
                    // For example, areas at Left 0.2 with Width 2.0 and at Left 1.5 with Width 1.0
                    // give a width of 2.5, the rightmost edge. Convert.ToDecimal throws on text
                    // that is not a number.
                    decimal textAreaRight = Convert.ToDecimal(textArea.Left) + Convert.ToDecimal(textArea.Width);
                    if (textAreaRight > panelWidth)
                    {
                        panelWidth = textAreaRight;
                    }
                }
            }
            return panelWidth;
        }


        /// <summary>
        /// Creates a Panel control. 
        /// </summary>
        private static System.Web.UI.WebControls.Panel CreatePanel(string labelName, string unit, string leftPos, string topPos, string width, string height, bool showBorder, Color color)
        {
            System.Web.UI.WebControls.Panel panel = new System.Web.UI.WebControls.Panel();
            panel.ID = labelName;
            panel.Style.Add("Position", "absolute");
            // The unit is appended to each value as is, so with unit "in" a left of 2.5 becomes
            // "2.5in".
            panel.Style.Add("Left", leftPos + unit);
            panel.Style.Add("Top", topPos + unit);
            panel.Style.Add("Width", width + unit);
            panel.Style.Add("Height", height + unit);
            // Text that runs past the area's size is clipped.
            panel.Style.Add("Overflow", "hidden");
            panel.BorderColor = color;
            if (showBorder)
                panel.BorderWidth = Unit.Pixel(1);
            else
                panel.BorderWidth = Unit.Pixel(0);
            return panel;
        }


        /// <summary>
        /// Populates the Panel control with data. 
        /// </summary>
        private void PopulateFieldContent(System.Web.UI.WebControls.Panel labelBox, ArrayList fieldList, XmlNode node)
        {
            // node is cast to XmlElement below, so it must be an element.
            if (fieldList == null)
                return;
            for (int j = 0; j < fieldList.Count; j++)
            {
                string leftHandMarker;
                string labelResult = "";
                ReportField labelField = (ReportField)fieldList[j];
                if (labelField.Name != "")
                {
                    // Each entry is encoded, while the separator between entries stays a line break.
                    labelResult = System.Web.HttpUtility.HtmlEncode(GetEntriesX((XmlElement)node, labelField.Name)).Replace(System.Web.HttpUtility.HtmlEncode(Utils.ReportSeparator), Utils.ReportSeparator);
                }
                else if (labelField.PreDefinedTag == "%%Label")
                {
                    if (labelField.Display != "")
                        labelResult = labelField.Display;
                }

                leftHandMarker = FormatFieldInfo(labelResult, labelField);

                System.Web.UI.WebControls.Label label = new System.Web.UI.WebControls.Label();
                label.Text = leftHandMarker;
                // An inline style takes precedence, and CssClass is used only when Style is empty.
                if (labelField.Style != "")
                    label.Attributes.Add("style", labelField.Style);
                else if (labelField.CssClass != "")
                    label.Attributes.Add("class", labelField.CssClass);

                labelBox.Controls.Add(label);
            }
        }


        /// <summary>
        /// Formats a field's data for display. 
        /// </summary>
        public string FormatFieldInfo(string strFieldValue, ReportField labelField)
        {
            string strReturn = "";
            // Header is used only when both it and the value are non-empty. Otherwise
            // NoContentHeader is added, which also happens for a non-empty value when Header is
            // empty.
            if (labelField.Header != "" && strFieldValue != "")
                strReturn += labelField.Header;
            else
                strReturn += labelField.NoContentHeader;

            // numberofentries and firstentry are left out of FunctionHandler here.
            if (labelField.UseFunction != "" && labelField.UseFunction.ToLower() != "numberofentries" && labelField.UseFunction.ToLower() != "firstentry")
            {
                strFieldValue = Functions.FunctionHandler(labelField, strFieldValue);
            }

            // A TreatAs other than wordlist leaves the value as it is and also skips the separator
            // handling.
            if (labelField.TreatAs != "")
            {
                switch (labelField.TreatAs.ToString().ToLower())
                {
                    case "wordlist":
                        strFieldValue = Utils.ConstructWordList(strFieldValue, false);
                        break;
                }
            }
            else if (labelField.Separator != "")
            {
                // Entries are rejoined with the field's own separator. For example, A, B and C
                // joined by ReportSeparator, with Separator "; ", become "A; B; C". Any "|"
                // already in the data is split as well.
                strFieldValue = strFieldValue.Replace(Utils.ReportSeparator, "|");
                string[] parts = strFieldValue.Split('|');
                for (int k = 0; k < parts.Length; k++)
                {
                    if (k > 0)
                    {
                        strFieldValue += labelField.Separator;
                        strFieldValue += parts[k];
                    }
                    else
                    {
                        strFieldValue = parts[k];
                    }
                }
            }

            // This runs after joining, so an added separator is upper-cased too.
            if (labelField.UpperCase == true)
            {
                strFieldValue = strFieldValue.ToUpper();
            }

            strReturn += strFieldValue;

            // The check uses the value after functions and joining. If the footer starts with the
            // value's last character, that character is not repeated: "Smith." with footer ". "
            // gets only " " appended.
            if (labelField.Footer != "" && strFieldValue != "")
            {
                char lastChar = strFieldValue[strFieldValue.Length - 1];
                string ft = labelField.Footer;
                if (ft.Length > 0 && ft[0] == lastChar)
                {
                    strReturn += ft.Substring(1, ft.Length - 1);
                }
                else
                    strReturn += labelField.Footer;
            }
            return strReturn;
        }

        /// <summary>
        /// Gets the entries of a field from a record through Utils.GetEntriesXForReport. 
        /// </summary>
        private string GetEntriesX(XmlElement xRecSet, string AppFieldName)
        {
            string genieschema = "http://www.evdanix.com/webpublisher/query";
            // Relies on currentTextbaseName having been set by CreateControls.
            return Utils.GetEntriesXForReport(this.currentTextbaseName, genieschema, xRecSet, AppFieldName);
        }
    }
}
