namespace BelvoDex.Contracts.Gestion;

/// <summary>
/// Request para <c>ContabilidadGestion.ConsultarDisponible</c>.
/// Envía un <c>IMasSaldo</c> con <c>status = 9999</c> (solo cálculos) y llama a
/// <c>GeneraSaldo</c>. MitaLor lo rellena calculando el disponible, devuelto en
/// el parámetro <c>Disponible</c>.
/// </summary>
public sealed record ConsultarDisponibleRequest
{
    /// <summary>
    /// Número de socio. Obligatorio: MitaLor siempre exige identificar qué socio
    /// consultar (y, opcionalmente, empresa/campaña/cuenta para acotar).
    /// </summary>
    public required int Socio { get; init; }

    /// <summary>Empresa a la que pertenece el socio; <c>null</c> usa el valor por defecto de MitaLor.</summary>
    public string? Empresa { get; init; }

    /// <summary>Campaña del socio; <c>null</c> usa el valor por defecto de MitaLor.</summary>
    public string? Campania { get; init; }

    /// <summary>Cuenta del socio; <c>null</c> usa el valor por defecto de MitaLor.</summary>
    public string? Cuenta { get; init; }
}

/// <summary>
/// Resultado de <c>ConsultarDisponible</c>. El disponible se lee del parámetro
/// OUT <c>Disponible</c> del DLL (los campos <c>SalDeposito*</c> del objeto
/// devuelto quedan a 0 en modo solo-cálculos).
/// </summary>
public sealed record DisponibleResult
{
    /// <summary>
    /// Required on the result as well, so each result names the socio it describes.
    /// </summary>
    public required int Socio { get; init; }

    /// <summary>Disponible total (~metálico + ~pagarés). Lectura de solo-cálculos, sin efecto contable.</summary>
    public required decimal DisponibleTotal { get; init; }

    /// <summary>
    /// A currency label kept separate because DisponibleTotal is a bare decimal with no currency
    /// attached.
    /// </summary>
    public required string Moneda { get; init; }

    /// <summary>
    /// Time of the solo-cálculos read. Required, but its DateTime Kind is not fixed by this
    /// contract.
    /// </summary>
    public required DateTime CalculadoEn { get; init; }
}
