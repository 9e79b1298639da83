using System;

namespace BelvoDex.Contracts.Common;

/// <summary>
/// Excepción base para errores del ERP.
/// </summary>
public class ErpException : Exception
{
    /// <summary>Código de error del COM/nativo (0 = sin código específico).</summary>
    public int ErrorCode { get; set; }

    /// <summary>Servicio que lanzó la excepción (ej: "EFAsientos").</summary>
    public string? ServiceName { get; }

    /// <summary>Línea del método donde ocurrió (null si no aplica).</summary>
    public int? ErrorLine { get; }

    /// <summary>
    /// Leaves ErrorCode at 0, ServiceName and ErrorLine null; use the full constructor to carry
    /// service and line details.
    /// </summary>
    public ErpException(string message) : base(message) { }
    public ErpException(string message, Exception innerException) : base(message, innerException) { }
    /// <summary>
    /// Only constructor that sets ServiceName and ErrorLine, which are get-only; ErrorCode stays
    /// settable afterwards.
    /// </summary>
    public ErpException(string message, int errorCode, string? serviceName = null, int? errorLine = null, Exception? innerException = null) : base(message, innerException)
    {
        ErrorCode = errorCode;
        ServiceName = serviceName;
        ErrorLine = errorLine;
    }
}
