/*
 * Builds the controls of a report row and fills them in when the row is data-bound. Each Create
 * method adds a label, link, button, checkbox or repeater to the given table cell, or to the
 * container when the cell is null, and most of them hook DataGrid_DataBinding. That handler runs
 * for each DataGridItem, picks a branch from the sender's exact type, and reads values from the
 * item's record. A bound label holds its report field index as text until binding, when the index
 * is parsed back to look up the field. The group key value found during one binding stays in an
 * instance field that later bindings read.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Evdanix.Genie.Utilities
{
	public abstract class BaseTemplate : ITemplate
	{
		/// <summary>
		/// Picks how CreateLabel sets a label's text and ID. ContentHeader, ContentFooter and
		/// ColumnHeader labels get ID prefixes that the binding handler tests. Name and Label
		/// labels get no ID.
		/// </summary>
		public enum LabelType 
		{
			Name,
			ContentHeader,
			ContentFooter,
			ColumnHeader,
			Label
		}

		private string currentDataKey="";
		private string currentTextbaseName="";
		private string currentReportName="";
		/// <summary>
		/// Passed on to every RepeaterTemplate this instance creates.
		/// </summary>
		protected string currentSessionKey; 
		private string defaultClass = "";
		private DataTable calculationTable;
		/// <summary>
		/// Every repeater template and every function call bound through this instance receives
		/// this same table instance.
		/// </summary>
		private DataTable grandTotalsTable  =new DataTable();
		private bool isBatchPrint;
		/// <summary>
		/// Number appended to header, footer and column header label IDs so that they differ within
		/// this instance, e.g. %%ContentHeader0 then %%ColumnHeader1. It keeps growing across
		/// repeated InstantiateIn calls.
		/// </summary>
		private int idIndex;
		/// <summary>
		/// Limits the missing-field error to one response write per template instance.
		/// </summary>
		private bool errorDisplayed;
		protected string[] GroupFields;
		/// <summary>
		/// Empty means no grouping. Otherwise it holds the column name of the first GroupBy field,
		/// or %%null when one record per group is configured.
		/// </summary>
		protected string GroupKeyName="";
		/// <summary>
		/// Key of the group of the row bound most recently. It is shared by every later binding
		/// until it is overwritten.
		/// </summary>
		protected string GroupKeyValue="";

		public BaseTemplate(string dataKey, string textbaseName, string reportName, string sessionKey, DataTable CalculationTable, bool batchPrintFlag) 
		{
			currentDataKey = dataKey;
			currentTextbaseName = textbaseName;
			currentReportName = reportName;
			currentSessionKey = sessionKey;
			calculationTable = CalculationTable;
			isBatchPrint = batchPrintFlag;

			defaultClass=ReportsConfig.Instance.GetReportAttribute(currentReportName, "DefaultClass");
			// A report with no DefaultClass falls back to SearchResultsText for labels that have
			// no CSS class of their own.
			if (string.IsNullOrEmpty(defaultClass))
				defaultClass ="SearchResultsText";

			string strGroupBy= ReportsConfig.Instance.GetReportAttribute(currentReportName, "GroupBy");
			if (strGroupBy!="" || strGroupBy.ToLower() == "%%null")
			{
				
				// Only the first pipe-separated field becomes the group key. With GroupBy "A|B",
				// the key is built from A.
				GroupFields = strGroupBy.Split('|');
				GroupKeyName = GenieFieldMaps.Instance.AltName(currentTextbaseName, GroupFields[0]);
				// Each dot in the alternate name becomes _at_ before the name is used as a column
				// name in GetFieldValue.
				GroupKeyName = GroupKeyName.Replace(".","_at_"); 
				string strOneRecPerGroup = ReportsConfig.Instance.GetReportAttribute (currentReportName, "OneRecordPerGroup");
				
				if (strOneRecPerGroup.ToLower() =="true")
				{
					// With %%null, column headers still go through the group check, but no key
					// value is read per row.
					GroupKeyName="%%null";
				}
				
			}
		}

		public abstract void InstantiateIn(Control container);

		#region Create Controls

		/// <summary>
		/// A bound label's text is the field index, which DataGrid_DataBinding parses with
		/// int.Parse. The text must therefore stay numeric until binding.
		/// </summary>
		public System.Web.UI.WebControls.Label CreateLabel(Control container, ReportField currentField, TableCell cell, bool withBinding, int fieldIndex, LabelType type)
		{
			System.Web.UI.WebControls.Label lbl = new System.Web.UI.WebControls.Label();

			if (type == LabelType.ContentHeader)
			{
				lbl.Text = fieldIndex.ToString();
				lbl.ID = "%%ContentHeader" + (idIndex++).ToString();
			}
			else if (type == LabelType.ContentFooter)
			{
				lbl.Text = fieldIndex.ToString();
				lbl.ID = "%%ContentFooter" + (idIndex++).ToString();
			}
			else if (type == LabelType.ColumnHeader)
			{
				lbl.Text = fieldIndex.ToString();
				lbl.ID = "%%ColumnHeader" + (idIndex++).ToString();

				// Header CSS and style overwrite the class and style on the ReportField object
				// itself, so the class and style steps below apply them.
				if (currentField.HeaderCss != "")
					currentField.CssClass = currentField.HeaderCss;
                if (currentField.HeaderStyle != "")
                    currentField.Style = currentField.HeaderStyle;
			}
			else if (type == LabelType.Label)
			{
				
				if (withBinding)
				{
					
					lbl.Text = fieldIndex.ToString();
				}
				else
				{
					// An unbound label shows Display as given, with no HTML encoding and no later
					// processing.
					lbl.Text = currentField.Display;
				}
			}
			else
			{
				lbl.Text = fieldIndex.ToString();
			}

			if (currentField.Style.Length != 0)
				lbl.Attributes.Add("style", currentField.Style);

			if (currentField.CssClass.Length != 0)
				lbl.Attributes.Add("class", currentField.CssClass);
			else
				lbl.Attributes.Add("class", defaultClass);

			if (cell == null)
                container.Controls.Add(lbl);
			else
				cell.Controls.Add(lbl);

			// Only bound labels get the handler. Unbound ones keep the text set above.
			if (withBinding)
				lbl.DataBinding += new EventHandler(this.DataGrid_DataBinding);

			return lbl;
		}

		#region CreateRepeater

		/// <summary>
		/// Returns the repeater without placing it. The caller adds it and attaches
		/// DataGrid_DataBinding, which builds the child data source from DataMember. The ID is the
		/// field index.
		/// </summary>
		public 	System.Web.UI.WebControls.Repeater CreateRepeater (Control container, ReportField currentField, int fieldIndex)
		{
			System.Web.UI.WebControls.Repeater repReport = new System.Web.UI.WebControls.Repeater();
			repReport.ID = fieldIndex.ToString();

			// A dotted field name uses SubstituteName. Binding later forms the relation name
			// "Record_" plus DataMember.
			if (currentField.HasDot())
				repReport.DataMember = currentField.SubstituteName;
			else
				repReport.DataMember = currentField.Name;

			//Seperator
			repReport.SeparatorTemplate =new RepeaterTemplate(ListItemType.Separator, currentReportName,currentTextbaseName, currentSessionKey, isBatchPrint);
			//Header
			repReport.HeaderTemplate = new RepeaterTemplate(ListItemType.Header, currentReportName,currentTextbaseName, currentSessionKey, isBatchPrint);
			//Footer
			repReport.FooterTemplate = new RepeaterTemplate(ListItemType.Footer, currentReportName,currentTextbaseName, currentSessionKey, isBatchPrint);
			//Item
			repReport.ItemTemplate = new RepeaterTemplate(ListItemType.Item, currentReportName,currentTextbaseName, currentSessionKey, isBatchPrint);
			
			return repReport;
		}
		#endregion

		/// <summary>
		/// The URL ends in "editLinkKey=" so that binding can append the encoded record key.
		/// Example: key name ID with request Type X gives
		/// ../page?StartPage=search&amp;Type=X&amp;ID= before binding.
		/// </summary>
		protected void CreateEditButton (Control container, string editLinkKey, TableCell cell)
		{
			
			
			HyperLink MyHyperLink = new HyperLink();
			if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["Type"]))
			{
				MyHyperLink.NavigateUrl = "../" + Utils.GetDefaultEditPage(currentTextbaseName) + "?StartPage=search&Type=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Params["Type"]) + "&" + editLinkKey + "=";
			}
			else
			{
				MyHyperLink.NavigateUrl = "../" + Utils.GetDefaultEditPage(currentTextbaseName) + "?StartPage=search&"  + editLinkKey + "=";
			}
			
			// The binding handler recognises the edit link by comparing its Text with this same
			// resource string, so the text must not change before binding.
			MyHyperLink.Text = ResUtil.GetString("BreadCrumb_Edit");

			if (cell != null)
				cell.Controls.Add(MyHyperLink);
			else
				container.Controls.Add(MyHyperLink);

			MyHyperLink.DataBinding += new EventHandler(this.DataGrid_DataBinding);
		}

		protected static void CreateVerticalBar (Control container, TableCell cell)
		{
			Label lbl = new Label();
			lbl.Text = " | ";

			if (cell != null)
				cell.Controls.Add(lbl);
			else
				container.Controls.Add(lbl);
		}

		/// <summary>
		/// Not bound. Only its fixed ID and its command name identify it to the grid.
		/// </summary>
		protected static void CreateDetailButton (Control container, TableCell cell)
		{
			
			LinkButton lbtn = new LinkButton ();
			lbtn.ID = "DetailButton";
			lbtn.Text = ResUtil.GetString("Breadcrumb_FullDisplay");
			lbtn.CommandName = "DetailButton";

			if (cell != null)
				cell.Controls.Add(lbtn);
			else
				container.Controls.Add(lbtn);
		}

		/// <summary>
		/// Binding shows this button only when the record's key is not in the cart. The remove
		/// button below is the opposite. The IDs must match the strings the handler tests.
		/// </summary>
		protected void CreateCartAddButton (Control container, TableCell cell) 
		{
			LinkButton lbtn = new LinkButton();
			lbtn.ID = "AddToCartButton";
			lbtn.Text = ResUtil.GetString("LinkText_CartAdd");
			lbtn.CommandName = "Add2Cart";

			if (cell != null)
				cell.Controls.Add(lbtn);
			else
				container.Controls.Add(lbtn);

			lbtn.DataBinding += new EventHandler(this.DataGrid_DataBinding);				
		}

		protected void CreateCartRemoveButton (Control container, TableCell cell)
		{
			LinkButton lbtn = new LinkButton();
			lbtn.ID = "RemoveFromCartButton";
			lbtn.Text = ResUtil.GetString("LinkText_CartRemove");
			lbtn.CommandName = "RemoveFromCart";

			if (cell != null)
				cell.Controls.Add(lbtn);
			else
				container.Controls.Add(lbtn);

			lbtn.DataBinding += new EventHandler(this.DataGrid_DataBinding);
		}

		/// <summary>
		/// If a binding field is set, the checkbox text holds that field's name until binding. A
		/// checkbox without one is never bound and stays visible with no caption.
		/// </summary>
		protected void CreateCheckBox (Control container, TableCell cell,  ReportField currentField)
		{
			CheckBox checkbox = new CheckBox();
			checkbox.ID = "chkSelection";
			
			if (cell != null)
				cell.Controls.Add(checkbox);
			else
				container.Controls.Add(checkbox);

			if (currentField.BindingField != "")
			{
				checkbox.Text = currentField.BindingField;
				checkbox.DataBinding += new EventHandler(this.DataGrid_DataBinding);
			}
		}

		#endregion

		#region DataBinding
		/// <summary>
		/// URL-encodes the value and then percent-escapes the result, so it survives inside a
		/// javascript: URL. For example, a space becomes + and then %2B. Null becomes an empty
		/// string.
		/// </summary>
		private static string EncodeForScriptUrl(string value)
		{
			return Uri.EscapeDataString(HttpUtility.UrlEncode(value ?? ""));
		}

		protected void DataGrid_DataBinding(Object sender, EventArgs e)
		{				
			DataGridItem datagridItem;

			// The exact type name is compared, so a subclass of these controls falls to the last
			// branch and is cast to Label. Each sender's NamingContainer must be a DataGridItem,
			// or the cast throws InvalidCastException.
			if (sender.GetType().FullName == "System.Web.UI.WebControls.LinkButton")
			{
				LinkButton  genericControl = (LinkButton) sender;
				datagridItem = (DataGridItem) genericControl.NamingContainer;
				
				if (genericControl.ID == "AddToCartButton")
				{
					if (Utils.IsInCart(Utils.GetFieldValue(datagridItem,currentDataKey)))
						genericControl.Visible = false;
					else
						genericControl.Visible = true;
				}

				if (genericControl.ID == "RemoveFromCartButton")
				{
					if (Utils.IsInCart(Utils.GetFieldValue(datagridItem,currentDataKey)))
						genericControl.Visible = true;
					else
						genericControl.Visible = false;
				}
			}
			else if (sender.GetType().FullName == "System.Web.UI.WebControls.Repeater")
			{
				Repeater repRepeater = (Repeater) sender;
				datagridItem = (DataGridItem) repRepeater.NamingContainer;

				// The child rows come from the relation named "Record_" plus DataMember.
				// DataMember Subject, for example, reads relation Record_Subject.
				DataView recordView = ((DataRowView)datagridItem.DataItem).CreateChildView("Record_" + repRepeater.DataMember);

				if (GroupKeyName != "" && GroupKeyName.ToLower() != "%%null")
				{
					GroupKeyValue = Utils.GetFieldValue(datagridItem, GroupKeyName);
				}

				((RepeaterTemplate)(repRepeater.HeaderTemplate)).SetGroupInfo(GroupKeyName, GroupKeyValue, datagridItem, grandTotalsTable, calculationTable);
				((RepeaterTemplate)(repRepeater.SeparatorTemplate)).SetGroupInfo(GroupKeyName, GroupKeyValue, datagridItem, grandTotalsTable, calculationTable);
				((RepeaterTemplate)(repRepeater.FooterTemplate)).SetGroupInfo(GroupKeyName, GroupKeyValue, datagridItem, grandTotalsTable, calculationTable);
				((RepeaterTemplate)(repRepeater.ItemTemplate)).SetGroupInfo(GroupKeyName, GroupKeyValue, datagridItem, grandTotalsTable, calculationTable);

				repRepeater.DataSource =recordView;
			}
			else if (sender.GetType().FullName == "System.Web.UI.WebControls.HyperLink")
			{
				HyperLink lnkEdit = (HyperLink) sender;
				datagridItem = (DataGridItem) lnkEdit.NamingContainer;

				// Only a hyperlink whose text equals the edit resource string is rewritten. Any
				// other hyperlink keeps its settings.
				if (lnkEdit.Text == ResUtil.GetString("BreadCrumb_Edit") && currentDataKey != null)
				{
					// open "Item Edit" pages in new window
					if (currentTextbaseName == Components.ItemTextbase.TextbaseName)
					{
						string strItemCatalogID = Utils.GetFieldValue(datagridItem, Components.ItemTextbase.UserItemCatID);
						// Item records open in a popup through the NewWindow script, with the
						// catalog ID and item ID escaped for the script URL.
						lnkEdit.NavigateUrl = string.Format("javascript: NewWindow('items_edit.aspx?CatalogID={0}&ItemID={1}&Opener=ItemsReport','','760', '700', 'center', 'front');", EncodeForScriptUrl(strItemCatalogID), EncodeForScriptUrl(Utils.GetFieldValue(datagridItem, currentDataKey)));
					}
					else
						lnkEdit.NavigateUrl = lnkEdit.NavigateUrl + HttpUtility.UrlEncode(Utils.GetFieldValue(datagridItem, currentDataKey));

					if (currentTextbaseName == Components.OrderTextbase.TextbaseName) 
					{
						string serialPeriod = Utils.GetFieldValue(datagridItem, Components.OrderTextbase.UserOrdSerFrequency);
						if (serialPeriod !="")
							lnkEdit.NavigateUrl = lnkEdit.NavigateUrl + "&Serial=\"true\"";	
					
						if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["Receiving"]))
							lnkEdit.NavigateUrl = lnkEdit.NavigateUrl + "&Receiving=\"true\"";	
					}
					
					
					// Putting the record key in the ID gives each row's edit link a different ID.
					lnkEdit.ID = "Edit" + Utils.GetFieldValue(datagridItem,currentDataKey);
				}
			}
			else if (sender.GetType().FullName == "System.Web.UI.WebControls.CheckBox")
			{
				CheckBox chkSelection = (CheckBox) sender;
				datagridItem = (DataGridItem) chkSelection.NamingContainer;

				// Text held the field name. It is cleared so that the checkbox has no caption, and
				// the box is hidden when the record's value is empty.
				string checkboxValue = Utils.GetFieldValue(datagridItem, chkSelection.Text);

				chkSelection.Text = "";

				if (checkboxValue == "")
					chkSelection.Visible = false;
				else
					chkSelection.Visible = true;		
			}
			else
			{
				Label  genericControl = (Label)sender;
				datagridItem = (DataGridItem) genericControl.NamingContainer;

				if (GroupKeyName != "" && GroupKeyName.ToLower() != "%%null")
				{
					GroupKeyValue = Utils.GetFieldValue(datagridItem, GroupKeyName);
				}

				string fieldName;
				// The label text must still be the field index here. A label whose text is not
				// numeric makes int.Parse throw.
				ReportField currentField = ReportsConfig.Instance.GetReportFieldByIndex(currentTextbaseName, currentReportName, int.Parse(genericControl.Text));

				if (currentField == null)
				{
					// The label keeps its index text, and the error is written once for this
					// instance.
					if (!this.errorDisplayed)
					{
						HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ConfigError_RFONotFound", genericControl.Text)));
						this.errorDisplayed = true;
					}
					return;
				}
	
				if (currentField.HasDot())
				{
					fieldName = currentField.SubstituteName;
				}
				else
				{
					fieldName = currentField.Name;
				}

				// A GroupHeader field shows only on the first record of its group, and a
				// GroupFooter field only on the last. The grid is reached as the item's
				// Parent.Parent, and its DataSource must be a DataSet.
				if (currentField.GroupHeader && !Utils.IsFirstRecordInGroup(GroupKeyName, GroupKeyValue, datagridItem.DataSetIndex, (DataSet) ((DataGrid) datagridItem.Parent.Parent).DataSource))
				{
					genericControl.Text = "";
					return;
				}

				if (currentField.GroupFooter && !Utils.IsLastRecordInGroup(GroupKeyName, GroupKeyValue, datagridItem.DataSetIndex, (DataSet) ((DataGrid) datagridItem.Parent.Parent).DataSource))
				{
					genericControl.Text = "";
					return;
				}
				
				// Only header, footer and column header labels have an ID. Name and Label labels
				// skip to the value branches below.
				if (genericControl.ID != null)					
				{

					if (genericControl.ID.StartsWith("%%ColumnHeader"))
					{
						// When grouping is on, %%null included, a column header shows only on the
						// first record of each group.
						if (GroupKeyName != "" && !Utils.IsFirstRecordInGroup(GroupKeyName, GroupKeyValue, datagridItem.DataSetIndex, (DataSet) ((DataGrid) datagridItem.Parent.Parent).DataSource))
						{
							genericControl.Text = "";
							return;
						}
						else
						{
							genericControl.Text = currentField.ColumnHeader;
						}
					}
					else if (genericControl.ID.StartsWith("%%ContentHeader"))
					{
						// The header shows when the record has a value and NoContentHeader shows
						// when it is empty. Fields without a name, and countentries fields, skip
						// this check and show Header.
						if (fieldName == "" || currentField.UseFunction == "countentries")
						{
							genericControl.Text = currentField.Header;
						}
						else
						{
							string contentHeader = Utils.GetFieldValue(datagridItem, fieldName);
							if (contentHeader == "")
								genericControl.Text = currentField.NoContentHeader;
							else
								genericControl.Text = currentField.Header;
						}
					}
					else if (genericControl.ID.StartsWith("%%ContentFooter"))
					{
						if (fieldName == "" || currentField.UseFunction == "countentries")
						{
							genericControl.Text = currentField.Footer;
						}
						else
						{
							string contentFooter = Utils.GetFieldValue(datagridItem, fieldName);
							// The footer is blank when the record has no value for the field.
							if (contentFooter == "")
								genericControl.Text = "";
							else
								genericControl.Text = currentField.Footer;
						}

					}
					
				}
				else if (currentField.UseFunction != "" && currentField.UseFunction.ToLower() != "numberofentries" 
					&& currentField.UseFunction.ToLower() != "firstentry" && currentField.UseFunction.ToLower() != "numberofwords")
				{
					genericControl.Text = "";
					genericControl.Text = Functions.FunctionHandler(currentField, currentTextbaseName, currentReportName, datagridItem, grandTotalsTable,  calculationTable);
					if (currentField.UpperCase)
					{
						genericControl.Text = genericControl.Text.ToUpper();
					}
					
				}
				else
				{
					if (fieldName !="")
					{
						genericControl.Text = Utils.GetFieldValue(datagridItem, fieldName);
						
						if (currentField.UpperCase)
						{
							genericControl.Text = genericControl.Text.ToUpper();
						}
						// Encoding comes after upper-casing, so entities such as &amp; stay
						// lowercase.
						genericControl.Text = HttpUtility.HtmlEncode(genericControl.Text);
					}
					else
					{
						genericControl.Text = currentField.Display; 
					}
				}

				// Group markers are removed from every value, function output included.
				genericControl.Text = genericControl.Text.Replace("%%GroupStart","");
				genericControl.Text = genericControl.Text.Replace("%%GroupEnd","");
			}
		}
		#endregion
	}
}
