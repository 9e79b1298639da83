using System.Runtime.InteropServices;
using BelvoDex.Contracts.Common;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace BelvoDex.Legacy.Adapter.Diagnostics;

/// <summary>
/// Instancia <c>belvodex.gestion.ComInfo</c> en STA y consume
/// <c>GetVersion</c> / <c>GetInfo</c>.
///
/// Los errores COM se delegan en
/// <see cref="VfpExceptionMapper.FromComException"/>.
///
/// La versión se obtiene con el convertidor explícito de C# (dinámico) a
/// entero, y el detalle a cadena.
/// </summary>
internal sealed class ComInfoProbe : IComInfoProbe
{
    /// <summary>
    /// Creates the COM object by ProgID on every probe; nothing is cached between calls.
    /// </summary>
    private const string ProgId = "belvodex.gestion.ComInfo";
    private const string ServiceName = "ComInfoProbe";

    private readonly IComServiceFactory _com;

    public ComInfoProbe(IComServiceFactory com) => _com = com;

    /// <inheritdoc />
    public ComInfoSnapshot Probe()
    {
        try
        {
            // Creation and both calls run inside the STA delegate, so the object is touched only
            // on that apartment; the caller blocks until it finishes.
            return _com.RunOnStaAsync(() =>
            {
                dynamic info = _com.CreateByProgId(ProgId);

                // Explicit casts make the dynamic binder convert the COM results to int and
                // string.
                int version = (int)info.GetVersion();
                string detalle = (string)info.GetInfo();

                return new ComInfoSnapshot(version, detalle);
            }).GetAwaiter().GetResult();
        }
        catch (COMException ex)
        {
            // Only COMException is mapped; other exceptions propagate unchanged.
            throw VfpExceptionMapper.FromComException(ex, ServiceName);
        }
    }
}
