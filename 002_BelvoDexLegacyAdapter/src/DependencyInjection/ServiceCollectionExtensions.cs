using Microsoft.Extensions.DependencyInjection;
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Contabilidad;
using BelvoDex.Contracts.Gestion;
using BelvoDex.Legacy.Adapter.Contabilidad;
using BelvoDex.Legacy.Adapter.Diagnostics;
using BelvoDex.Legacy.Adapter.Gestion;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace BelvoDex.Legacy.Adapter.DependencyInjection;

/// <summary>
/// Registro del adaptador legado. Un único punto de verdad.
///
/// <para><c>AddScoped</c> para los adaptadores de dominio; las factorías de
/// infraestructura y la sonda son <c>AddSingleton</c>.</para>
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registra todos los servicios legados.
    /// </summary>
    public static IServiceCollection AddBelvoDexLegacy(
        this IServiceCollection services,
        Action<LegacyAdapterOptions> configure)
    {
        // Fails before any registration, so a null delegate leaves the collection untouched.
        ArgumentNullException.ThrowIfNull(configure);

        services.Configure(configure);

        // Infraestructura → Singleton.
        services.AddSingleton<IComServiceFactory, ComServiceFactory>();
        // These singletons, including the probe, must not depend on scoped services, since the
        // domain adapters below are scoped.
        services.AddSingleton<IAppContextBuilder, AppContextBuilder>();
        services.AddSingleton<ICursorXmlConverter, CursorXmlConverter>();
        services.AddSingleton<IComInfoProbe, ComInfoProbe>();

        // Los adaptadores de dominio, por ámbito.
        services.AddScoped<IAsientosService, LegacyAsientosAdapter>();
        // Registering the same interface again elsewhere adds another entry; a single resolve
        // returns the last one registered.
        services.AddScoped<IAutorizacionesService, LegacyAutorizacionesAdapter>();
        services.AddScoped<IEjerciciosService, LegacyEjerciciosAdapter>();

        return services;
    }
}
