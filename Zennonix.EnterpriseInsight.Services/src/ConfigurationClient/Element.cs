namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5485")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.soldenex.com/wsdl/ei")]
    public partial class Element : DbObject {
        
        private int parentIdField;
        
        // Created here, so elements read from the wire have it too.
        private readonly List<Element> children = new List<Element>();
        
        private bool accessible;
        
        /// <remarks>0 for a root element.</remarks>
        public int ParentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
        
        /// <remarks>Tree built by the client; not sent.</remarks>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public List<Element> Children {
            get {
                return this.children;
            }
        }
        
        /// <remarks>Access flag computed by the client; not sent.</remarks>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Accessible {
            get {
                return this.accessible;
            }
            set {
                this.accessible = value;
            }
        }
    }
}
