/*
 * Loads report data into a DataSet and shows it in a DataGrid. SetupReportData applies the
 * report's schema to TextbaseData, runs the report's XSLT over the query document and loads the
 * result into that DataSet. On Load, the grid is rebuilt and bound only if TextbaseData already
 * has tables, so SetupReportData must run before this control's Load event for anything to appear.
 * The grid gets an optional item-number column, then one template column that renders each record;
 * its padding and widths come from ReportsConfig by report name.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Xsl;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	/// <summary>
	///Used by BatchPrint.ascx to display Genie data. 
	/// </summary>
	public class BatchPrintControl : System.Web.UI.UserControl
	{
		protected System.Data.DataSet TextbaseData;
        public DataGrid DataGrid1;
        private string currentTextbaseName;
        private string currentReportName;
        /// <summary>
        /// Passed unchanged to each GenieReportTemplate built for the grid.
        /// </summary>
        private DataTable calculationTable;

        #region Web Form Designer generated code
        private void Page_Load(object sender, EventArgs e)
        {
            // With no tables, the grid is neither built nor bound.
            if (this.TextbaseData != null && this.TextbaseData.Tables.Count > 0)
            {
                // Columns and DataSource must be in place before DataBind, because binding renders
                // rows through these columns.
                CreateDataGridControl();
                try
                {
                    DataBind();
                }
                catch (Exception ex)
                {
                    // The errorDisplayed flag lives on the parent batch_print page, so any later
                    // failure that checks it is neither logged nor written again for that page.
                    if (!((batch_print)this.Parent.Page).errorDisplayed)
                    {
                        Utils.LogErrors(ex);
                        System.Web.HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ex.Message));
                        ((batch_print)this.Parent.Page).errorDisplayed = true;
                    }
                }
            }
        }
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            this.InitializeComponent();
            base.OnInit(e);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TextbaseData = new DataSet();
            ((System.ComponentModel.ISupportInitialize)(this.TextbaseData)).BeginInit();
            // 
            // TextbaseData
            // 
            this.TextbaseData.DataSetName = "NewDataSet";
            this.TextbaseData.Locale = new System.Globalization.CultureInfo("en-US");
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.TextbaseData)).EndInit();

        }
        #endregion

        /// <summary>
        /// Populate the data grid. 
        /// </summary>
        public bool SetupReportData(string TextbaseName, string ReportName, XmlDocument doc, DataTable CalculationTable)
        {
            this.currentTextbaseName = TextbaseName;
            this.currentReportName = ReportName;
            this.calculationTable = CalculationTable;
            try
            {
                // Reset drops both the tables and the schema of an earlier report. If it throws, a
                // new DataSet replaces the old one, and that DataSet lacks the name and en-US
                // locale set in InitializeComponent.
                TextbaseData.Reset();
            }
            catch (Exception)
            {
                TextbaseData = new DataSet();
            }

            // SetSchema returns true or throws, so a schema failure reaches the caller as an
            // exception that names the report.
            if (!SetSchema(currentTextbaseName, currentReportName, TextbaseData))
                return false;

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(Utils.BuildReportDataTransform(currentTextbaseName, currentReportName));

            StringBuilder sb = new StringBuilder();
            StringWriter sr = new StringWriter(sb);
            transform.Transform(doc, null, sr);

            // XmlDataDocument is tied to TextbaseData, so loading the transform output from this
            // UTF-16 byte stream fills the DataSet tables defined by the schema.
            byte[] gResult = System.Text.UnicodeEncoding.Unicode.GetBytes(sb.ToString().ToCharArray());
            XmlDataDocument xmlDoc = new XmlDataDocument(TextbaseData);
            MemoryStream ms = new MemoryStream(gResult);
            xmlDoc.Load(ms);
            ms.Close();
            // The schema has to define an Error table, because it is indexed here without a null
            // check. Any row means the query reported an error, and the third column of the first
            // row is added to the message.
            if (TextbaseData.Tables["Error"].Rows.Count > 0)
                throw new Exception(ResUtil.GetString("ErrorText_Query") + " " + TextbaseData.Tables["Error"].Rows[0].ItemArray[2]);

            return true;
        }

        /// <summary>
        /// Dynamically construct the report's schema. This schema will be used by the data grid.
        /// </summary>
        private bool SetSchema(string TextbaseName, string ReportName, DataSet TextbaseData)
        {
            try
            {
                Utils.SetSchema(TextbaseName, ReportName, TextbaseData);
            }
            catch (Exception ex)
            {
                throw new Exception(ResUtil.GetString("ErrorText_ReportSchema", ReportName, ex.Message));
            }
            return true;
        }

        #region DataGrid Setup Handling
        internal void CreateDataGridControl()
        {
            //clear out the grid columns first
            while (DataGrid1.Columns.Count > 0)
                DataGrid1.Columns.RemoveAt(0);

            // Added first, so the item-number column renders left of the report column.
            if (ItemNumberVisible)
            {
                TemplateColumn tcolumn = new TemplateColumn();
                DataGrid1.Columns.Add(tcolumn);
                tcolumn.ItemTemplate = new TemplateForItemColumn(DataGrid1, true, false);
                tcolumn.ItemStyle.Width = Unit.Pixel(ItemNumberColumnWidth);
                tcolumn.ItemStyle.VerticalAlign = VerticalAlign.Top;
            }

            TemplateColumn column = new TemplateColumn();
            DataGrid1.Columns.Add(column);
            // One column holds the whole formatted record rather than one column per field.
            column.ItemTemplate = new GenieReportTemplate(ListItemType.Item, currentReportName, currentTextbaseName, "", "", "", this.calculationTable, true);

            DataGrid1.DataSource = this.TextbaseData;

            string cellPadding = ReportsConfig.Instance.GetReportAttribute(currentReportName, "CellPadding");
            // An empty attribute keeps the grid's default padding; a non-numeric value makes
            // int.Parse throw.
            if (cellPadding != "")
                DataGrid1.CellPadding = int.Parse(cellPadding);
        }

        /// <summary>
        /// Returns the width of the item number column
        /// </summary>
        protected int ItemNumberColumnWidth
        {
            get
            {
                // For example, ShowItemNumber "true" with no ItemNumberWidth gives 40, and
                // ItemNumberWidth "60" gives 60 whether or not numbering is shown. A value such as
                // "abc" gives 0.
                int width = 0;
                if (ItemNumberVisible == true)
                    width = 40;

                string columnWidth = ReportsConfig.Instance.GetReportAttribute(currentReportName, "ItemNumberWidth");

                if (!String.IsNullOrEmpty(columnWidth))
                {
                    try
                    {
                        width = Int32.Parse(columnWidth);
                    }
                    catch
                    {
                        width = 0;
                    }
                }
                return width;
            }
        }

        protected bool ItemNumberVisible
        {
            get
            {
                string strShowItemNumber = ReportsConfig.Instance.GetReportAttribute(currentReportName, "ShowItemNumber");
                // Trim and ToLower let " True " count as true. This relies on GetReportAttribute
                // returning a non-null string.
                return strShowItemNumber.Trim().ToLower() == "true";
            }

        }
        #endregion
    }
}
