// Stand-in do web service ISSQN da prefeitura (wservice), não faz parte do produto.
// Uso: mono issqn_wservice.exe <porta> <usuario> <senha>
using System;
using System.Threading;

namespace issqn_wservice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("uso: issqn_wservice.exe <porta> <usuario> <senha>");
                Environment.Exit(2);
            }
            ServidorIssqn servidor = new ServidorIssqn(int.Parse(args[0]), args[1], args[2]);
            servidor.Inicia();
            Console.WriteLine("stand-in ISSQN ouvindo em " + servidor.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
