using BelvoDex.Contracts.Common;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>
/// Construye el objeto COM <c>core.AppContext</c> a partir de un <see cref="IErpContext"/>.
///
/// Carga las variables globales del usuario, empresa y ejercicio en el motor COM
/// para que los métodos sean context-aware.
///
/// El binding se hace vía <c>dynamic</c> para que el compilador monte la llamada
/// <c>IDispatch.Invoke</c> en runtime; así esta capa no depende de tipos COM compilados
/// ni necesita una referencia directa a la DLL.
/// </summary>
internal sealed class AppContextBuilder : IAppContextBuilder
{
    private const string AppContextProgId = "belvodex.core.AppContext";
    private readonly LegacyAdapterOptions _options;
    private readonly IComServiceFactory _comFactory;

    public AppContextBuilder(
        Microsoft.Extensions.Options.IOptions<LegacyAdapterOptions> options,
        IComServiceFactory comFactory)
    {
        _options = options.Value;
        _comFactory = comFactory;
    }

    public object Build(IErpContext context)
    {
        // Activamos vía IComServiceFactory.
        var instance = _comFactory.CreateByProgId(AppContextProgId);

        // Los miembros que desconocemos estáticamente se invocan vía IDispatch.Invoke.
        dynamic ctx = instance;

        // Connection string: traspasamos tal cual viene en la configuración.
        ctx.cSqlStringConnect = _options.ConnectionString;

        // Identificador de traza: si el contexto no trae uno, se genera.
        ctx.cTraceId = context.TraceId ?? Guid.NewGuid().ToString("N");

        // Variables de sesión registradas en el contexto COM.
        ctx.Register("P_USU", context.Usuario);
        // The engine receives the user under both P_USU and P_USUARIO; both keys get the same
        // value, so changing one means changing the other.
        ctx.Register("P_USUARIO", context.Usuario);
        ctx.Register("P_EMPRESA", context.Empresa);
        ctx.Register("P_CONTA", context.Contabilidad);
        // The year is formatted with the invariant culture, so the digits never depend on the
        // host's regional settings.
        ctx.Register("P_EJERCICIO", context.Ejercicio.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // P_EJER_CO keeps only the last two digits, zero-padded: 2024 gives "24" and 2005 gives
        // "05".
        ctx.Register("P_EJER_CO", ShortYear(context.Ejercicio));
        ctx.Register("P_PUESTO_T", context.PuestoTrabajo);
        ctx.Register("P_DECIMALES", context.Decimales);
        ctx.Register("P_PROG", _options.DatabasePrefix);

        // Indicadores fijos.
        ctx.Register("P_DEMO", false);
        // These flags are fixed for every session, whatever the incoming context holds.
        ctx.Register("P_DOCUMENTO", true);
        ctx.Register("P_RALVANOR", false);
        ctx.Register("P_ANALITICA2", false);

        return instance;
    }

    /// <summary>
    /// The result is always two digits; a negative year would give a leading minus sign.
    /// </summary>
    private static string ShortYear(int ejercicio)
    {
        // 2024 -> "24".
        return (ejercicio % 100).ToString("D2", System.Globalization.CultureInfo.InvariantCulture);
    }
}
