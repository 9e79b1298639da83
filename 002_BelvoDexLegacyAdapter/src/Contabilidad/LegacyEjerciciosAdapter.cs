/*
 * Lists the fiscal years of a date range through the legacy accounting COM service. The service
 * and the session context are created, and ListarEjercicios is called, inside the factory's STA
 * delegate. A false Success, or a COMException reaching the await, becomes an exception from
 * VfpExceptionMapper. Otherwise each returned year becomes a four-digit string.
 */
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Contabilidad;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace BelvoDex.Legacy.Adapter.Contabilidad;

/// <summary>
/// Lista los ejercicios de un rango con <c>belvodex.gestion.ContabilidadContable.ListarEjercicios</c>.
/// </summary>
internal sealed class LegacyEjerciciosAdapter : IEjerciciosService
{
    private const string ProgId = "belvodex.gestion.ContabilidadContable";
    private const string ServiceName = "ContabilidadContable";

    private readonly IComServiceFactory _com;
    private readonly IAppContextBuilder _contextBuilder;

    public LegacyEjerciciosAdapter(IComServiceFactory com, IAppContextBuilder contextBuilder)
    {
        _com = com;
        _contextBuilder = contextBuilder;
    }

    /// <inheritdoc />
    public async Task<ListarEjerciciosResult> ListarRangoAsync(
        ListarEjerciciosRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await _com.RunOnStaAsync(() =>
            {
                dynamic servicio = _com.CreateByProgId(ProgId);
                object appContext = _contextBuilder.Build(context);

                // Tipo goes as its integer value, and a null Contabilidad falls back to the
                // context's accounting.
                dynamic respuesta = servicio.ListarEjercicios(
                    appContext, (int)request.Tipo, request.Desde, request.Hasta,
                    request.Contabilidad ?? context.Contabilidad);

                if (!(bool)respuesta.Success)
                    throw VfpExceptionMapper.FromServiceResponse(respuesta, ServiceName);

                // Años en formato AAAA; sin ejercicios, lista vacía.
                var ejercicios = new List<string>();
                // A null Ejercicios gives an empty list instead of failing. Each value is read as
                // an integer and padded to four digits: 2023 gives "2023", and 987 gives "0987".
                foreach (object ejercicio in (IEnumerable?)respuesta.Ejercicios ?? Array.Empty<object>())
                    ejercicios.Add(Convert.ToInt32(ejercicio, CultureInfo.InvariantCulture).ToString("D4", CultureInfo.InvariantCulture));

                return new ListarEjerciciosResult { Ejercicios = ejercicios };
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (COMException ex)
        {
            // Only COMException is mapped here; the exception thrown for a false Success passes
            // through as it is.
            throw VfpExceptionMapper.FromComException(ex, ServiceName);
        }
    }
}
