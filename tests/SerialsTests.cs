/*
 * Integration tests drive the running site through SiteClient, signed in as staff, on serials that
 * each test creates for itself. A separate cataloguer session adds a catalogue record and creates
 * the serial from it (NewSerial). Generate fills the serial's expected issues, and SetUpSerial
 * then saves them with a supplier. Each test then works the serial through search, check-in, skip,
 * claim, routing or e-mail. The outcome is checked by reading the stored record straight from the
 * textbase server (Serial, Entries), or by reading sent mail from the files the mail pickup
 * directory holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The serials jobs on the running site, signed in as staff, on serials each test creates from a
    // catalogue record of its own (a cataloguer's job); then the rules they rest on: expected dates
    // for each frequency, issue numbering and the choice of serials to claim.
    public class SerialsTests
    {
        // The serial's record as the textbase server holds it: field name -> entries (read on the
        // side, so the page in 'site' stays the one the user is on).
        private static Dictionary<string, List<string>> Serial(SiteClient site, string id)
        {
            // The query runs on a fresh, unsigned client because every Get or Post overwrites Url
            // and Html, and the caller's session must stay on the page it is posting from.
            var doc = new XmlDocument();
            using (var server = new SiteClient())
                doc.LoadXml(server.Get("/ics-wpd/exec/icswppro.dll?AC=QBE_QUERY&XM=1&TN=Serials&QY=" + WebUtility.UrlEncode("find SerID=" + id)));
            // Takes the first Record element in any namespace and drops elements with empty text.
            // Repeated elements are grouped by local name into lists in document order. A field
            // whose entries are all empty is therefore absent from the dictionary.
            return doc.GetElementsByTagName("Record", "*")[0].ChildNodes.Cast<XmlNode>().Where(n => n.InnerText != "")
                .GroupBy(n => n.LocalName).ToDictionary(g => g.Key, g => g.Select(n => n.InnerText).ToList());
        }

        /// <summary>
        /// An absent field reads as an empty list, so Assert.Empty and array comparisons work on
        /// cleared fields. Indexing the record directly, as record["SerDateStart"][0] does, instead
        /// needs the field to be present.
        /// </summary>
        private static List<string> Entries(Dictionary<string, List<string>> record, string field) =>
            record.TryGetValue(field, out var list) ? list : new List<string>();

        // A cataloguer adds a serial title and creates its serial record from the catalogue record.
        private static string NewSerial(string title)
        {
            // The cataloguer session lives only for this call; the staff session passed to other
            // helpers is never signed in as cataloguer.
            using (var cataloger = SiteClient.SignedIn("cataloger", "cataloger", "catalog_edit.aspx"))
            {
                // The add button saves the new catalogue record, and the page that comes back
                // holds the createserial postback target posted next.
                cataloger.Post(Values("txtCatTitle", title), "EditScreenControl1$add");
                // No button is named, only the __doPostBack target, so the form goes back with
                // just its own fields plus __EVENTTARGET.
                cataloger.Post(Values(), null, "EditScreenControl1$createserial");
                // The link is read from raw HTML, where the ampersand appears as &amp;. If no link
                // is found, Groups[1].Value is an empty string and later RecordID= queries carry
                // no ID.
                return Regex.Match(cataloger.Html, "serials_setup.aspx\\?NewWindow=true&amp;RecordID=(\\d+)").Groups[1].Value;
            }
        }

        // Generates expected issues on the arrival pattern screen; returns the entries of the Issues expected box.
        private static string[] Generate(SiteClient site, string id, string pattern, string start, string months,
            string volume = "", string issue = "", string perVolume = "")
        {
            // The setup screen is loaded first so that Post sends that page's form, with its
            // hidden state, to that page's action.
            site.Get("serials_setup.aspx?RecordID=" + id);
            // Keys are matched on the end of each field's name after '$'. Empty volume, issue or
            // per-volume values overwrite those boxes with nothing, which yields bare dates or
            // issue-only numbering.
            site.Post(Values("txtCatSerFrequency.SerCatID", pattern, "txtSerDateStart", start, "txtserialduration", months,
                "txtstartvolume", volume, "txtstartissue", issue, "txtissuespervolume", perVolume), "generatedates");
            // The Issues expected textarea is HTML-decoded and split on line feeds. Each entry is
            // trimmed and has any leading asterisks removed, and blank lines are dropped, so
            // callers compare bare entries such as "date; v.3 no.1".
            return WebUtility.HtmlDecode(Regex.Match(site.Html, "<textarea[^>]*txtSerDatesDue\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value)
                .Split('\n').Select(d => d.Trim().TrimStart('*')).Where(d => d != "").ToArray();
        }

        // A new serial from supplier Periodicals Direct with the given issues expected, monthly from 1 Jan 2027.
        private static string SetUpSerial(SiteClient site, string title, int issues)
        {
            // Entry n is numbered v.3 no.n, since numbering starts at volume 3, issue 1, with 12
            // issues per volume. Callers ask for at most 3 issues, so no rollover occurs.
            string id = NewSerial(title);
            Generate(site, id, "M1", "1 Jan 2027", issues.ToString(), "3", "1", "12");
            // This save writes the generated entries together with supplier record 2. Tests that
            // search by supplier name rely on that supplier.
            site.Post(Values("txtSerSuppID", "2"), "EditScreenControl1$save");
            return id;
        }

        /// <summary>
        /// Callers take 'before' one second ahead of the action, widening the window so a mail
        /// written in that same moment is still picked up. Older mail from earlier runs is excluded
        /// by its file time.
        /// </summary>
        private static IEnumerable<string> MailsSince(DateTime before) =>
            Directory.GetFiles("/tmp/genie-mail", "*.eml").Where(f => File.GetLastWriteTime(f) >= before).Select(File.ReadAllText);

        /// <summary>
        /// Each base64 part starts after the word base64 and a blank line. Its line breaks are
        /// stripped before decoding as UTF-8, and all decoded parts are joined. Parts in other
        /// transfer encodings are not included.
        /// </summary>
        private static string Body(string mail) =>
            string.Join("", Regex.Matches(mail, "base64\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)").Cast<Match>()
                .Select(m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value.Replace("\r", "").Replace("\n", "")))));

        [Fact]
        public void ArrivalPatternFromTheCatalogueGeneratesAndSavesTheExpectedIssues()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string id = NewSerial(Unique("Gazette"));
                site.Get("serials_setup.aspx?NewWindow=true&RecordID=" + id);
                // A freshly created serial opens with the Monthly pattern selected. The Close
                // button appears because the page was opened with NewWindow=true.
                Assert.Contains("selected=\"selected\" value=\"M1\">Monthly", site.Html);
                Assert.Contains("value=\"Close\"", site.Html);

                // A weekly pattern over one month, with no volume and issue numbering from 1,
                // gives five entries numbered no.1 to no.5.
                string[] due = Generate(site, id, "D7", "6 Jan 2027", "1", "", "1");
                Assert.Contains("The issue dates were generated", site.Html);
                Assert.Equal(new[] { "6 Jan 2027; no.1", "13 Jan 2027; no.2", "20 Jan 2027; no.3", "27 Jan 2027; no.4", "3 Feb 2027; no.5" },
                    due);
                // The save posts the form still holding the generated textarea, so the stored
                // record gets exactly those five due entries and the start date.
                site.Post(Values(), "EditScreenControl1$save");
                Assert.Contains("The record was updated", site.Html);
                var record = Serial(site, id);
                Assert.Equal(5, Entries(record, "SerDatesDue").Count);
                Assert.Equal("6 Jan 2027", record["SerDateStart"][0]);
            }
        }

        [Fact]
        public void SerialsSearchRouteAndRouteManageListTheirSerialsAndOpenTheFullDisplay()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string title = Unique("Courier");
                string id = SetUpSerial(site, title, 2);
                // The title is unique, so exactly one record matches. The search lands on the
                // report page, which shows the supplier's name from the saved supplier record.
                site.Search("serials_search.aspx", "QI0", title);
                Assert.Equal("serials_report.aspx", site.Page);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains("Periodicals Direct", site.Html);
                // ctl02 is the grid's first result row, so DetailButton opens the full display of
                // the one match.
                site.Post(Values(), null, "ReportControl1$SearchResultGrid$ctl02$DetailButton");
                Assert.Contains("Issues expected: 1 Jan 2027; v.3 no.1; 1 Feb 2027; v.3 no.2", site.Html);
                Assert.Contains("serials_setup.aspx?FullDisplay=true&amp;RecordID=" + id, site.Html);

                site.Search("serials_search.aspx?Type=route", "QI0", title);
                // The route search finds nothing until an issue has been checked in on a serial
                // with a route list. The next steps set the list, check in and save.
                Assert.Contains("0 record(s) found", site.Html);
                site.Get("serials_edit.aspx?RecordID=" + id);
                site.Post(Values("txtSerRouteList", "Priya Patel"), "EditScreenControl1$save");
                site.Post(Values(), null, "EditScreenControl1$checkinserial");
                site.Post(Values(), "EditScreenControl1$save");
                site.Search("serials_search.aspx?Type=route", "QI0", title);
                // A route search reports through the SerialsBrief report, which shows the issues
                // waiting to be routed.
                Assert.Contains("ReportName=SerialsBrief", site.Url.Query);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains("To route:", site.Html);

                site.Get("serials_search.aspx?Type=routemanage&BorrID=1");
                // Opening route management for borrower 1 pre-fills a search box with that
                // borrower's name as a quoted exact-match term.
                Assert.Contains("value=\"=&#39;Priya Patel&#39;\"", site.Html);
                site.Search("serials_search.aspx?Type=routemanage&BorrID=1", "QI0", title);
                Assert.Contains("ReportName=SerialsRouteMaint", site.Url.Query);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains("Add to route", site.Html);
            }
        }

        [Fact]
        public void ResultsCheckInAndSkipIssuesAndClaimTheMissingOneFromTheSupplierByEmail()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string title = Unique("Bulletin");
                string id = SetUpSerial(site, title, 3);
                site.Search("serials_search.aspx?Type=checkin", "QI0", title);
                Assert.Contains("ReportName=SerialsCheckInOrSkip", site.Url.Query);
                Assert.Contains("Next issue:", site.Html);
                // Checking in from the result list receives the next expected issue. The second
                // search finds the serial again, and skipping then moves the following expected
                // issue to missing.
                site.Post(Values("ReportControl1$SearchResultGrid$ctl02$chkSelection", "on"), null, "ReportControl1$TopActionBar$CheckInSerials");
                Assert.Contains("The selected issues were checked in", site.Html);
                site.Search("serials_search.aspx?Type=checkin", "QI0", title);
                site.Post(Values("ReportControl1$SearchResultGrid$ctl02$chkSelection", "on"), null, "ReportControl1$TopActionBar$SkipMissingIssues");
                Assert.Contains("The selected issues were skipped", site.Html);
                var record = Serial(site, id);
                // After one check-in and one skip of three generated issues: no.1 is received,
                // no.2 is missing and no.3 is still due.
                Assert.Equal(new[] { "1 Jan 2027; v.3 no.1" }, Entries(record, "SerDatesRecd"));
                Assert.Equal(new[] { "1 Feb 2027; v.3 no.2" }, Entries(record, "SerDatesMissing"));
                Assert.Equal(new[] { "1 Mar 2027; v.3 no.3" }, Entries(record, "SerDatesDue"));

                DateTime before = DateTime.Now.AddSeconds(-1);
                site.Search("serials_search.aspx?Type=claim", "QI0", title);
                Assert.Contains("ReportName=SerialsClaimBrief", site.Url.Query);
                site.Post(Values("ReportControl1$SearchResultGrid$ctl02$chkSelection", "on"), null, "ReportControl1$TopActionBar$EmailClaim");
                Assert.Contains("1 e-mail(s) sent", site.Html);
                // Single needs exactly one new mail whose decoded body holds the unique title; a
                // second claim mail for this serial would fail the test.
                string mail = MailsSince(before).Single(m => Body(m).Contains(title));
                Assert.Contains("To: \"Periodicals Direct\" <subs@periodicals.example.net>", mail);
                Assert.Contains("Subject: Claim for missing issues", mail);
                Assert.Contains("1 Feb 2027; v.3 no.2", Body(mail));
                // Sending the claim adds one entry to the serial's claim history.
                Assert.Single(Entries(Serial(site, id), "SerClaimHistory"));
            }
        }

        // Uploads a table of contents image on the serial's issue screen; returns its file name.
        private static string UploadToC(SiteClient site, string id)
        {
            // The file holds only the six-byte GIF header, which is all the upload is given.
            string toc = Unique("ToC") + ".gif";
            site.Get("serials_edit.aspx?RecordID=" + id);
            // The issue screen opens the upload page through a NewWindow script call. The regex
            // stops at '#', where the closing &#39; begins, and the URL is HTML-decoded so its
            // &amp; separators become plain ampersands.
            site.Get(WebUtility.HtmlDecode(Regex.Match(site.Html, "NewWindow\\(&#39;(fileupload\\.aspx[^#]*UploadType=tocimage[^#]*)&#39;").Groups[1].Value));
            // The file goes as multipart data in the fileSource input, together with the upload
            // page's own fields.
            site.Post(Values(), "btnUpload", null, "fileSource", toc, Encoding.ASCII.GetBytes("GIF89a"));
            return toc;
        }

        [Fact]
        public void EditScreenChecksInSkipsClearsTheRouteDateAndACataloguerCreatesAnItemForTheIssue()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string id = SetUpSerial(site, Unique("Review"), 3);
                site.Get("serials_edit.aspx?RecordID=" + id);
                // Staff do not get the create-item action; only the cataloguer session opened
                // later posts it.
                Assert.DoesNotContain("createitemforissue", site.Html);
                // A CRLF between names in the route list box is stored as separate SerRouteList
                // entries.
                site.Post(Values("txtSerRouteList", "Priya Patel\r\nTom Brown"), "EditScreenControl1$save");
                site.Post(Values(), null, "EditScreenControl1$checkinserial");
                Assert.Contains("The issue was checked in", site.Html);
                // The check-in receives no.1 and sets it as the date to route; the skip then marks
                // no.2 missing.
                site.Post(Values(), null, "EditScreenControl1$skipmissingserial");
                site.Post(Values(), "EditScreenControl1$save");
                var record = Serial(site, id);
                Assert.Equal(new[] { "1 Jan 2027; v.3 no.1" }, Entries(record, "SerDatesRecd"));
                Assert.Equal(new[] { "1 Jan 2027; v.3 no.1" }, Entries(record, "SerDateToRoute"));
                Assert.Equal(new[] { "1 Feb 2027; v.3 no.2" }, Entries(record, "SerDatesMissing"));
                Assert.Equal(new[] { "Priya Patel", "Tom Brown" }, Entries(record, "SerRouteList"));

                // Clearing the route date takes effect only once the following save writes the
                // record.
                site.Post(Values(), null, "EditScreenControl1$clearroutedate");
                site.Post(Values(), "EditScreenControl1$save");
                Assert.Empty(Entries(Serial(site, id), "SerDateToRoute"));

                string toc = UploadToC(site, id);
                using (var cataloger = SiteClient.SignedIn("cataloger", "cataloger", "serials_edit.aspx?RecordID=" + id))
                {
                    cataloger.Post(Values(), null, "EditScreenControl1$createitemforissue");
                    Assert.Contains("Items was updated", cataloger.Html);
                    // 'record' was read before the item was created; SerCatID links the serial to
                    // its catalogue record, and items are looked up by that ID.
                    string catId = record["SerCatID"][0];
                    var items = new XmlDocument();
                    items.LoadXml(cataloger.Get("/ics-wpd/exec/icswppro.dll?AC=QBE_QUERY&XM=1&TN=Items&QY=" + WebUtility.UrlEncode("find ItemCatID=" + catId)));
                    // The new item takes volume 3, issue 1 from the received issue, and its ToC ID
                    // matches the serial's SerToCID.
                    Assert.Equal("3", items.GetElementsByTagName("ItemVolume", "*")[0].InnerText);
                    Assert.Equal("1", items.GetElementsByTagName("ItemIssue", "*")[0].InnerText);
                    Assert.Equal(Entries(Serial(site, id), "SerToCID"), new List<string> { items.GetElementsByTagName("ItemToCID", "*")[0].InnerText });
                }
                // The uploaded image is removed from the site's ToCImages folder so no test file
                // is left behind.
                File.Delete(Path.Combine(SiteContext.Root, "ToCImages", toc));
            }
        }

        [Fact]
        public void RouteListsAreKeptAndTheIssueIsRoutedBySlipByEmailWithItsTableOfContentsAndMarkedRouted()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string title = Unique("Digest");
                string id = SetUpSerial(site, title, 2);
                // QI2 is posted empty, overriding whatever the page's form holds for it, so the
                // search depends on the title.
                site.Search("serials_search.aspx?Type=routemanage&BorrID=3", "QI0", title, "QI2", "");
                site.Post(Values("ReportControl1$SearchResultGrid$ctl02$chkSelection", "on"), null, "ReportControl1$TopActionBar$AddButton");
                // Adding ticks the one result row, and the site reports how many of the selected
                // records had their route list changed.
                Assert.Contains("Route list was updated in 1 of 1 records", site.Html);
                Assert.Equal(new[] { "Pat Quinn" }, Entries(Serial(site, id), "SerRouteList"));
                site.Search("serials_search.aspx?Type=routemanage&BorrID=3", "QI0", title, "QI2", "");
                site.Post(Values("ReportControl1$SearchResultGrid$ctl02$chkSelection", "on"), null, "ReportControl1$TopActionBar$RemoveButton");
                Assert.Empty(Entries(Serial(site, id), "SerRouteList"));

                // A borrower's new name and the borrower's deletion reach the route lists, for a name with an apostrophe too.
                string name = Unique("O'Hara ");
                site.Get("borrower_edit.aspx");
                site.Post(Values("txtBorrName", name), "EditScreenControl1$add");
                // After the add, the redirect URL carries the new borrower's record ID, which is
                // read from the query string.
                string borrower = Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
                site.Get("serials_edit.aspx?RecordID=" + id);
                site.Post(Values("txtSerRouteList", name), "EditScreenControl1$save");
                site.Get("borrower_edit.aspx?RecordID=" + borrower);
                // Renaming the borrower rewrites matching route list entries; the next assertion
                // checks the serial follows the new name.
                site.Post(Values("txtBorrName", name + " Jr"), "EditScreenControl1$save");
                Assert.Equal(new[] { name + " Jr" }, Entries(Serial(site, id), "SerRouteList"));
                // The deletion is posted by the cataloguer on the borrower's edit page; afterwards
                // the name is gone from the serial's route list.
                using (var cataloger = SiteClient.SignedIn("cataloger", "cataloger", "borrower_edit.aspx?RecordID=" + borrower))
                    cataloger.Post(Values(), "EditScreenControl1$delete");
                Assert.Empty(Entries(Serial(site, id), "SerRouteList"));

                site.Get("serials_edit.aspx?RecordID=" + id);
                site.Post(Values("txtSerRouteList", "Priya Patel\r\nTom Brown"), "EditScreenControl1$save");
                site.Post(Values(), null, "EditScreenControl1$checkinserial");
                // Two check-ins receive no.1 and then no.2. SerDateToRoute lists the newer issue
                // first.
                site.Post(Values(), null, "EditScreenControl1$checkinserial");
                site.Post(Values(), "EditScreenControl1$save");
                Assert.Equal(new[] { "1 Feb 2027; v.3 no.2", "1 Jan 2027; v.3 no.1" }, Entries(Serial(site, id), "SerDateToRoute"));
                site.Get("route_print.aspx?RecordID=" + id);
                // The route slip lists the route list names separated by <br /> and shows the
                // title in bold.
                Assert.Contains("Priya Patel<br />Tom Brown", site.Html);
                Assert.Contains("<b>" + title + "</b>", site.Html);

                // A table of contents uploaded on the issue screen is the one the routing e-mail sends.
                string toc = UploadToC(site, id);
                // After a successful upload, the page's script closes the popup window.
                Assert.Contains("window.close()", site.Html);

                DateTime before = DateTime.Now.AddSeconds(-1);
                string subject = Unique("Routing ");
                site.Get("route_email.aspx?RecordID=" + id);
                // Recipients are the route list borrowers' e-mail addresses, joined with "; ".
                Assert.Contains("priya.patel@example.org; tom.brown@example.org", site.Html);
                site.Post(Values("SubjectLine", subject, "Comments", "Please pass it on.", "chkIncludeToC", "on", "chkIncludeImageLink", "on"), "SendEmailButton");
                Assert.Contains("The e-mail was sent", site.Html);
                string mail = MailsSince(before).Single(m => m.Contains("Subject: " + subject));
                // Quotes are removed so the attachment's filename matches whether or not the
                // header quotes it.
                Assert.Contains("filename=" + toc, mail.Replace("\"", ""));
                Assert.Contains("ToCImages/" + toc, Body(mail));
                Assert.Contains("Please pass it on.", Body(mail));
                File.Delete(Path.Combine(SiteContext.Root, "ToCImages", toc));

                site.Search("serials_search.aspx?Type=route", "QI0", title);
                // Posting report option 2, with its own control as the postback target, switches
                // to the batch print page listing both issues to route.
                site.Post(Values("ReportSelection1$ReportOptions", "2"), null, "ReportControl1$ReportSelection1$ReportOptions");
                Assert.Equal("batch_print.aspx", site.Page);
                Assert.Contains("Issue:", site.Html);
                Assert.Contains("1 Jan 2027; v.3 no.1", site.Html);
                Assert.Contains("1 Feb 2027; v.3 no.2", site.Html);
                // Marking as routed clears every route date, so SerDateToRoute ends up with no
                // entries.
                site.Post(Values(), "MarkAsRouted");
                Assert.Contains("The routing dates were cleared", site.Html);
                Assert.Empty(Entries(Serial(site, id), "SerDateToRoute"));
            }
        }

        [Fact]
        public void SerialDetailPopupShowsTheIssuesAndIsLinkedFromTheCatalogueFullDisplay()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "catalog_search.aspx"))
            {
                string title = Unique("Quarterly");
                string id = SetUpSerial(site, title, 1);
                site.Search("catalog_search.aspx", "QI0", title);
                site.Post(Values(), null, "ReportControl1$SearchResultGrid$ctl02$DetailButton");
                // The catalogue full display links to the serial detail popup by SerID.
                Assert.Contains("serials_detail.aspx?SerID=" + id + "&AC=VIEW_DETAIL", site.Html);
                site.Get("serials_detail.aspx?SerID=" + id + "&AC=VIEW_DETAIL");
                Assert.Contains("Title: " + title, site.Html);
                Assert.Contains("Issues expected: 1 Jan 2027; v.3 no.1", site.Html);
                site.Get("serials_detail.aspx");
                // Without a SerID, the popup shows a message instead of a record.
                Assert.Contains("No serial record ID was given", site.Html);
            }
        }

        // Rules: expected dates for each configured frequency over a 12-month duration, volume/issue
        // numbering with rollover, issue-only numbering, and claims offered only for serials with
        // missing issues.
        [Fact]
        public void ExpectedDatesFollowEachFrequency()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string id = NewSerial(Unique("Frequencies"));
                // The numbering boxes are left empty, so every entry is a bare date with no "; v.
                // no." part.
                Func<string, string[]> dates = pattern => Generate(site, id, pattern, "15 Jan 2027", "12");
                var weekly = dates("D7");
                // Fifty-two weeks after the start is one day short of the year's end, so a
                // 12-month span holds 53 weekly entries.
                Assert.Equal(53, weekly.Length);
                Assert.Equal(new[] { "15 Jan 2027", "22 Jan 2027" }, weekly.Take(2));
                Assert.Equal("14 Jan 2028", weekly.Last());
                var monthly = dates("M1");
                Assert.Equal(12, monthly.Length);
                Assert.Equal(new[] { "15 Jan 2027", "15 Feb 2027", "15 Mar 2027" }, monthly.Take(3));
                // Over 12 months, every 2 months gives 6 entries, every 3 months 4, every 6 months
                // 2 and yearly 1; none falls on the anniversary of the start.
                Assert.Equal(new[] { "15 Jan 2027", "15 Mar 2027", "15 May 2027", "15 Jul 2027", "15 Sep 2027", "15 Nov 2027" }, dates("M2"));
                Assert.Equal(new[] { "15 Jan 2027", "15 Apr 2027", "15 Jul 2027", "15 Oct 2027" }, dates("M3"));
                Assert.Equal(new[] { "15 Jan 2027", "15 Jul 2027" }, dates("M6"));
                Assert.Equal(new[] { "15 Jan 2027" }, dates("Y1"));
            }
        }

        [Fact]
        public void IssuesAreNumberedByVolumeWithRolloverOrByIssueOnly()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string id = NewSerial(Unique("Numbering"));
                // Starting at v.9 no.11 with 12 issues per volume gives no.11, then no.12, then
                // rollover to v.10 no.1.
                Assert.Equal(new[] { "1 Nov 2027; v.9 no.11", "1 Dec 2027; v.9 no.12", "1 Jan 2028; v.10 no.1" },
                    Generate(site, id, "M1", "1 Nov 2027", "3", "9", "11", "12"));
                // With no volume, issues are numbered alone from 7 upward.
                Assert.Equal(new[] { "1 Nov 2027; no.7", "1 Dec 2027; no.8" },
                    Generate(site, id, "M1", "1 Nov 2027", "2", "", "7"));
                // A yearly pattern over 12 months yields only the start date, without numbering,
                // because those boxes are empty.
                Assert.Equal(new[] { "1 Nov 2027" },
                    Generate(site, id, "Y1", "1 Nov 2027", "12"));
            }
        }

        [Fact]
        public void ClaimsListOnlySerialsWithMissingIssues()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "serials_search.aspx"))
            {
                string title = Unique("Claimable");
                string id = SetUpSerial(site, title, 2);
                site.Search("serials_search.aspx?Type=claim", "QI0", title);
                // With no missing issues, the claim search finds nothing.
                Assert.Contains("0 record(s) found", site.Html);
                site.Get("serials_edit.aspx?RecordID=" + id);
                // Skipping marks the first expected issue missing, and once saved the serial
                // appears in the claim search with that issue listed under Missing.
                site.Post(Values(), null, "EditScreenControl1$skipmissingserial");
                site.Post(Values(), "EditScreenControl1$save");
                site.Search("serials_search.aspx?Type=claim", "QI0", title);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains("Missing:", site.Html);
                Assert.Contains("1 Jan 2027; v.3 no.1", site.Html);
            }
        }
    }
}
