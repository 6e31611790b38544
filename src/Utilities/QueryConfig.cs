using System;
using System.Xml;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// All query screen display is based on the XML settings of screens
	/// description file. When the app calls 'ListQueryScreen' method,
	/// this class will provide all query screen at Query Screen set-up
	/// file. It is used by Desk.aspx, DeskLeft.aspx, and DeskTop.aspx.
	/// This class is singleton class to call this method.
	/// </summary>
	/// This class will load the xml settings file of screens description file when class is
	/// instantiated.
	internal sealed class QueryConfig
	{
        /// <summary>
        /// One configuration per UI culture, built on first use. The lock guards every read and
        /// write of the cache and makes sure concurrent first requests create it only once.
        /// </summary>
        private static volatile Dictionary<string, QueryConfig> queryCfgs = new Dictionary<string, QueryConfig>();
        private static object syncRoot=new Object();
        public string QueryConfigFile;

        private XmlDocument queryConfigDoc=null;
        private XmlNamespaceManager nsmgr;

        /// <summary>
        /// A load failure is logged, flagged in session and written to the response; the document
        /// is then set to null, so every query method returns its empty result.
        /// </summary>
        public QueryConfig()
        {
            //get the file path
            QueryConfigFile = Utils.GetActiveConfigFile("Queries");

            NameTable ns = new NameTable();
            nsmgr = new XmlNamespaceManager(ns);
            // Every XPath below uses the "gen" prefix bound here.
            nsmgr.AddNamespace("gen", "www.evdanix.com/genie");

            //load the file content
            if (QueryConfigFile != null)
            {
                try
                {
                    queryConfigDoc = new XmlDocument();
                    queryConfigDoc.Load(QueryConfigFile);
                }
                catch(System.Exception xmle)
                {
                    Utils.LogErrors(xmle);
                    HttpContext.Current.Session["FailedToLoadQueryConfig"] = "true";
                    HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(ResUtil.GetString("ConfigError_XML", new object[2] { QueryConfigFile, xmle.Message })));
                }
            }


            
        }

        public static QueryConfig Instance
        {
            get
            {
                QueryConfig cfg;
                lock (syncRoot)
                {
                    if (!queryCfgs.TryGetValue(ResUtil.GetCulture(), out cfg))
                    {
                        try
                        {
                            cfg = new QueryConfig();
                            queryCfgs.Add(ResUtil.GetCulture(), cfg);
                        }
                        catch (Exception ex)
                        {
                            // Rewrapping keeps only the message and drops the original
                            // exception type and stack trace.
                            throw new Exception(ex.Message);
                        }

                    }
                }

                return cfg;
            }
        }


        /// <summary>
        /// method to return the xml nodes of the specified query screen(field list node and query operator list node )
        /// </summary>
        /// <param name="queryScreenName"></param>
        /// <returns></returns>
        public XmlNodeList GetFields(String queryScreenName)
        {
            if (queryConfigDoc == null)
                return null;

            // The screen name is placed inside the XPath literal, so a name containing a single
            // quote breaks the expression.
            XmlNodeList fields = queryConfigDoc.SelectNodes("gen:Queries/gen:QueryScreen[@Name='" + queryScreenName + "']/gen:QueryField", nsmgr);
            return fields;
        }

        /// <summary>
        /// get one attribute of the specified query screen,
        /// if none of attribute found, set the attribute default value
        /// </summary>
        /// <param name="ScreenName"></param>
        /// <param name="attribute">attribute of the specified query </param>
        /// <param name="dflt">default value </param>
        /// <returns></returns>
        public String GetQueryScreenAttribute(String ScreenName, String attribute, String dflt)
        {
            String temp = "";
            if (queryConfigDoc == null)
                return dflt;

            XmlNode asNode = queryConfigDoc.SelectSingleNode("gen:Queries/gen:QueryScreen[@Name='" + ScreenName + "']", nsmgr);
            if (asNode != null)
            {
                XmlAttribute tempAttr = (XmlAttribute)asNode.Attributes.GetNamedItem(attribute);
                if (tempAttr != null)
                {
                    temp = tempAttr.Value;
                }
            }

            // A present but empty attribute also gives the default.
            if (temp != "")
                return temp;
            else
                return dflt;
        }

        /// <summary>
        /// return table that contain destination query screen at left query screen
        /// </summary>
        /// <returns>return DataTable or null if there is no queryconfig </returns>    
        public DataTable GetQueryScreens(String textbaseName)
        {

            if (queryConfigDoc == null)
                return null;


            string scriptName = HttpContext.Current.Request.ServerVariables["URL"];

            string pageType = HttpContext.Current.Request.Params["Type"];
            if (pageType == null)
                pageType = "";
            else
                pageType = pageType.ToLower();


            // Checked in this order because "opac" is a substring of both "opac_items" and
            // "opac_loans". Either the Type parameter or the script path can force an OPAC
            // textbase over the argument.
            if (pageType == "opacitems" || scriptName.ToLower().IndexOf("opac_items") != -1)
                textbaseName = "OpacItems";
            else if (pageType == "opacloans" || scriptName.ToLower().IndexOf("opac_loans") != -1)
                textbaseName = "OpacLoans";
            else if (pageType == "opac" || scriptName.ToLower().IndexOf("opac") != -1)
                textbaseName = "Opac";


            string path = "gen:Queries/gen:QueryScreens[@TextbaseName='" + textbaseName + "']/gen:QueryScreen";

            XmlNodeList nodes = queryConfigDoc.SelectNodes(path, nsmgr);

            if (nodes == null || nodes.Count == 0)
                return null;


            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("Name", typeof(String)));
            dt.Columns.Add(new DataColumn("PageName", typeof(String)));

            for (int i = 0; i < nodes.Count; i++)
            {
                XmlNode thenode = nodes[i];

                // Screens without a Name are skipped; a missing PageName becomes an empty string.
                if (thenode.Attributes["Name"] != null)
                {
                    DataRow dr = dt.NewRow();
                    dr["Name"] = thenode.Attributes["Name"].Value;
                    if (thenode.Attributes["PageName"] != null)
                    {
                        dr["PageName"] = thenode.Attributes["PageName"].Value;
                    }
                    else
                    {
                        dr["PageName"] = "";
                    }

                    dt.Rows.Add(dr);
                }
            }

            return dt;

        }

        /// <summary>
        /// get the popup tip settings of the specified query screen
        /// </summary>
        /// <param name="queryScreenName">query screen name </param>
        /// <returns></returns>
        public ScreenTip GetTipSettings(string queryScreenName)
        {
            if (queryConfigDoc == null)
                return null;

            XmlNode tipNode = queryConfigDoc.SelectSingleNode("gen:Queries/gen:QueryScreen[@Name='" + queryScreenName + "']/gen:SearchTips", nsmgr);

            // The tip node may be null here; a ScreenTip is still returned.
            ScreenTip tp = new ScreenTip(tipNode, "Search");
	       
            return tp;
        }

        public bool IsQueryScreenExist(String queryScreenName)
        {
            if (queryConfigDoc == null)
                return false;

            XmlNode node = queryConfigDoc.SelectSingleNode("gen:Queries/gen:QueryScreen[@Name='" + queryScreenName + "']", nsmgr);
            return !(node == null);
        }

        public void Reload()
        {
            // Only the cache is cleared; each culture reloads its file on its next Instance
            // access.
            lock (syncRoot)
            {
                queryCfgs.Clear();
            }
        }



    }//----------end of class------------
}
