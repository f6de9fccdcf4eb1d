/*
 * Caps concurrent requests with a semaphore: a caller waits up to five seconds for a slot and gets
 * a disposable that releases it, or null if none frees up.
 */
namespace Biometric.WebAPI.Terminal.Server.Middlewares;
using System.Threading.Tasks;

internal class RequestLimiter
{
    private readonly SemaphoreSlim _semaphore;
    private int _queuedCount;    
    /// <summary>
    /// Example: MaxConcurrent 60 with CurrentCount 45 gives 15 active requests.
    /// </summary>
    public int ActiveCount => _semaphore.CurrentCount == 0
                              ? MaxConcurrent
                              : MaxConcurrent - _semaphore.CurrentCount;
    public int QueuedCount => _queuedCount;
    public int MaxConcurrent { get; }

    public RequestLimiter(int maxConcurrent = 60)
    {
        MaxConcurrent = maxConcurrent;
        _semaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);
    }

    public async Task<IDisposable?> AcquireAsync(CancellationToken ct)
    {
        // Counts callers waiting here; the finally undoes the increment whether the caller gets a
        // slot, times out or is cancelled.
        Interlocked.Increment(ref _queuedCount);
        try
        {
            if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(5), ct))
                return null;
            return new Releaser(_semaphore);
        }
        catch (TimeoutException)
        {
            return null;
        }
        finally
        {
            Interlocked.Decrement(ref _queuedCount);
        }
    }

    sealed class Releaser : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;
        public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;
        public void Dispose() => _semaphore.Release();
    }
}
