// Hace la parte de un host .NET con inyección de dependencias: registra el adaptador legado
// (y, sin COM, el sustituto del servidor VFP) y llama a cada servicio.
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Contabilidad;
using BelvoDex.Contracts.Gestion;
using BelvoDex.Legacy.Adapter.DependencyInjection;
using BelvoDex.Legacy.Adapter.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using VfpComServer;

var services = new ServiceCollection();
// The adapter registration receives its connection settings through this options delegate.
services.AddBelvoDexLegacy(o =>
{
    o.ConnectionString = "Server=localhost;Database=belvodex;Trusted_Connection=True";
    o.DatabasePrefix = "V";
});
// This is registered after AddBelvoDexLegacy, and the container resolves the last registration of
// a service. So on non-Windows hosts GetRequiredService returns this substitute instead of the COM
// factory.
if (!OperatingSystem.IsWindows())
    services.AddSingleton<IComServiceFactory, ComServiceFactorySustituta>();

// Services are resolved from a scope so that scoped registrations work. Both the scope and the
// provider are disposed when the program ends.
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var sp = scope.ServiceProvider;
// Contexto supplies fixed session values for every call below.
var contexto = new Contexto();

var info = sp.GetRequiredService<IComInfoProbe>().Probe();
Console.WriteLine($"ComInfo: versión {info.Version}, {info.Info}");

var asientos = sp.GetRequiredService<IAsientosService>();
var hoy = new DateTime(2024, 3, 15);
// The three entries balance: a debit of 121 against credits of 100 + 21.
var resultado = await asientos.ContabilizarAsync(new ContabilizarRequest
{
    TablaDestino = "bd01.asi",
    Partidas =
    [
        new PartidaAsiento { Movimiento = 1, Cuenta = "4300001", Debe = 121m, Fecha = hoy, Concepto = "Factura 15" },
        new PartidaAsiento { Movimiento = 1, Cuenta = "7000000", Haber = 100m, Fecha = hoy, Concepto = "Factura 15" },
        new PartidaAsiento { Movimiento = 1, Cuenta = "4770000", Haber = 21m, Fecha = hoy, Concepto = "Factura 15" },
    ],
}, contexto);
Console.WriteLine($"Asiento: último movimiento {resultado.UltimoMovimiento}, {resultado.TotalPartidas} partidas");
foreach (var p in resultado.Partidas)
    Console.WriteLine($"  partida {p.Indice}: movimiento {p.MovimientoAsignado}, éxito {p.Exito}");

// The range crosses a year boundary, so more than one year can come back.
var ejercicios = await sp.GetRequiredService<IEjerciciosService>().ListarRangoAsync(new ListarEjerciciosRequest
{
    Tipo = TipoEjercicio.Contabilidad,
    Desde = new DateTime(2023, 6, 1),
    Hasta = new DateTime(2024, 2, 1),
}, contexto);
Console.WriteLine($"Ejercicios 06/2023-02/2024: {string.Join(", ", ejercicios.Ejercicios)}");

var autorizaciones = sp.GetRequiredService<IAutorizacionesService>();
// Only Socio is set, so the adapter sends Empresa, Campania and Cuenta as empty strings.
var disponible = await autorizaciones.ConsultarDisponibleAsync(new ConsultarDisponibleRequest { Socio = 1001 }, contexto);
Console.WriteLine($"Disponible del socio {disponible.Socio}: {disponible.DisponibleTotal} {disponible.Moneda} ({disponible.CalculadoEn:G})");

// This entry is unbalanced, a debit of 50 against a credit of 40. Any ErpException it raises is
// caught and its code, line and service are printed.
try
{
    await asientos.ContabilizarAsync(new ContabilizarRequest
    {
        TablaDestino = "bd01.asi",
        Partidas =
        [
            new PartidaAsiento { Movimiento = 1, Cuenta = "5720000", Debe = 50m, Fecha = hoy },
            new PartidaAsiento { Movimiento = 1, Cuenta = "4300001", Haber = 40m, Fecha = hoy },
        ],
    }, contexto);
}
catch (ErpException ex)
{
    Console.WriteLine($"ErpException: {ex.Message} (código {ex.ErrorCode}, línea {ex.ErrorLine}, servicio {ex.ServiceName})");
}

internal sealed class Contexto : IErpContext
{
    public string Usuario => "ana";
    public string Empresa => "01";
    public string Contabilidad => "01";
    public int Ejercicio => 2024;
    public int PuestoTrabajo => 3;
    public int Decimales => 2;
    /// <summary>
    /// TraceId is recomputed on every read, so two reads give different values.
    /// </summary>
    public string TraceId => Guid.NewGuid().ToString("N");
}
