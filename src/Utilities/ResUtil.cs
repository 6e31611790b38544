using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Localised strings and the culture-dependent names (message file, help folder, form names,
    /// e-mail templates) used throughout the site.
    /// </summary>
    public class ResUtil
    {
        /// <summary>
        /// Class key of App_GlobalResources/GlobalResource.resx and its culture variants.
        /// </summary>
        private const string ResourceClass = "GlobalResource";

        /// <summary>
        /// Cookie read by Global.Application_BeginRequest to set the UI culture of each request.
        /// </summary>
        private const string LocaleCookie = "UserLocale";

        /// <summary>
        /// Returns the resource string for the current UI culture, formatted with args when any are
        /// given. A missing key returns the key itself followed by the arguments, so a gap in a
        /// resource file shows up on the page instead of failing it.
        /// </summary>
        public static string GetString(string key, params object[] args)
        {
            string value = null;
            try
            {
                value = HttpContext.GetGlobalResourceObject(ResourceClass, key, Thread.CurrentThread.CurrentUICulture) as string;
            }
            catch (Exception)
            {
                // No HTTP context or no compiled resources: fall back to the key below.
            }

            bool hasArgs = (args != null && args.Length > 0);
            if (value == null)
            {
                return hasArgs ? key + " " + string.Join(" ", args) : key;
            }
            if (!hasArgs)
            {
                return value;
            }
            try
            {
                return string.Format(value, args);
            }
            catch (FormatException)
            {
                return value;
            }
        }

        /// <summary>
        /// Name of the current UI culture (e.g. "fr-FR"). The per-culture config caches are keyed
        /// by it, and it is compared with the Name of the LanguageSetting entries.
        /// </summary>
        public static string GetCulture()
        {
            return Thread.CurrentThread.CurrentUICulture.Name;
        }

        /// <summary>
        /// Switches the UI culture for the rest of this request and, through the UserLocale cookie,
        /// for the following requests. An unknown culture name is logged and ignored.
        /// </summary>
        public static void SetCulture(string culture)
        {
            CultureInfo ci;
            try
            {
                ci = new CultureInfo(culture);
            }
            catch (Exception ex)
            {
                Utils.LogErrors(ex);
                return;
            }
            Thread.CurrentThread.CurrentUICulture = ci;
            HttpContext.Current.Response.Cookies.Set(new HttpCookie(LocaleCookie, ci.Name));
        }

        /// <summary>
        /// The LanguageSetting row (Genie.config) of the current culture, or null.
        /// </summary>
        private static DataRow GetCultureSetting()
        {
            DataTable cultureList = GenieAppConfig.Instance.GetCultureList();
            if (cultureList == null)
                return null;
            string culture = GetCulture();
            foreach (DataRow dr in cultureList.Rows)
            {
                if (dr["Name"].ToString() == culture)
                    return dr;
            }
            return null;
        }

        /// <summary>
        /// Message file (MF) of the current culture for the textbase server, from the MsgFile
        /// attribute of its LanguageSetting; "" when the culture has none. URL-encoded when it goes
        /// into a query string.
        /// </summary>
        public static string GetCultureMsgFile(bool urlEncode)
        {
            DataRow dr = GetCultureSetting();
            string msgFile = (dr == null) ? "" : dr["MsgFile"].ToString();
            return urlEncode ? HttpUtility.UrlEncode(msgFile) : msgFile;
        }

        /// <summary>
        /// Extra query parameter that passes the UI culture to the external browse popup.
        /// </summary>
        public static string GetCultureParamBrowse()
        {
            string culture = GetCulture();
            if (string.IsNullOrEmpty(culture))
                return "";
            return "&Culture=" + HttpUtility.UrlEncode(culture);
        }

        /// <summary>
        /// Folder under the application that holds GenieWebHelp.htm for the current culture: the
        /// culture's own folder, else its language's folder, else the base "en-US" help.
        /// </summary>
        public static string GetCultureHelpFolder()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            string[] folders = new string[] { ci.Name, ci.Parent.Name };
            foreach (string folder in folders)
            {
                if (folder != "" && File.Exists(HttpContext.Current.Server.MapPath("~/" + folder + "/GenieWebHelp.htm")))
                    return folder;
            }
            return "en-US";
        }

        /// <summary>
        /// Name of a textbase form (RF) for the current culture. The first LanguageSetting is the
        /// base language and uses the plain name; any other configured culture uses
        /// "{name}_{culture}", e.g. ReservesTable_fr-FR.
        /// </summary>
        public static string GetCultureReportName(string reportName)
        {
            DataRow dr = GetCultureSetting();
            if (dr == null || dr.Table.Rows.IndexOf(dr) == 0)
                return reportName;
            return reportName + "_" + GetCulture();
        }

        /// <summary>
        /// Physical path of an e-mail template such as OverdueEmailTemplate.htm. It is looked up
        /// like the config files (Utils.GetActiveConfigFile): MyConfigFiles/, then ConfigFiles/,
        /// each trying My{name}.{culture}{ext}, {name}.{culture}{ext}, My{file}, {file}; otherwise
        /// the file in the application root.
        /// </summary>
        public static string GetActiveTemplate(string fileName)
        {
            string culture = GetCulture();
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            string[] candidates = (culture == "")
                ? new string[] { "My" + fileName, fileName }
                : new string[] { "My" + name + "." + culture + ext, name + "." + culture + ext, "My" + fileName, fileName };
            foreach (string subFolder in new string[] { "MyConfigFiles/", "ConfigFiles/" })
            {
                foreach (string candidate in candidates)
                {
                    string path = HttpContext.Current.Server.MapPath("~/" + subFolder + candidate);
                    if (File.Exists(path))
                        return path;
                }
            }
            return HttpContext.Current.Server.MapPath("~/" + fileName);
        }
    }
}
