/*
 * These tests check CalreRen_HttpRequest and CalreRen_SseClient against the ServidorApi test
 * server, started on a free loopback port for each test instance. The server writes the method,
 * headers and body sizes back into the response text, and the assertions read them from there. The
 * request object is used as a fluent chain: Open, then header and authentication setters, then
 * Send, each returning the same object. Failures are not thrown; they set StatusCode to 0 and put
 * a message in StatusText, and Reset clears the object for reuse. The SSE tests collect handler
 * callbacks in a blocking queue and wait up to 10 seconds for each event.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalreRen.HttpRequest;
using HttpApiServer;
using Xunit;

public class HttpRequestTests : IDisposable
{
    private readonly HttpListener _servidor;
    private readonly string _url;

    public HttpRequestTests()
    {
        int puerto = PuertoLibre();
        _servidor = ServidorApi.Iniciar(puerto);
        _url = $"http://127.0.0.1:{puerto}";
    }

    public void Dispose() => _servidor.Close();

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port. The listener is stopped right away, so
    /// nothing is listening there afterwards; the unreachable-server tests rely on this.
    /// </summary>
    internal static int PuertoLibre()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return puerto;
    }

    [Theory]
    [InlineData("get")]
    [InlineData("POST")]
    [InlineData("PUT")]
    [InlineData("DELETE")]
    public void Send_CadaVerbo_RecibeLaRespuestaDelServidor(string verbo)
    {
        var http = new CalreRen_HttpRequest().Open(verbo, _url + "/recurso")
            .SetRequestHeader("Content-Type", "application/json")
            .SetRequestHeader("X-Cliente", "fox")
            .Send("{\"a\":1}");

        Assert.Equal(200, http.StatusCode);
        Assert.Equal(200, http.Status);
        Assert.Equal("OK", http.StatusText);
        Assert.Equal(CalreRen_HttpRequest.READY_STATE_DONE, http.ReadyState);
        // The verb is passed in lowercase ("get") but arrives in uppercase.
        Assert.Contains("metodo: " + verbo.ToUpper(), http.ResponseText);
        Assert.Contains("cabecera X-Cliente: fox", http.ResponseText);
        // GET y DELETE no envían cuerpo.
        bool conCuerpo = verbo == "POST" || verbo == "PUT";
        Assert.Equal(conCuerpo, http.ResponseText.Contains("{\"a\":1}"));
        Assert.Contains("X-Eco-Metodo: " + verbo.ToUpper(), http.GetAllResponseHeaders());
    }

    [Fact]
    public void Send_OctetStream_EnviaElArchivoIndicado()
    {
        string archivo = Path.GetTempFileName();
        File.WriteAllBytes(archivo, new byte[] { 1, 2, 3, 4, 5 });

        var http = new CalreRen_HttpRequest().Open("PUT", _url + "/binario")
            .SetRequestHeader("Content-Type", "application/octet-stream")
            .Send(archivo);

        Assert.Contains("cuerpo (5 bytes)", http.ResponseText);
        Assert.Contains("cabecera Content-Type: application/octet-stream", http.ResponseText);

        // A missing file sets status 0 and puts the path in the message.
        http.Send("/no/existe.bin");
        Assert.Equal(0, http.StatusCode);
        Assert.Equal("Archivo no encontrado:/no/existe.bin", http.StatusText);
    }

    [Fact]
    public void Send_ContentTypeConCharsetOSinContentType_EnviaElCuerpo()
    {
        var http = new CalreRen_HttpRequest().Open("POST", _url + "/recurso")
            .SetRequestHeader("Content-Type", "application/json; charset=utf-8")
            .Send("{\"a\":1}");
        Assert.Contains("cuerpo (7 bytes): {\"a\":1}", http.ResponseText);
        Assert.Contains("cabecera Content-Type: application/json; charset=utf-8", http.ResponseText);

        // After Reset, no Content-Type is set, and the plain text body is still sent.
        http.Reset().Open("POST", _url + "/recurso").Send("hola");
        Assert.Contains("cuerpo (4 bytes): hola", http.ResponseText);
    }

    [Fact]
    public void OpenYSend_EntradaInvalida_DejanStatusCeroYElMensaje()
    {
        // An empty method fails as early as Open, and the request is marked done.
        var http = new CalreRen_HttpRequest().Open("", _url);
        Assert.Equal(0, http.StatusCode);
        Assert.Equal("Método o URL no pueden estar vacíos", http.StatusText);
        Assert.Equal(CalreRen_HttpRequest.READY_STATE_DONE, http.ReadyState);

        // Open accepts PATCH; Send rejects it.
        http.Open("PATCH", _url + "/x").Send();
        Assert.Equal(0, http.StatusCode);
        Assert.Equal("Método HTTP no soportado: PATCH", http.StatusText);
    }

    [Fact]
    public void Send_ServidorInalcanzable_DejaStatusCeroYElMensaje()
    {
        var http = new CalreRen_HttpRequest()
            .Open("GET", $"http://127.0.0.1:{PuertoLibre()}/").Send();

        Assert.Equal(0, http.StatusCode);
        Assert.False(string.IsNullOrEmpty(http.StatusText));
    }

    [Fact]
    public void Autenticacion_LaUltimaLlamadaGanaYVaEnLaCabecera()
    {
        // The later authentication call replaces the earlier one, so Basic wins here and Bearer
        // wins in the next request.
        var http = new CalreRen_HttpRequest().Open("GET", _url + "/a").WithBearer("tok").WithBasic("a", "b").Send();
        Assert.Contains("cabecera Authorization: Basic YTpi", http.ResponseText);

        http.Reset().Open("GET", _url + "/a").SetAuthentication("a", "b").WithBearer("tok").Send();
        Assert.Contains("cabecera Authorization: Bearer tok", http.ResponseText);

        // An empty user name is rejected, and the message is stored in StatusText.
        http.Reset().WithBasic("", "clave");
        Assert.Equal("Usuario y contraseña son requeridos", http.StatusText);
    }

    [Fact]
    public void SendMultipart_EnviaCadaArchivoConSuTipoMime()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        foreach (var nombre in new[] { "a.csv", "b.xlsx", "c.bin", "d.txt" })
            File.WriteAllText(Path.Combine(dir, nombre), "1234");

        var http = new CalreRen_HttpRequest().Open("GET", _url + "/subir")
            .AddFile("datos", Path.Combine(dir, "a.csv"))
            .AddFile("datos", Path.Combine(dir, "b.xlsx"))
            .AddFile("otro", Path.Combine(dir, "c.bin"))
            .AddFile("quitar", Path.Combine(dir, "d.txt"))
            .RemoveFiles("quitar");
        Assert.Equal(2, http.GetFileCount("datos"));
        Assert.Equal(0, http.GetFileCount("quitar"));

        // The request was opened with GET, yet the multipart body is sent as POST.
        http.SendMultipart();

        Assert.Equal(200, http.StatusCode);
        Assert.Contains("metodo: POST", http.ResponseText);
        Assert.Contains("parte campo=datos archivo=a.csv tipo=text/csv tamano=4", http.ResponseText);
        // The MIME type comes from the file extension. An unknown extension becomes
        // application/octet-stream.
        Assert.Contains("parte campo=datos archivo=b.xlsx tipo=application/vnd.ms-excel tamano=4", http.ResponseText);
        Assert.Contains("parte campo=otro archivo=c.bin tipo=application/octet-stream tamano=4", http.ResponseText);
        Assert.DoesNotContain("d.txt", http.ResponseText);
        // The file list is empty after sending.
        Assert.Equal(0, http.GetFileCount("datos"));
    }

    [Fact]
    public void Multipart_ErroresDeArchivo_DejanStatusCeroYElMensaje()
    {
        var http = new CalreRen_HttpRequest().Open("POST", _url + "/subir");

        // A missing file is not added; only the message is set.
        http.AddFile("f", "/no/existe.txt");
        Assert.Equal("Archivo no encontrado:/no/existe.txt", http.StatusText);
        Assert.Equal(0, http.GetFileCount("f"));

        http.SendMultipart();
        Assert.Equal(0, http.StatusCode);
        Assert.Equal("No hay archivos para enviar", http.StatusText);
    }

    [Fact]
    public void ResetYSetTimeout_LimpianLaPeticionYCortanLaEspera()
    {
        var http = new CalreRen_HttpRequest().Open("GET", _url + "/a").SetRequestHeader("X-Viejo", "1").Send();
        http.Reset();
        Assert.Equal(CalreRen_HttpRequest.READY_STATE_UNSET, http.ReadyState);
        Assert.Equal("", http.ResponseText);
        Assert.Empty(http.GetAllResponseHeaders());
        // Reset also drops the headers set before it.
        Assert.DoesNotContain("X-Viejo", http.Open("GET", _url + "/a").Send().ResponseText);

        // Un servidor que acepta la conexión y nunca responde.
        var mudo = new TcpListener(IPAddress.Loopback, 0);
        mudo.Start();
        try
        {
            var inicio = DateTime.UtcNow;
            // Against a server that never replies, the short timeout ends Send with status 0, well
            // under 10 seconds.
            http.Reset().SetTimeout(1).Open("GET", $"http://127.0.0.1:{((IPEndPoint)mudo.LocalEndpoint).Port}/").Send();
            Assert.Equal(0, http.StatusCode);
            Assert.True(DateTime.UtcNow - inicio < TimeSpan.FromSeconds(10));
        }
        finally { mudo.Stop(); }
    }
}

public class SseClientTests : IDisposable
{
    private readonly HttpListener _servidor;
    private readonly string _url;

    public SseClientTests()
    {
        int puerto = HttpRequestTests.PuertoLibre();
        _servidor = ServidorApi.Iniciar(puerto);
        _url = $"http://127.0.0.1:{puerto}";
    }

    public void Dispose() => _servidor.Close();

    private class Registro : ISseEventHandler
    {
        public readonly BlockingCollection<string> Eventos = new BlockingCollection<string>();
        public void OnOpen() => Eventos.Add("open");
        public void OnMessage(string eventName, string data) => Eventos.Add($"{eventName}={data}");
        public void OnError(string errorMessage) => Eventos.Add("error");
        public void OnClose() => Eventos.Add("close");

        /// <summary>
        /// "(nada)" stands in for an event that did not arrive in time, so the assertion fails with
        /// a readable difference instead of waiting forever.
        /// </summary>
        public string[] Esperar(int cuantos) =>
            Enumerable.Range(0, cuantos).Select(_ => Eventos.TryTake(out var e, 10000) ? e : "(nada)").ToArray();
    }

    [Fact]
    public void Connect_RecibeEventosConDatosMultilineaYDisconnectCierra()
    {
        var registro = new Registro();
        var sse = new CalreRen_SseClient().WithBearer("tok");

        Assert.True(sse.Connect(_url + "/sse", registro));

        // The server's greeting repeats the Authorization value. Multi-line data arrives joined
        // with '\n', and an event with no name is reported as message.
        Assert.Equal(new[] { "open", "saludo=hola Bearer tok", "datos=linea 1\nlinea 2", "message=fin" }, registro.Esperar(4));
        // El servidor cierra el flujo tras el último evento.
        Assert.Equal("close", registro.Esperar(1)[0]);
        Assert.False(sse.IsConnected());
        Assert.Equal(CalreRen_SseClient.SSE_STATE_CLOSED, sse.ConnectionState);

        sse.Disconnect();
        // Disconnecting a stream that is already closed sends no second close.
        Assert.False(registro.Eventos.TryTake(out _, 500));
    }

    [Fact]
    public void Disconnect_ConIntentoPendiente_LoCancela()
    {
        // Un servidor que acepta la conexión y nunca responde.
        var mudo = new TcpListener(IPAddress.Loopback, 0);
        mudo.Start();
        try
        {
            var registro = new Registro();
            var sse = new CalreRen_SseClient();
            sse.Connect($"http://127.0.0.1:{((IPEndPoint)mudo.LocalEndpoint).Port}/sse", registro);
            Thread.Sleep(300);
            sse.Disconnect();
            // A Disconnect during a pending connection attempt still reports close.
            Assert.Equal("close", registro.Esperar(1)[0]);
            Assert.Equal(CalreRen_SseClient.SSE_STATE_CLOSED, sse.ConnectionState);

            // Durante la espera antes de reconectar ("retry: 300").
            sse.Connect(_url + "/sse?falla=1", registro);
            Assert.Equal(new[] { "open", "saludo=hola anonimo", "datos=linea 1\nlinea 2", "error" }, registro.Esperar(4));
            sse.Disconnect();
            // The leftover event, if any, becomes the failure message.
            Assert.False(registro.Eventos.TryTake(out var tarde, 1500), tarde);
        }
        finally { mudo.Stop(); }
    }

    [Fact]
    public void Connect_FlujoRoto_ReconectaConLastEventId()
    {
        var registro = new Registro();
        var sse = new CalreRen_SseClient().WithBasic("a", "b");

        sse.Connect(_url + "/sse?falla=1", registro);

        // Tras el corte solo llega el evento posterior al último id recibido.
        Assert.Equal(new[] { "open", "saludo=hola Basic YTpi", "datos=linea 1\nlinea 2", "error", "open", "message=fin" },
            registro.Esperar(6));
        sse.Dispose();
    }

    [Fact]
    public void Connect_SinReintentos_AvisaYCierra()
    {
        var registro = new Registro();
        var sse = new CalreRen_SseClient().SetMaxRetries(0).SetRequestHeader("X-A", "1");

        sse.Connect($"http://127.0.0.1:{HttpRequestTests.PuertoLibre()}/sse", registro);

        // With no retries allowed, the error is reported twice and then close, and the client ends
        // closed.
        Assert.Equal(new[] { "error", "error", "close" }, registro.Esperar(3));
        Assert.False(sse.IsConnected());
        Assert.Equal(CalreRen_SseClient.SSE_STATE_CLOSED, sse.ConnectionState);

        // Una URL mal formada se avisa igual, sin tumbar el proceso.
        sse.Connect("http://", registro);
        // A malformed URL is reported through the same callbacks and does not throw.
        Assert.Equal(new[] { "error", "error", "close" }, registro.Esperar(3));
    }
}
