namespace Evdanix.Genie
{
    /// <summary>
    /// Defines the unique ID for each developer defined operation
    /// </summary>
    public class ActionID
    {
        /// <summary>
        /// Each value equals its constant's name, so a command string compares directly against
        /// these constants. The private constructor keeps the class a holder of constants only.
        /// </summary>
        public const string PrevRecords = "PrevRecords";
        public const string NextRecords = "NextRecords";
        ///====================================================
        // AutoPILOT NewEdition   =============================
        public const string CheckInSerials = "CheckInSerials";
        public const string SkipMissingIssues = "SkipMissingIssues";
        public const string RenewItems = "RenewItems";
        public const string RenewOrders = "RenewOrders";
        // end AutoPILOT NewEdition ===========================
        ///====================================================
        // AutoPILOT Circulation   ============================
        public const string SelectAll = "SelectAll";            // * Added for Admin
        /// <summary>
        /// Selection and cart actions appear in pairs, each with an opposite that undoes it.
        /// </summary>
        public const string ClearAll = "ClearAll";              // * Added for Admin
        public const string SelectAllReport = "SelectAllReport";   // * Added for Admin
        public const string ClearAllReport = "ClearAllReport";   // * Added for Admin
        public const string AddAllToCart = "AddAllToCart";      // * Added (and altered the original) for Users
        public const string RemoveAllFromCart = "RemoveAllFromCart"; // * Added (and altered the original) for Users
        public const string EmailOverdues = "EmailOverdues";
        public const string PrintOverdues = "PrintOverdues";
        public const string EmailClaim = "EmailClaim";
        public const string PrintClaim = "PrintClaim";
        public const string EmailRoute = "EmailRoute";
        public const string AddButton = "AddButton";
        public const string RemoveButton = "RemoveButton";
        public const string BatchModify = "BatchModify";
        public const string BatchDelete = "BatchDelete";
        //**** AutoPILOT Circulation  End *******************
        ///====================================================
        private ActionID() { }
    }
}
