using System.Threading;
using System.Threading.Tasks;
using BelvoDex.Contracts.Common;

namespace BelvoDex.Contracts.Gestion;

/// <summary>
/// Servicio de autorizaciones de presupuesto.
/// </summary>
public interface IAutorizacionesService
{
    /// <summary>
    /// Calcula el disponible autorizado de una apuntación presupuestaria.
    /// </summary>
    /// <param name="request">Apuntación presupuestaria a consultar.</param>
    /// <param name="context">Contexto del ERP (base + usuario).</param>
    /// <param name="cancellationToken">Cancelación async.</param>
    Task<DisponibleResult> ConsultarDisponibleAsync(
        ConsultarDisponibleRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default);
}
