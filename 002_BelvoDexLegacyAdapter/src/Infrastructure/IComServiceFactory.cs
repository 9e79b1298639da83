namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>
/// Factoría de objetos COM del servidor VFP: los crea por ProgID y ejecuta todo el
/// trabajo COM en un único hilo STA, porque VFP no soporta multi-threading.
///
/// Es pública para que un host sin COM registre otra implementación después de
/// <c>AddBelvoDexLegacy</c>.
/// </summary>
public interface IComServiceFactory
{
    /// <summary>Ejecuta el delegado en el hilo STA y devuelve su resultado.</summary>
    Task<T> RunOnStaAsync<T>(Func<T> func, CancellationToken cancellationToken = default);

    /// <summary>
    /// Crea el objeto COM del ProgID. Un ProgID no registrado lanza
    /// <see cref="BelvoDex.Contracts.Common.ErpException"/>.
    /// </summary>
    object CreateByProgId(string progId);
}
