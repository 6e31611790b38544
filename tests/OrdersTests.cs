/*
 * Runs the acquisitions screens of the running site as a cataloguer: suppliers, item orders and
 * subscription orders. It covers receiving, which creates catalogue, item and serial records, plus
 * claims and renewal. Orders are entered line item by line item through AddOrder, and the orders
 * table holds one record per line item. Results are read back with Wpp queries. The last test
 * calls the config readers in process through reflection, via Config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Evdanix.Genie.Utilities;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The acquisitions jobs on the running site, signed in as a cataloguer, on suppliers and orders
    // each test enters itself; then the rules they rest on, run in this process.
    public class OrdersTests
    {
        /// <summary>
        /// Works like the borrower helper: it adds the supplier and returns the RecordID from the
        /// resulting URL, or an empty string if there is none.
        /// </summary>
        private static string AddSupplier(SiteClient site, string name, string email = "")
        {
            site.Get("supplier_edit.aspx");
            site.Post(Values("txtSuppName", name, "txtSuppEmail", email), "EditScreenControl1$add");
            return Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
        }

        // Enters an order with one line item per title on the order screen (Serial=1 for a
        // subscription) and saves it; returns the OrdID of the first line item.
        private static string AddOrder(SiteClient site, string number, string page, string[] orderFields, params string[][] items)
        {
            site.Get(page);
            // The order-level fields are sent only with the first additem, because values is
            // emptied after each post. Later line items carry only their own boxes.
            var values = Values(orderFields);
            values["txtOrdOrderNumber"] = number;
            foreach (var item in items)
            {
                foreach (var v in Values(item))
                    values[v.Key] = v.Value;
                site.Post(values, "EditScreenControl1$additem");
                values = new Dictionary<string, string>();
            }
            // The final add sends no boxes; the order is built from the line items already added
            // on the screen.
            site.Post(values, "EditScreenControl1$add");
            // Looks the order up by number. With several line items Field reads from a reply
            // holding several records.
            return Field(site.Wpp("Orders", "find OrdOrderNumber = " + number), "OrdID");
        }

        // Opens an order for receiving and selects its first line item in the grid.
        private static void OpenForReceiving(SiteClient site, string ordID)
        {
            // Receiving=1 opens the order in receiving mode.
            site.Get("orders_edit.aspx?RecordID=" + ordID + "&Receiving=1");
            // The first postback target under EditScreenControl1$ctl is taken as the grid link of
            // the first line item.
            site.Post(Values(), null, Regex.Match(site.Html, "__doPostBack\\(&#39;(EditScreenControl1\\$ctl[^&]*)&#39;").Groups[1].Value);
        }

        /// <summary>
        /// Covers supplier add, edit and delete, and a batch delete that skips suppliers named by
        /// an order.
        /// </summary>
        [Fact]
        public void SuppliersAreAddedEditedDeletedAndResultsDeleteOnlyThoseNoOrderNames()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Quill");
                string named = AddSupplier(site, word + " Named");
                AddSupplier(site, word + " Free");
                site.Get("supplier_edit.aspx?RecordID=" + named);
                site.Post(Values("txtSuppCity", "Leeds"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);
                Assert.Equal("Leeds", Field(site.Wpp("Supplier", "find SuppID = " + named), "SuppCity"));
                string gone = AddSupplier(site, word + " Gone");
                site.Post(Values(), "EditScreenControl1$delete");
                // After the delete the supplier query finds no record.
                Assert.Contains("setCount=\"0\"", site.Wpp("Supplier", "find SuppID = " + gone));

                // An order now names the Named supplier, so it cannot be deleted.
                AddOrder(site, word, "orders_edit.aspx", new[] { "txtOrdSuppID", named }, new[] { "txtOrdCatTitle", word + " Book" });
                site.Search("supplier_search.aspx", "QI0", word);
                Assert.Contains("2 record(s) found", site.Html);
                // Exactly one of the two result rows, Named's, has a disabled box.
                Assert.Single(Regex.Matches(site.Html, "<input[^>]*chkSelection[^>]*disabled=\"disabled\"").Cast<Match>());
                // TickAll ticks every box, yet only Free is deleted.
                site.Post(site.TickAll(), null, "ReportControl1$TopActionBar$BatchDelete");
                Assert.Contains("1 record(s) deleted.", site.Html);
                Assert.Contains(word + " Named", site.Wpp("Supplier", "find SuppName ct " + word));
                Assert.DoesNotContain(word + " Free", site.Wpp("Supplier", "find SuppName ct " + word));
            }
        }

        /// <summary>
        /// Tests line totals and the grand total, a save with two line items, refusal of a missing
        /// order number, and a duplicate order number check.
        /// </summary>
        [Fact]
        public void AnItemOrderWithTwoLineItemsIsTotalledAndSavedAndAnEmptyRequiredFieldIsRefused()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Pebble");
                site.Get("orders_edit.aspx");
                // Line one costs 12.50 × 2 = 25.00. With line two at 10 × 1 the grand total is
                // 35.00.
                site.Post(Values("txtOrdOrderNumber", word, "txtOrdSuppID", "1", "txtOrdCurrency", "EUR",
                    "txtOrdCatTitle", word + " One", "txtOrdListPrice", "12.50", "txtOrdNumberOfCopies", "2"), "EditScreenControl1$additem");
                site.Post(Values("txtOrdCatTitle", word + " Two", "txtOrdListPrice", "10", "txtOrdNumberOfCopies", "1"), "EditScreenControl1$additem");
                Assert.Contains("25.00", site.Html);
                Assert.Contains("Grand total: 35.00", site.Html);
                site.Post(Values(), "EditScreenControl1$add");
                Assert.Contains("The record was added.", site.Html);
                string saved = site.Wpp("Orders", "find OrdOrderNumber = " + word);
                // The order is saved as one record per line item, so two.
                Assert.Contains("setCount=\"2\"", saved);
                Assert.Equal("EUR", Field(saved, "OrdCurrency"));
                Assert.Equal("1", Field(saved, "OrdSuppID"));
                Assert.Equal("New", Field(saved, "OrdStatus"));

                site.Get("orders_edit.aspx");
                // Has a line item but no order number, so the add below is refused.
                site.Post(Values("txtOrdCatTitle", word + " Three", "txtOrdListPrice", "5"), "EditScreenControl1$additem");
                site.Post(Values(), "EditScreenControl1$add");
                Assert.Contains("Order number is required.", site.Html);
                // the calendar button is an image big enough to see and click (GIF width at byte 6)
                string calendar = site.Get(Regex.Match(site.Html, "src=\"([^\"]*btn_calendar.gif)\"").Groups[1].Value);
                // GIF stores the width little-endian in bytes 6 and 7; only the low byte is
                // checked here.
                Assert.True(calendar.StartsWith("GIF") && calendar[6] >= 16);
                // The refused order saved nothing.
                Assert.Contains("setCount=\"0\"", site.Wpp("Orders", "find OrdCatTitle ct " + word + " Three"));

                // an order number with an apostrophe is saved once and then found as taken
                for (int i = 0; i < 2; i++)
                {
                    site.Get("orders_edit.aspx");
                    site.Post(Values("txtOrdOrderNumber", word + "-O'Neil", "txtOrdSuppID", "1", "txtOrdCatTitle", word + " Four", "txtOrdListPrice", "5"), "EditScreenControl1$additem");
                    site.Post(Values(), "EditScreenControl1$add");
                    // The first pass adds the order; the second, with the same number and its
                    // apostrophe, is refused as a duplicate.
                    Assert.Contains(i == 0 ? "The record was added." : "This order number already exists.", site.Html);
                }
                site.Get("orders_edit.aspx?RecordID=" + Field(site.Wpp("Orders", "find OrdCatTitle ct " + word + " Four"), "OrdID"));
                Assert.Contains(word + " Four", site.Html);
                site.Post(Values(), "EditScreenControl1$delete");
                Assert.Contains("setCount=\"0\"", site.Wpp("Orders", "find OrdCatTitle ct " + word + " Four"));
            }
        }

        /// <summary>
        /// Tests receiving: mark received, then create the catalogue record, then the item records.
        /// A second order for the same title is linked to the existing record.
        /// </summary>
        [Fact]
        public void ReceivingAnOrderCreatesItsCatalogueAndItemRecordsAndCheckCatalogFindsAnExistingTitle()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Slate");
                string ordID = AddOrder(site, word, "orders_edit.aspx", new[] { "txtOrdSuppID", "1" },
                    new[] { "txtOrdCatTitle", word + " One", "txtOrdCatAuthor", "Una Reed", "txtOrdCatPublisher", "Slate Press", "txtOrdNumberOfCopies", "2" });
                OpenForReceiving(site, ordID);
                // The three receiving steps are posted in this order from the same screen.
                site.Post(Values(), "EditScreenControl1$markreceived");
                Assert.Contains("The order was marked as received.", site.Html);
                site.Post(Values(), "EditScreenControl1$createcatalog");
                Assert.Contains("The catalog record was created.", site.Html);
                site.Post(Values(), "EditScreenControl1$createitem");
                Assert.Contains("The item record was created.", site.Html);

                string order = site.Wpp("Orders", "find OrdID = " + ordID);
                // The status reads back as "Received" after Mark received.
                Assert.Equal("Received", Field(order, "OrdStatus"));
                string catalog = site.Wpp("Catalog", "find CatID = " + Field(order, "OrdCatID"));
                Assert.Equal(word + " One", Field(catalog, "CatTitle"));
                Assert.Equal("Una Reed", Field(catalog, "CatAuthor"));
                Assert.Equal("Slate Press", Field(catalog, "CatPublisher"));
                string items = site.Wpp("Items", "find ItemOrdID = " + ordID);
                // One item record for each of the two ordered copies, each linked to the new
                // catalogue record.
                Assert.Contains("setCount=\"2\"", items);
                Assert.Equal(Field(order, "OrdCatID"), Field(items, "ItemCatID"));
                site.Search("catalog_search.aspx", "QI0", word);
                Assert.Contains("1 record(s) found", site.Html);

                // a second order for the same title is linked to that record from the check popup
                string again = AddOrder(site, word + "b", "orders_edit.aspx", new string[0], new[] { "txtOrdCatTitle", word + " One" });
                OpenForReceiving(site, again);
                // The check popup searches the catalogue for the order's title and finds the
                // record made above.
                site.Get("check_catalog.aspx");
                Assert.Contains("1 catalog record(s) found", site.Html);
                // Clicks the first row of the popup's result grid, which links the second order to
                // that record.
                site.Post(Values(), null, Regex.Match(site.Html, "__doPostBack\\(&#39;(ItemListGrid[^&]*)&#39;").Groups[1].Value);
                Assert.Equal(Field(order, "OrdCatID"), Field(site.Wpp("Orders", "find OrdID = " + again), "OrdCatID"));
            }
        }

        /// <summary>
        /// Tests a subscription order: its serial fields, a Serial catalogue record made on
        /// receiving, and the serial record created from that catalogue record.
        /// </summary>
        [Fact]
        public void ASubscriptionOrderCreatesASerialCatalogueRecordAndItsSerialRecord()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Zephyr");
                string ordID = AddOrder(site, word, "orders_edit.aspx?Serial=1", new[] { "txtOrdSuppID", "2", "txtOrdOrderType", "Subscription" },
                    new[] { "txtOrdCatTitle", word + " Quarterly", "txtOrdCatPublisher", "Gale House", "txtOrdSerFrequency", "Quarterly",
                        "txtOrdSerDateStart", "1 Jan 2027", "txtOrdSerDateExpire", "31 Dec 2027", "txtOrdSerDateRenew", "1 Dec 2027" });
                Assert.Equal("Quarterly", Field(site.Wpp("Orders", "find OrdID = " + ordID), "OrdSerFrequency"));
                OpenForReceiving(site, ordID);
                // A subscription opened for receiving shows the subscription editor.
                Assert.Contains("Edit subscription", site.Html);
                // The catalogue record is created here without marking the order received first.
                site.Post(Values(), "EditScreenControl1$createcatalog");
                string catID = Field(site.Wpp("Orders", "find OrdID = " + ordID), "OrdCatID");
                string catalog = site.Wpp("Catalog", "find CatID = " + catID);
                Assert.Equal("Serial", Field(catalog, "CatRecordType"));
                Assert.Equal("Quarterly", Field(catalog, "CatSerFrequency"));
                Assert.Equal("Gale House", Field(catalog, "CatPublisher"));

                site.Get("catalog_edit.aspx?RecordID=" + catID);
                // The serial is made from the catalogue edit screen and takes its title, supplier
                // and expiry date from the order.
                site.Post(Values(), null, "EditScreenControl1$createserial");
                string serial = site.Wpp("Serials", "find SerCatID = " + catID);
                Assert.Equal(word + " Quarterly", Field(serial, "SerTitle"));
                Assert.Equal("2", Field(serial, "SerSuppID"));
                Assert.Equal("31 Dec 2027", Field(serial, "SerDateExpire"));
            }
        }

        /// <summary>
        /// Tests the order search, a claim mailed to the supplier's address, and renewal of a
        /// subscription.
        /// </summary>
        [Fact]
        public void OrdersAreFoundRenewedAndClaimedByEmailToTheSupplier()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Birch");
                string supplier = AddSupplier(site, word + " Supply", "claims@" + word.ToLower() + ".example.com");
                string ordID = AddOrder(site, word, "orders_edit.aspx?Serial=1", new[] { "txtOrdSuppID", supplier, "txtOrdOrderType", "Subscription" },
                    new[] { "txtOrdCatTitle", word + " Journal", "txtOrdSerFrequency", "Monthly",
                        "txtOrdSerDateStart", "1 Jan 2027", "txtOrdSerDateExpire", "31 Dec 2027", "txtOrdSerDateRenew", "1 Dec 2027" });

                site.Search("orders_search.aspx", "QI1", word);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains(word + " Supply", site.Html);
                // Result links of a subscription order carry Serial=true, encoded either as %22 or
                // as &quot;.
                Assert.Matches("Serial=(%22|&quot;)true", site.Html);
                // Claims every ticked order by mail, which marks this order "claimed".
                site.Post(site.TickAll(), null, "ReportControl1$TopActionBar$EmailClaim");
                Assert.Contains("1 e-mail(s) sent.", site.Html);
                Assert.Equal("claimed", Field(site.Wpp("Orders", "find OrdID = " + ordID), "OrdStatus"));
                // Reads every mail file in the folder, not only new ones; the unique address ties
                // the match to this test.
                Assert.Contains(Directory.GetFiles("/tmp/genie-mail", "*.eml").Select(File.ReadAllText),
                    mail => mail.Contains("claims@" + word.ToLower() + ".example.com") && mail.Contains("Subject: Claim for ordered items"));

                site.Search("orders_search.aspx?Type=renew", "QI0", word);
                site.Post(site.TickAll(), null, "ReportControl1$TopActionBar$RenewOrders");
                Assert.Contains("The selected orders were renewed.", site.Html);
                // Renewal adds a new order numbered with ".1" after the old number.
                string renewed = site.Wpp("Orders", "find OrdOrderNumber = " + word + ".1");
                // The expiry and renew dates move on one year: 31 Dec 2027 becomes 31 Dec 2028 and
                // 1 Dec 2027 becomes 1 Dec 2028.
                Assert.Equal("31 Dec 2028", Field(renewed, "OrdSerDateExpire"));
                Assert.Equal("1 Dec 2028", Field(renewed, "OrdSerDateRenew"));
                Assert.Equal("new", Field(renewed, "OrdStatus"));
            }
        }

        // GenieAppConfig is internal to the site, so its readers are called by name.
        private static object Config(string method)
        {
            var type = typeof(Utils).Assembly.GetType("Evdanix.Genie.Utilities.GenieAppConfig");
            // Called with no arguments, so only parameterless readers can be reached this way.
            return type.GetMethod(method).Invoke(type.GetProperty("Instance").GetValue(null), null);
        }

        /// <summary>
        /// Checks the order status list, the currency format, and the field maps from an order to
        /// catalogue, item and serial records.
        /// </summary>
        [Fact]
        public void OrderStatusesTotalsAndTheFieldMapsFromOrderToCatalogueItemAndSerial()
        {
            SiteContext.Request();
            // the values Order_Edit sets: "new" for a new line item, "receiving" on Mark received
            var statuses = ((XmlNodeList)Config("GetOrderStatus")).Cast<XmlNode>().ToDictionary(n => n.Attributes["Usage"].Value, n => n.Attributes["Display"].Value);
            Assert.Equal("New", statuses["new"]);
            Assert.Equal("Received", statuses["receiving"]);
            // a line item's total: list price times copies in CurrencyFormat
            Assert.Equal("25.00", (Utils.GenieCurrencyParser("12.50") * 2).ToString((string)Config("GetCurrencyFormat")));

            // The item order map sends order fields to catalogue fields, as the receiving test saw
            // for title and author.
            var toCatalog = (Hashtable)Config("GetItemOrderToCatalogMap");
            Assert.Equal("CatTitle", toCatalog["OrdCatTitle"]);
            Assert.Equal("CatAuthor", toCatalog["OrdCatAuthor"]);
            Assert.Equal("CatSerFrequency", ((Hashtable)Config("GetSerialOrderToCatalogMap"))["OrdSerFrequency"]);
            // The record type given to a catalogue record made from a serial order, as the
            // subscription test read back.
            Assert.Equal("Serial", Config("GetRecordTypeForSerialOrder"));
            var toItem = (Hashtable)Config("GetOrderToItemMap");
            // The order-to-item map links new item records back to their order and catalogue
            // record.
            Assert.Equal("ItemOrdID", toItem["OrdID"]);
            Assert.Equal("ItemCatID", toItem["OrdCatID"]);
            Assert.Equal("SerCatID", ((Hashtable)Config("GetCatalogToSerialMap"))["CatID"]);
        }
    }
}
