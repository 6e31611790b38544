/*
 * Binds a GenieTextbase to the items textbase and adds one lookup, ReturnBarcodes, that turns a
 * list of item IDs into a table from barcode to item ID with a single query. The IDs are cleaned
 * and joined into one find expression, the result records are read through the base class's
 * namespace manager, and failures inside the query step are logged rather than thrown, leaving a
 * partial or empty Hashtable.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Xml;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	public class ItemTextbase : GenieTextbase
	{
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("ItemsTextbaseName");

		public ItemTextbase() : base(TextbaseName) {}
	
		public static readonly string UserItemCatID = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemCatID");
		public static readonly string UserItemOrdID = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemOrdID");
		public static readonly string UserItemBarCode = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemBarCode");
		public static readonly string UserItemCopyInfo = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemCopyInfo");
		public static readonly string UserItemCallNumber = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemCallNumber");
		public static readonly string UserItemLabelSuffix = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemLabelSuffix");
		public static readonly string UserItemLocation = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemLocation");
		public static readonly string UserItemSubLocation = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemSubLocation");
		public static readonly string UserItemVolume = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemVolume");
		public static readonly string UserItemIssue = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemIssue");
		public static readonly string UserItemDate = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemDate");
		public static readonly string UserItemToCID = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemToCID");
		public static readonly string UserItemNotes = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemNotes");
		public static readonly string UserItemLoanPolicy = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemLoanPolicy");
		public static readonly string UserItemDateCreated = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemDateCreated");
		public static readonly string UserItemDateModified = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemDateModified");
		public static readonly string UserItemShelf = GenieFieldMaps.Instance.AltName(TextbaseName, "ItemShelf");

		public const string ItemID = "ItemID";
		public const string ItemCatID = "ItemCatID";
		public const string ItemOrdID = "ItemOrdID";
		public const string ItemBarCode = "ItemBarCode";
		public const string ItemCopyInfo = "ItemCopyInfo";
		public const string ItemCallNumber = "ItemCallNumber";
		public const string ItemLabelSuffix = "ItemLabelSuffix";
		public const string ItemLocation = "ItemLocation";
		public const string ItemSubLocation = "ItemSubLocation";
		public const string ItemVolume = "ItemVolume";
		public const string ItemIssue = "ItemIssue";
		public const string ItemDate = "ItemDate";
		public const string ItemToCID = "ItemToCID";
		public const string ItemNotes = "ItemNotes";
		public const string ItemLoanPolicy = "ItemLoanPolicy";
		public const string ItemDateCreated = "ItemDateCreated";
		public const string ItemDateModified = "ItemDateModified";
		public const string ItemShelf = "ItemShelf";

		public Hashtable ReturnBarcodes( ArrayList arlIDs)
		{
			// ItemID is requested by its application name and the barcode by its mapped name,
			// matching the element names read back below.
			string[] fields = { ItemID, UserItemBarCode };

			// This cast sits outside the try block, so a non-string element in the list throws
			// InvalidCastException to the caller.
			string[] IDs = (string[])arlIDs.ToArray(typeof(string));
			for (int i = 0; i < IDs.Length; i++)
			{
				// Null IDs become empty strings and single quotes become spaces, so no ID can end
				// the quoted value inside the find expression.
				IDs[i] = (IDs[i] == null) ? "" : IDs[i].Replace("'", " ");
			}
			// With IDs 12 and 15 this gives 12' / '15, and the expression below becomes find
			// 'ItemID' = '12' / '15'; an empty list gives find 'ItemID' = ''.
			string strIDs = String.Join("' / '", IDs);	
			
			Hashtable htRetVal = new Hashtable();

			try
			{
				string findExpression = 
					String.Format("find '{0}' = '{1}'", ItemID, strIDs);

				XmlElement qr = QueryX(findExpression, fields, null);
			
				XmlNodeList records = qr.SelectNodes("inmr0:record", nsmgr);

				foreach (XmlNode record in records)
				{
					XmlNode IdNode = record.SelectSingleNode("inmr0:ItemID", nsmgr);
					XmlNode aBarCodeNode = record.SelectSingleNode("inmr0:" + UserItemBarCode, nsmgr);

					// Records without a barcode element, or with an empty one, are left out of the
					// result.
					if (aBarCodeNode != null && aBarCodeNode.InnerText != "")
					{
						// The barcode is the key, so a barcode shared by two records makes Add
						// throw; the catch below then ends the loop with the entries added so far.
						htRetVal.Add(aBarCodeNode.InnerText, IdNode.InnerText);
					}
				}
			}
			catch (Exception e)
			{
				// Logged only: the method returns whatever was collected before the exception.
				Utils.LogErrors(e);
			}

			return htRetVal;
		}

	}
}
