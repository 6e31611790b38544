/*
 * Renews orders held in the order textbase. ProcessRenewItems queries the records for a
 * |-separated list of OrdIDs and logs any ID that was not returned. It rewrites each returned
 * record through RenewItem, copies the rewritten records into xmlDoc and then calls Add. RenewItem
 * takes its changes from RenewTable, a flat list of field name and action pairs, so changing how a
 * field is renewed means editing that table. Field names exist in two forms: the canonical
 * constants, and the User* names obtained from GenieFieldMaps.AltName, which are used in the XPath
 * lookups. FindFieldValue is a separate lookup that returns one order's entries by OrdID.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Runtime;
using System.Text;
using System.Web;
using System.Web.UI;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using System.Xml;
using System.Xml.XPath;
using Evdanix.Genie.Components;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Summary description for Orders.
	/// </summary>
	public class OrderTextbase : GenieTextbase
	{
		/// <summary>
		/// Static fields are initialised before any instance is built, so TextbaseName has already
		/// been read from configuration when it is passed to the base class here.
		/// </summary>
		public OrderTextbase() : base(TextbaseName)
		{
		}

		// Name of the Order textbase
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("OrderTextbaseName");

		// User-defined Fieldspec tags

		public static readonly string UserOrdCatID           = GenieFieldMaps.Instance.AltName(TextbaseName, OrdCatID);
		/// <summary>
		/// These initialisers run in textual order after TextbaseName, which is declared above
		/// them, so each AltName call sees the configured name; moving TextbaseName below them
		/// would pass null instead.
		/// </summary>
		public static readonly string UserOrdOrderNumber     = GenieFieldMaps.Instance.AltName(TextbaseName, OrdOrderNumber);
		public static readonly string UserOrdItemNumber      = GenieFieldMaps.Instance.AltName(TextbaseName, OrdItemNumber);
		public static readonly string UserOrdNumberOfCopies  = GenieFieldMaps.Instance.AltName(TextbaseName, OrdNumberOfCopies);
		public static readonly string UserOrdPurchaseOrder   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdPurchaseOrder);
		public static readonly string UserOrdInternalAccount = GenieFieldMaps.Instance.AltName(TextbaseName, OrdInternalAccount);
		public static readonly string UserOrdDateOrdered     = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateOrdered);
		public static readonly string UserOrdDateReceived    = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateReceived);
		public static readonly string UserOrdOrderType       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdOrderType);
		public static readonly string UserOrdListPrice       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdListPrice);
		public static readonly string UserOrdSuppID          = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSuppID);
		public static readonly string UserOrdActualCost      = GenieFieldMaps.Instance.AltName(TextbaseName, OrdActualCost);
		public static readonly string UserOrdCurrency        = GenieFieldMaps.Instance.AltName(TextbaseName, OrdCurrency);
		public static readonly string UserOrdInvoiceNumber   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdInvoiceNumber);
		public static readonly string UserOrdPaymentMethod   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdPaymentMethod);
		public static readonly string UserOrdReqID           = GenieFieldMaps.Instance.AltName(TextbaseName, OrdReqID);
		public static readonly string UserOrdDateRequested   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateRequested);
		public static readonly string UserOrdDateDue         = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateDue);
		public static readonly string UserOrdDateSentToReq   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateSentToReq);
		public static readonly string UserOrdStatus          = GenieFieldMaps.Instance.AltName(TextbaseName, OrdStatus);
		public static readonly string UserOrdNotes           = GenieFieldMaps.Instance.AltName(TextbaseName, OrdNotes);
		public static readonly string UserOrdSerDateStart    = GenieFieldMaps.Instance.AltName(TextbaseName, "OrdSerDateStart");
		public static readonly string UserOrdSerDateExpire   = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerDateExpire);
		public static readonly string UserOrdSerDateRenew    = GenieFieldMaps.Instance.AltName(TextbaseName, "OrdSerDateRenew");
		public static readonly string UserOrdSerQ1Cost       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerQ1Cost);
		public static readonly string UserOrdSerQ2Cost       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerQ2Cost);
		public static readonly string UserOrdSerQ3Cost       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerQ3Cost);
		public static readonly string UserOrdSerQ4Cost       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerQ4Cost);
		public static readonly string UserOrdSerFrequency    = GenieFieldMaps.Instance.AltName(TextbaseName, OrdSerFrequency);
		public static readonly string UserOrdDateCreated     = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateCreated);
		public static readonly string UserOrdDateModified    = GenieFieldMaps.Instance.AltName(TextbaseName, OrdDateModified);
		public static readonly string UserOrdCatTitle        = GenieFieldMaps.Instance.AltName(TextbaseName, OrdCatTitle);
		public static readonly string UserOrdCatAuthor       = GenieFieldMaps.Instance.AltName(TextbaseName, OrdCatAuthor);
		public static readonly string UserOrdCatPublisher    = GenieFieldMaps.Instance.AltName(TextbaseName, OrdCatPublisher);

		/// <summary>
		/// Canonical field names; the User* fields above are mapped from these, while OrdID itself
		/// is used unmapped in the queries and XPath expressions of this class.
		/// </summary>
		public const string OrdID            = "OrdID";
		public const string OrdCatID         = "OrdCatID";
		public const string OrdOrderNumber   = "OrdOrderNumber";
		public const string OrdItemNumber    = "OrdItemNumber";
		public const string OrdNumberOfCopies= "OrdNumberOfCopies";
		public const string OrdPurchaseOrder = "OrdPurchaseOrder";
		public const string OrdInternalAccount="OrdInternalAccount";
		public const string OrdDateOrdered   = "OrdDateOrdered";
		public const string OrdDateReceived  = "OrdDateReceived";
		public const string OrdOrderType     = "OrdOrderType";
		public const string OrdListPrice     = "OrdListPrice";
		public const string OrdSuppID        = "OrdSuppID";
		public const string OrdActualCost    = "OrdActualCost";
		public const string OrdCurrency      = "OrdCurrency";
		public const string OrdInvoiceNumber = "OrdInvoiceNumber";
		public const string OrdPaymentMethod = "OrdPaymentMethod";
		public const string OrdReqID         = "OrdReqID";
		public const string OrdDateRequested = "OrdDateRequested";
		public const string OrdDateDue       = "OrdDateDue";
		public const string OrdDateSentToReq = "OrdDateSentToReq";
		public const string OrdStatus        = "OrdStatus";
		public const string OrdNotes         = "OrdNotes";
		public const string OrdSerDateStart  = "OrdSerDateStart ";
		public const string OrdSerDateExpire = "OrdSerDateExpire";
		public const string OrdSerDateRenew  = "OrdSerDateRenew ";
		public const string OrdSerQ1Cost     = "OrdSerQ1Cost";
		public const string OrdSerQ2Cost     = "OrdSerQ2Cost";
		public const string OrdSerQ3Cost     = "OrdSerQ3Cost";
		public const string OrdSerQ4Cost     = "OrdSerQ4Cost";
		public const string OrdSerFrequency  = "OrdSerFrequency";
		public const string OrdDateCreated   = "OrdDateCreated";
		public const string OrdDateModified  = "OrdDateModified";
		public const string OrdCatTitle      = "OrdCatTitle";
		public const string OrdCatAuthor     = "OrdCatAuthor";
		public const string OrdCatPublisher  = "OrdCatPublisher";

		// Find the entries of the order with the given OrdID

		public string FindFieldValue(string ordID, string appName, string userName)
		{
			// The user name becomes the only entry of the database list handed to QueryX, and
			// ordID is appended to the find expression exactly as given; GetEntriesX then turns
			// the result into the returned string for appName.
			string[] dblist = {userName};
			XmlElement xml = QueryX ("find OrdID = " + ordID, dblist, null);
			string retValue = GetEntriesX (appName, xml);
			return retValue;
		}

		// Process a list of "Orders" (inventory items) for renewal

		private readonly string[] RenewTable = {
		                                       	UserOrdOrderNumber,     "+.1",
		                                       	UserOrdPurchaseOrder,   "",
		                                       	UserOrdDateOrdered,     "TODAY",
		                                       	UserOrdSerDateStart,    "+1Y", // serialDateStart
		                                       	UserOrdSerDateExpire,   "+1Y", // serialDateExpire
		                                       	UserOrdSerDateRenew,    "+1Y", // serialDateRenew
		                                       	UserOrdDateDue,         "+1Y", // dueDate
		                                       	UserOrdDateReceived,    "",
		                                       	UserOrdDateSentToReq,   "",
		                                       	UserOrdInvoiceNumber,   "",
		                                       	UserOrdStatus,          "new"
		                                       };

		/// <summary>
		/// Returns errorLog as it stands after the work, which may be null; not-found IDs and
		/// caught exception messages are added to it along the way.
		/// </summary>
		public DataTable ProcessRenewItems(string ordIDs)
		{
			// ordIDs is a list of OrdIDs separated with |
			string[] items = ordIDs.Split('|');

			//    build an expression to find all the items
			string expr = "";
			// Joins the IDs with " / ", so "12|15|20" gives "12 / 15 / 20" and the query becomes
			// "find OrdID=12 / 15 / 20"; IDs are neither trimmed nor checked, and an empty input
			// splits into a single empty item.
			foreach (string it in items)
			{
				if (expr != "")
					expr += " / ";
				expr += it;
			}
			try
			{
				// Records come back under the inmr0 prefix, which every XPath in this class
				// resolves through nsmgr.
				XmlElement xml = QueryX ("find OrdID=" + expr, null, null);

				//   retrieve the list of records to be modified
				XmlNodeList nodeList = xml.SelectNodes("inmr0:record", nsmgr);

				//   first thing we do is check the count
				if (nodeList.Count<items.Length)
				{
					// must be missing an ordID, so find the missing node (create a hashtable with the value of the OrdIDs found)
					Hashtable orderIds = new Hashtable();
					// Only a shortfall in the count triggers this check. Duplicate input IDs
					// inflate items.Length, so "5|5" with one matching record gives 1 < 2 and the
					// check runs, yet both IDs are found and nothing is logged.
					foreach (XmlNode node in nodeList)
					{
						XmlNode nodeID = node.SelectSingleNode("inmr0:OrdID", nsmgr);
						if ((nodeID!=null)&&(nodeID.InnerText!=""))
						{
							
							string orderID = nodeID.InnerText;
							// Hashtable.Add throws if two returned records carry the same OrdID;
							// that exception goes to the catch below before any record has been
							// renewed.
							orderIds.Add(orderID,"");
						}				
					}
					// now check the items we are looking for
					foreach (string it in items)
					{
						// Each requested ID missing from the results gets its own not-found entry.
						if (!orderIds.ContainsKey(it)) 
						{
							AddItemToErrorLog ("", "", ResUtil.GetString("ErrorText_NotFound", it)); 
						}
					}
				}

				// Records that were found are still renewed even when some requested IDs were
				// missing.
				if (nodeList.Count>0)
				{
					foreach (XmlNode node in nodeList)
					{
						// RenewItem edits each node in place inside xml, so the copy made below
						// carries the renewed values.
						RenewItem(node);
					}
					hasNewRecord = true;

					//build a new Xml Document from the query result to use for finding
					// fields that need updating
					xmlDoc = new XmlDocument();
					// ImportNode with deep set to true copies the whole result tree into the new
					// document, so xmlDoc holds its own copy of every renewed record.
					XmlNode o = xmlDoc.ImportNode(xml, true);
					xmlDoc.AppendChild(o);

					// Add is called only after hasNewRecord and xmlDoc have been assigned; keep
					// that order when moving these lines.
					Add();
				}
				else
				{
					// When nothing matched, the shortfall branch above has already logged each ID
					// separately, and this adds one more entry naming the whole |-separated input.
					AddItemToErrorLog ("", "", ResUtil.GetString("ErrorText_NotFound", ordIDs));
				}
			}
			catch (Exception e)
			{
				// Failures from the query, the XPath lookups or Add end up here. The message goes
				// to errorLog when one exists; otherwise it is written into the current HTTP
				// response, which needs an active HttpContext.
				Utils.LogErrors(e);
				if (errorLog!=null)
				{
					AddItemToErrorLog ("", "", e.Message);
                     
				}
				else 
				{
					HttpContext.Current.Response.Write(Utils.FormatErrorDisplay(e.Message));
				}
			}
			return errorLog;
		}

		//Renew a single item
		public void RenewItem(XmlNode ordNode)
		{
			// clear the Order ID or it will be a duplicate
			XmlNode node = ordNode.SelectSingleNode ("inmr0:OrdID", nsmgr);
			if (node != null)
				node.InnerText = "";

			// RenewTable alternates field name and action, so i steps over the names and i+1 is
			// the action; the table must keep an even length or RenewTable[i+1] throws. Fields
			// that are absent from the record are skipped, not created.
			for (int i = 0; i < RenewTable.Length; i+=2)
			{
				node = ordNode.SelectSingleNode ("inmr0:"+RenewTable[i], nsmgr);
				if (node != null)
				{
					string orig = node.InnerText;
					string act = RenewTable[i+1];
					// This test must stay ahead of the general "+" branch, because "+1Y" also
					// starts with "+" and would otherwise be appended to the field as literal
					// text.
					if (act == "+1Y")
					{
						// An empty date stays empty rather than being set to a year from now.
						if (orig != "")
						{
							try
							{
								// DateTime.Parse follows the current culture, and the result is
								// written back in LoanTextbase.DateFormat, so the stored format
								// can change on renewal.
								DateTime dt = DateTime.Parse(orig);
								DateTime newDT = dt.AddYears(1);
								node.InnerText = newDT.ToString(LoanTextbase.DateFormat);
							}
							catch(Exception ex)
							{
								Utils.LogErrors(ex);
								// just clear the value if the format is not recognized
								node.InnerText = "";
							}
						}
					}
					else if (act.StartsWith("+"))
					{
						// Other "+" actions append their text: with "+.1" the order number A100
						// becomes A100.1, and renewing that copy gives A100.1.1.
						node.InnerText += act.Substring(1);
					}
					else if (act == "TODAY")
					{
						node.InnerText = GenieAppConfig.Instance.GetToday();
					}
					else
					{
						// Any other action replaces the value outright: an empty action clears the
						// field, as for the purchase order and invoice number, and "new" resets
						// the status.
						node.InnerText = act;
					}
				}
			}
		}
	}
}
