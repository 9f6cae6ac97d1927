namespace nfse_cancela_brasarex_meltato {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="webserviceBinding", Namespace="http://203.0.113.10/issqn/wservice/wsnfecancela.php")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(CancelaNfe))]
    public class webservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public webservice() {
            this.Url = "http://www.issqn-servico.example/issqn/wservice/wsnfecancela.php";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.issqn-servico.example/issqn/wservice/wsnfecancela.php/CancelaNfe", RequestNamespace="", ResponseNamespace="")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public CancelaNfe[] CancelaNfe(string usuario, string pass, string prf, string usr, string ctr, string tipo, string obs) {
            object[] results = this.Invoke("CancelaNfe", new object[] {
                        usuario,
                        pass,
                        prf,
                        usr,
                        ctr,
                        tipo,
                        obs});
            return ((CancelaNfe[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCancelaNfe(string usuario, string pass, string prf, string usr, string ctr, string tipo, string obs, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CancelaNfe", new object[] {
                        usuario,
                        pass,
                        prf,
                        usr,
                        ctr,
                        tipo,
                        obs}, callback, asyncState);
        }
        
        /// <remarks/>
        public CancelaNfe[] EndCancelaNfe(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CancelaNfe[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://203.0.113.10/issqn/wservice/wsnfecancela.php")]
    public class CancelaNfe {
        
        /// <remarks/>
        public string okk;
    }
}
