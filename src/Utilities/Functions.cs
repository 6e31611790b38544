using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI.WebControls;

using Evdanix.Genie.Components;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// Defines the supported Genie function names.
	/// </summary>
	public class FunctionName
	{
		#region Data Members

		/// <summary>
		/// Name of the TotalLoan function.
		/// </summary>
		public const string TotalLoans = "totalloans";

		/// <summary>
		/// Name of the GrandTotalLoan function.
		/// </summary>
		public const string GrandTotalLoans = "grandtotalloans";

		/// <summary>
		/// Name of the TotalCost function.
		/// </summary>
		public const string TotalCost = "totalcost";

		/// <summary>
		/// Name of the GrandTotalCost function.
		/// </summary>
		public const string GrandTotalCost = "grandtotalcost";

		/// <summary>
		/// Name of the ProjectedTotalCost function.
		/// </summary>
		public const string ProjectedTotalCost = "projectedtotalcost";

		/// <summary>
		/// Name of the ProjectedGrandTotalCost function.
		/// </summary>
		public const string ProjectedGrandTotalCost = "projectedgrandtotalcost";

		/// <summary>
		/// Name of From function.
		/// </summary>
		public const string From = "from";

		/// <summary>
		/// Name of the Date function.
		/// </summary>
		public const string Date = "date";

		/// <summary>
		/// Name of the LatestDate function.
		/// </summary>
		public const string LatestDate = "latestdate";

		/// <summary>
		/// Name of the CountDistinct function.
		/// </summary>
		public const string CountDistinct = "countdistinct";

		/// <summary>
		/// Name of the AverageLoanDays function.
		/// </summary>
		public const string AverageLoanDays = "averageloandays";

		/// <summary>
		/// Name of the GrandAverageLoanDays function.
		/// </summary>
		public const string GrandAverageLoanDays = "grandaverageloandays";

		/// <summary>
		/// Name of the IsActiveReserve function.
		/// </summary>
		public const string IsActiveReserve = "isactivereserve";

		/// <summary>
		/// Name of the FirstEntry function.
		/// </summary>
		public const string FirstEntry = "firstentry";

		/// <summary>
		/// Name of the CountEntries function.
		/// </summary>
		public const string CountEntries = "countentries";

		/// <summary>
		/// Name of the NumberOfEntries function.
		/// </summary>
		public const string NumberOfEntries = "numberofentries";

		/// <summary>
		/// Name of the NumberOfWords function.
		/// </summary>
		public const string NumberOfWords = "numberofwords";

		#endregion Data Members

		#region Constructors

		/// <summary>
		/// Prevents a default instance of the <see cref="FunctionName"/> class from being created.
		/// </summary>
		private FunctionName()
		{
		}

		#endregion Constructors

	}

	/// <summary>
	/// Genie virtual field functions
	/// </summary>
	public class Functions
	{
		#region Public Methods

		/// <summary>
		/// Handles Order, Loan, and Firm report functions.
		/// </summary>
		/// <param name="currentField">Current Field</param>
    /// <param name="currentTextbaseName">Current textbase name</param>
    /// <param name="currentReportName">Current report name</param>
    /// <param name="container">DataGridItem container</param>
		/// <param name="grandTotalsTable">Grand Totals Table</param>
		/// <param name="calculationTable">Calculation Table</param>
		/// <returns></returns>
		public static string FunctionHandler(ReportField currentField, string currentTextbaseName, string currentReportName, DataGridItem container, DataTable grandTotalsTable, DataTable calculationTable)
		{
			// Get currency format from Genie.Config
			string currencyFormat = GenieAppConfig.Instance.GetCurrencyFormat();

			// Output.
			string functionResult = "";

			// The function name is matched case-insensitively against the lower-case constants.
			// Unknown names give an empty string.
			switch (currentField.UseFunction.ToLower())
			{
				// TOTALCOST (Orders)
				// This function calculates the totals cost of items for a given
				// order
				case FunctionName.TotalCost:
					string error = "";
					var totalCost = TotalCost(currentTextbaseName, currentReportName, container, ref error);

					if (error == "")
					{
						functionResult = totalCost.ToString(currencyFormat);
						// A total is added to the running grand total only when it was computed
						// without an error, so invalid rows do not affect the grand total.
						AddToGrandTotal(grandTotalsTable, totalCost, FunctionName.GrandTotalCost);
					}
					else
					{
						functionResult = error;
					}
					break;

				// GRANDTOTALCOST (Orders)
				// This function keeps the cumulative value of the order
				case FunctionName.GrandTotalCost:
					decimal grandTotalCost = GetGrandTotalValue(grandTotalsTable, FunctionName.GrandTotalCost);
					functionResult = grandTotalCost.ToString(currencyFormat);
					break;

				// DATE (All)
				// This function returns the current date
				case FunctionName.Date:
					functionResult = GetDate();
					break;

				// FROM (All)
				// This function returns the address of the library
				case FunctionName.From:
					functionResult = ConstructFromSection();
					break;

				// ProjectedTOTALCOST (Orders)
				// This function calculates the total cost of items for a given
				// order + N% of increase	
				case FunctionName.ProjectedTotalCost:
					string errorProTotal = "";
					var projectedTotalCost = ProjectedTotalCost(currentTextbaseName, currentReportName, container, ref errorProTotal);

					if (errorProTotal == "")
					{
						functionResult = projectedTotalCost.ToString(currencyFormat);
						AddToGrandTotal(grandTotalsTable, projectedTotalCost, FunctionName.ProjectedGrandTotalCost);
					}
					else
					{
						functionResult = errorProTotal;
					}

					break;

				// GRANDTOTALCOST (Orders)
				// This function keeps the cumulative value of the order + N%
				// increase
				case FunctionName.ProjectedGrandTotalCost :
					decimal projectedGrandTotalCost = GetGrandTotalValue(grandTotalsTable, FunctionName.ProjectedGrandTotalCost);
					functionResult = projectedGrandTotalCost.ToString(currencyFormat);
					break;

				// TOTALLOANS (Loans)
				// This function counts the number of loans per person
				case FunctionName.TotalLoans:
					// Each per-group function reads its value from an ArrayList stored on the
					// calculation row for this grid item, one entry per group in the order the
					// groups were filled. It takes the head and then removes it, so the next group
					// on the same row gets the next value. Reading without the RemoveAt would
					// repeat the first group's value for every group.
					var currentCountValue = (ArrayList)calculationTable.Rows[container.DataSetIndex][FunctionName.TotalLoans];
					decimal totalLoanResult = (decimal)currentCountValue[0];
					currentCountValue.RemoveAt(0);
					AddToGrandTotal(grandTotalsTable, totalLoanResult, FunctionName.GrandTotalLoans);
					functionResult = totalLoanResult.ToString();
					break;

				// GRANDTOTALLOANS (Loans)
				// This function returns the total number of loans in the report
				case FunctionName.GrandTotalLoans:
					functionResult = GetGrandTotalValue(grandTotalsTable, FunctionName.GrandTotalLoans).ToString();
					break;

				// LATESTDATE (Loans)
				// This function returns the highest date per person
				case FunctionName.LatestDate:
					var currentLatestDateValue = (ArrayList)calculationTable.Rows[container.DataSetIndex][FunctionName.LatestDate];
					functionResult = currentLatestDateValue[0].ToString();
					currentLatestDateValue.RemoveAt(0);
					break;

				// COUNTDISTINCT (Loans)
				// This function returns the number of distiinct items the 
				// report contains, not counting duplicates
				case FunctionName.CountDistinct:
					var currentDistinctCountValue = (ArrayList)calculationTable.Rows[container.DataSetIndex][FunctionName.CountDistinct];
					functionResult = currentDistinctCountValue[0].ToString();
					currentDistinctCountValue.RemoveAt(0);
					break;

				// AVERAGELOANDAYS (Loans)
				// This function calculates the average number of how many days
				// the current item is borrowed
				case FunctionName.AverageLoanDays:
					var currentAverageValue = (ArrayList)calculationTable.Rows[container.DataSetIndex][FunctionName.AverageLoanDays];
					decimal currentAverageLoanResult = (decimal)currentAverageValue[0];
					currentAverageValue.RemoveAt(0);
					currentAverageLoanResult = (decimal)Utils.GenieRound(currentAverageLoanResult);
					functionResult = currentAverageLoanResult.ToString();
					break;

				// GRANDAVERAGELOANDAYS (Loans)
				// This function returns the total average of how many days a 
				// number of items are borrowed
				case FunctionName.GrandAverageLoanDays:
					// The grand average is always kept on row 0, because GrandAverageLoanDays only
					// ever writes to Rows[0]. The queue is consumed here the same way as the
					// per-group values.
					var totalAverageValue = (ArrayList)calculationTable.Rows[0][FunctionName.GrandAverageLoanDays];
					decimal totalAverageLoanResult = (decimal)totalAverageValue[0];
					totalAverageValue.RemoveAt(0);
					totalAverageLoanResult = (decimal)Utils.GenieRound(totalAverageLoanResult);
					functionResult = totalAverageLoanResult.ToString();
					break;

				// ISACTIVERESERVE (Loans)
				// This function returns an asterisks "*" if the item is an 
				// active reserve.  If the item is not an active reserve an
				// empty value is returned.  
				case FunctionName.IsActiveReserve:
					functionResult = HandleActiveReserve(currentTextbaseName, container);
					break;

				case FunctionName.CountEntries:
					functionResult = CountEntries(container, currentField.Name).ToString();
					break;


			}
			return functionResult;
		}

		/// <summary>
		/// Handles report functions.
		/// </summary>
		/// <param name="currentField">Report Field</param>
		/// <param name="fieldInfo">Field Information</param>
		/// <returns></returns>
		public static string FunctionHandler(ReportField currentField, string fieldInfo)
		{
			string functionResult = "";
			// Case labels must be lower case because the value is lowered before matching.
			switch (currentField.UseFunction.ToString().ToLower())
			{
				case FunctionName.FirstEntry:
					functionResult = GetFirstEntry(fieldInfo);
					break;

				// COUNTENTRIES (Generic)
				// This function counts the number of entries in one repeatable element
				// in the xml (one occurrence of the repeatable field)
				case FunctionName.CountEntries:
					functionResult = GetCount(fieldInfo);
					break;
				case FunctionName.NumberOfEntries:
					functionResult = GetNumberOfEntries(fieldInfo, currentField.NumberOfEntries);
					break;

				// ** Aliases **
				// DATE (All)
				// This function returns the current date
				case FunctionName.Date:
					functionResult = GetDate();
					break;


				// FROM (All)
				// This function returns the address of the library
				case FunctionName.From:
					functionResult = ConstructFromSection();
					break;
				case FunctionName.NumberOfWords:
					functionResult = GetNumberOfWords(fieldInfo, currentField.NumberOfWords);
					break;
			}
			return functionResult;
		}

    /// <summary>
    /// Handles the total cost function. The function is only supported for Orders textbases.
    /// </summary>
    /// <param name="currentTextbaseName">Textbase name</param>
    /// <param name="currentReportName">Report name</param>
    /// <param name="container">Current DataGridItem</param>
    /// <param name="error">Error message used to check the function result.</param>
    /// <returns>fuction result - decimal value</returns>
		public static decimal TotalCost(string currentTextbaseName, string currentReportName, DataGridItem container, ref string error)
		{
			// Total cost function is only supported for Orders
			if (currentTextbaseName != OrderTextbase.TextbaseName)
			{
				// Other textbases get 0 with no error, so the caller formats it as a zero cost and
				// adds it to the grand total.
				return 0;
			}

			decimal totalCost = Convert.ToDecimal("0");

			string strListPriceField = OrderTextbase.UserOrdListPrice;
			string strNumberOfCopiesField = OrderTextbase.UserOrdNumberOfCopies;

			string strListPrice = Utils.GetFieldValue(container, strListPriceField);
			string strNumberOfCopies = Utils.GetFieldValue(container, strNumberOfCopiesField);

			// An empty copies value is checked before an empty price, so when both are empty the
			// copies message is reported.
			if (strNumberOfCopies == "")
			{
				error = ResUtil.GetString("ErrorText_OrderInvalidNumCopies", strNumberOfCopies);
			}
			else if (strListPrice == "")
			{
				error = ResUtil.GetString("ErrorText_OrderInvalidPrice", strListPrice);
			}
			else
			{
				decimal listPrice = 0;
				decimal numberOfCopies = 1;

				// Convert string to decimal value

				// List Price field
				try
				{
					// Each parse failure only records an error, and the product is still computed
					// from the defaults (price 0, copies 1). The caller must check the error
					// before using the result. If both parses fail, the copies message wins
					// because it is set last.
					listPrice = Utils.GenieCurrencyParser(strListPrice);
				}
				catch
				{
					error = ResUtil.GetString("ErrorText_OrderInvalidPrice", strListPrice);
				}

				// Number of copies field
				try
				{
					numberOfCopies = Convert.ToDecimal(strNumberOfCopies);
				}
				catch
				{
					error = ResUtil.GetString("ErrorText_OrderInvalidNumCopies", strNumberOfCopies);
				}

				// Calculate
				totalCost = listPrice * numberOfCopies;
			}
			return totalCost;
		}

    /// <summary>
    /// Handles the prijected total cost function. The function is only supported for Orders textbases.
    /// </summary>
    /// <param name="currentTextbaseName">Textbase name</param>
    /// <param name="currentReportName">Report name</param>
    /// <param name="container">Current DataGridItem</param>
    /// <param name="error">Error message used to check the function result.</param>
    /// <returns>fuction result - decimal value</returns>
		public static decimal ProjectedTotalCost(string currentTextbaseName, string currentReportName, DataGridItem container, ref string error)
		{
			// Get the value of the PercentIncrease attribute from the Fields.config file
			string strProjPercentValueAttribute = ReportsConfig.Instance.GetReportAttribute(currentReportName, "PercentIncrease");

			// The error is cleared up front, so a reused error string from an earlier call cannot
			// suppress the result.
			error = "";

			decimal projPercentValue = 0;
			if (strProjPercentValueAttribute != null && strProjPercentValueAttribute != "")
			{
				try
				{
					// A malformed PercentIncrease is a configuration error, so the whole report
					// fails instead of a single cell. This is checked before the textbase test.
					projPercentValue = decimal.Parse(strProjPercentValueAttribute);
				}
				catch
				{
					string errorMsg = ResUtil.GetString("ConfigError_ReportPercent", "PercentIncrease");
					Exception excep = new Exception(errorMsg);
					throw excep;
				}
			}

			// Projeted Total cost function is only supported for Orders
			if (currentTextbaseName != OrderTextbase.TextbaseName)
			{
				return 0;
			}

			decimal totalCost = Convert.ToDecimal("0");

			string strListPriceField = OrderTextbase.UserOrdListPrice;
			string strNumberOfCopiesField = OrderTextbase.UserOrdNumberOfCopies;

			string strListPrice = Utils.GetFieldValue(container, strListPriceField);
			string strNumberOfCopies = Utils.GetFieldValue(container, strNumberOfCopiesField);

			if (strNumberOfCopies == "")
			{
				error = ResUtil.GetString("ErrorText_OrderInvalidNumCopies", strNumberOfCopies);
			}
			else if (strListPrice == "")
			{
				error = ResUtil.GetString("ErrorText_OrderInvalidPrice", strListPrice);
			}
			else
			{
				decimal listPrice = 0;
				decimal numberOfCopies = 1;

				// Convert string to decimal value
				// List Price field

				try
				{
					listPrice = Utils.GenieCurrencyParser(strListPrice);
				}
				catch
				{
					error = ResUtil.GetString("ErrorText_OrderInvalidPrice", strListPrice);
				}

				// Number of copies field

				try
				{
					numberOfCopies = Convert.ToDecimal(strNumberOfCopies);
				}
				catch
				{
					error = ResUtil.GetString("ErrorText_OrderInvalidNumCopies", strNumberOfCopies);
				}

				// Calculate
				decimal calculation = listPrice * numberOfCopies;
				// The percent is applied on top of the base cost. Example: 2 copies at 10.00 with
				// PercentIncrease 5 gives 20 * 1.05 = 21.00.
				totalCost = calculation * (1+(projPercentValue / 100));
			}
			return totalCost;
		}

		/// <summary>
		/// Adds the total amount to the grand total amount.
		/// </summary>
		/// <param name="grandTotalsTable">Grand Totals Table</param>
		/// <param name="totalAmount">Total Amount</param>
		/// <param name="functionName">Function Name</param>
		public static void AddToGrandTotal(DataTable grandTotalsTable, decimal totalAmount, string functionName)
		{
			if (grandTotalsTable != null)
			{
				decimal currentTotalAmount = 0;
				// The table keeps every running total on a single row, with one decimal column per
				// function name. The row is created the first time any total is added.
				if (grandTotalsTable.Rows.Count < 1)
				{
					DataRow newRow = grandTotalsTable.NewRow();
					grandTotalsTable.Rows.Add(newRow);
				}

				// On a new column the stored cell is DBNull, so the unboxing is skipped and the
				// sum starts from zero. An existing column is assumed to hold a decimal, which
				// AddToGrandTotal always writes.
				if (!grandTotalsTable.Columns.Contains(functionName))
				{
					grandTotalsTable.Columns.Add(new DataColumn(functionName, typeof (decimal)));
				}
				else
				{
					currentTotalAmount = (decimal) grandTotalsTable.Rows[0][functionName];
				}
				grandTotalsTable.Rows[0][functionName] = currentTotalAmount + totalAmount;
			}
		}

		/// <summary>
		/// Gets the grand total value.
		/// </summary>
		/// <param name="grandTotalsTable">GrandTotals Table</param>
		/// <param name="functionName">Function Name</param>
		/// <returns></returns>
		public static decimal GetGrandTotalValue(DataTable grandTotalsTable, string functionName)
		{
			if (grandTotalsTable != null && grandTotalsTable.Columns.Contains(functionName) && grandTotalsTable.Rows.Count >= 1)
			{
				decimal grandTotalAmount = (decimal) grandTotalsTable.Rows[0][functionName];
				// Reading a grand total resets it to zero, so each grand-total field shows only
				// what was added since the last time it was read. Rendering the same grand-total
				// field twice would show zero the second time. Example: after 3 + 2 are added, the
				// first read returns 5 and the next read returns 0.
				grandTotalsTable.Rows[0][functionName] = 0;
				return grandTotalAmount;
			}
			return 0;
		}

		/// <summary>
		/// Gets the date.
		/// </summary>
		/// <returns></returns>
		public static string GetDate()
		{
			// Get the date format from Genie.Config
			string dateFormat = GenieAppConfig.Instance.GetDateFormat();

			// Format current date
			return DateTime.Now.ToString(dateFormat);
		}

		/// <summary>
		/// Handles the TotalLoans report function.
		/// </summary>
		/// <param name="currentTextbaseName">Current Textbase Name</param>
		/// <param name="xmlNodeList">XML Node List</param>
		/// <param name="groupKey">Group Key</param>
		/// <param name="nsmgr">XML Namespace Manager</param>
		/// <param name="startIndex">Start Index</param>
		/// <param name="calculationTable">Calculation Table</param>
		public static void TotalLoans(string currentTextbaseName, XmlNodeList xmlNodeList, string groupKey, XmlNamespaceManager nsmgr, int startIndex, DataTable calculationTable)
		{
			int counter = 0;
			DataRow row = calculationTable.Rows[calculationTable.Rows.Count - 1];

			if (row[FunctionName.TotalLoans] is DBNull)
			{
				row[FunctionName.TotalLoans] = new ArrayList();
			}

			// Non-loan textbases still add a 0, so the queue holds one entry per group and
			// FunctionHandler can dequeue without running out.
			if (currentTextbaseName != LoanTextbase.TextbaseName)
			{
				((ArrayList)row[FunctionName.TotalLoans]).Add(new decimal(0));
				return;
			}

			for (int i = startIndex; i < xmlNodeList.Count; i++)
			{
				counter++;

				XmlNode node = xmlNodeList[i];

				// Select the group key
				XmlNode groupNode = node.SelectSingleNode("inm:" + groupKey, nsmgr);

				if (groupNode != null)
				{
					// A group ends on the first record whose group key ends with "%%GroupEnd", or
					// on the last record. The count includes every record from startIndex up to
					// that point, even records with no group node. Example: startIndex 4 with the
					// marker on record 6 gives 3. If no record in range has a group node, nothing
					// is added, so the per-row queue gets out of step.
					if (groupNode.InnerText.EndsWith("%%GroupEnd") || (i == xmlNodeList.Count - 1))
					{
						((ArrayList)row[FunctionName.TotalLoans]).Add(new decimal(counter));
						return;
					}
				}
			}
		}

		/// <summary>
		/// Handles the LatestDate report function.
		/// </summary>
		/// <param name="fieldName">Field Name</param>
		/// <param name="currentTextbaseName">Current Textbase Name</param>
		/// <param name="xmlNodeList">XML Node List</param>
		/// <param name="groupKey">Group Key</param>
		/// <param name="nsmgr">XML Namespace Manager</param>
		/// <param name="startIndex">Start Index</param>
		/// <param name="calculationTable">Calculation Table</param>
		public static void LatestDate(string fieldName, string currentTextbaseName, XmlNodeList xmlNodeList, string groupKey, XmlNamespaceManager nsmgr, int startIndex, DataTable calculationTable)
		{
			string latestDate = "";
			DataRow row = calculationTable.Rows[calculationTable.Rows.Count - 1];

			if (row[FunctionName.LatestDate] is DBNull)
			{
				row[FunctionName.LatestDate] = new ArrayList();
			}

			for (int i = startIndex; i < xmlNodeList.Count; i++)
			{
				XmlNode node = xmlNodeList[i];

				// Select the specific field
				XmlNode fieldNode = node.SelectSingleNode("inm:" + fieldName, nsmgr);

				// The first non-null field value, even an empty one, becomes the starting latest
				// date. Later empty values are skipped, but a later non-empty value with an empty
				// start makes DateTime.Parse("") throw.
				if (latestDate == "" && fieldNode != null)
				{
					latestDate = fieldNode.InnerText;
				}
				else if (fieldNode != null)
				{
					if (fieldNode.InnerText != "")
					{
						// Compare this date value to the (current) latest date value
						var dtValue = DateTime.Parse(fieldNode.InnerText);
						var currentDT = DateTime.Parse(latestDate);
						if (DateTime.Compare(dtValue, currentDT) > 0)
						{
							latestDate = fieldNode.InnerText;
						}
					}
				}

				// Select the group key
				XmlNode groupNode = node.SelectSingleNode("inm:" + groupKey, nsmgr);

				// Here, unlike in TotalLoans, a record without a group node throws a
				// NullReferenceException. The same applies in CountDistinct and AverageLoanDays.
				if (groupNode.InnerText.EndsWith("%%GroupEnd") || (i == xmlNodeList.Count - 1))
				{
					((ArrayList)row[FunctionName.LatestDate]).Add(latestDate);
					return;
				}
			}
		}

		/// <summary>
		/// Counts the distinct.
		/// </summary>
		/// <param name="fieldName">Field Name</param>
		/// <param name="currentTextbaseName">Current Textbase Name</param>
		/// <param name="xmlNodeList">XML Node List</param>
		/// <param name="groupKey">Group Key</param>
		/// <param name="nsmgr">XML Namespace Manager</param>
		/// <param name="startIndex">Start Index</param>
		/// <param name="calculationTable">Calculation Table</param>
		public static void CountDistinct(string fieldName, string currentTextbaseName, XmlNodeList xmlNodeList, string groupKey, XmlNamespaceManager nsmgr, int startIndex, DataTable calculationTable)
		{
			var distinctRecords = new Hashtable();
			DataRow row = calculationTable.Rows[calculationTable.Rows.Count - 1];

			if (row[FunctionName.CountDistinct] is DBNull)
			{
				row[FunctionName.CountDistinct] = new ArrayList();
			}

			for (int i = startIndex; i < xmlNodeList.Count; i++)
			{

				XmlNode node = xmlNodeList[i];

				// Select the specific field
				XmlNode fieldNode = node.SelectSingleNode("inm:" + fieldName, nsmgr);

				// If the current item is not in already the Hashtable,
				// then add it to the Hasstable and count 1
				if (fieldNode != null && !distinctRecords.Contains(fieldNode.InnerText.ToLower()))
				{
					distinctRecords.Add(fieldNode.InnerText.ToLower(), fieldNode.InnerText);
				}

				// Select the group key
				XmlNode groupNode = node.SelectSingleNode("inm:" + groupKey, nsmgr);

				if (groupNode.InnerText.EndsWith("%%GroupEnd") || (i == xmlNodeList.Count - 1))
				{
					((ArrayList)row[FunctionName.CountDistinct]).Add(distinctRecords.Count);
					return;
				}

			} 

		}

	  /// <summary>
	  /// Calculate the average loan days
	  /// </summary>
	  /// <param name="currentTextbaseName">Current Textbase Name</param>
	  /// <param name="xmlNodeList">XML Node List</param>
	  /// <param name="groupKey">Group Key</param>
	  /// <param name="nsmgr">XML Namespace Manager</param>
	  /// <param name="startIndex">Start Index</param>
	  /// <param name="calculationTable">Calculation Table</param>
	  public static void AverageLoanDays(string currentTextbaseName, XmlNodeList xmlNodeList, string groupKey, XmlNamespaceManager nsmgr, int startIndex, DataTable calculationTable) 
		{
			decimal averageValue = 0;
			int counter = 0;
			DataRow row = calculationTable.Rows[calculationTable.Rows.Count - 1];

			if (row[FunctionName.AverageLoanDays] is DBNull)
			{
				row[FunctionName.AverageLoanDays] = new ArrayList();
			}

			if (currentTextbaseName != LoanTextbase.TextbaseName)
			{
				((ArrayList)row[FunctionName.AverageLoanDays]).Add(new decimal(0));
				return;
			}
			
			for (int i = startIndex; i < xmlNodeList.Count; i++)
			{
				XmlNode node = xmlNodeList[i];
				counter++;

				// Select the fields
				string currentDateLoaned = LoanTextbase.UserLoanDateLoaned;
				string currentDateReturned = LoanTextbase.UserLoanDateReturned;
				XmlNode dateLoanedNode = node.SelectSingleNode("inm:" + currentDateLoaned, nsmgr);
				XmlNode dateReturnedNode = node.SelectSingleNode("inm:" + currentDateReturned, nsmgr);

				if (dateLoanedNode == null || dateReturnedNode == null)
				{
					string error = ResUtil.GetString("ConfigError_ReportLoanAvg", currentDateLoaned, currentDateReturned, "AverageLoanDays");

					// This writes 0 into the TotalLoans column, replacing any ArrayList stored
					// there, just before the exception is thrown.
					row[FunctionName.TotalLoans] = 0;
					Exception excep = new Exception(error);
					throw excep;
				}

				// Add to sum
				averageValue = averageValue + (decimal)Utils.DateDiff(dateLoanedNode.InnerText, dateReturnedNode.InnerText);
				
				// Select the group key
				XmlNode groupNode = node.SelectSingleNode("inm:" + groupKey, nsmgr);

				if (groupNode.InnerText.EndsWith("%%GroupEnd") || (i == xmlNodeList.Count - 1))
				{
					// The average is the sum of day differences divided by the number of records
					// in the group. Example: 3, 5 and 10 days give 18 / 3 = 6. The counter is at
					// least 1 here, so there is no division by zero.
					decimal results = averageValue / counter;
					((ArrayList)row[FunctionName.AverageLoanDays]).Add(results);
					return;
				}
			}
		}

		/// <summary>
		/// Calculates the grand average loan days.
		/// </summary>
		/// <param name="currentTextbaseName">Current Textbase Name</param>
		/// <param name="xmlNodeList">XML Node List</param>
		/// <param name="groupKey">Group Key</param>
		/// <param name="nsmgr">XML Namespace Manager</param>
		/// <param name="calculationTable">Calculation Table</param>
		public static void GrandAverageLoanDays(string currentTextbaseName, XmlNodeList xmlNodeList, string groupKey, XmlNamespaceManager nsmgr, DataTable calculationTable) 
		{
			decimal averageValue = 0;
			DataRow row = calculationTable.Rows[0];

			if (row[FunctionName.GrandAverageLoanDays] is DBNull)
			{
				row[FunctionName.GrandAverageLoanDays] = new ArrayList();
			}

			if (currentTextbaseName != LoanTextbase.TextbaseName)
			{
				((ArrayList)row[FunctionName.GrandAverageLoanDays]).Add(new decimal(0));
				return;
			}

			for (int i = 0; i < xmlNodeList.Count; i++)
			{
				XmlNode node = xmlNodeList[i];

				// Select the fields
				string currentDateLoaned = LoanTextbase.UserLoanDateLoaned;
				string currentDateReturned = LoanTextbase.UserLoanDateReturned;

				XmlNode dateLoanedNode = node.SelectSingleNode("inm:" + currentDateLoaned, nsmgr);
				XmlNode dateReturnedNode = node.SelectSingleNode("inm:" + currentDateReturned, nsmgr);

				if (dateLoanedNode == null || dateReturnedNode == null)
				{
					string error = ResUtil.GetString("ErrorText_LoanAvgDays", currentDateLoaned, currentDateReturned, "AverageLoanDays");

					row[FunctionName.TotalLoans] = 0;
					Exception excep = new Exception(error);
					throw excep;
				}

				// Add to sum
				averageValue = averageValue + (decimal)Utils.DateDiff(dateLoanedNode.InnerText, dateReturnedNode.InnerText);
				
				// This runs only on the final record, so the grand average is queued once per
				// call.
				if (i == xmlNodeList.Count - 1)
				{
					// The average covers all records in the list, with no grouping. An empty list
					// adds nothing to the queue.
					decimal results = averageValue / xmlNodeList.Count;
					((ArrayList)row[FunctionName.GrandAverageLoanDays]).Add(results);
					return;
				}
			}
		}

		/// <summary>
		/// Handles the From report function.
		/// </summary>
		/// <returns></returns>
		public static string ConstructFromSection()
		{
			StringBuilder fromSection = new StringBuilder();

			// LibraryName
			string libraryName = GenieAppConfig.Instance.GetValue("LibraryName");
			// Each present part ends with a line break, except the website, so the block has no
			// trailing break. Embedded CRLFs in the address and website become HTML breaks.
			if (libraryName != "")
			{
				fromSection.Append(libraryName);
				fromSection.Append("<br />");
			}

			// Address
			string address = GenieAppConfig.Instance.GetValue("Address");
			if (address != "")
			{
				fromSection.Append(address.Replace("\r\n", "<br />"));
				fromSection.Append("<br />");
			}

			// Telephone
			string telephone = GenieAppConfig.Instance.GetValue("Telephone");
			if (telephone != "")
			{
				fromSection.Append(telephone);
				fromSection.Append("<br />");
			}

			// LibraryEmail
			string libEmail = GenieAppConfig.Instance.GetValue("LibraryEmail");
			if (libEmail != "")
			{
				fromSection.Append(libEmail);
				fromSection.Append("<br />");
			}

			// WebSite
			string libWebsite = GenieAppConfig.Instance.GetValue("WebSite");
			if (libWebsite != "")
			{
				fromSection.Append(libWebsite.Replace("\r\n", "<br />"));
			}
			
			return fromSection.ToString();
		}

		/// <summary>
		/// Handles the ActiveReserve report function.
		/// </summary>
		/// <param name="currentTextbase">Current Textbase</param>
		/// <param name="container">Data Grid Item</param>
		/// <returns></returns>
		public static string HandleActiveReserve(string currentTextbase, DataGridItem container)
		{
			// Only loan textbases can mark a reserve. All others always get an empty string.
			if (currentTextbase == LoanTextbase.TextbaseName)
			{
				string itemBarcode = Utils.GetFieldValue(container, LoanTextbase.UserLoanItemBC);
				string catId = Utils.GetFieldValue(container, LoanTextbase.UserLoanCatID);

				// Check if the item is an active reserve, and if so return
				// the '*' (star). If the item is not an active reserve,
				// an empty value is returned.
				bool isActiveReserve = Utils.IsActiveReserve(itemBarcode, catId);
				if (isActiveReserve)
				{
					return "*";
				}
				return "";
			}
			return "";
		}

		/// <summary>
		/// Gets the count from the report field information.
		/// </summary>
		/// <param name="fieldInfo">field information</param>
		/// <returns>Returns the count of the report field</returns>
		public static string GetCount(string fieldInfo)
		{
			// An empty string counts as zero entries here. Split would otherwise return one empty
			// element and give 1.
			if (fieldInfo == "")
			{
				return "0";
			}
			else
			{
				// ReportSeparator is mapped to '|' before splitting, so a literal '|' already in
				// the value also splits an entry. Example: "a|b" plus separator plus "c" counts as
				// 3.
				var replacedValue = fieldInfo.Replace(Utils.ReportSeparator, "|");
				string[] strArrValues = replacedValue.Split('|');
				return strArrValues.Length.ToString();
			}
		}

		/// <summary>
		/// Count the repeatable fields
		/// </summary>
		/// <param name="container"></param>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public static int CountEntries(DataGridItem container, string fieldName)
		{
			var count = 0;
			// Approach 1 - one occurrence
			try
			{
				// This first treats the field as a plain column, where a non-empty value counts as
				// 1. If the column does not exist, the indexer throws, and the code falls back to
				// the child relation "Record_<field>" used for repeatable fields, counting its
				// non-empty "<field>_Column" values.
				var dataItem = (DataRowView)container.DataItem;
				var value = dataItem[fieldName].ToString();
				if (value != "")
				{
					count = 1;
				}
			}
			catch
			{
				try
				{
					DataView dv = ((DataRowView)container.DataItem).CreateChildView("Record_" + fieldName);
					for (var i = 0; i < dv.Count; i++)
					{
						if (dv[i][fieldName + "_Column"].ToString() != "")
						{
							count++;
						}
					}
				}
				catch
				{
					var field = fieldName;
					// Field names are stored with "_at_" in place of "@". This restores the
					// configured form for the error message.
					field = field.Replace("_at_", "@");
					string error = ResUtil.GetString("ConfigError_FieldNotFound", ReportsConfig.Instance.ReportsConfigFile, field);

					Exception excep = new Exception(error);
					throw excep;
				}
			}

			return count;
		}

	  /// <summary>
	  /// Gets the first entry.
	  /// </summary>
	  /// <param name="fieldInfo">Field Information</param>
	  /// <returns></returns>
	  public static string GetFirstEntry(string fieldInfo)
		{
			string replacedValue = fieldInfo.Replace(Utils.ReportSeparator, "|");
			string[] strArrValues = replacedValue.Split('|');
			// An empty input gives one empty element, so this returns "" rather than throwing.
			return strArrValues[0];
		}

		/// <summary>
		/// Handles the retrieval of the first entry for a (Generic) report field
		/// </summary>
		/// <param name="searchResult">The XmlDocument that contains the Xml returned from the Call</param>
		/// <param name="reportField">The ReportField object that contains the information about what we 
		/// are trying to format</param>
		/// <param name="nsmgr">The XmlNamespaceManager object that is to be used to select nodes.</param>
		/// <remarks>This only handles report fields because we already have the value of the first entry since
		/// we weren't using numbered fields lockups. If we ever change this behavior we are going to have to
		/// account for that here...</remarks>
		public static void GetFirstEntry(XmlDocument searchResult, ReportField reportField, XmlNamespaceManager nsmgr)
		{
			try
			{
				XmlNodeList records = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
				for (int i = 0; i < records.Count; i++)
				{
					XmlNode recordNode = records[i];  // set the current node
					if (recordNode != null)
					{
						XmlNodeList allFields = recordNode.SelectNodes("inm:" + reportField.Name, nsmgr);
						// Only do something if we have a count greater than 1. That means we have multiple entries.
						if (allFields.Count > 1)
						{
							// Start at index one because we want to leave the first occurrence intact.
							for (int j = 1; j < allFields.Count; j++)
							{
								recordNode.RemoveChild(allFields[j]);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ResUtil.GetString("ErrorText_ReportFunction", "FirstEntry") + " " + ex.Message);
			}
		}

		/// <summary>
		/// Handles the retrieval of the specifivied number of entries for a (Generic) report field.
		/// </summary>
		/// <param name="fieldInfo">Field Information</param>
		/// <param name="count">Number of entries to keep</param>
		public static string GetNumberOfEntries(string fieldInfo, int count)
		{
			string replacedValue = fieldInfo.Replace(Utils.ReportSeparator, "|");
			string[] strArrValues = replacedValue.Split('|');

			int upTo;
			// This keeps at most count entries and joins them again with ReportSeparator. If count
			// is 0 or less, the loop does not run and the original fieldInfo is returned
			// unchanged.
			if (strArrValues.Length > count)
			{
				upTo = count;
			}
			else
			{
				upTo = strArrValues.Length;
			}

			for (int i = 0; i < upTo; i++)
			{
				if (i > 0)
				{
					fieldInfo += Utils.ReportSeparator;
					fieldInfo += strArrValues[i];
				}
				else
				{
					fieldInfo = strArrValues[i];
				}
			}

			return fieldInfo;
		}

	  /// <summary>
	  /// Handles the retrieval of the specifivied number of entries for a (Generic) report field.
	  /// </summary>
	  /// <param name="searchResult">he XmlDocument that contains the Xml returned from the Call</param>
	  /// <param name="reportField">The ReportField object that contains the information about what we 
	  /// are trying to format</param>
	  /// <param name="nsmgr">The XmlNamespaceManager object that is to be used to select nodes.</param>
	  public static void GetNumberOfEntries(XmlDocument searchResult, ReportField reportField, XmlNamespaceManager nsmgr)
		{
			try
			{
				XmlNodeList records = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
				for (int i = 0; i < records.Count; i++)
				{
					XmlNode recordNode = records[i];  // set the current node
					if (recordNode != null)
					{
						XmlNodeList allFields = recordNode.SelectNodes("inm:" + reportField.Name, nsmgr);
						// Only do something if we have a "count" greater than number of entries. That means we have too many entries.
						if (allFields.Count > reportField.NumberOfEntries)
						{
							// We have too many entries, remove these entries.
							for (int j = reportField.NumberOfEntries; j < allFields.Count; j++)
							{
								recordNode.RemoveChild(allFields[j]);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ResUtil.GetString("ErrorText_ReportFunction", "NumberOfEntries()") + " " + ex.Message);
			}
		}

		/// <summary>
		/// Handles the retrieval of the specifivied number of words in a field
		/// </summary>
		/// <param name="searchResult">The XmlDocument that contains the Xml returned from the Call</param>
		/// <param name="reportField">The ReportField object that contains the information about what we 
		/// are trying to format</param>
		/// <param name="nsmgr">The XmlNamespaceManager object that is to be used to select nodes.</param>
		public static void GetNumberOfWords(XmlDocument searchResult, ReportField reportField, XmlNamespaceManager nsmgr)
		{
			try
			{
				XmlNodeList records = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
				for (int i = 0; i < records.Count; i++)
				{
					XmlNode recordNode = records[i];  // set the current node
					if (recordNode != null)
					{
						XmlNodeList allFields = recordNode.SelectNodes("inm:" + reportField.Name, nsmgr);
						// Only do something if we have at least one field.
						if (allFields.Count > 0)
						{
							// Split the node value into "words"
							string fieldValue = allFields[0].InnerText;
							if (fieldValue != "")
							{
								// Words are split on single spaces only, so repeated spaces
								// produce empty "words" that still count toward NumberOfWords.
								string[] words = fieldValue.Split(' ');
								// If NumberOfWords is 0 or less, the text is left untouched, but
								// the extra repeatable fields below are still removed.
								for (int j = 0; j < reportField.NumberOfWords; j++)
								{
									if (j < words.Length)
									{
										if (j == 0)
										{
											allFields[0].InnerText = words[j];
										}
										else
										{
											allFields[0].InnerText += " ";
											allFields[0].InnerText += words[j];
										}
									}
								}
							}

							// Remove any extra RepeatableFields
							if (allFields.Count > 1)
							{
								for (int k = 1; k < allFields.Count; k++)
								{
									recordNode.RemoveChild(allFields[k]);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ResUtil.GetString("ErrorText_ReportFunction", "NumberOfWords()") + " " + ex.Message);
			}
		}

		/// <summary>
		/// Adds the specified field(s) values to a report field.
		/// </summary>
		/// <param name="searchResult">The XmlDocument that contains the Xml returned from the Call</param>
		/// <param name="reportField">The ReportField object that contains the information about what we 
		/// are trying to format</param>
		/// <param name="nsmgr">The XmlNamespaceManager object that is to be used to select nodes.</param>
		/// <remarks>
		/// This function only works with borrower fields.
		/// </remarks>
		public static void AddField(XmlDocument searchResult, ReportField reportField, XmlNamespaceManager nsmgr)
		{
			// This function adds fields from the borrower textbase
			// so only proceed if the first four characters are "Borr"
			if (!reportField.AddField.StartsWith("Borr"))
			{
				return;
			}

			try
			{
				// Fist, fetch the information about the borrower.
				XmlNodeList records = searchResult.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
				BorrowerTextbase borrowerTb = new BorrowerTextbase();
				DataTable borrowersDataTable = borrowerTb.GatherBorrowersInfo(records, GenieTextbase.StrNamespaceQuery, "SerRouteList", reportField.AddField);

				// Has the information been populated?
				if (borrowersDataTable == null || borrowersDataTable.Rows.Count == 0)
				{
					// Nothing found. Exit
					return;
				}

				// Now that the information is fetched, add the value to the report.
				string separator = reportField.AddFieldSeparator;
				// A separator that is empty or unset falls back to comma-space.
				if (string.IsNullOrEmpty(separator))
				{
					separator = ", ";
				}

				for (int i = 0; i < records.Count; i++)
				{
					XmlNode recordNode = records[i];  // set the current node
					if (recordNode != null)
					{
						XmlNodeList allFields = recordNode.SelectNodes("inm:" + reportField.Name, nsmgr);
						if (allFields == null || allFields.Count == 0)
						{
							continue;
						}

						// Append the looked-up value to each occurrence of the field.
						foreach (XmlNode currentField in allFields)
						{
							var currentValue = currentField.InnerText;
							string lookupValue = "";

							// Rows.Find requires a primary key on the borrower table. Values with
							// no match, or with an empty BorrValue, are left unchanged.
							var foundRow = borrowersDataTable.Rows.Find(currentValue);
							if (foundRow != null)
							{
								lookupValue = foundRow["BorrValue"].ToString();
							}

							if (lookupValue != "")
							{
								currentValue = currentValue + separator + lookupValue;
								currentField.InnerText = currentValue;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ResUtil.GetString("ErrorText_ReportFunction", "AddField") + " " + ex.Message);
			}
		}

		/// <summary>
		/// Gets the number of words.
		/// </summary>
		/// <param name="strFieldValue">String Field Value</param>
		/// <param name="count">Count</param>
		/// <returns></returns>
		public static string GetNumberOfWords(string strFieldValue, int count)
		{
			string strTemp = "";
			string replacedValue = strFieldValue.Replace(Utils.ReportSeparator, "|");
			string[] arrItems = replacedValue.Split('|');
            
			if (arrItems.Length > 0)
			{
				strTemp = arrItems[0];
				string[] fieldWords = strTemp.Split(' ');

				// Only the first entry is used. Later entries are dropped even if the word limit
				// has not been reached. If count is 0 or less, the whole first entry is returned.
				for (int j = 0; j < count; j++)
				{
					if (j < fieldWords.Length)
					{
						if (j == 0)
						{
							strTemp = fieldWords[0];
						}
						else
						{
							strTemp += " ";
							strTemp += fieldWords[j];
						}
					}
				}
			}
			return strTemp;
		}

		/// <summary>
		/// Increments the number of users.
		/// </summary>
		public static void IncrementNumberOfUsers()
		{
			// A missing application entry is null, and Convert.ToInt32(null) gives 0. The read and
			// the write are not locked, so concurrent requests can interleave.
			int numberOfUsers = Convert.ToInt32(HttpContext.Current.Application["NumberOfLoggedInUsers"]);

			numberOfUsers++;

			// Make sure the count is no more than one.
			if (numberOfUsers > 1)
			{
				numberOfUsers = 1;
			}
			HttpContext.Current.Application["NumberOfLoggedInUsers"] = numberOfUsers;
		}

		/// <summary>
		/// Decrements the number of users.
		/// </summary>
		public static void DecrementNumberOfUsers()
		{
			int numberOfUsers = Convert.ToInt32(HttpContext.Current.Application["NumberOfLoggedInUsers"]);

			numberOfUsers--;

			// Confirm they do not go below zero.
			if (numberOfUsers < 0)
			{
				numberOfUsers = 0;
			}

			HttpContext.Current.Application["NumberOfLoggedInUsers"] = numberOfUsers;
		}

		#endregion Public Methods

	}
}
