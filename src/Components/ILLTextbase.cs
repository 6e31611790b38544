/*
 * Binds a GenieTextbase to the interlibrary loan textbase named in the ILLTextbaseName app setting
 * and holds the names callers use for its fields, plus two values read from GenieAppConfig. Only
 * four fields get a mapped name through GenieFieldMaps; the rest are exposed as application field
 * names.
 */
using System;
using System.Configuration;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	public class ILLTextbase : GenieTextbase
	{
		/// <summary>
		/// Declared before the mapped names, so static initialization reads it first and AltName
		/// receives the configured textbase name.
		/// </summary>
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("ILLTextbaseName");

		/// <summary>
		/// Every instance works on the textbase named by the static setting.
		/// </summary>
		public ILLTextbase() : base(TextbaseName) {}

		public static readonly String UserILLBorrID = GenieFieldMaps.Instance.AltName(TextbaseName, "ILLBorrID");
		public static readonly String UserILLRequestDate = GenieFieldMaps.Instance.AltName(TextbaseName, "ILLRequestDate");
		public static readonly String UserILLNeedBefore = GenieFieldMaps.Instance.AltName(TextbaseName, "ILLNeedBefore");
		public static readonly String UserILLILnID = GenieFieldMaps.Instance.AltName(TextbaseName, "ILLILnID");

		/// <summary>
		/// Application field names, as opposed to the User names above, which are the names after
		/// mapping for this textbase.
		/// </summary>
		public const string ILLID = "ILLID";
		public const string ILLBorrID = "ILLBorrID";
		public const string ILLArticleTitle = "ILLArticleTitle";
		public const string ILLAuthor = "ILLAuthor";
		public const string ILLImprint = "ILLImprint";
		public const string ILLEdition = "ILLEdition";
		public const string ILLCallNo = "ILLCallNo";
		public const string ILLDate = "ILLDate";
		public const string ILLVolume = "ILLVolume";
		public const string ILLNo = "ILLNo";
		public const string ILLPages = "ILLPages";
		public const string ILLVerified = "ILLVerified";
		public const string ILLCopyright = "ILLCopyright";
		public const string ILLMaxCost = "ILLMaxCost";
		public const string ILLRequestDate = "ILLRequestDate";
		public const string ILLDueDate = "ILLDueDate";
		public const string ILLNeedBefore = "ILLNeedBefore";
		public const string ILLNewDueDate = "ILLNewDueDate";
		public const string ILLRenewalRequest = "ILLRenewalRequest";
		public const string ILLILnID = "ILLILnID";
		public const string ILLStatus = "ILLStatus";
		public const string ILLBillTo = "ILLBillTo";
		public const string ILLShipVia = "ILLShipVia";
		public const string ILLBorrowingNotes = "ILLBorrowingNotes";
		public const string ILLCharges = "ILLCharges";
		public const string ILLLenderInsured = "ILLLenderInsured";
		public const string ILLDateShipped = "ILLDateShipped";
		public const string ILLRestrictions = "ILLRestrictions";
		public const string ILLLenderNotes = "ILLLenderNotes";
		public const string ILLReturnedVia = "ILLReturnedVia";
		public const string ILLReturnedDate = "ILLReturnedDate";
		public const string ILLBorrowerInsured = "ILLBorrowerInsured";
		public const string ILLOclcControlNo = "ILLOclcControlNo";
		public const string ILLWorkFormNumber = "LLWorkFormNumber";

		/// <summary>
		/// Both values are read once, when the type is first initialized, and stay fixed for the
		/// life of the type.
		/// </summary>
		public static readonly string DateFormat = GenieAppConfig.Instance.GetDateFormat();
		public static readonly int DaysUntilILLNeedBefore = GenieAppConfig.Instance.GetILLNeedBefore();

	}
}
