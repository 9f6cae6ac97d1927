using System;
using System.IO;

namespace nfsecomum
{
    /// <summary>
    /// Log do integrador: acrescenta cada linha, com data e hora, ao arquivo nfse.log do diretório corrente.
    /// </summary>
    public static class Log
    {
        private static readonly object trava = new object();

        public static void WriteLine(string linha)
        {
            lock (trava)
            {
                File.AppendAllText("nfse.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
            }
        }
    }
}
