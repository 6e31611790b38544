using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Evdanix.Genie
{
	/// <summary>
	/// Holds an ordered list of text/command pairs and renders them as link buttons; clicks are
	/// forwarded to every handler registered through AddActionHandler.
	/// </summary>
	public class ActionBar : System.Web.UI.UserControl
	{
		ArrayList itemList=new ArrayList();
		public delegate void ActionHandler(string s);
		ActionHandler b;
		event ActionHandler clickEvent
		{
			add{b+=value;}
			remove{b-=value;}
		}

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

		/// <summary>
		/// Hook up a PageActionBarEventHandler to receive events fired from ActionBar control.
		/// </summary>
		public void AddActionHandler(ActionHandler h)
		{
			// Handlers are multicast; adding the same handler twice makes it run twice per click.
			b+=h;
		}
		#endregion

		public void AddItem(string text,string command)
		{
			// Items with a null or empty text or command are silently dropped, so rendered links
			// always have both.
			if (text!=null && text!="" && command !=null && command!="")
			{
				ActionItem item=new ActionItem(text,command);
				itemList.Add(item);
			}
		}

		public void ClearItems()
		{
			itemList.Clear();
		}

		/// <summary>
		/// Checks to see if there is an item with the passed in command.
		/// </summary>
		public bool HasItem(string command)
		{
			if (command!=null && command !="")
			{
				foreach (ActionItem item in itemList)
				{
					// Matching ignores case, so "Save" and "save" count as the same command.
					if (item.Command.ToLower() == command.ToLower())
						return true;
				}
			}
			return false;
		}

		public void CreateControls()
		{
			// Clears existing children first so calling this again after changing the list does
			// not duplicate links.
			Controls.Clear();

			for(int i = 0; i < itemList.Count; i++)
			{
				ActionItem itm = (ActionItem)itemList[i];

				// A separator goes before every item but the first; only items with an empty
				// Separator get the default " | ".
				if(i > 0 && itm.Separator == "") {
					Label sep = new Label();
					sep.Text = itm.DefaultSeparator;
					this.Controls.Add(sep);
				}

				LinkButton ctrl = new LinkButton();
				ctrl.Text = itm.Text;
				ctrl.CommandName = itm.Command;
				ctrl.Command += new CommandEventHandler(OnButtonClick);
				// The command doubles as the control ID, so two items with the same command give
				// duplicate IDs on the page.
				ctrl.ID = itm.Command;
				ctrl.CausesValidation = false;
				this.Controls.Add(ctrl);
			}
		}

		public void OnButtonClick(Object sender, CommandEventArgs e) 
		{
			// With no handler registered, clicks are ignored.
			if (b!=null)
				b(e.CommandName);
		}
	}
}
