using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Xml;

using Evdanix.Genie.Components;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Sends the site's e-mail: single messages from the e-mail pages, the e-mail reports (one
    /// message per record or per recipient) and the Statistics e-mails, and marks the records that
    /// were mailed as the report's ActionInfo says.
    /// </summary>
    public class EmailUtil
    {
        private static readonly Regex AddressPattern = new Regex(@"^[\w.!#$%&'*+/=?^`{|}~-]+@[\w-]+(\.[\w-]+)+$");
        private static readonly Regex HtmlPattern = new Regex(@"<\s*[a-zA-Z!/]");

        /// <summary>
        /// One message to send: its recipients, the records it covers ("|"-separated), its
        /// attachments and, for Statistics, its body rows.
        /// </summary>
        private class EmailJob
        {
            public string To;
            public string Name;
            public string IDs = "";
            public ArrayList Files = new ArrayList();
            public StringBuilder Body = new StringBuilder();
        }

        #region sending

        /// <summary>
        /// True when the text holds one or more addresses, separated by ";" or ",", that all look
        /// like e-mail addresses. An empty text is not valid.
        /// </summary>
        public static bool ValidateEmailAddress(string addresses)
        {
            string[] list = SplitAddresses(addresses);
            if (list.Length == 0)
                return false;
            foreach (string address in list)
            {
                if (!AddressPattern.IsMatch(address))
                    return false;
            }
            return true;
        }

        public static string SendEmail(string to, string from, string toName, string subject, string body, ArrayList attachments)
        {
            return SendEmail(to, from, toName, subject, body, attachments, "", "");
        }

        /// <summary>
        /// Sends one message and returns "" on success, else the error text. to, cc and bcc may
        /// hold several addresses separated by ";" or ","; toName is the display name of a single
        /// recipient (ignored when it is the address itself). attachments holds file paths. A body
        /// containing tags is sent as HTML.
        /// </summary>
        public static string SendEmail(string to, string from, string toName, string subject, string body,
            ArrayList attachments, string cc, string bcc)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    message.From = new MailAddress(from.Trim());
                    string[] toList = SplitAddresses(to);
                    if (toList.Length == 1 && !string.IsNullOrEmpty(toName) && toName.Trim() != toList[0])
                        message.To.Add(new MailAddress(toList[0], toName.Trim()));
                    else
                        AddAddresses(message.To, toList);
                    AddAddresses(message.CC, SplitAddresses(cc));
                    AddAddresses(message.Bcc, SplitAddresses(bcc));
                    message.Subject = (subject ?? "").Replace("\r", " ").Replace("\n", " ");
                    message.SubjectEncoding = Encoding.UTF8;
                    message.Body = body ?? "";
                    message.BodyEncoding = Encoding.UTF8;
                    message.IsBodyHtml = HtmlPattern.IsMatch(message.Body);
                    if (attachments != null)
                    {
                        foreach (string file in attachments)
                            message.Attachments.Add(new Attachment(file));
                    }
                    using (SmtpClient client = CreateClient())
                    {
                        client.Send(message);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                return Utils.GetInnerMsg(ex);
            }
        }

        /// <summary>
        /// The client takes system.net/mailSettings of web.config (delivery method, pickup folder,
        /// host, port, credentials). For network delivery the MailServer of Genie.config, edited on
        /// the Configure page, replaces the host, with MailUser and MailPassword as credentials when
        /// MailServerAuthenticate is "y".
        /// </summary>
        private static SmtpClient CreateClient()
        {
            SmtpClient client = new SmtpClient();
            // Mono's SmtpClient reads the host but not the delivery method from the section.
            SmtpSection section = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            if (section != null && section.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = section.SpecifiedPickupDirectory.PickupDirectoryLocation;
            }
            if (client.DeliveryMethod == SmtpDeliveryMethod.Network)
            {
                string server = GenieAppConfig.Instance.GetValue("MailServer").Trim();
                if (server != "")
                    client.Host = server;
                if (GenieAppConfig.Instance.GetValue("MailServerAuthenticate") == "y")
                {
                    client.Credentials = new NetworkCredential(GenieAppConfig.Instance.GetValue("MailUser"),
                        GenieAppConfig.Instance.GetValue("MailPassword"));
                }
            }
            return client;
        }

        private static string[] SplitAddresses(string addresses)
        {
            ArrayList list = new ArrayList();
            if (addresses != null)
            {
                foreach (string address in addresses.Split(';', ','))
                {
                    if (address.Trim() != "")
                        list.Add(address.Trim());
                }
            }
            return (string[])list.ToArray(typeof(string));
        }

        private static void AddAddresses(MailAddressCollection collection, string[] addresses)
        {
            foreach (string address in addresses)
                collection.Add(new MailAddress(address));
        }

        #endregion

        #region e-mail reports

        /// <summary>
        /// Sends the e-mail report reportName for the records recordIDs ("|"-separated). Its
        /// EmailInfo gives the recipients (ToAddress and/or ToField, a field or Secondary.Link such
        /// as BorrEmail.LoanBorrID), ToName, From (default LibraryEmail), Subject, CC, BCC,
        /// AttachField (document file names), FontName and FontSize. With Type="recipient" each
        /// recipient gets one message with all of its records; otherwise each record gets its own.
        /// The body is the report as batch_print renders it. Returns the log (ID, Name, Error; the
        /// Error is "" for a message sent); count receives the number of messages sent.
        /// </summary>
        public static DataTable ProcessEmail(Page page, string recordIDs, string textbaseName, string reportName, ref int count)
        {
            DataTable log = CreateLogTable();
            count = 0;
            if (string.IsNullOrEmpty(recordIDs))
                return log;
            ReportOtherInfo info = new ReportOtherInfo(reportName, ReportOtherInfo.InfoType.Email);
            if (info.EmailToAddress == "" && info.EmailToField == "")
            {
                AddLogRow(log, "", "", ResUtil.GetString("ConfigError_EmailInfoMissing", reportName, ReportsConfig.Instance.ReportsConfigFile));
                return log;
            }
            string from = (info.EmailFrom != "") ? info.EmailFrom : GenieAppConfig.Instance.GetValue("LibraryEmail");
            bool perRecipient = info.ActionType.ToLower() == "recipient";

            GenieTextbase tb = new GenieTextbase(textbaseName);
            ArrayList jobs = new ArrayList();
            Hashtable jobByKey = new Hashtable();
            try
            {
                foreach (XmlElement rec in tb.RecordNodes(tb.QueryX(FindIDs(textbaseName, recordIDs))))
                {
                    string id = tb.GetEntriesStringX(tb.IDField, rec, true);
                    string recName = RecordName(tb, rec, id);
                    string address = (info.EmailToAddress + ";" + GetFieldValue(tb, rec, info.EmailToField)).Trim(';', ' ');
                    if (!CheckAddress(log, id, recName, address))
                        continue;
                    string key = perRecipient ? address.ToLower() : id;
                    EmailJob job = (EmailJob)jobByKey[key];
                    if (job == null)
                    {
                        job = new EmailJob();
                        job.To = address;
                        job.Name = GetFieldValue(tb, rec, info.EmailToName);
                        jobByKey[key] = job;
                        jobs.Add(job);
                    }
                    job.IDs += (job.IDs == "" ? "" : "|") + id;
                    AddDocuments(job.Files, GetFieldValue(tb, rec, info.EmailAttachField));
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                AddLogRow(log, "", "", ex.Message);
            }

            foreach (EmailJob job in jobs)
            {
                string error;
                try
                {
                    string body = RenderReport(page, textbaseName, reportName, job.IDs);
                    if (info.EmailFontName != "" || info.EmailFontSize > 0)
                    {
                        body = "<div style=\"" + (info.EmailFontName != "" ? "font-family: " + info.EmailFontName + ";" : "")
                            + (info.EmailFontSize > 0 ? " font-size: " + info.EmailFontSize + "pt;" : "") + "\">" + body + "</div>";
                    }
                    error = SendEmail(job.To, from, job.Name, info.EmailSubject, body, job.Files, info.EmailCC, info.EmailBCC);
                }
                catch (Exception ex)
                {
                    Utils.LogErrors(ex);
                    error = ex.Message;
                }
                if (error == "")
                    count++;
                AddLogRow(log, job.IDs, (job.Name != "") ? job.Name : job.To, error);
            }
            return log;
        }

        /// <summary>
        /// Queries the records and renders them with the report through BatchPrintControl, the
        /// same way batch_print does, and returns the HTML.
        /// </summary>
        private static string RenderReport(Page page, string textbaseName, string reportName, string recordIDs)
        {
            string queryString = "&AC=QBE_QUERY&QY=" + HttpUtility.UrlEncode(FindIDs(textbaseName, recordIDs)) + "&TN=" + textbaseName;
            string form = ReportsConfig.Instance.GetReportAttribute(reportName, "Form");
            XmlDocument doc;
            if (form != "")
            {
                doc = Utils.WppRequest(queryString + "&RF=" + HttpUtility.UrlEncode(form));
            }
            else
            {
                doc = Utils.XmlWppRequest(Utils.BuildXmlQueryInput(textbaseName, queryString,
                    Utils.CollectSummaryReportKeyFields(textbaseName, reportName),
                    Utils.CollectSummaryReportSortFields(textbaseName, reportName)));
            }
            Utils.ApplyFunctions(doc, textbaseName, reportName, null);
            DataTable calculationTable = Utils.AdjustGroupByData(doc, textbaseName, reportName);

            BatchPrintControl control = (BatchPrintControl)page.LoadControl("~/UserControls/BatchPrintControl.ascx");
            control.SetupReportData(textbaseName, reportName, doc, calculationTable);
            control.CreateDataGridControl();
            control.DataBind();
            StringWriter writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }

        /// <summary>
        /// Adds the files named in a field (DocumentFolder, as for TreatAs="filelink") that exist.
        /// </summary>
        private static void AddDocuments(ArrayList files, string fieldValue)
        {
            string folder = GenieAppConfig.Instance.GetValue("DocumentFolder");
            if (fieldValue == "" || folder == "")
                return;
            foreach (string name in fieldValue.Split(';'))
            {
                if (name.Trim() == "")
                    continue;
                string path = Path.IsPathRooted(folder) ? Path.Combine(folder, name.Trim())
                    : HttpContext.Current.Server.MapPath("~/" + folder + "/" + name.Trim());
                if (File.Exists(path) && !files.Contains(path))
                    files.Add(path);
            }
        }

        #endregion

        #region Statistics e-mail

        /// <summary>
        /// Sends the e-mail of a Statistics entry. The records found by query (sorted by sortBy,
        /// "f|g") are listed with the fields of fieldList ("f|g"): as a table under the column
        /// headers of headerList when it is given, else as "label: value" lines with the labels of
        /// labelList (default: the field captions). recipient, the text of the Email element, is
        /// an address or a field / Secondary.Link of the records; each distinct address gets one
        /// message. For type "routeserials" each serial goes to the borrowers on its route list,
        /// and treatAs "attach" or "link" adds its ToC image. Returns ("Error", message) when
        /// nothing was sent, else ("Success", status).
        /// </summary>
        public static ParamPair ProcessEmailRequest(string textbaseName, string query, string type, string subject,
            string fieldList, string sortBy, string recipient, string labelList, string headerList, string treatAs, string statLabel)
        {
            string from = GenieAppConfig.Instance.GetValue("LibraryEmail");
            bool route = type.ToLower() == "routeserials";
            string[] fields = SplitList(fieldList);
            string[] labels = SplitList(labelList);
            string[] headers = SplitList(headerList);
            DataTable log = CreateLogTable();
            ArrayList jobs = new ArrayList();
            Hashtable jobByKey = new Hashtable();

            GenieTextbase tb = new GenieTextbase(textbaseName);
            try
            {
                string[] sortFields = SplitList(sortBy);
                for (int i = 0; i < sortFields.Length; i++)
                    sortFields[i] = GenieFieldMaps.Instance.AltName(textbaseName, sortFields[i]);
                foreach (XmlElement rec in tb.RecordNodes(tb.QueryX(query, null, sortFields.Length > 0 ? sortFields : null)))
                {
                    string id = tb.GetEntriesStringX(tb.IDField, rec, true);
                    string recName = RecordName(tb, rec, id);
                    string address = route ? GetRouteAddresses(tb, rec)
                        : (recipient.IndexOf('@') >= 0 ? recipient : GetFieldValue(tb, rec, recipient));
                    if (!CheckAddress(log, id, recName, address))
                        continue;
                    EmailJob job = (EmailJob)jobByKey[address.ToLower()];
                    if (job == null)
                    {
                        job = new EmailJob();
                        job.To = address;
                        jobByKey[address.ToLower()] = job;
                        jobs.Add(job);
                    }
                    job.IDs += (job.IDs == "" ? "" : "|") + id;
                    string extra = route ? GetToCImage(tb, rec, treatAs, job.Files) : "";
                    job.Body.Append(FormatRecord(tb, rec, fields, labels, headers.Length > 0, extra));
                }
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                return new ParamPair("Error", ex.Message);
            }

            int count = 0;
            foreach (EmailJob job in jobs)
            {
                StringBuilder body = new StringBuilder("<html><body>");
                body.Append("<h3>" + HttpUtility.HtmlEncode(statLabel) + "</h3>");
                if (headers.Length > 0)
                {
                    body.Append("<table border=\"1\" cellpadding=\"3\" cellspacing=\"0\"><tr>");
                    foreach (string header in headers)
                        body.Append("<th align=\"left\">" + HttpUtility.HtmlEncode(header) + "</th>");
                    body.Append("</tr>" + job.Body + "</table>");
                }
                else
                {
                    body.Append(job.Body);
                }
                body.Append("</body></html>");
                string error = SendEmail(job.To, from, job.To, (subject != "") ? subject : statLabel, body.ToString(), job.Files);
                if (error == "")
                    count++;
                else
                    AddLogRow(log, job.IDs, job.To, error);
            }

            string errors = GetLogErrors(log, "<br />", true);
            if (count == 0 && errors != "")
                return new ParamPair("Error", errors);
            return new ParamPair("Success", ResUtil.GetString("StatusText_EmailsSent", count) + (errors != "" ? "<br />" + errors : ""));
        }

        /// <summary>
        /// One record of a Statistics e-mail: a table row, or "label: value" lines. extra (the ToC
        /// link) follows the last value.
        /// </summary>
        private static string FormatRecord(GenieTextbase tb, XmlElement rec, string[] fields, string[] labels, bool asTable, string extra)
        {
            StringBuilder sb = new StringBuilder(asTable ? "<tr>" : "<p>");
            for (int i = 0; i < fields.Length; i++)
            {
                string value = HttpUtility.HtmlEncode(GetFieldValue(tb, rec, fields[i]));
                if (i == fields.Length - 1)
                    value += extra;
                if (asTable)
                {
                    sb.Append("<td valign=\"top\">" + value + "</td>");
                }
                else
                {
                    string label = (i < labels.Length) ? labels[i] : GenieFieldMaps.Instance.AltLabel(tb.TextbaseName, fields[i], fields[i]);
                    sb.Append("<b>" + HttpUtility.HtmlEncode(label) + ":</b> " + value + "<br />");
                }
            }
            sb.Append(asTable ? "</tr>" : "</p>");
            return sb.ToString();
        }

        /// <summary>
        /// E-mail addresses of the borrowers named in the serial's route list, as route_email finds
        /// them.
        /// </summary>
        private static string GetRouteAddresses(GenieTextbase tb, XmlElement rec)
        {
            StringBuilder find = new StringBuilder();
            foreach (string name in tb.GetEntriesStringX("SerRouteList", rec).Split(';'))
            {
                if (name.Trim() == "")
                    continue;
                find.Append(find.Length == 0 ? "find '" + GenieFieldMaps.Instance.AltName(BorrowerTextbase.TextbaseName, "BorrName") + "' = " : " / = ");
                find.Append("'" + name.Trim().Replace("'", " ") + "'");
            }
            if (find.Length == 0)
                return "";
            BorrowerTextbase borrowers = new BorrowerTextbase();
            XmlElement found = borrowers.QueryX(find.ToString(), null, null);
            return (borrowers.NumRecs(found) > 0) ? borrowers.GetEntriesStringX("BorrEmail", found) : "";
        }

        /// <summary>
        /// The serial's ToC image: with treatAs "attach" it is added to files, with "link" a link
        /// to it is returned.
        /// </summary>
        private static string GetToCImage(GenieTextbase tb, XmlElement rec, string treatAs, ArrayList files)
        {
            string tocID = tb.GetEntriesStringX("SerToCID", rec, true);
            string mode = treatAs.ToLower();
            if (tocID == "" || (mode != "attach" && mode != "link"))
                return "";
            string image = new TocTextbase().GetNameByID(tocID);
            string folder = GenieAppConfig.Instance.GetValue("ToCImageFolder");
            if (image == "" || folder == "")
                return "";
            string path = HttpContext.Current.Server.MapPath("~/" + folder + "/" + image);
            if (!File.Exists(path))
                return "";
            if (mode == "attach")
            {
                if (!files.Contains(path))
                    files.Add(path);
                return "";
            }
            string url = GenieAppConfig.Instance.GetWebApplicationHostUrl() + HttpContext.Current.Request.ApplicationPath.TrimEnd('/')
                + "/" + folder + "/" + image;
            return " <a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + ResUtil.GetString("LinkText_ViewToC") + "</a>";
        }

        private static string[] SplitList(string list)
        {
            ArrayList items = new ArrayList();
            if (list != null)
            {
                foreach (string item in list.Split('|'))
                {
                    if (item.Trim() != "")
                        items.Add(item.Trim());
                }
            }
            return (string[])items.ToArray(typeof(string));
        }

        #endregion

        #region record status update

        /// <summary>
        /// Marks the records that ProcessEmail mailed without error, with the report's ActionInfo.
        /// </summary>
        public static string DoRecordStatusUpdate(string textbaseName, string reportName, DataTable log)
        {
            // The e-mail reports use their first ActionInfo, whatever trigger an earlier
            // route-list action left in the session.
            HttpContext.Current.Session["ActionTrigger"] = null;
            return DoRecordStatusUpdate(textbaseName, reportName, null, null, null, log);
        }

        /// <summary>
        /// Applies the report's ActionInfo (the one whose Trigger matches Session["ActionTrigger"])
        /// to the records recordIDs ("|"-separated), or, when log is given, to the records it shows
        /// as sent. ActionInfo: Field (app field), UpdateAction (appendEntry, insertEntry,
        /// deleteEntry, substEntry or substText; default substEntry), Entry (first, last, all or
        /// matching; default all), Text and OldText, in which the token field (e.g. "[BorrName]")
        /// is replaced by value; Type="date" with no Text writes today's date. The change goes
        /// through GenieTextbase.DoBatchModify; the result is the batch-modify status text, or ""
        /// when there is nothing to do.
        /// </summary>
        public static string DoRecordStatusUpdate(string textbaseName, string reportName, string field, string value,
            string recordIDs, DataTable log)
        {
            ReportOtherInfo action = new ReportOtherInfo(reportName, ReportOtherInfo.InfoType.Action);
            if (action.ActionField == "")
                return "";
            if (log != null)
            {
                recordIDs = "";
                foreach (DataRow dr in log.Rows)
                {
                    if (dr["Error"].ToString() == "" && dr["ID"].ToString() != "")
                        recordIDs += (recordIDs == "" ? "" : "|") + dr["ID"];
                }
            }
            if (string.IsNullOrEmpty(recordIDs))
                return "";

            string newEntry = action.ActionText;
            string oldEntry = action.ActionOldText;
            if (!string.IsNullOrEmpty(field))
            {
                newEntry = newEntry.Replace(field, value ?? "");
                oldEntry = oldEntry.Replace(field, value ?? "");
            }
            if (newEntry == "" && action.ActionType.ToLower() == "date")
                newEntry = GenieAppConfig.Instance.GetToday();

            GenieTextbase.BatchModActions modAct;
            if (!Enum.TryParse(action.ActionUpdate, true, out modAct) || modAct == GenieTextbase.BatchModActions.none)
                modAct = GenieTextbase.BatchModActions.substEntry;
            GenieTextbase.BatchModEntries modEnt;
            if (!Enum.TryParse(action.ActionEntry, true, out modEnt) || modEnt == GenieTextbase.BatchModEntries.none)
                modEnt = GenieTextbase.BatchModEntries.all;
            // As on the batch-modify panel: "all" means the front for insert and the end for append.
            if (modEnt == GenieTextbase.BatchModEntries.all && modAct == GenieTextbase.BatchModActions.insertEntry)
                modEnt = GenieTextbase.BatchModEntries.first;
            else if (modEnt == GenieTextbase.BatchModEntries.all && modAct == GenieTextbase.BatchModActions.appendEntry)
                modEnt = GenieTextbase.BatchModEntries.last;

            string attributes = "";
            string validation = GenieAppConfig.Instance.GetBatchModifyAttribute(textbaseName, "Validation");
            if (!string.IsNullOrEmpty(validation))
                attributes = " validation='" + validation + "'";

            int numRecs = recordIDs.Split('|').Length;
            GenieTextbase tb = new GenieTextbase(textbaseName);
            int numUpdated = tb.DoBatchModify(FindIDs(textbaseName, recordIDs), GenieFieldMaps.Instance.AltName(textbaseName, action.ActionField),
                newEntry, oldEntry, modAct, modEnt, attributes);
            string label = GenieFieldMaps.Instance.AltLabel(textbaseName, action.ActionField, action.ActionField);
            string result = ResUtil.GetString("StatusText_FieldUpdated", label, numUpdated.ToString(), numRecs.ToString());
            if (numUpdated < numRecs)
                result += tb.GetErrors(" ", true);
            return result;
        }

        #endregion

        #region log

        /// <summary>
        /// Joins the errors of a ProcessEmail log with separator, each preceded by its Name when
        /// includeName is set.
        /// </summary>
        public static string GetLogErrors(DataTable log, string separator, bool includeName)
        {
            if (log == null)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (DataRow dr in log.Rows)
            {
                string error = dr["Error"].ToString();
                if (error == "")
                    continue;
                if (sb.Length > 0)
                    sb.Append(separator);
                if (includeName && dr["Name"].ToString() != "")
                    sb.Append(dr["Name"] + ": ");
                sb.Append(error);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same columns as the GenieTextbase error log.
        /// </summary>
        private static DataTable CreateLogTable()
        {
            DataTable log = new DataTable();
            log.Columns.Add(new DataColumn("ID"));
            log.Columns.Add(new DataColumn("Name"));
            log.Columns.Add(new DataColumn("Error"));
            return log;
        }

        private static void AddLogRow(DataTable log, string id, string name, string error)
        {
            DataRow dr = log.NewRow();
            dr["ID"] = id;
            dr["Name"] = name;
            dr["Error"] = error;
            log.Rows.Add(dr);
        }

        /// <summary>
        /// Logs a missing or invalid address for the record and returns false; true when the
        /// address can be used.
        /// </summary>
        private static bool CheckAddress(DataTable log, string id, string recName, string address)
        {
            if (address == "")
                AddLogRow(log, id, recName, ResUtil.GetString("ErrorText_EmailAddrMissing", recName));
            else if (!ValidateEmailAddress(address))
                AddLogRow(log, id, recName, ResUtil.GetString("ErrorText_EmailSendAddrInvalid", recName, address));
            else
                return true;
            return false;
        }

        #endregion

        #region record access

        private static string FindIDs(string textbaseName, string recordIDs)
        {
            return "find " + Utils.GetTextbaseID(textbaseName) + " = " + recordIDs.Replace("|", " / ");
        }

        private static string RecordName(GenieTextbase tb, XmlElement rec, string id)
        {
            string name = string.IsNullOrEmpty(tb.NameField) ? "" : tb.GetEntriesStringX(tb.NameField, rec, true);
            return (name != "") ? name : id;
        }

        /// <summary>
        /// The entries of an app field of the record, joined by "; ". For "Secondary.Link" the
        /// Secondary field is read from the record that the record's Link field points to.
        /// </summary>
        private static string GetFieldValue(GenieTextbase tb, XmlElement rec, string field)
        {
            if (string.IsNullOrEmpty(field))
                return "";
            int dot = field.IndexOf('.');
            if (dot < 0)
                return tb.GetEntriesStringX(field, rec);
            string link = field.Substring(dot + 1);
            string linkID = tb.GetEntriesStringX(link, rec, true);
            if (linkID == "")
                return "";
            return Utils.GetSecondaryField(linkID, link, field.Substring(0, dot)).Replace(Utils.ReportSeparator, "; ");
        }

        #endregion
    }
}
