/*
 * Implements an NFS-e plugin that turns ABRASF-style request objects into calls to a set of PHP
 * web services, and turns their short answers back into ABRASF-shaped XML strings in the ref
 * parameter resposta. Sending flattens the first RPS of the lote into a long positional argument
 * list. It then writes a small text file under a "lotes" folder, keyed by CNPJ, series and RPS
 * number. The RPS queries read that file back to recover prf and the RPS data. ConsultaNota writes
 * a second file, keyed by CNPJ and NFS-e number, which the NFS-e query and the cancellation read
 * later, so these steps must happen in that order. Query results pass through instance fields that
 * ConsultaNota fills by ref, and each operation rewrites prf, so state carries over between calls
 * on one instance.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;
using System.Net.Security;

using System.Security.Cryptography.X509Certificates;
using nfsecomum;

using nfsetipos;
namespace plugins
{
    /// <summary>
    /// Each public method mirrors one plugin operation and reports success or failure only through
    /// the XML string left in resposta. In homologation ("h") only sending reaches a service; every
    /// query and the cancellation return a fixed error instead.
    /// </summary>
    public class plugin_brasarex_meltato : IPluginSolucao
    {
        /// <summary>
        /// Value handed back by Versao; the longer VERSAO text is only written to the log at the
        /// start of each operation.
        /// </summary>
        private const string VERSAONOVA = "2";
        private const string VERSAO = "v2 29/08/2017";
        /// <summary>
        /// Value sent as the prf argument. Sending takes it from the lote complements. Every query
        /// and the cancellation overwrite it with the last line of the lotes file they read, so its
        /// value after a call reflects the most recent operation on this instance.
        /// </summary>
        private string prf;

        /// <summary>
        /// Reports the version through the ref parameter rather than a return value, as the other
        /// operations do with resposta.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Production and homologation share the same base address. Each operation appends its own
        /// PHP endpoint name, and sending picks the homologation endpoint file when the environment
        /// is not production.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "https://www.mgmtributacao.com.br/issqn/wservice/";
            homologacao = "https://www.mgmtributacao.com.br/issqn/wservice/";
        }

        /// <summary>
        /// Callback installed process-wide on ServicePointManager before sending. It logs the
        /// server certificate's subject and accepts the TLS connection only when SslPolicyErrors
        /// reports no error, so a name mismatch or chain error makes the web service call throw.
        /// </summary>
        private static bool ValidaCertificado(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Builds the key that names the lotes file written after sending; for example, CNPJ
        /// 12345678000190, series A and number 15 give 12345678000190.A.15. The same key is
        /// returned to the caller as the Protocolo, which is how ConsultarLoteRps finds the file
        /// again.
        /// </summary>
        public string montaChaveArq(string psCnpj, string psSeriePre, string psNumeroPre)
        {
            return (psCnpj + "." + psSeriePre + "." + psNumeroPre);
        }

        /// <summary>
        /// Sends only ListaRps[0]; any further RPS in the lote is ignored. The web service call is
        /// wrapped, so network and SOAP faults become an E99 message. Exceptions raised before the
        /// try, such as Int64.Parse on a non-numeric RPS number or a division by a zero net value,
        /// escape and leave resposta as the caller passed it.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroEnviarLoteRps " + VERSAO);

            // Runs before the Municipio.Pesquisa lookup further down, which resolves the service
            // municipality by name.
            Municipio.Carrega();

            // Both proxies are created up front on the same base URL with different endpoint
            // files; envio.Ambiente decides which one is called.
            nfse_envio_brasarex_meltato.webservice ws = new nfse_envio_brasarex_meltato.webservice();
            ws.Url = url + "wsnfeenvia.php";

            nfse_hom_envio_brasarex_meltato.webservice ws_hom = new nfse_hom_envio_brasarex_meltato.webservice();
            ws_hom.Url = url + "wsnfe_teste_homologacao.php";

            string usuario = "";
            string pass = "";
            // Credentials are read only for production ("p"), since the homologation call takes no
            // user or password. Blank credentials are logged but do not stop the send, so the
            // service decides the outcome.
            if (envio.Ambiente.Equals("p"))
            {
                usuario = envio.Credenciais.Usuario;
                pass = envio.Credenciais.Senha;
                if (usuario.Trim() == "" || pass.Trim() == "") { Log.WriteLine("ERRO: Credenciais não informadas: Usuario e Senha"); }
            }

            // Tomador is optional. When it is null, the taker fields keep their defaults: empty
            // identity strings and single-space address and contact fields.
            tcDadosTomador tomador = null;
            if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador != null)
                tomador = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador;

            tcInfRps rps = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps;
            tcDadosServico servico = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico;

            // The provider's CPF/CNPJ is sent masked as usr, while the lotes file key and the
            // later queries use the unmasked Item.
            string usr = IncluiMascaraCpfCnpj(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item);

            string cnpj = "";
            string razao = "";
            string inscr = "";
            string inscrmun = "";
            if (tomador != null)
            {
                cnpj = IncluiMascaraCpfCnpj(tomador.IdentificacaoTomador.CpfCnpj.Item);
                razao = tomador.RazaoSocial;
                if ((envio.ComplementoRps != null) && (envio.ComplementoRps.Length > 0)) inscr = TestaVazio(envio.ComplementoRps[0].InscricaoEstadualTomador);
                if ((envio.ComplementoRps != null) && (envio.ComplementoRps.Length > 0)) inscr = envio.ComplementoRps[0].InscricaoEstadualTomador;
                inscrmun = TestaVazio(tomador.IdentificacaoTomador.InscricaoMunicipal);
            }

            // Address and contact defaults are a single space, matching what TestaVazio returns
            // for blank input, so the service never receives an empty value for them.
            string endereco = " ";
            string numero = " ";
            string complemento = " ";
            string bairro = " ";
            string cidade = " ";
            string estado = " ";
            string cep = " ";
            string telefone = " ";
            string email = " ";
            if (tomador != null)
            {
                if (tomador.Endereco != null)
                {
                    endereco = TestaVazio(tomador.Endereco.Endereco);
                    numero = TestaVazio(tomador.Endereco.Numero);
                    complemento = TestaVazio(tomador.Endereco.Complemento);
                    bairro = TestaVazio(tomador.Endereco.Bairro);
                    // The city name comes from the first RPS complement rather than from the
                    // address. It stays a single space when there is no complement, and it feeds
                    // the municipality lookup below.
                    if ((envio.ComplementoRps != null) && (envio.ComplementoRps.Length > 0)) cidade = TestaVazio(envio.ComplementoRps[0].NomeMunicipioTomador);
                    estado = TestaVazio(tomador.Endereco.Uf);
                    cep = TestaVazio(tomador.Endereco.Cep);
                }
                if (tomador.Contato != null)
                {
                    telefone = TestaVazio(tomador.Contato.Telefone);
                    email = TestaVazio(tomador.Contato.Email);
                }
            }

            // The issue date is sent as day/month/year text with no time part.
            string data_emissao = rps.DataEmissao.ToString("dd/MM/yyyy");

            // The service item must contain a dot. Otherwise resposta gets an E99 error, no
            // request is made and no lotes file is written.
            string lista = servico.ItemListaServico;
            if (!lista.Contains(".")) { resposta = "<EnviarLoteRpsResposta><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Item da Lista de Serviço(" + servico.ItemListaServico + ") não contém (.) ponto</Mensagem></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>"; }
            else
            {
                // Amounts are formatted with two decimals and any comma is turned into a dot, so a
                // culture that uses a decimal comma still yields 5.00. The ########0.00 patterns
                // have no group separator, so the decimal mark is the only character replaced.
                string aliquota = servico.Valores.Aliquota.ToString("#0.00").Replace(",", ".");

                // Net value is ValorServicos minus each deduction or discount whose Specified flag
                // is set. For example, 1000 with deductions of 100 and an unconditional discount
                // of 50, both specified, gives 850, which is sent as valor and svlrSer.
                Decimal vlrServicos = servico.Valores.ValorServicos;
                if (servico.Valores.ValorDeducoesSpecified) { vlrServicos = vlrServicos - servico.Valores.ValorDeducoes; }
                if (servico.Valores.DescontoIncondicionadoSpecified) { vlrServicos = vlrServicos - servico.Valores.DescontoIncondicionado; }
                if (servico.Valores.DescontoCondicionadoSpecified) { vlrServicos = vlrServicos - servico.Valores.DescontoCondicionado; }

                string valor = vlrServicos.ToString("########0.00").Replace(",", ".");
                // The municipality code stays 0000 unless the lote complement exists and the
                // service municipality differs from the provider's. In that case it is looked up
                // from the trimmed, uppercased city name and the UF.
                string municipio = "0000";
                if ((envio.ComplementoLote != null) && (servico.CodigoMunicipio != envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio))
                {
                    municipio = Municipio.Pesquisa(cidade.Trim().ToUpper(), estado);
                }
                // Any IssRetido other than 1 is sent as NAO.
                string issretido = (servico.IssRetido == 1) ? "SIM" : "NAO";

                string discriminacao = servico.Discriminacao;

                // This base subtracts both discounts without checking their Specified flags and
                // leaves deductions out. With the numbers above and no conditional discount it is
                // 1000 - 0 - 50 = 950, which is sent as sdbc.
                var vlrServicos2 = servico.Valores.ValorServicos - servico.Valores.DescontoCondicionado - servico.Valores.DescontoIncondicionado;

                string sdbc = vlrServicos2.ToString("########0.00").Replace(",", ".");
                string svlrSer = vlrServicos.ToString("########0.00").Replace(",", ".");
                string vlrIssqn = servico.Valores.ValorIss.ToString("########0.00").Replace(",", ".");
                // Withheld ISS equals the ISS amount when retained and 0.00 otherwise.
                string vlrIssqnRetido = "0.00";
                if (servico.IssRetido == 1) vlrIssqnRetido = vlrIssqn;

                string vlrDescIncondicionado = servico.Valores.DescontoIncondicionado.ToString("########0.00").Replace(",", ".");
                string vlrDescCondicionado = servico.Valores.DescontoCondicionado.ToString("########0.00").Replace(",", ".");

                // Each federal tax triple of base (vlc), rate (alq) and amount (val) stays empty
                // unless its amount is positive.
                string inss_vlc = "";
                string inss_alq = "";
                string irrf_vlc = "";
                string irrf_alq = "";
                string csll_vlc = "";
                string csll_alq = "";
                string pis_vlc = "";
                string pis_alq = "";
                string cofins_vlc = "";
                string cofins_alq = "";
                string inss_val = "";
                string irrf_val = "";
                string csll_val = "";
                string pis_val = "";
                string cofins_val = "";
                // The rate is derived as amount over net value; for example, INSS of 110 on a net
                // value of 1000 gives 110 * 100 / 1000 = 11.00. A positive amount with a net value
                // of zero throws DivideByZeroException outside the try block.
                if (servico.Valores.ValorInss > 0)
                {
                    inss_vlc = vlrServicos.ToString("########0.00").Replace(",", ".");
                    Decimal inss_alqd = servico.Valores.ValorInss * 100 / vlrServicos;
                    inss_alq = inss_alqd.ToString("########0.00").Replace(",", ".");
                    inss_val = servico.Valores.ValorInss.ToString("########0.00").Replace(",", ".");
                }
                if (servico.Valores.ValorIr > 0)
                {
                    irrf_vlc = vlrServicos.ToString("########0.00").Replace(",", ".");
                    Decimal irrf_alqd = servico.Valores.ValorIr * 100 / vlrServicos;
                    irrf_alq = irrf_alqd.ToString("########0.00").Replace(",", ".");
                    irrf_val = servico.Valores.ValorIr.ToString("########0.00").Replace(",", ".");
                }
                if (servico.Valores.ValorCsll > 0)
                {
                    csll_vlc = vlrServicos.ToString("########0.00").Replace(",", ".");
                    Decimal csll_alqd = servico.Valores.ValorCsll * 100 / vlrServicos;
                    csll_alq = csll_alqd.ToString("########0.00").Replace(",", ".");
                    csll_val = servico.Valores.ValorCsll.ToString("########0.00").Replace(",", ".");
                }
                if (servico.Valores.ValorPis > 0)
                {
                    pis_vlc = vlrServicos.ToString("########0.00").Replace(",", ".");
                    Decimal pis_alqd = servico.Valores.ValorPis * 100 / vlrServicos;
                    pis_alq = pis_alqd.ToString("########0.00").Replace(",", ".");
                    pis_val = servico.Valores.ValorPis.ToString("########0.00").Replace(",", ".");
                }
                if (servico.Valores.ValorCofins > 0)
                {
                    cofins_vlc = vlrServicos.ToString("########0.00").Replace(",", ".");
                    Decimal cofins_alqd = servico.Valores.ValorCofins * 100 / vlrServicos;
                    cofins_alq = cofins_alqd.ToString("########0.00").Replace(",", ".");
                    cofins_val = servico.Valores.ValorCofins.ToString("########0.00").Replace(",", ".");
                }

                // ctr is the RPS number parsed to Int64 and printed back, which drops leading
                // zeros ("0015" becomes "15"). It also becomes NumeroLote in a success response.
                string ctr = (Int64.Parse(rps.IdentificacaoRps.Numero)).ToString();

                string simples = "";
                string aliquotaSN = "";
                string valorSN = "";
                // For Simples Nacional providers the item, rate and value are repeated into the
                // Simples-specific argument slots; otherwise those slots stay empty.
                if (envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.OptanteSimplesNacional == 1)
                {
                    simples = lista;
                    aliquotaSN = aliquota;
                    valorSN = valor;
                }

                // prf is reset first, so a value left by an earlier call on this instance is not
                // reused for this send.
                prf = null;
                if (envio.ComplementoLote != null)
                {
                    // If several complements are named ChaveConfigurador, the last one wins.
                    for (int i = 0; i < envio.ComplementoLote.Complemento.Length; i++)
                    {
                        if (envio.ComplementoLote.Complemento[i].Nome == "ChaveConfigurador")
                        {
                            prf = envio.ComplementoLote.Complemento[i].Valor;
                        }
                    }
                }
                // Without a configured key, one specific service municipality code gets a fixed
                // prf. For any other code the error is only logged and the request goes out with a
                // null or empty prf.
                if (string.IsNullOrEmpty(prf))
                {
                    if (servico.CodigoMunicipio == 3553708)
                    {
                        prf = "72.130.818/0001-30";
                    }
                    else { Log.WriteLine("ERRO: cnpj da prefeitura não informado na Chave do Configurador para preencher tag >prf>"); }
                }

                // The password is masked in the log; the user name is not.
                Log.WriteLine("Dados de Envio - usuario: " + usuario + "; pass: ***; prf: " + prf + "; usr: " + usr + "; ctr: " + ctr);

                // The key uses the lote's unmasked provider CNPJ and the parsed RPS number, so its
                // number part has the same form as ctr.
                string arq = montaChaveArq(
                                            envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item,
                                            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie,
                                            (Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero)).ToString()
                                          );
                // Both settings are static on ServicePointManager and apply to every later HTTP
                // request in the process, not just to this proxy. Turning off Expect100Continue
                // makes the POST send its body without waiting for a 100 Continue reply.
                System.Net.ServicePointManager.Expect100Continue = false;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
                try
                {

                    // The argument list is positional, and the many empty strings fill parameters
                    // this plugin does not use. Inserting or removing one shifts every later value
                    // into the wrong field.
                    if (envio.Ambiente.Equals("p"))
                    {
                        nfse_envio_brasarex_meltato.EnvNfe[] lReturn = ws.EnvNfe(usuario, pass, prf, usr, ctr, cnpj, razao, inscr, inscrmun,
                                    endereco, numero, complemento, bairro, cidade, estado, cep, telefone, email, data_emissao,
                                        "", "", "", "", "", "", "", "", "",
                                        "", "", "", "", "", "", "", "", "",
                                    lista, "", "", aliquota, "", "", valor, "", "", municipio, issretido,
                                    discriminacao, sdbc, svlrSer, vlrIssqn, vlrIssqnRetido, vlrDescIncondicionado, vlrDescCondicionado,
                                    inss_vlc, irrf_vlc, csll_vlc, pis_vlc, cofins_vlc, inss_alq, irrf_alq, csll_alq, pis_alq, cofins_alq, inss_val, irrf_val, csll_val, pis_val, cofins_val,
                                        "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", simples, "", "", "", "", "", "", "", aliquotaSN, "", "", "", "", "", "", "", valorSN, "", "", "", "", "", "", "", ""
                                  );
                        // The okk values of all returned items are joined, and success requires
                        // the joined text to equal OK, ignoring case. Two items that each say ok
                        // would read OKOK and count as a failure.
                        string resp = "";
                        for (int i = 0; i < lReturn.Length; i++)
                        {
                            resp += lReturn[i].okk.ToString();
                        }
                        Log.WriteLine("RESPOSTA\r\n" + resp);
                        if (resp.ToUpper() == "OK")
                        {
                            // A success response carries no NFS-e yet. The caller gets the lotes
                            // key as Protocolo to query with later, and ctr as NumeroLote.
                            string dh_pro = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                            resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + ctr + "</NumeroLote><DataRecebimento>" + dh_pro + "</DataRecebimento><Protocolo>" + arq + "</Protocolo></EnviarLoteRpsResposta>";
                        }
                        else
                        {
                            resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + resp + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                        }
                    }
                    else
                    {
                        nfse_hom_envio_brasarex_meltato.EnvNfe[] lReturn = ws_hom.EnvNfe(prf, usr, ctr, cnpj, razao, inscr, inscrmun,
                                    endereco, numero, complemento, bairro, cidade, estado, cep, telefone, email, data_emissao,
                                        "", "", "", "", "", "", "", "", "",
                                        "", "", "", "", "", "", "", "", "",
                                    lista, "", "", aliquota, "", "", valor, "", "", municipio, issretido,
                                    discriminacao, sdbc, svlrSer, vlrIssqn, vlrIssqnRetido, vlrDescIncondicionado, vlrDescCondicionado,
                                    inss_vlc, irrf_vlc, csll_vlc, pis_vlc, cofins_vlc, inss_alq, irrf_alq, csll_alq, pis_alq, cofins_alq, inss_val, irrf_val, csll_val, pis_val, cofins_val,
                                        "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", simples, "", "", "", "", "", "", "", aliquotaSN, "", "", "", "", "", "", "", valorSN, "", "", "", "", "", "", ""
                                  );
                        string resp = "";
                        for (int i = 0; i < lReturn.Length; i++)
                        {
                            resp += lReturn[i].okk.ToString();
                        }
                        Log.WriteLine("RESPOSTA\r\n" + resp);
                        if (resp.ToUpper() == "OK")
                        {
                            // Same success layout as production. The timestamp is built
                            // differently but yields the same yyyy-MM-ddTHH:mm:ss text.
                            resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + ctr + "</NumeroLote><DataRecebimento>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "T") + "</DataRecebimento><Protocolo>" + arq + "</Protocolo></EnviarLoteRpsResposta>";
                        }
                        else
                        {
                            resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + resp + "</Mensagem></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the service call ends up here as an E99 carrying the
                    // exception text, including the failure raised when the certificate callback
                    // rejects the server.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + e.Message + "</Mensagem><Correcao>Erro na execução do serviço de Envio. Verificar log System.Net.trace.</Correcao></MensagemRetorno></ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }

                // The lotes file is written whatever the outcome above, so a failed send still
                // creates or overwrites the file for this key. Each send for the same CNPJ, series
                // and number replaces the previous file.
                if (!Directory.Exists("lotes")) Directory.CreateDirectory("lotes");
                DateTime dt = DateTime.Now;
                // The line order is the contract that ConsultarLoteRps and ConsultarNfseRps read
                // back: RPS number, series, RPS issue date-time, send time, key, prf.
                StreamWriter sw = new StreamWriter(CaminhoLote(arq));
                sw.WriteLine(Int64.Parse(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero));
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie);
                sw.WriteLine(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss"));
                sw.WriteLine(dt.ToString("yyyy-MM-ddTHH:mm:ss"));
                sw.WriteLine(arq);
                sw.WriteLine(prf);
                sw.Close();
                Log.WriteLine("chave: " + arq);
            }
        }

        /// <summary>
        /// Sends the RPS and then polls by RPS until an NFS-e number appears or the attempts run
        /// out.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroEnviarLoteRpsSincrono " + VERSAO);
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            if (!resposta.Contains("<Protocolo>"))
            {
                // The send failed, so no query is made. Only the root tag name is swapped, and the
                // caller receives a lote-query response shape carrying the send error.
                resposta = resposta.Replace("EnviarLoteRpsResposta", "ConsultarLoteRpsResposta");
            }
            else
            {
                // Builds the by-RPS query from the same provider and RPS identity the send used.
                // The RPS number is copied as received, not in the parsed form used for the lotes
                // key.
                BeltaroConsultarNfseRpsEnvio envioConsulta = new BeltaroConsultarNfseRpsEnvio();
                envioConsulta.ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio();
                envioConsulta.ConsultarNfseRpsEnvio.Prestador = new tcIdentificacaoPrestador();
                envioConsulta.ConsultarNfseRpsEnvio.Prestador.CpfCnpj = new tcCpfCnpj();
                envioConsulta.ConsultarNfseRpsEnvio.IdentificacaoRps = new tcIdentificacaoRps();

                envioConsulta.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                envioConsulta.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;

                envioConsulta.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal = envio.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

                envioConsulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero;
                envioConsulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie;
                envioConsulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo;

                // Credentials and environment are carried over, so the query takes the same
                // production or homologation branch the send took.
                envioConsulta.Credenciais = envio.Credenciais;
                envioConsulta.Ambiente = envio.Ambiente;

                // Fixed one-second pause before the first query.
                System.Threading.Thread.Sleep(1000);

                // Runs up to tentativas queries, stopping as soon as the reply contains <Numero>,
                // and waits intervalo milliseconds only between attempts. With tentativas 3 and
                // intervalo 2000 the longest wait is 1000 + 2 × 2000 ms plus query time. With
                // tentativas 0, resposta stays the send response. If every attempt fails, it holds
                // the last query's error.
                for (int i = 0; i < tentativas; i++)
                {
                    BeltaroConsultarNfseRps(envioConsulta, url, certificado, ref resposta);
                    if (resposta.Contains("<Numero>"))
                    {
                        Log.WriteLine("resposta.Numero: " + resposta);
                        // Setting i to tentativas ends the loop, as a break would.
                        i = tentativas;
                    }
                    else if (i + 1 < tentativas) System.Threading.Thread.Sleep(intervalo);

                }


            }
        }

        /// <summary>
        /// Looks up the NFS-e for a protocol returned by the send, using the lotes file that the
        /// protocol names.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroConsultarLoteRps " + VERSAO);
            // No query is made in homologation; a fixed Situacao 3 error is returned.
            if (envio.Ambiente.Equals("h"))
            {
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Não existe consulta em Homologação</Mensagem></MensagemRetorno></ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
            else
            {

                string protocolo = envio.ConsultarLoteRpsEnvio.Protocolo;
                // The protocol is the key montaChaveArq built on send. A protocol with no file, or
                // one that resolves outside the lotes folder, throws here, and this method does
                // not catch it.
                StreamReader arqchave = new StreamReader(CaminhoLote(protocolo));
                string nota = arqchave.ReadLine();
                string serie = arqchave.ReadLine();
                string dh_pro = arqchave.ReadLine();
                string dh_ent = arqchave.ReadLine();
                string lote = arqchave.ReadLine();
                prf = arqchave.ReadLine();
                arqchave.Close();

                string usuario = envio.Credenciais.Usuario;
                string pass = envio.Credenciais.Senha;
                string usr = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
                // ctr is the stored RPS number. tipo 2 goes with an RPS number as ctr here and in
                // ConsultarNfseRps, while ConsultarNfse and the cancellation pass tipo 1 with the
                // stored control number.
                string ctr = nota;
                string tipo = "2";
                // The ref arguments are this instance's fields, so ConsultaNota writes its results
                // straight into them. On a non-OK reply they keep whatever an earlier call left.
                ConsultaNota(url, usuario, pass, prf, usr, ctr, tipo, ref respOkk, ref nfecontrole, ref numeronfse, ref dataEmissao, ref codigoVerificacao, ref rps);
                if (respOkk.ToUpper() == "OK")
                {
                    // Situacao 4 with the returned number and verification code. The issue date
                    // and competence reuse the RPS issue date stored at send time, not the
                    // service's date.
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n" +
                    "<Situacao>4</Situacao>\n" +
                    "<ListaNfse>\n" +
                    "<CompNfse>\n" +
                    "<Nfse>\n" +
                    "<InfNfse>\n" +
                    "<Numero>" + numeronfse + "</Numero>\n" +
                    "<CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao>\n" +
                    "<DataEmissao>" + dh_pro + "</DataEmissao>\n" +
                    "<DeclaracaoPrestacaoServico>\n" +
                    "<InfDeclaracaoPrestacaoServico>\n" +
                    "<Rps>\n" +
                    "<IdentificacaoRps>\n" +
                    "<Numero>" + rps + "</Numero>\n" +
                    "<Serie>" + serie + "</Serie>\n" +
                    "<Tipo>" + tipo + "</Tipo>\n" +
                    "</IdentificacaoRps>\n" +
                    "<DataEmissao>" + dh_pro + "</DataEmissao>\n" +
                    "<Status>0</Status>\n" +
                    "</Rps>\n" +
                    "<Competencia>" + dh_pro + "</Competencia>\n" +
                    "</InfDeclaracaoPrestacaoServico>\n" +
                    "</DeclaracaoPrestacaoServico>\n" +
                    "</InfNfse>\n" +
                    "</Nfse>\n" +
                    "</CompNfse>\n" +
                    "</ListaNfse>\n" +
                    "</ConsultarLoteRpsResposta>";
                }
                else { resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n" +
                "<Situacao>3</Situacao>\n" +
                "<ListaMensagemRetorno>\n" +
                "<MensagemRetorno>\n" +
                "<Codigo>E99</Codigo>\n" +
                "<Mensagem>" + respOkk + "</Mensagem>\n" +
                "<Correcao>Verifcar erro retornado!</Correcao>\n" +
                "</MensagemRetorno>\n" +
                "</ListaMensagemRetorno>\n" +
                "</ConsultarLoteRpsResposta>"; }
            }
        }

        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroConsultarNfseRps " + VERSAO);
            if (envio.Ambiente.Equals("h"))
            {
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Não existe consulta em Homologação</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }
            else
            {
                // The key must match the one written on send, which used the Int64-parsed RPS
                // number. This builds it from the number as given, so the number must already be
                // in plain integer form, such as 15 rather than 015.
                string chaveArq = montaChaveArq(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie, envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero);
                StreamReader arqchave = new StreamReader(CaminhoLote(chaveArq));
                string nota = arqchave.ReadLine();
                string serie = arqchave.ReadLine();
                string dh_pro = arqchave.ReadLine();
                string dh_ent = arqchave.ReadLine();
                string lote = arqchave.ReadLine();
                prf = arqchave.ReadLine();
                arqchave.Close();

                string usuario = envio.Credenciais.Usuario;
                string pass = envio.Credenciais.Senha;
                string usr = envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
                // Unlike ConsultarLoteRps, ctr here is the number from the request, not the one
                // stored in the file.
                string ctr = envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;
                string tipo = "2";
                ConsultaNota(url, usuario, pass, prf, usr, ctr, tipo, ref respOkk, ref nfecontrole, ref numeronfse, ref dataEmissao, ref codigoVerificacao, ref rps);
                // Makes the value a date-time: spaces become T, and a ten-character date-only
                // value gets T00:00:00 appended.
                dataEmissao = dataEmissao.Replace(" ", "T");
                if (dataEmissao.Length < 11) dataEmissao += "T00:00:00";
                if (respOkk.ToUpper() == "OK")
                {
                    // The same date is used for the NFS-e issue date, the RPS date and the
                    // competence; the series comes from the request.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse><Numero>" + numeronfse + "</Numero><CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao><DataEmissao>" + dataEmissao + "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>" + envio.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie + "</Serie><Tipo>" + tipo + "</Tipo></IdentificacaoRps><DataEmissao>" + dataEmissao + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataEmissao + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";
                }
                else { resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + respOkk + "</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseRpsResposta>"; }
            }
        }

        /// <summary>
        /// Queries by NFS-e number, reading the file ConsultaNota wrote when that NFS-e was first
        /// found through an RPS query.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroConsultarNfse " + VERSAO);
            if (envio.Ambiente.Equals("h"))
            {
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Não existe consulta em Homologação</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
            }
            else
            {
                // Only NumeroNfseInicial is used. Its first five characters are dropped and the
                // rest is parsed, so the key matches ConsultaNota's usr.numeronfse file only when
                // the service's nfenumero equals that parsed form. Input shorter than five
                // characters or with non-numeric text throws.
                string chaveArq = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item + "." + (Int64.Parse(envio.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial.Substring(5))).ToString();
                StreamReader arqchave = new StreamReader(CaminhoLote(chaveArq));
                string nota = arqchave.ReadLine();
                // The second line is what ConsultaNota wrote as nfecontrole; it is used here as
                // ctr.
                string lote = arqchave.ReadLine();
                prf = arqchave.ReadLine();
                arqchave.Close();

                string usuario = envio.Credenciais.Usuario;
                string pass = envio.Credenciais.Senha;
                string usr = envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
                string ctr = lote;
                // tipo 1 pairs with the control number as ctr.
                string tipo = "1";
                ConsultaNota(url, usuario, pass, prf, usr, ctr, tipo, ref respOkk, ref nfecontrole, ref numeronfse, ref dataEmissao, ref codigoVerificacao, ref rps);
                dataEmissao = dataEmissao.Replace(" ", "T");
                if (dataEmissao.Length < 11) dataEmissao += "T00:00:00";
                if (respOkk.ToUpper() == "OK")
                {
                    // The series is the fixed text RPS, because the file read here holds no
                    // series.
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse><CompNfse><Nfse><InfNfse><Numero>" + numeronfse +
                                "</Numero><CodigoVerificacao>" + codigoVerificacao + "</CodigoVerificacao><DataEmissao>" + dataEmissao +
                                "</DataEmissao><DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + rps +
                                "</Numero><Serie>RPS</Serie><Tipo>" + tipo +
                                "</Tipo></IdentificacaoRps><DataEmissao>" + dataEmissao + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dataEmissao + "</Competencia></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></ListaNfse></ConsultarNfseFaixaResposta>";
                }
                else { resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + respOkk + "</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></ConsultarNfseFaixaResposta>"; }
            }
        }


        /// <summary>
        /// Cancels by NFS-e number, using the same key derivation and file as ConsultarNfse. The
        /// NFS-e must already have been found by an RPS query that wrote its file into this lotes
        /// folder.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_brasarex_meltato BeltaroCancelarNfse " + VERSAO);
            if (envio.Ambiente.Equals("h"))
            {
                resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Não existe consulta em Homologação</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>";
            }
            else
            {
                string chaveArq = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + "." + (Int64.Parse(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(5)).ToString());
                StreamReader arqchave = new StreamReader(CaminhoLote(chaveArq));
                string nota = arqchave.ReadLine();
                string lote = arqchave.ReadLine();
                prf = arqchave.ReadLine();
                arqchave.Close();

                nfse_cancela_brasarex_meltato.webservice ws = new nfse_cancela_brasarex_meltato.webservice();
                ws.Url = url + "wsnfecancela.php";

                string usuario = envio.Credenciais.Usuario;
                string pass = envio.Credenciais.Senha;
                string usr = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
                string ctr = lote;
                // tipo 1 with the control number as ctr. The reason is a fixed text and is not
                // taken from the request.
                string tipo = "1";
                string motivo = "Erro no envio de NFS-e";

                Log.WriteLine("Dados Cancelamento - usuario: " + usuario + "; pass: ***; prf: " + prf + "; usr: " + usr + "; ctr: " + ctr + "; tipo: " + tipo);

                nfse_cancela_brasarex_meltato.CancelaNfe[] lReturnCancela = ws.CancelaNfe(usuario, pass, prf, usr, ctr, tipo, motivo);

                string resp = "";
                for (int i = 0; i < lReturnCancela.Length; i++)
                {
                    resp += lReturnCancela[i].okk.ToString();
                }
                // nfecontrole here is the instance field, holding the last value ConsultaNota set
                // on this instance, or empty if none.
                Log.WriteLine("RESPOSTA\r\n"
                                        + "nota: " + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero.Substring(5)
                                        + "\r\nnfecontrole: " + nfecontrole
                                        + "\r\nlink: " + resp);
                if (resp.Contains("www."))
                {
                    string sDataHora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                    // Numero in the confirmation carries the stored control number, and
                    // CodigoCancelamento is always 2.
                    resposta = "<CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento Id=\"\"><IdentificacaoNfse><Numero>" + lote + "</Numero><CpfCnpj><Cnpj>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + sDataHora + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
                }
                else { resposta = "<CancelarNfseResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>" + resp + "</Mensagem><Correcao>Verifcar erro retornado!</Correcao></MensagemRetorno></ListaMensagemRetorno></CancelarNfseResposta>"; }
            }
        }

        /// <summary>
        /// Ignores its arguments and returns whatever Rotinas.OperacaoNaoImplementada builds for
        /// this operation name.
        /// </summary>
        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }

        /// <summary>
        /// Masks a CPF or CNPJ after trimming. Fifteen characters lose their first one. Fourteen
        /// become a CNPJ mask, for example 12345678000190 becomes 12.345.678/0001-90. Eleven become
        /// a CPF mask, for example 12345678901 becomes 123.456.789-01. Any other length, including
        /// text already masked, comes back only trimmed, and the characters are not checked for
        /// digits.
        /// </summary>
        private string IncluiMascaraCpfCnpj(string cpfcnpj)
        {
            cpfcnpj = cpfcnpj.Trim();
            if (cpfcnpj.Length == 15)
            {
                cpfcnpj = cpfcnpj.Substring(1);
            }
            if (cpfcnpj.Length == 14)
            {
                cpfcnpj = cpfcnpj.Substring(0, 2) + "." + cpfcnpj.Substring(2, 3) + "." +
                            cpfcnpj.Substring(5, 3) + "/" + cpfcnpj.Substring(8, 4) + "-" +
                            cpfcnpj.Substring(12, 2);
            }
            else
            {
                if (cpfcnpj.Length == 11)
                {
                    cpfcnpj = cpfcnpj.Substring(0, 3) + "." + cpfcnpj.Substring(3, 3) + "." +
                                cpfcnpj.Substring(6, 3) + "-" + cpfcnpj.Substring(9, 2);
                }
            }
            return (cpfcnpj);
        }

        /// <summary>
        /// Result fields written through ConsultaNota's ref parameters. They persist between calls,
        /// so a later method may read values left by an earlier query.
        /// </summary>
        string respOkk = "";
        string nfecontrole = "";
        string numeronfse = "";
        string dataEmissao = "";
        string codigoVerificacao = "";
        string rps = "";

        /// <summary>
        /// Calls the XML query service and reads only the first returned item, so an empty result
        /// array throws. On OK it copies the note data out and writes the usr.numeronfse file
        /// (NFS-e number, control number, prf) that ConsultarNfse and BeltaroCancelarNfse read by
        /// NFS-e number. On any other reply only respOkk changes.
        /// </summary>
        private void ConsultaNota(string url, string usuario, string pass, string prf, string usr, string ctr, string tipo, ref string respOkk, ref string nfecontrole, ref string numeronfse, ref string dataEmissao, ref string codigoVerificacao, ref string rps)
        {
            Log.WriteLine("Dados da consulta - usuario: " + usuario + "; pass: ***; prf: " + prf + "; usr: " + usr + "; ctr: " + ctr + "; tipo: " + tipo);

            nfse_consultaxml_brasarex_meltato.webservice ws = new nfse_consultaxml_brasarex_meltato.webservice();
            ws.Url = url + "wsnfeconsultaxml.php";

            nfse_consultaxml_brasarex_meltato.ConsultaNfe[] lReturnConsul = ws.ConsultaNfe(usuario, pass, prf, usr, ctr, tipo);
            respOkk = lReturnConsul[0].okk;
            Log.WriteLine("respOkk: " + respOkk);

            if (respOkk.ToUpper() == "OK")
            {
                respOkk = lReturnConsul[0].okk;
                nfecontrole = lReturnConsul[0].nfecontrole;
                numeronfse = lReturnConsul[0].nfenumero;
                // Spaces already become T here, so the callers' own replace only adds the time
                // part when it is missing.
                dataEmissao = lReturnConsul[0].nfedata.Replace(" ", "T");
                codigoVerificacao = lReturnConsul[0].nfeautenticacao;
                rps = lReturnConsul[0].nfenumerorps;
                // usr is the unmasked provider CNPJ from the request, matching how the NFS-e query
                // and the cancellation build their key.
                string chave = usr + "." + numeronfse;
                StreamWriter sw = new StreamWriter(CaminhoLote(chave));
                sw.WriteLine(numeronfse);
                sw.WriteLine(nfecontrole);
                sw.WriteLine(prf);
                sw.Close();
                Log.WriteLine("nfecontrole: " + nfecontrole);
            }
        }


        /// <summary>
        /// Null or blank input becomes a single space; any other input is returned untrimmed.
        /// </summary>
        private string TestaVazio(string campo)
        {
            if ((campo == null) || (campo.Trim() == ""))
            {
                return (" ");
            }
            else { return (campo); }
        }

        /// <summary>
        /// Maps a key to a file inside the lotes folder under the current directory. The combined
        /// path is fully resolved and must start with that folder plus a separator, compared
        /// ignoring case. A key such as ../x, or a rooted path, throws UnauthorizedAccessException
        /// instead of reaching another folder.
        /// </summary>
        private static string CaminhoLote(string chave)
        {
            string pasta = Path.GetFullPath("lotes");
            string caminho = Path.GetFullPath(Path.Combine(pasta, chave));
            if (!caminho.StartsWith(pasta + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Chave de lote inválida: " + chave);
            }
            return caminho;
        }
    }


    }
