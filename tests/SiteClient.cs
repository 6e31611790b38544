using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Genie.Tests
{
    // Drives the running site (./start; GENIE_URL, default http://127.0.0.1:8080/genie/) as a browser
    // would: cookies, redirects, and postbacks of the page's own form.
    public class SiteClient : IDisposable
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("GENIE_URL") ?? "http://127.0.0.1:8080/genie/";
        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient http;
        public Uri Url;
        public string Html;
        public string ContentType;

        public SiteClient()
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(BaseUrl) };
        }

        // The page a user sees after signing in on the way to 'page' (a role or user name and its password).
        public static SiteClient SignedIn(string user, string password, string page = "catalog_search.aspx")
        {
            var site = new SiteClient();
            site.Get(page);
            site.Post(new Dictionary<string, string> { { "UserName", user }, { "UserPass", password } }, "LoginBtn");
            return site;
        }

        // Form values from name, value pairs.
        public static Dictionary<string, string> Values(params string[] pairs)
        {
            var values = new Dictionary<string, string>();
            for (int i = 0; i < pairs.Length; i += 2)
                values[pairs[i]] = pairs[i + 1];
            return values;
        }

        // A word no other record holds, so a search finds only what the test entered.
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        // The first entry of a field in a reply of the textbase server.
        public static string Field(string xml, string field) => Regex.Match(xml, "<inm:" + field + ">([^<]*)<").Groups[1].Value;

        // The __doPostBack targets of the page whose names hold 'part'.
        public string[] Targets(string part) =>
            Regex.Matches(Html, "__doPostBack\\(&#39;([^&]*" + Regex.Escape(part) + ")&#39;").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        // Opens a search page and posts the search screen's boxes with its submit button.
        public string Search(string page, params string[] boxes)
        {
            Get(page);
            return Post(Values(boxes), Regex.Match(Html, "<input type=\"submit\" name=\"([^\"]*)\" value=\"[^\"]*\" onclick=\"return dbtw_q_submit").Groups[1].Value);
        }

        // Every result row's check box, ticked.
        public Dictionary<string, string> TickAll() =>
            Regex.Matches(Html, "name=\"([^\"]*chkSelection)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => "on");

        // The textbase server's XML reply to a query, asked past the site.
        public string Wpp(string textbase, string query) =>
            Get("/ics-wpd/exec/icswppro.dll?AC=QBE_QUERY&XM=1&TN=" + textbase + "&QY=" + WebUtility.UrlEncode(query));

        public string Page => Url.AbsolutePath.Substring(Url.AbsolutePath.LastIndexOf('/') + 1);

        public string Get(string path) => Send(new HttpRequestMessage(HttpMethod.Get, path));

        // Posts the current page's form back with its own fields, the given values (matched on the
        // end of each field's name) and the named button or __doPostBack target; with a file, as
        // multipart form data with that file in the named file input.
        public string Post(IDictionary<string, string> values, string button = null, string eventTarget = null,
            string fileInput = null, string fileName = null, byte[] fileContent = null)
        {
            var form = FormFields();
            foreach (var v in values)
                form[form.Keys.FirstOrDefault(k => k == v.Key || k.EndsWith("$" + v.Key)) ?? v.Key] = v.Value;
            if (button != null)
            {
                var name = Regex.Match(Html, "<input[^>]*name=\"([^\"]*" + Regex.Escape(button) + ")\"[^>]*>");
                var key = name.Success ? name.Groups[1].Value : button;
                form[key] = Attr(name.Value, "value") ?? button;
            }
            if (eventTarget != null)
                form["__EVENTTARGET"] = eventTarget;
            var action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            HttpContent content = new FormUrlEncodedContent(form);
            if (fileInput != null)
            {
                var name = Regex.Match(Html, "<input[^>]*name=\"([^\"]*" + Regex.Escape(fileInput) + ")\"[^>]*type=\"file\"").Groups[1].Value;
                var multipart = new MultipartFormDataContent();
                foreach (var f in form)
                    multipart.Add(new StringContent(f.Value), f.Key);
                multipart.Add(new ByteArrayContent(fileContent), name, fileName);
                content = multipart;
            }
            return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action)) { Content = content });
        }

        // The form's fields in document order, as a browser posts them.
        private Dictionary<string, string> FormFields()
        {
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>|<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>|<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                if (m.Groups[1].Success)
                {
                    var option = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*>");
                    if (!option.Success) option = Regex.Match(m.Groups[2].Value, "<option[^>]*>");
                    if (option.Success) form[WebUtility.HtmlDecode(m.Groups[1].Value)] = Attr(option.Value, "value") ?? "";
                    continue;
                }
                if (m.Groups[3].Success)
                {
                    form[WebUtility.HtmlDecode(m.Groups[3].Value)] = Regex.Replace(WebUtility.HtmlDecode(m.Groups[4].Value), "^\r?\n", "");
                    continue;
                }
                string name = Attr(m.Value, "name"), type = (Attr(m.Value, "type") ?? "text").ToLower();
                if (name == null || type == "submit" || type == "button" || type == "image"
                    || ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")))
                    continue;
                string value = Attr(m.Value, "value") ?? "";
                form[name] = type == "text" ? Regex.Replace(value, "[\r\n]", "") : value;    // a browser drops the line breaks of a one-line box
            }
            return form;
        }

        private static string Attr(string tag, string name)
        {
            var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private string Send(HttpRequestMessage request)
        {
            var response = http.SendAsync(request).Result;
            Url = response.RequestMessage.RequestUri;
            ContentType = response.Content.Headers.ContentType?.ToString();
            Html = response.Content.ReadAsStringAsync().Result;
            return Html;
        }

        public void Dispose() => http.Dispose();
    }
}
