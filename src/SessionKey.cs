/*
 * Defines eleven public string constants whose values repeat their own names, giving callers one
 * shared spelling for each key; the class holds no state and its empty constructor does nothing.
 */
namespace Evdanix.Genie
{
	/// <summary>
	/// Summary description for SessionKey.
	/// </summary>
	public class SessionKey
	{
        /// <summary>
        /// Changing a value changes the key text that every caller using the constant reads and
        /// writes.
        /// </summary>
        public const string CheckinOrSkip     = "CheckinOrSkip";
        public const string RenewLoans        = "RenewLoans"; 
        public const string RenewOrders       = "RenewOrders";
        public const string EmailOverdues     = "EmailOverdues";
        public const string PrintOverdues     = "PrintOverdues";
        public const string EmailClaim        = "EmailClaim";
        public const string EmailRoute        = "EmailRoute";
        public const string AddButton         = "AddButton"; 
        public const string RemoveButton      = "RemoveButton";
        public const string BatchModify       = "BatchModify";
        public const string BatchDelete       = "BatchDelete"; 
        
		public SessionKey()
		{
		}
	}
}
