namespace Evdanix.Genie.GenieKeySOAP {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_result")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GenieKey_resulttype {

        private GenieKey_resulttypeSummary summaryField;

        private GenieKey_resulttypeRecord[] recordField;

        public GenieKey_resulttypeSummary summary {
            get {
                return this.summaryField;
            }
            set {
                this.summaryField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("record")]
        public GenieKey_resulttypeRecord[] record {
            get {
                return this.recordField;
            }
            set {
                this.recordField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_result")]
    public class GenieKey_resulttypeSummary {
        
        private string succeededField;
        
        private string failedField;
        
        private string amendedField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string succeeded {
            get {
                return this.succeededField;
            }
            set {
                this.succeededField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string failed {
            get {
                return this.failedField;
            }
            set {
                this.failedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
        public string amended {
            get {
                return this.amendedField;
            }
            set {
                this.amendedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_result")]
    public class GenieKey_resulttypeRecord {
        
        private string @__resultField;
        
        private string @__errorTextField;
        
        private string keyIDField;
        
        public string @__result {
            get {
                return this.@__resultField;
            }
            set {
                this.@__resultField = value;
            }
        }
        
        public string @__errorText {
            get {
                return this.@__errorTextField;
            }
            set {
                this.@__errorTextField = value;
            }
        }
        
        public string KeyID {
            get {
                return this.keyIDField;
            }
            set {
                this.keyIDField = value;
            }
        }
    }
}
