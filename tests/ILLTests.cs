/*
 * Runs inter-library loan tests in two ways. Most go through the running site with SiteClient:
 * they sign in as staff, add their own records on edit pages, edit, search and report on them,
 * then delete them as a cataloguer and ask the textbase through Wpp that no record is left. The
 * claim test counts the mail files that a claim writes. The last tests run site classes in this
 * process: each first sets up a request with SiteContext.Request, and Call reaches internal
 * configuration objects by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The inter-library loan jobs on the running site, signed in as staff (deleting is for
    // cataloguers: Keys.CanDelete leaves ILL and ILLender out for Staff), on records each test
    // enters itself; then the rules they rest on, run in this process.
    public class ILLTests
    {
        // Adds a record on an edit page and returns its ID ("" when it was refused).
        private static string Add(SiteClient site, string page, params string[] fields)
        {
            // The edit page is loaded again before each post, so one client can add several
            // records in a row.
            site.Get(page);
            site.Post(Values(fields), "EditScreenControl1$add");
            // The new ID is read from the RecordID parameter of the page the post ends on; a
            // refused add leaves no such parameter, and the failed match yields an empty group
            // value.
            return Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
        }

        private static void Delete(string page, string id)
        {
            // A separate client signs in as a cataloguer and opens the record directly, so the
            // calling test's staff session stays as it was.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", page + "?RecordID=" + id))
                site.Post(Values(), "EditScreenControl1$delete");
        }

        [Fact]
        public void LendingLibrariesAreRefusedWithoutANameAddedEditedSearchedShownAndDeleted()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "illender_edit.aspx"))
            {
                // Adding with no values must be refused with the required-name message.
                site.Post(Values(), "EditScreenControl1$add");
                Assert.Contains("Name is required.", site.Html);

                string name = Unique("Lakeside Library ");
                string id = Add(site, "illender_edit.aspx", "txtILnName", name);
                Assert.Contains("The record was added.", site.Html);
                // For staff the delete button is disabled, which is why Delete signs in as someone
                // else.
                Assert.Contains("value=\"Delete\" disabled=\"disabled\"", site.Html);
                // Save posts from the page the add ended on, which shows the new record.
                site.Post(Values("txtILnName", name + " West"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);

                // The name has a unique part, so exactly one record should match.
                site.Search("illender_search.aspx", "QI0", name);
                Assert.Equal("illender_report.aspx", site.Page);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains("illender_edit.aspx?StartPage=search&amp;RecordID=" + id, site.Html);
                // Opens the detail view of the first result row.
                site.Post(Values(), null, "ReportControl1$SearchResultGrid$ctl02$DetailButton");
                Assert.Contains(name + " West", site.Html);
                Assert.Contains("Lender ID: " + id + "</td>", site.Html);

                Delete("illender_edit.aspx", id);
                // A setCount of 0 shows the delete reached the textbase, not just the page.
                Assert.Contains("setCount=\"0\"", site.Wpp("ILLender", "find ILnID = " + id));
            }
        }

        [Fact]
        public void IllRequestsAreAddedForABorrowerFromALenderEditedSearchedReportedAndDeleted()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "ill_edit.aspx"))
            {
                string title = Unique("Tidal Mills ");
                // Without a title the add is refused and no ID comes back.
                Assert.Equal("", Add(site, "ill_edit.aspx", "txtILLAuthor", "Ann Reed"));
                Assert.Contains("Title is required.", site.Html);
                // A borrower name that matches no borrower record fails validation.
                Assert.Equal("", Add(site, "ill_edit.aspx", "txtILLArticleTitle", title, "txtILLBorrID", "Nobody Here"));
                Assert.Contains("Requested by is not valid.", site.Html);

                string id = Add(site, "ill_edit.aspx", "txtILLArticleTitle", title, "txtILLAuthor", "Ann Reed",
                    "txtILLBorrID", "Tom Brown", "txtILLILnID", "City Public Library");
                Assert.Contains("The record was added.", site.Html);
                Assert.Contains("value=\"Tom Brown\"", site.Html);
                // Status and lender change in one save.
                site.Post(Values("txtILLStatus", "Shipped", "txtILLILnID", "State University Library"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);
                // The stored record holds IDs rather than names: borrower 2 and lender 1 are the
                // IDs of the named records in the seeded data.
                string stored = site.Wpp("ILL", "find ILLID = " + id);
                Assert.Contains("<inm:ILLBorrID>2</inm:ILLBorrID>", stored);
                Assert.Contains("<inm:ILLILnID>1</inm:ILLILnID>", stored);
                Assert.Contains("<inm:ILLStatus>Shipped</inm:ILLStatus>", stored);

                // Title and part of the new lender's name together select the edited record, which
                // proves the lender change was stored.
                site.Search("ill_search.aspx", "QI0", title, "QI3", "State University");
                Assert.Equal("ill_report.aspx", site.Page);
                Assert.Contains("1 record(s) found", site.Html);
                // The report shows the lender by name, resolved from the stored ID.
                Assert.Contains("Lender: </span><span class=\"SearchResultsText\">State University Library", site.Html);
                site.Post(Values(), null, "ReportControl1$SearchResultGrid$ctl02$DetailButton");
                Assert.Contains("Requested by: Tom Brown</td>", site.Html);

                Delete("ill_edit.aspx", id);
                Assert.Contains("setCount=\"0\"", site.Wpp("ILL", "find ILLID = " + id));
            }
        }

        [Fact]
        public void OverdueRequestsAreClaimedByEmailOneMessagePerBorrowerAndANewRequestIsNeededBeforeTheConfiguredDays()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "ill_edit.aspx"))
            {
                // Today and today plus 30 days are expected as default dates; the 30 matches
                // DaysUntilILLNeedBefore checked below.
                var date = new CultureInfo("en-US");
                Assert.Contains("value=\"" + DateTime.Now.ToString("d MMM yyyy", date) + "\"", site.Html);
                Assert.Contains("value=\"" + DateTime.Now.AddDays(30).ToString("d MMM yyyy", date) + "\"", site.Html);

                string word = Unique("Claim");
                // Two requests for one borrower and one for another, all due five days ago, so
                // that all three are overdue.
                foreach (var borrower in new[] { "Pat Quinn", "Pat Quinn", "Tom Brown" })
                    Add(site, "ill_edit.aspx", "txtILLArticleTitle", word + " " + borrower, "txtILLBorrID", borrower,
                        "txtILLILnID", "City Public Library", "txtILLDueDate", DateTime.Now.AddDays(-5).ToString("d MMM yyyy", date));
                site.Search("ill_search.aspx", "QI0", word);
                Assert.Contains("3 record(s) found", site.Html);
                // Claiming with no rows ticked is refused.
                site.Post(Values(), null, "ReportControl1$TopActionBar$EmailClaim");
                Assert.Contains("No records are selected.", site.Html);

                // Mail files already present are noted, so that only the messages of this claim
                // are compared.
                var before = Directory.GetFiles("/tmp/genie-mail", "*.eml");
                var ticked = site.TickAll();
                site.Post(ticked, null, "ReportControl1$TopActionBar$EmailClaim");
                // Three records give two messages, one per borrower.
                Assert.Contains("2 e-mail(s) sent.", site.Html);
                var mails = Directory.GetFiles("/tmp/genie-mail", "*.eml").Except(before).Select(File.ReadAllText).ToArray();
                string pat = mails.Single(m => m.Contains("To: \"Pat Quinn\" <pat.quinn@example.org>"));
                Assert.Contains("Subject: Interlibrary loan", pat);
                // The body starts after the first blank line and is base64-encoded UTF-8; it must
                // list both titles of the borrower who has two requests.
                string body = Encoding.UTF8.GetString(Convert.FromBase64String(pat.Substring(pat.IndexOf("\r\n\r\n") + 4)));
                Assert.Equal(2, Regex.Matches(body, word + " Pat Quinn").Count);
                Assert.Contains(mails, m => m.Contains("To: \"Tom Brown\" <tom.brown@example.org>"));
            }
        }

        // GenieAppConfig and ReportsConfig are internal to the site: their public members are
        // reached through their Instance.
        private static object Call(string type, string method, params object[] args)
        {
            // The type is looked up by name in the site's assembly.
            var t = typeof(Evdanix.Genie.Global).Assembly.GetType("Evdanix.Genie.Utilities." + type);
            // The method runs on the object that the static Instance property returns.
            return t.GetMethod(method).Invoke(t.GetProperty("Instance").GetValue(null), args);
        }

        // Mono runs the static initialisers of the site's textbase classes, which read the field
        // maps of the current request, when it compiles a method that uses them: such uses sit in
        // methods of their own, called once SiteContext.Request has made the request.
        private static void AssertIllTextbaseSettings()
        {
            // The 30 matches the value read through GenieAppConfig in the calling test.
            Assert.Equal(30, ILLTextbase.DaysUntilILLNeedBefore);
            Assert.Equal("d MMM yyyy", ILLTextbase.DateFormat);
        }

        [Fact]
        public void TheNeedBeforeDaysComeFromGenieConfigAndAnythingButANumberMeansNone()
        {
            // The request context must exist before any configuration or textbase class is used.
            SiteContext.Request("ill_edit.aspx");
            string configured = (string)Call("GenieAppConfig", "GetValue", "DaysUntilILLNeedBefore");
            Assert.Equal("30", configured);
            AssertIllTextbaseSettings();
            try
            {
                // SetValue changes the running configuration, and GetILLNeedBefore parses it
                // again: "14" gives 14, while words or an empty value give 0.
                Call("GenieAppConfig", "SetValue", "DaysUntilILLNeedBefore", "14");
                Assert.Equal(14, Call("GenieAppConfig", "GetILLNeedBefore"));
                Call("GenieAppConfig", "SetValue", "DaysUntilILLNeedBefore", "two weeks");
                Assert.Equal(0, Call("GenieAppConfig", "GetILLNeedBefore"));
                Call("GenieAppConfig", "SetValue", "DaysUntilILLNeedBefore", "");
                Assert.Equal(0, Call("GenieAppConfig", "GetILLNeedBefore"));
            }
            finally
            {
                // The old value is restored even when an assertion fails, so later tests still see
                // 30.
                Call("GenieAppConfig", "SetValue", "DaysUntilILLNeedBefore", configured);
            }
        }

        private static void AssertNamesAndIds()
        {
            Assert.Equal("ILLID", Utils.GetTextbaseID(ILLTextbase.TextbaseName));
            Assert.Equal("ILnID", Utils.GetTextbaseID(ILLenderTextbase.TextbaseName));
            // Names resolve to the IDs of the seeded records, and an unknown name gives an empty
            // string.
            Assert.Equal("3", new BorrowerTextbase().GetIDByName("Pat Quinn"));
            Assert.Equal("", new BorrowerTextbase().GetIDByName("Nobody Here"));
            Assert.Equal("2", new ILLenderTextbase().GetIDByName("City Public Library"));
            Assert.Equal("Regional Medical Library", new ILLenderTextbase().GetNameByID("3"));
        }

        [Fact]
        public void RequestsKeepTheIdsOfTheirBorrowerAndLenderAndAreClaimedFromTheBorrowersAddress()
        {
            SiteContext.Request("ill_edit.aspx");
            AssertNamesAndIds();
            // The report's EmailClaim attribute names the other-info entry that is read next.
            Assert.Equal("EmailILLClaim", Call("ReportsConfig", "GetReportAttribute", "ILLBrief", "EmailClaim"));
            var email = new ReportOtherInfo("EmailILLClaim", ReportOtherInfo.InfoType.Email);
            // Both are X.L names of the kind Store.Entries resolves: the field comes from the
            // records that ILLBorrID points to through its link.
            Assert.Equal("BorrEmail.ILLBorrID", email.EmailToField);
            Assert.Equal("BorrName.ILLBorrID", email.EmailToName);
            Assert.Equal("recipient", email.ActionType);
        }
    }
}
