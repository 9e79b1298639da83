/*
 * Asks the legacy COM service for a member's available balance. Inside the STA delegate it creates
 * the service and a separate balance object. It fills the balance with the calculation-only status
 * and the request's filters, then calls GeneraSaldo, which hands the amount back through a
 * by-reference argument. A false Success, or a COMException reaching the await, becomes an
 * exception from VfpExceptionMapper. Otherwise the amount is returned with a fixed currency and
 * the local time of the call.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using BelvoDex.Contracts.Common;
using BelvoDex.Contracts.Gestion;
using BelvoDex.Legacy.Adapter.Infrastructure;

namespace BelvoDex.Legacy.Adapter.Gestion;

/// <summary>
/// Consulta el disponible con <c>belvodex.gestion.ContabilidadGestion.GeneraSaldo</c>: envía un
/// <c>IMasSaldo</c> en modo solo cálculos y lee el total del parámetro OUT <c>Disponible</c>.
/// </summary>
internal sealed class LegacyAutorizacionesAdapter : IAutorizacionesService
{
    private const string ProgId = "belvodex.gestion.ContabilidadGestion";
    private const string MasSaldoProgId = "belvodex.gestion.MasSaldo";
    private const string ServiceName = "ContabilidadGestion";
    /// <summary>Status de IMasSaldo que pide solo cálculos, sin efecto contable.</summary>
    private const int StatusSoloCalculos = 9999;
    private const string Moneda = "EUR";

    private readonly IComServiceFactory _com;
    private readonly IAppContextBuilder _contextBuilder;

    public LegacyAutorizacionesAdapter(IComServiceFactory com, IAppContextBuilder contextBuilder)
    {
        _com = com;
        _contextBuilder = contextBuilder;
    }

    /// <inheritdoc />
    public async Task<DisponibleResult> ConsultarDisponibleAsync(
        ConsultarDisponibleRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default)
    {
        try
        {
            return await _com.RunOnStaAsync(() =>
            {
                dynamic servicio = _com.CreateByProgId(ProgId);
                object appContext = _contextBuilder.Build(context);

                dynamic saldo = _com.CreateByProgId(MasSaldoProgId);
                // The status must be set before the call, because it is what makes GeneraSaldo
                // only compute the figure.
                saldo.status = StatusSoloCalculos;
                saldo.socio = request.Socio;
                // Socio is sent as given, while null optional filters are sent as empty strings.
                saldo.empresa = request.Empresa ?? "";
                saldo.campania = request.Campania ?? "";
                saldo.cuenta = request.Cuenta ?? "";

                // The by-reference value starts as a boxed decimal zero, so if the service leaves
                // it untouched the result is 0.
                object disponible = 0m;
                dynamic respuesta = servicio.GeneraSaldo(appContext, saldo, ref disponible);

                if (!(bool)respuesta.Success)
                    throw VfpExceptionMapper.FromServiceResponse(respuesta, ServiceName);

                // DisponibleTotal is converted with the invariant culture. Moneda is always the
                // constant, and CalculadoEn is the local machine time rather than a value from the
                // service.
                return new DisponibleResult
                {
                    Socio = request.Socio,
                    DisponibleTotal = Convert.ToDecimal(disponible, CultureInfo.InvariantCulture),
                    Moneda = Moneda,
                    CalculadoEn = DateTime.Now,
                };
            }, cancellationToken).ConfigureAwait(false);
        }
        catch (COMException ex)
        {
            // The same mapper and service name are used as for a false Success, so callers handle
            // both failures one way.
            throw VfpExceptionMapper.FromComException(ex, ServiceName);
        }
    }
}
