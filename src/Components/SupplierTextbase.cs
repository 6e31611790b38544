using System.Configuration;
using System.Web;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Used by Serials Module
	/// </summary>
	public class SupplierTextbase : GenieTextbase
	{
		#region Member Variables

        /// <summary>
        /// Must stay above the User* fields, which read it during static initialization in textual
        /// order.
        /// </summary>
        public static string TextbaseName = ConfigurationManager.AppSettings.Get("SupplierTextbaseName");

		public static readonly string UserSuppName = GenieFieldMaps.Instance.AltName(TextbaseName, SuppName);
		public static readonly string UserSuppEmail = GenieFieldMaps.Instance.AltName(TextbaseName, SuppEmail);

		#endregion Member Variables

		#region ByLaw operations

		#region Constants

		/// <summary>
		/// These are the canonical names, and the User* fields above hold their per-textbase names
		/// from GenieFieldMaps.
		/// </summary>
		public const string SuppID = "SuppID";
		public const string SuppName = "SuppName";
		public const string SuppContact = "SuppContact";
		public const string SuppAddress = "SuppAddress";
		public const string SuppCity = "SuppCity";
		public const string SuppState = "SuppState";
		public const string SuppPostalCode = "SuppPostalCode";
		public const string SuppCountry = "SuppCountry";
		public const string SuppTelephone = "SuppTelephone";
		public const string SuppFax = "SuppFax";
		public const string SuppEmail = "SuppEmail";
		public const string SuppWebSite = "SuppWebSite";
		public const string SuppAccountNumber = "SuppAccountNumber";
		public const string SuppNotes = "SuppNotes";

		#endregion

		#endregion

		/// <summary>
		/// Construct a new Supplier Textbase and call base constructor
		/// </summary>
		public SupplierTextbase()
            : base(TextbaseName)
		{
		}

		#region Supplier Lookup Functions

		/// <summary>
		/// Retrieve the Supplier's name given its ID
		/// </summary>
		/// <param name="suppID">Supplier ID</param>
		/// <returns>Supplier's name</returns>
		public string GetSupplierName(string suppID) 
		{
			// The base was constructed with TextbaseName, so this lookup runs against the supplier
			// textbase.
			return GetNameByID(suppID);
		}

		/// <summary>
		/// Retrieve the Supplier's ID given its name.
		/// For batch hotkey processing.
		/// </summary>
		/// <param name="suppName">Supplier's name</param>
		/// <returns>Supplier ID</returns>
		public string GetSupplierID(string suppName) 
		{
			return GetIDByName(suppName);
		}

		#endregion Supplier Lookup Functions
	}
}
