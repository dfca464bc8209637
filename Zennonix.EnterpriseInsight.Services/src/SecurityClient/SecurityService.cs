namespace Zennonix.EnterpriseInsight.Services.SecurityClient {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="SecurityServiceSoap", Namespace="http://www.soldenex.com/wsdl/ei")]
    public partial class SecurityService : System.Web.Services.Protocols.SoapHttpClientProtocol, Zennonix.EnterpriseInsight.Services.ISecurityService {
        
        /// <remarks/>
        public SecurityService() {
            this.Url = "http://localhost/EnterpriseInsight/SecurityService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetUsers", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public User[] GetUsers(UserQuery query) {
            object[] results = this.Invoke("GetUsers", new object[] { query });
            return ((User[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetRoles", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Role[] GetRoles(RoleQuery query) {
            object[] results = this.Invoke("GetRoles", new object[] { query });
            return ((Role[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/GetUserRights", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserRights GetUserRights(int userId) {
            object[] results = this.Invoke("GetUserRights", new object[] { userId });
            return ((UserRights)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/UpdateUserRights", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateUserRights(int userId, UserRight[] addedRights, UserRight[] removedRights) {
            this.Invoke("UpdateUserRights", new object[] { userId, addedRights, removedRights });
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/SaveUser", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Zennonix.EnterpriseInsight.Services.ConfigurationClient.SaveResponse SaveUser(User user) {
            object[] results = this.Invoke("SaveUser", new object[] { user });
            return ((Zennonix.EnterpriseInsight.Services.ConfigurationClient.SaveResponse)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.soldenex.com/wsdl/ei/DeleteUser", RequestNamespace="http://www.soldenex.com/wsdl/ei", ResponseNamespace="http://www.soldenex.com/wsdl/ei", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteUser(User user) {
            this.Invoke("DeleteUser", new object[] { user });
        }
        
        void Zennonix.EnterpriseInsight.Services.ISecurityService.SaveUser(User user) {
            // The Id of a new user comes back in the response.
            user.Id = this.SaveUser(user).ObjectId;
        }
    }
}
