using System.Collections.Concurrent;

namespace BelvoDex.Legacy.Adapter.Infrastructure.Threading;

/// <summary>
/// <see cref="TaskScheduler"/> que mantiene un hilo dedicado en Single-Threaded Apartment (STA).
/// Todas las llamadas a VFP COM deben pasar por aquí porque VFP no soporta multi-threading.
/// </summary>
internal sealed class StaTaskScheduler : TaskScheduler, IDisposable
{
    private readonly BlockingCollection<Task> _queue = new();
    private readonly Thread _staThread;
    private bool _disposed;

    public StaTaskScheduler()
    {
        _staThread = new Thread(ProcessQueue)
        {
            Name = "BelvoDex.Sta",
            IsBackground = true,
        };
        // The apartment must be set before Start; afterwards SetApartmentState throws.
        _staThread.SetApartmentState(ApartmentState.STA);
        _staThread.Start();
    }

    public override int MaximumConcurrencyLevel => 1;

    protected override void QueueTask(Task task) => _queue.Add(task);
    /// <summary>
    /// Refusing inline execution keeps every task on the STA thread, even when awaited from another
    /// thread.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
    protected override IEnumerable<Task> GetScheduledTasks() => _queue.ToArray();

    /// <summary>Ejecuta el delegado en el hilo STA y devuelve su resultado.</summary>
    public Task<T> RunAsync<T>(Func<T> func, CancellationToken cancellationToken = default)
        => Task.Factory.StartNew(func, cancellationToken, TaskCreationOptions.None, this);

    /// <summary>Ejecuta la acción en el hilo STA.</summary>
    public Task RunAsync(Action action, CancellationToken cancellationToken = default)
        => Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.None, this);

    private void ProcessQueue()
    {
        // Blocks until a task arrives and ends only after CompleteAdding, once the queue is
        // drained.
        foreach (var task in _queue.GetConsumingEnumerable())
            TryExecuteTask(task);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _queue.CompleteAdding();
        // Waits at most five seconds; a call still running keeps the background thread alive, and
        // the queue is then left undisposed so that thread can still finish enumerating it.
        if (_staThread.Join(TimeSpan.FromSeconds(5)))
            _queue.Dispose();
    }
}
