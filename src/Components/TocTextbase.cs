/*
 * Binds a GenieTextbase to the textbase named by the "ToCTextbaseName" app setting, and maps each
 * field constant to the alternate name GenieFieldMaps holds for that textbase.
 */
using System.Configuration;
using Evdanix.Genie.Utilities;
using System.Web;

namespace Evdanix.Genie.Components
{
	/// <summary>
	/// Used by Serials Module
	/// </summary>
	public class TocTextbase : GenieTextbase
	{
		#region Member Variables

        /// <summary>
        /// Not readonly, so reassigning it changes which textbase later instances open, but not the
        /// User names already computed.
        /// </summary>
        public static string TextbaseName = ConfigurationManager.AppSettings.Get("ToCTextbaseName");

		/// <summary>
		/// Static initializers run in declaration order, so these must stay below TextbaseName or
		/// AltName would receive null.
		/// </summary>
		public static readonly string UserToCID = GenieFieldMaps.Instance.AltName(TextbaseName, ToCID);
		public static readonly string UserToCFileName = GenieFieldMaps.Instance.AltName(TextbaseName, ToCFileName);
		public static readonly string UserToCFullText = GenieFieldMaps.Instance.AltName(TextbaseName, ToCFullText);


		#endregion Member Variables

		#region Text Operations

		#region Constants

		public const string ToCID = "ToCID";
		public const string ToCFileName = "ToCFileName";
		public const string ToCFullText = "ToCFullText";

		#endregion

		#endregion

		/// <summary>
		/// Construct a new Toc Textbase and call base constructor
		/// </summary>
		public TocTextbase()
            : base(TextbaseName)
		{
		}
	}
}
