using System;
using System.Diagnostics;

/// <summary>The two newer .NET members the code uses that net48 and the Polyfill package lack.</summary>
internal static class PlatformExtensions
{
    extension(Environment)
    {
        /// <summary>Milliseconds since the system started.</summary>
        public static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }

    extension(nint)
    {
        public static nint Zero => IntPtr.Zero;
    }
}
