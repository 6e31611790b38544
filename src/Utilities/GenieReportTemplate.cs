/*
 * Builds the controls of one report row from the report's ordered field list. InstantiateIn walks
 * the field nodes in turn. Nodes with %%-prefixed tags open and close a table and its columns or
 * add buttons, labels and checkboxes. Ordinary fields become header, value and footer labels, or a
 * repeater. The current table, rows and cell carry over from node to node, so each new control
 * lands in the open cell or, when none is open, in the container. The inherited
 * DataGrid_DataBinding fills the bound controls and maps each label back to its field through the
 * node index.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Evdanix.Genie.Utilities
{
	public class GenieReportTemplate : BaseTemplate
	{
		/// <summary>
		/// Private copies of the constructor arguments, separate from the base class fields.
		/// </summary>
		private ListItemType templateType;
		private string currentReportName;
		private string currentTextbaseName;
		private string currentDataKey;
		private string currentEditLinkKey="";
		private DataTable calculationTable;
		private bool isBatchPrint;
		private bool isInfoCart;

		public GenieReportTemplate(ListItemType type, string reportName, string textbaseName, string dataKey,string editLinkKey, string sessionID, DataTable CalculationTable, bool IsBatchPrint) 
			: base (dataKey, textbaseName, reportName, sessionID, CalculationTable, IsBatchPrint)
		{
			templateType = type;

			currentReportName = reportName;
			currentTextbaseName = textbaseName;
			currentDataKey = dataKey;
			currentEditLinkKey = editLinkKey;
			calculationTable = CalculationTable;
			isBatchPrint = IsBatchPrint;

			// A URL path containing opac_cart or catalog_cart, in any letter case, marks a cart
			// page. The Detail button is hidden there.
			string currentURLPath =  HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
			if (currentURLPath.ToLower().IndexOf("opac_cart")!= -1 || currentURLPath.ToLower().IndexOf("catalog_cart")!= -1)
			{
				isInfoCart=true;
			}

            // Type=userdata switches on batch print for this class's own field only. The base
            // copy, which goes to the repeater templates, keeps the argument's value.
            if (HttpContext.Current.Request["Type"] != null && HttpContext.Current.Request["Type"].ToLower() == "userdata")
                isBatchPrint = true;
		}

		#region Override InstantiateIn

		/// <summary>
		/// Only the Item template type builds controls. Header, footer and other types leave the
		/// container empty.
		/// </summary>
		public override void InstantiateIn(Control container)
		{
			Table table1 = null;
			TableCell cell1 = null;
			TableRow row1 = null;
			TableRow row2 = null;
			bool hasHeader = false;
			// Width in pixels for a table whose StartTable node has no Width.
			int defaultTableWidth = 570;
			// True while no button has been added since the last vertical bar, or since the start.
			// A bar is drawn only when this is false. Example: EditButton, VerticalBar,
			// DetailButton, VerticalBar, VerticalBar draws two bars and skips the last one.
			bool hasButton = true;

			switch (templateType)
			{
				case ListItemType.Item:
					XmlNodeList currentReport = ReportsConfig.Instance.GetFields (currentReportName);

					// The index is the node's position in the list. Labels carry it, and
					// GetReportFieldByIndex must resolve the same position during binding.
					for (int index=0; index<currentReport.Count; index++)
					{
						XmlNode currentNode = currentReport[index];
						ReportField currentField = new ReportField(currentNode, currentTextbaseName);
						
						if (currentField.PreDefinedTag.StartsWith("%%"))
						{
							switch (currentField.PreDefinedTag)
							{
								// The table is added to the container at once. Rows and cells
								// added later still appear inside it.
								case "%%StartTable":
									table1 = new Table();
										
									if (currentField.Width != "")
										table1.Width = Unit.Pixel(int.Parse(currentField.Width));
									else
										table1.Width = Unit.Pixel(defaultTableWidth);
									

									if (currentField.CellPadding != "")
										table1.CellPadding = int.Parse(currentField.CellPadding);

									if (currentField.CellSpacing != "")
										table1.CellSpacing = int.Parse(currentField.CellSpacing);
															
									hasHeader = currentField.ShowHeader;
									// The header row, when there is one, is added before the
									// content row so that it renders above it.
									if (hasHeader)
									{
										row1 = new TableRow();
										table1.Rows.Add(row1);
									}

									row2 = new TableRow();
									table1.Rows.Add(row2);

									container.Controls.Add(table1);
									break;

								// After EndTable, controls go straight into the container until
								// the next StartTable.
								case "%%EndTable":
									table1 = null;
									cell1 = null;
									row1 = null;
									row2 = null;
									hasHeader = false;
									break;

								case "%%StartColumn":
									// A StartColumn node outside an open table is ignored.
									if (table1 != null)
									{
										TableCell tableCell;
										// A header cell is added even when ColumnHeader is empty,
										// which keeps header and content columns aligned.
										if (hasHeader)
										{
											tableCell = new TableCell();
											row1.Cells.Add(tableCell);

											if (currentField.ColumnHeader != "")
											{
												CreateLabel(container, currentField, tableCell, true, index, LabelType.ColumnHeader);
											}

											if (currentField.HeaderAlign != null)
											{
												switch (currentField.HeaderAlign.ToLower())
												{
													case "center":
														tableCell.HorizontalAlign = HorizontalAlign.Center;
														break;
													case "left":
														tableCell.HorizontalAlign = HorizontalAlign.Left;
														break;
													case "right":
														tableCell.HorizontalAlign = HorizontalAlign.Right;
														break;
												}
											}

											if (currentField.VAlign != null)
											{
												switch (currentField.VAlign.ToLower())
												{
													case "middle":
														tableCell.VerticalAlign = VerticalAlign.Middle;
														break;
													case "top":
														tableCell.VerticalAlign = VerticalAlign.Top;
														break;
													case "bottom":
														tableCell.VerticalAlign = VerticalAlign.Bottom;
														break;
												}
											}

											if (currentField.Width != "")
												tableCell.Width = Unit.Pixel(int.Parse(currentField.Width));

											if (currentField.Height != "")
												tableCell.Height = Unit.Pixel(int.Parse(currentField.Height));
										}
										cell1 = new TableCell();
										
										
										if (currentField.Align != null)
										{
											switch (currentField.Align.ToLower())
											{
												case "center":
													cell1.HorizontalAlign = HorizontalAlign.Center;
													break;
												case "left":
													cell1.HorizontalAlign = HorizontalAlign.Left;
													break;
												case "right":
													cell1.HorizontalAlign = HorizontalAlign.Right;
													break;
											}
										}

										if (currentField.VAlign != null)
										{
											switch (currentField.VAlign.ToLower())
											{
												case "middle":
													cell1.VerticalAlign = VerticalAlign.Middle;
													break;
												case "top":
													cell1.VerticalAlign = VerticalAlign.Top;
													break;
												case "bottom":
													cell1.VerticalAlign = VerticalAlign.Bottom;
													break;
											}
										}

										row2.Cells.Add(cell1);
									
										if (currentField.Width != "")
											cell1.Width = Unit.Pixel(int.Parse(currentField.Width));

										if (currentField.Height != "")
											cell1.Height = Unit.Pixel(int.Parse(currentField.Height)); 
									}
									
									break;
								case "%%EndColumn":
									// Clearing the cell sends later controls to the container,
									// outside the table, until the next StartColumn.
									if (cell1 != null)
									{
										cell1 = null;
									}
									break;

								case "%%EditButton":
									if (!isBatchPrint)
									{
										if (currentField.Header != "")
										{
											// The Header and Footer text is shown by setting
											// Display on this node's own ReportField before each
											// unbound label is created.
											currentField.Display = currentField.Header;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										if (Keys.CanEdit (currentTextbaseName)) 
										{
											CreateEditButton(container, currentEditLinkKey, cell1);
											// This marks a button only when the edit link is
											// actually created, i.e. when Keys.CanEdit allows
											// editing.
											hasButton = false;
										}

										if (currentField.Footer != "")
										{
											currentField.Display = currentField.Footer;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}
									}
									break;
				
								case "%%VerticalBar":
									// A bar is drawn only when a button came after the previous
									// bar, and drawing it resets the flag.
									if (!isBatchPrint && !hasButton)
									{
										if (currentField.Header != "")
										{
											currentField.Display = currentField.Header;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										CreateVerticalBar(container, cell1);
	
										if (currentField.Footer != "")
										{
											currentField.Display = currentField.Footer;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										hasButton = true;
									}
									break;

								case "%%DetailButton":
									// The Detail button is left out in batch print mode and on
									// cart pages.
									if (!isBatchPrint && !isInfoCart)
									{
										if (currentField.Header != "")
										{
											currentField.Display = currentField.Header;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										CreateDetailButton(container, cell1);
	
										if (currentField.Footer != "")
										{
											currentField.Display = currentField.Footer;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}
										
										hasButton = false;
									}
									break;

								case "%%CartAdd":
									// Cart buttons are left out in batch print mode. Binding later
									// shows only the one that fits the record's cart state.
									if (!isBatchPrint)
									{
										if (currentField.Header != "")
										{
											currentField.Display = currentField.Header;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										CreateCartAddButton(container, cell1);
										if (currentField.Footer != "")
										{
											currentField.Display = currentField.Footer;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}
										hasButton = false;
									}
									break;

								case "%%CartRemove":
									if (!isBatchPrint)
									{
										if (currentField.Header != "")
										{
											currentField.Display = currentField.Header;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}

										CreateCartRemoveButton(container, cell1);
	
										if (currentField.Footer != "")
										{
											currentField.Display = currentField.Footer;
											CreateLabel(container, currentField, cell1, false, index, LabelType.Label);
										}
										hasButton = false;
									}
									break;
								
								// A bound label that shows the field's value or function result
								// when the row binds.
								case "%%Label":
									CreateLabel(container, currentField, cell1, true, index, LabelType.Label);
									break;
								
								case "%%CheckBox":
									CreateCheckBox (container, cell1,  currentField);
									break;

								// Any other %% tag becomes a bound Name label.
								default:
									CreateLabel(container, currentField, cell1, true, index, LabelType.Name);
									break;
							}
						}
						else if (currentField.Name != "" || currentField.UseFunction != "")
						{
							// Fields with Visible false get no control at all.
							if (currentField.Visible)
							{
								// Single-valued fields, the textbase ID field, fields without a
								// name and countentries fields get plain labels. Any other field
								// gets a repeater.
								if (currentField.MaxOccurs == "1" || currentField.Name == Utils.GetTextbaseID(currentTextbaseName) || currentField.Name == "" || currentField.UseFunction == "countentries")
								{
									if (currentField.Header != "")
									{
										CreateLabel(container, currentField, cell1, true, index, LabelType.ContentHeader);
									}
									CreateLabel(container, currentField, cell1, true, index, LabelType.Name);
									if (currentField.Footer != "")
									{
										CreateLabel(container, currentField, cell1, true, index, LabelType.ContentFooter);
									}
								}
								else
								{
									// The repeater is placed here, and the handler attached below
									// sets its child data source when the row binds.
									System.Web.UI.WebControls.Repeater repReport = CreateRepeater(container, currentField, index);
									
									if (cell1 != null)
										cell1.Controls.Add(repReport);
									else
										container.Controls.Add(repReport);

									repReport.DataBinding += new EventHandler(this.DataGrid_DataBinding);
								}
							}
						}
					}
					break;
			}
		}
		#endregion
	}
}
