using System;
using System.Collections;
using System.Configuration;
using System.Xml;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Wraps the catalog textbase named by the CatalogTextbaseName app setting.
	/// </summary>
	public class CatalogTextbase : GenieTextbase
	{
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("CatalogTextbaseName");

		public CatalogTextbase() : base(TextbaseName) {}

		public static readonly String UserCatTitle = GenieFieldMaps.Instance.AltName(TextbaseName, "CatTitle");
		public static readonly String UserCatSubtitle = GenieFieldMaps.Instance.AltName(TextbaseName, "CatSubtitle");
		public static readonly String UserCatAuthor = GenieFieldMaps.Instance.AltName(TextbaseName, "CatAuthor");
		public static readonly String UserCatPublisher = GenieFieldMaps.Instance.AltName(TextbaseName, "CatPublisher");
		public static readonly String UserCatISBN = GenieFieldMaps.Instance.AltName(TextbaseName, "CatISBN");
		public static readonly String UserCatISSN = GenieFieldMaps.Instance.AltName(TextbaseName, "CatISSN");
		public static readonly String UserCatSerFrequency = GenieFieldMaps.Instance.AltName(TextbaseName, "CatSerFrequency");	
		public static readonly String UserCatSerIssuesPerVol = GenieFieldMaps.Instance.AltName(TextbaseName, "CatSerIssuesPerVol");
		public static readonly String UserCatLocation = GenieFieldMaps.Instance.AltName(TextbaseName, "CatLocation");	
		public static readonly String UserCatFileName = GenieFieldMaps.Instance.AltName(TextbaseName, "CatFileName");
		public static readonly String UserCatImage = GenieFieldMaps.Instance.AltName(TextbaseName, "CatImage");

		public const string CatID = "CatID";
		public const string CatCallNumber = "CatCallNumber";
		public const string CatTitle = "CatTitle";
		public const string CatSubtitle = "CatSubtitle";
		public const string CatAuthor = "CatAuthor";
		public const string CatCorporateAuthor = "CatCorporateAuthor";
		public const string CatResponsibility = "CatResponsibility";
		public const string CatEdition = "CatEdition";
		public const string CatSource = "CatSource";
		public const string CatPlace = "CatPlace";
		public const string CatPublisher = "CatPublisher";
		public const string CatDatePublished = "CatDatePublished";
		public const string CatPhysDesc = "CatPhysDesc";
		public const string CatRecordType = "CatRecordType";
		public const string CatSeries = "CatSeries";
		public const string CatSubjects = "CatSubjects";
		public const string CatAbstract = "CatAbstract";
		public const string CatNotes = "CatNotes";
		public const string CatISBN = "CatISBN";
		public const string CatISSN = "CatISSN";
		public const string CatSerFrequency = "CatSerFrequency";
		public const string CatSerHoldings = "CatSerHoldings";
		public const string CatSerRetention = "CatSerRetention";
		public const string CatSerIssuesPerVol = "CatSerIssuesPerVol";
		public const string CatURL = "CatURL";
		public const string CatLocation = "CatLocation";
		public const string CatAlternateTitle = "CatAlternateTitle";
		public const string CatLanguage = "CatLanguage";
		public const string CatEditor = "CatEditor";
		public const string CatStatus = "CatStatus";
		public const string CatUrlNotes = "CatUrlNotes";
		public const string CatFileName = "CatFileName";
		public const string CatImage = "CatImage";
		public const string CatDateCataloged = "CatDateCataloged";
		public const string CatDateApproved = "CatDateApproved";

		/// <summary>
		/// Returns the value of the designated data field in the current catalog record
		/// </summary>
		/// <param name="catID"></param>
		/// <param name="appName"></param>
		/// <param name="userName"></param>
		/// <returns></returns>
		public string FindFieldValue(string catID, string appName, string userName)
		{

			string[] fields = {userName};

			// A null ID becomes an empty search term, and quotes become spaces so the find
			// expression stays well formed.
			string catValue = (catID == null) ? "" : catID.Trim().Replace("'", " ");

			XmlElement node = QueryX("find CatID = '" + catValue + "'", fields, null);

			string val = GetEntriesX(appName, node);

			return val;
		}

		/// <summary>
		/// Merges new locations into a catalog record and returns an error text, or "" on success
		/// or when there is nothing to add; htNewEntries must be keyed by lower-case location so
		/// its keys match the existing ones.
		/// </summary>
		public string AddLocations(
			string sCatID,
			Hashtable htNewEntries, ref string newLocations)
		{
			if (htNewEntries.Count == 0)
			{
				return "";
			}
			// The current field is read before any record is created, so existing entries are kept
			// in the rewrite.
			string sLocations = FindFieldValue(sCatID, CatLocation, UserCatLocation); 

			//-- Split the Catalog Location Field
			
			string [] aryLocations = sLocations.Split(EditViewSeparator[0]);
			
			string sLocationsPlus = "";
			
			bool addedEntry = false;

			string sPrimaryKey = null;

			//-- Create hashtable of current locations

			Hashtable htFullLocations = new Hashtable();
			
			//-- Populate hashtable of current locations

			for (int n = 0; n <= aryLocations.GetUpperBound(0); n++)
			{
				string sLoc = aryLocations[n].Trim();				
				if (sLoc != "")
				{
					//-- Remove primary flag if it exists

					if (sLoc.StartsWith("*"))
					{
						// The leading "*" marks the primary location; it is stripped so "*Main"
						// and "Main" count as one entry.
						sLoc = sLoc.Remove(0, "*".Length);

						if (sPrimaryKey == null)
						{
							sPrimaryKey = sLoc.ToLower();
						}
					}
				
					//-- Add if it doesn't yet exist
				
					if (!htFullLocations.Contains(sLoc.ToLower()))
					{
						// Keys are lower case, so matching is case-insensitive, while the stored
						// value keeps the first spelling seen.
						htFullLocations.Add(sLoc.ToLower(), sLoc);
					}
				}
			}
			
			//-- Loop through each of the Location Entries to see if they already exist

			foreach (string key in htNewEntries.Keys)
			{
				if (!htFullLocations.Contains(key))
				{
					// The record is written only when a new key appears; otherwise newLocations
					// stays "".
					addedEntry = true;

					//-- Add a New entry if this location doesn't already exist

					htFullLocations.Add(key, htNewEntries[key].ToString());
				}
			}

			//-- If we need to update then walk the locations hashtable and update the field

            if (addedEntry)
			{			
				try
				{
					// The existing primary location is written first with its flag; otherwise the
					// rewrite follows Hashtable order, so which location gets the primary flag is not fixed.
					CreateRecord(sCatID);
				
					int n = 0;

					if (sPrimaryKey != null)
					{
						sLocationsPlus = "*" + htFullLocations[sPrimaryKey].ToString();
						n++;
					}
					
					//-- Update the actual DataField

					foreach (string data in htFullLocations.Values)
					{
						if (sPrimaryKey != null && data.ToLower() == sPrimaryKey)
						{
							continue;
						}

						// Entries are joined by the separator; with entries A, B, C the field
						// becomes "*A" + sep + "B" + sep + "C", while a single entry stays "A".
						if (n != 0) 
						{
							sLocationsPlus += EditViewSeparator;
						}

						sLocationsPlus += data;
						n++;
					}

					if (n > 1 && sPrimaryKey == null) //-- Add a Primary Location Flag
					{
						sLocationsPlus = "*" + sLocationsPlus;
					}

					PutEntriesX(CatLocation, sLocationsPlus);

					Update();

					// Errors from Update come back as text, not as an exception, and newLocations
					// is left unset.
					string ers = GetErrors("");						
					
					if (ers != "")
					{
						return ers;
					}
				}
				catch (Exception e)
				{
					Utils.LogErrors(e);
					
					return ResUtil.GetString("ErrorText_CatLocationUpdate") + " " + e.Message;
				}
			}
			
			//-- Pass back the location field as written
			
			newLocations = sLocationsPlus;

			//-- There are no errors so return empty string

			return "";
		}//end AddLocations
	}//end class
}
