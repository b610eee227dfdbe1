using System.Threading;

namespace RalriTor.Data;

/// <summary>
/// A load's own name for itself, handed out when it starts and checked at
/// its commit point — so a replacement that lands while the load is
/// blocking is detected instead of being published over.
/// </summary>
public sealed class SongLoadTickets
{
    private int current;

    /// <summary>Names a load as current and returns its ticket.</summary>
    public int Begin() => Interlocked.Increment(ref current);

    /// <summary>Whether this load is still the one the studio is waiting on.</summary>
    public bool IsCurrent(int ticket) => Volatile.Read(ref current) == ticket;

    /// <summary>
    /// Abandons a load — but only when it is STILL the one current. A bare
    /// store could overwrite the ticket of a newer load that began in the
    /// meantime; the compare leaves that newer load alone.
    /// </summary>
    /// <returns>Whether the cancel applied.</returns>
    public bool Abandon(int ticket)
        => Interlocked.CompareExchange(ref current, ticket + 1, ticket) == ticket;
}
