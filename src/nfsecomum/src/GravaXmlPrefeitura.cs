using System;
using System.IO;
using System.Security.Cryptography;
using Funcoes;


namespace nfsecomum
{
    /// <summary>
    /// Grava em disco o XML recebido da Prefeitura.
    /// </summary>
    public static class GravaXmlPrefeitura
    {

        /// <summary>
        /// Grava o XML (string) recebido da Prefeitura
        /// </summary>
        /// <param name="psCnpj">CNPJ do empreendimentos. Será o nome do arquivo.</param>
        /// <param name="psNumeroNota">Número da Nota. Será concatenado ao nome do arquivo.</param>
        /// <param name="psXml">XML que a Prefeitura retornou.</param>
        /// <returns>TRUE se foi gravado. FALSE se não foi gravado.</returns>
        public static bool GravaXmlPrefeituraConsulta(string psCnpj, string psNumeroNota, string psXml)
        {
            // The target directory comes from this tag in the CNPJ's entry of integrador_nfse.xml.
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota, psXml, "DirXmlPrefeituraConsulta");
        }
        public static bool GravaXmlPrefeituraCancelamento(string psCnpj, string psNumeroNota, string psXml)
        {
            // The "_canc" suffix keeps a cancellation response from overwriting the consultation
            // file of the same note, e.g. CNPJ_55_canc.xml beside CNPJ_55.xml.
            return GravaXmlPrefeituraDir(psCnpj, psNumeroNota + "_canc", psXml, "DirXmlPrefeituraCancelamento"); 
        }


        /// <summary>
        /// Grava o XML (string) recebido da Prefeitura
        /// </summary>
        /// <param name="psCnpj">CNPJ do empreendimentos. Será o nome do arquivo.</param>
        /// <param name="psNumeroNota">Número da Nota. Será concatenado ao nome do arquivo.</param>
        /// <param name="psXml">XML que a Prefeitura retornou.</param>
        /// <returns>TRUE se foi gravado. FALSE se não foi gravado.</returns>
        private static bool GravaXmlPrefeituraDir(string psCnpj, string psNumeroNota, string psXml, string psTag)
        {
            Log.WriteLine("Verificando gravacao XML da prefeitura...");
            // All three arguments must be non-null, since Trim throws on null. Blank values are
            // rejected with false.
            if (psCnpj.Trim() == "" ||
                psNumeroNota.Trim() == "" ||
                psXml.Trim() == "")
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: parametro de entrada invalido.");
                return false;
            }

            //Recupera nome do diretorio onde será gravado o XML da prefeitura
            string piDirDestino = "";

            try
            {
                // Any error reading the configuration, such as a missing or malformed file,
                // becomes a logged false instead of an exception.
                piDirDestino = FunGenericas.CarregaTagIntegrador_nfse(psCnpj, psTag).Trim();
            }
            catch (Exception ex)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura: erro na selecao do parametro do xml do Configurador: " + psTag + " - " + ex.Message);
                return false;
            }
            // A CNPJ without this tag is skipped silently with false, so saving is optional per
            // enterprise.
            if (piDirDestino == "")
            {
                return false;
            }

            Log.WriteLine("Gravando XML da prefeitura...");
            if (!Directory.Exists(piDirDestino))
            {
                try
                {
                    // CreateDirectory also creates any missing parent directories.
                    Directory.CreateDirectory(piDirDestino);
                }
                catch (Exception ex)
                {
                    Log.WriteLine("Erro na gravacao do XML da Prefeitura: Erro na criacao do diretorio \"" + piDirDestino + "\": " + ex.Message);
                    return false;
                }
            }

            // A file with the same CNPJ and number is overwritten. StreamWriter writes UTF-8
            // without a byte order mark.
            string piArc = Path.Combine(piDirDestino, psCnpj + "_" + psNumeroNota + ".xml");
            try
            {
                using (StreamWriter arquivo = new StreamWriter(piArc))
                {
                    arquivo.Write(psXml);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Erro na gravacao do XML da Prefeitura! Arquivo: \"" + piArc + "\"  -  " + ex.Message);
                return false;
            }
            Log.WriteLine("XML da prefeitura salvo com sucesso: " + piArc);
            return true;
        }
    }
}
