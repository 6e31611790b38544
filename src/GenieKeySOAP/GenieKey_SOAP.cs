#pragma warning disable 1591

namespace Evdanix.Genie.GenieKeySOAP {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="GenieKey_SOAP", Namespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP")]
    public class GenieKey_SOAP : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback queryOperationCompleted;
        
        private System.Threading.SendOrPostCallback queryXOperationCompleted;
        
        private System.Threading.SendOrPostCallback queryDSOperationCompleted;
        
        private System.Threading.SendOrPostCallback insertOperationCompleted;
        
        private System.Threading.SendOrPostCallback insertXOperationCompleted;
        
        private System.Threading.SendOrPostCallback insertDSOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateXOperationCompleted;
        
        private System.Threading.SendOrPostCallback updateDSOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteXOperationCompleted;
        
        private System.Threading.SendOrPostCallback deleteDSOperationCompleted;
        
        private System.Threading.SendOrPostCallback qdeleteOperationCompleted;
        
        private System.Threading.SendOrPostCallback qdeleteXOperationCompleted;
        
        private System.Threading.SendOrPostCallback qdeleteDSOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public GenieKey_SOAP() {
            this.Url = global::Evdanix.Genie.Properties.Settings.Default.Genie_GenieKeySOAP_GenieKey_SOAP;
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
        public event queryCompletedEventHandler queryCompleted;
        
        /// <remarks/>
        public event queryXCompletedEventHandler queryXCompleted;
        
        /// <remarks/>
        public event queryDSCompletedEventHandler queryDSCompleted;
        
        /// <remarks/>
        public event insertCompletedEventHandler insertCompleted;
        
        /// <remarks/>
        public event insertXCompletedEventHandler insertXCompleted;
        
        /// <remarks/>
        public event insertDSCompletedEventHandler insertDSCompleted;
        
        /// <remarks/>
        public event updateCompletedEventHandler updateCompleted;
        
        /// <remarks/>
        public event updateXCompletedEventHandler updateXCompleted;
        
        /// <remarks/>
        public event updateDSCompletedEventHandler updateDSCompleted;
        
        /// <remarks/>
        public event deleteCompletedEventHandler deleteCompleted;
        
        /// <remarks/>
        public event deleteXCompletedEventHandler deleteXCompleted;
        
        /// <remarks/>
        public event deleteDSCompletedEventHandler deleteDSCompleted;
        
        /// <remarks/>
        public event qdeleteCompletedEventHandler qdeleteCompleted;
        
        /// <remarks/>
        public event qdeleteXCompletedEventHandler qdeleteXCompleted;
        
        /// <remarks/>
        public event qdeleteDSCompletedEventHandler qdeleteDSCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/query", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlArrayItemAttribute("record", Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset", IsNullable=false)]
        public GenieKey_recordsettypeRecord[] query(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] returnFields, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] sortFields, string tbPassword) {
            object[] results = this.Invoke("query", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword});
            return ((GenieKey_recordsettypeRecord[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginquery(string queryString, string[] returnFields, string[] sortFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("query", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public GenieKey_recordsettypeRecord[] Endquery(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GenieKey_recordsettypeRecord[])(results[0]));
        }
        
        /// <remarks/>
        public void queryAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword) {
            this.queryAsync(queryString, returnFields, sortFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void queryAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword, object userState) {
            if ((this.queryOperationCompleted == null)) {
                this.queryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqueryOperationCompleted);
            }
            this.InvokeAsync("query", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, this.queryOperationCompleted, userState);
        }
        
        private void OnqueryOperationCompleted(object arg) {
            if ((this.queryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.queryCompleted(this, new queryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/queryX", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement queryX(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] returnFields, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] sortFields, string tbPassword) {
            object[] results = this.Invoke("queryX", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginqueryX(string queryString, string[] returnFields, string[] sortFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("queryX", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndqueryX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void queryXAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword) {
            this.queryXAsync(queryString, returnFields, sortFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void queryXAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword, object userState) {
            if ((this.queryXOperationCompleted == null)) {
                this.queryXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqueryXOperationCompleted);
            }
            this.InvokeAsync("queryX", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, this.queryXOperationCompleted, userState);
        }
        
        private void OnqueryXOperationCompleted(object arg) {
            if ((this.queryXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.queryXCompleted(this, new queryXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/queryDS", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement queryDS(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] returnFields, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] sortFields, string tbPassword) {
            object[] results = this.Invoke("queryDS", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginqueryDS(string queryString, string[] returnFields, string[] sortFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("queryDS", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndqueryDS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void queryDSAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword) {
            this.queryDSAsync(queryString, returnFields, sortFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void queryDSAsync(string queryString, string[] returnFields, string[] sortFields, string tbPassword, object userState) {
            if ((this.queryDSOperationCompleted == null)) {
                this.queryDSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqueryDSOperationCompleted);
            }
            this.InvokeAsync("queryDS", new object[] {
                        queryString,
                        returnFields,
                        sortFields,
                        tbPassword}, this.queryDSOperationCompleted, userState);
        }
        
        private void OnqueryDSOperationCompleted(object arg) {
            if ((this.queryDSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.queryDSCompleted(this, new queryDSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/insert", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GenieKey_resulttype insert([System.Xml.Serialization.XmlArrayItemAttribute("record", Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset", IsNullable=false)] GenieKey_recordsettypeRecord[] newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("insert", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Begininsert(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("insert", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public GenieKey_resulttype Endinsert(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public void insertAsync(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword) {
            this.insertAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void insertAsync(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.insertOperationCompleted == null)) {
                this.insertOperationCompleted = new System.Threading.SendOrPostCallback(this.OninsertOperationCompleted);
            }
            this.InvokeAsync("insert", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.insertOperationCompleted, userState);
        }
        
        private void OninsertOperationCompleted(object arg) {
            if ((this.insertCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.insertCompleted(this, new insertCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/insertX", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement insertX(System.Xml.XmlNode newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("insertX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegininsertX(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("insertX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndinsertX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void insertXAsync(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword) {
            this.insertXAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void insertXAsync(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.insertXOperationCompleted == null)) {
                this.insertXOperationCompleted = new System.Threading.SendOrPostCallback(this.OninsertXOperationCompleted);
            }
            this.InvokeAsync("insertX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.insertXOperationCompleted, userState);
        }
        
        private void OninsertXOperationCompleted(object arg) {
            if ((this.insertXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.insertXCompleted(this, new insertXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/insertDS", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement insertDS(System.Xml.XmlElement newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("insertDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegininsertDS(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("insertDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndinsertDS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void insertDSAsync(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword) {
            this.insertDSAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void insertDSAsync(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.insertDSOperationCompleted == null)) {
                this.insertDSOperationCompleted = new System.Threading.SendOrPostCallback(this.OninsertDSOperationCompleted);
            }
            this.InvokeAsync("insertDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.insertDSOperationCompleted, userState);
        }
        
        private void OninsertDSOperationCompleted(object arg) {
            if ((this.insertDSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.insertDSCompleted(this, new insertDSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/update", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GenieKey_resulttype update([System.Xml.Serialization.XmlArrayItemAttribute("record", Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset", IsNullable=false)] GenieKey_recordsettypeRecord[] newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("update", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginupdate(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("update", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public GenieKey_resulttype Endupdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public void updateAsync(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword) {
            this.updateAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void updateAsync(GenieKey_recordsettypeRecord[] newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.updateOperationCompleted == null)) {
                this.updateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateOperationCompleted);
            }
            this.InvokeAsync("update", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.updateOperationCompleted, userState);
        }
        
        private void OnupdateOperationCompleted(object arg) {
            if ((this.updateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateCompleted(this, new updateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/updateX", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement updateX(System.Xml.XmlNode newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("updateX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginupdateX(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndupdateX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void updateXAsync(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword) {
            this.updateXAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void updateXAsync(System.Xml.XmlNode newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.updateXOperationCompleted == null)) {
                this.updateXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateXOperationCompleted);
            }
            this.InvokeAsync("updateX", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.updateXOperationCompleted, userState);
        }
        
        private void OnupdateXOperationCompleted(object arg) {
            if ((this.updateXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateXCompleted(this, new updateXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/updateDS", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement updateDS(System.Xml.XmlElement newRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("updateDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginupdateDS(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndupdateDS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void updateDSAsync(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword) {
            this.updateDSAsync(newRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void updateDSAsync(System.Xml.XmlElement newRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.updateDSOperationCompleted == null)) {
                this.updateDSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateDSOperationCompleted);
            }
            this.InvokeAsync("updateDS", new object[] {
                        newRecords,
                        logFields,
                        tbPassword}, this.updateDSOperationCompleted, userState);
        }
        
        private void OnupdateDSOperationCompleted(object arg) {
            if ((this.updateDSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateDSCompleted(this, new updateDSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/delete", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GenieKey_resulttype delete([System.Xml.Serialization.XmlArrayItemAttribute("record", Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset", IsNullable=false)] GenieKey_recordsettypeRecord[] deleteRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("delete", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword});
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Begindelete(GenieKey_recordsettypeRecord[] deleteRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("delete", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public GenieKey_resulttype Enddelete(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public void deleteAsync(GenieKey_recordsettypeRecord[] deleteRecords, string[] logFields, string tbPassword) {
            this.deleteAsync(deleteRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void deleteAsync(GenieKey_recordsettypeRecord[] deleteRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.deleteOperationCompleted == null)) {
                this.deleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteOperationCompleted);
            }
            this.InvokeAsync("delete", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, this.deleteOperationCompleted, userState);
        }
        
        private void OndeleteOperationCompleted(object arg) {
            if ((this.deleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteCompleted(this, new deleteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/deleteX", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement deleteX(System.Xml.XmlNode deleteRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("deleteX", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindeleteX(System.Xml.XmlNode deleteRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteX", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EnddeleteX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void deleteXAsync(System.Xml.XmlNode deleteRecords, string[] logFields, string tbPassword) {
            this.deleteXAsync(deleteRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void deleteXAsync(System.Xml.XmlNode deleteRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.deleteXOperationCompleted == null)) {
                this.deleteXOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteXOperationCompleted);
            }
            this.InvokeAsync("deleteX", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, this.deleteXOperationCompleted, userState);
        }
        
        private void OndeleteXOperationCompleted(object arg) {
            if ((this.deleteXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteXCompleted(this, new deleteXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/deleteDS", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement deleteDS(System.Xml.XmlElement deleteRecords, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("deleteDS", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegindeleteDS(System.Xml.XmlElement deleteRecords, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteDS", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EnddeleteDS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void deleteDSAsync(System.Xml.XmlElement deleteRecords, string[] logFields, string tbPassword) {
            this.deleteDSAsync(deleteRecords, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void deleteDSAsync(System.Xml.XmlElement deleteRecords, string[] logFields, string tbPassword, object userState) {
            if ((this.deleteDSOperationCompleted == null)) {
                this.deleteDSOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeleteDSOperationCompleted);
            }
            this.InvokeAsync("deleteDS", new object[] {
                        deleteRecords,
                        logFields,
                        tbPassword}, this.deleteDSOperationCompleted, userState);
        }
        
        private void OndeleteDSOperationCompleted(object arg) {
            if ((this.deleteDSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deleteDSCompleted(this, new deleteDSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/qdelete", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GenieKey_resulttype qdelete(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("qdelete", new object[] {
                        queryString,
                        logFields,
                        tbPassword});
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginqdelete(string queryString, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("qdelete", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public GenieKey_resulttype Endqdelete(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GenieKey_resulttype)(results[0]));
        }
        
        /// <remarks/>
        public void qdeleteAsync(string queryString, string[] logFields, string tbPassword) {
            this.qdeleteAsync(queryString, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void qdeleteAsync(string queryString, string[] logFields, string tbPassword, object userState) {
            if ((this.qdeleteOperationCompleted == null)) {
                this.qdeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqdeleteOperationCompleted);
            }
            this.InvokeAsync("qdelete", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, this.qdeleteOperationCompleted, userState);
        }
        
        private void OnqdeleteOperationCompleted(object arg) {
            if ((this.qdeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.qdeleteCompleted(this, new qdeleteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/qdeleteX", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement qdeleteX(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("qdeleteX", new object[] {
                        queryString,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginqdeleteX(string queryString, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("qdeleteX", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndqdeleteX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void qdeleteXAsync(string queryString, string[] logFields, string tbPassword) {
            this.qdeleteXAsync(queryString, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void qdeleteXAsync(string queryString, string[] logFields, string tbPassword, object userState) {
            if ((this.qdeleteXOperationCompleted == null)) {
                this.qdeleteXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqdeleteXOperationCompleted);
            }
            this.InvokeAsync("qdeleteX", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, this.qdeleteXOperationCompleted, userState);
        }
        
        private void OnqdeleteXOperationCompleted(object arg) {
            if ((this.qdeleteXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.qdeleteXCompleted(this, new qdeleteXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.evdanix.com/webpublisher/soap/qdeleteDS", RequestNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", ResponseNamespace="http://www.evdanix.com/webpublisher/GenieKey_SOAP", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlElement qdeleteDS(string queryString, [System.Xml.Serialization.XmlArrayItemAttribute("fieldname", IsNullable=false)] string[] logFields, string tbPassword) {
            object[] results = this.Invoke("qdeleteDS", new object[] {
                        queryString,
                        logFields,
                        tbPassword});
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginqdeleteDS(string queryString, string[] logFields, string tbPassword, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("qdeleteDS", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Xml.XmlElement EndqdeleteDS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Xml.XmlElement)(results[0]));
        }
        
        /// <remarks/>
        public void qdeleteDSAsync(string queryString, string[] logFields, string tbPassword) {
            this.qdeleteDSAsync(queryString, logFields, tbPassword, null);
        }
        
        /// <remarks/>
        public void qdeleteDSAsync(string queryString, string[] logFields, string tbPassword, object userState) {
            if ((this.qdeleteDSOperationCompleted == null)) {
                this.qdeleteDSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnqdeleteDSOperationCompleted);
            }
            this.InvokeAsync("qdeleteDS", new object[] {
                        queryString,
                        logFields,
                        tbPassword}, this.qdeleteDSOperationCompleted, userState);
        }
        
        private void OnqdeleteDSOperationCompleted(object arg) {
            if ((this.qdeleteDSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.qdeleteDSCompleted(this, new qdeleteDSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void queryCompletedEventHandler(object sender, queryCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class queryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal queryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GenieKey_recordsettypeRecord[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GenieKey_recordsettypeRecord[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void queryXCompletedEventHandler(object sender, queryXCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class queryXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal queryXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void queryDSCompletedEventHandler(object sender, queryDSCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class queryDSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal queryDSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void insertCompletedEventHandler(object sender, insertCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class insertCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal insertCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GenieKey_resulttype Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GenieKey_resulttype)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void insertXCompletedEventHandler(object sender, insertXCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class insertXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal insertXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void insertDSCompletedEventHandler(object sender, insertDSCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class insertDSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal insertDSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void updateCompletedEventHandler(object sender, updateCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class updateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal updateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GenieKey_resulttype Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GenieKey_resulttype)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void updateXCompletedEventHandler(object sender, updateXCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class updateXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal updateXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void updateDSCompletedEventHandler(object sender, updateDSCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class updateDSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal updateDSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void deleteCompletedEventHandler(object sender, deleteCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class deleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GenieKey_resulttype Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GenieKey_resulttype)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void deleteXCompletedEventHandler(object sender, deleteXCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class deleteXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void deleteDSCompletedEventHandler(object sender, deleteDSCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class deleteDSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal deleteDSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void qdeleteCompletedEventHandler(object sender, qdeleteCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class qdeleteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal qdeleteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GenieKey_resulttype Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GenieKey_resulttype)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void qdeleteXCompletedEventHandler(object sender, qdeleteXCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class qdeleteXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal qdeleteXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void qdeleteDSCompletedEventHandler(object sender, qdeleteDSCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class qdeleteDSCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal qdeleteDSCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public System.Xml.XmlElement Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlElement)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
