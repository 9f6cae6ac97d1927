/*
 * Provides the test fixtures. ServicoFixture runs the ISSQN stub inside the test process on a
 * loopback port chosen at start, with the same user and password that every request built here
 * carries. Pedidos builds the Beltaro request objects the integrator hands to a plugin, all for
 * prestador 11222333000181. The assembly attribute runs tests one at a time, because they share
 * the static RPS counter and files in the working directory.
 */
using System;
using System.Net;
using System.Net.Sockets;
using issqn_wservice;
using nfsetipos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Stand-in do serviço da prefeitura numa porta livre de 127.0.0.1, no processo dos testes.
    /// </summary>
    public class ServicoFixture : IDisposable
    {
        public readonly ServidorIssqn Servidor;

        public ServicoFixture()
        {
            // Binding port 0 makes the system assign a free port. The port is read, then released,
            // so that HttpListener can claim it.
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            // These credentials match those from Credenciais, so authenticated calls to the stub
            // succeed.
            Servidor = new ServidorIssqn(porta, "prestador", "segredo");
            Servidor.Inicia();
        }

        public void Dispose()
        {
            // Closing the listener makes the accept loop's GetContext throw, which ends its
            // background thread.
            Servidor.Para();
        }
    }

    /// <summary>
    /// Pedidos como o integrador os entrega ao plugin: um prestador, um RPS por pedido.
    /// </summary>
    public static class Pedidos
    {
        public const string Cnpj = "11222333000181";
        /// <summary>
        /// The counter is static, so numbers keep rising across tests: the first NovoRps returns
        /// "5001".
        /// </summary>
        private static int ultimoRps = 5000;

        public static string NovoRps()
        {
            return (++ultimoRps).ToString();
        }

        /// <summary>
        /// Builds a one-RPS batch. The same identificacao object sits in the RPS and in
        /// ComplementoRps, so complement lookups by number "1001", series "RPS" and type 1 find the
        /// "Contrato" entry. ValorDeducoesSpecified must be true, because XmlSerializer omits
        /// ValorDeducoes otherwise.
        /// </summary>
        public static BeltaroEnviarLoteRpsEnvio Envio(string ambiente, string numeroRps)
        {
            tcIdentificacaoRps identificacao = new tcIdentificacaoRps { Numero = numeroRps, Serie = "RPS", Tipo = 1 };
            tcInfDeclaracaoPrestacaoServico declaracao = new tcInfDeclaracaoPrestacaoServico
            {
                Rps = new tcInfRps { IdentificacaoRps = identificacao, DataEmissao = new DateTime(2026, 12, 10) },
                Servico = new tcDadosServico
                {
                    Valores = new tcValoresDeclaracaoServico { ValorServicos = 1000m, ValorDeducoes = 100m, ValorDeducoesSpecified = true, ValorPis = 6.5m, ValorIss = 45m, Aliquota = 5m },
                    IssRetido = 2,
                    ItemListaServico = "01.07",
                    Discriminacao = "Suporte tecnico",
                    CodigoMunicipio = 3509502
                },
                Prestador = new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(Cnpj) },
                Tomador = new tcDadosTomador
                {
                    IdentificacaoTomador = new tcIdentificacaoTomador { CpfCnpj = CpfCnpj("44555666000199") },
                    RazaoSocial = "Cliente Exemplo Ltda",
                    Endereco = new tcEndereco { Endereco = "Rua das Flores", Numero = "250", Uf = "SP" }
                },
                OptanteSimplesNacional = 2
            };
            // The ChaveConfigurador complement holds "46.395.000/0001-39", the value
            // BuscaChaveConfigurador returns for this request.
            return new BeltaroEnviarLoteRpsEnvio
            {
                Ambiente = ambiente,
                Credenciais = Credenciais(),
                EnviarLoteRpsEnvio = new EnviarLoteRpsEnvio
                {
                    LoteRps = new tcLoteRps
                    {
                        CpfCnpj = CpfCnpj(Cnpj),
                        InscricaoMunicipal = "123456",
                        ListaRps = new[] { new tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = declaracao } }
                    }
                },
                ComplementoRps = new[] { new ComplementoRps { IdentificacaoRps = identificacao, NomeMunicipioTomador = "Campinas", Complemento = new[] { new Complemento { Nome = "Contrato", Valor = "42" } } } },
                ComplementoLote = new ComplementoLote
                {
                    DadosPrestador = new tcDadosPrestador { Endereco = new tcEndereco { CodigoMunicipio = 3550308 } },
                    Complemento = new[] { new Complemento { Nome = "ChaveConfigurador", Valor = "46.395.000/0001-39" } }
                }
            };
        }

        public static BeltaroConsultarLoteRpsEnvio ConsultaLote(string ambiente, string protocolo)
        {
            return new BeltaroConsultarLoteRpsEnvio { Ambiente = ambiente, Credenciais = Credenciais(), ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio { Prestador = Prestador(), Protocolo = protocolo } };
        }

        /// <summary>
        /// The RPS is identified with the same series and type as in Envio, so only the number must
        /// match a sent RPS.
        /// </summary>
        public static BeltaroConsultarNfseRpsEnvio ConsultaRps(string ambiente, string numeroRps)
        {
            return new BeltaroConsultarNfseRpsEnvio { Ambiente = ambiente, Credenciais = Credenciais(), ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio { Prestador = Prestador(), IdentificacaoRps = new tcIdentificacaoRps { Numero = numeroRps, Serie = "RPS", Tipo = 1 } } };
        }

        // Número da NFS-e no padrão ABRASF: ano e sequência de 11 dígitos.
        public static BeltaroConsultarNfseEnvio ConsultaNfse(string ambiente, string numeroNfse)
        {
            // Builds the 15-digit form: "123" is padded to "00000000123" and prefixed with "2026",
            // giving "202600000000123". A number longer than 11 digits is not cut.
            return new BeltaroConsultarNfseEnvio { Ambiente = ambiente, Credenciais = Credenciais(), ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio { Prestador = Prestador(), Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = "2026" + numeroNfse.PadLeft(11, '0') } } };
        }

        public static BeltaroCancelarNfseEnvio Cancela(string ambiente, string numeroNfse)
        {
            // Uses the same number form as ConsultaNfse. The municipality code 3550308 equals the
            // prestador city set in Envio's ComplementoLote.
            tcIdentificacaoNfse nfse = new tcIdentificacaoNfse { Numero = "2026" + numeroNfse.PadLeft(11, '0'), CpfCnpj = CpfCnpj(Cnpj), InscricaoMunicipal = "123456", CodigoMunicipio = 3550308 };
            return new BeltaroCancelarNfseEnvio { Ambiente = ambiente, Credenciais = Credenciais(), CancelarNfseEnvio = new CancelarNfseEnvio { Pedido = new tcPedidoCancelamento { InfPedidoCancelamento = new tcInfPedidoCancelamento { IdentificacaoNfse = nfse } } } };
        }

        private static Credenciais Credenciais()
        {
            return new Credenciais { Usuario = "prestador", Senha = "segredo" };
        }

        private static tcIdentificacaoPrestador Prestador()
        {
            return new tcIdentificacaoPrestador { CpfCnpj = CpfCnpj(Cnpj), InscricaoMunicipal = "123456" };
        }

        private static tcCpfCnpj CpfCnpj(string cnpj)
        {
            // ItemChoiceType.Cnpj marks the value as a CNPJ rather than a CPF.
            return new tcCpfCnpj { Item = cnpj, ItemElementName = ItemChoiceType.Cnpj };
        }
    }
}
