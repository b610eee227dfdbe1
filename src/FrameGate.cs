using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriTor.Data;

/// <summary>
/// A wait on the frame loop rather than on a timer: a task that completes
/// once frames have been presented after the one in which it was asked.
/// <see cref="Tick"/> is called once per presented frame.
/// </summary>
public sealed class FrameGate
{
    /// <summary>The studio's shared instance.</summary>
    public static FrameGate Game { get; } = new();

    private readonly object gate = new();
    private readonly List<(long AfterFrame, TaskCompletionSource<bool> Completion)> waiters = new();
    private long frame;

    /// <summary>
    /// A task that completes on the second <see cref="Tick"/> after it was
    /// asked for, so the frame that asked is never the one that resolves it.
    /// </summary>
    public Task NextPresented()
    {
        var completion = new TaskCompletionSource<bool>();
        lock (gate)
        {
            // Due two ticks later: asked during frame 5, it completes at frame 7, after a whole
            // frame has been presented.
            waiters.Add((frame + 2, completion));
        }
        return completion.Task;
    }

    /// <summary>Counts one presented frame and completes the waiters that are due.</summary>
    public void Tick()
    {
        List<TaskCompletionSource<bool>> due = null;
        lock (gate)
        {
            frame++;
            // Walking backwards keeps RemoveAt from shifting the entries still to be checked.
            for (int i = waiters.Count - 1; i >= 0; i--)
            {
                if (waiters[i].AfterFrame <= frame)
                {
                    (due ??= new()).Add(waiters[i].Completion);
                    waiters.RemoveAt(i);
                }
            }
        }

        // Completed outside the lock, so a continuation that runs inline
        // never executes while the lock is held.
        if (due != null)
        {
            for (int i = due.Count - 1; i >= 0; i--)
            {
                // TrySetResult tolerates a completion that has already finished, so one bad waiter
                // cannot throw out of the frame.
                due[i].TrySetResult(true);
            }
        }
    }

    /// <summary>Waiters still pending.</summary>
    public int Pending
    {
        get
        {
            lock (gate)
            {
                return waiters.Count;
            }
        }
    }
}
