namespace nfse_consulta_brasarex_meltato {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="webserviceBinding", Namespace="http://203.0.113.10/issqn/wservice/wsnfeconsulta.php")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ConsultaNfe))]
    public class webservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public webservice() {
            this.Url = "http://www.issqn-servico.example/issqn/wservice/wsnfeconsulta.php";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.issqn-servico.example/issqn/wservice/wsnfeconsulta.php/ConsultaNfe", RequestNamespace="", ResponseNamespace="")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ConsultaNfe[] ConsultaNfe(string usuario, string pass, string prf, string usr, string ctr, string tipo) {
            object[] results = this.Invoke("ConsultaNfe", new object[] {
                        usuario,
                        pass,
                        prf,
                        usr,
                        ctr,
                        tipo});
            return ((ConsultaNfe[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginConsultaNfe(string usuario, string pass, string prf, string usr, string ctr, string tipo, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ConsultaNfe", new object[] {
                        usuario,
                        pass,
                        prf,
                        usr,
                        ctr,
                        tipo}, callback, asyncState);
        }
        
        /// <remarks/>
        public ConsultaNfe[] EndConsultaNfe(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ConsultaNfe[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://203.0.113.10/issqn/wservice/wsnfeconsulta.php")]
    public class ConsultaNfe {
        
        /// <remarks/>
        public string okk;
    }
}
