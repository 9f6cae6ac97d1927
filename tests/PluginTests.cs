/*
 * Runs the NFS-e plug-in end to end against a server held by a shared xUnit fixture. Each test
 * builds requests with Pedidos and sends them through the plug-in to the fixture's URL. It then
 * checks two things: the XML the plug-in writes into its ref response string, and the note the
 * server stored, found by RPS number in the ctr field. The fixture and its note list last for the
 * whole class, so each test draws a fresh RPS number, while xUnit gives each test its own class
 * instance and thus its own plug-in. Production ("p") sends create notes, and homologation ("h")
 * sends do not.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using nfsetipos;
using Xunit;

namespace tests
{
    public class PluginTests : IClassFixture<ServicoFixture>
    {
        /// <summary>
        /// Shared by every test in the class; its Servidor supplies the URL and the list of stored
        /// notes, which grows as tests run.
        /// </summary>
        private readonly ServicoFixture servico;
        /// <summary>
        /// Field initializer, so any state the plug-in keeps between calls lasts only within one
        /// test, which the optante test relies on.
        /// </summary>
        private readonly IPluginSolucao plugin = new plugins.plugin_brasarex_meltato();

        public PluginTests(ServicoFixture servico)
        {
            this.servico = servico;
        }

        private string Url
        {
            get { return servico.Servidor.Url; }
        }

        /// <summary>
        /// Response text arrives only through the ref parameter; a call that writes nothing leaves
        /// "" and the Contains assertions fail.
        /// </summary>
        private string Envia(BeltaroEnviarLoteRpsEnvio envio)
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(envio, Url, null, ref resposta);
            return resposta;
        }

        /// <summary>
        /// Single throws when no note or more than one note has this ctr, so a rejected send or a
        /// reused RPS number fails the test at once.
        /// </summary>
        private Dictionary<string, string> Nota(string numeroRps)
        {
            return servico.Servidor.Notas.Single(n => n["ctr"] == numeroRps);
        }

        // Envia um RPS em produção e o consulta pelo RPS, como o integrador faz antes de consultar pelo número.
        private Dictionary<string, string> EnviaEConsulta(string numeroRps)
        {
            Envia(Pedidos.Envio("p", numeroRps));
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Pedidos.ConsultaRps("p", numeroRps), Url, null, ref resposta);
            // The RPS query response is discarded; callers read nfenumero and nfeautenticacao from
            // the stored note instead.
            return Nota(numeroRps);
        }

        /// <summary>
        /// Ties the XML to the stored note: the note's NFS-e number must appear as Numero and its
        /// authentication value as CodigoVerificacao.
        /// </summary>
        private static void AssertNota(Dictionary<string, string> nota, string resposta)
        {
            Assert.Contains("<Numero>" + nota["nfenumero"] + "</Numero>", resposta);
            Assert.Contains("<CodigoVerificacao>" + nota["nfeautenticacao"] + "</CodigoVerificacao>", resposta);
        }

        [Fact]
        public void EnviarLoteRpsEmProducaoGravaChaveEMandaValoresCalculados()
        {
            string rps = Pedidos.NovoRps();
            string resposta = Envia(Pedidos.Envio("p", rps));

            // The protocol is the provider CNPJ, the literal .RPS. and the RPS number; the plug-in
            // also writes a file with this name under the lotes folder of the working directory.
            string protocolo = Pedidos.Cnpj + ".RPS." + rps;
            Assert.Contains("<Protocolo>" + protocolo + "</Protocolo>", resposta);
            Assert.True(File.Exists(Path.Combine("lotes", protocolo)));
            Dictionary<string, string> nota = Nota(rps);
            Assert.Equal("11.222.333/0001-81", nota["usr"]);
            Assert.Equal("44.555.666/0001-99", nota["cnpj"]);
            Assert.Equal("10/12/2026", nota["dat"]);
            Assert.Equal("900.00", nota["val1"]);
            Assert.Equal("5.00", nota["aliq1"]);
            Assert.Equal("6291", nota["loc"]);
            Assert.Equal("46.395.000/0001-39", nota["prf"]);
            Assert.Equal("CAMPINAS", nota["cid"].ToUpper());
            Assert.Equal("NAO", nota["ret"]);
            Assert.Equal("0.00", nota["issret"]);
            Assert.Equal("900.00", nota["bpis"]);
            Assert.Equal("0.72", nota["apis"]);
            Assert.Equal("6.50", nota["pis"]);
            // The indexer would throw KeyNotFoundException on a missing key, so these fields exist
            // on the note but are left blank in this case.
            Assert.Equal("", nota["binss"]);
            Assert.Equal("", nota["iteser1"]);
            Assert.Equal("", nota["valser1"]);
        }

        /// <summary>
        /// Turns on Simples Nacional and withheld ISS, puts the service and the provider under the
        /// same municipality code, and empties the configurator complements; loc becomes 0000 and
        /// prf a different CNPJ from the first test's.
        /// </summary>
        [Fact]
        public void EnviarLoteRpsOptanteComIssRetidoNoMunicipioDoPrestadorSemChaveConfigurador()
        {
            // Um envio anterior no mesmo plug-in, com a chave do configurador, não passa a sua prf a este.
            Envia(Pedidos.Envio("p", Pedidos.NovoRps()));
            string rps = Pedidos.NovoRps();
            BeltaroEnviarLoteRpsEnvio envio = Pedidos.Envio("p", rps);
            tcInfDeclaracaoPrestacaoServico declaracao = envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            declaracao.OptanteSimplesNacional = 1;
            declaracao.Servico.IssRetido = 1;
            declaracao.Servico.CodigoMunicipio = 3553708;
            // A 50 unconditional discount takes val1 and valser1 from the 900.00 seen in the
            // default send down to 850.00.
            declaracao.Servico.Valores.DescontoIncondicionado = 50m;
            declaracao.Servico.Valores.DescontoIncondicionadoSpecified = true;
            envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio = 3553708;
            envio.ComplementoLote.Complemento = new Complemento[0];

            Assert.Contains("<Protocolo>", Envia(envio));
            Dictionary<string, string> nota = Nota(rps);
            Assert.Equal("0000", nota["loc"]);
            Assert.Equal("72.130.818/0001-30", nota["prf"]);
            Assert.Equal("SIM", nota["ret"]);
            // 45.00 is the 5.00 rate applied to 900.00, the undiscounted amount, not to the 850.00
            // net value.
            Assert.Equal("45.00", nota["issret"]);
            Assert.Equal("850.00", nota["val1"]);
            Assert.Equal("950.00", nota["val"]);
            Assert.Equal("01.07", nota["iteser1"]);
            Assert.Equal("5.00", nota["alqser1"]);
            Assert.Equal("850.00", nota["valser1"]);
        }

        [Fact]
        public void EnviarLoteRpsSemComplementosOuSemEnderecoDoTomador()
        {
            // Three variants of an otherwise valid send: no per-RPS complement, no batch
            // complement, and no taker address.
            BeltaroEnviarLoteRpsEnvio semComplementoRps = Pedidos.Envio("p", Pedidos.NovoRps());
            semComplementoRps.ComplementoRps = null;
            BeltaroEnviarLoteRpsEnvio semComplementoLote = Pedidos.Envio("p", Pedidos.NovoRps());
            semComplementoLote.ComplementoLote = null;
            BeltaroEnviarLoteRpsEnvio semEndereco = Pedidos.Envio("p", Pedidos.NovoRps());
            semEndereco.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.Endereco = null;

            // Sem o nome do município do tomador, ou sem o do prestador para comparar, o serviço recebe o código 0000.
            foreach (BeltaroEnviarLoteRpsEnvio envio in new[] { semComplementoRps, semComplementoLote, semEndereco })
            {
                Assert.Contains("<Protocolo>", Envia(envio));
                // Each variant is still accepted; its note is looked up by the RPS number read
                // back from the request.
                Assert.Equal("0000", Nota(envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero)["loc"]);
            }
        }

        [Fact]
        public void EnviarLoteRpsEmHomologacaoNaoGravaNota()
        {
            string rps = Pedidos.NovoRps();
            string resposta = Envia(Pedidos.Envio("h", rps));

            Assert.Contains("<Protocolo>" + Pedidos.Cnpj + ".RPS." + rps + "</Protocolo>", resposta);
            // Homologation returns a protocol in the same format, but the server keeps no note
            // with this ctr.
            Assert.DoesNotContain(servico.Servidor.Notas, n => n["ctr"] == rps);
        }

        [Fact]
        public void EnviarLoteRpsSincronoRespondeNumeroDaNfse()
        {
            string rps = Pedidos.NovoRps();
            string resposta = "";
            // Going by the timing test below, 3 is the number of query attempts and 1000 the wait
            // in milliseconds between them.
            plugin.BeltaroEnviarLoteRpsSincrono(Pedidos.Envio("p", rps), Url, null, 3, 1000, ref resposta);

            // On success the synchronous send answers with an RPS query response instead of the
            // batch receipt.
            Assert.StartsWith("<ConsultarNfseRpsResposta", resposta);
            AssertNota(Nota(rps), resposta);
        }

        [Fact]
        public void EnviarLoteRpsSincronoComErroRespondeConsultarLoteRpsResposta()
        {
            BeltaroEnviarLoteRpsEnvio envio = Pedidos.Envio("p", Pedidos.NovoRps());
            envio.Credenciais.Senha = "errada";
            string resposta = "";
            plugin.BeltaroEnviarLoteRpsSincrono(envio, Url, null, 3, 1000, ref resposta);

            // When the send itself fails, the answer takes the batch query response form and
            // carries the server's error as code E99.
            Assert.StartsWith("<ConsultarLoteRpsResposta", resposta);
            Assert.Contains("<Codigo>E99</Codigo><Mensagem>Usuario ou senha invalidos</Mensagem>", resposta);
        }

        [Fact]
        public void EnviarLoteRpsSincronoEsperaOIntervaloEntreAsTentativas()
        {
            // Em homologação o envio é aceito, mas não há consulta: as três tentativas ficam sem número.
            // O primeiro envio prepara o proxy; no segundo contam as esperas: 1 s antes da consulta e o intervalo entre as tentativas.
            Envia(Pedidos.Envio("h", Pedidos.NovoRps()));
            string resposta = "";
            Stopwatch relogio = Stopwatch.StartNew();
            // Three attempts 500 ms apart in homologation, where no query can return a number, so
            // every attempt runs out.
            plugin.BeltaroEnviarLoteRpsSincrono(Pedidos.Envio("h", Pedidos.NovoRps()), Url, null, 3, 500, ref resposta);

            Assert.Contains("<Mensagem>Não existe consulta em Homologação</Mensagem>", resposta);
            // Lower bound only: 1000 ms before the first query plus at least one 500 ms interval;
            // the measured time is shown if the assertion fails.
            Assert.True(relogio.ElapsedMilliseconds >= 1000 + 500, relogio.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public void ConsultarLoteRpsRespondeNumeroEVerificacao()
        {
            string rps = Pedidos.NovoRps();
            Envia(Pedidos.Envio("p", rps));
            string resposta = "";
            // The batch is queried with the same protocol string the send returned.
            plugin.BeltaroConsultarLoteRps(Pedidos.ConsultaLote("p", Pedidos.Cnpj + ".RPS." + rps), Url, null, ref resposta);

            // The batch query must report Situacao 4 for a note the server recorded.
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            AssertNota(Nota(rps), resposta);
        }

        [Fact]
        public void ConsultarNfseRpsRespondeNumeroEVerificacao()
        {
            string rps = Pedidos.NovoRps();
            Envia(Pedidos.Envio("p", rps));
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(Pedidos.ConsultaRps("p", rps), Url, null, ref resposta);

            AssertNota(Nota(rps), resposta);
            // Besides the NFS-e number, the RPS number itself must also appear as a Numero
            // element.
            Assert.Contains("<Numero>" + rps + "</Numero>", resposta);
        }

        [Fact]
        public void ConsultarNfsePeloNumeroRespondeNumeroEVerificacao()
        {
            Dictionary<string, string> nota = EnviaEConsulta(Pedidos.NovoRps());
            string resposta = "";
            plugin.BeltaroConsultarNfse(Pedidos.ConsultaNfse("p", nota["nfenumero"]), Url, null, ref resposta);

            // A query by NFS-e number answers with the range query response root.
            Assert.StartsWith("<ConsultarNfseFaixaResposta", resposta);
            AssertNota(nota, resposta);
        }

        [Fact]
        public void CancelarNfseUmaVez()
        {
            Dictionary<string, string> nota = EnviaEConsulta(Pedidos.NovoRps());
            string resposta = "";
            plugin.BeltaroCancelarNfse(Pedidos.Cancela("p", nota["nfenumero"]), Url, null, ref resposta);

            Assert.Contains("<RetCancelamento>", resposta);
            // nota was fetched before cancelling yet now reads SIM, so it is the server's own
            // entry, changed in place by the cancellation.
            Assert.Equal("SIM", nota["nfestatus"]);

            // A second cancel of the same number is refused and comes back as an E99 error.
            plugin.BeltaroCancelarNfse(Pedidos.Cancela("p", nota["nfenumero"]), Url, null, ref resposta);
            Assert.Contains("<Codigo>E99</Codigo><Mensagem>Nota fiscal ja cancelada</Mensagem>", resposta);
        }

        [Fact]
        public void ItemDaListaSemPontoNaoChegaAoServico()
        {
            BeltaroEnviarLoteRpsEnvio envio = Pedidos.Envio("p", Pedidos.NovoRps());
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ItemListaServico = "0107";
            // Counts the notes before sending so the test can show that the rejected item never
            // reached the server.
            int notas = servico.Servidor.Notas.Count;

            string resposta = Envia(envio);

            Assert.Contains("<Codigo>E99</Codigo><Mensagem>Item da Lista de Serviço(0107) não contém (.) ponto</Mensagem>", resposta);
            Assert.Equal(notas, servico.Servidor.Notas.Count);
        }

        [Fact]
        public void ErrosDoServicoVoltamComoE99()
        {
            string rps = Pedidos.NovoRps();
            Envia(Pedidos.Envio("p", rps));
            // Reusing an RPS number in production is refused by the server, and the message names
            // the repeated number.
            Assert.Contains("<Mensagem>Numero de controle " + rps + " ja utilizado pelo prestador</Mensagem>", Envia(Pedidos.Envio("p", rps)));

            BeltaroEnviarLoteRpsEnvio envio = Pedidos.Envio("p", Pedidos.NovoRps());
            envio.Credenciais.Senha = "errada";
            Assert.Contains("<Codigo>E99</Codigo><Mensagem>Usuario ou senha invalidos</Mensagem>", Envia(envio));

            // The protocol points at a real batch, so the wrong password is the only fault in this
            // query.
            BeltaroConsultarLoteRpsEnvio consulta = Pedidos.ConsultaLote("p", Pedidos.Cnpj + ".RPS." + rps);
            consulta.Credenciais.Senha = "errada";
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(consulta, Url, null, ref resposta);
            Assert.Contains("<Mensagem>Usuario ou senha invalidos</Mensagem>", resposta);
        }

        [Fact]
        public void ConsultasECancelamentoEmHomologacao()
        {
            string lote = "", rps = "", nfse = "", cancela = "";
            // The identifiers x and 1 match nothing; all four homologation calls must return the
            // same no-query message.
            plugin.BeltaroConsultarLoteRps(Pedidos.ConsultaLote("h", "x"), Url, null, ref lote);
            plugin.BeltaroConsultarNfseRps(Pedidos.ConsultaRps("h", "1"), Url, null, ref rps);
            plugin.BeltaroConsultarNfse(Pedidos.ConsultaNfse("h", "1"), Url, null, ref nfse);
            plugin.BeltaroCancelarNfse(Pedidos.Cancela("h", "1"), Url, null, ref cancela);

            foreach (string resposta in new[] { lote, rps, nfse, cancela })
                Assert.Contains("<Mensagem>Não existe consulta em Homologação</Mensagem>", resposta);
        }
    }
}
