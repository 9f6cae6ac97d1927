namespace nfse_envio_brasarex_meltato {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="webserviceBinding", Namespace="http://203.0.113.10/issqn/wservice/wsnfeenvia.php")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(EnvNfe))]
    public class webservice : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public webservice() {
            this.Url = "http://www.issqn-servico.example/issqn/wservice/wsnfeenvia.php";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.issqn-servico.example/issqn/wservice/wsnfeenvia.php/EnvNfe", RequestNamespace="", ResponseNamespace="")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public EnvNfe[] EnvNfe(string usuario, string pass, string prf, string usr, string ctr, string cnpj, string cnpjn, string ie, string im, string lgr, string num, string cpl, string bai, string cid, string est, string cep, string fon, string mail, string dat, string f1n, string f1d, string f1v, string f2n, string f2d, string f2v, string f3n, string f3d, string f3v, string f4n, string f4d, string f4v, string f5n, string f5d, string f5v, string f6n, string f6d, string f6v, string item1, string item2, string item3, string aliq1, string aliq2, string aliq3, string val1, string val2, string val3, string loc, string ret, string txt, string val, string valtrib, string iss, string issret, string desci, string desco, string binss, string birrf, string bcsll, string bpis, string bcofins, string ainss, string airrf, string acsll, string apis, string acofins, string inss, string irrf, string csll, string pis, string cofins, string item4, string item5, string item6, string item7, string item8, string aliq4, string aliq5, string aliq6, string aliq7, string aliq8, string val4, string val5, string val6, string val7, string val8, string iteser1, string iteser2, string iteser3, string iteser4, string iteser5, string iteser6, string iteser7, string iteser8, string alqser1, string alqser2, string alqser3, string alqser4, string alqser5, string alqser6, string alqser7, string alqser8, string valser1, string valser2, string valser3, string valser4, string valser5, string valser6, string valser7, string valser8, string paisest) {
            object[] results = this.Invoke("EnvNfe", new object[] {
                        usuario,
                        pass,
                        prf,
                        usr,
                        ctr,
                        cnpj,
                        cnpjn,
                        ie,
                        im,
                        lgr,
                        num,
                        cpl,
                        bai,
                        cid,
                        est,
                        cep,
                        fon,
                        mail,
                        dat,
                        f1n,
                        f1d,
                        f1v,
                        f2n,
                        f2d,
                        f2v,
                        f3n,
                        f3d,
                        f3v,
                        f4n,
                        f4d,
                        f4v,
                        f5n,
                        f5d,
                        f5v,
                        f6n,
                        f6d,
                        f6v,
                        item1,
                        item2,
                        item3,
                        aliq1,
                        aliq2,
                        aliq3,
                        val1,
                        val2,
                        val3,
                        loc,
                        ret,
                        txt,
                        val,
                        valtrib,
                        iss,
                        issret,
                        desci,
                        desco,
                        binss,
                        birrf,
                        bcsll,
                        bpis,
                        bcofins,
                        ainss,
                        airrf,
                        acsll,
                        apis,
                        acofins,
                        inss,
                        irrf,
                        csll,
                        pis,
                        cofins,
                        item4,
                        item5,
                        item6,
                        item7,
                        item8,
                        aliq4,
                        aliq5,
                        aliq6,
                        aliq7,
                        aliq8,
                        val4,
                        val5,
                        val6,
                        val7,
                        val8,
                        iteser1,
                        iteser2,
                        iteser3,
                        iteser4,
                        iteser5,
                        iteser6,
                        iteser7,
                        iteser8,
                        alqser1,
                        alqser2,
                        alqser3,
                        alqser4,
                        alqser5,
                        alqser6,
                        alqser7,
                        alqser8,
                        valser1,
                        valser2,
                        valser3,
                        valser4,
                        valser5,
                        valser6,
                        valser7,
                        valser8,
                        paisest});
            return ((EnvNfe[])(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.4.2.9749-39bf891c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://203.0.113.10/issqn/wservice/wsnfeenvia.php")]
    public class EnvNfe {
        
        /// <remarks/>
        public string okk;
    }
}
