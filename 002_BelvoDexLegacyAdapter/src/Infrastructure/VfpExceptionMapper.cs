/*
 * Builds an ErpException either from a COM failure or from a failed VFP service response read
 * through dynamic binding. FromServiceResponse reads each field of the response's ExceptionError
 * through TryGetString or TryGetInt. A missing member, a binding failure or a value that cannot
 * convert becomes null instead of an exception. Fields that are present are joined with " | " into
 * the message, and a service name found on the error replaces the one passed in.
 */
using BelvoDex.Contracts.Common;
using System.Globalization;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <summary>
/// Traduce el resultado de errores del servidor COM y los errores VFP a <see cref="ErpException"/>.
/// Incluye código de error y línea de VFP si están disponibles.
/// </summary>
internal static class VfpExceptionMapper
{
    public static ErpException FromComException(System.Runtime.InteropServices.COMException ex, string? serviceName = null)
    {
        var msg = $"Error COM invocando servicio VFP ({serviceName ?? "desconocido"}): {ex.Message}";
        // The COM HResult becomes the error code.
        return new ErpException(msg, ex.HResult, serviceName, innerException: ex);
    }

    public static ErpException FromServiceResponse(dynamic response, string? serviceName = null)
    {
        dynamic? error = null;
        // If the response has no ExceptionError member, the binding failure is swallowed and
        // handled as a missing error.
        try { error = response.ExceptionError; } catch { }

        if (error is null)
        {
            return new ErpException(
                $"El servicio VFP ({serviceName ?? "desconocido"}) devolvió Success=false sin ServiceError.",
                0, serviceName);
        }

        string? message;
        int errorCode;
        int? errorLine;
        string? lineContents;
        string? traceId;
        string? svc;

        message = TryGetString(() => error.Message);
        errorCode = TryGetInt(() => error.ErrorCode) ?? 0;
        errorLine = TryGetInt(() => error.ErrorLine);
        // A VFP line of 0 is handled as unknown, so it is left out of both the message and the
        // exception.
        errorLine = errorLine == 0 ? null : errorLine;
        lineContents = TryGetString(() => error.LineContents);
        traceId = TryGetString(() => error.TraceId);
        svc = TryGetString(() => error.ServiceName);

        svc = string.IsNullOrWhiteSpace(svc) ? serviceName : svc;

        var details = new List<string>();
        if (!string.IsNullOrWhiteSpace(message)) details.Add(message);
        if (errorCode != 0) details.Add($"ErrorCode={errorCode}");
        if (errorLine.HasValue) details.Add($"Línea VFP={errorLine}");
        if (!string.IsNullOrWhiteSpace(lineContents)) details.Add($"LineContents={lineContents}");
        if (!string.IsNullOrWhiteSpace(traceId)) details.Add($"TraceId={traceId}");

        var detailsMessage = details.Count == 0
            ? $"El servicio VFP ({svc ?? "desconocido"}) devolvió Success=false sin detalle de error."
            : string.Join(" | ", details);

        return new ErpException(
            detailsMessage,
            errorCode,
            svc,
            errorLine: errorLine,
            innerException: null);
    }

    private static string? TryGetString(Func<object?> access)
    {
        try { return access()?.ToString(); } catch { return null; }
    }

    private static int? TryGetInt(Func<object?> access)
    {
        try
        {
            var value = access();
            // A numeric string such as "12" gives 12; text that cannot parse throws, which is
            // caught and gives null.
            return value is null ? null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
        catch
        {
            return null;
        }
    }
}
