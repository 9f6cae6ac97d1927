namespace nfsecomum
{
    /// <summary>
    /// Rotinas comuns aos plugins.
    /// </summary>
    public static class Rotinas
    {
        /// <summary>
        /// Resposta para operação que o plugin não implementa.
        /// </summary>
        /// <param name="operacao">Nome da operação.</param>
        /// <returns>ListaMensagemRetorno com o erro E99.</returns>
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo><Mensagem>Operação " + operacao + " não implementada para esta prefeitura</Mensagem></MensagemRetorno></ListaMensagemRetorno>";
        }
    }
}
