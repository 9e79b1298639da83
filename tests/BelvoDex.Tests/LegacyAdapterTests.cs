/*
 * Tests the legacy adapter end to end, either against ComServiceFactorySustituta, whose objects
 * compute answers from their inputs and datos.json, or against FactoriaQueFalla, whose
 * CreateByProgId always throws a COMException. Each test builds its own provider through
 * Proveedor. Because of that, the stub's store of kept partidas per table starts empty in every
 * test and is shared only by calls within the same test. The results or ErpExceptions are checked
 * against values traced through the stub, and the last tests call the mapper, context builder and
 * XML converter directly.
 */
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Contabilidad;
using BelvoDex.Contracts.Gestion;
using BelvoDex.Legacy.Adapter.DependencyInjection;
using BelvoDex.Legacy.Adapter.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using VfpComServer;
using Xunit;

public class LegacyAdapterTests
{
    /// <summary>
    /// These are fixed session values. TraceId "traza-1" reappears in ErpException messages by way
    /// of AppContext.cTraceId. Ejercicio can be overridden at creation, as the AppContextBuilder
    /// test does with 2005.
    /// </summary>
    private sealed class Contexto : IErpContext
    {
        public string Usuario => "ana";
        public string Empresa => "01";
        public string Contabilidad => "01";
        public int Ejercicio { get; init; } = 2024;
        public int PuestoTrabajo => 3;
        public int Decimales => 2;
        public string TraceId => "traza-1";
    }

    private static readonly DateTime Fecha = new(2024, 3, 15);

    private static ServiceProvider Proveedor(IComServiceFactory? factoria = null)
    {
        var services = new ServiceCollection();
        services.AddBelvoDexLegacy(o => o.ConnectionString = "cadena");
        // The expression factoria ?? new ... has type IComServiceFactory, so the singleton is
        // registered under that interface. Because it is added after AddBelvoDexLegacy, it is the
        // one GetRequiredService resolves.
        services.AddSingleton(factoria ?? new ComServiceFactorySustituta());
        return services.BuildServiceProvider();
    }

    private static PartidaAsiento Partida(int mov, decimal debe, decimal haber) =>
        new() { Movimiento = mov, Cuenta = "4300001", Debe = debe, Haber = haber, Fecha = Fecha };

    /// <summary>
    /// Every request posts to the same table, bd01.asi, so later calls within one test see the
    /// movements kept by earlier calls.
    /// </summary>
    private static ContabilizarRequest Asiento(params PartidaAsiento[] partidas) =>
        new() { TablaDestino = "bd01.asi", Partidas = partidas };

    [Fact]
    public void AddBelvoDexLegacy_RegistraOpcionesYServicios_YRechazaDelegadoNulo()
    {
        using var sp = Proveedor();
        Assert.Equal("cadena", sp.GetRequiredService<IOptions<LegacyAdapterOptions>>().Value.ConnectionString);
        using var scope = sp.CreateScope();
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IAsientosService>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IEjerciciosService>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IAutorizacionesService>());

        var vacia = new ServiceCollection();
        Assert.Throws<ArgumentNullException>(() => vacia.AddBelvoDexLegacy(null!));
        // A null delegate must throw before anything is registered.
        Assert.Empty(vacia);
    }

    [Fact]
    public void Probe_DevuelveVersionEInfo()
    {
        using var sp = Proveedor();
        var snapshot = sp.GetRequiredService<IComInfoProbe>().Probe();
        // The value 1 is the major version of the stub assembly, read by ComInfo.GetVersion.
        // "sustituto" comes from the fixed text of ComInfo.GetInfo.
        Assert.Equal(1, snapshot.Version);
        Assert.Contains("sustituto", snapshot.Info);
    }

    private sealed class FactoriaQueFalla : IComServiceFactory
    {
        /// <summary>
        /// Task.Run executes the delegate on the thread pool, so the COMException thrown inside
        /// CreateByProgId reaches the adapter through the returned task.
        /// </summary>
        public Task<T> RunOnStaAsync<T>(Func<T> func, CancellationToken cancellationToken = default) => Task.Run(func, cancellationToken);
        public object CreateByProgId(string progId) => throw new COMException("clase no registrada", unchecked((int)0x80040154));
    }

    [Fact]
    public async Task ErrorCom_SeTraduceAErpException()
    {
        using var sp = Proveedor(new FactoriaQueFalla());

        var ex = Assert.Throws<ErpException>(() => sp.GetRequiredService<IComInfoProbe>().Probe());
        Assert.Equal(unchecked((int)0x80040154), ex.ErrorCode);
        Assert.Equal("ComInfoProbe", ex.ServiceName);
        Assert.Equal("Error COM invocando servicio VFP (ComInfoProbe): clase no registrada", ex.Message);
        Assert.IsType<COMException>(ex.InnerException);

        var ex2 = await Assert.ThrowsAsync<ErpException>(() => sp.CreateScope().ServiceProvider
            .GetRequiredService<IEjerciciosService>().ListarRangoAsync(
                new() { Tipo = TipoEjercicio.Contabilidad, Desde = Fecha, Hasta = Fecha }, new Contexto()));
        Assert.Equal("ContabilidadContable", ex2.ServiceName);
    }

    [Fact]
    public async Task Contabilizar_NumeraTrasElUltimoMovimientoConservado()
    {
        using var sp = Proveedor();
        var asientos = sp.CreateScope().ServiceProvider.GetRequiredService<IAsientosService>();

        // No partidas are kept yet, so the last movement is 0. Incoming 7 becomes 1 and 9 becomes
        // 2, giving 1,1,2 and UltimoMovimiento 2. Each entry balances (10/10 and 5/5), and Indice
        // counts partidas from 1.
        var r1 = await asientos.ContabilizarAsync(Asiento(Partida(7, 10, 0), Partida(7, 0, 10), Partida(9, 5, 5)), new Contexto());
        Assert.Equal(2, r1.UltimoMovimiento);
        Assert.Equal(3, r1.TotalPartidas);
        Assert.Equal(new[] { 1, 2, 3 }, r1.Partidas.Select(p => p.Indice));
        Assert.Equal(new int?[] { 1, 1, 2 }, r1.Partidas.Select(p => p.MovimientoAsignado));
        Assert.All(r1.Partidas, p => Assert.True(p.Exito));
        Assert.False(r1.LimiteDemoAlcanzado);

        // The table now holds movements up to 2, so incoming 1 becomes 3 for both partidas.
        var r2 = await asientos.ContabilizarAsync(Asiento(Partida(1, 3, 0), Partida(1, 0, 3)), new Contexto());
        Assert.Equal(new int?[] { 3, 3 }, r2.Partidas.Select(p => p.MovimientoAsignado));

        // With Movimiento among the Conservar flags, the received 40 is kept rather than
        // renumbered. It is then the highest movement.
        var r3 = await asientos.ContabilizarAsync(
            Asiento(Partida(40, 1, 0), Partida(40, 0, 1)) with { Conservar = ConservarOpciones.Movimiento | ConservarOpciones.Documento },
            new Contexto());
        Assert.Equal(40, r3.UltimoMovimiento);
    }

    [Fact]
    public async Task Contabilizar_AsientoDescuadrado_LanzaErpExceptionConCodigoYLinea()
    {
        using var sp = Proveedor();
        var asientos = sp.CreateScope().ServiceProvider.GetRequiredService<IAsientosService>();

        var ex = await Assert.ThrowsAsync<ErpException>(() =>
            asientos.ContabilizarAsync(Asiento(Partida(1, 10, 0), Partida(1, 0, 10), Partida(2, 50, 0), Partida(2, 0, 40)), new Contexto()));

        Assert.Equal(2001, ex.ErrorCode);
        Assert.Equal(4, ex.ErrorLine);
        Assert.Equal("ContabilidadContable", ex.ServiceName);
        Assert.Equal("El asiento 2 no cuadra: Debe 50 distinto de Haber 40 | ErrorCode=2001 | Línea VFP=4 | TraceId=traza-1", ex.Message);
    }

    [Fact]
    public async Task Contabilizar_TokenCancelado_NoLlegaAlServidor()
    {
        using var sp = Proveedor();
        var asientos = sp.CreateScope().ServiceProvider.GetRequiredService<IAsientosService>();

        // The token is already canceled. ThrowsAnyAsync also accepts derived types such as
        // TaskCanceledException. The single partida balances (1 against 1), so the 2001 error
        // cannot be what is raised here.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            asientos.ContabilizarAsync(Asiento(Partida(1, 1, 1)), new Contexto(), new CancellationToken(true)));
    }

    [Fact]
    public async Task ListarRango_DevuelveLosAniosDelRango_OListaVacia()
    {
        using var sp = Proveedor();
        var ejercicios = sp.CreateScope().ServiceProvider.GetRequiredService<IEjerciciosService>();

        // The stub lists a year when its datos.json period matches tipo and contabilidad and
        // overlaps Desde..Hasta inclusively. The stub returns the years as sorted ints, but they
        // arrive here as strings.
        var r = await ejercicios.ListarRangoAsync(new() { Tipo = TipoEjercicio.Gestion, Desde = new(2024, 1, 1), Hasta = new(2024, 8, 1) }, new Contexto());
        Assert.Equal(new[] { "2023", "2024" }, r.Ejercicios);

        var otra = await ejercicios.ListarRangoAsync(new() { Tipo = TipoEjercicio.Contabilidad, Desde = new(2022, 1, 1), Hasta = new(2024, 1, 1), Contabilidad = "02" }, new Contexto());
        Assert.Equal(new[] { "2024" }, otra.Ejercicios);

        var vacio = await ejercicios.ListarRangoAsync(new() { Tipo = TipoEjercicio.Contabilidad, Desde = new(1990, 1, 1), Hasta = new(1991, 1, 1) }, new Contexto());
        Assert.Empty(vacio.Ejercicios);
    }

    [Fact]
    public async Task ConsultarDisponible_SumaElDisponibleDelSocio_YFallaConSocioDesconocido()
    {
        using var sp = Proveedor();
        var autorizaciones = sp.CreateScope().ServiceProvider.GetRequiredService<IAutorizacionesService>();

        // The stub sums Metalico plus Pagares over every datos.json row for the socio in the
        // company. With no campaign or account given, nothing narrows that sum.
        var r = await autorizaciones.ConsultarDisponibleAsync(new() { Socio = 1001 }, new Contexto());
        Assert.Equal(1001, r.Socio);
        Assert.Equal(2050.50m, r.DisponibleTotal);
        Assert.Equal("EUR", r.Moneda);

        var campania = await autorizaciones.ConsultarDisponibleAsync(new() { Socio = 1001, Campania = "2023" }, new Contexto());
        Assert.Equal(300m, campania.DisponibleTotal);

        var ex = await Assert.ThrowsAsync<ErpException>(() => autorizaciones.ConsultarDisponibleAsync(new() { Socio = 9 }, new Contexto()));
        Assert.Equal(3001, ex.ErrorCode);
        Assert.Null(ex.ErrorLine);
    }

    [Fact]
    public void FromServiceResponse_ConstruyeElMensaje()
    {
        dynamic sinError = new ExpandoObject();
        ErpException e1 = VfpExceptionMapper.FromServiceResponse(sinError, "Svc");
        Assert.Equal("El servicio VFP (Svc) devolvió Success=false sin ServiceError.", e1.Message);

        dynamic vacio = new ExpandoObject();
        vacio.ExceptionError = new ExpandoObject();
        ErpException e2 = VfpExceptionMapper.FromServiceResponse(vacio, "Svc");
        Assert.Equal("El servicio VFP (Svc) devolvió Success=false sin detalle de error.", e2.Message);

        dynamic conError = new ExpandoObject();
        dynamic error = new ExpandoObject();
        error.Message = "fallo";
        error.ErrorCode = "12";
        error.ErrorLine = 0;
        error.ServiceName = " ";
        conError.ExceptionError = error;
        ErpException e3 = VfpExceptionMapper.FromServiceResponse(conError, "Svc");
        Assert.Equal("fallo | ErrorCode=12", e3.Message);
        Assert.Equal(12, e3.ErrorCode);
        Assert.Null(e3.ErrorLine);
        Assert.Equal("Svc", e3.ServiceName);
    }

    [Fact]
    public void AppContextBuilder_RegistraLasVariablesDeSesion()
    {
        using var sp = Proveedor();
        var ctx = (VfpComServer.AppContext)sp.GetRequiredService<IAppContextBuilder>().Build(new Contexto { Ejercicio = 2005 });

        Assert.Equal("cadena", ctx.cSqlStringConnect);
        Assert.Equal("traza-1", ctx.cTraceId);
        Assert.Equal("ana", ctx.Variables["P_USU"]);
        Assert.Equal("ana", ctx.Variables["P_USUARIO"]);
        // Ejercicio 2005 is stored as the string "2005" in P_EJERCICIO and as its last two digits,
        // "05", in P_EJER_CO.
        Assert.Equal("2005", ctx.Variables["P_EJERCICIO"]);
        Assert.Equal("05", ctx.Variables["P_EJER_CO"]);
        Assert.Equal("V", ctx.Variables["P_PROG"]);
        Assert.Equal(false, ctx.Variables["P_DEMO"]);
    }

    [Fact]
    public void CursorXmlConverter_RellenaOpcionalesYRespetaAnchos()
    {
        var converter = new CursorXmlConverter();
        var xml = XDocument.Parse(converter.PartidasToVfpXml([Partida(1, 5, 0) with { Documento = 8 }]));
        var fila = xml.Root!.Element("LORIGEN")!;

        Assert.Equal("8", fila.Element("documento")!.Value);
        Assert.Equal("0", fila.Element("orden")!.Value);
        Assert.Equal("", fila.Element("proyecto")!.Value);
        // Unset orden becomes "0", proyecto becomes empty, and f_devengo copies fecha.
        Assert.Equal(fila.Element("fecha")!.Value, fila.Element("f_devengo")!.Value);

        // A 13-character account is rejected, while the 7-character 4300001 used everywhere else
        // fits.
        Assert.Throws<ArgumentException>(() => converter.PartidasToVfpXml([Partida(1, 5, 0) with { Cuenta = "1234567890123" }]));
    }
}
