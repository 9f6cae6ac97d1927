// Exemplo que faz a parte do integrador NFS-e: cria o plugin como IPluginSolucao, lê o pedido
// de um arquivo XML, chama a operação e grava o que a prefeitura respondeu (nfsecomum).
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace exemplo
{
    /// <summary>
    /// Drives one plugin call from the command line. args[0] picks the operation and args[1] is
    /// deserialized into the matching Beltaro request. The response then goes to GravaXmlPrefeitura
    /// for the query and cancel operations and is printed at the end.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The plugin is used only through IPluginSolucao, so trying another plugin changes
            // just this line.
            IPluginSolucao plugin = new plugins.plugin_brasarex_meltato();
            string versao = "";
            // The version is printed before the argument check, so it shows even on a usage error.
            plugin.Versao(ref versao);
            Console.WriteLine("plugin_brasarex_meltato versão " + versao);
            // Too few arguments returns 2, the same exit code as an unknown operation.
            if (args.Length < 2)
            {
                Console.WriteLine("uso: exemplo.exe enviar|enviarsincrono|consultarlote|consultarrps|consultarnfse|cancelar <pedido.xml> [url]");
                return 2;
            }

            // Each plugin call fills this through ref; if a call never sets it, an empty line is
            // printed.
            string resposta = "";
            switch (args[0])
            {
                case "enviar":
                    BeltaroEnviarLoteRpsEnvio envio = Le<BeltaroEnviarLoteRpsEnvio>(args[1]);
                    plugin.BeltaroEnviarLoteRps(envio, Url(plugin, args, envio.Ambiente), null, ref resposta);
                    break;
                case "enviarsincrono":
                    BeltaroEnviarLoteRpsEnvio envioSincrono = Le<BeltaroEnviarLoteRpsEnvio>(args[1]);
                    plugin.BeltaroEnviarLoteRpsSincrono(envioSincrono, Url(plugin, args, envioSincrono.Ambiente), null, 3, 1000, ref resposta);
                    break;
                case "consultarlote":
                    BeltaroConsultarLoteRpsEnvio lote = Le<BeltaroConsultarLoteRpsEnvio>(args[1]);
                    plugin.BeltaroConsultarLoteRps(lote, Url(plugin, args, lote.Ambiente), null, ref resposta);
                    // The saved response is keyed by the provider document in CpfCnpj.Item, which
                    // is Cnpj or Cpf, whichever the XML held, and by the protocol.
                    GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(lote.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, lote.ConsultarLoteRpsEnvio.Protocolo, resposta);
                    break;
                case "consultarrps":
                    BeltaroConsultarNfseRpsEnvio rps = Le<BeltaroConsultarNfseRpsEnvio>(args[1]);
                    plugin.BeltaroConsultarNfseRps(rps, Url(plugin, args, rps.Ambiente), null, ref resposta);
                    // Here the second key is the RPS number instead of a protocol.
                    GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(rps.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, rps.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero, resposta);
                    break;
                case "consultarnfse":
                    BeltaroConsultarNfseEnvio nfse = Le<BeltaroConsultarNfseEnvio>(args[1]);
                    plugin.BeltaroConsultarNfse(nfse, Url(plugin, args, nfse.Ambiente), null, ref resposta);
                    // Here the second key is the first NFS-e number of the queried range.
                    GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(nfse.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item, nfse.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial, resposta);
                    break;
                case "cancelar":
                    BeltaroCancelarNfseEnvio cancela = Le<BeltaroCancelarNfseEnvio>(args[1]);
                    // This one identification provides both keys for storing the cancellation
                    // response.
                    tcIdentificacaoNfse identificacao = cancela.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse;
                    plugin.BeltaroCancelarNfse(cancela, Url(plugin, args, cancela.Ambiente), null, ref resposta);
                    GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(identificacao.CpfCnpj.Item, identificacao.Numero, resposta);
                    break;
                default:
                    Console.WriteLine("operação desconhecida: " + args[0]);
                    return 2;
            }
            Console.WriteLine(resposta);
            return 0;
        }

        /// <summary>
        /// The root element must match T's class name, since XmlSerializer's default root is the
        /// type name. The reader is disposed even when deserialization throws, and the exception
        /// leaves Main.
        /// </summary>
        private static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }

        // Endereço do serviço: o da linha de comando, se dado; senão o do plugin para o ambiente do pedido.
        private static string Url(IPluginSolucao plugin, string[] args, string ambiente)
        {
            // A third argument wins without asking the plugin: {"enviar","pedido.xml","X"} returns
            // "X".
            if (args.Length > 2) return args[2];
            string producao = "";
            string homologacao = "";
            plugin.RetornaURLs(ref producao, ref homologacao);
            // Only exactly "p" selects production; "h", any other value, or a null Ambiente falls
            // back to the homologation URL.
            return ambiente == "p" ? producao : homologacao;
        }
    }
}
