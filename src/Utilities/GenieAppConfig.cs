/*
 * Loads one XML configuration file per UI culture and answers typed questions about it:
 * appSettings key/value pairs, role-gated batch edit and delete rules, cart actions, OPAC display
 * options, loan terms, lookup lists and field maps. The static Instance property builds a
 * GenieAppConfig the first time a culture asks for one, and caches it until Reload clears the
 * cache. The constructor parses the file once and copies a few settings into static fields that
 * the static properties at the end expose. Every getter then runs XPath queries against the
 * in-memory XmlDocument, and most fall back to a default, an empty string or null when an element
 * or attribute is absent. SetValue changes only that document, and SaveConfig writes it back to
 * the same file.
 */
using System;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Web.UI.WebControls;
using System.Data;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Only Instance can create objects, through the private constructor, so there is at most one
    /// cached object per culture string returned by ResUtil.GetCulture(). All getters read from
    /// that culture's parsed document.
    /// </summary>
    internal sealed class GenieAppConfig
    {
        /// <summary>
        /// Path returned by Utils.GetActiveConfigFile("Genie"). When it is null, appConfigDoc is
        /// never created, which is why many getters first check appConfigDoc for null.
        /// </summary>
        private string appConfigFile;
        /// <summary>
        /// Parsed configuration shared by every caller of the same culture. SetValue changes it in
        /// place, so edits are seen by all of those callers before SaveConfig is ever called.
        /// </summary>
        private XmlDocument appConfigDoc;

        /// <summary>
        /// Cache from culture name to instance. Instance never adds to a published dictionary: it
        /// builds a copy, adds to that, and swaps the reference. Volatile makes the new reference
        /// visible to readers that take no lock.
        /// </summary>
        static volatile Dictionary<string, GenieAppConfig> appCfgs = new Dictionary<string, GenieAppConfig>();
        /// <summary>
        /// Lock taken only by Instance while it creates a missing culture entry, so two requests
        /// cannot construct the same culture at once.
        /// </summary>
        static object syncRoot = new Object();

        private GenieAppConfig()
        {
            // With no active file the constructor leaves the document null and the static logo and
            // filter flags untouched.
            appConfigFile = Utils.GetActiveConfigFile("Genie");
            if (appConfigFile != null)
            {
                appConfigDoc = new XmlDocument();
                try
                {
                    // A missing or malformed file lands in the catch. Only the message survives
                    // the rethrow, so callers see a plain Exception and not the original exception
                    // type.
                    appConfigDoc.Load(appConfigFile);
                }
                catch (Exception e)
                {
                    appConfigDoc.LoadXml("<configuration><appSettings></appSettings></configuration>");
                    throw new Exception(e.Message);
                }

                // The logo flags are static, so whichever culture's instance is constructed last
                // decides MyLogoSource and ShowPowerBy for all cultures.
                XmlNode node = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='MyLogo']");
                // Reset first so that a reload of a file without a MyLogo entry, or with an empty
                // one, turns the custom logo off again.
                GenieAppConfig.hasMyLogo = false;
                if (node!=null)
                {
                    // A MyLogo add element without a value attribute makes GetNamedItem return
                    // null and this line throw.
                    string path = node.Attributes.GetNamedItem("value").Value;
                    if (!string.IsNullOrEmpty(path))
                    {
                        GenieAppConfig.hasMyLogo = true;
                        GenieAppConfig.myLogoSource =  path;
                    }
                }

                node = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='ApplyQueryFilter']");
                if (node != null)
                {
                    // Compared after lower-casing and trimming, so "True " or "TRUE" both give
                    // true, and any other text gives false. When the key is absent the static flag
                    // keeps its earlier value, which is false if no instance has set it.
                    GenieAppConfig.bApplyQueryFilters = node.Attributes.GetNamedItem("value").Value.ToLower().Trim().Equals("true");
                }
                
            }
        }
        /// <summary>
        /// Lazily creates and returns the instance for the current culture. A culture that already
        /// has an entry costs only a dictionary lookup with no lock.
        /// </summary>
        public static GenieAppConfig Instance
        {
            get
            {
                // First check runs without the lock. This is enough because the dictionary a
                // reader sees is never modified after it is assigned.
                if (!appCfgs.ContainsKey(ResUtil.GetCulture()))
                {
                    lock (syncRoot)
                    {
                        // Checked again under the lock because another thread may have added this
                        // culture while this one was waiting.
                        if (!appCfgs.ContainsKey(ResUtil.GetCulture()))
                        {
                            try
                            {
                                // If the constructor throws, nothing is added for this culture, so
                                // the next request tries to load the file again. The exception is
                                // rethrown with only its message, which drops the original type
                                // and stack trace.
                                // Readers outside the lock only ever see a finished dictionary.
                                Dictionary<string, GenieAppConfig> copy = new Dictionary<string, GenieAppConfig>(appCfgs);
                                copy.Add(ResUtil.GetCulture(), new GenieAppConfig());
                                appCfgs = copy;
                            }
                            catch (Exception e)
                            {
                                throw new Exception(e.Message);
                            }
                        }
                    }
                }
                // The culture is read again here. If Reload runs between the add and this lookup,
                // the fresh empty dictionary has no entry and the indexer throws
                // KeyNotFoundException.
                return appCfgs[ResUtil.GetCulture()];
            }
        }
        
        /// <summary>
        /// Drops every cached culture, so the next Instance access for each culture reads the file
        /// again. Objects that callers already hold keep their old documents, and the static logo
        /// and filter flags stay as they are until a constructor runs.
        /// </summary>
        public static void Reload()
        {
            appCfgs = new Dictionary<string, GenieAppConfig>();
        }

        /// <summary>
        /// Writes the in-memory document, including any SetValue changes, over the file it was
        /// loaded from. With no file path it writes a formatted error into the current HTTP
        /// response and does not throw, so it needs an active HttpContext.
        /// </summary>
        public void SaveConfig()
        {
            if (appConfigFile != null)
            {
                appConfigDoc.Save(appConfigFile);
            }
            else
            {
                HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ConfigError_FileNotFound", "Genie.config")));
            }
        }
        /// <summary>
        /// Looks up an appSettings add element by key. It returns "" when the key is absent, which
        /// is what the format and number getters below test for. A matching element must carry a
        /// value attribute, or the lookup of its Value throws.
        /// </summary>
        public string GetValue(string key)
        {
            XmlNode elemNode = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
            if (elemNode != null)
                return elemNode.Attributes.GetNamedItem("value").Value;
            else
                return "";
        }
        /// <summary>
        /// Updates the value of an existing key, or appends a new add element with key and value
        /// attributes. Changes stay in memory until SaveConfig.
        /// </summary>
        public void SetValue(string key, string val)
        {
            XmlNode elemNode = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
            if (elemNode != null)
                elemNode.Attributes.GetNamedItem("value").Value = val;
            else
            {
                // The element is created with no namespace, so the new entry is a bare add element
                // like the ones the XPath queries above match.
                elemNode = appConfigDoc.CreateNode(XmlNodeType.Element, "add", null);
                XmlAttribute keyAttr = appConfigDoc.CreateAttribute("key");
                keyAttr.Value = key;
                XmlAttribute valAttr = appConfigDoc.CreateAttribute("value");
                valAttr.Value = val;
                elemNode.Attributes.Append(keyAttr);
                elemNode.Attributes.Append(valAttr);
                XmlNode oNode = appConfigDoc.SelectSingleNode("/configuration/appSettings");
                // If the file has no appSettings section, one is created under the root element
                // first so the new entry still lands where GetValue will find it.
                if (oNode == null)
                {
                    XmlNode newNode = appConfigDoc.CreateNode(XmlNodeType.Element, "appSettings", null);
                    oNode = appConfigDoc.DocumentElement.AppendChild(newNode);
                }
                oNode.AppendChild(elemNode);
            }
        }

        /// <summary>
        /// Returns the configured WebApplicationHostUrl if it is non-empty. Otherwise it takes the
        /// current request URL up to the authority (scheme, host and any port, with no path or
        /// query), so the fallback needs an HTTP request.
        /// </summary>
        public string GetWebApplicationHostUrl()
        {
            string sUrl = GetValue("WebApplicationHostUrl");
            if (!String.IsNullOrEmpty(sUrl))
                return sUrl;
            else
                return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// Empty or missing CheckImage falls back to the relative image path below.
        /// </summary>
        public string GetCheckImage()
        {
            string sImage = GetValue("CheckImage");
            if (sImage != "")
                return sImage;
            return "../images/check.gif";
        }

        /// <summary>
        /// Returns the field names a user may batch-modify in the named textbase, or null. Null
        /// comes back when there is no document, no BatchModify element for the textbase, or the
        /// current user is in none of its RoleList roles.
        /// </summary>
        public string[] GetBatchModify(string textbaseName)
        {
            string[] result = null;
            if (appConfigDoc != null)
            {
                XmlNode node = appConfigDoc.SelectSingleNode("/configuration/BatchModify[@Textbase='" + textbaseName + "']");
                if (node != null)
                {
                    bool bAllowed = false;
                    XmlNodeList list = node.SelectNodes("RoleList/Role");
                    if (list != null)
                    {
                        // Every role is tested with no early exit. Membership in any single listed
                        // role is enough.
                        foreach (XmlNode nodeRole in list)
                        {
                            if (HttpContext.Current.User.IsInRole(nodeRole.InnerText))
                                bAllowed = true;
                        }
                    }
                    if (bAllowed)
                    {
                        // SelectNodes returns an empty list, not null, when no Field exists, so an
                        // allowed user with no FieldList gets an empty array rather than null.
                        list = node.SelectNodes("FieldList/Field");
                        if (list != null)
                        {
                            result = new string[list.Count];
                            int i = 0;
                            foreach (XmlNode nodeRole in list)
                            {
                                // Names keep the order of the Field elements in the file.
                                result[i++] = nodeRole.InnerText;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Reads any attribute of the textbase's BatchModify element without checking roles. A
        /// missing document, element or attribute all give "".
        /// </summary>
        public string GetBatchModifyAttribute(string textbaseName, string sAttribute)
        {
            if (appConfigDoc == null)
                return "";
            XmlNode node = appConfigDoc.SelectSingleNode("/configuration/BatchModify[@Textbase='" + textbaseName + "']");
            if (node == null)
                return "";
            XmlNode attrNode = node.Attributes.GetNamedItem(sAttribute);
            if (attrNode == null)
                return "";
            return attrNode.Value;
        }
        /// <summary>
        /// True only when a BatchDelete element exists for the textbase and the current user is in
        /// at least one of its roles. No element means false.
        /// </summary>
        public bool GetBatchDelete(string textbaseName)
        {
            if (appConfigDoc == null)
                return false;
            XmlNode node = appConfigDoc.SelectSingleNode("/configuration/BatchDelete[@Textbase='" + textbaseName + "']");
            if (node == null)
                return false;
            bool bAllowed = false;
            XmlNodeList list = node.SelectNodes("RoleList/Role");
            if (list != null)
            {
                foreach (XmlNode nodeRole in list)
                {
                    if (HttpContext.Current.User.IsInRole(nodeRole.InnerText))
                        bAllowed = true;
                }
            }
            return bAllowed;
        }
        /// <summary>
        /// Fills folder and textbase from the UploadFolder element with the given Name. It returns
        /// false if the element or either attribute is missing. Folder is assigned before Textbase
        /// is checked, so on a false return caused by a missing Textbase attribute, folder has
        /// already changed.
        /// </summary>
        public bool GetUploadParams(string profileName, ref string folder, ref string textbase)
        {
            if (appConfigDoc == null)
                return false;
            XmlNode node = appConfigDoc.SelectSingleNode("/configuration/UploadFolders/UploadFolder[@Name='" + profileName + "']");
            if (node == null)
                return false;
            XmlAttribute atr = (XmlAttribute)node.Attributes.GetNamedItem("Folder");
            if (atr != null)
                folder = atr.Value;
            else
                return false;
            atr = (XmlAttribute)node.Attributes.GetNamedItem("Textbase");
            if (atr != null)
                textbase = atr.Value;
            else
                return false;
            return true;
        }
        /// <summary>
        /// Returns an OpacSearchCatalog attribute. A missing or empty attribute falls back to a
        /// built-in default. For example, ShowSearchCatalogLink absent gives "true", while an
        /// unknown attribute name with no value in the file gives "". A missing document gives
        /// null.
        /// </summary>
        public string GetOpacSearchCatalogAttribute(string sAttributes)
        {
            if (appConfigDoc == null)
                return null;
            string sShowLink = "true";
            string SearchCatalogImage = "true";
            // Resolved through ResUtil on every call, even when the attribute is set in the file,
            // so the default text follows the current culture's resources.
            string linkText = ResUtil.GetString("LinkText_OpacSearchCatalog");
            string sImage = "images/catalog.gif";

            string result = "";

            // This relative path starts from the document node, so it matches the root
            // configuration element just as the absolute paths above do.
            XmlNode node = appConfigDoc.SelectSingleNode("configuration/OpacSearchCatalog");
            if (node != null)
            {
                XmlAttribute atrNode = (XmlAttribute)node.Attributes.GetNamedItem(sAttributes);
                if (atrNode != null)
                {
                    result = atrNode.Value;
                }
            }
            // Empty and absent attributes are treated alike, so an attribute written as an empty
            // string cannot override a default.
            if (result == "")
            {
                switch (sAttributes)
                {
                    case "ShowSearchCatalogImage":
                        result = SearchCatalogImage;
                        break;
                    case "ShowSearchCatalogLink":
                        result = sShowLink;
                        break;
                    case "SearchCatalogLinkText":
                        result = linkText;
                        break;
                    case "SearchCatalogImageURL":
                        result = sImage;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup and fallback scheme as GetOpacSearchCatalogAttribute, for the
        /// OpacSearchItems element. Here the show flags default to "false", so the items link and
        /// image stay hidden unless the file turns them on.
        /// </summary>
        public string GetOpacSearchItemsAttribute(string sAttributes)
        {
            if (appConfigDoc == null)
                return null;
            string sShowLink = "false";
            string SearchItemsImage = "false";
            string linkText = ResUtil.GetString("LinkText_OpacSearchItems");
            string sImage = "images/items-Search.gif";

            string result = "";

            XmlNode node = appConfigDoc.SelectSingleNode("configuration/OpacSearchItems");
            if (node != null)
            {
                XmlAttribute atrNode = (XmlAttribute)node.Attributes.GetNamedItem(sAttributes);
                if (atrNode != null)
                {
                    result = atrNode.Value;
                }
            }
            if (result == "")
            {
                switch (sAttributes)
                {
                    case "ShowSearchItemsImage":
                        result = SearchItemsImage;
                        break;
                    case "ShowSearchItemsLink":
                        result = sShowLink;
                        break;
                    case "SearchItemsLinkText":
                        result = linkText;
                        break;
                    case "SearchItemsImageURL":
                        result = sImage;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Same scheme for the OpacMyGenie element, with both show flags defaulting to "false" and
        /// the link text taken from the LinkText_OpacMyGenie resource.
        /// </summary>
        public string GetOpacMyGenieAttribute(string sAttributes)
        {
            if (appConfigDoc == null)
                return null;
            string sShowLink = "false";
            string showMyGenieImage = "false";
            string linkText = ResUtil.GetString("LinkText_OpacMyGenie");
            string sImage = "images/MyGenie.gif";

            string result = "";

            XmlNode node = appConfigDoc.SelectSingleNode("configuration/OpacMyGenie");
            if (node != null)
            {
                XmlAttribute atrNode = (XmlAttribute)node.Attributes.GetNamedItem(sAttributes);
                if (atrNode != null)
                {
                    result = atrNode.Value;
                }
            }
            if (result == "")
            {
                switch (sAttributes)
                {
                    case "ShowMyGenieImage":
                        result = showMyGenieImage;
                        break;
                    case "ShowMyGenieLink":
                        result = sShowLink;
                        break;
                    case "MyGenieLinkText":
                        result = linkText;
                        break;
                    case "MyGenieImageURL":
                        result = sImage;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same scheme for the OpacCart element. The message and image flags default to "true", and
        /// CartMessage defaults to the LabelText_CartItemsIn resource string.
        /// </summary>
        public string GetCartAttribute(string sAttributes)
        {
            if (appConfigDoc == null)
                return null;
            string showCartImage = "true";
            string showCartMessage = "true";
            string linkText = ResUtil.GetString("LabelText_CartItemsIn");
            string cartImageURL = "images/infocart.gif";

            string result = "";

            XmlNode node = appConfigDoc.SelectSingleNode("configuration/OpacCart");
            if (node != null)
            {
                XmlAttribute atrNode = (XmlAttribute)node.Attributes.GetNamedItem(sAttributes);
                if (atrNode != null)
                {
                    result = atrNode.Value;
                }
            }
            if (result == "")
            {
                switch (sAttributes)
                {
                    case "ShowCartMessage":
                        result = showCartMessage;
                        break;
                    case "CartMessage":
                        result = linkText;
                        break;
                    case "ShowCartImage":
                        result = showCartImage;
                        break;
                    case "CartImageURL":
                        result = cartImageURL;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// The type string prefixes the element name, so "Opac" reads OpacCart/Action. It returns
        /// null when there is no document or no Action elements. Actions missing Name or Display
        /// are skipped, so the table can still come back empty.
        /// </summary>
        public DataTable GetCartActions(string sType){
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/" + sType + "Cart/Action");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Name", typeof(string)));
            dt.Columns.Add(new DataColumn("Display", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.Attributes["Display"] != null && node.Attributes["Name"] != null)
                {
                    DataRow dr = dt.NewRow();
                    dr[0]= node.Attributes["Name"].Value;
                    dr[1] = node.Attributes["Display"].Value;
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Reads one attribute of the named action in the typed cart. A missing action or attribute
        /// gives "", while a missing document gives null.
        /// </summary>
        public string GetCartActionAttribute(string sType, string action, string attribute)
        {
            string result = "";
            if (appConfigDoc == null)
                return null;
            XmlNode node = null;
            node = appConfigDoc.SelectSingleNode("configuration/" + sType + "Cart/Action[@Name='" + action +
                                          "']");
            if (node != null)
            {
                XmlAttribute atr = node.Attributes[attribute];
                if (atr != null)
                {
                    result = atr.Value;
                }
            }
            return result;
        }
        /// <summary>
        /// For OPAC callers, OpacLoanTerms is used when it has any Term, and LoanTerms otherwise.
        /// Staff callers always read LoanTerms.
        /// </summary>
        public DataTable GetLoanTermMap(bool IsOpac)
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList;
            if (IsOpac)
            {
                nodeList = appConfigDoc.SelectNodes("configuration/OpacLoanTerms/Term");
                if (nodeList == null || nodeList.Count == 0)
                    nodeList = appConfigDoc.SelectNodes("configuration/LoanTerms/Term");
            }
            else
                nodeList = appConfigDoc.SelectNodes("configuration/LoanTerms/Term");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("NumOfDays", typeof(int)));
            dt.Columns.Add(new DataColumn("DisplayTerm", typeof(string)));
            dt.Columns.Add(new DataColumn("Default", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                // Terms lacking DisplayTerm or NumOfDays are skipped.
                if (node.Attributes["DisplayTerm"] != null && node.Attributes["NumOfDays"] != null)
                {
                    DataRow dr = dt.NewRow();
                    // The column is typed int, so the DataRow converts this string. A NumOfDays
                    // such as "14" stores 14, and non-numeric text makes the assignment throw.
                    dr[0] = node.Attributes["NumOfDays"].Value;
                    dr[1] = node.Attributes["DisplayTerm"].Value;
                    // The Default text is copied as written, not normalised as GetCfgSettings
                    // does, and it becomes "" when absent.
                    if (node.Attributes["Default"] != null && node.Attributes["Default"].Value != null)
                    {
                        dr[2] = node.Attributes["Default"].Value;
                    }
                    else
                    {
                        dr[2] = "";
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Shared builder for simple lists: one row per matched element, with its inner text as
        /// Value and IsDefault set to "true" or "false". It returns null when there is no document
        /// or the path matches nothing.
        /// </summary>
        private DataTable GetCfgSettings(string CfgPath)
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes(CfgPath);
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Value", typeof(string)));
            dt.Columns.Add(new DataColumn("IsDefault", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node != null)
                {
                    DataRow dr = dt.NewRow();
                    // The row is added before it is filled. That works because both columns accept
                    // nulls until the values are set.
                    dt.Rows.Add(dr);
                    dr["Value"] = node.InnerText;
                    // Case-insensitive. Default="TRUE" gives "true", while Default="yes" or no
                    // attribute gives "false".
                    if (node.Attributes["Default"] != null && node.Attributes["Default"].Value.ToLower() == "true")
                        dr["IsDefault"] = "true";
                    else
                        dr["IsDefault"] = "false";
                }
            }
            return dt;
        }
        /// <summary>
        /// Returns the inner text of every element the path matches, in document order, or null
        /// when none match. The array-returning cart getters below convert its result.
        /// </summary>
        private ArrayList GetCfgValues(string CfgPath)
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes(CfgPath);
            if (nodeList == null || nodeList.Count == 0)
                return null;
            ArrayList al = new ArrayList();
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                al.Add(node.InnerText);
            }
            return al;
        }
        /// <summary>
        /// OpacPage texts in file order, or null when the list is absent or empty.
        /// </summary>
        public ArrayList GetOpacPages()
        {
            return GetCfgValues("configuration/OpacPages/OpacPage");
        }
        /// <summary>
        /// Inner text of the EditPage element for the textbase, or null when none is configured.
        /// </summary>
        public string GetDefaultEditPage(string textbaseName)
        {
            if (appConfigDoc == null)
                return null;
            XmlNode node = appConfigDoc.SelectSingleNode("configuration/EditPages/EditPage[@Textbase='" + textbaseName + "']");
            if (node == null)
                return null;
            return node.InnerText;
        }
        /// <summary>
        /// OrderTypes, PaymentMethods and Currencies all share GetCfgSettings, so each returns
        /// Value and IsDefault rows, or null when nothing is listed.
        /// </summary>
        public DataTable GetOrderTypes()
        {
            return GetCfgSettings("configuration/OrderTypes/Type");
        }
        public DataTable GetPaymentMethods()
        {
            return GetCfgSettings("configuration/PaymentMethods/Method");
        }
        public DataTable GetCurrencies()
        {
            return GetCfgSettings("configuration/Currencies/Currency");
        }
        public string[] GetCartFields(string CartType, string ActionName)
        {
            if (appConfigDoc == null)
                return null;
            ArrayList al = GetCfgValues("configuration/" + CartType + "Cart/Action[@Name='" + ActionName + "']/FieldList/Field");
            if (al == null || al.Count == 0)
                return null;
            String[] Flds = new String[al.Count];
            for (int i = 0; i < al.Count; i++)
            {
                Flds[i] = (string)al[i];
            }
            return Flds;
        }
        /// <summary>
        /// Always reads the EmailTo entries of the action named Request, whatever other actions the
        /// cart has.
        /// </summary>
        public string[] GetLibraryEmails(string CartType)
        {
            if (appConfigDoc == null)
                return null;
            ArrayList al = GetCfgValues("configuration/" + CartType + "Cart/Action[@Name='Request']/EmailToList/EmailTo");
            if (al == null || al.Count == 0)
                return null;
            String[] Addr = new String[al.Count];
            for (int i = 0; i < al.Count; i++)
            {
                Addr[i] = (string)al[i];
            }
            return Addr;
        }
        /// <summary>
        /// Only the first LinkText element of the action is used. Any later ones are ignored.
        /// </summary>
        public string GetCartEmailLinkText(string CartType, string ActionName)
        {
            if (appConfigDoc == null)
                return null;
            ArrayList al = GetCfgValues("configuration/" + CartType + "Cart/Action[@Name='" + ActionName + "']/LinkText");
            if (al == null || al.Count == 0)
                return null;
            return al[0].ToString();
        }
        /// <summary>
        /// Returns the live node list from the shared document, so callers reach the cached nodes
        /// themselves, not copies.
        /// </summary>
        public XmlNodeList GetOrderStatus()
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/OrderStatus/Status");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            return nodeList;
        }
        /// <summary>
        /// Same as GetOrderStatus, for ExpandPageList/Page elements.
        /// </summary>
        public XmlNodeList GetExpandPageList()
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/ExpandPageList/Page");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            return nodeList;
        }
        /// <summary>
        /// Reads the same Frequency elements as GetSerialFrequencyTable but keeps every element. A
        /// missing Display attribute becomes "", and the IsDefault rule matches GetCfgSettings.
        /// </summary>
        public DataTable GetSerialFrequency()
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/SerialFrequency/Frequency");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Value", typeof(string)));
            dt.Columns.Add(new DataColumn("IsDefault", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node != null)
                {
                    DataRow dr = dt.NewRow();
                    dt.Rows.Add(dr);
                    if (node.Attributes["Display"] != null)
                        dr["Value"]= node.Attributes["Display"].Value;
                    else
                        dr["Value"] = "";
                    if (node.Attributes["Default"] != null && node.Attributes["Default"].Value.ToLower() == "true")
                        dr["IsDefault"] = "true";
                    else
                        dr["IsDefault"] = "false";
                }
            }
            return dt;
        }
        /// <summary>
        /// Pattern-to-Display pairs for the same Frequency elements. Unlike GetSerialFrequency, it
        /// skips any element lacking either attribute.
        /// </summary>
        public DataTable GetSerialFrequencyTable()
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/SerialFrequency/Frequency");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Pattern", typeof(string)));
            dt.Columns.Add(new DataColumn("Display", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.Attributes["Pattern"] != null && node.Attributes["Display"]!=null)
                {
                    DataRow dr=dt.NewRow();
                    dr[0] = node.Attributes["Pattern"].Value;
                    dr[1] = node.Attributes["Display"].Value;
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Builds a map from Order attribute to Catalog attribute. Entries with either value
        /// missing or empty are skipped, and a repeated Order value makes Hashtable.Add throw. With
        /// no entries the result is an empty table, not null.
        /// </summary>
        public Hashtable GetItemOrderToCatalogMap()
        {
            Hashtable ht = new Hashtable();
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/ItemOrderToCatalogMap/Field");
            if (nodeList != null && nodeList.Count != 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node != null)
                    {
                        string order = "";
                        string catalog = "";
                        XmlAttribute atr = node.Attributes["Order"];
                        if (atr != null)
                            order = atr.Value;
                        atr = node.Attributes["Catalog"];
                        if (atr != null)
                            catalog = atr.Value;
                        if (order != "" && catalog != "")
                            ht.Add(order, catalog);
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// Same construction as GetItemOrderToCatalogMap, over SerialOrderToCatalogMap/Field. The
        /// map element's own CatRecordType attribute is read separately by
        /// GetRecordTypeForSerialOrder.
        /// </summary>
        public Hashtable GetSerialOrderToCatalogMap()
        {
            Hashtable ht = new Hashtable();
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/SerialOrderToCatalogMap/Field");
            if (nodeList != null && nodeList.Count != 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node != null)
                    {
                        string order = "";
                        string catalog = "";
                        XmlAttribute atr = node.Attributes["Order"];
                        if (atr != null)
                            order = atr.Value;
                        atr = node.Attributes["Catalog"];
                        if (atr != null)
                            catalog = atr.Value;
                        if (order != "" && catalog != "")
                            ht.Add(order, catalog);
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// Order-to-Item map with the same skip and duplicate rules as the order-to-catalog maps.
        /// </summary>
        public Hashtable GetOrderToItemMap()
        {
            Hashtable ht = new Hashtable();
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/OrderToItemMap/Field");
            if (nodeList != null && nodeList.Count != 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node != null)
                    {
                        string order = "";
                        string item = "";
                        XmlAttribute atr = node.Attributes["Order"];
                        if (atr != null)
                            order = atr.Value;
                        atr = node.Attributes["Item"];
                        if (atr != null)
                            item = atr.Value;
                        if (order != "" && item != "")
                            ht.Add(order, item);
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// Catalog-to-Serial map, keyed by the Catalog attribute, with the same skip and duplicate
        /// rules.
        /// </summary>
        public Hashtable GetCatalogToSerialMap()
        {
            Hashtable ht = new Hashtable();
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/CatalogToSerialMap/Field");
            if (nodeList != null && nodeList.Count != 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    if (node != null)
                    {
                        string catalog = "";
                        string serial = "";
                        XmlAttribute atr = node.Attributes["Catalog"];
                        if (atr != null)
                            catalog = atr.Value;
                        atr = node.Attributes["Serial"];
                        if (atr != null)
                            serial = atr.Value;
                        if (catalog != "" && serial != "")
                            ht.Add(catalog, serial);
                    }
                }
            }
            return ht;
        }
        /// <summary>
        /// Returns "" when the map element or its CatRecordType attribute is missing.
        /// </summary>
        public string GetRecordTypeForSerialOrder()
        {
            string result = "";
            XmlNode node = appConfigDoc.SelectSingleNode("configuration/SerialOrderToCatalogMap");
            if (node != null)
            {
                XmlAttribute atr = node.Attributes["CatRecordType"];
                if (atr != null)
                    result = atr.Value;
            }
            return result;
        }
        /// <summary>
        /// A format string for DateTime.ToString. Without a DateFormat key the default gives a day
        /// without padding, an abbreviated month name and a four-digit year.
        /// </summary>
        public string GetDateFormat()
        {
            string result = "d MMM yyyy";
            string sFormat = GetValue("DateFormat");
            if (sFormat == "")
                return result;
            else
                return sFormat;
        }
        /// <summary>
        /// Defaults to the standard "N" numeric format, which uses group separators and the
        /// culture's default number of decimals.
        /// </summary>
        public string GetCurrencyFormat()
        {
            string result = "N";
            string sFormat = GetValue("CurrencyFormat");
            if (sFormat == "")
                return result;
            else
                return sFormat;
        }
        public string GetStopWords()
        {
            return GetValue("StopWords");
        }
        /// <summary>
        /// Missing or non-integer values give 0. For example, "14" returns 14, while "two" fails
        /// int.Parse and returns 0.
        /// </summary>
        public int GetILLNeedBefore()
        {
            int result = 0;
            string sDays = GetValue("DaysUntilILLNeedBefore");
            if (sDays == "")
                return result;
            try
            {
                result = int.Parse(sDays);
            }
            catch
            {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Reads an ExpiresIn attribute from the appSettings entry selected below. ExpiresIn="30"
        /// gives now plus 30 days, and "0" gives DateTime.MaxValue. A missing entry, a missing
        /// attribute (the null Value throws) or non-integer text all fall back to 180 days.
        /// </summary>
        public DateTime GetLocationCookieExpires()
        {
            int iExpiresIn = 180;

            XmlNode node = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='ApplyQueryFilter']");
            if (node != null)
            {
                try
                {
                    iExpiresIn = int.Parse(node.Attributes.GetNamedItem("ExpiresIn").Value.Trim());
                    return iExpiresIn == 0 ? DateTime.MaxValue : DateTime.Now.AddDays(iExpiresIn);
                }
                catch
                {
                    return DateTime.Now.AddDays(iExpiresIn);
                }
            }
            else
            {
                return DateTime.Now.AddDays(iExpiresIn);
            }
        }

        /// <summary>
        /// Same rules as GetLocationCookieExpires, read from the PersistsCookie entry: 0 gives
        /// DateTime.MaxValue, and anything missing or unparsable gives 180 days from now.
        /// </summary>
        public DateTime GetPersistentCookieExpires()
        {
            int iExpiresIn = 180;
            XmlNode node = appConfigDoc.SelectSingleNode("/configuration/appSettings/add[@key='PersistsCookie']");
            if (node != null)
            {
                try
                {
                    iExpiresIn = int.Parse(node.Attributes.GetNamedItem("ExpiresIn").Value.Trim());
                    return iExpiresIn == 0 ? DateTime.MaxValue : DateTime.Now.AddDays(iExpiresIn);
                }
                catch
                {
                    return DateTime.Now.AddDays(iExpiresIn);
                }
            }
            else
            {
                return DateTime.Now.AddDays(iExpiresIn);
            }
        }

        /// <summary>
        /// Returns the SyncPresto element for the textbase, or null, leaving attribute reading to
        /// the caller.
        /// </summary>
        public XmlNode GetSyncPresto(string textbaseName)
        {
            if (appConfigDoc == null)
                return null;
            XmlNode node = appConfigDoc.SelectSingleNode("configuration/SyncPresto[@Textbase='" + textbaseName + "']");
            return node;
        }
        /// <summary>
        /// One row per LanguageSetting that has both Name and Display. MsgFile is "" when absent,
        /// and the result is null when no settings exist.
        /// </summary>
        public DataTable GetCultureList()
        {
            if (appConfigDoc == null)
                return null;
            XmlNodeList nodeList = appConfigDoc.SelectNodes("configuration/LanguageSettings/LanguageSetting");
            if (nodeList == null || nodeList.Count == 0)
                return null;
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Name", typeof(string)));
            dt.Columns.Add(new DataColumn("Display", typeof(string)));
            dt.Columns.Add(new DataColumn("MsgFile", typeof(string)));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                if (node.Attributes["Display"] != null && node.Attributes["Name"] != null)
                {
                    DataRow dr = dt.NewRow();
                    dr[0] = node.Attributes["Name"].Value;
                    dr[1] = node.Attributes["Display"].Value;
                    if (node.Attributes["MsgFile"] != null)
                        dr[2] = node.Attributes["MsgFile"].Value;
                    else
                        dr[2] = "";
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        /// <summary>
        /// Case-insensitive test of the SuppressIfSpecified attribute. When the attribute or
        /// element is missing, the default "false" gives false.
        /// </summary>
        public bool GetCultureListSuppressParam()
        {
            string supress = GetAttributeValue("LanguageSettings", "SuppressIfSpecified", "false");
            return supress.ToLower() == "true";
        }
               
        /// <summary>
        /// Reads an attribute of a direct child of the root element. The default is returned only
        /// when the document, element or attribute is missing, so an empty attribute returns "",
        /// unlike the OPAC getters, which treat empty as missing.
        /// </summary>
        public string GetAttributeValue(string elementName, string attributeName, string defaultValue)
        {
            if (appConfigDoc != null)
            {
                XmlNode node = appConfigDoc.SelectSingleNode("configuration/" + elementName);
                if (node != null && node.Attributes[attributeName] != null)
                    return node.Attributes[attributeName].Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Constant result that does not depend on the loaded file or the culture.
        /// </summary>
        public static int GetMaxUsers()
        {
            return 1;
        }
        /// <summary>
        /// Compares a fixed literal against two prefixes. The literal starts with neither, so as
        /// written the method returns "Full".
        /// </summary>
        public static string GetConfiguration()
        {
            if ("DXxx-xxx-xxxx".StartsWith("GN11"))
                return "SingleUser";
            if ("DXxx-xxx-xxxx".StartsWith("GN20"))
                return "Express";
            return "Full";
        }

        /// <summary>
        /// Current local time formatted with GetDateFormat, so it follows any DateFormat setting.
        /// </summary>
        public string GetToday()
        {
            return DateTime.Now.ToString(GetDateFormat());
        }

        /// <summary>
        /// Static state written by the constructor and shared by all culture instances. Reload does
        /// not reset it.
        /// </summary>
        static string myLogoSource;
        static bool hasMyLogo;
        static bool bApplyQueryFilters;

        /// <summary>
        /// Uses the configured MyLogo path when the last constructed instance found a non-empty
        /// one. Otherwise it asks Global.AppConfig for the logo name.
        /// </summary>
        public static string MyLogoSource
        {
            get {
                if (GenieAppConfig.hasMyLogo && myLogoSource!=null)
                    return myLogoSource;
                else return Global.AppConfig.LogoName();
            }
        }

        /// <summary>
        /// True exactly when a custom logo is configured, so it switches on together with
        /// MyLogoSource returning the configured path.
        /// </summary>
        public static bool ShowPowerBy
        {
            get { return GenieAppConfig.hasMyLogo; }
        }
        public static bool ApplyQueryFilters
        {
            get { return GenieAppConfig.bApplyQueryFilters; }
        }
        /// <summary>
        /// Null when no active configuration file was found, and in that case SaveConfig writes an
        /// error instead of saving.
        /// </summary>
        public string AppConfigFile
        {
            get { return appConfigFile; }
        }
    }
}
