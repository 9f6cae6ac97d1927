/*
 * XmlSerializer mappings for the ABRASF 2.0 request messages and the tc types nested in them, with
 * no logic of their own. Each public field maps to a child element of the same name, so
 * Prestador/CpfCnpj/Cnpj in the XML ends up in tcIdentificacaoPrestador.CpfCnpj.Item. The messages
 * share a few leaf types: tcCpfCnpj for every document number, tcIdentificacaoRps for the RPS key
 * and tcEndereco for addresses. A missing element leaves its field at the default, which is null
 * for classes and 0 for numbers.
 */
using System;
using System.Xml.Serialization;

namespace nfsetipos
{
    /// <summary>
    /// Mensagens e tipos do padrão ABRASF 2.0, com os campos que os plugins leem.
    /// </summary>
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
    }

    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// An int field: text that is not an integer makes deserialization fail, and a missing
        /// element leaves 0.
        /// </summary>
        public int CodigoMunicipio;
    }

    public class tcLoteRps
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// ListaRps becomes a wrapper element holding one Rps element per entry; a missing wrapper
        /// leaves the field null, while an empty wrapper gives an empty array.
        /// </summary>
        [XmlArrayItem("Rps")]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// The sbyte codes are read as xs:byte, so any value outside -128..127 makes
        /// deserialization fail.
        /// </summary>
        public sbyte OptanteSimplesNacional;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// Read as xs:dateTime text, such as 2000-01-31T10:00:00.
        /// </summary>
        public DateTime DataEmissao;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public string ItemListaServico;
        public string Discriminacao;
        public int CodigoMunicipio;
    }

    public class tcValoresDeclaracaoServico
    {
        /// <summary>
        /// Decimals are read with the invariant format, so a comma separator such as 10,50 is
        /// rejected; 10.50 is accepted.
        /// </summary>
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        /// <summary>
        /// The Specified pattern: XmlSerializer sets this to true only when ValorDeducoes is
        /// present, and on write it emits the element only when the flag is true, so code can tell
        /// a value that was not sent from 0.
        /// </summary>
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        public decimal ValorCofins;
        public decimal ValorInss;
        public decimal ValorIr;
        public decimal ValorCsll;
        public decimal ValorIss;
        public decimal Aliquota;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public string Uf;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// Two XmlElement attributes of the same type require a choice identifier: either Cnpj or
        /// Cpf fills Item, and ItemElementName records which one it was. When writing,
        /// ItemElementName picks the element name, and it defaults to Cnpj because that enum value
        /// is 0.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// The member names must match the element names in the XmlElement attributes exactly.
    /// </summary>
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }
}
