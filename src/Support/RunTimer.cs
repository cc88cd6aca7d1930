using System.Diagnostics;

namespace MiroZo.Server.TrialDisbursement.Support;

/// <summary>
/// Times a named run from construction to <see cref="Complete"/>.
/// </summary>
public sealed class RunTimer(string name)
{
    private readonly Stopwatch _watch = Stopwatch.StartNew();

    /// <summary>
    /// Stops the timer and traces the elapsed time; calls after the first do nothing.
    /// </summary>
    public void Complete()
    {
        if (!_watch.IsRunning) return;
        _watch.Stop();
        Trace.WriteLine($"{name}: {_watch.Elapsed}");
    }
}
