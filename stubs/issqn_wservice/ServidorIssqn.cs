// Stand-in do web service ISSQN da prefeitura (wservice), não faz parte do produto.
// Atende, em SOAP 1.1 RPC/encoded, os quatro serviços que o plugin chama; guarda as notas em memória.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace issqn_wservice
{
    public class ServidorIssqn
    {
        // Campos da nota gravada que voltam na consulta: nome na resposta, nome no envio.
        private static readonly string[,] camposConsulta = {
            { "destinatariocnpj", "cnpj" }, { "destinatariorsocial", "cnpjn" }, { "destinatarioinscest", "ie" },
            { "destinatarioinscmun", "im" }, { "destinatarioendereco", "lgr" }, { "destinatarionumero", "num" },
            { "destinatariocomplemento", "cpl" }, { "destinatariobairro", "bai" }, { "destinatariocidade", "cid" },
            { "destinatarioestado", "est" }, { "destinatariocep", "cep" }, { "nfeitemserv1", "item1" },
            { "nfealiqserv1", "aliq1" }, { "nfevalserv1", "val1" }, { "nfevalor", "val" }, { "nfevaltributavel", "valtrib" },
            { "nfevaliss", "iss" }, { "nfevalissretido", "issret" }, { "nfevaldescincondicional", "desci" },
            { "nfevaldescoutros", "desco" }, { "nfebasecalcinss", "binss" }, { "nfealiqinss", "ainss" }, { "nfevalinss", "inss" },
            { "nfebasecalcirrf", "birrf" }, { "nfealiqirrf", "airrf" }, { "nfevalirrf", "irrf" },
            { "nfebasecalccsll", "bcsll" }, { "nfealiqcsll", "acsll" }, { "nfevalcsll", "csll" },
            { "nfebasecalcpis", "bpis" }, { "nfealiqpis", "apis" }, { "nfevalpis", "pis" },
            { "nfebasecalccofins", "bcofins" }, { "nfealiqcofins", "acofins" }, { "nfevalcofins", "cofins" },
            { "nfedescricaoservicos", "txt" }, { "nfenumerorps", "ctr" }, { "emitentecnpj", "usr" },
            { "nfeobservacoes", "obs" }
        };
        // Namespace dos tipos SOAP nos proxies do plug-in (WebServiceBinding): só um nome, nada é chamado nele.
        private const string NamespaceTipos = "http://203.0.113.10/issqn/wservice/";
        private static readonly string[] obrigatorios = { "ctr", "dat", "item1", "val", "txt" };

        private readonly HttpListener ouvinte = new HttpListener();
        private readonly string usuario;
        private readonly string senha;

        /// <summary>Notas emitidas: campos recebidos no EnvNfe mais os que o serviço deu.</summary>
        public readonly List<Dictionary<string, string>> Notas = new List<Dictionary<string, string>>();
        public readonly string Url;

        public ServidorIssqn(int porta, string usuario, string senha)
        {
            this.usuario = usuario;
            this.senha = senha;
            Url = "http://127.0.0.1:" + porta + "/issqn/wservice/";
            ouvinte.Prefixes.Add(Url);
        }

        public void Inicia()
        {
            ouvinte.Start();
            Thread t = new Thread(Atende);
            t.IsBackground = true;
            t.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try { contexto = ouvinte.GetContext(); }
                catch (Exception) { return; }
                try { Responde(contexto); }
                catch (Exception ex) { Console.WriteLine("erro: " + ex.Message); contexto.Response.StatusCode = 500; contexto.Response.Close(); }
            }
        }

        private void Responde(HttpListenerContext contexto)
        {
            string servico = contexto.Request.Url.Segments.Last();
            XmlDocument pedido = new XmlDocument();
            pedido.Load(contexto.Request.InputStream);
            XmlElement metodo = pedido.DocumentElement.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].ChildNodes.OfType<XmlElement>().First();
            Dictionary<string, string> campos = new Dictionary<string, string>();
            foreach (XmlElement campo in metodo.ChildNodes.OfType<XmlElement>())
                campos[campo.LocalName] = campo.InnerText;

            Dictionary<string, string> resposta;
            lock (Notas)
            {
                if (servico == "wsnfeenvia.php" && metodo.LocalName == "EnvNfe") resposta = EnvNfe(campos, true);
                else if (servico == "wsnfe_teste_homologacao.php" && metodo.LocalName == "EnvNfe") resposta = EnvNfe(campos, false);
                else if (servico == "wsnfeconsultaxml.php" && metodo.LocalName == "ConsultaNfe") resposta = ConsultaNfe(campos);
                else if (servico == "wsnfecancela.php" && metodo.LocalName == "CancelaNfe") resposta = CancelaNfe(campos);
                else
                {
                    contexto.Response.StatusCode = 404;
                    contexto.Response.Close();
                    return;
                }
            }
            Console.WriteLine(servico + " usr=" + Campo(campos, "usr") + " ctr=" + Campo(campos, "ctr") + " okk=" + resposta["okk"]);

            StringBuilder item = new StringBuilder();
            foreach (KeyValuePair<string, string> par in resposta)
                item.Append("<" + par.Key + " xsi:type=\"xsd:string\">" + SecurityElement.Escape(par.Value) + "</" + par.Key + ">");
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:tns=\"" + NamespaceTipos + servico + "\">" +
                "<soap:Body><" + metodo.LocalName + "Response><return xsi:type=\"SOAP-ENC:Array\" SOAP-ENC:arrayType=\"tns:" + metodo.LocalName + "[1]\">" +
                "<item xsi:type=\"tns:" + metodo.LocalName + "\">" + item + "</item></return></" + metodo.LocalName + "Response></soap:Body></soap:Envelope>";
            byte[] corpo = Encoding.UTF8.GetBytes(xml);
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = corpo.Length;
            contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
            contexto.Response.Close();
        }

        private Dictionary<string, string> EnvNfe(Dictionary<string, string> campos, bool producao)
        {
            if (producao && !Autentica(campos)) return Okk("Usuario ou senha invalidos");
            foreach (string nome in obrigatorios)
                if (Campo(campos, nome).Trim() == "") return Okk("Campo obrigatorio nao informado: " + nome);
            DateTime data;
            if (!DateTime.TryParseExact(campos["dat"], "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out data))
                return Okk("Data de emissao invalida: " + campos["dat"]);
            if (!producao) return Okk("OK");

            string prestador = Digitos(Campo(campos, "usr"));
            if (Notas.Any(n => Digitos(n["usr"]) == prestador && n["ctr"] == campos["ctr"]))
                return Okk("Numero de controle " + campos["ctr"] + " ja utilizado pelo prestador");

            Dictionary<string, string> nota = new Dictionary<string, string>(campos);
            nota.Remove("usuario");
            nota.Remove("pass");
            nota["nfenumero"] = (Notas.Count(n => Digitos(n["usr"]) == prestador) + 1).ToString();
            nota["nfecontrole"] = (100001 + Notas.Count).ToString();
            DateTime agora = DateTime.Now;
            nota["nfedata"] = agora.ToString("yyyy-MM-dd");
            nota["nfehora"] = agora.ToString("HH:mm:ss");
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(prestador + "|" + nota["nfenumero"] + "|" + nota["ctr"] + "|" + nota["val"] + "|" + nota["dat"]));
                nota["nfeautenticacao"] = BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
            nota["nfelink"] = "http://www.issqn-servico.example/issqn/nfe.php?controle=" + nota["nfecontrole"];
            nota["nfestatus"] = "NAO";
            Notas.Add(nota);
            return Okk("OK");
        }

        private Dictionary<string, string> ConsultaNfe(Dictionary<string, string> campos)
        {
            if (!Autentica(campos)) return Okk("Usuario ou senha invalidos");
            Dictionary<string, string> nota = Busca(campos);
            if (nota == null) return Okk("Nota fiscal nao encontrada");
            Dictionary<string, string> resposta = Okk("OK");
            foreach (string nome in new[] { "nfecontrole", "nfenumero", "nfedata", "nfehora", "nfeautenticacao", "nfestatus", "nfelink" })
                resposta[nome] = nota[nome];
            for (int i = 0; i < camposConsulta.GetLength(0); i++)
                resposta[camposConsulta[i, 0]] = Campo(nota, camposConsulta[i, 1]);
            return resposta;
        }

        private Dictionary<string, string> CancelaNfe(Dictionary<string, string> campos)
        {
            if (!Autentica(campos)) return Okk("Usuario ou senha invalidos");
            Dictionary<string, string> nota = Busca(campos);
            if (nota == null) return Okk("Nota fiscal nao encontrada");
            if (nota["nfestatus"] == "SIM") return Okk("Nota fiscal ja cancelada");
            nota["nfestatus"] = "SIM";
            nota["obs"] = Campo(campos, "obs");
            return Okk(nota["nfelink"]);
        }

        // tipo "2": pelo número de controle do prestador (ctr); tipo "1": pelo número de controle do serviço (nfecontrole).
        private Dictionary<string, string> Busca(Dictionary<string, string> campos)
        {
            string chave = Campo(campos, "tipo") == "1" ? "nfecontrole" : "ctr";
            return Notas.FirstOrDefault(n => Digitos(n["usr"]) == Digitos(Campo(campos, "usr")) && n[chave] == Campo(campos, "ctr"));
        }

        private bool Autentica(Dictionary<string, string> campos)
        {
            return Campo(campos, "usuario") == usuario && Campo(campos, "pass") == senha;
        }

        private static Dictionary<string, string> Okk(string okk)
        {
            Dictionary<string, string> resposta = new Dictionary<string, string>();
            resposta["okk"] = okk;
            return resposta;
        }

        private static string Campo(Dictionary<string, string> campos, string nome)
        {
            string valor;
            return campos.TryGetValue(nome, out valor) ? valor : "";
        }

        private static string Digitos(string texto)
        {
            return new string(texto.Where(char.IsDigit).ToArray());
        }
    }
}
