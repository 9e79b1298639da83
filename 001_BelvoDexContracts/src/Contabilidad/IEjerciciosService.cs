using System.Threading;
using System.Threading.Tasks;
using BelvoDex.Contracts.Common;

namespace BelvoDex.Contracts.Contabilidad;

/// <summary>
/// Servicio de consulta del histórico de ejercicios.
/// </summary>
public interface IEjerciciosService
{
    /// <summary>
    /// Lista los ejercicios de un rango.
    /// </summary>
    Task<ListarEjerciciosResult> ListarRangoAsync(
        ListarEjerciciosRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default);
}
