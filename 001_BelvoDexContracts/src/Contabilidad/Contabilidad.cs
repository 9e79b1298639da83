namespace BelvoDex.Contracts.Contabilidad;

/// <summary>
/// Request para <c>ContabilidadContable.ConservarPartidas</c>: recibe un array
/// de partidas y las conserva en la tabla fox indicada.
/// </summary>
public sealed record ContabilizarRequest
{
    public required IReadOnlyList<PartidaAsiento> Partidas { get; init; }

    /// <summary>Tabla destino: "bd01.pc" (dbf), "bd01.asi" (dbc) o absoluta.</summary>
    public required string TablaDestino { get; init; }

    public string? Empresa { get; init; }

    /// <summary>
    /// Not required and non-nullable, so an initializer that omits it sends the default value of
    /// ConservarOpciones rather than null.
    /// </summary>
    public ConservarOpciones Conservar { get; init; }

    /// <summary>
    /// Defaults to false when omitted, like NoModificarOrigen below.
    /// </summary>
    public bool EsBorrador { get; init; }

    public bool NoModificarOrigen { get; init; }

    /// <summary>
    /// Optional; null leaves the mark unset, unlike the required fields above.
    /// </summary>
    public string? MarcaPunteo { get; init; }
}

/// <summary>
/// Resultado de la contabilización. <c>UltimoMovimiento</c> es el número del
/// último asiento insertado; las partidas se reflejan numeradas 1..N.
/// </summary>
public sealed record ContabilizarResult
{
    public required int UltimoMovimiento { get; init; }

    public required int TotalPartidas { get; init; }

    public required IReadOnlyList<PartidaResult> Partidas { get; init; }

    /// <summary>
    /// Not required, so it reads false unless the producer sets it.
    /// </summary>
    public bool LimiteDemoAlcanzado { get; init; }
}

/// <summary>Request para <c>ContabilidadContable.ListarEjercicios</c>.</summary>
public sealed record ListarEjerciciosRequest
{
    public required TipoEjercicio Tipo { get; init; }

    /// <summary>
    /// Desde and Hasta carry no ordering check here, and DateTime keeps whatever Kind the caller
    /// supplies.
    /// </summary>
    public required DateTime Desde { get; init; }

    public required DateTime Hasta { get; init; }

    public string? Contabilidad { get; init; }
}

/// <summary>Ejercicios existentes en el rango.</summary>
public sealed record ListarEjerciciosResult
{
    /// <summary>
    /// Lista de ejercicios encontrados (formato AAAA). Vacía si ninguno
    /// cubre el rango consultado; nunca <c>null</c>.
    /// </summary>
    public required IReadOnlyList<string> Ejercicios { get; init; }
}
