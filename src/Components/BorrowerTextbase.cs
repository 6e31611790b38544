/*
 * Binds a GenieTextbase to the borrowers textbase and turns borrower names found in XML result
 * records into a name-to-value table. GatherBorrowersInfo first walks every record node to collect
 * distinct non-empty borrower names, then runs one textbase query per name and writes one DataRow
 * per name. Field names come in two forms: application names held in the constants, and the names
 * mapped for this textbase through GenieFieldMaps, which the queries use.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Xml;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	public class BorrowerTextbase : GenieTextbase
	{
		/// <summary>
		/// Static initializers run in textual order, so this setting is read before the User fields
		/// below pass it to AltName, and those fields keep the names resolved from this first
		/// value.
		/// </summary>
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("BorrowerTextbaseName");

		public BorrowerTextbase() : base(TextbaseName) {}

		public static readonly String UserBorrID = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrID");
		public static readonly String UserBorrName = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrName");
		public static readonly String UserBorrNumber = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrNumber");
		public static readonly String UserBorrTelephone = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrTelephone");
		public static readonly String UserBorrFax = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrFax");
		public static readonly String UserBorrEmail = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrEmail");
		public static readonly String UserBorrPrivileges = GenieFieldMaps.Instance.AltName(TextbaseName, "BorrPrivileges");

		
		public const string BorrID = "BorrID";
		public const string BorrName = "BorrName";
		public const string BorrNumber = "BorrNumber";
		public const string BorrDepartment = "BorrDepartment";
		public const string BorrTelephone = "BorrTelephone";
		public const string BorrFax = "BorrFax";
		public const string BorrEmail = "BorrEmail";
		public const string BorrMailStop = "BorrMailStop";
		public const string BorrAddress = "BorrAddress";
		public const string BorrCity = "BorrCity";
		public const string BorrState = "BorrState";
		public const string BorrPostalCode = "BorrPostalCode";
		public const string BorrCountry = "BorrCountry";
		public const string BorrPrivileges = "BorrPrivileges";
		public const string BorrNotes = "BorrNotes";

		/// <summary>
		/// Collects the distinct borrowers named in the given records, looks them up
		/// in the borrowers textbase and returns each borrower with its field value
		/// </summary>
		public DataTable GatherBorrowersInfo(XmlNodeList recordList, string strNamespace, string appSerField, string appBorrField)
		{

			// Hashtable to contain unique borrowers
			Hashtable htUniqueBorrowers = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

			DataTable dt = new DataTable();

			// The records come from the serial textbase, so the borrower field is looked up under
			// that textbase's mapping, while the returned field uses this textbase's mapping.
			string serBorrField = GenieFieldMaps.Instance.AltName(SerialTextbase.TextbaseName, appSerField);
			string borrBorrField = GenieFieldMaps.Instance.AltName(TextbaseName, appBorrField);

			dt.Columns.Add(BorrName, typeof (string));
			dt.Columns.Add("BorrValue", typeof (string));

			dt.PrimaryKey = new DataColumn[]{dt.Columns[BorrName]};

			// Merge the borrowers from all of the result set nodes

			foreach (XmlNode node in recordList)
			{
				NameTable nt = new NameTable(); 

				XmlNamespaceManager nm = new XmlNamespaceManager(nt); 

				nm.AddNamespace("inm", strNamespace);

				XmlNodeList borrowerNodes = node.SelectNodes("inm:" + serBorrField, nm);

				foreach (XmlNode borrowerNode in borrowerNodes)
				{
					if (borrowerNode != null)
					{
						// The case-insensitive Hashtable keeps the first spelling seen, so "Smith"
						// and "SMITH" give one row; empty elements are skipped.
						if ( borrowerNode.InnerText != String.Empty && htUniqueBorrowers[borrowerNode.InnerText] == null)
						{
							htUniqueBorrowers.Add(borrowerNode.InnerText, "");
						}
					}
				}
			}

			// Search the borrowers textbase for the Borrowers in the list

			foreach (object borrObj in htUniqueBorrowers.Keys)
			{
				string borrower = borrObj.ToString();


				String[] fields = new String[]{UserBorrName, borrBorrField};

				// Quotes become spaces and outer blanks are dropped, so " O'Neil " is searched as
				// 'O Neil', while the row still stores the name as collected.
				String findExpression = 
					"find '" + UserBorrName + "' = '" + borrower.Trim().Replace("'", " ") + "'";

				XmlElement qr = QueryX(findExpression, fields, null);

				string borrID = GetEntriesStringX(appBorrField, qr, ";");

				DataRow dr = dt.NewRow();
				dr[BorrName] = borrower;
				dr["BorrValue"] = borrID;
                dt.Rows.Add(dr);
            }


			// Rows follow Hashtable order, not input order; an empty record list gives an empty
			// two-column table.
			return dt;

		}
	}
}
