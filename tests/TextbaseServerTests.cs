/*
 * Runs the site's textbase classes against the running server's seed data. Each test first calls
 * SiteContext.Request so the code finds an HttpContext, a session, its configuration and a
 * signed-in role, then queries, writes records or signs in, and checks the IDs, counts or messages
 * returned. Tests that write confirm the change by querying again, not only by the value the write
 * call returns.
 */
using System.Linq;
using System.Xml;
using Evdanix.Genie.Components;
using Evdanix.Genie.Utilities;
using Xunit;

namespace Genie.Tests
{
    // The site's own textbase client code (GenieTextbase over SOAP and HTTP, Keys over the GenieKey
    // service, Utils.WppRequest) against the textbase server stand-in of the running site, on its
    // seed data (stubs/TextbaseServer/seed).
    public class TextbaseServerTests
    {
        /// <summary>
        /// Asks only for the ID field, with an optional sort, and returns each record's ID in the
        /// order of the reply, read through RecordNodes and GetEntriesStringX.
        /// </summary>
        private static string[] Ids(GenieTextbase tb, string query, string[] sort = null)
        {
            XmlElement result = tb.QueryX(query, new[] { tb.IDField }, sort);
            return tb.RecordNodes(result).Cast<XmlElement>().Select(r => tb.GetEntriesStringX(tb.IDField, r)).ToArray();
        }

        // Only the seeded records (IDs up to 4), as other tests add records of their own.
        private static string[] Seeded(GenieTextbase tb, string query, string[] sort = null) =>
            Ids(tb, query, sort).Where(id => int.Parse(id) <= 4).ToArray();

        [Fact]
        public void QuerySelectsByEachConstructTheCodeWrites()
        {
            // Sets up the request context the textbase classes read; each test does this before
            // using them.
            SiteContext.Request();
            var loans = new LoanTextbase();
            // '/' joins alternatives, so B0001 and B0004 pick records 1 and 3.
            Assert.Equal(new[] { "1", "3" }, Seeded(loans, "find LoanItemBC = B0001 / B0004"));
            // '= *' matches records that have any entry in the field.
            Assert.Equal(new[] { "1", "4" }, Seeded(loans, "find LoanBorrID = 1 and LoanDateDue = *"));
            Assert.Equal(new[] { "1", "2", "4" }, Seeded(loans, "find LoanBorrID = 1 or LoanBorrID = 3"));
            // 'not' removes loans that have a return date from all loans.
            Assert.Equal(new[] { "1", "2", "4" }, Seeded(loans, "find LoanID = * not LoanDateReturned = *"));
            Assert.Equal(new[] { "1", "2", "3" }, Seeded(loans, "find LoanItemBC = B000*"));
            // A quoted date compares as a date with '<'.
            Assert.Equal(new[] { "1", "3" }, Seeded(loans, "find LoanDateDue < '14 Dec 2026'"));
            // '2:3' is a range that includes both ends.
            Assert.Equal(new[] { "2", "3" }, Seeded(loans, "find LoanID = 2:3"));
            Assert.Equal(new[] { "2", "4" }, Seeded(loans, "find ((LoanDateCreated) ct \"5 Dec 2026\":\"10 Dec 2026\")"));
            // Sorted on SuppName, so the expected order 3, 1, 2 follows the names, not the IDs.
            Assert.Equal(new[] { "3", "1", "2" }, Seeded(new SupplierTextbase(), "find SuppID = 1:3", new[] { "SuppName" }));
            Assert.Empty(Seeded(loans, "find LoanItemBC = NOSUCH"));
        }

        [Fact]
        public void InsertUpdateAndDeleteARecord()
        {
            SiteContext.Request();
            var suppliers = new SupplierTextbase();
            // An empty ID builds a new record; AddSingle then returns the ID the server gives it,
            // which must not be empty.
            suppliers.CreateRecord("");
            suppliers.PutEntriesX("SuppName", "Test Supplier Insert");
            string id = suppliers.AddSingle();
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(new[] { id }, Ids(suppliers, "find SuppName = 'Test Supplier Insert'"));

            // The document is cleared so the record built next, under the existing ID, is the one
            // Update sends.
            suppliers.ClearDocument();
            suppliers.CreateRecord(id);
            suppliers.PutEntriesX("SuppName", "Test Supplier Renamed");
            // Update and DeleteX return how many records they changed, one here.
            Assert.Equal(1, suppliers.Update());
            Assert.Equal(new[] { id }, Ids(suppliers, "find SuppName = 'Test Supplier Renamed'"));

            Assert.Equal(1, suppliers.DeleteX("find SuppID = " + id, new[] { "SuppID" }));
            Assert.Empty(Ids(suppliers, "find SuppID = " + id));
        }

        [Fact]
        public void BatchModifyChangesEveryMatchingRecord()
        {
            SiteContext.Request();
            var items = new ItemTextbase();
            // Appends 'batch note' to ItemNotes of every item in category 1; the assertions expect
            // items 1 and 2, a count of 2.
            int n = items.DoBatchModify("find ItemCatID = 1", "ItemNotes", "batch note", "",
                GenieTextbase.BatchModActions.appendEntry, GenieTextbase.BatchModEntries.none, "");
            Assert.Equal(2, n);
            Assert.Equal(new[] { "1", "2" }, Ids(items, "find ItemNotes = 'batch note'"));
        }

        [Fact]
        public void HttpQueryReturnsTheRecordsOfTheQuery()
        {
            SiteContext.Request();
            // Goes to the server by HTTP rather than SOAP; QY is URL-encoded because it holds
            // spaces and '='.
            XmlDocument result = Utils.WppRequest("AC=QBE_QUERY&TN=Borrower&QY=" + System.Web.HttpUtility.UrlEncode("find BorrID = 2"));
            Assert.Contains("Tom Brown", result.OuterXml);
            Assert.DoesNotContain("Priya Patel", result.OuterXml);
        }

        [Fact]
        public void CheckUserSignsInRolesAndUsersAndRefusesOthers()
        {
            SiteContext.Request();
            // An empty string means success, and the current role then follows the account:
            // 'cataloger' becomes Catalogers, user 'sam' becomes Staff.
            Assert.Equal("", Keys.CheckUser("cataloger", "cataloger", true));
            Assert.Equal("Catalogers", Keys.GetCurrentRole());
            Assert.Equal("", Keys.CheckUser("sam", "sam", true));
            Assert.Equal("Staff", Keys.GetCurrentRole());
            Assert.NotEqual("", Keys.CheckUser("carl", "wrong", true));
            // An unknown user gets the LoginError_InvalidUser resource text, while a wrong
            // password only has to give some message.
            Assert.Equal(ResUtil.GetString("LoginError_InvalidUser"), Keys.CheckUser("nobody", "x", true));
        }
    }
}
