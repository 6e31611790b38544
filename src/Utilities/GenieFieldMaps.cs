using System;
using System.Collections;
using System.Collections.Generic; 
using System.Xml;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Summary description for GenieFieldMaps.
    /// This singleton class holds all the field maps by textbase. It provides functions.
    /// </summary>
    /// 
    internal sealed class GenieFieldMaps
    {
        /// <summary>
        /// Stays null when no active config file exists. Every lookup tests it first and returns
        /// its fallback instead of failing.
        /// </summary>
        private XmlDocument fieldMapDoc;
        private XmlNamespaceManager nsmgr;
        private string fieldMapFile;

        /// <summary>
        /// One instance for each string returned by ResUtil.GetCulture(). Instance and Reload touch
        /// the dictionary only while holding syncRoot, because Dictionary does not allow concurrent
        /// writes.
        /// </summary>
        private static volatile Dictionary<string, GenieFieldMaps> gfmCfgs = new Dictionary<string,GenieFieldMaps>(); 
        private static object syncRoot = new Object();

        GenieFieldMaps()
        {
            fieldMapFile = Utilities.Utils.GetActiveConfigFile("GenieFieldMaps");
            if (fieldMapFile != null)
            {
                fieldMapDoc = new XmlDocument();
                try
                {
                    fieldMapDoc.Load(fieldMapFile);
                }
                catch (Exception fe)
                {
                    throw new Exception(fe.Message);
                }
                // Every XPath below uses the "gen" prefix. Elements are matched by this namespace
                // URI, not by the prefix written in the file.
                XmlNameTable nt = new NameTable();
                nsmgr = new XmlNamespaceManager(nt);
                nsmgr.AddNamespace("gen", "www.evdanix.com/genie");
            }
        }

        public static GenieFieldMaps Instance
        {
            get
            {
                // The check and the Add share one lock. Two first requests for the same culture
                // therefore cannot both reach Add, which would throw on the duplicate key.
                lock (syncRoot)
                {
                    if (!gfmCfgs.ContainsKey(ResUtil.GetCulture()))
                    {
                        try
                        {
                            gfmCfgs.Add(ResUtil.GetCulture(), new GenieFieldMaps());
                        }
                        catch (Exception e)
                        {
                            throw new Exception(e.Message); 
                        }
                    }
                    return gfmCfgs[ResUtil.GetCulture()];
                }
            }
        }
        /// <summary>
        /// Searches for the heading in the GenieFieldMaps corresponding to the textbase.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <returns>The heading corresponding to the textbase, or the textbase name if heading is not found.</returns>
        /// 
        public string Heading(string textbaseName)
        {
            if (fieldMapDoc == null)
                return textbaseName;
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']", nsmgr);
            if (xn == null)
                return textbaseName;
            XmlAttribute xa = (XmlAttribute)xn.Attributes.GetNamedItem("Heading");
            if (xa == null)
                return textbaseName;
            return (xa.Value);
        }
        /// <summary>
        /// Searches for the heading in the GenieFieldMaps corresponding to the textbase.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <returns>The History Link corresponding to the textbase, or the heading, or the textbase name if history link is not found.</returns>
        /// 
        public string HistoryLink(string textbaseName)
        {
            if (fieldMapDoc == null)
                return textbaseName;
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']", nsmgr);
            if (xn == null)
                return textbaseName;
            // Fallback order is HistoryLink, then Heading, then the textbase name itself.
            XmlAttribute xa = (XmlAttribute)xn.Attributes.GetNamedItem("HistoryLink");
            if (xa == null)
            {
                xa = (XmlAttribute)xn.Attributes.GetNamedItem("Heading");
                if (xa == null)
                {
                    return textbaseName;
                }
                else
                {
                    return (xa.Value);
                }
            }
            else
            {
                return (xa.Value);
            }


        }
        /// <summary>
        /// Searches for an alternate label in the GenieFieldMaps corresponding to the textbase.name and field name.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <param name="fieldName"></param>
        /// <returns>The alternate label corresponding to textbase and fieldName, or the field name.</returns>
        /// 
        public string AltLabel(string textbaseName, string fieldName)
        {
            return AltLabel(textbaseName, fieldName, "");
        }
        /// <summary>
        /// Searches for an alternate label in the GenieFieldMaps corresponding to the textbase.name and field name.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <param name="fieldName"></param>
        /// <returns>The alternate label corresponding to textbase and fieldName, or the field name.</returns>
        /// 
        public string AltLabel(string textbaseName, string fieldName, string defaultValue)
        {
            // This overload falls back to defaultValue, which is an empty string through the
            // two-argument overload. Heading falls back to the name instead.
            if (fieldMapDoc == null)
                return defaultValue;
            string myTextbaseName = textbaseName;
            string myField = fieldName;
			// check if we are dealing with a secondary textbase record
            int i = fieldName.IndexOf(".");
            if (i != -1)
            {
                myField = fieldName.Substring(0, i);
                string secondaryField = fieldName.Substring(i + 1);
                myTextbaseName = Utils.GetSecondaryTextbaseName(secondaryField);
            }
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + myTextbaseName + "']", nsmgr);
            if (xn == null)
                return defaultValue;
            XmlNode xs = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + myTextbaseName + "']/gen:Field[@AppName='" + myField + "']", nsmgr);
            if (xs == null)
                return defaultValue;

            XmlAttribute xa = (XmlAttribute)xs.Attributes.GetNamedItem("BoxLabel");
            if (xa == null)
                return defaultValue;
            string v = xa.Value;
            // A BoxLabel that is present but empty is treated as missing.
            if (string.IsNullOrEmpty(v))
                return defaultValue;
            return (v);
        }
        /// <summary>
        /// Works like AltLabel but matches the Field by UserName instead of AppName, and does not
        /// split dotted secondary-field names.
        /// </summary>
        public string LabelFromUserName(string textbaseName, string fieldName, string defaultValue)
        {
            if (fieldMapDoc == null)
                return defaultValue;
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']", nsmgr);
            if (xn == null)
                return defaultValue;
            XmlNode xs = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']/gen:Field[@UserName='" + fieldName + "']", nsmgr);
            if (xs == null)
                return defaultValue;
            XmlAttribute xa = (XmlAttribute)xs.Attributes.GetNamedItem("BoxLabel");
            if (xa == null)
                return defaultValue;
            string v = xa.Value;
            if (string.IsNullOrEmpty(v))
                return defaultValue;
            return (v);
        }
        /// <summary>
        /// Searches for an alternate name in the GenieFieldMaps corresponding to the textbase and field name.
        /// If an alternate name is not found the function simply replaces any spaces in the field name with underscores
        /// and will return this new name.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <param name="fieldName"></param>
        /// <returns>The alternate name corresponding to the field name.</returns>
        /// 
        public string AltName(string textbaseName, string fieldName)
        {
            // Without a map document the name comes back unchanged, with its spaces kept. Every
            // other fallback below replaces spaces with underscores.
            if (fieldMapDoc == null)
                return (fieldName);
            int dotPos = fieldName.IndexOf(".");
            // Only a dot after the first character splits the name, so ".x" is looked up whole.
            // AltLabel, by contrast, splits at a dot in any position.
            if (dotPos > 0)
            {
                // if this is a related record, qualify the field name with the rec type 
                // for example: rectype.field name
                string rectype = fieldName.Substring(0, dotPos);
                // For "Rec.Title" the prefix "Rec" is mapped in the secondary textbase found from
                // "Title", and "Title" is mapped in textbaseName. The two results are joined with
                // a dot.
                string recFieldName = fieldName.Substring(dotPos + 1);
                string recTextbase = Utils.GetSecondaryTextbaseName(recFieldName);

                // now recurse to get the alt field names for the main record and the related record 
                string newRecFieldName = AltName(recTextbase, rectype);
                // recFieldName can contain further dots, so deeper paths recurse again through the
                // same split.
                string newFieldName = AltName(textbaseName, recFieldName);

                // replace spaces just to be on the safe side
                return (newRecFieldName + "." + newFieldName.Replace(" ", "_"));
            }

            // Without a Field whose AppName matches, or without a non-empty UserName on it, the
            // result is the app name with underscores, e.g. "Call Number" gives "Call_Number".
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']/gen:Field[@AppName='" + fieldName + "']", nsmgr);
            if (xn == null)
                return (fieldName.Replace(" ", "_"));
            XmlAttribute xa = (XmlAttribute)xn.Attributes.GetNamedItem("UserName");
            if (xa == null)
                return (fieldName.Replace(" ", "_"));
            string v = xa.Value;
            if (string.IsNullOrEmpty(v))
                return (fieldName.Replace(" ", "_"));


                      
            return (v.Replace(" ", "_"));
        }
        /// <summary>
        /// Determines whether the textbase from which the field name comes has been included 
        /// in the GenieFieldMaps file.
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <param name="fieldName"></param>
        /// <returns>Returns true if the field name was found in GenieFieldMaps, false otherwise.</returns>
        /// 
        public bool IsMapped(string textbaseName, string fieldName)
        {
            // True in exactly the case where AltName returns the mapped UserName rather than its
            // fallback.
            if (fieldMapDoc == null)
                return (false);
            XmlNode xn = fieldMapDoc.SelectSingleNode("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']/gen:Field[@AppName='" + fieldName + "']", nsmgr);
            if (xn == null)
                return (false);
            XmlAttribute xa = (XmlAttribute)xn.Attributes.GetNamedItem("UserName");
            if (xa == null)
                return (false);
            string v = xa.Value;
            if (string.IsNullOrEmpty(v))
                return (false);
            return (true);
        }
        public string MapError()
        {
            if (fieldMapDoc == null)
            {
                return ("");
            }
            // The path is absolute and has no namespace. It matches only when the root element is
            // an unqualified <error>, and its text is returned; in every other case the result is
            // an empty string.
            XmlNode xn = fieldMapDoc.SelectSingleNode("/error");
            if (xn != null)
            {
                return (xn.InnerText);
            }
            return ("");
           
        }
        /// <summary>
        /// Gets the Applicaiton name of the fields in the field map by textbase name
        /// </summary>
        /// <param name="textbaseName"></param>
        /// <returns></returns>
        /// 
        public ArrayList GetFieldAppNames(string textbaseName)
        {
            // A null result means no document is loaded. An unknown textbase yields an empty list.
            if (fieldMapDoc == null)
                return (null);
            XmlNodeList xnl= fieldMapDoc.SelectNodes("gen:FieldMaps/gen:FieldMap[@TextbaseName='" + textbaseName + "']/gen:Field", nsmgr);
            if (xnl == null)
                return (null);
            ArrayList appnames = new ArrayList();
            for (int i = 0; i < xnl.Count; i++)
            {
                // Field elements without AppName are skipped, so the list can be shorter than the
                // node count.
                XmlAttribute xa = (XmlAttribute) xnl[i].Attributes.GetNamedItem("AppName");
                if( xa != null)
                {
                    appnames.Add(xa.Value);
                }
            }
           
           
            return (appnames);
        }

        /// <summary>
        /// Drops the cached objects for every culture, and the next Instance access reads the file
        /// again. References that callers already hold keep the old document.
        /// </summary>
        public void Reload()
        {
            lock (syncRoot)
            {
                gfmCfgs.Clear();
            }
        }
        
    }
}
