namespace BelvoDex.Contracts.Contabilidad;

/// <summary>
/// Resultado de cada partida al contabilizar.
/// </summary>
public sealed record PartidaResult
{
    /// <summary>Índice original en el request.</summary>
    public required int Indice { get; init; }

    /// <summary>Número de movimiento asignado (null si error).</summary>
    public int? MovimientoAsignado { get; init; }

    /// <summary>Si la partida se insertó/modificó con éxito.</summary>
    public required bool Exito { get; init; }
}
