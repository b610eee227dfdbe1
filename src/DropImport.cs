using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace RalriTor.Data;

/// <summary>Dropped paths waiting for the game's frame, each with the point it was dropped at.</summary>
internal static class DropImport
{
    private static readonly ConcurrentQueue<(string Path, Point Point)> queue = new();

    public static void EnqueuePaths(IEnumerable<string> paths, Point point)
    {
        foreach (string path in paths)
        {
            queue.Enqueue((path, point));
        }
    }

    /// <summary>Takes the oldest waiting drop, if there is one.</summary>
    public static bool TryTake(out (string Path, Point Point) drop) => queue.TryDequeue(out drop);
}
