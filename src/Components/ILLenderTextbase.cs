/*
 * Binds a GenieTextbase to the lender textbase named by the ILLenderTextbaseName app setting, with
 * the mapped name of ILnName and the application names ILnID and ILnName.
 */
using System;
using System.Configuration;

using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Components
{
	public class ILLenderTextbase : GenieTextbase
	{
		public static string TextbaseName = ConfigurationManager.AppSettings.Get("ILLenderTextbaseName");

		public ILLenderTextbase() : base(TextbaseName) {}

		public static readonly String UserILnName = GenieFieldMaps.Instance.AltName(TextbaseName, "ILnName");
	
		public const string ILnID = "ILnID";
		public const string ILnName = "ILnName";
	}
}
