/*
 * Turns the attributes of one XML node into display settings for a tip box, keeps the defaults
 * below for anything the node leaves out, and exposes the settings as read-only properties. With
 * no node, the defaults stand and the tip text comes from the default search resource. A node with
 * ShowTips set to false stops reading at once, so every other setting keeps its default. For type
 * Search the default tip text is used unless UseDefaultTips is false; any other type turns off the
 * help link and default tips and reads its text, title and location from the node.
 */
using System;
using System.Xml;
using Evdanix.Genie.Utilities;
using System.Web;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Summary description for ScreenTip.
    /// </summary>
    public class ScreenTip
    {
        /// <summary>
        /// Search tips keep this resource title unless the node has a Title; other types start from
        /// an empty title.
        /// </summary>
        private string title = ResUtil.GetString("LabelText_SearchTips");
        private string imageURL = "images/xp_bulb.gif";
        private string tipContent = "";
        /// <summary>
        /// Read from the node only for types other than Search.
        /// </summary>
        private string tipLocation = "right";
        private bool showTitle = true;
        private bool showIcon = true;
        private bool showTips = true;
        private bool showHelpLink = true;
        private bool useDefaultTips = true;
        private string widthUnit = "px";
        /// <summary>
        /// Default width, measured in widthUnit.
        /// </summary>
        private int width = 192;

        public ScreenTip(XmlNode tipNode, string type)
        {
            if(tipNode!= null)
            {
                
                // Attribute names must match exactly, but values are compared case-insensitively.
                // Only false turns a flag off; any other value leaves it on.
                if(tipNode.Attributes["ShowTips"]!=null && 
                    tipNode.Attributes["ShowTips"].Value.ToLower() == "false")
                {
                    showTips = false;
                    return;
                }
                if(tipNode.Attributes["ShowTitle"]!=null && 
                    tipNode.Attributes["ShowTitle"].Value.ToLower() == "false")
                {
                    showTitle = false;
                }
                if(tipNode.Attributes["ShowIcon"]!=null && 
                    tipNode.Attributes["ShowIcon"].Value.ToLower() == "false")
                {
                    showIcon = false;
                }
                // The type must be exactly Search, with that capitalisation.
                if(type == "Search")
                {
                    if(tipNode.Attributes["ShowHelpLink"]!=null && 
                        tipNode.Attributes["ShowHelpLink"].Value.ToLower() == "false")
                    {
                        showHelpLink = false;
                    }
                    if(tipNode.Attributes["UseDefaultTips"]!=null && 
                        tipNode.Attributes["UseDefaultTips"].Value.ToLower() == "false")
                    {
                        useDefaultTips = false;
                    }
                    // While default tips are in use, a TipContent attribute is ignored.
                    if(useDefaultTips)
                    {
                        tipContent = ResUtil.GetString("ScreenTips_SearchDefault");
                    }
                    else if(tipNode.Attributes["TipContent"]!=null)
                    {
                        tipContent = tipNode.Attributes["TipContent"].Value;
                    }
                    if(tipNode.Attributes["Title"]!=null)
                    {
                        title = tipNode.Attributes["Title"].Value;
                    }
                }
                else
                {
                    showHelpLink = false;
                    useDefaultTips = false;
                    if(tipNode.Attributes["TipContent"]!=null)
                    {
                        tipContent = tipNode.Attributes["TipContent"].Value;
                    }
                    title = "";
                    if(tipNode.Attributes["Title"]!=null)
                    {
                        title = tipNode.Attributes["Title"].Value;
                    }
                    if(tipNode.Attributes["Location"]!=null)
                    {
                        tipLocation = tipNode.Attributes["Location"].Value;
                    }

                }
                if(tipNode.Attributes["ImageURL"]!=null)
                {
                    imageURL = tipNode.Attributes["ImageURL"].Value;
                }
                // A % anywhere marks a percentage and all % signs are removed, so 40% gives 40 in
                // percent and 300 gives 300 px. Text that still fails to parse gives 50% or 192
                // px, so 12px becomes 192 px. An empty Width keeps the defaults.
                if(tipNode.Attributes["Width"] !=null && tipNode.Attributes["Width"].Value != "")
                {
                    string widthString = tipNode.Attributes["Width"].Value;
                    if( widthString.IndexOf("%") != -1)
                    {
                        widthUnit = "%";
                        widthString = widthString.Replace("%","");
                    } 
                    else 
                    {
                        widthUnit = "px";
                    }

                    try
                    {
                        width = Int32.Parse(widthString);
                    }
                    catch
                    {
                        width = widthUnit == "%"?50:192;
                    }
                }
            }
            else
            {
                // Without a node, the flags, title, icon and width keep their defaults.
                tipContent = ResUtil.GetString("ScreenTips_SearchDefault");
            }
        }
        public string Title
        {
            get
            {
                return title ;
            }
        }
        
        public string TipLocation
        {
            get
            {
                return tipLocation;
            }
        }

        /// <summary>
        /// Wraps the path in an img tag, inserting it without escaping; an empty ImageURL attribute
        /// makes this return an empty string.
        /// </summary>
        public string ImageURL
        {
            get
            {
                if(imageURL != "")
                {
                    return "<img src=\"%f\" align=\"middle\" alt=\" \" />".Replace("%f",imageURL);
                } 
                else 
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The raw icon path, without markup.
        /// </summary>
        public string IconPath
        {
            get
            {
                return imageURL;
            }
        }


        public bool ShowTips
        {
            get
            {
                return showTips;
            }
        }

        public bool ShowTitle
        {
            get
            {
                return showTitle ;
            }
        }            
        
        public bool ShowIcon
        {
            get
            {
                return showIcon ;
            }
        }
        public bool UseDefaultTips
        {
            get
            {
                return useDefaultTips ;
            }
        }
        public bool ShowHelpLink
        {
            get
            {
                return showHelpLink ;
            }
        }            
        

        public string TipContent
        {
            get
            {
                return tipContent;
            }
        }
        public int Width
        {
            get
            {
                return width;
            }
        }
        public string WidthUnit
        {
            get
            {
                return widthUnit;
            }
        }
    }
}
