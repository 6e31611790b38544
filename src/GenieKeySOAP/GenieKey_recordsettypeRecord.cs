namespace Evdanix.Genie.GenieKeySOAP {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.evdanix.com/webpublisher/schemas/GenieKey_recordset")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GenieKey_recordsettypeRecord {
        
        private string keyIDField;
        
        private string keyTypeField;
        
        private string keyRoleNameField;
        
        private string keyRoleLoginField;
        
        private string keyRolePasswordField;
        
        private string keyUserNameField;
        
        private string keyUserPasswordField;
        
        private string keyUserGroupField;
        
        private string keyUserRoleField;
        
        private string keyGroupNameField;
        
        private string keyGroupRoleField;
        
        private string keyGroupPswBORRField;
        
        private string keyGroupPswCATField;
        
        private string keyGroupPswILLField;
        
        private string keyGroupPswILNField;
        
        private string keyGroupPswITEMField;
        
        private string keyGroupPswLOANField;
        
        private string keyGroupPswORDField;
        
        private string keyGroupPswRESField;
        
        private string keyGroupPswSERField;
        
        private string keyGroupPswSUPPField;
        
        private string keyGroupConstraintField;
        
        private string keyDateCreatedField;
        
        private string keyDateModifiedField;
        
        private string keyBorrIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyID {
            get {
                return this.keyIDField;
            }
            set {
                this.keyIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyType {
            get {
                return this.keyTypeField;
            }
            set {
                this.keyTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyRoleName {
            get {
                return this.keyRoleNameField;
            }
            set {
                this.keyRoleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyRoleLogin {
            get {
                return this.keyRoleLoginField;
            }
            set {
                this.keyRoleLoginField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyRolePassword {
            get {
                return this.keyRolePasswordField;
            }
            set {
                this.keyRolePasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyUserName {
            get {
                return this.keyUserNameField;
            }
            set {
                this.keyUserNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyUserPassword {
            get {
                return this.keyUserPasswordField;
            }
            set {
                this.keyUserPasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyUserGroup {
            get {
                return this.keyUserGroupField;
            }
            set {
                this.keyUserGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyUserRole {
            get {
                return this.keyUserRoleField;
            }
            set {
                this.keyUserRoleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupName {
            get {
                return this.keyGroupNameField;
            }
            set {
                this.keyGroupNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupRole {
            get {
                return this.keyGroupRoleField;
            }
            set {
                this.keyGroupRoleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswBORR {
            get {
                return this.keyGroupPswBORRField;
            }
            set {
                this.keyGroupPswBORRField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswCAT {
            get {
                return this.keyGroupPswCATField;
            }
            set {
                this.keyGroupPswCATField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswILL {
            get {
                return this.keyGroupPswILLField;
            }
            set {
                this.keyGroupPswILLField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswILN {
            get {
                return this.keyGroupPswILNField;
            }
            set {
                this.keyGroupPswILNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswITEM {
            get {
                return this.keyGroupPswITEMField;
            }
            set {
                this.keyGroupPswITEMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswLOAN {
            get {
                return this.keyGroupPswLOANField;
            }
            set {
                this.keyGroupPswLOANField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswORD {
            get {
                return this.keyGroupPswORDField;
            }
            set {
                this.keyGroupPswORDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswRES {
            get {
                return this.keyGroupPswRESField;
            }
            set {
                this.keyGroupPswRESField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswSER {
            get {
                return this.keyGroupPswSERField;
            }
            set {
                this.keyGroupPswSERField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupPswSUPP {
            get {
                return this.keyGroupPswSUPPField;
            }
            set {
                this.keyGroupPswSUPPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyGroupConstraint {
            get {
                return this.keyGroupConstraintField;
            }
            set {
                this.keyGroupConstraintField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyDateCreated {
            get {
                return this.keyDateCreatedField;
            }
            set {
                this.keyDateCreatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyDateModified {
            get {
                return this.keyDateModifiedField;
            }
            set {
                this.keyDateModifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string KeyBorrID {
            get {
                return this.keyBorrIDField;
            }
            set {
                this.keyBorrIDField = value;
            }
        }
    }
}
