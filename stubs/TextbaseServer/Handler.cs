// Stand-in for the outside textbase server, written for this project from the site's callers:
// answers the SOAP Textbase and GenieKey services (soap/*.icx) and the HTTP GET and XML POST
// requests to exec/icswppro.dll, with the reply shapes the site reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Xsl;

namespace TextbaseServer
{
    public class Handler : IHttpHandler
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        private const string TextbaseNs = "http://www.evdanix.com/webpublisher/Textbase_SOAP";
        private const string RecordsetNs = "http://www.evdanix.com/webpublisher/schemas/Textbase_recordset";
        private const string ResultNs = "http://www.evdanix.com/webpublisher/schemas/Textbase_result";
        private const string KeyNs = "http://www.evdanix.com/webpublisher/GenieKey_SOAP";
        private const string KeyRecordsetNs = "http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset";
        private const string KeyResultNs = "http://www.evdanix.com/webpublisher/schemas/GenieKey_result";
        private const string QueryNs = "http://www.evdanix.com/webpublisher/query";
        private const string ProcessedNs = "http://www.evdanix.com/webpublisher/records-processed";
        private const string KeyTextbase = "GenieKey";

        /// <summary>
        /// Outcome of one record of an insert, update or delete
        /// </summary>
        private class Outcome
        {
            public string Result;
            public string Error;
            public XmlElement Record;
            public List<KeyValuePair<string, List<string>>> Sent;
        }

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string path = context.Request.Path.ToLowerInvariant();
            lock (Store.Lock)
            {
                Import();
                if (path.EndsWith("/textbase_input.icx"))
                    Soap(context, false);
                else if (path.EndsWith("/geniekey_input.icx"))
                    Soap(context, true);
                else
                    Wpp(context);
            }
        }

        /// <summary>
        /// Imports each new *.xml file of the site's upload folder (web.config ImportFolder) into
        /// ImportTextbase through the site's generated ImportTransform, then moves it to imported/
        /// </summary>
        private static void Import()
        {
            string root = HttpRuntime.AppDomainAppPath;
            string folder = Path.Combine(root, WebConfigurationManager.AppSettings["ImportFolder"] ?? "");
            string xsl = Path.Combine(root, WebConfigurationManager.AppSettings["ImportTransform"] ?? "");
            if (folder == root || !Directory.Exists(folder) || !File.Exists(xsl))
                return;
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                XmlDocument records = new XmlDocument();
                try
                {
                    XslCompiledTransform t = new XslCompiledTransform();
                    t.Load(xsl);
                    using (XmlWriter w = records.CreateNavigator().AppendChild())
                        t.Transform(file, w);
                }
                catch (Exception)
                {
                    continue;   // still being written; tried again on the next request
                }
                Textbase tb = Store.Get(WebConfigurationManager.AppSettings["ImportTextbase"]);
                foreach (XmlElement rec in records.GetElementsByTagName("record", RecordsetNs))
                    Store.Insert(tb, ReadFields(rec));
                tb.Save();
                Directory.CreateDirectory(Path.Combine(folder, "imported"));
                File.Move(file, Path.Combine(folder, "imported", Path.GetFileName(file)));
            }
        }

        #region SOAP

        private void Soap(HttpContext context, bool genieKey)
        {
            MemoryStream ms = new MemoryStream();
            try
            {
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                XmlElement call = null;
                foreach (XmlElement body in request.GetElementsByTagName("Body", SoapNs))
                    call = body.SelectSingleNode("*") as XmlElement;
                if (call == null)
                    throw new Exception("No SOAP body");
                string op = call.LocalName;

                XmlWriter w = NewWriter(ms);
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement(op + "Response", genieKey ? KeyNs : TextbaseNs);
                w.WriteStartElement(op + "Result", genieKey ? KeyNs : TextbaseNs);
                if (genieKey)
                    GenieKeyCall(w, op, call);
                else
                    TextbaseCall(w, op, call);
                w.WriteEndDocument();
                w.Close();
                Send(context, 200, ms);
            }
            catch (Exception e)
            {
                ms = new MemoryStream();
                XmlWriter w = NewWriter(ms);
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement("soap", "Fault", SoapNs);
                w.WriteElementString("faultcode", "soap:Server");
                w.WriteElementString("faultstring", e.Message);
                w.WriteEndDocument();
                w.Close();
                Send(context, 500, ms);
            }
        }

        /// <summary>
        /// Textbase service: query, insert, update, qdelete; the textbase name is the first parameter
        /// </summary>
        private void TextbaseCall(XmlWriter w, string op, XmlElement call)
        {
            Textbase tb = Store.Get(Param(call, "textbase"));
            CheckPassword(tb, Param(call, "tbPassword"));
            List<Outcome> outcomes = new List<Outcome>();
            switch (op)
            {
                case "query":
                    List<XmlElement> found = Store.Find(tb, Param(call, "queryString"));
                    Store.Sort(tb, found, FieldList(call, "sortFields"), null);
                    List<string> returnFields = FieldList(call, "returnFields");
                    w.WriteStartElement("inmr0", "Textbase_recordset", RecordsetNs);
                    foreach (XmlElement rec in found)
                    {
                        w.WriteStartElement("inmr0", "record", RecordsetNs);
                        WriteFields(w, "inmr0", RecordsetNs, tb, rec, tb.ResultFields(rec, returnFields));
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    return;
                case "insert":
                    foreach (XmlElement sent in call.GetElementsByTagName("record", RecordsetNs))
                    {
                        List<KeyValuePair<string, List<string>>> fields = ReadFields(sent);
                        outcomes.Add(new Outcome { Result = "added", Record = Store.Insert(tb, fields), Sent = fields });
                    }
                    break;
                case "update":
                    string keyField = Param(call, "keyField");
                    if (string.IsNullOrEmpty(keyField))
                        keyField = tb.IdField;
                    foreach (XmlElement sent in call.GetElementsByTagName("record", RecordsetNs))
                        outcomes.Add(UpdateOne(tb, keyField, ReadFields(sent)));
                    break;
                case "qdelete":
                    foreach (XmlElement rec in Store.Find(tb, Param(call, "queryString")))
                    {
                        rec.ParentNode.RemoveChild(rec);
                        outcomes.Add(new Outcome { Result = "deleted", Record = rec });
                    }
                    break;
                default:
                    throw new Exception("Unknown operation " + op);
            }
            tb.Save();

            List<string> logFields = FieldList(call, "logFields") ?? new List<string> { tb.IdField };
            w.WriteStartElement("inmr1", "Textbase_result", ResultNs);
            WriteSummary(w, "inmr1", ResultNs, outcomes, false);
            foreach (Outcome o in outcomes)
            {
                w.WriteStartElement("inmr1", "record", ResultNs);
                WriteOutcome(w, "inmr1", ResultNs, tb, o, logFields);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// GenieKey service: query, queryX, update (add when KeyID is empty), qdelete
        /// </summary>
        private void GenieKeyCall(XmlWriter w, string op, XmlElement call)
        {
            Textbase tb = Store.Get(KeyTextbase);
            CheckPassword(tb, Param(call, "tbPassword"));
            List<Outcome> outcomes = new List<Outcome>();
            switch (op)
            {
                case "query":
                case "queryX":
                    List<XmlElement> found = Store.Find(tb, Param(call, "queryString"));
                    Store.Sort(tb, found, FieldList(call, "sortFields"), null);
                    List<string> returnFields = FieldList(call, "returnFields") ?? tb.Fields;
                    if (op == "queryX")
                        w.WriteStartElement("GenieKey_recordset", KeyRecordsetNs);
                    foreach (XmlElement rec in found)
                    {
                        w.WriteStartElement("record", KeyRecordsetNs);
                        WriteFields(w, null, KeyRecordsetNs, tb, rec, tb.ResultFields(rec, returnFields));
                        w.WriteEndElement();
                    }
                    if (op == "queryX")
                        w.WriteEndElement();
                    return;
                case "update":
                    foreach (XmlElement sent in call.GetElementsByTagName("record", KeyRecordsetNs))
                    {
                        List<KeyValuePair<string, List<string>>> fields = ReadFields(sent);
                        if (Value(fields, tb.IdField) == "")
                            outcomes.Add(new Outcome { Result = "added", Record = Store.Insert(tb, fields), Sent = fields });
                        else
                            outcomes.Add(UpdateOne(tb, tb.IdField, fields));
                    }
                    break;
                case "qdelete":
                    foreach (XmlElement rec in Store.Find(tb, Param(call, "queryString")))
                    {
                        rec.ParentNode.RemoveChild(rec);
                        outcomes.Add(new Outcome { Result = "deleted", Record = rec });
                    }
                    if (outcomes.Count == 0)
                        outcomes.Add(new Outcome { Result = "failed", Error = "No records found" });
                    break;
                default:
                    throw new Exception("Unknown operation " + op);
            }
            tb.Save();

            List<string> logFields = FieldList(call, "logFields") ?? new List<string> { tb.IdField };
            WriteSummary(w, null, KeyResultNs, outcomes, true);
            foreach (Outcome o in outcomes)
            {
                w.WriteStartElement("record", KeyResultNs);
                WriteOutcome(w, null, KeyResultNs, tb, o, logFields);
                w.WriteEndElement();
            }
        }

        private static void CheckPassword(Textbase tb, string password)
        {
            if ((password ?? "") != tb.Password)
                throw new Exception("Incorrect password for textbase " + tb.Name);
        }

        /// <summary>
        /// Update the record whose key field has the sent value; a missing key is a failure
        /// </summary>
        private static Outcome UpdateOne(Textbase tb, string keyField, List<KeyValuePair<string, List<string>>> fields)
        {
            string key = Value(fields, keyField);
            XmlElement rec = null;
            if (key != "")
                rec = tb.Records.Find(r => Store.Entries(tb, r, keyField).Contains(key));
            if (rec == null)
                return new Outcome { Result = "failed", Error = "No record with " + keyField + " = " + key, Sent = fields };
            Store.Modify(tb, rec, fields);
            return new Outcome { Result = "amended", Record = rec, Sent = fields };
        }

        /// <summary>
        /// Value of a parameter element, or null when it is missing or nil
        /// </summary>
        private static string Param(XmlElement call, string name)
        {
            foreach (XmlElement p in call.SelectNodes("*"))
            {
                if (p.LocalName == name)
                    return p.GetAttribute("nil", XsiNs) == "true" ? null : p.InnerText;
            }
            return null;
        }

        /// <summary>
        /// The fieldname items of an array parameter, or null when it is missing
        /// </summary>
        private static List<string> FieldList(XmlElement call, string name)
        {
            foreach (XmlElement p in call.SelectNodes("*"))
            {
                if (p.LocalName != name || p.GetAttribute("nil", XsiNs) == "true")
                    continue;
                List<string> list = new List<string>();
                foreach (XmlElement f in p.SelectNodes("*"))
                {
                    if (f.InnerText.Trim() != "")
                        list.Add(f.InnerText.Trim());
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Fields of a sent record, entries grouped by field name; nil elements are left out (unchanged)
        /// </summary>
        private static List<KeyValuePair<string, List<string>>> ReadFields(XmlElement sent)
        {
            List<KeyValuePair<string, List<string>>> fields = new List<KeyValuePair<string, List<string>>>();
            foreach (XmlElement f in sent.SelectNodes("*"))
            {
                if (f.GetAttribute("nil", XsiNs) == "true")
                    continue;
                int i = fields.FindIndex(x => string.Equals(x.Key, f.LocalName, StringComparison.OrdinalIgnoreCase));
                if (i < 0)
                    fields.Add(new KeyValuePair<string, List<string>>(f.LocalName, new List<string> { f.InnerText }));
                else
                    fields[i].Value.Add(f.InnerText);
            }
            return fields;
        }

        private static string Value(List<KeyValuePair<string, List<string>>> fields, string name)
        {
            foreach (KeyValuePair<string, List<string>> f in fields)
            {
                if (string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase))
                    return f.Value.Count > 0 ? f.Value[0].Trim() : "";
            }
            return "";
        }

        private static void WriteSummary(XmlWriter w, string prefix, string ns, List<Outcome> outcomes, bool withAmended)
        {
            int ok = outcomes.FindAll(o => o.Error == null).Count;
            w.WriteStartElement(prefix, "summary", ns);
            w.WriteElementString(prefix, "succeeded", ns, ok.ToString());
            w.WriteElementString(prefix, "failed", ns, (outcomes.Count - ok).ToString());
            if (withAmended)
                w.WriteElementString(prefix, "amended", ns, outcomes.FindAll(o => o.Result == "amended").Count.ToString());
            w.WriteEndElement();
        }

        /// <summary>
        /// __result, __errorText on failure, then the log fields as stored (or as sent when there is no record)
        /// </summary>
        private static void WriteOutcome(XmlWriter w, string prefix, string ns, Textbase tb, Outcome o, List<string> logFields)
        {
            w.WriteElementString(prefix, "__result", ns, o.Result);
            if (o.Error != null)
                w.WriteElementString(prefix, "__errorText", ns, o.Error);
            foreach (string f in logFields)
            {
                if (o.Record != null)
                    WriteField(w, prefix, ns, f, Store.Entries(tb, o.Record, f));
                else if (o.Sent != null)
                    WriteField(w, prefix, ns, f, new List<string> { Value(o.Sent, f) });
            }
        }

        #endregion

        #region WPP (exec/icswppro.dll)

        private void Wpp(HttpContext context)
        {
            HttpRequest r = context.Request;
            XmlElement post = null;
            string ac = Arg(r, "AC") ?? "";
            MemoryStream ms = new MemoryStream();
            try
            {
                if (r.HttpMethod == "POST" && r.ContentLength > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(r.InputStream);
                    post = doc.DocumentElement;
                    ac = Child(post, "AC") ?? "";
                }
                XmlWriter w = NewWriter(ms);
                switch (ac.Trim().ToUpperInvariant())
                {
                    case "QBE_QUERY":
                    case "QUERY":
                        if (post != null)
                            PostQuery(w, post);
                        else
                            GetQuery(w, r);
                        break;
                    case "VALIDATION_LISTS":
                        ValidationList(w, Open(Arg(r, "TN"), Arg(r, "ID")), Arg(r, "FN") ?? "");
                        break;
                    case "TB_FIELD_INFO":
                        FieldInfo(w, Open(Arg(r, "TN")));
                        break;
                    case "BATCH_MODIFY":
                    case "BATCH_DELETE":
                        if (post == null)
                            throw new Exception(ac + " needs an XML request");
                        Batch(w, post, ac.Trim().ToUpperInvariant() == "BATCH_DELETE");
                        break;
                    default:
                        throw new Exception("Unknown action '" + ac + "'");
                }
                w.WriteEndDocument();
                w.Close();
            }
            catch (Exception e)
            {
                // query errors are read as inmRP:Results/inm:Error or //inm:Error, batch errors as inmRP:Results/inmRP:Error
                ms = new MemoryStream();
                XmlWriter w = NewWriter(ms);
                w.WriteStartElement("inmRP", "Results", ProcessedNs);
                w.WriteAttributeString("xmlns", "inm", null, QueryNs);
                if (ac.Trim().ToUpperInvariant().StartsWith("BATCH"))
                    w.WriteElementString("inmRP", "Error", ProcessedNs, e.Message);
                else
                    w.WriteElementString("inm", "Error", QueryNs, e.Message);
                w.WriteEndDocument();
                w.Close();
            }
            if (post == null && Arg(r, "XM") == null && ac.Trim().ToUpperInvariant() == "QBE_QUERY")
                SendHtml(context, ms);
            else
                Send(context, 200, ms);
        }

        /// <summary>
        /// GET AC=QBE_QUERY: TN, QY (or QBE fields QI/QF/QB), RF (format from the textbase file, with
        /// its sort order), MR, SP
        /// </summary>
        private void GetQuery(XmlWriter w, HttpRequest r)
        {
            Textbase tb = Open(Arg(r, "TN"));
            string query = Arg(r, "QY");
            if (string.IsNullOrEmpty(query))
                query = QbeQuery(r);
            List<string> fields = null;
            string format;
            string rf = Arg(r, "RF");
            if (string.IsNullOrEmpty(rf))
                rf = Arg(r, "DF");
            List<XmlElement> found = Store.Find(tb, query);
            if (!string.IsNullOrEmpty(rf) && tb.Formats.TryGetValue(rf, out format))
                fields = new List<string>(format.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (!string.IsNullOrEmpty(rf) && tb.FormatSorts.TryGetValue(rf, out format))
                Store.Sort(tb, found, new List<string>(format.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)), null);
            WriteResults(w, tb, found, fields, Number(Arg(r, "MR")), Number(Arg(r, "SP")));
        }

        /// <summary>
        /// Build a query from QI n (value), QF n (fields A|B, X@Y) and QB n (AND/OR/NOT), as the site does
        /// </summary>
        private static string QbeQuery(HttpRequest r)
        {
            StringBuilder sb = new StringBuilder();
            bool startsWithNot = false;
            foreach (string key in r.QueryString.AllKeys)
            {
                string value = Arg(r, key);
                if (key == null || !Regex.IsMatch(key, "^QI[0-9]+$", RegexOptions.IgnoreCase) || (value ?? "").Trim() == "")
                    continue;
                string n = key.Substring(2);
                string qf = Arg(r, "QF" + n);
                if (string.IsNullOrEmpty(qf))
                    continue;
                string conj = Arg(r, "QB" + n) ?? "AND";
                if (sb.Length > 0)
                    sb.Append(" " + conj + " ");
                else if (conj.Trim().ToLowerInvariant() == "not")
                {
                    sb.Append("(Findall NOT ");
                    startsWithNot = true;
                }
                List<string> fields = new List<string>();
                foreach (string f in qf.Split('|'))
                {
                    int at = f.IndexOf('@');
                    fields.Add(at < 0 ? "'" + f + "'" : "'" + f.Substring(0, at) + "'@'" + f.Substring(at + 1) + "'");
                }
                value = value.Trim();
                string relation = "<=>".IndexOf(value[0]) >= 0 ? value : "ct " + value;
                sb.Append("((" + string.Join("/ ", fields.ToArray()) + ") " + relation + ")");
            }
            if (sb.Length == 0)
                throw new Exception("No query given");
            return startsWithNot ? sb + ")" : "Find (" + sb + ")";
        }

        /// <summary>
        /// XML POST AC=QUERY: TN, QY (URL-encoded), KeyFields, MR, SortFields
        /// </summary>
        private void PostQuery(XmlWriter w, XmlElement post)
        {
            Textbase tb = Open(Child(post, "TN"));
            List<XmlElement> found = Store.Find(tb, HttpUtility.UrlDecode(Child(post, "QY") ?? ""));
            List<string> fields = null;
            List<string> sortFields = new List<string>();
            List<bool> reverse = new List<bool>();
            foreach (XmlElement e in post.SelectNodes("*"))
            {
                if (e.LocalName == "KeyFields")
                {
                    fields = new List<string>();
                    foreach (XmlElement k in e.SelectNodes("*"))
                        fields.Add(k.InnerText.Trim());
                    if (fields.Count == 0)
                        fields = null;
                }
                else if (e.LocalName == "SortFields" && e.GetAttribute("sort").ToLowerInvariant() == "specify")
                {
                    foreach (XmlElement s in e.SelectNodes("*"))
                    {
                        sortFields.Add(s.InnerText.Trim());
                        reverse.Add(s.GetAttribute("reverse").ToLowerInvariant() == "y");
                    }
                }
            }
            Store.Sort(tb, found, sortFields, reverse);
            WriteResults(w, tb, found, fields, Number(Child(post, "MR")), Number(Child(post, "SP")));
        }

        /// <summary>
        /// inm:Results/inm:Recordset (setCount = records on this page, queryCount = all hits,
        /// page 1-based, pageCount) with inm:Record elements (setEntry 0-based in the whole set)
        /// </summary>
        private static void WriteResults(XmlWriter w, Textbase tb, List<XmlElement> found, List<string> fields, int perPage, int page)
        {
            int total = found.Count;
            int pageCount = perPage > 0 ? Math.Max(1, (total + perPage - 1) / perPage) : 1;
            page = Math.Min(Math.Max(page, 1), pageCount);
            int first = perPage > 0 ? (page - 1) * perPage : 0;
            int count = perPage > 0 ? Math.Min(perPage, total - first) : total;

            w.WriteStartElement("inm", "Results", QueryNs);
            w.WriteStartElement("inm", "Recordset", QueryNs);
            w.WriteAttributeString("setCount", count.ToString());
            w.WriteAttributeString("queryCount", total.ToString());
            w.WriteAttributeString("page", page.ToString());
            w.WriteAttributeString("pageCount", pageCount.ToString());
            for (int i = first; i < first + count; i++)
            {
                w.WriteStartElement("inm", "Record", QueryNs);
                w.WriteAttributeString("setEntry", i.ToString());
                WriteFields(w, "inm", QueryNs, tb, found[i], tb.ResultFields(found[i], fields));
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        /// <summary>
        /// AC=VALIDATION_LISTS: the distinct entries of field FN, sorted
        /// </summary>
        private static void ValidationList(XmlWriter w, Textbase tb, string field)
        {
            List<string> values = new List<string>();
            foreach (XmlElement rec in tb.Records)
            {
                foreach (string v in Store.Entries(tb, rec, field))
                {
                    if (v.Trim() != "" && !values.Exists(x => string.Equals(x, v.Trim(), StringComparison.OrdinalIgnoreCase)))
                        values.Add(v.Trim());
                }
            }
            values.Sort(Query.Compare);
            w.WriteStartElement("inm", "Results", QueryNs);
            w.WriteStartElement("inm", "ListSet", QueryNs);
            w.WriteStartElement("inm", "List", QueryNs);
            w.WriteAttributeString("fieldName", field);
            for (int i = 0; i < values.Count; i++)
            {
                w.WriteStartElement("inm", "Entry", QueryNs);
                w.WriteAttributeString("number", (i + 1).ToString());
                w.WriteString(values[i]);
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// AC=TB_FIELD_INFO: one inm:List per field with its type
        /// </summary>
        private static void FieldInfo(XmlWriter w, Textbase tb)
        {
            List<string> fields = new List<string>(tb.Fields);
            foreach (XmlElement rec in tb.Records)
            {
                foreach (string f in tb.AllFields(rec))
                {
                    if (!fields.Contains(f))
                        fields.Add(f);
                }
            }
            w.WriteStartElement("inm", "Results", QueryNs);
            w.WriteStartElement("inm", "ListSet", QueryNs);
            foreach (string f in fields)
            {
                string type;
                if (!tb.FieldTypes.TryGetValue(f, out type) || type == "")
                {
                    if (f == tb.IdField)
                        type = "AutoNumber";
                    else if (f == tb.DateField("DateCreated") || f == tb.DateField("DateModified"))
                        type = "AutoDate";
                    else
                        type = "Text";
                }
                w.WriteStartElement("inm", "List", QueryNs);
                w.WriteAttributeString("fieldName", f);
                w.WriteAttributeString("type", type);
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// BATCH_MODIFY (AC attributes batchModAction, batchModEntry, matchCase, matchWholeWord; FN, OE, EN)
        /// and BATCH_DELETE on the records QY selects; each record is reported with its KeyFields
        /// </summary>
        private void Batch(XmlWriter w, XmlElement post, bool delete)
        {
            Textbase tb = Open(Child(post, "TN"));
            List<XmlElement> found = Store.Find(tb, Child(post, "QY"));
            List<string> keyFields = new List<string>();
            foreach (XmlElement k in post.SelectNodes("*[local-name()='KeyFields']/*"))
                keyFields.Add(k.InnerText.Trim());
            if (keyFields.Count == 0)
                keyFields.Add(tb.IdField);

            XmlElement acNode = (XmlElement)post.SelectSingleNode("*[local-name()='AC']");
            string field = Child(post, "FN") ?? "";
            if (!delete && field.Trim() == "")
                throw new Exception("BATCH_MODIFY: no field name (FN)");
            foreach (XmlElement rec in found)
            {
                if (delete)
                {
                    rec.ParentNode.RemoveChild(rec);
                    continue;
                }
                List<string> entries = Store.Entries(tb, rec, field.Trim());
                Modify(entries, acNode, Child(post, "OE") ?? "", Child(post, "EN") ?? "");
                Store.Modify(tb, rec, new List<KeyValuePair<string, List<string>>>
                    { new KeyValuePair<string, List<string>>(field.Trim(), entries) });
            }
            tb.Save();

            w.WriteStartElement("inmRP", "Results", ProcessedNs);
            w.WriteStartElement("inmRP", "RecordsProcessed", ProcessedNs);
            w.WriteAttributeString("succeeded", found.Count.ToString());
            w.WriteAttributeString("failed", "0");
            foreach (XmlElement rec in found)
            {
                w.WriteStartElement("inmRP", "RecordProcessed", ProcessedNs);
                w.WriteAttributeString("result", delete ? "deleted" : "modified");
                foreach (string f in keyFields)
                    WriteField(w, "inmRP", ProcessedNs, f, Store.Entries(tb, rec, f));
                w.WriteEndElement();
            }
        }

        /// <summary>
        /// Apply one batch modify action to the entries of a field; an empty new entry ('' included) clears
        /// </summary>
        private static void Modify(List<string> entries, XmlElement ac, string oldEntry, string newEntry)
        {
            string action = ac.GetAttribute("batchModAction");
            string which = ac.GetAttribute("batchModEntry");
            bool matchCase = ac.GetAttribute("matchCase").ToUpperInvariant() == "Y";
            bool wholeWord = ac.GetAttribute("matchWholeWord").ToUpperInvariant() == "Y";
            if (newEntry == "''" || newEntry == "\"\"")
                newEntry = "";
            StringComparison cmp = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            // the entries the action works on
            List<int> chosen = new List<int>();
            for (int i = 0; i < entries.Count; i++)
            {
                if ((which == "first" && i == 0) || (which == "last" && i == entries.Count - 1)
                    || (which == "matching" && string.Equals(entries[i].Trim(), oldEntry.Trim(), cmp))
                    || which == "all" || which == "")
                    chosen.Add(i);
            }
            if (action == "substText" && which == "matching")
            {
                // substText works on the entries that hold the old text
                chosen.Clear();
                for (int i = 0; i < entries.Count; i++)
                {
                    if (entries[i].IndexOf(oldEntry, cmp) >= 0)
                        chosen.Add(i);
                }
            }

            switch (action)
            {
                case "appendEntry":
                    if (entries.Count == 0 || which == "last" || which == "all" || which == "")
                        entries.Add(newEntry);
                    else
                        for (int i = chosen.Count - 1; i >= 0; i--)
                            entries.Insert(chosen[i] + 1, newEntry);
                    break;
                case "insertEntry":
                    if (entries.Count == 0 || which == "first" || which == "all" || which == "")
                        entries.Insert(0, newEntry);
                    else
                        for (int i = chosen.Count - 1; i >= 0; i--)
                            entries.Insert(chosen[i], newEntry);
                    break;
                case "deleteEntry":
                    for (int i = chosen.Count - 1; i >= 0; i--)
                        entries.RemoveAt(chosen[i]);
                    break;
                case "substEntry":
                    if (which == "all" || which == "" || (entries.Count == 0 && which != "matching"))
                    {
                        entries.Clear();
                        entries.Add(newEntry);
                    }
                    else
                        foreach (int i in chosen)
                            entries[i] = newEntry;
                    break;
                case "substText":
                    string pattern = Regex.Escape(oldEntry);
                    if (wholeWord)
                        pattern = "\\b" + pattern + "\\b";
                    if (oldEntry == "")
                        throw new Exception("substText needs the old text (OE)");
                    foreach (int i in chosen)
                        entries[i] = Regex.Replace(entries[i], pattern, newEntry.Replace("$", "$$"),
                            matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                    break;
                default:
                    throw new Exception("Unknown batchModAction '" + action + "'");
            }
        }

        /// <summary>
        /// A textbase for the HTTP requests, which carry no textbase password but the index browser's ID
        /// </summary>
        private static Textbase Open(string name, string password = null)
        {
            Textbase tb = Store.Get(name);
            CheckPassword(tb, password ?? "");
            return tb;
        }

        /// <summary>
        /// A request parameter (names are not case sensitive); the first value when it is repeated
        /// </summary>
        private static string Arg(HttpRequest r, string name)
        {
            string[] values = r.QueryString.GetValues(name);
            return values == null || values.Length == 0 ? null : values[0];
        }

        /// <summary>
        /// Text of a child element of the XML request, matched by local name
        /// </summary>
        private static string Child(XmlElement post, string name)
        {
            XmlNode n = post.SelectSingleNode("*[local-name()='" + name + "']");
            return n == null ? null : n.InnerText;
        }

        /// <summary>
        /// Leading digits of a parameter (SP may arrive as "2xm=1"), 0 when none
        /// </summary>
        private static int Number(string s)
        {
            Match m = Regex.Match(s ?? "", "^\\s*([0-9]+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        #endregion

        #region output

        private static XmlWriter NewWriter(MemoryStream ms)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            XmlWriter w = XmlWriter.Create(ms, settings);
            w.WriteStartDocument();
            return w;
        }

        /// <summary>
        /// Write the fields of a record; a field without entries is written as one empty element
        /// </summary>
        private static void WriteFields(XmlWriter w, string prefix, string ns, Textbase tb, XmlElement rec, List<string> fields)
        {
            foreach (string f in fields)
                WriteField(w, prefix, ns, f, Store.Entries(tb, rec, f));
        }

        private static void WriteField(XmlWriter w, string prefix, string ns, string field, List<string> entries)
        {
            if (entries.Count == 0)
                entries.Add("");
            foreach (string e in entries)
                w.WriteElementString(prefix, field, ns, e);
        }

        /// <summary>
        /// A query reply for a link the site sends the browser to (no XM): a plain HTML page of the
        /// records, each entry of the format's fields labelled with its field name
        /// </summary>
        private static void SendHtml(HttpContext context, MemoryStream ms)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(ms.ToArray()));
            StringBuilder sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>"
                + HttpUtility.HtmlEncode(Arg(context.Request, "TN")) + "</title><style>th { text-align: left; }</style></head><body>\n");
            foreach (XmlElement e in doc.GetElementsByTagName("Error", QueryNs))
                sb.Append("<p>" + HttpUtility.HtmlEncode(e.InnerText) + "</p>\n");
            foreach (XmlElement e in doc.GetElementsByTagName("Recordset", QueryNs))
                sb.Append("<p>" + e.GetAttribute("queryCount") + " record(s)</p>\n");
            foreach (XmlElement rec in doc.GetElementsByTagName("Record", QueryNs))
            {
                sb.Append("<hr>\n<table>\n");
                foreach (XmlElement f in rec.SelectNodes("*"))
                {
                    if (f.InnerText.Trim() != "")
                        sb.Append("<tr><th>" + HttpUtility.HtmlEncode(f.LocalName) + "</th><td>"
                            + HttpUtility.HtmlEncode(f.InnerText) + "</td></tr>\n");
                }
                sb.Append("</table>\n");
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.Write(sb + "</body></html>\n");
        }

        private static void Send(HttpContext context, int status, MemoryStream ms)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.BinaryWrite(ms.ToArray());
        }

        #endregion
    }
}
