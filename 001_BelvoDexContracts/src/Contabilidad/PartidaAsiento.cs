using System;

namespace BelvoDex.Contracts.Contabilidad;

/// <summary>
/// Partida de asiento contable (D/H).
/// </summary>
public sealed record PartidaAsiento
{
    /// <summary>Correlativo del movimiento.</summary>
    public required int Movimiento { get; init; }

    /// <summary>Código del plan contable.</summary>
    public required string Cuenta { get; init; }

    /// <summary>Importe al Debe. 0 si es partida al Haber.</summary>
    public decimal Debe { get; init; }

    /// <summary>Importe al Haber. 0 si es partida al Debe.</summary>
    public decimal Haber { get; init; }

    /// <summary>Fecha del asiento.</summary>
    public required DateTime Fecha { get; init; }

    /// <summary>Fecha de devengo (opcional).</summary>
    public DateTime? FechaDevengo { get; init; }

    /// <summary>Concepto descriptivo.</summary>
    public string Concepto { get; init; } = string.Empty;

    /// <summary>Documento.</summary>
    public int? Documento { get; init; }

    /// <summary>Línea analítica.</summary>
    public int? Analitica { get; init; }

    /// <summary>Orden del documento.</summary>
    public int? Orden { get; init; }

    /// <summary>Proyecto.</summary>
    public string? Proyecto { get; init; }

    /// <summary>Centro de coste.</summary>
    public string? CentroCoste { get; init; }

    /// <summary>Estado de cierre/libro.</summary>
    public string CierreReg { get; init; } = string.Empty;

    /// <summary>Tipo de factura.</summary>
    public string? TipoFactura { get; init; }

    /// <summary>Serie de la factura.</summary>
    public string? SerieFactura { get; init; }

    /// <summary>Número de la factura.</summary>
    public int? NumeroFactura { get; init; }

    /// <summary>Segundo número de factura.</summary>
    public int? NumeroFactura2 { get; init; }

    /// <summary>Tipo de operación.</summary>
    public string? QueEs { get; init; }
}
