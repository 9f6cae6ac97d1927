/*
 * Outer request types that Program deserializes straight from the request file, so each root
 * element must carry the class name. Each one pairs an ABRASF message with Ambiente and
 * Credenciais. Program reads only Ambiente, comparing it with "p" to choose the URL, and hands the
 * whole object to the plugin.
 */
using System.Xml.Serialization;

namespace nfsetipos
{
    /// <summary>
    /// Pedidos que o integrador entrega ao plugin: ambiente ("p" produção, "h" homologação),
    /// credenciais do prestador na prefeitura e a mensagem ABRASF 2.0.
    /// </summary>
    public class BeltaroEnviarLoteRpsEnvio
    {
        public string Ambiente;
        public Credenciais Credenciais;
        public EnviarLoteRpsEnvio EnviarLoteRpsEnvio;
        /// <summary>
        /// The ComplementoRps elements repeat directly under the root with no enclosing list
        /// element, unlike ListaRps; the nested Complemento arrays follow the same flat layout.
        /// </summary>
        [XmlElement("ComplementoRps")]
        public ComplementoRps[] ComplementoRps;
        public ComplementoLote ComplementoLote;
    }

    public class BeltaroConsultarLoteRpsEnvio
    {
        public string Ambiente;
        public Credenciais Credenciais;
        public ConsultarLoteRpsEnvio ConsultarLoteRpsEnvio;
    }

    public class BeltaroConsultarNfseRpsEnvio
    {
        public string Ambiente;
        public Credenciais Credenciais;
        public ConsultarNfseRpsEnvio ConsultarNfseRpsEnvio;
    }

    public class BeltaroConsultarNfseEnvio
    {
        public string Ambiente;
        public Credenciais Credenciais;
        public ConsultarNfseFaixaEnvio ConsultarNfseFaixaEnvio;
    }

    public class BeltaroCancelarNfseEnvio
    {
        public string Ambiente;
        public Credenciais Credenciais;
        public CancelarNfseEnvio CancelarNfseEnvio;
    }

    public class Credenciais
    {
        public string Usuario;
        /// <summary>
        /// Read as plain text from the request file.
        /// </summary>
        public string Senha;
    }

    public class Complemento
    {
        public string Nome;
        public string Valor;
    }

    public class ComplementoRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string InscricaoEstadualTomador;
        public string NomeMunicipioTomador;
        [XmlElement("Complemento")]
        public Complemento[] Complemento;
    }

    public class ComplementoLote
    {
        public tcDadosPrestador DadosPrestador;
        [XmlElement("Complemento")]
        public Complemento[] Complemento;
    }
}
