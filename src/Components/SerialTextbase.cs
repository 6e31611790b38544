using System;
using System.Configuration;
using System.Collections;
using System.Text;
using System.Data;
using System.Xml;
using System.Web;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Used by Serials Module
	/// </summary>
	public class SerialTextbase : GenieTextbase
	{
		#region Member Variables

        public static string TextbaseName = ConfigurationManager.AppSettings.Get("SerialsTextbaseName"); //"Serials";

		public static readonly string UserSerTitle = GenieFieldMaps.Instance.AltName(TextbaseName, SerTitle);
		public static readonly string UserSerCopy = GenieFieldMaps.Instance.AltName(TextbaseName, SerCopy);
		public static readonly string UserSerCatID = GenieFieldMaps.Instance.AltName(TextbaseName, SerCatID);
		public static readonly string UserSerSuppID = GenieFieldMaps.Instance.AltName(TextbaseName, SerSuppID);
		public static readonly string UserSerDatesDue = GenieFieldMaps.Instance.AltName(TextbaseName, SerDatesDue);
		public static readonly string UserSerDatesRecd = GenieFieldMaps.Instance.AltName(TextbaseName, SerDatesRecd);
		public static readonly string UserSerDatesMissing = GenieFieldMaps.Instance.AltName(TextbaseName, SerDatesMissing);
		public static readonly string UserSerRouteList = GenieFieldMaps.Instance.AltName(TextbaseName, SerRouteList);
		public static readonly string UserSerDateToRoute = GenieFieldMaps.Instance.AltName(TextbaseName, SerDateToRoute);
		public static readonly string UserSerToCID = GenieFieldMaps.Instance.AltName(TextbaseName, SerToCID);
		public static readonly string UserSerNotes = GenieFieldMaps.Instance.AltName(TextbaseName, SerNotes);
		public static readonly string UserSerClaimHistory = GenieFieldMaps.Instance.AltName(TextbaseName, SerClaimHistory);
        public static readonly string UserSerDateStart = GenieFieldMaps.Instance.AltName(TextbaseName, SerDateStart);

		public static readonly string volIssueFormat = GenieAppConfig.Instance.GetValue("VolumeIssueFormat");
		public static readonly string movedIssueFormat = GenieAppConfig.Instance.GetValue("MovedIssueFormat");
		public static readonly string missingIssueFormat = GenieAppConfig.Instance.GetValue("MissingIssueFormat");
		public static string DateFormat = GenieAppConfig.Instance.GetDateFormat();

		#endregion Member Variables

		#region ByLaw operations

		#region Constants

		public const string SerID = "SerID";
		public const string SerTitle = "SerTitle";
		public const string SerCopy = "SerCopy";
		public const string SerCatID = "SerCatID";
		public const string SerSuppID = "SerSuppID";
		public const string SerDatesDue = "SerDatesDue";
		public const string SerDatesRecd = "SerDatesRecd";
		public const string SerDatesMissing = "SerDatesMissing";
		public const string SerRouteList = "SerRouteList";
		public const string SerDateToRoute = "SerDateToRoute";
		public const string SerStatus = "SerStatus";
		public const string SerFormat = "SerFormat";
		public const string SerToCID = "SerToCID";
		public const string SerNotes = "SerNotes";
		public const string SerClaimHistory = "SerClaimHistory";
		public const string SerDateStart = "SerDateStart";
		public const string SerDateExpire = "SerDateExpire";
		public const string SerDateRenew = "SerDateRenew";
		public const string SerDateCreated = "SerDateCreated";
		public const string SerDateModified = "SerDateModified";

		#endregion

		#endregion

		/// <summary>
		/// Kind of operation performed on serial issues
		/// </summary>
		public enum OpType
		{
			CheckIn = 1,
			Skip = 2,
			Claim = 3,
			Route = 4
		}

		/// <summary>
		/// Construct a new Serials Textbase and call base constructor
		/// </summary>
		public SerialTextbase()
            : base(TextbaseName)
		{
		}

		#region Batch operations

		/// <summary>
		/// This function processes the CHECK-IN and SKIP functional capabilities for Serials Module.
		/// Everytime some user is viewing the Serial Dates screen,and clicks CHECK-IN or SKIP button.
		/// </summary>
		/// <param name="serialsIDs"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public DataTable ProcessBatchCheckinOrSkip(string serialsIDs, SerialTextbase.OpType type) 
		{
			// errorLog contains the entries not checked in
			Hashtable serialList = ParseSerialIDs(serialsIDs);
			if ((serialList == null) || (serialList.Count == 0)) 
			{
				HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ErrorText_SerialInvalid")));
				return null;
			}

			string sWhere = "";
			foreach (string id in serialList.Keys) 
			{
				if (sWhere != "") 
				{
					sWhere = sWhere + " / ";
				}
				sWhere = sWhere + id;
			}

			try 
			{
				// Find all records
				XmlElement serialResults = QueryX("find SerID=" + sWhere, null, null);
				XmlNodeList serialNodes = serialResults.SelectNodes("inmr0:record", nsmgr);

				// Before we process all the nodes found, check to see if
				// all serialIDs were actually retrieved.  If not, log the
				// problem but continue processing them
				if (serialNodes.Count < serialList.Keys.Count) 
				{
					// Mark all found IDs as found.
					Hashtable foundIDs = new Hashtable();
					foreach (XmlNode serialNode in serialNodes) 
					{
						XmlNode serIdNode = serialNode.SelectSingleNode("inmr0:SerID", nsmgr);
						if (serIdNode != null && serIdNode.InnerText != "") 
						{
							String sID = serIdNode.InnerText;
							foundIDs.Add(sID, "");
						}
					}

					// See which ones were not found and post an error to the
					// errorLog
					foreach (string sID in serialList.Keys) 
					{
						if (!foundIDs.ContainsKey(sID)) 
						{
							AddItemToErrorLog("", "", ResUtil.GetString("ErrorText_SerialFindID",sID));
						}
					}
				}

				// Process all the individually found records
				foreach (XmlNode serialNode in serialNodes) 
				{
					CheckInOrSkipSerial(serialNode, serialList, type);
				}

				// Update serial textbase with modified logic only.
				Update();
			}
			catch (Exception ex) 
			{
				Utils.LogErrors(ex);
				if (errorLog != null)
				{
					AddItemToErrorLog("", "", ex.Message);
				}
				else
				{
					HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ex.Message));
				}
			}

			return errorLog;
		}

		private void CheckInOrSkipSerial(XmlNode serialNode, Hashtable serialList, SerialTextbase.OpType type) 
		{
			string serTitle = "";
			string serID = "";
			bool matchFound = false;

			string volIssueFormat = GenieAppConfig.Instance.GetValue("VolumeIssueFormat");
			string movedIssueFormat = GenieAppConfig.Instance.GetValue("MovedIssueFormat");
			string missingIssueFormat = GenieAppConfig.Instance.GetValue("MissingIssueFormat");

			// Retrieve serial title for error handling display purposes
			XmlNode serTitleNode = serialNode.SelectSingleNode("inmr0:" + UserSerTitle, nsmgr);
			if (serTitleNode != null && serTitleNode.InnerText != "") 
			{
				serTitle = serTitleNode.InnerText;
			}

			// Retrieve the serial ID
			XmlNode serIdNode = serialNode.SelectSingleNode("inmr0:SerID", nsmgr);
			if (serIdNode != null && serIdNode.InnerText != "") 
			{
				serID = serIdNode.InnerText;
			}
			else 
			{
				AddItemToErrorLog(serID, serTitle, ResUtil.GetString("ErrorText_SerialUnknownID"));
				return;
			}

			// Get the due dates and received dates
			XmlNodeList serDatesDueNodes = serialNode.SelectNodes("inmr0:" + UserSerDatesDue, nsmgr);
			XmlNodeList serDatesRecdNodes = null;
			XmlNodeList serDatesMissingNodes = null;

			if (type == SerialTextbase.OpType.CheckIn) 
			{
				serDatesRecdNodes = serialNode.SelectNodes("inmr0:" + UserSerDatesRecd, nsmgr);
			}
			else 
			{
				serDatesMissingNodes = serialNode.SelectNodes("inmr0:" + UserSerDatesMissing, nsmgr);
			}

			// Get the routing lists
			XmlNodeList serRouteListNodes = serialNode.SelectNodes("inmr0:" + UserSerRouteList, nsmgr);
			XmlNodeList serRouteDateNodes = serialNode.SelectNodes("inmr0:" + UserSerDateToRoute, nsmgr);

			// Create the main element of the record for update
			CreateRecord(serID);

			// Get the dates being processed
			Hashtable dates = (Hashtable)serialList[serID];
			ArrayList newDatesRecd = new ArrayList();

			// Process each old due date backwards... 
			// which reflects new entries in the index 
			// barring special sorting.
			//
			for (int i=serDatesDueNodes.Count-1;i>=0;i--) 
			{
				if (!String.IsNullOrEmpty(serDatesDueNodes[i].InnerText)) 
				{
					string dateToCheckIn = serDatesDueNodes[i].InnerText;
					string dateToCompare = GetDatePart(dateToCheckIn);
					
					if (dates.ContainsKey(dateToCompare)) 
					{
						dates[dateToCompare] = "true";
						matchFound = true;
						
						// if volume issue parsing format is available
						//
						if (!String.IsNullOrEmpty(volIssueFormat))
						{
							if (type == SerialTextbase.OpType.CheckIn)
							{
								if (!String.IsNullOrEmpty(movedIssueFormat))
								{									
									string strSplit = volIssueFormat.Substring(0, 1);
									string[] boo = dateToCheckIn.Split(strSplit[0]);

									if (boo.Length > 0)
									{
										dateToCheckIn = movedIssueFormat.Replace("{d}", DateTime.Parse((boo[0].Trim())).ToString(DateFormat));

										if (boo.Length > 1)
											dateToCheckIn = dateToCheckIn.Replace("{V}", boo[1].Trim());
										else										
										{
											dateToCheckIn = dateToCheckIn.Replace("{V}", "").Trim();

											if (dateToCheckIn.EndsWith(strSplit))
												dateToCheckIn = dateToCheckIn.Replace(strSplit, "").Trim();
										}

										dateToCheckIn = dateToCheckIn.Replace("{t}", GenieAppConfig.Instance.GetToday());								
									}
								}
							}
							else
							{
								if (!String.IsNullOrEmpty(missingIssueFormat))
								{
									string strSplit = volIssueFormat.Substring(0, 1);
									string[] boo = dateToCheckIn.Split(strSplit[0]);

									if (boo.Length > 0)
									{
										dateToCheckIn = missingIssueFormat.Replace("{d}", DateTime.Parse((boo[0].Trim())).ToString(DateFormat));

										if (boo.Length > 1)
											dateToCheckIn = dateToCheckIn.Replace("{V}", boo[1].Trim());
										else										
										{
											dateToCheckIn = dateToCheckIn.Replace("{V}", "").Trim();

											if (dateToCheckIn.EndsWith(strSplit))
												dateToCheckIn = dateToCheckIn.Replace(strSplit, "").Trim();
										}

										dateToCheckIn = dateToCheckIn.Replace("{t}", GenieAppConfig.Instance.GetToday());								
									}
								}
							}
													
							if (type == SerialTextbase.OpType.CheckIn) 
							{
								AddElement(UserSerDatesRecd, dateToCheckIn);
								newDatesRecd.Add(dateToCheckIn);
							}
							else 
							{
								AddElement(UserSerDatesMissing, dateToCheckIn);
							}
						}
						else if (type == SerialTextbase.OpType.CheckIn) 
						{
							AddElement(UserSerDatesRecd, dateToCheckIn);
							newDatesRecd.Add(dateToCheckIn);
						}
						else 
						{
							AddElement(UserSerDatesMissing, dateToCheckIn);
						}
					}
				}
			}

							
			if (type == SerialTextbase.OpType.CheckIn) 
			{
				// Add remaining received dates from source record
				if (serDatesRecdNodes != null)
				{
					foreach (XmlNode dateNode in serDatesRecdNodes) 
					{
						if (!String.IsNullOrEmpty(dateNode.InnerText)) 
						{ 
							AddElement(UserSerDatesRecd, dateNode.InnerText);
						}
					}
				}

				// Add dates to route if serial title in routing on recently checked in record
				if (HasRouteList(serRouteListNodes) && type == SerialTextbase.OpType.CheckIn) 
				{
					foreach (string date in newDatesRecd) 
					{
						AddElement(UserSerDateToRoute, date);
					}
				}

				// Add remaining date to route from source record
				foreach (XmlNode datedue in serRouteDateNodes) 
				{
					if (!String.IsNullOrEmpty(datedue.InnerText)) 
					{
						AddElement(UserSerDateToRoute, datedue.InnerText);
					}
				}
			}
			else if (serDatesMissingNodes != null)
			{
				// Add remaining missing dates from source record
				foreach (XmlNode dateNode in serDatesMissingNodes) 
				{
					if (!String.IsNullOrEmpty(dateNode.InnerText)) 
					{
						AddElement(UserSerDatesMissing, dateNode.InnerText);
					}
				}

			}

			
			// Add remaining DatesDue from source record
			bool atLeastOneDate = false;

			for (int i=0;i<serDatesDueNodes.Count;i++) 
			{
				if (!String.IsNullOrEmpty(serDatesDueNodes[i].InnerText)) 
				{
					string dateDueString = GetDatePart(serDatesDueNodes[i].InnerText);
			
					if (!dates.ContainsKey(dateDueString)) 
					{
						AddElement(UserSerDatesDue, serDatesDueNodes[i].InnerText);
						atLeastOneDate = true;
					}
				}
			}

			
			if (!atLeastOneDate) 
			{
				// Add blank element to avoid __Ax conflict
				AddElement(UserSerDatesDue, "");
			}

			// Add error messages if necessary for the log
			if (!matchFound) 
			{
				if (type == SerialTextbase.OpType.CheckIn) 
				{
					AddItemToErrorLog(serID, serTitle, ResUtil.GetString("ErrorText_SerialNoCheckin"));
					return;
				}
				else 
				{
					AddItemToErrorLog(serID, serTitle, ResUtil.GetString("ErrorText_SerialNoSkip"));
					return;
				}
			}
			else 
			{
				// Ensure all dates were processed
				foreach (string date in dates.Keys) 
				{
					if (dates[date].ToString() != "true") 
					{
						AddItemToErrorLog(serID, serTitle, ResUtil.GetString("ErrorText_SerialNoIssue",date));
					}
				}
			}
		}

		/// <summary>
		/// Given a full "Due Date" as combination of Date and VolumeIssue this will return
		/// the Date portion of it for easier comparison.  Across application, the serial checkin 
		/// will always be based on comparing the string for the date portion compoent.
		/// </summary>
		/// <param name="dueDate">The due date of the serial checking to parse out the date portion</param>
		/// <returns></returns>
		private static string GetDatePart(string dueDate) 
		{

			string date = "";
			string parsedDate;

			string volIssueFormat = GenieAppConfig.Instance.GetValue("VolumeIssueFormat");
			if (!String.IsNullOrEmpty(volIssueFormat))
			{
				string strSplit = volIssueFormat.Substring(0, 1);

				string[] boo = dueDate.Split(strSplit[0]);
				if (boo.Length > 1)
					date = boo[0].Trim();
			}

			if (date == "")
				date = dueDate;

			try 
			{
				parsedDate = DateTime.Parse(date).ToString(DateFormat);
			}
			catch (Exception ex) 
			{
				Utils.LogErrors(ex);
				parsedDate = dueDate.Trim();
			}

			return parsedDate;
		}

		public static string GetVolumeIssue(string sDate)
		{
			if (String.IsNullOrEmpty(volIssueFormat))
				return ""; 

			string strSplit = volIssueFormat.Substring(0, 1);
			string[] boo1 = sDate.Split(strSplit[0]);

			// No volume/issue Information
			if (boo1.Length <= 1)
				return "";

			string voletter = "";
			string issueletter = "";

			string voliss = boo1[1].Trim();
						
			string newpattern = volIssueFormat.Substring(1).Trim();
			string pattern = newpattern.Replace("{v}", "([0-9]+)").Replace("{i}", "([0-9]+)");

			try
			{
				// Making this assumption - v is defined before i
				bool bVolumeFirst = volIssueFormat.IndexOf("{v}") < volIssueFormat.IndexOf("{i}");

				System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern);
				System.Text.RegularExpressions.Match m = r.Match(voliss);

				if (m.Success && m.Groups.Count > 1)
				{
					// Found volume issue information
					if (bVolumeFirst)
					{
						voletter = m.Groups[1].Value;
						issueletter = m.Groups[2].Value;
					}
					else
					{
						voletter  = m.Groups[2].Value;
						issueletter = m.Groups[1].Value;
					}
				}
				else
				{
					return "";
				}
			}
			catch(Exception ex)
			{
				Utils.LogErrors(ex);
				return "";
			}

			return voletter + "|" + issueletter;
		}


		private static Hashtable ParseSerialIDs(string serialIDs) 
		{
			string[] serials = serialIDs.Split('|');

			Hashtable serHash = new Hashtable();
			Hashtable dateHash = null;
			foreach (string data in serials) 
			{
				int colonIndex = data.IndexOf(":");
				if (colonIndex != -1) 
				{
					string serID = data.Substring(0, colonIndex);
					string dueDate = data.Substring(colonIndex + 1, data.Length - colonIndex - 1);
					if (!serHash.ContainsKey(serID)) 
					{
						dateHash = new Hashtable();
						try 
						{
							dateHash.Add(GetDatePart(dueDate), "");
						}
						catch (Exception ex) 
						{
							Utils.LogErrors(ex);
						}
						serHash.Add(serID, dateHash);
					}
					else 
					{
						dateHash = (Hashtable)serHash[serID];
						dateHash[GetDatePart(dueDate)] = "";
					}
				}
			}

			return serHash;
		}

		#endregion Batch operations

		#region Other operations

		/// <summary>
		/// Mark all the titles in an XML result set as having been routed today
		/// </summary>
		/// <param name="xmlRecs">Records to mark</param>
		/// <returns>Log of any errors that occurred in marking</returns>
		public string MarkAllAsRouted(XmlDocument xmlRecs) 
		{
			if (xmlRecs == null) 
			{
				return "";
			}

			try 
			{

				XmlNodeList recNodes = xmlRecs.SelectNodes("inm:Results/inm:Recordset/inm:Record", nsmgr);
                if (recNodes != null)
                {
                    foreach (XmlNode node in recNodes)
                    {
                        XmlNode idNode = node.SelectSingleNode("inm:SerID", nsmgr);
                        if (idNode != null && idNode.InnerText != "")
                        {
                            CreateRecord(idNode.InnerText);
                            AddElement(UserSerDateToRoute, "");
                        }
                    }
				    Update();

				    string errMsg = "";
				    if (errorLog.Rows.Count > 0) 
				    {
					    errMsg = ResUtil.GetString("ErrorText_ClearRouteDates",errorLog.Rows.Count);
					    for (int i = 0; i < errorLog.Rows.Count; i++) 
					    {
						    DataRow row = errorLog.Rows[i];
						    errMsg += "<br />" + row["Error"];
					    }
					    errMsg = "<p class='edit_error' align='left'>" + errMsg + "</p>";
				    }
				    else 
				    {
                        errMsg = ResUtil.GetString("StatusText_ClearRouteDates");
					    errMsg = "<p class='edit_success' align='left'>" + errMsg + "</p>";
				    }
				    return errMsg;
                }
			}
			catch (Exception ex) 
			{
				Utils.LogErrors(ex);
				return Utils.FormatErrorDisplay(ex.Message);
			}

			return "";
		}

		/// <summary>
		/// Utility function to check route list for serial node.  The CHECK-IN and SKIP functions
		/// need to know if a serial is routed to determine how to process it and if routing should
		/// be added to a source record.
		/// </summary>
		/// <param name="routeList"></param>
		/// <returns></returns>
		private static bool HasRouteList(XmlNodeList routeList) 
		{
			foreach (XmlNode node in routeList) 
			{
				if (!String.IsNullOrEmpty(node.InnerText)) 
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Remove a borrower/department from the serials textbase route list
		/// </summary>
		/// <param name="sBorrName">Borrower to remove</param>
		/// <returns>Number of records modified</returns>
		public int RemoveRouteList(string sBorrName) 
		{
			if (sBorrName.Trim() == "") 
			{
				return 0;
			}
			int ret = 0;
			string qry = "find '" + UserSerRouteList + "' = \"" + sBorrName.Replace("\"", " ") + "\"";
			ret = DoBatchModify(qry, UserSerRouteList, "", sBorrName, BatchModActions.deleteEntry, BatchModEntries.matching, "");
			return ret;
		}

		/// <summary>
		/// Rename a borrower/department in the serials textbase route list
		/// </summary>
		/// <param name="sOldName"></param>
		/// <param name="sNewName"></param>
		/// <returns></returns>
		public int UpdateRouteList(string sOldName, string sNewName) 
		{
			if (sOldName.Trim() == "" || sNewName.Trim() == "") 
			{
				return 0;
			}
			string qry = "find '" + UserSerRouteList + "' = \"" + sOldName.Replace("\"", " ") + "\"";
			int ret = DoBatchModify(qry, UserSerRouteList, sNewName, sOldName, BatchModActions.substEntry, BatchModEntries.matching, "");
			return ret;
		}

		/// <summary>
		/// Update the Title associated with a given category ID
		/// </summary>
		/// <param name="sCatID">CatID to search for</param>
		/// <param name="sNewTitle">Title to substitute</param>
		/// <returns></returns>
		public int UpdateTitle(string sCatID, string sNewTitle) 
		{
			if (sCatID.Trim() == "" || sNewTitle.Trim() == "") 
			{
				return 0;
			}

			string qry = "find '" + UserSerCatID + "' = '" + sCatID + "'";
			int ret = DoBatchModify(qry, UserSerTitle, sNewTitle, "", BatchModActions.substEntry, BatchModEntries.all, "");
			return ret;
		}

		/// <summary>
		/// Update Table of Contents matching ID, in the Serials textbase.
		/// </summary>
		/// <param name="serCatID">Search term.</param>
		/// <param name="tocID">ID new Table Of Contents to map to.</param>
		/// <returns>Log of any errors encountered.</returns>
		public string UpdateTableOfContentsInfo(string serCatID, string tocID) 
		{
			string strSearch = "Find '" + UserSerCatID + "' =" + serCatID;
			int failedCount = 0;

			if (tocID == "") 
			{
				tocID = "''";
			}
			StringBuilder reqXML = new StringBuilder();
			reqXML.Append("<?xml version=\"1.0\" ?>");
			reqXML.Append("<Query SOAPFormat='Y' xmlns=\"http://www.evdanix.com/webpublisher/query\">");
			reqXML.Append("<AC batchModAction='substEntry' batchModEntry='all'>BATCH_MODIFY</AC>");
			reqXML.Append("<TN>" + TextbaseName + "</TN>");
			reqXML.Append("<QY>" + strSearch + "</QY>");

			reqXML.Append("<FN>" + UserSerToCID + "</FN>");
			reqXML.Append("<EN>" + tocID + "</EN>");
			reqXML.Append("</Query>");

			try 
			{
				//save the results if there is no error.
                XmlDocument xmlResults = Utils.XmlWppRequest(reqXML.ToString());

				XmlNode error = xmlResults.SelectSingleNode("inmRP:Results/inmRP:Error", nsmgr);
				
				if (error != null) 
				{
					//throw the exception if we got error from textbase.
                    string errMsg = ResUtil.GetString("ErrorText_TextbaseUpdate", TextbaseName) + " " + error.InnerText;
					throw(new Exception(errMsg));
				}
				
				XmlNode recordsProcessed = xmlResults.SelectSingleNode("inmRP:Results/inmRP:RecordsProcessed", nsmgr);

				if (recordsProcessed != null) 
				{
					string failed = recordsProcessed.Attributes["failed"].Value.ToString();

					if (!String.IsNullOrEmpty(failed))
					{
						failedCount = Int32.Parse(failed);
					}

					
					if (failedCount > 0) 
					{
						int lockedCount = 0;
						int nowriteaccessCount = 0;
						int errorCount = 0;

						XmlNode markedRecord = recordsProcessed.FirstChild;
						
						//go through each marked record node to find out the type of the error
						while (markedRecord != null)
						{
							string recResult = markedRecord.Attributes["result"].Value;
							//if result = "modified", it has been successfully updated
							if (recResult.CompareTo("modified") != 0)
							{
								//"skipped-no-write-access": no write access
								if (recResult.CompareTo("skipped-no-write-access") == 0)
									nowriteaccessCount++;
								//"skipped-locked": the record has been locked.
								else if (recResult.CompareTo("skipped-locked") == 0)
									lockedCount++;
								else
									errorCount++;
							}
							markedRecord = markedRecord.NextSibling;
						}

						int attempted = lockedCount + errorCount + nowriteaccessCount;
						string strMessage = String.Format(ResUtil.GetString("ErrorText_SerialFileUpdate", attempted, lockedCount, nowriteaccessCount,errorCount));
						throw (new Exception(strMessage));
					}
				}
			}
			catch (Exception ex) 
			{
				//log the exception
				Utils.LogErrors(ex);
				if (errorLog != null)
				{
					AddItemToErrorLog("", "", ex.Message);
				}
				else
				{
					HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ex.Message));
				}
			}

			return "";
		}

		/// <summary>
		/// Return single field value for a given serial
		/// </summary>
		/// <param name="serID">ID of record</param>
		/// <param name="appName">Alias field name</param>
		/// <param name="userName">User field name</param>
		/// <returns>Value for serial's requested field</returns>
		public string FindFieldValue(string serID, string appName, string userName) 
		{
			string[] fields = { userName };
			XmlElement results = QueryX("find " + SerID + " = " + serID, fields, null);
            
            string ret = GetEntriesX(appName, results);
			return ret;
		}

		/// <summary>
		/// Return category ID for a given serial
		/// </summary>
		/// <param name="serID">ID of record</param>
		/// <returns>Category ID of serial</returns>
		public string GetSerCatID(string serID) 
		{
			return FindFieldValue(serID, SerCatID, UserSerCatID);
		}

		#endregion
	}
}
