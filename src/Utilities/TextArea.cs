/*
 * Describes one positioned block of a display layout. Its name, position, size and alignment come
 * from the element's attributes. Its Field children become ReportField entries resolved against
 * the catalog textbase, while fields under an ItemInfo child are resolved against the item
 * textbase. The settings are fixed once the constructor finishes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Evdanix.Genie.Utilities
{
    public class TextArea
    {
        private System.Collections.ArrayList fieldList=null;
        private System.Collections.ArrayList itemFieldList=null;
        /// <summary>
        /// Position and size are kept as the attribute text, not as numbers, defaulting to "0";
        /// align defaults to "left".
        /// </summary>
        private string left="0";
        private string top="0";
        private string width="0";
        private string height="0";
        private string name="";
        private string align ="left";

        
        /// <summary>
        /// A null node leaves every default in place, including a null FieldList and ItemFieldList.
        /// Empty attribute values are ignored like missing ones.
        /// </summary>
        public TextArea(XmlNode node,XmlNamespaceManager nsmgr)
        {
            
            if(node!=null)
            {

                XmlAttribute attr=node.Attributes["Name"];
                if(attr !=null && attr.Value!="")
                    name=attr.Value;
                
                attr=node.Attributes["Left"];
                if(attr!=null && attr.Value !="")
                    left =attr.Value;
                
                attr=node.Attributes["Top"];
                if(attr!=null && attr.Value !="")
                    top =attr.Value;
                
                attr=node.Attributes["Width"];
                if(attr!=null && attr.Value !="")
                    width =attr.Value;
                
                attr=node.Attributes["Height"];
                if(attr!=null && attr.Value !="")
                    height =attr.Value;

                attr=node.Attributes["Align"];
                if(attr!=null && attr.Value !="")
                    align =attr.Value;

                // Field children are looked up with the "gen" prefix, so nsmgr must map that
                // prefix to the layout file's namespace.
                XmlNodeList fieldNodes=node.SelectNodes("gen:Field",nsmgr);
                if(fieldNodes==null)
                    return;

                fieldList=new System.Collections.ArrayList();

                for(int i=0;i<fieldNodes.Count;i++)
                {

                    ReportField cf= new ReportField(fieldNodes[i],Evdanix.Genie.Components.CatalogTextbase.TextbaseName);
                    fieldList.Add(cf);
                }

                /******get ItemInfo Field List*******/
                XmlNode itemNode=node.SelectSingleNode("gen:ItemInfo",nsmgr);
                // ItemFieldList is created only when ItemInfo exists with at least one Field
                // child, so callers must allow for null.
                if(itemNode!=null)
                {
                    XmlNodeList itemFieldNodes=itemNode.SelectNodes("gen:Field",nsmgr);
                    if(itemFieldNodes !=null && itemFieldNodes.Count >0)
                    {
                        itemFieldList=new System.Collections.ArrayList();
                       
                        for(int i=0;i<itemFieldNodes.Count;i++)
                        {
                            ReportField itemField= new ReportField(itemFieldNodes[i],Evdanix.Genie.Components.ItemTextbase.TextbaseName);
                            itemFieldList.Add(itemField);
                        }

                    }


                }


            }
        }

        public String Left{get{return left;}}
        public String Top{get{return top;}}
        public String Width{get{return width;}}
        public String Height{get{return height;}}
        public String Align{get{return align;}}
        public String Name{get{return name;}}
        /// <summary>
        /// Both properties return the internal lists, not copies.
        /// </summary>
        public System.Collections.ArrayList FieldList{get{return fieldList;}}
        public System.Collections.ArrayList ItemFieldList{get{return itemFieldList;}}
    }
}
