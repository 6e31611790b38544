/*
 * Builds a breadcrumb trail by appending hyperlinks and labels straight to this control's Controls
 * collection. Their text joins resource strings looked up by key with caller text. Each Add method
 * first puts in an arrow image whenever the control already has children, so arrows fall between
 * items and never before the first one when the trail starts empty. Reset clears the trail, so the
 * next item starts it again with no arrow.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie
{
	public class BreadCrumbs : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell HistoryLinks;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		static Image CreateImage()
		{
			// A 9×11 arrow with ">" as alternate text, aligned to the top of the text.
			Image img = new Image();
			img.ImageUrl = "~/../images/arrow.gif";
			img.Width = 9;
			img.Height = 11;
			img.ImageAlign = ImageAlign.TextTop;
			img.AlternateText = ">";
			return img;
		}

		public void AddLink(string resourceKey, string url)
		{
			// The trailing space keeps the link text apart from a following arrow.
			string text = ResUtil.GetString(resourceKey) + " ";

			HyperLink hLinkMessageToAdd = new HyperLink();
			hLinkMessageToAdd.Text = text;
			hLinkMessageToAdd.NavigateUrl = url;
			hLinkMessageToAdd.CssClass = "menulinks";

			// Checking Count before adding puts the arrow between the previous item and this one.
			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(hLinkMessageToAdd);
		}

		public void AddLink(string resourceKey, string addedText, bool ifBefore, string url)
		{
			string text;
			// For example, a key resolving to "Search" with addedText "Books" gives "Books Search
			// " when ifBefore is true and "Search Books " otherwise.
			if(ifBefore)
				text = addedText + " "+ResUtil.GetString(resourceKey) + " ";
			else
				text = ResUtil.GetString(resourceKey) + " "+addedText + " ";

			HyperLink hLinkMessageToAdd = new HyperLink();
			hLinkMessageToAdd.Text = text;
			hLinkMessageToAdd.NavigateUrl = url;
			hLinkMessageToAdd.CssClass = "menulinks";

			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(hLinkMessageToAdd);
		}

		public void AddLink(string resourceKey1, string addedText, string resourceKey2, string url)
		{
			// For example, keys resolving to "Results" and "found" around "12" give "Results 12
			// found ".
			string text = ResUtil.GetString(resourceKey1) + " " + addedText + " " + ResUtil.GetString(resourceKey2) + " ";

			HyperLink hLinkMessageToAdd = new HyperLink();
			hLinkMessageToAdd.Text = text;
			hLinkMessageToAdd.NavigateUrl = url;
			hLinkMessageToAdd.CssClass = "menulinks";
		
			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(hLinkMessageToAdd);
		}


		public void AddLabel(string resourceKey, string addedText)
		{
			// Unlike links, labels get no trailing space.
			string text = ResUtil.GetString(resourceKey) + " " + addedText;
			
			Label label = new Label();
			label.Text = text;

			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(label);
		}


		public void AddLabel(string resourceKey1, string addedText, string resourceKey2)
		{
			string text = ResUtil.GetString(resourceKey1) + " " + addedText + " " + ResUtil.GetString(resourceKey2);

			Label label = new Label();
			label.Text = text;

			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(label);
		}


		public void AddLabel(string resourceKey1, string addedText1, string resourceKey2, string addedText2)
		{
			// The four parts alternate: resource string, caller text, resource string, caller
			// text.
			string text = ResUtil.GetString(resourceKey1) + " " + addedText1 + " " + ResUtil.GetString(resourceKey2) + " "+addedText2;

			Label label = new Label();
			label.Text = text;

			if(this.Controls.Count>0)
			{
				Image img = CreateImage();
				this.Controls.Add(img);
			}
			this.Controls.Add(label);
		}


		public void Reset()
		{
			// This removes every item and arrow.
			this.Controls.Clear();
		}
	}
}
