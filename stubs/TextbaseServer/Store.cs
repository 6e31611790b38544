// Stand-in for the outside textbase server, written for this project from the site's callers:
// keeps each textbase as an XML file of records. On application start the seed files in seed/
// are copied over App_Data/, so every run begins from the same data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;

namespace TextbaseServer
{
    /// <summary>
    /// One textbase: its file, declared fields, record formats, links and records.
    /// <para>File layout: &lt;Textbase name= id= [password=] [nextId=]&gt; with &lt;Field name= [type=]/&gt;,
    /// &lt;Format name= fields="F1 F2 X.L *" [sort="F X.L"]/&gt;, &lt;Link field= textbase= key=/&gt; and &lt;record&gt;
    /// elements holding one child element per field entry. A field declared with presenceOf="F" is
    /// computed: 1 when field F has an entry, else 0.</para>
    /// </summary>
    public class Textbase
    {
        public string Name;
        public string IdField;
        public string Password;
        public string FilePath;
        public XmlDocument Doc;
        public List<string> Fields = new List<string>();
        public Dictionary<string, string> FieldTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Formats = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> FormatSorts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string[]> Links = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Computed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public int NextId;

        public Textbase(string path)
        {
            FilePath = path;
            Doc = new XmlDocument();
            Doc.Load(path);
            XmlElement top = Doc.DocumentElement;
            Name = top.GetAttribute("name");
            IdField = top.GetAttribute("id");
            Password = top.GetAttribute("password");
            foreach (XmlElement f in top.SelectNodes("Field"))
            {
                Fields.Add(f.GetAttribute("name"));
                FieldTypes[f.GetAttribute("name")] = f.GetAttribute("type");
                if (f.HasAttribute("presenceOf"))
                    Computed[f.GetAttribute("name")] = f.GetAttribute("presenceOf");
            }
            foreach (XmlElement f in top.SelectNodes("Format"))
            {
                Formats[f.GetAttribute("name")] = f.GetAttribute("fields");
                FormatSorts[f.GetAttribute("name")] = f.GetAttribute("sort");
            }
            foreach (XmlElement l in top.SelectNodes("Link"))
                Links[l.GetAttribute("field")] = new[] { l.GetAttribute("textbase"), l.GetAttribute("key") };

            int.TryParse(top.GetAttribute("nextId"), out NextId);
            foreach (XmlElement rec in Records)
            {
                int id;
                if (int.TryParse(Store.First(this, rec, IdField), out id) && id >= NextId)
                    NextId = id + 1;
            }
            if (NextId < 1)
                NextId = 1;
        }

        public List<XmlElement> Records
        {
            get
            {
                List<XmlElement> list = new List<XmlElement>();
                foreach (XmlElement rec in Doc.DocumentElement.SelectNodes("record"))
                    list.Add(rec);
                return list;
            }
        }

        /// <summary>
        /// Field name as declared (field names are not case sensitive)
        /// </summary>
        public string FieldName(string name)
        {
            foreach (string f in Fields)
            {
                if (string.Equals(f, name, StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return name;
        }

        /// <summary>
        /// Declared fields followed by any other fields the record holds
        /// </summary>
        public List<string> AllFields(XmlElement rec)
        {
            List<string> list = new List<string>(Fields);
            foreach (XmlElement f in rec.SelectNodes("*"))
            {
                if (list.FindIndex(x => string.Equals(x, f.LocalName, StringComparison.OrdinalIgnoreCase)) < 0)
                    list.Add(f.LocalName);
            }
            return list;
        }

        /// <summary>
        /// Expand a field list: null or "*" stands for all fields of the record, empty names are dropped
        /// </summary>
        public List<string> ResultFields(XmlElement rec, IEnumerable<string> requested)
        {
            if (requested == null)
                return AllFields(rec);
            List<string> list = new List<string>();
            foreach (string f in requested)
            {
                if (f == "*")
                    list.AddRange(AllFields(rec));
                else if (!string.IsNullOrEmpty(f) && !list.Contains(f))
                    list.Add(f);
            }
            return list;
        }

        public string DateField(string suffix)
        {
            return IdField.Substring(0, IdField.Length - 2) + suffix;
        }

        public void Save()
        {
            Doc.DocumentElement.SetAttribute("nextId", NextId.ToString());
            Doc.Save(FilePath);
        }
    }

    /// <summary>
    /// All textbases of the data folder, plus record access shared by the request handler
    /// <para>Callers lock Store.Lock around each request.</para>
    /// </summary>
    public static class Store
    {
        public static readonly object Lock = new object();

        private static Dictionary<string, Textbase> textbases;

        /// <summary>
        /// Look up a textbase by name (not case sensitive), loading the data folder on first use
        /// </summary>
        public static Textbase Get(string name)
        {
            if (textbases == null)
                Load();
            Textbase tb;
            if (name == null || !textbases.TryGetValue(name, out tb))
                throw new Exception("Textbase " + name + " not found");
            return tb;
        }

        private static void Load()
        {
            string root = HttpRuntime.AppDomainAppPath;
            string data = Path.Combine(root, "App_Data");
            Directory.CreateDirectory(data);
            Dictionary<string, Textbase> all = new Dictionary<string, Textbase>(StringComparer.OrdinalIgnoreCase);
            foreach (string seed in Directory.GetFiles(Path.Combine(root, "seed"), "*.xml"))
            {
                string file = Path.Combine(data, Path.GetFileName(seed));
                File.Copy(seed, file, true);
                Textbase tb = new Textbase(file);
                all[tb.Name] = tb;
            }
            textbases = all;
        }

        /// <summary>
        /// The entries of a field; a name X.L gives field X of the records that link field L points to
        /// </summary>
        public static List<string> Entries(Textbase tb, XmlElement rec, string field)
        {
            List<string> list = new List<string>();
            int dot = field.IndexOf('.');
            if (dot > 0)
            {
                string[] link;
                if (!tb.Links.TryGetValue(field.Substring(dot + 1), out link))
                    return list;
                List<string> keys = Entries(tb, rec, field.Substring(dot + 1));
                if (keys.Count == 0)
                    return list;
                Textbase target = Get(link[0]);
                foreach (XmlElement other in target.Records)
                {
                    foreach (string k in Entries(target, other, link[1]))
                    {
                        if (keys.Exists(x => string.Equals(x.Trim(), k.Trim(), StringComparison.OrdinalIgnoreCase)))
                        {
                            list.AddRange(Entries(target, other, field.Substring(0, dot)));
                            break;
                        }
                    }
                }
                return list;
            }
            string source;
            if (tb.Computed.TryGetValue(field, out source))
            {
                list.Add(Entries(tb, rec, source).Exists(e => e.Trim() != "") ? "1" : "0");
                return list;
            }
            foreach (XmlElement f in rec.SelectNodes("*"))
            {
                if (string.Equals(f.LocalName, field, StringComparison.OrdinalIgnoreCase))
                    list.Add(f.InnerText);
            }
            return list;
        }

        public static string First(Textbase tb, XmlElement rec, string field)
        {
            List<string> list = Entries(tb, rec, field);
            return list.Count > 0 ? list[0] : "";
        }

        /// <summary>
        /// Records selected by a query, in textbase order
        /// </summary>
        public static List<XmlElement> Find(Textbase tb, string queryString)
        {
            Query q = new Query(queryString);
            return tb.Records.FindAll(rec => q.Matches(tb, rec));
        }

        /// <summary>
        /// Sort records on the first entry of each field (ascending unless reversed)
        /// </summary>
        public static void Sort(Textbase tb, List<XmlElement> records, List<string> fields, List<bool> reverse)
        {
            if (fields == null || fields.Count == 0)
                return;
            // stable sort: keep textbase order for equal keys
            List<XmlElement> order = new List<XmlElement>(records);
            records.Sort((a, b) =>
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    int c = Query.Compare(First(tb, a, fields[i]), First(tb, b, fields[i]));
                    if (c != 0)
                        return reverse != null && reverse[i] ? -c : c;
                }
                return order.IndexOf(a).CompareTo(order.IndexOf(b));
            });
        }

        /// <summary>
        /// Replace all entries of a field; empty values are dropped, so no values clears the field
        /// </summary>
        public static void SetField(Textbase tb, XmlElement rec, string field, List<string> values)
        {
            foreach (XmlElement f in new List<XmlElement>(Entries(rec, field)))
                rec.RemoveChild(f);
            foreach (string v in values)
            {
                if (v == null || v == "")
                    continue;
                XmlElement e = tb.Doc.CreateElement(tb.FieldName(field));
                e.InnerText = v;
                rec.AppendChild(e);
            }
        }

        private static List<XmlElement> Entries(XmlElement rec, string field)
        {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlElement f in rec.SelectNodes("*"))
            {
                if (string.Equals(f.LocalName, field, StringComparison.OrdinalIgnoreCase))
                    list.Add(f);
            }
            return list;
        }

        /// <summary>
        /// Add a record with the next ID and the creation dates; a given ID value is ignored
        /// </summary>
        public static XmlElement Insert(Textbase tb, List<KeyValuePair<string, List<string>>> fields)
        {
            XmlElement rec = tb.Doc.CreateElement("record");
            SetField(tb, rec, tb.IdField, new List<string> { (tb.NextId++).ToString() });
            SetField(tb, rec, tb.DateField("DateCreated"), new List<string> { Today() });
            Modify(tb, rec, fields);
            tb.Doc.DocumentElement.AppendChild(rec);
            return rec;
        }

        /// <summary>
        /// Replace the given fields (the ID field and computed fields are never changed) and set the
        /// modification date
        /// </summary>
        public static void Modify(Textbase tb, XmlElement rec, List<KeyValuePair<string, List<string>>> fields)
        {
            foreach (KeyValuePair<string, List<string>> f in fields)
            {
                if (!string.Equals(f.Key, tb.IdField, StringComparison.OrdinalIgnoreCase) && !tb.Computed.ContainsKey(f.Key))
                    SetField(tb, rec, f.Key, f.Value);
            }
            SetField(tb, rec, tb.DateField("DateModified"), new List<string> { Today() });
        }

        public static string Today()
        {
            return DateTime.Now.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
        }
    }
}
