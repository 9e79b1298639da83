// Stand-in (stubs/) de la API web: arranca ServidorApi en 127.0.0.1 en el puerto indicado.
using System;
using System.Threading;

namespace HttpApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8085;
            ServidorApi.Iniciar(puerto);
            Console.WriteLine($"Servidor de pruebas escuchando en http://127.0.0.1:{puerto}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
