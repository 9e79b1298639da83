using System;

namespace BelvoDex.Contracts.Common;

/// <summary>
/// Snapshot de ComInfo().
/// </summary>
public sealed record ComInfoSnapshot(int Version, string Info);

/// <summary>
/// Sonda COM para diagnóstico.
/// </summary>
public interface IComInfoProbe
{
    /// <summary>Consulta ComInfo y retorna versión e información.</summary>
    ComInfoSnapshot Probe();
}
