/*
 * Creates COM objects from registered ProgIDs and runs delegates through one StaTaskScheduler
 * owned by the factory. RunOnStaAsync first makes sure the configured BinPath heads the process
 * PATH, then queues the delegate on that scheduler. CreateByProgId looks the ProgID up in the
 * registry and activates it with Activator, logging each created object; it neither touches PATH
 * nor switches threads. Disposing the factory disposes the scheduler.
 */
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Logging;

using BelvoDex.Contracts.Common;
using BelvoDex.Legacy.Adapter.Infrastructure.Threading;

namespace BelvoDex.Legacy.Adapter.Infrastructure;

/// <inheritdoc cref="IComServiceFactory"/>
internal sealed class ComServiceFactory : IComServiceFactory, IDisposable
{
    private readonly LegacyAdapterOptions _options;
    private readonly ILogger<ComServiceFactory>? _logger;
    private readonly StaTaskScheduler _scheduler;
    /// <summary>
    /// Flag that is 0 until the first RunOnStaAsync call and 1 afterwards; it keeps PATH setup to
    /// at most once per factory instance.
    /// </summary>
    private int _pathConfigured;

    public ComServiceFactory(
        Microsoft.Extensions.Options.IOptions<LegacyAdapterOptions> options,
        ILogger<ComServiceFactory>? logger = null)
    {
        _options = options.Value;
        _logger = logger;
        _scheduler = new StaTaskScheduler();
    }

    public Task<T> RunOnStaAsync<T>(Func<T> func, CancellationToken cancellationToken = default)
    {
        EnsurePathConfigured();
        return _scheduler.RunAsync(func, cancellationToken);
    }

    public object CreateByProgId(string progId)
    {
        // With throwOnError false an unregistered ProgID yields null, which becomes an
        // ErpException with code -1.
        var type = Type.GetTypeFromProgID(progId, throwOnError: false)
            ?? throw new ErpException(
                $"ProgID '{progId}' no encontrado en el registro. ¿Registraste las DLLs con regsvr32? ¿El host se ejecuta como x86?",
                -1,
                nameof(ComServiceFactory),
                null,
                null);

        var instance = Activator.CreateInstance(type);
        if (instance is null)
        {
            throw new ErpException(
                $"Activator.CreateInstance devolvió null para ProgID '{progId}'.",
                -2,
                nameof(ComServiceFactory),
                null,
                null);
        }

        LogComObjectCreated(_logger, progId);
        return instance;
    }

    private void EnsurePathConfigured()
    {
        // The flag is set before BinPath is checked, so an empty BinPath still counts as
        // configured, and later calls return here at once.
        if (Interlocked.Exchange(ref _pathConfigured, 1) == 1) return;
        if (string.IsNullOrWhiteSpace(_options.BinPath)) return;

        var current = Environment.GetEnvironmentVariable("PATH") ?? "";
        // Prepending is skipped only when the folder is already the first PATH entry, which stops
        // duplicates on repeated setups.
        if (!current.Split(';')[0].Equals(_options.BinPath, StringComparison.OrdinalIgnoreCase))
        {
            // For example, with BinPath C:\bin and PATH C:\Windows, PATH becomes
            // C:\bin;C:\Windows, so C:\bin is searched before every other entry.
            Environment.SetEnvironmentVariable("PATH", _options.BinPath + ";" + current);
            LogBinPathAdded(_logger, _options.BinPath);
        }
    }

    public void Dispose() => _scheduler.Dispose();

    // Delegados cacheados: LoggerMessage evita boxing por value types y la verificación
    // IsEnabled está integrada en el wrapper.
    private static readonly Action<ILogger, string, Exception?> _logComObjectCreated =
        LoggerMessage.Define<string>(LogLevel.Trace, new EventId(1, "LogComObjectCreated"), "COM object created: {ProgId}");

    private static readonly Action<ILogger, string, Exception?> _logBinPathAdded =
        LoggerMessage.Define<string>(LogLevel.Debug, new EventId(2, "LogBinPathAdded"), "BinPath {BinPath} añadido a PATH");

    private static void LogComObjectCreated(ILogger? logger, string progId)
    {
        if (logger is not null && logger.IsEnabled(LogLevel.Trace))
            _logComObjectCreated(logger, progId, null);
    }

    private static void LogBinPathAdded(ILogger? logger, string binPath)
    {
        if (logger is not null && logger.IsEnabled(LogLevel.Debug))
            _logBinPathAdded(logger, binPath, null);
    }
}
