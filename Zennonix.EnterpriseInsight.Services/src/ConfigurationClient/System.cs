namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public class AgentStatistic : DbObject {
        
        private string annexKeyField;
        
        private string annexSectionField;
        
        private ConfigurationInformation configurationField;
        
        private string dataColumnField;
        
        private DataSource dataSourceField;
        
        private bool disabledField;
        
        private bool disabledFieldSpecified;
        
        private string divZeroValueField;
        
        private int elementIdField;
        
        private EmpathyAgentInfo empathyAgentInfoField;
        
        private string extensionsKeyField;
        
        private string formulaField;
        
        private string insightServerDataField;
        
        private string insightServerQueryField;
        
        private string mediaTypeField;
        
        private string queryColumnField;
        
        private string reasonKeyField;
        
        private string reasonTextsField;
        
        private string skillField;
        
        private StateInformation stateField;
        
        private TargetInformation targetField;
        
        private int tendencyIntervalField;
        
        private string thresholdDivZeroValueField;
        
        private string thresholdFormulaField;
        
        private ThresholdMode thresholdModeField;
        
        private ViewFormat viewFormatField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AnnexKey {
            get {
                return this.annexKeyField;
            }
            set {
                this.annexKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string AnnexSection {
            get {
                return this.annexSectionField;
            }
            set {
                this.annexSectionField = value;
            }
        }
        
        public ConfigurationInformation Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DataColumn {
            get {
                return this.dataColumnField;
            }
            set {
                this.dataColumnField = value;
            }
        }
        
        public DataSource DataSource {
            get {
                return this.dataSourceField;
            }
            set {
                this.dataSourceField = value;
            }
        }
        
        public bool Disabled {
            get {
                return this.disabledField;
            }
            set {
                this.disabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified {
            get {
                return this.disabledFieldSpecified;
            }
            set {
                this.disabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DivZeroValue {
            get {
                return this.divZeroValueField;
            }
            set {
                this.divZeroValueField = value;
            }
        }
        
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        public EmpathyAgentInfo EmpathyAgentInfo {
            get {
                return this.empathyAgentInfoField;
            }
            set {
                this.empathyAgentInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ExtensionsKey {
            get {
                return this.extensionsKeyField;
            }
            set {
                this.extensionsKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Formula {
            get {
                return this.formulaField;
            }
            set {
                this.formulaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerData {
            get {
                return this.insightServerDataField;
            }
            set {
                this.insightServerDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerQuery {
            get {
                return this.insightServerQueryField;
            }
            set {
                this.insightServerQueryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MediaType {
            get {
                return this.mediaTypeField;
            }
            set {
                this.mediaTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string QueryColumn {
            get {
                return this.queryColumnField;
            }
            set {
                this.queryColumnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ReasonKey {
            get {
                return this.reasonKeyField;
            }
            set {
                this.reasonKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ReasonTexts {
            get {
                return this.reasonTextsField;
            }
            set {
                this.reasonTextsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Skill {
            get {
                return this.skillField;
            }
            set {
                this.skillField = value;
            }
        }
        
        public StateInformation State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        public TargetInformation Target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        public int TendencyInterval {
            get {
                return this.tendencyIntervalField;
            }
            set {
                this.tendencyIntervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ThresholdDivZeroValue {
            get {
                return this.thresholdDivZeroValueField;
            }
            set {
                this.thresholdDivZeroValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ThresholdFormula {
            get {
                return this.thresholdFormulaField;
            }
            set {
                this.thresholdFormulaField = value;
            }
        }
        
        public ThresholdMode ThresholdMode {
            get {
                return this.thresholdModeField;
            }
            set {
                this.thresholdModeField = value;
            }
        }
        
        public ViewFormat ViewFormat {
            get {
                return this.viewFormatField;
            }
            set {
                this.viewFormatField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public class Statistic : DbObject {
        
        private AggregationMode aggregateHierarchyField;
        
        private AggregationMode aggregateSkillLevelField;
        
        private string dataColumnField;
        
        private DataSource dataSourceField;
        
        private bool disabledField;
        
        private bool disabledFieldSpecified;
        
        private string divZeroValueField;
        
        private int elementIdField;
        
        private EmpathyGroupInfo empathyGroupInfoField;
        
        private EmpathyQueueInfo empathyQueueInfoField;
        
        private int filterLevelField;
        
        private string filterNameField;
        
        private int filteredStatisticIdField;
        
        private string forecastIdField;
        
        private string formulaField;
        
        private string genesysFilterField;
        
        private string genesysStatisticField;
        
        private string genesysTimerangeField;
        
        private string insightServerDataField;
        
        private string insightServerIntervalField;
        
        private string insightServerQueryField;
        
        private string insightServerSourceField;
        
        private IntradayMode intradayField;
        
        private string mediaTypeField;
        
        private string queryColumnField;
        
        private string stateValueField;
        
        private int tendencyIntervalField;
        
        private string thresholdDivZeroValueField;
        
        private string thresholdFormulaField;
        
        private ThresholdMode thresholdModeField;
        
        private ViewFormat viewFormatField;
        
        private Visibility visibilityField;
        
        public AggregationMode AggregateHierarchy {
            get {
                return this.aggregateHierarchyField;
            }
            set {
                this.aggregateHierarchyField = value;
            }
        }
        
        public AggregationMode AggregateSkillLevel {
            get {
                return this.aggregateSkillLevelField;
            }
            set {
                this.aggregateSkillLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DataColumn {
            get {
                return this.dataColumnField;
            }
            set {
                this.dataColumnField = value;
            }
        }
        
        public DataSource DataSource {
            get {
                return this.dataSourceField;
            }
            set {
                this.dataSourceField = value;
            }
        }
        
        public bool Disabled {
            get {
                return this.disabledField;
            }
            set {
                this.disabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisabledSpecified {
            get {
                return this.disabledFieldSpecified;
            }
            set {
                this.disabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string DivZeroValue {
            get {
                return this.divZeroValueField;
            }
            set {
                this.divZeroValueField = value;
            }
        }
        
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        public EmpathyGroupInfo EmpathyGroupInfo {
            get {
                return this.empathyGroupInfoField;
            }
            set {
                this.empathyGroupInfoField = value;
            }
        }
        
        public EmpathyQueueInfo EmpathyQueueInfo {
            get {
                return this.empathyQueueInfoField;
            }
            set {
                this.empathyQueueInfoField = value;
            }
        }
        
        public int FilterLevel {
            get {
                return this.filterLevelField;
            }
            set {
                this.filterLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string FilterName {
            get {
                return this.filterNameField;
            }
            set {
                this.filterNameField = value;
            }
        }
        
        public int FilteredStatisticId {
            get {
                return this.filteredStatisticIdField;
            }
            set {
                this.filteredStatisticIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ForecastId {
            get {
                return this.forecastIdField;
            }
            set {
                this.forecastIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Formula {
            get {
                return this.formulaField;
            }
            set {
                this.formulaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GenesysFilter {
            get {
                return this.genesysFilterField;
            }
            set {
                this.genesysFilterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GenesysStatistic {
            get {
                return this.genesysStatisticField;
            }
            set {
                this.genesysStatisticField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string GenesysTimerange {
            get {
                return this.genesysTimerangeField;
            }
            set {
                this.genesysTimerangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerData {
            get {
                return this.insightServerDataField;
            }
            set {
                this.insightServerDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerInterval {
            get {
                return this.insightServerIntervalField;
            }
            set {
                this.insightServerIntervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerQuery {
            get {
                return this.insightServerQueryField;
            }
            set {
                this.insightServerQueryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string InsightServerSource {
            get {
                return this.insightServerSourceField;
            }
            set {
                this.insightServerSourceField = value;
            }
        }
        
        public IntradayMode Intraday {
            get {
                return this.intradayField;
            }
            set {
                this.intradayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string MediaType {
            get {
                return this.mediaTypeField;
            }
            set {
                this.mediaTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string QueryColumn {
            get {
                return this.queryColumnField;
            }
            set {
                this.queryColumnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StateValue {
            get {
                return this.stateValueField;
            }
            set {
                this.stateValueField = value;
            }
        }
        
        public int TendencyInterval {
            get {
                return this.tendencyIntervalField;
            }
            set {
                this.tendencyIntervalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ThresholdDivZeroValue {
            get {
                return this.thresholdDivZeroValueField;
            }
            set {
                this.thresholdDivZeroValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ThresholdFormula {
            get {
                return this.thresholdFormulaField;
            }
            set {
                this.thresholdFormulaField = value;
            }
        }
        
        public ThresholdMode ThresholdMode {
            get {
                return this.thresholdModeField;
            }
            set {
                this.thresholdModeField = value;
            }
        }
        
        public ViewFormat ViewFormat {
            get {
                return this.viewFormatField;
            }
            set {
                this.viewFormatField = value;
            }
        }
        
        public Visibility Visibility {
            get {
                return this.visibilityField;
            }
            set {
                this.visibilityField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public class Holiday : DbObject {
        
        private string daysField;
        
        private string endTimeField;
        
        private int parentIdField;
        
        private int sortIndexField;
        
        private string startTimeField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Days {
            get {
                return this.daysField;
            }
            set {
                this.daysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string EndTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }
        
        public int ParentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
        
        public int SortIndex {
            get {
                return this.sortIndexField;
            }
            set {
                this.sortIndexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string StartTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public class Profile : DbObject {
        
        private int elementIdField;
        
        private string statisticsField;
        
        public int ElementId {
            get {
                return this.elementIdField;
            }
            set {
                this.elementIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Statistics {
            get {
                return this.statisticsField;
            }
            set {
                this.statisticsField = value;
            }
        }
    }
}
