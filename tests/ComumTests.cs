/*
 * Checks the shared integrator helpers against configuration and folders found in the test working
 * directory. GravaXmlPrefeitura writes the municipality's raw XML for each prestador. FunGenericas
 * reads configuration tags and complements, rebuilds a CompNfse from a consultation answer,
 * encrypts and decrypts with the configurator key, and formats numbers and text. Pedidos.Cnpj is
 * the prestador with a consultation folder and shortened note numbers; 99888777000166 has neither.
 */
using System.IO;
using System.Text;
using Funcoes;
using nfsecomum;
using nfsetipos;
using Xunit;

namespace tests
{
    public class ComumTests
    {
        // Resposta de consulta da prefeitura, de onde o integrador monta o CompNfse.
        private const string RespostaPrefeitura =
            "<ConsultarNfseRpsResposta><CompNfse><Nfse><InfNfse><Numero>202600000000123</Numero><CodigoVerificacao>AB12</CodigoVerificacao>" +
            "<DataEmissao>2026-12-10T10:30</DataEmissao><OrgaoGerador><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf></OrgaoGerador>" +
            "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>1001</Numero><Serie>RPS</Serie><Tipo>1</Tipo></IdentificacaoRps>" +
            "<DataEmissao>2026-12-09</DataEmissao></Rps><Competencia>2026-12-01</Competencia><Servico><Valores><ValorServicos>900.00</ValorServicos></Valores>" +
            "<ItemListaServico>01.07</ItemListaServico><Discriminacao>Suporte</Discriminacao></Servico></InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico>" +
            "</InfNfse></Nfse></CompNfse></ConsultarNfseRpsResposta>";

        [Fact]
        public void GravaXmlPrefeituraNaPastaDoIntegrador()
        {
            // Each call returns true once the text is written under a folder of the working
            // directory. A consultation goes to xml_consulta/<cnpj>_<numero>.xml and a
            // cancellation to xml_cancelamento/<cnpj>_<numero>_canc.xml, so number 77 gives
            // 11222333000181_77.xml and 11222333000181_77_canc.xml.
            Assert.True(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(Pedidos.Cnpj, "77", "<consulta/>"));
            Assert.True(GravaXmlPrefeitura.GravaXmlPrefeituraCancelamento(Pedidos.Cnpj, "77", "<cancela/>"));

            // The file holds exactly the text passed in, with nothing added.
            Assert.Equal("<consulta/>", File.ReadAllText(Path.Combine("xml_consulta", Pedidos.Cnpj + "_77.xml")));
            Assert.Equal("<cancela/>", File.ReadAllText(Path.Combine("xml_cancelamento", Pedidos.Cnpj + "_77_canc.xml")));
        }

        [Fact]
        public void GravaXmlPrefeituraRecusaArgumentoVazioEPrestadorSemPasta()
        {
            // A CNPJ made only of spaces is refused with false, and so is an empty XML text on the
            // next line; neither throws.
            Assert.False(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(" ", "77", "<x/>"));
            Assert.False(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(Pedidos.Cnpj, "77", ""));
            // For a prestador whose DirXmlPrefeituraConsulta reads empty, the call gives false and
            // creates no file.
            Assert.False(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta("99888777000166", "78", "<x/>"));
            Assert.False(File.Exists(Path.Combine("xml_consulta", "99888777000166_78.xml")));

            // O arquivo não pode ser escrito: aqui o seu nome já é uma pasta.
            Directory.CreateDirectory(Path.Combine("xml_consulta", Pedidos.Cnpj + "_79.xml"));
            // A write failure, here caused by a directory sitting at the target path, is reported
            // as false instead of thrown. The directory stays behind, and CreateDirectory accepts
            // it again on the next run.
            Assert.False(GravaXmlPrefeitura.GravaXmlPrefeituraConsulta(Pedidos.Cnpj, "79", "<x/>"));
        }

        [Fact]
        public void LeConfiguracoesEComplementos()
        {
            // An unknown prestador yields an empty string for a tag, not an error.
            Assert.Equal("xml_consulta", FunGenericas.CarregaTagIntegrador_nfse(Pedidos.Cnpj, "DirXmlPrefeituraConsulta"));
            Assert.Equal("", FunGenericas.CarregaTagIntegrador_nfse("99888777000166", "DirXmlPrefeituraConsulta"));
            Assert.Equal("MDEyMzQ1Njc4OWFiY2RlZg==", FunGenericas.BuscaChaveConfigurador(Pedidos.Cnpj));
            // The parameter reads false for Pedidos.Cnpj and true for the other prestador. The
            // false case is the one whose NFS-e numbers MontaCompNfse and VerificaNumeroNfseParam
            // shorten.
            Assert.False(FunGenericas.CarregaParamNumeroNotaPrefeitura(Pedidos.Cnpj));
            Assert.True(FunGenericas.CarregaParamNumeroNotaPrefeitura("99888777000166"));
            // A complement that is found comes back as text, here "0107". A prestador without it
            // gives an empty string.
            Assert.Equal("0107", FunGenericas.BuscaComplementosConfigurador(Pedidos.Cnpj, "codigotributacao"));
            Assert.Equal("", FunGenericas.BuscaComplementosConfigurador("99888777000166", "CodigoTributacao"));
            // Um complemento sem nome nem valor no arquivo é erro, não um parâmetro ausente.
            Assert.ThrowsAny<System.Exception>(() => FunGenericas.BuscaComplementosConfigurador("55444333000122", "CodigoTributacao"));

            BeltaroEnviarLoteRpsEnvio envio = Pedidos.Envio("p", "1001");
            // Given a request, the key is the ChaveConfigurador complement of ComplementoLote,
            // returned with its punctuation kept.
            Assert.Equal("46.395.000/0001-39", FunGenericas.BuscaChaveConfigurador(envio));
            // RPS complements are matched on number, series and type. The name CONTRATO still
            // finds the entry stored as Contrato, while RPS 1002, absent from the request, gives
            // an empty string.
            Assert.Equal("42", FunGenericas.BuscaCampoComplementoRps(envio, "CONTRATO", "1001", "RPS", 1));
            Assert.Equal("", FunGenericas.BuscaCampoComplementoRps(envio, "Contrato", "1002", "RPS", 1));
        }

        [Fact]
        public void MontaCompNfseDaRespostaDaPrefeitura()
        {
            // Without a prestador, the 15-digit number is kept whole.
            string simples = FunGenericas.MontaCompNfse(RespostaPrefeitura);
            Assert.Contains("<Numero>202600000000123</Numero><CodigoVerificacao>AB12</CodigoVerificacao>", simples);
            Assert.Contains("<Numero>1001</Numero><Serie>RPS</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2026-12-01T00:00:00</DataEmissao>", simples);

            string numeroPrefeitura = "";
            // With Pedidos.Cnpj the InfNfse number is cut to its sequence, so 202600000000123
            // becomes 123. The full number comes back through numeroPrefeitura.
            string semPrefixo = FunGenericas.MontaCompNfse(RespostaPrefeitura, Pedidos.Cnpj, ref numeroPrefeitura);
            Assert.Equal("202600000000123", numeroPrefeitura);
            Assert.Contains("<InfNfse><Numero>123</Numero>", semPrefixo);
            // A time without seconds gains :00, and a date-only field gains T00:00:00.
            Assert.Contains("<DataEmissao>2026-12-10T10:30:00</DataEmissao>", semPrefixo);
            Assert.Contains("<Competencia>2026-12-01T00:00:00</Competencia><Servico><Valores><ValorServicos>900.00</ValorServicos>", semPrefixo);
            Assert.Contains("<OrgaoGerador><CodigoMunicipio>3550308</CodigoMunicipio><Uf>SP</Uf></OrgaoGerador>", semPrefixo);

            // For a prestador whose parameter reads true, the full number stays.
            Assert.Contains("<InfNfse><Numero>202600000000123</Numero>", FunGenericas.MontaCompNfse(RespostaPrefeitura, "99888777000166"));

            // A discriminação do serviço volta como texto do XML, com & e < escapados.
            string comE = FunGenericas.MontaCompNfse(RespostaPrefeitura.Replace(">Suporte<", ">Suporte &amp; rede &lt;TI&gt;<"), Pedidos.Cnpj);
            // LoadXml throws on malformed XML, so this line proves the escaped text keeps the
            // document valid.
            new System.Xml.XmlDocument().LoadXml(comE);
            Assert.Contains("<Discriminacao>Suporte &amp; rede &lt;TI&gt;</Discriminacao>", comE);
        }

        [Fact]
        public void CripEDescripVoltamAoTexto()
        {
            // The configurator key of Pedidos.Cnpj is the cipher key. Crip and Descrip replace the
            // string in place through ref.
            string chave = FunGenericas.BuscaChaveConfigurador(Pedidos.Cnpj);
            string texto = "senha do prestador";
            FunGenericas.Crip(chave, ref texto);
            Assert.NotEqual("senha do prestador", texto);
            string cifrado = texto;
            FunGenericas.Descrip(chave, ref texto);
            Assert.Equal("senha do prestador", texto);

            // Chave errada ou inválida: o erro chega a quem chama e o texto fica como estava.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => FunGenericas.Descrip("ZmVkY2JhOTg3NjU0MzIxMA==", ref cifrado));
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => FunGenericas.Crip("MTIz", ref texto));
            // The failed Crip call left the ref argument untouched.
            Assert.Equal("senha do prestador", texto);
        }

        [Fact]
        public void FuncoesDeTextoENumero()
        {
            // The year prefix and leading zeros are dropped: 202600000000123 becomes 123, and 0045
            // becomes 45.
            Assert.Equal("123", FunGenericas.retornaNumeroNfse("202600000000123"));
            Assert.Equal("45", FunGenericas.retornaNumeroNfse("0045"));
            // 4000000000 comes back unchanged for the shortening prestador, while the 15-digit
            // form on the next line is shortened.
            Assert.Equal("4000000000", FunGenericas.VerificaNumeroNfseParam(Pedidos.Cnpj, "4000000000"));
            Assert.Equal("123", FunGenericas.VerificaNumeroNfseParam(Pedidos.Cnpj, "202600000000123"));
            Assert.Equal("202600000000123", FunGenericas.VerificaNumeroNfseParam("99888777000166", "202600000000123"));
            // 0.72 fits 6.5 / 900 × 100 = 0.7222, rounded to two places. A zero base gives 0
            // instead of a division error.
            Assert.Equal(0.72m, FunGenericas.calculaAliquota(900m, 6.5m));
            Assert.Equal(0m, FunGenericas.calculaAliquota(0m, 6.5m));
            Assert.Equal("11222333000181", FunGenericas.SoNumero("11.222.333/0001-81"));
            Assert.Equal("abc", FunGenericas.AlfaTamanhoMax("abcdef", 3));
            Assert.Equal("ab", FunGenericas.AlfaTamanhoMax("ab", 3));
            // Each line break becomes a space, and the expected result ends with a trailing space.
            Assert.Equal("a b ", FunGenericas.retiraQuebraLinha("a\nb"));
            // The UTF-8 byte order mark, decoded as a leading U+FEFF character, is removed.
            Assert.Equal("<a/>", FunGenericas.RetiraCaracterBOM(Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble()) + "<a/>"));
            // Justification codes map to fixed Portuguese texts.
            Assert.Equal("Duplicidade da nota", FunGenericas.DescJustificativaCancelamento(4));
            Assert.Equal("Erro na emissão", FunGenericas.DescJustificativaCancelamento(9));
            // The expected value is the Base64 form of the SHA-1 digest, not hexadecimal.
            Assert.Equal("qUqP5cyxm6YcTAhz05Hph5gvu9M=", FunGenericas.CriptografaSHA1("test"));
        }
    }
}
