namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ProfileQuery {
        
        private int elementIdField;
        
        private string nameField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class TeamQuery {
        
        private int forecastGroupIdField;
        
        private int teamIdField;
        
        /// <remarks/>
        public int ForecastGroupId {
            get {
                return this.forecastGroupIdField;
            }
            set {
                this.forecastGroupIdField = value;
            }
        }
        
        /// <remarks/>
        public int TeamId {
            get {
                return this.teamIdField;
            }
            set {
                this.teamIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class AttachedDataQuery {
        
        private AttachedDataType dataTypeField;
        
        private int elementIdField;
        
        /// <remarks/>
        public AttachedDataType DataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
            }
        }
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class StatisticDataQuery {
        
        private int elementIdField;
        
        private int statisticIdField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public int StatisticId {
            get {
                return this.statisticIdField;
            }
            set {
                this.statisticIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ThresholdQuery {
        
        private int elementIdField;
        
        private int statisticIdField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public int StatisticId {
            get {
                return this.statisticIdField;
            }
            set {
                this.statisticIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class StatisticQuery {
        
        private int elementIdField;
        
        private bool includeReadOnlyField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public bool IncludeReadOnly {
            get {
                return this.includeReadOnlyField;
            }
            set {
                this.includeReadOnlyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ElementQuery {
        
        private int idField;

        private int parentIdField;

        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        public int ParentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class HolidayQuery {
        
        private int idField;
        
        /// <remarks/>
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class Enumeration {
        
        private string cultureField;
        
        private string nameField;
        
        private int numberField;
        
        private string typeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Culture {
            get {
                return this.cultureField;
            }
            set {
                this.cultureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public int Number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class SaveResponse {
        
        private System.DateTime createdField;
        
        private string createdByField;
        
        private System.DateTime modifiedField;
        
        private string modifiedByField;
        
        private int objectIdField;
        
        /// <remarks/>
        public System.DateTime Created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CreatedBy {
            get {
                return this.createdByField;
            }
            set {
                this.createdByField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime Modified {
            get {
                return this.modifiedField;
            }
            set {
                this.modifiedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ModifiedBy {
            get {
                return this.modifiedByField;
            }
            set {
                this.modifiedByField = value;
            }
        }
        
        /// <remarks/>
        public int ObjectId {
            get {
                return this.objectIdField;
            }
            set {
                this.objectIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ServiceData))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(OperationData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ForecastGroupGroupingData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ForecastGroupData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrgUnitData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TeamData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LocationData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DivisionData))]
    public partial class AttachedData : DbObject {
        
        private int elementIdField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class TeamData : AttachedData {
        
        private string agentGroupCustomField;
        
        private string agentGroupFilterField;
        
        private string agentGroupNameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroupCustom {
            get {
                return this.agentGroupCustomField;
            }
            set {
                this.agentGroupCustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroupFilter {
            get {
                return this.agentGroupFilterField;
            }
            set {
                this.agentGroupFilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroupName {
            get {
                return this.agentGroupNameField;
            }
            set {
                this.agentGroupNameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class DivisionData : AttachedData {
        
        private string assignedQueuesField;

        private string forecastIdField;

        private Visibility teamVisibilityField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AssignedQueues {
            get {
                return this.assignedQueuesField;
            }
            set {
                this.assignedQueuesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ForecastId {
            get {
                return this.forecastIdField;
            }
            set {
                this.forecastIdField = value;
            }
        }
        
        /// <remarks/>
        public Visibility TeamVisibility {
            get {
                return this.teamVisibilityField;
            }
            set {
                this.teamVisibilityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class OperationData : AttachedData {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ServiceData : AttachedData {
        
        private string agentGroup1CustomField;
        
        private string agentGroup1FilterField;
        
        private string agentGroup1NameField;
        
        private string agentGroup2CustomField;
        
        private string agentGroup2FilterField;
        
        private string agentGroup2NameField;
        
        private string agentGroup3CustomField;
        
        private string agentGroup3FilterField;
        
        private string agentGroup3NameField;
        
        private string agentGroup4CustomField;
        
        private string agentGroup4FilterField;
        
        private string agentGroup4NameField;
        
        private string agentGroup5CustomField;
        
        private string agentGroup5FilterField;
        
        private string agentGroup5NameField;
        
        private string agentGroup6CustomField;
        
        private string agentGroup6FilterField;
        
        private string agentGroup6NameField;
        
        private string agentGroup7CustomField;
        
        private string agentGroup7FilterField;
        
        private string agentGroup7NameField;
        
        private string agentGroup8CustomField;
        
        private string agentGroup8FilterField;
        
        private string agentGroup8NameField;
        
        private string queue1CustomField;
        
        private string queue1FilterField;
        
        private string queue1NameField;
        
        private string queue2CustomField;
        
        private string queue2FilterField;
        
        private string queue2NameField;
        
        private string queue3CustomField;
        
        private string queue3FilterField;
        
        private string queue3NameField;
        
        private string queue4CustomField;
        
        private string queue4FilterField;
        
        private string queue4NameField;
        
        private string queue5CustomField;
        
        private string queue5FilterField;
        
        private string queue5NameField;
        
        private string queue6CustomField;
        
        private string queue6FilterField;
        
        private string queue6NameField;
        
        private string queue7CustomField;
        
        private string queue7FilterField;
        
        private string queue7NameField;
        
        private string queue8CustomField;
        
        private string queue8FilterField;
        
        private string queue8NameField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup1Custom {
            get {
                return this.agentGroup1CustomField;
            }
            set {
                this.agentGroup1CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup1Filter {
            get {
                return this.agentGroup1FilterField;
            }
            set {
                this.agentGroup1FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup1Name {
            get {
                return this.agentGroup1NameField;
            }
            set {
                this.agentGroup1NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup2Custom {
            get {
                return this.agentGroup2CustomField;
            }
            set {
                this.agentGroup2CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup2Filter {
            get {
                return this.agentGroup2FilterField;
            }
            set {
                this.agentGroup2FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup2Name {
            get {
                return this.agentGroup2NameField;
            }
            set {
                this.agentGroup2NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup3Custom {
            get {
                return this.agentGroup3CustomField;
            }
            set {
                this.agentGroup3CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup3Filter {
            get {
                return this.agentGroup3FilterField;
            }
            set {
                this.agentGroup3FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup3Name {
            get {
                return this.agentGroup3NameField;
            }
            set {
                this.agentGroup3NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup4Custom {
            get {
                return this.agentGroup4CustomField;
            }
            set {
                this.agentGroup4CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup4Filter {
            get {
                return this.agentGroup4FilterField;
            }
            set {
                this.agentGroup4FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup4Name {
            get {
                return this.agentGroup4NameField;
            }
            set {
                this.agentGroup4NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup5Custom {
            get {
                return this.agentGroup5CustomField;
            }
            set {
                this.agentGroup5CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup5Filter {
            get {
                return this.agentGroup5FilterField;
            }
            set {
                this.agentGroup5FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup5Name {
            get {
                return this.agentGroup5NameField;
            }
            set {
                this.agentGroup5NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup6Custom {
            get {
                return this.agentGroup6CustomField;
            }
            set {
                this.agentGroup6CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup6Filter {
            get {
                return this.agentGroup6FilterField;
            }
            set {
                this.agentGroup6FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup6Name {
            get {
                return this.agentGroup6NameField;
            }
            set {
                this.agentGroup6NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup7Custom {
            get {
                return this.agentGroup7CustomField;
            }
            set {
                this.agentGroup7CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup7Filter {
            get {
                return this.agentGroup7FilterField;
            }
            set {
                this.agentGroup7FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup7Name {
            get {
                return this.agentGroup7NameField;
            }
            set {
                this.agentGroup7NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup8Custom {
            get {
                return this.agentGroup8CustomField;
            }
            set {
                this.agentGroup8CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup8Filter {
            get {
                return this.agentGroup8FilterField;
            }
            set {
                this.agentGroup8FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentGroup8Name {
            get {
                return this.agentGroup8NameField;
            }
            set {
                this.agentGroup8NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue1Custom {
            get {
                return this.queue1CustomField;
            }
            set {
                this.queue1CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue1Filter {
            get {
                return this.queue1FilterField;
            }
            set {
                this.queue1FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue1Name {
            get {
                return this.queue1NameField;
            }
            set {
                this.queue1NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue2Custom {
            get {
                return this.queue2CustomField;
            }
            set {
                this.queue2CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue2Filter {
            get {
                return this.queue2FilterField;
            }
            set {
                this.queue2FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue2Name {
            get {
                return this.queue2NameField;
            }
            set {
                this.queue2NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue3Custom {
            get {
                return this.queue3CustomField;
            }
            set {
                this.queue3CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue3Filter {
            get {
                return this.queue3FilterField;
            }
            set {
                this.queue3FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue3Name {
            get {
                return this.queue3NameField;
            }
            set {
                this.queue3NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue4Custom {
            get {
                return this.queue4CustomField;
            }
            set {
                this.queue4CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue4Filter {
            get {
                return this.queue4FilterField;
            }
            set {
                this.queue4FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue4Name {
            get {
                return this.queue4NameField;
            }
            set {
                this.queue4NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue5Custom {
            get {
                return this.queue5CustomField;
            }
            set {
                this.queue5CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue5Filter {
            get {
                return this.queue5FilterField;
            }
            set {
                this.queue5FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue5Name {
            get {
                return this.queue5NameField;
            }
            set {
                this.queue5NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue6Custom {
            get {
                return this.queue6CustomField;
            }
            set {
                this.queue6CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue6Filter {
            get {
                return this.queue6FilterField;
            }
            set {
                this.queue6FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue6Name {
            get {
                return this.queue6NameField;
            }
            set {
                this.queue6NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue7Custom {
            get {
                return this.queue7CustomField;
            }
            set {
                this.queue7CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue7Filter {
            get {
                return this.queue7FilterField;
            }
            set {
                this.queue7FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue7Name {
            get {
                return this.queue7NameField;
            }
            set {
                this.queue7NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue8Custom {
            get {
                return this.queue8CustomField;
            }
            set {
                this.queue8CustomField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue8Filter {
            get {
                return this.queue8FilterField;
            }
            set {
                this.queue8FilterField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Queue8Name {
            get {
                return this.queue8NameField;
            }
            set {
                this.queue8NameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ForecastGroupData : AttachedData {
        
        private string assignedQueuesField;
        
        private string forecastIdField;
        
        private Visibility serviceVisibilityField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AssignedQueues {
            get {
                return this.assignedQueuesField;
            }
            set {
                this.assignedQueuesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ForecastId {
            get {
                return this.forecastIdField;
            }
            set {
                this.forecastIdField = value;
            }
        }
        
        /// <remarks/>
        public Visibility ServiceVisibility {
            get {
                return this.serviceVisibilityField;
            }
            set {
                this.serviceVisibilityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class ForecastGroupGroupingData : AttachedData {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class OrgUnitData : AttachedData {
        
        private string agentKeyColumnsField;
        
        private string agentStateStatisticField;
        
        private string insightServerSourceField;
        
        private string targetStateStatisticField;
        
        private int updateFrequencyField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentKeyColumns {
            get {
                return this.agentKeyColumnsField;
            }
            set {
                this.agentKeyColumnsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AgentStateStatistic {
            get {
                return this.agentStateStatisticField;
            }
            set {
                this.agentStateStatisticField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerSource {
            get {
                return this.insightServerSourceField;
            }
            set {
                this.insightServerSourceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TargetStateStatistic {
            get {
                return this.targetStateStatisticField;
            }
            set {
                this.targetStateStatisticField = value;
            }
        }
        
        /// <remarks/>
        public int UpdateFrequency {
            get {
                return this.updateFrequencyField;
            }
            set {
                this.updateFrequencyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class LocationData : AttachedData {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class StatisticData : DbObject {
        
        private int elementIdField;
        
        private int statisticIdField;
        
        private Visibility visibilityField;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public int StatisticId {
            get {
                return this.statisticIdField;
            }
            set {
                this.statisticIdField = value;
            }
        }
        
        /// <remarks/>
        public Visibility Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class AgentThreshold : DbObject {
        
        private int elementIdField;
        
        private int statisticIdField;
        
        private float tendencyField;
        
        private TendencyMode tendencyModeField;
        
        private string timesField;
        
        private float value1Field;
        
        private float value2Field;
        
        private float value3Field;
        
        private float value4Field;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public int StatisticId {
            get {
                return this.statisticIdField;
            }
            set {
                this.statisticIdField = value;
            }
        }
        
        /// <remarks/>
        public float Tendency {
            get {
                return this.tendencyField;
            }
            set {
                this.tendencyField = value;
            }
        }
        
        /// <remarks/>
        public TendencyMode TendencyMode {
            get {
                return this.tendencyModeField;
            }
            set {
                this.tendencyModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Times {
            get {
                return this.timesField;
            }
            set {
                this.timesField = value;
            }
        }
        
        /// <remarks/>
        public float Value1 {
            get {
                return this.value1Field;
            }
            set {
                this.value1Field = value;
            }
        }
        
        /// <remarks/>
        public float Value2 {
            get {
                return this.value2Field;
            }
            set {
                this.value2Field = value;
            }
        }
        
        /// <remarks/>
        public float Value3 {
            get {
                return this.value3Field;
            }
            set {
                this.value3Field = value;
            }
        }
        
        /// <remarks/>
        public float Value4 {
            get {
                return this.value4Field;
            }
            set {
                this.value4Field = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public partial class Threshold : DbObject {
        
        private int elementIdField;
        
        private int statisticIdField;
        
        private float tendencyField;
        
        private TendencyMode tendencyModeField;
        
        private string timesField;
        
        private float value1Field;
        
        private float value2Field;
        
        private float value3Field;
        
        private float value4Field;
        
        /// <remarks/>
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        /// <remarks/>
        public int StatisticId {
            get {
                return this.statisticIdField;
            }
            set {
                this.statisticIdField = value;
            }
        }
        
        /// <remarks/>
        public float Tendency {
            get {
                return this.tendencyField;
            }
            set {
                this.tendencyField = value;
            }
        }
        
        /// <remarks/>
        public TendencyMode TendencyMode {
            get {
                return this.tendencyModeField;
            }
            set {
                this.tendencyModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Times {
            get {
                return this.timesField;
            }
            set {
                this.timesField = value;
            }
        }
        
        /// <remarks/>
        public float Value1 {
            get {
                return this.value1Field;
            }
            set {
                this.value1Field = value;
            }
        }
        
        /// <remarks/>
        public float Value2 {
            get {
                return this.value2Field;
            }
            set {
                this.value2Field = value;
            }
        }
        
        /// <remarks/>
        public float Value3 {
            get {
                return this.value3Field;
            }
            set {
                this.value3Field = value;
            }
        }
        
        /// <remarks/>
        public float Value4 {
            get {
                return this.value4Field;
            }
            set {
                this.value4Field = value;
            }
        }
    }
}
