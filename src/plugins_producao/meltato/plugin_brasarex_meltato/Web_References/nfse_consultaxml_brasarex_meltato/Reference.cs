namespace nfse_consultaxml_brasarex_meltato {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="webserviceBinding", Namespace="http://203.0.113.10/issqn/wservice/wsnfeconsultaxml.php")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ConsultaNfe))]
    public class webservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public webservice() {
            this.Url = "http://www.issqn-servico.example/issqn/wservice/wsnfeconsultaxml.php";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.issqn-servico.example/issqn/wservice/wsnfeconsultaxml.php/ConsultaNfe", RequestNamespace="", ResponseNamespace="")]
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
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://203.0.113.10/issqn/wservice/wsnfeconsultaxml.php")]
    public class ConsultaNfe {
        
        /// <remarks/>
        public string okk;
        
        /// <remarks/>
        public string nfecontrole;
        
        /// <remarks/>
        public string emitentecnpj;
        
        /// <remarks/>
        public string nfenumero;
        
        /// <remarks/>
        public string nfedata;
        
        /// <remarks/>
        public string nfehora;
        
        /// <remarks/>
        public string nfeautenticacao;
        
        /// <remarks/>
        public string nfestatus;
        
        /// <remarks/>
        public string destinatariocnpj;
        
        /// <remarks/>
        public string destinatarioinscmun;
        
        /// <remarks/>
        public string destinatarioinscest;
        
        /// <remarks/>
        public string destinatariorsocial;
        
        /// <remarks/>
        public string destinatarioendereco;
        
        /// <remarks/>
        public string destinatarionumero;
        
        /// <remarks/>
        public string destinatariocomplemento;
        
        /// <remarks/>
        public string destinatariobairro;
        
        /// <remarks/>
        public string destinatariocidade;
        
        /// <remarks/>
        public string destinatarioestado;
        
        /// <remarks/>
        public string destinatariocep;
        
        /// <remarks/>
        public string nfenumfatura1;
        
        /// <remarks/>
        public string nfedatfatura1;
        
        /// <remarks/>
        public string nfevalfatura1;
        
        /// <remarks/>
        public string nfenumfatura2;
        
        /// <remarks/>
        public string nfedatfatura2;
        
        /// <remarks/>
        public string nfevalfatura2;
        
        /// <remarks/>
        public string nfenumfatura3;
        
        /// <remarks/>
        public string nfedatfatura3;
        
        /// <remarks/>
        public string nfevalfatura3;
        
        /// <remarks/>
        public string nfenumfatura4;
        
        /// <remarks/>
        public string nfedatfatura4;
        
        /// <remarks/>
        public string nfevalfatura4;
        
        /// <remarks/>
        public string nfenumfatura5;
        
        /// <remarks/>
        public string nfedatfatura5;
        
        /// <remarks/>
        public string nfevalfatura5;
        
        /// <remarks/>
        public string nfenumfatura6;
        
        /// <remarks/>
        public string nfedatfatura6;
        
        /// <remarks/>
        public string nfevalfatura6;
        
        /// <remarks/>
        public string nfeitemserv1;
        
        /// <remarks/>
        public string nfealiqserv1;
        
        /// <remarks/>
        public string nfevalserv1;
        
        /// <remarks/>
        public string nfeitemserv2;
        
        /// <remarks/>
        public string nfealiqserv2;
        
        /// <remarks/>
        public string nfevalserv2;
        
        /// <remarks/>
        public string nfeitemserv3;
        
        /// <remarks/>
        public string nfealiqserv3;
        
        /// <remarks/>
        public string nfevalserv3;
        
        /// <remarks/>
        public string nfeitemserv4;
        
        /// <remarks/>
        public string nfealiqserv4;
        
        /// <remarks/>
        public string nfevalserv4;
        
        /// <remarks/>
        public string nfeitemserv5;
        
        /// <remarks/>
        public string nfealiqserv5;
        
        /// <remarks/>
        public string nfevalserv5;
        
        /// <remarks/>
        public string nfeitemserv6;
        
        /// <remarks/>
        public string nfealiqserv6;
        
        /// <remarks/>
        public string nfevalserv6;
        
        /// <remarks/>
        public string nfeitemserv7;
        
        /// <remarks/>
        public string nfealiqserv7;
        
        /// <remarks/>
        public string nfevalserv7;
        
        /// <remarks/>
        public string nfeitemserv8;
        
        /// <remarks/>
        public string nfealiqserv8;
        
        /// <remarks/>
        public string nfevalserv8;
        
        /// <remarks/>
        public string nfevalor;
        
        /// <remarks/>
        public string nfevaltributavel;
        
        /// <remarks/>
        public string nfevaliss;
        
        /// <remarks/>
        public string nfevalissretido;
        
        /// <remarks/>
        public string nfevaldescincondicional;
        
        /// <remarks/>
        public string nfevaldescoutros;
        
        /// <remarks/>
        public string nfebasecalcpis;
        
        /// <remarks/>
        public string nfealiqpis;
        
        /// <remarks/>
        public string nfevalpis;
        
        /// <remarks/>
        public string nfebasecalccofins;
        
        /// <remarks/>
        public string nfealiqcofins;
        
        /// <remarks/>
        public string nfevalcofins;
        
        /// <remarks/>
        public string nfebasecalccsll;
        
        /// <remarks/>
        public string nfealiqcsll;
        
        /// <remarks/>
        public string nfevalcsll;
        
        /// <remarks/>
        public string nfebasecalcinss;
        
        /// <remarks/>
        public string nfealiqinss;
        
        /// <remarks/>
        public string nfevalinss;
        
        /// <remarks/>
        public string nfebasecalcirrf;
        
        /// <remarks/>
        public string nfealiqirrf;
        
        /// <remarks/>
        public string nfevalirrf;
        
        /// <remarks/>
        public string nfedescricaoservicos;
        
        /// <remarks/>
        public string nfeobservacoes;
        
        /// <remarks/>
        public string nfenumerorps;
        
        /// <remarks/>
        public string nfelink;
    }
}
