#pragma warning disable 1591

namespace Evdanix.Genie.TextbaseSOAP {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Xml;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Textbase_SOAP", Namespace="http://www.evdanix.com/webpublisher/Textbase_SOAP")]
    public class Textbase_SOAP : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Textbase_SOAP() {
            this.Url = global::Evdanix.Genie.Properties.Settings.Default.Genie_TextbaseSOAP_Textbase_SOAP;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/query", RequestNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement query(string textbase, string tbPassword, string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] returnFields, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] sortFields) {
            object[] results = this.Invoke("query", new object[] {
                        textbase,
                        tbPassword,
                        queryString,
                        returnFields,
                        sortFields});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/qdelete", RequestNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement qdelete(string textbase, string tbPassword, string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields) {
            object[] results = this.Invoke("qdelete", new object[] {
                        textbase,
                        tbPassword,
                        queryString,
                        logFields});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/insert", RequestNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement insert(string textbase, string tbPassword, System.Xml.XmlNode newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields) {
            object[] results = this.Invoke("insert", new object[] {
                        textbase,
                        tbPassword,
                        newRecords,
                        logFields});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/update", RequestNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/Textbase_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement update(string textbase, string tbPassword, string keyField, System.Xml.XmlNode newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields) {
            object[] results = this.Invoke("update", new object[] {
                        textbase,
                        tbPassword,
                        keyField,
                        newRecords,
                        logFields});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

#pragma warning restore 1591
