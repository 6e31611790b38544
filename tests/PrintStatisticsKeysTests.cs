/*
 * Drives batch printing, book labels, the statistics dashboard and user, group and role key
 * management on the running site through SiteClient, and checks in-process the layout and paging
 * rules behind them. Site tests locate postback targets by scraping the returned HTML: Link finds
 * a grid link by row text, and Statistic posts a dashboard command by row position. Tests that
 * need fixed data create loans or catalogue records directly through the textbase classes and
 * delete them in finally blocks, so the shared site returns to its earlier state. Stored key
 * records are read back through the site's own GenieKey SOAP client with KeyRecord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using System.Xml;
using Evdanix.Genie;
using Evdanix.Genie.Components;
using Evdanix.Genie.GenieKeySOAP;
using Evdanix.Genie.Utilities;
using Xunit;

namespace Genie.Tests
{
    // Batch printing, book labels, the statistics dashboard and the user keys on the running site,
    // and the rules they rest on: label positions, page lists, hit counts and key records.
    public class PrintStatisticsKeysTests
    {
        /// <summary>
        /// The dashboard page, also used as the page to land on after signing in.
        /// </summary>
        private const string Stats = "statistics_report.aspx";

        // The __doPostBack target of the link 'text' in the grid row that holds 'row'.
        private static string Link(SiteClient site, string row, string text)
        {
            // Singleline lets a row's markup span several lines; the lazy .*? stops each match at
            // its own closing tag.
            foreach (Match tr in Regex.Matches(site.Html, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline))
            {
                // The rendered link is HTML-encoded as __doPostBack(&#39;target&#39;,&#39;&#39;),
                // so the target is captured up to the first ampersand and must be followed
                // directly by the link text.
                var link = Regex.Match(tr.Value, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">" + text + "<");
                // The first row that contains both the given text and the link is used.
                if (tr.Value.Contains(row) && link.Success)
                    return link.Groups[1].Value;
            }
            // Fails the test when no row matches, so a wrong row text is never posted as an empty
            // target.
            throw new Exception(text + " link not found for " + row);
        }

        // Runs a dashboard command (ViewStats, PrintStats, EmailStats) on the statistic 'label'.
        private static void Statistic(SiteClient site, string label, string command)
        {
            // Reloads the dashboard so the row order used below is current.
            site.Get(Stats);
            // Captures the second cell of each row, which is the statistic's label; the first cell
            // holds its count, as in <td>2</td><td>Two titles</td>.
            var rows = Regex.Matches(site.Html, "<tr>\\s*<td>[^<]*</td><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // The grid command is passed as command$row, for example PrintStats$0 for the first
            // row; a missing label gives row -1.
            site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", command + "$" + rows.IndexOf(label) } }, eventTarget: "StatsGrid");
        }

        /// <summary>
        /// Counts literal occurrences, with the text escaped so that characters such as " are not
        /// read as regex syntax.
        /// </summary>
        private static int Count(string html, string text) => Regex.Matches(html, Regex.Escape(text)).Count;

        private static Dictionary<string, string> Login(string user, string password) =>
            new Dictionary<string, string> { { "UserName", user }, { "UserPass", password } };

        // The stored key record, read with the site's GenieKey SOAP client (through reflection, as this
        // project does not reference System.Web.Services).
        private static GenieKey_recordsettypeRecord KeyRecord(string query)
        {
            // Sets up a request context before the Keys call below.
            SiteContext.Request();
            // Loads the SOAP client type by name from the assembly that holds Keys.
            object service = Activator.CreateInstance(typeof(Keys).Assembly.GetType("Evdanix.Genie.GenieKeySOAP.GenieKey_SOAP"));
            // Calls query(query, null, null, password) with the key textbase password and casts
            // the result to an array of records.
            var found = (GenieKey_recordsettypeRecord[])service.GetType().GetMethod("query").Invoke(service, new object[] { query, null, null, Keys.GetKeyTbPassword() });
            // Returns null when the query finds nothing, which the delete checks rely on.
            return found.FirstOrDefault();
        }

        // A loan of the borrower, due two weeks before today and not returned; returns its ID.
        private static string OverdueLoan(LoanTextbase loans, string borrower, string catalogue, string item)
        {
            // Starts a new empty record that the PutEntriesX calls fill in before AddSingle stores
            // it.
            loans.CreateRecord("");
            loans.PutEntriesX("LoanBorrID", borrower);
            loans.PutEntriesX("LoanCatID", catalogue);
            loans.PutEntriesX("LoanItemBC", item);
            // The due date is 13 days before today, written as day, short English month and
            // four-digit year, the format the due-date query in the first test also uses.
            loans.PutEntriesX("LoanDateDue", DateTime.Today.AddDays(-13).ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture));
            // Returns the new loan's ID, which callers use to delete it.
            return loans.AddSingle();
        }

        [Fact]
        public void BatchPrintLaysOutAStatisticAndAResultSetIntoPagesAndSwitchesReports()
        {
            SiteContext.Request();
            var loans = new LoanTextbase();
            // Guarantees at least one overdue loan, for borrower 2, whatever the seeded data
            // holds.
            string id = OverdueLoan(loans, "2", "3", "B0004");
            try
            {
                using (var site = SiteClient.SignedIn("staff", "staff", Stats))
                {
                    // overdue notices: one page per borrower with overdue loans (Priya Patel, Tom Brown, ...), none for loans not yet due
                    XmlElement open = loans.QueryX("find LoanDateDue < \"" + DateTime.Today.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + "\" not LoanDateReturned = *", new[] { "LoanBorrID" });
                    // Counts the distinct borrowers among unreturned loans due before today; these
                    // are the pages the overdue notice should print.
                    int borrowers = loans.RecordNodes(open).Cast<XmlElement>().Select(r => loans.GetEntriesStringX("LoanBorrID", r)).Distinct().Count();
                    Statistic(site, "Overdue loans", "PrintStats");
                    Assert.Equal("batch_print.aspx", site.Page);
                    // Each page but the last is followed by a page break, so N borrowers give N -
                    // 1 breaks.
                    Assert.Equal(borrowers - 1, Count(site.Html, "PAGE-BREAK-AFTER"));
                    Assert.Contains("Tom Brown", site.Html);
                    Assert.Contains("Back to Statistics", site.Html);

                    // a result set (the query a search or View leaves in the session), printed one record a page
                    int records = new CatalogTextbase().NumRecs(new CatalogTextbase().QueryX("find CatID = *", new[] { "CatID" }));
                    // Viewing the statistic runs its query, which leaves the result set in the
                    // session for the batch print page.
                    Statistic(site, "Catalog records", "ViewStats");
                    site.Get("batch_print.aspx?AC=QBE_QUERY&ReportName=CatalogPrint&TextbaseName=Catalog");
                    // CatalogPrint puts one record on each page, so all catalogue records give one
                    // break fewer than the record count.
                    Assert.Equal(records - 1, Count(site.Html, "PAGE-BREAK-AFTER"));
                    Assert.Contains("Practical Statistics for Librarians", site.Html);
                    Assert.Contains("<option selected=\"selected\" value=\"4\">Print records</option>", site.Html);

                    // the report selection switches to a label layout of the same records
                    site.Post(new Dictionary<string, string> { { "ReportOptions", "3" } }, eventTarget: "ReportSelection1$ReportOptions");
                    // Option 3 of the report list switches to the label page for the same records.
                    Assert.Equal("BookLabel.aspx", site.Page);
                    Assert.Equal(records, Count(site.Html, "_TitleLabel\""));
                }
            }
            finally
            {
                // Removes the loan even when an assertion failed, so other tests see the same
                // overdue set.
                loans.DeleteX("find LoanID = " + id, new[] { "LoanID" });
            }
        }

        [Fact]
        public void TheCartPrintsItsRecordsAndItsLabels()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "GenieAbout.aspx"))
            {
                // Adds records 2 and 5 to the staff cart; Return names the page to go back to
                // afterwards.
                site.Get("CartMethods.aspx?id=2&action=add&Return=catalog_cart.aspx");
                site.Get("CartMethods.aspx?id=5&action=add&Return=catalog_cart.aspx");
                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                site.Post(new Dictionary<string, string> { { "ActionList", "CartPrint" } }, "GoButton");
                Assert.Equal("batch_print.aspx", site.Page);
                // Two records, one per page, give a single page break.
                Assert.Equal(1, Count(site.Html, "PAGE-BREAK-AFTER"));
                Assert.Contains("A Short History of Bridges", site.Html);
                Assert.Contains("Garden Journal", site.Html);

                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                // The TitleLabel action prints one title label per cart record.
                site.Post(new Dictionary<string, string> { { "ActionList", "TitleLabel" } }, "GoButton");
                Assert.Equal("BookLabel.aspx", site.Page);
                Assert.Equal(2, Count(site.Html, "_TitleLabel\""));
            }
        }

        [Fact]
        public void BookLabelsOfTheCartStartAtTheChosenPosition()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "GenieAbout.aspx"))
            {
                site.Get("CartMethods.aspx?id=2&action=add&Return=GenieAbout.aspx");
                site.Get("CartMethods.aspx?id=5&action=add&Return=GenieAbout.aspx");
                // Without a position the labels start at the first place, top left.
                site.Get("BookLabel.aspx?LabelName=TitleLabel");
                Assert.Contains("Back to Cart", site.Html);
                Assert.Contains("Left:0in;Top:0in;", site.Html);
                Assert.Contains("A Short History of Bridges", site.Html);

                // start at label 3: the first label takes the last place of row one, the next starts row two
                site.Post(new Dictionary<string, string> { { "TextBox1", "3" } }, "Submit");
                // The chosen start position is carried in the URL as LabelIndex.
                Assert.Contains("LabelIndex=3", site.Url.Query);
                // Position 3 is the last place of row one (Left 5.250in), so the second label
                // wraps to Left 0, Top 1in.
                Assert.Contains("Left:5.250in;Top:0in;", site.Html);
                Assert.Contains("Left:0in;Top:1in;", site.Html);
                Assert.Contains("value=\"0.2\"", site.Html);
                Assert.Contains("Garden Journal", site.Html);
            }
        }

        [Fact]
        public void StatisticsCountTheRecordsAndViewPrintAndEmailThem()
        {
            SiteContext.Request();
            var catalog = new CatalogTextbase();
            // A catalogue record with a known call number, which the spine labels below must show.
            catalog.CreateRecord("");
            catalog.PutEntriesX("CatTitle", "Statistics Test Title");
            catalog.PutEntriesX("CatCallNumber", "001 STA");
            string id = catalog.AddSingle();
            var loans = new LoanTextbase();
            // An overdue loan for borrower 1, so the overdue e-mail has at least one recipient.
            string loan = OverdueLoan(loans, "1", "1", "B0001");
            try
            {
                using (var site = SiteClient.SignedIn("cataloger", "cataloger", Stats))
                {
                    int records = catalog.NumRecs(catalog.QueryX("find CatID = *", new[] { "CatID" }));
                    // The dashboard count must equal the number of records that find CatID = *
                    // returns.
                    Assert.Matches("<td>" + records + "</td><td>Catalog records</td>", site.Html);

                    Statistic(site, "Catalog records", "ViewStats");
                    // View leads to the catalogue report with the statistic's report name and
                    // Type=Statistics.
                    Assert.Equal(SiteClient.BaseUrl + "catalog_report.aspx?AC=QBE_QUERY&ReportName=CatalogBrief&Type=Statistics&TextbaseName=Catalog", site.Url.AbsoluteUri);

                    // This statistic's print action makes spine labels, one per catalogue record.
                    Statistic(site, "Catalog records", "PrintStats");
                    Assert.Equal("BookLabel.aspx", site.Page);
                    Assert.Equal(records, Count(site.Html, "_SpineLabel\""));
                    Assert.Contains("001 STA", site.Html);

                    // One second of slack, so mails written just after this point pass the
                    // write-time filter below even with coarse file times.
                    DateTime before = DateTime.Now.AddSeconds(-1);
                    Statistic(site, "Overdue loans", "EmailStats");
                    Assert.Matches("[1-9][0-9]* e-mail\\(s\\) sent.", site.Html);
                    // Keeps only the mail files written since this statistic was sent.
                    var mails = Directory.GetFiles("/tmp/genie-mail").Where(f => File.GetLastWriteTime(f) >= before).Select(File.ReadAllText).ToList();
                    // Borrower 1 is Priya Patel, so the overdue loan made above must reach her
                    // address.
                    Assert.Contains(mails, m => m.Contains("To: priya.patel@example.org") && m.Contains("Subject: Overdue library items"));
                }
            }
            finally
            {
                catalog.DeleteX("find CatID = " + id, new[] { "CatID" });
                loans.DeleteX("find LoanID = " + loan, new[] { "LoanID" });
            }
        }

        [Fact]
        public void AnAdministratorSearchesAddsAndDeletesAUserWhoThenSignsIn()
        {
            // Staff may not open the key search page.
            using (var staff = SiteClient.SignedIn("staff", "staff", "key_search.aspx"))
                Assert.Equal("access_denied.aspx", staff.Page);
            // Sam is refused too, even when going straight to the user report.
            using (var staff = SiteClient.SignedIn("sam", "sam", "key_report.aspx?AC=QBE_QUERY&QY=find+KeyType+CT+user&Type=user"))
                Assert.Equal("access_denied.aspx", staff.Page);
            using (var site = SiteClient.SignedIn("alice", "alice", "key_search.aspx"))
            {
                // The page is HTML-decoded first so the browse window's URL can be read from its
                // NewWindow call.
                string browse = Regex.Match(WebUtility.HtmlDecode(site.Html), "NewWindow\\('(/EvdanixBrowse/[^']*QF=KeyGroupName[^']*)'").Groups[1].Value;
                // The group picker, opened for Form1, offers the Circulation group.
                Assert.Contains("pick(&quot;Circulation&quot;)", site.Get(browse + "/&Opener=Form1"));
                site.Get("key_search.aspx");
                // With the login type set to Any and all boxes blank, the site stays on the search
                // page.
                site.Post(new Dictionary<string, string>(), "SubmitButton");    // login type Any, all blank: no rows
                Assert.Contains("Security and Logins", site.Html);
                site.Get("key_search.aspx");
                // Searching for the user type lists the user keys, among them newbie.
                site.Post(new Dictionary<string, string> { { "QI1", "user" } }, "SubmitButton");
                Assert.Equal("key_report.aspx", site.Page);
                Assert.Contains("newbie", site.Html);
                // Adds an editable row; its Update link is found through the row that holds the
                // txtUserName box.
                site.Post(new Dictionary<string, string>(), "AddUserButton");
                site.Post(new Dictionary<string, string> { { "txtUserName", "kim" }, { "ddlUserRoles", "Staff" } }, eventTarget: Link(site, "txtUserName", "Update"));
                Assert.Contains("<td>kim</td>", site.Html);

                using (var kim = new SiteClient())
                {
                    kim.Get("GenieAbout.aspx");
                    // Kim has no password yet, so the first sign-in asks for it to be confirmed.
                    kim.Post(Login("kim", "kim-pass"), "LoginBtn");
                    // Posting the password with its confirmation sets it and completes the
                    // sign-in.
                    kim.Post(new Dictionary<string, string> { { "UserPass", "kim-pass" }, { "ConfirmBox", "kim-pass" } }, "LoginBtn");
                    Assert.Equal("GenieAbout.aspx", kim.Page);
                    // The page shows the role the administrator gave kim.
                    Assert.Contains("(Staff)", kim.Html);
                }

                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>kim</td>", "Delete"));
                Assert.DoesNotContain("<td>kim</td>", site.Html);
                // The key record itself is gone, not only its grid row.
                Assert.Null(KeyRecord("find KeyUserName = 'kim'"));
            }
        }

        [Fact]
        public void LabelsArePlacedAcrossThenDownAndTheBottomRowOfEachSheetHasItsOwnHeight()
        {
            SiteContext.Request();
            var doc = new XmlDocument();
            // Labels 2 by 1 cm, 3 across and 2 down, with a bottom row 1.25 cm tall and a top
            // margin of 1.5 cm.
            doc.LoadXml("<Labels xmlns='www.evdanix.com/genie'><Label Name='Test' LabelSetWidth='2' LabelSetHeight='1' HeightForBottomSets='1.25' NumberAcross='3' NumberDown='2' Unit='cm' TopMargin='1.5'>"
                + "<TextArea Name='Text' Left='0.25' Top='0' Width='1.5' Height='0.5'><Field Name='CatTitle' /></TextArea></Label></Labels>");
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("gen", "www.evdanix.com/genie");
            // Reads the label layout from the element, resolving names through the gen prefix
            // bound above.
            var label = new LabelInfo(doc.SelectSingleNode("gen:Labels/gen:Label", ns), ns);
            var record = new XmlDocument();
            record.LoadXml("<inm:Record xmlns:inm='http://www.evdanix.com/webpublisher/query'><inm:CatTitle>T</inm:CatTitle></inm:Record>");

            // Builds the label for a given position and returns its outer panel.
            Func<int, Panel> place = index =>
            {
                var control = new BookLabelControl();
                control.CreateControls(label, index, record.DocumentElement, null, "Catalog");
                return (Panel)control.Controls[0];
            };
            // Joins the panel's Left, Top, Width and Height styles so a single string can be
            // compared.
            Func<Panel, string> at = p => p.Style["Left"] + " " + p.Style["Top"] + " " + p.Style["Width"] + " " + p.Style["Height"];

            // The margin of 1.5 cm is reported as 15.0 mm.
            Assert.Equal("15.0", label.TopMargin); // a sheet in cm has its margins in mm
            Assert.Equal("0cm 0cm 1.75cm 1cm", at(place(0)));
            // Position 2 is the third across: 2 × 2 cm gives Left 4cm.
            Assert.Equal("4cm 0cm 1.75cm 1cm", at(place(2)));
            // Position 4 is row 1, column 1 of the first sheet: Left 2cm, Top 1cm, and the
            // bottom-row height of 1.25cm.
            Assert.Equal("2cm 1cm 1.75cm 1.25cm", at(place(4)));   // bottom row of the first sheet
            // Position 6 starts the second sheet, whose first row is placed at Top 2cm.
            Assert.Equal("0cm 2cm 1.75cm 1cm", at(place(6)));      // first label of the second sheet
            // Position 10 is 6 + 4: column 1 and bottom row of the second sheet, so Left 2cm, Top
            // 2 + 1 = 3cm.
            Assert.Equal("2cm 3cm 1.75cm 1.25cm", at(place(10)));
            // The text area's first label holds the record's CatTitle.
            Assert.Contains("T", ((Label)place(0).Controls[0].Controls[0]).Text);
        }

        [Fact]
        public void PrintPagesBreakPerGroupPerRecordOrNotAtAll()
        {
            SiteContext.Request();
            // Builds a three-record result set with IDs 1 to 3 and field values Ann, Ann and Bob.
            Func<string, string, XmlDocument> result = (id, field) =>
            {
                var doc = new XmlDocument();
                string records = "";
                string[] values = { "Ann", "Ann", "Bob" };
                for (int i = 0; i < values.Length; i++)
                    records += "<inm:Record setEntry='" + i + "'><inm:" + id + ">" + (i + 1) + "</inm:" + id + "><inm:" + field + ">" + values[i] + "</inm:" + field + "></inm:Record>";
                doc.LoadXml("<?xml version='1.0' encoding='utf-8'?><inm:Results xmlns:inm='http://www.evdanix.com/webpublisher/query'><inm:Recordset setCount='3'>" + records + "</inm:Recordset></inm:Results>");
                return doc;
            };
            // Counts the inm:Record elements on each page document.
            Func<System.Collections.ArrayList, int[]> sizes = pages =>
                pages.Cast<XmlDocument>().Select(d => d.GetElementsByTagName("Record", "http://www.evdanix.com/webpublisher/query").Count).ToArray();

            // LoanOverdueNotice groups by borrower with page breaks: one page per borrower
            XmlDocument notices = result("LoanID", "BorrName.LoanBorrID");
            // The grouped report's data is adjusted before it is split into pages.
            Utils.AdjustGroupByData(notices, "Loans", "LoanOverdueNotice");
            // The two Ann records share a page and Bob gets his own.
            Assert.Equal(new[] { 2, 1 }, sizes(Utils.CreatePageList("Loans", "LoanOverdueNotice", notices)));
            // CatalogPrint breaks pages without a group: one page per record
            Assert.Equal(new[] { 1, 1, 1 }, sizes(Utils.CreatePageList("Catalog", "CatalogPrint", result("CatID", "CatTitle"))));
            // OrdersFull has no page breaks: a single page
            Assert.Equal(new[] { 3 }, sizes(Utils.CreatePageList("Orders", "OrdersFull", result("OrdID", "OrdCatTitle"))));
        }

        [Fact]
        public void EachStatisticCountsItsQueryAndOffersOnlyTheActionsItHasRecordsAndConfigurationFor()
        {
            // Writes a German statistics file into the site's config folder; the de-DE locale
            // cookie set below selects it.
            string config = Path.Combine(SiteContext.Root, "ConfigFiles", "Statistics.de-DE.config");
            File.WriteAllText(config, "<Statistics xmlns='http://www.evdanix.com/genie'>"
                + "<Statistic><Label>Two titles</Label><Textbase>Catalog</Textbase><Query>find CatID = 1 / 2</Query>"
                + "<View Report='CatalogBrief'>catalog_report.aspx</View><Print Label='SpineLabel'>BookLabel.aspx</Print></Statistic>"
                + "<Statistic><Label>Bridges</Label><Textbase>Catalog</Textbase><Query>find CatTitle ct bridges</Query><View>catalog_report.aspx</View></Statistic>"
                + "<Statistic><Label>None</Label><Textbase>Catalog</Textbase><Query>find CatID = 999</Query><View>catalog_report.aspx</View></Statistic>"
                + "<Statistic><Label>Broken</Label><Textbase>Catalog</Textbase><Query>find (CatID</Query><View>catalog_report.aspx</View></Statistic>"
                + "</Statistics>");
            try
            {
                using (var site = new SiteClient())
                {
                    // The cookie must be present before the first request so the dashboard is
                    // built in de-DE.
                    site.Cookies.Add(new Uri(SiteClient.BaseUrl), new Cookie("UserLocale", "de-DE"));
                    site.Get(Stats);
                    // The dashboard asks for sign-in first and returns to itself afterwards.
                    site.Post(Login("staff", "staff"), "LoginBtn");
                    // Takes the Two titles row up to its closing tag, so the action checks below
                    // look only at that row.
                    string row = Regex.Match(site.Html, "<td>Two titles</td>.*?</tr>", RegexOptions.Singleline).Value;

                    Assert.Contains("<td>2</td><td>Two titles</td>", site.Html);
                    // A statistic with records offers View, and Print because it names a label;
                    // with no e-mail setting it offers no E-mail.
                    Assert.Contains("ViewStats$0", row);
                    Assert.Contains("PrintStats$0", row);
                    Assert.DoesNotContain("EmailStats", row);
                    Assert.Contains("<td>1</td><td>Bridges</td>", site.Html);
                    Assert.Contains("<td>0</td><td>None</td>", site.Html);
                    // The None statistic (row 2) has no records, so it has no View link.
                    Assert.DoesNotContain("ViewStats$2", site.Html);
                    // A query that fails to parse is counted as -1, gets no links and shows an
                    // error.
                    Assert.Contains("<td>-1</td><td>Broken</td>", site.Html);
                    Assert.DoesNotContain("ViewStats$3", site.Html);
                    Assert.Contains("Error searching Catalog", site.Html);
                }
            }
            finally
            {
                // Deletes the file even if an assertion failed, so later tests are not given these
                // statistics.
                File.Delete(config);
            }
        }

        [Fact]
        public void KeyRecordsKeepTheBorrowerIdARoleOrAGroupAndAResetPasswordIsCleared()
        {
            using (var site = SiteClient.SignedIn("admin", "admin", "key_report.aspx?AC=QBE_QUERY&QY=find+KeyType+CT+group&Type=group"))
            {
                site.Post(new Dictionary<string, string>(), "AddGroupButton");
                // Finds the new row's name box by its generated grid name.
                string nameBox = Regex.Match(site.Html, "name=\"(GroupResultGrid\\$ctl\\d+\\$ctl\\d+)\"").Groups[1].Value;
                // Updating the group without a constraint is refused.
                site.Post(new Dictionary<string, string> { { nameBox, "Reference" }, { "ddlGroupRoles", "Catalogers" } }, eventTarget: Link(site, "txtConstraint", "Update"));
                Assert.Contains("constraint is required.", site.Html);
                site.Post(new Dictionary<string, string> { { nameBox, "Reference" }, { "ddlGroupRoles", "Catalogers" }, { "txtConstraint", "Catalog,AND,CatLocation,='Main'" } }, eventTarget: Link(site, "txtConstraint", "Update"));
                // The stored group keeps the role chosen for it.
                Assert.Equal("Catalogers", KeyRecord("find KeyGroupName = 'Reference'").KeyGroupRole);

                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyType+CT+user&Type=user");
                site.Post(new Dictionary<string, string>(), "AddUserButton");
                // The borrower is given by name; the stored key holds that borrower's ID.
                var user = new Dictionary<string, string> { { "txtUserName", "lee" }, { "ddlGroups", "Reference" }, { "ddlUserRoles", "Staff" }, { "txtBorrID", "Priya Patel" } };
                site.Post(user, eventTarget: Link(site, "txtUserName", "Update"));
                // A user may have either a group or a role, not both, so the update is refused.
                Assert.Contains("Choose a group or a role, not both.", site.Html);
                user["ddlUserRoles"] = "";
                site.Post(user, eventTarget: Link(site, "txtUserName", "Update"));
                var lee = KeyRecord("find KeyUserName = 'lee'");
                // The stored key holds the group, no role, borrower ID 1 for Priya Patel, and no
                // password yet.
                Assert.Equal(new[] { "Reference", "", "1", "" }, new[] { lee.KeyUserGroup, lee.KeyUserRole, lee.KeyBorrID, lee.KeyUserPassword });
                Assert.Contains("<td>Priya Patel</td>", site.Html);

                using (var signIn = new SiteClient())
                {
                    signIn.Get("GenieAbout.aspx");
                    signIn.Post(Login("lee", "lee-pass"), "LoginBtn");
                    // The first sign-in sets lee's password through the confirmation step.
                    signIn.Post(new Dictionary<string, string> { { "UserPass", "lee-pass" }, { "ConfirmBox", "lee-pass" } }, "LoginBtn");
                    // A group member is shown with the group and the group's role.
                    Assert.Contains("(Reference, Catalogers)", signIn.Html);
                }
                // The password chosen at first sign-in is now stored.
                Assert.NotEqual("", KeyRecord("find KeyUserName = 'lee'").KeyUserPassword);

                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyUserName+CT+lee&Type=user");
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>lee</td>", "Edit"));
                // The borrower browse link passes the generated ID of the txtBorrID box as QI.
                Assert.Contains("QI=" + Regex.Match(site.Html, "id=\"(\\w*txtBorrID\\w*)\"").Groups[1].Value + "&", site.Html);
                site.Post(new Dictionary<string, string>(), "ResetPasswordButton");
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "txtUserName", "Update"));
                // Resetting and updating leaves the password empty, so the next sign-in will ask
                // for a new one.
                Assert.Equal("", KeyRecord("find KeyUserName = 'lee'").KeyUserPassword);

                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyGroupName+CT+Reference&Type=group");
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>Reference</td>", "Delete"));
                // A group that still has users cannot be deleted.
                Assert.Contains("This group cannot be deleted because it still has users.", site.Html);
                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyUserName+CT+lee&Type=user");
                // Deleting the user first makes the group deletion below succeed.
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>lee</td>", "Delete"));
                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyGroupName+CT+Reference&Type=group");
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>Reference</td>", "Delete"));
                Assert.Null(KeyRecord("find KeyGroupName = 'Reference'"));

                // a role keeps its name; its login and plain password change
                site.Get("key_report.aspx?AC=QBE_QUERY&QY=find+KeyType+CT+role&Type=role");
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>Public</td>", "Edit"));
                // Collects the edit row's boxes in page order; the second one is the role's
                // password.
                string[] boxes = Regex.Matches(site.Html, "name=\"(RoleResultGrid\\$ctl\\d+\\$ctl\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                // Only the password is changed; the role name stays Public.
                site.Post(new Dictionary<string, string> { { boxes[1], "public2" } }, eventTarget: Link(site, "<td>Public</td>", "Update"));
                Assert.Equal("public2", KeyRecord("find KeyRoleName = Public").KeyRolePassword);
                site.Post(new Dictionary<string, string>(), eventTarget: Link(site, "<td>Public</td>", "Edit"));
                // Sets the password back to public, so the change does not outlast this test on
                // the shared site.
                site.Post(new Dictionary<string, string> { { boxes[1], "public" } }, eventTarget: Link(site, "<td>Public</td>", "Update"));
                Assert.Equal("public", KeyRecord("find KeyRoleName = Public").KeyRolePassword);
            }
        }
    }
}
