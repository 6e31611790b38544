/*
 * Wires a web application's lifecycle events to shared configuration, culture and sign-in
 * handling. At start-up it sets how outbound server certificates are checked, seeds application
 * state and creates the one static Configuration object that pages read through. Each new session
 * loads page settings and field maps, sending the user to an error page if that fails. Each
 * request takes its UI culture from a cookie, and unauthenticated requests for ordinary pages
 * record where to return after login.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.ComponentModel;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using Evdanix.Genie.Utilities;
using System.Threading;
using System.Globalization;

namespace Evdanix.Genie
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Name of the cookie in which the unauthenticated branch of
        /// Application_AuthenticateRequest stores the return address.
        /// </summary>
        public const string ReturnUrl = "MixedSecurity.ReturnUrl";
        public const string GenieSerialPrefix = "DBTWinfo:";
        public const string GenieSerialNumber = "DXxx-xxx-xxxx";
        private IContainer components;
        /// <summary>
        /// Shared by every request and session; it stays null until Application_Start has run.
        /// </summary>
        public static Configuration AppConfig;

        public Global()
        {
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new Container();
        }

        public void Application_Start(object sender, EventArgs e)
        {
            // Process-wide: any outbound TLS connection made through ServicePointManager will now
            // accept a server certificate only when the handler reports no policy errors.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

            // Application-wide counter, started at zero.
            Application["NumberOfLoggedInUsers"] = 0;
            Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for Genie application only.";
            AppConfig = new Configuration();
        }

        public bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error, such as a name mismatch or an untrusted chain, rejects the
            // certificate.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public void Session_Start(object sender, EventArgs e)
        {
            try
            {
                GenieAppConfig.Instance.GetOpacPages();

                // The returned string is discarded, so only an exception from this call matters
                // here.
                GenieFieldMaps.Instance.MapError();                
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                // The message is kept in the session so the error page can show what failed.
                Session["ConfigError"] = ex.Message;
                Server.Transfer("error.aspx");
            }
        }

        public void Application_BeginRequest(Object sender, EventArgs e)
        {
            // Mono reads no control adapters from App_Browsers files, so the text box adapter is
            // set on each request's browser here, keyed by type as Mono's Control looks it up.
            Request.Browser.Adapters[typeof(System.Web.UI.WebControls.TextBox)] = typeof(TextBoxAdapter);
            // Mono names the charset (UTF-8) of an HTML reply only once Response.Charset has been read.
            string charset = Response.Charset;
            try
            {
                // A culture name such as "fr-FR" sets the UI culture to French (France). Only the
                // UI culture changes, so date and number formatting are unaffected.
                string userLocale = Utils.GetCookie("UserLocale");
                if (!String.IsNullOrEmpty(userLocale))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(userLocale);
                }
            }
            catch (Exception ex)
            {
                // A malformed culture name makes the CultureInfo constructor throw; it is logged,
                // and the request goes on in the default culture.
                Utils.LogErrors(ex);
            }
        }

        public void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            if (Request.IsAuthenticated)
            {
                string user = User.Identity.Name;
                GenericIdentity identity = new GenericIdentity(user);
                string roles = Keys.GetCurrentRole();
                // With an empty role string, the principal that authentication set up is left
                // unchanged.
                if (roles != "")
                {
                    // The whole role string becomes one role, even if it holds several names.
                    string[] rolearray = { roles };
                    Context.User = new GenericPrincipal(identity, rolearray);
                }
            }
            // capture Return Url
            else
            {
                // "/app/Results.aspx" gives lastSlash 4 and pageName "Results.aspx". A path with
                // no slash gives -1, so the whole path becomes the name.
                int lastSlash = Request.Path.LastIndexOf("/");
                string pageName = Request.Path.Substring(lastSlash + 1);
                // Login pages are skipped, so a successful login never returns to a login page.
                // The case-insensitive comparison also catches "Login.aspx".
                if (pageName.ToUpper() != "LOGIN.ASPX" && pageName.ToUpper() != "WINLOGIN.ASPX")
                {
                    string queryString = Utils.BuildSearchQueryString(Request);
                    string returnUrl = Request.Path;
                    if (queryString.Length > 0)
                    {
                        returnUrl += "?";
                    }
                    // A path of "/app/Results.aspx" and a query of "q=x" give
                    // "/app/Results.aspx?q=x". An empty query leaves the bare path.
                    returnUrl += queryString;

                    // beware of loops; only pages are kept, because images and other files also
                    // pass through here when the host sends every request to the application
                    if (returnUrl.IndexOf("WebResource.axd") == -1 && pageName.ToLower().EndsWith(".aspx"))
                    {
                        Response.Cookies[ReturnUrl].Value = returnUrl;
                    }
                }
            }
        }

        public void Application_Error(object sender, EventArgs e)
        {

        }

        public void Session_End(object sender, EventArgs e)
        {

        }

        public void Application_End(object sender, EventArgs e)
        {

        }

        #region Configuration class
        /// <summary>
        /// Holds no state of its own and forwards to the application config and field-map
        /// singletons, so every call reflects their current values.
        /// </summary>
        public class Configuration
        {
            public void SaveConfig()
            {
                GenieAppConfig.Instance.SaveConfig();
            }

            public string GetValue(string key)
            {
                return GenieAppConfig.Instance.GetValue(key);
            }

            public void SetValue(string key, string val)
            {
                GenieAppConfig.Instance.SetValue(key, val);
            }

            public bool IsPresto()
            {
                // Branding depends only on this stored setting matching exactly, so a different
                // case or an empty value selects the default logos and heading key.
                return (GenieAppConfig.Instance.GetValue("GenieBranding") == "Presto");
            }

            public string SmallLogoName()
            {
                if (IsPresto())
                    return "images/PrestoSL-192.gif";
                else
                    return "images/Genie-LS-192.gif";
            }

            public string LogoName()
            {
                if (IsPresto())
                    return "images/PrestoSL-199.gif";
                else
                    return "images/Genie-LS-199.gif";
            }

            public string GenieHeading(bool bAddColon)
            {
                // Reads through the static instance rather than this one; both see the same
                // singleton data.
                string headingKey = Global.AppConfig.IsPresto() ? "PrestoHeading" : "GenieHeading";                
                string heading = GenieAppConfig.Instance.GetValue(headingKey);
                // The colon is added only to a non-empty heading: "Catalog" becomes "Catalog: ",
                // while an empty heading stays empty.
                if (bAddColon && !String.IsNullOrEmpty(heading)) heading += ": ";

                return heading;
            }

            public string AltLabel(string TextbaseName, string FieldName, string DefaultValue)
            {
                return GenieFieldMaps.Instance.AltLabel(TextbaseName, FieldName, DefaultValue);
            }

            public string AltName(string TextbaseName, string FieldName)
            {
                return GenieFieldMaps.Instance.AltName(TextbaseName, FieldName);
            }

            public string BrowseURL(string TextbaseName, string FieldName, string ControlName, int indexType)
            {
                // The field's alternate name serves as the fallback label when no alternate label
                // is mapped.
                string label = AltLabel(TextbaseName, FieldName, AltName(TextbaseName, FieldName));
                // The URL sits inside a single-quoted JavaScript string, so "Author's" becomes
                // "Author\'s" to keep the literal intact.
                label = label.Replace("'", "\\'");
                // myRootDirectory and OpenerName are joined in on the client, so both must exist
                // as script variables on the page that uses the link. The popup opens at 500 by
                // 300.
                string url = "javascript:NewWindow('/EvdanixBrowse/index_browse.aspx?TN=" + TextbaseName + "&XC=" + Keys.WppDll() + "&QF=" + AltName(TextbaseName, FieldName) + "&QFS=" + AltName(TextbaseName, FieldName) + "&QDS=" + label + "&QI=" + ControlName + "&MF=" + ResUtil.GetCultureMsgFile(true) + ResUtil.GetCultureParamBrowse() + "&IdxType=" + indexType + "&Target=edit&Root='+myRootDirectory+'&Opener='+OpenerName,'','500','300','center','front')";
                return url;
            }

            public string IndexBrowseURL(string TextbaseName, string FieldName, string ControlName, string needActualValue)
            {                
                string label = AltLabel(TextbaseName, FieldName, AltName(TextbaseName, FieldName));                
                label = label.Replace("'", "\\'");
                // Same popup as BrowseURL, except that the index type is always 1 and the caller's
                // ActualValue flag is passed through.
                string url = "javascript:NewWindow('/EvdanixBrowse/Index_browse.aspx?TN=" + TextbaseName + "&XC=" + Keys.WppDll() + "&QF=" + AltName(TextbaseName, FieldName) + "&QFS=" + AltName(TextbaseName, FieldName) + "&QDS=" + label + "&ActualValue=" + needActualValue + "&MF=" + ResUtil.GetCultureMsgFile(true) + ResUtil.GetCultureParamBrowse() + "&QI=" + ControlName + "&IdxType=1&Target=edit&Root='+myRootDirectory+'&Opener='+OpenerName,'','500','300','center','front')";
                return url;
            }

            public bool IsMapped(string TextbaseName, string FieldName)
            {
                // Only forwards to the field-map singleton, so the answer depends on the field
                // maps loaded at session start.
                return GenieFieldMaps.Instance.IsMapped(TextbaseName, FieldName);
            }

            public string MapError()
            {
                return GenieFieldMaps.Instance.MapError();
            }
        }
        #endregion
    }
}
