using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Web;
using System.Xml;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Wraps the loans textbase named by the LoansTextbaseName app setting.
	/// </summary>
	public class LoanTextbase : GenieTextbase
	{
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("LoansTextbaseName");

		public static readonly string UserLoanItemBC = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanItemBC");
		public static readonly string UserLoanBorrID = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanBorrID");
		public static readonly string UserLoanCatID = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanCatID");
		public static readonly string UserLoanDateLoaned = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanDateLoaned");
		public static readonly string UserLoanTerm = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanTerm");
		public static readonly string UserLoanDateDue = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanDateDue");
		public static readonly string UserLoanDateReturned = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanDateReturned");
		public static readonly string UserLoanNotes = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanNotes");
		public static readonly string UserLoanIfPermanent = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanIfPermanent");
		public static readonly string UserLoanStatus = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanStatus");
		public static readonly string UserLoanDateRenewed = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanDateRenewed");
		public static readonly string UserLoanIsReturned = GenieFieldMaps.Instance.AltName(TextbaseName, "LoanIsReturned");
    
		public static readonly string DateFormat = GenieAppConfig.Instance.GetDateFormat();

		public const string LoanID = "LoanID";
		public const string LoanItemBC = "LoanItemBC";
		public const string LoanBorrID = "LoanBorrID";
		public const string LoanCatID = "LoanCatID";
		/// <summary>
		/// The value is "LoanDateLoane", which differs from the mapped name "LoanDateLoaned".
		/// </summary>
		public const string LoanDateLoane = "LoanDateLoane";
		public const string LoanTerm = "LoanTerm";
		public const string LoanDateDue = "LoanDateDue";
		public const string LoanDateReturned = "LoanDateReturned";
		public const string LoanNotes = "LoanNotes";
		public const string LoanIfPermanent = "LoanIfPermanent";
		public const string LoanStatus = "LoanStatus";
		public const string LoanDateRenewed = "LoanDateRenewed";
    

		public LoanTextbase() : base(TextbaseName) {}

		//Method for checking in borrowed items.
		//	Checking in an item changes the loan record for that item, not the item itself.
		//	The Loan record is not deleted.
		//  
		//	Parameters:
		//		sItems  -- the barcodes of the checked-in items will be posted here
		//		sCatIDs -- the catalog IDs of the checked-in items will be posted here	
		//
		//	Return value:
		//		The number of loan(s) closed
		//
		public int CheckIn(ref string sItems, ref string sCatIDs)
		{
			string[] fields = new String[]{LoanID, UserLoanItemBC, UserLoanCatID};

			int iNumClosed = 0;

			string sErrorLog = "";

			int iWarnings = 0;

				
			// Without a pending record nothing is sent, the ref strings keep their input and 0 is
			// returned.
			if (hasNewRecord)
			{
				XmlElement qr;

				try
				{
					// Rethrowing with only the message drops the original type and stack; the
					// details are in the log.
					qr = DoUpdate(fields, ref sErrorLog, ref iWarnings);
				}
				catch (Exception e)
				{
					Utils.LogErrors(e);

					throw new Exception(e.Message);

				}
			
				// Cleared after the update succeeds, so callers always get lists built from this
				// check-in only.
				sItems = ""; //-- these values needed on a failed checkin
				sCatIDs = "";

				XmlNodeList records = qr.GetElementsByTagName("record", StrNamespaceRes);

				for (int xmlNdx = 0; xmlNdx < records.Count; xmlNdx++)
				{
					// Only an "amended" result counts as closed; any other result is treated as a
					// failure.
					XmlNode result = records[xmlNdx].SelectSingleNode("inmr1:__result", nsmgr);
					
					//--If the checkin was successful then add to sItems/sCatIDs
					
					if ( (result != null) && (result.InnerText == "amended") )
					{
						iNumClosed++;
						
						result = records[xmlNdx].SelectSingleNode("inmr1:" + UserLoanItemBC, nsmgr); 
						
						if (result != null) 
						{
							// Barcodes are built as a quoted OR list for a later find: 'A' / =
							// 'B'.
							if (sItems != ""){sItems += " / = ";} //-- qualify each barcode							
							sItems += "'" + result.InnerText + "'";
						}
						
						result = records[xmlNdx].SelectSingleNode("inmr1:" + UserLoanCatID, nsmgr); 
						
						if (result != null) 
						{
							if (sCatIDs != "")sCatIDs += " / ";							
							sCatIDs += result.InnerText;
						}
					}
					else //--Something went wrong with Checkin, save error msgs to the error log
					{
						result = records[xmlNdx].SelectSingleNode("inmr1:__errorText", nsmgr); 
						
						if (result != null)
						{
							XmlNode nd = records[xmlNdx].SelectSingleNode("inmr1:" + UserLoanItemBC, nsmgr); 
							string sBC = "";

							if (nd != null) 
							{
								sBC = nd.InnerText;
							}
							AddItemToErrorLog("", "",ResUtil.GetString("ErrorText_LoanCheckin",sBC)+ " " + result.InnerText);
						}
					}  
				} //-- end for (int xmlNdx = 0; xmlNdx < records.Count; xmlNdx++)
			} //-- end if hasNewRecord

			return iNumClosed;

		}
		/*
		* ProcessRenewItems
		*
		* current assumptions: 
		* 
		* -primary key is stored in the LoanID field and that 
		*  it is possible to query for multiple unique primary keys.
		*  i.e. find 'Primary Key Field' = '76' / '77' / '78' / '79'
		* 
		* -An attempt will be made to update all records selected.
		*  Updating a record that does not exist is inconsequential.
		*/
		public DataTable ProcessRenewItems(string loansIDs, string dueDate)
		{
			// IDs are split on "|", so "76|77" gives find LoanID='76' / '77'.
			string[] strIDs = loansIDs.Split('|');
			string strIDList = "";
			foreach(string id in strIDs)
			{
				if (strIDList != "")
				{
					strIDList += " / ";
				}
				strIDList += "'" + id.Trim().Replace("'", " ") + "'";
			}
			
			try
			{
				XmlElement qr = QueryX("find LoanID=" + strIDList,null,null);
				XmlNodeList records = qr.SelectNodes("inmr0:record", nsmgr);
				
				//loan record was deleted
				if (records.Count < strIDs.Length)
				{
                    Hashtable foundLoans = new Hashtable();

                    foreach (XmlNode record in records)
                    {
                        XmlNode loanIDNode = record.SelectSingleNode("inmr0:LoanID", nsmgr);
                        if (loanIDNode != null && loanIDNode.InnerText != "")
                        {
                            string foundLoanID = loanIDNode.InnerText;
                            foundLoans.Add(foundLoanID, "");
                        }
                    }

                    foreach (string id in strIDs)
					{
						// Matching is exact against the untrimmed input, so an ID with spaces
						// around it is logged as missing even when found.
						if (!foundLoans.ContainsKey(id))
						{
							AddItemToErrorLog("", "", ResUtil.GetString("ErrorText_LoanFindID", id));
						}
					}
				}

				if (records.Count > 0)
				{
					foreach (XmlNode record in records)
					{
						RenewItems(record, dueDate);
					}

					// One Update sends all the records built by RenewItems together.
					Update();
				}
				else
				{
					AddItemToErrorLog("", "", ResUtil.GetString("ErrorText_LoanFindIDs", loansIDs));
				}
			}

			catch (Exception e)
			{
				Utils.LogErrors(e);

				// Without an error log the message is written straight into the current HTTP
				// response, which needs a live request.
				if (errorLog != null)
				{
					AddItemToErrorLog("", "", e.Message);
				}
				else
				{
					HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(e.Message));
				}
			}

			// This can return null when no errors were logged.
			return errorLog;
		}
		// Take the loan node from the parent query and, if the item is not returned,
		// update the due date and the date of the latest renewal, keeping the earlier renewal dates
		public void RenewItems(XmlNode loanNode, string dueDate)
		{			
			string barCode = "";
			string loanID = "";

			XmlNode node = loanNode.SelectSingleNode("inmr0:" + UserLoanItemBC, nsmgr);
			XmlNode wasReturnedNode = loanNode.SelectSingleNode("inmr0:" + UserLoanDateReturned, nsmgr);

			if (node != null && node.InnerText != "")
			{
				barCode = node.InnerText;
			}
			// A loan with a return date is not renewed; it is logged as not open, with an empty
			// loan ID because that is not yet read.
			if (wasReturnedNode != null && wasReturnedNode.InnerText != "")
			{
				AddItemToErrorLog(loanID, barCode, ResUtil.GetString("ErrorText_LoanOpenNotFound"));
				return;
			}

			node = loanNode.SelectSingleNode("inmr0:LoanID", nsmgr);
			if (node != null && node.InnerText != "")
			{
				loanID = node.InnerText;
			}
			else
			{
				AddItemToErrorLog(loanID, barCode, ResUtil.GetString("ErrorText_LoanUnknownID"));
				return;
			}
			CreateRecord(loanID);
			AddElement(UserLoanDateDue, dueDate);
			// An empty due date marks the loan as permanent; any other date clears that flag.
			if (dueDate.Length == 0)
			{
				// analog to RenewDays = 0
				AddElement(UserLoanIfPermanent,"yes");
			}
			else
			{
				AddElement(UserLoanIfPermanent,"");
			}
            // Today's date is added first, then the earlier renewal dates from the query, so the
            // whole history is written back with the new date first.
            AddElement(UserLoanDateRenewed, GenieAppConfig.Instance.GetToday());
            // add any previously entered dates
			XmlNodeList renewalNodes =loanNode.SelectNodes("inmr0:" + UserLoanDateRenewed, nsmgr);
            foreach (XmlNode dateNode in renewalNodes)
            {
				if (!string.IsNullOrEmpty(dateNode.InnerText))
				{
					AddElement(UserLoanDateRenewed, dateNode.InnerText);					
				}
			}
		}

		// Check the loan textbase to see if the borrower (passed in) has any outstanding loans.
		// This is determined as a simple boolean (true of false) value, no actual count is returned.
		//
		// Depending on whether the LoanIsReturned field is mapped, an open loan has either
		// a blank LoanDateReturned field or a false LoanIsReturned (Boolean) field.
		public bool HasActiveLoan(string BorrID)
		{
			// Any query failure is logged and rethrown, so a failed lookup is never read as "no
			// loans".
			int iNumRecs;

			try
			{
				// Quotes are replaced to keep the find expression well formed; a null ID searches
				// for an empty value.
				string borrValue = (BorrID == null) ? "" : BorrID.Replace("'", " ");

				string findExpression = String.Format("find '{0}' = '{1}' {2}", UserLoanBorrID, borrValue, OpenLoanQualifier());

				XmlElement qr = QueryX(findExpression, null, null);

				iNumRecs = this.NumRecs(qr);
						
			}
			catch (Exception e)
			{
				Utils.LogErrors(e);
				throw e;
			}
			if (iNumRecs <= 0)
			{
				return false;
			}
			
			return true;
		}

		public string OpenLoanQualifier()
		{
			string qualifier;
			// With LoanIsReturned mapped, an open loan has that field set to 0; without it, an
			// open loan is one with no LoanDateReturned value at all.
			if (Global.AppConfig.IsMapped(LoanTextbase.TextbaseName, UserLoanIsReturned))
			{
				qualifier = string.Format("and ('{0}' = 0)", UserLoanIsReturned);
			}
			else
			{
				// This text has no leading "and", unlike the other branch, so both are joined to
				// the borrower term in different ways.
				qualifier = string.Format("not ('{0}' = *)", UserLoanDateReturned);
			}
			return qualifier;
		}
	}
}
