using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;

namespace Genie.Tests
{
    // Runs the site's own classes inside this test process as if a request of the site were being
    // served: HttpContext with a session, the site root src/ and its web.config, and a request URL
    // on the running site (GENIE_URL), so the code reaches the textbase server stand-in there.
    public static class SiteContext
    {
        public static readonly string Root = FindRoot();
        private static readonly Uri Site = new Uri(SiteClient.BaseUrl);

        static SiteContext()
        {
            AppDomain.CurrentDomain.SetData(".appPath", Root + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appId", "tests");
            AppDomain.CurrentDomain.SetData(".hostingVirtualPath", "/");
            AppDomain.CurrentDomain.SetData(".hostingInstallDir", "/usr/lib/mono/4.5");
            Evdanix.Genie.Global.AppConfig = new Evdanix.Genie.Global.Configuration();
            // The SOAP URLs are application settings, which Mono reads from the host's own config.
            var settings = (SettingsBase)typeof(Evdanix.Genie.Global).Assembly.GetType("Evdanix.Genie.Properties.Settings")
                .GetProperty("Default").GetValue(null);
            settings["Genie_GenieKeySOAP_GenieKey_SOAP"] = new Uri(Site, "/ics-wpd/soap/GenieKey_input.icx").ToString();
            settings["Genie_TextbaseSOAP_Textbase_SOAP"] = new Uri(Site, "/ics-wpd/soap/Textbase_input.icx").ToString();
        }

        // A fresh request of 'page' signed in with 'role'.
        public static HttpContext Request(string page = "catalog_search.aspx", string query = "", string role = "Administrators")
        {
            // A first HttpContext makes Mono switch ConfigurationManager to a web configuration that
            // does not find web.config outside a host; this process keeps reading it as its own file.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var fileConfig = configSystem.GetValue(null);
            var context = new HttpContext(new SiteRequest(page, query));
            configSystem.SetValue(null, fileConfig);
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("tests",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            Evdanix.Genie.Utilities.Keys.SetCurrentRole(role);
            return context;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "web.config")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        private class SiteRequest : SimpleWorkerRequest
        {
            public SiteRequest(string page, string query) : base(page, query, new StringWriter()) { }
            public override string GetServerName() => Site.Host;
            public override int GetLocalPort() => Site.Port;
        }
    }
}
