namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public enum AttachedDataType {
        
        /// <remarks/>
        DataElement,
        
        /// <remarks/>
        Division,
        
        /// <remarks/>
        ForecastGroup,
        
        /// <remarks/>
        ForecastGroupGrouping,
        
        /// <remarks/>
        Location,
        
        /// <remarks/>
        Operation,
        
        /// <remarks/>
        OrgUnit,
        
        /// <remarks/>
        Service,
        
        /// <remarks/>
        Team,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public enum Visibility {
        
        /// <remarks/>
        Visible,
        
        /// <remarks/>
        Hidden,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.contactcenter.example/wsdl/ei")]
    public enum TendencyMode {
        
        /// <remarks/>
        None,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public enum ThresholdMode {
        
        /// <remarks/>
        None,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public enum ViewFormat {
        
        /// <remarks/>
        Default,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public enum DataSource {
        
        /// <remarks/>
        Default,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public enum AggregationMode {
        
        /// <remarks/>
        None,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public enum IntradayMode {
        
        /// <remarks/>
        None,
    }
}
