/*
 * Posts accounting entries through the legacy accounting COM service. Inside the factory's STA
 * delegate it creates the service object and the session context, serialises the entries to cursor
 * XML and calls ConservarPartidas with the request's options. A response whose Success is false
 * becomes an exception built by VfpExceptionMapper, and a COMException reaching the await is
 * mapped by the same class. On success the returned movement numbers become one result per entry,
 * numbered from 1, together with the last movement and the demo-limit flag.
 */
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Contabilidad;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace BelvoDex.Legacy.Adapter.Contabilidad;

/// <summary>
/// Contabiliza asientos con <c>belvodex.gestion.ContabilidadContable.ConservarPartidas</c>.
/// Las partidas viajan como XML de cursor; la respuesta trae el último movimiento y el
/// movimiento asignado a cada partida.
/// </summary>
internal sealed class LegacyAsientosAdapter : IAsientosService
{
    private const string ProgId = "belvodex.gestion.ContabilidadContable";
    private const string ServiceName = "ContabilidadContable";

    private readonly IComServiceFactory _com;
    private readonly IAppContextBuilder _contextBuilder;
    private readonly ICursorXmlConverter _xmlConverter;

    public LegacyAsientosAdapter(IComServiceFactory com, IAppContextBuilder contextBuilder, ICursorXmlConverter xmlConverter)
    {
        _com = com;
        _contextBuilder = contextBuilder;
        _xmlConverter = xmlConverter;
    }

    /// <inheritdoc />
    public async Task<ContabilizarResult> ContabilizarAsync(
        ContabilizarRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await _com.RunOnStaAsync(() =>
            {
                // The service object, context and XML are all built inside the delegate, so every
                // COM object is created on the thread that runs the call.
                dynamic servicio = _com.CreateByProgId(ProgId);
                object appContext = _contextBuilder.Build(context);
                string xml = _xmlConverter.PartidasToVfpXml(request.Partidas);

                // Arguments are positional for the COM method. A null Empresa falls back to the
                // context's company, Conservar goes as its integer value and a null MarcaPunteo is
                // sent as an empty string.
                dynamic respuesta = servicio.ConservarPartidas(
                    appContext, xml, request.TablaDestino, request.Empresa ?? context.Empresa,
                    (int)request.Conservar, request.EsBorrador, request.NoModificarOrigen,
                    request.MarcaPunteo ?? "");

                if (!(bool)respuesta.Success)
                    throw VfpExceptionMapper.FromServiceResponse(respuesta, ServiceName);

                // Un movimiento por partida, en el orden del request.
                var movimientos = new List<int>();
                // Each movement is converted with the invariant culture, so numeric strings and
                // other numeric types are accepted.
                foreach (object mov in (IEnumerable)respuesta.Movimientos)
                    movimientos.Add(Convert.ToInt32(mov, CultureInfo.InvariantCulture));

                // Indice is 1-based and every entry is marked successful. For example, movements
                // 5, 6 and 7 give entries 1→5, 2→6 and 3→7. TotalPartidas counts the returned
                // movements, not the request's entries.
                var partidas = movimientos
                    .Select((mov, i) => new PartidaResult { Indice = i + 1, MovimientoAsignado = mov, Exito = true })
                    .ToList();

                return new ContabilizarResult
                {
                    UltimoMovimiento = (int)respuesta.UltimoMovimiento,
                    TotalPartidas = partidas.Count,
                    Partidas = partidas,
                    LimiteDemoAlcanzado = (bool)respuesta.LimiteDemoAlcanzado,
                };
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (COMException ex)
        {
            // A COMException is rethrown as the mapper's exception, tagged with ServiceName; other
            // exceptions pass through unchanged.
            throw VfpExceptionMapper.FromComException(ex, ServiceName);
        }
    }
}
