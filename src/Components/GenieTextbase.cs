using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Evdanix.Genie.Utilities;
using Evdanix.Genie.TextbaseSOAP;
using System.Threading;
using System.Web;
using System.Data;
using System.IO;
using System.Security;

namespace Evdanix.Genie.Components
{
    public class GenieTextbase
    {
        #region public properties/fields

        //: TEXTBASE NAMESPACE ASSIGNMENTS
        /// <summary>
        /// TEXTBASE Recordset Namespace shorthand
        /// </summary>
        public static string StrNamespace = "http://www.evdanix.com/webpublisher/schemas/Textbase_recordset";
        /// <summary>
        /// TEXTBASE Result Namespace shorthand
        /// </summary>
        public static string StrNamespaceRes = "http://www.evdanix.com/webpublisher/schemas/Textbase_result";
        /// <summary>
        /// TEXTBASE Query Namespace shorthand
        /// </summary>
        public static string StrNamespaceQuery = "http://www.evdanix.com/webpublisher/query";
        /// <summary>
        /// TEXTBASE RecordsProcessed Namespace shorthand
        /// </summary>
        public static string StrNamespaceUpdate = "http://www.evdanix.com/webpublisher/records-processed";

        // : CONTROL CHARS TO SHOW STRUCTURE IN EDITORS
        /// <summary>
        /// Separator for multiple entries in an edit field for granular editing
        /// </summary>
        public const string EditViewSeparator = "\r\n";
        /// <summary>
        /// Bullet character for multiple entries in a field for granular editing
        /// </summary>
        public const string EditViewBullet = "*";

        public string TextbaseName;

        public System.Xml.XmlNamespaceManager nsmgr;
        public System.Xml.XmlDocument xmlDoc;
        public System.Xml.XmlElement xRecord;
        public System.Xml.XmlElement xRecordSet;

        /// <summary>
        /// Indicator if we have to save a new record, or update
        /// </summary>
        public bool hasNewRecord;

        // : SIMPLIFY FIELD ACCESS BY APPLICATION STANDARD NAMES
        public string IDField;
        public string NameField;
        public string UserNameField;

        /// <summary>
        /// Accumulator for warnings and errors on add, delete, and update
        /// </summary>
        public DataTable errorLog;

        public enum BatchModActions
        {
            none = 0,
            appendEntry,
            insertEntry,
            deleteEntry,
            substEntry,
            substText
        }

        public enum BatchModEntries
        {
            none = 0,
            first,
            last,
            all,
            matching
        }

        /// <summary>
        /// Index-aligned with BatchModActions and BatchModEntries: slot 0 is "none" and is sent as
        /// an empty string.
        /// </summary>
        private readonly string[] BatchModActionWords = { "", "appendEntry", "insertEntry", "deleteEntry", "substEntry", "substText" };
        private readonly string[] BatchModEntryWords = { "", "first", "last", "all", "matching" };

        #endregion

        #region private fields

        private Textbase_SOAP mySoapProxy;

        /// <summary>
        /// Number of attempts to retry query and delete after exception 
        /// </summary>
        private int maxTries = 5;

        /// <summary>
        /// Number of msec to wait between retries after exception 
        /// </summary>
        private int nWait = 250;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor; defines working document object
        /// </summary>
        public GenieTextbase(string tbName)
        {
            TextbaseName = tbName;
            IDField = Utils.GetTextbaseID(TextbaseName);
            NameField = Utils.GetTextbaseNameField(TextbaseName);
            UserNameField = GenieFieldMaps.Instance.AltName(TextbaseName, NameField);

            // A private name table keeps these prefixes separate from any document's own prefixes.
            // Every XPath in this class uses these four.
            NameTable myNameTable = new NameTable();
            nsmgr = new XmlNamespaceManager(myNameTable);

            // NOTE: IF WE NEED ADDITIONAL NAMESPACES, THEY GO HERE:
            nsmgr.AddNamespace("inmr0", StrNamespace);
            nsmgr.AddNamespace("inmr1", StrNamespaceRes);
            nsmgr.AddNamespace("inm", StrNamespaceQuery);
            nsmgr.AddNamespace("inmRP", StrNamespaceUpdate);

            hasNewRecord = false;

            try
            {
                mySoapProxy = new Textbase_SOAP();
                mySoapProxy.Credentials = Keys.GetCredentials();

                // The working document is created before the error table. If the proxy or
                // credentials fail, both xmlDoc and errorLog stay null.
                ClearDocument();
                errorLog = CreateErrorTable();
            }
            catch (Exception e)
            {
                // errorLog is assigned as the last step of the try, so it is still null whenever
                // this catch runs. The message therefore goes to the current HTTP response, which
                // requires a request context.
                if (errorLog != null)
                    AddItemToErrorLog("", "", e.Message);
                else
                    HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(e.Message));
                Utils.LogErrors(e);
            }
        }

        #endregion

        #region public methods (add, update, delete, query, batch)

        /// <summary>
        /// Create a new record in the working document
        /// </summary>
        public void CreateRecord()
        {
            // Requires ClearDocument to have run so xRecordSet exists. An empty record alone does
            // not set hasNewRecord.
            xRecord = xmlDoc.CreateElement("inmr0:record", StrNamespace);
            xRecordSet.AppendChild(xRecord);
        } // CreateRecord

        /// <summary>
        /// Create a new Record, initializing the ID field with the given value.
        /// </summary>
        /// <param name="idValue"></param>
        public void CreateRecord(string idValue)
        {
            xRecord = xmlDoc.CreateElement("inmr0:record", StrNamespace);
            xRecordSet.AppendChild(xRecord);
            AddElement(IDField, idValue);
        } // CreateRecord

        /// <summary>
        ///  Allows caller to add elements to current working document record
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        public void AddElement(string fieldName, string fieldValue)
        {
            // Requires a current record from CreateRecord. fieldName must be a valid XML local
            // name.
            System.Xml.XmlElement newField = xmlDoc.CreateElement("inmr0:" + fieldName, StrNamespace);
            newField.InnerText = fieldValue;
            xRecord.AppendChild(newField);
            hasNewRecord = true;
        } // AddElement

        /// <summary>
        /// Query textbase, retrieving the specified fields through a WPP request
        /// <para>Retries if the underlying query fails for any reason</para>
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="returnFields"></param>
        /// <param name="sortFields"></param>
        /// <returns></returns>
        public XmlElement QueryX(string queryString, string[] returnFields = null, string[] sortFields = null)
        {
            int numTries = 0;
            Exception caughtException = new Exception("success");
            // At most maxTries calls are made (5 with 250 ms pauses, about 1.25 s of sleeping in
            // the worst case). A pause also follows the last failure. maxTries must be at least 1,
            // or the placeholder "success" exception is what gets thrown.
            while (numTries < maxTries)
            {
                try
                {
                    XmlElement results = mySoapProxy.query(TextbaseName, "", queryString, returnFields, sortFields);
                    return results;
                }
                catch (Exception e)
                {
                    numTries++;
                    caughtException = e;
                    // Each failed attempt is logged with its attempt number, wrapping the
                    // service's exception, before the next retry.
                    Utils.LogErrors(new Exception(string.Format("WPP attempt: {0}", numTries), caughtException));
                    Thread.Sleep(nWait);
                }
            }
            // Only the last attempt's exception reaches the caller. Earlier ones are in the log
            // only.
            throw caughtException;
        } // QueryX

        /// <summary>
        /// Delete records that match query string, without accumulating deleted record IDs
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="returnFields"></param>
        /// <returns></returns>
        public int DeleteX(string queryString, string[] returnFields)
        {
            string strID = "";
            return DeleteX(queryString, returnFields, ref strID);
        }  // DeleteX

        /// <summary>
        /// Delete records that match query string, returning their record IDs
        /// </summary>
        /// <param name="queryString"></param>
        /// <param name="returnFields"></param>
        /// <param name="returnID"></param>
        /// <returns></returns>
        public int DeleteX(string queryString, string[] returnFields, ref string returnID)
        {
            int numSuccess = 0;
            returnID = "";
            string strIDs = "";

            try
            {
                // Service errors are not thrown. They go to errorLog and the log, and the count
                // stays 0.
                XmlElement xResult = mySoapProxy.qdelete(TextbaseName, "", queryString, returnFields);
                numSuccess = LogSoapErrors(xResult, "deleted", ref returnID, ref strIDs);
            }
            catch (Exception e)
            {
                AddItemToErrorLog("", "", e.Message);
                Utils.LogErrors(e);
            }

            // handle counterpart textbases
            if (strIDs != "")
                SyncPresto("DELETE", strIDs);

            return numSuccess;
        } // DeleteX

        /// <summary>
        /// Given an XmlElement return count of records
        /// </summary>
        /// <param name="recordSet"></param>
        /// <returns></returns>
        public int NumRecs(XmlElement recordSet)
        {
            if (recordSet == null)
                return 0;
            // Counts record elements at any depth in the recordset namespace. Null gives 0.
            return recordSet.GetElementsByTagName("record", GenieTextbase.StrNamespace).Count;
        } // NumRecs

        /// <summary>
        /// Designed to allow single-record adds
        /// CALLER MUST initialize the genie textbase, add a record, then call to insert.
        /// </summary>
        public string AddSingle()
        {
            string newID = "";
            Add(ref newID);
            return newID;
        }

        /// <summary>
        /// Add multiple records (of course, only add if there are records in the working doc, 
        ///  and only if we've got the move for it.)
        /// CALLER MUST initialize the genie textbase, add one or more records, then call to insert.
        /// </summary>
        public int Add()
        {
            string newID = "";
            return Add(ref newID);
        } // Add

        /// <summary>
        /// Add multiple records (of course, only add if there are records in the working doc, 
        ///  and only if we've got the move for it.)
        /// CALLER MUST initialize the genie textbase, add one or more records, then call to insert.
        /// </summary>
        /// <param name="newID">Returns ID of the last-added record</param>
        public int Add(ref string newID)
        {
            int numSuccess = 0;
            string[] sFieldList =
                {
                    IDField,
                    UserNameField
                }; // only return the fields we need for identification if problems.

            newID = "";
            string strIDs = "";

            // Without any AddElement or PutEntriesX call since construction, nothing is sent and 0
            // is returned.
            if (hasNewRecord)
            {
                string errorMsg = ResUtil.GetString("ErrorText_RecordAdd") + "<br />";
                try
                {
                    // Only the ID and user name are asked back, enough for LogSoapErrors to
                    // identify failed records.
                    XmlElement xResult = mySoapProxy.insert(TextbaseName, "", xmlDoc, sFieldList);
                    numSuccess = LogSoapErrors(xResult, "added", ref newID, ref strIDs);
                }
                catch (Exception e)
                {
                    Utils.LogErrors(e);
                    // Only the message is carried over, prefixed with a localized HTML line, and
                    // the original exception is in the log only.
                    throw new Exception(errorMsg + e.Message);
                }

                // handle counterpart textbases
                if (strIDs != "")
                    SyncPresto("INSERT", strIDs);
            }
            return numSuccess;
        } // Add

        /// <summary>
        /// Update a record in a textbase (if there are new records to save).
        /// Caller must initialize the genie textbase, add the one record to update, and call Update
        /// </summary>
        /// <returns></returns>
        public int Update()
        {
            string recordID = "";
            return Update(ref recordID);
        } // Update

        /// <summary>
        /// Update a record in a textbase (if there are new records to save).
        /// Caller must initialize the genie textbase, add the one record to update, and call Update
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns></returns>
        public int Update(ref string recordID)
        {
            int numSuccess = 0;
            string[] sFieldList =
                {
                    IDField,
                    UserNameField
                }; // only return the fields we need for identification if problems.
            recordID = "";
            if (hasNewRecord)
            {
                string errorMsg = ResUtil.GetString("ErrorText_RecordSave") + "<br />";
                try
                {
                    // Add/update the record
                    DoUpdate(sFieldList, ref recordID, ref numSuccess);
                }
                catch (Exception e)
                {
                    Utils.LogErrors(e);
                    throw new Exception(errorMsg + e.Message);
                }
            }

            return numSuccess;
        } // Update

        /// <summary>
        /// Low-level method used by textbase classes to update custom textbases when there is no
        /// need to handle field name substitutions
        /// </summary>
        /// <param name="sFieldList"></param>
        /// <param name="recordID"></param>
        /// <param name="numSuccess"></param>
        /// <returns></returns>
        public XmlElement DoUpdate(string[] sFieldList, ref string recordID, ref int numSuccess)
        {
            numSuccess = 0;
            recordID = "";
            XmlElement xResult;
            string strIDs = "";
            try
            {
                // Add/update the record
                xResult = mySoapProxy.update(TextbaseName, "", IDField, xmlDoc, sFieldList);
                numSuccess = LogSoapErrors(xResult, "amended", ref recordID, ref strIDs);
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                // Callers get a plain exception with the service message. The original is in the
                // log only.
                throw new Exception(e.Message);
            }

            // handle counterpart textbases
            if (strIDs != "")
                SyncPresto("UPDATE", strIDs);
            return xResult;
        } // DoUpdate

        /// <summary>
        /// Batch update is about to  be executed
        /// <para>Update is a single transaction, of up to a limit of 1,000 records</para>
        /// </summary>
        /// <param name="sQuery"></param>
        /// <param name="sField"></param>
        /// <param name="sNewEntry"></param>
        /// <param name="sOldEntry"></param>
        /// <param name="modAction"></param>
        /// <param name="modEntries"></param>
        /// <param name="sAttributes"></param>
        /// <returns>int count of successful records updated</returns>
        public int DoBatchModify(string sQuery, string sField, string sNewEntry, string sOldEntry,
            BatchModActions modAction, BatchModEntries modEntries, string sAttributes)
        {
            string strIDs = "";
            return DoBatchModify(sQuery, sField, sNewEntry, sOldEntry, modAction, modEntries, sAttributes, ref strIDs);
        } // DoBatchModify

        /// <summary>
        /// Batch update is about to be executed
        /// <para>Update is a single transaction, of up to a limit of 1,000 records</para>
        /// </summary>
        /// <param name="sQuery"></param>
        /// <param name="sField"></param>
        /// <param name="sNewEntry"></param>
        /// <param name="sOldEntry"></param>
        /// <param name="modAction"></param>
        /// <param name="modEntries"></param>
        /// <param name="sAttributes"></param>
        /// <param name="strIDs"></param>
        /// <returns>int count of successful records updated</returns>
        public int DoBatchModify(string sQuery, string sField, string sNewEntry, string sOldEntry,
            BatchModActions modAction, BatchModEntries modEntries, string sAttributes, ref string strIDs)
        {
            int nSucceeded = 0;
            int nFailed = 0;
            strIDs = "";

            StringBuilder sMod = new StringBuilder();
            sMod.Append("<?xml version=\"1.0\" ?>");
            sMod.Append("<Query SOAPFormat='Y' xmlns=\"http://www.evdanix.com/webpublisher/query\">");
            // The enum value indexes BatchModActionWords, so the enum and array order must stay
            // aligned (substEntry = 4 → "substEntry"). A value outside the enum throws here,
            // outside the try.
            sMod.Append("<AC batchModAction='" + BatchModActionWords[((int)modAction)] + "'");

            if (modEntries != BatchModEntries.none)
                sMod.Append(" batchModEntry='" + BatchModEntryWords[((int)modEntries)] + "'");

            // sAttributes is appended raw inside the AC start tag. It must already be well-formed
            // attribute text such as name='value'.
            if (!string.IsNullOrEmpty(sAttributes))
                sMod.Append(" " + sAttributes);

            sMod.Append(">BATCH_MODIFY</AC>");
            sMod.Append("<TN>" + XmlText(TextbaseName) + "</TN>");
            sMod.Append("<QY>" + XmlText(sQuery) + "</QY>");
            sMod.Append("<FN>" + XmlText(sField) + "</FN>");
            sMod.Append("<KeyFields><KeyField>" + XmlText(IDField) + "</KeyField></KeyFields>");

            // Empty old and new entries are left out entirely, so an empty string cannot be sent
            // as an entry value.
            if (!string.IsNullOrEmpty(sOldEntry))
                sMod.Append("<OE>" + XmlText(sOldEntry) + "</OE>");

            if (!string.IsNullOrEmpty(sNewEntry))
                sMod.Append("<EN>" + XmlText(sNewEntry) + "</EN>");

            sMod.Append("</Query>");

            try
            {
                XmlDocument xResult = Utils.XmlWppRequest(sMod.ToString());

                XmlNode xProcessed = xResult.SelectSingleNode("inmRP:Results/inmRP:RecordsProcessed", nsmgr);
                if (xProcessed != null)
                {
                    var attrib = xProcessed.Attributes["succeeded"].Value;
                    if (!string.IsNullOrEmpty(attrib))
                        nSucceeded = int.Parse(attrib);

                    attrib = xProcessed.Attributes["failed"].Value;
                    if (!string.IsNullOrEmpty(attrib))
                        nFailed = int.Parse(attrib);
                }

                // Errors are collected when anything failed, and also when nothing succeeded, so a
                // query that matched nothing is still reported. Batch delete reports only on
                // failures.
                if (nFailed > 0 || nSucceeded == 0)
                    LogWppErrors(xResult);

                // handle counterpart textbases
                if (nSucceeded > 0)
                {
                    // Only records with result 'modified' contribute IDs. They are pipe-joined,
                    // for example "12|15", the same format the single-record paths pass to
                    // SyncPresto.
                    XmlNodeList xNodeList = xProcessed.SelectNodes("inmRP:RecordProcessed[@result='modified']", nsmgr);
                    foreach (XmlNode xNode in xNodeList)
                    {
                        XmlNode idNode = xNode.SelectSingleNode("inmRP:" + IDField, nsmgr);
                        if (idNode != null)
                        {
                            if (strIDs != "")
                                strIDs += "|";
                            strIDs += idNode.InnerText;
                        }
                    }

                    // Counterpart sync after a batch only happens for catalog, items and loans,
                    // with a case-insensitive name check. It runs through a separately constructed
                    // object for that textbase.
                    if (TextbaseName.ToLower() == "catalog")
                    {
                        CatalogTextbase myTB = new CatalogTextbase();
                        myTB.SyncPresto("UPDATE", strIDs);
                    }
                    else if (TextbaseName.ToLower() == "items")
                    {
                        ItemTextbase myTB = new ItemTextbase();
                        myTB.SyncPresto("UPDATE", strIDs);
                    }
                    else if (TextbaseName.ToLower() == "loans")
                    {
                        LoanTextbase myTB = new LoanTextbase();
                        myTB.SyncPresto("UPDATE", strIDs);
                    }
                }
            }
            catch (Exception e)
            {
                if (errorLog != null)
                    AddItemToErrorLog("", "", e.Message);
                else
                    HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(e.Message));
                Utils.LogErrors(e);
            }

            return nSucceeded;
        } // DoBatchModify

        /// <summary>
        /// Perform batch deletion using QEL find criteria
        /// </summary>
        /// <param name="sQuery"></param>
        /// <returns></returns>
        public int DoBatchDelete(string sQuery, ref string strIDs)
        {
            int nSucceeded = 0;
            int nFailed = 0;
            strIDs = "";

            StringBuilder sMod = new StringBuilder();
            sMod.Append("<?xml version=\"1.0\" ?>");
            sMod.Append("<Query SOAPFormat='Y' xmlns=\"http://www.evdanix.com/webpublisher/query\">");
            sMod.Append("<AC>BATCH_DELETE</AC>");
            sMod.Append("<TN>" + XmlText(TextbaseName) + "</TN>");
            sMod.Append("<QY>" + XmlText(sQuery) + "</QY>");
            // The user name field is requested as a key as well, so LogWppErrors can report a name
            // alongside the ID for records that failed.
            sMod.Append("<KeyFields><KeyField>" + XmlText(IDField) + "</KeyField><KeyField>" + XmlText(UserNameField) + "</KeyField></KeyFields>");
            sMod.Append("</Query>");

            try
            {
                XmlDocument xResult = Utils.XmlWppRequest(sMod.ToString());

                XmlNode xProcessed = xResult.SelectSingleNode("inmRP:Results/inmRP:RecordsProcessed", nsmgr);
                if (xProcessed != null)
                {
                    var attrib = xProcessed.Attributes["succeeded"].Value;
                    if (!string.IsNullOrEmpty(attrib))
                        nSucceeded = int.Parse(attrib);

                    attrib = xProcessed.Attributes["failed"].Value;
                    if (!string.IsNullOrEmpty(attrib))
                        nFailed = int.Parse(attrib);
                }

                if (nFailed > 0)
                    LogWppErrors(xResult);

                // handle counterpart textbases
                if (nSucceeded > 0)
                {
                    XmlNodeList xNodeList = xProcessed.SelectNodes("inmRP:RecordProcessed[@result='deleted']", nsmgr);
                    foreach (XmlNode xNode in xNodeList)
                    {
                        XmlNode idNode = xNode.SelectSingleNode("inmRP:" + IDField, nsmgr);
                        if (idNode != null)
                        {
                            if (strIDs != "")
                                strIDs += "|";
                            strIDs += idNode.InnerText;
                        }
                    }
                    if (TextbaseName.ToLower() == "catalog")
                    {
                        CatalogTextbase myTB = new CatalogTextbase();
                        myTB.SyncPresto("DELETE", strIDs);
                    }
                    else if (TextbaseName.ToLower() == "items")
                    {
                        ItemTextbase myTB = new ItemTextbase();
                        myTB.SyncPresto("DELETE", strIDs);
                    }
                    else if (TextbaseName.ToLower() == "loans")
                    {
                        LoanTextbase myTB = new LoanTextbase();
                        myTB.SyncPresto("DELETE", strIDs);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
                if (errorLog != null)
                    AddItemToErrorLog("", "", e.Message);
                else
                    HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(e.Message));
            }

            return nSucceeded;
        } // DoBatchDelete

        /// <summary>
        /// Search for links in one textbase to selected records in another
        /// </summary>
        /// <param name="arlIDs"></param>
        /// <param name="fieldName"></param>
        /// <param name="sQueryExtra">if provided, include any text here as part of the query</param>
        /// <param name="bKeepFound">if true records that HAVE a link are kept in the arraylist; else deleted</param>
        /// <returns></returns>
        public bool CheckLinks(ArrayList arlIDs, string fieldName, string sQueryExtra, bool bKeepFound)
        {
            string[] sFieldList = new[]
                {
                    fieldName
                };
            // Every entry in arlIDs must be a string. The cast runs outside the try and throws
            // otherwise.
            string[] arlTmp = (string[])arlIDs.ToArray(typeof(string));
            // Join and format together quote each ID. For example, {"A1","B2"} gives "find 'field'
            // = 'A1' / 'B2' extra". An empty list gives "= ''".
            string query = string.Join("' / '", arlTmp);

            try
            {
                string sQuery = string.Format("find '{0}' = '{1}' {2}", fieldName, query, sQueryExtra);
                XmlElement xResult = QueryX(sQuery, sFieldList, null);

                // The list is cleared only after the query returns. If QueryX throws, the caller's
                // list is left as it was and false is returned.
                if (bKeepFound)
                    arlIDs.Clear();

                // bail out if no records
                if (NumRecs(xResult) == 0)
                    return true;

                XmlNodeList links = xResult.SelectNodes("inmr0:record/inmr0:" + fieldName, nsmgr);
                foreach (XmlNode n in links)
                {
                    // Matching uses the returned field text, so IDs must match it exactly,
                    // including case. With bKeepFound the list ends up holding only the linked
                    // IDs, each once.
                    if (bKeepFound && !arlIDs.Contains(n.InnerText))
                        arlIDs.Add(n.InnerText);
                    else if (!bKeepFound && arlIDs.Contains(n.InnerText)) 
                        arlIDs.Remove(n.InnerText);
                }

                return true;
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
            }

            return false;
        } // CheckLinks

        /// <summary>
        /// Search for links in one textbase to selected records in another
        /// </summary>
        /// <param name="arlIDs"></param>
        /// <param name="fieldName"></param>
        /// <param name="sQueryExtra">if provided, include any text here as part of the query</param>
        /// <param name="bKeepFound">if true records that HAVE a link are kept in the arraylist; else deleted</param>
        /// <returns></returns>
        public bool CheckLinks(ArrayList arlIDs, Hashtable barCodes, string fieldName, string sQueryExtra, bool bKeepFound)
        {
            string[] sFieldList = new[]
                {
                    fieldName
                };
            string query = "";
            // Blank keys are skipped. If every key is blank, the query has no value after "=".
            foreach (object o in barCodes.Keys)
            {
                if (o.ToString().Trim() != "")
                {
                    if(query != "")
                        query += " / ";
                    query += "'" + o.ToString() + "'";
                }
            }

            try
            {
                string sQuery = string.Format("find '{0}' = {1} {2}", fieldName, query, sQueryExtra);
                XmlElement xResult = QueryX(sQuery, sFieldList, null);

                if (bKeepFound)
                    arlIDs.Clear();

                // bail out if no records
                if (NumRecs(xResult) == 0)
                    return true;

                XmlNodeList links = xResult.SelectNodes("inmr0:record/inmr0:" + fieldName, nsmgr);
                foreach (XmlNode n in links)
                {
                    // Keys are field values and values are the IDs to keep or drop. A found value
                    // that is not a key maps to null.
                    string id = (string)barCodes[n.InnerText];
                    if (bKeepFound && !arlIDs.Contains(id))
                        arlIDs.Add(id);
                    else if (!bKeepFound && arlIDs.Contains(id))
                        arlIDs.Remove(id);
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.LogErrors(e);
            }

            return false;
        } // CheckLinks

        /// <summary>
        /// Coordinate Textbase changes with the counterpart Presto textbases granular field names
        /// </summary>
        /// <param name="strOp"></param>
        /// <param name="strRecordIDs"></param>
        /// <returns></returns>
        public bool SyncPresto(string strOp, string strRecordIDs)
        {
            string sDestPath = null;
            bool bClearOnDelete = false;

            // CREATE STANDARD RETURN FIELD LIST
            DataTable tbFieldList = new DataTable();
            tbFieldList.Columns.Add(new DataColumn("SourceField"));
            tbFieldList.Columns.Add(new DataColumn("TargetField"));
            tbFieldList.Columns.Add(new DataColumn("ClearOnPresence"));
            tbFieldList.Columns.Add(new DataColumn("ClearOnAbsence"));
            tbFieldList.Columns.Add(new DataColumn("ClearOnDelete"));

            // EXTRACT ANY FIELD NAMES
            XmlNode xSync = GenieAppConfig.Instance.GetSyncPresto(TextbaseName);
            if (xSync == null)
            {
                // Without a SyncPresto config entry, only the catalog textbase syncs, using the
                // PrestoSyncFolder value. Its field table stays empty, so there are no renames or
                // clears and the query asks for no specific return fields.
                if (TextbaseName == CatalogTextbase.TextbaseName)
                {
                    sDestPath = GenieAppConfig.Instance.GetValue("PrestoSyncFolder");
                    if (string.IsNullOrEmpty(sDestPath))
                        return false;
                }
                else
                    return false;
            }
            else
            {
                // Folder is required on a SyncPresto entry. This runs outside the try, so a
                // missing attribute throws to the caller. Source is required likewise on each
                // Field.
                sDestPath = xSync.Attributes["Folder"].Value;
                if (xSync.Attributes["ClearOnDelete"] != null)
                    bClearOnDelete = (xSync.Attributes["ClearOnDelete"].Value.ToLower() == "true");

                XmlNodeList xFields = xSync.SelectNodes("Field");
                // if the appropriate <SyncPresto/Field[@source='{Textbase!field}']> 
                //    element exists, get its attributes
                if (xFields != null && xFields.Count > 0)
                {
                    foreach (XmlNode xField in xFields)
                    {
                        DataRow dr = tbFieldList.NewRow();
                        string tmp = xField.Attributes["Source"].Value;
                        dr["SourceField"] = tmp;
                        // TargetField defaults to the source name, which means "no rename".
                        // BuildTransform skips such rows.
                        dr["TargetField"] = tmp;
                        dr["ClearOnPresence"] = "";
                        dr["ClearOnAbsence"] = "";
                        dr["ClearOnDelete"] = "";

                        if (xField.Attributes["Target"] != null)
                            dr["TargetField"] = xField.Attributes["Target"].Value;
                        if (xField.Attributes["ClearOnPresence"] != null)
                            dr["ClearOnPresence"] = xField.Attributes["ClearOnPresence"].Value;
                        if (xField.Attributes["ClearOnAbsence"] != null)
                            dr["ClearOnAbsence"] = xField.Attributes["ClearOnAbsence"].Value;
                        if (xField.Attributes["ClearOnDelete"] != null)
                            dr["ClearOnDelete"] = xField.Attributes["ClearOnDelete"].Value;

                        tbFieldList.Rows.Add(dr);
                    }
                }
            }

            // BUILD THE GUID FILE NAME
            if (!string.IsNullOrEmpty(sDestPath))
            {
                if (!sDestPath.EndsWith("\\"))
                    sDestPath += "\\";
                // A new GUID name per call means every sync writes a separate file and none is
                // overwritten.
                string sSyncFile = sDestPath + Guid.NewGuid() + ".xml";

                string[] aIDs = strRecordIDs.Split('|');
                try
                {
                    // : STUFF RECORDS INTO WORKING DOC
                    // if request is for Delete, dump guid into working doc without query
                    if (strOp.ToLower() == "delete")
                    {
                        string myKey = IDField;
                        // With ClearOnDelete set, the counterpart is sent an "update" rather than
                        // a delete. The record stays, but every field flagged ClearOnDelete is
                        // written empty. The lowercase "update" is what lands in the operation
                        // attribute.
                        if(bClearOnDelete)
                            strOp = "update";
                        bool bDoneOnce = false;
                        ClearDocument(); // start the delete set from an empty working doc
                        xRecord = null;
                        foreach (string sId in aIDs)
                        {
                            // bDoneOnce is false and xRecord is null only on the first pass, and
                            // from the second pass on bDoneOnce is true, so every ID gets its own
                            // record. For example, "12|15" yields two records, each holding just
                            // the ID field plus any cleared fields.
                            if (bDoneOnce || xRecord == null)
                                CreateRecord();
                            bDoneOnce = true;
                            if (bClearOnDelete)
                            {
                                AddElement(myKey, sId);
                                foreach (DataRow dr in tbFieldList.Rows)
                                {
                                    if (dr["ClearOnDelete"].ToString().ToLower() == "true")
                                    {
                                        // No query runs on delete, so cleared fields are added
                                        // under their TargetField name directly. The stylesheet
                                        // matches source names only and leaves these alone.
                                        AddElement(dr["TargetField"].ToString(), "");
                                    }
                                }
                            }
                            else
                            {
                                AddElement(myKey, sId);
                            }
                        }
                    }
                    else
                    {
                        // for Update, get the records from this textbase,
                        //   including any fields that may be involved with ClearOn pseudo-fields
                        string[] aReturnFields = null;
                        if (tbFieldList.Rows.Count > 0)
                        {
                            // The ClearOnPresence and ClearOnAbsence fields are requested too,
                            // even when they are not mapped, so the tests below can read them from
                            // each record. The list is de-duplicated.
                            ArrayList arlFields = new ArrayList();
                            foreach (DataRow dr in tbFieldList.Rows)
                            {
                                string tmp = dr["SourceField"].ToString();
                                if (!arlFields.Contains(tmp))
                                    arlFields.Add(tmp);
                                tmp = dr["ClearOnPresence"].ToString();
                                if (tmp != "" && !arlFields.Contains(tmp))
                                    arlFields.Add(tmp);
                                tmp = dr["ClearOnAbsence"].ToString();
                                if (tmp != "" && !arlFields.Contains(tmp))
                                    arlFields.Add(tmp);
                            }
                            aReturnFields = new string[arlFields.Count];
                            for (int j = 0; j < arlFields.Count; j++)
                            {
                                aReturnFields[j] = arlFields[j].ToString();
                            }
                        }
                        // The pipe list becomes the query's alternatives. For example, IDField
                        // "ID" with "12|15" gives "find ID = 12 / 15".
                        XmlElement xResult = QueryX("find " + IDField + " = " + strRecordIDs.Replace("|", " / "), aReturnFields, null);
                        XmlNodeList records = xResult.SelectNodes("inmr0:record", nsmgr);
                        
                        // : first clear out my record set.
                        ClearDocument(); // clear the record nodes from the record set element
                        foreach (XmlNode record in records)
                        {
                            // 1.) radically rename all the field names to the counterpart names.
                            foreach (DataRow dr in tbFieldList.Rows)
                            {
                                string sSource = dr["SourceField"].ToString();
                                string sTarget = dr["TargetField"].ToString();

                                bool doRename = (sSource != sTarget);
                                bool doClear = false;
                                string tmp = dr["ClearOnPresence"].ToString();
                                if (tmp != "")
                                {
                                    XmlNode xTmp = record.SelectSingleNode("inmr0:" + tmp, nsmgr);
                                    if (xTmp != null && xTmp.InnerText != "")
                                        doClear = true;
                                }
                                tmp = dr["ClearOnAbsence"].ToString();
                                if (tmp != "")
                                {
                                    XmlNode xTmp = record.SelectSingleNode("inmr0:" + tmp, nsmgr);
                                    if (xTmp != null && xTmp.InnerText == "")
                                        doClear = true;
                                }
                                // ClearOnPresence blanks the source field when the named field has
                                // non-empty text. ClearOnAbsence blanks it when the named field
                                // exists but is empty. A field missing from the record entirely
                                // does not count as absent. Element renaming on disk comes from
                                // the stylesheet built in BuildTransform.
                                if (doClear || doRename)
                                {
                                    XmlNodeList foundNodes = record.SelectNodes("inmr0:" + sSource, nsmgr);
                                    foreach (XmlNode f in foundNodes)
                                    {
                                        if (doClear)
                                            f.InnerText = "";
                                        if (doRename)
                                            f.Name.Replace(sSource, sTarget);
                                    }
                                }
                            }
                            // 2.) now import reset record into my workingdoc
                            XmlNode myImportedNode = xmlDoc.ImportNode(record, true);
                            xmlDoc.DocumentElement.AppendChild(myImportedNode);
                        }

                    }

                    // The root carries the operation as passed by the caller, for example
                    // "INSERT", "UPDATE" or "DELETE". The only exception is "update" for a delete
                    // with ClearOnDelete.
                    XmlAttribute sOp = xmlDoc.CreateAttribute("operation");
                    sOp.Value = strOp;
                    xmlDoc.DocumentElement.SetAttributeNode(sOp);

                    // : BUILD A SIMPLE STYLESHEET BASED ON HTML FIELD LIST
                    bool bHaveChanges = false;
                    XmlDocument xStylesheet = BuildTransform(tbFieldList, ref bHaveChanges);

                    // A stylesheet is applied only when at least one field maps to a different
                    // target name. Otherwise the document is written as is, indented. Both paths
                    // use ISO-8859-1.
                    if (bHaveChanges) // only if we've got xsl
                    {
                        // : USE THE STYLE SHEET TO RENAME ELEMENTS IN MEMORY
                        XslCompiledTransform xFieldSort = new XslCompiledTransform();
                        xFieldSort.Load(xStylesheet);

                        // : WRITE OUT TO DISK
                        StreamWriter sw = new StreamWriter(sSyncFile, false, Encoding.GetEncoding("iso-8859-1"));
                        xFieldSort.Transform(xmlDoc, null, sw);
                        sw.Flush();
                        sw.Close();
                    }
                    else
                    {
                        // : NO TRANSFORMATION - SAVE WITH BASIC SETTINGS
                        XmlWriterSettings mySettings = new XmlWriterSettings();
                        mySettings.Indent = true;
                        mySettings.IndentChars = "    ";
                        mySettings.Encoding = Encoding.GetEncoding("iso-8859-1");
                        XmlWriter sw = XmlWriter.Create(sSyncFile, mySettings);
                        xmlDoc.WriteTo(sw);
                        sw.Close();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Utils.LogErrors(e);
                }
            }
            return false;
        } // SyncPresto

        #endregion

        #region private methods

        /// <summary>
        /// Encode a value for use as element text in a WPP request
        /// </summary>
        private static string XmlText(string value)
        {
            // Null becomes an empty element. Markup characters are escaped so values cannot break
            // the request XML.
            return value == null ? "" : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Build an XmlDocument containing an xsl:stylesheet and transform templates
        /// for the list of source Field == destination Field transforms for this textbase
        /// </summary>
        /// <param name="fieldTable"></param>
        /// <param name="bHaveChanges"></param>
        /// <returns></returns>
        private XmlDocument BuildTransform(DataTable fieldTable, ref bool bHaveChanges)
        {
            XmlDocument xNewStyleSheet = new XmlDocument();
            // Loads FixLinked.xsl relative to the current request, so this needs a live
            // HttpContext. Its root must be an xsl:stylesheet, or xRoot is null.
            xNewStyleSheet.Load(HttpContext.Current.Server.MapPath("FixLinked.xsl"));

            // for building elements with path
            XmlNamespaceManager np = new XmlNamespaceManager(xNewStyleSheet.NameTable);
            np.AddNamespace("xs", "http://www.w3.org/1999/XSL/Transform");
            np.AddNamespace("inmr0", "http://www.evdanix.com/webpublisher/schemas/Textbase_recordset");

            // find the stylesheet root node
            XmlNode xRoot = xNewStyleSheet.SelectSingleNode("xs:stylesheet", np);
            bHaveChanges = false;

            foreach (DataRow dr in fieldTable.Rows)
            {
                string sSource = dr["SourceField"].ToString();
                string sTarget = dr["TargetField"].ToString();

                if (sSource == sTarget)
                    continue; // if no change, skip it

                bHaveChanges = true;

                // transform for the field name match
                XmlElement xField = xNewStyleSheet.CreateElement(
                    "xs:template", "http://www.w3.org/1999/XSL/Transform");
                // The inmr0 prefix in match and name is resolved against the loaded stylesheet's
                // own declarations. The stylesheet therefore has to bind inmr0 to the recordset
                // namespace.
                xField.SetAttribute("match", "inmr0:" + sSource);
                XmlNode xNewField = xRoot.AppendChild(xField);

                // field renamer
                xField = xNewStyleSheet.CreateElement(
                    "xs:element", "http://www.w3.org/1999/XSL/Transform");
                xField.SetAttribute("name", "inmr0:" + sTarget);
                xNewField = xNewField.AppendChild(xField);

                // send the text over to the new name
                xField = xNewStyleSheet.CreateElement(
                    "xs:value-of", "http://www.w3.org/1999/XSL/Transform");
                // value-of "." copies only the text of the matched field into the renamed element.
                // Attributes and child elements of that field are not carried over.
                xField.SetAttribute("select", ".");
                xNewField.AppendChild(xField);
            } // call for each field
            return xNewStyleSheet;
        }

        /// <summary>
        /// Return a node list of all record nodes from the recordset
        /// </summary>
        /// <param name="recordSet"></param>
        /// <returns></returns>
        public XmlNodeList RecordNodes(XmlElement recordSet)
        {
            // Null gives null here, unlike NumRecs, which gives 0.
            if (recordSet == null)
                return null;
            return recordSet.GetElementsByTagName("record", GenieTextbase.StrNamespace);
        } // RecordNodes

        /// <summary>
        /// Create a System.Data.DataTable to hold the outcomes of soap die-up operations (add/update/delete)
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateErrorTable()
        {
            DataTable tmpTable = new DataTable();
            tmpTable.Columns.Add(new DataColumn("ID"));
            tmpTable.Columns.Add(new DataColumn("Name"));
            tmpTable.Columns.Add(new DataColumn("Error"));
            return tmpTable;
        }

        /// <summary>
        /// Summarize and log errors generated by SOAP ADU (Add/Delete/Update) requests
        /// </summary>
        /// <param name="xResult"></param>
        /// <param name="sSuccess"></param>
        /// <param name="strID"></param>
        /// <returns></returns>
        public int LogSoapErrors(XmlElement xResult, string sSuccess, ref string strID, ref string strIDs)
        {
            // get the results summary for # successfully completed records
            var r = xResult.SelectSingleNode("inmr1:summary/inmr1:succeeded", nsmgr);
            string r2 = r.InnerText;
            // The returned count comes from the summary's succeeded value, not from counting
            // records below. The summary node must be present or this throws.
            int numSuccess = Int32.Parse(r2);

            strID = ""; // single ID is only valid if ONLY one record added
            strIDs = ""; // build a pipe-delimited list of all record ids added

            // look at each result set
            var xNodeList = xResult.SelectNodes("inmr1:record", nsmgr);
            for (int i = 0; i < xNodeList.Count; i++)
            {
                var xResultRec = xNodeList[i];
                var xResultType = xResultRec.SelectSingleNode("inmr1:__result", nsmgr);
                var xID = xResultRec.SelectSingleNode("inmr1:" + IDField, nsmgr);
                var xName = xResultRec.SelectSingleNode("inmr1:" + UserNameField, nsmgr);
                // Each result record must have a __result child. Any result other than sSuccess
                // ("added", "amended" or "deleted") is logged as an error.
                if (xResultType.InnerText == sSuccess)
                {
                    if (xID != null && xID.InnerText != "")
                    {
                        // Overwritten on each success, so strID ends as the last successfully
                        // processed ID.
                        strID = xID.InnerText;
                        if (strIDs != "")
                            strIDs += "|";
                        strIDs += strID;
                    }
                }
                else
                {
                    var xErrorText = xResultRec.SelectSingleNode("inmr1:__errorText", nsmgr);
                    string paramID = "";
                    string paramName = "";
                    string paramError = "";
                    if (xID != null && xID.InnerText != "")
                        paramID = xID.InnerText;
                    if (xName != null && xName.InnerText != "")
                        paramName = xName.InnerText;
                    if (xErrorText != null && xErrorText.InnerText != "")
                        paramError = xErrorText.InnerText;
                    AddItemToErrorLog(paramID, paramName, paramError);
                }
            }
            return numSuccess;
        }

        /// <summary>
        /// Summarize and log errors generated by WPP requests
        /// </summary>
        /// <param name="xResult"></param>
        /// <returns></returns>
        public int LogWppErrors(XmlDocument xResult)
        {
            int numFailed = 0;

            XmlNode xError = xResult.SelectSingleNode("inmRP:Results/inmRP:Error", nsmgr);
            if (xError != null)
            {
                AddItemToErrorLog("", "", xError.InnerText);
                numFailed++;
            }

            XmlNodeList xNodeList = xResult.SelectNodes("inmRP:Results/inmRP:RecordsProcessed/inmRP:RecordProcessed", nsmgr);
            if (xNodeList == null)
                return numFailed;

            foreach (XmlNode xNodeRec in xNodeList)
            {
                string xResultType = xNodeRec.Attributes["result"].Value;
                if(xResultType != "modified" && xResultType != "deleted" && xResultType != "added")
                {
                    xError = xNodeRec.SelectSingleNode("inmRP:Error", nsmgr);
                    if (xError != null)
                        xResultType = xError.InnerText;
                    XmlNode xID = xNodeRec.SelectSingleNode("inmRP:" + IDField, nsmgr);
                    XmlNode xName = xNodeRec.SelectSingleNode("inmRP:" + UserNameField, nsmgr);
                    string paramID = "";
                    string paramName = "";
                    if (xID != null)
                        paramID = xID.InnerText;
                    if (xName != null)
                        paramName = xName.InnerText;
                    AddItemToErrorLog(paramID, paramName, xResultType);
                }
            }
            // The count includes every RecordProcessed node, successful ones too, plus one for a
            // top-level Error. For example, one Error and three records (two modified, one failed)
            // returns 4.
            return numFailed + xNodeList.Count;
        }

        #endregion

        #region error logging (public)

        /// <summary>
        /// Log errors during record processing
        /// </summary>
        /// <param name="IDValue"></param>
        /// <param name="NameValue"></param>
        /// <param name="message"></param>
        public void AddItemToErrorLog(string IDValue, string NameValue, string message)
        {
            // With no table, as after a failed constructor, entries are dropped silently.
            if (errorLog == null) 
                return;
            DataRow dr = errorLog.NewRow();
            dr["ID"] = IDValue;
            dr["Name"] = NameValue;
            dr["Error"] = message;
            errorLog.Rows.Add(dr);
        }

        /// <summary>
        /// Accumulate (as HTML) and return accumulated list of error messages
        /// </summary>
        /// <param name="startMessage"></param>
        /// <param name="bIncludeName"></param>
        /// <returns></returns>
        public string GetErrors(string startMessage, bool bIncludeName)
        {
            if (errorLog == null) return "";
            if (errorLog.Rows.Count == 0) return "";
            // Empty when there is nothing to report, even if startMessage is set. Otherwise each
            // entry follows a "<br />".
            string errorMsg = startMessage;
            for (int i = 0; i < errorLog.Rows.Count; i++)
            {
                DataRow dr = errorLog.Rows[i];
                if (bIncludeName && dr["Name"].ToString() != "")
                    errorMsg += "<br />" + dr["Name"] + ": " + dr["Error"];
                else
                    errorMsg += "<br />" + dr["Error"];
            }
            return errorMsg;
        }

        /// <summary>
        /// Shorthand to get errors without name text
        /// </summary>
        /// <param name="startMessage"></param>
        /// <returns></returns>
        public string GetErrors(string startMessage)
        {
            return GetErrors(startMessage, false);
        }

        #endregion

        #region utility

        public string AltLabel(string appFieldName, string defaultLabel)
        {
            return Global.AppConfig.AltLabel(TextbaseName, appFieldName, defaultLabel);
        } // AltLabel

        // Utility: Add granular fields. Rationale: Genie uses granular field keys not in WebPublisher.
        public void PutEntriesX(string AppFieldName, string FieldValue)
        {
            Utils.PutEntriesX(TextbaseName, GenieTextbase.StrNamespace, xmlDoc, xRecord, AppFieldName, FieldValue);
            // Marks the document as dirty so Add and Update will send it.
            hasNewRecord = true;
        }

        /// <summary>
        /// Given a List from a standardized inputter for editing "list of approved or recommended values", 
        ///        split string, and rebuild with markup.
        /// </summary>
        /// <param name="appFieldName"></param>
        /// <param name="record"></param>
        /// <returns></returns>
        public string GetEntriesX(string appFieldName, XmlElement record)
        {
            return Utils.GetEntriesX(TextbaseName, GenieTextbase.StrNamespace, record, appFieldName, GenieTextbase.EditViewSeparator, GenieTextbase.EditViewBullet);
        } // GetEntries

        public string GetEntriesStringX(string appFieldName, XmlElement record, string separator)
        {
            return Utils.GetEntriesStringX(TextbaseName, GenieTextbase.StrNamespace, record, appFieldName, separator, false);
        } // GetEntries

        public string GetEntriesStringX(string appFieldName, XmlElement record)
        {
            return GetEntriesStringX(appFieldName, record, "; ");
        } // GetEntries

        /// <param name="appFieldName">standard field name</param>
        /// <param name="record">current record</param>
        /// <param name="firstOnly">return value from first entry only</param>
        /// <returns></returns>
        public string GetEntriesStringX(string appFieldName, XmlElement record, bool firstOnly)
        {
            return Utils.GetEntriesStringX(TextbaseName, GenieTextbase.StrNamespace, record, appFieldName, "; ", firstOnly);
        } 



        /// <summary>
        /// Return the error table this textbase object class instance contains.
        /// </summary>
        public DataTable ErrorTable
        {
            get { return errorLog; }
        }

        /// <summary>
        /// Public access to initialized XML namespace manager
        /// for this textbase instance
        /// </summary>
        public XmlNamespaceManager NamespaceManager
        {
            get { return nsmgr; }
        }

        /// <summary>
        /// Clear out any existing document and create a new one for the textbase instance.
        /// Each XML document contains a single recordset to hold 1..n updateable records
        /// </summary>
        public void ClearDocument()
        {
            // Create the update document
            xmlDoc = new XmlDocument();
            // Every record created afterwards is appended under this single recordset root.
            xRecordSet = xmlDoc.CreateElement("inmr0:Textbase_recordset", GenieTextbase.StrNamespace);
            xmlDoc.AppendChild(xRecordSet);
        }

        /// <summary>
        /// Retrieve the ID associated with a Name text entry.
        /// If this contains "*" wildcards, it will treat them as wildcards and AND the string components together.
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public string GetIDByName(string Name)
        {
            string[] sFieldList = new[]
        {
            UserNameField,
            IDField
        };

            // Quotes become spaces and each "*" starts a new alternative. For example,
            // "Smith*John" becomes find 'Name' = 'Smith' / = 'John'. Name must not be null.
            XmlElement names = QueryX("find '" + UserNameField + "' = '" +
                Name.Trim().Replace("'", " ").Replace("*", "' / = '") + "'", sFieldList, null);
            return GetEntriesX(IDField, names);

        } // GetIDByName

        /// <summary>
        /// Retrieve a Name text entry associated with an ID.
        /// </summary>
        /// <param name="IDvalue"></param>
        /// <returns></returns>
        public string GetNameByID(string IDvalue)
        {
            // Create vectors for fields for query and for sort
            string[] sFieldList =
            {
                UserNameField, IDField
            };

            // Search for a matching record and sort results
            XmlElement names = QueryX("find " + IDField + " = '" + (IDvalue ?? "").Replace("'", " ") + "'", sFieldList, null);
            return GetEntriesX(UserNameField, names);
        } // GetNameByID

        #endregion
    }  // class
} // ns
