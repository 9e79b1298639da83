namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>Opciones de configuración del adaptador VFP.</summary>
public sealed class LegacyAdapterOptions
{
    /// <summary>Directorio de los binarios de VFP.</summary>
    public string BinPath { get; set; } = "";

    /// <summary>Connection string de SQL Server.</summary>
    public string ConnectionString { get; set; } = "";

    /// <summary>Prefijo general de tablas (p.ej. "V").</summary>
    public string DatabasePrefix { get; set; } = "V";

    /// <summary>Activa las trazas de VFP.</summary>
    public bool TraceEnabled { get; set; } = false;
}
