using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Configuration;
using System.Security.Cryptography;
using Evdanix.Genie.GenieKeySOAP;
using System.Net;

namespace Evdanix.Genie.Utilities
{
    public class Keys
    {
        protected static string[] 
        RoleList = {"Administrators", "Catalogers", "Staff", "Public"};

        protected static GenieKey_recordsettypeRecord[] 
        KeyData;
        protected static GenieKey_resulttype 
        KeyResult;

        /// <summary>
        /// retrieves the 'current role' value from the session variable KeyCurrentRole
        /// or from the cookie KeyCurrentRole
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentRole()
        {
            // check if session variable is set, return if so
            if (HttpContext.Current.Session != null && HttpContext.Current.Session["KeyCurrentRole"] != null)
                return (string) HttpContext.Current.Session["KeyCurrentRole"];

            // session variable is not set, check for cookie.
            string value = GetCookie("KeyCurrentRole");
            string salt = GetCookie("KeySessionStart");

            // if there is no cookie or value is empty, return empty string (ie anonymous)
            if (value == "") return "";

            // decrypt the cookie and return the result
            string password = "ROLE_COOKIE_PASSWORD_PLACEHOLDER";
            return CipherUtility.Decrypt<AesCryptoServiceProvider>(value, password, salt);
        }


        /// <summary>
        /// sets the 'current role' value in session variable KeyCurrentRole
        /// as well as storing it in a cookie
        /// </summary>
        /// <returns></returns>
        public static void SetCurrentRole(String sRole)
        {
            // set session first
            if (HttpContext.Current.Session != null)
                HttpContext.Current.Session["KeyCurrentRole"] = sRole;

            // sync the value with the cookie also

            string cipher = "";
            string salt = "";
            
            // only store non-trivial values (ie not anonymous)
            if (sRole != "")
            {
                salt = DateTime.Now.ToString("o");
                string password = "ROLE_COOKIE_PASSWORD_PLACEHOLDER";
                cipher = CipherUtility.Encrypt<AesCryptoServiceProvider>(sRole, password, salt);
            }

            SetCookie("KeyCurrentRole", cipher);
            SetCookie("KeySessionStart", salt);


        }

        public static string GetCookie(string key)
        {
            // retrieve from the response if possible first
            // AllKeys, because reading Response.Cookies[key] adds an empty cookie that would hide
            // the request's value and clear the browser's copy
            if (HttpContext.Current.Response != null
                && Array.IndexOf(HttpContext.Current.Response.Cookies.AllKeys, key) >= 0
                && HttpContext.Current.Response.Cookies[key].Value != null)
            {
                HttpContext.Current.Request.Cookies.Set(HttpContext.Current.Response.Cookies[key]);
                return HttpContext.Current.Response.Cookies[key].Value;
            }

            // failing that, try the request object
            if (HttpContext.Current.Request != null
                && HttpContext.Current.Request.Cookies[key] != null 
                && HttpContext.Current.Request.Cookies[key].Value != null)
            {
                HttpContext.Current.Response.Cookies[key].Value = HttpContext.Current.Request.Cookies[key].Value;
                return HttpContext.Current.Request.Cookies[key].Value;
            }

            return "";
        }

        private static bool SetCookie(string key, string value)
        {
            bool success = false;
            if (HttpContext.Current.Request != null
                && HttpContext.Current.Request.Cookies[key] != null)
            {
                HttpContext.Current.Request.Cookies[key].Value = value;
                success = true;
            }
            
            if (HttpContext.Current.Response != null
                && HttpContext.Current.Response.Cookies[key] != null)
            {
                HttpContext.Current.Response.Cookies[key].Value = value;
                success = true;
            }
            return success;
        }
        public static string GetCurrentGroup()
        {
            if (HttpContext.Current.Request.Cookies["KeyCurrentGroup"] != null)
            {
                return HttpContext.Current.Request.Cookies["KeyCurrentGroup"].Value;
            }
            else
            {
                return "";
            }
        }
        public static void SetCurrentGroup(string s)
        {
            HttpContext.Current.Response.Cookies["KeyCurrentGroup"].Value = s;
        }
        public static string GetCurrentConstraint()
        {
            if (HttpContext.Current.Request.Cookies["KeyCurrentConstraint"] != null)
            {
                return (HttpContext.Current.Request.Cookies["KeyCurrentConstraint"].Value);
            }
            else
            {
                return "";
            }
        }
        public static void SetCurrentConstraint(string s)
        {
            HttpContext.Current.Response.Cookies["KeyCurrentConstraint"].Value = s;
        }
        public static string GetCurrentBorrID()
        {
            if (HttpContext.Current.Request.Cookies["KeyCurrentBorrID"] != null)
            {
                return (HttpContext.Current.Request.Cookies["KeyCurrentBorrID"].Value);
            }
            else
            {
                return "";
            }
        }
        public static void SetCurrentBorrID(string s)
        {
            HttpContext.Current.Response.Cookies["KeyCurrentBorrID"].Value = s;
        }
        public static string GetKeyTbPassword()
        {
            string result = System.Configuration.ConfigurationManager.AppSettings.Get("GenieKeyAccess");
            if (result == null)
            {
                result = "";
            }
            return (result);
        }

        /// <summary> 
        /// authenticates a user given a user name and password and validate password against genie key data</summary>
        /// <param name="username">the specific user name.</param>
        /// <param name="password">the specific password (not encrypted).</param>
        /// <param name="validatePassword">indicates whether to validate the password against genie key table</param>
        /// <returns>string containing error message or status message</returns>
        public static string CheckUser(string username, string password, bool validatePassword)
        {
            // reset state
            Keys.SetCurrentRole("");
            Keys.SetCurrentGroup("");
            Keys.SetCurrentConstraint("");
            Keys.SetCurrentBorrID("");

            // create new instance of webservice
            GenieKey_SOAP keyservice = new GenieKey_SOAP();

            // get and set credentials
            keyservice.Credentials = GetCredentials();

            // set up query parameters
            string query, authType, username_tag;
            string KeyTbPassword = GetKeyTbPassword();
            string displayMessage = "";

            // a quote would end the quoted value in the key table query
            if (username != null && username.Contains("'"))
            {
                return ResUtil.GetString("LoginError_InvalidUser");
            }

            // first try with field KeyRoleLogin, assuming that the user just entered a role name
            authType = "role";
            username_tag = "KeyRoleLogin";
            query = "find " + username_tag + " = '" + username + "'";
            try
            {
                KeyData = keyservice.query(query, null, null, KeyTbPassword);

                // fail, so check KeyUsername
                if (KeyData.Length == 0)
                {
                    authType = "user";
                    query = "find KeyUsername = '" + username + "'";
                    KeyData = keyservice.query(query, null, null, KeyTbPassword);
                    if (KeyData.Length == 0)
                    {
                        return ResUtil.GetString("LoginError_InvalidUser");
                    }
                    // else success!
                }
            }
            catch (Exception e)
            {
                displayMessage = e.Message;
                if (displayMessage.StartsWith("Incorrect password"))
                {
                    displayMessage = ResUtil.GetString("LoginError_GenieKeyPassword");
                }
                if (!displayMessage.EndsWith("."))
                {
                    displayMessage = displayMessage + ".";
                }
                return ResUtil.GetString("LoginError_FailVerify", displayMessage);
            }
            // at this point the user record has been found
            GenieKey_recordsettypeRecord keyRecord = KeyData[0];

            if (validatePassword)
            {
                string storedPassword;
                // set up this Key Table record, and retrieve expected password
                if (authType == "role")
                {
                    storedPassword = keyRecord.KeyRolePassword;
                }
                else
                {
                    storedPassword = keyRecord.KeyUserPassword;

                }

                bool passwordMatches = false;
                if (authType == "user" && storedPassword == FormsAuthentication.HashPasswordForStoringInConfigFile(password, "sha1"))
                {
                    passwordMatches = true;
                }
                else if (storedPassword == password)
                {
                    passwordMatches = true;
                }

                // User exists, but no password has been set
                if (!passwordMatches)
                {
                    if (storedPassword == "" && authType == "user")
                    {
                        HttpContext.Current.Session["KeyNewUserID"] = keyRecord.KeyID.ToString();
                        displayMessage = ResUtil.GetString("LoginStatus_NewUser");
                    }
                    else
                    {
                        return ResUtil.GetString("LoginError_InvalidPassword");
                    }
                }
            }
            // set up role based on name/pass combo
            string targetRole;
            if (authType == "role")
            {
                targetRole = keyRecord.KeyRoleName.ToString();
            }
            else
            {
                string userGroup = keyRecord.KeyUserGroup.ToString();
                if (userGroup == "")
                {
                    targetRole = keyRecord.KeyUserRole.ToString();
                }
                else
                {
                    // query group in the key table for the role 
                    //and save the role from the Group table for this user
                    query = "find KeyGroupName='" + userGroup+ "'";
                    GenieKey_recordsettypeRecord[] keyGroupData = keyservice.query(query, null, null, KeyTbPassword);
                    if (keyGroupData.Length == 0)
                    {
                        return ResUtil.GetString("LoginError_InvalidGroup");
                    }
                    else
                    {
                        targetRole = keyGroupData[0].KeyGroupRole.ToString();
                        SetCurrentGroup(userGroup);
                        SetCurrentConstraint(keyGroupData[0].KeyGroupConstraint.ToString());
                    }
                }
            }

            // Set new Current Role and encrypt it, and then set the cookie and session var
            SetCurrentRole(targetRole);

            // remember the borrower id if the user key record has one
            if (keyRecord.KeyBorrID != null)
            {
                string BorrID = keyRecord.KeyBorrID.ToString();
                if (BorrID != "")
                {
                    SetCurrentBorrID(BorrID);
                }
                
            }
            return displayMessage;
        }

        /// <summary> 
        /// Sets the user password by updating the current user's KeyTable record
        /// </summary>
        public static bool ResetPassword(string user, string password)
        {
            // the key field identifies the record to update
            string[] fields = { "KeyID" };

            // set up soap and creds
            string KeyTbPassword = GetKeyTbPassword();
            GenieKey_SOAP keyservice = new GenieKey_SOAP();
            keyservice.Credentials = GetCredentials();

            // the record of the new user that CheckUser found in this session
            GenieKey_recordsettypeRecord[] userData = keyservice.query("find KeyID = " + HttpContext.Current.Session["KeyNewUserID"], null, null, KeyTbPassword);
            userData[0].KeyUserPassword = FormsAuthentication.HashPasswordForStoringInConfigFile(password, "sha1"); 

            // Update key with new hashed pw
            KeyResult = keyservice.update(userData, fields, KeyTbPassword);

            return KeyResult.summary.succeeded != "0";
        }

        public static bool IsPublic(string refUrl)
        {
            string campusUrl;
            // if the referring page is one of the public pages, return true
            ArrayList pages = GenieAppConfig.Instance.GetOpacPages();

            if (pages != null)
            {
                foreach (string page in pages)
                {
                    campusUrl = page.ToLower();
                    if (refUrl.ToLower().StartsWith(campusUrl))
                    {
                        return true;
                    }
                }
            }
            return false;

        }

        public static bool CanEdit(string textbaseName)
        {
            if (HttpContext.Current.User.IsInRole("Administrators")) return true;
            if (HttpContext.Current.User.IsInRole("Catalogers")) return true;
            if (HttpContext.Current.User.IsInRole("Staff")) 
            { 
                switch (textbaseName.ToLower()) {
                    case "catalog":
                    case "orders":
                    case "items":
                        return false;
                    default:
                        return true;
                }
            }
            return false;
        }
        public static bool CanDelete(string textbaseName)
        {
            if (HttpContext.Current.User.IsInRole("Administrators")) return true;
            if (HttpContext.Current.User.IsInRole("Catalogers")) return true;
            if (HttpContext.Current.User.IsInRole("Staff"))
            {
                switch (textbaseName.ToLower())
                {
                    case "borrower":
                    case "catalog":
                    case "ill":
                    case "illender":
                    case "items":
                    case "loans":
                    case "orders":
                    case "serials":
                    case "supplier":
                        return false;
                    default:
                        return true;
                }

            }
            return false;
        }

        public static bool CanSearch(string textbaseName)
        {
            if (HttpContext.Current.User.IsInRole("Administrators")) return true;
            if (HttpContext.Current.User.IsInRole("Catalogers")) return true;
            if (HttpContext.Current.User.IsInRole("Staff")) return true;
            return false;
        }

        public static bool CanConfigure()
        {
            if (HttpContext.Current.User.IsInRole("Administrators")) return true;
            if (HttpContext.Current.User.IsInRole("Catalogers")) return true;
            return false;
        }

        // KeyCurrentConstraint=textbasename,tag,fieldname,operator,tag,fieldname
        public static string[] GetQueryConstraint(string tb)
        {
            string constraint = Keys.GetCurrentConstraint();
            string splitter = ",";
            string[] constraintparts = constraint.Split(splitter.ToCharArray());
            if (constraintparts.Length < 4)
            {
                return null;
            }
            for (int i = 0; i < constraintparts.Length; i++)
            {
                constraintparts[i] = constraintparts[i].Trim();
            }
            if (constraintparts[0].ToLower() != tb.ToLower())
            {
                return null;
            }

            constraintparts[2] = GenieFieldMaps.Instance.AltName("Catalog", constraintparts[2]);

            return constraintparts;
        }

        public static string WppDll()
        {
            // default if WebPubDLL is not set in the application settings
            string result = System.Configuration.ConfigurationManager.AppSettings.Get("WebPubDLL");
            if (string.IsNullOrEmpty(result))
            {
                result =  "/ics-wpd/exec/icswppro.dll";
            }
            return result;
        }

        public static ICredentials GetCredentials()
        {
            string genieAuth = System.Configuration.ConfigurationManager.AppSettings.Get("GenieAuth").ToLower();
            if (genieAuth == "windows") 
            { 
                // use the default credentials of the running process
                return System.Net.CredentialCache.DefaultCredentials;
            }
            else
            {
                // retrieve and pass on the uid and password
                string usr = System.Web.HttpContext.Current.Request.ServerVariables["LOGON_USER"];
                string pwd = System.Web.HttpContext.Current.Request.ServerVariables["AUTH_PASSWORD"];
                ICredentials creds = new NetworkCredential(usr,pwd);

                return creds;
            }
        }
        
        public class CipherUtility
        {
            /// <summary>
            /// Encrypts a value given a password.  The AesCryptoServiceProvider (or Rijndael128) is 
            /// the preferred algorithm to use.  You may use the DESCryptoServiceProvider, but 
            /// TripleDESCryptoServiceProvider is preferred.  The other algorithms can be used,
            /// but you're on your own when it comes to key sizes since they are all different.
            /// For an explanation of the difference between Rijndael and Aes: http://stackoverflow.com/questions/4247712/whats-the-difference-between-aescryptoserviceprovider-and-rijndaelmanaged
            /// </summary>
            /// <typeparam name="T">The .Net crypto provider to use.  This must implement SymmetricAlgorithm</typeparam>
            /// <param name="value">The value to encrypt</param>
            /// <param name="password">The password for encryption</param>
            /// <param name="salt">The salt to use with the Rfc2898DeriveBytes function</param>
            /// <returns>An encrypted string</returns>
            public static string Encrypt<T>(string value, string password, string salt) where T : SymmetricAlgorithm, new()
            {
                // Derive bytes
                DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, System.Text.Encoding.Unicode.GetBytes(salt));

                // Create the encryption object
                SymmetricAlgorithm algorithm = new T();

                byte[] key = derivedBytes.GetBytes(algorithm.KeySize / 8);
                byte[] iv = derivedBytes.GetBytes(algorithm.BlockSize / 8);

                ICryptoTransform encryptor = algorithm.CreateEncryptor(key, iv);

                // Create the streams used for encryption.
                using (MemoryStream memStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream, System.Text.Encoding.Unicode))
                        {
                            // Send the data through the StreamWriter, through the CryptoStream, to the underlying MemoryStream
                            streamWriter.Write(value);
                        }
                    }
                    return Convert.ToBase64String(memStream.ToArray());
                }
            }

            /// <summary>
            /// Decrypts a value given a password.  The AesCryptoServiceProvider (or Rijndael128) is 
            /// the preferred algorithm to use.  You may use the DESCryptoServiceProvider, but 
            /// TripleDESCryptoServiceProvider is preferred.  The other algorithms can be used,
            /// but you're on your own when it comes to key sizes since they are all different.
            /// </summary>
            /// <typeparam name="T">The .Net crypto provider to use.  This must implement SymmetricAlgorithm</typeparam>
            /// <param name="text">The value to decrypt</param>
            /// <param name="password">The password for decryption</param>
            /// <param name="salt">The salt to use with the Rfc2898DeriveBytes function</param>
            /// <returns>The decrypted string</returns>
            public static string Decrypt<T>(string text, string password, string salt) where T : SymmetricAlgorithm, new()
            {
                // Derive bytes
                DeriveBytes derivedBytes = new Rfc2898DeriveBytes(password, System.Text.Encoding.Unicode.GetBytes(salt));

                // Create the encryption object
                SymmetricAlgorithm algorithm = new T();

                byte[] key = derivedBytes.GetBytes(algorithm.KeySize / 8);
                byte[] iv = derivedBytes.GetBytes(algorithm.BlockSize / 8);

                ICryptoTransform decryptor = algorithm.CreateDecryptor(key, iv);

                // Create the streams used for decryption.
                using (MemoryStream memStream = new MemoryStream(Convert.FromBase64String(text)))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                    {
                        // Need this instead of a StreamWriter
                        using (StreamReader streamReader = new StreamReader(cryptoStream, System.Text.Encoding.Unicode))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
