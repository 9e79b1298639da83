// Hace la parte del host FoxPro: crea CalreRen.HttpRequest y CalreRen.SseClient y los usa
// contra la URL base dada. Uso: HttpRequestExample.exe <url base> <archivo a subir>
using System;
using System.Threading;
using CalreRen.HttpRequest;

namespace HttpRequestExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both arguments are required; a missing one throws IndexOutOfRangeException. The
            // trailing slash is removed so that paths starting with a slash can be appended.
            string baseUrl = args[0].TrimEnd('/');
            string archivo = args[1];

            // One request object is reused for all calls. Reset comes before each new Open, and
            // the setup calls return the same object so they can be chained.
            var http = new CalreRen_HttpRequest();
            Mostrar("GET", http.Open("GET", baseUrl + "/clientes?id=7").Send());

            http.Reset().Open("POST", baseUrl + "/clientes")
                .SetRequestHeader("Content-Type", "application/json")
                .WithBearer("token-de-ejemplo");
            Mostrar("POST JSON", http.Send("{\"nombre\":\"Ana\",\"saldo\":12.5}"));

            http.Reset().Open("POST", baseUrl + "/subidas").AddFile("documento", archivo);
            Mostrar("POST multipart", http.SendMultipart());

            // Events reach Manejador during the two-second pause before Disconnect.
            var sse = new CalreRen_SseClient();
            sse.Connect(baseUrl + "/sse", new Manejador());
            Thread.Sleep(2000);
            sse.Disconnect();
        }

        private static void Mostrar(string titulo, CalreRen_HttpRequest http)
        {
            Console.WriteLine($"== {titulo}: StatusCode={http.StatusCode} StatusText={http.StatusText}");
            Console.WriteLine(http.ResponseText);
            foreach (string cabecera in http.GetAllResponseHeaders())
                Console.WriteLine("  " + cabecera);
        }

        /// <summary>
        /// Each callback only prints what it receives.
        /// </summary>
        private class Manejador : ISseEventHandler
        {
            public void OnOpen() => Console.WriteLine("SSE OnOpen");
            public void OnMessage(string eventName, string data) => Console.WriteLine($"SSE OnMessage {eventName}: {data}");
            public void OnError(string errorMessage) => Console.WriteLine("SSE OnError " + errorMessage);
            public void OnClose() => Console.WriteLine("SSE OnClose");
        }
    }
}
