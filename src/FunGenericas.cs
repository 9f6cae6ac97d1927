using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using nfsecomum;

namespace Funcoes
{
    /// <summary>
    /// Static helpers that read per-CNPJ settings from integrador_nfse.xml, rebuild CompNfse XML
    /// from a city-hall response, and wrap AES text encryption. The configuration file is opened by
    /// relative path, so it is resolved against the process's current directory.
    /// </summary>
    public static class FunGenericas
    {
        /// <summary>
        /// Verifica se através da tag do parâmetro em integrador_nfse.xml foi decidido o tratamento do numero da nota prefeitura
        /// </summary>
        /// <returns>true para nota com número completo ; false para padrão atual</returns>
        public static bool CarregaParamNumeroNotaPrefeitura(String cnpj)
        {
            XmlDocument xmlDocument;
            xmlDocument = new XmlDocument();
            // A missing file raises FileNotFoundException to the caller. Only
            // BuscaComplementosConfigurador catches it.
            xmlDocument.Load("integrador_nfse.xml");
            // Expects the file to start with the XML declaration, so the second top-level node is
            // the root element whose children are the enterprise entries.
            XmlNode parentNode = xmlDocument.FirstChild.NextSibling;
            string value = "";
            // The loop never stops early. If a CNPJ or the tag appears more than once, the last
            // occurrence wins.
            foreach (XmlNode childNode in parentNode)
            {
                XmlNode empreendimentos;
                empreendimentos = childNode.FirstChild;
                // The CNPJ must be the first child of the entry and match exactly: ordinal,
                // case-sensitive, untrimmed.
                if (empreendimentos.InnerText.Equals(cnpj))
                {
                    empreendimentos = empreendimentos.NextSibling;
                    while (empreendimentos != null)
                    {
                        if (empreendimentos.LocalName.Equals("numeroNotaPrefeitura"))
                            value = empreendimentos.InnerText;
                        empreendimentos = empreendimentos.NextSibling;
                    }
                }
            }

            // Only a lower-case "s" enables the full number. "S", any other text, or a missing tag
            // or CNPJ gives false.
            return (value.Equals("s"));
        }
        /// <summary>
        /// Carrega tags do configurador.
        /// </summary>
        /// <param name="cnpj">Empreendimentos</param>
        /// <param name="tag">Nome da tag</param>
        /// <returns>valor da tag</returns>
        public static string CarregaTagIntegrador_nfse(string cnpj, string tag)
        {
            XmlDocument xmlDocument;
            xmlDocument = new XmlDocument();
            xmlDocument.Load("integrador_nfse.xml");
            XmlNode parentNode = xmlDocument.FirstChild.NextSibling;
            string value = "";
            foreach (XmlNode childNode in parentNode)
            {
                XmlNode empreendimentos;
                empreendimentos = childNode.FirstChild;
                // Returns "" when the CNPJ or the tag is absent. Tag names are compared
                // case-sensitively against LocalName.
                if (empreendimentos.InnerText.Equals(cnpj))
                {
                    empreendimentos = empreendimentos.NextSibling;
                    while (empreendimentos != null)
                    {
                        if (empreendimentos.LocalName.Equals(tag))
                            value = empreendimentos.InnerText;
                        empreendimentos = empreendimentos.NextSibling;
                    }
                }
            }

            return value;
        }
        /// <summary>
        /// Busca a chave do configurador nos complementos do lote.
        /// </summary>
        /// <param name="envio">Objeto BeltaroEnviarLoteRpsEnvio.</param>
        /// <returns></returns>
        public static string BuscaChaveConfigurador(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            string piChaveConfigurador = "";
            if (envio.ComplementoLote != null)
            {
                // When ComplementoLote is present, its Complemento array and every Nome must be
                // non-null. Every match is logged, and the last one wins.
                for (int z = 0; z < envio.ComplementoLote.Complemento.Length; z++)
                {
                    if (envio.ComplementoLote.Complemento[z].Nome.ToLower() == "chaveconfigurador")
                    {
                        piChaveConfigurador = envio.ComplementoLote.Complemento[z].Valor;
                        Log.WriteLine("Chave no Configurador encontrada.");
                    }
                }
            }
            return piChaveConfigurador;
        }

        /// <summary>
        /// Reads the "chave" tag of the CNPJ entry from the file instead of from the lot. Returns
        /// "" when it is not found.
        /// </summary>
        public static string BuscaChaveConfigurador(string cnpj)
        {
            XmlDocument xmlDocument;
            xmlDocument = new XmlDocument();
            xmlDocument.Load("integrador_nfse.xml");
            XmlNode parentNode = xmlDocument.FirstChild.NextSibling;
            string value = "";
            foreach (XmlNode childNode in parentNode)
            {
                XmlNode empreendimentos;
                empreendimentos = childNode.FirstChild;
                if (empreendimentos.InnerText.Equals(cnpj))
                {
                    empreendimentos = empreendimentos.NextSibling;
                    while (empreendimentos != null)
                    {
                        if (empreendimentos.LocalName.Equals("chave"))
                            value = empreendimentos.InnerText;
                        empreendimentos = empreendimentos.NextSibling;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Busca o campo do complemento informado no arquivo com os complementos do configurador
        /// </summary>
        /// <param name="cnpj">String com cnpj do empreendimento</param>
        /// <param name="nomeParametro">Nome do campo que se deseja recuperar</param>
        /// <returns></returns>
        public static string BuscaComplementosConfigurador(string cnpj, string nomeParametro)
        {
            string valor = "";
            try
            {
                XmlDocument xmlDocument;
                xmlDocument = new XmlDocument();
                xmlDocument.Load("integrador_nfse.xml");
                XmlNode parentNode = xmlDocument.FirstChild.NextSibling;

                foreach (XmlNode childNode in parentNode)
                {
                    XmlNode empreendimentos;
                    empreendimentos = childNode.FirstChild;

                    // Each COMPLEMENTO entry holds the name as its first child and the value as
                    // its last child. With a single child, both point to the same node.
                    if (empreendimentos.InnerText.Equals(cnpj))
                    {
                        empreendimentos = empreendimentos.NextSibling;

                        while (empreendimentos != null)
                        {
                            if (empreendimentos.LocalName.ToUpper().Equals("COMPLEMENTO"))
                            {

                                XmlNode nomeData;
                                XmlNode valorData;

                                nomeData = empreendimentos.FirstChild;
                                valorData = empreendimentos.LastChild;

                                // Name comparison ignores case. The last matching complement wins.
                                if (nomeData.InnerText.ToUpper().Equals(nomeParametro.ToUpper()))
                                {
                                    valor = valorData.InnerText;
                                    Log.WriteLine("Parâmetro " + nomeParametro + " encontrado!");
                                    Log.WriteLine("Valor do Parâmetro: " + valor);
                                }
                            }
                            empreendimentos = empreendimentos.NextSibling;
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Log.WriteLine("Arquivo de complementos não encontrado!");
                valor = "";
            }

            return valor;
        }
        /// <summary>
        /// Busca o campo do complemento do rps do configurador recebido pelo parâmetro.
        /// </summary>
        /// <param name="envio">Objeto BeltaroEnviarLoteRpsEnvio.</param>
        /// <param name="campo">Nome do campo que se deseja recuperar.</param>
        /// <param name="numeroRps">Número do RPS.</param>
        /// <param name="serieRps">Serie do RPS.</param>
        /// <param name="tipo">Tipo do RPS.</param>
        /// <returns></returns>
        public static string BuscaCampoComplementoRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string campo, string numeroRps, string serieRps, sbyte tipo)
        {
            string piValorRetorno = "";

            // ComplementoRps must be non-null. Unlike the lot-level lookup, the first matching
            // field is returned immediately.
            for (int z = 0; z < envio.ComplementoRps.Length; z++)
            {
                if (envio.ComplementoRps[z].IdentificacaoRps.Numero.Equals(numeroRps) &&
                    envio.ComplementoRps[z].IdentificacaoRps.Serie.Equals(serieRps) &&
                    envio.ComplementoRps[z].IdentificacaoRps.Tipo.Equals(tipo))
                {
                    for (int y = 0; y < envio.ComplementoRps[z].Complemento.Length; y++)
                    {
                        // Field names are compared case-insensitively. The RPS identity (Numero,
                        // Serie, Tipo) must match exactly.
                        if (envio.ComplementoRps[z].Complemento[y].Nome.ToLower() == campo.ToLower())
                        {
                            piValorRetorno = envio.ComplementoRps[z].Complemento[y].Valor;
                            Log.WriteLine("Encontrado " + campo + ":" + piValorRetorno);
                            return piValorRetorno;
                        }
                    }
                }
            }
            return piValorRetorno;
        }
        /// <summary>
        /// Cuts the string to at most piTam characters, e.g. ("ABCDEF", 4) gives "ABCD". A null
        /// string throws.
        /// </summary>
        public static string AlfaTamanhoMax(string psString, int piTam)
        {
            if (psString.Length > piTam)
            {
                return psString.Substring(0, piTam);
            }
            else
            {
                return psString;
            }
        }

        /// <summary>
        /// Executa o cálculo da aliquota utilizando o valor da base e o valor do imposto.
        /// </summary>
        /// <param name="vlrBase">Valor da base de cálculo.</param>
        /// <param name="vlrImposto">Valor do imposto.</param>
        /// <returns>O valor da aliquota <decimal> caso a base e imposto seja maiores que zero, caso contrário, retorna zero</returns>
        public static decimal calculaAliquota(decimal vlrBase, decimal vlrImposto)
        {
            decimal aliquota = 0.00m;
            if (vlrImposto > 0 && vlrBase > 0)
            {
                // Rounds the percentage to two places through a text round trip. Both steps use
                // the current culture, so group and decimal separators match. Example: base 1000,
                // tax 25 gives 2.50; base 3, tax 1 gives 33.33.
                aliquota = System.Convert.ToDecimal((vlrImposto * 100 / vlrBase).ToString("N2"));
            }
            return aliquota;
        }


        /// <summary>
        /// Função que obtém apenas dígitos da string parâmetro
        /// </summary>
        /// <param name="psValor">String string a ser processada</param>
        /// <returns>String contendo apenas os dígitos da string parâmetro</returns>
        public static string SoNumero(string psValor)
        {
            int iDigito = 0;
            string sNumero = "";
            for (int i = 0; i < psValor.Length; i++)
            {
                // TryParse on one character accepts only 0-9, so signs and separators are dropped.
                // Example: "12.345.678/0001-90" gives "12345678000190". Empty input gives "".
                if (int.TryParse(psValor[i].ToString(), out iDigito))
                {
                    sNumero = sNumero + psValor[i];
                }
            }
            return sNumero;
        }

        /// <summary>
        /// Funcao para montar o xml de resposta para o configuador a como copia do de consulta
        /// </summary>
        /// <param name="respPrefeitura">String de resposta do webservice da prefeitura.</param>
        /// <returns>Xml do tipo CompNfse.</returns>
        public static string MontaCompNfse(string respPrefeitura)
        {
            XmlDocument xmlconsulta = new XmlDocument();
            xmlconsulta.LoadXml(respPrefeitura);
            // The "*" overloads match the local name in any namespace and return nodes in document
            // order. Index 0 is therefore the first Numero in the response, which must be the
            // NFS-e number and come before the RPS number.
            XmlNodeList resultado = xmlconsulta.GetElementsByTagName("Numero", "*");

            // The one-argument overload matches the full Name, so prefixed elements are not found
            // by these three lookups.
            XmlNodeList vecIdentificacaoRps = xmlconsulta.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList vecInfDeclaracao = xmlconsulta.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
            XmlNodeList vecDataEmissaoRps = xmlconsulta.GetElementsByTagName("DataEmissaoRps");

            XmlNodeList xlmNodeCompetencia = xmlconsulta.GetElementsByTagName("Competencia", "*");
            XmlNodeList xlmNodeOptanteSimplesNacional = xmlconsulta.GetElementsByTagName("OptanteSimplesNacional", "*");

            // IdentificacaoRps must list Numero, Serie and Tipo as its first three children, in
            // that order. XmlNodeList returns null past its end, so a missing child throws
            // NullReferenceException on InnerText.
            string numero = vecIdentificacaoRps[0].ChildNodes[0].InnerText;
            string serie = vecIdentificacaoRps[0].ChildNodes[1].InnerText;
            string tipo = vecIdentificacaoRps[0].ChildNodes[2].InnerText;

            string data = "";
            if (vecInfDeclaracao != null && vecInfDeclaracao.Count > 0)
            {
                // The declaration's second child is taken as the RPS date purely by position.
                data = vecInfDeclaracao[0].ChildNodes[1].InnerText;
            }
            else
                if (vecDataEmissaoRps != null && vecDataEmissaoRps.Count > 0)
                {
                    data = vecDataEmissaoRps[0].InnerText;
                }
            // A short value is treated as date-only and gets a midnight time, e.g. a 10-character
            // yyyy-MM-dd becomes yyyy-MM-ddT00:00:00. An empty date becomes "T00:00:00".
            if (data.Length < 12)
                data += "T00:00:00";

            XmlNodeList xmlConsultaData = xmlconsulta.GetElementsByTagName("DataEmissao", "*");

            XmlNodeList xmlNodeCodVerificac = xmlconsulta.GetElementsByTagName("CodigoVerificacao", "*");

            string compNfse;
            // The values are concatenated as-is into the markup.
            compNfse = "<CompNfse>" +
                            "<Nfse>" +
                                "<InfNfse>" +
                                    "<Numero>" + resultado[0].InnerText + "</Numero>" +
                                    "<CodigoVerificacao>" + xmlNodeCodVerificac[0].InnerText + "</CodigoVerificacao>" +
                                    "<DataEmissao>" + xmlConsultaData[0].InnerText + "</DataEmissao>" +
                                    "<DeclaracaoPrestacaoServico>" +
                                        "<InfDeclaracaoPrestacaoServico>" +
                                            "<Rps>" +
                                                "<IdentificacaoRps>" +
                                                    "<Numero>" + numero + "</Numero>" +
                                                    "<Serie>" + serie + "</Serie>" +
                                                    "<Tipo>" + tipo + "</Tipo>" +
                                                "</IdentificacaoRps>" +
                                                "<DataEmissao>" + data + "</DataEmissao>" +
                                                " <Status>1</Status>" +
                                            "</Rps>";

            compNfse += "</InfDeclaracaoPrestacaoServico>" +
                                    "</DeclaracaoPrestacaoServico>" +
                                "</InfNfse>" +
                            "</Nfse>" +
                        "</CompNfse>";

            return compNfse;
        }

        /// <summary>
        /// Funcao para montar o xml de resposta para o configuador a como copia do de consulta
        /// </summary>
        /// <param name="respPrefeitura">String de resposta do webservice da prefeitura.</param>
        /// <param name="cnpj">CNPJ do empreendimentos.</param>
        /// <param name="psNumeroNfsePrefeitura">Retorna o número da nfse sem nenhuma manipulacao feita pelo integrador.</param>
        /// <returns>Xml do tipo CompNfse.</returns>
        public static string MontaCompNfse(string respPrefeitura, string cnpj, ref string psNumeroNfsePrefeitura)
        {
            // In addition to the fields read by the two-argument overload, the response must
            // contain ValorServicos, CodigoMunicipio, Uf, ItemListaServico and Discriminacao.
            // Index 0 of an empty list is null and throws.
            XmlDocument xmlconsulta = new XmlDocument();
            xmlconsulta.LoadXml(respPrefeitura);
            XmlNodeList resultado = xmlconsulta.GetElementsByTagName("Numero", "*");

            XmlNodeList vecIdentificacaoRps = xmlconsulta.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList vecInfDeclaracao = xmlconsulta.GetElementsByTagName("InfDeclaracaoPrestacaoServico");
            XmlNodeList vecDataEmissaoRps = xmlconsulta.GetElementsByTagName("DataEmissaoRps");

            XmlNodeList xlmNodeCompetencia = xmlconsulta.GetElementsByTagName("Competencia", "*");
            XmlNodeList xlmNodeOptanteSimplesNacional = xmlconsulta.GetElementsByTagName("OptanteSimplesNacional", "*");
            XmlNodeList xlmNodeNfseSubstituida = xmlconsulta.GetElementsByTagName("NfseSubstituida", "*");

            XmlNodeList xlmNodeValorServicos = xmlconsulta.GetElementsByTagName("ValorServicos", "*");
            XmlNodeList xlmNodeCodigoMunicipio = xmlconsulta.GetElementsByTagName("CodigoMunicipio", "*");
            XmlNodeList xlmNodeUf = xmlconsulta.GetElementsByTagName("Uf", "*");
            XmlNodeList xlmNodeItemListaServico = xmlconsulta.GetElementsByTagName("ItemListaServico", "*");
            XmlNodeList xlmNodeDiscriminacao = xmlconsulta.GetElementsByTagName("Discriminacao", "*");
            XmlNodeList xlmNodeRazaoSocial = xmlconsulta.GetElementsByTagName("RazaoSocial", "*");  // guarda a razao social
            XmlNodeList xlmNodeIdentificacaoPrestador = xmlconsulta.GetElementsByTagName("IdentificacaoPrestador", "*");  // guarda a identificacaoPrestador

            string numero = vecIdentificacaoRps[0].ChildNodes[0].InnerText;
            string serie = "xx";
            try
            {
                // Any failure reading the second child, including its absence, leaves serie as
                // "xx".
                serie = vecIdentificacaoRps[0].ChildNodes[1].InnerText;
            }
            catch { }
            string tipo = vecIdentificacaoRps[0].ChildNodes[2].InnerText;

            string data = "";
            string competencia = "";
            string valorServicos = xlmNodeValorServicos[0].InnerText;
            string codigoMunicipio = xlmNodeCodigoMunicipio[0].InnerText;
            string Uf = xlmNodeUf[0].InnerText;
            string itemListaServico = xlmNodeItemListaServico[0].InnerText;
            string discriminacaoRps = xlmNodeDiscriminacao[0].InnerText;



            // como a consulta retornou o numero do RPS com mais quatro caracteres qdo a NFSe é maior que 14 caracteres
            // substring eliminando os 4 primeiros caracteres
            string strNumeroNfse;
            // When the flag is off, the number goes through retornaNumeroNfse. When it is on, the
            // city hall's text is kept unchanged.
            if (!CarregaParamNumeroNotaPrefeitura(cnpj))
            {
                strNumeroNfse = retornaNumeroNfse(resultado[0].InnerText);
            }
            else
                strNumeroNfse = resultado[0].InnerText;

            // The caller always receives the raw number, whichever form goes into the XML.
            psNumeroNfsePrefeitura = resultado[0].InnerText;

            if (vecInfDeclaracao != null && vecInfDeclaracao.Count > 0)
            {
                data = vecInfDeclaracao[0].ChildNodes[1].InnerText;
            }
            else
                if (vecDataEmissaoRps != null && vecDataEmissaoRps.Count > 0)
                {
                    data = vecDataEmissaoRps[0].InnerText;
                }

            string incentivoFiscal = "2"; //adicionado pois de outra forma o configurador não registrava mais corretamente as notas emitidas.

            XmlNodeList xlmConsultaData = xmlconsulta.GetElementsByTagName("DataEmissao", "*");

            XmlNodeList xmlNodeCodVerificac = xmlconsulta.GetElementsByTagName("CodigoVerificacao", "*");

            string xmlConsultaDataFormat = "";

            if (xlmConsultaData != null && xlmConsultaData.Count > 0)
                xmlConsultaDataFormat = xlmConsultaData[0].InnerText;
            // Completes minutes-only timestamps: a 16-character yyyy-MM-ddTHH:mm gains ":00". Any
            // value 16 to 18 characters long is extended the same way.
            if (xmlConsultaDataFormat.Length > 15 && xmlConsultaDataFormat.Length < 19)
                xmlConsultaDataFormat += ":00";



            if (data.Equals(""))     //Caso a prefeitura não envie a data de emissão do rps
                data = xmlConsultaDataFormat; //envia a mesma data de emissão da nfse (consultada)
            // Runs after the fallback above, so midnight is appended only when the chosen date is
            // short.
            if (data.Length < 12)
                data += "T00:00:00";
            if (xlmNodeCompetencia != null && xlmNodeCompetencia.Count > 0)
                competencia = xlmNodeCompetencia[0].InnerText;
            // A missing Competencia becomes "T00:00:00".
            if (competencia.Length < 12)
                competencia += "T00:00:00";

            string compNfse;
            // Numero here may be the prefix-stripped form. The version attribute is fixed at 2.00.
            compNfse = "<CompNfse><Nfse versao=\"2.00\"><InfNfse><Numero>" + strNumeroNfse + "</Numero><CodigoVerificacao>" + xmlNodeCodVerificac[0].InnerText +
                        "</CodigoVerificacao><DataEmissao>" + xmlConsultaDataFormat + "</DataEmissao>";
                
            // NfseSubstituida is emitted only when the response has one.
            if (xlmNodeNfseSubstituida != null && xlmNodeNfseSubstituida.Count > 0)
            {
                compNfse = compNfse + "<NfseSubstituida>" + xlmNodeNfseSubstituida[0].InnerText + "</NfseSubstituida>";
            }




            // ValorLiquidoNfse repeats ValorServicos. IssRetido and ExigibilidadeISS are fixed at
            // 2, and the provider address and Prestador are emitted empty. Of the inserted values,
            // only Discriminacao is escaped with SecurityElement.Escape.
            compNfse = compNfse + "<ValoresNfse><ValorLiquidoNfse>" + valorServicos + "</ValorLiquidoNfse></ValoresNfse>" +
                                "<EnderecoPrestadorServico />" +
                                "<OrgaoGerador><CodigoMunicipio>" + codigoMunicipio + "</CodigoMunicipio><Uf>" + Uf + "</Uf></OrgaoGerador>" +
                                "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" +
                                numero + "</Numero><Serie>" + serie + "</Serie><Tipo>" + tipo + "</Tipo></IdentificacaoRps><DataEmissao>" +
                                data + "</DataEmissao><Status>1</Status></Rps><Competencia>" +
                                competencia + "</Competencia><Servico><Valores><ValorServicos>" + valorServicos + "</ValorServicos></Valores>" +
                                "<IssRetido>2</IssRetido>" +
                                "<ItemListaServico>" + itemListaServico + "</ItemListaServico><Discriminacao>" + System.Security.SecurityElement.Escape(discriminacaoRps) + "</Discriminacao>" +
                                "<CodigoMunicipio>" + codigoMunicipio + "</CodigoMunicipio><ExigibilidadeISS>2</ExigibilidadeISS></Servico><Prestador />";
            // OptanteSimplesNacional is emitted only when present.
            if (xlmNodeOptanteSimplesNacional != null && xlmNodeOptanteSimplesNacional.Count > 0)
                compNfse = compNfse + "<OptanteSimplesNacional>" + xlmNodeOptanteSimplesNacional[0].InnerText + "</OptanteSimplesNacional>";
            //valor fixo , conforme solicitado pela prefeitura para correcao do problema exibido.

            compNfse = compNfse + "<IncentivoFiscal>" + incentivoFiscal + "</IncentivoFiscal>";

            compNfse += "</InfDeclaracaoPrestacaoServico>" +
                        "</DeclaracaoPrestacaoServico>" +
                        "</InfNfse>" +
                        "</Nfse>" +
            
                    "</CompNfse>";


            return compNfse;
        }


        /// <summary>
        /// Funcao para montar o xml de resposta para o configuador a como copia do de consulta
        /// </summary>
        /// <param name="respPrefeitura">String de resposta do webservice da prefeitura.</param>
        /// <param name="cnpj">CNPJ do empreendimentos.</param>
        /// <returns>Xml do tipo CompNfse.</returns>
        public static string MontaCompNfse(string respPrefeitura, string cnpj)
        {
            // The raw city-hall number is discarded by this overload.
            string psNumeroNfsePrefeitura = "0";
            return MontaCompNfse(respPrefeitura, cnpj, ref psNumeroNfsePrefeitura);
        }

        /// <summary>
        /// Obtém o número da nota.
        /// </summary>
        /// <param name="numeroNfse">Número da nota.</param>
        /// <returns>Número da nota</returns>
        public static string retornaNumeroNfse(string numeroNfse)
        {
            // Values longer than 11 characters after trimming lose their first four characters.
            // Parsing also drops leading zeros. Examples: "123400000567" becomes "567", "000789"
            // becomes "789", "" becomes "0". Non-digit text throws FormatException, and more than
            // 19 digits throws OverflowException.
            long numero = 0;
            if (numeroNfse.Trim().Length > 11)
                numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();

            if ((numeroNfse != null) && (numeroNfse != "") )
                numero = long.Parse(numeroNfse);
            return numero.ToString();
        }


        /// <summary>
        /// Verifica se no arquivo de parâmetro o mesmo está sendo passado com prefixo. Se estiver retorna o nnúmero como recebido da prefeitura, caso contrário, retira o prefixo do número.
        /// </summary>
        /// <param name="psCnpj">String cnpj do empreendimentos</param>
        /// <param name="psNumeroNfse">String numero da Nfse</param>
        /// <returns></returns>
        public static string VerificaNumeroNfseParam(string psCnpj, string psNumeroNfse)
        {
            if (CarregaParamNumeroNotaPrefeitura(psCnpj))
            {
                return psNumeroNfse;
            }
            else
            {
                // como a consulta retornou o numero do RPS com mais quatro caracteres qdo a NFSe é maior que 14 caracteres
                // substring eliminando os 4 primeiros caracteres
                return retornaNumeroNfse(psNumeroNfse);
            }
        }

        /// <summary>
        /// Funcao para eliminar quebra de linha da string
        /// </summary>
        /// <param name="str">String a eliminar </param>
        /// <returns> string sem quebra de linha</returns>
        public static string retiraQuebraLinha(string str)
        {
            // Each '\n' becomes a space and a space is always appended; '\r' is kept. Example:
            // "a\nb" becomes "a b ", and "" becomes " ".
            string[] tmpVet = str.Split('\n');
            string retorno = "";
            foreach (string tmpStr in tmpVet)
                retorno += tmpStr + " ";
            return retorno;
        }

        /// <summary>
        /// Descriptografa a mensagem
        /// </summary>
        /// <param name="chave">Chave para descriptografar. Chave recebida do configurador.</param>
        /// <param name="texto">refência da Mensagem/valor criptografado.</param>
        public static void Descrip(string chave, ref string texto)
        {
            // se o texto para descriptografar nao for vazio
            if (texto != null && !texto.Equals(""))
            {
                // Only decryption trims the input. Null or empty text is left untouched by both
                // wrappers.
                texto = FunGenericas.CriptografaAES.Descifra_Mensagem(chave, texto.Trim());
            }
        }

        /// <summary>
        /// Criptografa a mensagem
        /// </summary>
        /// <param name="chave">Chave para criptografar</param>
        /// <param name="texto">refência da Mensagem/valor descriptografado.</param>
        public static void Crip(string chave, ref string texto)
        {
            // se o texto para criptografar nao for vazio
            if (texto != null && !texto.Equals(""))
            {
                texto = FunGenericas.CriptografaAES.Cifra_Mensagem(chave, texto);
            }
        }

        /// <summary>
        /// Criptografa a string passada no algoritmo SHA1
        /// </summary>
        /// <param name="dado">Valor para criptografar</param>
        /// <returns>string criptografada</returns>
        public static string CriptografaSHA1(string dado)
        {
            // Text is encoded with Encoding.Default, so for non-ASCII input the hash matches only
            // a peer using the same code page. The 20-byte digest yields 28 Base64 characters.
            SHA1 sha = new SHA1CryptoServiceProvider();
            byte[] data = System.Text.Encoding.Default.GetBytes(dado);
            byte[] cript = sha.ComputeHash(data);
            return Convert.ToBase64String(cript);
        }

        /// <summary>
        /// Eliminar o caracter BOM:
        /// Byte Order Mark:  Caracter adicionado a saída quando a string original está em UTF8
        /// </summary>
        /// <param name="dado">String a ser tratada.</param>
        /// <returns>Retorna elemento XML transformado em string. Retorno não inclui o caracter BOM.</returns>
        public static string RetiraCaracterBOM(string dado)
        {
            // The UTF-8 preamble decodes to U+FEFF. Only one leading mark is removed, and null
            // input throws.
            string BOMMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
            if (dado.StartsWith(BOMMarkUtf8))
            {
                dado = dado.Remove(0, BOMMarkUtf8.Length);
            }
            return dado;
        }

        /// <summary>
        /// Converte um int para a respectivalmente descrição da justificativa
        /// </summary>
        /// <param name="piCodigoCancelamento">1 a 5 para retornar uma justificativa específica</param>
        /// <returns>string com a descrição da justificativa</returns>
        public static string DescJustificativaCancelamento(int piCodigoCancelamento)
        {

            // Codes outside 1..5 fall back to the text of code 1.
            switch (piCodigoCancelamento)
            {
                case 1:
                    return ("Erro na emissão");
                case 2:
                    return ("Serviço não prestado");
                case 3:
                    return ("Erro de assinatura");
                case 4:
                    return ("Duplicidade da nota");
                case 5:
                    return ("Erro de processamento");
                default:
                    return ("Erro na emissão");
            }
        }

        //  mensagem criptografada deve ser codificada em Base64
        private static byte[] bIV = { 0x50, 0x08, 0xF1, 0xDD, 0xDE, 0x3C, 0xF2, 0x18, 0x44, 0x74, 0x19, 0x2C, 0x53, 0x49, 0xAB, 0xBC };

        /// <summary>
        /// The key is a Base64 string that must decode to a valid AES key length (16, 24 or 32
        /// bytes). Output uses the default PKCS7 padding, so a 5-byte text encrypts to 16 bytes,
        /// which is 24 Base64 characters.
        /// </summary>
        public static class CriptografaAES
        {
            /// <summary>
            /// criptografa o teto recebido como parâmetro com a chave também recebida como parâmetro.
            /// </summary>
            /// <param name="chave">Chave para criptografia</param>
            /// <param name="texto">refência da Mensagem/valor descriptografado.</param>
            /// <returns>Texto criptografado</returns>
            public static string Cifra_Mensagem(string chave, string texto)
            {
                try
                {
                    // Empty or null text returns "" here, whereas decryption returns null for the
                    // same input.
                    if (!String.IsNullOrEmpty(texto))
                    {
                        byte[] bKey = Convert.FromBase64String(chave);
                        byte[] bText = new UTF8Encoding().GetBytes(texto);

                        Rijndael rijndael = new RijndaelManaged();
                        rijndael.KeySize = 128;
                        rijndael.Key = bKey;
                        rijndael.Mode = System.Security.Cryptography.CipherMode.ECB;

                        MemoryStream mStream = new MemoryStream();
                        CryptoStream encryptStream = new CryptoStream(mStream, rijndael.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);
                        encryptStream.Write(bText, 0, bText.Length);
                        // FlushFinalBlock writes the last padded block. Reading the stream before
                        // it would lose up to 16 bytes of ciphertext.
                        encryptStream.FlushFinalBlock();
                        return Convert.ToBase64String(mStream.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    nfsecomum.Log.WriteLine("Erro ao criptografar:" + ex);
                    // The error is logged and rethrown, so callers still see the original
                    // exception and stack.
                    throw;
                }
                return "";
            }

            /// <summary>
            /// descriptografa o teto recebido como parâmetro com a chave também recebida como parâmetro.
            /// </summary>
            /// <param name="chave">Chave para criptografia</param>
            /// <param name="texto">refência da Mensagem/valor descriptografado.</param>
            /// <returns>Texto criptografado</returns>
            public static string Descifra_Mensagem(string chave, string texto)
            {
                try
                {
                    if (!String.IsNullOrEmpty(texto))
                    {
                        byte[] bKey = Convert.FromBase64String(chave);
                        // The text must be valid Base64 that decodes to a multiple of 16 bytes. A
                        // wrong key usually fails on padding with CryptographicException.
                        byte[] bText = Convert.FromBase64String(texto);

                        SymmetricAlgorithm sa = new RijndaelManaged();
                        sa.KeySize = 128;
                        sa.Mode = CipherMode.ECB;

                        MemoryStream msDecrypt = new MemoryStream();
                        CryptoStream csDecrypt = new CryptoStream(msDecrypt, sa.CreateDecryptor(bKey, bIV), CryptoStreamMode.Write);
                        csDecrypt.Write(bText, 0, bText.Length);
                        csDecrypt.FlushFinalBlock();

                        UTF8Encoding encoder = new UTF8Encoding();
                        return encoder.GetString(msDecrypt.ToArray());
                    }
                    else
                    {
                        return null;
                    }

                }
                catch (Exception ex)
                {

                    // The log line includes the encrypted input.
                    nfsecomum.Log.WriteLine("Erro ao descriptografar (" + texto + "):" + ex);
                    throw;
                }
            }
        }

    }
}
