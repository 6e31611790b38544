/*
 * Cancels a borrower's active reserves in the reserve textbase by sending XML batch-modify
 * requests through Utils.XmlWppRequest instead of loading and saving records. CancelReserves first
 * stamps today's date into the cancellation-date field of every matching reserve and reads how
 * many records succeeded. Only after that does it reuse the same request to set the status field
 * to canceled. The configured textbase name is read first, and the User* field names are then
 * mapped from the constants through GenieFieldMaps.
 */
using System;
using System.Configuration;
using System.Runtime;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using Evdanix.Genie;
using Evdanix.Genie.Utilities;
using System.Xml;
using System.Xml.XPath;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Summary description for Reserves.
	/// </summary>
	public class ReserveTextbase : GenieTextbase
	{
		public ReserveTextbase() : base(TextbaseName)
		{
		}

		// Name of the Reserve textbase
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("ReservesTextbaseName");

		// User-defined Fieldspec tags
		public static readonly string UserResBorrID          = GenieFieldMaps.Instance.AltName(TextbaseName, ResBorrID);
		public static readonly string UserResCatID           = GenieFieldMaps.Instance.AltName(TextbaseName, ResCatID);
		public static readonly string UserResItemBC          = GenieFieldMaps.Instance.AltName(TextbaseName, ResItemBC);
		public static readonly string UserResLocation        = GenieFieldMaps.Instance.AltName(TextbaseName, ResLocation);
		public static readonly string UserResType            = GenieFieldMaps.Instance.AltName(TextbaseName, ResType);
		public static readonly string UserResDateRequested   = GenieFieldMaps.Instance.AltName(TextbaseName, ResDateRequested);
		public static readonly string UserResDateCanceled    = GenieFieldMaps.Instance.AltName(TextbaseName, ResDateCanceled);
		public static readonly string UserResStatus          = GenieFieldMaps.Instance.AltName(TextbaseName, ResStatus);


		public const string ResID              = "ResID";
		public const string ResBorrID          = "ResBorrID";
		public const string ResCatID           = "ResCatID";
		public const string ResItemBC          = "ResItemBC";
		public const string ResLocation        = "ResLocation";
		public const string ResType            = "ResType";
		public const string ResDateRequested   = "ResDateRequested";
		public const string ResDateLoaned      = "ResDateLoaned";
		public const string ResDateCanceled    = "ResDateCanceled";
		public const string ResStatus          = "ResStatus";
		public const string ResNotes           = "ResNotes";


		/// <summary>
		/// Returns the count reported for the first request, or 0 when the ID holds a quote, the
		/// request fails or no count comes back; a null ID passes the quote check and is
		/// concatenated as an empty string.
		/// </summary>
		public int CancelReserves(string sBorrID)
		{
			int nCancelled = 0;

			// the borrower ID is quoted in the query, so it cannot itself contain a quote
			if (sBorrID != null && sBorrID.IndexOf('\'') >= 0)
				return nCancelled;

			string expr  = "find '" + UserResBorrID + "' = '" + sBorrID + "' and '" + UserResStatus + "' = active";
			StringBuilder xmlbmq = new StringBuilder();			
			xmlbmq.Append("<?xml version=\"1.0\" ?>");
			xmlbmq.Append("<Query SOAPFormat='Y' xmlns=\"http://www.evdanix.com/webpublisher/query\">");
			xmlbmq.Append("<AC batchModAction='substEntry' batchModEntry='all'>BATCH_MODIFY</AC>");
			xmlbmq.Append("<TN>" + TextbaseName + "</TN>");
			// SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, so the
			// query stays valid inside the QY element; the other values are inserted as they are.
			xmlbmq.Append("<QY>" + SecurityElement.Escape(expr) + "</QY>");
			xmlbmq.Append("<FN>" + UserResDateCanceled + "</FN>");
			xmlbmq.Append("<EN>" + GenieAppConfig.Instance.GetToday() + "</EN>");
			xmlbmq.Append("</Query>");

			XmlDocument xmlDoc = null;
			try
			{
				xmlDoc = Utils.XmlWppRequest(xmlbmq.ToString());

				//check return values
				XmlNode node;
				node =xmlDoc.SelectSingleNode("inmRP:Results/inmRP:RecordsProcessed", nsmgr);
				if (node!=null)
				{
					// A missing succeeded attribute or non-numeric text raises an exception, which
					// the catch logs, leaving the count at 0 so no status change follows.
					string nc =node.Attributes["succeeded"].Value.ToString();
					if ((nc!=null)&&(nc!=""))
					{
						nCancelled = int.Parse(nc);
					}
				}
			}catch (Exception e)
			{
				Utils.LogErrors(e);
			}

			// The date is set before the status because both requests share the status = active
			// query; changing the status first would leave no records for the date pass to match.
			if (nCancelled > 0)
			{
				// Replacing the opening tags points the same request at the status field with the
				// value canceled, while the query and action stay the same.
				xmlbmq.Replace("<FN>" + UserResDateCanceled, "<FN>" + UserResStatus);
				xmlbmq.Replace("<EN>" + GenieAppConfig.Instance.GetToday(), "<EN>canceled");
				// The result of this second request is not read, and an exception from it is not
				// caught in this method.
				Utils.XmlWppRequest(xmlbmq.ToString());
			}
			return nCancelled;

		}
	}
}
