/*
 * Drives the library's circulation desk on a running site through SiteClient, mostly signed in as
 * staff. Each test makes its own borrowers, items and loans under a fresh word from Unique. It
 * then posts the desk's forms and checks the HTML replies and the records read back with Wpp
 * queries. AddItem uses its own cataloguer session, and Mails reads the mail files the site wrote.
 * The last test calls the library code in this process, reaching the config reader by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Evdanix.Genie.Utilities;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The circulation desk on the running site, signed in as staff, on borrowers, items and loans
    // each test enters itself; then the rules they rest on, run in this process.
    public class CirculationTests
    {
        /// <summary>
        /// Today's date in the "d MMM yyyy" form, such as "5 Mar 2027". Date values read back from
        /// records through Field are compared against it.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("d MMM yyyy");

        /// <summary>
        /// A date shifted by the given number of days, in the same form: Day(-6) is six days ago
        /// and Day(28) is four weeks ahead. It is used both to enter loan dates and to predict due
        /// dates.
        /// </summary>
        private static string Day(int days) => DateTime.Today.AddDays(days).ToString("d MMM yyyy");

        // Adds a borrower on the edit screen and returns its ID.
        private static string AddBorrower(SiteClient site, string name, string email = "")
        {
            // The form is fetched first so that the post below goes back to the borrower edit
            // screen.
            site.Get("borrower_edit.aspx");
            site.Post(Values("txtBorrName", name, "txtBorrEmail", email), "EditScreenControl1$add");
            // After an add the site lands on a URL whose query carries RecordID. If no RecordID is
            // present, the failed match yields an empty string rather than throwing.
            return Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
        }

        // A new copy of the catalogue record 5 with the given barcode, made by a cataloguer.
        private static void AddItem(string barcode)
        {
            // A separate cataloguer session is opened just for this and disposed at once, so the
            // caller's session and current page are left as they were.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                site.Get("items_generate.aspx?CatalogID=5");
                // Asks the generate screen for one copy of record 5 and gives it the barcode.
                site.Post(Values("txtnumberofitems", "1", "txtItemBarCode", barcode), "EditScreenControl1$createitems");
            }
        }

        /// <summary>
        /// The extra arguments in more are name/value pairs for further form boxes, such as a
        /// back-dated loan or due date. The loan term defaults to "14".
        /// </summary>
        private static void CheckOut(SiteClient site, string borrower, string items, string term = "14", params string[] more)
        {
            site.Get("loans_checkout.aspx");
            var values = Values(more);
            // The borrower, barcodes and term are written after the extra pairs, so they win over
            // any same-named box passed in more.
            values["txtLoanBorrID"] = borrower;
            values["txtLoanItemBC"] = items;
            values["txtLoanTerm"] = term;
            site.Post(values, "EditScreenControl1$checkout");
        }

        // The name of the check box of the result row that holds the text (the last one before it).
        private static string RowBox(SiteClient site, string text, string box) =>
            Regex.Matches(site.Html.Substring(0, site.Html.IndexOf(text)), "name=\"([^\"]*" + box + ")\"").Cast<Match>().Last().Groups[1].Value;

        // The text bodies of the mails the site dropped in the pickup folder since 'since'.
        private static string[] Mails(DateTime since) =>
            Directory.GetFiles("/tmp/genie-mail", "*.eml").Where(f => File.GetLastWriteTimeUtc(f) >= since).Select(f =>
            {
                // The raw mail is split at the first blank line: parts[0] holds the headers and
                // the rest is rejoined as the body. Any later blank lines in the body become
                // single newlines.
                var parts = Regex.Split(File.ReadAllText(f), "\r?\n\r?\n");
                string body = string.Join("\n", parts.Skip(1));
                // Quoted-printable bodies first lose their soft line breaks ("=" at a line end).
                // Then each "=XX" hex pair becomes one character, so "=3D" turns back into "=".
                if (parts[0].Contains("quoted-printable"))
                    body = Regex.Replace(Regex.Replace(body, "=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                // Base64 bodies are decoded as UTF-8 after all whitespace is removed. The headers
                // are kept in front so callers can match lines such as "To: ...".
                return parts[0] + "\n" + (parts[0].Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s", ""))) : body);
            }).ToArray();

        /// <summary>
        /// Exercises borrower add, edit and delete. A borrower named by a reserve cannot be
        /// deleted.
        /// </summary>
        [Fact]
        public void BorrowersAreAddedEditedRefusedWithoutANameAndDeletedOnlyWhenNoLoanOrReserveNamesThem()
        {
            string word = Unique("Reader");
            using (var staff = SiteClient.SignedIn("staff", "staff"))
            {
                staff.Get("borrower_edit.aspx");
                // A borrower number with no name must be refused with the required-name message.
                staff.Post(Values("txtBorrNumber", word), "EditScreenControl1$add");
                Assert.Contains("Name is required.", staff.Html);
                string id = AddBorrower(staff, word + " Held");
                Assert.Contains("The record was added.", staff.Html);
                // The save posts from the screen the add left open, so it updates the Held
                // borrower just added.
                staff.Post(Values("txtBorrDepartment", "Physics"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", staff.Html);
                AddBorrower(staff, word + " Free");
                staff.Get("reserves_edit.aspx?CatalogID=5");
                // A reserve on record 5 now names Held, which is what later blocks its deletion.
                staff.Post(Values("txtResBorrID", word + " Held"), "EditScreenControl1$add");
                staff.Search("borrower_search.aspx", "QI0", word + "*");
                // The word + "*" search matches only the Held and Free borrowers made above.
                Assert.Contains("2 record(s) found", staff.Html);
                Assert.Contains("Physics", staff.Html);
                Assert.DoesNotContain("Delete Selected", staff.Html);   // staff may not delete borrowers
            }
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                site.Search("borrower_search.aspx", "QI0", word + "*");
                // RowBox takes the last box named like chkSelection before each name's first
                // appearance, which is that name's row.
                string held = RowBox(site, word + " Held", "chkSelection"), free = RowBox(site, word + " Free", "chkSelection");
                // Held's box is rendered disabled because of its reserve.
                Assert.Matches("name=\"" + Regex.Escape(held) + "\" disabled", site.Html);
                // Both boxes are posted as ticked, yet only Free goes, hence one deletion.
                site.Post(Values(held, "on", free, "on"), null, "ReportControl1$TopActionBar$BatchDelete");
                Assert.Contains("1 record(s) deleted.", site.Html);
                Assert.Contains(word + " Held", site.Wpp("Borrower", "find BorrName ct " + word));
                Assert.DoesNotContain(word + " Free", site.Html);

                string gone = AddBorrower(site, word + " Gone");
                // Deletes from the edit screen that the add left open, not from a result list.
                site.Post(Values(), "EditScreenControl1$delete");
                // An empty result has no BorrID element.
                Assert.DoesNotContain("<inm:BorrID>", site.Wpp("Borrower", "find BorrID = " + gone));
            }
        }

        /// <summary>
        /// Covers check out through the desk screen: the term and due date, the borrower preview,
        /// several barcodes at once, and each refusal message.
        /// </summary>
        [Fact]
        public void CheckOutLendsTheScannedItemsForTheTermAndReportsWhatIsWrong()
        {
            string word = Unique("Co"), first = Unique("CO"), second = Unique("CO");
            AddItem(first);
            AddItem(second);
            using (var site = SiteClient.SignedIn("staff", "staff"))
            {
                AddBorrower(site, word + " Reader");
                AddBorrower(site, word + " Twin");
                site.Get("loans_checkout.aspx");
                // WebForm_TextBoxKeyHandler is the ASP.NET script that submits a form on Enter.
                // The barcode area must not carry it, so that several barcodes can be typed one
                // per line.
                Assert.DoesNotMatch("<textarea[^>]*WebForm_TextBoxKeyHandler", site.Html);
                // Posting back with the term box as event target makes the page fill in the due
                // date, today plus seven days.
                site.Post(Values("txtLoanTerm", "7"), null, "EditScreenControl1$txtLoanTerm");
                Assert.Contains("value=\"" + Day(7) + "\"", site.Html);
                site.Post(Values("txtLoanBorrID", word + " Reader"), null, "EditScreenControl1$viewborrower");
                Assert.Contains(word + " Reader", site.Html);
                // Two barcodes on separate lines in one box create two loans in one post.
                site.Post(Values("txtLoanItemBC", first + "\r\n" + second), "EditScreenControl1$checkout");
                Assert.Contains("2 Loans record(s) added.", site.Html);
                string loans = site.Wpp("Loans", "find LoanItemBC = " + first + " / " + second);
                // Both loans must be due at today + 7, the term set before.
                Assert.Equal(2, Regex.Matches(loans, "<inm:LoanDateDue>" + Day(7) + "<").Count);
                // No returned date may have any text, so both loans are open.
                Assert.DoesNotMatch("<inm:LoanDateReturned>[^<]", loans);

                // A term of "0" is refused as missing, just like an unknown borrower.
                CheckOut(site, word + " Nobody", "NOPE" + word, "0");
                Assert.Contains("No borrower matches this entry.", site.Html);
                Assert.Contains("Loan term is required.", site.Html);
                // The wildcard matches both Reader and Twin, so the borrower is ambiguous.
                CheckOut(site, word + "*", first);
                Assert.Contains("More than one borrower matches this entry.", site.Html);
                CheckOut(site, word + " Reader", "NOPE" + word);
                Assert.Contains("NOPE" + word + " was not found.", site.Html);

                site.Get("loans_checkout.aspx");
                // B0001 carries a seed reserve, which the reserves view reports.
                site.Post(Values("txtLoanItemBC", "B0001"), null, "EditScreenControl1$viewreserves");
                Assert.Contains("reserved by Tom Brown", site.Html);
            }
        }

        /// <summary>
        /// Checks that check in sets the returned date and reports unknown barcodes. It also checks
        /// that the reply links to the reserves waiting on the item's record.
        /// </summary>
        [Fact]
        public void CheckInClosesTheLoansAndLinksTheWaitingReserves()
        {
            string word = Unique("Ci"), item = Unique("CI");
            AddItem(item);
            using (var site = SiteClient.SignedIn("staff", "staff"))
            {
                AddBorrower(site, word + " Reader");
                AddBorrower(site, word + " Waiting");
                CheckOut(site, word + " Reader", item);
                site.Get("reserves_edit.aspx?CatalogID=5");
                // The item is a copy of record 5, so this reserve is waiting on it when it comes
                // back.
                site.Post(Values("txtResBorrID", word + " Waiting"), "EditScreenControl1$add");

                site.Get("loans_checkin.aspx");
                // An empty check in is refused before any loan is looked at.
                site.Post(Values(), "EditScreenControl1$checkin");
                Assert.Contains("Please enter at least one item to check in.", site.Html);
                // One real barcode and one unknown one: the known loan is closed and the unknown
                // one is listed.
                site.Post(Values("txtLoanItemBC", item + "\r\nNOPE" + word), "EditScreenControl1$checkin");
                Assert.Contains("No open loans were found for: NOPE" + word, site.Html);
                Assert.Contains("1 loan(s) checked in.", site.Html);
                // The href is HTML-encoded in the page (for example &amp;), so it is decoded
                // before being fetched.
                var link = WebUtility.HtmlDecode(Regex.Match(site.Html, "<a href=\"([^\"]*)\"[^>]*>Check for reserves").Groups[1].Value);
                Assert.Equal(Today, Field(site.Wpp("Loans", "find LoanItemBC = " + item), "LoanDateReturned"));
                // The reserves page behind the link lists the Waiting borrower.
                Assert.Contains(word + " Waiting", site.Get(link));
            }
        }

        /// <summary>
        /// Exercises loan search, the detail view, renewal and the edit screen, all on a single
        /// loan made here.
        /// </summary>
        [Fact]
        public void LoansAreSearchedShownRenewedAndEdited()
        {
            string word = Unique("Ln"), item = Unique("LN");
            AddItem(item);
            using (var site = SiteClient.SignedIn("staff", "staff"))
            {
                AddBorrower(site, word + " Reader");
                CheckOut(site, word + " Reader", item);
                site.Search("loans_search.aspx", "QI2", item);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains(word + " Reader", site.Html);
                // Opens the detail view of the first result row through its DetailButton postback
                // target.
                site.Post(Values(), null, site.Targets("DetailButton")[0]);
                Assert.Contains("Loan term: ", site.Html);

                // The renew mode of the same search screen, queried on a different box.
                site.Search("loans_search.aspx?Type=renew", "QI1", item);
                // Renews the ticked row for 28 days, so it is due at Day(28) and marked as renewed
                // today.
                site.Post(Values(RowBox(site, item, "chkSelection"), "on", "SelectList", "28"), null, "ReportControl1$TopActionBar$RenewItems");
                Assert.Contains("The selected loans were renewed.", site.Html);
                string loan = site.Wpp("Loans", "find LoanItemBC = " + item);
                Assert.Equal(Day(28), Field(loan, "LoanDateDue"));
                Assert.Equal(Today, Field(loan, "LoanDateRenewed"));

                site.Get("loans_edit.aspx");
                // Without a RecordID the loan edit screen sends the user to the check out screen.
                Assert.Equal("loans_checkout.aspx", site.Page);
                site.Get("loans_edit.aspx?RecordID=" + Field(loan, "LoanID"));
                // The loan was made today, so a new term of 7 puts the due date at Day(7).
                site.Post(Values("txtLoanTerm", "7", "txtLoanNotes", "Rang " + word), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);
                loan = site.Wpp("Loans", "find LoanItemBC = " + item);
                Assert.Equal(Day(7), Field(loan, "LoanDateDue"));
                Assert.Equal("Rang " + word, Field(loan, "LoanNotes"));
            }
        }

        /// <summary>
        /// Tests overdue notices: the overdue search boxes, mailing one notice per borrower from
        /// the report, printing, and the single-loan e-mail screen.
        /// </summary>
        [Fact]
        public void OverdueNoticesAreMailedPerBorrowerPrintedAndSentForOneLoan()
        {
            string word = Unique("Od"), item = Unique("OD"), other = Unique("OD"), third = Unique("OD"), mail = word.ToLower() + "@example.org";
            AddItem(item);
            AddItem(other);
            AddItem(third);
            // One second early, so a mail file written in the same second as this start still
            // passes the write-time filter in Mails.
            var start = DateTime.UtcNow.AddSeconds(-1);
            using (var site = SiteClient.SignedIn("staff", "staff"))
            {
                AddBorrower(site, word + " Late", mail);
                AddBorrower(site, word + " Early", "early" + mail);
                // Loaned 20 days ago and due 6 days ago, so this loan is 6 days overdue.
                CheckOut(site, word + " Late", item, "14", "txtLoanDateLoaned", Day(-20), "txtLoanDateDue", Day(-6));
                CheckOut(site, word + " Early", other, "14", "txtLoanDateLoaned", Day(-20), "txtLoanDateDue", Day(-6));   // between two loans of Late's
                CheckOut(site, word + " Late", third, "14", "txtLoanDateLoaned", Day(-20), "txtLoanDateDue", Day(-6));
                // the boxes as the Overdue check box's script fills them
                site.Search("loans_search.aspx", "QI2", item, "QI3", "<\"" + Today + "\"", "QB4", "NOT", "QI4", "=*");
                // Due before today and no returned date: the loan is found.
                Assert.Contains("1 record(s) found", site.Html);
                // A due date equal to the bound is not found, so the "<" test is strict.
                site.Search("loans_search.aspx", "QI2", item, "QI3", "<\"" + Day(-6) + "\"", "QB4", "NOT", "QI4", "=*");
                Assert.Contains("0 record(s) found", site.Html);

                site.Get("statistics_report.aspx");
                // Collects the second cell of each statistics row. The row's position serves as
                // the ViewStats argument that opens that report.
                var rows = Regex.Matches(site.Html, "<tr>\\s*<td>[^<]*</td><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                site.Post(Values("__EVENTARGUMENT", "ViewStats$" + rows.IndexOf("Overdue loans")), null, "StatsGrid");
                Assert.Equal("loansoverdue_report.aspx", site.Page);
                // Late's box is kept for the print step below, which sends it alone.
                string box = RowBox(site, word + " Late", "CheckBox2");
                // Ticks every CheckBox2 whose name shows up before the word on the same line,
                // since "." does not cross newlines. That covers all three loans, and one notice
                // goes to each of the two borrowers.
                site.Post(Regex.Matches(site.Html, "name=\"([^\"]*CheckBox2)\".*" + word).Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => "on"), "GoButton");
                Assert.Contains("Overdue notices for 3 item(s) were sent to 2 borrower(s).", site.Html);
                // Late's two loans go in one mail, so exactly one mail goes to Late's address.
                Assert.Single(Mails(start), m => m.Contains("To: " + mail) && m.Contains("Garden Journal"));
                site.Post(Values(box, "on"), "PrintButton");
                Assert.Equal("batch_print.aspx", site.Page);
                Assert.Contains(word + " Late", site.Html);

                string id = Field(site.Wpp("Loans", "find LoanItemBC = " + item), "LoanID");
                site.Get("overdue_email.aspx?LoanID=" + id);
                Assert.Contains(mail, site.Html);
                // A malformed address is refused and shown back.
                site.Post(Values("ToLine", "not-an-address"), "SendEmailButton");
                Assert.Contains("Invalid e-mail address: not-an-address", site.Html);
                site.Post(Values("ToLine", mail, "OverdueComments", "Please return " + word), "SendEmailButton");
                // A successful send replies with a script that closes the popup window.
                Assert.Contains("window.close()", site.Html);
                Assert.Contains(Mails(start), m => m.Contains("Please return " + word) && m.Contains("Garden Journal</b>"));
            }
            // A new session that opens the report directly has run no search, so it lists nothing.
            using (var fresh = SiteClient.SignedIn("staff", "staff", "loansoverdue_report.aspx"))   // no search in this visit
                Assert.Contains("0 record(s) found", fresh.Html);
        }

        /// <summary>
        /// Covers placing a reserve on record 5, seeing it in the Active reserves report, and
        /// canceling it from the record's reserve list.
        /// </summary>
        [Fact]
        public void ReservesArePlacedListedAndCanceledOnACatalogueRecord()
        {
            string word = Unique("Rs");
            using (var site = SiteClient.SignedIn("staff", "staff"))
            {
                string id = AddBorrower(site, word + " Reader");
                site.Get("reserves_edit.aspx?CatalogID=5");
                // A borrower entry that matches no one is refused.
                site.Post(Values("txtResBorrID", word + " Nobody"), "EditScreenControl1$add");
                Assert.Contains("is not valid.", site.Html);
                site.Post(Values("txtResBorrID", word + " Reader"), "EditScreenControl1$add");
                Assert.Contains("The record was added.", site.Html);
                Assert.Contains(word + " Reader", site.Html);

                site.Get("statistics_report.aspx");
                var rows = Regex.Matches(site.Html, "<tr>\\s*<td>[^<]*</td><td>([^<]*)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                // Opens the report by the position of its row in the statistics grid, as in the
                // overdue test.
                site.Post(Values("__EVENTARGUMENT", "ViewStats$" + rows.IndexOf("Active reserves")), null, "StatsGrid");
                Assert.Equal("reserves_report.aspx", site.Page);
                Assert.Contains(word + " Reader", site.Html);

                site.Get("reserves_edit.aspx?CatalogID=5");
                // Takes the page from the first appearance of the word, so the first postback
                // after it is this reserve's Cancel link.
                string after = site.Html.Substring(site.Html.IndexOf(word));
                string cancel = Regex.Match(after, "__doPostBack\\(&#39;([^&]*)&#39;").Groups[1].Value;
                Assert.Contains("<a href=\"javascript:__doPostBack(&#39;" + cancel + "&#39;,&#39;&#39;)\">Cancel</a>", after);   // the empty boxes are not validated
                // Posts with that link's control as event target and no form values.
                site.Post(Values(), null, cancel);
                Assert.DoesNotContain(word + " Reader", site.Html);
                // The reserve is kept with the status "canceled", not removed.
                Assert.Equal("canceled", Field(site.Wpp("Reserves", "find ResBorrID = " + id), "ResStatus"));
            }
        }

        /// <summary>
        /// Runs library code in this process: the loan term map, reserve checks, the overdue query
        /// builder, address checks and the notice templates.
        /// </summary>
        [Fact]
        public void LoanTermsReserveChecksOverdueQueriesAddressesAndTemplates()
        {
            SiteContext.Request();
            // The config type is looked up by name on the Utils assembly and called through
            // reflection.
            var config = typeof(Utils).Assembly.GetType("Evdanix.Genie.Utilities.GenieAppConfig");
            var terms = (System.Data.DataTable)config.GetMethod("GetLoanTermMap").Invoke(config.GetProperty("Instance").GetValue(null), new object[] { false });
            // The first column lists the terms in map order: 0, 14, 7, 28.
            Assert.Equal(new[] { "0", "14", "7", "28" }, terms.Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
            // The row for the 14-day term has "true" in its third column.
            Assert.Equal("true", terms.Rows[1][2]);

            Assert.True(Utils.IsActiveReserve("B0003", "2"));    // seed title reserve on record 2
            Assert.True(Utils.IsActiveReserve("B0001", "1"));    // seed item reserve on B0001
            Assert.False(Utils.IsActiveReserve("S0001", "4"));

            // The encoded query is what the Overdue search sends: %3c%22 is <" and %3d* is =*.
            // QB4=NOT joins the two conditions into the Find shown.
            Assert.Contains("<QY><![CDATA[Find ((('LoanDateDue') <\"14 Dec 2026\") NOT (('LoanDateReturned') =*))]]></QY>",
                Utils.BuildXmlQueryInput("Loans", "QF3=LoanDateDue&QI3=%3c%2214+Dec+2026%22&QB4=NOT&QF4=LoanDateReturned&QI4=%3d*&", "", ""));

            Assert.True(EmailUtil.ValidateEmailAddress("reader@example.org"));
            // A list separated by semicolons passes when every address in it is valid.
            Assert.True(EmailUtil.ValidateEmailAddress("a@example.org; b@example.org"));
            // An address whose domain has no dot is refused.
            Assert.False(EmailUtil.ValidateEmailAddress("library@localhost"));
            Assert.False(EmailUtil.ValidateEmailAddress("not-an-address"));
            Assert.False(EmailUtil.ValidateEmailAddress(""));

            // GetActiveTemplate returns a file path, which is checked to be under ConfigFiles and
            // then read.
            string single = ResUtil.GetActiveTemplate("OverdueEmailTemplate.htm"), batch = ResUtil.GetActiveTemplate("OverdueEmailBatch.htm");
            Assert.EndsWith(Path.Combine("ConfigFiles", "OverdueEmailTemplate.htm"), single);
            // Each token the single-loan notice uses must be present in the template.
            foreach (var token in new[] { "[Title]", "[Overdue Comments]", "[LibraryName]", "[E-mail]", "[Address]", "[Telephone]", "[WebSite]" })
                Assert.Contains(token, File.ReadAllText(single));
            Assert.Contains("[Title]", File.ReadAllText(batch));
        }
    }
}
