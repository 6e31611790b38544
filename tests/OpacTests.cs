/*
 * Runs the patron side of the catalogue (search, item search, cart, own loans, self-checkout and
 * My account) against the running site through SiteClient, and checks in-process the Keys and
 * Utils rules those pages rely on. Each site test first has a cataloguer add records through
 * AddRecord, under a word from Unique, so the counts it asserts depend only on records it added
 * itself. CheckOut lends through the public self-checkout page. Mailed reads the .eml files the
 * site writes to /tmp/genie-mail. The last two tests build a request context with
 * SiteContext.Request before they call Utils or Keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Evdanix.Genie.Utilities;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The patron jobs on the running site, entered without a password (automatic Public sign-in)
    // or as pat (Public, borrower 3, "Pat Quinn", P1003), on records each test enters itself; then
    // the rules they rest on, run in this process.
    public class OpacTests
    {
        // A cataloguer adds a record (with one copy when a barcode is given) and returns its ID.
        private static string AddRecord(string title, string barcode = null)
        {
            // Opens its own cataloguer session, which is disposed on return, so the caller's
            // patron session is never signed in as cataloguer.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "catalog_edit.aspx"))
            {
                // Adding the record redirects to a URL whose query carries the new RecordID.
                site.Post(Values("txtCatTitle", title, "txtCatAuthor", "Ada Fern"), "EditScreenControl1$add");
                // Takes the digits after RecordID=; with no match the result is an empty string,
                // not null.
                string id = Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
                // Without a barcode the record has no copies, which is enough for the
                // catalogue-only tests.
                if (barcode != null)
                {
                    // The generate page must be loaded first so the following post is made against
                    // its form.
                    site.Get("items_generate.aspx?CatalogID=" + id);
                    // Asks for exactly one item with the given barcode; the tests pass the search
                    // word itself as the barcode so item search and checkout can find it.
                    site.Post(Values("txtnumberofitems", "1", "txtItemBarCode", barcode), "EditScreenControl1$createitems");
                }
                return id;
            }
        }

        // Posts the search page's query boxes with its submit button.

        private static bool Mailed(string subject) =>
            Directory.GetFiles("/tmp/genie-mail", "*.eml").Any(f => File.ReadAllText(f).Contains("Subject: " + subject));

        /// <summary>
        /// Lends one copy through the public self-checkout page, identified by the borrower number
        /// (such as P1003) and the item barcode.
        /// </summary>
        private static void CheckOut(SiteClient site, string borrower, string barcode)
        {
            // Loads the form first so the post that follows goes to this page.
            site.Get("opac_checkout.aspx?Use=public");
            site.Post(Values("txtLoanBorrID", borrower, "txtLoanItemBC", barcode), "EditScreenControl1$checkout");
        }

        [Fact]
        public void PatronSearchesTheCatalogueReadsAFullRecordHearsOfNoMatchAndSwitchesTheLanguage()
        {
            // The two records share this word, so the search below must find exactly these two.
            string word = Unique("Fennel");
            AddRecord(word + " Almanac");
            AddRecord(word + " Digest");
            using (var site = new SiteClient())
            {
                // Types the word into the first query box (QI0) and submits, which leads to the
                // report page.
                site.Search("opac.aspx", "QI0", word);
                Assert.Equal("opac_report.aspx", site.Page);
                Assert.Contains("2 record(s) found", site.Html);
                // Posts an empty form with the first record's DetailButton as the event target to
                // open its full view.
                site.Post(Values(), null, site.Targets("DetailButton")[0]);
                Assert.Contains("Record 1 of 2", site.Html);
                Assert.Contains("Title: " + word, site.Html);

                // A fresh unique word that no record contains gives the empty-result message.
                site.Search("opac.aspx", "QI0", Unique("Nothing"));
                Assert.Contains("0 record(s) found", site.Html);

                site.Get("opac.aspx");
                Assert.Contains("Search Tips", site.Html);
                // Changing the culture list posts back with the list as the event target, as its
                // automatic postback would.
                site.Post(Values("ddlCulture", "de-DE"), null, "QueryScreenControl1$ddlCulture");
                // The choice is kept in the UserLocale cookie, so later pages also render in
                // German.
                Assert.Equal("de-DE", site.Cookies.GetCookies(site.Url)["UserLocale"].Value);
                Assert.Contains("Suchtipps", site.Html);
                Assert.Equal("text/html; charset=utf-8", site.ContentType);
                Assert.Contains("selected=\"selected\" value=\"de-DE\"", site.Html);
                // Fetches the image the page refers to and checks that the response starts with
                // the GIF file signature.
                Assert.StartsWith("GIF", site.Get(Regex.Match(site.Html, "imgOpac\" src=\"([^\"]*)\"").Groups[1].Value));
            }
        }

        [Fact]
        public void PatronSearchesItemsAndReadsOne()
        {
            // The word is used both in the title and as the barcode of the single copy.
            string word = Unique("Sorrel");
            AddRecord(word + " Field Notes", word);
            using (var site = new SiteClient())
            {
                // Item search uses the second query box (QI1), which here matches the barcode.
                site.Search("opac_items_search.aspx", "QI1", word);
                Assert.Equal("opac_items_report.aspx", site.Page);
                Assert.Contains("1 record(s) found", site.Html);
                site.Post(Values(), null, site.Targets("DetailButton")[0]);
                Assert.Contains("Barcode: " + word, site.Html);
                Assert.Contains(word + " Field Notes", site.Html);
            }
        }

        [Fact]
        public void PatronCartAddsRemovesRequestsMailsRefusesABadAddressAndPrints()
        {
            string word = Unique("Chervil");
            AddRecord(word + " One");
            AddRecord(word + " Two");
            using (var site = new SiteClient())
            {
                // Both records carry the word, so the report lists two AddToCartButton targets.
                site.Search("opac.aspx", "QI0", word);
                site.Post(Values(), null, site.Targets("AddToCartButton")[0]);
                site.Post(Values(), null, site.Targets("AddToCartButton")[0]);
                // The count of 2 shows the two posts added two different records.
                Assert.Contains("2 items in cart", site.Html);

                // Opens the cart as a query report over the records in the cart.
                site.Get("opac_cart.aspx?AC=QBE_QUERY");
                Assert.Contains(word + " One", site.Html);
                // Removing the first record (One) leaves only Two for every cart action below.
                site.Post(Values(), null, site.Targets("RemoveFromCartButton")[0]);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.DoesNotContain(word + " One", site.Html);

                // The Request action shows a form whose sender box receives focus through script.
                site.Post(Values("ActionList", "Request"), "GoButton");
                Assert.Contains("document.form1['RequestSender'].focus()", site.Html);
                Assert.Contains("<form name=\"form1\"", site.Html);
                // Submits the request, which the site addresses to the library.
                site.Post(Values("RequestSender", "pat.quinn@example.org", "RequestMessage", "Please keep it"), "RequestSendButton");
                Assert.Contains("The cart was sent to library@library.example.", site.Html);

                // A unique subject lets Mailed tell this message apart from any earlier mail in
                // the folder.
                string subject = Unique("Reading list ");
                site.Post(Values("ActionList", "EmailText"), "GoButton");
                site.Post(Values("EmailSender", "pat.quinn@example.org", "EmailTo", "not an address", "EmailSubject", subject), "EmailSendButton");
                // The malformed recipient is refused, and the check below confirms that no mail
                // with this subject was written.
                Assert.Contains("Invalid e-mail address: not an address", site.Html);
                Assert.False(Mailed(subject));
                // Only the recipient is sent again; the sender and subject were not posted a
                // second time, yet the mail check below expects the same subject.
                site.Post(Values("EmailTo", "friend@example.org"), "EmailSendButton");
                Assert.Contains("The cart was sent to friend@example.org.", site.Html);
                Assert.True(Mailed(subject));

                // Print opens the WebPrint report format, which renders each field as a table row
                // headed by its field name.
                site.Post(Values("ActionList", "Print"), "GoButton");
                Assert.Contains("RF=WebPrint", site.Url.Query);
                Assert.Contains("<tr><th>CatTitle</th><td>" + word + " Two</td></tr>", site.Html);

                // Returns to the cart, because the print page replaced it.
                site.Get("opac_cart.aspx?AC=QBE_QUERY");
                site.Post(Values("ActionList", "CartPrint"), "GoButton");
                Assert.Equal("batch_print.aspx", site.Page);
                Assert.Contains(word + " Two", site.Html);
            }
        }

        [Fact]
        public void PatronListsOwnLoansAndRenewsTheSelectedOnes()
        {
            string word = Unique("Tansy");
            AddRecord(word + " Primer", word);
            // Signs in as the patron account, which is linked to borrower P1003.
            using (var site = SiteClient.SignedIn("pat", "pat"))
            {
                CheckOut(site, "P1003", word);
                // Searches loans by the borrower number in the first query box.
                site.Search("opac_loans_search.aspx", "QI0", "P1003");
                Assert.Equal("opac_loans_report.aspx", site.Page);
                Assert.Contains(word + " Primer", site.Html);
                // The report must hold only this borrower's loans.
                Assert.DoesNotContain("Gardens of the North", site.Html);   // borrower 1's loan

                // Ticks every row checkbox on the report and returns those form values, which are
                // then posted with the renew action.
                var ticked = site.TickAll();
                site.Post(ticked, null, "ReportControl1$TopActionBar$RenewItems");
                Assert.Contains("The selected loans were renewed.", site.Html);
                // Reads the loan back from the Loans textbase: a renewal date that starts with a
                // digit shows it was stored.
                Assert.Matches("<inm:LoanDateRenewed>\\d", site.Wpp("Loans", "find LoanItemBC = " + word));
            }
        }

        [Fact]
        public void SelfCheckoutLendsWithTheOpacLoanTermAndRefusesAnUnknownBarcode()
        {
            string word = Unique("Borage");
            AddRecord(word + " Companion", word);
            using (var site = new SiteClient())
            {
                // No sign-in here, so the loan is made under the automatic Public sign-in.
                CheckOut(site, "P1003", word);
                Assert.Contains("1 Loans record(s) added.", site.Html);
                string loan = site.Wpp("Loans", "find LoanItemBC = " + word);
                // The borrower number P1003 is stored as borrower ID 3.
                Assert.Contains("<inm:LoanBorrID>3</inm:LoanBorrID>", loan);
                // Self-checkout gives a 14-day loan term.
                Assert.Contains("<inm:LoanTerm>14</inm:LoanTerm>", loan);

                // Appending X gives a barcode that no item has.
                CheckOut(site, "P1003", word + "X");
                Assert.Contains(word + "X was not found.", site.Html);
                Assert.Contains("0 Loans record(s) added.", site.Html);
                // A zero setCount confirms that the refused checkout stored no loan.
                Assert.Contains("setCount=\"0\"", site.Wpp("Loans", "find LoanItemBC = " + word + "X"));
            }
        }

        [Fact]
        public void MyAccountShowsOneReportPerQueryForThePatronAndMailsTheLibrary()
        {
            string word = Unique("Lovage");
            AddRecord(word + " Treasury", word);
            // From the catalogue (signed in as Public) My account offers the sign-in form, then the patron's own account.
            using (var site = new SiteClient())
            {
                // Visiting the catalogue first signs the visitor in as Public.
                site.Get("opac.aspx");
                // Public has no linked borrower, so My account shows a message instead of account
                // data.
                site.Get("UserData.aspx?AC=QBE_QUERY&Type=UserData");
                Assert.Contains("No borrower is linked to your login.", site.Html);
                site.Get("login.aspx");
                // After sign-in the site returns to the account page, now for Pat Quinn.
                site.Post(Values("UserName", "pat", "UserPass", "pat"), "LoginBtn");
                Assert.Equal("UserData.aspx", site.Page);
                Assert.Contains("Pat Quinn", site.Html);

                // Creates a loan so the My loans report has a row to show.
                CheckOut(site, "P1003", word);
                site.Get("UserData.aspx?AC=QBE_QUERY&Type=UserData");
                Assert.Contains("My details", site.Html);
                Assert.Contains("P1003", site.Html);
                Assert.Contains("My loans", site.Html);
                Assert.Contains(word + " Treasury", site.Html);
                Assert.Contains("My reserves", site.Html);
                // The account page links to the e-mail form for this borrower's ID.
                Assert.Contains("user_email.aspx?BorrID=3", site.Html);

                string subject = Unique("Opening hours ");
                site.Get("user_email.aspx?BorrID=3");
                // The form is prefilled with the library as recipient and the patron's address as
                // sender.
                Assert.Contains("value=\"library@library.example\"", site.Html);
                Assert.Contains("value=\"pat.quinn@example.org\"", site.Html);
                site.Post(Values("SubjectLine", subject, "Message", "When do you open?"), "SendEmailButton");
                Assert.Contains("The e-mail was sent.", site.Html);
                Assert.True(Mailed(subject));

                // after sign-out the next visitor is asked to sign in again
                site.Get("logout.aspx");
                // Opening the catalogue again after sign-out signs the visitor back in as Public.
                site.Get("opac.aspx");
                site.Get("UserData.aspx?AC=QBE_QUERY&Type=UserData");
                Assert.Contains("No borrower is linked to your login.", site.Html);
            }
        }

        [Fact]
        public void PublicPagesConstraintsAndFiltersShapeThePatronQueries()
        {
            // Sets up an in-process request for opac.aspx under the Public role, used by the Keys
            // and Utils calls below.
            var context = SiteContext.Request("opac.aspx", "", "Public");
            // Cart and self-checkout pages are open to Public; My account and the staff search
            // pages are not.
            Assert.True(Keys.IsPublic("opac_cart.aspx?AC=QBE_QUERY"));
            Assert.True(Keys.IsPublic("opac_checkout.aspx?Use=public"));
            Assert.False(Keys.IsPublic("UserData.aspx?AC=QBE_QUERY&Type=UserData"));
            Assert.False(Keys.IsPublic("catalog_search.aspx"));
            Assert.False(Keys.IsPublic("loans_search.aspx"));

            // The constraint cookie lists the textbase, the operator, the field and the condition,
            // separated by commas.
            context.Request.Cookies.Add(new HttpCookie("KeyCurrentConstraint", "Loans, and, LoanBorrID, = 3"));
            // Splits on commas and trims the spaces after them; the condition "= 3" keeps its
            // inner space.
            Assert.Equal(new[] { "Loans", "and", "LoanBorrID", "= 3" }, Keys.GetQueryConstraint("Loans"));
            // The stored constraint names Loans, so no constraint applies to Catalog.
            Assert.Null(Keys.GetQueryConstraint("Catalog"));

            // "My loans": the name box, and the hidden box that leaves out returned loans.
            Assert.Contains("<QY><![CDATA[Find ((('BorrName'@'LoanBorrID' / 'BorrNumber'@'LoanBorrID') ct Quinn) NOT (('LoanDateReturned') =*))]]></QY>",
                Utils.BuildXmlQueryInput("Loans", "QB0=AND&QF0=BorrName@LoanBorrID%7cBorrNumber@LoanBorrID&QI0=Quinn&QB1=NOT&QF1=LoanDateReturned&QI1=%3d*&", "", ""));
        }

        [Fact]
        public void ThePatronCartFetchesItsActionFieldsAndQueriesItsIds()
        {
            // The cart calls below read the session of this in-process request.
            var context = SiteContext.Request("opac_cart.aspx", "", "Public");
            // The patron cart's report also fetches the fields its e-mail and request actions list.
            string keys = Utils.CollectSummaryReportKeyFields("Catalog", "OpacCartBrief");
            Assert.Contains("<KeyField>CatCallNumber</KeyField>", keys);
            Assert.Contains("<KeyField>CatPublisher</KeyField>", keys);

            var cart = new DataTable();
            cart.Columns.Add("ID", typeof(string));
            cart.Rows.Add("7");
            cart.Rows.Add("9");
            // The cart is a DataTable stored in the session under CatalogCart, with one ID per
            // row.
            context.Session["CatalogCart"] = cart;
            // Counts rows: the two IDs 7 and 9 give 2.
            Assert.Equal(2, Utils.GetCartCount());
            // The IDs are joined into find CatID=7 / 9 and URL-encoded (%3d for =, %2f for /, +
            // for spaces), followed by the textbase and report names.
            Assert.Contains("&QY=find+CatID%3d7+%2f+9&TN=Catalog&RF=OpacCartBrief", Utils.BuildCartQueryString("OpacCartBrief", true));
        }
    }
}
