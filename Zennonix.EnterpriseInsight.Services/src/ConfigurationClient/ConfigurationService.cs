namespace Zennonix.EnterpriseInsight.Services.ConfigurationClient {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5485")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ConfigurationServiceSoap", Namespace="http://www.soldenex.com/wsdl/ei")]
    public partial class ConfigurationService : System.Web.Services.Protocols.SoapHttpClientProtocol, Zennonix.EnterpriseInsight.Services.IConfigurationService {
        
        /// <remarks/>
        public ConfigurationService() {
            this.Url = "http://localhost/EnterpriseInsight/ConfigurationService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetElements", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Element[] GetElements(ElementQuery query) {
            object[] results = this.Invoke("GetElements", new object[] { query });
            return ((Element[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/LoadElementsChunk", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Element[] LoadElementsChunk(int chunkSize, int chunkIndex) {
            object[] results = this.Invoke("LoadElementsChunk", new object[] { chunkSize, chunkIndex });
            return ((Element[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetAllAttachedData", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AttachedData[] GetAllAttachedData() {
            object[] results = this.Invoke("GetAllAttachedData", new object[0]);
            return ((AttachedData[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetAttachedData", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AttachedData GetAttachedData(AttachedDataQuery query) {
            object[] results = this.Invoke("GetAttachedData", new object[] { query });
            return ((AttachedData)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/SaveElement", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SaveResponse SaveElement(Element element) {
            object[] results = this.Invoke("SaveElement", new object[] { element });
            return ((SaveResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/DeleteElement", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteElement(Element element) {
            this.Invoke("DeleteElement", new object[] { element });
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/SaveAttachedData", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SaveResponse SaveAttachedData(AttachedData data) {
            object[] results = this.Invoke("SaveAttachedData", new object[] { data });
            return ((SaveResponse)(results[0]));
        }
        
        void Zennonix.EnterpriseInsight.Services.IConfigurationService.SaveElement(Element element) {
            CopyBack(this.SaveElement(element), element);
        }
        
        void Zennonix.EnterpriseInsight.Services.IConfigurationService.SaveAttachedData(AttachedData data) {
            CopyBack(this.SaveAttachedData(data), data);
        }
        
        /// <summary>
        /// Writes the Id and stamps the server gave a saved object back into it.
        /// </summary>
        private static void CopyBack(SaveResponse response, DbObject saved) {
            saved.Id = response.ObjectId;
            saved.Created = response.Created;
            saved.CreatedBy = response.CreatedBy;
            saved.Modified = response.Modified;
            saved.ModifiedBy = response.ModifiedBy;
        }
    }
}
