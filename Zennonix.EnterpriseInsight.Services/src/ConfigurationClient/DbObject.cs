namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TeamData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocationData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Holiday))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Profile))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OperationData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AttachedData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ForecastGroupData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ForecastGroupGroupingData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrgUnitData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DivisionData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StatisticData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AgentThreshold))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Threshold))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AgentStatistic))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Statistic))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Element))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public class DbObject {
        
        private System.DateTime createdField;
        
        private string createdByField;
        
        private string descriptionField;
        
        private int idField;
        
        private System.DateTime modifiedField;
        
        private string modifiedByField;
        
        private string nameField;
        
        public System.DateTime Created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public System.DateTime Modified {
            get {
                return this.modifiedField;
            }
            set {
                this.modifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ModifiedBy {
            get {
                return this.modifiedByField;
            }
            set {
                this.modifiedByField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
