// Stand-in (stubs/): sustituye a la API web con la que habla el host FoxPro a través de
// CalreRen.HttpRequest / CalreRen.SseClient. Servidor HttpListener en 127.0.0.1 que responde
// a partir de lo que recibe: eco de método, cabeceras y cuerpo; partes multipart recibidas;
// y un flujo SSE (/sse) que respeta Last-Event-ID ("?falla=1" corta la primera conexión).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HttpApiServer
{
    public static class ServidorApi
    {
        // id, evento y líneas de datos de cada evento SSE.
        private static readonly string[][] Eventos =
        {
            new[] { "1", "saludo", "hola {0}" },
            new[] { "2", "datos", "linea 1", "linea 2" },
            new[] { "3", "message", "fin" },
        };

        public static HttpListener Iniciar(int puerto)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Atender(ctx));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Atender(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.Url.AbsolutePath == "/sse") { EnviarSse(ctx); return; }

                byte[] cuerpo;
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    cuerpo = ms.ToArray();
                }

                var sb = new StringBuilder();
                sb.AppendLine($"metodo: {ctx.Request.HttpMethod}");
                sb.AppendLine($"ruta: {ctx.Request.Url.PathAndQuery}");
                foreach (string nombre in ctx.Request.Headers.AllKeys)
                    sb.AppendLine($"cabecera {nombre}: {ctx.Request.Headers[nombre]}");

                string tipo = ctx.Request.ContentType ?? "";
                if (tipo.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                    DescribirPartes(tipo, cuerpo, sb);
                else
                    sb.AppendLine($"cuerpo ({cuerpo.Length} bytes): {Encoding.UTF8.GetString(cuerpo)}");

                byte[] respuesta = Encoding.UTF8.GetBytes(sb.ToString());
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.AddHeader("X-Eco-Metodo", ctx.Request.HttpMethod);
                ctx.Response.ContentLength64 = respuesta.Length;
                ctx.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                ctx.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error atendiendo la petición: " + ex.Message);
                try { ctx.Response.Abort(); } catch { }
            }
        }

        // Cada parte: campo, nombre de archivo, tipo de contenido y tamaño en bytes.
        private static void DescribirPartes(string tipo, byte[] cuerpo, StringBuilder sb)
        {
            string limite = "--" + tipo.Split(';').Select(p => p.Trim())
                .First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                .Substring(9).Trim('"');
            // Latin1 conserva un carácter por byte, así los tamaños son de bytes.
            string texto = Encoding.GetEncoding("ISO-8859-1").GetString(cuerpo);
            foreach (string parte in texto.Split(new[] { limite }, StringSplitOptions.None))
            {
                int fin = parte.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (fin < 0) continue;
                string cabeceras = parte.Substring(0, fin);
                int tamano = parte.Length - fin - 4 - 2; // sin el CRLF antes del límite
                string campo = Regex.Match(cabeceras, "name=\"?([^\";\r\n]*)").Groups[1].Value;
                string archivo = Regex.Match(cabeceras, "filename=\"?([^\";\r\n]*)").Groups[1].Value;
                string tipoParte = Regex.Match(cabeceras, @"Content-Type:\s*([^\r\n]*)", RegexOptions.IgnoreCase).Groups[1].Value;
                sb.AppendLine($"parte campo={campo} archivo={archivo} tipo={tipoParte} tamano={tamano}");
            }
        }

        private static void EnviarSse(HttpListenerContext ctx)
        {
            int.TryParse(ctx.Request.Headers["Last-Event-ID"], out int ultimo);
            bool cortar = ctx.Request.QueryString["falla"] == "1" && ultimo == 0;

            ctx.Response.ContentType = "text/event-stream";
            // Al cortar se anuncia una longitud que no llega, así el cliente ve un flujo roto.
            if (cortar) ctx.Response.ContentLength64 = 1 << 20;
            else ctx.Response.SendChunked = true;
            var salida = ctx.Response.OutputStream;
            Escribir(salida, "retry: 300\n\n");
            foreach (var ev in Eventos.Where(e => int.Parse(e[0]) > ultimo))
            {
                var sb = new StringBuilder($"id: {ev[0]}\nevent: {ev[1]}\n");
                // El saludo nombra la autorización recibida, si la hay.
                string quien = ctx.Request.Headers["Authorization"] ?? "anonimo";
                foreach (string linea in ev.Skip(2)) sb.Append($"data: {string.Format(linea, quien)}\n");
                Escribir(salida, sb.Append('\n').ToString());
                Thread.Sleep(50);
                if (cortar && ev[0] == "2")
                {
                    ctx.Response.Abort();
                    return;
                }
            }
            ctx.Response.Close();
        }

        private static void Escribir(Stream salida, string texto)
        {
            byte[] datos = Encoding.UTF8.GetBytes(texto);
            salida.Write(datos, 0, datos.Length);
            salida.Flush();
        }
    }
}
