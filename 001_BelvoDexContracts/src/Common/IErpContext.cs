namespace BelvoDex.Contracts.Common;

/// <summary>
/// Contexto de una operación ERP: qué base abrir, qué usuario, traza.
/// </summary>
public interface IErpContext
{
    /// <summary>
    /// Together these select the database, company, fiscal year and user an operation runs against.
    /// </summary>
    string Usuario { get; }
    string Empresa { get; }
    string Contabilidad { get; }
    int Ejercicio { get; }
    int PuestoTrabajo { get; }
    int Decimales { get; }
    string TraceId { get; }
}
