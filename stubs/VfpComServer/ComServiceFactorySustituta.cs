// Stand-in (stubs/): sustituye a COM de Windows y al servidor COM VFP para hosts sin COM.
// Crea por ProgID los objetos sustitutos de este archivo y ejecuta cada delegado, en orden,
// en un único hilo dedicado (el equivalente del hilo STA). Los objetos calculan a partir de
// lo que reciben y de datos.json, junto a este archivo.
using System.Collections.Concurrent;
using System.Data;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text.Json;
using BelvoDex.Contracts.Common;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace VfpComServer;

public sealed class ComServiceFactorySustituta : IComServiceFactory, IDisposable
{
    private readonly BlockingCollection<Task> _cola = new();
    private readonly Dictionary<string, Func<object>> _clases;
    /// <summary>Partidas conservadas por tabla destino, mientras viva la factoría.</summary>
    private readonly Dictionary<string, DataTable> _tablas = new(StringComparer.OrdinalIgnoreCase);

    public ComServiceFactorySustituta()
    {
        _clases = new(StringComparer.OrdinalIgnoreCase)
        {
            ["belvodex.core.AppContext"] = () => new AppContext(),
            ["belvodex.gestion.ComInfo"] = () => new ComInfo(),
            ["belvodex.gestion.ContabilidadContable"] = () => new ContabilidadContable(_tablas),
            ["belvodex.gestion.ContabilidadGestion"] = () => new ContabilidadGestion(),
            ["belvodex.gestion.MasSaldo"] = () => new MasSaldo(),
        };
        new Thread(() =>
        {
            foreach (var tarea in _cola.GetConsumingEnumerable())
            {
                // Una tarea cancelada antes de empezar ya no se puede ejecutar.
                try { tarea.RunSynchronously(); } catch (InvalidOperationException) { }
            }
        }) { Name = "VfpComServer", IsBackground = true }.Start();
    }

    public Task<T> RunOnStaAsync<T>(Func<T> func, CancellationToken cancellationToken = default)
    {
        var tarea = new Task<T>(func, cancellationToken);
        _cola.Add(tarea);
        return tarea;
    }

    public object CreateByProgId(string progId) =>
        _clases.TryGetValue(progId, out var crear)
            ? crear()
            : throw new ErpException($"ProgID '{progId}' no encontrado en el registro.", -1, nameof(ComServiceFactorySustituta), null, null);

    public void Dispose() => _cola.CompleteAdding();
}

/// <summary>Sustituto de <c>belvodex.core.AppContext</c>: guarda la conexión, la traza y las variables.</summary>
public sealed class AppContext
{
    public string cSqlStringConnect { get; set; } = "";
    public string cTraceId { get; set; } = "";
    public Dictionary<string, object?> Variables { get; } = new(StringComparer.OrdinalIgnoreCase);

    public void Register(string nombre, object? valor) => Variables[nombre] = valor;
}

/// <summary>Sustituto de <c>belvodex.gestion.ComInfo</c>.</summary>
public sealed class ComInfo
{
    public int GetVersion() => typeof(ComInfo).Assembly.GetName().Version!.Major;
    public string GetInfo() => $"Servidor VFP sustituto en {Environment.MachineName} ({RuntimeInformation.OSDescription})";
}

/// <summary>Sustituto de <c>belvodex.gestion.MasSaldo</c> (IMasSaldo).</summary>
public sealed class MasSaldo
{
    public int status { get; set; }
    public int socio { get; set; }
    public string empresa { get; set; } = "";
    public string campania { get; set; } = "";
    public string cuenta { get; set; } = "";
}

/// <summary>Sustituto de <c>belvodex.gestion.ContabilidadContable</c>.</summary>
public sealed class ContabilidadContable
{
    private const int ConservarMovimiento = 1;
    private readonly Dictionary<string, DataTable> _tablas;

    public ContabilidadContable(Dictionary<string, DataTable> tablas) => _tablas = tablas;

    public object ConservarPartidas(object contexto, string xml, string tablaDestino, string empresa,
        int conservar, bool esBorrador, bool noModificarOrigen, string marcaPunteo)
    {
        var ds = new DataSet();
        ds.ReadXml(new StringReader(xml));
        var origen = ds.Tables[0];
        _tablas.TryGetValue(tablaDestino, out var tabla);
        int ultimo = tabla is null || tabla.Rows.Count == 0 ? 0 : tabla.AsEnumerable().Max(r => r.Field<int>("movimiento"));

        // Cada movimiento distinto del cursor es un asiento: se numera tras el último conservado,
        // salvo que se pida conservar los números recibidos.
        var nuevos = new Dictionary<int, int>();
        var movimientos = new List<int>();
        foreach (DataRow fila in origen.Rows)
        {
            int dado = fila.Field<int>("movimiento");
            if ((conservar & ConservarMovimiento) != 0) movimientos.Add(dado);
            else movimientos.Add(nuevos.TryGetValue(dado, out int n) ? n : nuevos[dado] = ultimo + nuevos.Count + 1);
        }

        for (int i = 0; i < origen.Rows.Count; i++)
        {
            int mov = movimientos[i];
            var asiento = Enumerable.Range(0, origen.Rows.Count).Where(j => movimientos[j] == mov).ToList();
            decimal debe = asiento.Sum(j => origen.Rows[j].Field<decimal>("debe"));
            decimal haber = asiento.Sum(j => origen.Rows[j].Field<decimal>("haber"));
            if (debe != haber)
                // La línea es la de la última partida del asiento en el cursor.
                return Respuesta.Error(contexto, $"El asiento {mov} no cuadra: Debe {debe} distinto de Haber {haber}",
                    2001, asiento[^1] + 1, nameof(ContabilidadContable));
        }

        for (int i = 0; i < origen.Rows.Count; i++) origen.Rows[i]["movimiento"] = movimientos[i];
        if (tabla is null) _tablas[tablaDestino] = origen.Copy();
        else tabla.Merge(origen);

        dynamic respuesta = Respuesta.Exito();
        respuesta.UltimoMovimiento = movimientos.DefaultIfEmpty(ultimo).Max();
        respuesta.Movimientos = movimientos.ToArray();
        respuesta.LimiteDemoAlcanzado = false;
        return respuesta;
    }

    public object ListarEjercicios(object contexto, int tipo, DateTime desde, DateTime hasta, string contabilidad)
    {
        dynamic respuesta = Respuesta.Exito();
        respuesta.Ejercicios = Datos.Cargar().Ejercicios
            .Where(e => e.Contabilidad == contabilidad && e.Tipo == tipo && e.Desde <= hasta && e.Hasta >= desde)
            .Select(e => e.Anio).OrderBy(a => a).ToArray();
        return respuesta;
    }
}

/// <summary>Sustituto de <c>belvodex.gestion.ContabilidadGestion</c>.</summary>
public sealed class ContabilidadGestion
{
    private const int StatusSoloCalculos = 9999;

    public object GeneraSaldo(object contexto, object masSaldo, ref object Disponible)
    {
        var saldo = (MasSaldo)masSaldo;
        if (saldo.status != StatusSoloCalculos)
            return Respuesta.Error(contexto, "El sustituto solo admite status 9999 (solo cálculos)", 3002, 0, nameof(ContabilidadGestion));

        // Sin empresa se usa la de la sesión; campaña y cuenta vacías no filtran.
        string empresa = saldo.empresa != "" ? saldo.empresa : ((AppContext)contexto).Variables["P_EMPRESA"]?.ToString() ?? "";
        var filas = Datos.Cargar().Socios.Where(s => s.Socio == saldo.socio && s.Empresa == empresa
            && (saldo.campania == "" || s.Campania == saldo.campania)
            && (saldo.cuenta == "" || s.Cuenta == saldo.cuenta)).ToList();
        if (filas.Count == 0)
            return Respuesta.Error(contexto, $"Socio {saldo.socio} no encontrado en la empresa {empresa}", 3001, 0, nameof(ContabilidadGestion));

        Disponible = filas.Sum(s => s.Metalico + s.Pagares);
        return Respuesta.Exito();
    }
}

internal static class Respuesta
{
    public static dynamic Exito()
    {
        dynamic r = new ExpandoObject();
        r.Success = true;
        return r;
    }

    public static dynamic Error(object contexto, string mensaje, int codigo, int linea, string servicio)
    {
        dynamic error = new ExpandoObject();
        error.Message = mensaje;
        error.ErrorCode = codigo;
        error.ErrorLine = linea;
        error.ServiceName = servicio;
        error.TraceId = ((AppContext)contexto).cTraceId;
        dynamic r = new ExpandoObject();
        r.Success = false;
        r.ExceptionError = error;
        return r;
    }
}

internal sealed record Datos(List<Datos.Ejercicio> Ejercicios, List<Datos.SocioSaldo> Socios)
{
    public sealed record Ejercicio(string Contabilidad, int Tipo, int Anio, DateTime Desde, DateTime Hasta);
    public sealed record SocioSaldo(int Socio, string Empresa, string Campania, string Cuenta, decimal Metalico, decimal Pagares);

    public static Datos Cargar() => JsonSerializer.Deserialize<Datos>(
        File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Datos).Assembly.Location)!, "datos.json")),
        new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
}
