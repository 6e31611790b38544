using System;
using System.Collections;
using System.Collections.Generic; 
using System.Xml;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Summary description for LabelsConfig.
    /// This singleton class holds the labels configuration document and provides access functions.
    /// </summary>
    /// 
    internal sealed class LabelsConfig
    {
        private XmlDocument labelsConfigDoc;
        private XmlNamespaceManager nsmgr;
        private string labelsConfigFile;

        private static volatile Dictionary<string, LabelsConfig> labelCfgs = new Dictionary<string,LabelsConfig>(); 
        private static object syncRoot = new Object();

        LabelsConfig()
        {
            labelsConfigFile = Utilities.Utils.GetActiveConfigFile("Labels");
            if (labelsConfigFile != null)
            {
                XmlNameTable nt = new NameTable();
                nsmgr = new XmlNamespaceManager(nt);
                nsmgr.AddNamespace("gen", "www.evdanix.com/genie");
                try
                {
                    labelsConfigDoc = new XmlDocument();
                    labelsConfigDoc.Load(labelsConfigFile);
                }
                catch (Exception e)
                {
                    // The message includes the file path and the parser's message.
                    throw new Exception(ResUtil.GetString("ConfigError_XML", labelsConfigFile, e.Message));
                }
            }
            else
            {
                // A missing config file throws with an empty message, so Instance throws as well
                // and no object is cached.
                throw new Exception("");
            }
        }
        public static LabelsConfig Instance
        {
            get
            {
                // Once a culture's instance exists, this first check skips the lock. The repeated
                // check inside the lock stops a second Add for the same culture.
                if (!labelCfgs.ContainsKey(ResUtil.GetCulture()))
                {
                    lock (syncRoot)
                    {
                        if (!labelCfgs.ContainsKey(ResUtil.GetCulture()))
                        {
                            try
                            {
                                labelCfgs.Add(ResUtil.GetCulture(), new LabelsConfig());
                            }
                            catch (Exception e)
                            {
                                throw new Exception(e.Message); 
                            }
                        }
                    }
                }
                // Read outside the lock, after the instance has been added.
                return labelCfgs[ResUtil.GetCulture()];
            }
        }

        /// <summary>
        /// Checks to see if a label exists in the collection, and throws a descriptive exception
        /// if the label does not exist.
        /// </summary>
        /// <param name="LabelName">The name of the lebel to check for</param>
        /// <param name="sectionTag">The HTML tag corresponding to the lable (e.g. LayoutVariable)</param>
        /// <param name="sourceFile">The name of the layout file that references the label</param>
        /// <returns>true if the label exists (throws exception otherwise)</returns>
        public bool IsLabelExist(string LabelName, string sectionTag, string sourceFile)
        {
            // throw an exception if the label could not be found in labels.xml
            XmlNode labelNode = labelsConfigDoc.SelectSingleNode("gen:Labels/gen:Label[@Name='" + LabelName + "']", nsmgr);
            // Never returns false; a missing label is an exception. labelsConfigFile is passed
            // twice as two separate format arguments.
            if (labelNode == null)
            {
                throw new Exception(ResUtil.GetString("ConfigError_LabelNotFound", LabelName, labelsConfigFile, 
                    sectionTag, sourceFile, labelsConfigFile ));
            }
            return (true);
        }
        /// <summary>
        /// Gets an instance of a LabelInfo object corresponding to the label configuration in Labels.xml corresponding
        /// to labelName.
        /// </summary>
        /// <param name="labelName"></param>
        /// <returns>A LabelInfo object that holds details of the format of a given label.</returns>
        public LabelInfo GetLabelInfo(string labelName)
        {
            if (labelsConfigDoc == null)
                return null;
            string path = "gen:Labels/gen:Label[@Name='" + labelName + "']";
            XmlNode node = labelsConfigDoc.SelectSingleNode(path, nsmgr); 
            if (node == null)
                return null;

            LabelInfo lInfo = new LabelInfo(node, nsmgr);
            return (lInfo);
        }
        /// <summary>
        /// Gets a given attribute value corresponding to a given label configuration
        /// </summary>
        /// <param name="labelName"></param>
        /// <param name="attribute"></param>
        /// <returns>The value of the given attribute, or empty string if an appropriate value does not exist in the configuration.</returns>
        public string GetLabelAttribute(string labelName, string attribute)
        {
            string result = "";
            if (labelsConfigDoc == null)
                return result;
            string path = "gen:Labels/gen:Label[@Name='" + labelName + "']";
            XmlNode node = labelsConfigDoc.SelectSingleNode(path, nsmgr);
            if (node != null)
            {
                XmlAttribute a = node.Attributes[attribute];
                if (a != null && a.Value != "")
                {
                    result = a.Value;
                }
            }
            return result;
        }
        /// <summary>
        /// Given a label name in Labels.xml, returns a list of fields in the label configuration.
        /// The list consists of xmlnodes which represent the configuration for each field.
        /// </summary>
        /// <param name="labelName"></param>
        /// <returns>A list of xmlnodes that represent the within the label configuration in Labels.xml</returns>
        public XmlNodeList GetFields(string labelName)
        {
            if (labelsConfigDoc == null)
                return null;
            // Only Field elements directly under the label's TextArea children. An unknown label
            // gives an empty list.
            string path = "gen:Labels/gen:Label[@Name='" + labelName + "']/gen:TextArea/gen:Field";
            XmlNodeList nodes = labelsConfigDoc.SelectNodes(path, nsmgr);
            
            return (nodes);
        }

        public void Reload()
        {
            // The next Instance call reads the file again for each culture.
            labelCfgs.Clear();
        }
    }
    public class LabelInfo
    {
        private string name = "";
        /// <summary>
        /// Defaults when an attribute is absent or empty: inches and margins of 0.5. Margins are
        /// kept as strings.
        /// </summary>
        private string unit = "in";
        private string leftMargin = "0.5";
        private string topMargin = "0.5";
        private string bottomMargin = "0.5";
        private string formName = "";
        private ArrayList textAreaList;
        private decimal width;
        private decimal height;
        private decimal lastSetHeight;
        private int numberAcross;
        private int numberDown;
        private bool itemCallNumberRequired;
        private bool showBorder;

        /// <summary>
        /// The constructor takes a node from the Labels.xml configuration file and extracts
        /// all the configuration options for a given label.  The options include dimensions and
        /// layout details.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nsmgr"></param>
        public LabelInfo(XmlNode node, XmlNamespaceManager nsmgr)
        {
            // With a null node every property keeps its default, and TextAreaList stays null.
            if (node != null)
            {
                XmlAttribute attr = node.Attributes["Name"];
                if (attr != null && attr.Value != "")
                {
                    name = attr.Value;
                }

                attr = node.Attributes["LabelSetWidth"];
                if (attr != null && attr.Value != "")
                {
                    // Convert.ToDecimal parses with the current culture's decimal separator. A
                    // non-numeric value throws and aborts the whole constructor.
                    width = Convert.ToDecimal(attr.Value);
                }
                attr = node.Attributes["LabelSetHeight"];
                if (attr != null && attr.Value != "")
                {
                    height = Convert.ToDecimal(attr.Value);
                }
                // this is for the last set on the sheet
                attr = node.Attributes["HeightForBottomSets"];
                if (attr != null && attr.Value != "")
                {
                    lastSetHeight = Convert.ToDecimal(attr.Value);
                }
                else
                {
                    // With no HeightForBottomSets the bottom sets use the normal height. This
                    // relies on LabelSetHeight having been parsed above.
                    lastSetHeight = height;
                }

                attr = node.Attributes["NumberAcross"];
                if (attr != null && attr.Value != "")
                {
                    numberAcross = Int32.Parse(attr.Value);
                }
                attr = node.Attributes["NumberDown"];
                if (attr != null && attr.Value != "")
                {
                    numberDown = Int32.Parse(attr.Value);
                }
                attr = node.Attributes["Form"];
                if (attr != null && attr.Value != "")
                {
                    this.formName = node.Attributes["Form"].Value;
                }

                attr = node.Attributes["Unit"];
                if (attr != null && attr.Value != "")
                {
                    string unitType = attr.Value.ToLower();
                    // Only "cm", in any case, changes the unit. Every other value leaves "in".
                    switch(unitType)
                    {
                        case "cm":
                            unit = "cm";
                            break;
                        default:
                            break;

                    }
                }
                attr = node.Attributes["LeftMargin"];
                if (attr != null && attr.Value != "")
                {
                    leftMargin = attr.Value;
                    // Centimetre margins are multiplied by 10, e.g. "1.5" becomes "15.0". Only the
                    // three margins are scaled; width and both heights keep their configured
                    // values. Unit must be parsed before this point.
                    if (unit == "cm")
                    {
                        decimal margin;
                        margin = Convert.ToDecimal(leftMargin);
                        margin *= 10;
                        leftMargin = margin.ToString();
                    }
                }
                attr = node.Attributes["TopMargin"];
                if (attr != null && attr.Value != "")
                {
                    topMargin = attr.Value;
                    if (unit == "cm")
                    {
                        decimal margin;
                        margin = Convert.ToDecimal(topMargin);
                        margin *= 10;
                        topMargin = margin.ToString();
                    }
                }
                attr = node.Attributes["BottomMargin"];
                if (attr != null && attr.Value != "")
                {
                    bottomMargin = attr.Value;
                    if (unit == "cm")
                    {
                        decimal margin;
                        margin = Convert.ToDecimal(bottomMargin);
                        margin *= 10;
                        bottomMargin = margin.ToString();
                    }
                }
                attr = node.Attributes["ShowBorder"];
                // Only "true", in any case, sets the flag; any other value leaves it false.
                if (attr != null && attr.Value != "" && attr.Value.ToLower() == "true")
                {
                    this.showBorder = true;
                }
                attr = node.Attributes["ItemCallNumberRequired"];
                if (attr != null && attr.Value != "" && attr.Value.ToLower() == "true")
                {
                    this.itemCallNumberRequired = true;
                }

                XmlNodeList taNodes = node.SelectNodes("gen:TextArea",nsmgr);
                if (taNodes == null)
                    return;
                // One TextArea for each gen:TextArea child, in document order. The list is empty
                // when there are none.
                textAreaList = new ArrayList();
                for (int i = 0; i < taNodes.Count; i++)
                {
                    TextArea textArea = new TextArea(taNodes[i], nsmgr);
                    textAreaList.Add(textArea);
                }
            } // if there is a label node
        } // end of LabelInfo constructor

        public decimal Width
        {
            get { return width; }
        }
        public decimal Height
        {
            get { return height; }
        }
        public decimal LastSetHeight
        {
            get { return lastSetHeight; }
        }
        public int NumberAcross
        {
            get { return numberAcross; }
        }
        public int NumberDown
        {
            get { return numberDown; }
        }
        public string Name
        {
            get { return name; }
        }
        public string Unit
        {
            get { return unit; }
        }
        public string LeftMargin
        {
            get { return leftMargin; }
        }
        public string TopMargin
        {
            get { return topMargin; }
        }
        public string BottomMargin
        {
            get { return bottomMargin; }
        }
        public bool ShowBorder
        {
            get { return showBorder; }
        }
        public bool ItemCallNumberRequired
        {
            get { return itemCallNumberRequired; }
        }
        /// <summary>
        /// Returns the name of the form used with this label
        /// </summary>
        public string FormName
        {
            get { return formName; }
        }
        /// <summary>
        /// Returns an arraylist of TextArea objects
        /// </summary>
        public ArrayList TextAreaList
        {
            get { return textAreaList; }
        }
        /// <summary>
        /// Determines whether the label has an embedded item
        /// </summary>
        public bool HasItem
        {
            get
            {
                // True when any text area has a non-empty ItemFieldList.
                foreach (TextArea ta in textAreaList)
                {
                    if (ta.ItemFieldList != null && ta.ItemFieldList.Count > 0)
                    {
                        return true; 
                    }
                }
                return false;
            }
        }
    }
}
