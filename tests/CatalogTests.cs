/*
 * Drives the catalogue, items, cart, order-check, upload and batch screens of the running site
 * through SiteClient. Each site test signs in, enters the records it needs and checks one or more
 * of these: the returned HTML, the URL query, cookies, files on disk, or the XML text that Wpp
 * returns for a textbase query. AddRecord is the shared first step: it reads the new record's ID
 * from RecordID in the landing URL, and later requests, edit-screen links and Wpp queries reuse
 * that ID. The last three tests, and the two before them, skip the site round trip. They call
 * SiteContext.Request first and then use Utils, QueryField, ReportField and EditField directly in
 * this process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Evdanix.Genie.Utilities;
using Xunit;
using static Genie.Tests.SiteClient;

namespace Genie.Tests
{
    // The catalogue and items jobs on the running site, signed in as a cataloguer, on records each
    // test enters itself; then the rules they rest on, run in this process.
    public class CatalogTests
    {
        // Adds a catalogue record on the edit screen and returns its ID.
        private static string AddRecord(SiteClient site, string title, params string[] fields)
        {
            // The edit screen is fetched before posting, so the add goes to a freshly loaded,
            // empty form rather than whatever page the client last showed.
            site.Get("catalog_edit.aspx");
            // Fields come in name/value pairs: AddRecord(site, "X", "txtCatAuthor", "Y") sends
            // txtCatAuthor=Y alongside the title.
            var values = Values(fields);
            // The title is set after Values, so it replaces any txtCatTitle passed in fields.
            values["txtCatTitle"] = title;
            site.Post(values, "EditScreenControl1$add");
            // A landing query of ?RecordID=42 gives "42". When the add is refused the regex does
            // not match, and Groups[1].Value is then an empty string rather than null.
            return Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
        }

        [Fact]
        public void CatalogSearchFindsOnOneAndOnSeveralFieldsSaysWhenNothingMatchesAndSwitchesTheLanguage()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                // Both records carry the same word, so the counts below refer only to what this
                // test added, as long as that word appears nowhere else in the textbase.
                string word = Unique("Lantern");
                AddRecord(site, word + " Atlas", "txtCatAuthor", "Mira Holt");
                AddRecord(site, word + " Guide", "txtCatAuthor", "Ivo Brandt");

                site.Search("catalog_search.aspx", "QI0", word);
                Assert.Contains("2 record(s) found", site.Html);
                // A second box on QI1 narrows the word search to the one record whose author
                // matches, so only the Guide title is listed.
                site.Search("catalog_search.aspx", "QI0", word, "QI1", "Brandt");
                Assert.Contains("1 record(s) found", site.Html);
                Assert.Contains(word + " Guide", site.Html);
                site.Search("catalog_search.aspx", "QI0", Unique("Nothing"));
                Assert.Contains("0 record(s) found", site.Html);

                site.Get("catalog_search.aspx");
                // The culture dropdown is named as the posting control. The new language then
                // shows in two places: the UserLocale cookie and the option marked selected in the
                // returned page.
                site.Post(Values("ddlCulture", "de-DE"), null, "NavbarUserControl1$ddlCulture");
                Assert.Equal("de-DE", site.Cookies.GetCookies(site.Url)["UserLocale"].Value);
                Assert.Contains("selected=\"selected\" value=\"de-DE\"", site.Html);
            }
        }

        [Fact]
        public void CatalogResultsShowBriefPagesFullRecordWithItemsXsltListAndAddToTheCart()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Harbour");
                string id = AddRecord(site, word + " One");
                foreach (string n in new[] { "Two", "Three", "Four" })
                    AddRecord(site, word + " " + n);
                // One item is generated for the first record, with the word as its barcode, so the
                // word shows up in that record's item section.
                site.Get("items_generate.aspx?CatalogID=" + id);
                site.Post(Values("txtnumberofitems", "1", "txtItemBarCode", word), "EditScreenControl1$createitems");

                site.Search("catalog_search.aspx", "QI0", word);
                Assert.Contains("4 record(s) found", site.Html);
                // Four records match but the fourth title is not on the first page, so the brief
                // list pages them and NextRecords brings the fourth in.
                Assert.DoesNotContain(word + " Four", site.Html);
                site.Post(Values(), null, "ReportControl1$TopActionBar$NextRecords");
                Assert.Contains(word + " Four", site.Html);
                // The test goes back to the first page so that the first DetailButton opens record
                // 1 of the 4.
                site.Post(Values(), null, "ReportControl1$TopActionBar$PrevRecords");

                site.Post(Values(), null, site.Targets("DetailButton")[0]);
                Assert.Contains("Record 1 of 4", site.Html);
                Assert.Contains("Item Information", site.Html);
                // With Singleline, Item Information.* takes everything from that heading to the
                // end of the page, and the word must occur somewhere in it.
                Assert.Contains(word, Regex.Match(site.Html, "Item Information.*", RegexOptions.Singleline).Value);
                site.Post(Values(), null, "ReportControl1$btnAddToCart");
                // After adding to the cart, the cart image appears and the add button is no longer
                // offered for this record.
                Assert.Contains("id=\"ReportControl1_CartImage\"", site.Html);
                Assert.DoesNotContain("ReportControl1$btnAddToCart", site.Html);

                // Report option 1 switches to the XSLT list, named in ReportName of the URL. That
                // list shows the carted record with Remove from Cart and a Next 2 paging link.
                site.Post(Values("ReportOptions", "1"), null, "ReportControl1$ReportSelection1$ReportOptions");
                Assert.Contains("ReportName=CatalogList.xslt", site.Url.Query);
                Assert.Contains("Full display", site.Html);
                Assert.Contains("Remove from Cart", site.Html);
                Assert.Contains("Next 2", site.Html);

                // AC=QBE_QUERY lists the cart's records; the One record carted above must be among
                // them.
                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                Assert.Contains(word + " One", site.Html);
            }
        }

        [Fact]
        public void CatalogEditRefusesAnEmptyTitleAddsSavesDuplicatesStepsSwitchesTabsAndDeletes()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "catalog_edit.aspx"))
            {
                // An add with no title is refused. The URL keeps an empty query, which would leave
                // AddRecord with an empty ID, and the required-title message is shown.
                site.Post(Values("txtCatAuthor", "Nobody"), "EditScreenControl1$add");
                Assert.Equal("", site.Url.Query);
                Assert.Contains("Title is required.", site.Html);

                string word = Unique("Meadow");
                string id = AddRecord(site, word);
                Assert.Contains("The record was added.", site.Html);
                site.Post(Values("txtCatPublisher", "Fieldfare Press"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);
                Assert.Contains("value=\"Fieldfare Press\"", site.Html);

                // Duplicate reopens the form as a copy, with Duplicate=true in the query and the
                // saved publisher still filled in. Adding it under a new title gives a record with
                // a different ID.
                site.Post(Values(), "EditScreenControl1$duplicate");
                Assert.Contains("Duplicate=true", site.Url.Query);
                Assert.Contains("value=\"Fieldfare Press\"", site.Html);
                site.Post(Values("txtCatTitle", word + " Copy"), "EditScreenControl1$add");
                string copy = Regex.Match(site.Url.Query, "RecordID=(\\d+)").Groups[1].Value;
                Assert.NotEqual(id, copy);

                site.Search("catalog_search.aspx", "QI0", word);
                // The edit screen is opened with StartPage=search right after the search, so next
                // and previous move through its results: from the original to the copy and back.
                site.Get("catalog_edit.aspx?StartPage=search&RecordID=" + id);
                site.Post(Values(), "EditScreenControl1$nextrecord");
                Assert.Contains("RecordID=" + copy, site.Url.Query);
                site.Post(Values(), "EditScreenControl1$prevrecord");
                Assert.Contains("RecordID=" + id, site.Url.Query);

                Assert.Contains("<option value=\"Quarterly\">", site.Html);
                // The serial tab starts hidden. Posting MultiPage1 with argument 1 shows it and
                // hides the record tab instead.
                Assert.Contains("id=\"EditScreenControl1_serial\" class=\"PageContent\" style=\"display:none;\"", site.Html);
                site.Post(Values("__EVENTARGUMENT", "1"), null, "EditScreenControl1$MultiPage1");
                Assert.Contains("id=\"EditScreenControl1_record\" class=\"PageContent\" style=\"display:none;\"", site.Html);
                // The tab image URL is read from the page and fetched; a body starting with GIF
                // shows the image is actually served.
                Assert.StartsWith("GIF", site.Get(Regex.Match(site.Html, "<img src=\"([^\"]*tab_left_icon.gif)\"").Groups[1].Value));

                site.Get("catalog_edit.aspx?RecordID=" + copy);
                site.Post(Values(), "EditScreenControl1$delete");
                // After the delete, a query for the copy's ID returns setCount 0. The original is
                // untouched, and its CatSerFrequency is still empty because no frequency was ever
                // chosen.
                Assert.Contains("setCount=\"0\"", site.Wpp("Catalog", "find CatID = " + copy));
                Assert.Equal("", Field(site.Wpp("Catalog", "find CatID = " + id), "CatSerFrequency"));
            }
        }

        [Fact]
        public void AValidationListFieldOffersTheEntriesOfItsFieldToPickFrom()
        {
            // This test adds no record, so it rests on record 1 already existing and on the
            // subject entries checked below.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "catalog_edit.aspx?RecordID=1"))
            {
                // The page is HTML-decoded first so the quotes around the NewWindow argument are
                // literal. The capture stops where the script would join on myRootDirectory.
                var link = System.Text.RegularExpressions.Regex.Match(System.Net.WebUtility.HtmlDecode(site.Html), "NewWindow\\('(/EvdanixBrowse/[^']*)'\\+myRootDirectory");
                Assert.True(link.Success);
                // The picker page must write back into the subjects text box and offer existing
                // subject entries to pick.
                site.Get(link.Groups[1].Value + "/&Opener=Form1");
                Assert.Contains("getElementById(\"EditScreenControl1_txtCatSubjects\")", site.Html);
                Assert.Contains("pick(&quot;Gardening&quot;)", site.Html);
                Assert.Contains("pick(&quot;Bridges&quot;)", site.Html);
            }
        }

        [Fact]
        public void AnImageAndADocumentAreAttachedToARecordAndRemoved()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string title = Unique("Quarry"), id = AddRecord(site, title);
                string image = Unique("Cover") + ".gif", document = Unique("Contents") + ".txt";
                // Each triple holds the upload type, the file name, and the site folder the file
                // must land in.
                foreach (var file in new[] { new[] { "image", image, "RecordImages" }, new[] { "document", document, "Documents" } })
                {
                    site.Get("catalog_edit.aspx?RecordID=" + id);
                    // Here the link stays HTML-encoded in the page, so the pattern matches &#39;
                    // around it and the captured URL is decoded before the request.
                    string upload = WebUtility.HtmlDecode(Regex.Match(site.Html, "NewWindow\\(&#39;(fileupload\\.aspx[^#]*UploadType=" + file[0] + "[^#]*)&#39;").Groups[1].Value);
                    site.Get(upload);
                    // The six bytes GIF89a are sent as the file body. The upload popup answers
                    // with window.close() when it accepts the file.
                    site.Post(Values(), "btnUpload", null, "fileSource", file[1], Encoding.ASCII.GetBytes("GIF89a"));
                    Assert.Contains("window.close()", site.Html);
                    Assert.True(File.Exists(Path.Combine(SiteContext.Root, file[2], file[1])));
                }
                site.Search("catalog_search.aspx", "QI0", title);
                site.Post(Values(), null, site.Targets("DetailButton")[0]);
                Assert.Matches("<img src=\"[^\"]*/RecordImages/" + image + "\"", site.Html);
                // The full display shows the image as an img tag and the document as the FileLink
                // anchor, both under their folders.
                Assert.Matches("<a id='FileLink' href=\"[^\"]*/Documents/" + document + "\"", site.Html);
                site.Get("catalog_edit.aspx?RecordID=" + id);
                Assert.Contains("href=\"RecordImages/" + image + "\"", site.Html);
                Assert.Contains("href=\"Documents/" + document + "\"", site.Html);
                // Removing the image clears it from the edit page and empties the record's
                // CatImage element, while the document stays.
                site.Post(Values(), null, "EditScreenControl1$imageremove");
                Assert.DoesNotContain("RecordImages/" + image, site.Html);
                Assert.Contains("<inm:CatImage />", site.Wpp("Catalog", "find CatID = " + id));
                site.Get(WebUtility.HtmlDecode(Regex.Match(site.Get("catalog_edit.aspx?RecordID=" + id), "NewWindow\\(&#39;(fileupload\\.aspx[^#]*UploadType=image[^#]*)&#39;").Groups[1].Value));
                // An .aspx name is refused even though the content starts like a GIF, and the
                // record's image field stays empty.
                site.Post(Values(), "btnUpload", null, "fileSource", "cover.aspx", Encoding.ASCII.GetBytes("GIF89a"));
                Assert.Contains("File type not permitted.", site.Html);
                Assert.Contains("<inm:CatImage />", site.Wpp("Catalog", "find CatID = " + id));   // names no file that was not saved
                // The uploaded files sit in site folders outside the textbase, so the test deletes
                // them itself.
                File.Delete(Path.Combine(SiteContext.Root, "RecordImages", image));
                File.Delete(Path.Combine(SiteContext.Root, "Documents", document));
            }
        }

        [Fact]
        public void InfoCartListsRemovesMailsPrintsAndDownloadsAndCartMethodsAddsAndRemoves()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string word = Unique("Willow");
                string first = AddRecord(site, word + " First"), second = AddRecord(site, word + " Second");
                // Return names the page that CartMethods sends the browser back to; here it is the
                // cart page.
                site.Get("CartMethods.aspx?action=add&id=" + first + "&Return=catalog_cart.aspx");
                Assert.Equal("catalog_cart.aspx", site.Page);
                // The second record is added once with a return page and once without, so the cart
                // sees the same ID twice.
                site.Get("CartMethods.aspx?action=add&id=" + second + "&Return=catalog_cart.aspx");
                // with no return page and no referrer the request still goes back into the site
                site.Get("CartMethods.aspx?action=add&id=" + second);
                Assert.Equal("catalog_search.aspx", site.Page);
                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                // The count is 2 even though the second record was added twice, so the cart keeps
                // each ID only once.
                Assert.Contains("2 record(s) found", site.Html);

                // Index 1 picks the second remove button; the check that follows confirms it
                // belonged to the Second record.
                site.Post(Values(), null, site.Targets("RemoveFromCartButton")[1]);
                Assert.Contains("1 record(s) found", site.Html);
                Assert.DoesNotContain(word + " Second", site.Html);

                string subject = Unique("Reading list ");
                site.Post(Values("ActionList", "EmailText"), "GoButton");
                // the focus script reaches the box through the form's name
                Assert.Contains("document.form1['EmailSender'].focus()", site.Html);
                Assert.Contains("<form name=\"form1\"", site.Html);
                // The mail is found afterwards as an .eml file in the mail folder, recognised by
                // its unique subject line.
                site.Post(Values("EmailSender", "cataloger@library.test", "EmailTo", "reader@library.test", "EmailSubject", subject), "EmailSendButton");
                Assert.Contains("The cart was sent to reader@library.test.", site.Html);
                Assert.Contains(Directory.GetFiles("/tmp/genie-mail", "*.eml"), f => File.ReadAllText(f).Contains("Subject: " + subject));

                // DownloadXml returns the cart records as XML, with fields written as inm-prefixed
                // elements.
                site.Post(Values("ActionList", "DownloadXml"), "GoButton");
                Assert.Contains("<inm:CatTitle>" + word + " First</inm:CatTitle>", site.Html);
                // The cart page is loaded again so that the Print action is posted from the cart
                // and not from the XML download.
                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                site.Post(Values("ActionList", "Print"), "GoButton");
                Assert.Contains("RF=WebPrint", site.Url.Query);
                // WebPrint lays out each field as a table row, with the field name in th and the
                // value in td.
                Assert.Contains("<tr><th>CatTitle</th><td>" + word + " First</td></tr>", site.Html);

                // Removing the last remaining ID through CartMethods leaves the cart page with its
                // empty-cart message.
                site.Get("CartMethods.aspx?action=remove&id=" + first + "&Return=catalog_cart.aspx");
                site.Get("catalog_cart.aspx?AC=QBE_QUERY");
                Assert.Contains("The cart is empty.", site.Html);
            }
        }

        [Fact]
        public void ItemsAreGeneratedEditedDuplicatedSearchedAndReported()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string id = AddRecord(site, Unique("Orchard"));
                // The barcode is an eight-digit random number from 10000000 to 89999999, so adding
                // 1 keeps it at eight digits.
                string barcode = new Random().Next(10000000, 90000000).ToString();
                site.Get("items_generate.aspx?CatalogID=" + id);
                site.Post(Values("txtnumberofitems", "2", "txtItemBarCode", barcode, "txtItemLocation", "Main"), "EditScreenControl1$createitems");
                Assert.Contains("2 item(s) added.", site.Html);

                site.Get("items_edit.aspx?CatalogID=" + id + "&Opener=CatalogEdit");
                // Generated items take consecutive barcodes: 12345678 then 12345679. So the second
                // item's barcode must appear between > and <.
                Assert.Contains(">" + (int.Parse(barcode) + 1) + "<", site.Html);
                site.Post(Values("txtItemShelf", "K4"), "EditScreenControl1$save");
                Assert.Contains("The record was updated.", site.Html);
                site.Post(Values(), "EditScreenControl1$duplicate");
                // The duplicated item takes the barcode with 9 appended, e.g. 123456789, so it
                // cannot collide with the generated ones.
                site.Post(Values("txtItemBarCode", barcode + "9"), "EditScreenControl1$add");
                Assert.Contains("The record was added.", site.Html);
                Assert.Contains(">" + barcode + "9<", site.Html);

                // QI4 carries the catalogue ID. The search lands on items_report.aspx and finds 3
                // items: the two generated and the duplicate.
                site.Search("items_search.aspx", "QI4", id);
                Assert.Equal("items_report.aspx", site.Page);
                Assert.Contains("3 record(s) found", site.Html);
                Assert.Contains("items_edit.aspx?CatalogID=" + id, site.Html);

                // an item at a new location adds it to the record, and one location stays the primary
                site.Get("items_edit.aspx?CatalogID=" + id + "&Opener=CatalogEdit");
                site.Post(Values(), "EditScreenControl1$duplicate");
                site.Post(Values("txtItemBarCode", barcode + "8", "txtItemLocation", "Annex"), "EditScreenControl1$add");
                // The hidden LocationList value holds the record's locations, with an asterisk
                // marking the primary one.
                string locations = Regex.Match(site.Html, "name=\"LocationList\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
                Assert.Contains("Annex", locations);
                // Exactly one asterisk means adding the Annex item did not make a second primary
                // location.
                Assert.Single(Regex.Matches(locations, "\\*"));
            }
        }

        [Fact]
        public void CheckCatalogFromTheOrderScreenListsTheMatchAndLinksThePickedRecord()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                // A nine-digit random number with 0 appended gives a ten-digit ISBN string:
                // 123456789 becomes 1234567890.
                string isbn = new Random().Next(100000000, 999999999) + "0";
                string id = AddRecord(site, Unique("Estuary"), "txtCatISBN", isbn);
                site.Get("orders_edit.aspx");
                // The order uses the ISBN as item number but a different title, so any match must
                // come from the ISBN. The saved order page then offers a check_catalog.aspx popup.
                site.Post(Values("txtOrdOrderNumber", Unique("O"), "txtOrdItemNumber", isbn, "txtOrdCatTitle", Unique("Other")), "EditScreenControl1$add");
                Assert.Contains("NewWindow(&#39;check_catalog.aspx&#39;", site.Html);

                site.Get("check_catalog.aspx");
                Assert.Contains("1 catalog record(s) found for ISBN: " + isbn, site.Html);
                // Picking the first grid row links the record. The reply carries a script that
                // reloads the opener when a value equals 'true'.
                site.Post(Values(), null, site.Targets("ItemListGrid$ctl01$ctl00")[0]);
                Assert.Contains("The catalog record was linked to the order.", site.Html);
                Assert.Contains("value==&#39;true&#39;){window.opener.location.href", site.Html);
                // The order found by its item number must now hold the picked record's ID in
                // OrdCatID.
                Assert.Contains("<inm:OrdCatID>" + id + "</inm:OrdCatID>", site.Wpp("Orders", "find OrdItemNumber = " + isbn));
            }
        }

        [Fact]
        public void ImportAndConfigFilesAreUploadedAndTheActiveConfigDownloaded()
        {
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "bookwhere_upload.aspx?Type=ImportFile&Name=CatalogImport"))
            {
                string import = Unique("marc") + ".xml", config = Unique("MyCheck") + ".config";
                site.Post(Values(), "EditScreenControl1$save", null, "inImportFileUpload", import, Encoding.UTF8.GetBytes("<collection />"));
                // The uploaded import file may already have been processed by the time the page
                // returns, which is why two locations are checked below.
                Assert.Contains("Uploaded " + import, site.Html);
                // the textbase server moves an import file aside once it has imported it
                Assert.True(File.Exists(Path.Combine(SiteContext.Root, "Import", import)) || File.Exists(Path.Combine(SiteContext.Root, "Import", "imported", import)));

                site.Get("bookwhere_upload.aspx?Type=configfile");
                site.Post(Values(), "EditScreenControl1$save", null, "inConfigFileUpload", "Other.config", Encoding.UTF8.GetBytes("<x />"));
                // A config file not matching my*.config is refused before anything is written.
                Assert.Contains("Only my*.config files can be uploaded.", site.Html);
                site.Post(Values(), "EditScreenControl1$save", null, "inConfigFileUpload", config, Encoding.UTF8.GetBytes("<x />"));
                Assert.Contains("Uploaded " + config, site.Html);
                Assert.True(File.Exists(Path.Combine(SiteContext.Root, "MyConfigFiles", config)));
                // The dropdown value is the full path of the active Queries.config, and the
                // download returns its XML with the genie namespace.
                site.Post(Values("ddlConfigFiles", Path.Combine(SiteContext.Root, "ConfigFiles", "Queries.config")), "EditScreenControl1$download");
                Assert.Contains("<Queries xmlns=\"www.evdanix.com/genie\">", site.Html);

                // File.Delete does not throw when a file is missing, so this is harmless if the
                // import was moved to imported.
                File.Delete(Path.Combine(SiteContext.Root, "Import", import));
                File.Delete(Path.Combine(SiteContext.Root, "MyConfigFiles", config));
            }
        }

        [Fact]
        public void MarcXmlImportFileAddsItsRecordsThroughTheTransformWrittenOnReset()
        {
            using (var site = SiteClient.SignedIn("admin", "admin", "GenieAbout.aspx"))
            {
                // Reset, run as admin, reloads the configuration and writes out the MARC import
                // transform, which must map into CatTitle.
                site.Post(Values(), "btnReset");
                Assert.Contains("The configuration files were reloaded.", site.Html);
                Assert.Contains("<inmr0:CatTitle>", File.ReadAllText(Path.Combine(SiteContext.Root, "MarcImport", "MarcToGenieImport.xsl")));
            }
            string word = Unique("Marcimport"), import = word + ".xml";
            // These local helpers build MARCXML datafield and subfield elements, with both
            // indicators left blank.
            string Field(string tag, string subfields) => "<datafield tag=\"" + tag + "\" ind1=\" \" ind2=\" \">" + subfields + "</datafield>";
            string Sub(string code, string text) => "<subfield code=\"" + code + "\">" + text + "</subfield>";
            // There are two records. The first fills tags 020, 050, 100, 245, 260 and two 650s;
            // the second has only 090 and 245.
            string marc = "<collection xmlns=\"http://www.loc.gov/MARC21/slim\"><record>"
                + Field("020", Sub("a", "9780000000017")) + Field("050", Sub("a", "QL737") + Sub("b", ".Z1")) + Field("100", Sub("a", "Quill, Ada"))
                + Field("245", Sub("a", word + " owls") + Sub("c", "Ada Quill")) + Field("260", Sub("a", "Oslo") + Sub("b", "Fjord Press") + Sub("c", "2020"))
                + Field("650", Sub("a", "Owls")) + Field("650", Sub("a", "Birds of prey"))
                + "</record><record>" + Field("090", Sub("a", "QH81") + Sub("b", ".B2")) + Field("245", Sub("a", word + " woods")) + "</record></collection>";
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "bookwhere_upload.aspx?Type=ImportFile&Name=CatalogImport"))
            {
                site.Post(Values(), "EditScreenControl1$save", null, "inImportFileUpload", import, Encoding.UTF8.GetBytes(marc));
                Assert.Contains("Uploaded " + import, site.Html);

                site.Search("catalog_search.aspx", "QI0", word);
                Assert.Contains("2 record(s) found", site.Html);
                Assert.Contains(word + " owls", site.Html);
                Assert.Contains(word + " woods", site.Html);
                string owls = site.Wpp("Catalog", "find CatTitle ct " + word + " owls");
                // 100a maps to author, 260b to publisher, 260c to date, 020a to ISBN, and each
                // 650a to a subject entry. 050 a and b are joined by a space into the call number:
                // QL737 and .Z1 give QL737 .Z1.
                foreach (string field in new[] { "<inm:CatAuthor>Quill, Ada<", "<inm:CatPublisher>Fjord Press<", "<inm:CatDatePublished>2020<", "<inm:CatISBN>9780000000017<",
                    "<inm:CatSubjects>Owls<", "<inm:CatSubjects>Birds of prey<", "<inm:CatCallNumber>QL737 .Z1<" })
                    Assert.Contains(field, owls);
                // With no 050, the second record takes its call number from 090 the same way: QH81
                // .B2.
                Assert.Contains("<inm:CatCallNumber>QH81 .B2<", site.Wpp("Catalog", "find CatTitle ct " + word + " woods"));
                // Once imported, the file lies in the imported folder, so that is where it is
                // removed from.
                File.Delete(Path.Combine(SiteContext.Root, "Import", "imported", import));
            }
        }

        [Fact]
        public void BatchModifyIsForCataloguersAndBatchDeleteForAdministrators()
        {
            string word = Unique("Thistle");
            using (var site = SiteClient.SignedIn("cataloger", "cataloger"))
            {
                string first = AddRecord(site, word + " A");
                AddRecord(site, word + " B");
                site.Search("catalog_search.aspx", "QI0", word);
                // A cataloguer is offered batch modify but no batch delete action.
                Assert.DoesNotContain("BatchDelete", site.Html);
                var ticked = site.TickAll();
                site.Post(ticked, null, "ReportControl1$TopActionBar$BatchModify");
                // insertEntry adds Withdrawn to CatStatus in every ticked record, reported as 2 of
                // 2.
                site.Post(Values("ddlFields", "CatStatus", "btnListActions", "insertEntry", "tbNewEntry", "Withdrawn"), "GoButton");
                Assert.Contains("was updated in 2 of 2 records", site.Html);
                Assert.Contains("<inm:CatStatus>Withdrawn</inm:CatStatus>", site.Wpp("Catalog", "find CatID = " + first));
            }
            using (var site = SiteClient.SignedIn("admin", "admin"))
            {
                site.Search("catalog_search.aspx", "QI0", word);
                var ticked = site.TickAll();
                // As admin the same search offers BatchDelete, and afterwards no record with the
                // word remains.
                site.Post(ticked, null, "ReportControl1$TopActionBar$BatchDelete");
                Assert.Contains("2 record(s) deleted.", site.Html);
                Assert.Contains("setCount=\"0\"", site.Wpp("Catalog", "find CatTitle ct " + word));
            }
        }

        [Fact]
        public void QueryFieldsAndPostedBoxesBuildTheTextbaseQuery()
        {
            SiteContext.Request();
            var doc = new XmlDocument();
            doc.LoadXml("<QueryField FieldList=\"CatTitle|CatSubtitle\" ShowBoolean=\"false\" BooleanValue=\"OR\" />");
            var field = new QueryField(doc.DocumentElement);
            // The FieldList alternatives are split on |, and the first one, CatTitle, is the field
            // returned.
            Assert.Equal("CatTitle", field.GetFirstField());
            // ShowBrowse is true even though the element sets nothing for it.
            Assert.True(field.ShowBrowse);
            Assert.False(field.ShowBoolean);
            Assert.Equal("OR", field.BooleanValue);

            // Posted boxes come as QBn boolean, QFn field list and QIn text; %7c decodes to |. The
            // empty QI2 box adds no clause, and QB1=OR joins the second clause to the first.
            string posted = "AC=QBE_QUERY&TN=Catalog&QB0=AND&QF0=CatTitle%7cCatSubtitle&QI0=lantern&QB1=OR&QF1=CatAuthor&QI1=holt&QB2=AND&QF2=CatISBN&QI2=&";
            // The | between field alternatives becomes / inside the parentheses, and the default
            // operator is ct.
            Assert.Contains("<QY><![CDATA[Find ((('CatTitle' / 'CatSubtitle') ct lantern) OR (('CatAuthor') ct holt))]]></QY>",
                Utils.BuildXmlQueryInput("Catalog", posted, "", ""));
            // A text starting with an operator replaces ct: %3e2000 decodes to >2000, giving
            // ('CatDatePublished') >2000.
            Assert.Contains("<QY><![CDATA[Find ((('CatDatePublished') >2000))]]></QY>",
                Utils.BuildXmlQueryInput("Catalog", "QF0=CatDatePublished&QI0=%3e2000&", "", ""));
        }

        [Fact]
        public void ReportAndEditFieldsMapTheirNames()
        {
            SiteContext.Request();
            var doc = new XmlDocument();
            doc.LoadXml("<Fields><Field Name=\"CatTitle.ItemCatID\" /><Field Name=\"CatTitle\" Required=\"true\" ReadOnly=\"true\" /></Fields>");
            var linked = new ReportField(doc.DocumentElement.ChildNodes[0], "Items");
            // The name splits at the dot in the same X.L form that Entries reads. The part before
            // the dot is SecondaryField and the part after is PrimaryField. SubstituteName writes
            // the dot as _at_.
            Assert.True(linked.HasDot());
            Assert.Equal("CatTitle", linked.SecondaryField);
            Assert.Equal("ItemCatID", linked.PrimaryField);
            Assert.Equal("CatTitle_at_ItemCatID", linked.SubstituteName);

            // The keys list opens with ItemID, followed by a CRLF, and also includes ItemCatID.
            string keys = Utils.CollectSummaryReportKeyFields("Items", "ItemsBrief");
            Assert.StartsWith("<KeyFields>\r\n<KeyField>ItemID</KeyField>", keys);
            Assert.Contains("<KeyField>ItemCatID</KeyField>", keys);

            // Required and ReadOnly come from the Field element's attributes, and AppName keeps
            // the field name.
            var edit = new EditField("record", doc.DocumentElement.ChildNodes[1], "Catalog");
            Assert.Equal("CatTitle", edit.AppName);
            Assert.True(edit.Required);
            Assert.True(edit.ReadOnly);
        }

        [Fact]
        public void TheCartHoldsIdsOnceAndBecomesTheCartQuery()
        {
            var context = SiteContext.Request();
            var cart = new DataTable();
            cart.Columns.Add("ID", typeof(string));
            cart.Rows.Add("1");
            cart.Rows.Add("5");
            // The cart lives in the session as a DataTable under CatalogCart, with one string ID
            // per row.
            context.Session["CatalogCart"] = cart;
            Assert.True(Utils.IsInCart("5"));
            Assert.False(Utils.IsInCart("2"));
            Assert.Equal(2, Utils.GetCartCount());
            // The IDs are joined with / into a CatID query and url-encoded: find CatID=1 / 5
            // appears as find+CatID%3d1+%2f+5, followed by TN and the report name passed in.
            Assert.Contains("&QY=find+CatID%3d1+%2f+5&TN=Catalog&RF=InfoCartBrief", Utils.BuildCartQueryString("InfoCartBrief", true));
        }
    }
}
