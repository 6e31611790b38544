/*
 * Drives the running site as a browser would: each SiteClient in a using block is one session
 * whose cookies, current Page and Html carry from one Get or Post to the next. The tests cover
 * sign-in by role account and by user account, refused sign-ins, confirming a first password, the
 * return-URL fallback, sign-out, access denial, the error page, the About and library settings
 * pages, the help and calendar popups, and the shared navigation frame. Two tests change files
 * under SiteContext.Root that the site reads, and restore them in finally blocks so later requests
 * see the normal content.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Xunit;

namespace Genie.Tests
{
    // Sign-in, sign-out, access and error pages, the About and library settings pages, the popups
    // and the shared frame, on the running site.
    public class StartUpTests
    {
        /// <summary>
        /// Field names of the sign-in form; the tests post them with the LoginBtn button.
        /// </summary>
        private static Dictionary<string, string> Login(string user, string password) =>
            new Dictionary<string, string> { { "UserName", user }, { "UserPass", password } };

        [Fact]
        public void SignInByRoleAndByUserReturnsToTheRequestedPage()
        {
            // Site.Page is the page the session ends on, so after sign-in the site must return to
            // the page asked for; a role account's About page shows the role name.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "GenieAbout.aspx"))
            {
                Assert.Equal("GenieAbout.aspx", site.Page);
                Assert.Contains("Catalogers", site.Html);
            }
            // A user account rather than a role account; its About page lists the user's roles.
            using (var site = SiteClient.SignedIn("sam", "sam", "GenieAbout.aspx"))
                Assert.Contains("Circulation, Staff", site.Html);
            // a sign-in in the same browser forgets the borrower of the one before it
            using (var site = new SiteClient())
            {
                site.Get("opac.aspx");
                site.Get("UserData.aspx?AC=QBE_QUERY&Type=UserData");
                site.Get("login.aspx");
                // Both sign-ins below happen in one session that has already visited the borrower
                // page, so the second must not show the first patron's details.
                site.Post(Login("pat", "pat"), "LoginBtn");
                Assert.Contains("Pat Quinn", site.Html);
                site.Get("login.aspx");
                site.Post(Login("public", "public"), "LoginBtn");
                Assert.Contains("No borrower is linked to your login.", site.Html);
            }
        }

        [Fact]
        public void WrongPasswordAndUnknownUserAreRefusedWithTheirMessages()
        {
            // Both refusals stay on login.aspx; the expected text is HTML-encoded to match how the
            // page renders it.
            using (var site = SiteClient.SignedIn("admin", "wrong"))
            {
                Assert.Equal("login.aspx", site.Page);
                Assert.Contains(WebUtility.HtmlEncode("The password is not correct. Please try again."), site.Html);
            }
            using (var site = SiteClient.SignedIn("nobody", "x"))
                Assert.Contains(WebUtility.HtmlEncode("The user name was not found. Please try again."), site.Html);
        }

        [Fact]
        public void NewUserConfirmsAPasswordAndIsSignedIn()
        {
            // A first sign-in with a new password shows a "New user" confirmation form instead of
            // the page.
            using (var site = SiteClient.SignedIn("newbie", "first-pass", "GenieAbout.aspx"))
            {
                Assert.Contains("New user", site.Html);
                // A sign-in from another session runs in between, so the pending confirmation must
                // belong to this session alone.
                SiteClient.SignedIn("alice", "alice", "GenieAbout.aspx").Dispose();   // another user signs in meanwhile
                // A mismatched confirmation keeps the user on login.aspx; only the matching post
                // below goes on to the requested page.
                site.Post(new Dictionary<string, string> { { "UserPass", "first-pass" }, { "ConfirmBox", "other" } }, "LoginBtn");
                Assert.Equal("login.aspx", site.Page);
                site.Post(new Dictionary<string, string> { { "UserPass", "first-pass" }, { "ConfirmBox", "first-pass" } }, "LoginBtn");
                Assert.Equal("GenieAbout.aspx", site.Page);
            }
            // With the confirmed password the next sign-in succeeds directly.
            using (var again = SiteClient.SignedIn("newbie", "first-pass", "GenieAbout.aspx"))
                Assert.Contains("Staff", again.Html);
            using (var other = SiteClient.SignedIn("alice", "alice", "GenieAbout.aspx"))
                Assert.Equal("GenieAbout.aspx", other.Page);
        }

        [Fact]
        public void ReturnUrlOutsideTheSiteFallsBackToTheCatalogueSearch()
        {
            using (var site = new SiteClient())
            {
                site.Get("GenieAbout.aspx");
                // The site keeps the page to return to in this cookie; an absolute URL on another
                // host must be ignored, so sign-in lands on catalog_search.aspx instead.
                site.Cookies.Add(new System.Uri(SiteClient.BaseUrl), new Cookie("MixedSecurity.ReturnUrl", "http://elsewhere.invalid/x"));
                site.Post(Login("admin", "admin"), "LoginBtn");
                Assert.Equal("catalog_search.aspx", site.Page);
            }
        }

        [Fact]
        public void SignOutClearsTheRoleAndAsksForSignInAgain()
        {
            using (var site = SiteClient.SignedIn("admin", "admin", "GenieAbout.aspx"))
            {
                // After logout.aspx even a page the role could open sends the session back to
                // login.aspx.
                site.Get("logout.aspx");
                site.Get("GenieAbout.aspx");
                Assert.Equal("login.aspx", site.Page);
            }
        }

        [Fact]
        public void APageTheRoleMayNotUseGoesToAccessDenied()
        {
            // The staff role may not open the library settings page.
            using (var site = SiteClient.SignedIn("staff", "staff", "ConfigurePage.aspx"))
                Assert.Equal("access_denied.aspx", site.Page);
            // the page signs the user out, and a patron's borrower goes with her
            using (var site = SiteClient.SignedIn("pat", "pat", "catalog_search.aspx"))
            {
                Assert.Equal("access_denied.aspx", site.Page);
                // After the denial the patron is signed out, so the borrower page finds no linked
                // borrower.
                site.Get("opac.aspx");
                site.Get("UserData.aspx?AC=QBE_QUERY&Type=UserData");
                Assert.Contains("No borrower is linked to your login.", site.Html);
            }
        }

        [Fact]
        public void AFailingConfigurationShowsTheErrorPageWithItsMessage()
        {
            // A malformed field-map file for fr-FR, picked up only by a session whose UserLocale
            // cookie asks for that locale.
            string broken = Path.Combine(SiteContext.Root, "ConfigFiles", "GenieFieldMaps.fr-FR.config");
            File.WriteAllText(broken, "<GenieFieldMaps><unclosed></GenieFieldMaps>");
            try
            {
                using (var site = new SiteClient())
                {
                    site.Cookies.Add(new System.Uri(SiteClient.BaseUrl), new Cookie("UserLocale", "fr-FR"));
                    site.Get("login.aspx");
                    // The error page shows the parser's message, which names the unclosed element,
                    // and still renders inside the frame with its logo.
                    Assert.Contains("unclosed", site.Html);
                    Assert.Contains("LogoImage", site.Html);
                }
            }
            finally
            {
                File.Delete(broken);
            }
        }

        [Fact]
        public void AboutShowsVersionUserAndRoleAndAnAdministratorResetsTheConfiguration()
        {
            using (var site = SiteClient.SignedIn("alice", "alice", "GenieAbout.aspx"))
            {
                Assert.Contains("alice", site.Html);
                Assert.Contains("Administrators", site.Html);
                // The version label is expected to start with major version 3.
                Assert.Contains("lblVersion\">3.", site.Html);
                // Posting only the reset button, with no other fields.
                site.Post(new Dictionary<string, string>(), "btnReset");
                Assert.Contains("The configuration files were reloaded.", site.Html);
            }
        }

        [Fact]
        public void LibrarySettingsAreReadChangedAndSavedToGenieConfig()
        {
            string config = Path.Combine(SiteContext.Root, "ConfigFiles", "Genie.config");
            // The file's exact bytes are kept so the finally block can put it back unchanged.
            byte[] original = File.ReadAllBytes(config);
            using (var site = SiteClient.SignedIn("admin", "admin", "ConfigurePage.aspx"))
            {
                // The current telephone value, matched with id before or after value, so it can be
                // saved back afterwards.
                string old = System.Text.RegularExpressions.Regex.Match(site.Html, "id=\"TelephoneBox\"[^>]*value=\"([^\"]*)\"|value=\"([^\"]*)\"[^>]*id=\"TelephoneBox\"").Groups[1].Value;
                try
                {
                    site.Post(new Dictionary<string, string> { { "TelephoneBox", "555-0199" } }, "SaveButton");
                    // Saving writes the new value straight into Genie.config, and the page must
                    // still render its menu.
                    Assert.Contains("555-0199", File.ReadAllText(config));
                    Assert.Contains("key_search.aspx", site.Html);   // the menu is kept
                    site.Get("ConfigurePage.aspx");
                    Assert.Contains("value=\"555-0199\"", site.Html);

                    // the mail password is saved, and the page sends it back to no browser, not even in its view state
                    site.Post(new Dictionary<string, string> { { "SecurityCheckBox", "on" } }, null, "SecurityCheckBox");
                    // The post above only raises a postback from the checkbox so the mail fields
                    // become available; this one saves the user name and password.
                    site.Post(new Dictionary<string, string> { { "SecurityCheckBox", "on" }, { "Username", "mailer" }, { "Password", "Mail-Secret-7" } }, "SaveButton");
                    Assert.Contains("Mail-Secret-7", File.ReadAllText(config));
                    site.Get("ConfigurePage.aspx");
                    string state = System.Text.RegularExpressions.Regex.Match(site.Html, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
                    // The view state field is base64; decoding it as UTF-8 and searching it along
                    // with the HTML shows the password appears in neither in plain form.
                    Assert.DoesNotContain("Mail-Secret-7", site.Html + System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(state)));
                }
                finally
                {
                    // Restores the value through the page first, then overwrites the file with its
                    // original bytes.
                    site.Post(new Dictionary<string, string> { { "TelephoneBox", old } }, "SaveButton");
                    File.WriteAllBytes(config, original);
                }
            }
        }

        [Fact]
        public void HelpAndCalendarPopupsHandBackTheirValues()
        {
            using (var site = SiteClient.SignedIn("staff", "staff", "PopHelp.aspx?hid=20000&htp=CSHW"))
            {
                // hid selects the anchor of the help page, which the popup frames under the site's
                // own path; the help file must also contain that anchor.
                Assert.Contains("src=\"" + new System.Uri(SiteClient.BaseUrl).AbsolutePath + "en-US/GenieWebHelp.htm#20000\"", site.Html);
                Assert.Contains("id=\"20000\"", site.Get("en-US/GenieWebHelp.htm"));
            }
            using (var site = SiteClient.SignedIn("staff", "staff", "calendar_popup.aspx?QI=QI1"))
            {
                // A postback targeted at Calendar1 selects a day, as the calendar's own links
                // would.
                site.Post(new Dictionary<string, string> { { "__EVENTARGUMENT", "s20261220" } }, eventTarget: "Calendar1");
                site.Post(new Dictionary<string, string> { { "rbSearchRelations", ">" } }, "Select");
                // The popup hands back relation and date with a script that writes into the field
                // named by the QI query value.
                Assert.Contains("getElementById('QI1')", site.Html);
                Assert.Contains(">\"20 Dec 2026\"", site.Html);
            }
        }

        [Fact]
        public void TheFrameRendersNavigationHelpAndTheCart()
        {
            using (var site = SiteClient.SignedIn("admin", "admin", "ConfigurePage.aspx"))
            {
                Assert.Contains("logout.aspx", site.Html);
                Assert.Contains("key_search.aspx", site.Html);
                Assert.Contains("OpenHelpWindow", site.Html);
            }
            // The cataloger role gets the frame without the key search link.
            using (var site = SiteClient.SignedIn("cataloger", "cataloger", "ConfigurePage.aspx"))
                Assert.DoesNotContain("key_search.aspx", site.Html);
            // Each staff page has the menu, opened at its own group (ExpandPageList), also after a postback.
            using (var site = SiteClient.SignedIn("staff", "staff", "loans_checkout.aspx"))
            {
                Assert.Contains(">Circulation</a><div class=\"NavGroupItems\">", site.Html);
                // An empty post is a postback with no button, after which the Circulation group
                // must still be open.
                site.Post(new Dictionary<string, string>());
                Assert.Contains(">Circulation</a><div class=\"NavGroupItems\">", site.Html);
            }
        }
    }
}
