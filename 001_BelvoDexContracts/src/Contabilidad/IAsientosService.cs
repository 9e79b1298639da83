using System;
using System.Threading;
using System.Threading.Tasks;
using BelvoDex.Contracts.Common;

namespace BelvoDex.Contracts.Contabilidad;

/// <summary>
/// Opciones de conservación de movimientos al contabilizar.
/// </summary>
[Flags]
public enum ConservarOpciones
{
    /// <summary>
    /// Flag values are distinct powers of two, so options combine with bitwise OR; None means
    /// nothing is conserved.
    /// </summary>
    None = 0,
    Movimiento = 1 << 0,
    Analitica = 1 << 1,
    Documento = 1 << 2
}

/// <summary>
/// Servicio de asientos contables.
/// </summary>
public interface IAsientosService
{
    /// <summary>
    /// Inserta o modifica un asiento contable con sus partidas D/H.
    /// </summary>
    /// <param name="request">Datos del asiento y sus partidas.</param>
    /// <param name="context">Contexto del ERP (base + usuario).</param>
    /// <param name="cancellationToken">Cancelación async.</param>
    Task<ContabilizarResult> ContabilizarAsync(
        ContabilizarRequest request,
        IErpContext context,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Distinguishes accounting fiscal years from management ones; Contabilidad is the default value
/// zero.
/// </summary>
public enum TipoEjercicio { Contabilidad, Gestion }
