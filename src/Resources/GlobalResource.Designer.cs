namespace Resources {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "9.0.0.0")]
    internal class GlobalResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GlobalResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resources.GlobalResource", global::System.Reflection.Assembly.Load("App_GlobalResources"));
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AltText_ToC {
            get {
                return ResourceManager.GetString("AltText_ToC", resourceCulture);
            }
        }
        
        internal static string BodyText_EmailRouting {
            get {
                return ResourceManager.GetString("BodyText_EmailRouting", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_AddNew {
            get {
                return ResourceManager.GetString("BreadCrumb_AddNew", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_ArrivalPattern {
            get {
                return ResourceManager.GetString("BreadCrumb_ArrivalPattern", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Duplicate {
            get {
                return ResourceManager.GetString("BreadCrumb_Duplicate", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Edit {
            get {
                return ResourceManager.GetString("BreadCrumb_Edit", resourceCulture);
            }
        }
        
        internal static string Breadcrumb_EditSerial {
            get {
                return ResourceManager.GetString("Breadcrumb_EditSerial", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_FullDisplay {
            get {
                return ResourceManager.GetString("BreadCrumb_FullDisplay", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_OrderSearch {
            get {
                return ResourceManager.GetString("BreadCrumb_OrderSearch", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Record {
            get {
                return ResourceManager.GetString("BreadCrumb_Record", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Search {
            get {
                return ResourceManager.GetString("BreadCrumb_Search", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_SearchResults {
            get {
                return ResourceManager.GetString("BreadCrumb_SearchResults", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Setup {
            get {
                return ResourceManager.GetString("BreadCrumb_Setup", resourceCulture);
            }
        }
        
        internal static string BreadCrumb_Statistics {
            get {
                return ResourceManager.GetString("BreadCrumb_Statistics", resourceCulture);
            }
        }
        
        internal static string BtnText_Save {
            get {
                return ResourceManager.GetString("BtnText_Save", resourceCulture);
            }
        }
        
        internal static string ButtonText_Add {
            get {
                return ResourceManager.GetString("ButtonText_Add", resourceCulture);
            }
        }
        
        internal static string ButtonText_AddField {
            get {
                return ResourceManager.GetString("ButtonText_AddField", resourceCulture);
            }
        }
        
        internal static string ButtonText_AllEntries {
            get {
                return ResourceManager.GetString("ButtonText_AllEntries", resourceCulture);
            }
        }
        
        internal static string ButtonText_AppendEntry {
            get {
                return ResourceManager.GetString("ButtonText_AppendEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_BackToCart {
            get {
                return ResourceManager.GetString("ButtonText_BackToCart", resourceCulture);
            }
        }
        
        internal static string ButtonText_BackToStatistics {
            get {
                return ResourceManager.GetString("ButtonText_BackToStatistics", resourceCulture);
            }
        }
        
        internal static string ButtonText_Browse {
            get {
                return ResourceManager.GetString("ButtonText_Browse", resourceCulture);
            }
        }
        
        internal static string ButtonText_CartEmpty {
            get {
                return ResourceManager.GetString("ButtonText_CartEmpty", resourceCulture);
            }
        }
        
        internal static string ButtonText_CartGo {
            get {
                return ResourceManager.GetString("ButtonText_CartGo", resourceCulture);
            }
        }
        
        internal static string ButtonText_CheckIn {
            get {
                return ResourceManager.GetString("ButtonText_CheckIn", resourceCulture);
            }
        }
        
        internal static string ButtonText_Clear {
            get {
                return ResourceManager.GetString("ButtonText_Clear", resourceCulture);
            }
        }
        
        internal static string ButtonText_ClearAll {
            get {
                return ResourceManager.GetString("ButtonText_ClearAll", resourceCulture);
            }
        }
        
        internal static string ButtonText_Close {
            get {
                return ResourceManager.GetString("ButtonText_Close", resourceCulture);
            }
        }
        
        internal static string ButtonText_Delete {
            get {
                return ResourceManager.GetString("ButtonText_Delete", resourceCulture);
            }
        }
        
        internal static string ButtonText_DeleteEntry {
            get {
                return ResourceManager.GetString("ButtonText_DeleteEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_Edit {
            get {
                return ResourceManager.GetString("ButtonText_Edit", resourceCulture);
            }
        }
        
        internal static string ButtonText_Email {
            get {
                return ResourceManager.GetString("ButtonText_Email", resourceCulture);
            }
        }
        
        internal static string ButtonText_FileUpload {
            get {
                return ResourceManager.GetString("ButtonText_FileUpload", resourceCulture);
            }
        }
        
        internal static string ButtonText_FirstEntry {
            get {
                return ResourceManager.GetString("ButtonText_FirstEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_Hide {
            get {
                return ResourceManager.GetString("ButtonText_Hide", resourceCulture);
            }
        }
        
        internal static string ButtonText_InsertEntry {
            get {
                return ResourceManager.GetString("ButtonText_InsertEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_LastEntry {
            get {
                return ResourceManager.GetString("ButtonText_LastEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_Login {
            get {
                return ResourceManager.GetString("ButtonText_Login", resourceCulture);
            }
        }
        
        internal static string ButtonText_MarkAsRouted {
            get {
                return ResourceManager.GetString("ButtonText_MarkAsRouted", resourceCulture);
            }
        }
        
        internal static string ButtonText_MatchCase {
            get {
                return ResourceManager.GetString("ButtonText_MatchCase", resourceCulture);
            }
        }
        
        internal static string ButtonText_MatchingEntry {
            get {
                return ResourceManager.GetString("ButtonText_MatchingEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_MatchWord {
            get {
                return ResourceManager.GetString("ButtonText_MatchWord", resourceCulture);
            }
        }
        
        internal static string ButtonText_ModifyRecords {
            get {
                return ResourceManager.GetString("ButtonText_ModifyRecords", resourceCulture);
            }
        }
        
        internal static string ButtonText_Print {
            get {
                return ResourceManager.GetString("ButtonText_Print", resourceCulture);
            }
        }
        
        internal static string ButtonText_Reset {
            get {
                return ResourceManager.GetString("ButtonText_Reset", resourceCulture);
            }
        }
        
        internal static string ButtonText_Select {
            get {
                return ResourceManager.GetString("ButtonText_Select", resourceCulture);
            }
        }
        
        internal static string ButtonText_SelectAll {
            get {
                return ResourceManager.GetString("ButtonText_SelectAll", resourceCulture);
            }
        }
        
        internal static string ButtonText_Send {
            get {
                return ResourceManager.GetString("ButtonText_Send", resourceCulture);
            }
        }
        
        internal static string ButtonText_Show {
            get {
                return ResourceManager.GetString("ButtonText_Show", resourceCulture);
            }
        }
        
        internal static string ButtonText_SkipMissing {
            get {
                return ResourceManager.GetString("ButtonText_SkipMissing", resourceCulture);
            }
        }
        
        internal static string ButtonText_Submit {
            get {
                return ResourceManager.GetString("ButtonText_Submit", resourceCulture);
            }
        }
        
        internal static string ButtonText_SubmitQuery {
            get {
                return ResourceManager.GetString("ButtonText_SubmitQuery", resourceCulture);
            }
        }
        
        internal static string ButtonText_SubstEntry {
            get {
                return ResourceManager.GetString("ButtonText_SubstEntry", resourceCulture);
            }
        }
        
        internal static string ButtonText_SubstText {
            get {
                return ResourceManager.GetString("ButtonText_SubstText", resourceCulture);
            }
        }
        
        internal static string ButtonText_View {
            get {
                return ResourceManager.GetString("ButtonText_View", resourceCulture);
            }
        }
        
        internal static string ConfigError_EmailInfoMissing {
            get {
                return ResourceManager.GetString("ConfigError_EmailInfoMissing", resourceCulture);
            }
        }
        
        internal static string ConfigError_ESNotFound {
            get {
                return ResourceManager.GetString("ConfigError_ESNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_FieldNotFound {
            get {
                return ResourceManager.GetString("ConfigError_FieldNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_FileNotFound {
            get {
                return ResourceManager.GetString("ConfigError_FileNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_GFM {
            get {
                return ResourceManager.GetString("ConfigError_GFM", resourceCulture);
            }
        }
        
        internal static string ConfigError_LabelNotFound {
            get {
                return ResourceManager.GetString("ConfigError_LabelNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_QSNotFound {
            get {
                return ResourceManager.GetString("ConfigError_QSNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_RepNotFound {
            get {
                return ResourceManager.GetString("ConfigError_RepNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_RepNotFoundExtra {
            get {
                return ResourceManager.GetString("ConfigError_RepNotFoundExtra", resourceCulture);
            }
        }
        
        internal static string ConfigError_ReportLoanAvg {
            get {
                return ResourceManager.GetString("ConfigError_ReportLoanAvg", resourceCulture);
            }
        }
        
        internal static string ConfigError_ReportPercent {
            get {
                return ResourceManager.GetString("ConfigError_ReportPercent", resourceCulture);
            }
        }
        
        internal static string ConfigError_RFNNotFound {
            get {
                return ResourceManager.GetString("ConfigError_RFNNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_RFONotFound {
            get {
                return ResourceManager.GetString("ConfigError_RFONotFound", resourceCulture);
            }
        }
        
        internal static string ConfigError_UploadFolderMissing {
            get {
                return ResourceManager.GetString("ConfigError_UploadFolderMissing", resourceCulture);
            }
        }
        
        internal static string ConfigError_XML {
            get {
                return ResourceManager.GetString("ConfigError_XML", resourceCulture);
            }
        }
        
        internal static string ConfirmMsg_DeleteRecord {
            get {
                return ResourceManager.GetString("ConfirmMsg_DeleteRecord", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchEQ {
            get {
                return ResourceManager.GetString("Droplist_DateSearchEQ", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchGE {
            get {
                return ResourceManager.GetString("Droplist_DateSearchGE", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchGT {
            get {
                return ResourceManager.GetString("Droplist_DateSearchGT", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchLE {
            get {
                return ResourceManager.GetString("Droplist_DateSearchLE", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchLT {
            get {
                return ResourceManager.GetString("Droplist_DateSearchLT", resourceCulture);
            }
        }
        
        internal static string Droplist_DateSearchRange {
            get {
                return ResourceManager.GetString("Droplist_DateSearchRange", resourceCulture);
            }
        }
        
        internal static string ErrorText_AccessDenied {
            get {
                return ResourceManager.GetString("ErrorText_AccessDenied", resourceCulture);
            }
        }
        
        internal static string ErrorText_AuthRequired {
            get {
                return ResourceManager.GetString("ErrorText_AuthRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_BatchCheckin {
            get {
                return ResourceManager.GetString("ErrorText_BatchCheckin", resourceCulture);
            }
        }
        
        internal static string ErrorText_BatchSkip {
            get {
                return ResourceManager.GetString("ErrorText_BatchSkip", resourceCulture);
            }
        }
        
        internal static string ErrorText_BorrIDMissing {
            get {
                return ResourceManager.GetString("ErrorText_BorrIDMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_BorrowerDelete {
            get {
                return ResourceManager.GetString("ErrorText_BorrowerDelete", resourceCulture);
            }
        }
        
        internal static string ErrorText_BorrowerMultiple {
            get {
                return ResourceManager.GetString("ErrorText_BorrowerMultiple", resourceCulture);
            }
        }
        
        internal static string ErrorText_BorrowerNoMatch {
            get {
                return ResourceManager.GetString("ErrorText_BorrowerNoMatch", resourceCulture);
            }
        }
        
        internal static string ErrorText_BorrowerNone {
            get {
                return ResourceManager.GetString("ErrorText_BorrowerNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_BoxRequired {
            get {
                return ResourceManager.GetString("ErrorText_BoxRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartActionInvalid {
            get {
                return ResourceManager.GetString("ErrorText_CartActionInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartAdd {
            get {
                return ResourceManager.GetString("ErrorText_CartAdd", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartConfig {
            get {
                return ResourceManager.GetString("ErrorText_CartConfig", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartFieldInvalid {
            get {
                return ResourceManager.GetString("ErrorText_CartFieldInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartNoItems {
            get {
                return ResourceManager.GetString("ErrorText_CartNoItems", resourceCulture);
            }
        }
        
        internal static string ErrorText_CartRemove {
            get {
                return ResourceManager.GetString("ErrorText_CartRemove", resourceCulture);
            }
        }
        
        internal static string ErrorText_CatalogLoad {
            get {
                return ResourceManager.GetString("ErrorText_CatalogLoad", resourceCulture);
            }
        }
        
        internal static string ErrorText_CatalogNoItem {
            get {
                return ResourceManager.GetString("ErrorText_CatalogNoItem", resourceCulture);
            }
        }
        
        internal static string ErrorText_CatLocationUpdate {
            get {
                return ResourceManager.GetString("ErrorText_CatLocationUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_CatTitleNotFound {
            get {
                return ResourceManager.GetString("ErrorText_CatTitleNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_CfgEmailAddrReq {
            get {
                return ResourceManager.GetString("ErrorText_CfgEmailAddrReq", resourceCulture);
            }
        }
        
        internal static string ErrorText_CfgLibNameReq {
            get {
                return ResourceManager.GetString("ErrorText_CfgLibNameReq", resourceCulture);
            }
        }
        
        internal static string ErrorText_CfgMailServerReq {
            get {
                return ResourceManager.GetString("ErrorText_CfgMailServerReq", resourceCulture);
            }
        }
        
        internal static string ErrorText_CheckNoFields {
            get {
                return ResourceManager.GetString("ErrorText_CheckNoFields", resourceCulture);
            }
        }
        
        internal static string ErrorText_CheckNoOrdID {
            get {
                return ResourceManager.GetString("ErrorText_CheckNoOrdID", resourceCulture);
            }
        }
        
        internal static string ErrorText_CheckSave {
            get {
                return ResourceManager.GetString("ErrorText_CheckSave", resourceCulture);
            }
        }
        
        internal static string ErrorText_ClearRouteDates {
            get {
                return ResourceManager.GetString("ErrorText_ClearRouteDates", resourceCulture);
            }
        }
        
        internal static string ErrorText_ConfigFileUpload {
            get {
                return ResourceManager.GetString("ErrorText_ConfigFileUpload", resourceCulture);
            }
        }
        
        internal static string ErrorText_DateInvalid {
            get {
                return ResourceManager.GetString("ErrorText_DateInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_DurationInvalid {
            get {
                return ResourceManager.GetString("ErrorText_DurationInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrInvalidFor {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrInvalidFor", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrLibInvalid {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrLibInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrLibMissing {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrLibMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrMissing {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrRequired {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailAddrsRequired {
            get {
                return ResourceManager.GetString("ErrorText_EmailAddrsRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailLoadTemplate {
            get {
                return ResourceManager.GetString("ErrorText_EmailLoadTemplate", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailNoAddr {
            get {
                return ResourceManager.GetString("ErrorText_EmailNoAddr", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailNoBorrInfo {
            get {
                return ResourceManager.GetString("ErrorText_EmailNoBorrInfo", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailNoRouteList {
            get {
                return ResourceManager.GetString("ErrorText_EmailNoRouteList", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailNoServer {
            get {
                return ResourceManager.GetString("ErrorText_EmailNoServer", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailNoSupplierInfo {
            get {
                return ResourceManager.GetString("ErrorText_EmailNoSupplierInfo", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailSend {
            get {
                return ResourceManager.GetString("ErrorText_EmailSend", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailSendAddrInvalid {
            get {
                return ResourceManager.GetString("ErrorText_EmailSendAddrInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_EmailSendTo {
            get {
                return ResourceManager.GetString("ErrorText_EmailSendTo", resourceCulture);
            }
        }
        
        internal static string ErrorText_Error {
            get {
                return ResourceManager.GetString("ErrorText_Error", resourceCulture);
            }
        }
        
        internal static string ErrorText_FailGetField {
            get {
                return ResourceManager.GetString("ErrorText_FailGetField", resourceCulture);
            }
        }
        
        internal static string ErrorText_FieldGetID {
            get {
                return ResourceManager.GetString("ErrorText_FieldGetID", resourceCulture);
            }
        }
        
        internal static string ErrorText_FieldGetName {
            get {
                return ResourceManager.GetString("ErrorText_FieldGetName", resourceCulture);
            }
        }
        
        internal static string ErrorText_FieldNotFound {
            get {
                return ResourceManager.GetString("ErrorText_FieldNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_FieldRequired {
            get {
                return ResourceManager.GetString("ErrorText_FieldRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_FileInFolder {
            get {
                return ResourceManager.GetString("ErrorText_FileInFolder", resourceCulture);
            }
        }
        
        internal static string ErrorText_FileInOtherRecord {
            get {
                return ResourceManager.GetString("ErrorText_FileInOtherRecord", resourceCulture);
            }
        }
        
        internal static string ErrorText_FileNotExist {
            get {
                return ResourceManager.GetString("ErrorText_FileNotExist", resourceCulture);
            }
        }
        
        internal static string ErrorText_FileNotSelected {
            get {
                return ResourceManager.GetString("ErrorText_FileNotSelected", resourceCulture);
            }
        }
        
        internal static string ErrorText_FileUpload {
            get {
                return ResourceManager.GetString("ErrorText_FileUpload", resourceCulture);
            }
        }
        
        internal static string ErrorText_Finding {
            get {
                return ResourceManager.GetString("ErrorText_Finding", resourceCulture);
            }
        }
        
        internal static string ErrorText_FindReserves {
            get {
                return ResourceManager.GetString("ErrorText_FindReserves", resourceCulture);
            }
        }
        
        internal static string ErrorText_FrequencyInvalid {
            get {
                return ResourceManager.GetString("ErrorText_FrequencyInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_GroupAndRole {
            get {
                return ResourceManager.GetString("ErrorText_GroupAndRole", resourceCulture);
            }
        }
        
        internal static string ErrorText_GroupOrRoleRequired {
            get {
                return ResourceManager.GetString("ErrorText_GroupOrRoleRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_GroupWithUsers {
            get {
                return ResourceManager.GetString("ErrorText_GroupWithUsers", resourceCulture);
            }
        }
        
        internal static string ErrorText_InfoRequired {
            get {
                return ResourceManager.GetString("ErrorText_InfoRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_Invalid {
            get {
                return ResourceManager.GetString("ErrorText_Invalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_IssuesNone {
            get {
                return ResourceManager.GetString("ErrorText_IssuesNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_ItemNoID {
            get {
                return ResourceManager.GetString("ErrorText_ItemNoID", resourceCulture);
            }
        }
        
        internal static string ErrorText_ItemsAdd {
            get {
                return ResourceManager.GetString("ErrorText_ItemsAdd", resourceCulture);
            }
        }
        
        internal static string ErrorText_ItemsNone {
            get {
                return ResourceManager.GetString("ErrorText_ItemsNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_ItemVolInfoInvalid {
            get {
                return ResourceManager.GetString("ErrorText_ItemVolInfoInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_LabelNameMissing {
            get {
                return ResourceManager.GetString("ErrorText_LabelNameMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanActivity {
            get {
                return ResourceManager.GetString("ErrorText_LoanActivity", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanAvgDays {
            get {
                return ResourceManager.GetString("ErrorText_LoanAvgDays", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanCheckin {
            get {
                return ResourceManager.GetString("ErrorText_LoanCheckin", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanFindID {
            get {
                return ResourceManager.GetString("ErrorText_LoanFindID", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanFindIDs {
            get {
                return ResourceManager.GetString("ErrorText_LoanFindIDs", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanItemRequired {
            get {
                return ResourceManager.GetString("ErrorText_LoanItemRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanOpenNotFound {
            get {
                return ResourceManager.GetString("ErrorText_LoanOpenNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoansNotFound {
            get {
                return ResourceManager.GetString("ErrorText_LoansNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoansOpenNotFound {
            get {
                return ResourceManager.GetString("ErrorText_LoansOpenNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanTermNeeded {
            get {
                return ResourceManager.GetString("ErrorText_LoanTermNeeded", resourceCulture);
            }
        }
        
        internal static string ErrorText_LoanUnknownID {
            get {
                return ResourceManager.GetString("ErrorText_LoanUnknownID", resourceCulture);
            }
        }
        
        internal static string ErrorText_NoItems {
            get {
                return ResourceManager.GetString("ErrorText_NoItems", resourceCulture);
            }
        }
        
        internal static string ErrorText_NoSessionQuery {
            get {
                return ResourceManager.GetString("ErrorText_NoSessionQuery", resourceCulture);
            }
        }
        
        internal static string ErrorText_NotFound {
            get {
                return ResourceManager.GetString("ErrorText_NotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_NumberGtZero {
            get {
                return ResourceManager.GetString("ErrorText_NumberGtZero", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdCatAdd {
            get {
                return ResourceManager.GetString("ErrorText_OrdCatAdd", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderIdMissing {
            get {
                return ResourceManager.GetString("ErrorText_OrderIdMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderInvalidNumCopies {
            get {
                return ResourceManager.GetString("ErrorText_OrderInvalidNumCopies", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderInvalidPrice {
            get {
                return ResourceManager.GetString("ErrorText_OrderInvalidPrice", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderItemAdd {
            get {
                return ResourceManager.GetString("ErrorText_OrderItemAdd", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderItemId {
            get {
                return ResourceManager.GetString("ErrorText_OrderItemId", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderNoItems {
            get {
                return ResourceManager.GetString("ErrorText_OrderNoItems", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrderUpdate {
            get {
                return ResourceManager.GetString("ErrorText_OrderUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdItemDelete {
            get {
                return ResourceManager.GetString("ErrorText_OrdItemDelete", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdItemID {
            get {
                return ResourceManager.GetString("ErrorText_OrdItemID", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdItemSave {
            get {
                return ResourceManager.GetString("ErrorText_OrdItemSave", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdMarkRecd {
            get {
                return ResourceManager.GetString("ErrorText_OrdMarkRecd", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdNumExists {
            get {
                return ResourceManager.GetString("ErrorText_OrdNumExists", resourceCulture);
            }
        }
        
        internal static string ErrorText_OrdRequestor {
            get {
                return ResourceManager.GetString("ErrorText_OrdRequestor", resourceCulture);
            }
        }
        
        internal static string ErrorText_Query {
            get {
                return ResourceManager.GetString("ErrorText_Query", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordAdd {
            get {
                return ResourceManager.GetString("ErrorText_RecordAdd", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordDelete {
            get {
                return ResourceManager.GetString("ErrorText_RecordDelete", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordFoundNone {
            get {
                return ResourceManager.GetString("ErrorText_RecordFoundNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordFull {
            get {
                return ResourceManager.GetString("ErrorText_RecordFull", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordIdMultiple {
            get {
                return ResourceManager.GetString("ErrorText_RecordIdMultiple", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordIdNone {
            get {
                return ResourceManager.GetString("ErrorText_RecordIdNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordLoad {
            get {
                return ResourceManager.GetString("ErrorText_RecordLoad", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordNoLink {
            get {
                return ResourceManager.GetString("ErrorText_RecordNoLink", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordSave {
            get {
                return ResourceManager.GetString("ErrorText_RecordSave", resourceCulture);
            }
        }
        
        internal static string ErrorText_RecordUpdate {
            get {
                return ResourceManager.GetString("ErrorText_RecordUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_RenewItems {
            get {
                return ResourceManager.GetString("ErrorText_RenewItems", resourceCulture);
            }
        }
        
        internal static string ErrorText_ReportFunction {
            get {
                return ResourceManager.GetString("ErrorText_ReportFunction", resourceCulture);
            }
        }
        
        internal static string ErrorText_ReportSchema {
            get {
                return ResourceManager.GetString("ErrorText_ReportSchema", resourceCulture);
            }
        }
        
        internal static string ErrorText_Required {
            get {
                return ResourceManager.GetString("ErrorText_Required", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialFileUpdate {
            get {
                return ResourceManager.GetString("ErrorText_SerialFileUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialFindID {
            get {
                return ResourceManager.GetString("ErrorText_SerialFindID", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialInvalid {
            get {
                return ResourceManager.GetString("ErrorText_SerialInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialNoCheckin {
            get {
                return ResourceManager.GetString("ErrorText_SerialNoCheckin", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialNoID {
            get {
                return ResourceManager.GetString("ErrorText_SerialNoID", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialNoIssue {
            get {
                return ResourceManager.GetString("ErrorText_SerialNoIssue", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialNoSkip {
            get {
                return ResourceManager.GetString("ErrorText_SerialNoSkip", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialUnknownID {
            get {
                return ResourceManager.GetString("ErrorText_SerialUnknownID", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerialUnselected {
            get {
                return ResourceManager.GetString("ErrorText_SerialUnselected", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerInfoRequired {
            get {
                return ResourceManager.GetString("ErrorText_SerInfoRequired", resourceCulture);
            }
        }
        
        internal static string ErrorText_SerVolInfoInvalid {
            get {
                return ResourceManager.GetString("ErrorText_SerVolInfoInvalid", resourceCulture);
            }
        }
        
        internal static string ErrorText_SessionID {
            get {
                return ResourceManager.GetString("ErrorText_SessionID", resourceCulture);
            }
        }
        
        internal static string ErrorText_SupplierNotFound {
            get {
                return ResourceManager.GetString("ErrorText_SupplierNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorText_TextbaseMissing {
            get {
                return ResourceManager.GetString("ErrorText_TextbaseMissing", resourceCulture);
            }
        }
        
        internal static string ErrorText_TextbaseSearch {
            get {
                return ResourceManager.GetString("ErrorText_TextbaseSearch", resourceCulture);
            }
        }
        
        internal static string ErrorText_TextbaseUpdate {
            get {
                return ResourceManager.GetString("ErrorText_TextbaseUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_TitleNone {
            get {
                return ResourceManager.GetString("ErrorText_TitleNone", resourceCulture);
            }
        }
        
        internal static string ErrorText_ToCUpdate {
            get {
                return ResourceManager.GetString("ErrorText_ToCUpdate", resourceCulture);
            }
        }
        
        internal static string ErrorText_TransformFailed {
            get {
                return ResourceManager.GetString("ErrorText_TransformFailed", resourceCulture);
            }
        }
        
        internal static string ErrorText_UserInGroup {
            get {
                return ResourceManager.GetString("ErrorText_UserInGroup", resourceCulture);
            }
        }
        
        internal static string HeaderText_BatchModEntry {
            get {
                return ResourceManager.GetString("HeaderText_BatchModEntry", resourceCulture);
            }
        }
        
        internal static string HeaderText_BatchModOperation {
            get {
                return ResourceManager.GetString("HeaderText_BatchModOperation", resourceCulture);
            }
        }
        
        internal static string HeaderText_BatchModSelectField {
            get {
                return ResourceManager.GetString("HeaderText_BatchModSelectField", resourceCulture);
            }
        }
        
        internal static string HeaderText_BatchModTips {
            get {
                return ResourceManager.GetString("HeaderText_BatchModTips", resourceCulture);
            }
        }
        
        internal static string HeaderText_BatchModValues {
            get {
                return ResourceManager.GetString("HeaderText_BatchModValues", resourceCulture);
            }
        }
        
        internal static string HeaderText_Borrower {
            get {
                return ResourceManager.GetString("HeaderText_Borrower", resourceCulture);
            }
        }
        
        internal static string HeaderText_CartEmail {
            get {
                return ResourceManager.GetString("HeaderText_CartEmail", resourceCulture);
            }
        }
        
        internal static string HeaderText_CartRequest {
            get {
                return ResourceManager.GetString("HeaderText_CartRequest", resourceCulture);
            }
        }
        
        internal static string HeaderText_CatalogSearchResults {
            get {
                return ResourceManager.GetString("HeaderText_CatalogSearchResults", resourceCulture);
            }
        }
        
        internal static string HeaderText_ConfigError {
            get {
                return ResourceManager.GetString("HeaderText_ConfigError", resourceCulture);
            }
        }
        
        internal static string HeaderText_Constraint {
            get {
                return ResourceManager.GetString("HeaderText_Constraint", resourceCulture);
            }
        }
        
        internal static string HeaderText_FullDisplay {
            get {
                return ResourceManager.GetString("HeaderText_FullDisplay", resourceCulture);
            }
        }
        
        internal static string HeaderText_Group {
            get {
                return ResourceManager.GetString("HeaderText_Group", resourceCulture);
            }
        }
        
        internal static string HeaderText_InfoCartToolbar {
            get {
                return ResourceManager.GetString("HeaderText_InfoCartToolbar", resourceCulture);
            }
        }
        
        internal static string HeaderText_ItemInfo {
            get {
                return ResourceManager.GetString("HeaderText_ItemInfo", resourceCulture);
            }
        }
        
        internal static string HeaderText_LoanDate {
            get {
                return ResourceManager.GetString("HeaderText_LoanDate", resourceCulture);
            }
        }
        
        internal static string HeaderText_LoanDueDate {
            get {
                return ResourceManager.GetString("HeaderText_LoanDueDate", resourceCulture);
            }
        }
        
        internal static string HeaderText_LoansActive {
            get {
                return ResourceManager.GetString("HeaderText_LoansActive", resourceCulture);
            }
        }
        
        internal static string HeaderText_Login {
            get {
                return ResourceManager.GetString("HeaderText_Login", resourceCulture);
            }
        }
        
        internal static string HeaderText_Operators {
            get {
                return ResourceManager.GetString("HeaderText_Operators", resourceCulture);
            }
        }
        
        internal static string HeaderText_Password {
            get {
                return ResourceManager.GetString("HeaderText_Password", resourceCulture);
            }
        }
        
        internal static string HeaderText_Report {
            get {
                return ResourceManager.GetString("HeaderText_Report", resourceCulture);
            }
        }
        
        internal static string HeaderText_Reserves {
            get {
                return ResourceManager.GetString("HeaderText_Reserves", resourceCulture);
            }
        }
        
        internal static string HeaderText_ReservesActive {
            get {
                return ResourceManager.GetString("HeaderText_ReservesActive", resourceCulture);
            }
        }
        
        internal static string HeaderText_Role {
            get {
                return ResourceManager.GetString("HeaderText_Role", resourceCulture);
            }
        }
        
        internal static string HeaderText_SecurityLogins {
            get {
                return ResourceManager.GetString("HeaderText_SecurityLogins", resourceCulture);
            }
        }
        
        internal static string HeaderText_Statistics {
            get {
                return ResourceManager.GetString("HeaderText_Statistics", resourceCulture);
            }
        }
        
        internal static string HeaderText_Title {
            get {
                return ResourceManager.GetString("HeaderText_Title", resourceCulture);
            }
        }
        
        internal static string HeaderText_User {
            get {
                return ResourceManager.GetString("HeaderText_User", resourceCulture);
            }
        }
        
        internal static string LabelText_AllLocations {
            get {
                return ResourceManager.GetString("LabelText_AllLocations", resourceCulture);
            }
        }
        
        internal static string LabelText_BookwhereFile {
            get {
                return ResourceManager.GetString("LabelText_BookwhereFile", resourceCulture);
            }
        }
        
        internal static string LabelText_Borrower {
            get {
                return ResourceManager.GetString("LabelText_Borrower", resourceCulture);
            }
        }
        
        internal static string LabelText_BorrowerFax {
            get {
                return ResourceManager.GetString("LabelText_BorrowerFax", resourceCulture);
            }
        }
        
        internal static string LabelText_BorrowerMoreInfo {
            get {
                return ResourceManager.GetString("LabelText_BorrowerMoreInfo", resourceCulture);
            }
        }
        
        internal static string LabelText_BorrowerPrivileges {
            get {
                return ResourceManager.GetString("LabelText_BorrowerPrivileges", resourceCulture);
            }
        }
        
        internal static string LabelText_Cancel {
            get {
                return ResourceManager.GetString("LabelText_Cancel", resourceCulture);
            }
        }
        
        internal static string LabelText_CartEmailFrom {
            get {
                return ResourceManager.GetString("LabelText_CartEmailFrom", resourceCulture);
            }
        }
        
        internal static string LabelText_CartEmailMsg {
            get {
                return ResourceManager.GetString("LabelText_CartEmailMsg", resourceCulture);
            }
        }
        
        internal static string LabelText_CartEmailSubject {
            get {
                return ResourceManager.GetString("LabelText_CartEmailSubject", resourceCulture);
            }
        }
        
        internal static string LabelText_CartEmailTo {
            get {
                return ResourceManager.GetString("LabelText_CartEmailTo", resourceCulture);
            }
        }
        
        internal static string LabelText_CartItemsIn {
            get {
                return ResourceManager.GetString("LabelText_CartItemsIn", resourceCulture);
            }
        }
        
        internal static string LabelText_CartRequest {
            get {
                return ResourceManager.GetString("LabelText_CartRequest", resourceCulture);
            }
        }
        
        internal static string LabelText_CatalogSearch {
            get {
                return ResourceManager.GetString("LabelText_CatalogSearch", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgAddress {
            get {
                return ResourceManager.GetString("LabelText_CfgAddress", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgAuthenticate {
            get {
                return ResourceManager.GetString("LabelText_CfgAuthenticate", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgEmailAddr {
            get {
                return ResourceManager.GetString("LabelText_CfgEmailAddr", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgLibName {
            get {
                return ResourceManager.GetString("LabelText_CfgLibName", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgMailServer {
            get {
                return ResourceManager.GetString("LabelText_CfgMailServer", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgPhone {
            get {
                return ResourceManager.GetString("LabelText_CfgPhone", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgToolbar {
            get {
                return ResourceManager.GetString("LabelText_CfgToolbar", resourceCulture);
            }
        }
        
        internal static string LabelText_CfgWebSite {
            get {
                return ResourceManager.GetString("LabelText_CfgWebSite", resourceCulture);
            }
        }
        
        internal static string LabelText_CheckCreateRecord {
            get {
                return ResourceManager.GetString("LabelText_CheckCreateRecord", resourceCulture);
            }
        }
        
        internal static string LabelText_CheckFound {
            get {
                return ResourceManager.GetString("LabelText_CheckFound", resourceCulture);
            }
        }
        
        internal static string LabelText_CheckItem {
            get {
                return ResourceManager.GetString("LabelText_CheckItem", resourceCulture);
            }
        }
        
        internal static string LabelText_CheckNoRecords {
            get {
                return ResourceManager.GetString("LabelText_CheckNoRecords", resourceCulture);
            }
        }
        
        internal static string LabelText_CheckOptions {
            get {
                return ResourceManager.GetString("LabelText_CheckOptions", resourceCulture);
            }
        }
        
        internal static string LabelText_Copyright {
            get {
                return ResourceManager.GetString("LabelText_Copyright", resourceCulture);
            }
        }
        
        internal static string LabelText_CurrentReserves {
            get {
                return ResourceManager.GetString("LabelText_CurrentReserves", resourceCulture);
            }
        }
        
        internal static string LabelText_Edit {
            get {
                return ResourceManager.GetString("LabelText_Edit", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailAttachToC {
            get {
                return ResourceManager.GetString("LabelText_EmailAttachToC", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailBCC {
            get {
                return ResourceManager.GetString("LabelText_EmailBCC", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailCC {
            get {
                return ResourceManager.GetString("LabelText_EmailCC", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailComments {
            get {
                return ResourceManager.GetString("LabelText_EmailComments", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailDate {
            get {
                return ResourceManager.GetString("LabelText_EmailDate", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailFrom {
            get {
                return ResourceManager.GetString("LabelText_EmailFrom", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailLinkToC {
            get {
                return ResourceManager.GetString("LabelText_EmailLinkToC", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailMessage {
            get {
                return ResourceManager.GetString("LabelText_EmailMessage", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailOverdue {
            get {
                return ResourceManager.GetString("LabelText_EmailOverdue", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailOverdueItem {
            get {
                return ResourceManager.GetString("LabelText_EmailOverdueItem", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailRe {
            get {
                return ResourceManager.GetString("LabelText_EmailRe", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailRouting {
            get {
                return ResourceManager.GetString("LabelText_EmailRouting", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailSubject {
            get {
                return ResourceManager.GetString("LabelText_EmailSubject", resourceCulture);
            }
        }
        
        internal static string LabelText_EmailTo {
            get {
                return ResourceManager.GetString("LabelText_EmailTo", resourceCulture);
            }
        }
        
        internal static string LabelText_ExtractText {
            get {
                return ResourceManager.GetString("LabelText_ExtractText", resourceCulture);
            }
        }
        
        internal static string LabelText_FileTypeDocument {
            get {
                return ResourceManager.GetString("LabelText_FileTypeDocument", resourceCulture);
            }
        }
        
        internal static string LabelText_FileTypeImage {
            get {
                return ResourceManager.GetString("LabelText_FileTypeImage", resourceCulture);
            }
        }
        
        internal static string LabelText_FileTypeTocDocument {
            get {
                return ResourceManager.GetString("LabelText_FileTypeTocDocument", resourceCulture);
            }
        }
        
        internal static string LabelText_FileTypeTocImage {
            get {
                return ResourceManager.GetString("LabelText_FileTypeTocImage", resourceCulture);
            }
        }
        
        internal static string LabelText_FullDisplay {
            get {
                return ResourceManager.GetString("LabelText_FullDisplay", resourceCulture);
            }
        }
        
        internal static string LabelText_GenieSerialNumber {
            get {
                return ResourceManager.GetString("LabelText_GenieSerialNumber", resourceCulture);
            }
        }
        
        internal static string LabelText_GenieVersion {
            get {
                return ResourceManager.GetString("LabelText_GenieVersion", resourceCulture);
            }
        }
        
        internal static string LabelText_GrandTotal {
            get {
                return ResourceManager.GetString("LabelText_GrandTotal", resourceCulture);
            }
        }
        
        internal static string LabelText_InfoCart {
            get {
                return ResourceManager.GetString("LabelText_InfoCart", resourceCulture);
            }
        }
        
        internal static string LabelText_Item {
            get {
                return ResourceManager.GetString("LabelText_Item", resourceCulture);
            }
        }
        
        internal static string LabelText_LabelLeftRight {
            get {
                return ResourceManager.GetString("LabelText_LabelLeftRight", resourceCulture);
            }
        }
        
        internal static string LabelText_LabelStart {
            get {
                return ResourceManager.GetString("LabelText_LabelStart", resourceCulture);
            }
        }
        
        internal static string LabelText_Loan {
            get {
                return ResourceManager.GetString("LabelText_Loan", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanCheckin {
            get {
                return ResourceManager.GetString("LabelText_LoanCheckin", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanCreating {
            get {
                return ResourceManager.GetString("LabelText_LoanCreating", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanDue {
            get {
                return ResourceManager.GetString("LabelText_LoanDue", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanPerm {
            get {
                return ResourceManager.GetString("LabelText_LoanPerm", resourceCulture);
            }
        }
        
        internal static string LabelText_LoansClosed {
            get {
                return ResourceManager.GetString("LabelText_LoansClosed", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanSearch {
            get {
                return ResourceManager.GetString("LabelText_LoanSearch", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanSearching {
            get {
                return ResourceManager.GetString("LabelText_LoanSearching", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanTo {
            get {
                return ResourceManager.GetString("LabelText_LoanTo", resourceCulture);
            }
        }
        
        internal static string LabelText_LoanUpdating {
            get {
                return ResourceManager.GetString("LabelText_LoanUpdating", resourceCulture);
            }
        }
        
        internal static string LabelText_LoggedInAs {
            get {
                return ResourceManager.GetString("LabelText_LoggedInAs", resourceCulture);
            }
        }
        
        internal static string LabelText_LoginTypeAny {
            get {
                return ResourceManager.GetString("LabelText_LoginTypeAny", resourceCulture);
            }
        }
        
        internal static string LabelText_NavFirst {
            get {
                return ResourceManager.GetString("LabelText_NavFirst", resourceCulture);
            }
        }
        
        internal static string LabelText_NavLast {
            get {
                return ResourceManager.GetString("LabelText_NavLast", resourceCulture);
            }
        }
        
        internal static string LabelText_NavNext {
            get {
                return ResourceManager.GetString("LabelText_NavNext", resourceCulture);
            }
        }
        
        internal static string LabelText_NavPrev {
            get {
                return ResourceManager.GetString("LabelText_NavPrev", resourceCulture);
            }
        }
        
        internal static string LabelText_NewEntry {
            get {
                return ResourceManager.GetString("LabelText_NewEntry", resourceCulture);
            }
        }
        
        internal static string LabelText_Note {
            get {
                return ResourceManager.GetString("LabelText_Note", resourceCulture);
            }
        }
        
        internal static string LabelText_OldEntry {
            get {
                return ResourceManager.GetString("LabelText_OldEntry", resourceCulture);
            }
        }
        
        internal static string LabelText_OverdueNotice {
            get {
                return ResourceManager.GetString("LabelText_OverdueNotice", resourceCulture);
            }
        }
        
        internal static string LabelText_OverdueNotices {
            get {
                return ResourceManager.GetString("LabelText_OverdueNotices", resourceCulture);
            }
        }
        
        internal static string LabelText_OverdueToolbar {
            get {
                return ResourceManager.GetString("LabelText_OverdueToolbar", resourceCulture);
            }
        }
        
        internal static string LabelText_Password {
            get {
                return ResourceManager.GetString("LabelText_Password", resourceCulture);
            }
        }
        
        internal static string LabelText_PasswordConfirm {
            get {
                return ResourceManager.GetString("LabelText_PasswordConfirm", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordNext {
            get {
                return ResourceManager.GetString("LabelText_RecordNext", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordOf {
            get {
                return ResourceManager.GetString("LabelText_RecordOf", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordPrevious {
            get {
                return ResourceManager.GetString("LabelText_RecordPrevious", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordsAdded {
            get {
                return ResourceManager.GetString("LabelText_RecordsAdded", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordsFound {
            get {
                return ResourceManager.GetString("LabelText_RecordsFound", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordsNext {
            get {
                return ResourceManager.GetString("LabelText_RecordsNext", resourceCulture);
            }
        }
        
        internal static string LabelText_RecordsPrevious {
            get {
                return ResourceManager.GetString("LabelText_RecordsPrevious", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservedAtLocation {
            get {
                return ResourceManager.GetString("LabelText_ReservedAtLocation", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservedBy {
            get {
                return ResourceManager.GetString("LabelText_ReservedBy", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservedItem {
            get {
                return ResourceManager.GetString("LabelText_ReservedItem", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservedNone {
            get {
                return ResourceManager.GetString("LabelText_ReservedNone", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservedTitle {
            get {
                return ResourceManager.GetString("LabelText_ReservedTitle", resourceCulture);
            }
        }
        
        internal static string LabelText_ReservesClosed {
            get {
                return ResourceManager.GetString("LabelText_ReservesClosed", resourceCulture);
            }
        }
        
        internal static string LabelText_Search {
            get {
                return ResourceManager.GetString("LabelText_Search", resourceCulture);
            }
        }
        
        internal static string LabelText_SearchFullDisplay {
            get {
                return ResourceManager.GetString("LabelText_SearchFullDisplay", resourceCulture);
            }
        }
        
        internal static string LabelText_SearchHelpPost {
            get {
                return ResourceManager.GetString("LabelText_SearchHelpPost", resourceCulture);
            }
        }
        
        internal static string LabelText_SearchHelpPre {
            get {
                return ResourceManager.GetString("LabelText_SearchHelpPre", resourceCulture);
            }
        }
        
        internal static string LabelText_SearchResults {
            get {
                return ResourceManager.GetString("LabelText_SearchResults", resourceCulture);
            }
        }
        
        internal static string LabelText_SearchTips {
            get {
                return ResourceManager.GetString("LabelText_SearchTips", resourceCulture);
            }
        }
        
        internal static string LabelText_SelectLoginType {
            get {
                return ResourceManager.GetString("LabelText_SelectLoginType", resourceCulture);
            }
        }
        
        internal static string LabelText_SerialNoInfo {
            get {
                return ResourceManager.GetString("LabelText_SerialNoInfo", resourceCulture);
            }
        }
        
        internal static string LabelText_SerialNoMatch {
            get {
                return ResourceManager.GetString("LabelText_SerialNoMatch", resourceCulture);
            }
        }
        
        internal static string LabelText_SerialRoutedTo {
            get {
                return ResourceManager.GetString("LabelText_SerialRoutedTo", resourceCulture);
            }
        }
        
        internal static string LabelText_Titles {
            get {
                return ResourceManager.GetString("LabelText_Titles", resourceCulture);
            }
        }
        
        internal static string LabelText_ToCImage {
            get {
                return ResourceManager.GetString("LabelText_ToCImage", resourceCulture);
            }
        }
        
        internal static string LabelText_Total {
            get {
                return ResourceManager.GetString("LabelText_Total", resourceCulture);
            }
        }
        
        internal static string LabelText_Username {
            get {
                return ResourceManager.GetString("LabelText_Username", resourceCulture);
            }
        }
        
        internal static string LinkText_AboutGenie {
            get {
                return ResourceManager.GetString("LinkText_AboutGenie", resourceCulture);
            }
        }
        
        internal static string LinkText_AboutPrestoLibrary {
            get {
                return ResourceManager.GetString("LinkText_AboutPrestoLibrary", resourceCulture);
            }
        }
        
        internal static string LinkText_BatchDelete {
            get {
                return ResourceManager.GetString("LinkText_BatchDelete", resourceCulture);
            }
        }
        
        internal static string LinkText_BatchModify {
            get {
                return ResourceManager.GetString("LinkText_BatchModify", resourceCulture);
            }
        }
        
        internal static string LinkText_Browse {
            get {
                return ResourceManager.GetString("LinkText_Browse", resourceCulture);
            }
        }
        
        internal static string LinkText_Cancel {
            get {
                return ResourceManager.GetString("LinkText_Cancel", resourceCulture);
            }
        }
        
        internal static string LinkText_CartAdd {
            get {
                return ResourceManager.GetString("LinkText_CartAdd", resourceCulture);
            }
        }
        
        internal static string LinkText_CartAddAll {
            get {
                return ResourceManager.GetString("LinkText_CartAddAll", resourceCulture);
            }
        }
        
        internal static string LinkText_CartEmailLink {
            get {
                return ResourceManager.GetString("LinkText_CartEmailLink", resourceCulture);
            }
        }
        
        internal static string LinkText_CartRemove {
            get {
                return ResourceManager.GetString("LinkText_CartRemove", resourceCulture);
            }
        }
        
        internal static string LinkText_CartRemoveAll {
            get {
                return ResourceManager.GetString("LinkText_CartRemoveAll", resourceCulture);
            }
        }
        
        internal static string LinkText_Clear {
            get {
                return ResourceManager.GetString("LinkText_Clear", resourceCulture);
            }
        }
        
        internal static string LinkText_ClearAll {
            get {
                return ResourceManager.GetString("LinkText_ClearAll", resourceCulture);
            }
        }
        
        internal static string LinkText_CloseWindow {
            get {
                return ResourceManager.GetString("LinkText_CloseWindow", resourceCulture);
            }
        }
        
        internal static string LinkText_Edit {
            get {
                return ResourceManager.GetString("LinkText_Edit", resourceCulture);
            }
        }
        
        internal static string LinkText_EmailOverdues {
            get {
                return ResourceManager.GetString("LinkText_EmailOverdues", resourceCulture);
            }
        }
        
        internal static string LinkText_Help {
            get {
                return ResourceManager.GetString("LinkText_Help", resourceCulture);
            }
        }
        
        internal static string LinkText_WellazoSupport {
            get {
                return ResourceManager.GetString("LinkText_WellazoSupport", resourceCulture);
            }
        }
        
        internal static string LinkText_WellazoWebSite {
            get {
                return ResourceManager.GetString("LinkText_WellazoWebSite", resourceCulture);
            }
        }
        
        internal static string LinkText_ItemsEdit {
            get {
                return ResourceManager.GetString("LinkText_ItemsEdit", resourceCulture);
            }
        }
        
        internal static string LinkText_KeySearch {
            get {
                return ResourceManager.GetString("LinkText_KeySearch", resourceCulture);
            }
        }
        
        internal static string LinkText_LoanRenewSelected {
            get {
                return ResourceManager.GetString("LinkText_LoanRenewSelected", resourceCulture);
            }
        }
        
        internal static string LinkText_LogIn {
            get {
                return ResourceManager.GetString("LinkText_LogIn", resourceCulture);
            }
        }
        
        internal static string LinkText_NextHtml {
            get {
                return ResourceManager.GetString("LinkText_NextHtml", resourceCulture);
            }
        }
        
        internal static string LinkText_OpacMyGenie {
            get {
                return ResourceManager.GetString("LinkText_OpacMyGenie", resourceCulture);
            }
        }
        
        internal static string LinkText_OpacMyPresto {
            get {
                return ResourceManager.GetString("LinkText_OpacMyPresto", resourceCulture);
            }
        }
        
        internal static string LinkText_OpacSearchCatalog {
            get {
                return ResourceManager.GetString("LinkText_OpacSearchCatalog", resourceCulture);
            }
        }
        
        internal static string LinkText_OpacSearchItems {
            get {
                return ResourceManager.GetString("LinkText_OpacSearchItems", resourceCulture);
            }
        }
        
        internal static string LinkText_OrderRenewSelected {
            get {
                return ResourceManager.GetString("LinkText_OrderRenewSelected", resourceCulture);
            }
        }
        
        internal static string LinkText_PrevHtml {
            get {
                return ResourceManager.GetString("LinkText_PrevHtml", resourceCulture);
            }
        }
        
        internal static string LinkText_PreviousPage {
            get {
                return ResourceManager.GetString("LinkText_PreviousPage", resourceCulture);
            }
        }
        
        internal static string LinkText_PrintOverdues {
            get {
                return ResourceManager.GetString("LinkText_PrintOverdues", resourceCulture);
            }
        }
        
        internal static string LinkText_RecordEdit {
            get {
                return ResourceManager.GetString("LinkText_RecordEdit", resourceCulture);
            }
        }
        
        internal static string LinkText_RecordNext {
            get {
                return ResourceManager.GetString("LinkText_RecordNext", resourceCulture);
            }
        }
        
        internal static string LinkText_RecordPrevious {
            get {
                return ResourceManager.GetString("LinkText_RecordPrevious", resourceCulture);
            }
        }
        
        internal static string LinkText_Remove {
            get {
                return ResourceManager.GetString("LinkText_Remove", resourceCulture);
            }
        }
        
        internal static string LinkText_Replace {
            get {
                return ResourceManager.GetString("LinkText_Replace", resourceCulture);
            }
        }
        
        internal static string LinkText_ReservesEdit {
            get {
                return ResourceManager.GetString("LinkText_ReservesEdit", resourceCulture);
            }
        }
        
        internal static string LinkText_RouteManage {
            get {
                return ResourceManager.GetString("LinkText_RouteManage", resourceCulture);
            }
        }
        
        internal static string LinkText_SearchResults {
            get {
                return ResourceManager.GetString("LinkText_SearchResults", resourceCulture);
            }
        }
        
        internal static string LinkText_Select {
            get {
                return ResourceManager.GetString("LinkText_Select", resourceCulture);
            }
        }
        
        internal static string LinkText_SelectAll {
            get {
                return ResourceManager.GetString("LinkText_SelectAll", resourceCulture);
            }
        }
        
        internal static string LinkText_SerialCheckIn {
            get {
                return ResourceManager.GetString("LinkText_SerialCheckIn", resourceCulture);
            }
        }
        
        internal static string LinkText_SerialSetup {
            get {
                return ResourceManager.GetString("LinkText_SerialSetup", resourceCulture);
            }
        }
        
        internal static string LinkText_SerialSkip {
            get {
                return ResourceManager.GetString("LinkText_SerialSkip", resourceCulture);
            }
        }
        
        internal static string LinkText_TryAgain {
            get {
                return ResourceManager.GetString("LinkText_TryAgain", resourceCulture);
            }
        }
        
        internal static string LinkText_Update {
            get {
                return ResourceManager.GetString("LinkText_Update", resourceCulture);
            }
        }
        
        internal static string LinkText_Upload {
            get {
                return ResourceManager.GetString("LinkText_Upload", resourceCulture);
            }
        }
        
        internal static string LinkText_UploadImage {
            get {
                return ResourceManager.GetString("LinkText_UploadImage", resourceCulture);
            }
        }
        
        internal static string LinkText_ViewDetail {
            get {
                return ResourceManager.GetString("LinkText_ViewDetail", resourceCulture);
            }
        }
        
        internal static string LinkText_ViewDocument {
            get {
                return ResourceManager.GetString("LinkText_ViewDocument", resourceCulture);
            }
        }
        
        internal static string LinkText_ViewImage {
            get {
                return ResourceManager.GetString("LinkText_ViewImage", resourceCulture);
            }
        }
        
        internal static string LinkText_ViewToC {
            get {
                return ResourceManager.GetString("LinkText_ViewToC", resourceCulture);
            }
        }
        
        internal static string LoginError_FailSave {
            get {
                return ResourceManager.GetString("LoginError_FailSave", resourceCulture);
            }
        }
        
        internal static string LoginError_FailVerify {
            get {
                return ResourceManager.GetString("LoginError_FailVerify", resourceCulture);
            }
        }
        
        internal static string LoginError_GenieKeyPassword {
            get {
                return ResourceManager.GetString("LoginError_GenieKeyPassword", resourceCulture);
            }
        }
        
        internal static string LoginError_InvalidGroup {
            get {
                return ResourceManager.GetString("LoginError_InvalidGroup", resourceCulture);
            }
        }
        
        internal static string LoginError_InvalidPassword {
            get {
                return ResourceManager.GetString("LoginError_InvalidPassword", resourceCulture);
            }
        }
        
        internal static string LoginError_InvalidUser {
            get {
                return ResourceManager.GetString("LoginError_InvalidUser", resourceCulture);
            }
        }
        
        internal static string LoginError_MaxUsers {
            get {
                return ResourceManager.GetString("LoginError_MaxUsers", resourceCulture);
            }
        }
        
        internal static string LoginError_PasswordNoMatch {
            get {
                return ResourceManager.GetString("LoginError_PasswordNoMatch", resourceCulture);
            }
        }
        
        internal static string LoginMsg_ConfirmPassword {
            get {
                return ResourceManager.GetString("LoginMsg_ConfirmPassword", resourceCulture);
            }
        }
        
        internal static string LoginMsg_NeedAssistance {
            get {
                return ResourceManager.GetString("LoginMsg_NeedAssistance", resourceCulture);
            }
        }
        
        internal static string LoginMsg_TryAgain {
            get {
                return ResourceManager.GetString("LoginMsg_TryAgain", resourceCulture);
            }
        }
        
        internal static string LoginStatus_NewUser {
            get {
                return ResourceManager.GetString("LoginStatus_NewUser", resourceCulture);
            }
        }
        
        internal static string NounText_Constraint {
            get {
                return ResourceManager.GetString("NounText_Constraint", resourceCulture);
            }
        }
        
        internal static string NounText_Days {
            get {
                return ResourceManager.GetString("NounText_Days", resourceCulture);
            }
        }
        
        internal static string NounText_Group {
            get {
                return ResourceManager.GetString("NounText_Group", resourceCulture);
            }
        }
        
        internal static string NounText_PermanentLoan {
            get {
                return ResourceManager.GetString("NounText_PermanentLoan", resourceCulture);
            }
        }
        
        internal static string NounText_Role {
            get {
                return ResourceManager.GetString("NounText_Role", resourceCulture);
            }
        }
        
        internal static string NounText_User {
            get {
                return ResourceManager.GetString("NounText_User", resourceCulture);
            }
        }
        
        internal static string NounText_Users {
            get {
                return ResourceManager.GetString("NounText_Users", resourceCulture);
            }
        }
        
        internal static string PageTitle_AboutGenie {
            get {
                return ResourceManager.GetString("PageTitle_AboutGenie", resourceCulture);
            }
        }
        
        internal static string PageTitle_AboutPresto {
            get {
                return ResourceManager.GetString("PageTitle_AboutPresto", resourceCulture);
            }
        }
        
        internal static string PageTitle_AccessDenied {
            get {
                return ResourceManager.GetString("PageTitle_AccessDenied", resourceCulture);
            }
        }
        
        internal static string PageTitle_AddEdit {
            get {
                return ResourceManager.GetString("PageTitle_AddEdit", resourceCulture);
            }
        }
        
        internal static string PageTitle_BatchModify {
            get {
                return ResourceManager.GetString("PageTitle_BatchModify", resourceCulture);
            }
        }
        
        internal static string PageTitle_BookwhereUpload {
            get {
                return ResourceManager.GetString("PageTitle_BookwhereUpload", resourceCulture);
            }
        }
        
        internal static string PageTitle_Calendar {
            get {
                return ResourceManager.GetString("PageTitle_Calendar", resourceCulture);
            }
        }
        
        internal static string PageTitle_CheckForRecords {
            get {
                return ResourceManager.GetString("PageTitle_CheckForRecords", resourceCulture);
            }
        }
        
        internal static string PageTitle_ConfigureEmail {
            get {
                return ResourceManager.GetString("PageTitle_ConfigureEmail", resourceCulture);
            }
        }
        
        internal static string PageTitle_Edit {
            get {
                return ResourceManager.GetString("PageTitle_Edit", resourceCulture);
            }
        }
        
        internal static string PageTitle_InfoCart {
            get {
                return ResourceManager.GetString("PageTitle_InfoCart", resourceCulture);
            }
        }
        
        internal static string PageTitle_ItemsGenerate {
            get {
                return ResourceManager.GetString("PageTitle_ItemsGenerate", resourceCulture);
            }
        }
        
        internal static string PageTitle_KeyReport {
            get {
                return ResourceManager.GetString("PageTitle_KeyReport", resourceCulture);
            }
        }
        
        internal static string PageTitle_KeySearch {
            get {
                return ResourceManager.GetString("PageTitle_KeySearch", resourceCulture);
            }
        }
        
        internal static string PageTitle_LibraryLogin {
            get {
                return ResourceManager.GetString("PageTitle_LibraryLogin", resourceCulture);
            }
        }
        
        internal static string PageTitle_LoanCheckin {
            get {
                return ResourceManager.GetString("PageTitle_LoanCheckin", resourceCulture);
            }
        }
        
        internal static string PageTitle_LoanCheckout {
            get {
                return ResourceManager.GetString("PageTitle_LoanCheckout", resourceCulture);
            }
        }
        
        internal static string PageTitle_LoansByClass {
            get {
                return ResourceManager.GetString("PageTitle_LoansByClass", resourceCulture);
            }
        }
        
        internal static string PageTitle_LoansOverdue {
            get {
                return ResourceManager.GetString("PageTitle_LoansOverdue", resourceCulture);
            }
        }
        
        internal static string PageTitle_OverdueEmail {
            get {
                return ResourceManager.GetString("PageTitle_OverdueEmail", resourceCulture);
            }
        }
        
        internal static string PageTitle_PrintedLabels {
            get {
                return ResourceManager.GetString("PageTitle_PrintedLabels", resourceCulture);
            }
        }
        
        internal static string PageTitle_Report {
            get {
                return ResourceManager.GetString("PageTitle_Report", resourceCulture);
            }
        }
        
        internal static string PageTitle_RoutingEmail {
            get {
                return ResourceManager.GetString("PageTitle_RoutingEmail", resourceCulture);
            }
        }
        
        internal static string PageTitle_SerialDetail {
            get {
                return ResourceManager.GetString("PageTitle_SerialDetail", resourceCulture);
            }
        }
        
        internal static string PageTitle_SerialSetup {
            get {
                return ResourceManager.GetString("PageTitle_SerialSetup", resourceCulture);
            }
        }
        
        internal static string PageTitle_Statistics {
            get {
                return ResourceManager.GetString("PageTitle_Statistics", resourceCulture);
            }
        }
        
        internal static string PageTitle_UploadFile {
            get {
                return ResourceManager.GetString("PageTitle_UploadFile", resourceCulture);
            }
        }
        
        internal static string PageTitle_UserEmail {
            get {
                return ResourceManager.GetString("PageTitle_UserEmail", resourceCulture);
            }
        }
        
        internal static string ScreenTips_BatchModify {
            get {
                return ResourceManager.GetString("ScreenTips_BatchModify", resourceCulture);
            }
        }
        
        internal static string ScreenTips_CalendarEdit {
            get {
                return ResourceManager.GetString("ScreenTips_CalendarEdit", resourceCulture);
            }
        }
        
        internal static string ScreenTips_CalendarSearch {
            get {
                return ResourceManager.GetString("ScreenTips_CalendarSearch", resourceCulture);
            }
        }
        
        internal static string ScreenTips_CalendarSelect {
            get {
                return ResourceManager.GetString("ScreenTips_CalendarSelect", resourceCulture);
            }
        }
        
        internal static string ScreenTips_CfgBody {
            get {
                return ResourceManager.GetString("ScreenTips_CfgBody", resourceCulture);
            }
        }
        
        internal static string ScreenTips_EditBody {
            get {
                return ResourceManager.GetString("ScreenTips_EditBody", resourceCulture);
            }
        }
        
        internal static string ScreenTips_EditHeader {
            get {
                return ResourceManager.GetString("ScreenTips_EditHeader", resourceCulture);
            }
        }
        
        internal static string ScreenTips_FileUpload {
            get {
                return ResourceManager.GetString("ScreenTips_FileUpload", resourceCulture);
            }
        }
        
        internal static string ScreenTips_KeyBodyGroup {
            get {
                return ResourceManager.GetString("ScreenTips_KeyBodyGroup", resourceCulture);
            }
        }
        
        internal static string ScreenTips_KeyBodyRole {
            get {
                return ResourceManager.GetString("ScreenTips_KeyBodyRole", resourceCulture);
            }
        }
        
        internal static string ScreenTips_KeyBodyUser {
            get {
                return ResourceManager.GetString("ScreenTips_KeyBodyUser", resourceCulture);
            }
        }
        
        internal static string ScreenTips_KeySearch {
            get {
                return ResourceManager.GetString("ScreenTips_KeySearch", resourceCulture);
            }
        }
        
        internal static string ScreenTips_SearchDefault {
            get {
                return ResourceManager.GetString("ScreenTips_SearchDefault", resourceCulture);
            }
        }
        
        internal static string StatusText_BatchCheckin {
            get {
                return ResourceManager.GetString("StatusText_BatchCheckin", resourceCulture);
            }
        }
        
        internal static string StatusText_BatchSkip {
            get {
                return ResourceManager.GetString("StatusText_BatchSkip", resourceCulture);
            }
        }
        
        internal static string StatusText_CartDownload {
            get {
                return ResourceManager.GetString("StatusText_CartDownload", resourceCulture);
            }
        }
        
        internal static string StatusText_CartSent {
            get {
                return ResourceManager.GetString("StatusText_CartSent", resourceCulture);
            }
        }
        
        internal static string StatusText_CfgSaved {
            get {
                return ResourceManager.GetString("StatusText_CfgSaved", resourceCulture);
            }
        }
        
        internal static string StatusText_CheckSuccess {
            get {
                return ResourceManager.GetString("StatusText_CheckSuccess", resourceCulture);
            }
        }
        
        internal static string StatusText_ClearRouteDates {
            get {
                return ResourceManager.GetString("StatusText_ClearRouteDates", resourceCulture);
            }
        }
        
        internal static string StatusText_EmailOverdueSent {
            get {
                return ResourceManager.GetString("StatusText_EmailOverdueSent", resourceCulture);
            }
        }
        
        internal static string StatusText_EmailSent {
            get {
                return ResourceManager.GetString("StatusText_EmailSent", resourceCulture);
            }
        }
        
        internal static string StatusText_EmailSentTo {
            get {
                return ResourceManager.GetString("StatusText_EmailSentTo", resourceCulture);
            }
        }
        
        internal static string StatusText_EmailsSent {
            get {
                return ResourceManager.GetString("StatusText_EmailsSent", resourceCulture);
            }
        }
        
        internal static string StatusText_Failed {
            get {
                return ResourceManager.GetString("StatusText_Failed", resourceCulture);
            }
        }
        
        internal static string StatusText_FieldUpdated {
            get {
                return ResourceManager.GetString("StatusText_FieldUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_FileUpload {
            get {
                return ResourceManager.GetString("StatusText_FileUpload", resourceCulture);
            }
        }
        
        internal static string StatusText_IssueCheckedIn {
            get {
                return ResourceManager.GetString("StatusText_IssueCheckedIn", resourceCulture);
            }
        }
        
        internal static string StatusText_IssueMoved {
            get {
                return ResourceManager.GetString("StatusText_IssueMoved", resourceCulture);
            }
        }
        
        internal static string StatusText_IssuesGenerated {
            get {
                return ResourceManager.GetString("StatusText_IssuesGenerated", resourceCulture);
            }
        }
        
        internal static string StatusText_ItemsAdded {
            get {
                return ResourceManager.GetString("StatusText_ItemsAdded", resourceCulture);
            }
        }
        
        internal static string StatusText_LoansUpdated {
            get {
                return ResourceManager.GetString("StatusText_LoansUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_NoData {
            get {
                return ResourceManager.GetString("StatusText_NoData", resourceCulture);
            }
        }
        
        internal static string StatusText_OrdCatAdd {
            get {
                return ResourceManager.GetString("StatusText_OrdCatAdd", resourceCulture);
            }
        }
        
        internal static string StatusText_OrderItemAdd {
            get {
                return ResourceManager.GetString("StatusText_OrderItemAdd", resourceCulture);
            }
        }
        
        internal static string StatusText_OrderItemAdded {
            get {
                return ResourceManager.GetString("StatusText_OrderItemAdded", resourceCulture);
            }
        }
        
        internal static string StatusText_OrderItemDeleted {
            get {
                return ResourceManager.GetString("StatusText_OrderItemDeleted", resourceCulture);
            }
        }
        
        internal static string StatusText_OrderItemUpdated {
            get {
                return ResourceManager.GetString("StatusText_OrderItemUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_OrderNeedSave {
            get {
                return ResourceManager.GetString("StatusText_OrderNeedSave", resourceCulture);
            }
        }
        
        internal static string StatusText_OrdMarkRecd {
            get {
                return ResourceManager.GetString("StatusText_OrdMarkRecd", resourceCulture);
            }
        }
        
        internal static string StatusText_OverduesSent {
            get {
                return ResourceManager.GetString("StatusText_OverduesSent", resourceCulture);
            }
        }
        
        internal static string StatusText_Placeholder {
            get {
                return ResourceManager.GetString("StatusText_Placeholder", resourceCulture);
            }
        }
        
        internal static string StatusText_RecordAdded {
            get {
                return ResourceManager.GetString("StatusText_RecordAdded", resourceCulture);
            }
        }
        
        internal static string StatusText_RecordDeleted {
            get {
                return ResourceManager.GetString("StatusText_RecordDeleted", resourceCulture);
            }
        }
        
        internal static string StatusText_RecordsDeleted {
            get {
                return ResourceManager.GetString("StatusText_RecordsDeleted", resourceCulture);
            }
        }
        
        internal static string StatusText_RecordUpdated {
            get {
                return ResourceManager.GetString("StatusText_RecordUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_RelatedUpdated {
            get {
                return ResourceManager.GetString("StatusText_RelatedUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_RenewItems {
            get {
                return ResourceManager.GetString("StatusText_RenewItems", resourceCulture);
            }
        }
        
        internal static string StatusText_ReorderItems {
            get {
                return ResourceManager.GetString("StatusText_ReorderItems", resourceCulture);
            }
        }
        
        internal static string StatusText_Reset {
            get {
                return ResourceManager.GetString("StatusText_Reset", resourceCulture);
            }
        }
        
        internal static string StatusText_RouteDateCleared {
            get {
                return ResourceManager.GetString("StatusText_RouteDateCleared", resourceCulture);
            }
        }
        
        internal static string StatusText_SaveRelated {
            get {
                return ResourceManager.GetString("StatusText_SaveRelated", resourceCulture);
            }
        }
        
        internal static string StatusText_SerialsRelated {
            get {
                return ResourceManager.GetString("StatusText_SerialsRelated", resourceCulture);
            }
        }
        
        internal static string StatusText_TextbaseUpdated {
            get {
                return ResourceManager.GetString("StatusText_TextbaseUpdated", resourceCulture);
            }
        }
        
        internal static string StatusText_Uploaded {
            get {
                return ResourceManager.GetString("StatusText_Uploaded", resourceCulture);
            }
        }
        
        internal static string UpdateMsg_Placeholder {
            get {
                return ResourceManager.GetString("UpdateMsg_Placeholder", resourceCulture);
            }
        }
    }
}
